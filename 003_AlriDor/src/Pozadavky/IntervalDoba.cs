/*
 * Pairs a time range with an optional explicit length and a code object, and reports one Duration
 * that prefers the explicit length over the range's own length. The main constructor keeps the
 * explicit length only when no full range is given or the given range lasts zero minutes. The
 * other constructors pass through it with no explicit length, so for them Duration is always the
 * range length.
 */
using System;
using Itenso.TimePeriod;
using AlriDor.Dochazka;

namespace AlriDor.Pozadavky
{
    public class IntervalDoba
    {
        public TimeRange Interval { get; set; }
        public TimeSpan? Doba { get; set; }
        public DchKod KodVlastnosti { get; set; }
        /// <summary>
        /// Doba wins when set. Otherwise the length of Interval is used, which is zero for the
        /// empty range made by the parameterless constructor.
        /// </summary>
        public TimeSpan Duration
        {
            get {
                TimeSpan span;

                span = new TimeSpan();

                if (Doba.HasValue)
                {
                    span = span.Add(Doba.Value);
                }
                else
                {
                    span = span.Add(Interval.Duration);
                }
                return span;
            }
        }

        public IntervalDoba()
        {
            Interval = new TimeRange();
            KodVlastnosti = new DchKod();
        }

        public IntervalDoba(DateTime? start, DateTime? end, TimeSpan?  cas, DchKod kodVlastnosti)
        {
            Interval = new TimeRange();
            if (start.HasValue && end.HasValue)
            {
                TimeRange tmr = new TimeRange(start.Value, end.Value, false);
                Interval = tmr;
                // For example, start 08:00, end 08:00 and cas 4 h gives Duration 4 h, while start
                // 08:00, end 12:00 and cas 2 h drops cas and gives 4 h.
                if (Interval.Duration.TotalMinutes == 0 && cas.HasValue)
                {
                    Doba = cas;
                }
            }
            else
            {
                // Without both ends, Interval stays an empty range and only cas can give a length.
                if (cas.HasValue)
                {
                    Doba = cas;
                }
            }

            KodVlastnosti = kodVlastnosti;
        }

        public IntervalDoba(DateTime start, DateTime end, DchKod kodVlastnosti) : this(start, end, null, kodVlastnosti) { }

        public IntervalDoba(TimeRange tmr, DchKod kodVlastnosti) : this(tmr.Start, tmr.End, null, kodVlastnosti) { }
    }
}
