/*
 * Exports organisational units, active employees and current work places from the payroll database
 * into three semicolon-separated CSV files in a target folder, logging progress to a file in the
 * same folder. ExportAll points the shared AlriDor database handle at the "mzdy" connection, sets
 * the target prefix and log path, then runs the three exports in a fixed order. Each export reads
 * rows through SqlPrikaz and builds every line field by field with Zapis. It adds the header
 * titles only while handling the first produced row, keeps the lines in memory, and writes its
 * file once reading is done. The exports rely on the _cil field that ExportAll sets, so they
 * assume ExportAll has run first. DBValueToString turns each value into text and leaves DBNull and
 * unformattable values empty.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using BelnoTro;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;


namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia
{
    public class OKbaseCSV
    {
        /// <summary>
        /// Column separator placed between values by Zapis; values are written without quoting.
        /// </summary>
        private string _oddelovac = ";";
        /// <summary>
        /// Target path prefix; file names are appended directly, so it needs a trailing directory
        /// separator, e.g. "C:\exp\" gives "C:\exp\zamestnanci.csv".
        /// </summary>
        private string _cil = "";
        private string _logFile = "";

        /// <summary>
        /// The first log write truncates any previous log, and later writes append. Each section
        /// logs its title, runs, then logs "...&lt;OK&gt;", so an exception leaves the log ending
        /// at the failing section and the later files unwritten.
        /// </summary>
        public void ExportAll(string aCil)
        {
            // Assigns the shared AlriDor.Globals.Db before any export queries run; the assignment
            // remains in place after this method returns.
            AlriDor.Globals.Db = AlriDor.Data.DatabasePodleParam.Create("mzdy");
            _cil = aCil;
            _logFile = _cil + "OKbaseExport.log";
            // Format "s" gives a sortable timestamp of the form yyyy-MM-ddTHH:mm:ss.
            string mojeHlaska = DateTime.Now.ToString("s") + " Zahájení exportu pro OKbase";

            WriteRecord(_logFile, mojeHlaska, false);
            WriteRecord(_logFile, "", true);

            WriteRecord(_logFile, "Organizační jednotka", true);
            this.OrganizacniJednotky();
            WriteRecord(_logFile, "...<OK>", true);

            WriteRecord(_logFile, "Zaměstnanci", true);
            this.Zamestnanci();
            WriteRecord(_logFile, "...<OK>", true);

            WriteRecord(_logFile, "Pracovní místa", true);
            this.PracovniMista();
            WriteRecord(_logFile, "...<OK>", true);

            WriteRecord(_logFile, "", true);
            mojeHlaska = DateTime.Now.ToString("s") + " Ukončení exportu pro OKbase";
            WriteRecord(_logFile, mojeHlaska, true);
        }

        /// <summary>
        /// Opens, writes one line and closes the file on every call, so each log line reaches disk
        /// immediately; aAppend false recreates the file.
        /// </summary>
        void WriteRecord(string aFileName, string aRecord, bool aAppend)
        {
            StreamWriter w = new StreamWriter(aFileName, aAppend);
            w.WriteLine(aRecord);
            w.Close();
        }
                
        //export aktivních zaměstnanců
        private void Zamestnanci()
        {
            // Today's date as an SQL literal, used to keep employees whose exit date is today or
            // later or is unset.
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string hlavicka = "";
            // True until the first row is complete; while true, each Zapis on hlavicka adds the
            // matching column title, so the header lines up one for one with the data fields.
            bool prvniPruch = true;
            StringCollection dataRadky = new StringCollection();
            //--------------------------------------------------------------
            string strCmd = "SELECT pracovnici.os_cislo, prijmeni, jmeno, titul, titul_za"
                + ", cislo_pom, druh_pom, prac_pom.datum_nastupu, prac_pom.datum_ukonc"
                + ", prac_pom.hod_uvazek, prac_pom.id_pracmist"
                + " FROM pracovnici, prac_pom WHERE pracovnici.os_cislo = prac_pom.os_cislo"
                + " AND (pracovnici.datum_vystupu >= " + datum + " OR pracovnici.datum_vystupu IS NULL)"
                + " ORDER BY pracovnici.os_cislo";

            // The join yields one output row per employment relationship, so an employee with two
            // relationships appears twice, ordered by personal number.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strCmd, null))
            {
                while (dr.Read())
                {
                    // The direct casts of os_cislo, cislo_pom, hod_uvazek and id_pracmist require
                    // non-null values of exactly decimal, short, decimal and int; anything else
                    // throws InvalidCastException.
                    string dataRadek = "";
                    string logRadek = "";
                    object hodnota = null;
                    //-------------------------------------------      
                    decimal cislo = (decimal)dr["os_cislo"];
                    Zapis(ref dataRadek, cislo, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Os. číslo", "");
                    //-------------------------------------------      
                    hodnota = GetNullOrData.GetDbString(dr, "prijmeni");
                    Zapis(ref dataRadek, hodnota, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Příjmeni", "");
                    //-------------------------------------------      
                    hodnota = GetNullOrData.GetDbString(dr, "jmeno");
                    Zapis(ref dataRadek, hodnota, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Jméno", "");
                    //-------------------------------------------      
                    hodnota = GetNullOrData.GetDbString(dr, "titul");
                    Zapis(ref dataRadek, hodnota, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Titul před", "");
                    //-------------------------------------------      
                    hodnota = GetNullOrData.GetDbString(dr, "titul_za");
                    Zapis(ref dataRadek, hodnota, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Titul_za", "");
                    //-------------------------------------------      
                    string druhPom = (string)dr["druh_pom"];
                    // druh_pom is cast straight to string before being mapped through
                    // Ciselniky.GetDruhPom, so that column must be non-null.
                    druhPom = Ciselniky.GetDruhPom(druhPom);
                    Zapis(ref dataRadek, druhPom, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Druh PPV", "");
                    //-------------------------------------------     
                    short cisloPom = (short)dr["cislo_pom"];
                    Zapis(ref dataRadek, cisloPom, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Číslo PPV", "");
                    //-------------------------------------------      
                    hodnota = GetNullOrData.GetDbDateTime(dr, "datum_nastupu");
                    // Format "d.M.yyyy" writes day and month without leading zeros; a DBNull date
                    // gives an empty field.
                    Zapis(ref dataRadek, hodnota, "d.M.yyyy");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Datum vzniku pracovního poměru zaměstnance", "");
                    //-------------------------------------------          
                    hodnota = GetNullOrData.GetDbDateTime(dr, "datum_ukonc");
                    Zapis(ref dataRadek, hodnota, "d.M.yyyy");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Datum ukončení pracovního poměru zaměstnance", "");
                    //-------------------------------------------      
                    StrDovolena dovInfo = new Dovolena(cislo, cisloPom).DovInfo();
                    // One DovInfo call per relationship supplies all three entitlement columns,
                    // each written with an empty format through Convert.ToString.
                    Zapis(ref dataRadek, dovInfo.NarokPredmin, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Dovolená předloňská", "");
                    //-------------------------------------------  
                    Zapis(ref dataRadek, dovInfo.NarokMin, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Dovolená loňská", "");
                    //-------------------------------------------  
                    Zapis(ref dataRadek, dovInfo.NarokLetos, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Dovolená letošní", "");
                    //-------------------------------------------  
                    decimal uvazek = (decimal)dr["hod_uvazek"];
                    // Example: 7.5 gives 37.5. With an empty format the decimal is written by
                    // Convert.ToString, so the decimal mark follows the current culture.
                    uvazek = uvazek * 5; //přepočet na týdenní
                    Zapis(ref dataRadek, uvazek, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Skutečná pracovní doba (týdenní)", "");
                    //-------------------------------------------  
                    int idPracMist = (int)dr["id_pracmist"];
                    Zapis(ref dataRadek, idPracMist, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Kód pracovního místa, na které je PPV zaměstnance zařazeno", "");
                    //-------------------------------------------  
                    DateTime? datumOd = null;
                    // Left null when no state applies; a null boxes to a null reference, which
                    // DBValueToString writes as an empty field because it is neither DateTime nor
                    // decimal.
                    DateTime? datumDo = null;
                    int? idMimoStavu = null;
                    // MimoStav fills the state id and its from/to dates for today through the ref
                    // arguments. When its return value exceeds 1, only a notice is logged, and the
                    // values it returned are still exported.
                    if (ZdrojZprac.MimoStav(cislo
                        , cisloPom
                        , DateTime.Today.Date
                        , ref idMimoStavu
                        , ref datumOd
                        , ref datumDo) > 1) //více mimostavů platných k tomuto dni
                    {
                        logRadek = "...Oznámení: Pro osobní číslo <" + cislo.ToString() + "> a číslo poměru <" + cisloPom.ToString()
                            + "> bylo nalezeno více absencí!";
                        WriteRecord(_logFile, logRadek, true);
                    }
                    // With no state id the code "1" is written; otherwise the id is mapped through
                    // Ciselniky.GetEvidStav.
                    string mizdStav = idMimoStavu.HasValue ? Ciselniky.GetEvidStav((int)idMimoStavu) : "1";
                    Zapis(ref dataRadek, mizdStav, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Kód mimoev. Stavu", "");
                    //-------------------------------------------  
                    Zapis(ref dataRadek, datumOd, "d.M.yyyy");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Začátek mimoevidenčního stavu", "");
                    //-------------------------------------------  
                    Zapis(ref dataRadek, datumDo, "d.M.yyyy");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Konec mimoevidenčního stavu", "");
                    //-------------------------------------------  
                    dataRadky.Add(dataRadek);
                    // Cleared only after the first full row is stored, so the header receives each
                    // title exactly once.
                    prvniPruch = false;
                }
            }
            //-------------------------------------------
            StreamWriter w = new StreamWriter(_cil + "zamestnanci.csv", false);
            // The header goes first, then the stored rows. With no rows the header is an empty
            // string and the file holds a single blank line. The finally block closes the writer
            // even if a write fails.
            try
            {
                w.WriteLine(hlavicka);
                foreach (string radek in dataRadky)
                {
                    w.WriteLine(radek);
                }
            }
            finally
            {
                //-------------------------------------------
                w.Close();
            }
        }

        //export pracovních míst
        private void PracovniMista()
        {
            // Without a valid systemizace id the method returns before opening pracovni_mista.csv,
            // so any earlier file in the target folder stays untouched.
            int? idSystemizace = ZdrojZprac.IdPlatneSystemizace();
            if (!idSystemizace.HasValue)
                return;
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string hlavicka = "";
            bool prvniPruch = true;
            StringCollection dataRadky = new StringCollection();
            //--------------------------------------------------------------
            string strCmd = "SELECT P.id_pracmist, P.naz_pracmist"
                + ", S.datum_od, S.datum_do FROM prac_mist P, systemizace S"
                + " WHERE P.id_pracmist = S.id_pracmist AND S.id_systemizace = " + idSystemizace.ToString()
                + " AND ((S.datum_od <= " + datum + " OR S.datum_od IS NULL)"
                + " AND (S.datum_do >= " + datum + " OR S.datum_do IS NULL))"
                + " AND S.typ_polozky = 1" // aby neexportovalo i podřízená PM s pomocí prac. míst
                + " ORDER BY P.id_pracmist";
            // Selects work places of the current systemizace whose validity range contains today,
            // with an open start or end counting as valid, ordered by id.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strCmd, null))
            {
                while (dr.Read())
                {
                    string dataRadek = "";
                    object hodnota = null;
                    //-------------------------------------------      
                    hodnota = GetNullOrData.GetDbString(dr, "naz_pracmist");
                    Zapis(ref dataRadek, hodnota, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Název pracovního místa", "");
                    //-------------------------------------------      
                    int id = (int)dr["id_pracmist"];
                    Zapis(ref dataRadek, id, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Kód pracovního místa", "");
                    //-------------------------------------------          
                    DateTime? platnostOd, platnostDo;
                    // PlatnostPM supplies the validity dates through out parameters; either may be
                    // null, which gives an empty field.
                    DataZprac.PlatnostPM(id, out platnostOd, out platnostDo);
                    Zapis(ref dataRadek, platnostOd, "d.M.yyyy");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Platnost od", "");
                    //-------------------------------------------         
                    Zapis(ref dataRadek, platnostDo, "d.M.yyyy");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Platnost do", "");
                    //-------------------------------------------      
                    string kodOrgJednotky = BelnoTro.ZdrojZprac.StrediskoFromPracMistAtrib(id);
                    // The unit code comes from the work place's attributes. OrganizacniJednotky
                    // uses the same lookup, so codes written here match codes in the units file.
                    Zapis(ref dataRadek, kodOrgJednotky, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Zařazení pracovního místa do organizační jednotky", "");
                    //-------------------------------------------      
                    string kodVedene = "";
                    // KodVedeneOJ is an instance method, so a DataZprac is created for each row;
                    // it receives both the work place id and its unit code.
                    DataZprac dZpr = new DataZprac();
                    kodVedene = dZpr.KodVedeneOJ(id, kodOrgJednotky);
                    Zapis(ref dataRadek, kodVedene, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Kód organizační jednotky, kterou místo vede", "");
                    //-------------------------------------------  
                    dataRadky.Add(dataRadek);
                    prvniPruch = false;
                }
            }
            //-------------------------------------------
            StreamWriter w = new StreamWriter(_cil + "pracovni_mista.csv", false);
            try
            {
                w.WriteLine(hlavicka);
                foreach (string radek in dataRadky)
                {
                    w.WriteLine(radek);
                }
            }
            finally
            {
                //-------------------------------------------
                w.Close();
            }
        }

        //export organizačních jednotek
        private void OrganizacniJednotky()
        {
            // Same early return as PracovniMista; organizacni_jednotky.csv is then not written at
            // all.
            int? idSystemizace = ZdrojZprac.IdPlatneSystemizace();
            if (!idSystemizace.HasValue)
                return;
            string datum = SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            string hlavicka = "";
            bool prvniPruch = true;
            StringCollection dataRadky = new StringCollection();
            //--------------------------------------------------------------
            string strCmd = "SELECT P.id_pracmist FROM prac_mist P, systemizace S"
                + " WHERE P.id_pracmist = S.id_pracmist AND S.id_systemizace = " + idSystemizace.ToString()
                + " AND ((S.datum_od <= " + datum + " OR S.datum_od IS NULL)"
                + " AND (S.datum_do >= " + datum + " OR S.datum_do IS NULL))"
                + " AND S.typ_polozky = 1"; // aby neexportovalo i podřízená PM s pomocí prac. míst
            // Unit codes already exported. One row is produced per distinct unit, taken from the
            // first work place that maps to it; the query has no ORDER BY, so which work place
            // comes first follows the database's row order.
            List<String> kodyOJ = new List<String>();
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strCmd, null))
            {
                while (dr.Read())
                {
                    string dataRadek = "";
                    int id = (int)dr["id_pracmist"];
                    //zpracovavam jen joj, ktere jeste nebyly zpracovany
                    string kodOJ = BelnoTro.ZdrojZprac.StrediskoFromPracMistAtrib(id);
                    // Repeated and empty codes are skipped before anything is written, so
                    // prvniPruch stays true until a row is actually produced. Example: work places
                    // mapping to "A", "A" and "" yield one row, for A.
                    if (kodyOJ.Contains(kodOJ) || kodOJ == "")
                        continue;
                    //-------------------------------------------  
                    string nazevOJ = BelnoTro.ZdrojZprac.DejNazevStrediska(kodOJ);
                    Zapis(ref dataRadek, nazevOJ, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Název organizační jednotky", "");
                    //-------------------------------------------      
                    Zapis(ref dataRadek, kodOJ, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Kód organizační jednotky", "");
                    //-------------------------------------------          
                    string kodNadrazeneOJ = BelnoTro.ZdrojZprac.NadrizenaOrgJednotka(id);
                    // The parent is looked up from the work place id, not from the unit code, so
                    // it comes from the first work place seen for this unit.
                    Zapis(ref dataRadek, kodNadrazeneOJ, "");
                    if (prvniPruch)
                        Zapis(ref hlavicka, "Nadřízená organizační jednotka", "");
                    //-------------------------------------------  
                    kodyOJ.Add(kodOJ);               
                    dataRadky.Add(dataRadek);
                    prvniPruch = false;
                }
            }
            //-------------------------------------------
            StreamWriter w = new StreamWriter(_cil + "organizacni_jednotky.csv", false);
            try
            {
                w.WriteLine(hlavicka);
                foreach (string radek in dataRadky)
                {
                    w.WriteLine(radek);
                }
            }
            finally
            {
                //-------------------------------------------
                w.Close();
            }
        }

        /// <summary>
        /// DBNull gives "". With an empty format, any value goes through Convert.ToString and is
        /// trimmed, and a null reference also yields "". With a format, only DateTime and decimal
        /// are formatted; any other type gives "", e.g. an int passed with "d.M.yyyy".
        /// </summary>
        private string DBValueToString(object aObj, string aFormat)
        {
            string radek = "";
            if (aObj != DBNull.Value)
            {
                if (aFormat == "")
                    radek = Convert.ToString(aObj).Trim();
                else if (aObj is DateTime)
                    radek = ((DateTime)aObj).ToString(aFormat);
                else if (aObj is decimal)
                    radek = ((decimal)aObj).ToString(aFormat);
            }
            return radek;
        }

        /// <summary>
        /// Appends one field to the row held by ref. The separator is added only when the row
        /// already has text, so "a" then "b" gives "a;b" and no row starts with a separator.
        /// </summary>
        private void Zapis(ref string aRadek, object aObj, string aFormat)
        {
            string dataValue = DBValueToString(aObj, aFormat);
            if (aRadek.Length > 0)
                aRadek = aRadek + _oddelovac;
            aRadek = aRadek + dataValue;
        }
    }
}
