/*
 * Adds TimeSpan helpers for parts below a millisecond, rounding to whole hours or minutes,
 * hour-based formatting, and spans measured in weeks. One tick is 100 ns, so microseconds are
 * ticks divided by 10 and nanoseconds are ticks times 100.
 */
using System;

namespace AlriDor.Extensions
{
	public static class TimeSpanExtensions
	{
		/// <summary>
		/// Rebuilds the span from whole days down to whole milliseconds and converts the leftover
		/// ticks. E.g. 1.0012345 s is 10,012,345 ticks, the rebuilt 1.001 s is 10,010,000, and the
		/// 2345 leftover ticks give 234 µs.
		/// </summary>
		public static int Microseconds(this TimeSpan span)
		{
			var microSecondsTimeSpan = new TimeSpan(
				span.Days, span.Hours, span.Minutes, span.Seconds, span.Milliseconds);
			return (int)((span - microSecondsTimeSpan).Ticks / 10);
		}

		public static double TotalMicroseconds(this TimeSpan span)
		{
			return span.Ticks / 10;
		}

		public static int Nanoseconds(this TimeSpan span)
		{
			var nsTimeSpan = new TimeSpan(
				span.Days, span.Hours, span.Minutes, span.Seconds, span.Milliseconds);
			double microsecondTicks = nsTimeSpan.Ticks + (span.Microseconds() * 10);
			return (int)((span.Ticks - microsecondTicks) * 100);
		}

		public static double TotalNanoseconds(this TimeSpan span)
		{
			return span.Ticks * 100;
		}

		/// <summary>
		/// Rounds up to the next whole hour unless the total is already whole: 1 h 10 min becomes 2
		/// h, and 3 h stays 3 h.
		/// </summary>
		public static TimeSpan HoursUp(this TimeSpan span)
		{
			decimal d = (decimal)span.TotalHours;
			if (d == decimal.Truncate(d))
			{
				return span;
			}
			else
			{
				return TimeSpan.FromHours((double)Math.Truncate(d) + 1);
			}
		}

		public static System.TimeSpan TruncateMinutes(this TimeSpan span)
		{
			return System.TimeSpan.FromMinutes(Math.Truncate(Math.Truncate(span.TotalMinutes)));
		}

		public static System.TimeSpan HoursTruncate(this TimeSpan span)
		{
			return System.TimeSpan.FromHours(Math.Truncate(span.TotalHours));
		}
		/// <summary>
		/// Hours are the truncated total, so 27 h 5 min prints as "27:05" rather than wrapping at a
		/// day.
		/// </summary>
		public static string FormatTotalHours(this TimeSpan span)
		{
			return String.Format("{0:D2}:{1:D2}", (int)span.TotalHours, span.Minutes);
		}

		public static TimeSpan Abs(this TimeSpan span)
		{
			return (span.Ticks < 0) ? span.Negate() : span;
		}

		public static TimeSpan Week
		{
			get { return TimeSpan.FromDays(7); }
		}

		public static TimeSpan Weeks(int pocet)
		{
			return System.TimeSpan.FromDays(7 * pocet);
		}

		public static TimeSpan Min(TimeSpan a, TimeSpan b) => a < b ? a : b;

		public static TimeSpan Max(TimeSpan a, TimeSpan b) => a > b ? a : b;
	}
}
