/*
 * Web-applicant notification (type 11) that can be offered when a new notification is created. For
 * a saved notification inside its interval, it queues one message for each non-empty address
 * stored for it in zpr_notif_adr. Each Zpravy.Insert call gets the notification's subject, body,
 * dates, priority and group, with whole-day times "000000" to "235959". When Insert returns no
 * message id, the notification is saved again with its Aktivni flag left as it was. Failures are
 * logged and rethrown.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace pro nové uchazeče
    /// </summary>
    public class Notif_noviUchazeciPresWeb : Notif
    {
        #region vlastnosti
        public override short Typ { get { return 11; } }

        public override string NazevTypu
        {
            get
            {
                return "Noví uchazeči přes web - detail";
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
        /// Kontrola takes recipients from the database, not from this property.
        /// </summary>
        [Obsolete]
        public string EMail { get; set; }

        #endregion


        #region Kontrola
        /// <summary>
        /// Kontrola
        /// </summary>
        /// <param name="ir"></param>
        public override void Kontrola(ref int ir)
        {
            // Only Id 0 falls back to the base check. Any other Id, including a negative one, goes
            // on to read addresses.
            if (Id == 0)
            {
                base.Kontrola(ref ir);
                return;
            }
            try
            {
                if (IsInInterval(this))
                {
                    var cmd = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id);
                    // The reader is disposed in finally, so it is released even if Insert or Save
                    // throws inside the loop.
                    try
                    {
                        string adr;

                        while (cmd.Read())
                        {
                            // A NULL adresa comes back as "", and the check below skips it.
                            adr = AlriDor.Data.GetNullOrData.GetString(cmd, "adresa", "");

                            string zprId = null;

                            if (!string.IsNullOrEmpty(adr))
                            {
                                Zpravy.Insert(Id, Zprava.TypZpravy.Novy, adr, 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do,
                                    "000000", "235959", this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref zprId);
                                // Save gets a null id. Aktivni is not changed here, so the
                                // notification stays active for later runs.
                                if (string.IsNullOrEmpty(zprId))
                                {
                                    zprId = null;
                                    this.Save(ref zprId);
                                }


                            }
                        }
                    }
                    finally
                    {
                        cmd?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The class name and message are logged, then the full exception, then it is
                // rethrown.
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", ex.Message), "AlriDor.Zpravy.Notif_noviUchazeciPresWeb", "Application", true, true);
                OLENotifikace.PutToLog(ex, true);

                throw ex;
            }
        }
        #endregion
    }
}
