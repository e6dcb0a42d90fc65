/*
 * Notification type 69 sends one message from its own subject, body, date range, priority and
 * group, then switches itself off. Kontrola leaves records with Id below 1 to the base check.
 * Otherwise, when Notif.IsInInterval accepts the record, it calls Zpravy.Insert, and on a null or
 * empty result it sets Aktivni to 0 and saves. Any exception is logged twice and rethrown.
 * UpdateAktivita changes the active flag through a direct SQL update of zpr_notif.
 */
using System;
using System.Web;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_069_vypisZInsolvencnihoRejstriku : Notif
    {
        #region konstruktor
        public override short Typ { get { return 69; } }
        public override string NazevTypu { get { return "Výpis z insolvenčího rejstříku"; } }
        public override bool Nabizet { get { return true; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola
            // Ids of 0 or below run only the base check and return, so none of the message logic
            // below is reached.
            if (this.Id < 1) { base.Kontrola(ref ir); return; }
            try
            {
                #region zakladni nastaveni

                // Aktivni is not tested here, so only the interval check decides whether a message
                // is queued on this pass.
                if (Notif.IsInInterval(this))
                {
                    #endregion
                    string result = null;
                    // The recipient is the literal "-1" with 0 in the next slot, and the time
                    // window covers the whole day, 000000 to 235959 in hhmmss. The result is
                    // passed by ref and read afterwards.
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
                    // Only a null or empty result counts as success. Any text returned leaves
                    // Aktivni at its current value and nothing is saved.
                    if (String.IsNullOrEmpty(result))
                    {
                        #region nastaveni neaktivni notifikace
                        this.Aktivni = 0;
                        // The result is cleared before it is reused as Save's own ref output, so
                        // text left from Insert cannot be mistaken for Save's answer.
                        result = null;
                        this.Save(ref result);
                        #endregion
                    }
                    #region catch
                }
            }
            catch (Exception exc)
            {
                // The error is logged as formatted text tagged with this class name and then as
                // the exception object, and then rethrown to the caller.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "Kontrola", exc.Message), "AlriDor.Zpravy.Notif_069_vypisZInsolvencnihoRejstriku", "Application", true, true);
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
                // Writes 1 or 0 straight into zpr_notif.aktivni for this Id. The Aktivni property
                // in memory is not changed by this call.
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + aktivita + " WHERE id=" + this.Id, false);
                OLENotifikace.PutToLog("Metoda UpdateAktivita proběhla v pořádku", "OLE", "Application", false);
                return true;

            }
            catch (Exception e)
            {
                // Failures are logged and returned as false instead of being thrown, so callers
                // must check the return value.
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + e.Message, "OLE", "Application", true, true);
                return false;
            }
        }//UpdateAktivita
        
        public string NazevPrilohy { get; set; }
    }
}
