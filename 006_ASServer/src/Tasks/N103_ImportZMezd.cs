/*
 * Exports payroll data over SFTP as a scheduled notification task and records the outcome on a
 * message row. Process saves the notification, inserts an output message linked to its Id, reads
 * the connection settings from the task parameters, checks them and hands them to ExportMezd.
 * ExportMezd's log and exception events go to the audit through the two private handlers. On
 * success the response text, shortened if long, becomes the message info. Any failure inside the
 * try block becomes the message's verification error and is mailed to the configured addresses.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Prenosy.SelteVel;
using AlriDor.Zpravy;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using static ASServer.Objects;

namespace ASServer.Tasks
{
    class N103_ImportZMezd : Notification
    {
        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N103ImportZMezd; }
        }

        public override string NazevTypu
        {
            get { return "Export z mezd"; }
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            string lMsg = string.Empty;
            // Save must run first because Insert below links the message to the Id it assigns. A
            // save or insert failure throws out of Process before the try block, so it is neither
            // stored on the message nor mailed.
            this.Save(ref lMsg);
            if (string.IsNullOrEmpty(lMsg))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id), false);
            else
                throw new ASException(this, lMsg);
            int zpravyId = ASZpravy.Insert(Id, Zprava.TypZpravy.Vystup
                                          , "-1", Predmet, null, Datum_od, Datum_do, Cas_od, Cas_do
                                          , Priorita, Grupa, null, null, ref lMsg);
            if (string.IsNullOrEmpty(lMsg))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", zpravyId), false);
            else
                throw new ASException(this, lMsg);

            // Specifikum01 is a comma-separated list of addresses that receive failure mails. The
            // other parameters supply the SFTP connection, the PGP public key file and the
            // temporary folder passed to ExportMezd.
            string adrNemail = DataInfo.TaskParameters.Specifikum01;
            string sftp_adresa = DataInfo.TaskParameters.Specifikum02;
            string sftp_login = DataInfo.TaskParameters.Specifikum03;
            string sftp_heslo = DataInfo.TaskParameters.Specifikum04;

            // The password goes through CodePassword before the emptiness check below, so that
            // check tests the transformed value.
            sftp_heslo = AlriDor.HashAndCrypto.CodePassword(sftp_heslo, 64);
            string sftp_http_proxy = DataInfo.TaskParameters.Specifikum05;
            string soubor_pgp_pub = DataInfo.TaskParameters.Specifikum06;
            string tmp_folder = DataInfo.TaskParameters.Specifikum07;

            Zprava zprava = ASZpravy.GetZprava(zpravyId);

            // From here on every exception, including a failed parameter check, is caught below
            // and ends up on the message and in the failure mails.
            try
            {
                if (string.IsNullOrEmpty(sftp_adresa))
                    throw new Exception("Parametr SFTP-adresa není vyplněn.");
                if (string.IsNullOrEmpty(sftp_login))
                    throw new Exception("Parametr SFTP-login není vyplněn.");
                if (string.IsNullOrEmpty(sftp_heslo))
                    throw new Exception("Parametr SFTP-heslo není vyplněn.");
                if (string.IsNullOrEmpty(tmp_folder))
                    throw new Exception("Parametr pro dočasnou složku není vyplněn.");
                if (string.IsNullOrEmpty(soubor_pgp_pub))
                    throw new Exception("Parametr pro soubor s veřejným PGP klíčem není vyplněn.");

                // The address must contain exactly one colon. "host:22" gives host "host" and port
                // "22", while "host" or "a:b:c" is rejected. The port is passed on as a string.
                string[] parts = sftp_adresa.Split(new char[] { ':' });
                if (parts.Length != 2)
                    throw new Exception("Parametr SFTP-adresa není vyplněn ve tvaru 'host:port'.");
                string host = parts[0]?.Trim();
                string port = parts[1]?.Trim();

                ASAudit.Write(this, $"Zpracování dat. zpravy.id={zprava.Id}.", false);
                ExportMezd export = new ExportMezd(host, port, sftp_login, sftp_heslo, sftp_http_proxy, soubor_pgp_pub, tmp_folder);
                export.ProcessException += _Imp_ProcessException;
                export.OnLogMessage += _Imp_OnLogMessage;
                AlriDor.Prenosy.Response resp = export.Export();
                if (!resp.IsError)
                {
                    string lRespMsg = resp.Message;
                    // A response longer than 250 characters is cut to its first 230 characters
                    // plus a pointer to the log. A 300-character text is therefore stored as 230
                    // characters and the suffix; Math.Min always yields 230 here.
                    if (!string.IsNullOrEmpty(lRespMsg) && lRespMsg.Length > 250)
                        lRespMsg = lRespMsg.Substring(0, Math.Min(230, lRespMsg.Length)) + " ... Více v logu.";
                    zprava.Info = lRespMsg;
                }
                else
                {
                    throw new Exception(resp.Exception.Message);
                }

                // An empty error text marks the message as verified without error.
                ASZpravy.Verificate(Kod, zprava, "");
                ASAudit.Write(this, zprava.Info ?? "");
            }
            catch (Exception ex)
            {
                lMsg = ex.Message;
                ASZpravy.Verificate(Kod, zprava, lMsg);
                string[] adr = new string[0];
                // With no addresses configured, the loop runs zero times. Pieces are used
                // untrimmed, so "a@x, b@y" yields a second address with a leading space.
                if (!string.IsNullOrEmpty(adrNemail))
                    adr = adrNemail?.Split(new char[] { ',' });

                foreach (string lEmail in adr)
                {
                    // Each address is tried on its own, so a failed send is audited and the
                    // remaining recipients still get the mail.
                    try
                    {
                        string lPredmet = this.Nazev + " - Došlo k CHYBÁM!";
                        string lText = ex.Message ?? "";
                        ASMailMessage email = new ASMailMessage(DataInfo.EmailOdesilatele, lEmail, lPredmet, lText, false);

                        email.Send();
                    }
                    catch (Exception ex2)
                    {
                        ASAudit.Write(this, "Chyba při odesílání e-mailu příjemci '" + lEmail + "'. " + ex2.Message + ".", true);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards every export log line to the audit under the task code; the message type is not
        /// used.
        /// </summary>
        private void _Imp_OnLogMessage(AlriDor.Prenosy.LogMessageType typ, string msg)
        {
            ASAudit.Write(Kod, msg);
        }

        private void _Imp_ProcessException(System.Exception ex)
        {
            if (ex is ReflectionTypeLoadException)
            {
                Exception[] lLEx = (ex as ReflectionTypeLoadException).LoaderExceptions;
                if (lLEx != null)
                {
                    string lStrEx = string.Empty;
                    foreach (var e in lLEx)
                        lStrEx += e.Message + " ";
                    if (!string.IsNullOrEmpty(lStrEx))
                    {
                        lStrEx = "LoaderExceptions [" + lStrEx + "]";
                        AlriDor.AS.ASClasses.AsServerException lAsException = new AsServerException(lStrEx ?? "", ex, ex.StackTrace, EventLogEntryType.Error);
                    }
                }
            }
            // Whatever the exception type, the exception itself is written to the audit under the
            // task code.
            ASAudit.Write(Kod, ex);
        }
    }
}
