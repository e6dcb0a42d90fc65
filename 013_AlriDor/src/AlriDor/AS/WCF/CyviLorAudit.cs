/*
 * Writes audit lines about the service's requests, responses and authentication to one log file
 * named from the Audit settings. The Request, Response and Authenticate writers each format a
 * pipe-separated line and hand it to Write. Write returns early when auditing is disabled;
 * otherwise it resolves the file path and passes the line with its error flag to
 * Audit.WriteToLogFile. The Audit instance is static, so every caller shares its settings.
 */
using System;
using AlriDor.AS;
using AlriDor.AS.ASClasses;
using AlriDor.PriveNor;
using System.IO;

namespace AlriDor.AS.WCF
{
    public class CyviLorAudit
    {
        /// <summary>The server's audit log (its settings), which the members below write through.</summary>
        private static readonly AlriDor.AS.ASClasses.Audit Audit = new AlriDor.AS.ASClasses.Audit();

        public static void Write(string aUserName, string aMessage, bool aIsErr = false)
        {
            // When auditing is disabled nothing is computed, not even the file path.
            if (!Audit.IsEnabled)
                return;          
            // The path may be null or empty when no log path is configured; WriteToLogFile
            // receives it as is.
            string sFileNameWithPath = _GetFileNameWithPath(aUserName);

            Audit.WriteToLogFile(aMessage, sFileNameWithPath, aIsErr);
        }
        public static void Write(string aMessage, bool aIsErr = false)
        {
            if (!Audit.IsEnabled)
                return;
            string sFileNameWithPath = _GetFileNameWithPath();

            Audit.WriteToLogFile(aMessage, sFileNameWithPath, aIsErr);
        }

        public static void WriteRequest(string aUserName, string aItemGroup, OperationType aOperationType, CyviLor_Parameters aParam)
        {
            
            string sdSearchCriteria = string.Empty;
            // Only the length of the search criteria is logged, not its text. Null or whitespace
            // criteria log as length 0.
            if(!string.IsNullOrWhiteSpace(aParam.JsonSearchCriteria))
            {
                sdSearchCriteria = aParam.JsonSearchCriteria;
            }
            
            Write(string.Format("| Request | UserName: {0} | ItemGroup: {1} | OperationType: {2} | SearchCriteriaLength: {3}",
                aUserName, aItemGroup, aOperationType.ToString(), sdSearchCriteria.Length), false);
        }

        public static void WriteResponse(string aUserName, string aItemGroup, OperationType aOperationType,
                                            CyviLor_Response aResponse, string aInfo)
        {
            // Error responses log ErrorMessage and others log Message. The entry is written with
            // IsError as its error flag.
            string sMessage = aResponse.IsError ? aResponse.ErrorMessage : aResponse.Message;
            string sLog = string.Format("| Response | UserName: {0} | ItemGroup: {1} | OperationType: {2} | StatusCode: {3} | IsError: {4} | Message: {5}",
                aUserName, aItemGroup, aOperationType.ToString(), aResponse.StatusCode, aResponse.IsError, sMessage);
            // aInfo is appended with no separator and must not be null, since its Length is read.
            if (aInfo.Length > 0)
            {
                sLog = sLog + aInfo;
            }
 
            Write(sLog, aResponse.IsError);
        }

        public static void WriteAuthenticate(string aUserName, string aMessage, bool aIsError = false)
        {
            string sUserName = aUserName;
            // A null user name is shown as NULL so the line still has a value there.
            if (aUserName == null)
                sUserName = "NULL";

            Write(string.Format("| Authenticate | UserName: {0} | IsError: {1} | Message: {2}", sUserName, aIsError, aMessage), aIsError);
        }

        private static string _GetFileNameWithPath(string aUserName)
        {
            // The file name is "KSAS__", then the service name, then "_N73.log", and Path.Combine
            // joins it to Audit.LogPath.
            string sErrorFileName = "KSAS__" + ASInfo.ServiceName + "_N73.log";
            string sErrorFileNameWithPath = string.Empty;

            try
            {
                string sLogPath = Audit.LogPath;
                if (string.IsNullOrEmpty(sLogPath))
                {
                    // With no configured log path, the null or empty value itself is returned
                    // instead of a bare file name.
                    return sLogPath;
                }
                sErrorFileNameWithPath = Path.Combine(sLogPath, sErrorFileName);
            }
            catch (Exception e)
            {
                // Errors, such as invalid path characters, go to the event log and leave the empty
                // string as the result.
                EventLogWorker.PutToLog(e.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return sErrorFileNameWithPath;
        }

        private static string _GetFileNameWithPath()
        {
            string sErrorFileName = "KSAS__" + ASInfo.ServiceName + "_N73.log";
            string sErrorFileNameWithPath = string.Empty;

            try
            {
                string sLogPath = Audit.LogPath;
                if (string.IsNullOrEmpty(sLogPath))
                {
                    // Same rule as the overload above: a null or empty log path is returned as is.
                    return sLogPath;
                }
                sErrorFileNameWithPath = Path.Combine(sLogPath, sErrorFileName);
            }
            catch (Exception e)
            {
                // As above, the error is logged and the empty string is returned.
                EventLogWorker.PutToLog(e.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return sErrorFileNameWithPath;
        }
    }
}
