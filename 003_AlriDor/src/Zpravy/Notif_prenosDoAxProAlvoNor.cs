using System;
using AlriDor.Data;
using System.Data.SqlClient;
using ExpressionEvaluator;

namespace AlriDor.Zpravy
{
   /// <summary>
   /// One-shot transfer notification: it queues an internal message and then goes inactive.
   /// </summary>
   public class Notif_prenosDoAxProAlvoNor : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 64;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Přenos do AX";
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
            // Ids below 1 mean the default template. It only runs the base check.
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
               // Saved inactive only when the insert succeeds, so a failure allows a retry.
               this.Save(ref error);
            }
         }
        }
        catch (Exception e)
        {
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_prenosDoAxProAlvoNor", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
        }
      }
   }
}
