/*
 * Wraps access to Active Directory through System.DirectoryServices. Connect resolves one or more
 * LDAP search roots from application settings or parameters, binds them with a service account,
 * and keeps them in CurrentDirEntries together with the credentials and server name. The lookup
 * methods search every root in order with DirectorySearcher, combining the login or number
 * attribute with the optional UserFilter. Manager, AttrName_Zastupce and group relations are built
 * on top of those lookups. Numbers stored in AD in formatted text are converted to decimals and
 * back using per-id_podniku format strings read from e_param. Connect must run before any lookup,
 * because all later calls use the roots and credentials it stores, and DisConnect releases them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlriDor.Data;
using System.DirectoryServices;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using AlriDor.Funkce;
using AlriDor.Diagnostics;

namespace AlriDor.AD
{
    /// <summary>
    /// Třída zajišťuje přístup k AD
    /// </summary>
    public class ADQuery
    {
        //ob.
        #region ob.
        /// <summary>
        /// Objekt (Uživatel - přesněji DirectoryEntry) nalezený v Active Directory
        /// </summary>
        protected List<DirectoryEntry> CurrentDirEntries { get; set; }

        /// <summary>
        /// Uživatelské jméno pro připojení do AD
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Heslo pro připojení do AD
        /// </summary>
        public string Password { get; protected set; }

        /// <summary>
        /// Název AD Serveru, ke kterému jsme připojeni
        /// </summary>
        public string ServerName { get; protected set; }

        /// <summary>
        /// Typy autentifikace používané při připojení do AD
        /// </summary>
        public AuthenticationTypes AuthenticationType
        {
            // Recomputed on every read from the ad_auth_type setting: "secure" gives Secure,
            // "basic" gives None, and any other value throws. ServerBind is added whenever
            // ServerName is non-empty, so the value read after Connect has parsed a server out of
            // the path differs from the one read before.
            get
            {
                AuthenticationTypes value;

                string auth = AppConfiguration.GetAppSetting<string>("ad_auth_type", "secure");
                if (auth == "secure")
                {
                    value = AuthenticationTypes.Secure; //Specifies that the client requests secure authentication. 
                }
                else if (auth == "basic")
                {
                    value = AuthenticationTypes.None; //none
                }
                else
                    throw new Exception("Chybná hodnota parametru ad_auth_type v souboru web.config");

                if (!string.IsNullOrEmpty(ServerName))
                    value |= AuthenticationTypes.ServerBind;

                return value;
            }
        }

        /// <summary>
        /// Název atributu v AD s osobním číslem
        /// </summary>
        public static string AttrName_OsCis
        {
            // Desktop builds take the attribute name from the AD_AttrNameOsc parameter and throw
            // if it is empty. Other builds require the ad_atr_os_cislo_user setting. Nothing is
            // cached, so each search that uses the name reads its source again.
            get
            {
                if (Globals.IsDesktopApp())
                {
                    string s = Parametr_cti.Get("AD_AttrNameOsc");
                    if (string.IsNullOrEmpty(s))
                        throw new Exception("Není zadán rozšiřující parametr AD_AttrNameOsc");
                    else
                        return s;
                }
                else
                    return AppConfiguration.GetRequiredAppSetting<string>("ad_atr_os_cislo_user");
            }
        }

        /// <summary>
        /// Returns the AD_OscFormat parameter for the given id_podniku and the current
        /// Globals.AktObdobi, falling back to "0" when it is missing. The same string is used as a
        /// .NET numeric format in OsCisloToFormatedOsCislo and as the pattern parsed by
        /// formatedStringToDecimal; "0" means a plain integer in both.
        /// </summary>
        public static string OscFormatProPodnik(int id_podniku)
        {
            string s = Parametr_cti.Get("AD_OscFormat", Globals.AktObdobi, id_podniku);
            if (string.IsNullOrEmpty(s))
                s = "0";

            return s;
        }
        
        /// <summary>
        /// Název atributu v AD se zástupcem
        /// </summary>
        public string AttrName_Zastupce
        {
            // Optional. Null or empty makes KymJeZastupovan return -1 and KohoZastupuje return an
            // empty array without any search.
            get
            {
                return AppConfiguration.GetAppSetting<string>("ad_atr_os_cislo_zastupce", null);
            }
        }

        /// <summary>
        /// Název atributu v AD s přihlašovacím jménem
        /// </summary>
        public string AttrName_Login
        {
            // Desktop builds always use sAMAccountName. Other builds read ad_atr_login with
            // sAMAccountName as the default and throw if that yields an empty name. Several
            // methods compare this value with "sAMAccountName" to decide whether a NetBIOS domain
            // prefix is added to logins.
            get
            {
                string attrName = "sAMAccountName";
                if (!Globals.IsDesktopApp())
                {
                    attrName = AppConfiguration.GetAppSetting<string>("ad_atr_login", "sAMAccountName");
                    if (string.IsNullOrEmpty(attrName))
                    {
                        throw new Exception("Chybná hodnota parametru ad_atr_login v souboru web.config");
                    }
                }
                return attrName;
            }
        }

        /// <summary>
        /// Filtr (LDAP výraz) přidávaný k dotazům při hledání uživatelů v AD, např. (memberOf=CN=Skupina,DC=firma,DC=example).
        /// Pokud je zadán, uživatel, který filtru nevyhovuje, v AD nalezen není a nemůže se tak ani přihlásit.
        /// </summary>
        public string UserFilter
        {
            get
            {
                // Inserted verbatim after the main term in the user filters built with
                // string.Format, so it must be a complete parenthesised LDAP expression. A null
                // value formats as nothing and adds no condition.
                return AppConfiguration.GetAppSetting<string>("ad_user_filter", null);
            }
        }

        /// <summary>
        /// Filtr definuje, který z nalezených uživatelů je primární (má v hlavní knize FP), ostatní jsou jen zastupočící (nemají v 
        /// hlavni knize FP).
        /// Formát je (znak&(jménoAtributu=hodnotaAtributu)), pro více filtrů (znak|(jménoAtributu=hodnotaAtributu)(jménoAtributu=hodnotaAtributu2))
        /// </summary>
        public string PrimaryAccountFilter
        {
            get
            {
                // Read from AD_prim_account for the current period with id 0. An empty value is
                // allowed; anything else must start with "(" and end with ")", because
                // GetUserbyOsCis appends it as one more conjunct inside its (&...) filter.
                string s = Parametr_cti.Get("AD_prim_account", Globals.AktObdobi, 0);
                if (!string.IsNullOrEmpty(s) && ((!s.StartsWith("(")) || (!s.EndsWith(")"))))
                    throw new Exception("Filtrovací výraz v rozšiřujícím parametru AD_prim_account musí být v kulatých závorkách!");

                return s;
            }
        }
        #endregion ob.

        //f.připojení do AD
        #region f.připojení do AD

        /// <summary>
        /// Připojení k AD
        /// </summary>
        /// <param name="path"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Connect(string path, string userName, string password)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "Connect(string path, string userName, string password) start");

            // All connection state is reset first. A failed call therefore leaves empty
            // credentials and a fresh, possibly partial list of roots instead of the previous
            // connection.
            UserName = "";
            Password = "";
            ServerName = "";
            CurrentDirEntries = new List<DirectoryEntry>();

            // An empty path binds to the domain of the current security context through
            // Domain.GetCurrentDomain. A failure there is rethrown as ADQueryException carrying
            // the original message and exception type name.
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                    CurrentDirEntries.Add(domain.GetDirectoryEntry());
                }
                catch (Exception ex)
                {
                    throw new ADQueryException("Při připojování k ACTIVE DIRECTORY došlo k chybě: " + ex.Message + " (" + ex.GetType().Name + ")", ex.InnerException);
                }
            }
            else if (path.Split(';').Length > 0)
            {
                // Each ';'-separated path becomes its own search root, kept in the given order,
                // which is also the order lookups try them. ServerName is overwritten for each
                // path, so it ends with the server of the last path, or empty if that path names
                // none. It is set here, before the loop below reads AuthenticationType, so that
                // ServerBind is included.
                foreach (string sourcepath in path.Split(';'))
                {
                    CurrentDirEntries.Add(new DirectoryEntry(sourcepath));
                    string server, domain, top_ou;
                    ParseLdapPath(sourcepath, out server, out domain, out top_ou);
                    ServerName = server;
                }
            }

            UserName = userName;
            Password = password;

            // Every root is bound with the same credentials. RefreshCache forces the real LDAP
            // bind, and reading Guid fails if the object cannot be retrieved. The first failure
            // aborts the whole connect with an ADQueryException naming that path, so true is
            // returned only when every root was reached.
            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                try
                {
                    entry.AuthenticationType = AuthenticationType;
                    entry.Username = userName;
                    entry.Password = password;
                    entry.RefreshCache();
                    object obj = entry.Guid; //getter of property throw exception if object cannot be retrieved
                }
                catch (Exception ex)
                {
                    throw new ADQueryException("Při připojování k ACTIVE DIRECTORY k objektu " + entry.Path + " došlo k chybě: " + ex.Message + " (" + ex.GetType().Name + ")", ex.InnerException);
                }
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "Connect(string path, string userName, string password) end");
            return true;
        }

        /// <summary>
        /// Sestaví LDAP path ze zadaných parametrů server, domain a top_ou.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="domain"></param>
        /// <param name="top_ou"></param>
        /// <returns></returns>
        protected static string PrepareLdapPath(string server, string domain, string top_ou)
        {
            // Returns an empty string when domain is empty; server and top_ou are then ignored.
            string path = String.Empty;
            if (!String.IsNullOrEmpty(domain))
            {
                // Strip "LDAP://" prefix from domain if it is set
                if (domain.ToUpper().StartsWith("LDAP://"))
                {
                    domain = domain.Substring(7);
                }
                // oddělení serveru zadaného před doménou (server/doména)
                if (domain.IndexOf("/") > 0)
                {
                    server = domain.Substring(0, domain.IndexOf("/"));
                    domain = domain.Substring(domain.IndexOf("/") + 1);
                }

                // Change domain from xxxx.yyy to DC=xxxx,DC=yyy
                if (domain.ToUpper().IndexOf("=") < 0)
                {
                    domain = "DC=" + domain.Replace(".", ",DC=");
                }
                // Format OU path
                if (!String.IsNullOrEmpty(top_ou))
                {
                    // A bare "Users" in any case maps to the built-in CN=Users container, which is
                    // not an OU.
                    if (top_ou.ToUpper().Equals("USERS"))
                    {
                        top_ou = "CN=" + top_ou;
                    }
                    else
                    {
                        // Slash-separated OU names are listed from the top down and reversed into
                        // DN order, because each new OU is prefixed to the result. "Sales/Europe"
                        // gives "OU=Sales" after the first step and "OU=Europe,OU=Sales" after the
                        // second. A value already containing "=" is used as written.
                        if (top_ou.ToUpper().IndexOf("=") < 0)
                        {
                            string[] oulist = top_ou.Split('/');
                            top_ou = "";
                            for (int i = 0; i < oulist.Length; i++)
                            {
                                if (top_ou.Length > 0)
                                {
                                    top_ou = "," + top_ou;
                                }
                                top_ou = "OU=" + oulist[i] + top_ou;
                            }
                        }
                    }
                }

                path = "LDAP://";
                if (!String.IsNullOrEmpty(server))
                {
                    path = path + server + "/";
                }
                if (!String.IsNullOrEmpty(top_ou))
                {
                    path = path + top_ou + ",";
                }
                path += domain;
            }
            return path;
        } //PrepareLdapPath

        /// <summary>
        /// Provede transformaci z client path do server, domain a top_ou.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="server"></param>
        /// <param name="domain"></param>
        /// <param name="top_ou"></param>
        protected static void ParseLdapPath(string path, out string server, out string domain, out string top_ou)
        {
            // All outputs start empty, so an empty path yields three empty strings.
            server = string.Empty;
            domain = string.Empty;
            top_ou = string.Empty;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            path = path.Substring(path.IndexOf("//") + 2);
            //kontrola, jestli je v cestě zadaný server
            int pos = path.IndexOf("/");
            // A slash after at least one character separates the server. In the example, server
            // becomes "dc1" and the rest becomes "OU=Sales,DC=firma,DC=example".
            if (pos > 0)
            {
                server = path.Substring(0, pos);
                path = path.Substring(pos + 1);
            }
            // Components are split at commas and sorted by prefix, each group keeping its original
            // order. DC= parts form domain ("DC=firma,DC=example"), and every other part,
            // including CN=, goes to top_ou ("OU=Sales").
            foreach (string item in path.Split(','))
            {
                if (item.ToUpper().StartsWith("DC="))
                {
                    if (domain.Length > 0)
                        domain = domain + ",";
                    domain = domain + item;
                }
                else
                {
                    if (top_ou.Length > 0)
                        top_ou = top_ou + ",";
                    top_ou = top_ou + item;
                }
            }


        } //ParseLdapPath

        /// <summary>
        /// Stará se o vypátrání informací pro připojení k AD. Tyto informace získá v závislosti na ks_as nebo ks_desktop.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public static void GetConnectString(out string path, out string userName, out string password)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetConnectString() start");
            path = string.Empty;
            userName = string.Empty;
            password = string.Empty;
            // Desktop builds read parameters through Parametr_cti and build the path with
            // PrepareLdapPath; other builds read the application settings. Missing required values
            // throw, and ConnectStringIsReady turns that into false.
            if (Globals.IsDesktopApp())
            {
                string domain = Parametr_cti.Get("AD_DOMAIN");
                if (string.IsNullOrEmpty(domain))
                    throw new Exception("Není zadán rozšiřující parametr AD_DOMAIN");

                string topou = Parametr_cti.Get("AD_TopOU");
                if (!string.IsNullOrEmpty(topou) && topou.Contains(";"))
                {
                    foreach (string ou in topou.Split(new char[] { ';' }))
                    {
                        if (path.Length > 0)
                            path = path + ";";
                        path = path + PrepareLdapPath(string.Empty, domain, ou);
                    }
                }
                else
                {
                    path = PrepareLdapPath(string.Empty, domain, topou);
                }
                userName = Parametr_cti.Get("AD_USER");
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Není zadán rozšiřující parametr AD_USER");
                // The stored value is passed through HashAndCrypto.CodePassword before use. An
                // empty stored value throws before that call.
                password = Parametr_cti.Get("*AD_PASS");
                if (string.IsNullOrEmpty(password))
                    throw new Exception("Není uloženo heslo pro Active Directory");
                if (!string.IsNullOrEmpty(password))
                    password = HashAndCrypto.CodePassword(password, 24);
            }
            else
            {
                string p = AppConfiguration.GetRequiredAppSetting<string>("ad_connect_string");
                string pto = AppConfiguration.GetAppSetting<string>("ad_search_in", string.Empty);
                if (!string.IsNullOrEmpty(pto) && pto.Contains(";"))
                {
                    string server, domain, top_ou;
                    ParseLdapPath(p, out server, out domain, out top_ou);
                    foreach (string ou in pto.Split(new char[] { ';' }))
                    {
                        if (path.Length > 0)
                            path = path + ";";
                        path = path + "LDAP://";
                        if (!string.IsNullOrEmpty(server))
                        {
                            path = path + server + "/";
                        }
                        path = path + ou + ",";
                        if (!string.IsNullOrEmpty(top_ou))
                        {
                            path = path + top_ou + ",";
                        }
                        path = path + domain;
                    }
                }
                else
                {
                    path = p;
                }
                // ad_user and ad_password are both required settings here, and the password is
                // used as read.
                userName = AppConfiguration.GetRequiredAppSetting<string>("ad_user");
                password = AppConfiguration.GetRequiredAppSetting<string>("ad_password");
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetConnectString() end");
        }

        /// <summary>
        /// Metoda vrací true při úspěšném vypátrání parametrů pro připojení k AD.
        /// </summary>
        /// <returns></returns>
        public static bool ConnectStringIsReady()
        {
            string path = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;
            // Any exception, such as a missing required parameter, is reported as false instead of
            // propagating. An empty path, user name or password also gives false. No connection is
            // attempted.
            try
            {
                GetConnectString(out path, out userName, out password);
            }
            catch (Exception)
            {
                return false;
            }
            return (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password));
        }

        /// <summary>
        /// Vrací true při úspěšném připojení k AD.
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "Connect() start");
            string path = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;
            // Reads the connection values and hands them to Connect(path, userName, password),
            // whose ADQueryException reaches the caller unchanged.
            GetConnectString(out path, out userName, out password);


            bool res = Connect(path, userName, password);
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "Connect() end");
            return res;
        } //Connect
        #endregion f.připojení do AD


        /// <summary>
        /// Odpojení od AD
        /// </summary>
        public void DisConnect()
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "DisConnect() start");
            // Only the credentials and the directory entries are released. CurrentDirEntries still
            // holds the disposed entries and ServerName keeps its value, so Connect has to run
            // again before another lookup. The list is created by Connect, so this call also
            // expects Connect to have run.
            UserName = null;
            Password = null;
            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                if (entry != null)
                {
                    entry.Close();
                    entry.Dispose();
                }
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "DisConnect() end");
        }   
     
        //f.uživatel
        #region f.uživatel

        /// <summary>
        /// Ošetří znaky se speciálním významem v hodnotě vkládané do LDAP filtru.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                // Each character with a special meaning in an LDAP filter is replaced by a
                // backslash and its two-digit hex code. For example, "a*b(c)" becomes
                // "a\2ab\28c\29" and is matched literally instead of acting as a wildcard or
                // closing the term.
                switch (ch)
                {
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        } //EscapeLdapFilterValue

        /// <summary>
        /// Ziskani DirecoryEntry je tu podle uživatelksého jména.
        /// </summary>
        /// <param name="as_Login"></param>
        /// <returns></returns>
        public DirectoryEntry GetUserbyLogin(string as_Login)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserbyLogin(string as_Login) start");
            int index = as_Login.IndexOf("\\");
            if (index > 0)
            {
                if (index < as_Login.Length)
                {
                    as_Login = as_Login.Substring(index + 1);
                }
                else
                    throw new ADQueryException(string.Format("Login {0} neobsahuje jméno uživatele.", as_Login));
            }

            SearchResult result = null;
            // With the default attribute and no UserFilter the filter reads
            // (&(objectClass=user)(sAMAccountName=user1)). Only the login value is escaped;
            // UserFilter is inserted as written.
            string ls_Query = string.Format("(&(objectClass=user)({0}={1}){2})", AttrName_Login, EscapeLdapFilterValue(as_Login), UserFilter);

            // Roots are searched in the order Connect stored them, and the first root with a match
            // wins. A login present under two roots therefore resolves to the one listed first.
            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                {
                    DirectorySearcher ds = new DirectorySearcher(entry);
                    ds.Filter = ls_Query;
                    ds.SearchScope = SearchScope.Subtree;
                    result = ds.FindOne();
                    if (result != null)
                        break;
                }
            }

            // No match under any root throws, so the method either returns an entry or raises
            // ADQueryException with the failing filter in the message.
            if (result == null)
            {
                throw new ADQueryException(string.Format("Uživatel s loginem {0} nenalezen. V AD nenalezeno {1}", as_Login, ls_Query));
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserbyLogin(string as_Login) end");
            return result.GetDirectoryEntry();

        } //GetUserbyLogin

        /// <summary>
        /// Ziskani DN podle uživatelksého jména.
        /// </summary>
        /// <param name="as_Login"></param>
        /// <returns></returns>
        public string GetUserDNbyLogin(string as_Login)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserDNbyLogin(string as_Login) start");
            // Same login normalisation and search as GetUserbyLogin. Only the distinguishedName of
            // the first match is returned, read from the search result without binding to the
            // object.
            int index = as_Login.IndexOf("\\");
            if (index > 0)
            {
                if (index < as_Login.Length)
                {
                    as_Login = as_Login.Substring(index + 1);
                }
                else
                    throw new ADQueryException(string.Format("Login {0} neobsahuje jméno uživatele.", as_Login));
            }

            SearchResult result = null;
            string ls_Query = string.Format("(&(objectClass=user)({0}={1}){2})", AttrName_Login, EscapeLdapFilterValue(as_Login), UserFilter);

            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                {
                    DirectorySearcher ds = new DirectorySearcher(entry);
                    ds.Filter = ls_Query;
                    ds.SearchScope = SearchScope.Subtree;
                    result = ds.FindOne();
                    if (result != null)
                        break;
                }
            }


            if (result == null)
            {
                throw new ADQueryException(string.Format("Uživatel s loginem {0} nenalezen. V AD nenalezeno {1}", as_Login, ls_Query));
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserDNbyLogin(string as_Login) end");
            return result.Properties["distinguishedName"][0].ToString();

        } //GetUserDNbyLogin


        /// <summary>
        /// Ziskani DirecoryEntry je tu podle distinguishedName uživatele.
        /// </summary>
        /// <param name="as_DN"></param>
        /// <returns></returns>
        public DirectoryEntry GetUserbyDN(string as_DN)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserbyDN(string as_DN) start");
            SearchResult result = null;

            // The DN is placed into the filter as written, together with UserFilter, so a user
            // outside that filter is reported as not found. The searcher is disposed after each
            // root.
            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                {
                    using (DirectorySearcher ds = new DirectorySearcher(entry))
                    {
                        ds.Filter = string.Format("(&(objectClass=user)(distinguishedName={0}){1})", as_DN, UserFilter);
                        ds.SearchScope = SearchScope.Subtree;
                        result = ds.FindOne();
                        if (result != null)
                            break;
                    }
                }
            }

            if (result == null)
            {
                throw new ADQueryException(string.Format("Uživatel s distinguishedName {0} nenalezen.", as_DN));
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserbyDN(string as_DN) end");
            return result.GetDirectoryEntry();
        } //GetUserbyDN

        /// <summary>
        /// Ziskani DirectoryEntry je tu podle osobního čísla uživatele.
        /// </summary>
        /// <param name="adc_oscislo"></param>
        /// <param name="usePrimAccountFilter"></param>
        /// <returns></returns>
        public DirectoryEntry GetUserbyOsCis(decimal adc_oscislo, bool usePrimAccountFilter = false)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserbyOsCis(decimal adc_oscislo) start");
            // When the number equals Globals.OsCisloAktUser, the lookup goes by Globals.User
            // through GetUserbyLogin. In that case neither the number attribute nor
            // usePrimAccountFilter is used.
            if (adc_oscislo == Globals.OsCisloAktUser)
                return this.GetUserbyLogin(Globals.User);
            
            SearchResultCollection results = null;
            // The decimal is rendered in its stored AD form for its id_podniku, for example 12
            // with format "000-00" becomes "000-12". This is needed because the filter compares
            // the stored text, not a number.
            string ls_os_cislo = OsCisloToFormatedOsCislo(adc_oscislo);
            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                {
                    DirectorySearcher ds = new DirectorySearcher(entry);
                    // The second pass adds PrimaryAccountFilter as another conjunct, so several
                    // accounts sharing one number are narrowed to those matching it.
                    if (!usePrimAccountFilter)
                    {
                        ds.Filter = string.Format("(&(objectClass=user)({0}={1}){2})", AttrName_OsCis, ls_os_cislo, UserFilter);
                    }
                    else
                    {
                        ds.Filter = string.Format("(&(objectClass=user)({0}={1}){2}{3})", AttrName_OsCis, ls_os_cislo, UserFilter, PrimaryAccountFilter);
                    }
                    ds.PropertiesToLoad.Add(AttrName_OsCis);
                    ds.SearchScope = SearchScope.Subtree;
                    // FindAll collects every matching account. The loop stops at the first root
                    // that returns any, so results from later roots are never combined with it.
                    results = ds.FindAll();
                    if (results != null && results.Count > 0)
                        break;
                }
            }

            if (results != null)
            {
                // Exactly one account is the only successful outcome. Several accounts trigger one
                // retry with PrimaryAccountFilter when that filter is set. In the retry
                // usePrimAccountFilter is true, so a second multiple result throws instead of
                // recursing again. No account, including an empty result on the retry, ends in the
                // LoginNotFound exception below.
                if (results.Count == 1)
                {
                    BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserbyOsCis(decimal adc_oscislo) end");
                    return results[0].GetDirectoryEntry();
                }
                else if (results.Count > 1)
                {
                    if (!String.IsNullOrEmpty(PrimaryAccountFilter) && usePrimAccountFilter == false)
                    {
                        return GetUserbyOsCis(adc_oscislo, true);
                    }
                    else
                        throw new ADQueryException(string.Format("V AD je více uživatelů s os. číslem {0}. (Pokud jde o 1 zaměstnance s více účty, je třeba nastavit rozš. par. AD_prim_account)",
                            adc_oscislo));
                }
            }
            throw new ADQueryException(string.Format("V AD nebyl nalezen uživatel s os. číslem {0}.", adc_oscislo), "LoginNotFound");
        } //GetUserbyOsCis

        /// <summary>
        /// Nalezne osoní číslo přihlašovacího jména.
        /// </summary>
        /// <param name="as_Login"></param>
        /// <returns></returns>
        public decimal ZjistiOsCislo(string as_Login)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "ZjistiOsCislo(string as_Login) start");
            // GetUserbyLogin throws when the login is not found. The number is then extracted and
            // validated by GetUserOsCis.
            DirectoryEntry user = GetUserbyLogin(as_Login);
            if (user == null)
            {
                throw new ADQueryException(AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Uživatel s přihlašovacím jménem {0} nenalezen.%]", as_Login), "AccountNotFound");
            }
            decimal ol = GetUserOsCis(user);
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "ZjistiOsCislo(string as_Login) end");
            return ol;
        }

        /// <summary>
        /// Získaní osobího čísla z DirecoryEntry.
        /// </summary>
        /// <param name="ao_User"></param>
        /// <returns></returns>
        public decimal GetUserOsCis(DirectoryEntry ao_User)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserOsCis(DirectoryEntry ao_User) start");
            // An absent attribute throws with code NoEmployeeID. More than one value throws as
            // well, so only a single value is ever converted.
            if (!ao_User.Properties.Contains(AttrName_OsCis))
            {
                throw new ADQueryException(AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Uživatel {0} nemá v AD vyplněno osobní číslo (atribut {1}).%]", ao_User.Name,
                    AttrName_OsCis), "NoEmployeeID");
            }
            if (1 == ao_User.Properties[AttrName_OsCis].Count)
            {
                // The value must be a string and is converted through the AD_OscFormat formats. 0
                // is the failure result of formatedOsCisloToDecimal, so a stored value that
                // converts to 0 is also rejected.
                decimal ol = formatedOsCisloToDecimal((string)ao_User.Properties[AttrName_OsCis][0]);
                if (ol == 0)
                {
                    throw new ADQueryException(string.Format("Uživatel {0} má v AD vyplněn atribut {1} hodnotou {2}, kterou nelze převést na číslo.",
                        ao_User.Name, AttrName_OsCis, ao_User.Properties[AttrName_OsCis][0]));
                }
                BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserOsCis(DirectoryEntry ao_User) end");
                return ol;
            }
            else
            {
                throw new ADQueryException(string.Format("Uživatel {0} má vyplněn atribut {1} více hodnotami.", ao_User.Name, AttrName_OsCis));
            }
        } //GetUserOsCis

        /// <summary>
        /// AD large-integer values arrive as a COM object with HighPart and LowPart, read here by
        /// reflection. LowPart is reinterpreted as unsigned before the OR, so high 1 and low -1
        /// give 0x1FFFFFFFF (8589934591) instead of borrowing from the high half.
        /// </summary>
        private static long ConvertLargeIntegerToLong(object largeInteger)
        {
            System.Type type = largeInteger.GetType();
            int high = (int)type.InvokeMember("HighPart", System.Reflection.BindingFlags.GetProperty, null, largeInteger, null);
            int low = (int)type.InvokeMember("LowPart", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, largeInteger, null);
            return (long)high << 32 | (uint)low;
        }

        /// <summary>
        /// Získaní atribut z DirecoryEntry, pokud je atribut správně vyplněn.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        private string GetUserAttr(DirectoryEntry entry, string attrName)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserAttr(DirectoryEntry ao_User, string as_AttrName) start");
            string res = null;
            // A missing attribute yields null. accountExpires is handled separately because it is
            // a large integer; every other attribute is returned as the string form of its Value.
            if (!entry.Properties.Contains(attrName))
                return null;

            if (attrName == "accountExpires")
            {
                if (entry.Properties[attrName].Value == null)
                    res = null;
                else
                {
                    long num = ConvertLargeIntegerToLong(entry.Properties[attrName].Value);
                    // 0 and Int64.MaxValue both mean the account has no expiry and are returned as
                    // null.
                    if (num == 0 || num == Int64.MaxValue)
                        res = null;
                    else
                    {
                        // The value counts 100-nanosecond intervals from the 1601 UTC epoch, the
                        // same unit as DateTime ticks, so AddTicks converts it directly;
                        // 864000000000 ticks is exactly one day. The result is the local date as
                        // dd.MM.yyyy, the form the private SetUserAttr parses back.
                        DateTime dt = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(num); //předpoklad, že je to v UTC
                        res = dt.ToLocalTime().ToString("dd.MM.yyyy"); //převod do lokálního času
                    }
                }
            }
            else
                res = entry.Properties[attrName].Value.ToString();

            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserAttr(DirectoryEntry ao_User, string as_AttrName) end");
            return res;
        } //GetUserAttr


        /// <summary>
        /// Nalezení atributu uživatele v z osobního čísla v AD.
        /// </summary>
        /// <param name="adc_oscislo"></param>
        /// <param name="as_AttrName"></param>
        /// <returns></returns>
        public string GetUserAttr(decimal adc_oscislo, string as_AttrName)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserAttr(decimal adc_oscislo, string as_AttrName) start");
            // The user is resolved with GetUserbyOsCis, so an unknown or ambiguous number raises
            // its ADQueryException instead of reaching the null branch.
            DirectoryEntry user = GetUserbyOsCis(adc_oscislo);
            if (user == null)
            {
                return null;
            }
            string ls_attr = GetUserAttr(user, as_AttrName);
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserAttr(decimal adc_oscislo, string as_AttrName) end");
            return ls_attr;

        } //GetUserAttr

        /// <summary>
        /// Najde DirecoryEntry nadřízeného z DirecoryEntry uživatele.
        /// </summary>
        /// <param name="ao_user"></param>
        /// <returns></returns>
        public DirectoryEntry GetUserManager(DirectoryEntry ao_user)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserManager(DirectoryEntry ao_user) start");
            try
            {
                // The manager attribute holds the manager's DN. Null or empty means no manager and
                // returns null.
                string UserManager = GetUserAttr(ao_user, "manager");
                if (null == UserManager || string.Empty == UserManager)
                    return null;

                // The DN is resolved through GetUserbyDN, which also applies UserFilter. A failure
                // there is caught below and rethrown with the manager-specific message prefix.
                DirectoryEntry ao_manager = GetUserbyDN(UserManager);
                BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserManager(DirectoryEntry ao_user) end");
                if (ao_manager.NativeObject == null)
                    return null;
                return ao_manager;
            }
            catch (Exception e)
            {
                throw new ADQueryException("Při načítání nadřízeného z AD nastala chyba: " + e.Message, e.InnerException);
            }
        } //GetUserManager

        /// <summary>
        /// Najde osobní čísla nadřízeného z osobního čísla uživatele.
        /// </summary>
        /// <param name="adc_oscislo"></param>
        /// <returns></returns>
        public decimal ZjistiNadrizeneho(decimal adc_oscislo)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "ZjistiNadrizeneho(decimal adc_oscislo) start");
            // -1 means the user has no resolvable manager. Lookup errors for the user or for the
            // manager propagate as exceptions.
            DirectoryEntry user = GetUserbyOsCis(adc_oscislo, false);
            if (user == null)
            {
                return -1;
            }
            DirectoryEntry manager = GetUserManager(user);
            if (manager == null)
            {
                BraneVio.WriteLine("AlriDor.AD.ADQuery", "ZjistiNadrizeneho(decimal adc_oscislo) end");
                return -1;
            }
            decimal ol = GetUserOsCis(manager);
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "ZjistiNadrizeneho(decimal adc_oscislo) end");
            return ol;
        } //ZjistiNadrizeneho

        /// <summary>
        /// Najde seznam os. čísel podřízených k osobnímu číslu uživatele.
        /// </summary>
        /// <param name="adc_OsCislo"></param>
        /// <param name="ai_max"></param>
        /// <returns></returns>
        public decimal[] PrimiPodrizeni(decimal adc_OsCislo, int ai_max = 0)
        {
            BraneVio.WriteLine("ADQuery", "PrimiPodrizeni start", "os_cislo=" + adc_OsCislo.ToString());

            List<decimal> retval = new List<decimal>();
            string dn_current_user;
        
            // Direct reports are the users whose manager attribute equals this user's DN. If the
            // DN cannot be read, the result is an empty array.
            dn_current_user = GetUserAttr(adc_OsCislo, "distinguishedName");

            if (!string.IsNullOrEmpty(dn_current_user))
            {
                SearchResultCollection mainresults = null;
                // Unlike the single-user lookups, this loop collects from every root and does not
                // stop after the first root with results.
                foreach (DirectoryEntry entry in CurrentDirEntries)
                {
                    {
                        DirectorySearcher ds = new DirectorySearcher(entry);
                        ds.Filter = string.Format("(&(objectClass=user)(manager={0}){1})", dn_current_user, UserFilter);
                        ds.PropertiesToLoad.Clear();
                        ds.PropertiesToLoad.Add(AttrName_OsCis);

                        ds.SearchScope = SearchScope.Subtree;
                        mainresults = ds.FindAll();
                        if (mainresults != null)
                        {
                            foreach (SearchResult r in mainresults)
                            {
                                // Only entries with exactly one number value count, and that value
                                // goes through Convert.ToDecimal directly, not through the
                                // AD_OscFormat formats. With ai_max greater than 0, reading the
                                // current root's results ends once the list holds ai_max numbers;
                                // 0 means no limit.
                                if (r.Properties.Contains(AttrName_OsCis))
                                {
                                    ResultPropertyValueCollection oscventry = r.Properties[AttrName_OsCis];
                                    if (oscventry.Count == 1)
                                    {
                                        decimal cis = Convert.ToDecimal(oscventry[0]);
                                        retval.Add(cis);
                                    }
                                    if (ai_max > 0 && retval.Count >= ai_max)
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            BraneVio.WriteLine("ADQuery", "PrimiPodrizeni konec", "os_cislo=" + adc_OsCislo.ToString());

            return retval.ToArray();
        } //PrimiPodrizeni

        /// <summary>
        /// Najde osoní číslo přistupujícího k datům na místě osobního čísla uživatele.
        /// </summary>
        /// <param name="adc_OsCislo"></param>
        /// <returns></returns>
        public decimal KymJeZastupovan(decimal adc_OsCislo)
        {
            // The attribute named by AttrName_Zastupce is read on this user and resolved as a DN
            // with GetUserbyDN; that user's number is returned. -1 means the attribute is not
            // configured or is empty for this user.
            if (string.IsNullOrEmpty(AttrName_Zastupce))
                return -1;

            string dn_current_user = GetUserAttr(adc_OsCislo, this.AttrName_Zastupce);
            if (dn_current_user == null || dn_current_user.Length < 1)
            {
                return -1;
            }
            DirectoryEntry user = GetUserbyDN(dn_current_user);
            if (user == null)
            {
                return -1;
            }
            return GetUserOsCis(user);
        } //KymJeZastupovan

        /// <summary>
        /// Vrací seznma os. čísel uživatelů, které aktuální uživatel (os. číslo parametr) zastupuje.
        /// </summary>
        /// <param name="adc_OsCislo"></param>
        /// <param name="ai_max">max. počet výsledků, 0 znamená neomezeno</param>
        /// <returns></returns>
        public decimal[] KohoZastupuje(decimal adc_OsCislo, int ai_max = 0)
        {
            BraneVio.WriteLine("ADQuery", "ADQery.KohoZastupuje start", adc_OsCislo.ToString());

            List<decimal> retval = new List<decimal>();
            // Works in the reverse direction of KymJeZastupovan: it finds the users whose
            // AttrName_Zastupce attribute holds this user's DN. An unconfigured attribute or an
            // unreadable DN gives an empty array.
            if (string.IsNullOrEmpty(AttrName_Zastupce))
                return retval.ToArray();

            string dn_current_user = GetUserAttr(adc_OsCislo, "distinguishedName");

            if (null == dn_current_user || dn_current_user.Length < 1)
            {
                return retval.ToArray();
            }
            
            // For attribute attr and DN CN=User1,DC=firma,DC=example the filter is
            // (&(objectClass=user)(attr=CN=User1,DC=firma,DC=example)) followed by UserFilter. The
            // query text is logged before searching.
            string ls_Query = string.Format("(&(objectClass=user)({0}={1}){2})", AttrName_Zastupce, dn_current_user, UserFilter);
            BraneVio.WriteLine("ADQuery", "ADQery.KohoZastupuje ls_Query", ls_Query);

            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                BraneVio.WriteLine("ADQuery", "DirectorySearcher call", adc_OsCislo.ToString());
                DirectorySearcher ds = new DirectorySearcher(entry);
                BraneVio.WriteLine("ADQuery", "DS.Filter", ls_Query);
                ds.Filter = ls_Query;
                BraneVio.WriteLine("ADQuery", "DS.PropertiesToLoad.Add", AttrName_OsCis);
                ds.PropertiesToLoad.Add(AttrName_OsCis);
                BraneVio.WriteLine("ADQuery", "SearchScope.Subtree", "");
                ds.SearchScope = SearchScope.Subtree;
            
                //uživatelé, kteří přistupují k datům člověka x
                BraneVio.WriteLine("ADQuery", "DS.FindAll()", "");
                // Results from all roots are merged. Each match needs exactly one number value,
                // converted with Convert.ToDecimal. An ai_max above 0 ends the current root's
                // result loop once the list has that many numbers.
                foreach (SearchResult SR in ds.FindAll())
                {
                    if (SR != null && SR.Properties.Contains(AttrName_OsCis)
                        && SR.Properties[AttrName_OsCis] != null && 1 == SR.Properties[AttrName_OsCis].Count)
                    {
                        BraneVio.WriteLine("ADQuery", "Convert.ToDecimal(SR.Properties[AttrName_OsCis][0])"
                            , SR.Properties[AttrName_OsCis][0].ToString());
                        decimal ol = Convert.ToDecimal(SR.Properties[AttrName_OsCis][0]);
                        retval.Add(ol);
                        if (ai_max > 0 && retval.Count >= ai_max) 
                            break;
                    }
                }
            }

            BraneVio.WriteLine("ADQuery", "ADQery.KohoZastupuje end", adc_OsCislo.ToString());

            return retval.ToArray();
        } //KohoZastupuje

        #endregion f.uživatel

        #region f.skupiny

        /// <summary>
        /// rekurze do členství uživatele (nepřímo) ve skupinách (DN_of_user_or_group je DN uživatele nebo skupiny).
        /// </summary>
        /// <param name="DN_of_user_or_group"></param>
        /// <param name="memberOf">list groups, It must NOT be null</param>
        private void GetMemberOfRecursive_byDN(string DN_of_user_or_group, ref List<string> memberOf)
        {
            // The object is bound directly by DN, on ServerName when Connect parsed one, using the
            // stored credentials and AuthenticationType. Only memberOf is loaded into the cache.
            string path = "LDAP://";            

            if (!String.IsNullOrEmpty(ServerName))
            {
                path = path + ServerName + "/";
            }
            path += DN_of_user_or_group;
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetMemberOfRecursive_byDN(" + path + ") start");
            DirectoryEntry group = new DirectoryEntry(path);
            group.AuthenticationType = AuthenticationType;
            group.Username = UserName;
            group.Password = Password;
            group.RefreshCache(new string[] { "memberOf" });
           
            if (group.Properties.Contains("memberOf"))
            {
                foreach (string item in group.Properties["memberOf"])
                {
                    // Each group DN is added before recursing into it, and DNs already seen are
                    // skipped. A group reachable along several paths therefore appears once, and
                    // cyclic nesting cannot recurse forever. The list ends up depth-first: a group
                    // is followed by the groups it belongs to.
                    if (!memberOf.Contains(item))
                    {
                        memberOf.Add(item);
                        GetMemberOfRecursive_byDN(item, ref memberOf);
                    }
                }
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetMemberOfRecursive_byDN(" + path + ") end");
        }//GetMemberOfRecursive_byDN

        /// <summary>
        /// Get user groups by DN. The result list contais indirect groups too.
        /// </summary>
        /// <param name="DN_of_user"></param>
        /// <returns></returns>
        public string[] GetUserGroups_byDN(string DN_of_user)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserGroups(string DN_of_user) start");
            // The list starts empty, so the user's own DN is not added; only DNs reached through
            // memberOf, direct and nested, are returned.
            List<string> memberOf = new List<string>();
            GetMemberOfRecursive_byDN(DN_of_user, ref memberOf);

            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserGroups(string DN_of_user) end");
            return memberOf.ToArray();
        } //GetUserGroups_byDN

        /// <summary>
        /// Nalezení zda je uživatel členem KS skupina.
        /// </summary>
        /// <param name="DN_of_user"></param>
        /// <returns></returns>
        public string[] GetUserKsGroups_byDN(string DN_of_user)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserKsGroups(DirectoryEntry user) start");

            string[] grupyStr = GetUserGroups_byDN(DN_of_user);
            // DNs beginning with cn= in any case are cut to the first RDN value, so
            // "CN=KS_Admin,OU=Groups,DC=firma,DC=example" becomes "KS_Admin". Other DNs stay
            // whole.
            for (int i = 0; i < grupyStr.Length; i++)
            {
                string substr = grupyStr[i];
                if (substr.ToLower().StartsWith("cn="))
                {
                    substr = substr.Substring(3);
                    substr = substr.Remove(substr.IndexOf(','));
                    grupyStr[i] = substr;
                }
            }
            
            List<string> ksGroups = new List<string>();
            string appConfigGroups = AppConfiguration.GetAppSetting<string>("ad_groups", null);
            // Without the ad_groups setting, a group is kept when its name starts with "ks_" in
            // any case or when PravaAkce.RoleExists accepts it. With the setting, only the
            // ';'-separated names listed there are kept, compared with exact case.
            if (appConfigGroups == null)
            {
                foreach (string g in grupyStr)
                {
                    if (g.ToLower().StartsWith("ks_") || AlriDor.Prava.PravaAkce.RoleExists(g))
                        ksGroups.Add(g);
                }
            }
            else
            {
                List<string> groups = new List<string>(appConfigGroups.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));

                foreach (string aktualniSkupina in grupyStr)
                {
                    if (groups.Contains(aktualniSkupina))
                        ksGroups.Add(aktualniSkupina);
                }
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserKsGroups(DirectoryEntry user) end");
            return ksGroups.ToArray();
        } //GetUserKsGroups_byDN

        /// <summary>
        /// Get user ksgroups by userName.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public string[] GetUserKsGroupsbyLogin(string userName)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserKsGroupsbyLogin(string userName) start");
            // The login is first turned into a DN with GetUserDNbyLogin, which throws for an
            // unknown login, and the DN then goes through the group filtering above.
            string strDn = GetUserDNbyLogin(userName);
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserKsGroupsbyLogin(string userName) end");
            return GetUserKsGroups_byDN(strDn);
        }
        #endregion f.skupiny

        #region funkce nad objektem > attributem > extenze

        /// <summary>
        /// Nalezení loginu z DirectoryEntry.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public string ZjistiLogin(DirectoryEntry entry)
        {
            // Returns null when the entry lacks the login attribute. No domain prefix is added
            // here, unlike in ValidateUser and GetUsers.
            return GetUserAttr(entry, AttrName_Login);
        }

        /// <summary>
        /// Nalezení login z osobního čísla.
        /// </summary>
        /// <param name="osCislo"></param>
        /// <returns></returns>
        public string ZjistiLogin(decimal osCislo)
        {
            // Uses GetUserbyOsCis without the primary filter on the first pass, so its retry with
            // PrimaryAccountFilter applies here as well.
            DirectoryEntry user = GetUserbyOsCis(osCislo);
            return ZjistiLogin(user);
        }

        /// <summary>
        /// Validace uživatele pomocí ad.Dostanu jeho přístup výhradně přes hledání uživ.jména.
        /// Pokud jsem ověřil heslo, vracím toto uživ.jméno.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string ValidateUser(string userName, string password)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "ValidateUser"); 
            // The user is first located with the service account bound by Connect, so an unknown
            // login throws before any password check.
            DirectoryEntry user = GetUserbyLogin(userName); //don't need search result but directoryEntry
            //OK uživatel je v AD
            string returnLogin = user.Properties[AttrName_Login].Value.ToString();
            if (AttrName_Login == "sAMAccountName")
            {
                string domainName = GetDomainName(user);
                if (!string.IsNullOrEmpty(domainName))
                    returnLogin = domainName + "\\" + returnLogin;
            }
            try
            {
                DirectoryEntry auth = null;
                // The password is checked by binding as the user. With SparovaniUzivAD set, secure
                // binds use the AD login attribute value and other binds use the user's
                // distinguishedName. Otherwise the name exactly as the caller typed it is used.
                if (AppConfiguration.GetAppSetting<bool>("SparovaniUzivAD", false))
                {
                    if ((AuthenticationType & AuthenticationTypes.Secure) == AuthenticationTypes.Secure)
                    {
                        auth = new DirectoryEntry(user.Path, user.Properties[AttrName_Login].Value.ToString(),
                            password, AuthenticationType);
                    }
                    else
                    {
                        auth = new DirectoryEntry(user.Path, user.Properties["distinguishedName"].Value.ToString(),
                        password, AuthenticationType);
                    }
                }
                else
                {
                    auth = new DirectoryEntry(user.Path, userName, password, AuthenticationType);
                }
                // RefreshCache forces the bind to happen here, so a wrong password throws inside
                // this try block.
                auth.UsePropertyCache = false;
                auth.RefreshCache();
            }
            catch (Exception ex)
            {
                //kontrola bitů stavu uživ.účtu
                if (user.Properties.Contains("UserAccountControl") && user.Properties["UserAccountControl"].Count == 1)
                {
                    // The failure is explained from account data read earlier with the service
                    // account, checked in order: disabled, locked, password expired, then password
                    // change required. The first condition that matches decides the message.
                    int uacValue = (int)user.Properties["UserAccountControl"][0];
                    //bit 1 - uživ.účet zakázán
                    if ((uacValue & 0x2) > 0)
                        throw new ADQueryException("ACTIVE DIRECTORY: " + AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Účtem se nelze přihlásit, neboť je zakázán.%]"));
                    //bit 4 - uživ.účet zamknut
                    if ((uacValue & 0x10) > 0)
                        throw new ADQueryException("ACTIVE DIRECTORY: " + AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Účtem se nelze přihlásit, neboť je uzamknut.%]"));
                    //bit 23 - vypršela platnost hesla
                    if ((uacValue & 0x800000) > 0)
                        throw new ADQueryException("ACTIVE DIRECTORY: " + AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Účtem se nelze přihlásit, platnost hesla vypršela.%]"));

                }
                // pwdLastSet 0 means the password must be changed at the next logon. A logonCount
                // of 0 marks a user who never logged on. A missing or non-int logonCount leaves -1
                // and gives the change-password message.
                if (user.Properties.Contains("pwdLastSet") && user.Properties["pwdLastSet"].Count == 1 && ConvertADSLargeIntegerToInt64(user.Properties["pwdLastSet"][0]) == 0)
                {
                    int logonCount = -1;
                    if (user.Properties.Contains("logonCount") && user.Properties["logonCount"].Count == 1
                        && user.Properties["logonCount"][0] is int)
                        logonCount = (int)user.Properties["logonCount"][0];
                    if (logonCount == 0) //uživ. se poprvé přihlašuje
                        throw new ADQueryException("ACTIVE DIRECTORY: " + AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Účtem se nelze přihlásit, neboť je vyžadováno nastavení hesla, přihlaste se nejdříve do Windows a nastavte si heslo!%]"));
                    else
                        throw new ADQueryException("ACTIVE DIRECTORY: " + AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Účtem se nelze přihlásit, neboť je vyžadována změna hesla, přihlaste se nejdříve do Windows a změňte si heslo!%]"));
                }
                // When nothing in the account data explains the failure, the bind error is passed
                // on. If the typed name had no backslash, a hint to use domain\name is added.
                if (!userName.Contains("\\"))
                {
                    throw new ADQueryException("ACTIVE DIRECTORY: " + ex.Message + " (" + AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%Zkuste zadat jméno ve tvaru doména\\jméno.%]") + ")");
                }
                throw new ADQueryException("ACTIVE DIRECTORY: " + ex.Message);
            }
            // Success is signalled by returning the login, and every failure path in the catch
            // ends in a throw.
            return returnLogin;
        }

        /// <summary>
        /// Combines the parts arithmetically as high times 2^32 plus low, with low kept signed.
        /// ValidateUser only compares the result with 0, which both parts being 0 produces.
        /// </summary>
        static Int64 ConvertADSLargeIntegerToInt64(object adsLargeInteger)
        {
            System.Type type = adsLargeInteger.GetType();
            int high = (int)type.InvokeMember("HighPart", System.Reflection.BindingFlags.GetProperty, null, adsLargeInteger, null);
            int low = (int)type.InvokeMember("LowPart", System.Reflection.BindingFlags.GetProperty, null, adsLargeInteger, null);
            return ((Int64)high * 0x100000000) + low;
        }

        /// <summary>
        /// GetDomainNetBiosName from DirectoryEntry
        /// </summary>
        /// <param name="objekt"></param>
        /// <returns></returns>
        private string GetDomainNetBiosName(DirectoryEntry objekt)
        {
            // Reads the object's distinguishedName, which must be present, and passes it to the DN
            // overload.
            string domainUserDN_path = objekt.Properties["distinguishedName"].Value.ToString();
            return GetDomainNetBiosName(domainUserDN_path);
        } //GetDomainNetBiosName(DirectoryEntry objekt)

        /// <summary>
        /// GetDomainNetBiosName from DN
        /// </summary>
        /// <param name="object_DN"></param>
        /// <returns></returns>
        private string GetDomainNetBiosName(string object_DN)
        {
            string net_bios_name = string.Empty;
            try
            {
                // The domain part starts at the first "DC=", so
                // "CN=User1,OU=Sales,DC=firma,DC=example" gives "DC=firma,DC=example". A DN
                // without DC= returns null.
                int domain_pos = object_DN.ToUpper().IndexOf("DC=");
                string domain_DC = "";
                if (domain_pos >= 0)
                {
                    domain_DC = object_DN.Substring(domain_pos);
                }
                else
                {
                    return null;
                }
                // The search base is found from the first search root by walking up its parents
                // until an object of class domainDNS, the domain head.
                DirectoryEntry domain_DE = CurrentDirEntries[0];
                //najdi root DE
                while (domain_DE.Parent != null)
                {
                    if (domain_DE.SchemaClassName == "domainDNS")
                        break;
                    domain_DE = domain_DE.Parent;
                }
                domain_pos = domain_DE.Path.ToUpper().IndexOf("DC=");
                DirectoryEntry netBiosSearchDir = new DirectoryEntry(domain_DE.Path.Substring(0, domain_pos) + "CN=Partitions,CN=Configuration," + domain_DE.Path.Substring(domain_pos));
                netBiosSearchDir.AuthenticationType = AuthenticationType;
                netBiosSearchDir.Username = UserName;
                netBiosSearchDir.Password = Password;
                using (DirectorySearcher ds = new DirectorySearcher(netBiosSearchDir))
                {
                    ds.Filter = string.Format("(&(nETBIOSName=*)(nCName={0}))", domain_DC);
                    ds.PropertiesToLoad.Add("nETBIOSName");
                    SearchResult result = ds.FindOne();
                    if (result != null && result.Properties.Contains("nETBIOSName"))
                    {
                        net_bios_name = result.Properties["nETBIOSName"][0].ToString();
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure is logged and yields an empty string, the same result as a missing
                // crossRef, so callers fall back to other sources instead of failing.
                ExceptionUtility.LogProcess(exp);
            }
            return net_bios_name;
        }

        /// <summary>
        /// Prefers the NetBIOS name. If none is found and the entry is itself a domainDNS object,
        /// its dc attribute is returned; otherwise the search moves up one parent at a time and
        /// returns null at the top.
        /// </summary>
        protected string GetDomainName(DirectoryEntry entry)
        {
            if (entry == null)
                return null;
            string net_bios_name = GetDomainNetBiosName(entry);
            if (!string.IsNullOrEmpty(net_bios_name))
                return net_bios_name;
            if (entry.Properties["objectClass"].Contains("domainDNS"))
            {
                return entry.Properties["dc"].Value.ToString();
            }

            if (entry.Parent == null)
                return null;

            return GetDomainName(entry.Parent);
        } //GetDomainName

        public static string GetCurrentDomainName()
        {
            // Returns null unless SpravaUziv.TypOvereni is AD. It also returns null when
            // Globals.ADPripojeni throws or that connection has no search roots. Otherwise it
            // returns the domain name of the connection's first root.
            if (SpravaUziv.TypOvereni != SpravaUziv.TypOvereniEnum.AD)
                return null;
            ADQuery adqry = new ADQuery();
            try
            {
                adqry = Globals.ADPripojeni;
            }
            catch
            {
                return null;
            }
            if (adqry.CurrentDirEntries.Count > 0)
            {
                return adqry.GetDomainName(adqry.CurrentDirEntries[0]);
            }
            return null;
        } //GetCurrentDomainName
        #endregion funkce nad objektem > attributem > extenze

        #region Formátované číslo

        /// <summary>
        /// V jazyce FoxPro existuje funkce TRANSFORM, která mimo jiného převádí číslo na řetězec podle stanoveného formátu,
        /// např: TRANSFORM(123,"000-00-RE") -> 012-3-RE
        /// Tato funkce naopak ze zadaného řetězce za pomocí formátovacího řetězce vytáhne číslo. Např:
        /// formatedStringToDecimal("012-3-RE", "000-00-RE") -> 123
        /// </summary>
        /// <param name="value">Hodnota, kterou máme převést na číslo (řetězec obsahující osobní číslo)</param>
        /// <param name="format">Formát řetězce podle specifikace jako u funkce TRANSFORM v jazyce FoxPro</param>
        /// <returns></returns>
        private static decimal formatedStringToDecimal(string value, string format)
        {
            // Translates the format into an anchored regular expression in which each run of digit
            // placeholders becomes one capture group; the groups are then concatenated and parsed.
            // 0 is a digit and # an optional digit. Quoted text and characters after a backslash
            // are literals, and any other character is matched literally with regex metacharacters
            // escaped.
            string res = "";
            string regExp = "^";
            int firstZeroIndex = -1;
            bool lastCharIsPlaceholder = false;
            bool lastCharIsCapturedZero = false;
            bool quoted = false;

            // Starts as '0' so that a placeholder at position 0 is not treated as escaped.
            char lastChar = '0';

            for (int i = 0; i < format.Length; i++)
            {
                char ch = format[i];
                if (quoted)
                {
                    if (ch == '\'')
                    {
                        quoted = false;
                    }
                    else
                    {
                        lastCharIsPlaceholder = false;

                        //Ošetŕení znaků se speciálním významem regulárních výrazů
                        if (ch == '.' || ch == '+' || ch == '?' || ch == '*' || ch == '(' || ch == ')'
                            || ch == '[' || ch == ']' || ch == '\\')
                            regExp = regExp + "\\" + ch;
                        else
                            regExp = regExp + ch;
                    }
                }
                else
                {
                    // Only the first 0 of the whole format becomes -?[0-9]+, which absorbs a sign
                    // and any number of leading digits; later zeros match exactly one digit. A
                    // group is opened only when the previous character was not already inside one.
                    if (ch == '0' && lastChar != '\\')
                    {
                        lastCharIsPlaceholder = true;
                        if (firstZeroIndex == -1)
                        {
                            firstZeroIndex = i;
                            if (!lastCharIsCapturedZero)
                            {
                                regExp = regExp + "(";
                            }
                            regExp = regExp + "-?[0-9]+";
                        }
                        else
                        {
                            if (!lastCharIsCapturedZero)
                            {
                                regExp = regExp + "(";
                            }
                            regExp = regExp + "[0-9]";
                        }
                    }
                    else if (ch == '#' && lastChar != '\\')
                    {
                        lastCharIsPlaceholder = true;
                        if (!lastCharIsCapturedZero)
                        {
                            regExp = regExp + "(";
                        }
                        regExp = regExp + "[0-9]?";
                    }
                    else if (ch == '\'' && lastChar != '\\')
                    {
                        // An opening quote or an escaping backslash closes an open group; the
                        // quote or backslash itself is not added to the pattern.
                        quoted = true;
                        lastCharIsPlaceholder = false;
                        if (lastCharIsCapturedZero)
                        {
                            regExp = regExp + ")";
                        }
                    }
                    else if (ch == '\\' && lastChar != '\\')
                    {
                        lastCharIsPlaceholder = false;
                        if (lastCharIsCapturedZero)
                        {
                            regExp = regExp + ")";
                        }
                    }
                    else
                    {
                        // Any other character also closes an open group and is matched literally.
                        lastCharIsPlaceholder = false;
                        if (lastCharIsCapturedZero)
                        {
                            regExp = regExp + ")";
                        }

                        //Ošetŕení znaků se speciálním významem regulárních výrazů
                        if (ch == '.' || ch == '+' || ch == '?' || ch == '*' || ch == '(' || ch == ')'
                            || ch == '[' || ch == ']' || ch == '\\')
                            regExp = regExp + "\\" + ch;
                        else
                            regExp = regExp + ch;
                    }

                    // A format ending in a placeholder has no following literal to close the
                    // group, so it is closed here.
                    if (i == (format.Length - 1) && lastCharIsPlaceholder)
                    {
                        regExp += ")";
                    }

                    lastCharIsCapturedZero = lastCharIsPlaceholder;
                    lastChar = ch;
                }
            }
            // For "000-00" the pattern is ^(-?[0-9]+[0-9][0-9])-([0-9][0-9])$. "000-12" captures
            // "000" and "12", which concatenate to "00012" and parse as 12. Format "0" gives
            // ^(-?[0-9]+)$, a plain integer.
            regExp = regExp + "$";

            System.Text.RegularExpressions.MatchCollection results = System.Text.RegularExpressions.Regex.Matches(value, regExp);
            if (results == null || results.Count == 0)
            {
                throw new Exception("řetězec se nepodařilo za pomocí formátovacího řetězce převést na číslo");
            }
            if (results.Count > 1)
            {
                throw new Exception("řetězec se nepodařilo za pomocí formátovacího řetězce převést na číslo, formát vede k více výsledkům");
            }
            if (results.Count == 1)
            {
                // Group 0 is the whole match, so concatenation starts at group 1. A format without
                // placeholders leaves res empty, and decimal.Parse then throws, which
                // formatedOsCisloToDecimal catches.
                for (int i = 1; i < results[0].Groups.Count; i++)
                {
                    res = res + results[0].Groups[i].Value;
                }
            }

            return decimal.Parse(res);
        } //formatedStringToDecimal

        /// <summary>
        /// Obsah osobního čísla uloženého v AD je v nějaké formě naformátován. Např: 12-1-CZE nebo REG 012. Osobní čísla z
        /// KS (tab. uživats) jsou pak jen obyčejná čísla. Z tohoto důvodu musíme z hodnoty osobního čísla uloženého v AD udělat číslo
        /// podle formátovacích řetězců jednotlivých podniků. Pokud není formát zadán u žádného podniku, převádí se hodnota přímo na číslo.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal formatedOsCisloToDecimal(string value)
        {
            decimal retval;
            retval = 0;

            int pocet_podniku = 0;
            // Each id_podniku with an AD_OscFormat row is tried in turn with its format for the
            // current period. The first non-zero result wins, and a format that does not match
            // counts as 0 and moves on to the next id.
            using (System.Data.IDataReader PodnikReader = SqlPrikaz.ExecuteReader("select distinct id_podniku from e_param where polozka='AD_OscFormat'", null))
            {
                while (PodnikReader.Read())
                {
                    pocet_podniku++;
                    string Format = OscFormatProPodnik(GetNullOrData.GetInt32(PodnikReader, 0, 0));
                    try
                    {
                        retval = formatedStringToDecimal(value, Format);
                        if (retval != 0)
                            break;
                    }
                    catch (Exception)
                    {
                        retval = 0;
                    }
                }
            }
            // Plain conversion is used only when no id has an AD_OscFormat row. If rows exist but
            // none matches, the result stays 0, which callers treat as a value that cannot be
            // converted.
            if (pocet_podniku == 0)
            {
                try
                {
                    retval = Convert.ToDecimal(value);
                }
                catch (Exception) { }
            }
            return retval;
        } //formatedOsCisloToDecimal

        /// <summary>
        /// Nastavení atributu na hodnotu formátovaného osobního čísla v AD.
        /// </summary>
        /// <param name="adc_oscislo"></param>
        /// <returns></returns>
        public static string OsCisloToFormatedOsCislo(decimal adc_oscislo)
        {
            // The number is rendered with the .NET custom format for its id_podniku, the inverse
            // of formatedStringToDecimal: 12 with "000-00" gives "000-12", and with the default
            // "0" just "12".
            return adc_oscislo.ToString(OscFormatProPodnik(Pracovnik.IdPodniku(adc_oscislo)));
        } //OsCisloToFormatedOsCislo
        #endregion Formátované číslo

        /// <summary>
        /// Nastaví user foto v AD.
        /// </summary>
        /// <param name="as_login"></param>
        /// <param name="adc_oscislo"></param>
        /// <param name="as_attribut"></param>
        /// <param name="al_MaxWidth"></param>
        /// <param name="al_MaxHeight"></param>
        /// <returns></returns>
        public bool SetUserPhoto(string as_login, decimal adc_oscislo, string as_attribut, int al_MaxWidth, int al_MaxHeight)
        {
            // The bytes from GetPhotoSmall are fetched before the user lookup. With no photo the
            // attribute is cleared; otherwise the bytes replace it. CommitChanges writes the
            // change, and errors surface as exceptions, so the method returns true or throws.
            byte[] jpg = Pracovnik.GetPhotoSmall(adc_oscislo, al_MaxWidth, al_MaxHeight);
            DirectoryEntry user = GetUserbyLogin(as_login);
            if (jpg == null)
            {
                if (user.Properties[as_attribut] != null)
                    user.Properties[as_attribut].Clear();
            }
            else
                user.InvokeSet(as_attribut, jpg);
            user.CommitChanges();
            return true;
        }


        /// <summary>
        /// Nastavení attribut v AD.
        /// </summary>
        /// <param name="as_login"></param>
        /// <param name="as_attribut"></param>
        /// <param name="as_value"></param>
        /// <returns></returns>
        public bool SetUserAttr(string as_login, string as_attribut, string as_value)
        {
            // GetUserbyLogin throws for an unknown login, and the write goes to the first match
            // found across the roots.
            DirectoryEntry user = GetUserbyLogin(as_login);
            if (user == null)
            {
                return false;
            }
            return SetUserAttr(user, as_attribut, as_value);
        } //SetUserAttr

        /// <summary>
        /// Nalezení attributu uživatele v AD.
        /// </summary>
        /// <param name="as_login"></param>
        /// <param name="as_AttrName"></param>
        /// <returns></returns>
        public string GetUserAttr(string as_login, string as_AttrName)
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserAttr(string as_login, string as_AttrName) start");
            // Login-based counterpart of the number-based overload; an unknown login throws from
            // GetUserbyLogin.
            DirectoryEntry user = GetUserbyLogin(as_login);
            if (user == null)
            {
                return null;
            }
            string ls_attr = GetUserAttr(user, as_AttrName);
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUserAttr(string as_login, string as_AttrName) end");
            return ls_attr;

        } //GetUserAttr

        /// <summary>
        /// Nastavení atributu uživatele v AD.
        /// </summary>
        /// <param name="ao_User"></param>
        /// <param name="as_attribut"></param>
        /// <param name="as_value"></param>
        /// <returns></returns>
        private bool SetUserAttr(DirectoryEntry ao_User, string as_attribut, string as_value)
        {
            // accountExpires is written as a tick count. An empty value stores Int64.MaxValue,
            // which GetUserAttr reads back as no expiry.
            if (as_attribut == "accountExpires")
            {
                if (string.IsNullOrEmpty(as_value))
                    ao_User.InvokeSet(as_attribut, "9223372036854775807"); //Int64.MaxValue
                else
                {
                    string datum = as_value;
                    // A dotted value is parsed as day.month.year, each part trimmed, and stored as
                    // ticks since 1601 UTC of local midnight on that day. The year must be four
                    // characters; otherwise, or with fewer than two dots, nothing is set but
                    // CommitChanges still runs. Non-numeric parts throw from Convert.ToInt32. An
                    // undotted value is stored as given, for example a raw tick count.
                    if (datum.Contains("."))
                    {
                        int den, mesic, index;
                        index = datum.IndexOf('.');
                        if (index > 0)
                        {
                            den = Convert.ToInt32(datum.Substring(0, index).Trim());
                            datum = datum.Substring(index + 1);
                            index = datum.IndexOf('.');
                            if (index > 0)
                            {
                                mesic = Convert.ToInt32(datum.Substring(0, index).Trim());
                                datum = datum.Substring(index + 1).Trim();
                                if (datum.Length == 4)
                                {
                                    // Local midnight is converted to UTC first, so the stored
                                    // instant maps back to the same local date that GetUserAttr
                                    // shows after ToLocalTime.
                                    DateTime dt = new DateTime(Convert.ToInt32(datum), mesic, den, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
                                    DateTime dt1601 = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                    long ticks = dt.Ticks - dt1601.Ticks;
                                    ao_User.InvokeSet(as_attribut, ticks.ToString());
                                }
                            }
                        }
                    }
                    else
                        ao_User.InvokeSet(as_attribut, datum);
                }
            }
            else if (as_value == null)
            {
                // null clears the attribute. An empty string for any attribute other than
                // accountExpires is written through InvokeSet as given.
                if (ao_User.Properties[as_attribut] != null)
                    ao_User.Properties[as_attribut].Clear();
            }
            else
                ao_User.InvokeSet(as_attribut, as_value);
            // Every branch, including one that set nothing, ends in this commit.
            ao_User.CommitChanges();
            return true;
        }//SetUserAttr

        public void AddUserToGroup(string as_user_DN, string as_group_DN)
        {
            string path = "LDAP://";
            if (!String.IsNullOrEmpty(ServerName))
            {
                path = path + ServerName + "/";
            }
            path = path + as_group_DN;
            if (!as_group_DN.ToUpper().Contains(",DC="))
                path += CurrentDirEntries[0].Path.Substring(CurrentDirEntries[0].Path.ToUpper().IndexOf(",DC="));
            if (!as_user_DN.ToUpper().Contains(",DC="))
                as_user_DN += CurrentDirEntries[0].Path.Substring(CurrentDirEntries[0].Path.ToUpper().IndexOf(",DC="));

            DirectoryEntry group = new DirectoryEntry(path) { AuthenticationType = AuthenticationType, Username = UserName, Password = Password };
            // The completed user DN is added to the group's member attribute and written with
            // CommitChanges.
            group.Properties["member"].Add(as_user_DN);
            group.CommitChanges();
            group.Close();
        }


        public void RemoveUserFromGroup(string as_user_DN, string as_group_DN)
        {
            // Builds the group path and completes both DNs exactly as AddUserToGroup does, then
            // removes the user DN from member.
            string path = "LDAP://";
            if (!String.IsNullOrEmpty(ServerName))
            {
                path = path + ServerName + "/";
            }
            path = path + as_group_DN;
            if (!as_group_DN.ToUpper().Contains(",DC="))
                path += CurrentDirEntries[0].Path.Substring(CurrentDirEntries[0].Path.ToUpper().IndexOf(",DC="));
            if (!as_user_DN.ToUpper().Contains(",DC="))
                as_user_DN += CurrentDirEntries[0].Path.Substring(CurrentDirEntries[0].Path.ToUpper().IndexOf(",DC="));

            DirectoryEntry group = new DirectoryEntry(path) { AuthenticationType = AuthenticationType, Username = UserName, Password = Password };
            group.Properties["member"].Remove(as_user_DN);
            group.CommitChanges();
            group.Close();
        }

        public List<KeyValuePair<string, decimal>> GetUsers()
        {
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUsers() start");

            List<KeyValuePair<string, decimal>> users = new List<KeyValuePair<string, decimal>>();

            // Collects a login and number pair for every user object under each root, filtered by
            // UserFilter when set. The current domain name, upper-cased, serves as the fallback
            // NetBIOS prefix.
            string domain = GetCurrentDomainName().ToUpper();
            // Numbers come from AD only when the number attribute is configured and
            // SpravaUziv.ZdrojOsCisla is AD. The AD_OscFormat formats are applied only if some row
            // holds a value other than '0'. Otherwise the number is looked up by login with
            // SpravaUziv.OsCisloUzivatele.
            bool useOsCis = !string.IsNullOrEmpty(AttrName_OsCis) && SpravaUziv.ZdrojOsCisla == SpravaUziv.ZdrojOsCislaType.AD;
            bool useOsCisFormat = false;
            if (useOsCis)
            {
                useOsCisFormat = SqlPrikaz.ExecuteScalar<int>("select count(*) from e_param where polozka='AD_OscFormat' and hodnota<>'0'", 0) > 0;
            }
            string formatVaruj = SpravaUziv.FormatLoginu();
            SearchResultCollection results = null;
            foreach (DirectoryEntry entry in CurrentDirEntries)
            {
                DirectorySearcher ds = new DirectorySearcher(entry);
                if (!String.IsNullOrWhiteSpace(UserFilter))
                {
                    ds.Filter = string.Format("(&(objectClass=user)({0}))", UserFilter);
                }
                else
                {
                    ds.Filter = "(objectClass=user)";
                }
                // Only the login, DN and number attributes are loaded, and referrals to other
                // servers are followed.
                ds.PropertiesToLoad.Add(AttrName_Login);
                ds.PropertiesToLoad.Add("distinguishedName");
                if (!string.IsNullOrEmpty(AttrName_OsCis))
                {
                    ds.PropertiesToLoad.Add(AttrName_OsCis);
                }
                ds.SearchScope = SearchScope.Subtree;
                ds.ReferralChasing = ReferralChasingOption.All;
                results = ds.FindAll();
                if (results != null && results.Count > 0)
                {
                    // The last domain part and its NetBIOS name are remembered per root, so
                    // consecutive users from the same domain need one Partitions lookup instead of
                    // one each. Only the previous value is kept.
                    string obchodj_predchozi = string.Empty;
                    string netbiosname_predchozi = string.Empty;
                    foreach (SearchResult r in results)
                    {
                        // Results without exactly one login value are skipped.
                        if (r != null && r.Properties.Contains(AttrName_Login) && r.Properties[AttrName_Login] != null && 1 == r.Properties[AttrName_Login].Count)
                        {
                            string login = r.Properties[AttrName_Login][0].ToString();
                            if (AttrName_Login == "sAMAccountName")
                            {
                                string netbiosname = "";
                                if (r.Properties.Contains("distinguishedName") && r.Properties["distinguishedName"] != null && 1 == r.Properties["distinguishedName"].Count)
                                {
                                    string dn = r.Properties["distinguishedName"][0].ToString();
                                    string obchod_jmeno = dn.Substring(dn.ToUpper().IndexOf("DC="));
                                    if (obchod_jmeno.Equals(obchodj_predchozi))
                                    {
                                        netbiosname = netbiosname_predchozi;
                                    }
                                    else
                                    {
                                        netbiosname = GetDomainNetBiosName(obchod_jmeno);
                                        obchodj_predchozi = obchod_jmeno;
                                        netbiosname_predchozi = netbiosname;
                                    }
                                }
                                if (string.IsNullOrEmpty(netbiosname))
                                {
                                    netbiosname = domain;
                                }
                                login = netbiosname.ToUpper() + @"\" + login;
                                if (!string.IsNullOrEmpty(formatVaruj))
                                {
                                    login = SpravaUziv.FormatujLogin(login, formatVaruj);
                                }
                            }
                            string oscislo1 = "";
                            decimal oscislo = 0;
                            // A user without exactly one number value keeps 0.
                            if (useOsCis)
                            {
                                if (r.Properties.Contains(AttrName_OsCis) && r.Properties[AttrName_OsCis] != null && 1 == r.Properties[AttrName_OsCis].Count)
                                {
                                    oscislo1 = r.Properties[AttrName_OsCis][0].ToString();
                                    if (useOsCisFormat)
                                    {
                                        oscislo = formatedOsCisloToDecimal(oscislo1);
                                    }
                                    else
                                    {
                                        oscislo = Convert.ToDecimal(oscislo1);
                                    }
                                }
                            }
                            else
                            {
                                oscislo = SpravaUziv.OsCisloUzivatele(login);
                            }
                            users.Add(new KeyValuePair<string, decimal>(login, oscislo));
                        }
                    }
                }
            }
            BraneVio.WriteLine("AlriDor.AD.ADQuery", "GetUsers() end");
            return users;
        }

    }
}
