using System;
using System.Collections.Generic;
using System.Globalization;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Extensions
{
    /// <summary>
    /// Rozšíření pro DateTime: začátky a konce měsíců a roků, převody na texty databáze.
    /// </summary>
    public static partial class DateTimeExtensions
    {
        private static readonly CultureInfo _cz = new CultureInfo("cs-CZ");

        /// <summary>První den měsíce (00:00).</summary>
        public static DateTime PrvniDen(this DateTime d)
        {
            return new DateTime(d.Year, d.Month, 1);
        }

        /// <summary>Poslední den měsíce (00:00).</summary>
        public static DateTime PosledniDen(this DateTime d)
        {
            return d.PrvniDen().AddMonths(1).AddDays(-1);
        }

        /// <summary>Poslední minuta dne (23:59).</summary>
        public static DateTime PosledniMinuta(this DateTime d)
        {
            return d.Date.AddDays(1).AddMinutes(-1);
        }

        /// <summary>Poslední minuta posledního dne měsíce.</summary>
        public static DateTime PosledniDenMinuta(this DateTime d)
        {
            return d.PosledniDen().PosledniMinuta();
        }

        /// <summary>Poslední den měsíce o mesicu měsíců dál.</summary>
        public static DateTime PosledniDenZaMesicu(this DateTime d, int mesicu)
        {
            return d.PrvniDen().AddMonths(mesicu).PosledniDen();
        }

        /// <summary>Následující den (00:00).</summary>
        public static DateTime NasledujiciDen(this DateTime d)
        {
            return d.Date.AddDays(1);
        }

        /// <summary>První den předchozího měsíce.</summary>
        public static DateTime MinulyPrvniDen(this DateTime d)
        {
            return d.PrvniDen().AddMonths(-1);
        }

        public static DateTime PrvniDenRoku(this DateTime d)
        {
            return new DateTime(d.Year, 1, 1);
        }

        public static DateTime PosledniDenRoku(this DateTime d)
        {
            return new DateTime(d.Year, 12, 31);
        }

        public static bool JePosledniVMesici(this DateTime d)
        {
            return d.Day == DateTime.DaysInMonth(d.Year, d.Month);
        }

        /// <summary>Číslo dne v týdnu, pondělí = 1 … neděle = 7.</summary>
        public static int CisloDneVTydnu(this DateTime d)
        {
            return d.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)d.DayOfWeek;
        }

        /// <summary>Zkratka dne v týdnu (Po, Út, …).</summary>
        public static string NazevDneZkracenyCs(this DateTime d)
        {
            return new[] { "Po", "Út", "St", "Čt", "Pá", "So", "Ne" }[d.CisloDneVTydnu() - 1];
        }

        public static DateTime SetSeconds(this DateTime d, int sekundy)
        {
            return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, sekundy, d.Kind);
        }

        public static DateTime RemoveSeconds(this DateTime d)
        {
            return d.SetSeconds(0);
        }

        /// <summary>Datum ve tvaru d.M.yyyy.</summary>
        public static string ToShortDateStringCZ(this DateTime d)
        {
            return d.ToString("d.M.yyyy", _cz);
        }

        /// <summary>Čas ve tvaru HH:mm.</summary>
        public static string ToCasString(this DateTime d)
        {
            return d.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>yyyy-MM-dd HHmmss, jak se ukládá v textových sloupcích.</summary>
        public static string DateTimeToString17(this DateTime d)
        {
            return F_DateTime.DateTimeToString17(d);
        }

        public static string ToString17(this DateTime d)
        {
            return F_DateTime.DateTimeToString17(d);
        }

        /// <summary>yyyy-MM-dd HHmm.</summary>
        public static string DateTimeToString15(this DateTime d)
        {
            return F_DateTime.DateTimeToString15(d);
        }

        public static string ToString15(this DateTime d)
        {
            return F_DateTime.DateTimeToString15(d);
        }

        /// <summary>yyyy-MM-dd HH:mm:ss.</summary>
        public static string ToString19(this DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Čas HHmmss; null pro null.</summary>
        public static string TimeToString6(this DateTime? d)
        {
            return F_DateTime.TimeToString6(d);
        }

        /// <summary>Datum jako literál SQL (SqlPrikaz.DateTimeToString).</summary>
        public static string DateTimeToString(this DateTime d)
        {
            return SqlPrikaz.DateTimeToString(d);
        }

        public static string DateTimeToString(this DateTime? d)
        {
            return SqlPrikaz.DateTimeToString(d);
        }

        /// <summary>Rok, měsíc, den, hodina, minuta a sekunda jako seznam čísel.</summary>
        public static List<int> ToList(this DateTime d)
        {
            return new List<int> { d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second };
        }
    }
}
