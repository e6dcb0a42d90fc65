/*
 * Imports employee data over SFTP with EmpImportXML and records the result on a notification
 * message, mailing error reports to configured addresses. Process saves the notification and
 * inserts its message row, throwing on failure. It then reads the SFTP, folder and PGP key
 * settings from Specifikum01 to Specifikum10, checks that the required ones are filled, and runs
 * the import. A successful response's text, shortened to fit, becomes the message Info. A failed
 * response or any other exception is shortened the same way, stored through Verificate, and mailed
 * to each comma-separated address in Specifikum01. The two handlers forward the importer's log
 * lines and exceptions to the audit log.
 */
using System;
using AlriDor.AS.ASClasses;
using AlriDor.Prenosy;
using AlriDor.Zpravy;

namespace ASServer.Tasks
{
    class N102_ImportPersonalnichDat : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N102ImportPersonalnichDat;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Import zaměstnanců";
            }
        }

        public override void Prepare()
        {

        }

        public override void Process()
        {
            string chybaUlozeni = string.Empty;

            // Save assigns the Id that the message insert below refers to; both failures are
            // thrown before the try, so no error mail goes out for them.
            Save(ref chybaUlozeni);
            if (string.IsNullOrEmpty(chybaUlozeni))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id), false);
            else
                throw new ASException(this, chybaUlozeni);
            
            int idZpravy = ASZpravy.Insert(
                Id,
                Zprava.TypZpravy.Notifikace,
                "-1",
                Predmet,
                null,
                Datum_od,
                Datum_do,
                Cas_od,
                Cas_do, Priorita, Grupa, null, null, ref chybaUlozeni);
            if (string.IsNullOrEmpty(chybaUlozeni))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", idZpravy), false);
            else
                throw new ASException(this, chybaUlozeni);

            string adresaPristisku = DataInfo.TaskParameters.Specifikum01;
            string serverSftp      = DataInfo.TaskParameters.Specifikum02;
            string loginSftp       = DataInfo.TaskParameters.Specifikum03;
            string heslo           = DataInfo.TaskParameters.Specifikum04;
            // Both passwords pass through CodePassword before use, so the empty checks below test
            // the transformed values.
            heslo = AlriDor.HashAndCrypto.CodePassword(heslo, 64);
            string passPhr         = DataInfo.TaskParameters.Specifikum05;
            string slozkaImp       = DataInfo.TaskParameters.Specifikum06;
            string slozkaExp       = DataInfo.TaskParameters.Specifikum07;
            string slozkaExpVys    = DataInfo.TaskParameters.Specifikum08;
            string pverPrivIp      = DataInfo.TaskParameters.Specifikum09;
            string pverPrivIpPass  = DataInfo.TaskParameters.Specifikum10;
            pverPrivIpPass = AlriDor.HashAndCrypto.CodePassword(pverPrivIpPass, 64);

            Zprava zprava = ASZpravy.GetZprava(idZpravy);

            try
            {
                if (string.IsNullOrEmpty(serverSftp))
                    throw new Exception("Parametr SFTP-adresa není vyplněn.");
                if (string.IsNullOrEmpty(loginSftp))
                    throw new Exception("Parametr SFTP-login není vyplněn.");
                if (string.IsNullOrEmpty(heslo))
                    throw new Exception("Parametr SFTP-heslo není vyplněn.");
                if (string.IsNullOrEmpty(slozkaImp))
                    throw new Exception("Parametr pro složku s imporními soubory není vyplněn.");
                if (string.IsNullOrEmpty(slozkaExp))
                    throw new Exception("Parametr pro složku s výstupními soubory není vyplněn.");
                if (string.IsNullOrEmpty(pverPrivIp))
                    throw new Exception("Parametr pro soubor s privátním PGP klíčem není vyplněn.");
                if (string.IsNullOrEmpty(pverPrivIpPass))
                    throw new Exception("Parametr pro heslo k PGP klíči není vyplněn.");

                //rozdělit serverSftp na host:port
                string[] parsedServer = serverSftp.Split(new char[] { ':' });
                if (parsedServer.Length != 2)
                {
                    throw new Exception("Parametr SFTP-adresa není vyplněn ve tvaru 'host:port'.");
                }
                string host = parsedServer[0]?.Trim();
                string port = parsedServer[1]?.Trim();

                ASAudit.Write(this, string.Format("Zpracování dat. zpravy.id={0}.", zprava.Id), false);

                EmpImportXML imp = new EmpImportXML(host, port, loginSftp, heslo,
                    passPhr, pverPrivIp, pverPrivIpPass, slozkaImp, slozkaExp, slozkaExpVys);
                // The handlers are attached before Import so that messages and exceptions raised
                // during the import reach the audit log.
                imp.ProcessException += _Imp_ProcessException;
                imp.OnLogMessage += _Imp_OnLogMessage;

                Response response = imp.Import();

                if (!response.IsError)
                {
                    string info = response.Message;

                    if (!string.IsNullOrEmpty(info))
                    {
                        // Text longer than 250 characters is cut to its first 230 plus a
                        // 17-character suffix, so the stored value is at most 247 characters.
                        if (info.Length > 250) //maximalní dĺka sloupce ve fotře
                        {
                            int index = Math.Min(230, info.Length); //část textu zprávy, dostatečně velký prostor pro ASMessage
                            info = info.Substring(0, index) + " ... Více v logu.";
                        }
                    }

                    zprava.Info = info;
                }
                else
                {
                    // A failed response is rethrown with its exception's message, so it takes the
                    // same path as any other failure.
                    throw new Exception(response.Exception.Message);
                }

                ASZpravy.Verificate(Kod, zprava, "");
                ASAudit.Write(this, zprava.Info ?? "", false);
            }
            catch (Exception ex)
            {
                //Chyba
                chybaUlozeni = ex.Message;

                if (!string.IsNullOrEmpty(chybaUlozeni) && chybaUlozeni.Length > 250) //maximalní dĺka sloupce ve fotře
                {
                    int index = Math.Min(230, chybaUlozeni.Length); //část textu zprávy, dostatečně velký prostor pro ASMessage
                    chybaUlozeni = chybaUlozeni.Substring(0, index) + " ... Více v logu.";
                }

                ASZpravy.Verificate(Kod, zprava, chybaUlozeni);

                // An empty array is the default, so the mailing loop is skipped when Specifikum01
                // is empty.
                string[] adresati = new string[0];

                if (!string.IsNullOrEmpty(adresaPristisku))
                {
                    // The addresses are not trimmed, so "a@x, b@y" yields a second address with a
                    // leading space.
                    adresati = adresaPristisku?.Split(new char[] { ',' });
                }
                foreach (string odesilatel in adresati)
                {
                    try
                    {
                        string subject = Nazev + " - Došlo k CHYBÁM!";
                        // The mail body carries the full exception message, not the shortened one
                        // stored on the message.
                        string body = ex.Message ?? "";

                        ASMailMessage mailMessage = new ASMailMessage(DataInfo.EmailOdesilatele, odesilatel, subject, body, false);
                        mailMessage.Send();
                    }
                    catch (Exception ex1)
                    {
                        // A failed send is only logged, so the remaining addresses are still
                        // tried.
                        ASAudit.Write(this, "Chyba při odesílání e-mailu příjemci '" + odesilatel + "'. " + ex1.Message + ".", true);
                    }
                }
            }

        }
        private void _Imp_OnLogMessage(LogMessageType typ, string msg)
        {
            ASAudit.Write(Kod, msg);                    
        }

        private void _Imp_ProcessException(Exception ex)
        {
            // A ReflectionTypeLoadException's own message does not list the types that failed to
            // load, so the messages of its LoaderExceptions are joined and passed to an
            // AsServerException. Every exception, of any type, is still written to the audit log
            // afterwards.
            if (ex is System.Reflection.ReflectionTypeLoadException)
            {
                Exception[] exx = (ex as System.Reflection.ReflectionTypeLoadException).LoaderExceptions;
                if (exx != null)
                {
                    string errMess = string.Empty;
                    foreach (Exception e in exx)
                    {
                        errMess += e.Message + " ";
                    }

                    if (!string.IsNullOrEmpty(errMess))
                    {
                        errMess = $"LoaderExceptions [{errMess}]";
                        new AsServerException(errMess, ex, ex.StackTrace, System.Diagnostics.EventLogEntryType.Error);                   
                    }
                }
            }

            ASAudit.Write(Kod, ex);
        }
    }
}
