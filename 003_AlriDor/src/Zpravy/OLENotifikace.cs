/*
 * Creates notification records for the application server (plain e-mails, pay-slip notifications,
 * evaluation notifications and test e-mails) and reads back their delivery state from the
 * zpr_notif and zpravy tables. The pay-slip, evaluation and test-e-mail methods fill a
 * notification object with a validity window, priority, start time and recipient list. They then
 * call Kontrola with a staged negative code and return either the code it leaves or the object's
 * Id. Every path logs through PutToLog, which appends timestamped lines to KS-AS-log.txt in the
 * temp folder and, for important entries, also to the Windows event log. TruncateFile keeps that
 * file bounded by cutting it to its last 1 MB once it passes 10 MB. The static detailLog flag
 * gates all of this logging.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Security;
using AlriDor.Zpravy;
using AlriDor.Data;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Trida OLE pro komunikaci s aplikacnim serverem
    /// </summary>
    public class OLENotifikace : Zpravy
    {
        /// <summary>
        /// Gate for both PutToLog overloads; when false, nothing is written anywhere, though the
        /// exception overload still builds and returns its text. Nothing shown here changes it.
        /// </summary>
        private static bool detailLog = true;

        /// <summary>
        /// Testovaci funkce ktera vraci hodnotu 84
        /// </summary>
        /// <returns></returns>
        public int TestOLE()
        {
            // The process name is written as an important entry, so a successful call also leaves
            // a trace in the Windows event log under the source "Test-Ole".
            var process = Process.GetCurrentProcess();
            PutToLog("ProcessName=" + (process?.ProcessName ?? ""), "Test-Ole", "Application", false, true);
            // Fixed value the caller can compare against to confirm the call went through.
            return 84;
        }

        /// <summary>
        /// Sifrovani textu pouzivanou v aplikaci
        /// </summary>
        /// <param name="text">Retezec ktery chceme zasifrovat</param>
        /// <param name="maxlength">Maximalni pozadovana delka zasifrovaneho retezce</param>
        /// <returns>vraci zasifrovanou podobu retezce</returns>
        public static string Code(string text, int maxlength)
        {
            try
            {
                // Larger limits are rejected with null instead of being cast, because the cast to
                // short would wrap them into a negative length.
                if (maxlength > short.MaxValue)
                    return null;

                // Values at or below short.MaxValue fit without overflow; negative values are
                // passed on unchanged.
                short maxLV = (short)maxlength;
                string KSCrypto = HashAndCrypto.CodePassword(text, maxLV);

                return KSCrypto;
            }
            catch
            {
                // Any failure inside the hashing routine is reported only as null, with no log
                // entry.
                return null;
            }
        }

        /// <summary>
        /// Logovaci funkce 
        /// Dulezity log se zapisuje i do Windowsoveho logu,
        /// vzdy se zapisuje do souboru
        /// </summary>
        /// <param name="p_message">Zprava typu string</param>
        /// <param name="p_source">Zdroj logu</param>
        /// <param name="p_log_name">Název logu.</param>
        /// <param name="isError">Pokud se jedna o chybu tak je zaznam v logu oznacen jako chyba</param>
        /// <param name="isImportant">Pokud se jedna o poznamku ktera je dulezita v tom pripade se zapisuje i do Windowsoveho logu</param>
        public static void PutToLog(string p_message, string p_source = "OLE", string p_log_name = "Application", bool isError = false, bool isImportant = false)
        {
            // With logging switched off the method returns before touching the event log or the
            // file.
            if (!detailLog)
                return;
            try
            {
                if (isImportant)
                {
                    // Only the event-log copy of an important message is capped at 32765
                    // characters; the shortened text is also what goes to the file further down.
                    if (p_message.Length > 32765)
                        p_message = p_message.Substring(0, 32765);

                    try
                    {
                        // Creating a missing event source needs rights the process may not have;
                        // any failure here falls into the catch below and is written to the file
                        // instead.
                        if (!EventLog.SourceExists(p_source))
                            EventLog.CreateEventSource(p_source, p_log_name);

                        if (isError)
                            EventLog.WriteEntry(p_source, p_message, EventLogEntryType.Error);
                        else
                            EventLog.WriteEntry(p_source, p_message, EventLogEntryType.Information);
                    }
                    catch (Exception exc)
                    {
                        // The event-log failure is recorded in the same temp-folder file that
                        // normal entries use.
                        WriteToLogFile("Zdroj: " + p_source + " neexistuje", Path.Combine(Path.GetTempPath(), "KS-AS-log.txt"), false);
                        
                        var excInnerMessage = new StringBuilder("");

                        // Walks the chain of inner exceptions, adding the message of each
                        // exception that has an inner one. For A wrapping B wrapping C the text
                        // holds the messages of A and B, and the stack trace added below is C's.
                        while (exc.InnerException != null)
                        {
                            excInnerMessage = excInnerMessage.AppendLine(exc.Message);
                            exc = exc.InnerException;
                        }

                        excInnerMessage = excInnerMessage.AppendLine();
                        // The stack trace comes from the innermost exception reached by the loop
                        // above.
                        excInnerMessage = excInnerMessage.Append("StackTrace= ").AppendLine(exc.StackTrace);

                        var excInnerMessageString = excInnerMessage?.ToString();
                        // The failure text is capped at the same 32765 characters as the message.
                        if (excInnerMessageString.Length > 32765)
                            excInnerMessageString = excInnerMessageString.Substring(0, 32765);

                        WriteToLogFile(excInnerMessageString ?? "", Path.Combine(Path.GetTempPath(), "KS-AS-log.txt"), true);
                    }
                }                                       

                // The file write happens for every message, important or not, and even after the
                // event-log write failed.
                WriteToLogFile(p_message, Path.Combine(Path.GetTempPath(), "KS-AS-log.txt"), isError);
            }
            catch (Exception exc)
            {
                // The last fallback when even the file cannot be written is the console, so
                // logging never throws to its caller.
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Prida dulezity log ve formatu aka Exception vrati pak string zpravu
        /// </summary>
        /// <param name="p_exc">Ziskavani exception</param>
        /// <param name="isImportant">Pokud se jedna o poznamku ktera je dulezita v tom pripade se zapisuje i do Windowsoveho logu</param>
        /// <returns></returns>
        public static string PutToLog(Exception p_exc, bool isImportant)
        {
            string p_source = "KS-OLE";
            string p_log_name = "Application";

            // Builds the same chain text as the other overload: messages of each wrapping
            // exception, then the innermost stack trace.
            StringBuilder excInnerMessage = new StringBuilder();
            var exception = p_exc;
            while (exception.InnerException != null)
            {
                excInnerMessage = excInnerMessage.AppendLine(exception.Message);
                exception = exception.InnerException;
            }

            excInnerMessage = excInnerMessage.AppendLine();
            excInnerMessage = excInnerMessage.Append("StackTrace= ").AppendLine(exception.StackTrace);

            // This text is returned even when detailLog is false, so callers can show it
            // regardless of logging.
            string p_message = excInnerMessage.ToString();

            // Exception entries use their own source "KS-OLE" and are always marked as errors,
            // both in the event log and in the file.
            if (detailLog)
            {
                try
                {
                    if (isImportant)
                    {
                        if (p_message.Length > 32765)
                            p_message = p_message.Substring(0, 32765);

                        try
                        {
                            if (!EventLog.SourceExists(p_source))
                                EventLog.CreateEventSource(p_source, p_log_name);

                            // The entry type is fixed to Error here, unlike the string overload,
                            // which takes it from isError.
                            EventLog.WriteEntry(p_source, p_message, EventLogEntryType.Error);
                        }
                        catch (Exception exc)
                        {
                            // Same fallback as the string overload: record the missing source and
                            // the failure chain in the temp file.
                            WriteToLogFile("Zdroj logu: " + p_source + " pravděpodobně neexistuje", Path.Combine(Path.GetTempPath(), "KS-AS-log.txt"), false);
                            StringBuilder excInnerMessage2 = new StringBuilder("");

                            while (exc.InnerException != null)
                            {
                                excInnerMessage2 = excInnerMessage2.AppendLine(exc.Message);
                                exc = exc.InnerException;
                            }

                            excInnerMessage2 = excInnerMessage2.AppendLine();
                            excInnerMessage2 = excInnerMessage2.Append("StackTrace= ").AppendLine(exc.StackTrace);

                            var excsMesage = excInnerMessage2?.ToString();
                            if (excsMesage.Length > 32765)
                                excsMesage = excsMesage.Substring(0, 32765);

                            WriteToLogFile(excsMesage ?? "", Path.Combine(Path.GetTempPath(), "KS-AS-log.txt"), true);
                        }
                    }

                    // The file line is always flagged "E"; when isImportant was set, the returned
                    // text is the shortened one.
                    WriteToLogFile(p_message, Path.Combine(Path.GetTempPath(), "KS-AS-log.txt"), true);
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            }
            // Returns the chain text so callers can pass the formatted error on.
            return p_message;
        }

        /// <summary>
        /// Samotny zapis logu
        /// </summary>
        /// <param name="p_message">Zprava k zapsani</param>
        /// <param name="p_filename_with_path">Nazev souboru vcetne umisteni na disku</param>
        /// <param name="isError">Pokud se jedna o chybu tak se log zdůrazňuje v logu</param>
        /// <returns></returns>
        private static string WriteToLogFile(string p_message, string p_filename_with_path, bool isError)
        {
            try
            {
                // Trimming runs before each append, so the file exceeds 10 MB by at most one
                // message.
                TruncateFile(p_filename_with_path);

                // One-letter marker at the start of each line: "E" for errors, "I" for everything
                // else.
                string msgCode = isError ? "E" : "I";

                FileInfo fi = new FileInfo(p_filename_with_path);
                // OpenWrite opens an existing file without truncating it and starts at position 0;
                // the seek below moves to the end so the line is appended.
                using (FileStream fs = fi.OpenWrite())
                {
                    // fi.Length is read after TruncateFile ran, so it reflects the trimmed size.
                    fs.Seek(fi.Length, SeekOrigin.Begin);

                    // Line format is marker, dash, timestamp to milliseconds, colon, message and
                    // CRLF; the invariant culture keeps the dots and colons in the pattern as
                    // written.
                    string txt = string.Format("{0}-{1}:{2}{3}",
                                                msgCode,
                                                DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture),
                                                (p_message),
                                                "\r\n");
                    // Encoding.Default is the system ANSI code page on .NET Framework, so
                    // characters outside it are replaced when written.
                    byte[] data = Encoding.Default.GetBytes(txt);

                    // Writes in 8192-byte pieces; for 20000 bytes the loop writes 8192, 8192 and
                    // finally 20000 − 16384 = 3616.
                    int iSize = data.Length;
                    int iChunk = 8192;
                    for (int i = 0; i < iSize; i += iChunk)
                    {
                        int iSent = 0;
                        if (i + iChunk > iSize)
                            iSent = iSize - i;
                        else
                            iSent = iChunk;
                        fs.Write(data, i, iSent);
                    }

                    // Close and Dispose here are repeated by the using block; the stream ends up
                    // closed either way.
                    fs.Close();
                    fs.Dispose();
                }

                // Null signals success; callers in this file ignore the return value.
                return null;
            }
            catch (Exception ex)
            {
                // Failures are returned as the exception message rather than thrown, so a log
                // write can never break the caller.
                return ex.Message;
            }
        }

        /// <summary>
        /// Orizne log na pozadovanou 10 MB za spodku tohoto limitu tak neoriznavam
        /// A kdyz soubor prekroci toto nastaveni tak ponecha posledni 1 MB informaci a vyhodi vse ostatni
        /// </summary>
        /// <param name="p_filename_with_path">Nazev souboru vcetne umisteni</param>
        private static void TruncateFile(string p_filename_with_path)
        {
            try
            {
                // 10485760 = 10 × 1024 × 1024 bytes; 1048576 = 1 MB is the tail that is kept.
                const long maxFileSize = 10485760;    //10 MB
                const long fileSizeToCut = 1048576;
                const int fileSizeToCutAsInt = 1048576;

                if (File.Exists(p_filename_with_path))
                {
                    FileInfo fi = new FileInfo(p_filename_with_path);
                    // Files at or below 10 MB are left alone; a missing file is simply created by
                    // the next write.
                    if (fi.Length > maxFileSize)
                    {
                        // For a 12 MB file the read starts at 12 MB − 1 MB = 11 MB, so only the
                        // newest 1 MB survives.
                        long seekPointer = fi.Length - fileSizeToCut;
                        byte[] data = new byte[fileSizeToCut];

                        using (FileStream fs = fi.OpenRead())
                        {
                            fs.Seek(seekPointer, SeekOrigin.Begin);
                            fs.Read(data, 0, fileSizeToCutAsInt);
                        }

                        // WriteAllBytes replaces the whole file with the kept tail, which then
                        // grows again through later appends.
                        File.WriteAllBytes(p_filename_with_path, data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Trimming errors go through the exception logger, which itself appends to the
                // same file.
                PutToLog(ex, true);
            }
        }

        /// <summary>
        /// Funkce ktera provadi odesilani standardni emailove zpravy na aplikacni server
        /// </summary>
        /// <param name="Jmeno">Uvadeni jmena hlavniho cloveka ktery je na pocilku zpravy</param>
        /// <param name="EmailOdesilatele">Email od ktereho je odesilana zprava</param>
        /// <param name="EmailPrijemce">Email prijemce na ktery je odesilana neformatovana zprava</param>
        /// <param name="Predmet">Predmet emailove zpravy</param>
        /// <param name="Telo">Telo emailove zpravy</param>
        /// <param name="JsonPrilohy">Vstupni parametr typu JSON array, který obsahuje pole názvů a id BLOBu, složky s názvem a id 
        /// 						   a volitelně pole CID prefixu vkládaných souborů</param>
        /// <param name="Kodovani">Hodnota reprezentující typ kodovani textu (seznam povolených kodováni naleznete na 
        /// 					   string { default, us-ascii, utf-8, utf-7, windows-1250, windows-1251, windows-1252, windows-1253 } )</param>
        /// <returns>Vraci false, kdyz zacne proces selzare pokud je vse sprvne probehne zapis do SQL a vrati true
        /// true => aplikacni server prebira email do odesilani
        /// false => nebylo mozne poslat email protoze je nejaka chyba</returns>
        public bool InputZprava(string Jmeno, string EmailOdesilatele, string EmailPrijemce, string Predmet, string Telo, string JsonPrilohy, string Kodovani)
        {
            // Starts as failure; only the success conditions below set it to true.
            bool protokol = false;

            // The sender field is built as "KS-AS:" followed by the name and the e-mail, separated
            // by a semicolon.
            string adresa_odes = $"KS-AS:{Jmeno};{EmailOdesilatele}";

            try
            {
                string message = "";

                // An empty or whitespace attachment description takes the plain insert; anything
                // else goes to the attachment-aware insert.
                if (string.IsNullOrWhiteSpace(JsonPrilohy))
                {
                    // The time window "000000" to "235959" covers the whole day; send date and
                    // valid-from are both the current time.
                    int notifId = Insert((decimal?)null, Zprava.TypZpravy.typEmail, EmailPrijemce, 0, Predmet, Telo, DateTime.Now, DateTime.Now, "000000", "235959", (short)20, (short)0, (short)8, Kodovani, null, null, adresa_odes, null, ref message);
                    // Counts as taken over when an id above zero came back or when no error
                    // message was filled in.
                    if (notifId > 0 || String.IsNullOrWhiteSpace(message))
                    {
                        protokol = true;
                    }
                }
                else
                {
                    // vkladam email s prilohou
                    protokol = InsertSPrilohami((decimal?)null,
                                                (short)Zprava.TypZpravy.typEmail,
                                                EmailPrijemce,
                                                (decimal)0,
                                                Predmet,
                                                Telo,
                                                DateTime.Now,
                                                DateTime.Now,
                                                "000000",
                                                "235959",
                                                (short)20,
                                                (short)0,
                                                (short)8,
                                                Kodovani,
                                                null,
                                                null,
                                                adresa_odes,
                                                null,
                                                JsonPrilohy,
                                                ref message);

                    // Any text in message overrides the result of the attachment insert and makes
                    // the call fail.
                    if (!String.IsNullOrWhiteSpace(message))
                    {
                        protokol = false;
                    }
                }
            }
            catch (Exception ex)
            {
                PutToLog(ex, true);
                // Exceptions are logged as important (event log and file) and reported only as
                // false.
                return protokol = false;
            }

            return protokol;
        }

        /// <summary>
        /// Funkce ktera vytvari Notifikaci typu Vyplatni listek
        /// </summary>
        /// <param name="emailPrijemce">Email na ktery muze byt odesilan vyplatni listek</param>
        /// <param name="heslo">Heslo na PDF</param>
        /// <param name="predmet">Predmet Emailove zpravy</param>
        /// <param name="telo">Telo Emailove zpravy</param>
        /// <param name="idBlobu">Primarni klic na BLOB primarni klic v legacy a krize</param>
        /// <param name="nazevBlobu">Nazev vyplatniho listku</param>
        /// <param name="idNapovedy">Primarni klic v legacy a krize - FK je v BLOB_legacy</param>
        /// <param name="nazevNapovedy">Nazev vyplatni pasky (jen napoveda, soubor nevkladame do emailove zpravy)</param>
        /// <returns>Vraci id od notifikace pokud je -1 tak je kontrola spatne, pokud je -2 tak nejsou nastavene spravne parametry
        /// je-li -3 tak se nepovedlo nastavit adresy, je-li -4 tak je chyba v Kontrole metodou nebo je vse spravne -3  pokud jine tak je vse spravne
        /// a pokud je nejaka chyba a nemuze se provest zmenovana metoda tak se vraci False</returns>
        public int InputVyplatniListek(string emailPrijemce, string heslo, string predmet, string telo, int idBlobu, string nazevBlobu, int idNapovedy, string nazevNapovedy)
        {
            // Any non-empty password is replaced by the fixed text "Heslo" before it is logged and
            // stored, so the value passed in never reaches the log or the record.
            if (!String.IsNullOrEmpty(heslo))
            {
                heslo = "Heslo";
            }
            // An empty or null subject falls back to the default Czech pay-slip subject.
            predmet = String.IsNullOrEmpty(predmet) ? "Výplatní lístek" : predmet;

            string logSource, logName;

            logSource = "OLE";
            logName = "Application";

            // The steps below are logged one by one, so the log shows how far a failed call got.
            PutToLog("Vstup do metody InputVyplatniListek", logSource, logName, false, false);
            PutToLog($"Vstupní parametry: emailPrijemce={emailPrijemce ?? "null"}, šifrované heslo={heslo ?? "null"}, predmet={predmet ?? "null"}, telo={telo ?? "null"}, idBlobu={idBlobu}, " +
                     $"nazevBlobu={nazevBlobu ?? "null"}, idNapovedy={idNapovedy}, nazevNapovedy={nazevNapovedy ?? "null"}", logSource, logName, false, false);

            // notif_id doubles as a progress marker: it moves through −1, −2, −3 and −4 as setup
            // advances, and the catch block returns whatever stage was reached.
            int notif_id = -1;

            try
            {
                // The names are turned into empty strings so the XML body below gets empty
                // elements instead of relying on escaping null.
                if (nazevBlobu == null)
                {
                    nazevBlobu = "";
                }
                if (nazevNapovedy == null)
                {
                    nazevNapovedy = "";
                }
                PutToLog("Vstup do try bloku v InputVyplatniListek", logSource, logName, false, false);

                var notif = new Notif_vypllistek();

                notif.Heslo = heslo;
                notif.Predmet = predmet;
                notif.EMail = emailPrijemce;
                notif.IdBlobuPrilohy = idBlobu;
                // The notification becomes active immediately.
                notif.Aktivni = 1;

                DateTime dtNow = DateTime.Now;
                // Valid for seven days from now. Datum_* carry the full timestamp, while Cas_* are
                // widened to whole days.
                notif.Datum_od = dtNow;
                DateTime dtEnd = dtNow.AddDays(7);
                notif.Datum_do = dtNow.AddDays(7);
                // For a call at 10:15 on day D, Cas_od is D at 00:00:00 and Cas_do is D+7 at
                // 23:59:59.
                notif.Cas_od = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
                notif.Cas_do = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 23, 59, 59);
                notif.Grupa = 0;
                notif.Storno = 0;
                notif.Perioda = 0;
                notif.Perioda_typ = new TypPeriody(0);
                notif.Priorita = 10;
                // The first run is scheduled two seconds after creation.
                notif.Spustit = dtNow.AddSeconds(2);
                notif.Svatky = 0;
                // Body and subject go into CDATA sections after ObsahCData splits any "]]>" they
                // contain. A null value gives an empty section.
                telo = "<![CDATA[" + ObsahCData(telo) + "]]>";
                predmet = "<![CDATA[" + ObsahCData(predmet) + "]]>";
                // The stored body is an XML envelope. Body and subject go in as CDATA, and the
                // other text fields are XML-escaped with SecurityElement.Escape. The two ids are
                // written as plain numbers.
                notif.Telo = $"<ASNotif><ASTelo>{telo}</ASTelo><ASPredmet>{predmet}</ASPredmet><ASHeslo>{SecurityElement.Escape(heslo)}</ASHeslo><ASEmail>{SecurityElement.Escape(emailPrijemce)}</ASEmail>" +
                             $"<ASIDBlobu>{idBlobu}</ASIDBlobu><ASNazevBlobu>{SecurityElement.Escape(nazevBlobu)}</ASNazevBlobu><ASIDNapovedy>{idNapovedy}</ASIDNapovedy><ASNazevNapovedy>{SecurityElement.Escape(nazevNapovedy)}</ASNazevNapovedy></ASNotif>";
                // Stage −2: the notification object is filled.
                notif_id = -2;

                PutToLog("Objekt Výplatní lístek je téměř nastaven", logSource, logName, false, false);

                // A single recipient, the given e-mail address, with type 2 and target code 1.
                Adresat adresat1 = new Adresat();
                adresat1.Adres = emailPrijemce;
                adresat1.Typ = 2;
                adresat1.Cil = new CilAdresy((short)1);
                List<Adresat> col1 = new List<Adresat>();
                col1.Add(adresat1);

                notif_id = -3;

                PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                notif.Adresati = col1;

                PutToLog("Objekt Výplatní lístek je nastaven", logSource, logName, false, false);

                notif_id = -4;

                // Kontrola receives the stage code −4 by reference and may overwrite it; a
                // negative value afterwards means the check failed.
                notif.Kontrola(ref notif_id);

                PutToLog("Objekt Výplatní lístek prošel kontrolou", logSource, logName, false, false);

                // A failed check returns the negative code as it stands, without the object's Id.
                if (notif_id < 0)
                {
                    return notif_id;
                }
                // On success the result is the Id held by the checked object.
                notif_id = notif.Id;

                PutToLog("Vytvořen Výplatní lístek s id=" + notif_id.ToString(), logSource, logName, false, false);

                return notif_id;
            }
            catch (Exception ex)
            {
                // Both log lines and the returned value show the last stage reached before the
                // exception.
                PutToLog("Vstup do catch bloku v InputVyplatniListek", logSource, logName, true, false);
                PutToLog("Návratová hodnota z InputVyplatniListek je=" + notif_id.ToString(), logSource, logName, true, false);
                PutToLog(ex, true);
                // Exceptions never reach the caller; they surface only as the negative stage code.
                return notif_id;
            }
        }

        /// <summary>
        /// Funkce ktera vytvari Notifikaci typu Vyplatni listek
        /// </summary>
        /// <param name="aEmailPrijemce">Email na ktery muze byt odesilan vyplatni listek</param>
        /// <param name="aHeslo">Heslo na PDF</param>
        /// <param name="aPredmet">Predmet Emailove zpravy</param>
        /// <param name="aTelo">Telo Emailove zpravy</param>
        /// <param name="aIdVL">Primarni klic v ODVL</param>
        /// <param name="aNazevVL">Nazev vyplatniho listku</param>
        /// <param name="aIdNapovedy">Primarni klic v ODVL - FK je v BLOB_legacy</param>
        /// <param name="aNazevNapovedy">Nazev vyplatni pasky (jen napoveda, soubor nevkladame do emailove zpravy)</param>
        /// <param name="aOsCislo"></param>
        /// <param name="aIdPodniku"></param>
        /// <returns>Vraci id od notifikace pokud je -1 tak je kontrola spatne, pokud je -2 tak nejsou nastavene spravne parametry
        /// je-li -3 tak se nepovedlo nastavit adresy, je-li -4 tak je chyba v Kontrole metodou nebo je vse spravne -3  pokud jine tak je vse spravne
        /// a pokud je nejaka chyba a nemuze se provest zmenovana metoda tak se vraci False</returns>
        public int InputVyplatniListek(string aEmailPrijemce, string aHeslo, string aPredmet, string aTelo, int aIdVL, string aNazevVL, int aIdNapovedy, string aNazevNapovedy, decimal aOsCislo, int aIdPodniku)
        {
            // Same password substitution as the shorter overload: any non-empty value becomes
            // "Heslo".
            if (!String.IsNullOrEmpty(aHeslo))
            {
                aHeslo = "Heslo";
            }
            // The untouched body is kept for the input log line.
            var aTeloOrig = aTelo;
            aPredmet = String.IsNullOrEmpty(aPredmet) ? "Výplatní lístek" : aPredmet;

            string logSource, logName;

            logSource = "OLE";
            logName = "Application";

            PutToLog("Vstup do metody InputVyplatniListek", logSource, logName, false, false);
            PutToLog($"Vstupní parametry: emailPrijemce={aEmailPrijemce ?? "null"}, šifrované heslo={aHeslo ?? "null"}, predmet={aPredmet ?? "null"}," +
                     $" telo={aTeloOrig ?? "null"}, idBlobu={aIdVL}, nazevBlobu={aNazevVL ?? "null"}, idNapovedy={aIdNapovedy}, nazevNapovedy={aNazevNapovedy ?? "null"}," +
                     $" osCislo={aOsCislo}, idPodniku={aIdPodniku}", logSource, logName, false, false);

            int notif_id = -1;

            try
            {
                if (aNazevVL == null)
                {
                    aNazevVL = "";
                }
                if (aNazevNapovedy == null)
                {
                    aNazevNapovedy = "";
                }
                PutToLog("Vstup do try bloku v InputVyplatniListek", logSource, logName, false, false);

                var notif = new Notif_vypllistek();

                // The personal number is set both on the object and, further below, as ASOsCislo
                // in the XML body.
                notif.Os_Cislo = aOsCislo;
                notif.Heslo = aHeslo;
                notif.Predmet = aPredmet;
                notif.EMail = aEmailPrijemce;
                notif.IdBlobuPrilohy = aIdVL;
                notif.Aktivni = 1;

                DateTime dtNow = DateTime.Now;
                notif.Datum_od = dtNow;
                DateTime dtEnd = dtNow.AddDays(7);
                notif.Datum_do = dtNow.AddDays(7);
                notif.Cas_od = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
                notif.Cas_do = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 23, 59, 59);
                notif.Grupa = 0;
                notif.Storno = 0;
                notif.Perioda = 0;
                notif.Perioda_typ = new TypPeriody(0);
                notif.Priorita = 10;
                notif.Spustit = dtNow.AddSeconds(2);
                notif.Svatky = 0;

                // Same CDATA wrapping as the shorter overload, with "]]>" split by ObsahCData.
                aTelo = "<![CDATA[" + ObsahCData(aTelo) + "]]>";
                aPredmet = "<![CDATA[" + ObsahCData(aPredmet) + "]]>";
                // Same envelope as the shorter overload plus ASOsCislo and ASIdPodniku. The ids
                // are formatted with the current culture, so a fractional personal number would
                // use the system decimal separator.
                notif.Telo = "<ASNotif>" +
                    $"<ASTelo>{aTelo}</ASTelo><ASPredmet>" +
                    $"{aPredmet}</ASPredmet><ASHeslo>{SecurityElement.Escape(aHeslo)}</ASHeslo>" +
                    $"<ASEmail>{SecurityElement.Escape(aEmailPrijemce)}</ASEmail>" +
                    string.Format("<ASIDBlobu>{0}</ASIDBlobu>", aIdVL) +
    "<ASNazevBlobu>" + SecurityElement.Escape(aNazevVL) + "</ASNazevBlobu>" +
                    string.Format("<ASIDNapovedy>{0}</ASIDNapovedy>", aIdNapovedy) +
    "<ASNazevNapovedy>" + SecurityElement.Escape(aNazevNapovedy) + "</ASNazevNapovedy>" +
                    string.Format("<ASOsCislo>{0}</ASOsCislo>", aOsCislo) +
                    string.Format("<ASIdPodniku>{0}</ASIdPodniku>", aIdPodniku) +
                    "</ASNotif>";
                // Stage −2 is reached here without the "almost set" log line the shorter overload
                // writes.
                notif_id = -2;

                Adresat adresat1 = new Adresat();
                adresat1.Adres = aEmailPrijemce;
                adresat1.Typ = 2;
                adresat1.Cil = new CilAdresy((short)1);
                List<Adresat> col1 = new List<Adresat>();
                col1.Add(adresat1);

                notif_id = -3;

                PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                notif.Adresati = col1;

                PutToLog("Objekt Výplatní lístek je nastaven", logSource, logName, false, false);

                notif_id = -4;

                // The same check and the same stage-code handling as the shorter overload.
                notif.Kontrola(ref notif_id);

                PutToLog("Objekt Výplatní lístek prošel kontrolou", logSource, logName, false, false);

                // A negative code from Kontrola is returned directly; otherwise the object's Id is
                // returned below.
                if (notif_id < 0)
                {
                    return notif_id;
                }
                notif_id = notif.Id;

                PutToLog("Vytvořen záznam pro výplatní lístek s notif_id.id=" + notif_id.ToString(), logSource, logName, false, false);

                return notif_id;
            }
            catch (Exception ex)
            {
                PutToLog("Vstup do catch bloku v InputVyplatniListek", logSource, logName, true, false);
                PutToLog("Návratová hodnota z InputVyplatniListek je=" + notif_id.ToString(), logSource, logName, true, false);
                PutToLog(ex, true);
                return notif_id;
            }
        }

        /// <summary>
        /// Funkce ktera vytvari 2 notifikaci typu Hodnoceni. Pokud hodnoceny 
        /// obdrzi kod hodnoceni 1, pokud hodnoceny 2
        /// </summary>
        /// <param name="idHodnoticiAkce">Id akce, ktera notifikaci vyvolala</param>
        /// <param name="kolekceOsobnichCisel">Kolekce osobních čísel hodnocených zaměstnanců</param>
        /// <param name="predmetHodnotitel">Předmět e-mailové zprávy za hodnotitele</param>
        /// <param name="teloHodnotitel">Tělo e-mailové zprávy za hodnotitele</param>
        /// <param name="predmetHodnoceny">Předmět e-mailové zprávy za hodnoceného</param>
        /// <param name="teloHodnoceny">Tělo e-mailové zprávy za hodnoceného</param>
        /// <returns>Vráci id notifikace za hodnocení. Jestliže je s parametrem id_hodnoceni větší než 0 a attribut hodnoceny je 1, bude se
        /// zpráva odesílat na všechny přímé nadřízené (v případě, že je hodnocený ve správné pozici ve struktuře). Jestliže je attribut
        /// hodnoceny 2 bude se posílat na email zaměstnance. V ostatních případech se nasazuje notifikace na email z parametr hodnoceni
        /// </returns>
        public string InputHodnoceni(int idHodnoticiAkce, string kolekceOsobnichCisel, string predmetHodnotitel, string teloHodnotitel,
                                     string predmetHodnoceny, string teloHodnoceny)
        {
            // Result string: one notification id, or two joined by ";", or whatever was collected
            // before a failure.
            string ret = "";

            string logSource, logName;

            logSource = "OLE";
            logName = "Application";

            PutToLog("Vstup do metody InputHodnoceni", logSource, logName, false, false);
            PutToLog($"Vstupní parametry: idAkce={idHodnoticiAkce}, osCisla={kolekceOsobnichCisel}, predmetHodnotitel={predmetHodnotitel}, teloHodnotitel={teloHodnotitel}, " +
                     $"predmetHodnoceny={predmetHodnoceny}, teloHodnoceny={teloHodnoceny}", logSource, logName, false, false);

            // A well-formed JSON list of evaluator/evaluated pairs takes this first path. Any
            // other input (comma lists, null, invalid JSON) skips it and falls through to the
            // split-based path below.
            if (isRightJSONFormat(kolekceOsobnichCisel, out List<decimal> kolekceOsobnichCiselHodnotitel, out List<decimal> kolekceOsobnichCiselHodnoceny))
            {
                try
                {
                    // Both notifications get a seven-day window; the second one takes a fresh
                    // timestamp of its own.
                    var nowDate = DateTime.Now;
                    var laterDate = nowDate.AddDays(7);

                    int notif_id;

                    // First notification, type "hz_n", goes to the distinct evaluators taken from
                    // the JSON pairs.
                    var notif_ho = new Notif_hodnoceni();
                    notif_ho.TypHodnoceni = "hz_n";
                    notif_ho.Id_Akce = idHodnoticiAkce;
                    notif_ho.Predmet = predmetHodnotitel;
                    notif_ho.Telo = teloHodnotitel;
                    notif_ho.Aktivni = 1;
                    notif_ho.Datum_od = nowDate;
                    notif_ho.Datum_do = laterDate;
                    notif_ho.Cas_od = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, 0, 0, 0);
                    notif_ho.Cas_do = new DateTime(laterDate.Year, laterDate.Month, laterDate.Day, 23, 59, 59);
                    notif_ho.Grupa = 0;
                    notif_ho.Storno = 0;
                    notif_ho.Perioda = 0;
                    notif_ho.Perioda_typ = new TypPeriody((short)0);
                    notif_ho.Priorita = 30;
                    // Evaluation notifications start five seconds after creation and use priority
                    // 30, compared with 10 for pay slips.
                    notif_ho.Spustit = nowDate.AddSeconds(5);
                    notif_ho.Svatky = 0;

                    // The same staged codes −2, −3 and −4 as the pay-slip methods, but here they
                    // are written into the result string instead of ending the method.
                    notif_id = -2;

                    PutToLog("Objekt Hodnocení je téměř nastaven", logSource, logName, false, false);

                    var col1 = new List<Adresat>();

                    // One recipient per evaluator. Each e-mail is looked up in the telefony table
                    // from the row whose tel_kam begins with the work-e-mail label.
                    foreach (var osCislo in kolekceOsobnichCiselHodnotitel)
                    {
                        // The personal number is inserted into the SQL text directly; it comes
                        // from the deserialized decimal list.
                        string email = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + osCislo.ToString() +
                            " AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'");

                        // IsEmailAdres takes the address by reference. A failed check is only
                        // logged as important, and the address is still added as a recipient.
                        if (!IsEmailAdres(ref email))
                        {
                            PutToLog($"Email { email } nemá spávný tvar.", logSource, logName, true, true);
                        }

                        // Recipients use type 2 and target code 1, the same as pay slips.
                        var adresat = new Adresat();
                        adresat.Adres = email;
                        adresat.Typ = 2;
                        adresat.Cil = new CilAdresy((short)1);
                        col1.Add(adresat);

                        kolekceOsobnichCisel += osCislo.ToString() + ",";
                        notif_ho.AdresatiHodnoceni = kolekceOsobnichCisel;
                    }

                    notif_id = -3;

                    PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                    notif_ho.Adresati = col1;

                    PutToLog("Objekt Hodnocení je nastaven", logSource, logName, false, false);

                    notif_id = -4;

                    notif_ho.Kontrola(ref notif_id);

                    PutToLog("Objekt Hodnocení prošel kontrolou", logSource, logName, false, false);

                    // On success the id replaces the code; otherwise the negative code from
                    // Kontrola stays in notif_id.
                    if (notif_id >= 0)
                    {
                        notif_id = notif_ho.Id;
                        PutToLog("Vytvořeno Hodnocení s id=" + notif_id.ToString(), logSource, logName, false, false);
                    }

                    // The first part of the result is recorded before the second notification is
                    // built. If the code below throws, the caller still gets this id.
                    int notifID = notif_id;
                    ret = notifID.ToString();

                    // Second notification, type "hz_s", goes to the evaluated employees. It is
                    // created even when the first one failed its check.
                    var notif_hy = new Notif_hodnoceni();
                    notif_hy.TypHodnoceni = "hz_s";
                    notif_hy.Id_Akce = idHodnoticiAkce;
                    notif_hy.Predmet = predmetHodnoceny;
                    notif_hy.Telo = teloHodnoceny;
                    notif_hy.Aktivni = 1;
                    nowDate = DateTime.Now;
                    notif_hy.Datum_od = nowDate;
                    laterDate = nowDate.AddDays(7);
                    notif_hy.Datum_do = laterDate;
                    notif_hy.Cas_od = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, 0, 0, 0);
                    notif_hy.Cas_do = new DateTime(laterDate.Year, laterDate.Month, laterDate.Day, 23, 59, 59);
                    notif_hy.Grupa = 0;
                    notif_hy.Storno = 0;
                    notif_hy.Perioda = 0;
                    notif_hy.Perioda_typ = new TypPeriody((short)0);
                    notif_hy.Priorita = 30;
                    notif_hy.Spustit = nowDate.AddSeconds(5);
                    notif_hy.Svatky = 0;

                    notif_id = -2;

                    PutToLog("Objekt Hodnocení je téměř nastaven", logSource, logName, false, false);

                    var col2 = new List<Adresat>();

                    // Same lookup and recipient setup as for the evaluators, but over the distinct
                    // evaluated personal numbers.
                    foreach (var osCislo in kolekceOsobnichCiselHodnoceny)
                    {
                        string email2 = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + osCislo.ToString() +
                            " AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'");

                        if (!IsEmailAdres(ref email2))
                        {
                            PutToLog($"Email { email2} nemá spávný tvar.", logSource, logName, true, true);
                        }

                        var adresat = new Adresat();
                        adresat.Adres = email2;
                        adresat.Typ = 2;
                        adresat.Cil = new CilAdresy((short)1);
                        col2.Add(adresat);
                        kolekceOsobnichCisel += osCislo.ToString() + ",";
                    }

                    // The string built up across both loops is stored once after the loop, where
                    // the first notification stored it on every pass.
                    notif_hy.AdresatiHodnoceni = kolekceOsobnichCisel;

                    notif_id = -3;

                    PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                    notif_hy.Adresati = col2;

                    PutToLog("Objekt Hodnocení je nastaven", logSource, logName, false, false);

                    notif_id = -4;

                    notif_hy.Kontrola(ref notif_id);

                    PutToLog("Objekt Hodnocení prošel kontrolou", logSource, logName, false, false);

                    // Same success rule as the first notification: the Id replaces a non-negative
                    // code.
                    if (notif_id >= 0)
                    {
                        notif_id = notif_hy.Id;
                        PutToLog("Vytvořeno Hodnocení s id=" + notif_id.ToString(), logSource, logName, false, false);
                    }

                    int notifID2 = notif_id;
                    // The final result is "first;second", where either part may be a negative
                    // stage code.
                    ret = ret + ";" + notifID2.ToString();
                }
                catch (Exception ex)
                {
                    PutToLog("Vstup do catch bloku v novém bloku InputHodnoceni", logSource, logName, true, false);
                    PutToLog(ex.Message, logSource, logName, true, true);
                    PutToLog("Návratová hodnota z nového bloku InputHodnoceni je=" + ret, logSource, logName, true, false);
                    // A failure in this path returns only the ids collected so far, possibly an
                    // empty string, and never falls through to the older path below.
                    return ret;
                }

                return ret;
            }

            try
            {
                PutToLog("Vstup do try bloku v InputHodnoceni", logSource, logName, false, false);

                var hodnotitel = new List<OSC_POMER>();

                // Older input: personal numbers separated by commas or semicolons; entries that do
                // not parse as int are skipped silently. For "12,x;34" this gives 12 and 34.
                string[] oscisla = kolekceOsobnichCisel.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var oscislo in oscisla)
                {
                    int nOsCislo = -1;
                    // Each parsed number becomes an OSC_POMER carrying only Os_cislo.
                    if (int.TryParse(oscislo, out nOsCislo))
                    {
                        hodnotitel.Add(new OSC_POMER { Os_cislo = nOsCislo });
                    }
                }

                // Set when any of the three self-evaluation parameters is currently valid and has
                // the value 1. It decides whether the second, "hz_s" notification is created.
                bool posilatPrimPodrizenym = false;

                // Kontrola, jestli se ma posilat hodnocenym taky

                using (IDataReader rd = SqlPrikaz.ExecuteReader("SELECT hodnota, plati_od, plati_do FROM hz_parametry WHERE (polozka = 'cile_samohodnoceni' OR polozka = 'komp_samohodnoceni' OR polozka = 'slov_samohodnoceni')"))
                {
                    // Every matching parameter row is checked; one row with value 1 within its
                    // validity is enough.
                    while (rd.Read())
                    {
                        var datumOd = GetNullOrData.GetDateTime(rd, "plati_od");
                        DateTime od = datumOd.HasValue
                                      ? new DateTime(datumOd.Value.Year, datumOd.Value.Month, datumOd.Value.Day, 0, 0, 0)
                                      : DateTime.MinValue;
                        var datumDo = GetNullOrData.GetDateTime(rd, "plati_do");
                        // Validity runs from plati_od at 00:00:00 to plati_do at 23:59:59. A
                        // missing bound is open, using DateTime.MinValue or DateTime.MaxValue.
                        DateTime @do = datumDo.HasValue
                                       ? new DateTime(datumDo.Value.Year, datumDo.Value.Month, datumDo.Value.Day, 23, 59, 59)
                                       : DateTime.MaxValue;

                        var datumDb = DateTime.Now;

                        // Only parameters valid at the current moment count.
                        if (od <= datumDb && datumDb <= @do)
                        {
                            var osCislo = (string)rd[0];
                            int osObcisloInt;
                            // The value is read as text. "1" turns the flag on, other numbers
                            // leave it as is, and non-numeric text is logged as an important
                            // error.
                            if (int.TryParse(osCislo, out osObcisloInt))
                            {
                                if (osObcisloInt == 1)
                                {
                                    posilatPrimPodrizenym = true;
                                }
                            }
                            else
                            {
                                PutToLog($"Osobní číslo {osCislo} není ve správném formátu.", logSource, logName, true, true);
                            }
                        }
                    }
                }

                // NajdiPrimeNadrizene is called for each evaluator on a fresh StrukturaOrganizace
                // instance.
                foreach (var x in hodnotitel)
                {
                    StrukturaOrganizace pom = new StrukturaOrganizace();
                    pom.NajdiPrimeNadrizene(x);
                }

                // Prvni odeslat hodnotiteli

                var notif = new Notif_hodnoceni();
                // The "hz_n" notification in this path uses the same seven-day window, priority 30
                // and five-second delay as in the JSON path.
                notif.TypHodnoceni = "hz_n";
                notif.Id_Akce = idHodnoticiAkce;
                notif.Predmet = predmetHodnotitel;
                notif.Telo = teloHodnotitel;
                notif.Aktivni = 1;
                DateTime dtNow = DateTime.Now;
                notif.Datum_od = dtNow;
                DateTime dtEnd = dtNow.AddDays(7);
                notif.Datum_do = dtEnd;
                notif.Cas_od = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
                notif.Cas_do = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 23, 59, 59);
                notif.Grupa = 0;
                notif.Storno = 0;
                notif.Perioda = 0;
                notif.Perioda_typ = new TypPeriody((short)0);
                notif.Priorita = 30;
                notif.Spustit = dtNow.AddSeconds(5);
                notif.Svatky = 0;

                int notif_id = -2;

                PutToLog("Objekt Hodnocení je téměř nastaven", logSource, logName, false, false);

                var col1 = new List<Adresat>();

                // One recipient per parsed personal number, looked up in the telefony table with
                // the same work-e-mail filter.
                foreach (var x in hodnotitel)
                {
                    string email = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + x.ToString() +
                        " AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'");

                    if (!IsEmailAdres(ref email))
                    {
                        PutToLog($"Email { email } nemá spávný tvar.", logSource, logName, true, true);
                    }

                    var adresat = new Adresat();
                    adresat.Adres = email;
                    adresat.Typ = 2;
                    adresat.Cil = new CilAdresy((short)1);
                    col1.Add(adresat);

                    kolekceOsobnichCisel += x.Os_cislo.ToString() + ",";
                }
                notif.AdresatiHodnoceni = kolekceOsobnichCisel;

                notif_id = -3;

                PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                notif.Adresati = col1;

                PutToLog("Objekt Hodnocení je nastaven", logSource, logName, false, false);

                notif_id = -4;

                notif.Kontrola(ref notif_id);

                PutToLog("Objekt Hodnocení prošel kontrolou", logSource, logName, false, false);

                // A non-negative code is replaced by the object's Id, otherwise the negative stage
                // code becomes the result.
                if (notif_id >= 0)
                {
                    notif_id = notif.Id;
                    PutToLog("Vytvořeno Hodnocení s id=" + notif_id.ToString(), logSource, logName, false, false);
                }
                // Without the self-evaluation flag the result is this single value.
                ret = notif_id.ToString();

                // A posledne hodnocenym

                if (posilatPrimPodrizenym)
                {
                    // In this path the "hz_s" notification is sent to the same recipient list as
                    // the first one.
                    notif = new Notif_hodnoceni();
                    notif.TypHodnoceni = "hz_s";
                    notif.Id_Akce = idHodnoticiAkce;
                    notif.Predmet = predmetHodnoceny;
                    notif.Telo = teloHodnoceny;
                    notif.Aktivni = 1;
                    dtNow = DateTime.Now;
                    notif.Datum_od = dtNow;
                    dtEnd = dtNow.AddDays(7);
                    notif.Datum_do = dtEnd;
                    notif.Cas_od = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);
                    notif.Cas_do = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day, 23, 59, 59);
                    notif.Grupa = 0;
                    notif.Storno = 0;
                    notif.Perioda = 0;
                    notif.Perioda_typ = new TypPeriody((short)0);
                    notif.Priorita = 30;
                    notif.Spustit = dtNow.AddSeconds(5);
                    notif.Svatky = 0;

                    notif_id = -2;

                    PutToLog("Objekt Hodnocení je téměř nastaven", logSource, logName, false, false);

                    col1 = new List<Adresat>();

                    // Rebuilds the recipient list from the same personal numbers as the first
                    // notification.
                    foreach (var x in hodnotitel)
                    {
                        string email = SqlPrikaz.ExecuteScalarString("SELECT tel_cislo FROM telefony WHERE os_cislo = " + x +
                            " AND UPPER(tel_kam) LIKE 'E-MAIL DO PRÁCE%'");

                        if (!IsEmailAdres(ref email))
                        {
                            PutToLog($"Email { email } nemá spávný tvar.", logSource, logName, true, true);
                        }

                        var adresat = new Adresat();
                        adresat.Adres = email;
                        adresat.Typ = 2;
                        adresat.Cil = new CilAdresy((short)1);
                        col1.Add(adresat);
                        kolekceOsobnichCisel += x.Os_cislo.ToString() + ",";
                    }

                    notif.AdresatiHodnoceni = kolekceOsobnichCisel;

                    notif_id = -3;

                    PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                    notif.Adresati = col1;

                    PutToLog("Objekt Hodnocení je nastaven", logSource, logName, false, false);

                    notif_id = -4;

                    notif.Kontrola(ref notif_id);

                    PutToLog("Objekt Hodnocení prošel kontrolou", logSource, logName, false, false);

                    if (notif_id >= 0)
                    {
                        notif_id = notif.Id;
                        PutToLog("Vytvořeno Hodnocení s id=" + notif_id.ToString(), logSource, logName, false, false);
                    }

                    int notifID = notif_id;
                    // With the flag set, the result becomes "first;second", as in the JSON path.
                    ret = ret + ";" + notifID.ToString();
                }
                return ret;
            }
            catch (Exception ex)
            {
                PutToLog("Vstup do catch bloku v deprecated InputHodnoceni", logSource, logName, true, false);
                PutToLog(ex.Message, logSource, logName, true, true);
                PutToLog("Návratová hodnota z deprecated InputHodnoceni je=" + ret, logSource, logName, true, false);
                // As in the JSON path, exceptions are logged and only the partial result goes back
                // to the caller.
                return ret;
            }
        }

        /// <summary>
        /// Upravi text pro vlozeni do sekce CDATA (rozdeli sekvenci "]]>")
        /// </summary>
        private static string ObsahCData(string text)
        {
            // Closes the current CDATA section just before the ">" and opens a new one. "a]]>b"
            // becomes "a]]]]><![CDATA[>b", and after wrapping it parses back to "a]]>b".
            return text == null ? null : text.Replace("]]>", "]]]]><![CDATA[>");
        }

        /// <summary>
        /// Kontrola správnosti kolekce osobních čisel
        /// </summary>
        /// <param name="kolekceOsobnichCisel">Vstupní kolekce zaměstnanců, která musí mít správný formát JSON.</param>
        /// <param name="kolekceOsobnichCiselHodnotitel">Kolekce osobních čísel hodnotitelů.</param>
        /// <param name="kolekceOsobnichCiselHodnoceny">Kolekce osobních čísel hodnocených zaměstnanců.</param>
        /// <returns>Pravda/nepravda, jestli je správný formát vstupní kolekce.</returns>
        private bool isRightJSONFormat(string kolekceOsobnichCisel, out List<decimal> kolekceOsobnichCiselHodnotitel, out List<decimal> kolekceOsobnichCiselHodnoceny)
        {
            // Stays false unless deserializing and collecting both finish without an exception.
            bool isRightJSONFormat = false;
            kolekceOsobnichCiselHodnotitel = new List<decimal>();
            kolekceOsobnichCiselHodnoceny = new List<decimal>();

            try
            {
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                // Expects a JSON array of objects with os_cislo_ho and os_cislo_hy. Null or
                // malformed text throws and is caught below, giving false; "[]" gives true with
                // two empty lists.
                var jsonList = javaScriptSerializer.Deserialize<List<JSONHodnoceni>>(kolekceOsobnichCisel);
                foreach (var jsonHodnoceni in jsonList)
                {
                    var kolekceHodnotitel = jsonHodnoceni.os_cislo_ho;
                    var kolekceHodnoceny = jsonHodnoceni.os_cislo_hy;

                    // Duplicates are dropped while the first-seen order is kept. For pairs (5,7)
                    // and (5,8) the evaluators are [5] and the evaluated are [7,8].
                    if (!kolekceOsobnichCiselHodnotitel.Contains(kolekceHodnotitel))
                    {
                        kolekceOsobnichCiselHodnotitel.Add(kolekceHodnotitel);
                    }
                    if (!kolekceOsobnichCiselHodnoceny.Contains(kolekceHodnoceny))
                    {
                        kolekceOsobnichCiselHodnoceny.Add(kolekceHodnoceny);
                    }
                }
                // True only after every element was processed.
                isRightJSONFormat = true;
            }
            catch (Exception)
            { }

            // The out lists always exist, even when false is returned.
            return isRightJSONFormat;
        }

        /// <summary>
        /// Funkce ktera odesila Testovaci email na aplikacni server
        /// </summary>
        /// <param name="emailPrijemce">Emai kam se ma posilat testovaci email</param>
        /// <param name="predmet">Syntax emailu kam pozname predmet emailu</param>
        /// <param name="telo">Syntax emailu kam jiz pozname telo emailu</param>
        /// <param name="idBlobu">Cislo BLOBu</param>
        /// <param name="nazevPrilohy">Samotny nazev prilohy</param>
        /// <returns>Vraci cislo notifikace pokud je vse spravne a pokud dojde k nejake chybe tak se vraci -1 pokud je 
        /// metoda Kontrola false tak je vraceno -2 pokud se nepodari nastavit email a metoda Kontrola probehne v poradku 
        /// tak je vraceno -3 a pokud se nepodari nastavit email tak je vraceno -4 </returns>
        public int InputTestovaciEmail(string emailPrijemce, string predmet, string telo, int idBlobu, string nazevPrilohy)
        {
            string logSource = "OLE Test";
            string logName = "Application";

            int notif_id = -1;

            try
            {
                // A null attachment name becomes empty, and any other is trimmed before it is
                // stored.
                if (nazevPrilohy == null)
                {
                    nazevPrilohy = "";
                }
                else
                {
                    nazevPrilohy = nazevPrilohy.Trim();
                }

                Notif_testEmailu notif = new Notif_testEmailu();
                notif.Predmet = predmet;
                notif.EMail = emailPrijemce;
                notif.IdBlobuPrilohy = idBlobu;
                notif.Aktivni = 1;

                DateTime dtNow = DateTime.Now;
                notif.Datum_od = dtNow;
                // Test e-mails are valid for only one minute, and Cas_od and Cas_do keep exact
                // times instead of being widened to whole days.
                DateTime dtEnd = dtNow.AddMinutes(1);
                notif.Datum_do = dtEnd;
                // A test that the server does not pick up within this minute stays unsent;
                // GetVysledekNotifikace reports that case.
                notif.Cas_od = dtNow;
                notif.Cas_do = dtEnd;
                notif.Grupa = 0;
                notif.Storno = 0;
                notif.Perioda = 0;
                notif.Perioda_typ = new TypPeriody((short)0);
                notif.Priorita = 10;
                notif.Spustit = dtNow.AddSeconds(2);
                notif.Svatky = 0;
                notif.Telo = telo;
                notif.Predmet = predmet;
                notif.EMail = emailPrijemce;
                notif.IdBlobuPrilohy = idBlobu;
                notif.NazevPrilohy = nazevPrilohy;
                // Stage −2: the test notification is filled. The second round of Predmet, EMail
                // and IdBlobuPrilohy assignments above sets the same values again.
                notif_id = -2;

                PutToLog("Objekt Testovací E-mail je téměř nastaven", logSource, logName, false, false);

                Adresat adresat1 = new Adresat();
                adresat1.Adres = emailPrijemce;
                // Test recipients use type 0, where pay slips and evaluations use 2.
                adresat1.Typ = 0;
                adresat1.Cil = new CilAdresy((short)1);
                List<Adresat> col1 = new List<Adresat>();
                col1.Add(adresat1);

                notif_id = -3;

                PutToLog("Objekt Adresát je nastaven", logSource, logName, false, false);

                notif.Adresati = col1;

                PutToLog("Objekt Testovací E-mail je nastaven", logSource, logName, false, false);

                notif_id = -4;

                // Same check protocol as the other methods: a negative code afterwards means
                // failure.
                notif.Kontrola(ref notif_id);

                PutToLog("Objekt Testovací E-mail prošel kontrolou", logSource, logName, false, false);

                // A failed check returns its negative code, and success returns the object's Id
                // below.
                if (notif_id < 0)
                {
                    return notif_id;
                }
                notif_id = notif.Id;

                PutToLog("Vytvořen Testovací E-mail s id=" + notif_id.ToString(), logSource, logName, false, false);

                return notif_id;
            }
            catch (Exception ex)
            {
                PutToLog("Vstup do catch bloku v InputTestovaciEmail", logSource, logName, true, false);
                PutToLog(ex.Message, logSource, logName, true, true);
                PutToLog("Návratová hodnota z InputTestovaciEmail je=" + notif_id.ToString(), logSource, logName, true, false);
                PutToLog(ex, true);
                // Unlike the other entry points, this method passes the exception on to its caller
                // after logging it, instead of returning a code.
                throw ex;
            }
        }

        /// <summary>
        /// Funkce ktera slouži pro zjištění stavu vzniklého procesu v legacy.
        /// </summary>
        /// <param name="notifId">Id notifikace</param>
        /// <returns>Funkce vraci info o situaci v DB po pokusu odeslat email</returns>
        public string GetVysledekNotifikace(int notifId)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            short typ = -1;
            // The id is an int formatted into the query text; the notification header is read from
            // zpr_notif.
            string qry1 = string.Format("SELECT storno, aktivni, typ FROM zpr_notif WHERE id = {0}", notifId);

            short storno = -1;
            short aktivni = -1;
            // Counts the header rows; anything other than exactly one row stops the report below.
            int celkem_zaznamu = 0;
            using (IDataReader rd = SqlPrikaz.ExecuteReader(qry1))
            {
                // When several rows come back, the flags of the last row read are the ones kept.
                while (rd.Read())
                {
                    celkem_zaznamu += 1;
                    // Null columns come back as −1, which the report below shows as "could not be
                    // loaded".
                    storno = GetNullOrData.GetInt16(rd, "storno", -1);
                    aktivni = GetNullOrData.GetInt16(rd, "aktivni", -1);
                    typ = GetNullOrData.GetInt16(rd, "typ", -1);
                }
            }

            string qry = string.Format("SELECT chyba, info, vlozeno, odeslano, stav, pokus FROM zpravy WHERE notif_id = {0}", notifId);

            string chyba = "";
            string info = "";
            string dt_vlozeno = "";
            string dt_odeslano = "";
            short stav = -1;
            short pokus = -1;
            int celkem_zprav = 0;
            using (IDataReader rd = SqlPrikaz.ExecuteReader(qry))
            {
                // Message rows from zpravy for this notification; with several rows only the last
                // one's values remain.
                while (rd.Read())
                {
                    celkem_zprav += 1;
                    chyba = GetNullOrData.GetString(rd, "chyba");
                    info = GetNullOrData.GetString(rd, "info");
                    dt_vlozeno = GetNullOrData.GetString(rd, "vlozeno");
                    dt_odeslano = GetNullOrData.GetString(rd, "odeslano");
                    stav = GetNullOrData.GetInt16(rd, "stav", -1);
                    pokus = GetNullOrData.GetInt16(rd, "pokus", -1);
                }
            }

            // With zero or several header rows only the count is reported, and the message rows
            // are ignored.
            if (celkem_zaznamu != 1)
            {
                sb = sb.Append("Nesprávný počet notifikací: ").AppendLine(celkem_zaznamu.ToString());
                return sb.ToString();
            }
            else
            {
                // Storno: −1 unreadable, 1 cancelled, any other value not cancelled.
                if (storno == -1)
                {
                    sb = sb.AppendLine("Flag storno notifikace se nepodařilo načíst.");
                }
                else if (storno == 1)
                {
                    sb = sb.AppendLine("Notifikace je stornována.");
                }
                else
                {
                    sb = sb.AppendLine("Notifikace není stornována.");
                }

                if (aktivni == -1)
                {
                    sb = sb.AppendLine("Flag aktivni notifikace se nepodařilo načíst.");
                }
                else if (aktivni == 1)
                {
                    sb = sb.AppendLine("Notifikace je aktivní.");
                }
                else
                {
                    sb = sb.AppendLine("Notifikace není aktivní.");
                }

                // Message details are reported only when exactly one message row exists.
                if (celkem_zprav != 1)
                {
                    sb = sb.Append("Nesprávný počet zpráv: ").AppendLine(celkem_zprav.ToString());
                }
                else
                {
                    // An error text takes precedence; the info text is shown only when there is no
                    // error.
                    if (!string.IsNullOrWhiteSpace(chyba))
                    {
                        sb = sb.Append("Navrácená chyba: ").AppendLine(chyba);
                    }
                    else if (!string.IsNullOrWhiteSpace(info))
                    {
                        sb = sb.Append("Návratová informace: ").AppendLine(info);
                    }

                    if (!string.IsNullOrWhiteSpace(dt_vlozeno))
                    {
                        sb = sb.Append("Zpráva vložena ").AppendLine(dt_vlozeno);
                    }

                    if (!string.IsNullOrWhiteSpace(dt_odeslano))
                    {
                        sb = sb.Append("Zpráva odeslána ").AppendLine(dt_odeslano);
                    }

                    if (stav == 1)
                    {
                        sb = sb.AppendLine("Stav zprávy - aktivní");
                    }
                    else if (stav == 0)
                    {
                        sb = sb.AppendLine("Stav zprávy - neaktivní");
                    }
                    else
                    {
                        sb = sb.AppendLine("Flag stav se nepodařilo načíst");
                    }

                    // Prints the pokus column against a fixed "/ 10"; −1 appears when the column
                    // was null.
                    sb = sb.Append("Počet zbývajících pokusů: ").Append(pokus).AppendLine(" / 10");
                }

                // Types other than the test e-mail get only the diagnostic lines collected in sb.
                if (typ != (short)Zprava.TypZpravy.typTestEmail)
                {
                    return sb.ToString();
                }
                else
                {
                    // For test e-mails a friendlier summary is built in sb2. A notification that
                    // is still active means the server has not processed it.
                    if (aktivni == 1)
                    {
                        sb2 = sb2.AppendLine("E-mailová zpráva stále čeká v aplikačním serveru. Aplikační server pravděpodobně není spuštěn.");
                    }
                    else if (stav == 0)
                    {
                        // An inactive message with a send time returns only the success summary,
                        // without the diagnostic block. Without a send time, sb2 ends up holding
                        // just the diagnostic block.
                        if (!string.IsNullOrWhiteSpace(dt_odeslano))
                        {
                            sb2 = sb2.Append("Zpráva byla v pořádku odeslána ").AppendLine(dt_odeslano);

                            if (!string.IsNullOrWhiteSpace(info))
                            {
                                sb2 = sb2.Append("Návratová informace: ").AppendLine(info);
                            }

                            return sb2.ToString();
                        }
                    }
                    else
                    {
                        // A message state other than 0 means the test was not sent.
                        sb2 = sb2.AppendLine("Zpráva nebyla odeslána. Pravděpodobně je chybně nastavený aplikační server.");
                    }

                    // The full diagnostic text from sb is appended under a header after the
                    // summary.
                    sb2 = sb2.AppendLine().AppendLine().AppendLine("Následují ladící informace: ").Append(sb);
                }
            }

            // Reached only for test e-mails whose summary did not already return above.
            return sb2.ToString();
        }

        /// <summary>
        /// Funkce ktera vraci vyplatni listky
        /// </summary>
        /// <param name="sObdobi">Formát data YYYY-MM-DD</param>
        /// <returns></returns>
        public string GetVyplatniListky(string sObdobi, decimal dcOsCislo)
        {
            // Convert.ToDateTime parses with the current culture. Text it cannot read throws
            // FormatException, while a null string gives DateTime.MinValue.
            TDate dObdobi = (TDate)Convert.ToDateTime(sObdobi);
            var pom = new AlriDor.Personal.VyplatniListek();
            // The date goes through TDate and back to DateTime before being formatted by
            // SqlPrikaz.DateTimeToString for the lookup.
            string sDatum = AlriDor.Data.SqlPrikaz.DateTimeToString((DateTime)dObdobi);

            // The list of pay slips sent for the period is returned as a JSON string.
            return AlriDor.Funkce.F_Json.Serialize(pom.SeznamOdeslanychVL(sDatum));
        }
    }
}
