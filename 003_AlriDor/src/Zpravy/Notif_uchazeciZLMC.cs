/*
 * Applicant-transfer notification (type 5) that queues one message per check, using "-1" as the
 * address. It passes the Informace text in one of Insert's trailing arguments, which are otherwise
 * left null. It runs for an Id of 1 or more inside the interval. When Insert returns no message
 * id, it deactivates and saves the notification. Exceptions are logged and rethrown.
 */
using System;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_uchazeciZLMC : Notif
    {
        #region vlastnosti
        public override short Typ { get { return 5; } }

        public override string NazevTypu
        {
            get
            {
                return "Přenos uchazečů z LMC";
            }
        }

        /// <summary>
        /// Zda lze tuto notif nabízet při založení nové 
        /// </summary>
        public override bool Nabizet
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This free text is sent unchanged with the queued message.
        /// </summary>
        public string Informace { get; set; }

        #endregion


        #region Kontrola
        /// <summary>
        /// Kontrola
        /// </summary>
        /// <param name="ir"></param>
        public override void Kontrola(ref int ir)
        {
            // Zero and negative Ids use only the base check.
            if (Id < 1)
            {
                base.Kontrola(ref ir);
                return;
            }
            try
            {
                if (IsInInterval(this))
                {
                    string zprId = null;
                    // The subject, body, dates, priority and group come from this notification,
                    // and the times cover the whole day.
                    Zpravy.Insert(Id, default(Zprava.TypZpravy), "-1", 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do,
                        "000000", "235959", this.Priorita, this.Grupa, 10, "UTF8", null, null, this.Informace, null, null, ref zprId);

                    // No returned id: Aktivni is set to 0 and the notification is saved, so it
                    // stops queueing.
                    if (string.IsNullOrEmpty(zprId))
                    {
                        this.Aktivni = 0;
                        zprId = null;
                        this.Save(ref zprId);
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged under this class name, then the full exception, then it is
                // rethrown.
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", ex.Message), "AlriDor.Zpravy.Notif_uchazeciZLMC", "Application", true, true);
                OLENotifikace.PutToLog(ex, true);

                throw ex;
            }
        }
        #endregion
    }
}
