/*
 * Writes audit rows into the APPAUDIT table, either directly through Insert or, for web pages,
 * through Loguj. Loguj fills the object with the request path and query, and the key with the
 * current person's numbers. Orezat cuts every text value to a fixed column width before
 * SqlPrikaz.ValueToString turns it into SQL text. The insert is tried at most twice, with a
 * one-second pause between tries. The user comes from Globals and the station from the session ID,
 * so Insert needs a current HTTP context with a session.
 */
using System;
using System.Collections.Generic;
using System.Web;
using AlriDor.Data;
using System.Web.UI;
using AlriDor;
using AlriDor.Exceptions;
using System.Threading;
using AlriDor.Systemizace;

/// <summary>
/// Logování aplikace
/// </summary>
namespace AlriDor.Security
{
    public class AppAudit
    {
        /// <summary>
        /// Vložení záznamu do tabulky APPAUDIT
        /// </summary>
        /// <param name="objekt"></param>
        /// <param name="akce"></param>
        /// <param name="popis"></param>
        /// <param name="klic"></param>
        public static void Insert(string objekt, char akce, string popis, string klic)
        {
            //Provede se dvakrát v případě neúspěchu vložení záznamu do tabulky
            for (int i = 1; i <= 2; i++)
            {
                // A zero row count without an exception also leads to a second attempt. If that
                // attempt also returns zero, the method ends without an error.
                try
                {
                    // The date column gets today's date. The time column gets hours down to
                    // milliseconds as digits, e.g. 14:05:09.123 gives "140509123". The object is
                    // cut to 300 characters with the path-aware mode of Orezat.
                    int result = SqlPrikaz.ExecuteNonQuery("insert into appaudit (uzivatel,stanice,objekt,akce,datum,cas,popis,klic) values(" +
                    SqlPrikaz.ValueToString(Orezat(Globals.User, 128)) + "," +
                    SqlPrikaz.ValueToString(Orezat(HttpContext.Current.Session.SessionID, 80)) + "," +
                    SqlPrikaz.ValueToString(Orezat(objekt, 300, true)) + "," +
                    SqlPrikaz.ValueToString(Orezat(akce.ToString(), 1)) + "," +
                    SqlPrikaz.ValueToString(DateTime.Today) + "," +
                    SqlPrikaz.ValueToString(DateTime.Now.ToString("HHmmssfff")) + "," +
                    SqlPrikaz.ValueToString(Orezat(popis, 64)) + "," +
                    SqlPrikaz.ValueToString(Orezat(klic, 64)) + ")",
                    true);
                    // Commit runs after every execute that does not throw, before the row count is
                    // checked.
                    SqlPrikaz.Commit();
                    if (result > 0) break;
                }
                catch(Exception ex)
                {
                    // Only the second failure is raised, as a NoticeException carrying the
                    // original message.
                    if (i < 2) Thread.Sleep(1000);
                    else throw new NoticeException("Problém při vkládání hodnoty do tabulky APPAUDIT: " + ex.Message);
                }
            }
            
        }
        /// <summary>
        /// Logování stránek ve webové aplikaci
        /// </summary>
        public static void Loguj(Page page, char akce, string popis)
        {
            if (Globals.IsWebApp())
            {
                // An empty description falls back to a fixed portal label.
                if (string.IsNullOrEmpty(popis)) popis = "Webový portál";
                // The key is filter-style text, e.g. "os_cislo=123 and cislo_pom=1".
                AppAudit.Insert(HttpContext.Current.Request.Url.PathAndQuery, akce, popis, "os_cislo=" + Globals.OsCisloPomer.OsCislo + " and cislo_pom=" + Globals.OsCisloPomer.CisloPom);
            }
        }

        /// <summary>
        /// Logování stránek ve webové aplikaci (akce - 'R'=Report, 'C'=Change)
        /// </summary>
        public static void Loguj(Page page, string popis)
        {
            Loguj(page, 'R', popis);
        }

        /// <summary>
        /// With special set, a path too long for length keeps its end instead of its start: it
        /// tries tails that begin at successive '/' characters and returns the first that fits.
        /// Example: "/app/modul/stranka.aspx?id=5" (28 characters) with length 20 has slashes at 0,
        /// 4 and 10. The tail from 4 has 24 characters; the tail from 10, "/stranka.aspx?id=5", has
        /// 18 and is returned. Null or empty input is returned unchanged.
        /// </summary>
        private static string Orezat(string input, int length, bool special = false)
        {
            if (string.IsNullOrEmpty(input)) return input;
            if (special)
            {
                if (length >= input.Length) return input;
                List<int> podtrzitka = new List<int>();
                var index = input.IndexOf('/');
                podtrzitka.Add(index);
                // The loop stops after IndexOf returns -1, so the list always ends with a -1
                // entry.
                while (index != -1)
                {
                    index = input.IndexOf('/', index + 1);
                    podtrzitka.Add(index);
                }

                var posOtaznik = input.IndexOf('?');
                string result;

                if (podtrzitka[0] == -1)
                {
                    if (length < input.Length) result = input.Substring(0, length);
                    else result = input;
                    return result;
                }

                
                // j starts at 1, so the first tail tried begins at the second slash. The trailing
                // -1 entry counts as lying before any '?'.
                for (int j = 1; j < podtrzitka.Count - 1; j++)
                {
                    if (podtrzitka[j + 1] < posOtaznik || posOtaznik == -1) //pokus otaznik je za prvni nebo dalsu
                    {                                                       //v podtrzitku dvoji nebo d. podtrzitku
                        result = input.Substring(podtrzitka[j]);
                        if (length >= result.Length)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        // Reached only when the next slash lies after the '?'. The tail from the
                        // previous slash is then returned, cut to length.
                        result = input.Substring(podtrzitka[j - 1]);  //pokud je v tomto vetsi nez povoleny, orizne netazem
                        if (length >= result.Length)
                        {
                            return result;
                        }
                        else
                        {
                            return result.Substring(0, length);

                        }

                    }
                }
            }

            // Also reached when no tail fits. Example: with length 10 the last tail
            // "/stranka.aspx?id=5" (18 characters) is too long, so the first 10 characters of the
            // whole input are returned.
            if (length < input.Length) return input.Substring(0, length);

            return input;
        }
    }
}
