/*
 * Report notification for portal applicants (type 6). It queues one message for each entry in the
 * in-memory Adresati collection rather than for each database address row. It runs only for a
 * saved notification with Aktivni 1 inside its interval. If no Insert call yields a message id,
 * the notification is deactivated and saved. Errors are logged and rethrown.
 */
using System;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    public class Notif_sestavaSUchazeciZPortalu : Notif
    {
        #region vlastnosti
        public override short Typ { get { return 6; } }

        public override string NazevTypu
        {
            get
            {
                return "Sestava s uchazeči z portálu";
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
        #endregion


        #region Kontrola
        /// <summary>
        /// Kontrola
        /// </summary>
        /// <param name="ir"></param>
        public override void Kontrola(ref int ir)
        {
            // Only Id 0 falls back to the base check.
            if (Id == 0)
            {
                base.Kontrola(ref ir);
                return;
            }
            try
            {
                // Checking Aktivni keeps a notification that was switched off from queueing again.
                if (Aktivni == 1 && IsInInterval(this))
                {
                    string idZprav = "";
                    foreach (Adresat adresat in Adresati)
                    {
                        // Addresses are trimmed. A null adresat or Adres gives a null address,
                        // which is passed to Insert without a check.
                        string adr = adresat?.Adres?.Trim();
                        string zprId = null;


                        Zpravy.Insert(Id, Zprava.TypZpravy.Novy, adr, 0, Predmet, Telo, Datum_od, Datum_do,
                            "000000", "235959", Priorita, Grupa, 10, "UTF8", null, null, null, null, null, ref zprId);

                        // The code below uses idZprav only to test for emptiness. It stays "" when
                        // every Insert returned a null id.
                        if (zprId != null)
                        {
                            idZprav = idZprav + idZprav + zprId + ";";
                        }
                    }
                    // When there are no recipients or no messages were created, the notification
                    // is switched off and saved with a null id.
                    if (string.IsNullOrEmpty(idZprav))
                    {
                        this.Aktivni = 0;
                        idZprav = null;
                        this.Save(ref idZprav);
                    }

                }


            }
            catch (Exception ex)
            {
                // The error is logged under this class name and then rethrown.
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", ex.Message), "AlriDor.Zpravy.Notif_sestavaSUchazeciZPortalu", "Application", true, true);
                OLENotifikace.PutToLog(ex, true);

                throw ex;
            }
        }
        #endregion
    }
}
