using System;
using System.Web;
using System.IO;
using System.Threading;

using AlriDor.Funkce;
using System.Text.RegularExpressions;
using System.Web.Security;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Looks up translated text, first in an optional language pack and then in the Main resource.
    /// </summary>
    public class ReadGlobalResource
    {
        private const string _baseClassKey = "Main";

        /// <summary>
        /// teoreticky by metoda mela 1. znak nahradit cislem, ale to nelze - asp je case insensitive
        /// </summary>
        private static string Encode(string text)
        {
            // Builds a resource key: an uppercase letter gets "_" in front, lowercase letters and
            // digits stay as they are, and other characters become _code_. For example, "Ab c"
            // gives "_Ab_32_c".
            string s = string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                string pismeno = text.Substring(i, 1);
                int Ascii = Convert.ToInt32(Convert.ToChar(pismeno));
                int np;
                if ((pismeno.ToLower() != pismeno.ToUpper()) || Int32.TryParse(pismeno, out np))
                {
                    if ((pismeno == pismeno.ToUpper()) && (!Int32.TryParse(pismeno, out np)))
                    {
                        s += "_" + pismeno;
                    }
                    else
                    {
                        s += pismeno;
                    }
                }
                else
                {
                    s += "_" + Ascii.ToString() + "_";
                }
                //1. znak musi byt znak nebo '|'
                //bylo by fajn, kdybysme mohli nahradit 1. znak napr. '#', ale to bohuzel jde ude clask. key, proto nastavim prefix 'ent_'
                if ((Int32.TryParse(s.Substring(0, 1), out np)) || (s.ToUpper() == "DO"))
                {
                    if (text.Length == 2)
                    {
                        s = "ent_" + s;
                    }
                }
            } 
            return s;
        }

        /// <summary>
        /// nacte zaznam o zadanem prekladu textu ze souboru Web.Main.cs-CZ.xml obsahujicich v db ulozene preklady
        /// </summary>
        public static string ReadString(string key)
        {
            //navrat casti retezce na zacatku a konci retezce
            string vstup = "";
            string vystup = "";
            int a = key.IndexOf("[%");
            int b = key.IndexOf("%]");
            if (a > -1 && b > -1)
            {
                if (a > 0)
                {
                    vstup = key.Substring(0, a - 1);
                }
                if (b + 3 < key.Length)
                {
                    vystup = key.Substring(b + 2);
                }
                key = key.Substring(a + 2, b - a - 2);
            }


            // Both the encoded key and the raw key are tried, in that order, in each resource.
            string k = Encode(key);
            // Outside an HTTP request there are no resources, so an empty string is returned.
            if (HttpContext.Current == null)
                return "";
            //nacitani specialniho jazykoveho balicku
            string s = AppConfiguration.GetAppSetting<string>("LanguagePack", string.Empty);
            object o;
            if (!String.IsNullOrEmpty(s))
            {
                // Spaces in the LanguagePack setting become underscores to match the resource
                // class name.
                s = s.Replace(" ", "_");
                // The pack is used only when a .resx file exists for the current UI culture.
                // Otherwise the lookup falls through to Main.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "App_GlobalResources\\" + s + "." + Thread.CurrentThread.CurrentUICulture + ".resx"))
                {
                    object o1 = null;
                    try
                    {
                        o1 = HttpContext.GetGlobalResourceObject(s, k);
                    }
                    catch { }
                    if (o1 != null)
                    {
                        return vstup + (string)o1 + vystup;
                    }
                    try
                    {
                        o1 = HttpContext.GetGlobalResourceObject(s, key);
                    }
                    catch { }
                    if (o1 != null)
                    {
                        return vstup + (string)o1 + vystup;
                    }


                }
            }
            o = null;
            try
            {
                o = HttpContext.GetGlobalResourceObject(_baseClassKey, k);
            }
            catch (System.Resources.MissingManifestResourceException ex)
            {
                // A missing Main resource is an error. A missing key only returns null and leads
                // to the next attempt.
                throw new Exception("Při načítání hodnoty pro klíč: " + k + " z resource souboru Main nastala chyba. V resx souboru není pravděpodobně chybí záznam.", ex);
            }
            if (o != null)
            {
                return vstup + (string)o + vystup;
            }
            try
            {
                o = HttpContext.GetGlobalResourceObject(_baseClassKey, key);
            }
            catch (System.Resources.MissingManifestResourceException ex)
            {
                throw new Exception("Při načítání hodnoty pro klíč: " + key + " z resource souboru Main nastala chyba. V resx souboru není pravděpodobně chybí záznam.", ex);
            }
            if (o != null)
            {
                return vstup + (string)o + vystup;
            }
            // An empty string means no translation was found. ZmenaTextu relies on this to keep
            // the original text.
            return "";
        }
        /// <summary>
        /// Načte text z resource a nahradí v něm %1, %2, ... zadanými hodnotami
        /// </summary>
        [Obsolete("MD 4.10.2016 Použij raději metodu ZmenaTextu")]
        public static string ReadString(string key, params string[] args)
        {
            string Value = ReadString(key);
            for (int i = 0; i < args.Length; i++)
            {
                int icislo = i + 1;
                // The replacement runs in order from %1 upward, so with ten or more args %1 also
                // matches the start of %10.
                Value = Value.Replace("%" + icislo.ToString(), args[i]);
            }
            return Value;
        }


        /// <summary>
        /// Změna hodnoty, metoda najde v textu všechny texty v hranatých závorkách a nahradí je hodnotou z resource
        /// </summary>
        public static string ZmenaTextu(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            // The lazy match treats each [%...%] marker on its own, even when several share one
            // line.
            MatchCollection regexEx = Regex.Matches(text, @"\[%(.*?)%\]");
            foreach (Match regMatch in regexEx)
            {
                string textQ = regMatch.Groups[1].Value;

                //pokud je v textu znak &, je do souboru resx html-enkudovány - je nutné jej dekudovat, aby jej metoda ReadString() nalezla
                if (textQ.IndexOf('&') >= 0)
                    textQ = HttpUtility.HtmlDecode(textQ);

                string value = ReadString(textQ);
                // An untranslated marker is replaced by its inner text, without the brackets.
                if (string.IsNullOrEmpty(value))
                    value = textQ;

                // Everything from the first "||" onward is cut off the translation.
                var index = value.IndexOf("||");//kvůli odebrání '|' a navazujícího textu
                if (index > -1)
                    value = value.Substring(0, index);

                // Replace changes every copy of the same marker, so repeated markers are
                // translated only once.
                text = text.Replace(regMatch.Value, value);
            }

            return text;
        }

        public static string ZmenaTextu(string text, params object[] args)
        {
            // Translation happens before string.Format, so translated text may itself contain {0}
            // placeholders.
            return string.Format(ZmenaTextu(text), args);
        }


        


     
    }
}
