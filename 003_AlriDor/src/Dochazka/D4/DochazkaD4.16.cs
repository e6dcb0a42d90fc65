/*
 * Builds the summary rows (Dch_SumaceD4) for the period: standby time, extended standby, the
 * work-on-holiday bonus and absences. Each builder reads the attendance records in DataPrimarni,
 * or precomputed collections, together with the code table DchKody, and returns a new list. The
 * holiday builder takes the absence list as input, so absences must be computed before it. Its
 * carry-over variant also appends to the shared SvatkyKPrevodu collection. Absence runs are
 * flushed through _vlozAbs, which clears the caller's run variables by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Returns one standby row per distinct combination of start code, PracStr, day and
        /// break-free duration, ordered by PracStr and then by day.
        /// </summary>
        private List<Dch_SumaceD4> _pohotovostiZpracovat()
        {
            var res = new List<Dch_SumaceD4>();
            // A record qualifies when its KodStart equals the Vyr_kod of some code whose Ident,
            // Ident2 or Ident3 is 234. Because the duration is part of the group key, two records
            // with the same code, PracStr, day and duration collapse into a single row carrying
            // that duration once.
            var pohotovostiGroup = DataPrimarni
                                    .Where(aa => DchKody.ToList().Where(bb => bb.Ident == 234 || bb.Ident2 == 234 || bb.Ident3 == 234).ToList().FindIndex(cc => cc.Vyr_kod == aa.KodStart) > -1)
                                    .GroupBy(aa => new { aa.KodStart, aa.PracStr, aa.DenPrislSmeny, aa.BezPrestavekIntervaly.TotalDuration })
                                    .OrderBy(g => g.Key.PracStr)
                                    .ThenBy(g => g.Key.DenPrislSmeny)
                                    .Select(g =>
                                    {
                                        var item = new Dch_SumaceD4();
                                        // The filter above guarantees that some code has this
                                        // Vyr_kod, so FirstOrDefault finds a match here. The first
                                        // match by Vyr_kod is taken, even if it is not one of the
                                        // 234 codes.
                                        item.MzdKod = DchKody.FirstOrDefault(dd => dd.Vyr_kod == g.Key.KodStart).MzdKod1;
                                        // The duration comes from the group key and is not summed
                                        // over the group's records.
                                        item.Doba = g.Key.TotalDuration;
                                        item.PracStr = g.Key.PracStr;
                                        item.DatOd = g.Key.DenPrislSmeny;
                                        item.DatDo = g.Key.DenPrislSmeny;
                                        item.Typ = DchCistyVykazTyp.pohotovost;
                                        return item;
                                    });

            // The query is lazy, so the filtering and grouping run only when this loop enumerates
            // it.
            foreach (var p in pohotovostiGroup)
                res.Add(p);
            return res;
        }

        /// <summary>
        /// Turns the per-code totals in PohotovostiRozsirenePodleKodu into one row per code, each
        /// covering the whole period _od.._do for the employee's PracStr.
        /// </summary>
        private List<Dch_SumaceD4> _pohotovostiRozsireneZpracovat()
        {
            var res = new List<Dch_SumaceD4>();

            // Codes whose total is zero or negative are skipped, so no empty rows are produced.
            var pohotovostiPodleCtvrtHodinyGroup = PohotovostiRozsirenePodleKodu.Where(x => x.Value.TotalMinutes > 0)
                                .Select(aa =>
                            {
                                int kod = aa.Key;
                                var item = new Dch_SumaceD4();
                                // If no entry in DchKody has this Vyr_kod, MzdKod stays null
                                // instead of throwing.
                                item.MzdKod = DchKody.FirstOrDefault(dd => dd.Vyr_kod == kod)?.MzdKod1;
                                item.DchKod = kod;
                                item.Doba = aa.Value;
                                item.PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim();
                                item.DatOd = _od;
                                item.DatDo = _do;
                                item.Typ = DchCistyVykazTyp.pohotovostRozsirena;
                                return item;
                            });

            foreach (var p in pohotovostiPodleCtvrtHodinyGroup)
                res.Add(p);

            return res;
        }

        /// <summary>
        /// Produces holiday bonus rows according to VariantaZpracovani. NeRozpoznavat yields an
        /// empty list. Ano sums holiday intervals per PracStr and day. The payout variant pays
        /// offered holidays and queues the unpaid remainder for carry-over. The absence list is
        /// used only to subtract substitute holiday leave in the Ano branch.
        /// </summary>
        private List<Dch_SumaceD4> _pripl_svatek_zpracovat(List<Dch_SumaceD4> absence)
        {
            var res = new List<Dch_SumaceD4>();

            if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.NeRozpoznavat) return res;
            
            if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.Ano)
            {
                // With Ano, rows are built only when a bonus code is set, the
                // whole-record-by-shift-end assignment is selected and at least one holiday
                // exists. Otherwise the list stays empty.
                if (_pripl_svatek_settings.KodPriplatkuSvatek > 0
                   && _pripl_svatek_settings.VariantaPrirazeniKeDni == PriplatekSvatekVariantaPrirazovaniKeDni.CelyVykazPodleKonceSmeny
                    && Svatky.Count() > 0
                   )
                {
                    // Takes only records whose shift day lies within _od.._do, flattens their
                    // holiday intervals and groups them by PracStr and day. When DenPrislSmeny is
                    // null, the interval's end date would serve as the day.
                    var psvatky = DataPrimarni
                            .Where(aa => aa.SvatekIntervaly.Count > 0 && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)
                            .SelectMany(aa => aa.SvatekIntervaly, (aa, interval) => new { aa.PracStr, aa.DenPrislSmeny, interval })
                            .GroupBy(x => new { x.PracStr, DatOd = (x.DenPrislSmeny != null ? x.DenPrislSmeny.Value : x.interval.End.Date) })
                            .Select(g =>
                            {
                                var item = new Dch_SumaceD4();
                                item.MzdKod = PriplatekSvatekSettings.KodPriplatkuSvatek.Value;
                                // Minutes are summed across every interval in the group. For
                                // example, intervals of 120 and 360 minutes on the same day give a
                                // Doba of 480 minutes.
                                item.Doba = TimeSpan.FromMinutes(g.Sum(x => x.interval.Duration.TotalMinutes));
                                item.PracStr = g.Key.PracStr;
                                item.DatOd = g.Key.DatOd;
                                item.DatDo = g.Key.DatOd;
                                item.Typ = DchCistyVykazTyp.psvatek;
                                return item;
                            })
                            .ToList();

                    //odecitani NS od PS
                    if (PriplatekSvatekSettings.KodNahradniVolnoZaSvatek != null)
                    {
                        if (absence.FindIndex(aa => aa.DchKod == PriplatekSvatekSettings.KodNahradniVolnoZaSvatek) > -1)
                        {
                            // The total substitute-leave time is consumed from the holiday rows in
                            // list order. With rows of 480 and 240 minutes and 600 minutes of
                            // leave, the first row drops to 0 and 120 minutes remain, so the
                            // second drops to 120.
                            var durationToRemoveFromPSvatek = TimeSpan.FromMinutes(absence.Where(aa => aa.DchKod == PriplatekSvatekSettings.KodNahradniVolnoZaSvatek).Sum(aa => aa.Doba.TotalMinutes));
                            foreach (var psvatek in psvatky)
                            {
                                // Rows reduced to zero are still returned, with a Doba of zero.
                                if (psvatek.Doba <= durationToRemoveFromPSvatek)
                                {
                                    durationToRemoveFromPSvatek -= psvatek.Doba;
                                    psvatek.Doba = TimeSpan.FromMinutes(0);
                                }
                                else
                                {
                                    psvatek.Doba = psvatek.Doba - durationToRemoveFromPSvatek;
                                    durationToRemoveFromPSvatek = TimeSpan.FromMinutes(0);
                                }
                                if (durationToRemoveFromPSvatek == TimeSpan.FromMinutes(0))
                                    break;
                            }
                        }
                    }

                    // Every grouped row is returned, including those reduced to zero.
                    foreach (var psvatek in psvatky) res.Add(psvatek);
                }
            }
            else if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                // Only offered holidays with a non-zero Delka are considered. Each one is paid in
                // full, paid partly or carried over, depending on whether PosledniDenZaMesicu for
                // PoMesicichProplatit months falls on or before DatDo.
                SvatkyNabidkaKProplaceni.Where(aa => aa.Delka != 0).ToList()
                    .ForEach(aa => {
                        // Once that date is on or before DatDo, the whole Delka is paid as
                        // minutes.
                        if( aa.Datum.PosledniDenZaMesicu(PriplatekSvatekSettings.PoMesicichProplatit) <= DatDo)
                        {
                            res.Add(new Dch_SumaceD4()
                            {
                                MzdKod = PriplatekSvatekSettings.KodPriplatkuSvatek.Value,
                                Doba = TimeSpan.FromMinutes((double)aa.Delka),
                                PracStr = aa.PracStr,
                                DatOd = aa.Datum,
                                DatDo = aa.Datum,
                                Typ = DchCistyVykazTyp.psvatek
                            });
                        }
                        else if (aa.DelkaKProplaceni > 0)
                        {
                            // Before that date, only the DelkaKProplaceni part is paid, and only
                            // when it is positive.
                            res.Add(new Dch_SumaceD4()
                            {
                                MzdKod = PriplatekSvatekSettings.KodPriplatkuSvatek.Value,
                                Doba = TimeSpan.FromMinutes((double)aa.DelkaKProplaceni),
                                PracStr = aa.PracStr,
                                DatOd = aa.Datum,
                                DatDo = aa.Datum,
                                Typ = DchCistyVykazTyp.psvatek
                            });
                        }

                        // svatek je treba presunout
                        if (aa.Datum.PosledniDenZaMesicu(PriplatekSvatekSettings.PoMesicichProplatit) > DatDo && aa.DelkaZbyva > 0)
                        {
                            // The remainder DelkaZbyva is carried over as a copy with nothing
                            // marked for payout. The original entry is left unchanged.
                            var svatekKPrevodu = aa.Clone();
                            svatekKPrevodu.Delka = aa.DelkaZbyva;
                            svatekKPrevodu.DelkaKProplaceni = 0;
                            SvatkyKPrevodu.Add(svatekKPrevodu);
                        }
                    });
            }
            return res;
        }

        /// <summary>
        /// Builds absence rows per absence code. The code's Mzdzpm decides the grouping: 0 gives
        /// one row per record, 1 gives one row per run of consecutive planned shifts that overlap
        /// the absence, and 2 gives one row per run of consecutive calendar days.
        /// </summary>
        private List<Dch_SumaceD4> _absenceZpracovat()
        {
            var kody_abs = Globals.DchKody.KodyAbs.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            var absence = new List<Dch_SumaceD4>();

            // Collects each distinct KodStart that matches the Ident, Ident2 or Ident3 of a code
            // with any positive MzdKod1, MzdKod2 or MzdKod3, in ascending order.
            foreach (var k in DataPrimarni
                    .SelectMany(aa => DchKody.Where(bb => aa.KodStart == bb.Ident || aa.KodStart == bb.Ident2 || aa.KodStart == bb.Ident3), (aa, bb) => new { aa, bb })
                    .Where(nn => nn.bb.MzdKod1 > 0 || nn.bb.MzdKod2 > 0 || nn.bb.MzdKod3 > 0)
                    .GroupBy(nn => new { nn.aa.KodStart }, nn => nn.aa)
                    .OrderBy(nn => nn.Key.KodStart)
                    .Select(nn => nn.Key.KodStart)
                    .ToList()
                    )
            {
                // Gathers every break-free interval of this code's records in day order. Only the
                // shift-based grouping (mode 1) uses this collection.
                var vykazA = new TimePeriodCollection();
                foreach (var v in DataPrimarni.OrderBy(nn => nn.DenPrislSmeny).Where(nn => nn.KodStart == k).Select(nn => nn.BezPrestavekIntervaly))
                {
                    vykazA.AddAll(v.ToList());
                }
                DateTime? dat1 = null;
                DateTime? dat2 = null;
                decimal hodiny = 0;
                decimal dny = 0;

                // Both the wage code and the mode come from the first code matching k by Ident,
                // Ident2 or Ident3. A missing MzdKod1 becomes 0, and _vlozAbs then adds no row.
                int mzdKod = DchKody.Where(dd => dd.Ident == k || dd.Ident2 == k || dd.Ident3 == k)
                    .Select(dd => dd.MzdKod1).FirstOrDefault().GetValueOrDefault();

                short mzdzpm = DchKody.Where(dd => dd.Ident == k || dd.Ident2 == k || dd.Ident3 == k)
                    .Select(dd => dd.Mzdzpm).FirstOrDefault();

                switch (mzdzpm)
                {
                    // Each record becomes its own row. The day share is the record's break-free
                    // length divided by the length of that day's shift.
                    case 0:
                        foreach (var aa in DataPrimarni.OrderBy(nn => nn.DenPrislSmeny).Where(nn => nn.KodStart == k))
                        {
                            DateTime? den = aa.DenPrislSmeny.Value;
                            var smena = GetSmenu(den.Value, false);
                            if (smena != null)
                            {
                                // For example, 240 minutes on a 480-minute shift gives dny 0.5 and
                                // hodiny 4. With no shift, or a zero-length one, dny keeps the
                                // value left by the previous _vlozAbs call, which is 0.
                                if (smena.Interval.Duration.TotalMinutes != 0)
                                    dny = (decimal)aa.DobaBezPrestavek.Duration().TotalMinutes / (decimal)smena.Interval.Duration.TotalMinutes;
                            }
                            hodiny = (decimal)aa.DobaBezPrestavek.Duration().TotalHours;
                            // The same variable is passed as both start and end. _vlozAbs resets
                            // it and the totals through ref after the row is added.
                            _vlozAbs(ref den, ref den, ref dny, ref hodiny, mzdKod, k, ref absence);
                        }
                        break;
                    // Walks the planned shifts in Smeny, extending a run while each shift overlaps
                    // the absence intervals.
                    case 1:
                        DateTime? DenPrislSmenyOd = null,
                          DenPrislSmenyDo = null;
                        decimal dny2 = 0, hodiny2 = 0;
                        foreach (var guid_sm in Smeny)
                        {
                            var ob = findOverlapsAllSmenu(guid_sm, vykazA);
                            // A shift without overlap closes the current run, but only if it has
                            // accumulated hours.
                            if (ob == null)
                                if (hodiny2 > 0)
                                {
                                    _vlozAbs(ref DenPrislSmenyOd, ref DenPrislSmenyDo, ref dny2, ref hodiny2, mzdKod, k, ref absence);
                                    hodiny2 = 0;
                                    dny2 = 0;
                                    DenPrislSmenyOd = null;
                                    DenPrislSmenyDo = null;
                                }

                            dny = 0;
                            hodiny = 0;
                            if (ob != null)
                            {
                                if (DenPrislSmenyOd == null)
                                {
                                    DenPrislSmenyOd = guid_sm.DenPrisl;
                                    DenPrislSmenyDo = guid_sm.DenPrisl;
                                }
                                else
                                {
                                    DenPrislSmenyDo = guid_sm.DenPrisl;
                                }
                                // Each overlapping shift adds its overlap as a share of the shift.
                                // For example, full 480-minute overlaps on Monday and Tuesday
                                // followed by a Wednesday without overlap produce one row from
                                // Monday to Tuesday with 2 days and 16 hours.
                                dny += (decimal)ob.Sum(o => o.Duration.TotalMinutes) / (decimal)guid_sm.Interval.Duration.TotalMinutes;
                                hodiny += (decimal)ob.Sum(o => o.Duration.TotalHours);
                            }
                            hodiny2 += hodiny;
                            dny2 += dny;
                            dat1 = DenPrislSmenyOd;
                            dat2 = DenPrislSmenyDo;
                        }
                        // Flushes the run that is still open when the shift list ends.
                        if (hodiny2 > 0)
                            _vlozAbs(ref dat1, ref dat2, ref dny2, ref hodiny2, mzdKod, k, ref absence);
                        break;
                    // Joins the code's records into runs of consecutive calendar days and writes
                    // one row per run.
                    case 2:
                        DateTime? DatPredchozihoZaznamu = null,
                                       DenPrislSmenyOd2 = null,
                                       DenPrislSmenyDo2 = null;
                        decimal dny3 = 0, hodiny3 = 0;
                        foreach (var aa in DataPrimarni.OrderBy(nn => nn.DenPrislSmeny).Where(nn => nn.KodStart == k))
                        {
                            // A record that is not exactly one day after the previous one closes
                            // the run. Two records on the same day therefore also split it.
                            if (DatPredchozihoZaznamu != null
                                && aa.DenPrislSmeny.Value != DatPredchozihoZaznamu.Value.AddDays(1)
                            )
                            {
                                _vlozAbs(ref DenPrislSmenyOd2, ref DenPrislSmenyDo2, ref dny3, ref hodiny3, mzdKod, k, ref absence);
                                DenPrislSmenyDo2 = null;
                                DenPrislSmenyOd2 = null;
                                hodiny3 = 0;
                                dny3 = 0;
                                // Clearing dat1 makes the next record start a new run's dates.
                                dat1 = null;
                            }
                            var doba = (decimal)aa.BezPrestavekIntervaly.Sum(oo => oo.Duration.TotalMinutes);
                            // This is the length in hours of the planned shift on the record's
                            // day, or 0 when there is none. In that case the record adds nothing
                            // to the day count.
                            double dupDen = Smeny.FirstOrDefault(nos => nos.DenPrisl == aa.DenPrislSmeny)?.Interval.Duration.TotalHours ?? 0;
                            if (dat1 == null)
                            {
                                dat1 = aa.DenPrislSmeny;
                                dat2 = aa.DenPrislSmeny;
                            }
                            else
                            {
                                dat2 = aa.DenPrislSmeny;
                            }
                            hodiny3 += doba;

                            if (dupDen != 0)
                                dny3 += doba / (decimal)dupDen;

                            DenPrislSmenyOd2 = dat1;
                            DenPrislSmenyDo2 = dat2;

                            DatPredchozihoZaznamu = aa.DenPrislSmeny.Value.Date;
                        }

                        // Writes the last run, provided at least one record was seen and it
                        // accumulated time.
                        if (DatPredchozihoZaznamu != null && hodiny3 > 0)
                            _vlozAbs(ref DenPrislSmenyOd2, ref DenPrislSmenyDo2, ref dny3, ref hodiny3, mzdKod, k, ref absence);
                        break;
                    // Any other Mzdzpm value produces no rows for this code.
                    default:
                        break;
                }
            }

            return absence;
        }

        /// <summary>
        /// Appends one row for a finished run and then resets the caller's start, end and totals
        /// through ref. When either date is null, nothing is added or reset.
        /// </summary>
        private void _vlozAbs(ref DateTime? aZac, ref DateTime? aKon, ref decimal dny, ref decimal hodiny, int mzd_kod, int dch_kod, ref List<Dch_SumaceD4> res)
        {
            if (aZac != null && aKon != null)
            {
                // A wage code of 0 or less still resets the run but adds no row.
                if (mzd_kod > 0)
                {
                    var typ = DchCistyVykazTyp.absence;
                    // Codes that ParametryDochazky recognizes as substitute holiday leave are
                    // typed as nahradaZaSvatek. The holiday bonus builder subtracts these rows.
                    if (new ParametryDochazky().IsKodNS(dch_kod))
                        typ = DchCistyVykazTyp.nahradaZaSvatek;

                    // Hodiny is rounded to two decimals, while Doba is built from the unrounded
                    // hours.
                    var abs = new Dch_SumaceD4()
                    {
                        DatOd = aZac,
                        DatDo = aKon,
                        Dny = dny,
                        Doba = TimeSpan.FromHours((double)hodiny),
                        Hodiny = Math.Round(hodiny,2),
                        MzdKod = mzd_kod,
                        DchKod = dch_kod,
                        Typ = typ
                    };
                    res.Add(abs);
                }
                aZac = null;
                aKon = null;
                dny = 0;
                hodiny = 0;
            }
        }

        /// <summary>
        /// Returns the first period in vyk that overlaps the shift's interval, checked in
        /// collection order, or null if none does.
        /// </summary>
        private ITimePeriod findOverlapsSmenu(SmenaPlanovana sm, TimePeriodCollection vyk)
        {
            foreach (ITimePeriod tr in vyk)
            {
                if (sm.Interval.OverlapsWith(tr))
                {
                    return tr;
                }
            }
            return null;
        }
    }
}
