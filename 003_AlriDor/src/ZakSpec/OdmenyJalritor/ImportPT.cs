/*
 * Imports the spreadsheet files of one period from a configured root folder into the database, one
 * named file per call or every file found there. The constructor resolves rootDir\yyyyMM and takes
 * a one-time snapshot of the files waiting there and of those already moved to its importovano
 * subfolder. Each file goes through _importFile. Its name is parsed into FileNameAtributy, the
 * first worksheet is read by the reader chosen from fatr.Varianta.UsporadaniDat, and values are
 * written through ImportDataProPolozku or PremTabulkaPT. On success the file is moved into
 * importovano under a timestamped name; on failure the rows recorded for that file are removed and
 * the exception propagates. Events fire around the run, each file and each written value, and the
 * constructor attaches logging handlers to them. Completing a run sends notifications for the
 * id_poz values touched between ImportStarted and ImportEnded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlriDor.Data;
using AlriDor.Dokument;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Extensions;
using System.Globalization;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class ImportPT
    {
        /// <summary>
        /// ImportStarted is set in OnProcessStarted and ImportEnded in OnProcessCompleted;
        /// OdeslatNotifikace uses the pair as the datum_cas window for finding rows written during
        /// the run.
        /// </summary>
        protected DateTime ImportStarted, ImportEnded;
        /// <summary>
        /// Copied into ImportPTOdmenyProcessCompletedArgs when a run finishes; the setter is
        /// internal, so only code in the same assembly can change it.
        /// </summary>
        public int PocetZpracovanych
        {
            get { return _pocetZprac; }
            internal set { _pocetZprac = value; }
        }
        /// <summary>
        /// Returns subDir, the rootDir\yyyyMM folder found by the constructor;
        /// ImportSouboru(file_name, ...) builds the full path of the requested file from it.
        /// </summary>
        public string PracovniDirectory
        {
            get { return subDir; }
        }
        /// <summary>
        /// FileNamesToBe and FilePathsToBe are parallel lists built in one pass, so index i refers
        /// to the same file in both; SouboryKImportu depends on that pairing.
        /// </summary>
        public List<string> FileNamesToBe
        {
            get { return files_short; }
        }
        public List<string> FilePathsToBe
        {
            get { return files_long; }
        }
        /// <summary>
        /// Parallel lists for the importovano subfolder; they stay empty when that folder does not
        /// exist yet.
        /// </summary>
        public List<string> FileNamesWas
        {
            get { return files_short_was; }
        }
        public List<string> FilePathsWas
        {
            get { return files_long_was; }
        }
        private int _pocetZprac;
        private string user = string.Empty;
        private List<string> files_long = new List<string>();
        private List<string> files_short = new List<string>();
        private List<string> files_long_was = new List<string>();
        private List<string> files_short_was = new List<string>();
        /// <summary>
        /// Set only after the configured folder has been checked to exist; _cesta_vcetne_obdobi
        /// builds every later path from it.
        /// </summary>
        private string rootDir = string.Empty;
        private string subDir = string.Empty;
        /// <summary>
        /// Name of the archive subfolder under subDir. OnProcessFileCompleted moves finished files
        /// into it, and _nastaveni_promennych lists it as the already-imported files.
        /// </summary>
        private const string _dir_importovano = "importovano";
        private string dirImportovano = string.Empty;
        /// <summary>
        /// A single Xls instance is reused for every file of a run; _process opens the next file
        /// into it and closes it once the reader has finished.
        /// </summary>
        private Xls XlsDokument { get; set; }
        private DateTime obdobi;
        /// <summary>
        /// Receives every log line written by the event handlers attached in _setEvents.
        /// </summary>
        private LoggingBasePT _logovani;
        /// <summary>
        /// Loaded once per instance; _zapis checks fatr.Sablona against the NameId values in this
        /// collection before writing anything.
        /// </summary>
        private SablonaPTCollection SablonyAll;

        //eventy
        public event ImportPTOdmenyProcessStarted ImportPTOdmenyProcessStartedEvent;
        /// <summary>
        /// The events come in pairs. ProcessStarted/Completed wrap a whole run,
        /// FileStarted/Completed wrap one file, and OneStarted/Completed wrap the write of a single
        /// value from a sheet.
        /// </summary>
        public event ImportPTOdmenyProcessCompleted ImportPTOdmenyProcessCompletedEvent;
        public event ImportPTOdmenyProcessOneStarted ImportPTOdmenyProcessOneStartedEvent;
        public event ImportPTOdmenyProcessOneCompleted ImportPTOdmenyProcessOneCompletedEvent;
        public event ImportPTOdmenyProcessOneError ImportPTOdmenyProcessOneErrorEvent;
        public event ImportPTOdmenyProcessFileStarted ImportPTOdmenyProcessFileStartedEvent;
        public event ImportPTOdmenyProcessFileCompleted ImportPTOdmenyProcessFileCompletedEvent;

        /// <summary>
        /// The order of steps matters: obdobi has to be stored first because both the settings
        /// lookup and the yyyyMM folder name depend on it. The constructor throws when the root or
        /// period folder is missing, so every entry point fails before any database work is done.
        /// </summary>
        public ImportPT(DateTime obdobi, string user)
        {
            this.obdobi = obdobi;
            this.user = user;
            files_long = new List<string>();
            files_short = new List<string>();
            files_long_was = new List<string>();
            files_short_was = new List<string>();
            XlsDokument = new Xls();
            SablonyAll = new SablonaPTCollection();
            _logovani = new LoggingBasePT();
            // Fills rootDir, subDir, dirImportovano and the four file lists; this throws on a
            // missing parameter or folder.
            _nactiNazvySouboruProImport();
            // Handlers are attached here, so every instance logs each stage, including the
            // short-lived instances created by the static entry points. Handlers added later by
            // callers run after these, because delegates fire in subscription order.
            _setEvents();
        }

        /// <summary>
        /// odchytavací metody pro eventy vyvolané při spuštění importu, podrobně logované akce
        /// </summary>
        private void _setEvents()
        {
            // Each handler only builds a message and passes it to _logovani.Loguj; file-level
            // messages use LogTyp.FilePath and value-level messages use LogTyp.Radek, so the two
            // can be told apart in the log.
            ImportPTOdmenyProcessFileStartedEvent += new ImportPTOdmenyProcessFileStarted(ImportPT_ImportPTOdmenyProcessFileStartedEvent);
            ImportPTOdmenyProcessFileCompletedEvent += new ImportPTOdmenyProcessFileCompleted(ImportPT_ImportPTOdmenyProcessFileCompletedEvent);
            ImportPTOdmenyProcessOneCompletedEvent += new ImportPTOdmenyProcessOneCompleted(ImportPT_ImportPTOdmenyProcessOneCompletedEvent);
            ImportPTOdmenyProcessOneStartedEvent += new ImportPTOdmenyProcessOneStarted(ImportPT_ImportPTOdmenyProcessOneStartedEvent);
            ImportPTOdmenyProcessStartedEvent += new ImportPTOdmenyProcessStarted(ImportPT_ImportPTOdmenyProcessStartedEvent);
            ImportPTOdmenyProcessCompletedEvent += new ImportPTOdmenyProcessCompleted(ImportPT_ImportPTOdmenyProcessCompletedEvent);
        }

        /// <summary>
        /// args.Directory is filled only by Import(string); a run started by Import() logs an empty
        /// directory name here and in the started handler.
        /// </summary>
        private void ImportPT_ImportPTOdmenyProcessCompletedEvent(object sender, ImportPTOdmenyProcessCompletedArgs args)
        {
            _logovani.Loguj("Import z adresáře '" + args.Directory + "' completed");
        }

        private void ImportPT_ImportPTOdmenyProcessStartedEvent(object sender, ImportPTOdmenyProcessStartedArgs args)
        {
            _logovani.Loguj("Import z adresáře '" + args.Directory + "' started");
        }

        private void ImportPT_ImportPTOdmenyProcessFileCompletedEvent(object sender, ImportPTOdmenyProcessFileArgs args)
        {
            _logovani.Loguj("Import souboru '" + args.FilePath + "' completed", LogTyp.FilePath);
        }

        private void ImportPT_ImportPTOdmenyProcessFileStartedEvent(object sender, ImportPTOdmenyProcessFileArgs args)
        {
            _logovani.Loguj("Import souboru '" + args.FilePath + "' started", LogTyp.FilePath);
        }

        private void ImportPT_ImportPTOdmenyProcessOneStartedEvent(object sender, ImportPTOdmenyProcessOneArgs args)
        {
            // The logged text is whatever ImportovanaPolozka.ToString returns for the row, column
            // value and file being processed.
            _logovani.Loguj("Data '" + args.Data.ToString() + "' loaded", LogTyp.Radek);
        }

        private void ImportPT_ImportPTOdmenyProcessOneCompletedEvent(object sender, ImportPTOdmenyProcessOneArgs args)
        {
            _logovani.Loguj("Data '" + args.Data.ToString() + "' writen", LogTyp.Radek);
        }

        /// <summary>
        /// The local rootDir shadows the field; the field is assigned only after both checks pass,
        /// because _cesta_vcetne_obdobi reads the field.
        /// </summary>
        private void _nactiNazvySouboruProImport()
        {
            // The import root comes from the period-dependent settings object, so different
            // periods can point to different roots.
            string rootDir = new OdmenySettingsPT(obdobi).AdresarImportnichSouboru;

            if (string.IsNullOrEmpty(rootDir))
                throw new Exception("Není vyplněn portálový parametr 'AdresarImportu' ");

            if (!Directory.Exists(rootDir))
                throw new Exception("Hodnota portálového parametru 'AdresarImportu' není vyplněna existující cestou k adresář");

            this.rootDir = rootDir;

            // Period folder is rootDir\yyyyMM; it has to exist already, and nothing in this class
            // creates it.
            string dir = _cesta_vcetne_obdobi();

            if (!Directory.Exists(dir))
                throw new Exception("V adresáři " + rootDir + " neexistuje adresář pro import do obdobi " + obdobi.ToString("MM/yyyy") +" s cestou " + dir );

            subDir = dir;

            // Must run after subDir is set, because it lists subDir and derives the importovano
            // path from it.
            _nastaveni_promennych();
        }

        /// <summary>
        /// Takes a snapshot once, at construction time. Files added to or removed from the folder
        /// afterwards are not seen by Import(), which iterates FilePathsToBe.
        /// </summary>
        private void _nastaveni_promennych()
        {
            List<string> lst_short = new List<string>();
            List<string> lst_paths = new List<string>();

            // Directory.GetFiles without a search option lists only the top level of subDir, so
            // files already inside importovano never appear among the pending files.
            Directory.GetFiles(subDir).ToList().ForEach(aa =>
            {
                lst_paths.Add(aa);
                lst_short.Add(Path.GetFileName(aa));
            });

            files_long = lst_paths;
            files_short = lst_short;

            // The archive path is always computed, even when the folder does not exist, because
            // OnProcessFileCompleted creates it on the first successful file.
            dirImportovano = _cesta_vcetne_obdobi(true);

            // Without the archive folder the *_was lists keep the empty lists created in the
            // constructor, so the Was properties never return null.
            if (Directory.Exists(dirImportovano))
            {
                List<string> lst_short_was = new List<string>();
                List<string> lst_paths_was = new List<string>();

                Directory.GetFiles(dirImportovano).ToList().ForEach(aa =>
                {
                    lst_paths_was.Add(aa);
                    lst_short_was.Add(Path.GetFileName(aa));
                });

                files_long_was = lst_paths_was;
                files_short_was = lst_short_was;
            }
        }

        /// <summary>
        /// Joins parts with a backslash. For root R the result is R\yyyyMM, and with
        /// vcetne_importovano set it is R\yyyyMM\importovano.
        /// </summary>
        private string _cesta_vcetne_obdobi(bool vcetne_importovano = false)
        {
            return rootDir + @"\" + obdobi.ToString("yyyyMM") + 
                    (vcetne_importovano ? @"\" + _dir_importovano : string.Empty);
        }

        /// <summary>
        /// Looks up who imported an archived file and when. Archived names carry a "(stamp)"
        /// inserted by OnProcessFileCompleted, so the name is split on both parentheses and the
        /// first and last pieces are rejoined. For example, "name(stamp).xlsx" gives ["name",
        /// "stamp", ".xlsx"], which becomes "name.xlsx", the value stored in imp_soubor.
        /// </summary>
        public void DatumZpracUzivatel(string fileName, out DateTime datum, out string uzivatel)
        {
            var parts = fileName.Split('(', ')').ToList();

            if (parts.Count > 0)
            {
                fileName = parts[0] + parts[parts.Count - 1];
            }

            // The fixed 1900-01-01 date and a null user mean "no record found"; SouboryKImportu
            // compares against the same sentinel to leave its cells empty.
            datum = new DateTime(1900, 1, 1);
            uzivatel = null;

            // The query ignores rows with zneplatneno set and orders newest first. Only the first
            // row is read, so the latest active record for the file and period decides the result.
            string vcom_s =
                "select uzivatel, datum_cas from pt_s_porizovani where datum=@datum and zneplatneno=0 and imp_soubor=@imp_soubor " +
                "order by datum_cas desc";

            ParametryPrikazu par = new ParametryPrikazu()
            {
                new VelmeZo("datum", DbType.Date, obdobi),
                new VelmeZo("imp_soubor", DbType.String, fileName)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
            {
                if (reader.Read())
                {
                    uzivatel = GetNullOrData.GetString(reader, 0);
                    datum = GetNullOrData.GetDateTimeFromString17(reader, 1, new DateTime(1900,1,1));
                }
            }
        }

        /// <summary>
        /// Lists pending and archived files for the period as a table, serialises it to anv_data
        /// and returns the row count. Any failure, including a missing folder thrown by the
        /// constructor, returns 0 with the message in mess and leaves anv_data unchanged, instead
        /// of throwing.
        /// </summary>
        [PBProxyMethod]
        public static int SouboryKImportu(DateTime obdobi, [PBProxyType(typeof(DataTable))] ref string anv_data,
            string user, ref string mess)
        {
            DataTable tableResult = new DataTable();

            // Column names and types form the structure serialised to the caller; "datum" and
            // "uzivatel" are filled only for archived files.
            tableResult.Columns.Add("filename", typeof(string));
            tableResult.Columns.Add("filepath", typeof(string));
            tableResult.Columns.Add("zpracovano", typeof(string));
            tableResult.Columns.Add("poradi", typeof(int));
            tableResult.Columns.Add("datum", typeof(DateTime));
            tableResult.Columns.Add("uzivatel", typeof(string));

            mess = string.Empty;

            try
            {
                ImportPT _import = new ImportPT(obdobi, user);

                if (_import.FileNamesToBe.Count > 0)
                {
                    for (int i = 0; i < _import.FileNamesToBe.Count; i++)
                    {
                        DataRow newRow = tableResult.Rows.Add();

                        newRow["filename"] = _import.FileNamesToBe[i];
                        newRow["filepath"] = _import.FilePathsToBe[i];
                        // "n" marks a pending file and "a" an archived one; poradi groups the rows
                        // before sorting.
                        newRow["zpracovano"] = "n";

                        // Sort keys: archived files with PREMIOVA-TABULKA in the name get 0 and
                        // other archived files get 1; pending ones get 10 and 11. Archived rows
                        // therefore come first, and within each group the PREMIOVA-TABULKA files
                        // lead.
                        if (_import.FileNamesToBe[i].Contains("PREMIOVA-TABULKA"))
                        {
                            newRow["poradi"] = 10; //jsou jako starší než zpracované. u prem tab se tak budou stejně řadit navzájem, pod importy přem. tab, poté neimp
                        }
                        else
                        {
                            newRow["poradi"] = 11;
                        }
                    }
                }

                if (_import.FileNamesWas.Count > 0)
                {
                    for (int i = 0; i < _import.FileNamesWas.Count; i++)
                    {
                        // One database query per archived file, through the instance method, which
                        // strips the "(stamp)" part before matching imp_soubor.
                        _import.DatumZpracUzivatel(_import.FileNamesWas[i], out DateTime dzpr, out string uziv);

                        DataRow newRow = tableResult.Rows.Add();

                        newRow["filename"] = _import.FileNamesWas[i];
                        newRow["filepath"] = _import.FilePathsWas[i];
                        newRow["zpracovano"] = "a";

                        // The sentinel date means no matching record, so the cell stays DBNull
                        // rather than showing that date.
                        if (dzpr != new DateTime(1900, 1, 1))
                        {
                            newRow["datum"] = dzpr;
                        }

                        if (!string.IsNullOrEmpty(uziv))
                        {
                            newRow["uzivatel"] = uziv;
                        }

                        if (_import.FileNamesWas[i].Contains("PREMIOVA-TABULKA"))
                        {
                            newRow["poradi"] = 0;  //jsou jako starší než zpracované. u prem tab se tak budou stejně řadit navzájem, pod importy přem. tab, poté neimp
                        }
                        else
                        {
                            newRow["poradi"] = 1;
                        }
                    }
                }

                // Setting DefaultView.Sort and calling ToTable produces a new, sorted DataTable;
                // the original unsorted table is replaced.
                tableResult.DefaultView.Sort = "poradi";
                tableResult = tableResult.DefaultView.ToTable();

                // Serialised with structure, so the caller receives column definitions as well as
                // rows.
                anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(tableResult, null);

                return tableResult.Rows.Count;
            }
            catch (Exception exc)
            {
                mess = exc.Message;
                return 0;
            }
        }

        /// <summary>
        /// main metoda pro volání importu konkrétního souboru
        /// pokud metoda neobsahuje 3. parametr, je vše zpracováno z cesty, kde byla inicializface 'PracovniDirectory'
        /// </summary>
        /// <param name="file_name"></param>
        /// <param name="obdobi"></param>
        /// <param name="user"></param>
        /// <param name="mess"></param>
        [PBProxyMethod]
        public static void ImportSouboru(string file_name, DateTime obdobi, string user, ref string mess)
        {
            mess = string.Empty;

            try
            {
                ImportPT _import = new ImportPT(obdobi, user);
                // file_name is joined to the period folder as given, so it may contain relative
                // segments; the next call resolves them and rejects anything outside the folder.
                string filePath = _import.PracovniDirectory + @"\" + file_name;
                _overCestuVAdresari(_import.PracovniDirectory, filePath);
                _import.Import(filePath);
            }
            catch (Exception exc)
            {
                // Only one level of InnerException is added, with no separator, so the two
                // messages run together.
                mess = exc.Message + (exc.InnerException != null ? exc.InnerException.Message : "");
                LoggingBasePT lb = new LoggingBasePT();
                lb.Loguj(mess, 3);
                throw;
            }
        }

        /// <summary>
        /// Both paths are fully resolved before comparison. A separator is appended to the base so
        /// that a sibling folder sharing its prefix does not pass: base X\ab becomes X\ab\, and
        /// X\abc\f.xlsx does not start with it. The comparison ignores case.
        /// </summary>
        private static void _overCestuVAdresari(string baseDir, string filePath)
        {
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);

            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Soubor " + filePath + " neleží v adresáři " + baseDir);
        }

        /// <summary>
        /// main metoda pro volání importu
        /// pokud metoda neobsahuje 3. parametr, je vše zpracováno z cesty, kde byla inicializface 'PracovniDirectory'
        /// </summary>
        /// <param name="obdobi"></param>
        /// <param name="user"></param>
        /// <param name="mess"></param>
        [PBProxyMethod]
        public static void ImportSouboru(DateTime obdobi, string user, ref string mess)
        {
            mess = string.Empty;

            try
            {
                ImportPT _import = new ImportPT(obdobi, user);
                _import.Import();
            }
            catch (Exception exc)
            {
                mess = exc.Message + (exc.InnerException != null ? exc.InnerException.Message : "");
                LoggingBasePT lb = new LoggingBasePT();
                lb.Loguj(mess, 3);
                throw;
            }
        }

        /// <summary>
        /// Processes files in the order Directory.GetFiles returned them. An exception from any
        /// file leaves the loop, so later files stay pending and ProcessCompleted, with its
        /// notifications, does not fire; files processed earlier have already been archived.
        /// </summary>
        public void Import()
        {
            //eventy
            ImportPTOdmenyProcessStartedArgs arg = new ImportPTOdmenyProcessStartedArgs();
            OnProcessStarted(this, arg);

            // Moving a file into importovano does not change FilePathsToBe, so the list can be
            // iterated while files are being moved.
            FilePathsToBe.ForEach(aa => { _importFile(aa); });

            ImportPTOdmenyProcessCompletedArgs arg2 = new ImportPTOdmenyProcessCompletedArgs()
            {
                PocetZpracovanych = PocetZpracovanych
            };
            OnProcessCompleted(this, arg2);
        }

        /// <summary>
        /// ImportStarted is taken before any handler runs, so the notification window opens before
        /// the first row is written.
        /// </summary>
        protected virtual void OnProcessStarted(object sender, ImportPTOdmenyProcessStartedArgs args)
        {
            ImportStarted = DateTime.Now;

            if (ImportPTOdmenyProcessStartedEvent != null)            
                ImportPTOdmenyProcessStartedEvent(this, args);            
        }
        /// <summary>
        /// Handlers run first, then ImportEnded is stamped, then notifications are sent. The window
        /// therefore closes after every write of the run, and OdeslatNotifikace must run after both
        /// timestamps are set.
        /// </summary>
        protected virtual void OnProcessCompleted(object sender, ImportPTOdmenyProcessCompletedArgs args)
        {
            if (ImportPTOdmenyProcessCompletedEvent != null)            
                ImportPTOdmenyProcessCompletedEvent(this, args);

            ImportEnded = DateTime.Now;
            OdeslatNotifikace();
        }
        protected virtual void OnProcessFileStarted(object sender, ImportPTOdmenyProcessFileArgs args)
        {
            if (ImportPTOdmenyProcessFileStartedEvent != null)            
                ImportPTOdmenyProcessFileStartedEvent(this, args);            
        }
        /// <summary>
        /// Archives the source file before raising the event. If the move throws, the handlers do
        /// not run and the exception leaves _importFile after the rows have already been written.
        /// </summary>
        protected virtual void OnProcessFileCompleted(object sender, ImportPTOdmenyProcessFileArgs args)
        {
            //archiv
            string fileName = Path.GetFileNameWithoutExtension(args.FilePath);
            string extension = Path.GetExtension(args.FilePath);
           
            if(!Directory.Exists(dirImportovano))
                Directory.CreateDirectory(dirImportovano);

            // The archived name is name + "(" + yyyy-MM-ddTHHmm + ")" + extension;
            // DatumZpracUzivatel removes this part again. File.Move throws when that target
            // already exists, for example when the same name is archived twice in one minute.
            File.Move(args.FilePath, dirImportovano + @"\" + fileName + "(" + DateTime.Now.ToString("yyyy-MM-ddTHHmm") + ")" + extension);


            if (ImportPTOdmenyProcessFileCompletedEvent != null)            
                ImportPTOdmenyProcessFileCompletedEvent(this, args);            
        }
        protected virtual void OnProcessOneCompleted(object sender, ImportPTOdmenyProcessOneArgs args)
        {
            if (ImportPTOdmenyProcessOneCompletedEvent != null)            
                ImportPTOdmenyProcessOneCompletedEvent(this, args);            
        }
        protected virtual void OnProcessOneStarted(object sender, ImportPTOdmenyProcessOneArgs args)
        {
            if (ImportPTOdmenyProcessOneStartedEvent != null)            
                ImportPTOdmenyProcessOneStartedEvent(this, args);            
        }

        /// <summary>
        /// Runs the same start/complete sequence as Import() around one file, and also fills
        /// Directory in both event argument objects.
        /// </summary>
        public void Import(string filePath)
        {
            //eventy
            ImportPTOdmenyProcessStartedArgs arg = new ImportPTOdmenyProcessStartedArgs()
            {
                Directory = subDir
            };
            OnProcessStarted(this, arg);

            _importFile(filePath);

            ImportPTOdmenyProcessCompletedArgs arg2 = new ImportPTOdmenyProcessCompletedArgs()
            {
                Directory = subDir,
                PocetZpracovanych = PocetZpracovanych
            };
            OnProcessCompleted(this, arg2);
        }

        /// <summary>
        /// Order per file: FileStarted event, parse the name, optionally the call to
        /// _zneplatni_predchozi_davku, read and write the sheet, then archive. Only a successful
        /// _process reaches OnProcessFileCompleted, so a failed file stays in the pending folder
        /// and can be imported again.
        /// </summary>
        private void _importFile(string file_path)
        {
            ImportPTOdmenyProcessFileArgs argf = new ImportPTOdmenyProcessFileArgs()
            {
                FilePath = file_path
            };
            OnProcessFileStarted(this, argf);

            // A name that does not split into four parts throws here, before anything in the
            // database changes.
            FileNameAtributy fatr = _parseFileName(argf.FilePath);

            //pokud jde o zkompletnění, zneplatnění zde - pokud je první a spadne import pak je všude zneplatněno a není +pamět
            //pokud je zde a spadne import v prostřed. je pak všude zneplatněno a není čistě pamět
            //udělal jsem tedy kontrolu, že pokud je to zkompletnění = nahr. vše a spadne to, je to připsané na pamět (je to)
            //v tomto případě ale nezběhne update dle id_poz souboru, který to psal.. takže pouze pro tento soubor udělat vlastní akci, zkompletnění skončí neúspěchem a datum xx nebudou,
            //příští zkompletnění je opraví a vše dolní části si automaticky načtou stav
            if (fatr.Varianta.CilImportu == CilImportuEnum.PorizovaniOdmen)
                _zneplatni_predchozi_davku(fatr);

            try
            {
                _process(fatr); //pokuod neco spadne nize, vse je  zneplatnene

            }
            catch
            {
                // Removes the rows already written for this file, then rethrows the original
                // exception so the caller still sees the failure.
                _odstranitChybnouDavku(fatr);
                throw;
            }
     

            OnProcessFileCompleted(this, argf);
        }

        //smazat prepsat souboru pred touto davkou
        private void _odstranitChybnouDavku(FileNameAtributy fatr)
        {
            if (!fatr.NazevImportu.Contains("PREMIOVA-TABULKA"))
            {
                // Matches on fatr.FileName, the file name with its extension and no folder; the
                // writers put the same value into the File field of each row.
                string vcom_s = "select id from pt_s_porizovani where imp_soubor=@path and datum=@datum";
                ParametryPrikazu par = new ParametryPrikazu 
                {
                    new VelmeZo("path", DbType.String, fatr.FileName),
                    new VelmeZo("datum", DbType.Date, obdobi)
                };

                using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
                {
                    while(reader.Read())
                    {
                        int id = GetNullOrData.GetInt32(reader, 0, 0);
                  
                        pt_s_porizovani.DbZneplatnit(pt_s_porizovani_zdroj.import, id, "chyba_importu");
                    }
                }

                string zneplatnit_s = " delete from pt_s_porizovani where datum=@datum and zneplatneno=1 and imp_soubor=@path " +
                                      " and zn_uzivatel=@uziv ";
                // The same parameter collection is reused: "path" and "datum" are already in it,
                // and only the marker is added for the delete.
                par.Add(new VelmeZo("uziv", DbType.String, "chyba_importu"));

                SqlPrikaz.ExecuteNonQuery(zneplatnit_s, true, par);
            }
        }

        /// <summary>
        /// Passes the parsed file attributes, the importing user and the period to
        /// pt_s_porizovani.ZneplatnitDavku.
        /// </summary>
        private void _zneplatni_predchozi_davku(FileNameAtributy fatr)
        {
            pt_s_porizovani.ZneplatnitDavku(fatr, user, obdobi);
        }
                
        /// <summary>
        /// Only the first worksheet is read. The reader is chosen from fatr.Varianta.UsporadaniDat,
        /// and a value matching none of the branches reads nothing, after which the file is still
        /// archived as processed.
        /// </summary>
        private void _process(FileNameAtributy fatr)
        {
            XlsDokument.Open(fatr.FilePath);
            if (!XlsDokument.SetWorkSheetActive(0))
            {
                //1. list je datový
                throw new Exception("V souboru " + fatr.FilePath + " se nepodařilo nastavit 1. list xls dokumentu jako aktivní. Pravděpodobně v souboru není žádný list");
            }

            // SloupceAOsCisloBData and SloupceAOsCisloBDataCduvod share one reader; the flag tells
            // it whether to take the reason from column C.
            if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.SloupceAOsCisloBData)
            {
                _nacist_SloupceAOsCisloBData(fatr, false);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.AOsCisloBFData)
            {
                _nacist_AOsCisloBFData(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.SortimentIC)
            {
                _nacist_sortiment_ic(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.PremiovaTabulka)
            {
                _nacist_prem_tabulku(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.SloupceAOsCisloBDataCduvod)
            {
                _nacist_SloupceAOsCisloBData(fatr, true);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.Pojistky)
            {
                _nacist_Pojistky(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.KM)
            {
                this._nacist_KM(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.AOsCisloBEData)
            {
                _nacist_AOsCisloBEData_premie_is(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.OZPREMIE)
            {
                _nacist_AOsCisloBEData_premie_oz(fatr);
            }
            else if (fatr.Varianta.UsporadaniDat == UsporadaniDatEnum.VOPREMIE)
            {
                _nacist_AOsCisloBFData_VO(fatr);
            }

            // Reached only when the reader finishes without throwing.
            XlsDokument.Close();
        }

        /// <summary>
        /// Recalculates one column for every row of a template table in one kmen_str and period.
        /// The prac_mist join supplies cis_pracmist, polozka_zdroj is the reference value, and the
        /// table lookup by cis_pracmist gives the new value written to polozka_cil. sablona,
        /// polozka_zdroj and polozka_cil are placed into the SQL text as identifiers, so callers
        /// pass table and column names.
        /// </summary>
        public static void PrepocetPremTabulka(string stred, string sablona, string polozka_zdroj, string polozka_cil, DateTime obdobi)
        {
            string vcom_s = 
                " select " + polozka_zdroj + ", id_poz, PM.cis_pracmist, S.id " +
                " from " + sablona.ToLower() + " S, prac_mist PM " +
                " where S.datum=@datum and S.kmen_str=@kmen_str " +
                " and PM.id_pracmist=S.id_pracmist ";
            ParametryPrikazu par = new ParametryPrikazu 
            {
                new VelmeZo("kmen_str", DbType.String, stred),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
            {
                while (reader.Read())
                {
                    // A null reference value becomes 0, which then matches only table rows whose
                    // obrat is 0 or below.
                    decimal ref_value = GetNullOrData.GetDecimal(reader, 0, 0);
                    int id_poz = GetNullOrData.GetInt32(reader, 1, 0);
                    // cis_pracmist is trimmed before the lookup, so padding from a fixed-width
                    // column does not stop the equality match in pt_prem_tabulka.
                    string cm = GetNullOrData.GetString(reader, 2, "").Trim();
                    int id = GetNullOrData.GetInt32(reader, 3, 0);

                    decimal vypocet = PremiePodlePremTabulky(null, cm, ref_value);

                    //update sablony
                    ParametryPrikazu par0 = new ParametryPrikazu();
                    par0.Add(new VelmeZo("premie", DbType.Decimal, vypocet));
                    par0.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    par0.Add(new VelmeZo("datum", DbType.Date, obdobi));
                    par0.Add(new VelmeZo("id", DbType.Int32, id));

                    // Each row is updated by its own id_poz, datum and id, so rows that share a
                    // kmen_str are changed one at a time.
                    SqlPrikaz.ExecuteNonQuery("update " + sablona.ToLower() + " set " + polozka_cil + "=@premie " +
                        " where id_poz=@id_poz and datum=@datum and id=@id", false, par0);
                }
            }
        }

        /// <summary>
        /// volat pro získání výpočtu prémie podle tabulky - specifikofvat jedno z možn. id a cis_pm
        /// </summary>
        /// <returns></returns>
        public static decimal PremiePodlePremTabulky(decimal? os_cislo, string cis_pracmist, decimal ref_value)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("obrat", DbType.Decimal, ref_value)
            };

            string where = string.Empty;

            // os_cislo takes precedence; cis_pracmist is used only when os_cislo is null, even if
            // both are supplied.
            if (os_cislo.HasValue)
            {
                where = " PT.os_cislo = @os_cislo";
                par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            }
            else
            {
                where = " PT.cis_pracmist = @cis_pracmist";
                par.Add(new VelmeZo("cis_pracmist", DbType.String, cis_pracmist));
            }
            
            string vcom_s = 
                " select top(1) PT.premie " +
                " from pt_prem_tabulka PT " +
                " where PT.obrat <= @obrat " +
                " and " + where +
                " order by PT.obrat desc";
            
            return SqlPrikaz.ExecuteScalar<decimal>(vcom_s, 0, ref par);
        }

        /// <summary>
        /// v tomto případě se nejde ve zdroj. tabulce vázat k 'id_poz' se záznamu, ale z os.čísel vázaných k pm pro agli k cis.pm
        /// - na jeden objem se vytahne přem. tab a pro každou os. položku se rozdělí prémie
        /// - přemie se poupraví podle dosavadních čerpání
        /// </summary>
        /// <param name="cis_pm"></param>
        /// <param name="sablona"></param>
        /// <param name="polozka_zdroj"></param>
        /// <param name="polozka_cil"></param>
        public static void PrepocetPremTabulkaPodleCisPM(string cis_pm, string sablona, string polozka_zdroj, string polozka_cil, DateTime obdobi)
        {
            string vcom_s =
                " select " + polozka_zdroj + ", id_poz, S.id " +
                " from " + sablona.ToLower() + " S, prac_mist PM " +
                " where S.datum=@datum and PM.cis_pracmist=@cis_pm " +
                " and PM.id_pracmist=S.id_pracmist ";
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("cis_pm", DbType.String, cis_pm),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
            {
                while (reader.Read())
                {
                    decimal ref_value = GetNullOrData.GetDecimal(reader, 0, 0);
                    int id_poz = GetNullOrData.GetInt32(reader, 1, 0);                    
                    int id = GetNullOrData.GetInt32(reader, 2, 0);

                    decimal vypocet = PremiePodlePremTabulky(null, cis_pm, ref_value);

                    //update sablony
                    ParametryPrikazu par0 = new ParametryPrikazu();
                    par0.Add(new VelmeZo("premie", DbType.Decimal, vypocet));
                    par0.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    par0.Add(new VelmeZo("datum", DbType.Date, obdobi));
                    par0.Add(new VelmeZo("id", DbType.Int32, id));

                    SqlPrikaz.ExecuteNonQuery("update " + sablona.ToLower() + " set " + polozka_cil + "=@premie " +
                        " where id_poz=@id_poz and datum=@datum and id=@id", false, par0);
                }
            }
        }

        /// <summary>
        /// Recalculates the rows of one os_cislo and period. The table name is used exactly as
        /// passed, without lowering its case. After each update, TriggerChangeValue is called for
        /// the row's id_poz and the template item whose NameId equals polozka_cil.
        /// </summary>
        public static void PrepocetPremTabulka(decimal os_cislo, string sablona, string polozka_zdroj, string polozka_cil, DateTime obdobi)
        {
            string vcom_s =
                " select " + polozka_zdroj + ", id, id_poz " +
                " from " + sablona + " " +
                " where datum=@datum " +
                " and os_cislo=@os_cislo ";
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("datum", DbType.Date, obdobi),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
            {
                while (reader.Read())
                {
                    decimal ref_value = GetNullOrData.GetDecimal(reader, 0, 0);
                    int id = GetNullOrData.GetInt32(reader, 1, 0);
                    int id_poz = GetNullOrData.GetInt32(reader, 2, 0);

                    // os_cislo is passed and cis_pracmist left null, so PremiePodlePremTabulky
                    // filters its lookup on os_cislo.
                    decimal vypocet = PremiePodlePremTabulky(os_cislo, null, ref_value);

                    //update sablony
                    ParametryPrikazu par0 = new ParametryPrikazu();
                    par0.Add(new VelmeZo("premie", DbType.Decimal, vypocet));
                    par0.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
                    par0.Add(new VelmeZo("datum", DbType.Date, obdobi));
                    par0.Add(new VelmeZo("id", DbType.Int32, id));

                    SqlPrikaz.ExecuteNonQuery("update " + sablona + " set " + polozka_cil + "=@premie " +
                        " where os_cislo=@os_cislo and datum=@datum and id=@id", false, par0);

                    // A SablonaPT is created for every row read, from the same table name each
                    // time.
                    SablonaPT sab_type = SablonaPT.Create(sablona);

                    // FirstOrDefault passes null when the template has no item whose NameId equals
                    // polozka_cil.
                    sab_type.TriggerChangeValue(typeof(pt_s_porizovani), id_poz, sab_type, sab_type.Polozky.Where(aa => aa.NameId == polozka_cil).FirstOrDefault(), false);
                }
            }
        }

        /// <summary>
        /// km není v pohybech zadný - 
        /// v přípravě, pokud se det. program bude muset přes psaní do db obejít, lze vytvořit genericou metodu pro jednotl. typy pohybu
        /// </summary>
        /// <param name="fatr"></param>
        private void _nacist_KM(FileNameAtributy fatr)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal os_cislo = 0;
                
                // decimal.TryParse uses the current culture; a blank or text cell in column A ends
                // the loop, so the first gap ends the data.
                if (!decimal.TryParse(XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value, out decimal os_cislo1))
                {
                    break;
                }

                os_cislo = os_cislo1;

                // When StrDecNum returns no value for a column, that column is not written for the
                // row, and the row is still consumed.
                decimal? castka_ocbs = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("B{0}", rowIndex)].Value);
                decimal? castka_obcr = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("C{0}", rowIndex)].Value);

                if (castka_ocbs.HasValue)
                {
                    ImportPTOdmenyProcessOneArgs arg0 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            OsCislo = os_cislo,
                            Castka = castka_ocbs.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg0);

                    // Both columns go through the same _zapis call with the same reason; only the
                    // amount differs.
                    _zapis(os_cislo, castka_ocbs.Value, "Km", fatr);

                    OnProcessOneCompleted(this, arg0);
                }

                if (castka_obcr.HasValue)
                {
                    ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            OsCislo = os_cislo,
                            Castka = castka_obcr.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg1);

                    _zapis(os_cislo, castka_obcr.Value, "Km", fatr);

                    OnProcessOneCompleted(this, arg1);
                }

                rowIndex++;
            }
        }

        /// <summary>
        /// Reads one row per entry until column A is empty. A is the kmen_str, B an optional
        /// template name, C the required amount, and D and E semicolon-separated os_cislo lists.
        /// Each row is spread by _zapisPojistky.
        /// </summary>
        private void _nacist_Pojistky(FileNameAtributy fatr)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal? castka = 0;

                string stredisko = XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value;

                if (string.IsNullOrEmpty(stredisko))
                {
                    break;
                }

                string sablona = XlsDokument.WorkSheetActive.Range[string.Format("B{0}", rowIndex)].Value;
                castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("C{0}", rowIndex)].Value);

                if(!castka.HasValue)
                {
                    // A row with a kmen_str but no amount stops the whole file, and _importFile
                    // then removes what was already written.
                    throw new Exception(string.Format("Pole pro částku v souboru: {0} na řádku: {1} a sloupci C nevyplněno", fatr.FilePath, rowIndex));
                }

                string srazit_jenom_oc = XlsDokument.WorkSheetActive.Range[string.Format("D{0}", rowIndex)].Value;
                string srazit_krome_oc = XlsDokument.WorkSheetActive.Range[string.Format("E{0}", rowIndex)].Value;

                ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                {
                    Data = new ImportovanaPolozka()
                    {
                        Radek = rowIndex,
                        KmenStr = stredisko,
                        Polozka = "mimorodmena340b",
                        Castka = castka.Value,
                        FileName = fatr.FilePath
                    }
                };
                OnProcessOneStarted(this, arg1);

                _zapisPojistky(stredisko, sablona, castka.Value, srazit_jenom_oc, srazit_krome_oc, fatr);

                OnProcessOneCompleted(this, arg1);

                rowIndex++;
            }
        }

        /// <summary>
        /// převzato od srážek pomocných.
        /// </summary>
        /// <param name="stred"></param>
        /// <param name="sablona"></param>
        /// <param name="castka"></param>
        /// <param name="srazit_jenom_oc"></param>
        /// <param name="srazit_krome_oc"></param>
        private void _zapisPojistky(string stred, string sablona, decimal castka, string srazit_jenom_oc, string srazit_krome_oc, FileNameAtributy fatr)
        {
            // Empty entries are dropped, so a trailing ";" adds no os_cislo to the list.
            var osCislaJenom = srazit_jenom_oc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList<object>();
            var osCislaKromeTyto = srazit_krome_oc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList<object>();

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("stred", DbType.String, stred),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            string where = " datum = @datum";

            string sablonaTable = string.Empty;

            if (!string.IsNullOrEmpty(sablona))
            {
                // Only letters, digits and underscores are accepted, because the name becomes part
                // of the table name in the SQL text.
                if (!sablona.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                {
                    throw new Exception("Neplatný název šablony " + sablona);
                }

                sablonaTable = " pt_s_" + sablona.ToLower();
            }

            // Without a kmen_str the filter covers the whole period in the chosen tables.
            if (!string.IsNullOrEmpty(stred))
            {
                where = where + " and kmen_str=@stred ";
            }

            // Only one list applies: when D has any entries, E is ignored.
            if (osCislaJenom.Count > 0)
            {
                where = where + " and " + SqlPrikaz.GetINclause("os_cislo", osCislaJenom, true);
            }
            else if(osCislaKromeTyto.Count > 0)
            {
                where = where + " and " + SqlPrikaz.GetINclause("os_cislo", osCislaKromeTyto, false);
            }


            List<string> sablony = new List<string>();

            if (!string.IsNullOrEmpty(sablonaTable))
            {
                sablony.Add(sablona.ToLower());
            }
            else
            {
                SablonaPTCollection svSablony = new SablonaPTCollection();
                // With no template given, every table named by NameIdDb in SablonaPTCollection is
                // searched.
                sablony.AddRange(svSablony.Select(aa => { return aa.NameIdDb; }));
            }

            // Only tables with at least one matching row are kept, so the second pass queries
            // nothing needlessly and the divisor counts only real rows.
            List<Tuple<string, int>> osCislaZeSablon = new List<Tuple<string, int>>();

            foreach(string aa in sablony)
            {
                int countPomZam = SqlPrikaz.ExecuteScalar<int>("select count(*) from pt_s_" + aa
                    + " where " + where + " and potvrzeno=1", 0, ref par);

                if(countPomZam > 0)
                {
                    osCislaZeSablon.Add(new Tuple<string, int>(aa, countPomZam));
                }
            }

            int countPomZamFinal = osCislaZeSablon.Sum(aa => aa.Item2);

            // With no matching rows the amount is dropped without error, and the row still counts
            // as processed.
            if(countPomZamFinal == 0)
            {
                return; //neexistuje žádny pom. zam., částka se nenatře nikam
            }

            // Decimal division without rounding: 100 over 3 gives 33.333..., so the shares are not
            // rounded the way _zapissortimentic rounds them.
            decimal castkaKRozpocteni = castka / ((decimal) countPomZamFinal);

            foreach(Tuple<string, int> ss in osCislaZeSablon)
            {
                using (IDataReader reader2 = SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom from pt_s_" + ss.Item1
                    + " where " + where + "  and potvrzeno=1", par))
                {
                    while (reader2.Read())
                    {
                        decimal os_cislo = GetNullOrData.GetDecimal(reader2, 0, 0);
                        // A null cislo_pom is read as -1 and passed on as if it were set.
                        short cislo_pom = GetNullOrData.GetInt16(reader2, 1, -1);
                        
                        // Sablona is taken from the file name, not from the table where the row
                        // was found.
                        ImportDataProPolozku(new SablonaPTCollection.PolozkaDataProImportModel()
                            {
                                Obdobi = obdobi,
                                Sablona = fatr.Sablona,
                                Polozka = "osohsrazky",
                                Duvod = "Pojistná událost",
                                OsCislo = os_cislo,
                                CisloPom = cislo_pom,
                                Castka = castkaKRozpocteni,
                                NazevImportu = fatr.NazevImportu,
                                Davka = (short)fatr.Davka,
                                File = fatr.FileName,
                                User = user
                            });
                    }
                }
            }
        }

        /// <summary>
        /// zpracuje import v režimu 'ID_PRACMIST - PREMIE - OBRAT'
        /// úprava stávajízího, kdy se řádkovalo v odměnách (typický scénář, když se objem rozepisuje na pozice)
        /// v tomto kódu se připraví kód, kdy je dána pouze struktura na 1 pm na 1 pozici (objem je podmínkou, ale nepovinný)
        /// </summary>
        /// <param name="fatr"></param>
        private void _nacist_prem_tabulku(FileNameAtributy fatr)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;
            string cis_pmist_used = string.Empty;
            decimal? os_cislo_used = null;

            if (fatr.Varianta.ReferencniPolozkaPremTabulky == ReferencniPolozkaEnum.CisloPM)
            {
                cis_pmist_used = XlsDokument.WorkSheetActive.Range["B4"].Value;
                PremTabulkaPT.Delete(cis_pmist_used);
            }
            else if(fatr.Varianta.ReferencniPolozkaPremTabulky == ReferencniPolozkaEnum.OsCislo)
            {
                // Convert.ToDecimal throws when B3 is not numeric, before the delete runs.
                os_cislo_used = Convert.ToDecimal(XlsDokument.WorkSheetActive.Range["B3"].Value);
                PremTabulkaPT.Delete(os_cislo_used.Value);
            }

            while (true)
            {
                // The variable named os_cislo holds the column C value, which is stored as obrat
                // in the event data and in the inserted table row.
                decimal? os_cislo = 0;

                if (!decimal.TryParse(XlsDokument.WorkSheetActive.Range[string.Format("C{0}", rowIndex)].Value, out decimal os_cislo1))
                {
                    break;
                }

                os_cislo = os_cislo1;

                decimal? castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("D{0}", rowIndex)].Value);

                // An obrat without a premie stops the file with an exception, after the old table
                // has already been deleted.
                if (!castka.HasValue)
                {
                    throw new Exception(string.Format("Pole pro obrat v souboru: {0} je vyplněno, ale prémie je nevyplněna. Řádek: {1}", fatr.FilePath, rowIndex));
                }

                ImportPTOdmenyProcessOneArgs arg0 = new ImportPTOdmenyProcessOneArgs()
                {
                    Data = new ImportovanaPolozka()
                    {
                        Radek = rowIndex,
                        Obrat = os_cislo.Value,
                        Castka = castka.Value,
                        FileName = fatr.FilePath
                    }
                };
                OnProcessOneStarted(this, arg0);

                if (fatr.Varianta.ReferencniPolozkaPremTabulky == ReferencniPolozkaEnum.CisloPM)
                {
                    PremTabulkaPT.Insert(cis_pmist_used, os_cislo.Value, castka.Value, fatr.Sablona, fatr.FileName, obdobi);
                }
                else if (fatr.Varianta.ReferencniPolozkaPremTabulky == ReferencniPolozkaEnum.OsCislo)
                {
                    PremTabulkaPT.Insert(os_cislo_used.Value, os_cislo.Value, castka.Value, fatr.Sablona, fatr.FileName, obdobi);
                }

                OnProcessOneCompleted(this, arg0);

                rowIndex++;
            }


            // Recalculation by name: PRODUKT uses "fakturace", PROJEKT, IS and ORR use
            // "obratpokorekci" by os_cislo, VO uses "obratpokorekci" by cis_pracmist, and IC uses
            // "obratcelkem" by cis_pracmist. If the header kind does not match what the name
            // requires, nothing is recalculated.
            if (fatr.NazevImportu == "PRODUKT-PREMIOVA-TABULKA" && os_cislo_used.HasValue)
            {
                // fatr.Sablona was already title-cased or had its plus replaced in _parseFileName,
                // and SablonaPT.Create turns it into the table name.
                string vcom_s = SablonaPT.Create(fatr.Sablona).TableName;
                PrepocetPremTabulka(os_cislo_used.Value, vcom_s, "fakturace", "premie", obdobi);
            }
            else if ((fatr.NazevImportu == "PROJEKT-PREMIOVA-TABULKA" || fatr.NazevImportu == "IS-PREMIOVA-TABULKA") && os_cislo_used.HasValue)
            {
                string vcom_s = SablonaPT.Create(fatr.Sablona).TableName;
                PrepocetPremTabulka(os_cislo_used.Value, vcom_s, "obratpokorekci", "premie", obdobi);
            }
            else if (fatr.NazevImportu == "VO-PREMIOVA-TABULKA" && !string.IsNullOrEmpty(cis_pmist_used))
            {
                string vcom_s = SablonaPT.Create(fatr.Sablona).TableName;
                PrepocetPremTabulkaPodleCisPM(cis_pmist_used, vcom_s, "obratpokorekci", "premie", obdobi);
            }
            else if (fatr.NazevImportu == "IC-PREMIOVA-TABULKA" && !string.IsNullOrEmpty(cis_pmist_used))
            {
                string vcom_s = SablonaPT.Create(fatr.Sablona).TableName;
                PrepocetPremTabulkaPodleCisPM(cis_pmist_used, vcom_s, "obratcelkem", "premie", obdobi);
            }
            else if (fatr.NazevImportu == "ORR-PREMIOVA-TABULKA" && os_cislo_used.HasValue)
            {
                string vcom_s = SablonaPT.Create(fatr.Sablona).TableName;
                PrepocetPremTabulka(os_cislo_used.Value, vcom_s, "obratpokorekci", "premie", obdobi);
            }
        }

        /// <summary>
        /// Reads one row per entry until column A is empty: A is the kmen_str and B the required
        /// amount, which _zapissortimentic spreads over the pt_s_ic rows.
        /// </summary>
        private void _nacist_sortiment_ic(FileNameAtributy fatr)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal? castka = 0;

                string stredisko = XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value;

                if (string.IsNullOrEmpty(stredisko))
                {
                    break;
                }               

                castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("B{0}", rowIndex)].Value);

                if (!castka.HasValue)
                {
                    throw new Exception(string.Format("Pole pro částku v souboru: {0} na řádku: {1} a sloupci B nevyplněno", fatr.FilePath, rowIndex));
                }

                ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                {
                    Data = new ImportovanaPolozka()
                    {
                        Radek = rowIndex,
                        KmenStr = stredisko,
                        Polozka = "mimorodmena340b",
                        Castka = castka.Value,
                        FileName = fatr.FilePath
                    }
                };
                OnProcessOneStarted(this, arg1);

                _zapissortimentic(stredisko, castka.Value, fatr);

                OnProcessOneCompleted(this, arg1);

                rowIndex++;
            }
        }

        /// <summary>
        /// Counts the pt_s_ic rows with potvrzeno=1 for the kmen_str and period, divides the amount
        /// by that count, and rounds with Funkce.RoundPolozku. Each row gets "mimorodmena340b" with
        /// the reason "MOD z prodeje". For example, 1000 over 3 rows gives 333.33... before
        /// rounding, so the written total can differ from 1000.
        /// </summary>
        private void _zapissortimentic(string stred, decimal castka_k_rozpoctu, FileNameAtributy fatr)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("stred", DbType.String, stred),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            // The int count is stored in a decimal, so the division below is decimal division and
            // not integer division.
            decimal count_pomzam = SqlPrikaz.ExecuteScalar<int>("select count(*) from pt_s_ic " +
                " where kmen_str = @stred and datum = @datum and potvrzeno=1", ref par);

            // With no matching rows nothing is written and the amount is dropped without error.
            if (count_pomzam > 0)
            {
                //aby se neřeklo o haléře, necháme to zaokr. na č. (tak, jak to smí i v exceli zaokrouhlit význath ='polozka_1'
                decimal castka_k_rozno = castka_k_rozpoctu / count_pomzam;
                castka_k_rozno = Funkce.RoundPolozku(castka_k_rozno);

                using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom from pt_s_ic " +
                    " where kmen_str = @stred and datum = @datum and potvrzeno=1", par))
                {
                    while (reader.Read())
                    {
                        decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                        short cislo_pom = GetNullOrData.GetInt16(reader, 1, -1);

                        ImportDataProPolozku(new SablonaPTCollection.PolozkaDataProImportModel()
                        {
                            Obdobi = obdobi,
                            Sablona = fatr.Sablona,
                            Polozka = "mimorodmena340b",
                            Duvod = "MOD z prodeje",
                            OsCislo = os_cislo,
                            CisloPom = cislo_pom,
                            Castka = castka_k_rozno,
                            NazevImportu = fatr.NazevImportu,
                            Davka = (short)fatr.Davka,
                            File = fatr.FileName,
                            User = user
                        });
                    }
                }
            }
        }

        /// <summary>
        /// metoda zpracovává hlavičku dat při inputu obsahujícího více os. čísel pod jednou hlavičkou (AOsCisloB + data pro vyltraci)
        /// </summary>
        /// <param name="fatr"></param>
        private void _nacist_AOsCisloBFData(FileNameAtributy fatr)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal? castka = 0;

                string stredisko = XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value;

                if (string.IsNullOrEmpty(stredisko))
                {
                    break;
                }
                // Character codes 66 to 70 are 'B' to 'F', giving five columns in left-to-right
                // order.
                foreach (char capitalChar in Enumerable.Range(66, 5).Select(i => (char)i).ToArray())
                {
                    string polozka = string.Empty;

                    if (capitalChar == 'B')
                    {
                        polozka = "obrat";
                    }
                    else if (capitalChar == 'C')
                    {
                        polozka = "vyvozy";
                    }
                    else if (capitalChar == 'D')
                    {
                        polozka = "prodejniobjednavky";
                    }
                    else if (capitalChar == 'E')
                    {
                        polozka = "obratpohledavky";
                    }
                    else if (capitalChar == 'F')
                    {
                        polozka = "pohledavkyvsminobd";
                    }

                    castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("{0}{1}", capitalChar, rowIndex)].Value);

                    // Every one of the five columns is required; one empty cell stops the whole
                    // file.
                    if (!castka.HasValue)
                    {
                        throw new Exception(string.Format("Pole pro částku v souboru: {0} na řádku: {1} a sloupci {2} nevyplněno", fatr.FilePath, rowIndex, capitalChar));
                    }

                    ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            KmenStr = stredisko,
                            Polozka = polozka,
                            Castka = castka.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg1);

                    _zapispremie(stredisko, polozka, castka.Value, fatr);

                    OnProcessOneCompleted(this, arg1);
                }

                // Only IC-PREMIE recalculates, per kmen_str, against pt_s_ic, after all five
                // values of the block have been written.
                if (fatr.NazevImportu == "IC-PREMIE")
                {
                    PrepocetPremTabulka(stredisko, "pt_s_ic", "obratcelkem", "premie", obdobi);
                }

                rowIndex = rowIndex + 4;
            }
        }

        /// <summary>
        /// Same four-row block stepping, but column A is an os_cislo and the reading stops at the
        /// first non-numeric A. B to E map to "obratpredkorekci", "prodejniobjednavky",
        /// "pohledavky" and "obratpokorekci". After each block the table-based value is
        /// recalculated from "obratpokorekci" for that os_cislo.
        /// </summary>
        private void _nacist_AOsCisloBEData_premie_oz(FileNameAtributy fatr)
        {
            // The table name is resolved once, before the loop, because it depends only on the
            // file.
            string sablona = SablonaPT.Create(fatr.Sablona).TableName;
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal? castka = 0;

                if (!decimal.TryParse(XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value, out decimal os_cislo))
                {
                    break;
                }

                // Codes 66 to 69 cover columns B to E, one fewer than the kmen_str variants.
                foreach (char capitalChar in Enumerable.Range(66, 4).Select(i => (char)i).ToArray())
                {
                    string polozka = string.Empty;

                    if (capitalChar == 'B')
                    {
                        polozka = "obratpredkorekci";
                    }
                    else if (capitalChar == 'C')
                    {
                        polozka = "prodejniobjednavky";
                    }
                    else if (capitalChar == 'D')
                    {
                        polozka = "pohledavky";
                    }
                    else if (capitalChar == 'E')
                    {
                        polozka = "obratpokorekci";
                    }

                    castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("{0}{1}", capitalChar, rowIndex)].Value);

                    if (!castka.HasValue)
                    {
                        throw new Exception(string.Format("Pole pro částku v souboru: {0} na řádku: {1} a sloupci {2} nevyplněno", fatr.FilePath, rowIndex, capitalChar));
                    }

                    ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            OsCislo = os_cislo,
                            Polozka = polozka,
                            Castka = castka.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg1);

                    _zapispremie(os_cislo, polozka, castka.Value, fatr);

                    OnProcessOneCompleted(this, arg1);
                }
                                
                // Runs after all four values are written, so the recalculation reads the
                // "obratpokorekci" value just imported.
                PrepocetPremTabulka(os_cislo, sablona, "obratpokorekci", "premie", obdobi);

                rowIndex = rowIndex + 4;
            }
        }

        /// <summary>
        /// Kmen_str blocks four rows apart with five columns. B to F map to "obratpredkorekci",
        /// "pohledavky", "prodejniobjednavky", "vyvozy" and "obratpokorekci", an order different
        /// from _nacist_AOsCisloBFData. Each block then recalculates "premie" for the kmen_str
        /// through its cis_pracmist.
        /// </summary>
        private void _nacist_AOsCisloBFData_VO(FileNameAtributy fatr)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal? castka = 0;

                string stredisko = XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value;

                if (string.IsNullOrEmpty(stredisko))
                {
                    break;
                }
                foreach (char capitalChar in Enumerable.Range(66, 5).Select(i => (char)i).ToArray())
                {
                    string polozka = string.Empty;

                    if (capitalChar == 'B')
                    {
                        polozka = "obratpredkorekci";
                    }
                    else if (capitalChar == 'C')
                    {
                        polozka = "pohledavky";
                    }
                    else if (capitalChar == 'D')
                    {
                        polozka = "prodejniobjednavky";
                    }
                    else if (capitalChar == 'E')
                    {
                        polozka = "vyvozy";
                    }
                    else if (capitalChar == 'F')
                    {
                        polozka = "obratpokorekci";
                    }
                    
                    castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("{0}{1}", capitalChar, rowIndex)].Value);

                    if (!castka.HasValue)
                    {
                        throw new Exception(string.Format("Pole pro částku v souboru: {0} na řádku: {1} a sloupci {2} nevyplněno", fatr.FilePath, rowIndex, capitalChar));
                    }

                    ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            KmenStr = stredisko,
                            Polozka = polozka,
                            Castka = castka.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg1);

                    _zapispremie(stredisko, polozka, castka.Value, fatr);

                    OnProcessOneCompleted(this, arg1);
                }

                // Resolved inside the loop, once per block, although the value depends only on the
                // file.
                string sablona = SablonaPT.Create(fatr.Sablona).TableName;
                PrepocetPremTabulka(stredisko, sablona, "obratpokorekci", "premie", obdobi);

                rowIndex = rowIndex + 4;
            }
        }

        /// <summary>
        /// Same column mapping, stepping and recalculation as _nacist_AOsCisloBEData_premie_oz.
        /// </summary>
        private void _nacist_AOsCisloBEData_premie_is(FileNameAtributy fatr)
        {
            string sablona = SablonaPT.Create(fatr.Sablona).TableName;
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            while (true)
            {
                decimal? castka = 0;

                if (!decimal.TryParse(XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value, out decimal os_cislo))
                {
                    break;
                }

                foreach (char capitalChar in Enumerable.Range(66, 4).Select(i => (char)i).ToArray())
                {
                    string polozka = string.Empty;

                    if (capitalChar == 'B')
                    {
                        polozka = "obratpredkorekci";
                    }
                    else if (capitalChar == 'C')
                    {
                        polozka = "prodejniobjednavky";
                    }
                    else if (capitalChar == 'D')
                    {
                        polozka = "pohledavky";
                    }
                    else if (capitalChar == 'E')
                    {
                        polozka = "obratpokorekci";
                    }

                    castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("{0}{1}", capitalChar, rowIndex)].Value);

                    if (!castka.HasValue)
                    {
                        throw new Exception(string.Format("Pole pro částku v souboru: {0} na řádku: {1} a sloupci {2} nevyplněno", fatr.FilePath, rowIndex, capitalChar));
                    }

                    ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            OsCislo = os_cislo,
                            Polozka = polozka,
                            Castka = castka.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg1);

                    _zapispremie(os_cislo, polozka, castka.Value, fatr);

                    OnProcessOneCompleted(this, arg1);
                }

                PrepocetPremTabulka(os_cislo, sablona, "obratpokorekci", "premie", obdobi);

                rowIndex = rowIndex + 4;
            }
        }

        /// <summary>
        /// Writes the full amount to every row of pt_s_&lt;sablona&gt; with potvrzeno=1 for the
        /// kmen_str and period. cislo_pom and faze are passed along, so DoplnCisloPomAIdPoz keeps
        /// them and only looks up id_poz.
        /// </summary>
        private void _zapispremie(string stred, string polozka, decimal castka, FileNameAtributy fatr)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("stred", DbType.String, stred),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader("select os_cislo, cislo_pom, faze from pt_s_" 
                + fatr.Sablona.ToLower() + " where kmen_str = @stred and datum = @datum and potvrzeno=1", par))
            {
                while (reader.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(reader, 0, 0);
                    short cislo_pom = GetNullOrData.GetInt16(reader, 1, -1);
                    // A null faze becomes -1, which still counts as set in the checks of
                    // DoplnCisloPomAIdPoz.
                    short faze = GetNullOrData.GetInt16(reader, 2, -1);

                    ImportDataProPolozku(new SablonaPTCollection.PolozkaDataProImportModel()
                    {
                        Obdobi = obdobi,
                        Sablona = fatr.Sablona,
                        Polozka = polozka,
                        OsCislo = os_cislo,
                        CisloPom = cislo_pom,
                        Castka = castka,
                        NazevImportu = fatr.NazevImportu,
                        Davka = (short)fatr.Davka,
                        File = fatr.FileName,
                        User = user,
                        Faze = faze
                    });
                }
            }
        }

        /// <summary>
        /// Uses only the first row with potvrzeno=1 for the os_cislo and period. When no such row
        /// exists, nothing is written and no error is raised.
        /// </summary>
        private void _zapispremie(decimal os_cislo, string polozka, decimal castka, FileNameAtributy fatr)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.String, os_cislo),
                new VelmeZo("datum", DbType.Date, obdobi)
            };

            //naplnit osobním číslem
            using (IDataReader reader = SqlPrikaz.ExecuteReader("select cislo_pom, faze from pt_s_" + fatr.Sablona.ToLower()
                + " where os_cislo = @os_cislo and datum = @datum and potvrzeno=1", par))
            {
                if(reader.Read())
                {
                    short cislo_pom = GetNullOrData.GetInt16(reader, 0, -1);
                    short faze = GetNullOrData.GetInt16(reader, 1, -1);

                    ImportDataProPolozku(new SablonaPTCollection.PolozkaDataProImportModel()
                    {
                        Obdobi = obdobi,
                        Sablona = fatr.Sablona,
                        Polozka = polozka,
                        OsCislo = os_cislo,
                        CisloPom = cislo_pom,
                        Castka = castka,
                        NazevImportu = fatr.NazevImportu,
                        Davka = (short)fatr.Davka,
                        File = fatr.FileName,
                        User = user,
                        Faze = faze
                    });
                }
            }
        }

        /// <summary>
        /// Reads rows until column A is not a decimal. A is the os_cislo and B the amount; rows
        /// without an amount are skipped. The reason comes from column C when vcetne_duvodu is set,
        /// otherwise from the reason derived from the file name. Rows are stepped by MultipleRow.
        /// </summary>
        private void _nacist_SloupceAOsCisloBData(FileNameAtributy fatr, bool vcetne_duvodu)
        {
            int rowIndex = fatr.Varianta.ZpracovavatOdRadku;

            // A MultipleRow of 0 would re-read the same row forever, so both null and 0 become a
            // step of 1.
            int jump = fatr.Varianta?.MultipleRow ?? 1;

            if (jump == 0)
                jump = 1;

            while (true)
            {
                string duvod = null;
                decimal os_cislo = 0;
                
                if (!decimal.TryParse(XlsDokument.WorkSheetActive.Range[string.Format("A{0}", rowIndex)].Value, out decimal os_cislo0))
                {
                    break;
                }

                os_cislo = os_cislo0;

                decimal? castka = F_String.StrDecNum(XlsDokument.WorkSheetActive.Range[string.Format("B{0}", rowIndex)].Value);

                if (castka.HasValue)
                {
                    if (vcetne_duvodu)
                    {
                        duvod = XlsDokument.WorkSheetActive.Range[string.Format("C{0}", rowIndex)].Value;
                        // After trimming, a blank reason becomes null, so empty cells store no
                        // text.
                        duvod = duvod.SafeTrim();
                        if (duvod == "")
                        {
                            duvod = null;
                        }
                    }
                    else if (fatr.Duvod != null)
                    {
                        duvod = fatr.Duvod;
                    }

                    ImportPTOdmenyProcessOneArgs arg1 = new ImportPTOdmenyProcessOneArgs()
                    {
                        Data = new ImportovanaPolozka()
                        {
                            Radek = rowIndex,
                            OsCislo = os_cislo,
                            Castka = castka.Value,
                            FileName = fatr.FilePath
                        }
                    };
                    OnProcessOneStarted(this, arg1);

                    // Polozka is not set here; ImportDataProPolozku derives it from the import
                    // name.
                    _zapis(os_cislo, castka.Value, duvod, fatr);

                    OnProcessOneCompleted(this, arg1);
                }

                rowIndex = rowIndex + jump;
            }
        }

        /// <summary>
        /// Shared by the readers here and by outside callers. It derives a missing Polozka from
        /// NazevImportu, fills the row references from the template tables, then inserts one
        /// pt_s_porizovani record with source import.
        /// </summary>
        public static void ImportDataProPolozku(SablonaPTCollection.PolozkaDataProImportModel data)
        {
            ImportDataProPolozkuPriprava(ref data);

            str_pt_s_porizovani strm = new str_pt_s_porizovani(data);

            pt_s_porizovani.DbInsert(pt_s_porizovani_zdroj.import, strm);
        }

        /// <summary>
        /// The two fill steps are independent, and both change the model through ref.
        /// </summary>
        public static void ImportDataProPolozkuPriprava(ref SablonaPTCollection.PolozkaDataProImportModel data)
        {
            DoplnPolozkuZNazvuImportu(ref data);
            DoplnCisloPomAIdPoz(ref data);
        }

        /// <summary>
        /// Fills Polozka only when it is empty, using a fixed map from import name to item. MOD
        /// depends on the sign: a positive amount becomes "mimorodmena340b", and a negative one
        /// becomes "osohsrazky" with its absolute value, so -250 is stored as 250. An amount of 0
        /// leaves Polozka empty. Any name not listed throws, so a new import name needs an entry
        /// here unless its caller sets Polozka itself.
        /// </summary>
        public static void DoplnPolozkuZNazvuImportu(ref SablonaPTCollection.PolozkaDataProImportModel data)
        {
            if (string.IsNullOrEmpty(data.Polozka))
            {
                if (data.NazevImportu == "KS-DOPRODEJ")
                {
                    data.Polozka = "doprodej";
                }
                else if (data.NazevImportu == "KS-OUTLET")
                {
                    data.Polozka = "prodejoutlet";
                }
                else if (data.NazevImportu == "KS-SORTIMENT")
                {
                    data.Polozka = "podporasortimentu";
                }
                else if (data.NazevImportu == "KS-SRAZKY")
                {
                    data.Polozka = "motivaceprodobjednavky";
                }
                else if (data.NazevImportu == "KS-VYNOS")
                {
                    data.Polozka = "vynos";
                }
                else if (data.NazevImportu == "KS-VYPRODEJ")
                {
                    data.Polozka = "vyprodej";
                }
                else if (data.NazevImportu == "BEZNEMOC")
                {
                    data.Polozka = "beznemoc";
                }
                else if (data.NazevImportu == "INVENTURY")
                {
                    data.Polozka = "inventury";
                }
                else if (data.NazevImportu == "INVENTURY-SRAZKY")
                {
                    data.Polozka = "osohsrazky";
                }
                else if (data.NazevImportu == "MOD")
                {
                    // The amount is changed only on the negative branch, because "osohsrazky"
                    // entries are stored as positive values.
                    if (data.Castka > 0)
                    {
                        data.Polozka = "mimorodmena340b";
                    }
                    else if (data.Castka < 0)
                    {
                        data.Polozka = "osohsrazky";
                        data.Castka = Math.Abs(data.Castka.Value);
                    }
                }
                else if (data.NazevImportu == "NAMATKOVE-INVENTURY" || data.NazevImportu == "OSOH" || data.NazevImportu == "ZAMENY-SRAZKY")
                {
                    data.Polozka = "osohsrazky";
                }
                else if (data.NazevImportu == "ZAMENY")
                {
                    data.Polozka = "mimorodmena340b";
                }
                else if (data.NazevImportu == "KM")
                {
                    data.Polozka = "osohsrazky";
                }
                else if (data.NazevImportu == "ORR-PREMIE")
                {
                    data.Polozka = "obratpokorekci";
                }
                else if (data.NazevImportu == "RMKS-PREMIE")
                {
                    data.Polozka = "obratdleid";
                }
                else if (data.NazevImportu == "CILOVE-ODMENY")
                {
                    data.Polozka = "ciloveodmeny";
                }
                else
                    throw new Exception("Neznámý název importu");                
            }
        }

        /// <summary>
        /// Finds cislo_pom, id_poz, faze and, when missing, the template for data.OsCislo in the
        /// period. With a template name, one table is queried; otherwise every template is united
        /// into one query. Only the first row read is used, and only fields still unset are filled.
        /// </summary>
        public static void DoplnCisloPomAIdPoz(ref SablonaPTCollection.PolozkaDataProImportModel data)
        {
            //zde nelze vabo pustit s cislo_pom, i když by to bylo rychlejší, protože je potřeba mít aktuální data
            //takže nutně tahám aktuální id s cislo_pom, aby se vše modifikovalo v DBC

            //pokud je naplněno obě id, předpokládám, že je vyplněna i datasource
            //pokud je naplněno id_pracmist použít jeho (vazba id_poz k cislo_pom, null pak zajistí obecná inject metoda)
            //pokud není naplněno id ani id_pracmist, je naplněno os_cislo a půjde se přes něj pro (vazba id_poz k cislo_pom)

            if (data.IdPoz > 0 && !string.IsNullOrEmpty(data.Sablona))
            { //někde jsou děvčata předzpracována, takže je není důvod je tahat z dbc
                //doplnit pak ale ještě cislo_pom
                return;
            }

            // Without an os_cislo there is nothing to search by, so the model cannot be completed.
            if (!data.OsCislo.HasValue)
            {
                throw new Exception("Nelze určit id_poz a cislo_pom není poskytnuto os_cislo");
            }

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, data.OsCislo),
                new VelmeZo("datum", DbType.Date, data.Obdobi)
            };

            string vcom_s = string.Empty;
            
            if (!string.IsNullOrEmpty(data.Sablona))
            { //není-li obsažen název šablony, zproblkukuji v celé db
                // The constant null column keeps the same four columns as the union form, so the
                // reader indices below hold for both queries.
                vcom_s = "select cislo_pom, id_poz, faze, null as sablona from pt_s_" + data.Sablona.ToLower()
                                + " where os_cislo=@os_cislo and datum=@datum";
            }
            else
            {
                SablonaPTCollection nazevSablony = new SablonaPTCollection();

                for(int i = 0; i < nazevSablony.Count; i++)
                {
                    // Each part tags its rows with the template NameId, while the table is named
                    // by NameIdDb; parts are joined with union, and no separator follows the last
                    // one.
                    vcom_s = vcom_s + "select cislo_pom, id_poz, faze, '" + nazevSablony[i].NameId + "' as sablona from pt_s_" + nazevSablony[i].NameIdDb
                                + " where os_cislo=@os_cislo and datum=@datum ";

                    if(i < nazevSablony.Count - 1)
                    {
                        vcom_s = vcom_s + " union ";
                    }
                }
            }
            
            using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
            {
                // With several matching rows, whichever the database returns first decides, since
                // the query has no ordering.
                if (reader.Read())
                {
                    // Null columns are read as -1, -1 and 0, and these still count as set, so the
                    // check below fails only when no row was read at all.
                    short cislo_pom = GetNullOrData.GetInt16(reader, 0, -1);
                    int id_poz = GetNullOrData.GetInt32(reader, 1, -1);
                    short faze = GetNullOrData.GetInt16(reader, 2, 0);
                    string nazevSablony = GetNullOrData.GetString(reader, 3);

                    // A template found by the union query is kept only when the caller gave none.
                    if(nazevSablony != null && string.IsNullOrEmpty(data.Sablona))
                    {
                        data.Sablona = nazevSablony;
                    }

                    if (!data.CisloPom.HasValue)
                    {
                        data.CisloPom = cislo_pom;
                    }

                    if (data.IdPoz == null)
                    {
                        data.IdPoz = id_poz;
                    }

                    if (!data.Faze.HasValue)
                    {
                        data.Faze = faze;
                    }
                }
            }

            // Throws when a required field is still unset, which here means the os_cislo has no
            // row in the period and the caller did not supply the fields.
            if (!data.CisloPom.HasValue || data.IdPoz == null || !data.Faze.HasValue)
            {
                throw new Exception("V inicializovaných datech nenalezen záznam pro os. číslo: " + data.OsCislo.ToString());
            }
        }

        /// <summary>
        /// Rejects a template name not present in SablonyAll; an empty name passes and lets
        /// DoplnCisloPomAIdPoz search all templates. The model is built without Polozka, so the
        /// item always comes from the import name. For RMKS-PREMIE the insert is followed by
        /// recalculating "premievypoc" from "obratdleid" in pt_s_rmks for the same os_cislo.
        /// </summary>
        private void _zapis(decimal os_cislo, decimal castka, string duvod, FileNameAtributy fatr)
        {
            if (!string.IsNullOrEmpty(fatr.Sablona) && SablonyAll.Where(aa => aa.NameId == fatr.Sablona).Count() == 0)
            {
                throw new Exception("Nenalezena šablona s názvem " + fatr.Sablona);
            }

            SablonaPTCollection.PolozkaDataProImportModel model = new SablonaPTCollection.PolozkaDataProImportModel()
            {
                Obdobi = obdobi,
                Sablona = fatr.Sablona,
                OsCislo = os_cislo,
                Castka = castka,
                Duvod = duvod,
                NazevImportu = fatr.NazevImportu,
                Davka = (short)fatr.Davka,
                File = fatr.FileName,
                User = user
            };

            ImportDataProPolozku(model);

            if(model.NazevImportu == "RMKS-PREMIE")
            {
                PrepocetPremTabulka(os_cislo, "pt_s_rmks", "obratdleid", "premievypoc", obdobi);
            }
        }

        /// <summary>
        /// Splits the name without its extension on '_' into exactly four parts: template, import
        /// name, kmen_str and batch number. For example, "VO_VO-PREMIOVA-TABULKA_100_1.xlsx" gives
        /// Sablona "VO", NazevImportu "VO-PREMIOVA-TABULKA", Stredisko "100" and Davka 1.
        /// </summary>
        private FileNameAtributy _parseFileName(string f)
        {
            string fileName = Path.GetFileName(f);
            string fn = Path.GetFileNameWithoutExtension(f);

            var parts = fn.Split('_');

            //struktura je VARTIANTA_NAZEV FIRMY_STREDISKO_DAVKA-STREDISKA

            if (parts.Length != 4)
            {
                throw new Exception("Neplatný název souboru " + fn + ". Název musí obsahovat 4 položky oddělovačem je podtržítko");
            }

            int? davka = null;

            // A non-numeric fourth part leaves Davka null rather than throwing here.
            if (int.TryParse(parts[3], out int davka_int))
            {
                davka = davka_int;
            }

            string ni = parts[1];

            string duvod = null;

            // Only these three import names get a reason from the file name; all others leave
            // Duvod null.
            if (ni == "NAMATKOVE-INVENTURY")
            {
                duvod = "Námatková inventura";
            }
            else if (ni == "ZAMENY" || ni == "ZAMENY-SRAZKY")
            {
                duvod = "Úmyslné záměny";
            }
            else if (ni == "INVENTURY-SRAZKY")
            {
                duvod = "Inventury";
            }

            // "PRODUKT" and "PROJEKT" become "Produkt" and "Projekt" through lower-casing and then
            // ToTitleCase in the current culture. "ORR+ROR" becomes "ORR_ROR", a name that cannot
            // be written directly because '_' separates the parts of the file name.
            if (parts[0] == "PRODUKT" || parts[0] == "PROJEKT")
            {
                TextInfo ti = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
                parts[0] = ti.ToTitleCase(parts[0].ToLower());
            }
            else if(parts[0] == "ORR+ROR")
            {
                parts[0] = parts[0].Replace("+", "_");
            }

            return new FileNameAtributy()
            {
                Sablona = parts[0],
                NazevImportu = ni,
                Duvod = duvod,
                Stredisko = parts[2],
                Davka = davka,
                FilePath = f,
                FileName = fileName
            };
        }

        /// <summary>
        /// Collects the id_poz values touched between one second before ImportStarted and
        /// ImportEnded. They come from pt_prem_tabulka entries matched through cis_pracmist or
        /// os_cislo, and from pt_s_porizovani rows with potvrzeno=1 and a file name. Rows stamped
        /// in that window by other runs are included too. The result is grouped per id_poz and sent
        /// as an IMPORT notification.
        /// </summary>
        protected void OdeslatNotifikace()
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZo("start", DbType.String, F_DateTime.DateTimeToString17(ImportStarted.AddSeconds(-1))),
                new VelmeZo("konec", DbType.String, F_DateTime.DateTimeToString17(ImportEnded)),
                new VelmeZoDatum(obdobi)
            };

            //je vazba na pouzte proto, aby bylo u noti dohledáno přiřezeno střed,
            //nelze na jedno postačit jen z workfl_jednotka (převislé po sobě zpobrazit nelze spolehlivě)
            string vcom_s =
                        "select distinct S.id_poz, P.imp_soubor " +
                        " from pt_prem_tabulka P, v_pt_sablony S, prac_mist M " +
                        " where P.cis_pracmist = M.cis_pracmist " +
                        " and M.id_pracmist = S.id_pracmist " +
                        " and S.datum=@datum " +
                        " and P.datum_cas between @start and @konec " +
                        " union " +
                        "select distinct S.id_poz, P.imp_soubor " +
                        " from pt_prem_tabulka P, v_pt_sablony S " +
                        " where P.os_cislo = S.os_cislo " +
                        " and S.datum=@datum " +
                        " and P.datum_cas between @start and @konec " +
                        " union " +
                        "select id_poz, imp_soubor " +
                        " from pt_s_porizovani " +
                        " where datum_cas between @start and @konec and imp_soubor is not null and potvrzeno = 1";

            List<Tuple<int, string>> importovano = new List<Tuple<int, string>>();

            // A null id_poz becomes 0 and a null file name becomes an empty string, which the
            // three-underscore filter below then excludes.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(vcom_s, par))
            {
                while (reader.Read())
                {
                    importovano.Add(
                        new Tuple<int, string>(GetNullOrData.GetInt32(reader, 0, 0), 
                                           GetNullOrData.GetString(reader, 1, "")));
                }
            }

            //pro vetší specifikaci se pro navolávání parametrů v indexu ukládá proměnný výpis (připisuje se jméno doplňku)
            //tj. je třeba rozdělit u 3 dílkového jména dokumentu jméno nazad a defakto to odsekrolovat
            var komponenty = importovano.GroupBy(aa => aa.Item1).
                                         ToDictionary
                                         (
                                          aa => aa.Key, aa => string.Join(",",
                                          importovano.Where(a => a.Item1 == aa.Key).
                                                        Where(bb => bb.Item2.Count(c => c == '_') == 3).
                                                        Select(t => t.Item2.Split('_')[1]).Distinct())
                                         );

            //metoda zaručuje podvolání správných střed pro danné pozice v agendě.
            List<Str_workfl_proc> ws = new List<Str_workfl_proc>();

            // One workflow structure per id_poz in the dictionary, built by
            // NaplnStrukturuPodleIdPoz with false as its second argument.
            ws.AddRange(komponenty.Select(aa => Pozadavky.workfl_proc.NaplnStrukturuPodleIdPoz(aa.Key, false))); //u základní vers. odm. je unik.
            
            NotifikacePT notifikace = new NotifikacePT(obdobi, TypNotifikacePT.IMPORT, "Proběhl import souborů");

            // Receives the workflow structures and the id_poz-to-names dictionary together, so
            // each notification can list the imports that touched it.
            notifikace.PrepareAndSend(ws, komponenty);
        }

        /// <summary>
        /// Delegate types of the events above; all of them pass the sender and an argument object,
        /// and only the OneError variant takes its arguments by ref.
        /// </summary>
        public delegate void ImportPTOdmenyProcessCompleted(object sender, ImportPTOdmenyProcessCompletedArgs args);
        public delegate void ImportPTOdmenyProcessFileCompleted(object sender, ImportPTOdmenyProcessFileArgs args);
        public delegate void ImportPTOdmenyProcessFileStarted(object sender, ImportPTOdmenyProcessFileArgs args);
        public delegate void ImportPTOdmenyProcessOneCompleted(object sender, ImportPTOdmenyProcessOneArgs args);
        public delegate void ImportPTOdmenyProcessOneError(object sender, ref ImportPTOdmenyProcessOneErrorArgs args);
        public delegate void ImportPTOdmenyProcessOneStarted(object sender, ImportPTOdmenyProcessOneArgs args);
        public delegate void ImportPTOdmenyProcessStarted(object sender, ImportPTOdmenyProcessStartedArgs args);
    }
}
