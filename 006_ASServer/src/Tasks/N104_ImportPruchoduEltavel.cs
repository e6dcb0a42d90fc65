/*
 * Imports access passages into attendance as a scheduled task. Process saves the notification and
 * an output message, then turns the task parameters into a list of enabled sources and two
 * look-back windows in hours. It then runs DochImportPruchodu with four event handlers attached.
 * The handlers write progress to the audit and leave the last completion text and the last error
 * text in two fields. After Run returns, Process reads these fields to mark the message as
 * succeeded or failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using static ASServer.Objects;

using AlriDor.Extensions;
using AlriDor.Dochazka;
using AlriDor.Data;
using AlriDor.AS.ASClasses;
using AlriDor.ZakSpec.DochImportPruchodu;
using AlriDor.Obecne;

namespace ASServer.Tasks
{
    class N104_ImportPruchoduEltavel : Notification
    {
        /// <summary>
        /// Last error text reported by the import's exception event; empty means the run counts as
        /// successful.
        /// </summary>
        private string _errMessage;
        /// <summary>
        /// Text from the import's completion event, stored as the message info on success.
        /// </summary>
        private string _message;

        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N104ImportPruchodu; }
        }
        public override string NazevTypu
        {
            get { return "Import průchodů"; }
        }

        public N104_ImportPruchoduEltavel()
        {
            this.RozsireniAplikace = "AS_SERVIS_DOCHAZKA_2024";
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            // Both fields are cleared so results from an earlier Process call on the same instance
            // cannot carry over into this run.
            _errMessage = string.Empty;
            _message = string.Empty;

            string lMsg = string.Empty;
            this.Save(ref lMsg);
            if (string.IsNullOrEmpty(lMsg))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={Id}.", false);
            else
                throw new ASException(this, lMsg);

            int zpravyId = ASZpravy.Insert(Id, AlriDor.Zpravy.Zprava.TypZpravy.Vystup
                                          , "-1", Predmet, null, Datum_od, Datum_do, Cas_od, Cas_do
                                          , Priorita, Grupa, null, null, ref lMsg);
            if (string.IsNullOrEmpty(lMsg))
                ASAudit.Write(this, $"Zápis zprávy do databáze. zpravy.id={zpravyId}.", false);
            else
                throw new ASException(this, lMsg);

            AlriDor.Zpravy.Zprava zprava = ASZpravy.GetZprava(zpravyId);
            try
            {
                //ANET
                string specifikum = DataInfo.TaskParameters.Specifikum02;
                // A flag is on only for the exact string "1". Null, "0", " 1" or "true" all leave
                // it off.
                bool lAnet = specifikum != null && specifikum == "1";

                //COM INFO
                specifikum = DataInfo.TaskParameters.Specifikum03;
                bool lComInfo = specifikum != null && specifikum == "1";

                //FLOATING
                specifikum = DataInfo.TaskParameters.Specifikum05;
                bool lFloating = specifikum != null && specifikum == "1";

                //PRŮCHODY - HODIN ZPĚTNĚ
                specifikum = DataInfo.TaskParameters.Specifikum04;
                decimal predchozichhHodin = 0M;
                // An empty parameter keeps the default of 0 hours, while a non-numeric value such
                // as "abc" aborts the task. TryParse uses the current culture, so the decimal
                // separator follows the server's settings.
                if (!string.IsNullOrEmpty(specifikum)
                    && !decimal.TryParse(specifikum, out predchozichhHodin))
                {
                    throw new Exception("Chybná hodnota parametru 'Průchody - hodin zpětně pro načtení průchodů'.");
                }
                
                //FLOATING - HODIN ZPĚTNĚ
                specifikum = DataInfo.TaskParameters.Specifikum06;
                decimal predchozichhHodinFloat = 0M;
                if (!string.IsNullOrEmpty(specifikum)
                    && !decimal.TryParse(specifikum, out predchozichhHodinFloat))
                {
                    throw new Exception("Chybná hodnota parametru 'Floating - hodin zpětně pro načtení schválených půldenních absencí'.");
                }

                // At least one source must be enabled, otherwise the task fails with this message.
                if (!lAnet && !lComInfo && !lFloating)
                    throw new Exception("V parametrech úlohy není zvolena žádná docházka nebo Floating.");

                // Codes are added in a fixed order, so enabling ANET and Floating passes {"ANET",
                // "FLOATING_PULDEN"}.
                List<string> lParaAktivity = new List<string>();
                if (lAnet)
                    lParaAktivity.Add("ANET");
                if (lComInfo)
                    lParaAktivity.Add("COMINFO");
                if (lFloating)
                    lParaAktivity.Add("FLOATING_PULDEN");
                
                ASAudit.Write(this, $"Nastavení parametrů úlohy 'Parametry docházky': {String.Join(", ", lParaAktivity)}.", false);
                ASAudit.Write(this, $"Nastavení parametrů úlohy 'Průchody - hodin zpětně pro načtení průchodů': {predchozichhHodin}.", false);
                ASAudit.Write(this, $"Nastavení parametrů úlohy 'Floating - hodin zpětně pro načtení schválených půldenních absencí': {predchozichhHodinFloat}.", false);

                ASAudit.Write(this, $"Spuštění importu.", false);

                DochImportPruchodu npl = new DochImportPruchodu(predchozichhHodin, lParaAktivity.ToArray(), predchozichhHodinFloat);
                npl.UlohaStartedEvent += Import_UlohaStartedEvent;
                npl.UlohaCompletedEvent += Import_UlohaCompletedEvent;
                npl.UlohaRunningEvent += Import_UlohaRunningEvent;
                npl.UlohaExceptionEvent += Import_UlohaExceptionEvent;
                // The result fields are read right after Run returns, so they reflect whichever
                // events fired up to that point.
                npl.Run();

                ASAudit.Write(this, $"Konec importu.", false);

                // The message info is set only on success. On failure the error text becomes the
                // verification error instead.
                if (string.IsNullOrEmpty(_errMessage))
                {
                    zprava.Info = _message;
                    ASZpravy.Verificate(Kod, zprava, string.Empty);
                }
                else
                {
                    ASZpravy.Verificate(Kod, zprava, _errMessage);
                }
            }
            catch (Exception ex)
            {
                // Parameter errors and exceptions thrown by Run end up here; they are audited in
                // full and stored as the message error.
                lMsg = ex.Message;
                ASAudit.Write(Kod, ex);
                ASZpravy.Verificate(Kod, zprava, lMsg);
            }
        }

        /// <summary>
        /// If several exceptions are reported, only the last message stays in _errMessage, while
        /// each one is audited with its data.
        /// </summary>
        private void Import_UlohaExceptionEvent(object sender, ASUlohaExceptionArgs args)
        {
            _errMessage = args.Exception.Message;

            ASAudit.Write(this, args.Data, true);
            ASAudit.Write(this, args.Exception);
        }

        private void Import_UlohaRunningEvent(object sender, ASUlohaArgs args)
        {
            ASAudit.Write(this, args.Message, false);
        }

        /// <summary>
        /// A later completion event overwrites an earlier one.
        /// </summary>
        private void Import_UlohaCompletedEvent(object sender, ASUlohaArgs args)
        {
            _message = args.Message;
            ASAudit.Write(this, args.Message, false);
        }

        private void Import_UlohaStartedEvent(object sender, ASUlohaArgs args)
        {
            ASAudit.Write(this, args.Message, false);
        }
    }
}
