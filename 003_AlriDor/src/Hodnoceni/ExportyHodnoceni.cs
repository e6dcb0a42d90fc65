/*
 * Writes two semicolon-separated exports from the evaluation module and logs progress through a
 * KSLogProcess whose log name comes from a FileNameAttribute on an enum value. ExportHodAkce
 * checks its arguments, recreates the target file and passes the open StreamWriter to
 * ExportHodAkceCsv, which writes one line for each evaluation row of the given action. ExportCilu
 * checks the mode and file name, recreates the file and passes the writer to ExportCiluCsv, which
 * writes the goal codebook. The Csv writers only append lines and report success as a bool. The
 * callers own the writer and write the start and end log lines.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Diagnostics;
using System;
using System.IO;
using System.Text;
using System.Data;

namespace AlriDor.Hodnoceni
{
    /// <summary>
    /// Export důležitých dat z modulu Hodnocení
    /// </summary>
    public class ExportyHodnoceni
    {
        /// <summary>
        /// pro konkrétní hodnoceni/účel posuzování 
        /// </summary>
        /// <param name="parZpusobImportu"></param>
        /// <param name="parSoubor"></param>
        /// <returns></returns>
        public static int ExportHodAkce(string parZpusobImportu, string parSoubor, int parIdAkce)
        {
            // Result code: 1 on success, 0 when the mode or the file name is an empty string, and
            // -1 when the CSV writer reports a failure.
            int navrat = 1;
            KSLogProcess lProc = new KSLogProcess(KSLogPro.SeznamLogProcesu.HZExportAkce.GetAttributeOfType<FileNameAttribute>().Value);
            // Only the exact empty string is rejected here, so a null mode passes this test.
            if (parZpusobImportu == "")
            {
                lProc.WriteLine("Neni nastaven typ importu - CSV");
                return 0;
            }
            if (parSoubor == "")
            {
                lProc.WriteLine("Není nastaven název souboru pro import.");
                return 0;
            }
            // Any existing file is deleted first, so each call starts a new export instead of
            // adding to an old one.
            if (File.Exists(parSoubor))
            {
                System.IO.File.Delete(parSoubor);
            }
            StreamWriter lSW = File.CreateText(parSoubor);
            // Cuts off the last four characters, which are taken to be an extension such as .csv,
            // and appends a timestamp. For example, export.CSV becomes
            // export_yyyy-MM-dd-HHmmss.log in lower case. A name shorter than four characters
            // makes Substring throw, and this method does not catch it.
            string lLog = parSoubor.ToLower().Substring(0, parSoubor.Length - 4) + DateTime.Now.ToString("_yyyy-MM-dd-HHmmss") + ".log";
            if (File.Exists(lLog))
            {
                System.IO.File.Delete(lLog);
            }            
            lProc.WriteLine("Export založených hodnocení akce " + parIdAkce.ToString() + " z modulu Hodnocení START. Datum a čas: " + DateTime.Now.ToString());
            // ExportHodAkceCsv catches its own exceptions, so a failure reaches this method only
            // as false.
            if (!ExportHodAkceCsv(ref lSW, lProc, parIdAkce))
            {
                navrat = -1;
            }
            lProc.WriteLine("Export založených hodnocení akce " + parIdAkce.ToString() + " z modulu Hodnocení KONEC. Datum a čas: " + DateTime.Now.ToString());
            // Flush pushes the buffered lines into the file before the result code is returned.
            lSW.Flush();            
            return navrat;
        }

        /// <summary>
        /// Zápis údajů jako na imporu do CSV souboru
        /// </summary>
        public static bool ExportHodAkceCsv(ref StreamWriter parSWFile, KSLogProcess parLogProcesu, int parIdAkce)
        {
            try
            {
                // The header has 18 columns. Each data line fills the first nine, up to prac_str,
                // and leaves the nine from obdobi_od to poznamka empty.
                parSWFile.WriteLine("id;os_cislo;jmeno;cislo_pom;stredisko;id_pracmist;cis_pracmist;naz_pracmist;prac_str;obdobi_od;obdobi_do;id_cile;nazev_cile;skupina_cile;vaha;cilova;dosazena;poznamka");
                // The two join conditions keep only evaluation rows that have a matching employee
                // and work position. The action id is placed into the SQL text through
                // SqlPrikaz.ValueToString.
                string lsSQL = "SELECT id,h.os_cislo,cislo_pom,p.jmeno,p.prijmeni,stredisko,m.id_pracmist,m.cis_pracmist,m.naz_pracmist,prac_str,obdobi_od,obdobi_do,jiny_duvod as poznamka";
                lsSQL = lsSQL + " FROM hz_hod_hla h,pracovnici p,prac_mist m";
                lsSQL = lsSQL + " WHERE id_ha=" + SqlPrikaz.ValueToString(parIdAkce);
                lsSQL = lsSQL + " AND h.id_pracmista = m.id_pracmist";                                
                lsSQL = lsSQL + " AND h.os_cislo = p.os_cislo";                                
                using (IDataReader dr = SqlPrikaz.ExecuteReader(lsSQL))
                {
                    while (dr.Read())
                    {
                        Int32? lIDH = Data.GetNullOrData.GetInt32(dr, "id");
                        Decimal? lDOsCislo = Data.GetNullOrData.GetDecimal(dr, "os_cislo");
                        Int16? lNCislPom = Data.GetNullOrData.GetInt16(dr, "cislo_pom");
                        // Builds "surname name". Each part defaults to an empty string and is
                        // trimmed before the two are joined with a single space.
                        String lsJmeno = Data.GetNullOrData.GetString(dr, "prijmeni", "").Trim() + ' ' + Data.GetNullOrData.GetString(dr, "jmeno", "").Trim();
                        String lsStr = Data.GetNullOrData.GetString(dr, "stredisko", "").Trim();
                        String lsPrac_Str = Data.GetNullOrData.GetString(dr, "prac_str", "").Trim();
                        Int32? lIDM = Data.GetNullOrData.GetInt32(dr, "id_pracmist");
                        String lsCisMist = Data.GetNullOrData.GetString(dr, "cis_pracmist", "").Trim();
                        String lsNazMist = Data.GetNullOrData.GetString(dr, "naz_pracmist", "").Trim();
                                                
                        // A row without an id is logged and skipped entirely. A missing os_cislo
                        // or cislo_pom is only logged, and the row is still written.
                        if (lIDH == null)
                        {
                            parLogProcesu.WriteLine("V exportu hodnocení akce se vyskytl záznam s NULL hodnotou položky IDH");
                            continue;
                        }
                        if (lDOsCislo == null)
                        {
                            parLogProcesu.WriteLine("Pro ID " + lIDH.ToString() + " - osobní číslo je NULL");
                        }                        
                        if (lNCislPom == null)
                        {
                            parLogProcesu.WriteLine("Pro ID " + lIDH.ToString() + " - číslo poměru je NULL");
                        }
                        // A nullable value without a value prints as an empty string, so a missing
                        // os_cislo leaves the second field empty. With id 12, os_cislo 1001 and
                        // cislo_pom 1, the line starts 12;1001;name;1;. The nine trailing
                        // semicolons after prac_str produce the nine empty header columns.
                        string lsZaznam = lIDH.ToString() + ";" + lDOsCislo.ToString() + ";" + lsJmeno + ";" + lNCislPom.ToString() + ";" + lsStr + ";" + lIDM.ToString() + ";" + lsCisMist + ";" + lsNazMist + ";" + lsPrac_Str + ";;;;;;;;;";
                        parSWFile.WriteLine(lsZaznam);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Lines written before the exception stay in the writer, so the file can be partly
                // filled when false is returned.
                parLogProcesu.WriteLine("Při exportu hodnocení akce došlo k výjimce: " + ex.Message + " Podrobnosti: " + ex.InnerException);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Export cílů z číselníku HZ_CILE
        /// </summary>
        /// <param name="parZpusobImportu">Způsob exportu (csv nebo xml)</param>
        /// <param name="parSoubor">Název souboru pro export</param>
        /// <returns></returns>
        public static string ExportCilu(string parZpusobImportu, string parSoubor)
        {
            // lsOut is the text returned to the caller. If it is still empty at the end, it is
            // replaced by the success message.
            string lsOut = "";            
            string lsErrors = "";            
            string lsLogFile = "";            
            
            KSLogProcess lProc = new KSLogProcess(KSLogPro.SeznamLogProcesu.HZExportCilu.GetAttributeOfType<FileNameAttribute>().Value);
                        
            // Only lowercase csv and xml are accepted as the mode. These checks set the message
            // but do not stop the method.
            if (string.IsNullOrEmpty(parZpusobImportu))
            {
                lsOut = "Není nastaven způsob importu." ;                
            }
            else if (parZpusobImportu == "csv" || parZpusobImportu == "xml")
            {
                lsOut = "";
            }
            else
            {
                lsOut = "Byl identifikován nepodporovaný způsob exportu. Musí být CSV nebo XML";
                lProc.WriteLine("Byl identifikován nepodporovaný způsob exportu. Musí být CSV nebo XML");               
            }
            if (string.IsNullOrEmpty(parSoubor))
            {
                lsOut = "Není nastaven název souboru";
                lProc.WriteLine("Není nastaven název souboru");
            }
            // Soubor pro import a soubor logu
            StreamWriter lSW = null;
            try
            {
                lProc.WriteLine("Export číselníku cílů z modulu Hodnocení START. Datum a čas: " + DateTime.Now.ToString());
                // Soubor musí končit na *.CSV nebo na *.XML
                string lsix = parSoubor.Substring(parSoubor.Length - 4);
                // The extension check only sets the messages. In every branch the file is still
                // recreated and written as CSV below.
                switch (lsix.ToLower())
                {
                    case ".csv":
                        lsOut = "";
                        // Soubor, kam se uloží výstup
                        break;
                    case ".xml":
                        lsErrors = "XML formát není zatím podporován.";
                        lsOut = "XML formát není zatím podporován.";
                        break;
                    default:
                        lsErrors = "Byl identifikován nepodporovaný formát exportu. V parametrech nastavení souboru musí končit .csv nebo .xml";
                        lsOut = "Byl identifikován nepodporovaný formát exportu.";
                        break;
                }
                if (File.Exists(parSoubor))
                {
                    System.IO.File.Delete(parSoubor);
                }                
                lSW = File.CreateText(parSoubor);
                // ExportCiluCsv catches its own exceptions and reports failure only through its
                // return value.
                if (!ExportCiluCsv(ref lSW, lProc))
                {
                    lsErrors = "Export cílu z CSV souboru nebyl úspěšný.";
                }          
            }
            catch (Exception ex)
            {
                lsErrors = "V procesu byla vyvolána výjimka: " + ex.Message;
                lProc.WriteLine(lsErrors);
                lsOut = lsErrors;
            }
            finally
            {
                // The writer is disposed even after an exception, which flushes and closes the
                // file. The null-conditional call covers a failure that happens before CreateText.
                lSW?.Dispose();
                lProc.WriteLine(lsErrors);
                lProc.WriteLine("Export číselníku cílů z modulu Hodnocení KONEC. Datum a čas: " + DateTime.Now.ToString());
            }
     
            // Success is judged only by lsOut, which can be set by the mode, name and extension
            // checks and by the catch block.
            if (lsOut == "")
            {                
                lsOut = "Export číselníku cílů byl úspěšně dokončen. Podbrobnosti exportu najdete v logovacím souboru " + lsLogFile;
            }
            return lsOut;
        }
          
        /// <summary>
        /// Zápis údajů jako na imporu do CSV souboru
        /// </summary>
        public static bool ExportCiluCsv(ref StreamWriter parSWFile, KSLogProcess parLogProcesu)
        {
            try
            {
                // Six-column header. Each data line below has the same six fields in the same
                // order.
                parSWFile.WriteLine("Číslo;Název;Váha;Typ cíle;Křivka cíle;Kumulace cíle");
                string lsSQL = "SELECT cislo,nazev,vaha,typ_cilu,id_krivky,kumulace";
                lsSQL = lsSQL + " FROM hod_krit";
                // Rows whose pouzivano is NULL also drop out, because a comparison with NULL is
                // not true in SQL.
                lsSQL = lsSQL + " WHERE pouzivano <> 'n'";                                
                using (IDataReader dr = SqlPrikaz.ExecuteReader(lsSQL))
                {
                    while (dr.Read())
                    {
                        Int32? lNCislo = Data.GetNullOrData.GetInt32(dr, "cislo");
                        String lsNazev = Data.GetNullOrData.GetString(dr, "nazev","").Trim();
                        // Null numeric fields default to 0, so they are written as 0 rather than
                        // left empty. id_krivky is read as Int16 and widened to Int32.
                        Int16 lnvv = Data.GetNullOrData.GetInt16(dr, "vaha",0);
                        Int16 lnTypC = Data.GetNullOrData.GetInt16(dr, "typ_cilu",0);
                        Int32 lnIDK = Data.GetNullOrData.GetInt16(dr, "id_krivky",0);
                        String lsKum = Data.GetNullOrData.GetString(dr, "kumulace","").Trim();                        
                        // Rows without a cislo are logged and not written.
                        if (lNCislo == null)
                        {
                            parLogProcesu.WriteLine("V exportu číselníku cílů se vyskytl záznam s NULL hodnotou položky ČÍSLO");
                        }
                        else
                        {
                            string lsZaznam = lNCislo.ToString() + ";" + lsNazev + ";" + lnvv.ToString() + ";" + lnTypC.ToString() + ";" + lnIDK.ToString() + ";" + lsKum;
                            parSWFile.WriteLine(lsZaznam);
                        }
                    }
                }
            }
            catch
            {
                // The exception details are not passed on; the caller only sees false.
                parLogProcesu.WriteLine("Při exportu číselníku cílů došlo k výjimce.");
                return false;
            }
            return true;
        }
    }
}
