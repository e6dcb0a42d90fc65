/*
 * Notification type 63, for workflow not handled in time, hidden from the offered list. It runs
 * the base check first and then e-mails its subject and body to each address in zpr_notif_adr. It
 * sends only while no row in zpravy points to this notification yet, so it delivers a single
 * round. Every successful insert is followed by a Save, and any exception is logged and rethrown
 * to the caller.
 */
using System;
using AlriDor.Data;
using System.Data;
using ExpressionEvaluator;

namespace AlriDor.Zpravy
{
   public class Notif_nevyrizeneWorkflowVTerminu : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 63;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Info o nevyřízení workflow v termínu";
         }
      }

      public override bool Nabizet
      {
         get
         {
            return false;// v přehledu notifikací se nemají objevovat 
         }
      }
      #endregion

      public override void Kontrola(ref int ir)
      {
         base.Kontrola(ref ir);

         try
         {
            // A count above zero means messages were already queued for this Id, so nothing is
            // sent twice.
            if (SqlPrikaz.ExecuteScalarInt32("select count(id) from zpravy where notif_id = " + this.Id.ToString(), 0) > 0)
            {
               return;
            }

            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT adresa FROM zpr_notif_adr WHERE not_id = " + this.Id.ToString(), null))
            {
               while (dr.Read())
               {
                  string email = GetNullOrData.GetString(dr, "adresa", "");
                  string error = null;

                  if (!String.IsNullOrEmpty(email))
                  {
                     // The time of day is written as six digits HHmmss, for example 18:00:00
                     // becomes "180000". Without Cas_od the start stays 000000.
                     string fromT = "000000";
                     if (this.Cas_od != null)
                     {
                        fromT = ((DateTime)this.Cas_od).Hour.ToString("D2");
                        fromT = fromT + ((DateTime)this.Cas_od).Minute.ToString("D2");
                        fromT = fromT + ((DateTime)this.Cas_od).Second.ToString("D2");
                     }

                     // Without Cas_do the end of the window stays 235959.
                     string toT = "235959";
                     if (this.Cas_do != null)
                     {
                        toT = ((DateTime)this.Cas_do).Hour.ToString("D2");
                        toT = toT + ((DateTime)this.Cas_do).Minute.ToString("D2");
                        toT = toT + ((DateTime)this.Cas_do).Second.ToString("D2");
                     }

                     Zpravy.Insert(this.Id, Zprava.TypZpravy.Email, email, 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do,
                        fromT, toT, this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref error);

                     // Save runs once per successful insert, so with three addresses the
                     // notification can be saved three times in one check.
                     if (String.IsNullOrEmpty(error)) // vložili jsme zprávu do archu zpráv
                     {
                        error = null;
                        this.Save(ref error);
                     }
                  }
               }
            }
         }
         catch (Exception e)
         {
            OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_ukonceniZkusebniDoby", "Application", true, true);
            OLENotifikace.PutToLog(e, true);
            throw e;
         }
      }
   }
}
