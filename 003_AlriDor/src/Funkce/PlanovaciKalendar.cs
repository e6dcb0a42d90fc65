/*
 * Supplies calendar facts for scheduling: per-day working-day and holiday flags read from the
 * kalendar table, holiday lists computed in code, and special-day marking on a Telerik
 * RadCalendar. GetDenInfo serves days from one cached list, loading a whole month through _nacist
 * the first time a day of that month is asked for and merging it into the same list. GetSvatky
 * builds one of two holiday sets per year, placing the Easter-based days with
 * GetVelikonocniNedele. VzlozSpecalniDnyDoKalendare and IsSvatekVcetneVikendoveho both rely on
 * GetSvatky rather than on the table.
 */
#region using
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.ServiceModel;
using System.Web;
using System.Runtime.CompilerServices;
using System.Data.Common;
using Telerik.Web.UI;
using System.Globalization;
using AlriDor.Data;
using AlriDor.Extensions;
#endregion

namespace AlriDor.Funkce
{
    #region class PlanovaciKalendar
    [Author("PH", "2015-05-07")]
    public class PlanovaciKalendar
    {
        /// <summary>
        /// Key of the single list of loaded days shared by all GetDenInfo calls; entries are added
        /// to that list in place and never removed here.
        /// </summary>
        private static String _cachekey = "planovaci_kalendar";

        #region GetDenInfo
        /// <summary>
        /// Returns the stored flags for ad_den, matched exactly including time of day. On a cache
        /// miss, or when the cached list lacks the day, the whole month is read and only dates not
        /// yet present are appended, so each date appears once. A day with no table row yields the
        /// default element and repeats the month read on every call.
        /// </summary>
        public static StrPlanovaciKalendar GetDenInfo(DateTime ad_den)
        {
            List<StrPlanovaciKalendar> l_Kalendar = CacheInfo.GetItemFromCache(_cachekey) as List<StrPlanovaciKalendar>;

            if (l_Kalendar == null)
            {
                l_Kalendar = _nacist(ad_den);
                CacheInfo.AddItemToCache(_cachekey, l_Kalendar);
            }
            else
            {
                // FirstOrDefault yields the default element when nothing matches, and its datum
                // equals default(DateTime), which this test takes to mean the day is not cached
                // yet.
                if (l_Kalendar.FirstOrDefault(ll => ll.datum == ad_den).datum == default(DateTime))
                {
                    foreach (var l_kaldat in _nacist(ad_den))
                    {
                        if (!l_Kalendar.Exists(ll => ll.datum == l_kaldat.datum))
                        {
                            l_Kalendar.Add(l_kaldat);
                        }
                    }
                }
            }

            return l_Kalendar.FirstOrDefault(ll => ll.datum == ad_den);
        }

        /// <summary>
        /// Returns one element per day from ad_od to ad_do inclusive, with default elements for
        /// days the table lacks; an ad_od later than ad_do gives an empty list.
        /// </summary>
        public static List<StrPlanovaciKalendar> GetDenInfo(DateTime ad_od,DateTime ad_do)
        {
            List<StrPlanovaciKalendar> l_dny = new List<StrPlanovaciKalendar>();

            for (DateTime l_den = ad_od; l_den <= ad_do; l_den = l_den.AddDays(1))
            {
                l_dny.Add(GetDenInfo(l_den));
            }
            return l_dny;
        }
        #endregion

        #region GetSvatky / GetVelikonocniNedele
        /// <summary>
        /// Builds the full list for every year the range touches, then keeps dates inside the
        /// inclusive bounds. From 20 December to the next 10 January, the non-IsSR set yields 24,
        /// 25 and 26 December and 1 January. Holidays are midnight values, so a datum_od with a
        /// time of day excludes that day's holiday.
        /// </summary>
        public static List<DateTime> GetSvatky(DateTime datum_od, DateTime datum_do)
        {
            List<DateTime> l_vrat = new List<DateTime>();

            for (var l_rok = datum_od.Year; l_rok <= datum_do.Year; l_rok++)
            {
                l_vrat.AddRange(GetSvatky(l_rok));
            }

            return l_vrat.FindAll(x => x >= datum_od && x <= datum_do);
        }

        /// <summary>
        /// Returns one year's holidays at midnight, the first set when Zakaznik.IsSR() is true and
        /// the second otherwise. Days under a year condition are added only from that year on, and
        /// weekdays are never checked, so a holiday falling on a weekend is still listed.
        /// </summary>
        public static List<DateTime> GetSvatky(int rok)
        {
            List<DateTime> l_ret = new List<DateTime>();
            if (Zakaznik.IsSR())
            {
                // New Year's Day
                l_ret.Add(new DateTime(rok, 1, 1));
                // Epiphany/Three Kings
                l_ret.Add(new DateTime(rok, 1, 6));
                // Good Friday
                l_ret.Add(AlriDor.Funkce.PlanovaciKalendar.GetVelikonocniNedele(rok).AddDays(-2));
                // Easter Monday
                l_ret.Add(AlriDor.Funkce.PlanovaciKalendar.GetVelikonocniNedele(rok).AddDays(+1));
                // Labour Day
                l_ret.Add(new DateTime(rok, 5, 1));
                if (rok >= 1990) // May 8th, 1945: end of WWII in Europe
                    l_ret.Add(new DateTime(rok, 5, 8));
                if (rok >= 1990) // July 5th: Saints Cyril and Methodius Day
                    l_ret.Add(new DateTime(rok, 7, 5));
                // August 29th, anniversary of the 1944 Slovak national uprising
                l_ret.Add(new DateTime(rok, 8, 29));
                // Constitution day
                if (rok >= 1994)
                    l_ret.Add(new DateTime(rok, 9, 1));
                // Day of Our Lady of Seven Sorrows
                l_ret.Add(new DateTime(rok, 9, 15));
                // Hallowmas/All Saints
                l_ret.Add(new DateTime(rok, 11, 1));
                if (rok >= 2000) // anniversary of the 1989 Velvet Revolution 
                    l_ret.Add(new DateTime(rok, 11, 17));
                // Christmas Eve, Christmas Day and St. Stephen's Day
                l_ret.Add(new DateTime(rok, 12, 24));
                l_ret.Add(new DateTime(rok, 12, 25));
                l_ret.Add(new DateTime(rok, 12, 26));
            }
            else
            {
                // New Year
                l_ret.Add(new DateTime(rok, 1, 1));
                // Good Friday
                if (rok >= 2016)
                    l_ret.Add(AlriDor.Funkce.PlanovaciKalendar.GetVelikonocniNedele(rok).AddDays(-2));
                // Easter Monday
                l_ret.Add(AlriDor.Funkce.PlanovaciKalendar.GetVelikonocniNedele(rok).AddDays(+1));
                // Labour Day
                l_ret.Add(new DateTime(rok, 5, 1));
                if (rok >= 1990) // May 8th, 1945: liberation from Nazi rule, formally ended WWII
                    l_ret.Add(new DateTime(rok, 5, 8));
                if (rok >= 1990) // July 5th: Saints Cyril and Methodius Day
                    l_ret.Add(new DateTime(rok, 7, 5));
                // July 6th: death of Jan Hus
                l_ret.Add(new DateTime(rok, 7, 6));
                // September 28th, the Day of St Wenceslas
                if (rok >= 2000)
                    l_ret.Add(new DateTime(rok, 9, 28));
                // October 28th, the anniversary of the first independent state of Czechoslovakia 
                l_ret.Add(new DateTime(rok, 10, 28));
                // November 17th, the anniversary of the Velvet Revolution
                if (rok >= 2000)
                    l_ret.Add(new DateTime(rok, 11, 17));
                // Christmas Eve, Christmas Day and St. Stephen's Day
                l_ret.Add(new DateTime(rok, 12, 24));
                l_ret.Add(new DateTime(rok, 12, 25));
                l_ret.Add(new DateTime(rok, 12, 26));
            }
            return l_ret;
        }
        /// <summary>
        /// Computes Easter Sunday: l_a and l_b are per-century constants, and l_k plus l_l give the
        /// offset from 22 March, rolling into April past day 31. For 2024: l_n = 10, l_i = 0, l_j =
        /// 1, l_k = (24 + 190) % 30 = 4, l_l = (5 + 0 + 4 + 24) % 7 = 5, so l_d = 31 and the result
        /// is 31 March.
        /// </summary>
        public static DateTime GetVelikonocniNedele(int ai_Rok)
        {

            // Years outside 1582 to 2499 match no branch and keep both constants at 0.
            int l_a = 0, l_b = 0;

            if ((ai_Rok >= 1582) && (ai_Rok <= 1699))
            {
                l_a = 22; l_b = 2;
            }
            else if ((ai_Rok >= 1700) && (ai_Rok <= 1799))
            {
                l_a = 23; l_b = 3;
            }
            else if ((ai_Rok >= 1800) && (ai_Rok <= 1899))
            {
                l_a = 23; l_b = 4;
            }
            else if ((ai_Rok >= 1900) && (ai_Rok <= 1999))
            {
                l_a = 24; l_b = 5;
            }
            else if ((ai_Rok >= 2000) && (ai_Rok <= 2099))
            {
                l_a = 24; l_b = 5;
            }
            else if ((ai_Rok >= 2100) && (ai_Rok <= 2199))
            {
                l_a = 24; l_b = 6;
            }
            else if ((ai_Rok >= 2200) && (ai_Rok <= 2299))
            {
                l_a = 25; l_b = 0;
            }
            else if ((ai_Rok >= 2300) && (ai_Rok <= 2399))
            {
                l_a = 26; l_b = 11;
            }
            else if ((ai_Rok >= 2400) && (ai_Rok <= 2499))
            {
                l_a = 25; l_b = 1;
            }

            int l_n = ai_Rok % 19;
            int l_i = ai_Rok % 4;
            int l_j = ai_Rok % 7;
            int l_k = (l_a + 19 * l_n) % 30;
            int l_l = (l_b + 2 * l_i + 4 * l_j + 6 * l_k) % 7;
            int l_d, l_m;
            if ((l_d = 22 + l_k + l_l) <= 31)
            {
                l_m = 3;
            }
            else
            {
                l_d = l_k + l_l - 9; l_m = 4;
            }
            // Caps the April result: day 26 becomes 19, and day 25 becomes 18 when l_k is 18 and
            // l_n exceeds 10.
            if ((l_d == 26) && (l_m == 4))
            {
                l_d = 19;
            }
            else if ((l_d == 25) && (l_m == 4) && (l_k == 18) && (l_n > 10))
            {
                l_d = 18;
            }

            return new DateTime(ai_Rok, l_m, l_d);
        }
        #endregion

        #region VzlozSpecalniDnyDoKalendare
        /// <summary>
        /// Appends to SpecialDays: today as rcToday; a weekly repeating Saturday and Sunday
        /// anchored on the first Saturday from today on (today itself if it is Saturday); and one
        /// non-repeating ksSvatek entry per holiday within five years either side of that Saturday.
        /// Existing entries are not checked before adding.
        /// </summary>
        public static void VzlozSpecalniDnyDoKalendare(RadCalendar calendar)
        {
            RadCalendarDay rdToday = new RadCalendarDay(calendar);
            rdToday.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Today;
            rdToday.ItemStyle.CssClass = "rcToday";
            calendar.SpecialDays.Add(rdToday);

            //Add Weekend
            DateTime l_datum = DateTime.Now.Date;
            while (l_datum.DayOfWeek != DayOfWeek.Saturday)
            {
                l_datum = l_datum.AddDays(1);
            }
            RadCalendarDay rdSaturday = new RadCalendarDay(calendar);
            rdSaturday.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Week;
            rdSaturday.Date = l_datum;
            rdSaturday.ItemStyle.CssClass = "ksSobota";
            rdSaturday.IsWeekend = true;
            calendar.SpecialDays.Add(rdSaturday);

            RadCalendarDay rdSunday = new RadCalendarDay(calendar);
            rdSunday.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Week;
            rdSunday.Date = l_datum.AddDays(1);
            rdSunday.ItemStyle.CssClass = "ksNedele";
            rdSunday.IsWeekend = true;
            calendar.SpecialDays.Add(rdSunday);


            var l_ResultSvatky = GetSvatky(l_datum.AddYears(-5),l_datum.AddYears(5));

            foreach (var l_svatek in l_ResultSvatky)
            {
                RadCalendarDay l_Rday = new RadCalendarDay(calendar);
                l_Rday.Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.None;
                l_Rday.Date = l_svatek;
                l_Rday.ItemStyle.CssClass = "ksSvatek";
                calendar.SpecialDays.Add(l_Rday);
            }
        }
        

        /// <summary>
        /// Compares date parts only, so any time of day matches; it consults only the computed
        /// holidays, not the table, and does not test for Saturday or Sunday.
        /// </summary>
        public static bool IsSvatekVcetneVikendoveho(DateTime den)
        {
            return GetSvatky(den.Year).FindIndex(aa => aa.Date == den.Date) > -1;

        }
        #endregion

        #region _nacist
        /// <summary>
        /// Reads the kalendar rows in date order, from the first day of ad_datum's month up to the
        /// date PosledniDen returns; the bounds go into the SQL text through
        /// SqlPrikaz.ValueToString.
        /// </summary>
        static private List<StrPlanovaciKalendar> _nacist(DateTime ad_datum)
        {
            DateTime l_datumOd = new DateTime(ad_datum.Year, ad_datum.Month, 1);
            DateTime l_datumDo = l_datumOd.PosledniDen();

            List<StrPlanovaciKalendar> l_Ret = new List<StrPlanovaciKalendar>();


            using (IDataReader reader = SqlPrikaz.ExecuteReader(
              @"select datum,prac_den, svatek from kalendar where datum <= "
                 + SqlPrikaz.ValueToString(l_datumDo)
                 + " and datum>="
                 + SqlPrikaz.ValueToString(l_datumOd)
                 + " order by datum"))
            {
                while (reader.Read())
                {
                    StrPlanovaciKalendar l_pk = new StrPlanovaciKalendar();
                    l_pk.datum = (DateTime)GetNullOrData.GetDateTime(reader, 0);
                    string s = AlriDor.Data.GetNullOrData.GetString(reader, 1).Trim();
                    // True only when the trimmed code is exactly p; any other value gives false.
                    l_pk.PracDen = s == "p";
                    s = AlriDor.Data.GetNullOrData.GetString(reader, 2).Trim();
                    // Codes a and v both set the flag, which comes from the table and may differ
                    // from what GetSvatky computes.
                    l_pk.Svatek = s== "a"|| s=="v";
                    l_Ret.Add(l_pk);
                }
                // Close the reader
                reader.Close();
            }
            return l_Ret;
        }
        #endregion

    }
    #endregion
}
