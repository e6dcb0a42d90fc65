/*
 * Sends payslip notifications by e-mail. When the core timer fires, CoreTimer_Elapsed stops it,
 * clears leftover temp files, runs Proccess, clears again and restarts the timer. Proccess loads
 * today's message IDs for this notification type, reads once whether payslips arrive as PDF or
 * XPS, and hands each message that has a body blob to ProcessVl. ProcessVl loads each attachment's
 * payslip blob, then either checks the PDF's security code or converts the XPS to PDF with an
 * external converter in a per-process temp folder. It may add a password, sends one mail and
 * updates the notification and archive rows. Temp files to delete are gathered in a static list
 * shared by all instances, which CleanTempFiles works through before it removes the temp folder.
 */
using AlriDor.Zpravy;
using AlriDor.AS.ASClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriDor.Data;
using AlriDor.Dokument;
using iTextSharp.text.pdf;
using iTextSharp.text;
using AlriDor.Funkce;
using System.Diagnostics;
using System.Threading;
using static ASServer.N001_VyplatniListek;

namespace ASServer
{
    public class N001_VyplatniListek : Notif_vypllistek, INotifImplementedToAS
    {
        /// <summary>
        /// Cached temp folder path with a trailing backslash. Empty means the folder has not been
        /// set up yet, or DeleteTempDirectory has removed it, so the next TempPath read builds it
        /// again.
        /// </summary>
        internal static string _tempPath = string.Empty;

        /// <summary>
        /// Paths to delete on the next CleanTempFiles. The list is static, so every instance shares
        /// it. After each cleanup it holds only the files whose deletion failed, and those are
        /// tried again next time.
        /// </summary>
        static List<string> _filenames_to_remove = new List<string>();

        /// <summary>
        /// Set at the start of each Proccess run by GetTypVL and read by ProcessVl for every
        /// message in that run. A configuration change therefore takes effect on the next run.
        /// </summary>
        private ETypVL _typVL;

        /// <summary>
        /// Tmeplate data
        /// </summary>
        [Serializable]
        public class ASNotif
        {
            /// <summary>
            /// Filled from the notification body's XML by _GetVlData. ProcessVl requires ASOsCislo
            /// to equal the notification's Os_Cislo, and passes ASNazevBlobu, ASOsCislo and
            /// ASIdPodniku to the PDF security check.
            /// </summary>
            public string ASTelo;
            public string ASPredmet;
            public string ASHeslo;
            public string ASEmail;
            public int ASIDBlobu;
            public string ASNazevBlobu;
            public int ASIDNapovedy;
            public string ASNazevNapovedy;
            public decimal ASOsCislo;
            public int ASIdPodniku;
        }

        /// <summary>
        /// Value 0 matters: when Enum.TryParse in GetTypVL fails, its out value is 0, so unknown
        /// configuration text falls back to XPS. Numeric text such as "1" also parses, to PDF.
        /// </summary>
        private enum ETypVL
        {
            XPS = 0,
            PDF = 1
        }

        /// <summary>
        /// Adresář, kam se jednotlivě budou na server ukládat doručenky (PDF přílohnay pro maily s VL a h základních zpráv). Tento adresář se nachází na adrese<Windows>\Temp\<KSAS<%ProcessId%>>.
        /// </summary>
        static string TempPath
        {
            // Builds the folder lazily as the system temp path plus "KSAS" and the process ID. For
            // example, process 4120 gives "...\Temp\KSAS4120\". The trailing backslash is required
            // because callers append file names directly, as in TempPath + 'd' + name.
            get
            {
                if (string.IsNullOrEmpty(_tempPath))
                {
                    string dirname = string.Format("KSAS{0}", Process.GetCurrentProcess().Id);
                    if (string.IsNullOrEmpty(dirname))
                        throw new ASException(ASExceptionCode.IsNotTempDir, new Exception("Nepodařilo se vytvořit dočasný adresář."));

                    string tempPath = System.IO.Path.GetTempPath();
                    tempPath = System.IO.Path.Combine(tempPath, dirname);
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    // Checks again after creating the folder. The path is cached only when the
                    // folder really exists; otherwise ASException is thrown.
                    if (Directory.Exists(tempPath))
                        _tempPath = tempPath.EndsWith(@"\") ? tempPath : tempPath + @"\";
                    else
                        throw new ASException(ASExceptionCode.IsNotTempDir, new Exception("Nepodařilo se vytvořit dočasný adresář."));
                }

                return _tempPath;
            }
        }

        /// <summary>
        /// Notification type code that Proccess uses to pick the messages it handles.
        /// </summary>
        public Objects.ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N001VyplatniListky;

        /// <summary>
        /// Writes startup audit lines, creates both timers and attaches their Elapsed handlers.
        /// Neither timer is given an interval or started here.
        /// </summary>
        public N001_VyplatniListek()
        {
            ASAudit.Write(1, "");
            ASAudit.Write(1, "Verze aplikačního serveru: " + ASInfo.Version + ".");
            ASAudit.Write(1, "Nastavení časovače.");

            //Vytvoření časovačů
            prepareTimer = new System.Timers.Timer();
            coreTimer = new System.Timers.Timer();

            prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }

        /// <summary>
        /// Stops the timer before working, so a long run cannot overlap the next tick. The finally
        /// block restarts the timer even when processing throws.
        /// </summary>
        private void CoreTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            ASAudit.Write(1, "");
            ASAudit.Write(1, "Zastavení časovače.");
            //Zastavení behu časovače, zpomalíme spotřebu prostředků
            coreTimer.Stop();

            // Cleaning before the run removes files kept from an earlier run whose deletion
            // failed. Cleaning after removes this run's files.
            try
            {
                //Vymazaní z minulého testu
                CleanTempFiles();
                //Samotné zpracování
                Proccess();
                //Vymazaní zbytku po testu
                CleanTempFiles();
            }
            catch (Exception ex)
            {
                // The exception is handed to AsServerException and not rethrown, so the finally
                // block still restarts the timer.
                new AsServerException(ex);
            }
            finally
            {
                //- Spuštění časovače teď - začíná se toto metodou TimerToNextRunStart() (podle vypočtených hodnot v této metodě nastaveno kdy se má začít)
                coreTimer.Start();
            }
        }

        /// <summary>
        /// Does nothing; prepareTimer's ticks have no effect.
        /// </summary>
        private void PrepareTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            return;
        }

        public void Start()
        {
            // Runs only when the configured priority for this notification type is above zero.
            // Zero or a negative value leaves the type inactive.
            if (Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N001VyplatniListky) > 0)
            {
                StartVyplatniListkyProcess();
            }
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// Objects.Init must run first, because the message selection and the settings read later
        /// depend on it. Messages without a body blob (Telo_id) are skipped. The method always
        /// returns null.
        /// </summary>
        public bool? Proccess()
        {
            //Načtení nutných informací - kontroly
            Objects.Init();
            //Načtení všech ID Zprav, které se týkají této AS a aktuálního dne
            List<int> iDs = Maker.GetZpravyIds(kodTypu, DateTime.Now, true);
            _typVL = GetTypVL();
            ///Zpracujeme všechny zprávy
            foreach (Zprava zprava in Notif.GetZpravy(iDs))
            {
                if (zprava.Telo_id.HasValue)
                {
                    // Reads the mail body text from info_blob by the message's Telo_id. Address
                    // and subject come from the message itself.
                    string str = SqlPrikaz.ExecuteScalarBlobString($"SELECT informace FROM info_blob WHERE id = {zprava.Telo_id.Value}", 65001, null);
                    string email = zprava.Adresa, predmet = zprava.Predmet;

                    ProcessVl(zprava, str, email, predmet);
                }
            }

            return null;
        }

        /// <summary>
        /// Pomålý časovač pro převod testu
        /// </summary>
        public System.Timers.Timer prepareTimer
        {
            get;
            set;
        }

        /// <summary>
        /// Hlavní časovač apliakce pro zpracování testu
        /// </summary>
        public System.Timers.Timer coreTimer { get; set; }


        /// <summary>
        /// Odstraní všechny nepotřebné Temp files.
        /// </summary>
        internal static void CleanTempFiles()
        {
            // Runs pending finalizers first. Unreferenced objects that still hold one of the temp
            // files open can then release it before Delete is called.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            List<string> currentError = new List<string>();
            //-- Smažeme soubory, které je třeba
            foreach (string filename in _filenames_to_remove)
            {
                try
                {
                    ASAudit.Write(1, "Smazání dočasného souboru: " + filename + ".");
                    // Clearing the read-only flag first is needed because FileInfo.Delete refuses
                    // read-only files. If the file is already gone, setting the flag throws
                    // FileNotFoundException, which is ignored.
                    FileInfo info = new FileInfo(filename) { IsReadOnly = false };
                    info.Delete();
                }
                catch (FileNotFoundException)
                {
                }
                catch (Exception ex)
                {
                    new AsServerException(ex, EventLogEntryType.Information);
                    ASAudit.Write(1, ex);
                    // A failed path is kept, so the next cleanup retries it.
                    currentError.Add(filename);
                }
            }
            //- Nahradíme zpět to, co se nezdařilo
            _filenames_to_remove = currentError;
            //- Smažeme celý temp dir
            DeleteTempDirectory();
        }

        /// <summary>
        /// Smaže dočasný adresář, pokud je tento adresář aktuálním AS
        /// </summary>
        internal static void DeleteTempDirectory()
        {
            if (string.IsNullOrEmpty(_tempPath)) return;
            // Never deletes the system temp folder itself, only the per-process KSAS subfolder.
            if (_tempPath == Path.GetTempPath()) return;     //nemažeme adresář s temp, adresáře už nemusí existovat => jsou už smazány
            if (!Directory.Exists(_tempPath)) return;     //takový adresář neexistuje
            try
            {
                ASAudit.Write(1, "Mazání dočasného adresáře: " + _tempPath + ".");
                // Directory.Delete without recursion throws if the folder still holds files. That
                // exception is swallowed and _tempPath is kept, so a later cleanup tries again.
                Directory.Delete(_tempPath);
                if (!Directory.Exists(_tempPath))
                    _tempPath = string.Empty;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the converter from a fixed path, writing its output to TempPath + 'd' + nazevVl. It
        /// waits a fixed 5 seconds, then up to 5 more, and kills the process if it is still
        /// running. Exceptions are caught without being logged.
        /// </summary>
        public void TransferXpstoPdfFromService(string nazevVl, string filenameXps)
        {
            string filenameOut = TempPath + 'd' + nazevVl;

            try
            {
                string pathExe = @"d:\AS\AlriDor-AS\Instance-001\ASServer\bin\Release\KSExportToPdf.exe";

                // The converter receives the input XPS path and then the output PDF path,
                // separated by one space.
                string arguments = filenameXps+" "+filenameOut;

                using (Process process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(pathExe, arguments);

                    // Set UseShellExecute to false for redirection.
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.ErrorDialog = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();

                    /*VL XPStoPDF *needed this for large files to wait
                    */ 
                    Thread.Sleep(5000);
                    // The total wait before Kill is about 10 seconds, whatever the file size.
                    if (!process.HasExited)
                    {
                        process.WaitForExit(5000);
                        if (!process.HasExited)
                            process.Kill();
                    }

                }

            }
            catch (Exception ex)
            {
                string tt = ex.Message;
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Converts the XPS file for ProcessVl's XPS branch. The output goes to TempPath + 'd' +
        /// nazevVl; for example, nazevVl "payslip.pdf" gives "...KSAS4120\dpayslip.pdf". ProcessVl
        /// later opens exactly that path, so the two namings must stay in step. WaitForExit has no
        /// timeout here.
        /// </summary>
        public void TransferXpstoPdf(string nazevVl, string filenameXps) 
        {
            string filenameOut = TempPath + 'd' + nazevVl;
            
            try
            {
                ASAudit.Write(1, "Převod XPS do PDF. Název PDF: " + nazevVl + ". Cesta k XPS: " + filenameXps + ".");
                // The executable is given by file name only, so it must be found through the
                // normal process-start search locations.
                string pathExe = "KSExportToPdf.exe";
                string arguments = "";
                string filenameIn = filenameXps;
                arguments = $"{filenameIn} {filenameOut}";

                using (Process process = new Process())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName= pathExe;
                    startInfo.Arguments= arguments;
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute=false;
                    startInfo.RedirectStandardError = true;
                    process.StartInfo = startInfo;
                    process.Start();
                    string error = "";
                    process.WaitForExit();
                    // Only a negative exit code counts as failure, and then standard error is
                    // logged. Zero or any positive code is logged as a successful conversion.
                    if ((process.ExitCode < 0))
                    {
                        error = process.StandardError.ReadToEnd();
                        ASAudit.Write(1, error, true);
                    }
                    else
                    {
                        ASAudit.Write(1, "Převod do PDF proběhl úspěšně.", true);
                    }                    
                    process.Close();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so ProcessVl continues. If no PDF was
                // produced, the later read of the 'd' file throws inside ProcessVl, which reports
                // the message through VerificateVL.
                string tt = ex.Message;
                ASAudit.Write(1, ex);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Attaches CoreTimer_Elapsed to coreTimer.Elapsed. It does not set an interval or start
        /// the timer.
        /// </summary>
        void StartVyplatniListkyProcess()
        {
            //Inicializace časovače
            //- PRVNÍ SPUŠTĚNÍ START
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }

        /// <summary>
        /// Metoda získá název pro VL z aktuálího adresáře
        /// </summary>
        /// <returns></returns>
        string GetUniqueName()
        {
            // Collects the names of files in the temp folder that start with "KS", then draws "KS"
            // plus six random capital letters until the result is not among them. An example
            // result is "KSQWERTY".
            DirectoryInfo ourFolder = new DirectoryInfo(TempPath);
            FileInfo[] ourFiles = ourFolder.GetFiles();
            List<string> currentnames = new List<string>();

            foreach (FileInfo ourfile in ourFiles)
            {
                if (ourfile.Name.StartsWith("KS"))
                    currentnames.Add(ourfile.Name);
            }

            string n = "";
            bool kkd = true;
            do
            {
                string k = "";
                Random rn = new Random();
                // Runs for ch = 1 to 6, giving six letters. Random.Next's upper bound is
                // exclusive, hence the +1 so that 'Z' can occur.
                for (int ch = 1; ch < 7; ch++)
                {
                    k += Convert.ToChar(rn.Next(Convert.ToInt32('A'), Convert.ToInt32('Z') + 1));
                }
                if (!currentnames.Contains("KS" + k))
                {
                    n = "KS" + k;
                    kkd = false;
                }
            } while (kkd);
            return n;
        }

        /// <summary>
        /// Builds and sends the mail for one message. Notifications are first set inactive. Each
        /// attachment blob is then turned into a mail attachment; the first failure in the
        /// conversion or check ends the message through VerificateVL without sending. Otherwise the
        /// mail is sent and the archive rows are marked.
        /// </summary>
        void ProcessVl(Zprava zprava, string telo_str, string email, string predmet)
        {
            bool isPDF = _typVL == ETypVL.PDF;
            // Slot 0 holds the individual payslip PDF and slot 1 the bulk (VLN) file. The send
            // step picks a one- or two-attachment call depending on whether slot 1 is filled.
            byte[][] attachments = new byte[2][];
            string[] attachmentFilenames = new string[2];

            DateTime now = DateTime.Now;

            //Create a VL notification
            if (!zprava.Notif_Id.HasValue) return;
            // nf, the first notification entry, supplies Telo and Os_Cislo for the PDF security
            // check further down.
            Notifikace n = new Notifikace(zprava.Notif_Id, "1", null, DateTime.Now, null, null, null, null, null, true, true);
            Notif nf = n.ListNotifikaci[0];

            // Every notification of this message is deactivated before processing. VerificateVL
            // later reactivates it only for a failure that still has retries left.
            for (int i = 0; i < n.ListNotifikaci.Count; i++)
                ((Notif_vypllistek)n.ListNotifikaci[i]).UpdateAktivita(false);

            // Specifikum4 equal to 1 (after trimming) switches the mail sender to default
            // credentials. Null, unparsable or any other number leaves it off; for example, " 1 "
            // gives 1 and turns it on, while "x" gives 0.
            string dni = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N001VyplatniListky).Specifikum4;
            int j = 0;
            if (dni != null && !int.TryParse(dni.Trim(), out j))
                j = 0;
            Objects.bitUseDefaultCredential = j == 1;
            // Specifikum5 equal to "1" turns on the once-per-day check for each personal number
            // below.
            bool dnes = Objects.GetNotifikaceSKodem(Objects.ENotifikaceInfoKod.N001VyplatniListky).Specifikum5?.Trim() == "1";

            //Let's walk through the VL one by one
            List<Priloha> prilohy = zprava.Prilohy;
            // The message's password value only acts as a switch. When it is non-blank, the actual
            // password is derived from the personal number by HesloGet.
            string heslo = zprava.Priloha_Heslo;

            List<System.Net.Mail.Attachment> at = new List<System.Net.Mail.Attachment>();

            decimal? os_cislo = null;

            try
            {
                foreach (Priloha priloha in prilohy)
                {
                    // Attachments without a blob ID are skipped.
                    if (!priloha.Id_Blob.HasValue) continue;

                    // Both names depend only on the message ID, so every attachment of one message
                    // gets the same names.
                    string nazevVL = this.GetNazevVlBlob(zprava.Id, "VL ")?.Trim(),
                        nazevVLN = this.GetNazevVlBlob(zprava.Id, "VLN ")?.Trim();

                    int id = priloha.Id_Blob.Value;

                    byte[] vl = null;
                    byte[] vl0 = null;

                    try
                    {
                        //Get the payslip file 
                        decimal? os_Cislo_jP = AlriDor.Data.SqlPrikaz.ExecuteScalarDecimal("SELECT os_cislo FROM archiv_vl WHERE id=" + id);
                        // An attachment whose archive record has no personal number is reported
                        // and skipped. Processing continues with the next attachment.
                        if (!os_Cislo_jP.HasValue)
                        {
                            new AsServerException("Osobní číslo pro danou přílohu je prázdné.");
                            continue;
                        }

                        if (dnes)
                        {
                            // The daily check applies only to individual payslips; personal number
                            // 0 marks the bulk variant.
                            if (os_Cislo_jP != 0)
                            {
                                // Date text with a four-digit year and two-digit month and day,
                                // joined by hyphens. It must match the datum column format used in
                                // the query.
                                string date = String.Format("{0:D4}-{1:D2}-{2:D2}", now.Year, now.Month, now.Day);
                                string s1 = "K tomuto osobnímu číslu byl již dnes VL odeslán";
                                // Counts this notification's rows from today with clog other than
                                // 999 whose payslip also has, for the same personal number, a row
                                // from today with clog 999. Clog 999 is what a successful send
                                // writes further down. Any hit deactivates the notification, sets
                                // the message to state 0 with an explanatory error and leaves the
                                // method without sending.
                                if (SqlPrikaz.ExecuteScalar<int>($@"SELECT COUNT(id_notif)
                                   FROM archiv_vl_notif
                                   WHERE id_vl
                                       IN (SELECT n.id_vl
                                       FROM archiv_vl_blob b, archiv_vl_notif n
                                       WHERE b.id_vl = n.id_vl 
                                              AND n.os_cislo = {os_Cislo_jP.Value} 
                                              AND datum = '{date}' 
                                              AND clog = 999)
                                   AND datum = '{date}'
                                   AND clog <> 999 
                                      AND id_notif = {zprava.Notif_Id}") > 0)
                                {
                                    SqlPrikaz.ExecuteNonQuery($"UPDATE zpr_notif SET aktivni = 0, os_cislo = {os_Cislo_jP.Value} WHERE id = {zprava.Notif_Id}");
                                    SqlPrikaz.ExecuteNonQuery($"UPDATE zpravy SET stav = 0, chyba = '{s1}' WHERE id = {zprava.Id}");
                                    return;
                                }
                            }
                        }

                        //VL PROBIHA ZDE VL VEZMEME Z DB
                        vl = AlriDor.AS.WCF.WCFService.ExecuteScalarBlobVl(priloha.Id_Blob.Value);

                        // A null or empty blob is handled in the else-if below: an error for
                        // individual payslips, silently skipped for the bulk variant.
                        if (vl != null && vl.Length > 0)
                        {
                            try
                            {
                                // Personal number 0 means the bulk variant. The blob is written
                                // under the VLN name and placed in slot 1, but only when a VLN
                                // name exists.
                                if (os_Cislo_jP == decimal.Zero)
                                {
                                    //A) výplatní lístek posílaný na tělo emailu (hromadným mailem)
                                    if (!string.IsNullOrWhiteSpace(nazevVLN))
                                    {
                                        using (Stream fileStream = new FileStream(TempPath + nazevVLN, FileMode.Create, FileAccess.Write, FileShare.Delete))
                                        {
                                            fileStream.Write(vl, 0, vl.Length);
                                            fileStream.Close();
                                            attachments[1] = new byte[vl.Length];
                                            attachments[1] = vl;
                                            attachmentFilenames[1] = nazevVLN.Trim();
                                        }

                                    }
                                }
                                else
                                {
                                    //B) výplatní lístek posílaný jako PDF dokument

                                    ASAudit.Write(1, $"Zpracování výplatního lístku pro os. číslo: {os_Cislo_jP}.");

                                    string currentPassword = null;

                                    // In PDF mode the blob is already a PDF. It is attached as is,
                                    // after the personal number and security code checks.
                                    if (isPDF)
                                    {
                                        vl0 = vl;
                                        ASNotif notif = _GetVlData(nf.Telo);
                                        PdfCheck check = new PdfCheck();
                                        string code = string.Empty;

                                        // A mismatch throws. The catch below passes the text to
                                        // VerificateVL and the whole message stops.
                                        if (notif.ASOsCislo != nf.Os_Cislo)
                                            throw new Exception($"Nesouhlasí osobní číslo ASOsCislo={notif.ASOsCislo} a zpr_notif.os_cislo={nf.Os_Cislo}.");

                                        // CheckVl reports failure through its return value and
                                        // puts the reason in code. That text then becomes the
                                        // exception message recorded on the message.
                                        bool securityOk = check.CheckVl(vl0, notif.ASNazevBlobu, "", notif.ASOsCislo, notif.ASIdPodniku, "0", out code);

                                        if (securityOk)
                                            ASAudit.Write(1, $"Kontrola SecurityCode proběhla v pořádku.");
                                        else
                                        {
                                            ASAudit.Write(1, "Chyba při kontrole SecurityCode: " + code);
                                            ASAudit.Write(1, $"vl.Length: {(vl0 != null ? vl0.Length : 0)}, vl.Nazev: {notif.ASNazevBlobu}, Os. číslo: {notif.ASOsCislo}, ID podniku: {notif.ASIdPodniku}.");
                                            throw new Exception(code);
                                        }
                                    }
                                    else
                                    {
                                        //Obálky EXTERNÍ ze service. Save a .xps in TEMP
                                        string filenameXps = TempPath.Trim() + nazevVL.Trim().ToLower().Replace(".pdf", ".xps");

                                        // The XPS file name is the lower-cased VL name with ".pdf"
                                        // replaced. For example, "Payslip.PDF" becomes
                                        // "payslip.xps", while the converter output keeps the
                                        // original case as "dPayslip.PDF".
                                        using (Stream fileStream = new FileStream(filenameXps, FileMode.Create, FileAccess.Write, FileShare.Delete))
                                        {
                                            fileStream.Write(vl, 0, vl.Length);
                                            // Queued so that CleanTempFiles removes the XPS copy
                                            // after the run.
                                            _filenames_to_remove.Add(filenameXps);
                                            fileStream.Close();
                                            ASAudit.Write(1, "Uložení XPS do TEMP adresáře. " + filenameXps + ".");
                                        }
                                        TransferXpstoPdf(nazevVL.Trim(), filenameXps);
                                    }

                                    currentPassword = null;
                                    // The password is set only when the message asks for one.
                                    // Otherwise currentPassword stays null and the unprotected
                                    // branches below are used.
                                    if (heslo != null && !string.IsNullOrWhiteSpace(heslo.Trim()))
                                        currentPassword = AlriDor.HashAndCrypto.HesloGet(os_Cislo_jP.Value, 90);

                                    if (!string.IsNullOrEmpty(currentPassword))
                                    {
                                        if (isPDF)
                                        {
                                            ASAudit.Write(1, "Zaheslování výplatního lístku.");
                                            // SetPassword takes nazevVL by reference and may
                                            // change it. The attachment name is therefore read
                                            // after the call.
                                            byte[] zipFile = AlriDor.Dokument.PDF.SetPassword(vl0, currentPassword, ref nazevVL);
                                            ASAudit.Write(1, "Přiložení přílohy s výplatním lístkem.");
                                            attachments[0] = new byte[zipFile.Length];
                                            attachments[0] = zipFile;
                                            attachmentFilenames[0] = nazevVL.Trim();
                                        }
                                        else
                                        {
                                            ASAudit.Write(1, "Přiložení zaheslované přílohy s výplatním lístkem.");
                                            // Opens the converter's 'd' output, encrypts it into a
                                            // second file under the plain name, with the same text
                                            // as user and owner password, and reads that file
                                            // back. Both files are then queued for deletion.
                                            using (Stream fileStream = new FileStream(TempPath + 'd' + nazevVL, FileMode.Open, FileAccess.ReadWrite, FileShare.Delete))
                                            {
                                                using (Stream fileStream2 = new FileStream(TempPath + nazevVL, FileMode.Create, FileAccess.Write, FileShare.Delete))
                                                {
                                                    PdfReader pdfReader = new PdfReader(fileStream);


                                                    iTextSharp.text.pdf.PdfEncryptor.Encrypt(pdfReader, fileStream2, true, currentPassword, currentPassword, 2052);
                                                    fileStream.Close();
                                                    fileStream2.Close();
                                                    byte[] newBytes= File.ReadAllBytes(TempPath + nazevVL);
                                                    _filenames_to_remove.Add(TempPath + 'd' + nazevVL);
                                                    _filenames_to_remove.Add(TempPath + nazevVL);
                                                    attachments[0] = new byte[newBytes.Length];
                                                    attachments[0] = newBytes;
                                                    attachmentFilenames[0] = nazevVL;

                                                }
                                            }
                                        }
                                    }
                                    else if (isPDF)
                                    {
                                        // PDF mode without a password attaches the original blob
                                        // unchanged.
                                        ASAudit.Write(1, "Přiložení přílohy s výplatním lístkem.");
                                        attachments[0] = new byte[vl0.Length];
                                        attachments[0] = vl0;
                                        attachmentFilenames[0] = nazevVL;
                                    }
                                    else
                                    {
                                        // XPS mode without a password attaches the converter's 'd'
                                        // output as read from disk.
                                        ASAudit.Write(1, "Přiložení přílohy s výplatním lístkem.");
                                        byte[] attachment2Bytes = File.ReadAllBytes(TempPath + 'd' + nazevVL);
                                        _filenames_to_remove.Add(TempPath + 'd' + nazevVL);
                                        attachments[0] = new byte[attachment2Bytes.Length];
                                        attachments[0] = attachment2Bytes;
                                        attachmentFilenames[0] = nazevVL.Trim();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while checking or converting ends the whole message.
                                // No mail is sent, even for attachments already prepared.
                                VerificateVL(zprava, ex.Message);
                                return;
                            }
                        }
                        else if (os_Cislo_jP.HasValue && os_Cislo_jP != decimal.Zero)
                        {
                            // An individual payslip with no archived body is an error for the
                            // message. For personal number 0 an empty blob falls through without
                            // an attachment.
                            VerificateVL(zprava, "Příloha emailu - tělo výplatního lístku - není v archívu.");
                            return;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Other failures, such as a query error, are reported, and the loop moves
                        // on to the next attachment.
                        new AsServerException(ex);
                    }
                    finally
                    {
                        // Forces a full collection after each attachment.
                        GC.Collect(int.MaxValue, GCCollectionMode.Forced);
                    }
                }

                //Send mail
                //- testovací označení (pokud je testovací databáze)
                bool ok = false;
                string testInfo = "";
                // Outside the production database the subject gets a prefix, so test mails are
                // recognisable.
                if (!AlriDor.Globals.DbJeOstra)
                {
                    //Jde o testovací databázi.
                    testInfo = "Testovací databáze: ";
                }
                string err = null;
                byte[] inlineImage = null;

                // Without a bulk file, a one-element array with slot 0 only is sent. Otherwise
                // both slots are passed as they are.
                if(attachments[1]==null)
                {
                    byte[][] att = new byte[1][];
                    att[0] = attachments[0];
                    string[] fns = new string[1];
                    fns[0] = attachmentFilenames[0];
                    telo_str = Objects.TransformTextEmailToHtmlEmail(telo_str);
                    // int.Parse throws if sendPort is not a number. That is caught by the outer
                    // catch, so VerificateVL is not called for this message.
                    ok = AlriDor.Email.TMailMessage.SendMessage(Objects.sendHost, int.Parse(Objects.sendPort), Objects.sendUser, Objects.sendPassword, "", Objects.sendSSL, $"{Objects.sendFromAdr},{Objects.sendFromName}", email, $"{testInfo}{predmet}", telo_str, inlineImage, true, Objects.sendEncoding.WebName, att, fns, null, null, new bool?(false), Objects.bitUseDefaultCredential, 3, out err);
                }
                else
                {
                    telo_str = Objects.TransformTextEmailToHtmlEmail(telo_str);
                    ok = AlriDor.Email.TMailMessage.SendMessage(Objects.sendHost, int.Parse(Objects.sendPort), Objects.sendUser, Objects.sendPassword, "", Objects.sendSSL, $"{Objects.sendFromAdr},{Objects.sendFromName}", email, $"{testInfo}{predmet}", telo_str, inlineImage, true, Objects.sendEncoding.WebName, attachments, attachmentFilenames, null, null, new bool?(false), Objects.bitUseDefaultCredential, 3, out err);
                }

                if (at != null)
                {
                    if (at.Count > 0)
                    {
                        foreach (System.Net.Mail.Attachment at1 in at)
                        {
                            at1.Dispose();
                        }
                    }

                }

                // A null or blank err counts as success in VerificateVL. Its result decides the
                // audit text and whether the archive rows are marked.
                bool ok1 = VerificateVL(zprava,err);

                if (ok1)
                    ASAudit.Write(1, "Odeslání výplatního lístku proběhlo v pořádku.");
                else
                    ASAudit.Write(1, "Odeslání výplatního lístku skončilo chybou. " + err + ".");
                if (ok1)
                {
                    if (ok && os_cislo.HasValue)
                        SqlPrikaz.ExecuteNonQuery(string.Format("UPDATE zpr_notif SET os_cislo = {0} WHERE id = {1}", os_cislo.Value, zprava.Notif_Id));

                    // Marks with clog 999 the rows with typ 0 and id_notif 0 of archived payslips
                    // that share personal number and period with this notification's rows and
                    // whose code_page contains "LOG" in any case.
                    SqlPrikaz.ExecuteNonQuery(@"UPDATE archiv_vl_notif SET clog = 999 WHERE typ = 0
  AND id_notif = 0
  AND id_vl in
    (SELECT avl.id
        FROM archiv_vl avl, archiv_vl_notif an
        WHERE avl.os_cislo = an.os_cislo
            AND an.id_notif = " + zprava.Notif_Id.ToString() + @"
            AND an.obdobi = avl.obdobi
            AND UPPER(code_page) LIKE '%LOG%')");

                    // Marks every archive row of this notification with clog 999. This is the
                    // marker the once-per-day check looks for.
                    if (zprava.Notif_Id.HasValue)
                        SqlPrikaz.ExecuteNonQuery($"UPDATE archiv_vl_notif SET clog = 999 WHERE id_notif = {zprava.Notif_Id}");
                }

            }
            catch (Exception ex)
            {
                // Exceptions outside the attachment loop, including ones from sending or the final
                // updates, are reported and logged but do not reach Proccess.
                new AsServerException(ex);
                ASAudit.Write(1, ex);
            }
            finally
            {
                zprava = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Získá název pro VL nebo VLN
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        string GetNazevVlBlob(int id, string pattern)
        {
            // Strips the pattern prefix from the matching zpr_prilohy type. For example, "VL
            // payslip.pdf" with "VL " gives "payslip.pdf". Because the pattern ends in a space,
            // "VL " does not match "VLN ..." entries. A result no longer than the prefix, such as
            // an empty string, is replaced by a generated name like "KSQWERTY".
            int i = pattern.Length;
            string nazevVl = SqlPrikaz.ExecuteScalarString($"SELECT typ FROM zpr_prilohy WHERE id_zpravy = {id.ToString()} AND typ LIKE '{pattern}%'", "");

            if (nazevVl.Length <= i)
                nazevVl = GetUniqueName();
            else
                nazevVl = nazevVl.Substring(i);

            return nazevVl;
        }

        /// <summary>
        /// A non-blank error with retries left (Pokus above 0) reactivates the notification, so it
        /// is tried again. Success, or an error without retries, deactivates it. The result of
        /// zprava.Verificate is returned and used as the success flag.
        /// </summary>
        bool VerificateVL(Zprava zprava, string error)
        {
            int? zpr_notifId = zprava.Notif_Id;
            if (zpr_notifId.HasValue)
            {
                string query = "";

                if (!string.IsNullOrWhiteSpace(error) && zprava.Pokus > 0)
                    //Dojde k znovupokusu na další den, pokud je zde pokus
                    query = $"UPDATE zpr_notif SET aktivni = 1 WHERE id = {zpr_notifId.Value}";
                else
                    //Není žádný pokus pro důvody Ok, nebo při chybě je nastaven bez dovolení pokusu
                    query = $"UPDATE zpr_notif SET aktivni = 0 WHERE id = {zpr_notifId.Value}";

                SqlPrikaz.ExecuteNonQuery(query, true);
            }

            return zprava.Verificate(error);
        }

        /// <summary>
        /// Vrátí zda se používá PDF nebo ne
        /// </summary>
        /// <returns></returns>
        ETypVL GetTypVL()
        {
            // Reads AS_TypPrevoduVl from e_param where today lies within the validity range; a
            // null bound counts as open. The query defaults to "XPS", and parsing ignores case.
            ETypVL typVl = ETypVL.XPS;
            Enum.TryParse(
                SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM e_param WHERE polozka = 'AS_TypPrevoduVl' AND (plati_od IS NULL OR plati_od <= " + SqlPrikaz.ValueToString(DateTime.Today) +
                    ") AND (plati_do IS NULL OR plati_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + ")", "XPS", true)
                    , out typVl);

            ASAudit.Write(1, "Typ převodu VL: " + typVl.ToString() + ".");
            return typVl;
        }

        ASNotif _GetVlData(string aXmlData)
        {
            // Deserialises the notification body XML into ASNotif for the PDF security check.
            return ASTemplate.DeserializeFromXml<N001_VyplatniListek.ASNotif>(aXmlData);
        }
    }
}
