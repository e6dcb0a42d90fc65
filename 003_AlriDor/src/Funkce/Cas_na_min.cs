/*
 * Converts between clock times held as signed minute counts and text such as "hh:mm". Get parses
 * text into minutes, while the GetCas overloads format minutes back into text. GetHod and GetMin
 * reuse the out-parameter form of GetCas to split a count into hours and minutes. Overloads that
 * take database values turn DBNull into an empty string or null before converting.
 */
using AlriDor.Extensions;
using System;

namespace AlriDor.Funkce
{
    public class Cas_na_min
    {

        #region CAS_NA_MIN
        /// <summary>
        /// Accepts "h:mm" text, using the first two parts split at colons, or four or five
        /// characters with the hours in the first two and the minutes in the last two, so "0830"
        /// and "08.30" both give 510. A leading minus negates the result: "-1:30" gives -90. Each
        /// part must fit a byte, so hours above 255 throw, and minutes are not limited to 59:
        /// "0175" gives 135.
        /// </summary>
        public static Int32? Get(string val)
        {
            val = val?.Trim();
            if (string.IsNullOrEmpty(val))
            {
                return null;
            }

            bool vec_zaporna = false;
            if(val.StartsWith("-"))
            {
                vec_zaporna = true;
                val = val.Substring(1);
            }

            byte hod, min;
            if (val.IndexOf(':') > -1)
            {
                string[] cas = val.Split(':');
                hod = Convert.ToByte(cas[0]);
                min = Byte.Parse(cas[1]);
            }
            else
            {
                if ((val.Length != 4) && (val.Length != 5)) throw new Exception("Ve funkci Cas_na_min.Get je délka parametru val='" + val + "' jiná než 4 nebo 5 a to:" + val.Length.ToString());
                hod = Byte.Parse(val.Substring(0, 2));
                if (val.Length == 4)
                    min = Byte.Parse(val.Substring(2, 2));
                else
                    min = Byte.Parse(val.Substring(3, 2));
            }

            Int32? casNaMin = (hod * 60) + min;
            if (casNaMin.HasValue)
            {
                if (vec_zaporna)
                {
                    casNaMin = casNaMin * -1;
                }
            }
            return casNaMin;
        }

        public static string GetCas(DateTime? dt)
        {
            int plusovani_vteriny = 0;
            if (!dt.HasValue)
            {
                return "";
            }
            
            DateTime dt_datum = dt.Value;
            // 23:59:59 is treated as the end of the day. One extra minute makes 1440, which prints
            // as "24:00". Seconds are dropped in every other case.
            if ((dt_datum.Hour == 23) && (dt_datum.Minute == 59) && (dt_datum.Second == 59))
            {
                plusovani_vteriny = 1;
            }

            return GetCas(dt_datum.Hour * 60 + dt_datum.Minute + plusovani_vteriny);
        }

        public static string GetCasString(object val)
        {
            if (val == DBNull.Value) return "";
            return GetCas(Convert.ToInt32(val));
        }

        public static Int32 Get(string val, Int32 empty)
        {
            if (val != null) val = val.Trim();
            // Get returns null only for blank text, which is handled here first, so .Value is
            // always reached with a value.
            return string.IsNullOrEmpty(val) ? empty : Get(val).Value;
        }

        public static string GetCas(Int32 val)
        {

            Int32 hod, min;
            return GetCas(val, out hod, out min);

        }

        public static Int32? GetHod(Int32? val)
        {
            if (!val.HasValue) return null;
            Int32 hod, min;
            GetCas(val.Value, out hod, out min);
            return hod;
        }

        public static Int32? GetHod(object val)
        {
            if (val == DBNull.Value) return null;
            Int32 hod, min;
            GetCas(Convert.ToInt32(val), out hod, out min);
            return hod;
        }

        public static Int32? GetMin(Int32? val)
        {
            if (!val.HasValue) return null;
            Int32 hod, min;
            GetCas(val.Value, out hod, out min);
            return min;
        }

        public static Int32? GetMin(object val)
        {
            if (val == DBNull.Value) return null;
            Int32 hod, min;
            GetCas(Convert.ToInt32(val), out hod, out min);
            return min;
        }

        public static string GetCas(Int32? val)
        {
            if (!val.HasValue) return "";
            return GetCas(val.Value);

        }

        public static string GetCas(Int32 val, string format)
        {
            string result = GetCas(val);

            // Only "0:00" is recognised. It removes one leading zero from the hours, so "08:30"
            // becomes "8:30" and "-01:30" becomes "-1:30". Any other format returns the
            // zero-padded text unchanged.
            if (format == "0:00")
            {
                if (result.Substring(0, 1) == "0")
                {
                    result = result.Substring(1, result.Length - 1);
                }
                else
                {
                    if (result.Substring(0, 2) == "-0")
                    {
                        result = result.Replace("-0", "-");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Integer division and remainder truncate toward zero, so a negative count gives a
        /// negative hour and/or minute. Both are made positive for the text, and the sign is
        /// written once: -90 gives hod -1, min -30 and the text "-01:30". The out values come back
        /// as signed hours and positive minutes. For -30 the hours are 0, so only the string keeps
        /// the sign.
        /// </summary>
        public static string GetCas(Int32 val, out Int32 hod, out Int32 min)
        {

            Int32 ret_hod = 0;
            Int32 ret_min = 0;
            hod = val / 60;
            min = val % 60;
            string znamenko = "";
            bool zaporne_cislo = false;
            if (hod < 0)
            {
                ret_hod = hod * -1;
                znamenko = "-";
                zaporne_cislo = true;
            }
            else
            {
                ret_hod = hod;
            }

            if (min < 0)
            {
                znamenko = "-";
                ret_min = min * -1;
            }
            else
            {
                ret_min = min;
            }

            string result = znamenko + ret_hod.ToString("00") + ":" + ret_min.ToString("00");
            min = ret_min;
            hod = ret_hod;
            if (zaporne_cislo)
            {
                hod = hod * -1;
            }

            return result;

        }

        public static string GetCas(string val) //převádí minuty do formátu hh:mm
        {
            if ((val == null) || (val == ""))
            {
                return "";
            }

            Int32 minuty = Convert.ToInt32(val);
            return GetCas(minuty);
        }
        #endregion

        #region STRING6_NA_DATETIME
        /// <summary>
        /// Returns a TimeSpan: "083015" gives 8 h 30 min 15 s. Text that is blank or not exactly
        /// six characters after trimming gives a zero span instead of throwing.
        /// </summary>
        public static System.TimeSpan String6ToDateTime(string val)
        {
            var ret = new TimeSpan(); ;
            val = val.SafeTrim();
            if (string.IsNullOrEmpty(val) || (val.Length != 6))
            {
                return ret;
            }
            int hh = Convert.ToInt32(val.Substring(0, 2));
            int mm = Convert.ToInt32(val.Substring(2, 2));
            int ss = Convert.ToInt32(val.Substring(4, 2));
            ret = new TimeSpan(hh, mm, ss);

            return 
                ret;
        }
        #endregion
    }
}
