using System;
using System.Collections.Generic;
using AlriDor.Funkce;
using Itenso.TimePeriod;

namespace AlriDor.Extensions
{
    /// <summary>
    /// Rozšíření pro DateTime, která používá docházka: týdny měsíce (pondělí až neděle), minuty, zaokrouhlování průchodů.
    /// </summary>
    public static partial class DateTimeExtensions
    {
        /// <summary>Minuty od d do konec (F_DateTime.MinutesAfter).</summary>
        public static long MinutesAfter(this DateTime d, DateTime konec)
        {
            return F_DateTime.MinutesAfter(d, konec);
        }

        public static DateTime AddWeeks(this DateTime d, int tydnu)
        {
            return d.AddDays(7 * tydnu);
        }

        /// <summary>Dřívější ze dvou časů.</summary>
        public static DateTime Min(this DateTime d, DateTime jiny)
        {
            return d <= jiny ? d : jiny;
        }

        /// <summary>Číslo dne v týdnu od pondělí (1) do neděle (7).</summary>
        public static int DayToInt1(this DayOfWeek den)
        {
            return den == DayOfWeek.Sunday ? 7 : (int)den;
        }

        /// <summary>Datum z pole {rok, měsíc, den}; jiné pole nebo neplatné datum dává null.</summary>
        public static DateTime? ToDateTime(this int[] datum)
        {
            if (datum == null || datum.Length != 3) return null;
            try { return new DateTime(datum[0], datum[1], datum[2]); }
            catch (ArgumentOutOfRangeException) { return null; }
        }

        private static DateTime _pondeli(DateTime d)
        {
            return d.Date.AddDays(-(d.DayOfWeek.DayToInt1() - 1));
        }

        /// <summary>Všechny týdny (pondělí 00:00 až neděle 23:59:59), které zasahují do měsíce obdobi.</summary>
        public static List<TimeInterval> GetAllWeeksForMonth(this DateTime obdobi)
        {
            var ret = new List<TimeInterval>();
            for (DateTime po = _pondeli(obdobi.PrvniDen()); po <= obdobi.PosledniDen(); po = po.AddDays(7))
                ret.Add(new TimeInterval(po, po.AddDays(7).AddSeconds(-1)));
            return ret;
        }

        /// <summary>Týdny, jejichž neděle padne do měsíce obdobi.</summary>
        public static List<TimeInterval> GetAllWeeksEndsInMonth(this DateTime obdobi)
        {
            return GetAllWeeksForMonth(obdobi).FindAll(aa => aa.End.Date <= obdobi.PosledniDen() && aa.End.Date >= obdobi.PrvniDen());
        }

        /// <summary>
        /// Části krajních týdnů měsíce mimo měsíc: od pondělí do konce předchozího měsíce a od začátku následujícího
        /// měsíce do neděle (jen ty, které existují).
        /// </summary>
        public static List<TimeInterval> GetWeekIntervalsExceedMonth(this DateTime obdobi)
        {
            var ret = new List<TimeInterval>();
            DateTime prvni = obdobi.PrvniDen(), posledni = obdobi.PosledniDen();
            if (prvni.DayOfWeek != DayOfWeek.Monday)
                ret.Add(new TimeInterval(_pondeli(prvni), prvni.AddSeconds(-1)));
            if (posledni.DayOfWeek != DayOfWeek.Sunday)
                ret.Add(new TimeInterval(posledni.AddDays(1), _pondeli(posledni).AddDays(7).AddSeconds(-1)));
            return ret;
        }

        /// <summary>Počet týdnů mezi dny od a do včetně (dny / 7); s celeTydny zaokrouhleno nahoru.</summary>
        public static decimal WeeksBetween(this DateTime od, DateTime @do, bool celeTydny)
        {
            decimal tydny = (decimal)((@do.Date - od.Date).TotalDays + 1) / 7;
            return celeTydny ? Math.Ceiling(tydny) : tydny;
        }

        /// <summary>Zaokrouhlí čas nahoru na násobek interval minut (s naNejblizsi na nejbližší násobek).</summary>
        public static DateTime RoundToUpMinute(this DateTime d, int interval, bool naNejblizsi)
        {
            if (interval <= 0) return d;
            long min = (long)d.TimeOfDay.TotalMinutes, zbytek = min % interval;
            if (zbytek == 0) return d;
            return d.Date.AddMinutes(naNejblizsi && zbytek * 2 < interval ? min - zbytek : min - zbytek + interval);
        }

        /// <summary>Zaokrouhlí čas dolů na násobek interval minut (s naNejblizsi na nejbližší násobek).</summary>
        public static DateTime RoundToDownMinute(this DateTime d, int interval, bool naNejblizsi)
        {
            if (interval <= 0) return d;
            long min = (long)d.TimeOfDay.TotalMinutes, zbytek = min % interval;
            if (zbytek == 0) return d;
            return d.Date.AddMinutes(naNejblizsi && zbytek * 2 >= interval ? min - zbytek + interval : min - zbytek);
        }
    }
}
