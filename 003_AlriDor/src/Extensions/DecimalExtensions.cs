using System;
using System.Globalization;
using System.Linq;
using System.Web;

namespace AlriDor.Extensions
{
    public static class DecimalExtensions
    {
        /// <summary>
        /// Nastalý zbytek se přičítá do reference zbytek.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="multiple"></param>
        /// <param name="zbytek">Tento zbytek [decimal] je použit pro sčítání zbytků v jednotlivých iteracích, 
        /// které jsou v aplikaci, pokud je požadováno. Ke změně/inicializaci použít C# 7 inline proměnnou
        /// nejlépe v parametrech metody, jsou-li metody extension!
        /// </param>
        /// <returns></returns>
        public static decimal MRound(this decimal number, decimal multiple)
        {
            // The ratio is rounded with midpoints away from zero. Example: 7.5 to a multiple of 5
            // gives 1.5, which rounds to 2, so 10. A multiple of 0 throws DivideByZeroException.
            return Convert.ToDecimal(Math.Round(number / multiple, MidpointRounding.AwayFromZero) * multiple);
        }

        public static decimal MRound(this decimal number, decimal multiple, ref decimal zbytek)
        {
            decimal retDecimal = Convert.ToDecimal(Math.Round(number / multiple, MidpointRounding.AwayFromZero) * multiple);

            // Adds what rounding cut off, so over many calls the sum of rounded values plus zbytek
            // equals the sum of the inputs.
            zbytek += number - retDecimal;

            return retDecimal;
        }

        /// <summary>
        /// Zaokrouhluje na zadaný celistvý násobek, jestliže je zadaná hodnota !=0. V opačném případě metoda zaokrouhlí normálně
        /// </summary>
        /// <param name="number"></param>
        /// <param name="multiple">Číslo (násobek), na který zaokrouhlujeme - nesmí být 0!!!!!!!!</param>
        /// <param name="rounding">rouding je protistrana enumu MidpointRounding +co to dělá</param>
        /// <returns></returns>
        public static decimal MRound(this decimal number, decimal multiple, short rounding, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
        {
            // 1 rounds up, 2 rounds down, and any other value rounds to the nearest multiple using
            // midpointRounding. Example: 12 to 5 gives 15, 10 and 10.
            switch(rounding)
            {
                case 1 : return Convert.ToDecimal(Math.Ceiling(number / multiple) * multiple);
                case 2 : return Convert.ToDecimal(Math.Floor(number / multiple) * multiple);
                default: return Convert.ToDecimal(Math.Round(number / multiple, midpointRounding) * multiple);
            }
        }

        public static double MRound(this double number, double multiple)
        {
            // This overload uses the default banker's rounding, not away from zero. Example: 2.5
            // times 1 gives 2.
            return Convert.ToDouble(Math.Round(number / multiple, 0) * multiple);
        }

        /// <summary>
        /// Zaokrouhluje na zadaný celistvý násobek, jestliže je zadaná hodnota !=0. V opačném případě metoda zaokrouhlí normálně
        /// </summary>
        /// <param name="number"></param>
        /// <param name="multiple">Číslo (násobek), na který zaokrouhlujeme - nesmí být 0!!!!!!!!</param>
        /// <param name="rounding">rouding je protistrana enumu MidpointRounding +co to dělá</param>
        /// <returns></returns>
        public static double MRound(this double number, double multiple, short rounding, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
        {
            switch(rounding)
            {
                case 1 : return Convert.ToDouble(Math.Ceiling(number / multiple) * multiple);
                case 2 : return Convert.ToDouble(Math.Floor(number / multiple) * multiple);
                default: return Convert.ToDouble(Math.Round(number / multiple, midpointRounding) * multiple);
            }
        }

        /// <summary>
        /// Počítá kolika desetinám je v danou chvíli decimal číslo zaokrouhleno.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int GetDecimalCount(this decimal val)
        {
           int decimalCnt = 0;

           // Counts the decimals that are significant, ignoring trailing zeros. Example: 1.250
           // gives 2.
           while (Math.Round(val, decimalCnt) != val)
           {
               decimalCnt++;
           }

           return decimalCnt;
        }

        /// <summary>
        /// Odstraňuje mezičíslí bez zaokrouhlování
        /// </summary>
        /// <param name="value"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static decimal TruncateMist(this decimal value, int precision)
        { 
            // Cuts toward zero. Example: -1.239 at precision 2 gives -1.23. A large precision can
            // overflow the double-to-decimal cast.
            decimal step = (decimal)Math.Pow(10, precision);
            decimal tmp = Math.Truncate(step * value);
            return tmp / step;
        }

        ///<summary>Converts a decimal number to a string, dropping any trailing zeros.</summary>
        public static string DecimalToString(this decimal dec)
        {
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            string rawOutput = dec.ToString(CultureInfo.CurrentCulture);

            // Integers keep their zeros. Example: "100" stays as it is, while "1.500" becomes
            // "1.5" and "2.000" becomes "2".
            if (!rawOutput.Contains(decimalSeparator))
                return rawOutput;

            return rawOutput.TrimEnd('0').TrimEnd(decimalSeparator.ToCharArray());
        }

        /// <summary>
        /// Round Decimal - Zaokrouhlení decimálu na příslušný počet desetinných míst.
        /// </summary>
        /// <param name="value">Hodnota typu decimal.</param>
        /// <param name="decimals">Počet desetiných míst.</param>
        /// <returns>Vrací zaokrouhlenou hodnotu typu float.</returns>
        public static float Round(this decimal value, int decimals)
        {
            return (float)Math.Round(value, decimals);
        }
    }
}
