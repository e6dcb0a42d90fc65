/*
 * Checks text in five formats. E-mail addresses are matched against a regular expression. Birth
 * numbers combine a regular expression, a two-digit-year window, a mod-11 check digit and a
 * calendar date check. Czech bank account numbers must give weighted mod-11 sums divisible by 11
 * for a 6-digit prefix and a 10-digit number. IBANs go through the nested Iban class, and phone
 * numbers are handed to TelefonniCislo. Iban holds a per-country table of total length and BBAN
 * structure, built once in its static constructor. An IBAN is checked by looking up its first two
 * characters, matching length and structure, and requiring a mod-97 remainder of 1.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using AlriDor.SMSConnector;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Validation utilities for Czech account numbers, emails, IBANs, phone numbers,
    /// and Czech national identification numbers (rodné číslo).
    /// </summary>
    public static class Validatory
    {
        #region IBAN, e-mail, telefon, rodné číslo

        public static bool ValidateIban(string val)
        {
            // Null becomes empty. Iban.IsValid also strips spaces and other separators, so "CZ65
            // 0800 0000 1920 0014 5399" is checked as "CZ6508000000192000145399".
            val = (val ?? "").Trim();

            return Iban.IsValid(val);
        }

        public static bool ValidateEmail(string val)
        {
            val = (val ?? "").Trim();

            return RxEmail.IsMatch(val);
        }

        public static bool ValidateTelefon(string val)
        {
            string vychoziPredvolba;
            // val is passed by ref, but any change Validate makes reaches only this local copy.
            // The default prefix it reports through out is discarded; only the bool is returned.
            bool vrati = TelefonniCislo.Validate(ref val, out vychoziPredvolba);

            return vrati;
        }

        /// <summary>
        /// Accepts six date digits followed by three or four more. Nine-digit numbers are checked
        /// only as a date; ten-digit ones also have their last digit checked.
        /// </summary>
        public static bool ValidateRodneCislo(string val)
        {
            val = (val ?? "").Trim();

            // The pattern is not anchored: six digits, an optional run of spaces or slashes, and
            // three digits plus an optional fourth are searched for anywhere in the trimmed text.
            Match match = RxRodneCislo.Match(val);
            if (!match.Success)
                return false;

            string strYear = match.Groups[1].Value;
            string strMonth = match.Groups[2].Value;
            string strDay = match.Groups[3].Value;
            string str4 = match.Groups[4].Value;
            string str5 = match.Groups[5].Value;

            // Two-digit years fall into a 100-year window that ends at the current year. With a
            // current year ending in 30 in the 2000s, num2 is 30 and num3 is 2000, so "30" becomes
            // 2030 and "31" becomes 1931.
            int num1 = DateTime.Now.Year;
            int num2 = num1 % 100;
            int num3 = num1 - num2;

            int year;
            int month;
            int day;

            // No fifth group means a nine-digit number, which has no check digit, so only the year
            // is derived here.
            if (string.IsNullOrEmpty(str5))
            {
                int num4 = int.Parse(strYear, CultureInfo.InvariantCulture);
                year = num4 <= num2 ? num4 + num3 : num4 + num3 - 100;
            }
            else
            {
                // num4 is the first nine digits and num5 all ten, for example 123456789 and
                // 1234567890.
                long num4 = long.Parse(strYear + strMonth + strDay + str4, CultureInfo.InvariantCulture);
                long num5 = long.Parse(strYear + strMonth + strDay + str4 + str5, CultureInfo.InvariantCulture);
                int num6 = (int)(num4 % 11L);
                int num7 = (int)(num5 % 11L);

                int num8 = int.Parse(strYear, CultureInfo.InvariantCulture);
                year = num8 <= num2 ? num8 + num3 : num8 + num3 - 100;
                // Up to 1985, the tenth digit must equal the nine-digit number mod 11, with a
                // remainder of 10 written as 0. From 1986 on, the whole ten-digit number must be
                // divisible by 11 instead.
                if (year <= 1985)
                {
                    if (num6 == 10)
                        num6 = 0;
                    if (num6 != int.Parse(str5, CultureInfo.InvariantCulture))
                        return false;
                }
                else if (num7 != 0)
                    return false;
            }

            month = int.Parse(strMonth, CultureInfo.InvariantCulture);
            day = int.Parse(strDay, CultureInfo.InvariantCulture);

            // Months above 50 lose 50; months above 70 or 20 lose 70 or 20 only when the year is
            // after 2003. So 55 becomes 5, and 72 with year 2010 becomes 2. But 72 with year 1990
            // takes the >50 branch, becomes 22 and fails the range check below.
            if (month > 70 && year > 2003)
                month -= 70;
            else if (month > 50)
                month -= 50;
            else if (month > 20 && year > 2003)
                month -= 20;

            // A cheap range check runs before the calendar check, so impossible months or days
            // never reach parsing.
            if (month < 1 || month > 12 || (day < 1 || day > 31))
                return false;

            DateTime result;
            // TryParseExact rejects days the month does not have, such as day 31 of month 4, or
            // day 29 of month 2 in a non-leap year.
            if (!DateTime.TryParseExact(
                    string.Format("{0:D4}/{1:D2}/{2:D2}", year, month, day),
                    "yyyy/MM/dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out result))
                return false;

            // The parsed date is compared back against the three components, so a mismatch between
            // them and the result also fails.
            if (result.Year != year || result.Month != month || result.Day != day)
                return false;

            return true;
        }

        #endregion

        #region ČÍSLO ÚČTU – Czech validation (mod-11 with weights) + zachovaný vstup

        /// <summary>Validate a Czech bank account number.</summary>
        /// <param name="val">Account number. May be in XXXXXX-XXXXXXXXXX format (second part is exactly 10 digits) or as a plain account only number XXXXXXXXXX. Leading zeroes are significant and must not be truncated.</param>
        /// <returns>true if valid</returns>
        public static bool ValidateCisloUctu(string val)
        {
            val = (val ?? "").Trim();

            string prefixStr = "";
            string numberStr = "";

            // Digits-only input of 2 to 16 characters: the last ten digits are the number and
            // anything before them is the prefix. So "192000145399" splits into "19" and
            // "2000145399", while "2000145399" has no prefix.
            if (RxCisloUctuOnlyDigits.IsMatch(val))
            {
                if (val.Length > 10)
                {
                    prefixStr = val.Substring(0, val.Length - 10);
                    numberStr = val.Substring(val.Length - 10, 10);
                }
                else
                {
                    numberStr = val;
                }
            }
            else
            {
                // Otherwise the form "prefix-number" is required: up to six prefix digits, a dash,
                // then 2 to 10 number digits. "-2000145399" is accepted with an empty prefix;
                // letters or two dashes fail.
                Match match = RxCisloUctuWithDash.Match(val);
                if (!match.Success)
                    return false;

                prefixStr = match.Groups[2].Value;
                numberStr = match.Groups[3].Value;
            }

            // Left-padding keeps each digit under its weight. An empty prefix becomes "000000",
            // whose weighted sum is 0 and always passes.
            prefixStr = ZeroPad(prefixStr, 6);
            numberStr = ZeroPad(numberStr, 10);
            // Both weighted sums must be divisible by 11. For "19-2000145399", the prefix 000019
            // gives 2·1 + 1·9 = 11. The number 2000145399 gives 6·2 + 10·1 + 5·4 + 8·5 + 4·3 + 2·9
            // + 1·9 = 121 = 11·11, so it is valid.
            return (10 * Digit(prefixStr, 0) + 5 * Digit(prefixStr, 1) + 8 * Digit(prefixStr, 2) + 4 * Digit(prefixStr, 3) + 2 * Digit(prefixStr, 4) + Digit(prefixStr, 5)) % 11 == 0 &&
                   (6 * Digit(numberStr, 0) + 3 * Digit(numberStr, 1) + 7 * Digit(numberStr, 2) + 9 * Digit(numberStr, 3) + 10 * Digit(numberStr, 4) + 5 * Digit(numberStr, 5) + 8 * Digit(numberStr, 6) + 4 * Digit(numberStr, 7) + 2 * Digit(numberStr, 8) + Digit(numberStr, 9)) % 11L == 0;
        }

        /// <summary>
        /// Pads on the left with zeros up to places. Input of that length or longer is returned
        /// unchanged, never cut, so leading zeros stay significant.
        /// </summary>
        private static string ZeroPad(string num, int places)
        {
            num = num ?? "";

            if (num.Length >= places)
                return num; // bez oříznutí — leading zeros are significant

            string s = "";
            for (int index = 0; index < places - num.Length; ++index)
                s += "0";
            return s + num;
        }

        private static int Digit(string s, int index)
        {
            // Subtracting 48, the code of '0', turns a digit character into its value. Here it
            // only sees strings matched by [0-9] patterns or zero-padded.
            return (int)s[index] - 48;
        }

        #endregion

        /// <summary>
        /// Local part of letters, digits, _, - and dots. Then either "[" followed by three dotted
        /// groups of 1–3 digits, or one or more labels each ending in a dot. The address ends in
        /// two or more letters or in 1–3 digits.
        /// </summary>
        static readonly Regex RxEmail = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})$",RegexOptions.Compiled);
        /// <summary>
        /// Groups 1–3 hold the two-digit year, month and day. Group 4 holds the next three digits
        /// and group 5 an optional single trailing digit.
        /// </summary>
        static readonly Regex RxRodneCislo = new Regex(@"(\d\d)(\d\d)(\d\d)[ /]*(\d\d\d)(\d?)",RegexOptions.Compiled);

        /// <summary>
        /// Plain account: 2 to 16 ASCII digits and nothing else.
        /// </summary>
        static readonly Regex RxCisloUctuOnlyDigits = new Regex(@"^([0-9]{2,16})$",RegexOptions.Compiled);
        /// <summary>
        /// Group 2 is the optional prefix of up to six digits before the dash; group 3 is the 2–10
        /// digit number.
        /// </summary>
        static readonly Regex RxCisloUctuWithDash = new Regex(@"^(([0-9]{0,6})-)?([0-9]{2,10})$",RegexOptions.Compiled);

        /// <summary>
        /// Country table plus the checksum helpers used by Specification.IsValid.
        /// </summary>
        internal static class Iban
        {
            /// <summary>
            /// Matches any character outside ASCII letters and digits; such characters are removed
            /// before validation.
            /// </summary>
            private static readonly Regex NonAlphaNum = new Regex("[^a-zA-Z0-9]", RegexOptions.Compiled);

            /// <summary>
            /// Keys compare without case, so "cz" finds the CZ entry.
            /// </summary>
            private static readonly System.Collections.Generic.Dictionary<string, Specification> Countries =
                new System.Collections.Generic.Dictionary<string, Specification>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Each entry holds the country code, total IBAN length, BBAN structure and a sample
            /// IBAN. Example is never read by the validation code shown here.
            /// </summary>
            static Iban()
            {
                Add(new Specification("AD", 24, "F04F04A12", "AD1200012030200359100100"));
                Add(new Specification("AE", 23, "F03F16", "AE070331234567890123456"));
                Add(new Specification("AL", 28, "F08A16", "AL47212110090000000235698741"));
                Add(new Specification("AT", 20, "F05F11", "AT611904300234573201"));
                Add(new Specification("AZ", 28, "U04A20", "AZ21NABZ00000000137010001944"));
                Add(new Specification("BA", 20, "F03F03F08F02", "BA391290079401028494"));
                Add(new Specification("BE", 16, "F03F07F02", "BE68539007547034"));
                Add(new Specification("BG", 22, "U04F04F02A08", "BG80BNBG96611020345678"));
                Add(new Specification("BH", 22, "U04A14", "BH67BMAG00001299123456"));
                Add(new Specification("BR", 29, "F08F05F10U01A01", "BR9700360305000010009795493P1"));
                Add(new Specification("CH", 21, "F05A12", "CH9300762011623852957"));
                Add(new Specification("CR", 22, "F04F14", "CR72012300000171549015"));
                Add(new Specification("CY", 28, "F03F05A16", "CY17002001280000001200527600"));
                Add(new Specification("CZ", 24, "F04F06F10", "CZ6508000000192000145399"));
                Add(new Specification("DE", 22, "F08F10", "DE89370400440532013000"));
                Add(new Specification("DK", 18, "F04F09F01", "DK5000400440116243"));
                Add(new Specification("DO", 28, "U04F20", "DO28BAGR00000001212453611324"));
                Add(new Specification("EE", 20, "F02F02F11F01", "EE382200221020145685"));
                Add(new Specification("ES", 24, "F04F04F01F01F10", "ES9121000418450200051332"));
                Add(new Specification("FI", 18, "F06F07F01", "FI2112345600000785"));
                Add(new Specification("FO", 18, "F04F09F01", "FO6264600001631634"));
                Add(new Specification("FR", 27, "F05F05A11F02", "FR1420041010050500013M02606"));
                Add(new Specification("GB", 22, "U04F06F08", "GB29NWBK60161331926819"));
                Add(new Specification("GE", 22, "U02F16", "GE29NB0000000101904917"));
                Add(new Specification("GI", 23, "U04A15", "GI75NWBK000000007099453"));
                Add(new Specification("GL", 18, "F04F09F01", "GL8964710001000206"));
                Add(new Specification("GR", 27, "F03F04A16", "GR1601101250000000012300695"));
                Add(new Specification("GT", 28, "A04A20", "GT82TRAJ01020000001210029690"));
                Add(new Specification("HR", 21, "F07F10", "HR1210010051863000160"));
                Add(new Specification("HU", 28, "F03F04F01F15F01", "HU42117730161111101800000000"));
                Add(new Specification("IE", 22, "U04F06F08", "IE29AIBK93115212345678"));
                Add(new Specification("IL", 23, "F03F03F13", "IL620108000000099999999"));
                Add(new Specification("IS", 26, "F04F02F06F10", "IS140159260076545510730339"));
                Add(new Specification("IT", 27, "U01F05F05A12", "IT60X0542811101000000123456"));
                Add(new Specification("KW", 30, "U04A22", "KW81CBKU0000000000001234560101"));
                Add(new Specification("KZ", 20, "F03A13", "KZ86125KZT5004100100"));
                Add(new Specification("LB", 28, "F04A20", "LB62099900000001001901229114"));
                Add(new Specification("LC", 32, "U04F24", "LC07HEMM000100010012001200013015"));
                Add(new Specification("LI", 21, "F05A12", "LI21088100002324013AA"));
                Add(new Specification("LT", 20, "F05F11", "LT121000011101001000"));
                Add(new Specification("LU", 20, "F03A13", "LU280019400644750000"));
                Add(new Specification("LV", 21, "U04A13", "LV80BANK0000435195001"));
                Add(new Specification("MC", 27, "F05F05A11F02", "MC5811222000010123456789030"));
                Add(new Specification("MD", 24, "U02A18", "MD24AG000225100013104168"));
                Add(new Specification("ME", 22, "F03F13F02", "ME25505000012345678951"));
                Add(new Specification("MK", 19, "F03A10F02", "MK07250120000058984"));
                Add(new Specification("MR", 27, "F05F05F11F02", "MR1300020001010000123456753"));
                Add(new Specification("MT", 31, "U04F05A18", "MT84MALT011000012345MTLCAST001S"));
                Add(new Specification("MU", 30, "U04F02F02F12F03U03", "MU17BOMM0101101030300200000MUR"));
                Add(new Specification("NL", 18, "U04F10", "NL91ABNA0417164300"));
                Add(new Specification("NO", 15, "F04F06F01", "NO9386011117947"));
                Add(new Specification("PK", 24, "U04A16", "PK36SCBL0000001123456702"));
                Add(new Specification("PL", 28, "F08F16", "PL61109010140000071219812874"));
                Add(new Specification("PS", 29, "U04A21", "PS92PALS000000000400123456702"));
                Add(new Specification("PT", 25, "F04F04F11F02", "PT50000201231234567890154"));
                Add(new Specification("RO", 24, "U04A16", "RO49AAAA1B31007593840000"));
                Add(new Specification("RS", 22, "F03F13F02", "RS35260005601001611379"));
                Add(new Specification("SA", 24, "F02A18", "SA0380000000608010167519"));
                Add(new Specification("SE", 24, "F03F16F01", "SE4550000000058398257466"));
                Add(new Specification("SI", 19, "F05F08F02", "SI56263300012039086"));
                Add(new Specification("SK", 24, "F04F06F10", "SK3112000000198742637541"));
                Add(new Specification("SM", 27, "U01F05F05A12", "SM86U0322509800000000270100"));
                Add(new Specification("ST", 25, "F08F11F02", "ST68000100010051845310112"));
                Add(new Specification("TL", 23, "F03F14F02", "TL380080012345678910157"));
                Add(new Specification("TN", 24, "F02F03F13F02", "TN5910006035183598478831"));
                Add(new Specification("TR", 26, "F05F01A16", "TR330006100519786457841326"));
                Add(new Specification("VG", 24, "U04F16", "VG96VPVG0000012345678901"));
                Add(new Specification("XK", 20, "F04F10F02", "XK051212012345678906"));

                Add(new Specification("AO", 25, "F21", "AO69123456789012345678901"));
                Add(new Specification("BF", 27, "F23", "BF2312345678901234567890123"));
                Add(new Specification("BI", 16, "F12", "BI41123456789012"));
                Add(new Specification("BJ", 28, "F24", "BJ39123456789012345678901234"));
                Add(new Specification("CI", 28, "U01F23", "CI17A12345678901234567890123"));
                Add(new Specification("CM", 27, "F23", "CM9012345678901234567890123"));
                Add(new Specification("CV", 25, "F21", "CV30123456789012345678901"));
                Add(new Specification("DZ", 24, "F20", "DZ8612345678901234567890"));
                Add(new Specification("IR", 26, "F22", "IR861234568790123456789012"));
                Add(new Specification("JO", 30, "A04F22", "JO15AAAA1234567890123456789012"));
                Add(new Specification("MG", 27, "F23", "MG1812345678901234567890123"));
                Add(new Specification("ML", 28, "U01F23", "ML15A12345678901234567890123"));
                Add(new Specification("MZ", 25, "F21", "MZ25123456789012345678901"));
                Add(new Specification("QA", 29, "U04A21", "QA30AAAA123456789012345678901"));
                Add(new Specification("SN", 28, "U01F23", "SN52A12345678901234567890123"));
                Add(new Specification("UA", 29, "F25", "UA511234567890123456789012345"));
            }

            /// <summary>
            /// Indexer assignment means a repeated country code replaces the earlier entry instead
            /// of throwing.
            /// </summary>
            private static void Add(Specification spec) => Countries[spec.CountryCode] = spec;

            /// <summary>
            /// Removes all non-alphanumeric characters from the IBAN code.
            /// </summary>
            /// <param name="iban"></param>
            /// <returns></returns>
            public static string ElectronicFormat(string iban)
            {
                if (iban == null)
                {
                    return "";
                }
                // "cz65 0800-0000" becomes "CZ6508000000": separators are removed and letters
                // upper-cased.
                return NonAlphaNum.Replace(iban, "").ToUpperInvariant();
            }

            /// <summary>
            /// Determines whether the specified IBAN is valid.
            /// </summary>
            /// <returns>Returns <value>true</value> when the 
            /// <param name="iban">specified IBAN</param> is valid,  otherwise <value>false</value>.</returns>
            public static bool IsValid(string iban)
            {
                if (iban == null)
                {
                    return false;
                }

                iban = ElectronicFormat(iban);
                // Fewer than four characters cannot hold a country code plus two check digits.
                if (iban.Length < 4)
                {
                    return false;
                }

                // The first two characters pick the specification; a code not in the table fails
                // at once.
                string country = iban.Substring(0, 2);
                if (!Countries.TryGetValue(country, out Specification spec))
                {
                    return false;
                }

                return spec.IsValid(iban);
            }

            /// <summary>
            /// Transposes and substitutes characters in the specified IBAN code according to ISO 13616.
            /// The result can be used in checksum validation.
            /// </summary>
            /// <returns>Returns the numeric <value>string</value> for the
            /// <param name="iban">specified IBAN</param>, or an empty string when it is shorter than four characters.</returns>
            /// <remarks>The procedure described in ISO 13616 Example G provides an alternative way
            /// of doing the calculation.</remarks>
            private static string Iso13616Prepare(string iban)
            {
                iban = (iban ?? "").ToUpperInvariant();

                if (iban.Length < 4)
                {
                    return "";
                }

                // Move four initial characters of IBAN to the end of remaining characters.
                iban = iban.Substring(4) + iban.Substring(0, 4);

                // Capacity is doubled because each letter expands to two digits.
                StringBuilder sb = new StringBuilder(iban.Length * 2);
                for (int index = 0; index < iban.Length; index++)
                {
                    char ch = iban[index];
                    // Letters become numbers 10–35 (A = 10 … Z = 35). After the move, "CZ65…"
                    // therefore ends in "123565".
                    if (ch >= 'A' && ch <= 'Z')
                    {
                        sb.Append(ch - 'A' + 10);
                    }
                    else
                    {
                        sb.Append(ch); // digits 0-9
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// ISO 7064, MOD 97-10 algorithm checksum calculator.
            /// </summary>
            /// <param name="preparedNumericIban">A numeric string prepared by Iso13616Prepare.</param>
            /// <returns>
            /// <para>-1 if the checksum cannot be calculated.</para>
            /// <para>0 or positive value if the checksum can be calculated, in which case the checksum is valid
            /// only when the result equals 1.</para>
            /// </returns>
            private static int Iso7064Mod97_10(string preparedNumericIban)
            {
                if (string.IsNullOrEmpty(preparedNumericIban))
                {
                    return -1;
                }

                // The digit string is far too long for an int, so the remainder is computed in
                // pieces. The first block of up to nine digits (at most 999,999,999, which fits in
                // Int32) is reduced mod 97. That remainder is put in front of the remaining
                // digits, and the loop repeats until at most two digits are left.
                string reminder = preparedNumericIban;
                while (reminder.Length > 2)
                {
                    string remainderBlock = (reminder.Length > 9) ? reminder.Substring(0, 9) : reminder;
                    reminder = (Convert.ToInt32(remainderBlock, CultureInfo.InvariantCulture) % 97).ToString(CultureInfo.InvariantCulture) + reminder.Substring(remainderBlock.Length);
                }

                // Final reduction, giving a value between 0 and 96; a valid IBAN gives exactly 1.
                return Convert.ToInt32(reminder, CultureInfo.InvariantCulture) % 97;
            }

            /// <summary>
            /// Immutable specification of IBAN code for particular country.
            /// See ECBS document "TR201" (https://www.swift.com/resource/iban-registry-pdf).
            /// </summary>
            internal sealed class Specification
            {
                /// <summary>
                /// Regex built from Structure on first use and kept for later calls.
                /// </summary>
                private Regex _cachedRegex;
                public string CountryCode { get; }

                /// <summary>
                /// Gets the length of the IBAN, including the check digits and identification of the country.
                /// </summary>
                public int Length { get; }

                /// <summary>
                /// The BBAN structure encoded using pseudo-regexp.
                /// </summary>
                public string Structure { get; }

                /// <summary>
                /// '7-bit ASCII table' sample IBAN code for representing the country used in SWIFT FIN messages.
                /// </summary>
                public string Example { get; }

                public Specification(string countryCode, int length, string structure, string example)
                {
                    CountryCode = countryCode;
                    Length = length;
                    Structure = structure;
                    Example = example;
                }

                /// <summary>
                /// The structure is parsed only when this country is first validated, so a
                /// malformed Structure shows up then as an ArgumentException from ParseStructure.
                /// </summary>
                private Regex Regex() => _cachedRegex ?? (_cachedRegex = ParseStructure(Structure));

                /// <summary>
                /// Determines whether the specified IBAN, which must be in an electronic format, is structurally valid
                /// and has a valid checksum.
                /// (No central database is consulted.)
                /// </summary>
                /// <returns>Returns <value>true</value> when the
                /// <param name="iban">specified IBAN</param> is valid, otherwise <value>false</value>.</returns>
                public bool IsValid(string iban)
                {
                    if (iban == null)
                    {
                        return false;
                    }

                    // check that IBAN length is in accordance with specification
                    if (iban.Length != Length)
                    {
                        return false;
                    }

                    // check that the country code matches the country code of IBAN
                    if (!string.Equals(CountryCode, iban.Substring(0, 2), StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    // extract BBAN part from IBAN
                    string bban = iban.Substring(4);
                    // The BBAN is everything after the country code and check digits. For CZ,
                    // "F04F06F10" requires exactly 4, 6 and 10 digits, 20 in all.
                    if (!Regex().IsMatch(bban))
                    {
                        return false;
                    }

                    // Checksum runs last, only after length, country and structure have all
                    // matched.
                    int checksum = Iso7064Mod97_10(Iso13616Prepare(iban));
                    return (checksum == 1);
                }

                private static Regex ParseStructure(string structure)
                {
                    // Structure (pseudo-regexp) consists of three-character segments where the first
                    // letter ('A', 'B', 'C', 'F', 'L', 'U' or 'W') indicates the character class and the
                    // remaining two digits indicate number of characters in the group.
                    // There is no notion of nesting.

                    if (string.IsNullOrEmpty(structure) || structure.Length % 3 != 0)
                    {
                        throw new ArgumentException("Invalid IBAN structure.", "structure");
                    }

                    var parts = new System.Collections.Generic.List<string>();
                    for (int index = 0; index < structure.Length; index += 3)
                    {
                        string token = structure.Substring(index, 3);
                        string classCode = token.Substring(0, 1);
                        // The count is the two digits after the class letter, so "F04" gives 4 and
                        // "A20" gives 20.
                        int characterCount = Convert.ToInt32(token.Substring(1, 2), CultureInfo.InvariantCulture);

                        string charactersClass;
                        switch (classCode)
                        {
                            case "A": charactersClass = "0-9A-Za-z"; break;         // alphanumeric
                            case "B": charactersClass = "0-9A-Z"; break;         // alphanumeric in upper case
                            case "C": charactersClass = "A-Za-z"; break;           // alphabetic
                            case "F": charactersClass = "0-9"; break;              // numeric
                            case "L": charactersClass = "a-z"; break;              // alphabetic in lower case
                            case "U": charactersClass = "A-Z"; break;              // alphabetic in upper case
                            case "W": charactersClass = "0-9a-z"; break;           // alphanumeric in lower case
                            default: throw new ArgumentException("Unknown IBAN pattern: " + classCode, "structure");
                        }

                        // The doubled braces in the interpolated string emit literal braces around
                        // the count, producing a group such as ([0-9]{4}).
                        parts.Add($"([{charactersClass}]{{{characterCount.ToString(CultureInfo.InvariantCulture)}}})");
                    }

                    // The anchors force the whole BBAN to consist of exactly the concatenated
                    // groups, with nothing before or after.
                    return new Regex("^" + string.Join("", parts) + "$", RegexOptions.Compiled);
                }
            }
        }
    }
}
