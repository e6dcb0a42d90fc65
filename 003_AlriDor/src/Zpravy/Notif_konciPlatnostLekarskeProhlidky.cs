/*
 * Notification type 36 sends its message at most once. After the base check, it counts rows in
 * zpravy already linked to this notification and stops if there are any. Otherwise it reads every
 * address in zpr_notif_adr for this Id and queues one Notif-type message per non-empty address. It
 * saves the record after each successful insert, and the active flag is left as it is. Errors are
 * logged and rethrown. UpdateAktivita sets the zpr_notif flag directly and reports failure as
 * false.
 */
using System;
using System.Web;
using System.Data;
using AlriDor.Data;
using System.Text;
using System.Linq;

namespace AlriDor.Zpravy
{
    public class Notif_konciPlatnostLekarskeProhlidky : Notif
    {
        #region konstruktor
        public override short Typ { get { return 36; } }
        public override string NazevTypu { get { return "Končí platnost lékařské prohlídky"; } }
        public override bool Nabizet { get { return false; } }

        #endregion
        public override void Kontrola(ref int ir)
        {
            #region Metoda Kontrola

            // The base check always runs first, for any Id, and execution then continues here
            // instead of returning.
            base.Kontrola(ref ir);
            try
            {
                // Kontrola, zda se v minulosti tato notifikace neodeslala
                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select count(id) from zpravy where notif_id = " + Id.ToString(),0) > 0)
                    return;

                // Each row is one recipient. With no rows nothing is inserted or saved. The using
                // block disposes the reader even if Insert throws.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(@"SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id.ToString()))
                {
                    while (dr.Read())
                    {
                        // A NULL address reads as "" and is skipped by the check below.
                        string adresa = GetNullOrData.GetString(dr, "adresa", "");
                        string result = null;

                        if (!string.IsNullOrEmpty(adresa))
                        {
                            // Addressed to this row's adresa as a Notif message, with the fixed
                            // whole-day window 000000 to 235959.
                            Zpravy.Insert((Decimal)this.Id,
                                Zprava.TypZpravy.Notif,
                                adresa,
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
                            // Save runs after each successful insert, so three addresses can mean
                            // three saves. Repeat sending is prevented only by the count check
                            // above, not by changing Aktivni.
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
                // The error is logged as text tagged with this class and as the exception, then
                // rethrown. Messages already inserted for earlier addresses stay in place.
                OLENotifikace.PutToLog(string.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_konciPlatnostLekarskeProhlidky", "Application", true, true);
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
                // Sets zpr_notif.aktivni to 1 or 0 for this Id. Unlike some other types, nothing
                // is logged on success.
                SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + aktivita + " WHERE id=" + this.Id, false);
                return true;

            }
            catch (Exception e)
            {
                // The error is logged and false is returned. The exception does not reach the
                // caller.
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + e.Message, "OLE", "Application", true, true);
                return false;
            }
        }//UpdateAktivita
    }
}
