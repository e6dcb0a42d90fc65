/*
 * Wraps the handling of one export record together with its log identifier. RecordProcess hands
 * the record to a new EntityProcess_mivarix and turns failures of one exception type into a
 * returned message. ExportArgs carries a logging delegate and a service-number string for an
 * export run.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace ServiceUtils
{
    // zpracovává záznamy pro aktualějaci evidence
    internal class DataProcess
    {
        ExportOsCislo _data;
        long _idRecord;

        public DataProcess(ExportOsCislo aData, long aIdRecord)
        {
            _data = aData;
            _idRecord = aIdRecord;
        }

        /// <summary>
        /// Returns "OK" on success; for a wcfException it audits the message with the record ID and
        /// returns that message instead. Timeouts, communication errors and any other exception
        /// propagate to the caller.
        /// </summary>
        public string RecordProcess()
        {
            string result = "OK";
            try
            {
                EntityProcess_mivarix ep = new EntityProcess_mivarix();
                ep.AsignEntity(_data);
            }
            catch (BelnoTro.wcfException exc)
            {
                ServiceUtils.ArchivZprac.ZapisAudit("ID: " + _idRecord.ToString() + " | Exception | " + exc.Message + " | ");
                result = exc.Message;
            }
            catch(TimeoutException)
            {
                throw;
            }
            catch(System.ServiceModel.CommunicationException)
            {
                throw;
            }
            
            return result;
        }
    }

    // argumenty pro export - delegat pro log, cislo zak sluzby
    public class ExportArgs
    {
        string _zaksluzba;
        public ServiceUtils.ArchivZprac.LogEventDelegate LogDelegate;

        public ExportArgs(ServiceUtils.ArchivZprac.LogEventDelegate del, string zaksluzba)
        {
            _zaksluzba = zaksluzba;
            this.LogDelegate = del;
        }

        public string ZakSluzba { get { return _zaksluzba; } }
    }

}
