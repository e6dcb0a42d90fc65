/*
 * Tests the durations IntervaloveD4 derives from one shift, built the same way for both record
 * types: 6:00 to 14:30 with two overlapping breaks cut out by the TimePeriodLibrary subtractor.
 * The worked-time test checks that a record of type ODPRAC_DOBA counts what is left as work. The
 * absence test checks that an ABSENCE record counts the same time as absence instead.
 */
using System;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using Itenso.TimePeriod;
using Xunit;

namespace Backend.Tests.Dochazka
{
    /// <summary>AlriDor.Dochazka.D4.IntervaloveD4: worked time of a shift once its breaks are cut out.</summary>
    public class IntervaloveD4Tests
    {
        private static IntervaloveD4 Shift(TypDchZaznamu typ)
        {
            var den = new DateTime(2026, 3, 2);
            var interval = new IntervaloveD4 { TypZaznamu = typ, Interval = new TimeRange(den.AddHours(6), den.AddHours(14.5)) };
            interval.PrestavkyIntervaly.Add(new TimeRange(den.AddHours(10), den.AddHours(10.5)));
            // The second break overlaps the first by 15 minutes, so together they remove 10:00 to
            // 11:00, one hour and not 1.25: 8.5 h less 1 h leaves 7.5 h, in the two pieces 6:00 to
            // 10:00 and 11:00 to 14:30.
            interval.PrestavkyIntervaly.Add(new TimeRange(den.AddHours(10.25), den.AddHours(11)));
            // As the attendance engine does: the shift without its breaks.
            interval.BezPrestavekIntervaly.AddAll(new TimePeriodSubtractor<TimeRange>().SubtractPeriods(
                new TimePeriodCollection { interval.Interval }, interval.PrestavkyIntervaly));
            return interval;
        }

        [Fact]
        public void WorkedRecord_CountsTheShiftLessItsOverlappingBreaks()
        {
            IntervaloveD4 worked = Shift(TypDchZaznamu.ODPRAC_DOBA);

            Assert.Equal(2, worked.BezPrestavekIntervaly.Count);
            Assert.Equal(TimeSpan.FromHours(7.5), worked.Odpracovano);
            Assert.Equal(TimeSpan.Zero, worked.Absence);
            worked.Doba = TimeSpan.FromMinutes(15);
            // The test expects Doba added to the break-free time: 7.5 h plus 15 minutes gives 7.75
            // h.
            Assert.Equal(TimeSpan.FromHours(7.75), worked.DobaBezPrestavek);
        }

        [Fact]
        public void AbsenceRecord_CountsItsIntervalsAsAbsenceNotWork()
        {
            IntervaloveD4 absence = Shift(TypDchZaznamu.ABSENCE);

            Assert.Equal(TimeSpan.Zero, absence.Odpracovano);
            Assert.Equal(TimeSpan.FromHours(7.5), absence.Absence);
            // An absence record is expected to list no worked intervals at all, not just zero
            // worked time.
            Assert.Empty(absence.OdpracovanoIntervaly);
        }
    }
}
