/*
 * Reads one employee's records from several database tables, keyed by the decimal personal number
 * held in _osCislo, and returns each set as a DataTable with a fixed set of columns. Every method
 * builds its table, runs a parameterised query through SqlPrikaz.ExecuteReader, opens and closes
 * its own reader, and copies or converts column values row by row. When ciselVyznam is true, most
 * methods replace stored codes with their names through the Cis* lookup classes. The parameterless
 * overloads marked with DataObjectMethod pass the stored number and true. The only state shared
 * between calls is the personal number fixed at construction.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlriDor.Personal
{
	[DataObject]
	public class Zamestnanec
	{
		/// <summary>
		/// The personal number every parameterless query filters on. It is set only in a
		/// constructor and exposed read-only, so one instance always stays bound to one employee.
		/// </summary>
		private decimal _osCislo;

		public decimal OsCislo
		{
			get { return _osCislo; }
		}

		/// <summary>
		/// Copies Globals.OsCislo once, so a later change to Globals.OsCislo does not affect an
		/// instance that already exists.
		/// </summary>
		public Zamestnanec()
		{
			_osCislo = Globals.OsCislo;
		}

		public Zamestnanec(decimal OsCislo)
		{
			_osCislo = OsCislo;
		}

		/// <summary>
		/// Returns a table with at most one row from pracovnici. If no row matches, the table is
		/// empty but keeps all its columns. Some query columns are merged into one output column,
		/// and rodne_cislo is not output but drives datum_narozeni and vek.
		/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable OsobniUdaje()
		{
			// Holds the open reader so MistoSeStatem can read columns of the current row. Its
			// reader field is filled just after ExecuteReader returns and before the first call.
			DataReaderRef readerRef;
			VelmeZo pOs_cislo = new VelmeZo("os_cislo", DbType.Decimal, _osCislo);
			ParametryPrikazu _params = new ParametryPrikazu() { pOs_cislo };
			string sql = "SELECT prijmeni, jmeno, titul, titul_za, rodne_jmeno, kmen_str, datum_nastupu, datum_vystupu, rodne_cislo, misto_narozeni, stat_nar, st_prisl, rodin_stav, tr_ulice, tr_cislo, misto_trv, psc_trv, posta_trv, stat_adr, trv_postcode, pr_ulice, pr_cislo, misto_prech, psc_prech, posta_prech, prech_stat_adr, prech_postcode, odpr_roky_dov, odpr_dny_dov, zam_dny, zam_roky FROM pracovnici WHERE os_cislo = @os_cislo";
			DataTable dtData = new DataTable("os_udaje");
			dtData.Columns.Add("os_cislo", typeof(long));
			dtData.Columns.Add("prijmeni", typeof(string));
			dtData.Columns.Add("jmeno", typeof(string));
			dtData.Columns.Add("titul", typeof(string));
			dtData.Columns.Add("titul_za", typeof(string));
			// The output column rodne_prijmeni is filled from the database column rodne_jmeno.
			dtData.Columns.Add("rodne_prijmeni", typeof(string));
			dtData.Columns.Add("kmen_str", typeof(string));
			dtData.Columns.Add("datum_nastupu", typeof(DateTime));
			dtData.Columns.Add("datum_vystupu", typeof(DateTime));
			// The birth date and age columns have no source column. They are derived from the
			// birth number and left DBNull when that number is blank.
			dtData.Columns.Add("datum_narozeni", typeof(DateTime));
			dtData.Columns.Add("vek", typeof(int));
			dtData.Columns.Add("misto_narozeni", typeof(string));
			dtData.Columns.Add("st_prisl", typeof(string));
			dtData.Columns.Add("tr_ulice", typeof(string));
			dtData.Columns.Add("tr_cislo", typeof(string));
			dtData.Columns.Add("misto_trv", typeof(string));
			dtData.Columns.Add("psc_trv", typeof(string));
			dtData.Columns.Add("posta_trv", typeof(string));
			dtData.Columns.Add("rodinny_stav", typeof(string));
			dtData.Columns.Add("pr_ulice", typeof(string));
			dtData.Columns.Add("pr_cislo", typeof(string));
			dtData.Columns.Add("misto_prech", typeof(string));
			dtData.Columns.Add("psc_prech", typeof(string));
			dtData.Columns.Add("posta_prech", typeof(string));
			dtData.Columns.Add("odpr_roky_dov", typeof(int));
			dtData.Columns.Add("odpr_dny_dov", typeof(long));
			dtData.Columns.Add("zam_roky", typeof(int));
			dtData.Columns.Add("zam_dny", typeof(long));
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref _params))
			{
				readerRef.reader = reader;
				if (reader.Read())
				{
					DataRow dr = dtData.NewRow();
					dr["os_cislo"] = _osCislo;
					dr["prijmeni"] = GetNullOrData.GetDbString(reader, "prijmeni");
					dr["jmeno"] = GetNullOrData.GetDbString(reader, "jmeno");
					dr["titul"] = GetNullOrData.GetDbString(reader, "titul");
					dr["titul_za"] = GetNullOrData.GetDbString(reader, "titul_za");
					dr["rodne_prijmeni"] = GetNullOrData.GetDbString(reader, "rodne_jmeno");
					// The stored cost centre code is trimmed first, so lookups are not thrown off
					// by padding. The full name from CisStredisko is stored instead of the code.
					string sKmenStr = GetNullOrData.GetString(reader, "kmen_str", string.Empty).Trim();
					dr["kmen_str"] = CisStredisko.CelyNazev(sKmenStr);
					dr["datum_nastupu"] = GetNullOrData.GetDbDateTime(reader, "datum_nastupu");
					dr["datum_vystupu"] = GetNullOrData.GetDbDateTime(reader, "datum_vystupu");
					// Columns that are never set on a new DataRow stay DBNull. A blank birth
					// number therefore leaves both the birth date and the age empty instead of
					// failing inside F_RodneCislo.
					string sRC = GetNullOrData.GetString(reader, "rodne_cislo", string.Empty).Trim();
					if (!string.IsNullOrEmpty(sRC))
					{
						dr["datum_narozeni"] = F_RodneCislo.DatumNarozeni(sRC);
						// The age is computed against DateTime.Today, so the same row yields a
						// different vek on different days.
						dr["vek"] = F_RodneCislo.Vek(sRC, DateTime.Today);
					}
					// Joins place and state into one column, for example misto "Praha" and stat
					// "CZ" give "Praha, CZ".
					dr["misto_narozeni"] = MistoSeStatem("misto_narozeni", "stat_nar", ref readerRef);

					string sStatPrisl = GetNullOrData.GetString(reader, "st_prisl");
					// The nationality code is translated only when present. A null or empty value
					// is stored as it was read.
					if (!string.IsNullOrEmpty(sStatPrisl)) { sStatPrisl = new CisStatniPrisl().Nazev(sStatPrisl); }
					dr["st_prisl"] = sStatPrisl;
					string sRodinStav = GetNullOrData.GetString(reader, "rodin_stav", string.Empty).Trim();
					dr["rodinny_stav"] = CisRodinnyStav.Nazev(sRodinStav);
					dr["tr_ulice"] = GetNullOrData.GetDbString(reader, "tr_ulice");
					dr["tr_cislo"] = GetNullOrData.GetDbString(reader, "tr_cislo");
					dr["misto_trv"] = MistoSeStatem("misto_trv", "stat_adr", ref readerRef);
					dr["posta_trv"] = GetNullOrData.GetDbString(reader, "posta_trv");
					string sPSC = GetNullOrData.GetString(reader, "psc_trv", string.Empty).Trim();
					// A blank psc_trv falls back to trv_postcode. Both values are trimmed, so a
					// code made only of spaces also counts as blank.
					if (string.IsNullOrEmpty(sPSC)) { sPSC = GetNullOrData.GetString(reader, "trv_postcode", string.Empty).Trim(); }
					dr["psc_trv"] = sPSC;
					dr["pr_ulice"] = GetNullOrData.GetDbString(reader, "pr_ulice");
					dr["pr_cislo"] = GetNullOrData.GetDbString(reader, "pr_cislo");
					dr["misto_prech"] = MistoSeStatem("misto_prech", "prech_stat_adr", ref readerRef);
					dr["posta_prech"] = GetNullOrData.GetDbString(reader, "posta_prech");
					sPSC = GetNullOrData.GetString(reader, "psc_prech", string.Empty).Trim();
					if (string.IsNullOrEmpty(sPSC)) { sPSC = GetNullOrData.GetString(reader, "prech_postcode", string.Empty).Trim(); }
					dr["psc_prech"] = sPSC;

					// The parameter value "a" switches prior service from the stored odpr_*
					// columns to a sum computed from prubeh_zam_cis. Any other value, including a
					// missing one, uses the stored columns.
					if (Parametr_cti.Get("pred_zam_z_prub") == "a")
					{
						// načítat odpracované před zaměstnáním z průběhu
						int roky = 0;
						long dny = 0;
						DateTime datnast = GetNullOrData.GetDateTime(reader, "datum_nastupu", DateTime.MinValue);
						VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, _osCislo);
						VelmeZo par_datum_nastupu = new VelmeZo("datum_nastupu", DbType.DateTime, datnast);
						ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo, par_datum_nastupu };
						// Only history periods that both start and end before the current start
						// date are counted. This keeps the current employment and any overlapping
						// period out of the sum.
						string sqlcmd = "SELECT datum_nastupu, datum_ukonc FROM prubeh_zam_cis WHERE os_cislo = @os_cislo AND datum_nastupu < @datum_nastupu AND datum_ukonc < @datum_nastupu";
						using (IDataReader rdr = SqlPrikaz.ExecuteReader(sqlcmd, ref parametry))
						{
							while (rdr.Read())
							{
								DateTime datum1 = GetNullOrData.GetDateTime(rdr, 0, DateTime.MinValue);
								DateTime datum2 = GetNullOrData.GetDateTime(rdr, 1, DateTime.MinValue);
								// Rows where either date is missing come back as DateTime.MinValue
								// and are skipped.
								if (datum1 > DateTime.MinValue && datum2 > DateTime.MinValue)
								{
									// Each period is split into whole years, then the days left
									// from the start date shifted forward by those years up to the
									// end date. Years and days are summed separately across all
									// periods.
									int l_roky = F_DateTime.YearsAfter(datum1, datum2);
									long l_dny = F_DateTime.DaysAfter(datum1.AddYears(l_roky), datum2);
									// Negative parts are counted as zero, so one bad period cannot
									// reduce the total.
									roky += l_roky > 0 ? l_roky : 0;
									dny += l_dny > 0 ? l_dny : 0;
								}
							}
							rdr.Close();
						}
						// Folds surplus days into years using a 365-day year. For example, 3 years
						// and 400 days become 4 years and 35 days, and the loop stops once fewer
						// than 365 days remain.
						while (dny >= 365)
						{
							roky++;
							dny -= 365;
						}
						dr["odpr_roky_dov"] = roky;
						dr["odpr_dny_dov"] = dny;
					}
					else
					{
						// Stored values are read as 16-bit integers and placed into the int and
						// long columns.
						dr["odpr_roky_dov"] = GetNullOrData.GetDbInt16(reader, "odpr_roky_dov");
						dr["odpr_dny_dov"] = GetNullOrData.GetDbInt16(reader, "odpr_dny_dov");
					}
					dr["zam_roky"] = GetNullOrData.GetDbInt16(reader, "zam_roky");
					dr["zam_dny"] = GetNullOrData.GetDbInt16(reader, "zam_dny");
					dtData.Rows.Add(dr);
				}
				reader.Close();
			}
			return dtData;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable RodinniPrislusnici()
		{
			// Uses the stored number with translated codes and duplicate filtering on.
			return RodinniPrislusnici(_osCislo, true);
		}

		public DataTable RodinniPrislusnici(decimal adc_os_cislo, bool ciselVyznam)
		{
			// Passes nacistVse false, so relatives with a repeated birth number appear only once.
			return RodinniPrislusnici(adc_os_cislo, ciselVyznam, false);
		}

		/// <summary>
		/// Returns one row per rod_prisl record for the given number. Unless nacistVse is true, a
		/// later row whose non-blank birth number was already seen is skipped, and rows with a
		/// blank birth number are always kept. The first occurrence in reader order wins.
		/// </summary>
		public DataTable RodinniPrislusnici(decimal adc_os_cislo, bool ciselVyznam, bool nacistVse)
		{
			VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, adc_os_cislo);
			ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo };
			string sqlcmd = "SELECT prijmeni, jmeno, ulice_trv, misto_trv, psc_trv, vztah, rodne_jmeno, misto_narozeni, st_prisl, rodne_cislo, rodne_jmeno, id_rod_prisl, datum_narozeni,  spol_vyziv, spol_vyziv_od, spol_vyziv_do  FROM rod_prisl WHERE os_cislo = @os_cislo";
			DataTable dtData = new DataTable("rod_prisl");
			dtData.Columns.Add("prijmeni", typeof(string));
			dtData.Columns.Add("jmeno", typeof(string));
			dtData.Columns.Add("ulice_trv", typeof(string));
			dtData.Columns.Add("misto_trv", typeof(string));
			dtData.Columns.Add("psc_trv", typeof(string));
			dtData.Columns.Add("vztah", typeof(string));
			dtData.Columns.Add("rodne_prijmeni", typeof(string));
			dtData.Columns.Add("misto_narozeni", typeof(string));
			dtData.Columns.Add("st_prisl", typeof(string));
			dtData.Columns.Add("rodne_cislo", typeof(string));
			dtData.Columns.Add("rodne_jmeno", typeof(string));
			dtData.Columns.Add("id_rod_prisl", typeof(int));
			dtData.Columns.Add("datum_narozeni", typeof(DateTime));
			dtData.Columns.Add("spol_vyziv", typeof(bool));
			dtData.Columns.Add("spol_vyziv_od", typeof(DateTime));
			dtData.Columns.Add("spol_vyziv_do", typeof(DateTime));

			List<string> rcList = new List<string>();
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlcmd, ref parametry))
			{
				while (reader.Read())
				{
					string rc = GetNullOrData.GetString(reader, "rodne_cislo", "").Trim();
					if (!string.IsNullOrWhiteSpace(rc) && !nacistVse)
					{
						if (rcList.Contains(rc))
						{
							continue;
						}
						rcList.Add(rc);
					}
					DataRow dr = dtData.NewRow();
					dr["prijmeni"] = GetNullOrData.GetString(reader, "prijmeni", "").Trim();
					dr["jmeno"] = GetNullOrData.GetString(reader, "jmeno", "").Trim();
					dr["ulice_trv"] = GetNullOrData.GetString(reader, "ulice_trv", "").Trim();
					dr["misto_trv"] = GetNullOrData.GetString(reader, "misto_trv", "").Trim();
					dr["psc_trv"] = GetNullOrData.GetString(reader, "psc_trv", "").Trim();
					dr["vztah"] = GetNullOrData.GetString(reader, "vztah", "").Trim();
					dr["rodne_prijmeni"] = GetNullOrData.GetString(reader, "rodne_jmeno", "").Trim();
					dr["rodne_cislo"] = rc;
					dr["misto_narozeni"] = GetNullOrData.GetString(reader, "misto_narozeni", "").Trim();
					string st_prisl = GetNullOrData.GetString(reader, "st_prisl", "").Trim();
					// With ciselVyznam the nationality code becomes its name from CisStatniPrisl.
					// Otherwise the trimmed code is stored.
					if (ciselVyznam)
					{
						CisStatniPrisl statPri = new CisStatniPrisl();
						dr["st_prisl"] = statPri.Nazev(st_prisl);
					}
					else { dr["st_prisl"] = st_prisl; }
					dr["rodne_jmeno"] = GetNullOrData.GetString(reader, "rodne_jmeno", "").Trim();
					dr["id_rod_prisl"] = GetNullOrData.GetInt32(reader, "id_rod_prisl");
					// A blank spol_vyziv leaves the flag and both of its dates DBNull. "a" gives
					// true and any other non-blank value gives false, and the dates are copied
					// only in those two cases.
					string spolVyz = GetNullOrData.GetString(reader, "spol_vyziv", "").Trim();
					if (spolVyz != "")
					{
						dr["spol_vyziv"] = spolVyz == "a";
						dr["spol_vyziv_od"] = GetNullOrData.GetDbDateTime(reader, "spol_vyziv_od");
						dr["spol_vyziv_do"] = GetNullOrData.GetDbDateTime(reader, "spol_vyziv_do");
					}

					// A missing date that comes back as default(DateTime) is treated as absent.
					// The birth number is then used instead, and if neither source is available
					// the column stays DBNull.
					DateTime? dNarozeni = GetNullOrData.GetDateTime(reader, "datum_narozeni");
					if (dNarozeni == default(DateTime))
					{
						dNarozeni = null;
					}
					if (!string.IsNullOrEmpty(rc) && !dNarozeni.HasValue)
					{
						dNarozeni = F_RodneCislo.DatumNarozeni(rc);
					}
					if (dNarozeni.HasValue)
					{
						dr["datum_narozeni"] = dNarozeni;
					}

					dtData.Rows.Add(dr);
				}
				reader.Close();
			}
			rcList.Clear();
			return dtData;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable PrubehZamestnani()
		{
			// Uses the stored number with translated codes.
			return PrubehZamestnani(_osCislo, true);
		}

		/// <summary>
		/// Returns the employment history newest start first. Dates, pozice and id are read by
		/// ordinal, so those positions must match the SELECT list order.
		/// </summary>
		public DataTable PrubehZamestnani(decimal adc_os_cislo, bool ciselVyznam)
		{
			VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, adc_os_cislo);
			ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo };
			string sqlcmd = "select naz_org, mist_vyk_prace, datum_nastupu, datum_ukonc, duvod, profese, vykon_fce, podriz, popis, obor, pozice, id FROM prubeh_zam_cis WHERE os_cislo = @os_cislo ORDER BY datum_nastupu desc";
			DataTable dtResult = new DataTable("prubeh_zam");
			dtResult.Columns.Add("naz_org", typeof(string));
			dtResult.Columns.Add("mist_vyk_prace", typeof(string));
			dtResult.Columns.Add("datum_nastupu", typeof(DateTime));
			dtResult.Columns.Add("datum_ukonc", typeof(DateTime));
			dtResult.Columns.Add("duvod", typeof(string));
			dtResult.Columns.Add("profese", typeof(string));
			dtResult.Columns.Add("prac_misto", typeof(string));
			dtResult.Columns.Add("pocet_podriz", typeof(Int16));
			dtResult.Columns.Add("popis", typeof(string));
			dtResult.Columns.Add("obor", typeof(Int16));
			dtResult.Columns.Add("pozice", typeof(string));
			dtResult.Columns.Add("id", typeof(int));

			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlcmd, ref parametry))
			{
				while (reader.Read())
				{
					DataRow dr = dtResult.NewRow();
					if (reader["naz_org"] == DBNull.Value)
					{
						// A history row with no organisation name gets the name stored under the
						// "nazev" key in ZjistiParMzdy.
						dr["naz_org"] = ZjistiParMzdy.Get("nazev");
					}
					else { dr["naz_org"] = reader["naz_org"]; }
					dr["mist_vyk_prace"] = reader["mist_vyk_prace"];
					dr["datum_nastupu"] = GetNullOrData.GetDbDateTime(reader, 2);
					dr["datum_ukonc"] = GetNullOrData.GetDbDateTime(reader, 3);
					if (reader["duvod"] != DBNull.Value)
					{
						if (ciselVyznam)
						{
							dr["duvod"] = CisDuvodNastVyst.Nazev(reader["duvod"].ToString());
						}
						else { dr["duvod"] = reader["duvod"].ToString().Trim(); }
					}
					if (reader["profese"] != DBNull.Value)
					{
						if (ciselVyznam)
						{
							CisProfese profese = new CisProfese();
							dr["profese"] = profese.CelyNazev(reader["profese"].ToString());
						}
						else { dr["profese"] = reader["profese"].ToString().Trim(); }
					}
					if (reader["vykon_fce"] != DBNull.Value)
					{
						// The source column vykon_fce goes into the output column prac_misto. It
						// holds either the full workplace name or the trimmed code.
						if (ciselVyznam) 
							dr["prac_misto"] = PracMisto.CelyNazev(reader["vykon_fce"].ToString(), null);
						else 
							dr["prac_misto"] = reader["vykon_fce"].ToString().Trim();
					}
					// podriz and popis are copied raw, with DBNull passed through.
					dr["pocet_podriz"] = reader["podriz"];
					dr["popis"] = reader["popis"];
					if (reader["obor"] != DBNull.Value)
					{
						// Unlike duvod, profese and vykon_fce, obor is converted through
						// CisVzdelani.Obor whether or not ciselVyznam is set.
						dr["obor"] = CisVzdelani.Obor(reader["obor"].ToString());
					}
					dr["pozice"] = GetNullOrData.GetDbString(reader, 10, true);
					dr["id"] = GetNullOrData.GetInt32(reader, 11);
					dtResult.Rows.Add(dr);
				}
				reader.Close();
			}
			return dtResult;
		}

		/// <summary>
		/// Returns at most one row, or an empty table if the employee row is missing. druh_duchodu
		/// holds a three-character code: the first character is the payer and the remaining two are
		/// the kind, so "ABC" gives payer "A" and kind "BC". Any other length, or a blank code,
		/// leaves duchod false and the other columns DBNull.
		/// </summary>
		public DataTable Duchod(decimal adc_os_cislo, bool ciselVyznam)
		{
			VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, adc_os_cislo);
			ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo };
			DataTable dtResult = new DataTable("duchod");
			dtResult.Columns.Add("duchod", typeof(bool));
			dtResult.Columns.Add("druh_duchodu", typeof(string));
			dtResult.Columns.Add("platce_duchodu", typeof(string));
			dtResult.Columns.Add("duchod_kc", typeof(decimal));
			dtResult.Columns.Add("duchod_od", typeof(DateTime));
			dtResult.Columns.Add("duchod_do", typeof(DateTime));

			string sqlDuchod = "select druh_duchodu, duchod_od, duchod_do FROM pracovnici WHERE os_cislo = @os_cislo";
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlDuchod, ref parametry))
			{
				if (reader.Read())
				{
					DataRow dr = dtResult.NewRow();
					dr["duchod"] = false;
					string sDD = GetNullOrData.GetString(reader, 0, true);
					if (!string.IsNullOrEmpty(sDD))
					{
						if (sDD.Length == 3)
						{
							dr["druh_duchodu"] = sDD.Substring(1);
							dr["platce_duchodu"] = sDD.Substring(0, 1);
							if (ciselVyznam)
							{
								CisPlatcuDuchodu platce = new CisPlatcuDuchodu();
								dr["platce_duchodu"] = platce.CelyNazev(dr["platce_duchodu"].ToString());
								CisDruhDuchodu druh = new CisDruhDuchodu();
								dr["druh_duchodu"] = druh.CelyNazev(dr["druh_duchodu"].ToString());
							}
							dr["duchod"] = true;
							dr["duchod_od"] = GetNullOrData.GetDbDateTime(reader, 1);
							dr["duchod_do"] = GetNullOrData.GetDbDateTime(reader, 2);
						}
					}
					dtResult.Rows.Add(dr);
				}
				reader.Close();
			}
			return dtResult;
		}

		/// <summary>
		/// Returns at most one row. The flag zps is true whenever the code is non-empty. The from
		/// and to dates are copied whether or not a code is present.
		/// </summary>
		public DataTable Zps(decimal adc_os_cislo, bool ciselVyznam)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("zmen_prac_sch", typeof(string));
			dt.Columns.Add("zps_od", typeof(DateTime));
			dt.Columns.Add("zps_do", typeof(DateTime));
			dt.Columns.Add("zps", typeof(bool));

			VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, adc_os_cislo);
			ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo };
			string sqlCmd = "select zmen_prac_sch, zps_od, zps_do FROM pracovnici WHERE os_cislo = @os_cislo";
			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlCmd, ref parametry))
			{
				if (reader.Read())
				{
					DataRow dr = dt.NewRow(); ;
					string sZPS = GetNullOrData.GetString(reader, 0, true);
					dr["zmen_prac_sch"] = sZPS;
					dr["zps_od"] = GetNullOrData.GetDbDateTime(reader, 1);
					dr["zps_do"] = GetNullOrData.GetDbDateTime(reader, 2);
					dr["zps"] = !string.IsNullOrEmpty(sZPS);
					dt.Rows.Add(dr);
				}
				reader.Close();
			}
			return dt;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable JazykoveZnalosti(decimal os_cislo, bool ciselVyznam)
		{
			VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, os_cislo);
			ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo };
			string sqlCmd = "select jazyk, stupen, druh_zkousky, id_jaz_znal from jaz_znal where os_cislo = @os_cislo order by jazyk";
			DataTable dtResult = new DataTable();
			dtResult.Columns.Add("jazyk", typeof(string));
			dtResult.Columns.Add("stupen", typeof(string));
			dtResult.Columns.Add("druh_zkousky", typeof(string));
			dtResult.Columns.Add("id_jaz_znal", typeof(int));

			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlCmd, ref parametry))
			{
				while (reader.Read())
				{
					DataRow dr = dtResult.NewRow();
					string jazyk = GetNullOrData.GetString(reader, 0, "").Trim();
					if (jazyk != null && ciselVyznam)
					{
						jazyk = new CisJazyku().Nazev(jazyk);
					}
					dr["jazyk"] = jazyk;
					string stupen = GetNullOrData.GetString(reader, 1, "").Trim();
					if (ciselVyznam && stupen != null)
					{
						stupen = CisUniv.CelyNazev(43, stupen);
					}
					dr["stupen"] = stupen;
					dr["druh_zkousky"] = GetNullOrData.GetString(reader, 2, "").Trim();
					dr["id_jaz_znal"] = GetNullOrData.GetInt32(reader, 3);
					dtResult.Rows.Add(dr);
				}
				reader.Close();
			}

			return dtResult;
		}

		public DataTable JazykoveZnalosti()
		{
			return JazykoveZnalosti(_osCislo, true);
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Vzdelani()
		{
			// Uses the stored number with translated codes.
			return Vzdelani(_osCislo, true);
		}

		/// <summary>
		/// Copies each row generically by field name. Every selected column, lower-cased, must also
		/// exist in dtResult, except tit, which is mapped to titul. Adding a column to the SELECT
		/// without adding it to the table makes the DataRow indexer throw.
		/// </summary>
		public DataTable Vzdelani(decimal os_cislo, bool ciselVyznam)
		{
			VelmeZo par_os_cislo = new VelmeZo("os_cislo", DbType.Decimal, os_cislo);
			ParametryPrikazu parametry = new ParametryPrikazu { par_os_cislo };
			string sqlCmd = "SELECT vzdelani.id_vzdelani, vzdelani.stupen, vzdelani.obor, vzdelani.ved_kval, vzdelani.druh_zkousky, vzdelani.rok_ukonc, vzdelani.tit, vzdelani.skola, vzdelani.zamereni, kod_oboru_trex FROM vzdelani WHERE os_cislo = @os_cislo";
			DataTable dtResult = new DataTable();
			dtResult.Columns.Add("id_vzdelani", typeof(int));
			dtResult.Columns.Add("stupen", typeof(string));
			dtResult.Columns.Add("obor", typeof(string));
			dtResult.Columns.Add("ved_kval", typeof(string));
			dtResult.Columns.Add("druh_zkousky", typeof(string));
			dtResult.Columns.Add("rok_ukonc", typeof(Int16));
			dtResult.Columns.Add("titul", typeof(string));
			dtResult.Columns.Add("skola", typeof(string));
			dtResult.Columns.Add("zamereni", typeof(string));
			dtResult.Columns.Add("kod_oboru_trex", typeof(string));

			using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlCmd, ref parametry))
			{
				while (reader.Read())
				{
					DataRow dr = dtResult.NewRow();
					for (int i = 0; i < reader.FieldCount; i++)
					{
						string sField = reader.GetName(i).ToLower();
						// Null fields are skipped entirely, so their columns stay DBNull even for
						// stupen and obor.
						if (!reader.IsDBNull(i))
						{
							switch (sField)
							{
								// stupen and obor become names through CisVzdelani when
								// ciselVyznam is set, and trimmed codes otherwise.
								case "stupen":
									if (ciselVyznam)
									{
										dr[sField] = CisVzdelani.Stupen(reader[sField].ToString());
									}
									else
									{
										dr[sField] = (reader[sField] != DBNull.Value) ? reader[sField].ToString().Trim() : null;
									}
									break;
								case "obor":
									if (ciselVyznam)
									{
										dr[sField] = CisVzdelani.Obor(reader[sField].ToString());
									}
									else
									{
										dr[sField] = (reader[sField] != DBNull.Value) ? reader[sField].ToString().Trim() : null;
									}
									break;
								case "tit":
									dr["titul"] = reader[sField];
									break;
								default:
									dr[sField] = reader[sField];
									break;
							}
						}
					}
					dtResult.Rows.Add(dr);
				}
				reader.Close();
			}
			return dtResult;
		}

		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Kontakty()
		{
			// Passing null applies no tel_kam filter, so all contacts are returned.
			return Kontakty(null);
		}

		/// <summary>
		/// Always filters on the instance's _osCislo. aKam may be null, a single string, a generic
		/// collection with a public int Count property, or an array. A zero count or any other type
		/// adds no filter. The whole object is passed as the one TelKamList parameter, and this
		/// VelmeZo overload takes the value before the DbType.
		/// </summary>
		public DataTable Kontakty(object aKam)
		{
			string sql = "SELECT tel_cislo, tel_kam FROM telefony WHERE os_cislo = @OsCislo";
			ParametryPrikazu parametry = new ParametryPrikazu { new VelmeZo("OsCislo", _osCislo, DbType.Decimal) };
			if (aKam != null)
			{
				int iKamPocet = 0;
				if (aKam is string)
				{
					iKamPocet = 1;
				}
				else if (aKam.GetType().IsGenericType)
				{
					// The Count property is read by reflection, so a generic value must expose a
					// public int Count property. Otherwise GetProperty returns null and the call
					// throws.
					iKamPocet = (int)aKam.GetType().GetProperty("Count").GetValue(aKam, null);
				}
				else if (aKam.GetType().IsArray)
				{
					iKamPocet = (int)aKam.GetType().GetProperty("Length").GetValue(aKam, null);
				}
				if (iKamPocet > 0)
				{
					sql += " AND tel_kam IN (@TelKamList)";
					parametry.Add(new VelmeZo("TelKamList", aKam, DbType.String));
				}
			}
			DataTable dtData = new DataTable();
			dtData.Columns.Add("kontakt", typeof(string));
			dtData.Columns.Add("kam", typeof(string));

			using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, parametry))
			{
				while (reader.Read())
				{
					DataRow dr = dtData.NewRow();
					dr["kontakt"] = GetNullOrData.GetDbString(reader, 0);
					dr["kam"] = GetNullOrData.GetDbString(reader, 1);
					dtData.Rows.Add(dr);
				}
				reader.Close();
			}
			return dtData;
		}

		/// <summary>
		/// Přidání státu za místo, oddělovačem je čárka
		/// </summary>
		private static string MistoSeStatem(string colMisto, string colStat, ref DataReaderRef a)
		{
			string sMisto = GetNullOrData.GetString(a.reader, colMisto, string.Empty).Trim();
			string sStat = GetNullOrData.GetString(a.reader, colStat, string.Empty).Trim();
			if (!string.IsNullOrEmpty(sMisto) && !string.IsNullOrEmpty(sStat)) { sMisto += ", "; }
			if (!string.IsNullOrEmpty(sStat)) { sMisto += sStat; }
			return sMisto;
		}

		/// <summary>
		/// Wraps the reader in a struct so OsobniUdaje can hand the open reader to the static
		/// helper MistoSeStatem by reference.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct DataReaderRef
		{
			public IDataReader reader;
		}
	}
}
