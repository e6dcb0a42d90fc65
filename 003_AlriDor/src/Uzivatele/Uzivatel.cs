/*
 * Collects audit data about one login and writes it to logarch, with name/value details in
 * logarch_prop under the same session_id. Initialize must run first. It fills SessionId, client
 * and server addresses, Stanice, ProcessId, login time, Obdobi, Verze, user name and connection
 * details, and cuts text to fixed lengths. SetGDPRAudit then writes either a successful login
 * through Save or a failed one through SaveIncorrect. Once DatumOdhlaseni is set, a later Save
 * only updates dat_odhlaseni of that session row. Database errors while saving are swallowed, so
 * none of the save methods throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Web.SessionState;
using System.Net;
using System.Diagnostics;
using System.Web;

namespace AlriDor.Uzivatele
{
    /// <summary>
    /// Třída, která uchovává informací o aktuálním uživatel
    /// </summary>
    public class Uzivatel
    {
        /// <summary>
        /// ID sezení je propojeno s mainProcess přihlášeným uživatelem
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Typ aplikace
        /// </summary>
        public string AppType
        {
            // Always "PO"; written to logarch.app_type.
            get
            {
                return "PO";
            }
        }

        /// <summary>
        /// Id of the server process, or -1 if it could not be read. SaveIncorrect stores it
        /// negated.
        /// </summary>
        public int? ProcessId { get; set; }

        /// <summary>
        /// Datum přihlášení
        /// </summary>
        public DateTime DatumPrihlaseni { get; set; }

        /// <summary>
        /// Datum odhlášení
        /// </summary>
        public DateTime? DatumOdhlaseni { get; set; }

        /// <summary>
        /// Datum obdobi
        /// </summary>
        public DateTime? Obdobi { get; set; }

        /// <summary>
        /// Verze programu
        /// </summary>
        public string Verze { get; set; }

        /// <summary>
        /// Uživatelské jmeno
        /// </summary>
        public string UzivatelskeJmeno { get; set; }

        /// <summary>
        /// Aktuální stanice ze které se uživatel přihlásil do aplikace
        /// </summary>
        public string Stanice { get; set; }

        /// <summary>
        /// Id uživatelského profilu
        /// </summary>
        public int? IdProfilu => null;

        /// <summary>
        /// Otisk přihlášeneho uživatele
        /// </summary>
        public string Otisk
        {
            // Reads SessionId, ProcessId, DatumPrihlaseni, Obdobi, UzivatelskeJmeno, Verze and
            // Stanice, so it means something only after Initialize. A null UzivatelskeJmeno, Verze
            // or Stanice makes it throw.
            get
            {
                // The login time becomes fixed-width digits in the form yyyy-MM-dd HH:mm:ss.
                string datumPrihlaseni = "" + DatumPrihlaseni.Year.ToString("D4") + "-" + DatumPrihlaseni.Month.ToString("D2") + "-" + DatumPrihlaseni.Day.ToString("D2") + " " + DatumPrihlaseni.Hour.ToString("D2") + ":" + DatumPrihlaseni.Minute.ToString("D2") + ":" + DatumPrihlaseni.Second.ToString("D2");
                // Obdobi adds yyyy-MM-dd, or nothing when unset.
                string datumObdobi = Obdobi != null ? "" + Obdobi.Value.Year.ToString("D4") + "-" + Obdobi.Value.Month.ToString("D2") + "-" + Obdobi.Value.Day.ToString("D2") : "";
                // Joins the HASH prefix, session, process, both dates, user name, version and
                // station, then hashes the text with MD5. A missing ProcessId adds nothing.
                // Padding followed by Trim leaves just the trimmed text, so whitespace at either
                // end of these values does not change the hash.
                return HashAndCrypto.GetHash("HASH" + (SessionId.ToString()) + (ProcessId.HasValue ? ProcessId.ToString() : null) + datumPrihlaseni + datumObdobi + UzivatelskeJmeno.PadLeft(64).Trim() + Verze.Trim() + Stanice.PadLeft(128).Trim(), HashAndCrypto.HashType.MD5);
            }
        }
        /// <summary>
        /// IP uživatele
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// Name/value details gathered by Initialize and the save methods; each one is written to
        /// logarch_prop under this SessionId.
        /// </summary>
        public List<Logarch_Prop> PridruzeneInformace { get; set; }


        /// <summary>
        /// Nastaví parametry přihlášenému se uživateli a vše uloží do databáze
        /// </summary>
        /// <returns></returns>
        public void Initialize(string dbName, string login, HttpRequest request)
        {
            // Starts a fresh list, so details from an earlier Initialize on the same object are
            // dropped.
            PridruzeneInformace = new List<Logarch_Prop>();
            string dataSource, userId;
            var cStrings = AlriDor.Data.DatabaseInfo.GetConnectionStrings();
            // dbName must name an entry in the connection strings; a blank one is replaced by the
            // default name.
            if (string.IsNullOrEmpty(dbName))
            {
                dbName = AlriDor.Data.DatabasePodleParam.GetDefautlDbName();
            }
            var clientIpAddress = request.UserHostAddress;
            try
            {
                // External_IP is the last address in the server's own host entry, not the
                // client's. Any DNS failure records Neznámý, and an empty address list adds
                // nothing.
                var host = Dns.GetHostEntry(Dns.GetHostName());
                int last = host.AddressList.Length;
                if (last > 0)
                {
                    string externalIp = host.AddressList[last - 1].ToString();
                    if (externalIp?.Length > 254)
                    {
                        externalIp = externalIp.Substring(0, 254);
                    }
                    PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = externalIp, Polozka = "External_IP" });
                }
            }
            catch (Exception)
            {
                PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = "Neznámý", Polozka = "External_IP" });
            }
            try
            {
                IP = clientIpAddress;
            }
            catch (Exception)
            {
                IP = "Neznámý";
            }
            // The client address, like the other detail values, is cut to 254 characters.
            if (IP?.Length > 254)
            {
                IP = IP.Substring(0, 254);
            }
            PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = IP, Polozka = "Local_IP" });
            try
            {
                // Stanice is the reverse-DNS name of the client address. If that fails, the
                // server's own machine name is used, and Neznámý only when that also fails. It is
                // then cut to 127 characters.
                Stanice = Dns.GetHostEntry(clientIpAddress).HostName;
            }
            catch (Exception)
            {
                try
                {
                    Stanice = Environment.MachineName;
                }
                catch
                {
                    Stanice = "Neznámý";
                }
            }
            if (Stanice?.Length > 127)
            {
                Stanice = Stanice.Substring(0, 127);
            }
            // A new number from the logarch session_id sequence; it keys the logarch row and every
            // logarch_prop row of this login.
            SessionId = SqlPrikaz.NextVal("logarch", "session_id");//vybere dalsi(+1) cislo pro stavajici uzivatele
            try
            {
                ProcessId = Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
                ProcessId = -1;
            }

            // pridružené inforamece
            PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = DateTime.Now.ToLongTimeString(), Polozka = "ServerTime" });
            // HttpContext.Current must be set, so Initialize has to run inside a web request.
            PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = HttpContext.Current.Server.MachineName, Polozka = "ServerName" });

            DatumPrihlaseni = DateTime.Now; //aktualni cas
            Obdobi = Akt_obdobi.Get();
            Verze = Globals.Verze;
            UzivatelskeJmeno = login;
            // The user name is cut to 63 characters.
            if (UzivatelskeJmeno?.Length > 63)
            {
                UzivatelskeJmeno = UzivatelskeJmeno.Substring(0, 63);
            }
            //jmeno DB serveru, ke které je uživatel připojen
            string dbProvider = cStrings[dbName].ProviderName?.Trim();
            if (dbProvider?.Length > 254)
            {
                dbProvider = dbProvider?.Substring(0, 254);
            }
            // A missing provider name is stored as an empty string.
            PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = dbProvider ?? "", Polozka = "Db_Provider" });
            var dbNameValue = cStrings[dbName]?.Name ?? "";
            if (dbNameValue?.Length > 254)
            {
                dbNameValue = dbNameValue.Substring(0, 254);
            }
            PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = dbNameValue, Polozka = "Db_Name" });

            // Lower-cased so that the switch matches provider names regardless of case.
            dbProvider = dbProvider?.ToLower();
            try
            {
                // Only the SQL Server case adds a Database item, taken from the initial catalog;
                // the Oracle and ODBC/Informix cases set only source and user. An unknown
                // provider, or a connection string that fails to parse, records Neznámý for
                // database, source and user.
                switch (dbProvider)
                {
                    case "system.data.sqlclient":
                        SqlConnectionStringBuilder sctbs = new SqlConnectionStringBuilder(cStrings[dbName].ToString());
                        string dbStr = null;
                        dbStr = sctbs.InitialCatalog;
                        dataSource = sctbs.DataSource;
                        userId = sctbs.UserID;
                        if (!string.IsNullOrWhiteSpace(dbStr))
                        {
                            PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = dbStr == null ? null : dbStr.Trim(), Polozka = "Database" });
                        }
                        break;

                    case "system.data.oracleclient":
                        System.Data.OracleClient.OracleConnectionStringBuilder octbs = new System.Data.OracleClient.OracleConnectionStringBuilder(cStrings[dbName].ToString());
                        dataSource = octbs.DataSource;
                        userId = octbs.UserID;
                        break;

                    case "system.data.odbc":
                    case "ibm.data.informix":
                        OdbcConnectionStringBuilder ocstbs = new OdbcConnectionStringBuilder(cStrings[dbName].ToString());
                        dataSource = ocstbs.Dsn;
                        // The ODBC user is read only from the Uid key. Without that key userId
                        // stays null and no Db_User item is added.
                        userId = ocstbs.ContainsKey("Uid") ? ocstbs["Uid"].ToString() : null;
                        break;

                    default:
                        PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = "Neznámý", Polozka = "Database" });
                        dataSource = "Neznámý";
                        userId = "Neznámý";
                        break;
                }
            }
            catch (Exception)//nastavení základních údajů v případě chyby v ConnectionStings
            {
                PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = "Neznámý", Polozka = "Database" });
                dataSource = "Neznámý";
                userId = "Neznámý";
            }
            // Source and user are cut to 254 characters and added, trimmed, only when they are not
            // blank.
            if (dataSource?.Length > 254)
            {
                dataSource = dataSource.Substring(0, 254);
            }

            // pridružené inforamece
            if (!string.IsNullOrWhiteSpace(dataSource))
            {
                PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = dataSource?.Trim(), Polozka = "Db_Source" });
            }
            if (userId?.Length > 254)
            {
                userId = userId.Substring(0, 254);
            }

            // pridružené inforamece
            if (!string.IsNullOrWhiteSpace(userId))
            {
                PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = userId?.Trim(), Polozka = "Db_User" });
            }
            try
            {
                // Os_Cislo is added only for a non-zero number. Any exception while reading it is
                // ignored, and the item is then left out.
                if (AlriDor.Globals.OsCisloAktUser != 0)
                {
                    PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = AlriDor.Globals.OsCisloAktUser.ToString(), Polozka = "Os_Cislo" });
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Wraps a value in parentheses, so "abc" becomes "(abc)"; used to mark the user and
        /// station of a failed login in logarch.
        /// </summary>
        private static string makeUnloggedInfo(string hodnota)
        {
            return "(" + hodnota + ")";
        }
        /// <summary>
        /// Writes a failed login: the process id is negated (1234 becomes -1234, null stays null),
        /// dat_odhlaseni equals the login time, user and station are wrapped in parentheses, and
        /// obdobi is not written. An error in the logarch insert is ignored and the details are
        /// still saved, with an INFO item appended; any other exception is swallowed.
        /// </summary>
        public void SaveIncorrect()
        {
            try
            {
                string sql = null;
                ParametryPrikazu prms = null;

                sql =
                    "INSERT INTO logarch (session_id, app_type, app_processid, dat_prihlaseni, dat_odhlaseni, verze, uzivatel, stanice, id_uzivprofil, otisk) " +
                    " VALUES (@session_id, @app_type, @app_processid, @dat_prihlaseni, @dat_odhlaseni, @verze, @uzivatel, @stanice, @id_uzivprofil, @otisk)";

                prms = new ParametryPrikazu
                {
                    new VelmeZo("session_id", this.SessionId),
                    new VelmeZo("app_type", this.AppType),
                    new VelmeZo("app_processid", -this.ProcessId)
                };

                prms.Add(new VelmeZo("dat_prihlaseni", F_DateTime.DateTimeToString19(DatumPrihlaseni))); // globalni
                prms.Add(new VelmeZo("dat_odhlaseni", F_DateTime.DateTimeToString19(DatumPrihlaseni)));
                prms.Add(new VelmeZo("verze", this.Verze));
                prms.Add(new VelmeZo("uzivatel", makeUnloggedInfo(this.UzivatelskeJmeno)));
                prms.Add(new VelmeZo("stanice", makeUnloggedInfo(this.Stanice)));
                // IdProfilu is always null, so id_uzivprofil is written as a null typed as Int32.
                prms.Add(new VelmeZo("id_uzivprofil", System.Data.DbType.Int32, IdProfilu));
                prms.Add(new VelmeZo("otisk", Otisk));

                try
                {
                    SqlPrikaz.ExecuteNonQuery(sql, ref prms);
                }
                catch (Exception)
                {
                }

                //uložení dalších informací ohledně přihlášeného uživatele do databáze
                if (PridruzeneInformace == null)
                {
                    PridruzeneInformace = new List<Uzivatele.Logarch_Prop>();
                }
                PridruzeneInformace.Add(new Logarch_Prop() { Polozka = "INFO", Hodnota = "Uživateli se přihlášení do aplikace nezdařilo. Nezískal přístup k datům v databázi." });
                if (PridruzeneInformace != null && PridruzeneInformace.Count > 0)
                {
                    foreach (Logarch_Prop prop in PridruzeneInformace)
                    {
                        prop.Save(this.SessionId);
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// With DatumOdhlaseni set, only updates dat_odhlaseni of this session's row and saves no
        /// details. Otherwise it inserts the login row with a null dat_odhlaseni and Obdobi. It
        /// then appends the comma-joined Globals.Role values, the RoleDlePPM session value when it
        /// is a string, and App_IDPodniku, and saves the whole list. Each further call on that
        /// branch appends these items again and saves every item in the list once more.
        /// </summary>
        public void Save()
        {
            try
            {
                if (DatumOdhlaseni != null)
                {
                    string sql = "UPDATE logarch SET " + "dat_odhlaseni = @dat_odhlaseni" + " WHERE session_id = @id";
                    ParametryPrikazu prmsOdhlaseni = new ParametryPrikazu { new VelmeZo("dat_odhlaseni", F_DateTime.DateTimeToString19(DatumOdhlaseni.Value)), new VelmeZo("id", this.SessionId) };
                    SqlPrikaz.ExecuteNonQuery(sql, ref prmsOdhlaseni);
                }
                else
                {
                    string sql = null;
                    ParametryPrikazu prms = null;

                    sql =
                        "INSERT INTO logarch (session_id, app_type, app_processid, dat_prihlaseni, dat_odhlaseni, obdobi, verze, uzivatel, stanice, id_uzivprofil, otisk) " +
                        " VALUES (@session_id, @app_type, @app_processid, @dat_prihlaseni," +
                        "null, @obdobi, @verze, @uzivatel, @stanice, @id_uzivprofil, @otisk)";

                    prms = new ParametryPrikazu
                    {
                        new VelmeZo("session_id", this.SessionId),
                        new VelmeZo("app_type", this.AppType),
                        new VelmeZo("app_processid", this.ProcessId)
                    };

                    prms.Add(new VelmeZo("dat_prihlaseni", F_DateTime.DateTimeToString19(DatumPrihlaseni))); // globalni
                    prms.Add(new VelmeZo("obdobi", Obdobi));
                    prms.Add(new VelmeZo("verze", this.Verze));
                    prms.Add(new VelmeZo("uzivatel", this.UzivatelskeJmeno));
                    prms.Add(new VelmeZo("stanice", this.Stanice));
                    prms.Add(new VelmeZo("id_uzivprofil", System.Data.DbType.Int32, IdProfilu));
                    prms.Add(new VelmeZo("otisk", Otisk));

                    try
                    {
                        SqlPrikaz.ExecuteNonQuery(sql, ref prms);
                    }
                    catch (Exception)
                    {
                    }

                    //uložení dalších informací ohledně přihlášeného uživatele do databáze
                    if (PridruzeneInformace == null)
                    {
                        PridruzeneInformace = new List<Uzivatele.Logarch_Prop>();
                    }

                    //App_RoleID
                    PridruzeneInformace.Add(new Logarch_Prop() { Polozka = "App_RoleID", Hodnota = String.Join(",", Globals.Role) });
                    //Prava:legacy
                    object o = AlriDor.Obecne.SessionInfo.GetVariable("RoleDlePPM");
                    if (o != null && o is string)
                    {
                        PridruzeneInformace.Add(new Logarch_Prop() { Polozka = "Prava:RoleDlePPM", Hodnota = (string)o });
                    }
                    //App_IDPodniku
                    try
                    {
                        // If the id_podniku lookup throws, App_IDPodniku is recorded as "1".
                        var iIdPodniku = AlriDor.Obecne.ViceIco.GetIdPodnikuZamestnance(Globals.OsCisloAktUser);
                        PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = iIdPodniku.ToString(), Polozka = "App_IDPodniku" });
                    }
                    catch (Exception)
                    {
                        PridruzeneInformace.Add(new Logarch_Prop() { Hodnota = "1", Polozka = "App_IDPodniku" });
                    }



                    if (PridruzeneInformace != null && PridruzeneInformace.Count > 0)
                    {
                        foreach (Logarch_Prop prop in PridruzeneInformace)
                        {
                            prop.Save(this.SessionId);
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the audit write by outcome: true goes to Save, false to SaveIncorrect.
        /// </summary>
        public void SetGDPRAudit(bool success)
        {
            if (success)
            {
                Save();
            }
            else
            {
                SaveIncorrect();
            }
        }

    }
    /// <summary>
    /// Informace o uživateli
    /// </summary>
    public class Logarch_Prop
    {
        /// <summary>
        /// jmeno název
        /// </summary>
        public string Polozka { get; set; }

        /// <summary>
        /// vypujčená value
        /// </summary>
        public string Hodnota { get; set; }

        /// <summary>
        /// Inserts one logarch_prop row for the given session. A null Hodnota is stored as an empty
        /// string, and an insert error is ignored, so one failed item does not stop the others.
        /// </summary>
        public void Save(int SessionId)
        {
            string sql = "INSERT INTO logarch_prop (session_id, polozka, hodnota) " +
                         " VALUES (@session_id, @polozka, @hodnota)";
            ParametryPrikazu prms = new ParametryPrikazu()
            {
                new VelmeZo("session_id", SessionId, System.Data.DbType.Int32),
                new VelmeZo("polozka", Polozka, System.Data.DbType.String),
                new VelmeZo("hodnota", Hodnota ?? "")
            };

            try
            {
                SqlPrikaz.ExecuteNonQuery(sql, ref prms);
            }
            catch (Exception)
            {
            }
        }
    }
}
