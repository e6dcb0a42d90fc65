using AlriDor;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace AlriDor.Obecne
{
    /// <summary>
    ///     Kód pro vyhledávání na zvolený text.
    /// </summary>
    public static class PSearch
    {
        /// <summary>
        ///     Metoda najde data vhodná pro nabídku našeptávání.
        /// </summary>
        /// <param name="searchText">
        ///     Hledaný text.
        /// </param>
        /// <returns>
        ///     Seznam nalezených záznamů.
        /// </returns>
        public static List<Tuple<string, string, string>> GetDataSearch(string searchText)
        {
            // Each entry holds the page title, the page url and the title of its top menu item,
            // all passed through ZmenaTextu.
            List<Tuple<string, string, string>> data = new List<Tuple<string, string, string>>();

            //Vybere sloupec odpovídající jazyku uživatele
            string vrstva = "cz_lang";
            // Only the four listed cultures pick their own column; any other culture, including
            // "cs-CZ" and "en-GB", searches the Czech column.
            string kultura = CultureInfo.CurrentUICulture.Name;

            switch (kultura)
            {
                case "en-US":
                    vrstva = "en_lang";
                    break;
                case "de-DE":
                    vrstva = "de_lang";
                    break;
                case "sk-SK":
                    vrstva = "sk_lang";
                    break;
                default:
                    vrstva = "cz_lang";
                    break;
            }

            ParametryPrikazu param = new ParametryPrikazu();
            // The dictionary stores upper-cased texts, so the search text is upper-cased too; the
            // surrounding % signs make it a substring match.
            param.Add(new VelmeZo("hledany", DbType.String, "%" + InputChecker.Text(searchText.ToUpper(), "") + "%"));

            // The column name cannot be a parameter, so it is joined into the text; it always
            // comes from the fixed switch above.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                "Select page_lang from prtl_search where " + vrstva + " like @hledany and page_lang is not null", param))
            {
                while (reader.Read())
                {
                    string url = reader.GetString(0);
                    url = url.Trim();

                    //Hledání povoleno
                    XElement menu = TMenu.FindNodeByUrl(url);

                    if (menu != null)
                    {
                        XAttribute p = menu.Attribute("pravo");
                        // A menu node with no "pravo" attribute is open to every user; otherwise
                        // the attribute must parse as an int or int.Parse throws.
                        if ((p != null && PravaAkce.PristupPovolen(int.Parse(p.Value))) || p == null)
                        {
                            menu.Attribute("title").Value.ZmenaTextu();
                            Tuple<string, string, string> temp = new Tuple<string, string, string>(menu.Attribute("title").Value.ZmenaTextu(),
                                menu.Attribute("url").Value, TMenu.getTopElementName(menu.Attribute("url").Value).ZmenaTextu());

                            // One page can match through several dictionary rows; Tuple equality
                            // compares all three items, so repeated hits are kept only once.
                            if (!data.Contains(temp))
                            {
                                data.Add(temp);
                            }
                        }
                    }
                }
            }

            //Řazení pro binární vyhledávání
            data.Sort(ComparePage);

            return data;
        }

        /// <summary>
        ///     Metoda pro seřazení podle abecedy.
        /// </summary>
        /// <param name="str1">
        ///     První záznam.
        /// </param>
        /// <param name="str2">
        ///     Druhý záznam.
        /// </param>
        /// <returns>
        ///     Výsledek porovnání textů obou záznamů.
        /// </returns>
        static int ComparePage(Tuple<string, string, string> str1, Tuple<string, string, string> str2)
        {
            // The ignore-case compare must match the one in GetRedirectPath, because BinarySearch
            // there relies on the same order.
            return string.Compare(str1.Item1, str2.Item1, true);
        }

        /// <summary>
        /// Metoda zajistí přechod na nalezenou stránku.
        /// </summary>
        /// <param name="text">
        /// Hledaný text.
        /// </param>
        /// <returns>
        /// Cesta k nalezené stránce.
        /// </returns>
        public static string GetRedirectPath(string text)
        {
            // Example: "kontakt novak" stores "novak" for the phone list and goes straight to it;
            // a lone "kontakt" falls through to the normal search.
            if (text.Split(' ')[0].ToUpper().Equals("CONTACT") || text.Split(' ')[0].ToUpper().Equals("KONTAKT"))
            {
                string[] words = text.Split(' ');

                if (words.Length > 1)
                {
                    //Povoleno hledání
                    XAttribute p = TMenu.FindNodeByUrl("Sestavy/TelSeznam.aspx").Attribute("pravo");
                    if ((p != null && PravaAkce.PristupPovolen(int.Parse(p.Value))) || p == null)
                    {
                        SessionInfo.SetVariable("KontaktyJmenoPSearch", words[1]);
                        return "~/Sestavy/TelSeznam.aspx";
                    }
                }
            }

            //Uložení výsledků
            List<Tuple<string, string, string>> searchWords = GetDataSearch(text);

            //Uložení hledaného textu a index stránky
            int indexPage = searchWords.Count;
            // The typed text is added as an entry with no url, so after sorting its neighbours are
            // the nearest page titles.
            Tuple<string, string, string> searchPage = new Tuple<string, string, string>(text, null, null);
            searchWords.Add(searchPage);

            //Řazení pro binární vyhledávání
            searchWords.Sort(ComparePage);

            //Zjistění indexu hledané stránky
            int index = searchWords.BinarySearch(searchPage);

            //Není v slovníku
            if (index == -1)
            {
                // Tuple has no comparer that matches ComparePage, so BinarySearch uses the default
                // Tuple ordering; a miss gives a negative value, and only -1 is handled here.
                return null;
            }
            //První prvek pole
            else if (index == 0 && indexPage >= 1)
            {
                // The text sorts before every title, so the first title after it is the closest.
                return "~/" + searchWords[1].Item2;
            }
            //Má dva sousedy
            else if (index != 0 && indexPage >= 1)
            {
                //Poslední prvek pole
                if (index == indexPage)
                {
                    // indexPage is the count before the text was added, so index == indexPage
                    // means the text sorted last.
                    return "~/" + searchWords[index - 1].Item2;
                }
                //Vyhledání nejbližšího prvku
                else
                {
                    string pred = searchWords[index - 1].Item1;
                    string po = searchWords[index + 1].Item1;

                    //Výběr nejkratší délky
                    var minimalniDelka = Math.Min(pred.Length, Math.Min(po.Length, text.Length));

                    //Úprava slov potomo porovnání
                    pred = pred.Substring(0, minimalniDelka).ToUpper();
                    po = po.Substring(0, minimalniDelka).ToUpper();

                    string searchPageAbstract = text.Substring(0, minimalniDelka).ToUpper();

                    // The absolute ordinal difference decides the nearer neighbour; on a tie the
                    // next entry wins.
                    int first_index = Math.Abs(String.CompareOrdinal(searchPageAbstract, pred));
                    int second_index = Math.Abs(String.CompareOrdinal(searchPageAbstract, po));

                    if (first_index < second_index)
                    {
                        return "~/" + searchWords[index - 1].Item2;

                    }
                    else
                    {
                        return "~/" + searchWords[index + 1].Item2;
                    }
                }
            }

            // Reached when no pages were found, so the list holds only the typed text.
            return null;
        }

        #region VYHLEDÁVÁNÍ

        /// <summary>
        /// Rebuilds the dictionary only when its stored version row is missing or differs from
        /// Globals.Verze.
        /// </summary>
        public static void InitSearch()
        {
            string version = "";

            //Načte aktuální verzi slovnku
            try
            {
                // The version row stores the version in en_lang; "x-x-x" is returned when the
                // query finds nothing.
                version = SqlPrikaz.ExecuteScalarString("Select en_lang from prtl_search where cz_lang = '-V-E-R-Z-E-'", "x-x-x");
            }
            catch
            {
                // If the table cannot be read, search stays off for this session.
                SessionInfo.SetVariable("search_enable", "false");
                return;
            }

            //Pokud se slovník nepovedl nahrát, nahrát novou
            try
            {
                if (version.Trim().Equals("x-x-x"))
                {
                    //Tabulka slovníku neexistuje
                    Search();
                }
                //Verze se neshodují
                else if (!version.Trim().Equals(Globals.Verze))
                {
                    Search();
                }
            }
            catch
            { }
        }

        /// <summary>
        ///     Metoda pro vyhledávání na zvolený text.
        /// </summary>
        private static void Search()
        {
            BraneVio.WriteLine("Inicializace slovníku pro vyhledávání - začátek");

            //Smaže celý obsah dosažené tabulky
            SqlPrikaz.ExecuteNonQuery("DELETE FROM prtl_search ", false, null);

            //Vyhledání všech pager .aspx
            string[] files = Directory.GetFiles(HttpRuntime.AppDomainAppPath, "*.*", SearchOption.AllDirectories).Where(
                file => file.ToLower().EndsWith(".aspx") || file.ToLower().EndsWith(".ascx")).ToArray();

            //Složky vyhledávání
            string[] folders = { "Dochazka", "Manazer", "Obecne", "Pis", "Pozadavky", "Sestavy", "ZakSpec", "Zamestnanec" };

            //Nehledat
            string[] skipFiles = { @"Pozadavky/PozadavekDetail.aspx", @"Zamestnanec/SendMail.aspx" };

            foreach (string path in files)
            {
                int last = path.LastIndexOf('\\');
                // start is the separator before the parent folder, so the folder is the last
                // directory on the path and the url is "Folder/File.aspx".
                int start = path.Substring(0, last - 1).LastIndexOf('\\');

                if (folders.Contains(path.Substring(start + 1, last - start - 1)))
                {
                    //Přepsat windows '/'
                    string url = path.Substring(start + 1).Replace('\\', '/');

                    //Přeskočit složku, hledat jen povolené cesty uživateli
                    if (!skipFiles.Contains((url)) && TMenu.JePovolena(url))
                    {
                        //Regex - najde všechny slova
                        Regex r = new Regex(@"\[%(.*?)%\]");

                        // Server comments and whole-line // comments are removed first so [%...%]
                        // tokens inside them are not indexed.
                        foreach (Match match in r.Matches(_RemoveComments(File.ReadAllText(path))))
                        {
                            //Vloží nově nalezené slovo do db
                            Insert(match.Groups[1].Value, url);
                        }
                    }
                }
            }

            //Prochází všechny _.aspx nabídky
            foreach (Tuple<string, string> nabidka in TMenu.getLastNodeMenu())
            {
                //Přeskočit složku, hledat jen povolené cesty uživateli
                if (!skipFiles.Contains((nabidka.Item2)))
                {
                    //Vloží nově nalezené slovo do db
                    Insert(nabidka.Item1, nabidka.Item2);
                }
            }

            //Vloží poslední verzi slovníku
            SqlPrikaz.ExecuteNonQuery("INSERT INTO prtl_search (cz_lang, en_lang) VALUES('-V-E-R-Z-E-', " + SqlPrikaz.ValueToString(Globals.Verze) + " )", false, null);


            BraneVio.WriteLine("Inicializace slovníku pro vyhledávání - konec");
        }

        /// <summary>
        ///     Vložení nového slova do tabulky.
        /// </summary>
        /// <param name="foundText">
        ///     Hledané slovo.
        /// </param>
        private static void Insert(string foundText, string cesta)
        {
            // Rows whose path is over 254 characters are skipped, and texts of 3 characters or
            // fewer are never stored.
            if (string.IsNullOrWhiteSpace(foundText) || string.IsNullOrWhiteSpace(cesta) || cesta.Length > 254)
                return;
            if (foundText.Length > 3)
            {
                // A translation that still holds the "!EN!", "!DE!" or "!SK!" marker is stored as
                // null, so searching in that language never matches the row.
                string en = (string)HttpContext.GetGlobalResourceObject("Main", Encode(foundText), new CultureInfo("en-US"));
                en = en != null ? (en.Contains("!EN!") ? null : en.ToUpper()) : null;
                string de = (string)HttpContext.GetGlobalResourceObject("Main", Encode(foundText), new CultureInfo("de-DE"));
                de = de != null ? (de.Contains("!DE!") ? null : de.ToUpper()) : null;
                string sk = (string)HttpContext.GetGlobalResourceObject("Main", Encode(foundText), new CultureInfo("sk-SK"));
                sk = sk != null ? (sk.Contains("!SK!") ? null : sk.ToUpper()) : null;

                SqlPrikaz.ExecuteNonQuery(
                        "INSERT INTO prtl_search (cz_lang, en_lang, de_lang, sk_lang, page_lang) " +
                        "VALUES(" + SqlPrikaz.ValueToString(NormalizeLength(foundText.ToUpper(), 250)) + ", " + 
                                    SqlPrikaz.ValueToString(NormalizeLength(en, 250)) + ", " +
                                    SqlPrikaz.ValueToString(NormalizeLength(de, 250)) + ", " +
                                    SqlPrikaz.ValueToString(NormalizeLength(sk, 250)) + ", " +
                                    SqlPrikaz.ValueToString(cesta) + ")", false, null);
            }
        }

        /// <summary>
        ///     Extenzní metoda pro kontrolu délky.
        /// </summary>
        /// <param name="value">
        ///     hodnota.
        /// </param>
        /// <param name="maxLength">
        ///     max.délka.
        /// </param>
        /// <returns>
        ///     Upravený text.
        /// </returns>
        private static string NormalizeLength(this string value, int maxLength)
        {
            if (value == null)
                return null;

            if (value.Length > maxLength)
                return value.Substring(0, maxLength);

            return value;
        }

        /// <summary>
        ///     Odstranění komentářů pro kontrolu kvůli hledání v souborech.
        /// </summary>
        /// <param name="originalText">
        ///     Text původního souboru.
        /// </param>
        /// <returns>
        ///     Upravený text.
        /// </returns>
        private static string _RemoveComments(string originalText)
        {
            // Singleline lets <%-- --%> span lines; the lazy match stops each comment at its first
            // closing mark.
            return Regex.Replace(Regex.Replace(originalText, "<%--.*?--%>", string.Empty, RegexOptions.Singleline),
                        @"^\s*//.*$", Environment.NewLine, RegexOptions.Multiline);
        }

        /// <summary>
        ///     Kódování problémových znaků dle dokumentace.
        /// </summary>
        /// <param name="text">
        ///     Orginální
        /// </param>
        /// <returns>
        ///     Upravené
        /// </returns>
        private static string Encode(string text)
        {
            //Odstranit nepovolené znaky

            string upraveno = string.Empty;

            for (int i = 0; i < text.Length; i++)
            {
                //Jeden znak
                string subtext = text.Substring(i, 1);

                //Převede znak na UNICODE
                int unicode = Convert.ToInt32(Convert.ToChar(subtext));

                //Není alfa ani číselný a převede na UNICODE
                if ((subtext.ToLower() == subtext.ToUpper()) && !int.TryParse(subtext, out int _))
                {
                    // A character with no case that is not a digit becomes its code between
                    // underscores; for example a space becomes "_32_".
                    upraveno += "_" + unicode.ToString() + "_";
                }
                //Je velké písmeno
                else if (subtext == subtext.ToUpper() && !int.TryParse(subtext, out int _))
                {
                    // Each capital letter gets an "_" in front; for example "Mzda" becomes
                    // "_Mzda".
                    upraveno += "_" + subtext;
                }
                else//Vrátí nezmněněn
                {
                    upraveno += subtext;
                }

                //Prefix pro number and DO
                if (int.TryParse(upraveno.Substring(0, 1), out int _) || upraveno.ToUpper() == "DO")
                {
                    //Max délka 2
                    if (text.Length == 2)
                    {
                        upraveno = "ent_" + upraveno;
                    }
                }

            }

            return upraveno;
        }
        #endregion
    }
}
