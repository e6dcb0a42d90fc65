/*
 * Reads and writes the equipment records held in pomucky_narok, pomucky_vydej, pomucky_na_sklade
 * and the warehouse transfer tables, and returns most results as DataTables for the forms. Every
 * query goes through SqlPrikaz, with named parameters collected in a ParametryPrikazu. GetVydane,
 * GetRezervovane and GetVydejeInventura all delegate to the private GetVydeje, which appends SQL
 * conditions only for the filters that are given. GetNarokZamestnance and GetVsechnyNaroky combine
 * entitlement rows with issue rows to fill in the last and next issue dates. Both read the
 * "pomucky_zpusper" parameter once per call to choose whether periods count in days or months.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;

namespace AlriDor.Personal
{
	public partial class Pomucky
	{
		/// <summary>
		/// Returns role entries first, as "R&lt;role_id&gt; - &lt;role1&gt;", then user entries as
		/// "&lt;os_cislo&gt; - &lt;name&gt;". For example, role_id 3 with role1 "Sklad" gives "R3 -
		/// Sklad".
		/// </summary>
		public static List<string> DSUzivateleSklady()
		{
			List<string> returnList = new List<string>();
			foreach (DataRow dr in SqlPrikaz.ExecuteCommand($@"
                SELECT *
                FROM prv_role_cisel").Rows)
			{
				string temp = "R" + dr[@"role_id"].ToString().Trim() + " - " + dr[@"role1"].ToString().Trim();
				returnList.Add(temp);
			}
			foreach (DataRow dr in SqlPrikaz.ExecuteCommand($@"
                SELECT os_cislo, login
                FROM prtl_users").Rows)
			{
				decimal os_cislo = GetNullOrData.GetDecimal(dr["os_cislo"]).Value;
				// A user with os_cislo 0 or below gets the trimmed login as the name. For example,
				// os_cislo 0 with login "sklad1" gives "0 - sklad1".
				string fullName = os_cislo > 0 ? Pracovnik.TitulPrijmeniJmeno(os_cislo) : dr["login"].ToString().Trim();
				string temp = os_cislo.ToString() + " - " + fullName;
				returnList.Add(temp);
			}
			return returnList;
		}

		public static void UpdateNazevSkladu(string sklad, string nazev)
		{
			// Cuts the name to its first 30 characters, so a 35-character name keeps only 30.
			// Names of 30 characters or fewer are left unchanged.
			if (nazev.Length > 30) nazev = nazev.Substring(0, 30);
			string prikaz =
				$@"
                UPDATE cis_sklad
                SET nazev=@nazev
                WHERE sklad=@sklad";
			ParametryPrikazu aParam = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(aParam, "sklad", DbType.String, sklad);
			SqlPrikaz.AddInParametr(aParam, "nazev", DbType.String, nazev);
			SqlPrikaz.ExecuteCommand(prikaz, ref aParam);
		}

		/// <summary>
		/// Lists one employee's entitlements, optionally limited to one cislo_pom. It adds an
		/// issued-versus-entitled text and the last and next issue dates, worked out from that
		/// employee's issue records.
		/// </summary>
		public static DataTable GetNarokZamestnance(decimal aOsCislo, int? aCisloPom = null)
		{
			string prikaz =
				$@"
                SELECT n.id_narok, n.cislo_pom, n.id_pomucky, p.nazev pomucka, n.mnozstvi, n.narok_podle, n.perioda perioda, n.id_velikosti, v.hodnota velikost, n.datum_potvrzeni, v.pohlavi
                FROM pomucky_narok n
                LEFT OUTER JOIN pomucky_cis_vel v ON v.id_velikosti = n.id_velikosti
                INNER JOIN pomucky p ON p.id_pomucky = n.id_pomucky
                WHERE os_cislo = @os_cislo";
			if (aCisloPom != null)
				prikaz += " AND cislo_pom = @cislo_pom";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, aOsCislo);
			SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int32, aCisloPom);

			DataTable returnTable = new DataTable();
			returnTable.Columns.Add("id_narok", typeof(int));
			returnTable.Columns.Add("cislo_pom", typeof(Int16));
			returnTable.Columns.Add("id_pomucky", typeof(string));
			returnTable.Columns.Add("pomucka", typeof(string));
			returnTable.Columns.Add("mnozstvi", typeof(Int16));
			returnTable.Columns.Add("narok_podle", typeof(string));
			returnTable.Columns.Add("perioda", typeof(Int16));
			returnTable.Columns.Add("id_velikosti", typeof(int));
			returnTable.Columns.Add("velikost", typeof(string));
			returnTable.Columns.Add("velikostSPohlavi", typeof(string));
			returnTable.Columns.Add("datum_potvrzeni", typeof(DateTime));
			returnTable.Columns.Add("vydano", typeof(string));
			returnTable.Columns.Add("datum_vydeje_posl", typeof(DateTime));
			returnTable.Columns.Add("datum_vydeje_nasl", typeof(DateTime));
			// The period unit is read once here and passed to every VydaneMnozstviZaObdobi call
			// inside the loop.
			string zpusper = Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi, 0);
			using (IDataReader dr = SqlPrikaz.ExecuteReader(prikaz, param))
			{
				while (dr.Read())
				{
					DataRow newRow = returnTable.NewRow();
					string id_pomucky = GetNullOrData.GetString(dr, "id_pomucky");
					int mnozstvi = GetNullOrData.GetInt16(dr, "mnozstvi", 0);
					Int16 perioda = GetNullOrData.GetInt16(dr, "perioda", 0);

					newRow["id_narok"] = GetNullOrData.GetDbInt32(dr, @"id_narok");
					newRow["cislo_pom"] = GetNullOrData.GetDbInt16(dr, @"cislo_pom");
					newRow["id_pomucky"] = id_pomucky;
					newRow["pomucka"] = GetNullOrData.GetDbString(dr, @"pomucka");
					newRow["mnozstvi"] = mnozstvi;
					newRow["narok_podle"] = GetNullOrData.GetDbString(dr, @"narok_podle");
					newRow["perioda"] = perioda;
					newRow["id_velikosti"] = GetNullOrData.GetDbInt32(dr, @"id_velikosti");
					object vel = GetNullOrData.GetDbString(dr, @"velikost");
					newRow["velikost"] = vel;
					newRow["velikostSPohlavi"] = $"{vel} ({GetNullOrData.GetDbString(dr, @"pohlavi")})";
					newRow["datum_potvrzeni"] = GetNullOrData.GetDbDateTime(dr, @"datum_potvrzeni");
					// For each entitlement row this runs a separate query for all of the
					// employee's issues of the same id_pomucky. The second argument is null, so
					// issues under every cislo_pom are included.
					DataTable table = GetVydane(aOsCislo, null, id_pomucky, null);
					if (table.Rows.Count > 0)
					{
						// Sorting newest first makes Rows[0] the most recent issue. Its date
						// becomes datum_vydeje_posl and is the reference date passed to
						// VydaneMnozstviZaObdobi.
						table = table
							.AsEnumerable()
							.OrderByDescending(aa => aa.Field<DateTime>("dat_vydeje")).CopyToDataTable();
						DateTime datumVydeje = GetNullOrData.GetDateTime(table.Rows[0]["dat_vydeje"]).Value;
						(int? vydanoMnozstvi, DateTime? vydanoDatum, _) = VydaneMnozstviZaObdobi(table, datumVydeje, perioda, false,
							zpusper);
						int vydanoMnozst = vydanoMnozstvi ?? 0;
						// Shows issued over entitled. For example, 2 issued against an entitlement
						// of 3 gives "2 / 3". A null issued quantity counts as 0.
						newRow["vydano"] = $"{vydanoMnozst} / {mnozstvi}";
						newRow["datum_vydeje_posl"] = datumVydeje;
						// The next issue date is filled only once the entitlement is used up and a
						// date was returned. So 3 of 3 shows the date, while 2 of 3 leaves DBNull.
						if (vydanoMnozst >= mnozstvi && vydanoDatum.HasValue)
							newRow["datum_vydeje_nasl"] = vydanoDatum.Value;
						else
							newRow["datum_vydeje_nasl"] = DBNull.Value;
					}
					else
					{
						// With no issue records, both issue date columns stay unset, which is
						// DBNull in a new DataRow.
						newRow["vydano"] = $"0 / {mnozstvi}";
					}

					returnTable.Rows.Add(newRow);
					table = null;
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			return returnTable;
		}

		/// <summary>
		/// Lists every entitlement with the person's name, workplace and employment end date. When
		/// podlePrav is true, the rows first pass through RadkovePrava. The last issue date comes
		/// from a preloaded issue table and the next one from DalsiVydej.
		/// </summary>
		public static DataTable GetVsechnyNaroky(bool podlePrav = true)
		{
			DataTable returnTable = new DataTable();
			returnTable.Columns.Add(@"jmeno");
			returnTable.Columns.Add(@"prijmeni");
			returnTable.Columns.Add(@"titul");
			returnTable.Columns.Add(@"os_cislo");
			returnTable.Columns.Add(@"id_narok");
			returnTable.Columns.Add(@"cislo_pom");
			returnTable.Columns.Add(@"id_pomucky");
			returnTable.Columns.Add(@"pomucka");
			returnTable.Columns.Add(@"mnozstvi");
			returnTable.Columns.Add(@"narok_podle");
			returnTable.Columns.Add(@"perioda");
			returnTable.Columns.Add(@"id_velikosti");
			returnTable.Columns.Add(@"velikost");
			returnTable.Columns.Add(@"velikostSPohlavi");
			returnTable.Columns.Add(@"datum_potvrzeni", typeof(DateTime));
			returnTable.Columns.Add(@"datum_vydeje_posl", typeof(DateTime));
			returnTable.Columns.Add(@"datum_vydeje_nasl", typeof(DateTime));
			returnTable.Columns.Add(@"naz_pracmist");
			returnTable.Columns.Add(@"datum_ukonc", typeof(DateTime));
			returnTable.Columns.Add(@"kmen_str", typeof(string));
			string sqlData =
				@"
                    SELECT jmeno, prijmeni, titul, n.os_cislo, id_narok, n.cislo_pom, n.id_pomucky id_pomucky, p.nazev pomucka, mnozstvi, narok_podle, n.perioda perioda, n.id_velikosti id_velikosti, v.hodnota velikost, datum_potvrzeni, pm.id_pracmist, pm.naz_pracmist, pp.datum_ukonc, prac.kmen_str, v.pohlavi
                    FROM pomucky_narok n
                    LEFT JOIN pomucky_cis_vel v ON v.id_velikosti = n.id_velikosti
                    JOIN pomucky p ON p.id_pomucky = n.id_pomucky
                    LEFT JOIN pracovnici prac ON n.os_cislo = prac.os_cislo
                    LEFT JOIN prac_pom pp ON n.os_cislo = pp.os_cislo AND n.cislo_pom = pp.cislo_pom
                    LEFT JOIN prac_mist pm ON pp.id_pracmist = pm.id_pracmist
                    ORDER BY n.os_cislo, n.cislo_pom";
			// Loads issued records up to today once for all employees, instead of querying once
			// per entitlement row.
			DataTable vsechnyVydane = GetVydane(null, null, iBudouci: false);
			vsechnyVydane.DefaultView.Sort = "os_cislo, cislo_pom, id_narok";
			string zpusper = Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi, 0);
			DataTable table = SqlPrikaz.ExecuteCommand(sqlData, true);
			if (podlePrav)
				table = table.RadkovePrava();
			foreach (DataRow dr in table.Rows)
			{
				decimal os_cislo = decimal.Parse(dr["os_cislo"].ToString().Trim());
				short cislo_pom = GetNullOrData.GetInt16(dr["cislo_pom"]).Value;
				int id_narok = GetNullOrData.GetInt32(dr["id_narok"]).Value;
				// A missing period becomes 9999. DalsiVydej then adds 9999 days or months, instead
				// of returning the issue date unchanged as it does for 0.
				short perioda = GetNullOrData.GetInt16(dr["perioda"]) ?? 9999;
				DataRow newRow = returnTable.NewRow();

				// The variable holds the title. The display name becomes "prijmeni jmeno", with ",
				// titul" appended only when a title exists.
				var prijmeniJMeno = AlriDor.Extensions.ObjectExtensions.SafeString(dr["titul"]);
				newRow["jmeno"] = dr["prijmeni"]?.ToString() + " " + dr["jmeno"]?.ToString();
				if (!String.IsNullOrEmpty(prijmeniJMeno))
					newRow["jmeno"] += ", " + prijmeniJMeno;
				newRow["os_cislo"] = os_cislo;
				newRow["id_narok"] = id_narok;
				newRow["cislo_pom"] = cislo_pom;
				newRow["id_pomucky"] = dr["id_pomucky"];
				newRow["pomucka"] = dr["pomucka"];
				newRow["mnozstvi"] = dr["mnozstvi"];
				newRow["narok_podle"] = dr["narok_podle"];
				newRow["perioda"] = perioda;
				newRow["id_velikosti"] = dr["id_velikosti"];
				var velikost = dr["velikost"];
				newRow["velikost"] = velikost;
				newRow["velikostSPohlavi"] = $"{velikost} ({dr["pohlavi"]})";
				// With no workplace joined, both parts are empty and the text is " - ".
				newRow["naz_pracmist"] = dr["id_pracmist"]?.ToString() + " - " + dr["naz_pracmist"]?.ToString();
				newRow["kmen_str"] = dr["kmen_str"];
				DateTime? datUkonc = GetNullOrData.GetDateTime(dr["datum_ukonc"]);
				if (datUkonc != null)
					newRow["datum_ukonc"] = datUkonc;
				DateTime? datumPotvrzeni = GetNullOrData.GetDateTime(dr["datum_potvrzeni"]);
				if (datumPotvrzeni != null)
					newRow["datum_potvrzeni"] = datumPotvrzeni;
				else
					newRow["datum_potvrzeni"] = DBNull.Value;
				// Matches issues by employee, cislo_pom and entitlement id. Select returns rows in
				// table order, which is dat_vydeje descending from the query, so vydane[0] is the
				// most recent matching issue.
				DataRow[] vydane = vsechnyVydane.Select($"os_cislo = '{os_cislo}' AND cislo_pom = '{cislo_pom}' AND id_narok = {id_narok}");
				DateTime? datumVydeje = null;
				if (vydane.Length != 0)
				{
					datumVydeje = GetNullOrData.GetDateTime(vydane[0]["dat_vydeje"]);
				}
				if (datumVydeje != null)
					newRow["datum_vydeje_posl"] = datumVydeje;
				else
					newRow["datum_vydeje_posl"] = DBNull.Value;
				// With no issue on record, datumVydeje is null and DalsiVydej returns null, so the
				// next-date column becomes DBNull.
				DateTime? dalsiMozny = DalsiVydej(datumVydeje, perioda, zpusper);
				if (dalsiMozny != null)
					newRow["datum_vydeje_nasl"] = dalsiMozny;
				else
					newRow["datum_vydeje_nasl"] = DBNull.Value;

				// Rows whose employment ended before today are built but then skipped. Rows with
				// no end date, or an end date of today or later, are kept.
				if (datUkonc != null)
					if (datUkonc.Value.Date < DateTime.Now.Date)
						continue;
				returnTable.Rows.Add(newRow);
			}
			return returnTable;
		}

		/// <summary>
		/// Creates an entitlement after rejecting an empty or whitespace item id. Period and size
		/// may be null.
		/// </summary>
		public static void ZalozNarok(decimal aOsCislo, int aCisloPom, string aIdPomucky, int aMnozstvi, char aNarokPodle, int? aPerioda = null, int? aIdVelikosti = null)
		{
			if (string.IsNullOrWhiteSpace(aIdPomucky))
				throw new ArgumentException("ID pomůcky nesmí být prázdné.", nameof(aIdPomucky));
			// VALUES is positional, so the order here must match the column order of
			// pomucky_narok. The {0} slot is left for InsertWithSerial, which is given the table
			// and the id_narok column. The last column is inserted as null.
			string prikaz =
				@"
                INSERT
                INTO pomucky_narok
                VALUES({0},@os_cislo,@pomer,@id_pomucky,@mnozstvi,@narok_podle,@perioda,@id_velikost,null)";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, aOsCislo);
			SqlPrikaz.AddInParametr(param, "pomer", DbType.Int32, aCisloPom);
			SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, aIdPomucky);
			SqlPrikaz.AddInParametr(param, "mnozstvi", DbType.Int16, aMnozstvi);
			SqlPrikaz.AddInParametr(param, "narok_podle", DbType.String, aNarokPodle.ToString());
			SqlPrikaz.AddInParametr(param, "perioda", DbType.Int32, aPerioda);
			SqlPrikaz.AddInParametr(param, "id_velikost", DbType.Int32, aIdVelikosti);
			SqlPrikaz.InsertWithSerial(prikaz, @"pomucky_narok", @"id_narok", true, param);
		}

		/// <summary>
		/// Adds a nazevCely column containing "id - nazev" when s_id is true, or only the trimmed
		/// nazev. For example, id "A1 " with nazev "Rukavice" gives "A1 - Rukavice".
		/// </summary>
		public static DataTable GetVsechnyPomucky(bool s_id)
		{
			DataTable table = SqlPrikaz.ExecuteCommand(@"
                SELECT id_pomucky, nazev
                FROM pomucky", true);
			table.Columns.Add("nazevCely");

			foreach (DataRow dr in table.Rows)
			{
				string id_nazev = "";
				if (s_id)
				{
					id_nazev += dr["id_pomucky"].ToString().Trim() + " - ";
				}
				id_nazev += dr["nazev"].ToString().Trim();
				dr["nazevCely"] = id_nazev;
			}
			return table;
		}

		/// <summary>
		/// Defaults to including the id in nazevCely.
		/// </summary>
		public static DataTable GetVsechnyPomucky()
		{
			return GetVsechnyPomucky(true);
		}

		/// <summary>
		/// Returns the cislo_pom values of the employee held in Globals.OsCislo, as an Int16
		/// column.
		/// </summary>
		public DataTable CislaPomeru()
		{
			DataTable table = new DataTable();
			table.Columns.Add("cislo_pom", typeof(Int16));

			string command =
				@"
                SELECT cislo_pom
                FROM prac_pom
                WHERE os_cislo=@osCislo";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "osCislo", DbType.Decimal, Globals.OsCislo);
			using (IDataReader dr = SqlPrikaz.ExecuteReader(command, param))
			{
				while (dr.Read())
				{
					Int16 cislo_pom = (Int16)GetNullOrData.GetDbInt16(dr, "cislo_pom");
					table.Rows.Add(cislo_pom);
				}
				dr.Close();
			}
			return table;
		}

		/// <summary>
		/// Passes straight through to GetVydeje. The reservation mode stays off and
		/// includeZneplatnene stays null, so rows are not filtered on dat_znepl.
		/// </summary>
		public static DataTable GetVydane(decimal? os_cislo = null, int? cislo_pom = null, string id_pomucky = null,
			string id_sklad = null, int? id_na_sklade = null, int? id_narok = null, bool? bezNaroku = null, bool iBudouci = false, int? aIdVelikosti = null)
		{
			return GetVydeje(os_cislo, cislo_pom, id_pomucky, id_sklad, id_na_sklade, id_narok, bezNaroku, iBudouci, aIdVelikosti);
		}

		/// <summary>
		/// Covers all employees in reservation mode with iBudouci false. It returns records not yet
		/// issued ('n'), or issued with a date after today.
		/// </summary>
		public static DataTable GetRezervovane(string id_pomucky = null,
			string id_sklad = null, int? id_na_sklade = null, bool? includeZneplatnene = null)
		{
			return GetVydeje(null, null, id_pomucky, id_sklad, id_na_sklade, null, null, false, null, true, includeZneplatnene);
		}

		/// <summary>
		/// Runs with iBudouci true, so the SQL has no date window, and then splits the rows in
		/// memory at tomorrow's midnight. pouzeRezervovane keeps dates from tomorrow on; otherwise
		/// it keeps today and earlier.
		/// </summary>
		public static DataTable GetVydejeInventura(string id_pomucky, string id_sklad = null,
			int? id_na_sklade = null, bool pouzeRezervovane = false, bool? includeZneplatnene = null)
		{
			DataTable table = GetVydeje(null, null, id_pomucky, id_sklad, id_na_sklade, null, null, true, null, false, includeZneplatnene);
			DateTime zitra = DateTime.Today.AddDays(1);
			// Comparisons with a null dat_vydeje are false, so rows without a date are dropped in
			// both modes.
			var rows = table.AsEnumerable().Where(row => (pouzeRezervovane ?
				row.Field<DateTime?>("dat_vydeje") >= zitra :
				row.Field<DateTime?>("dat_vydeje") < zitra)).ToArray();
			// CopyToDataTable throws on an empty sequence, so an empty result returns an empty
			// copy of the schema instead.
			return rows.Length == 0
				? table.Clone()
				: rows.CopyToDataTable();
		}

		private static DataTable GetVydeje(decimal? os_cislo = null, int? cislo_pom = null, string id_pomucky = null,
				string id_sklad = null, int? id_na_sklade = null, int? id_narok = null, bool? bezNaroku = null, bool iBudouci = false, int? aIdVelikosti = null, bool pouzeRezervovane = false, bool? includeZneplatnene = null)
		{
			string command =
				"SELECT id_vydeje, vyd.os_cislo, vyd.cislo_pom, vyd.id_na_sklade id_na_sklade, vyd.mnozstvi, vydal, vyd.id_narok, dat_vydeje, poznamka vyd_pozn, cena_akt, pomu_pozn, skl.id_pomucky, skl.id_sklad id_sklad, pomu.nazev pomucka, jednotka, vracet, vyznam duvod, cis_skl.nazev, hodnota velikost, pohlavi, nar.perioda, vyd.cas_potvrzeno " +
				"FROM pomucky_vydej vyd " +
				"JOIN pomucky_na_sklade skl ON skl.id_na_sklade = vyd.id_na_sklade " +
				"JOIN pomucky pomu ON skl.id_pomucky = pomu.id_pomucky " +
				"LEFT JOIN univ_cisel duv ON duv.id = 81 AND vyd.id_duvodu = duv.cislo " +
				"JOIN cis_sklad cis_skl ON cis_skl.sklad = skl.id_sklad " +
				"LEFT JOIN pomucky_cis_vel vel on vel.id_velikosti = skl.id_velikosti " +
				"LEFT JOIN pomucky_narok nar on nar.id_narok = vyd.id_narok " +
				"WHERE vyd.stornovano NOT LIKE 'a' AND vyd.dat_vrac IS NULL";
			// The date window is skipped when iBudouci is true. Otherwise the default keeps issued
			// records dated up to today, and pouzeRezervovane keeps the opposite set: unissued
			// records, or issued ones dated after today.
			if (!iBudouci)
			{
				if (pouzeRezervovane)
				{
					command += " AND (vyd.vydano = 'n' OR (vyd.vydano = 'a' AND vyd.dat_vydeje > @datum))";
				}
				else
				{
					command += " AND vyd.vydano = 'a' AND vyd.dat_vydeje <= @datum";
				}
			}
			// Only an explicit false hides records whose stock item has a dat_znepl. Both null and
			// true include them.
			if (includeZneplatnene == false)
			{
				command += " AND skl.dat_znepl IS NULL";
			}
			if (os_cislo != null)
				command += " AND vyd.os_cislo = @os_cislo";
			// cislo_pom is applied only together with os_cislo and is ignored on its own.
			if (os_cislo != null && cislo_pom != null)
				command += " AND vyd.cislo_pom = @cislo_pom";
			if (!string.IsNullOrEmpty(id_pomucky))
				command += " AND skl.id_pomucky = @id_pomucky";
			if (!string.IsNullOrEmpty(id_sklad))
				command += " AND skl.id_sklad = @id_sklad";
			if (id_na_sklade != null)
				command += " AND vyd.id_na_sklade = @id_na_sklade";
			if (id_narok != null)
				command += " AND vyd.id_narok = @id_narok";
			// bezNaroku works as a three-way filter: true keeps records without narok_podle, false
			// keeps records with it, and null applies no filter.
			if (bezNaroku == true)
				command += " AND narok_podle is null";
			if (bezNaroku == false)
				command += " AND narok_podle is not null";
			if (aIdVelikosti != null)
				command += " AND skl.id_velikosti = @id_velikosti";
			command += " ORDER BY dat_vydeje DESC";

			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, @"os_cislo", DbType.Decimal, os_cislo);
			SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int32, cislo_pom);
			SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, id_pomucky);
			SqlPrikaz.AddInParametr(param, "id_na_sklade", DbType.Int32, id_na_sklade);
			SqlPrikaz.AddInParametr(param, "id_narok", DbType.Int32, id_narok);
			SqlPrikaz.AddInParametr(param, "id_sklad", DbType.String, id_sklad);
			// @datum is today at midnight, so "<= @datum" includes records dated today.
			SqlPrikaz.AddInParametr(param, "datum", DbType.DateTime, DateTime.Now.Date);
			SqlPrikaz.AddInParametr(param, "id_velikosti", DbType.Int32, aIdVelikosti);
			// Declaring dat_vydeje as DateTime is what lets callers use
			// Field<DateTime>("dat_vydeje") for sorting and comparison.
			DataColumn[] col = new[]
			{
				new DataColumn("dat_vydeje", typeof(DateTime))
			};
			DataTable returnValue = SqlPrikaz.ExecuteCommand(command, col, true, ref param);
			// cas_potvrzeno is converted from its text form into a DateTime column.
			returnValue.ChangeColumnDataType("cas_potvrzeno", typeof(DateTime), source_type: "string17");

			return returnValue;
		}

		/// <summary>
		/// Computes the next allowed issue date from the last one. When no unit is passed, the unit
		/// is read from the "pomucky_zpusper" parameter.
		/// </summary>
		public static DateTime? DalsiVydej(DateTime? aDatumVydeje, Int16 aPerioda, string aJednotkaPeriody = null)
		{
			DateTime? returnValue = null;
			string jednotkaPeriody = null;
			if (aJednotkaPeriody == null)
			{
				jednotkaPeriody = Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi, 0);
			}
			else
			{
				jednotkaPeriody = aJednotkaPeriody;
			}
			// A null date or a zero period returns the input unchanged, so null stays null.
			if (aDatumVydeje == null || aPerioda == 0)
			{
				return aDatumVydeje;
			}
			DateTime datum = aDatumVydeje.Value;
			switch (jednotkaPeriody)
			{
				// In months mode the date first snaps to the 1st of its month. An issue on the
				// 20th with period 6 therefore gives the 1st of the month six months later.
				case @"m":
					datum = new DateTime(datum.Year, datum.Month, 1);
					returnValue = datum.AddMonths(aPerioda);
					break;
				default:
					// Any unit other than "m" counts in days. For example, period 30 adds 30 days.
					returnValue = datum.AddDays(aPerioda);
					break;
			}
			return returnValue;
		}

		/// <summary>
		/// Quantity and period are written only when non-null. Size is always written, so passing
		/// null clears it. Each update also resets datum_potvrzeni to null.
		/// </summary>
		public static void UpdateNarok(int id_narok, int? mnozstvi, int? perioda, int? id_velikosti)
		{
			string command = @"UPDATE pomucky_narok SET";
			if (mnozstvi != null)
			{
				command += " mnozstvi=@mnozstvi,";
			}
			if (perioda != null)
			{
				command += " perioda=@perioda,";
			}
			// This fixed assignment always follows the optional ones, so each optional part can
			// end with a comma.
			command += " id_velikosti=@id_velikosti, datum_potvrzeni=null";
			command += " WHERE id_narok=@id_narok";
			ParametryPrikazu aParam = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(aParam, "id_narok", DbType.Int32, id_narok);
			SqlPrikaz.AddInParametr(aParam, "mnozstvi", DbType.Int32, mnozstvi);
			SqlPrikaz.AddInParametr(aParam, "perioda", DbType.Int32, perioda);
			SqlPrikaz.AddInParametr(aParam, "id_velikosti", DbType.Int32, id_velikosti);
			SqlPrikaz.ExecuteCommand(command, ref aParam);
		}

		/// <summary>
		/// Lists transfers not yet received that target any warehouse returned by GetSklady. It
		/// returns null when that list is empty.
		/// </summary>
		public static DataTable GetPrevodyMeziSklady()
		{
			DataTable skladyTable = GetSklady();
			if (skladyTable.Rows.Count < 1) return null;
			string command =
				@"
                SELECT 
                    s.id_prevodu, s.sklad_ze, sz.nazev AS nazev_sklad_ze, s.sklad_na, sn.nazev AS nazev_sklad_na, s.datum_expedice, s.poznamka, s.uzivatel
                FROM sklady_prevod s
                LEFT OUTER JOIN pomucky_prevod p ON s.id_prevodu = p.id_sklady_prevod
                LEFT JOIN cis_sklad sz ON s.sklad_ze = sz.sklad
                LEFT JOIN cis_sklad sn ON s.sklad_na = sn.sklad
                WHERE s.datum_prijeti IS NULL
                    AND (";
			ParametryPrikazu param = new ParametryPrikazu();
			int poradi = 0;
			foreach (DataRow dr in skladyTable.Rows)
			{
				string sklad = dr["sklad"].ToString().Trim();
				if (!String.IsNullOrEmpty(sklad))
				{
					// Each non-empty warehouse code gets its own parameter, sklad_na0, sklad_na1
					// and so on, joined by OR.
					string nazevParametru = "sklad_na" + poradi++;
					command += " s.sklad_na = @" + nazevParametru + " OR";
					SqlPrikaz.AddInParametr(param, nazevParametru, DbType.String, sklad);
				}
			}
			// Removes the "OR" left after the last condition before the bracket is closed.
			command = command.Substring(0, command.Length - 2);
			command += ")";
			// The LEFT JOIN to pomucky_prevod repeats a transfer once per item. Grouping collapses
			// these back to one row per transfer.
			command += " GROUP BY s.id_prevodu, s.sklad_ze, sz.nazev, s.sklad_na, sn.nazev, s.datum_expedice, s.uzivatel, s.poznamka";

			DataColumn[] col = new[]
			{
				new DataColumn("datum_expedice", typeof(DateTime))
			};
			return SqlPrikaz.ExecuteCommand(command, col, true, ref param);
		}

		/// <summary>
		/// Lists the items of one transfer and adds an atributy column built from each stock item's
		/// attribute values.
		/// </summary>
		public static DataTable GetPrevadenePomucky(int id_prevodu)
		{
			string command =
				@"
                SELECT pr.id_na_sklade id_na_sklade, nazev, mnozstvi, v.hodnota velikost, pomu_pozn, s.id_pomucky
                FROM pomucky_prevod pr
                LEFT JOIN pomucky_na_sklade s ON s.id_na_sklade = pr.id_na_sklade
                JOIN pomucky po ON s.id_pomucky = po.id_pomucky
                LEFT JOIN pomucky_cis_vel v ON s.id_velikosti = v.id_velikosti
                WHERE id_sklady_prevod = @id_sklady_prevod";
			ParametryPrikazu param = new ParametryPrikazu();
			SqlPrikaz.AddInParametr(param, "id_sklady_prevod", DbType.Int32, id_prevodu);
			DataTable tabulka = SqlPrikaz.ExecuteCommand(command, true, ref param);
			tabulka.Columns.Add(@"atributy");
			foreach (DataRow dr in tabulka.Rows)
			{
				int? id_na_sklade = GetNullOrData.GetInt32(dr["id_na_sklade"]);
				if (id_na_sklade != null)
				{
					List<atribut> atributy = GetAtributyNaSklade(id_na_sklade.Value);
					string atrDoTb = "";
					foreach (atribut atr in atributy)
					{
						atrDoTb += atr.hodnota + ", ";
					}
					// The trailing ", " is trimmed, so values "A" and "B" give "A, B". An item
					// with no attributes gets null, and rows with no id_na_sklade leave atributy
					// unset.
					if (!string.IsNullOrEmpty(atrDoTb))
						dr["atributy"] = atrDoTb.Substring(0, atrDoTb.Length - 2);
					else
						dr["atributy"] = null;
				}
			}
			return tabulka;
		}
	}
}
