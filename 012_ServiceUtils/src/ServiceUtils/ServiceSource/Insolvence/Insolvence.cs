/*
 * Fetches event records from a SOAP web service in batches and applies each one to a table of
 * tracked persons. ProcessInsolvence calls GetData, which starts from the last ID stored through
 * InsrDB and requests the batch that follows it. Each batch is processed and its last ID saved
 * before the next request, and this repeats until an empty batch arrives. Each record's poznamka
 * XML is deserialized into an UdalostComplexType and passed with a shared DataTable to InsrAkce.
 * The table is saved once per batch, and service call timing is audited through timeMonitor.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.ServiceModel;
using AlriDor;
using ServiceUtils.wsr_Isir;
using System.IO;
using System.Xml.Serialization;
namespace ServiceUtils.ServiceSource.Insolvence
{
    /// <summary>
    /// The constructor replaces Globals.Db, so creating an instance changes the database that
    /// InsrDB and other Globals.Db users work with.
    /// </summary>
    public class Insolvence
    {
        #region variables and properties
        private String _cesta;

        public String cesta
        {
            get { return _cesta; }
            set { _cesta = value; }
        }
        /// <summary>
        /// Holds the id of the record being processed; the audits written by GetData's error
        /// handlers use it.
        /// </summary>
        private Int64 _processID;

        public Int64 processID
        {
            get { return _processID; }
            set { _processID = value; }
        }
        private DateTime? _lastProcessDateTime;

        public DateTime? lastProcessDateTime
        {
            get { return _lastProcessDateTime; }
            set { _lastProcessDateTime = value; }
        }

        #endregion
        /// <summary>
        /// Konstruktor třídy Insolvence 
        /// </summary>
        public Insolvence()
        {
            Globals.Db = AlriDor.Data.DatabasePodleParam.Create("mzdy");

            timeMonitor = new TimeMonitor();
            // Each timeMonitor.Stop raises OnStop, which writes the elapsed time through
            // LogTimeDelay.
            timeMonitor.OnStop += new StopHandler(LogTimeDelay);
        }

        public void ProcessInsolvence()
        {
            
            // Once all batches are done, the last ID is stored again with the current time; inside
            // GetData it is saved with null.
            GetData();
            InsrDB insrDB = new InsrDB();
            Int64 idNew = insrDB.GetLastID();
            insrDB.UpdateLastID(idNew, DateTime.Now);
        }
        public void GetData()
        {
            
            try
            {
                #region dataReading
                Int64 id_isir;
                InsrDB insrDB = new InsrDB();
                // Starting after the last saved ID lets a new run resume where the previous one
                // stopped.
                id_isir = insrDB.GetLastID();
                ServiceUtils.wsr_Isir.IsirPub001Data[] _dataFromService = GetIsirPub0012(id_isir);
                while (_dataFromService.Count() > 0)
                {
                    Int64 idNew;
                    // The id of the batch's last element is the cursor for the next request.
                    idNew = GetLastIDField(_dataFromService);
                    ProcessData(_dataFromService);
                    // Saved after every batch, so a later failure keeps the progress of completed
                    // batches.
                    insrDB.UpdateLastID(idNew, null);
                    _dataFromService = GetIsirPub0012(idNew);
                }
                #endregion 

            }
            catch (System.ServiceModel.ProtocolException exSP)
            {
                // A ProtocolException wrapping a WebException whose response status is 502 Bad
                // Gateway is audited and retried by calling GetData again, which resumes from the
                // last saved ID; other statuses rethrow.
                if (exSP.InnerException != null && exSP.InnerException is System.Net.WebException)
                {
                    if (((HttpWebResponse)((WebException)exSP.InnerException).Response).StatusCode == HttpStatusCode.BadGateway)
                    {
                        InsrAudit insrAudit = new InsrAudit(processID);
                        insrAudit.WriteAuditMessage("Byla odchycena výjimka, pro kterou nebylo přerušeno zpracování. Text výjímky: " + exSP.Message);
                        GetData();
                    }
                    else
                        throw;
                }
            }
            catch (System.Exception exS)
            {

                // The message combines the text, stack trace and inner message, is audited under
                // processID, and the exception is then rethrown.
                String message = exS.Message + " " + exS.StackTrace;
                if (exS.InnerException != null)
                    message = message + " [InnerException]: " + exS.InnerException.Message;

                InsrAudit insrAudit = new InsrAudit(processID);
                insrAudit.WriteAuditException(message);
                throw;
            }
        }

        private void ProcessAkce(ServiceUtils.wsr_Isir.IsirPub001Data aData, DataTable aDataInsrOsoba)
        {
            UdalostComplexType udalost = GetUdalost(aData.poznamka);
            InsrAkce insrAkce = new InsrAkce(aData, udalost, aDataInsrOsoba);
            insrAkce.ProcessAkce();
        }
        private void ProcessData(ServiceUtils.wsr_Isir.IsirPub001Data[] aData)
        {
            InsrDataTable data = new InsrDataTable();
            // One DataTable is loaded per batch, shared by every record, and saved after the loop.
            DataTable dataInsrOsoba = data.GetData_InsrOsoba();

            TimeMonitor time = new TimeMonitor();
            time.Start();
            foreach (ServiceUtils.wsr_Isir.IsirPub001Data dataItem in aData)
            {
                // Updated before each record, so an error audit names the record that failed.
                processID = dataItem.id;
                ProcessAkce(dataItem, dataInsrOsoba);
                
            }
            time.Stop();
            InsrAudit insrAudit = new InsrAudit("");
            insrAudit.WriteAuditTimeMessage(time, "Processing", "Zpracování dat");
            data.SaveChangeToDB(dataInsrOsoba);
            if (dataInsrOsoba != null) { dataInsrOsoba.Clear(); dataInsrOsoba.Dispose(); dataInsrOsoba = null; }
        }
        #region internet_SERVICE_BEGIN
        private ServiceUtils.wsr_Isir.IsirPub001Data[] GetIsirPub0012(Int64 id_isir)
        {

            // Missing proxy keys become empty strings, and credentials are set only when both are
            // present.
            string username = ConfigurationManager.AppSettings["ProxyUserName"] == null ? string.Empty : ConfigurationManager.AppSettings["ProxyUserName"].ToString();
            string password = ConfigurationManager.AppSettings["ProxyPassword"] == null ? string.Empty : ConfigurationManager.AppSettings["ProxyPassword"].ToString();

            ServiceUtils.wsr_Isir.IsirPub001PortTypeClient isirPub006PortType = new IsirPub001PortTypeClient();
            if (username != string.Empty && password != string.Empty)
            {
                isirPub006PortType.ClientCredentials.UserName.UserName = username;
                isirPub006PortType.ClientCredentials.UserName.Password = password;
            }
            ServiceUtils.wsr_Isir.IsirPub001Data[] retval;
            getIsirPub0012 _getIsirPub0012 = new getIsirPub0012();
            _getIsirPub0012.long_1 = id_isir;
            try
            {
                // The label given here is what LogTimeDelay reads back through
                // timeMonitor.Message; Stop is skipped when the call throws.
                timeMonitor.Start("Načítání udajů z webové služby");
                retval = isirPub006PortType.getIsirPub0012(_getIsirPub0012);
                isirPub006PortType.Close();
                timeMonitor.Stop();
            }
            catch
            {
                // Abort is used on failure, because Close on a faulted WCF client can itself
                // throw.
                isirPub006PortType.Abort();
                throw;
            }
            return retval;
        }

        private Int64 GetLastIDField(ServiceUtils.wsr_Isir.IsirPub001Data[] aData)
        {
            // Only called when the batch is non-empty, so the last index is at least 0.
            return aData[aData.Count() - 1].id;
        }
        #endregion

        #region to_XML
        /// <summary>
        /// XmlUdalost – data v poli zprávy – příslušející funkci z pole zprávy. 
        /// </summary>
        /// <param name="aXML"></param>
        /// <returns></returns>
        public UdalostComplexType GetUdalost(String aXML)
        {
            //1. -- deserialize 
            StringReader reader = new StringReader(aXML);
            // Deserializes the record's poznamka XML; a missing idOsobyPuvodce throws, which
            // GetData audits and rethrows.
            XmlSerializer ser = new XmlSerializer(typeof(UdalostComplexType));

            UdalostComplexType udalost = (UdalostComplexType)ser.Deserialize(reader);

            reader.Close();

            if (udalost.idOsobyPuvodce == null)
            {
                throw new Exception("Nebyla nalezena poznámka");
            }
            return udalost;
        }
        #endregion

        TimeMonitor timeMonitor;
        private void LogTimeDelay()
        {
            // Writes the duration and label of the timeMonitor interval that has just stopped.
            InsrAudit insrAudit = new InsrAudit(-1);
            insrAudit.WriteAuditTimeWS(timeMonitor, timeMonitor.Message);

        }

        public void Test()
        {
        }

    }
}
