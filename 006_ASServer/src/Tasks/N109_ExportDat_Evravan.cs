/*
 * Writes CSV export data to a configured output directory as a scheduled task and records the
 * result on a file-type message. The constructor sets a two-minute window starting now. Process
 * saves the notification, inserts the message with that window, runs ExportCSV and stores the
 * shortened response text as the message info. Any failure in the try block becomes the message's
 * verification error and is mailed in full to the addresses in Specifikum08.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using static ASServer.Objects;

using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Zpravy;

namespace ASServer.Tasks
{
    class N109_ExportDat_Evravan : Notification
    {
        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N109ExportDatEvravan; }
        }

        public override string NazevTypu
        {
            get { return "Export dat"; }
        }

        public N109_ExportDat_Evravan()
        {
            // Cas_do is two minutes after Cas_od, and both dates are the day of Cas_od. A start at
            // 14:05:09 gives a window ending at 14:07:09.
            this.Cas_od = System.DateTime.Now;
            this.Cas_do = this.Cas_od?.AddMinutes(2);
            this.Datum_od = this.Cas_od?.Date;
            this.Datum_do = this.Datum_od;
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            string msg = string.Empty;

            this.Save(ref msg);
            if (string.IsNullOrEmpty(msg))
                ASAudit.Write(this, string.Format("Vytvoření notifikace. zpr_notif.id={0}.", Id), false);
            else
                throw new ASException(this, msg);

            // Times are passed as HHmmss strings, so 14:05:09 becomes "140509"; the message is
            // typed as a file with UTF8 encoding.
            int zpravyId = AlriDor.Zpravy.Zpravy.Insert(Id, Zprava.TypZpravy.Soubor
                                          , "-1", 0M, Predmet, null, Datum_od, Datum_do
                                          , Cas_od?.ToString("HHmmss"), Cas_do?.ToString("HHmmss")
                                          , Priorita, Grupa, 1, "UTF8", null, null, null, null, ref msg);

            if (string.IsNullOrEmpty(msg))
                ASAudit.Write(this, string.Format("Zápis zprávy do databáze. zpravy.id={0}.", zpravyId), false);
            else
                throw new ASException(this, msg);

            string lOParHlDir = DataInfo.TaskParameters.Specifikum01;

            string adrNemail = DataInfo.TaskParameters.Specifikum08;
            string[] adr = new string[0];
            List<string> lPrikazPro = new List<string>();

            Zprava zprava = ASZpravy.GetZprava(zpravyId);

            try
            {
                // This check runs before the address list is split. A missing output directory is
                // therefore stored on the message, but no mail goes out.
                if (string.IsNullOrEmpty(lOParHlDir))
                    throw new Exception("Parametr pro výstupní adresář není vyplněn.");

                if (!string.IsNullOrEmpty(adrNemail))
                    adr = adrNemail?.Split(new char[] { ',' });

                ExportCSV export = new ExportCSV(lOParHlDir);
                export.OnLogMessage += Export_OnLogMessage;
                AlriDor.Prenosy.Response resp = export.ExportData();
                if (!resp.IsError)
                {
                    string lRespMsg = resp.Message;
                    if (!string.IsNullOrEmpty(lRespMsg) && lRespMsg.Length > 250)
                        lRespMsg = lRespMsg.Substring(0, Math.Min(230, lRespMsg.Length)) + " ... Více v logu.";
                    zprava.Info = lRespMsg;
                }
                else
                {
                    ASAudit.Write(this, resp.Exception);
                    // The exception is audited here and then rethrown, so the catch below receives
                    // its message.
                    throw resp.Exception;
                }

                ASZpravy.Verificate(Kod, zprava, "");
                ASAudit.Write(this, zprava.Info ?? "");
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // Only the stored error text is shortened, using the same 250/230 rule as the
                // info; the mails below carry the full ex.Message.
                if (!string.IsNullOrEmpty(msg) && msg.Length > 250)
                    msg = msg.Substring(0, Math.Min(230, msg.Length)) + " ... Více v logu.";
                ASZpravy.Verificate(Kod, zprava, msg);

                string lEmail = string.Empty;

                // Sending is tried for each address separately. lEmail holds the current address
                // so that a failed send is audited with it.
                foreach (string lEmailFormPar in adr)
                {
                    try
                    {
                        lEmail = lEmailFormPar;

                        string lPredmet = this.Nazev + " - Došlo k CHYBÁM!";
                        string lText = ex.Message ?? "";

                        ASMailMessage email = new ASMailMessage(DataInfo.EmailOdesilatele, lEmail, lPredmet, lText, false);

                        foreach (string aStr in lPrikazPro)
                            email.AddAttachment(aStr);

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
        /// Forwards each export log line to the audit; the message type is not used.
        /// </summary>
        private void Export_OnLogMessage(AlriDor.Prenosy.LogMessageType aTyp, string aMsg)
        {
            ASAudit.Write(this, aMsg);
        }
    }
}
