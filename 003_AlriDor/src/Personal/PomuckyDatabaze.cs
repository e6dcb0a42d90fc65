/*
 * Moves item data from the old pomu tables (pomu, pomu_cis_detail, pomu_vel_zam, pomu_sklad,
 * pomu_zam) into the new pomucky tables. PrepnutiNaNovouDBStrukturu drives the whole run and
 * refuses to start once Pomucky.NovyModulPomucek reports the switch as done. It empties the new
 * tables, converts the catalog, claims and claim exceptions, fills in claim sizes, makes sure a
 * warehouse exists, and then converts stock and issued items in that order. Old size data comes in
 * two slots, each a type id, an item id and free text; GetIdVelikosti, GetVelikost and
 * ZiskejIdVelikosti turn the two slots into one new size id and create any size or fallback type
 * that is missing. TabulkaPrevedena and TabulkaSmazana let callers check progress by counting
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Data;

namespace AlriDor.Personal
{
	/// <summary>
	/// Every member is static and the class keeps no fields, so the database is the only state
	/// shared between the steps.
	/// </summary>
	public class PomuckyDatabaze
	{
		#region Převedení pomůcek
		/// <summary>
		/// Name given to the fallback type that ZiskejIdVelikosti creates for sizes with type id 0.
		/// The lookup query there spells the same text literally, so both must be changed together.
		/// </summary>
		private const string _pomuCisNazevOstatni = "Ostatní";

		//převod informací z číselníku pomůcek
		public static void PrevedCiselnikPomucek()
		{
			if (!ExistujiData("pomu")) return;
			// Reads one row per catalog item from pomu. The LEFT OUTER JOINs add per-item counts
			// of non-null values from pomu_sklad, and they keep items that have no stock rows,
			// whose count columns then come back NULL.
			string dCommand = "SELECT p.cis_pomucky, nazev, jednotka, perioda, vracet, cis_rizik, z.znacka, m.model, i.inv_cislo, v.vyr_cislo, vel1, vel2 FROM pomu p ";
			dCommand += "LEFT OUTER JOIN(SELECT cis_pomucky, COUNT(*) znacka FROM pomu_sklad WHERE znacka IS NOT NULL GROUP BY cis_pomucky) z ON p.cis_pomucky = z.cis_pomucky ";
			dCommand += "LEFT OUTER JOIN(SELECT cis_pomucky, COUNT(*) model FROM pomu_sklad WHERE model IS NOT NULL GROUP BY cis_pomucky) m ON p.cis_pomucky = m.cis_pomucky ";
			dCommand += "LEFT OUTER JOIN(SELECT cis_pomucky, COUNT(*) inv_cislo FROM pomu_sklad WHERE inv_cislo IS NOT NULL GROUP BY cis_pomucky) i ON p.cis_pomucky = i.cis_pomucky ";
			dCommand += "LEFT OUTER JOIN(SELECT cis_pomucky, COUNT(*) vyr_cislo FROM pomu_sklad WHERE vyr_cislo IS NOT NULL GROUP BY cis_pomucky) v ON p.cis_pomucky = v.cis_pomucky";
			DataTable dTable = Data.SqlPrikaz.ExecuteCommand(dCommand);
			foreach (DataRow dRow in dTable.Rows)
			{
				string id = dRow["cis_pomucky"].ToString().Trim();
				string nazev = dRow["nazev"].ToString().Trim();
				string jednotka = dRow["jednotka"].ToString().Trim();
				// This sits outside the per-row try, so a NULL or non-numeric perioda throws out
				// of the whole conversion rather than skipping the row.
				int perioda = int.Parse(dRow["perioda"].ToString().Trim());
				int? vel1 = Data.GetNullOrData.GetInt32(dRow["vel1"]), vel2 = Data.GetNullOrData.GetInt32(dRow["vel2"]);
				// Uses vel1 unless it is below 1, in which case vel2 is used. Examples: vel1=3
				// gives 3 and vel1=0, vel2=5 gives 5. A NULL vel1 makes the lifted comparison
				// false, so the result is NULL even when vel2 is set.
				int? velikost = vel1 < 1 ? vel2 : vel1;
				// Catches the case where the chosen value is still 0 or negative, for example
				// vel1=0 and vel2=0. A NULL result passes through unchanged.
				if (velikost < 1) velikost = null; //k nule se nikdy nemáme odkazovat

				// The parameter is read once per row for the current period (Globals.AktObdobi),
				// with 0 as the default.
				string zpusperioda = AlriDor.Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi, 0);
				// A missing or non-positive period gets a default: 365 when the parameter is "d",
				// and 12 for any other value.
				if (perioda < 1)
					perioda = zpusperioda == "d" ? 365 : 12;

				string vracet = dRow["vracet"].ToString().Trim();
				// GetString can return null for a DB NULL, which is why the trim below is guarded.
				string rizika = Data.GetNullOrData.GetString(dRow["cis_rizik"]);
				if (!string.IsNullOrEmpty(rizika))
					rizika = rizika.Trim();

				//ignorované hodnoty
				string znacka = dRow["znacka"].ToString().Trim();
				string model = dRow["model"].ToString().Trim();
				string inv_cislo = dRow["inv_cislo"].ToString().Trim();
				string vyr_cislo = dRow["vyr_cislo"].ToString().Trim();

				// Any exception from creating the item is swallowed, so one failing row is skipped
				// and the loop goes on with the rest.
				try
				{
					AlriDor.Personal.Pomucky.ZalozNovouPomucku(id, nazev, jednotka, perioda, vracet, 1, rizika, velikost, true);
				}
				catch (Exception)
				{
				}
			}
		}

		//zkontroluje jestli v dané tabulce existují data
		private static bool ExistujiData(string aTabulka)
		{
			// The table name is concatenated into the SQL and every caller passes a fixed literal.
			// A NULL result falls back to 0, which reads as "no data".
			return Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM " + aTabulka, 0) > 0;
		}

		//zkontroluje jestli převod dané staré tabulky proběhl v pořádku
		public static bool TabulkaPrevedena(string aStara)
		{
			try
			{
				// Only the five names known to GetNovouTabulku can be checked; any other name
				// reports false.
				string novaTabulka = GetNovouTabulku(aStara);
				if (novaTabulka == null)
					return false;

				string dPrikaz1 = "SELECT COUNT(*) FROM " + aStara;
				string dPrikaz2 = "SELECT COUNT(*) FROM " + novaTabulka;
				int pocetStare = Data.SqlPrikaz.ExecuteScalarInt32(dPrikaz1, 0), pocetNove = Data.SqlPrikaz.ExecuteScalarInt32(dPrikaz2, 0);
				// Old and new counts are not compared for equality. Any row in the new table
				// counts as converted, so 100 old rows against 1 new row returns true.
				if (pocetStare == 0) //pokud stará tabulka neobsahuje data, považuji přechod jako dokončený
					return true;
				return pocetNove > 0;
			}
			catch
			{
				// Any failure, for example a missing table, reports the table as not converted.
				return false;
			}
		}

		//zkontroluje jestli byla daná tabulka vymazána
		public static bool TabulkaSmazana(string aTabulka)
		{
			try
			{
				int? pocet = Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM " + aTabulka);
				// A count of 0 or a NULL scalar both count as deleted.
				return pocet == 0 || !pocet.HasValue;
			}
			catch
			{
				// A failing query, such as one against a table that no longer exists, is also read
				// as deleted.
				return true; //pokud se nenajde tabulka tak chyba nenastave na true...
			}
		}

		//zjistí názvy nových tabulek podle starých
		private static string GetNovouTabulku(string aStara)
		{
			// Maps an old table name to the table that replaces it, and returns null for names
			// that have no mapping.
			switch (aStara)
			{
				case "pomu":
					return "pomucky";
				case "pomu_cis_detail":
					return "pomucky_cis_vel";
				case "pomu_vel_zam":
					return "pomucky_narok";
				case "pomu_sklad":
					return "pomucky_na_sklade";
				case "pomu_zam":
					return "pomucky_vydej";
				default:
					return null;
			}
		}

		//PŘEVÁDĚNÍ REFERENČNÍCH TABULEK
		//Převod velikostí získáme velikostní řady
		public static void PrevodVelikosti()
		{
			// Turns each pomu_cis_detail row into a size in the new structure. id_cis becomes the
			// type, hod_pol the value and pohl the gender.
			if (!ExistujiData("pomu_cis_detail")) return; //pokud jsou tabulky prázdné, není co převádět

			string dCommand = "SELECT * FROM pomu_cis_detail";
			DataTable dTable = Data.SqlPrikaz.ExecuteCommand(dCommand);

			//v tuto chvíli ignorujeme věci jako množství a jednotka, ty se jednoduše v nových tabulkách nenajdou, bereme si akorát velikost a řadu
			foreach (DataRow dRow in dTable.Rows)
			{
				// Errors are caught per row, so a bad id_cis or a failed create only drops that
				// one size.
				try
				{
					int typ = int.Parse(dRow["id_cis"].ToString().Trim());
					string hodnota = dRow["hod_pol"].ToString().Trim();
					string pohlavi = Data.GetNullOrData.GetString(dRow["pohl"], true);
					// Gender "o" is stored as "v". GetVelikost applies the same mapping, so sizes
					// created here and sizes looked up later use the same code.
					if (pohlavi == "o") pohlavi = "v";
					AlriDor.Personal.Pomucky.ZalozVelikost(hodnota, pohlavi, typ);
				}
				catch (Exception)
				{
				}
			}
		}

		//převede dvě velikosti ze staré podoby to nové
		public static int? GetIdVelikosti(short? aIdCis1, short? aIdPol1, string aVel1, short? aIdCis2, short? aIdPol2, string aVel2)
		{
			string pohlavi1 = "v", pohlavi2 = "v";
			// A type id of -1 in both slots means no size was assigned at all. Any other mix goes
			// on to the slot lookups below.
			if (aIdCis1 == -1 && aIdCis2 == -1) return null; //pokud jsme pořád mysleli sami sobě a skutečně jsme pomůcce nepřiřadili velikost, skončíme

			string vel1, vel2;
			// Each slot gives its text and gender through out parameters. The starting "v" values
			// above are always overwritten.
			GetVelikost(aIdCis1, aIdPol1, aVel1, out vel1, out pohlavi1);
			GetVelikost(aIdCis2, aIdPol2, aVel2, out vel2, out pohlavi2);

			//přiřadíme hodnoty pro konkrétní pomůcku
			string velikost = vel1 ?? string.Empty;
			// Joins the two texts as "first, second", or keeps whichever one is non-empty.
			// Example: slot 1 (type 0, text "42") and slot 2 (type 3, item 7 → hod_pol "L") give
			// "42, L".
			if (velikost.Length > 0 && !string.IsNullOrEmpty(vel2))
				velikost += ", ";
			velikost += vel2;
			// Nothing readable in either slot means the row gets no size.
			if (string.IsNullOrEmpty(velikost)) return null; //pokud je součettěchto řetězců prázdný, nepřipojujeme pomůcce velikost

			int? typ = aIdCis1;
			string pohlavi = pohlavi1;

			//toto je tedy pouze myslím v případě, že se jedná o neumístěnou velikost
			if (aIdCis1 == null || aIdCis1 == -1 || (aIdCis1 == 0 && string.IsNullOrEmpty(aVel1)))
			{
				typ = aIdCis2;
				pohlavi = pohlavi2;
			}
			// typ cannot be null here. Slot 2's type is only used when slot 1 produced no text,
			// and a NULL slot 2 type also produces no text, so that combination already returned
			// at the empty check.
			int IdTypu = typ.Value;

			//Pošleme to, vrací nám to hodnotu, kterou přiřadíme pomůcce
			return ZiskejIdVelikosti(ref IdTypu, velikost, pohlavi);
		}

		//získá velikost a pohlaví do výstupních parametrů
		private static short? GetVelikost(short? aIdCis, short? aIdPol, string aVel, out string aVelikost, out string aPohlavi)
		{
			short? IdCis = aIdCis, IdPol = aIdPol;
			aVelikost = string.Empty;
			aPohlavi = "v";
			// Type NULL or -1 leaves the empty text and gender "v" set above.
			if (IdCis != null && IdCis != -1)
			{
				// Type 0 carries the size as free text in aVel, which is returned as is and may be
				// null. No table lookup is made and the gender stays "v".
				if (IdCis == 0)
					aVelikost = aVel;
				else
				{
					// Any other type is looked up in pomu_cis_detail by type and item. A NULL item
					// id leaves the text empty.
					if (IdCis != null && IdPol != null)
					{
						//ziskání dat pomoci dat z pomu_cis_detail, kam je vedene id_cis a id_pol
						using (IDataReader reader = Data.SqlPrikaz.ExecuteReader(string.Format("SELECT hod_pol, pohl FROM pomu_cis_detail WHERE id_cis = {0} AND id_pol = {1}", IdCis, IdPol), (ParametryPrikazu)null))
						{
							// Only the first matching row is used, and no match leaves the
							// defaults in place.
							if (reader.Read())
							{
								aVelikost = Data.GetNullOrData.GetString(reader, "hod_pol", string.Empty, true);
								aPohlavi = Data.GetNullOrData.GetString(reader, "pohl", true);
								if (aPohlavi == "o") aPohlavi = "v";
							}
						}
					}
				}
			}
			return IdPol;
		}

		private static void UpdateVelikostiStareTabulky(string tabulka)
		{
			// Picks rows where both vel1 and vel2 are non-null. The table name is concatenated
			// into the SQL.
			string velCommand = "SELECT id_cis1, vel1, vel2 FROM " + tabulka + " WHERE vel1 IS NOT NULL AND vel2 IS NOT NULL";
			DataTable velTable = Data.SqlPrikaz.ExecuteCommand(velCommand);

			foreach (DataRow velRow in velTable.Rows)
			{
				string vel1 = velRow["vel1"].ToString().Trim();
				string vel2 = velRow["vel2"].ToString().Trim();
				// A NULL id_cis1 makes int.Parse throw, and this method has no catch of its own.
				int IdCis = int.Parse(velRow["id_cis1"].ToString().Trim());
				string velikost = vel1;
				// After trimming, the value becomes "vel1, vel2" when both parts are non-empty and
				// stays vel1 otherwise.
				if (!string.IsNullOrEmpty(vel1) && !string.IsNullOrEmpty(vel2))
				{
					velikost = vel1.Trim() + ", " + vel2.Trim();
				}

				// IdCis is passed by ref. When it was 0, the value bound to @id_cis1 below is the
				// fallback type id rather than 0.
				int IdVelikosti = ZiskejIdVelikosti(ref IdCis, velikost);

				ParametryPrikazu parametry = new ParametryPrikazu();
				Data.SqlPrikaz.AddInParametr(parametry, "id_velikosti", DbType.Int32, IdVelikosti);
				Data.SqlPrikaz.AddInParametr(parametry, "vel1", DbType.String, vel1);
				Data.SqlPrikaz.AddInParametr(parametry, "vel2", DbType.String, vel2);
				Data.SqlPrikaz.AddInParametr(parametry, "id_cis1", DbType.Int32, IdCis);
				// Writes the size id into id_pol1 of every row that matches this type and this
				// pair of texts, not only the row just read.
				Data.SqlPrikaz.ExecuteCommand("update " + tabulka + " set id_pol1=@id_velikosti where id_cis1=@id_cis1 and vel1=@vel1 and vel2=@vel2", true, ref parametry, null);
			}
		}

		//Vrací id velikosti pro získanou hodnotu. Hledá
		private static int ZiskejIdVelikosti(ref int aIdCis, string aHodnota, string aPohlavi = null)
		{
			//pokud jsou to pomůcky založené mnou.... pokud ne lze pak i padnout na Id velikosti, to by nemělo nastat
			if (aIdCis == 0)
			{
				// Type 0 stands for free-text sizes that have no type of their own. They are
				// gathered under the type named 'Ostatní', which is created when the lookup in
				// pomu_cis returns nothing (0).
				int IdCis = Data.SqlPrikaz.ExecuteScalarInt32("SELECT id_cis FROM pomu_cis WHERE naz_cis = 'Ostatní'", 0);
				if (IdCis == 0)
					IdCis = Pomucky.ZalozTypCiselniku(_pomuCisNazevOstatni);
				// Writing back through ref lets callers see the real type id they ended up using.
				aIdCis = IdCis;
			}

			// The lookup uses the gender exactly as passed, which may be null. The default "v" is
			// applied only when a new size has to be created.
			int? IdVel = Pomucky.GetIDVelikosti(aIdCis, aHodnota, aPohlavi);
			if (IdVel.HasValue)
				return IdVel.Value;
			if (aPohlavi == null) aPohlavi = "v";
			IdVel = Pomucky.ZalozVelikost(aHodnota, aPohlavi, aIdCis);
			// .Value throws if ZalozVelikost returns null, and that exception reaches the caller.
			return IdVel.Value;
		}

		//Provede převod pomucek vyze a nároku tak, aby odpovídaly.
		public static void NarokVyjimky()
		{
			// Under SQL three-valued logic, a NULL z_pm fails the NOT LIKE test, so only rows with
			// a non-NULL z_pm other than 'a' and with pouzit 'a' are read.
			string command = "SELECT * FROM pomu_vel_zam WHERE z_pm not LIKE 'a' AND pouzit LIKE 'a'";
			DataTable table = Data.SqlPrikaz.ExecuteCommand(command);

			foreach (DataRow dataRow in table.Rows)
			{
				string z_pm = Data.GetNullOrData.GetString(dataRow["z_pm"]);//nepotřebujeme to, zjištujeme jestli jde o výjimku
				if (!string.IsNullOrEmpty(z_pm))
					z_pm = dataRow["z_pm"].ToString().Trim();

				// int.Parse and decimal.Parse throw on NULL, which stops this step for all
				// remaining rows.
				decimal osCislo = decimal.Parse(dataRow["os_cislo"].ToString().Trim());
				int cisloPom = int.Parse(dataRow["cislo_pom"].ToString().Trim());
				int? perioda = Data.GetNullOrData.GetInt32(dataRow["perioda"]);
				decimal? pocet = Data.GetNullOrData.GetDecimal(dataRow["pocet"]);
				string cisPomucky = dataRow["cis_pomucky"].ToString().Trim();
				short? id_cis1 = Data.GetNullOrData.GetInt16(dataRow["id_cis1"]), id_pol1 = Data.GetNullOrData.GetInt16(dataRow["id_pol1"]);
				string vel1 = Data.GetNullOrData.GetString(dataRow["vel1"], true);
				short? id_cis2 = Data.GetNullOrData.GetInt16(dataRow["id_cis2"]), id_pol2 = Data.GetNullOrData.GetInt16(dataRow["id_pol2"]);
				string vel2 = Data.GetNullOrData.GetString(dataRow["vel2"], true);
				int? id_vel = GetIdVelikosti(id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2);
				// The quantity is pocet rounded with banker's rounding and at least 1. Examples:
				// NULL gives 1, 2.5 gives 2 and 0.4 gives 0, which is then raised to 1.
				int mnozari = pocet.HasValue ? (int)Math.Round(pocet.Value) : 1;
				if (mnozari < 1) mnozari = 1;

				ParametryPrikazu parametry = new ParametryPrikazu();
				Data.SqlPrikaz.AddInParametr(parametry, "os_cislo", DbType.Decimal, osCislo);
				Data.SqlPrikaz.AddInParametr(parametry, "cislo_pom", DbType.Int32, cisloPom);
				Data.SqlPrikaz.AddInParametr(parametry, "id_pomucky", DbType.String, cisPomucky);
				// Looks for an existing claim row for the same person, employment number and item
				// with narok_podle 'o'.
				DataTable narokPom = Data.SqlPrikaz.ExecuteCommand("SELECT * FROM pomucky_narok WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND id_pomucky = @id_pomucky AND narok_podle = 'o'", true, ref parametry, null);

				if (narokPom.Rows.Count > 0)
				{
					int? periodaStara = Data.GetNullOrData.GetInt32(narokPom.Rows[0]["perioda"]);
					int mnozariStare = int.Parse(narokPom.Rows[0]["mnozstvi"].ToString().Trim());
					// The row is updated only when the period or the quantity differs. Lifted
					// comparison treats NULL against NULL as equal and NULL against 5 as
					// different. A row where only the size changed is left as it is.
					if (perioda != periodaStara || mnozari != mnozariStare)
						Pomucky.UpdateNarok(int.Parse(dataRow["id_narok"].ToString().Trim()), new int?(mnozari), perioda, id_vel);
				}
				else
					Pomucky.ZalozNarok(osCislo, cisloPom, cisPomucky, mnozari, 'o', perioda, id_vel);
			}
		}

		//Dodělává velikosti. Velikosti se seženou z přiřazených velikostí druhu práce ke každé pracovní pomůcce
		private static void DoplnVelikosti()
		{
			// Goes through every workplace, then every employment relation at that workplace, then
			// every claim of that relation.
			DataTable pracovistePomuckyTable = AlriDor.PracovniMista.PracMista.SeznamPM();

			foreach (DataRow pracovisteRow in pracovistePomuckyTable.Rows)
			{
				int PM_Id = int.Parse(pracovisteRow["id"].ToString().Trim());
				// Relations are taken as they stand at the moment of the run, so only those
				// current then are visited.
				DateTime datTest = DateTime.Now;
				List<AlriDor.Systemizace.StrPracPom> pomeryTable = AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(PM_Id, datTest);

				foreach (AlriDor.Systemizace.StrPracPom pomer in pomeryTable)
				{
					AlriDor.Personal.PracovniPomucky pp = new AlriDor.Personal.PracovniPomucky();
					DataTable ppTable = pp.NarokZamestnance(pomer.OsCislo, pomer.CisloPom);
					foreach (DataRow ppRow in ppTable.Rows)
					{
						string vel1 = AlriDor.Data.GetNullOrData.GetString(ppRow["vel1"], true);
						string vel2 = AlriDor.Data.GetNullOrData.GetString(ppRow["vel2"], true);
						// The texts are joined only when both are set. If only vel2 is set, vel1
						// stays empty and that claim gets no size.
						if (!string.IsNullOrEmpty(vel1) && !string.IsNullOrEmpty(vel2))
							vel1 = vel1 + ", " + vel2;

						if (!string.IsNullOrEmpty(vel1))
						{
							//získáme kód velikosti pro zadaný řetězec
							string idPomucky = ppRow["cis_pomucky"].ToString().Trim();
							ParametryPrikazu parametry = new ParametryPrikazu();
							Data.SqlPrikaz.AddInParametr(parametry, "id_pomucky", System.Data.DbType.String, idPomucky);
							// The size type comes from the new item row. An item missing from
							// pomucky is skipped.
							System.Data.DataTable pomuckyTable = Data.SqlPrikaz.ExecuteCommand("SELECT id_cis_typ FROM pomucky WHERE id_pomucky = @id_pomucky", true, ref parametry, null);
							if (pomuckyTable.Rows.Count >= 1) //pokud se najde instance vrací řádku
							{
								int id_cis_typ = int.Parse(pomuckyTable.Rows[0][0].ToString().Trim());
								// A type of 0 is swapped for the fallback type through ref before
								// the size id is found or created.
								int id_vel = ZiskejIdVelikosti(ref id_cis_typ, vel1);

								// These are appended to the same parameter set that already holds
								// @id_pomucky, so that set serves both the SELECT above and the
								// UPDATE below.
								Data.SqlPrikaz.AddInParametr(parametry, "os_cislo", System.Data.DbType.Decimal, pomer.OsCislo);
								Data.SqlPrikaz.AddInParametr(parametry, "cislo_pom", System.Data.DbType.Int16, pomer.CisloPom);
								Data.SqlPrikaz.AddInParametr(parametry, "id_velikosti", System.Data.DbType.Int32, id_vel);

								// Updates every claim row of this person, employment number and
								// item.
								Data.SqlPrikaz.ExecuteCommand("UPDATE pomucky_narok SET id_velikosti = @id_velikosti WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND id_pomucky = @id_pomucky", true, ref parametry, null);
							}
						}
					}
				}
			}
		}

		//převede pomůcky na sklad
		public static void PrevedPomuckyNaSklad()
		{
			// Only rows with no dat_znepl are moved into the new stock.
			string command = "SELECT cis_pomucky, sklad, prij_mn, vyd_mn, cena, pomu_pozn, id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2, znacka, model, inv_cislo, vyr_cislo " +
			"FROM pomu_sklad WHERE dat_znepl IS NULL";
			DataTable table = Data.SqlPrikaz.ExecuteCommand(command);

			foreach (DataRow dataRow in table.Rows)
			{
				string id_pomucky = dataRow["cis_pomucky"].ToString().Trim();
				// Rows whose item did not reach the new catalog are skipped.
				bool partExists = Pomucky.ExistujeIdPomucky(id_pomucky);

				if (partExists)
				{
					string sklad = dataRow["sklad"].ToString().Trim();
					if (sklad == "X" || string.IsNullOrEmpty(sklad)) //pokud je daný název skladu složený z písmene X nebo je to prázdný string, pokus se najít první sklad který je v databázi
					{
						DataTable tblSklady = VsechnySklady();
						// Rows[0] throws when cis_sklad is empty. PrepnutiNaNovouDBStrukturu runs
						// its default-warehouse step before this method. Without ORDER BY, the
						// "first" warehouse is whichever row the database returns first.
						sklad = tblSklady.Rows[0]["sklad"].ToString().Trim();
					}
					decimal prijato = decimal.Parse(dataRow["prij_mn"].ToString().Trim()), vydano = decimal.Parse(dataRow["vyd_mn"].ToString().Trim());
					// Each amount is rounded before subtracting. Example: received 10.4 and issued
					// 3.6 give 10 - 4 = 6.
					int mnozstvi = (int)Math.Round(prijato) - (int)Math.Round(vydano);

					// Only a positive balance is stocked, so fully issued rows and rows with more
					// issued than received are dropped.
					if (mnozstvi >= 1) //zajištění že do nového skladu dáme kladný počet pomůcek na sklad.
					{
						decimal? cena = Data.GetNullOrData.GetDecimal(dataRow["cena"]);
						int? prumCena = null;
						if (cena.HasValue)
							prumCena = (int)Math.Round(cena.Value);
						string poznamka = dataRow["pomu_pozn"].ToString().Trim();
						short? id_cis1 = Data.GetNullOrData.GetInt16(dataRow["id_cis1"]), id_pol1 = Data.GetNullOrData.GetInt16(dataRow["id_pol1"]);
						string vel1 = Data.GetNullOrData.GetString(dataRow["vel1"], true);
						short? id_cis2 = Data.GetNullOrData.GetInt16(dataRow["id_cis2"]), id_pol2 = Data.GetNullOrData.GetInt16(dataRow["id_pol2"]);
						string vel2 = Data.GetNullOrData.GetString(dataRow["vel2"], true);
						int? id_velikosti = GetIdVelikosti(id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2);

						string znacka = Data.GetNullOrData.GetString(dataRow["znacka"]);
						string model = Data.GetNullOrData.GetString(dataRow["model"]);
						string inv_cislo = Data.GetNullOrData.GetString(dataRow["inv_cislo"]);
						string vyr_cislo = Data.GetNullOrData.GetString(dataRow["vyr_cislo"]);

						List<AlriDor.Personal.Pomucky.atribut> atributes = new List<AlriDor.Personal.Pomucky.atribut>();
						int? idAtr;

						//pokud jsou složky značky atributy na naskladnění vyplněny
						string atributName = "Značka";
						// Each of the four texts becomes an attribute of the item under a fixed
						// label. PrevedVydane uses the same labels, so the values it looks up
						// match what is stored here.
						if (!string.IsNullOrEmpty(znacka))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(id_pomucky, atributName);
							// The attribute definition is found or created per item. The value is
							// added only if an id comes back, so a failed create simply leaves
							// that attribute out.
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(id_pomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								atributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, znacka));
						}

						atributName = "Model";
						if (!string.IsNullOrEmpty(model))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(id_pomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(id_pomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								atributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, model));
						}

						atributName = "Inv. číslo";
						if (!string.IsNullOrEmpty(inv_cislo))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(id_pomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(id_pomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								atributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, inv_cislo));
						}

						atributName = "Výr. číslo";
						if (!string.IsNullOrEmpty(vyr_cislo))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(id_pomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(id_pomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								atributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, vyr_cislo));
						}
						AlriDor.Personal.Pomucky.PridejNaSklad(id_pomucky, sklad, mnozstvi, prumCena, prumCena, poznamka, id_velikosti, atributes);
					}
				}
			}
		}

		//převede výdeje na vydané pomůcky
		public static void PrevedVydane()
		{
			// Reads every pomu_zam row without a filter and goes through them one at a time with
			// the reader.
			using (IDataReader reader = Data.SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom, cis_pomucky, sklad, uzivatel, cena, pomu_pozn, poznamka, pocet, id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2, znacka, model, inv_cislo, vyr_cislo, dat_vyd, dat_vrac, dat_stor, perioda " +
				"FROM pomu_zam", (ParametryPrikazu)null))
			{
				// Rows whose item is missing from the new catalog are read but produce nothing.
				while (reader.Read())
				{
					decimal osCislo = Data.GetNullOrData.GetDecimal(reader, "os_cislo", decimal.Zero);
					int cisloPom = Data.GetNullOrData.GetInt16(reader, "cislo_pom", (short)0);
					string idPomucky = Data.GetNullOrData.GetString(reader, "cis_pomucky", true);
					string sklad = Data.GetNullOrData.GetString(reader, "sklad", true);
					string username = Data.GetNullOrData.GetString(reader, "uzivatel", true);

					//sklad se nesmí mít název X, o to se pokusím už v předchozích metodách khm... metoda _PridejNaSklad by tuto věc neměla funkčně připustit a spadla by na nepovolenou úpravu
					if (sklad == "X" || string.IsNullOrEmpty(sklad)) //pokud je daný název skladu složený z písmene X nebo je to prázdný string, pokus se najít první sklad který je v databázi
					{
						DataTable tblSklady = VsechnySklady();
						// With no warehouse at all, the row is skipped rather than failing, unlike
						// in PrevedPomuckyNaSklad.
						if (tblSklady.Rows.Count < 1)
							continue; //pokud se nemůže najít sklad
						sklad = tblSklady.Rows[0]["sklad"].ToString().Trim();
					}
					// A warehouse named in old data but absent in the new system is created, using
					// its code as the name plus a suffix.
					if (!AlriDor.Personal.Pomucky.ExistujeSklad(sklad))
					{
						AlriDor.Personal.Pomucky.ZalozSklad(sklad, sklad + " (kvůli převodu dat)");
					}

					// The price stays a decimal here, while PrevedPomuckyNaSklad rounds it to
					// whole units.
					decimal? cena = Data.GetNullOrData.GetDecimal(reader, "cena");

					string poznamka = Data.GetNullOrData.GetString(reader, "pomu_pozn", true);
					// A NULL quantity becomes 0 and the rest is rounded with banker's rounding.
					int pocet = (int)Math.Round(Data.GetNullOrData.GetDecimal(reader, "pocet", decimal.Zero));
					string poznamka_dvd = Data.GetNullOrData.GetString(reader, "poznamka", true);
					short? id_cis1 = Data.GetNullOrData.GetInt16(reader, "id_cis1");
					short? id_pol1 = Data.GetNullOrData.GetInt16(reader, "id_pol1");
					string vel1 = Data.GetNullOrData.GetString(reader, "vel1", true);
					short? id_cis2 = Data.GetNullOrData.GetInt16(reader, "id_cis2");
					short? id_pol2 = Data.GetNullOrData.GetInt16(reader, "id_pol2");
					string vel2 = Data.GetNullOrData.GetString(reader, "vel2", true);
					int? id_velikosti = GetIdVelikosti(id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2);

					string znacka = Data.GetNullOrData.GetString(reader, "znacka", true);
					string model = Data.GetNullOrData.GetString(reader, "model", true);
					string inv_cislo = Data.GetNullOrData.GetString(reader, "inv_cislo", true);
					string vyr_cislo = Data.GetNullOrData.GetString(reader, "vyr_cislo", true);

					List<AlriDor.Personal.Pomucky.atribut> attributes = new List<AlriDor.Personal.Pomucky.atribut>();
					if (AlriDor.Personal.Pomucky.ExistujeIdPomucky(idPomucky)) //pokud opravdu existuje daný id pomůcky
					{
						int? idAtr;

						//pokud jsou složky značky atributy na naskladnění vyplněny
						string atributName = "Značka";
						if (!string.IsNullOrEmpty(znacka))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(idPomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(idPomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								attributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, znacka));
						}

						atributName = "Model";
						if (!string.IsNullOrEmpty(model))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(idPomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(idPomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								attributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, model));
						}

						atributName = "Inv. číslo";
						if (!string.IsNullOrEmpty(inv_cislo))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(idPomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(idPomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								attributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, inv_cislo));
						}

						atributName = "Výr. číslo";
						if (!string.IsNullOrEmpty(vyr_cislo))
						{
							idAtr = AlriDor.Personal.Pomucky.GetIdAtributu(idPomucky, atributName);
							if (!idAtr.HasValue)
								idAtr = AlriDor.Personal.Pomucky.ZalozAtribut(idPomucky, atributName); //pokud dosud nebyl definován jako atribut, založím ho
							if (idAtr.HasValue)
								attributes.Add(new AlriDor.Personal.Pomucky.atribut(idAtr.Value, atributName, vyr_cislo));
						}

						#region DOPLŇOVÁNÍ NÁROKŮ
						int? id_narok = null;
						// Finds the claim of this person and employment number for the same item.
						// The loop has no break, so with several matches the last one wins, and
						// with none the issue is stored without a claim.
						foreach (System.Data.DataRow dataRow in Pomucky.GetNarokZamestnance(osCislo, cisloPom).Rows)
						{
							if (dataRow["id_pomucky"].ToString().Trim() != idPomucky) continue;

							id_narok = int.Parse(dataRow["id_narok"].ToString().Trim());

							short perioda = Data.GetNullOrData.GetInt16(reader, "perioda", (short)0);
						}
						#endregion

						DateTime? dat_vyd = Data.GetNullOrData.GetDateTime(reader, "dat_vyd");
						DateTime? dat_vrac = Data.GetNullOrData.GetDateTime(reader, "dat_vrac");
						DateTime? dat_pnev = Data.GetNullOrData.GetDateTime(reader, "dat_stor");
						// A dat_stor value replaces the return date and also marks the issue as
						// cancelled in the insert below.
						if (dat_pnev.HasValue)
							dat_vrac = dat_pnev;
						// Looks for an existing stock record that matches item, warehouse, price,
						// note, size and attributes.
						int? id_na_skl = Pomucky.GetIdNaSklade(idPomucky, sklad, null, cena, poznamka, id_velikosti, attributes); //existuje záznam pro dané informace

						// An issue with no return date gets a new stock record holding its own
						// quantity, and that record replaces the one looked up above.
						if (dat_vrac == null)
						{
							//vrací pomůcku na skladě udělat nový skladový záznam za která s výdajem spojujeme...
							id_na_skl = Pomucky.PridejNaSklad(idPomucky, sklad, pocet, cena, cena, poznamka, id_velikosti, attributes);
						}

						// Returned or cancelled issues with no matching stock record are not
						// inserted.
						if (id_na_skl.HasValue)
						{
							// dat_vyd.Value throws when the old row has no issue date, which ends
							// the whole step.
							_InsertIntoVydane(osCislo, cisloPom, id_na_skl.Value, pocet, id_narok, true, dat_vyd.Value, dat_vrac, null, dat_pnev.HasValue, poznamka_dvd, null, null, username);
						}
					}
				}
			}
		}

		//převede data z výdeje do nových vydaných pomůcek
		private static void _InsertIntoVydane(decimal aOsCislo, int? aCisloPom, int aIdNaSklade, int aMnozstvi, int? aIdNarok, bool aVydano, DateTime aDatVydeje, DateTime? aDatVrac, int? aIdDuvodu, bool aStornovano, string aPoznamka, int? aPrevedeno, int? aVracenoNa, string aVydal)
		{

			// The values are positional, so this parameter order must match the column order of
			// pomucky_vydej. The {0} slot is left for InsertWithSerial, which is given the table
			// and its id_vydeje column.
			string pomuckyVydejInserSql = "INSERT INTO pomucky_vydej VALUES({0},@os_cislo,@cislo_pom,@id_na_sklade,@mnozstvi,@vydal,@id_narok,@vydano,@dat_vydeje,@dat_vrac,@id_duvodu,@stornovano,@poznamka,@prevedeno,@vraceno_na)";
			// When no user name is passed, the current Globals.User is used.
			string vydal = string.IsNullOrEmpty(aVydal) ? Globals.User : aVydal;
			// Flags are stored as "a" or "n".
			string vydano = aVydano ? "a" : "n";
			string stornovano = aStornovano ? "a" : "n";
			string gPoz = aPoznamka;
			// Notes longer than 50 characters are cut to 50, and a null note stays null.
			if (gPoz?.Length > 50)
				gPoz = gPoz.Substring(0, 50); //oříznutí poznámky v případě že je příliš dlouhá :)

			ParametryPrikazu parametry = new ParametryPrikazu();

			Data.SqlPrikaz.AddInParametr(parametry, "os_cislo", System.Data.DbType.Decimal, aOsCislo);
			Data.SqlPrikaz.AddInParametr(parametry, "cislo_pom", System.Data.DbType.Int16, aCisloPom);
			Data.SqlPrikaz.AddInParametr(parametry, "id_na_sklade", System.Data.DbType.Int32, aIdNaSklade);
			Data.SqlPrikaz.AddInParametr(parametry, "mnozstvi", System.Data.DbType.Int32, aMnozstvi);
			Data.SqlPrikaz.AddInParametr(parametry, "vydal", System.Data.DbType.String, vydal);
			Data.SqlPrikaz.AddInParametr(parametry, "id_narok", System.Data.DbType.Int32, aIdNarok);
			Data.SqlPrikaz.AddInParametr(parametry, "vydano", System.Data.DbType.String, vydano);
			Data.SqlPrikaz.AddInParametr(parametry, "dat_vydeje", System.Data.DbType.DateTime, aDatVydeje);
			Data.SqlPrikaz.AddInParametr(parametry, "dat_vrac", System.Data.DbType.DateTime, aDatVrac);
			Data.SqlPrikaz.AddInParametr(parametry, "id_duvodu", System.Data.DbType.Int32, aIdDuvodu);
			Data.SqlPrikaz.AddInParametr(parametry, "stornovano", System.Data.DbType.String, stornovano);
			Data.SqlPrikaz.AddInParametr(parametry, "poznamka", System.Data.DbType.String, gPoz);
			Data.SqlPrikaz.AddInParametr(parametry, "prevedeno", System.Data.DbType.Int32, aPrevedeno);
			Data.SqlPrikaz.AddInParametr(parametry, "vraceno_na", System.Data.DbType.Int32, aVracenoNa);

			Data.SqlPrikaz.InsertWithSerial(pomuckyVydejInserSql, "pomucky_vydej", "id_vydeje", true, parametry);
		}
		#endregion
		#region zbytek
		//převádění staré databáze... bude to jedna z prvních climek zprovozněné pro zpsuobilé vedení databáze
		public static void PrepnutiNaNovouDBStrukturu()
		{
			// Stops at once when the new module is already active, so finished data is never
			// wiped.
			if (Pomucky.NovyModulPomucek())
				throw new Exception(AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Data pracovních pomůcek již byly převedeny do nových tabulek%]."));

			try
			{
				// Each step is wrapped so its error message says which step failed. The first
				// failure stops every step after it, and a rerun starts again from clearing the
				// tables.
				PromazatNoveTabulky();
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při promazávání nových tabulek: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}
			try
			{
				// The catalog comes first because the claim, stock and issue steps check items
				// against it.
				PrevedCiselnikPomucek();
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při převodu číselníku pomůcek: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}

			try
			{
				Pomucky.SynchronizujNarok();
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při synchronizaci nároků: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}
			try
			{
				NarokVyjimky();
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při synchronizaci vyjímek nároku na pomůcky: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}
			try
			{
				// Runs after the claims exist, since it only updates existing pomucky_narok rows.
				DoplnVelikosti(); //musíme doplnit velikosti do nároku z pracovních velikostí druhů práce
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při doplňování velikostí k nárokům zaměstnanců: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}

			try
			{
				// The warehouse code "1" is created only when cis_sklad has no rows. It runs
				// before the stock and issue steps, which fall back to the first row of that
				// table.
				if (VsechnySklady().Rows.Count < 1)
					Pomucky.ZalozSklad("1", AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Výchozí%]")); //pokud sklad neexistuje založím základní sklad
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při zakládání výchozího skladu: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}

			try
			{
				PrevedPomuckyNaSklad();
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při převádění pomůcek na skladě: " + e.Message + " \n Stack trace: " + e.StackTrace); ;
			}

			try
			{
				// Issues come last because they look up and create stock records and link to
				// claims made by the earlier steps.
				PrevedVydane();
			}
			catch (Exception e)
			{
				throw new Exception("Chyba při převádění vydaných pomůcek: " + e.Message + " \n Stack trace: " + e.StackTrace);
			}
		}

		#region TVORBA ŘÁDKŮ V NOVÝCH TABULKÁCH
		//promaže nové verze tabulek... kdyby někdo náhodou zmáčkl převod vícekrát
		public static void PromazatNoveTabulky()
		{
			// Rows that point at stock and items are deleted before the stock, size, attribute and
			// item tables. Neither cis_sklad nor the old pomu tables are touched, so existing
			// warehouses and the source data survive a rerun.
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_vydej");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_prevod");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM sklady_prevod");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_prijem");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_na_sklade");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_narok");

			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_cis_vel");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_hodnoty");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky_atribut");
			Data.SqlPrikaz.ExecuteCommand("DELETE FROM pomucky");
		}
		#endregion
		#region BUNĚČNÉ METODY
		//V tomto souboru je třeba mít metody proto potřebné pro převod z staré verze do nové databáze

		//Všechny sklady pod jménem
		private static DataTable VsechnySklady()
		{
			// Callers use Rows[0]["sklad"] as the fallback warehouse and must check for an empty
			// result themselves.
			return Data.SqlPrikaz.ExecuteCommand("SELECT * FROM cis_sklad");
		}
		#endregion
		#endregion
	}
}
