/*
 * Runs the application server as a Windows service. Construction reads the configuration, creates
 * the database object, loads the notification catalogue and records each generic notification
 * code. OnStart sets the culture, opens the WCF host and calls DoReleaseRun, which finds
 * notification tasks and web services by reflection and starts those that are released and
 * enabled. OnStop closes every host that was opened. The static GetPriorita methods turn a
 * notification's stored first start, interval unit and unit count into a delay in seconds.
 * AppSetting must finish before DoReleaseRun; DoReleaseRun calls it again when Objects.isInit is
 * still false.
 */
using ASClasses;
using ASServer;
using AlriDor.AS;
using AlriDor.AS.ASClasses;
using AlriDor.AS.WCF;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static ASServer.Objects;

namespace AlriDor.AS.Svc
{

    /// <summary>
    /// The instance gets its service name from the dispatcher setting. A GUID is appended when a
    /// service with that name already exists.
    /// </summary>
    public class AsWinService : System.ServiceProcess.ServiceBase
    {
        private const int POCET_NOTIFIKACI = 74;

        /// <summary>
        /// The static connection details are filled by SetDb from a connection string. For SQL
        /// Server that includes user, password and data source; for Oracle, the same three; for
        /// ODBC, only the DSN.
        /// </summary>
        public static string user = null;
        public static string password = null;
        public static string ds = null;
        /// <summary>
        /// The initializer runs while password is still null, so uncryptedPassword starts as null.
        /// It only gets a value once SetDb sees a non-null password.
        /// </summary>
        public static string uncryptedPassword = password;

        internal static int[] doNotSendDefault = new int[] { 18 };

        /// <summary>
        /// InitSetting sets this from the detailniLogovani app setting. It falls back to true when
        /// the setting is missing or is not a valid boolean.
        /// </summary>
        private bool _detailni_logovani;

        /// <summary>
        /// This is a latch for ProcessZpravy. An unparsable SMTP port is reported once, and later
        /// calls return false without reporting again.
        /// </summary>
        private bool isSettingOK = true;

        private string _dispatcher_name;

        /// <summary>
        /// This is true when no installed service has _dispatcher_name, meaning this instance takes
        /// the plain name instead of a GUID-suffixed one.
        /// </summary>
        private bool _is_dispatcher;

        private string _log_name;

        /// <summary>
        /// The WCFService host is opened in OnStart only when release 7, 8 or 9 is present. OnStop
        /// closes it and sets it to null, so a later OnStart can open a new one.
        /// </summary>
        private System.ServiceModel.ServiceHost _m_svc_host;
        private System.ServiceModel.ServiceHost _m_svc_host2;

        /// <summary>
        /// DoReleaseRun adds each web service host it opens to this list. OnStop closes the hosts
        /// in reverse order and empties the list.
        /// </summary>
        private List<System.ServiceModel.ServiceHost> _serviceHostList;

        private string _source_name;

        /// <summary>
        /// InitSetting copies these from ASDatabase after creating the database object.
        /// </summary>
        public static string g_connection_string;

        public static string g_provider_name;
        public static string odbcDSN;
        public static bool msIntegratedSec;
        public static string msInitialCatalog;
        /// <summary>
        /// Nositel posledního spuštění interních notifikací uživatelů
        /// </summary>
        private static Dictionary<short, DateTime?> _lastRuningNotifGenerics;

        /// <summary>
        /// Windows only passes custom commands from 128 to 255 to OnCustomCommand. Both codes sit
        /// in that range, so a service controller can send them with ExecuteCommand.
        /// </summary>
        private const int _customCommandEnableDatabaseMonitoring = 200;
        private const int _customCommandDisableDatabaseMonitoring = 201;

        private HashSet<global::ASServer.Objects.ENotifikaceInfoKod> _notifications_prepare_to_refresh = new HashSet<global::ASServer.Objects.ENotifikaceInfoKod>();

        private HashSet<global::ASServer.Objects.ENotifikaceInfoKod> _notifications_to_refresh = new HashSet<global::ASServer.Objects.ENotifikaceInfoKod>();

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// AppSetting runs first. It sets _dispatcher_name and _is_dispatcher, which are read at
        /// the end of the constructor, and it creates the database object before the catalogue is
        /// queried.
        /// </summary>
        public AsWinService()
        {
            _serviceHostList = new List<System.ServiceModel.ServiceHost>();

            AppSetting();

            // Generic notifications are only tracked when release 99 or the Genericka switch is
            // on. Each code of 1000 or more gets a null last-run entry, and a null entry makes
            // GetPrioritaCustom(short) measure from the current time.
            if (ASFunkce.MaUvolnene(99) || ASFunkce.IsEnabled("Genericka"))
            {
                _lastRuningNotifGenerics = new Dictionary<short, DateTime?>();
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select kod from cis_notifikaci where kod >= 1000 ", null))
                {
                    while (dr.Read())
                    {
                        // A NULL code is read as -1 and skipped. A code that appears twice would
                        // make Dictionary.Add throw and stop construction.
                        short kod = GetNullOrData.GetInt16(dr, "kod", (short)-1);
                        if (kod != -1)
                        {
                            _lastRuningNotifGenerics.Add(kod, null);
                        }
                    }
                }
            }

            // The dispatcher instance keeps the configured name. Any further instance appends a
            // new GUID, so two instances on one machine never pass the same name.
            if (_is_dispatcher)
            {
                InitializeComponent(_dispatcher_name);
            }
            else
            {
                InitializeComponent(_dispatcher_name + Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Enabling monitoring needs only the first flag from EnabledMSSQLSeance, while disabling
        /// needs both flags. Unknown command codes go to ServiceBase. Any failure is wrapped in
        /// ASException and rethrown.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            try
            {
                switch (command)
                {
                    case _customCommandEnableDatabaseMonitoring:
                    {
                        (bool bAutomat, bool bExtAutomat) = SqlPrikaz.EnabledMSSQLSeance();

                        if (bAutomat)
                        {
                            _DatabaseMonitoring(true);
                        }
                    }

                        break;
                    case _customCommandDisableDatabaseMonitoring:
                    {
                        (bool bAutomat, bool bExtAutomat) = SqlPrikaz.EnabledMSSQLSeance();

                        if (bAutomat && bExtAutomat)
                        {
                            _DatabaseMonitoring(false);
                        }
                    }

                        break;
                    default:
                        base.OnCustomCommand(command);
                        break;
                }
            }
            catch (Exception exception)
            {
                throw new ASException(exception);
            }
        }

        private void DoDebugRun()
        {
        }

        /// <summary>
        /// Work is started in four passes: timer-based tasks, Notification subclasses, hosted web
        /// services, and finally the generic notification. A failure outside the per-web-service
        /// try ends the whole sequence and is rethrown as ASException.
        /// </summary>
        private void DoReleaseRun()
        {
            try
            {
                if (!global::ASServer.Objects.isInit)
                {
                    AppSetting();
                }

                new CacheInfoCleaner(3600);

                Maker maker = new Maker();
                // Each type must have a parameterless constructor, a public field kodTypu holding
                // an ENotifikaceInfoKod, and a public Start method. If the field or method is
                // missing, reflection returns null, the next call throws, and the outer catch ends
                // the loop.
                List<Type> notifs = maker.FindImplementedNotif();

                int count = notifs.Count;
                // One timestamp is shared by every timer and every system notification, so they
                // all schedule from the same start moment.
                DateTime spusteni = DateTime.Now;
                for (int i = 0; i < count; i++)
                {
                    Type item = notifs[i];
                    // The generic notification is skipped here because it is started once at the
                    // end, and only when it is released.
                    if (item == typeof(Notif099_Genericka))
                    {
                        continue;
                    }
                    object objItem = Activator.CreateInstance(item, null);
                    object eoTyp = item.GetField("kodTypu").GetValue(objItem);
                    // The audit line is written before Start is called. The activation flag it
                    // records is true when the stored priority of the code is greater than zero.
                    maker.MakeTimersOfImplemented((ENotifikaceInfoKod)eoTyp, objItem, spusteni);
                    // Each task's own Start decides by its release and priority; its log says which way.
                    ASAudit.Write((int)(ENotifikaceInfoKod)eoTyp, $@"Uvolnění úlohy: {ASFunkce.MaUvolnene((int)(ENotifikaceInfoKod)eoTyp)}. Aktivace úlohy: {GetPrioritaNotifikaceSKodem((ENotifikaceInfoKod)eoTyp) > 0}.");
                    item.GetMethod("Start").Invoke(objItem, null);
                }

                foreach (Type it in NotifInfoData.FindImplementedNotif<Notification>())
                {
                    Notification item = (Notification)Activator.CreateInstance(it);
                    bool bRelease = item.IsReleased;
                    bool bEnabled = item.IsEnabled;
                    // A task runs only when it is both released and enabled. System notifications
                    // also get the shared start time as their first run before Start is called.
                    if (bRelease && bEnabled)
                    {
                        if (item.IsSystemNotif)
                        {
                            item.DataInfo.PrvniSpusteni = spusteni;
                        }

                        item.Start();
                    }
                    else
                    {
                        // A task held back by its release or its priority says so in its log, as the web services do.
                        ASAudit.Write(item, $@"Úloha se nespouští. Uvolnění úlohy: {bRelease}. Aktivace úlohy: {bEnabled}.");
                    }

                }

                // Each web service has its own try, so one failing host does not stop the others.
                // If CreateInstance itself throws, item is still null and the ?. skips the error
                // record.
                foreach (Type it in NotifInfoData.FindImplementedNotif<WebService>())
                {
                    WebService item = null;
                    try
                    {
                        item = (WebService)Activator.CreateInstance(it);
                        bool bRelease = item.IsReleased;
                        bool bEnabled = item.IsEnabled;
                        // The blank lines around the three entries act as separators. They mark
                        // each start attempt in the service's audit log.
                        ASAudit.Write(item, "");
                        ASAudit.Write(item, $@"Verze aplikačního serveru: {AlriDor.AS.ASClasses.ASInfo.Version}.");
                        ASAudit.Write(item, $@"Uvolnění úlohy: {bRelease}.");
                        ASAudit.Write(item, $@"Aktivace úlohy: {bEnabled}.");
                        ASAudit.Write(item, "");

                        if (bRelease && bEnabled)
                        {
                            // The WebApiType setting is trimmed, lowercased and checked for
                            // substrings. Empty or containing "soap" opens the SOAP host;
                            // containing "rest" opens the REST host. For example, "SOAP,REST"
                            // becomes "soap,rest" and opens both, while "REST" opens only the REST
                            // host.
                            if (item.WebServiceType == typeof(CyviLor))
                            {
                                string webApiType = System.Configuration.ConfigurationManager.AppSettings["WebApiType"]?.Trim().ToLower() ?? string.Empty;
                                if (string.IsNullOrEmpty(webApiType) || webApiType.Contains("soap"))
                                {
                                    System.ServiceModel.ServiceHost svHostWebApiSoap = new System.ServiceModel.ServiceHost(typeof(CyviLor));
                                    svHostWebApiSoap.Open();
                                    _serviceHostList.Add(svHostWebApiSoap);
                                    item.SaveInfo("Webová služba KS webAPI SOAP byla spuštěna.");
                                }

                                if (webApiType.Contains("rest"))
                                {
                                    System.ServiceModel.ServiceHost svHostWebApiRest = new System.ServiceModel.ServiceHost(typeof(WCFLib.CyviLor.RESTApi.CyviLorRest));
                                    svHostWebApiRest.Open();
                                    _serviceHostList.Add(svHostWebApiRest);
                                    item.SaveInfo("Webová služba KS webAPI REST byla spuštěna.");
                                }
                            }
                            else
                            {
                                // Any other web service is hosted directly by its WebServiceType.
                                // The endpoints come from whatever configuration WCF finds for
                                // that type.
                                System.ServiceModel.ServiceHost svHost = new System.ServiceModel.ServiceHost(item.WebServiceType);
                                svHost.Open();
                                _serviceHostList.Add(svHost);
                                item.SaveInfo("Webová služba byla spuštěna.");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        item?.SaveErr(ex.Message);
                    }
                }

                // This uses the same condition as the constructor, so the dictionary of generic
                // codes exists whenever the generic notification is started.
                if (ASFunkce.MaUvolnene(99) || ASFunkce.IsEnabled("Genericka"))
                {
                    Notif099_Genericka notifGeneric = new Notif099_Genericka();
                    notifGeneric.Start();
                }

                // If writing to the Windows event log throws, the same message and the exception
                // go to the OLENotifikace log instead. A logging problem therefore never fails the
                // start.
                try
                {
                    System.Diagnostics.EventLog.WriteEntry("AlriDor: Aplikační server (AS)", "DoReleaseRun je OK", System.Diagnostics.EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    OLENotifikace.PutToLog("DoReleaseRun je OK", null);
                    OLENotifikace.PutToLog(ex, false);
                }
            }
            catch (Exception e)
            {
                // OnStart catches this rethrow. So a failed DoReleaseRun leaves the service
                // running with whatever hosts were already opened.
                throw new ASException(e);
            }

        }

        /// <summary>
        /// Uzel pro ladění.
        /// </summary>
        public void OnDebugMode_Start()
        {
            // This lets a debugger drive the protected start path with one empty argument, since
            // OnStart cannot be called from outside the class.
            OnStart(new string[] { "" });
        }

        /// <summary>
        /// Uzel pro ladění.
        /// </summary>
        public void OnDebugMode_Stop()
        {
            OnStop();
        }


        /// <summary>
        /// InitSetting must come first because it creates Globals.Db, which the later steps can
        /// use. Setting isInit last makes DoReleaseRun skip a second initialisation.
        /// </summary>
        private void AppSetting()
        {
            InitSetting();
            SetAsInstalovan();
            global::ASClasses.Functions.ArchivacePrihlaseniAS();

            SpolecnaCast.MakeCisNotifSpolecna();
            global::ASServer.NotifInfoData.SetNotifInfo();

            global::ASServer.Objects.Init();
            global::ASServer.Objects.isInit = true;
        }

        /// <summary>
        /// Service names are compared with ==, which is exact and case-sensitive. A null name
        /// matches no service.
        /// </summary>
        private static bool IsServiceInstalled(string p_service_name)
        {
            try
            {
                // ServiceController.GetServices asks the service control manager for every
                // installed service. This runs once per InitSetting call.
                return System.ServiceProcess.ServiceController.GetServices().Any(p_service => p_service.ServiceName == p_service_name);
            }
            catch (NotImplementedException)
            {
                // Mono on Unix has no service control manager to ask: no service is installed there.
                return false;
            }
        }

        /// <summary>
        /// The culture is set first so that everything started afterwards formats with it. An
        /// earlier WCF host is closed before a new one replaces it, because two open hosts for the
        /// same type would compete for the same endpoints.
        /// </summary>
        protected override void OnStart(string[] p_args)
        {
            try
            {
                SetCulture(System.Configuration.ConfigurationManager.AppSettings["Culture"]);

                SyncfusionLicence.Registrace();

                if (ASFunkce.MaUvolnene(7) || ASFunkce.MaUvolnene(8) || ASFunkce.MaUvolnene(9))
                {
                    if (_m_svc_host != null)
                    {
                        _m_svc_host.Close();
                    }

                    _m_svc_host = new System.ServiceModel.ServiceHost(typeof(WCFService));
                    _m_svc_host.Open();
                }

                DoReleaseRun();

            }
            catch (Exception exc)
            {
                // Both exceptions are only constructed, not rethrown. OnStart therefore returns
                // normally even after a failure, including an unknown culture name.
                new ASException(new Exception("Chyba při volání metody OnStart!"));
                new ASException(exc);
            }
        }

        /// <summary>
        /// Nastaví aktuální culturu služby
        /// </summary>
        private static void SetCulture(string cultureName)
        {
            // A null or empty name leaves the process defaults alone. An unknown name makes the
            // CultureInfo constructor throw; OnStart catches that and skips the rest of its
            // start-up, including DoReleaseRun.
            if (!string.IsNullOrEmpty(cultureName))
            {
                var culture = new System.Globalization.CultureInfo(cultureName);
                // The default thread cultures apply to threads that have not set their own
                // culture, which includes timer and thread-pool threads started later.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
        }

        /// <summary>
        /// Temporary files are removed before any host closes. The main host is set to null so that
        /// a later OnStart opens a fresh one.
        /// </summary>
        protected override void OnStop()
        {
            N001_VyplatniListek.CleanTempFiles();

            if (_m_svc_host != null)
            {
                _m_svc_host.Close();
                _m_svc_host = null;
            }

            // The list is walked backwards so that RemoveAt never shifts an entry that is still to
            // be visited. If Close throws, that host and the earlier entries stay in the list.
            for (int i = _serviceHostList.Count - 1; i >= 0; i--)
            {
                _serviceHostList[i].Close();
                _serviceHostList[i] = null;
                _serviceHostList.RemoveAt(i);
            }
        }

        /// <summary>
        /// The parameter is written only when its trimmed value is not "a"; a missing parameter
        /// counts as different. A failure is reported at Information level and does not stop
        /// AppSetting.
        /// </summary>
        private void SetAsInstalovan()
        {
            try
            {
                // Set AS_Instalovan v PARAMETRY
                if (Parametr_cti.Get("AS_Instalovan")?.Trim() != "a")
                {
                    Parametr_cti.Set("AS_Instalovan", "a", 14);
                }
            }
            catch (Exception ex)
            {
                new AsServerException(ex, System.Diagnostics.EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Like SetAsInstalovan, this writes the running version to AS_Verze only when the stored
        /// value differs. The same category value 14 is used.
        /// </summary>
        private void SetASVersion()
        {
            try
            {
                string lastRunVersion = AlriDor.AS.ASClasses.ASInfo.Version;

                if (Parametr_cti.Get("AS_Verze")?.Trim() != lastRunVersion)
                {
                    Parametr_cti.Set("AS_Verze", lastRunVersion, 14);
                }
            }
            catch (Exception exc)
            {
                new ASException(exc);
            }
        }

        /// <summary>
        /// The connection string is parsed with the builder that matches the provider name. For any
        /// other provider name the parsing step sets nothing.
        /// </summary>
        public static void SetDb(string cs, string provider)
        {
            if (provider == "System.Data.SqlClient")
            {
                var csb = new System.Data.SqlClient.SqlConnectionStringBuilder(cs);
                user = csb.UserID;
                password = csb.Password;
                ds = csb.DataSource;
                msInitialCatalog = csb.InitialCatalog;
                msIntegratedSec = csb.IntegratedSecurity;
            }
            else if (provider == "System.Data.OracleClient")
            {
                var csb = new System.Data.OracleClient.OracleConnectionStringBuilder(cs);
                ds = csb["Data Source"].ToString();
                user = csb["User Id"].ToString();
                password = csb["Password"].ToString();
            }
            else if (provider == "System.Data.Odbc")
            {
                var csb = new System.Data.Odbc.OdbcConnectionStringBuilder(cs);
                odbcDSN = csb["Dsn"].ToString();
            }

            // A password counts as encrypted when it starts and ends with the long marker pair, or
            // with the short pair. An encrypted password is copied and decrypted in place; any
            // other password is copied as it is.
            if (password != null)
            {
                if ((password.StartsWith(ASDatabase.LongKSCryptoBegStr) && password.EndsWith(ASDatabase.LongKSCryptoEndStr))
                || (password.StartsWith(ASDatabase.ShortKSCryptoBegStr) && password.EndsWith(ASDatabase.ShortKSCryptoEndStr)))
                {
                    //-- Heslo je šifrované
                    uncryptedPassword = password;
                    ASDatabase.DecryptingPassword(ref uncryptedPassword);
                }
                else
                {
                    uncryptedPassword = password;
                }
            }
        }

        public void InitSetting()
        {
            // CodeBase is a URI; its local path is the file of the service.
            global::ASServer.Objects.ServicePath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            // bool.TryParse ignores case and surrounding whitespace, so "TRUE" and " false " both
            // parse. A missing key gives null, which fails to parse and leaves logging on.
            if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["detailniLogovani"], out _detailni_logovani))
            {
                _detailni_logovani = true;
            }

            _source_name = System.Configuration.ConfigurationManager.AppSettings["sourceName"];
            _log_name = System.Configuration.ConfigurationManager.AppSettings["logName"];
            _dispatcher_name = System.Configuration.ConfigurationManager.AppSettings["dispatcherName"];

            // If dispatcherName is missing, it is null, IsServiceInstalled returns false, and this
            // instance becomes the dispatcher.
            _is_dispatcher = !IsServiceInstalled(_dispatcher_name);

            // nastaveni proxy serveru
            global::ASServer.Objects.proxyUrl = System.Configuration.ConfigurationManager.AppSettings["proxyUrl"];
            global::ASServer.Objects.proxyPort = System.Configuration.ConfigurationManager.AppSettings["proxyPort"];
            global::ASServer.Objects.proxyUsername = System.Configuration.ConfigurationManager.AppSettings["proxyUsername"];
            global::ASServer.Objects.proxyPassword = System.Configuration.ConfigurationManager.AppSettings["proxyPassword"];
            // The database object is created here, and its connection string and provider name are
            // copied into the static fields.
            Globals.Db = ASDatabase.CreateDatabase();
            g_connection_string = ASDatabase.ConnectionString;
            g_provider_name = ASDatabase.ProviderName;
        }

        /// <summary>
        /// Metoda vrátí Prioritu první spuštění
        /// </summary>
        /// <param name="dateWhen">Datum, kdy se má notifikace spustit. Pokud neuvedeno, bude proveden okamzitý běh</param>
        internal static double? GetPrioritaToPrvniSpusteni(string dateWhen)
        {
            // A blank value means run at once and returns 1. Otherwise the result is the number of
            // seconds until the parsed time, which is negative when that time has passed. If
            // parsing fails, the error is reported and null is returned.
            try
            {
                if (string.IsNullOrWhiteSpace(dateWhen))
                {
                    return 1;
                }

                DateTime dateStart = F_DateTime.String17ToDateTime(dateWhen.Trim());

                return (dateStart - DateTime.Now).TotalSeconds;
            }
            catch (Exception ex)
            {
                new AsServerException(ex);
            }

            return null;
        }

        /// <summary>
        /// Metoda vrátí Prioritu první spuštění
        /// </summary>
        internal static double GetPrioritaPrvniSpusteni(ENotifikaceInfoKod enotif)
        {
            // This returns 0 when the code has no catalogue entry or no extended properties, and 1
            // when no first start is stored. A future first start gives the seconds until it. A
            // past one gives the seconds until the next whole interval after it.
            NotifikaceInfo notif = GetNotifikaceSKodem(enotif);
            double result = 0;
            if (notif != null && notif.ExtendedProperties)
            {
                DateTime now = DateTime.Now;
                if (notif.PrvniSpusteni.HasValue)
                {
                    DateTime prvniSpusteni = notif.PrvniSpusteni.Value;
                    // For these two codes, when Zakaznik.IsCurrent matches the customer code, the
                    // first start keeps only its time of day. The date moves to today if the
                    // stored start has passed, and then forward to the nearest 1st or 15th. For
                    // example, with a first start at 1:00 and the clock at 14:00 on day 20, the
                    // next run is 1:00 on day 1 of the next month.
                    if (enotif == ENotifikaceInfoKod.N019KonecZkusebniDoby || enotif == ENotifikaceInfoKod.N067KonecDobyUrcite)
                    {
                        //-- Upravit datum aktualní dnešní datem
                        if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                        {
                            //--- Nastaveno na 1:00
                            DateTime firstStart = notif.PrvniSpusteni.Value;    // 01.07.2020 1:00:00
                            if (firstStart > now)
                            {
                                //-- otevřeno 01.07.2020 1:00:00, dokud až nedojde aktuální chvíle
                                prvniSpusteni = new DateTime(firstStart.Year, firstStart.Month, firstStart.Day, firstStart.Hour, firstStart.Minute, firstStart.Second);
                            }
                            else
                            {
                                prvniSpusteni = new DateTime(now.Year, now.Month, now.Day, firstStart.Hour, firstStart.Minute, firstStart.Second);
                            }

                            while (prvniSpusteni.Day != 1 && prvniSpusteni.Day != 15)
                            {
                                prvniSpusteni = prvniSpusteni.AddDays(1);
                            }
                        }
                    }

                    // A first start equal to now falls into this branch and yields 0. The overdue
                    // branch below is not entered in that case.
                    if (prvniSpusteni >= now)
                    {
                        result = (prvniSpusteni - now).TotalSeconds;
                    }

                    if (prvniSpusteni < now)
                    {
                        //--- Notifikace byly zpožděny např. o týden, aby mohlá být správně vypočítána další volbu je nutné načíst i další vlastnosti #Notifikace

                        double interval1 = GetPrioritaCustom(enotif);

                        double delta = (now - prvniSpusteni).TotalSeconds;
                        double podil = System.Math.Ceiling(delta / interval1);

                        result = -delta + podil * interval1;
                    }
                }
                else
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Metoda vrátí Prioritu první spuštění
        /// </summary>
        internal static double GetPrioritaPrvniSpusteniGenerikum(short kod)
        {
            // This follows the same rules as GetPrioritaPrvniSpusteni, but for a generic
            // notification found by its short code, and without the customer-specific date
            // handling.
            NotifikaceInfo notif = GetNotifikaceSKodem(kod);
            double result = 0;
            if (notif != null && notif.ExtendedProperties)
            {
                DateTime now = DateTime.Now;
                if (notif.PrvniSpusteni.HasValue)
                {
                    DateTime lastRun = notif.PrvniSpusteni.Value;

                    if (lastRun >= now)
                    {
                        result = (lastRun - now).TotalSeconds;
                    }

                    if (lastRun < now)
                    {
                        //--- Notifikace byly zpožděny např. o týden, aby mohlá být správně vypočítána další volbu je nutné načíst i další vlastnosti #Notifikace

                        double interval1;
                        // Passing the N099 code and an empty unit keeps NextInterval off its
                        // customer-specific branch. The interval then comes only from the stored
                        // unit and count, measured from the current time.
                        NextInterval(global::ASServer.Objects.ENotifikaceInfoKod.N099SablonovaciSystem,
                            notif,
                            "",
                            ref result,
                            out interval1);

                        double priorita = interval1;
                        double delta = (now - lastRun).TotalSeconds;
                        double podil = System.Math.Ceiling(delta / priorita);

                        result = -delta + podil * priorita;
                    }
                }
                else
                {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Metoda vrátí Prioritu běhu notifikačních zdrojů s vlastními intervaly spouštění
        /// </summary>
        internal static double GetPrioritaCustom(ENotifikaceInfoKod enotif)
        {
            // This returns one interval in seconds. Without extended properties, Specifikum4 is
            // the unit and Specifikum5 the count. For example, "h" with "3" gives 3600 × 3 =
            // 10800. M and R use a fixed 30 and 365 days. An unknown unit or a non-numeric count
            // gives 0; a null count leaves one unit.
            NotifikaceInfo notif = GetNotifikaceSKodem(enotif);
            string intervalTyp = "";
            double result = 0;
            if (notif != null)
            {
                // For this code, if no first start, unit or count is stored, the result is 0
                // whatever the extended flag says. NextInterval returns 0 for any entry without a
                // first start.
                if (enotif == ENotifikaceInfoKod.N036KonciPlatnostLekarskeProhlidky)
                {
                    if (!notif.PrvniSpusteni.HasValue
                        && notif.JednotkaIntevalu == null && !notif.PocetJednotek.HasValue)
                    {
                        if (NextInterval(enotif, notif, intervalTyp, ref result, out double interval))
                        {
                            return interval;
                        }
                        return result;
                    }
                }

                if (!notif.ExtendedProperties)
                {
                    if (notif.Specifikum4 != null)
                    {
                        intervalTyp = notif.Specifikum4.ToUpper().Trim();
                    }
                    switch (intervalTyp)
                    {
                        case "S":
                            result = 1;
                            break;
                        case "MIN":
                            result = 1 * 60;
                            break;
                        case "H":
                            result = 1 * 3600;
                            break;
                        case "D":
                            result = 1 * 86400;
                            break;
                        case "T":
                            result = 1 * 86400 * 7;
                            break;
                        case "M":
                            result = 1 * 86400 * 30;
                            break;
                        case "R":
                            result = 1 * 86400 * 365;
                            break;
                        default:
                            result = 0;
                            break;
                    }

                    int multip = 0;
                    if (notif.Specifikum5 != null)
                    {
                        if (!int.TryParse(notif.Specifikum5.ToUpper().Trim(), out multip))
                        {
                            multip = 0;
                        }
                        result = result * multip;
                    }
                }
                else
                {
                    //--- Interval a jednotka intervalu jsou uloženy
                    if (NextInterval(enotif, notif, intervalTyp, ref result, out double interval))
                    {
                        return interval;
                    }
                }
            }
            else
            {
                return 0;
            }
            return result;
        }

        /// <summary>
        /// This returns true with 0 when no first start is stored. Otherwise it adds PocetJednotek
        /// units of JednotkaIntevalu to now: S seconds, MIN minutes, H hours, D days, T weeks, M
        /// months, C three months, P six months, R years. It sets result to the seconds until that
        /// moment, measured against a fresh clock reading, and returns false.
        /// </summary>
        private static bool NextInterval(ENotifikaceInfoKod enotif, NotifikaceInfo notif, string intervalTyp, ref double result, out double prioritaCustom)
        {
            if (!notif.PrvniSpusteni.HasValue)
            {
                prioritaCustom = 0;
                return true;
            }
            DateTime now = DateTime.Now;
            if (notif.JednotkaIntevalu != null)
            {
                // The intervalTyp argument only matters when no unit is stored, because a stored
                // unit replaces it here. Both callers pass "".
                intervalTyp = notif.JednotkaIntevalu.ToUpper().Trim();
            }

            DateTime nextStart;
            double multi = 0;
            if (notif.PocetJednotek.HasValue)
            {
                if (notif.PocetJednotek.HasValue && notif.PocetJednotek != null)
                {
                    try
                    {
                        // A missing count leaves the multiplier at 0. With a multiplier of 0,
                        // nextStart is not after now and the result is 0.
                        multi = Convert.ToDouble(notif.PocetJednotek.Value);
                    }
                    catch (OverflowException)
                    {

                        new AsServerException("Přetečení v konverzi decimal na double.");
                    }
                }
                else
                {
                    multi = 0;
                }
            }
            else
            {
                multi = 0;
            }
            // When Zakaznik.IsCurrent matches the customer code, these two codes always use one
            // day, whatever unit and count are stored.
            if (enotif == ENotifikaceInfoKod.N019KonecZkusebniDoby || enotif == ENotifikaceInfoKod.N067KonecDobyUrcite)
            {
                //-- Upravit datum aktualní dnešní datem
                if (Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                {
                    intervalTyp = "D";
                    multi = 1;
                }
            }
            switch (intervalTyp)
            {
                case "S":
                    nextStart = now.AddSeconds(1 * multi);
                    break;
                case "MIN":
                    nextStart = now.AddMinutes(1 * multi);
                    break;
                case "H":
                    nextStart = now.AddHours(1 * multi);
                    break;
                case "D":
                    nextStart = now.AddDays(1 * multi);
                    break;
                case "T":
                    nextStart = now.AddDays(7 * multi);
                    break;
                case "M":
                    int m = 0;
                    try
                    {
                        // Convert.ToInt32 rounds halves to the even integer. A count of 1.5 months
                        // becomes 2 months, and 2.5 months also becomes 2. The same rounding
                        // applies to C, P and R.
                        m = Convert.ToInt32(multi);
                    }
                    catch (OverflowException)
                    {

                        new AsServerException("Přetečení v konverzi double na int.");
                    }
                    // AddMonths keeps the day number when it can and otherwise falls back to the
                    // last day of the target month. Month intervals therefore vary in length,
                    // unlike the fixed 30 days used without extended properties.
                    nextStart = now.AddMonths(m);
                    break;
                case "C":
                    int cc = 0;
                    try
                    {
                        cc = Convert.ToInt32(multi);
                    }
                    catch (OverflowException)
                    {

                        new AsServerException("Přetečení v konverzi double na int.");
                    }
                    nextStart = now.AddMonths(3 * cc);
                    break;
                case "P":
                    int p = 0;
                    try
                    {
                        p = Convert.ToInt32(multi);
                    }
                    catch (OverflowException)
                    {

                        new AsServerException("Přetečení v konverzi double na int.");
                    }
                    nextStart = now.AddMonths(6 * p);
                    break;
                case "R":
                    int ry = 0;
                    try
                    {
                        ry = Convert.ToInt32(multi);
                    }
                    catch (OverflowException)
                    {

                        new AsServerException("Přetečení v konverzi double na int.");
                    }
                    nextStart = now.AddYears(ry);
                    break;
                default:
                    nextStart = DateTime.MinValue;
                    break;
            }
            // Zero or negative counts and unknown units all leave nextStart at or before now, so
            // they give 0. The fresh DateTime.Now makes the result a little shorter than the exact
            // interval.
            if (nextStart > now)
            {
                DateTime errTime = DateTime.Now;
                if (nextStart != DateTime.MinValue)
                {
                    result = (nextStart - errTime).TotalSeconds;
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                result = 0;
            }

            prioritaCustom = result;
            return false;
        }

        /// <summary>
        /// Metoda vrátí Prioritu běhu notifikačních zdrojů s vlastními intervaly spouštění
        /// </summary>
        internal static double GetPrioritaCustom(short kod)
        {
            // This is the generic-code variant. Without extended properties it works as in the
            // ENotifikaceInfoKod overload. With them, it measures from the last run recorded for
            // the code and falls back to the current time.
            NotifikaceInfo notif = GetNotifikaceSKodem(kod);
            string intervalTyp = "";
            double result = 0;
            if (notif != null)
            {
                if (!notif.ExtendedProperties)
                {
                    if (notif.Specifikum4 != null)
                    {
                        intervalTyp = notif.Specifikum4.ToUpper().Trim();
                    }
                    switch (intervalTyp)
                    {
                        case "S":
                            result = 1;
                            break;
                        case "MIN":
                            result = 1 * 60;
                            break;
                        case "H":
                            result = 1 * 3600;
                            break;
                        case "D":
                            result = 1 * 86400;
                            break;
                        case "T":
                            result = 1 * 86400 * 7;
                            break;
                        case "M":
                            result = 1 * 86400 * 30;
                            break;
                        case "R":
                            result = 1 * 86400 * 365;
                            break;
                        default:
                            result = 0;
                            break;
                    }

                    int multip = 0;
                    if (notif.Specifikum5 != null)
                    {
                        if (!int.TryParse(notif.Specifikum5.ToUpper().Trim(), out multip))
                        {
                            multip = 0;
                        }
                        result = result * multip;
                    }
                }
                else
                {

                    if (!notif.PrvniSpusteni.HasValue)
                    {
                        return 0;
                    }

                    // The code must be a key of _lastRuningNotifGenerics. The constructor only
                    // creates that dictionary, filled with codes of 1000 or more, when generic
                    // notifications are released or enabled.
                    DateTime now = _lastRuningNotifGenerics[kod].HasValue ? _lastRuningNotifGenerics[kod].Value : DateTime.Now;
                    if (notif.JednotkaIntevalu != null)
                    {
                        intervalTyp = notif.JednotkaIntevalu.ToUpper().Trim();
                    }

                    DateTime nextStart;
                    double multi = 0;
                    if (notif.PocetJednotek.HasValue)
                    {
                        if (notif.PocetJednotek.HasValue && notif.PocetJednotek != null)
                        {
                            try
                            {
                                multi = Convert.ToDouble(notif.PocetJednotek.Value);
                            }
                            catch (OverflowException)
                            {
                                new AsServerException("Přetečení v konverzi decimal na double.");
                            }
                        }
                        else
                        {
                            multi = 0;
                        }
                    }
                    else
                    {
                        multi = 0;
                    }
                    switch (intervalTyp)
                    {
                        case "S":
                            nextStart = now.AddSeconds(1 * multi);
                            break;
                        case "MIN":
                            nextStart = now.AddMinutes(1 * multi);
                            break;
                        case "H":
                            nextStart = now.AddHours(1 * multi);
                            break;
                        case "D":
                            nextStart = now.AddDays(1 * multi);
                            break;
                        case "T":
                            nextStart = now.AddDays(7 * multi);
                            break;
                        case "M":
                            int m = 0;
                            try
                            {
                                m = Convert.ToInt32(multi);
                            }
                            catch (OverflowException)
                            {

                                new AsServerException("Přetečení v konverzi double na int.");
                            }
                            nextStart = now.AddMonths(m);
                            break;
                        case "C":
                            int cc = 0;
                            try
                            {
                                cc = Convert.ToInt32(multi);
                            }
                            catch (OverflowException)
                            {

                                new AsServerException("Přetečení v konverzi double na int.");
                            }
                            nextStart = now.AddMonths(3 * cc);
                            break;
                        case "P":
                            int p = 0;
                            try
                            {
                                p = Convert.ToInt32(multi);
                            }
                            catch (OverflowException)
                            {

                                new AsServerException("Přetečení v konverzi double na int.");
                            }
                            nextStart = now.AddMonths(6 * p);
                            break;
                        case "R":
                            int ry = 0;
                            try
                            {
                                ry = Convert.ToInt32(multi);
                            }
                            catch (OverflowException)
                            {

                                new AsServerException("Přetečení v konverzi double na int.");
                            }
                            nextStart = now.AddYears(ry);
                            break;
                        default:
                            nextStart = DateTime.MinValue;
                            break;
                    }
                    if (nextStart > now)
                    {
                        DateTime errTime = DateTime.Now;
                        if (nextStart != DateTime.MinValue)
                        {
                            // nextStart is checked against the last run but measured against the
                            // current clock, so an overdue run gives a negative number. For
                            // example, last run at 10:00 with a one-hour interval gives 2400 at
                            // 10:20 and -1800 at 11:30.
                            result = (nextStart - errTime).TotalSeconds;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                    else
                    {
                        result = 0;
                    }
                }
            }
            else
            {
                return 0;
            }
            return result;
        }

        #region "Zpravy"

        public bool ProcessZpravy()
        {
            // This reloads the shared settings on each call. It sends only when the SMTP port
            // parses as a short; for example, "587" passes and "70000" fails because it exceeds
            // 32767. It returns true after sending, and false on a bad port or any exception,
            // which is reported rather than thrown.
            short port = -1;
            try
            {
                global::ASServer.Objects.Init();
                if (!short.TryParse(global::ASServer.Objects.sendPort.Trim(), out port))
                {
                    if (isSettingOK)
                    {
                        new AsServerException("SMTP Port není datového typu short = " + global::ASServer.Objects.sendPort);
                        isSettingOK = false;
                    }

                    return false;
                }

                SendZpravyWithNullNotifId();

                return true;
            }
            catch (Exception e)
            {
                new AsServerException(e);
                return false;
            }
        }

        private static void _DatabaseMonitoring(bool aEnabled)
        {
            // Enabling records the start time and sets the running flag only when MSSQLSeanceStart
            // succeeds. Either way, the session object is written back to Globals. Disabling
            // leaves the close to Globals.
            ASAudit.Write("MonitoringDB", $"Monitorování databáze: {aEnabled}.");

            MSSQLKrokovaniSeance seance = Globals.MSSQLKrokovaniSeance;
            if (aEnabled)
            {
                ASAudit.Write("MonitoringDB", "Povolení monitorování databáze.");

                (bool ret, string errorMessage) = SqlPrikaz.MSSQLSeanceStart();
                if (ret)
                {
                    seance.StartTime = DateTime.Now;
                    seance.Running = true;

                    ASAudit.Write("MonitoringDB", $"Monitorování databáze je povoleno. StartTime: {seance.StartTime.ToString("yyyyy-MM-dd HH:mm:ss")}");
                }
                else
                {
                    ASAudit.Write("MonitoringDB", $"Monitorování databáze není povoleno. {errorMessage}.");
                }

                // The session is stored back after it is updated. That keeps Globals current
                // whether the session type is a class or a struct.
                Globals.MSSQLKrokovaniSeance = seance;
            }
            else
            {
                Globals.MSSQLKrokovaniSeanceClose();
                ASAudit.Write("MonitoringDB", "Ukončení monitorování databáze.");
            }
        }

        private void SendZpravyWithNullNotifId()
        {
            // The messages are fetched with fixed filter arguments. Each one is sent and then
            // marked through Verificate with the error detail the mail call reports.
            List<Zprava> zpravy = AlriDor.Zpravy.Zpravy.ZpravyList(null, null, null, null, "1,2,3,4,5", ">0", 0);
            if (zpravy != null && zpravy.Count > 0)
            {
                foreach (Zprava item in zpravy)
                {
                    // The configured sender address is the default. When the message has a sender
                    // number, the first work e-mail found for that person in telefony replaces it.
                    string adresa = global::ASServer.Objects.sendFromAdr;
                    if (item.Odesilatel != null)
                    {
                        // UPPER on tel_kam makes the prefix match ignore the case of the stored
                        // text.
                        string q_KodEmulace = @"select tel_cislo from telefony where os_cislo = @os_cislo and UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'";
                        ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("os_cislo", item.Odesilatel.Value) };

                        using (IDataReader dr = SqlPrikaz.ExecuteReader(q_KodEmulace, pp))
                        {
                            if (dr.Read())
                            {
                                adresa = GetNullOrData.GetString(dr, "tel_cislo", true);
                            }
                        }
                    }

                    // A message without a recipient is not sent. It is marked through Verificate
                    // with a note that no recipient is given.
                    if (item == null || string.IsNullOrWhiteSpace(item.Adresa))
                    {
                        item.Verificate("Ve zprávě není uveden příjemce");
                    }
                    else
                    {
                        // The attachments are copied into two parallel arrays, name and content at
                        // the same index, which is the shape SendMessage takes.
                        string[] attachmentFilenames = new string[item.Prilohy.Count];
                        byte[][] attachments = new byte[item.Prilohy.Count][];
                        for (int i = 0; i < item.Prilohy.Count; i++)
                        {
                            var p = item.Prilohy[i];
                            attachmentFilenames[i] = p.Nazev;
                            attachments[i] = p.Obsah;
                        }

                        string msgErrorDetail = "";
                        string msgTest = "";
                        // Mail sent from a database not flagged as production gets a prefix on its
                        // subject, so recipients can tell test mail apart.
                        if (!Globals.DbJeOstra)
                        {
                            msgTest = "Testovací databáze: ";
                        }

                        string newHtml = global::ASServer.Objects.TransformTextEmailToHtmlEmail(item.Telo_text);

                        // Convert.ToInt32 on the port cannot fail here, because ProcessZpravy has
                        // already checked that the port parses as a short.
                        AlriDor.Email.TMailMessage.SendMessage(global::ASServer.Objects.sendHost, Convert.ToInt32(global::ASServer.Objects.sendPort), global::ASServer.Objects.sendUser, global::ASServer.Objects.sendPassword, "", global::ASServer.Objects.sendSSL, adresa, item.Adresa, msgTest + item.Predmet, newHtml, null, true, global::ASServer.Objects.sendEncoding.WebName, attachments, attachmentFilenames, null, null, false, false, 3, out msgErrorDetail);

                        item.Verificate(msgErrorDetail);
                    }
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // This is the standard dispose pattern. Owned components are released only on an
            // explicit Dispose, and the base class is always called.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// These flags let the service control manager send pause, continue and shutdown requests
        /// to this service.
        /// </summary>
        private void InitializeComponent(string sourceName)
        {
            CanPauseAndContinue = true;
            CanShutdown = true;
        }

        /// <summary>
        /// Datová třída pro metodu N011_SmazSouhlasyProUcetSKoncemNeaktivity
        /// </summary>
        public class N011Data
        {
            public decimal Os_Cislo { get; set; }
            public string Email { get; set; }
            public string Url { get; set; }
            public DateTime KonecSouhlasu { get; set; }
            public string Titul { get; set; }
            public string Jmeno { get; set; }
            public string Prijmeni { get; set; }
            public string TitulZa { get; set; }

        }
    }
}
