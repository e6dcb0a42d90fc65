/*
 * Turns attendance data for one employee into lists of Dch_SumaceD4 rows, each holding a wage
 * code, a duration, a PracStr and a row type. One method handles overtime, one handles afternoon
 * and night shift bonuses, one handles standby passes and one handles work on holidays. The
 * methods do not call each other. They read shared class state: the period bounds DatOd/DatDo and
 * _od/_do, the passes in Data and _rawPruchody, and the settings objects. Each method returns a
 * new list, and the holiday method also appends carry-over entries to SvatkyKPrevodu.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        /// <summary>
        /// Filters the overtime records by pr_enum, picks a wage code for each one, and merges the
        /// minutes into rows. With narizeny_prescas false, rows are keyed by code, and also by
        /// PracStr when the minutes are positive. With narizeny_prescas true, rows are keyed by
        /// code, PracStr and date.
        /// </summary>
        private List<Dch_SumaceD4> _proplatitPrescasy(List<PrtlPrescasyD4Res> pr_s_propl, bool zaklad, SumaPrescasuEnum pr_enum, bool narizeny_prescas = false)
        {
            List<Dch_SumaceD4> res = new List<Dch_SumaceD4>();

            List<PrtlPrescasyD4Res> cerpanePrescasy = new List<PrtlPrescasyD4Res>();
            if (pr_enum == SumaPrescasuEnum.podledatavzniku)
            {
                // Keeps records dated before CasLimitProProplaceni and any record that already has
                // minutes marked for payout.
                cerpanePrescasy = pr_s_propl.Where(aa => aa.Datum < PrescasySetting.CasLimitProProplaceni || aa.DelkaKProplaceni > 0).ToList();
            }
            else if (pr_enum == SumaPrescasuEnum.jenaktobdobi)
            {
                // Keeps only records inside the processed period, inclusive at both ends.
                cerpanePrescasy = pr_s_propl.Where(aa => aa.Datum <= DatDo && aa.Datum >= DatOd).ToList();
            }
            else
            {
                // Any other enum value, including vybrano, keeps every record.
                cerpanePrescasy = pr_s_propl.Where(aa => true).ToList();
            }

            foreach (PrtlPrescasyD4Res p in cerpanePrescasy)
            {
                // A code left at 0 or null fails the mzd_kod > 0 test, so the record produces no
                // row.
                int? mzd_kod = 0;
                if (zaklad) { mzd_kod = PrescasySetting.MzdKodZakladPr.GetValueOrDefault(); }
                else
                {
                    bool svatek = false;
                    PrescasyMzdoveKodyD4 mzd_kody = PrescasySetting.PlacenyPrescasMzdoveKody;

                    // For a record dated before the period, when PrvniDen gives the same value for
                    // the start and end of VyrovnavaciObdobi, the holiday flag is looked up for
                    // that single date through PracdnySvatky. The unpaid-overtime code set then
                    // replaces the paid one. All other records take the holiday flag from their
                    // shift.
                    if (p.Datum < DatOd && DateTimeExtensions.PrvniDen(PrescasySetting.VyrovnavaciObdobi.ZacVO) == DateTimeExtensions.PrvniDen(PrescasySetting.VyrovnavaciObdobi.KonecVO))
                    {
                        Funkce.PracdnySvatky ps = new Funkce.PracdnySvatky(OsCislo, CisloPom, p.Datum, p.Datum, false);
                        var dd = ps.Get(p.Datum);
                        svatek = dd?.Svatek ?? false;

                        mzd_kody = PrescasySetting.NeplacenyPrescasMzdoveKody;
                    }
                    else
                    {
                        var smena = GetSmenu(p.Datum, true);
                        svatek = smena?.Svatek ?? false;
                    }
                    // The checks run in priority order: holiday, then Saturday, then Sunday, then
                    // weekday. A holiday that falls on a Saturday therefore gets MzdKodSvatek.
                    if (svatek) { mzd_kod = mzd_kody.MzdKodSvatek.GetValueOrDefault(); }
                    else if (p.Datum.DayOfWeek == DayOfWeek.Saturday) { mzd_kod = mzd_kody.MzdKodSobota.GetValueOrDefault(); }
                    else if (p.Datum.DayOfWeek == DayOfWeek.Sunday) { mzd_kod = mzd_kody.MzdKodNedele.GetValueOrDefault(); }
                    else { mzd_kod = mzd_kody.MzdKodBezny.GetValueOrDefault(); }
                }

                if (mzd_kod > 0)
                {
                    int delka = p.Delka;
                    int delkaPro = p.DelkaKProplaceni;

                    int existing = -1;
                    if (!narizeny_prescas)
                    {
                        
                        int mzd_min = 0;
                        // Minutes to post are DelkaKProplaceni for vybrano, or for podledatavzniku
                        // when that value is positive; otherwise they are Delka. Example: a
                        // podledatavzniku record with Delka 120 and DelkaKProplaceni 0 was kept
                        // for its age, so it posts 120 minutes.
                        if (
                            pr_enum == SumaPrescasuEnum.vybrano ||
                            pr_enum == SumaPrescasuEnum.podledatavzniku && delkaPro > 0
                           ) mzd_min = delkaPro;
                        else mzd_min = delka;
                        if (mzd_min != 0)
                        {
                            // Negative minutes are merged into any row with the same code,
                            // whatever its PracStr, so they reduce an earlier positive total.
                            if (mzd_min < 0)
                            {
                                existing = res.FindIndex(aa => aa.MzdKod == mzd_kod);
                            }
                            else //pokud je delta kladna, tak se ukladaji a zvlast potom seskupuji podle jednotlivich pracovnich stredistu prescasy
                            {
                                existing = res.FindIndex(aa => aa.MzdKod == mzd_kod && aa.PracStr == p.PracStr);
                            }
                            if (existing > -1)
                            {
                                // The added minutes can be negative, so a merged row can drop to
                                // zero or below. Doplnit is called again so the row reflects the
                                // new Doba.
                                res[existing].Doba = res[existing].Doba.Add(TimeSpan.FromMinutes(mzd_min));
                                res[existing].Doplnit(this, true);
                            }
                            else
                            {
                                Dch_SumaceD4 nova = new Dch_SumaceD4();
                                nova.MzdKod = mzd_kod;
                                nova.Doba = TimeSpan.FromMinutes(mzd_min);
                                nova.PracStr = p.PracStr.SafeTrim();
                                nova.Typ = zaklad ? DchCistyVykazTyp.prescas : DchCistyVykazTyp.pplacenyprescas;
                                // A new row is kept only when its duration is non-zero.
                                if (nova.Doba != default(TimeSpan))
                                {
                                    nova.Doplnit(this, true);
                                    res.Add(nova);
                                }
                            }
                        }
                    }
                    else if (delkaPro != 0)
                    {
                        // In ordered-overtime mode only DelkaKProplaceni counts, and each day gets
                        // its own row per code and PracStr.
                        existing = res.FindIndex(aa => aa.MzdKod == mzd_kod && aa.PracStr == p.PracStr && aa.DatOd == p.Datum);
                        if (existing > -1)
                        {
                            // A repeat for the same key adds the minutes to Hodiny, while Doba
                            // keeps the value from the first record.
                            res[existing].Hodiny += delkaPro;
                            res[existing].Doplnit(this, true);
                        }
                        else
                        {
                            Dch_SumaceD4 nova = new Dch_SumaceD4();
                            nova.MzdKod = mzd_kod;
                            nova.Doba = TimeSpan.FromMinutes(delkaPro);
                            nova.DatOd = p.Datum;
                            nova.DatDo = p.Datum;
                            nova.PracStr = p.PracStr.SafeTrim();
                            // This row type is set whether or not zaklad is true.
                            nova.Typ = DchCistyVykazTyp.narizeny_prescas;
                            nova.Doplnit(this, true);
                            res.Add(nova);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds afternoon and night bonus rows through two parallel blocks. Each block runs only
        /// when its code is set above zero and its entitlement flag is on. It sums the interval
        /// durations of passes whose DenPrislSmeny falls in _od.._do, grouped by trimmed PracStr.
        /// Every row spans the whole _od.._do range.
        /// </summary>
        private List<Dch_SumaceD4> _smennePriplZpracovat()
        {
            List<Dch_SumaceD4> res = new List<Dch_SumaceD4>();
            if (_smenne_pripl_settings.KodPriplatkuOdpoledni != null && _smenne_pripl_settings.KodPriplatkuOdpoledni > 0 && _smenne_pripl_settings.OdpoledniNarok)
            {
                List<Dch_SumaceD4> res2 = new List<Dch_SumaceD4>();
                foreach (IntervaloveD4 aa in Data.Where(aa => aa.Odpoledni > TimeSpan.Zero && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od))
                {
                    foreach (var i in aa.OdpoledniIntervaly)
                    {
                        // Matching is done on trimmed PracStr on both sides, so values differing
                        // only by spaces share a row.
                        int existing = res2.FindIndex(b => b.PracStr.SafeTrim() == aa.PracStr.SafeTrim());
                        if (existing > -1)
                        {
                            res2[existing].Doba = res2[existing].Doba.Add(i.Duration);
                        }
                        else
                        {
                            Dch_SumaceD4 nova = new Dch_SumaceD4();
                            nova.MzdKod = SmennePriplSettings.KodPriplatkuOdpoledni.Value;
                            nova.Doba = i.Duration;
                            nova.PracStr = aa.PracStr.SafeTrim();
                            nova.DatOd = _od;
                            nova.DatDo = _do;
                            nova.Typ = DchCistyVykazTyp.podpoledni;
                            res2.Add(nova);
                        }
                    }
                }
                if (res2.Count > 0) res.AddRange(res2);
            }

            // Same procedure as the afternoon block, but it uses the night durations, the night
            // intervals and the night code.
            if (_smenne_pripl_settings.KodPriplatkuNocni != null && _smenne_pripl_settings.KodPriplatkuNocni > 0 && _smenne_pripl_settings.NocniNarok)
            {
                List<Dch_SumaceD4> res2 = new List<Dch_SumaceD4>();
                foreach (IntervaloveD4 aa in Data.Where(aa => aa.Nocni > TimeSpan.Zero && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od))
                {
                    foreach (var i in aa.NocniIntervaly)
                    {
                        int existing = res2.FindIndex(b => b.PracStr.SafeTrim() == aa.PracStr.SafeTrim());
                        if (existing > -1)
                        {
                            res2[existing].Doba = res2[existing].Doba.Add(i.Duration);
                        }
                        else
                        {
                            Dch_SumaceD4 nova = new Dch_SumaceD4();
                            nova.MzdKod = SmennePriplSettings.KodPriplatkuNocni.Value;
                            nova.Doba = i.Duration;
                            nova.PracStr = aa.PracStr.SafeTrim();
                            nova.DatOd = _od;
                            nova.DatDo = _do;
                            nova.Typ = DchCistyVykazTyp.pnocni;
                            res2.Add(nova);
                        }
                    }
                }
                if (res2.Count > 0) res.AddRange(res2);
            }

            return res;
        }

        /// <summary>
        /// Collects passes whose KodStart matches the Vyr_kod of a DchKody entry carrying 234 in
        /// any of its three Ident fields. The group key includes the pass's total duration without
        /// breaks. Passes with the same code, PracStr and day but different durations therefore
        /// give separate rows. Identical ones collapse into a single row holding that duration
        /// once, not a sum. The wage code is MzdKod1 of the first DchKody entry with the same
        /// Vyr_kod.
        /// </summary>
        private List<Dch_SumaceD4> _pohotovostiZpracovat()
        {
            List<Dch_SumaceD4> res = new List<Dch_SumaceD4>();
            foreach (Dch_SumaceD4 sum in
                    _rawPruchody.Where(aa => DchKody.Where(bb => bb.Ident == 234 || bb.Ident2 == 234 || bb.Ident3 == 234).ToList().FindIndex(cc => cc.Vyr_kod == aa.KodStart) > -1).GroupBy(aa => new bm<int, string, DateTime?, TimeSpan>(aa.KodStart, aa.PracStr, aa.DenPrislSmeny, aa.BezPrestavekIntervaly.TotalDuration)).OrderBy(g => g.Key.PracStr).ThenBy(g => g.Key.DenPrislSmeny).Select(g => new Dch_SumaceD4
                    {
                        MzdKod = DchKody.FirstOrDefault(dd => dd.Vyr_kod == g.Key.KodStart).MzdKod1,
                        Doba = g.Key.TotalDuration,
                        PracStr = g.Key.PracStr,
                        DatOd = g.Key.DenPrislSmeny,
                        DatDo = g.Key.DenPrislSmeny,
                        Typ = DchCistyVykazTyp.pohotovost,
                    }))
            {
                res.Add(sum);
            }
            return res;
        }

        /// <summary>
        /// Nic returns an empty list. Ano sums worked minutes on holiday dates per PracStr and day.
        /// The transfer variant builds rows from SvatkyNabidkaKProplaceni and queues any unpaid
        /// remainder.
        /// </summary>
        private List<Dch_SumaceD4> _pripl_svatek_zpracovat()
        {
            List<Dch_SumaceD4> res = new List<Dch_SumaceD4>();
            if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.Nic) return res;
            if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.Ano)
            {
                // Rows are produced only when the code is above zero, assignment is by shift end,
                // and at least one holiday exists. Otherwise the list comes back empty.
                if (_pripl_svatek_settings.KodPriplatkuSvatek != null && _pripl_svatek_settings.KodPriplatkuSvatek > 0 && _pripl_svatek_settings.VariantaPrirazeniKeDni == PriplatekSvatekVariantaPrirazovaniKeDni.CelyVykazPodleKonceSmeny
                    && Svatky.Count() > 0)
                {
                    // Only passes whose shift day is a holiday and that have positive worked
                    // minutes are summed, one row per PracStr and day.
                    foreach (Dch_SumaceD4 sum in _rawPruchody.Where(aa => Svatky.Contains(aa.DenPrislSmeny.Value) && aa.Odpracovano.TotalMinutes > 0).GroupBy(aa => new bp<string, DateTime?>(aa.PracStr, aa.DenPrislSmeny)).OrderBy(g => g.Key.PracStr).ThenBy(g => g.Key.DenPrislSmeny).Select(g => new Dch_SumaceD4
                    {
                        MzdKod = PriplatekSvatekSettings.KodPriplatkuSvatek.Value,
                        Doba = TimeSpan.FromMinutes(g.Sum(aa => aa.Odpracovano.TotalMinutes)),
                        PracStr = g.Key.PracStr,
                        DatOd = g.Key.DenPrislSmeny,
                        DatDo = g.Key.DenPrislSmeny,
                        Typ = DchCistyVykazTyp.psvatek,
                    }))
                    {
                        res.Add(sum);
                    }
                }

            }
            else if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                // Records with zero Delka are skipped entirely, so they are neither paid nor
                // carried over.
                SvatkyNabidkaKProplaceni.Where(aa => aa.Delka != 0).ToList().ForEach(aa =>
                {
                    // When the payout deadline, counted by PosledniDenZaMesicu over
                    // PoMesicichProplatit months from the record date, is on or before DatDo, the
                    // full Delka is paid. Before the deadline only a positive DelkaKProplaceni is
                    // paid.
                    if (aa.Datum.PosledniDenZaMesicu(PriplatekSvatekSettings.PoMesicichProplatit) <= DatDo)
                    {
                        res.Add(new Dch_SumaceD4
                        {
                            MzdKod = PriplatekSvatekSettings.KodPriplatkuSvatek.Value,
                            Doba = TimeSpan.FromMinutes(aa.Delka),
                            PracStr = aa.PracStr,
                            DatOd = aa.Datum,
                            DatDo = aa.Datum,
                            Typ = DchCistyVykazTyp.psvatek,
                        });
                    }
                    else if (aa.DelkaKProplaceni > 0)
                    {
                        res.Add(new Dch_SumaceD4
                        {
                            MzdKod = PriplatekSvatekSettings.KodPriplatkuSvatek.Value,
                            Doba = TimeSpan.FromMinutes(aa.DelkaKProplaceni),
                            PracStr = aa.PracStr,
                            DatOd = aa.Datum,
                            DatDo = aa.Datum,
                            Typ = DchCistyVykazTyp.psvatek,
                        });
                    }
                    // A record not yet due that still has DelkaZbyva is cloned into SvatkyKPrevodu
                    // with only the remainder and no payout minutes. Example: DelkaKProplaceni 120
                    // and DelkaZbyva 360 before the deadline give a 120-minute row here plus a
                    // 360-minute carry-over entry.
                    if (aa.Datum.PosledniDenZaMesicu(PriplatekSvatekSettings.PoMesicichProplatit) > DatDo && aa.DelkaZbyva > 0)
                    {
                        PrtlPrescasyD4Res prevod = aa.Clone<PrtlPrescasyD4Res>();
                        prevod.Delka = aa.DelkaZbyva;
                        prevod.DelkaKProplaceni = 0;
                        SvatkyKPrevodu.Add(prevod);
                    }

                });
            }
            return res;
        }
    }
}
