/*
 * Handles user sign-in and account upkeep for both web and desktop hosts. Configuration properties
 * decide how users log in (LoginType, TypOvereni) and where personal numbers come from
 * (ZdrojOsCisla), and FormPrihlaseni dispatches a form login to a database, directory or
 * prtl_users check. After a login is accepted, InicializaceUzivatele resolves the personal number
 * through OsCisloUzivatele, enforces employment dates and loads roles and action rights into
 * Globals and session state. Password change, reset by an e-mailed code, registration and
 * activation all work on prtl_users, with password history kept in archiv. Queries go through
 * SqlPrikaz against Globals.Db, so public entry points that take a database name set Globals.Db
 * before any lookup, and SparovaniUzivatele and FormatujLogin bring login spellings to one form
 * first.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using AlriDor.Exceptions;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Prava;
using Telerik.Web.UI;
using AlriDor.Funkce;
using AlriDor.Security;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Personal;
using System.Security;
using System.Data;
using System.Security.Claims;
using System.Web.Security;
using System.Linq;
using System.Diagnostics;
using AlriDor.Diagnostics;
using System.Web;
using AlriDor.AD;
using AlriDor.Extensions;
using System.Web.UI;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.IO;
using System.Web.Configuration;

namespace AlriDor
{
    /// <summary>
    /// Správa uživatelů
    /// </summary>
    public class SpravaUziv
    {
        /// <summary>
        /// Chybný kód v rámci procedury LoginException.code
        /// </summary>
        public const int ErrBadCredentials = -1;

        /// <summary>
        /// Platnost hesla vypršela
        /// </summary>
        public const int ErrPwdExpired = -2;

        /// <summary>
        /// Účet není aktivován
        /// </summary>
        public const int ErrAccountNotAct = -3;

        /// <summary>
        /// Účet je zablokován
        /// </summary>
        public const int ErrAccountLocked = -4;

        /// <summary>
        /// Použití externích uživatelů není povoleno
        /// </summary>
        public const int ErrExtUsrNotAll = -5;

        /// <summary>
        /// Nenalezeno osobní číslo k loginu
        /// </summary>
        public const int ErrOsCislo = -6;
        /// <summary>
        /// Autentizační údaje nejsou platné
        /// </summary>
        public const int ErrSqlAuthFail = -7;

        /// <summary>
        /// Typy přihlašování
        /// </summary>
        public enum LoginTypes
        {
            /// <summary>
            /// Žádný typ
            /// </summary>
            None,
            /// <summary>
            /// Přihlášení pomocí formuláře
            /// </summary>
            Form,
            /// <summary>
            /// Windows uživatel
            /// </summary>
            Windows,
            /// <summary>
            /// Externí přihlášení (přihlašovací URL obsahuje External)
            /// </summary>
            External
        }

        /// <summary>
        ///  Typy ověření uživatele
        /// </summary>
        public enum TypOvereniEnum
        {
            /// <summary>
            /// Nezadáno
            /// </summary>
            None,
            /// <summary>
            /// Uživatele jsou ověřeni proti agendě KS Personal (v pracovnicich a v portálových rolích v KS)
            /// </summary>
            KSPU,
            /// <summary>
            /// Uživatele jsou ověřeni proti doménovým účtům a rolím v KS (Active Directory)
            /// </summary>
            AD,
            /// <summary>
            /// Uživatelé jsou ověřeni přihlášením do databáze
            /// </summary>
            SQL,
            /// <summary>
            /// Single Sign On pro doménové uživatele a role v KS
            /// </summary>
            WindowsSSO,
            /// <summary>
            /// Původní externí přihlášení
            /// </summary>
            SelrozoOld,
            /// <summary>
            /// OAuth 2.0
            /// </summary>
            OAUTH2,
            /// <summary>
            /// SAML 2.0
            /// </summary>
            SAML2,
            /// <summary>
            /// Uživatele jsou ověřeni proti agendě KS Personal (v pracovnicich a v portálových rolích v KS) s povolením externích uživatelů
            /// </summary>
            KSPUE
        }

        /// <summary>
        /// Typy zdroje pro přečtení osobního čísla
        /// </summary>
        public enum ZdrojOsCislaType
        {
            /// <summary>
            /// Uživatelé KS portálu
            /// </summary>
            KSPU,
            /// <summary>
            /// Active Directory
            /// </summary>
            AD,
            /// <summary>
            /// Agenda Evidence zaměstnanců (přihlašovací jméno)
            /// </summary>
            EZ,
            /// <summary>
            /// Agenda Evidence zaměstnanců nebo tabulka SAP
            /// </summary>
            EZSAP,
            /// <summary>
            /// Azure
            /// </summary>
            AZ,
            /// <summary>
            /// Eos
            /// </summary>
            EOS,
            /// <summary>
            /// Eos4
            /// </summary>
            EOS4
        }

        /// <summary>
        /// Zda je povolena registrace
        /// </summary>
        public static bool RegistracePovolena
        {
            // Registration counts as enabled only when the Registrace setting is exactly the
            // lowercase text user. A missing setting yields an empty string and so false.
            // UzivatelPodleOsobnihoCisla1 uses this to choose between its two not-found messages.
            get
            {
                return 
                    AppConfiguration.GetAppSetting<string>("Registrace", "") == "user";
            }
        }

        /// <summary>
        /// Zda je povolen reset hesla
        /// </summary>
        public static bool ResetHeslaPovolen
        {
            get
            {
                // The values 1 and 2 both enable the reset flow. ResetHesla additionally unlocks
                // accounts locked by failed attempts, but only for 2. Any other value, including a
                // missing setting, disables the flow.
                string value = AppConfiguration.GetAppSetting<string>("PasswordReset", "");
                return value == "1" || value == "2";
            }
        }

        /// <summary>
        /// Typ přihlášení K dispozici pouzze v asp.net aplikacích
        /// </summary>
        public static LoginTypes LoginType
        {
            get
            {
                // The mode is read from the authentication section of web.config on every access
                // and nothing is cached. The cast assumes the section can be read, which holds
                // only under ASP.NET hosting.
                AuthenticationSection authNode = (AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication");

                if (authNode.Mode == AuthenticationMode.Windows)
                {
                    return LoginTypes.Windows;
                }
                else if (authNode.Mode == AuthenticationMode.Forms)
                {
                    // Forms mode is split by the login page address: a LoginUrl containing
                    // External (a case-sensitive Contains) marks the external login, and any other
                    // address marks the ordinary form.
                    if (authNode.Forms.LoginUrl.Contains("External"))
                    {
                        return LoginTypes.External;
                    }
                    else
                    {
                        return LoginTypes.Form;
                    }
                }
                else
                {
                    // Other authentication modes, such as None, map to LoginTypes.None. TypOvereni
                    // then finds no branch and stays unresolved.
                    return LoginTypes.None;
                }
            }
        }


        /// <summary>
        /// Typ ověření uživatele K dispozici pouzze v asp.net aplikacích
        /// </summary>
        public static TypOvereniEnum TypOvereni
        {
            get
            {
                // _typOvereni doubles as a cache, with None meaning not yet resolved. Once a value
                // is set, later configuration changes are not read again. If no branch below
                // assigns a value, the field stays None and this lookup runs again on the next
                // access.
                if (_typOvereni == TypOvereniEnum.None)
                {
                    if (LoginType == LoginTypes.Form)
                    {
                        // The setting is lowercased before validation and matching, so KSPU and
                        // kspu are the same. The validator throws for eos, eos4 and unknown text,
                        // so after it the switch only sees values it lists.
                        string s = AppConfiguration.GetAppSetting<string>("TypOvereni", string.Empty).ToLower();
                        validujTypOvereni(s);
                        switch (s)
                        {
                            case "ks":
                            case "kspu":
                            // An empty TypOvereni setting falls back to checking against
                            // prtl_users. This happens only after validujTypOvereni has confirmed
                            // that the default connection string has no %user% placeholder.
                            case "":
                                _typOvereni = TypOvereniEnum.KSPU;
                                break;
                            case "ad":
                                _typOvereni = TypOvereniEnum.AD;
                                break;
                            case "sql":
                                _typOvereni = TypOvereniEnum.SQL;
                                break;
                        }
                    }
                    else if (LoginType == LoginTypes.Windows)
                    {
                        // Windows authentication always maps to WindowsSSO, whatever the
                        // TypOvereni setting says.
                        _typOvereni = TypOvereniEnum.WindowsSSO;
                    } else if (LoginType == LoginTypes.External)
                    {
                        // ExternalLogin is matched as written, without lowercasing. Two of the
                        // accepted names give the same OAUTH2 result. An unknown or missing value
                        // leaves the type as None, so it is re-evaluated on the next access.
                        string s2 = AppConfiguration.GetAppSetting<string>("ExternalLogin", "");
                        switch (s2)
                        {
                            case "SelrozoOld":
                                _typOvereni = TypOvereniEnum.SelrozoOld;
                                break;
                            case "Selrozo":
                            case "OAUTH2":
                                _typOvereni = TypOvereniEnum.OAUTH2;
                                break;
                            case "SAML2":
                                _typOvereni = TypOvereniEnum.SAML2;
                                break;
                            default:
                                break;
                        }
                    }
                }
                return _typOvereni;

            }
            set
            {
                // The setter lets a host fix the type explicitly, as NastavUzivatele does for the
                // desktop app. Because the getter only computes while the field is None, a value
                // set here stays in force for the process.
                _typOvereni = value;
            }
        }

        /// <summary>
        /// Guards the lowercased TypOvereni setting before TypOvereni maps it, and throws
        /// SecurityException with a hint when the value cannot be used. A valid value returns
        /// silently.
        /// </summary>
        static void validujTypOvereni(string typ)
        {
            if (string.IsNullOrEmpty(typ))
            {
                // An empty setting is refused only when the connection string of the default
                // database contains the %user% placeholder. In that case the message suggests sql.
                ConnectionStringSettingsCollection connections = DatabaseInfo.GetConnectionStrings();

                string n = "";
                // A failure to read the default database name is swallowed and leaves n empty. The
                // %user% check is then skipped and no error is raised.
                try { n = DatabasePodleParam.GetDefautlDbName(); }
                catch (Exception) { };
                if (!string.IsNullOrEmpty(n) && connections[n] != null && connections[n].ConnectionString != null && connections[n].ConnectionString.Contains("%user%"))
                {
                    throw new SecurityException("Od verze 7641A je zapotřebí mít správně nastaven parametr TypOvereni, ve vašem případě je pravděpodobně správná hodnota: sql");
                }
            }
            else
            {
                // eos and eos4 are rejected here with a message that points them to ZdrojOsCisla,
                // where the same words are valid values.
                if (typ.Equals("eos") || typ.Equals("eos4"))
                {
                    throw new SecurityException("Od verze 7641A je zapotřebí mít správně nastaven parametr TypOvereni, ve vašem případě je pravděpodobně správná hodnota: kspu a původní hodnota " + typ + " by měla být v parametru ZdrojOsCisla");
                }
                else if (!typ.Equals("") && !typ.Equals("ks") && !typ.Equals("kspu") && !typ.Equals("ad") && !typ.Equals("sql"))
                {
                    // After the earlier checks, only ks, kspu, ad and sql get past this point; any
                    // other text reaches this exception with the value in the message.
                    throw new SecurityException("Od verze 7641A je zapotřebí mít správně nastaven parametr TypOvereni, neznámá hodnota: " + typ);
                }
            }
        }
        /// <summary>
        /// Chooses where personal numbers and logins are resolved. Unlike TypOvereni, this is
        /// recomputed on every read: desktop hosts read the ZdrojOsCisla parameter and web hosts
        /// read the app setting.
        /// </summary>
        public static ZdrojOsCislaType ZdrojOsCisla
        {
            get
            {
                string typ;
                if (Globals.IsDesktopApp())
                {
                    typ = Parametr_cti.Get("ZdrojOsCisla");
                }
                else
                {
                    typ = AppConfiguration.GetAppSetting<string>("ZdrojOsCisla", null);
                }

                // A missing value has a default only for KSPU and SQL verification. For AD and
                // WindowsSSO the message suggests ad when the directory connection and the
                // personal-number attribute name are both configured, and kspu otherwise. Every
                // other type, including None, throws with the list of allowed values.
                if (string.IsNullOrEmpty(typ))
                {
                    if (TypOvereni == TypOvereniEnum.KSPU || TypOvereni == TypOvereniEnum.SQL)
                        return ZdrojOsCislaType.KSPU;
                    else if (TypOvereni == TypOvereniEnum.AD || TypOvereni == TypOvereniEnum.WindowsSSO)
                    {
                        if (ADQuery.ConnectStringIsReady() && !String.IsNullOrEmpty(ADQuery.AttrName_OsCis))
                            throw new SecurityException("Od verze 7641A je povinné vyplnit parametr ZdrojOsCisla (správná hodnota pro vaši konfiguraci je pravděpodobně ad)!");
                        else
                            throw new SecurityException("Od verze 7641A je povinné vyplnit parametr ZdrojOsCisla (správná hodnota pro vaši konfiguraci je pravděpodobně kspu)!");
                    }
                    else
                        throw new SecurityException("Od verze 7641A je povinné vyplnit parametr ZdrojOsCisla (možné hodnoty: kspu, ez, ad, az, eos, eos4)!");
                }
                // The value is matched as given, without lowercasing, so only lowercase spellings
                // are accepted. For example, KSPU falls to the invalid-value exception.
                switch (typ)
                {
                    case "ks":
                    case "kspu":
                        return ZdrojOsCislaType.KSPU;
                    case "ad":
                        return ZdrojOsCislaType.AD;
                    case "ez":
                        return ZdrojOsCislaType.EZ;
                    case "ezsap":
                        return ZdrojOsCislaType.EZSAP;
                    case "eos":
                        return ZdrojOsCislaType.EOS;
                    case "eos4":
                        return ZdrojOsCislaType.EOS4;
                    case "az":
                        return ZdrojOsCislaType.AZ;
                    default:
                        throw new System.Security.SecurityException("Neplatná hodnota:" + typ + " pro parametr ZdrojOsCisla");
                }
            }
        }

        /// <summary>
        /// Cached verification type. The enum default None marks it as not yet resolved (see
        /// TypOvereni).
        /// </summary>
        static TypOvereniEnum _typOvereni;

        /// <summary>
        /// Null until ExterniUzivEnabled first runs. After that, the cached value is used for the
        /// rest of the process.
        /// </summary>
        static bool? _externiUzivEnabled = null;

        public static bool ExterniUzivEnabled
        {
            get
            {
                // Decides whether users with typ 'e' in prtl_users may sign in and are looked up
                // by their prtl_users login. Desktop hosts always allow them. Web hosts read
                // ExterniUziv once, with false as the default.
                if (!_externiUzivEnabled.HasValue)
                {
                    if (Globals.IsDesktopApp())
                    {
                        _externiUzivEnabled = true;
                    }
                    else
                    {
                        _externiUzivEnabled = AppConfiguration.GetAppSetting<bool>("ExterniUziv", false);
                    }
                }
                return _externiUzivEnabled.Value;
            }
        }

        /// <summary>
        /// Ověření uživatele při přihlašování pomocí formuláře Obecne/Prihlasen.aspx
        /// </summary>
        /// <param name="userName">Login</param>
        /// <param name="password">Heslo</param>
        /// <returns>Login uzivatele</returns>
        /// <exception cref="LoginException">Při dané chybě</exception>
        static string AutentizaceKs(string userName, string password, out decimal osCislo, out bool isExternalUser)
        {
            // Checks a login and password against prtl_users and returns the login spelling stored
            // there. Both inputs pass InputChecker.Heslo, and the login is then matched through
            // SparovaniUzivatele so that domain and case variants find the stored row. Every
            // failure ends in a LoginException carrying one of the Err codes.
            userName = InputChecker.Heslo(userName, "login");
            password = InputChecker.Heslo(password, "heslo");

            // The out parameters are given values before anything can throw, so callers always
            // receive defined values.
            isExternalUser = false;
            osCislo = Decimal.Zero;

            string login = SparovaniUzivatele(userName, "prtl_users", "login");
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo, typ, heslo, heslo_od, spatne_heslo, zamek, aktivovan " +
                "from prtl_users where login = " + SqlPrikaz.ValueToString(login)))
            {
                // If no row matches, control skips straight to the generic bad-credentials
                // exception at the end, so an unknown login and a wrong password look the same to
                // the caller.
                if (reader.Read())
                {
                    // Out parameters are passed by reference, so the caller already holds this
                    // personal number even if a later check throws. ZmenaHesla relies on this for
                    // expired passwords.
                    osCislo = reader.GetDecimal(0);
                    // A null aktivovan counts as active through the default 'a'. Any other value
                    // blocks the login, including 'n', set by RegistrationWithEmail, and 'e', set
                    // by SendActivationEmail.
                    string aktivovan = GetNullOrData.GetString(reader, "aktivovan", "a");

                    if (!string.IsNullOrEmpty(aktivovan) && aktivovan != "a")
                    {
                        throw new LoginException("[%Účet není aktivován%]", ErrAccountNotAct);
                    }

                    // The lock check comes before the password check, so a locked account is
                    // refused even with the right password, and its failed-attempt counter is not
                    // raised further.
                    if (GetNullOrData.GetString(reader, "zamek") == "a")
                    {
                        throw new LoginException("[%Účet je zablokován%]", ErrAccountLocked);
                    }

                    // The stored value is compared in two ways: against the SHA1-based hash of the
                    // entered password, and, through CodePassword, against a value derived from
                    // the stored text. Both calls use the same length argument, 44.
                    string hesloSHA1 = reader["heslo"].ToString().Trim();
                    string np = HashAndCrypto.CodePassword(hesloSHA1,44);
                    string hesloSHA2 = HashAndCrypto.GetHash(password, HashAndCrypto.HashType.SHA1, 44);
                    bool puvodniHesloOK = password == np;
                    bool shaHesloOK = hesloSHA1 == hesloSHA2;


                    // A match through CodePassword rewrites the column with the hash, so the
                    // user's next login succeeds through shaHesloOK instead.
                    if (puvodniHesloOK)
                    {
                        SqlPrikaz.ExecuteNonQuery("update prtl_users set heslo = '" + hesloSHA2 + "' where login = " + SqlPrikaz.ValueToString(login));
                    }

                    if (shaHesloOK || puvodniHesloOK)
                    {
                        // typ 'e' marks an external user. Such users are refused with
                        // ErrExtUsrNotAll when ExterniUzivEnabled is false, even if the password
                        // is correct.
                        string typUzivatele = GetNullOrData.GetString(reader, "typ", true);
                        if (typUzivatele != null && typUzivatele.Equals("e"))
                        {
                            isExternalUser = true;
                            if (!ExterniUzivEnabled)
                            {
                                throw new LoginException("[%Přihlášení externích uživatelů není povoleno v konfiguračním souboru%]", ErrExtUsrNotAll);
                            }
                        }

                        if (!isExternalUser)
                        {
                            // Password age is checked only for non-external users and only when
                            // PasswordExpiration is positive. A missing heslo_od counts as today
                            // and so passes. Example: with PasswordExpiration 90 and heslo_od 100
                            // days ago, 100 > 90 gives ErrPwdExpired.
                            int pocetDni = AppConfiguration.GetAppSetting<int>("PasswordExpiration", 0);
                            if (pocetDni > 0)
                            {
                                DateTime hesloOd = GetNullOrData.GetDateTime(reader, "heslo_od", DateTime.Today);
                                if ((DateTime.Today - hesloOd).TotalDays > pocetDni)
                                    throw new LoginException("[%Platnost hesla vypršela%]", ErrPwdExpired);
                            }
                        }

                        // A successful login clears the failed-attempt counter. This update comes
                        // after the expiry check, so a login refused as expired keeps its counter.
                        SqlPrikaz.ExecuteNonQuery("update prtl_users set spatne_heslo = null where login = " + SqlPrikaz.ValueToString(login), false);

                        reader.Close();

                        return login;
                    }
                    else if (!isExternalUser)
                    {
                        // For a wrong password, the counter is raised by one and written back.
                        // Example: with LockAfterWrongPasswords 3 and two earlier failures, this
                        // attempt makes 3 and sets zamek to 'a'. A setting of 0 never locks.
                        int spatnePokusy = GetNullOrData.GetInt32(reader, "spatne_heslo", 0);
                        spatnePokusy++;

                        SqlPrikaz.ExecuteNonQuery("update prtl_users set spatne_heslo = " + spatnePokusy.ToString() + " where login = " + SqlPrikaz.ValueToString(login), false);

                        int blokujPoPokusech = AppConfiguration.GetAppSetting<int>("LockAfterWrongPasswords", 0);
                        if (blokujPoPokusech > 0 && spatnePokusy >= blokujPoPokusech)
                            SqlPrikaz.ExecuteNonQuery("update prtl_users set zamek = 'a' where login = " + SqlPrikaz.ValueToString(login));
                    }
                }
                reader.Close();

                // Reached for an unknown login and for a wrong password after the counter update.
                // The message and code are the same in both cases.
                throw new LoginException("[%Neplatné přihlašovací údaje.%]", ErrBadCredentials);
            }
        }
        /// <summary>
        /// Overload for callers that need only the login. The personal number and the external flag
        /// are discarded.
        /// </summary>
        static string AutentizaceKs(string userName, string password)
        {
            decimal osCislo;
            bool isExternalUser;
            return AutentizaceKs(userName, password, out osCislo, out isExternalUser);
        }

        /// <summary>
        /// AutentizaceAD  - ověření správnosti loginu a hesla v doméně
        /// </summary>
        static public string AutentizaceAD(string userName, string password)
        {
            // ValidateUser on the directory connection checks the password and returns the name it
            // accepted. UpravaLoginuPoPrihlaseni then formats that name and, when SparovaniUziv is
            // set, matches it to the spelling stored in the table chosen by ZdrojOsCisla.
            userName = Globals.ADPripojeni.ValidateUser(userName, password);

            // sparovani loginu podle parametru SparovaniUziv, aby se v KS nejmenoval john a v doméně John
            userName = UpravaLoginuPoPrihlaseni(userName);

            return userName;
        }

        /// <summary>
        /// Ověření uživatele podle čísla karty
        /// </summary>
        /// <param name="cisloKarty">Číslo karty</param>
        /// <returns></returns>
        public static string AutentizaceKartou(string cisloKarty, string dbName)
        {
            // Signs a user in by card number: the number is hashed, looked up in prukazy, and the
            // owner's personal number is mapped to a login. Globals.Db is set first because every
            // later query runs against it. On any failure it is cleared again before the exception
            // is rethrown, so no half-set database is left behind.
            BraneVio.WriteLine("AutentizaceKartou start", "SpravaUziv");

            string login = string.Empty;

            Globals.Db = DatabasePodleParam.Create(dbName); 

            try
            {
                // An empty card number is refused before any query runs.
                if (String.IsNullOrEmpty(cisloKarty))
                {
                    throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Nepodařilo se načíst číslo karty%]."));
                }

                // The chip code is compared in hashed form, so the card number is hashed here
                // (SHA256, length argument 20). Only the hash is sent, as a bound parameter.
                string hash = HashAndCrypto.GetHash(cisloKarty, HashAndCrypto.HashType.SHA256, 20); 

                // Only cards whose row has system_pouziti 1, portal 'p' and vazba_osve 0 can sign
                // in.
                const string sql = "select os_cislo from prukazy  where chip_code = @chip_code and system_pouziti = 1 and portal = 'p' and vazba_osve = 0";
                ParametryPrikazu prms = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(prms, "chip_code", DbType.String, hash);

                // No row gives the default Decimal.Zero, which is treated as an unknown card.
                decimal osCislo = SqlPrikaz.ExecuteScalar<decimal>(sql, Decimal.Zero, ref prms);
                if (osCislo == Decimal.Zero)
                {
                    throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Tato karta není vedena u žádného zaměstnance%]."));
                }

                // UzivatelPodleOsobnihoCisla may also try the same person's numbers in other
                // companies. An empty result means no login exists for any of them.
                login = UzivatelPodleOsobnihoCisla(osCislo);
                if (String.IsNullOrEmpty(login))
                {
                    throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Přihlášení se nezdařilo%]."));
                }

                // The login is brought to the FormatLoginu form, as WindowsLogin does for Windows
                // accounts.
                login = FormatujLogin(login);
                BraneVio.WriteLine("AutentizaceKartou konec return '" + login + "'", "SpravaUziv");
                return login;
            }
            catch (Exception ex)
            {
                Globals.ClearDb();
                throw ex;
            }
        }

        /// <summary>
        /// Otestování připojení uživatele do SQL ověřením na existenci tabulky pracovnici
        /// </summary>
        static void AutentizaceSql()
        {
            try
            {
                // With SQL verification, the connection that FormPrihlaseni built from the entered
                // name and password is the proof. Any failure of this simple count on pracovnici,
                // whatever its cause, is reported as ErrSqlAuthFail.
                SqlPrikaz.ExecuteScalarInt32("select count(*) from pracovnici", 0);
            }
            catch (Exception)
            {
                throw new LoginException("[%Uživatele se nepodařilo ověřit proti databázi.%]", ErrSqlAuthFail);
            }
        }

      
        /// <summary>
        /// Vrací třídu typu StrOsCisloPodnik
        /// </summary>
        static List<StrOsCisloPodnik> GetStrOsCisloPodnik(decimal osCislo, bool prepinani_podniku = true)
        {
            // Collects the personal numbers under which the same person appears in other
            // companies, matched by birth number. First the person's own row supplies birth
            // number, names, company and document numbers; then every row with that birth number
            // is checked. With prepinani_podniku true (the default, used by OsCisloUzivatele),
            // other numbers are kept only when they have no login of their own. With false (used
            // by UzivatelPodleOsobnihoCisla), they are kept either way.
            List<StrOsCisloPodnik> strOsCislaPodnik = new List<StrOsCisloPodnik>();
            string dRC = "";
            string jmeno = "";
            string prijmeni = "";
            int idPodniku = 0;
            string cislo_op = "";
            string cislo_pasu = "";

            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT rodne_cislo, jmeno, prijmeni, id_podniku, cislo_op, cislo_pasu FROM pracovnici WHERE os_cislo = " + SqlPrikaz.ValueToString(osCislo)))
            {
                // If the number is not found, every field stays empty, and the narrowing below
                // then limits the second query to rows of the given number.
                if (reader.Read())
                {
                    jmeno = GetNullOrData.GetString(reader, "jmeno", "", true);
                    prijmeni = GetNullOrData.GetString(reader, "prijmeni", "", true);
                    dRC = GetNullOrData.GetString(reader, "rodne_cislo", "", true);
                    idPodniku = GetNullOrData.GetInt32(reader, "id_podniku", 0);
                    cislo_op = GetNullOrData.GetString(reader, "cislo_op", "", true);
                    cislo_pasu = GetNullOrData.GetString(reader, "cislo_pasu", "", true);
                }
            }

            // The join keeps only companies whose osoby row has a typ of 'vl' or 'sh'. Unless
            // PrepnutiPodniku is 2, rows are also limited to people who have started (up to
            // PrihlPredNastupem days early) and have not yet left.
            string sql = "select A.os_cislo, A.id_podniku, B.nazev, A.jmeno, A.prijmeni, A.cislo_op, A.cislo_pasu " +
                " from pracovnici A, osoby B, osoby_typ C" +
                " where A.rodne_cislo=" + SqlPrikaz.ValueToString(dRC) + " and B.id_osoby=C.id_osoby " +
                " and C.typ in ('vl', 'sh') " +
                " and A.id_podniku=B.id_podniku";

            // PrepnutiPodniku: 0 Ne 1 Ano 2 Povolit přihlášení do vystupujících a nevstupujících podniků
            if (Parametry.ParametrCti("PrepnutiPodniku") != "2")
                sql += " and A.datum_nastupu <= " + SqlPrikaz.DateTimeToString(DateTime.Today.AddDays(Globals.PrihlPredNastupem))
                    + " and (A.datum_vystupu >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + " or A.datum_vystupu is null)";
            // Without a usable birth number (empty or shorter than 9 characters), or without
            // multi-company mode, the query is narrowed to the given number itself, so only rows
            // of that number can come back.
            if (String.IsNullOrEmpty(dRC) || (dRC.Length < 9) || !Globals.IsViceIco)
                sql += " and A.os_cislo = " + SqlPrikaz.ValueToString(osCislo);

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    StrOsCisloPodnik temp_struct = new StrOsCisloPodnik();
                    temp_struct.OsCislo = GetNullOrData.GetDecimal(reader, 0, Decimal.Zero);
                    temp_struct.IdPodniku = GetNullOrData.GetInt32(reader, 1, 0);
                    temp_struct.NazevPodniku = GetNullOrData.GetString(reader, 2, "").Trim();
                    // A row is kept if it belongs to another company or is the starting number
                    // itself; another number in the same company is skipped. First and last names
                    // must then match, ignoring case.
                    if (idPodniku != temp_struct.IdPodniku || osCislo == temp_struct.OsCislo)
                    {
                        string temp_jmeno = GetNullOrData.GetString(reader, "jmeno", "", true);
                        string temp_prijmeni = GetNullOrData.GetString(reader, "prijmeni", "", true);
                        if(jmeno.ToLower() == temp_jmeno.ToLower() && prijmeni.ToLower() == temp_prijmeni.ToLower())
                        {
                            // For a 9-character birth number, a different number must also share a
                            // non-empty ID card number or passport number. Example: same names and
                            // birth number, but both documents differ or are empty, so the row is
                            // skipped.
                            if (dRC.Length == 9 && osCislo != temp_struct.OsCislo)
                            {
                                string temp_cislo_op = GetNullOrData.GetString(reader, "cislo_op", "", true);
                                string temp_cislo_pasu = GetNullOrData.GetString(reader, "cislo_pasu", "", true);

                                // pokud se neshoduje číslo OP ani číslo pasu, do kolekce se nepřidá
                                if (!((cislo_op == temp_cislo_op && !String.IsNullOrEmpty(cislo_op)) || (cislo_pasu == temp_cislo_pasu && !String.IsNullOrEmpty(cislo_pasu))))
                                {
                                    continue;
                                }
                            }
                            // When switching companies, a different number is kept only if it has
                            // no login of its own. An exception tagged LoginNotFound counts as no
                            // login, so the row is added. Any other exception skips the row, and
                            // so does a login that is found.
                            if (prepinani_podniku && osCislo != temp_struct.OsCislo)
                            {
                                string login = String.Empty;

                                try
                                {
                                    login = UzivatelPodleOsobnihoCisla1(temp_struct.OsCislo);
                                }
                                catch (AlriDor.Exceptions.NoticeException ne)
                                {
                                    if (ne.ExceptionTag != "LoginNotFound")
                                    {
                                        continue;
                                    }
                                }
                                catch (ADQueryException ad_query_ex)
                                {
                                    if (ad_query_ex.ExceptionTag != "LoginNotFound")
                                    {
                                        continue;
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                                // přidávají se jen osobní čísla bez vlastního přihlašovacího jména
                                if (!String.IsNullOrEmpty(login))
                                    continue;
                            }
                            // The starting number passes the same name test, so it lands in the
                            // list as well when its own row matched the query.
                            strOsCislaPodnik.Add(temp_struct);
                        }
                    }
                }
            }

            return strOsCislaPodnik;

        }


        /// <summary>
        /// Vrací Domain použ. jména
        /// </summary>
        static DomainUserName RozlozeniJmenaUzivatele(String domainUserName)
        {
            // Splits a login into domain, domain suffix and user name. Each part starts as an
            // empty string, so Compare never sees null. Example: ABC.xyz\novak gives DomainName
            // ABC, DomainSuffix xyz and UserName novak; a plain novak fills only UserName.
            DomainUserName Result = new DomainUserName();
            Result.DomainName = String.Empty;
            Result.DomainSuffix = String.Empty;
            Result.UserName = String.Empty;

            // Null, empty or blank input returns all three parts empty.
            if (String.IsNullOrWhiteSpace(domainUserName))
                return Result;

            domainUserName = domainUserName.Trim();

            // A backslash is looked for first, and a forward slash only when there is none. Only
            // the first separator splits, so everything after it, including further separators,
            // becomes UserName; a trailing separator leaves UserName empty.
            int pos = domainUserName.IndexOf('\\');
            if (pos < 0)
                pos = domainUserName.IndexOf('/');
            if (pos < 0)
            {
                // neobsahuje doménové jméno
                Result.UserName = domainUserName;
                return Result;
            }
            Result.DomainName = domainUserName.Left(pos);
            Result.UserName = (pos < domainUserName.Length ? domainUserName.Substring(pos + 1) : String.Empty);

            // The first dot in the domain part splits off the suffix. Without a dot, the suffix
            // stays empty and the whole domain part stays in DomainName.
            pos = Result.DomainName.IndexOf('.');
            if (pos >= 0)
            {
                Result.DomainSuffix = (pos < Result.DomainName.Length ? Result.DomainName.Substring(pos + 1) : String.Empty);
                Result.DomainName = Result.DomainName.Left(pos);
            }
            return Result;
        }


        /// <summary>
        /// Převede SID na textový řetězec.
        /// </summary>
        /// <param name="sid">SID</param>
        /// <returns>Textová reprezentace SIDu.</returns>
        private static string SidToHex(System.Security.Principal.SecurityIdentifier sid)
        {
            // Writes the binary form of the SID as two uppercase hex digits per byte, so a SID of
            // n bytes gives exactly 2n characters. The builder's maximum capacity is fixed at that
            // length.
            int len = sid.BinaryLength;
            byte[] bytes = new byte[len];
            sid.GetBinaryForm(bytes, 0);
            System.Text.StringBuilder sb = new System.Text.StringBuilder(len * 2, len * 2);
            for (int i = 0; i < len; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Osobní číslo uživatele - užívá se v Obecne/Prihlasen.aspx; Obecne/UzivProfily.aspx; ObecneDx/ObecneD6_PortalUsers.aspx
        /// </summary>
        /// <param name="userName">Login</param>
        /// <returns>Osobní číslo</returns>
        /// <exception cref="LoginException">Při dané chybě</exception>
        public static decimal OsCisloUzivatele(string userName, ref List<StrOsCisloPodnik> str_os_cisla, out bool isExternalUser)
        {
            // Finds the personal number for a login from the source named by ZdrojOsCisla, reports
            // whether the user is external, and fills str_os_cisla with the person's numbers in
            // other companies. Sources report failure differently: the prtl_users branch throws
            // LoginException; EZ, EZSAP and AZ throw SecurityException; EOS, EOS4 and AD depend on
            // their helper classes.
            userName = InputChecker.Heslo(userName, "login");


            BraneVio.WriteLine("OsCisloUzivatele start", "SpravaUziv");
            decimal osCislo = Decimal.Zero;
            // ZdrojOsCisla is read once here. It throws when the setting is missing or invalid,
            // before any lookup runs.
            ZdrojOsCislaType zdrojOsCislaType = SpravaUziv.ZdrojOsCisla;

            // externí uživatelé (záporné osobní číslo) se hledají mezi uživateli KS portálu
            if (ExterniUzivEnabled)
            {
                // When external users are allowed, a prtl_users row with typ 'e' and a negative
                // os_cislo for this login switches the source to prtl_users, whatever ZdrojOsCisla
                // says. A result that is not below zero keeps the configured source.
                string login = SparovaniUzivatele(userName, "prtl_users", "login");
                if (SqlPrikaz.ExecuteScalarDecimal("select os_cislo from prtl_users where login = " + SqlPrikaz.ValueToString(login) + " and typ='e'") < Decimal.Zero)
                {
                    zdrojOsCislaType = ZdrojOsCislaType.KSPU;
                }
            }

            // The EOS, EOS4 and AD sources ask their own helper classes by login. None of them
            // marks the user as external.
            if (zdrojOsCislaType == ZdrojOsCislaType.EOS)
            {
                osCislo = Eos.GetOsCislo(userName);
                isExternalUser = false;
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.EOS4)
            {
                osCislo = Eos4.GetOsCislo(userName);
                isExternalUser = false;
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.AD)
            {
                osCislo = Globals.ADPripojeni.ZjistiOsCislo(userName);
                isExternalUser = false;
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.EZ)
            {
                // EZ: the login is matched against prihl_jm in pracovnici. A zero result is
                // refused with a SecurityException that names the matched login.
                string login = SparovaniUzivatele(userName, "pracovnici", "prihl_jm");
                decimal os_cislo = (decimal)SqlPrikaz.ExecuteScalarDecimal("select os_cislo from pracovnici where prihl_jm = " + SqlPrikaz.ValueToString(login));
                if (os_cislo != Decimal.Zero)
                {
                    osCislo = os_cislo;
                }
                else
                {
                    throw new System.Security.SecurityException(String.Format(ReadGlobalResource.ZmenaTextu("[%V agendě 'Evidence zaměstnanců' není navedeno přihlašovací jméno {0}.%] [%Přístup byl zamítnut.%]"), login));
                }
                isExternalUser = false;
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.EZSAP)
            {
                // EZSAP appends progress lines to SAMLTrace.txt in the temp folder. Each write
                // sits in an empty catch, so a tracing failure cannot stop the lookup.
                try
                {
                    using (StreamWriter newTask = new StreamWriter( TempDirectory.FolderPath + "SAMLTrace.txt", true))
                    {
                        newTask.WriteLine(DateTime.Now.ToString() + " Načtení os. čísla ");
                        newTask.Flush();
                    }
                }
                catch { }
                // pracovnici.prihl_jm is tried first, then netid in the sap table, each after its
                // own SparovaniUzivatele matching. Access is refused only when both give zero.
                string login = SparovaniUzivatele(userName, "pracovnici", "prihl_jm");
                decimal os_cislo = (decimal)SqlPrikaz.ExecuteScalarDecimal("select os_cislo from pracovnici where prihl_jm = " + SqlPrikaz.ValueToString(login));
                if (os_cislo != Decimal.Zero)
                {
                    osCislo = os_cislo;
                    try
                    {
                        using (StreamWriter newTask = new StreamWriter(TempDirectory.FolderPath + "SAMLTrace.txt", true))
                        {
                            newTask.WriteLine(DateTime.Now.ToString() + " OS číslo nalezeno v pracovnicich");
                            newTask.Flush();
                        }
                    }
                    catch { }

                }
                else
                {
                    try
                    {
                        using (StreamWriter newTask = new StreamWriter(TempDirectory.FolderPath + "SAMLTrace.txt", true))
                        {
                            newTask.WriteLine(DateTime.Now.ToString() + " OS číslo nenalezeno v pracovnících");
                            newTask.Flush();
                        }
                    }
                    catch { }
                    login = SparovaniUzivatele(userName, "sap", "netid");
                    os_cislo = (decimal)SqlPrikaz.ExecuteScalarDecimal("select os_cislo from sap where netid = " + SqlPrikaz.ValueToString(login));
                    if (os_cislo != Decimal.Zero)
                    {
                        osCislo = os_cislo;
                        try
                        {
                            using (StreamWriter newTask = new StreamWriter(TempDirectory.FolderPath + "SAMLTrace.txt", true))
                            {
                                newTask.WriteLine(DateTime.Now.ToString() + " OS číslo nalezeno v SAP");
                                newTask.Flush();
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        throw new System.Security.SecurityException(String.Format(ReadGlobalResource.ZmenaTextu("[%V agendě 'Evidence zaměstnanců nebo SAP' není navedeno přihlašovací jméno {0}.%] [%Přístup byl zamítnut.%]"), login));
                    }
                }
                isExternalUser = false;
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.AZ)
            {
                try
                {
                    // AZ: the login itself is the personal number, so 12345 gives 12345. Any text
                    // that Convert.ToDecimal cannot parse, such as a name, is refused with
                    // SecurityException.
                    osCislo = Convert.ToDecimal(userName);
                    isExternalUser = false;
                }
                catch
                {
                    throw new System.Security.SecurityException(String.Format(ReadGlobalResource.ZmenaTextu("[%Uživatelské jméno {0} se nepodařilo převést na osobní číslo.%] [%Přístup byl zamítnut.%]"), userName));
                }
            }
            else
            {
                // Default (KSPU): the login is matched to prtl_users.login, and the number and the
                // type are read from one row. A missing row or a null or zero number throws
                // LoginException with ErrOsCislo.
                isExternalUser = false;
                decimal os_cislo = Decimal.Zero;
                string login = SparovaniUzivatele(userName, "prtl_users", "login");
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo, typ from prtl_users where login = " + SqlPrikaz.ValueToString(login)))
                {
                    if (reader.Read())
                    {
                        os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", Decimal.Zero);

                        string typUzivatele = GetNullOrData.GetString(reader, "typ", true);
                        if (typUzivatele != null && typUzivatele.Equals("e"))
                        {
                            isExternalUser = true;
                        }
                    }
                    reader.Close();
                }
                if (os_cislo != Decimal.Zero)
                {
                    osCislo = os_cislo;
                }
                else
                {
                    throw new LoginException(String.Format(ReadGlobalResource.ZmenaTextu("[%Uživatel {0} není uživatelem KS portálu.%] [%Přístup byl zamítnut.%]"), login), ErrOsCislo);
                }
            }
            // External users get an empty company list. Others get GetStrOsCisloPodnik with
            // switching on, so only numbers without their own login are offered.
            if (!isExternalUser)
            {
                str_os_cisla = GetStrOsCisloPodnik(osCislo);
            }
            else
            {
                str_os_cisla = new List<StrOsCisloPodnik>();
            }
            BraneVio.WriteLine("OsCisloUzivatele konec", "SpravaUziv");
            return osCislo;
        }

        public static decimal OsCisloUzivatele(string login, ref List<StrOsCisloPodnik> str_os_cisla)
        {
            bool isExternalUser;
            // Overload that discards the external-user flag.
            return OsCisloUzivatele(login, ref str_os_cisla, out isExternalUser);
        }


        public static decimal OsCisloUzivatele(string login)
        {
            bool isExternalUser;
            // Convenience overload that returns only the personal number. The company list is
            // built and then dropped.
            List<StrOsCisloPodnik> str_os_cisla = new List<StrOsCisloPodnik>();
            return OsCisloUzivatele(login, ref str_os_cisla, out isExternalUser);
        }



        /// <summary>
        /// Změna hesla uživatele - užívá se v Obecne/UzivNastaveni.aspx
        /// </summary>
        /// <param name="page">Stránka, odkud je volána, pro zobrazení hlášek</param>
        /// <param name="DbName">Databáze ke které se přihlásit</param>
        /// <param name="login">Login</param>
        /// <param name="stare">Staré heslo</param>
        /// <param name="nove">Nové heslo</param>
        /// <param name="noveOverene">Nové heslo ověření</param>
        /// <returns>Chybová hláška, nebo prázdný řetězec</returns>
        public static string ZmenaHesla(Page page, string DbName, string login, string stare, string nove, string noveOverene)
        {
            // Changes the password of a user checked against prtl_users. Problems the user can fix
            // come back as message text, and an empty string means success; the wrong verification
            // type throws instead. The old password is checked by AutentizaceKs. The new one must
            // then equal its confirmation, pass CheckPasswordStrength and not repeat recent
            // archived passwords before the hash is written and archived.
            login = InputChecker.Heslo(login, "login");
            stare = InputChecker.Heslo(stare, "stareHeslo");
            nove = InputChecker.Heslo(nove, "noveHeslo");

            // Only form login with KSPU verification keeps passwords in prtl_users, so every other
            // setup is refused outright.
            if (LoginType != LoginTypes.Form || TypOvereni != TypOvereniEnum.KSPU)
            {
                throw new SecurityException("Přístup byl zamítnut, změna hesla není dostupná pro typ ověřování " + TypOvereni.ToString());
            }

            // Globals.Db is replaced only when the request targets a database other than the
            // current one. The connection is then built with the login and the old password.
            if (DbName != Globals.DBName)
            {
                Globals.Db = DatabasePodleParam.Create(DbName, login, stare);
            }

            decimal osCislo = Decimal.Zero;

            bool isExternalUser = false;
            try
            {
                // An expired password is not an error here: the exception is swallowed, and
                // osCislo still holds the number because AutentizaceKs writes its out parameter
                // before the expiry check. Any other LoginException message is returned to the
                // caller. On the expired path, login keeps the caller's text rather than the
                // stored spelling.
                login = AutentizaceKs(login, stare, out osCislo, out isExternalUser);
            }
            catch (LoginException e)
            {
                if (e.Code != SpravaUziv.ErrPwdExpired) return e.Message;
            }

            // The confirmation must equal the new password exactly, including case.
            if (nove != noveOverene)
            {
                return "[%Hodnoty v polích Nové heslo a Nové heslo ověření se musí shodovat!%]";
            }

            // Kontrola složitosti hesla z konfiguráku
            string msgValid = CheckPasswordStrength(nove);
            if (msgValid != null)
                return msgValid;

            int posledNHesel = AppConfiguration.GetAppSetting<int>("LastPasswodsCheck", 0);
            // A positive LastPasswodsCheck value N compares the new password with this person's
            // newest N archived password entries, ordered by date and time. Null entries are
            // skipped without using up the count. Example: with N 2 and entries X, null, Y, Z,
            // only X and Y are compared, and the loop stops before Z.
            if (posledNHesel > 0)
            {
                bool existuje = false;
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select nove, datum, cas from archiv where os_cislo = " + osCislo.ToString() + " and tabulka = 'prtl_users' and vyznam = 'heslo' order by datum desc, cas desc"))
                {
                    while (reader.Read())
                    {
                        if (posledNHesel < 1)
                            break;

                        var stareheslo = GetNullOrData.GetString(reader, "nove");

                        if (stareheslo == null)
                            continue;
                        // Each entry is compared both as a hash of the new password and through
                        // CodePassword, the same two forms AutentizaceKs accepts at login.
                        string hesloPodle1 = HashAndCrypto.CodePassword(stareheslo, 44);
                        string hesloPodle2 = HashAndCrypto.GetHash(nove, HashAndCrypto.HashType.SHA1,44);

                        bool hesloPodle1OK = nove == hesloPodle1;

                        //porovnat hesla v archívu
                        if (hesloPodle2 == stareheslo || hesloPodle1OK)
                        {
                            existuje = true;
                            break;
                        }
                        posledNHesel--;
       
                    }
                }
                if (existuje)
                    return "[%Toto heslo jste již použil(a). Zvolte jiné.%]";
            }

            // Both values archived below are hashes. The old one is hashed from the entered text,
            // not read from the table.
            stare = HashAndCrypto.GetHash(stare, HashAndCrypto.HashType.SHA1, 44);
            nove = HashAndCrypto.GetHash(nove, HashAndCrypto.HashType.SHA1, 44);

            // heslo_od is reset to today, which starts a new PasswordExpiration period, and
            // generovane_heslo 'n' clears the temporary-password mark. The archive row and the
            // DocasneHeslo reset happen only if the update changed at least one row.
            if (SqlPrikaz.ExecuteNonQuery("update prtl_users set heslo='" + nove
                + "', heslo_od=" + SqlPrikaz.DateTimeToString(DateTime.Today)
                + ", generovane_heslo = 'n'"
                + " where os_cislo=" + osCislo.ToString()) > 0)
            {
                SqlPrikaz.ExecuteNonQuery("insert into archiv(os_cislo, uzivatel, tabulka, vyznam, stare, nove, datum, cas) VALUES (" + osCislo.ToString() + ", " + SqlPrikaz.ValueToString(login) + ", 'prtl_users', 'heslo', '" + stare + "', '" + nove + "', " + SqlPrikaz.DateTimeToString(DateTime.Today) + ", '" + DateTime.Now.ToLongTimeString() + "')");
                Globals.DocasneHeslo = false;
            }
            return "";
        }

        /// <summary>
        /// Dokončení žádosti stránky o reset hesla pro identifikaci uživatele
        /// </summary>
        /// <param name="DbName">Databáze ke které se přihlásit</param>
        /// <param name="login">Login zapomínajícího</param>
        /// <param name="url">Url pro reset hesla obsahující dbName, login a pKod</param>
        /// <returns>Chybová hláška</returns>
        public static string SendResetPasswordEmail(string dbName, string login, string url)
        {
            // Starts a password reset. It finds the user's personal number and work e-mail, stores
            // a fresh GUID in prtl_users.p_kod, and mails a link whose query (dbName, login, pKod)
            // is encrypted by QueryStringCrypto. Any failure, including a failed send, ends up as
            // the message of the caught exception and is returned; an empty string means the mail
            // went out.
            BraneVio.WriteLine("SendResetPasswordEmail(" + dbName + ", " + login + ", " + url + ")");

            string errMsg = "";
            try
            {
                dbName = InputChecker.Text(dbName, "dbName");
                login = InputChecker.Text(login, "login");

                Globals.Db = DatabasePodleParam.Create(dbName);

                decimal osCislo = Decimal.Zero;
                string email;
                string zadanyEmail = "";
                string p_kod;

                // With PasswordResetAuth 1, the user enters a work e-mail instead of a login. The
                // address is matched case-insensitively in telefony, the login comes from the
                // personal number, and the stored work e-mail must equal the entered one after
                // trimming and lowercasing.
                if (AppConfiguration.GetAppSetting<string>("PasswordResetAuth", "") == "1")
                {
                    zadanyEmail = login;
                    login = "";
                    osCislo = (decimal)SqlPrikaz.ExecuteScalarDecimal("select os_cislo from telefony where tel_kam in ('E-mail do práce','Email do práce') and UPPER(tel_cislo)=UPPER(" + SqlPrikaz.ValueToString(zadanyEmail) + ")");
                    if (osCislo == Decimal.Zero)
                    {
                        throw new Exception("[%E-mail není platný%]");
                    }
                    login = UzivatelPodleOsobnihoCisla(osCislo);
                    if (String.IsNullOrEmpty(login))
                    {
                        throw new Exception("[%Zaměstnanec nemá navedeno přihlašovací jméno%]");
                    }

                    email = AlriDor.Funkce.Pracovnik.GetEmailDoPrace(osCislo);
                    if (email.ToLower().Trim() != zadanyEmail.ToLower().Trim())
                    {
                        throw new Exception("[%Zaměstnanec zadal jiný e-mail než má naveden v systému%]");
                    }
                }
                else
                {
                    // Otherwise the input is a login. A SecurityException from the lookup is
                    // swallowed and leaves osCislo at zero, which then produces the invalid-login
                    // message below.
                    List<StrOsCisloPodnik> str_os_cisla = null;
                    bool isExternalUser = false;

                    try
                    {
                        osCislo = OsCisloUzivatele(login, ref str_os_cisla, out isExternalUser);
                    }
                    catch (System.Security.SecurityException)
                    {
                        { }
                    }

                    // External users are refused here, before the number check, with a message
                    // that sends them elsewhere.
                    if (isExternalUser)
                    {
                        throw new Exception("[%Nastavení nového hesla pro externího uživatele KS portálu je možné pouze v PeltaTix%]");
                    }

                    if (osCislo == Decimal.Zero)
                    {
                        throw new Exception("[%Neplatné přihlašovací jméno%]");
                    }
                    email = AlriDor.Funkce.Pracovnik.GetEmailDoPrace(osCislo);
                }

                if (String.IsNullOrEmpty(email))
                {
                    throw new Exception("[%Zaměstnanec nemá naveden E-mail do práce%]");
                }

                // The GUID becomes the one-time code. ResetHesla accepts a new password only
                // together with this exact value, and then replaces it. A second request
                // overwrites the code, so the earlier link stops working.
                p_kod = Guid.NewGuid().ToString();

                SqlPrikaz.ExecuteNonQuery("update prtl_users set p_kod=" + SqlPrikaz.ValueToString(p_kod) + " where os_cislo=" + osCislo.ToString());

                NameValueCollection query = new NameValueCollection();
                query.Add("dbName", dbName);
                query.Add("login", login);
                query.Add("pKod", p_kod);

                QueryStringCrypto crQu = new QueryStringCrypto();
                // AddEncryptQuery adds the three values to the given URL in encrypted form, so the
                // reset page can read back dbName, login and pKod.
                url = crQu.AddEncryptQuery(url, query);
                string subject = "KS Portál - [%Zapomenuté heslo%]";
                string body = ReadGlobalResource.ZmenaTextu("[%Pokud jste zapomněli heslo ke svému účtu {0}, klikněte na následující odkaz pro nastavení nového hesla.%] ", new object[] { login });
                body += "<a href=\"" + url + "\" target=\"_blank\">[%Nastavit nové heslo%]</a>";

                try
                {
                    // A send failure is logged with its details, but the caller receives only a
                    // general message through the outer handler.
                    TMailMessage mail = new TMailMessage(email, subject, body, AlriDor.Pozadavky.VariantaMailu.VyzvaAdresatovi);
                    mail.Send();
                }
                catch (Exception ex)
                {
                    ExceptionUtility.LogProcess(ex);
                    BraneVio.WriteLine("SendResetPasswordEmail - SendMailError: " + ex.Message);
                    throw new Exception("[%Odeslání mailu s odkazem pro nastavení nového hesla se nezdařilo%]");
                }
            }
            catch (Exception ex)
            {
                // The message of any exception becomes the return value, and the exception is also
                // logged.
                errMsg = ex.Message;

                BraneVio.WriteLine("SendResetPasswordEmail ends with Error: " + errMsg);
                ExceptionUtility.LogProcess(ex);
            }
            if (errMsg == "")
            {
                BraneVio.WriteLine("SendResetPasswordEmail ends with no error");
            }
            return errMsg;
        }


        public static string ResetHesla(string dbName, string login, string pKod, string rcLast3, string noveHeslo, string hesloZnovu)
        {
            // Finishes a reset started by SendResetPasswordEmail. The user supplies the login, the
            // code from the link, the last three digits of the birth number and the new password
            // twice. Checks run in a fixed order (feature enabled, matching entries, known login,
            // birth-number digits, strength, history), and the first failure is returned as text;
            // the code itself is checked by the final update.
            string resetHeslaTyp = AppConfiguration.GetAppSetting<string>("PasswordReset", "");
            if (!(resetHeslaTyp == "1" || resetHeslaTyp == "2") || LoginType != LoginTypes.Form || TypOvereni != TypOvereniEnum.KSPU)
            {
                return "[%Přístup zamítnut%]";
            }

            dbName = InputChecker.Text(dbName, "dbName");
            login = InputChecker.Text(login, "login");
            pKod = InputChecker.Heslo(pKod, "pKod");

            dbName = InputChecker.Text(dbName, "dbName");
            rcLast3 = InputChecker.Heslo(rcLast3, "rodneCislo");
            hesloZnovu = InputChecker.Heslo(hesloZnovu, "hesloZnovu");

            if (noveHeslo != hesloZnovu)
            {
                return "[%Nové heslo a heslo znovu se neshodují%]";
            }
            // Globals.Db is set only after the input checks, so all later lookups run in the
            // database named by the link.
            Globals.Db = DatabasePodleParam.Create(dbName);

            decimal osCislo = Decimal.Zero;

            List<StrOsCisloPodnik> str_os_cisla = null;
            bool isExternalUser = false;
            try
            {
                // A SecurityException from the lookup is swallowed, and a zero number then gives
                // the invalid-login message.
                osCislo = OsCisloUzivatele(login, ref str_os_cisla, out isExternalUser);
            }
            catch (System.Security.SecurityException)
            {
                { }
            }

            if (osCislo == Decimal.Zero)
            {
                return "[%Neplatné přihlašovací jméno%]";
            }
            // The last three characters of the trimmed birth number must equal rcLast3. For
            // example, a stored value ending in 1234 needs 234.
            if (!SqlPrikaz.ExecuteScalarString("select rodne_cislo from pracovnici where os_cislo=" + osCislo.ToString(), "").Trim().Right(3).Equals(rcLast3))
            {
                return "[%Poslední 3 číslice rodného čísla nejsou správně%]";
            }

            // Kontrola složitosti hesla z konfiguráku
            string msgValid = CheckPasswordStrength(noveHeslo);
            if (msgValid != null)
                return msgValid;

            // The same history check as in ZmenaHesla, against the newest LastPasswodsCheck
            // archive entries.
            int posledNHesel = AppConfiguration.GetAppSetting<int>("LastPasswodsCheck", 0);

            if (posledNHesel > 0)
            {
                bool existuje = false;
                using (IDataReader reader = SqlPrikaz.ExecuteReader("select nove, datum, cas from archiv where os_cislo = " + osCislo.ToString() + " and tabulka = 'prtl_users' and vyznam = 'heslo' order by datum desc, cas desc"))
                {
                    while (reader.Read())
                    {
                        if (posledNHesel < 1)
                            break;

                        var stareheslo = GetNullOrData.GetString(reader, "nove");

                        if (stareheslo == null)
                            continue;
                        string hesloPodle1 = HashAndCrypto.CodePassword(stareheslo, 44);
                        string hesloPodle2 = HashAndCrypto.GetHash(noveHeslo, HashAndCrypto.HashType.SHA1, 44);

                        bool hesloPodle1OK = noveHeslo == hesloPodle1;

                        //porovnat hesla v archívu
                        if (hesloPodle2 == stareheslo || hesloPodle1OK)
                        {
                            existuje = true;
                            break;
                        }
                        posledNHesel--;

                    }
                }
                if (existuje)
                    return "[%Toto heslo jste již použil(a). Zvolte jiné.%]";
            }

            string heslo_uloz = HashAndCrypto.GetHash(noveHeslo, HashAndCrypto.HashType.SHA1, 44);

            // The update sets the hash, starts a new expiry period, clears the temporary-password
            // mark and the failed counter, and replaces p_kod with a fresh GUID. It applies only
            // where p_kod still equals the code from the link, so zero updated rows means a wrong
            // or already used code.
            string sql = "update prtl_users set heslo='" + heslo_uloz
                + "', heslo_od=" + SqlPrikaz.DateTimeToString(DateTime.Today)
                + ", generovane_heslo = 'n'";

            sql += ", p_kod = " + SqlPrikaz.ValueToString(Guid.NewGuid().ToString()); 
            sql += ", spatne_heslo = null ";

            sql += " where os_cislo=" + osCislo.ToString()
                + " and p_kod=" + SqlPrikaz.ValueToString(pKod);

            if (SqlPrikaz.ExecuteNonQuery(sql) > 0)
            {
                // In mode 2, a second update clears zamek, limited to rows with zamek 'a' and
                // spatne_heslo at least LockAfterWrongPasswords. A setting of 0 skips it.
                if (resetHeslaTyp == "2")
                {
                    int blokujPoPokusech = AppConfiguration.GetAppSetting<int>("LockAfterWrongPasswords", 0);
                    if (blokujPoPokusech > 0)
                    {
                        sql = "update prtl_users set zamek = 'n' where os_cislo=" + osCislo.ToString()
                            + " and zamek = 'a' and spatne_heslo >= " + SqlPrikaz.ValueToString(blokujPoPokusech);
                        SqlPrikaz.ExecuteNonQuery(sql);
                    }
                }

                // The archive row gets an empty old value, because the old password is not known
                // during a reset.
                SqlPrikaz.ExecuteNonQuery("insert into archiv(os_cislo, uzivatel, tabulka, vyznam, stare, nove, datum, cas) VALUES (" + osCislo.ToString() + ", " + SqlPrikaz.ValueToString(login) + ", 'prtl_users', 'heslo', '', '" + heslo_uloz + "', " + SqlPrikaz.DateTimeToString(DateTime.Today) + ", '" + DateTime.Now.ToLongTimeString() + "')");
            }
            else
            {
                // Returned when the code did not match any row: a wrong code, or one already used
                // or replaced by a newer request.
                return "[%Ověřovací kód již není platný%]";
            }

            return "";
        }

        public static string ZmenaHeslaVL(string stare, string nove, string noveOverene)
        {
            // Changes the separate password that HashAndCrypto keeps for Globals.OsCislo under key
            // 90, the same key StareHesloVL reads. The old password is checked first and the new
            // one must match its confirmation; only then is it passed through InputChecker and
            // saved.
            if ("" != StareHesloVL(stare))
                return "[%Neplatné staré heslo%]";
            if (nove != noveOverene)
                return "[%Neplatné nové heslo%]";
            nove = InputChecker.Heslo(nove, "noveHeslo");
            HashAndCrypto.UlozHeslo(Globals.OsCislo, 90, nove);

            return "";
        }

        /// <summary>
        /// Ověření podle typu portálu
        /// </summary>
        /// <param name="typ_overeni">Typ ověření</param>
        /// <param name="dbName">Název databáze (pro zákazníky hostovanésítě)</param>
        /// <param name="userName">Uživatelské jméno</param>
        /// <param name="password">Heslo</param>
        /// <returns>Přihl. jméno</returns>
        public static string FormPrihlaseni(SpravaUziv.TypOvereniEnum typ_overeni, string dbName, string userName, string password)
        {
            // Runs one form login. In web hosts it first opens Globals.Db for dbName with the
            // entered credentials, then applies Zakaznik.IsValidWithoutCheckingOfExpiring and
            // refuses with its message and ErrBadCredentials, and finally verifies by typ_overeni.
            // Each successful path returns the login the session should use.
            BraneVio.WriteLine("FormPrihlaseni start", "SpravaUziv");

            if (Globals.IsWebApp())
            {
                Globals.Db = DatabasePodleParam.Create(dbName, userName, password);
            }

            string zakErrMsg = null;
            if (!Zakaznik.IsValidWithoutCheckingOfExpiring(out zakErrMsg))
            {
                throw new LoginException(zakErrMsg, ErrBadCredentials);
            }

            switch (typ_overeni)
            {
                // The SQL case returns the name unchanged, because the connection itself already
                // proved it.
                case TypOvereniEnum.SQL:
                    {
                        AutentizaceSql();
                        return userName;
                    }
                case TypOvereniEnum.AD:
                    {
                        userName = AutentizaceAD(userName, password);
                        return userName;
                    }
                // For prtl_users checks, the login is the stored spelling, and the
                // temporary-password flag is kept in Globals.DocasneHeslo. RedirectFromLoginPage
                // then sends such users to the settings page.
                case TypOvereniEnum.KSPU:
                    {
                        userName = AutentizaceKs(userName, password);
                        Globals.DocasneHeslo = ObsluhaDocasneHeslo(userName);
                        return userName;
                    }
                // The TypOvereni getter never produces KSPUE, so this branch runs only when a
                // caller passes it. External users pass straight through. Others are refused
                // unless a specific customer check holds and Windows login is active.
                case TypOvereniEnum.KSPUE:
                    decimal osCislo;
                    bool isExternalUser;
                    userName = AutentizaceKs(userName, password, out osCislo, out isExternalUser);
                    if (!isExternalUser)
                    {
                        if (Zakaznik.IsCurrent("USTAV_SOUD") && LoginType == LoginTypes.Windows)
                        {
                            Globals.DocasneHeslo = ObsluhaDocasneHeslo(userName);
                        }
                        else
                        {
                            throw new LoginException("[%Nejste externí uživatel, přihlaste se přes výchozí přihlašovací stránku%]");
                        }
                    }
                    return userName;

            }
            // The remaining types, such as WindowsSSO, OAUTH2, SAML2 and None, are not handled
            // here and end in this exception.
            throw new Exception("Nepodporovaná metoda ověření");
        }

        /// <summary>
        ///  Ověření podle parametru TypOvereni
        /// </summary>
        /// <param name="dbName">Název databáze</param>
        /// <param name="userName">Uživatelské jméno</param>
        /// <param name="password">Heslo</param>
        /// <returns>Přihl. jméno</returns>
        public static string FormPrihlaseni(string dbName, string userName, string password)
        {
            // Uses the configured TypOvereni, which never yields KSPUE.
            return SpravaUziv.FormPrihlaseni(TypOvereni, dbName, userName, password);
        }

        /// <summary>
        /// Připojení k databázi a kontrola platnosti zákazníka pro již ověřeného uživatele
        /// </summary>
        /// <param name="dbName">Název databáze</param>
        public static void PrihlaseniOverenehoUzivatele(string dbName)
        {
            // For a user whose identity is already accepted: opens Globals.Db without user
            // credentials in web hosts and applies the same customer check as FormPrihlaseni. A
            // refusal throws LoginException without an error code.
            BraneVio.WriteLine("PrihlaseniOverenehoUzivatele start", "SpravaUziv");

            if (Globals.IsWebApp()) { 
                Globals.Db = DatabasePodleParam.Create(dbName);
            }

            string zakErrMsg = null;
            if (!Zakaznik.IsValidWithoutCheckingOfExpiring(out zakErrMsg))
            {
                throw new LoginException(zakErrMsg);
            }
        }

        /// <summary>
        /// Vrací login uživatele podle osobního čísla a nastaveného zdroje osobních čísel
        /// </summary>
        /// <param name="osCislo">Osobní číslo</param>
        /// <returns>Login</returns>
        public static string UzivatelPodleOsobnihoCisla1(decimal osCislo)
        {
            // Maps one personal number to a login using the source from ZdrojOsCisla, the reverse
            // of OsCisloUzivatele. The current user's own number is answered from Globals.User
            // without a query. Not-found cases throw NoticeException tagged LoginNotFound, which
            // GetStrOsCisloPodnik treats as having no login.
            BraneVio.WriteLine("UzivatelPodleOsobnihoCisla1 start", "SpravaUziv");

            if (osCislo == Globals.OsCisloAktUser && !String.IsNullOrEmpty(Globals.User))
            {
                return Globals.User;
            }

            string login;
            ZdrojOsCislaType zdrojOsCislaType = ZdrojOsCisla;

            // When external users are enabled, a negative number whose prtl_users row has typ 'e'
            // is always resolved from prtl_users.
            if (ExterniUzivEnabled && osCislo < Decimal.Zero && SqlPrikaz.ExecuteScalarString("select typ from prtl_users where os_cislo = " + osCislo.ToString(), string.Empty).Equals("e"))
            {
                zdrojOsCislaType = ZdrojOsCislaType.KSPU;
            }

            if (zdrojOsCislaType == ZdrojOsCislaType.EOS)
            {
                login = Eos.GetLogin(osCislo);
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.EOS4)
            {
                login = Eos4.GetLogin(osCislo);
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.AD)
            {
                login = Globals.ADPripojeni.ZjistiLogin(osCislo);
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.EZ)
            {
                // EZ: prihl_jm is read and trimmed. An empty or missing value throws a
                // LoginNotFound notice.
                login = SqlPrikaz.ExecuteScalarString("select prihl_jm from pracovnici where os_cislo = " + osCislo.ToString(), string.Empty).Trim();
                if (String.IsNullOrEmpty(login))
                {
                    throw new NoticeException("Zaměstnanec s os. číslem " + osCislo.ToString() + " nebyl nalezen v agendě 'Evidence zaměstnanců'.", "LoginNotFound");
                }
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.EZSAP)
            {
                // EZSAP tries pracovnici.prihl_jm first and falls back to sap.netid. Only when
                // both are empty is the notice thrown.
                login = SqlPrikaz.ExecuteScalarString("select prihl_jm from pracovnici where os_cislo = " + osCislo.ToString(), string.Empty).Trim();
                if (String.IsNullOrEmpty(login))
                {
                    login = SqlPrikaz.ExecuteScalarString("select netid from sap where os_cislo = " + osCislo.ToString(), string.Empty).Trim();
                    if (String.IsNullOrEmpty(login))
                    {
                        throw new NoticeException("Zaměstnanec s os. číslem " + osCislo.ToString() + " nebyl nalezen v agendě 'Evidence zaměstnanců' ani tabulce 'SAP'.", "LoginNotFound");
                    }
                }
            }
            else if (zdrojOsCislaType == ZdrojOsCislaType.AZ)
            {
                try
                {
                    // AZ: the login is the number's text, the reverse of the Convert.ToDecimal
                    // mapping in OsCisloUzivatele.
                    login = osCislo.ToString();
                }
                catch
                {
                    throw new System.Security.SecurityException(String.Format(ReadGlobalResource.ZmenaTextu("[%Osobní číslo {0} se nepodařilo převést na uživ. jméno .%] [%Přístup byl zamítnut.%]"), osCislo));
                }
            }
            else
            {
                // Default: the number is looked up through PortalUsers.OsCisloToLogin. The
                // not-found text depends on RegistracePovolena and tells the user either to
                // register or that no user name is set.
                login = PortalUsers.OsCisloToLogin(osCislo);
                if (String.IsNullOrEmpty(login))
                {
                    if (RegistracePovolena)
                    {
                        throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Zaměstnanec s os. číslem {0} není dosud zaregistrován.%]", new object[] { osCislo }), "LoginNotFound");
                    }
                    throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Zaměstnanec s os. číslem {0} nemá zadáno uživatelské jméno.%]", new object[] { osCislo }), "LoginNotFound");
                }
            }

            BraneVio.WriteLine("UzivatelPodleOsobnihoCisla1 konec", "SpravaUziv");
            return login;
        }

        /// <summary>
        /// Vrací login uživatele podle osobního čísla, při více podnicích zkouší i osobní čísla téhož zaměstnance v ostatních podnicích
        /// </summary>
        /// <param name="adc_osCislo">Osobní číslo</param>
        /// <returns>Login</returns>
        public static string UzivatelPodleOsobnihoCisla(decimal adc_osCislo)
        {
            // In multi-company mode, the person's other numbers (from GetStrOsCisloPodnik without
            // the own-login filter) are tried after the given one, in list order, and the first
            // non-empty login wins. Example: for numbers 10 and 20, where 10 throws LoginNotFound
            // and 20 gives jan, the result is jan.
            BraneVio.WriteLine("UzivatelPodleOsobnihoCisla start", "SpravaUziv");

            string login = "";
            // The current user's own number is answered from Globals.User, as in
            // UzivatelPodleOsobnihoCisla1.
            if (adc_osCislo == Globals.OsCisloAktUser && !String.IsNullOrEmpty(Globals.User))
            {
                return Globals.User;
            }

            // The given number always comes first, and duplicates from the company list are not
            // added again.
            List<decimal> osCisla = new List<decimal>() { adc_osCislo };
            if (Globals.IsViceIco && !Globals.Verze.Contains("798"))
            {
                foreach (StrOsCisloPodnik str_os_cislo in GetStrOsCisloPodnik(adc_osCislo, false))
                {
                    if (!osCisla.Contains(str_os_cislo.OsCislo))
                    {
                        osCisla.Add(str_os_cislo.OsCislo);
                    }
                }
            }

            // Errors are remembered rather than thrown, so a failure for one number does not stop
            // the search through the others.
            Exception prvniChyba = null;
            foreach (decimal osCislo in osCisla)
            {
                try
                {
                    login = UzivatelPodleOsobnihoCisla1(osCislo);
                    if (!String.IsNullOrEmpty(login))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (prvniChyba == null)
                    {
                        prvniChyba = ex;
                    }
                }
            }

            // The first error is rethrown only when no number gave a login. If every lookup
            // returned empty without an error, the empty string is returned.
            if (String.IsNullOrEmpty(login) && prvniChyba != null)
            {
                throw prvniChyba;
            }

            BraneVio.WriteLine("UzivatelPodleOsobnihoCisla konec", "SpravaUziv");
            return login;
        }

        /// <summary>
        /// Zda je uživatel správcem (parametry spravce1 až spravce10 nebo nastavení Admins)
        /// </summary>
        /// <param name="user">Login</param>
        public static bool IsAdmin(string user)
        {
            // A user is an administrator when named by one of the parameters spravce1 to
            // spravce10, or listed in the semicolon-separated Admins setting. Comparisons are
            // exact and case-sensitive. A null or empty user is never an administrator.
            BraneVio.WriteLine("IsAdmin start", "SpravaUziv");

            if (String.IsNullOrEmpty(user))
            {
                return false;
            }

            for (int i = 1; i <= 10; i++)
            {
                if (Parametr_cti.Get("spravce" + i.ToString()) == user)
                {
                    return true;
                }
            }

            // The entry all makes everyone an administrator, but only in develop mode. Outside it,
            // all is just a name that no real login is likely to equal.
            List<string> admini = AppConfiguration.GetAppSettingList<string>("Admins", ";");
            if (Globals.IsDevelopMode && admini.Contains("all"))
            {
                return true;
            }
            if (admini.Contains(user))
            {
                return true;
            }

            BraneVio.WriteLine("IsAdmin konec", "SpravaUziv");
            return false;
        }

        /// <summary>
        /// Nastaví identitu hosta pro aktuální požadavek
        /// </summary>
        /// <param name="userName">Login</param>
        public static void SetGuestIdentidy(string userName)
        {
            // Replaces the request principal with a GuestIdentity for the login, with no roles.
            // Without an HTTP context it does nothing.
            if (HttpContext.Current == null)
            {
                return;
            }

            GenericPrincipal principal = new GenericPrincipal(new GuestIdentity(userName), new string[0]);
            HttpContext.Current.User = principal;
        }

        /// <summary>
        /// Vrací login přihlášeného Windows uživatele
        /// </summary>
        public static string WindowsLogin()
        {
            // Returns the caller's Windows account, brought to the FormatLoginu form. When the
            // request principal is already a WindowsIdentity, its name is used; otherwise the
            // process identity is used. Anonymous identities are refused on both paths.
            BraneVio.WriteLine("WindowsLogin start", "SpravaUziv");

            string login = string.Empty;
            if (HttpContext.Current.User.Identity is WindowsIdentity)
            {
                BraneVio.WriteLine("WindowsLogin HttpContext.Current.User.Identity IS WindowsIdentity", "SpravaUziv");
                if ((HttpContext.Current.User.Identity as WindowsIdentity).IsAnonymous)
                {
                    throw new SecurityException(ReadGlobalResource.ReadString("[%Zamítnut vstup anonymního uživatele.%]"));
                }
                login = HttpContext.Current.User.Identity.Name;
            }
            else
            {
                BraneVio.WriteLine("WindowsLogin HttpContext.Current.User.Identity IS NOT WindowsIdentity", "SpravaUziv");
                WindowsIdentity identita = WindowsIdentity.GetCurrent();
                if (identita.IsAnonymous)
                {
                    throw new SecurityException(ReadGlobalResource.ReadString("[%Zamítnut vstup anonymního uživatele.%]"));
                }
                // On the fallback path the process identity names the caller only under
                // impersonation, so identity impersonation must be switched on in web.config or
                // the login is refused.
                IdentitySection identitySection = (IdentitySection)WebConfigurationManager.GetSection("system.web/identity");
                if (!identitySection.Impersonate)
                {
                    throw new SecurityException(ReadGlobalResource.ReadString("[%Je vyžadováno zosobnění příchozího uživatele. Zosobnění není zapnuto v souboru web.config.%]"));
                }
                login = identita.Name;
            }

            login = FormatujLogin(login);
            BraneVio.WriteLine("WindowsLogin konec return '" + login + "'", "SpravaUziv");
            return login;
        }

        /// <summary>
        /// Formát loginu z parametru FormatLoginu
        /// </summary>
        public static string FormatLoginu()
        {
            // Desktop hosts read the FormatLoginu parameter and web hosts the app setting. An
            // empty result means FormatujLogin leaves logins unchanged.
            string format;
            if (Globals.IsDesktopApp())
            {
                format = Parametr_cti.Get("FormatLoginu");
            }
            else
            {
                format = AppConfiguration.GetAppSetting<string>("FormatLoginu", string.Empty);
            }
            return format;
        }

        /// <summary>
        /// Upraví login podle formátu (např. Domain\User nebo user@domain)
        /// </summary>
        /// <param name="login">Login</param>
        /// <param name="formatLoginu">Formát, při null se načte z parametru FormatLoginu</param>
        /// <returns>Upravený login</returns>
        public static string FormatujLogin(string login, string formatLoginu = null)
        {
            // Null or empty input is returned as it is, without reading the format.
            if (String.IsNullOrEmpty(login))
            {
                return login;
            }

            if (formatLoginu == null)
            {
                formatLoginu = FormatLoginu();
            }

            string domena = string.Empty;
            string uzivatel = string.Empty;
            char oddelovac = '\\';
            if (login.Contains("@"))
            {
                oddelovac = '@';
            }

            string[] casti = login.Split(new char[] { oddelovac });
            if (casti.Length == 1)
            {
                uzivatel = login;
            }
            else if (casti.Length == 2)
            {
                if (oddelovac == '@')
                {
                    uzivatel = casti[0];
                    domena = casti[1];
                }
                else
                {
                    uzivatel = casti[1];
                    domena = casti[0];
                }
            }

            // An empty format returns the login unchanged, so even logins of three or more parts
            // pass through. With a format set, an empty user part is refused.
            if (!String.IsNullOrEmpty(formatLoginu))
            {
                if (uzivatel == string.Empty)
                {
                    throw new SecurityException(ReadGlobalResource.ZmenaTextu("Je vyžadováno přihlašovací jméno ve tvaru {0}", new object[] { formatLoginu }));
                }

                string vysledek = "";
                oddelovac = '\\';
                if (formatLoginu.Contains("@"))
                {
                    oddelovac = '@';
                }
                else if (domena.Contains("."))
                {
                    domena = domena.Substring(0, domena.IndexOf('.'));
                }

                casti = formatLoginu.Split(new char[] { oddelovac });
                foreach (string cast in casti)
                {
                    // Any casing of domain in the format requires a domain, so a bare jan with the
                    // format Domain\User throws before the switch.
                    if (cast.ToLower().Equals("domain") && domena == string.Empty)
                    {
                        throw new SecurityException(ReadGlobalResource.ZmenaTextu("Je vyžadováno přihlašovací jméno ve tvaru {0}", new object[] { formatLoginu }));
                    }

                    string hodnota = "";
                    // Placeholders are case-sensitive and choose the casing: Domain and User keep
                    // it as given, DOMAIN and USER uppercase, domain and user lowercase. Any other
                    // token, such as UsEr or literal text, throws.
                    switch (cast)
                    {
                        case "Domain":
                            hodnota = domena;
                            break;
                        case "DOMAIN":
                            hodnota = domena.ToUpper();
                            break;
                        case "domain":
                            hodnota = domena.ToLower();
                            break;
                        case "User":
                            hodnota = uzivatel;
                            break;
                        case "USER":
                            hodnota = uzivatel.ToUpper();
                            break;
                        case "user":
                            hodnota = uzivatel.ToLower();
                            break;
                        default:
                            throw new SecurityException(ReadGlobalResource.ZmenaTextu("Nepovolený výraz v parametru FormatLoginu: {0}", new object[] { cast }));
                    }

                    // Values are joined with the output separator, and none is put before the
                    // first one.
                    if (vysledek.Length > 0)
                    {
                        vysledek += oddelovac.ToString();
                    }
                    vysledek += hodnota;
                }
                login = vysledek;
            }
            return login;
        }

        /// <summary>
        /// Úprava loginu po přihlášení - formátování a spárování podle parametru SparovaniUziv
        /// </summary>
        /// <param name="login">Login</param>
        /// <returns>Upravený login</returns>
        public static string UpravaLoginuPoPrihlaseni(string login)
        {
            // Formats the login and, when SparovaniUziv is set, replaces it with the matching
            // stored spelling. The table depends on ZdrojOsCisla: prtl_users for KSPU, and
            // pracovnici for EZ. Otherwise the currently valid rows of prv_user_role are used
            // outside the web or with the provider named KSRoleProvider; other setups keep the
            // formatted login.
            if (String.IsNullOrEmpty(login))
            {
                return login;
            }

            login = FormatujLogin(login);

            // Passing an empty where string turns off the default date filter, so every row of
            // prtl_users or pracovnici is a candidate.
            if (AppConfiguration.GetAppSetting<string>("SparovaniUziv", string.Empty) != string.Empty)
            {
                if (ZdrojOsCisla == ZdrojOsCislaType.KSPU)
                {
                    login = SparovaniUzivatele(login, "prtl_users", "login", "");
                }
                else if (ZdrojOsCisla == ZdrojOsCislaType.EZ)
                {
                    login = SparovaniUzivatele(login, "pracovnici", "prihl_jm", "");
                }
                else if (!Globals.IsWebApp() || System.Web.Security.Roles.Provider.Name == "KSRoleProvider")
                {
                    login = SparovaniUzivatele(login, "prv_user_role", "userna", " dat_od<='" + AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now) + "'  and (dat_do>='" + AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now) + "' or dat_do is null)");
                }
                // Forward slashes are turned into backslashes, so a matched login uses one
                // separator.
                login = login.Replace("/", "\\");
            }
            return login;
        }

        /// <summary>
        /// Vrací jméno aktuálního Windows uživatele
        /// </summary>
        public static string GetUserDomainName()
        {
            // Returns the name of the current Windows identity, with none of the anonymous checks
            // or formatting that WindowsLogin applies.
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Registrace uživatele podle rodného a osobního čísla
        /// </summary>
        /// <param name="dbName">Databáze</param>
        /// <param name="login">Login</param>
        /// <param name="passwd">Heslo</param>
        /// <param name="rodCislo">Rodné číslo</param>
        /// <param name="osCislo">Osobní číslo</param>
        public static void RegistraceRodCis(string dbName, string login, string passwd, string rodCislo, decimal osCislo)
        {
            // Registers a login for an employee proven by personal number and birth number. The
            // steps are input checks, password strength (only where passwords are stored), opening
            // Globals.Db with the new credentials, and matching the login to an existing spelling.
            // Registration is then refused if the login or the number is already registered, or if
            // no currently employed row has that birth number.
            dbName = InputChecker.Text(dbName, "dbName");
            login = InputChecker.Heslo(login, "login");
            rodCislo = InputChecker.Text(rodCislo, 11, "rodCislo");

            BraneVio.WriteLine("Registrace start", String.Format("login={0}, osCislo={1}", login, osCislo));

            if (LoginType == LoginTypes.Form && TypOvereni == TypOvereniEnum.KSPU)
            {
                string msgValid = CheckPasswordStrength(passwd);
                if (msgValid != null)
                {
                    throw new SecurityException(msgValid);
                }
            }

            Globals.Db = DatabasePodleParam.Create(dbName, login, passwd);

            // A null where with prtl_users adds no filter, so every stored login is compared.
            login = SparovaniUzivatele(login, "prtl_users", "login", null);

            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prtl_users where login = " + SqlPrikaz.ValueToString(login), 0) > 0)
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Login {0} je již zaregistrován.%]", new object[] { login }));
            }

            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prtl_users where os_cislo = " + osCislo.ToString(), 0) > 0)
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Osobní číslo {0} je již zaregistrováno.%]", new object[] { osCislo }));
            }

            // Employment window: started by today plus PrihlPredNastupem days, and either no exit
            // date or an exit date not before today.
            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from pracovnici where os_cislo = " + osCislo.ToString()
                + " and rodne_cislo = " + SqlPrikaz.ValueToString(rodCislo)
                + " and datum_nastupu <= " + SqlPrikaz.DateTimeToString(DateTime.Today.AddDays(Globals.PrihlPredNastupem))
                + " and (datum_vystupu >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + " or datum_vystupu is null)", 0) == 0)
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Zaměstnanec s uvedenými údaji není aktivní v evidenci.%]"));
            }

            if (LoginType != LoginTypes.Form || TypOvereni != TypOvereniEnum.KSPU)
            {
                passwd = null;
            }

            if (passwd != null)
            {
                passwd = HashAndCrypto.GetHash(passwd, HashAndCrypto.HashType.SHA1, 44);
            }

            // The password is stored as a hash only for form login with KSPU verification;
            // otherwise null is stored.
            SqlPrikaz.ExecuteNonQuery("insert into prtl_users (os_cislo, login, heslo, heslo_od) values(" + SqlPrikaz.ValueToString(osCislo) + "," + SqlPrikaz.ValueToString(login) + "," + SqlPrikaz.ValueToString(passwd) + "," + SqlPrikaz.ValueToString(DateTime.Today) + ")", true);

            BraneVio.WriteLine("Registrace konec", "SpravaUziv");
        }

        /// <summary>
        /// Registrace uživatele podle e-mailu do práce, účet se vytvoří neaktivovaný
        /// </summary>
        /// <param name="dbName">Databáze</param>
        /// <param name="login">Login</param>
        /// <param name="passwd">Heslo</param>
        /// <param name="email">E-mail do práce</param>
        /// <param name="osCislo">Osobní číslo</param>
        /// <param name="rodneCislo">Rodné číslo</param>
        /// <returns>Aktivační kód</returns>
        public static string RegistrationWithEmail(string dbName, string login, string passwd, string email, decimal osCislo, string rodneCislo = null)
        {
            // Creates an inactive account (aktivovan 'n') for the employee whose work e-mail
            // matches, and returns the activation code stored in p_kod; SendActivationEmail later
            // mails it. Unlike RegistraceRodCis, the birth number is checked only when
            // RegistraceRodneCislo is on.
            if (String.IsNullOrEmpty(dbName))
            {
                throw new SecurityException("Není zadána databáze.");
            }
            if (String.IsNullOrEmpty(login))
            {
                throw new SecurityException("Není zadán login.");
            }

            BraneVio.WriteLine("Registrace start", String.Format("login={0}", login));

            Globals.Db = DatabasePodleParam.Create(dbName, login, passwd);

            bool registraceRodneCislo = AppConfiguration.GetAppSetting<bool>("RegistraceRodneCislo", false);
            // With RegistraceRodneCislo on, the entered birth number must equal the one stored for
            // the given personal number. A null entry fails unless the stored value compares
            // equal.
            if (registraceRodneCislo && rodneCislo != AlriDor.Funkce.Pracovnik.RodneCislo(osCislo))
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Zadané rodné číslo a osobní číslo nesouhlasí%]"));
            }

            login = SparovaniUzivatele(login, "prtl_users", "login", null);

            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prtl_users where login = " + SqlPrikaz.ValueToString(login), 0) > 0)
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Login {0} je již zaregistrován.%]", new object[] { login }));
            }

            if (LoginType == LoginTypes.Form && TypOvereni == TypOvereniEnum.KSPU)
            {
                string msgValid = CheckPasswordStrength(passwd);
                if (msgValid != null)
                {
                    throw new SecurityException(msgValid);
                }
            }

            // With a known personal number, the e-mail must be one of that employee's work
            // e-mails. Setting CaseSensitive to false on the DataTable makes Select compare the
            // address without regard to case.
            if (osCislo != Decimal.Zero)
            {
                string sql = "SELECT tel_cislo FROM telefony WHERE tel_kam = 'E-mail do práce' AND os_cislo = @OsCislo";
                ParametryPrikazu prms = new ParametryPrikazu() { new VelmeZo("OsCislo", osCislo, DbType.Decimal) };
                DataTable emaily = SqlPrikaz.ExecuteCommand(sql, true, ref prms, null);
                emaily.CaseSensitive = false;
                if (emaily.Select("tel_cislo = " + SqlPrikaz.ValueToString(email)).Length == 0)
                {
                    throw new SecurityException(String.Format("Zaměstnanec s osobním číslem {0} nemá zadán email {1}, zkontrolujte zda je správně zadané osobní číslo a e-mail.", osCislo, email));
                }
            }
            else
            {
                // Without a number, the e-mail alone must identify exactly one employee. One row
                // supplies the number; no row, or several, throws, and for several the message
                // asks for the personal number (and the birth number when it is required).
                DataTable emaily = SqlPrikaz.ExecuteCommand("SELECT os_cislo, tel_cislo FROM telefony WHERE tel_kam = 'E-mail do práce'", true);
                emaily.CaseSensitive = false;
                DataRow[] radky = emaily.Select("tel_cislo = " + SqlPrikaz.ValueToString(email));
                if (radky.Length == 1)
                {
                    osCislo = GetNullOrData.GetDecimal(radky[0]["os_cislo"], Decimal.Zero);
                }
                else if (radky.Length == 0)
                {
                    throw new SecurityException("Email " + email + " nemá zadán žádný zaměstnanec.");
                }
                else
                {
                    string msg = "Email " + email + " má zadáno více zaměstnanců. Vyplňte i osobní číslo";
                    if (registraceRodneCislo)
                        msg += " a rodné číslo.";
                    else
                        msg += ".";
                    throw new SecurityException(msg);
                }
            }

            // This check comes after the number is known, so an e-mail-only registration is also
            // refused for an already registered employee.
            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prtl_users where os_cislo = " + osCislo.ToString(), 0) > 0)
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Osobní číslo {0} je již zaregistrováno.%]", new object[] { osCislo }));
            }

            // The same employment window as RegistraceRodCis, built with ValueToString for the
            // dates.
            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from pracovnici where os_cislo = " + osCislo.ToString()
                + " and datum_nastupu <= " + SqlPrikaz.ValueToString(DateTime.Today.AddDays(Globals.PrihlPredNastupem))
                + " and (datum_vystupu >= " + SqlPrikaz.ValueToString(DateTime.Today) + " or datum_vystupu is null)", 0) == 0)
            {
                throw new SecurityException(ReadGlobalResource.ZmenaTextu("[%Zaměstnanec s uvedenými údaji není aktivní v evidenci.%]"));
            }

            // The GUID is the activation code returned to the caller and stored with the account.
            string p_kod = Guid.NewGuid().ToString();

            if (LoginType != LoginTypes.Form || TypOvereni != TypOvereniEnum.KSPU)
            {
                passwd = null;
            }

            if (passwd != null)
            {
                passwd = HashAndCrypto.GetHash(passwd, HashAndCrypto.HashType.SHA1, 44);
            }

            // The password is stored as a hash only for form login with KSPU verification. The new
            // row has aktivovan 'n', so AutentizaceKs refuses it until it is activated.
            SqlPrikaz.ExecuteNonQuery("insert into prtl_users (os_cislo, login, heslo, heslo_od, p_kod, aktivovan) values(" + SqlPrikaz.ValueToString(osCislo) + "," + SqlPrikaz.ValueToString(login) + "," + SqlPrikaz.ValueToString(passwd) + "," + SqlPrikaz.ValueToString(DateTime.Today) + "," + SqlPrikaz.ValueToString(p_kod) + "," + SqlPrikaz.ValueToString("n") + ")", true);

            BraneVio.WriteLine("Registrace konec", "SpravaUziv");
            return p_kod;
        }

        /// <summary>
        /// Odeslání e-mailu s odkazem pro aktivaci účtu
        /// </summary>
        /// <param name="dbName">Databáze</param>
        /// <param name="email">E-mail do práce</param>
        /// <param name="osCislo">Osobní číslo</param>
        public static void SendActivationEmail(string dbName, string email, decimal osCislo)
        {
            // Mails the activation link for an account created by RegistrationWithEmail. The
            // employee is identified by personal number plus e-mail, or by a unique e-mail alone,
            // as during registration. Only an account with a code and aktivovan 'n' or 'e'
            // qualifies, so a repeat request resends the same code.
            if (String.IsNullOrEmpty(dbName))
            {
                throw new SecurityException("Není zadána databáze.");
            }
            if (String.IsNullOrEmpty(email))
            {
                throw new SecurityException("Není zadán email.");
            }

            BraneVio.WriteLine("SendActivationEmail start", "SpravaUziv");

            Globals.Db = DatabasePodleParam.Create(dbName);

            if (osCislo != Decimal.Zero)
            {
                string sql = "SELECT tel_cislo FROM telefony WHERE tel_kam = 'E-mail do práce' AND os_cislo = @OsCislo";
                ParametryPrikazu prms = new ParametryPrikazu() { new VelmeZo("OsCislo", osCislo, DbType.Decimal) };
                DataTable emaily = SqlPrikaz.ExecuteCommand(sql, true, ref prms, null);
                emaily.CaseSensitive = false;
                if (emaily.Select("tel_cislo = " + SqlPrikaz.ValueToString(email)).Length == 0)
                {
                    throw new SecurityException(String.Format("Zaměstnanec s osobním číslem {0} nemá zadán email {1}", osCislo, email));
                }
            }
            else
            {
                DataTable emaily = SqlPrikaz.ExecuteCommand("SELECT os_cislo, tel_cislo FROM telefony WHERE tel_kam = 'E-mail do práce'", true);
                emaily.CaseSensitive = false;
                DataRow[] radky = emaily.Select("tel_cislo = " + SqlPrikaz.ValueToString(email));
                if (radky.Length == 1)
                {
                    osCislo = GetNullOrData.GetDecimal(radky[0]["os_cislo"], Decimal.Zero);
                }
                else if (radky.Length == 0)
                {
                    throw new SecurityException("Email " + email + " nemá zadán žádný zaměstnanec.");
                }
                else
                {
                    throw new SecurityException("Email " + email + " ma zadáno více zaměstnanců. Vyplňte i osobní číslo.");
                }
            }

            string login = string.Empty;
            string p_kod = string.Empty;
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select login, p_kod from prtl_users where os_cislo = " + SqlPrikaz.ValueToString(osCislo) + " and p_kod is not null and (aktivovan = 'n' or aktivovan = 'e')"))
            {
                if (reader.Read())
                {
                    login = GetNullOrData.GetValue<string>(reader, "login", string.Empty).Trim();
                    p_kod = GetNullOrData.GetValue<string>(reader, "p_kod", string.Empty).Trim();
                }
            }

            if (login == string.Empty)
            {
                throw new SecurityException("Email " + email + " neodpovídá žádnému neaktivnímu účtu.");
            }

            // The link points to the activation page, with dbName, login and the code added in
            // encrypted form.
            string url = UrlUtility.ToAbsoluteUrl("~/Public/ActivateAccount.aspx", true);
            NameValueCollection query = new NameValueCollection();
            query.Add("dbName", dbName);
            query.Add("login", login);
            query.Add("pKod", p_kod);

            QueryStringCrypto crQu = new QueryStringCrypto();
            url = crQu.AddEncryptQuery(url, query);

            string subject = "KS Portál - Aktivace účtu";
            string body = "Klikněte na následující odkaz, pro aktivaci vašeho účtu " + login;
            body += "<br /><a href=\"" + url + "\" target=\"_blank\">Aktivace</a>";

            TMailMessage mail = new TMailMessage(email, subject, body, AlriDor.Pozadavky.VariantaMailu.VyzvaAdresatovi);
            mail.Send();

            // The state becomes 'e' only after Send returns, so a failed mail leaves it unchanged.
            // Both 'n' and 'e' are still refused by AutentizaceKs.
            SqlPrikaz.ExecuteNonQuery1P("update prtl_users set aktivovan='e' where os_cislo=@os_cislo", new VelmeZoOsCislo(osCislo), false);

            BraneVio.WriteLine("SendActivationEmail konec", "SpravaUziv");
        }

        /// <summary>
        /// Odhlášení uživatele
        /// </summary>
        public static void Odhlaseni()
        {
            // Ends the session: disconnects the directory connection if the session holds one,
            // closes the first trace listener when it is a BraneVioListener, signs out of forms
            // authentication, records the logout time, then clears cookies, abandons the session
            // and clears Globals.User and row rights.
            BraneVio.WriteLine("User " + Globals.User + " is logging out");

            if (SessionInfo.GetVariable("ADPripojeni") != null)
            {
                Globals.ADPripojeni.DisConnect();
            }

            if (AlriDor.Diagnostics.BraneVioListener.IsEnabled() && Trace.Listeners.Count > 0)
            {
                BraneVioListener listener = Trace.Listeners[0] as BraneVioListener;
                if (listener != null)
                {
                    listener.Close();
                }
            }

            if (HttpContext.Current.User.Identity is FormsIdentity)
            {
                FormsAuthentication.SignOut();
            }

            // The logout time is saved only for a user name that neither starts with ( nor ends
            // with ).
            if (Globals.UzivatelInfo != null && Globals.UzivatelInfo.UzivatelskeJmeno != null && !Globals.UzivatelInfo.UzivatelskeJmeno.StartsWith("(") && !Globals.UzivatelInfo.UzivatelskeJmeno.EndsWith(")"))
            {
                Globals.UzivatelInfo.DatumOdhlaseni = DateTime.Now;
                Globals.UzivatelInfo.Save();
            }

            // Request cookies are cleared, and an empty ASP.NET_SessionId cookie is sent so the
            // browser replaces its session id.
            HttpContext.Current.Request.Cookies.Clear();
            HttpContext.Current.Session.Abandon();
            HttpContext.Current.Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", ""));

            Globals.User = null;
            Globals.ClearRadPrava();
        }

        /// <summary>
        /// Inicializace uživatele - používá se ve funkci login v Obecne/Prihlasen.aspx.cs
        /// </summary>
        /// <param name="login">Login uživatele</param>
        public static void InicializaceUzivatele(string login)
        {
            // Sets up the session for an accepted login. It reopens the trace writer if a logout
            // closed it, stores the login in Globals.User, finds the personal number and company
            // list, and enforces employment dates. For non-mobile clients it then sets the admin
            // flag and a guest identity, loads multi-company data and roles, and applies an active
            // deputy setting. If any step throws, Globals.User is emptied and row rights cleared
            // before the exception is rethrown.
            if (AlriDor.Diagnostics.BraneVioListener.IsEnabled() && Trace.Listeners.Count > 0)
            {
                BraneVioListener listener = Trace.Listeners[0] as BraneVioListener;
                if (listener != null && listener.WriterIsNull)
                {
                    listener.CreateWriter();
                }
            }

            Globals.ClearRadPrava();

            login = InputChecker.Heslo(login, "login");
            Globals.User = login;

            try
            {
                List<StrOsCisloPodnik> str_os_cisla = new List<StrOsCisloPodnik>();
                // The numbers are reset before the lookup, so a failing lookup does not leave the
                // previous user's values in Globals.
                Globals.OsCisloAktUser = Decimal.Zero;
                Globals.OsCislo = Decimal.Zero;
                Globals.OsCislaVPodnicich = str_os_cisla;

                bool isExternalUser;
                decimal os_cislo = SpravaUziv.OsCisloUzivatele(login, ref str_os_cisla, out isExternalUser);
                Globals.IsExternalUser = isExternalUser;
                Globals.OsCisloAktUser = os_cislo;
                Globals.OsCislo = os_cislo;

                Globals.OsCislaVPodnicich = str_os_cisla;
                string roleePoVystupu;

                // A zero number is refused with ErrOsCislo, which stops the rest of the
                // initialisation.
                if (Globals.OsCislo == Decimal.Zero)
                {
                    throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Nezjištěno osobní číslo uživatele.%]"), ErrOsCislo);
                }

                if (!Globals.IsExternalUser)
                {
                    int pocetMesicuRolePoVystupu;
                    // PocetMesicuRolePoVystupu gives the number of months after leaving during
                    // which a former employee may still sign in; a missing or non-numeric value
                    // counts as 0. RolePoVystupu is stored for such users in
                    // Globals.RolePoVystupu.
                    string rolePoVystupu = AppConfiguration.GetAppSetting<string>("PocetMesicuRolePoVystupu", null);
                    roleePoVystupu = AppConfiguration.GetAppSetting<string>("RolePoVystupu", null);
                    if (!Int32.TryParse(rolePoVystupu, out pocetMesicuRolePoVystupu))
                    {
                        pocetMesicuRolePoVystupu = 0;
                    }

                    DateTime datumNastupu;
                    DateTime? datumVystupu;
                    if (!Funkce.Pracovnik.GetDatumNastupVystup(Globals.OsCislo, out datumNastupu, out datumVystupu))
                    {
                        throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Uživatel není naveden v evidenci zaměstnanců.%] ([%Os.číslo%] " + Globals.OsCislo.ToString() + ")"));
                    }

                    // Before the start date, login is open from PrihlPredNastupem days early.
                    // Example: a start in 7 days with 5 days allowed gives a first login date 2
                    // days from now, so today is refused and the message shows that date.
                    if (datumNastupu > DateTime.Today)
                    {
                        DateTime oc = datumNastupu.AddDays(Globals.PrihlPredNastupem * -1);
                        if (oc > DateTime.Today)
                            throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Jako nový zaměstnanec máte povoleno přihlášení až od {0}.%]", new object[] { oc.ToString("dd.MM.yyyy") }));
                    }
                    else if (datumVystupu.HasValue && datumVystupu.Value < DateTime.Today)
                    {
                        // After leaving, login stays open for the configured months counted from
                        // the exit date. With 0 months, any exit date before today is refused.
                        // Example: left 10 days ago with 3 months allowed, the login is still open
                        // and Globals.RolePoVystupu is set.
                        DateTime oc2 = datumVystupu.Value.AddMonths(pocetMesicuRolePoVystupu);
                        if (oc2 < DateTime.Today)
                            throw new LoginException(ReadGlobalResource.ZmenaTextu("[%Jako vystoupivší zaměstnanec jste měl povoleno přihlášení pouze do {0}.%]", new object[]{oc2.ToString("dd.MM.yyyy")}));
                        Globals.RolePoVystupu = roleePoVystupu;
                    }
                }

                if (!Globals.IsMobilClient())
                {
                    SessionInfo.SetVariable("admin_je", IsAdmin(login));
                    SetGuestIdentidy(login);

                    ViceIco.Load();

                    Prava_pro_uzivatele(login);

                    Prtl_zastup _zastup = new Prtl_zastup();
                    // An active deputy setting makes the session act for the represented person.
                    // That person's row rights are loaded, and the deputy role, if any, replaces
                    // the roles from Prava_pro_uzivatele together with matching action rights. If
                    // loading fails, a warning is shown, deputy mode is switched off and the
                    // user's own roles remain.
                    Str_zastup _zastup_str = _zastup.GetZastupovaneho(Globals.OsCisloAktUser);
                    Globals.Zastupovany = 0;

                    if (_zastup_str.zastupovany.HasValue && _zastup_str.zastupovany.Value != 0)
                    {
                        Globals.Zastupovany = _zastup_str.zastupovany.Value;
                        try
                        {
                            Globals.CreateRadPrava(Globals.Zastupovany);
                        }
                        catch (Exception ex)
                        {
                            ExceptionUtility.LogProcess(ex);
                            InfoPanel.SetMessage(ReadGlobalResource.ZmenaTextu("[%Zapnutý zástup nelze použít, nepodařilo se načíst práva zastupovaného%]") + " (" + ex.Message + ")", InfoPanelTyp.warning);
                            Globals.Zastupovany = 0;


                            // Clearing role_id skips the role replacement below, so the user keeps
                            // their own roles.
                            _zastup_str.role_id = null;

                            Prtl_zastup.UkoncitZapnuti(_zastup_str.zastupovany.Value);
                        }
                    }

                    if (_zastup_str.role_id != null)
                    {
                        SessionInfo.SetVariable("PravaAkce", AlriDor.Prava.PravaAkce.AkceProRole(new int[] { _zastup_str.role_id.Value }));
                        Globals.Role = new int[] { _zastup_str.role_id.Value };
                    }

                    PSearch.InitSearch();
                }
            }
            catch (Exception)
            {
                // The user is reset and row rights cleared, so a failed initialisation does not
                // leave a half-set identity; the original exception is rethrown.
                Globals.User = string.Empty;
                Globals.ClearRadPrava();
                throw;
            }
        }

        public static bool Prava_pro_uzivatele(string login)
        {
            // Decides the user's role ids, stores them in Globals.Role, and puts the action rights
            // for them into the session unless a PravaAkce value is already there. With the
            // profiles module, roles come from the user's profiles; without it, from
            // PravaAkce.GetUserRoleIDs. Always returns true.
            BraneVio.WriteLine("Načítání rolí start");

            int[] roleIDs = new int[0];
            bool profily = UzivProfily.ModulProfily();
            bool pr_existuji = true;

            // InitUziv runs only when the module is on and no default profile exists. Its result
            // decides the branch below; otherwise pr_existuji stays true.
            if (UzivProfily.ModulProfily() && !UzivProfily.ExistVychozi())
            {
                pr_existuji = UzivProfily.InitUziv();
            }

            if (!pr_existuji && profily)
            {
                List<int> vychoziProfily = UzivProfily.VychoziProfily();
                if (vychoziProfily.Count > 0)
                {
                    roleIDs = vychoziProfily.ToArray();
                }

                if (vychoziProfily.Count < 1)
                {
                    // When profiles could not be set up and no default profiles exist, the user
                    // gets role 0 plus PortalDocasneHeslo, and profily_trp is set to 0.
                    List<int> listRole = new List<int>() { 0 }; //default jiná role než 0 nebyla přidělena
                    int role = AlriDor.Prava.PravaAkce.GetRoleId("PortalDocasneHeslo");
                    listRole.Add(role); //přidá se role PortalDocasneHeslo
                    roleIDs = listRole.ToArray();
                    SessionInfo.SetVariable("profily_trp", "0");
                }
            }
            else
            {
                if (profily)
                {
                    roleIDs = UzivProfily.UzivRole(null);
                    SessionInfo.SetVariable("profily_trp", UzivProfily.DruhRadPrav().ToString());
                }
                // Fallback chain: profile roles first; without the module, the user's own roles;
                // with the module and still nothing, the default profiles.
                if (roleIDs == null || roleIDs.Length == 0)
                {
                    if (!profily)
                    {
                        roleIDs = AlriDor.Prava.PravaAkce.GetUserRoleIDs(login);
                    }
                }
                if ((roleIDs == null || roleIDs.Length == 0) && (profily))
                {
                    List<int> vychoziProfily = UzivProfily.VychoziProfily();
                    if (vychoziProfily.Count > 0)
                    {
                        roleIDs = vychoziProfily.ToArray();
                    };
                }
                // RadkovePrava.Role_id is set only on this branch, not on the fallback above.
                RadkovePrava.Role_id = roleIDs;
            }
            // Without the module, the role list is read once more from GetUserRoleIDs, and that
            // result is what gets stored.
            if (!UzivProfily.ModulProfily())
            {
                roleIDs = AlriDor.Prava.PravaAkce.GetUserRoleIDs(login);
            }
            for (int i = 0; i < roleIDs.Length; i++)
            {
                BraneVio.WriteLine("Načítání rolí", "Výčet", "roleIDs[" + i.ToString() + "]=" + roleIDs[i].ToString());
            }

            BraneVio.WriteLine("Načítání rolí konec");

            Globals.Role = roleIDs;


            BraneVio.WriteLine("Načítání akcí pro roli start");


            // Action rights already in the session are left in place. Odhlaseni abandons the
            // session, so the next login starts without them.
            if (SessionInfo.GetVariable("PravaAkce") == null)
                SessionInfo.SetVariable("PravaAkce", AlriDor.Prava.PravaAkce.AkceProRole(roleIDs));

            BraneVio.WriteLine("Načítání akcí pro roli konec");

            return true;
        }

     

        /// <summary>
        /// Funkce pro spuštění přihlášení na straně desktopové aplikace
        /// </summary>
        /// <param name="login">Login</param>
        /// <param name="typ_overeni">Typ ověření</param>
        /// <param name="os_cislo">Osobní číslo</param>
        /// <returns>TRUE - pokud je vše v pořádku</returns>
        public static bool NastavUzivatele(string login, string typ_overeni, out decimal os_cislo)
        {
            // Desktop entry point: sets TypOvereni from the given text and then runs
            // InicializaceUzivatele. Because the setter fills the cache, the chosen type stays in
            // force for the process. Returns true and records UserName in the session only when a
            // personal number was found.
            if (!Globals.IsDesktopApp())
            {
                throw new Exception("Funkce SpravaUziv.NastavUzivatele je určena pouze pro volání z desktopové aplikace skrze NetBridge!");
            }

            if (typ_overeni == null)
            { 
                // Null is treated like the empty string and so selects KSPU. Only empty, ks, kspu
                // and ad are accepted.
                typ_overeni = string.Empty;
            }

            switch (typ_overeni)
            {
                case "":
                case "ks":
                case "kspu":
                    {
                        SpravaUziv.TypOvereni = TypOvereniEnum.KSPU;
                        break;
                    }
                case "ad":
                    {
                        SpravaUziv.TypOvereni = TypOvereniEnum.AD;
                        break;
                    }
                default:
                    {
                        throw new Exception("Neplatný typ ověření: " + typ_overeni);
                    }
            }

            SpravaUziv.InicializaceUzivatele(login);
            os_cislo = Globals.OsCisloAktUser;

            if (os_cislo != Decimal.Zero)
            {
                SessionInfo.SetVariable("UserName", login);
            }

            return os_cislo != Decimal.Zero;
        }

        /// <summary>
        /// Kontrola složitosti hesla pro podmínky 
        /// </summary>
        /// <param name="password">heslo</param>   
        /// <returns>Pokud je heslo v pořádku, vrací null, jinak vrací hlášku</returns>
        public static string CheckPasswordStrength(string password)
        {
            // Returns null when the password is acceptable and a message otherwise. A
            // MinPasswordLength above 0 sets a minimum length. CheckPasswordComplexity true
            // requires at least three of four classes: digits, ASCII uppercase, ASCII lowercase
            // and the special characters below. Example: abcDEF12 has three classes and passes,
            // abcdef12 has two and fails. Letters with diacritics count in no class.
            Regex rLength = new Regex(@"[0-9]+");
            Regex rUppercase = new Regex(@"[A-Z]+");
            Regex rLowercase = new Regex(@"[a-z]+");
            // Characters outside this set, such as ^, ~, <, > and space, count in no class.
            Regex rSpecial = new Regex(@"[!@#%&/=_,:;\\\-\.\?\*\+\|\(\)\[\]\{\}\$]+");

            int minLength = AppConfiguration.GetAppSetting<int>("MinPasswordLength", 0);
            if (minLength > 0 && password.Length < minLength)
            {
                return "[%Minimální délka hesla je%]: " + minLength.ToString();
            }

            if (AppConfiguration.GetAppSetting<bool>("CheckPasswordComplexity", false))
            {
                int complexity = 0;
                if (rLength.IsMatch(password))
                    complexity++;
                if (rUppercase.IsMatch(password))
                    complexity++;
                if (rLowercase.IsMatch(password))
                    complexity++;
                if (rSpecial.IsMatch(password))
                    complexity++;
                if (complexity < 3)
                {
                    return "[%Heslo musí obsahovat minimálně 3 typy následujících znaků: číslice, malá písmena, velká písmena, speciální znaky%].";
                }
            }
            return null;
        }

        /// <summary>
        /// Funkce pro sparování a sjednocení uživatelů z různých doměn v různých tvarech. Pro použití po přihlášení uživatele na aplikaci.
        /// </summary>
        /// <param name="userName">uživatelské jméno z webu</param>
        /// <param name="tableName">tabulka z které se bude sparovat login</param>
        /// <param name="columnName">sloupec z které se bude sparovat login</param>
        /// <param name="where">podmínka u vyhledávání z příslušné tabulky</param>
        /// <returns>vrací spárované uživatelské jméno</returns>
        public static string SparovaniUzivatele(string userName, string tableName, string columnName, string where = null)
        {
            // Finds the stored spelling of a login in columnName of tableName, so that, depending
            // on SparovaniUziv, John and john, or DOM\john and john, are treated as one user. If
            // no row matches, or matching is off, the input is returned unchanged. The first
            // matching row in ascending column order wins.
            string sparujici_uzivatel = userName;
            string typSparovani = "";
            if (Globals.IsDesktopApp())
            {
                typSparovani = AlriDor.Funkce.Parametr_cti.Get("SparovaniUziv").ToUpper();
            }
            else
            {
                typSparovani = AlriDor.Funkce.AppConfiguration.GetAppSetting<string>("SparovaniUziv", "").ToUpper();
            }
            Boolean noDomain = false;
            Boolean caseInsesitive = false;
            // The setting is uppercased first, so ci works too. BEZDOMENY ignores the domain, CI
            // ignores case, and TRUE and CI-BEZDOMENY do both. N, FALSE, STRIKTNE, empty and any
            // unknown value return the input unchanged.
            switch (typSparovani)
            {
                case ("BEZDOMENY"):
                    noDomain = true;
                    break;
                case ("CI"):
                    caseInsesitive = true;
                    break;
                case ("TRUE"):
                case ("CI-BEZDOMENY"):
                    noDomain = true;
                    caseInsesitive = true;
                    break;
                case ("N"):
                case ("FALSE"):
                case ("STRIKTNE"):
                case (""):
                    return userName; // vrátíme původní hodnotu aniž bychom sahali
                default:
                    new Exception("Neplatná hodnota parametru SparovaniUziv v konfiguračním souboru!");
                    return userName; // vrátíme původní hodnotu aniž bychom sahali
            }

            // Only DomainName and UserName take part in the comparison and the suffix is ignored,
            // so DOM.cz\jan and DOM\jan match even when domains are compared.
            DomainUserName Vstup = RozlozeniJmenaUzivatele(userName);
            // A null where adds a validity filter for the two rights tables only, an empty where
            // adds none, and any other text is appended as the condition.
            string sql = "select distinct " + columnName + " from " + tableName;
            if (where == null)
            {
                if (tableName == "prv_user_role")
                    sql += " where dat_od<='" + AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now) + "'  and (dat_do>='" + AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now) + "' or dat_do is null)";
                else if (tableName == "prv_rad_prava")
                    sql += " where plati_od<='" + AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now) + "'  and (plati_do>='" + AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now) + "' or plati_do is null)";
            }
            else if (!String.IsNullOrEmpty(where))
                sql += " WHERE " + where;
            sql += " ORDER BY " + columnName;
            // Rows are read until the first match. Each stored value is trimmed, and a null reads
            // as empty.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    string sparovanyUzivatel = AlriDor.Data.GetNullOrData.GetString(reader, 0, String.Empty).Trim();

                    DomainUserName Vystup = RozlozeniJmenaUzivatele(sparovanyUzivatel);

                    if (Vstup.Compare(Vystup, noDomain, caseInsesitive))
                    {
                        // výsledek nalezen ;-)
                        sparujici_uzivatel = sparovanyUzivatel;
                        break;
                    }
                    // jinak pokracujem dal v cyklu
                }
                reader.Close();
            }
            return sparujici_uzivatel;
        }



        /// <summary>
        /// Zpracuje přesměrování z přihlašovací stránky
        /// </summary>
        /// <param name="userName">login uživatele</param>
        public static void RedirectFromLoginPage(string userName)
        {
            // Stores the login page path in the session as LoginUrl, then signs the user in with a
            // non-persistent forms cookie and redirects. Example: /app/Public/Prihlasen.aspx
            // becomes ~/Public/Prihlasen.aspx, and /app/Prihlasen.aspx becomes ~/Prihlasen.aspx.
            // Users with a temporary password always go to UzivNastaveni.aspx, even when a
            // ReturnUrl is present.
            String url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
            if (url.LastIndexOf("/Public/") > 0)
                url = "~" + url.Substring(url.LastIndexOf("/Public/"));
            else
                url = "~" + url.Substring(url.LastIndexOf("/"));

            // Logins through UrlLogin.aspx store an empty LoginUrl.
            if (url.EndsWith("UrlLogin.aspx"))
            {
                url = "";
            }

            HttpContext.Current.Session["LoginUrl"] = url;

            if (Globals.DocasneHeslo)
            {
                FormsAuthentication.SetAuthCookie(userName, false);
                HttpContext.Current.Response.Redirect("~/Obecne/UzivNastaveni.aspx");
            }
            else if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["ReturnUrl"]))
            {
                FormsAuthentication.SetAuthCookie(userName, false);
                string redirectUrl = FormsAuthentication.GetRedirectUrl(userName, false);
                // A single trailing slash is removed, and a target that is only the application
                // root is replaced by the forms DefaultUrl.
                if (redirectUrl.Length > 1 && redirectUrl.Right(1) == "/") // odstraníme tu nadbytečnou lomku
                    redirectUrl = redirectUrl.Substring(0, redirectUrl.Length - 1);
                if (redirectUrl.ToLower() == HttpRuntime.AppDomainAppVirtualPath.ToLower()) // pokud je jako odkaz jen nazev aplikace bez dalšího - defaultně se přesměruje na default.aspx
                    redirectUrl = FormsAuthentication.DefaultUrl;
                // The application segment of the target is rewritten to the casing found in the
                // current request path, in either direction.
                if ((redirectUrl.StartsWith("/ObveRia/")) && HttpContext.Current.Request.Path.Contains("/obveria/"))
                    redirectUrl = redirectUrl.Replace("/ObveRia/", "/obveria/");
                else if (redirectUrl == "/ObveRia" && HttpContext.Current.Request.Path.Contains("/obveria/"))
                    redirectUrl = "/obveria";

                if (redirectUrl.StartsWith("/obveria/") && HttpContext.Current.Request.Path.Contains("/ObveRia/"))
                    redirectUrl = redirectUrl.Replace("/obveria/", "/ObveRia/");
                else if (redirectUrl == "/obveria" && HttpContext.Current.Request.Path.Contains("/ObveRia/"))
                    redirectUrl = "/ObveRia";

                HttpContext.Current.Response.Redirect(redirectUrl);
            }
            else
            {
                FormsAuthentication.RedirectFromLoginPage(userName, false);
            }
        }

        /// <summary>
        /// Stará se o to aby se nepřihlašovalo se starým heslem do Závodní jídelny
        /// </summary>
        /// <param name="stare">Heslo</param>
        /// <returns>Prázdný řetězec, nebo chybové hlášení</returns>
        public static string StareHesloVL(string stare)
        {
            // Compares the entered old password with the value HashAndCrypto.HesloGet returns for
            // Globals.OsCislo under key 90, trimmed; the comparison is plain text. When nothing is
            // stored, only an empty or null entry is accepted.
            string heslo = HashAndCrypto.HesloGet(Globals.OsCislo, 90).Trim();

            if (String.IsNullOrEmpty(heslo) && String.IsNullOrEmpty(stare))
                return "";
            else if (stare == heslo)
                return "";
            else
            {
                return "Nesprávné heslo";
            }
        }

        /// <summary>
        /// Zjistí, zda má uživatel vygenerované dočasné heslo, a v tom případě zajistí roli PortalDocasneHeslo
        /// </summary>
        /// <param name="login">Login uživatele</param>
        /// <returns>True nebo false, zda se jedná o generované heslo</returns>
        public static bool ObsluhaDocasneHeslo(string login)
        {
            // In web hosts, reports whether prtl_users marks the login's password as generated
            // (generovane_heslo 'a'). In that case it also makes sure the PortalDocasneHeslo role
            // exists and has action 32 set to 1, creating the role when missing. Desktop hosts and
            // unknown logins return false. Any failure is wrapped in a new Exception with the
            // original as the inner exception.
            try
            {
                if (Globals.IsWebApp())
                {
                    using (IDataReader reader = SqlPrikaz.ExecuteReader("select generovane_heslo from prtl_users where login = " + SqlPrikaz.ValueToString(login)))
                    {
                        if (reader.Read())
                        {
                            if (GetNullOrData.GetString(reader, "generovane_heslo", true) == "a")
                            {
                                int id_role = -2;
                                if (!PravaAkce.RoleExists("PortalDocasneHeslo"))
                                {
                                    PravaAkce.CreateRole("PortalDocasneHeslo");
                                    id_role = PravaAkce.GetRoleId("PortalDocasneHeslo");
                                    Prtl_role_akce.UpdateAkce(id_role, 32, 1);
                                }
                                else
                                {
                                    id_role = PravaAkce.GetRoleId("PortalDocasneHeslo");
                                    // An existing role is updated only when its id is positive and
                                    // the action is currently 0.
                                    if (id_role > 0 && Prtl_role_akce.getStav(id_role, 32) == 0)
                                        Prtl_role_akce.UpdateAkce(id_role, 32, 1);
                                }
                                BraneVio.WriteLine("GetUserRoleIDs roleNames", "ObsluhaDocasneHeslo", "roleId='" + id_role.ToString() + "'");
                                return true;
                            }
                        }
                    }
                    return false;
                }
                else return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Nastala chyba při procesu změny dočasného hesla.", ex);
            }
        }

        /// <summary>
        /// Zkontroluje obsah návratového URL do KS Mzd
        /// </summary>
        public static void CheckReturnURL()
        {
            // After an external login, sends the user back to the address kept in the oauthRetURL
            // cookie. It runs only for the external login types OAUTH2, SAML2 and one more
            // accepted name, or for customers that Zakaznik.IsCurrent forces into this path.
            string extLoginType = AppConfiguration.GetAppSetting<string>("ExternalLogin", "");

            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                extLoginType = "KS";
            }

            if (Zakaznik.IsCurrent("JALREBEX_GROUP"))
            {
                extLoginType = "JALREBEX";
            }

            if (!(extLoginType == "OAUTH2" || extLoginType == "Selrozo" || extLoginType == "SAML2" || extLoginType == "KS" || extLoginType == "JALREBEX") )
            {
                return;
            }

            string returnURLCookie = null;

            // The null-conditional chain gives null when the context, request or cookie is
            // missing.
            returnURLCookie = HttpContext.Current?.Request?.Cookies["oauthRetURL"]?.Value;

            // Setting Expires a year in the past makes the browser delete the cookie, so the
            // stored address is used at most once. It is expired even when no redirect follows.
            System.Web.HttpContext.Current.Response.Cookies["oauthRetURL"].Expires = DateTime.Now.AddYears(-1);

            if (!string.IsNullOrEmpty(returnURLCookie))
            {
                // A redirect happens only when UrlUtility.IsApplicationUrl accepts the address;
                // otherwise the method returns and the normal flow continues.
                if (UrlUtility.IsApplicationUrl(returnURLCookie))
                {
                    HttpContext.Current.Response.Redirect(returnURLCookie);
                }
            }
        }
        /// <summary>
        /// Parsed parts of a login, as produced by RozlozeniJmenaUzivatele, which sets all three to
        /// non-null strings.
        /// </summary>
        private class DomainUserName
        {
            public String DomainName { get; set; }
            public String DomainSuffix { get; set; }
            public String UserName { get; set; }
            /// <summary>
            /// Two names are equal when the user names match and, unless NoDomain is set, the
            /// domain names match; CaseInsensitive lowercases both sides. DomainSuffix is never
            /// compared. Example: with NoDomain true, OTHER\Jan and jan match only when
            /// CaseInsensitive is also true.
            /// </summary>
            public bool Compare(DomainUserName b, bool NoDomain, bool CaseInsensitive)
            {
                if (CaseInsensitive)
                {
                    return ((NoDomain || this.DomainName.ToLower() == b.DomainName.ToLower()) && this.UserName.ToLower() == b.UserName.ToLower());
                }
                else
                {
                    return ((NoDomain || this.DomainName == b.DomainName) && this.UserName == b.UserName);
                }
            }

        }


        /// <summary>
        /// Ověření uživatele při přihlašování pomocí formuláře Obecne/Prihlasen.aspx. Desktopová varianta, vrací navíc i osCislo.
        /// </summary>
        /// <param name="userName">Login</param>
        /// <param name="password">Heslo</param>
        /// <returns>Login uzivatele</returns>
        /// <exception cref="LoginException">Při dané chybě</exception>
        public static string AutentizaceKsDesktop(string userName, string password, out decimal osCislo, out bool isExternalUser)
        {
            // Public wrapper over AutentizaceKs for desktop callers. It applies the same
            // activation, lock and expiry rules, the same failed-attempt counting, and the same
            // LoginException codes.
            return AutentizaceKs(userName, password, out osCislo, out isExternalUser);
        }


    }
}
