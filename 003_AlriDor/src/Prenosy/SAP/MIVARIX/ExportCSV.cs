/*
 * Exports data groups for an HR system transfer into semicolon-separated CSV files, written in
 * code page 1250, plus a timestamped log in a target directory given by switch-style strings. The
 * constructor only stores the raw switches; _Initialization parses them on the first call of any
 * public method and fills the lists, period and flags. Export and GetExportPerNumsELDP copy those
 * parsed values into each ExportData object. Export finds every ExportData subclass in the
 * executing assembly by reflection, filters each by group number and its ExportEnabled flag, and
 * writes its DataTable through _ToCSV and _Save. A personal number list built by
 * GetExportPerNumsELDP can be stored with SetCsvELDP, and Export hands it only to group 21.
 */
using Itenso.TimePeriod;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AlriDor.Prenosy.SAP.MIVARIX
{
    /// <summary>
    /// Holds the raw export switches and, after _Initialization, their parsed forms; one instance
    /// uses one log file and one timestamp for everything it writes.
    /// </summary>
    public class ExportCSV
    {
        private string _ePath; // POVINNÝ parametr  /EPATH 
        private string _eGroups; // volitelný parametr /EGROUPS
        private string _ePeriod; // volitelný parametr /EPERIOD
        private string _ePerNums; // volitelný parametr /EPERNUMS
        private string _eStatus; // volitelný parametr /ESTATUS
        private string _eConVal; // volitelný parametr /ECONVAL 
        private string _eCenters; // volitelný paramatr /ECENTERS
        /// <summary>
        /// Taken once in the constructor and reused for the log file name, the report header and
        /// each structure's CasExportu, so all output of one instance carries the same time.
        /// </summary>
        private DateTime _exportDateTime;

        private List<string> _centerList; // střediska
        private List<decimal> _perNumList; // OČ
        private List<String> _statusList;

        private string _paramDescription; // informace o použitých parametrech (pro log)
        private string _logFileName;
        private string _csvELDP; // filtrované OČ z tabulky NEM_VD pro špatnou strukturu dat registrační technické prihlášky ELDP

        /// <summary>
        /// Format for DateTime cells in the CSV: two-digit day and month and a four-digit year,
        /// separated by dots.
        /// </summary>
        private readonly string _dateFormat = "dd.MM.yyyy";
        /// <summary>
        /// The empty string doubles as the not-yet-initialized marker checked at the top of
        /// _Initialization.
        /// </summary>
        private string _exportPath = string.Empty;
        /// <summary>
        /// Default period, kept when /EPERIOD is absent or empty.
        /// </summary>
        private DateTime _period = Globals.AktObdobi;
        /// <summary>
        /// An empty list means no group filter, so Export and GetExportPerNumsELDP accept every
        /// group number.
        /// </summary>
        private List<int> _groupList = new List<int>();
        /// <summary>
        /// Becomes false only when /ECONVAL is exactly "0".
        /// </summary>
        private bool _conVal = true;
        private Encoding _fileEncoding = Encoding.GetEncoding(1250); // CSV soubory budou výstupní ve WIN1250
        /// <summary>
        /// Created in _Initialization only after the target directory is found to exist, which is
        /// why the error paths check it for null.
        /// </summary>
        private Report _report;

        /// <summary>
        /// Only stores the raw strings; no parsing, validation or file access happens until a
        /// public method triggers _Initialization.
        /// </summary>
        public ExportCSV(string aPath, string aGroups, string aPeriod, string aPerNums, string aStatus, string aConVal, string aCenters)
        {
            _ePath = aPath;
            _eGroups = aGroups;
            _ePeriod = aPeriod;
            _ePerNums = aPerNums;
            _eStatus = aStatus;
            _eConVal = aConVal;
            _eCenters = aCenters;
            _exportDateTime = DateTime.Now;
        }

        /// <summary>
        /// Realizuje export všech modulu
        /// </summary>
        public void Export()
        {
            // Called outside the try, so a missing directory or a bad switch value is rethrown by
            // _Initialization before any header line is written.
            _Initialization();

            try
            {
                _report.Write("Export pro VALLETIA SAPHR");
                _report.Write("=====================");
                _report.Write("");

                _report.Write("Čas exportu: " + _exportDateTime.ToString("dd.MM.yyyy HH:mm:ss"));
                _report.Write("");

                _report.Write("Parametry exportu:");
                _report.Write(_paramDescription);

                // GetTypes can throw ReflectionTypeLoadException here, which the outer catch
                // unpacks into its loader messages.
                var expoDataTypes = _FindImplementedGroups<ExportData>();
                foreach (var tp in expoDataTypes)
                {
                    // Each found type needs a public constructor taking the export path and the
                    // log file name; every type is constructed before the group filter is applied.
                    ExportData expoData = (ExportData)Activator.CreateInstance(tp, _exportPath, _logFileName);

                    // With /EGROUPS 3,21 only structures numbered 3 and 21 pass; with no /EGROUPS
                    // every structure passes.
                    if (_groupList.Count <= 0 || _groupList.Contains((int)expoData.CisloSkupiny))
                    {
                        if (expoData.ExportEnabled) // pokud je aktuální datová struktura vyexportována
                        {
                            _report.WriteHeader(string.Format("Exportovaná struktura: {0}-{1}", expoData.CisloSkupiny, expoData.NazevSkupiny), expoData.NazevSouboru);

                            // The personal number, status and center lists are still null here
                            // when their switch was not given.
                            expoData.EOsobniCisla = _perNumList;
                            expoData.EObdobi = _period;
                            expoData.EStatus = _statusList;
                            expoData.EConVal = _conVal;
                            expoData.CasExportu = _exportDateTime;
                            expoData.ECenters = _centerList;
                            if (expoData.CisloSkupiny == 21) // NemVD - ELDP registrační technická přihláška - speciálně filtrované ID pro detailní data přenosu
                            {
                                // Holds whatever SetCsvELDP stored, or null if it was never called
                                // before Export.
                                expoData.CsvELDP = _csvELDP;
                            }

                            try
                            {
                                // An exception from GetData or _Save, such as an IOException when
                                // the CSV already exists, ends only this structure.
                                DataTable dtData = expoData.GetData();
                                _Save(expoData, dtData);
                            }
                            catch (Exception ex) // pokud je zachycena chyba, která ukončuje celou datovou strukturu
                            {
                                _report.Write(ex.Message); // reportujeme a pokračujeme do další struktury
                            }

                            _report.Write("");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (_report != null)
                {
                    _report.Write(ex.Message);
                }

                if (ex is ReflectionTypeLoadException) // pokud je výjimka typu ReflectionTypeLoadException (v případě FindImplementedGroups<T>) - vypisujeme více informací z této chyby
                {
                    ReflectionTypeLoadException exType = (ex as ReflectionTypeLoadException);

                    var exSubItems = exType.LoaderExceptions;
                    if (exSubItems != null)
                    {
                        foreach (Exception item in exSubItems)
                        {
                            _report.Write(item.Message ?? "");
                        }
                    }
                }

                throw ex; // vyvolání stále stejné výjimky
            }
        }

        public string GetExportPerNumsELDP() // filtrování OČ pro konkrétní všechny správné OČ pro registrační technickou přihlášku ELDP
        {
            string result = string.Empty;

            _Initialization();

            var dataAccessObject = new DataGroups.NemVD(_exportPath, _logFileName); // zvolený objekt a typ dědí z abstraktní třídy ExportData, která umožňuje vykovávat metody

            // Následující definici exportních parametru je nutno udělat zde, protože v parametrizačním konstruktoru nejsou načteny (viz tvorba objektu)
            dataAccessObject.EOsobniCisla = _perNumList;
            dataAccessObject.EObdobi = _period;
            dataAccessObject.EStatus = _statusList;
            dataAccessObject.EConVal = _conVal;
            dataAccessObject.CasExportu = _exportDateTime;
            dataAccessObject.ECenters = _centerList;

            // Checked after the object is set up: if /EGROUPS is given without NemVD's group
            // number, the result stays empty.
            if (_groupList.Count > 0 && !_groupList.Contains((int)dataAccessObject.CisloSkupiny))
            {
                return result;
            }

            DataTable dtData = dataAccessObject.GetSpolecnaDataZam();

            if (dtData.Rows.Count > 0)
            {
                // Field<decimal> needs os_cislo to be a non-null decimal column; rows 1001 and
                // 1002 give "1001,1002", the same comma form that /EPERNUMS parsing splits.
                List<decimal> listOperatingNumericalPersonal = dtData.AsEnumerable().Select(x => x.Field<decimal>("os_cislo")).ToList(); // konkrétní list OČ

                result = string.Join(",", listOperatingNumericalPersonal); // formát - bez mezery
            }

            return result;
        }

        /// <summary>
        /// Stores the list that Export passes to group 21; it takes effect only if called before
        /// Export.
        /// </summary>
        public void SetCsvELDP(string aCSV)
        {
            _csvELDP = aCSV;
        }

        /// <summary>
        /// Returns the parsed /EPERIOD, or Globals.AktObdobi when it is absent, formatted as
        /// yyyy-MM-dd.
        /// </summary>
        public string GetPeriod()
        {
            _Initialization();

            return _period.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// _Initialization may throw here, for example when the directory does not exist, so the
        /// message is then never logged.
        /// </summary>
        public void WriteReport(string aMessage)
        {
            _Initialization();

            if (_report != null)
            {
                _report.Write(aMessage);
            }
        }

        /// <summary>
        /// Builds the whole file in memory: a header line of column names, then one line per row.
        /// Each field ends with the delimiter, and the last delimiter of each line is swapped for
        /// Environment.NewLine.
        /// </summary>
        private String _ToCSV(DataTable aDataTable, char aDelimiter, string aDateFormat)
        {
            StringBuilder sbData = new StringBuilder();

            char delimiter = aDelimiter;
            bool hasToSurroundItemInQuotes = false;
            // Pokud DataTable nemá sloupce, vracíme null.
            if (aDataTable.Columns.Count == 0)
            {
                return null;
            }

            // Pokud jde o čárkový oddělovač -> každá položka se obklopí uvozujícími znaky "
            hasToSurroundItemInQuotes = aDelimiter == ',';

            // Načtení headru tabulky
            foreach (var col in aDataTable.Columns)
            {
                if (col == null)
                {
                    sbData.Append(delimiter);
                }
                else if (hasToSurroundItemInQuotes)
                {
                    // Quoted form: a column named a"b becomes "a""b" followed by the delimiter,
                    // following CSV quote doubling.
                    sbData.Append("\"" + col.ToString().Replace("\"", "\"\"") + String.Format("\"{0}", delimiter));
                }
                else
                {
                    // Unquoted form, used by _Save with ';': inner quotes are still doubled, but
                    // no field is wrapped in quotes.
                    sbData.Append(col.ToString().Replace("\"", "\"\"") + delimiter.ToString()); ;
                }
            }

            // Nahrazení posledního výskytu oddělovače novým řádkem
            sbData.Replace(delimiter.ToString(), Environment.NewLine, sbData.Length - 1, 1);

            // Načtení obsahu tabulky DataTable
            foreach (DataRow dr in aDataTable.Rows)
            {
                // For a row (5, a"b, DBNull) with ';' the row text is 5;a""b;; and the replace
                // below turns only the final ';' into a line break.
                foreach (var item in dr.ItemArray)
                {
                    if (item == null || item == DBNull.Value)
                    {
                        // Null or DBNull gives an empty field, written as the delimiter alone.
                        sbData.Append(delimiter);
                    }
                    else
                    {
                        object vItem = item;
                        if (item is DateTime)
                        {
                            // Only DateTime values use aDateFormat; every other value is written
                            // through its ToString.
                            vItem = ((DateTime)item).ToString(aDateFormat);
                        }

                        if (hasToSurroundItemInQuotes)
                        {
                            sbData.Append("\"" + vItem.ToString().Replace("\"", "\"\"") + String.Format("\"{0}", delimiter));
                        }
                        else
                        {
                            sbData.Append(vItem.ToString().Replace("\"", "\"\"") + delimiter.ToString());
                        }
                    }
                }

                // Nahrazení posledního výskytu oddělovače novým řádkem
                sbData.Replace(delimiter.ToString(), Environment.NewLine, sbData.Length - 1, 1);
            }

            return sbData.ToString();
        }

        private void _Save(ExportData aExportData, DataTable aData)
        {
            // _Save fixes ';' separators and the dd.MM.yyyy date format. A table with no columns
            // gives null content, which StreamWriter.Write writes as nothing, so an empty file is
            // still created.
            string strFileContent = _ToCSV(aData, ';', _dateFormat);
            // The .csv extension is added after Path.Combine, so NazevSouboru is expected without
            // it.
            string fullPath = Path.Combine(_exportPath, aExportData.NazevSouboru) + ".csv";

            FileStream fileStream = null;

            try
            {
                // CreateNew never overwrites: an existing file raises IOException, which Export
                // logs for this structure before moving on.
                fileStream = new FileStream(fullPath, FileMode.CreateNew);
                using (StreamWriter sw = new StreamWriter(fileStream, _fileEncoding))
                {
                    sw.Write(strFileContent);
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Returns every type in the executing assembly that T is assignable from, except T itself.
        /// </summary>
        private static List<Type> _FindImplementedGroups<T>()
        {
            Type derivedType = typeof(T);
            List<Type> typeList = new List<Type>();

            var currentAssemby = Assembly.GetExecutingAssembly();

            var tImplementedGroups = currentAssemby.GetTypes()
                                                   .Select(n => n)
                                                   .Distinct()
                                                   .Where(n => n != derivedType && derivedType.IsAssignableFrom(n));

            foreach (var itemImplementedGroups in tImplementedGroups)
            {
                typeList.Add(itemImplementedGroups);
            }

            return typeList;
        }

        private void _Initialization()
        {
            // Runs once per instance: the first call sets _exportPath, and later calls of any
            // public method return here.
            if (_exportPath.Length > 0) // pokud _exportPath již obsahuje hodnotu - inicializace již proběhla
            {
                return;
            }

            try
            { 
                _paramDescription = string.Empty;

                // cesta      
                _exportPath = _ePath;
                // An empty /EPATH also stops here, because Directory.Exists returns false for an
                // empty path.
                if (!Directory.Exists(_exportPath))
                {
                    throw new Exception("Cílový adresář '" + _exportPath + "' neexistuje.");
                }

                // log
                _logFileName = "MIVARIX_RALBENIA_" + _exportDateTime.ToString("yyyyMMdd_HHmmss") + ".log";
                // The log name embeds the constructor's timestamp as yyyyMMdd_HHmmss and the log
                // sits in the export directory; _report exists from here on.
                _report = new Report(Path.Combine(_exportPath, _logFileName));

                // skupiny
                if (!string.IsNullOrEmpty(_eGroups))
                {
                    var groups = _eGroups.Split(',').ToList();
                    // int.Parse throws FormatException on a non-numeric or empty entry, as in
                    // "3,,21"; spaces around a number are accepted.
                    _groupList = groups.Select(int.Parse).ToList(); // mapování List<string> na List<int>

                    _paramDescription += "/EGROUPS " + _eGroups + "\r\n";
                }

                // období
                if (!string.IsNullOrEmpty(_ePeriod))
                {
                    // Parsed with the current culture; an unparseable value throws an Exception
                    // with the default message, and that message is what gets logged.
                    if (!DateTime.TryParse(_ePeriod, out _period))
                    {
                        throw new Exception();
                    }

                    _paramDescription += "/EPERIOD " + _ePeriod + "\r\n";
                }

                // osobní čísla
                if (!string.IsNullOrEmpty(_ePerNums))
                {
                    var osCisla = _ePerNums.Split(',').ToList();
                    // Expects the same comma form that GetExportPerNumsELDP returns; decimal.Parse
                    // uses the current culture.
                    _perNumList = osCisla.Select(decimal.Parse).ToList();
                    
                    _paramDescription += "/EPERNUMS " + _ePerNums + "\r\n";
                }

                // stav dat
                if (!string.IsNullOrEmpty(_eStatus))
                {
                    // Status values, and center values below, are kept as raw strings without
                    // trimming, so "A, B" yields "A" and " B".
                    _statusList = _eStatus.Split(',').ToList();

                    _paramDescription += "/ESTATUS " + _eStatus + "\r\n";
                }

                // konverze na datum
                if (!string.IsNullOrEmpty(_eConVal))
                {
                    // Any value other than exactly "0" turns conversion on, for example "1" or
                    // "no".
                    _conVal = _eConVal != "0";

                    _paramDescription += "/ECONVVAL " + _eConVal + "\r\n";
                }
             
                // střediska
                if (!string.IsNullOrEmpty(_eCenters))
                {
                    _centerList = _eCenters.Split(',').ToList();

                    _paramDescription += "/ECENTERS " + _eCenters + "\r\n";
                }
            }
            catch (Exception ex)
            {
                // _report is still null when the directory is missing, so that error is rethrown
                // without being logged.
                if (_report != null)
                {
                    _report.Write(ex.Message);
                }

                throw ex;
            }
            
        }
    }
}
