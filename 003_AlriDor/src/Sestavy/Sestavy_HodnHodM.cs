/*
 * Holds the lookup caches and the column-visibility set used by the evaluation reports, plus a
 * report of motivation factors recorded in evaluations. The cache classes keep looked-up names in
 * Hashtables keyed by the key's text, so repeated rows for the same person, workplace, division or
 * center group reach the database only once. Sloupec turns the requested column list into a set
 * that DataBind checks before reading each field. DefSestavy_HodnMotivace follows the same path as
 * DefSestavy_HodnSlovni: Retrieve compares a static cached table with a session key, and otherwise
 * DataBind builds a filtered query, applies row rights and fills the visible columns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;

using AlriDor.Funkce;
using AlriDor.Security;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.PracovniMista;

namespace AlriDor.Sestavy
{
	/// <summary>
	/// Caches each person's formatted full name, keyed by the text of the personal number.
	/// </summary>
	class HashPametCeleJmeno
	{
		private Hashtable pamet;
		public HashPametCeleJmeno()
		{
			pamet = new Hashtable(31);
		}
		public string Get(decimal key)
		{
			Object o = pamet[key.ToString()];
			if (o == null)
			{
				// On a miss, the name is built from the surname, first name and titles template
				// and stored as a string, so later calls skip the lookup.
				o = Pracovnik.CeleJmeno(key, "{prijmeni} {jmeno} {titul}{titul_za}", true, 60);
				pamet[key.ToString()] = o.ToString();
				return o.ToString();
			}
			return o.ToString();
		}
	}

	/// <summary>
	/// Caches each workplace's full title, keyed by the text of its ID, in the same way as the name
	/// cache.
	/// </summary>
	class HashPametCelyNazev
	{
		private Hashtable pamet;
		public HashPametCelyNazev()
		{
			pamet = new Hashtable(31);
		}
		public string Get(int key)
		{
			Object o = pamet[key.ToString()];
			if (o == null)
			{
				o = PracMisto.CelyNazev(key);
				pamet[key.ToString()] = o.ToString();
				return o.ToString();
			}
			return o.ToString();
		}
	}

	/// <summary>
	/// Caches single-value query results: the key is appended to the SQL text from the constructor,
	/// and the result is kept per key.
	/// </summary>
	class HashScalarPamet
	{
		private Hashtable pamet;
		private string sql;
		public HashScalarPamet(string sqlComm)
		{
			sql = sqlComm;
			pamet = new Hashtable(31);
		}
		public string Get(Object key)
		{
			Object o = pamet[key.ToString()];
			if (o == null)
			{
                String w = "";
                // String keys are quoted as SQL literals; other keys, such as the ints passed by
                // the reports, are appended bare after the same check.
                if (key.GetType().Name == "String")
                {
                    w = "'" + InputChecker.Text(key.ToString(), "Key") + "'";
                }
                else
                {
                    w = InputChecker.Text(key.ToString(), "Key");
                }
                o = SqlPrikaz.ExecuteScalarString(sql + w);
				// Only a non-null result is stored. A key with no match returns an empty string
				// and is queried again on its next call.
				if(o != null)
				{
					pamet[w] = (o == null ? "" : o.ToString());
				}
				return o == null ? "" : o.ToString();
			}
			return o.ToString();
		}
	}

	//------------------------------------------------------------
	//
	// Trida slouzi k ziskani informaci o viditelnosti urcitych
	// sloupcu
	//
	class Sloupec
	{
		Hashtable table;
		public Sloupec(MatchCollection columns)
		{
			table = new Hashtable(31);
			foreach (Match m in columns)
			{
				table[m.Value] = true;
			}
		}
		/// <summary>
		/// True only for a name that was in the list; the Hashtable compares string keys exactly,
		/// so "Jmeno" does not match "jmeno".
		/// </summary>
		public bool Visible(string col)
		{
			return table[col] == null ? false : true;
		}
	}

	/// <summary>
	/// Report of the motivation factors recorded in evaluations, with per-row rights, optional
	/// columns, and a drop-down of factors.
	/// </summary>
	[DataObject]
	public class DefSestavy_HodnMotivace : SestavaParent
	{

		/// <summary>
		/// These static caches are separate from the ones in DefSestavy_HodnSlovni, so each report
		/// fills its own.
		/// </summary>
		static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
		static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();

		static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
		static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");

		/// <summary>
		/// Last report table shared by all instances, tagged through TableName with the session key
		/// it was built for.
		/// </summary>
		static private DataTable zalMotivace;

		private static string SeznamId(string hodnoty)
		{
			if (hodnoty == null) return null;
			string[] casti = hodnoty.Split(',');
			for (int i = 0; i < casti.Length; i++)
			{
				long id;
				if (!long.TryParse(casti[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
					throw new ArgumentException("ID hodnotící akce");
				casti[i] = id.ToString(CultureInfo.InvariantCulture);
			}
			return string.Join(",", casti);
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string mot_faktor, string stanovisko,
			short zamceno, string columns)
		{
			// Commas in the ID list become underscores and the list goes last, so the whole filter
			// part stays inside the first \w+ token that Retrieve compares; a null list becomes
			// "null".
			string id_ha_parse = Id_ha == null ? "null" : Id_ha.Replace(",", "_");
			string sessionId = "sestavaMotivace_" + Globals.OsCisloAktUserNeboZastupovany.ToString() + "_" + cis_divize.ToString() + "_" + skup_str.ToString() + "_" + str + "_" + os_cislo + "_" + mot_faktor + "_" + stanovisko + "_" + zamceno + "_" + id_ha_parse + "," + columns;

			if (zalMotivace != null)
			{
				Regex r = new Regex(@"\w+", RegexOptions.IgnoreCase);
				MatchCollection curCollection = r.Matches(zalMotivace.TableName);
				MatchCollection newCollection = r.Matches(sessionId);
				// The filter token must match exactly, and every column token of the new key must
				// be present in the cached key before the cached table is returned.
				if (curCollection[0].Value == newCollection[0].Value)
				{
					Boolean found = true;
					for (int si = 1; si < newCollection.Count; si++)
					{
						Boolean foundInner = false;
						foreach (Match curMatch in curCollection)
						{
							if (newCollection[si].Value == curMatch.Value)
							{
								foundInner = true;
								break;
							}
						}
						if (foundInner == false)
						{
							found = false;
							break;
						}
					}
					if (found == true)
					{
						return zalMotivace;
					}
				}
			}

			// Here the action IDs go into OAS2 and the motivation factor into OAS0; DataBind reads
			// the same slots.
			RetrieveArgs a = new RetrieveArgs();
			a.OAS2 = Id_ha;
			a.Divize = cis_divize;
			a.SkupStred = skup_str;
			a.PracStr = str;
			a.OAS4 = os_cislo;
			a.OAS0 = mot_faktor;
			a.OAS3 = stanovisko;
			a.OAS5 = columns;
			a.OAI2 = zamceno;

			DataTable table = Retrieve(a);
			table.TableName = sessionId;
			zalMotivace = table;
			return table;
		}

		protected override DataTable DataBind(RetrieveArgs args)
		{
			string Id_ha = args.OAS2;
			int? cis_divize = args.Divize;
			int? skup_str = args.SkupStred;
			string str = args.PracStr;
			string os_cislo = args.OAS4;
			string mot_faktor = args.OAS0;
			string stanovisko = args.OAS3;
			short zamceno = args.OAI2;

			Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
			str = InputChecker.Stredisko(str, "Středisko");
			os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
			stanovisko = InputChecker.Text(stanovisko, 1, "Stanovisko");
			mot_faktor = InputChecker.CeleCislo(mot_faktor, "Motivační faktor");

			Regex r = new Regex(@"\w+", RegexOptions.IgnoreCase);
			Sloupec cols = new Sloupec(r.Matches(args.OAS5 == null ? "" : args.OAS5));

			// Read by position: 0 os_cislo, 3 id_pracmista, 4 cis_divize, 5 skup_str, 6 center
			// name, 7 action name, 8 factor meaning, 9 note, 10 stanovisko, 11 deadline. cislo_pom
			// is read by name.
			string sql = "SELECT h.os_cislo, z.prijmeni, h.cislo_pom, h.id_pracmista, s.cis_divize, s.skup_str, s.nazev, a.nazev, c.vyznam, m.poznamka, m.stanovisko, m.termin" +
							" FROM hz_hod_hla h INNER JOIN hz_hod_mot m ON m.idp = h.id" +
							" INNER JOIN hz_cis_motivace c ON c.cislo = m.pozadavek" +
							" INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo" +
							" INNER JOIN stred s ON s.str = h.prac_str" +
							" INNER JOIN hz_akce_plan a ON a.id = h.id_ha WHERE 1=1";
			if (Id_ha != null) sql += " AND h.id_ha IN ( " + Id_ha + " )";
			if (cis_divize != null) sql += " AND s.cis_divize = " + cis_divize.ToString();
			if (skup_str != null) sql += " AND s.skup_str = " + skup_str.ToString();
			if (str != null) sql += " AND h.prac_str = '" + str + "'";
			if (os_cislo != null) sql += " AND h.os_cislo = " + os_cislo;
			if (mot_faktor != null) sql += " AND m.pozadavek = " + mot_faktor;
			// Null or "0" means no filter and "1" keeps only a set stance. Any other value keeps
			// rows where the stance is 0 or NULL.
			if (stanovisko != null && stanovisko != "0")
			{
				if (stanovisko == "1")
				{
					sql += " AND m.stanovisko = 1";
				}
				else
				{
					sql += " AND ( m.stanovisko = 0 OR m.stanovisko IS NULL )";
				}
			}
			// CisZamceno.Vse means no filter and Ne keeps unlocked evaluations, counting NULL as
			// unlocked. Any other value keeps only locked ones.
			if (zamceno != (short)CisZamceno.Vse)
			{
				if (zamceno == (short)CisZamceno.Ne)
				{
					sql += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
				}
				else
				{
					sql += " AND h.zamknuto = 1";
				}
			}
			sql += " ORDER BY z.prijmeni, c.vyznam";
			RadkovePrava r_prava = Globals.RadkovePrava;
			using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
			{
				while (dr.Read())
				{
					decimal oscis = GetNullOrData.GetDecimal(dr, 0, -1);
					short cislpom = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
					if (r_prava.OsCislo(oscis, cislpom))
					{
						DataRow row = Table.NewRow();
						if (oscis != -1)
						{
							// Unlike the written-evaluation report, only the number and the name
							// are written here; cislo_pom is used for the rights check alone.
							if (cols.Visible("os_cislo") || cols.Visible("jmeno"))
							{
								row["os_cislo"] = oscis;
								row["jmeno"] = H_CeleJmena.Get(oscis);
							}
						}
						if (cols.Visible("prac_misto"))
						{
							int id_pracmista = GetNullOrData.GetInt32(dr, 3, -1);
							if (id_pracmista != -1)
							{
								row["prac_misto"] = H_CelyNazev.Get(id_pracmista);
							}
						}
						if (cols.Visible("divize"))
						{
							int tmp = GetNullOrData.GetInt32(dr, 4, -1);
							if (tmp != -1)
							{
								row["divize"] = H_divize.Get(tmp);
							}
						}
						if (cols.Visible("skup_str"))
						{
							int tmp = GetNullOrData.GetInt32(dr, 5, -1);
							if (tmp != -1)
							{
								row["skup_str"] = H_skup_str.Get(tmp);
							}
						}
						if (cols.Visible("str"))
						{
							row["str"] = GetNullOrData.GetDbString(dr, 6);
						}
						if (cols.Visible("hod_akce"))
						{
							row["hod_akce"] = GetNullOrData.GetDbString(dr, 7);
						}
						if (cols.Visible("mot_faktor"))
						{
							row["mot_faktor"] = GetNullOrData.GetDbString(dr, 8, true);
						}
						if (cols.Visible("poznamka"))
						{
							row["poznamka"] = GetNullOrData.GetDbString(dr, 9, true);
						}
						if (cols.Visible("stanovisko"))
						{
							// A NULL stance reads as 0, so it shows as "Ne" just like an explicit
							// 0.
							if (GetNullOrData.GetInt16(dr, 10, 0) == 0)
							{
								row["stanovisko"] = "Ne";
							}
							else
							{
								row["stanovisko"] = "Ano";
							}
						}
						if (cols.Visible("termin"))
						{
							row["termin"] = GetNullOrData.GetDbDateTime(dr, 11);
						}
						Table.Rows.Add(row);
					}
				}
				dr.Close();
			}
			return Table;
		}

		public override SestavaSloupce GetSloupce()
		{
			SestavaSloupce b = new SestavaSloupce()
			{
				{ "os_cislo", "Os. číslo", typeof(decimal) },
				{ "jmeno", "Jméno", typeof(string) },
				{ "prac_misto", "Prac. místo", typeof(string) },
				{ "divize", "Divize", typeof(string) },
				{ "skup_str", "Skup. str.", typeof(string) },
				{ "str", "Středisko", typeof(string) },
				{ "hod_akce", "Hodn. akce", typeof(string) },
				{ "mot_faktor", "Motivační faktor", typeof(string) },
				{ "poznamka", "Poznámka", typeof(string) },
				{ "stanovisko", "Stanovisko", typeof(string) },
				{ "termin", "Termín", typeof(DateTime) }
			};
			return b;
		}
		/// <summary>
		/// Lists the distinct motivation factors under the given filters for a drop-down. Division
		/// and center group arrive as strings here and are checked as whole numbers before use.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable cislMotivace(string Id_ha, short zamceno, string cis_divize, string skup_str, string str, string os_cislo)
		{
			Id_ha = SeznamId(InputChecker.Text(Id_ha, "ID hodnotící akce"));
			cis_divize = InputChecker.CeleCislo(cis_divize, "Cislo divize");
			skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");
			str = InputChecker.Stredisko(str, "Středisko");
			os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");

			string sql = "SELECT c.cislo, c.vyznam" +
				" FROM hz_hod_hla h INNER JOIN hz_hod_mot m ON m.idp = h.id" +
				" INNER JOIN hz_cis_motivace c ON c.cislo = m.pozadavek" +
				" INNER JOIN stred str ON str.str = h.prac_str WHERE 1=1";
			if (Id_ha != null) sql += " AND h.id_ha IN ( " + Id_ha + " )";
			if (cis_divize != null) sql += " AND str.cis_divize = " + cis_divize.ToString();
			if (skup_str != null) sql += " AND str.skup_str = " + skup_str.ToString();
			if (str != null) sql += " AND h.prac_str = '" + str + "'";
			if (os_cislo != null) sql += " AND h.os_cislo = " + os_cislo;
			if (zamceno != (short)CisZamceno.Vse)
			{
				if (zamceno == (short)CisZamceno.Ne)
				{
					sql += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
				}
				else
				{
					sql += " AND h.zamknuto = 1";
				}
			}
			sql += " GROUP BY c.cislo, c.vyznam ORDER BY c.vyznam";
			DataTable osvedceni = new DataTable("osvedceni");
			osvedceni.Columns.Add("cislo", typeof(int));
			osvedceni.Columns.Add("vyznam", typeof(string));
			// The leading DBNull row stands for "all factors", and the factors found follow it,
			// sorted by meaning.
			DataRow row1 = osvedceni.NewRow();
			row1["cislo"] = DBNull.Value;
			row1["vyznam"] = "---[%Všechny%]---";
			osvedceni.Rows.Add(row1);
			using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
			{
				while (dr.Read())
				{
					DataRow row = osvedceni.NewRow();
					row["cislo"] = GetNullOrData.GetDbInt32(dr, 0);
					row["vyznam"] = GetNullOrData.GetDbString(dr, 1);
					osvedceni.Rows.Add(row);
				}
			}
			return osvedceni;
		}
	}
}
