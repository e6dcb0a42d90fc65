/*
 * Checks planned attendance shifts against scheduling rules and flags the offending records in
 * place. The rules check keeps the records in a window around the period, splits them by pl, and
 * chains four extension methods over each group. The first two checks share a gap list that is
 * built once and passed on by ref. Each check marks failing shifts through l and adds to a shared
 * error count only for shifts that start in the period's month. A separate overlap check marks
 * conflicts through e, or removes records from the day list when oprav is high enough. Helpers
 * parse time spans from text, build the gap list and turn a month into a date range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using Itenso.TimePeriod;

using ExpressionEvaluator;

using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Dochazka
{

    /// <summary>
    /// Pomocné metody pro plánování směn na konkrétní období
    /// </summary>
    public static partial class PlanovaniSmen
    {

        /// <summary>
        /// Kontrola čerpání v rozmezí dat
        ///  * je limit čerpání proto aby byl mezi směnami v součtu alespoň X
        ///  * je limit čerpání proto aby byl v každých Y dní alespoň Z dní volna                                       
        /// </summary>
        private static int _kontrolaLegislativy(
            ref List<dch_zaznam> smeny, List<dch_kod> dchKody, 
            DateTime obdobi, DateTime? data_od, DateTime? data_do, TimeSpan? maxSmena, TimeSpan? minMezi, TimeSpan? minVtydnu, TimeSpan? tyden, TimeSpan? maxDPP, PlanSmen sm, 
            List<dch_kod> dchKodyPrest)
        {
            // err collects the violations counted by both pl groups and is the method's result.
            DateTime dt_od, dt_do; int err = 0;
            if (data_od != null && data_do != null)
            {
                // The window is widened by one day on each side, so shifts next to the period
                // edges are still compared with the shifts inside it.
                dt_od = data_od.Value.AddDays(-1); dt_do = data_do.Value.AddDays(1);
            }
            else
            {
                dt_od = obdobi.PrvniDen().AddDays(-1); dt_do = obdobi.PosledniDen().AddDays(1);
            }

            if (tyden != null)
            {
                // When a week length is given, the start moves back a full week before the
                // period's first day so the weekly rest check can see the previous week; the end
                // of the window stays as set above.
                dt_od = obdobi.PrvniDen().Add(-tyden.Value);
            }

            // Records need both a start and an end, and they are sorted by Start so the gap
            // calculation sees them in time order.
            var list = smeny
                .FindAll(x => 
                    !dchKody.Exists(y => y.kod == x.kod && y.idents.Contains(2)) && //neuvažuj zápornou hodinu
                    !dchKody.Exists(y => y.kod == x.kod && y.idents.Any(i => i >= 500 && i <= 582)) && //symboly DPN a DPS
                    x.hod_od.Value.Date >= dt_od && x.hod_od.Value.Date <= dt_do && x.HasStart && x.HasEnd)
                .OrderBy(x => x.Start).ToList();

            List<dch_mezera> mezery = null;

            list.FindAll(x => x.pl == 1).kontrolaMezismenneVolno(obdobi, minMezi, ref err, ref mezery).kontrolaVolnoVRamciTydne(obdobi, minVtydnu, tyden, ref err, ref mezery).kontrolaMaxDelkaSmeny(obdobi, maxSmena, ref err).kontrolaMaxDPP(sm, obdobi, maxDPP, dchKodyPrest, ref err);
            // The gaps cached by the first group's chain belong to that group's shifts, so they
            // are cleared before the other group's chain runs.
            mezery = null;
            list.FindAll(x => x.pl == 0).kontrolaMezismenneVolno(obdobi, minMezi, ref err, ref mezery).kontrolaVolnoVRamciTydne(obdobi, minVtydnu, tyden, ref err, ref mezery).kontrolaMaxDelkaSmeny(obdobi, maxSmena, ref err).kontrolaMaxDPP(sm, obdobi, maxDPP, dchKodyPrest, ref err);

            return err;
        }

        private static List<dch_zaznam> kontrolaMezismenneVolno(this List<dch_zaznam> list, DateTime obdobi, TimeSpan? minMezi, ref int err, ref List<dch_mezera> mezery)
        {
            // A single shift has no gap, so at least two are needed.
            if (minMezi != null && list.Count > 1)
            {
                TimeSpan minMezera11 = minMezi.Value;
                // Gaps already built earlier in the chain are reused, and the list is handed back
                // by ref for the weekly check.
                mezery = mezery ?? list.getMezery();
                int e = 0;
                mezery.FindAll(x => x.Duration < minMezera11).ForEach(m =>
                {
                    dch_zaznam smenaPrvni = m.Smeny.Item1 as dch_zaznam;
                    dch_zaznam smenaDruha = m.Smeny.Item2 as dch_zaznam;

                    smenaPrvni.l = 1;
                    smenaDruha.l = 1;

                    // Both shifts are always marked l=1, but the gap counts as one error only when
                    // one of its shifts starts in the period's month. Shifts from neighbouring
                    // months in the widened window are marked but not counted.
                    if (smenaPrvni.Start.PrvniDen() == obdobi.PrvniDen() || smenaDruha.Start.PrvniDen() == obdobi.PrvniDen()) e++;
                });
                err += e;
            }

            return list;
        }

        private static List<dch_zaznam> kontrolaVolnoVRamciTydne(this List<dch_zaznam> list, DateTime obdobi, TimeSpan? minVtydnu, TimeSpan? tyden, ref int err, ref List<dch_mezera> mezery)
        {
            if (minVtydnu != null && tyden != null && list.Count > 1)
            {
                TimeSpan minMezera35 = minVtydnu.Value;
                TimeSpan minMezera7d = tyden.Value;
                mezery = mezery ?? list.getMezery();
                int e = 0;

                List<dch_mezera> dlouhePauzy = mezery.FindAll(x => x.Duration >= minMezera35);
                // The extra pause is built from a range 20 to 15 days before the period start and
                // the first shift of the list.
                dlouhePauzy.Add(new dch_mezera(new TimeRange(obdobi.PrvniDen().AddDays(-20), obdobi.PrvniDen().AddDays(-15), false), list.First())); //kvůli prvnímu týdnu v obdobi

                // A shift passes if some long pause lies strictly before it or ends where it
                // begins, no further away than tyden minus minVtydnu. Example: with 7 days and 35
                // hours, the pause must end at most 5 days 13 hours before the shift. Any other
                // shift gets l=2.
                list.FindAll(s => !dlouhePauzy.Exists(p => ((p.GetRelation(s) == PeriodRelation.Before || p.GetRelation(s) == PeriodRelation.EndTouching) && p.getVzdalenost(s) <= minMezera7d - minMezera35)))
                    .ForEach(s =>
                {
                    s.l = 2;
                    if (s.Start.PrvniDen() == obdobi.PrvniDen()) e++;
                });

                err += e;
            }

            return list;
        }

        private static List<dch_zaznam> kontrolaMaxDelkaSmeny(this List<dch_zaznam> list, DateTime obdobi, TimeSpan? maxSmena, ref int err)
        {
            // This check also needs at least two records, so a list with one shift is not checked.
            if (maxSmena != null && list.Count > 1)
            {
                TimeSpan maxDelkaSmeny = maxSmena.Value;
                int e = 0;

                // The net length is the span minus the pr break minutes, which are subtracted only
                // when uv has no value. Example: a 12-hour span with pr 30 and no uv counts as
                // 11.5 hours.
                list.FindAll(s => zaznamToSpan(s) - TimeSpan.FromMinutes(!s.uv.HasValue ? s.pr : 0) > maxDelkaSmeny).ForEach(s =>
                {
                    s.l = 3;
                    if (s.Start.PrvniDen() == obdobi.PrvniDen()) e++;
                });

                err += e;
            }

            return list;
        }

        private static List<dch_zaznam> kontrolaMaxDPP(this List<dch_zaznam> list, PlanSmen sm, DateTime obdobi, TimeSpan? legMaxDPP, List<dch_kod> dchKodyPrest, ref int err)
        {
            if (legMaxDPP != null)
            {
                if (sm.dpp != null)
                {
                    // The check runs only when aktMzdObdobi is set and dataOd is not after it.
                    if (sm.aktMzdObdobi != null && sm.dataOd <= sm.aktMzdObdobi)
                    {
                        // dpp_hod is reset to the base dpp hours on each call, so the second pl
                        // group's call starts a fresh sum.
                        sm.dpp_hod = sm.dpp;

                        // The range runs from aktMzdObdobi to the first day of dataDo's month, or
                        // to one month after obdobi when dataDo is null. An empty or reversed
                        // range skips the summing.
                        DateTime obdp_od = sm.aktMzdObdobi.Value, obdp_do = sm.dataDo != null ? sm.dataDo.GetValueOrDefault().PrvniDen() : obdobi.AddMonths(1);
                        if (obdp_od < obdp_do)
                        {
                            OmezitPlanZamce(list, obdp_od, obdp_do, dchKodyPrest).OrderBy(x => x.hod_od).ToList().ForEach(s =>
                            {
                                // Net hours are added in hod_od order. Each shift at which the
                                // running total is above the limit gets l=4; this check never
                                // changes err.
                                sm.dpp_hod += F_DateTime.TimeSpanToDecimal(zaznamToSpan(s) - TimeSpan.FromMinutes(!s.uv.HasValue ? s.pr : 0), "h");
                                if (sm.dpp_hod > F_DateTime.TimeSpanToDecimal(legMaxDPP.Value, "h")) s.l = 4;
                            });
                        }
                    }
                }
            }

            return list;
        }

        public static TimeSpan[] readTimeSpan(string par)
        {
            // Only runs of digits are taken, so separators and minus signs are ignored.
            Regex regex = new Regex(@"\d+");
            Queue<int> q = new Queue<int>();
            foreach (Match m in regex.Matches(par))
                q.Enqueue(m.Value.TryParse<int>());

            List<TimeSpan> ts = new List<TimeSpan>();
            // Numbers are used in threes as days, hours and minutes, and one or two left over are
            // dropped. Example: "0 11 0 1 11 0" gives 11 hours and 1 day 11 hours.
            while (q.Count >= 3)
                ts.Add(new TimeSpan(q.Dequeue(), q.Dequeue(), q.Dequeue(), 0));

            return ts.ToArray();
        }

        public static List<dch_mezera> getMezery(this IEnumerable<ITimeRange> timeRanges)
        {
            List<dch_mezera> mezery = new List<dch_mezera>();

            // After sorting, each range is compared only with ranges that start later.
            var sorted = timeRanges.OrderBy(x => x.Start).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                ITimeRange p = sorted[i];
                ITimeRange n = null;
                int j = i + 1;
                while (n == null)
                {
                    if (j >= sorted.Count) break;
                    n = sorted[j];
                    // Any relation other than Before, such as overlapping or touching, means there
                    // is no gap. The later range becomes the new predecessor and the outer index
                    // jumps to it. Example: ranges 6–14, 13–20 and 22–30 give one gap, between
                    // 13–20 and 22–30.
                    if (p.GetRelation(n) != PeriodRelation.Before)
                    {
                        p = n; n = null;
                        i = j; j = i + 1;
                    }
                }

                // No later range is left, so no more gaps can follow.
                if (n == null) break;
                mezery.Add(new dch_mezera(p, n)); //mezera v čase
            }

            return mezery;
        }

        private static TimeSpan getVzdalenost(this ITimeRange prvni, ITimeRange druhy)
        {
            PeriodRelation rel = prvni.GetRelation(druhy);
            // Gives the free time between two ranges that lie strictly apart, in either order;
            // overlapping or touching ranges give zero.
            return rel == PeriodRelation.After || rel == PeriodRelation.Before ? rel == PeriodRelation.Before ? druhy.Start - prvni.End : prvni.Start - druhy.End : default(TimeSpan);
        }

        private static void _kontrolaPrekryti(List<dch_zaznam> dny_kody, List<dch_kod> dchKody, DateTime obdobi, DateTime? data_od, DateTime? data_do)
        {
            if (dny_kody != null)
            {
                DateTime dt_od, dt_do;
                if (data_od != null && data_do != null)
                {
                    dt_od = data_od.Value; dt_do = data_do.Value;
                }
                else
                {
                    dt_od = obdobi.Date.PrvniDen();
                    dt_do = obdobi.Date.PosledniDen();
                }

                // The window is widened by a day on each side. The overload gets a FindAll copy
                // and the default oprav, so its effect here is the e flags it sets on the shared
                // record objects.
                _kontrolaPrekryti(dny_kody.FindAll(x => x.hod_od.Value.Date >= dt_od.AddDays(-1) && x.hod_od.Value.Date <= dt_do.AddDays(1)), dchKody);
            }
        }

        ///Otestuj jestli je smena mezi jinymi
        public static List<dch_zaznam> _kontrolaPrekryti(List<dch_zaznam> den, List<dch_kod> dchKody, Int16 oprav = 0)
        {
            // e is cleared first so the flags reflect only this run. Later steps overwrite earlier
            // flags, so a record keeps the last flag set.
            den.ForEach(x => x.e = 0);

            // Only planned records (typ 0 or 2) that have both times and a known code that is not
            // a break take part in the first three checks.
            List<dch_zaznam> zaznamy = den.FindAll(x =>
                (x.typ == 0 || x.typ == 2) && x.hod_od != null && x.hod_do != null && x.kod != null &&
                dchKody.FirstOrDefault(y => y.kod == x.kod)?.prestavka != true &&
                dchKody.FirstOrDefault(y => y.kod == x.kod) != null);

            List<dch_zaznam> jiz_hotove = new List<dch_zaznam>();
            foreach (dch_zaznam z in zaznamy.FindAll(x => x.hod_do != null && x.hod_od != null && x.hod_do > x.hod_od))
            {
                // Every record with a positive span marks each other record on the same start date
                // with e=1, so two timed shifts on one date mark each other. From oprav 3 up,
                // those records are removed from den instead. The loops iterate over FindAll
                // copies, so removing from den does not disturb them.
                foreach (dch_zaznam n in zaznamy.FindAll(x => x != z).FindAll(x => x.hod_od.Value.Date == z.hod_od.Value.Date))
                {
                    if (oprav < 3) n.e = 1;
                    else den.RemoveAll(x => x.guid == n.guid);
                }
            }

            //sdruží dny
            List<dch_zaznam> poDnech = new List<dch_zaznam>();

            // Records whose end is not after their start are whole-day entries, and poDnech keeps
            // the first one found for each date.
            var dny = zaznamy.FindAll(x => x.hod_do != null && x.hod_od != null && x.hod_do <= x.hod_od);
            foreach (dch_zaznam z in dny)
            {
                foreach (dch_zaznam n in dny.FindAll(x => x.hod_od.Value.Date == z.hod_od.Value.Date))
                {
                    if (z.hod_od.Value.Date == n.hod_od.Value.Date)
                    {
                        if (poDnech.FindAll(x => x.hod_od.Value.Date == z.hod_od.Value.Date).Count == 0) poDnech.Add(z);
                    }
                }

                jiz_hotove.Add(z);
            }

            jiz_hotove = new List<dch_zaznam>();

            foreach (dch_zaznam n in poDnech)
            {
                List<dch_zaznam> automaticky_Pouze = zaznamy.FindAll(x => x != n && x.hod_od.Value.Date == n.hod_od.Value.Date && x.typ == 2),
                    jinak_NoDne = zaznamy.FindAll(x => x != n && x.hod_od.Value.Date == n.hod_od.Value.Date);

                // One typ 2 record per date is exempt. Every other record on that date whose end
                // differs from its start gets e=2.
                if (automaticky_Pouze.Count > 0) jinak_NoDne.Remove(automaticky_Pouze[0]);
                foreach (dch_zaznam z in jinak_NoDne.FindAll(x => x.hod_do != x.hod_od))
                {
                    if (oprav < 3) z.e = 2;
                    else den.RemoveAll(x => x.guid == z.guid);
                }
            }

            //překrytí fixní dny s jinými
            foreach (dch_zaznam z in zaznamy.FindAll(
                x => (x.typ == 0 || x.typ == 2) &&
                x.hod_od != null && x.hod_do != null && x.hod_do > x.hod_od))
            {
                // Fixed records are typ 0 records without idProv. The three conditions together
                // mean the two ranges share time. From oprav 3 up, only the fixed record x is
                // removed, while z stays in den with e=3.
                List<dch_zaznam> fixOstatni = zaznamy.FindAll(x => (
                    x.idProv == null && x.typ == 0 && z.guid != x.guid));

                foreach (dch_zaznam x in fixOstatni)
                {
                    if ((x.hod_do > z.hod_od && x.hod_do <= z.hod_do) ||
                        (x.hod_od >= z.hod_od && x.hod_od < z.hod_do) ||
                        (x.hod_od < z.hod_do && x.hod_do > z.hod_od))
                    {
                        if (oprav < 3)
                        {
                            x.e = 3;
                            z.e = 3;
                        }
                        else
                        {
                            x.e = 3;
                            z.e = 3;
                            den.RemoveAll(n => n.guid == x.guid);
                        }
                    }
                }
                jiz_hotove.Add(z);
            }

            jiz_hotove = new List<dch_zaznam>();

            //kontrola na ověření že je výkon v rámci směny
            List<dch_zaznam> direkt = den.FindAll(x => (x.typ != 0 && x.typ != 2) && x.hod_od != null && x.hod_do != null && x.hod_do > x.hod_od);

            foreach (dch_zaznam z in direkt)
            {
                foreach (dch_zaznam n in den.FindAll(x => x.guid != z.guid && (x.typ == 0 || x.typ == 2) && x.hod_od != null && x.hod_do != null))
                {
                    // Here records that are neither typ 0 nor 2 are checked against planned ones.
                    // When both codes are breaks, ranges that only touch also count. Example: a
                    // break from 10:00 to 10:30 and a planned break from 10:30 to 11:00 both get
                    // e=6, while other codes at those times would not.
                    bool obePrestavky = (dchKody.FirstOrDefault(x => x.kod == z.kod)?.prestavka ?? false) &&
                        (dchKody.FirstOrDefault(x => x.kod == n.kod)?.prestavka ?? false);

                    bool prekryti = !obePrestavky
                        ? n.hod_od < z.hod_do && n.hod_do > z.hod_od
                        : n.hod_od <= z.hod_do && n.hod_do >= z.hod_od;

                    if (prekryti)
                    {
                        if (oprav < 3)
                        {
                            n.e = 6;
                            z.e = 6;
                        }
                        else
                        {
                            n.e = 6;
                            z.e = 6;
                            den.RemoveAll(x => x.guid == n.guid);
                        }
                    }
                }
                jiz_hotove.Add(z);
            }

            jiz_hotove = new List<dch_zaznam>();

            //kontrolu který nemá smenu v rozpisu směn, nemůže zůstat v plánu
            foreach (dch_zaznam x in den.FindAll(p => p.typ == 5))
            {
                // A typ 5 record must lie wholly inside a typ 0 shift. Removal already starts at
                // oprav 2, one step lower than in the other checks.
                if (_kontrolaPrastavkaMimoSmenu(x, den, dchKody))
                {
                    if (oprav < 2) x.e = 4;
                    else den.RemoveAll(n => n.guid == x.guid);
                }
            }

            // typ 0 records whose end is not after their start get e=5.
            foreach (dch_zaznam x in den.FindAll(s => s.typ == 0 && s.hod_od != null && s.hod_do != null && s.hod_do <= s.hod_od))
            {
                if (oprav < 3) x.e = 5;
                else den.RemoveAll(n => n.guid == x.guid);
            }

            return den;
        }

        /// <summary>
        /// Returns true when no typ 0 shift with a positive span and no idProv contains p; the
        /// containment test includes both ends.
        /// </summary>
        public static bool _kontrolaPrastavkaMimoSmenu(dch_zaznam p, List<dch_zaznam> den, List<dch_kod> dchKody)
            => den.FindAll(s => s.typ == 0 && s.hod_od != null && s.hod_do != null && s.hod_do > s.hod_od && 
                s.hod_od <= p.hod_od && s.hod_do >= p.hod_do && s.idProv == null).Count() == 0;

        /// <summary>
        /// The DataObjectMethod attribute marks this as a Select method for data-source controls. A
        /// month value becomes its first day at midnight through the month's last second, and a
        /// null period passes null for both bounds.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Hashtable GetZaznamyDchPlan(DateTime? obdobi, List<os_c_key> os_cisla)
            => GetZaznamyDchPlan(obdobi != null ? obdobi.Value.PrvniDen() : obdobi,
                obdobi != null ? obdobi.Value.PrvniDen().AddMonths(1).AddSeconds(-1) : obdobi, os_cisla);
    }
}
