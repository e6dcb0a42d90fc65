/*
 * Runs the personnel data import as a job notification. It first registers a notification and a
 * tracking message, then reads SFTP and directory settings from the task parameters and hands them
 * to EmpImportCSV, which downloads and imports the files. The outcome is written to the tracking
 * message through ASZpravy.Verificate. On any failure, the shortened error text is stored instead,
 * and the full message is e-mailed to the configured addresses with the files Import reported as
 * attachments. Log and error events from EmpImportCSV go to the audit through the two handlers.
 * Prepare does nothing; all work happens in Process.
 */
using AlriDor;
using AlriDor.Data;

using ASClasses;
using static ASServer.Objects;
using System;
using System.Collections.Generic;
using AlriDor.Prenosy;
using AlriDor.Prenosy.SAP.GalviRa;
using AlriDor.Zpravy;

namespace ASServer
{
    /// <summary>
    /// Notifikace - Import osobních dat z GalviRa
    /// </summary>
    class N092_ImportPersonalnichDat_GalviRa : Notification
    {
        public override ENotifikaceInfoKod KodInfo { get { return ENotifikaceInfoKod.N092ImportPersonalnichDat; } }
        public override string NazevTypu { get { return "Import personálních dat"; } }

        /// <summary>
        /// Akce provedení přípravy dat do generování notifikace.
        /// </summary>
        public override void Prepare()
        {
                        
        }

        /// <summary>
        /// Akce provedení procesu.
        /// </summary>
        public override void Process()
        {
            string err = string.Empty;

            // registrace notifikace do databáze
            Save(ref err);

            // A failed Save aborts the run by throwing before any message or import exists; the
            // insert below is handled the same way.
            if (string.IsNullOrEmpty(err)) 
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.");
            else 
                throw new ASException(this, err);

            // Recipient "-1" with TypZpravy.Other makes this a tracking record rather than a mail.
            // Cas_od and Cas_do are passed as HHmmss text, or null when unset.
            int zprId = Zpravy.Insert(Id, Zprava.TypZpravy.Other, "-1", 0, Predmet, null, Datum_od, Datum_do, Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss"), Priorita, Grupa, 1, "UTF8", null, null, null, null, ref err);
            
            if (string.IsNullOrEmpty(err))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={zprId}.");
            else 
                throw new ASException(this, err);

            #region načtení parametrů

            string adrFt = DataInfo.TaskParameters.Specifikum01; // adresář s SFTP soubory k načtení
            string adrLoc = DataInfo.TaskParameters.Specifikum02; // adresář s lokálními soubory k načtení

            string archivaceSFTP = DataInfo.TaskParameters.Specifikum03; // archivace zpracovaných souborů na serveru kam sahá SFTP)

            string serverSFTP = DataInfo.TaskParameters.Specifikum04; // SFTP server
            string portSFTP = DataInfo.TaskParameters.Specifikum05; // SFTP port
            string jmenoUserSFTP = DataInfo.TaskParameters.Specifikum06; // SFTP jméno uživatele
            string hesloUserSFTP = DataInfo.TaskParameters.Specifikum07; // SFTP heslo uživatele
            // The password goes through CodePassword before the emptiness check and before it is
            // handed to EmpImportCSV.
            hesloUserSFTP = HashAndCrypto.CodePassword(hesloUserSFTP, 64);

            // authFile and archivaceSFTP are passed on without any check and may be empty.
            string authFile = DataInfo.TaskParameters.Specifikum08;

            string emails = DataInfo.TaskParameters.Specifikum09; // emaily oddělené čárkou

            // An empty array keeps the error-mail loop from doing anything when no addresses are
            // configured.
            string[] emailsArr = new string[0];
            // Import fills this through its out parameter. If a parameter check throws first, the
            // list stays empty and the error mails go out without attachments.
            List<string> pathAttach = new List<string>();

            // The message is loaded before the try block so that the catch can record the error on
            // it.
            var zprSeznam = ASZpravy.GetZprava(zprId);
            #endregion
           
            try
            {
                #region Kontrola parametrů

                // Each missing required parameter throws into the catch below, which stores the
                // text on the message and sends the error mails.
                if (string.IsNullOrEmpty(adrFt))
                    throw new Exception($"Parametr pro vstupní adresář není vyplněn.");

                if (string.IsNullOrEmpty(adrLoc))
                    throw new Exception($"Parametr pro výstupní adresář není vyplněn.");

                if (string.IsNullOrEmpty(serverSFTP))
                    throw new Exception($"Parametr pro SFTP server není vyplněn.");

                if (string.IsNullOrEmpty(portSFTP))
                    throw new Exception($"Parametr pro SFTP port není vyplněn.");

                if (string.IsNullOrEmpty(jmenoUserSFTP))
                    throw new Exception($"Parametr pro SFTP jméno uživatele není vyplněn.");

                if (string.IsNullOrEmpty(hesloUserSFTP))
                    throw new Exception($"Parametr pro SFTP heslo uživatele není vyplněn.");

                // Addresses are split on commas exactly as entered.
                if (!string.IsNullOrEmpty(emails))
                    emailsArr = emails?.Split(',');
 
                #endregion
                
                ASAudit.Write(this, $"Zpracování vstupního souboru. zpravy.id={zprSeznam.Id}.");
                
                #region Zpracování

                EmpImportCSV imp = new EmpImportCSV(serverSFTP, portSFTP, jmenoUserSFTP, hesloUserSFTP, authFile, adrFt, adrLoc, archivaceSFTP);

                // The handlers are attached before Import so that events raised during the import
                // are audited.
                imp.ProcessException += _Imp_ProcessException;
                imp.OnLogMessage += _Imp_OnLogMessage;

                var res = imp.Import(out pathAttach);

                if (!res.IsError)
                {
                    string info = res.Message;
                    // Info is capped to fit the message. For example, a 300-character result
                    // becomes its first 230 characters plus " ... Více v logu.", while a text of
                    // 250 characters or fewer is kept whole.
                    if (!string.IsNullOrEmpty(info) && info.Length > 250)
                        info = info.Substring(0, Math.Min(230, info.Length)) + " ... Více v logu.";

                    zprSeznam.Info = info;
                }
                else
                {
                    // An error result is rethrown so that it follows the same catch path as the
                    // parameter checks.
                    throw new Exception(res.Exception.Message);
                }

                #endregion

                ASZpravy.Verificate(Kod, zprSeznam, "");
               
                ASAudit.Write(this, zprSeznam.Info);
            }
            catch (Exception ex)
            {
                // The stored error text is shortened the same way as Info, but the mail body below
                // uses the full ex.Message.
                err = ex.Message;

                if (!string.IsNullOrEmpty(err) && err.Length > 250)
                    err = err.Substring(0, Math.Min(230, err.Length)) + " ... Více v logu.";

                ASZpravy.Verificate(Kod, zprSeznam, err);

                #region zaslat email s chybou (pokud je to nastaveno)

                string email = string.Empty;

                // Each address has its own try block, so a failed send is audited and the
                // remaining recipients still get the mail.
                foreach (string emailSend in emailsArr)
                {
                    try
                    {
                        email = emailSend;
                        string resp = Nazev + " - Došlo k CHYBÁM!";
                        string text = ex.Message??"";
                        ASMailMessage emailMes = new ASMailMessage(DataInfo.EmailOdesilatele, email, resp, text, aIsHtmlBody: false);

                        // Every path Import returned is attached.
                        foreach (var path in pathAttach)
                            emailMes.AddAttachment(path);

                        emailMes.Send();
                    }
                    catch (Exception exMail)
                    {
                        ASAudit.Write(this, $"Chyba při odesílání e-mailu příjemci '{email}'. {exMail.Message}.", true);
                    }
                }
                #endregion
            }
        }

        #region LOG hlášky z DownLoaderu

        /// <summary>
        /// Every log message is audited under the notification code, whatever its type.
        /// </summary>
        void _Imp_OnLogMessage(LogMessageType typ, string msg)
        {
            ASAudit.Write(Kod, msg, false);
        }

        #endregion

        #region LOG chybové hlášky z DownLoaderu

        void _Imp_ProcessException(Exception ex)
        {
            #region Exception typu ReflectionTypeLoadException ?pak chyba je dle LoaderException
            // For an assembly load failure, the LoaderExceptions messages are joined and reported
            // separately. For example, two loader errors give "LoaderExceptions [m1 m2 ]". The
            // exception itself is still audited at the end in every case.
            if (ex is System.Reflection.ReflectionTypeLoadException) // chyba nahrání *.dll, do textu dostat chyby LoaderExceptions
            {
                Exception[] loaders = (ex as System.Reflection.ReflectionTypeLoadException).LoaderExceptions;
                if (loaders != null)
                {
                    string textL = string.Empty;
                    foreach (Exception exL in loaders)
                        textL += exL.Message + " ";

                    if (!string.IsNullOrEmpty(textL))
                    {
                        textL = "LoaderExceptions [" + textL + "]";
                        new AlriDor.AS.ASClasses.AsServerException(textL, ex, ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }
             #endregion

            ASAudit.Write(Kod, ex);
        }

        #endregion
    }
}
