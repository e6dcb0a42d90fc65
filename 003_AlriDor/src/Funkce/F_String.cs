using Google.Authenticator;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Obecne;
using QRCoder;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Zakladni objekt, k implementaci objektu datovych metod
    /// </summary>
    [DataObject]
    public class F_String
    {
        /// <summary>
        /// Encoding used by the ASCII-based helpers of this class; kept static so every call shares
        /// one instance.
        /// </summary>
        private static readonly Encoding AsciiEncoding = Encoding.ASCII;

        /// <summary>
        /// Number of trailing bytes that carry the uncompressed length in the compressed format;
        /// four is the size of an Int32 from BitConverter.
        /// </summary>
        private static readonly int LengthDataByteCount = 4;

        /// <summary>
        /// Vraci pocet vyskytu pod textu v textu.
        /// </summary>
        /// <param name="retez">Text pro prohledani (string)</param>
        /// <param name="podretez">Hledany podext (string)</param>
        /// <returns>Vraci počet výskytu podřetězce v řetězci (integer)</returns>
        public static int PocetVyskytu(string retez, string podretez)
        {
            // Counts overlapping matches: the search restarts one character after each hit, so
            // "aa" occurs three times in "aaaa".
            int r = 0, p = 0;
            p = retez.IndexOf(podretez, p);
            while (p > -1)
            {
                r++;
                // Moving by one instead of by the substring length is what makes overlapping
                // matches count. An empty podretez matches at every index, so this yields Length +
                // 1.
                p++;
                p = retez.IndexOf(podretez, p);
            }
            return r;
        }

        /// <summary>
        /// Funkce, ktera nacte retezec retez do pole.
        /// Funkci se predava retezec retez, ktery se ma nacist do pole a oddelovac, </br>
        /// oddelujici jednotlive polozky v retezci.
        /// </summary>
        /// <param name="retez">trzetez, ktery se prevadi do pole</param>
        /// <param name="oddel">Oddelovac</param>
        /// <param name="pole">vracena promenna ArrayList</param>
        /// <returns>Pole prvku</returns>
        public static int RetezToPole(string retez, string oddel, out ArrayList pole)
        {
            // Always produces at least one item: an empty input gives one empty string, and a
            // trailing separator gives a trailing empty item.
            pole = new ArrayList();
            int p = 0; // zacatek retezce
            int delka = retez.Length; // delka celeho retezce retez
            string polozka = "";
            int o = retez.IndexOf(oddel, p); // deli p a o prvni vyskyt retezce oddel; o je index
            do
            {
                if (o == -1)
                {
                    o = delka;
                } // neni-li nalezeno ukonci, dej odkaz na konec retezce

                polozka = retez.Substring(p, o - p); // vyriznuti linku
                pole.Add(polozka); // pridani linku do pole

                // Skips only one character past the match, so this assumes a one-character
                // separator. With a longer one, the remaining separator characters end up at the
                // start of the next item.
                p = o + 1; // posunuti vyhledavani na za nalezeny string oddel
                // When the last separator was the final character, p equals delka, so one more
                // empty item is still added before the loop ends; "a;" gives "a" and "".
                if (p > delka)
                {
                    break;
                }

                o = retez.IndexOf(oddel, p); // hledani dalsiho linku
            } while (p > -1);

            return pole.Count; // navrat pole
        }

        /// <summary>
        /// Převod pole prvků na retězec, prvky jsou přidány s oddělovačem
        /// </summary>
        /// <param name="pole">Pole prvků</param>
        /// <param name="oddel">Oddělovač</param>
        /// <returns>Vrací retězec</returns>
        public static string PoleToRetez(ref ArrayList pole, string oddel)
        {
            // Null items are skipped together with their separator. The separator check uses the
            // index, so a null last item leaves a trailing separator after the item before it.
            string r = "";
            string retez = "";
            for (int i = 0; i < pole.Count; i++)
            {
                retez = (string)pole[i];
                if (retez != null)
                {
                    r += retez;
                    if (i < pole.Count - 1)
                    {
                        r += oddel;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Složí podle správného tvaru podle cisla
        /// </summary>
        /// <param name="cislo">cislo, využito pro správný výběr tvaru</param>
        /// <param name="tvar1">Pokud cislo končí na 1</param>
        /// <param name="tvar2">Pokud cislo končí na 2, 3, 4</param>
        /// <param name="tvar3">Pokud cislo končí na 0, 5, 6, 7, 8, 9</param>
        /// <returns>Vrací žádaný tvar slova podle zadání</returns>
        public static string SkloneniPodleCisla(string cislo, string tvar1, string tvar2, string tvar3)
        {
            // The three forms are passed through the resource translation before they are chosen,
            // so callers may pass resource keys or literal text.
            tvar1 = ReadGlobalResource.ZmenaTextu(tvar1);
            tvar2 = ReadGlobalResource.ZmenaTextu(tvar2);
            tvar3 = ReadGlobalResource.ZmenaTextu(tvar3);

            // Only the last two characters of the text are inspected. The input must be non-empty,
            // and for a double the string form must end in a digit; "1.5" ends in 5 and gets
            // tvar3.
            string Poz1 = cislo.Substring((cislo.ToString()).Length - 1, 1);
            string Poz2 = "";
            if (cislo.Length > 1)
            {
                Poz2 = cislo.Substring(cislo.Length - 2, 1);
            }
            switch (Poz1)
            {
                case "1":
                    {
                        // Numbers ending in 11 to 14 take the plural form: 1 and 21 use tvar1, 11
                        // and 111 use tvar3, 3 uses tvar2, 13 uses tvar3.
                        if (Poz2 == "1")
                        {
                            return tvar3;
                        }
                        else
                        {
                            return tvar1;
                        }
                    }
                case "2":
                case "3":
                case "4":
                    {
                        if (Poz2 == "1")
                        {
                            return tvar3;
                        }
                        else
                        {
                            return tvar2;
                        }
                    }

                default:
                    {
                        return tvar3;
                    }
            }
        }

        /// <summary>
        /// Složí podle správného tvaru podle cisla
        /// </summary>
        /// <param name="cislo">cislo, využito pro správný výběr tvaru</param>
        /// <param name="tvar1">Pokud cislo končí na 1</param>
        /// <param name="tvar2">Pokud cislo končí na 2, 3, 4</param>
        /// <param name="tvar3">Pokud cislo končí na 0, 5, 6, 7, 8, 9</param>
        /// <returns>Vrací žádaný tvar slova podle zadání</returns>
        public static string SkloneniPodleCisla(double cislo, string tvar1, string tvar2, string tvar3)
        {
            // Formatting uses the current culture, so fractional values end with whatever digit
            // that culture prints last.
            return SkloneniPodleCisla(cislo.ToString(), tvar1, tvar2, tvar3);
        }

        /// <summary>
        /// Složí podle správného tvaru podle cisla
        /// </summary>
        /// <param name="cislo">cislo, využito pro správný výběr tvaru</param>
        /// <param name="tvar1">Pokud cislo končí na 1</param>
        /// <param name="tvar2">Pokud cislo končí na 2, 3, 4</param>
        /// <param name="tvar3">Pokud cislo končí na 0, 5, 6, 7, 8, 9</param>
        /// <returns>Vrací žádaný tvar slova podle zadání</returns>
        public static string SkloneniPodleCisla(long cislo, string tvar1, string tvar2, string tvar3)
        {
            return SkloneniPodleCisla(cislo.ToString(), tvar1, tvar2, tvar3);
        }

        /// <summary>
        /// Určuje zda před místem použít předložku "ve", nebo "v"
        /// Metoda v zásadě velice zjednodušuje výčet VE MĚSTĚ, V KOUTKU...
        /// </summary>
        /// <param name="misto">Místo</param>
        /// <returns>Vrací předložku + místo</returns>
        public static string PredlozkaVEneboV(string misto)
        {
            // "ve" is chosen when the place starts with v or f, or when the first letter is a
            // consonant that is not followed by a vowel, l or r; for example "ve Vídni" but "v
            // Brně".
            bool veFlag = false;

            // pokud pouziju zde primo "áo" - nefunguje - podivne...
            // vsechny znaky bez diakritiky
            List<char> polsamo = new List<char>
            {
                'a',
                'e',
                'i',
                'o',
                'u',
                'y',
                'l',
                'r'
            };
            List<char> samo = new List<char> { 'a', 'e', 'i', 'o', 'u', 'y' };

            // Matching is done on a lower-case, diacritic-free copy, while the result keeps the
            // original text of misto.
            string plac = misto.ToLower().RemoveDiacritics();

            if (plac.Length > 0)
            {
                // Because of operator precedence, the last test applies to every word that is not
                // caught by v or f. A one-letter word that does not start with v or f reads
                // plac[1] out of range.
                veFlag = ((plac[0] == 'v') || (plac[0] == 'f') || (!samo.Contains(plac[0]) && (plac.Length > 1)) && (!polsamo.Contains(plac[1])));
            }

            if (!veFlag)
            {
                // A non-breaking space keeps the preposition on the same line as the place name.
                return "v\u00A0" + misto;
            }
            return "ve\u00A0" + misto;
        }

        /// <summary>
        /// Provede <see cref="string.Trim"/> volání s kontrolou NULL
        /// </summary>
        /// <param name="s">Reťazec</param>
        /// <returns>Vrátí ořezaný text, případně prázdný string pokud vstup byl <c>null</c></returns>
        public static string TrimNoNull(string s)
        {
            if (s == null)
            {
                return "";
            }
            return s.Trim();
        }

        /// <summary>
        /// Provede <see cref="string.Trim"/> volání s kontrolou NULL
        /// </summary>
        /// <param name="s">Reťazec</param>
        /// <returns>Vrátí ořezaný text, případně prázdný string pokud vstup byl <c>null</c> nebo <see cref="System.DBNull.Value"/></returns>
        public static string TrimNoNull(object s)
        {
            // Database nulls are treated like null, so values from data readers can be passed
            // straight in.
            if (s == null || s == System.DBNull.Value)
            {
                return "";
            }

            return s.ToString().Trim();
        }

        /// <summary>
        /// Formátuje retezec pro zobrazeni v html prohlizeci, hlavne odradkovani.
        /// </summary>
        /// <param name="text">retezec, ktery se ma upravit do podoby vhodne do HTML</param>
        /// <returns>HTML prvek - retezec</returns>
        public static string FormatHtml(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                // "\r\n" is replaced first so that a Windows line break becomes one <br> instead
                // of two. The text is not HTML-encoded.
                text = text.Replace("\r\n", "<br>");
                text = text.Replace("\n", "<br>");
            }
            return text;
        }

        /// <summary>
        /// Slouči znak dle zadání do retezce dle požadované délky.
        /// </summary>
        /// <param name="znak">Znak pro výplň</param>
        /// <param name="x">Pocet opakování požadovaného znaku</param>
        /// <returns>String</returns>
        public static string Fill(string znak, long x)
        {
            string vysledek = "";
            // An int counter is compared with a long, so x is effectively limited to int range.
            // Zero or a negative value gives an empty string.
            for (int i = 0; i < x; i++)
            {
                vysledek = vysledek + znak;
            }
            return vysledek;
        }
        /// <summary>
        /// Funkcia vráti zadaný počet znakov od začiatku reťazca.
        /// </summary>
        /// <param name="input">Vstupný reťazec.</param>
        /// <param name="length">Určuje, koľko znakov sa bude zo vstupného reťazca vracať.</param>
        /// <returns></returns>
        public static string Left(string input, int length)
        {
            if (input == null)
            {
                return null;
            }

            var textLength = input.Length;
            // A length longer than the input returns the whole string. A negative length throws.
            return input.Substring(0, length > textLength ? textLength : length);
        }
        /// <summary>
        /// Funkcia vráti zadaný počet znakov od konca reťazca.
        /// </summary>
        /// <param name="input">Vstupný reťazec.</param>
        /// <param name="length">Určuje, koľko znakov sa bude zo vstupného reťazca vracať.</param>
        /// <returns></returns>
        public static string Right(string input, int length)
        {
            if (input == null)
            {
                return null;
            }

            var textLength = input.Length;
            // Returns the whole string when length exceeds it, otherwise the last length
            // characters; Right("abcde", 2) gives "de".
            return input.Substring(length > textLength ? 0 : textLength - length, length > textLength ? textLength : length);
        }        

        /// <summary>
        /// Funkcia pre skomprimovanie reťazca do formátu base64.
        /// </summary>
        /// <param name="inputString">Vstupný reťazec, ktorý sa má skomprimovať.</param>
        /// <returns>Vráti skomprimovaný reťazec v base64.</returns>
        [Obsolete("Metoda je zastaralá použijte AlriDor.Extensions.StringExtensions.ZipToBase64()")]
        public static string CompressStringToBase64(string inputString)
        {
            if (inputString == null)
            {
                return null;
            }

            byte[] data = null;
            byte[] inputArray = Encoding.UTF8.GetBytes(inputString);

            using (MemoryStream stream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Compress))
                {
                    gzipStream.Write(inputArray, 0, inputArray.Length);
                }

                data = stream.ToArray();
            }

            // The format is the gzip bytes followed by the UTF-8 byte length as a 4-byte Int32 in
            // machine byte order, all encoded in Base64. A 10-byte text ends with the bytes 0A 00
            // 00 00 on little-endian machines.
            return Convert.ToBase64String(AddDataCount(data, inputArray.Length));
        }
        /// <summary>
        /// Funkcia pre dekomprimovanie reťazca formátu base64.
        /// </summary>
        /// <param name="inputString">Reťazec, ktorý je skomprimovaný v base64.</param>
        /// <returns>Vráti dekomprimovaný reťazec.</returns>
        [Obsolete("Metoda je zastaralá použijte AlriDor.Extensions.StringExtensions.UnZipFromBase64()")]
        public static string DecompressStringFromBase64(string inputString)
        {
            string decompressedString = string.Empty;

            if (!string.IsNullOrEmpty(inputString))
            {
                byte[] inputArray = Convert.FromBase64String(inputString);
                // The output buffer size comes from the trailing length written by
                // CompressStringToBase64, so the input must be in that format.
                byte[] buffer = new byte[BitConverter.ToInt32(inputArray, inputArray.Length - LengthDataByteCount)];

                using (MemoryStream stream = new MemoryStream(RemoveDataCount(inputArray)))
                {
                    using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        // A single Read call is made; the result relies on it filling the whole
                        // buffer.
                        gzipStream.Read(buffer, 0, buffer.Length);
                    }

                    decompressedString = Encoding.UTF8.GetString(buffer);
                }
            }

            return decompressedString;
        }

        private static byte[] AddDataCount(byte[] inputArray, int length)
        {
            byte[] lengthBytes = BitConverter.GetBytes(length);

            // Array.Resize gives a new array, and the length is written into the last four slots.
            Array.Resize(ref inputArray, inputArray.Length + LengthDataByteCount);
            Array.Copy(lengthBytes, 0, inputArray, inputArray.Length - LengthDataByteCount, LengthDataByteCount);

            return inputArray;
        }

        private static byte[] RemoveDataCount(byte[] inputArray)
        {
            // Drops the trailing length so that only the gzip stream reaches the decompressor.
            Array.Resize(ref inputArray, inputArray.Length - LengthDataByteCount);

            return inputArray;
        }

        public static decimal? StrDecNum(string vstup)
        {
            if (string.IsNullOrEmpty(vstup)) return null;
            vstup = vstup.Trim();
            if (vstup.Equals(string.Empty)) return null;

            // When both a comma and a dot appear after the first character, commas are taken as
            // thousands separators: "1,234.5" becomes 1234.5. Otherwise a comma is read as the
            // decimal point: "1,5" becomes 1.5.
            if (vstup.IndexOf(',') > 0)
            {
                if (vstup.IndexOf('.') > 0)
                {
                    vstup = vstup.Replace(",", string.Empty);
                }
            }

            // Ordinary and non-breaking spaces are removed as digit-group separators, and a
            // leading "+" is dropped before the invariant-culture parse.
            vstup = vstup
            .Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator)
            .Replace(' '.ToString(), string.Empty)
            .Replace(char.ConvertFromUtf32(160), string.Empty)  // nezalomitelna mezera
            .Replace("+", string.Empty);

            // Text that still does not parse throws a FormatException instead of returning null.
            return decimal.Parse(vstup, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Metoda slouží pro určení <see cref="Encoding">kódování textu</see>.
        /// Metoda podle vlastního odhadu pouzitim heuristickÃ© metody (Heuristika) odhadne a vybere zdali pouzit
        /// dvoubytovÃ© kodovani na vstupnim textu (data), nebo normÃ¡lnÃ­ kodovÃ¡nÃ­ (pouze jednobytovÃ©
        /// kodovÃ¡nÃ­) ma společne s detekovaným BOM znacenim v textu (hlavicka).
        /// </summary>
        /// <param name="data">Vstupní pole byte (buňky s informacemi)</param>
        /// <returns>Kódování textu <see cref="Encoding"/>.</returns>
        public static Encoding GetEncoding(byte[] data, int vychozi_codepage = 1250)
        {
            // vychozi_codepage is returned whenever neither a BOM nor the byte statistics point to
            // another encoding.
            Encoding encoding = Encoding.GetEncoding(vychozi_codepage);
            // default - windows-1250

            if (data == null || data.Length == 0)
            {
                return encoding;
            }

            int datalength = data.GetLength(0);
            byte a = 0, b = 0, c = 0;

            if (datalength >= 3)
            {
                a = data[0]; b = data[1]; c = data[2];

                // BOM checks: FF FE gives UTF-16 LE (1200), FE FF gives UTF-16 BE (1201), EF BB BF
                // gives UTF-8 (65001). They run only when there are at least three bytes.
                if (a == 255 && b == 254)
                {
                    return Encoding.GetEncoding(1200);
                }
                else if (a == 254 && b == 255)
                {
                    return Encoding.GetEncoding(1201);
                }
                else if (a == 239 && b == 187 && c == 191)
                {
                    return Encoding.GetEncoding(65001);
                }
            }

            //jen pokud jsou data zajimava, provedeme statisticky rozbor kodovani
            int cetnostSudaNula = 0;
            int cetnostLicheNula = 0;
            int cetnostUtf8 = 0;

            if (datalength == 1)
            {
                //pokud je jen jeden znak zajimavy jen windows-1250 nebo ascii
                return encoding;
            }

            // Only the first 255 bytes are sampled. Bytes 0x00 and 0x01 are counted by position
            // parity as UTF-16 high bytes. Lead bytes C3 to C5 hint at UTF-8 for Latin-extended
            // letters.
            for (int i = 0; i < datalength && i < 255; i++)
            {
                a = data[i];

                if (a == 0x00 || a == 0x01)
                {
                    if ((i % 2) == 0)
                        cetnostSudaNula++;
                    else
                        cetnostLicheNula++;
                }
                else if (a == 0xc3 || a == 0xc4 || a == 0xc5)
                {
                    cetnostUtf8++;
                }

                //pokud uz mame dostatek informaci pokracujeme ve vyhodnoceni
                if (cetnostLicheNula > 10 || cetnostSudaNula > 10 || cetnostUtf8 > 10) break;
            }

            // A single 0 or 1 byte at an odd offset is enough to pick UTF-16 LE, so binary or
            // ASCII data with stray control bytes is also classed as UTF-16.
            if (cetnostLicheNula > 0)
            {
                //dle frekvenci lze odhadnout, ze se jedna o Little endian UTF16
                return Encoding.GetEncoding(1200);
            }
            else if (cetnostSudaNula > 0)
            {
                //dle frekvenci lze odhadnout, ze se jedna o Big endian UTF16
                return Encoding.GetEncoding(1201);
            }
            else if (cetnostUtf8 > 1)
            {
                //lze odhadnou, ze se jedna o UTF8
                return Encoding.GetEncoding(65001);
            }

            //pokud jsme nenalezli BOM, provedeme odhad podle textu (obsahuje-li XML encoding, pouzijeme ho)
            string s = Encoding.GetEncoding(1250).GetString(data);
            // Decoded as windows-1250 only so that an XML or HTML encoding declaration can be
            // looked for; this does not use vychozi_codepage.
            string trimmed = s.Trim();

            if (trimmed.Length > 0 && trimmed[0] == '<')
            {
                if (s.Contains(" encoding=\"utf-8\"") || s.Contains(" encoding=\"UTF-8\"") ||
                    s.Contains(" charset=utf-8") || s.Contains(" charset=UTF-8"))
                {
                    return Encoding.GetEncoding(65001);
                }
            }

            // In 1250 the bytes C3, C4 and C5 decode to other characters than U+00C3 to U+00C5, so
            // these checks do not always match those bytes.
            if (s.Contains(Convert.ToChar(0xC3).ToString()) || s.Contains(Convert.ToChar(0xc4).ToString()) ||
                s.Contains(Convert.ToChar(0xc5).ToString()))
            {
                // tento predpoklad je duvodny, ale ne jednoznacny - POZOR
                return Encoding.GetEncoding(65001);
            }

            return encoding;
        }

        /// <summary>
        /// Funkce vraci pole vsech dostupnych <see cref="Encoding"/> kodovani
        /// </summary>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static EncodingInfo[] AllEncodings()
        {
            return Encoding.GetEncodings();
        }

        public static bool TryParseValidator(ref string value, string typeName, string toStringFormat)
        {
            // typeName must be resolvable by Type.GetType, so it needs an assembly-qualified name
            // for types outside mscorlib and this assembly.
            Type dataType = Type.GetType(typeName);

            bool canNotConvert;

            object outvalue;
            canNotConvert = value.TryParse(out outvalue, dataType, false);
            //easy conversion

            if (outvalue != null && canNotConvert)
            {
                if (dataType == typeof(string) || String.IsNullOrEmpty(toStringFormat))
                {
                    value = outvalue.ToString();
                }
                else
                {
                    // For a Nullable<T> the format is applied through T.ToString(string). For a
                    // reference type, GetUnderlyingType returns null.
                    Type underlyingType = !dataType.IsValueType || Nullable.GetUnderlyingType(dataType) != null ? Nullable.GetUnderlyingType(dataType) : dataType;

                    Type[] argTypes = new Type[] { typeof(string) };

                    object[] argValues = new object[] { toStringFormat };

                    MethodInfo helloMethod = underlyingType.GetMethod("ToString", argTypes);

                    if (helloMethod != null)
                    {
                        value = (string)helloMethod.Invoke(outvalue, argValues);
                    }
                    else
                    {
                        value = outvalue.ToString();
                    }
                }

                return true;
            }

            // On failure value is set to null, and the result of the parse attempt is returned.
            value = null;

            return canNotConvert;
        }

        /// <summary>
        /// Funkcia pre prevod znakov českej abecedy v UnicodeFontFamily na požadovanú abecedu char(x).
        /// </summary>
        /// <param name="input">Vsupný reťazec.</param>
        /// <param name="fromCharsetCode">Krycia stránka, z ktorej prevádza.</param>
        /// <param name="toCharsetCode">Krycia stránka, do ktorej prevádza.</param>
        /// <returns>Vráti textový reťazec s českými/slovenskými znakmi podla char(x).</returns>
        public static string PrevodCestiny(string input, int fromCharsetCode, int toCharsetCode)
        {
            // Null and empty input are returned unchanged, without conversion.
            if (input.IsNullOrEmpty())
            {
                return input;
            }

            return input.PrevodCestiny(fromCharsetCode, toCharsetCode);
        }
    }
}
