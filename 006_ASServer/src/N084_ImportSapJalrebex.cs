/*
 * Runs a personnel-data import as a notification task. The notification and a system message are
 * saved first. The importer then reads the input and output file paths from the task parameters,
 * and its result is written back to that message. The message record fetched after the insert is
 * the shared state. On success its Info carries the import summary and it is verified with an
 * empty error. On any failure inside the import block it is verified with the error text, and the
 * error is mailed to the addresses from parameter 08. While Import2 runs, the importer's log and
 * exception events are forwarded to the audit log.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Prenosy;

using AlriDor.Prenosy.SAP.Jalrebex;

namespace ASServer
{
    class N084_ImportSapJalrebex : Notification
    {
        /// <summary>
        /// Kód info depeše dané notifikace
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo { get { return Objects.ENotifikaceInfoKod.N084ImportSapJalrebex; } }

        /// <summary>
        /// Název typu notifikace
        /// </summary>
        public override string NazevTypu { get { return "Import personálních dat"; } }

        /// <summary>
        /// Implicitní konstruktor.
        /// </summary>
        public N084_ImportSapJalrebex()
        {
            // The time window lasts two minutes from the moment the object is created, and both
            // dates are the creation day. The system message inserted in Process copies these
            // values, with the times formatted as HHmmss (14:05:09 becomes "140509").
            Cas_od = DateTime.Now;
            Cas_do = Cas_od?.AddMinutes(2);

            Datum_od = Cas_od?.Date;
            Datum_do = Datum_od;
        }

        /// <summary>
        /// Vytvoří notifikaci a nastaví ji jako aktuální.
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Provede import personálních dat.
        /// </summary>
        public override void Process()
        {
            // Příprava notifikace.
            string err = string.Empty;
            // Save and the message insert run before the try block. A failure here throws
            // ASException straight to the caller, and no message is verified or mailed.
            Save(ref err);
            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.");
            else
                throw new ASException(this, err);

            // The returned id is the key used to fetch this same message as zaznam below. The
            // system message has no text and the placeholder address "-1".
            int result = AlriDor.Zpravy.Zpravy.Insert(
                                            id_notif: Id,
                                            typ: AlriDor.Zpravy.Zprava.TypZpravy.System,
                                            adresa: "-1",
                                            os_cislo: 0,
                                            predmet: Predmet,
                                            text_zpravy: null,
                                            datum_od: Datum_od,
                                            datum_do: Datum_do,
                                            cas_od: Cas_od?.ToString("HHmmss"),
                                            cas_do: Cas_do?.ToString("HHmmss"),
                                            priorita: Priorita,
                                            grupa: Grupa,
                                            stav: 1,
                                            nazev_kod: "UTF8",
                                            rozsireni_aplikace: null,
                                            rozsireni_komponenta: null,
                                            rozsireni_uzivatel: null,
                                            rozsireni_zapis: null,
                                            err_msg: ref err);

            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={result}.");
            else
                throw new ASException(this, err);

            // V parametrech naleznu cestu k souboru
            string vstupniSoubor = DataInfo.TaskParameters.Specifikum01;
            string vystupniSoubor = DataInfo.TaskParameters.Specifikum02;
            string dataOUkoncenychPPV = DataInfo.TaskParameters.Specifikum03;
            string emailPozadujiciZpracovano = DataInfo.TaskParameters.Specifikum08;
            // Stays empty unless the code reaches parameter 08 and finds it filled. A missing file
            // parameter therefore raises an error that Verificate records but that is mailed to
            // nobody.
            string[] emails = new string[0];

            // Hledám záznam ve Zpravy
            var zaznam = ASZpravy.GetZprava(result);

            try
            {
                if (string.IsNullOrEmpty(vstupniSoubor))
                    throw new Exception("Parametr pro vstupní soubor není vyplněn.");

                if (string.IsNullOrEmpty(vystupniSoubor))
                    throw new Exception("Parametr pro výstupní soubor není vyplněn.");

                // Split on commas only, with no trimming and no removal of empty pieces. Each
                // piece becomes one send attempt in the catch block.
                if (!string.IsNullOrEmpty(emailPozadujiciZpracovano))
                    emails = emailPozadujiciZpracovano?.Split(',');

                // Zpracování XML souboru
                ASAudit.Write(this, $"Zpracování XML souboru. zpravy.id={zaznam.Id}.");

                // Zahájení importu personálních dat se zadámi v parametrech úlohy
                JalrebexWayEmpImport imp = new JalrebexWayEmpImport(vstupniSoubor, vystupniSoubor, dataOUkoncenychPPV);
                // The handlers are attached before Import2, so log messages and exceptions raised
                // during the import reach the audit log.
                imp.ProcessException += _Imp_ProcessException;
                imp.OnLogMessage += _Imp_OnLogMessage;
                // Import2 reports failure through response.IsError and response.Exception rather
                // than by throwing. The error branch below rethrows that message so it takes the
                // same catch path as every other failure.
                AlriDor.Prenosy.Response response = imp.Import2();

                // Aktualizace položky Zpravy.Info
                if (!response.IsError) 
                {
                    string zpravaInfo = response.Message;

                    // A summary over 250 characters is cut to its first 230 characters plus " ...
                    // Více v logu.", so a 400-character summary becomes 247 characters. The full
                    // text stays only in the log. Math.Min never changes the result here because
                    // the length is already above 250.
                    if (!string.IsNullOrEmpty(zpravaInfo) && zpravaInfo.Length > 250)
                    {
                        zpravaInfo = zpravaInfo.Substring(0, Math.Min(230, zpravaInfo.Length)) + " ... Více v logu.";
                    }

                    zaznam.Info = zpravaInfo;
                }
                else
                    throw new Exception(response.Exception.Message);

                // Jestliže OK, provedu dekorování zpráv
                ASZpravy.Verificate(this.Kod, zaznam, "");
                // On success the summary is also written to the audit, or an empty string when
                // Info is null.
                ASAudit.Write(this, zaznam.Info ?? "");

            }
            catch (Exception ex)
            {
                err = ex.Message;
                // Uses the same 250/230 shortening as the success summary, so the error text
                // stored by Verificate stays within the same size.
                if (!string.IsNullOrEmpty(err) && err.Length > 250)
                {
                    err = err.Substring(0, Math.Min(230, err.Length)) + " ... Více v logu.";
                }

                // The message is verified with the error before any mail is tried, so mailing
                // problems cannot change its recorded state.
                ASZpravy.Verificate(this.Kod, zaznam, err);

                /* Email */
                // Pokouším se o rozeslání depeše uživatelům se zadanými e-maily v notifikaci.
                // Dekorování je již provedeno, takže pokud se nespraví problém s neplatnými emaily depeše půjde do mrtvých.
                string email = string.Empty;
                // Each address is tried in its own try block. A send failure is audited together
                // with that address, and the loop moves on to the next one.
                foreach (string emailXx in emails)
                {
                    try
                    {
                        email = emailXx;

                        string subject = Nazev + " - Došlo k CHYBÁM!";
                        // The mail body uses the full exception message, not the shortened err,
                        // converted to HTML.
                        string bodyText = ex.Message ?? "";
                        bodyText = Objects.TransformTextEmailToHtmlEmail(bodyText);

                        ASMailMessage mailMsg = new ASMailMessage(DataInfo.EmailOdesilatele, email, subject, bodyText, false);
                        mailMsg.Send();
                    }
                    catch (Exception e1)
                    {
                        ASAudit.Write(this, $"Chyba při odesílání e-mailu příjemci '{email}'. {e1.Message}.", aIsErr: true);
                    }
                }
                /* /Email */
            }

            
        }

        /// <summary>
        /// Every importer log message goes to the audit under the notification code. The message
        /// type is ignored.
        /// </summary>
        private void _Imp_OnLogMessage(LogMessageType typ, string msg)
        {
            ASAudit.Write(Kod, msg);
        }

        /// <summary>
        /// For a type-load failure, the loader exceptions' messages are joined with spaces into
        /// "LoaderExceptions [...]" and passed to a new AsServerException together with the
        /// original exception and its stack trace. In every case the exception itself is then
        /// written to the audit.
        /// </summary>
        private void _Imp_ProcessException(Exception ex)
        {
            if (ex is System.Reflection.ReflectionTypeLoadException)
            {
                Exception[] exceptions = (ex as System.Reflection.ReflectionTypeLoadException).LoaderExceptions;
                if (exceptions != null)
                {
                    string loaderExceptionsMsg = string.Empty;
                    foreach (Exception loaderException in exceptions)
                    {
                        loaderExceptionsMsg += loaderException.Message + " ";
                    }

                    if (!string.IsNullOrEmpty(loaderExceptionsMsg))
                    {
                        loaderExceptionsMsg = $"LoaderExceptions [{loaderExceptionsMsg}]";
                        new AsServerException(loaderExceptionsMsg, ex, ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }

            ASAudit.Write(Kod, ex);
        }
    }
}
