using System;
using AlriDor.Data;
using System.Data;

namespace AlriDor.Zpravy
{
   /// <summary>
   /// Recurring report: every check inside the interval queues an e-mail to each address in
   /// zpr_notif_adr.
   /// </summary>
   public class Notif_noviUchazeciPresWeSestava : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 12;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Noví uchazeči přes web - sestava";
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

      //místo toho jsou použity adresy v zpr_notif_adr, ve kterých je možné vybrat více adres
      [Obsolete]
      public string EMail { get; set; }

      public override void Kontrola(ref int ir)
      {
            // Only id 0 is treated as the default template here. The sibling types use Id < 1.
            if (this.Id == 0) // Toto se týká "defaultní" notifikace v počáteční inicializaci - mazat ji není vhodné!!!
        {
            base.Kontrola(ref ir);
            return;
        }

        try
        {
         if (Notif.IsInInterval(this))
         {
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT adresa FROM zpr_notif_adr WHERE not_id = " + this.Id.ToString(), null))
            {
               while (dr.Read())
               {
                  string email = GetNullOrData.GetString(dr, "adresa", "");
                  string error = null;

                  if (!String.IsNullOrEmpty(email))
                  {
                     Zpravy.Insert(this.Id, Zprava.TypZpravy.Email, email, 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do, "000000", "235959", this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref error);
                     if (String.IsNullOrEmpty(error)) // vložili jsme zprávu do archu zpráv
                     {
                        error = null;
                        // The notification stays active after a send, so it fires again in the
                        // next interval.
                        this.Save(ref error);
                     }
                  }
               }
            }
         }
        }
        catch (Exception e)
        {
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_noviUchazeciPresWebSestava", "Application", true, true);
                OLENotifikace.PutToLog(e, true);
                throw e;
        }
      }
   }
}
