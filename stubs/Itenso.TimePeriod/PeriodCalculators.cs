// Stand-in for Itenso.TimePeriod (the Time Period Library), which no package registry here serves:
// union (combine), overlap (intersect) and difference (subtract) of lists of periods, each result a new list of T.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Itenso.TimePeriod
{
    internal static class PeriodSweep
    {
        /// <summary>
        /// Cuts the time line at every start and end and returns the pieces that at least
        /// <paramref name="minCover"/> periods cover, touching pieces joined when <paramref name="join"/>.
        /// </summary>
        public static List<KeyValuePair<DateTime, DateTime>> Covered(IEnumerable<ITimePeriod> periods, int minCover, bool join)
        {
            List<ITimePeriod> list = periods.Where(p => p.Duration > TimeSpan.Zero).ToList();
            List<DateTime> cuts = list.Select(p => p.Start).Concat(list.Select(p => p.End)).Distinct().OrderBy(d => d).ToList();
            var pieces = new List<KeyValuePair<DateTime, DateTime>>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                DateTime from = cuts[i], to = cuts[i + 1];
                if (list.Count(p => p.Start <= from && p.End >= to) < minCover)
                    continue;
                if (join && pieces.Count > 0 && pieces[pieces.Count - 1].Value == from)
                    pieces[pieces.Count - 1] = new KeyValuePair<DateTime, DateTime>(pieces[pieces.Count - 1].Key, to);
                else
                    pieces.Add(new KeyValuePair<DateTime, DateTime>(from, to));
            }
            return pieces;
        }

        public static TimePeriodCollection ToCollection<T>(IEnumerable<KeyValuePair<DateTime, DateTime>> pieces) where T : ITimePeriod, new()
        {
            var result = new TimePeriodCollection();
            foreach (var piece in pieces)
            {
                T period = new T();
                period.Setup(piece.Key, piece.Value);
                result.Add(period);
            }
            return result;
        }
    }

    /// <summary>Joins overlapping and touching periods into as few periods as cover the same time.</summary>
    public class TimePeriodCombiner<T> where T : ITimePeriod, new()
    {
        public virtual ITimePeriodCollection CombinePeriods(ITimePeriodContainer periods)
        {
            if (periods == null)
                throw new ArgumentNullException(nameof(periods));
            return PeriodSweep.ToCollection<T>(PeriodSweep.Covered(periods, 1, true));
        }
    }

    /// <summary>The time that at least two of the given periods share.</summary>
    public class TimePeriodIntersector<T> where T : ITimePeriod, new()
    {
        public virtual ITimePeriodCollection IntersectPeriods(ITimePeriodContainer periods, bool combinePeriods = true)
        {
            if (periods == null)
                throw new ArgumentNullException(nameof(periods));
            return PeriodSweep.ToCollection<T>(PeriodSweep.Covered(periods, 2, combinePeriods));
        }
    }

    /// <summary>The time of the source periods that none of the subtracting periods covers.</summary>
    public class TimePeriodSubtractor<T> where T : ITimePeriod, new()
    {
        /// <param name="combinePeriods">true: the source periods are first joined, so the result covers their union;
        /// false: each source period keeps its own remainders.</param>
        /// <param name="ignoreEmptyPeriods">false: a source period of no length stays in the result.</param>
        public virtual ITimePeriodCollection SubtractPeriods(ITimePeriodContainer sourcePeriods,
            ITimePeriodCollection subtractingPeriods, bool combinePeriods = true, bool ignoreEmptyPeriods = true)
        {
            if (sourcePeriods == null)
                throw new ArgumentNullException(nameof(sourcePeriods));
            if (subtractingPeriods == null)
                throw new ArgumentNullException(nameof(subtractingPeriods));

            IEnumerable<ITimePeriod> sources = combinePeriods
                ? PeriodSweep.ToCollection<TimeRange>(PeriodSweep.Covered(sourcePeriods, 1, true))
                : sourcePeriods.OrderBy(p => p.Start).ToList();
            var holes = PeriodSweep.Covered(subtractingPeriods, 1, true);

            var rests = new List<KeyValuePair<DateTime, DateTime>>();
            foreach (ITimePeriod source in sources)
            {
                DateTime from = source.Start;
                foreach (var hole in holes)
                {
                    if (hole.Value <= from || hole.Key >= source.End)
                        continue;
                    if (hole.Key > from)
                        rests.Add(new KeyValuePair<DateTime, DateTime>(from, hole.Key));
                    from = hole.Value;
                }
                if (from < source.End || (!ignoreEmptyPeriods && source.Start == source.End))
                    rests.Add(new KeyValuePair<DateTime, DateTime>(from, source.End));
            }
            return PeriodSweep.ToCollection<T>(rests);
        }
    }
}
