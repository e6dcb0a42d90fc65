/*
 * Turns one employee's attendance for one month into summary records (StrDchSumace) and stores
 * them through Dch_Sumace.DbInsert and, when ZAPIS_DOCHAZKY is ZapisDchSumaceVyrobak, through
 * Vyrobak.Insert as well. ZpracujZamestnance drives the run: it deletes the month's earlier
 * records, checks ProvadetPrenos and loads the month's sums into a TDataSet. It then builds
 * overtime rows (ZjistiPrescasy), turns them into overtime records (_zpracPrescasy), and only then
 * builds worked time, which consumes those overtime records. Supplements, holiday work, absences,
 * rounding, standby and meal items follow. The dataset tables ("prescas", "prescasy_aktualni",
 * "odprac", "absence", "abs_odprac") are shared state that several methods change in place, so the
 * call order matters. Tables hold minutes and records hold hours.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;
using Itenso.TimePeriod;
using AlriDor.Extensions;
using Vyrobak = AlriDor.Dochazka.Vyrobak;

namespace AlriDor.Dochazka
{
    public class PrenosDochazky
    {
        /// <summary>
        /// Format of the cache key used by ProvadetPrenos; {0} takes the personal number and {1}
        /// the employment number, so each employment relationship gets its own cached flag.
        /// </summary>
        private const string _cache_dch_zprac = "dch_prenos_{0}_{1}";
        /// <summary>
        /// Creator name passed to Vyrobak.Insert and to Vyrobak.DeleteSlObdobi. Because the start
        /// of a run deletes only rows carrying this name, rows it did not insert stay in place.
        /// </summary>
        public const string _vytvoril = "Doch. systém";

        /// <summary>
        /// Reads the "rez_kateg" wage parameter in lower case and caches it under "irez" on first
        /// access. Later reads come from the cache, so a changed parameter is seen only once that
        /// cache entry is gone.
        /// </summary>
        public static string Irez
        {
            get
            {
                if (CacheInfo.GetItemFromCache("irez") == null)
                {
                    CacheInfo.AddItemToCache("irez", ZjistiParMzdy.Get("rez_kateg").ToLower());
                }
                return CacheInfo.GetItemFromCache("irez").ToString();
            }
        }

        /// <summary>
        /// Same lazy cache pattern for the "dopl_presc" parameter, lower-cased. _zpracOdpracDobu
        /// compares it with "d" to decide whether overtime records are merged into the worked-time
        /// records.
        /// </summary>
        public static string DoplPresc
        {
            get
            {
                if (CacheInfo.GetItemFromCache("dopl_presc") == null)
                {
                    CacheInfo.AddItemToCache("dopl_presc", Parametr_cti.Get("dopl_presc").ToLower());
                }
                return CacheInfo.GetItemFromCache("dopl_presc").ToString();
            }
        }

        #region Zpracování zaměstnance

        /// <summary>
        /// Writes supplement records from the "priplatky" table, one per row with positive minutes,
        /// each dated to the month's first day. A nonzero row kod is used as the wage code
        /// directly. Kod 0 makes the code come from the transfer parameters according to the row's
        /// typ and the employee's entitlement. Afterwards, in the "transfer and pay at end of
        /// period" holiday mode, a separate per-day holiday record is written for each day returned
        /// by Prescasy.GetProplSvatek.
        /// </summary>
        private static void _zpracPriplatky(ref ParametryDochazky pd, ref StrZam zam, ref TDataSet ds, DateTime prvni, DateTime posledni)
        {
            DataTable table = ds.Tables["priplatky"];

            for (int ic = 0; ic < table.Rows.Count; ic++)
            {
                DataRow row = table.Rows[ic];
                string prac_str = (string)row["prac_str"];
                long delka = (long)row["delka"];
                string typ = (string)row["typ"];
                int kod = Convert.ToInt32(row["kod"]);

                // Minutes become hours through float division, e.g. 90 minutes give 1.5 hours.
                // Rows with zero or negative minutes produce no record.
                decimal hodinyPrip = Convert.ToDecimal(delka / 60f);
                // Castka stays null when the column is DBNull, so the record carries no amount.
                decimal? castka = null;
                if (row["castka"] != DBNull.Value)
                {
                    castka = Convert.ToDecimal(row["castka"]);
                }

                if (hodinyPrip > 0)
                {
                    StrDchSumace zazn = new StrDchSumace();
                    zazn.Os_cislo = zam.Os_cislo;
                    zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                    zazn.Prac_str = prac_str;
                    zazn.Hodiny = hodinyPrip;
                    zazn.Datum = prvni;
                    zazn.Castka = castka;

                    // The typ strings are matched exactly. An unknown typ, or a typ the employee
                    // has no entitlement for, leaves Kod unset, and the check below then drops the
                    // record.
                    if (kod == 0)
                    {
                        if (typ == "odpoledni" && zam.ParametryDochazky.NarokNaOdpoledniPripl)
                        {
                            zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplOdpoledni(prvni, zam.IdPodniku);
                        }
                        else if (typ == "nocni" && zam.ParametryDochazky.NarokNaNocniPripl)
                        {
                            zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplNocni(prvni, zam.IdPodniku);
                        }
                        else if (typ == "svatek")
                        {
                            // In this loop the holiday supplement is coded only when the
                            // entitlement is exactly Ano. The other holiday modes are handled
                            // below and in _zpracPraceSv.
                            if (zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.Ano)
                            {
                                zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplSvatek;
                            }
                        }
                        else if (typ == "sobota" && zam.ParametryDochazky.NarokNaPriplZaSobotu)
                        {
                            zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplSobota(prvni, zam.IdPodniku);
                        }
                        else if (typ == "nedele" && zam.ParametryDochazky.NarokNaPriplZaNedeli)
                        {
                            zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplNedele(prvni, zam.IdPodniku);
                        }
                    }
                    else
                    {
                        zazn.Kod = kod;
                    }

                    // A record is stored only when its code is above 169. Codes up to 169, and a
                    // code left unset, are dropped without a write.
                    if (zazn.Kod > 0 && zazn.Kod > 169)
                    {
                        dbZapis(zazn);
                    }
                }
            }

            // zkontroluj nárok na příplatek za práci ve svátek
            if (zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetANaKonciVyrObdobiProplacet && zam.ParametryDochazky.ParametryPrenosu.KodPriplSvatek > 0)
            {
                // Per-day holiday records for the "transfer and pay at end of period" mode. Each
                // row with non-null delka becomes one record whose Dat_od and Dat_do are that
                // row's own day, while Datum stays the month's first day. The mode runs only when
                // a holiday supplement code is configured.
                List<StrDchSumace> s_svatky_ne_vikend = new List<StrDchSumace>(); 
                DataTable dtpraceSvatekNeVikend = Prescasy.GetProplSvatek(prvni, zam.Os_cislo, zam.PracPom.Cislo_pom);
                for (int ip = 0; ip < dtpraceSvatekNeVikend.Rows.Count; ip++)
                {
                    DataRow row = dtpraceSvatekNeVikend.Rows[ip];

                    if (row["delka"] != DBNull.Value)
                    {
                        string prac_str = row["prac_str"].ToString();
                        // The stored minutes are converted to int and then divided by 60 as a
                        // float, e.g. 100 minutes give about 1.6667 hours before the rounding
                        // below.
                        decimal hodiny = (decimal)(Convert.ToInt32(row["delka"]) / 60f);

                        StrDchSumace zazn = new StrDchSumace();
                        zazn.Os_cislo = zam.Os_cislo;
                        zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                        zazn.Prac_str = prac_str;
                        zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplSvatek;
                        zazn.Hodiny = hodiny;
                        zazn.Dat_od = Convert.ToDateTime(row["datum"]);
                        zazn.Dat_do = zazn.Dat_od;
                        zazn.Datum = prvni;
                        s_svatky_ne_vikend.Add(zazn);
                    }
                }
                // Hours are rounded to two decimals before writing, e.g. 1.6667 becomes 1.67. The
                // first loop of this method writes its hours without this rounding.
                for (int i = 0; i < s_svatky_ne_vikend.Count; i++)
                {
                    var zap = s_svatky_ne_vikend[i];
                    zap.Hodiny = Math.Round(zap.Hodiny.Value, 2);
                    dbZapis(zap);
                }
            }
        }

        /// <summary>
        /// Zpracuje práci o svátku, který připadne do měsíce
        /// </summary>
        /// <param name="obdobi">První den zpracovávaného měsíce</param>
        /// <param name="zam">Zaměstnanec </param>
        private static void _zpracPraceSv(DateTime obdobi, ref StrZam zam)
        {
            // FieldHodOPZ names the column of the split holiday-work table that holds the minutes
            // to transfer. In the "transfer and pay at end of period" mode the method runs only in
            // the last month of the balancing period and reads "hodiny". In the "pay after set
            // months" mode it runs every month and reads "proplatit". Every other entitlement mode
            // writes nothing here.
            string FieldHodOPZ = string.Empty;
            if (zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetANaKonciVyrObdobiProplacet || zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                if (zam.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.PrevadetANaKonciVyrObdobiProplacet)
                {
                    PrescasyVyrovavaciObdobi vo = new PrescasyVyrovavaciObdobi(ref zam, obdobi);
                    if (!vo.IsKonecVO(obdobi))
                    {
                        return;
                    }
                    FieldHodOPZ = "hodiny";
                }
                else
                {
                    FieldHodOPZ = "proplatit";
                }

                // Each row of RozdeleniPrescasu.GetPraceSvSrozdelenim with a non-null value in the
                // chosen column becomes one holiday supplement record for that row's day.
                DataTable dtpraceSv = RozdeleniPrescasu.GetPraceSvSrozdelenim(obdobi, zam.Os_cislo, zam.PracPom.Cislo_pom);
                for (int i = 0; i < dtpraceSv.Rows.Count; i++)
                {
                    if (dtpraceSv.Rows[i][FieldHodOPZ] != DBNull.Value)
                    {
                        StrDchSumace zazn = new StrDchSumace();
                        zazn.Os_cislo = zam.Os_cislo;
                        zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                        zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodPriplSvatek;
                        // A missing workplace falls back to the employment's own workplace, so
                        // each record carries a Prac_str.
                        if (dtpraceSv.Rows[i]["prac_str"] != DBNull.Value)
                        {
                            zazn.Prac_str = Convert.ToString(dtpraceSv.Rows[i]["prac_str"]);
                        }
                        else
                        {
                            zazn.Prac_str = zam.PracPom.Prac_str;
                        }
                        // Minutes are converted to hours. Only zero is skipped, so negative
                        // minutes are written as negative hours.
                        zazn.Hodiny = (decimal)(Convert.ToInt32(dtpraceSv.Rows[i][FieldHodOPZ]) / 60f);
                        if (zazn.Hodiny != 0)
                        {
                            zazn.Dat_od = Convert.ToDateTime(dtpraceSv.Rows[i]["datum"]);
                            zazn.Dat_do = Convert.ToDateTime(dtpraceSv.Rows[i]["datum"]);
                            zazn.Datum = obdobi;
                            dbZapis(zazn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the worked-time records into str_dch_sumace; it writes nothing itself, because
        /// the caller inserts the list later. Steps: leave early according to PrenasetOdpracDobu;
        /// take overtime minutes out of the "odprac" rows so they are not counted twice; top
        /// "odprac" up from earlier overtime when the current overtime total is negative; aggregate
        /// the rows into dt_print; emit one record per aggregate; finally merge lst_prescasy into
        /// the list. "odprac" in the dataset is changed in place.
        /// </summary>
        private static void _zpracOdpracDobu(ref StrZam zam, ref TDataSet ds, DateTime prvni, DateTime posledni, bool konecVyrObdobi, ref List<StrDchSumace> str_dch_sumace, List<StrDchSumace> lst_prescasy)
        {           
            // prescasyNV keeps the value -1. It is used only as the sign multiplier when an
            // overtime record with no matching workplace is appended with negative days.
            int prescasyNV = -1;
            // Set when the month's overtime is paid out. The final merge then adds the overtime
            // hours to the worked-time records instead of subtracting days.
            bool preskasyProplacet = false;
            // Holds the current overtime total in minutes when that total is negative; otherwise
            // it stays 0 and the top-up block is skipped.
            int prescasyToTable = 0;

            if (zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.ne)
            {
                return;
            }
            if (zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.jen_dohody)
            {
                // In the jen_dohody mode only employment kinds "4" to "7" continue; all others
                // return with no worked-time records.
                if (zam.PracPom.DruhPom != "4" && zam.PracPom.DruhPom != "5"
                    && zam.PracPom.DruhPom != "6" && zam.PracPom.DruhPom != "7")
                {
                    return;
                }
            }
            // Rows of "odprac" hold minutes per workplace and date. Overtime minutes are
            // subtracted from them and earlier overtime is appended to them below.
            DataTable table = ds.Tables["odprac"];

            //dobíráme nezapracované hodiny
            if (zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu != PrenasetOdpracDobuType.jen_dohody 
                && zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu != PrenasetOdpracDobuType.podle_dch_polozky)
            {
                // Overtime is taken out of worked time only when overtime splitting is enabled or
                // hours above the fund are processed or recorded. Two customer settings checked
                // through Zakaznik.IsCurrent and the no-overtime mode also skip the step.
                if (ParametryDochazky.ROZDEL_PRESCAS_ENABLE || zam.ParametryDochazky.CoSHodinamiNadFond == CoSHodinamiNadFond.Zpracovavat || zam.ParametryDochazky.CoSHodinamiNadFond == CoSHodinamiNadFond.JenEvidovat)
                {
                    if (!Zakaznik.IsCurrent("MELBELOR") && !Zakaznik.IsCurrent("ALLATOR_GROUP") && zam.ParametryDochazky.ZpusobZpracPrescasu != ZpusobZpracPrescasu.BezPrescasu)
                    {
                        DataTable prescasyAkual = ds.Tables["prescasy_aktualni"];
                        // On an empty table Compute returns DBNull, whose text is empty, so
                        // TryParse fails and control goes to the else branch as if the total were
                        // not negative.
                        object compute = prescasyAkual.Compute("Sum(delka)", "");
                        int hodiny;
                        // A negative overtime total is not subtracted from worked time. It is
                        // kept, e.g. -120, so the block below can fill that many minutes from
                        // earlier overtime.
                        if (compute != null && Int32.TryParse(compute.ToString(), out hodiny) && hodiny < 0)
                        {
                            prescasyToTable = hodiny;
                        }
                        else
                        {
                            // When DoplPresc is "d" in the pay-at-end-of-period mode, overtime
                            // already paid is first taken out of the current overtime before the
                            // end of the period, so only the unpaid rest is removed from worked
                            // time. At the end of the period, and in both "all overtime" modes,
                            // the overtime is marked as paid instead.
                            if (DoplPresc == "d")
                            {
                                if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet)
                                {
                                    if (!konecVyrObdobi)
                                    {
                                        DataTable prescasyPropl = Prescasy.GetPrescasy(prvni, zam.Os_cislo, zam.PracPom.Cislo_pom);
                                        _odecet(ref prescasyAkual, prescasyPropl);
                                    }
                                    else
                                    {
                                        preskasyProplacet = true;
                                    }
                                }
                                else if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas ||
                                         zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych)
                                {
                                    preskasyProplacet = true;
                                }
                            }
                            //odečíst i nenapracovaný přesčas A:
                            for (int ip = 0; ip < prescasyAkual.Rows.Count; ip++)
                            {
                                string pracovnistrediska = (string)prescasyAkual.Rows[ip]["prac_str"];
                                long delPresc = (long)prescasyAkual.Rows[ip]["delka"];
                                DataRow[] rows = table.Select("prac_str='" + pracovnistrediska + "'");
                                long deltaPresc = delPresc; // část přesčasu která se takto zpracuje a je tedy pro odpracovanou dobu v daném PS nejspíše nulová                                                       
                                for (int jp = 0; jp < rows.Length; jp++)
                                {
                                    long delkaRow = Unbox.ToInt64(rows[jp]["delka"]);

                                    if (delkaRow > deltaPresc)
                                    {
                                        rows[jp]["delka"] = delkaRow - deltaPresc;
                                        deltaPresc = 0;
                                        break;
                                    }
                                    rows[jp]["delka"] = 0;
                                    deltaPresc -= delkaRow;
                                }
                            }
                        }
                    }
                }
            }
            // A negative overtime total is made up from earlier overtime rows (RetrievePrescasy
            // with false) in the listed modes. The absolute deficit is added to "odprac" as new
            // rows without kod, which the loop below treats as 100. Example: deficit 120 with
            // earlier rows of 90 and 60 minutes adds rows of 90 and 30.
            if (prescasyToTable < 0)
            {
                if (zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekPrevest
                    || zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet
                    || zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych
                    || zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekPrevest)
                {
                    prescasyToTable = Math.Abs(prescasyToTable);
                    DataTable prescasyAkualve3 = Prtl_prescasy.RetrievePrescasy(zam.Os_cislo, zam.PracPom.Cislo_pom, prvni, false);
                    object sumMinut = prescasyAkualve3.Compute("Sum(minuty_celk)", "");
                    // When the sum comes back as DBNull, its empty text fails TryParse, so no rows
                    // are added.
                    if (sumMinut == null)
                    {
                        sumMinut = 0;
                    }
                    int totalHod = 0;
                    if (Int32.TryParse(sumMinut.ToString(), out totalHod) && totalHod > 0)
                    {
                        foreach (DataRow row in prescasyAkualve3.Rows)
                        {
                            if (prescasyToTable == 0)
                            {
                                break;
                            }
                            if (row["minuty_celk"] != DBNull.Value)
                            {
                                int minutyCelk = Convert.ToInt32(row["minuty_celk"]);
                                // New rows get only delka, prac_str and datum. kod and castka stay
                                // DBNull and are treated as 100 and as no amount below.
                                var newRow = table.Rows.Add();
                                if (minutyCelk >= prescasyToTable)
                                {
                                    newRow["delka"] = prescasyToTable;
                                    prescasyToTable = 0;
                                }
                                else
                                {
                                    newRow["delka"] = minutyCelk;
                                    prescasyToTable = prescasyToTable - minutyCelk;
                                }
                                newRow["prac_str"] = row["prac_str"];
                                newRow["datum"] = row["datum"];
                            }
                        }
                    }

                    
                }
            }

            // Shift calendar for the month; it gives each date's shift length, which is used to
            // turn minutes into days.
            Funkce.PracdnySvatky p = new Funkce.PracdnySvatky(prvni, posledni, prvni, zam.PracPom.Typ_kal, zam.PracPom.Smena, zam.PracPom.Zak_uvazek, zam.PracPom.Hod_uvazek);
            Funkce.StrPracdnySvatky str = p.Get();

            ParametryDochazky pd = new ParametryDochazky();
            // dt_print has the same columns as "odprac" plus "dny" and serves as the aggregation
            // table: one row per workplace and wage code, plus date and c_pole values where the
            // key needs them.
            DataTable dt_print = table.Clone();
            dt_print.Columns.Add("dny", typeof(decimal));
            for (int ir = 0; ir < table.Rows.Count; ir++)
            {
                DataRow rowOrg = table.Rows[ir];

                // A row with no attendance code is treated as code 100.
                int kod = rowOrg["kod"] == DBNull.Value ? 100 : (int)rowOrg["kod"];
                // In the podle_dch_polozky mode, codes whose attendance item has Prenaset 0 or no
                // item at all are skipped, and code 100 is skipped as well, so only explicitly
                // flagged codes are transferred.
                if (zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.podle_dch_polozky)
                {
                    if ((Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == kod).FirstOrDefault()?.Prenaset ?? 0) == 0)
                    {
                        continue;
                    }
                    else if(kod == 100)
                    {
                        continue;
                    }
                }
                string prac_str = (string)rowOrg["prac_str"];
                // An empty workplace falls back to the employment's workplace before aggregation.
                if (prac_str == string.Empty || prac_str == null)
                {
                    prac_str = zam.PracPom.Prac_str;
                }
                decimal? castka = null;
                if (rowOrg["castka"] != DBNull.Value)
                {
                    castka = Convert.ToDecimal(rowOrg["castka"]);
                }
                long delka = (long)rowOrg["delka"];
                DateTime datum = (DateTime)rowOrg["datum"];
                string c_pole1 = rowOrg["c_pole1"].SafeString();
                string c_pole2 = rowOrg["c_pole2"].SafeString();
                // Days are minutes divided by the shift length in minutes, e.g. 450 minutes on a
                // 7.5-hour shift give 1.0. Without a shift the contract hours are used instead,
                // and with neither the days stay 0.
                var smena = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref str, datum);
                decimal dny = 0;
                if (smena.Delka > 0)
                {
                    dny = ((decimal)delka) / ((decimal)smena.Delka * 60);
                }
                else if (zam.PracPom.Hod_uvazek > 0)
                {
                    dny = ((decimal)delka) / ((decimal)zam.PracPom.Hod_uvazek * 60);
                }
                // The wage code comes from the mapping of the attendance code. Each mapped code
                // below 170 or in 600 to 699 overwrites kod, so the last such code wins, e.g.
                // [120, 650] gives 650. With no such code the row falls back to 100.
                List<int> lstMzdovyeKody = pd.GetMzdoveKody(kod);
                bool nalezenKod = false;
                foreach (int i in lstMzdovyeKody)
                {
                    if (i < 170 || (i >= 600 && i < 700))
                    {
                        kod = i;
                        nalezenKod = true;
                    }
                }
                if (!nalezenKod)
                {
                    kod = 100;
                }
                // Aggregation key: workplace and wage code. Codes whose item has Sumace 0 also key
                // on the date, so they stay one row per day. In Vyrobak mode c_pole1 and c_pole2
                // are part of the key, and a null value is matched with "is null".
                string find = "prac_str='" + prac_str + "' and kod=" + kod;
                short sum_default = -1;
                var polozkaDB = Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == kod).FirstOrDefault();
                if (polozkaDB != null)
                {
                    sum_default = polozkaDB.Sumace;
                }
                if (sum_default == 0)
                {
                    // The "s" format gives a sortable date-time that the DataTable filter accepts
                    // between # signs.
                    find += " and datum=#" + datum.ToString("s") + "#"; //hod. nad fond nebo jen prac
                }
                if (ParametryDochazky.ZAPIS_DOCHAZKY == ZPUSOB_PRENOSU_DOCHAZKY.ZapisDchSumaceVyrobak)
                {
                    if (c_pole1==null)
                    {
                        find += " and c_pole1 is null";
                    }
                    else
                    {
                        find += " and c_pole1='" + c_pole1 + "'";
                    }

                    if (c_pole2 == null)
                    {
                        find += " and c_pole2 is null";
                    }
                    else
                    {
                        find += " and c_pole2='" + c_pole2 + "'";
                    }
                }
                // A matching aggregate row accumulates minutes, days and amount. Otherwise a new
                // row is created with the key values, and the date is set only for per-day codes.
                DataRow[] rows = dt_print.Select(find);
                if (rows.Length > 0)
                {
                    rows[0]["delka"] = rows[0]["delka"].SafeInt64() + delka;
                    rows[0]["dny"] = rows[0]["dny"].SafeDecimal() + dny;
                    if (castka != null)
                    {
                        rows[0]["castka"] = rows[0]["castka"].SafeDecimal() + castka;
                    }
                }
                else
                {
                    var newRow = dt_print.Rows.Add();
                    newRow["prac_str"] = prac_str;
                    newRow["delka"] = delka;
                    newRow["kod"] = kod;
                    newRow["dny"] = dny;
                    if (castka != null)
                    {
                        newRow["castka"] = castka;
                    }
                    if (c_pole1 != null)
                    {
                        newRow["c_pole1"] = c_pole1;
                    }
                    if(c_pole2!=null)
                    {
                        newRow["c_pole2"] = c_pole2;
                    }
                    if (sum_default == 0)
                    {
                        newRow["datum"] = datum;
                    }
                }
            }
            // Second pass: each aggregate with positive hours becomes a record. Code 100 maps to
            // the employee's basic wage code, hours are rounded to two decimals and days to one.
            // Per-day aggregates span their own date; all others span the whole month.
            for (int ir = 0; ir < dt_print.Rows.Count; ir++)
            {
                DataRow row = dt_print.Rows[ir];
                string prac_str = (string)row["prac_str"];
                long delka = (long)row["delka"];
                int kod = (int)row["kod"];
                short sum_default = -1;
                var polozkaDB = Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == kod).FirstOrDefault();
                if (polozkaDB != null)
                {
                    sum_default = polozkaDB.Sumace;
                }
                decimal? castka = null;
                if (row["castka"] != DBNull.Value)
                {
                    castka = Convert.ToDecimal(row["castka"]);
                }
                decimal dny = Convert.ToDecimal(row["dny"]);
                // Minutes become hours through float division, e.g. 500 gives 8.333 and then 8.33
                // after rounding.
                decimal hodiny = (decimal)(delka / 60f);
                string c_pole1 = row["c_pole1"].SafeString();
                string c_pole2 = row["c_pole2"].SafeString();
                if (hodiny > decimal.Zero)
                {
                    StrDchSumace zazn = new StrDchSumace();
                    // Vyr_kod keeps the aggregated code, so it stays 100 even when Kod is replaced
                    // by the basic wage code.
                    zazn.Vyr_kod = kod;
                    zazn.Os_cislo = zam.Os_cislo;
                    zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                    zazn.Prac_str = prac_str;
                    if (kod == 100)
                    {
                        zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodZaklMzdy;
                    }
                    else
                    {
                        zazn.Kod = kod;
                    }
                    zazn.Hodiny = Math.Round(hodiny, 2);
                    zazn.Dny = Math.Round(dny, 1);
                    if (sum_default == 0 && row["datum"] != DBNull.Value)
                    {
                        zazn.Dat_od = Convert.ToDateTime(row["datum"]);
                        zazn.Dat_do = zazn.Dat_od;
                    }
                    else
                    {
                        zazn.Dat_od = prvni;
                        zazn.Dat_do = posledni;
                    }
                    zazn.Castka = castka;
                    zazn.Datum = prvni;
                    zazn.C_pole1 = c_pole1;
                    zazn.C_pole2 = c_pole2;
                    str_dch_sumace.Add(zazn);
                }
            }
            // Final merge of the overtime records, skipped in the podle_dch_polozky mode. When
            // overtime is paid out, its hours are added to the first worked-time record of the
            // same workplace. Otherwise that record's days are reduced by the overtime hours
            // divided by the contract hours.
            if (DoplPresc == "d" && zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu != PrenasetOdpracDobuType.podle_dch_polozky)
            {
                if (preskasyProplacet)
                {
                    foreach (StrDchSumace s in lst_prescasy)
                    {
                        // FindIndex picks the first record of the workplace whatever its code. A
                        // workplace with no record gets the overtime record appended with Kod 100
                        // and zero days.
                        int index = str_dch_sumace.FindIndex(aa => aa.Prac_str == s.Prac_str);
                        if (index > -1)
                        {
                            StrDchSumace r = str_dch_sumace[index];
                            r.Hodiny += s.Hodiny;
                            // The element is read into a local, changed and written back into the
                            // list, which keeps the change whether StrDchSumace is a struct or a
                            // class.
                            str_dch_sumace[index] = r;
                        }
                        else
                        {
                            StrDchSumace q = s;
                            q.Kod = 100;
                            q.Dny = 0;
                            str_dch_sumace.Add(q);
                        }
                    }
                }
                else
                {
                    foreach (StrDchSumace s in lst_prescasy)
                    {
                        // This branch compares trimmed workplace names, unlike the paid-out branch
                        // above.
                        int index = str_dch_sumace.FindIndex(aa => aa.Prac_str.Trim() == s.Prac_str.Trim());
                        if (index > -1)
                        {
                            StrDchSumace r = str_dch_sumace[index];
                            if (zam.PracPom.Hod_uvazek > 0)
                            {
                                r.Dny -= s.Hodiny / zam.PracPom.Hod_uvazek;
                            }
                            str_dch_sumace[index] = r;
                        }
                        else
                        {
                            StrDchSumace q = s;
                            q.Kod = 100;
                            // An unmatched workplace is appended with negative days and zero
                            // hours, e.g. 4 overtime hours with an 8-hour contract give Dny -0.5.
                            q.Dny = prescasyNV * (s.Hodiny / zam.PracPom.Hod_uvazek);
                            q.Hodiny = 0;
                            str_dch_sumace.Add(q);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the minutes of each paid overtime row out of the current overtime rows. Rows of
        /// the same trimmed workplace are used when there are any, otherwise all rows. It uses the
        /// same consume-in-order pattern: each row is reduced or zeroed until the paid minutes are
        /// used up, and any excess is dropped.
        /// </summary>
        private static void _odecet(ref DataTable prescasy_aktualni, DataTable presc_propl)
        {
            for (int i = 0; i < presc_propl.Rows.Count; i++)
            {
                if (presc_propl.Rows[i]["delka"] != DBNull.Value)
                {
                    string ps = presc_propl.Rows[i]["prac_str"].ToString().Trim();
                    long delka = Convert.ToInt32(presc_propl.Rows[i]["delka"]);
                    DateTime datum = Convert.ToDateTime(presc_propl.Rows[i]["datum"]);

                    DataRow[] rows = prescasy_aktualni.Select("prac_str='" + ps + "'");
                    if (rows.Length == 0)
                    {
                        // The "1=1" filter selects every row, so paid overtime from an unknown
                        // workplace is taken from all current overtime.
                        rows = prescasy_aktualni.Select("1=1");
                    }
                    long deltaPresc = delka;
                    for (int j = 0; j < rows.Length; j++)
                    {
                        long delkaRow = Unbox.ToInt64(rows[j]["delka"]);

                        if (delkaRow > deltaPresc)
                        {
                            rows[j]["delka"] = delkaRow - deltaPresc;
                            deltaPresc = 0;
                            break;
                        }
                        rows[j]["delka"] = 0;
                        deltaPresc -= delkaRow;
                    }
                }
            }
        }

        /// <summary>
        /// Sums the absence minutes whose code passes pd.IsKodNV and removes that total from the
        /// worked rows in table order. Rows are zeroed until the remainder fits into one row. It
        /// does nothing when the KodNV setting is empty or when the current customer check at the
        /// start matches.
        /// </summary>
        private static void _odecetNVOdOdpracDoby(DataSet ds, DataTable odprac)
        {
            if (Zakaznik.IsCurrent("RALSAFEN"))
            {
                return;
            }
            if (!string.IsNullOrEmpty(Globals.DchKody.KodNV))
            {
                var pd = new ParametryDochazky();
                int deltaNV = 0;
                foreach (DataRow row in ds.Tables["absence"].Rows)
                {
                    int kod = Convert.ToInt32(row["kod"]);
                    if (pd.IsKodNV(kod))
                    {
                        deltaNV += Convert.ToInt32(row["delka"]);
                    }
                }
                if (deltaNV == 0)
                {
                    return;
                }
                // "0=0" selects all rows. The method returns as soon as one row absorbs the
                // remainder. If all worked time is less than the total, every row ends at 0.
                DataRow[] rows = odprac.Select("0=0");
                long deltaAbs = deltaNV;
                for (int j = 0; j < rows.Length; j++)
                {
                    long delkaRow = Unbox.ToInt64(rows[j]["delka"]);

                    if (delkaRow > deltaAbs)
                    {
                        rows[j]["delka"] = delkaRow - deltaAbs;
                        deltaAbs = 0;
                        return;
                    }
                    rows[j]["delka"] = 0;
                    deltaAbs -= delkaRow;
                }
            }
        }


        /// <summary>
        /// Sums absence rows into one row per code, workplace and continuous interval, where the
        /// intervals come from vytvor_intervaly. Each absence row whose cas_od falls inside an
        /// interval adds its hours and days to that interval's row. dat_od and dat_do are the
        /// interval bounds, which are the cas_od values of its first and last absence rows.
        /// </summary>
        public static TDataTable SesumujAbsence2(ref ParametryDochazky pd, ref StrZam zam, ref DataTable absence, ref Funkce.StrPracdnySvatky prac, DateTime prvni, DateTime posledni)
        {
            TDataTable table_sum = new TDataTable();
            table_sum.Columns.Add("kod", typeof(int));
            table_sum.Columns.Add("prac_str", typeof(string));
            table_sum.Columns.Add("dny", typeof(decimal));
            table_sum.Columns.Add("hodiny", typeof(decimal));
            table_sum.Columns.Add("dat_od", typeof(DateTime));
            table_sum.Columns.Add("dat_do", typeof(DateTime));

            var intervaly = vytvor_intervaly(ref pd, ref zam, ref prac, absence);
            
            for (int i = 0; i < intervaly.Count; i++)
            {
                // Rows are matched on code, workplace and cas_od between the interval's start and
                // end, both ends included, so the row that closes the interval is counted too.
                var rows_all_kody_all_ps = absence.AsEnumerable().Where(bb => bb.Field<int>("kod") == intervaly[i].Item1 && bb.Field<DateTime>("cas_od") <= intervaly[i].Item3.End && bb.Field<DateTime>("cas_od") >= intervaly[i].Item3.Start && bb.Field<string>("prac_str") == intervaly[i].Item2).ToList();
                for (int j = 0; j < rows_all_kody_all_ps.Count(); j++)
                {
                    long delka = rows_all_kody_all_ps[j].Field<long>("delka");
                    DateTime casOd = rows_all_kody_all_ps[j].Field<DateTime>("cas_od");
                    Funkce.StrDelkySmen smena = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref prac, casOd.Date);
                    // Hours are minutes divided by 60 in decimal. Days are hours divided by that
                    // date's shift length, e.g. 240 minutes on an 8-hour shift give 4 hours and
                    // 0.5 days. A date without a shift adds hours but no days.
                    decimal hodiny = (decimal)delka / 60;
                    decimal dny = 0;
                    if (smena.Delka > 0)
                    {
                        dny = hodiny / smena.Delka.Value;
                    }
                    // The first row of an interval creates its summary row; later rows of the same
                    // interval find it through all four keys and add to it.
                    DataRow[] rows_ = table_sum.Select("kod=" + intervaly[i].Item1 + " and prac_str='" + intervaly[i].Item2 + "' and dat_od=#" + intervaly[i].Item3.Start.ToString("s") + "# and dat_do=#" + intervaly[i].Item3.End.ToString("s") + "#");
                    if (rows_.Length == 0)
                    {
                        var newRow = table_sum.Rows.Add();
                        newRow["kod"] = intervaly[i].Item1;
                        newRow["prac_str"] = intervaly[i].Item2;
                        newRow["hodiny"] = hodiny;
                        newRow["dny"] = dny;
                        newRow["dat_od"] = intervaly[i].Item3.Start;
                        newRow["dat_do"] = intervaly[i].Item3.End;
                    }
                    else
                    {
                        rows_[0]["hodiny"] = rows_[0]["hodiny"].SafeDecimal() + hodiny;
                        rows_[0]["dny"] = rows_[0]["dny"].SafeDecimal() + dny;
                    }
                }
            }

            return table_sum;
        }        

        /// <summary>
        /// Groups absence rows by workplace and code and joins each group's dated rows into
        /// intervals. The gap rule comes from pd.GetSumaci for the code. With 1, rows stay joined
        /// only if every day between them is without a shift or a holiday. With 2, any missing
        /// calendar day splits the interval. With any other value no gap splits it, so the whole
        /// group is one interval.
        /// </summary>
        private static List<Tuple<int, string, TimeInterval>> vytvor_intervaly(ref ParametryDochazky pd, ref StrZam zam, ref Funkce.StrPracdnySvatky prac, DataTable absence)
        {
            List<Tuple<int, string, TimeInterval>> result = new List<Tuple<int, string, TimeInterval>>();

            // The date sort is what matters, because each group is taken from this list in order.
            // Rows on the same date keep their relative order.
            var rows = absence.AsEnumerable().OrderBy(aa => aa.Field<DateTime>("cas_od").Date).ThenBy(aa => aa.Field<string>("prac_str")).ToList(); // nejdříve DT a potom PS, protože je třeba předtím, než projedeme postupně datumem!!!

            using (var oby = absence.AsEnumerable().GroupBy(aa => new { prac_str = aa.Field<string>("prac_str"), kod = aa.Field<int>("kod") }).GetEnumerator())
            {
                while (oby.MoveNext())
                {
                    var actualGrouper = oby.Current;
                    int sumace_dny = pd.GetSumaci(ref zam, actualGrouper.Key.kod);

                    var rows_temp = rows.Where(aa => aa.Field<int>("kod") == actualGrouper.Key.kod && aa.Field<string>("prac_str") == actualGrouper.Key.prac_str).ToList();
                    if (rows_temp.Count == 0)
                    {
                        continue;
                    }
                    // The interval starts at the first row's cas_od including its time.
                    // endInterval always holds the cas_od of the last row joined.
                    DateTime startInterval = rows_temp[0].Field<DateTime>("cas_od");
                    DateTime endInterval = startInterval;
                    for (int i = 1; i < rows_temp.Count; i++)
                    {
                        var akDateTime = rows_temp[i].Field<DateTime>("cas_od");
                        var pred = endInterval;
                        // The days checked run from the day after the previous row for as long as
                        // they are earlier than the current row's cas_od. Rows on the same or the
                        // next day skip the loop and are joined. The comparison includes the time
                        // of day. Example with 1: rows on Friday and Monday stay joined when
                        // Saturday and Sunday have no shift.
                        var curr = pred.AddDays(1); // aktuální den v cyklu
                        bool jsouSousedni = true;
                        while (curr < akDateTime)
                        {
                            if (sumace_dny == 1) // pokud je sumace pracovním dnem musim kontrolovat, jestli je den aktuální mezi pracovní dny
                            {
                                var sm = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref prac, curr.Date);

                                if (sm.Delka > 0 && sm.Svatek == false)
                                {
                                    jsouSousedni = false;
                                    break;
                                }
                            }
                            else if (sumace_dny == 2) // pokud je kalendářní den musím se být si jist, že data jsou za sebou, tj téměř vždy
                            {
                                // With 2, a row dated the calendar day after the previous one
                                // stays joined even when its time is later. Example: 8:00 Monday
                                // and 10:00 Tuesday stay joined, but Monday and Wednesday are
                                // split.
                                if (pred.AddDays(1).Date != akDateTime.Date)
                                {
                                    jsouSousedni = false;
                                    break;
                                }
                            }
                            curr = curr.AddDays(1);
                        }
                        if (jsouSousedni)
                        {
                            endInterval = akDateTime;
                        }
                        else
                        {
                            // A gap closes the current interval and starts a new one at the
                            // current row.
                            result.Add(new Tuple<int, string, TimeInterval>(actualGrouper.Key.kod, actualGrouper.Key.prac_str, new TimeInterval(startInterval, endInterval)));
                            startInterval = endInterval = akDateTime;
                        }
                    }
                    // The last open interval is always added, so each group with rows yields at
                    // least one interval.
                    result.Add(new Tuple<int, string, TimeInterval>(actualGrouper.Key.kod, actualGrouper.Key.prac_str, new TimeInterval(startInterval, endInterval)));
                }
            }
            return result;
        }


        /// <summary>
        /// Writes absence records at once through dbZapis and also collects them in str_abs, which
        /// is replaced by a new list, for the rounding step. Each summed interval whose code passes
        /// IsKodPrenos yields one record per distinct mapped wage code, with code 100 mapped to the
        /// basic wage code. Codes passing IsKodNS while SvatekTHP is "n" are skipped for employees
        /// who fail DochazkaFunkce.Smenar if the first flag is set. Otherwise they become code 53
        /// for wage types 0 and 7.
        /// </summary>
        private static void _zpracAbsence(ref ParametryDochazky pd, ref StrZam zam, ref TDataSet ds, ref Funkce.StrPracdnySvatky prac, DateTime prvni, DateTime posledni, ref List<StrDchSumace> str_dch_zazn_odprac, ref List<StrDchSumace> str_abs)
        {
            str_abs = new List<StrDchSumace>();

            DataTable table = ds.Tables["absence"];
            TDataTable table_sum = SesumujAbsence2(ref pd, ref zam, ref table, ref prac, prvni, posledni);


            for (int iv = 0; iv < table_sum.Rows.Count; iv++)
            {
                DataRow row = table_sum.Rows[iv];
                // Columns are read by position, following the order SesumujAbsence2 adds them:
                // kod, prac_str, dny, hodiny.
                int kod = (int)row[0];
                string prac_str = (string)row[1];
                decimal dny = (decimal)row[2];
                decimal hodiny = (decimal)row[3];
                DateTime from = (DateTime)row["dat_od"];
                DateTime to = (DateTime)row["dat_do"];
                if (pd.IsKodPrenos(kod))
                {
                    // Distinct keeps a code that appears twice in the mapping from being written
                    // twice.
                    int[] aabbcc = pd.GetMzdoveKody(kod).Distinct().ToArray();
                    for (int ii = 0; ii < aabbcc.Length; ii++)
                    {
                        int val_kod = aabbcc[ii];
                        if (val_kod == 100)
                        {
                            val_kod = zam.ParametryDochazky.ParametryPrenosu.KodZaklMzdy;
                        }
                        if (pd.IsKodNS(kod) && ParametryDochazky.SvatekTHP == "n")
                        {
                            if (ParametryDochazky.UpravaBramezo)
                            {
                                if (!DochazkaFunkce.Smenar(zam))
                                {
                                    continue;
                                }
                            }
                            else //bere se jako svatek cislo 53
                            {
                                if (zam.PracPom.TypMzdy == 0 || zam.PracPom.TypMzdy == 7)
                                {
                                    val_kod = 53;
                                }
                            }
                        }

                        StrDchSumace zazn = new StrDchSumace();
                        zazn.Os_cislo = zam.Os_cislo;
                        zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                        zazn.Prac_str = prac_str;
                        zazn.Kod = val_kod;
                        zazn.Hodiny = hodiny;
                        zazn.Dny = dny;
                        zazn.Dat_od = from;
                        zazn.Dat_do = to;
                        zazn.Datum = prvni;
                        // The database row is written here, before the rounding in
                        // _zaokrouhlitVykazNaFond. Later changes to str_abs entries are not
                        // inserted again by this class.
                        dbZapis(zazn);
                        str_abs.Add(zazn);

                        // A code 53 absence also counts as worked time when worked time is
                        // transferred. Its hours and days are added to the basic wage record of
                        // the same workplace, or appended to the worked-time list as code 100.
                        if (val_kod == 53 && zam.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.ano)
                        {
                            int kod_zakl = UrciKodZaklMzdy.Get(ref zam);
                            int idx = str_dch_zazn_odprac.FindIndex(pp => pp.Prac_str == zazn.Prac_str && pp.Kod == kod_zakl); //tato absence navyšuje též odpracovanou dobu
                            if (idx > -1)
                            {
                                StrDchSumace dchRidici = str_dch_zazn_odprac[idx];
                                dchRidici.Hodiny += zazn.Hodiny;
                                dchRidici.Dny += zazn.Dny;
                                str_dch_zazn_odprac[idx] = dchRidici;
                            }
                            else
                            {
                                zazn.Kod = 100;
                                str_dch_zazn_odprac.Add(zazn);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always inserts into Dch_Sumace. In Vyrobak mode it also inserts into Vyrobak, except for
        /// records with Kod 0. An empty c_pole1 is filled with the employee's default c_pole values
        /// before that insert, so only the Vyrobak row gets them.
        /// </summary>
        private static void dbZapis(StrDchSumace zazn)
        {
            Dch_Sumace.DbInsert(ref zazn);
            if (ParametryDochazky.ZAPIS_DOCHAZKY == ZPUSOB_PRENOSU_DOCHAZKY.ZapisDchSumaceVyrobak)
            {
                if (zazn.Kod == 0)
                {
                    return;
                }
                if (string.IsNullOrEmpty(zazn.C_pole1))
                {
                    // The c_pole fields are passed by ref, so the defaults land directly in this
                    // local copy of the record.
                    DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(zazn.Os_cislo, zazn.Cislo_pom, zazn.Datum, ref zazn.C_pole1, ref zazn.C_pole2);
                }
                Vyrobak.Insert(zazn, _vytvoril);
            }
        }

        /// <summary>
        /// Each standby row whose attendance item has a nonzero Prenaset yields one record per wage
        /// code mapped by CisDchKody. Each record has the row's hours, zero days and a span of the
        /// whole month.
        /// </summary>
        private static void _zpracPohotovosti(ref StrZam zam, ref TDataSet ds, ref Funkce.StrPracdnySvatky prac, DateTime prvni, DateTime posledni)
        {
            DataTable table = ds.Tables["pohotovost"];

            for (int ip = 0; ip < table.Rows.Count; ip++)
            {
                DataRow row = table.Rows[ip];
                int kod = (int)row["kod"];
                int kt_kod = Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == kod).FirstOrDefault()?.Prenaset??0;
                if (kt_kod != 0)
                {
                    string prac_str = (string)row["prac_str"];
                    decimal hodiny = (decimal)(Convert.ToInt32(row["delka"]) / 60f);
                    foreach (int mzdovy_kod in CisDchKody.GetMzdoveKody(kod))
                    {
                        StrDchSumace zazn = new StrDchSumace();
                        zazn.Os_cislo = zam.Os_cislo;
                        zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                        zazn.Prac_str = prac_str;
                        zazn.Kod = mzdovy_kod;
                        zazn.Hodiny = hodiny;
                        decimal dny = 0;
                        zazn.Dny = dny;
                        zazn.Dat_od = prvni;
                        zazn.Dat_do = posledni;
                        zazn.Datum = prvni;
                        dbZapis(zazn);
                    }
                }
            }
        }

        /// <summary>
        /// Builds per-day overtime rows from "abs_odprac". They go into "prescas" when earlier
        /// overtime is included and into "prescasy_aktualni" otherwise. When overtime outside
        /// planned shifts or weekend-only is configured, non-working days are processed first and
        /// working days second, each pass with its own shortfall offsetting. Otherwise one combined
        /// pass runs. Rows that end with zero minutes are removed afterwards.
        /// </summary>
        public static void ZjistiPrescasy(PrescasyZdrojVolani zdroj, ref StrZam zam, ref Funkce.StrPracdnySvatky str, ref TDataSet ds, DateTime prvni, DateTime posledni, bool vcetne_minulych)
        {// započítání do přesčasu, pokud je nastaveno, že hodiny sem patří CoSHodinamiNadFond
            if (ParametryDochazky.PRESCAS_VEDOUCI_UMORUJ_JEN_VYSSI_SAZBU)
            {
                var hodnotaM = AlriDor.PracovniMista.PracMisto.AtributPM(zam.Os_cislo, zam.PracPom.Cislo_pom, 60, prvni);
                if (!string.IsNullOrEmpty(hodnotaM))
                {
                    var isA = hodnotaM.Substring(0, 1).ToLower() == "a";
                }
            }
            // The fund hours are truncated to int before multiplying by 60, so a month fund below
            // one hour, e.g. 0.4, returns with no overtime.
            if ((int)(str.Prhod + str.Svhod) * 60 == 0)
            {
                return;
            }
            DataTable prescasy = null;
            if (vcetne_minulych)
            {
                prescasy = ds.Tables["prescas"];
            }
            else
            {
                prescasy = ds.Tables["prescasy_aktualni"];
            }
            DataTable abs_odprac = ds.Tables["abs_odprac"];
            int sum = 0;
            sum = Unbox.ToInt32(abs_odprac.Compute("Sum(delka)", ""));
            abs_odprac.DefaultView.Sort = "datum ASC";

            // Both passes append to the same table; the "neprac" pass runs first, so its rows
            // exist when the "prac" pass offsets its shortfall.
            if(ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.MimoSmenu 
                               || ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.JenVikend)
            {
                _prescPodleTypu(zdroj, ref zam, ref str, prvni, posledni, prescasy, abs_odprac, ds.Tables["absence"], vcetne_minulych, "neprac");
                _prescPodleTypu(zdroj, ref zam, ref str, prvni, posledni, prescasy, abs_odprac, ds.Tables["absence"], vcetne_minulych, "prac");
            }
            else
            {
                _prescPodleTypu(zdroj, ref zam, ref str, prvni, posledni, prescasy, abs_odprac, ds.Tables["absence"], vcetne_minulych, "dohromady");
            }

            // musí se vymazat prázdné řádky
            foreach (DataRow row in prescasy.Select("delka=0")) prescasy.Rows.Remove(row);

            // srovnat přesčasy podle datumu
            prescasy.DefaultView.Sort = "datum ASC";
            prescasy = prescasy.DefaultView.ToTable();
        }

        /// <summary>
        /// Walks the days of the range that match typ. On each day the "abs_odprac" rows accumulate
        /// minutes, and once the running total passes the planned shift minutes the excess becomes
        /// an overtime row. Every later row of that day is then added whole. Days below plan add
        /// their shortfall to delkaChybPresc, which is later taken from overtime rows in date
        /// order. Any rest is written as a negative row near the end of the month.
        /// </summary>
        private static void _prescPodleTypu(PrescasyZdrojVolani zdroj, ref StrZam zam, ref Funkce.StrPracdnySvatky str, DateTime prvni, DateTime posledni, DataTable prescasy, DataTable ao, DataTable absence, bool vcetne_minulych, string typ)
        {
            // Minutes per hour, used to turn shift hours into planned minutes.
            int pocetHodDen = 60;
            long delkaChybPresc = 0; // hodnota je v minutách
            DataRow[] rows, rws_presc;
            DataRow row_add;
            int absDelka = 0;
            DateTime datum_temp = prvni;
            ParametryDochazky pd = new ParametryDochazky();
            while (datum_temp <= posledni)
            {
                // With PRESCAS_POCITAT_K_AKT_DNI set, days after today are not evaluated, so they
                // add neither overtime nor shortfall.
                if (ParametryDochazky.PRESCAS_POCITAT_K_AKT_DNI)
                {
                    if (datum_temp.Date > DateTime.Now.Date)
                    {
                        break;
                    }
                }


                // Days before the start or after the end of employment are skipped and add no
                // shortfall.
                if ((zam.PracPom.Datum_nastupu.HasValue && datum_temp < zam.PracPom.Datum_nastupu) ||
                    (zam.PracPom.Datum_ukonc.HasValue && datum_temp > zam.PracPom.Datum_ukonc))
                {
                    datum_temp = datum_temp.AddDays(1);
                    continue;
                }
                bool odpracSch = false;
                absDelka = 0;

                Funkce.StrDelkySmen str_smena = new Funkce.StrDelkySmen();
                int planovanaDoba = 0;

                str_smena = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref str, datum_temp);
                if (str_smena.Delka > 0)
                {
                    // Planned minutes for the day, e.g. a 7.5-hour shift gives 450. A day without
                    // a shift plans 0, so all of its time is overtime.
                    planovanaDoba = (int)((decimal)str_smena.Delka * pocetHodDen);
                }
                if (DochazkaFunkce.DenIsPracNeprac(str_smena, typ))
                {
                    rows = ao.Select("datum=#" + datum_temp.ToString("s") + "#", "datum ASC");
                    foreach (DataRow row in rows)
                    {
                        int delka = Unbox.ToInt32(row["delka"]); // v minutách
                        string prac_str = (string)row["prac_str"];
                        // odpracDoba is this row plus the earlier rows of the day. Example: plan
                        // 480 with rows 300 and 240 gives 540 at the second row, so 60 minutes of
                        // overtime are booked on that row's workplace, and a third row of 30 would
                        // be added whole.
                        int odpracDoba = delka + absDelka;
                        if (odpracSch)
                        {
                            // Once overtime has started for the day, a row's full minutes go to
                            // the overtime row for the same date and workplace, or to a new row
                            // flagged with the day's holiday status.
                            rws_presc = prescasy.Select("datum=#" + datum_temp.ToString("s") + "# and prac_str='" + prac_str + "'");
                            if (rws_presc.Length != 0)
                                rws_presc[0]["delka"] = delka + Unbox.ToInt32(rws_presc[0]["delka"]);
                            else
                            {
                                row_add = prescasy.Rows.Add();
                                row_add["datum"] = datum_temp;
                                row_add["delka"] = delka;
                                row_add["prac_str"] = prac_str;
                                row_add["svatek"] = str_smena.Svatek;
                            }
                        }
                        else if (odpracDoba > planovanaDoba)
                        {
                            rws_presc = prescasy.Select("datum=#" + datum_temp.ToString("s") + "# and prac_str='" + prac_str + "'");
                            if (rws_presc.Length != 0)
                                rws_presc[0]["delka"] = delka + Unbox.ToInt32(rows[0]["delka"]);
                            else
                            {
                                row_add = prescasy.Rows.Add();
                                row_add["datum"] = datum_temp;
                                row_add["delka"] = odpracDoba - planovanaDoba;
                                row_add["prac_str"] = prac_str;
                                // The svatek flag depends on the mode. MimoSmenu sets it for days
                                // without a shift or with a holiday shift. JenVikend sets it for
                                // Saturday and Sunday. Otherwise it copies the day's holiday flag.
                                if (ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.MimoSmenu)
                                {
                                    row_add["svatek"] = (str_smena.Delka == 0 || (str_smena.Svatek && str_smena.Delka > 0));
                                }
                                else if (ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.JenVikend) // nyní se pro výkaz počítaji jenom přesčasy v době volna!!
                                {
                                    row_add["svatek"] = datum_temp.DayOfWeek == DayOfWeek.Saturday || datum_temp.DayOfWeek == DayOfWeek.Sunday;
                                }
                                else
                                {
                                    row_add["svatek"] = str_smena.Svatek;
                                }
                                // The flag that adds later rows whole is set only when a new
                                // overtime row is created, not when an existing one is updated.
                                odpracSch = true;
                            }
                        }
                        absDelka += delka;
                    }
                    //úprava o chybějící přesčas vypočítaný v období - je třeba dopsat na dny ve kterých nebyl v období přesčas zjištěn
                    if (absDelka < planovanaDoba)
                    {
                        // A day below plan adds its shortfall, e.g. plan 480 and 420 worked add
                        // 60. A matching day with no rows at all adds its whole plan.
                        delkaChybPresc = delkaChybPresc + (planovanaDoba - absDelka);
                    }

                }
                datum_temp = datum_temp.AddDays(1);
            }
            {
                // Earlier overtime from Prtl_prescasy is appended for days of this pass's type.
                // Each day's calendar is loaded from its own month, and the svatek flag follows
                // the same mode rules as above. KonsolidujKladneZaporne is then applied to the
                // minutes column.
                if (vcetne_minulych)
                {
                    DataTable dtPrescMin = Prtl_prescasy.RetrievePrescasy(zam.Os_cislo, zam.PracPom.Cislo_pom, prvni, true);
                    for (int ip = 0; ip < dtPrescMin.Rows.Count; ip++)
                    {
                        DateTime dti = Convert.ToDateTime(dtPrescMin.Rows[ip]["datum"]);
                        string ps = null;
                        if (dtPrescMin.Rows[ip]["prac_str"] != DBNull.Value)
                        {
                            ps = Convert.ToString(dtPrescMin.Rows[ip]["prac_str"]);
                        }
                        Funkce.StrPracdnySvatky smPresc = Funkce.PracdnySvatky.Get(zam.Os_cislo, zam.PracPom.Cislo_pom, dti, dti, new DateTime(dti.Year, dti.Month, 1));
                        if (DochazkaFunkce.DenIsPracNeprac(Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref smPresc, dti), typ))
                        {
                            // minuty_celk is read as decimal and truncated to whole minutes.
                            int delkaPresc = (int)Convert.ToDecimal(dtPrescMin.Rows[ip]["minuty_celk"]);
                            var row_addPresc = prescasy.Rows.Add();
                            row_addPresc["datum"] = dti;
                            row_addPresc["delka"] = delkaPresc;
                            if (!string.IsNullOrEmpty(ps))
                            {
                                row_addPresc["prac_str"] = ps;
                            }
                            else
                            {
                                row_addPresc["prac_str"] = zam.PracPom.Prac_str;
                            }
                            if (ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.MimoSmenu)
                            {
                                row_addPresc["svatek"] = (smPresc.Svat ?? 0) > 0 || smPresc.Prhod == 0;
                            }
                            else if (ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.JenVikend)
                            {
                                row_addPresc["svatek"] = dti.DayOfWeek == DayOfWeek.Saturday || dti.DayOfWeek == DayOfWeek.Sunday;
                            }
                            else
                            {
                                row_addPresc["svatek"] = (smPresc.Svat ?? 0) > 0;
                            }
                        }
                    }

                    DochazkaFunkce.KonsolidujKladneZaporne(ref prescasy, "delka");
                }

                // The shortfall is taken from overtime rows in date order. Example: shortfall 90
                // with rows of 60 and 50 leaves 0 and 20.
                rows = prescasy.Select("1=1 and datum is not null", "datum Asc");
                long delkaNNChybPresc = delkaChybPresc;
                // The loop ends when the shortfall is used up or every row has been visited.
                for (short i = 0; delkaNNChybPresc > 0; i++)
                {
                    if (i >= rows.Length)
                    {
                        break;
                    }
                    DateTime datum_aktPresc = Convert.ToDateTime(rows[i]["datum"]);
                    // In split passes, rows dated on the other type of day are skipped, so each
                    // pass offsets only its own overtime.
                    if (typ != "dohromady")
                    {
                        var str_smena_presc = Funkce.PracdnySvatky.Get(zam.Os_cislo, zam.PracPom.Cislo_pom, datum_aktPresc, datum_aktPresc, new DateTime(datum_aktPresc.Year, datum_aktPresc.Month, 1));
                        if (!DochazkaFunkce.DenIsPracNeprac(Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref str_smena_presc, datum_aktPresc), typ))
                        {
                            continue;
                        }
                    }
                    long prescDelka = (long)rows[i]["delka"]; //konstrukce je zde jinak kvůli doplnění chyběících přesčasů
                    long prescZust = delkaNNChybPresc - prescDelka;
                    if (prescZust > 0)
                    {
                        rows[i]["delka"] = 0;
                        delkaNNChybPresc = prescZust;
                    }
                    else
                    {
                        rows[i]["delka"] = prescDelka - delkaNNChybPresc;
                        delkaNNChybPresc = 0;
                    }
                }
                if (delkaNNChybPresc > 0)
                {
                    // In the weekend-only working-day pass, any remaining shortfall is then taken
                    // from rows flagged svatek, i.e. weekend overtime.
                    if (ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU == PrescasyMimoPlanSmenuType.JenVikend && typ == "prac")
                    {
                        foreach (DataRow dataRow in prescasy.Select("svatek=true"))
                        {

                            var prescDel = Convert.ToInt32(dataRow["delka"]);
                            if (prescDel > delkaNNChybPresc)
                            {
                                dataRow["delka"] = prescDel - delkaNNChybPresc;
                                delkaNNChybPresc = 0;
                                break;
                            }
                            else
                            {
                                dataRow["delka"] = 0;
                                delkaNNChybPresc = delkaNNChybPresc - prescDel;
                            }
                        }
                    }

                    if (delkaNNChybPresc > 0)
                    {

                        // Whatever shortfall is left becomes a negative row. The date steps back
                        // from the last evaluated day to the latest day that has a non-holiday
                        // shift, but stops at day 1. Example: a month ending on Sunday the 31st
                        // lands on Friday the 29th if that is a working day.
                        var row_add_zbytek = prescasy.Rows.Add();
                        datum_temp = datum_temp.AddDays(-1);

                        while (datum_temp.Day > 1)
                        {

                            Funkce.StrDelkySmen smZbyt = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref str, datum_temp);
                            if (smZbyt.Delka > 0 && (!smZbyt.Svatek))
                            {
                                break;
                            }
                            datum_temp = datum_temp.AddDays(-1);
                        }

                        row_add_zbytek["datum"] = datum_temp;
                        // The minutes are negative; _zpracPrescasy later nets negative rows
                        // against positive overtime.
                        row_add_zbytek["delka"] = delkaNNChybPresc * (-1);
                        row_add_zbytek["prac_str"] = zam.PracPom.Prac_str;
                        // The remainder row is flagged svatek only in the non-working-day pass.
                        if (typ == "dohromady")
                        {
                            row_add_zbytek["svatek"] = false;
                        }
                        else if (typ == "neprac")
                        {
                            row_add_zbytek["svatek"] = true;
                        }
                        else if (typ == "prac")
                        {
                            row_add_zbytek["svatek"] = false;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Runs the current-month pass first and the pass with earlier overtime second, filling
        /// "prescasy_aktualni" and then "prescas" in the shared dataset.
        /// </summary>
        public static void ZjistiPrescasy(PrescasyZdrojVolani zdroj, ref StrZam zam, ref Funkce.StrPracdnySvatky str, ref TDataSet ds, DateTime prvni, DateTime posledni)
        {
            ZjistiPrescasy(zdroj, ref zam, ref str, ref ds, prvni, posledni, false);
            ZjistiPrescasy(zdroj, ref zam, ref str, ref ds, prvni, posledni, true); 
        }
        #region právograd

        /// <summary>
        /// Turns overtime rows into records. The source table depends on ZpusobZpracPrescasu: the
        /// dataset's "prescas", overtime already paid from Prescasy.GetPrescasy, or the
        /// split-overtime table. Minutes of the full-time versus part-time fund difference are
        /// moved out of overtime first into lst_hodNadFond. Negative rows are netted against
        /// positive ones. The rest is grouped by day type and workplace and mapped to wage codes in
        /// lst_prescasy. With jen_zaklad_prescasu there is no fund deduction and every group uses
        /// KodPrescNepl.
        /// </summary>
        private static void _zpracPrescasy(ref StrZam zam, ref Funkce.StrPracdnySvatky str, ref TDataSet ds, DateTime dtPrvni, DateTime dtPosledni,
            ref List<StrDchSumace> lst_hodNadFond, ref List<StrDchSumace> lst_prescasy, bool jen_zaklad_prescasu = false)
        {
            lst_hodNadFond = new List<StrDchSumace>();
            lst_prescasy = new List<StrDchSumace>();
            DataTable prescasy;
            bool preskasyProplacet = false;
            bool seradit = true;
            // Minutes of the full-time versus part-time difference that OdecistNadFondOdPrescasu
            // still has to take out of overtime.
            int prescasyVBuducim = 0;
            if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.BezPrescasu)
            {
                return;
            }
            prescasy = ds.Tables["prescas"];
            {
                if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrevest)
                {
                    return;                                                                                                                 //se hned vraci
                }
                else if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet)
                {
                    // In the pay-at-end-of-period mode, before the period ends: if employment ends
                    // this month only the fund difference is computed and the table is left
                    // unsorted; otherwise paid overtime is loaded instead. At the end of the
                    // period the dataset's "prescas" is used. A null end date makes both
                    // comparisons false.
                    PrescasyVyrovavaciObdobi vo = new PrescasyVyrovavaciObdobi(ref zam, dtPrvni);
                    if (!vo.IsKonecVO(dtPrvni))
                    {
                        if (zam.PracPom.Datum_ukonc <= dtPosledni && zam.PracPom.Datum_ukonc >= dtPrvni)
                        {
                            prescasyVBuducim = (int)(RozdilMeziPlnymAZkracUvazkem(ref zam, dtPrvni) * 60);
                            seradit = false;
                        }
                        else
                        {
                            prescasy = Prescasy.GetPrescasy(dtPrvni, zam.Os_cislo, zam.PracPom.Cislo_pom);
                            preskasyProplacet = true;
                        }
                    }
                    if (seradit)
                    {
                        prescasyVBuducim = (int)(RozdilMeziPlnymAZkracUvazkem(ref zam, dtPrvni) * 60);
                    }
                }
                else if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekPrevest ||
                        zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekZahod ||
                        zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit)
                {
                    prescasy = Prescasy.GetPrescasy(dtPrvni, zam.Os_cislo, zam.PracPom.Cislo_pom);
                    preskasyProplacet = true;
                    if (zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny > 0)
                    {
                        prescasyVBuducim = (int)(RozdilMeziPlnymAZkracUvazkem(ref zam, dtPrvni) * 60);     //rozdíl převádím na minuty
                    }
                }
                else if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas ||
                         zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescasDoplnZMinulaPrevodZapornych)
                {
                    if (zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny > 0)
                    {
                        prescasyVBuducim = (int)(RozdilMeziPlnymAZkracUvazkem(ref zam, dtPrvni) * 60);     //rozdíl převádím na minuty
                    }
                }
                //přesčasy se vybírají do fondu i z minula AKTUALNÍ MĚS
                else if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
                {
                    // Start of the window of recent overtime, e.g. PrescasyDelka 3 and a month
                    // starting 1 March give 1 January. If employment ends this month the start is
                    // the maximum date, so nothing is removed.
                    DateTime ad_od = dtPrvni.AddMonths(zam.ParametryDochazky.PrescasyDelka * (-1) + 1);
                    if (zam.PracPom.Datum_ukonc <= dtPosledni && zam.PracPom.Datum_ukonc >= dtPrvni)
                    {
                        ad_od = DateTime.MaxValue.Date;
                    }
                    if (zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny > 0)
                    {
                        prescasyVBuducim = (int)(RozdilMeziPlnymAZkracUvazkem(ref zam, dtPrvni) * 60);     //rozdíl převádím na minuty
                    }
                    if (!jen_zaklad_prescasu)
                    {
                        // Rows from the window start on are removed from both dataset tables,
                        // which changes the shared state later steps read. Paid overtime per day
                        // then replaces them as the source.
                        ds.Tables["prescas"].RemoveRows("datum>=#" + ad_od.Date.ToString("s") + "#");
                        ds.Tables["prescasy_aktualni"].RemoveRows("datum>=#" + ad_od.Date.ToString("s") + "#");
                        prescasy = _uprTable(RozdeleniPrescasu.GetPrescasyPodnech(PrescasyZdrojVolani.Zpracovani, dtPrvni, zam.Os_cislo, zam.PracPom.Cislo_pom));
                        preskasyProplacet = true;
                    }
                    else
                    {
                        prescasy = ds.Tables["prescasy_aktualni"];
                    }
                }
                else
                {
                    // In the remaining modes, JenEvidovat returns with no records; otherwise the
                    // dataset's "prescas" is used.
                    if (zam.ParametryDochazky.CoSHodinamiNadFond == CoSHodinamiNadFond.JenEvidovat) //nevznika plus na fondu
                    {
                        return;
                    }
                }
            }
            // A date-sorted copy is taken so that the fund deduction and netting below consume
            // rows chronologically.
            if (seradit)
            {
                prescasy.DefaultView.Sort = "datum ASC";
                prescasy = prescasy.DefaultView.ToTable();
            }
            DataTable dt_print = new DataTable();
            dt_print.Columns.Add("indikace", typeof(string));
            dt_print.Columns.Add("prac_str", typeof(string));
            dt_print.Columns.Add("delka", typeof(long));
            dt_print.Columns.Add("indik_obd", typeof(string));
            string find = "";
            DataRow[] rows;
            List<StrDchSumace> lst = new List<StrDchSumace>();

            // Negative rows are netted against positive rows in order. Example: total -90 with
            // positive rows of 60 and 50 leaves 0 and 20. Then all rows at or below zero,
            // including the negative ones, are removed. With no negative rows nothing changes.
            var selectDpt4 = prescasy.Select("delka<0");
            int prescasyHodinyToPrev = 0;
            foreach (var row in selectDpt4)
            {
                prescasyHodinyToPrev += Convert.ToInt32(row["delka"]);      // pokud jsou v minulém roce odfajfkovány neodpracované hodiny, je třeba nyní odfajfkovat přesčas v tomto roce
            }
            if (prescasyHodinyToPrev < 0)
            {

                var selectDpt = prescasy.Select("delka>0");
                if (selectDpt.Length > 0)
                {
                    for (int i = 0; i < selectDpt.Length && prescasyHodinyToPrev < 0; i++)
                    {
                        int deltaPresc = Convert.ToInt32(selectDpt[i]["delka"]);
                        if (deltaPresc + prescasyHodinyToPrev >= 0)
                        {
                            selectDpt[i]["delka"] = deltaPresc + prescasyHodinyToPrev;
                            prescasyHodinyToPrev = 0;
                        }
                        else
                        {
                            selectDpt[i]["delka"] = 0;
                            prescasyHodinyToPrev = deltaPresc + prescasyHodinyToPrev;
                        }
                    }
                }
                selectDpt = prescasy.Select("delka<=0");
                foreach (var row in selectDpt) //vymazání nulových řádků
                {
                    prescasy.Rows.Remove(row);
                }
            }
            DateTime dtMin = dtPrvni;
            if (prescasy.Rows.Count > 0)
            {
                // The planning calendar starts at the earliest overtime date, so holiday lookups
                // cover earlier months too.
                PlanovaciKalendar p = new PlanovaciKalendar((DateTime)prescasy.AsEnumerable().Min(aa => aa.Field<DateTime>("datum"))); // nutné načíst od nejstarší VO kvůli svatkům
                for (int ip = 0; ip < prescasy.Rows.Count; ip++)
                {
                    string ps = "";
                    DateTime dt = new DateTime();
                    int delka = 0;
                    bool isSvatek = false;
                    DataRow rowApr = prescasy.Rows[ip];
                    ps = (string)rowApr["prac_str"];
                    dt = (DateTime)rowApr["datum"];
                    delka = Convert.ToInt32(rowApr["delka"]);
                    // Paid-overtime tables carry "co", where 2 means holiday as set by _uprTable;
                    // other tables carry a boolean "svatek" column.
                    if (preskasyProplacet)
                    {
                        isSvatek = Convert.ToInt32(rowApr["co"]) == 2;
                    }
                    else
                    {
                        isSvatek = (bool)rowApr["svatek"];
                    }
                    // Outside the MimoSmenu mode, a row flagged as holiday is reclassified unless
                    // the calendar marks the date as a holiday, weekend holidays included.
                    if (isSvatek && ParametryDochazky.PRESCASY_MIMO_PLAN_SMENU != PrescasyMimoPlanSmenuType.MimoSmenu && !p.JeSvatekVcetneVikendoveho(dt))
                    {
                        isSvatek = false;
                    }
                    if (!jen_zaklad_prescasu)
                    {
                        // Fund-difference minutes are taken out of this row before classification.
                        // Example: 120 to move with rows of 90 and 60 leaves 0 and 30, and 120
                        // minutes are gathered per workplace in lst.
                        OdecistNadFondOdPrescasu(zam.Os_cislo, zam.PracPom.Cislo_pom, ps, ref prescasyVBuducim, ref delka, ref lst);
                    }
                    // Classification order is holiday, Saturday, Sunday, then working day, so a
                    // holiday on a weekend counts as holiday.
                    if (isSvatek)
                    {
                        find = "svatek";
                    }
                    else if (dt.DayOfWeek == DayOfWeek.Saturday)
                    {
                        find = "sobota";
                    }
                    else if (dt.DayOfWeek == DayOfWeek.Sunday)
                    {
                        find = "nedele";
                    }
                    else
                    {
                        find = "prac";
                    }
                    string indik_obd = "a";
                    if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
                    {
                        // In the split mode, rows dated before the processed month are marked "m"
                        // so that the _n wage codes are used for them.
                        indik_obd = (dt < dtPrvni) ? "m" : "a";     //určuje zda se jedná přesčas v minulém měsíci - bude poté převáděn jinak
                    }
                    // Rows are grouped by day type, workplace and month marker, summing minutes.
                    rows = dt_print.Select("indikace='" + find + "' and prac_str='" + ps + "' and indik_obd='" + indik_obd + "'");
                    if (rows.Length != 0)
                    {
                        rows[0]["delka"] = Unbox.ToInt32(rows[0]["delka"]) + delka;
                    }
                    else
                    {
                        var row_add = dt_print.Rows.Add();
                        row_add["indikace"] = find;
                        row_add["prac_str"] = ps;
                        row_add["delka"] = delka;
                        row_add["indik_obd"] = indik_obd;
                    }
                }
            }
            // lst holds minutes in Hodiny until here. Each nonzero entry is converted to hours
            // under KodNadHodiny, e.g. 120 becomes 2, and only positive values are kept.
            for (int ic = 0; ic < lst.Count; ic++)
            {
                StrDchSumace zazn = lst[ic];
                if (zazn.Hodiny != 0)
                {

                    zazn.Kod = zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny;
                    zazn.Dny = null;
                    zazn.Dat_od = null;
                    zazn.Dat_do = null;
                    zazn.Datum = dtPrvni;
                    zazn.Hodiny = (decimal)((float)zazn.Hodiny.Value / 60f);
                    if (zazn.Hodiny > 0)
                    {
                        lst_hodNadFond.Add(zazn);
                    }

                }
            }


            // Prescasy.ZaokrouhliPrescasy rounds the grouped minutes in the "delka" column in
            // place before codes are chosen.
            Prescasy.ZaokrouhliPrescasy(PrescasyZdrojVolani.Zpracovani, ref dt_print, zam.Os_cislo, zam.PracPom.Cislo_pom, dtPrvni.PrvniDen(), "delka");
            for (int ic = 0; ic < dt_print.Rows.Count; ic++)
            {
                int kod_zalozni = 0;
                DataRow zaznPres = dt_print.Rows[ic];
                string prac_str = (string)zaznPres["prac_str"];
                long delka = (long)zaznPres["delka"];
                string indik_obd = zaznPres["indik_obd"].ToString();
                if (delka != 0)
                {
                    decimal sumHodiny = (decimal)(delka / 60f);
                    // Code choice: the base pass uses KodPrescNepl; the split mode's earlier-month
                    // groups use the _n codes; everything else uses the code of its day type,
                    // where the Saturday and Sunday codes depend on the month and company. A group
                    // matching none keeps code 0.
                    if (jen_zaklad_prescasu)
                    {
                        kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPrescNepl;
                    }
                    else if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl && indik_obd == "m")
                    {
                        if (zaznPres["indikace"].ToString() == "sobota")
                        {
                            kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescSobota_n;
                        }
                        else if (zaznPres["indikace"].ToString() == "nedele")
                        {
                            kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescNedele_n;
                        }
                        else if (zaznPres["indikace"].ToString() == "prac")
                        {
                            kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescBezny_n;
                        }
                        else if (zaznPres["indikace"].ToString() == "svatek")
                        {
                            kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescSvatek_n;
                        }
                    }
                    else if (zaznPres["indikace"].ToString() == "sobota")
                    {
                        kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescSobota(dtPrvni, zam.IdPodniku);
                    }
                    else if (zaznPres["indikace"].ToString() == "nedele")
                    {
                        kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescNedele(dtPrvni, zam.IdPodniku);
                    }
                    else if (zaznPres["indikace"].ToString() == "prac")
                    {
                        kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescBezny;
                    }
                    else if (zaznPres["indikace"].ToString() == "svatek")
                    {
                        kod_zalozni = zam.ParametryDochazky.ParametryPrenosu.KodPriplPrescSvatek;
                    }

                    StrDchSumace zazn = new StrDchSumace();
                    zazn.Os_cislo = zam.Os_cislo;
                    zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                    zazn.Prac_str = prac_str;
                    zazn.Kod = kod_zalozni;
                    zazn.Hodiny = sumHodiny;
                    zazn.Dny = null;
                    zazn.Dat_od = null;
                    zazn.Dat_do = null;
                    zazn.Datum = dtPrvni;
                    // Only positive hours become records, so a group whose minutes are negative
                    // after rounding is dropped.
                    if (sumHodiny > decimal.Zero)
                    {
                        lst_prescasy.Add(zazn);
                    }
                }
            }
        }

        /// <summary>
        /// Copies rows with a nonzero "proplatit" into a table with co, datum, delka and prac_str,
        /// taking delka from "proplatit". co is 2 when svatek is true, and 1 when it is false or
        /// null.
        /// </summary>
        private static DataTable _uprTable(DataTable prescasy)
        {
            DataTable table = new DataTable();
            table.Columns.Add("co", typeof(int));
            table.Columns.Add("datum", typeof(DateTime));
            table.Columns.Add("delka", typeof(int));
            table.Columns.Add("prac_str", typeof(string));
            for (int i = 0; i < prescasy.Rows.Count; i++)
            {
                var nn = prescasy.Rows[i]["proplatit"];
                if (nn != DBNull.Value && Convert.ToInt32(nn) != 0)
                {

                    DataRow row = table.Rows.Add();
                    row["datum"] = prescasy.Rows[i]["datum"];
                    row["prac_str"] = prescasy.Rows[i]["prac_str"];
                    row["delka"] = prescasy.Rows[i]["proplatit"];
                    if (prescasy.Rows[i]["svatek"] != DBNull.Value)
                    {
                        row["co"] = Convert.ToBoolean(prescasy.Rows[i]["svatek"]) ? 2 : 1;
                    }
                    else
                    {
                        row["co"] = 1;
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Moves up to rozdil minutes from an overtime row into the per-workplace entry of zazn.
        /// Both counters decrease by the amount moved, e.g. rozdil 120 and delka 90 give delka 0,
        /// rozdil 30 and 90 added. Hodiny holds minutes here; the caller converts them to hours.
        /// </summary>
        private static void OdecistNadFondOdPrescasu(decimal os_cislo, short cislo_pom, string prac_str, ref int rozdil, ref int delka, ref List<StrDchSumace> zazn)
        {
            int o = 0;
            if (rozdil == 0)
            {
                return;
            }
            // When rozdil equals delka the else branch runs, and both end at 0.
            if (rozdil < delka)
            {
                delka = delka - rozdil;
                o = rozdil;
                rozdil = 0;
            }
            else
            {
                rozdil = rozdil - delka;
                o = delka;
                delka = 0;
            }
            bool nalezeno = false;

            for (int ic = 0; ic < zazn.Count; ic++)
            {
                StrDchSumace zazGet = zazn[ic];
                if (zazGet.Prac_str == prac_str)
                {
                    if (!zazGet.Hodiny.HasValue)
                    {
                        zazGet.Hodiny = 0;
                    }
                    zazGet.Hodiny += (decimal)o;
                    zazn[ic] = zazGet;
                    nalezeno = true;
                    break;
                }
            }
            if (!nalezeno)
            {
                StrDchSumace zaz = new StrDchSumace();
                zaz.Os_cislo = os_cislo;
                zaz.Cislo_pom = cislo_pom;
                zaz.Prac_str = prac_str;
                zaz.Hodiny = (decimal)o;
                zazn.Add(zaz);
            }
        }

        /// <summary>
        /// Určí začátek období pro výpočet rozdílu mezi plným a zkráceným úvazkem
        /// </summary>
        /// <param name="zam">struktura </param>
        /// <param name="dtPrvni">DateTime nejvzdálenějšího data</param>
        private static void _intervalProRozdilMeziPlnymAZkracUvazkem(ref StrZam zam, DateTime dtPrvni, ref DateTime ad_od)
        {
            // The split mode starts PrescasyDelka months back, e.g. 3 months from 1 April gives 1
            // January. Other modes start at the balancing period's start and fall back to dtPrvni
            // when that is the default date.
            if (zam.ParametryDochazky.ParametryPrenosu.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
            {
                ad_od = dtPrvni.AddMonths(zam.ParametryDochazky.PrescasyDelka * (-1));
            }
            else
            {
                PrescasyVyrovavaciObdobi vo = new PrescasyVyrovavaciObdobi(ref zam, dtPrvni);
                ad_od = vo.ZacVO;
                if (ad_od == (new DateTime()))
                {
                    ad_od = dtPrvni;
                }
            }
        }

        /// <summary>
        /// Navazuje na rozdílu zkrácený a plný úvazek, pak je v subr. příslušná odečítka 
        /// </summary>
        /// <param name="zam">struktura</param>
        /// <param name="dtPrvni">Dtm nejvzdálenějšího data</param>
        private static decimal RozdilMeziPlnymAZkracUvazkem(ref StrZam zam, DateTime dtPrvni)
        {
            // Returns the hours by which a full-time fund exceeds the employee's own fund, summed
            // month by month from the period start through dtPrvni and floored at zero. The
            // comparison fund is the planned shift fund when Pf_jiny is positive, otherwise
            // calendar 1 with shift 0. Example: full 168 and own 126 give 42, which callers
            // multiply by 60 into 2520 minutes. A zero KodNadHodiny returns 0.
            if (zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny == 0)
            {
                return 0;
            }
            DateTime _prescKVO = new DateTime();
            //volba vyr. období by z důvodu proplácení přesčasu kdy je zrušen případný kom. VO neměla mít v parametrech či v jiném než měsíčním rozměru vliv 
            _intervalProRozdilMeziPlnymAZkracUvazkem(ref zam, dtPrvni, ref _prescKVO);
            Funkce.StrPracdnySvatky smenaPlna = new Funkce.StrPracdnySvatky();
            Funkce.StrPracdnySvatky smenaZkr = new Funkce.StrPracdnySvatky();
            Funkce.Prac_pom pp = new Funkce.Prac_pom();
            decimal rozdil = 0;
            decimal asolFondZkr = 0;
            DateTime actualDate = _prescKVO;
            DateTime mesicPosledni = actualDate.PosledniDen().Date;

            while (actualDate <= dtPrvni)
            {
                Prac_pom.Get_kal_smena_uvazky(zam.Os_cislo, zam.PracPom.Cislo_pom, actualDate, out short? typ_kal, out short? smena, out decimal? hod_uvazek, out decimal? zak_uvazek);
                // Months with no calendar type for the employment add nothing to either fund.
                if (typ_kal != null)
                {
                    DateTime smenaOd = actualDate;
                    DateTime smenaDo = mesicPosledni;
                    // The month is clipped to the employee's start and exit dates; null dates make
                    // these comparisons false, so they leave the bounds unchanged.
                    if (zam.Datum_nastupu > actualDate) smenaOd = zam.Datum_nastupu.Value;
                    if (zam.Datum_vystupu < mesicPosledni) smenaDo = zam.Datum_vystupu.Value;
                    // A month emptied by the clipping adds nothing.
                    if (smenaOd <= smenaDo)
                    {
                        smenaZkr = Funkce.PracdnySvatky.Get(smenaOd, smenaDo, typ_kal, smena, zak_uvazek, hod_uvazek);
                        if (smenaZkr.Prhod != null)
                        {
                            asolFondZkr += (decimal)smenaZkr.Prhod;
                        }
                        if (smenaZkr.Svhod != null)
                        {
                            asolFondZkr += (decimal)smenaZkr.Svhod;
                        }
                        if (zam.ParametryDochazky.Pf_jiny > 0)
                        {
                            decimal p;
                            decimal s;
                            AlriDor.Funkce.PlanovaniSmenFunkce.Fond(zam.Os_cislo, zam.PracPom.Cislo_pom, smenaOd, smenaDo,
                                true, out p, out s);
                            rozdil += p;
                            rozdil += s;
                        }
                        else                                        //plný úvazek
                        {
                            smenaPlna = Funkce.PracdnySvatky.Get(smenaOd, smenaDo, 1, 0, zak_uvazek, zak_uvazek);
                            if (smenaPlna.Prhod != null)
                            {
                                rozdil += (decimal)smenaPlna.Prhod;
                            }
                            if (smenaPlna.Svhod != null)
                            {
                                rozdil += (decimal)smenaPlna.Svhod;
                            }
                        }
                    }
                }
                // The loop steps by whole months from the start date and stops after the month
                // that reaches dtPrvni.
                actualDate = actualDate.AddMonths(1);
                mesicPosledni = actualDate.PosledniDen().Date;
            }
            decimal rozdilPl = rozdil - asolFondZkr;
            if (rozdilPl < 0)
            {
                rozdilPl = 0;
            }
            return rozdilPl;
        }

        #endregion
        #endregion

        /// <summary>
        /// Entry point for one employment and month. Its order matters: overtime rows are built
        /// before overtime records, which are built before worked time. Worked time comes before
        /// absences, which add to it. Both rounding steps follow, and only then are the worked-time
        /// and overtime lists written. The day correction reads rows already stored. Any exception
        /// is rethrown with the personal and employment numbers.
        /// </summary>
        public static void ZpracujZamestnance(ref ParametryDochazky pd, decimal os_cislo, short cislo_pom, DateTime obd, ref StrParDochazkyPrenos parPrenos)
        {
            try
            {
                DateTime prvni = obd;
                // The range ends at the last minute of the month, so filters by date and time
                // include the whole final day.
                DateTime posledni = prvni.PosledniDenMinuta();
                DateTime dtOd = prvni;
                DateTime dtDo = posledni;
                bool konecVyrObdobi = false;
                StrZam zam = new StrZam();
                DochazkaFunkce dochFunc = new DochazkaFunkce();               
                dochFunc.NaplnStrukturuStrZam(obd, os_cislo, cislo_pom, ref zam);
                int? stravne_kod = null;
                string typPrisp = string.Empty;
                // In the SR variant a meal item depends on the employee's stravovani type: "p"
                // uses the contribution code, "a" the meal code, and any other value leaves the
                // code null, so no meal record is written.
                if (Zakaznik.IsSR())
                {
                    typPrisp = Pracovnik.GetStravovani(zam.Os_cislo);
                    if (typPrisp == "p")
                    {
                        stravne_kod = StravnyPrispKod(zam);
                    }
                    else if (typPrisp == "a")
                    {
                        stravne_kod = StravneKod(zam);
                    }
                }
                else
                {
                    stravne_kod = StravneKod(zam);
                }
                PrescasyVyrovavaciObdobi vo = new PrescasyVyrovavaciObdobi(ref zam, obd);
                konecVyrObdobi = vo.IsKonecVO(obd);
                // With a weekly balancing period, only the overtime calculation uses the range
                // from the start of the period to its end; the other steps keep the month.
                if (vo.Jednotka == VYROVNAVACI_OBDOBI_TYP.TYDENNI)
                {
                    dtOd = vo.Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO.Start;
                    dtDo = vo.Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO.End;
                }
                // Deletion happens before the ProvadetPrenos check. An employee who no longer
                // qualifies has the month's records removed and nothing new written. Vyrobak
                // deletion is limited to rows created under _vytvoril.
                Dch_Sumace.DbDelete(os_cislo, cislo_pom, prvni);
                if(ParametryDochazky.ZAPIS_DOCHAZKY == ZPUSOB_PRENOSU_DOCHAZKY.ZapisDchSumaceVyrobak)                                            //smaže i když je zrušená docházka
                {
                    Vyrobak.DeleteSlObdobi(os_cislo, cislo_pom, prvni, _vytvoril);
                }
                Dch_kody_suma.Delete(os_cislo, cislo_pom, prvni);

                if (!ProvadetPrenos(os_cislo, cislo_pom))
                {
                    return;
                }

                // Loads the employee's transfer parameters into zam and parPrenos; the code
                // selections below rely on them.
                ParametryDochazky.GetParametryPrenosuZam(obd, ref zam, ref parPrenos);
                Funkce.PracdnySvatky pp = new Funkce.PracdnySvatky(prvni, posledni, prvni, zam.PracPom.Typ_kal, zam.PracPom.Smena, zam.PracPom.Zak_uvazek, zam.PracPom.Hod_uvazek);
                Funkce.StrPracdnySvatky str = pp.Get();
                TDataSet ds = new TDataSet();
                TDataTable sumace = null;

                // Fills the dataset tables used by every later step; the returned table feeds the
                // daily reporting step.
                if (ParametryDochazky.NOVY_VYPOCET_PRESTAVEK)
                {
                    List<StrSmena> smenyList;
                    sumace = Dochazka.GetSumaciNew(prvni, posledni, ref zam, true, ref ds, false, false, false, out smenyList);
                }
                else
                {
                    sumace = Dochazka.GetSumaci(prvni, posledni, ref zam, true, ref ds, false, false);
                }
                List<StrDchSumace> str_dch_zazn_odprac, lst_hodNadFond, lst_prescasy, lst_prescasyZaklad;

                lst_hodNadFond = new List<StrDchSumace>();
                lst_prescasyZaklad = new List<StrDchSumace>();
                // The split mode first runs a base pass on "prescasy_aktualni" only, keeping its
                // records with KodPrescNepl in lst_prescasyZaklad. It then clears that table so
                // the main pass fills it again. The base pass's fund list is discarded just below.
                if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl) //musí se KOMPLET zpracovat 
                {
                    ZjistiPrescasy(PrescasyZdrojVolani.Zpracovani, ref zam, ref str, ref ds, dtOd, dtDo, false);
                    _zpracPrescasy(ref zam, ref str, ref ds, prvni, posledni, ref lst_hodNadFond, ref lst_prescasyZaklad, true);
                    ds.Tables["prescasy_aktualni"].Clear();
                }
                ZjistiPrescasy(PrescasyZdrojVolani.Zpracovani, ref zam, ref str, ref ds, dtOd, dtDo);
                lst_hodNadFond = new List<StrDchSumace>();
                lst_prescasy = new List<StrDchSumace>();
                _zpracPrescasy(ref zam, ref str, ref ds, prvni, posledni, ref lst_hodNadFond, ref lst_prescasy);

                str_dch_zazn_odprac = new List<StrDchSumace>();

                // Runs after _zpracPrescasy because it reads the overtime records and the overtime
                // tables that the earlier steps changed.
                _zpracOdpracDobu(ref zam, ref ds, prvni, posledni, konecVyrObdobi, ref str_dch_zazn_odprac, lst_prescasy);
                _zpracPriplatky(ref pd, ref zam, ref ds, prvni, posledni);
                _zpracPraceSv(prvni, ref zam);

                List<StrDchSumace> str_abs = new List<StrDchSumace>();
                // Absences follow worked time because code 53 absences add to the worked-time
                // list. Both rounding steps need both lists complete.
                _zpracAbsence(ref pd, ref zam, ref ds, ref str, prvni, posledni, ref str_dch_zazn_odprac, ref str_abs);
                _zaokrouhlitVykazNaFond(ref str_dch_zazn_odprac, ref str_abs, ref zam, str);
                _zaokrouhlitOdprac(prvni, ref zam, ref str_dch_zazn_odprac);

                // Worked time is written here. In Vyrobak mode each record goes to Vyrobak, and
                // Dch_Sumace receives the records grouped by key with days, hours and amount
                // summed, so duplicate keys become one row. Otherwise each record is inserted as
                // it is.
                if (ParametryDochazky.ZAPIS_DOCHAZKY == ZPUSOB_PRENOSU_DOCHAZKY.ZapisDchSumaceVyrobak)
                {
                    for (int v = 0; v < str_dch_zazn_odprac.Count; v++)
                    {
                        Vyrobak.Insert(str_dch_zazn_odprac[v], _vytvoril);
                    }

                    List<StrDchSumace> _plna_hodina_zprac = str_dch_zazn_odprac.GroupBy(c => new { c.Os_cislo, c.Cislo_pom, c.Prac_str, c.Kod, c.Dat_od, c.Dat_do, c.Datum })
                    .Select(gcs => new StrDchSumace
                    {
                        Os_cislo = gcs.Key.Os_cislo,
                        Cislo_pom = gcs.Key.Cislo_pom,
                        Kod = gcs.Key.Kod,
                        Prac_str = gcs.Key.Prac_str,
                        Dat_od = gcs.Key.Dat_od,
                        Dat_do = gcs.Key.Dat_do,
                        Dny = gcs.Sum(w => w.Dny),
                        Hodiny = gcs.Sum(w => w.Hodiny),
                        Castka = gcs.Sum(w => w.Castka),
                        Datum = gcs.Key.Datum
                    }).ToList();
                    for (int v = 0; v < _plna_hodina_zprac.Count; v++)
                    {
                        var sumace_new = _plna_hodina_zprac[v];
                        Dch_Sumace.DbInsert(ref sumace_new);
                    }
                }
                else
                {
                    for (int v = 0; v < str_dch_zazn_odprac.Count; v++)
                    {
                        StrDchSumace zp = str_dch_zazn_odprac[v];
                        Dch_Sumace.DbInsert(ref zp);
                    }
                }
                // Records for hours above the fund, for overtime and for base overtime go through
                // dbZapis, so they also reach Vyrobak in that mode.
                for (int v = 0; v < lst_hodNadFond.Count; v++)
                {
                    dbZapis(lst_hodNadFond[v]);
                }

                for (int v = 0; v < lst_prescasy.Count; v++)
                {
                    dbZapis(lst_prescasy[v]);
                }

                for (int v = 0; v < lst_prescasyZaklad.Count; v++)
                {
                    dbZapis(lst_prescasyZaklad[v]);
                }
                _zpracPohotovosti(ref zam, ref ds, ref str, prvni, posledni);

                _zpracStravenky(stravne_kod, typPrisp, ref zam, ref ds, ref str, prvni, posledni);

                if (zam.ParametryDochazky.FondExp)
                {

                    _zpracDenniVykazani(ref zam, sumace, prvni, posledni);
                }

                // Per-code attendance sums from "sumace_kody" are stored for the month.
                Zapis_dch_kody_suma(ref zam, ref ds, prvni);

                // The day correction reads the month's rows that were just stored, so it must
                // follow all inserts above.
                if (Parametry.ParametrCti("DorovnaniDnu") == "a")
                {
                    UpravaZaokrouhleniDnu(ref zam, prvni, str);
                }

                AlriDor.Dochazka.Vyrobak.PrenosDoVyrobaku(zam, prvni);

                _ostatni(stravne_kod, ref zam, ref str, ref  ds, prvni, posledni, konecVyrObdobi, ref str_dch_zazn_odprac, lst_prescasy);
                Organizer.DochazkaVypocet(zam.Os_cislo, zam.PracPom.Cislo_pom, prvni);
            
            }
            catch (Exception ex)
            {
                // The original exception is kept as inner, and the message names the employment
                // that failed.
                throw new Exception("Při zpracování zam. s os. číslem " + os_cislo + " a č.p. " + cislo_pom + " došlo k chybě", ex);
            }
        }

        /// <summary>
        /// When worked hours (excluding KodNadHodiny) plus absence hours lie within 0.03 of the
        /// month fund, the difference is added to one record so the totals match the fund exactly.
        /// Example: fund 168 and total 167.98 add 0.02. The worked list is replaced by a copy
        /// sorted by code and then by hours descending, and its first eligible record gets the
        /// difference. If none has hours, the first absence with hours gets it.
        /// </summary>
        private static void _zaokrouhlitVykazNaFond(ref List<StrDchSumace> ast_odprac, ref List<StrDchSumace> ast_abs, ref StrZam zam, Funkce.StrPracdnySvatky str)
        {
            decimal form = (str.Prhod ?? 0) + (str.Svhod ?? 0);
            var kodNadFond = zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny;
            decimal totalOdprac = ast_odprac.Where(aa => !(aa.Kod == kodNadFond)).Sum(aa => aa.Hodiny) ?? 0;
            decimal totalNeprac = ast_abs.Sum(aa => aa.Hodiny) ?? 0;
            var diff = totalOdprac + totalNeprac;
            if (Math.Abs(form - diff) <= 0.03M)
            {
                decimal toAdd = form - diff;
                ast_odprac = ast_odprac.OrderBy(aa => aa.Kod).ThenByDescending(aa => aa.Hodiny).ToList();
                for (int i = 0; i < ast_odprac.Count; i++)
                {
                    var vv = ast_odprac[i];
                    if (vv.Kod != zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny && vv.Hodiny.HasValue)
                    {
                        vv.Hodiny = ast_odprac[i].Hodiny.Value + toAdd;
                        ast_odprac[i] = vv;
                        toAdd = 0;
                        break;
                    }
                }
                if (toAdd != 0)
                {
                    if (ast_abs.Where(aa => aa.Hodiny.HasValue).Count() > 0)
                    {
                        int index = ast_abs.FindIndex(aa => aa.Hodiny.HasValue);
                        var vv = ast_abs[index];
                        vv.Hodiny = ast_abs[index].Hodiny.Value + toAdd;
                        ast_abs[index] = vv;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds the total worked minutes to the nearest multiple of the unit configured for the
        /// employment kind. The difference is taken from the first record with hours. Example: unit
        /// 15 and 487 minutes give 480, so 7 minutes come off that record. Math.Round uses its
        /// default to-even midpoint rule. With nonzero contract hours, that record's days drop by
        /// the difference in hours divided by the contract hours.
        /// </summary>
        private static void _zaokrouhlitOdprac(DateTime obdobi, ref StrZam zam, ref List<StrDchSumace> lst_odprac)
        {
            UPRAVA_HODIN_TYP row = DochazkaFunkce.NajdiZaokrouhleniProDruhPom(Prac_pom.Get_druh_pom_j(zam.Os_cislo, zam.PracPom.Cislo_pom, obdobi));
            if (row == null)
            {
                return;
            }

            if (row.odprac_doba_mzdy != null && row.odprac_doba_mzdy > 0)
            {
                int rez = row.odprac_doba_mzdy.Value;
                var soucetHod = lst_odprac.Sum(aa => aa.Hodiny);
                if (soucetHod != null)
                {
                    decimal totalMin = (soucetHod.Value * 60);
                    var sum_minutyZaok = ((int)System.Math.Round((decimal)totalMin / rez, 0) * rez);

                    decimal rozdil = totalMin - sum_minutyZaok;
                    if (rozdil == 0)
                    {
                        return;
                    }
                    for (int i = 0; i < lst_odprac.Count; i++)
                    {
                        var prod1 = lst_odprac[i];
                        if (prod1.Hodiny != null)
                        {
                            decimal hodnota = (decimal)(lst_odprac[i].Hodiny * 60); //pro přehlednost převod na minuty
                            hodnota = hodnota - rozdil;
                            prod1.Hodiny = (decimal)(hodnota / 60);
                            if (zam.PracPom.Hod_uvazek != 0)
                            {
                                var dny = rozdil / 60;
                                if (dny != 0)
                                {
                                    // A ref local points at the Dny field of the copy prod1, which
                                    // is then written back into the list.
                                    ref decimal? _dny = ref prod1.Dny;
                                    _dny = _dny - (dny / zam.PracPom.Hod_uvazek);
                                }
                            }
                            lst_odprac[i] = prod1;
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs the same overtime and worked-time steps as ZpracujZamestnance without the deletes
        /// and the Dch_Sumace or Vyrobak inserts, and returns the fund, overtime and base overtime
        /// lists. When ProvadetPrenos is false the first two outputs are empty lists, and the base
        /// overtime output keeps the caller's value.
        /// </summary>
        public static void ZpracujZamestnanceNaNecisto(StrZam zam, DateTime obd, ref List<StrDchSumace> ast_hod_nadfond, ref List<StrDchSumace> ast_prescasy, ref List<StrDchSumace> ast_prescasy_zaklad)
        {
            DateTime prvni = obd;
            DateTime posledni = prvni.PosledniDenMinuta();
            bool konecVyrObdobi = false;
            StrParDochazkyPrenos parPrenos = new StrParDochazkyPrenos();
            ParametryDochazky.GetParametryPrenosu(ref parPrenos);
            ParametryDochazky pd = new ParametryDochazky();
            ast_hod_nadfond = new List<StrDchSumace>();
            ast_prescasy = new List<StrDchSumace>();
            PrescasyVyrovavaciObdobi vo = new PrescasyVyrovavaciObdobi(ref zam, obd);
            konecVyrObdobi = vo.IsKonecVO(obd);
            if (!ProvadetPrenos(zam.Os_cislo, zam.PracPom.Cislo_pom))
            {
                return;
            }
            ParametryDochazky.GetParametryPrenosuZam(obd, ref zam, ref parPrenos);
            Funkce.PracdnySvatky pp = new Funkce.PracdnySvatky(prvni, posledni, prvni, zam.PracPom.Typ_kal, zam.PracPom.Smena, zam.PracPom.Zak_uvazek, zam.PracPom.Hod_uvazek);
            Funkce.StrPracdnySvatky str = pp.Get();
            TDataSet ds = new TDataSet();

            if (ParametryDochazky.NOVY_VYPOCET_PRESTAVEK)
            {
                List<StrSmena> smenyList;
                Dochazka.GetSumaciNew(prvni, posledni, ref zam, true, ref ds, false, false, false, out smenyList);
            }
            else
            {
                Dochazka.GetSumaci(prvni, posledni, ref zam, true, ref ds, false, false);
            }

            List<StrDchSumace> lst_hodNadFond, lst_prescasy, lst_prescasyZaklad;


           

            lst_hodNadFond = new List<StrDchSumace>();
            lst_prescasyZaklad = new List<StrDchSumace>();
            if (zam.ParametryDochazky.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl) //musí se KOMPLET zpracovat 
            {
                ZjistiPrescasy(PrescasyZdrojVolani.Zpracovani, ref zam, ref str, ref ds, prvni, posledni, false);
                _zpracPrescasy(ref zam, ref str, ref ds, prvni, posledni, ref lst_hodNadFond, ref lst_prescasyZaklad, true);
                ds.Tables["prescasy_aktualni"].Clear();
            }
            ZjistiPrescasy(PrescasyZdrojVolani.Zpracovani, ref zam, ref str, ref ds, prvni, posledni);
            lst_hodNadFond = new List<StrDchSumace>();
            lst_prescasy = new List<StrDchSumace>();
            _zpracPrescasy(ref zam, ref str, ref ds, prvni, posledni, ref lst_hodNadFond, ref lst_prescasy);

            List <StrDchSumace>str_dch_zazn_odprac = new List<StrDchSumace>();

            _zpracOdpracDobu(ref zam, ref ds, prvni, posledni, konecVyrObdobi, ref str_dch_zazn_odprac, lst_prescasy);

            ast_hod_nadfond = lst_hodNadFond;
            ast_prescasy_zaklad = lst_prescasyZaklad;
            ast_prescasy = lst_prescasy;

        }

        /// <summary>
        /// Runs only with the ParametryDochazky pausal flag. For each distinct date in
        /// "abs_odprac", the minutes of codes passing IsKodStravne count if they reach Stravne1Po;
        /// a null limit makes the comparison false. The total is rounded to whole hours away from
        /// zero, e.g. 630 minutes give 11, and one month record is inserted with a positive price
        /// times those hours as its amount.
        /// </summary>
        private static void _ostatni(int? kod_stravneho, ref StrZam zam, ref Funkce.StrPracdnySvatky str, ref TDataSet sumace, DateTime dtPrvni, DateTime dtPosledni, bool konecVyrObdobi, ref List<StrDchSumace> lst_odprac, List<StrDchSumace>ast_prescasy)
        {
            if (ParametryDochazky.STRAVNE_PAUSAL_ALA_OBROREN)
            {
                DataTable absence = sumace.Tables["abs_odprac"];
                var prscasyTable = sumace.Tables["prescasy_aktualni"];
                int? minDelkaStravne = zam.ParametryDochazky.Stravne1Po;
                DataView dvFrom = new DataView(absence);
                // ToTable with distinct true yields each date once, so every date is evaluated a
                // single time.
                DataTable dtFrom = dvFrom.ToTable(true, new string[] { "datum" });
                ParametryDochazky pd = new ParametryDochazky();
                decimal delkaCelk = 0;
                int totalCelkMin = 0;
                for (int i = 0; i < dtFrom.Rows.Count; i++)
                {
                    DateTime dt = Convert.ToDateTime(dtFrom.Rows[i]["datum"]);                    
                    DataRow[] rows = absence.Select("datum=#" + dt.ToString("s") + "#");
                    Funkce.StrDelkySmen smena = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref str, dt);
                    int suma = 0;
                    foreach (DataRow row in rows)
                    {
                        int delka = Convert.ToInt32(row["delka"]);
                        int kod = Convert.ToInt32(row["kod"]);
                        if (pd.IsKodStravne(kod))
                        {
                            suma = suma + delka;
                        }
                    }
                    if (suma >= minDelkaStravne)
                    {
                        totalCelkMin += suma;
                    }
                }
                if (totalCelkMin > 0 && kod_stravneho != null)
                {
                    delkaCelk = Math.Round((decimal)totalCelkMin / 60, 0, MidpointRounding.AwayFromZero);
                    StrDchSumace zazn = new StrDchSumace();
                    zazn.Kod = (int)kod_stravneho;
                    zazn.Os_cislo = zam.Os_cislo;
                    zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                    zazn.Prac_str = zam.PracPom.Prac_str;
                    zazn.Dat_od = dtPrvni;
                    zazn.Dat_do = dtPosledni;
                    decimal Dny = 0;
                    zazn.Dny = Dny;
                    zazn.Hodiny = delkaCelk;
                    zazn.Datum = dtPrvni;
                    if (zam.ParametryDochazky.CenaStravneho > 0)
                    {
                        zazn.Castka = Math.Round((decimal)zam.ParametryDochazky.CenaStravneho * delkaCelk, 0);
                    }
                    Dch_Sumace.DbInsert(ref zazn);                        
                }
            }
        }


        /// <summary>
        /// Copies each "sumace_kody" row with non-null minutes into Dch_kody_suma for the month; a
        /// missing table writes nothing.
        /// </summary>
        public static void Zapis_dch_kody_suma(ref StrZam zam, ref TDataSet ds, DateTime dtPrvni)
        {
            DataTable sumDch = ds.Tables["sumace_kody"];
            if (sumDch == null)
            {
                return;
            }
            for (int ip = 0; ip < sumDch.Rows.Count; ip++)
            {
                short kod_dch = Convert.ToInt16(sumDch.Rows[ip]["kod"]);
                if (sumDch.Rows[ip]["delka"] != DBNull.Value)
                {
                    int delka = Convert.ToInt32(sumDch.Rows[ip]["delka"]);
                    Dch_kody_suma.Insert(new Dch_kody_suma.Str_dch_kody_suma()
                    { os_cislo = zam.Os_cislo, cislo_pom = zam.PracPom.Cislo_pom, kod = kod_dch, prac_str = sumDch.Rows[ip]["prac_str"].SafeString(), delka = delka, castka = sumDch.Rows[ip]["castka"].SafeDecimal(), datum = Convert.ToDateTime(sumDch.Rows[ip]["datum"]), c_pole1 = sumDch.Rows[ip]["c_pole1"].SafeString(), c_pole2 = sumDch.Rows[ip]["c_pole2"].SafeString(), obdobi = dtPrvni});
                }
            }
        }

        /// <summary>
        /// Writes one record per day of the sums table with positive absence plus worked minutes,
        /// under code 99, with one day and the employee's workplace.
        /// </summary>
        private static void _zpracDenniVykazani(ref StrZam zam, TDataTable table, DateTime dtPrvni, DateTime dtPosleni)
        {
            int pocet = 1;
            for (int ip = 0; ip < table.Rows.Count; ip++)
            {
                DateTime dt = Convert.ToDateTime(table.Rows[ip]["den"]);
                long absDelka = Convert.ToInt32(table.Rows[ip]["absence"]);
                long odpracDelka = Convert.ToInt32(table.Rows[ip]["odprac"]);
                decimal hodSum = Convert.ToDecimal((absDelka + odpracDelka) / 60f);
                if (hodSum > decimal.Zero)
                {
                    StrDchSumace zazn = new StrDchSumace();
                    zazn.Os_cislo = zam.Os_cislo;
                    zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                    zazn.Prac_str = zam.PracPom.Prac_str;
                    zazn.Kod = 99;
                    zazn.Hodiny = hodSum;
                    zazn.Dny = pocet;
                    zazn.Dat_od = dt;
                    zazn.Dat_do = dt;
                    zazn.Datum = dtPrvni;
                    Dch_Sumace.DbInsert(ref zazn);
                }
            }
        }

        /// <summary>
        /// Sums the "ks" and "ks2" columns of "stravanarok". A sum whose text does not parse as
        /// short, such as DBNull on an empty table or a value above the short range, counts as 0.
        /// The return value is the two counts added as a short.
        /// </summary>
        public static short GetPocetStravenek(ref TDataSet sumace, ref short ks1, ref short ks2)
        {
            ks1 = 0;
            ks2 = 0;
            DataTable dtaStravanarok = sumace.Tables["stravanarok"];
            object o = dtaStravanarok.Compute("Sum(ks)", "");
            short ks = 0;
            if (Int16.TryParse(o.ToString(), out ks))
            {
                ks1 = ks;
            }
            o = dtaStravanarok.Compute("Sum(ks2)", "");
            ks = 0;
            if (Int16.TryParse(o.ToString(), out ks))
            {
                ks2 = ks;
            }
            return (short)(ks1 + ks2);
        }

        public static short GetPocetStravenek(ref TDataSet sumace)
        {
            short ks1 = 0;
            short ks2 = 0;
            return GetPocetStravenek(ref sumace, ref ks1, ref ks2);
        }

        /// <summary>
        /// Writes the meal record and the contribution record. Nothing is written without a code or
        /// with the pausal flag. Eligibility starts MES_V_EVIDENCI_PRO_NAROK_STRAV months after the
        /// start date, less tolerance minus one days. Example: start 15 January, 3 months and
        /// tolerance 1 give 15 April, so April is skipped and May qualifies.
        /// </summary>
        private static void _zpracStravenky(int? kod, string typ_prisp, ref StrZam zam, ref TDataSet sumace, ref Funkce.StrPracdnySvatky str, DateTime dtPrvni, DateTime dtPosledni)
        {
            if (kod == null)
            {
                return;
            }

            if (ParametryDochazky.STRAVNE_PAUSAL_ALA_OBROREN)
            {
                return;
            }
            if (ParametryDochazky.MES_V_EVIDENCI_PRO_NAROK_STRAV > 0 && zam.Datum_nastupu != null)
            {
                DateTime datFonStrav = zam.Datum_nastupu.Value.AddMonths(ParametryDochazky.MES_V_EVIDENCI_PRO_NAROK_STRAV).AddDays(((ParametryDochazky.MES_V_EVIDENCI_PRO_NAROK_STRAV_TOLERANCE_DNI - 1) * -1));
                if (datFonStrav.Date > dtPrvni.Date)
                {
                    return;
                }
            }

            decimal ks = 0;
            short stravenky, strav_prisp;
            stravenky = strav_prisp = 0;
            GetPocetStravenek(ref sumace, ref stravenky, ref strav_prisp);
            if (stravenky > 0)
            {
                StrDchSumace zazn = new StrDchSumace();
                zazn.Os_cislo = zam.Os_cislo;
                zazn.Cislo_pom = zam.PracPom.Cislo_pom;
                zazn.Prac_str = zam.PracPom.Prac_str;
                zazn.Kod = kod.Value;
                zazn.Hodiny = null;
                zazn.Dny = stravenky;
                zazn.Dat_od = dtPrvni;
                zazn.Dat_do = dtPosledni;
                zazn.Datum = dtPrvni;
                // The SR variant prices by type, "a" at the meal price and "p" at the contribution
                // price, with null prices as 0. Otherwise the meal price is used.
                if (Zakaznik.IsSR())
                {
                    if (typ_prisp == "a")
                    {
                        ks = zam.ParametryDochazky.CenaStravneho.GetValueOrDefault();
                    }
                    else if (typ_prisp == "p")
                    {
                        ks = zam.ParametryDochazky.CenaPrispStrav.GetValueOrDefault();
                    }
                }
                else
                {
                    ks = (decimal)zam.ParametryDochazky.CenaStravneho;
                }
                zazn.Castka = ks * stravenky;
                Dch_Sumace.DbInsert(ref zazn);
            }
            // The second count gets its own record only when both a contribution code and a
            // contribution price are set.
            if (strav_prisp > 0 && zam.ParametryDochazky.KodPrispStrav != null && zam.ParametryDochazky.CenaPrispStrav != null)
                {
                    StrDchSumace zaznp = new StrDchSumace();
                    zaznp.Os_cislo = zam.Os_cislo;
                    zaznp.Cislo_pom = zam.PracPom.Cislo_pom;
                    zaznp.Prac_str = zam.PracPom.Prac_str;
                    zaznp.Kod = (int)zam.ParametryDochazky.KodPrispStrav;
                    zaznp.Hodiny = null;
                    zaznp.Dny = strav_prisp;
                    zaznp.Dat_od = dtPrvni;
                    zaznp.Dat_do = dtPosledni;
                    zaznp.Datum = dtPrvni;
                    ks = (decimal)zam.ParametryDochazky.CenaPrispStrav;
                    zaznp.Castka = ks * strav_prisp;
                    Dch_Sumace.DbInsert(ref zaznp);
                }
            }

        /// <summary>
        /// A positive employee-level code overrides the transfer parameter; if both are zero the
        /// code becomes 927.
        /// </summary>
        public static int StravneKod(StrZam zam)
        {
            int kodStravne = zam.ParametryDochazky.ParametryPrenosu.KodStravneho;
            if (zam.ParametryDochazky.KodStravneho != null && zam.ParametryDochazky.KodStravneho > 0)
            {
                kodStravne = (int)zam.ParametryDochazky.KodStravneho;
            }
            if (kodStravne == 0)
            {
                kodStravne = 927;
            }
            return kodStravne;
        }

        /// <summary>
        /// Same override as StravneKod but with no fallback, so it can return 0.
        /// </summary>
        public static int StravnyPrispKod(StrZam zam)
        {
            int kodStravne = zam.ParametryDochazky.ParametryPrenosu.KodPrispStrav;
            if (zam.ParametryDochazky.KodPrispStrav != null && zam.ParametryDochazky.KodPrispStrav > 0)
            {
                kodStravne = (int)zam.ParametryDochazky.KodPrispStrav;
            }
            return kodStravne;
        }

        /// <summary>
        /// Returns true for everyone when DOCHAZKA_VSEM is set. Otherwise it counts matching rows
        /// with doch_karta 'a', read from the employee table or, with PO_POMERECH, from the
        /// employment table. The result is cached per employment for 0.25 in the unit CacheInfo
        /// uses, so later calls in that time skip the query.
        /// </summary>
        public static bool ProvadetPrenos(decimal os_cislo, short cislo_pom)
        {
            if (ParametryDochazky.DOCHAZKA_VSEM)
            {
                return true;
            }
            object result = CacheInfo.GetItemFromCache(string.Format(_cache_dch_zprac, os_cislo, cislo_pom));
            if (result == null)
            {
                string A = "A";
                if (ParametryDochazky.PO_POMERECH)
                {
                    A = "B";
                }

                string select = "select count(*) from pracovnici A, prac_pom B  where A.os_cislo=@os_cislo" + DochazkaFunkce.Dch_vse_podminka(" and " + A + ".doch_karta='a'") + " and A.os_cislo=B.os_cislo and B.cislo_pom=@cislo_pom";

                ParametryPrikazu par = new ParametryPrikazu();
                par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
                par.Add(new VelmeZo("cislo_pom", DbType.Int16, cislo_pom));
                int count = SqlPrikaz.ExecuteScalar<int>(select, 0, ref par);
                CacheInfo.AddItemToCache(string.Format(_cache_dch_zprac, os_cislo, cislo_pom), (count > 0), 0.25, System.Web.Caching.CacheItemPriority.Normal);
                return (count > 0);
            }
            else
            {
                return Convert.ToBoolean(result);
            }
        }


        /// <summary>
        /// Loads the employment's time records for the range and converts them into row records
        /// through Dochazka.PrevodDoRadkovychZaznamu.
        /// </summary>
        public static DataTable SumacePoPolozkach(ref StrZam zam, DateTime prvni, DateTime posledni)
        {
            DataTable not_suma = Dch_Casy.Get(zam.Os_cislo, zam.PracPom.Cislo_pom, prvni, posledni);
            DataTable sumace;
            Dochazka.PrevodDoRadkovychZaznamu(ref zam, ref not_suma, out sumace, prvni, posledni);
            return sumace;
        }

        /// <summary>
        /// Returns the summary records already stored for the employment and month.
        /// </summary>
        public static TDataTable NactiSesumovanePolozky(decimal os_cislo, short cislo_pom, DateTime obd)
        {
            DateTime prvni = obd;
            return Dch_Sumace.DbSelect(os_cislo, cislo_pom, prvni);
        }

        /// <summary>
        /// Runs only for calendar types 1 and 6 with contract hours set. For each stored code from
        /// 100 to 169 or 500 to 599 except KodNadHodiny, it computes hours divided by contract
        /// hours minus days. Example: 84 hours over 8 with 10.4 days give 0.1. Differences that
        /// round to zero at one decimal are merged into neighbouring codes, and each remaining
        /// difference is written as a correction record carrying only days.
        /// </summary>
        public static void UpravaZaokrouhleniDnu(ref StrZam zam, DateTime obd, Funkce.StrPracdnySvatky str_fond)
        {
            if ((zam.PracPom.Typ_kal == null || zam.PracPom.Typ_kal != 1) && (zam.PracPom.Typ_kal == null || zam.PracPom.Typ_kal != 6))
            {
                return;
            }
            if (zam.PracPom.Hod_uvazek == null)
            {
                return;
            }
            List<short> kody_nadcasove = new List<short>();
            List<decimal> rozdil_uprava = new List<decimal>();

            string st = "select kod, sum(dny), sum(hodiny) " +
                      " from dch_sumace " +
                      " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum and (kod between 500 and 599 " +
                      " or kod between 100 and 169) " +
                      " group by kod " +
                      " order by kod";

            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZoOsCislo(zam.Os_cislo));
            par.Add(new VelmeZoCisloPom(zam.PracPom.Cislo_pom));
            par.Add(new VelmeZoDatum(obd));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(st, par))
            {
                while (dr.Read())
                {
                    short kod = (short)GetNullOrData.GetInt16(dr, 0);
                    if (zam.ParametryDochazky.ParametryPrenosu.KodNadHodiny != kod)
                    {
                        decimal dny = (decimal)GetNullOrData.GetDecimal(dr, 1);
                        decimal hodiny = (decimal)GetNullOrData.GetDecimal(dr, 2);
                        decimal rozdil = 0;
                        if (zam.PracPom.Hod_uvazek != 0 && zam.PracPom.Hod_uvazek != null)
                        {
                            rozdil = (hodiny / zam.PracPom.Hod_uvazek.Value) - dny;
                        }
                        if (rozdil != 0)
                        {
                            kody_nadcasove.Add(kod);
                            rozdil_uprava.Add(rozdil);
                        }
                    }
                }
            }

            if (kody_nadcasove.Count == 0)
            {
                return;
            }


            //slucuje rozdíl dní nulový nebo který neprovede zaokrouhlení na první další kód
            for (int i = rozdil_uprava.Count - 1; i >= 0; i--)
            {
                var ee = rozdil_uprava[i];
                // The backward pass folds each such small difference into the previous code. Index
                // 0 has no previous code and is left for the forward pass.
                if (Math.Round(ee, 1) == 0 && i > 0)
                {
                    rozdil_uprava[i - 1] = rozdil_uprava[i - 1] + ee;
                    rozdil_uprava.RemoveAt(i);
                    kody_nadcasove.RemoveAt(i);
                }
            }
            // The forward pass folds the remaining small differences into the next code, so the
            // small differences are gathered on codes that actually change after rounding.
            if (kody_nadcasove.Count > 1)
            {
                //nyní by měly zůstat jen takové řádíky, které něco zaokrouhlily
                for (int i = 0; i < rozdil_uprava.Count; i++)
                {
                    var ee = rozdil_uprava[i];
                    if (Math.Round(ee, 1) == 0 && i < rozdil_uprava.Count - 1)
                    {
                        rozdil_uprava[i + 1] = rozdil_uprava[i + 1] + ee;
                        rozdil_uprava.RemoveAt(i);
                        kody_nadcasove.RemoveAt(i);
                        i--;
                    }
                }
            }
           
            for (int i = 0; i < kody_nadcasove.Count; i++)
            {
                if (Math.Round(rozdil_uprava[i], 1) != 0)
                {
                    // Correction records carry days rounded to one decimal and span the month.
                    // Hours and workplace are left unset.
                    dbZapis(new StrDchSumace
                    {
                        Os_cislo = zam.Os_cislo,
                        Cislo_pom = zam.PracPom.Cislo_pom,
                        Kod = kody_nadcasove[i],
                        Dny = Math.Round(rozdil_uprava[i], 1),
                        Datum = obd,
                        Dat_od = obd,
                        Dat_do = obd.PosledniDen()
                    });
                }
            }
        }
    }
}
