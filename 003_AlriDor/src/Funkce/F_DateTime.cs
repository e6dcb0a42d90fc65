/*
 * Static date and time helpers. They cover fixed-width string formats and their parsers,
 * differences in minutes, days, months and years, interval intersection, span and difference, and
 * splitting ranges by month or by week. The formatting methods catch FormatException and return
 * null. The fixed-position parsers throw on short text. Interval methods take start and end pairs
 * and return results through out parameters, ref lists of StrSmena or Itenso TimeRange objects.
 * The methods share no state; only OpravCasNaFormat and String5ToDateTime read the current clock.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;

namespace AlriDor.Funkce
{
    public class F_DateTime
    {
        /// <param name="par">datum</param>
        /// <returns>vrací poslední minutu vpředaného data</returns>
        [Obsolete("XY 22.12.2016 Metoda je zastaralá, použij rozšíření pro DateTime v CyriNor.Extensions")]
        public static DateTime PosledniMinuta(DateTime par)
        {
            // Midnight plus 23 hours plus 60 minutes is midnight at the start of the next day, so
            // any time on a given day returns the following day at 00:00.
            DateTime pm = par.Date;
            pm = pm.AddHours(23);
            return pm.AddMinutes(60);
        }

        /// <summary>
        /// Builds a six-digit "HHmmss" string by zero-padding each part, so 9:05:07 gives "090507".
        /// FormatCas turns that back into "09:05:07".
        /// </summary>
        public static string Cas(DateTime cas)
        {
            string hod = "";
            if (cas.Hour < 10)
                hod = "0" + cas.Hour.ToString();
            else
                hod = cas.Hour.ToString();
            string min = "";
            if (cas.Minute < 10)
                min = "0" + cas.Minute.ToString();
            else
                min = cas.Minute.ToString();
            string sec = "";
            if (cas.Second < 10)
                sec = "0" + cas.Second.ToString();
            else
                sec = cas.Second.ToString();
            return hod + min + sec;
        }

        public static string FormatCas(string cas)
        {
            if (string.IsNullOrEmpty(cas)) return "";
            // Text shorter than six characters is returned unchanged. Everything after the fourth
            // character becomes the seconds part, however long it is.
            if (cas.Length < 6) return cas;
            return cas.Substring(0,2) + ":" + cas.Substring(2,2) + ":" + cas.Substring(4);
        }

        /// <summary>
        /// Reads a loosely typed time and rewrites it in as_format, which defaults to "HH:mm".
        /// Numbers fill hours, minutes and seconds in order, unless the letter right after a number
        /// is h, m or s, which picks the slot. A following word such as "pm" or "odp" adds 12 to an
        /// hour from 1 to 11. For example, "0830" and "8h30m" give "08:30", and "2 pm" gives
        /// "14:00". Blank or null input is returned as given.
        /// </summary>
        public static string OpravCasNaFormat(string as_cas, string as_format)
        {
            string s, ss_it, hh_it, s_format;
            int[] ei_cas = new int[3];
            s = as_cas?.Trim();
            if (as_cas == null || s == "")
            {
                return as_cas;
            }
            int ii_cas, i_poz, i;
            // Four bare digits are read as hhmm and given a colon, so the loop sees two numbers.
            if ((s.Length == 4) && (int.TryParse(s, out i)))
            {
                s = s.Substring(0, 2) + ":" + s.Substring(2, 2);
            }
            if (as_format == null || as_format == "")
            {
                as_format = "HH:mm";
            }
            if (s.Equals("n"))
            {
                return System.DateTime.Now.ToString(as_format);
            }
            ss_it = "";
            s_format = "";
            i_poz = 0;
            bool b_pisf;
            
            while (s.Length > 0)
            {
                hh_it = s.Substring(0, 1);
                s = s.Substring(1);
                b_pisf = int.TryParse(hh_it, out i);
                if (!hh_it.Equals(" "))
                {
                    if (b_pisf) 
                    {
                        ss_it = ss_it + hh_it;
                    }
                    else 
                    {
                        s_format = s_format + hh_it.ToLower();
                    }
                }
                // A number ends when a non-digit follows or the input runs out. Text ends when a
                // digit, space or comma follows or the input runs out. The character that ends a
                // number is tested directly for h, m or s.
                bool b_nema_dalsi_znak = ss_it.Length > 0 && (s.Length == 0 || !b_pisf);
                bool b_text_nema_dalsi = s_format.Length > 0 && (s.Length == 0 || (b_pisf || hh_it == " " || hh_it == ","));
                if (b_nema_dalsi_znak)
                {
                    if (hh_it == "h")
                    {
                        i_poz = 0;
                    }
                    else if (hh_it == "m")
                    {
                        i_poz = 1;
                    }
                    else if (hh_it == "s")
                    {
                        i_poz = 2;
                    }
                    // A fourth number pushes the slot past seconds and stops the loop, keeping the
                    // first three numbers.
                    if (i_poz > 2)
                    {
                        break;
                    }
                    ii_cas = int.Parse(ss_it.Trim());
                    ei_cas[i_poz] = ii_cas;
                    i_poz = i_poz + 1;
                    ss_it = "";
                }
                if (b_text_nema_dalsi)
                {
                    if (s_format == "odp" || s_format == "odp." || s_format == "odpol" || s_format == "odpol." || s_format == "pm" || s_format == "p.m.")
                    {
                        if (ei_cas[0] > 0 && ei_cas[0] < 12)
                        {
                            ei_cas[0] += 12;
                        }
                    }
                    s_format = "";
                }
            }
            // Out-of-range parts are set to 0 rather than rejected, so "25:70" becomes "00:00".
            // The fixed date only lets DateTime carry the time for formatting.
            if (ei_cas[0] > 23)
            {
                ei_cas[0] = 0; 
            }
            if (ei_cas[1] > 59)
            { 
                ei_cas[1] = 0; 
            }
            if (ei_cas[2] > 59)
            { 
                ei_cas[2] = 0; 
            }
            DateTime ret = new DateTime(2000, 1, 1, ei_cas[0], ei_cas[1], ei_cas[2]);
            return ret.ToString(as_format);
        }

        [Obsolete("XY 18.12.2016 Metoda je zastaralá, použij rozšíření pro DateTime v CyriNor.Extensions")]
        public static DateTime PrvniDen(DateTime par)
        {
            return new DateTime(par.Year, par.Month, 1);
        }

        /// <summary>
        /// The fixed pattern is 15 characters long, and String15ToDateTime reads the same layout
        /// back.
        /// </summary>
        public static string DateTimeToString15(DateTime dt)
        {
            string d15 = "";

            try
            {
                d15 = dt.ToString("yyyy-MM-dd HHmm");
            }
            catch (FormatException)
            {
                return null;
            }

            return d15;
        }

        public static string DateTimeToString(DateTime dt, string format)
        {
            string formated = "";

            try
            {
                formated = dt.ToString(format);
            }
            catch (FormatException)
            {
                return null;
            }

            return formated;
        }

        /// <summary>
        /// Null and DBNull give an empty string. Any other value must be a boxed DateTime;
        /// otherwise the cast throws InvalidCastException, which is not caught here.
        /// </summary>
        public static string DateTimeToString(object dt, string format)
        {
            if ((dt == null) || (dt == DBNull.Value)) return "";

            string formated = "";

            try
            {
                formated = ((DateTime)dt).ToString(format);
            }
            catch (FormatException)
            {
                return null;
            }

            return formated;
        }

        public static DateTime String15ToDateTime(string str)
        {
            // 2012-01-08 2215
            int year = int.Parse(str.Substring(0, 4));
            // The fixed positions skip the dashes and the space. int.Parse throws on a non-digit
            // field, and Substring throws on text shorter than 15 characters.
            int month = int.Parse(str.Substring(5, 2));
            int day = int.Parse(str.Substring(8, 2));
            int hour = int.Parse(str.Substring(11, 2));
            int min = int.Parse(str.Substring(13, 2));

            return new DateTime(year, month, day, hour, min, 0);
        }

        /// <summary>
        /// Unlike Cas_na_min.String6ToDateTime, this returns a DateTime on day 1 of year 1. An hour
        /// above 23, or minutes or seconds above 59, make the constructor throw.
        /// </summary>
        public static DateTime String6ToDateTime(string str)
        {
            // 123456
            int hours = int.Parse(str.Substring(0, 2));
            int mints = int.Parse(str.Substring(2, 2));
            int scnds = int.Parse(str.Substring(4, 2));
            return new DateTime(1, 1, 1, hours, mints, scnds);
        }

        /// <summary>
        /// The third character is skipped whatever it is. The time is placed on today's date from
        /// the local clock.
        /// </summary>
        public static DateTime String5ToDateTime(string str)
        {
            // 23:59
            int hours = int.Parse(str.Substring(0, 2));
            int mints = int.Parse(str.Substring(3, 2));
            int scnds = 0;
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hours, mints, scnds);
        }

        public static DateTime String17ToDateTime(string str)
        {
            //1999-12-31 235959
            int year = 1900;
            // On failure int.TryParse writes 0 to its out argument. An unparsable hour, minute or
            // second therefore becomes 0, and an unparsable year, month or day makes the DateTime
            // constructor throw ArgumentOutOfRangeException.
            int.TryParse(str.Substring(0, 4), out year);
            int month = 1;
            int.TryParse(str.Substring(5, 2), out month);
            int day = 1;
            int.TryParse(str.Substring(8, 2), out day);
            int hour = 0;
            int.TryParse(str.Substring(11, 2), out hour);
            int min = 0;
            int.TryParse(str.Substring(13, 2), out min);
            int sec = 0;
            int.TryParse(str.Substring(15, 2), out sec);
            return new DateTime(year, month, day, hour, min, sec);
        }
        public static DateTime String10ToDateTime(string str)
        {
            //1999-12-31
            int year = 1900;
            int.TryParse(str.Substring(0, 4), out year);
            int month = 1;
            int.TryParse(str.Substring(5, 2), out month);
            int day = 1;
            int.TryParse(str.Substring(8, 2), out day);

            // Same rules as String17ToDateTime for the date part only; the result is at midnight.
            return new DateTime(year, month, day);
        }
        public static DateTime String19ToDateTime(string str)
        {
            DateTime result;
            // DateTime.TryParse uses the current culture. Any text it rejects gives the fixed
            // fallback on the next line.
            if (DateTime.TryParse(str, out result))
            {
                return result;
            }
            return new DateTime(1900, 1, 1, 0, 0, 0);
        }

        public static long MinutesAfter(DateTime startDate, DateTime endDate)
        {
            // Seconds and smaller units are cut from both ends before subtracting, so the count is
            // of minute boundaries crossed: 10:00:50 to 10:01:10 gives 1, although only 20 seconds
            // pass. Reversed arguments give a negative count.
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, startDate.Hour, startDate.Minute, 0);
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, endDate.Minute, 0);
            return ((endDate.Ticks - startDate.Ticks) / TimeSpan.TicksPerSecond) / 60;
        }
        public static long DaysAfter(DateTime startDate, DateTime endDate)
        {
            // Counts whole 24-hour periods between the exact times, truncating toward zero, so
            // 23:00 to 01:00 the next day gives 0.
            return (endDate.Ticks - startDate.Ticks) / TimeSpan.TicksPerDay;
        }
        public static int MonthsAfter(DateTime startDate, DateTime endDate) // kolik měsíců je mezi dvěma daty (při obráceném pořadí dat vyjde záporně)
        {
            // Counts calendar months and takes one off when the end day-of-month is before the
            // start day-of-month. The 31st of one month to the 28th of the next gives 0, and the
            // 15th to the 15th two months later gives 2. Times of day are ignored.
            int reverseResult = 1;
            if (startDate > endDate)
            {
                DateTime tmp = startDate;
                startDate = endDate;
                endDate = tmp;
                reverseResult = -1;
            }
            int sumMonths = ((endDate.Year - startDate.Year) * 12);
            sumMonths += endDate.Month;
            sumMonths -= startDate.Month;

            if (startDate.Day > endDate.Day)
                sumMonths--;

            return sumMonths * reverseResult;
        }
        /// <summary>
        /// A year counts only once the end's month and day reach the start's. A start on the 20th
        /// of a month and an end on the 19th of that month ten years later give 9.
        /// </summary>
        public static int YearsAfter(DateTime startDate, DateTime endDate) // kolik roků je mezi dvěma daty (při obráceném pořadí datum bude negativnní)
        {
            int years = endDate.Year - startDate.Year; //rozdíl let
            int months = endDate.Month - startDate.Month; //rozdíl měsiců

            if((endDate.Day - startDate.Day) < 0)
            {
                months--;
            }
            
            if (months < 0)
            {
                years--; // pokud ještě není rok aktuální, odečte se z vypočteného ročního rozdílu jeden rok
                months = 12 - startDate.Month + endDate.Month;
            }
            return years;
        }
        [Obsolete("XY 18.12.2016 Metoda je zastaralá, použij rozšíření pro DateTime v CyriNor.Extensions")]
        public static string NazevDneCs(DateTime dt_datum)
        {
            return dt_datum.ToString("dddd");
        }
        [Obsolete("XY 18.12.2016 Metoda je zastaralá, použij rozšíření pro DateTime v CyriNor.Extensions")]
        public static string NazevDneZkracenyCs(DateTime dt_datum)
        {
            // Takes the first two characters of the weekday name in the current UI culture,
            // whereas NazevDneCs formats with the current culture.
            string nazev = dt_datum.ToString("dddd", System.Threading.Thread.CurrentThread.CurrentUICulture);
            return nazev.Substring(0, 2);
        }

        /// <summary>
        /// zjištění průniku dvou časových intervalů
        /// </summary>
        /// <returns>průnik</returns>
        public static bool PrunikCasovychIntervalu(DateTime int1Poc, DateTime int1Kon, DateTime int2Poc, DateTime int2Kon, out DateTime poc, out DateTime kon)
        {
            // The overlap runs from the later start to the earlier end. Touching intervals count
            // as overlapping, with a zero-length result. poc and kon are set even when false is
            // returned.
            poc = int1Poc > int2Poc ? int1Poc : int2Poc;
            kon = int1Kon < int2Kon ? int1Kon : int2Kon;
            if(poc <= kon)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// zjištění součtu dvou časových intervalů
        /// </summary>
        public static void SoucetCasovychIntervalu(DateTime int1Poc, DateTime int1Kon, DateTime int2Poc, DateTime int2Kon, out DateTime poc, out DateTime kon)
        {
            // Takes the earliest start and the latest end without checking that the intervals
            // meet, so two separate intervals give one span that includes the gap between them.
            poc = int1Poc < int2Poc ? int1Poc : int2Poc;
            kon = int1Kon > int2Kon ? int1Kon : int2Kon;
        }

        /// <summary>
        /// zjištění rozdílu dvou časových intervalů
        /// </summary>
        public static void RozdilCasovychIntervalu(DateTime int1Poc, DateTime int1Kon, DateTime int2Poc, DateTime int2Kon, ref List<AlriDor.Dochazka.StrSmena> res)
        {
            // Computes interval 1 minus interval 2 as up to two StrSmena pieces. res is replaced
            // by a new list, so nothing is added to the caller's original list. An interval whose
            // start is after its end gives an empty list.
            res = new List<AlriDor.Dochazka.StrSmena>();
            if(int1Poc > int1Kon)
            {
                return;
            }
            if(int2Poc > int2Kon)
            {
                return;
            }
            // When the intervals do not overlap, interval 1 is returned unchanged.
            if((int1Poc > int2Kon) && (int1Kon > int2Kon) || (int1Poc < int2Poc) && (int1Kon < int2Poc))
            {
                AlriDor.Dochazka.StrSmena sm = new AlriDor.Dochazka.StrSmena();
                sm.CasOd = int1Poc;
                sm.CasDo = int1Kon;
                res.Add(sm);
                return;
            }
            // When interval 2 lies strictly inside interval 1, it cuts interval 1 into the part
            // before int2Poc and the part after int2Kon.
            if((int2Poc > int1Poc) && (int2Poc < int1Kon) && (int2Kon > int1Poc) && (int2Kon < int1Kon))
            {
                AlriDor.Dochazka.StrSmena sm1 = new AlriDor.Dochazka.StrSmena();
                sm1.CasOd = int1Poc;
                sm1.CasDo = int2Poc;
                res.Add(sm1);
                AlriDor.Dochazka.StrSmena sm2 = new AlriDor.Dochazka.StrSmena();
                sm2.CasOd = int2Kon;
                sm2.CasDo = int1Kon;
                res.Add(sm2);
                return;
            }
            // Otherwise one end overlaps. If interval 1 starts inside interval 2, what remains
            // runs from int2Kon to int1Kon. If it ends inside interval 2, what remains runs from
            // int1Poc to int2Poc.
            AlriDor.Dochazka.StrSmena ret = new AlriDor.Dochazka.StrSmena();
            if((int1Poc <= int2Kon) && (int1Poc >= int2Poc))
            {
                ret.CasOd = int2Kon;
                ret.CasDo = int1Kon;
            }
            else if((int1Kon >= int2Poc) && (int1Kon <= int2Kon))
            {
                ret.CasOd = int1Poc;
                ret.CasDo = int2Poc;
            }
            res.Add(ret);
        }
        /// <summary>
        /// zjištění rozdílu dvou časových intervalů - zjednodušená verze tolik nevyčísluje
        /// </summary>
        public static void RozdilCasovychIntervalu2(DateTime int1Poc, DateTime int1Kon, DateTime int2Poc, DateTime int2Kon, ref List<AlriDor.Dochazka.StrSmena> res)
        {
            res = new List<AlriDor.Dochazka.StrSmena>();
            if(int1Poc > int1Kon)
            {
                return;
            }
            if(int2Poc > int2Kon)
            {
                return;
            }
            // Unlike RozdilCasovychIntervalu, interval 1 is returned whole whenever it starts
            // after int2Poc. Only an interval 2 that starts between int1Poc and int1Kon is
            // subtracted.
            if((int1Poc > int2Poc) || (int1Kon < int2Poc))
            {
                AlriDor.Dochazka.StrSmena sm1 = new AlriDor.Dochazka.StrSmena();
                sm1.CasOd = int1Poc;
                sm1.CasDo = int1Kon;
                res.Add(sm1);
                return;
            }
            if((int2Poc > int1Poc) && (int2Poc < int1Kon) && (int2Kon > int1Poc) && (int2Kon < int1Kon))
            {
                AlriDor.Dochazka.StrSmena sm1 = new AlriDor.Dochazka.StrSmena();
                sm1.CasOd = int1Poc;
                sm1.CasDo = int2Poc;
                res.Add(sm1);
                AlriDor.Dochazka.StrSmena sm2 = new AlriDor.Dochazka.StrSmena();
                sm2.CasOd = int2Kon;
                sm2.CasDo = int1Kon;
                res.Add(sm2);
                return;
            }
            AlriDor.Dochazka.StrSmena ret = new AlriDor.Dochazka.StrSmena();
            // Equal starts leave the part after int2Kon. Otherwise interval 1 is cut at int2Poc
            // and the rest is dropped.
            if(int2Poc == int1Poc)
            {
                ret.CasOd = int2Kon;
                ret.CasDo = int1Kon;
            }
            else
            {
                ret.CasOd = int1Poc;
                ret.CasDo = int2Poc;
            }
            res.Add(ret);
        }

        public static DateTime ZTextuMesicARok(string text, out int mes, out int rok)
        {
            // Expects two month digits, one separator character, and the year from the fourth
            // character on. The result is the first day of that month. Other malformed text throws
            // from int.Parse or from the DateTime constructor.
            if(text == "" || text == null)
            {
                throw new ArgumentException("Při zjišťování čísla měsíce a roku nastala chyba:text je prázdný řetězec nebo null");
            }
            rok = int.Parse(text.Substring(3));
            mes = int.Parse(text.Substring(0, 2));
            return new DateTime(rok, mes, 1);
        }

        public static DateTime ZTextuMesicARok(string text)
        {
            int rok = 0;
            int mesic = 0;
            return ZTextuMesicARok(text, out mesic, out rok);
        }

        public static void DobaDecNaHodMin(decimal pom, ref int hod, ref int min)
        {
            // Splits decimal hours into whole hours and truncated minutes: 1.75 gives 1 and 45,
            // and 1.999 gives 1 and 59. A negative value makes both parts negative, so -1.5 gives
            // -1 and -30.
            hod = (int)decimal.Truncate(pom);
            min = (int)((pom - hod) * 60);
        }

        public static string DobaDecNaDobaString(decimal pom)
        {
            int hodina = (int)decimal.Truncate(pom);
            // Minutes are rounded, not truncated, and decimal Math.Round sends exact halves to the
            // even number. 7.5 gives "07:30".
            int minuta = (int)Math.Round((pom - hodina) * 60, 0);

            return hodina.ToString("00") + ":" + minuta.ToString("00");
        }

        public static string DateTimeToString10(DateTime dt)
        {
            string d10 = "";

            try
            {
                d10 = dt.ToString("yyyy-MM-dd");
            }
            catch (FormatException)
            {
                return null;
            }
            return d10;
        }

        public static string DateTimeToString17(DateTime dt)
        {
            string d17 = "";

            try
            {
                d17 = dt.ToString("yyyy-MM-dd HHmmss");
            }
            catch (FormatException)
            {
                return null;
            }
            return d17;
        }

        public static string DateTimeToString19(DateTime dt)
        {
            string d19 = "";

            try
            {
                d19 = dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (FormatException)
            {
                return null;
            }
            return d19;
        }

        public static string TimeToString6(DateTime? p_dt)
        {
            // Same six-digit layout as Cas, except that null input gives null.
            if (!p_dt.HasValue) return null;

            DateTime dt = p_dt.Value;
            string HH = dt.Hour.ToString().PadLeft(2, '0');
            string mm = dt.Minute.ToString().PadLeft(2, '0');
            string ss = dt.Second.ToString().PadLeft(2, '0');
            return HH + mm + ss;
        }

        public static DateTime UpravaDatumu(DateTime cas)
        {
            // 23:59:59 is read as the end of the day and becomes the next midnight, which matches
            // the "24:00" that Cas_na_min.GetCas gives for it. A time whose seconds are exactly 1
            // has its seconds cleared. Any other time is returned as is. Both adjusted results
            // drop milliseconds.
            if ((cas.Hour == 23) && (cas.Minute == 59) && (cas.Second == 59))
            {
                return new DateTime(cas.Year, cas.Month, cas.Day).AddDays(1);
            }

            if (cas.Second == 1)
            {
                return new DateTime(cas.Year, cas.Month, cas.Day, cas.Hour, cas.Minute, 0);
            }
            return cas;
        }

        public static decimal TimeSpanToDecimal(TimeSpan span, string m)
        {
            // Adds up the span's components in the unit chosen by m: "d", "m" or "s". Any other
            // value, including null, gives hours. For example, 1 day 6 hours 30 minutes is 30.5
            // hours or 1830 minutes. A negative span has all components negative, so the sum stays
            // consistent.
            switch (m)
            {
                case "d":
                    return span.Days
                                + (decimal)span.Hours / 24
                                + (decimal)span.Minutes / 1440
                                + (decimal)span.Seconds / 86400
                                + (decimal)span.Milliseconds / 86400000;
                case "m":
                    return (decimal)span.Days * 24 * 60
                                + (decimal)span.Hours * 60
                                + span.Minutes
                                + (decimal)span.Seconds / 60
                                + (decimal)span.Milliseconds / 60000;
                case "s":
                    return (decimal)span.Days * 24 * 60 * 60
                                + (decimal)span.Hours * 60 * 60
                                + (decimal)span.Minutes * 60
                                + span.Seconds
                                + (decimal)span.Milliseconds / 1000;
                default: // "h"
                    return (decimal)span.Days * 24
                                + span.Hours
                                + (decimal)span.Minutes / 60
                                + (decimal)span.Seconds / 3600
                                + (decimal)span.Milliseconds / 3600000;
            }
        }

        /// <summary>
        /// Rozdělí zadaný interval do rozsahů dle toho, ve kterém kalendářním měsíci probíhají
        /// </summary>
        /// <param name="startDate">Datum počátku intervalu</param>
        /// <param name="endDate">Datum konce intervalu</param>
        public static List<Tuple<DateTime, DateTime>> SplitByMonth(DateTime startDate, DateTime endDate)
        {
            // Each piece runs from the current start to the earlier of endDate and PosledniDen()
            // of that start, and the next piece starts one day after PosledniDen(). A start after
            // endDate gives an empty list.
            var tuples = new List<Tuple<DateTime, DateTime>>();
            DateTime currentDate = startDate;
            while(currentDate <= endDate)
            {
                var lastDayOfCurrentMonth = currentDate.PosledniDen();
                var toDate = endDate < lastDayOfCurrentMonth ? endDate : lastDayOfCurrentMonth;
                Tuple<DateTime, DateTime> tuple = new Tuple<DateTime, DateTime>(currentDate, toDate);
                tuples.Add(tuple);
                currentDate = lastDayOfCurrentMonth.AddDays(1);
            }

            return tuples;
        }


        /// <summary>
        /// Rozdělí zadaný interval na dva pokud určitý den měsíce spadá do intervalu
        /// </summary>
        /// <param name="interval">interval</param>
        /// <param name="month">den měsíce požadovaného pro rozdělení intervalu</param>
        public static (Itenso.TimePeriod.TimeRange firstMonthInterval, Itenso.TimePeriod.TimeRange secondMonthInterval) SplitMonthsIntervals(Itenso.TimePeriod.TimeRange interval, DateTime month)
        {
            // Splits at the date month. An interval ending before it is returned whole as the
            // first part, and one starting on or after it is returned whole as the second. An
            // interval spanning it becomes Start to the day before month, plus month to End: split
            // at the 15th, the 10th–20th gives the 10th–14th and the 15th–20th. A missing part is
            // null.
            Itenso.TimePeriod.TimeRange firstIntervalMonth = null;
            Itenso.TimePeriod.TimeRange secondIntervalMonth = null;

            if (interval.Start > interval.End) throw new ArgumentException($"datum počátku intervalu ({interval.Start}) je větší než konec ({interval.End})");

            if (interval.End < month) // konec prvního intervalu je menší než je datum dělicího den v měsíci tak vrací celý 1. interval
            {
                firstIntervalMonth = interval;
            }
            else if (interval.Start >= month)
            {
                secondIntervalMonth = interval; // datum zahájení není menší než datum dělicího dne v měsíci, vrací celý 2. interval

            }
            else if (interval.Start < month && interval.End >= month)
            {
                firstIntervalMonth = new Itenso.TimePeriod.TimeRange(interval.Start, month.AddDays(-1));
                if (interval.End >= month)
                    secondIntervalMonth = new Itenso.TimePeriod.TimeRange(month, interval.End);
            }

            return (firstIntervalMonth, secondIntervalMonth);
        }

        /// <summary>
        /// Rozdělí zadaný interval do týdenních rozsahů
        /// </summary>
        /// <param name="startDate">Datum počátku intervalu</param>
        /// <param name="endDate">Datum konce intervalu</param>
        public static List<Itenso.TimePeriod.TimeRange> SplitByWeek(DateTime startDate, DateTime endDate)
        {
            if (startDate > endDate) throw new ArgumentException($"datum počátku intervalu ({startDate}) je větší než konec ({endDate})");

            List<Itenso.TimePeriod.TimeRange> tuples = new List<Itenso.TimePeriod.TimeRange>();

            // Weeks run Monday to Sunday. DayOfWeek numbers Sunday as 0, so it is moved to 7, and
            // 7 minus the day gives the days left until Sunday. A Wednesday start (3) makes the
            // first range run Wednesday to Sunday. Later ranges start on Mondays, span seven days,
            // and the last is cut at endDate.
            var currentDayOfWeek = (int)startDate.DayOfWeek;
            if (currentDayOfWeek == 0) currentDayOfWeek = 7;
            int numberOfDaysLeft = 7 - currentDayOfWeek; //počet zbývajících dnů do konce týdne (neděle)

            Itenso.TimePeriod.TimeRange tuple = new Itenso.TimePeriod.TimeRange();
            tuple.Start = startDate;
            var nextDate = startDate.AddDays(numberOfDaysLeft);
            if(nextDate > endDate)
            {
                tuple.End = endDate;
            }
            else
            {
                tuple.End = nextDate;
            }
            tuples.Add(tuple);

            DateTime nextStartDate = tuple.End.AddDays(1);// první den dalšího týdne

            while (nextStartDate <= endDate) // pokud je další počátek za koncem intervalu, smyčka se neprovede
            {
                tuple = new Itenso.TimePeriod.TimeRange();
                tuple.Start = nextStartDate;

                nextDate = tuple.Start.AddDays(6); // konec týdne (neděle)
                if (nextDate > endDate)
                {
                    tuple.End = endDate;
                }
                else
                {
                    tuple.End = nextDate;
                }
                tuples.Add(tuple);

                nextStartDate = nextStartDate.AddDays(7);

            }
            return tuples;
        }

        /// <summary>
        /// Pomocná metoda pro výpočet volné doby dovolených.
        /// </summary>
        public static long DayOfWeekOccurrences(DateTime dat1, DateTime dat2, DayOfWeek den)
        {
            // Counts how many times den falls between dat1 and dat2, both ends included. Each
            // whole week adds one, and the leftover days add one more if they reach back from
            // dat2's weekday to den. For example, Monday to the next Monday is one full week with
            // 0 leftover days. For Mondays the offset is 0, giving 2; for Sundays it is 1, so the
            // result is 1.
            TimeSpan ts = dat2 - dat1;

            int otf = (int)Math.Floor(ts.TotalDays / 7);
            int tod = (int)(ts.TotalDays % 7);
            int dDif = (int)dat2.DayOfWeek - (int)den;
            if(dDif < 0)
                dDif += 7;
            if(tod >= dDif)
                otf += 1;
            return otf;
        }

        public static string ToStringRokyMesice(int mesice)
        {
            // Splits the count into years and leftover months, so 26 gives 2 and 2. The words
            // follow the Czech forms for one, two to four, and five or more. en-US, de-DE and
            // sk-SK swap in their own words, and other cultures keep the Czech defaults. One year,
            // two to four years, and one month stay as bracketed placeholders such as "[%rok%]" in
            // every culture. Zero months add the "less than 1 month" phrase only when there are no
            // whole years.
            int roky = mesice / 12;
            int zbyvajici_mesice = mesice % 12;
            string rokyStr = "let";
            string mesiceStr = "měsíce";
            string mesicuStr = "měsíců";
            string vice_nez = "méně než";
            switch (System.Globalization.CultureInfo.CurrentUICulture.Name)
            {
                case "en-US":
                    rokyStr = "years";
                    mesiceStr = "months";
                    mesicuStr = "months";
                    vice_nez = "less than";
                    break;
                case "de-DE":
                    rokyStr = "Jahre";
                    mesiceStr = "Monate";
                    mesicuStr = "Monate";
                    vice_nez = "weniger als";
                    break;
                case "sk-SK":
                    rokyStr = "rokov";
                    mesiceStr = "mesiaca";
                    mesicuStr = "mesiacov";
                    vice_nez = "menej ako";
                    break;
                default:
                    break;
            }

            string result = "";
            switch (roky)
            {
                case 1:
                    result = roky.ToString() + " [%rok%]";
                    break;
                case 2:
                case 3:
                case 4:
                    result = roky.ToString() + " [%roky%]";
                    break;
                case 0:
                    break;
                default:
                    result = roky.ToString() + " " + rokyStr;
                    break;
            }

            switch (zbyvajici_mesice)
            {
                case 0:
                    result += roky == 0 ? vice_nez + " 1 [%měsíc%]" : "";
                    break;
                case 1:
                    result += " " + zbyvajici_mesice.ToString() + " [%měsíc%]";
                    break;
                case 2:
                case 3:
                case 4:
                    result += " " + zbyvajici_mesice.ToString() + " " + mesiceStr;
                    break;
                default:
                    result += " " + zbyvajici_mesice.ToString() + " " + mesicuStr;
                    break;

            }
            return result;
        }
    }
}
