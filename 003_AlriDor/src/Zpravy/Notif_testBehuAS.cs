/*
 * Notification type 68 checks a record that is active, inside its interval and has a non-empty
 * Telo. For such a record it formats the optional Cas_od and Cas_do bounds, then sets Aktivni to 0
 * and saves, without inserting any message. Only an Id of exactly 0 is routed to the base check.
 * Nested handlers each log and rethrow, so one failure produces log entries at both levels.
 * UpdateAktivita writes the flag to zpr_notif and logs success.
 */
using System;
using System.Web;
using AlriDor.Data;
using System.ServiceModel;

namespace AlriDor.Zpravy
{
    public class Notif_testBehuAS : Notif
    {
        #region konstruktor
        public override short Typ { get { return 68; } }
        public override string NazevTypu { get { return "Test běhu AS"; } }
        public override bool Nabizet { get { return true; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola
            // Only Id 0 is sent to the base check. A negative Id continues into the checks below.
            if (this.Id == 0) { base.Kontrola(ref ir); return; }
            try
            {
                #region kontrola vstupnich parametru
                // Both conditions must hold. An inactive record, or one outside the interval,
                // returns with nothing changed.
                if (this.Aktivni == 1 && Notif.IsInInterval(this))
                {

                    // An empty or null body returns early and leaves Aktivni as it was.
                    if (string.IsNullOrEmpty(Telo)) { return; }
                    try
                    {
                        #region parametry provolani metody
                        string casOd = "";//this.Cas_od
                        string casDo = "";//this.Cas_do
                        // Each bound becomes hhmmss with two digits per part, for example 7:05:09
                        // gives "070509". A missing bound stays "".
                        if (this.Cas_od.HasValue) { casOd = string.Format("{0:D2}{1:D2}{2:D2}",this.Cas_od.Value.Hour,this.Cas_od.Value.Minute,this.Cas_od.Value.Second); }
                        if (this.Cas_do.HasValue) { casDo = string.Format("{0:D2}{1:D2}{2:D2}", this.Cas_do.Value.Hour, this.Cas_do.Value.Minute, this.Cas_do.Value.Second); }

                        #endregion

                        // The record is switched off and saved on every pass that gets this far.
                        // The result returned by Save is not examined.
                        this.Aktivni = 0;
                        string result = null;
                        this.Save(ref result);
                       #endregion

                        #region catch
                    }
                    catch (Exception e)
                    {
                        // The error is logged and rethrown into the outer catch, which logs it
                        // again before rethrowing.
                        OLENotifikace.PutToLog(e.Message, "OLE", "Application", true);
                        OLENotifikace.PutToLog(e, true);
                        throw e;
                    }
                }
                #endregion  
            }
            catch (Exception e)
            {
                OLENotifikace.PutToLog(e.Message, "OLE", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
            }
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
                // Writes 1 or 0 into zpr_notif.aktivni for this Id and logs a success line. The
                // Aktivni property itself is left unchanged.
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + aktivita + " WHERE id=" + this.Id, false);
                OLENotifikace.PutToLog("Metoda UpdateAktivita proběhla v pořádku", "OLE", "Application", false);
                return true;

            }
            catch (Exception e)
            {
                // Failures are logged and returned as false, never thrown.
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + e.Message, "OLE", "Application", true, true);
                return false;
            }
        }//UpdateAktivita
        public string NazevPrilohy { get; set; }
    }
}
