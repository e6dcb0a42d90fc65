/*
 * Runs one notice-board notification pass for employees whose job content may have changed. It
 * checks four sources: workplace attributes flagged for job content, new employment relationships,
 * reassignments to another workplace, and work-procedure changes. The search covers the time from
 * the later of the configured date and the last successfully sent notification of this type up to
 * the moment this run starts. Process first creates a notification and message record, then loads
 * the attribute list into _cisAtributuList, which every GetData_ collector reads. All collectors
 * fill one shared dictionary through AddToDictionary, so each workplace/date/employee/relationship
 * gets one report. Process then queues one background report per entry, starts the runner
 * application and polls the task states until they succeed, are retried or a limit throws.
 */
using System;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using AlriDor.PracovniMista;
using AlriDor.BackgroundTasks;
using AlriDor.Systemizace;
using AlriDor.Zpravy;
using System.Threading;

namespace ASServer
{
    /// <summary>
    /// Notification type that turns job-content changes into background report tasks and tracks
    /// them to completion. All work happens in Process; Prepare is empty.
    /// </summary>
    internal class N090_VyveskaPopisPM : Notification
    {
        /// <summary>
        /// Marks which collector produced a queued report. It is only written into the audit line
        /// for each created task and does not affect the command line.
        /// </summary>
        private enum EZdrojZmeny
        {
            ZmenaVlastnostiPM = 0,
            NovyPracPom = 1,
            ZmenaPracPom = 2,
            ZmenaPracPostup = 3
        }

        /// <summary>
        /// Holds the data for one queued report. Only IdPracMist, Datum, OsCislo and CisloPom reach
        /// the task command line. IdDbarch, IdBudZmeny, IdAtrib and ZdrojZmeny are written to the
        /// audit only, and each collector sets whichever of them it knows, leaving the rest 0.
        /// </summary>
        private class BGTaskData
        {
            public int IdDbarch;
            public int IdBudZmeny;
            public int IdPracMist;
            public int IdAtrib;
            public DateTime Datum;
            public decimal OsCislo;
            public short CisloPom;
            public short aCisloPom;
            public EZdrojZmeny ZdrojZmeny;
        }

        /// <summary>
        /// Intermediate occurrence used only inside GetData_ZmenaVlastnostiPM2, where occurrences
        /// are deduplicated by the pair IdPracMist + ZmenaOd. As a nested type it hides the
        /// imported type of the same name inside this class, so AtribtyZahrnutyDoNaplnPrace has to
        /// use the fully qualified name.
        /// </summary>
        private struct PracMistAtrib
        {
            /// <summary>
            /// ID pracovního místa.
            /// </summary>
            public int IdPracMist;
            /// <summary>
            /// ID atributu pracovního místa.
            /// </summary>
            public int IdAtrib;
            /// <summary>
            /// Datum od kterého se provedla změna.
            /// </summary>
            public DateTime ZmenaOd;
            /// <summary>
            /// ID záznamu v tabulce DBARCH.
            /// </summary>
            public int IdDbarch;
        }

        /// <summary>
        /// Attribute codes flagged for job content. Process sets this before any collector runs,
        /// and every GetData_ method reads it. If it is null or empty, Process returns before the
        /// collectors are called.
        /// </summary>
        private List<short> _cisAtributuList;

        /// <summary>
        /// Ties this class to the job-content-change info code used by the notification framework.
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo => Objects.ENotifikaceInfoKod.N090VyveskaZmenaNaplnePrace;

        public override string NazevTypu => @"Vývěska - změna náplně práce zaměstnanců";

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public N090_VyveskaPopisPM()
        {
            // Set in the constructor, so the second instance created inside Process carries the
            // same value as the scheduled one.
            this.RozsireniAplikace = "NOTIF_ZMENANAPLNEPRACE";
        }

        /// <summary>
        /// Přípravná metoda. Všechny kontroly se provedou v Process().
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Notifikace popisu pracovních míst.
        /// </summary>
        public override void Process()
        {
            // Comma-separated e-mail recipients for error reports. The parts are used exactly as
            // split, without trimming. When the parameter is empty, arr stays an empty array, so
            // the catch block sends no mail.
            string receivers = DataInfo.TaskParameters.Specifikum08;
            string[] arr = Array.Empty<string>();

            // Declared outside the try so the catch block can tell whether a message row already
            // exists. If it does, the error is recorded on the message; if not, it is saved
            // through SaveErr.
            Zprava publikovanaZprava = null;

            try
            {
                if (!string.IsNullOrEmpty(receivers))
                {
                    arr = receivers?.Split(new[] { ',' });
                }

                // Default only; the block below always either overwrites it from Specifikum01 or
                // throws. A date before today is therefore still possible.
                DateTime kDatu = DateTime.Today;

                {
                    // Specifikum01 is mandatory. It is parsed with DateTime.TryParse, which uses
                    // the current culture's date format. Both a missing value and an unparsable
                    // value throw before any record is created.
                    string hodEsp = DataInfo.TaskParameters.Specifikum01;

                    if (string.IsNullOrEmpty(hodEsp))
                    {
                        string mes = "Nebyla zadána hodnota parametru 'Kontrolovat změny od data'.";
                        throw new ASException((NotifInfo) this, mes);
                    }

                    if (!DateTime.TryParse(hodEsp, out kDatu))
                    {
                        string mes = "Chybná hodnota parametru 'Kontrolovat změny od data'.";
                        throw new ASException((NotifInfo) this, mes);
                    }
                }

                // Printer device number passed as /EPARAM_PDF_PRINTER. Specifikum02 overrides the
                // default 9. A non-numeric value leaves zdDevice at 0, because int.TryParse writes
                // 0 to its out argument on failure.
                int zdDevice = 9;

                {
                    string hodEsp = DataInfo.TaskParameters.Specifikum02;

                    // ReSharper disable once RedundantCheckBeforeAssignment
                    if (!string.IsNullOrEmpty(hodEsp))
                    {
                        int.TryParse(hodEsp, out zdDevice);
                    }
                }

                {
                    // A new notification record is saved for this run. Its start time is now, its
                    // end time two minutes later, and both dates are today. Save reports failure
                    // only through err: an empty string means success, and anything else is
                    // thrown.
                    N090_VyveskaPopisPM notif = new N090_VyveskaPopisPM();
                    notif.Cas_od = DateTime.Now;
                    notif.Cas_do = notif.Cas_od?.AddMinutes(2.0);
                    notif.Datum_od = notif.Cas_od?.Date;
                    notif.Datum_do = notif.Datum_od;

                    string err = string.Empty;

                    notif.Save(ref err);

                    if (string.IsNullOrEmpty(err))
                    {
                        ASAudit.Write(notif,
                            $@"Vytvoření notifikace. zpr_notif.id={notif.Id}.");
                    }
                    else
                    {
                        throw new ASException((NotifInfo) notif, err);
                    }

                    // Values shared by the message insert below. idNotif links the new message row
                    // to the notification record that was just saved.
                    decimal idNotif = notif.Id;
                    Zprava.TypZpravy typ = Zprava.TypZpravy.Text;
                    string verze = "-1";

                    {
                        // Times are stored as six digits with no separators: a start of 14:05:09
                        // becomes "140509". The message is inserted with state 1 and UTF8
                        // encoding. As with Save, a non-empty err after Insert means failure and
                        // is thrown.
                        decimal? poradatel = 0m;
                        string predmet = notif.Predmet;
                        DateTime? odDatum = notif.Datum_od;
                        DateTime? doDatum = notif.Datum_do;
                        string odCas = notif.Cas_od?.ToString("HHmmss");
                        string doCas = notif.Cas_do?.ToString("HHmmss");
                        short stavZpravy = 1;
                        string kodovani = "UTF8";
                        int idZpravy = Zpravy.Insert(idNotif, typ, verze, poradatel, predmet, null, odDatum,
                            doDatum, odCas, doCas, notif.Priorita, notif.Grupa, stavZpravy, kodovani, null, null, null, null,
                            ref err);

                        if (string.IsNullOrEmpty(err))
                        {
                            ASAudit.Write(notif, $@"Zápis zprávy do databáze. zpravy.id={idZpravy}.");
                        }
                        else
                        {
                            throw new ASException((NotifInfo) notif, err);
                        }

                        // Reloads the inserted message as an object. Success and error results are
                        // both reported through it via ASZpravy.Verificate. If it cannot be
                        // loaded, the exception reaches the catch with publikovanaZprava still
                        // null, so SaveErr is used instead.
                        publikovanaZprava = ASZpravy.GetZprava(idZpravy);

                        if (publikovanaZprava == null)
                        {
                            string mes = $@"Nepodařilo se načíst objekt 'Zprava'. zpravy.id={idZpravy}.";
                            ASAudit.Write(notif, mes);

                            throw new ASException((NotifInfo) notif, mes);
                        }

                        // Must run before any GetData_ collector, since they all read
                        // _cisAtributuList. With no flagged attributes the method returns here:
                        // the message stays as inserted, Verificate is not called and no tasks are
                        // queued.
                        _cisAtributuList = GetCisAtributu();

                        if (_cisAtributuList == null || _cisAtributuList.Count == 0)
                        {
                            return;
                        }

                        // Bude se kontrolovat vše od data notifikace
                        DateTime datOd = kDatu;
                        // The lower time bound starts at midnight of kDatu. The query then looks
                        // for the newest notification of this type (highest id) whose message has
                        // state 0, no error and a send time. Its datum_od and cas_od become the
                        // lower bound, so each run continues from the last one that was delivered.
                        string casOd = "000000";
                        using (IDataReader dr = SqlPrikaz.ExecuteReader($@"SELECT n.id, n.datum_od, n.cas_od " +
                                                                        $@"FROM zpr_notif n, zpravy z" +
                                                                        $@" WHERE n.typ = {Kod}" +
                                                                        $@" AND n.id = z.notif_id AND z.stav = 0 AND z.chyba IS NULL AND z.odeslano IS NOT NULL ORDER BY n.id DESC"))
                        {
                            if (dr.Read())
                            {
                                // cas_od is stored as six digits and is reformatted to HH:mm:ss
                                // for the SQL time comparisons. For example "073015" becomes
                                // "07:30:15". The substrings need at least six characters.
                                datOd = dr.GetDateTime("datum_od", datOd);
                                casOd = dr.GetString("cas_od", casOd, true);
                                casOd = casOd.Substring(0, 2) + ":" + casOd.Substring(2, 2) + ":" +
                                        casOd.Substring(4, 2);
                            }
                        }

                        // The configured date acts as a floor. If the last sent notification
                        // started three days before kDatu, the search starts at kDatu instead.
                        // Only the date is replaced here; casOd keeps the value read above.
                        if (kDatu > datOd)
                        {
                            datOd = kDatu; // Neber notifikace staré než je zadané datum kontroly.
                        }

                        // The upper bound is the start time of the notification created in this
                        // run, formatted as HH:mm:ss. Together with notif.Datum_od (today) it
                        // closes the search window.
                        DateTime? kTime = notif.Cas_od;
                        string casDo = kTime.Value.ToString("HH:mm:ss");
                        var bgTasks = new BackgroundTasks(null, Source.ASServer);
                        var taskIdList = new List<int>();

                        // One dictionary is shared by all four collectors, in a fixed order.
                        // AddToDictionary ignores keys that already exist, so when several sources
                        // hit the same workplace/date/employee/relationship, the first collector's
                        // data is kept. For example, a property change wins over a reassignment
                        // for the same key.
                        Dictionary<string, BGTaskData> zpracovatSeznam = new();

                        // Změny vlastností pracovních míst
                        {
                            GetData_ZmenaVlastnostiPM2(datOd, notif.Datum_od.Value, casOd, casDo, ref zpracovatSeznam);
                        }

                        // Nově nastoupivší
                        {
                            GetData_NovyPracPom(datOd, notif.Datum_od.Value, casOd, casDo, ref zpracovatSeznam);
                        }

                        // Přeřazení
                        {
                            GetData_ZmenaPracPom(datOd, notif.Datum_od.Value, casOd, casDo, ref zpracovatSeznam);
                        }

                        // Změny v pracovním postupu
                        {
                            GetData_ZmenaPracPostup(datOd, notif.Datum_od.Value, casOd, casDo, ref zpracovatSeznam);
                        }

                        // Each dictionary entry becomes one background task. Every id returned by
                        // InsertTask goes into taskIdList, but only positive ids are audited. The
                        // list feeds RunTask and the IN clauses of the state queries below.
                        foreach (KeyValuePair<string, BGTaskData> keyValue in zpracovatSeznam)
                        {
                            BGTaskData taskData = keyValue.Value;

                            // Example: workplace 120, employee 1234, relationship 1 gives
                            // "/VARIANTA N /ID_PRACMIST 120 /DATUM <yyyy-MM-dd> /OS_CISLO 1234
                            // /CISLO_POM 1". This is appended to the fixed part that names report
                            // PP005, the printer device and the message id.
                            string taskParam = $@"/VARIANTA N /ID_PRACMIST {taskData.IdPracMist} /DATUM {taskData.Datum:yyyy-MM-dd} /OS_CISLO {taskData.OsCislo} /CISLO_POM {taskData.CisloPom}";
                            string commandLine = $@"/BTNAME Sestava2Vyveska /AS_KOD {notif.Kod} /AS_IDZPRAVY {idZpravy} /SESTAVA PP005 /EPARAM_PDF_PRINTER {zdDevice} {taskParam}";

                            int taskId = bgTasks.InsertTask(commandLine);
                            taskIdList.Add(taskId);

                            if (taskId > 0)
                            {
                                ASAudit.Write(notif,
                                    $@"Založení záznamu pro úlohu na pozadí s ID: {taskId}. " +
                                    $@"ID_Dbarch: {taskData.IdDbarch}, ID_PracMist: {taskData.IdPracMist}, OsCislo: {taskData.OsCislo}, CisloPom: {taskData.CisloPom}, ZdrojZmeny: {taskData.ZdrojZmeny}, ID_BudZmeny: {taskData.IdBudZmeny}, ID_Atrib: {taskData.IdAtrib}, Datum: {taskData.Datum.ToShortDateString()}.");
                            }
                        }

                        // When no changes were found, the polling is skipped and the code goes
                        // straight to the "no changes" result at the end.
                        if (taskIdList.Count > 0)
                        {
                            // Each limit counts passes of the one-minute loop. The error retry
                            // throws on the 11th error pass. A task in state 2 throws on the 21st
                            // pass. A task still in state 1 throws on the 6th pass. The runner may
                            // be restarted at most 3 times after the initial start. These counters
                            // are never reset, so they count across restarts.
                            int maxRepeatError = 10;    // Max. opakování při chybě.
                            int repeatError = 0;        // Opakování při chybě.

                            int maxRepeatRunning = 20;  // Max. množství opakování kontrol zda jsou úlohy na pozadí dokončeny.
                            int repeatRunning = 0;      // Opakování kontrol zda jsou úlohy na pozadí dokončeny.

                            int maxRepeatWaiting = 5;   // Max. množství opakování kontrol zda se spustily úlohy na pozadí.
                            int repeatWaiting = 0;      // Opakování kontrol zda se spustily úlohy na pozadí.

                            int maxRepeatKSStarts = 3;  // Max. počet spouštění aplikace PeltaTix.
                            int repeatKSStarts = 0;     // Opakování spouštění aplikace PeltaTix.

                            int checkingPause = 1000 * 60; // Odmlka mezi kontrolami spuštění úloh.
                            bool firstAttempt = true;
                            int procesId = -1;

                            // The loop ends only through a return or an exception. Each pass may
                            // (re)start the runner, then waits one minute, reads the task states,
                            // and then checks whether the runner process is still alive.
                            while (true)
                            {
                                // firstAttempt is true on the first pass and after either reset
                                // path below sets it again. In those cases RunTask restarts the
                                // runner for the whole task list.
                                if (firstAttempt)
                                {
                                    firstAttempt = false;

                                    ASAudit.Write(notif, $"Spuštění aplikace PeltaTix.");

                                    // Spustí proces.
                                    BGTask_Response response = bgTasks.RunTask(taskIdList, 0);

                                    // The process id is kept for IsProcessRunning. If the runner
                                    // later disappears, the restart logic below is triggered.
                                    ASAudit.Write(notif, $@"ID procesu: {response.ProcessId}.");

                                    procesId = response.ProcessId;

                                    // A failed start ends the run by recording the runner's
                                    // message on the published message and returning. No exception
                                    // is thrown, so the catch block sends no e-mail in this case.
                                    if (response.Status == BGTaskStatus.Chyba)
                                    {
                                        string mes = response.Message;
                                        ASAudit.Write(notif, mes, true);
                                        ASZpravy.Verificate(Kod, publikovanaZprava, mes);

                                        return;
                                    }

                                    ASAudit.Write(notif, $"Aplikace PeltaTix byla spuštěna.");
                                }

                                // Blocks the current thread for 60 seconds before every state
                                // check, including the first one, so the runner has time to pick
                                // up the tasks.
                                Thread.Sleep(checkingPause);

                                // Cleared after the wait, so the process check at the end of this
                                // pass triggers a restart only if the error branch did not already
                                // schedule one.
                                firstAttempt = false;
                                bool chyba = false;
                                bool hotovo = false;
                                bool rozpracovano = false;
                                bool problem = false;

                                // The four flags sum up the states of all listed tasks. States
                                // other than 1, 2, 8 and 9 set no flag. When a row in state 2 is
                                // found, reading stops at once, so flags for rows after it stay
                                // unset.
                                using (IDataReader dr = SqlPrikaz.ExecuteReader
                                       ($"SELECT id, stav FROM ulohy_na_pozadi WHERE id IN ({string.Join(",", taskIdList)})"))
                                {
                                    while (dr.Read())
                                    {
                                        // ReSharper disable once UnusedVariable
                                        int idRow = dr.GetInt32("id", 0);
                                        short stav = dr.GetInt16("stav", 0);

                                        // 1=Čeká na spuštění
                                        if (stav == 1)
                                        {
                                            // State 1 means the task has not been picked up yet.
                                            // It only counts toward the waiting limit.
                                            rozpracovano = true;
                                            continue;
                                        }

                                        // 2=Probíhá zpracování
                                        if (stav == 2)
                                        {
                                            // State 2 means the task is still being processed. It
                                            // takes priority over every other outcome in this
                                            // pass.
                                            problem = true;
                                            break;
                                        }

                                        // 8=Hotovo
                                        if (stav == 8)
                                        {
                                            hotovo = true;
                                            continue;
                                        }

                                        // 9=Chyba
                                        if (stav == 9)
                                        {
                                            chyba = true;
                                        }
                                    }
                                }

                                // Success needs at least one task in state 8 and no task in states
                                // 1, 2 or 9. For example, if every row is in some other state, no
                                // branch here matches and the loop simply waits again.
                                if (hotovo && !chyba && !rozpracovano && !problem)
                                {
                                    publikovanaZprava.Info =
                                        @"Vystavení dokumentů na vývěsku proběhlo úspěšně.";
                                    ASZpravy.Verificate(Kod, publikovanaZprava);
                                    ASAudit.Write(notif, publikovanaZprava.Info);

                                    return;
                                }

                                // The branches are checked in priority order: running, then error,
                                // then waiting. If one task is in state 9 and another in state 1,
                                // the waiting branch runs and the error retry waits for a later
                                // pass.
                                if (problem)
                                {
                                    // 2=Probíhá zpracování

                                    if (repeatRunning >= maxRepeatRunning)
                                    {
                                        throw new ASException((NotifInfo) notif,
                                            $"Úlohy na pozadí nebyly dokončeny ani po {maxRepeatRunning} kontrolách.");
                                    }

                                    repeatRunning++;

                                    ASAudit.Write(notif,
                                        $"Některé úlohy na pozadí nebyly dokončeny. Kontrola {repeatRunning}/{maxRepeatRunning}. Počká se 60s a zkontroluje se znovu.");
                                }
                                else if (chyba && !rozpracovano && !problem)
                                {
                                    // 9=Chyba
                                    if (repeatError >= maxRepeatError)
                                    {
                                        throw new ASException((NotifInfo) notif,
                                            $"Byl vyčerpán maximální počet opakování úloh na pozadí ({maxRepeatError}) při chybě.");
                                    }

                                    repeatError++;

                                    ASAudit.Write(notif,
                                        $"Některé úlohy na pozadí skončily chybou. Provede se zopakování zpracování těchto úloh.",
                                        true);

                                    // Only tasks that ended in error (state 9) are put back to
                                    // waiting. firstAttempt is set so the next pass calls RunTask
                                    // again, and the process check below does not also count this
                                    // as a runner restart.
                                    int updCount = SqlPrikaz.ExecuteNonQuery
                                        ($"UPDATE ulohy_na_pozadi SET stav = 1 WHERE id IN (SELECT id FROM ulohy_na_pozadi " +
                                         $"WHERE id IN ({string.Join(",", taskIdList)}) AND stav = 9)");

                                    if (updCount > 0)
                                    {
                                        ASAudit.Write(notif,
                                            $@"Bylo nastaveno {updCount} úlohám na pozadí stav '1' (čeká na spuštění).");
                                        // The restart is scheduled only when some rows were
                                        // actually reset; otherwise the loop just waits for the
                                        // next check.
                                        firstAttempt = true;
                                    }
                                    else
                                    {
                                        ASAudit.Write(notif,
                                            $@"Nepodařilo se nastavit stav '1' (čeká na spuštění) žádné úloze na pozadí.",
                                            true);
                                    }
                                }
                                else if (rozpracovano && !problem)
                                {
                                    // 1=Čeká na spuštění

                                    if (repeatWaiting >= maxRepeatWaiting)
                                    {
                                        throw new ASException((NotifInfo) notif,
                                            $"Úlohy na pozadí nebyly spuštěny ani po {maxRepeatWaiting} kontrolách.");
                                    }

                                    repeatWaiting++;

                                    ASAudit.Write(notif,
                                        $"Úlohy na pozadí ještě nebyly spuštěny. Počká se 60s a zkontroluje se znovu.");
                                }

                                // The runner counts as alive only while its process exists under
                                // the expected name. If it has stopped and no restart is already
                                // scheduled, every task that is not done (state other than 8) is
                                // put back to state 1, and the next pass starts the runner again.
                                // The fourth time this happens, the run throws.
                                if (IsProcessRunning(procesId))
                                {
                                    ASAudit.Write(notif, $@"Proces s ID {procesId} stále běží.");
                                }
                                else
                                {
                                    ASAudit.Write(notif, $@"Proces s ID {procesId} již neběží.");

                                    if (!firstAttempt)
                                    {
                                        firstAttempt = true;

                                        if (repeatKSStarts >= maxRepeatKSStarts)
                                        {
                                            throw new ASException((NotifInfo) notif,
                                                $@"Byl vyčerpán maximální počet spuštění aplikace PeltaTix ({maxRepeatKSStarts}).");
                                        }

                                        repeatKSStarts++;

                                        // Nastaví úlohy s jiným stavem než 'Hotovo' na stav 1=Čeká na spuštění.
                                        int updCount = SqlPrikaz.ExecuteNonQuery
                                            ($"UPDATE ulohy_na_pozadi SET stav = 1 WHERE id IN (SELECT id FROM ulohy_na_pozadi " +
                                             $"WHERE id IN ({string.Join(",", taskIdList)}) AND stav <> 8)");

                                        if (updCount > 0)
                                        {
                                            ASAudit.Write(notif,
                                                $@"Bylo nastaveno {updCount} úlohám na pozadí stav '1' (čeká na spuštění).");
                                        }
                                        else
                                        {
                                            ASAudit.Write(notif,
                                                $@"Žádné úloze na pozadí nebyl nastaven stav '1' (čeká na spuštění).");
                                        }
                                    }
                                }
                            }
                        }

                        // Reached only when taskIdList is empty, because the polling loop above
                        // leaves only by return or by throwing.
                        publikovanaZprava.Info = "Nebyly nalezeny žádné změny ke zpracování.";
                        ASZpravy.Verificate(Kod, publikovanaZprava);
                        ASAudit.Write(notif, publikovanaZprava.Info);
                    }
                }
            }
            catch (Exception e)
            {
                // Long messages are shortened for the message record. A 400-character text becomes
                // its first 230 characters followed by " ... Více v logu.". The e-mails below
                // still carry the full e.Message.
                string err = e.Message;

                if (!string.IsNullOrEmpty(err) && err.Length > 250)
                {
                    err = err.Substring(0, Math.Min(230, err.Length)) + @" ... Více v logu.";
                }

                // If the message row exists, the error is recorded on it. Otherwise the error is
                // stored through SaveErr, with IsLastError deciding its second argument.
                if (publikovanaZprava != null)
                {
                    ASZpravy.Verificate(Kod, publikovanaZprava, err);
                }
                else
                {
                    SaveErr(err, IsLastError(Kod, null, err));
                }

                string receiver = string.Empty;

                // One mail per recipient. receiver is assigned before the message is built, so a
                // failure names the right address. Each failure is audited and does not stop the
                // remaining recipients.
                foreach (string item in arr)
                {
                    try
                    {
                        receiver = item;
                        string subject = Nazev + @" - Došlo k CHYBÁM!";
                        string content = e.Message ?? "";

                        ASMailMessage message = new ASMailMessage(DataInfo.EmailOdesilatele, receiver, subject, content);
                        message.Send();
                    }
                    catch (Exception ex)
                    {
                        ASAudit.Write(this, $"Chyba při odesílání e-mailu příjemci '{receiver}'. {ex.Message}.", true);
                    }
                }
            }
        }

        /// <summary>
        /// Kontroluje, zda běží proces s aproces ID.
        /// </summary>
        /// <param name="aProcessId">Proces ID.</param>
        /// <returns>True=běží.</returns>
        private static bool IsProcessRunning(int aProcessId)
        {
            // Returns true only when a process with this id exists, has not exited and is named
            // "MAIN" (case-insensitive). An id that now belongs to another program therefore
            // counts as not running. GetProcessById throws ArgumentException for an unknown id
            // such as the initial -1, and reading a property of a process that has just exited can
            // throw InvalidOperationException; both give false.
            try
            {
                using System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(aProcessId);
                return !process.HasExited && process.ProcessName.Equals("MAIN", StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }


        /// <summary>
        /// Vrátí seznam číselníků atributů pracovních míst. Pouze ty, které jsou zahrnuty do notifikace Náplně práce pracovních míst pro vývěsku.
        /// </summary>
        private List<short> GetCisAtributu()
        {
            // Reads the codes of all attributes whose napln_prace flag is 1. Process stores the
            // result in _cisAtributuList, which limits every collector.
            return SqlPrikaz.ExecuteScalarList<short>($@"SELECT cis_atributu FROM atributy WHERE napln_prace = 1", 0);
        }

        /// <summary>
        /// Vrátí seznam potomků zadaného pracovního místa k datumu.
        /// </summary>
        /// <param name="aIdPracMist">Identifikátor pracovního místa.</param>
        /// <param name="aPotomci">Seznam ID. Pokud je seznam null, algoritmus jej inicializuje.</param>
        /// <param name="aKDatu">Datum ke kterému se budou brát potomci.</param>
        /// <returns>Počet potomků.</returns>
        private int GetDedenaPM(int aIdPracMist, ref List<int> aPotomci, DateTime aKDatu)
        {
            // Depth-first walk over id_predka. A null list is created here, so callers may pass
            // null. For parents A→{B,C} and B→{D}, the list gets B, D, C. A child counts when it
            // is valid on aKDatu, with both bounds inclusive and null meaning open. The return
            // value is the total list count, including any ids the caller passed in. The hierarchy
            // is assumed to have no cycles.
            if (aPotomci == null)
            {
                aPotomci = new List<int>();
            }

            string sql = $@"SELECT id_pracmist FROM prac_mist WHERE id_predka = {aIdPracMist}" +
                         @" AND (datum_od <= " + aKDatu.ValueToString() + " OR datum_od IS NULL)" +
                         @" AND (datum_do >= " + aKDatu.ValueToString() + " OR datum_do IS NULL)";

            List<int> pomocList = SqlPrikaz.ExecuteScalarList<int>(sql, 0);

            foreach (int id in pomocList)
            {
                aPotomci.Add(id);
                GetDedenaPM(id, ref aPotomci, aKDatu);
            }

            return aPotomci.Count;
        }

        /// <summary>
        /// Přidá do slovníku data pro úlohu na pozadí, pokud tam ještě nejsou.
        /// </summary>
        /// <param name="aSeznam">Slovník.</param>
        /// <param name="aIdDbarch">ID dbarch</param>
        /// <param name="aIdBudZmeny">ID budouci_zmeny.</param>
        /// <param name="aIdPracmist">ID pracovní místo.</param>
        /// <param name="aIdAtrib">Hodnota prac_mist_atrib.id, nebo prac_postup.id.</param>
        /// <param name="aDatum">Změna od data.</param>
        /// <param name="aOsCislo">Osobní číslo zaměstnance.</param>
        /// <param name="aCisloPom">Číslo poměru.</param>
        /// <param name="aZdrojZmeny">Zdroj změny.</param>
        private void AddToDictionary(Dictionary<string, BGTaskData> aSeznam, int aIdDbarch, int aIdBudZmeny, int aIdPracmist,
            int aIdAtrib, DateTime aDatum, decimal aOsCislo, short aCisloPom, EZdrojZmeny aZdrojZmeny)
        {
            // Example: workplace 120, employee 1234, relationship 1 gives "120_<ddMMyyyy>_1234_1".
            // OsCislo is formatted with F0, so it is rounded to a whole number. The key ignores
            // the source, IdDbarch and IdAtrib, so the same person, workplace and day from two
            // sources yields one task, and the first caller's data stays.
            string key = $@"{aIdPracmist}_{aDatum:ddMMyyyy}_{aOsCislo:F0}_{aCisloPom}";

            if (!aSeznam.ContainsKey(key))
            {
                BGTaskData data = new BGTaskData
                {
                    IdDbarch = aIdDbarch,
                    IdBudZmeny = aIdBudZmeny,
                    IdPracMist = aIdPracmist,
                    IdAtrib = aIdAtrib,
                    Datum = aDatum,
                    OsCislo = aOsCislo,
                    CisloPom = aCisloPom,
                    ZdrojZmeny = aZdrojZmeny
                };

                aSeznam.Add(key, data);
            }
        }

        /// <summary>
        /// Přidá dictionary pomocí funkce AddToDictionary().
        /// Zpracování až v ze změny tabulky prac_mist_atrib.
        /// </summary>
        /// <param name="aDatOd">Změny provedeny od.</param>
        /// <param name="aDatDo">Změny provedeny do.</param>
        /// <param name="aCasOd">Čas. Časovou hranici změn.</param>
        /// <param name="aCasDo">Čas. Časovou hranici změn.</param>
        /// <param name="aBGTaskList">Dictionary. Seznam záznamů k přidání.</param>
        private void GetData_ZmenaVlastnostiPM2(DateTime aDatOd, DateTime aDatDo, string aCasOd, string aCasDo,
            ref Dictionary<string, BGTaskData> aBGTaskList)
        {
            // Collects workplace-attribute changes from three places. First, attribute rows whose
            // validity starts in the window. Second, rows whose validity ends in the window, which
            // take effect the next day. Third, dbarch change records. The occurrences are then
            // extended to descendant workplaces, and each active employment relationship there is
            // added to the dictionary.
            List<short> cisAtributuList = _cisAtributuList;

            if (cisAtributuList == null || cisAtributuList.Count == 0)
            {
                return;
            }

            // Example: codes 3, 7 and 12 give "3,7,12" for the IN clauses below.
            string zahrnoutSeznamAtrib = string.Join(",", cisAtributuList);

            // Seznam výskytů

            List<PracMistAtrib> pracMistAtribList = new List<PracMistAtrib>();

            // The lower bound is exclusive and the upper bound inclusive, both on dates only. Rows
            // whose id_pracmist reads as 0 (a null also defaults to 0) are skipped. Only the first
            // row per workplace and date is kept.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                       $@"SELECT id, id_pracmist, platnost_od FROM prac_mist_atrib WHERE cis_atributu IN ({zahrnoutSeznamAtrib}) AND platnost_od IS NOT NULL" +
                       $@" AND platnost_od > {aDatOd.ValueToString()} AND platnost_od <= {aDatDo.ValueToString()}"))
            {
                while (dr.Read())
                {
                    int id = dr.GetInt32("id", 0);
                    int idPracmist = dr.GetInt32("id_pracmist", 0);
                    DateTime platnostOd = dr.GetDateTime("platnost_od", DateTime.MinValue);

                    if (idPracmist != 0)
                    {
                        PracMistAtrib pmAtrib = new PracMistAtrib
                        {
                            IdPracMist = idPracmist,
                            IdAtrib = id,
                            ZmenaOd = platnostOd,
                            IdDbarch = 0
                        };

                        if (!pracMistAtribList.Exists(x => x.IdPracMist == pmAtrib.IdPracMist && x.ZmenaOd == pmAtrib.ZmenaOd))
                        {
                            pracMistAtribList.Add(pmAtrib);
                        }
                    }
                }
            }

            // A validity ending on day X is treated as a change starting on day X+1. It is kept
            // only if no other row of the same attribute for that workplace starts exactly on X+1,
            // and only if no occurrence for that workplace and date is already listed.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                       $@"SELECT id, id_pracmist, cis_atributu, platnost_do FROM prac_mist_atrib WHERE cis_atributu IN ({zahrnoutSeznamAtrib}) AND platnost_do IS NOT NULL" +
                       $@" AND platnost_do > {aDatOd.ValueToString()} AND platnost_do <= {aDatDo.ValueToString()}"))
            {
                while (dr.Read())
                {
                    int id = dr.GetInt32("id", 0);
                    int idPracmist = dr.GetInt32("id_pracmist", 0);
                    short cisAtributu = dr.GetInt16("cis_atributu", 0);
                    DateTime platnostDo = dr.GetDateTime("platnost_do", DateTime.MaxValue);

                    if (idPracmist != 0)
                    {
                        PracMistAtrib pmAtrib = new PracMistAtrib
                        {
                            IdPracMist = idPracmist,
                            IdAtrib = id,
                            ZmenaOd = platnostDo.AddDays(1),
                            IdDbarch = 0
                        };

                        // Před přidáním to nesmí existovat - existuje-li nemusí to být ta poslední změna vždy.

                        if (!ExistujeNavaznyZaznamAtributu(idPracmist, cisAtributu, id, pmAtrib.ZmenaOd) && !pracMistAtribList.Exists(x => x.IdPracMist == pmAtrib.IdPracMist && x.ZmenaOd == pmAtrib.ZmenaOd))
                        {
                            pracMistAtribList.Add(pmAtrib);
                        }
                    }
                }
            }

            // When Specifikum03 is "1", the narrower dbarch query below is used.
            bool tiskoutDilci = (DataInfo.TaskParameters.Specifikum03 == "1");
            string zahrnoutSeznamAtrib2 = string.Empty;

            // Example: codes 3 and 7 give "podminka LIKE '%cis_atributu=3 %' OR podminka LIKE
            // '%cis_atributu=7 %'".
            for (int i = 0; i < cisAtributuList.Count; i++)
            {
                short item = cisAtributuList[i];

                if (i > 0)
                {
                    zahrnoutSeznamAtrib2 += " OR ";
                }

                // Mezera za hodnotou zajistí, že např. cis_atributu=99 nevyhoví záznamu s cis_atributu=990.
                zahrnoutSeznamAtrib2 += $@"podminka LIKE '%cis_atributu={item} %'";
            }

            // Seznam změn
            string sqlAtrZmena = string.Empty;

            // With the flag set, only inserts and deletes of attribute rows and updates of
            // platnost_do are read. Without it, any insert, update or delete of an attribute row
            // counts, plus every update of prac_mist_atrblob. The blob rows are not filtered by
            // attribute in SQL; that check is done later. In both variants the window is inclusive
            // at both ends and compares date plus the HH:mm:ss time string.
            if (tiskoutDilci)
            {
                sqlAtrZmena =
                    "SELECT id, tabulka, druh_zmeny, sloupec, podminka, datum_zmeny FROM dbarch " +
                    $@" WHERE ( (tabulka = 'prac_mist_atrib' AND druh_zmeny IN ('I', 'D') AND ({zahrnoutSeznamAtrib2})) OR (tabulka = 'prac_mist_atrib' AND druh_zmeny IN ('U') AND sloupec = 'platnost_do' AND ({zahrnoutSeznamAtrib2})) )" +
                    @" AND (datum_zmeny > " + aDatOd.ValueToString() + " OR (datum_zmeny = " + aDatOd.ValueToString() + $@" AND cas_zmeny >= '{aCasOd}'))" +
                    @" AND (datum_zmeny < " + aDatDo.ValueToString() + " OR (datum_zmeny = " + aDatDo.ValueToString() + $@" AND cas_zmeny <= '{aCasDo}'))";
            }
            else
            {
                sqlAtrZmena = "SELECT id, tabulka, druh_zmeny, sloupec, podminka, datum_zmeny FROM dbarch " +
                              $@" WHERE ( (tabulka = 'prac_mist_atrib' AND druh_zmeny IN ('I', 'U', 'D') AND ({zahrnoutSeznamAtrib2})) OR (tabulka = 'prac_mist_atrblob' AND druh_zmeny IN ('U')) )" +
                              @" AND (datum_zmeny > " + aDatOd.ValueToString() + " OR (datum_zmeny = " + aDatOd.ValueToString() + $@" AND cas_zmeny >= '{aCasOd}'))" +
                              @" AND (datum_zmeny < " + aDatDo.ValueToString() + " OR (datum_zmeny = " + aDatDo.ValueToString() + $@" AND cas_zmeny <= '{aCasDo}'))";
            }

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlAtrZmena))
            {
                while (dr.Read())
                {
                    // DBARCH.
                    int idDbarch = dr.GetInt32("id", 0);
                    string tabulka = dr.GetString("tabulka", true);
                    string podminka = dr.GetString("podminka", true);
                    string druhZmeny = dr.GetString("druh_zmeny", true);
                    string sloupec = dr.GetString("sloupec", true);
                    DateTime datumZmeny = dr.GetDateTime("datum_zmeny", DateTime.MinValue);
                    // podminka is split on spaces, and the first part containing "id=" is taken
                    // with that text removed. "id=55 cis_atributu=3 " yields "55". If no number
                    // can be parsed, the whole dbarch record is ignored.
                    string idSlozka = podminka.Split(' ').Where(x => x.IndexOf("id=") >= 0).FirstOrDefault()
                        ?.Replace("id=", "");
                    int idPracmist = 0;
                    int idAtrib = 0;

                    if (int.TryParse(idSlozka, out idAtrib))
                    {
                        DateTime zmenaOd = datumZmeny;
                        bool zpracovat = false;

                        // Od data je v prac_mist_atrib do 'platnost_od'.
                        if (druhZmeny == "I" || druhZmeny == "U")
                        {
                            // For inserts and updates, the current attribute row is read back. If
                            // it no longer exists, zpracovat stays false and nothing is added.
                            // Each continue inside this block skips to the next dbarch record and
                            // disposes dr2.
                            using (IDataReader dr2 = SqlPrikaz.ExecuteReader(
                                       $"SELECT id_pracmist, cis_atributu, platnost_od, platnost_do, hodnota FROM prac_mist_atrib WHERE id = {idSlozka}"))
                            {
                                if (dr2.Read())
                                {
                                    zpracovat = true;
                                    idPracmist = dr2.GetInt32("id_pracmist", 0);
                                    short cisAtributu = dr2.GetInt16("cis_atributu", 0);
                                    DateTime? platnostOd = dr2.GetDateTime("platnost_od");
                                    DateTime? platnostDo = dr2.GetDateTime("platnost_do");
                                    string hodnota = dr2.GetString("hodnota", true);

                                    // Blob updates are not filtered by attribute in SQL, so the
                                    // attribute code of the linked row is checked against the
                                    // flagged list here.
                                    if (tabulka == "prac_mist_atrblob")
                                    {
                                        if (!cisAtributuList.Contains(cisAtributu))
                                        {
                                            continue;
                                        }
                                    }

                                    // The effective date defaults to the row's platnost_od, or to
                                    // the change date when platnost_od is empty. Rows whose
                                    // validity starts after the window's lower bound are skipped
                                    // in this part.
                                    if (platnostOd == null)
                                    {
                                        zmenaOd = datumZmeny;
                                    }
                                    else
                                    {
                                        if (platnostOd > aDatOd)
                                        {
                                            continue;
                                        }

                                        zmenaOd = (DateTime) platnostOd;
                                    }

                                    // U Insertu nemusím vyhledávat žádný další záznam.
                                    if (druhZmeny == "I")
                                    {
                                        // U Insertu nemusím vyhledávat žádný další záznam, pokud je hodnota prázdná.
                                        // Prázdné hodnoty nepovažují za 'informaci'.
                                        if (string.IsNullOrEmpty(hodnota))
                                        {
                                            continue;
                                        }
                                    }

                                    // Update musím, zjistit, zda jsou možnosti, že je v minulosti akcí:
                                    // Od data je dáno  skutečně to, co je v 'platnost_od'', ale k této hodnotě se musí najít info, zda od té doby nedošlo k platnost_do.
                                    // Pokud platnost_do neexistuje, bere se to původní datum změny = datum Updatu. (Pak se tady nebude vyhledávat nic dalšího).
                                    // Pokud platnost_do existuje, vyhledat změny s vybraným id_atrib, které NEMAJÍ (pokud mají datum lonemsiace-1?) (jejich 'platnost_do'ROVNOU null)
                                    // Jestliže takové záznamy nejsou, bere se platnost_od.
                                    // Jestize takové záznamy jsou, bere se max(platnost_do)+1 tedy to pro výstup, že se hodnodnota změnila.

                                    if (druhZmeny == "U")
                                    {
                                        // An end date set inside the window takes effect the
                                        // following day. For example, an end on day X gives X+1.
                                        // The record is skipped when the end lies after the
                                        // window, or when another row of the same attribute
                                        // already starts on X+1.
                                        if (sloupec == "platnost_do" && (platnostDo != null))
                                        {
                                            if (platnostDo > aDatDo)
                                            {
                                                continue;
                                            }

                                            zmenaOd = ((DateTime) platnostDo).AddDays(1);

                                            if (ExistujeNavaznyZaznamAtributu(idPracmist, cisAtributu, idAtrib, zmenaOd))
                                            {
                                                continue;
                                            }
                                        }

                                        // A cleared end date is dated from platnost_od when
                                        // present, otherwise from the change date.
                                        if (sloupec == "platnost_do" && (platnostDo == null))
                                        {
                                            if (platnostOd != null)
                                            {
                                                zmenaOd = (DateTime) platnostOd;
                                            }
                                            else
                                            {
                                                zmenaOd = datumZmeny;
                                            }
                                        }

                                        // For value or description edits, the later of platnost_od
                                        // and the change date is used. Updates of any other column
                                        // keep the date chosen above.
                                        if (sloupec == "hodnota" || sloupec == "popis")
                                        {
                                            // Is dat od zapsaném v prac_mist_atrib.
                                            // Pokud není bere se max(platnost_od, datumZmeny).

                                            if (platnostOd != null)
                                            {
                                                if (platnostOd > datumZmeny)
                                                {
                                                    zmenaOd = (DateTime) platnostOd;
                                                }
                                                else
                                                {
                                                    zmenaOd = datumZmeny;
                                                }
                                            }
                                            else
                                            {
                                                zmenaOd = datumZmeny;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Deleted rows can no longer be read, so the workplace is taken from the
                        // "id_pracmist=" part of podminka. The change date is the effective date.
                        // Without that part nothing is added.
                        if (druhZmeny == "D")
                        {
                            string idSlozka2 = podminka.Split(' ').Where(x => x.IndexOf("id_pracmist=") >= 0).FirstOrDefault()?.Replace("id_pracmist=", "");

                            if (int.TryParse(idSlozka2, out idPracmist))
                            {
                                zpracovat = true;
                                zmenaOd = datumZmeny;
                            }
                        }

                        if (zpracovat)
                        {
                            PracMistAtrib pmAtrib = new PracMistAtrib
                            {
                                IdPracMist = idPracmist,
                                ZmenaOd = zmenaOd,
                                IdDbarch = idDbarch,
                                IdAtrib = idAtrib
                            };

                            if (pmAtrib.IdAtrib == 0)
                            {
                                int i;
                                int.TryParse(idSlozka, out i);
                                pmAtrib.IdAtrib = i;
                            }

                            // Před přidáním to nesmí existovat - existuje-li nemusí to být ta poslední změna vždy.
                            if (!pracMistAtribList.Exists(x => x.IdPracMist == pmAtrib.IdPracMist && x.ZmenaOd == pmAtrib.ZmenaOd))
                            {
                                pracMistAtribList.Add(pmAtrib);
                            }
                        }
                    }
                }
            }

            // Seznam zpracovávaných pracMistAtrib rozšíří o podřízená pracovní místa.
            int count = pracMistAtribList.Count;

            // count is taken before the loop, so descendants added here are not expanded again.
            // GetDedenaPM already returns the whole subtree. Each descendant inherits the parent's
            // attribute id, date and dbarch id.
            for (int i = 0; i < count; i++)
            {
                PracMistAtrib pmAtrib = pracMistAtribList[i];
                List<int> potomci = new List<int>();
                GetDedenaPM(pmAtrib.IdPracMist, ref potomci, pmAtrib.ZmenaOd);

                foreach (int potomek in potomci)
                {
                    PracMistAtrib pmAtribPotomek = new PracMistAtrib
                    {
                        IdPracMist = potomek,
                        IdAtrib = pmAtrib.IdAtrib,
                        ZmenaOd = pmAtrib.ZmenaOd,
                        IdDbarch = pmAtrib.IdDbarch
                    };

                    // Před přidáním to nesmí existovat - existuje-li nemusí to být ta poslední změna vždy.
                    if (!pracMistAtribList.Exists(x => x.IdPracMist == pmAtribPotomek.IdPracMist && x.ZmenaOd == pmAtribPotomek.ZmenaOd))
                    {
                        pracMistAtribList.Add(pmAtribPotomek);
                    }
                }
            }

            // Naplnění BG tasks na základě pouze daného pracovního místa a data od
            // Naplnění pro pracovní místo
            foreach (PracMistAtrib pmAtrib in pracMistAtribList)
            {
                // Every employment relationship assigned to the workplace on the change date is
                // checked with PlanostPomeru. Those that pass are queued with IdBudZmeny 0.
                foreach (StrPracPom str in Prac_pom.GetPomeryPodleMista(pmAtrib.IdPracMist, pmAtrib.ZmenaOd))
                {
                    if (Prac_pom.PlanostPomeru(str.OsCislo, str.CisloPom, pmAtrib.ZmenaOd))
                    {
                        AddToDictionary(aBGTaskList, pmAtrib.IdDbarch, 0, pmAtrib.IdPracMist, pmAtrib.IdAtrib, pmAtrib.ZmenaOd, str.OsCislo, str.CisloPom, EZdrojZmeny.ZmenaVlastnostiPM);
                    }
                }
            }
        }


        /// <summary>
        /// Přidá dictionary pomocí funkce AddToDictionary().
        /// Zpracování až v ze změny tabulky prac_pom při vkládání pracovního poměru.
        /// </summary>
        /// <param name="aDatOd">Změny provedeny od.</param>
        /// <param name="aDatDo">Změny provedeny do.</param>
        /// <param name="aCasOd">Čas. Časovou hranici změn.</param>
        /// <param name="aCasDo">Čas. Časovou hranici změn.</param>
        /// <param name="aBGTaskList">Dictionary. Seznam záznamů k přidání.</param>
        private void GetData_NovyPracPom(DateTime aDatOd, DateTime aDatDo, string aCasOd, string aCasDo,
            ref Dictionary<string, BGTaskData> aBGTaskList)
        {
            using IDataReader dr = SqlPrikaz.ExecuteReader(
                $@"SELECT os_cislo, cislo_pom, id_pracmist, datum_nastupu FROM prac_pom WHERE datum_nastupu > " +
                aDatOd.ValueToString() + " AND datum_nastupu <= " + aDatDo.ValueToString());
            // Relationships whose datum_nastupu falls after aDatOd and up to aDatDo are read, by
            // date only. A null cislo_pom becomes -1, and a null workplace skips the row. A row is
            // queued only when its workplace has a flagged attribute (checked as of today) and
            // PlanostPomeru accepts it on the start date.
            while (dr.Read())
            {
                DateTime datumNastupu = dr.GetDateTime("datum_nastupu", DateTime.MinValue);
                decimal osCislo = dr.GetDecimal("os_cislo", decimal.Zero);
                short cisloPom = dr.GetInt16("cislo_pom", -1);
                int? idPracMist = dr.GetInt32("id_pracmist");

                if (idPracMist != null && AtribtyZahrnutyDoNaplnPrace((int) idPracMist, _cisAtributuList) && Prac_pom.PlanostPomeru(osCislo, cisloPom, datumNastupu))
                {
                    AddToDictionary(aBGTaskList, 0, 0, (int) idPracMist, 0, datumNastupu, osCislo, cisloPom, EZdrojZmeny.NovyPracPom);
                }
            }
        }

        /// <summary>
        /// Přidá dictionary pomocí funkce AddToDictionary().
        /// Zpracování až v ze změny tabulky prac_pom při vkládání pracovního poměru.
        /// </summary>
        /// <param name="aDatOd">Změny provedeny od.</param>
        /// <param name="aDatDo">Změny provedeny do.</param>
        /// <param name="aCasOd">Čas. Časovou hranici změn.</param>
        /// <param name="aCasDo">Čas. Časovou hranici změn.</param>
        /// <param name="aBGTaskList">Dictionary. Seznam záznamů k přidání.</param>
        private void GetData_ZmenaPracPom(DateTime aDatOd, DateTime aDatDo, string aCasOd, string aCasDo,
            ref Dictionary<string, BGTaskData> aBGTaskList)
        {
            using IDataReader dr = SqlPrikaz.ExecuteReader($@"SELECT id, datum_zmeny, v_obdobi, os_cislo, cislo_pom, new_hodnota FROM dbarch" + 
                                                           $@" WHERE tabulka = 'prac_pom' AND druh_zmeny = 'U' AND sloupec = 'id_pracmist' AND zdroj_zmeny IN ('DW', 'SC') AND (datum_zmeny > " + 
                                                        aDatOd.ValueToString() + @" OR (datum_zmeny = " + aDatOd.ValueToString() + $@" AND cas_zmeny >= '{aCasOd}')) AND" +
                                                        $@" (datum_zmeny < " + aDatDo.ValueToString() + @" OR (datum_zmeny = " + aDatDo.ValueToString() + $@" AND cas_zmeny <= '{aCasDo}'))");
            // Reads logged updates of prac_pom.id_pracmist coming from sources DW or SC inside the
            // inclusive date-and-time window. The date used is v_obdobi, not datum_zmeny.
            // new_hodnota holds the new workplace id; non-numeric values are skipped.
            while (dr.Read())
            {
                int dbid = dr.GetInt32("id", 0);
                DateTime datumZmeny = dr.GetDateTime("v_obdobi", DateTime.MinValue);
                decimal osCislo = dr.GetDecimal("os_cislo", decimal.Zero);
                short cisloPom = dr.GetInt16("cislo_pom", -1);
                string hodnota = dr.GetString("new_hodnota", true);
                int idPracmist = 0;

                if (int.TryParse(hodnota, out idPracmist))
                {
                    if (AtribtyZahrnutyDoNaplnPrace(idPracmist, _cisAtributuList) && Prac_pom.PlanostPomeru(osCislo, cisloPom, datumZmeny))
                    {
                        // Vzhledem k tomu, že se jedná o nový záznam v prac_pom, tak v Update se může jednat pouze o přeřazení a nepřípustné období je z historie.
                        // Avšak přeřazení může být provedeno výpočtovou úlohou, aniž by se to muselo projevit do sestavy (je to už dávno známo).
                        // Tedy musím znovu zkontrolovat, zda je přeřazení v aktuálním období - existuje - jestli ne, nezpracovávám ho!

                        string sql = "SELECT COUNT(*) FROM prac_pom WHERE id_pracmist = @id_pracmist AND os_cislo = @os_cislo";
                        // Counts current prac_pom rows for this employee and workplace. The
                        // relationship number is not part of the check. When the count is zero,
                        // the reassignment is not queued.
                        var prikaz = new ParametryPrikazu
                        {
                            new VelmeZo("os_cislo", osCislo),
                            new VelmeZo("id_pracmist", idPracmist)
                        };

                        int pocet = SqlPrikaz.ExecuteScalarInt32(sql, prikaz, 0);

                        if (pocet != 0)
                        {
                            AddToDictionary(aBGTaskList, dbid, 0, idPracmist, 0, datumZmeny, osCislo, cisloPom, EZdrojZmeny.ZmenaPracPom);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Přidá dictionary pomocí funkce AddToDictionary().
        /// Zpracování ze změn pracovního postupu (timer_data, prac_postup).
        /// </summary>
        /// <param name="aDatOd">Změny provedeny od.</param>
        /// <param name="aDatDo">Změny provedeny do.</param>
        /// <param name="aCasOd">Čas. Časovou hranici změn.</param>
        /// <param name="aCasDo">Čas. Časovou hranici změn.</param>
        /// <param name="aBGTaskList">Dictionary. Seznam záznamů k přidání.</param>
        private void GetData_ZmenaPracPostup(DateTime aDatOd, DateTime aDatDo, string aCasOd, string aCasDo,
            ref Dictionary<string, BGTaskData> aBGTaskList)
        {
            // The window bounds are joined into "yyyy-MM-dd HH:mm:ss" strings for comparison with
            // timer_data.pridano. For example, a bound of 07:30:15 on the start date gives
            // "<yyyy-MM-dd> 07:30:15".
            string aDatOdCas = aDatOd.ToString("yyyy-MM-dd") + " " + aCasOd;
            string aDatDoCas = aDatDo.ToString("yyyy-MM-dd") + " " + aCasDo;

            // First pass: timer_data entries for the id_pracmist item added inside the window and
            // already valid by aDatDo. Each needs a numeric workplace id, a flagged attribute,
            // PlanostPomeru and a matching work-procedure row on its plati_od before it is queued.
            using (IDataReader dr = SqlPrikaz.ExecuteReader
                   ($@"SELECT td.id_budzmeny, td.hodnota, td.plati_od, td.os_cislo, td.cislo_pom
                                FROM timer_data td, timer_sez ts
                                WHERE td.id = ts.id
                                AND ts.polozka = 'id_pracmist'
                                AND td.pridano > {aDatOdCas.ValueToString()}
                                AND td.pridano <= {aDatDoCas.ValueToString()}
                                AND td.plati_od <= {aDatDo.ValueToString()}"))
            {
                while (dr.Read())
                {
                    int idBudZmeny = dr.GetInt32("id_budzmeny", 0);
                    string hodnota = dr.GetString("hodnota", true);
                    DateTime datumZmeny = dr.GetDateTime("plati_od", DateTime.MinValue);
                    decimal osCislo = dr.GetDecimal("os_cislo", decimal.Zero);
                    short cisloPom = dr.GetInt16("cislo_pom", -1);
                    int idPracmist = 0;

                    if (int.TryParse(hodnota, out idPracmist))
                    {
                        if (AtribtyZahrnutyDoNaplnPrace(idPracmist, _cisAtributuList) && Prac_pom.PlanostPomeru(osCislo, cisloPom, datumZmeny))
                        {
                            if (JeVPracovnimPostupu(idPracmist, osCislo, cisloPom, datumZmeny))
                            {
                                AddToDictionary(aBGTaskList, 0, idBudZmeny, idPracmist, 0, datumZmeny, osCislo, cisloPom, EZdrojZmeny.ZmenaPracPostup);
                            }
                        }
                    }
                }
            }
            
            // Přeběhla změna mezi 2 dny, nutno dopočítat timer_data.plati_od pro aDatDo
            if (aDatOd.Date != aDatDo.Date)
            {
                // Second pass, run only when the window spans more than one day. It picks up
                // entries that became valid after aDatOd and by aDatDo, whenever they were added.
                // Duplicates of the first pass collapse in AddToDictionary.
                using (IDataReader dr = SqlPrikaz.ExecuteReader
                       ($@"SELECT td.id_budzmeny, td.hodnota, td.plati_od, td.os_cislo, td.cislo_pom
                             FROM timer_data td, timer_sez ts
                             WHERE td.id = ts.id
                             AND ts.polozka = 'id_pracmist'
                             AND td.plati_od > {aDatOd.ValueToString()}
                             AND td.plati_od <= {aDatDo.ValueToString()}"))
                {
                    while (dr.Read())
                    {
                        int idBudZmeny = dr.GetInt32("id_budzmeny", 0);
                        string hodnota = dr.GetString("hodnota", true);
                        DateTime datumZmeny = dr.GetDateTime("plati_od", DateTime.MinValue);
                        decimal osCislo = dr.GetDecimal("os_cislo", decimal.Zero);
                        short cisloPom = dr.GetInt16("cislo_pom", -1);

                        int idPracmist = 0;
                        if (int.TryParse(hodnota, out idPracmist))
                        {
                            if (AtribtyZahrnutyDoNaplnPrace(idPracmist, _cisAtributuList) && Prac_pom.PlanostPomeru(osCislo, cisloPom, datumZmeny))
                            {
                                if (JeVPracovnimPostupu(idPracmist, osCislo, cisloPom, datumZmeny))
                                {
                                    AddToDictionary(aBGTaskList, 0, idBudZmeny, idPracmist, 0, datumZmeny, osCislo, cisloPom, EZdrojZmeny.ZmenaPracPostup);
                                }
                            }
                        }
                    }
                }
            }

            // SC - Změna v SprSadreni - může ovlivnit prac_postup.platnost_do.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(
                       $@"SELECT id, podminka, old_hodnota, v_obdobi FROM dbarch
                             WHERE tabulka = 'prac_postup'
                             AND sloupec = 'platnost_do'
                             AND druh_zmeny = 'U'
                             AND zdroj_zmeny = 'SC'
                             AND (new_hodnota = '' OR new_hodnota IS NULL)
                             AND (datum_zmeny < {aDatDo.ValueToString()} OR (datum_zmeny = {aDatDo.ValueToString()} AND cas_zmeny <= '{aCasDo}'))
                             AND (datum_zmeny > {aDatOd.ValueToString()} OR (datum_zmeny = {aDatOd.ValueToString()} AND cas_zmeny >= '{aCasOd}'))"))
            {
                // Third pass: SC updates that cleared prac_postup.platnost_do inside the window. A
                // record is skipped when the previous end date parses to aDatDo or later. An
                // unparsable previous value does not skip it.
                while (dr.Read())
                {
                    int dbid = dr.GetInt32("id", 0);
                    string where = dr.GetString("podminka", true);
                    DateTime datumZmeny = dr.GetDateTime("v_obdobi", DateTime.MinValue);
                    DateTime d;
                    if (DateTime.TryParse(dr.GetString("old_hodnota"), out d))
                    {
                        if (d >= aDatDo)
                        {
                            continue;
                        }
                    }

                    // The logged podminka is used as the WHERE clause to find the procedure row,
                    // and only the first matching row is read. The row is queued with the
                    // procedure's platnost_od as the date and the dbarch id, provided that date is
                    // before aDatDo and the same three checks as above pass.
                    using (IDataReader dr2 = SqlPrikaz.ExecuteReader
                           ($"SELECT id_pracmist, os_cislo, cislo_pom, platnost_od FROM prac_postup WHERE {where}"))
                    {
                        if (dr2.Read())
                        {
                            int idPracmist = dr2.GetInt32("id_pracmist", 0);
                            decimal osCislo = dr2.GetDecimal("os_cislo", decimal.Zero);
                            short cisloPom = dr2.GetInt16("cislo_pom", -1);
                            DateTime platnostOd = dr2.GetDateTime("platnost_od", DateTime.MinValue);

                            if (platnostOd >= aDatDo)
                            {
                                continue;
                            }

                            if (!AtribtyZahrnutyDoNaplnPrace(idPracmist, _cisAtributuList))
                            {
                                continue;
                            }

                            if (!Prac_pom.PlanostPomeru(osCislo, cisloPom, platnostOd))
                            {
                                continue;
                            }

                            if (!JeVPracovnimPostupu(idPracmist, osCislo, cisloPom, platnostOd))
                            {
                                continue;
                            }

                            AddToDictionary(aBGTaskList, dbid, 0, idPracmist, 0, platnostOd, osCislo, cisloPom, EZdrojZmeny.ZmenaPracPostup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vrací, zda se existuje další záznam v prac_mist_atrib dle zadaných kritérií.
        /// </summary>
        /// <param name="aIdPracMist">ID pracovního místa.</param>
        /// <param name="aCisAtributu">Cis_atributu.</param>
        /// <param name="aIdAtrib">prac_mist_atrib.id, který se nemá hledat.</param>
        /// <param name="aPlatnostOd">prac_mist_atrib.platnost_od, která se má hledat.</param>
        /// <returns>True = existuje.</returns>
        private bool ExistujeNavaznyZaznamAtributu(int aIdPracMist, short aCisAtributu, int aIdAtrib, DateTime aPlatnostOd)
        {
            // Counts rows of the same workplace and attribute, other than aIdAtrib, that start
            // exactly on aPlatnostOd. Callers pass the day after an end date, so true means the
            // attribute continues without a gap.
            string sql =
                "SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = @id_pracmist AND cis_atributu = @cis_atributu AND id <> @id AND platnost_od = @platnost_od";

            var prikaz = new ParametryPrikazu
            {
                new VelmeZo("id_pracmist", aIdPracMist),
                new VelmeZo("cis_atributu", aCisAtributu),
                new VelmeZo("id", aIdAtrib),
                new VelmeZo("platnost_od", aPlatnostOd)
            };

            return SqlPrikaz.ExecuteScalarInt32(sql, prikaz, 0) > 0;
        }

        /// <summary>
        /// Přítomnost pracovního poměru pracovníka v pracovním postupu na pracovním místě k datu.
        /// Může se použít pro kontrolu přítomnosti pracovníka na pracovním místě.
        /// </summary>
        /// <param name="aIdPracMist">ID pracovního místa.</param>
        /// <param name="aOsCislo">Osobní číslo zaměstnance.</param>
        /// <param name="aCisloPom">Číslo poměru zaměstnance.</param>
        /// <param name="aDatum">Platnost pracovního postupu k datu.</param>
        /// <returns>True = přítomnost existuje k datu.</returns>
        private bool JeVPracovnimPostupu(int aIdPracMist, decimal aOsCislo, short aCisloPom, DateTime aDatum)
        {
            // The date must lie within the procedure row's validity, both bounds inclusive, with
            // an empty end meaning open-ended. All four values are passed as command parameters.
            string sql =
                "SELECT COUNT(*) FROM prac_postup WHERE id_pracmist = @id_pracmist AND os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND platnost_od <= @datum AND (platnost_do >= @datum OR platnost_do IS NULL)";

            var prikaz = new ParametryPrikazu
            {
                new VelmeZo("id_pracmist", aIdPracMist),
                new VelmeZo("os_cislo", aOsCislo),
                new VelmeZo("cislo_pom", aCisloPom),
                new VelmeZo("datum", aDatum)
            };

            return SqlPrikaz.ExecuteScalarInt32(sql, prikaz, 0) > 0;
        }

        /// <summary>
        /// Kontroluje, zda prac_mist_atrib.cis_atributu existuje v seznamu atributů, resp. v prac_mist_atrib.
        /// </summary>
        /// <param name="aIdPracMist">ID prac_mist_atrib.id_prac_mist.</param>
        /// <param name="aCisAtributuList">Seznam prac_mist_atrib.cis_atributu.</param>
        /// <returns>True = je v seznamu.</returns>
        private bool AtribtyZahrnutyDoNaplnPrace(int aIdPracMist, List<short> aCisAtributuList)
        {
            // Loads the flagged attributes for one workplace as of today, not as of the change
            // date. The result is true when at least one flagged attribute is found for the
            // workplace.
            AlriDor.PracovniMista.PracMistAtrib pm = new AlriDor.PracovniMista.PracMistAtrib(new List<int> { aIdPracMist }, aCisAtributuList, null, DateTime.Today, null, false);

            return pm.AtributyList.Count > 0;
        }
    }
}
