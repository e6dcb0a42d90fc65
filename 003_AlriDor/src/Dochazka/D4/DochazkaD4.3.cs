/*
 * Works out the parts of attendance intervals that matter for night and weekend allowances, and
 * builds the monthly overtime and holiday summaries for one employee. The two interval methods
 * walk DataPrimarni and classify each row with TypSmenyPodlePrekryvu. They cut one segment out of
 * the worked interval, subtract the breaks that overlap it using Itenso.TimePeriod, and return
 * anonymous objects carrying minute totals. _zpracPrescasySumy combines settings, monthly
 * differences and carried-over yearly values into a PrtlPrescasySumaD4Res, which
 * PrescasySumyVypocet stores in PrescasySumy. GetAndSaveMeziVypocty saves daily sums, the clean
 * report and errors, in that order, unless the period is closed or recalculation is blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlriDor.Obecne;
using AlriDor.Data;
using System.Data;
using AlriDor.Extensions;
using Itenso.TimePeriod;
using AlriDor.Funkce;
using Newtonsoft.Json;
using System.Data.OracleClient;
using static AlriDor.Dochazka.D4.DochazkaD4;
using static AlriDor.Data.SqlPrikaz;
using AlriDor.Dochazka.D4;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// docházka pro konkrétní zaměstnance D4
    /// </summary>
    public partial class DochazkaD4 : IDochazkaD4
    {
        #region overrides IDochazkaD4

        public PriplatkyVikendoveSettingD4 PriplatkyVikendoveSettings { get; set; }

        public List<DchKod> DchKody { get { return _dch_kody; } set { _dch_kody = value; } }

        /// <summary>
        /// Production codes (Vyr_kod) of attendance codes whose Idents contain the PrestavkaSfera
        /// identifier; a fresh list is built on every read.
        /// </summary>
        public List<int> DchKodyPrest { get { return DchKody.Where(aa => aa.Idents.Contains((short)Konstanty.DchKod_Identifikatory.PrestavkaSfera)).Select(aa => aa.Vyr_kod).ToList() ?? new List<int>(); } }
        /// <summary>
        /// Production codes of attendance codes flagged IsAbsence, rebuilt on every read.
        /// </summary>
        public List<int> DchKodyAbsence { get { return DchKody.Where(aa => aa.IsAbsence).Select(aa => aa.Vyr_kod).ToList() ?? new List<int>(); } }

        /// <summary>
        /// Vrací části nočních směn od začátku odpracovaného intervalu do začátku noční doby, bez přestávek.
        /// </summary>
        private IEnumerable<dynamic> IntervalPredNocniSmenouEltavel(DayOfWeek? dayOfWeek = null)
        {
            // Time of day when night work starts; each segment returned below ends at this time on
            // the interval's start date.
            TimeSpan noc = SmennePriplSettings.NocniOd;
            List<dynamic> returnList = new List<dynamic>();
            foreach (IntervaloveD4 row in DataPrimarni)
            {
                IntervalSPrirazenim intervalSPrirazenim = new IntervalSPrirazenim { DenPrislSmeny = row.DenPrislSmeny, Interval = row.Interval };

                // Keeps rows classified as night shifts with positive worked time whose shift day
                // lies between Obdobi and its last day. When a day of week is given, the shift day
                // must also fall on it. A null DenPrislSmeny makes both lifted date comparisons
                // false, so the range test alone does not drop it.
                if (TypSmenyPodlePrekryvu(intervalSPrirazenim).typ_smeny == DochazkaD4.TypSmeny.Nocni && row.Interval != null && row.Odpracovano.TotalMinutes > 0 && !(row.DenPrislSmeny > Obdobi.PosledniDen()) && !(row.DenPrislSmeny < Obdobi) &&                        
                        (dayOfWeek == null || (row.DenPrislSmeny != null && (row.DenPrislSmeny?.Date).Value.DayOfWeek == dayOfWeek.Value)))
                {

                    // Only intervals that start before night time and end on the next calendar day
                    // qualify. For example, 18:00 to 02:00 next day with night from 22:00 gives
                    // the segment 18:00–22:00.
                    if (row.Interval.Start.TimeOfDay < noc && row.Interval.End.Date == row.Interval.Start.Date.AddDays(1))
                    {
                        DateTime odpracOd = row.Interval.Start;
                        DateTime smenaDo = row.Interval.Start.Date + noc;
                        TimeRange intervalSmeny = new TimeRange(odpracOd, smenaDo, false);
                        //bylo nutné získat prestávky pro naParovaný interval, byly uloženy jen originální prestávky denního intervalu
                        List<ITimeRange> itrBlacklist = new List<ITimeRange>();
                        // Breaks are clipped to the segment; a break that does not overlap yields
                        // null and is skipped, so only the overlapping parts are subtracted.
                        if (row.PrestavkyIntervaly != null)
                        {
                            foreach (var itr in row.PrestavkyIntervaly)
                            {
                                if (itr is ITimeRange tr)
                                {
                                    var itrCast = tr.GetIntersection(intervalSmeny);
                                    if (itrCast != null)
                                        itrBlacklist.Add(itrCast);
                                }
                            }
                        }

                        TimePeriodSubtractor<TimeRange> subtractor = new TimePeriodSubtractor<TimeRange>();
                        TimePeriodCollection overlaps = new TimePeriodCollection { intervalSmeny };
                        TimePeriodCollection results = new TimePeriodCollection();
                        if (itrBlacklist.Count > 0)
                            results.AddAll(itrBlacklist);

                        // Each piece left after subtracting the breaks becomes its own entry. For
                        // 18:00–22:00 with a break 20:00–20:30, the pieces are 18:00–20:00 (NocMin
                        // 120) and 20:30–22:00 (NocMin 90).
                        foreach (ITimePeriod period in subtractor.SubtractPeriods(overlaps, results, true))
                        {
                            if (period is TimeRange matchPeriod)
                            {
                                // Lidem is the length of the whole segment and is repeated on
                                // every piece of the same row (240 in the example above), while
                                // NocMin is the piece's own length.
                                returnList.Add(new { PracStr = row.PracStr, IntervLidem = intervalSmeny, IntervNocni = matchPeriod, PrestInters = itrBlacklist, Lidem = intervalSmeny.Duration.TotalMinutes, NocMin = matchPeriod.Duration.TotalMinutes, OdpracovanoOd = odpracOd, OdpracovanoDo = smenaDo, DenPrislSmeny = row.DenPrislSmeny });
                            }
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// For rows classified as Odpol, returns the part of the worked interval from the end of
        /// the interval returned with the shift type up to the row's end, minus breaks. By default
        /// only shift days on Friday, Saturday or Sunday are checked.
        /// </summary>
        private IEnumerable<dynamic> IntervalyPoPulnociEltavel(bool pouzeVikend = true)
        {
            List<dynamic> intervoutlist = new List<dynamic>();
            DateTime datumOd = Obdobi;
            DateTime mesicPosledni = Obdobi.PosledniDen();
            // With no primary data an empty list is returned instead of failing.
            if (DataPrimarni == null)
                return intervoutlist;
            for (int i = 0; i < DataPrimarni.Count; i++)
            {
                IntervaloveD4 row = DataPrimarni[i];
                // Rows need an interval, positive worked time and a non-null shift day inside the
                // month from Obdobi to its last day.
                if (row != null && row.Interval != null && row.Odpracovano.TotalMinutes > 0 && row.DenPrislSmeny != null && row.DenPrislSmeny >= datumOd && row.DenPrislSmeny <= mesicPosledni)
                {
                    var interval = row.Interval;
                    DateTime od = interval.Start;
                    DateTime doo = interval.End;
                    if (pouzeVikend && row.DenPrislSmeny?.DayOfWeek != DayOfWeek.Friday && row.DenPrislSmeny?.DayOfWeek != DayOfWeek.Saturday && row.DenPrislSmeny?.DayOfWeek != DayOfWeek.Sunday) //nejsou pátky, soboty a neděle nemusejí se kontrolovat
                        continue;
                    var typ = TypSmenyPodlePrekryvu(new IntervalSPrirazenim { DenPrislSmeny = row.DenPrislSmeny, Interval = interval });
                    if (typ.typ_smeny == DochazkaD4.TypSmeny.Odpol)
                    {
                        // Night start on the interval's start date. Rows ending at or before it
                        // are skipped; with night from 22:00, a row 14:00–22:00 contributes
                        // nothing.
                        DateTime zacatek = od.Date + SmennePriplSettings.NocniOd;
                        if (doo <= zacatek)
                            continue; //nemá vliv pokud jeho interval je nižší než hodina začatku noční směny
                        DateTime konec = typ.interval.End;
                        // The night segment starts where the classified interval ends and runs to
                        // the real end of the worked interval.
                        TimeRange intervalNocni = new TimeRange(konec, doo, false);
                        //tady nejprve vynuluju všecko co je v blacklistu smen, smenyblack list blacklist
                        List<ITimeRange> itrBlacklist = new List<ITimeRange>();
                        if (row.PrestavkyIntervaly != null)
                        {
                            foreach (var itr in row.PrestavkyIntervaly)
                            {
                                if (itr is ITimeRange tr)
                                {
                                    var itrCast = tr.GetIntersection(intervalNocni);
                                    if (itrCast != null)
                                        itrBlacklist.Add(itrCast);
                                }
                            }
                        }
                        TimePeriodSubtractor<TimeRange> subtractor = new TimePeriodSubtractor<TimeRange>();
                        TimePeriodCollection overlaps = new TimePeriodCollection { intervalNocni };
                        TimePeriodCollection results = new TimePeriodCollection();
                        if (itrBlacklist.Count > 0)
                            results.AddAll(itrBlacklist);

                        foreach (ITimePeriod period in subtractor.SubtractPeriods(overlaps, results, true))
                        {
                            if (period is TimeRange matchPeriod)
                            {
                                // Unlike the previous method, OdpracovanoOd and OdpracovanoDo here
                                // are the bounds of the whole worked row, and the shift-type
                                // result is included as Typsmeny.
                                intervoutlist.Add(new { PracStr = row.PracStr, IntervLidem = intervalNocni, IntervNocni = matchPeriod, PrestInters = itrBlacklist, Lidem = intervalNocni.Duration.TotalMinutes, NocMin = matchPeriod.Duration.TotalMinutes, OdpracovanoOd = od, OdpracovanoDo = doo, DenPrislSmeny = row.DenPrislSmeny, Typsmeny = typ });
                            }
                        }
                    }
                }
            }
            return intervoutlist;
        }
        #endregion
        public void PrescasySumyVypocet()
        {
            PrescasySumy = _zpracPrescasySumy();
        }

        public void SvatkySumyVypocet()
        {
            // Holiday sums are filled only for the variant that transfers and pays out; for any
            // other variant SvatkySumy is left as it is.
            if (this.PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                SvatkySumy.Delka = SvatkyNabidkaKProplaceni.Sum(aa => aa.Delka);
                SvatkySumy.DelkaKProplaceni = SvatkyUrceneKPropl.Sum(aa => aa.Delka);
                SvatkySumy.DelkaPrevedeno = SvatkyPrevedene.Sum(aa => aa.Delka);
            }
        }
        /// <summary>
        /// Returns true when the employee has at least one relationship of kind '4' or '6'
        /// overlapping the calendar year of Obdobi. Both queries bind the same os_cislo parameter.
        /// </summary>
        bool _dpp_alespon_jedno_v_roce()
        {
            DateTime minObdobi = ViceIco.ObdobiPodnikuPodleZamestnance(OsCislo, 1);
            DateTime PrvniDenRoku = Obdobi.PrvniDenRoku();
            DateTime PosledniDenRoku = Obdobi.PosledniDenRoku();

            // The year is split relative to the company period from ViceIco into up to two ranges.
            // Item1 is checked against pom_zal rows dated in that range, and Item2 against the
            // current prac_pom table.
            var splitInt = F_DateTime.SplitMonthsIntervals(new TimeRange(PrvniDenRoku, PosledniDenRoku), minObdobi);

            string query1 = string.Empty;
            string query2 = string.Empty;
            string query = string.Empty;
            ParametryPrikazu param = new ParametryPrikazu();
            param.Add(new VelmeZoOsCislo(OsCislo));
            if (splitInt.Item1 != null)
            {
                query2 = @"
                        select coalesce(count(*), 0) 
                        from pom_zal P
                        where P.os_cislo= @os_cislo                       
                        and P.datum between @obdobi_od1 and @obdobi_do1
                        and P.druh_pom IN('4','6')
                        and P.datum_nastupu<=@obdobi_do1
                        and (P.datum_ukonc>=@obdobi_od1 or P.datum_ukonc is null)";
                param.Add(new VelmeZoDatum("obdobi_od1", splitInt.Item1.Start));
                param.Add(new VelmeZoDatum("obdobi_do1", splitInt.Item1.End));
            }
            if (splitInt.Item2 != null)
            {
                query1 = @"
                        select coalesce(count(*), 0)
                        from prac_pom P
                        where P.os_cislo= @os_cislo                                         
                        and P.datum_nastupu<=@obdobi_do2
                        and (P.datum_ukonc>=@obdobi_od2 or P.datum_ukonc is null)
                        and P.druh_pom IN('4','6') ";
                param.Add(new VelmeZoDatum("obdobi_od2", splitInt.Item2.Start));
                param.Add(new VelmeZoDatum("obdobi_do2", splitInt.Item2.End));
            }
            // When both ranges exist, the two counts are added in one scalar select; otherwise the
            // single query is used. With neither, cnt stays 0 and the result is false.
            if (!string.IsNullOrEmpty(query2) && !string.IsNullOrEmpty(query1))
                query = $"select (({query2}) + ({query1}))";
            else if (!string.IsNullOrEmpty(query2))
                query = query2;
            else if (!string.IsNullOrEmpty(query1))
                query = query1;
            int cnt = 0;
            try
            {
                if (!string.IsNullOrEmpty(query))
                    cnt = SqlPrikaz.ExecuteScalar<int>(query, 0, ref param);
            }
            catch (Exception ex)
            {
                // Any database error is rethrown with a Czech prefix message, keeping the original
                // as the inner exception.
                throw new Exception("Chyba při zjišťování počtu poměrů dpp v roce. " + ex.Message, ex);
            }
            return cnt > 0;
        }

        PrtlPrescasySumaD4Res _zpracPrescasySumy()
        {
            PrtlPrescasySumaD4Res prt = new PrtlPrescasySumaD4Res();
            // Without overtime processing, all overtime amounts are zeroed and the summary returns
            // early. SaldoKDatu is still built, but Delka and DelkaPresUvazek are not set and the
            // balance is not reduced.
            if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.BezPrescasu)
            {
                prt.DelkaKProplaceni = 0;
                prt.DelkaLimitNeplacenych = 0;
                prt.DelkaLimitNeplacenychCelkemRok = 0;
                prt.DelkaNarizeny = 0;
                prt.DelkaPrevedeno = 0;
                prt.DelkaZbytekLimitNeplacenych = 0;
                prt.DelkaSOdectemLimitu = 0;
                prt.NabizetVseKProplaceni = false;
                prt.RucneVybranoKProplaceni = false;
                prt.SaldoKDatu = new SaldoKDatuD4(this, prt);

                if (NarizenePrescasyRozsirene)
                {
                    prt.NarizenyPrevedeno = 0;
                    prt.NarizenyKProplaceni = 0;
                    prt.NarizenySOdectemLimitu = 0;
                }
                return prt;
            }

            prt.DelkaNarizeny = NarizenyPrescasListAllMesic.Sum(aa => aa.Delka);
            prt.DelkaPresUvazek = (int)this.PresUvazek.TotalMinutes;

            // The offer, payout and transfer amounts are computed only when reduced hours are not
            // processed weekly; the weekly case is handled in the else branch further down.
            if (!Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
            {
                prt.Delka = PrescasyNabidkaKProplaceni(false, true).Sum(aa => aa.Delka);
                // Delka and DelkaSOdectemLimitu come from the same offer list, with the first
                // argument false versus null.
                prt.DelkaSOdectemLimitu = PrescasyNabidkaKProplaceni(null, true).Sum(aa => aa.Delka);

                prt.DelkaKProplaceni = PrescasyUrceneKPropl.Sum(aa => aa.Delka);
                prt.DelkaPrevedeno = PrescasyPrevedene.Sum(aa => aa.Delka);

                if (NarizenePrescasyRozsirene)
                {
                    prt.NarizenyCelkem = NarizenyNabidkaKProplaceni(false, false).Sum(aa => aa.DelkaZbyva);
                    prt.NarizenyPrevedeno = NarizenePrescasyPrevedene.Sum(aa => aa.Delka);
                    prt.NarizenyKProplaceni = NarizenePrescasyUrceneKPropl.Sum(aa => aa.Delka);
                    prt.NarizenySOdectemLimitu = NarizenyNabidkaKProplaceni(true, true).Sum(aa => aa.Delka);
                }
            }

            prt.DelkaLimitRok = PrescasySetting.LimitRocni;
            // Monthly difference in whole minutes; fractional minutes are truncated by the int
            // cast.
            int delkaRozdil = (int)this.DataPoDnech.Sumy.RozdilTS.TotalMinutes;
            prt.DelkaRozdil = delkaRozdil;
            int dsro = 0;
            bool isFirstMonthYear = this.DatOd.PrvniDen().Month == 1;
            // In January nothing is carried over; in any later month the yearly overtime of the
            // previous month is used.
            prt.DelkaPrevedenoRocni = isFirstMonthYear ? 0 : RocniPrescas(DatOd.PrvniDen().AddMonths(-1));

            if (!Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
            {
                // The carried value depends on the number of balancing periods. With 1, a
                // difference of -300 and a carry of 600 give 300. With 12, a negative difference
                // is ignored, so the same inputs give 600. Otherwise a negative carry is reset to
                // 0 in the month that starts the balancing period.
                switch (PrescasySetting.VyrovnavaciObdobi.PoceVyrovnavacichObdobi)
                {
                    case 1:
                        dsro = dsro + delkaRozdil + prt.DelkaPrevedenoRocni;
                        break;
                    case 12:
                        dsro = dsro + (delkaRozdil >= 0 ? delkaRozdil : 0) + prt.DelkaPrevedenoRocni;
                        break;
                    default:
                        if (PrescasySetting.VyrovnavaciObdobi.ZacVO == DatOd.PrvniDen() && prt.DelkaPrevedenoRocni < 0)
                            prt.DelkaPrevedenoRocni = 0;

                        dsro = dsro + delkaRozdil + prt.DelkaPrevedenoRocni;
                        break;
                }
                // Time over the part-time contract is removed from the yearly sum. For example,
                // 600 minus 120 leaves 480.
                dsro -= prt.DelkaPresUvazek ?? 0;

                // If a positive gap remains between the contract fund and the full legal fund, a
                // negative yearly sum is raised to 0.
                if ((int)FondNadUvazekDoPlnehoZakonnehoFondu.TotalMinutes > 0 && dsro < 0)
                    dsro = 0;

                prt.DelkaSumaZaRok = dsro;

                if (NarizenePrescasyRozsirene)
                {
                    // Ordered overtime has its own yearly total: the previous month's carry (0 in
                    // January) plus this month's ordered minutes.
                    int nariPrevedeno = isFirstMonthYear ? 0 : RocniNariznyPrescas(DatOd.PrvniDen().AddMonths(-1));
                    prt.NarizenyPrevedenoRocni = nariPrevedeno;
                    int nariZaRok = NarizenyPrescasListAllMesic.Sum(aa => aa.Delka);
                    prt.NarizenySumaZaRok = nariZaRok + nariPrevedeno;
                }
            }
            else
            {
                // For reduced hours processed weekly, the amounts come from the prepared weeks:
                // NadFond goes into DelkaPresUvazek, and Prescas into the payout and total.
                prt.DelkaPresUvazek = (int)PrescasyPrepare.TydnyProZkraceneUvazky.Sum(aa => aa.NadFond.TotalMinutes);
                prt.DelkaKProplaceni = (int)PrescasyPrepare.TydnyProZkraceneUvazky.Sum(aa => aa.Prescas.TotalMinutes);
                prt.Delka = prt.DelkaKProplaceni;
                prt.DelkaSumaZaRok = prt.DelkaKProplaceni + prt.DelkaPrevedenoRocni;
            }

            // The remaining yearly limit is the limit minus both yearly sums, with nulls counted
            // as 0. It is capped at the limit, so a limit of 9000 with a sum of -120 gives 9000,
            // not 9120.
            prt.DelkaZbytekLimituRok = prt.DelkaLimitRok - prt.DelkaSumaZaRok.GetValueOrDefault() - prt.NarizenySumaZaRok.GetValueOrDefault();
            if (prt.DelkaZbytekLimituRok > prt.DelkaLimitRok)
                prt.DelkaZbytekLimituRok = prt.DelkaLimitRok;

            prt.DelkaLimitNeplacenych = PrescasySetting.LimitNeplacenych;
            prt.DelkaZbytekLimitNeplacenych = PrescasyPrepare.DelkaZbytekLimitNeplacenych;
            prt.NabizetVseKProplaceni = PrescasySetting.NabizetVseKProplaceni;
            prt.RucneVybranoKProplaceni = PrescasySetting.RucneVybranoKProplaceni;
            prt.SaldoKDatu = new SaldoKDatuD4(this, prt);
            // The balance to date is reduced by the minutes over the part-time contract whenever
            // that value is set.
            if (prt.DelkaPresUvazek != null)
                prt.SaldoKDatu.SaldoTS = prt.SaldoKDatu.SaldoTS - TimeSpan.FromMinutes(prt.DelkaPresUvazek.Value);

            // Weekly-processed reduced hours never offer a limit-reduced amount or a transfer, and
            // turn off both payout selection flags.
            if (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
            {
                prt.DelkaSOdectemLimitu = 0;
                prt.DelkaPrevedeno = 0;
                prt.NabizetVseKProplaceni = false;
                prt.RucneVybranoKProplaceni = false;
            }
            return prt;
        }

        public bool PoslDenPredchMes
        {
            get
            {
                // Always returns false.
                return false;
            }
        }

        /// <summary>
        /// Pokud je uzavřené období nebo je blokován přepočet schvalování, pak není možné provádět přepočet dat a ukládat je do tabulek. 
        /// </summary>
        public void GetAndSaveMeziVypocty()
        {
            // A closed period or blocked approval stops the save unless
            // PrepocetPrescasuACistehoVykazu allows the overtime and clean-report recalculation
            // anyway.
            if (UzavreneObdobi || Schvalovani.PrepocetBlocked)
            {
                if (!PrepocetPrescasuACistehoVykazu) //Prepocet Prescasu
                    return;
            }
            // Saves run in a fixed order: daily sums, then the clean report, then errors.
            GetAndSaveDenniSumy();
            GetAndSaveCistyVykaz();
            GetAndSaveChyby();
        }

        public async Task GetAndSaveMeziVypoctyAsync()
        {
            // Runs the synchronous save on the thread pool and then writes a console line; an
            // exception from the save surfaces when the returned task is awaited.
            await Task.Run(() => {  GetAndSaveMeziVypocty(); Console.WriteLine("async method"); return; });
        }
    }
}
