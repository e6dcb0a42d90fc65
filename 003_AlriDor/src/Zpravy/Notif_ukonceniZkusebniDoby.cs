/*
 * Probation-end notification (type 19) that creates messages only once per notification. After the
 * base check, it counts the rows in zpravy already linked to this Id and stops if there are any.
 * Otherwise it reads the address rows from zpr_notif_adr and inserts one message for each
 * non-empty address. Times come from Cas_od and Cas_do, or cover the whole day when they are
 * unset. Unlike several sibling types, it checks neither the interval nor Aktivni here. Errors are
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
    /// Notifikace pro úkon končící zkušební doby
    /// </summary>
    public class Notif_ukonceniZkusebniDoby : Notif
    {
        #region vlastnosti
        public override short Typ { get { return 19; } }

        public override string NazevTypu
        {
            get
            {
                return "Ukončení zkušební doby";
            }
        }

        /// <summary>
        /// Zda lze tuto notif nabízet při založení nové 
        /// </summary>
        public override bool Nabizet
        {
            get
            {
                return false;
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
            // The base check runs first for every Id, including 0.
            base.Kontrola(ref ir);
            try
            {
                // A single existing message for this notif_id is enough to skip the rest, which
                // keeps repeated checks from inserting again.
                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("select count(id) from zpravy where notif_id = " + this.Id) > 0)
                    return;

                string adr;

                string cas_od;
                string cas_do;

                decimal _osc;

                // The using block disposes the reader when the loop finishes or throws.
                using (var cmd = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT adresa FROM zpr_notif_adr WHERE not_id = " + Id))
                {
                    while (cmd.Read())
                    {
                        adr = AlriDor.Data.GetNullOrData.GetString(cmd, "adresa", "");

                        string zprId = null;

                        // A NULL or empty adresa is skipped.
                        if (!string.IsNullOrEmpty(adr))
                        {
                            cas_od = "000000";
                            // Example: Cas_od at 14:30:00 builds "14" + "30" + "00" = "143000".
                            if (Cas_od.HasValue)
                            {
                                cas_od = Cas_od.Value.Hour.ToString("D2");
                                cas_od += Cas_od.Value.Minute.ToString("D2");
                                cas_od += Cas_od.Value.Second.ToString("D2");
                            }
                            cas_do = "235959";
                            // When Cas_do is unset, the end time stays at "235959".
                            if (Cas_do.HasValue)
                            {
                                cas_do = Cas_do.Value.Hour.ToString("D2");
                                cas_do += Cas_do.Value.Minute.ToString("D2");
                                cas_do += Cas_do.Value.Second.ToString("D2");
                            }

                            // Zero is passed in Insert's fourth argument for every address.
                            _osc = 0;

                            Zpravy.Insert(Id, Zprava.TypZpravy.Novy, adr, _osc, Predmet, Telo, Datum_od, Datum_do,
                                cas_od, cas_do, Priorita, Grupa, 10, "UTF8", null, null, null, null, null, ref zprId);


                            // With no id returned, Save runs with a null id, and Aktivni is not
                            // changed.
                            if (string.IsNullOrEmpty(zprId))
                            {
                                zprId = null;
                                this.Save(ref zprId);
                            }
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                // The method name and message are logged, then the full exception, before it is
                // rethrown.
                OLENotifikace.PutToLog(String.Format("Chyba v metodě {0}:{1}", "Kontrola", ex.Message),"AlriDor.Zpravy.Notif_ukonceniZkusebniDoby", "Application", true, true);
                OLENotifikace.PutToLog(ex, true);
                throw ex;
            }
        }
        #endregion
    }
}
