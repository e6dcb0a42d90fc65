using System;
using AlriDor.Data;
using System.Data.SqlClient;
using ExpressionEvaluator;

namespace AlriDor.Zpravy
{
   /// <summary>
   /// One-shot transfer notification that queues an internal message and then deactivates itself.
   /// </summary>
   public class Notif_072_prenos2ProAlvoNor : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 72;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Přenos 2";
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
            // Ids below 1 mean the default template. It gets the base check and no message.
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
            Zpravy.Insert(this.Id, Zprava.TypZpravy.Interni, "-1", 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do, "000000", "235959", this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref error);

            if (string.IsNullOrEmpty(error)) // vložili jsme zprávu do archu zpráv
            {
               // Nastavím tuto notifikaci do stavu 'neaktivní'
               this.Aktivni = 0;
               error = null;
               // Deactivation happens only after the insert succeeds, so a failed insert is
               // retried.
               this.Save(ref error);
            }
         }
        }
        catch (Exception e)
        {
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Přenos 2", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
        }
      }
   }
}
