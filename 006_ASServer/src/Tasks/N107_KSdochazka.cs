/*
 * Recomputes attendance for every company over its open attendance period. Process clears the
 * cached company periods and saves one notification. For each company it then runs ASDochazkaD4
 * from the first day of the current attendance period to four weeks after today. For each company,
 * the event handlers record the last completion or error text in two fields, and _RunDochazka
 * stores that text on the notification as info or error. An exception outside the handlers stops
 * the loop for the remaining companies and is saved as the notification's error.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Linq;

namespace ASServer.Tasks
{
    class N107_KSdochazka : Notification
    {
        private string _errMessage;
        private string _message;

        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N107KSdochazka; }
        }
        public override string NazevTypu
        {
            get { return "KS docházka"; }
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            _errMessage = string.Empty;
            _message = string.Empty;

            // remove obdobi_podniku from cache
            AlriDor.Data.CacheInfo.RemoveItemFromCache("Cache_Obdobi_podniku");

            string lMsg = string.Empty;
            // Results go to this separate saved instance, so every company's info and error
            // entries attach to its zpr_notif row.
            N107_KSdochazka notif = new N107_KSdochazka();
            notif.Save(ref lMsg);
            if (string.IsNullOrEmpty(lMsg))
                ASAudit.Write(this, $"Vytvoření notifikace. zpr_notif.id={notif.Id}.", false);
            else
                throw new ASException(this, lMsg);

            try
            {
                ASAudit.Write(this, $"Spuštění zpracování.", false);

                DateTime lINow = DateTime.Today;

                foreach (str_podnik podnik in CisPodniky.VsechnyPodniky(true))
                {
                    DateTime lADochObdobi = Dch_Uzaverka.GetAktObdobi(podnik.id_podniku);
                    ASAudit.Write(this, $"Podnik: {podnik.id_podniku}, Docházkové období: {lADochObdobi.ToShortDateString()}.", false);

                    DateTime lADatOd = lADochObdobi.PrvniDen();
                    // The range always ends 28 days after today, whatever the period, so it can
                    // reach past the period's end. The start is the first day of the period
                    // returned for the company.
                    DateTime lADatDo = lINow.AddDays(28d).Date;

                    ASAudit.Write(this, $"Zpracování docházky pro neuzavřené docházkové období {lADatOd.ToShortDateString()}-{lADatDo.ToShortDateString()}.", false);

                    _RunDochazka(notif, podnik.id_podniku, lADatOd, lADatDo);
                }

                ASAudit.Write(this, $"Konec zpracování.", false);
            }
            catch (Exception ex)
            {
                // Reached when the company list, a period lookup or a run throws; companies after
                // the failing one are not processed.
                lMsg = ex.Message;
                ASAudit.Write(Kod, ex);
                notif.SaveErr(lMsg, false);
            }
        }

        private void _RunDochazka(Notification aNotif, int aIdPodniku, DateTime aDatOd, DateTime aDatDo)
        {
            // Clearing the fields for each company keeps one company's error from being reported
            // again for the next.
            _errMessage = string.Empty;
            _message = string.Empty;

            ASDochazkaD4 zprd = new ASDochazkaD4(aIdPodniku, aDatOd, aDatDo);
            zprd.UlohaStartedEvent += Zprd_UlohaStartedEvent;
            zprd.UlohaRunningEvent += Zprd_UlohaRunningEvent;
            zprd.UlohaCompletedEvent += Zprd_UlohaCompletedEvent;
            zprd.UlohaExceptionEvent += Zprd_UlohaExceptionEvent;
            zprd.Run();

            // Each company writes its own info or error entry on the shared notification.
            if (string.IsNullOrEmpty(_errMessage))
            {
                aNotif.SaveInfo(_message);
            }
            else
            {
                aNotif.SaveErr(_errMessage, false);
            }
        }

        private void Zprd_UlohaExceptionEvent(object sender, ASUlohaExceptionArgs args)
        {
            _errMessage = args.Exception.Message;

            ASAudit.Write(this, args.Data, true);
            ASAudit.Write(this, args.Exception);
        }

        private void Zprd_UlohaCompletedEvent(object sender, ASUlohaArgs args)
        {
            _message = args.Message;
            ASAudit.Write(this, args.Message, false);
        }

        private void Zprd_UlohaRunningEvent(object sender, ASUlohaArgs args)
        {
            ASAudit.Write(this, args.Message, false);
        }

        private void Zprd_UlohaStartedEvent(object sender, ASUlohaArgs args)
        {
            ASAudit.Write(this, args.Message, false);
        }
    }
}
