/*
 * Turns each pending test-e-mail notification that has a body into one queued e-mail message for
 * its single addressee. It then deactivates the notification so it is not turned into a message
 * again.
 */
using ASClasses;
using AlriDor.Zpravy;

namespace ASServer
{
    class N010_TestEmailu:Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo { get => Objects.ENotifikaceInfoKod.N010TestEmailu; }
        public override string NazevTypu => "Test e-mailu";
        
        public N010_TestEmailu():base()
        {
            //tohle je notifikace SYSTEMOVA
            IsSystemNotif = true;
            Priorita = 10;

            StartInDebugMode = false;

            CilMazani = 33;
        }
        override public void Prepare()
        {
            foreach (var notif in GetListNotif(true))
            {
                if (string.IsNullOrEmpty(notif.Telo))
                    continue;

                string s=string.Empty;
                // Exactly one addressee is required. Zero or several addressees abort the whole
                // Prepare run with an ASException, not just this notification.
                if (notif.Adresati.Count != 1)
                {
                    throw new ASException(this, "Nebyl zjištěn adresát.");
                }
                string em = notif.Adresati[0].Adres;
                // The message is inserted only when GetZpravyId returns an empty list for this
                // notification at TaskStartDate.
                if (ASZpravy.GetZpravyId(this, TaskStartDate, true).Count == 0)
                {
                    int id = ASZpravy.Insert(notif.Id, Zprava.TypZpravy.email, em, notif.Predmet, notif.Telo, notif.Datum_od, notif.Datum_do, notif.Cas_od, notif.Cas_do, notif.Priorita, notif.Grupa, "UTF8", null, ref s);
                    if (string.IsNullOrEmpty(s))
                        ASAudit.Write(this, $"Pro notifikaci zpr_notif.id = {notif.Id} byla vytvořena zpráva zpravy.id ={id}.");
                    else
                        throw new ASException(this, s);

                    // Setting Aktivni to 0 and saving marks the notification as handled. A save
                    // error aborts the run.
                    notif.Aktivni = 0;
                    notif.Save(ref s);
                    if (!string.IsNullOrEmpty(s))
                        throw new ASException(this, s);
                }
            }
        }
    }
}
