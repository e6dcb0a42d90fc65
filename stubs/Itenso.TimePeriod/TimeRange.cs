// Stand-in for Itenso.TimePeriod (the Time Period Library), which no package registry here serves:
// the period types that the attendance code calls. Written from the callers: a period runs from Start to End,
// both ends belong to it; GetRelation tells where this period lies against the one it is given.
using System;

namespace Itenso.TimePeriod
{
    public enum PeriodRelation
    {
        After,
        StartTouching,
        StartInside,
        InsideStartTouching,
        EnclosingStartTouching,
        Enclosing,
        EnclosingEndTouching,
        ExactMatch,
        Inside,
        InsideEndTouching,
        EndInside,
        EndTouching,
        Before,
    }

    public enum IntervalEdge
    {
        Closed,
        Open,
    }

    public interface ITimePeriod
    {
        DateTime Start { get; }
        DateTime End { get; }
        TimeSpan Duration { get; }
        bool HasStart { get; }
        bool HasEnd { get; }
        bool IsReadOnly { get; }
        void Setup(DateTime newStart, DateTime newEnd);
        bool HasInside(DateTime test);
        bool HasInside(ITimePeriod test);
        bool IntersectsWith(ITimePeriod test);
        bool OverlapsWith(ITimePeriod test);
        PeriodRelation GetRelation(ITimePeriod test);
    }

    public interface ITimeRange : ITimePeriod
    {
        new DateTime Start { get; set; }
        new DateTime End { get; set; }
        void Move(TimeSpan offset);
        ITimeRange GetIntersection(ITimePeriod period);
    }

    /// <summary>A period with a start and an end; without them it runs from DateTime.MinValue to DateTime.MaxValue.</summary>
    public class TimeRange : ITimeRange
    {
        private DateTime start;
        private DateTime end;

        public TimeRange() : this(DateTime.MinValue, DateTime.MaxValue, false)
        {
        }

        /// <summary>A moment: Start and End are both <paramref name="moment"/>.</summary>
        public TimeRange(DateTime moment) : this(moment, moment, false)
        {
        }

        public TimeRange(DateTime start, DateTime end) : this(start, end, false)
        {
        }

        public TimeRange(DateTime start, TimeSpan duration) : this(start, start.Add(duration), false)
        {
        }

        public TimeRange(DateTime start, DateTime end, bool isReadOnly)
        {
            Setup(start, end);
            IsReadOnly = isReadOnly;
        }

        public TimeRange(ITimePeriod copy) : this(copy.Start, copy.End, copy.IsReadOnly)
        {
        }

        public bool IsReadOnly { get; protected set; }

        public DateTime Start
        {
            get { return start; }
            set
            {
                CheckModify();
                if (value > end)
                    throw new ArgumentOutOfRangeException(nameof(value), "Start after End");
                start = value;
            }
        }

        public DateTime End
        {
            get { return end; }
            set
            {
                CheckModify();
                if (value < start)
                    throw new ArgumentOutOfRangeException(nameof(value), "End before Start");
                end = value;
            }
        }

        public TimeSpan Duration
        {
            get { return end - start; }
        }

        public bool HasStart
        {
            get { return start != DateTime.MinValue; }
        }

        public bool HasEnd
        {
            get { return end != DateTime.MaxValue; }
        }

        public void Setup(DateTime newStart, DateTime newEnd)
        {
            CheckModify();
            if (newStart <= newEnd)
            {
                start = newStart;
                end = newEnd;
            }
            else
            {
                start = newEnd;
                end = newStart;
            }
        }

        /// <summary>Back to a period without start and end.</summary>
        public virtual void Reset()
        {
            CheckModify();
            start = DateTime.MinValue;
            end = DateTime.MaxValue;
        }

        public void Move(TimeSpan offset)
        {
            if (offset == TimeSpan.Zero)
                return;
            Setup(start + offset, end + offset);
        }

        public virtual bool HasInside(DateTime test)
        {
            return test >= start && test <= end;
        }

        public bool HasInside(ITimePeriod test)
        {
            return HasInside(test.Start) && HasInside(test.End);
        }

        public bool IntersectsWith(ITimePeriod test)
        {
            return test.Start <= end && test.End >= start;
        }

        public bool OverlapsWith(ITimePeriod test)
        {
            PeriodRelation relation = GetRelation(test);
            return relation != PeriodRelation.After && relation != PeriodRelation.StartTouching
                && relation != PeriodRelation.EndTouching && relation != PeriodRelation.Before;
        }

        public virtual ITimeRange GetIntersection(ITimePeriod period)
        {
            if (!IntersectsWith(period))
                return null;
            return new TimeRange(period.Start > start ? period.Start : start, period.End < end ? period.End : end, IsReadOnly);
        }

        public PeriodRelation GetRelation(ITimePeriod test)
        {
            return Relation(this, test);
        }

        /// <summary>Where <paramref name="period"/> lies against <paramref name="test"/>.</summary>
        internal static PeriodRelation Relation(ITimePeriod period, ITimePeriod test)
        {
            if (period.Start > test.End)
                return PeriodRelation.After;
            if (period.End < test.Start)
                return PeriodRelation.Before;
            if (period.Start == test.Start && period.End == test.End)
                return PeriodRelation.ExactMatch;
            if (period.Start == test.End)
                return PeriodRelation.StartTouching;
            if (period.End == test.Start)
                return PeriodRelation.EndTouching;
            if (period.Start <= test.Start && period.End >= test.End)
            {
                if (period.Start == test.Start)
                    return PeriodRelation.EnclosingStartTouching;
                return period.End == test.End ? PeriodRelation.EnclosingEndTouching : PeriodRelation.Enclosing;
            }
            if (period.Start >= test.Start && period.End <= test.End)
            {
                if (period.Start == test.Start)
                    return PeriodRelation.InsideStartTouching;
                return period.End == test.End ? PeriodRelation.InsideEndTouching : PeriodRelation.Inside;
            }
            return period.Start > test.Start ? PeriodRelation.StartInside : PeriodRelation.EndInside;
        }

        protected void CheckModify()
        {
            if (IsReadOnly)
                throw new NotSupportedException("TimeRange is read-only");
        }
    }

    /// <summary>A range given by its start and its length.</summary>
    public class TimeBlock : TimeRange
    {
        /// <summary>
        /// Setting Start or End here goes through TimeRange, which keeps the other end where it is,
        /// so the length changes, and which throws when the new value passes that other end. The
        /// library's TimeBlock keeps its duration instead, moving End along when Start is set and
        /// Start along when End is set.
        /// </summary>
        public TimeBlock(DateTime start, DateTime end, bool isReadOnly = false) : base(start, end, isReadOnly)
        {
        }

        public TimeBlock(DateTime start, TimeSpan duration, bool isReadOnly = false) : base(start, start.Add(duration), isReadOnly)
        {
        }

    }

    /// <summary>A range whose ends may each be open (the moment itself does not belong to it) or closed.</summary>
    public class TimeInterval : TimeRange
    {
        public TimeInterval()
        {
        }

        public TimeInterval(DateTime start, DateTime end) : base(start, end)
        {
        }

        public TimeInterval(DateTime start, DateTime end, IntervalEdge startEdge, IntervalEdge endEdge,
            bool isIntervalEnabled, bool isReadOnly) : base(start, end, isReadOnly)
        {
            StartEdge = startEdge;
            EndEdge = endEdge;
            IsIntervalEnabled = isIntervalEnabled;
        }

        public IntervalEdge StartEdge { get; set; }

        public IntervalEdge EndEdge { get; set; }

        public bool IsIntervalEnabled { get; set; } = true;

        public override bool HasInside(DateTime test)
        {
            if (!IsIntervalEnabled)
                return base.HasInside(test);
            bool afterStart = StartEdge == IntervalEdge.Open ? test > Start : test >= Start;
            bool beforeEnd = EndEdge == IntervalEdge.Open ? test < End : test <= End;
            return afterStart && beforeEnd;
        }
    }
}
