/*
 * Writes messages to the Windows event log and mirrors them through OLENotifikace, and defines two
 * exception types that log themselves while being constructed. PutToLog takes the event source and
 * log names from the application settings, registers the source when it is missing, then writes
 * the entry. AsServerException builds a text from a customer name, the message, the chain of inner
 * messages and a stack trace and hands it to PutToLog, while AsCredentialException logs its
 * message as a warning.
 */
using AlriDor.Zpravy;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace AlriDor.AS.ASClasses
{
    public class EventLogWorker
    {
        public static void PutToLog(string p_message, EventLogEntryType p_severity)
        {
            string source = null;
            string log = null;
            try
            {
                // The sourceName and logName keys are optional; a missing key falls back to the
                // defaults below.
                var appSettings = System.Configuration.ConfigurationManager.AppSettings;
                source = appSettings["sourceName"];
                log = appSettings["logName"];

                if (source == null)
                {
                    source = "AlriDor: ASSeanceManager";
                }
                if (log == null)
                {
                    log = "Application";
                }

                // Registering a new source needs sufficient rights; a failure here, like any other
                // in this block, is caught below and the message still reaches the second log
                // call.
                if (!EventLog.SourceExists(source))
                { EventLog.CreateEventSource(source, log); }

                EventLog.WriteEntry(source, p_message, p_severity);
            }
            catch (Exception ex)
            {
                // Only the failure itself is reported here; the original message is not lost,
                // because the call after the catch runs in every case.
                OLENotifikace.PutToLog(ex, true);
            }

            // Runs whether or not the event log write succeeded, so source and log may still be
            // null if reading the settings threw. The fourth argument is true only for Error and
            // FailureAudit entries.
            OLENotifikace.PutToLog(p_message, source, log,
            p_severity == EventLogEntryType.Error || p_severity == EventLogEntryType.FailureAudit, false);
        }
    }

    [Serializable]
    public class AsServerException : Exception
    {
        public AsServerException(Exception outerException, EventLogEntryType severity)
        { new AsServerException(outerException.Message, outerException.InnerException, outerException.StackTrace, severity); }
        public AsServerException(Exception outerException, bool toFileToo)
        { new AsServerException(outerException.Message, outerException.InnerException, outerException.StackTrace, toFileToo); }
        public AsServerException(Exception outerException)
        { new AsServerException(outerException.Message, outerException.InnerException, outerException.StackTrace); }
        public AsServerException() : base()
        { new AsServerException(this.Message, this.InnerException, this.StackTrace); }

        public AsServerException(string p_message) : base(p_message)
        { new AsServerException(p_message, this.InnerException, this.StackTrace); }

        public AsServerException(string p_message, Exception p_inner) : base(p_message, p_inner)
        { new AsServerException(p_message, p_inner, p_inner != null ? p_inner.StackTrace : null); }

        /// <summary>
        /// Builds the text as customer name (or the fixed fallback when the lookup throws), a dash,
        /// the message, a blank line, then each inner exception message from outermost to
        /// innermost, each followed by a blank line, and finally the stack trace. For outer message
        /// X with one inner Y this gives "Name-X", blank, "Y", blank, "StackTrace = ...".
        /// </summary>
        public AsServerException(string p_message, Exception p_inner, string p_stack_trace)
            : base(p_message, p_inner)
        {
            String s;
            StringBuilder oErrorMessage = new StringBuilder();
            try
            {
                try
                {
                    s = Zakaznik.GetNazev().Trim();
                }
                catch
                { s = "Společná část"; }

                oErrorMessage = oErrorMessage.Append(s).Append("-").Append(p_message + "\r\n");

                oErrorMessage = oErrorMessage.AppendLine();

                // p_inner is reassigned while walking the chain; the base constructor already
                // received the original value.
                while (p_inner != null)
                {
                    oErrorMessage = oErrorMessage.Append(p_inner.Message + "\r\n");
                    oErrorMessage = oErrorMessage.AppendLine();
                    p_inner = p_inner.InnerException;
                }
                oErrorMessage = oErrorMessage.Append("StackTrace = ").Append(p_stack_trace);

                // Always logged as Error; the overload taking a severity differs only at this
                // call.
                EventLogWorker.PutToLog("" + oErrorMessage, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                // If building or logging fails, the exception and whatever part of the text was
                // built so far go to OLENotifikace instead.
                OLENotifikace.PutToLog(ex, true);
                OLENotifikace.PutToLog("" + oErrorMessage, null, null, true, true);
            }
        }

        /// <summary>
        /// Same message layout as the overload above, logged with the caller's severity instead of
        /// Error.
        /// </summary>
        public AsServerException(string p_message, Exception p_inner, string p_stack_trace, EventLogEntryType severity)
            : base(p_message, p_inner)
        {
            String s;
            StringBuilder oErrorMessage = new StringBuilder();
            try
            {
                try
                {
                    s = Zakaznik.GetNazev().Trim();
                }
                catch
                { s = "Společná část"; }

                oErrorMessage = oErrorMessage.Append(s).Append("-").Append(p_message + "\r\n");

                oErrorMessage = oErrorMessage.AppendLine();

                while (p_inner != null)
                {
                    oErrorMessage = oErrorMessage.Append(p_inner.Message + "\r\n");
                    oErrorMessage = oErrorMessage.AppendLine();
                    p_inner = p_inner.InnerException;
                }
                oErrorMessage = oErrorMessage.Append("StackTrace = ").Append(p_stack_trace);

                EventLogWorker.PutToLog("" + oErrorMessage, severity);
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog(ex, true); 
                OLENotifikace.PutToLog("" + oErrorMessage, null, null, true, true);
            }
        }
        /// <summary>
        /// Same message layout, always logged as Error; when toFileToo is set the text is also
        /// passed to OLENotifikace with a false last argument, whereas the failure path passes
        /// true.
        /// </summary>
        public AsServerException(string p_message, Exception p_inner, string p_stack_trace, bool toFileToo)
            : base(p_message, p_inner)
        {
            String s;
            StringBuilder oErrorMessage = new StringBuilder();
            try
            {
                try
                {
                    s = Zakaznik.GetNazev().Trim();
                }
                catch
                { s = "Společná část"; }

                oErrorMessage = oErrorMessage.Append(s).Append("-").Append(p_message + "\r\n");

                oErrorMessage = oErrorMessage.AppendLine();

                while (p_inner != null)
                {
                    oErrorMessage = oErrorMessage.Append(p_inner.Message + "\r\n");
                    oErrorMessage.AppendLine();
                    p_inner = p_inner.InnerException;
                }
                oErrorMessage = oErrorMessage.Append("StackTrace = ").Append(p_stack_trace);

                
                var storage_error_message = "" + oErrorMessage;
                EventLogWorker.PutToLog(storage_error_message, EventLogEntryType.Error);
                if (toFileToo)
                {
                    OLENotifikace.PutToLog(storage_error_message, null, null, true, false);
                }
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog(ex, true);
                OLENotifikace.PutToLog("" + oErrorMessage, null, null, true, true);
            }
        }
        /// <summary>
        /// Deserialization only restores the base state and writes nothing to any log.
        /// </summary>
        protected AsServerException(System.Runtime.Serialization.SerializationInfo p_info, System.Runtime.Serialization.StreamingContext p_context)
            : base(p_info, p_context)
        {
        }
    }
    [Serializable]
    public class AsCredentialException : Exception
    {
        /// <summary>
        /// Every public constructor writes a Warning entry when the exception is created, so
        /// constructing one logs it even if it is never thrown; this one logs a fixed text.
        /// </summary>
        public AsCredentialException()
        { EventLogWorker.PutToLog("Pokus o neautorizované spuštění funkce přihlášení.", EventLogEntryType.Warning); }

        public AsCredentialException(string p_message)
            : base(p_message)
        { EventLogWorker.PutToLog(p_message, EventLogEntryType.Warning); }

        public AsCredentialException(string p_message, Exception p_inner)
            : base(p_message, p_inner)
        { EventLogWorker.PutToLog(p_message, EventLogEntryType.Warning); }

        protected AsCredentialException(System.Runtime.Serialization.SerializationInfo p_info, System.Runtime.Serialization.StreamingContext p_context)
            : base(p_info, p_context)
        { }
    }
}
