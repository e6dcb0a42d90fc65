/*
 * Checks and prepares user input before use. Each public method takes a value and a field name,
 * may escape apostrophes or enforce a maximum length, and then matches the value against one of
 * the static regular expressions through _Validation. On a mismatch, _Validation raises a
 * NoticeException naming the field and the offending characters. Some methods skip the regular
 * expression unless the InputChecker application setting is true, while others always validate.
 * The class also removes or adds configured login prefixes and suffixes, checks workflow action
 * calls against the allowed values for a type, and offers small SQL and JavaScript text helpers.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using AlriDor.Exceptions;
using System.Linq;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Workflow;

namespace AlriDor.Security
{
    [Author("XY", "2014-01-02")]
    public class InputChecker
    {
        /// <summary>
        /// Each regex is compiled once when the type initializes, from the pattern properties
        /// below. Those properties return constant text.
        /// </summary>
        public static readonly Regex TextRegex = new Regex(TextPattern, RegexOptions.Compiled);
        public static readonly Regex PasswordRegex = new Regex(PasswordPattern, RegexOptions.Compiled);
        public static readonly Regex CeleCisloRegex = new Regex(CeleCisloPattern, RegexOptions.Compiled);
        public static readonly Regex NazevSouboruRegex = new Regex(NazevSouboruPattern, RegexOptions.Compiled);
        /// <summary>
        /// Holds one compiled decimal-number regex per decimal-separator string; DesetinneCislo
        /// fills it.
        /// </summary>
        private static readonly Dictionary<string, Regex> _desetinneRegexCache = new Dictionary<string, Regex>();
        public static readonly Regex HesloRegex = new Regex(HesloPattern, RegexOptions.Compiled);
        public static readonly Regex StrediskoRegex = new Regex(StrediskoPattern, RegexOptions.Compiled);
        public static readonly Regex StrediskaOddelenaCarkouRegex = new Regex(StrediskaOddelenaCarkouPattern, RegexOptions.Compiled);
        public static readonly Regex CislaOddelenaCarkouRegex = new Regex(CislaOddelenaCarkouPattern, RegexOptions.Compiled);
        public static readonly Regex AlphaNumRegex = new Regex(AlphaNumPattern, RegexOptions.Compiled);
        /// <summary>
        /// Read from configuration on every access, with false as the default. Only Text,
        /// NazevSouboru, Heslo, Stredisko and StrediskaOddelenaCarkou consult it.
        /// </summary>
        public static bool Enabled
        {
            get { return AppConfiguration.GetAppSetting<bool>("InputChecker", false); }
        }
        /// <summary>
        /// The ranges run by code point, so a-ž admits every character from 'a' through 'ž',
        /// Latin-1 and Latin Extended-A included. The second class lists the allowed punctuation,
        /// with whitespace allowed.
        /// </summary>
        public static string TextPattern
        {
            //"Libovoůlný text
            get { return "^([a-žA-Ž]|[0-9]|[\\s\\.\\?!',_\\-@{}:\\\\\"$|/#()+])*$"; }
        }
        /// <summary>
        /// Uses the same letter and digit ranges as TextPattern but a narrower punctuation set: no
        /// whitespace, quotes, apostrophe, '@', parentheses or '+'.
        /// </summary>
        public static string PasswordPattern
        {
            //"Libovoůlný text
            get { return "^([a-žA-Ž]|[0-9]|[\\.\\?!,_\\-{}:\\\\$|/#])*$"; }
        }
        /// <summary>
        /// Matches values such as "0", "42" and "-7".
        /// </summary>
        public static string CeleCisloPattern
        {

            //0 nebo kladne cislo bez uvodni nuly nebo zaporn cislo bez uvodni nuly
            get { return @"^-?(0|[1-9][0-9]*)([0-9]+)?$"; }
        }
        /// <summary>
        /// Like TextPattern, including parentheses, but without '+'.
        /// </summary>
        public static string NazevSouboruPattern
        {
            //"Libovoůlný text
            get { return "^([a-žA-Ž]|[0-9]|[()]|[\\s\\.\\?!',_\\-@{}:\\\\\"$|/#])*$"; }
        }
        /// <summary>
        /// The same text as PasswordPattern; Heslo uses HesloRegex.
        /// </summary>
        public static string HesloPattern
        {
            //"Libovoůlný text
            get { return "^([a-žA-Ž]|[0-9]|[\\.\\?!,_\\-{}:\\\\$|/#])*$"; }
        }
        public static string StrediskoPattern
        {
            get { return "^([a-žA-Ž]|[0-9])*$"; }
        }
        /// <summary>
        /// Example match: "'A1','B22'". Each item has 1 to 10 word characters in single quotes,
        /// with no spaces around the commas.
        /// </summary>
        public static string StrediskaOddelenaCarkouPattern
        {
            //získej stringy uzavřené v uvozovkách oddělené čárkou
            get { return @"^'\w{1,10}'(,'\w{1,10}')*$"; }
        }
        /// <summary>
        /// Example match: "1,22,333". A trailing comma or a space after a comma fails.
        /// </summary>
        public static string CislaOddelenaCarkouPattern
        {
            //číslo oddělené čárkou
            get { return @"^\d+(,\d+)*$"; }
        }
        public static string AlphaNumPattern
        {
            //pouze abecední a číselné znaky
            get { return "^([a-žA-Ž]|[0-9])*$"; }
        }

        /// <summary>
        /// First collapses any run of doubled apostrophes, then doubles every apostrophe, so text
        /// already escaped is not escaped twice. Both "O''Brien" and "O'Brien" become "O''Brien",
        /// and three apostrophes in a row end as two.
        /// </summary>
        public static string ApostrofSanitize(string str)
        {
            //Vytvoří z apostrofů '' jednoduchý apostrof '
            if (string.IsNullOrEmpty(str)) return str;
            while (str.IndexOf("''") > -1)
            {
                str = str.Replace("''", "'");
            }
            return str.Replace("'", "''");
        }
        /// <summary>
        /// Matches the trimmed value, after login prefix and suffix removal when the field is named
        /// "login", but returns inputString as given, untrimmed. Null or empty input is returned
        /// without a check.
        /// </summary>
        private static string _Validation(Regex regex, string inputString, string fieldName, bool hideInputString = false)
        {
            if (string.IsNullOrEmpty(inputString)) return inputString;
            string str = inputString.Trim();
            if (fieldName == "login")
            {
                str = LoginPreSufSmaz(str);
            }
            if (!regex.IsMatch(str)) //V controleru
            {
                // Lists the characters that fail the pattern on their own, e.g. "12a" against
                // CeleCisloRegex gives [a]. Patterns that need structure, such as
                // StrediskaOddelenaCarkouRegex, match no single character, so then every character
                // is listed.
                var characters = str.Where(c => !regex.IsMatch(c.ToString())).ToArray();
                if (hideInputString) throw new NoticeException("Nepovolené znaky [" + String.Join(",", characters) + "] ve vstupním řetězci do pole " + fieldName, fieldName);
                else throw new NoticeException("Nepovolené znaky [" + String.Join(",", characters) + "] ve vstupním řetězci " + inputString + " do pole " + fieldName, fieldName);
            }
            return inputString;
        }
        /// <summary>
        /// Builds or reuses from the cache a regex for the current culture's decimal separator,
        /// escaped with a backslash. With "," the value "-3,25" passes and "3.25" fails. It
        /// validates regardless of Enabled.
        /// </summary>
        public static string DesetinneCislo(string str, string pole)
        {
            Regex regex;
            string akt_oddelovac = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string cache_key = akt_oddelovac;
            if (!_desetinneRegexCache.TryGetValue(cache_key, out regex))
            {
                regex = new Regex(@"^-?(0|[1-9][0-9]*)(\" + akt_oddelovac + "[0-9]+)?$", RegexOptions.Compiled);
                _desetinneRegexCache[cache_key] = regex;
            }
            return _Validation(regex, str, pole);
        }
        public static string CeleCislo(string str, string pole)
        {
            return _Validation(CeleCisloRegex, str, pole);
        }                
        /// <summary>
        /// Apostrophes are escaped before the length test, so each one counts twice: "it's" becomes
        /// "it''s", 5 characters, and fails a limit of 4. A limit of 0 or less skips the test. The
        /// escaped string is returned and is validated only when Enabled.
        /// </summary>
        public static string Text(string str, int max_delka, string pole)
        {                                    
            if (string.IsNullOrEmpty(str)) return str;
            str = InputChecker.ApostrofSanitize(str);
            if (max_delka > 0)
            {
                if (str.Length > max_delka)
                {
                    throw new NoticeException("Překročena maximální povolená délka (" + max_delka.ToString() + ") hodnoty na vstupu do položky: " + pole);
                }
            }
            if (!Enabled) return str;
            return _Validation(TextRegex, str, pole); 
        }
        public static string NazevSouboru(string str, string pole)
        {
            // Int32.MaxValue as the limit means no string can exceed it.
            return NazevSouboru(str, Int32.MaxValue, pole);
        }
        public static string NazevSouboru(string str, int max_delka, string pole)
        {
            if (string.IsNullOrEmpty(str)) return str;
            str = InputChecker.ApostrofSanitize(str);
            if (max_delka > 0)
            {
                if (str.Length > max_delka)
                {
                    throw new NoticeException("Překročena maximální povolená délka (" + max_delka.ToString() + ") hodnoty na vstupu do položky: " + pole);
                }
            }
            if (!Enabled) return str;
            return _Validation(NazevSouboruRegex, str, pole);
        }
        public static string Heslo(string str, string pole)
        {
            // Apostrophes are escaped even when checking is off. The error message leaves out the
            // value.
            str = InputChecker.ApostrofSanitize(str);
            if (!Enabled) return str;
            return _Validation(HesloRegex, str, pole, hideInputString: true);
        }
        public static string Text(string str, string pole)
        {
            // A limit of 0 skips the length test.
            return Text(str, max_delka: 0, pole: pole);
        }
        public static string UpravaSqlPrikazu(string sql)
        {
            //Odstraní nejčastější prvky SQL injection
            sql = sql.Replace(";", "");
            // Every ';' and every "--" is removed, e.g. "a;b--c" becomes "abc".
            sql = sql.Replace("--", "");
            return sql;
        }
        public static string Stredisko(string str, string pole)
        {
            // Nothing is checked when disabled. Otherwise the value is trimmed, limited to 10
            // characters, validated and returned trimmed.
            if (!Enabled) return str;
            if (string.IsNullOrEmpty(str)) return str;
            str = str.Trim();
            const int stredisko_max_delka = 10;
            if (str.Length > stredisko_max_delka)
            {
                throw new NoticeException("Překročena maximální povolená délka (" + stredisko_max_delka.ToString() + ") hodnoty na vstupu do položky: " + pole);
            }
            return _Validation(StrediskoRegex, str, pole);
        }
        public static string StrediskaOddelenaCarkou(string list_str, string pole)
        {
            // The list is trimmed before validation and returned trimmed.
            if (!Enabled) return list_str;
            if (string.IsNullOrEmpty(list_str)) return list_str;
            list_str = list_str.Trim();
            return _Validation(StrediskaOddelenaCarkouRegex, list_str, pole);
        }
        public static string CislaOddelenaCarkou(string str, string pole)
        {
            // Always validated. The value is matched trimmed but returned as given.
            return _Validation(CislaOddelenaCarkouRegex, str, pole);
        }
        public static string AlphaNum(string str, int max_delka, string pole)
        {
            if (string.IsNullOrEmpty(str)) return str;
            // Trimming comes first, so the limit applies to the trimmed length. Validation runs
            // regardless of Enabled, and a limit of 0 or less means no limit.
            str = str.Trim();
            if (max_delka > 0)
            {
                if (str.Length > max_delka)
                {
                    throw new NoticeException("Překročena maximální povolená délka (" + max_delka.ToString() + ") hodnoty na vstupu do položky: " + pole);
                }
            }
            return _Validation(AlphaNumRegex, str, pole);
        }
        public static string AlphaNum(string str, string pole)
        {
            return AlphaNum(str, 0, pole);
        }
        public static string ParametrHodnota(string str, string pole)
        {
            // Parameter values are limited to 100 characters after apostrophe escaping.
            return Text(str, max_delka: 100, pole: pole);
        }
        public static string LoginPreSufSmaz(string login)
        {
            // Both settings are read on each call. Everything up to and including the first
            // occurrence of the prefix is removed, wherever it stands. Then everything from the
            // first occurrence of the suffix on is removed. With prefix "DOM\" and suffix "_x",
            // "DOM\novak_x" becomes "novak".
            string z_webconfig_prefix = AppConfiguration.GetAppSetting<string>("LoginPrefix", "");
            string z_webconfig_sufix = AppConfiguration.GetAppSetting<string>("LoginSufix", "");
            int targetStart, targetEnd;
            if (!string.IsNullOrEmpty(z_webconfig_prefix) && login.Contains(z_webconfig_prefix))
            {

                targetStart = login.IndexOf(z_webconfig_prefix, 0) + z_webconfig_prefix.Length;
                targetEnd = login.Length; //pokud not found je to veta unchanged

                login = login.Substring(targetStart, targetEnd - targetStart);

            }
            if (!string.IsNullOrEmpty(z_webconfig_sufix) && login.Contains(z_webconfig_sufix))
            {
                targetStart = 0;
                targetEnd = login.IndexOf(z_webconfig_sufix, 0); //pokud not found je to vraceno unchanged

                login = login.Substring(targetStart, targetEnd - targetStart);
            }
            return login;
        }
        public static string LoginPreSufSet(string login)
        {
            string z_webconfig_prefix = AppConfiguration.GetAppSetting<string>("LoginPrefix", "");
            string z_webconfig_sufix = AppConfiguration.GetAppSetting<string>("LoginSufix", "");
            // With neither setting configured, the login is returned unchanged. LoginPreSufSmaz
            // undoes this for a login that does not itself contain the suffix.
            login = z_webconfig_prefix + login + z_webconfig_sufix;
            return login;
        }
        /// <summary>
        /// //1 param akce bez zavorky pro typ InputCheck
        /// </summary>
        /// <param name="str"></param>
        /// <returns>0 params akce nebo 1 param akce s datovym typem</returns>
        public static string AkceWF(string typ, string str, string fieldName)
        {            
            // typ is required; an empty action text is returned without a check.
            if (string.IsNullOrEmpty(typ)) throw new ArgumentNullException("typ");
            if (string.IsNullOrEmpty(str)) return str;          

            // Allowed action values for the workflow type come from the hodnota column, with empty
            // values dropped.
            List<string> akce = WorkflowSettings.GetAkce(typ).AsEnumerable().Where(aa => !string.IsNullOrEmpty(aa.Field<string>("hodnota"))).Select(aa => aa.Field<string>("hodnota")).ToList();           

            // Splits at both parentheses, e.g. "Akce(5)" gives "Akce" and "5"; a call without an
            // argument gives one part.
            string[] pole_akci = str.Split(new[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            // A name alone is returned as given.
            if (pole_akci.Length == 1)
            {
                bool v = akce.Exists(aa => aa.StartsWith(pole_akci[0]));
                return str;
            }
            if (pole_akci.Length == 2)
            {
                // The first allowed value that begins with the name is taken, so matching is by
                // prefix.
                var hodnota = akce.Where(aa => aa.StartsWith(pole_akci[0])).FirstOrDefault();
                if (hodnota == null) throw new NoticeException("Neplatná metoda v poli " + fieldName, fieldName);
                string[] akcePole = hodnota.Split(new[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                if (akcePole.Length != 2) throw new NoticeException("Neplatná metoda v poli " + fieldName, fieldName);
                string typHodnoty = akcePole[1].Split(new string[] { @"/*", @"*/" }, StringSplitOptions.RemoveEmptyEntries)[0];
                typHodnoty = typHodnoty.Split(' ')[0];
                Type typeBy = Type.GetType("System." + typHodnoty);
                try
                {
                    // The given argument must convert to that type, e.g. "5" to Int32. A failed
                    // conversion, or a type name for which GetType returns null, ends in the
                    // NoticeException below.
                    Convert.ChangeType(pole_akci[1], typeBy);
                }
                catch
                {
                    throw new NoticeException("Neplatná metoda v poli " + fieldName + ", nebo neplatný argument akce", fieldName);
                }
            }
            // Text that splits into three or more parts also reaches this return.
            return str;
        }
        public static string EscapeQuotesJS(string s)
        {
            // Puts a backslash before each double quote, e.g. say "hi" becomes say \"hi\".
            return s.Replace(@"""", @"\""");
        }
    }
}
