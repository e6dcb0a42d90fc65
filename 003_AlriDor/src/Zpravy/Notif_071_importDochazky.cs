/*
 * Notification type 71 queues a single message when its interval applies and then marks itself
 * inactive, using the same flow as the other one-shot types. Kontrola leaves Id values below 1 to
 * the base class. Otherwise it inserts one message for recipient "-1" with a whole-day window.
 * When Insert returns an empty result, it sets Aktivni to 0 and saves the record. Errors are
 * logged and rethrown. UpdateAktivita writes the flag to zpr_notif directly and reports errors as
 * false.
 */
using System;
using System.Web;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_071_importDochazky : Notif
    {
        #region konstruktor
        public override short Typ { get { return 71; } }
        public override string NazevTypu { get { return "Import docházky"; } }
        public override bool Nabizet { get { return true; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola
            // A non-positive Id runs only the base check and skips the insert entirely.
            if (this.Id < 1) { base.Kontrola(ref ir); return; }
            try
            {
                #region zakladni nastaveni

                // The interval decides everything here, because the Aktivni flag is not consulted
                // before inserting.
                if (Notif.IsInInterval(this))
                {
                    #endregion
                    string result = null;
                    // The fixed times "000000" and "235959" cover the full day between Datum_od
                    // and Datum_do. Priority and group come from this record.
                    Zpravy.Insert((Decimal)this.Id,
                                    Zprava.TypZpravy.Zprava,
                                    "-1",
                                    0,
                                    this.Predmet,
                                    this.Telo,
                                    this.Datum_od,
                                    this.Datum_do,
                                    "000000",
                                    "235959",
                                    this.Priorita,
                                    this.Grupa,
                                    10,
                                    "UTF8",
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    ref result);
                    // The record is deactivated only after a successful insert, where success
                    // means the result stays null or empty.
                    if (String.IsNullOrEmpty(result))
                    {
                        #region nastaveni neaktivni notifikace
                        this.Aktivni = 0;
                        // The result is cleared so that Save starts with an empty ref output.
                        result = null;
                        this.Save(ref result);
                        #endregion
                    }
                    #region catch
                }
            }
            catch (Exception exc)
            {
                // The error is logged as text with the class name and as the exception itself,
                // then rethrown, so a failed check stops the caller.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "Kontrola", exc.Message), "AlriDor.Zpravy.Notif_071_importDochazky", "Application", true, true);
                OLENotifikace.PutToLog(exc, true);
                throw exc;
            }
            #endregion
            #endregion
        } //Kontrola

        /// <summary>
        /// Update aktivity
        /// </summary>
        public Boolean UpdateAktivita(bool isAktivni)
        {
            try
            {
                string aktivita = "";
                if (isAktivni)
                {
                    aktivita = "1";
                }
                else
                {
                    aktivita = "0";

                }
                // Stores "1" or "0" in zpr_notif.aktivni for the row with this Id, without
                // touching the object's own Aktivni value.
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + aktivita + " WHERE id=" + this.Id, false);
                OLENotifikace.PutToLog("Metoda UpdateAktivita proběhla v pořádku", "OLE", "Application", false);
                return true;

            }
            catch (Exception e)
            {
                // The exception is swallowed after logging and the method returns false.
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + e.Message, "OLE", "Application", true, true);
                return false;
            }
        }//UpdateAktivita
        public string NazevPrilohy { get; set; }
    }
}
