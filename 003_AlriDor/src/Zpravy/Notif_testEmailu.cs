/*
 * Email-test notification (type 10). It queues one message for each address row stored for it and
 * can attach a stored blob to each message. Kontrola runs only for a saved, active notification
 * inside its interval with a non-empty body. It builds HHmmss times from Cas_od and Cas_do,
 * inserts the message, and replaces the message's grupa with an os_cislo looked up in info_blob.
 * It then adds the attachment and deactivates and saves the notification. UpdateAktivita writes
 * the active flag directly to zpr_notif. Kontrola logs failures at each try level and rethrows.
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
    /// Notifikace pro test posílání mailů
    /// </summary>
    public class Notif_testEmailu : Notif
    {
        #region vlastnosti
        public override short Typ { get { return 10; } }

        public override string NazevTypu
        {
            get
            {
                return "Test emailu";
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
        /// Kontrola reads recipients from zpr_notif_adr and does not use this property.
        /// </summary>
        public string EMail { get; set; }

        /// <summary>
        /// The info_blob row id is used both to look up os_cislo and as the attachment. The
        /// attachment is added only when the id is above zero and a name is set.
        /// </summary>
        public int IdBlobuPrilohy { get; set; }

        public string NazevPrilohy { get; set; }

        #endregion


        #region Kontrola
        /// <summary>
        /// Kontrola
        /// </summary>
        /// <param name="ir"></param>
        public override void Kontrola(ref int ir)
        {
            // Only Id 0 takes the base check.
            if (Id == 0)
            {
                base.Kontrola(ref ir);
                return;
            }
            try
            {
                if (Aktivni == 1 && IsInInterval(this))
                {
                    // An empty body ends the check without deactivating, so the same notification
                    // is evaluated again next time.
                    if (string.IsNullOrEmpty(Telo))
                    { return; }

                    try
                    {
                        // These defaults cover the whole day when no time of day is set.
                        string cas_od = "000000";
                        string cas_do = "235959";

                        if (Cas_od.HasValue)
                        {
                            // Example: Cas_od at 7:05:09 gives "070509", because D2 pads each part
                            // to two digits.
                            cas_od = string.Format("{0:D2}{1:D2}{2:D2}", Cas_od.Value.Hour, Cas_od.Value.Minute,
                                Cas_od.Value.Second);
                        }
                        if (Cas_do.HasValue)
                        {
                            cas_do = string.Format("{0:D2}{1:D2}{2:D2}", Cas_do.Value.Hour, Cas_do.Value.Minute,
                                Cas_do.Value.Second);
                        }

                        // Each address row for this notification gets its own message.
                        var cmd = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT adresa FROM zpr_notif_adr WHERE not_id=" + Id);

                        while (cmd.Read())
                        {
                            // This two-argument GetString is not followed by an emptiness check,
                            // so every row's value reaches Insert.
                            string adr = AlriDor.Data.GetNullOrData.GetString(cmd, "adresa");
                            string zprId = null;
                            
                            // The message type is the notification's own Typ (10) cast to the
                            // enum. The returned int is used below as the new zpravy row id.
                            int zprava = Zpravy.Insert(Id, (Zprava.TypZpravy)Typ, adr, 0, this.Predmet, this.Telo, this.Datum_od, this.Datum_do,
                                cas_od, cas_do, this.Priorita, this.Grupa, 10, "UTF8", null, null, null, null, null, ref zprId);
                            try
                            {
                                // The "as decimal?" cast gives null when os_cislo is NULL or not a
                                // decimal, and grupa then stays "-1".
                                var osCislo = SqlPrikaz.ExecuteScalar("SELECT os_cislo FROM info_blob WHERE id=" + IdBlobuPrilohy) as decimal?;
                                string grupa = "-1";
                                if (osCislo != null)
                                {
                                    grupa = osCislo.ToString();
                                }
                                // This overwrites the grupa that Insert stored from this.Grupa
                                // with the looked-up value, for the message just created.
                                SqlPrikaz.ExecuteNonQuery("UPDATE zpravy SET grupa=" + grupa + " WHERE id=" + zprava,
                                    false);
                                OLENotifikace.PutToLog("Nastaveno osobní číslo", "OLE", "Application", false, false);

                                if (IdBlobuPrilohy > 0 && !string.IsNullOrEmpty(NazevPrilohy))
                                {
                                    // The attachment is linked to the message id returned by
                                    // Insert.
                                    Zpravy.InsertPriloha(zprava, IdBlobuPrilohy, NazevPrilohy);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure here is logged and rethrown, so the row never reaches
                                // the deactivation below.
                                OLENotifikace.PutToLog(ex.Message, "OLE", "Application", true, true);
                                
                                OLENotifikace.PutToLog(ex, true);
                                
                                throw ex;
                            }
                            // Deactivation and Save run after each row. Aktivni was checked before
                            // the loop, so the remaining rows are still processed in this call.
                            Aktivni = 0;
                            zprId = null;
                            this.Save(ref zprId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The enclosing catches each log again before rethrowing, so one failure
                        // can appear up to three times.
                        OLENotifikace.PutToLog(ex.Message, "OLE", "Application", true, false);
                        
                        OLENotifikace.PutToLog(ex, true);
                        
                        throw ex;
                    }
                }


            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog(ex.Message, "OLE", "Application", true, true);

                OLENotifikace.PutToLog(ex, true);
                
                throw ex;
            }
        }


        /// <summary>
        /// Úprava aktivity
        /// </summary>
        /// <param name="isAktivni"></param>
        /// <returns></returns>
        public bool UpdateAktivita(bool isAktivni)
        {
            // Writes isAktivni as 1 or 0 to the zpr_notif row for this Id and leaves the in-memory
            // Aktivni unchanged. Returns true on success. Returns false after logging any
            // exception, which is not rethrown.
            try
            {
                string _aktivni = "";
                string _sql;

                if (isAktivni)
                {
                    _aktivni = "1";
                }
                else
                {
                    _aktivni = "0" ;
                }

                // Example: isAktivni false with Id 42 gives "UPDATE zpr_notif SET aktivni=0 WHERE
                // id=42".
                _sql = "UPDATE zpr_notif SET aktivni=" + _aktivni + " WHERE id=" + this.Id;
                SqlPrikaz.ExecuteNonQuery(_sql, false);

                OLENotifikace.PutToLog("Metoda UpdateAktivita proběhla v pořádku", "OLE", "Application", false, false);

                return true;

            }
            catch (Exception ex)
            {
                OLENotifikace.PutToLog("Chyba v UpdateAktivita: " + ex.Message, "OLE", "Application", true, true);
                return false;
            }
        }
        #endregion
    }
}
