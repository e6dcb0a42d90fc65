/*
 * Holds the difference between two dates both as calendar parts (years, months, days) and as raw
 * ticks. Every change of Start or End recomputes all parts through _set, so the fields always
 * match the current pair.
 */
using System;

namespace AlriDor
{
    /// <summary>
    /// Rozdíl mezi dvěma daty
    /// </summary>
    public class TDateSpan
    {
        private long _ticks;
        int _years;
        int _months;
        int _days;
        DateTime _start;
        DateTime _end;

        public TDateSpan(TDate startDate, TDate endDate)
        {
            _start = (DateTime)startDate;
            _end = (DateTime)endDate;

            _set();
        }

        private void _set()
        {
            _ticks = _end.Ticks - _start.Ticks;

            _years = _end.Year - _start.Year;
            _months = _end.Month - _start.Month;
            _days = _end.Day - _start.Day;

            if (_days < 0)
            {
                _months--;

                // When the end day is lower than the start day, one month is borrowed and the days
                // are counted from the start day to the end of the start month, plus the end day.
                TDate tdate = _start.AddMonths(1).AddDays(-_start.Day);

                // For example, 15 Jan 2024 to 10 Mar 2024 gives a day difference of -5, so one
                // month is borrowed and the days become 31 - 15 + 1 + 10 = 27.
                _days = tdate.Day - _start.Day + 1 + _end.Day;
            }

            if (_months < 0)
            {
                _years--;

                _months += 12;
            }
        }

        public int Years
        { get { return _years; } }

        public int Months
        { get { return _months; } }

        public int Days
        { get { return _days; } }

        /// <summary>
        /// Celkem ticků
        /// </summary>
        public long Ticks
        { get { return _ticks; } }

        /// <summary>
        /// Uses the borrowed parts, so the example above gives 0 * 12 + 1 = 1 month.
        /// </summary>
        public long TotalMonths
        { get { return (_years * 12) + _months; } }

        /// <summary>
        /// Whole days only, truncated toward zero, and negative when End precedes Start.
        /// </summary>
        public long TotalDays
        { get { return _ticks / TimeSpan.TicksPerDay; } }



        public System.DateTime Start
        {
            get { return _start; }
            set
            {
                _start = value;
                _set();
            }
        }

        public System.DateTime End
        {
            get { return _end; }
            set
            {
                _end = value;
                _set();
            }
        }
    }
}
