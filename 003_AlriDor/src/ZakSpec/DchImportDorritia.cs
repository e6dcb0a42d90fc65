/*
 * Imports attendance records for one marker (_znacka) from ZIP files on an FTP server into the
 * dch_casy table. Import calls _getFilesForImport, which lists the server folder, keeps files
 * named by a fixed pattern, reads each one's FTP timestamp and keeps those dated between _datum_od
 * and _datum_do. Files are then handled oldest first: the ZIP is downloaded into the marker's temp
 * folder and extracted, and the .txt inside is parsed line by line by _parseLineAndSave into
 * Dch_Casy rows. Every row is tagged with the file number and the marker, so re-importing a file
 * first deletes its earlier rows. The constructor must run first, because it loads the FTP
 * credentials, folder and attendance codes that every later call uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using Telerik.Windows.Zip;
using ZipFile = Telerik.Windows.Zip.Extensions.ZipFile;

namespace AlriDor.ZakSpec
{
    public class DchImportDorritia
    {
        #region Declarations
        
        /// <summary>
        /// Date-only inclusive bounds, with the time removed in the constructor. They are compared
        /// with the date part of each file's FTP timestamp.
        /// </summary>
        private DateTime _datum_od;
        private DateTime _datum_do;

        /// <summary>
        /// Codes read once from CisDchKody when the object is built. A record whose Kod ends up 0
        /// is never inserted.
        /// </summary>
        private int _kod_prichodu;
        private int _kod_odchodu;
        private int _kod_dovol;

        private string _ftp_adresa = string.Empty;
        private string _ftp_adresar = string.Empty;
        private string _user = string.Empty;
        private string _heslo = string.Empty;
        private string _znacka = string.Empty;
        private string _celeFtp = string.Empty;
        /// <summary>
        /// Cache of Prac_str values keyed by Os_cislo, Cislo_pom and exact date. Only the D12 path
        /// uses it, and Import clears it at the start of each run.
        /// </summary>
        private List<StrPrac_Pom> _pomery = new List<StrPrac_Pom>();

        #endregion

        #region Constructor
        /// <summary>
        /// _znacka must be set before _loadParameters, which uses it for the parameter key and for
        /// _tempDir. _celeFtp is built afterwards, because _loadParameters sets the folder and
        /// replaces _ftp_adresa.
        /// </summary>
        public DchImportDorritia(string znacka_zkr, DateTime datum_od, DateTime datum_do)
        {
            _ftp_adresa = "ftp://203.0.113.10";
            _znacka = znacka_zkr;
            _datum_od = datum_od.Date;
            _datum_do = datum_do.Date;
            _loadParameters();
            _celeFtp = _ftp_adresa + "/" + _ftp_adresar;
        }

        #endregion

        #region Metody
        private void _loadParameters()
        {
            // The parameter "FTP_" + marker holds user|password|folder. Fewer than three
            // '|'-separated parts makes the indexing below throw IndexOutOfRangeException.
            string[] ftp_param = Funkce.Parametr_cti.Get("FTP_" + _znacka).Split('|');
            _user = ftp_param[0];
            _heslo = ftp_param[1];
            _ftp_adresar = ftp_param[2];

            _kod_prichodu = CisDchKody.GetKodOdprac();
            _kod_odchodu = CisDchKody.GetKodOdchodu();
            _kod_dovol = CisDchKody.GetKodDovolCelodenni();

            // Replaces the address assigned in the constructor, so _celeFtp always uses the
            // FTP_URL parameter.
            _ftp_adresa = Funkce.Parametr_cti.Get("FTP_URL");

            try
            {
                // Each marker gets its own subfolder under TempDirectory.FolderPath, so downloads
                // for different markers do not overwrite each other.
                if (!Directory.Exists(_tempDir))
                {
                    Directory.CreateDirectory(_tempDir);
                }
            }
            catch (Exception ex)
            {
                new Exception("Při vytváření pracovního adresáře: " + _tempDir + " pro značku: " + _znacka + " nastala chyba", ex);
            }
        }

        /// <summary>
        /// Recomputed on every access from TempDirectory.FolderPath and _znacka.
        /// </summary>
        private string _tempDir
        {
            get { return TempDirectory.FolderPath + "/" + _znacka; }
        }

        /// <summary>
        /// vrací seznam souborů ve složce ftp
        /// </summary>
        public List<string> GetFiles()
        {
            FtpFactory ftpFact = null;
            try
            {
                // Lists the marker's FTP folder and keeps names ending in ".zip". If listing
                // fails, the method falls through to the empty list at the end. The connection is
                // closed in finally either way.
                ftpFact = new FtpFactory(FtpParam.ListDirectory, _celeFtp, _user, _heslo, false, true);
                return ftpFact.FilesEndsWith(".zip").ToList();
            }
            catch (Exception ex)
            {
                new Exception("Při stahování seznamu souborů z ftp pro značku: " + _znacka + " nastala chyba", ex);
            }
            finally
            {
                if (ftpFact != null)
                {
                    ftpFact.Close();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// stáhne soubor z fpt, který je označen jako fileName
        /// </summary>
        public void DownloadFile(string fileName)
        {
            FtpFactory ftpFact = null;
            try
            {
                // The URL points at the file itself, and the file is saved into _tempDir under its
                // own name. Failures are rethrown with the file name and marker added.
                ftpFact = new FtpFactory(FtpParam.DownLoadFile, _celeFtp + "/" + fileName, _user, _heslo, false, false);
                ftpFact.DownloadFile(fileName, _tempDir);
            }
            catch (Exception ex)
            {
                throw new Exception("Při stahování souboru: " + fileName + " pro značku: " + _znacka + " došlo k chybě.", ex);
            }
            finally
            {
                if (ftpFact != null)
                {
                    ftpFact.Close();
                }
            }
        }

        /// <summary>
        /// extrahuje soubor do temp adresáře daného souboru
        /// </summary>
        public void ExtractFile(string fileName)
        {
            try
            {
                string tempPath = Path.GetFileNameWithoutExtension(_tempDir + "/" + fileName);

                // Extracts straight into _tempDir, not a subfolder. Import deletes any earlier
                // .txt of the same name first, so extraction finds no leftover file.
                ZipFile.ExtractToDirectory(_tempDir + "/" + fileName, _tempDir);
            }
            catch (Exception ex)
            {
                throw new Exception("V metodě ExtractFile, při zpracování souboru: " + fileName + " pro značku: " + _znacka + " nastala chyba", ex);
            }
        }

        /// <summary>
        /// maže soubor
        /// </summary>
        private void _delete_file(string file)
        {
            try
            {
                // A missing file is not an error; the method simply does nothing.
                string tempFile = _tempDir + "/" + file;

                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("V metodě _delete_file, při mazání souboru: " + file + " pro značku: " + _znacka + " nastala chyba", ex);
            }
        }

        /// <summary>
        /// maže předchozí záznamy importu
        /// </summary>
        private void _deletePoDrivejsimImportu(int cislo_souboru, string znacka)
        {
            // Rows from a file carry n_pole1 = file number and c_pole1 = marker. Deleting them
            // first makes a re-import replace the file's rows rather than add a second copy.
            string sqlStatement = "delete from dch_casy where n_pole1=@cislo_souboru and c_pole1=@znacka";
            var pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("cislo_souboru", DbType.Int32, cislo_souboru));
            pars.Add(new VelmeZo("znacka", DbType.String, znacka));
            SqlPrikaz.ExecuteNonQuery(sqlStatement, true, pars);
        }

        /// <summary>
        /// importuje data
        /// </summary>
        private void _importData(string file, int cislo_souboru, string znacka)
        {
            string line;
            int pocetRadku = 0;
            // The text file name is the part before the first dot plus ".txt", so "X.zip" is read
            // as "X.txt". Earlier rows are deleted before the file is opened.
            string[] token = file.Split('.');
            _deletePoDrivejsimImportu(cislo_souboru, znacka);
            StreamReader file2 = null;

            try
            {
                file2 = new StreamReader(_tempDir + "/" + token[0] + ".txt");
                while ((line = file2.ReadLine()) != null)
                {
                    pocetRadku += 1;
                    _parseLineAndSave(line, cislo_souboru, znacka);
                }
            }
            finally
            {
                if (file2 != null)
                {
                    file2.Close();
                }
            }
        }

        /// <summary>
        /// parsuje a ukládá zpracovanou linku
        /// </summary>
        private void _parseLineAndSave(string line, int cislo_souboru, string znacka)
        {
            decimal pocetHodinOdchylky = 0;
            string pohybOznacovac = string.Empty;
            string datumOd = string.Empty;
            string datumDo = string.Empty;
            string pocetHodin = string.Empty;
            string datum = string.Empty;
            string pohyb = string.Empty;
            // Only D11 and D12 lines are used, and a line with '1' at index 5 is skipped. Lines
            // must be long enough for every fixed position read; otherwise Substring throws and
            // the import of the file stops.
            if (!line.StartsWith("D11") && !line.StartsWith("D12")) return;

            if (line.Substring(5, 1) == "1") return; // zaznam je pro referenci takze není zprocesován

            if (line.StartsWith("D11"))
            {
                // D11 layout: positions 14–17 hold the number stored as Os_cislo, 19 the movement
                // marker, 20–25 the date as ddMMyy (the two-digit year is added to 2000), and
                // 26–29 the time as HHmm; for example "0745" gives 7 h 45 min.
                pocetHodinOdchylky = Convert.ToDecimal((line.Substring(14, 4)));
                pohybOznacovac = line.Substring(19, 1);
                datum = line.Substring(20, 6);
                pocetHodin = line.Substring(26, 4);

                int hod, min;
                _parseHodMin(pocetHodin, out hod, out min);
                DateTime datum_db = new DateTime(Convert.ToInt32(datum.Substring(4, 2)) + 2000, Convert.ToInt32(datum.Substring(2, 2)), Convert.ToInt32(datum.Substring(0, 2)));

                int sekundy = 0;

                short ai_pomer;
                // A negative ai_pomer from Platny_Pomer_Den for that day drops the line without an
                // insert.
                Prac_pom.Platny_Pomer_Den(pocetHodinOdchylky, datum_db, out ai_pomer);
                if (ai_pomer < 0) return;
                // D11 lines call Prac_pom.Get_prac_str directly instead of going through the
                // _pomery cache.
                string prac_str = Prac_pom.Get_prac_str(pocetHodinOdchylky, ai_pomer, datum_db.PrvniDen());
                var zaznam = new Dch_Casy.Str_Dch_Casy
                                 {
                                     Os_cislo = pocetHodinOdchylky,
                                     Cislo_pom = ai_pomer,
                                     Prac_str = prac_str,
                                     N_pole1 = cislo_souboru
                                 };
                // Marker "0" is an arrival and gets one extra second, so an arrival and a
                // departure in the same minute have distinct times. Marker "1" is a departure. Any
                // other marker leaves Kod unset by this branch.
                if (pohybOznacovac == "0")
                {
                    zaznam.Kod = _kod_prichodu;
                    sekundy = 1;
                }
                else if (pohybOznacovac == "1")
                {
                    zaznam.Kod = _kod_odchodu;
                }

                // D11 rows are written with Operace "t" and D12 rows with "r".
                // _testujExistenciZaznamu counts only "t" rows.
                zaznam.Operace = "t";
                DateTime cas = datum_db.AddHours(hod);
                cas = cas.AddMinutes(min);
                zaznam.Cas = cas.AddSeconds(sekundy);
                zaznam.C_pole1 = znacka;

                if (zaznam.Kod == 0) return;
                                        
                Dch_Casy.DbInsert(zaznam);
            }
            else if (line.StartsWith("D12"))
            {
                // D12 layout: positions 20–23 hold the number stored as Os_cislo, 25–26 the
                // movement letter, 27–34 the start date and 35–42 the end date (both yyyyMMdd),
                // and 43–48 the time, of which only the first four characters (HHmm) are used.
                // Index 55 must be '1', or the line is skipped.
                pocetHodinOdchylky = Convert.ToDecimal(line.Substring(20, 4));
                pohyb = line.Substring(25, 2).Trim();
                datumOd = line.Substring(27, 8);
                datumDo = line.Substring(35, 8);

                if (line.Substring(55, 1) != "1") return;
                
                pocetHodin = line.Substring(43, 6);
                int od_hod, od_min;
                _parseHodMin(pocetHodin, out od_hod, out od_min);

                string refDoba = line.Substring(49, 6);
                int ref_hod, ref_min;
                _parseHodMin(refDoba, out ref_hod, out ref_min);

                DateTime datum_db = _parseDatum(datumOd);
                DateTime datum_do_db = _parseDatum(datumDo);

                short ai_pomer;
                Prac_pom.Platny_Pomer_Den(pocetHodinOdchylky, datum_db, out ai_pomer);
                if (ai_pomer < 0) return;

                string prac_str = _get_prac_str(pocetHodinOdchylky, ai_pomer, datum_db);

                // For "F", the whole range is skipped if a "t" row already exists for this person
                // and ai_pomer between midnight and PosledniMinuta() of the start day. Only the
                // start day is checked.
                if (pohyb == "F")
                {
                    if (_testujExistenciZaznamu(pocetHodinOdchylky, ai_pomer, datum_db, datum_db.PosledniMinuta())) return;
                }

                var zaznam = new Dch_Casy.Str_Dch_Casy
                                 {
                                     Os_cislo = pocetHodinOdchylky,
                                     Cislo_pom = ai_pomer,
                                     Prac_str = prac_str
                                 };

                // "E" maps to the arrival code, "U" to departure and "F" to the whole-day code
                // _kod_dovol.
                if (pohyb == "E")
                {
                    zaznam.Kod = _kod_prichodu;
                }
                else if (pohyb == "U")
                {
                    zaznam.Kod = _kod_odchodu;
                }
                else if (pohyb == "F")
                {
                    zaznam.Kod = _kod_dovol;
                }
              
                zaznam.N_pole1 = cislo_souboru;
                zaznam.Operace = "r";

                if (pohyb == "F")
                {

                    // An "F" row is placed at midnight of the start date. Its Doba is the day's
                    // Prhod hours converted to minutes, e.g. Prhod 7.5 gives 450 minutes, which is
                    // passed to Cas_na_min.GetCas.
                    zaznam.Cas = datum_db;
                    StrPracdnySvatky svatky1 = PracdnySvatky.Get(pocetHodinOdchylky, ai_pomer, datum_db, datum_db);
                    zaznam.Doba = Cas_na_min.GetCas(Convert.ToInt32((float)svatky1.Prhod * 60));
                }
                else
                {
                    DateTime cas = datum_db.AddHours(od_hod);
                    zaznam.Cas = cas.AddMinutes(od_min);
                }

                // "E" arrivals get one extra second, matching the D11 arrival rule.
                if (pohyb == "E")
                {
                    zaznam.Cas = zaznam.Cas.AddSeconds(1);
                }

                zaznam.C_pole1 = znacka;

                if (zaznam.Kod == 0) return;

                Dch_Casy.DbInsert(zaznam);

                // After the start day is inserted, each following day up to datum_do_db inclusive
                // reuses the same zaznam object with a new Cas and Doba. Only days with Prhod > 0
                // are inserted. If the end date is not after the start date, only the start day is
                // written.
                if (pohyb == "F")
                {
                    for (DateTime den = datum_db.AddDays(1); den <= datum_do_db; den = den.AddDays(1))
                    {
                        zaznam.Cas = den;
                        StrPracdnySvatky svatky2 = PracdnySvatky.Get(pocetHodinOdchylky, ai_pomer, den, den);
                        if (svatky2.Prhod > 0)
                        {
                            zaznam.Doba = Cas_na_min.GetCas(Convert.ToInt32((float)svatky2.Prhod * 60));
                            Dch_Casy.DbInsert(zaznam);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// vrací String Prac_Pom
        /// </summary>
        private string _get_prac_str(decimal adc_os_cislo, short ai_pomer, DateTime ad_datum)
        {
            string ret_str = string.Empty;
            // A cache hit needs the exact date as well as Os_cislo and Cislo_pom. An entry whose
            // Prac_str is empty counts as a miss, so it is looked up again and another entry is
            // appended.
            var result = _pomery.FirstOrDefault(aa => aa.Os_cislo == adc_os_cislo && aa.Cislo_pom == ai_pomer && aa.Datum_nastupu == ad_datum);
            
            if ((result != null) && (!string.IsNullOrEmpty(result?.Prac_str)))
            {
                ret_str = result.Prac_str;
            }
            else
            {
                ret_str = Prac_pom.Get_prac_str(adc_os_cislo, ai_pomer, ad_datum.PrvniDen());
                _pomery.Add(new StrPrac_Pom
                {
                    Os_cislo = adc_os_cislo,
                    Cislo_pom = ai_pomer,
                    Prac_str = ret_str,
                    Datum_nastupu = ad_datum
                });
            }
            return ret_str;
        }

        /// <summary>
        /// parsovaní datumu ze stringu datum ve formatu yyyyMMdd
        /// </summary>
        private DateTime _parseDatum(string ls_datum)
        {
            // Expects exactly eight leading digits as yyyyMMdd. Non-digits throw FormatException,
            // and an impossible date throws ArgumentOutOfRangeException.
            return new DateTime(Convert.ToInt32(ls_datum.Substring(0, 4)),
                                             Convert.ToInt32(ls_datum.Substring(4, 2)),
                                             Convert.ToInt32(ls_datum.Substring(6, 2)));
        }

        /// <summary>
        /// parsování HodMin ve tvaru hodhodminmin
        /// </summary>
        private void _parseHodMin(string cas, out int hod, out int min)
        {
            // Reads the first four characters only, e.g. "083000" gives hod 8 and min 30. Any
            // further characters are ignored.
            hod = Convert.ToInt32(cas.Substring(0, 2));
            min = Convert.ToInt32(cas.Substring(2, 2));
        }

        /// <summary>
        /// Testuje jeslti již na daný den neexistuje zapsáný prichod nebo odchod.
        /// Vyskytuje se u případu kdy kalpro posle delší dobu oproti datumu coby je první i druhý den platný.
        /// </summary>
        private bool _testujExistenciZaznamu(decimal os_cislo, Int16 cislo_pom, DateTime datum, DateTime datum_do)
        {
            // The bounds are passed as strings from DateTimeToString17, and only rows with operace
            // 't' between the two times inclusive are counted.
            string sql = @"select count(*) from v_dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @ad_od and @ad_do and operace='t'";
            var par = new ParametryPrikazu();
            par.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            par.Add(new VelmeZo("cislo_pom", DbType.Decimal, cislo_pom));
            par.Add(new VelmeZo("ad_od", DbType.String, Funkce.F_DateTime.DateTimeToString17(datum)));
            par.Add(new VelmeZo("ad_do", DbType.String, Funkce.F_DateTime.DateTimeToString17(datum_do)));
            return SqlPrikaz.ExecuteScalar<int>(sql, ref par) > 0;
        }

        public void Import()
        {
            // Clearing the cache keeps Prac_str values from carrying over between Import calls.
            _pomery = new List<StrPrac_Pom>();
            var filesToImport = new List<Tuple<string, int, DateTime>>();
            _getFilesForImport(ref filesToImport);

            if (filesToImport.Count == 0) return;
            // Files are processed oldest FTP date first, whatever order their numbers had.
            filesToImport = filesToImport.OrderBy(aa => aa.Item3).ToList();
                
            foreach (var tFiles in filesToImport)
            {
                // Leftover ZIP and TXT files are removed before downloading, so each import reads
                // freshly extracted data. An exception in any step stops the remaining files; a
                // leftover .txt is removed at the start of the next run.
                var txt_file = tFiles.Item1.Split('.')[0] + ".txt";
                _delete_file(tFiles.Item1);
                _delete_file(txt_file);
                DownloadFile(tFiles.Item1);
                ExtractFile(tFiles.Item1);
                _delete_file(tFiles.Item1);
                _importData(tFiles.Item1, tFiles.Item2, _znacka);
                _delete_file(txt_file);
            }
        }

        /// <summary>
        /// Sestaví seznam souborů k importu
        /// </summary>
        private void _getFilesForImport(ref List<Tuple<string, int, DateTime>> files_to_import)
        {

            var tFiles = new List<Tuple<string, int>>();
            files_to_import = new List<Tuple<string, int, DateTime>>();
            var souborNaFtp = GetFiles();
            foreach (var soubor in souborNaFtp)
            {
                // Accepts only 17-character names starting "FA" and ending ".ZIP" in any case.
                // Right(5) of the part before the first dot must parse as an integer, or Convert
                // throws FormatException.
                if (soubor.Length != 17 || !soubor.StartsWith("FA") || !soubor.ToUpper().EndsWith(".ZIP")) continue;
                var order = soubor.Split('.')[0].Right(5);
                var tFile = new Tuple<string, int>(soubor, Convert.ToInt32(order));
                tFiles.Add(tFile);
            }

            // Highest number first, so the loop below can stop at the first file dated before
            // _datum_od.
            tFiles = tFiles.OrderByDescending(aa => aa.Item2).ToList();

            foreach (var tFile in tFiles)
            {
                var fileData = new DateTime();
                // One FTP connection is opened per file just to read its timestamp. A failure
                // aborts the whole file list with the file name and marker in the message.
                FtpFactory ftpFact = new FtpFactory(FtpParam.GetDateTimeStamp, _celeFtp + "/" + tFile.Item1, _user, _heslo, false, true);

                try
                {   
                    fileData = ftpFact.FtpGetFileTimestamp();
                    ftpFact.Close();
                }
                catch (Exception e)
                {
                    throw new Exception("Při zjišťování data vzniku souboru:" + tFile.Item1 + " pro značku:" + _znacka + " došlo k chybě ",e);
                }
                finally
                {
                    ftpFact.Close();
                }
                
                // The time of day is dropped so the comparison works on whole days, like the
                // bounds.
                fileData = fileData.Date;

                // Stops at the first file dated before _datum_od, and lower-numbered files after
                // it are never checked. Files dated after _datum_do are skipped, but the loop
                // continues.
                if (fileData < _datum_od) break;
                if (fileData >= _datum_od && fileData <= _datum_do)
                {
                    var souborToImport = new Tuple<string, int, DateTime>(tFile.Item1, tFile.Item2, fileData);
                    files_to_import.Add(souborToImport);
                }
            }
        }

        #endregion
    }
}
