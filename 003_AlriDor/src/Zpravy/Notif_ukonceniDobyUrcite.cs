/*
 * Notification type 67 sends one message per address that zpr_notif_adr lists for it, but only if
 * zpravy holds no earlier message with this notification Id. Each message's daily time window
 * comes from the record's optional Cas_od and Cas_do, and missing bounds default to the full day.
 * Kontrola runs the base check first and saves the record after every successful insert, without
 * changing Aktivni. Any exception is logged under this class name and rethrown.
 */
using System;
using System.Web;
using System.Data;
using AlriDor.Data;
using System.Text;
using System.Linq;

namespace AlriDor.Zpravy
{
    public class Notif_ukonceniDobyUrcite : Notif
    {
        #region konstruktor
        public override short Typ { get { return 67; } }
        public override string NazevTypu { get { return "Ukončení doby určité"; } }
        public override bool Nabizet { get { return false; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola

            // The base check always runs, and the method then carries on with the one-time send
            // logic.
            base.Kontrola(ref ir);
            try
            {
                // Kontrola, zda se v minulosti tato notifikace neodeslala
                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select count(id) from zpravy where notif_id = " + Id.ToString(),0) > 0)
                    return;

                // Each row is one recipient, and with no rows nothing happens. The using block
                // disposes the reader even if an insert throws.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(@"SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id.ToString()))
                {
                    while (dr.Read())
                    {
                        // A NULL address reads as "" and is skipped.
                        string adresa = GetNullOrData.GetString(dr, "adresa", "");
                        string result = null;

                        if (!string.IsNullOrEmpty(adresa))
                        {
                            // The start time defaults to "000000". When Cas_od is set it is
                            // rebuilt as hhmmss, for example 8:30:00 gives "083000".
                            string casOd = "000000";
                            if (this.Cas_od.HasValue)
                            {
                                casOd = this.Cas_od.Value.Hour.ToString("D2");
                                casOd += this.Cas_od.Value.Minute.ToString("D2");
                                casOd += this.Cas_od.Value.Second.ToString("D2");
                            }
                            // The end time defaults to "235959" and is replaced the same way from
                            // Cas_do, for example 16:00:00 gives "160000".
                            string casDo = "235959";
                            if (this.Cas_do.HasValue)
                            {
                                casDo = this.Cas_do.Value.Hour.ToString("D2");
                                casDo += this.Cas_do.Value.Minute.ToString("D2");
                                casDo += this.Cas_do.Value.Second.ToString("D2");
                            }

                            // Sent as a Notif message to this address, with the computed casOd and
                            // casDo as the daily window between Datum_od and Datum_do.
                            Zpravy.Insert((Decimal)this.Id,
                                Zprava.TypZpravy.Notif,
                                adresa,
                                0,
                                this.Predmet,
                                this.Telo,
                                this.Datum_od,
                                this.Datum_do,
                                casOd,
                                casDo,
                                this.Priorita,
                                this.Grupa,
                                10,
                                "UTF8",
                                null,
                                null,
                                null,
                                null,
                                ref result);
                            // A null or empty result is success and leads to a Save. Any other
                            // text skips the save for this address only.
                            if (String.IsNullOrEmpty(result))
                            {
                                result = null;
                                this.Save(ref result);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged as formatted text with this class name and as the exception,
                // then rethrown. Inserts already made stay in place.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_ukonceniDobyUrcite", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
            }
            #endregion 
        } //Kontrola

    }
}
