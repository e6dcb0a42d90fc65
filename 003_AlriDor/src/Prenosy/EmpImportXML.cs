/*
 * Imports employee records from XML files into the payroll data API and writes one acknowledgment
 * XML per processed file. Import optionally downloads matching files from an SFTP server, then
 * takes the local files in name order, skipping any whose name sorts before the last stored one.
 * For each file, importFile decrypts PGP content when needed and walks the Zamestnanec elements.
 * Each employee goes through writePracovnici first, then employment relationships, career rows,
 * family members, education, contacts, notes and payments; every write ends in writeData, which
 * updates only changed items or inserts a new row. The per-employee outcome is collected in
 * _curEmpInfo through error, warn and info, then appended to _empInfos. CreateEmpAcknowledgment
 * reads _empInfos before Import clears it for the next file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Linq;
using AlriDor.PriveNor;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.Prava;
using System.Text.RegularExpressions;
using System.Numerics;
using AlriDor.Personal;

namespace AlriDor.Prenosy
{
    /// <summary>
    /// Most methods share state through fields rather than parameters. The error, warn and info
    /// helpers and all write methods assume importFile has just set up _curEmpInfo for the employee
    /// element being processed, so they only work inside that loop.
    /// </summary>
    public class EmpImportXML
    {
        public delegate void LogMessageHandler(LogMessageType typ, string msg);
        public delegate void ProcessExceptionHandler(Exception ex);
        /// <summary>
        /// Raised by _LogProcess after ExceptionUtility.LogProcess has recorded the exception.
        /// Subscribers therefore also see exceptions the importer catches and turns into
        /// per-employee errors, not only the ones that end the run.
        /// </summary>
        public event ProcessExceptionHandler ProcessException;

        /// <summary>
        /// Every caught exception that is logged goes through here, so the central log and the
        /// ProcessException subscribers always receive the same exceptions.
        /// </summary>
        private void _LogProcess(Exception ex)
        {
            ExceptionUtility.LogProcess(ex);
            if (ProcessException != null)
                ProcessException(ex);
        }

        public event LogMessageHandler OnLogMessage;

        /// <summary>
        /// Does nothing when no handler is attached, so progress messages are lost rather than
        /// buffered.
        /// </summary>
        private void _LogMessage(LogMessageType typ, string msg)
        {
            if (OnLogMessage != null)
                OnLogMessage(typ, msg);
        }

        /// <summary>
        /// Set again for every Zamestnanec element. It is true when the element carries an
        /// evid_cislo attribute, even an empty one. writePracovnici reads it to decide whether
        /// os_cislo may come from KmenoveUdaje and whether EvidCislo must be added to the written
        /// data.
        /// </summary>
        private bool _keyIsEvCislo;
        /// <summary>
        /// Holds one entry per Zamestnanec element of the current file, in document order.
        /// importFile returns false if any entry has errors, CreateEmpAcknowledgment turns the list
        /// into the acknowledgment, and Import clears it after each processed file.
        /// </summary>
        private List<EmpInfo> _empInfos = new List<EmpInfo>();
        /// <summary>
        /// Created in inicializacePomocnychObjektu, which runs only once at least one file exists.
        /// Every read and write of API item groups goes through this instance.
        /// </summary>
        private BelvaRia _api;
        /// <summary>
        /// Turns the comma-separated JSON pairs built here into InputData. writeData and
        /// _writePracPostupOneRow use it to learn the item names they must read back for
        /// comparison.
        /// </summary>
        private DataParser _dataParser;
        /// <summary>
        /// The SFTP settings are filled only by the second constructor. An empty server value makes
        /// Import skip the download step entirely.
        /// </summary>
        private string _is_sftp_server;
        private string _is_sftp_port;
        private string _is_sftp_login;
        private string _is_sftp_pwd;
        private string _is_sftp_subfolder;
        private string _is_pgp_private_key_file;
        private string _is_pgp_key_pass;
        /// <summary>
        /// Local folder that holds the files to import and their renamed results. When the
        /// configured path contained a wildcard, only its directory part is kept here.
        /// </summary>
        private string _inputDir;
        /// <summary>
        /// Wildcard pattern shared by Directory.GetFiles in Import, the SFTP name filter (after
        /// conversion to a regex) and the pattern deleteOldFiles uses for result files.
        /// </summary>
        private string _fileMask;
        private string _outputDir;
        /// <summary>
        /// Optional folder. When set, renamed input files and acknowledgment files are also copied
        /// or saved here.
        /// </summary>
        private string _backupDir;
        /// <summary>
        /// EmpInfo is a struct, so the methods change this field in place. writePracovnici receives
        /// it as ref curEmpInfo, and both names then refer to the same storage.
        /// </summary>
        private EmpInfo _curEmpInfo;
        /// <summary>
        /// View over all cost centres loaded as of today. writePracovnici reuses it by changing
        /// RowFilter to the requested kmen_str instead of querying the database again.
        /// </summary>
        private DataView _dv_strediska;

        /// <summary>
        /// Element names that also belong to PracovniPostup. writePracPom uses them to warn when
        /// they appear in a PracovniPomery element outside the month of entry.
        /// </summary>
        private List<string> _sloupce_prac_postup = new List<string> { "id_pracmist", "trida", "mzd_stup", "tarif", "os_hodn", "prem_cast", "pripl_vedeni", "pripl_zvlastni", "typ_mzdy", "prac_str", "jkz", "prac_kateg", "smena", "typ_kal", "hod_uvazek" };

        /// <summary>
        /// Result record for one Zamestnanec element. The three lists are reference types, so
        /// copies of the struct taken by foreach still see the same messages.
        /// </summary>
        public struct EmpInfo
        {
            /// <summary>
            /// Filled only when the employee is keyed by evid_cislo. The acknowledgment writes it
            /// as an attribute regardless.
            /// </summary>
            public string EvidCislo;
            /// <summary>
            /// Zero means the personal number is still unknown. The acknowledgment includes OsCislo
            /// only when this is greater than zero.
            /// </summary>
            public decimal OC;
            /// <summary>
            /// Stays null until writePracPom resolves or creates a relationship. importFile
            /// processes PracovniPostup only when this has a value, and after several relationships
            /// it holds the last one written.
            /// </summary>
            public short? CisloPom;
            /// <summary>
            /// Reset by writePracPom for each relationship. It is true when no existing
            /// relationship could be matched, and the tarif helper reads it to decide whether a
            /// tarif must be derived.
            /// </summary>
            public bool NovyPomer;
            public int IdPodniku;
            public DateTime DatNastupu;
            /// <summary>
            /// Used by _writePracPostup to refuse career rows that start after the employment end
            /// date.
            /// </summary>
            public DateTime? DatVystupu;
            /// <summary>
            /// Errors become status KO in the acknowledgment. Warnings give WARNING only when there
            /// are no errors, and infos never change the status.
            /// </summary>
            public List<ErrorInfo> Errors;
            public List<ErrorInfo> Warnings;
            public List<ErrorInfo> Infos;
        }

        /// <summary>
        /// One message for the acknowledgment. Severity holds the same text that ends up in the
        /// Severity element of the acknowledgment.
        /// </summary>
        public struct ErrorInfo
        {
            public string Severity;
            public string Msg;
            public string Attribute;
            public string Value;
        }

        /// <summary>
        /// File-based variant, whose PGP key settings come from the application configuration. For
        /// example, "C:\in\EMP*.xml" yields the mask "EMP*.xml" over folder "C:\in". Without a '*',
        /// the mask defaults to the encrypted name pattern when a key file is configured, otherwise
        /// to the plain one.
        /// </summary>
        public EmpImportXML(string as_inputDir, string as_outputDir, string as_backupDir)
        {
            _LogMessage(LogMessageType.Message, "Inicializace");
            _is_pgp_private_key_file = AppConfiguration.GetAppSetting<string>("PGP_PrivateKeyFile", "");
            _is_pgp_key_pass = AppConfiguration.GetAppSetting<string>("PGP_PrivateKeyPassword", "");

            _inputDir = as_inputDir;
            // Only '*' triggers splitting the path. A path containing only '?' is treated as a
            // folder name.
            if (_inputDir.Contains("*"))
            {
                _fileMask = Path.GetFileName(_inputDir);
                _inputDir = Path.GetDirectoryName(_inputDir);
            }
            else if (!string.IsNullOrEmpty(_is_pgp_private_key_file))
            {
                _fileMask = "EMP-CZE*.XML.gpg";
            }
            else
            {
                _fileMask = "EMP-CZE*.XML";
            }
            _outputDir = as_outputDir;
            _backupDir = as_backupDir;
        }

        /// <summary>
        /// SFTP variant, with all connection and PGP settings passed explicitly. Its default masks
        /// differ from the file-based constructor, and the mask also filters the remote listing.
        /// </summary>
        public EmpImportXML(string as_sftp_server, string as_sftp_port, string as_sftp_login, string as_sftp_pwd, string as_sftp_subfolder,
            string as_pgp_private_key_file, string as_pgp_key_pass, string as_inputDir, string as_outputDir, string as_backupDir)
        {
            _LogMessage(LogMessageType.Message, "Inicializace");
            _is_sftp_server = as_sftp_server;
            _is_sftp_port = as_sftp_port;
            _is_sftp_login = as_sftp_login;
            _is_sftp_pwd = as_sftp_pwd;
            _is_sftp_subfolder = as_sftp_subfolder;

            _is_pgp_private_key_file = as_pgp_private_key_file;
            _is_pgp_key_pass = as_pgp_key_pass;
            _inputDir = as_inputDir;
            if (_inputDir.Contains("*"))
            {
                _fileMask = Path.GetFileName(_inputDir);
                _inputDir = Path.GetDirectoryName(_inputDir);
            }
            else if (!string.IsNullOrEmpty(_is_pgp_private_key_file))
            {
                _fileMask = "CZE_KS*.xml.PGP";
            }
            else
            {
                _fileMask = "CZE_KS*.xml";
            }
            _outputDir = as_outputDir;
            _backupDir = as_backupDir;
        }

        /// <summary>
        /// Called lazily by Import only when there is at least one file, so a run with nothing to
        /// do creates no API objects and loads no cost centres. Row-level rights are switched off
        /// so that every cost centre is visible to the kmen_str check.
        /// </summary>
        private void inicializacePomocnychObjektu()
        {
            _api = new BelvaRia(APIType.PriveNor);
            _dataParser = new DataParser(APIType.PriveNor, null);
            TDataTable tb_strediska = new CisStredisko() { RadkovePrava = false }.VsechnaStrediskaAll(DateTime.Today, false, null);
            _dv_strediska = tb_strediska.AsDataView();
        }

        /// <summary>
        /// Downloads every remote file whose name matches _fileMask into _inputDir and deletes each
        /// one from the server right after its download. Any failure is logged and rethrown with an
        /// "SFTP: " prefix, which ends the whole Import run. The finally block disconnects whenever
        /// a connection is still open.
        /// </summary>
        private void _loadFilesFromSFTP() {
            if (string.IsNullOrEmpty(_is_sftp_server))
                throw new Exception("SFTP: Není nastaven SFTP server");
            // Convert.ToInt32 on a null string returns 0 instead of throwing, so only non-numeric
            // text reaches this error.
            int port;
            try
            {
                port = Convert.ToInt32(_is_sftp_port);
            }
            catch (Exception)
            {
                throw new Exception("SFTP: hodnota nastavená v SFTP Port není číslo");
            }
            SFTP sftp = new SFTP();
            try {
                _LogMessage(LogMessageType.Message, "SFTP: Připojuji k " + _is_sftp_server + ":" + _is_sftp_port + "..");
                sftp.of_Connect(_is_sftp_server, port, _is_sftp_login, _is_sftp_pwd, "");
                _LogMessage(LogMessageType.Message, "SFTP: Připojeno");
                if (!string.IsNullOrWhiteSpace(_is_sftp_subfolder)) {
                    _LogMessage(LogMessageType.Message, "SFTP: Změna adresáře:" + _is_sftp_subfolder);
                    sftp.of_ChangeDirectory(_is_sftp_subfolder);
                    _LogMessage(LogMessageType.Message, "SFTP: Adresář změněn na " + _is_sftp_subfolder);
                }
                _LogMessage(LogMessageType.Message, "SFTP: Výpis souborů adresáře");
                // The listing comes back as one ';'-separated string. The "." and ".." entries are
                // removed before splitting, and empty parts are dropped.
                string list = sftp.of_ListDirectory(".");
                // Turns the wildcard mask into a regex, for example "CZE_KS*.xml" becomes
                // "CZE_KS.*\.xml". Regex.IsMatch is unanchored and case-sensitive, so a name
                // matches when the pattern occurs anywhere in it with exactly this casing.
                string fileMask = _fileMask.Replace(".", "\\.").Replace("*", ".*").Replace("?", ".");
                string[] files = list.Replace(".;..;", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                int j = 0;
                foreach (var f in files)
                {
                    if (Regex.IsMatch(f, fileMask))
                    {
                        j++;
                        _LogMessage(LogMessageType.Message, "SFTP: Stahuji soubor " + f);
                        // The remote file is deleted only after its download returns. If the
                        // download throws, that file stays on the server, the loop stops and the
                        // catch below rethrows.
                        sftp.of_DownloadFile(f, _inputDir + "/" + f);
                        sftp.of_DeleteFile(f);
                    }
                }
                // Zero matches is not an error. It is only logged, and Import then continues with
                // whatever files are already local.
                if (j == 0)
                {
                    _LogMessage(LogMessageType.Message, "SFTP: nebyly nalezeny žádné soubory vyhovující masce " + _fileMask);
                }
            }
            catch (Exception e) 
            {
                _LogProcess(e);
                throw new Exception("SFTP: " + e.Message); 
            }
            finally
            {
                // Runs after both success and failure. The IsConnected check avoids disconnecting
                // when of_Connect itself failed.
                if (sftp.IsConnected)
                {
                    _LogMessage(LogMessageType.Message, "SFTP: Odpojuji");
                    sftp.of_Disconnect();
                    _LogMessage(LogMessageType.Message, "SFTP: Odpojeno");
                }
            }
        }

        /// <summary>
        /// Entry point for one run. The returned Response always carries a Message. Its Exception
        /// is set when any file was ignored, any employee failed, an acknowledgment failed, or an
        /// exception escaped. Files are handled one by one in name order: each is imported, renamed
        /// with an outcome suffix and acknowledged, and then its name is stored as the last
        /// processed file.
        /// </summary>
        public Response Import()
        {
            _LogMessage(LogMessageType.Message, "IMPORT-ZAČÁTEK");
            Response resp = new Response();
            bool success = true;
            try
            {
                // While the general lock is active, nothing is downloaded or read. success stays
                // true, so the Response has a message but no Exception, and deleteOldFiles still
                // runs.
                if (ZamykaniAgend.GeneralZamekIsLocked())
                {
                    resp.Message = ReadGlobalResource.ZmenaTextu(ZamykaniAgend.GeneralZamekLockedMessage);
                    _LogMessage(LogMessageType.Message, ZamykaniAgend.GeneralZamekLockedMessage);
                }
                else
                {
                    // Files already present before the download are only listed in the log. They
                    // are not removed and get processed together with the newly downloaded ones.
                    if (!string.IsNullOrEmpty(_is_sftp_server))
                    {
                        string[] files = Directory.GetFiles(_inputDir, _fileMask).OrderBy(d => d).ToArray();
                        if (files.Length > 0)
                        {
                            _LogMessage(LogMessageType.Message, "Ve vstupní složce se nacházejí nezpracované soubory (pravděpodobně přerušená úloha):");
                            for (int i = 0; i < files.Length; i++)
                            {
                                _LogMessage(LogMessageType.Message, files[i]);
                            }
                        }
                        _loadFilesFromSFTP();
                    }
                    // Sorting by full path equals sorting by name, because all files come from the
                    // same folder. The order matters because each processed name becomes the
                    // threshold for the following files.
                    string[] xmls = Directory.GetFiles(_inputDir, _fileMask).OrderBy(d => d).ToArray();
                    if (xmls.Length > 0)
                    {
                        inicializacePomocnychObjektu();
                        for (int i = 0; i < xmls.Length; i++)
                        {
                            string filename = Path.GetFileName(xmls[i]);
                            string last_f = Parametr_cti.Get("EmpImportLastF", Globals.AktObdobi, 0);
                            if (last_f == null)
                                last_f = "";
                            string completed_filename;
                            // A name that sorts before the stored one is skipped; an equal name is
                            // processed again. For example, with "EMP-CZE_05.XML" stored,
                            // "EMP-CZE_03.XML" is ignored and "EMP-CZE_05.XML" is imported anew.
                            if (filename.CompareTo(last_f) < 0)
                            {
                                _LogMessage(LogMessageType.Message, "IGNORUJI soubor " + filename + ", je starší než naposled zpracovaný (" + last_f + ")");
                                success = false;
                                // The ignored file keeps its name plus ".IGNORED.TXT", so it no
                                // longer matches _fileMask and is not picked up again.
                                completed_filename = filename + ".IGNORED.TXT";
                                File.Move(xmls[i], _inputDir + "\\" + completed_filename);
                                if (!string.IsNullOrEmpty(_backupDir))
                                    File.Copy(_inputDir + "\\" + completed_filename, _backupDir + "\\" + completed_filename);
                            }
                            else
                            {
                                _LogMessage(LogMessageType.Message, "Zpracovávám soubor " + filename);
                                // importFile returns false when at least one employee has errors.
                                // Exceptions from reading or parsing the file bypass the renaming
                                // and are handled by the outer catch.
                                if (!importFile(xmls[i]))
                                {
                                    success = false;
                                    completed_filename = filename + ".KO.TXT";
                                    if (File.Exists(_inputDir + "\\" + completed_filename))
                                        completed_filename = filename + "." + DateTime.Now.ToString("HHmmss") + "KO.TXT";
                                }
                                else
                                {
                                    completed_filename = filename + ".OK.TXT";
                                    if (File.Exists(_inputDir + "\\" + completed_filename))
                                        completed_filename = filename + "." + DateTime.Now.ToString("HHmmss") + "OK.TXT";
                                }
                                // Moving the file away from the mask means a later run never
                                // imports it again, whatever its outcome.
                                File.Move(xmls[i], _inputDir + "\\" + completed_filename);
                                if (!string.IsNullOrEmpty(_backupDir))
                                    File.Copy(_inputDir + "\\" + completed_filename, _backupDir + "\\" + completed_filename);

                                // The stored value includes any .gpg or .pgp extension, exactly as
                                // the name appeared in the folder.
                                Parametr_cti.Set("EmpImportLastF", filename, 0);

                                // xmls[i] no longer exists after the move. This works because
                                // CreateEmpAcknowledgment uses only the name taken from this path.
                                if (!CreateEmpAcknowledgment(xmls[i]))
                                    success = false;

                                // Clearing here keeps the next file's acknowledgment from
                                // repeating this file's employees.
                                _empInfos.Clear();
                            }
                        }
                        if (success)
                            resp.Message = "Import proběhl bez chyb, ";
                        else
                            resp.Message = "Import proběhl s chybami, ";
                        // The message lists every file found, including the ignored ones.
                        resp.Message += "soubory: ";
                        for (int i = 0; i < xmls.Length; i++)
                        {
                            if (i > 0)
                                resp.Message += ", ";
                            resp.Message += Path.GetFileName(xmls[i]);
                        }
                    }
                    else
                    {
                        _LogMessage(LogMessageType.Message, "Žádné soubory " + _fileMask + " ke zpracování");
                        resp.Message = "Žádné soubory ke zpracování";
                    }
                }
                // Runs after a normal pass, after a lock and when no file was found, but not when
                // an exception reached the catch below.
                deleteOldFiles();

                _LogMessage(LogMessageType.Message, "IMPORT-KONEC");
                // No exception was thrown here. The Exception only signals failure to callers that
                // test resp.Exception.
                if (!success)
                    resp.Exception = new Exception(resp.Message);
            }
            catch (Exception e)
            {
                _LogProcess(e);
                _LogMessage(LogMessageType.Message, "IMPORT-KONEC (nestandardní)");
                resp.Message = e.Message;
                resp.Exception = e;
            }
            return resp;
        }

        /// <summary>
        /// Removes result files and acknowledgments whose creation time is before midnight 30 days
        /// ago. The pattern _fileMask + ".*.TXT", for example "EMP-CZE*.XML.*.TXT", matches
        /// "EMP-CZE1.XML.OK.TXT" as well as time-stamped names. The first failure is logged and
        /// ends the cleanup for the rest of the files.
        /// </summary>
        private void deleteOldFiles()
        {
            try
            {
                string[] txts = Directory.GetFiles(_inputDir, _fileMask + ".*.TXT");
                for (int i = 0; i < txts.Length; i++)
                {
                    if (new FileInfo(txts[i]).CreationTime < DateTime.Today.AddDays(-30))
                        File.Delete(txts[i]);
                }
                // Acknowledgments are saved as "ACK-" plus the input name, so this pattern covers
                // them. Windows matching ignores case, so ".xml" names match too.
                txts = Directory.GetFiles(_outputDir, "ACK*.XML");
                for (int i = 0; i < txts.Length; i++)
                {
                    if (new FileInfo(txts[i]).CreationTime < DateTime.Today.AddDays(-30))
                        File.Delete(txts[i]);
                }
            }
            catch (Exception e)
            {
                _LogProcess(e);
            }
        }

        /// <summary>
        /// Returns true when no employee in the file has errors, including a file without any
        /// Zamestnanec element. Errors in reading, decrypting or parsing are logged and rethrown to
        /// Import. Only direct Zamestnanec children of the root element are processed.
        /// </summary>
        private bool importFile(string filename)
        {
            IEnumerable<XElement> emps = null;
            Stream fs = null;
            try
            {
                #region 1.Load file and get elements(s) <Zamestanec></Zamestanec>
                // Encrypted files are decrypted into memory, so the plain XML is never written to
                // disk.
                if (filename.ToLower().EndsWith(".gpg") || filename.ToLower().EndsWith(".pgp"))
                {
                    fs = new MemoryStream();
                    PGPDecrypt.Decrypt(filename, _is_pgp_private_key_file, _is_pgp_key_pass, fs);
                }
                else
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XElement elements = XElement.Load(fs);
                emps = elements.Elements("Zamestnanec");
            }
            catch (Exception e)
            {
                e.ToString();
                // The stream is closed here and set to null, so the finally block does not close
                // it a second time before the exception propagates.
                if (fs != null)
                    fs.Close();
                fs = null;
                _LogProcess(e);
                throw;
            }
            finally {
                if (fs != null)
                    fs.Close();
            }
            #endregion

            if (emps == null || emps.Count() == 0) {
                _LogMessage(LogMessageType.Message, "Počet zaměstnanců v souboru: 0");
                return true;
            }
            _LogMessage(LogMessageType.Message, string.Format("Počet zaměstnanců v souboru: {0}", emps.Count()));
            #region 2.Process top-level elements
            int i = 0;
            for (; i < emps.Count(); i++)
            {
                _curEmpInfo = new EmpInfo();
                _curEmpInfo.CisloPom = null;
                _curEmpInfo.Errors = new List<ErrorInfo>();
                _curEmpInfo.Warnings = new List<ErrorInfo>();
                _curEmpInfo.Infos = new List<ErrorInfo>();
                XElement empElement = emps.ElementAt(i);
                try
                {
                    // The key is chosen per element, so one file may mix employees keyed by
                    // evid_cislo with ones keyed by os_cislo.
                    _keyIsEvCislo = empElement.Attribute("evid_cislo") != null;
                    bool novy;
                    if (_keyIsEvCislo)
                    {
                        _curEmpInfo.EvidCislo = empElement.Attribute("evid_cislo").Value;
                        if (string.IsNullOrWhiteSpace(_curEmpInfo.EvidCislo)) {
                            error("Není vyplněn atribut ev_cislo u elementu Zamestnanec[" + (i + 1).ToString() + "]", "evid_cislo");
                            _empInfos.Add(_curEmpInfo);
                            continue;
                        }
                        ParametryPrikazu operands = new ParametryPrikazu {
                            new VelmeZo("evid_cislo", _curEmpInfo.EvidCislo) };
                        // A missing row yields 0, which marks the employee as new. writePracovnici
                        // later assigns the personal number.
                        _curEmpInfo.OC = execScalar<decimal>("select os_cislo from pracovnici where evid_cislo=@evid_cislo", 0, operands);
                        novy = (_curEmpInfo.OC == 0);
                    }
                    else
                    {
                        if (empElement.Attribute("os_cislo") == null) {
                            error("Není přítomen atribut os_cislo u elementu Zamestnanec[" + (i + 1).ToString() + "]", "os_cislo");
                            _empInfos.Add(_curEmpInfo);
                            continue;
                        }
                        string s_oc = empElement.Attribute("os_cislo").Value;
                        if (string.IsNullOrWhiteSpace(s_oc)) {
                            error("Není vyplněn atribut os_cislo u elementu Zamestnanec[" + (i + 1).ToString() + "]", "os_cislo");
                            _empInfos.Add(_curEmpInfo);
                            continue;
                        }
                        // Parsing uses the current culture here, unlike getValueDecimal, which
                        // uses the invariant culture.
                        if (!Decimal.TryParse(s_oc, out _curEmpInfo.OC))
                        {
                            error("Nečíselná hodnota v atributu os_cislo u elementu Zamestnanec[" + (i + 1).ToString() + "]", "os_cislo");
                            _empInfos.Add(_curEmpInfo);
                            continue;
                        }
                        // With the os_cislo key, an unused number means a new employee who will be
                        // created under that very number.
                        novy = osCisloJeVolne(_curEmpInfo.OC);
                    }
                    // An existing employee's company comes from the database. writePracovnici
                    // compares it with any company given in the file to block moves between
                    // companies.
                    if (!novy)
                        _curEmpInfo.IdPodniku = Funkce.Pracovnik.IdPodniku(_curEmpInfo.OC);

                    //Element KmenoveUdaje is obligatory for new employees
                    IEnumerable<XElement> kmenUdaje = empElement.Elements("KmenoveUdaje");
                    // A new employee needs exactly one KmenoveUdaje element. An existing one may
                    // omit it, but more than one is always an error.
                    if (kmenUdaje == null || kmenUdaje.Count() == 0)
                    {
                        if (novy)
                        {
                            error("Chybí element KmenoveUdaje, nelze založit nového pracovníka");
                            _empInfos.Add(_curEmpInfo);
                            continue;
                        }
                    }
                    else if (kmenUdaje.Count() > 1)
                    {
                        error("Element KmenoveUdaje může být zadán pouze jednou");
                        _empInfos.Add(_curEmpInfo);
                        continue;
                    }
                    else
                    {
                        // A failed master-data write ends the element only for new employees. For
                        // existing ones, the remaining groups are still written even when
                        // KmenoveUdaje had errors.
                        if (!writePracovnici(kmenUdaje.Last(), novy, ref _curEmpInfo) && novy)
                        {
                            _empInfos.Add(_curEmpInfo);
                            continue;
                        }
                    }
                    #region PracovniPomery
                    // Each group is expected as a wrapper element containing children of the same
                    // name, for example PracovniPomery elements inside one PracovniPomery element.
                    // Failures inside a group are recorded as errors by the write method and do
                    // not stop the other groups.
                    XElement PracovniPomery_elem = empElement.Element("PracovniPomery");
                    if (PracovniPomery_elem != null)
                    {
                        IEnumerable<XElement> PracovniPomery = PracovniPomery_elem.Elements("PracovniPomery");
                        if (PracovniPomery != null)
                        {
                            for (int j = 0; j < PracovniPomery.Count(); j++)
                            {
                                XElement pomer = PracovniPomery.ElementAt(j);
                                writePracPom(pomer);
                            }
                        }
                    }
                    #endregion

                    #region PracovniPostup
                    // Career rows need a relationship number. Without one resolved by
                    // PracovniPomery above, the whole PracovniPostup block is skipped silently,
                    // which is why relationships must be handled first.
                    if (_curEmpInfo.CisloPom.HasValue)
                    {
                        XElement PracovniPostup_elem = empElement.Element("PracovniPostup");
                        if (PracovniPostup_elem != null)
                        {
                            IEnumerable<XElement> PracovniPostup = PracovniPostup_elem.Elements("PracovniPostup");
                            if (PracovniPostup != null)
                            {
                                for (int j = 0; j < PracovniPostup.Count(); j++)
                                {
                                    XElement postup = PracovniPostup.ElementAt(j);
                                    writePracPostup(postup);
                                }
                            }
                        }
                    }
                    #endregion

                    #region RodinniPrislusnici
                    XElement RodinniPrislusnici_elem = empElement.Element("RodinniPrislusnici");
                    if (RodinniPrislusnici_elem != null)
                    {
                        IEnumerable<XElement> RodinniPrislusnici = RodinniPrislusnici_elem.Elements("RodinniPrislusnici");
                        if (RodinniPrislusnici != null)
                        {
                            for (int j = 0; j < RodinniPrislusnici.Count(); j++)
                            {
                                XElement rodprisl = RodinniPrislusnici.ElementAt(j);
                                writeRodPrisl(rodprisl);
                            }
                        }
                    }
                    #endregion

                    #region Vzdelani
                    XElement Vzdelani_elem = empElement.Element("Vzdelani");
                    if (Vzdelani_elem != null)
                    {
                        IEnumerable<XElement> Vzdelani = Vzdelani_elem.Elements("Vzdelani");
                        if (Vzdelani != null)
                        {
                            for (int j = 0; j < Vzdelani.Count(); j++)
                            {
                                XElement vzdelani_el = Vzdelani.ElementAt(j);
                                writeVzdelani(vzdelani_el);
                            }
                        }
                    }
                    #endregion

                    #region Kontakty
                    XElement Kontakty_elem = empElement.Element("Kontakty");
                    if (Kontakty_elem != null)
                    {
                        IEnumerable<XElement> Kontakty = Kontakty_elem.Elements("Kontakty");
                        if (Kontakty != null)
                        {
                            for (int j = 0; j < Kontakty.Count(); j++)
                            {
                                XElement kontakt = Kontakty.ElementAt(j);
                                _writeKontakt(kontakt);
                            }
                        }
                    }
                    #endregion

                    #region Poznamky
                    XElement Poznamky_elem = empElement.Element("Poznamky");
                    if (Poznamky_elem != null)
                    {
                        IEnumerable<XElement> Poznamky = Poznamky_elem.Elements("Poznamky");
                        if (Poznamky != null)
                        {
                            for (int j = 0; j < Poznamky.Count(); j++)
                            {
                                XElement poznamka = Poznamky.ElementAt(j);
                                _writePoznamka(poznamka);
                            }
                        }
                    }
                    #endregion

                    #region Platby
                    XElement Platby_elem = empElement.Element("Platby");
                    if (Platby_elem != null)
                    {
                        IEnumerable<XElement> Platby = Platby_elem.Elements("Platby");
                        if (Platby != null)
                        {
                            for (int j = 0; j < Platby.Count(); j++)
                            {
                                XElement platba = Platby.ElementAt(j);
                                _writePlatba(platba);
                            }
                        }
                    }
                    #endregion
                }
                catch (InvalidItemException e)
                {
                    error(e.Message, e.Attribute, e.Value);
                }
                catch (DataAPIException e)
                {
                    error(e.Message);
                }
                catch (Exception e)
                {
                    error(e.Message);
                    _LogProcess(e);
                }

                _empInfos.Add(_curEmpInfo);
            }
            // After the loop, i equals the element count, so both numbers match unless the loop
            // was left early.
            _LogMessage(LogMessageType.Message, string.Format("Zpracováno {0} elementů z {1}", i, emps.Count()));
            bool ret = true;
            if (_empInfos != null)
            {
                foreach(EmpInfo empInfo in _empInfos){
                    if (empInfo.Errors.Count > 0)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
            #endregion process top-level elements
        }

        /// <summary>
        /// Family members are keyed by employee, birth date and first name, so the same child is
        /// updated rather than duplicated. All child elements are mapped to API item names, and
        /// OsCislo is added when the mapped data lacks it. The method returns false after recording
        /// an error.
        /// </summary>
        private bool writeRodPrisl(XElement rodprisl)
        {
            try
            {
                string where = "";
                _addToJsonWhere(ref where, "OsCislo", _curEmpInfo.OC);
                DateTime? datum_narozeni = getValueDate(rodprisl, "datum_narozeni", true);
                if (datum_narozeni != null)
                {
                    _addToJsonWhere(ref where, "DatumNarozeni", datum_narozeni.Value);
                    string jmeno = getValueString(rodprisl, "jmeno", true);
                    _addToJsonWhere(ref where, "Jmeno", jmeno);
                    string json = this.getXElementAttributesAsJson(rodprisl, "RodinniPrislusnici");
                    if (!json.Contains("OsCislo"))
                        _addToJson(ref json, "OsCislo", _curEmpInfo.OC);
                    writeData("RodinniPrislusnici", json, where);
                    return true;
                }
            }
            catch (InvalidItemException e) {
                error("RodinniPrislusnici: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("RodinniPrislusnici: "+e.Message); }
            catch (Exception e) {
                error("RodinniPrislusnici: "+e.Message);
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Education rows are keyed by employee and Stupen, so a second element with the same
        /// stupen updates the row written by the first one.
        /// </summary>
        private bool writeVzdelani(XElement vzdelani)
        {
            try
            {
                string where = "";
                _addToJsonWhere(ref where, "OsCislo", _curEmpInfo.OC);
                string stupen = getValueString(vzdelani, "stupen", true);
                _addToJsonWhere(ref where, "Stupen", stupen);
                
                string json2 = this.getXElementAttributesAsJson(vzdelani, "Vzdelani");
                if (!json2.Contains("OsCislo"))
                    _addToJson(ref json2, "OsCislo", _curEmpInfo.OC);
                writeData("Vzdelani", json2, where);
                return true;
            }
            catch (InvalidItemException e) {
                error("Vzdelani: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("Vzdelani: "+e.Message); }
            catch (Exception e) {
                error("Vzdelani: "+e.Message);
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Contacts use a fixed mapping instead of webapi_items: tel_cislo goes to Hodnota, tel_kam
        /// to Specifikace and poznamka to Poznamka, with limits of 50, 40 and 200 characters. The
        /// key is employee plus Specifikace, so there is one contact per kind. For example, two
        /// elements with the same tel_kam leave the second number stored.
        /// </summary>
        private bool _writeKontakt(XElement kontakt)
        {
            try
            {
                string tel_cislo = getValueString(kontakt, "tel_cislo", true, 50);
                string tel_kam = getValueString(kontakt, "tel_kam", true, 40);
                string poznamka = getValueString(kontakt, "poznamka", false, 200);
                string json = "";
                _addToJson(ref json, "OsCislo", _curEmpInfo.OC);
                _addToJson(ref json, "Hodnota", tel_cislo);
                _addToJson(ref json, "Specifikace", tel_kam);
                _addToJson(ref json, "Poznamka", poznamka);
                string where = "[ {\"Item\": \"OsCislo\", \"Operator\": \"=\", \"Value\": " + _curEmpInfo.OC + "}";
                where += ",\"AND\",{\"Item\": \"Specifikace\", \"Operator\": \"=\", \"Value\": \"" + tel_kam + "\"} ]";
                writeData("Kontakty", json, where);
                return true;
            }
            catch (InvalidItemException e) {
                error("Kontakty: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("Kontakty: "+e.Message); }
            catch (Exception e) {
                error("Kontakty: "+e.GetType().Name+" \"" +e.Message+ "\" v " + e.StackTraceSimplified());
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Looks for a payment row of the employee with the same Kod (and VychoziUcet when given)
        /// valid in the current period, meaning DatOd is on or before the period and DatDo is on or
        /// after it or empty. A match is updated by its Id. Otherwise a new row is inserted with
        /// OsCislo, Kod, VychoziUcet, a fixed MesCastka and DatOd set to the period, unless the XML
        /// already supplies them. A non-numeric kod fails in Convert.ToInt16 and lands in the
        /// general catch.
        /// </summary>
        private bool _writePlatba(XElement platba)
        {
            try
            {
                string kod = getAttribute(platba, "kod", true);
                string vychozi_ucet = getAttribute(platba, "vychozi_ucet");
                JsonWhere where = new JsonWhere();
                where.Podminka("OsCislo", "=", _curEmpInfo.OC);
                where.AND().Podminka("Kod", "=", Convert.ToInt16(kod));
                if (vychozi_ucet != null)
                    where.AND().Podminka("VychoziUcet", "=", vychozi_ucet);
                where.AND().Podminka("DatOd", "<=", Globals.AktObdobi);
                where.AND().ZavorkaZacatek().Podminka("DatDo", ">=", Globals.AktObdobi).OR().Podminka("DatDo", "=", "NULL").ZavorkaKonec();
                string sql = where.ToString();
                string json = getXElementAttributesAsJson(platba, "Platby");
                DataTable dt = _api.GetData("Platby", new[] { "Id" }, sql);
                // When several rows are valid, only the first one returned is updated.
                if (dt.Rows.Count > 0)
                {
                    where = new JsonWhere();
                    where.Podminka("Id", "=", (int)dt.Rows[0][0]);
                    sql = where.ToString();
                }
                else
                {
                    if (!json.Contains("OsCislo"))
                        _addToJson(ref json, "OsCislo", _curEmpInfo.OC);
                    if (!json.Contains("Kod"))
                        _addToJson(ref json, "Kod", Convert.ToInt16(kod));
                    if (!json.Contains("VychoziUcet") && vychozi_ucet != null)
                        _addToJson(ref json, "VychoziUcet", vychozi_ucet);
                    if (!json.Contains("MesCastka"))
                        _addToJson(ref json, "MesCastka", (int)99999);
                    if (!json.Contains("DatOd"))
                        _addToJson(ref json, "DatOd", Globals.AktObdobi);
                }
                // Both values are read only to be passed on. Length limits of 20 and 4 characters
                // apply even when no IBAN is generated.
                string cislo_platby = getValueString(platba, "cislo_platby", false, 20);
                string cislo_banky = getValueString(platba, "cislo_banky", false, 4);
                // IBAN and SWIFT are derived only when the XML gives an account and a bank code
                // but neither of them. An unknown bank gives no SWIFT, and a non-CZ/SK bank gives
                // no IBAN. In both cases null values are added to the data.
                if (json.Contains("CisloPlatby") && json.Contains("CisloBanky") && !json.Contains("Iban") && !json.Contains("Swift"))
                {
                    string iban;
                    string swift;
                    generujIbanASwift(cislo_platby, cislo_banky, out iban, out swift);
                    _addToJson(ref json, "Iban", iban);
                    _addToJson(ref json, "Swift", swift);
                }
                writeData("Platby", json, sql);
                return true;
            }
            catch (InvalidItemException e) {
                error("Platby: "+e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("Platby: "+e.Message); }
            catch (Exception e) {
                error("Platby: "+e.GetType().Name+" \"" +e.Message+ "\" v " + e.StackTraceSimplified());
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Looks up the bank record of type 'ba' whose c_pole1 equals the bank code, within the
        /// current employee's company, and returns its c_pole2 trimmed.
        /// </summary>
        private string getBankSwift(string cislo_banky)
        {
            ParametryPrikazu operands = new ParametryPrikazu {
                new VelmeZoIdPodniku(_curEmpInfo.IdPodniku),
                new VelmeZoString("cislo_banky", cislo_banky) };
            string sql = "SELECT t.c_pole2 FROM osoby o, osoby_typ t WHERE o.id_osoby=t.id_osoby and t.typ='ba' and o.id_podniku=@id_podniku and t.c_pole1=@cislo_banky";
            return SqlPrikaz.ExecuteScalar<string>(sql, ref operands).SafeTrim();
        }

        /// <summary>
        /// Characters 5 and 6 of the SWIFT code give the country, for example "ABCDCZPP" gives
        /// "CZ". An IBAN is built only for CZ and SK, while the SWIFT is returned in any case.
        /// </summary>
        private void generujIbanASwift(string cislo_platby, string cislo_banky, out string iban, out string swift)
        {
            swift = getBankSwift(cislo_banky);
            iban = null;
            if (!string.IsNullOrEmpty(swift))
            {
                string country = swift.SafeSubstring(4, 2);
                if (country == "CZ" || country == "SK")
                    iban = GenerateIban(country, cislo_platby, cislo_banky);
            }
        }

        /// <summary>
        /// The BBAN is the 4-digit bank code, a 6-digit prefix and a 10-digit account. For example,
        /// account "12-345" at bank "100" gives "01000000120000000345". Appending "CZ00" with C=12
        /// and Z=35 gives 01000000120000000345123500, which mod 97 is 65; 98-65 gives 33, so the
        /// result is "CZ3301000000120000000345". An account without '-' gets prefix "000000". Only
        /// the first two parts of a split are used, and PadLeft never shortens longer values.
        /// </summary>
        private static string GenerateIban(string countryCode, string accountNumber, string bankCode)
        {
            countryCode = countryCode.ToUpper();
            if (countryCode != "CZ" && countryCode != "SK")
                throw new ArgumentException("Only CZ or SK country codes are supported.");

            // Check account number and make sure it's in correct format
            string prefix = "000000";
            string account = accountNumber;
            if (accountNumber.Contains("-"))
            {
                var account_split = accountNumber.Split('-');
                prefix = account_split[0].PadLeft(6, '0');
                account = account_split[1];
            }
            account = account.PadLeft(10, '0');

            // Concatenate Bank Code, Prefix, and Account Number
            string bban = bankCode.PadLeft(4, '0') + prefix + account;

            // Append Country Code and "00" for checksum calculation
            string ibanWithZeroChecksum = bban + countryCode + "00";

            // Replace letters with numbers according to ISO 7064
            string ibanNumeric = "";
            foreach (char c in ibanWithZeroChecksum)
            {
                if (Char.IsLetter(c))
                {
                    // Only uppercase letters map correctly with c - 'A' + 10. The country code was
                    // upper-cased above, and the BBAN holds digits only.
                    ibanNumeric += (c - 'A' + 10).ToString();
                }
                else
                {
                    ibanNumeric += c;
                }
            }

            // Calculate checksum
            BigInteger numericValue = BigInteger.Parse(ibanNumeric);
            int checksum = 98 - (int)(numericValue % 97);

            // The format "00" keeps two digits, so a checksum of 5 is written as "05".
            return $"{countryCode}{checksum:00}{bban}";
        }

        /// <summary>
        /// Returns null when the attribute is missing. Whitespace-only text is returned unchanged
        /// unless required is set, in which case it counts as missing and throws.
        /// </summary>
        private string getAttribute(XElement element, string name, bool required = false)
        {
            string val = null;
            if (element.HasAttributes)
            {
                XAttribute attr = element.Attribute(name);
                if (attr != null)
                    val = attr.Value;
            }
            if (required && string.IsNullOrWhiteSpace(val))
                throw new InvalidItemException("Není vyplněn povinný atribut", name, val);
            return val;
        }

        private bool writePracovnici(XElement KmenoveUdaje, bool novy, ref EmpInfo curEmpInfo)
        {
            try
            {
                if (!novy && !KmenoveUdaje.HasElements)
                    return true;
                string json;
                string where = "";
                bool find_free_oc = novy;

                // With the os_cislo key, the personal number in KmenoveUdaje must equal the one on
                // the Zamestnanec element. A mismatch is only recorded here, and the write is then
                // blocked by the error check further down.
                if (!_keyIsEvCislo && (KmenoveUdaje.Element("os_cislo") != null) && KmenoveUdaje.Element("os_cislo").Value != _curEmpInfo.OC.ToString()) {
                    error("KmenoveUdaje.os_cislo se neshoduje s Zamestnanec.os_cislo, OČ nelze měnit", "os_cislo", KmenoveUdaje.Element("os_cislo").Value);
                }
                // With the evid_cislo key, a new employee may bring their own os_cislo, which must
                // not be used by anyone yet.
                if (_keyIsEvCislo & novy)
                {
                    // mame evid_cislo, zadali jsme osobni cislo v elementu KmenoveUdaje, overime, jestli je volne
                    decimal? oc = getValueDecimal(KmenoveUdaje, "os_cislo", false);
                    if (oc != null)
                    {
                        oc = getValueDecimal(KmenoveUdaje, "os_cislo", false);
                        decimal moc = oc.Value;
                        if (!osCisloJeVolne(moc))
                            error("Osobní číslo je již použito", "os_cislo", moc.ToString());
                    }
                }
                // find_free_oc equals novy, so these fields are required only when a new employee
                // is created. Length limits apply in both cases.
                string prijmeni = getValueString(KmenoveUdaje, "prijmeni", find_free_oc, 40);
                string jmeno = getValueString(KmenoveUdaje, "jmeno", find_free_oc, 40);
                string rc = getValueString(KmenoveUdaje, "rodne_cislo", find_free_oc, 10);

                // id_podniku_u_strediska holds the id_podniku read from the element, not one taken
                // from the cost centre.
                short? id_podniku = getValueInt16(KmenoveUdaje, "id_podniku");
                int? id_podniku_u_strediska = id_podniku;
                if (id_podniku != null)
                    curEmpInfo.IdPodniku = id_podniku.Value;
                // A valid kmen_str decides the company: its cost centre's company overwrites
                // IdPodniku. An explicit id_podniku that disagrees with it is an error.
                string kmen_str = getValueString(KmenoveUdaje, "kmen_str", find_free_oc, 10);
                if (!string.IsNullOrWhiteSpace(kmen_str))
                {
                    string filter = "str = " + SqlPrikaz.ValueToString(kmen_str);
                    if (_dv_strediska.RowFilter != filter) _dv_strediska.RowFilter = filter;
                    if (_dv_strediska.Count == 0)
                    {
                        error("Neplatná hodnota pro položku", "kmen_str", kmen_str);
                    }
                    else
                    {
                        int id_podniku_str = (int)_dv_strediska[0]["podnik"];
                        if (id_podniku != null && id_podniku.Value != id_podniku_str)
                            error("id_podniku neodpovídá id_podniku kmenového střediska", "id_podniku");
                        curEmpInfo.IdPodniku = id_podniku_str;
                    }
                }

                // Existing employees may not change company. The message depends on whether the
                // differing company was given explicitly or came from the cost centre.
                if (!novy && curEmpInfo.IdPodniku > 0)
                {
                    int aktIdPodniku = Funkce.Pracovnik.IdPodniku(curEmpInfo.OC);
                    if (curEmpInfo.IdPodniku != aktIdPodniku) {
                        if (id_podniku_u_strediska != null)
                            error("id_podniku neodpovídá aktuálnímu id_podniku zaměstnance, zaměstnance nelze přesouvat mezi podniky!", "id_podniku");
                        else
                            error("id_podniku střediska neodpovídá aktuálnímu id_podniku zaměstnance, zaměstnance nelze přesouvat mezi podniky!", "id_podniku");
                    }
                }

                if (novy)
                {
                    // For new employees, an entry date more than one month before the current
                    // period blocks the import. For example, with the period in month 6, an entry
                    // in month 4 fails, while an entry later in month 5 or in month 6 passes.
                    curEmpInfo.DatNastupu = getValueDate(KmenoveUdaje, "datum_nastupu", true).Value;
                    curEmpInfo.DatVystupu = getValueDate(KmenoveUdaje, "datum_vystupu", false);
                    if (_curEmpInfo.DatNastupu < Globals.AktObdobi.AddMonths(-1))
                        error("Zaměstnanec s tímto OČ ještě není v KS, ale datum nástupu je více jak měsíc před aktuálním mzdovým obdobím, nebude tedy importován.", "os_cislo", curEmpInfo.OC.ToString());
                }
                else
                {
                    // Existing employees start with the dates stored in the database. Elements
                    // present in the file override them, and an empty datum_nastupu element is an
                    // error.
                    Pracovnik.GetDatumNastupVystup(curEmpInfo.OC, out curEmpInfo.DatNastupu, out curEmpInfo.DatVystupu);
                    if (KmenoveUdaje.Element("datum_nastupu") != null)
                    {
                        DateTime? datnas = getValueDate(KmenoveUdaje, "datum_nastupu", false);
                        if (datnas != null)
                            curEmpInfo.DatNastupu = datnas.Value;
                        else
                            error("datum_nastupu nemůže být NULL", "datum_nastupu");
                    }
                    if (KmenoveUdaje.Element("datum_vystupu") != null)
                        curEmpInfo.DatVystupu = getValueDate(KmenoveUdaje, "datum_vystupu", false);
                }

                // All child elements, including os_cislo and evid_cislo when present, are mapped
                // through getXElementAttributesAsJson. An empty result means nothing to write and
                // returns false.
                json = getXElementAttributesAsJson(KmenoveUdaje, "KmenoveUdaje");

                if (string.IsNullOrWhiteSpace(json))
                    return false;

                if (novy)
                {
                    // When the evid_cislo lookup found nobody, the number comes from KmenoveUdaje
                    // when given, otherwise from genNewOsCislo within the employee's company.
                    if (_curEmpInfo.OC == 0)
                    {
                        decimal? oc = getValueDecimal(KmenoveUdaje, "os_cislo", false);
                        if (oc != null)
                        {
                            _curEmpInfo.OC = getValueDecimal(KmenoveUdaje, "os_cislo", false).Value;
                        }
                        else
                        {
                            _curEmpInfo.OC = genNewOsCislo(_curEmpInfo.IdPodniku);
                        }
                    }

                    // Key items missing from the XML are put in front of the mapped data. A
                    // differing evid_cislo in KmenoveUdaje is written, but with a warning that the
                    // employee's evid_cislo changes.
                    string pref = "";
                    if (KmenoveUdaje.Element("os_cislo") == null)
                        _addToJson(ref pref, "OsCislo", _curEmpInfo.OC);
                    if (_keyIsEvCislo)
                    {
                        if (KmenoveUdaje.Element("evid_cislo") == null)
                            _addToJson(ref pref, "EvidCislo", _curEmpInfo.EvidCislo);
                        else
                        {
                            if (KmenoveUdaje.Element("evid_cislo").Value != _curEmpInfo.EvidCislo)
                                warn("Změna evid_cislo z " + _curEmpInfo.EvidCislo + " na " + KmenoveUdaje.Element("evid_cislo").Value, "evid_cislo", KmenoveUdaje.Element("evid_cislo").Value);
                        }
                    }
                        
                    json = pref + ", " + json;
                }

                if (!string.IsNullOrEmpty(kmen_str))
                {
                    if (KmenoveUdaje.Element("id_podniku") == null && id_podniku_u_strediska != null)
                        _addToJson(ref json, "IdPodniku", id_podniku_u_strediska);
                }

                if (_curEmpInfo.Errors.Count > 0)
                    return false;

                where = "";
                // The same key is used for new and existing employees. writeData inserts when no
                // row matches and otherwise updates only the changed items.
                _addToJsonWhere(ref where, "OsCislo", _curEmpInfo.OC);
                writeData("KmenoveUdaje", json, where);
                return true;
            }
            catch (InvalidItemException e) {
                error("KmenoveUdaje: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("KmenoveUdaje: " + e.Message); }
            catch (Exception e) {
                error("KmenoveUdaje: "+e.Message);
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Takes the highest number in the company plus one. If that number is already used
        /// somewhere else, it falls back to the highest number overall plus one. For example, with
        /// a company maximum of 1200 and 1201 used by another company, a global maximum of 5000
        /// gives 5001.
        /// </summary>
        private decimal genNewOsCislo(int id_podniku)
        {
            decimal newOC = 1 + (decimal)SqlPrikaz.ExecuteScalarDecimal("select max(os_cislo) from pracovnici where id_podniku=" + id_podniku, -1);
            if (!osCisloJeVolne(newOC))
                newOC = 1 + (decimal)SqlPrikaz.ExecuteScalarDecimal("select max(os_cislo) from pracovnici", -1);
            return newOC;
        }

        /// <summary>
        /// Counts matches across all companies, so a number is free only if no employee anywhere
        /// has it.
        /// </summary>
        private bool osCisloJeVolne(decimal oc)
        {
            ParametryPrikazu operands = new ParametryPrikazu {
                new VelmeZo("os_cislo", oc) };
            int loc = execScalar<int>("select count(*) from pracovnici where os_cislo=@os_cislo", 0, operands);
            return (loc == 0);
        }

        /// <summary>
        /// Produces comma-separated "Item": value pairs without braces, with one pair per child
        /// element and the raw element text as the value. A name whose first character sorts before
        /// '_' (uppercase letters and digits) is taken as an API item name unchanged. Other names
        /// are looked up in webapi_items for the group, and cis_pracmist in PracovniPomery maps to
        /// PovFunkce. A name without a mapping throws DataAPIException, which fails the current
        /// group.
        /// </summary>
        private string getXElementAttributesAsJson(XElement itemGroupElement, string itemGroup)
        {
            string json = "";
            foreach (XElement XEl in itemGroupElement.Elements())
            {
                string atrName;
                string elName = XEl.Name.LocalName;
                if (elName[0] < '_') {
                    atrName = elName;
                }
                else
                {
                    if (elName == "cis_pracmist" && itemGroup == "PracovniPomery")
                    {
                        atrName = "PovFunkce";
                    }
                    else
                    {
                        string sql_getAtrName = "SELECT polozka FROM webapi_items WHERE skupina_udaju = '" + itemGroup + "' AND db_c = '" + elName + "'";
                        atrName = SqlPrikaz.ExecuteScalarString(sql_getAtrName, true);
                        if (string.IsNullOrWhiteSpace(atrName))
                            throw new DataAPIException("Položka db_c=" + elName + " pro skupina_udaju = '" + itemGroup + "' nebyla nalezena v tabulce webapi_items, ujistěte se, zda je aktivováno rozšíření aplikace WebAPI-Writer!");
                    }
                }
                _addToJson(ref json, atrName, XEl.Value);
            }
            return json;
        }

        /// <summary>
        /// Finds an existing relationship of the employee by exact entry date, optionally
        /// restricted to druh_pom_j. If none matches, any entry date within seven days either way
        /// is accepted. For example, an entry on the 10th also matches rows from the 3rd through
        /// the 17th. null means no relationship was found.
        /// </summary>
        private short? urciCisloPom(decimal oc, DateTime datNastupu, string druh_pom_j)
        {
            short? cislo_pom = null;
            ParametryPrikazu operands = new ParametryPrikazu {
                new VelmeZo("oc", oc),
                new VelmeZo("dat", datNastupu) };
            string sql = "select cislo_pom from prac_pom where os_cislo=@oc and datum_nastupu=@dat";
            if (!string.IsNullOrEmpty(druh_pom_j))
            {
                sql += " and druh_pom_j=@dpj";
                operands.Add(new VelmeZo("dpj", druh_pom_j));
            }
            cislo_pom = execScalar<short?>(sql, null, operands);
            if (cislo_pom == null)
            {
                DateTime od = datNastupu.AddDays(-7);
                DateTime doo = datNastupu.AddDays(7);
                operands = new ParametryPrikazu {
                    new VelmeZo("oc", oc),
                    new VelmeZo("pred", od),
                    new VelmeZo("po", doo) };
                sql = "select cislo_pom from prac_pom where os_cislo=@oc and datum_nastupu>=@pred and datum_nastupu<=@po";
                if (!string.IsNullOrEmpty(druh_pom_j))
                {
                    sql += " and druh_pom_j=@dpj";
                    operands.Add(new VelmeZo("dpj", druh_pom_j));
                }
                cislo_pom = execScalar<short?>(sql, null, operands);
            }
            return cislo_pom;
        }

        /// <summary>
        /// Compares the new data with the stored row and writes only what changed. Bare pair lists
        /// are wrapped as [{...}] and bare conditions as [...]. The parser supplies the item names,
        /// and the stored row is read with the same names in the same order, so column i of dtOld
        /// corresponds to item i. With a row found, differing items are sent as an update; without
        /// one, the full data is inserted. Both outcomes are recorded as infos in the
        /// acknowledgment.
        /// </summary>
        private void writeData(string itemGroup, string jsonData, string jsonWhere)
        {
            if (!jsonData.StartsWith("[{") && !jsonData.StartsWith("{"))
                jsonData = "[{" + jsonData + "}]";
            if (!jsonWhere.StartsWith("["))
                jsonWhere = "[" + jsonWhere + "]";

            InputData data = _dataParser.GetInputData(jsonData, itemGroup);
            int ic = data.Rows[0].Items.Count;
            string[] clmnsS = new string[ic];
            for (int i = 0; i < ic; i++)
            {
                clmnsS[i] = data.Rows[0].Items[i].ItemName;
            }
            DataTable dtOld = _api.GetData(itemGroup, clmnsS, jsonWhere);
            // Only the first matching row is compared and the update uses the whole condition. For
            // example, stored Stupen 3 against incoming "3" counts as unchanged, because differs
            // parses the string before comparing.
            if (dtOld.Rows.Count > 0)
            {
                jsonData = "";
                bool differsData = false;
                for (int i = 0; i < ic; i++)
                {
                    string newValue = data.Rows[0].Items[i].ItemValue;
                    object oldValue = dtOld.Rows[0][i];
                    if (differs(newValue, oldValue))
                    {
                        _addToJson(ref jsonData, clmnsS[i], newValue);
                        differsData = true;
                    }
                }
                if (differsData)
                {
                    jsonData = "{" + jsonData + "}";
                    _api.WriteData(itemGroup, jsonData, jsonWhere, OperationType.Update);
                    info(itemGroup + ": UPDATE - key:" + jsonWhere + ", changed data: " + jsonData);
                }
                else {
                    info(itemGroup + ": COMPARED - no changes - key:" + jsonWhere);
                }
            }
            else
            {
                // An insert takes no condition. The logged data comes from JsonChangedData, which
                // the API fills on the write.
                _api.WriteData(itemGroup, jsonData, "", OperationType.Insert);
                string changedData = _api.JsonChangedData;
                info(itemGroup + ": INSERT, key:" + jsonWhere + ", new data: " + changedData);
            }
        }

        /// <summary>
        /// Resolves the relationship number in one of three ways: an explicit cislo_pom must exist
        /// for the employee; without it, urciCisloPom searches by entry date; if nothing is found,
        /// a new relationship is created. New relationships may not start before the current
        /// period. The relationship is written keyed by OsCislo and CisloPom, and its number is
        /// kept in _curEmpInfo for the PracovniPostup rows that follow.
        /// </summary>
        private bool writePracPom(XElement pomer)
        {
            try
            {
                _curEmpInfo.NovyPomer = false;
                DateTime datum_nastupu = getValueDate(pomer, "datum_nastupu", true).Value;
                DateTime? datum_ukonc = getValueDate(pomer, "datum_ukonc");
                string druh_pom_j = getValueString(pomer, "druh_pom_j", true);
                short? cislo_pom = getValueInt16(pomer, "cislo_pom");
                if (cislo_pom == null)
                {
                    cislo_pom = urciCisloPom(_curEmpInfo.OC, datum_nastupu, druh_pom_j);
                    if (cislo_pom == null)
                    {
                        _curEmpInfo.NovyPomer = true;
                    }
                }
                else
                {
                    var druh_pom_db = Funkce.Prac_pom.Get_druh_pom(_curEmpInfo.OC, cislo_pom.Value);
                    _curEmpInfo.NovyPomer = string.IsNullOrEmpty(druh_pom_db);
                }
                // An existing relationship's number is stored before writing, so PracovniPostup
                // can still use it when the write below fails.
                if (!_curEmpInfo.NovyPomer) _curEmpInfo.CisloPom = cislo_pom;

                if (_curEmpInfo.NovyPomer)
                {
                    if (datum_nastupu < Globals.AktObdobi)
                    {
                        error("PracovniPomery: Pracovní poměr s tímto datem nástupu nebyl nenalezen, pracovní poměr s datem nástupu před aktuálním období nemůže být založen!", "datum_nastupu", getValueString(pomer, "datum_nastupu"));
                        return false;
                    }

                    // For one configured customer, missing doba_uvazku, typ_kal, hod_uvazek and
                    // typ_mzdy elements are added with fixed values. As ordinary elements they
                    // then pass through the usual mapping.
                    cislo_pom = PriveNor.DataGroups.PracovniPomer.NoveCisloPom(_curEmpInfo.OC);
                    if (Zakaznik.IsCurrent("ALVEBEX")) {
                        // Alvebex chce pevne nastavena pole, taky se muze stat, ze je column v XML vynecht, ale column ma nullovat, tohle vyresi nekolik veci najednou
                        if (pomer.Element("doba_uvazku") == null)
                            pomer.Add(new XElement("doba_uvazku", "1"));
                        if(pomer.Element("typ_kal") == null)
                            pomer.Add(new XElement("typ_kal", "1"));
                        if(pomer.Element("hod_uvazek") == null)
                            pomer.Add(new XElement("hod_uvazek", "7.5"));
                        if (pomer.Element("typ_mzdy") == null)
                            pomer.Add(new XElement("typ_mzdy", "0"));
                    }
                }
                if (Zakaznik.IsCurrent("ALVEBEX"))
                    AlvebexDoplnDoElementuTarif(pomer, false);

                // The position number moves to a pov_funkce element. Unless id_pracmist is given,
                // it is also resolved to a position id, and an unknown number ends this
                // relationship with an error.
                if (pomer.Element("cis_pracmist") != null)
                {
                    string cis_pracmist = getValueString(pomer, "cis_pracmist");
                    pomer.Element("cis_pracmist").Remove();
                    pomer.Add(new XElement("pov_funkce", cis_pracmist));
                    if (pomer.Element("id_pracmist") == null)
                    {
                        int? id_pracmist = null;
                        if (!string.IsNullOrWhiteSpace(cis_pracmist))
                        {
                            id_pracmist = PracovniMista.PracMisto.IdMista(cis_pracmist);
                            if (id_pracmist > 0)
                                pomer.Add(new XElement("id_pracmist", id_pracmist.ToString()));
                            else {
                                id_pracmist = null;
                                error("PracovniPomery: Pozice s tímto číslem není ve mzdovém systému.", "cis_pracmist", cis_pracmist);
                                return false;
                            }
                        }
                    }
                }

                //pokud pracovni poměr nebyl založen v tomto období a v elementu <PracovniPomery> se vyskytly položky,
                //které jsou vedeny v <PracovniPostup>, pak výpiš varování, že mají být importovány přes tento <PracovniPostup>
                if (Funkce.Prac_postup.JeAktivovan && datum_nastupu.PrvniDen() != DateTime.Today.PrvniDen()
                    && pomer.Elements().ToList().Exists(x => _sloupce_prac_postup.Contains(x.Name.LocalName)))
                {
                    warn("PracovniPomery: Položky, které jsou i v elementu PracovniPostup zadávejte přes něj, v elementu PracovniPomery je zadávejte pouze v měsíci nástupu!");
                }

                var json = getXElementAttributesAsJson(pomer, "PracovniPomery");
                string where = "";
                _addToJsonWhere(ref where, "OsCislo", _curEmpInfo.OC);
                _addToJsonWhere(ref where, "CisloPom", cislo_pom);
                // Key items are added only when the mapped data lacks them. The condition always
                // uses the resolved number, even for a new relationship.
                if (json.IndexOf("OsCislo") < 0)
                    _addToJson(ref json, "OsCislo", _curEmpInfo.OC);
                if (json.IndexOf("CisloPom") < 0)
                    _addToJson(ref json, "CisloPom", cislo_pom);
                writeData("PracovniPomery", json, where);
                _curEmpInfo.CisloPom = cislo_pom;
                return true;
            }
            catch (InvalidItemException e) {
                error("PracovniPomery: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("PracovniPomery: " + e.Message); }
            catch (Exception e) {
                error("PracovniPomery: " + e.Message);
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Adds a tarif element when the file gives none and the relationship is new or any of
        /// typ_mzdy, trida or mzd_stup is present. For an existing relationship, current values are
        /// read as of platnost_od for career rows or as of today for relationships. Any difference
        /// counts as a change, so an omitted typ_mzdy differs from a stored one. Missing category,
        /// type and class are then taken from the stored values. The tarif comes from the table
        /// only for categories 1, 2, 10, 20 and 30; otherwise 0 is written.
        /// </summary>
        private void AlvebexDoplnDoElementuTarif(XElement pomer, bool postup)
        {
            #region Odvodit tarif, pokud není ze zdroje a je k dispozici
            string txtVeta;
            if (postup)
                txtVeta = "PracovniPostup: ";
            else
                txtVeta = "PracovniPomer: ";
            if (pomer.Element("tarif") == null)
            {
                short? prac_kateg = getValueInt16(pomer, "prac_kateg");
                short? typ_mzdy = getValueInt16(pomer, "typ_mzdy");
                short? trida = getValueInt16(pomer, "trida");
                short? mzd_stup = getValueInt16(pomer, "mzd_stup");
                if (_curEmpInfo.NovyPomer || typ_mzdy != null || trida != null || mzd_stup != null)
                {
                    decimal tarif = 0;
                    bool zmeny = false;
                    // Without a resolved relationship number, nothing is compared and zmeny stays
                    // false, so only a new relationship gets a tarif.
                    if (!_curEmpInfo.NovyPomer && _curEmpInfo.CisloPom != null)
                    {
                        DateTime os_id;
                        if (postup)
                            os_id = getValueDate(pomer, "platnost_od", true).Value;
                        else
                            os_id = DateTime.Today;
                        DataTable dt = Funkce.Prac_postup.Get(_curEmpInfo.OC, _curEmpInfo.CisloPom.Value, os_id);
                        short? old_prac_kateg;
                        Funkce.Prac_postup.Prac_kateg(dt, out old_prac_kateg);
                        short? old_typ_mzdy;
                        Funkce.Prac_postup.Typ_mzdy(dt, out old_typ_mzdy);
                        short? old_trida;
                        Funkce.Prac_postup.Trida(dt, out old_trida);
                        short? old_mzd_stup;
                        Funkce.Prac_postup.Mzd_stup(dt, out old_mzd_stup);
                        if (typ_mzdy != old_typ_mzdy)
                            zmeny = true;
                        if (trida != old_trida)
                            zmeny = true;
                        if (mzd_stup != old_mzd_stup)
                            zmeny = true;
                        if (prac_kateg == null)
                            prac_kateg = old_prac_kateg;
                        if (typ_mzdy == null)
                            typ_mzdy = old_typ_mzdy;
                        if (trida == null)
                            trida = old_trida;
                    }
                    // Missing category, type or class only produce warnings. The element is still
                    // added, holding 0 when no table value could be found.
                    if (_curEmpInfo.NovyPomer | zmeny)
                    {
                        if (prac_kateg == null)
                            warn(txtVeta + "Není zadána prac. kategorie - nelze určit, zda se má tarif určit z číselníku nebo ne.", "prac_kateg");
                        if (prac_kateg == 1 || prac_kateg == 2 || prac_kateg == 10 || prac_kateg == 20 || prac_kateg == 30)
                        {
                            if (typ_mzdy == null)
                                warn(txtVeta + "Není zadán typ mzdy - nelze určit tarif z číselníku tarifů.", "typ_mzdy");
                            if (trida == null)
                                warn(txtVeta + "Není zadána třída - nelze určit tarif z číselníku tarifů.", "trida");
                            if (typ_mzdy != null && trida != null)
                            {
                                tarif = tarifDleCiselniku(typ_mzdy.Value, trida.Value, mzd_stup);
                                if (tarif == 0)
                                    warn(txtVeta + $"Nelze určit tarif z číselníku tarifů, číselník neobsahuje záznam pro typ_mzdy={typ_mzdy} trida={trida} mzd_stup={mzd_stup}.");
                            }
                        }
                        pomer.Add(new XElement("tarif", tarif));
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the lowest zakl_tarif with typ_tt 0 for the type and class, also filtered by
        /// step when one is given. All values are passed as parameters, and 0 is the result used
        /// when nothing is found.
        /// </summary>
        private decimal tarifDleCiselniku(int typ_mzdy, int trida, int? mzd_stup)
        {
            ParametryPrikazu ppc = new ParametryPrikazu();
            string sql1 = "select min(zakl_tarif) from tarify where typ_tt=0 and typ_mzdy=" + SqlPrikaz.AddPar(typ_mzdy, ref ppc) + " and trida=" + SqlPrikaz.AddPar(trida, ref ppc);
            if (mzd_stup != null)
                sql1 += " and mzd_stup=" + SqlPrikaz.AddPar(mzd_stup, ref ppc);
            return SqlPrikaz.ExecuteScalar<decimal>(sql1, 0, ref ppc);
        }

        /// <summary>
        /// Returns null for a missing element and the element's text otherwise. Whitespace-only
        /// text fails only when required is set. maxLen counts characters, and 0 turns the length
        /// check off.
        /// </summary>
        private string getValueString(XElement elem, string name, bool required = false, int maxLen = 0)
        {
            XElement xel = elem.Element(name);
            string val = xel == null? null : xel.Value;
            if (required && string.IsNullOrWhiteSpace(val))
                throw new InvalidItemException("Není vyplněna povinná položka", name, val);
            if (maxLen > 0 && val != null && val.Length > maxLen)
                throw new InvalidItemException($"Délka textu přesahuje velikost sloupce ({maxLen} znaků)", name, val);
            return val;
        }

        /// <summary>
        /// Blank text yields null. Text that is not a whole number or lies outside the short range,
        /// for example "40000", throws InvalidItemException naming the element.
        /// </summary>
        private short? getValueInt16(XElement elem, string name, bool required = false)
        {
            short? val = null;
            string sval = getValueString(elem, name, required);
            if (!string.IsNullOrWhiteSpace(sval))
            {
                try
                {
                    val = Convert.ToInt16(sval);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro int16 hodnotu", name, sval);
                }
            }
            return val;
        }

        private int? getValueInt32(XElement elem, string name, bool required = false)
        {
            int? val = null;
            string sval = getValueString(elem, name, required);
            if (!string.IsNullOrWhiteSpace(sval))
            {
                try
                {
                    val = Convert.ToInt32(sval);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro int32 hodnotu", name, sval);
                }
            }
            return val;
        }

        /// <summary>
        /// Parsing uses the invariant culture, so "12.5" becomes 12.5. A comma is read as a
        /// thousands separator, so "12,5" becomes 125.
        /// </summary>
        private decimal? getValueDecimal(XElement elem, string name, bool required = false)
        {
            decimal? val = null;
            string sval = getValueString(elem, name, required, 0);
            if (!string.IsNullOrWhiteSpace(sval))
            {
                try
                {
                    val = Convert.ToDecimal(sval, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro decimal hodnotu", name, sval);
                }
            }
            return val;
        }

        /// <summary>
        /// Parsing uses the invariant culture, so year-month-day text is reliable, while day-first
        /// local formats may fail or be misread.
        /// </summary>
        private DateTime? getValueDate(XElement elem, string name, bool required = false)
        {
            DateTime? val = null;
            string sval = getValueString(elem, name, required, 0);
            if (!string.IsNullOrWhiteSpace(sval))
            {
                try
                {
                    val = Convert.ToDateTime(sval, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    throw new InvalidItemException("Neplatný formát pro date hodnotu", name, sval);
                }
            }
            return val;
        }

        /// <summary>
        /// Decides whether an incoming value differs from a stored one. A string compared with a
        /// stored decimal is first parsed as a number, so "3.50" equals 3.5. Values of the same
        /// type are compared with Equals. Otherwise both sides become text: null and DBNull become
        /// "", dates become yyyy-MM-dd without time, and the rest are invariant strings. For
        /// example, "" against DBNull counts as equal, and "5" against a stored short 5 also counts
        /// as equal.
        /// </summary>
        private bool differs(object a, object b)
        {
            string sa;
            string sb;
            bool diffs = true;
            decimal ndc;
            if (a is string && b is decimal && decimal.TryParse((string)a, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out ndc))
                a = ndc;
            if (a != null && b != null && a.GetType() == b.GetType())
            {
                diffs = !a.Equals(b);
            }
            else
            {
                if (a == null || a == DBNull.Value)
                    sa = "";
                else if (a is DateTime?)
                    sa = ((DateTime?)a).Value.ToString("yyyy-MM-dd");
                else if (a is DateTime)
                    sa = ((DateTime)a).ToString("yyyy-MM-dd");
                else
                    sa = Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture);
                if (b == null || b == DBNull.Value)
                    sb = "";
                else if (b is DateTime?)
                    sb = ((DateTime?)b).Value.ToString("yyyy-MM-dd");
                else if (b is DateTime)
                    sb = ((DateTime)b).ToString("yyyy-MM-dd");
                else
                    sb = Convert.ToString(b, System.Globalization.CultureInfo.InvariantCulture);
                diffs = (sa != sb);
            }
            return diffs;
        }

        /// <summary>
        /// Adds an equality condition joined with AND.
        /// </summary>
        private static void _addToJsonWhere(ref string json, string colName, object colValue)
        {
            _addToJsonWhere(ref json, "AND", colName, "=", colValue);
        }

        /// <summary>
        /// Adds one condition object. The joiner is written only when the text is not empty, which
        /// is why callers that start with "[" pass "" for the first term. OsCislo is written as a
        /// bare number, dates as quoted yyyy-MM-dd and everything else through JsonConvert, so
        /// strings become quoted and escaped; "NULL" is a quoted string too. For example: {"Item":
        /// "OsCislo", "Operator": "=", "Value": 12}.
        /// </summary>
        private static void _addToJsonWhere(ref string json, string logSpojka, string colName, string aOperator, object colValue)
        {
            if (json.Length > 0 && !string.IsNullOrWhiteSpace(logSpojka))
                json += ",\"" + logSpojka + "\",";
            if (colName == "OsCislo")
                colValue = Convert.ToString(colValue, System.Globalization.CultureInfo.InvariantCulture);
            else
            {
                if (colValue is DateTime?)
                    colValue = "\"" + ((DateTime?)colValue).Value.ToString("yyyy-MM-dd") + "\"";
                else if (colValue is DateTime)
                    colValue = "\"" + ((DateTime)colValue).ToString("yyyy-MM-dd") + "\"";
                else
                    colValue = Newtonsoft.Json.JsonConvert.ToString(colValue);
            }
            json += "{\"Item\": \"" + colName + "\", \"Operator\": \"" + aOperator + "\", \"Value\": " + colValue + "}";
        }

        /// <summary>
        /// Appends one "Item": value pair with the same encoding rules as the conditions. Values
        /// read from the XML are strings, so they end up quoted; for example, OsCislo 12 and Stupen
        /// "3" give "OsCislo": 12, "Stupen": "3". A null value is written as null.
        /// </summary>
        private static void _addToJson(ref string jsonData, string colName, object colValue)
        {
            if (colName == "OsCislo")
                colValue = Convert.ToString(colValue, System.Globalization.CultureInfo.InvariantCulture);
            else
            {
                if (colValue is DateTime?)
                    colValue = "\"" + ((DateTime?)colValue).Value.ToString("yyyy-MM-dd") + "\"";
                else if (colValue is DateTime)
                    colValue = "\"" + ((DateTime)colValue).ToString("yyyy-MM-dd") + "\"";
                else
                    colValue = Newtonsoft.Json.JsonConvert.ToString(colValue);
            }
            if (jsonData.Length > 0)
                jsonData += ", ";
            jsonData += "\""+colName+"\": " + colValue;
        }

        private static T execScalar<T>(string sqlCmd, T empty, ParametryPrikazu pars)
        {
            return SqlPrikaz.ExecuteScalar<T>(sqlCmd, empty, ref pars);
        }

        /// <summary>
        /// KO, WARNING and OK become the Severity text in the acknowledgment, and KO also decides
        /// the employee's Status.
        /// </summary>
        private void error(string msg, string atr = "", string value = "")
        {
            _curEmpInfo.Errors.Add(new ErrorInfo() { Severity = "KO", Msg = msg, Attribute = atr, Value = value });
        }

        private void warn(string msg, string atr = "", string value = "")
        {
            _curEmpInfo.Warnings.Add(new ErrorInfo() { Severity = "WARNING", Msg = msg, Attribute = atr, Value = value });
        }

        private void info(string msg, string atr = "", string value = "")
        {
            _curEmpInfo.Infos.Add(new ErrorInfo() { Severity = "OK", Msg = msg, Attribute = atr, Value = value });
        }

        /// <summary>
        /// Builds one Acknowledgment per entry in _empInfos. The status is KO with errors, WARNING
        /// with only warnings and OK otherwise. Errors and warnings go into ErrorList, in that
        /// order, and infos into InfoList. The file is saved only when at least one employee
        /// exists, so a file without employees gets no acknowledgment. It returns false when any
        /// employee is KO or building or saving fails.
        /// </summary>
        private bool CreateEmpAcknowledgment(string as_EMPfilename)
        {
            bool success = true;
            try
            {
              
                // Cuts four characters off, so "EMP-CZE01.XML.gpg" gives the acknowledgment name
                // "ACK-EMP-CZE01.XML".
                if (as_EMPfilename.ToLower().EndsWith(".gpg") || as_EMPfilename.ToLower().EndsWith(".pgp"))
                {
                    as_EMPfilename = as_EMPfilename.Substring(0, as_EMPfilename.Length - 4);
                }

                var doc = new XmlDocument();
                var xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
                doc.AppendChild(xmlDeclaration);
                var ackRootElement = doc.CreateElement("Acknowledgments");
                XmlElement ack = null;
                foreach(EmpInfo empInfo in _empInfos){
                    ack = doc.CreateElement("Acknowledgment");
                    ack.SetAttribute("EvidCislo", empInfo.EvidCislo);
                    XmlNode status = doc.CreateElement("Status");
                    string statusText = "OK";
                    if (empInfo.Errors.Count > 0)
                    {
                        statusText = "KO";
                        success = false;
                    }
                    else if (empInfo.Warnings.Count > 0)
                    {
                        statusText = "WARNING";
                    }
                    status.AppendChild(doc.CreateTextNode(statusText));
                    ack.AppendChild(status);
                    // A new employee who failed before getting a number keeps OC at 0 and has no
                    // OsCislo element.
                    if (empInfo.OC > 0)
                    {
                        XmlNode oc = doc.CreateElement("OsCislo");
                        oc.AppendChild(doc.CreateTextNode(empInfo.OC.ToString()));
                        ack.AppendChild(oc);
                    }
                    if (empInfo.Errors.Count > 0 || empInfo.Warnings.Count > 0)
                    {
                        XmlNode errorList = doc.CreateElement("ErrorList");
                        foreach (ErrorInfo ei in empInfo.Errors)
                        {
                            XmlNode error = doc.CreateElement("Error");
                            XmlNode label = doc.CreateElement("Label");
                            string lbl = ei.Msg;
                            if (!string.IsNullOrEmpty(ei.Value))
                                lbl += "(Value: " + ei.Value + ")";
                            label.AppendChild(doc.CreateTextNode(lbl));
                            error.AppendChild(label);
                            XmlNode attr = doc.CreateElement("Attribute");
                            attr.AppendChild(doc.CreateTextNode(ei.Attribute));
                            error.AppendChild(attr);
                            XmlNode severity = doc.CreateElement("Severity");
                            severity.AppendChild(doc.CreateTextNode(ei.Severity));
                            error.AppendChild(severity);
                            errorList.AppendChild(error);
                        }
                        foreach (ErrorInfo ei in empInfo.Warnings)
                        {
                            XmlNode error = doc.CreateElement("Error");
                            XmlNode label = doc.CreateElement("Label");
                            string lbl = ei.Msg;
                            if (!string.IsNullOrEmpty(ei.Value))
                                lbl += "(Value: " + ei.Value + ")";
                            label.AppendChild(doc.CreateTextNode(lbl));
                            error.AppendChild(label);
                            XmlNode attr = doc.CreateElement("Attribute");
                            attr.AppendChild(doc.CreateTextNode(ei.Attribute));
                            error.AppendChild(attr);
                            XmlNode severity = doc.CreateElement("Severity");
                            severity.AppendChild(doc.CreateTextNode(ei.Severity));
                            error.AppendChild(severity);
                            errorList.AppendChild(error);
                        }
                        ack.AppendChild(errorList);
                    }
                    if (empInfo.Infos.Count > 0)
                    {
                        XmlNode infoList = doc.CreateElement("InfoList");
                        foreach (ErrorInfo ei in empInfo.Infos)
                        {
                            XmlNode info = doc.CreateElement("Info");
                            XmlNode label = doc.CreateElement("Label");
                            string lbl = ei.Msg;
                            if (!string.IsNullOrEmpty(ei.Value))
                                lbl += "(Value: " + ei.Value + ")";
                            label.AppendChild(doc.CreateTextNode(lbl));
                            info.AppendChild(label);
                            if (!string.IsNullOrEmpty(ei.Attribute))
                            {
                                XmlNode attr = doc.CreateElement("Attribute");
                                attr.AppendChild(doc.CreateTextNode(ei.Attribute));
                                info.AppendChild(attr);
                            }
                            infoList.AppendChild(info);
                        }
                        ack.AppendChild(infoList);
                    }
                    ackRootElement.AppendChild(ack);
                }
                doc.AppendChild(ackRootElement);
                // The schema namespaces are set on the root after all children exist, so they
                // appear only on the root element.
                doc.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                doc.DocumentElement.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                // ack is non-null only when the loop ran at least once.
                if (ack != null)
                {
                    string filepath = _outputDir + @"\ACK-" + Path.GetFileName(as_EMPfilename);
                    doc.Save(filepath);
                    if (!string.IsNullOrEmpty(_backupDir))
                        doc.Save(_backupDir + @"\ACK-" + Path.GetFileName(as_EMPfilename));
                }
            }
            catch (Exception e)
            {
                _LogProcess(e);
                success = false;
            }
            return success;
        }



        /// <summary>
        /// Prepares one career row. platnost_od and cislo_pom identify the row, and platnost_do
        /// only limits how far the change is carried forward, so all three are removed from the
        /// element before mapping. A missing cislo_pom falls back to the relationship resolved by
        /// PracovniPomery and is reported as an info. cis_pracmist is resolved to id_pracmist the
        /// same way as in writePracPom.
        /// </summary>
        private bool writePracPostup(XElement postupElem)
        {
            try
            {
                DateTime? platnost_od = getValueDate(postupElem, "platnost_od", true);
                if (platnost_od == null)
                    return false;
                DateTime? platnost_do = getValueDate(postupElem, "platnost_do");
                // platnost_do is removed right after reading it, because it only bounds the
                // forward copy and is not written as an item.
                if (postupElem.Element("platnost_do") != null)
                    postupElem.Element("platnost_do").Remove();
                short? cislo_pom = getValueInt16(postupElem, "cislo_pom");
                if (cislo_pom == null)
                {
                    if (_curEmpInfo.CisloPom == null) {
                        error("PracovniPostup: není zadáno číslo pracovního poměru (cislo_pom) a ani se jej nepodařilo odvodit dle dat v elementu PracovniPomery", "cislo_pom");
                        return false;
                    }
                    else {
                        cislo_pom = _curEmpInfo.CisloPom;
                        info("PracovniPostup: není zadáno číslo pracovního poměru (cislo_pom), proto bylo odvodzeno dle dat v elementu PracovniPomery", "cislo_pom", cislo_pom.ToString());
                    }
                }
                if (postupElem.Element("cislo_pom") != null)
                    postupElem.Element("cislo_pom").Remove();
                int? id_pracmist = getValueInt32(postupElem, "id_pracmist");
                if (id_pracmist == null && postupElem.Element("cis_pracmist") != null)
                {
                    string cis_pracmist = getValueString(postupElem, "cis_pracmist");
                    postupElem.Element("cis_pracmist").Remove();
                    if (!string.IsNullOrWhiteSpace(cis_pracmist))
                    {
                        id_pracmist = PracovniMista.PracMisto.IdMista(cis_pracmist);
                        if (id_pracmist > 0)
                            postupElem.Add(new XElement("id_pracmist", id_pracmist.ToString()));
                        else {
                            error("Pozice s tímto číslem není ve mzdovém systému.", "cis_pracmist", cis_pracmist);
                            return false;
                        }
                    }
                }
                // platnost_od must still be present here, because the tarif helper reads it as a
                // required date. It is removed only afterwards.
                if (Zakaznik.IsCurrent("ALVEBEX"))
                    AlvebexDoplnDoElementuTarif(postupElem, true);
                if (postupElem.Element("platnost_od") != null)
                    postupElem.Element("platnost_od").Remove();
                var json = getXElementAttributesAsJson(postupElem, "PracovniPostup");
                bool ret = _writePracPostup(_curEmpInfo.OC, cislo_pom.Value, platnost_od.Value, platnost_do, json);
                return ret;
            }
            catch (InvalidItemException e) {
                error("PracovniPostup: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("PracovniPostup: " + e.Message); }
            catch (Exception e) {
                error("PracovniPostup: " + e.Message);
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Writes the data at platnost_od and also into every later row of the same relationship
        /// that starts after it (and before platnost_do, when given), so a change carries forward.
        /// For example, with rows starting in months 1, 4 and 7, an import from month 3 up to month
        /// 6 writes at 3 and 4, leaving 7 untouched. A start after the employment end date gives
        /// only a warning. A failed row does not stop the others.
        /// </summary>
        private bool _writePracPostup(decimal OC, short cislo_pom, DateTime platnost_od, DateTime? platnost_do, string jsonData)
        {
            try
            {
                if (_curEmpInfo.DatVystupu != null && platnost_od > _curEmpInfo.DatVystupu.Value) {
                    warn("PracovniPostup: Systém neumožňuje vkládat data s platností-od po datu ukončení pracovního poměru", "platnost_od", platnost_od.ToShortDateString());
                    return false;
                }
                List<DateTime> platnostOds = new List<DateTime>();
                platnostOds.Add(platnost_od);
                string jw = "[";
                _addToJsonWhere(ref jw, "", "OsCislo", "=", OC);
                _addToJsonWhere(ref jw, "AND", "CisloPom", "=", cislo_pom);
                _addToJsonWhere(ref jw, "AND", "PlatnostOd", ">", platnost_od);
                if (platnost_do != null)
                {
                    _addToJsonWhere(ref jw, "AND", "PlatnostOd", "<", platnost_do.Value);
                }
                jw += "]";
                DataTable dt = _api.GetData("PracovniPostup", new[] { "PlatnostOd" }, jw);
                if (dt.Rows.Count > 0)
                {
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        platnost_od = (DateTime)dt.Rows[j]["PlatnostOd"];
                        platnostOds.Add(platnost_od);
                    }
                }

                bool ret = true;
                for (int j = 0; j < platnostOds.Count; j++)
                {
                    platnost_od = platnostOds[j];
                    if (!_writePracPostupOneRow(OC, cislo_pom, platnost_od, jsonData))
                    {
                        ret = false;
                    }
                }
                return ret;
            }
            catch (InvalidItemException e) {
                error("PracovniPostup: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("PracovniPostup: " + e.Message); }
            catch (Exception e) {
                error("PracovniPostup: " + e.GetType().Name + " \"" +e.Message+ "\" v " + e.StackTraceSimplified());
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Compares the incoming data with the row valid on platnost_od, meaning it starts on or
        /// before that day and ends on or after it or has no end. With such a row, only changed
        /// items other than PlatnostOd are kept; with none, everything is kept. If anything
        /// differs, writeData with the exact start date either updates the row starting that day or
        /// inserts a new one. The new row then holds only the kept items plus the three key items.
        /// </summary>
        private bool _writePracPostupOneRow(decimal OC, short cislo_pom, DateTime platnost_od, string jsonData)
        {
            try
            {
                _addToJson(ref jsonData, "OsCislo", OC);
                _addToJson(ref jsonData, "CisloPom", cislo_pom);
                _addToJson(ref jsonData, "PlatnostOd", platnost_od);

                if (!jsonData.StartsWith("[{") && !jsonData.StartsWith("{"))
                    jsonData = "[{" + jsonData + "}]";
                InputData data = _dataParser.GetInputData(jsonData, "PracovniPostup");
                int ic = data.Rows[0].Items.Count;
                string[] clmnsS = new string[ic];
                for (int i = 0; i < ic; i++)
                {
                    clmnsS[i] = data.Rows[0].Items[i].ItemName;
                }
                string jw = "[";
                _addToJsonWhere(ref jw, "", "OsCislo", "=", OC);
                _addToJsonWhere(ref jw, "AND", "CisloPom", "=", cislo_pom);
                _addToJsonWhere(ref jw, "AND", "PlatnostOd", "<=", platnost_od);
                // The PlatnostDo terms form a nested group, so the OR applies only between them
                // and stays joined to the rest by AND.
                jw += ",\"AND\",";
                jw += "[";
                _addToJsonWhere(ref jw, "", "PlatnostDo", ">=", platnost_od);
                _addToJsonWhere(ref jw, "OR", "PlatnostDo", "=", "NULL");
                jw += "]";
                jw += "]";
                DataTable dtOld = _api.GetData("PracovniPostup", clmnsS, jw);
                bool zmenaPod; // zaznam s aktualni platnost_od existoval
                if(dtOld.Rows.Count > 0){
                    zmenaPod = (DateTime)dtOld.Rows[0]["PlatnostOd"] == platnost_od;
                }
                else {
                    zmenaPod = false;
                }
                jsonData = "";
                bool differsData = false;
                for (int i = 0; i < ic; i++)
                {
                    string clmnName = clmnsS[i];
                    // Values are taken by name from the parsed row, while old values are taken by
                    // position. This works because the read requested the columns in the same
                    // order.
                    string newValue = data.Rows[0].GetItem(clmnName).ItemValue;
                    if (dtOld.Rows.Count > 0)
                    {
                        object oldValue = dtOld.Rows[0][i];
                        if (differs(newValue, oldValue) && !clmnName.Equals("PlatnostOd"))
                        {
                            _addToJson(ref jsonData, clmnName, newValue);
                            differsData = true;
                        }
                    }else{
                        _addToJson(ref jsonData, clmnName, newValue);
                        differsData = true;
                    }
                }
                if (differsData)
                {
                    string where = "";
                    _addToJsonWhere(ref where, "OsCislo", OC);
                    _addToJsonWhere(ref where, "CisloPom", cislo_pom);
                    _addToJsonWhere(ref where, "PlatnostOd", platnost_od);
                    if (!jsonData.Contains("OsCislo"))
                        _addToJson(ref jsonData, "OsCislo", OC);
                    if (!jsonData.Contains("CisloPom"))
                        _addToJson(ref jsonData, "CisloPom", cislo_pom);
                    if (!jsonData.Contains("PlatnostOd"))
                        _addToJson(ref jsonData, "PlatnostOd", platnost_od);
                    writeData("PracovniPostup", jsonData, where);
                }
                return true;
            }
            catch (InvalidItemException e) {
                error("PracovniPostup: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("PracovniPostup: " + e.Message); }
            catch (Exception e) {
                error("PracovniPostup: " + e.GetType().Name + " \"" +e.Message+ "\" v " + e.StackTraceSimplified());
                _LogProcess(e);
            }
            return false;
        }

        /// <summary>
        /// Stores one note. cislo_pom is attached only to POMERY notes and is the last relationship
        /// resolved for this employee. Length limits are 14, 20 and 2000 characters.
        /// </summary>
        private bool _writePoznamka(XElement poznamka)
        {
            try
            {
                string prog_jmeno = getValueString(poznamka, "prog_jmeno", true, 14);
                string hlavicka = getValueString(poznamka, "hlavicka", true, 20);
                string obsah = getValueString(poznamka, "obsah", false, 2000);
                short? cislo_pom = null;
                if (prog_jmeno.Equals("POMERY"))
                {
                    cislo_pom = _curEmpInfo.CisloPom;
                }
                // For one configured customer, a BOSSNUM note on POMERY holds an evid_cislo. It is
                // replaced by the matching employee's os_cislo without decimals, or by "" when
                // nobody has that evid_cislo.
                if (Zakaznik.IsCurrent("ALVEBEX") && prog_jmeno.Equals("POMERY") && hlavicka.Equals("BOSSNUM"))
                {
                    // ve Varrocu si nevedou OPTIMID-cko v evid_cislo, ale chteji ho mit v poznamce s typem BOSSNUM.
                    // Pokud je vyplneno OPTIMID v poznamce, pak ho prelozit na os_cislo zamestnance s timto evid_cislo.
                    string optimid = obsah;
                    ParametryPrikazu operands = new ParametryPrikazu {
                        new VelmeZo("optimid", System.Data.DbType.String, optimid) };
                    decimal os_cislo = execScalar<decimal>("select os_cislo from pracovnici where evid_cislo=@optimid", 0, operands);
                    if (os_cislo == 0)
                        obsah = ""; // k evid_cislo neni k dispozici os_cislo
                    else
                        obsah = os_cislo.ToString("0");
                }
                Poznamky.Set(_curEmpInfo.OC, cislo_pom, prog_jmeno, hlavicka, "", obsah, null);
                return true;
            }
            catch (InvalidItemException e) {
                error("Poznamky: " + e.Message, e.Attribute, e.Value); }
            catch (DataAPIException e) {
                error("Poznamky: "+e.Message); }
            catch (Exception e) {
                error("Poznamky: "+e.GetType().Name+" \"" +e.Message+ "\" v " + e.StackTraceSimplified());
                _LogProcess(e);
            }
            return false;
        }
    }
}
