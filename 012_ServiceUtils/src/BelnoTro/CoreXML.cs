/*
 * Builds one XML document from the payroll database and saves it to the path it is given.
 * ExportAll first points Globals.Db at the "mzdy" database. It then nests a Zahlavi header and six
 * section builders under Data; each builder runs its own query through SqlPrikaz and turns the
 * rows into child elements. PracPom and OrgJednotky also ask ZdrojZprac for scheduled changes,
 * absence dates, cost centres and the org-unit chain. NadrizeneJednotky turns that chain into a
 * comma-separated list of level codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml.Linq;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor;
using AlriDor.Extensions;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace BelnoTro
{
	/// <summary>
	/// Třída s metodami pro transformaci dat MZDY do xml souborů (pro komplexní export)
	/// </summary>
	public class CoreXML
	{
		/// <summary>
		/// kompletní export dat XML
		/// </summary>
		public void ExportAll(string cil)
		{
			// Assigned first because every section builder runs during construction of the tree
			// below, after this line.
			Globals.Db = DatabasePodleParam.Create("mzdy");
			
			// Obdobi holds the current period from Akt_obdobi as year-month, and DatCas the local
			// time in the sortable "s" format. The Data children appear in the order the builders
			// are listed.
			XElement docXml = new XElement("DalbeRex",
			                               new XElement("Zahlavi",
			                                            new XElement("Podnik", "Spolecnost"),
			                                            new XElement("Obdobi", AlriDor.Funkce.Akt_obdobi.Get().ToString("yyyy-MM")),
			                                            new XElement("DatCas", DateTime.Now.ToString("s"))
			                                           ),
			                               new XElement("Data",
			                                            Zamestnanci(),
			                                            PracPom(),
			                                            PracovniMista(),
			                                            DruhyPP(),
			                                            DelkyUvazku(),
			                                            OrgJednotky()
			                                           )
			                              );
			// The file is written only after the whole tree is built, so a builder that throws
			// leaves no file behind.
			docXml.Save(cil);
		}

		#region Jednotlivé datové oblasti > dat. soubory

		/// <summary>
		/// Seznam zaměstnanců
		/// </summary>
		private XElement Zamestnanci()
		{
			XElement ztb = new XElement("Zamestnanci");
			
			string sqlString = "SELECT os_cislo, jmeno, prijmeni, titul, titul_za, rodne_cislo FROM pracovnici " +
				"ORDER BY os_cislo";

			using(IDataReader dtr = SqlPrikaz.ExecuteReader(sqlString))
			{
				while (dtr.Read())
				{
					XElement pol = new XElement("Zamestnanec");

					pol.Add(new XElement("OsobniCislo", dtr["os_cislo"].ToString().Trim()));
					pol.Add(new XElement("Jmeno", dtr["jmeno"].ToString().Trim()));
					pol.Add(new XElement("Prijmeni", dtr["prijmeni"].ToString().Trim()));
					// GetDbString yields DBNull.Value for a null column, so the two title elements
					// appear only when set. The other fields are always written and become empty
					// elements when null.
					if(GetNullOrData.GetDbString(dtr, "titul") != DBNull.Value)
					{
						pol.Add(new XElement("TitulPred", dtr["titul"].ToString().Trim()));
					}
					if(GetNullOrData.GetDbString(dtr, "titul_za") != DBNull.Value)
					{
						pol.Add(new XElement("TitulZa", dtr["titul_za"].ToString().Trim()));
					}
					pol.Add(new XElement("RodneCislo", dtr["rodne_cislo"].ToString().Trim()));
					
					ztb.Add(pol);
				}				
			}
			return ztb;
		}

		/// <summary>
		/// Seznam pracovních poměrů
		/// </summary>
		private XElement PracPom()
		{
			XElement ztb = new XElement("PracovniPomery");
			
			string sqlString = "SELECT os_cislo, cislo_pom, prac_str, datum_nastupu, datum_ukonc, zk_doba, " +
				"id_pracmist, druh_pom, doba_uvazku, datum_skut_nast FROM prac_pom " +
				"ORDER BY os_cislo, cislo_pom";

			PracovniPomer pp = new PracovniPomer();
			
			using(IDataReader dtr = SqlPrikaz.ExecuteReader(sqlString))
			{
				while (dtr.Read())
				{
					object po;
					
					// nacteni zakladnich dat
					decimal os_cislo = (decimal)GetNullOrData.GetDbDecimal(dtr, "os_cislo");
					short cislo_pom =  (short)GetNullOrData.GetDbInt16(dtr, "cislo_pom");
					DateTime? datum_nastupu = GetNullOrData.GetDateTime(dtr, "datum_nastupu");
					string datum_ukonc = "";
					// A null end date or actual start date stays an empty string, and an empty
					// string later means the element is left out.
					po = GetNullOrData.GetDbDateTime(dtr, "datum_ukonc");
					if(po != DBNull.Value)
					{
						datum_ukonc = ((DateTime)po).ToString("yyyy-MM-dd");
					}
					string druh_pom = GetNullOrData.GetString(dtr, "druh_pom");
					// Trimmed so that padded values still match the "1" test below and are
					// exported without padding.
					druh_pom = druh_pom.Trim();
					string datum_skut_nast = "";
					po = GetNullOrData.GetDbDateTime(dtr, "datum_skut_nast");
					if(po != DBNull.Value)
					{
						datum_skut_nast = ((DateTime)po).ToString("yyyy-MM-dd");
					}
					
					// default pro ZdrojZprac.MimoStav()
					string datum_vyneti = "";
					string datum_navratu = "";
					
					// zjisteni pro platne dočasně pracovně uvolnene
					if(druh_pom == "1") // pouze pro ID_druhPP = 1
					{
						DateTime? dtVyneti = null;
						DateTime? dtNavratu = null;
						
						DateTime obdobi = AlriDor.Funkce.Akt_obdobi.Get();
						DateTime poslden = obdobi.PosledniDen();
						
						if(ZdrojZprac.MimoStav(os_cislo, obdobi, poslden, ref dtVyneti, ref dtNavratu))
						{
							if(dtVyneti.HasValue)
							{
								datum_vyneti = ((DateTime)dtVyneti).ToString("yyyy-MM-dd");
							}
							if(dtNavratu.HasValue)
							{
								datum_navratu = ((DateTime)dtNavratu).ToString("yyyy-MM-dd");
							}
						}
					}

					// vypocet zkusebni doby
					DateTime? dtZkusebniDoba = GetNullOrData.GetDateTime(dtr, "zk_doba");
					// Stays 0 when either the start date or the probation date is missing;
					// otherwise it is the month count MonthsAfter gives from start to probation
					// date.
					int zkusebni_doba = 0;
					if(dtZkusebniDoba != null && datum_nastupu != null)
					{
						zkusebni_doba = AlriDor.Funkce.F_DateTime.MonthsAfter((DateTime)datum_nastupu, (DateTime)dtZkusebniDoba);
					}
					
					// zjisteni pracovniho mista
					po = GetNullOrData.GetDbInt32(dtr, "id_pracmist");
					string id_pracmist = "";					
					if(po != DBNull.Value){
						id_pracmist = Convert.ToString(po);
					}
					
					// zmena pracovni misto dle timeru
					string s = ZdrojZprac.BudZmena_TimerData(os_cislo, cislo_pom, "id_pracmist");
					if(s != null){
						id_pracmist = s;
					}					

					string doba_uvazku = GetNullOrData.GetString(dtr, "doba_uvazku");
					string prac_str = GetNullOrData.GetString(dtr, "prac_str");
					prac_str = prac_str == null ? "" : prac_str.Trim();
					
					// zmena strediska dle timeru
					s = ZdrojZprac.BudZmena_TimerData(os_cislo, cislo_pom, "prac_str");
					if(s != null){
						prac_str = s;
					}					
					
					// vlozeni dat zaznamu pracovniho pomeru do uzlu
					XElement xp = new XElement("PracovniPomer");

					xp.Add(new XElement("OsCisZam", os_cislo));
					xp.Add(new XElement("CisloPomeru", cislo_pom));
					// Cast without a check, so a row with no start date cannot be exported.
					xp.Add(new XElement("DatumNastupu", ((DateTime)datum_nastupu).ToString("yyyy-MM-dd")));

					// The four date elements are optional and omitted when empty. ZkusebniDoba and
					// the ID and Stredisko elements are always written, possibly empty.
					if(datum_ukonc != "")
					{
						xp.Add(new XElement("DatumUkonceni", datum_ukonc));
					}
					
					if(datum_skut_nast != "")
					{
						xp.Add(new XElement("DatumSkutNast", datum_skut_nast));
					}
					
					if(datum_vyneti != "")
					{
						xp.Add(new XElement("DatumVyneti", datum_vyneti));
					}
					
					if(datum_navratu != "")
					{
						xp.Add(new XElement("DatumNavratu", datum_navratu));
					}
					
					xp.Add(new XElement("ZkusebniDoba", zkusebni_doba));
					xp.Add(new XElement("ID_pracMist", id_pracmist));
					xp.Add(new XElement("ID_druhPP", druh_pom));
					xp.Add(new XElement("ID_delkaUvazku", doba_uvazku));
					xp.Add(new XElement("Stredisko", prac_str));
					
					ztb.Add(xp);
				}				
			}
			return ztb;
		}

		/// <summary>
		/// druhy pracovních poměrů
		/// </summary>
		private XElement DruhyPP()
		{
			XElement ztb = new XElement("DruhyPP");
			
			string sqlString = "SELECT uziv_druh, vyznam FROM cis_druh_pom " +
				"ORDER BY uziv_druh";

			using(IDataReader dtr = SqlPrikaz.ExecuteReader(sqlString))
			{
				while (dtr.Read())
				{
					XElement pol = new XElement("DruhPP",
					                            new XElement("ID", dtr["uziv_druh"].ToString().Trim()),
					                            new XElement("Nazev", dtr["vyznam"].ToString().Trim())
					                           );									
					ztb.Add(pol);
				}				
			}
			return ztb;
		}
		
		/// <summary>
		/// Lists the univ_cisel rows whose id is '22', ordered by cislo, each as a trimmed ID and
		/// Nazev pair.
		/// </summary>
		private XElement DelkyUvazku()
		{
			XElement ztb = new XElement("DelkyUvazku");
			
			string sqlString = "SELECT cislo, vyznam FROM univ_cisel WHERE id = '22' ORDER BY cislo";
			
			using(IDataReader dtr = SqlPrikaz.ExecuteReader(sqlString))
			{
				while (dtr.Read())
				{
					XElement pol = new XElement("DelkaUvazku",
					                            new XElement("ID", dtr["cislo"].ToString().Trim()),
					                            new XElement("Nazev", dtr["vyznam"].ToString().Trim())
					                           );									
					ztb.Add(pol);
				}				
			}
			return ztb;

		}
		
		/// <summary>
		/// seznam všech pracovních míst
		/// </summary>
		private XElement PracovniMista()
		{
			XElement ztb = new XElement("PracovniMista");
			
			string sqlString = "SELECT id_pracmist, naz_pracmist FROM prac_mist " +
				"ORDER BY id_pracmist";

			using(IDataReader dtr = SqlPrikaz.ExecuteReader(sqlString))
			{
				while (dtr.Read())
				{
					// ID is written from the raw column value, unlike the trimmed name.
					XElement pol = new XElement("PracovniMisto",
					                            new XElement("ID", dtr["id_pracmist"]),
					                            new XElement("Nazev", dtr["naz_pracmist"].ToString().Trim())
					                           );									
					ztb.Add(pol);
				}				
			}
			return ztb;
		}

		/// <summary>
		/// seznam středisek organizační jednotky
		/// </summary>
		private XElement OrgJednotky()
		{
			XElement ztb = new XElement("Strediska");
			
			// Today's date, formatted by SqlPrikaz so it can be placed straight into the SQL text.
			string dt = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
			// Selects workplaces of type 1 that carry attribute 1, from systemization entries with
			// navrh = 0 whose validity range contains today. A null bound counts as open.
			string sqlString =
				"SELECT a.id_pracmist, c.hodnota " +
				"FROM systemizace a, systemiz_podnik b, prac_mist_atrib c " +
				"WHERE a.id_systemizace = b.id_systemizace AND b.navrh = 0 AND a.typ_polozky = 1 " +
				"AND a.id_pracmist = c.id_pracmist AND c.cis_atributu = 1 " +
				"AND ((b.datum_od <= " + dt + " OR b.datum_od IS NULL) " +
				"AND (b.datum_do >= " + dt + " OR b.datum_do IS NULL))";
			string stred_tmp = "";
			List<string> seznamStred = new List<string>();
			
			using(IDataReader dtr = SqlPrikaz.ExecuteReader(sqlString))
			{
				while (dtr.Read())
				{
					// Several workplaces can map to the same cost centre, so the list may hold
					// duplicates.
					string stredisko = ZdrojZprac.StrediskoFromPracMistAtrib((int)dtr["id_pracmist"]);
					stredisko = stredisko.Trim();
					seznamStred.Add(stredisko);
				}				
			}
			// Sorting puts equal codes next to each other. The loop below then emits a centre only
			// when it differs from the previous one. For example, B, A, B sorts to A, B, B and
			// yields A then B.
			seznamStred.Sort();
			
			for(int i = 0; i < seznamStred.Count(); i++){
				string stredisko = seznamStred[i];
				if(stred_tmp != stredisko){
					stred_tmp = stredisko;
					
					// Single quotes are doubled so the code can sit inside a SQL string literal.
					sqlString = "SELECT nazev FROM stred WHERE str = '" + stredisko.Replace("'", "''") + "'";
					string nazev = (string)SqlPrikaz.ExecuteScalar(sqlString);
					
					string jednotky = NadrizeneJednotky(stredisko);
					string nakStred = ZdrojZprac.GetNakladoveStredisko(stredisko);
					
					Systemizace systemizace = new Systemizace();
					// Vedouci is added only when a leader is found and is written as an integer.
					decimal? vedouci = systemizace.VedouciZamestnanec(stredisko, null, null);

					XElement pol = new XElement("Stredisko",
					                            new XElement("Kod", stredisko),
					                            new XElement("Nazev", nazev.Trim()),
					                            new XElement("Jednotky", jednotky),
					                            new XElement("NakladoveStredisko", nakStred)
					                           );
					if(vedouci != null){
						pol.Add(new XElement("Vedouci", Convert.ToInt32(vedouci)));
					}					
					ztb.Add(pol);
				}
			}		
			return ztb;
		}
		#endregion

		/// <summary>
		/// Splits a code of at least seven characters into four level codes. Shorter codes return
		/// the all-zero defaults. For "1230450": position 6 is "0", so level 0 stays "0000";
		/// position 5 is "5", so level 1 becomes "045"; positions 1–2 give "23"; position 0 gives
		/// "1". The result is {"0000","045","23","1"}.
		/// </summary>
		private string[] Jednotky(string cisloJednotky)
		{
			string[] jednotky = new string[] { "0000", "000", "00", "0" };
			string cislo = cisloJednotky.Trim();
			if (cislo.Length < 7) return jednotky;

			if (cislo.Substring(6, 1) != "0") jednotky[0] = cislo.Substring(3, 4);
			if (cislo.Substring(5, 1) != "0") jednotky[1] = cislo.Substring(3, 3);
			if (cislo.Substring(1, 2) != "00") jednotky[2] = cislo.Substring(1, 2);
			if (cislo.Substring(0, 1) != "0") jednotky[3] = cislo.Substring(0, 1);
			return jednotky;
		}

		/// <summary>
		/// Collects unit numbers from the given centre upward through NadrizenaOrgJednotka until it
		/// returns an empty Stredisko. The numbers are then aligned to widths 4, 3, 2 and 1. A
		/// shorter number leaves a zero placeholder for that width and is tried again at the next
		/// one. An equal-width number is used and the width shrinks. A longer number is used
		/// without shrinking the width.
		/// </summary>
		private string NadrizeneJednotky(string cisloJednotky)
		{
			string jednotky = "";
			List<string> jend = new List<string>();
			ZdrojZprac.SystNode polyujed = new ZdrojZprac.SystNode();
			polyujed.IdPracMist = null;
			polyujed.Stredisko = cisloJednotky;
			// The starting centre is always added, so the list is never empty.
			jend.Add(ZdrojZprac.CisloOrgJednotky(polyujed.Stredisko));
			polyujed = ZdrojZprac.NadrizenaOrgJednotka(polyujed);
			while (polyujed.Stredisko != "") {
				jend.Add(ZdrojZprac.CisloOrgJednotky(polyujed.Stredisko));
				polyujed = ZdrojZprac.NadrizenaOrgJednotka(polyujed);
			}
			int i = 0;
			string vzor = "0000";
			// Example: for ["12","1"], "12" is shorter than "0000" and "000", giving "0000,000,".
			// It matches "00", giving "12,", and then "1" matches "0". The result is
			// "0000,000,12,1".
			while (i < jend.Count) {
				if (jend[i].Length < vzor.Length) {
					jednotky = jednotky + vzor + ",";
					vzor = vzor.Substring(0, vzor.Length - 1);
				}
				else if (jend[i].Length == vzor.Length) {
					jednotky = jednotky + jend[i] + ",";
					vzor = vzor.Substring(0, vzor.Length - 1);
					i++;
				}
				else if (jend[i].Length > vzor.Length) {
					jednotky = jednotky + jend[i] + ",";
					i++;
				}
			}
			// Removes the trailing comma left by the last step.
			jednotky = jednotky.Substring(0, jednotky.Length - 1);
			return jednotky;
		}
	}
}
