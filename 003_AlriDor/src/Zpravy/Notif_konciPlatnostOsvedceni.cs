/*
 * Notification type 34 queues its message once, to every address listed for it, and never again
 * after any message tied to its Id exists in zpravy. Kontrola runs the base check and then the
 * count test. It then reads zpr_notif_adr and inserts one Notif message per non-empty address,
 * saving after each success. Its time window is fixed at one late-evening hour rather than the
 * whole day. Errors are logged and rethrown. UpdateAktivita writes the active flag to the table.
 */
using System;
using System.Web;
using System.Data;
using AlriDor.Data;
using System.Text;
using System.Linq;

namespace AlriDor.Zpravy
{
    public class Notif_konciPlatnostOsvedceni : Notif
    {
        #region konstruktor
        public override short Typ { get { return 34; } }
        public override string NazevTypu { get { return "Končí platnost vzd. aktivity"; } }
        public override bool Nabizet { get { return false; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola

            // The base check comes first and does not end the method, so the one-time sending
            // logic always follows it.
            base.Kontrola(ref ir);
            try
            {
                // Kontrola, zda se v minulosti tato notifikace neodeslala
                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select count(id) from zpravy where notif_id = " + Id.ToString(),0) > 0)
                    return;

                // The reader yields one row per recipient and is disposed when the loop ends or an
                // exception escapes.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(@"SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id.ToString()))
                {
                    while (dr.Read())
                    {
                        // An address stored as NULL becomes "" and produces no message.
                        string adresa = GetNullOrData.GetString(dr, "adresa", "");
                        string result = null;

                        if (!string.IsNullOrEmpty(adresa))
                        {
                            // The window runs from "230000" to "235959", which is 23:00:00 to
                            // 23:59:59, one hour on each day between Datum_od and Datum_do.
                            Zpravy.Insert((Decimal)this.Id,
                                Zprava.TypZpravy.Notif,
                                adresa,
                                0,
                                this.Predmet,
                                this.Telo,
                                this.Datum_od,
                                this.Datum_do,
                                "230000",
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
                            // A null or empty result counts as success and triggers a Save. Any
                            // other result skips the save, and the loop goes on to the next
                            // address.
                            if (String.IsNullOrEmpty(result))
                            {
                                result = null;
                                // Save is called with a cleared result, and whatever it returns is
                                // not examined.
                                this.Save(ref result);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged as formatted text and as the exception, then rethrown.
                // Earlier inserts in the loop are not undone.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_konciPlatnostOsvedceni", "Application", true, true);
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
                // The update is keyed only by this Id and changes the stored flag, not the
                // in-memory Aktivni property.
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + aktivita + " WHERE id=" + this.Id, false);
                return true;

            }
            catch (Exception e)
            {
                // Errors are logged and turned into a false return.
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + e.Message, "OLE", "Application", true, true);
                return false;
            }
        }//UpdateAktivita
    }
}
