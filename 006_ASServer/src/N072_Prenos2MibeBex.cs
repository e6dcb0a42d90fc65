/*
 * Sends data to an external service through WelneTix_AX_Data and reports each result by email.
 * Start arms a one-shot timer when feature 72 is released and its priority is positive. Its
 * handler calls GetDataForAXProAlvoNorOnce, which builds a notification and runs Proccess, and
 * Proccess calls Prenos2JT for each message of kodTypu. Prenos2JT fills TransferParameters from
 * the N072 notification settings, marks the message delivered or undelivered, and hands a
 * truncated status text to odeslatPersonalistkam. Later runs come from prepareTimer, which re-arms
 * on each tick after Prepare has done another full run.
 */
using AlriDor.AS.ASClasses;
using AlriDor.Prenosy;
using AlriDor.Prenosy.Axapta.WelneTix;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Timers;

namespace ASServer
{
    class N072_Prenos2MibeBex : AlriDor.Zpravy.Notif_072_prenos2ProAlvoNor, AlriDor.Zpravy.INotifImplementedToAS
    {
        DateTime _lastRuningNotif;
        Timer jednorazovy;

        public Objects.ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor;

        public N072_Prenos2MibeBex()
        {
            prepareTimer = new System.Timers.Timer();
            coreTimer = new Timer();
            // The core timer's handler is empty and the timer is not started here; periodic work
            // goes through prepareTimer.
            coreTimer.Elapsed += CoreTimer_Elapsed;
        }

        private void CoreTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

        }


        private void PrepareTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Prepare performs a run and, when the delay is positive, stops the timer and sets
            // AutoReset false with the new interval. Starting it again afterwards chains single
            // ticks into a repeating schedule.
            Prepare();
            prepareTimer.Start();
        }


        public void Start()
        {
            int priorita = Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor);
            if (ASFunkce.MaUvolnene(72) && priorita > 0)
            {
                if (Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor).ExtendedProperties)
                {
                    // First-run delay in seconds; null or anything below -1 becomes 1 second.
                    double? t = AlriDor.AS.Svc.AsWinService.GetPrioritaPrvniSpusteni(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor);
                    if (!t.HasValue || t < -1)
                        t = 1;

                    jednorazovy = new Timer(t.Value * 1000);
                    jednorazovy.Elapsed += Jednorazovy_Elapsed;
                    jednorazovy.Start();
                }


                else
                {
                    // In this case Start returns with no timer armed.
                    new AsServerException("Nepodařilo se úspěšně načíst časový interval pro kod=72");
                }
            }
        }

        public new void Prepare()
        {
            GetDataForAXProAlvoNorOnce();


            /* Nastavení periody pro větší služby*/
            double delay = AlriDor.AS.Svc.AsWinService.GetPrioritaCustom(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor) * 1000;
            if (delay > 0)
            {
                //Set repeat time
                prepareTimer.Stop();
                prepareTimer.AutoReset = false;
                prepareTimer.Interval = delay;
            }
        }


        /// <summary>
        /// Hides the base member and returns null, so the caller's GetValueOrDefault yields false.
        /// </summary>
        public new bool? Proccess()
        {
            Objects.Init();

            var zpravy = Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now, true));
            foreach (AlriDor.Zpravy.Zprava zp in zpravy)
            {
                DateTime temp = DateTime.Now;

                _lastRuningNotif = temp;
                Prenos2JT(zp);
            }

            return null;
        }

        public Timer prepareTimer { get; set; }

        public Timer coreTimer
        {
            get;
            set;
        }

        bool GetDataForAXProAlvoNorOnce()
        {
            // Uses period type 0, a date range from now to tomorrow and a time range from midnight
            // today to 23:59:59 tomorrow. It then calls Kontrola with ident -1 and finishes with a
            // synchronous Proccess run.
            Notif_prenosDoAxProAlvoNor notDoAx = new Notif_prenosDoAxProAlvoNor();

            notDoAx.Nazev = notDoAx.NazevTypu;
            notDoAx.Spustit = DateTime.Now;
            _lastRuningNotif = notDoAx.Spustit;
            notDoAx.Perioda_typ = new TypPeriody(0);
            notDoAx.Perioda = 0;
            notDoAx.Svatky = 0;

            DateTime temp = DateTime.Now;
            DateTime zitra = DateTime.Now.AddDays(1);
            notDoAx.Datum_od = temp;
            notDoAx.Datum_do = zitra;
            notDoAx.Cas_od = new DateTime(temp.Year, temp.Month, temp.Day, 0, 0, 0);
            notDoAx.Cas_do = new DateTime(zitra.Year, zitra.Month, zitra.Day, 23, 59, 59);
            notDoAx.Predmet = notDoAx.NazevTypu;
            notDoAx.Grupa = 0;
            notDoAx.Priorita = -1;
            notDoAx.Storno = 0;
            notDoAx.Sql_prikaz = null;
            notDoAx.Telo = "Přenos do AX";
            notDoAx.Predmet = "Přenos do AX";
            notDoAx.Aktivni = 1;
            int ident = -1;
            notDoAx.Kontrola(ref ident);
            return Proccess().GetValueOrDefault();
        }

        //SPOUSTENI NOTIFIKACE JEDNOU
        private void Jednorazovy_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The transfer runs directly here rather than through Prepare, so prepareTimer's
            // interval comes only from the branch below. Subscribing PrepareTimer_Elapsed there is
            // what enables later runs.
            jednorazovy.Stop();
            var info = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor);
            GetDataForAXProAlvoNorOnce();
            prepareTimer.Stop();
            // With no first-run setting, or a delay that is not positive, the transfer runs only
            // once after startup.
            if (info.PrvniSpusteni != null)
            {
                double delay = AlriDor.AS.Svc.AsWinService.GetPrioritaCustom(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor) * 1000;
                if (delay > 0)
                {
                    prepareTimer.Interval = delay;
                    prepareTimer.Elapsed += PrepareTimer_Elapsed;
                    prepareTimer.Start();

                }
            }
        }

        public void Prenos2JT(Zprava zprava)
        {
            // chyba gathers configuration errors; any text in it skips the service call and
            // becomes the email body.
            string chyba = "";
            string eMaile = "";
            string predmet = "";

            try
            {
                Objects.NotifikaceInfo info = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N072Prenos2AlvoNor);
                if (info != null)
                {
                    TransferParameters transferParams = new TransferParameters();

                    transferParams.Token = info.Specifikum6?.Trim();
                    transferParams.String_1 = info.Specifikum7?.Trim();
                    transferParams.UserName = info.Specifikum2?.Trim();
                    predmet = info.Specifikum9?.Trim();
                    eMaile = info.Specifikum10?.Trim();
                    // Semicolons become commas so odeslatPersonalistkam can split the address list
                    // on a single separator.
                    eMaile = eMaile?.Replace(";", ",");

                    // Specifikum3 is passed through HashAndCrypto.CodePassword before use; a null
                    // value gives an empty password.
                    if (info.Specifikum3 != null)
                    {
                        string Heslo = AlriDor.HashAndCrypto.CodePassword(info.Specifikum3, 64);
                        transferParams.Password = Heslo;
                    }
                    else
                    {
                        transferParams.Password = "";
                    }

                    string config = info.Specifikum4?.Trim();
                    // A configured config file is used only if it exists. Otherwise App072.config
                    // next to the running assembly is tried, and if that is missing too an error
                    // is recorded.
                    if (string.IsNullOrWhiteSpace(config) || !File.Exists(config))
                    {
                        config = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "App072.config");
                    }
                    if (File.Exists(config))
                    {
                        transferParams.ConfigFile = config;
                    }

                    else
                    {
                        chyba += "Konfigurační soubor k N072 nebyl nalezen. Zkontrolujte nastavení cis_notifikaci pro N072.";
                    }

                    // LogFilePath is set from Specifikum5 even when the directory check below
                    // fails. The check only decides whether an error is recorded, and a null path
                    // counts as missing.
                    transferParams.LogFilePath = info.Specifikum5?.Trim();
                    var logPath = info.Specifikum5?.Trim();
                    if (Directory.Exists(logPath))
                    {
                        transferParams.LogFilePath = logPath;
                    }

                    else
                    {
                        chyba += "Logovací cesta v tabulce cis_notifikaci není pro N072 nastavená.";
                    }

                    Response response = null;

                    if (string.IsNullOrWhiteSpace(chyba))
                    {
                        // The service is called only when no configuration error was found;
                        // otherwise response stays null.
                        response = new WelneTix_AX_Data(transferParams).SendData();
                    }
                    DateTime temp = DateTime.Now;
                    string msgPro_mail = null;

                    // Failure text is chosen in this order: configuration errors, then a missing
                    // response, then the response's exception message.
                    if (response == null || response.IsError || !string.IsNullOrWhiteSpace(chyba))
                    {
                        if (!string.IsNullOrWhiteSpace(chyba))
                        {
                            msgPro_mail += chyba;
                        }

                        else if (response == null)
                        {
                            msgPro_mail += "Službou nebyla získáná žádná odpověď";
                            AsServerException msg = new AsServerException(msgPro_mail);


                        }
                        else
                        {
                            AsServerException msg = new AsServerException(response.Exception);

                            msgPro_mail += response?.Exception?.Message;
                        }
                        zprava.Nedoruceno = temp;
                    }
                    else if (response != null && !response.IsError)
                    {
                        var kdy = response.ResponseDateTime;

                        zprava.Doruceno = temp;
                        // On success the message carries the service's own text, and msgPro_mail
                        // stays null.
                        zprava.Info = response.Message;
                    }


                    /* odesalní emailu */

                    try
                    {
                        if (!string.IsNullOrEmpty(msgPro_mail))
                        {
                            // Cuts the text to 230 characters, so 300 characters become the first
                            // 230 followed by " ... Více v logu.".
                            msgPro_mail = msgPro_mail.Substring(0, Math.Min(230, msgPro_mail.Length)) + " ... Více v logu.";
                        }
                    }
                    catch (Exception ger)
                    {
                        msgPro_mail = msgPro_mail ?? "Nastala chyba při verifikaci notifikace. Více naleznete v aplikačním EventLogu.";
                        zprava.Verificate("Nastala chyba při verifikaci notifikace. Více naleznete v aplikačním EventLogu.");
                    }
                    finally
                    {

                        // Runs in every case, so an email attempt is made after a success too,
                        // with a null body. Its boolean result is discarded.
                        odeslatPersonalistkam(eMaile, predmet, msgPro_mail);
                    }

                    return;
                }

                // Reached only when the N072 settings could not be loaded; the thrown exception is
                // caught just below and wrapped without being rethrown.
                chyba = "Pro N072 se nepodařilo načíst záznamy z tabulky cis_notifikaci";
                throw new AlriDor.AS.ASClasses.AsServerException("NotifikaceInfo není pro N072 nastaveno");

            }
            catch (Exception ex)
            {

                AlriDor.AS.ASClasses.AsServerException ssg = new AlriDor.AS.ASClasses.AsServerException(ex);
            }
        }

        private bool odeslatPersonalistkam(string eMaily, string predmet, string telo)
        {
            try
            {
                // A blank subject gets a default. A null address list returns true without
                // sending, while an empty string still yields one empty address because Split
                // returns a single element.
                if ((string.IsNullOrWhiteSpace(predmet)))
                {
                    predmet = "Upozornění z přenosu dat";
                }
                string[] arr = eMaily?.Split(',');
                bool obsah = true;
                if ((arr == null || arr.Length <= 0))
                {
                    return obsah;
                }

                string DB = "";
                // Outside the production database every subject is prefixed with a test-database
                // marker.
                if (!AlriDor.Globals.DbJeOstra)
                {
                    DB = "Testovací databáze: ";
                }

                foreach (string email in arr)
                {
                    try
                    {
                        byte[] attachments = null;
                        // telo is overwritten with the transformed text, so each recipient after
                        // the first gets the transformation applied to the previous result.
                        telo = Objects.TransformTextEmailToHtmlEmail(telo);
                        string msg;
                        // A port that int.Parse cannot read throws here and is caught per
                        // recipient, which marks the overall result false.
                        var vratitbool = AlriDor.Email.TMailMessage.SendMessage(Objects.sendHost, int.Parse(Objects.sendPort), Objects.sendUser, Objects.sendPassword, "", Objects.sendSSL, string.Concat(Objects.sendFromAdr, ",", Objects.sendFromName), email.Trim(), string.Concat(DB, predmet), telo, attachments, true, Objects.sendEncoding.WebName, new string[0], new string[0], null, null, new bool?(false), Objects.bitUseDefaultCredential, 3, out msg);
                        // The result is true only if every send succeeded; an exception for one
                        // address does not stop the remaining ones.
                        obsah &= vratitbool;

                        if ((vratitbool == false && msg == null))
                        {
                            msg = "Chyba";
                        }
                    }

                    catch (Exception ex)
                    {
                        obsah = false;
                    }
                }


                return obsah;

            }
            catch (Exception ex)
            {

                AlriDor.AS.ASClasses.AsServerException asException = new AlriDor.AS.ASClasses.AsServerException(ex);
                return false;
            }
        }


    }

}
