/*
 * Switches each notification record returned for code "68" to inactive, one at a time, and for
 * each saved record writes audit entries and a stored info message. Process loads the list and
 * hands each record to UpdateAktivita. UpdateAktivita returns false instead of throwing, so one
 * failed record does not stop the loop.
 */
using System;
using System.Xml.Serialization;
using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;

namespace ASServer
{
    /// <summary>
    /// Úloha, která kontroluje provoz AS.
    /// </summary>
    class N068_TestBehuAS : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get { return Objects.ENotifikaceInfoKod.N068TestBehuAS; }
        }

        public override string NazevTypu
        {
            get { return "Test běhu AS"; }
        }

        public N068_TestBehuAS()
        {
            IsSystemNotif = true;
            Priorita = 10;
            StartInDebugMode = false;
            CilMazani = 33;
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            Objects.Init();
            var list = Notifikace.NotifList(null, "68", null, null, null, null, null, 0, 1, false, false);
            foreach (Notif notif in list)
            {
                this.UpdateAktivita(notif);
            }
        }

        private bool UpdateAktivita(Notif aNotif)
        {
            try
            {
                string msg = string.Empty;
                aNotif.Aktivni = 0;
                // Save reports failure through msg, not through an exception. A non-empty msg is
                // turned into an ASException, so the catch below audits it and the info lines for
                // that record are not written.
                aNotif.Save(ref msg);
                if (!string.IsNullOrEmpty(msg))
                {
                    throw new ASException(this, msg);
                }
                ASAudit.Write(this, string.Format("Došlo k nastavení stavu úlohy na neaktivní. zpr_notif.id={0}.", aNotif.Id));
                
                SaveInfo("Aplikaci VALSANO mzdy byla předána informace o spuštění AS.");
                ASAudit.Write(this, "Aplikaci VALSANO mzdy byla předána informace o spuštění AS.");

                return true;
            }
            catch (Exception ex)
            {
                ASAudit.Write(this, ex);
                return false;
            }
        }
    }
}
