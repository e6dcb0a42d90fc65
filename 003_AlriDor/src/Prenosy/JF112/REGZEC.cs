/*
 * Turns a REGZEC XML file into CSV text, with one comma-separated line per employee in the file.
 * GetCSVFromXMLFile chains the steps: LoadXML reads the raw text, GetData deserializes it into
 * RegZec25.regzecType, and DataToCSV builds the lines. For each employee, DataToCSV first looks up
 * the personal number in the pracovnici table by client.bno, then, when job data is present, looks
 * up the employment sequence number in prac_pom. Missing optional XML values become empty fields
 * through the GetValueOrEmpty overloads. Any failed lookup aborts the whole conversion with an
 * exception.
 */
using AlriDor.Funkce;
using System;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.JF112
{
    /// <summary>
    /// Třída pro práci s REGZEC XML soubory.
    /// </summary>
    public class REGZEC
    {
        /// <summary>
        /// Načte XML soubor jako text.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public string LoadXML(string aFileName)
        {
            string xmlRaw = string.Empty;

            try
            {
                // The file is always decoded as UTF-8, whatever encoding the XML declaration
                // names.
                xmlRaw = System.IO.File.ReadAllText(aFileName, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Only the original message is carried into the new exception, not the original
                // exception object.
                throw new Exception($"Chyba při načítání XML souboru: {ex.Message}");
            }

            return xmlRaw;
        }

        /// <summary>
        /// Deserializuje XML do objektu RegZec25.regzecType.
        /// </summary>
        public RegZec25.regzecType GetData(string aXML)
        {
            // Parsing is left entirely to F_XML, so the structure of the returned object depends
            // on the RegZec25 types.
            return F_XML.DeserializeFromXml<RegZec25.regzecType>(aXML);
        }

        /// <summary>
        /// Převede REGZEC data na CSV formát. Bude ukládáno do DER.
        /// </summary>
        public string DataToCSV(RegZec25.regzecType regzec)
        {
            var csv = new StringBuilder();

            // Each employee yields exactly one CSV line, in the order the employees appear in the
            // XML.
            foreach (var employee in regzec.employees)
            {
                decimal os_cislo = this._GetOsCislo(employee);
                // A personal number of 0 is treated as "not found", which matches the default
                // value of 0 passed to the lookup queries in _GetOsCislo.
                if (os_cislo == 0)
                {
                    throw new Exception($"Zaměstnanec s client.bno {employee.client.bno} nebyl nalezen v databázi.");
                }

                // The personal number is always the first column, and each field is joined with a
                // bare comma. A value that itself contains a comma is not quoted.
                string line = $"{os_cislo}" +
                    $",{GetValueOrEmpty(() => employee.client.ikmpsv)}"                               //IkmpSv                   [0] [1x]
                    + $",{GetValueOrEmpty(() => employee.client.taxidrezid.stat)}"                  //DruhDokladu              [1] [2x] [0]
                    + $",{GetValueOrEmpty(() => employee.client.taxidrezid.num)}"                   //CisloPasu                [2] [3x] [1]
                    + $",{GetValueOrEmpty(employee.client.taxidrezid?.statchangSpecified ?? false, () => employee.client.taxidrezid.statchang.ToString("dd.MM.yyyy"))}"                    //PlatnostPasu             [3] [4x] [2]
                    + $",{GetValueOrEmpty(() => employee.client.taxidrezid.type)}"                           //VydalPas                 [4] [5x] [3]
                    + $",{GetValueOrEmpty(() => employee.client.proofid.stat)}"           //DruhDokladu              [5] [6x] [4]
                    + $",{GetValueOrEmpty(() => employee.client.proofid.num)}"               //CisloDokladu             [6] [7x] [5]
                    + $",{GetValueOrEmpty(() => employee.client.proofid.type)}";               //VydalDoklad              [7] [8x] [6]

                //Dle formuláře k registraci pojištěnce z portálu ukazatel.cssz.cz
                string adrStatrezCislo = GetValueOrEmpty(() => employee.client.rdr.num); //§10 Číslo popisné přiděleno spisové evidenci

                // GetValueOrEmpty never returns null, so this check only skips the empty string.
                if (adrStatrezCislo?.Length > 0)
                {
                    // A value such as "123/4" has its slash at index 3 and is cut to "123". A
                    // slash at index 0 or no slash leaves the value unchanged.
                    int index = adrStatrezCislo.IndexOf('/'); //§9 Číslo domovní lomeno číslem bytu
                    if (index > 0)
                        adrStatrezCislo = adrStatrezCislo.Substring(0, index);
                }

                // Appends the document's issuing institution and the residence address columns,
                // using the shortened house number from above.
                line += "," + GetValueOrEmpty(() => employee.client.proofid.foreigninst) //VydalDoklad     [9] [6x]
                + $",{GetValueOrEmpty(() => employee.client.rdr.cit)}"                   //Obec             [10] [9x]  
                + $",{GetValueOrEmpty(() => employee.client.rdr.cnt)}"                   //Stat             [11] [10x] 
                + $",{GetValueOrEmpty(() => employee.client.rdr.pnu)}"                   //PSC              [12] [11x] 
                + $",{GetValueOrEmpty(() => adrStatrezCislo)}"//CisloPopisne      [13] [12x] 
                + $",{GetValueOrEmpty(() => employee.client.rdr.str)}"; //Ulice           [14] [13x] 

                //a) zahraniční adresa:

                line += "," + GetValueOrEmpty(() => employee.forin.cit)     // ZahrOb        [15] [14x]
                + "," + GetValueOrEmpty(() => employee.forin.nam)           // ZahrSidlo     [16] [15x]
                + "," + GetValueOrEmpty(() => employee.forin.cnt)           // ZahrStat      [17] [16x]
                + "," + GetValueOrEmpty(() => employee.forin.pnu)           // ZahrPNZ       [18] [17x]
                + "," + GetValueOrEmpty(() => employee.forin.num)           // ZahrCislo     [19] [18x]
                + "," + GetValueOrEmpty(() => employee.forin.str)           // ZahrUlice     [20] [19x]
                + "," + GetValueOrEmpty(() => employee.forin.sec)           // ZahrRajon     [21] [20x]
                + "," + GetValueOrEmpty(() => employee.forin.id)            // ZahrCisloDoku [22] [21x]
                + "," + GetValueOrEmpty(() => employee.forin.cur);          // ZahrMena      [23] [22x]

                //b) typ povolení k pobytu
                line += "," + GetValueOrEmpty(employee.nocitizen?.permfroSpecified ?? false, () => employee.nocitizen.permfro.ToString("dd.MM.yyyy")) // VydanoOd        [24] [23x]
                + "," + GetValueOrEmpty(employee.nocitizen?.permtoSpecified ?? false, () => employee.nocitizen.permto.ToString("dd.MM.yyyy"))        // VydanoDo        [25] [24x]
                + "," + GetValueOrEmpty(() => employee.nocitizen.permid)           // VydavKod        [26] [25x]
                + "," + GetValueOrEmpty(() => employee.nocitizen.issue)            // IdCislo         [27] [26x]
                + "," + GetValueOrEmpty(() => employee.nocitizen.permtype)         // IdDruh          [28] [27x]
                + "," + (employee.nocitizen?.freeacc.ToString() == "A" ? "1" : "") //TrvPracPom       [29] [28x]
                + ",a";                                                                        //PodlVrch         [30] [29x]

                //c) ostatní údaje o cizím státním občanství
                line += "," + GetValueOrEmpty(() => employee.forinreg.state)       // OstStOb         [31] [30x]
                + "," + GetValueOrEmpty(() => employee.forinreg.juris.ToString()); // ZdJurPrac       [32] [31x][24]

                //Důchodci
                string prednostniSpecSazba = null;
                // This column is appended only when pension data exists.
                if (employee.pens != null)
                {
                    string reducedAge = GetValueOrEmpty(() => employee.pens.reducedAge.ToString());
                    string early = GetValueOrEmpty(() => employee.pens.early.ToString());

                    // A reduced-age value of "A" gives "s" and takes precedence over early;
                    // otherwise an early value of "A" gives "a". In all other cases the value is
                    // null, which appends an empty field.
                    prednostniSpecSazba = reducedAge == "A" ? "s"
                     : early == "A" ? "a"
                     : null;

                    line += "," + prednostniSpecSazba; //HavarijniCop [33] [32x] [25]
                }
                line += "," + GetValueOrEmpty(() => employee.fact.highedu); // UrovenVzd [34] [33x] [26]

                //pracovní poměr
                if (employee.job != null)
                {
                    // Must run after _GetOsCislo, because the personal number found there filters
                    // the prac_pom query.
                    var ppv = this._GetPPV(employee, os_cislo);
                    // -1 comes back from _GetPPV when the query returns no rows, or when several
                    // rows could not be narrowed to exactly one.
                    if (ppv.Item2 == -1)
                    {
                        throw new Exception($"Pro zaměstnance s os. číslem {os_cislo} nebyl nalezen pracovní poměr.");
                    }

                    line += $",{ppv.Item2}" //PoradoveCisloPP     [35] [34x] [27]
                    + "," + GetValueOrEmpty(employee.job?.froSpecified ?? false, () => employee.job.fro.ToString("dd.MM.yyyy"))     //DatumPrijetiDo   [36] [35x] [28]
                    + "," + (GetValueOrEmpty(() => employee.job.sme.ToString()) == "A" ? "a" : "n") //Vedouci          [37] [36x] [29]
                    + "," + GetValueOrEmpty(() => employee.job.rel)       // Zarazeni         [38] [37x] [30]
                    + "," + GetValueOrEmpty(() => employee.job.oid);      // Ekvivalent,2)    [39] [38x] [31]
                }

                csv.AppendLine(line);
            }

            return csv.ToString();
        }

        /// <summary>
        /// Zpracuje XML do CSV formátu pro další zpracování.
        /// </summary>
        /// <param name="aFile">Název XML souboru včetně cesty.</param>
        /// <exception cref="Exception"></exception>
        public string GetCSVFromXMLFile(string aFile)
        {
            try
            {
                var xml = this.LoadXML(aFile);
                var regzec = this.GetData(xml);
                return this.DataToCSV(regzec);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the conversion steps are wrapped again, so the message is
                // prefixed twice where inner messages were already folded in. The inner
                // exception's message is appended when one exists.
                throw new Exception($"Chyba při převodu XML na CSV: {ex.Message}{(ex.InnerException != null ? $" Inner exception: {ex.InnerException.Message}" : string.Empty)}");
            }
        }
        /// <summary>
        /// Vrací hodnotu z XML nebo prázdný řetězec, pokud vlastnost neexistuje.
        /// </summary>
        private static string GetValueOrEmpty(Func<string> aValueSelector)
        {
            try
            {
                // A null result is turned into an empty string, so callers can concatenate the
                // value directly.
                return aValueSelector() ?? string.Empty;
            }
            catch (NullReferenceException)
            {
                // Catching NullReferenceException lets a selector walk a chain such as
                // employee.client.rdr.cit without null checks; a null link anywhere yields an
                // empty field.
                return string.Empty;
            }
        }

        /// <summary>
        /// Vrací hodnotu z XML nebo prázdný řetězec, pokud vlastnost není specifikována (*Specified = false) nebo neexistuje.
        /// </summary>
        private static string GetValueOrEmpty(bool aSpecified, Func<string> aValueSelector)
        {
            // The Specified flag is checked before the selector runs, so unset date values are
            // never formatted and written out.
            if (!aSpecified)
                return string.Empty;

            try
            {
                return aValueSelector() ?? string.Empty;
            }
            catch (NullReferenceException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decides which database column _GetOsCislo matches bno against. A true result selects
        /// cssz_ecp; a false result selects rodne_cislo.
        /// </summary>
        private bool _IsEcp(string aNumber)
        {
            string ecp = aNumber;
            // Slashes are removed before the length and position checks, so "12345/6789" is tested
            // as "123456789".
            ecp = ecp.Replace("/", "");

            // Fewer than 9 characters left after removing slashes is treated as malformed input
            // and throws, rather than returning false.
            if (string.IsNullOrEmpty(ecp) || ecp.Length < 9)
            {
                throw new Exception($"Údaj 'employee.client.bno' neodpovídá očekávanému formátu ({aNumber}).");
            }

            //pozice 5-6
            char four = ecp[4]; //5.3
            // Characters are compared by code value. For "123456789", ecp[4] is '5', which lies
            // within '4'..'7', and ecp[5] is '6', which passes the next test, so the result is
            // true.
            if (four < '4' || four > '7')
            {
                return false;
            }

            char five = ecp[5]; //6.ti
            if (five < '6')
            {
                return false;
            }

            return true;
        }

        private decimal _GetOsCislo(RegZec25.employeeType aEmployee)
        {
            string bno = aEmployee.client.bno;

            if (aEmployee.client.bno == null)
            {
                throw new Exception("Údaj 'employee.client.bno' není vyplněn.");
            }

            decimal os_cislo;
            // Single quotes are doubled so the value stays inside the quoted SQL string literal.
            string bnoSql = bno.Replace("'", "''");

            if (this._IsEcp(bno))
            {
                // The query is chosen by _IsEcp. The second argument, 0, is the value DataToCSV
                // treats as not found.
                os_cislo = SqlPrikaz.ExecuteScalarDecimal($"SELECT os_cislo FROM pracovnici WHERE cssz_ecp = '{bnoSql}'", 0);
            }
            else
            {
                os_cislo = SqlPrikaz.ExecuteScalarDecimal($"SELECT os_cislo FROM pracovnici WHERE rodne_cislo = '{bnoSql}'", 0);
            }

            return os_cislo;
        }

        /// <summary>
        /// Najde porovnáním jkz a data nástupu pracovní poměr zaměstnance s osobním číslem aOsCislo. Vrací poř. číslo.
        /// </summary>
        private (decimal, short) _GetPPV(RegZec25.employeeType aEmployee, decimal aOsCislo)
        {
            decimal os_cislo = aOsCislo;
            // The contract start date (contractfro) is used to match prac_pom.datum_nastupu. The
            // job.fro value written to the CSV is a different field.
            DateTime datum_nastupu = aEmployee.job.contractfro;
            short cislo_pom = -1;

            string sql = $"SELECT cislo_pom FROM prac_pom WHERE os_cislo = {os_cislo} AND datum_nastupu = {SqlPrikaz.ValueToString(datum_nastupu)}";
            var result = SqlPrikaz.ExecuteScalarList<short>(sql, -1, true);

            // Exactly one matching employment relationship is accepted directly. Zero rows leave
            // cislo_pom at -1.
            if (result.Count == 1)
            {
                cislo_pom = result[0];
            }
            else if (result.Count > 1) //porovná jkz (work code), hledá další PPV
            {
                // The all-digits check means the text appended to the SQL is a plain numeric
                // literal. Without a numeric job code, the ambiguous result stays -1.
                if (!string.IsNullOrEmpty(aEmployee.job?.prof?.clas) && aEmployee.job.prof.clas.All(char.IsDigit))
                {
                    result = SqlPrikaz.ExecuteScalarList<short>(sql + " AND jkz = " + aEmployee.job.prof.clas, -1, true);
                    if (result.Count == 1)
                    {
                        cislo_pom = result[0];
                    }
                }
            }

            // The first item is just the personal number that was passed in. Callers use only the
            // second item.
            return (os_cislo, cislo_pom);
        }
    }
}
