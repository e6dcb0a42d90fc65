/*
 * Builds the summary rows (Dch_SumaceD4) of a DochazkaD4 attendance period: worked time, paid
 * overtime and afternoon and night shift supplements, each keyed by a wage code (MzdKod) and
 * PracStr. _odpracDobuZpracovat sums the worked-time records of DataPrimarni into one row per
 * attendance code and PracStr, and can take overtime back out of them. _uprav_kody_odprac_doby
 * maps the attendance codes in such a list to wage codes, splitting a row when one code maps to
 * several. _proplatitPrescasy turns overtime records into rows whose wage code depends on holiday
 * and weekday, _hod_navic_zprac builds a one-entry overtime list from PresUvazek, and
 * _smennePriplZpracovat sums shift supplement intervals. The methods take the period bounds
 * (_od/_do, DatOd/DatDo) and all configuration from shared members rather than from arguments.
 */
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Extensions;
using AlriDor.Funkce;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        #region Metody

        /// <summary>
        /// Works in place on res. The upper bound is taken once before the loop, so clones appended
        /// during the loop are never revisited and keep the code they were given. Code 100 is the
        /// value given below to uncoded worked time, and here it is replaced by the configured
        /// base-wage code.
        /// </summary>
        private void _uprav_kody_odprac_doby(List<Dch_SumaceD4> res)
        {
            for (int i = 0, loopTo = res.Count; i < loopTo; i++)
            {
                var dsr = res[i];
                if (dsr.MzdKod == 100)
                {
                    dsr.MzdKod = PrenosOdpracDobySetting.KodZaklMzdy;
                }
                else if (dsr.MzdKod is null)
                {
                    var lnew = new List<Dch_SumaceD4>();
                    // For the row's attendance code, takes from DchKody the first entry that has
                    // MzdKod1, the first that has MzdKod2 and the first that has MzdKod3; these
                    // may be different entries, and any slot stays null when no entry has it.
                    var myMzdyKody = new int?[] { DchKody.Where(aa => aa.Vyr_kod == dsr.DchKod).FirstOrDefault(aa => aa.MzdKod1.HasValue)?.MzdKod1,
                                                            DchKody.Where(aa => aa.Vyr_kod == dsr.DchKod).FirstOrDefault(aa => aa.MzdKod2.HasValue)?.MzdKod2,
                                                            DchKody.Where(aa => aa.Vyr_kod == dsr.DchKod).FirstOrDefault(aa => aa.MzdKod3.HasValue)?.MzdKod3 };

                    bool myPrvniVzor = false;

                    // The first non-null code is written onto dsr itself, and each later one goes
                    // onto a clone of dsr. Example: codes {null, 210, 220} leave dsr with 210 and
                    // add one clone with 220.
                    for (int loopTo1 = myMzdyKody.Length, ii = 0; ii < loopTo1; ii++)
                    {
                        if (myMzdyKody[ii] is null)
                            continue;

                        if (myPrvniVzor)
                        {
                            var tmp = dsr.Clone();
                            tmp.MzdKod = myMzdyKody[ii];
                            lnew.Add(tmp);
                        }
                        else
                        {
                            dsr.MzdKod = myMzdyKody[ii];
                            myPrvniVzor = true;
                        }
                    }

                    // Worked time whose attendance code maps to no wage code gets 100; because the
                    // outer loop never returns to this row, it is not turned into the base-wage
                    // code during this call.
                    if (dsr.MzdKod is null && dsr.Typ == DchCistyVykazTyp.odpracovano)
                    {
                        dsr.MzdKod = 100; // je to odpracovaná doba bez kodu (nevidíme v detailu)
                    }

                    // Clones are collected separately and appended only after the mappings are
                    // read, landing beyond loopTo.
                    res.AddRange(lnew);
                }
            }
        }
        /// <summary>
        /// Returns one worked-time row per attendance code (KodStart) and PracStr for the whole
        /// period, with Doba, Hodiny and Dny summed over all days.
        /// </summary>
        private List<Dch_SumaceD4> _odpracDobuZpracovat()
        {
            var res = new List<Dch_SumaceD4>();

            // 1. SOUČET
            foreach (var aa in DataPrimarni.Where(aa => aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA).GroupBy(aa => new { dp = aa.DenPrislSmeny, spr = aa.PracStr, pk = aa.KodStart }).OrderBy(g => g.Key.pk).ThenBy(g => g.Key.spr)
                .Select(g => new Dch_SumaceD4() { DchKod = g.Key.pk, Doba = TimeSpan.FromMinutes((double)g.Sum(aa => aa.Odpracovano.TotalMinutes)), PracStr = g.Key.spr, DatOd = g.Key.dp, DatDo = g.Key.dp, Hodiny = (decimal)TimeSpan.FromMinutes((double)g.Sum(aa => aa.Odpracovano.TotalMinutes)).TotalHours, Typ = DchCistyVykazTyp.odpracovano }))
            {
                // Groups are per day so that each day's hours are divided by that day's fund.
                // Example: 8 h on a day with fund 8 adds 1.0 to Dny, 4 h on a day with fund 8 adds
                // 0.5; a fund of 0 adds nothing instead of dividing by zero.
                var myFond = GetFondPodleSmenyNeboUvazku(aa.DatOd.Value);
                // Rows are merged by code and PracStr only, ignoring the day, so all days collapse
                // into one row; the first group's day stays on the row until the dates are
                // overwritten at the end.
                var index = res.FindIndex(aa1 => aa1.DchKod == aa.DchKod && aa1.PracStr == aa.PracStr);
                if (index > -1)
                {
                    res[index].Doba = res[index].Doba + aa.Doba;
                    res[index].Hodiny = res[index].Hodiny + aa.Hodiny;
                    res[index].Dny = res[index].Dny + (myFond > 0M ? aa.Hodiny / myFond : 0M);
                }
                else
                {
                    aa.Dny = myFond > 0M ? aa.Hodiny / myFond : 0M;
                    res.Add(aa);
                }
            }

            #region Prescas ignoruj
            // Worked time is reduced only when overtime is configured as not processed
            // (BezPrescasu) and the consolidated differences have a positive total.
            if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.BezPrescasu)
            {
                if (PrescasyPrepare.KonsolidovaneRozdily.Sum(aa => aa.Delka) > 0)
                {
                    // Differences are summed per PracStr, converted from minutes to hours (90 →
                    // 1.5) and subtracted from rows of that PracStr; the amounts reported back
                    // through r1 are summed and, if positive, subtracted once more with a null
                    // PracStr.
                    var podle_pracu = PrescasyPrepare.KonsolidovaneRozdily.GroupBy(aa => aa.PracStr).Select(bb => new { PracStr = bb.Key, Delka = bb.Sum(cc => cc.Delka) }).ToList();
                    var r1_suma = 0M;
                    podle_pracu.ForEach(aa =>
            {
                res.Subtract(aa.PracStr, (decimal)TimeSpan.FromMinutes((double)aa.Delka).TotalHours, out var r1);
                r1_suma += r1;
            });

                    if (r1_suma > 0M)
                    {
                        res.Subtract(null, r1_suma, out var r1);
                    }

                    // The overtime base is replaced by an empty list once the differences have
                    // been taken out of worked time.
                    PrescasyPrepare.ZakladPrescasu = new List<PrtlPrescasyD4Res>();
                }
            }

            #endregion

            // Every row gets the whole period as its date range, replacing the day kept from
            // grouping.
            foreach (var aa in res)
            {
                aa.DatOd = _od;
                aa.DatDo = _do;
            }

            return res;
        }
        /// <summary>
        /// Returns an empty list unless an extra-time wage code is configured and PresUvazek is
        /// positive; then one entry for the employee's PracStr with Delka in whole minutes,
        /// fractions cut off (90.5 min → 90).
        /// </summary>
        private List<PrtlPrescasyD4Res> _hod_navic_zprac(ref List<PrtlPrescasyD4Res> nabidka_pr)
        {
            var res_prt = new List<PrtlPrescasyD4Res>();
            if (PrescasySetting.MzdKodNadcas > 0)
            {
                if (PresUvazek.TotalMinutes > 0d)
                {
                    // 1 - PROPLACÍM NAVÍC - uvázky
                    var myPresu = new PrtlPrescasyD4Res();
                    myPresu.Delka = (int)PresUvazek.TotalMinutes;
                    myPresu.PracStr = Zamestnanec.PracPom.Prac_str;
                    res_prt.Add(myPresu);
                }
            }

            return res_prt;
        }
        /// <summary>
        /// pr_enum picks which records count and which length is paid, zaklad selects the single
        /// base-overtime code instead of day-dependent codes, and narizeny_prescas keeps one row
        /// per day instead of one per code and PracStr.
        /// </summary>
        private List<Dch_SumaceD4> _proplatitPrescasy(List<PrtlPrescasyD4Res> pr_s_propl, bool zaklad, SumaPrescasuEnum pr_enum, bool narizeny_prescas = false)
        {
            var res = new List<Dch_SumaceD4>();
            var pr_s_propl_stam = new List<PrtlPrescasyD4Res>();
            if (pr_enum == SumaPrescasuEnum.podledatavzniku)
            {
                // By date of origin: records older than the payout limit, plus any record that has
                // a positive amount to pay.
                pr_s_propl_stam = pr_s_propl.Where(aa => aa.Datum < PrescasySetting.CasLimitProProplaceni || aa.DelkaKProplaceni > 0).ToList();
            }
            else if (pr_enum == SumaPrescasuEnum.jenaktobdobi)
            {
                // Only records dated within DatOd..DatDo, both ends included.
                pr_s_propl_stam = pr_s_propl.Where(aa => aa.Datum <= DatDo && aa.Datum >= DatOd).ToList();
            }
            else
            {
                // Any other mode takes every record into a new list.
                pr_s_propl_stam = pr_s_propl.Where(aa => true).ToList();
            }

            foreach (var aa in pr_s_propl_stam)
            {
                int mzd_kod = 0;
                if (zaklad)
                {
                    mzd_kod = PrescasySetting.MzdKodZakladPr ?? 0;
                }
                else
                {
                    var svatek = false;
                    var pouzit = PrescasySetting.PlacenyPrescasMzdoveKody;
                    // Records from before the period, when the balancing period's start and end
                    // give the same PrvniDen(), use the unpaid code set and look the holiday up
                    // for that single date; all others take the holiday flag from the shift and
                    // use the paid code set.
                    if (aa.Datum < DatOd && PrescasySetting.VyrovnavaciObdobi.ZacVO.PrvniDen() == PrescasySetting.VyrovnavaciObdobi.KonecVO.PrvniDen())
                    {
                        var myPracSvatek = new AlriDor.Funkce.PracdnySvatky(OsCislo, CisloPom, aa.Datum, aa.Datum);
                        svatek = myPracSvatek.Get(aa.Datum)?.Svatek ?? false;
                        pouzit = PrescasySetting.NeplacenyPrescasMzdoveKody;
                    }
                    else
                    {
                        svatek = GetSmenu(aa.Datum, true)?.Svatek ?? false;
                    }

                    // A holiday outranks the weekday, so a Saturday holiday gets MzdKodSvatek. A
                    // code missing from the set becomes 0, and records with code 0 produce no row.
                    mzd_kod = 0;
                    if (svatek)
                    {
                        mzd_kod = pouzit.MzdKodSvatek ?? 0;
                    }
                    else if (aa.Datum.DayOfWeek == DayOfWeek.Saturday)
                    {
                        mzd_kod = pouzit.MzdKodSobota ?? 0;
                    }
                    else if (aa.Datum.DayOfWeek == DayOfWeek.Sunday)
                    {
                        mzd_kod = pouzit.MzdKodNedele ?? 0;
                    }
                    else
                    {
                        mzd_kod = pouzit.MzdKodBezny ?? 0;
                    }
                }

                if (mzd_kod > 0)
                {
                    int delka = aa.Delka;
                    int delkakapl = aa.DelkaKProplaceni;
                    int pozice = -1;
                    if (!narizeny_prescas)
                    {
                        int cascelk = 0;
                        // The paid amount is DelkaKProplaceni in vybrano mode, or in
                        // podledatavzniku when it is positive; otherwise it is the full Delka. &&
                        // binds tighter than ||, so the positive check applies to podledatavzniku
                        // only.
                        if (pr_enum == SumaPrescasuEnum.vybrano || pr_enum == SumaPrescasuEnum.podledatavzniku && delkakapl > 0)
                        {
                            cascelk = delkakapl;
                        }
                        else
                        {
                            cascelk = delka;
                        }

                        if (cascelk != 0)
                        {
                            // tady je samtoný zápis
                            if (cascelk < 0)
                            {
                                // A negative amount joins any row with the same code regardless of
                                // PracStr, while a positive one also needs the same PracStr, so a
                                // deduction can land on another PracStr's row.
                                pozice = res.FindIndex(aa1 => aa1.MzdKod == mzd_kod);
                            }
                            else
                            {
                                pozice = res.FindIndex(aa1 => aa1.MzdKod == mzd_kod && aa1.PracStr == aa.PracStr);
                            }

                            if (pozice > -1)
                            {
                                res[pozice].Doba += TimeSpan.FromMinutes(cascelk);
                                res[pozice].Doplnit(this, true);
                            }
                            else
                            {
                                var new_ds = new Dch_SumaceD4();
                                new_ds.MzdKod = mzd_kod;
                                new_ds.Doba = TimeSpan.FromMinutes(cascelk);
                                new_ds.PracStr = aa.PracStr.SafeTrim();
                                // The new row is typed as base or ordinary overtime according to
                                // zaklad.
                                new_ds.Typ = zaklad ? DchCistyVykazTyp.prescas_zak : DchCistyVykazTyp.prescas;
                                if (new_ds.Doba != TimeSpan.Zero)
                                {
                                    new_ds.Doplnit(this, true);
                                    res.Add(new_ds);
                                }
                            }
                        }
                    }
                    else if (delkakapl != 0)
                    {
                        // Ordered overtime is matched by date as well, giving one row per code,
                        // PracStr and day; new rows are dated that day and typed narizeny_prescas.
                        pozice = res.FindIndex(aa1 => aa1.MzdKod == mzd_kod && aa1.PracStr == aa.PracStr && aa1.DatOd == aa.Datum);
                        if (pozice > -1)
                        {
                            res[pozice].Hodiny = res[pozice].Hodiny + delkakapl;
                            res[pozice].Doplnit(this, true);
                        }
                        else
                        {
                            var new_ds = new Dch_SumaceD4();
                            new_ds.MzdKod = mzd_kod;
                            new_ds.Doba = TimeSpan.FromMinutes(delkakapl);
                            new_ds.DatOd = aa.Datum;
                            new_ds.DatDo = aa.Datum;
                            new_ds.PracStr = aa.PracStr.SafeTrim();
                            new_ds.Typ = DchCistyVykazTyp.narizeny_prescas;
                            new_ds.Doplnit(this, true);
                            res.Add(new_ds);
                        }
                    }
                }
            }

            return res;
        }
        /// <summary>
        /// Builds at most one afternoon row and one night row per trimmed PracStr. Each row sums
        /// the interval durations of records whose shift day lies within _od.._do inclusive.
        /// Afternoon rows come before night rows in the result.
        /// </summary>
        private List<Dch_SumaceD4> _smennePriplZpracovat()
        {
            var res = new List<Dch_SumaceD4>();
            // 2. Odpoledni tarif
            if (_smenne_pripl_settings.KodPriplatkuOdpoledni > 0 && _smenne_pripl_settings.OdpoledniNarok)
            {
                // Each block runs only when its supplement code is positive and its entitlement
                // flag is set.
                var lod = new List<Dch_SumaceD4>();
                foreach (var aa in this.DataPrimarni.Where(aa => aa.Odpoledni > TimeSpan.Zero && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od))
                {
                    foreach (ITimePeriod item in aa.OdpoledniIntervaly)
                    {
                        // PracStr is compared after SafeTrim, so values that differ only in
                        // surrounding spaces share a row; each interval adds its own Duration.
                        var odpostr = lod.FindIndex(y => y.PracStr.SafeTrim() == aa.PracStr.SafeTrim());
                        if (odpostr > -1)
                        {
                            lod[odpostr].Doba = lod[odpostr].Doba.Add(item.Duration);
                        }
                        else
                        {
                            var yy = new Dch_SumaceD4();
                            yy.MzdKod = SmennePriplSettings.KodPriplatkuOdpoledni;
                            yy.Doba = item.Duration;
                            yy.PracStr = aa.PracStr.SafeTrim();
                            // Rows carry the whole period, not the dates of the intervals.
                            yy.DatOd = _od;
                            yy.DatDo = _do;
                            yy.Typ = DchCistyVykazTyp.podpoledni;
                            lod.Add(yy);
                        }
                    }
                }

                if (lod.Count > 0)
                {
                    res.AddRange(lod);
                }
            }

            // 3. Noční tarif
            if (_smenne_pripl_settings.KodPriplatkuNocni > 0 && _smenne_pripl_settings.NocniNarok)
            {
                var lnoc = new List<Dch_SumaceD4>();
                foreach (var aa in this.DataPrimarni.Where(aa => aa.Nocni > TimeSpan.Zero && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od))
                {
                    foreach (ITimePeriod item in aa.NocniIntervaly)
                    {
                        // Same accumulation as the afternoon block, over the night intervals.
                        var nocstr = lnoc.FindIndex(y => y.PracStr.SafeTrim() == aa.PracStr.SafeTrim());
                        if (nocstr > -1)
                        {
                            lnoc[nocstr].Doba = lnoc[nocstr].Doba.Add(item.Duration);
                        }
                        else
                        {
                            var yy = new Dch_SumaceD4();
                            yy.MzdKod = SmennePriplSettings.KodPriplatkuNocni;
                            yy.Doba = item.Duration;
                            yy.PracStr = aa.PracStr.SafeTrim();
                            yy.DatOd = _od;
                            yy.DatDo = _do;
                            yy.Typ = DchCistyVykazTyp.pnocni;
                            lnoc.Add(yy);
                        }
                    }
                }

                if (lnoc.Count > 0)
                {
                    res.AddRange(lnoc);
                }
            }

            return res;
        }

        #endregion
    }
}
