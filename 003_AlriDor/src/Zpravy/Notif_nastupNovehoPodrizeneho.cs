/*
 * Notification type 66, kept out of the offered list, that e-mails its message once to every
 * address stored in zpr_notif_adr for this notification. After the base check it stops if any row
 * in zpravy already references this Id, which makes the sending a one-time action. Each non-empty
 * address gets its own Email message with a time window built from Cas_od and Cas_do. The
 * notification is saved after each successful insert. Exceptions are logged and rethrown.
 */
using System;
using AlriDor.Data;
using System.Data;
using ExpressionEvaluator;

namespace AlriDor.Zpravy
{
    public class Notif_nastupNovehoPodrizeneho : Notif
    {
        #region konstanty definující notifikaci
        public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
        {
            get
            {
                return 66;
            }
        }

        public override string NazevTypu
        {
            get
            {
                return "Nástup nového podřízeného zaměstnance";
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
                   // Existing messages for this Id mean a previous check already sent them;
                   // without this guard every check would queue the e-mails again.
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

                     // A null address reads as an empty string and the row is skipped without an
                     // error.
                     if (!String.IsNullOrEmpty(email))
                     {
                        // Cas_od becomes an HHmmss string, for example 07:05:30 gives "070530".
                        // When Cas_od is null the window starts at 000000.
                        string fromT = "000000";
                        if (this.Cas_od != null)
                        {
                           fromT = ((DateTime)this.Cas_od).Hour.ToString("D2");
                           fromT = fromT + ((DateTime)this.Cas_od).Minute.ToString("D2");
                           fromT = fromT + ((DateTime)this.Cas_od).Second.ToString("D2");
                        }

                        // Cas_do is formatted the same way and defaults to 235959, so with neither
                        // time set the message covers the whole day.
                        string toT = "235959";
                        if (this.Cas_do != null)
                        {
                           toT = ((DateTime)this.Cas_do).Hour.ToString("D2");
                           toT = toT + ((DateTime)this.Cas_do).Minute.ToString("D2");
                           toT = toT + ((DateTime)this.Cas_do).Second.ToString("D2");
                        }

                        Zpravy.Insert(this.Id, Zprava.TypZpravy.Email, email, 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do, 
                           fromT, toT, this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref error);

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
               OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", e.Message), "AlriDor.Zpravy.Notif_nastupNovehoPodrizeneho", "Application", true, true);
               OLENotifikace.PutToLog(e, true);
               throw e;
            }
        }
    }
}
