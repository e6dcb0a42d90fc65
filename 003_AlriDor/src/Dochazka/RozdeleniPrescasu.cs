/*
 * Builds per-day tables of overtime and of work on holidays for one employment in a period. It
 * splits a requested paid amount across those days, writes the split back to the overtime store,
 * and keeps one free-text note per period in info_blob. GetPrescasyPodnech and GetPraceSvPodnech
 * are the base builders: they read attendance sums, calendars and already stored payouts, and
 * return date-sorted tables shaped by _createTable. The BezProplacenych variants subtract the paid
 * part and drop fully paid days. The Srozdelenim variants fill proplatit from the earliest day on
 * through _zapisRozdPrescasDoRadku, and the Uloz methods store that result after deleting the
 * period's previous records. Rows flagged propl_na_pevno keep their computed payout and are never
 * redistributed; hodiny and proplatit hold minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.ComponentModel;

using AlriDor;
using AlriDor.Funkce;
using AlriDor.Extensions;

using AlriDor.Data;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Static data-object methods, so the class carries no state of its own; every call rebuilds
    /// its tables from the database.
    /// </summary>
    [DataObject]
    public class RozdeleniPrescasu
    {
        /// <summary>
        /// Value of the pouziti column that marks overtime notes in info_blob; the save, read and
        /// delete methods all filter on it, so they only see each other's rows while it stays the
        /// same in all three.
        /// </summary>
        const short info_blob_pouziti = 85;

        /// <summary>
        /// Same table as the overload below, for callers that do not need the compensatory-leave
        /// total; that out value is dropped.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static System.Data.DataTable GetPrescasyPodnech(PrescasyZdrojVolani zdroj, System.DateTime obd, decimal os_cislo, short cislo_pom)
        {
            var nahradni_volno_mimo_rozsah = 0;
            return GetPrescasyPodnech(zdroj, obd, os_cislo, cislo_pom, out nahradni_volno_mimo_rozsah);
        }

        /// <summary>
        /// Returns one row per date, workplace and holiday flag with nonzero overtime. proplatit is
        /// either the full amount, for old months under the fixed-payout mode, or the stored payout
        /// for that day. nahradni_volno returns the summed delka of sumace_kody rows whose kod
        /// IsKodNV accepts, over the same interval.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static System.Data.DataTable GetPrescasyPodnech(PrescasyZdrojVolani zdroj, System.DateTime obd, decimal os_cislo, short cislo_pom, out int nahradni_volno)
        {   
            var r_pracpom = new StrZam();
            var fce = new DochazkaFunkce();
            // Everything below reads employment and attendance parameters from r_pracpom, so it
            // must be filled first.
            fce.NaplnStrukturuStrZam(obd, os_cislo, cislo_pom, ref r_pracpom);

            var r_vyr_obd = new PrescasyVyrovavaciObdobi(ref r_pracpom, obd);

            var tabulka = _createTable();

            var DataSetSumace = new AlriDor.Data.TDataSet();

            // The default interval is the calendar month of obd. With a compensation period, a
            // Uzaverka call uses INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI and any other source
            // uses INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO.
            var interval_start = obd;
            var interval_konec = obd.PosledniDen();
            if (r_vyr_obd.Jednotka != VYROVNAVACI_OBDOBI_TYP.ZadneVyrovnavaci)
            {
                if (zdroj == PrescasyZdrojVolani.Uzaverka)
                {
                    interval_start = r_vyr_obd.Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI.Start;
                    interval_konec = r_vyr_obd.Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI.End;
                }
                else
                {
                    interval_start = r_vyr_obd.Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO.Start;
                    interval_konec = r_vyr_obd.Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO.End;
                }
            }

            // GetSumaci fills DataSetSumace; sumace_kody is read from it here, and the same data
            // set is later passed by ref to SumaceBezMimoevidence and ZjistiPrescasy.
            DataTable sumace = Dochazka.GetSumaci(interval_start, interval_konec, ref r_pracpom, true, ref DataSetSumace, false, false);
            var sumace_kody = DataSetSumace.Tables["sumace_kody"];

            var s_param_doch = new ParametryDochazky();
            nahradni_volno = 0;
            // The leave total is counted before SumaceBezMimoevidence runs, so it uses the sums as
            // GetSumaci returned them; rows with a null delka add nothing.
            for (Int32 i = 0; i < sumace_kody.Rows.Count; i++)
            {
                var kod = Convert.ToInt32(sumace_kody.Rows[i]["kod"]);
                if (s_param_doch.IsKodNV(kod) && sumace_kody.Rows[i]["delka"] != DBNull.Value)
                {
                    nahradni_volno += Convert.ToInt32(sumace_kody.Rows[i]["delka"]);
                }
            }

            var dny_mimo = new Dny_Mimo();

            // The absence table fetched here is handed first to SumaceBezMimoevidence and then to
            // OdectiFondVMimoevidenci, both by ref, so those two calls see the same table.
            var absence = dny_mimo.GetTable(os_cislo, cislo_pom, interval_start, interval_konec);
            dny_mimo.SumaceBezMimoevidence(os_cislo, cislo_pom, interval_start, interval_konec, ref sumace, ref DataSetSumace, ref absence);
            
            var parametry_prenosu_zamestnance = new StrParDochazkyPrenos();
            ParametryDochazky.GetParametryPrenosuZam(interval_start, ref r_pracpom, ref parametry_prenosu_zamestnance);

            // Calendar for the interval built from the employment's calendar type, shift and
            // working-time values; the result of OdectiFondVMimoevidenci replaces it before it
            // goes on to ZjistiPrescasy.
            var svatky_fce = new PracdnySvatky(interval_start, interval_konec, interval_start, r_pracpom.PracPom.Typ_kal, r_pracpom.PracPom.Smena, r_pracpom.PracPom.Zak_uvazek, r_pracpom.PracPom.Hod_uvazek);
            var tab_svatky = svatky_fce.Get();

            tab_svatky = dny_mimo.OdectiFondVMimoevidenci(r_pracpom.PracPom.Typ_kal, r_pracpom.PracPom.Smena, r_pracpom.PracPom.Zak_uvazek, r_pracpom.PracPom.Hod_uvazek, ref tab_svatky, ref absence);

            // The prescas table grouped below is read from DataSetSumace after this call, so it
            // must run before the grouping.
            PrenosDochazky.ZjistiPrescasy(zdroj, ref r_pracpom, ref tab_svatky, ref DataSetSumace, interval_start, interval_konec);

            // Stored payouts, looked up below by datum and prac_str for every day that is not paid
            // at a fixed rate.
            var prescasy = Prescasy.GetPrescasy(interval_start, r_pracpom.Os_cislo, r_pracpom.PracPom.Cislo_pom);
            // First month still open under the fixed-payout mode. Example: obd 1 June with
            // PrescasyDelka 3 gives AddMonths(-2), which is 1 April, so days before 1 April are
            // paid in full.
            var mesicni_datum_od =  obd.AddMonths(-(r_pracpom.ParametryDochazky.PrescasyDelka) + 1);

            // Several prescas rows can share a date, workplace and holiday flag; they merge into
            // one row with summed delka, so 60 and 30 on the same day and workplace become 90. The
            // rows come out ordered by date.
            var prescasy_presctene = DataSetSumace.Tables["prescas"]
                .AsEnumerable()
                .GroupBy(aa => new { datum = aa.Field<DateTime>("datum"), prac_str = aa.Field<string>("prac_str"), svatek = aa.Field<bool>("svatek") })
                .Select(aa => new
                {
                    aa.Key.datum,
                    aa.Key.prac_str,
                    aa.Key.svatek,
                    delka = aa.Sum(cc => cc.Field<long>("delka")),
                    castka = aa.Sum(cc => cc.Field<long?>("castka"))
                })
                .OrderBy(aa => aa.datum)
                ;

            foreach (var dr in prescasy_presctene)
            {
                // A day whose summed overtime is zero produces no row; negative sums still do.
                if (dr.delka != 0)
                {
                    var date = dr.datum;
                    var hodiny = dr.delka;
                    var prac_str = dr.prac_str;
                    var svatek = dr.svatek;

                    var proplatit = 0L;
                    var propl_na_pevno = false;
                    // Only in the PrevadetZakladVAktMesVyberemAPoStanMesicichPropl mode are days
                    // older than mesicni_datum_od paid in full and flagged. For those days the
                    // stored payout lookup is skipped.
                    if (r_pracpom.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl && date < mesicni_datum_od)
                    {
                        proplatit = hodiny;
                        propl_na_pevno = true;
                    }

                    if (proplatit == 0) // pokud je proplacen paušálem, nepřetiskuj
                    {
                        // Only the first stored row for the date and workplace counts; with none,
                        // proplatit stays 0. The cast to long drops any fraction of a minute.
                        var dr2 = prescasy.Select("datum=#" + date.ToString("s") + "# and prac_str='" + prac_str + "'");
                        var  proplaceno = 0.0m;
                        if (dr2.Length > 0)
                            proplaceno = Convert.ToDecimal(dr2[0]["delka"]); 
                        proplatit = (long)proplaceno;
                    }

                    // propl_na_pevno is typed long in _createTable; readers go through
                    // Convert.ToBoolean, so any nonzero stored value counts as fixed.
                    var trow = tabulka.Rows.Add();
                    trow["svatek"] = svatek;
                    trow["naz_dne"] = date.NazevDneZkracenyCs();
                    trow["datum"] = date;
                    trow["hodiny"] = hodiny;
                    trow["proplatit"] = proplatit;
                    trow["prac_str"] = prac_str;
                    trow["propl_na_pevno"] = propl_na_pevno;
                }
            }

            // The returned copy is ordered by date; the distribution in GetPrescasySrozdelenim
            // relies on this order to fill the earliest days first.
            tabulka.DefaultView.Sort = "datum ASC";
            return tabulka.DefaultView.ToTable();
        }

        /// <summary>
        /// Leaves only unpaid overtime per day: hodiny becomes hodiny minus proplatit, days left at
        /// zero are dropped, and proplatit is removed. Example: 120 minus 90 gives 30, while 120
        /// minus 120 removes the row. datum is moved to the first day of its month before the call.
        /// </summary>
        public static System.Data.DataTable GetPrescasyPodnechBezProplacenych(PrescasyZdrojVolani zdroj, DateTime datum, decimal os_cislo, short cislo_pom, out int nv)
        {
            var tab_od_data_obd = datum.PrvniDen();

            nv = 0;

            var dt = GetPrescasyPodnech(zdroj, tab_od_data_obd, os_cislo, cislo_pom, out nv);
            for (Int32 i = 0; i < dt.Rows.Count; i++)
            {
                var dat = Convert.ToDateTime(dt.Rows[i]["datum"]);
                long hodiny = 0;
                long proplatit = 0;

                if (dt.Rows[i]["hodiny"] != DBNull.Value)
                    hodiny = Convert.ToInt32(dt.Rows[i]["hodiny"]);
                if (dt.Rows[i]["proplatit"] != DBNull.Value)
                    proplatit = Convert.ToInt32(dt.Rows[i]["proplatit"]);

                var zbyva = hodiny - proplatit;

                dt.Rows[i]["hodiny"] = zbyva;
                if (zbyva == 0)
                {
                    // The i-- assumes the deleted row leaves Rows, as an added row does, so the
                    // next row shifts into index i and is not skipped.
                    dt.Rows[i].Delete();
                    i--;
                    continue;
                }
            }

            dt.Columns.Remove("proplatit");

            return dt;
        }

        /// <summary>
        /// Keeps only rows on a day whose shift length is zero or which is a holiday, using the
        /// shift calendar of obd's month; ordinary working days are removed.
        /// </summary>
        public static System.Data.DataTable GetPrescasyVeVolnychDnechPodnechBezProplacenych(PrescasyZdrojVolani zdroj, DateTime obd, decimal os_cislo, short cislo_pom, out int nv)
        {
            nv = 0;
            var data_tab = GetPrescasyPodnechBezProplacenych(zdroj, obd, os_cislo, cislo_pom, out nv);

			var svatky = AlriDor.Funkce.PracdnySvatky.Get(os_cislo, cislo_pom, obd.PrvniDen(), obd.PosledniDen());
			for (int i = 0; i < data_tab.Rows.Count; i++)
			{
				var datum = Convert.ToDateTime(data_tab.Rows[i]["datum"]);
				// Each remaining row is looked up in that month calendar by its date; the row goes
				// only when the day has a shift and is not a holiday.
				var bu_den = AlriDor.Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref svatky, datum);
				if (bu_den.Delka != 0 && !bu_den.Svatek)
				{
					data_tab.Rows[i].Delete();
					i--;
					continue;
				}
			}

            return data_tab;
        }
       
        /// <summary>
        /// Same subtraction as GetPrescasyPodnechBezProplacenych, applied to the holiday-work table
        /// from GetPraceSvPodnech: zero remainders are dropped and proplatit is removed.
        /// </summary>
        public static System.Data.DataTable GetPraceSvPodnechBezProplacenych(DateTime obd, decimal os_cislo, short cislo_pom)
        {
            var dt = GetPraceSvPodnech(obd, os_cislo, cislo_pom);
            for (Int32 i = 0; i < dt.Rows.Count; i++)
            {
                long hodiny = 0;
                long proplatit = 0;

                if (dt.Rows[i]["hodiny"] != DBNull.Value)
                    hodiny = Convert.ToInt32(dt.Rows[i]["hodiny"]);
                if (dt.Rows[i]["proplatit"] != DBNull.Value)
                    proplatit = Convert.ToInt32(dt.Rows[i]["proplatit"]);

                var zbyva = hodiny - proplatit;

                dt.Rows[i]["hodiny"] = zbyva;
                if (zbyva == 0)
                {
                    dt.Rows[i].Delete();
                    i--;
                    continue;
                }
            }

            dt.Columns.Remove("proplatit");

            return dt;
        }

        /// <summary>
        /// Spreads requested paid amounts over the per-day table: hod and min over non-holiday
        /// rows, and hod_svatek and min_svatek over holiday rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static System.Data.DataTable GetPrescasySrozdelenim(PrescasyZdrojVolani zdroj, DateTime obd, decimal os_cislo, short cislo_pom, short? hod, short? min, short? hod_svatek, short? min_svatek)
        {
            var nv = 0;
            var fce = new DochazkaFunkce();
			System.Data.DataTable dt = GetPrescasyPodnech(zdroj, obd, os_cislo, cislo_pom, out nv);
            // For the Rozdeleni source, a negative total returns the table as built, with stored
            // payouts still in proplatit rather than reset to zero.
            if (dt.AsEnumerable().Sum(aa => aa.Field<long>("hodiny")) < 0 && zdroj == PrescasyZdrojVolani.Rozdeleni)
                return dt;

            // Payouts of rows that are not fixed are cleared, so proplatit ends up holding only
            // the requested amounts; fixed rows keep their full payout.
            for (Int32 i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["propl_na_pevno"] == DBNull.Value || Convert.ToBoolean(dt.Rows[i]["propl_na_pevno"]) == false)
                    dt.Rows[i]["proplatit"] = 0;
            }

            // Null or negative parts count as zero, so the total is never negative. Example: hod 2
            // and min 30 give 150 minutes.
            var minuty = min > 0 ? min : 0;
            var hodiny = hod > 0 ? hod : 0;
            var prescasyCelkemMin = (int)hodiny * 60 + (int)minuty;

            var minutySvatek = min_svatek > 0 ? min_svatek : 0;
            var hodinySvatek = hod_svatek > 0 ? hod_svatek : 0;
            var prescasyCelkemMinSvatek = (int)hodinySvatek * 60 + (int)minutySvatek;

            if (prescasyCelkemMin >= 0)
            {
                DataRow[] drs;
                // Select without a sort returns rows in table order, which is by date here, so the
                // earliest days are filled first; the DefaultView.Sort set next does not change
                // drs.
                drs = dt.Select("svatek=false");
                dt.DefaultView.Sort = "datum";
                _zapisRozdPrescasDoRadku(ref drs, prescasyCelkemMin);
            }

            if (prescasyCelkemMinSvatek >= 0)
            {
                DataRow[] drs;
                drs = dt.Select("svatek=true");
                dt.DefaultView.Sort = "datum";
                _zapisRozdPrescasDoRadku(ref drs, prescasyCelkemMinSvatek);
            }

            return dt;
        }

        /// <summary>
        /// Fills proplatit greedily in array order and skips fixed rows. Example: 150 over rows of
        /// 90, 120 and 40 gives 90, then 60, then the loop stops and the third row keeps its
        /// earlier value. Any amount left after the last row is dropped. A row with negative hodiny
        /// receives that negative value, and the remaining amount grows by as much.
        /// </summary>
        private static void _zapisRozdPrescasDoRadku(ref DataRow[] rows, long proplatit)
        {
            long uplatnitNyni = 0;
            for (Int32 i = 0; i < rows.Length; i++)
            {
                var row1 = rows[i];

                if (row1["propl_na_pevno"] != DBNull.Value && Convert.ToBoolean(row1["propl_na_pevno"]) == true)
                    continue;

                var hodiny = (long)row1["hodiny"];
                // When the amount is smaller than the row, the row takes all of it and the amount
                // reaches zero; an amount of 0 sets the first non-fixed row with positive hours to
                // 0 and then stops.
                if (proplatit < hodiny)
                {
                    uplatnitNyni = proplatit;
                    proplatit = 0;
                }
                else
                {
                    uplatnitNyni = hodiny;
                    proplatit -= hodiny;
                }

                row1["proplatit"] = uplatnitNyni;

                if (proplatit == 0)
                    break;
            }
        }

        /// <summary>
        /// Distributes only when hod_svatek or min_svatek is given; otherwise the table keeps the
        /// stored payouts from GetPraceSvPodnech.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static System.Data.DataTable GetPraceSvSrozdelenim(DateTime obd, decimal os_cislo, short cislo_pom, short? hod_svatek = null, short? min_svatek = null)
        {
            var tabSrozdelenim = GetPraceSvPodnech(obd, os_cislo, cislo_pom);

            if (hod_svatek.HasValue || min_svatek.HasValue)
            {
                var minutySvatek = min_svatek > 0 ? min_svatek : 0;
                var hodinySvatek = hod_svatek > 0 ? hod_svatek : 0;
                var prescasyCelkemMin = (int)hodinySvatek * 60 + (int)minutySvatek;

                if (prescasyCelkemMin >= 0)
                {
                    for (Int32 i = 0; i < tabSrozdelenim.Rows.Count; i++)
                    {
                        if (tabSrozdelenim.Rows[i]["propl_na_pevno"] == DBNull.Value || Convert.ToBoolean(tabSrozdelenim.Rows[i]["propl_na_pevno"]) == false)
                            tabSrozdelenim.Rows[i]["proplatit"] = 0;
                    }

                    DataRow[] drs;
                    // The filter "0=0" matches every row, so all holiday-work rows share one
                    // amount.
                    drs = tabSrozdelenim.Select("0=0");
                    tabSrozdelenim.DefaultView.Sort = "datum";
                    _zapisRozdPrescasDoRadku(ref drs, prescasyCelkemMin);
                }
            }

            return tabSrozdelenim;
        }

        /// <summary>
        /// Builds per-day holiday work for the month of obd. It takes RetrieveOdprSv rows and the
        /// worked time on holidays, subtracts compensatory leave for holidays, and sets proplatit
        /// either at the fixed rate or from stored holiday payouts.
        /// </summary>
        public static System.Data.DataTable GetPraceSvPodnech(DateTime obd, decimal os_cislo, short cislo_pom)
        {
            var tabulka = _createTable(); 
            
            var DataSetSumace = new AlriDor.Data.TDataSet();


			var r_pracpom = new StrZam();
			var fce = new DochazkaFunkce();
			fce.NaplnStrukturuStrZam(obd, os_cislo, cislo_pom, ref r_pracpom);

			// Stored holiday payouts, matched per row at the end by date and workplace.
			var dt_propl = Prescasy.GetProplSvatek(obd, r_pracpom.Os_cislo, r_pracpom.PracPom.Cislo_pom);

            // GetSumaci over the month fills DataSetSumace, whose odprac and nvs tables are read
            // below.
            var sumace = Dochazka.GetSumaci(obd, obd.PosledniDen(), ref r_pracpom, true, ref DataSetSumace, false, false);
			var tab_svatky = AlriDor.Funkce.PracdnySvatky.Get(r_pracpom.Os_cislo, r_pracpom.PracPom.Cislo_pom, obd, obd.PosledniDen());

			var dtSumace = DataSetSumace.Tables["odprac"];

            // Each RetrieveOdprSv record becomes its own row with minuty_celk in hodiny; this loop
            // does not merge duplicates.
            var dt_odprsv = Prtl_prescasy.RetrieveOdprSv(r_pracpom.Os_cislo, r_pracpom.PracPom.Cislo_pom, obd);
            for (Int32 i = 0; i < dt_odprsv.Rows.Count; i++)
            {
                var dr = dt_odprsv.Rows[i];

                var prac_str = Convert.ToString(dr["prac_str"]);
                var minuty = Convert.ToInt32(dr["minuty_celk"]);
                var datum = Convert.ToDateTime(dr["datum"]);

                var tabrow = tabulka.Rows.Add();
                tabrow["naz_dne"] = datum.NazevDneZkracenyCs();
                tabrow["datum"] = datum;
                tabrow["hodiny"] = minuty;
                tabrow["proplatit"] = 0;
                tabrow["prac_str"] = prac_str;
            }

            // For each day that PlanovaciKalendar marks as a holiday, weekend holidays included,
            // worked time from odprac is added to the row with the same date and trimmed
            // workplace, or a new row is made. Example: 60 from RetrieveOdprSv plus 120 worked
            // gives 180.
            var pc = new PlanovaciKalendar(obd);
            for (var ii = obd.PrvniDen().Date; ii <= obd.PosledniDen().Date; ii = ii.AddDays(1))
            {
				if (pc.JeSvatekVcetneVikendoveho(ii))
				{
                    var absence = dtSumace.Select("datum=#" + ii.ToString("s") + "#");
                    foreach (var dr in absence)
                    {
                        var delka = 0;
                        if (dr["delka"] != DBNull.Value)
                            delka = Convert.ToInt32(dr["delka"]);

                        if (delka != 0)
                        {
                            var prac_str = dr["prac_str"].ToString();
                            // A null or DBNull workplace becomes an empty string, so it matches
                            // rows stored with an empty prac_str.
                            if (string.IsNullOrEmpty(prac_str))
                                prac_str = string.Empty;
                            else
                                prac_str = prac_str.Trim();

                            var row2 = tabulka.Select("datum=#" + ii.ToString("s") + "# and prac_str='" + prac_str + "'");
                            if (row2.Length == 0)
                            {
                                var tabrow = tabulka.Rows.Add();
                                tabrow["naz_dne"] = ii.NazevDneZkracenyCs();
                                tabrow["datum"] = ii;
                                tabrow["hodiny"] = delka;
                                tabrow["proplatit"] = 0;
                                tabrow["prac_str"] = prac_str;
                            }
                            else
                            {
                                var hodiny = Convert.ToInt32(row2[0]["hodiny"]);
                                row2[0]["hodiny"] = delka + hodiny;
                            }
                        }
                    }
                }
            }

            //Získání absencí
            var dtNV = GetNahrvSvatek(DataSetSumace.Tables["nvs"]);
            //Hodiny NV se budou odečítat
            var removeKick = new List<int>();
            // Each leave amount is taken off rows in table order, starting with the first row that
            // has hours, with no match on date or workplace. Example: 100 against rows of 60 and
            // 90 leaves 0, marked for removal, and 50.
            for (Int32 i = 0; i < dtNV.Rows.Count; i++)
            {
                var zbyva = Convert.ToInt32(dtNV.Rows[i]["delka"]); ;
                for (Int32 ii = 0; ii < tabulka.Rows.Count; ii++)
                {
                    var delka = Convert.ToInt32(tabulka.Rows[ii]["hodiny"]);
                    // Zero rows are skipped, so a row already emptied is not listed twice; rows
                    // that started at zero are never removed.
                    if (delka == 0)
                        continue;

                    if (delka <= zbyva)
                    {
                        tabulka.Rows[ii]["hodiny"] = 0;
                        zbyva = zbyva - delka;
                        removeKick.Add(ii);
                    }
                    else
                    {
                        tabulka.Rows[ii]["hodiny"] = delka - zbyva;
                        zbyva = 0;
                    }

                    if (zbyva == 0)
                        break;
                }
            }

            // Removal runs from the highest index down, so the earlier stored indices still point
            // at the right rows.
            for (Int32 i = removeKick.Count - 1; i > -1; i--)
            {
                tabulka.Rows.RemoveAt(removeKick[i]);
            }

            // Same fixed-payout mode and cutoff month as in GetPrescasyPodnech: older days are
            // paid in full and flagged.
            if (r_pracpom.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
            {
                var mesicni_datum_od = obd.AddMonths(- (r_pracpom.ParametryDochazky.PrescasyDelka) + 1);
                for (Int32 i = 0; i < tabulka.Rows.Count; i++)
                {
                    var tab_row = tabulka.Rows[i];
                    var delka = Convert.ToInt32(tab_row["hodiny"]);
                    var datum = Convert.ToDateTime(tab_row["datum"]);
                    if (datum < mesicni_datum_od)
                    {
                        tab_row["proplatit"] = delka;
                        tab_row["propl_na_pevno"] = true;
                    }
                }
            }

            // Rows that are not fixed take the stored payout for the same date and workplace, or 0
            // when there is none.
            for (Int32 i = 0; i < tabulka.Rows.Count; i++)
            {
                var tab_row = tabulka.Rows[i];
             
                if (tab_row["propl_na_pevno"] == DBNull.Value || Convert.ToBoolean(tab_row["propl_na_pevno"]) == false)
                {
                    var prac_str = tab_row["prac_str"].ToString();
                    var datum = Convert.ToDateTime(tab_row["datum"]);
                    var r2 = dt_propl.Select("datum=#" + datum.ToString("s") + "# and prac_str='" + prac_str + "'");
                    var propl = 0;
                    if (r2.Length > 0)
                        propl = Convert.ToInt32(r2[0]["delka"]);
                    tab_row["proplatit"] = propl;
                }
            }

            tabulka.DefaultView.Sort = "datum ASC";
            return tabulka.DefaultView.ToTable();
        }

        /// <summary>
        /// Same table for the employment in Globals.OsCisloPomer, with person columns and
        /// time-of-day columns added for display; dny and cas columns other than cas and cas_propl
        /// are left empty.
        /// </summary>
        public static System.Data.DataTable GetPraceSvPodnech(DateTime obdobi)
        {
            var dt = GetPraceSvPodnech(obdobi, Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom);

            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("cas", typeof(DateTime));
            dt.Columns.Add("znamenko", typeof(string));
            dt.Columns.Add("dny", typeof(int));
            dt.Columns.Add("cas_propl", typeof(DateTime));

            for (Int32 i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i]["os_cislo"] = Globals.OsCisloPomer.OsCislo;
                dt.Rows[i]["cislo_pom"] = Globals.OsCisloPomer.CisloPom;
                dt.Rows[i]["jmeno"] = AlriDor.Funkce.Pracovnik.PrijmeniJmeno(Globals.OsCisloPomer.OsCislo);
                dt.Rows[i]["znamenko"] = "";

                // Minutes are shown as a time of day on today's date, so 150 becomes 02:30; 1440
                // or more rolls into the next day.
                var cas = DateTime.Now.Date;
                cas = cas.AddMinutes(Convert.ToInt32(dt.Rows[i]["hodiny"]));
                dt.Rows[i]["cas"] = cas;

                if (dt.Rows[i]["proplatit"] != DBNull.Value)
                {
                    // cas_propl starts from the default DateTime, so only its time part carries
                    // the paid minutes.
                    var casPropl = new DateTime();
                    casPropl = casPropl.AddMinutes(Convert.ToInt32(dt.Rows[i]["proplatit"]));
                    dt.Rows[i]["cas_propl"] = casPropl;
                }
            }

            return dt;
        }

        /// <summary>
        /// Unpaid holiday work per day for transfer: doba is hodiny minus proplatit, rows with a
        /// zero difference are left out, and negative differences are kept.
        /// </summary>
        public static System.Data.DataTable GetPraceSvProPrevod(DateTime obd, decimal os_cislo, short cislo_pom)
        {
            var dt = new DataTable();
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("doba", typeof(int));
            dt.Columns.Add("prac_str", typeof(string));

            var dtPruhledny = GetPraceSvPodnech(obd, os_cislo, cislo_pom);

            for (Int32 i = 0; i < dtPruhledny.Rows.Count; i++)
            {
                if (dtPruhledny.Rows[i]["hodiny"] != DBNull.Value)
                {
                    var delka = Convert.ToInt64(dtPruhledny.Rows[i]["hodiny"]);
                    long propl = 0;
                    if (dtPruhledny.Rows[i]["proplatit"] != DBNull.Value)
                    {
                        propl = Convert.ToInt64(dtPruhledny.Rows[i]["proplatit"]);
                    }

                    var hodiny = delka - propl;
                    if (hodiny != 0)
                    {
                        var row = dt.Rows.Add();
                        row["datum"] = dtPruhledny.Rows[i]["datum"];
                        row["prac_str"] = dtPruhledny.Rows[i]["prac_str"];
                        row["doba"] = hodiny;
                    }
                }
            }


            return dt;
        }

        /// <summary>
        /// Sums delka of absence rows whose kod IsKodNVS accepts, per date and workplace; rows with
        /// a null or zero delka are skipped. The result is sorted by date.
        /// </summary>
        public static System.Data.DataTable GetNahrvSvatek(System.Data.DataTable absence)
        {
            var dt = new DataTable();
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("prac_str", typeof(string));
            dt.Columns.Add("delka", typeof(int));

            var s_param_doch = new ParametryDochazky();
            for (Int32 i = 0; i < absence.Rows.Count; i++)
            {
                var dr = absence.Rows[i];
                var kod = Convert.ToInt32(dr["kod"]);
                var prac_str = Convert.ToString(dr["prac_str"]);
                var datum = Convert.ToDateTime(dr["datum"]);

                if (dr["delka"] != DBNull.Value)
                {
                    var delka = Convert.ToInt32(dr["delka"]);
                    if (delka != 0 && s_param_doch.IsKodNVS(kod))
                    {
                        var row = dt.Select("datum=#" + datum.ToString("s") + "# and prac_str='" + prac_str + "'");
                        if (row.Length > 0)
                        {
                            row[0]["delka"] = Convert.ToInt32(row[0]["delka"]) + delka;
                        }
                        else
                        {
                            var nrow = dt.Rows.Add();
                            nrow["datum"] = datum;
                            nrow["prac_str"] = prac_str;
                            nrow["delka"] = delka;
                        }
                    }
                }
            }

            dt.DefaultView.Sort = "datum ASC";
            return dt.DefaultView.ToTable();
        }

        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UlozRozdelenePrescasy(DateTime obd, decimal os_cislo, short cislo_pom, short? hod, short? min, short? hod_svatek, short? min_svatek)
        {
            // The Rozdeleni source also decides the early return in GetPrescasySrozdelenim when
            // the period's total is negative.
            var tabSrozdelenim = GetPrescasySrozdelenim(PrescasyZdrojVolani.Rozdeleni, obd, os_cislo, cislo_pom, hod, min, hod_svatek, min_svatek);

            // All overtime records for the period are deleted before inserting. One StrPrescasy is
            // reused, and its fields are overwritten before each DbInsert.
            Prescasy.DbDeletePrescasy(os_cislo, cislo_pom, obd);
            var prescas = new StrPrescasy();
            prescas.Os_cislo = os_cislo;
            prescas.Cislo_pom = cislo_pom;

            var zapsano = false;
            for (Int32 i = 0; i < tabSrozdelenim.Rows.Count; i++)
            {
                var row = tabSrozdelenim.Rows[i];
                var proplatit = Convert.ToDecimal(row["proplatit"]);

                // Only zero is skipped, so negative payouts are stored too. Co is 2 for holiday
                // rows and 1 otherwise.
                if (proplatit == 0)
                    continue;

                prescas.Prac_str = row["prac_str"].ToString();
                prescas.Hodiny = proplatit;
                prescas.Datum_vzniku = Convert.ToDateTime(row["datum"]);
                // Obd_vzniku is the first day of the month the day falls in, while Dat_uplatneni
                // is the period being saved.
                prescas.Obd_vzniku = new DateTime(prescas.Datum_vzniku.Year, prescas.Datum_vzniku.Month, 1);
                prescas.Dat_uplatneni = obd;
                if (Convert.ToBoolean(row["svatek"]) == true)
                    prescas.Co = 2;
                else
                    prescas.Co = 1;
                prescas.Odkud = 2;

                Prescasy.DbInsert(ref prescas);

                zapsano = true;
            }

            // When no row had a payout, a single zero-hour record for obd is still written, with
            // the workplace the employment has at obd.
            if (zapsano == false)
            {
                prescas.Prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(os_cislo, cislo_pom, obd);
                prescas.Hodiny = 0;
                prescas.Datum_vzniku = obd;
                prescas.Obd_vzniku = obd;
                prescas.Dat_uplatneni = obd;
                prescas.Co = 1;
                prescas.Odkud = 2;

                Prescasy.DbInsert(ref prescas);
            }
        }

        /// <summary>
        /// Replaces the note: the old one is always deleted, and a null or empty text leaves the
        /// period with no note.
        /// </summary>
        public static void UlozitPoznamkuKPrescasu(decimal os_cislo, short cislo_pom, DateTime obdobi, String text)
        {
            SmazatPoznamkuKPrescasu(os_cislo, cislo_pom, obdobi);

            if (!String.IsNullOrEmpty(text))
            {
                Int32? z_d_systemu = null;
                SqlPrikaz.SaveTextToInfoBlob(ref z_d_systemu, os_cislo, cislo_pom, info_blob_pouziti, obdobi, obdobi, text, false, null, null, "", true);
            }
        }

        /// <summary>
        /// Returns the note stored for this person, employment and datum_od equal to obdobi under
        /// info_blob_pouziti.
        /// </summary>
        public static String NactiPoznamku(decimal os_cislo, short? cislo_pom, DateTime obdobi)
        {
            var strSQL = @"select informace from info_blob where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum_od=@datum and pouziti=@pouziti";

            var parametry = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
                new VelmeZo("datum", System.Data.DbType.Date, obdobi),
                new VelmeZo("pouziti", System.Data.DbType.Int32, info_blob_pouziti),
            };

            return AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(strSQL, parametry);
        }

        /// <summary>
        /// Deletes every note row matching the person, employment, date and info_blob_pouziti.
        /// </summary>
        public static void SmazatPoznamkuKPrescasu(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            var strSQLDelete = @"delete from info_blob where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum_od=@datum and pouziti=@pouziti";

            var parametry = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", System.Data.DbType.Int16, cislo_pom),
                new VelmeZo("datum", System.Data.DbType.DateTime, obdobi),
                new VelmeZo("pouziti", System.Data.DbType.Int32, info_blob_pouziti)
            };

            SqlPrikaz.ExecuteNonQuery(strSQLDelete, true, parametry);
        }

        /// <summary>
        /// Replaces the period's holiday payouts with rows whose proplatit is positive, using Co 3
        /// and Odkud 1. Unlike UlozRozdelenePrescasy, nothing is written when no row qualifies.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UlozRozdelenePraceSv(DateTime obd, decimal os_cislo, short cislo_pom, short? hod_svatek, short? min_svatek)
        {
            var tabSrozdelenim = GetPraceSvSrozdelenim(obd, os_cislo, cislo_pom, hod_svatek, min_svatek);

            Prescasy.DbDeleteProplSvatek(os_cislo, cislo_pom, obd);
            var prescas = new StrPrescasy();
            prescas.Os_cislo = os_cislo;
            prescas.Cislo_pom = cislo_pom;

            for (Int32 i = 0; i < tabSrozdelenim.Rows.Count; i++)
            {
                var row = tabSrozdelenim.Rows[i];
                var proplatit = Convert.ToDecimal(row["proplatit"]);

                if (proplatit > 0)
                {
                    prescas.Prac_str = row["prac_str"].ToString();
                    prescas.Hodiny = proplatit;
                    prescas.Datum_vzniku = Convert.ToDateTime(row["datum"]);
                    prescas.Obd_vzniku = new DateTime(prescas.Datum_vzniku.Year, prescas.Datum_vzniku.Month, 1);
                    prescas.Dat_uplatneni = obd;
                    prescas.Co = 3;
                    prescas.Odkud = 1;

                    Prescasy.DbInsert(ref prescas);
                }
            }
        }

        /// <summary>
        /// Common row shape for both builders. hodiny and proplatit hold minutes, as the hod*60+min
        /// totals compared against them show; svatek is filled only by GetPrescasyPodnech.
        /// </summary>
        private static System.Data.DataTable _createTable()
        {
            var ret = new System.Data.DataTable()
            {
                Columns =
                {
                    { "svatek", typeof(bool) },
                    { "naz_dne", typeof(string) },
                    { "datum", typeof(DateTime) },
                    { "prac_str", typeof(string) },
                    { "hodiny", typeof(long) },
                    { "proplatit", typeof(long) },
                    { "propl_na_pevno", typeof(long) },
                }
            };
            return ret;
        }

    }
}
