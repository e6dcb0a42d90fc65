/*
 * Turns a training-event evaluation notification into queued e-mails once it is due. Kontrola
 * hands unsaved notifications (Id 0) to the base class. Otherwise, when the notification is
 * active, IsInInterval accepts it and it has a body, Kontrola queues one e-mail per recipient
 * through Zpravy.Insert, then deactivates and saves itself.
 */
using System;
using AlriDor.Data;
using AlriDor.Zpravy;

namespace AlriDor.Zpravy
{
    public class Notif_vyhodnoceniSkoliciAkce : Notif
    {
        public Notif_vyhodnoceniSkoliciAkce()
            : base()
        {

        }

        public override short Typ { get { return 3; } }                             //typ Vyhodnocení školící akce
        public override String NazevTypu { get { return "Vyhodnocení školící akce"; } }//název typu Vyhodnocení školící akce
        public override bool Nabizet { get { return true; } }   //lze nastavit

        //kontrola
        public override void Kontrola(ref int ir)
        {
            //pokud neexistuje odesila se jen zpráva
            if (Id == 0)
            {
                base.Kontrola(ref ir);
                return;
            }

            try
            {
                if (Aktivni == 1)
                {
                    if (IsInInterval(this) == true)
                    {
                        // An empty body ends the check without deactivating, so the notification
                        // stays active.
                        if (String.IsNullOrEmpty(Telo))
                        {
                            return;
                        }
                        try
                        {
                            foreach (Adresat substr in Adresati)
                            {
                                string err = null;

                                // Each recipient gets a separate e-mail with the stored subject
                                // and body, using the time bounds "000000" and "235959"; the error
                                // text returned in err is not inspected.
                                Zpravy.Insert(Id, Zprava.TypZpravy.e_mail, substr.Adres, 0, Predmet, Telo, Datum_od, Datum_do, "000000", "235959", this.Priorita, this.Grupa, 5, "UTF8", null, null, null, null, null, ref err);

                                // Deactivation and Save run inside the loop, so they follow the
                                // first queued recipient and repeat for each further one; with no
                                // recipients nothing is saved and the notification stays active.
                                this.Aktivni = 0;

                                err = null;
                                this.Save(ref err);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged here and rethrown to the outer catch, which logs
                            // it a second time before rethrowing to the caller.
                            OLENotifikace.PutToLog("Chyba " + ex.Message, "Kontrola-vyhodnoceniSkoliciAkce", "Application", true, false);
                            OLENotifikace.PutToLog(ex, true);
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog("Chyba " + ex.Message, "Kontrola-vyhodnoceniSkoliciAkce", "Application", true, false);
                OLENotifikace.PutToLog(ex, true);
                throw ex;
            }
        }
    }
}
