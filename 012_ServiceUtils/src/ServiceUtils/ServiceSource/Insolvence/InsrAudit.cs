using System;
using System.Xml.Linq;
using System.IO;
using AlriDor;
using AlriDor.Funkce;

namespace ServiceUtils.ServiceSource.Insolvence
{
    /// <summary>
    /// Poslouzi k ulozeni logu do XML souboru, ktery je nastaven pomoci parametru logPath
    /// </summary>
    public class InsrAudit
    {
        /// <summary>
        /// Externi ID, pro ktere je provaden audit.
        /// </summary>
        private string ID { get; set; }

        /// <summary>
        /// Jmeno souboru. Default = "Insolvence_log.xml"
        /// </summary>
        private string _FileName = "Insolvence_log.xml";
        public string fileName
        {
            get { return _FileName; }
        }

        /// <summary>
        /// Jmeno souboru pro casove udaje. Default = "Insolvence_logTime.xml"
        /// </summary>
        private string _FileNameTime = "Insolvence_logTime.xml";

        /// <summary>
        /// Cesta k souboru, default = cesta pro logy (logPath v app.config)
        /// </summary>
        private string _Path;
        public string path 
        {
            get { return _Path; }
            set { _Path = value; }
        }

        /// <summary>
        /// Zda se bude logovat.
        /// </summary>
        private bool _Logging = true;
        public bool logging
        {
            get { return _Logging; }
            set { _Logging = value; }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public InsrAudit()
        {
            InitInsrAudit(null);
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aID">Externi ID</param>
        public InsrAudit(long aID)
        {
            InitInsrAudit(aID.ToString());
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="aID">Externi ID</param>
        public InsrAudit(string aID)
        {
            InitInsrAudit(aID);
        }

        /// <summary>
        /// Nastavi ID a cestu k logum
        /// </summary>
        private void InitInsrAudit(string aID)
        {
            ID = aID;
            path = System.Configuration.ConfigurationManager.AppSettings["logPath"];
        }

        /// <summary>
        /// Zapise element do spravneho souboru, pokud soubor neexistuje a nedojde k jeho vytvoreni, vyvola se Exception.
        /// </summary>
        /// <param name="aPath">Cesta</param>
        /// <param name="aFileName">Jmeno souboru</param>
        /// <param name="aXML">Element do souboru.</param>
        public void WriteAuditXML(string aPath, string aFileName, XElement aXML)
        {
            string file = "";

            file = aPath + aFileName;

            if (!File.Exists(file))
            {
                try
                {
                    XElement xml = new XElement("ISIR");
                    xml.Save(file);
                }
                catch { throw; }
            }
            XElement xe = XElement.Load(file);
            xe.Add(aXML);
            xe.Save(file);
        }

        /// <summary>
        /// Prida do XML Logu zpravu
        /// </summary>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditMessage(string aMessage)
        {
            XElement xml = PrepareAudit(aMessage, "Message");
            WriteAuditXML(path, fileName, xml);
        }

        /// <summary>
        /// Doplni do XML souboru Logu informace o delce operace nad databazi
        /// </summary>
        /// <param name="aTM">Objekt TimeMonitor s udaji o operaci</param>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditTimeDB(TimeMonitor aTM, string aMessage)
        {
            if (IsLog("TimeDB"))
            {
                XElement xml = PrepareAuditTime(aTM, aMessage, "DB");
                WriteAuditXML(path, _FileNameTime, xml);
            }
        }

        /// <summary>
        /// Doplni do XML souboru Logu informace o delce stazeni udaju z webove sluzby
        /// </summary>
        /// <param name="aTM">Objekt TimeMonitor s udaji o operaci</param>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditTimeWS(TimeMonitor aTM, string aMessage)
        {
            if (IsLog("TimeWS"))
            {
                XElement xml = PrepareAuditTime(aTM, aMessage, "WS");
                WriteAuditXML(path, _FileNameTime, xml);
            }
        }

        /// <summary>
        /// Doplni do XML souboru Logu informace o delce operace typu WinS
        /// </summary>
        /// <param name="aTM">Objekt TimeMonitor s udaji o operaci</param>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditTimeWinS(TimeMonitor aTM, string aMessage)
        {
            if (IsLog("TimeWinS"))
            {
                XElement xml = PrepareAuditTime(aTM, aMessage, "WinS");
                WriteAuditXML(path, _FileNameTime, xml);
            }
        }

        /// <summary>
        /// Doplni do XML souboru Logu informace o SQL prikazu
        /// </summary>
        /// <param name="aTM">Objekt TimeMonitor s udaji o operaci</param>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditTimeSelect(TimeMonitor aTM, string aMessage)
        {
            if (IsLog("TimeSelect"))
            {
                XElement xml = PrepareAuditTime(aTM, aMessage, "Select");
                WriteAuditXML(path, _FileNameTime, xml);
            }
        }

        /// <summary>
        /// Doplni do XML souboru Logu informace o zadanem typu zpravy
        /// </summary>
        /// <param name="aTM">Objekt TimeMonitor s udaji o operaci</param>
        /// <param name="aMessageType">Typ zpravy</param>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditTimeMessage(TimeMonitor aTM, string aMessageType, string aMessage)
        {
            if (IsLog("TimeMessage"))
            {
                XElement xml = PrepareAuditTime(aTM, aMessage, aMessageType);
                WriteAuditXML(path, _FileNameTime, xml);
            }
        }

        /// <summary>
        /// Prida do XML Logu chybu, pokud dojde v operaci k chybe.
        /// </summary>
        /// <param name="aException">Text chyby</param>
        public void WriteAuditException(string aException)
        {
            XElement xml = PrepareAudit(aException, "Exception");
            WriteAuditXML(path, fileName, xml);
        }

        /// <summary>
        /// Doplni do XML souboru Logu informace o zpracovani
        /// </summary>
        /// <param name="aTM">Objekt TimeMonitor s udaji o operaci</param>
        /// <param name="aMessage">Text zpravy</param>
        public void WriteAuditTimeProcess(TimeMonitor aTM, string aMessage)
        {
            if (IsLog("TimeProcess"))
            {
                XElement xml = PrepareAuditTime(aTM, aMessage, "Process");
                WriteAuditXML(path, _FileNameTime, xml);
            }
        }

        /// <summary>
        /// Prida do XML Logu podrobnejsi zpravu, obsahujici udaje o subjektu.
        /// </summary>
        /// <param name="aText">Text zpravy</param>
        public void WriteAuditVerboseMessage(string aText, string aJmeno,
            string aPrijmeni, string aRodneCislo, string aDatumNarozeni)
        {
            string cas = DateTime.Now.ToString("d.M.yyyy HH:mm:ss");
            XElement xml = new XElement("Verbose",
                            new XAttribute("Cas", cas),
                            new XAttribute("Jmeno", aJmeno),
                            new XAttribute("Prijmeni", aPrijmeni),
                            new XAttribute("RodneCislo", aRodneCislo),
                            new XAttribute("DatumNarozeni", aDatumNarozeni),
                            new XElement("Text", aText));
            WriteAuditXML(path, fileName, xml);
        }

        /// <summary>
        /// Pripravi zapis do LOGu
        /// </summary>
        /// <param name="aText">Text zapisu</param>
        /// <returns>XElement</returns>
        private XElement PrepareAudit(string aText, string aTypeMessage)
        {
            string cas = DateTime.Now.ToString("d.M.yyyy HH:mm:ss");
            string user = (string.IsNullOrEmpty(Environment.UserDomainName) ? "" :
                           Environment.UserDomainName + @"\") +
                           Environment.UserName;
            string procName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            XElement xml = new XElement(aTypeMessage);

            if (ID != null)
            {
                xml.Add(new XAttribute("ID", ID));
            }

            xml.Add(new XAttribute("DateTime", cas));
            xml.Add(new XAttribute("AppName", procName));
            xml.Add(new XAttribute("UserName", user));
            xml.Add(new XElement("Text", aText));

            return xml;
        }

        /// <summary>
        /// Pripravi zapis o delce zpracovani
        /// </summary>
        /// <param name="aTM">TimeMonitor s casy operace</param>
        /// <param name="aText">Text zapisu</param>
        /// <returns>XElement</returns>
        private XElement PrepareAuditTime(TimeMonitor aTM, string aText, string aTypeMessage)
        {
            string dbPlatforma = Globals.DbPlatformaString;
            string databaseName = GetDatabaseName(dbPlatforma);
            string cas = DateTime.Now.ToString("d.M.yyyy HH:mm:ss");
            string timeStart = !aTM.StartTime.HasValue ? "" : aTM.StartTime.Value.ToString("d.M.yyyy HH:mm:ss");
            string timeEnd = !aTM.EndTime.HasValue ? "" : aTM.EndTime.Value.ToString("d.M.yyyy HH:mm:ss");
            string timeDiff = !aTM.TimeDiff.HasValue ? "" : aTM.TimeDiff.Value.TotalSeconds.ToString();
            XElement xml = new XElement(aTypeMessage);

            if (ID != null)
            {
                xml.Add(new XAttribute("ID", ID));
            }

            xml.Add(new XAttribute("DbPlatform", dbPlatforma));
            xml.Add(new XAttribute("DbName", databaseName));
            xml.Add(new XAttribute("DateTime", cas));
            xml.Add(new XAttribute("StartTime", timeStart));
            xml.Add(new XAttribute("EndTime", timeEnd));
            xml.Add(new XAttribute("DiffTime", timeDiff));
            xml.Add(new XElement("Text", aText));

            return xml;
        }


        /// <summary>
        /// Zkontroluje, zda se ma logovat pozadovana operace.
        /// </summary>
        /// <param name="aSource">Nazev operace</param>
        private bool IsLog(string aSource)
        {
            if (!logging) { return false; }
            bool result = false;
            string logSource = System.Configuration.ConfigurationManager.AppSettings["LogSource"];
            if (!string.IsNullOrEmpty(logSource))
            {
                logSource = ";" + logSource + ";";
                if (logSource.Contains(";" + aSource + ";"))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Vraci nazev databaze v zavislosti na DbPlatforma
        /// </summary>
        /// <param name="aDbPlatforma">Platforma databaze</param>
        private string GetDatabaseName(string aDbPlatforma)
        {
            string result = "";
            string connectionString = Globals.Db.ConnectionStringWithoutCredentials;
            if (aDbPlatforma == "SQLCLIENT") { result = connectionString; }
            else if (aDbPlatforma == "ORACLECLIENT") { }
            else if (aDbPlatforma == "ODBC") { result = connectionString; }
            return result;
        }
    }
}
