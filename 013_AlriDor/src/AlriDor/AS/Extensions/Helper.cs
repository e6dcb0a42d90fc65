/*
 * Extension and static helpers for the server. They parse and format times and dates in the fixed
 * "hh:mm:ss", "hhmmss" and "yyyy-MM-dd hhmmss" shapes, step dates by weekday and weekend, and trim
 * strings while tolerating null. They also answer lookups against an embedded
 * UvolneneFunkcionality.xml resource. Whenever the XML helpers consult that resource, they build a
 * fresh XmlDocument from it, select Funkce elements by their ID attribute and compare trimmed
 * Zakaznik texts, so no state is kept between calls. In the parsing and XML helpers, bad input and
 * lookup errors end as DateTime.MinValue, false, null or an empty array rather than as exceptions.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using AlriDor.AS.ASClasses;

namespace AlriDor.AS.Extensions
{
    public static class Helper
    {
        /// <summary>
        /// Turns null into the empty string; any other value, including whitespace, comes back
        /// unchanged.
        /// </summary>
        public static string StringifyNullable(this string p_s)
        {
            return p_s ?? "";
        }

        /// <summary>
        /// Vrati true pokud predany format 23:31:23 odpovida formatu casu
        /// </summary>
        /// <param name="p_s">hh:mm:ss nebo hhmmss</param>
        public static bool IsTime(this string p_s)
        {
            // Null fails at once instead of throwing on Length below.
            if (p_s == null)
                return false;

            string part1;
            string part2;
            string part3;
            // Only two lengths are accepted, 6 for "hhmmss" and 8 for "hh:mm:ss". Anything else,
            // such as "9:05:07" with 7 characters, returns false, so a one-digit hour must be
            // zero-padded.
            switch (p_s.Length)
            {
                case 6:
                    part1 = p_s.Substring(0, 2);
                    part2 = p_s.Substring(2, 2);
                    part3 = p_s.Substring(4, 2);
                    break;
                case 8:
                    // In the 8-character form the colons must sit at indexes 2 and 5, and the
                    // digit pairs are then read from indexes 0, 3 and 6.
                    if (p_s[2] != ':' || p_s[5] != ':')
                        return false;

                    part1 = p_s.Substring(0, 2);
                    part2 = p_s.Substring(3, 2);
                    part3 = p_s.Substring(6, 2);
                    break;
                default:
                    return false;
            }

            // Each pair must parse and fall in range: hour 0 to 23, minute and second 0 to 59. So
            // "24:00:00" and "12:60:00" both fail.
            return IsCorrect(part1, 0, 23) && IsCorrect(part2, 0, 59) && IsCorrect(part3, 0, 59);
        }
        /// <summary>
        /// Vrati true pokud title predstavuje cislo vetsi nebo rovno hranici p_min a mensi nebo rovno hranici p_max
        /// </summary>
        private static bool IsCorrect(string p_part_of_time, int p_min, int p_max)
        {
            int value;
            if (!int.TryParse(p_part_of_time, out value))
                return false;
            return (value >= p_min) && (value <= p_max);
        }
        /// <summary>
        /// Cas v predanem stringu musi byt ve tvaru hh:mm:ss nebo hhmmss
        /// pokud ne, vraci DateTime.MinValue
        /// </summary>
        /// <param name="p_s_time">hh:mm:ss nebo hhmmss</param>        
        public static DateTime ToTime(this string p_s_time)
        {
            // Validating first means the int.Parse calls below only see pairs that IsTime already
            // parsed and range-checked.
            if (!IsTime(p_s_time))
                return DateTime.MinValue;
            //ziskam informace hodinach, minutach, sekundach
            int hour = 0, min = 0, sec = 0;
            if (p_s_time.Length == 8)
            {
                hour = int.Parse(p_s_time.Substring(0, 2));
                min = int.Parse(p_s_time.Substring(3, 2));
                sec = int.Parse(p_s_time.Substring(6, 2));
            }
            else if (p_s_time.Length == 6)
            {
                hour = int.Parse(p_s_time.Substring(0, 2));
                min = int.Parse(p_s_time.Substring(2, 2));
                sec = int.Parse(p_s_time.Substring(4, 2));
            }
            
            // The parsed time is placed on today's local date, so "073000" gives 07:30:00 today.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, min, sec);
        }
        /// <summary>
        /// Datum a cas v predanem stringu musi byt ve tvaru yyyy-MM-dd hhmmss
        /// </summary>
        /// <param name="p_s_date">yyyy-MM-dd hhmmss</param>
        public static DateTime ToDate(this string p_s_date)
        {
            try
            {
                // The length 17 is 10 date characters, one space and 6 time digits. Any other
                // length returns DateTime.MinValue without logging.
                if (p_s_date.Length != 17)
                    return DateTime.MinValue;
                // The text is split into date and time on the space, and the date on hyphens.
                // Missing pieces, non-numbers or an impossible date such as month 13 throw and
                // land in the catch.
                string s_date = p_s_date.Split(' ')[0];
                string s_time = p_s_date.Split(' ')[1];
                string[] dates = s_date.Split('-');
                string year = dates[0];
                string month = dates[1];
                string day = dates[2];
                string hour = s_time.Substring(0, 2);
                string min = s_time.Substring(2, 2);
                string sec = s_time.Substring(4, 2);
                int iYear = int.Parse(year);
                int iMonth = int.Parse(month);
                int iDay = int.Parse(day);
                int iHour = int.Parse(hour);
                int iMin = int.Parse(min);
                int iSec = int.Parse(sec);
                return new DateTime(iYear, iMonth, iDay, iHour, iMin, iSec);
            }
            catch (Exception e)
            {
                // A failed parse, including a null argument, is logged as a warning to the event
                // log and answered with DateTime.MinValue, the same value a wrong length gives.
                EventLogWorker.PutToLog(string.Format("Nastala výjimka v {0} se zprávou {1}", "Extensions.Helper.ToDate", e.Message), System.Diagnostics.EventLogEntryType.Warning);
                new AsServerException(e);
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// Vrati datum v default formatu pro zapis do BD 2014-02-24 144559
        /// </summary>
        public static string ToCustomString(this DateTime p_d_date)
        {
            // Each part is padded to a fixed width, so the time 9:05:07 becomes "090507". The
            // result has the 17-character shape that ToDate reads back.
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}{4:D2}{5:D2}", p_d_date.Year, p_d_date.Month,
                          p_d_date.Day, p_d_date.Hour, p_d_date.Minute, p_d_date.Second);
        }
        /// <summary>
        /// Vrati datum v default formatu pro zapis do BD 2014-02-24 144559
        /// </summary>
        public static string ToCustomString(this DateTime? p_d_date)
        {
            // A null value is formatted as the current local date and time, not as empty text.
            DateTime datum = p_d_date.HasValue ? p_d_date.Value : DateTime.Now;
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}{4:D2}{5:D2}", datum.Year, datum.Month,
                          datum.Day, datum.Hour, datum.Minute, datum.Second);
        }
        /// <summary>
        /// Vrati datum v krat. formatu 2014-02-24
        /// </summary>
        public static string ToShortCustomString(this DateTime? p_d_date)
        {
            // Same null rule as the overload above, keeping only the zero-padded year, month and
            // day.
            DateTime datum = p_d_date.HasValue ? p_d_date.Value : DateTime.Now;
            return string.Format("{0:D4}-{1:D2}-{2:D2}", datum.Year, datum.Month,
                          datum.Day);
        }

        public static string NullOrTrimed(this string p_s)
        {
            // Keeps null as null, unlike StringifyNullable, and trims any other string.
            return p_s == null ? null : p_s.Trim();
        }
        public static bool IsNullOrEmptyTrimed(this string p_s)
        {
            // Whitespace-only text counts as empty here.
            return p_s == null || p_s.Trim().Length == 0;
        }


        public static short? NullOrTrimed(this short? p_s)
        {
            // A missing value becomes 0, so the result always has a value; a present value passes
            // through unchanged.
            return p_s.HasValue ? p_s : (short)0;
        }


        /// <summary>
        /// Vrati true, pokud datum neni sobota ani nedele
        /// </summary>
        public static bool IsPracovniDen(this DateTime p_date)
        {
            var dayOfWeek = p_date.DayOfWeek;
            // Only the day of the week is tested, so public holidays still count as working days.
            return !(dayOfWeek == DayOfWeek.Saturday || (dayOfWeek == DayOfWeek.Sunday));
        }

        /// <summary>
        /// Vrati nejblizsi datum, ktere je pracovnim dnem
        /// </summary>                        
        public static DateTime NextPracovniDen(this DateTime p_date)
        {
            // A weekday comes back unchanged, time of day included.
            if (p_date.IsPracovniDen())
                return p_date;

            //prejdu do dalsiho dne dokud nenajdu den, ktery je pondeli (dalsi pracovni den)
            do
            {
                // Only Saturday and Sunday reach this loop, so it stops on the following Monday:
                // Saturday moves two days and Sunday one. AddDays keeps the time of day.
                p_date = p_date.AddDays(1);
            } while (p_date.DayOfWeek != DayOfWeek.Monday);

            return p_date;
        }
        /// <summary>
        /// Vrati nejblizsi datum, ktere _neni_ pracovnim dnem
        /// </summary>
        public static DateTime NextNepracovniDen(this DateTime p_date)
        {
            // A Saturday or Sunday is returned unchanged.
            if (!p_date.IsPracovniDen())
                return p_date;

            //prejdu do dalsiho dne dokud nenajdu den, ktery je sobota (dalsi nepracovni den)
            do
            {
                // From a weekday the loop stops on the coming Saturday; Wednesday moves three days
                // and Friday one.
                p_date = p_date.AddDays(1);
            } while (p_date.DayOfWeek != DayOfWeek.Saturday);

            return p_date;
        }

        public static bool HasModul(string modulNotifikaceName)
        {            
            // Just forwards to Zakaznik.HasModul.
            return Zakaznik.HasModul(modulNotifikaceName);
        }

        public static bool IsEnabled(string configIdName)
        {
            // Order of checks: the module shortcut can allow the function before any XML is read.
            // Then a matching Deny entry beats every Allow entry, and a function with no Allow
            // entries is open to any customer not denied.
            try
            {
                //pokud je tato funkce vyřazena z dočasných omezení, vrátí true
                if (SpolecnaCast.modulyKDispozici.Contains(configIdName) && Globals.RAActive("NOTIF_" + configIdName))
                {
                    // If the name is in SpolecnaCast.modulyKDispozici and Globals.RAActive accepts
                    // it with the NOTIF_ prefix, the Deny and Allow lists are never consulted.
                    return true;
                }

                XmlDocument doc = new XmlDocument();
                // Every resource whose name ends in UvolneneFunkcionality.xml is loaded into the
                // same document. Each Load replaces the earlier content, so with several matches
                // the last one listed is used.
                foreach (string filename in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (filename.EndsWith("UvolneneFunkcionality.xml"))
                    {
                        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
                        if (stream != null)
                            doc.Load(stream);
                    }
                }
                // If no resource matched, root is null and the SelectNodes call below throws,
                // which the catch turns into false.
                var root = doc.DocumentElement;

                //spadne v případě, že role neexistuje
                if (root.SelectNodes("//Funkce[@ID='" + configIdName + "']").Count == 0)
                    return false;

                //hlavni funcie configIdName
                var denyNodes = root.SelectNodes("//Funkce[@ID='" + configIdName + "']/Deny/Zakaznik");
                // Customer names are trimmed before being passed to Zakaznik.IsCurrent, so
                // whitespace around names in the XML is ignored.
                if (denyNodes.Count != 0)
                {
                    bool denied = denyNodes.Cast<XmlNode>().Select(zakaznik => Zakaznik.IsCurrent(zakaznik.InnerText.Trim())).Any(result => result);
                    //pokud je v denyNodes aktualni zakaznik, vratim false, protoze na nej nema role pravo
                    if (denied)
                        return false;
                }

                var allowNodes = root.SelectNodes("//Funkce[@ID='" + configIdName + "']/Allow/Zakaznik");
                // With no Allow list, everyone who passed the Deny check is allowed; otherwise the
                // current customer must be listed.
                if (allowNodes.Count == 0)
                    return true;

                return allowNodes.Cast<XmlNode>().Select(zakaznik => Zakaznik.IsCurrent(zakaznik.InnerText.Trim())).Any(result => result);
            }
            catch (Exception e)
            {
                new AsServerException(e);
                // Any failure, including a missing resource, denies the function.
                return false;
            }
        }
        
        /// <summary>
        /// Funkce, vraci pole zakazniku funkce "Funkce.[role]", jejichz jmeno obsahuje username, nacteneho ze souboru UvolneneFunkcionality.xml
        /// </summary>
        public static string[] FindUsersInRole(string role, string username)
        {
            var result = new System.Collections.Generic.List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                foreach (string filename in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (filename.EndsWith("UvolneneFunkcionality.xml"))
                    {
                        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
                        if (stream != null)
                            doc.Load(stream);
                    }
                }
                // RoleExists below loads the resource again on its own; this document is used only
                // for the Zakaznik query.
                var root = doc.DocumentElement;

                //musi existovat ta samá role
                if (!RoleExists(role))
                    return null;

                // Only Zakaznik elements directly under Funkce are read here, not those under
                // Allow or Deny that IsEnabled uses. An unknown role gives null, while a known
                // role without such entries gives an empty array.
                var nodes = root.SelectNodes("//Funkce[@ID='" + role + "']/Zakaznik");
                if (nodes.Count == 0)
                    return new string[0];


                // Matching is a case-insensitive substring test on trimmed text, so username "nov"
                // matches a customer "NOVAK", and an empty username matches every entry. The
                // returned names keep their original case; a null username throws and gives null.
                result.AddRange(nodes.Cast<XmlNode>()
                            .Select(zakaznik => new
                            {
                                result = zakaznik.InnerText.Trim().ToUpper().Contains(username.ToUpper().Trim()),
                                zakaznik
                            })
                            .Where(item => item.result)
                            .Select(item => item.zakaznik.InnerText.Trim()));

                return result.ToArray();
            }
            catch (Exception e)
            {
                new AsServerException(e);
                return null;
            }
        }

        /// <summary>
        /// Funkce, zjisti zda uživatel existuje v roli
        /// </summary>
        /// <returns>false pokud ne, true - uživatel existuje v roli</returns> 
        public static bool IsUserInRole(string username, string rolename)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                foreach (string filename in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (filename.EndsWith("UvolneneFunkcionality.xml"))
                    {
                        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
                        if (stream != null)
                            doc.Load(stream);
                    }
                }
                var root = doc.DocumentElement;

                //spadne v případě, že role neexistuje
                if (!RoleExists(rolename))
                    return false;

                // A role with no direct Zakaznik entries admits every user, so true is returned
                // without looking at the username.
                var nodes = root.SelectNodes("//Funkce[@ID='" + rolename + "']/Zakaznik");
                if (nodes.Count == 0)
                    return true;

                // Otherwise a trimmed name must equal the username exactly, ignoring case; unlike
                // FindUsersInRole there is no substring match.
                return nodes.Cast<XmlNode>().Select(zakaznik => zakaznik.InnerText.Trim().ToUpper() == username.ToUpper().Trim()).Any(result => result);
            }
            catch (Exception e)
            {
                new AsServerException(e);
                return false;
            }
        }

        /// <summary>
        /// Funkce, metoda zjisti zda role existuje v definici rolí
        /// </summary>
        /// <returns>true pokud ano, false - pokud ne</returns> 
        public static bool RoleExists(string role)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                foreach (string filename in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (filename.EndsWith("UvolneneFunkcionality.xml"))
                    {
                        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
                        if (stream != null)
                            doc.Load(stream);
                    }
                }
                // The role exists when at least one Funkce element carries the given ID. A missing
                // resource gives a null root, and the resulting exception becomes false.
                var root = doc.DocumentElement;

                //nejdriv najdu, zda takovy prvek existuje
                if (root.SelectNodes("//Funkce[@ID='" + role + "']") == null)
                    return false;

                //pokud existuje, pokracuju dal
                if (root.SelectNodes("//Funkce[@ID='" + role + "']").Count == 0)
                    return false;

                return true;
            }
            catch (Exception e)
            {
                new AsServerException(e);
                return false;
            }
        }

        public static string[] GetAllRoles()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                foreach (string filename in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (filename.EndsWith("UvolneneFunkcionality.xml"))
                    {
                        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
                        if (stream != null)
                            doc.Load(stream);
                    }
                }
                var root = doc.DocumentElement;

                // The // path finds Funkce elements at any depth, in document order.
                var nodes = root.SelectNodes("//Funkce");
                // No roles gives null here, not an empty array.
                if (nodes.Count == 0)
                    return null;

                var rolenames = new string[nodes.Count];
                int index = 0;
                // Each Funkce must carry an ID attribute; one without it throws, and the whole
                // call returns null.
                foreach (XmlNode n in nodes)                
                    rolenames[index++] = n.Attributes["ID"].Value;                
                
                return rolenames;
            }
            catch (Exception e)
            {
                new AsServerException(e);
                return null;
            }
        }

        /// <summary>
        /// Funkce, vraci pole jmen uzivatelu patricich do funkce rolename "Funkce.[rolename]" nacteneho ze souboru UvolneneFunkcionality.xml
        /// </summary>
        public static string[] GetUsersInRole(string rolename)
        {
            var result = new System.Collections.Generic.List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                // Same resource loading as above, with the file-name filter done by Where.
                foreach (string filename in Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(resource => resource.EndsWith("UvolneneFunkcionality.xml")))
                {
                    var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
                    if (stream != null)
                        doc.Load(stream);
                }
                var root = doc.DocumentElement;

                // There is no RoleExists check here, so an unknown role and a role without
                // Zakaznik entries both give an empty array, while errors give null.
                var nodes = root.SelectNodes("//Funkce[@ID='" + rolename + "']/Zakaznik");
                if (nodes.Count == 0)
                    return new string[0];

                foreach (XmlNode zakaznik in nodes)
                {
                    //jmeno se oriezne
                    result.Add(zakaznik.InnerText.Trim());
                }

                return result.ToArray();
            }
            catch (Exception e)
            {
                new AsServerException(e);
                return null;
            }
        }
    }
}
