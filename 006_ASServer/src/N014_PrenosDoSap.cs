/*
 * Schedules and runs the transfer of data to SAP through the Mirotra export. Start checks that
 * module 14 is enabled with a positive priority and arms a one-shot timer; its delay comes from
 * the first-run setting or, without extended properties, from Specifikum6. When that timer fires,
 * Jednorazovy_Elapsed runs GetDataForSapInOnce and may start prepareTimer, whose ticks call
 * Prepare and so repeat the same run. Each run queues a one-off notification record through
 * Kontrola and then processes the messages due now, where PrenosDoSap sends the data and records
 * delivery or failure on the message.
 */
using AlriDor.AS.ASClasses;
using AlriDor.AS.Svc;
using AlriDor.Prenosy.SAP.Mirotra;
using AlriDor.Zpravy;
using System;
using static ASServer.Objects;

namespace ASServer
{
    class N014_PrenosDoSap : Notif_prenosDoSap, INotifImplementedToAS
    {
        /// <summary>
        /// One-shot timer for the first run; both branches of Start create it, and
        /// Jednorazovy_Elapsed stops it before working.
        /// </summary>
        private System.Timers.Timer jednorazovy;
        /// <summary>
        /// Start time of the most recent record built by GetDataForSapInOnce.
        /// </summary>
        private DateTime _lastRuningNotif;
        public ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N014PrenosDoSap;
        
        public N014_PrenosDoSap()
        {
            this.prepareTimer = new System.Timers.Timer();
            this.coreTimer = new System.Timers.Timer();
            this.prepareTimer.Elapsed += PrepareTimer_Elapsed;
            this.coreTimer.Elapsed += CoreTimer_Elapsed;
        }

        private void CoreTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        private void PrepareTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping before Prepare and starting again after it makes the next interval count
            // from the end of a run, which keeps a long run from being overlapped by the next
            // tick.
            this.prepareTimer.Stop();
            Prepare();
            this.prepareTimer.Start();
        }

        public void Start()
        {
            int priorita = Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N014PrenosDoSap);
            if (ASFunkce.MaUvolnene(14) && priorita > 0)
            {
                double? prvniSpustDouble;
                if (Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N014PrenosDoSap).ExtendedProperties == true)
                {
                    prvniSpustDouble = AlriDor.AS.Svc.AsWinService.GetPrioritaPrvniSpusteni(ENotifikaceInfoKod.N014PrenosDoSap);
                    // With extended properties, a missing delay or one below -1 becomes 1 second,
                    // so this branch always creates the timer.
                    if (prvniSpustDouble == null || prvniSpustDouble < -1)
                    {
                        prvniSpustDouble = 1;
                    }
                    jednorazovy = new System.Timers.Timer(Convert.ToDouble(prvniSpustDouble) * 1000);
                    jednorazovy.Elapsed += Jednorazovy_Elapsed;
                    jednorazovy.Start();
                }
                else
                {
                    if (Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N014PrenosDoSap) > 0)
                    {
                        try
                        {
                            // Without extended properties, the delay is derived from Specifikum6.
                            // A null result arms no timer, and any exception is wrapped and not
                            // rethrown, which leaves the notification unscheduled.
                            prvniSpustDouble = AsWinService.GetPrioritaToPrvniSpusteni(Objects.GetNotifikaceSKodem(ENotifikaceInfoKod.N014PrenosDoSap).Specifikum6);
                            if (prvniSpustDouble != null)
                            {
                                if (prvniSpustDouble < -1)
                                {
                                    prvniSpustDouble = 1;
                                }
                                jednorazovy = new System.Timers.Timer(Convert.ToDouble(prvniSpustDouble) * 1000);
                                jednorazovy.Elapsed += Jednorazovy_Elapsed;
                                jednorazovy.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            new AsServerException(ex);
                        }
                    }
                }
            }
        }

        //+ per. AS infrastruktury   --- prepare()
        public void Prepare()
        {
            GetDataForSapInOnce();
        }

        private void Jednorazovy_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.jednorazovy.Stop();
            Objects.NotifikaceInfo n = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N014PrenosDoSap);

            GetDataForSapInOnce();
            
            prepareTimer.Stop();
            // The repeating cycle starts when a first-run value exists or extended properties are
            // off. The custom priority is in seconds, so 600 gives 600000 ms; a non-positive value
            // leaves prepareTimer stopped.
            if (n.PrvniSpusteni.HasValue || n.ExtendedProperties == false)
            {
                double cycleTime = AsWinService.GetPrioritaCustom(Objects.ENotifikaceInfoKod.N014PrenosDoSap) * 1000;
                if (cycleTime > 0)
                {
                    prepareTimer.Interval = cycleTime;
                    prepareTimer.Start();
                }
            }
        }

        //+ per. AS infrastruktury    --- process()
        public bool? Proccess()
        {
            // Each message that Maker reports due now for kodTypu is sent through PrenosDoSap, one
            // after another.
            Objects.Init();

            {
                foreach (Zprava zprava in Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now)))
                {
                    PrenosDoSap(zprava);
                };
            }

            return null;
        }

        /// <summary>
        /// Returns true once Proccess completes; an exception from Proccess propagates instead.
        /// </summary>
        private bool ProcessWithResult()
        {
            Proccess();
            return true;
        }

        public System.Timers.Timer prepareTimer { get; set; }
        public System.Timers.Timer coreTimer { get; set; }

        private bool GetDataForSapInOnce()
        {
            // Record without repetition, valid from now to the same time tomorrow, with a time
            // window from midnight today to 23:59:59 tomorrow; subject and body are both set to
            // the fixed transfer text.
            Notif_prenosDoSap obj = new Notif_prenosDoSap();

            obj.Nazev = obj.NazevTypu;
            obj.Spustit = DateTime.Now;
            _lastRuningNotif = obj.Spustit;

            obj.Perioda_typ = new TypPeriody(0);
            obj.Perioda = 0; 
            obj.Svatky = 0;
            DateTime ted = DateTime.Now;
            DateTime zitra = DateTime.Now.AddDays(1);
            obj.Datum_od = ted;
            obj.Datum_do = zitra;
            obj.Cas_od = new DateTime(ted.Year, ted.Month, ted.Day, 0, 0, 0);
            obj.Cas_do = new DateTime(zitra.Year, zitra.Month, zitra.Day, 23, 59, 59);
            obj.Predmet = obj.NazevTypu;
            obj.Grupa = 0;
            obj.Priorita = -1;
            obj.Storno = 0;
            obj.Sql_prikaz = null;
            obj.Telo = "Přenos do SAP";
            obj.Predmet = "Přenos do SAP";
            obj.Aktivni = 1;
            int s = -1;
            // Kontrola runs with s = -1 by reference before ProcessWithResult handles the messages
            // due now.
            obj.Kontrola(ref s);

           return ProcessWithResult();
        }

        private static void PrenosDoSap(Zprava zprava)
        {
            string errMsg = null;
            DateTime? dorucitDatum = DateTime.Now;
            bool ok = false;

            Objects.NotifikaceInfo obj;
            // If the settings cannot be read, the error is wrapped and the message is left
            // untouched, with neither a delivered nor an undelivered time set.
            try
            {
                obj = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N014PrenosDoSap);
            }
            catch (Exception notifEx)
            {
                new AsServerException(notifEx, true);
                return;
            }

            try
            {
                // Blank settings are passed to the exporter as null; the others are trimmed.
                string specifikum1 = null;
                if (obj != null && !string.IsNullOrWhiteSpace(obj.Specifikum1))
                {
                    specifikum1 = obj.Specifikum1.Trim();
                }
                string specifikum2 = null;
                if (obj != null && !string.IsNullOrWhiteSpace(obj.Specifikum2))
                {
                    specifikum2 = obj.Specifikum2.Trim();
                }
                string specifikum3 = null;
                if (obj != null && !string.IsNullOrWhiteSpace(obj.Specifikum3))
                {
                    specifikum3 = obj.Specifikum3.Trim();
                }

                MirotraSAP_Export export = new MirotraSAP_Export(specifikum1, specifikum2, specifikum3);
                // The exporter's result is kept in Info; on failure, the exception text becomes
                // errMsg for Verificate.
                zprava.Info = export.SendData();
                ok = true;
            }
            catch (Exception generalEx)
            {
                errMsg = generalEx.Message;
                ok = false;
                new AsServerException(generalEx, true);
            }

            try
            {
                string text = "Přenos do SAP";
                // Stores the fixed text as raw UTF-16 char bytes: 13 characters give 26 bytes.
                byte[] inputObjText = new byte[text.Length * sizeof(char)];
                System.Buffer.BlockCopy(text.ToCharArray(), 0, inputObjText, 0, inputObjText.Length);

                zprava.Telo = inputObjText;
                zprava.Predmet = text;
            }
            catch (Exception ex)
            {
                new AsServerException(ex, true);
            }
            finally
            {
                // Runs whether or not the body was set. A successful send marks the message
                // delivered and a failed one undelivered, both at the current time.
                dorucitDatum = DateTime.Now;
                if (ok)
                {
                    zprava.Doruceno = dorucitDatum.Value;
                }
                else
                {
                    zprava.Nedoruceno = dorucitDatum.Value;
                }

                try
                {
                    // errMsg is null after a successful send. If verification itself throws, it is
                    // retried once with a generic text that points to the application event log.
                    zprava.Verificate(errMsg);
                }
                catch (Exception chybaVyjimkou)
                {
                    zprava.Verificate("Nastala chyba při verifikaci notifikace. Více naleznete v aplikačním EventLogu.");
                }
            }

        }
    }
}
