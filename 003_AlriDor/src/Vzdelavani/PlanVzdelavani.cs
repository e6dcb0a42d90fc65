/*
 * Builds DataTables for training reports. Two methods list the current employee's upcoming
 * training actions. SouhrnKvalifPozadavku builds a qualification summary with rows per employee
 * and required certificate: it reads employments active today, expands each workplace into the
 * certificates its attributes demand, adds personal requirements, then grades each row against
 * earned, superior and periodic certificates and exceptions. Every SQL text is assembled from
 * strings and run through SqlPrikaz, and SeznamStredisek turns the optional comma-separated centre
 * list into an IN list shared by three queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.PracovniMista;

namespace AlriDor.Vzdelavani
{
	/// <summary>
	/// Holds no instance state; the DataObject attributes expose the Select methods to data-source
	/// controls.
	/// </summary>
	[Author("XY", "2006-09-25")]
	[System.ComponentModel.DataObject()]
	public class PlanVzdelavani
	{
		/// <summary>
		/// Lists training actions for the employee in Globals.OsCislo that start after today, or
		/// 'PP' actions whose deadline is after today, joining the three tables on p_cislo and on
		/// the certificate number.
		/// </summary>
		[Author("XY", "2007-10-01")]
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]			
		public DataTable PlanZamestnance()
		{
			string sCmd = "SELECT akce_zahl.pro_co, sko_cisl.text_osve, sko_cisl.opakovat, akce_zahl.cislo_akce,  akce_zahl.dat_od, akce_zahl.termin_do FROM akce_ucast, akce_zahl, sko_cisl WHERE ( akce_ucast.p_cislo = akce_zahl.p_cislo ) and ( akce_zahl.pro_co = sko_cisl.cislo ) and ( akce_ucast.os_cislo = " +
				Globals.OsCislo.ToString() + " ) and ( ( akce_zahl.dat_od > " + TDate.Today.ToDbString() + " ) OR ( akce_zahl.termin_do > " +
				TDate.Today.ToDbString() + " and systyp_akce = 'PP') )";
			DataTable oTable = new DataTable("plan");
			oTable.Columns.Add("cislo_osvedceni", typeof(string));
			oTable.Columns.Add("nazev_osvedceni", typeof(string));
			oTable.Columns.Add("opakovat", typeof(string));
			oTable.Columns.Add("cislo_akce", typeof(string));
			oTable.Columns.Add("termin_akce", typeof(TDate));
			oTable.Columns.Add("predbezny_termin", typeof(TDate));
			using (IDataReader r = SqlPrikaz.ExecuteReader(sCmd))
			{
				while (r.Read())
				{
					DataRow row = oTable.NewRow();
					row["cislo_osvedceni"] = GetNullOrData.GetDbString(r, 0);
					row["nazev_osvedceni"] = GetNullOrData.GetDbString(r, 1);
					// The opakovat flag 'n' or 'a' is shown as Ne or Ano; any other value, and
					// DBNull, passes through unchanged.
					object o = GetNullOrData.GetDbString(r, 2);
					if (o != DBNull.Value)
					{
						if (o.ToString() == "n")
						{
							o = "Ne";
						}
						if (o.ToString() == "a")
						{
							o = "Ano";
						}
					}
					row["opakovat"] = o;
					row["cislo_akce"] = GetNullOrData.GetDbString(r, 3);
					row["termin_akce"] = GetNullOrData.GetDbTDate(r, 4);
					row["predbezny_termin"] = GetNullOrData.GetDbTDate(r, 5);
					oTable.Rows.Add(row);
				}
				r.Close();
			}
			return oTable;
		}

		/// <summary>
		/// Same listing as PlanZamestnance, but restricted to certificates whose sko_cisl.typ
		/// equals the TypOsvedBOZP parameter, and returning the action name instead of its number.
		/// </summary>
		[Author("jdev", "2007-10-02")]
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable PlanBozpZamestnance()
		{
			string sTypOsvedBOZP = Parametry.ParametrCti("TypOsvedBOZP");
			// The parameter is trimmed and its single quotes doubled before it is placed inside
			// the quoted SQL literal.
			string sCmd = "SELECT akce_zahl.pro_co, sko_cisl.text_osve, sko_cisl.opakovat, akce_zahl.nazev,  akce_zahl.dat_od, akce_zahl.termin_do FROM akce_ucast, akce_zahl, sko_cisl WHERE ( akce_ucast.p_cislo = akce_zahl.p_cislo ) and ( akce_zahl.pro_co = sko_cisl.cislo ) and ( akce_ucast.os_cislo = " +
				Globals.OsCislo.ToString() + " ) and ( sko_cisl.typ = '" + sTypOsvedBOZP.Trim().Replace("'", "''") + "' ) and ( ( akce_zahl.dat_od > " + TDate.Today.ToDbString() + " ) OR ( akce_zahl.termin_do > " +
				TDate.Today.ToDbString() + " and systyp_akce = 'PP') )";
			DataTable oTable = new DataTable("plan");
			oTable.Columns.Add("cislo_osvedceni", typeof(string));
			oTable.Columns.Add("nazev_osvedceni", typeof(string));
			oTable.Columns.Add("opakovat", typeof(string));
			oTable.Columns.Add("nazev_akce", typeof(string));
			oTable.Columns.Add("termin_akce", typeof(DateTime));
			oTable.Columns.Add("predbezny_termin", typeof(DateTime));
			using (IDataReader r = SqlPrikaz.ExecuteReader(sCmd))
			{
				while (r.Read())
				{
					DataRow row = oTable.NewRow();
					row["cislo_osvedceni"] = GetNullOrData.GetDbString(r, 0);
					// The certificate name is translated through Slovnik; a null or empty name
					// leaves the column at its default DBNull.
					string s = GetNullOrData.GetString(r, 1);
					if (!string.IsNullOrEmpty(s))
						row["nazev_osvedceni"] = Slovnik.GetPreklad(s);
					object o = GetNullOrData.GetDbString(r, 2);
					if (o != DBNull.Value)
					{
						if (o.ToString() == "n")
						{
							o = "Ne";
						}
						if (o.ToString() == "a")
						{
							o = "Ano";
						}
					}
					row["opakovat"] = o;
					row["nazev_akce"] = GetNullOrData.GetDbString(r, 3);
					row["termin_akce"] = GetNullOrData.GetDbTDate(r, 4);
					row["predbezny_termin"] = GetNullOrData.GetDbTDate(r, 5);
					oTable.Rows.Add(row);
				}
				r.Close();
			}
			return oTable;
		}

		/// <summary>
		/// Rebuilds a comma-separated centre list for an SQL IN clause: each entry is trimmed, one
		/// pair of enclosing single quotes is stripped and doubled quotes are unescaped, then
		/// SqlPrikaz.ValueToString formats it again. Example: "'01', 02" yields entries 01 and 02,
		/// each formatted and joined by ", ". Empty entries, as between two commas, are still
		/// formatted and added.
		/// </summary>
		private static string SeznamStredisek(string asStred)
		{
			List<string> polozky = new List<string>();
			foreach (string cast in asStred.Split(','))
			{
				string s = cast.Trim();
				if (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'')
					s = s.Substring(1, s.Length - 2).Replace("''", "'");
				polozky.Add(SqlPrikaz.ValueToString(s));
			}
			return string.Join(", ", polozky);
		}

		/// <summary>
		/// One certificate required by a workplace attribute: its code, used to skip repeats, and
		/// the attribute's validity start, later written to datum_zmeny.
		/// </summary>
		private struct strOsvedceni
		{
			public string osvedceni;
			public DateTime? vznik;
		}

		/// <summary>
		/// asDate1 and asDate2 bound the period used for personal requirements, earned certificates
		/// and exceptions, while the employee list and workplace attributes are taken as of today;
		/// asStred optionally limits all three employee queries to the listed centres.
		/// </summary>
		[Author("jdev", "2014-07-17")]
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static DataTable SouhrnKvalifPozadavku(DateTime asDate1, DateTime asDate2, string asStred)
		{
			TDate sdate1 = asDate1;
			TDate sdate2 = asDate2;
			string sCislo_prac_mist = "";
			string sPoz_zarad = "";
			List<short> typy = new List<short>();
			// vychod and sestup both hold today; the employment queries, the workplace attributes
			// and the fallback expiry lookup use them as the reference day.
			DateTime vychod = DateTime.Today;
			DateTime sestup = DateTime.Today;
			int id_pracmist = 0;
			int id_act = 0;
			bool prejit;
			RadkovePrava prava = Globals.RadkovePrava;
			string sCmd = "";

			// With career steps enabled the workplace comes from the prac_postup record valid
			// today, otherwise directly from prac_pom; both variants select the same nine columns
			// in the same order, so one reader loop serves either.
			if (Funkce.Prac_postup.JeAktivovan)
			{
				sCmd = "SELECT prac_pom.os_cislo, prac_mist.cis_pracmist AS pov_funkce, prac_postup.id_pracmist, prac_pom.datum_zmeny, prac_pom.datum_ukonc, pracovnici.jmeno, pracovnici.prijmeni, pracovnici.kmen_str, prac_pom.cislo_pom " +
					" FROM pracovnici INNER JOIN prac_pom ON ( pracovnici.os_cislo = prac_pom.os_cislo ) INNER JOIN prac_postup ON ( prac_pom.os_cislo = prac_postup.os_cislo AND prac_pom.cislo_pom = prac_postup.cislo_pom AND prac_postup.platnost_od <= " +
					SqlPrikaz.DateTimeToString(sestup) + "AND ( prac_postup.platnost_do >= " + SqlPrikaz.DateTimeToString(sestup) + " OR prac_postup.platnost_do IS NULL ) ) LEFT OUTER JOIN prac_mist ON ( prac_postup.id_pracmist = prac_mist.id_pracmist ) " +
					"WHERE ( prac_pom.datum_nastupu <= " + SqlPrikaz.DateTimeToString(vychod) + " )" +
					" AND (( prac_pom.datum_ukonc >= " + SqlPrikaz.DateTimeToString(sestup) + " ) OR prac_pom.datum_ukonc IS NULL )";

				if (asStred.Trim() != "")
				{
					sCmd = sCmd + " AND pracovnici.kmen_str IN(" + SeznamStredisek(asStred) + ")";
				}
			}
			else
			{
				sCmd = "SELECT prac_pom.os_cislo, prac_mist.cis_pracmist AS pov_funkce, prac_pom.id_pracmist, prac_pom.datum_zmeny, prac_pom.datum_ukonc, pracovnici.jmeno, pracovnici.prijmeni, pracovnici.kmen_str, prac_pom.cislo_pom " +
					" FROM pracovnici INNER JOIN prac_pom ON ( pracovnici.os_cislo = prac_pom.os_cislo ) LEFT OUTER JOIN prac_mist ON ( prac_pom.id_pracmist = prac_mist.id_pracmist ) " +
					"WHERE ( prac_pom.datum_nastupu <= " + SqlPrikaz.DateTimeToString(vychod) + " )" +
					" AND (( prac_pom.datum_ukonc >= " + SqlPrikaz.DateTimeToString(sestup) + " ) OR prac_pom.datum_ukonc IS NULL )";

				if (asStred.Trim() != "")
				{
					sCmd = sCmd + " AND pracovnici.kmen_str IN(" + SeznamStredisek(asStred) + ")";
				}
			}

			DataTable tabulka = new DataTable("souhrn");
			tabulka.Columns.Add("os_cislo", typeof(decimal));
			tabulka.Columns.Add("pov_funkce", typeof(string));
			tabulka.Columns.Add("id_pracmist", typeof(int));
			tabulka.Columns.Add("cis_pracmist", typeof(string));
			tabulka.Columns.Add("datum_zmeny", typeof(DateTime));
			tabulka.Columns.Add("datum_ukonceni", typeof(DateTime));
			tabulka.Columns.Add("jmeno", typeof(string));
			tabulka.Columns.Add("prijmeni", typeof(string));
			tabulka.Columns.Add("kmen_str", typeof(string));
			tabulka.Columns.Add("profese", typeof(string));
			tabulka.Columns.Add("osv", typeof(string));
			tabulka.Columns.Add("osvedceni", typeof(string));
			tabulka.Columns.Add("typ", typeof(string));
			tabulka.Columns.Add("splnil", typeof(string));
			tabulka.Columns.Add("druh", typeof(int));
			tabulka.Columns.Add("duvod", typeof(string));
			tabulka.Columns.Add("duvod_splneni", typeof(string));

			// typy collects attribute numbers whose dropdown definition begins with dddw_osvedc;
			// these are the workplace attributes read below as certificate codes.
			using (IDataReader r = SqlPrikaz.ExecuteReader("SELECT cis_atributu FROM atributy where dddw like 'dddw_osvedc%'"))
			{
				while (r.Read())
				{
					typy.Add((short)r.GetDbInt16(0));
				}

				r.Close();
			}

			// Both lookups are loaded once and searched in memory with Select for every row below:
			// data_osv is the certificate catalogue, data_typ the meanings of certificate types.
			DataTable data_osv = SqlPrikaz.ExecuteCommand("SELECT cislo, text_osve, typ, nepozadovat, opakovat, perioda FROM sko_cisl", true);
			DataTable data_typ = SqlPrikaz.ExecuteCommand("SELECT cislo, vyznam FROM univ_cisel WHERE id = 31", true);

			List<int> prac_mist = new List<int>();

			using (IDataReader r = SqlPrikaz.ExecuteReader(sCmd))
			{
				while (r.Read())
				{
					decimal os_cislo = r.GetDecimal(0, 0m);
					short cislo_pom_tmp = r.GetInt16(8, 0);
					string stred_tmp = GetNullOrData.GetString(r, 7);
					// Row-level rights: when Globals.IsAS() is true every employment is kept,
					// otherwise only those prava.Pravo allows.
					bool muzu = Globals.IsAS() || prava.Pravo(os_cislo, cislo_pom_tmp, stred_tmp);
					if (muzu)
					{
						string typ = "";
						string splnil = "";

						DataRow row = tabulka.NewRow();
						row["os_cislo"] = r.GetDecimal(0, 0m);
						row["pov_funkce"] = r.GetString(1, "");
						int id_pracmist_tmp = r.GetInt32(2, 0);
						// Every workplace id, including 0 and repeats, is collected for
						// PracMistAtrib so it can serve all later attribute lookups.
						prac_mist.Add(id_pracmist_tmp);
						row["id_pracmist"] = id_pracmist_tmp;
						row["datum_zmeny"] = r.GetDbDateTime(3);
						row["datum_ukonceni"] = r.GetDbDateTime(4);
						r.GetString(5, "");
						r.GetString(6, "");
						row["jmeno"] = r.GetString(5, "");
						row["prijmeni"] = r.GetString(6, "");
						row["kmen_Str"] = r.GetString(7, "");
						row["osv"] = "";
						row["osvedceni"] = "";
						row["typ"] = typ;
						row["splnil"] = splnil;

						tabulka.Rows.Add(row);
					}
				}

				r.Close();
			}

			// Sorting by workplace groups equal ids together, which both following loops need
			// because they reuse results only while id_pracmist equals id_act; ToTable(true) also
			// drops rows identical in every column.
			tabulka.DefaultView.Sort = "id_pracmist Asc";
			tabulka = tabulka.DefaultView.ToTable(true); // DISTINCT implementace

			// Attributes are loaded for the collected workplaces and the certificate attribute
			// types, as of today.
			PracMistAtrib pma_tabulka = new PracMistAtrib(prac_mist, typy, null, sestup);

			foreach (DataRow row in tabulka.Rows)
			{
				id_pracmist = (int)row["id_pracmist"];
				if (id_pracmist > 0)
				{
					if (id_pracmist != id_act)
					{
						sPoz_zarad = "";
						sCislo_prac_mist = "";
						sCislo_prac_mist = pma_tabulka.CisloPracovnihoMista(id_pracmist);
						// Attribute 2 supplies the profession shown in profese.
						sPoz_zarad = pma_tabulka.HodnotaAtributu(id_pracmist, 2);
						id_act = id_pracmist;
					}
					row["profese"] = sPoz_zarad;
					row["cis_pracmist"] = sCislo_prac_mist;
				}
			}
			// Reset so the next loop rebuilds the certificate list for the first workplace.
			id_act = 0;

			List<strOsvedceni> strOsved = new List<strOsvedceni>();

			// The count is fixed before the loop, so rows appended by ImportRow below are not
			// expanded again.
			int pocetRadku = tabulka.Rows.Count;
			for (int i = 0; i < pocetRadku; i++)
			{

				id_pracmist = (int)tabulka.Rows[i]["id_pracmist"];

				// A row whose id_pracmist equals the starting id_act of 0 triggers no rebuild, so
				// while strOsved is still empty it gets no certificate.
				if (id_pracmist != id_act)
				{
					strOsved.Clear();

					foreach (short padding in typy)
					{

						DateTime from = vychod;
						// Steps from vychod to sestup in 15-day jumps, clamped so the last pass
						// lands on sestup; while vychod equals sestup the body runs once and then
						// breaks.
						while (from <= sestup)
						{

							foreach (StrPracmistoVlastnost retez in pma_tabulka.Atributy(id_pracmist, padding, null, false))
							{

								prejit = true;

								string hodnota = retez.Hodnota;
								DateTime? datum_od = retez.PlatnostOd;

								// A code already listed for this workplace is skipped, so each
								// certificate appears once even if several attribute types or
								// passes return it.
								foreach (strOsvedceni stroOsved in strOsved)
								{
									if (stroOsved.osvedceni == hodnota)
									{
										prejit = false;
										break;
									}
								}

								if (prejit)
								{
									DataRow[] pomRow = data_osv.Select("cislo = '" + hodnota.Trim() + "'");
									// Codes marked nepozadovat in the catalogue are not required;
									// a code missing from the catalogue gives null here and is
									// therefore kept.
									short? nepozadovat = pomRow.Count() <= 0 ? (short?)null : GetNullOrData.GetInt16(pomRow[0]["nepozadovat"]);

									if (nepozadovat == null)
									{
										strOsvedceni pom_osved = new strOsvedceni();
										pom_osved.osvedceni = hodnota;
										pom_osved.vznik = datum_od;
										strOsved.Add(pom_osved);
									}
								}
							}

							if (from == sestup)
								break;

							from = from.AddDays(15);

							if (from > sestup) from = sestup;

						}
					}

					id_act = id_pracmist;
				}

				// The first certificate is written into the employee's own row; each further one
				// needs another row.
				if (strOsved.Count > 0)
				{
					string pom_osv = strOsved[0].osvedceni.Trim();
					DataRow[] pomRow = data_osv.Select("cislo = '" + pom_osv?.Trim() + "'");
					string pom_typ = pomRow.Count() > 0 ? GetNullOrData.GetString(pomRow[0]["typ"]) : null;
					string pom_osvedceni = pomRow.Count() > 0 ? GetNullOrData.GetString(pomRow[0]["text_osve"]) : null;
					DataRow[] pomRow1 = data_typ.Select("cislo = '" + pom_typ?.Trim() + "'");
					string pom_format = pomRow1.Count() > 0 ? GetNullOrData.GetString(pomRow1[0]["vyznam"]) : null;
					tabulka.Rows[i]["osv"] = pom_osv;
					tabulka.Rows[i]["osvedceni"] = pom_osvedceni;
					// typ shows the type code followed by its meaning from data_typ, either part
					// empty when not found.
					tabulka.Rows[i]["typ"] = pom_typ + " " + pom_format;
					if (strOsved[0].vznik == null)
					{
						tabulka.Rows[i]["datum_zmeny"] = DBNull.Value;
					}
					else
					{
						tabulka.Rows[i]["datum_zmeny"] = strOsved[0].vznik;
					}
					for (int j = 1; j < strOsved.Count; j++)
					{
						pom_osv = strOsved[j].osvedceni;
						pomRow = data_osv.Select("cislo = '" + pom_osv?.Trim() + "'");
						pom_typ = (pomRow.Count() > 0 ? GetNullOrData.GetString(pomRow[0]["typ"]) : null);
						pom_osvedceni = (pomRow.Count() > 0 ? GetNullOrData.GetString(pomRow[0]["text_osve"]) : null);
						pomRow1 = data_typ.Select("cislo = '" + pom_typ?.Trim() + "'");
						pom_format = (pomRow1.Count() > 0 ? GetNullOrData.GetString(pomRow1[0]["vyznam"]) : null);
						DataRow rowzeznamu = tabulka.Rows[i];
						// ImportRow appends a copy of row i with its current values, and IndexOf
						// finds row i itself, which then takes certificate j. With three
						// certificates the appended copies end up holding the first and second,
						// and row i the third, so each certificate gets one row.
						tabulka.ImportRow(rowzeznamu);
						int pozice = tabulka.Rows.IndexOf(rowzeznamu);
						tabulka.Rows[pozice]["osv"] = pom_osv;
						tabulka.Rows[pozice]["osvedceni"] = pom_osvedceni;
						tabulka.Rows[pozice]["typ"] = pom_typ + " " + pom_format;
						if (strOsved[j].vznik == null)
						{
							tabulka.Rows[pozice]["datum_zmeny"] = DBNull.Value;
						}
						else
						{
							tabulka.Rows[pozice]["datum_zmeny"] = strOsved[j].vznik;
						}
					}
				}
			}

			// Personal requirements active at some point between asDate1 and asDate2, not marked
			// nepozadovat, for employees who had not left before asDate1.
			sCmd = "SELECT pozadav_funk.os_cislo, c_skol, typ, kmen_str, prijmeni, jmeno, datum_od, druh, termin " +
				"FROM pozadav_funk, sko_cisl, pracovnici WHERE pozadav_funk.c_skol = sko_cisl.cislo" +
				" AND pozadav_funk.os_cislo = pracovnici.os_cislo AND (datum_od IS NULL OR datum_od <= " + sdate2.ToDbString() +
				") AND (datum_do IS NULL OR datum_do >= " + sdate1.ToDbString() + ") AND nepozadovat IS NULL AND (pracovnici.datum_vystupu IS NULL OR pracovnici.datum_vystupu >= " + sdate1.ToDbString() + ")";

			if (asStred.Trim() != "")
			{
				sCmd = sCmd + " AND pracovnici.kmen_str IN(" + SeznamStredisek(asStred) + ")";
			}

			using (IDataReader r = SqlPrikaz.ExecuteReader(sCmd))
			{
				while (r.Read())
				{
					decimal os_cislo = r.GetDecimal(0, 0m);
					short druh = r.GetInt16(7, 0);
					DateTime? datum_od = GetNullOrData.GetDateTime(r, 6);
					DateTime? termin = GetNullOrData.GetDateTime(r, 8);
					string sos_cislo = r.GetString(1, "");
					string org_cislo = r.GetString(3, "");
					// Rights are checked here against the employee's centre rather than a specific
					// employment.
					bool muzu = Globals.IsAS() || prava.Pravo(os_cislo, org_cislo);
					if (muzu)
					{
						// A requirement already covered by a row for the same employee and
						// certificate adds no row; it can only change that row's datum_zmeny.
						DataRow[] rows = tabulka.Select("osv = '" + sos_cislo.Trim() + "' and os_cislo = " + os_cislo);
						if (rows.Length == 0)
						{
							DataRow row = tabulka.NewRow();
							row["os_cislo"] = os_cislo;
							string mos_cislo = r.GetString(2, "");
							DataRow[] pomRow = data_osv.Select("cislo = '" + sos_cislo?.Trim() + "'");
							// pom_typ here holds the certificate's text_osve, which goes to
							// osvedceni, while typ combines the requirement's type code with its
							// meaning.
							string pom_typ = pomRow.Count() > 0 ? GetNullOrData.GetString(pomRow[0]["text_osve"]) : null;
							DataRow[] pomRow1 = data_typ.Select("cislo = '" + mos_cislo?.Trim() + "'");
							string pom_format = pomRow1.Count() > 0 ? GetNullOrData.GetString(pomRow1[0]["vyznam"]) : null;
							row["typ"] = mos_cislo + " " + pom_format;
							row["osv"] = sos_cislo;
							row["osvedceni"] = pom_typ;
							r.GetDbString(5);
							r.GetDbString(4);
							row["jmeno"] = r.GetDbString(5);
							row["prijmeni"] = r.GetDbString(4);
							row["kmen_str"] = r.GetDbString(3);
							row["pov_funkce"] = "Osob.pož.";
							// datum_zmeny is filled only when druh is positive, datum_od lies
							// after today and termin is null; it then gets datum_od, otherwise it
							// stays DBNull.
							if (druh > 0)
							{
								if (datum_od > DateTime.Today && termin == null)
								{
									if (datum_od != null)
									{
										row["datum_zmeny"] = datum_od;
									}
									else
									{
										if (druh > 0)
										{
											if (termin != null)
												row["datum_zmeny"] = termin;
											else if (datum_od != null)
												row["datum_zmeny"] = datum_od;
										}
									}

								}

							}

							row["druh"] = druh;
							tabulka.Rows.Add(row);
						}
						else if (druh == 0 && datum_od != null)
						{
							// For an existing row, a requirement with druh 0 and a start date
							// moves datum_zmeny of the first matching row to that date.
							rows[0]["datum_zmeny"] = datum_od;
						}

					}
				}

				r.Close();
			}

			// data_vzdel_aktivity holds certificates earned by asDate2 and still valid on asDate2.
			DataTable data_vzdel_aktivity = SqlPrikaz.ExecuteCommand("SELECT s.os_cislo, s.cis_osve, s.plati_do FROM sko_sezn s, sko_cisl c WHERE s.cis_osve = c.cislo AND s.datum <= " + sdate2.ToDbString() +
				" and (s.plati_do is null or s.plati_do >= " + sdate2.ToDbString() + ")", new DataColumn[] { new DataColumn("os_cislo", typeof(decimal)), new DataColumn("cis_osve", typeof(string)), new DataColumn("plati_do", typeof(DateTime)) }, true);
			// The superior-certificate tables map an earned certificate through sko_nadraz_osve to
			// the certificate it covers, all earned by asDate1: this one with no expiry and no
			// substitution period, the next with validity reaching asDate1, and the periodic one
			// with doba_nahrazeni 0, which also keeps the earn date.
			DataTable data_nadrazene_aktivity = SqlPrikaz.ExecuteCommand("SELECT s.os_cislo, n.cislo_osve, s.plati_do FROM sko_sezn s, sko_cisl c, sko_nadraz_osve n WHERE s.cis_osve = c.cislo and s.cis_osve = n.nadraz_osve" +
				" and s.datum <= " + sdate1.ToDbString() +
				" and s.plati_do is null and n.doba_nahrazeni is null", new DataColumn[] { new DataColumn("os_cislo", typeof(decimal)), new DataColumn("cislo_osve", typeof(string)), new DataColumn("plati_do", typeof(DateTime)) }, true);
			DataTable data_nadrazene_aktivity_s_omezenim = SqlPrikaz.ExecuteCommand("SELECT s.os_cislo, n.cislo_osve, s.plati_do FROM sko_sezn s, sko_cisl c, sko_nadraz_osve n WHERE s.cis_osve = c.cislo and s.cis_osve = n.nadraz_osve" +
				" and s.datum <= " + sdate1.ToDbString() +
				" and plati_do >= " + sdate1.ToDbString() + " and doba_nahrazeni is null", new DataColumn[] { new DataColumn("os_cislo", typeof(decimal)), new DataColumn("cislo_osve", typeof(string)), new DataColumn("plati_do", typeof(DateTime)) }, true);
			DataTable data_nadrazene_periodicke_aktivity = SqlPrikaz.ExecuteCommand("SELECT s.os_cislo, n.cislo_osve, s.plati_do, s.datum FROM sko_sezn s, sko_cisl c, sko_nadraz_osve n WHERE s.cis_osve = c.cislo and s.cis_osve = n.nadraz_osve" +
				" and datum <= " + sdate1.ToDbString() + " and doba_nahrazeni = 0", new DataColumn[] { new DataColumn("os_cislo", typeof(decimal)), new DataColumn("cislo_osve", typeof(string)), new DataColumn("plati_do", typeof(DateTime)), new DataColumn("datum", typeof(DateTime)) }, true);

			// Exceptions with id_tabul 3 overlapping the period, with the reason text joined from
			// univ_cisel 72; the ascending datum_do order makes Last() below pick the
			// latest-ending bounded exception.
			DataTable data_vyjimky = SqlPrikaz.ExecuteCommand("SELECT * FROM vyjimky v LEFT OUTER JOIN univ_cisel c ON c.id = 72 AND c.cislo = v.duvod" +
				" WHERE v.id_tabul = 3" +
				" AND v.datum_od <= " + sdate2.ToDbString() + "" +
				" AND ( v.datum_do >= " + sdate1.ToDbString() + " OR v.datum_do IS NULL )" +
				" ORDER BY v.datum_do ASC");


			id_act = 0;
			// Each row is graded by the first rule that matches: direct certificate, superior
			// without limit, superior with limit, periodic superior, exception, otherwise Ne. The
			// first three set datum_ukonceni to the largest plati_do among the matches.
			foreach (DataRow osob in tabulka.Rows)
			{
				string osv = osob["osv"].ToString().Trim();
				decimal? os_cislo = (decimal?)osob["os_cislo"];
				// Rows without a certificate, such as employees whose workplace requires none, are
				// marked '-'.
				if (osv == null || osv == "")
				{
					osob["splnil"] = "-";
					osob["datum_ukonceni"] = DBNull.Value;
				}
				else if (os_cislo == null)
				{
					osob["splnil"] = "Ne";
					osob["datum_ukonceni"] = DBNull.Value;
				}
				else
				{
					DataRow[] row1 = data_vzdel_aktivity.Select("os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + "AND cis_osve = " + SqlPrikaz.ValueToString(osv));
					if (row1.Count() > 0)
					{
						osob["splnil"] = "Ano";
						osob["duvod_splneni"] = "vzd. aktivitou";
						osob["datum_ukonceni"] = row1.CopyToDataTable().Compute("max(plati_do)", String.Empty);
					}
					else
					{
						DataRow[] rowBezOm = data_nadrazene_aktivity.Select("os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + "AND cislo_osve = " + SqlPrikaz.ValueToString(osv));
						if (rowBezOm.Count() > 0)
						{
							osob["splnil"] = "Ano";
							osob["duvod_splneni"] = "nadřaz. vzd. aktivitou (bez čas.omezení)";
							osob["datum_ukonceni"] = rowBezOm.CopyToDataTable().Compute("max(plati_do)", String.Empty);
						}
						else
						{
							DataRow[] rowSeOm = data_nadrazene_aktivity_s_omezenim.Select("os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + "AND cislo_osve = " + SqlPrikaz.ValueToString(osv));
							if (rowSeOm.Count() > 0)
							{
								osob["splnil"] = "Ano";
								osob["duvod_splneni"] = "nadřaz. vzd. aktivitou (s časovým omezením)";
								osob["datum_ukonceni"] = rowSeOm.CopyToDataTable().Compute("max(plati_do)", String.Empty);
							}
							else
							{
								DataRow[] rowPer = data_osv.Select("cislo = " + SqlPrikaz.ValueToString(osv));
								// opakovat and perioda come from the last catalogue row for the
								// code.
								string pomOpakovat = (rowPer.Count() > 0 ? rowPer.Last()["opakovat"].ToString() : "");
								bool splneno = false;
								// A non-repeating certificate is covered by any periodic superior
								// record.
								if (pomOpakovat == "n")
								{
									DataRow[] row = data_nadrazene_periodicke_aktivity.Select("os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + "AND cislo_osve = " + SqlPrikaz.ValueToString(osv));
									if (row.Count() > 0)
									{
										osob["splnil"] = "Ano";
										osob["duvod_splneni"] = "nadřaz. vzd. aktivitou, s platností dle periodičnosti";
										osob["datum_ukonceni"] = row.CopyToDataTable().Compute("max(plati_do)", String.Empty);
										splneno = true;
									}
								}
								else
								{
									// For a repeating certificate only superior records earned
									// within perioda months before asDate1 count, and validity
									// ends perioda months after the newest one. Example: with
									// perioda 12, a record earned 3 months before asDate1 falls
									// inside the 12-month window and gives datum_ukonceni 9 months
									// after asDate1.
									int anoVzloke = GetNullOrData.GetInt32((rowPer.Count() > 0 ? rowPer.Last()["perioda"] : 0), 0);
									DateTime doba = new DateTime(sdate1.Year, sdate1.Month, sdate1.Day);
									doba = doba.AddMonths(-anoVzloke);
									DataRow[] row2 = data_nadrazene_periodicke_aktivity.Select("os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + "AND cislo_osve = " + SqlPrikaz.ValueToString(osv) + "AND datum >= " + SqlPrikaz.ValueToString(doba));
									if (row2.Count() > 0)
									{
										osob["splnil"] = "Ano";
										osob["duvod_splneni"] = "nadřaz. vzd. aktivitou, s platností dle periodičnosti2";
										DateTime pomMaxDatum = Convert.ToDateTime(row2.CopyToDataTable().Compute("max(datum)", String.Empty));
										osob["datum_ukonceni"] = pomMaxDatum.AddMonths(anoVzloke);
										splneno = true;
									}
								}

								if (!splneno)
								{
									DataRow[] rowVyjimky = data_vyjimky.Select("os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + "AND pro_co = " + SqlPrikaz.ValueToString(osv));
									if (rowVyjimky.Count() > 0)
									{
										DataTable tmpTmp = rowVyjimky.CopyToDataTable();
										// An open-ended exception takes precedence over bounded
										// ones and leaves datum_ukonceni empty; otherwise the
										// latest-ending bounded exception supplies the end date
										// and the reason.
										if (tmpTmp.Select("datum_do IS NULL").Count() > 0)
										{
											osob["splnil"] = "Výj.";
											osob["duvod_splneni"] = "výjimkou";
											osob["datum_ukonceni"] = DBNull.Value;
											DataRow[] pomRow = tmpTmp.Select("datum_do IS NULL");
											osob["duvod"] = pomRow.Count() > 0 ? pomRow.Last()["vyznam"] : (object)DBNull.Value;
										}
										else if (tmpTmp.Select("datum_do IS NOT NULL").Count() > 0)
										{
											osob["splnil"] = "Výj.";
											osob["duvod_splneni"] = "výjimkou";
											DataRow[] pomRow = tmpTmp.Select("datum_do IS NOT NULL");
											osob["datum_ukonceni"] = pomRow.Count() > 0 ? pomRow.Last()["datum_do"] : (object)DBNull.Value;
											osob["duvod"] = pomRow.Count() > 0 ? pomRow.Last()["vyznam"] : (object)DBNull.Value;
										}
									}
									else
									{
										osob["splnil"] = "Ne";
										// For the customer checked here an unmet requirement shows
										// today as its end date; otherwise the end date is the
										// newest earned record that expired before today, left
										// empty when none exists and MinValue comes back.
										if (Zakaznik.IsCurrent("QUALATRO_KRAJ"))
										{
											osob["datum_ukonceni"] = DateTime.Today;
										}
										else
										{
											DateTime maxDatumUkonceni = SqlPrikaz.ExecuteScalarDateTime("SELECT max(plati_do) FROM sko_sezn WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " and cis_osve = " + SqlPrikaz.ValueToString(osv) + " and plati_do < " + SqlPrikaz.ValueToString(sestup), DateTime.MinValue);

											if (maxDatumUkonceni > DateTime.MinValue)
											{
												osob["datum_ukonceni"] = maxDatumUkonceni;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// The final order lists each employee's certificates together; ToTable(true) removes
			// rows that ended up identical in every column.
			tabulka.DefaultView.Sort = "os_cislo ASC, osv ASC";
			tabulka = tabulka.DefaultView.ToTable(true); // DISTINCT implementace

			return tabulka;
		}
	}
}
