/*
 * Helpers for Czech birth numbers in the YYMMDD form, where women have 50 added to the month and
 * 20 may also be added. The helpers extract the birth date, build a placeholder number from a
 * date, read the sex from the month digit, and compute age at a given date, either directly or via
 * an employee lookup. They also check whether a number is already registered among employees and
 * validate numbers. Unreadable input usually yields `DateTime.MinValue` or an age of 0. The
 * exception is digits that pass the range checks but form an impossible date, which throw
 * `NoticeException`.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Dochazka;
using System.Security.Cryptography;




namespace AlriDor.Funkce
{
    public class F_RodneCislo
    {
        /// <summary>
        /// Returns `MinValue` for input that is empty, shorter than 9 characters, not an integer,
        /// or has a month outside 1–62 or a day outside 1–31. For example, `8502310000` passes
        /// every check, but 31 February then makes the method throw.
        /// </summary>
        public static DateTime DatumNarozeni(string rodcis)
        {
            if (String.IsNullOrEmpty(rodcis))
            {                
                return DateTime.MinValue;
            }
            rodcis = rodcis.Trim();
            if (rodcis.Length < 9)
            {                
                return DateTime.MinValue;
            }
            Int64 i;
            // The whole trimmed string must parse as one integer, so a form with a slash such as
            // `850101/1234` is rejected.
            if (!Int64.TryParse(rodcis, out i))
            {                
                return DateTime.MinValue;
            }

            Int16 n = Convert.ToInt16(rodcis.Substring(2, 2));
            // The range 1–62 admits plain months, +20 and +50 forms. Values such as 15 pass here
            // but later make the `DateTime` constructor throw.
            if (n < 1 || n > 62)
            {                
                return DateTime.MinValue;
            }

            n = Convert.ToInt16(rodcis.Substring(4, 2));
            if (n < 1 || n > 31)
            {                
                return DateTime.MinValue;
            }

            Int16 rok = Convert.ToInt16(rodcis.Substring(0, 2));
            Int16 mesic = Convert.ToInt16(rodcis.Substring(2, 2));
            Int16 den = Convert.ToInt16(rodcis.Substring(4, 2));

            // A value such as 56 becomes 6, and 23 becomes 3.
            if (mesic > 50)
            {
                mesic -= 50;
            }

            if (mesic > 20)
            {
                mesic -= 20;
            }

            // The century is chosen by assuming 20yy and stepping back to 19yy if that year is
            // later than the current one. For example, yy = 99 gives 2099, which becomes 1999.
            rok += 2000;

            if (rok > DateTime.Now.Year)
            {
                rok -= 100;
            }

            DateTime Datum;
            try
            {
                Datum = new DateTime(rok, mesic, den);
            }
            catch (Exception ex)
            {
                throw new Exceptions.NoticeException(ReadGlobalResource.ZmenaTextu("[%Z rodného čísla {0} nelze získat datum narození%]", rodcis), ex);
            }

            return Datum;
        }
        public static string RodneCislo(DateTime datnar)
        { return RodneCislo(datnar, false); }

        /// <summary>
        /// Builds the date part plus `000`. For a woman born on 15 March 1990 the result is
        /// `905315000`. This nine-character shape ending in `000` is exactly the one `IsValid`
        /// reports as a substitute number.
        /// </summary>
        public static string RodneCislo(DateTime datnar, bool zena)
        {
            string vratit = datnar.ToString("yy") + (zena ? Convert.ToString(datnar.Month + 50) : datnar.ToString("MM")) + datnar.ToString("dd") + "000";
            return vratit;
        }

        public static bool Zena(string rodcis)
        {
            if (rodcis.Length < 3)
            {
                return false;                
            }
            try
            {
                // The third character is the tens digit of the month, so 5 or more means the +50
                // female form. Strings that are too short or non-numeric count as not female.
                if (Convert.ToInt16(rodcis.Substring(2, 1)) < 5)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Birth dates that cannot be read give an age of 0, and a birth date after `kDatu` is
        /// clamped to 0. A `NoticeException` from `DatumNarozeni` still propagates.
        /// </summary>
        public static int Vek(string rodcis, DateTime kDatu)
        {
            DateTime datnar = DatumNarozeni(rodcis);
            if (datnar == DateTime.MinValue)
            {
                return 0;
            }
            int iVek = F_DateTime.YearsAfter(datnar, kDatu);
            if (iVek < 0)
            {
                iVek = 0;
            }
            return iVek;
        }

        /// <summary>
        /// Looks up the employee's birth number by personal number. A missing or blank value gives
        /// an age of 0 instead of calling `DatumNarozeni`.
        /// </summary>
        public static int Vek(decimal osCislo, DateTime kDatu)
        {
            string rodcis = SqlPrikaz.ExecuteScalarString("select rodne_cislo from pracovnici where os_cislo = " + osCislo.ToString());
            if (rodcis == null)
            {
                return 0;
            }
            else
            {
                rodcis = rodcis.Trim();
                if (rodcis == "")
                {
                    return 0;
                }
            }
            return Vek(rodcis, kDatu);
        }

        public static bool JeVEvidenci(string rodne_cislo, int? id_podniku)
        {
            // The `ROD_CIS_ZAM` setting is compared in lower case. With `n` a number is never
            // treated as registered. With `v` it is counted across all employees. Any other value
            // counts it within the given company, except that `a` without a company falls back to
            // the all-employees count.
            string s = Parametr_cti.Get("ROD_CIS_ZAM");
            if (s != null) s = s.ToLower();
            if (id_podniku == null && s == "a")
            {
                s = "v";
            }
            switch (s)
            {
                case "n":
                    return false;
                case "v":
                    string str = "SELECT COUNT(*) FROM pracovnici WHERE rodne_cislo = @rodne_cislo";
                    ParametryPrikazu par = new ParametryPrikazu();
                    par.Add(new VelmeZo("rodne_cislo", DbType.String, rodne_cislo));
                    return SqlPrikaz.ExecuteScalar<int>(str, ref par) > 0;
                default:
                    string str1 = "SELECT COUNT(*) FROM pracovnici WHERE rodne_cislo = @rodne_cislo AND id_podniku = @id_podniku";
                    ParametryPrikazu par1 = new ParametryPrikazu();
                    par1.Add(new VelmeZo("rodne_cislo", DbType.String, rodne_cislo));
                    par1.Add(new VelmeZo("id_podniku", DbType.Int32, id_podniku));
                    return SqlPrikaz.ExecuteScalar<int>(str1, ref par1) > 0;
            }
        }

        /// <summary>
        /// Ověří i rodné číslo, které nemá kompletní datum
        /// </summary>
        public static bool IsValid(string rodne_cislo, out bool jeNahradniProCizince)
        {
            jeNahradniProCizince = false;
            if (String.IsNullOrEmpty(rodne_cislo))
            {
                return false;
            }
            //default neplatne -> rodné číslo zámené za cizozemce
            if (rodne_cislo.Length == 9 && rodne_cislo.EndsWith("000"))
            {
                // This matches the placeholder shape that `RodneCislo(DateTime, bool)` produces,
                // so such numbers are flagged as substitutes and reported as invalid.
                jeNahradniProCizince = true;
                return false;
            }
            return Validatory.ValidateRodneCislo(rodne_cislo);
        }


    }
}
