/*
 * Holds per-session and process-wide application state behind static properties. Most values live
 * in SessionInfo under GlobalsKeySessions keys, some live in CacheInfo, and some in the static
 * Gvars dictionary. Many getters are lazy: when the value is missing they load it from the
 * database or from parameters, store it and return it, so later reads reuse it until a Clear or
 * Remove method drops the key. The Db getter rebuilds the connection from the stored DBName when
 * the session has none. setDb clears every value derived from the old database before storing the
 * new one. Helpers for personnel and relation numbers resolve a missing relation to the one valid
 * today, or else to the last valid one. Environment checks separate web, service, desktop and test
 * processes.
 */
using AlriDor.AD;
using AlriDor.Dochazka;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.Systemizace;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using System.Xml.XPath;
using AlriDor.Extensions;
using AlriDor.Data;
using AlriDor.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Data;



namespace AlriDor
    {
    public class Globals
        {
        public const string ROLE_PRO_JEDNORAZOVE_PRIHLASENI = "PortalDocasneHeslo";      //pokud uživatel je zařazen v roli, je pomocí jednorázového hesla přesměrován na změnu hesla.


        /// <summary>
        /// Pairs the decimal Oc with the short Cp. A negative Cp marks the pair as unresolved,
        /// which PomeryNacteny and PridejPomery test with Cp &lt; 0.
        /// </summary>
        public class OsCislo_Pomer
            {
            public decimal Oc;
            public short Cp;
            /// <summary>
            /// Cp starts at -1 rather than 0, so an instance built without a relation counts as
            /// unresolved and PridejPomery will fill it.
            /// </summary>
            public OsCislo_Pomer()
                {
                Oc = default(decimal);
                Cp = -1;
                }
            public OsCislo_Pomer(decimal oc)
                {
                this.Oc = oc;
                this.Cp = -1;
                }
            public OsCislo_Pomer(decimal oc, short cp)
                {
                this.Oc = oc;
                this.Cp = cp;
                }
            }
        /// <summary>
        /// A list with two lookup sets that make Contains constant-time. The sets are filled only
        /// by CopyFrom, so items added through the inherited Add or AddRange are not seen by either
        /// Contains overload.
        /// </summary>
        public class ListOsCisloPomer : List<Globals.OsCislo_Pomer>
            {
            public List<decimal> OsCisla
                {
                get
                    {
                    // Returns each distinct Oc once, in first-occurrence order, by grouping on Oc
                    // and taking each group's first item. For example, Oc values 5, 7, 5 give [5,
                    // 7].
                    List<decimal> oc = new List<decimal>();
                    foreach (Globals.OsCislo_Pomer i in this.GroupBy(test => test.Oc).Select(grp => grp.First()).ToList())
                        {
                        oc.Add(i.Oc);
                        }
                    return oc;
                    }
                }
            /// <summary>
            /// True only when no item has a negative Cp. An empty list returns true.
            /// </summary>
            public bool PomeryNacteny
                {
                get
                    {
                    foreach (Globals.OsCislo_Pomer i in this)
                        {
                        if (i.Cp < 0)
                            {
                            return false;
                            }
                        }
                    return true;
                    }
                }
            /// <summary>
            /// Zjistí pro jednotlivé pracovní poměry spolupracovníka platný pracovní poměr. 
            /// Pokud některý poměr není platný, vezme se poslední platný pracovní poměr spolupracovníka
            /// </summary>
            public void PridejPomery()
                {
                foreach (Globals.OsCislo_Pomer i in this)
                    {
                    // Items with Oc <= 0 are skipped, and items that already have Cp >= 0 keep
                    // their value.
                    if(i.Oc>0 && i.Cp<0)
                        {
                        // The relation valid on today's date is written straight into i.Cp through
                        // the out parameter. A negative result there triggers the fallback to the
                        // last valid relation.
                        Prac_pom.Platny_Pomer_Den(i.Oc, DateTime.Today.Date, out i.Cp);
                        if (i.Cp < 0)
                            {
                            i.Cp = Prac_pom.PosledniPlatnyPomer(i.Oc, DateTime.Today.Date);
                            }
                        }
                    }
                }

            /// <summary>
            /// Lookup sets that mirror the list as of the last CopyFrom. _osCislaCpHash keys join
            /// Oc and Cp as text, so Oc 1234 with Cp 2 gives "1234_2".
            /// </summary>
            private HashSet<decimal> _osCislaHash = new HashSet<decimal>();
            private HashSet<string> _osCislaCpHash = new HashSet<string>();

            public void CopyFrom(List<OsCislo_Pomer> list)
                {
                // Replaces the content instead of appending. Because everything is cleared first,
                // a null argument leaves an empty list with empty sets.
                this.Clear();
                _osCislaHash.Clear();
                _osCislaCpHash.Clear();

                if (list == null)
                    return;

                this.AddRange(list);
                // Both sets are rebuilt from the argument, so duplicate Oc values or duplicate
                // Oc/Cp pairs collapse to one entry.
                _osCislaHash = new HashSet<decimal>(list.Select(i => i.Oc));
                _osCislaCpHash = new HashSet<string>(list.Select(i => i.Oc.ToString() + "_" + i.Cp.ToString()));
                }

            public bool Contains(decimal oc)
                {
                return _osCislaHash.Contains(oc);
                }

            public bool Contains(decimal oc, short cp)
                {
                // The key is built the same way as in CopyFrom, so a match needs the same decimal
                // text. For example, 1234 and 1234.0 give different keys.
                return _osCislaCpHash.Contains(oc.ToString() + "_" + cp.ToString());
                }
            }



        /// <summary>
        /// Stores the Page object itself in the session. The getter returns null when nothing is
        /// stored, and the cast throws InvalidCastException if the stored object is not a Page.
        /// </summary>
        public static Page OpenedMainWindow
            {
            get
                {
                object page = SessionInfo.GetVariable(GlobalsKeySessions.OpenedMainWindow.Key);
                if (page == null)
                    {
                    return null;
                    }
                else
                    {
                    return (Page)page;
                    }
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.OpenedMainWindow.Key, value);
                }
            }

        /// <summary>
        /// Process-wide store shared by all sessions and threads, unlike the session-backed
        /// properties. ConcurrentDictionary lets the helpers below add and remove entries without
        /// extra locking.
        /// </summary>
        public static ConcurrentDictionary<string, object> Gvars = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Typed dynamic, so its members are bound only at run time.
        /// </summary>
        public static dynamic WebPlatform;
        /// <summary>
        /// Static, so this flag is shared by every session in the process rather than kept per
        /// session.
        /// </summary>
        private static bool _isZakaznikExpired;

        public static void SetStaticVar(string key, object obj)
            {
            // Adds the key, or overwrites its current value with obj. The update delegate ignores
            // the old value.
            Gvars.AddOrUpdate(key, obj, (key2, currentValue2) => obj);
            }

        public static bool IsFullScreen
            {
            get
                {
                // A missing session value reads as false.
                object isFs = SessionInfo.GetVariable(GlobalsKeySessions.PortalIsFullscreen.Key);
                if (isFs == null)
                    {
                    isFs = false;
                    }
                return (bool)isFs;
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.PortalIsFullscreen.Key, value);
                }
            }


        public static void RemoveStaticVar(string key)
            {
            object removed;
            // TryRemove does nothing when the key is absent.
            Gvars.TryRemove(key, out removed);
            }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value, so callers
        /// cannot tell these apart.
        /// </summary>
        public static object GetStaticVar(string key)
            {
            object result;
            if (Gvars.TryGetValue(key, out result))
                {
                return result;
                }
            else
                {
                return null;
                }
            }

        public static void ClearStaticVar()
            {
            Gvars.Clear();
            }

        public static void ClearStaticVarsWithPrefix(string prefix)
            {
            // Matching keys are copied to a list before removal starts. StartsWith here is
            // culture-sensitive, an empty prefix matches every key, and a null prefix throws.
            Parallel.ForEach(Gvars.Keys.Where(k => k.StartsWith(prefix)).ToList(), key =>
                {
                object removed;
                Gvars.TryRemove(key, out removed);
                });
            }

        public static void ClearStaticVar(string[] aKeysToKeep)
            {
            // Removes every key not in aKeysToKeep. An empty array clears the whole store, and a
            // null array throws from the HashSet constructor.
            HashSet<string> keysToKeep = new HashSet<string>(aKeysToKeep);

            // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop
            // does not disturb the enumeration.
            foreach (String key in Gvars.Keys)
                {
                if (!keysToKeep.Contains(key))
                    {
                    object removed;
                    Gvars.TryRemove(key, out removed);
                    }
                }
            }

        public static bool IsWebApp()
            {
            // Decided only by whether the current thread has an HTTP context. Service hosts,
            // desktop processes and background threads without a context give false.
            return HttpContext.Current != null;
            }

        /// <summary>
        /// Vytvoří radkova_prava i v případě, že HttpContext.Current == null.
        /// </summary>
        /// <param name="os_cislo"></param>
        public static void CreateRadPrava(decimal os_cislo)
            {
            // od_do holds the from and to bounds passed to RadkovePrava. The default of now with
            // no upper bound also covers any parameter value other than the three handled below.
            DateTime?[] od_do = new DateTime?[] { DateTime.Now, null };

            String prametr = Parametry.ParametrCti("RadPravKeDni");
            // RadPravKeDni selects the bounds: "A" gives now with no end, "M" gives
            // AktObdobi.PosledniDen() with no end, and "AM" gives now up to
            // AktObdobi.PosledniDen().
            switch (prametr)
                {
                case "A":
                od_do[0] = DateTime.Now;
                od_do[1] = null;
                break;
                case "M":
                // Reading AktObdobi can load the period and store it in the session as a side
                // effect.
                od_do[0] = AktObdobi.PosledniDen();
                od_do[1] = null;
                break;
                case "AM":
                od_do[0] = DateTime.Now;
                od_do[1] = AktObdobi.PosledniDen();
                break;
                }
            RadkovePrava rp = new RadkovePrava(os_cislo, od_do);
            // Replaces any earlier rights object. The RadkovePrava getter calls this method lazily
            // when the key is empty, and ClearRadPrava forces a rebuild on the next read.
            SessionInfo.SetVariable(GlobalsKeySessions.rad_prava.Key, rp);
            }

        public static void ClearRadPrava()
            {
            SessionInfo.RemoveVariable(GlobalsKeySessions.rad_prava.Key);
            }

        public static void ClearDb()
            {
            // Drops the connection together with every value derived from it (name, ico, ico_ext,
            // DbJeOstra), so the lazy getters reload them for the next database.
            SessionInfo.RemoveVariable(GlobalsKeySessions.Databaze.Key);
            SessionInfo.RemoveVariable(GlobalsKeySessions.DatabazeName.Key);
            SessionInfo.RemoveVariable(GlobalsKeySessions.ico.Key);
            SessionInfo.RemoveVariable(GlobalsKeySessions.ico_ext.Key);
            SessionInfo.RemoveVariable(GlobalsKeySessions.DbJeOstra.Key);
            }

        /// <summary>
        /// Rebuilds the connection when the session has none. The outcome depends on whether the
        /// request is a web service call, a web page, or a non-web process.
        /// </summary>
        private static Microsoft.Practices.EnterpriseLibrary.Data.Database RestoreDB()
            {
            Database db = null;
            if (IsWebApp())
                {
                // Web service requests (.asmx files or paths under /WebServices/) fall back to the
                // default database name when DBName is empty, so they always get a connection.
                if (HttpContext.Current.Request.Url.AbsolutePath.Contains(".asmx") || HttpContext.Current.Request.Url.AbsolutePath.Contains("/WebServices/"))
                    {
                    string dbName = DBName;
                    if (dbName == "")
                        {
                        dbName = DatabasePodleParam.GetDefautlDbName();
                        }
                    db = DatabasePodleParam.Create(dbName);
                    setDb(db);
                    return db;
                    }
                else
                    {
                    string dbName = DBName;
                    if (dbName == "")
                        {
                        // A page request with no stored name returns null. Only an authenticated
                        // request is also logged through OnSessionLost; an anonymous one gets null
                        // silently.
                        if(HttpContext.Current.Request.IsAuthenticated)
                            {
                            OnSessionLost();
                            }
                        }
                    else
                        {
                        db = DatabasePodleParam.Create(dbName);
                        setDb(db);
                        return db;
                        }
                    }
                }
            else
                {
                // Outside a web context, a connection is rebuilt only when IsTestApp holds and the
                // process has the specific name checked here. The connection string then comes
                // from a web.config found by a relative path. Any other non-web process throws
                // DataException.
                if (IsTestApp && System.Diagnostics.Process.GetCurrentProcess().ProcessName == "Zdroje.vshost")
                    {
                    string diplomat_portal;
                    // diplomat_portal is filled through the out parameter and passed as the third
                    // argument to CreateDatabase.
                    string conn = DatabasePodleParam.GetDefaultConnectionString(@"..\..\..\ObveRia\web.config", out diplomat_portal);
                    if (!string.IsNullOrEmpty(conn))
                        {
                        db = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase("DATABASE", conn, diplomat_portal);
                        if (db != null)
                            {
                            setDb(db);
                            }
                        }
                    }
                else
                    {
                    throw new DataException("Odkaz na databázi není inicializován.");
                    }
                }
            // Null here means no connection could be built: a page request without a stored name,
            // or a test host whose connection string was empty.
            return db;
            }

        private static void OnSessionLost()
            {
            // Builds a diagnostic string (database name, user number, session state, process id
            // and uptime, page path), then throws and immediately catches it so it is logged. The
            // caller carries on, and RestoreDB returns null.
            string text = "";
            try
                {
                text = "?DatabaseLost=1&db=" + DBName + "&UserOsc=" + OsCisloAktUser.ToString();
                // Session can be null for handlers without session state, hence the explicit check
                // before reading IsNewSession.
                if (HttpContext.Current.Session == null)
                    {
                    text += "&Session=NULL";
                    }
                else
                    {
                    text = text + "&IsNewSession=" + (HttpContext.Current.Session.IsNewSession ? "1" : "0");
                    }
                Process currentProcess = Process.GetCurrentProcess();
                text = text + "&PID=" + currentProcess.Id.ToString();
                TimeSpan timeSpan = DateTime.Now - currentProcess.StartTime;
                text = text + "&Runtime=" + timeSpan.ToString();
                text = text + "&Page=" + HttpContext.Current.Request.Url.PathAndQuery;
                // Ampersands become comma separators so the logged message reads as a list. Any
                // exception raised while building the text is logged by the same catch.
                throw new Exception("Globals.DB is Null, " + text.Replace("&", ", "));
                }
            catch (Exception ex)
                {
                ExceptionUtility.LogProcess(ex, null);
                }
            }

        public static Microsoft.Practices.EnterpriseLibrary.Data.Database Db
            {
            get
                {
                // RestoreDB runs only when the session holds no connection. The result can still
                // be null on page requests that have no stored database name.
                Database db = (Database)SessionInfo.GetVariable(GlobalsKeySessions.Databaze.Key);

                if (db == null)
                    {
                    db = RestoreDB();
                    }

                return db;
                }
            set
                {
                setDb(value);
                }
            }

        private static void setDb(Microsoft.Practices.EnterpriseLibrary.Data.Database db)
            {
            // Clearing first ensures that ico_ext, DbJeOstra and the old name from a previous
            // database never survive a switch. Assigning null simply leaves the session
            // disconnected.
            ClearDb();

            if (db != null)
                {
                SessionInfo.SetVariable(GlobalsKeySessions.Databaze.Key, db);
                SessionInfo.SetVariable(GlobalsKeySessions.DatabazeName.Key, db.Name);
                // The ico is loaded eagerly after the connection is stored, so ICO usually finds
                // it in the session without a further lookup.
                string ico = ZjistiParMzdy.Get("ico");   // z param_mzdy.
                SessionInfo.SetVariable(GlobalsKeySessions.ico.Key, ico);
                }
            }

        /// <summary>
        /// True v pripade ze db je nastavena a neni null
        /// </summary>
        public static bool IsDbConected
            {
            get
                {
                // Checks the session only and never calls RestoreDB, unlike Db.
                return SessionInfo.GetVariable(GlobalsKeySessions.Databaze.Key) != null;
                }
            }

        /// <summary>
        /// Jméno databáze. A to i v případě, že HttpContext.Current == null.
        /// </summary>
        public static string DBName
            {
            get
                {
                var name = SessionInfo.GetVariable(GlobalsKeySessions.DatabazeName.Key);

                return name != null ? name.ToString() : string.Empty;
                }
            }

        public static bool DbJeOstra
            {
            get
                {
                // Defaults to true. The *REZIM_DB parameter is read once per session and
                // transformed by CodePassword(120).
                bool ostra = true;
                object ostra_var = SessionInfo.GetVariable(GlobalsKeySessions.DbJeOstra.Key);
                if (ostra_var == null)
                    {
                    string rezim_db = AlriDor.Funkce.Parametr_cti.Get("*REZIM_DB");
                    if (!string.IsNullOrEmpty(rezim_db))
                        {
                        rezim_db = rezim_db.CodePassword(120);
                        // The database counts as non-live only when the transformed text has at
                        // least two characters and does not start with "O:" in any case. For
                        // example, "o:x" gives true, "T:x" gives false, and a missing parameter
                        // gives true.
                        if (rezim_db != null && rezim_db.Length > 1)
                            {
                            ostra = (rezim_db.Substring(0, 2).ToUpper() == "O:");
                            }
                        }
                    // The result, including the default, is cached so the parameter is read only
                    // once until ClearDb removes the key.
                    SessionInfo.SetVariable(GlobalsKeySessions.DbJeOstra.Key, ostra);
                    }
                else
                    {
                    ostra = (bool)ostra_var;
                    }
                return ostra;
                }
            }

        public static RadkovePrava RadkovePrava
            {
            get
                {
                // Built lazily for the substitute when one is set, otherwise for the logged-in
                // user, through OsCisloAktUserNeboZastupovany.
                if (SessionInfo.GetVariable(GlobalsKeySessions.rad_prava.Key) == null)
                    {
                    CreateRadPrava(OsCisloAktUserNeboZastupovany);
                    }
                return (RadkovePrava)SessionInfo.GetVariable(GlobalsKeySessions.rad_prava.Key);
                }
            }

        public static DateTime AktObdobi
            {
            get
                {
                // Loaded once per session from Akt_obdobi.Get. Convert.ToDateTime also accepts a
                // stored string. The value is cleared by ClearAktObdobi and whenever
                // OsCisloAktUser changes.
                if (SessionInfo.GetVariable(GlobalsKeySessions.AktObdobi.Key) == null)
                    {
                    SessionInfo.SetVariable(GlobalsKeySessions.AktObdobi.Key, AlriDor.Funkce.Akt_obdobi.Get());
                    }
                return Convert.ToDateTime(SessionInfo.GetVariable(GlobalsKeySessions.AktObdobi.Key));
                }
            }

        public static void AktObdobi_Refresh(int id_podniku)
            {
            // Overwrites the session period with the period of the given company id. The 0 is
            // passed through unchanged to ObdobiPodniku.
            SessionInfo.SetVariable(GlobalsKeySessions.AktObdobi.Key, AlriDor.Obecne.ViceIco.ObdobiPodniku(id_podniku, 0));
            }
        public static void ClearAktObdobi()
            {
            SessionInfo.RemoveVariable(GlobalsKeySessions.AktObdobi.Key);
            }


        public static DateTime AktObdobiDochazka
            {
            get
                {
                // Not cached: each read queries Dch_Uzaverka for the currently selected
                // OsCisloPomer. Only a value later than DateTime.MinValue counts as found.
                DateTime aktObdobi = Dch_Uzaverka.GetAktObdobi(Globals.OsCisloPomer.OsCislo);
                if (aktObdobi > default(DateTime))
                    {
                    return aktObdobi;
                    }
                //došlo k chybě. zpráva to něco řekne uživateli
                Page p = HttpContext.Current?.CurrentHandler as Page;
                if (p != null)
                    {
                    // On the two attendance pages checked here, a missing period becomes a
                    // NoticeException. Elsewhere, and outside web requests, callers receive
                    // DateTime.MinValue and must check for it.
                    if (p.Request.Url.AbsoluteUri.Contains("d4.aspx") || p.Request.Url.AbsoluteUri.Contains("d3.aspx"))
                        {
                        int id_podniku = Obecne.ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloPomer.OsCislo);
                        // The message goes through ZmenaTextu with the company id as its {0}
                        // argument.
                        throw new NoticeException(WebControlHelperProxy.ZmenaTextu("Id podniku {0} nemá nastaveno docházkové období. Prosím nastavit v menu: Nastavení - Nastavení docházky - Pomůcky, záložka Nastavení výchozího docházkového období", id_podniku.ToString()));
                        }
                    }
                return default(DateTime);
                }
            }

        public static AlriDor.Systemizace.StrPracPom OsCisloPomer
            {
            get
                {
                // When nothing is stored, the getter returns a fresh StrPracPom without saving it,
                // so writing to that instance does not change the session; assigning through the
                // setter does.
                object prac_pom = SessionInfo.GetVariable(GlobalsKeySessions.GlobPracPom.Key);

                if (prac_pom != null)
                    {
                    return (AlriDor.Systemizace.StrPracPom)prac_pom;
                    }
                else
                    {
                    return new AlriDor.Systemizace.StrPracPom();
                    }
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.GlobPracPom.Key, value);
                // The setter also stores OsCislo on its own under GlobOsCislo, keeping both keys
                // in step.
                SessionInfo.SetVariable(GlobalsKeySessions.GlobOsCislo.Key, value.OsCislo);
                }
            }

        /// <summary>
        /// seznam OsCislo_Pomer, pro které mají být vráceny data
        /// </summary>
        public static ListOsCisloPomer OsCisloPomerSeznam
            {
            get
                {
                // Never returns null. A missing or null session entry yields a new empty list that
                // is not stored, so items added to it are lost unless the list is assigned back.
                ListOsCisloPomer retVal = new ListOsCisloPomer();
                object seznamPrac_pom = SessionInfo.GetVariable(GlobalsKeySessions.GlobSeznamOsCisloPomer.Key);
                if (seznamPrac_pom != null)
                    {
                    retVal = (ListOsCisloPomer)seznamPrac_pom;
                    }  //if(seznamPrac_pom != null)
                retVal = retVal == null ? new ListOsCisloPomer() : retVal;
                return retVal;

                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.GlobSeznamOsCisloPomer.Key, value);
                }
            }

        public static decimal OsCislo
            {
            get
                {
                return OsCisloPomer.OsCislo;
                }
            set
                {
                // Acts only when the number changes. It then resolves the relation with cislo_pom
                // -1 (valid today, else the last valid one) and reloads the workplace and centre
                // data.
                if (value != OsCisloPomer.OsCislo)
                    {
                    SetOsCisloPomer(value, -1);
                    }
                }
            }

        /// <summary>
        /// Změní hodnoty položek GlobOsCislo a GlobPracPom
        /// </summary>
        public static void SetOsCisloPomer(decimal os_cislo, short cislo_pom)
            {
            // Assigning through OsCisloPomer updates both GlobPracPom and GlobOsCislo together.
            OsCisloPomer = GetOsCisloPomer(os_cislo, cislo_pom);
            }

        /// <summary>
        /// Vrátí strukturu StrPracPom podle os_cislo a cislo_pom.
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <returns></returns>
        public static StrPracPom GetOsCisloPomer(decimal os_cislo, short cislo_pom)
            {
            // A negative cislo_pom with a positive os_cislo is replaced by the relation valid
            // today, or else by PosledniPlatnyPomer. For example, (1234, -1) with no relation
            // valid today takes the last valid one.
            if (cislo_pom < 0 && os_cislo > 0)
                {
                Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Today.Date, out cislo_pom);
                if (cislo_pom < 0)
                    {
                    cislo_pom = Prac_pom.PosledniPlatnyPomer(os_cislo, DateTime.Today.Date);
                    }
                }
            StrPracPom sp = new StrPracPom();
            sp.OsCislo = os_cislo;
            sp.CisloPom = cislo_pom;
            // Details are queried only when both numbers are usable. Otherwise the result carries
            // just the two numbers; for example, os_cislo 0 gives an otherwise empty StrPracPom.
            if ((cislo_pom >= 0) && (os_cislo > 0))
                {
                // The numbers are concatenated via ToString. The LEFT OUTER JOINs keep the
                // prac_pom row even when the workplace, centre or relation-type rows are missing,
                // leaving those fields to the GetNullOrData defaults.
                string sql_ = "SELECT p.id_pracmist, m.cis_pracmist, m.naz_pracmist, p.prac_str, s.nazev, p.druh_pom_j, p.druh_pom, d.vyznam FROM prac_pom p LEFT OUTER JOIN cis_druh_pom d ON d.uziv_druh = p.druh_pom_j LEFT OUTER JOIN stred s ON s.str = p.prac_str LEFT OUTER JOIN prac_mist m ON m.id_pracmist = p.id_pracmist WHERE p.os_cislo = " + os_cislo.ToString() + " AND p.cislo_pom = " + cislo_pom.ToString();
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql_))
                    {
                    // Only the first row is used. With no row, the detail fields keep their
                    // StrPracPom defaults.
                    if (dr.Read())
                        {
                        sp.IdPracmista = GetNullOrData.GetInt32(dr, "id_pracmist", 0);
                        sp.CisPracmist = GetNullOrData.GetString(dr, "cis_pracmist");
                        sp.NazevPracmista = GetNullOrData.GetString(dr, "naz_pracmist");
                        sp.PracStr = GetNullOrData.GetString(dr, "prac_str");
                        sp.NazPracStr = GetNullOrData.GetString(dr, "nazev");
                        sp.UzivDruh = GetNullOrData.GetString(dr, "druh_pom_j");
                        sp.SysDruh = GetNullOrData.GetString(dr, "druh_pom");
                        sp.VyznamDruh = GetNullOrData.GetString(dr, "vyznam");
                        }
                    }
                }
            return sp;
            }

        /// <summary>
        /// Globals.ICO
        /// </summary>
        public static string ICO
            {
            get
                {
                string ico = "";
                object ico_var = SessionInfo.GetVariable(GlobalsKeySessions.ico.Key);
                // For a missing or DBNull value, GetNullOrData.GetString is applied first. Only
                // when it returns null is ico read from param_mzdy and stored; a stored value is
                // returned through ToString.
                if (ico_var == null || DBNull.Value == ico_var)
                    {
                    ico = GetNullOrData.GetString(ico_var);
                    if (ico == null)
                        {
                        ico = ZjistiParMzdy.Get("ico");   // z param_mzdy. 
                        SessionInfo.SetVariable(GlobalsKeySessions.ico.Key, ico);
                        }
                    }
                else
                    {
                    ico = ico_var.ToString();
                    }
                return ico;
                }
            }

        /// <summary>
        /// Globals.ICO_EXT
        /// Jiný interní IČO uchovávané v param_mzdy.
        /// </summary>
        public static string ICO_EXT
            {
            get
                {
                string ico_ext = "";
                object ico_ext_var = SessionInfo.GetVariable(GlobalsKeySessions.ico_ext.Key);
                // Same lazy pattern as ICO, using the ico_ext item. setDb does not preload this
                // value, so the first read after a database switch runs the lookup.
                if (ico_ext_var == null || DBNull.Value == ico_ext_var)
                    {
                    ico_ext = GetNullOrData.GetString(ico_ext_var);
                    if (ico_ext == null)
                        {
                        ico_ext = ZjistiParMzdy.Get("ico_ext");
                        SessionInfo.SetVariable(GlobalsKeySessions.ico_ext.Key, ico_ext);
                        }
                    }
                else
                    {
                    ico_ext = ico_ext_var.ToString();
                    }
                return ico_ext;
                }
            }

        public static ADQuery ADPripojeni
            {
            get
                {
                object ad_pripojeni = SessionInfo.GetVariable(GlobalsKeySessions.ADPripojeni.Key);
                // Creates and connects one ADQuery per session on first use, then reuses it. If
                // Connect throws, nothing is stored and the next read tries again.
                if (ad_pripojeni == null || DBNull.Value == ad_pripojeni)
                    {
                    ADQuery ad = new ADQuery();
                    ad.Connect();
                    SessionInfo.SetVariable(GlobalsKeySessions.ADPripojeni.Key, ad);
                    return ad;
                    }
                else
                    {
                    return (ADQuery)ad_pripojeni;
                    }
                }
            }

        public static string Verze
            {
            get
                {
                try
                    {
                    // Reads /root/version from an embedded resource on every call. Any failure, or
                    // a missing element, yields an empty string.
                    XElement xeVersion = EmbeddedFile.GetXDocument("AlriDor.Resources.BuildInfo.xml").XPathSelectElement("/root/version");
                    if (xeVersion != null)
                        {
                        return xeVersion.Value;
                        }
                    }
                catch
                    {
                    }
                return string.Empty;
                }
            }

        public static string User
            {
            get
                {
                // Web requests read the session user name. WCF calls without an HTTP context use
                // the service security identity. Other processes use a stored string name, or else
                // the thread principal's name.
                if (HttpContext.Current != null)
                    {
                    object value = SessionInfo.GetVariable(GlobalsKeySessions.UserName.Key);
                    // Within a web request a missing name gives an empty string and never falls
                    // back to the thread identity.
                    return value == null ? string.Empty : value.ToString();
                    }
                else if (ServiceSecurityContext.Current != null)
                    {
                    return ServiceSecurityContext.Current.PrimaryIdentity.Name;
                    }
                else
                    {
                    var value = SessionInfo.GetVariable(GlobalsKeySessions.UserName.Key);
                    if (value is string)
                        {
                        return (string)value;
                        }
                    return Thread.CurrentPrincipal.Identity.Name;
                    }
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.UserName.Key, value);
                }
            }

        public static string UserNameExternal
            {
            get
                {
                // Returns null when nothing is set.
                return SessionInfo.GetVariable(GlobalsKeySessions.UserNameExternal.Key)?.ToString();
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.UserNameExternal.Key, value);
                }
            }

        public static string DbPlatformaString
            {
            get
                {
                string dbPlatform_ = null;
                try
                    {
                    // Null when no connection is stored in the session or when the platform lookup
                    // fails. Otherwise the platform string is upper-cased.
                    if (IsDbConected)
                        {
                        dbPlatform_ = DbPlatforma.GetPlatformaString().ToUpper();
                        }
                    }
                catch
                    {
                    }
                return dbPlatform_;
                }
            }

        public static ParDoch ParDochazky
            {
            get
                {
                object dbvalue = SessionInfo.GetVariable(GlobalsKeySessions.ParDoch.Key);
                // Loaded once per session. SetParDochazkyNull removes the value so the next read
                // reloads it.
                if (dbvalue == null)
                    {
                    dbvalue = ParametryDochazky.GetParametry();
                    SessionInfo.SetVariable(GlobalsKeySessions.ParDoch.Key, dbvalue);
                    }
                return (ParDoch)dbvalue;
                }
            }


        public static DochazkaStavZprac ZpracDochazky
            {
            get
                {
                var value = SessionInfo.GetVariable(GlobalsKeySessions.ZpracDochazky.Key);
                // Missing state yields a new unsaved DochazkaStavZprac, so changes to it persist
                // only when assigned back through the setter.
                if (value == null)
                    {
                    return new DochazkaStavZprac();
                    }
                else
                    {
                    return (DochazkaStavZprac)value;
                    }
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.ZpracDochazky.Key, value);
                }
            }


        public static DchKodyPar DchKody
            {
            get
                {
                // Kept in CacheInfo under "DchKody" rather than in the session, and loaded on the
                // first miss.
                object dchKodyObj = CacheInfo.GetItemFromCache("DchKody");
                if (dchKodyObj == null)
                    {
                    dchKodyObj = AlriDor.Dochazka.DchKodyPar.LoadParametrKodu();
                    CacheInfo.AddItemToCache("DchKody", dchKodyObj);
                    }
                return (DchKodyPar)dchKodyObj;
                }
            }

        public static decimal Zastupovany
            {
            get
                {
                var value = SessionInfo.GetVariable(GlobalsKeySessions.Zastupovany.Key);

                // 0 means no substitute. Convert.ToDecimal also accepts a stored value of another
                // numeric type or a numeric string.
                if (value == null)
                    {
                    return 0;
                    }
                else
                    {
                    return Convert.ToDecimal(value);
                    }
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.Zastupovany.Key, value);
                }
            }


        public static void SetParDochazkyNull()
            {
            SessionInfo.RemoveVariable(GlobalsKeySessions.ParDoch.Key);
            }

        public static decimal OsCisloAktUser
            {
            get
                {
                var value = SessionInfo.GetVariable(GlobalsKeySessions.os_cislo_akt_user.Key);

                // Returns 0 when nothing is stored or GetDecimal yields no value.
                if (value != null)
                    {
                    decimal? retVal = GetNullOrData.GetDecimal(value);
                    if (retVal.HasValue)
                        {
                        return retVal.Value;
                        }
                    }
                return 0;
                }
            set
                {
                // A changed number clears the cached period, so AktObdobi reloads for the new
                // user.
                if (value != OsCisloAktUser)
                    {
                    ClearAktObdobi();
                    }
                SessionInfo.SetVariable(GlobalsKeySessions.os_cislo_akt_user.Key, value);
                }
            }

        public static StrViceIcoInfo ViceIcoInfo
            {
            get
                {
                // A missing value yields a fresh StrViceIcoInfo. Changes persist only through the
                // setter, which is the route the OsCislaVPodnicich setter uses.
                var value = new StrViceIcoInfo();
                object aktViceIcoInfoObj = SessionInfo.GetVariable(GlobalsKeySessions.ViceIcoInfo.Key);
                if (aktViceIcoInfoObj != null)
                    {
                    value = (StrViceIcoInfo)aktViceIcoInfoObj;
                    }
                return value;
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.ViceIcoInfo.Key, value);
                }
            }

        public static bool IsViceIco
            {
            get
                {
                // Computed once and kept in CacheInfo. The result is true when *VICEICO is valid
                // today with the value "A"; otherwise it is true only when par_map has a company
                // id above 1.
                object ok_obj = CacheInfo.GetItemFromCache("IsViceIco");
                if (ok_obj == null)
                    {
                    // A null plati_od or plati_do leaves that end of the validity window open.
                    // Today's date is formatted by SqlPrikaz.ValueToString.
                    string sql = "SELECT hodnota FROM e_param WHERE polozka='*VICEICO' and (plati_od <= " + SqlPrikaz.ValueToString(DateTime.Today) + " or plati_od is null) and (plati_do is null or plati_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + ")";
                    // TrimEnd and ToUpper make "a " count the same as "A".
                    string vice_ico_platne = SqlPrikaz.ExecuteScalarString(sql, string.Empty).TrimEnd().ToUpper();
                    bool ok;
                    if (vice_ico_platne == "A")
                        {
                        ok = true;
                        }
                    else
                        {
                        sql = "SELECT MAX(id_podniku) FROM par_map";
                        // 1 is passed as the second argument of ExecuteScalarInt32. For example, a
                        // maximum id of 3 gives true and a maximum of 1 gives false.
                        ok = SqlPrikaz.ExecuteScalarInt32(sql, 1) > 1;
                        }
            
                    CacheInfo.AddItemToCache("IsViceIco", ok);
                    return ok;
                    }
                else
                    {
                    return (bool)ok_obj;
                    }
                }
			}

		/// <summary>
		/// seznam osobních čísel u všech podniků
		/// </summary>
		public static List<AlriDor.Obecne.StrOsCisloPodnik> OsCislaVPodnicich
			{
			get
				{
				List<AlriDor.Obecne.StrOsCisloPodnik> value = new List<AlriDor.Obecne.StrOsCisloPodnik>();
				// Reads the list held inside ViceIcoInfo and returns a new empty list when that
				// list is null.
				object aktSeznamOsCisel_obj = ViceIcoInfo.OsCislaVPodnicich;
				if(aktSeznamOsCisel_obj != null)
					{
					value = (List<AlriDor.Obecne.StrOsCisloPodnik>)aktSeznamOsCisel_obj;
					return value;
					}
				else
					{
					return value;
					}
				}
			set
				{
				// A null value is ignored. Otherwise the list goes into the ViceIcoInfo value,
				// which is then written back so the change reaches the session.
				if(value != null)
					{
					AlriDor.Obecne.StrViceIcoInfo struct_ = ViceIcoInfo;
					List<AlriDor.Obecne.StrOsCisloPodnik> val = value;
					if(val != new List<AlriDor.Obecne.StrOsCisloPodnik>())
						{
						struct_.OsCislaVPodnicich = val;
						ViceIcoInfo = struct_;
						}
					}
				}
			}

		/// <summary>
		/// Globals.OsCisloAktUserNeboZastupovany (více ico)
		/// </summary>
		public static decimal OsCisloAktUserNeboZastupovany
            {
            get
                {
                // A positive Zastupovany takes precedence. For example, Zastupovany 0 with
                // logged-in user 1234 gives 1234.
                if (Zastupovany > 0)
                    {
                    return Zastupovany;
                    }
                else
                    {
                    return OsCisloAktUser;
                    }
                }
            }

        /// <summary>
        /// os_cislo_zastupovany (více ico)
        /// </summary>
        public static decimal OsCisloNeboZastupovany
            {
            get
                {
                // Same precedence as above, but the fallback is the selected OsCislo instead of
                // the logged-in user.
                if (Zastupovany > 0)
                    {
                    return Zastupovany;
                    }
                else
                    {
                    return OsCislo;
                    }
                }
            }

        public static bool SuperUser
            {
            get
                {
                var value = SessionInfo.GetVariable(GlobalsKeySessions.admin_je.Key);
                // False unless admin_je holds true.
                return value != null && (bool)value;
                }
            }

        public static string IkonaZakazanehoPristupu
            {
            get
                {
                return "~/Images/RighsRestrictedHS.png";
                }
            }

        public static bool IsExternalUser
            {
            get
                {
                object je_ext = SessionInfo.GetVariable(GlobalsKeySessions.IsExternalUser.Key);
                // False unless a true value is stored.
                return je_ext != null && ((bool)je_ext);
                }
            set
                {
                SessionInfo.SetVariable("IsExternalUser", value);
                }
            }

        public static bool IsTestApp
            {
            get
                {
                // A build number of 0 in the executing assembly's version counts as a test build.
                // RestoreDB depends on this for non-web connections.
                return Assembly.GetExecutingAssembly().GetName().Version.Build == 0;
                }
            }

        /// <summary>
        /// True pro testovací a vývojové instance
        /// </summary>
        public static bool IsDevelopMode
            {
            get
                {
                // Reports only whether a debugger is attached to the current process.
                return System.Diagnostics.Debugger.IsAttached;
                }
            }

        public static bool IsDesignMode
            {
            get
                {
                // Decided only by the current process name.
                return Process.GetCurrentProcess().ProcessName == "devenv";
                }
            }

        /// <summary>
        /// Aktuální kód měny v databázi
        /// </summary>
        public static string KodMeny
            {
            get
                {
                string kod_meny = "";
                object kod_meny_var = SessionInfo.GetVariable(GlobalsKeySessions.KodMeny.Key);
                // Same lazy pattern as ICO, reading the "mena" item from param_mzdy.
                if (kod_meny_var == null || DBNull.Value == kod_meny_var)
                    {
                    kod_meny = GetNullOrData.GetString(kod_meny_var);
                    if (kod_meny == null)
                        {
                        kod_meny = ZjistiParMzdy.Get("mena");   // z param_mzdy. 
                        SessionInfo.SetVariable(GlobalsKeySessions.KodMeny.Key, kod_meny);
                        }
                    }
                else
                    {
                    kod_meny = kod_meny_var.ToString();
                    }
                return kod_meny;
                }
            }

        public static string CastkaFormat
            {
            get
                {
                // Only "CZK" gets the format without decimals. Any other code, including an empty
                // one, gets two decimals.
                if (KodMeny == "CZK")
                    {
                    return "# ##0";
                    }
                return "# ##0.00";
                }
            }

        public static bool JenPrimiPodrizeni
            {
            get
                {
                object primiPod = SessionInfo.GetVariable("JenPrimiPodrizeni");
                // False unless a true value is stored under the name read here.
                return primiPod != null && ((bool)primiPod);
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.JenPrimiPodrizeni.Key, value);
                }
            }

        public static bool JenHlavniPracPomery
            {
            get
                {
                object jenHlavni = SessionInfo.GetVariable("JenHlavniPracPomery");
                // False unless a true value is stored under the name read here.
                return jenHlavni != null && ((bool)jenHlavni);
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.JenHlavniPracPomery.Key, value);
                }
            }

        public static bool VyjmoutMimoevStav
            {
            get
                {
                object value = SessionInfo.GetVariable(GlobalsKeySessions.VyjmoutMimoevStav.Key);
                // False unless a true value is stored.
                return value != null && ((bool)value);
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.VyjmoutMimoevStav.Key, value);
                }
            }

        /// <summary>
        /// povolen experimentální překlad dat z portálu
        /// </summary>
        public static bool PrekladDat
            {
            get
                {
                // Enabled only when the parameter equals lowercase "a" exactly, because string ==
                // compares ordinally and case-sensitively.
                return Parametry.ParametrCti("PřekladDat") == "a";
                }
            }
        public static bool PrekladGenerovaniSlovniku
            {
            get
                {
                object value = SessionInfo.GetVariable(GlobalsKeySessions.PrekladGenerovaniSlovniku.Key);
                // False unless a true value is stored.
                return value != null && ((bool)value);
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.PrekladGenerovaniSlovniku.Key, value);
                }
            }


        public static bool RAActive(string as_raidentifikace)
            {
            // Delegates to the cached RA_keys instance returned by the RA property.
            return RA.IsRAActive(as_raidentifikace);
            }


        public static RA_keys RA
            {
            get
                {
                // One RA_keys instance is created on the first read and kept in CacheInfo under
                // "raa_rozsireni".
                object raa_roz = CacheInfo.GetItemFromCache("raa_rozsireni");
                if (raa_roz == null)
                    {
                    RA_keys ks = new RA_keys();
                    CacheInfo.AddItemToCache("raa_rozsireni", ks);
                    return ks;
                    }
                else
                    {
                    return (RA_keys)raa_roz;
                    }
                }
            }

        /// <summary>
        /// Zjistí, zda byl program spuštěn přímo - nikoli v prohlížeči
        /// </summary>
        /// <returns></returns>
        public static bool IsDesktopApp()
            {
            //název procesu pro klienta je Main.exe, v aplikaci PrintWorker je to PB125.exe
            if (!IsWebApp())
                {
                // ModuleName includes the file extension, so the comparison is against full file
                // names, ignoring case. Web requests always give false.
                string procesName = Process.GetCurrentProcess().MainModule.ModuleName;
                if (procesName.Equals("Main.exe", StringComparison.InvariantCultureIgnoreCase) ||
                    procesName.Equals("PB125.exe", StringComparison.InvariantCultureIgnoreCase))
                    return true;
                }
            return false;
            }

        /// <summary>
        /// Zjistí, zda je program spuštěn v APServeru (ASS)
        /// </summary>
        /// <returns></returns>
        public static bool IsAS()
            {
            // Web requests always give false. The service-host process name counts only while a
            // debugger is attached, and the server module name counts in any case.
            if (!IsWebApp())
                {
                string procesName = Process.GetCurrentProcess().MainModule.ModuleName;
                if (procesName.Equals("ASServer.exe", StringComparison.InvariantCultureIgnoreCase) ||
                    (IsDevelopMode && procesName.Equals("WcfSvcHost.exe", StringComparison.InvariantCultureIgnoreCase)))
                    return true;
                }
            return false;
            }

        public static AlriDor.Uzivatele.Uzivatel UzivatelInfo
            {
            get
                {
                // Returns null when nothing is stored.
                object value = SessionInfo.GetVariable(GlobalsKeySessions.UzivatelInfo.Key);
                if (value == null)
                    {
                    return null;
                    }
                else
                    {
                    return (AlriDor.Uzivatele.Uzivatel)value;
                    }
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.UzivatelInfo.Key, value);
                }

            }


        public static bool IsZakaznikExpired
            {
            get
                {
                // Reads the static field, so setting the value affects every session in the
                // process.
                return _isZakaznikExpired;
                }
            set
                {
                _isZakaznikExpired = value;
                }
            }

        public static int[] Role
            {
            get
                {
                // Returns an empty array, never null, when no roles are stored.
                object role = SessionInfo.GetVariable(GlobalsKeySessions.Role.Key);
                if (role == null)
                    return new int[0];
                else
                    return (int[])role;
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.Role.Key, value);
                }

            }

        public static string RolePoVystupu
            {
            get
                {
                // Null when nothing is stored. A stored value that is not a string makes the cast
                // throw InvalidCastException.
                return (string)SessionInfo.GetVariable(GlobalsKeySessions.RolePoVystupu.Key);
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.RolePoVystupu.Key, value);
                }
            }

        public static bool DocasneHeslo
            {
            get
                {
                // False when nothing is stored.
                object role = SessionInfo.GetVariable(GlobalsKeySessions.DocasneHeslo.Key);
                if (role == null)
                    return false;
                else
                    return (bool)role;
                }
            set
                {
                SessionInfo.SetVariable(GlobalsKeySessions.DocasneHeslo.Key, value);
                }
            }

        public static bool OsCisloJeCitlivyUdaj
            {
            get
                {
                // True only for one specific customer code, and only while no debugger is
                // attached.
                return Zakaznik.IsCurrent("JALRITOR") && !System.Diagnostics.Debugger.IsAttached;
                }
            }

        public static int PrihlPredNastupem
            {

            get
                {
                // Read from the application settings on every call, defaulting to 0.
                return AppConfiguration.GetAppSetting<int>("PrihlaseniPredNastupem", 0);

                }
            }

        public static bool IsMobilClient()
            {
            String s = null;

            // The header is read only inside a WCF web operation. A true result needs the trimmed
            // header to equal lowercase "a".
            WebOperationContext context = WebOperationContext.Current;
            if (context != null)
                {
                s = context.IncomingRequest.Headers.Get("KSMobilClient");
                }
            if (s.SafeTrim() == "a") return true;
            return false;
            }

		/// <summary>
		/// MSSQL krokování
		/// 
		/// </summary>
		public static MSSQLKrokovaniSeance MSSQLKrokovaniSeance
			{
			get
				{
				// A missing value yields a new unsaved instance. MSSQLKrokovaniSeanceClose removes
				// the stored one.
				object value = SessionInfo.GetVariable("MSSQLKrokovaniSeance");

				if(value != null)
					{
					return (MSSQLKrokovaniSeance)value;
					}
				else
					{
					return new MSSQLKrokovaniSeance();
					}
				}
			set
				{
				SessionInfo.SetVariable("MSSQLKrokovaniSeance", value);
				}
			}

		/// <summary>
		/// MSSQL krokování
		/// </summary>
		public static void MSSQLKrokovaniSeanceClose()
			{
			SessionInfo.RemoveVariable("MSSQLKrokovaniSeance");
			}

		/// <summary>
		/// Backed by a plain static field rather than session state, so it is shared across the
		/// process and stays null until something assigns it.
		/// </summary>
		public static ConcurrentDictionary<string,string> SessionList
			{
			get 
				{ return _sessions; }
			set 
				{ _sessions = value; }
			}

		private static ConcurrentDictionary<string,string> _sessions;
    }
    }
