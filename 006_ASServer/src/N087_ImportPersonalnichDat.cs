/*
 * Runs a personnel-data import as a notification task. Process first saves the notification and
 * inserts a message record, and throws ASException if either write reports an error. It then reads
 * the directory and e-mail settings from the task parameters and passes them to EmpImportXML,
 * whose log and exception events are routed to the two private handlers. Success or the error text
 * is recorded on the message through ASZpravy.Verificate. On error, the full exception message is
 * also e-mailed to each address in Specifikum08.
 */
using System;

using System.Reflection;
using System.Web;
using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;
using AlriDor.Prenosy;

namespace ASServer
{
    internal class N087_ImportPersonalnichDat : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo { get { return Objects.ENotifikaceInfoKod.N087ImportPersonalnichDat; } }

        public override string NazevTypu { get { return "Import personálních dat"; } }

        public override void Prepare() { }

        public override void Process()
        {
            // Save and Zpravy.Insert report failure only through this ref string, so an empty
            // value after each call is the success test used below.
            string errMessage = string.Empty;

            this.Save(ref errMessage);

            if (string.IsNullOrEmpty(errMessage))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={this.Id}.");
            else
                throw new ASException(this, errMessage);

            // Creates the message row linked to this notification's Id. Times are passed as HHmmss
            // strings, so 14:05:09 becomes "140509", or null when unset. The returned id is used
            // to reload the message further down.
            int spravciZpravId =
                Zpravy.Insert
                (
                    this.Id,
                    Zprava.TypZpravy.Normalni,
                    "-1",
                    0,
                    this.Predmet,
                    null,
                    this.Datum_od,
                    this.Datum_do,
                    this.Cas_od.HasValue ? this.Cas_od.Value.ToString("HHmmss") : null,
                    this.Cas_do.HasValue ? this.Cas_do.Value.ToString("HHmmss") : null,
                    this.Priorita,
                    this.Grupa,
                    1,
                    "UTF8",
                    null,
                    null,
                    null,
                    null,
                    ref errMessage
                );

            if (string.IsNullOrEmpty(errMessage))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={spravciZpravId}.");
            else
                throw new ASException(this, errMessage);

            // Per the validation messages below, Specifikum01 is the input directory and
            // Specifikum02 the output directory. Specifikum03 goes to EmpImportXML as its third
            // argument, and Specifikum08 is a comma-separated list of recipients.
            string specifikum01 = DataInfo.TaskParameters.Specifikum01;
            string specifikum02 = DataInfo.TaskParameters.Specifikum02;
            string specifikum03 = DataInfo.TaskParameters.Specifikum03;
            string specifikum08 = DataInfo.TaskParameters.Specifikum08;
            // Starts empty so the error-mail loop sends nothing when Specifikum08 is blank.
            // Entries are split on commas as they stand, without trimming.
            string[] emails = new string[] { };
            // Loaded before the try block so that the catch branch can still verify this message
            // with the error text.
            Zprava zp = ASZpravy.GetZprava(spravciZpravId);

            try
            {
                if (string.IsNullOrEmpty(specifikum01))
                    throw new Exception("Parametr pro vstupní adresář není vyplněn.");

                if (string.IsNullOrEmpty(specifikum02))
                    throw new Exception("Parametr pro výstupní adresář není vyplněn.");

                if (!string.IsNullOrEmpty(specifikum08))
                    emails = specifikum08?.Split(',');

                ASAudit.Write(this, $"Zpracování vstupního souboru. zpravy.id={zp.Id}.");

                var empImportXml = new EmpImportXML(specifikum01, specifikum02, specifikum03);

                // Both handlers must be attached before Import is called, or events raised during
                // the import would not reach the audit log.
                empImportXml.ProcessException += new EmpImportXML.ProcessExceptionHandler(_Imp_ProcessException);
                empImportXml.OnLogMessage += new EmpImportXML.LogMessageHandler(_Imp_OnLogMessage);

                var r = empImportXml.Import();
                if (!r.IsError)
                {
                    string infoStr = r.Message;
                    // A message longer than 250 characters is cut to its first 230 characters plus
                    // a pointer to the log. For example, a 400-character text becomes 230
                    // characters followed by " ... Více v logu.".
                    if (!string.IsNullOrEmpty(infoStr) && infoStr.Length > 250) infoStr = infoStr.Substring(0, Math.Min(230, infoStr.Length)) + " ... Více v logu.";
                    zp.Info = infoStr;
                }
                else
                    throw new Exception(r.Exception.Message);

                ASZpravy.Verificate(Kod, zp, "");
                ASAudit.Write(this, zp.Info ?? "");
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;

                // Uses the same 250/230 shortening as the success text. The exception is not
                // rethrown, so Process returns normally after a failed import.
                if (!string.IsNullOrEmpty(errMessage) && errMessage.Length > 250) errMessage = errMessage.Substring(0, Math.Min(230, errMessage.Length)) + " ... Více v logu.";
                ASZpravy.Verificate(Kod, zp, errMessage);

                string email = string.Empty;

                // Each recipient is handled in its own try, so one failed send is audited and the
                // remaining addresses are still tried. The variable email keeps the current
                // address for that audit line, and the mail body uses the unshortened exception
                // message.
                foreach (string m in emails)
                {
                    try
                    {
                        email = m;
                        string subject = $"{this.Nazev} - Došlo k CHYBÁM!";
                        string body = ex.Message ?? "";
                        var msg = new ASMailMessage(DataInfo.EmailOdesilatele, email, subject, body, false);
                        msg.Send();
                    }
                    catch (Exception emEx)
                    {
                        ASAudit.Write(this, $"Chyba při odesílání e-mailu příjemci '{email}'. {emEx.Message}.", true);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards every importer log line to the audit under this notification's code. The typ
        /// argument is not used.
        /// </summary>
        private void _Imp_OnLogMessage(LogMessageType typ, string msg)
        {
            ASAudit.Write(this.Kod, msg);
        }

        /// <summary>
        /// For a ReflectionTypeLoadException, the loader messages are joined with spaces into
        /// "LoaderExceptions [...]" and an AsServerException is built from that text. In every
        /// case, the original exception is then written to the audit.
        /// </summary>
        private void _Imp_ProcessException(Exception ex)
        {
            if (ex is ReflectionTypeLoadException)
            {
                Exception[] exCol = (ex as ReflectionTypeLoadException).LoaderExceptions;

                if (exCol != null)
                {
                    string exMsg = string.Empty;

                    foreach (Exception e in exCol)
                    {
                        exMsg += e.Message + " ";
                    }

                    if (!string.IsNullOrEmpty(exMsg))
                    {
                        exMsg = "LoaderExceptions [" + exMsg + "]";
                        var x = new AsServerException(exMsg ?? "", ex, ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }

            ASAudit.Write(this.Kod, ex);
        }

    }
}
