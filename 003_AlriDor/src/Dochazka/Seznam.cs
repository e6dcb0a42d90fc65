/*
 * Builds a table of employment relations that are active in a given period and that the current
 * user's row rights allow, with an optional ORDER BY taken from a caller's sort string.
 * GetZamestnance checks the sort text and maps each item through SloupecRazeni. It then queries
 * pracovnici joined to prac_pom and passes each row through Globals.RadkovePrava. The other types
 * hold data: a per-day summary class, employee and shift structs, and an employee class whose
 * static comparers sort by first name or surname.
 */
namespace AlriDor.Dochazka
{
	using System;
	using System.Collections;
	using System.Data;

	using Itenso.TimePeriod;
	using AlriDor.Data;
	using AlriDor.Extensions;
	using AlriDor.Prava;
	using AlriDor.Security;


	public class Seznam1
	{
		#region Funkce

		/// <summary>
		/// Returns columns os_cislo, cislo_pom, prijmeni, jmeno and kmen_str. Their order must
		/// match the SELECT list, because each row is added straight from the reader's value array.
		/// </summary>
		public TDataTable GetZamestnance(DateTime obd, string SortColumn)
		{
			SortColumn = InputChecker.Text(SortColumn, "SortColumn");

			// sloupce and vykaz are parallel lists, so the name at index i gets the type at index
			// i.
			ArrayList sloupce = new ArrayList();
			ArrayList vykaz = new ArrayList();
			sloupce.Add("os_cislo");
			vykaz.Add(typeof(decimal));

			sloupce.Add("cislo_pom");
			vykaz.Add(typeof(short));

			sloupce.Add("prijmeni");
			vykaz.Add(typeof(string));

			sloupce.Add("jmeno");
			vykaz.Add(typeof(string));

			sloupce.Add("kmen_str");
			vykaz.Add(typeof(string));

			TDataTable Tb = new TDataTable(sloupce, vykaz);

			// Each comma-separated item must be a whitelisted column, optionally followed by asc
			// or desc. For example, "Prijmeni DESC, jmeno" becomes " order by prijmeni desc,
			// jmeno". If any item is invalid, the query has no ORDER BY at all.
			string m_orderBy = "";
			if (!string.IsNullOrEmpty(SortColumn))
			{
				System.Collections.Generic.List<string> casti = new System.Collections.Generic.List<string>();
				foreach (string polozka in SortColumn.ToLower().Split(','))
				{
					// An empty item, as in "jmeno," with a trailing comma, gives zero words. That
					// makes sloupec null and drops the whole sort.
					string[] slova = polozka.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					// Three or more words also give null, so "jmeno asc x" is rejected.
					string sloupec = (slova.Length == 1 || slova.Length == 2) ? SloupecRazeni(slova[0]) : null;
					if (sloupec != null && slova.Length == 2)
					{
						sloupec = (slova[1] == "asc" || slova[1] == "desc") ? sloupec + " " + slova[1] : null;
					}
					if (sloupec == null)
					{
						// Clearing keeps the sort all-or-nothing, so a partly valid string never
						// produces a partial order.
						casti.Clear();
						break;
					}
					casti.Add(sloupec);
				}
				if (casti.Count > 0)
				{
					m_orderBy = " order by " + string.Join(", ", casti);
				}
			}

			// A relation is kept when it started on or before obd2 and ended on or after obd1, or
			// has no end date. A relation that ended the day before obd1 is excluded.
			DateTime obd1 = obd;
			DateTime obd2 = obd1.PosledniDen();
			RadkovePrava prRadek = Globals.RadkovePrava;
			IDataReader dr = null;
			try
			{
				// Only names mapped by SloupecRazeni and the words asc or desc reach m_orderBy,
				// which is appended after the WHERE clause.
				dr = SqlPrikaz.ExecuteReader("SELECT pracovnici.os_cislo, prac_pom.cislo_pom, prijmeni, jmeno,kmen_str " +
					" FROM pracovnici, prac_pom WHERE pracovnici.os_cislo=prac_pom.os_cislo " +
					" AND prac_pom.datum_nastupu<=" + SqlPrikaz.DateTimeToString(obd2) +
					" AND (prac_pom.datum_ukonc>=" + SqlPrikaz.DateTimeToString(obd1) +
					"      OR prac_pom.datum_ukonc IS NULL) " + m_orderBy, null);

				// One buffer of five values is reused for every row and filled by GetValues in
				// SELECT order.
				object[] hodn = new object[5];
				while (dr.Read())
				{
					dr.GetValues(hodn);
					decimal os_cislo = Convert.ToDecimal(hodn[0]);
					string kmen_str = Convert.ToString(hodn[4]);
					short cislo_pom = Convert.ToInt16(hodn[1]);
					// The right is checked per person, relation number and kmen_str, so the same
					// person can appear for one relation and not for another.
					if (prRadek.Pravo(os_cislo, cislo_pom, kmen_str))  // k tomuto zam. je pravo
					{
						// prida se do datove tabulky bez ohledu na to, jestli vysel sestavovani za
						// posledne aktualizovane zauctovane obdobi - je to jednou pro vsechny
						Tb.Rows.Add(hodn);
					}
				}
			}
			finally
			{
				// dr stays null if ExecuteReader throws, so the check avoids closing a reader that
				// was never opened.
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
				}
			}

			return Tb;
		}

		/// <summary>
		/// Maps a lowercased sort name to the SQL column text, or returns null to reject it.
		/// os_cislo and cislo_pom are qualified with their table names, and os_cislo exists in both
		/// joined tables.
		/// </summary>
		private static string SloupecRazeni(string nazev)
		{
			switch (nazev)
			{
				case "os_cislo":
				case "pracovnici.os_cislo":
					return "pracovnici.os_cislo";
				case "cislo_pom":
				case "prac_pom.cislo_pom":
					return "prac_pom.cislo_pom";
				case "prijmeni":
				case "jmeno":
				case "kmen_str":
					return nazev;
				default:
					return null;
			}
		}
		#endregion Funkce

	}


	/// <summary>
	/// Holds one day's values as short fields, with no logic of its own.
	/// </summary>
	public class StrSumDne
	{
		#region Variables

		public DateTime den;

		public short Prfond;

		public short Svfond;

		public short Odprac;

		public short Absence;

		public short Ranni;

		public short Odpoledni;

		public short Nocni;
		#endregion
	}


	/// <summary>
	/// Carries one employee's relation, dates, company and attendance parameters as plain fields.
	/// </summary>
	public struct StrZam
	{
		#region Variables

		/// <summary>Osobní èíslo.</summary>
		public decimal Os_cislo;

		public Obecne.StrPrac_Pom PracPom;

		public string Kmen_str;

		public DateTime? Datum_nastupu;

		public DateTime? Datum_vystupu;

		public int IdPodniku;

		public int? IdAgentury;

		public bool NepocitaneVyplStr;

		public bool NezpracovavatVyplaty;

		public ParDoch ParametryDochazky;

		public string Stravovani;

		/// <summary>
		/// Query, if employee has stravovani.
		/// </summary>
		public bool MaStravovani => string.Equals(Stravovani?.Trim(), "a", StringComparison.OrdinalIgnoreCase);
		#endregion
	}


	/// <summary>
	/// Describes one shift: its code, times, breaks and counters.
	/// </summary>
	public struct StrSmena
	{
		#region Variables

		public int Kod;

		public decimal? Castka;

		public string PracStr;

		public string C_pole1;

		public string C_pole2;

		public bool GenPrest;

		public short Delka;	// delka smeny v minutach

		public DateTime CasOd;

		public DateTime CasDo;

		/// <summary>
		/// Délka smìny
		/// </summary>
		public short? Doba;

		public short CasPrest;

		public short PocPrest;

		public TimePeriodCollection Prestavky;

		public short Odpoledni;

		public short Ranni;

		public short Nocni;

		public System.Collections.Generic.List<StrSmena> Vykazano;
		#endregion Variables

		#region Constructor

		/// <summary>
		/// Copies every field one by one. Prestavky and Vykazano are reference types, so the copy
		/// shares the same collections with sm.
		/// </summary>
		public StrSmena(StrSmena sm)
		{
			Kod = sm.Kod;
			Castka = sm.Castka;
			PracStr = sm.PracStr;
			C_pole1 = sm.C_pole1;
			C_pole2 = sm.C_pole2;
			GenPrest = sm.GenPrest;
			Delka = sm.Delka;
			CasOd = sm.CasOd;
			CasDo = sm.CasDo;
			Doba = sm.Doba;
			CasPrest = sm.CasPrest;
			PocPrest = sm.PocPrest;
			Prestavky = sm.Prestavky;
			Odpoledni = sm.Odpoledni;
			Nocni = sm.Nocni;
			Ranni = sm.Ranni;
			Vykazano = sm.Vykazano;
		}
		#endregion Constructor
	}

	/// <summary>
	/// A settable property bag for one employee. Lists of these objects are ordered with
	/// SortPodleJmena or SortPodlePrijmeni.
	/// </summary>
	public class Zamestnanec1 : IComparable
	{
		#region Variables
		private decimal _os_cislo;

		private short _cislo_pom;

		private string _jmeno;

		private string _prijmeni;

		private string _titul;

		private string _titul_za;

		private short? _typKal;

		private short? _smena;

		private decimal? _zakUvazek;

		private decimal? _hodUvazek;

		private DateTime? _pomerNastup;

		private DateTime? _pomerUkonc;

		private DateTime? _evidNastup;

		private DateTime? _evidVystup;
		#endregion

		public Zamestnanec1() { }

		#region Properties
		/// <summary>
		/// Osobní èíslo
		/// </summary>
		public decimal OsCislo
		{
			get { return _os_cislo; }
			set { _os_cislo = value; }
		}

		/// <summary>
		/// ?íslo pomìru
		/// </summary>
		public short CisloPom
		{
			get { return _cislo_pom; }
			set { _cislo_pom = value; }
		}

		/// <summary>
		/// Jméno
		/// </summary>
		public string Jmeno
		{
			get { return _jmeno; }
			set { _jmeno = value; }
		}

		/// <summary>
		/// Pøíjmení
		/// </summary>
		public string Prijmeni
		{
			get { return _prijmeni; }
			set { _prijmeni = value; }
		}

		/// <summary>
		/// Titul
		/// </summary>
		public string Titul
		{
			get { return _titul; }
			set { _titul = value; }
		}

		/// <summary>
		/// Titul za jménem
		/// </summary>
		public string TitulZa
		{
			get { return _titul_za; }
			set { _titul_za = value; }
		}

		/// <summary>
		/// Hodinový úvazek
		/// </summary>
		public decimal? HodUvazek
		{
			get { return _hodUvazek; }
			set { _hodUvazek = value; }
		}

		/// <summary>
		/// Zákonný úvazek v hodinách
		/// </summary>
		public decimal? ZakUvazek
		{
			get { return _zakUvazek; }
			set { _zakUvazek = value; }
		}

		/// <summary>
		/// Typ kalendáøe
		/// </summary>
		public short? TypKal
		{
			get { return _typKal; }
			set { _typKal = value; }
		}

		/// <summary>
		/// Smìna
		/// </summary>
		public short? Smena
		{
			get { return _smena; }
			set { _smena = value; }
		}

		/// <summary>
		/// Datum nástupu pracovního pomìru
		/// </summary>
		public DateTime? PomerNastup
		{
			get { return _pomerNastup; }
			set { _pomerNastup = value; }
		}

		/// <summary>
		/// Datum ukonèení pracovního pomìru
		/// </summary>
		public DateTime? PomerUkonc
		{
			get { return _pomerUkonc; }
			set { _pomerUkonc = value; }
		}

		/// <summary>
		/// Datum nástupu do evidence docházky
		/// </summary>
		public DateTime? EvidNastup
		{
			get { return _evidNastup; }
			set { _evidNastup = value; }
		}

		/// <summary>
		/// Datum vystupu z evidence docházky
		/// </summary>
		public DateTime? EvidVystup
		{
			get { return _evidVystup; }
			set { _evidVystup = value; }
		}

		/// <summary>
		/// Each read creates a new comparer instance, for example to pass to ArrayList.Sort.
		/// </summary>
		public static IComparer SortPodleJmena
		{
			get { return (IComparer)(new SrtlPodleJmena()); }
		}

		public static IComparer SortPodlePrijmeni
		{
			get { return (IComparer)(new SrtlPodlePrijmeni()); }
		}
		#endregion Properties


		public int CompareTo(object obj)
		{
			throw new Exception("The method or operation is not implemented.");

		}

		#region SetridciTridy
		private class SrtlPodleJmena : IComparer
		{
			/// <summary>
			/// Both arguments are cast to Zamestnanec1, so any other type throws
			/// InvalidCastException. A null Jmeno on x throws, and string.CompareTo compares
			/// culture-sensitively.
			/// </summary>
			public int Compare(object x, object y)
			{
				Zamestnanec1 zam1 = (Zamestnanec1)x;
				Zamestnanec1 zam2 = (Zamestnanec1)y;
				return zam1.Jmeno.CompareTo(zam2.Jmeno);
			}
		}

		private class SrtlPodlePrijmeni : IComparer
		{
			/// <summary>
			/// Works like the first-name comparer but compares Prijmeni, with the same cast and
			/// null behaviour.
			/// </summary>
			public int Compare(object x, object y)
			{
				Zamestnanec1 zam1 = (Zamestnanec1)x;
				Zamestnanec1 zam2 = (Zamestnanec1)y;
				return zam1.Prijmeni.CompareTo(zam2.Prijmeni);
			}
		}

		#endregion SetridciTridy

	}
}
