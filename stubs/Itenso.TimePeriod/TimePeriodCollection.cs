// Stand-in for Itenso.TimePeriod (the Time Period Library), which no package registry here serves:
// a list of periods that is itself a period, from its earliest start to its latest end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Itenso.TimePeriod
{
    public interface ITimePeriodContainer : IList<ITimePeriod>, ITimePeriod
    {
        void AddAll(IEnumerable<ITimePeriod> periods);
    }

    public interface ITimePeriodCollection : ITimePeriodContainer
    {
        TimeSpan TotalDuration { get; }
        bool HasGaps();
        bool HasOverlapPeriods(ITimePeriod test);
        ITimePeriodCollection IntersectionPeriods(DateTime test);
    }

    public class TimePeriodCollection : ITimePeriodCollection
    {
        private readonly List<ITimePeriod> periods = new List<ITimePeriod>();

        public TimePeriodCollection()
        {
        }

        public TimePeriodCollection(IEnumerable<ITimePeriod> timePeriods)
        {
            AddAll(timePeriods);
        }

        public int Count
        {
            get { return periods.Count; }
        }

        public ITimePeriod this[int index]
        {
            get { return periods[index]; }
            set { periods[index] = value; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>The earliest start; DateTime.MinValue when the list is empty.</summary>
        public DateTime Start
        {
            get { return periods.Count == 0 ? DateTime.MinValue : periods.Min(p => p.Start); }
        }

        /// <summary>The latest end; DateTime.MinValue when the list is empty, so that an empty list lasts no time.</summary>
        public DateTime End
        {
            get { return periods.Count == 0 ? DateTime.MinValue : periods.Max(p => p.End); }
        }

        public TimeSpan Duration
        {
            get { return End - Start; }
        }

        /// <summary>The lengths of all periods added up.</summary>
        public TimeSpan TotalDuration
        {
            get { return periods.Aggregate(TimeSpan.Zero, (sum, p) => sum + p.Duration); }
        }

        public bool HasStart
        {
            get { return periods.Count > 0 && Start != DateTime.MinValue; }
        }

        public bool HasEnd
        {
            get { return periods.Count > 0 && End != DateTime.MaxValue; }
        }

        public void Setup(DateTime newStart, DateTime newEnd)
        {
            throw new NotSupportedException("A period collection takes its start and end from its periods");
        }

        public void Add(ITimePeriod item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            periods.Add(item);
        }

        public void AddAll(IEnumerable<ITimePeriod> timePeriods)
        {
            if (timePeriods == null)
                throw new ArgumentNullException(nameof(timePeriods));
            foreach (ITimePeriod period in timePeriods)
                Add(period);
        }

        public void Insert(int index, ITimePeriod item)
        {
            periods.Insert(index, item);
        }

        public bool Remove(ITimePeriod item)
        {
            return periods.Remove(item);
        }

        public void RemoveAt(int index)
        {
            periods.RemoveAt(index);
        }

        public void Clear()
        {
            periods.Clear();
        }

        public bool Contains(ITimePeriod item)
        {
            return periods.Contains(item);
        }

        public int IndexOf(ITimePeriod item)
        {
            return periods.IndexOf(item);
        }

        public void CopyTo(ITimePeriod[] array, int arrayIndex)
        {
            periods.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ITimePeriod> GetEnumerator()
        {
            return periods.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>True when some moment between Start and End lies in none of the periods.</summary>
        public bool HasGaps()
        {
            DateTime reach = DateTime.MinValue;
            bool first = true;
            foreach (ITimePeriod period in periods.OrderBy(p => p.Start))
            {
                if (!first && period.Start > reach)
                    return true;
                if (first || period.End > reach)
                    reach = period.End;
                first = false;
            }
            return false;
        }

        /// <summary>True when one of the periods shares more than a touching moment with <paramref name="test"/>.</summary>
        public bool HasOverlapPeriods(ITimePeriod test)
        {
            return periods.Any(p => p.OverlapsWith(test));
        }

        /// <summary>The periods that hold the moment <paramref name="test"/>.</summary>
        public ITimePeriodCollection IntersectionPeriods(DateTime test)
        {
            return new TimePeriodCollection(periods.Where(p => p.HasInside(test)));
        }

        public bool HasInside(DateTime test)
        {
            return periods.Count > 0 && test >= Start && test <= End;
        }

        public bool HasInside(ITimePeriod test)
        {
            return HasInside(test.Start) && HasInside(test.End);
        }

        public bool IntersectsWith(ITimePeriod test)
        {
            return periods.Count > 0 && test.Start <= End && test.End >= Start;
        }

        public bool OverlapsWith(ITimePeriod test)
        {
            PeriodRelation relation = GetRelation(test);
            return periods.Count > 0 && relation != PeriodRelation.After && relation != PeriodRelation.StartTouching
                && relation != PeriodRelation.EndTouching && relation != PeriodRelation.Before;
        }

        public PeriodRelation GetRelation(ITimePeriod test)
        {
            return TimeRange.Relation(this, test);
        }
    }
}
