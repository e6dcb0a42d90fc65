using Ganss.XSS;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Windows.Zip;

namespace AlriDor.Extensions
{
    /// <summary>
    /// Extension methods for strings. Most return the input or null on null or empty input rather
    /// than throwing, but several methods below dereference their argument directly and throw on
    /// null.
    /// </summary>
    public static class StringExtensions
    {
        #region 

        // Define character set base strings for different standards
        // Character set for ISO
        private const string IsoCS = "ˇ˘Ł¤Ą¦§¨©Ş«¬®Ż°±˛ł´µ¶·¸ąş»Ľ˝ľżŔÁÂĂÄĹĆÇČÉĘËĚÍÎĎĐŃŇÓÔŐÖ×ŘŮÚŰÜÝŢßŕáâăäĺćçčéęëěíîďđńňóôőö÷řůúűüýţ˙\u00A0ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !\"#$%&~'()*+,-./:;<=>?@[\\]^_`{|}~~\u00AD~h0D~h0A";

        /// <summary>
        /// Character set for DOS
        /// </summary>
        private const string DosCS = "¤ôťĎ•—őůć¸›Ť¦˝řĄň\u0088ď–\u0098ó÷ç\u00ADś«ń§ľčµ¶ĆŽ‘Ź€¬\u0090¨Ó·Ö×ŇŃăŐŕâŠ™žüŢéëšíÝáę\u00A0\u0083Ç„’†‡ź‚©‰ŘˇŚÔĐäĺ˘“‹”öý…Łű\u0081ěîú ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !\"#$%&~'()*+,-./:;<=>?@[\\]^_`{|}~~\u00AD~h0D~h0A";

        /// <summary>
        /// Character set for Windows1250            
        /// </summary>
        private const string WinCS = "Ą˘Ł¤ĽŚ§¨ŠŞŤŹŽŻ°ą˛ł´ľśˇ¸šşťź˝žżŔÁÂĂÄĹĆÇČÉĘËĚÍÎĎĐŃŇÓÔŐÖ×ŘŮÚŰÜÝŢßŕáâăäĺćçčéęëěíîďđńňóôőö÷řůúűüýţ˙\u00A0ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !\"#$%&~'()*+,-./:;<=>?@[\\]^_`{|}~~\u00AD~h0D~h0A";

        /// <summary>
        /// Character set for Kamenicky
        /// </summary>        
        private const string KamCS = "A   ś   › † ’      Ś   ¨ ź  ‘  ŹŤ ŽŠŹ €\u0090  ‰‹ …  Ą•§ ™ ž¦— šť  Ş\u00A0  „‹  ‡‚  \u0088ˇ \u0083  ¤˘“ ” ©–Ł \u0081\u0098   ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !\"#$%&~'()*+,-./:;<=>?@[\\]^_`{|}~~\u00AD~h0D~h0A";

        /// <summary>
        /// Character set for ASCII
        /// </summary>        
        private const string AscCS = "A L LS  SSTZZZ a l ls  sstz zzRAAAALCCCEEEEIIDDNNOOOOxRUUUUYT raaaalccceeeeiiddnnoooo ruuuuyt  ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !\"#$%&~'()*+,-./:;<=>?@[\\]^_`{|}~~\u00AD~h0D~h0A";

        /// <summary>
        /// Character set for IBM
        /// </summary>
        private const string IBMCS = "±€şźwŞµ˝ĽŻýą¸´\u0090\u00A0žšľWŠpťśŹÝ·d¶˛íebfcxihgqrsÚuvú¬»«îëďěż®tţűü\u00ADłYÍEBFCXIHGQRSßUVęŚ›‹ÎËĎĚáŽTŢŰÜŤD°AÁÂĂÄĹĆÇČÉŃŇÓÔŐÖ×ŘŮâăäĺćçčé\u0081‚\u0083„…†‡\u0088‰‘’“”•–—\u0098™˘Ł¤Ą¦§¨©đńňóôőö÷řů@O\u007F{[lP}M]\\Nk`Kaz^L~~no|JŕZ_myŔjĐˇĘ~h0D~h25";

        #endregion 

        /// <summary>
        /// Rozděl string na stejně velké části
        /// (poslední může mít počet znaků menší!)
        /// </summary>
        /// <param name="str"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static IEnumerable<string> SplitByLength(this string str, int maxLength)
        {
            // "abcdefg" with maxLength 3 yields "abc", "def", "g". Only the last piece can be
            // shorter.
            int index = 0;
            while (index < str.Length)
            {
                yield return str.Substring(index, Math.Min(maxLength, str.Length - index));
                index += maxLength;
            }
        }

        /// <summary>
        /// Rozděl string na řádky
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static IEnumerable<string> SplitByLine(this string str)
        {
            // Any run of '\r' around one or more '\n' counts as a single break. Each line is
            // trimmed, and empty lines are dropped, so blank lines never appear in the result.
            return Regex.Split(str, "((\\r)+)?(\\n)+((\\r)+)?").Select(i => i.Trim()).Where(i => !string.IsNullOrEmpty(i));
        }

        /// <summary>
        /// Obdoba funkce VBA "Right"
        /// </summary>
        public static string Right(this string str, int length)
        {
            if (str == null) return null;

            var len = str.Length;
            // A length larger than the string returns the whole string. "abcdef" with 2 gives
            // "ef".
            return str.Substring(length > len ? 0 : len - length, length > len ? len : length);
        }

        /// <summary>
        /// Obdoba funkce VBA "Left"
        /// </summary>
        public static string Left(this string str, int length)
        {
            if (str == null) return null;

            var len = str.Length;
            // A length larger than the string returns the whole string.
            return str.Substring(0, length > len ? len : length);
        }

        /// <summary>
        /// Vyřízne text včetně správa od výraz
        /// </summary>
        /// <param name="str"></param>
        /// <param name="from">výraz</param>
        /// <returns></returns>
        public static string CutFromRight(this string str, string from)
        {
            // Returns the text before the first occurrence, without the marker itself. "a.b.c"
            // with "." gives "a". Without a match the input is returned as is.
            int index = str.IndexOf(from);
            if (index < 0) return str;

            return Left(str, index);
        }

        /// <summary>
        /// Vyřízne text včetně správa od výraz
        /// </summary>
        /// <param name="str"></param>
        /// <param name="from">výraz</param>
        /// <returns></returns>
        public static string CutFromRight(this string str, string from, StringComparison stringComparison)
        {
            int index = str.IndexOf(from, stringComparison);
            if (index < 0) return str;

            return Left(str, index);
        }

        /// <summary>
        /// Vyřízne text správa
        /// </summary>
        /// <param name="str"></param>
        /// <param name="oKolikZkratit">o kolik počet znaků zkrátit text</param>
        /// <returns></returns>
        public static string CutFromRight(this string str, int oKolikZkratit)
        {
            // The count is capped at the length, so "abc" cut by 5 gives "". "abcdef" cut by 2
            // gives "abcd".
            oKolikZkratit = oKolikZkratit > str.Length ? str.Length : oKolikZkratit;
            return str.Substring(0, str.Length - oKolikZkratit);
        }

        /// <summary>
        /// Vyřízne text včetně zleva od výraz
        /// </summary>
        /// <param name="str"></param>
        /// <param name="from">výraz</param>
        /// <returns></returns>
        public static string CutFromLeft(this string str, string from)
        {
            // Returns the text after the first occurrence, without the marker itself. "a.b.c" with
            // "." gives "b.c".
            int index = str.IndexOf(from);
            if (index < 0) return str;

            return Right(str, str.Length - index - from.Length);
        }

        /// <summary>
        /// Vyřízne text včetně zleva od výraz
        /// </summary>
        /// <param name="str"></param>
        /// <param name="from">výraz</param>
        /// <returns></returns>
        public static string CutFromLeft(this string str, string from, StringComparison stringComparison)
        {
            int index = str.IndexOf(from, stringComparison);
            if (index < 0) return str;

            return Right(str, str.Length - index - from.Length);
        }

        /// <summary>
        /// Vyřízne text zleva
        /// </summary>
        /// <param name="str"></param>
        /// <param name="oKolikZkratit">o kolik počet znaků zkrátit text</param>
        /// <returns></returns>
        public static string CutFromLeft(this string str, int oKolikZkratit)
        {
            // The count is capped at the length. "abcdef" cut by 2 gives "cdef".
            oKolikZkratit = oKolikZkratit > str.Length ? str.Length : oKolikZkratit;
            return str.Substring(oKolikZkratit, str.Length - oKolikZkratit);
        }

        /// <summary>
        /// Je první písmeno velké?
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsFirstLetterCapital(this string str)
        {
            if (String.IsNullOrEmpty(str)) return false;
            return char.IsUpper(str[0]);
        }

        /// <summary>
        /// Je písmeno na indexu velké?
        /// </summary>
        /// <param name="str"></param>
        /// <param name="index"></param>
        public static bool IsLetterCapital(this string str, int index)
        {
            if (String.IsNullOrEmpty(str)) return false;
            // An index at or past the end returns false instead of throwing.
            if (index + 1 > str.Length) return false;
            return char.IsUpper(str[index]);
        }

        /// <summary>
        /// Jedná se o email?
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsEmail(this string str)
        {
            // The top-level part must be 2 to 4 letters or a 1 to 3 digit number, so longer domain
            // endings are rejected.
            var reg = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})$");
            return reg.IsMatch(str);
        }

        /// <summary>
        /// Nahrad první znak velkým znakem
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FirstCharToUpper(this string str)
        {
            if (String.IsNullOrEmpty(str)) return str;
            return String.Concat(Char.ToUpper(str[0]), str.Substring(1));
        }

        /// <summary>
        /// Trim pokud není null
        /// </summary>
        /// <param name="str"></param>
        public static string SafeTrim(this string str)
        {
            if (String.IsNullOrEmpty(str)) return str;
            return str.Trim();
        }

        /// <summary>
        /// Vyřízne string které nikdy nevyhodí chybu
        /// </summary>
        /// <param name="str"></param>
        /// <param name="startIndex">index od kterého se znaky řezou</param>
        /// <param name="length">kolik znaků se má řezat</param>
        /// <returns></returns>
        public static string SafeSubstring(this string str, int startIndex, int length)
        {
            // Skip and Take clamp out-of-range values, so a start past the end or an oversized
            // length gives a shorter or empty string. A null input is treated as empty.
            return new string((str ?? string.Empty).Skip(startIndex).Take(length).ToArray());
        }

        /// <summary>
        /// Porovnání textů.  Je text a je jeden a je druhý text = nejsou stejne a tak dale
        /// </summary>
        /// <param name="str_a"></param>
        /// <param name="str_b"></param>
        /// <returns></returns>
        /// 
        public static bool Differ(this string str_a, string str_b)
        {
            // Null and empty count as different here. Use NullOrEmptyEquals to treat them as
            // equal.
            if (str_a == null) return str_b != null;
            if (str_b == null) return true;

            return str_a != str_b;
        }

        /// <summary>
        /// Pokud je string prázdný nastaví NULL
        /// </summary>
        /// <param name="str"></param>
        public static string EmptyStringToNull(this string str)
        {
            if (str != null)
            {
                // A non-empty value is also returned trimmed, not only blank values turned into
                // null.
                str = str.SafeTrim();
                if (str == "")
                {
                    str = null;
                }
            }
            return str;
        }

        /// <summary>
        /// Převede na bytové pole a zipuje komprimační metodou potom ji převede na base64 string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ZipToBase64(this string str, CompressionMethod method = CompressionMethod.Deflate)
        {
            if (str == null) return null;

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str).Zip(method));
        }

        /// <summary>
        /// Jedná se input string o platý base64 a pak provede dekomprimaci použitou metodou
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UnZipFromBase64(this string str, CompressionMethod method = CompressionMethod.Deflate)
        {
            // Null and empty input are returned unchanged, without decoding.
            if (String.IsNullOrEmpty(str)) return str;

            //převeď string na bytové pole
            byte[] data = new byte[0];
            try
            {
                data = Convert.FromBase64String(str);
            }
            catch (Exception ex)
            {
                // Invalid Base64 is rethrown with its own message, and the format error is kept as
                // the inner exception.
                throw new Exception("Chyba při pokusu dekódovat řetězec Base64. String není platý Base64", ex);
            }

            //dekomprimuj a na závěr převeď ho na string
            return Encoding.UTF8.GetString(data.UnZip(method));
        }

        /// <summary>
        /// Převede string na bytové pole a zkomprimuje bez Base64
        /// </summary>
        /// <param name="str"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static byte[] Zip(this string str, CompressionMethod method = CompressionMethod.Deflate)
        {
            CompressionSettings settings;
            switch (method)
            {
                case CompressionMethod.Deflate:
                    settings = new DeflateSettings();
                    break;
                case CompressionMethod.Lzma:
                    settings = new LzmaSettings();
                    break;
                default:
                    settings = new StoreSettings();
                    break;
            }

            using (var outputStream = new MemoryStream())
            {
                using (CompressedStream compressedStream = new CompressedStream(outputStream, StreamOperationMode.Write, settings))
                {
                    // The writer must be closed so that all encoded text reaches the compressed
                    // stream before the buffer is read out.
                    using (StreamWriter sw = new StreamWriter(compressedStream, new UTF8Encoding()))
                    {
                        sw.Write(str);
                    }

                    compressedStream.Flush();
                }

                // MemoryStream.ToArray still works after the stream has been closed, so reading
                // the bytes here is fine.
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Dekomprimuj bytové pole a reverznutím inputu je string
        /// </summary>
        /// <param name="data"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public static string UnZipToString(this byte[] data, CompressionMethod method = CompressionMethod.Deflate)
        {
            // The method must match the one used when compressing. Any value other than Deflate or
            // Lzma reads the data as stored.
            CompressionSettings settings;
            switch (method)
            {
                case CompressionMethod.Deflate:
                    settings = new DeflateSettings();
                    break;
                case CompressionMethod.Lzma:
                    settings = new LzmaSettings();
                    break;
                default:
                    settings = new StoreSettings();
                    break;
            }

            using (var inputStream = new MemoryStream(data))
            {
                using (CompressedStream decompressedStream = new CompressedStream(inputStream, StreamOperationMode.Read, settings))
                {
                    using (StreamReader sr = new StreamReader(decompressedStream, new UTF8Encoding()))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Html sanitize zbaví html tagů, které nejsou na bíléln listině
        /// </summary>
        /// <param name="html"></param>
        /// <param name="allowedTags"></param>
        /// <param name="allowedSchemes"></param>
        /// <param name="allowedAttributes"></param>
        /// <param name="uriAttributes"></param>
        /// <param name="allowedCssProperties"></param>
        /// <returns></returns>
        public static string HtmlSanitize(this string html, IEnumerable<string> allowedTags = null, IEnumerable<string> allowedSchemes = null, IEnumerable<string> allowedAttributes = null, IEnumerable<string> uriAttributes = null, IEnumerable<string> allowedCssProperties = null)
        {
            // Null lists leave the sanitizer's built-in defaults in place.
            var sanit = new HtmlSanitizer(allowedTags, allowedSchemes, allowedAttributes, uriAttributes, allowedCssProperties);
            // The style tag is always allowed on top of the given list.
            sanit.AllowedTags.Add("style");
            return sanit.Sanitize(html);
        }

        /// <summary>
        /// Encode html. Vrací textovou hodnotu
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string HtmlEncode(this string text)
        {
            if (String.IsNullOrEmpty(text)) return text;
            return System.Web.HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Decode html. Vrací textovou hodnotu
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string HtmlDecode(this string text)
        {
            if (String.IsNullOrEmpty(text)) return text;
            return System.Web.HttpUtility.HtmlDecode(text);
        }

        /// <summary>
        /// Skloň text podle číslovky
        /// </summary>
        /// <param name="cislo">Číslo jako řetězec</param>
        /// <param name="tvar1">slovo jeden, jedna, jedno</param>
        /// <param name="tvar2">slovo dva tři čtyři</param>
        /// <param name="tvar3">slovo pět šest sedm...</param>
        /// <returns></returns>        
        public static string SkloneniPodleCisla(this string cislo, string tvar1, string tvar2, string tvar3)
        {
            var text = F_String.SkloneniPodleCisla(cislo, tvar1, tvar2, tvar3);

            // If the chosen form has no "{cislo}" placeholder, the number is put in front. "5"
            // with "kus", "kusy", "kusů" gives something like "5 kusů".
            if (!text.Contains("{cislo}"))
            {
                text = "{cislo} " + text;
            }

            return text.Replace("{cislo}", cislo);
        }
        #region Novy kod

        public static List<T> SplitToList<T>(this string value, params char[] separator)
        {
            T pom;
            var ret = new List<T>();

            value.Split(separator).ToList().ForEach(x =>
            {
                if (x.TryParse(out pom))
                {

                    ret.Add(pom);
                }
                else
                {
                    // An item that fails the generic parse is retried only when T is decimal,
                    // using the helper's own decimal reading. Any other unparsable item is
                    // dropped.
                    if (typeof(T) == typeof(decimal))
                    {
                        var dec = F_String.StrDecNum(x);
                        if (dec != null)
                            ret.Add((T)(object)dec.Value);
                    }
                }
            });

            return ret;
        }

        public static List<T> SplitToListEnum<T>(this string value, params char[] separator) where T : struct, IConvertible
        {
            T pom;
            var ret = new List<T>();
            value.Split(separator).ToList().ForEach(x =>
            {
                // Matching ignores case. Enum.TryParse also accepts numeric strings, including
                // numbers that name no defined member.
                if (Enum.TryParse(x, true, out pom))
                {

                    ret.Add(pom);
                }

            });

            return ret;
        }

        /// <summary>
        /// Split pro dvourozdmerna pole 31:#31:#3:#
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="value"></param>
        /// <param name="separator1"></param>
        /// <param name="separator2"></param>
        /// <returns></returns>
        public static List<Tuple<T1, T2>> SplitTwoDimensional<T1, T2>(this string value, char[] separator1, char[] separator2)
        {
            var res = new List<Tuple<T1, T2>>();
            foreach (var splitted in value.Split(separator1))
            {
                var split = splitted.Split(separator2);
                T1 val1;
                T2 val2;
                if (split.Length >= 2)
                {
                    // Only the first two parts are used. "1:2:9" gives (1,2), and an item with
                    // fewer than two parts, or one that fails to parse, is skipped without an
                    // error.
                    if (split[0].TryParse(out val1) && split[1].TryParse(out val2))
                        res.Add(Tuple.Create(val1, val2));
                }
            }

            return res;
        }

        /// <summary>
        /// Odstrani diakritiku ze stringu
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string RemoveDiacritics(this string s)
        {
            // FormD splits letters from their accents, and dropping the combining marks turns "č"
            // into "c". Other characters stay in their decomposed form.
            return new string(s.Normalize(NormalizationForm.FormD).Where(ch => char.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
        }

        /// <summary>
        /// Kontroluje base64 string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsBase64(this string s)
        {
            if (String.IsNullOrEmpty(s))
                return false;
            s = s.Trim();
            // The length must be a multiple of 4, with only the Base64 alphabet and trailing '='
            // padding. An empty string is not Base64.
            return ((s.Length % 4 == 0) && Regex.IsMatch(s, "^[a-zA-Z0-9\\+/]*={0,3}$", RegexOptions.None));
        }

        public static bool TryParseBase64(this string s, out byte[] data)
        {
            data = null;
            if (IsBase64(s))
            {
                data = Convert.FromBase64String(s);
                return true;
            }
            return false;
        }

        public static bool TryParseColor(this string val, out Color color)
        {
            // A CSS variable reference is resolved first, so the parsers below see the resolved
            // value instead of the variable text.
            var varColor = F_Drawing.GetCssVar(val);
            if (!string.IsNullOrEmpty(varColor))
            {
                val = varColor;
            }
            
            try
            {
                color = System.Drawing.ColorTranslator.FromHtml(val);
                return true;
            }
            catch
            {
            }

            var regex = new Regex(@"\d{1,3}");
            var m = regex.Matches(val);

            // Only exactly four numbers are accepted here. "rgba(10,20,30,255)" gives A=255, R=10,
            // G=20, B=30. A fractional alpha such as 0.5 yields five matches and falls through to
            // the name lookup.
            if (m.Count == 4)
            {
                if (val.ToLower().Contains("rgba"))
                {
                    int r, g, b, a;
                    if( m[0].Value.TryParse(out r) && 
                        m[1].Value.TryParse(out g) && 
                        m[2].Value.TryParse(out b) && 
                        m[3].Value.TryParse(out a))
                    {
                        color = Color.FromArgb(a, r, g, b);
                        return true;
                    }
                }
            }

            color = new Color();
            try
            {
                // Named colours are matched in lower case, and the British spelling is mapped so
                // that "grey" finds the "gray" colour.
                val = val.ToLower().Replace("grey", "gray");

                var c = Color.FromName(val);
                // A result equal to an empty Color counts as success only when the requested name
                // was "black".
                if (c.Equals(color))
                {
                    return val == "black";
                }
                color = c;
                return true;
            }
            catch
            { }
            return false;
        }

        public static Dictionary<string, string> ParseToDictionaryFromSquareBrackets(this string value)
        {
            var res = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(value))
                return res;

            value = value.Trim();

            // Input such as "[a=1][b=2]" gives {a:"1", b:"2"}. Any bracket left inside an item is
            // removed, not only the outer pair.
            foreach (string item in value.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string val = item.Replace("[", "");
                val = val.Replace("]", "");

                if (val.IndexOf('=') < 0)
                    throw new Exception("Nenalezen prvek '='. Nelze rozdělit řetězec na vlastnost a hodnotu");

                string[] key_param = new string[2];
                // The split happens at the first '=', so "[url=x=y]" gives key "url" and value
                // "x=y". A repeated key makes Dictionary.Add throw.
                int longtextIndex = val.IndexOf("=");
                if (longtextIndex > -1)
                {
                    key_param[0] = val.Substring(0, longtextIndex);
                    key_param[1] = val.Substring(longtextIndex + 1);
                    res.Add(key_param[0], key_param[1]);
                }           
            }

            return res;
        }

        /// <summary>
        /// Nahradí neplatné znaky a mezery v názvu souboru podtržítkem
        /// </summary>
        /// <param name="fileName"></param>      
        public static string SanitizeFileName(this string fileName)
        {
            foreach (var character in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(character, '_');
            }
            // Spaces are replaced as well, even though they are valid in file names.
            fileName = fileName.Replace(' ', '_');
            return fileName;
        }

        public static string Preloz(this string text, params object[] args)
        {
            // Text that already contains both markers is passed on as is. Otherwise it is wrapped
            // in "[%" and "%]" to be looked up as a resource key.
            if (text.Contains("[%") && text.Contains("%]"))
            {
                return ReadGlobalResource.ZmenaTextu(text, args);
            }
            return ReadGlobalResource.ZmenaTextu("[%" + text + "%]", args);
        }

        public static string ReplaceAll(this string text, string old_value, string new_value)
        {
            // Replacement repeats until no occurrence is left. Replacing "aa" with "a" in "aaaa"
            // gives "a", not "aa".
            while (text.Contains(old_value))
            {
                text = text.Replace(old_value, new_value);
            }

            return text;
        }


        /// <summary>
        /// Minifikuje SQL dotaz odstranìním pøebyteèných koncù øádkù a mezer.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string MinifySql(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            // Every run of whitespace becomes one space, including runs inside quoted literals and
            // line breaks that end "--" comments.
            return Regex.Replace(input, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Vrací znakovou sadu dle kódu nebo ASCII pokud kód neodpovídá <br/>
        ///                              <br/>
        /// Tabulka kódù                 <br/>
        /// 1 - ASCII (7 bit)            <br/>
        /// 2 - Windows 1250             <br/>
        /// 3 - DOS                      <br/>
        /// 4 - ISO                      <br/>
        /// 5 - Kamenický                <br/>
        /// 6 - IBM                      <br/>
        /// </summary>
        private static string GetCharset(int code)
        {
            if (code == 1) return AscCS;
            if (code == 2) return WinCS;
            if (code == 3) return DosCS;
            if (code == 4) return IsoCS;
            if (code == 5) return KamCS;
            if (code == 6) return IBMCS;
            // Any code outside 1 to 6 falls back to the 7-bit ASCII table, so a wrong code still
            // returns a table instead of failing.
            return AscCS;
        }

        /// <summary>
        /// Funkce pro pøevod znaku na jiný.
        /// Vrací zadaný text pøevedený dle 2 kódù znakové sady zadané jako argument.
        /// 
        /// Tabulka kódù
        /// 1 - ASCII (7 bit)
        /// 2 - Windows 1250
        /// 3 - DOS
        /// 4 - ISO
        /// 5 - Kamenický
        /// 6 - IBM
        /// 
        /// Pøíklad: PrevodCestiny("Nevhodná cestina ", 4, 1) pøevede znaky kódování 4 na 1 
        /// </summary>
        public static string PrevodCestiny(this string input, int fromCharsetCode, int toCharsetCode)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var sA = GetCharset(fromCharsetCode);
            var sB = GetCharset(toCharsetCode);

            // The two tables are matched by position, so the character at index i of the source
            // set becomes the character at index i of the target set; a length mismatch would pair
            // the wrong characters, and the check stops that before any mapping is built.
            if (sA.Length != sB.Length)
                throw new ArgumentException("Zdrojová a cílová znaková sada musí mít stejnou délku.");

            var mapping = new Dictionary<char, char>();
            for (var i = 0; i < sA.Length; i++)
            {
                // When a character appears more than once in the source set, only its first
                // position counts, so later duplicates never override an earlier mapping.
                if (!mapping.ContainsKey(sA[i]))
                {
                    mapping[sA[i]] = sB[i];
                }
            }

            var stringBuilder = new StringBuilder(input.Length);

            foreach (var ch in input)
            {
                if (mapping.TryGetValue(ch, out var mapped))
                {
                    stringBuilder.Append(mapped);
                }
                else
                {
                    // Characters missing from the source set pass through unchanged, so text
                    // already in the target encoding, or outside both tables, survives the
                    // conversion.
                    stringBuilder.Append(ch);
                }
            }

            return stringBuilder.ToString();
        }

        #endregion
        /// <summary>
        /// Porovnání stringů - nulové a prázdné pokud mají být rovny budou
        /// </summary>
        /// <param name="str"></param>
        /// <param name="other"></param>
        /// <param name="useTrim"></param>
        /// <param name="stringComparison"></param>
        public static bool NullOrEmptyEquals(this string str, string other, bool useTrim = false, StringComparison stringComparison = StringComparison.Ordinal)
        {
            if (useTrim)
            {
                str = str?.Trim();
                other = other?.Trim();
            }

            var emptyStr = string.IsNullOrEmpty(str);
            var emptyOther = string.IsNullOrEmpty(other);
            // Null and empty are treated as equal. With useTrim set, whitespace-only text also
            // equals null.
            if (emptyStr && emptyOther)
            { return true; }

            if (emptyStr || emptyOther)
            { return false; }

            return string.Equals(str, other, stringComparison);
        }

        /// <summary>
        /// Vrací text NULL pokud null jinak text
        /// </summary>
        /// <param name="str"></param>
        public static string ValueOrNullText(this string str)
        {
            if (str == null)
            {
                return "NULL";
            }

            return str;
        }

        /// <summary>
        /// Pokud není prázdné převede na bool
        /// </summary>
        /// <param name="str"></param>
        public static bool? ToBool(this string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }

            // bool.TryParse accepts only "true" or "false", in any case and with surrounding
            // whitespace. Anything else gives null, not false.
            if (bool.TryParse(str, out var res))
            {
                return res;
            }

            return null;
        }

        /// <summary>
        /// Prázdnou hodnotu převede na NULL
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimEmptySetToNull(this string str)
        {
            if (str == null)
            {
                return null;
            }

            str = str.Trim();
            if(str == string.Empty)
            {
                return null;
            }

            return str;
        }

        /// <summary>
        /// Pokud hodnota patří mezi výčty nechá originální pokud ne nastaví NULL
        /// </summary>
        /// <param name="str"></param>
        /// <param name="enums"></param>
        public static string OnlyEnumerationElseNull(this string str, params string[] enums)
        {
            if(str == null)
            {
                return null;
            }

            if(enums == null)
            {
                return null;
            }

            // The match is exact and case-sensitive.
            if(enums.Contains(str))
            {
                return str;
            }

            return null;
        }

        public static bool ContainsInSeznamSCarkama(this string str, string item) 
        {
            if(str == null)
            {
                return false;
            }

            if(item == null)
            {
                return false;
            }

            // Commas are added at both ends so that only whole items match. In "10,20", the item
            // "1" is not found. Spaces after commas are not trimmed, so in "a, b" the item "b" is
            // not found.
            str = "," + str + ",";
            item = "," + item + ",";

            return str.Contains(item);
        }

        /// <summary>
        /// Datum a čas z textu o 17 znacích (F_DateTime.String17ToDateTime).
        /// </summary>
        public static DateTime String17ToDateTime(this string str)
        {
            return F_DateTime.String17ToDateTime(str);
        }
        /// <summary>Číslo z textu (F_String.StrDecNum); prázdný nebo nečíselný text dává null.</summary>
        public static decimal? StrDecNum(this string str)
        {
            return F_String.StrDecNum(str);
        }

        /// <summary>Celé číslo z textu; prázdný nebo nečíselný text dává null.</summary>
        public static int? ToIntNull(this string str)
        {
            int i;
            return int.TryParse(str?.Trim(), out i) ? i : (int?)null;
        }

        /// <summary>Čas dne z textu hhmmss (Cas_na_min.String6ToDateTime).</summary>
        public static TimeSpan String6ToDateTime(this string str)
        {
            return Cas_na_min.String6ToDateTime(str);
        }

        /// <summary>F_String.TrimNoNull as an extension: trimmed text, "" for null.</summary>
        public static string TrimNoNull(this string s)
        {
            return Funkce.F_String.TrimNoNull(s);
        }

        /// <summary>F_String.PredlozkaVEneboV as an extension: the place with "v" or "ve" before it.</summary>
        public static string PredlozkaVEneboV(this string misto)
        {
            return Funkce.F_String.PredlozkaVEneboV(misto);
        }

        /// <summary>F_String.TrimNoNull as an extension: trimmed text, "" for null and DBNull.</summary>
        public static string TrimNoNull(this object s)
        {
            return Funkce.F_String.TrimNoNull(s);
        }

    }
}
