/*
 * Runs an attendance import by launching an external program through SpolecnaCast.RunMaP and
 * judging success from what that program appends to its log file. Start arms a one-shot timer when
 * feature 71 is released and its priority is positive. That timer calls Prepare, which builds a
 * notification in SetZpravaImportDochazky; its Proccess call loads the messages of kodTypu and
 * runs ImportDocházky for each. Prepare then gives prepareTimer a non-repeating interval, which
 * Jednorazovy_Elapsed starts when a first-run setting exists. The input file comes from
 * Specifikum1 and the log file from Specifikum2 of the N071 notification settings.
 */
using AlriDor.AS.ASClasses;
using AlriDor.AS.Svc;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Timers;

namespace ASServer
{
    class N071_ImportDochazky : AlriDor.Zpravy.Notif_071_importDochazky, AlriDor.Zpravy.INotifImplementedToAS
    {
        /// <summary>
        /// Time of the latest run, set when the notification is built and again before each message
        /// is imported.
        /// </summary>
        DateTime _lastRuningNotif;
        Timer jednorazovy;


        public Objects.ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N071ImportDochazky;

        public N071_ImportDochazky()
        {
            prepareTimer = new System.Timers.Timer();
            coreTimer = new Timer();
            // Each prepareTimer tick runs Prepare, which performs a full run and resets the
            // interval.
            prepareTimer.Elapsed += PrepareTimer_Elapsed;

        }

        private void CoreTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

        }

        private void PrepareTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            Prepare();
        }


        public void Start()
        {
            int priorita = Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N071ImportDochazky);
            if (ASFunkce.MaUvolnene(71) && priorita > 0)
            {

                if (Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N071ImportDochazky).ExtendedProperties)
                {
                    // First-run delay in seconds; null or anything below -1 falls back to 1, so -5
                    // gives a 1000 ms timer.
                    double? t = AlriDor.AS.Svc.AsWinService.GetPrioritaPrvniSpusteni(Objects.ENotifikaceInfoKod.N071ImportDochazky);
                    if (!t.HasValue || t < -1)
                        t = 1;

                    jednorazovy = new Timer(t.Value * 1000);
                    jednorazovy.Elapsed += Jednorazovy_Elapsed;
                    jednorazovy.Start();
                }
                else
                {
                    // In this case Start returns without arming any timer.
                    new AsServerException("Nepodařilo se úspěšně načíst časový interval pro kod=71");
                }
            }
        }

        public new void Prepare()
        {

            // The run happens synchronously here, before the interval is set, because
            // SetZpravaImportDochazky ends by calling Proccess.
            SetZpravaImportDochazky();

            /* Nastavení periody pro větší služby*/
            double delay = AlriDor.AS.Svc.AsWinService.GetPrioritaCustom(Objects.ENotifikaceInfoKod.N071ImportDochazky) * 1000;
            // GetPrioritaCustom is in seconds, so 30 becomes 30000 ms. With AutoReset false each
            // start yields a single tick. A zero or negative value leaves the previous interval
            // untouched, and the timer is not started here.
            if (delay > 0)
            {
                //Set repeat time
                prepareTimer.AutoReset = false;
                prepareTimer.Interval = delay;
            }
        }

        /// <summary>
        /// Hides the base member with new, so this version runs only when called through this type.
        /// It returns null, so GetValueOrDefault in SetZpravaImportDochazky yields false.
        /// </summary>
        public new bool? Proccess()
        {
            Objects.Init();

            // Imports the messages whose ids Maker.GetZpravyIds returns for kodTypu at the current
            // time, one after another on the calling thread.
            var zpravy = Notif.GetZpravy(Maker.GetZpravyIds(kodTypu, DateTime.Now, true));
            foreach (AlriDor.Zpravy.Zprava zp in zpravy)
            {
                DateTime temp = DateTime.Now;
                _lastRuningNotif = temp;
                ImportDocházky(zp);
            }
            return null;
        }

        public System.Timers.Timer prepareTimer
        {
            get;
            set;
        }

        public Timer coreTimer
        {
            get;
            set;
        }

        bool SetZpravaImportDochazky()
        {
            // Builds a notification with period type 0, no period and no holidays. Its date range
            // runs from now to tomorrow and its time range from midnight today to 23:59:59
            // tomorrow; a run at 14:30 on the 3rd gives 3rd 00:00:00 to 4th 23:59:59.
            Notif_071_importDochazky importDoch = new Notif_071_importDochazky();

            importDoch.Nazev = importDoch.NazevTypu;
            importDoch.Spustit = DateTime.Now;
            _lastRuningNotif = importDoch.Spustit;
            importDoch.Perioda_typ = new TypPeriody(0);
            importDoch.Perioda = 0;
            importDoch.Svatky = 0;

            DateTime temp = DateTime.Now;
            DateTime zitra = DateTime.Now.AddDays(1);
            importDoch.Datum_od = temp;
            importDoch.Datum_do = zitra;
            importDoch.Cas_od = new DateTime(temp.Year, temp.Month, temp.Day, 0, 0, 0);
            importDoch.Cas_do = new DateTime(zitra.Year, zitra.Month, zitra.Day, 23, 59, 59);
            importDoch.Predmet = importDoch.NazevTypu;
            importDoch.Grupa = 0;
            importDoch.Priorita = -1;
            importDoch.Storno = 0;
            importDoch.Sql_prikaz = null;
            importDoch.Telo = "Import docházky";
            // Replaces the subject set from NazevTypu a few lines above.
            importDoch.Predmet = "Import docházky";
            importDoch.Aktivni = 1;
            int ident = -1;
            importDoch.Kontrola(ref ident);
            return Proccess().GetValueOrDefault();
        }

        //SPOUSTENI NOTIFIKACE JEDNOU
        private void Jednorazovy_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps this handler to one run; prepareTimer is also stopped before
            // Prepare runs and resets its interval.
            jednorazovy.Stop();
            var info = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N071ImportDochazky);
            prepareTimer.Stop();
            Prepare();

            // Repetition is set up only when a first-run setting exists and the custom delay is
            // positive; otherwise the import runs once after startup.
            if (info.PrvniSpusteni != null)
            {
                double delay = AlriDor.AS.Svc.AsWinService.GetPrioritaCustom(Objects.ENotifikaceInfoKod.N071ImportDochazky) * 1000;
                if (delay > 0)
                {
                    prepareTimer.Interval = delay;
                    prepareTimer.Elapsed += PrepareTimer_Elapsed;
                    prepareTimer.Start();

                }
            }
        }



        public void ImportDocházky(Zprava zprava)
        {
            try
            {
                Objects.NotifikaceInfo info = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N071ImportDochazky);
                if (info != null)
                {
                    StringBuilder sbChybaCelk = new StringBuilder("");
                    // Both paths are trimmed, and each blank or missing path adds a sentence to
                    // sbChybaCelk. Any text there skips the external run and marks the message
                    // undelivered.
                    string logPath = info.Specifikum2?.Trim();
                    string inputPath = info.Specifikum1?.Trim();

                    if (string.IsNullOrWhiteSpace(logPath))
                    {
                        string msg = "Cesta k logu je nevyplněná.";
                        sbChybaCelk = sbChybaCelk.Append(msg);
                        AsServerException msg1 = new AsServerException(msg);
                    }
                    if (string.IsNullOrWhiteSpace(inputPath))
                    {
                        string msg = "Cesta ke vstupnímu souboru je nevyplněná.";
                        sbChybaCelk = sbChybaCelk.Append(msg);
                        AsServerException msg1 = new AsServerException(msg);
                    }

                    //Před kontrolou existence je třeba Log vytvořit, pokud neexistuje

                    if (!string.IsNullOrWhiteSpace(logPath) && !File.Exists(logPath))
                    {
                        // The log is created empty when missing so the before and after comparison
                        // below has a file to read.
                        File.Create(logPath).Close();
                    }
                    if (!File.Exists(logPath))
                    {
                        string msg = "Logovací soubor '" + logPath + "' neexistuje.";
                        sbChybaCelk = sbChybaCelk.Append(msg);
                        AsServerException msg1 = new AsServerException(msg);
                    }
                    if (!File.Exists(inputPath))
                    {
                        string msg = "Vstupní soubor '" + inputPath + "' neexistuje.";
                        sbChybaCelk = sbChybaCelk.Append(msg);
                        AsServerException msg1 = new AsServerException(msg);
                    } // Poslední kontrola před deklarací procesu  
                    DateTime temp = DateTime.Now;

                    StringBuilder sbMsg = new StringBuilder();
                    string chyba = sbChybaCelk.ToString();
                    if (!string.IsNullOrWhiteSpace(chyba))
                    {
                        zprava.Nedoruceno = temp;
                        sbMsg = sbMsg.AppendLine(temp.ToString() + " - CHYBA: " + chyba);
                    }
                    else
                    {
                        // SPUŠTĚNÍ =================================================================================

                        SpolecnaCast cast = new SpolecnaCast();

                        string chybaPred = null;
                        if (File.Exists(logPath))
                        {
                            // Snapshot of the log before the run, read with the same encoding as
                            // the read afterwards so the two texts compare directly.
                            chybaPred = File.ReadAllText(logPath, Encoding.Default);
                        }


                        ExitRunMaP exitMap = new ExitRunMaP();
                        // The command line depends on the data provider. SQL Server gets data
                        // source and catalog joined by ':', and Oracle gets user and data source
                        // joined by '.'. Any other provider runs nothing, so the log is unchanged
                        // and the run counts as failed.
                        switch (AsWinService.g_provider_name)
                        {
                            case "System.Data.SqlClient":
                                cast.RunMaP(@"/P ""Microsoft SQL"" /D " + AsWinService.ds + ":" + AsWinService.msInitialCatalog + " /L " + AsWinService.user + " /H " + AsWinService.uncryptedPassword + " /DCH_ODMENY \"" + inputPath + "\" /LOGFILE \"" + logPath + "\" /CLOSE /OUT");
                                break;

                            case "System.Data.OracleClient":
                                cast.RunMaP(@"/P ""ORACLE"" /D " + AsWinService.user + "." + AsWinService.ds + @" /L " + AsWinService.user + " /H " + AsWinService.uncryptedPassword + " /DCH_ODMENY \"" + inputPath + "\" /LOGFILE \"" + logPath + "\" /CLOSE /OUT");
                                break;

                            default:
                                break;
                        }


                        string chybaPo = null;

                        if (File.Exists(logPath))
                        {
                            chybaPo = File.ReadAllText(logPath, Encoding.Default);
                        }
                        else
                        {
                            throw new AsServerException("Logovací soubor pro N071 není nastavený");
                        }

                        bool anoNe = false;

                        string logObsah_final1 = null;

                        if (string.IsNullOrWhiteSpace(chybaPred))
                        {
                            logObsah_final1 = chybaPo;
                        }

                        else
                        {
                            // Removing the earlier content leaves only what this run wrote. For
                            // example, before "A\r\n" and after "A\r\nPřenos dat proběhl v
                            // pořádku!\r\n" leave just the success line; identical before and
                            // after texts leave an empty string.
                            logObsah_final1 = chybaPo.Replace(chybaPred, "");
                        }


                        // Success requires the new text to end with this exact sentence, including
                        // the CRLF; any other ending, or empty output, is treated as failure.
                        if (!string.IsNullOrWhiteSpace(logObsah_final1) && logObsah_final1.EndsWith("Přenos dat proběhl v pořádku!\r\n"))
                        {
                            anoNe = true;
                        }

                        if (anoNe == true)
                        {
                            zprava.Doruceno = temp;
                            zprava.Info = "Došlo k importu";
                            sbMsg = sbMsg.AppendLine(temp.ToString() + " - OK: " + zprava.Info.Trim());
                        }
                        else
                        {
                            zprava.Nedoruceno = temp;
                            // On failure the error text only points to the log file path.
                            chyba = "viz souborový log: \"" + logPath + "\"";
                            sbMsg = sbMsg.AppendLine(temp.ToString() + " - CHYBA: " + chyba);
                        }
                    }
                    try
                    {
                        // Error text is cut to 230 characters plus a suffix, so a 300-character
                        // error becomes its first 230 characters followed by " ... Více v logu.".
                        // On success chyba is empty and passes through unchanged.
                        if (!string.IsNullOrEmpty(chyba))
                        {
                            chyba = chyba.Substring(0, Math.Min(230, chyba.Length)) + " ... Více v logu.";
                        }

                        zprava.Verificate(chyba);

                        return;
                    }
                    catch (Exception)
                    {
                        // If verification throws, it is repeated once with a fixed text in place
                        // of the real error.
                        zprava.Verificate("Nastala chyba při verifikaci notifikace N071. Více naleznete v aplikačním EventLogu.");
                        sbMsg = sbMsg.AppendLine(temp.ToString() + " - CHYBA: Nastala chyba při verifikaci notifikace N071. Více naleznete v aplikačním EventLogu.");
                        return;
                    }
                }
                // Reached only when the N071 settings are missing. The repeat timer is stopped,
                // and the thrown exception lands in the catch below, which wraps it without
                // rethrowing.
                prepareTimer.Stop();
                throw new AlriDor.AS.ASClasses.AsServerException("NotifikaceInfo není pro N071 nastaveno");

            }
            catch (Exception ex)
            {
                AsServerException exServer = new AsServerException(ex);
            }
        }
    }
}
