/*
 * Imports employee-evaluation goals and competency scores from semicolon-separated UTF-8 files
 * into the evaluation tables of one evaluation action. Each public import method checks its
 * arguments and has its CSV reader load the file into a DataTable whose columns come from a
 * required header. It then checks every row against lookup tables through SqlPrikaz and hands each
 * valid row to a ZapisDoTabulky overload, which updates a matching record or inserts a new one.
 * Row problems are logged to a KSLogProcess and skip only that row. Reader errors and exceptions
 * inside the try end the import with a message text.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.OracleClient;
using System.IO;
using AlriDor.Diagnostics;
using System.Text;
using AlriDor.Extensions;
using AlriDor.Exceptions;
using AlriDor.Data;

namespace AlriDor.Hodnoceni
{
    /// <summary>
    /// Holds only static members and keeps no state between calls. The goal and competency paths
    /// share CopyRowData, EscapeSql and ZapisLog, and each has its own ZapisDoTabulky overload.
    /// </summary>
    public class ImportyHodnoceni
    {
        #region Public Definitions
        /// <summary>
        /// Imports goals for action parIdAkce from file parSoubor. parZpusobImportu is only checked
        /// for being non-empty, and the file is always read as CSV. The result is an error text,
        /// the weight-sum message or a success text naming the log file.
        /// </summary>
        public static string ImportCilu(string parZpusobImportu, string parSoubor, int parIdAkce)
        {
            #region Inicializace lokálních objektů
            // The log file name is taken from the FileName attribute on the HZImportCilu entry, so
            // goal imports write to the log file assigned to that entry.
            KSLogProcess logProcesu = new KSLogProcess(KSLogPro.SeznamLogProcesu.HZImportCilu.GetAttributeOfType<FileNameAttribute>().Value);
            // Action-level setting read once per run. When its trimmed value is "1", goals of type
            // "0" are also written with staEdt 1, see the write step below.
            string samohodnoceni = ParamsH.Get("cile_samohodnoceni", parIdAkce).Trim();
            string strRet = "";
            string strRetMain = "";
            System.IO.StreamWriter logSW = null;
            System.IO.StreamWriter errSW = null;
            #endregion
            // One struct is reused for all rows, so values from an earlier row stay in it. Every
            // field that ZapisDoTabulky reads is assigned again in each row before the write.
            StructCile structCile;
            structCile = new StructCile();
            // ZapisDoTabulky raises these through ref. pocetExist counts updates of records
            // already in the table and pocetInsert counts new records. A goal written with both
            // staEdt values adds to the counters twice.
            int pocetInsert = 0;
            int pocetExist = 0;
            int pocetImport = 0;
            #region Kontrola povinných parametrů
            // Both checks return before the try, so the summary lines in the finally block are not
            // written for them.
            if (string.IsNullOrEmpty(parSoubor))
            {
                logProcesu.WriteLine("Není nastaven název souboru pro import.");
                return "Není nastaven souboru pro import";
            }
            if (string.IsNullOrEmpty(parZpusobImportu))
            {
                logProcesu.WriteLine("Neni nastaven typ importu - CSV");
                return "Není nastaven typ importu.";
            }
            #endregion

            // Exceptions raised inside, including the ChybaException for a reader error, reach the
            // catch below. It returns the message with the log path, and the finally block still
            // logs the counters.
            try
            {
                #region Hlavička logu

                logProcesu.WriteLine("");
                logProcesu.WriteLine("");
                logProcesu.WriteLine("***********  HODNOCENÍ ZAMĚSTNANCŮ - IMPORT CÍLŮ  **********");
                logProcesu.WriteLine("***************           START              ***************");
                logProcesu.WriteLine("");
                #endregion

                DataTable dtSoucet;
                DataView dv;
                DataTable dtOS;
                // ImportCiluCsv fills this table through ref with the 18 header columns plus
                // typ_cilu (text) and vaha_cislo (int).
                dtSoucet = new DataTable();

                //Zde probíhá samotný import.
                strRet = ImportCiluCsv(parSoubor, ref dtSoucet, logProcesu);

                // A non-empty text from the reader means the file could not be read or converted.
                // Throwing sends it to the catch, so no row of the file reaches the database.
                if (strRet != "")
                {
                    throw new ChybaException(strRet);
                }

                // The weight check covers the whole file before any row is written. For each
                // distinct id and each distinct goal type, the numeric weights are summed, and a
                // single sum above 100 stops the import. Example: id 5 has two type-1 goals
                // weighted 60 and 50, the sum is 110, and nothing from the file is written.
                dv = new DataView(dtSoucet);
                DataTable dt_typ_cilu = dv.ToTable(true, "typ_cilu");
                //Kontrola zda je suma vah mensi než 100
                dtOS = dv.ToTable(true, "id");

                foreach (DataRow dr in dtOS.Rows)
                {
                    // Ids that come out as 0 or less are left out of the weight check.
                    int id = GetNullOrData.GetInt32(dr["id"], 0);
                    if (id > 0)
                    {
                        foreach (DataRow drType in dt_typ_cilu.Rows)
                        {
                            int typ_cilu = GetNullOrData.GetInt32(drType["typ_cilu"], 0);
                            // Sum skips null values, so goals without a numeric weight, which are
                            // those not found in hod_krit, add nothing to any sum.
                            if ((GetNullOrData.GetInt32(dtSoucet.Compute("Sum(vaha_cislo)", "id=" + id + " and typ_cilu=" + typ_cilu), 0) > 100))
                            {
                                logProcesu.WriteLine("Suma vah pro ID " + id + " a typ " + typ_cilu + " je větší než 100.");
                                // This return happens inside the try. The finally block therefore
                                // logs zero rows to import and an empty result line, because
                                // pocetImport and strRet are still unset.
                                return "Suma vah přesáhla hodnotu 100.";
                            }
                        }
                    }
                }

                // Counts every row the reader kept, including rows that the checks below later
                // skip.
                pocetImport = dtSoucet.Rows.Count;
                // Both sort columns hold text, so the order is by string, e.g. "10" before "9".
                // ToTable replaces dtSoucet with the sorted copy that the loop walks.
                dtSoucet.DefaultView.Sort = "os_cislo,cislo_pom";
                dtSoucet = dtSoucet.DefaultView.ToTable();
                bool kontrolaSloupcu = true;
                // idCile and vaha live outside the loop, but each is assigned in a row before it
                // is copied into the struct.
                int? idCile = null;
                int vaha = 0;
                decimal OSCislo = (decimal)0.0;

                if (!dtSoucet.Columns.Contains("os_cislo"))
                {
                    logProcesu.WriteLine("V souboru pro import neexistuje sloupec os_cislo");
                    kontrolaSloupcu = false;
                }
                if (!dtSoucet.Columns.Contains("cislo_pom"))
                {
                    logProcesu.WriteLine("V souboru pro import neexistuje sloupec cislo_pom");
                    kontrolaSloupcu = false;
                }
                // Each row passes format checks, then database checks. A row failing any of them
                // is logged and skipped with continue, so the remaining rows are still processed.
                if (kontrolaSloupcu)
                {
                    foreach (DataRow imRow in dtSoucet.Rows)
                    {
                        string ret_id = "0";
                        string os_cislo = "0";
                        string cislo_pom = "0";
                        string id_cile = "0";
                        string dosazena = "0";
                        string nazev_cile = "";
                        string vaha_cile = "1";
                        string skupina_cile = "";
                        string cilova = "O";
                        string poznamka = "";

                        #region Zapis hodnot do proměnných

                        // Values are read by column name because the reader's header check
                        // guarantees these columns. A field missing from a short line is DBNull,
                        // and ToString turns it into an empty string that the checks below catch.
                        ret_id = imRow["id"].ToString().Trim();
                        os_cislo = imRow["os_cislo"].ToString().Trim();
                        cislo_pom = imRow["cislo_pom"].ToString().Trim();
                        id_cile = imRow["id_cile"].ToString().Trim();
                        dosazena = imRow["dosazena"].ToString().Trim().ToUpper();
                        vaha_cile = imRow["vaha"].ToString().Trim().ToUpper();
                        nazev_cile  = imRow["nazev_cile"].ToString().Trim();
                        skupina_cile = imRow["skupina_cile"].ToString().Trim();
                        cilova = imRow["cilova"].ToString().Trim();
                        poznamka = imRow["poznamka"].ToString().Trim();

                        #endregion
                        #region Kontroly obsahů sloupců

                        if (ret_id == "")
                        {
                            logProcesu.WriteLine("Položka ID není naplněna");
                            continue;
                        }

                        // TryParse writes straight into structCile.idHodnoceni. On failure the
                        // field is 0, but the row is skipped, so that value is never written.
                        if (!int.TryParse(ret_id, out structCile.idHodnoceni))
                        {
                            logProcesu.WriteLine("Položka ID nelze konvertovat");
                            continue;
                        }

                        if (os_cislo == "")
                        {
                            logProcesu.WriteLine("Položka Osobní číslo není naplněna");
                            continue;
                        }

                        // decimal.TryParse uses the current culture, so which decimal and group
                        // separators are accepted depends on the server settings.
                        if (!decimal.TryParse(os_cislo, out OSCislo))
                        {
                            logProcesu.WriteLine("Položka Osobní číslo nelze konvertovat");
                            continue;
                        }

                        // The employment number must be a whole number within Int32 range. A value
                        // such as "1.5" skips the row.
                        if (cislo_pom == "")
                        {
                            logProcesu.WriteLine("Položka Číslo poměru není naplněna");
                            continue;
                        }
                        else
                        {
                            int idCislo_pom;
                            if (int.TryParse(cislo_pom, out idCislo_pom))
                            {
                                Convert.ToInt32(cislo_pom);
                            }
                            else
                            {
                                logProcesu.WriteLine("Položka Číslo poměru nelze konvertovat");
                                continue;
                            }
                        }

                        if (vaha_cile == "")
                        {
                            logProcesu.WriteLine("Položka Váha není naplněna");
                            continue;
                        }

                        // The weight must parse as int, and the parsed value becomes
                        // structCile.vahaCile.
                        if (!int.TryParse(vaha_cile.ToString(), out vaha))
                        {
                            logProcesu.WriteLine("Položka Váha nelze konvertovat");
                            continue;
                        }

                        if (cilova == "")
                        {
                            logProcesu.WriteLine("Položka Cílová hodnota není naplněna");
                            continue;
                        }

                        if (!decimal.TryParse(cilova, out structCile.hodnotaCilova))
                        {
                            logProcesu.WriteLine("Položka Cílová hodnota nelze konvertovat");
                            continue;
                        }

                        // The bound is inclusive: 2147483648 passes, while 2147483648.01 is logged
                        // and skipped.
                        if (structCile.hodnotaCilova > 2147483648)
                        {
                            logProcesu.WriteLine("Položka Cílová hodnota přesáhla hodnotu 2147483648");
                            continue;
                        }

                        // An empty achieved value is stored as 0 instead of skipping the row. Only
                        // a non-empty value has to parse and stay within the same bound.
                        if (dosazena == "")
                        {
                            structCile.hodnotaDosazena = 0;
                        }
                        else
                        {
                            if (!decimal.TryParse(dosazena, out structCile.hodnotaDosazena))
                            {
                                logProcesu.WriteLine("Položka Dosažená hodnota nelze konvertovat");
                                continue;
                            }

                            if (structCile.hodnotaDosazena > 2147483648)
                            {
                                logProcesu.WriteLine("Položka Dosažená hodnota přesáhla hodnotu 2147483648");
                                continue;
                            }
                        }

                        #endregion
                        #region Kontroly obsahů sloupců v návaznosti na číselníky, závislost na datech apod.

                        // The evaluation record with this id must belong to action parIdAkce. An
                        // id from another action is skipped, so a file only writes goals into the
                        // action it was imported for.
                        if (SqlPrikaz.ExecuteScalarInt32("select count(*) from hz_hod_hla where id = " + SqlPrikaz.ValueToString(structCile.idHodnoceni) + " and id_ha = " + SqlPrikaz.ValueToString(parIdAkce), 0) < 1)
                        {
                            logProcesu.WriteLine("V hodnotící akci " + parIdAkce + " neexistuje hodnocení s ID " + ret_id + ".");
                            continue;
                        }

                        // Unlike the other checks, this message goes through ZapisLog, which adds
                        // the personal number and the employment number.
                        if (id_cile == "")
                        {
                            ZapisLog(logProcesu, os_cislo, cislo_pom, "Číslo cíle není vyplněno");
                            continue;
                        }
                        else
                        {
                            // Convert.ToInt32 is not inside a TryParse. Non-numeric text here
                            // throws, and the outer catch ends the import with that exception's
                            // message.
                            idCile = Convert.ToInt32(id_cile);

                            // The goal number must exist as cislo in hod_krit, the same table the
                            // reader used to set typ_cilu.
                            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from hod_krit where cislo = " + SqlPrikaz.ValueToString(idCile), 0) <1)
                            {
                                logProcesu.WriteLine("Hodnota Číslo cíle " + id_cile + " nebyla nalezena v číselníku cílů");
                                continue;
                            }

                        }

                        if (cilova == "")
                        {
                            cilova = null;
                        }

                        structCile.vahaCile = vaha;
                        structCile.idCil = idCile;
                        // Set to null on every row. EscapeSql passes null through, and string
                        // concatenation then writes an empty quoted literal into the SQL.
                        structCile.ocekVystup = null;
                        structCile.poznamkaCile = poznamka;
                        structCile.nazevCile = nazev_cile;


                        #region Vyřešení atributů pro uložení do tabulky

                        // With self-evaluation set to "1", a goal whose typ_cilu text is "0" is
                        // written twice: first with staEdt 1, then with staEdt 2. Every other
                        // accepted goal is written only with staEdt 2.
                        if (samohodnoceni == "1") {
                            if (imRow["typ_cilu"].ToString().Trim() == "0")
                            {
                                structCile.staEdt = 1;
                                ZapisDoTabulky(structCile, ref pocetInsert, ref pocetExist);
                            }
                        }

                        structCile.staEdt = 2;
                        ZapisDoTabulky(structCile, ref pocetInsert, ref pocetExist);

                        #endregion
                        #endregion
                    }
                }

            }
            catch (System.Exception e)
            {

                // Concatenation turns a missing InnerException into an empty string. The log path
                // points the user to the row-level messages.
                strRet = "Výjimka: " + e.Message + " Upřesnění: " + e.InnerException;
                strRet += " Více informací můžete nalézt v logovacím souboru: " + logProcesu.LogFullName;
                strRetMain = strRet;
                return strRetMain;
            }
            finally
            {
                // Runs after success, after the weight-sum return and after the catch, so the log
                // always ends with the counters and the closing line.
                logProcesu.WriteLine("Počet záznamů k importu: " + pocetImport.ToString());
                logProcesu.WriteLine("Počet existujících záznamů: " + pocetExist.ToString());
                logProcesu.WriteLine("Počet nových záznamů: " + pocetInsert.ToString());
                logProcesu.WriteLine(strRet);
                logProcesu.WriteLine("Import cílů do modulu Hodnocení KONEC. Datum a čas: " + DateTime.Now.ToString());
                #region Uvolnění objektů
                if (logSW != null)
                {
                    logSW.Flush();
                    logSW.Close();
                }
                if (errSW != null)
                {
                    errSW.Flush();
                    errSW.Close();
                }
                #endregion                
            }
            // strRetMain is set only in the catch. An empty value here means the import ran
            // without an exception.
            if (strRetMain == "")
            {
                strRetMain = "Import číselníku cílů byl úspěšně dokončen. Podbrobnosti exportu najdete v logovacím souboru " + logProcesu.LogFullName;
            }
            return strRetMain;
        }


        /// <summary>
        /// Reads the goal file into parRetData and returns "" on success or an error text, which is
        /// also logged. The first line must start with the 18 listed names in this order, each
        /// compared after trimming. Afterwards each row gets its goal type and a numeric weight,
        /// using hod_krit.
        /// </summary>
        public static string ImportCiluCsv(string parSoubor, ref DataTable parRetData, KSLogProcess parLogProcesu)
        {
            string strRet = "";
            // Names the field being converted when the catch fires, so the error text can point at
            // id_cile or vaha. It stays empty for header errors.
            string lastImportedValues = "";

            if (File.Exists(parSoubor))
            {

                // Open the file using a stream reader.
                try
                { 
                // The file is read as UTF-8. The using block disposes the reader even when an
                // exception leaves it.
                using (StreamReader reader = new StreamReader(parSoubor, Encoding.UTF8))
                {
                    string sLine = "";
                    string[] sloupce = {"id","os_cislo", "jmeno", "cislo_pom", "stredisko", "id_pracmist",
                                            "cis_pracmist", "naz_pracmist", "prac_str", "obdobi_od", "obdobi_do",
                                            "id_cile", "nazev_cile", "skupina_cile", "vaha",
                                            "cilova","dosazena","poznamka"};

                    // An empty file makes ReadLine return null, so Split throws. A header with
                    // fewer than 18 fields causes an index error. Both end in the catch.
                    string[] lHead = reader.ReadLine().Split(';');

                    // Columns are created in this fixed order so that CopyRowData can fill rows by
                    // position. Example: if the third header field is "name", the message names
                    // column 2 and jmeno, since i starts at 0.
                    for (int i = 0; i < 18; i++)
                    {
                        lHead[i] = lHead[i].Trim();
                        if (lHead[i] != sloupce[i])
                        {
                            // Something goes wrong, string don't correspond with required columns in datatable!
                            throw new Exception("Sloupec číslo " + i + " není " + sloupce[i]);
                        }
                        DataColumn dc = new DataColumn(lHead[i]);
                        parRetData.Columns.Add(dc);
                    }

                    // A value cannot contain a semicolon. Every ';' starts a new field, so one
                    // inside a value shifts all later fields by one position.
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        lHead = sLine.Split(';');
                        string without_quot = "";

                        if (lHead.Length > 0)
                        {
                            without_quot = lHead[0];
                        }

                        int param;
                        // TryParse leaves param at 0 for empty or non-numeric text. Such lines
                        // therefore fall under the check below, together with ids of 0 or less.
                        int.TryParse(without_quot, out param);

                        if (param < 1)
                        {
                            // V některém řádku importního csv není platné ID, tak tento řádek preskocime-
                            parLogProcesu.WriteLine("V některém řádku není vyplněno ID proto nebude importován. Může být způsobeno prázdným řádkem.");
                            continue;
                        }

                        // Fields beyond the 18 columns are dropped, and missing trailing fields
                        // stay null, see CopyRowData.
                        parRetData.Rows.Add(CopyRowData(lHead, parRetData.NewRow()));
                    }

                    // All goal numbers and their types are loaded once, so the per-row lookup is
                    // done in memory with Select.
                    DataTable dt_typ_cilu = SqlPrikaz.ExecuteCommand("SELECT cislo,typ_cilu FROM hod_krit");

                    // vaha_cislo is the int column that ImportCilu sums. typ_cilu is added without
                    // a type, so it holds text.
                    parRetData.Columns.Add("typ_cilu");
                    parRetData.Columns.Add("vaha_cislo", typeof(int));
    
                    foreach (DataRow dr in parRetData.Rows) {
                        lastImportedValues = "id_cile";
                        // Rows without a positive goal number get neither a type nor a numeric
                        // weight, so they count in no weight sum.
                        int idCilu = GetNullOrData.GetInt32(dr["id_cile"], 0);

                        if (idCilu > 0) {
                            DataRow[] findRow = dt_typ_cilu.Select("cislo=" + idCilu);
                            int? typ_cilu = null;

                            if (findRow.Length > 0) {
                                typ_cilu = GetNullOrData.GetInt32(findRow[0]["typ_cilu"]);
                            } else {
                                // A goal number not found keeps both added columns null. The row
                                // stays in the table and is later skipped by the hod_krit check in
                                // ImportCilu.
                                parLogProcesu.WriteLine("V číselníku cílu není definováno ID cíle " + idCilu + " proto nebude definován jeho typ. Toto může mít za následek další nesrovnalosti. Např. špatná suma vah.");
                            }

                            if (typ_cilu != null) {
                                dr["typ_cilu"] = typ_cilu;

                                lastImportedValues = "vaha";
                                // Convert.ToInt32 throws on text such as "12.5", and the catch
                                // then reports vaha as the field being converted.
                                dr["vaha_cislo"] = Convert.ToInt32(dr["vaha"]);
                            }
                        }  
                    }
                }
                }
                catch (System.Exception e)
                {
                    // Every exception in the block ends here, including a header mismatch.
                    // parRetData may then be partly filled, but the caller stops on the non-empty
                    // text.
                    strRet = "V procesu importu cílů byla vyvolána výjimka: " + e.Message + " Položka: " + lastImportedValues + " S největší pravděpodobností je použito desetinné číslo místo čísla celého.";
                }
                finally {
                    if (strRet != "")
                    {
                        parLogProcesu.WriteLine(strRet);
                    }
                }
            }
            else
            {
                // A missing file is logged and reported without touching parRetData.
                parLogProcesu.WriteLine("Soubor " + parSoubor + " nebyl nalezen.");
                return "Soubor " + parSoubor + " nebyl nalezen.";
            }
            return strRet;
        }

        /// <summary>
        /// Imports competency scores for action aIdAkce. It follows the same flow as ImportCilu but
        /// has no weight check. The reader resolves each line's evaluation id, and valid rows are
        /// written to hz_hod_pol through the StructKomp overload.
        /// </summary>
        public static string ImportKompetenci(string aZpusobImportu, string aSoubor, int aIdAkce)
		{
			#region Inicializace lokálních objektů
			// Uses its own log entry, HZImportKompetenci, so competency imports go to a separate
			// log file from goal imports.
			KSLogProcess logProcesu = new KSLogProcess(KSLogPro.SeznamLogProcesu.HZImportKompetenci.GetAttributeOfType<FileNameAttribute>().Value);
            string samohodnoceni = ParamsH.Get("komp_samohodnoceni", aIdAkce).Trim();
			string strRet = "";
			string strRetMain = "";
			System.IO.StreamWriter logSW = null;
			System.IO.StreamWriter errSW = null;
			#endregion
			// Reused for all rows like the goal struct. idHodnoceni, osCislo, bodyObd, pozadavek
			// and staEdt are all assigned again in each row before a write.
			StructKomp structKomp;
			structKomp = new StructKomp();
			int pocetInsert = 0;
			int pocetExist = 0;
			int pocetImport = 0;
			#region Kontrola povinných parametrů
			if (string.IsNullOrEmpty(aSoubor))
			{
				logProcesu.WriteLine("Není nastaven název souboru pro import.");
				return "Není nastaven souboru pro import";
			}
			if (string.IsNullOrEmpty(aZpusobImportu))
			{
				logProcesu.WriteLine("Neni nastaven typ importu - CSV");
				return "Není nastaven typ importu.";
			}

            #endregion
			try
			{
				#region Hlavička logu

				logProcesu.WriteLine("");
				logProcesu.WriteLine("");
				logProcesu.WriteLine("***********  HODNOCENÍ ZAMĚSTNANCŮ - IMPORT KOMPETENCÍ  **********");
				logProcesu.WriteLine("*******************           START              *****************");
				logProcesu.WriteLine("");
				#endregion

				DataTable dtSoucet;
				dtSoucet = new DataTable();
				// The action id goes to the reader because the file has no evaluation id. The
				// reader finds one per line from the personal and employment numbers.
				strRet = ImportKompetenciCsv(aIdAkce, aSoubor, ref dtSoucet, logProcesu);

				if (strRet != "")
				{
					throw new ChybaException(strRet);
				}
				// Counts only lines for which the reader found an evaluation. Lines it dropped are
				// not included.
				pocetImport = dtSoucet.Rows.Count;
				dtSoucet.DefaultView.Sort = "os_cislo,cislo_pom";
				dtSoucet = dtSoucet.DefaultView.ToTable();
				bool kontrolaSloupcu = true;

                if (!dtSoucet.Columns.Contains("os_cislo"))
                {
                    logProcesu.WriteLine("V souboru pro import neexistuje sloupec os_cislo");
                    kontrolaSloupcu = false;
                }
                if (!dtSoucet.Columns.Contains("cislo_pom"))
                {
                    logProcesu.WriteLine("V souboru pro import neexistuje sloupec cislo_pom");
                    kontrolaSloupcu = false;
                }
                if (kontrolaSloupcu)
				{
					foreach (DataRow imRow in dtSoucet.Rows)
					{
						string ret_id = "0";
						string os_cislo = "0";
						string cislo_pom = "0";
						string kompetence = "0";
                        string procento = "0";

                        #region Zapis hodnot do proměnných

                        // id was filled by the reader from hz_hod_hla, not read from the file.
                        ret_id = imRow["id"].ToString().Trim();
						os_cislo = imRow["os_cislo"].ToString().Trim();
						cislo_pom = imRow["cislo_pom"].ToString().Trim();
						kompetence = imRow["kompetence"].ToString().Trim();
                        procento = imRow["procento"].ToString().Trim();

						#endregion
						#region Kontroly obsahů sloupců

						if (ret_id == "")
						{
							logProcesu.WriteLine("Položka ID není naplněna");
							continue;
						}

						if (!int.TryParse(ret_id, out structKomp.idHodnoceni))
						{
							logProcesu.WriteLine("Položka ID nelze konvertovat");
							continue;
						}

						if (os_cislo == "")
						{
							logProcesu.WriteLine("Položka Osobní číslo není naplněna");
							continue;
						}

						if (!decimal.TryParse(os_cislo, out structKomp.osCislo))
						{
							logProcesu.WriteLine("Položka Osobní číslo nelze konvertovat");
							continue;
						}

						if (cislo_pom == "")
						{
							logProcesu.WriteLine("Položka Číslo poměru není naplněna");
							continue;
						}
						else
						{
							int idCislo_pom;
							if (int.TryParse(cislo_pom, out idCislo_pom))
							{
								Convert.ToInt32(cislo_pom);
							}
							else
							{
								logProcesu.WriteLine("Položka Číslo poměru nelze konvertovat");
								continue;
							}
						}
                        // The score must be a whole number and is stored as bodyObd.
                        if (procento == "")
                        {
                            logProcesu.WriteLine("Položka Body obdržené není naplněna");
                            continue;
                        }

                        if (!int.TryParse(procento, out structKomp.bodyObd))
                        {
                            logProcesu.WriteLine("Položka Procento nelze konvertovat");
                            continue;
                        }
						#endregion
						#region Kontroly obsahů sloupců v návaznosti na číselníky, závislost na datech apod.
						if (SqlPrikaz.ExecuteScalarInt32("select count(*) from hz_hod_hla where id = " + SqlPrikaz.ValueToString(structKomp.idHodnoceni) + " and id_ha = " + SqlPrikaz.ValueToString(aIdAkce), 0) < 1)
						{
							logProcesu.WriteLine("V hodnotící akci " + aIdAkce + " neexistuje hodnocení s ID " + ret_id + ".");
							continue;
						}

						if (kompetence == "")
						{
							ZapisLog(logProcesu, os_cislo, cislo_pom, "Číslo kompetence není vyplněno");
							continue;
						}
						else
						{
							// The competency number is kept as text and compared with
							// kompetence.cislo through ValueToString.
							structKomp.pozadavek = kompetence.Trim();

							if (SqlPrikaz.ExecuteScalarInt32("select count(*) from kompetence where cislo = " + SqlPrikaz.ValueToString(structKomp.pozadavek), 0) < 1)
							{
								logProcesu.WriteLine("Hodnota Číslo kompetence " + kompetence + " nebyla nalezena v číselníku kompetencí");
								continue;
							}

						}

                        #region Vyřešení atributů pro uložení do tabulky

                        if (samohodnoceni == "1")
                        {
                            if (imRow["typ_cilu"].ToString().Trim() == "0")
                            {
                                structKomp.staEdt = 1;
                                ZapisDoTabulky(structKomp, ref pocetInsert, ref pocetExist);
                            }
                        }

                        // Every row that passes the checks is written with staEdt 2.
                        structKomp.staEdt = 2;
						ZapisDoTabulky(structKomp, ref pocetInsert, ref pocetExist);

						#endregion
						#endregion
					}
				}

			}
			catch (System.Exception e)
			{

				// Unlike the goal import, this message does not include the log file path.
				strRet = "Výjimka: " + e.Message + " Upřesnění: " + e.InnerException;
				strRetMain = strRet;
				return strRetMain;
			}
			finally
			{
				logProcesu.WriteLine("Počet záznamů k importu: " + pocetImport.ToString());
				logProcesu.WriteLine("Počet existujících záznamů: " + pocetExist.ToString());
				logProcesu.WriteLine("Počet nových záznamů: " + pocetInsert.ToString());
				logProcesu.WriteLine(strRet);
				logProcesu.WriteLine("Import cílů do modulu Hodnocení KONEC. Datum a čas: " + DateTime.Now.ToString());
				#region Uvolnění objektů
				if (logSW != null)
				{
					logSW.Flush();
					logSW.Close();
				}
				if (errSW != null)
				{
					errSW.Flush();
					errSW.Close();
				}
				#endregion
			}
			if (strRetMain == "")
			{
				strRetMain = "Import číselníku cílů byl úspěšně dokončen. Podbrobnosti exportu najdete v logovacím souboru " + logProcesu.LogFullName;
			}
			return strRetMain;
		}

		/// <summary>
		/// Reads the competency file into aRetData and returns "" or an error text. The header must
		/// start with the five listed names in order. An extra id column is then filled per line
		/// from hz_hod_hla, and lines whose personal number, employment number or evaluation cannot
		/// be resolved are dropped.
		/// </summary>
		public static string ImportKompetenciCsv(int aIdHa, string aSoubor, ref DataTable aRetData, KSLogProcess aLogProcesu)
		{
			string strRet = "";

			if (File.Exists(aSoubor))
			{

				// Open the file using a stream reader.
				try
				{
					using (StreamReader reader = new StreamReader(aSoubor, Encoding.UTF8))
					{
						string sLine = "";
						string[] sloupce = { "os_cislo", "cislo_pom","kompetence", "typ_kompetence", "procento"};

						// As in the goal reader, an empty file or a header with fewer than five
						// fields throws into the catch.
						string[] lHead = reader.ReadLine().Split(';');

						// Example: the header "os_cislo;cislo_pom;kompetence;procento" fails at i
						// = 3. The message names column 4 and typ_kompetence, since it shows i +
						// 1.
						for (int i = 0; i < 5; i++)
						{
							lHead[i] = lHead[i].Trim();
							if (lHead[i] != sloupce[i])
							{
								// Something goes wrong, string don't correspond with required columns in datatable!
                                throw new Exception("Sloupec číslo " + (i + 1) + " není " + sloupce[i] + ". Struktura importního souboru zřejmě neodpovídá požadovanému formátu. První řádek musí obsahovat následující názvy sloupců: os_cislo,cislo_pom,kompetence,typ_kompetence,procento");
							}
							DataColumn dc = new DataColumn(lHead[i]);
							aRetData.Columns.Add(dc);
						}
                        // id becomes the sixth column, index 5. The looked-up evaluation id lands
                        // there for lines of exactly five fields.
                        DataColumn dcId = new DataColumn("id");
                        aRetData.Columns.Add(dcId);

                        while ((sLine = reader.ReadLine()) != null)
						{
							lHead = sLine.Split(';');
							string without_quot = "";

							if (lHead.Length > 0)
							{
								without_quot = lHead[0];
							}

							decimal param;
							// The personal number is parsed as decimal. Empty or non-numeric text
							// gives 0, so the line is skipped by the check below.
							decimal.TryParse(without_quot, out param);

							if (param < 1)
							{
								// V některém řádku importního csv není platné číslo (osobní číslo), tak tento řádek preskocime-
								aLogProcesu.WriteLine("V některém řádku není vyplněno Os.číslo proto nebude importován. Může být způsobeno prázdným řádkem.");
								continue;
							}

							int cislo_pom;
							// A line with a single field makes lHead[1] throw, and the catch below
							// then turns it into an error for the whole file.
							if (!int.TryParse(lHead[1], out cislo_pom))
							{
								// V některém řádku importního csv není platné číslo poměru, tak tento řádek preskocime-
								aLogProcesu.WriteLine("V některém řádku není vyplněno Číslo poměru proto nebude importován. Může být způsobeno prázdným řádkem.");
								continue;
							}

                            // The evaluation is found by action, personal number and employment
                            // number. With several matches, the highest id is taken.
                            string selSqlCislo_ciloveho = "select max(id) from hz_hod_hla where "
                                + " id_ha = " + SqlPrikaz.ValueToString(aIdHa) 

                                + " and os_cislo = " + SqlPrikaz.ValueToString(param) 

                                + " and cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom);

                            Int32 idSouboru = 0;
                                idSouboru = SqlPrikaz.ExecuteScalarInt32(selSqlCislo_ciloveho, 0);
                            // Lines without a positive evaluation id are dropped without a log
                            // entry.
                            if (idSouboru > 0)
                            {
                                // The id is appended after the last field. With five fields it
                                // lands at index 5, the id column. With six fields, e.g. from a
                                // trailing ';', it goes to index 6, where CopyRowData stops, so id
                                // stays null and ImportKompetenci skips the row. With four fields
                                // it lands in procento and id stays null as well.
                                Array.Resize<string>(ref lHead, lHead.Length + 1);
                                lHead[lHead.Length -1] = idSouboru.ToString();
                                aRetData.Rows.Add(CopyRowData(lHead, aRetData.NewRow()));

                            }
                            
						}

					}

				}
				catch (System.Exception e)
				{
					// The text is logged in the finally block below and also returned to
					// ImportKompetenci, which then stops.
					strRet = "V procesu importu kompetencí byla vyvolána výjimka: " + e.Message;
				}
				finally {
					if (strRet != "")
					{
						aLogProcesu.WriteLine(strRet);
					}
				}
			}
			else
			{
				// A missing file is logged and reported without touching aRetData.
				aLogProcesu.WriteLine("Soubor " + aSoubor + " nebyl nalezen.");
				return "Soubor " + aSoubor + " nebyl nalezen.";
			}
			return strRet;
		}

		#endregion
		#region Private a protected Definitions

		/// <summary>
		/// Metoda provede kopírování hodnot z "source" do "target" bez ohledu na to, jaké prvky v "target" DataRow existují.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		private static DataRow CopyRowData(string[] source, DataRow target)
		{
            // source[i] goes to column i. If source has more entries than the row has columns, the
            // first index past the last column throws and the row is returned with the columns
            // filled so far. If it has fewer, the remaining columns keep DBNull. Example: 20
            // fields into the 18-column goal table fill columns 0 to 17, and index 18 ends the
            // copy.
            try
            {
                for (int i = 0; i < source.Length; i++)
                {
                    target[i] = source[i];
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                return target;
            }
            return target;
		}

		/// <summary>
		/// Writes one goal into hz_hod_cil, matched by evaluation (idp), goal number, staEdt and
		/// druh 1. A match is updated; otherwise a record with the next position number is
		/// inserted. The matching ref counter rises when the call returns more than 0, and that
		/// result is returned.
		/// </summary>
		private static int ZapisDoTabulky(StructCile parStructCile, ref int parPocetInsertovanych, ref int parPocetUpdatovanych)
		{
			int retPc = 0;
			int ret = 0;
			// If several records match, the one with the highest id is updated.
			string cislaExSql = "select max(id) from hz_hod_cil where " 
                + " idp = " + SqlPrikaz.ValueToString(parStructCile.idHodnoceni) + " and cil = "
                + SqlPrikaz.ValueToString(parStructCile.idCil) + " and sta_edt = " + SqlPrikaz.ValueToString(parStructCile.staEdt) + " and druh = " + 1;
			int cisloEx = 0;
			cisloEx = SqlPrikaz.ExecuteScalarInt32(cislaExSql, 0);
			if (cisloEx > 0)
			{
				// The update replaces text, expected output, weight, both values, note and zdroj,
				// and keeps idp, cil, sta_edt, pc and datum. Texts go through EscapeSql inside
				// quotes; numbers go through ValueToString.
				ret = SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_cil SET " 
                    + " text = '" + EscapeSql(parStructCile.nazevCile) + "', "
                    + " ocek_vystup = '" + EscapeSql(parStructCile.ocekVystup) + "', "
                    + " vaha = " + SqlPrikaz.ValueToString(parStructCile.vahaCile) + ", "
					+ " hodnota = " + SqlPrikaz.ValueToString(parStructCile.hodnotaCilova) + ", "
					+ " hodnoceni = " + SqlPrikaz.ValueToString(parStructCile.hodnotaDosazena) + ", "
					+ " poznamka = '" + EscapeSql(parStructCile.poznamkaCile) + "', "
                    + " zdroj = " + SqlPrikaz.ValueToString(6) + " "
					+ " WHERE id = " + SqlPrikaz.ValueToString(cisloEx)
					, true, null);
				if (ret > 0) { parPocetUpdatovanych++; }
			}
			else
			{
				// The new position is the highest pc among this evaluation's druh 1 records with
				// the same staEdt, plus one. Example: with pc 1, 2 and 3 present the new goal gets
				// 4, and if the query gives 0 it gets 1.
				string cislaSql = "select max(pc) from hz_hod_cil where "
                    + " idp = " + SqlPrikaz.ValueToString(parStructCile.idHodnoceni) 
                    + " and druh = " + SqlPrikaz.ValueToString(1) + " and sta_edt = " + SqlPrikaz.ValueToString(parStructCile.staEdt);
				retPc = 0;
				retPc = SqlPrikaz.ExecuteScalarInt32(cislaSql, 0);
				retPc++;

				// {0} marks the place of the id value, and InsertWithSerial is given the table and
				// id column names for it. datum is set to today's date.
				ret = SqlPrikaz.InsertWithSerial("INSERT INTO hz_hod_cil(id,idp,pc,druh,cil,sta_edt,text,ocek_vystup,vaha,hodnota,hodnoceni,datum,poznamka,zdroj ) VALUES( " +
					"{0}, " +
					SqlPrikaz.ValueToString(parStructCile.idHodnoceni) + "," +
					SqlPrikaz.ValueToString(retPc) + "," +
					SqlPrikaz.ValueToString(1) + "," +
					SqlPrikaz.ValueToString(parStructCile.idCil) + "," +
                    SqlPrikaz.ValueToString(parStructCile.staEdt) + ",'" +
					EscapeSql(parStructCile.nazevCile) + "','" +
					EscapeSql(parStructCile.ocekVystup) + "'," +
					SqlPrikaz.ValueToString(parStructCile.vahaCile) + "," +
					SqlPrikaz.ValueToString(parStructCile.hodnotaCilova) + "," +
					SqlPrikaz.ValueToString(parStructCile.hodnotaDosazena) + ","+
					SqlPrikaz.ValueToString(DateTime.Today) + ",'" +
					EscapeSql(parStructCile.poznamkaCile) + "'," +
					SqlPrikaz.ValueToString(6) +
					")"
			, "hz_hod_cil", "id", true, null);
				if (ret > 0) { parPocetInsertovanych++; }
            }
			return ret;
		}

		/// <summary>
		/// Writes one competency score into hz_hod_pol, matched by evaluation, competency number
		/// and staEdt. A match only gets new points and zdroj; otherwise a record with the next
		/// position number is inserted. The counters and return value work as in the goal overload.
		/// </summary>
		private static int ZapisDoTabulky(StructKomp parStructKomp, ref int parPocetInsertovanych, ref int parPocetUpdatovanych)
		{
			int retPc = 0;
			int ret = 0;
			string cislaExSql = "select max(id) from hz_hod_pol where "
                + " idp = " + SqlPrikaz.ValueToString(parStructKomp.idHodnoceni) + " and pozadavek = " 
                + SqlPrikaz.ValueToString(parStructKomp.pozadavek) + " and sta_edt = " + SqlPrikaz.ValueToString(parStructKomp.staEdt);
			int cisloEx = 0;
			cisloEx = SqlPrikaz.ExecuteScalarInt32(cislaExSql, 0);
			if (cisloEx > 0)
			{
				ret = SqlPrikaz.ExecuteNonQuery("UPDATE hz_hod_pol SET "
                    + " body_obd = " + SqlPrikaz.ValueToString(parStructKomp.bodyObd) + ", "
                    + " zdroj = " + SqlPrikaz.ValueToString(6) + " "
					+ " WHERE id = " + SqlPrikaz.ValueToString(cisloEx)
					, true, null);
				if (ret > 0) { parPocetUpdatovanych++; }
			}
			else
			{
				// Positions are counted per evaluation and staEdt only, with no druh condition.
				string cislaSql = "select max(pc) from hz_hod_pol where "
					+ " idp = " + SqlPrikaz.ValueToString(parStructKomp.idHodnoceni) + " and sta_edt = " + SqlPrikaz.ValueToString(parStructKomp.staEdt);
				retPc = 0;
				retPc = SqlPrikaz.ExecuteScalarInt32(cislaSql, 0);
				retPc++;

				// os_cislo and vaha are written as the fixed values 0 and 1, not taken from the
				// struct.
				ret = SqlPrikaz.InsertWithSerial("INSERT INTO hz_hod_pol(id,idp,pc,pozadavek,sta_edt,body_obd,os_cislo,vaha,zdroj ) VALUES( " +
					"{0}, " +
					SqlPrikaz.ValueToString(parStructKomp.idHodnoceni) + "," +
					SqlPrikaz.ValueToString(retPc) + "," +
					SqlPrikaz.ValueToString(parStructKomp.pozadavek) + "," +
					SqlPrikaz.ValueToString(parStructKomp.staEdt) + "," +
					SqlPrikaz.ValueToString(parStructKomp.bodyObd) + "," +
                    SqlPrikaz.ValueToString(0) + "," +
                    SqlPrikaz.ValueToString(1) + "," +
                    SqlPrikaz.ValueToString(6) + 
					")"
			, "hz_hod_pol", "id", true, null);
				if (ret > 0) { parPocetInsertovanych++; }
			}
			return ret;
		}

		/// <summary>
		/// Doubles each single quote so the text can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s. null stays null, and concatenation then writes it as an empty literal.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Writes one log line with the personal number, the employment number and the reason the
		/// row was rejected.
		/// </summary>
		private static void ZapisLog(KSLogProcess pLog, string pPar1, string pPar2, string pPar3)
		{
			pLog.WriteLine("Pro osobní číslo: " + pPar1 + " a poměr: " + pPar2 + " Není platný údaj: " + pPar3);
		}

        #endregion
    }
}
