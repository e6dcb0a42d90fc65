/*
 * Imports notification records from XML, either each *.xml file in the Prichozi subfolder of a
 * storage directory or a single XML string, and loads the new ones into the eneschopenka database
 * table. ImportXmlFile reads one source into a DataTable whose columns copy the properties of
 * eNeschopenka, one row per notification element. ImportXmlFiles merges those tables across files
 * and records a file/flag row per file. ImportXml2Table drives the whole run: it filters rows by
 * variable symbol, skips duplicates, builds INSERT statements by reflection, and then calls
 * Prichozi2Archiv to move files flagged "true" to Archiv. Progress and errors go to a KSLogProcess
 * log and a ref error string instead of propagating as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.ENeschopenka
{
    /// <summary>
    /// Zajišťuje Import datových souborů eNeschopenky
    /// </summary>
    public class ENeschopenka
    {
        /// <summary>
        /// Subfolder names under the storage root. Prichozi is scanned for input and Archiv
        /// receives imported files. Odchozi is only created by PrepareDirectory and is not used
        /// elsewhere in this class.
        /// </summary>
        internal string pathSubDirectoryA = "Archiv";
        internal string pathSubDirectoryO = "Odchozi";
        internal string pathSubDirectoryP = "Prichozi";

        /// <summary>
        /// Element names whose values ImportXmlFile skips when its local akt flag is false.
        /// Membership is checked after renaming, so an address element inside AdresaIcpe, for
        /// example Ulice turned into icpUlice, no longer matches these entries.
        /// </summary>
        internal List<string> listAmp = new List<string>();
        /// <summary>
        /// Element names whose values ImportXmlFile skips when its local poledko flag is false. The
        /// entries are lowercase, and List.Contains compares strings exactly, so they only match
        /// element names spelled in that exact case.
        /// </summary>
        internal List<string> listVych = new List<string>();
        /// <summary>Definice akci, kdy neguje kritérium aktualni !!! </summary>
        public ENeschopenka()
        {
            listAmp.Add("Ulice");
            listAmp.Add("CisloPopisne");
            listAmp.Add("CisloOrientacni");
            listAmp.Add("NazevObce");
            listAmp.Add("PostovniSmerovaciCislo");
            listAmp.Add("KodStatu");
            listAmp.Add("DatumAdresaOd");
            listAmp.Add("DatumAdresaDo");

            listVych.Add("datumvychazkyod");
            listVych.Add("datumvychazkydo");
            listVych.Add("casod");
            listVych.Add("casdo");
            

        }
        
        /// <summary>
        /// Provede import XML souborů do Json formátu
        /// </summary>
        /// <param name="parPathDirectory">Cesta k Adresáři s XML soubory</param>
        /// <param name="parErr">Pokud není prázná znamená hlášení o problému</param>
        /// <returns></returns>
        public string ImportXmlFiles2Json(string parPathDirectory, ref string parErr)
        {
            // The file/flag table needs the two string columns that ImportXmlFiles writes into. It
            // is discarded afterwards, and only the merged data is serialized.
            DataTable listFiles = new DataTable();
            listFiles.Columns.Add("file", typeof(string));
            listFiles.Columns.Add("flag", typeof(string));
            return F_Json.Serialize(ImportXmlFiles(parPathDirectory, ref listFiles, ref parErr));
        }


        /// <summary>
        /// Provede import XML souborů z daného adresáře. 
        /// Vrací DataTable se sjednocenými daty všech plně 
        /// nebo parciálně úspěšně importovaných souborů. 
        /// Pro každý importovaný soubor se přidá údaj do parListFiles.
        /// </summary>
        /// <param name="parPathDirectory">Cesta k Adresáři s XML soubory</param>
        /// <param name="parListFiles"> Reference na DataTable! Tabulka zpracovaných souborů ve formátu file, flag, kde file je název souboru a flag říká je-li soubor úspěšně (true) nebo neúspěšně (false) zpracován.</param>
        /// <param name="parErr">Pokud není prázná znamená hlášení o problému</param>
        /// <returns>Vrací DataTable se sjednocenými daty všech plně nebo parciálně úspěšně importovaných souborů</returns>
        public DataTable ImportXmlFiles(string parPathDirectory, ref DataTable parListFiles, ref string parErr)
        {
            // The log file name is read from the FileNameAttribute on the eNImportXml enum value,
            // so every import method here writes to the same log.
            KSLogProcess logProcesu = new KSLogProcess(KSLogPro.SeznamLogProcesu.eNImportXml.GetAttributeOfType<FileNameAttribute>().Value); //Záznam do KS_eN_Import_XML.log

            DataTable parDataTable = new DataTable();
            try
            {
                // An empty path falls back to the eN_uloziste parameter. A null path throws here
                // and ends up in the catch below, which returns an empty table.
                if (parPathDirectory.Trim()=="")
                {
                    parPathDirectory = Parametr_cti.Get("eN_uloziste").Trim();
                }
                // PrepareDirectory creates the Archiv, Odchozi and Prichozi subfolders. If that
                // fails, parErr is already set and an empty table with no columns is returned.
                if (!PrepareDirectory(ref parPathDirectory, ref parErr, logProcesu))
                {
                    return (parDataTable);
                }
                
                int I = 0;
                // Only the top level of Prichozi is searched. Subfolders are not scanned.
                string[] arrayXml = Directory.GetFiles(Path.Combine(parPathDirectory, pathSubDirectoryP), "*.xml");
                if (arrayXml.Length<1)
                {
                    logProcesu.WriteLine("V uložišti " + Path.Combine(parPathDirectory, pathSubDirectoryP) + " nebyl nalezen žádný XML soubor ke zpracování.");
                }
                foreach (string file in arrayXml)
                {
                    //jméno souboru
                    string fileName = Path.GetFileName(file);
                    // The check is case-insensitive, so names such as A.XML are accepted.
                    if (fileName.ToLower().Contains(".xml") )
                    {
                        // An apostrophe is only logged and the file is still imported. Later
                        // DataTable.Select expressions double apostrophes so these names can still
                        // be looked up.
                        if (fileName.ToLower().Contains("'"))
                        {
                            logProcesu.WriteLine("Soubor: "+ file + " obsahuje apostrof.");
                        }
                        // The flag starts as "null". ImportXmlFile changes it to "false" only when
                        // parsing throws. ImportXml2Table later sets it per row to "true" or
                        // "false", and only "true" files are archived.
                        string flag = "null";
                        DataTable listTable = ImportXmlFile(file.Trim(), ref flag, ref parErr, logProcesu);
                        DataRow listFileRow = parListFiles.NewRow();
                        // The name is stored lowercase while the data rows keep the original case.
                        // The lookup in ImportXml2Table still matches because DataTable.Select
                        // compares strings case-insensitively by default.
                        listFileRow["file"] = fileName.ToLower();
                        listFileRow["flag"] = flag;
                        parListFiles.Rows.Add(listFileRow);
                        // Every table from ImportXmlFile has the same eNeschopenka schema. The
                        // first Merge copies that schema into the empty result, and later merges
                        // append rows, since no primary key is set.
                        parDataTable.Merge(listTable);
                        I++;
                    }                   
                }
            }
            catch (Exception Ex)
            {
                // An exception stops processing of the remaining files. Rows merged before it are
                // still returned, and parErr keeps only the last message.
                logProcesu.WriteLine("Při zpracování XML souborů: " + parPathDirectory + " došlo k chybě: " + Ex.Message);
                parErr = "Poslední chyba: " + Ex.Message;
            }
            return parDataTable;
        }
        /// <summary>
        /// Importuje XML soubory ze zadaného adresáře do tabulky ENESCHOPENKA
        /// </summary>
        /// <param name="parPath2Files">Adresář s XML dokumenty</param>
        /// <param name="parErr">Pokud není prázná znamená hlášení o problému</param>
        public int ImportXml2Table(string parPath2Files, ref string parErr)
        {
            KSLogProcess logProcesu = new KSLogProcess(KSLogPro.SeznamLogProcesu.eNImportXml.GetAttributeOfType<FileNameAttribute>().Value); //Záznam do KS_eN_Import_XML.log

            logProcesu.WriteLine("");
            logProcesu.WriteLine("*************************************************************");
            logProcesu.WriteLine("*********    ..........   S T A R T   ..........   **********");
            logProcesu.WriteLine("*************************************************************");

            // Source type 1 means aXmlZdroj is a storage directory.
            return ImportXml2Table(parPath2Files, 1, ref parErr, logProcesu);

        }

        /// <summary>
        /// Importuje XML řetězec do tabulky ENESCHOPENKA
        /// </summary>
        /// <param name="aXmlString"></param>
        /// <param name="aErr"></param>
        /// <returns></returns>
        public int ImportXmlString2Table(string aXmlString, ref string aErr)
        {
            KSLogProcess logProcesu = new KSLogProcess(KSLogPro.SeznamLogProcesu.eNImportXml.GetAttributeOfType<FileNameAttribute>().Value); //Záznam do KS_eN_Import_XML.log

            logProcesu.WriteLine("");
            logProcesu.WriteLine("*************************************************************");
            logProcesu.WriteLine("*********    ..........   S T A R T   ..........   **********");
            logProcesu.WriteLine("*************************************************************");

            // Source type 2 means aXmlZdroj is the XML text itself.
            return ImportXml2Table(aXmlString, 2, ref aErr, logProcesu);
        }

        /// <summary>Importuje XML soubory nebo String uložený v proměnné do tabulky ENESCHOPENKA</summary>
        /// <param name="aXmlZdroj">odkaz na soubor s epidemický XML nebo XML ve formě textového řetězce</param>
        /// <param name="aXmlTyp">odkaz na typ zdroje, 1 nebo 2</param>
        /// <param name="aErr">Pokud není prázný znamená hlášení o problému</param>
        /// <param name="aLogProcesu">Zdroj pro vkládání zaznamů do logu, typicky KS_eN_Import_XML.log</param>
        public int ImportXml2Table(string aXmlZdroj, int aXmlTyp, ref string aErr, KSLogProcess aLogProcesu)
        {
            //Zpracuj XML 1- soubory, 2- String a vrať DataTable
            //Import DataTable do tabulky ENESCHOPENKA
            int resultInt = 0;
            // searchExpression is declared outside the try so the catch can flag the file whose
            // row was being inserted when the failure happened.
            string searchExpression = "";
            string fileFlag = "";
            DataTable dtSource;
            // There is one file/flag row per source. For a string source the single row is named
            // "XML string", the same value ImportXmlFile writes into each row's file column, so
            // the per-row lookup finds it.
            DataTable listFiles = new DataTable(); listFiles.Columns.Add("file", typeof(string)); listFiles.Columns.Add("flag", typeof(string));
            DataRow fileRow;
            if (aXmlTyp==1)
            {
                // The return value is not checked here. ImportXmlFiles calls PrepareDirectory
                // again and returns an empty table if it fails. Passing by ref replaces an empty
                // path with the eN_uloziste root, which the archive step later uses.
                PrepareDirectory(ref aXmlZdroj, ref aErr, aLogProcesu);
                dtSource = ImportXmlFiles(aXmlZdroj, ref listFiles, ref aErr);
            }
            else
            {
                dtSource = ImportXmlFile(aXmlZdroj, ref fileFlag, ref aErr, aLogProcesu);
                fileRow = listFiles.NewRow();
                fileRow["file"] = "XML string";
                fileRow["flag"] = fileFlag;
                listFiles.Rows.Add(fileRow);
            }
            aLogProcesu.WriteLine("Počet řádků návratové tabulky: "+dtSource.Rows.Count);
            
           

            // With no rows, the method returns -2 before the try block. The archive step therefore
            // does not run, and all input files stay in Prichozi.
            if (dtSource.Rows.Count < 1)
            {
                if (aXmlZdroj.Trim()=="") aXmlZdroj = "***nenastaveno***";
                aLogProcesu.WriteLine("Počet řádků návratové tabulky je nulový. Možné příčiny:  Není nastavena správná cesta k uložišti. Absence XML souborů, nebo jejich nesprávný formát v uložišti. Nastavené uložiště: " + Path.Combine(aXmlZdroj, pathSubDirectoryP));
                aLogProcesu.WriteLine("Cestu k uložišti nastavíte v rozšiřujících parametrech skupina 9 parametr eN_uloziste");
                aLogProcesu.WriteLine("Aktuálně nastavené uložiště: " + Path.Combine(aXmlZdroj, pathSubDirectoryP));
                // An earlier, more specific error message is kept. The generic text is used only
                // when aErr is still empty.
                if (aErr == null || aErr == "") aErr = "Počet vhodných souborů ke zpracování je nulový.";
                return -2;
            }        

            //import do DB
            try
            {
                DataTable vsTable = new DataTable();
                // The allowed variable symbols are c_pole1 of persons of type vl or sh, plus every
                // non-null var_symb from pobocky. Both queries alias the value as vs, so the
                // merged table has a single vs column for the Select filter below.
                DataTable vsTable1 = SqlPrikaz.ExecuteCommand("select c_pole1 as vs from osoby o, osoby_typ t where o.id_osoby = t.id_osoby and typ in ('vl','sh')");
                DataTable vsTable2 = SqlPrikaz.ExecuteCommand("select distinct var_symb as vs from pobocky where var_symb is not null");
                vsTable.Merge(vsTable1);
                vsTable.Merge(vsTable2);

                // A row counts as a duplicate when a stored row has the same six key values.
                // command2 adds idpripadu, zmenaatributu and poznamka and is used only for
                // ZmenaDpnInfo rows, so change records are treated as duplicates only when those
                // values also match.
                string command1 = "SELECT count(*) FROM eneschopenka";
                command1 += " WHERE rodnecislo=@rodnecislo AND typvety=@typvety AND cislorozhodnuti=@cislorozhodnuti AND datumneschopenod=@datumneschopenod AND datumneschopendo=@datumneschopendo AND datumvystavenikedn=@datumvystavenikedn";

                string command2 = "SELECT count(*) FROM eneschopenka";
                command2 += " WHERE rodnecislo=@rodnecislo AND typvety=@typvety AND cislorozhodnuti=@cislorozhodnuti AND datumneschopenod=@datumneschopenod AND datumneschopendo=@datumneschopendo AND datumvystavenikedn=@datumvystavenikedn AND idpripadu=@idpripadu AND zmenaatributu=@zmenaatributu AND poznamka=@poznamka";

                // The column list follows the property order of eNeschopenka and leaves out only
                // file. The {0} in VALUES sits in the first column's position, while the value
                // loop skips both id and file. The columns therefore line up only when id is the
                // first property GetProperties returns.
                string Command = "INSERT INTO eneschopenka (";
                PropertyInfo[] pInfoArray = typeof(eNeschopenka).GetProperties();
                foreach (PropertyInfo pInfo in pInfoArray)
                {
                    if (pInfo.Name != "file")
                    {
                        Command += pInfo.Name + ",";
                    }
                }
                // This removes the trailing comma left by the loop.
                Command = Command.Remove(Command.Length - 1, 1);
                Command += ") VALUES ({0},";

                foreach (DataRow row in dtSource.Rows)
                {
                        // This finds the file/flag row of the file this data row came from.
                        // Apostrophes are doubled so the name is a valid literal in the Select
                        // expression.
                        searchExpression = "file = '" + row["file"].ToString().Trim().Replace("'", "''") + "'";
                        DataRow[] foundFileFlag = listFiles.Select(searchExpression);
                
                        // The variable symbol filter is skipped only for the customer VALNETEC.
                        if (!AlriDor.Zakaznik.IsCurrent("VALNETEC")) //U MVCRu eNka neklade žádné omezení u vs.
                        {

                            // Apart from the one customer checked by Zakaznik.IsCurrent, a row is
                            // inserted only if its variable symbol appears in vsTable. A rejected
                            // row is logged and its file is flagged "false".
                            string vsExpression = "vs='" + row["variabilnisymbol"].ToString().Trim().Replace("'", "''") + "'";
                            if (vsTable.Select(vsExpression).Length < 1) //Firemní eNka nepatří mezi uživatele
                            {
                                aLogProcesu.WriteLine("Variabilní symbol " + vsExpression.Trim() + " pro ID notifikace " + row["idnotifikace"]?.ToString() + " nepatří do databáze.");
                                // The flag belongs to the whole file, and later rows overwrite it.
                                // For example, if a file's first row is rejected and its second
                                // row is inserted, the flag ends as "true" and the file is
                                // archived.
                                foundFileFlag[0]["flag"] = "false";
                                continue;
                            }
                        }

                    // Each row starts from a fresh copy of the INSERT prefix, so values from
                    // earlier rows never carry over.
                    string Command2 = Command;
                    string strCommand = command1;
                    ParametryPrikazu pr = new ParametryPrikazu();
                    SqlPrikaz.AddInParametr(pr, "rodnecislo", DbType.String, row["rodnecislo"]);
                    SqlPrikaz.AddInParametr(pr, "typvety", DbType.String, row["typvety"]);
                    SqlPrikaz.AddInParametr(pr, "cislorozhodnuti", DbType.String, row["cislorozhodnuti"]);
                    SqlPrikaz.AddInParametr(pr, "datumneschopenod", DbType.DateTime, row["datumneschopenod"]);
                    SqlPrikaz.AddInParametr(pr, "datumneschopendo", DbType.DateTime, row["datumneschopendo"]);
                    SqlPrikaz.AddInParametr(pr, "datumvystavenikedn", DbType.DateTime, row["datumvystavenikedn"]);
                    string strVal = row["typvety"].ToString();

                    if (row["typvety"].ToString() == "ZmenaDpnInfo")
                    {
                        strCommand = command2;
                        SqlPrikaz.AddInParametr(pr, "idpripadu", DbType.String, row["idpripadu"]);
                        SqlPrikaz.AddInParametr(pr, "zmenaatributu", DbType.String, row["zmenaatributu"]);
                        SqlPrikaz.AddInParametr(pr, "poznamka", DbType.String, row["poznamka"]);
                    }

                    // A null scalar counts as 0. A duplicate still marks its file "true", so a
                    // file whose rows are all already stored is archived without inserting
                    // anything.
                    if (GetNullOrData.GetInt32(SqlPrikaz.ExecuteScalar(strCommand, pr), 0) > 0)
                    {
                        aLogProcesu.WriteLine("Duplicitní záznam pro rodné číslo : " + row["rodnecislo"].ToString() + " typ záznamu: " + row["typvety"].ToString() + " číslo rozhodnutí: " + row["cislorozhodnuti"].ToString());
                        foundFileFlag[0]["flag"] = "true";
                    }
                    else
                    {
                        ParametryPrikazu parameters = new ParametryPrikazu();
                        // The same pInfoArray is iterated as for the column list, so the values
                        // come out in the same order as the columns.
                        foreach (PropertyInfo pInfo in pInfoArray)
                        {
                            string PropName = pInfo.Name;
                            // An empty DataRow cell holds DBNull, whose ToString is "", so the
                            // null-or-empty checks below also catch missing values.
                            object objectValue = row[PropName];
                            if (PropName != "id" && PropName != "file")
                            {

                                // Empty values get defaults before insertion. nazevzamestnavatel
                                // and variabilnisymbol become a single space, koddruhucinnosti and
                                // nazevdruhucinnosti become "0", and prizn_zprac becomes "n". The
                                // property names are compared exactly.
                                if (PropName == "nazevzamestnavatel")
                                {
                                    if (objectValue == null || objectValue.ToString() == "")
                                    {
                                        objectValue = " ";
                                    }
                                }

                                if (PropName == "variabilnisymbol")
                                {
                                    if (objectValue == null || objectValue.ToString() == "")
                                    {
                                        objectValue = " ";
                                    }
                                }

                                if (PropName == "koddruhucinnosti")
                                {
                                    if (objectValue == null || objectValue.ToString() == "")
                                    {
                                        objectValue = "0";
                                    }
                                }

                                if (PropName == "nazevdruhucinnosti")
                                {
                                    if (objectValue == null || objectValue.ToString() == "")
                                    {
                                        objectValue = "0";
                                    }
                                }
                                if (PropName == "prizn_zprac")
                                {
                                    if (objectValue == null || objectValue.ToString() == "")
                                    {
                                        objectValue = "n";
                                    }
                                }

                                // Values are embedded in the statement text as literals produced
                                // by SqlPrikaz.ValueToString, not passed as parameters.
                                Command2 += SqlPrikaz.ValueToString(objectValue) + ",";
                            }

                        }
                        Command2 = Command2.Remove(Command2.Length - 1, 1);
                        Command2 += ")";
                        //korekce spoušť nefunguje
                        char from1 = '–';
                        char to1 = '-';
                        Command2 = Command2.Replace(from1, to1);

                       
                        // The table name and the key column name are passed to
                        // SqlPrikaz.InsertWithSerial together with the statement containing the
                        // {0} placeholder.
                        SqlPrikaz.InsertWithSerial(Command2, "eneschopenka", "id", true);
                        foundFileFlag[0]["flag"] = "true";
                    }
                }
                // The result becomes 1 once the loop finishes, whether or not any rows were
                // inserted. The other possible results are -2 when nothing was parsed and -3 when
                // a database step throws.
                resultInt += 1;

            }
            catch (Exception Ex)
            {
                aLogProcesu.WriteLine("Při importu DataTable -> eNeschopenka došlo k chybě: " + Ex.Message);
                aLogProcesu.WriteLine("Upřesnění chyby - innerexception: " + Ex.InnerException?.Message);
                aLogProcesu.WriteLine("Upřesnění chyby - innerexception: " + Ex.InnerException?.InnerException?.Message);
                // The file whose row was being processed is flagged "false" so it stays in
                // Prichozi. If the failure came before the first row, searchExpression is still
                // empty, Select returns all rows, and the first file is flagged.
                listFiles.Select(searchExpression)[0]["flag"] = "false";
                aErr = "Při vkládání záznamů do tabulky ENESCHOPENKA došlo k chybě. Více v KS_eN_Import_XML.log.";
                resultInt = -3;
            }
            finally
            {
                //přesun souborů do ARCHIV
                Prichozi2Archiv(aXmlZdroj, listFiles, ref aErr, aLogProcesu);
            }
            // The finally block has already moved files flagged "true" to Archiv, on both the
            // success path and the -3 path.
            return resultInt;
        }

        /// <summary>
        /// Import vlastní XML souboru ať už je jeden, nebo více
        /// </summary>
        /// <param name="aXmlZdroj"></param>
        /// <param name="aFileFlag">při chybě je nastaven na "false", popis chyby se vrací v aErr</param>
        /// <param name="aErr"></param>
        /// <param name="aLogProcesu"></param>
        public DataTable ImportXmlFile(string aXmlZdroj, ref string aFileFlag, ref string aErr, KSLogProcess aLogProcesu)
        {
            //Zpracuj XML soubor a vrať DataTable

            bool isNotFile = false;
            // The reader is declared outside the try so the finally block can close it even when
            // parsing throws.
            XmlTextReader xmlReader = null;
            DataTable resultTable = new DataTable();
            eNeschopenka aENeschopenka = new eNeschopenka();
            try
            {
                //je ve zdroji plná cesta k souboru ?
                aXmlZdroj = aXmlZdroj.Trim();
                // An empty source throws before any columns are added. The catch then returns a
                // table with no columns and sets the flag to "false".
                if (aXmlZdroj=="")
                {
                    throw new Exception("Název souboru nebo řetězce XML není naplněn.");
                }
                // isNotFile is true when aXmlZdroj is the path of an existing file. Otherwise the
                // text must contain the DZDPNOdpoved marker, so a path to a missing file is
                // rejected below.
                if (File.Exists(aXmlZdroj))
                {
                    isNotFile = true;
                }
                if (!isNotFile)
                {
                    if (!aXmlZdroj.Contains("DZDPNOdpoved"))
                    {
                        throw new Exception("Soubor XML v daném uložišti neexistuje nebo XML řetězec neobsahuje DZDPNOdpoved.");
                    }
                }

                //Tabulku stanovíme podle PropertyInfo vlastnosti objektu eNeschopenka 
                foreach (PropertyInfo property in typeof(eNeschopenka).GetProperties())
                {
                    // The columns copy the property names and types of eNeschopenka.
                    // DataColumnCollection falls back to case-insensitive lookup, so an element
                    // name such as IdNotifikace matches the lowercase column idnotifikace that
                    // ImportXml2Table reads. A value that cannot be converted to its column type
                    // throws and ends parsing of this source.
                    resultTable.Columns.Add(property.Name, property.PropertyType);
                }

                // vs, dtOd and dtDo are read from the Zamestnavatel and IntervalNotifikaci
                // elements. They are never reset, so they are copied into every notification row
                // that closes after they were read.
                string strElement = "";
                string strVal = "";
                string dtOd = "";
                string dtDo = "";
                string vs = "";

                aLogProcesu.WriteLine("Zpracování souboru: " + aXmlZdroj);
                aLogProcesu.WriteLine("---------------------------------------------------------------");
                if (isNotFile)
                {
                    xmlReader = new XmlTextReader(aXmlZdroj);
                }
                else
                {
                    xmlReader = new XmlTextReader(new StringReader(aXmlZdroj));
                }
                // With no resolver, external DTDs and entities referenced by the XML are not
                // fetched.
                xmlReader.XmlResolver = null;
                // Whitespace nodes are skipped so that the single Read after an element's start
                // reaches its text node directly.
                xmlReader.WhitespaceHandling = WhitespaceHandling.None; 
                
                while (xmlReader.Read())
                {
                    
                    
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element: //- start a Node, <tag>
                            strElement = KorekceNazvuTagu(xmlReader.LocalName);
                            strVal = xmlReader.Value;
                            string record;
                            switch (strElement)
                            {
                                case null:
                                    break;
                                case "DZDPN":
                                    break;
                                // Each of these five notification elements becomes one row. The
                                // inner loop consumes the reader up to the element's own end tag,
                                // so the outer loop resumes after the notification.
                                case "VznikDpnInfo":
                                case "TrvaniDpnInfo":
                                case "UkonceniDpnInfo":
                                case "ZmenaDpnInfo":
                                case "StornoDpnInfo":

                                    // adresaicpe switches address element names to their
                                    // icp-prefixed columns. akt and poledko gate the listAmp and
                                    // listVych names.
                                    bool adresaicpe = false;
                                    bool akt = true;
                                    bool poledko = true;
                                    // Repeated ZmenaAtributu values are joined into one string.
                                    // For example, the values A and B give "A;B;", which is
                                    // trimmed to "A;B" when the notification closes.
                                    string zmenaAtributu = "";
                                    
                                    record = "Zpracování notifikace typu: " + strElement;

                                    DataRow notifRow = resultTable.NewRow();

                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.Element) //- start a Node, <tag>
                                        {

                                            strElement = KorekceNazvuTagu(xmlReader.LocalName);

                                            // These renames map element names onto the existing
                                            // column names. For example, NazevZamestnavatele
                                            // becomes NazevZamestnavatel and DatumVystaveniKeDni
                                            // becomes DatumVystaveniKeDn.
                                            if (strElement == "NazevZamestnavatele") strElement = "NazevZamestnavatel";
                                            if (strElement == "IdentifikacniCisloOrganizace") strElement = "IdentifikacniCislo";
                                            if (strElement == "DatumVystaveniKeDni") strElement = "DatumVystaveniKeDn";


                                            // Prefix mode starts at AdresaIcpe and stays on until
                                            // the end tag of AdresaIcpe, AdresaMistaPobytu or
                                            // Vychazky.
                                            if (strElement == "AdresaIcpe") adresaicpe = true;

                                            if (strElement == "DatumVznikuNotifikace") strElement = "DatumVznikuNotif";
                                            
                                            if (adresaicpe)
                                            {
                                                if (strElement == "Ulice") strElement = "icpUlice";
                                                if (strElement == "CisloPopisne") strElement = "icpCisloPopisne";
                                                if (strElement == "CisloOrientacni") strElement = "icpCisloOrientacni";
                                                if (strElement == "NazevObce") strElement = "icpNazevObce";
                                                if (strElement == "PostovniSmerovaciCislo") strElement = "icpPostovniSmerova";
                                                if (strElement == "KodStatu") strElement = "icpKodStatu";
                                            }
                                            else
                                            {
                                                // Outside AdresaIcpe the postal code goes to
                                                // PostovniSmerovaciC. Inside it, the code goes to
                                                // icpPostovniSmerova.
                                                if (strElement == "PostovniSmerovaciCislo") strElement = "PostovniSmerovaciC";
                                            }
                                            

                                            // Elements without a matching column are either the
                                            // listed container elements, which are ignored
                                            // silently, or other names, which are logged as
                                            // unknown.
                                            if (resultTable.Columns.Contains(strElement))
                                            {
                                                bool vratHodnotu = true;
                                                if (listAmp.Contains(strElement) && !akt) vratHodnotu = false;
                                                if (listVych.Contains(strElement) && !poledko) vratHodnotu = false;

                                                if (vratHodnotu)
                                                {
                                                    // The reader advances to the element's content and
                                                    // takes its trimmed value. For an element without
                                                    // text, the value of the next node is taken instead.
                                                    xmlReader.Read();
                                                    strVal = xmlReader.Value.Trim();
                                                    if (strElement == "ZmenaAtributu")
                                                    {
                                                        zmenaAtributu += strVal + ";";
                                                    }
                                                    else
                                                    {
                                                        if (strElement == "IdNotifikace")
                                                        {
                                                            aLogProcesu.WriteLine(record + "   ID notifikace: " + strVal);
                                                            aLogProcesu.WriteLine("......................................................");
                                                        }
                                                        // The value is assigned by column name, and DataRow
                                                        // converts the string to the column's type.
                                                        notifRow[strElement] = strVal;
                                                    }
                                                }
                                                
                                            }
                                            else
                                            {
                                                //Element nemusí mít mapu
                                                bool logNeznamy = true;
                                                if (strElement == "Zamestnanec") logNeznamy = false;
                                                if (strElement == "Zamestnani") logNeznamy = false;
                                                if (strElement == "Lekar") logNeznamy = false;
                                                if (strElement == "LekarVystavil") logNeznamy = false;
                                                if (strElement == "LekarPotvrdil") logNeznamy = false;
                                                if (strElement == "LekarRozhodl") logNeznamy = false;
                                                if (strElement == "AdresaIcpe") logNeznamy = false;
                                                if (strElement == "UpresneniNeschopnosti") logNeznamy = false;
                                                if (strElement == "AdresaMistaPobytu") logNeznamy = false;
                                                if (strElement == "Vychazky") logNeznamy = false;
                                                if (strElement == "IntervalVychazek") logNeznamy = false;
                                                if (logNeznamy)
                                                {
                                                    aLogProcesu.WriteLine("Neznámý element: " + strElement);
                                                }
                                            }
                                        }
                                        // When the notification's end tag arrives, the row is
                                        // completed with the source name, the shared vs and
                                        // interval values, the joined ZmenaAtributu and TypVety,
                                        // then added. The break then returns control to the outer
                                        // read loop.
                                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                                        {
                                            strElement = KorekceNazvuTagu(xmlReader.LocalName);
                                            if (strElement == "VznikDpnInfo" || strElement == "TrvaniDpnInfo" || strElement == "UkonceniDpnInfo" || strElement == "ZmenaDpnInfo" || strElement == "StornoDpnInfo")
                                            {
                                                if (isNotFile)
                                                {
                                                    notifRow["file"] = Path.GetFileName(aXmlZdroj);
                                                }
                                                else
                                                {
                                                    notifRow["file"] = "XML string";
                                                }
                                                if (vs.Trim() != "")
                                                {
                                                    // Convert.ToDecimal and Convert.ToDateTime use the
                                                    // current culture. A value that does not parse
                                                    // throws, which ends this source, although rows
                                                    // already added are kept.
                                                    notifRow["vs"] = Convert.ToDecimal(vs);
                                                }

                                                if (dtOd.Trim() != "")
                                                {
                                                    notifRow["datumod"] = Convert.ToDateTime(dtOd);
                                                }
                                                if (dtDo.Trim() != "")
                                                {
                                                    notifRow["datumdo"] = Convert.ToDateTime(dtDo);
                                                }

                                                if (zmenaAtributu.Length>0)
                                                {
                                                    notifRow["ZmenaAtributu"] = zmenaAtributu.Left(zmenaAtributu.Length-1);
                                                }
                                                else
                                                {
                                                    notifRow["ZmenaAtributu"] = "";
                                                }

                                                // TypVety holds the corrected element name.
                                                // ImportXml2Table checks it for ZmenaDpnInfo to
                                                // choose the stricter duplicate query.
                                                notifRow["TypVety"] = strElement;
                                                resultTable.Rows.Add(notifRow);
                                                break;
                                            }

                                            // The end of any of these three blocks turns off icp
                                            // prefixing for the address elements that follow.
                                            if (strElement == "AdresaIcpe")
                                            {
                                                adresaicpe = false; //akce konec adresy
                                            }

                                            if (strElement == "AdresaMistaPobytu")
                                            {
                                                adresaicpe = false; //akce konec adresy
                                            }
                                            if (strElement == "Vychazky")
                                            {
                                                adresaicpe = false; //akce konec adresy
                                            }
                                        }
                                    }
                                    
                                    break;

                                // This loop reads up to the end of Zamestnavatel and keeps only
                                // the text of its VS child. Its tag names are not passed through
                                // KorekceNazvuTagu.
                                case "Zamestnavatel":   //z elementu Zamestnavatel se přebírá pouze VS
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.Element) //- start a Node, <tag>
                                        {
                                            strElement = xmlReader.LocalName;
                                            if (strElement == "VS")
                                            {
                                                xmlReader.Read();
                                                vs = xmlReader.Value.Trim();
                                            }
                                        }

                                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                                        {
                                            strElement = xmlReader.LocalName;
                                            if (strElement == "Zamestnavatel")
                                            {
                                                break; 
                                            }
                                        }
                                    }

                                    break;
                                    


                                // This loop reads up to the end of IntervalNotifikaci. DatumOd and
                                // DatumDo are stored as strings and converted when each
                                // notification closes.
                                case "IntervalNotifikaci":  //z elementu IntervalNotifikaci se přebírá DatumOd a DatumDo
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.Element) //- start a Node, <tag>
                                        {
                                            strElement = xmlReader.LocalName;
                                            if (strElement == "DatumOd")
                                            {
                                                xmlReader.Read();
                                                dtOd = xmlReader.Value.Trim();
                                            }
                                            if (strElement == "DatumDo")
                                            {
                                                xmlReader.Read();
                                                dtDo = xmlReader.Value.Trim();
                                            }
                                        }

                                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                                        {
                                            strElement = xmlReader.LocalName;
                                            if (strElement == "IntervalNotifikaci")
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    break;


                                default:
                                    break;
                            }


                            break;

                        case XmlNodeType.Text: //Text within a node
                            strElement = xmlReader.Value;
                            break;

                        case XmlNodeType.EndElement: // / End a node (like </tag>)
                            strElement = xmlReader.Value;
                            break;
                    }

                }
                xmlReader.Close();
                // The count covers every notification row built from this source.
                aLogProcesu.WriteLine("Počet zpracovaných řádků: " + resultTable.Rows.Count);
                aLogProcesu.WriteLine("---------------------------------------------------------------");

            }
            catch (Exception Ex)
            {
                //leč je error stále vrať datatable, protože nemusí jít o celou dávku??
                aLogProcesu.WriteLine("Při zpracování souboru: " + aXmlZdroj + " došlo k chybě: " + Ex.Message);
                // The rows completed before the error are still returned and imported by
                // ImportXml2Table. There, each inserted or duplicate row sets the flag back to
                // "true", replacing this "false".
                aErr = Ex.Message;
                aFileFlag = "false";
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }

            return resultTable;
        }


        /// <summary>
        /// Příprava adresářů Archiv, Odchozi a Prichozi
        /// </summary>
        /// <param name="parLogProcesu"></param>
        public bool PrepareDirectory(ref string parPathDirectory, ref string parErr, KSLogProcess parLogProcesu)
        {
            // The same eN_uloziste fallback as ImportXmlFiles is applied. Because the path is
            // passed by ref, the caller sees the resolved root.
            bool ok = false;
            if (parPathDirectory.Trim() == "")
            {
                parPathDirectory = Parametr_cti.Get("eN_uloziste").Trim();
            }
            string PathDirectory="";
            try
            {
                // PathDirectory always holds the subfolder currently being handled, so the error
                // message names the one that failed. Directory.CreateDirectory also creates a
                // missing root.
                PathDirectory = Path.Combine(parPathDirectory, pathSubDirectoryA);
                if (!Directory.Exists(PathDirectory))
                {
                    Directory.CreateDirectory(PathDirectory);
                }
                PathDirectory = Path.Combine(parPathDirectory, pathSubDirectoryO);
                if (!Directory.Exists(PathDirectory))
                {
                    Directory.CreateDirectory(PathDirectory);
                }
                PathDirectory = Path.Combine(parPathDirectory, pathSubDirectoryP);
                if (!Directory.Exists(PathDirectory))
                {
                    Directory.CreateDirectory(PathDirectory);
                }

                ok = true;
            }
            catch (Exception ex)
            {
                parLogProcesu.WriteLine("Při pokusu o vytvoření adresáře " + PathDirectory + " došlo k chybě " + ex.Message);
                parErr = "Při pokusu o vytvoření adresáře " + PathDirectory + " došlo k chybě " + ex.Message;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Přesouvá importované soubory z doručených do archivu
        /// </summary>
        /// <param name="parPathDirectory"></param>
        /// <param name="parListFiles"></param>
        /// <param name="parErr"></param>
        /// <param name="parLogProcesu"></param>
        public bool Prichozi2Archiv(string parPathDirectory, DataTable parListFiles, ref string parErr, KSLogProcess parLogProcesu)
        {
            // The result is true only if every "true"-flagged file was moved. ImportXml2Table
            // ignores the return value, but parErr is overwritten on an exception.
            bool ok = true;
            string strFileName="";
            try
            {
                foreach (DataRow row in parListFiles.Rows)
                {
                    strFileName = Convert.ToString(row["file"]);

                    // Only files flagged "true" are moved. Files flagged "false" or "null" stay in
                    // Prichozi to be picked up again by the next run.
                    if (Convert.ToString(row["flag"]) != "true") continue;

                    if (File.Exists(Path.Combine(parPathDirectory, pathSubDirectoryP, strFileName)))
                    {
                        // An existing archive copy is never overwritten. The file stays in
                        // Prichozi, the case is logged and ok becomes false.
                        if (File.Exists(Path.Combine(parPathDirectory, pathSubDirectoryA, strFileName)))
                        {
                            parLogProcesu.WriteLine("Soubor " + Path.Combine(parPathDirectory, pathSubDirectoryA, strFileName) + " v archivu již existuje!");
                            ok = false;
                        }
                        else
                        {
                            System.IO.File.Move(Path.Combine(parPathDirectory, pathSubDirectoryP, strFileName), Path.Combine(parPathDirectory, pathSubDirectoryA, strFileName));
                        }
                    }
                    else
                    {
                        parLogProcesu.WriteLine("Soubor " + Path.Combine(parPathDirectory, pathSubDirectoryP, strFileName) + ", který se proces snaží přemístit do ARCHIVU neexistuje!");
                        ok = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so files listed after the failing one are not moved
                // in this run.
                parLogProcesu.WriteLine("Při pokusu o kopírování souboru do archivu nastala výjimka" + ex.Message);
                parErr = ex.Message;
                ok = false;
            }

            return ok;
        }


        /// <summary>
        /// Korekce chybných názvů tagů
        /// </summary>
        /// <param name="parNazevTagu"></param>
        /// <returns></returns>
        public static string KorekceNazvuTagu(string parNazevTagu)
        {
            // Only the five exact "...Type" notification names are shortened. For example,
            // ZmenaDpnInfoType becomes ZmenaDpnInfo, and any other name, including null, is
            // returned unchanged.
            string result = parNazevTagu;
            if (parNazevTagu == "VznikDpnInfoType") result = "VznikDpnInfo";
            if (parNazevTagu == "TrvaniDpnInfoType") result = "TrvaniDpnInfo";
            if (parNazevTagu == "UkonceniDpnInfoType") result = "UkonceniDpnInfo";
            if (parNazevTagu == "ZmenaDpnInfoType") result = "ZmenaDpnInfo";
            if (parNazevTagu == "StornoDpnInfoType") result = "StornoDpnInfo";

            return result;
        }

    }
}
