/*
 * Notification type 62. For a saved record inside its interval, it queues one internal message
 * whose time window comes from Cas_od and Cas_do, converted by F_DateTime.TimeToString6. It leaves
 * Aktivni and the record unchanged after the insert. Exceptions are logged and rethrown.
 */
using System;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Data.SqlClient;

namespace AlriDor.Zpravy
{
   public class Notif_prenosSAPSuccessFactors : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 62;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Přenos do SAP SuccessFactors";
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

      public override void Kontrola(ref int ir)
      {
            // An Id below 1 is the default record, and only the base check runs for it.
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
                // Unlike a fixed 000000 to 235959 window, the times here follow the notification's
                // own Cas_od and Cas_do.
                Zpravy.Insert(this.Id, Zprava.TypZpravy.Interni, "-1", 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do, F_DateTime.TimeToString6(this.Cas_od), F_DateTime.TimeToString6(this.Cas_do), this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref error);
            }
        }
        catch (Exception e)
        {
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_prenosSAPSuccessFactors", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
        }
      }
   }
}
