using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Data;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Notifikace pro ukončení pracovních poměrů
    /// </summary>
    public class Notif_ukonceniPracovnichPomeru : Notif
    {
        #region vlastnosti
        /// <summary>
        /// Type code 4; offered to users. Kontrola sends only to the stored address rows.
        /// </summary>
        public override short Typ { get { return 4; } }

        public override string NazevTypu
        {
            get
            {
                return "Ukončení pracovních poměrů";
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
        /// Osobní číslo zaměstnance
        /// </summary>
        public decimal OsCislo { get; set; }


        /// <summary>
        /// Číslo pracovního poměru
        /// </summary>
        public short CisloPomeru { get; set; }

        /// <summary>
        /// Jméno zaměstnance
        /// </summary>
        public string Krestni { get; set; }


        /// <summary>
        /// Příjmení zaměstnance
        /// </summary>
        public string Prijmeni { get; set; }


        /// <summary>
        /// Datum plánovaného propuštění zaměstnance
        /// </summary>
        public DateTime DatumPlanovanehoPropusteni { get; set; }

        /// <summary>
        /// Seznam osobních čísel nadřízených pro zasílání mailu (zaměstnanci)
        /// </summary>
        public List<decimal> OsCislaNadrizenych { get; set; }

        /// <summary>
        /// Seznam osobních čísel pro mzdové účetní, 
        /// se kterými může člověk pracovat
        /// </summary>
        public List<decimal> OsCisloMzdovych { get; set; }

        /// <summary>
        /// Seznam mailů
        /// </summary>
        public List<string> EMailyNadrizenych { get; set; }

        /// <summary>
        /// Seznam mailů mzdových účetních
        /// </summary>
        public List<string> EMailyMzdovych { get; set; }

        /// <summary>
        /// Whether the employee is in the probation period.
        /// </summary>
        public bool JeVeZkusebniDobe { get; set; }
        #endregion


        #region Kontrola
        /// <summary>
        /// Kontrola
        /// </summary>
        /// <param name="ir"></param>
        public override void Kontrola(ref int ir)
        {
            // A notification with Id 0 gets only the base check.
            if( Id == 0)
            {
                base.Kontrola(ref ir);
                return;
            }
            try
            {
                // Messages are queued only inside the notification's time interval.
                if( IsInInterval( this))
                {
                    // Recipients come from zpr_notif_adr; the address lists on this class are not
                    // used by Kontrola.
                    var cmd = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id);
                    try
                    {
                        string adr;

                        while (cmd.Read())
                        {
                            adr = AlriDor.Data.GetNullOrData.GetString(cmd, "adresa", "");

                            string zprId = null;

                            if (!string.IsNullOrEmpty(adr))
                            {
                                // Always a whole-day window, whatever Cas_od and Cas_do hold.
                                Zpravy.Insert(Id, Zprava.TypZpravy.Novy, adr, 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do,
                                    "000000", "235959", this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref zprId);
                                // When Insert returns no Id, the notification is deactivated and
                                // saved, and later addresses are still processed.
                                if (string.IsNullOrEmpty(zprId))
                                {
                                    this.Aktivni = 0;
                                    zprId = null;
                                    this.Save(ref zprId);
                                }


                            }
                        }
                    }
                    finally
                    {
                        // The reader is disposed in the finally block, including on errors.
                        cmd?.Dispose();
                    }
                }
            }
            catch( Exception ex)
            {
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", ex.Message), "AlriDor.Zpravy.Notif_ukonceniPracovnichPomeru", "Application", true, true);
                OLENotifikace.PutToLog(ex, true);

                // Rethrowing with "throw ex" resets the stack trace; the full exception is logged
                // just above.
                throw ex;
            }
        }
        #endregion
    }
}
