/*
 * Imports job candidates from an external web service over a time window and records the outcome
 * on this notification's queued messages. Prepare runs the whole sequence. MakePrenosUchazecuZeLMC
 * works out the window from task parameters and earlier messages and calls the XML importer. The
 * result text is written to the Windows event log, and InsertZadostOdUchazeceZlmcDoNotif creates a
 * one-off notification. ChangeNotifikacePrenosUchazecuZeLMC then copies the outcome into static
 * fields that _Proccess reads while marking each due message. These fields are shared by all
 * instances, so they must be written right before _Proccess runs.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Prenosy.Candidate.DALVEREX;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Timers;
using System.Web;
using System.Xml.Serialization;

namespace ASServer {

    internal class N005_PrenosUchazecuZLMC : Notification
    {
        #region Fields
        /// <summary>
        /// Import outcome handed from ChangeNotifikacePrenosUchazecuZeLMC to _Proccess through
        /// static state.
        /// </summary>
        static string _temp_error_messageLMC, _temp_info;
        static bool _temp_successLMC;
        static DateTime? _temp_date_toLMC;


        string _url;
        string _login;
        string _password;

        DateTime? _defaultOd;
        DateTime? _repeatOd;
        DateTime? _do;

        /// <summary>
        /// Holds the same code as KodInfo; _Proccess uses this field to find the messages that are
        /// due.
        /// </summary>
        public Objects.ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N005PrenosUchazecuZlmc;

        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N005PrenosUchazecuZlmc;

        public override string NazevTypu => "Přenos uchazečů z LMC";

        #endregion


        #region Constructors
        public N005_PrenosUchazecuZLMC()
        {

        }
        #endregion


        #region Methods
        public override void Prepare()
        {

            ProccessLMCConnector();
        }

        /// <summary>
        /// Marks every message due now with the stored import outcome and passes it on for
        /// verification. Errors are handed to AsServerException, and the method always returns
        /// null.
        /// </summary>
        private bool? _Proccess()
        {
            try
            {
                Objects.Init();
                List<int> candidateNotifPotentiallyToSend = Maker.GetZpravyIds(kodTypu, DateTime.Now, true);

                List<AlriDor.Zpravy.Zprava> Zpravy = AlriDor.Zpravy.Notif.GetZpravy(candidateNotifPotentiallyToSend);

                foreach (AlriDor.Zpravy.Zprava zprava in Zpravy)
                {
                    // An error text of "OK" in any letter case means success, so it is cleared
                    // before being recorded against the message.
                    if (_temp_error_messageLMC.ToUpper() == "OK")
                    {
                        _temp_error_messageLMC = null;
                    }

                    zprava.Info = _temp_info;
                    // Without a window end the delivery fields are left untouched. Otherwise the
                    // window end becomes the delivered time on success or the undelivered time on
                    // failure.
                    if (_temp_date_toLMC != null)
                    {
                        if (_temp_successLMC)
                        {
                            zprava.Doruceno = _temp_date_toLMC.Value;
                        }
                        else
                        {
                            zprava.Nedoruceno = _temp_date_toLMC.Value;
                        }
                    }

                    ASZpravy.Verificate(this.Kod, zprava, _temp_error_messageLMC);
                }
            }
            catch (Exception ex)
            {
                new AsServerException(ex);
            }
            return null;
        }



        private bool ProcessWithResult()
        {
            // The result of _Proccess is discarded, so this method always reports true.
            _Proccess();
            return true;
        }

        public System.Timers.Timer prepareTimer { get; set; }


        public System.Timers.Timer coreTimer { get; set; }

        /// <summary>
        /// Runs the import, logs the outcome, creates the one-off notification and then applies the
        /// outcome to the due messages, in that order.
        /// </summary>
        private void ProccessLMCConnector()
        {
            try
            {
                string prinfo = null;

                string error = null;
                string info = null;
                bool success = false;
                DateTime? dateTo = null;
                try
                {
                    MakePrenosUchazecuZeLMC(out error, out info, out success, out dateTo);

                    // On success the error is an empty string, so the logged text is just ":".
                    prinfo = ":" + error;
                }
                catch (Exception ex)
                {
                    new AsServerException(ex);
                    prinfo = "Výjimka: " + ex.Message + ", chyba: " + error;

                }

                try
                {
                    EventLog.WriteEntry("AlriDor: Aplikační server (AS)", prinfo, EventLogEntryType.Information);
                }
                catch (Exception ex1)
                {
                    // If writing to the Windows event log fails, both the text and the exception
                    // go to the application's own log instead.
                    OLENotifikace.PutToLog(prinfo);

                    OLENotifikace.PutToLog(ex1, false);
                }

                int notifId = InsertZadostOdUchazeceZlmcDoNotif();

                ChangeNotifikacePrenosUchazecuZeLMC(error, info, success, dateTo);
            }
            catch (Exception ex)
            {
                new AsServerException(ex);
            }
        }


        /// <summary>
        /// Builds a one-off notification with period type and period both 0, active from now for 12
        /// hours. Its time window runs from midnight of the start day to 23:59:59 of the end day.
        /// Started at 20:00, Datum_do is 08:00 the next day and Cas_do is 23:59:59 that day.
        /// </summary>
        private int InsertZadostOdUchazeceZlmcDoNotif()
        {
            try
            {
                Notif_uchazeciZLMC Message = new Notif_uchazeciZLMC();
                Message.Nazev = Message.NazevTypu;

                Message.Spustit = DateTime.Now;

                Message.Perioda_typ = new TypPeriody(0);
                Message.Perioda = 0;

                Message.Svatky = 0;
                DateTime Od = DateTime.Now;
                DateTime Do = DateTime.Now.AddHours(12);
                Message.Datum_od = Od;
                Message.Datum_do = Do;
                Message.Cas_od = new DateTime(Od.Year, Od.Month, Od.Day, 0, 0, 0);
                Message.Cas_do = new DateTime(Do.Year, Do.Month, Do.Day, 23, 59, 59);
                Message.Predmet = Message.NazevTypu;
                Message.Grupa = -1;
                Message.Priorita = -1;

                Message.Storno = 0;

                Message.Sql_prikaz = null;
                Message.Telo = "LMC";

                Message.Aktivni = 1;
                int effectedRows = -1;
                Message.Kontrola(ref effectedRows);
                // Returns the count that Kontrola writes back, -1 if it leaves the value
                // unchanged, or 0 after an exception.
                return effectedRows;
            }
            catch (Exception ex)
            {
                new AsServerException(ex);
                return 0;
            }
        }

        private bool ChangeNotifikacePrenosUchazecuZeLMC(string chyba, string info, bool success, DateTime? dateTo)
        {
            _temp_error_messageLMC = chyba;
            _temp_info = info;
            _temp_successLMC = success;
            _temp_date_toLMC = dateTo;
            return ProcessWithResult();
        }

        /// <summary>
        /// Returns the importer's candidate count, -5 when the import call throws, or -2 when
        /// reading the earlier dates or anything else fails.
        /// </summary>
        private long MakePrenosUchazecuZeLMC(out string chyba, out string info, out bool success, out DateTime? dateTo)
        {

            LMC_XML xml = new LMC_XML();

            string msg = null;
            chyba = null;
            info = null;
            success = false;
            dateTo = null;

            try
            {
                // Parameters 01 to 03 are passed to the importer as credentials and identity.
                // Parameter 04 is a fallback start, 05 forces the start, and 06 sets the end.
                string username = DataInfo.TaskParameters.Specifikum01;
                string password = DataInfo.TaskParameters.Specifikum02;
                string identity = DataInfo.TaskParameters.Specifikum03;
                DateTime? dateFrom = Objects.GetNullableDateTimeFromString(DataInfo.TaskParameters.Specifikum04);
                DateTime? force = Objects.GetNullableDateTimeFromString(DataInfo.TaskParameters.Specifikum05);
                DateTime? to = Objects.GetNullableDateTimeFromString(DataInfo.TaskParameters.Specifikum06);

                DateTime from = new DateTime();

                // Start order: a forced start wins; otherwise the latest delivered time of earlier
                // messages, then their latest inserted time without an undelivered mark, then
                // parameter 04.
                if (!force.HasValue)
                {
                    string sql = "SELECT doruceno FROM zpravy WHERE notif_id IN (SELECT id FROM zpr_notif WHERE typ = 5 AND aktivni = 0) "
                                          + "   AND doruceno IS NOT NULL ORDER BY doruceno DESC";
                    string doruceno = null;


                    // z doruceno
                    using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                    {
                        try
                        {
                            // Reads rows until one yields a non-null value: the first pass has an
                            // empty body and then reads column 0. The next condition check calls
                            // Read again before testing the value, so it stops after the first
                            // non-null row.
                            for (; dr.Read() && doruceno == null;
                            doruceno = GetNullOrData.GetString(dr, 0))
                            {

                            }

                        }
                        catch (Exception ex)
                        {
                            new AsServerException(ex);
                            msg = "Nelze načíst data notifikací z doruceno: " + ex.Message;
                            return -2;
                        }
                        finally
                        {
                            dr.Close();
                        }
                    }

                    if (doruceno != null)
                    {
                        // Stored times are 17-character strings converted by
                        // F_DateTime.String17ToDateTime.
                        from = F_DateTime.String17ToDateTime(doruceno);
                    }
                    else
                    {
                        // z vlozeno

                        sql = "SELECT vlozeno FROM zpravy WHERE notif_id IN (SELECT id FROM zpr_notif WHERE typ = 5 AND aktivni = 0) "
                        + "   AND vlozeno IS NOT NULL AND nedoruceno IS NULL ORDER BY vlozeno DESC";
                        using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                        {
                            try
                            {
                                for (; dr.Read() && doruceno == null;
                                doruceno = GetNullOrData.GetString(dr, 0))
                                {

                                }

                            }
                            catch (Exception ex)
                            {
                                new AsServerException(ex);
                                msg = "Nelze načíst data notifikací z vlozeno: " + ex.Message;
                                return -2;
                            }
                            finally
                            {
                                dr.Close();
                            }
                        }

                        if (doruceno != null)
                        {
                            from = F_DateTime.String17ToDateTime(doruceno);
                        }
                        else if (dateFrom != null)
                        {
                            // When nothing is found and parameter 04 is empty, from stays at the
                            // default DateTime, DateTime.MinValue.
                            from = dateFrom.Value;
                        }
                    }
                }
                else
                {
                    from = force.Value;
                }

                DateTime toDate = DateTime.Now;

                // Without parameter 06 the window ends at the current time.
                if (to != null)
                    toDate = to.Value;

                long candidates;

                try
                {
                    candidates = xml.ImportCandidates(username, password, identity, from, toDate, ref msg, false);
                    success = true;
                    chyba = "";
                }
                catch (Exception ex)
                {
                    candidates = -5;
                    chyba = "Nepodařilo se importovat data kandidátů přes webovou službu. " + ex.Message;
                    success = false;
                    new AsServerException(ex);
                }
                finally
                {
                    // The window end and importer message are handed back whether or not the
                    // import succeeded.
                    dateTo = toDate;
                    info = msg;
                }
                return candidates;
            }
            catch (Exception ex)
            {
                new AsServerException(ex);
                // On this path chyba stays null, success stays false and dateTo stays null, so the
                // caller leaves the messages' delivery fields unchanged.
                if (msg == null)
                {
                    msg = "Nastala chyba: " + ex.Message;
                }
                return -2;
            }
        }
        #endregion
    }
}
