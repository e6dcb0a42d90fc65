/*
 * Imports employee records from semicolon-separated CSV files into the payroll data. Unless the
 * SFTP subfolder setting is "IGNORE", matching files are first downloaded from an SFTP folder into
 * the input directory and deleted on the server. Files are then backed up and processed in name
 * order. Each row is validated and written in three layers through _api: master data
 * (KmenoveUdaje), an employment relation (PracovniPomery), and dated job history slices
 * (PracovniPostup), always comparing with stored values so only differences are written. Messages
 * for each row collect in _curEmpInfo and _empInfos, become one xlsx result file per input, and
 * are then cleared; each input is renamed with an .OK.TXT or .KO.TXT suffix.
 */
using DocumentFormat.OpenXml.Bibliography;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor;
using AlriDor.Obecne;
using AlriDor.Prenosy.SAP.GalviRa;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace AlriDor.Prenosy.SAP.GalviRa
{
    /// <summary>
    /// Stateful importer: one instance holds the connection settings, the cost centre view, the API
    /// objects and the message list of the file being processed, so calls to Import on the same
    /// instance share that state and should not run concurrently.
    /// </summary>
    public class EmpImportCSV
    {
        /// <summary>
        /// Created in _inicializacePomocnychObjektu and used by _writeData and _writePracPostup for
        /// every read and write. It stays null until Import finds at least one input file.
        /// </summary>
        private BelvaRia _api;
        /// <summary>
        /// Turns the flat JSON built by _addToJson into InputData rows whose item names and values
        /// drive the column list and comparison in _writeData and _writePracPostupOneRow.
        /// </summary>
        private DataParser _dataParser;
        /// <summary>
        /// SFTP settings are kept as raw strings; the port is converted to a number only when
        /// _loadFilesFromSFTP runs, so a bad port surfaces as an import error and not in the
        /// constructor.
        /// </summary>
        private string _is_sftp_server;
        private string _is_sftp_port;
        private string _is_sftp_login;
        private string _is_sftp_pwd;
        /// <summary>
        /// Besides naming a remote folder to change into, the literal value "IGNORE" makes Import
        /// skip SFTP entirely and process only files already present in _inputDir.
        /// </summary>
        private string _is_sftp_subfolder;
        /// <summary>
        /// View over all cost centres valid on the day the helpers were initialised;
        /// _writePracovnici changes its RowFilter per row, so the filter left by one row is still
        /// active when the next row starts.
        /// </summary>
        private DataView _dv_strediska;

        #region Logovani procesu
        public delegate void ProcessExceptionHandler(Exception ex);
        /// <summary>
        /// Nepovinna udalost pro logovani vyjimek v procesu importu.
        /// </summary>
        public event ProcessExceptionHandler ProcessException;

        /// <summary>
        /// Sends the exception to the shared ExceptionUtility log first and then to the optional
        /// ProcessException subscriber, so a subscriber is not required for the exception to be
        /// recorded.
        /// </summary>
        private void _LogProcess(Exception ex)
        {
            ExceptionUtility.LogProcess(ex);
            if (ProcessException != null)
                ProcessException(ex);
        }

        public delegate void LogMessageHandler(LogMessageType typ, string msg);

        /// <summary>
        /// Udalost pro logovani zprav o procesu importu.
        /// </summary>
        public event LogMessageHandler OnLogMessage;

        /// <summary>
        /// Messages are delivered only through OnLogMessage; with no subscriber they are dropped,
        /// and no other log receives them.
        /// </summary>
        private void _LogMessage(LogMessageType typ, string msg)
        {
            if (OnLogMessage != null)
                OnLogMessage(typ, msg);
        }
        #endregion

        /// <summary>
        /// Local folder that receives downloaded files, is scanned for "*.csv" inputs and keeps the
        /// renamed .OK.TXT/.KO.TXT files until _deleteOldFiles removes them.
        /// </summary>
        string _inputDir;
        /// <summary>
        /// Folder where result workbooks are written and from which old "*Result.xlsx" files are
        /// removed after 30 days.
        /// </summary>
        string _outputDir;
        /// <summary>
        /// Optional; when empty or whitespace no input backups are made, and when it names a
        /// missing folder input backups are skipped with a log message.
        /// </summary>
        string _backupDir;

        /// <summary>
        /// When true, _writeData adds an INFO entry to the current employee for each update or
        /// insert, which then appears in the result workbook.
        /// </summary>
        bool _resulFile_LogChanges = false;
        /// <summary>
        /// When true, _writeData also adds an INFO entry when a compared record had no differences.
        /// </summary>
        bool _resulFile_LogWithoutChanges = false;

        /// <summary>
        /// Only stores the settings; no connection, folder check or data loading happens here, so
        /// invalid settings show up only when Import runs.
        /// </summary>
        public EmpImportCSV(string as_sftp_server, string as_sftp_port, string as_sftp_login, string as_sftp_pwd, string as_sftp_subfolder, string as_inputDir, string as_outputDir, string as_backupDir)
        {
            _LogMessage(LogMessageType.Message, "Inicializace");
            _is_sftp_server = as_sftp_server;
            _is_sftp_port = as_sftp_port;
            _is_sftp_login = as_sftp_login;
            _is_sftp_pwd = as_sftp_pwd;
            _is_sftp_subfolder = as_sftp_subfolder;
            _inputDir = as_inputDir;
            _outputDir = as_outputDir;
            _backupDir = as_backupDir;
        }

        /// <summary>
        /// Used three ways: as the Directory.GetFiles pattern for inputs, translated into a regular
        /// expression for the SFTP listing, and extended with ".*.TXT" to find renamed inputs for
        /// cleanup.
        /// </summary>
        private string _fileMask = "*.csv";
        //Stazeni souboru ze SFTP

        #region Import ze složky, výstupní xlsx soubor
        public struct EmpInfo
        {
            /// <summary>
            /// External person id from the CSV; together with IdPodniku it is the key used to find
            /// an existing employee, and it is the first column of the result sheet.
            /// </summary>
            public string EvidCislo;
            /// <summary>
            /// Personal number; 0 means no employee with this EvidCislo exists in the company,
            /// which marks the row as a new employee until a number is assigned.
            /// </summary>
            public decimal OC;
            /// <summary>
            /// Number of the employment relation that was found or created for the row; stays null
            /// if processing stopped before _writePracPom reached that step.
            /// </summary>
            public short? CisloPom;
            /// <summary>
            /// Taken from the "podnik" column of the row's cost centre; it stays 0 when the cost
            /// centre is not found, and that 0 is then used in the employee lookup.
            /// </summary>
            public int IdPodniku;
            public DateTime DatNastupu;
            public DateTime? DatVystupu;
            /// <summary>
            /// Any entry here makes _importFile report failure for the whole file; Warnings and
            /// Infos are shown in the result sheet but do not affect the file status.
            /// </summary>
            public List<ErrorInfo> Errors;
            public List<ErrorInfo> Warnings;
            public List<ErrorInfo> Infos;
        }

        /// <summary>
        /// One entry per CSV row of the file being processed, filled in _importFile and emptied by
        /// Import after the result workbook is written. Because EmpInfo is a struct, each Add
        /// stores a copy: later changes to scalar fields of _curEmpInfo do not reach the stored
        /// entry, while the three lists are shared by reference.
        /// </summary>
        private List<EmpInfo> _empInfos = new List<EmpInfo>();
        /// <summary>
        /// The row being processed. _error, _warn and _info append to its lists, so they may only
        /// be called after _importFile has created those lists for the row.
        /// </summary>
        private EmpInfo _curEmpInfo;

        /// <summary>
        /// One message line of the result workbook: severity text, message, CSV or item name the
        /// message refers to, and the offending value.
        /// </summary>
        public struct ErrorInfo
        {
            public string Severity;
            public string Msg;
            public string Attribute;
            public string Value;
        }

        /// <summary>
        /// Connects, optionally changes directory, lists the current remote folder, then downloads
        /// each name matching _fileMask into _inputDir and deletes it remotely. Any failure is
        /// rethrown with an "SFTP: " prefix and the original as inner exception, and the connection
        /// is closed in finally even after a failure.
        /// </summary>
        private void _loadFilesFromSFTP()
        {
            // Without a server nothing is attempted; the exception reaches Import's catch, so the
            // whole run ends without processing local files.
            if (string.IsNullOrEmpty(_is_sftp_server))
            {
                throw new Exception("SFTP: Není nastaven SFTP server");
            }
            int port;
            try
            {
                // Convert.ToInt32 returns 0 for a null string, so only non-numeric or empty text
                // reaches the catch below.
                port = Convert.ToInt32(_is_sftp_port);
            }
            catch (Exception)
            {
                throw new Exception("SFTP: hodnota nastavená v SFTP Port není číslo");
            }
            SFTP sftp = new SFTP();
            try
            {
                _LogMessage(LogMessageType.Message, "SFTP: Připojuji k " + _is_sftp_server + ":" + _is_sftp_port + "..");
                sftp.of_Connect(_is_sftp_server, port, _is_sftp_login, _is_sftp_pwd, "");
                _LogMessage(LogMessageType.Message, "SFTP: Připojeno");
                if (!string.IsNullOrWhiteSpace(_is_sftp_subfolder))
                {
                    _LogMessage(LogMessageType.Message, "SFTP: Změna adresáře:" + _is_sftp_subfolder);
                    sftp.of_ChangeDirectory(_is_sftp_subfolder);
                    _LogMessage(LogMessageType.Message, "SFTP: Adresář změněn na " + _is_sftp_subfolder);
                }
                _LogMessage(LogMessageType.Message, "SFTP: Výpis souborů adresáře");
                // The listing comes back as one string; the code below treats it as names
                // separated by ';'.
                string soubory = sftp.of_ListDirectory(".");

                // Prevedeni "regularnich" znaku na znaky pouzivane v regularnich vyrazech:
                string regExpString = _fileMask;
                // Dots are escaped before '*' is expanded so the dot inside ".*" is not escaped
                // again. For "*.csv" the result is ".*\.csv"; the pattern is not anchored and is
                // case-sensitive, so "a.csv.bak" matches while "A.CSV" does not.
                regExpString = regExpString.Replace(".", "\\.");
                regExpString = regExpString.Replace("*", ".*");
                regExpString = regExpString.Replace("?", ".");

                // The exact sequence ".;..;" is removed wherever it occurs to drop the current and
                // parent directory entries; RemoveEmptyEntries then discards empty pieces such as
                // a trailing separator.
                string[] Soubory = soubory.Replace(".;..;", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                int iFoundFiles = 0;
                foreach (string file in Soubory)
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(file, regExpString))
                    {
                        iFoundFiles++;
                        _LogMessage(LogMessageType.Message, "SFTP: Stahuji soubor " + file);
                        // Each file is deleted on the server right after its download, so it is
                        // fetched only once. If a later download fails, the files already taken
                        // are gone from the server but remain in _inputDir for the next run.
                        sftp.of_DownloadFile(file, _inputDir + "/" + file);
                        sftp.of_DeleteFile(file);
                    }
                }
                if (iFoundFiles == 0)
                {
                    _LogMessage(LogMessageType.Message, "SFTP: nebyly nalezeny žádné soubory vyhovující masce " + _fileMask);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("SFTP: " + ex.Message, ex);
            }
            finally
            {
                // Runs on both success and failure; disconnecting only when connected avoids a
                // second error when the connection never came up.
                if (sftp.IsConnected)
                {
                    _LogMessage(LogMessageType.Message, "SFTP: Odpojuji");
                    sftp.of_Disconnect();
                    _LogMessage(LogMessageType.Message, "SFTP: Odpojeno");
                }
            }
        }

        /// <summary>
        /// Must run before any row is written: _writePracovnici filters _dv_strediska and
        /// _writeData uses _api and _dataParser. Cost centres are loaded as valid today with
        /// row-level rights switched off, so every cost centre in the data is visible.
        /// </summary>
        private void _inicializacePomocnychObjektu()
        {
            _api = new AlriDor.PriveNor.BelvaRia(PriveNor.APIType.PriveNor);
            _dataParser = new AlriDor.PriveNor.DataParser(PriveNor.APIType.PriveNor, null);
            Ciselniky.CisStredisko strediska = new Ciselniky.CisStredisko();
            strediska.RadkovePrava = false;
            Data.TDataTable _dt_strediska = strediska.VsechnaStrediskaAll(DateTime.Today, false);
            _dv_strediska = _dt_strediska.AsDataView();
        }

        /// <summary>
        ///Resultfile soubory do outputDir, + navrat jako result
        ///Zalohovat zpracovane original i vysledny soubor
        /// </summary>
        public AlriDor.Prenosy.Response Import(out List<string> resultFiles)
        {
            // Main entry point. Unless locked, it fetches files, processes each input with
            // _importFile, renames it by outcome, writes its result workbook and returns the
            // status in Response. Paths of written workbooks come back in resultFiles. Failure is
            // signalled through resp.Exception, which is set but never thrown, so callers must
            // check it.
            _LogMessage(LogMessageType.Message, "IMPORT-ZAČÁTEK");

            Response resp = new Response();
            resultFiles = new List<string>();
            bool importOK = true;
            try
            {
                // When the general lock is set nothing is downloaded or processed; importOK stays
                // true, so the response has a message but no exception, and old-file cleanup below
                // still runs.
                if (Prava.ZamykaniAgend.GeneralZamekIsLocked())
                {
                    resp.Message = ReadGlobalResource.ZmenaTextu(Prava.ZamykaniAgend.GeneralZamekLockedMessage);
                    _LogMessage(LogMessageType.Message, Prava.ZamykaniAgend.GeneralZamekLockedMessage);
                }
                else
                {
                    // Appending a space before Trim turns a null setting into "" instead of
                    // throwing, so null behaves like an empty value and downloads are attempted.
                    if ((_is_sftp_subfolder + " ").Trim() != "IGNORE")
                    {
                        // Files left from an interrupted run are only reported here; they are
                        // processed together with the newly downloaded ones.
                        string[] s1 = Directory.GetFiles(_inputDir, _fileMask);
                        if (s1.Length > 0)
                        {
                            _LogMessage(LogMessageType.Message, "Ve vstupní složce se nacházejí nezpracované soubory (pravděpodobně přerušená úloha):");
                            for (int i = 0; i < s1.Length; i++)
                                _LogMessage(LogMessageType.Message, s1[i]);
                        }
                        _loadFilesFromSFTP();
                    }

                    // Sorting the full paths orders by file name, as all are in one folder; the
                    // timestamp check below depends on processing older names first.
                    string[] Soubory = Directory.GetFiles(_inputDir, _fileMask).OrderBy(d => d).ToArray();

                    if (Soubory.Length > 0)
                    {
                        // Helpers are created only when there is work, so an empty run touches
                        // neither the cost centre table nor the API.
                        _inicializacePomocnychObjektu();

                        //zalohovat vstupni soubory
                        if (!string.IsNullOrWhiteSpace(_backupDir))
                        {
                            if (!Directory.Exists(_backupDir))
                            {
                                _LogMessage(LogMessageType.Message, "Složka pro zálohu neexistuje: " + _backupDir);
                            }
                            else
                            {
                                for (int i = 0; i < Soubory.Length; i++)
                                {
                                    string file = Path.GetFileName(Soubory[i]);
                                    string backupFile = Path.Combine(_backupDir, file);
                                    // An existing backup with the same name is kept and the new
                                    // copy is skipped, so the first version of a name is the one
                                    // preserved.
                                    if (!File.Exists(backupFile))
                                    {
                                        File.Copy(Soubory[i], backupFile);
                                    }
                                }
                            }
                        }

                        for (int i = 0; i < Soubory.Length; i++)
                        {
                            string vstupniSoubor = Path.GetFileName(Soubory[i]);

                            // Read again on every pass, so within one run each file is compared
                            // with the name stored by the file processed just before it.
                            string last = AlriDor.Funkce.Parametr_cti.Get("EmpImportLastF", Globals.AktObdobi, 0);
                            //z nazvu souboru vždy "Right(f, 21)) && (Left(f, 17) timový záznam, a pouze podle něj se porovnává, kdy je která data naposled nahrávána
                            string x1 = (vstupniSoubor.Length <= 21) ? "" : vstupniSoubor.Right(21).Left(17);
                            // Only these 17-character slices are compared, ordinally by culture
                            // rules of string.Compare. A name of 21 characters or fewer yields "",
                            // and "" sorts before any non-empty text: a short new name is treated
                            // as older than a long stored one, while a short stored name lets
                            // every file through.
                            string x2 = (last.Length <= 21) ? "" : last.Right(21).Left(17);

                            if (string.Compare(x1, x2) < 0)
                            {
                                _LogMessage(LogMessageType.Message, "IGNORUJI soubor " + vstupniSoubor + ", je starší než naposled zpracovaný (" + last + ")");
                                // A skipped file counts as a failed import, gets the KO suffix,
                                // does not update the stored last name and produces no result
                                // workbook.
                                importOK = false;
                                if (!File.Exists(Soubory[i] + ".KO.TXT"))
                                {
                                    // "a.csv" becomes "a.csv.KO.TXT"; if that already exists the
                                    // time is added instead, giving "a.csv.hhmmssKO.TXT" with the
                                    // current hours, minutes and seconds.
                                    File.Move(Soubory[i], Soubory[i] + ".KO.TXT");
                                }
                                else
                                {
                                    File.Move(Soubory[i], Soubory[i] + "." + DateTime.Now.ToString("HHmmss") + "KO.TXT");
                                }
                            }
                            else
                            {
                                _LogMessage(LogMessageType.Message, "Zpracovávám soubor " + vstupniSoubor);
                                // _readCsv exceptions are not caught inside _importFile, so a
                                // rejected CSV ends the whole run in the outer catch: that file
                                // keeps its name, later files wait for the next run and no result
                                // workbook is written for it.
                                if (!_importFile(Soubory[i]))
                                {
                                    importOK = false;
                                    if (!File.Exists(Soubory[i] + ".KO.TXT"))
                                    {
                                        File.Move(Soubory[i], Soubory[i] + ".KO.TXT");
                                    }
                                    else
                                    {
                                        File.Move(Soubory[i], Soubory[i] + "." + DateTime.Now.ToString("HHmmss") + "KO.TXT");
                                    }
                                }
                                else
                                {
                                    if (!File.Exists(Soubory[i] + ".OK.TXT"))
                                    {
                                        File.Move(Soubory[i], Soubory[i] + ".OK.TXT");
                                    }
                                    else
                                    {
                                        File.Move(Soubory[i], Soubory[i] + "." + DateTime.Now.ToString("HHmmss") + "OK.TXT");
                                    }

                                }
                                // Stored for both OK and KO outcomes, so a file with row errors
                                // still moves the marker forward and an older name arriving later
                                // is ignored.
                                AlriDor.Funkce.Parametr_cti.Set("EmpImportLastF", vstupniSoubor, 0);
                                // ".CSV" is normalised first so both cases end up as
                                // "-Result.xlsx"; for example "emp.CSV" becomes "emp-Result.xlsx".
                                string EmpResultFile = Path.GetFileName(vstupniSoubor).Replace(".CSV", ".csv").Replace(".csv", "-Result.xlsx");
                                // The result workbook is built from _empInfos, so it must be
                                // written before the clear below; a failed write marks the run as
                                // failed but the file keeps its OK/KO name.
                                if (!_createEmpResultXLSX(EmpResultFile))
                                    importOK = false;
                                else
                                {
                                    resultFiles.Add(_outputDir + "\\" + EmpResultFile);
                                }
                                // Clearing here keeps each workbook limited to the rows of its own
                                // input file.
                                _empInfos.Clear();
                            }
                        }
                        if (importOK)
                        {
                            resp.Message = "Import proběhl bez chyb, ";
                        }
                        else
                        {
                            resp.Message = "Import proběhl s chybami, ";
                        }
                        resp.Message += "soubory: ";
                        // Names are appended with no separator between them, and skipped files are
                        // listed as well as processed ones.
                        for (int i = 0; i < Soubory.Length; i++)
                        {
                            resp.Message += Path.GetFileName(Soubory[i]);
                        }
                    }
                    else
                    {
                        _LogMessage(LogMessageType.Message, "Žádné soubory " + _fileMask + " ke zpracování");
                        resp.Message = "Žádné soubory ke zpracování";
                    }
                }

                // Runs after both the locked and the processing paths; it catches its own errors,
                // so cleanup never changes the result.
                _deleteOldFiles();

                _LogMessage(LogMessageType.Message, "IMPORT-KONEC");
                if (!importOK)
                {
                    // The exception only carries the message; it marks the response as failed
                    // without being thrown.
                    resp.Exception = new Exception(resp.Message);
                }
            }
            catch (Exception ex)
            {
                // Any unexpected failure (SFTP, rejected CSV, file move) replaces the message with
                // the exception text; resultFiles keeps the paths already added before the
                // failure.
                _LogProcess(ex);
                _LogMessage(LogMessageType.Message, "IMPORT-KONEC (nestandardní)");
                resp.Message = ex.Message;
                resp.Exception = ex;
            }
            return resp;
        }

        /// <summary>
        /// Removes renamed inputs and result workbooks whose creation time is before midnight 30
        /// days ago. With the default mask the input pattern is "*.csv.*.TXT", which matches both
        /// "a.csv.OK.TXT" and "a.csv.hhmmssKO.TXT". The first failing delete stops the rest of the
        /// pass and is only logged.
        /// </summary>
        private void _deleteOldFiles()
        {
            try
            {
                string[] s1 = Directory.GetFiles(_inputDir, _fileMask + ".*.TXT");
                for (int i = 0; i < s1.Length; i++)
                {
                    FileInfo fi = new FileInfo(s1[i]);
                    if (fi.CreationTime < DateTime.Today.AddDays(-30))
                    {
                        File.Delete(s1[i]);
                    }
                }

                s1 = Directory.GetFiles(_outputDir, "*Result.xlsx");
                for (int i = 0; i < s1.Length; i++)
                {
                    FileInfo fi = new FileInfo(s1[i]);
                    if (fi.CreationTime < DateTime.Today.AddDays(-30))
                    {
                        File.Delete(s1[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                _LogProcess(ex);
            }
        }

        //načte 1 celý soubor
        private bool _importFile(string filename)
        {
            // Reads all rows, then processes them one by one, adding one EmpInfo per row to
            // _empInfos whatever the outcome. Returns true only when no row collected an error.
            List<Radek> empListFromSAP = new List<Radek>();
            empListFromSAP = _readCsv(filename);
            // A file with only a header produces no rows and counts as a successful import, so it
            // is renamed OK and gets a result workbook with only the header row.
            if (empListFromSAP == null || empListFromSAP.Count() == 0)
            {
                _LogMessage(LogMessageType.Message, "Počet zaměstnanců v souboru: 0");
                return true;//pokud je soubor bez chyb ale neobsahuje zaměstnance, je v pohodě
            }
            _LogMessage(LogMessageType.Message, string.Format("Počet zaměstnanců v souboru: {0}", empListFromSAP.Count()));
            int i = 0;
            for (i = 0; i < empListFromSAP.Count(); i++)
            {
                // A fresh EmpInfo with new lists for every row, so messages from one row never
                // appear under another.
                _curEmpInfo = new EmpInfo();
                _curEmpInfo.CisloPom = null;
                _curEmpInfo.Errors = new List<ErrorInfo>();
                _curEmpInfo.Warnings = new List<ErrorInfo>();
                _curEmpInfo.Infos = new List<ErrorInfo>();

                Radek row = empListFromSAP[i];
                try
                {
                    _curEmpInfo.EvidCislo = row.evid_cislo;
                    // Without the external id the employee cannot be looked up, so the row gets an
                    // error and nothing is written for it.
                    if (string.IsNullOrWhiteSpace(_curEmpInfo.EvidCislo))
                    {
                        _error("Není vyplněn sloupec person_id_external u řádku[" + (i + 1) + "]", "evid_cislo");
                        _empInfos.Add(_curEmpInfo);
                        continue;
                    }

                    //writePracovnici pred writePracPom, protoze musi dopocitat os.cislo a tomu se prizpusobi prac_pom
                    if (!_writePracovnici(row, ref _curEmpInfo))
                    {
                        _empInfos.Add(_curEmpInfo);
                        continue;
                    }
                    // The return value is not used; any problem is already recorded in
                    // _curEmpInfo.Errors, which is what decides the file status.
                    _writePracPom(row);
                }
                catch (InvalidItemException ex)
                {
                    // The three catches turn failures into row errors, so one bad row never stops
                    // the rows after it.
                    _error(ex.Message, ex.Attribute, ex.Value);
                }
                catch (DataAPIException ex)
                {
                    _error(ex.Message, "");
                }
                catch (Exception ex)
                {
                    _error(ex.Message, "");
                    _LogProcess(ex);
                }
                _empInfos.Add(_curEmpInfo);
            }
            // After the loop i equals the row count, so both numbers in this message are always
            // the same.
            _LogMessage(LogMessageType.Message, string.Format("Zpracováno {0} řádků z {1}", i, empListFromSAP.Count()));

            bool aImportOk = true;
            if (_empInfos != null)
            {
                foreach (EmpInfo empInfo in _empInfos)
                {
                    // Only Errors count; warnings such as "new employee" leave the file status OK.
                    if (empInfo.Errors.Count > 0)
                    {
                        aImportOk = false;
                        break;
                    }
                }
            }
            return aImportOk;
        }

        private string _getRC(Radek row)
        {
           // Birth number is required and limited to 10 characters; it is passed through
           // untrimmed.
           return _getValueString(row.rodne_cislo, "rodne_cislo", true, 10);
        }

        /// <summary>
        /// Maps the English marital status words to the stored codes. Null or empty passes through
        /// unchanged, and any other word throws InvalidItemException, which _writePracovnici
        /// records as a row error with the attribute "MaritalStatus".
        /// </summary>
        private static string _convertMaritalStatus(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            switch (value)
            {
                case "Common":
                    value = "5";
                    break;
                case "Divorced":
                    value = "3";
                    break;
                case "Married":
                    value = "2";
                    break;
                case "Separated":
                    value = "9";//'Separated from its spouse'
                    break;
                case "Single":
                    value = "1";
                    break;
                case "Widowed":
                    value = "4";
                    break;
                default:
                    throw new InvalidItemException("Unknown value | Neznámá hodnota", "MaritalStatus", value);
            }

            return value;
        }

        /// <summary>
        /// Builds the KmenoveUdaje JSON for one row, finds or assigns the personal number and
        /// writes the record. It is called with ref _curEmpInfo, so curEmpInfo and _curEmpInfo name
        /// the same storage and mixing them is equivalent. Returns true only after a successful
        /// write; every failure becomes a row error and returns false.
        /// </summary>
        private bool _writePracovnici(Radek row, ref EmpInfo curEmpInfo)
        {
            try
            {
                string json_KmenoveUdaje = "";

                // Required-field checks throw on the first invalid value, so only the first such
                // problem in a row is reported and nothing is written.
                string prijmeni = _getValueString(row.prijmeni, "prijmeni", true, 40);
                _addToJson(ref json_KmenoveUdaje, "Prijmeni", prijmeni);
                string jmeno = _getValueString(row.jmeno, "jmeno", true, 40);
                _addToJson(ref json_KmenoveUdaje, "Jmeno", jmeno);
                string rc = _getRC(row);

                _addToJson(ref json_KmenoveUdaje, "RodneCislo", rc);
                // Street is copied without validation, while the house number is required and
                // limited to 14 characters.
                _addToJson(ref json_KmenoveUdaje, "TrUlice", row.tr_ulice);
                _addToJson(ref json_KmenoveUdaje, "TrCislo", _getValueString(row.tr_cislo, "tr_cislo", true, 14));
                _addToJson(ref json_KmenoveUdaje, "MistoTrv", _getValueString(row.misto_trv, "misto_trv", true, 48));
                string posta = "";
                string psc = row.psc_trv;
                // Spaces are removed before validation, so "123 45" becomes "12345" and passes the
                // 5-character limit for CZ/SK.
                if (psc != null)
                    psc = psc.Replace(" ", ""); //"[2176639] 441 15 - Tady se objevilo byť v entitě PerAddressDEFLT
                string s_stat_adr = row.stat_adr.Trim();
                // Three-letter country codes are converted to two letters so the CZ/SK check below
                // works for both forms.
                if (s_stat_adr.Length == 3)
                {
                    s_stat_adr = AlriDor.Ciselniky.CisStatniPrisl.ConvertISO3toISO2(s_stat_adr);
                }
                // For CZ and SK the postal code is limited to 5 characters, sent as PscTrv and
                // used to look up the post office name. For other countries it may have 11
                // characters, goes to TrvPostCode, and PostaTrv stays empty.
                if (s_stat_adr == "CZ" || s_stat_adr == "SK")
                {
                    string psc0 = _getValueString(psc, "psc", true, 5);
                    posta = _execScalar<string>("SELECT posta FROM psc WHERE psc=@psc", "", new ParametryPrikazu { new VelmeZo("psc", psc) }).Trim();
                    _addToJson(ref json_KmenoveUdaje, "PscTrv", psc);
                }
                else
                {
                    string psc0 = _getValueString(psc, "psc", true, 11);
                    _addToJson(ref json_KmenoveUdaje, "TrvPostCode", psc);
                }
                _addToJson(ref json_KmenoveUdaje, "PostaTrv", posta);
                _addToJson(ref json_KmenoveUdaje, "StatAdr", s_stat_adr);
                _addToJson(ref json_KmenoveUdaje, "RodinStav", _convertMaritalStatus(_getValueString(row.rodin_stav, "rodin_stav")));
                _addToJson(ref json_KmenoveUdaje, "MistoNarozeni", _getValueString(row.misto_narozeni, "misto_narozeni", true, 48));
                string s_stat_nar = row.stat_nar;
                if (s_stat_nar.Length == 3)
                    s_stat_nar = CisStatniPrisl.ConvertISO3toISO2(s_stat_nar);
                _addToJson(ref json_KmenoveUdaje, "StatNar", s_stat_nar);

                // Nationality is required and converted to the numeric code from either a 3- or
                // 2-letter value; values of other lengths are sent unchanged.
                string st_prisl = _getValueString(row.st_prisl, "st_prisl", true);

                if (st_prisl.Length == 3)
                    st_prisl = CisStatniPrisl.ConvertISO3toCislo(st_prisl);
                else if (st_prisl.Length == 2)
                    st_prisl = CisStatniPrisl.ConvertISO2toCislo(st_prisl);

                _addToJson(ref json_KmenoveUdaje, "StPrisl", st_prisl);

                string prac_str = _getValueString(row.prac_str, "prac_str", true, 10);
                if (!string.IsNullOrWhiteSpace(prac_str))
                {
                    // Reassigning RowFilter only when it changes avoids re-filtering the view when
                    // consecutive rows share the same cost centre.
                    string filter = "str = " + SqlPrikaz.ValueToString(prac_str);
                    if (_dv_strediska.RowFilter != filter) _dv_strediska.RowFilter = filter;
                    if (_dv_strediska.Count == 0)
                    {
                        // An unknown cost centre is recorded without throwing, so the remaining
                        // fields are still checked; the error count check below then stops the
                        // write.
                        _error(string.Format("Neplatná hodnota pro položku"), "cost_center", prac_str);
                    }
                    else
                    {
                        _addToJson(ref json_KmenoveUdaje, "KmenStr", prac_str);
                        // The company comes from the cost centre, so an employee is always created
                        // or looked up in the company of the cost centre given in the CSV.
                        curEmpInfo.IdPodniku = (int)_dv_strediska[0]["podnik"];
                        _addToJson(ref json_KmenoveUdaje, "IdPodniku", curEmpInfo.IdPodniku);
                    }
                }

                // Returns 0 when no employee with this external id exists in the company; that 0
                // is what marks a new employee.
                curEmpInfo.OC = _execScalar<decimal>("select os_cislo from pracovnici where evid_cislo=@evid_cislo and id_podniku=@id_podniku",
                    0, new ParametryPrikazu { new VelmeZo("evid_cislo", curEmpInfo.EvidCislo), new VelmeZo("id_podniku", curEmpInfo.IdPodniku) });
                bool newEmp = _curEmpInfo.OC == 0;
                // Start date is required and the end date optional; both are read before the
                // duplicate-relation check, which needs them.
                _curEmpInfo.DatNastupu = _getValueDate(row.datum_nastupu, "Latest_hire_date", true).Value;
                curEmpInfo.DatVystupu = _getValueDate(row.datum_ukonc, "payroll_end_date");

                bool setDatumVystup = true;
                // For an existing employee without a stored end date, the CSV end date is written
                // only if no other relation of that employee runs past it. The relation matching
                // this row's start date is excluded from the count. For example, with a second
                // open-ended relation, the count is 1 and DatumVystupu is left out of the JSON.
                if (_curEmpInfo.OC > 0 && curEmpInfo.DatVystupu.HasValue)
                {
                    //we have DatVystupu specified. We have to check whether employment is not terminated  earlier
                    DateTime? terminated = _execScalar<DateTime?>("select datum_vystupu from pracovnici where os_cislo=@os_cislo", null, new ParametryPrikazu { new VelmeZo("os_cislo", curEmpInfo.OC) });
                    if (!terminated.HasValue)
                    {
                        //no terminating date in master record
                        //we check whether there exists  such  prac.pomer which DOES NOT terminate before the datum_ukonc
                        string cmd = "select count(*) from prac_pom where os_cislo=@os_cislo  and (datum_ukonc is NULL or datum_ukonc > @datum_ukonc)";
                        // An unknown contract type adds a row error and yields "", which drops the
                        // type condition from the relation lookup.
                        short? _cislo_pom = _urciCisloPom(_curEmpInfo.OC, _curEmpInfo.DatNastupu, konverzeDruhPom(row.druh_pom_j));
                        if (_cislo_pom.HasValue)
                            cmd += $" and cislo_pom <> {_cislo_pom}";
                        ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("os_cislo", curEmpInfo.OC), new VelmeZo("datum_ukonc", curEmpInfo.DatVystupu) };
                        if (_execScalar<int>(cmd, 0, pars) > 0)
                        {
                            setDatumVystup = false;
                        }
                    }
                }

                _addToJson(ref json_KmenoveUdaje, "DatumNastupu", _curEmpInfo.DatNastupu);
                if (setDatumVystup)
                    _addToJson(ref json_KmenoveUdaje, "DatumVystupu", curEmpInfo.DatVystupu);

                // Only for new employees with a birth number: if someone with the same name
                // (case-insensitive), birth number and company already exists, a warning is added
                // but a new personal number is still created.
                if (curEmpInfo.OC == 0 && rc.Length>0)
                {
                    ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("RC", rc) ,
                        new VelmeZo("prijmeni", prijmeni), new VelmeZo("jmeno", jmeno) , new VelmeZo("id_podniku", curEmpInfo.IdPodniku)};
                    decimal os_cislo = _execScalar<decimal>("select os_cislo from pracovnici where UPPER(prijmeni)=UPPER(@prijmeni) and UPPER(jmeno)=UPPER(@jmeno) and rodne_cislo=@RC and id_podniku=@id_podniku",
                        0, pars);
                    if (os_cislo > 0)
                        _warn($"Zaměstnanec s danným evid_cislo ještě není v podniku {curEmpInfo.IdPodniku} v KS, ale zaměstnanec se stejným jménem a rodným číslem se v KS již nachází! Zaměstnanec bude založen pod novým osobním číslem!", "evid_cislo", curEmpInfo.EvidCislo);

                }

                // Errors collected so far, including an invalid cost centre, stop the write here,
                // so nothing is stored for this row.
                if (_curEmpInfo.Errors.Count > 0 || string.IsNullOrWhiteSpace(json_KmenoveUdaje))
                {
                    return false;
                }
                else
                {
                    if (newEmp)
                    {
                        // New number is the company's highest plus one; if that number is already
                        // used anywhere, the overall highest plus one is taken. For example, with
                        // a company maximum of 1500 and 1501 used by another company, the global
                        // maximum plus one is used.
                        _curEmpInfo.OC = 1 + AlriDor.Data.SqlPrikaz.ExecuteScalarDecimal($"select max(os_cislo) from pracovnici where id_podniku={_curEmpInfo.IdPodniku}", -1);
                        if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32($"select count(os_cislo) from pracovnici where os_cislo={AlriDor.Data.SqlPrikaz.ValueToString(_curEmpInfo.OC)}", 0) > 0)
                        {
                            _curEmpInfo.OC = 1 + AlriDor.Data.SqlPrikaz.ExecuteScalarDecimal($"select max(os_cislo) from pracovnici", -1);
                        }

                        string jsonOC = "";
                        _addToJson(ref jsonOC, "OsCislo", _curEmpInfo.OC); //u noveho doplnuju os.cislo
                        _addToJson(ref jsonOC, "EvidCislo", _curEmpInfo.EvidCislo);
                        // The key fields are put in front so the new record's JSON starts with
                        // OsCislo and EvidCislo.
                        json_KmenoveUdaje = jsonOC + ", " + json_KmenoveUdaje;
                    }

                    string jsonWhere_KmenoveUdaje = "";
                    // The key is only OsCislo; _writeData updates when a record with it exists and
                    // inserts otherwise.
                    _addToJsonWhere(ref jsonWhere_KmenoveUdaje, "OsCislo", _curEmpInfo.OC);
                    _writeData("KmenoveUdaje", json_KmenoveUdaje, jsonWhere_KmenoveUdaje);
                    if (newEmp)
                        _warn("NOVÝ ZAMĚSTNANEC: DatumNastupu=" + curEmpInfo.DatNastupu.ToShortDateString());
                    return true;
                }
            }
            catch (InvalidItemException ex)
            {
                _error("Pracovnici: " + ex.Message, ex.Attribute, ex.Value);
            }
            catch (DataAPIException ex)
            {
                _error("Pracovnici: " + ex.Message, "");
            }
            catch (Exception ex)
            {
                _error("Pracovnici: " + ex.Message, "");
                _LogProcess(ex);
            }
            return false;
        }

        /// <summary>
        /// Vraci cislo_pom node, pokud nenalezne DP pro datum nastupu, pokusi se najit DP v rozmezi 7 dn dopredu a dozadu od datum_nastupu
        /// </summary>
        /// <param name="oc"></param>
        /// <param name="datNastupu"></param>
        /// <returns></returns>
        private short? _urciCisloPom(decimal oc, DateTime datNastupu, string druh_pom_j)
        {
            // Finds the employee's relation by exact start date first and, if none, by a start
            // date within 7 days either way; a non-empty druh_pom_j adds a type filter to both
            // queries. For example, with a relation starting 3 days after datNastupu, the first
            // query finds nothing and the second returns it. With several matches the first value
            // returned by the query is used.
            short? cislo_pom = null;
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZo("oc", oc), new VelmeZo("dat", datNastupu) };
            string cmd = "select cislo_pom from prac_pom where os_cislo=@oc and datum_nastupu=@dat";
            if (!string.IsNullOrEmpty(druh_pom_j))
            {
                cmd += " and druh_pom_j=@dpj";
                pars.Add(new VelmeZo("dpj", druh_pom_j));
            }
            cislo_pom = _execScalar<short?>(cmd, null, pars);
            if (!cislo_pom.HasValue)
            {
                DateTime d1 = datNastupu.AddDays(-7);
                DateTime d2 = datNastupu.AddDays(7);
                pars = new ParametryPrikazu { new VelmeZo("oc", oc), new VelmeZo("pred", d1), new VelmeZo("po", d2) };
                cmd = "select cislo_pom from prac_pom where os_cislo=@oc and datum_nastupu>=@pred and datum_nastupu<=@po";
                if (!string.IsNullOrEmpty(druh_pom_j))
                {
                    cmd += " and druh_pom_j=@dpj";
                    pars.Add(new VelmeZo("dpj", druh_pom_j));
                }
                cislo_pom = _execScalar<short?>(cmd, null, pars);
            }
            return cislo_pom;
        }

        /// <summary>
        /// Generic compare-and-write. Flat JSON is wrapped as "[{...}]", the parser supplies the
        /// item names, and the stored record is read with exactly those columns. Values are
        /// compared by position, relying on the result columns coming back in the same order as
        /// cols. An existing record gets an update with only the changed items; a missing one gets
        /// an insert with the full JSON.
        /// </summary>
        private void _writeData(string itemGroup, string jsonData, string jsonWhere)
        {
            if (!jsonData.StartsWith("[{") && !jsonData.StartsWith("{"))
            {
                jsonData = "[{" + jsonData + "}]";
            }
            if (!jsonWhere.StartsWith("["))
            {
                jsonWhere = "[" + jsonWhere + "]";
            }
            InputData input = _dataParser.GetInputData(jsonData, itemGroup); //check obsahu jsonData (poradi polozek, existence polozky, OsCislo==0, datum nastupu)
            // Only the first parsed row is used; every caller builds a single-row JSON.
            int itemCount = input.Rows[0].Items.Count;
            string[] cols = new string[itemCount];
            for (int i = 0; i < itemCount; i++)
            {
                cols[i] = input.Rows[0].Items[i].ItemName;
            }

            DataTable dtOrig = _api.GetData(itemGroup, cols, jsonWhere);

            if (dtOrig.Rows.Count > 0)//update
            {
                //porovnani puvodnich hodnot se soucasnymi v db a zapisem jen rozdily (je to pak i malo logu)
                string newData = "";
                bool _hasChange = false;
                for (int i = 0; i < itemCount; i++)
                {
                    Item item = input.Rows[0].Items[i];
                    string newValue = item.ItemValue;
                    object oldValue = dtOrig.Rows[0][i];
                    // _differs compares across types, so "1.50" from the JSON and 1.5 stored as
                    // decimal count as equal and produce no update.
                    if (_differs(newValue, oldValue))
                    {
                        _addToJson(ref newData, cols[i], newValue);
                        _hasChange = true;
                    }
                }
                if (_hasChange)
                {
                    // The update payload is a single object holding only changed columns, while
                    // the where clause stays unchanged, so a record is never re-keyed by this
                    // path.
                    newData = "{" + newData + "}";
                    _api.WriteData(itemGroup, newData, jsonWhere, OperationType.Update);
                    if (_resulFile_LogChanges)
                    {
                        _info(itemGroup + ": Změna - klíč:" + jsonWhere + ", změněná data: " + newData);
                    }
                }
                else
                {
                    if (_resulFile_LogWithoutChanges)
                    {
                        _info(itemGroup + ": Porovnáno - beze změn - klíč:" + jsonWhere);
                    }
                }
            }
            else //insert
            {
                // Inserts send the complete JSON with an empty where; the changed data returned by
                // the API is only used for the optional info entry.
                _api.WriteData(itemGroup, jsonData, "", OperationType.Insert);
                string newData = _api.JsonChangedData;
                if (_resulFile_LogChanges)
                {
                    _info(itemGroup + ": Nový záznam, klíč:" + jsonWhere + ", nová data: " + newData);
                }
            }
        }

        private List<string> _sloupce_prac_postup = new List<string>
        {
            "id_pracmist", "trida", "mzd_stup", "tarif", "os_hodn", "prem_cast", "pripl_vedeni", "pripl_zvlastni", "typ_mzdy", "prac_str", "jkz", "prac_kateg", "smena", "typ_kal", "hod_uvazek"
        };

        /// <summary>
        /// Finds or creates the employment relation for the row and keeps its job history current.
        /// A new relation is inserted with all values in one record. For an existing one only dates
        /// and type are updated, and wage-related values go to PracovniPostup slices with their own
        /// effective dates. Returns false on any row error.
        /// </summary>
        private bool _writePracPom(Radek row)
        {
            try
            {
                DateTime datNastupu = _getValueDate(row.datum_nastupu, "datum_nastupu", true).Value;
                DateTime? datUkonc = _getValueDate(row.datum_ukonc, "datum_ukonc");
                // The CSV code is required and converted with konverzeDruhPom; the converted value
                // is what is stored and used in the lookup.
                string druhPomj = konverzeDruhPom(_getValueString(row.druh_pom_j, "druh_pom_j", true));
                string pozice = _getValueString(row.pozice, "pozice");
                int? idMista = null;
                if (pozice != null && !string.IsNullOrWhiteSpace(pozice))
                {
                    // Only the part before the first '|' is used as the position number, so "123 |
                    // text" becomes "123".
                    if (pozice.Contains("|"))
                        pozice = pozice.Split('|')[0].Trim();
                    idMista = AlriDor.PracovniMista.PracMisto.IdMista(pozice);
                    // An unknown position number stops the relation write for this row and records
                    // an error.
                    if (idMista <= 0)
                    {
                        idMista = null;
                        _error("PracovniPomery: Pozice s tímto číslem není ve mzdovém systému.", "cis_pracmist", pozice);
                        return false;
                    }
                }
                string prac_str = _getValueString(row.prac_str, "prac_str", true, 10);

                decimal? smluv_pom_uv = null;
                decimal hod_uvaz = 0;
                // For these converted types the FTE value must be present and non-zero; a zero
                // weekly hours value is recorded as an error but the write continues.
                if (druhPomj == "1" || druhPomj == "2" || druhPomj == "3") //trvale, na zast, DPC
                {
                    smluv_pom_uv = _getValueDecimal(row.smluv_pom_uv, "smluv_pom_uv", true);
                    if (smluv_pom_uv == null || smluv_pom_uv == 0)
                    {
                        _error("Chybná hodnota.", "smluv_pom_uv", row.smluv_pom_uv);
                        return false;
                    }
                    hod_uvaz = _getValueDecimal(row.hod_uvaz, "hod_uvaz", false).Value;

                    if (hod_uvaz == 0)
                    {
                        _error("Chybná hodnota.", "hod_uvaz", row.hod_uvaz);
                    }
                }
                else
                {
                    smluv_pom_uv = _getValueDecimal(row.smluv_pom_uv, "smluv_pom_uv", false);
                    hod_uvaz = _getValueDecimal(row.hod_uvaz, "hod_uvaz", false).Value;
                }

                short typ_mzdy = 0;
                string s_typ_mzdy = _getValueString(row.typ_mzdy, "typ_mzdy", true);
                // "M" and "S" map to 0 and "H" to 1; any other value, including empty, throws and
                // becomes a row error.
                if (s_typ_mzdy == "M" || s_typ_mzdy == "S")
                    typ_mzdy = 0; //mesicni
                else if (s_typ_mzdy == "H")
                    typ_mzdy = 1;
                else
                    throw new InvalidItemException("Neplatná hodnota pro typ mzdy", "typ_mzdy", s_typ_mzdy);

                decimal tarif = _getValueDecimal(row.tarif, "tarif", false).Value;

                // Uses the personal number decided in _writePracovnici, which is why that method
                // must run first.
                _curEmpInfo.CisloPom = _urciCisloPom(_curEmpInfo.OC, datNastupu, druhPomj);
                if (!_curEmpInfo.CisloPom.HasValue)
                {
                    // No matching relation was found, so a new relation number is taken and a full
                    // relation is inserted.
                    _curEmpInfo.CisloPom = AlriDor.PriveNor.DataGroups.PracovniPomer.NoveCisloPom(_curEmpInfo.OC);

                    #region napoj Insert prac pomer
                    string json_prac_pom = "";
                    _addToJson(ref json_prac_pom, "DatumNastupu", datNastupu);
                    _addToJson(ref json_prac_pom, "DatumUkonc", datUkonc);
                    _addToJson(ref json_prac_pom, "DruhPomJ", druhPomj);

                    // A null idMista compares as false, so the workplace item is left out when no
                    // position was given.
                    if (idMista > 0)
                        _addToJson(ref json_prac_pom, "IdPracmist", idMista);
                    _addToJson(ref json_prac_pom, "PracStr", prac_str);
                    _addToJson(ref json_prac_pom, "HodUvazek", hod_uvaz);
                    _addToJson(ref json_prac_pom, "SmluvPomUv", smluv_pom_uv);
                    _addToJson(ref json_prac_pom, "DobaUvazku", "1");
                    _addToJson(ref json_prac_pom, "TypKal", "1");
                    _addToJson(ref json_prac_pom, "TypMzdy", typ_mzdy);
                    _addToJson(ref json_prac_pom, "Tarif", tarif);

                    string jsonWhere_prac_pom = "";
                    _addToJsonWhere(ref jsonWhere_prac_pom, "OsCislo", _curEmpInfo.OC);
                    _addToJsonWhere(ref jsonWhere_prac_pom, "CisloPom", _curEmpInfo.CisloPom);

                    // OsCislo and CisloPom go into both the where clause and the data, so the
                    // insert carries its own key.
                    _addToJson(ref json_prac_pom, "OsCislo", _curEmpInfo.OC);
                    _addToJson(ref json_prac_pom, "CisloPom", _curEmpInfo.CisloPom);

                    _writeData("PracovniPomery", json_prac_pom, jsonWhere_prac_pom);
                    #endregion

                    _warn(string.Format("NOVÝ PPV: DatumNastupu={0}, DruhPomj={1}, CisloPom={2}", datNastupu.ToShortDateString(), druhPomj, _curEmpInfo.CisloPom));

                }
                else
                {
                    #region napoj Update prac pomer
                    //#### tohle uz se pouziva v editaci zamestnance. Je to spravne?...ano je, pokud je PPV nalezeny. 
                    //#### Jenom tady v importu se hledaji i jina nez primo navazujici PPV.
                    string json_prac_pom = "";
                    // For a found relation only start, end and type are updated here; the other
                    // values go into dated job history below.
                    _addToJson(ref json_prac_pom, "DatumNastupu", datNastupu);
                    _addToJson(ref json_prac_pom, "DatumUkonc", datUkonc);
                    _addToJson(ref json_prac_pom, "DruhPomJ", druhPomj);

                    string jsonWhere_prac_pom = "";
                    _addToJsonWhere(ref jsonWhere_prac_pom, "OsCislo", _curEmpInfo.OC);
                    _addToJsonWhere(ref jsonWhere_prac_pom, "CisloPom", _curEmpInfo.CisloPom);

                    _writeData("PracovniPomery", json_prac_pom, jsonWhere_prac_pom);
                    #endregion

                    AlriDor.Funkce.Prac_postup.FixMissingRowsInDB(_curEmpInfo.OC, _curEmpInfo.CisloPom.Value);
                    #region napoj Update prac postup
                    json_prac_pom = "";
                    // Four separate history writes, each with its own effective date: the job info
                    // date for hours, FTE and wage type; the position date for the workplace; the
                    // month start for the cost centre; and the compensation date for the tariff.
                    datNastupu = _getValueDate(row.postup_plati_od, "job_info_start_date", true).Value;
                    _addToJson(ref json_prac_pom, "HodUvazek", hod_uvaz);
                    _addToJson(ref json_prac_pom, "SmluvPomUv", smluv_pom_uv);
                    _addToJson(ref json_prac_pom, "TypMzdy", typ_mzdy);
                    if (json_prac_pom.Length > 0) _writePracPostup(_curEmpInfo.OC, _curEmpInfo.CisloPom.Value, datNastupu, json_prac_pom);

                    json_prac_pom = "";
                    // Only written when a workplace was resolved; the date is still read and must
                    // be valid even when no position is given.
                    datNastupu = _getValueDate(row.pozice_plati_od, "positionEntryDate", true).Value;
                    if (idMista > 0)
                        _addToJson(ref json_prac_pom, "IdPracmist", idMista);
                    if (json_prac_pom.Length > 0) _writePracPostup(_curEmpInfo.OC, _curEmpInfo.CisloPom.Value, datNastupu, json_prac_pom);

                    json_prac_pom = "";
                    // The cost centre is dated from the first day of the current month, but never
                    // before the hire date, so for someone hired later this month the hire date is
                    // used.
                    datNastupu = AlriDor.Extensions.DateTimeExtensions.PrvniDen(DateTime.Today);
                    if (datNastupu < _curEmpInfo.DatNastupu) datNastupu = _curEmpInfo.DatNastupu;
                    _addToJson(ref json_prac_pom, "PracStr", prac_str);
                    if (json_prac_pom.Length > 0) _writePracPostup(_curEmpInfo.OC, _curEmpInfo.CisloPom.Value, datNastupu, json_prac_pom);

                    json_prac_pom = "";
                    datNastupu = _getValueDate(row.tarif_plati_od, "tarif_plati_od", true).Value;
                    _addToJson(ref json_prac_pom, "Tarif", tarif);
                    if (json_prac_pom.Length > 0) _writePracPostup(_curEmpInfo.OC, _curEmpInfo.CisloPom.Value, datNastupu, json_prac_pom);

                    #endregion
                }
                return true;
            }
            catch (InvalidItemException ex)
            {
                _error("PracovniPomery: " + ex.Message, ex.Attribute, ex.Value);
            }
            catch (DataAPIException ex)
            {
                _error("PracovniPomery: " + ex.Message, "");
            }
            catch (Exception ex)
            {
                _error("PracovniPomery: " + ex.GetType().Name + " \"" + ex.Message + "\" v " + ex.StackTraceSimplified(), "");
                _LogProcess(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes history values effective from platnost_od and repeats the same values into every
        /// later slice of the relation, so existing future slices do not hide the change. For
        /// example, writing at P1 when slices start at P1, P2 and P3 applies the data to all three.
        /// A date after the known end date only adds a warning and returns false.
        /// </summary>
        private bool _writePracPostup(decimal OC, short cislo_pom, DateTime platnost_od, string jsonData)
        {
            try
            {
                if (_curEmpInfo.DatVystupu.HasValue && platnost_od > _curEmpInfo.DatVystupu.Value)
                {
                    _warn("PracovniPostup: Systém neumožňuje vkládat data s platností-od po datu ukončení pracovního poměru", "platnost_od", platnost_od.ToShortDateString());
                    return false;
                }

                List<DateTime> dates = new List<DateTime>();
                dates.Add(platnost_od);

                string where = "[";
                _addToJsonWhere(ref where, "", "OsCislo", "=", OC);
                _addToJsonWhere(ref where, "AND", "CisloPom", "=", cislo_pom);
                _addToJsonWhere(ref where, "AND", "PlatnostOd", ">", platnost_od);
                where += "]";

                // Only slices starting strictly after platnost_od are returned; the slice at or
                // before it is handled by the first entry of dates.
                DataTable otherRows = _api.GetData("PracovniPostup", new string[] { "PlatnostOd" }, where);
                if (otherRows.Rows.Count > 0)
                {
                    //když najdu existující budoucí záznamy k dalším datům pushnu ty data taky 
                    for (int i = 0; i < otherRows.Rows.Count; i++)
                    {
                        platnost_od = (DateTime)otherRows.Rows[i]["PlatnostOd"];
                        dates.Add(platnost_od);
                    }
                }
                //každému pushnu to, co mu patří
                bool ret = true;
                // Every date is attempted even after a failure; the result is false if any single
                // write failed.
                for (int i = 0; i < dates.Count; i++)
                {
                    platnost_od = dates[i];
                    if (!_writePracPostupOneRow(OC, cislo_pom, platnost_od, jsonData))
                    {
                        ret = false;
                    }
                }

                return ret;
            }
            catch (InvalidItemException ex)
            {
                _error("PracovniPostup: " + ex.Message, ex.Attribute, ex.Value);
            }
            catch (DataAPIException ex)
            {
                _error("PracovniPostup: " + ex.Message, "");
            }
            catch (Exception ex)
            {
                _error("PracovniPostup: " + ex.GetType().Name + " \"" + ex.Message + "\" v " + ex.StackTraceSimplified(), "");
                _LogProcess(ex);
            }
            return false;
        }

        /// <summary>
        /// Do jsonData vloží OC, CisloPom a PlatnostOd, porovná s platným záznamem a zapíše změny
        /// </summary>
        /// <param name="OC"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="platnost_od"></param>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        private bool _writePracPostupOneRow(decimal OC, short cislo_pom, DateTime platnost_od, string jsonData)
        {
            try
            {
                _addToJson(ref jsonData, "OsCislo", OC);
                _addToJson(ref jsonData, "CisloPom", cislo_pom);
                _addToJson(ref jsonData, "PlatnostOd", platnost_od);

                if (!jsonData.StartsWith("[{") && !jsonData.StartsWith("{"))
                {
                    jsonData = "[{" + jsonData + "}]";
                }
                InputData input = _dataParser.GetInputData(jsonData, "PracovniPostup"); //check obsahu jsonData (poradi polozek, existence polozky, OsCislom datum platnosti)
                int itemCount = input.Rows[0].Items.Count;
                string[] cols = new string[itemCount];
                for (int i = 0; i < itemCount; i++)
                {
                    cols[i] = input.Rows[0].Items[i].ItemName;
                }

                string where = "[";
                _addToJsonWhere(ref where, "", "OsCislo", "=", OC);
                _addToJsonWhere(ref where, "AND", "CisloPom", "=", cislo_pom);
                // Builds [key conditions, "AND", [end >= date, "OR", end = "NULL"]]; the inner
                // array groups the end-date alternatives.
                _addToJsonWhere(ref where, "AND", "PlatnostOd", "<=", platnost_od);
                where += ",\"AND\",";
                where += "[";
                _addToJsonWhere(ref where, "", "PlatnostDo", ">=", platnost_od);
                _addToJsonWhere(ref where, "OR", "PlatnostDo", "=", "NULL");
                where += "]";
                where += "]";

                DataTable dtOrig = _api.GetData("PracovniPostup", cols, where);

                // The JSON is rebuilt from scratch so it holds only changed values plus the keys
                // added below.
                jsonData = "";
                bool _hasChange = false;
                for (int i = 0; i < itemCount; i++)
                {
                    string name = cols[i];
                    string newValue = input.Rows[0].GetItem(name, true).ItemValue;
                    if (dtOrig.Rows.Count > 0) //mam platny zaznam, porovnam puvodni hodnotu se zadanou
                    {
                        object oldValue = dtOrig.Rows[0][i];
                        if (_differs(newValue, oldValue))
                        {
                            // PlatnostOd always differs from the valid slice when that slice
                            // started earlier, so it is excluded here and added back as a key
                            // below.
                            if (!name.Equals("PlatnostOd"))
                            {
                                _addToJson(ref jsonData, name, newValue);
                                _hasChange = true;
                            }
                        }
                    }
                    else                                    //v db nejsou zadne starsi zaznamy, neni s cim porovnavat
                    {
                        _addToJson(ref jsonData, name, newValue);
                        _hasChange = true;
                    }
                }

                if (_hasChange)
                {
                    string jsonWhere = "";
                    _addToJsonWhere(ref jsonWhere, "OsCislo", OC);
                    _addToJsonWhere(ref jsonWhere, "CisloPom", cislo_pom);
                    _addToJsonWhere(ref jsonWhere, "PlatnostOd", platnost_od);
                    // Contains is a plain text check on the JSON, so it also matches a key name
                    // that appears inside another item.
                    if (!jsonData.Contains("OsCislo")) _addToJson(ref jsonData, "OsCislo", OC);
                    if (!jsonData.Contains("CisloPom")) _addToJson(ref jsonData, "CisloPom", cislo_pom);
                    if (!jsonData.Contains("PlatnostOd")) _addToJson(ref jsonData, "PlatnostOd", platnost_od);
                    _writeData("PracovniPostup", jsonData, jsonWhere);
                }

                return true;
            }
            catch (InvalidItemException ex)
            {
                _error("PracovniPostup: " + ex.Message, ex.Attribute, ex.Value);
            }
            catch (DataAPIException ex)
            {
                _error("PracovniPostup: " + ex.Message, "");
            }
            catch (Exception ex)
            {
                _error("PracovniPostup: " + ex.GetType().Name + " \"" + ex.Message + "\" v " + ex.StackTraceSimplified(), "");
                _LogProcess(ex);
            }
            return false;
        }

        #region Convertors
        /// <summary>
        /// Required values must contain non-whitespace text, and maxLen counts characters; the
        /// value is returned untrimmed, so spaces count toward the limit.
        /// </summary>
        private string _getValueString(string value, string name, bool required = false, int maxLen = 0)
        {
            if (required && string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidItemException("Není vyplněna povinná položka", name, value);
            }
            if (maxLen > 0 && value != null && value.Length > maxLen)
            {
                throw new InvalidItemException(string.Format("Délka textu přesahuje velikost sloupce ({0} znaků)", maxLen), name, value);
            }
            return value;
        }

        /// <summary>
        /// Empty text yields null; Convert.ToInt16 parses with the current culture and any failure
        /// becomes InvalidItemException naming the field.
        /// </summary>
        private short? _getValueInt16(string value, string name, bool required = false)
        {
            short? retVal = null;
            value = _getValueString(value, name, required);
            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    retVal = Convert.ToInt16(value);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro int16 hodnotu", name, value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same rules as the Int16 variant: null for empty text, InvalidItemException for text that
        /// is not a valid Int32.
        /// </summary>
        private int? _getValueInt32(string value, string name, bool required = false)
        {
            int? retVal = null;
            value = _getValueString(value, name, required);
            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    retVal = Convert.ToInt32(value);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro int32 hodnotu", name, value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Parsed with the invariant culture, so the decimal separator must be a dot: "0.5" gives
        /// 0.5. Empty optional values give null, so callers using .Value need a value to be
        /// present.
        /// </summary>
        private decimal? _getValueDecimal(string value, string name, bool required = false)
        {
            decimal? retVal = null;
            value = _getValueString(value, name, required);
            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    retVal = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro decimal hodnotu", name, value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Parsed with the invariant culture, so ISO-style text such as yyyy-MM-dd is read reliably
        /// and slash-separated values are read month first.
        /// </summary>
        private DateTime? _getValueDate(string value, string name, bool required = false)
        {
            DateTime? retVal = null;
            value = _getValueString(value, name, required);
            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    retVal = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro date hodnotu", name, value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Decides whether a new JSON value differs from a stored one. Text compared with a stored
        /// decimal is parsed as a number first, so "1.50" and 1.5 are equal because decimal
        /// equality ignores scale. Equal types use Equals. Otherwise both sides become text: null
        /// and DBNull become "", and dates become yyyy-MM-dd. So "" against DBNull counts as
        /// unchanged, and "5" against a stored integer 5 also matches.
        /// </summary>
        private bool _differs(object a, object b)
        {
            string a1;
            string b1;
            bool differs = true;
            //textova hodnota se porovnava s decimal hodnotou z db jako cislo:
            if (a is String && b is decimal)
            {
                if (decimal.TryParse((string)a, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal c))
                    a = c;
            }

            if (a != null && b != null && a.GetType()==b.GetType())
            {
                differs = !a.Equals(b);
            }
            else
            {
                if (a == null || a == DBNull.Value)
                { a1 = ""; }
                else if (a is DateTime?)
                { a1 = ((DateTime?)a).Value.ToString("yyyy-MM-dd"); }
                else if (a is DateTime)
                { a1 = ((DateTime)a).ToString("yyyy-MM-dd"); }
                else
                { a1 = Convert.ToString(a, CultureInfo.InvariantCulture); }

                if (b == null || b == DBNull.Value)
                { b1 = ""; }
                else if (b is DateTime?)
                { b1 = ((DateTime?)b).Value.ToString("yyyy-MM-dd"); }
                else if (b is DateTime)
                { b1 = ((DateTime)b).ToString("yyyy-MM-dd"); }
                else
                { b1 = Convert.ToString(b, CultureInfo.InvariantCulture); }
                differs = a1 != b1;
            }

            return differs;
        }
        #endregion

        #region Työkaluz
        /// <summary>
        /// Shorthand for an "AND" "=" condition; with an empty starting string no connector is
        /// added, so the first condition stands alone.
        /// </summary>
        private static void _addToJsonWhere(ref string json, string colName, object colValue)
        {
            _addToJsonWhere(ref json, "AND", colName, "=", colValue);
        }

        /// <summary>
        /// Appends {"Item": ..., "Operator": ..., "Value": ...}, preceded by ,"AND", (or the given
        /// connector) when the text is non-empty. Callers that start with "[" pass an empty
        /// connector for the first item. OsCislo is written as an unquoted number, dates as quoted
        /// yyyy-MM-dd, and everything else through JsonConvert.ToString. So the string "NULL"
        /// becomes the quoted text "NULL", not a JSON null.
        /// </summary>
        private static void _addToJsonWhere(ref string json, string logSpojka, string colName, string aOperator, object colValue)
        {
            if (json.Length > 0)
                if (!string.IsNullOrWhiteSpace(logSpojka))
                    json += ",\"" + logSpojka + "\",";
            object colValue2;
            if (colName == "OsCislo")
            {
                colValue2 = Convert.ToString(colValue, CultureInfo.InvariantCulture);
            }
            else if (colValue is DateTime?)
            {
                colValue2 = "\"" + ((DateTime?)colValue).Value.ToString("yyyy-MM-dd") + "\"";
            }
            else if (colValue is DateTime)
            {
                colValue2 = "\"" + ((DateTime)colValue).ToString("yyyy-MM-dd") + "\"";
            }
            else
            {
                colValue2 = JsonConvert.ToString(colValue);
            }
            json = json + string.Format("{{\"Item\": \"{0}\", \"Operator\": \"{1}\", \"Value\": {2}}}", colName, aOperator, colValue2);
        }

        /// <summary>
        /// Appends a "Name": value pair, separated by ", ", with no surrounding braces; callers
        /// wrap the result. OsCislo becomes an unquoted number, dates become quoted yyyy-MM-dd, and
        /// other values are JSON-encoded. A null value, including an empty DateTime?, becomes null,
        /// so for example DatumUkonc is sent as null.
        /// </summary>
        private static void _addToJson(ref string jsonData, string colName, object colValue)
        {
            if (colName == "OsCislo")
            {
                colValue = Convert.ToString(colValue, CultureInfo.InvariantCulture);
            }
            else if (colValue is DateTime?)
            {
                colValue = "\"" + ((DateTime?)colValue).Value.ToString("yyyy-MM-dd") + "\"";
            }
            else if (colValue is DateTime)
            {
                colValue = "\"" + ((DateTime)colValue).ToString("yyyy-MM-dd") + "\"";
            }
            else
            {
                colValue = JsonConvert.ToString(colValue);
            }
            if (jsonData.Length > 0)
                jsonData = (jsonData + ", ");
            jsonData = (jsonData + "\"" + colName + "\": " + ((colValue != null) ? colValue.ToString() : null));
        }

        /// <summary>
        /// Passes the parameters by reference to SqlPrikaz.ExecuteScalar&lt;T&gt; together with the
        /// value the caller expects when there is nothing to return.
        /// </summary>
        private static T _execScalar<T>(string sqlCmd, T empty, ParametryPrikazu pars)
        {
            return AlriDor.Data.SqlPrikaz.ExecuteScalar<T>(sqlCmd, empty, ref pars);
        }
        #endregion

        #region ErrorInfo
        private void _error(string msg, string atr, string value = "")
        {
            // The literal prefix is removed wherever it occurs before the message is stored, so
            // API messages read without it in the result sheet.
            msg = msg.Replace("Řádek: 1. ", "");
            // Errors are what make _importFile report the file as failed; _warn and _info below
            // only add visible lines.
            _curEmpInfo.Errors.Add(new ErrorInfo { Severity = "ERROR", Msg = msg, Attribute = atr, Value = value });
        }

        private void _warn(string msg, string atr = "", string value = "")
        {
            _curEmpInfo.Warnings.Add(new ErrorInfo { Severity = "WARNING", Msg = msg, Attribute = atr, Value = value });
        }

        private void _info(string msg, string atr = "", string value = "")
        {
            _curEmpInfo.Infos.Add(new ErrorInfo { Severity = "INFO", Msg = msg, Attribute = atr, Value = value });
        }

        /// <summary>
        /// Builds one sheet: a header row, then one line per message per employee, with infos,
        /// errors and warnings in that order. An employee with no messages gets a single INFO "OK"
        /// line. OC is shown as 0 for rows that never reached a personal number. The file is
        /// created or overwritten in _outputDir and then copied to _backupDir; any failure is
        /// logged and returns false.
        /// </summary>
        private bool _createEmpResultXLSX(string filename)
        {
            bool ret = true;
            try
            {
                Telerik.Windows.Documents.Spreadsheet.Model.Workbook myResult = new Workbook();
                myResult.Worksheets.Add();

                int r = 0;
                myResult.ActiveWorksheet.Cells[r, 0].SetValue("SF ID");
                myResult.ActiveWorksheet.Cells[r, 1].SetValue("Os. číslo");
                myResult.ActiveWorksheet.Cells[r, 2].SetValue("Status");
                myResult.ActiveWorksheet.Cells[r, 3].SetValue("Text chyby nebo oznámení");
                myResult.ActiveWorksheet.Cells[r, 4].SetValue("Sloupec");
                myResult.ActiveWorksheet.Cells[r, 5].SetValue("Hodnota");

                myResult.ActiveWorksheet.Columns[3].SetWidth(new ColumnWidth(840, false));

                foreach (EmpInfo info in _empInfos)
                {
                    List<ErrorInfo> empErr = new List<ErrorInfo>();
                    if (info.Infos.Count == 0 && info.Errors.Count == 0 && info.Warnings.Count == 0)
                    {
                        empErr.Add(new ErrorInfo { Severity = "INFO", Msg = "OK" });
                    }
                    else
                    {
                        empErr.AddRange(info.Infos);
                        empErr.AddRange(info.Errors);
                        empErr.AddRange(info.Warnings);
                    }
                    foreach (ErrorInfo err in empErr)
                    {
                        r++;
                        myResult.ActiveWorksheet.Cells[r, 0].SetValue(info.EvidCislo);
                        myResult.ActiveWorksheet.Cells[r, 1].SetValue(info.OC.ToString());
                        myResult.ActiveWorksheet.Cells[r, 2].SetValue(err.Severity);
                        myResult.ActiveWorksheet.Cells[r, 3].SetValue(err.Msg);
                        myResult.ActiveWorksheet.Cells[r, 4].SetValue(err.Attribute);
                        myResult.ActiveWorksheet.Cells[r, 5].SetValue(err.Value);
                    }
                }

                XlsxFormatProvider formatProvider = new XlsxFormatProvider();
                using (Stream output = new FileStream(_outputDir + "\\" + filename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    formatProvider.Export(myResult, output);
                }

                //backup file:
                if (!string.IsNullOrEmpty(_backupDir))
                    File.Copy(_outputDir + "\\" + filename, _backupDir + "\\" + filename);
            }
            catch (Exception ex)
            {
                _LogProcess(ex);
                ret = false;
            }
            return ret;
        }
        #endregion

        #region Column-oriented CSV reader
        /// <summary>
        /// Splits one line on the separator while honouring double quotes: separators inside quotes
        /// are kept and a doubled quote inside quotes becomes one quote. For example a;"b;c";"d""e"
        /// gives a, b;c and d"e. Values are not trimmed, and a quoted value cannot span lines
        /// because lines are read one at a time.
        /// </summary>
        private static string[] CsvSplitLine(string line, char separator)
        {
            bool inQuotes = false;
            string val = "";

            List<string> output = new List<string>();
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '\"')
                        if (i < line.Length - 1 && line[i + 1] == '\"')//escape
                        {
                            i++;
                            val += "\"";
                        }
                        else
                            inQuotes = false;
                    else
                        val += c;
                }
                else
                {
                    if (c == '\"')
                        inQuotes = true;
                    else if (c == separator)
                    {
                        output.Add(val);
                        val = "";
                    }
                    else
                        val += c;
                }
            }
            output.Add(val);
            return output.ToArray();
        }

        /// <summary>
        /// Reads the whole file into Radek values. The first line must equal headersText exactly
        /// (each name trimmed, in the same order). Every later non-blank line must have the same
        /// number of fields as the header, or the file is rejected with an exception. Values are
        /// then assigned to the Radek field named by headerToField for their column.
        /// </summary>
        private static List<Radek> _readCsv(string filePath)
        {
            List<Radek> output = new List<Radek>();

            System.Reflection.FieldInfo[] fis = typeof(Radek).GetFields();

            // Column order is fixed by this text, because the joined header must match it exactly;
            // the dictionary below maps each header name to a Radek field.
            string headersText = "national-id;country;address1;address2;city;zip-code;first-name;last-name;nationality;marital-status;person-id-external;country-of-birth;Place of birth;Start date_job info;employee-type;custom-double1;fte;position;positionEntryDate;cost-center;Start date_employment;payrollEndDate;paycompvalue;Contract Type;Start date_compensation";
            Dictionary<string, string> headerToField = new Dictionary<string, string>();
            headerToField.Add("national-id", "rodne_cislo");
            headerToField.Add("country", "stat_adr");
            headerToField.Add("address1", "tr_ulice");
            headerToField.Add("address2", "tr_cislo");
            headerToField.Add("city", "misto_trv");
            headerToField.Add("zip-code", "psc_trv");
            headerToField.Add("first-name", "jmeno");
            headerToField.Add("last-name", "prijmeni");
            headerToField.Add("nationality", "st_prisl");
            headerToField.Add("marital-status", "rodin_stav");
            headerToField.Add("person-id-external", "evid_cislo");
            headerToField.Add("country-of-birth", "stat_nar");
            headerToField.Add("Place of birth", "misto_narozeni");
            headerToField.Add("Start date_job info", "postup_plati_od");
            headerToField.Add("employee-type", "typ_mzdy");
            headerToField.Add("custom-double1", "hod_uvaz");
            headerToField.Add("fte", "smluv_pom_uv");
            headerToField.Add("position", "pozice");
            headerToField.Add("positionEntryDate", "pozice_plati_od");
            headerToField.Add("cost-center", "prac_str");
            headerToField.Add("Start date_employment", "datum_nastupu");
            headerToField.Add("payrollEndDate", "datum_ukonc");
            headerToField.Add("paycompvalue", "tarif");
            headerToField.Add("Contract Type", "druh_pom_j");
            headerToField.Add("Start date_compensation", "tarif_plati_od");

            string retDost = "";
            string[] columns = null;
            using (StreamReader file = new StreamReader(filePath, Encoding.UTF8))
            {
                int columnCount = 0;
                int i = 0;
                while (!file.EndOfStream)
                {
                    string line = file.ReadLine();
                    i++;

                    // Blank lines are skipped but still counted, so the line numbers in error
                    // messages match the file.
                    if (string.IsNullOrWhiteSpace(line))
                        continue;//we can endure lines that are totally clear

                    string[] fields = CsvSplitLine(line, ';');
                    int fieldCount = fields.Length;
                    if (i == 1)
                    {
                        columnCount = fieldCount;
                        columns = fields;
                    }
                    else if (fieldCount != columnCount)
                        throw new Exception(string.Format("CSV soubor: řádek {0} obsahuje chybný počet sloupců! {1}", i, Path.GetFileName(filePath)));
                    Radek radek = new Radek();
                    for (int j = 0; j < fieldCount; j++)
                    {
                        string t = fields[j];
                        string h = columns[j];
                        if (i == 1)
                        {
                            if (j > 0)
                                retDost += ";";
                            retDost += t.Trim();
                        }
                        else
                        {
                            // The header check has already passed, so every header name is a key
                            // of the dictionary.
                            string ht = headerToField[h];
                            for (int k = 0; k < fis.Length; k++)
                            {
                                if (fis[k].Name == ht)
                                {
                                    // The field is set through an object reference and read back;
                                    // when Radek is a value type this is needed because SetValue
                                    // on an unboxed struct would change only a temporary copy.
                                    object radek1 = radek;
                                    fis[k].SetValue(radek1, t);
                                    radek = (Radek)radek1;
                                    break;
                                }
                            }
                        }
                    }
                    if (i == 1)
                    {
                        // The header is checked only after all its fields are joined, so a
                        // renamed, reordered or extra column rejects the whole file before any row
                        // is read.
                        if (retDost != headersText)
                            throw new Exception("CSV soubor obsahuje chybné názvy sloupců! " + Path.GetFileName(filePath));
                    }
                    else
                    {
                        output.Add(radek);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Converts the CSV contract type code to the stored relation type. An unknown or empty
        /// value adds an error to the current row and returns "", which makes the relation lookup
        /// ignore the type.
        /// </summary>
        private string konverzeDruhPom(string druh_pom)
        {
            switch (druh_pom)
            {
                case "1": //06 - doba neurcita
                    return "1"; //TrvaleZam
                case "2": //06 - doba urcita
                    return "0"; //Zkusebni
                case "3":
                    return "6"; //DPC
                case "4":
                    return "7";//DPP
                default:
                    _error("PracovniPomery: Neznámá hodnota pro druh poměru, je třeba přidat konverzi", "druh_pom_j", druh_pom);
                    return "";
            }
        }
        #endregion

        #endregion
    }
}
