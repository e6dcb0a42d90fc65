/*
 * Notification type 70. When a saved record is checked inside its interval, it queues one internal
 * message into the message archive and then sets itself inactive, so a single check delivers it.
 * UpdateAktivita changes the active flag directly in zpr_notif and reports failure as false
 * instead of throwing.
 */
using System;
using AlriDor.Data;
using System.Data.SqlClient;
using ExpressionEvaluator;

namespace AlriDor.Zpravy
{
   public class Notif_070_aktualizaceKurzu : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 70;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Aktualizace kurzů";
         }
      }

      public override bool Nabizet
      {
         get
         {
            return true;
         }
      }
      #endregion

      public string NazevPrilohy { get; set; }

      public override void Kontrola(ref int ir)
      {
            // An Id of 0 or below is the default record from the initial setup. Only the base
            // check runs for it, so it is never inserted or deactivated here.
            if (this.Id < 1) // Toto se týká "defaultní" notifikace v počáteční inicializaci - mazat ji není vhodné!!!
        {
            base.Kontrola(ref ir);
            return;
        }

        try
        {
         if (Notif.IsInInterval(this))
         {
            string error = null;
            // The time window is fixed to the whole day, 000000 to 235959, whatever Cas_od and
            // Cas_do hold.
            Zpravy.Insert(this.Id, Zprava.TypZpravy.Interni, "-1", 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do, "000000", "235959", this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref error);

            // Deactivation follows only a successful insert. After a failed insert Aktivni stays
            // as it was, so a later check can try again.
            if (String.IsNullOrEmpty(error)) // vložili jsme zprávu do archu zpráv
            {
               // Nastavím tuto notifikaci do stavu 'neaktivní'
               this.Aktivni = 0;
               error = null;
               this.Save(ref error);
            }
         }
        }
        catch (Exception e)
        {
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_070_aktualizaceKurzu", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
        }
      }

      /// <summary>
      /// Writes 1 or 0 to zpr_notif for this Id without touching the in-memory Aktivni. Any
      /// exception is logged and turned into a false result.
      /// </summary>
      public bool UpdateAktivita(bool isAktivni)
      {
         try
         {
            String aktivni = "";

            if (isAktivni)
            {
               aktivni = "1";
            }
            else
            {
               aktivni = "0";
            }

            SqlPrikaz.ExecuteNonQuery("UPDATE zpr_notif SET aktivni=" + aktivni + " WHERE id=" + this.Id.ToString(), false, null);

            OLENotifikace.PutToLog("Metoda UpdateAktivita proběhla v pořádku", "OLE", "Application", false, false);
            return true;
         }
         catch (Exception ex)
         {
            OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + ex.Message, "OLE", "Application", true, true);
            return false;
         }         
      }
   }
}
