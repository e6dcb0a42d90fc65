/*
 * Imports attendance passages from XML files in an input directory into the PriveNor API, one
 * record per accepted event. Process reads the directory parameters and loads the code-to-terminal
 * map from dch_kody. It then hands each *.xml file to _ProcessFile, which parses the file as an
 * HRCC1UPTEVEN01 document, converts each event's reason code through _ConvertCode and posts the
 * event as JSON through BelvaRia. A fully processed file is moved to the output directory under an
 * __OK_ name, and its older error logs are removed. A failed file stays where it is, and its
 * errors are appended to a per-run __Error_ log beside it.
 */
using ASClasses;
using ASServer.Configuration;
using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor;
using AlriDor.Prenosy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ASServer.Pelberex;

using static ASServer.Objects;
namespace ASServer.Tasks
{
    class N123_ImportPruchoduPelberex : Notification
    {
        /// <summary>
        /// Maps vyr_kod to ext_terminal, ignoring case, so codes that differ only in letter case
        /// share one entry. A null value means the code exists but has no terminal. _LoadTerminals
        /// rebuilds the map on each run.
        /// </summary>
        private readonly Dictionary<string, string> _terminals = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stamp at minute precision, fixed once per run. Every error log of that run uses it, so
        /// all errors for one input file land in one log. A rerun within the same minute appends to
        /// that same log.
        /// </summary>
        private string _errLogTimestamp;
        /// <summary>
        /// Overwritten from Specifikum05 at the start of each Process call.
        /// </summary>
        private bool _validateHRCCSchema = true;

        public override ENotifikaceInfoKod KodInfo
        {
            get { return ENotifikaceInfoKod.N123ImportPruchoduPelberex; }
        }

        public override string NazevTypu
        {
            get { return "Import průchodů"; }
        }

        public override void Prepare()
        {
        }

        public override void Process()
        {
            string inputDir = DataInfo.TaskParameters.Specifikum01;
            string outputDir = DataInfo.TaskParameters.Specifikum02;
            // Validation is turned on only when the trimmed value is exactly 1. A null or any
            // other value turns it off.
            _validateHRCCSchema = DataInfo.TaskParameters.Specifikum05?.Trim() == "1";

            try
            {
                // Terminals are loaded before the parameter checks, so a database failure is
                // reported even when the directory parameters are also missing.
                _LoadTerminals();
                // Set before any file is handled, because both the failure message below and
                // _WriteHRCCErrorLog build the log name from it.
                _errLogTimestamp = DateTime.Now.ToString("yyyyMMddHHmm");

                if (string.IsNullOrEmpty(inputDir))
                    throw new Exception("Parametr pro vstupní adresář není vyplněn.");
                if (string.IsNullOrEmpty(outputDir))
                    throw new Exception("Parametr pro výstupní adresář není vyplněn.");

                ASAudit.Write(this, "Spuštění zpracování. Vstupní adresář: " + inputDir + ", výstupní adresář: " + outputDir + ".");

                // Only the top level of the input directory is searched.
                string[] files = Directory.GetFiles(inputDir, "*.xml");
                ASAudit.Write(this, string.Format("Počet souborů ke zpracování: {0}.", files.Length));

                foreach (string file in files)
                {
                    string error = string.Empty;

                    // The file is moved only when every one of its events succeeded. A partly
                    // failed file stays in place and is read again in full on the next run.
                    if (_ProcessFile(file, outputDir, out error))
                    {
                        // An IOException from the move is not caught inside the loop. It stops the
                        // remaining files and reaches the outer catch.
                        _MoveFileToDir(file, outputDir);
                        SaveInfo("Soubor " + file + " byl úspěšně zpracován a přesunut do adresáře " + outputDir + ".");
                        
                        // Runs after the move, so error logs left by earlier failed runs of this
                        // file are removed only once the file has been imported.
                        _DeleteLogFile(file);
                    }
                    else
                    {
                        // The message names the log by file name only; the log itself lies in the
                        // input directory.
                        SaveErr("Soubor " + file + " nebyl zpracován. Více informací ve " + Path.GetFileNameWithoutExtension(file) + "__Error_" + _errLogTimestamp + ".log", false);
                    }
                }

                if(files.Length == 0)
                {
                    SaveInfo("Nebyl nalezen žádný soubor ke zpracování.");
                }
            }
            catch (Exception err)
            {
                SaveErr(err.Message, false);
            }
        }

        /// <summary>
        /// Moves the input file into aOutputDir and puts __OK_ plus a stamp at seconds precision
        /// before the extension, so ev.xml becomes ev__OK_ followed by 14 digits and .xml.
        /// File.Move fails if that target already exists. Any failure is rethrown as an IOException
        /// that carries the original as its inner exception.
        /// </summary>
        private void _MoveFileToDir(string aFile, string aOutputDir)
        {
            string fileNameWithoutExt = string.Empty;
            string fileExtension = string.Empty;

            try
            {
                fileNameWithoutExt = Path.GetFileNameWithoutExtension(aFile);
                fileExtension = Path.GetExtension(aFile);
                string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                System.IO.File.Move(aFile, aOutputDir + '\\' + fileNameWithoutExt + "__OK_" + timestamp +  fileExtension);
            }
            catch (Exception ex)
            {
                throw new IOException("Při kopírování souboru " + fileNameWithoutExt + " do adresáře " + aOutputDir + ", nastala chyba.", ex);
            }
        }

        /// <summary>
        /// Deletes every log in the input file's directory whose name is the file name followed by
        /// __Error_ and ending in .log, whatever its run stamp. Failures while listing or deleting
        /// are ignored, so cleanup cannot turn a successful import into an error.
        /// </summary>
        private void _DeleteLogFile(string aFile)
        {
            try
            {
                string directory = Path.GetDirectoryName(aFile);
                string filePattern = Path.GetFileNameWithoutExtension(aFile) + "__Error_*.log";

                foreach (string logFile in Directory.GetFiles(directory, filePattern))
                {
                    File.Delete(logFile);
                    ASAudit.Write(this, "Smazán chybový log: " + logFile + ".");
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Entry point for one file. It delegates to _ProcessFileHRCC and turns any exception
        /// escaping from it into a false result, with aError set to the exception message.
        /// </summary>
        private bool _ProcessFile(string aFile, string aOutputDir, out string aError)
        {
            try
            {
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(aFile);
                
                return _ProcessFileHRCC(aFile, aOutputDir, out aError);
            }
            catch (Exception ex)
            {
                ASAudit.Write(this, "Při zpracování souboru " + aFile + " nastala chyba: " + ex.Message, true);
                aError = ex.Message;
                return false;
            }
        }

        private bool _ProcessFilePRI(string aFile, string aOutputDir, string aError)
        {
            try
            {
                ASAudit.Write(this, "Zpracování souboru: " + aFile + ".");
            }
            catch (Exception ex)
            {
                ASAudit.Write(this, "Při zpracování souboru " + aFile + " nastala chyba: " + ex.Message, true);
                aError = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Zpracuje textový soubor ISU <TT> (nepřítomnosti, omluvené absence) a vloží do importní tabulky.
        /// Formát streamu:
        /// Ze vstupního ASCII souboru se načítají datové zápisy. Ty jsou uloženy v ASCII řádcích.
        /// Každý řádek obsahuje 7 pevně definovaných polí, která jsou oddělena tabulátorem.
        /// 
        /// Pořadí pole:
        ///      Položka formátu / Popis pole / Délka v kar.
        /// 1.   STRING(10)      PERSONNEL_NUMBER                                10
        /// 2.   STRING(8)       FROM_DATE                                        8
        /// 3.   STRING(8)       TO_DATE                                          8
        /// 4.   STRING(4)       ABSENCE_TYPE                                     4
        /// 5.   STRING(6)       START_TIME                                       6
        /// 6.   STRING(6)       END_TIME                                         6
        /// 7.   DEC(9,2)        ABS_ATT_HOURS                                    9
        /// 
        /// např: 
        /// 10234567<TT>20260115<TT>20260115<TT>V1  <TT>080000<TT>100000<TT>2     
        /// 10234567<TT>20260116<TT>20260116<TT>V1  <TT>080000<TT>100000<TT>2     
        /// 10234567<TT>20260116<TT>20260120<TT>M   <TT><TT><TT>                   </summary>
        /// <param name="aFile">Jméno souboru, který má být zpracován.</param>
        /// <param name="aOutputDir">Výstupní adresář, kam by měl být soubor přenesen při úspěšném zpracování.</param>
        /// <param name="aError">Případná chyba.</param>
        /// <returns>false v případě chyby.</returns>
        private bool _ProcessFileNEP(string aFile, string aOutputDir, string aError)
        {
            try
            {
                ASAudit.Write(this, "Zpracování souboru: " + aFile + ".");

                int lineNumber = 0;
                foreach (string rawLine in File.ReadLines(aFile))
                {
                    lineNumber++;
                    if (string.IsNullOrWhiteSpace(rawLine))
                    {
                        continue;
                    }

                    string[] columns = rawLine.Split('\t');
                    if (columns.Length != 7)
                    {
                        throw new Exception(String.Format("Soubor {0}, řádek {1}: očekáváno 7 polí, nalezeno {2}.", aFile, lineNumber, columns.Length));
                    }

                    string osCislo = columns[0].Trim();
                    string fromDateStr = columns[1].Trim();
                    string toDateStr = columns[2].Trim();
                    string kod = columns[3].Trim();      // ABSENCE_TYPE — k derivaci terminálu
                    string startTime = columns[4].Trim();
                    string endTime = columns[5].Trim();
                    string absenceHoursStr = columns[6].Trim();

                    DateTime fromDate;
                    if (!DateTime.TryParseExact(fromDateStr, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out fromDate))
                        throw new Exception(String.Format("Soubor {0}, řádek {1}: neplatné FROM_DATE '{2}'.", aFile, lineNumber, fromDateStr));

                    DateTime toDate;
                    if (!DateTime.TryParseExact(toDateStr, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out toDate))
                        throw new Exception(String.Format("Soubor {0}, řádek {1}: neplatné TO_DATE '{2}'.", aFile, lineNumber, toDateStr));

                    decimal? absenceHours = null;
                    if (!string.IsNullOrEmpty(absenceHoursStr))
                    {
                        decimal absenceHoursParsed;
                        if (!decimal.TryParse(absenceHoursStr, NumberStyles.Number, CultureInfo.InvariantCulture, out absenceHoursParsed))
                            throw new Exception(String.Format("Soubor {0}, řádek {1}: neplatné ABS_ATT_HOURS '{2}'.", aFile, lineNumber, absenceHoursStr));
                        absenceHours = absenceHoursParsed;
                    }

                    string terminal = _GetTerminal(kod);

                    string jsonData = "{\"OsCislo\":" + _JsonString(osCislo) + ","
                        + String.Format("\"CisloPom\":\"{0:yyyy-MM-dd}\",", fromDate)
                        + String.Format("\"toDate\":\"{0:yyyy-MM-dd}\",", toDate)
                        + "\"Kod\":" + _JsonString(kod) + ","
                        + "\"startTime\":" + _JsonString(startTime) + ","
                        + "\"endTime\":" + _JsonString(endTime) + ","
                        + "\"absenceHours\":" + (absenceHours.HasValue ? absenceHours.Value.ToString(CultureInfo.InvariantCulture) : "null") + ","
                        + "\"terminal\":" + _JsonString(terminal) + "}";


                    BelvaRia data = new BelvaRia(APIType.PriveNor);
                    data.InsertData("ImportPruchodu", jsonData);
                }
            }
            catch (Exception ex)
            {
                ASAudit.Write(this, "Při zpracování souboru " + aFile + " nastala chyba: " + ex.Message, true);
                aError = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses one HRCC1UPTEVEN01 file and posts each accepted event separately. An error in a
        /// single event is logged and the loop carries on, so later events are still inserted.
        /// aError keeps only the last such message, and any event error makes the method return
        /// false. Errors before the loop, such as load or schema failures, return false at once.
        /// </summary>
        private bool _ProcessFileHRCC(string aFile, string aOutputDir, out string aError)
        {
            aError = string.Empty;

            try
            {
                ASAudit.Write(this, "Zpracování souboru: " + aFile + ".");

                var document = _LoadHRCCDocument(aFile, _validateHRCCSchema); // přesná deserializace a shoda se schématem XSD (viz _LoadHRCCDocument)
                // Counts the events for the audit message without failing when IDOC or its event
                // array is absent.
                int eventCount = document.IDOC == null || document.IDOC.E1BPCC1UPTEVEN == null ? 0 : document.IDOC.E1BPCC1UPTEVEN.Length;
                if (_validateHRCCSchema)
                {
                    ASAudit.Write(this, string.Format("Soubor {0} byl ověřen proti schématu HRCC1UPTEVEN01.xsd. Počet událostí: {1}.", aFile, eventCount));
                }
                else
                {
                    ASAudit.Write(this, string.Format("Soubor {0} byl načten bez ověření proti schématu HRCC1UPTEVEN01.xsd. Počet událostí: {1}.", aFile, eventCount));
                }

                int position = 0;
                string currentPerno = string.Empty;
                // The loop reads the event array directly. A document without IDOC or without
                // events therefore throws here, and the outer catch marks the file as failed.
                foreach (var eventItem in document.IDOC.E1BPCC1UPTEVEN)
                {
                    try
                    {
                        // Incremented first, so the position is 1-based and also counts skipped
                        // events.
                        position++;
                        currentPerno = eventItem.PERNO?.Trim();

                        string logDate = eventItem.LOGDATE?.Trim();
                        string logTime = eventItem.LOGTIME?.Trim();
                        string eventType = eventItem.TEVENTTYPE?.Trim();
                        string attAbsReason = eventItem.ATT_ABS_REASON?.Trim();

                        // Only the event types P10, P20 and P11 are imported. Any other type,
                        // including a missing one, is audited and skipped without counting as an
                        // error.
                        if (eventType == "P10" || eventType == "P20" || eventType == "P11")
                        {
                            // zjednodušit ukládaný kód
                            int attAbsReasonParsed;
                            // NumberStyles.None accepts digits only, so a purely numeric reason
                            // loses its leading zeros; for example, 0042 becomes 42, which lets
                            // _ConvertCode take its numeric branch. Values containing letters,
                            // signs or spaces are left unchanged.
                            if (!string.IsNullOrWhiteSpace(attAbsReason) && int.TryParse(attAbsReason, NumberStyles.None, CultureInfo.InvariantCulture, out attAbsReasonParsed) )
                            {
                                attAbsReason = attAbsReasonParsed.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            ASAudit.Write(this, string.Format("Soubor {0}, řádek {1}: neznámý typ události '{2}'. Událost bude přeskočena.", aFile, position, eventType));
                            continue;
                        }

                        // Throws when the code is neither a known attendance code nor convertible,
                        // which fails this event only. An empty reason comes back empty.
                        attAbsReason = _ConvertCode(attAbsReason);

                        DateTime datetime;
                        // LOGDATE and LOGTIME are joined and must form exactly 14 digits: eight
                        // for the date and six for the time, such as 083000. If LOGTIME is
                        // missing, only the date remains and the parse fails.
                        if (!DateTime.TryParseExact(logDate + logTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out datetime))
                            throw new Exception("Neplatné datum nebo čas: " + logDate + " " + logTime + ".");

                        // The terminal is looked up with the converted code, not with the raw
                        // reason from the file.
                        string terminal = _GetTerminal(attAbsReason);
                        
                        // ExtTerminal is JSON null when the code is unknown in dch_kody or has no
                        // terminal, and an empty string when the code is empty. String values pass
                        // through _JsonString, so quotes and backslashes are escaped.
                        string jsonData = "{\"OsCislo\":" + _JsonString(currentPerno) + ","
                                        + "\"Kod\":" + _JsonString(attAbsReason) + ","
                                        + "\"Cas\":" + _JsonString(F_DateTime.DateTimeToString17(datetime)) + ","                                        
                                        + "\"ExtTerminal\":" + (terminal == null ? "null" : _JsonString(terminal)) + "}";


                        // Each event gets a new API client and one InsertData call. Events
                        // inserted before a later failure are not undone here.
                        BelvaRia data = new BelvaRia(APIType.PriveNor);
                        data.InsertData("ImportPruchodu", jsonData);
                    }
                    catch (Exception ex)
                    {
                        // The log entry keeps the full exception text, while aError and the audit
                        // entry get only its message.
                        string errorPrefix = string.Format("Chyba při zpracování souboru {0}, události v pořadí {1}, PERNO {2}:", aFile, position, currentPerno);
                        aError = errorPrefix + " " + ex.Message;
                        ASAudit.Write(this, aError, true);
                        _WriteHRCCErrorLog(aFile, string.Format("{0}{1}{2}", errorPrefix, Environment.NewLine, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                ASAudit.Write(this, "Při zpracování souboru " + aFile + " nastala chyba: " + ex.Message, true);
                aError = ex.Message;
                _WriteHRCCErrorLog(aFile, ex);
                return false;
            }

            // aError stays empty only when no event failed, and that decides whether the caller
            // moves the file.
            if (string.IsNullOrEmpty(aError))
            {
                return true;
            }
            else
            {
                ASAudit.Write(this, "Soubor " + aFile + " byl zpracován s chybami. Chyby byly zaznamenány do chybového logu '" + aFile + "__Error_" + _errLogTimestamp + ".log'.", true);
                return false;
            }
            
        }

        /// <summary>
        /// Deserializes the file with XmlSerializer. DTD processing is prohibited and no
        /// XmlResolver is set, so DTDs are rejected and external resources are not fetched. When
        /// aValidate is set, the reader checks the file against the XSD embedded in the assembly
        /// and collects every validation message instead of stopping at the first. After
        /// deserialization, any collected message, whether warning or error, rejects the whole file
        /// with one exception listing them joined by semicolons.
        /// </summary>
        private HRCC1UPTEVEN01 _LoadHRCCDocument(string aFile, bool aValidate = true)
        {
            List<string> validationErrors = new List<string>();
            XmlReaderSettings readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                ValidationType = ValidationType.None
            };

            if (aValidate)
            {
                System.Xml.Schema.XmlSchemaSet schemaSet = new System.Xml.Schema.XmlSchemaSet();
                using (Stream schemaStream = typeof(N123_ImportPruchoduPelberex).Assembly.GetManifestResourceStream("ASServer.Tasks.N123_ImportPruchoduPelberex.HRCC1UPTEVEN01.xsd"))
                {
                    // GetManifestResourceStream returns null when the resource name does not
                    // match. A renamed or missing embedded schema therefore fails every file while
                    // validation is on.
                    if (schemaStream == null)
                    {
                        throw new InvalidOperationException("Vložený soubor schématu 'ASServer.Tasks.N123_ImportPruchoduPelberex.HRCC1UPTEVEN01.xsd' nebyl nalezen.");
                    }

                    using (XmlReader schemaReader = XmlReader.Create(schemaStream))
                    {
                        schemaSet.Add(null, schemaReader);
                    }
                }

                readerSettings.ValidationType = ValidationType.Schema;
                readerSettings.Schemas = schemaSet;
                // With a handler attached, the reader reports validation problems through it
                // instead of throwing, so deserialization still runs to the end.
                readerSettings.ValidationEventHandler += (sender, args) => validationErrors.Add(args.Message);
            }

            using (XmlReader reader = XmlReader.Create(aFile, readerSettings))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(HRCC1UPTEVEN01));
                HRCC1UPTEVEN01 document = (HRCC1UPTEVEN01)serializer.Deserialize(reader);

                // Checked only after deserialization, because the messages arrive while the reader
                // is being consumed.
                if (aValidate && validationErrors.Count > 0)
                {
                    throw new System.Xml.Schema.XmlSchemaValidationException("XML soubor neodpovídá schématu HRCC1UPTEVEN01.xsd: " + string.Join("; ", validationErrors));
                }

                return document;
            }
        }

        /// <summary>
        /// Rebuilds _terminals from every row of dch_kody. Rows with an empty or NULL vyr_kod are
        /// skipped, and both vyr_kod and ext_terminal are trimmed. A NULL ext_terminal is stored as
        /// null. When two rows share a code, ignoring case, the later row wins.
        /// </summary>
        private void _LoadTerminals()
        {
            _terminals.Clear();

            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT vyr_kod, ext_terminal FROM dch_kody", null))
            {
                while (reader.Read())
                {
                    string vyrKod = reader["vyr_kod"] == DBNull.Value ? string.Empty : reader["vyr_kod"].ToString().Trim();
                    if (string.IsNullOrEmpty(vyrKod))
                        continue;

                    string extTerminal = reader["ext_terminal"] == DBNull.Value ? null : reader["ext_terminal"].ToString().Trim();
                    _terminals[vyrKod] = extTerminal;
                }
            }

            ASAudit.Write(this, string.Format("Načteno terminálů z číselníku dch_kody: {0}.", _terminals.Count));
        }

        /// <summary>
        /// Vrací kód terminálu pro daný code v číselníku dch_kody.
        /// - aKod prázdný / null  → string.Empty
        /// - kód nenalezen        → null
        /// - ext_terminal NULL    → null
        /// - ext_terminal obsazen → hodnota ext_terminal
        /// </summary>
        private string _GetTerminal(string aKod)
        {
            if (string.IsNullOrWhiteSpace(aKod))
                return string.Empty;

            string extTerminal;
            // The key is trimmed before the lookup, and the dictionary's comparer ignores case.
            if (!_terminals.TryGetValue(aKod.Trim(), out extTerminal))
                return null;

            return extTerminal;
        }

        /// <summary>
        /// Ověří zda je kód kódem docházkovým a pokud není, 
        /// pak se zkouší zkonvertovat kód v konverzní tabulce typu 'DCH KÓDY'.
        /// </summary>
        public string _ConvertCode(string aCode)
        {
            if (string.IsNullOrWhiteSpace(aCode)) return string.Empty;
            else
            {
                int codeNumeric;
                // The code must parse as an int and print back identically. So 42 qualifies, while
                // 042, +42 or a code with surrounding spaces is sent to the conversion query as
                // text. A qualifying code that exists in CisDchKody is returned unchanged.
                if (int.TryParse(aCode, out codeNumeric) && aCode == codeNumeric.ToString() ) //Neobsahuje nuly na začátku?
                {
                    if (CisDchKody.Exists(codeNumeric))
                    {
                        return aCode;
                    }
                    else //Není na dch kodu, zkouším konverzi
                    {
                        // Converts through the database function sf_konverze_get using the table
                        // type DCH KÓDY. The code is embedded as it stands because this branch
                        // admits only digits and a minus sign. An empty or null result means no
                        // mapping exists and fails the event.
                        string codeConverted = SqlPrikaz.ExecuteScalarString("SELECT dbo.sf_konverze_get('DCH KÓDY', '" + aCode + "', 0, NULL)", true);
                        if (string.IsNullOrEmpty(codeConverted))
                        {
                            throw new Exception("Kód '" + aCode + "' nebyl nalezen v číselníku docházkových kódu, ani v konverzní tabulce.");
                        }
                        return codeConverted;
                    }
                }
                else //Kód není numerický (V, V-D)
                {
                    // Single quotes are doubled before the code goes into the SQL literal, so a
                    // value such as O'K stays a single literal.
                    string codeConverted = SqlPrikaz.ExecuteScalarString("SELECT dbo.sf_konverze_get('DCH KÓDY', '" + aCode.Replace("'", "''") + "', 0, NULL)", true);
                    if (string.IsNullOrEmpty(codeConverted))
                    {
                        throw new Exception("Kód '" + aCode + "' nebyl nalezen v číselníku docházkových kódu, ani v konverzní tabulce.");
                    }
                    return codeConverted;
                }
            }
        }

        /// <summary>
        /// JsonConvert.ToString returns a quoted, escaped JSON string literal. Null is written as
        /// an empty string, so fields such as OsCislo are never JSON null.
        /// </summary>
        private static string _JsonString(string aValue)
        {
            return Newtonsoft.Json.JsonConvert.ToString(aValue ?? string.Empty);
        }

        /// <summary>
        /// Writes the full exception text, including inner exceptions and the stack trace.
        /// </summary>
        private void _WriteHRCCErrorLog(string aFile, Exception aException)
        {
            _WriteHRCCErrorLog(aFile, aException.ToString());
        }

        /// <summary>
        /// Appends one entry to the log in the input file's directory, named from the file name and
        /// the run stamp. The entry is a bracketed timestamp line, the text and an 80-dash
        /// separator. File.AppendAllText creates the file if it does not exist, and any failure is
        /// swallowed.
        /// </summary>
        private void _WriteHRCCErrorLog(string aFile, string aError)
        {
            try
            {
                string directory = Path.GetDirectoryName(aFile);
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(aFile);
                string logFileName = Path.Combine(directory, fileNameWithoutExt + "__Error_" + _errLogTimestamp + ".log");
                string logEntry = string.Format("[{0:yyyy-MM-dd HH:mm:ss}]{1}", DateTime.Now, Environment.NewLine) + aError + Environment.NewLine + new string('-', 80) + Environment.NewLine;

                File.AppendAllText(logFileName, logEntry, Encoding.UTF8);
            }
            catch
            {
                // logging chyb nesmí zastavit hlavní běh
            }
        }
    }
}
