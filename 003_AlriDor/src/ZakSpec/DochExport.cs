/*
 * Produces flat string tables for an SPI export from the monthly attendance summary dch_sumace.
 * SPIGetNepritomnosti lists absence codes 500–599, with begin and end times worked out from each
 * relation's detailed absence data. SPIGetPriplatky lists other codes from 171 to 699.
 * SPIGetRozkont sums working hours per employee and cost centre for centres that appear as
 * projects in vyr_zakazky. ExportGroupM lists code 521 rows together with the surname and the code
 * meaning. The first two methods map codes through _konvertujKod, and the absence export drops the
 * codes named by Globals.DchKody before matching times.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;

using AlriDor.Dochazka;
using AlriDor.Funkce;
using AlriDor.Ciselniky;

namespace AlriDor.ZakSpec
{
/// <summary>
/// DataObject and DataObjectMethod mark the class and its Select methods for declarative
/// data-source binding; the methods are static and keep no state between calls.
/// </summary>
[DataObject]
public class DochExport
{
	/// <summary>
	/// SPI - Absence
	/// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public static DataTable SPIGetNepritomnosti(DateTime obd)
    {
	    var lTable = new DataTable();
	    lTable.Columns.Add("PERNR", typeof(String));
	    lTable.Columns.Add("ABSEN", typeof(String));
	    lTable.Columns.Add("BEGDA", typeof(String));
	    lTable.Columns.Add("ENDDA", typeof(String));
	    lTable.Columns.Add("BEGUZ", typeof(String));
	    lTable.Columns.Add("ENDUZ", typeof(String));
	    lTable.Columns.Add("HOURS", typeof(String));
	    lTable.Columns.Add("NOTE", typeof(String));

	    // Condition for codes to drop from each loaded absence table; it is built once per call.
	    var lNv_Ns = _podminka_pro_removeNV_NS();
	    // Last seen employee and relation. The -1 start values force a load for the first row.
	    // Because the query orders by os_cislo and cislo_pom, absence data and StrZam are reloaded
	    // only when the relation changes.
	    var lOsCislo = -1.0m;
	    Int16 lPom = -1;
	    var lTTalDefault = new DataTable();
	    StrZam lStrZam = new StrZam();

	    var datum_od_zam = AlriDor.Extensions.DateTimeExtensions.PosledniDenMinuta(obd);
        // Absence codes 500 to 599, except 520, 531 and 532, for the given period; ordering keeps
        // rows of one relation together.
        var lSQLText =
        "select os_cislo, cislo_pom, kod, dat_od, dat_do, dny, hodiny from dch_sumace where datum="+SqlPrikaz.ValueToString(obd)+" and kod<600 " +
		        "and kod>=500 " +
        	    "and kod<>520 and kod<>531 and kod<>532 order by os_cislo, cislo_pom, kod";
	    using (var rdr = SqlPrikaz.ExecuteReader(lSQLText))
	    // naposledy v danem dni
	    {
		    while (rdr.Read())
		    {
			    var row = lTable.NewRow();
			    var lOs_cislo = (decimal)GetNullOrData.GetDecimal(rdr, "os_cislo");
			    var lCislo_pom = GetNullOrData.GetInt16(rdr, "cislo_pom", 0);
			    var lKod = (int)GetNullOrData.GetInt32(rdr, "kod");
			    var lHodiny = (decimal)GetNullOrData.GetDecimal(rdr, "hodiny");
			    if (lOsCislo != lOs_cislo || lPom != lCislo_pom)
			    {
				    var ds = new TDataSet();
				    // Loads the relation's detailed attendance summary up to the last minute of
				    // the period. Only its absence table is kept, minus the NV and NS codes.
				    // StrZam receives the relation's attendance parameters, including the shift
				    // start.
				    AlriDor.Dochazka.Dochazka.GetSumaci(obd, datum_od_zam, lOs_cislo, lCislo_pom, true, ref ds);
				    lTTalDefault = ds.Tables["absence"];
				    _removeNV_NS(ref lTTalDefault, lNv_Ns);
				    var df = new DochazkaFunkce();
				    df.NaplnStrukturuStrZam(obd, lOs_cislo, lCislo_pom, ref lStrZam);
			    }

			    // One payroll code maps to one or more attendance codes, which are joined into an
			    // OR filter such as kod=12 or kod=14 for the Select calls below.
			    var lKody = CisDchKody.GetDochKodyZeMzdoveho(lKod);
			    var lInIN = "";
			    for (var i = 0; i < lKody.Count; i++)
			    {
				    if (!string.IsNullOrEmpty(lInIN))
					    lInIN += " or ";
				    lInIN += " kod=" + lKody[i];
			    }

			    // Employee number is padded to eight digits, so 1234 becomes 00001234; the
			    // converted code is padded to four digits.
			    row["PERNR"] = lOs_cislo.ToString("00000000");
			    row["ABSEN"] = _konvertujKod(lKod).ToString("0000");
			    var datum_od = GetNullOrData.GetDateTime(rdr, "dat_od");
			    row["BEGDA"] = datum_od == null ? "" : datum_od.Value.ToString("yyyyMMdd");
			    var datum_do = GetNullOrData.GetDateTime(rdr, "dat_do");
			    row["ENDDA"] = datum_do == null ? "" : datum_do.Value.ToString("yyyyMMdd");
			    row["BEGUZ"] = "";
			    row["ENDUZ"] = "";
			    if (datum_od != null)
			    {
				    // Finds absence rows of the mapped codes that start between the begin date and
				    // the following day; the first match supplies the begin time.
				    var cas_od =
					    lTTalDefault.Select("(" + lInIN + ") and cas_od<=#" + datum_od.Value.NasledujiciDen().ToString("s") + "# and cas_od>=#" + datum_od.Value.ToString("s") + "#");
				    // beg
				    if (cas_od.Length > 0 && cas_od[0]["cas_od"] != null)
				    {
					    // Method i takes the recorded start time. Method c uses the shift start,
					    // stored in minutes and added to midnight, so 360 gives 060000. A zero
					    // shift start leaves the time empty.
					    var zpusob = CisDchKody.GetZpusob(Convert.ToInt32(cas_od[0]["kod"]));
					    if (zpusob == "i")
						    row["BEGUZ"] = ((DateTime)cas_od[0]["cas_od"]).ToString("HHmmss");
					    else if (zpusob == "c" && lStrZam.ParametryDochazky.Zac_smeny != 0)
						    row["BEGUZ"] = new DateTime(datum_od.Value.Year,datum_od.Value.Month,1).AddMinutes(lStrZam.ParametryDochazky.Zac_smeny).ToString("HHmmss");
				    }
			    }

			    if (datum_do != null)
			    {
				    // End time comes from the last absence row whose end falls between the end
				    // date and the following day.
				    var cas_do =
					    lTTalDefault.Select("(" + lInIN + ") and cas_do<=#" + datum_do.Value.NasledujiciDen().ToString("s") + "# and cas_do>=#" + datum_do.Value.ToString("s") + "#");
				    // end
				    if (cas_do.Length > 0 && cas_do[cas_do.Length - 1]["cas_do"] != null)
				    {
					    var zpusob = CisDchKody.GetZpusob(Convert.ToInt32(cas_do[cas_do.Length - 1]["kod"]));
					    if (zpusob == "i")
						    row["ENDUZ"] = ((DateTime)cas_do[cas_do.Length - 1]["cas_do"]).ToString("HHmmss");
					    else if (zpusob == "c" && lStrZam.ParametryDochazky.Zac_smeny != 0)
					    {
						    DateTime cas;
						    // For a one-day absence the end is shift start plus the summary hours:
						    // 360 minutes and 7.5 hours give 133000.
						    if (datum_od == datum_do)
						    {
								cas = new DateTime(datum_do.Value.Year,datum_do.Value.Month,1).AddMinutes(lStrZam.ParametryDochazky.Zac_smeny);
								cas = cas.AddHours((double)lHodiny);
						    }
						    else
						    {
								// For a longer absence the end is shift start on the end date plus
								// the working and holiday hours PracdnySvatky reports for that
								// single day, with the month's first day as last argument; a
								// missing value counts as 0.
								cas = new DateTime(datum_do.Value.Year, datum_do.Value.Month, datum_do.Value.Day).AddMinutes(lStrZam.ParametryDochazky.Zac_smeny);
							    var dat_od_mzdy = new DateTime(datum_do.Value.Year, datum_do.Value.Month, 1);

                                var lPracDnySvatky = PracdnySvatky.Get(lOs_cislo, lCislo_pom, datum_do.Value, datum_do.Value, dat_od_mzdy);
							    decimal lhod = 0;
							    if (lPracDnySvatky.Prhod != null)
								    lhod = lPracDnySvatky.Prhod.Value;
							    if (lPracDnySvatky.Svhod != null)
								    lhod += lPracDnySvatky.Svhod.Value;
							    cas = cas.AddHours((double)lhod);
						    }
						    row["ENDUZ"] = cas.ToString("HHmmss");
					    }
				    }
			    }

			    // Equal times, including both empty, are cleared so that no zero-length interval
			    // is exported.
			    if (row["BEGUZ"].ToString() == row["ENDUZ"].ToString())
			    {
				    row["BEGUZ"] = "";
				    row["ENDUZ"] = "";
			    }

			    // Hours are written in invariant culture with at least three integer digits: 7.5
			    // becomes 007.50.
			    row["HOURS"] = lHodiny.ToString("000.00", System.Globalization.CultureInfo.InvariantCulture);
			    lTable.Rows.Add(row);
			    // Remembers the relation so the next row of the same relation reuses the loaded
			    // data.
			    lOsCislo = lOs_cislo;
			    lPom = lCislo_pom;
		    }

		    rdr.Close();
	    }

	    return lTable;
    }

	// odebere promenne, ktere se nemaji exportovat
    private static string _podminka_pro_removeNV_NS()
    {
	    // NV codes come from KodNV split on '|', and NS comes from KodNS when it is positive; all
	    // are joined with or. For example, KodNV 10|12 and KodNS 15 give kod=10 or kod=12 or
	    // kod=15. The result is empty when neither is set.
	    var ret = "";
	    if (!string.IsNullOrEmpty(Globals.DchKody.KodNV))
	    {
		    var lNV = Globals.DchKody.KodNV.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		    for (var i = 0; i < lNV.Length; i++)
		    {
			    ret += " kod=" + lNV[i];
			    if (i < lNV.Length - 1)
				    ret += " or ";
		    }
	    }

	    if ((Globals.DchKody.KodNS) > 0)
	    {
		    if (!string.IsNullOrEmpty(ret))
			    ret += " or ";
		    ret += "kod=" + Globals.DchKody.KodNS;
	    }

	    return ret;
    }

	// Odebere promenne, ktere se nemaji exportovat
    private static void _removeNV_NS(ref DataTable table, string podminka)
    {
	    // Matching rows are collected by Select first and removed afterwards, so the table is not
	    // changed while it is searched; an empty condition leaves the table as it is.
	    if (!string.IsNullOrEmpty(podminka))
	    {
		    var lDataRows = table.Select(podminka);
		    for (var i = 0; i < lDataRows.Length; i++)
			    table.Rows.Remove(lDataRows[i]);
	    }
    }

	/// <summary>
	/// SPI - CATS bonusy
	/// </summary>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTable SPIGetPriplatky(DateTime obd)
		{
			// Last day of the period, used as the end date when a row has none; a missing begin
			// date falls back to the period value itself.
			var dat_od_mesic = AlriDor.Extensions.DateTimeExtensions.PosledniDen(obd);

			var lTable = new DataTable();
			lTable.Columns.Add("PERNR", typeof(String));
			lTable.Columns.Add("SHIFT", typeof(String));
			lTable.Columns.Add("BEGDA", typeof(String));
			lTable.Columns.Add("ENDDA", typeof(String));
			lTable.Columns.Add("HOURS", typeof(String));
			lTable.Columns.Add("PRICE", typeof(String));
			lTable.Columns.Add("NOTE", typeof(String));

			// Codes above 170 and below 700, excluding the 500–599 absence range that
			// SPIGetNepritomnosti exports; ordered by employee and code.
			var lSQLText =
				"select os_cislo, kod, dat_od, dat_do, dny, hodiny from dch_sumace where datum=" +SqlPrikaz.ValueToString(obd)+
				" and kod>170 and kod<700 " +
                       "and (NOT(kod>=500 and kod<600)) " +
                       "order by os_cislo, kod";

			using (var rdr = SqlPrikaz.ExecuteReader(lSQLText))
			{
				while (rdr.Read())
				{
					var row = lTable.NewRow();
					row["PERNR"] = ((decimal)GetNullOrData.GetDecimal(rdr, "os_cislo")).ToString("00000000");
					var lKod = (int)GetNullOrData.GetInt32(rdr, "kod");
					row["SHIFT"] = _konvertujKod(lKod).ToString("0000");
					var datum_od = GetNullOrData.GetDateTime(rdr, "dat_od");
					row["BEGDA"] = datum_od == null ? obd.ToString("yyyyMMdd") : datum_od.Value.ToString("yyyyMMdd");
					var datum_do = GetNullOrData.GetDateTime(rdr, "dat_do");
					row["ENDDA"] = datum_do == null ? dat_od_mesic.ToString("yyyyMMdd") : datum_do.Value.ToString("yyyyMMdd");
					row["HOURS"] = ((decimal)GetNullOrData.GetDecimal(rdr, "hodiny")).ToString("000.00", System.Globalization.CultureInfo.InvariantCulture);
					// Price is always exported as an empty string.
					row["PRICE"] = "";
					lTable.Rows.Add(row);
				}
			    rdr.Close();
			}

			return lTable;
		}
		
		/// <summary>
		/// SPI - Rozkont
		/// </summary>
	    [DataObjectMethod(DataObjectMethodType.Select)]
	    public static DataTable SPIGetRozkont(DateTime obd)
	    {
		    var dat_od_mesic = AlriDor.Extensions.DateTimeExtensions.PosledniDen(obd);

		    var lTable = new DataTable();
		    lTable.Columns.Add("SEND_CCTR", typeof(String));
		    lTable.Columns.Add("ACTTYPE", typeof(String));
		    lTable.Columns.Add("ACTVTY_QTY", typeof(decimal));
		    lTable.Columns.Add("ACTVITYUN", typeof(String));
		    lTable.Columns.Add("PERSON_NO", typeof(String));
		    lTable.Columns.Add("REC_WBS_EL", typeof(String));
		    lTable.Columns.Add("SGTXT", typeof(String));

            var sb_where = "";
		    var sb_sel = "";

		        // Centres are limited to the distinct projekt values in vyr_zakazky.
		        sb_where = "select  distinct projekt from vyr_zakazky ";

		        // Sums hours per employee and centre for codes 100–169 and 630, 631, 634 and 635,
		        // for relations of category 1, 4 or 5. A period before the current one joins the
		        // pom_zal record of that same period; the current or a later period joins
		        // prac_pom.
		        sb_sel = "select A.os_cislo, A.prac_str,sum(A.hodiny) " +
						 " from dch_sumace A, " +
						 (obd < Globals.AktObdobi ? "pom_zal" : "prac_pom") +
						 " P where A.prac_str in " +
						 " (" + sb_where + ") and A.datum=" + SqlPrikaz.ValueToString(obd) + " and (A.kod between 100 and 169 or A.kod in( 630, 631, 634, 635)) " +
						 " and P.os_cislo=A.os_cislo " +
						 " and P.cislo_pom=A.cislo_pom " +
						 " and P.prac_kateg in(1,4,5) ";

		        if (obd< Globals.AktObdobi)
			        sb_sel += " and P.datum=A.datum";

		    sb_sel += " group by A.os_cislo, A.prac_str";
		    using (var rdr = SqlPrikaz.ExecuteReader(sb_sel))
		    {
			    while (rdr.Read())
			    {
				    var row = lTable.NewRow();
				    // Only person, quantity, unit HOD and the receiving element (filled with the
				    // centre) are set; sending centre, activity type and text stay empty.
				    row["PERSON_NO"] = ((decimal)GetNullOrData.GetDecimal(rdr, 0)).ToString("00000000");
				    row["ACTVTY_QTY"] = GetNullOrData.GetDecimal(rdr, 2);
				    row["ACTVITYUN"] = "HOD";
				    row["REC_WBS_EL"] = GetNullOrData.GetDbString(rdr, 1);
				    lTable.Rows.Add(row);
			    }

			    rdr.Close();
		    }

		    return lTable;
	    }

	    /// konverze kodu, ktere se maji exportovat, z PE na verzi SAP
	    private static int _konvertujKod(int kod)
	    {
		    // Looks up kod_uzi for the code in ciselnik; a result of 0, which is also the default
		    // passed in, keeps the original code.
		    var lK = SqlPrikaz.ExecuteScalarInt32("select kod_uzi from ciselnik where kod=" + SqlPrikaz.ValueToString(kod), 0);
		    if (lK != 0)
			    return lK;
		    return kod;
	    }

		/// <summary>
		/// SPI - Group M
		/// </summary>
	    public static DataTable ExportGroupM(DateTime obd)
	    {
		    var dat_od_mesic = AlriDor.Extensions.DateTimeExtensions.PosledniDen(obd);

		    var lTable = new DataTable();
		    lTable.Columns.Add("pomer", typeof(String));
		    lTable.Columns.Add("os_cislo", typeof(decimal));
		    lTable.Columns.Add("cislo_pom", typeof(Int16));
		    lTable.Columns.Add("datum_od", typeof(DateTime));
		    lTable.Columns.Add("datum_do", typeof(DateTime));
		    lTable.Columns.Add("dny", typeof(decimal));
		    lTable.Columns.Add("hodiny", typeof(decimal));
		    lTable.Columns.Add("dny_pracovni", typeof(decimal));
		    lTable.Columns.Add("hodiny_pracovni", typeof(decimal));
		    lTable.Columns.Add("mzdova_slozka", typeof(String));

		    // Selects only code 521 rows, with the employee's surname from pracovnici and the
		    // code's meaning from ciselnik.
		    var lSQLText =
			    "select B.prijmeni, A.os_cislo, A.cislo_pom, A.dat_od, A.dat_do, A.dny, A.hodiny, C.vyznam " +
			    " from dch_sumace A, pracovnici B, ciselnik C" +
			    " where A.datum=" + SqlPrikaz.ValueToString(obd) +
			    " and A.kod=521 " +
			    " and A.kod=C.kod " +
			    " and A.os_cislo=B.os_cislo " +
				" order by A.os_cislo";

		    using (var rdr = SqlPrikaz.ExecuteReader(lSQLText))
		    {
			    while (rdr.Read())
			    {
				    // Each row is added first and filled afterwards. The surname goes into pomer,
				    // and the summary days and hours go into the working-day columns; dny and
				    // hodiny are not set.
				    var row = lTable.Rows.Add();
				    row["pomer"] = GetNullOrData.GetDbString(rdr, 0);
				    row["os_cislo"] = GetNullOrData.GetDbDecimal(rdr, 1);
				    row["cislo_pom"] = GetNullOrData.GetDbInt16(rdr, 2);
				    row["datum_od"] = GetNullOrData.GetDbDateTime(rdr, 3);
				    row["datum_do"] = GetNullOrData.GetDbDateTime(rdr, 4);
				    row["dny_pracovni"] = GetNullOrData.GetDbDecimal(rdr, 5);
				    row["hodiny_pracovni"] = GetNullOrData.GetDbDecimal(rdr, 6);
				    row["mzdova_slozka"] = GetNullOrData.GetDbString(rdr, 7);
			    }
		    }

		    return lTable;
	    }
};
}
