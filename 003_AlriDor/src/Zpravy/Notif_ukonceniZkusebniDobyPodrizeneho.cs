/*
 * Notification type 65 sends its message once to every address zpr_notif_adr lists for it. It
 * skips everything when zpravy already holds a message with this notification Id. Before each
 * insert, the daily window is built from Cas_od and Cas_do as hhmmss strings, defaulting to 000000
 * and 235959. After the base check, each successful insert is followed by a Save, and Aktivni is
 * left untouched. Errors are logged with this class name and rethrown to the caller.
 */
using System;
using System.Web;
using System.Data;
using AlriDor.Data;
using System.Text;
using System.Linq;

namespace AlriDor.Zpravy
{
    public class Notif_ukonceniZkusebniDobyPodrizeneho : Notif
    {
        #region konstruktor
        public override short Typ { get { return 65; } }
        public override string NazevTypu { get { return "Ukončení zkušební doby podřízeného"; } }
        public override bool Nabizet { get { return false; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola
 
            // The base check runs first and does not stop the method, so the count test and
            // sending always follow it.
            base.Kontrola(ref ir);
            try
            {
                // Kontrola, zda se v minulosti tato notifikace neodeslala
                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select count(id) from zpravy where notif_id = " + Id.ToString(),0) > 0)
                    return;

                // The query returns one row per recipient. With no rows nothing is inserted. The
                // using block disposes the reader on both normal and exceptional exit.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(@"SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id.ToString()))
                {
                    while (dr.Read())
                    {
                        // A NULL address becomes "" and is excluded by the next check.
                        string adresa = GetNullOrData.GetString(dr, "adresa", "");
                        string result = null;

                        if (!string.IsNullOrEmpty(adresa))
                        {
                            // Without Cas_od the start stays "000000". Otherwise it is rebuilt
                            // from hour, minute and second, for example 6:45:00 gives "064500".
                            string casOd = "000000";
                            if (this.Cas_od.HasValue)
                            {
                                casOd = this.Cas_od.Value.Hour.ToString("D2");
                                casOd += this.Cas_od.Value.Minute.ToString("D2");
                                casOd += this.Cas_od.Value.Second.ToString("D2");
                            }
                            // Without Cas_do the end stays "235959". Otherwise it is rebuilt the
                            // same way, for example 18:05:30 gives "180530".
                            string casDo = "235959";
                            if (this.Cas_do.HasValue)
                            {
                                casDo = this.Cas_do.Value.Hour.ToString("D2");
                                casDo += this.Cas_do.Value.Minute.ToString("D2");
                                casDo += this.Cas_do.Value.Second.ToString("D2");
                            }

                            // One Notif message per address, with this record's subject, body,
                            // dates, priority, group and computed window.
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
                                null,
                                ref result);
                            // The record is saved only when Insert leaves the result null or
                            // empty. A returned message skips the save for that address, and the
                            // loop continues.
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
                // The error is logged twice, as text and as the exception object, then rethrown.
                // Messages inserted before the failure remain.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_ukonceniZkusebniDobyPodrizeneho", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
            }
            #endregion 
        } //Kontrola

    }
}
