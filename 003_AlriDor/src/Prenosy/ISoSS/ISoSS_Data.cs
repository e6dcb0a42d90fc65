/*
 * Collects changes recorded in the dbarch archive, turns them into transfer entries keyed by
 * measure kind, reason and effective date, builds the employee data sent with them and stores what
 * comes back. GetChangesInDbArch merges failed changes, changes sent without a result and changes
 * not yet exported, giving each a priority. GetChangesForExport keeps only the lowest priority,
 * routes each entry by source table to a _SetData_ method that derives its key through
 * _GetKeyUpdate, and numbers the measures in _SetOpatreniCislo. GetEmployeesDataForExport then
 * turns the entries into insert or change records, loading current values through _GetEmployeeData
 * and collecting missing required fields in ErrList. SaveZamestnanecIdISoSS and SaveKonverzeDat
 * write results back, while ExcludeRecord and the delete methods maintain the isoss_prenos and
 * isoss_prenos_info rows that decide which changes are picked on the next run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using System.Globalization;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using AlriDor.Personal;
using System.Windows.Forms;
using AlriDor.Exceptions;
using System.Data.SqlClient;
using System.IO;
using AlriDor.Systemizace;
using AlriDor.PracovniMista;
using System.Web.Services.Protocols;
using System.Security.Principal;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace AlriDor.Prenosy.ISoSS
{
    /// <summary>
    /// The instance holds only the lazily parsed external table and the error list; the static
    /// members below read and write the transfer tables without needing an instance, so they can be
    /// called before any data object exists.
    /// </summary>
    public class ISoSS_Data
    {
        #region Instance variables

        /// <summary>
        /// Cache for the table parsed from _ExternalDataBytes; it stays null until ExternalData is
        /// first read, and stays null afterwards when no bytes were given.
        /// </summary>
        private System.Data.DataTable _ExternalData = null;

        /// <summary>
        /// Created by the first _WriteErr call, so ErrList returns null, not an empty list, when
        /// nothing has been reported.
        /// </summary>
        private List<ErrRecord> _ErrList = null;

        /// <summary>
        /// Only stored and returned through ExternalDataFile; the byte-based parsing behind
        /// ExternalData does not read it.
        /// </summary>
        string _ExternalDataFile = string.Empty;

        /// <summary>
        /// Raw semicolon-separated text handed to the byte-array constructor; it is parsed on
        /// demand by the ExternalData getter and never changed afterwards.
        /// </summary>
        private byte[] _ExternalDataBytes;

        #endregion

        #region Properties
        /// <summary>
        /// Parses the bytes on the first read and caches the table; with null bytes the parser
        /// returns null, so every read repeats the attempt and still yields null.
        /// </summary>
        private DataTable ExternalData
        {
            get
            {
                if(_ExternalData == null)
                {
                    _ExternalData = _GetExternalDataEmployees(_ExternalDataBytes);
                }

                return _ExternalData;
            }
            set { _ExternalData = value; }
        }

        public string ExternalDataFile
        {
            get { return _ExternalDataFile; }
            set { _ExternalDataFile = value; }
        }

        /// <summary>
        /// Null until the first error is written; callers have to check for null before iterating
        /// over it.
        /// </summary>
        public List<ErrRecord> ErrList
        {
            get { return _ErrList; }
        }
        #endregion Properties

        #region VytvoreniZpravy
        /// <summary>
        /// Keeps the bytes unparsed; the parsing cost is paid only when ExternalData is first
        /// needed, which happens in _GetExternalValue.
        /// </summary>
        public ISoSS_Data(byte[] aData)
        {
            _ExternalDataBytes = aData;
        }

        public ISoSS_Data()
        {
        }

        /// <summary>
        /// Nacte data z textoveho souboru do DataTable
        /// </summary>
        /// <param name="aFile"></param>
        /// <returns></returns>
        private DataTable _GetExternalDataEmployees(string aFile)
        {
            DataTable dt = new DataTable();
            // An empty path raises a NoticeException shown to the user instead of letting the
            // StreamReader constructor fail.
            if (string.IsNullOrEmpty(aFile))
            {
                throw new NoticeException("Není vybrán soubor s neevidovanými údaji v PeltaTix!");
            }
            char Separator = ';';
            using (StreamReader sr = new StreamReader(aFile))
            {
                string inputRec;
                while ((inputRec = sr.ReadLine()) != null)
                {
                    // Columns.Count is zero only until the first line has been handled, so the
                    // first line always supplies the column names and every later line is a data
                    // row.
                    if (dt.Columns.Count == 0)   // columns
                    {
                        string[] colNames = inputRec.Split(Separator);
                        foreach (string colName in colNames)
                        {
                            DataColumn dc = new DataColumn(colName);
                            dc.AllowDBNull = true;
                            dt.Columns.Add(dc);
                        }
                    }
                    else    // rows
                    {
                        string[] strVal = inputRec.Split(Separator);
                        // Fields map to columns by position; a line with more fields than columns
                        // makes Rows.Add throw, while a shorter line leaves the remaining columns
                        // null.
                        dt.Rows.Add(strVal);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Nacte data z textoveho souboru do DataTable
        /// </summary>
        /// <param name="aData">textoveho souboru</param>
        /// <returns></returns>
        private DataTable _GetExternalDataEmployees(byte[] aData)
        {
            // Null input yields a null table rather than an empty one, which _GetExternalValue
            // treats the same as a table without rows.
            if (aData == null)
            {
                return null;
            }
            DataTable dt = new DataTable();
            char Separator = ';';

            // Decodes with Encoding.Default, the system code page, so accented column names and
            // values only come out right when the bytes were written in that encoding.
            using (StreamReader sr = new StreamReader(new MemoryStream(aData), System.Text.Encoding.Default))
            {
                string inputRec;
                while ((inputRec = sr.ReadLine()) != null)
                {
                    if (dt.Columns.Count == 0)   // columns
                    {
                        string[] colNames = inputRec.Split(Separator);
                        foreach (string colName in colNames)
                        {
                            DataColumn dc = new DataColumn(colName);
                            dc.AllowDBNull = true;
                            // Every column is typed string, so lookups such as the OsCislo filter
                            // in _GetExternalValue compare text and not numbers.
                            dc.DataType = typeof(string);
                            dt.Columns.Add(dc);
                        }
                    }
                    else    // rows
                    {
                        string[] strVal = inputRec.Split(Separator);
                        dt.Rows.Add(strVal);
                    }
                }
            }
            return dt;
        }

        private object _GetExternalValue(decimal aOsCislo, short aCisloPom, string aItem)
        {
            // Reading ExternalData here is what triggers the lazy parse on the first call.
            DataTable dt = this.ExternalData;
            object oValue = null;
            if(dt != null && dt.Rows.Count > 0)
            {
                // The table must have a column named OsCislo; the number is formatted with
                // ToString, so 1234 matches the text '1234' but not '1234.0' or ' 1234'.
                string filter = "OsCislo='" + aOsCislo.ToString() + "'";
                DataRow[] rows = dt.Select(filter);
                // Several rows for one number are ambiguous: an error is added to ErrList and null
                // returned instead of picking one; no matching row also returns null, but
                // silently.
                if(rows.Count() > 1)
                {
                    _WriteErr(ErrCode.Err, "V souboru s externími údaji jsou uvedeny nejednoznačná data pro 'OsCislo=" + aOsCislo.ToString() + "'!");
                }
                else if (rows.Count() == 1)
                {
                    // aItem must name an existing column of the file, otherwise the DataRow
                    // indexer throws.
                    oValue = rows[0][aItem];            
                }
            }
            return oValue;
        }

        /// <summary>
        /// Vrati nazev pracovniho mista
        /// </summary>
        /// <param name="aIdPracMist"></param>
        /// <returns></returns>
        private string _GetMistoSluzebniNazev(int? aIdPracMist)
        {
            // A missing workplace ID gives an empty name, not null, so callers can use the result
            // as text directly.
            if(aIdPracMist == null)
            {
                return "";
            }
            // The name comes from the PracMisto object loaded by the workplace ID.
            PracMisto clPracMist = new PracMisto(aIdPracMist.Value);

            return clPracMist.Nazev;
        }

        /// <summary>
        /// Marked obsolete; maps the trimmed text of a CisUniv entry to a two-digit type code by
        /// exact comparison, so any difference in wording or case gives no code.
        /// </summary>
        [Obsolete("MZ 8.1.2016 Metoda je zastaralá.")]
        private string _GetTypSP(string aDelkaUvazku)
        {
            string typSP = "";
            //vazba s číselníkem
            string cisUnv = CisUniv.Nazev(22, aDelkaUvazku);
            // A length value without a CisUniv entry gives an empty code, the same result as an
            // entry whose text matches none of the branches.
            if (string.IsNullOrEmpty(cisUnv))
            {
                return "";
            }
            cisUnv = cisUnv.Trim();
            if (cisUnv == "Služební poměr na dobu neurčitou")
            {
                typSP = "01";
            }
            else if (cisUnv == "Služební poměr na dobu určitou")
            {
                typSP = "02";
            }
            else if (cisUnv == "Jmenování představeného na dobu neurčitou")
            {
                typSP = "03";
            }
            else if (cisUnv == "Jmenování na dobu určitou pro služební poměr na dobu neurčitou")
            {
                typSP = "05";
            }
            else if (cisUnv == "Jmenování na dobu určitou pro služební poměr na dobu určitou")
            {
                typSP = "06";
            }
            // Unmatched texts return the initial empty string; none of the branches produces code
            // 04.
            return typSP;
        }

        /// <summary>
        /// Maps a role description to a three-digit code by exact match after lower-casing; null,
        /// empty or unknown text gives an empty string, which _CheckNotNullValues reports only if
        /// OznaceniPredstavenyKod is one of the required items.
        /// </summary>
        private string _GetOznaceniPredstavenyKod(string aHodnota)
        {
            string kod = "";
            if(string.IsNullOrEmpty(aHodnota))
            {
                return kod;
            }
            // ToLower uses the current culture and makes 'Ředitel sekce' and 'ředitel sekce' match
            // alike; surrounding spaces are not trimmed, so ' ředitel sekce' gives no code.
            aHodnota = aHodnota.ToLower();

            if (aHodnota == "vedoucí oddělení")
            {
                kod = "515";
            }
            else if (aHodnota == "ředitel odboru")
            {
                kod = "525";
            }
            else if (aHodnota == "vedoucí zastupitelského úřadu")
            {
                kod = "527";
            }
            else if (aHodnota == "personální ředitel spss")
            {
                kod = "528";
            }
            else if (aHodnota == "ředitel sekce")
            {
                kod = "534";
            }
            else if (aHodnota == "náměstek pro řízení sekce")
            {
                kod = "535";
            }
            else if (aHodnota == "státní tajemník")
            {
                kod = "539";
            }
            else if (aHodnota == "vedoucí služebního úřadu")
            {
                kod = "545";
            }
            else if (aHodnota == "náměstek pro státní službu")
            {
                kod = "549";
            }
            return kod;
        }

        /// <summary>
        /// Same scheme as _GetOznaceniPredstavenyKod, applied to deputy descriptions: lower-cased
        /// exact match, with an empty string when nothing matches or the input is empty.
        /// </summary>
        private string _GetOznaceniZastupce(string aHodnota)
        {
            string kod = "";
            if (string.IsNullOrEmpty(aHodnota))
            {
                return kod;
            }
            aHodnota = aHodnota.ToLower();
            if (aHodnota == "zástupce vedoucího oddělení")
            {
                kod = "615";
            }
            else if (aHodnota == "zástupce ředitele odboru")
            {
                kod = "625";
            }
            else if (aHodnota == "zástupce vedoucího zastupitelského úřadu")
            {
                kod = "627";
            }
            else if (aHodnota == "zástupce personálního ředitele spss")
            {
                kod = "628";
            }
            else if (aHodnota == "zástupce státního tajemníka")
            {
                kod = "639";
            }
            else if (aHodnota == "zástupce ředitele sekce")
            {
                kod = "634";
            }
            else if (aHodnota == "zástupce náměstka pro řízení sekce")
            {
                kod = "635";
            }
            else if (aHodnota == "zástupce vedoucího služebního úřadu")
            {
                kod = "645"; 
            }
            return kod;
        }

        /// <summary>
        /// Resolves a municipality name to its region and municipality codes from cis_obci. It
        /// either sets both codes or throws a NoticeException: for no matching row, for several
        /// rows, or for a row with an empty code.
        /// </summary>
        private void _GetPusobisteSluzebni(string aNazevObce, out string aKodRegion, out string aKodObec)
        {
            // Both outputs start as null so that the final check sees null when the query returned
            // no row.
            aKodRegion = null;
            aKodObec = null;

            // For one customer, local unit names are rewritten to the municipality names stored in
            // cis_obci before the lookup, e.g. the headquarters name becomes Praha; all other
            // names pass through unchanged.
            if (Zakaznik.IsCurrent("ZENLELIX"))
            {
                if (aNazevObce == "Ústředí")
                {
                    aNazevObce = "Praha";
                }

                if (aNazevObce == "Praha 6 - Stř. Č.")
                {
                    aNazevObce = "Praha";
                }

                if (aNazevObce == "Ústí n.L.")
                {
                    aNazevObce = "Ústí nad Labem";
                }

                if (aNazevObce == "Č.Budějovice")
                {
                    aNazevObce = "České Budějovice";
                }
            }

            // The name is embedded through SqlPrikaz.ValueToString, so the match is plain equality
            // under the database collation; a trailing space or abbreviation finds nothing.
            string sel = "SELECT cis_obce, nuts4 FROM cis_obci WHERE naz_obce = " + SqlPrikaz.ValueToString(aNazevObce);
            short iCount = 0;
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sel);
                while (dr.Read())
                {
                    iCount++;
                    aKodRegion = GetNullOrData.GetString(dr, "nuts4", true);
                    aKodObec = GetNullOrData.GetString(dr, "cis_obce", true);
                    // The count is tested after the second row has been read, so a duplicated name
                    // throws from inside the loop; the finally block still closes and disposes the
                    // reader.
                    if (iCount > 1)
                    {
                        throw new AlriDor.Exceptions.NoticeException("PusobisteStuzebni. Pro název obce '" + aNazevObce + "' existuje vice záznamů v číselníku 'Obce'!");
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            // Reached with null codes when no row matched, or with empty ones when the row held
            // empty values; both cases raise the same 'not found' notice with the name that was
            // searched.
            if (string.IsNullOrEmpty(aKodRegion) || string.IsNullOrEmpty(aKodObec))
            {
                throw new AlriDor.Exceptions.NoticeException("PusobisteStuzebni. Pro název obce '" + aNazevObce + "' nenalezen záznam v číselníku 'Obce'!");
            }
        }

        /// <summary>
        /// Overload for a workplace ID: reads the values of attribute 53 of the PracMisto and
        /// resolves the first one as a municipality name through the string overload; a null ID
        /// returns null codes without any query.
        /// </summary>
        private void _GetPusobisteSluzebni(int? aIdPracMist, out string aKodRegion, out string aKodObec)
        {
            aKodRegion = null;
            aKodObec = null;
            if(!aIdPracMist.HasValue)
            {
                return;
            }
            string umisteni = "";
            PracMisto clPracMist = new PracMisto(aIdPracMist.Value, true);
            List<StrPracmistoVlastnost> lstVlastnosti = clPracMist.VlastnostiAtributu(53);
            if(lstVlastnosti.Count > 0)     // jednoznačná hodnota atributu
            {
                // Only the first value is used; a null Hodnota stays null through the
                // null-conditional Trim and is caught by the empty check below.
                umisteni = lstVlastnosti[0].Hodnota?.Trim();
            }
            if(string.IsNullOrEmpty(umisteni))
            {
                // A workplace where the attribute is missing or blank stops processing with a
                // notice naming the workplace ID, so no employee is sent without a place.
                throw new NoticeException(string.Format("PusobisteStuzebni. Pro pracovní místo ID = {0} nebyla nalezena hodnota vlatnosti 'Umístění pracoviště'.",aIdPracMist.Value));
            }
            _GetPusobisteSluzebni(umisteni, out aKodRegion, out aKodObec);
        }

        /// <summary>
        /// Vrati obor sluzby podle atributu pracovniho mista
        /// </summary>
        /// <param name="aIdPracMist">ID pracovniho mista</param>
        /// <returns></returns>
        private string _GetSluzbaOborId(int? aIdPracMist)
        {
            // Returns an empty string for no ID; otherwise joins all values of attribute 20, each
            // trimmed, with '|', e.g. values 'A ' and 'B' give 'A|B'; a position without values
            // also gives an empty string.
            if(!aIdPracMist.HasValue)
            {
                return "";
            }
            string retVal = "";
            PracMisto clPracMist = new PracMisto(aIdPracMist.Value, DateTime.Now, true);
            List<StrPracmistoVlastnost> lstVlastnosti = clPracMist.VlastnostiAtributu(20);
            foreach (StrPracmistoVlastnost strVlastnost in lstVlastnosti)
            {
                if (retVal.Length > 0)
                {
                    retVal += @"|";
                }
                retVal += strVlastnost.Hodnota.Trim();
            }
            return retVal;
        }

        /// <summary>
        /// Vrati pozadovane udaje ze systemizace
        /// </summary>
        /// <param name="aIdPracMist">ID pracovniho mista</param>
        /// <returns></returns>
        private string _GetCinnostPopis(int? aIdPracMist)
        {
            // Returns the value of attribute 47 trimmed and cut to at most 5000 characters, so a
            // 6000-character text keeps its first 5000; a missing value stays null rather than
            // becoming empty.
            if (!aIdPracMist.HasValue)
            {
                return "";
            }
            PracMisto clPracMist = new PracMisto(aIdPracMist.Value, DateTime.Now, true);
            string activity = clPracMist.AtributZCis(47)?.Trim();
            activity = activity?.Length > 5000 ? activity.Substring(0, 5000) : activity;
            return activity;
        }

        /// <summary>
        /// Collects the employee's certificates valid today whose code starts with 'UZ' and joins
        /// the remainder of each code with '|'; an employee without such certificates gets an empty
        /// string.
        /// </summary>
        private string _GetZkouskaUredniID(decimal aOsCislo)
        {
            string aZkouskaUredniId = "";
            //zkoušky
            decimal cislOsoby = aOsCislo;
            DateTime dat_konec = DateTime.Now;
            DataTable osv = Vzdelavani.Osvedceni.OsvedZamestnance(cislOsoby, null, dat_konec.Date, null, null);
            
            foreach (DataRow row in osv.Rows)
            {

                string cisOsvedceni = Convert.ToString(row["cis_osve"]).Trim();
                cisOsvedceni = cisOsvedceni.ToUpper();
                // Trim and ToUpper run before the test, so ' uz123' becomes 'UZ123' and yields
                // '123'; a code of exactly 'UZ' fails the length check, and IndexOf over the first
                // two characters only matches at the very start.
                if (!string.IsNullOrEmpty(cisOsvedceni) && cisOsvedceni.Length > 2 && cisOsvedceni.IndexOf("UZ", 0, 2) > -1)
                {
                    if (aZkouskaUredniId.Length > 0)
                    {
                        aZkouskaUredniId += @"|";
                    }
                    // Two matching certificates 'UZ12' and 'UZ7' give '12|7', in the order the
                    // rows were returned.
                    aZkouskaUredniId += cisOsvedceni.Substring(2);
                }
            }
            return aZkouskaUredniId;
        }

        /// <summary>
        /// Loads one person, and with aCisloPom also one employment, into a
        /// ZamestnanecZalozeniData; person fields are always filled, employment fields only when
        /// aCisloPom has a value, and null is returned when the query finds no row.
        /// </summary>
        private ZamestnanecZalozeniData _GetEmployeeData(decimal aOsCislo, short? aCisloPom)
        {
            string selCommand;
            decimal osCislo;
            // Without an employment number only the person tables are read; the second query adds
            // prac_pom joined on os_cislo and cislo_pom, plus the meaning text of the univ_cisel
            // entry that the vykaz column points to.
            if (!aCisloPom.HasValue)
            {
                selCommand = "SELECT z.os_cislo, z.jmeno, z.prijmeni, z.titul, z.titul_za, z.rodne_cislo, z.misto_trv, z.tr_ulice, z.tr_cislo, z.psc_trv, z.kmen_str, s.nazev AS str_nazev, st.kod_znakovy2 AS st_obcanstvi, z.cislo_op, z.cislo_pasu " +
                                " FROM pracovnici z " +
                                " LEFT OUTER JOIN cis_st_prisl st ON z.st_prisl = st.kod_ciselny" +
                                " LEFT OUTER JOIN stred s ON z.kmen_str = s.str" +
                                " WHERE z.os_cislo = " + aOsCislo.ToString();
            }
            else
            {
                selCommand = "SELECT z.os_cislo, z.jmeno, z.prijmeni, z.titul, z.titul_za, z.rodne_cislo, z.misto_trv, z.tr_ulice, z.tr_cislo, z.psc_trv, z.kmen_str, s.nazev AS str_nazev, st.kod_znakovy2 AS st_obcanstvi, z.cislo_op, z.cislo_pasu, " +
                                                 " ppv.cislo_pom, ppv.trida, ppv.mzd_stup, ppv.id_pracmist, ppv.datum_nastupu, ppv.datum_ukonc, ppv.hod_uvazek, ppv.zak_uvazek, ppv.cislo_sluz_oznac, ppv.rozp_kateg, ppv.duvod_ukonc, vyk.vyznam AS vykaz_vyznam, ppv.doplnkova_1, ppv.doplnkova_2" +
                                                 " FROM pracovnici z INNER JOIN prac_pom ppv ON z.os_cislo = ppv.os_cislo" +
                                                " LEFT OUTER JOIN cis_st_prisl st ON z.st_prisl = st.kod_ciselny" +
                                                " LEFT OUTER JOIN stred s ON z.kmen_str = s.str" +    
                                                " LEFT OUTER JOIN univ_cisel vyk ON vyk.cislo = ppv.vykaz AND vyk.id = 25" +
                                                " WHERE ppv.os_cislo = " + aOsCislo.ToString() + " AND ppv.cislo_pom = " + aCisloPom.ToString();
            }
            IDataReader dr = null;
            ZamestnanecZalozeniData zamData = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(selCommand);
                // Only the first row is read; any further rows returned by the query are ignored.
                if (dr.Read())
                {
                    zamData = new ZamestnanecZalozeniData();
                    // os_cislo is taken from the row, so it equals aOsCislo; the .Value call
                    // relies on the column being non-null.
                    osCislo = GetNullOrData.GetDecimal(dr, "os_cislo").Value;
                    zamData.ZamestnanecIdExterni = osCislo;
                    zamData.Jmeno = GetNullOrData.GetString(dr, "jmeno", true);
                    zamData.Prijmeni = GetNullOrData.GetString(dr, "prijmeni", true);
                    zamData.TitulPred = GetNullOrData.GetString(dr, "titul", null, true);
                    zamData.TitulZa = GetNullOrData.GetString(dr, "titul_za", null, true);
                    zamData.RodneCislo = GetNullOrData.GetString(dr, "rodne_cislo", true);
                    zamData.ObcanstviStatni = GetNullOrData.GetString(dr, "st_obcanstvi", "", true);
                    zamData.CisloOP = GetNullOrData.GetString(dr, "cislo_op", "", true);
                    zamData.CisloPasu = GetNullOrData.GetString(dr, "cislo_pasu", "", true);
                    // Each email is a separate scalar query on telefony with an empty string as
                    // the default when the person has no such entry.
                    zamData.Email = _GetEmail(osCislo);
                    zamData.NotifikaceEmail = _GetNotifikaceEmail(osCislo);
                    // NepouzivatPriznak is true exactly when a delivery email exists; any
                    // non-empty 'E-mail pro doručování' entry sets it.
                    zamData.NepouzivatPriznak = !string.IsNullOrEmpty(zamData.NotifikaceEmail);

                    // The name of the person's unit is used as the municipality name for one
                    // customer, and that lookup throws when the name cannot be resolved, which
                    // aborts loading this employee.
                    string nazevObce = GetNullOrData.GetString(dr, "str_nazev", true);
                    string kodRegion = string.Empty;
                    string kodObec = string.Empty;

                    if (Zakaznik.IsCurrent("ZENLELIX"))
                    {
                        _GetPusobisteSluzebni(nazevObce, out kodRegion, out kodObec);
                    }

                    // The state is always CZ; for customers without a lookup, region and
                    // municipality stay empty strings.
                    zamData.PusobisteSluzebniStat = "CZ";
                    zamData.PusobisteSluzebniRegion = kodRegion;
                    zamData.PusobisteSluzebniObec = kodObec;

                    if (aCisloPom.HasValue)
                    {
                        // These .Value reads require non-null cislo_pom, hod_uvazek and zak_uvazek
                        // on the employment row; a null there throws InvalidOperationException.
                        short iPomer = GetNullOrData.GetInt16(dr, "cislo_pom").Value;
                        int? idPracMist = GetNullOrData.GetInt32(dr, "id_pracmist");
                        decimal delka = GetNullOrData.GetDecimal(dr, "hod_uvazek").Value;
                        decimal uvazek = GetNullOrData.GetDecimal(dr, "zak_uvazek").Value;
                        // Shortened load as a percentage of the contractual load, rounded to two
                        // places: 20 of 40 hours gives 50.00, 30 of 40 gives 75.00; a contractual
                        // load of zero makes the division throw.
                        decimal zkraceni = Math.Round(delka / uvazek * 100, 2);
                        short? tarifTrida = GetNullOrData.GetInt16(dr, "trida");

                        // For the other customer the place comes from the workplace attribute
                        // instead, overwriting the values set above; an employment without a
                        // workplace leaves both codes null.
                        if (Zakaznik.IsCurrent("VELNEVIO"))
                        {
                            _GetPusobisteSluzebni(idPracMist, out kodRegion, out kodObec);
                            zamData.PusobisteSluzebniStat = "CZ";
                            zamData.PusobisteSluzebniRegion = kodRegion;
                            zamData.PusobisteSluzebniObec = kodObec;
                        }

                        zamData.TrvaniDoDatum = GetNullOrData.GetDateTime(dr, "datum_ukonc");
                        zamData.Stupen = Convert.ToString(GetNullOrData.GetInt16(dr, "mzd_stup"));
                        zamData.UvazekZkraceni = zkraceni;
                        zamData.DuvodUkonceni = GetNullOrData.GetString(dr, "duvod_ukonc", null, true);

                        zamData.OznaceniSluzebni = GetNullOrData.GetString(dr, "cislo_sluz_oznac", null, true);
                        // The systemisation number is derived from the workplace ID through
                        // PracMisto.CisloPM; no workplace gives null.
                        zamData.SystemizaceMistoId = (idPracMist == null) ? null : PracMisto.CisloPM(idPracMist.Value);
                        zamData.CinnostPopis = _GetCinnostPopis(idPracMist);

                        // datum_nastupu is read with .Value, so an employment without a start date
                        // cannot be loaded.
                        zamData.VznikDatum = GetNullOrData.GetDateTime(dr, "datum_nastupu").Value;
                        zamData.Typ = GetNullOrData.GetString(dr, "rozp_kateg", "", true);
                        zamData.ZkouskaUredniId = _GetZkouskaUredniID(osCislo);
                        string vykazVyznam = GetNullOrData.GetString(dr, "vykaz_vyznam", true);
                        zamData.OznaceniPredstavenyKod = _GetOznaceniPredstavenyKod(vykazVyznam);
                        string doplnkova1 = GetNullOrData.GetString(dr, "doplnkova_1", true);
                        zamData.OznaceniZastupce = _GetOznaceniZastupce(doplnkova1);
                        // Passed by ref, but only its properties are set; the object reference
                        // itself is not replaced.
                        _SetVzdelani(osCislo, ref zamData);
                        zamData.OdbytneVraceneCastka = _GetOdbytneVraceneCastka(osCislo, iPomer);

                        // Types 02 and 06 without a stored end date get an assumed one-year term
                        // ending the day before the anniversary of the start, e.g. a start on the
                        // 15th of a month ends on the 14th of that month a year later.
                        if(zamData.TrvaniDoDatum == null)
                        {
                            if(zamData.Typ == "02" || zamData.Typ == "06")
                            {
                                zamData.TrvaniDoDatum = zamData.VznikDatum.AddYears(1).AddDays(-1);
                            }
                        }
                        //z duvodu rozdilne formulace typu pomeru v neviditelnem atributu v ISoSS
                        if(Zakaznik.IsCurrent("VELNEVIO"))
                        {
                            // This runs after the end-date fallback, which therefore still sees
                            // the original 06; afterwards 03 collapses to 01 and 05 and 06
                            // collapse to 02.
                            if(zamData.Typ == "01" || zamData.Typ == "03")
                            {
                                zamData.Typ = "01";     // SP na dobu neuritou
                            }
                            if (zamData.Typ == "02" || zamData.Typ == "05" || zamData.Typ == "06")
                            {
                                zamData.Typ = "02";     // SP na dobu uritou
                            }
                        }
                    }

                }
            }
            finally
            {
                // The reader is closed in finally even when a lookup above throws, for example
                // from _GetPusobisteSluzebni or _GetCinnostPopis.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            // Null when neither the person nor the employment row was found;
            // _GetEmployeeDatataForUpdate checks for it.
            return zamData;
        }

        /// <summary>
        /// Uses the single value returned for the work-email entry type; no entry gives the
        /// supplied default, an empty string.
        /// </summary>
        private string _GetEmail(decimal aOsCislo)
        {
            return SqlPrikaz.ExecuteScalarString(string.Format("SELECT tel_cislo FROM telefony WHERE tel_kam IN ('E-mail do práce') AND os_cislo = {0}", aOsCislo), string.Empty, true);
        }

        private string _GetNotifikaceEmail(decimal aOsCislo)
        {
            return SqlPrikaz.ExecuteScalarString(string.Format("SELECT tel_cislo FROM telefony WHERE tel_kam = 'E-mail pro doručování' AND os_cislo = {0}", aOsCislo), string.Empty, true);
        }

        /// <summary>
        /// Takes the first row of the person's education ordered by stupen descending and stores
        /// the level plus a field code built from obor and the level; an obor value not exactly
        /// five characters long leaves both properties unset.
        /// </summary>
        private void _SetVzdelani(decimal aOsCislo, ref ZamestnanecZalozeniData aData)
        {
            string selCommand = "SELECT stupen, obor FROM vzdelani WHERE os_cislo = @os_cislo ORDER BY stupen DESC";
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", aOsCislo)
            };
            // The query is parameterised, and the using block disposes the reader on the early
            // return as well.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(selCommand, parametry))
            {
                if (dr.Read())
                {
                    string stupen = GetNullOrData.GetString(dr, "stupen", true);          // 0-9
                    string obor = GetNullOrData.GetString(dr, "obor", true);              // 5 znaku (0000-0)

                    //pokud je hodnota oboru v nesparavvnem formatu, je hodnota vazana na kod, coz neni treba pro export do ISOSS
                    if (obor?.Length != 5)
                    {
                        return;
                    }

                    // Example: obor '123-4' and stupen '7' give VzdelaniObor '12347'; a null obor
                    // has already returned above, because null?.Length is not equal to 5.
                    string vzdOborData = obor?.Replace("-", "") + stupen;

                    aData.VzdelaniStupen = stupen;
                    aData.VzdelaniObor = vzdOborData;
                }
            }
        }


        /// <summary>
        /// Vrati castku vraceneho odbytneho z poznamky k pomeru, pokud poznamka neni vyplnena, vraci NULL
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <returns></returns>
        private decimal? _GetOdbytneVraceneCastka(decimal aOsCislo, short aCisloPom)
        {
            decimal? vratitDecimal = null;
            // Reads the note 'Vrácené odbytné' attached to this employment under POMERY and
            // converts it with F_String.StrDecNum; no note or an empty note gives null.
            string stringCastkaPozn = Poznamky.Get(aOsCislo, aCisloPom, "POMERY", "Vrácené odbytné");
            if (!string.IsNullOrEmpty(stringCastkaPozn))            
            {
                vratitDecimal = F_String.StrDecNum(stringCastkaPozn);
            }

            return vratitDecimal;
        }

        /// <summary>
        /// Builds the change record for one export entry: reloads the current person and
        /// employment, decodes e_Klic into measure kind, reason and effective date, and copies only
        /// the fields belonging to the changed column or condition. Returns null when the person
        /// row is not found.
        /// </summary>
        private ZamestnanecZmenaData _GetEmployeeDatataForUpdate(ExportData aData)
        {
            string tabulka = (string.IsNullOrWhiteSpace(aData.e_Tabulka) ? null : aData.e_Tabulka.Trim());
            string sloupec = (string.IsNullOrWhiteSpace(aData.e_Sloupec) ? null : aData.e_Sloupec.Trim());
            string hodnota = (aData.a_NewHodnota == "NULL" ? null : aData.a_NewHodnota);
            decimal? osCislo = aData.osCislo;
            short? cislopom = aData.cisloPom;
            string druh;
            string duvod;
            DateTime ucinnostdatum;
            // Only a delete ('D') is sent as type D; every other e_Druh, including 'U', is sent as
            // 'I'.
            string typOpatreni = (aData.e_Druh == "D" ? "D" : "I");

            // osCislo.Value requires a personal number on the entry; cislopom may be null, and
            // then only person fields are loaded and employment fields stay unset.
            ZamestnanecData zamData = _GetEmployeeData(osCislo.Value, cislopom);
            if (zamData != null)
            {
                ZamestnanecZmenaData ups = new ZamestnanecZmenaData();
                ups.ZamestnanecIdExterni = osCislo.Value;
                // e_Klic must be a 'kind|reason|yyyy-MM-dd' key made by GetKey; a key with fewer
                // parts makes _GetOpatreni throw.
                _GetOpatreni(aData.e_Klic, out druh, out duvod, out ucinnostdatum);
                ups.OpatreniDruh = druh;
                ups.OpatreniDuvod = duvod;
                ups.OpatreniUcinnostDatum = ucinnostdatum;
                ups.OpatreniTyp = typOpatreni;
                // e_Cislo carries the measure number assigned earlier in _SetOpatreniCislo.
                ups.OpatreniCislo = (int)Convert.ToInt32(aData.e_Cislo);
                ups.IdZmeny = aData.a_Id;
                //data pro jednotlive tabulky
                if (sloupec == "titul")
                {
                    // Each branch copies only the current value of the changed item, so the
                    // outgoing record holds just the fields touched by this change; the first
                    // matching branch wins and the rest are not tested.
                    ups.TitulPred = zamData.TitulPred;
                }
                else if (sloupec == "titul_za")
                {
                    ups.TitulZa = zamData.TitulZa;
                }
                else if (sloupec == "cislo_sluz_oznac")
                {
                    ups.OznaceniSluzebni = zamData.OznaceniSluzebni;
                }
                else if (sloupec == "id_pracmist")
                {
                    ups.SystemizaceMistoId = zamData.SystemizaceMistoId;
                }
                else if (sloupec == "naz_pracmist")
                {
                }
                else if (sloupec == "datum_ukonc")
                {
                    // An end-date change sends the type along with the date, and a type change
                    // below does the same in reverse, so both always travel together.
                    ups.TrvaniDoDatum = zamData.TrvaniDoDatum;
                    ups.Typ = zamData.Typ;
                }
                else if (sloupec == "mzd_stup")
                {
                    ups.Stupen = zamData.Stupen;
                }
                else if (sloupec == "hod_uvazek")
                {
                    ups.UvazekZkraceni = zamData.UvazekZkraceni;
                }
                else if (sloupec == "rozp_kateg")
                {
                    ups.Typ = zamData.Typ;
                    ups.TrvaniDoDatum = zamData.TrvaniDoDatum;
                }
                else if(sloupec == "kmen_str")
                {
                    // A unit change resends state, region and municipality, all derived from the
                    // unit name in _GetEmployeeData.
                    ups.PusobisteSluzebniStat = zamData.PusobisteSluzebniStat;
                    ups.PusobisteSluzebniRegion = zamData.PusobisteSluzebniRegion;
                    ups.PusobisteSluzebniObec = zamData.PusobisteSluzebniObec;
                }
                else if(tabulka == "prac_mist_atrib" && aData.a_Podminka.Contains("cis_atributu=53 "))
                {
                    // A change of attribute 53 on the workplace sends the same place fields; the
                    // trailing space in the tested text keeps, for example, 'cis_atributu=530'
                    // from matching.
                    ups.PusobisteSluzebniObec = zamData.PusobisteSluzebniObec;
                    ups.PusobisteSluzebniRegion = zamData.PusobisteSluzebniRegion;
                    ups.PusobisteSluzebniStat = zamData.PusobisteSluzebniStat;
                }
                else if(sloupec == "vykaz")
                {
                    // A change of vykaz sends only OznaceniZastupce.
                    ups.OznaceniZastupce = zamData.OznaceniZastupce;
                }
                else if(sloupec == "tel_cislo")
                {
                    ups.Email = zamData.Email;
                }
                else if (tabulka == "prac_pom_po" && aData.a_Podminka.Contains("polozka='ISoSS_K2-10"))
                {
                    // The conversion entry created by _SetInitial_K210 resends the whole set of
                    // fields below for the employment.
                    ups.SystemizaceMistoId = zamData.SystemizaceMistoId;
                    ups.CinnostPopis = zamData.CinnostPopis;
                    ups.NepouzivatPriznak = zamData.NepouzivatPriznak;
                    ups.Email = zamData.Email;
                    ups.NotifikaceEmail = zamData.NotifikaceEmail;
                    ups.VzdelaniObor = zamData.VzdelaniObor;
                    ups.VzdelaniStupen = zamData.VzdelaniStupen;
                    ups.OdbytneVraceneCastka = zamData.OdbytneVraceneCastka;
                }

                //pokud nastali zmeny v tabulce prac_pom, Insert/Update a sloupec je null, je potreba do exportu vlozit vsechny udaje
                if (tabulka == "prac_pom"  && aData.a_Druh == "I" && sloupec == null)
                {
                    // An inserted employment row has no column name, so none of the column
                    // branches above matched; the core employment fields are added here.
                    ups.OznaceniSluzebni = zamData.OznaceniSluzebni;
                    ups.Typ = zamData.Typ;
                    ups.TrvaniDoDatum = zamData.TrvaniDoDatum;
                    ups.Stupen = zamData.Stupen;
                    ups.UvazekZkraceni = zamData.UvazekZkraceni;
                }

                // Throws before returning when a measure tied to the term of service lacks a type,
                // so the caller gets no half-filled record.
                _CheckDataForUpdate(ups);

                return ups;
            }
            return null;
        }

        /// <summary>
        /// Appends an error only once: a second call with the same code and text is ignored, so
        /// repeated lookups for the same person produce a single entry.
        /// </summary>
        private void _WriteErr(ErrCode aErrCode, string aErrText)
        {
            if(_ErrList == null)
            {
                _ErrList = new List<ErrRecord>();
            }
            ErrRecord errRecord = new ErrRecord();
            errRecord.errCode = aErrCode;
            errRecord.errText = aErrText;
            if (!_ErrList.Any(err => { return err.errCode == aErrCode && err.errText == aErrText; }))
            {
                _ErrList.Add(errRecord);
            }
        }

        /// <summary>
        /// Walks every public property of the record by reflection and reports each one that is
        /// null or renders as an empty string and whose name is listed by GetRequiredItems; nothing
        /// is thrown, errors accumulate in ErrList.
        /// </summary>
        private void _CheckNotNullValues(ZamestnanecZalozeniData zamData, decimal aOsCislo, short aCisloPom)
        {
            foreach (System.Reflection.PropertyInfo myPropInfo in zamData.GetType().GetProperties())
            {
                string propertyName = myPropInfo.Name;
                var propValue = myPropInfo.GetValue(zamData, null);
                if (propValue == null)
                {
                    // A null value is treated like an empty string, so a missing date and an empty
                    // name both count as not filled.
                    propValue = "";
                }
                string[] requiredItems = zamData.GetRequiredItems();
                if (String.IsNullOrEmpty(propValue.ToString()) && requiredItems.Contains(propertyName))
                {
                    _WriteErr(ErrCode.Err, "Není vyplněn povinný údaj '" + propertyName + "'! Os. číslo = " + aOsCislo + ", Číslo pom. = " + aCisloPom + ".");
                }
            }
        }

        /// <summary>
        /// Throws for measure 2A, and for 2C/10 when an end date is set, if the service type is
        /// empty; other measures pass without a check.
        /// </summary>
        private void _CheckDataForUpdate(ZamestnanecZmenaData aData)
        {
            //Zkrácení úvazku  2A nebo 2C/10
            if (aData.OpatreniDruh == "2A" || (aData.OpatreniDruh == "2C" && aData.OpatreniDuvod == "10" &&
                (aData.TrvaniDoDatum.HasValue)))
            {
                if(string.IsNullOrEmpty(aData.Typ))
                {
                    throw new NoticeException("Chyba ve zpracování opatření "+ aData.OpatreniDruh + "/" + aData.OpatreniDuvod + "!" + 
                        " U zaměstnance s os. č. " + aData.ZamestnanecIdExterni.ToString() + " není vyplněn typ služebního poměru!");
                }
            }
        }

        /// <summary>
        /// Vrati data o zamestnanci pro vkladani do ISoSS prenosu
        /// </summary>
        /// <param name="aExportData"></param>
        /// <returns></returns>
        private List<ZamestnanecZalozeniData> _GetEmployeesInsertData(List<ExportData> aExportData)
        {
            // Each entry must carry both a personal number and an employment number, because both
            // are read with .Value without a check.
            List<ZamestnanecZalozeniData> retVal = new List<ZamestnanecZalozeniData>();
            foreach (ExportData dt in aExportData)
            {
                decimal aOsCislo = dt.osCislo.Value;
                short aCisloPom = dt.cisloPom.Value;
                // The person must exist, since the result is used on the next line without a null
                // check.
                ZamestnanecZalozeniData zamData = _GetEmployeeData(aOsCislo, aCisloPom);
                // Cislo carries the measure number assigned by _SetOpatreniCislo.
                zamData.Cislo = Convert.ToInt32(dt.e_Cislo);
                retVal.Add(zamData);

                //kontrola povinnych polozek
                _CheckNotNullValues(zamData, aOsCislo, aCisloPom);
            }

            return retVal;
        }

        /// <summary>
        /// Builds one change record per entry and sets its Id to the entry's position in the list,
        /// starting at 0.
        /// </summary>
        private List<ZamestnanecZmenaData> _GetEmployeesUpdateData(List<ExportData> aExportData)
        {
            List<ZamestnanecZmenaData> retVal = new List<ZamestnanecZmenaData>();
            for (int i = 0; i < aExportData.Count(); i++)
            {
                ExportData dt = aExportData[i];
                ZamestnanecZmenaData zamData = _GetEmployeeDatataForUpdate(dt);
                zamData.Id = i;
                retVal.Add(zamData);
            }

            return retVal;
        }

        #endregion

        #region ZpracovaniVysledku

        /// <summary>
        /// Turns the selected changes into export entries: priority 1 entries are resent with the
        /// first key from _GetKeyUpdate, priority 3 entries become person inserts, and priorities
        /// 4, 5 and 99 are routed by source table. Entries with any other priority or table add
        /// nothing; measure numbers are assigned last, across the whole list.
        /// </summary>
        private List<ExportData> _GetDataForExport(List<ExportData> aData)
        {
            List<ExportData> exportData = new List<ExportData>();
            foreach (ExportData dt in aData)
            {
                if(dt.priorita == 1)
                {
                    ExportData eDt = new ExportData(dt);
                    eDt.e_Klic = _GetKeyUpdate(eDt)[0];
                    exportData.Add(eDt);
                }
                else if(dt.priorita == 3)
                {
                    //pracovnici
                    ExportData eDt = new ExportData(dt);
                    eDt = _SetData_Pracovnici(eDt);
                    exportData.Add(eDt);
                }
                else if (dt.priorita == 5 || dt.priorita == 4 || dt.priorita == 99)
                {
                    //pracovni pomery
                    if(dt.a_Tabulka == "prac_pom")
                    {
                        ExportData eDt = new ExportData(dt);
                        // One employment change can expand into several entries, one per key
                        // returned by _GetKeyUpdate.
                        List<ExportData> eDtList = _SetData_PracPom(eDt);
                        if (eDtList.Count > 0)
                        {
                            exportData.AddRange(eDtList);
                        }
                    }
                    //pracovnici
                    else if (dt.a_Tabulka == "pracovnici")
                    {
                        ExportData eDt = new ExportData(dt);
                        eDt = _SetData_Pracovnici(eDt);
                        exportData.Add(eDt);
                    }
                    //telefony
                    else if (dt.a_Tabulka == "telefony")
                    {
                        ExportData eDt = new ExportData(dt);
                        eDt = _SetData_Kontakty(eDt);
                        exportData.Add(eDt);
                    }
                    //absence
                    else if (dt.a_Tabulka == "absence")
                    {
                        ExportData eDt = new ExportData(dt);
                        eDt = _SetData_Absence(eDt);
                        exportData.Add(eDt);
                    }
                    //atributy pracovnich mist
                    else if (dt.a_Tabulka == "prac_mist_atrib")
                    {
                        ExportData eDt = new ExportData(dt);
                        eDt = _SetData_PracMistAtrib(eDt);
                        // Null means the attribute change was dropped, for example when the
                        // workplace is vacant, has several employments, or its employment starts
                        // later.
                        if(eDt != null)
                        {
                            exportData.Add(eDt);
                        }
                    }
                    else if(dt.a_Tabulka == "prac_pom_po")
                    {
                        ExportData eDt = new ExportData(dt);
                        eDt = _SetData_KonverzeDat(eDt);
                        exportData.Add(eDt);
                    }
                }
            }

            exportData = _SetOpatreniCislo(exportData);
            return exportData;
        }

        /// <summary>
        /// Nastaveni dat u exportu z tabulky PRAC_POM
        /// K jedne zmene v zaznamu tabulkv PRAC_POM muze byt prirazeno vice opatreni, proto se pole exportu plni podle potreby
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private List<ExportData> _SetData_PracPom(ExportData aData)
        {
            List<ExportData> retVal = new List<ExportData>();
            aData.e_Tabulka = aData.a_Tabulka;
            aData.e_Sloupec = aData.a_Sloupec;
            // The condition names the employment, e.g. 'os_cislo=1234 AND cislo_pom=1';
            // _GetKeyUpdate reuses it as a WHERE clause to read zak_uvazek.
            aData.e_Podminka = "os_cislo=" + aData.osCislo.ToString() + " AND cislo_pom=" + aData.cisloPom.ToString();

            //u vkladani je treba do Podminka vlozit datum nastupu
            if (aData.priorita == 4)
            {
                // For priority 4 the start date becomes e_PlatiOd, which _GetKeyUpdate uses as the
                // effective date of key 3G|10; when GetPolozky does not return exactly one value
                // it stays unset.
                object[] polozky;
                int cetPocPol = Funkce.Prac_pom.GetPolozky(aData.osCislo.Value, aData.cisloPom.Value, new string[] { "datum_nastupu" }, out polozky);
                if(cetPocPol == 1)
                {
                   aData.e_PlatiOd = Convert.ToDateTime(polozky[0]);
                }
            }

            // The entry is copied once per key, so two reasons in duvody_zmen give two entries
            // that differ only in e_Klic.
            List<string> lstKey = _GetKeyUpdate(aData);
            foreach(string strKey in lstKey)
            {
                ExportData _aData = new ExportData(aData);
                _aData.e_Klic = strKey;
                retVal.Add(_aData);
            }

            return retVal;
        }

        /// <summary>
        /// Nastaveni dat u exportu z tabulky PRACOVNICI
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ExportData _SetData_Pracovnici(ExportData aData)
        {
            aData.e_Tabulka = aData.a_Tabulka;
            aData.e_Sloupec = aData.a_Sloupec;
            aData.e_Podminka = "os_cislo=" + aData.osCislo.ToString();

            // Only updates get a key; inserts of a new person (priority 3) leave e_Klic unset
            // because they are sent as insert records.
            if (aData.e_Druh == "U")
            {
                aData.e_Klic = _GetKeyUpdate(aData)[0];
            }

            return aData;
        }

        /// <summary>
        /// Nastaveni dat u exportu z tabulky TELEFONY
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ExportData _SetData_Kontakty(ExportData aData)
        {
            aData.e_Tabulka = aData.a_Tabulka;
            aData.e_Sloupec = aData.a_Sloupec;
            aData.e_Podminka = "os_cislo=" + aData.osCislo.ToString();
            // An inserted contact row has no column name, so tel_cislo is set to steer
            // _GetEmployeeDatataForUpdate into its email branch.
            if(aData.a_Druh == "I")
            {
                aData.e_Sloupec = "tel_cislo";
            }
            aData.e_Klic = _GetKeyUpdate(aData)[0];

            return aData;
        }

        /// <summary>
        /// Nastaveni dat u exportu z tabulky PRAC_POM_PO
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ExportData _SetData_KonverzeDat(ExportData aData)
        {
            aData.e_Tabulka = aData.a_Tabulka;
            aData.e_Sloupec = aData.a_Sloupec;
            // Keeps the original condition, which names the conversion row in prac_pom_po, and
            // derives the key from duvody_zmen through _GetKeyUpdate.
            aData.e_Podminka = aData.a_Podminka;
            aData.e_Sloupec = aData.a_Sloupec;
            aData.e_Klic = _GetKeyUpdate(aData)[0];

            return aData;
        }

        /// <summary>
        /// Nastaveni dat u exportu z tabulky ABSENCE
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ExportData _SetData_Absence(ExportData aData)
        {
            aData.e_Tabulka = aData.a_Tabulka;
            aData.e_Sloupec = aData.a_Sloupec;
            aData.e_Podminka = aData.a_Podminka;

            // kod stays 0 when the absence row cannot be read, which selects the default key in
            // _GetKeyUpdateAbsence.
            short kod = 0;

            // Status 1 sends the start of the absence and status 2 the first day after its end,
            // e.g. an absence ending on the 10th gives an effective date of the 11th.
            if (aData.a_Druh == "I" && aData.e_Status == "1")
            {
                object[] result;
                if (_Absence_GetPolozky(new string[] { "dat_od", "kod" }, aData.a_Podminka, out result))
                {
                    aData.e_PlatiOd = Convert.ToDateTime(result[0]);
                    kod = GetNullOrData.GetInt16(result[1], 0);
                }
            }
            else if (aData.a_Druh == "I" && aData.e_Status == "2")
            {
                object[] result;
                if (_Absence_GetPolozky(new string[] { "dat_do", "kod" }, aData.a_Podminka, out result))
                {
                    aData.e_PlatiOd = Convert.ToDateTime(result[0]).AddDays(1);
                    kod = GetNullOrData.GetInt16(result[1], 0);
                }
            }
            aData.e_Klic = _GetKeyUpdateAbsence(aData, kod)[0];

            return aData;
        }

        /// <summary>
        /// Absence codes with their own measures; _GetChanges_NotExport adds them to the codes it
        /// selects, and _GetKeyUpdateAbsence maps each to its key pair.
        /// </summary>
        private enum KodyAbsence
        {
            MVS_OrgDuvody = 541,
            MVS_OdborOrg = 542,
            MVS_PozastaveniSluzby = 543
        }

        /// <summary>
        /// Nastaveni dat u exportu z tabulky PRAC_MIST_ATRIB
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private ExportData _SetData_PracMistAtrib(ExportData aData)
        {
            aData.e_Tabulka = aData.a_Tabulka;
            aData.e_Sloupec = aData.a_Sloupec;
            aData.e_Podminka = aData.a_Podminka;

            // -1 stands for no workplace ID found in the condition, and is then passed on to the
            // employment search.
            int idpracmist = -1;
            List<StrPracPom> lstPomery;
            bool sluzZakon;
            // Counts employment kinds flagged sluz_zakon = 1 for the employment; the result picks
            // between the 2C keys and the B2 keys below.
            var pracPomerSZTable = "SELECT COUNT(*) FROM prac_pom ppv, cis_druh_pom d " +
                               "WHERE ppv.os_cislo = {0} AND ppv.cislo_pom = {1}" +
                               " AND d.uziv_druh = ppv.druh_pom_j AND d.sluz_zakon = 1";
            string isOsSZSel;
            DateTime datum_nastupu;
            DateTime? datum_ukonc;
            string pracSel = "SELECT evid_cislo FROM pracovnici WHERE os_cislo = {0}";   //přes OsCislo se po datech na straně ISoSS nedostaneme

            // The condition is split on spaces and the first token containing 'id_pracmist=' gives
            // the ID, e.g. 'id_pracmist=15 AND cis_atributu=20 ' yields 15; an unreadable number
            // falls back to -1.
            string[] polozkyPodm = aData.a_Podminka.Split(' ');
            foreach (string polozka in polozkyPodm)
            {
                if (polozka.Contains("id_pracmist="))
                {
                    idpracmist = GetNullOrData.GetInt32(polozka.Split('=')[1], -1);
                    break;
                }
            }
            //zjisti jestli je pracmist obsazene
            lstPomery = AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(idpracmist, DateTime.Today);
            // Exactly one employment on the workplace today makes its personal and employment
            // numbers the entry's own, replacing any values the change carried.
            if (lstPomery.Count == 1)
            {
                aData.osCislo = lstPomery[0].OsCislo;
                aData.cisloPom = lstPomery[0].CisloPom;
            }
            else if (lstPomery.Count == 0)
            {
                // A vacant workplace is recorded through ExcludeRecord with the workplace ID in
                // the text, and the entry is dropped.
                ExcludeRecord(aData, $"Zrušeno programově. Na PM s ID={idpracmist} není zařazen zaměstnanec.");
                return null;
            }
            else
            {
                // With several employments on the workplace the entry is dropped without an
                // exclusion record.
                return null;
            }

            //na pracovní místě je zaměstnanec/služební místo
            isOsSZSel = string.Format(pracPomerSZTable, aData.osCislo, aData.cisloPom);
            sluzZakon = true;

            // A zero count clears sluzZakon, which switches the keys below to B2.
            if (SqlPrikaz.ExecuteScalarInt16(isOsSZSel, 0) == 0)
                sluzZakon = false;

            // The evidence number is required for the export; without it the entry is dropped.
            aData.evidCislo = SqlPrikaz.ExecuteScalarString(string.Format(pracSel, aData.osCislo), null, true);
            if (string.IsNullOrEmpty(aData.evidCislo))
            {
                return null;
            }

            AlriDor.Funkce.Prac_pom.Get_datum_nastupu_ukonc(aData.osCislo.Value, aData.cisloPom.Value,
                out datum_nastupu, out datum_ukonc);
        
            // Employments that start after today are not exported yet.
            if (datum_nastupu > DateTime.Today)
            {
                return null;
            }

            //Atribut 20 (Označení): se služebním poměrem klíč 2C|10, bez služebního poměru B2|13
            if (aData.a_Podminka.Contains("cis_atributu=20 "))
            {
                if (sluzZakon)
                {
                    aData.e_Klic = GetKey("2C", "10", aData.a_DatumZmeny);
                }
                else
                {
                    aData.e_Klic = GetKey("B2", "13", aData.a_DatumZmeny);
                }
            }
            //Atribut 53 (Umístění pracoviště): se služebním poměrem klíč 2C|11, bez služebního poměru B2|11
            else if (aData.a_Podminka.Contains("cis_atributu=53 "))
            {
                if (sluzZakon)
                {
                    aData.e_Klic = GetKey("2C", "11", aData.a_DatumZmeny);
                }
                else
                {
                     aData.e_Klic = GetKey("B2", "11", aData.a_DatumZmeny);
                }
            }
            else
            {
                // Any other attribute is excluded with a fixed text and dropped.
                ExcludeRecord(aData, "Zrušeno programově.");
                return null;
            }
            return aData;
        }

        /// <summary>
        /// Reads the listed columns of the first absence row matching the raw condition into
        /// aResult, in the order of aPolozky; returns false and leaves aResult full of nulls when
        /// no row matches.
        /// </summary>
        private static bool _Absence_GetPolozky(string[] aPolozky, string aPodminka, out object[] aResult)
        {
            bool found = false;
            aResult = new object[aPolozky.Length];
            // The condition is inserted as SQL text, so it must be a valid WHERE clause such as
            // 'os_cislo=5 AND cislo_pom=1 AND kod=541'.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT " + string.Join(",", aPolozky) + " FROM absence WHERE " + aPodminka))
            {
                if (reader.Read())
                {
                    reader.GetValues(aResult);
                    found = true;
                }
                reader.Close();
            }
            return found;
        }

        /// <summary>
        /// Assigns measure numbers after sorting by personal number and change ID: inserts get one
        /// running number across the whole list, while updates are numbered per person, restarting
        /// at 1 for each new personal number.
        /// </summary>
        private List<ExportData> _SetOpatreniCislo(List<ExportData> aData)
        {
            if(aData.Count() == 0)
            {
                return aData;
            }
            decimal minus_one = -1;
            // Sorting groups each person's entries and keeps them in change order, which the
            // per-person counter below depends on.
            List<ExportData> retVal = aData.OrderBy(o => o.osCislo).ThenBy(o => o.a_Id).ToList();
            int opatCislo = 1;
            decimal osCPredch = minus_one;
            for (int i = 0; i < retVal.Count(); i++)
            {
                ExportData dt = retVal[i];
                //vkladani hlavicky opatreni podle cisla opatreni
                if (dt.e_Druh == "I")
                {
                    // Example for inserts: three entries get 1, 2 and 3 regardless of the person
                    // they belong to.
                    dt.e_Cislo = opatCislo;
                    opatCislo++;
                }
                //vlozeni opatreni na zaklade zmenenych udaju
                else if (dt.e_Druh == "U")
                {
                    //resetuje se podle zaměstnance
                    if (dt.osCislo == osCPredch)
                    {
                        // Trace for updates of persons 10, 10, 12: the first differs from the
                        // starting -1 and gets 1, the second matches and gets 2, the third resets
                        // to 1.
                        opatCislo++;
                    }
                    else
                    {
                        opatCislo = 1;
                    }
                    dt.e_Cislo = opatCislo;
                    // osCislo.Value requires a personal number on every update entry.
                    osCPredch = dt.osCislo.Value;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the keys for one change: the reasons recorded in duvody_zmen when there are any,
        /// otherwise exactly one key chosen by table and column, with 2C|10 on the change date as
        /// the default.
        /// </summary>
        private List<string> _GetKeyUpdate(ExportData aData)
        {
            string retVal = "";
            List<string> lst = _GetKeyUpdateFromDuvodyZmen(aData);
            if(lst.Count > 0)
            {
                return lst;
            }

            retVal = GetKey("2C", "10", aData.a_DatumZmeny);
            // For absences the key follows the status: 4B|25 at e_PlatiOd for status 1, 4E|15 for
            // status 2; e_PlatiOd must already be set, because it is cast to DateTime.
            if(aData.a_Tabulka == "absence")
            {
                if (aData.e_Status == "1")
                {
                    retVal = GetKey("4B", "25", (DateTime)aData.e_PlatiOd);
                }
                else if (aData.e_Status == "2")
                {
                    retVal = GetKey("4E", "15", (DateTime)aData.e_PlatiOd);
                }
            }
            else if (aData.a_Tabulka == "prac_mist_atrib" && aData.a_Podminka.Contains("cis_atributu=20 "))
            {
                retVal = GetKey("2C", "10", aData.e_PlatiOd);
            }

            //vkladani ZAM
            else if (aData.a_Druh == "I" && aData.a_Tabulka == "prac_pom" && aData.evidCislo != null)
            {
                // An employment insert for a person who already has an evidence number uses 3G|10
                // at e_PlatiOd, which _SetData_PracPom sets to the start date for priority 4.
                retVal = GetKey("3G", "10", aData.e_PlatiOd);
            }
            else if (aData.a_Tabulka == "pracovnici" && (aData.a_Sloupec == "titul" || aData.a_Sloupec == "titul_za"))
            {
                retVal = GetKey("2C", "10", aData.a_DatumZmeny);
            }
            else if (aData.a_Tabulka == "prac_pom" && aData.a_Sloupec == "cislo_sluz_oznac")
            {
                retVal = GetKey("2C", "10", aData.a_DatumZmeny);
            }
            else if (aData.a_Tabulka == "prac_pom" && aData.a_Sloupec == "id_pracmist")
            {
                retVal = GetKey("2C", "10", aData.a_DatumZmeny);
            }
            else if (aData.a_Tabulka == "prac_pom" && aData.a_Sloupec == "datum_ukonc")
            {
                DateTime? aOldHodnota;
                DateTime? aNewHodnota;
                // The text 'NULL' and an empty string both mean no date; other values are parsed
                // by DateTime.Parse with the current culture.
                if (!string.IsNullOrEmpty(aData.a_OldHodnota) && aData.a_OldHodnota != "NULL")
                {
                    aOldHodnota = DateTime.Parse(aData.a_OldHodnota);
                }
                else
                {
                    aOldHodnota = null;
                }
                if (!string.IsNullOrEmpty(aData.a_NewHodnota) && aData.a_NewHodnota != "NULL")
                {
                    aNewHodnota = DateTime.Parse(aData.a_NewHodnota);
                }
                else
                {
                    aNewHodnota = null;
                }
                // A removed end date gives 2A|10 and a later end date 2A|12. When either side is
                // null the comparison is false, so setting a date where there was none, or moving
                // it earlier, keeps the default 2C|10.
                if (aOldHodnota != null && aNewHodnota == null)
                {
                    retVal = GetKey("2A", "10", aData.a_DatumZmeny);
                }
                else if (aNewHodnota > aOldHodnota)
                {
                    //2A 12 Prodloužení trvání

                    retVal = GetKey("2A", "12", aData.a_DatumZmeny);
                }
            }
            else if (aData.a_Tabulka == "prac_pom" && (aData.a_Sloupec == "trida"))
            {
                // Class and step changes use a_VObdobi, the period of the change, as the effective
                // date instead of the change date.
                retVal = GetKey("6A", "11", aData.a_VObdobi);
            }
            else if (aData.a_Tabulka == "prac_pom" && (aData.a_Sloupec == "mzd_stup"))
            {
                retVal = GetKey("6A", "12", aData.a_VObdobi);
            }
            else if (aData.a_Tabulka == "prac_pom" && (aData.a_Sloupec == "hod_uvazek"))
            {
                // The contractual load is read with the condition built in _SetData_PracPom; a
                // missing row gives zero.
                decimal zak_uvazek = SqlPrikaz.ExecuteScalarDecimal("SELECT zak_uvazek FROM prac_pom WHERE "
                    + aData.e_Podminka, decimal.Zero);
                // Values are parsed with the invariant culture, so '37.5' gives 37.5 while '37,5'
                // does not.
                decimal newUvazek = decimal.Parse(aData.a_NewHodnota, CultureInfo.InvariantCulture);
                decimal oldUvazek = decimal.Parse(aData.a_OldHodnota, CultureInfo.InvariantCulture);
                // Reaching the contractual load gives 2D|11; any other new value gives 2D|10, for
                // a reduction and an increase alike.
                if (zak_uvazek == newUvazek)
                {
                    retVal = GetKey("2D", "11", aData.a_DatumZmeny);
                }
                else if (newUvazek < oldUvazek)
                {
                    retVal = GetKey("2D", "10", aData.a_DatumZmeny);
                }
                else
                {
                    retVal = GetKey("2D", "10", aData.a_DatumZmeny);
                }
            }

            else if (aData.a_Tabulka == "prac_pom" && (aData.a_Sloupec == "duvod_ukonc"))
            {
                // The measure takes effect the day after the employment ends; datum_ukonc.Value
                // needs the end date to be set.
                Funkce.Prac_pom.Get_datum_nastupu_ukonc(aData.osCislo.Value, aData.cisloPom.Value, out DateTime datum_nastupu, out DateTime? datum_ukonc);
                DateTime datumPlatnosti = datum_ukonc.Value.AddDays(1);
                string duvod_ukonc = aData.a_NewHodnota;

                string duvodUkonceni = string.Empty;

                // Reason codes are translated per customer; a customer without a translation table
                // stops the whole run with a notice.
                if (Zakaznik.IsCurrent("ZENLELIX"))
                {
                    duvodUkonceni = _GetDuvodSkonceniSP_ZENLELIX(duvod_ukonc);
                }
                else if(Zakaznik.IsCurrent("VELNEVIO"))
                {
                    duvodUkonceni = _GetDuvodSkonceniSP_VELNEVIO(duvod_ukonc);
                }
                else
                {
                    throw new NoticeException("Není provedeno programové nastavení číselníku 'Druhy a důvody opatření'");
                }

                // A code without a mapping also stops with a notice naming it; under the first
                // table, for example, code 805 gives reason 12 and the key 7S|12 followed by the
                // date.
                if(string.IsNullOrEmpty(duvodUkonceni))
                {
                    throw new NoticeException("Pro kód = " + duvod_ukonc + " z číselníku 'Důvody nástupu a výstupu' není určeno číslo důvodu v ISoSS.");
                }

                retVal = GetKey("7S", duvodUkonceni, datumPlatnosti);
            }

            // The fallback always returns a list with a single key.
            List<string> ret = new List<string>();
            ret.Add(retVal);
            return ret;

        }

        /// <summary>
        /// Chooses the key for an absence by its code: maternity and parental codes use 4B|25 at
        /// the start and 4E|15 at the end, the three KodyAbsence codes have their own pairs, and
        /// any other code keeps 2C|10 on the change date.
        /// </summary>
        private List<string> _GetKeyUpdateAbsence(ExportData aData, short aKod)
        {
            string retVal = GetKey("2C", "10", aData.a_DatumZmeny);
            List<string> retList = new List<string>();

            Funkce.Absence clsAbsence = new Funkce.Absence();
            // The Kody_ properties are strings, tested with Contains against the text of the code.
            if(clsAbsence.Kody_Materska.Contains(aKod.ToString()) || clsAbsence.Kody_Rodicak.Contains(aKod.ToString()) || clsAbsence.Kody_Rodicak4.Contains(aKod.ToString()))
            {
                if (aData.e_Status == "1")
                {
                    retVal = GetKey("4B", "25", (DateTime)aData.e_PlatiOd);
                }
                else if (aData.e_Status == "2")
                {
                    retVal = GetKey("4E", "15", (DateTime)aData.e_PlatiOd);
                }
            }
            else if(aKod == (short)KodyAbsence.MVS_OrgDuvody)
            {
                retVal = GetKey("4A", "10", (DateTime)aData.e_PlatiOd);
                // Code 541 yields 4A|10 and sets the entry's status to 2 regardless of its earlier
                // value.
                aData.e_Status = "2";
            }
            else if(aKod == (short)KodyAbsence.MVS_OdborOrg)
            {
                if (aData.e_Status == "1")
                {
                    retVal = GetKey("4B", "40", (DateTime)aData.e_PlatiOd);
                }
                else if (aData.e_Status == "2")
                {
                    retVal = GetKey("4E", "13", (DateTime)aData.e_PlatiOd);
                }
            }
            else if (aKod == (short)KodyAbsence.MVS_PozastaveniSluzby)
            {
                if (aData.e_Status == "1")
                {
                    retVal = GetKey("4B", "50", (DateTime)aData.e_PlatiOd);
                }
                else if (aData.e_Status == "2")
                {
                    retVal = GetKey("4E", "14", (DateTime)aData.e_PlatiOd);
                }
            }

            retList.Add(retVal);
            return retList;
        }

        /// <summary>
        /// Vrati klic pro jednu zmenu, do klice jsou vkladany data z tabulky DUVODY_ZMEN (pro trida a mzd_stup je jeste pouzit nazev sloupce z podminky)
        /// </summary>
        /// <param name="aData"></param>
        /// <returns></returns>
        private List<string> _GetKeyUpdateFromDuvodyZmen(ExportData aData)
        {
            // duvod1 and duvod2 each hold 'kind-reason' text; duvod1 gives the first key and
            // duvod2 a second one unless it is '00-01'. An empty list tells _GetKeyUpdate to fall
            // back to its own rules.
            string retVal = "";
            string druh = "";
            string duvod = "";
            string duvod1 = "";
            string duvod2 = "";
            List<string> ret = new List<string>();

            string id = aData.a_Id.ToString();
            DateTime datumPlatn = aData.a_DatumZmeny;
            ParametryPrikazu parametry = null;

            // Changes with source MU stem from prac_postup: the dbarch ID is replaced by a
            // subquery for the prac_postup archive row of the same employment, column, new value
            // and period, and the period becomes the default effective date.
            if (aData.a_ZdrojZmeny == "MU")
            {
                datumPlatn = aData.a_VObdobi;
                id = "(SELECT id FROM dbarch WHERE tabulka = 'prac_postup'" +
                       string.Format(" AND os_cislo = {0} AND cislo_pom = {1}", aData.osCislo, aData.cisloPom) +
                       " AND sloupec = @sloupec" +
                       " AND new_hodnota = @new_hodnota" +
                       " AND podminka LIKE @podminka)";
                // Column, new value and period are passed as parameters; the period is wrapped in
                // '%' for a LIKE match inside the stored condition text.
                parametry = new ParametryPrikazu
                {
                    new VelmeZo("sloupec", DbType.String, aData.a_Sloupec ?? string.Empty),
                    new VelmeZo("new_hodnota", DbType.String, aData.a_NewHodnota ?? string.Empty),
                    new VelmeZo("podminka", DbType.String, "%platnost_od=" + SqlPrikaz.ValueToString(aData.a_VObdobi) + "%")
                };
            }

            // Only the first matching duvody_zmen row is read; a stored datum_platnosti replaces
            // the default date, a null one keeps it.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT duvod1, duvod2, datum_platnosti FROM duvody_zmen WHERE id_dbarch = " + id, parametry))
            {
                if (reader.Read())
                {
                    duvod1 = GetNullOrData.GetString(reader, "duvod1", true);
                    duvod2 = GetNullOrData.GetString(reader, "duvod2", true);
                    datumPlatn = GetNullOrData.GetDateTime(reader, "datum_platnosti", datumPlatn);
                }
                reader.Close();
            }

            //první číslo je vždy opatření
            if (!string.IsNullOrEmpty(duvod1))
            {
                string[] duvody = duvod1.Split('-');
                // Only a two-part value is used: '2C-10' gives the key 2C|10 with the date, while
                // '2C' or '2C-10-1' adds nothing.
                if (duvody.Length == 2)
                {
                    druh = duvody[0];
                    duvod = duvody[1];
                    retVal = GetKey(druh, duvod, datumPlatn);
                    ret.Add(retVal);
                }
            }
           
            //druhé číslo je vždy default
            if (!string.IsNullOrEmpty(duvod2) && duvod2 != "00-01")
            {
                // '00-01' in duvod2 is skipped here; _GetChanges_NotExport treats the same value
                // in duvod1 as a change with no reasons and leaves it out.
                string[] duvodyDefault = duvod2.Split('-');
                if (duvodyDefault.Length == 2)
                {
                    //u služby za hodnotu atributu 53
                    if(aData.a_Sloupec == "id_pracmist")
                    {
                        // For a workplace change the second key takes effect one day later, so
                        // duvod1 '2C-10' and duvod2 '2C-11' give two keys a day apart.
                        datumPlatn = datumPlatn.AddDays(1);
                    }
                    druh = duvodyDefault[0];
                    duvod = duvodyDefault[1];
                    retVal = GetKey(druh, duvod, datumPlatn);
                    ret.Add(retVal);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds 'kind|reason|date' with the date as yyyy-MM-dd and the time dropped; _GetOpatreni
        /// splits the same format back into its parts.
        /// </summary>
        public static string GetKey(string aDruh, string aDuvod, DateTime aUcinnostDatum)
        {
            return aDruh + "|" + aDuvod + "|" + aUcinnostDatum.Date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Inverse of GetKey: parts 0 and 1 are kind and reason, part 2 is parsed by
        /// Convert.ToDateTime; a key with fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        private void _GetOpatreni(string aKlic, out string aDruh, out string aDuvod, out DateTime aUcinnostDatum)
        {
            string[] split = aKlic.Split('|');
            aDruh = split[0];
            aDuvod = split[1];
            aUcinnostDatum = Convert.ToDateTime(split[2]);
        }

        /// <summary>
        /// Selects at most 50 archived changes without an accepted transfer, filters them and gives
        /// each a priority: 3 for a new person, 4 for an employment insert of a known person, 5 for
        /// other inserts and updates, 99 for conversion entries. When any 99 entries exist, only
        /// they are returned.
        /// </summary>
        private static List<ChangeData> _GetChanges_NotExport()
        {
            // Batch cap, applied at the end after sorting.
            int pocet = 50;
            DateTime? id_min = null;
            // The parameter ISoSS_PrenosOd, when set, replaces the customer-specific lower bound
            // on change dates.
            string val = Parametry.ParametrCti("ISoSS_PrenosOd");
            if(!string.IsNullOrEmpty(val))
            {
                id_min = GetNullOrData.GetDateTime(val);
            }

            List<ChangeData> cData = new List<ChangeData>();
            // Runs first, so rows it creates in prac_pom_po and dbarch are visible to the query
            // below and come back as conversion entries.
            _SetInitial_K210();
            Funkce.Absence cAbs = new Funkce.Absence();
            string condAbsence = "";
            // The three own codes are written as '|code|' and appended to the Kody_ strings before
            // StringToArray converts the whole text to codes.
            string kodyAbsence541 = string.Format("|{0}|", (short)KodyAbsence.MVS_OrgDuvody);
            string kodyAbsence542 = string.Format("|{0}|", (short)KodyAbsence.MVS_OdborOrg);
            string kodyAbsence543 = string.Format("|{0}|", (short)KodyAbsence.MVS_PozastaveniSluzby);
            short[] kody = Funkce.Absence.StringToArray(cAbs.Kody_Materska + cAbs.Kody_Rodicak + cAbs.Kody_Rodicak4 +
                kodyAbsence541 + kodyAbsence542 + kodyAbsence543);

            // Builds an OR list of LIKE tests, e.g. codes 541 and 542 give "podminka LIKE
            // '%kod=541%' OR podminka LIKE '%kod=542%'".
            foreach (short _kod in kody)
            {
                if (!string.IsNullOrEmpty(condAbsence))
                {
                    condAbsence += " OR ";
                }
                condAbsence += string.Format("podminka LIKE '%kod={0}%'", _kod);
            }

            // Columns whose changes are exported, per table; one customer drops kmen_str from the
            // person columns and adds vykaz and doplnkova_1 to the employment columns.
            string attrTitService = "'titul', 'titul_za', 'kmen_str'";
            string attrSP = "'cislo_sluz_oznac', 'rozp_kateg', 'datum_ukonc', 'duvod_ukonc', 'id_pracmist', 'mzd_stup', 'hod_uvazek'";
            string attrZAM = "'id_pracmist', 'mzd_stup', 'hod_uvazek'";
            if (Zakaznik.IsCurrent("VELNEVIO"))
            {
                attrTitService = "'titul', 'titul_za'";
            }
            if (Zakaznik.IsCurrent("VELNEVIO"))
            {
                attrSP += ", 'vykaz', 'doplnkova_1'";
            }

            // The query leaves out changes already accepted (an info row with hlaseni_typmax 'I'),
            // those with an info row of null or '2' status, source BZ, and those whose reasons are
            // '00-01'; stat carries the highest status recorded for the change.
            string cmd = "SELECT a.id AS a_id, a.druh_zmeny AS a_druh, a.tabulka AS a_tabulka, a.sloupec AS a_sloupec," +
              "a.old_hodnota AS a_old_hodnota, a.new_hodnota AS a_new_hodnota, a.podminka AS a_podminka, a.datum_zmeny AS a_datum_zmeny, a.v_obdobi, a.os_cislo, " +
              "a.cislo_pom, a.zdroj_zmeny, z.jmeno, z.prijmeni, z.evid_cislo, ppv.datum_nastupu, ppv.datum_ukonc, ppv.duvod_ukonc, " +
              "(SELECT MAX(ii.status) FROM isoss_prenos_info ii WHERE a.id = ii.id_dbarch) AS stat " + 
              "FROM dbarch a LEFT OUTER JOIN pracovnici z ON z.os_cislo = a.os_cislo LEFT OUTER JOIN prac_pom ppv ON ppv.os_cislo = a.os_cislo AND ppv.cislo_pom = a.cislo_pom " +
              "LEFT OUTER JOIN cis_druh_pom cdp ON cdp.uziv_druh = ppv.druh_pom_j AND cdp.sluz_zakon = 1 " +
              "WHERE a.id NOT IN(SELECT id_dbarch FROM isoss_prenos_info WHERE hlaseni_typmax = 'I') " +
              "AND a.druh_zmeny IN('I', 'U', 'D') " +
              "AND ( " +
              "(a.tabulka = 'pracovnici' AND a.druh_zmeny = 'U' AND a.os_cislo IN (SELECT z.os_cislo FROM pracovnici z, prac_pom ppv, cis_druh_pom c WHERE z.os_cislo = ppv.os_cislo AND ppv.druh_pom_j = c.uziv_druh) " +
              $" AND (a.sloupec IS NULL OR a.sloupec = '' OR a.sloupec IN ({attrTitService})) ) " +
              $"OR (a.tabulka = 'prac_pom' AND a.druh_zmeny IN('I', 'U') AND a.os_cislo = ppv.os_cislo AND a.cislo_pom = ppv.cislo_pom AND (a.sloupec IS NULL OR a.sloupec = '' OR a.sloupec IN ({attrSP})) AND a.zdroj_zmeny <> 'SC') " +
              $"OR (a.tabulka = 'prac_postup' AND a.druh_zmeny IN('U') AND a.os_cislo = ppv.os_cislo AND a.cislo_pom = ppv.cislo_pom AND a.sloupec IN ({attrZAM}) AND a.zdroj_zmeny <> 'SC') " +
              "OR (a.tabulka = 'absence' AND a.druh_zmeny = 'I' AND a.os_cislo = ppv.os_cislo AND a.cislo_pom = ppv.cislo_pom AND (" + condAbsence + ") AND (a.sloupec IS NULL OR a.sloupec = '' OR a.sloupec IN('dat_do'))) " +
              "OR (a.tabulka = 'prac_mist' AND (a.sloupec IS NULL OR a.sloupec = '' OR a.sloupec IN ('naz_pracmist')) AND a.druh_zmeny = 'U') " +
              "OR (a.tabulka = 'prac_mist_atrib' AND (a.sloupec IS NULL OR a.sloupec = '' OR a.sloupec <> 'pripojit') AND (a.podminka LIKE '%cis_atributu=20 %' OR a.podminka LIKE '%cis_atributu=53 %') AND a.druh_zmeny IN('I', 'U', 'D') " +
              ") OR (a.tabulka = 'telefony' AND (a.sloupec IS NULL OR a.sloupec = '' OR a.sloupec IN ('tel_cislo')) AND (a.podminka LIKE '%tel_kam=''E-mail do práce''%') AND a.druh_zmeny IN('I', 'U', 'D') " +
              ") OR (a.tabulka = 'prac_pom_po' AND a.druh_zmeny = 'I' AND a.os_cislo = ppv.os_cislo AND a.cislo_pom = ppv.cislo_pom AND (a.podminka LIKE '%polozka=''ISoSS_K2-10''%') AND a.datum_zmeny > '2025-12-10' " +
              ") ) " +
              "AND a.tabulka IN ('prac_pom', 'pracovnici', 'absence', 'prac_mist_atrib', 'prac_postup', 'telefony', 'prac_pom_po') " +
              "AND a.zdroj_zmeny NOT IN ('BZ') " +
              "AND a.id NOT IN(SELECT id_dbarch FROM isoss_prenos_info WHERE status IS NULL OR status = '2') " +  //vynecha prenosy s neznamym stavem a ty pro jejich ussesne zpracovani v ISoSS
              "AND a.id NOT IN(SELECT id_dbarch FROM duvody_zmen WHERE duvod1 = '00-01') ";              //vynecha prenosy, pro ktere nejsou definovany zadne duvody

            // With the parameter set, absences are taken regardless of date; otherwise the lower
            // bound depends on the customer, and other customers get no bound at all.
            if(id_min != null)
            {
                cmd += " AND (a.datum_zmeny >= " + SqlPrikaz.ValueToString(id_min) + " OR a.tabulka = 'absence')";  //v pripade, ze v parametru je datum, tak se data zpracovavaji od nej a vsechny prislusne hodnoty Abs.
            }
            else
            {
                if (Zakaznik.IsCurrent("ZENLELIX"))
                {
                    cmd += " AND a.datum_zmeny >= '2016-06-01'";     //datum od bylo stanoveno jako 01.06.2016 
                }
                else if(Zakaznik.IsCurrent("VELNEVIO"))
                {
                    cmd += " AND a.datum_zmeny >= '2019-02-01'";     //datum od bylo stanoveno jako 01.02.2019 
                }
            }

            //z duvody, ze ISOSS nekontroluje datum nastupu, v pripade ze nejsou udaje platne ke dni 1.9. se nemuze zacit doda prenosu
            if (Zakaznik.IsCurrent("VELNEVIO"))
            {
                // For one customer, changes before a fixed date on employments whose kind is not
                // flagged sluz_zakon are left out.
                cmd += " AND a.id NOT IN (SELECT a2.id FROM dbarch a2, prac_pom ppv2, cis_druh_pom cdp2 WHERE a2.os_cislo = ppv2.os_cislo AND a2.cislo_pom = ppv2.cislo_pom AND " +
                    "a2.datum_zmeny < '2024-09-01' AND cdp2.uziv_druh = ppv2.druh_pom_j AND cdp2.sluz_zakon = 0)";
            }

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);
                while (dr.Read())
                {
                    ChangeData _chData = new ChangeData();
                    // The .Value reads require a non-null ID, change date and period on every
                    // archive row.
                    _chData.a_Id = GetNullOrData.GetInt32(dr, "a_id").Value;
                    _chData.a_Druh = GetNullOrData.GetString(dr, "a_druh", true);
                    _chData.a_Tabulka = GetNullOrData.GetString(dr, "a_tabulka", true);
                    _chData.a_Sloupec = GetNullOrData.GetString(dr, "a_sloupec", true);
                    _chData.a_OldHodnota = GetNullOrData.GetString(dr, "a_old_hodnota", true);
                    _chData.a_NewHodnota = GetNullOrData.GetString(dr, "a_new_hodnota", true);
                    _chData.a_Podminka = GetNullOrData.GetString(dr, "a_podminka", true);
                    _chData.a_DatumZmeny = GetNullOrData.GetDateTime(dr, "a_datum_zmeny").Value;
                    _chData.a_VObdobi = GetNullOrData.GetDateTime(dr, "v_obdobi").Value;
                    _chData.a_ZdrojZmeny = GetNullOrData.GetString(dr, "zdroj_zmeny", true);
                    _chData.osCislo = GetNullOrData.GetDecimal(dr, "os_cislo");
                    _chData.cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                    _chData.evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    _chData.jmeno = GetNullOrData.GetString(dr, "jmeno", true);
                    _chData.prijmeni = GetNullOrData.GetString(dr, "prijmeni", true);
                    _chData.e_Status = GetNullOrData.GetString(dr, "stat", true);
                    _chData.priorita = 100;     //inicializace priority


                    DateTime? datumNastupu = GetNullOrData.GetDateTime(dr, "datum_nastupu");
                    DateTime? datumUkonceni = GetNullOrData.GetDateTime(dr, "datum_ukonc");
                    string duvod_ukonc = GetNullOrData.GetString(dr, "duvod_ukonc");
                    //preskakuje se export u vkladani a editace pracovniho pomeru, jehoz platnost nastane v budoucnu
                    if (!(datumNastupu != null && datumNastupu > DateTime.Today))
                    {
                        //preskoceni exportu zmen pracovnika pokud neni zname EC
                        if ((_chData.a_Druh == "U" && (_chData.a_Tabulka == "pracovnici" || _chData.a_Tabulka == "prac_pom" || _chData.a_Tabulka == "prac_postup") 
                            && string.IsNullOrWhiteSpace(_chData.evidCislo)) ||
                            (_chData.a_Druh == "I" && _chData.a_Tabulka == "absence" && string.IsNullOrWhiteSpace(_chData.evidCislo)))
                        {
                            // Updates of person, employment or career rows, and absence inserts,
                            // are skipped silently while the person has no evidence number; they
                            // stay in dbarch and come up again on a later run.
                            continue;
                        }

                        //preskoceni vkladani noveho pracovniho pomeru pokud data pro platnost jsou starsi
                        if(_chData.a_Druh == "U" && _chData.a_Tabulka == "prac_pom" && _chData.a_DatumZmeny < datumNastupu)
                        {
                            // An update dated before the start of the employment is recorded
                            // through ExcludeRecord and skipped.
                            ExcludeRecord(_chData, $"Zrušeno programově");
                            continue;
                        }

                        //u opatreni 7S edituje se pole duvod_ukonc, kde nove a stare hodnoty se musi shodovat (mohlo by se stat, ze se duvod uprav v dobe, 
                        //kdy jiz byl proveden export, pak by se preposlal, ale mel by se poslat pro jiny duvod
                        if (_chData.a_Druh == "U" && _chData.a_Tabulka == "prac_pom" && _chData.a_Sloupec == "duvod_ukonc")
                        {
                            // The reason must still equal the current duvod_ukonc of the
                            // employment; a later edit makes this change obsolete, and it is
                            // excluded.
                            if(duvod_ukonc == null || _chData.a_NewHodnota != duvod_ukonc)
                            {
                                ExcludeRecord(_chData, $"Zrušeno programově");
                                continue;
                            }
                            // An end date of today or later makes the change wait: it is skipped
                            // without exclusion until the employment has ended.
                            if(datumUkonceni != null && datumUkonceni >= DateTime.Today)
                            {
                                continue;
                            }
                        }

                        //u opatreni 2A se muze editovat pole datum_ukonc, pouze pokud v puvodnim zaznamu je datum_ukonc NULL (SP se prodluzil)
                        if (_chData.a_Druh == "U" && _chData.a_Tabulka == "prac_pom" && _chData.a_Sloupec == "datum_ukonc")
                        {
                            string aOldHodnota = GetNullOrData.GetString(_chData.a_OldHodnota);
                            string aNewHodnota = GetNullOrData.GetString(_chData.a_NewHodnota);
                            // Setting an end date where there was none is excluded; changes of an
                            // existing end date, or its removal, go on to _GetKeyUpdate.
                            if (aOldHodnota == null && aNewHodnota != null)
                            {
                                ExcludeRecord(_chData, $"Zrušeno programově");
                                continue;
                            }
                        }

                        //MD,RD odstranit z exportu v pripade, ze predchozi, respektive nasledujici casove obdobi obsahuje RD/MD
                        if (_chData.a_Tabulka == "absence")
                        {
                            // The stored condition is reduced to its os_cislo, cislo_pom, kod and
                            // c_dokladu terms joined with AND, e.g. 'os_cislo=5 AND cislo_pom=1
                            // AND kod=541 AND dat_od=...' keeps the first three and drops the date
                            // term.
                            string[] podm = _chData.a_Podminka.Split(' ');
                            string podmNew = "";
                            foreach (string item in podm)
                            {
                                if (item.Contains("os_cislo=") || item.Contains("cislo_pom=") || item.Contains("kod=") || item.Contains("c_dokladu="))
                                {
                                    if (podmNew.Length > 0)
                                    {
                                        podmNew += " AND ";
                                    }
                                    podmNew += item;
                                }
                            }
                            _chData.a_Podminka = podmNew;

                            object[] result;

                            if (_Absence_GetPolozky(new string[] { "kod", "dat_od", "dat_do" }, _chData.a_Podminka, out result))
                            {
                                short kod = GetNullOrData.GetInt16(result[0], 0);
                                DateTime dat_od = GetNullOrData.GetDateTime(result[1], DateTime.MinValue);
                                DateTime dat_do = GetNullOrData.GetDateTime(result[2], DateTime.MaxValue);
                                DateTime dnes = DateTime.Today;
                                // Absences go out in two steps: without a status the start is sent
                                // once dat_od has passed, with status 1 the end once dat_do has
                                // passed; before that the change is skipped. A missing dat_do
                                // counts as never ending.
                                if (string.IsNullOrEmpty(_chData.e_Status))
                                {
                                    if (dat_od > dnes) { continue; }
                                    _chData.e_Status = "1";
                                }
                                else if (_chData.e_Status == "1")
                                {
                                    if (dat_do > dnes) { continue; }
                                    _chData.e_Status = "2";
                                }

                                // A maternity start right after a parental leave, or a maternity
                                // end followed by a later parental leave, is excluded; the
                                // parental branch below applies the same rules the other way
                                // round.
                                if (cAbs.Kody_Materska.Contains(kod.ToString()))
                                {
                                    short[] kodyPom = Funkce.Absence.StringToArray(cAbs.Kody_Rodicak + cAbs.Kody_Rodicak4);
                                    if (_chData.e_Status == "1")
                                    {
                                        // 'Right after' means a parental leave that ended the day
                                        // before dat_od.
                                        string condPom = "absence.dat_do = " + SqlPrikaz.DateTimeToString(dat_od.AddDays(-1));
                                        if (Funkce.Absence.Exist(kodyPom, _chData.osCislo, null, "", "", condPom) > 0)
                                        {
                                            ExcludeRecord(_chData, "Zrušeno programově. Před MD je RD.");
                                            continue;
                                        }
                                    }
                                    else if (_chData.e_Status == "2")
                                    {
                                        string condPom = "absence.dat_od > " + SqlPrikaz.DateTimeToString(dat_do);
                                        if (Funkce.Absence.Exist(kodyPom, _chData.osCislo, null, "", "", condPom) > 0)
                                        {
                                            ExcludeRecord(_chData, "Zrušeno programově. Po MD následuje RD.");
                                            continue;
                                        }
                                    }
                                }
                                else if (cAbs.Kody_Rodicak.Contains(kod.ToString()) || cAbs.Kody_Rodicak4.Contains(kod.ToString()))
                                {
                                    short[] kodyPom = Funkce.Absence.StringToArray(cAbs.Kody_Materska);
                                    if (_chData.e_Status == "1")
                                    {
                                        // For a parental start, a maternity leave counts when it
                                        // began before the date two months earlier and was still
                                        // running on that date; for a start on the 20th, the test
                                        // date is the 20th two months back.
                                        DateTime datum = dat_od.AddMonths(-2);
                                        string condPom = "absence.dat_od < " + SqlPrikaz.DateTimeToString(datum) +
                                            " AND absence.dat_do >= " + SqlPrikaz.DateTimeToString(datum);
                                        if (Funkce.Absence.Exist(kodyPom, _chData.osCislo, null, "", "", condPom) > 0)
                                        {
                                            ExcludeRecord(_chData, "Zrušeno programově. Před RD je MD.");
                                            continue;
                                        }
                                    }
                                    else if (_chData.e_Status == "2")
                                    {
                                        string condPom = "absence.dat_od > " + SqlPrikaz.DateTimeToString(dat_do);
                                        if (Funkce.Absence.Exist(kodyPom, _chData.osCislo, null, "", "", condPom) > 0)
                                        {
                                            ExcludeRecord(_chData, "Zrušeno programově. Po RD následuje MD.");
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ExcludeRecord(_chData, "Nenalezena absence.");
                            }
                        }
                        //zjisteni, zda jde o zmenu v prac_postup, ktera se prenasi do prac_pom
                        if (_chData.a_Tabulka == "prac_postup")
                        {
                            // A career change counts only when its platnost_od equals the period
                            // of the change; a missing row gives DateTime.MaxValue, which never
                            // matches, so the change is excluded.
                            if (SqlPrikaz.ExecuteScalarDateTime("SELECT platnost_od FROM prac_postup WHERE " + _chData.a_Podminka, DateTime.MaxValue)
                                != _chData.a_VObdobi)
                            {
                                ExcludeRecord(_chData, "Zrušeno programově. Změna v PP mimo aktuální období.");
                                continue;
                            }
                            // From here on the change is handled like an employment change,
                            // including key selection in _GetKeyUpdate.
                            _chData.a_Tabulka = "prac_pom";
                        }

                        // The rules for 4 and 5 test for the untouched 100, so the first one that
                        // matches wins; the prac_pom_po rule then overrides 5 with 99. Deletes
                        // keep 100, which GetChangesForExport never exports.
                        if (_chData.a_Druh == "I" && _chData.a_Tabulka == "prac_pom" && string.IsNullOrEmpty(_chData.evidCislo))
                        {
                            _chData.priorita = 3;       //priorita pro vytvareni noveho zaznamu pracovnika
                            _chData.e_Druh = "I";
                        }
                        if (_chData.priorita == 100 && _chData.a_Druh == "I" && _chData.a_Tabulka == "prac_pom" && !string.IsNullOrWhiteSpace(_chData.evidCislo))
                        {
                            _chData.priorita = 4;       //priorita pro vkladani opatreni na zaklade zmenenych udaju v tabulce prac_pom
                            _chData.e_Druh = "U";
                        }
                        if (_chData.priorita == 100)
                        {
                            if (_chData.a_Druh == "I" || _chData.a_Druh == "U")
                            {
                                _chData.priorita = 5;       //priorita pro vkladani opatreni na zaklade zmenenych udaju v tabulce prac_pom
                                _chData.e_Druh = "U";
                            }
                        }

                        if (_chData.a_Druh == "I" && _chData.a_Tabulka == "prac_pom_po" && !string.IsNullOrEmpty(_chData.evidCislo))
                        {
                            _chData.priorita = 99;       //priorita pro vkladani opatreni na zaklade zmenenych udaju v tabulce prac_pom_po
                            _chData.e_Druh = "U";
                        }

                        cData.Add(_chData);
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            List<ChangeData> retVal = null;
            //zaznamy konverze dat se zpracovavaji samostatne
            List<ChangeData> cDataManKonv = cData.FindAll(x => { return x.priorita == 99; });
            // Conversion entries are returned alone and in query order, without sorting; otherwise
            // all entries are ordered by priority and change ID.
            if (cDataManKonv.Count > 0)
            {
                retVal = cDataManKonv;
            }
            else
            {
                retVal = cData.OrderBy(o => o.priorita).ThenBy(o => o.a_Id).ToList();
            }
            // Only the first 50 after ordering are returned, e.g. 120 candidates give entries 0 to
            // 49 and the rest wait for the next run.
            if (retVal.Count > pocet)
            {
                cData = retVal.GetRange(0, pocet);
            }
            else
            {
                cData = retVal;
            }
            return cData;
        }

        /// <summary>
        /// Returns exports already sent (typ E) whose batch has no result record (typ V) yet, with
        /// priority 2; GetChangesForExport does not resend them while 2 is the lowest priority.
        /// </summary>
        private static List<ChangeData> _GetChanges_NotResult()
        {
            List<ChangeData> cData = new List<ChangeData>();

            string cmd = "SELECT a.id AS a_id, a.druh_zmeny AS a_druh, a.tabulka AS a_tabulka, a.sloupec AS a_sloupec, a.old_hodnota AS a_old_hodnota, a.new_hodnota AS a_new_hodnota," +
                  "a.podminka AS a_podminka, a.datum_zmeny AS a_datum_zmeny, a.v_obdobi, a.zdroj_zmeny, z.jmeno, z.prijmeni, z.evid_cislo," +
                  "ii.os_cislo, ii.cislo_pom," +
                  "ii.cislo, ii.klic AS e_klic, ii.tabulka AS e_tabulka, ii.sloupec AS e_sloupec, ii.podminka AS e_podminka, ii.id AS e_id, ii.hlaseni_typmax AS v_vysledek," +
                  "ii.zam_id_ext AS e_zam_id_ext, i.id_ext AS e_id_ext, i.druh AS e_druh FROM isoss_prenos i, isoss_prenos_info ii, dbarch a LEFT OUTER JOIN pracovnici z ON z.os_cislo = a.os_cislo WHERE " +
                  "a.id = ii.id_dbarch AND i.id = ii.id AND i.typ = 'E' AND i.id_ext NOT IN(SELECT id_ext FROM isoss_prenos WHERE typ = 'V')";
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);
                while (dr.Read())
                {
                    // The evidence number from the export is preferred and falls back to the
                    // person's current one; it is applied after the field assignments, replacing
                    // the plain evid_cislo read there.
                    string evidCislo = GetNullOrData.GetString(dr, "e_zam_id_ext", true);
                    //pokud je export pouze se změnou je treba data vytahnout z tabulky pracovnici
                    if (evidCislo == null)
                    {
                        evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    }

                    ChangeData _chData = new ChangeData();
                    _chData.a_Id = (int)GetNullOrData.GetInt32(dr, "a_id");
                    _chData.a_Druh = GetNullOrData.GetString(dr, "a_druh", true);
                    _chData.a_Tabulka = GetNullOrData.GetString(dr, "a_tabulka", true);
                    _chData.a_Sloupec = GetNullOrData.GetString(dr, "a_sloupec", true);
                    _chData.a_OldHodnota = GetNullOrData.GetString(dr, "a_old_hodnota", true);
                    _chData.a_NewHodnota = GetNullOrData.GetString(dr, "a_new_hodnota", true);
                    _chData.a_Podminka = GetNullOrData.GetString(dr, "a_podminka", true);
                    _chData.a_DatumZmeny = GetNullOrData.GetDateTime(dr, "a_datum_zmeny").Value;
                    _chData.a_VObdobi = GetNullOrData.GetDateTime(dr, "v_obdobi").Value;
                    _chData.a_ZdrojZmeny = GetNullOrData.GetString(dr, "zdroj_zmeny", true);
                    // Personal and employment numbers come from the info row of the export; -1
                    // marks a missing personal number.
                    _chData.osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", -1);
                    _chData.cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                    _chData.evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    _chData.jmeno = GetNullOrData.GetString(dr, "jmeno", true);
                    _chData.prijmeni = GetNullOrData.GetString(dr, "prijmeni", true);
                    _chData.e_Cislo = GetNullOrData.GetInt32(dr, "cislo", -1);
                    _chData.e_Klic = GetNullOrData.GetString(dr, "e_klic", true);
                    _chData.e_Tabulka = GetNullOrData.GetString(dr, "e_tabulka", true);
                    _chData.e_Sloupec = GetNullOrData.GetString(dr, "e_sloupec", true);
                    _chData.e_Podminka = GetNullOrData.GetString(dr, "e_podminka", true);
                    _chData.e_IdDavky = GetNullOrData.GetInt16(dr, "e_id_ext");
                    _chData.v_Vysledek = GetNullOrData.GetString(dr, "v_vysledek", true);
                    _chData.e_Druh = GetNullOrData.GetString(dr, "e_druh", true);
                    _chData.evidCislo = evidCislo;
                    _chData.priorita = 2;       //export je vlozeny, ale nema zname vysledky
                    cData.Add(_chData);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            return cData;
        }

        /// <summary>
        /// Returns changes whose result batch reported 'I' for them, with priority 100, the value
        /// GetChangesForExport never exports.
        /// </summary>
        private static List<ChangeData> _GetChanges_OK()
        {
            List<ChangeData> cData = new List<ChangeData>();

            string cmd = "SELECT a.id AS a_id, a.druh_zmeny AS a_druh, a.tabulka AS a_tabulka, a.sloupec AS a_sloupec, a.old_hodnota AS a_old_hodnota, a.new_hodnota AS a_new_hodnota," +
                  "a.podminka AS a_podminka, a.datum_zmeny AS a_datum_zmeny, a.v_obdobi, a.os_cislo, a.cislo_pom, a.zdroj_zmeny, z.jmeno, z.prijmeni, z.evid_cislo, " +
                  "ii.klic AS e_klic, ii.tabulka AS e_tabulka, ii.sloupec AS e_sloupec, ii.id AS e_id, ii.hlaseni_typmax AS v_vysledek," +
                  "ii.zam_id_ext AS e_zam_id_ext, i.id_ext AS e_id_ext, i.druh AS e_druh FROM isoss_prenos i, isoss_prenos_info ii, dbarch a LEFT OUTER JOIN pracovnici z ON z.os_cislo = a.os_cislo WHERE " +
                  "a.id = ii.id_dbarch AND i.id = ii.id AND i.typ = 'V' AND ii.hlaseni_typmax = 'I'";
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);
                while (dr.Read())
                {
                    string evidCislo = GetNullOrData.GetString(dr, "e_zam_id_ext", true);
                    //pokud je export pouze se změnou je treba data vytahnout z tabulky pracovnici
                    if (evidCislo == null)
                    {
                        evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    }

                    ChangeData _chData = new ChangeData();
                    _chData.a_Id = (int)GetNullOrData.GetInt32(dr, "a_id");
                    _chData.a_Druh = GetNullOrData.GetString(dr, "a_druh", true);
                    _chData.a_Tabulka = GetNullOrData.GetString(dr, "a_tabulka", true);
                    _chData.a_Sloupec = GetNullOrData.GetString(dr, "a_sloupec", true);
                    _chData.a_OldHodnota = GetNullOrData.GetString(dr, "a_old_hodnota", true);
                    _chData.a_NewHodnota = GetNullOrData.GetString(dr, "a_new_hodnota", true);
                    _chData.a_DatumZmeny = GetNullOrData.GetDateTime(dr, "a_datum_zmeny").Value;
                    _chData.a_VObdobi = GetNullOrData.GetDateTime(dr, "v_obdobi").Value;
                    _chData.a_ZdrojZmeny = GetNullOrData.GetString(dr, "zdroj_zmeny", true);
                    _chData.osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", -1);
                    _chData.cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                    _chData.evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    _chData.jmeno = GetNullOrData.GetString(dr, "jmeno", true);
                    _chData.prijmeni = GetNullOrData.GetString(dr, "prijmeni", true);
                    _chData.e_Klic = GetNullOrData.GetString(dr, "e_klic", true);
                    _chData.e_Tabulka = GetNullOrData.GetString(dr, "e_tabulka", true);
                    _chData.e_Sloupec = GetNullOrData.GetString(dr, "e_sloupec", true);
                    _chData.e_IdDavky = GetNullOrData.GetInt16(dr, "e_id_ext");
                    _chData.v_Vysledek = GetNullOrData.GetString(dr, "v_vysledek", true);
                    _chData.e_Druh = GetNullOrData.GetString(dr, "e_druh", true);
                    _chData.evidCislo = evidCislo;
                    _chData.priorita = 100;       //export je akceptovany
                    cData.Add(_chData);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            return cData;
        }

        /// <summary>
        /// Returns changes whose result row reports 'E', restricted to the newest info ID outside
        /// typ X, with priority 1 so they are resent first; the error text goes to v_Text and the
        /// stored status to v_Status.
        /// </summary>
        private static List<ChangeData> _GetChanges_Error()
        {
            List<ChangeData> cData = new List<ChangeData>();

            string cmd = "SELECT a.id AS a_id, a.druh_zmeny AS a_druh, a.tabulka AS a_tabulka, a.sloupec AS a_sloupec, a.old_hodnota AS a_old_hodnota, a.new_hodnota AS a_new_hodnota," +
                  "a.podminka AS a_podminka, a.datum_zmeny AS a_datum_zmeny, a.v_obdobi, a.zdroj_zmeny, z.jmeno, z.prijmeni, z.evid_cislo, " +
                  "ii.id AS e_id, ii.hlaseni_typmax AS v_vysledek, ii.zam_id_ext AS e_zam_id_ext, ii.status AS e_status, ii.os_cislo, ii.cislo_pom, " +
                  "ii.cislo, ii.klic AS e_klic, ii.tabulka AS e_tabulka, ii.sloupec AS e_sloupec, ii.podminka AS e_podminka, ii.text, i.id_ext AS e_id_ext, i.druh AS e_druh " +
                  "FROM isoss_prenos i, isoss_prenos_info ii, dbarch a LEFT OUTER JOIN pracovnici z ON z.os_cislo = a.os_cislo WHERE " +
                  "a.id = ii.id_dbarch AND i.id = ii.id AND ii.typ = 'V' AND ii.hlaseni_typmax = 'E' AND ii.id = (SELECT max(id) FROM isoss_prenos_info WHERE typ <> 'X')";
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);
                while (dr.Read())
                {
                    // The cast requires a batch number on every row; a null e_id_ext throws here.
                    int idDavky = (int)GetNullOrData.GetInt16(dr, "e_id_ext");
                    string evidCislo = GetNullOrData.GetString(dr, "e_zam_id_ext", true);
                    //pokud je export pouze se změnou je treba data vytahnout z tabulky pracovnici
                    if (evidCislo == null)
                    {
                        evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    }

                    ChangeData _chData = new ChangeData();
                    _chData.a_Id = (int)GetNullOrData.GetInt32(dr, "a_id");
                    _chData.a_Druh = GetNullOrData.GetString(dr, "a_druh", true);
                    _chData.a_Tabulka = GetNullOrData.GetString(dr, "a_tabulka", true);
                    _chData.a_Sloupec = GetNullOrData.GetString(dr, "a_sloupec", true);
                    _chData.a_OldHodnota = GetNullOrData.GetString(dr, "a_old_hodnota", true);
                    _chData.a_NewHodnota = GetNullOrData.GetString(dr, "a_new_hodnota", true);
                    _chData.a_Podminka = GetNullOrData.GetString(dr, "a_podminka", true);
                    _chData.a_DatumZmeny = GetNullOrData.GetDateTime(dr, "a_datum_zmeny").Value;
                    _chData.a_VObdobi = GetNullOrData.GetDateTime(dr, "v_obdobi").Value;
                    _chData.a_ZdrojZmeny = GetNullOrData.GetString(dr, "zdroj_zmeny", true);
                    _chData.osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", -1);
                    _chData.cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                    _chData.evidCislo = GetNullOrData.GetString(dr, "evid_cislo", true);
                    _chData.jmeno = GetNullOrData.GetString(dr, "jmeno", true);
                    _chData.prijmeni = GetNullOrData.GetString(dr, "prijmeni", true);
                    _chData.e_Cislo = GetNullOrData.GetInt32(dr, "cislo", -1);
                    _chData.e_Klic = GetNullOrData.GetString(dr, "e_klic", true);
                    _chData.e_Tabulka = GetNullOrData.GetString(dr, "e_tabulka", true);
                    _chData.e_Sloupec = GetNullOrData.GetString(dr, "e_sloupec", true);
                    _chData.e_Podminka = GetNullOrData.GetString(dr, "e_podminka", true);
                    _chData.e_IdDavky = idDavky;
                    _chData.v_Status = GetNullOrData.GetString(dr, "e_status", true);
                    _chData.v_Vysledek = GetNullOrData.GetString(dr, "v_vysledek", true);
                    _chData.e_Druh = GetNullOrData.GetString(dr, "e_druh", true);
                    _chData.evidCislo = evidCislo;
                    _chData.v_Text = GetNullOrData.GetString(dr, "text", true);
                    _chData.priorita = 1;
                    cData.Add(_chData);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            return cData;
        }

        /// <summary>
        /// Creates the conversion entries: it first deletes entries dated on or before a fixed
        /// cutoff, and when any entry remains it returns, so entries are only created when none
        /// exist.
        /// </summary>
        private static void _SetInitial_K210()
        {
            DateTime datValid = DateTime.Today;  //dnes
            SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_pom_po " +
                "WHERE polozka = 'ISoSS_K2-10' AND datum_od <= '2025-12-10'", true);

            // Any remaining conversion row means the entries already exist and nothing more is
            // done.
            if (SqlPrikaz.ExecuteScalarInt32("SELECT count(polozka) " +
                "FROM prac_pom_po " +
                "WHERE polozka = 'ISoSS_K2-10'", 0) > 0) return;


            // Selects employments valid today, meaning started and with no end date or one of
            // today or later, of persons who have an evidence number.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT ppv.os_cislo, ppv.cislo_pom " +
                                                            "FROM prac_pom ppv, pracovnici z\r\n" +
                                                            "WHERE ppv.datum_nastupu <= " + SqlPrikaz.ValueToString(datValid) +
                                                            "\r\nAND (ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(datValid) +
                                                            " OR ppv.datum_ukonc IS NULL)" +
                                                            "\r\nAND ppv.os_cislo = z.os_cislo" + 
                                                            "\r\nAND z.evid_cislo IS NOT NULL"))
            {
                while (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);
                    short? cislo_pom = GetNullOrData.GetInt16(dr, "cislo_pom", -1);


                    string cmd = "INSERT INTO prac_pom_po(os_cislo, cislo_pom, polozka, hodnota, datum_od)\r\n" +
                                        "VALUES(@os_cislo, @cislo_pom, @polozka, @hodnota, @datum_od)";

                    ParametryPrikazu pp = new ParametryPrikazu
                    {
                        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                        new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                        new VelmeZo("polozka", DbType.String, "ISoSS_K2-10"),
                        new VelmeZo("hodnota", DbType.String, null),
                        new VelmeZo("datum_od", DbType.DateTime, datValid)
                    };

                    // Each such employment gets a prac_pom_po row dated today with an empty value.
                    SqlPrikaz.ExecuteNonQuery(cmd, ref pp, false);


                    // The condition text is stored in dbarch with the insert;
                    // _GetChanges_NotExport later reads that archive row as a prac_pom_po insert,
                    // and _SetData_KonverzeDat passes the condition on.
                    string platiOd = string.Format("os_cislo={0} and cislo_pom={1} and polozka='ISoSS_K2-10' and datum_od={2}", os_cislo, cislo_pom,
                        SqlPrikaz.ValueToString(datValid));

                    long id = DBArch.Insert("I", "prac_pom_po", platiOd, "_SetInitial_K210", Globals.User);

                    // Reason K2-10 in duvod1 makes _GetKeyUpdateFromDuvodyZmen produce the key
                    // K2|10 with the change date, which SaveKonverzeDat checks for in the results.
                    cmd = "INSERT INTO duvody_zmen(id_dbarch, duvod1)" +
                                        "VALUES(@id_dbarch, @duvod1)";

                    pp = new ParametryPrikazu()
                    {
                        new VelmeZo("id_dbarch", DbType.Int64, id),
                        new VelmeZo("duvod1", DbType.String, "K2-10")
                    };

                    SqlPrikaz.ExecuteNonQuery(cmd, ref pp, false);

                }
            }
        }

        /// <summary>
        /// Translates a local end-of-service reason code to the two-digit reason for measure 7S,
        /// e.g. '803' gives '10'; an unknown or null code gives an empty string, which
        /// _GetKeyUpdate turns into a notice.
        /// </summary>
        private static string _GetDuvodSkonceniSP_ZENLELIX(string aDuvodUkonceni)
        {
            string aKod = aDuvodUkonceni;

            string aDuvod = string.Empty;

            switch (aKod)
            {
                case "803":
                    aDuvod = "10";
                    break;
                case "804":
                    aDuvod = "11";
                    break;
                case "805":
                    aDuvod = "12";
                    break;
                case "806":
                    aDuvod = "13";
                    break;
                case "807":
                    aDuvod = "20";
                    break;
                case "808":
                    aDuvod = "21";
                    break;
                case "809":
                    aDuvod = "22";
                    break;
                case "810":
                    aDuvod = "23";
                    break;
                case "811":
                    aDuvod = "24";
                    break;
                case "812":    
                    aDuvod = "25";
                    break; 
                case "813":    
                    aDuvod = "26";
                    break; 
                case "814":      
                    aDuvod = "27";
                    break;   
                case "815":      
                    aDuvod = "28";
                    break;   
                case "816":      
                    aDuvod = "29";
                    break;   
                case "818":      
                    aDuvod = "40";
                    break;   
                case "819":      
                    aDuvod = "50";
                    break;   
                case "821":      
                    aDuvod = "70";
                    break;
            }

            return aDuvod;
        }

        /// <summary>
        /// Shorter table for the other customer: four codes are mapped, e.g. '701' gives '70', and
        /// every other code gives an empty string.
        /// </summary>
        private static string _GetDuvodSkonceniSP_VELNEVIO(string aDuvodUkonceni)
        {
            string aKod = aDuvodUkonceni;

            string aDuvod = string.Empty;

            switch (aKod)
            {
                case "614":
                    aDuvod = "25";
                    break;
                case "251":
                    aDuvod = "40";
                    break;
                case "613":
                    aDuvod = "50";
                    break;
                case "701":
                    aDuvod = "70";
                    break;
            }
            return aDuvod;
        }

        /// <summary>
        /// Metoda vrací true, pokud je zaměstnanec k zadanému datu na mateřské dovolené
        /// a po zadaném datu u něj začíná rodičovská dovolená.
        /// </summary>
        /// <param name="aOsCislo"></param>
        /// <param name="aCisloPom"></param>
        /// <param name="aDatum"></param>
        /// <returns></returns>
        public static bool JeDovolenaPoMaterske(decimal aOsCislo, short? aCisloPom, DateTime aDatum)
        {
            // True only when a maternity-leave code covers aDatum, an open end counting as
            // covering, and a parental-leave code starts after it; when the first test fails the
            // second query is not run.
            bool jeDovolenaPoMd = false;
            Funkce.Absence clsAbsence = new Funkce.Absence();

            string condPom;

            short[] kody = Funkce.Absence.StringToArray(clsAbsence.Kody_Materska);
            condPom = "absence.dat_od <= " + SqlPrikaz.DateTimeToString(aDatum) +
                " AND (absence.dat_do >= " + SqlPrikaz.DateTimeToString(aDatum) +
                " OR absence.dat_do IS NULL)";
            if (Funkce.Absence.Exist(kody, aOsCislo, null, "", "", condPom) > 0)
            {
                kody = Funkce.Absence.StringToArray(clsAbsence.Kody_Rodicak + clsAbsence.Kody_Rodicak4);
                condPom = "absence.dat_od > " + SqlPrikaz.DateTimeToString(aDatum);
                if (Funkce.Absence.Exist(kody, aOsCislo, null, "", "", condPom) > 0)
                {
                    jeDovolenaPoMd = true;
                }
            }

            return jeDovolenaPoMd;
        }

        /// <summary>
        /// Exports only the lowest positive priority present: nothing when that is 100 or 2,
        /// otherwise all changes of that priority, which must share one e_Druh or a notice is
        /// thrown.
        /// </summary>
        public List<ExportData> GetChangesForExport(List<ChangeData> aChangeData)
        {
            List<ExportData> exportData = new List<ExportData>();
            if (aChangeData.Count == 0)
            {
                return exportData;
            }

            short minPriorita = GetMinPriority(aChangeData);
            //akceptovane zmeny se neexportuji
            if (minPriorita == 100)
            {
                return exportData;
            }
            //export bez znamych vysledku se neopakuje
            if (minPriorita == 2)
            {
                return exportData;
            }

            // Example: priorities 1, 1 and 5 give the two priority-1 changes; a list holding only
            // 5 and 100 gives the 5s.
            exportData = aChangeData.FindAll(x => { return x.priorita == minPriorita; }).Cast<ExportData>().ToList();
            string eDruh = exportData[0].e_Druh;
            // Mixing inserts and updates is refused, because GetEmployeesDataForExport builds its
            // records by the e_Druh of the first entry only.
            if (exportData.Exists(x => { return x.e_Druh != eDruh; }))
            {
                throw new NoticeException("V množině záznamů pro export nemůže být uvedeno více druhů exportů!");
            }

            exportData = _GetDataForExport(exportData);
            return exportData;
        }

        /// <summary>
        /// Returns a List of ZamestnanecZalozeniData for inserts or of ZamestnanecZmenaData for
        /// updates, chosen by the first entry's e_Druh; empty input or another kind returns an
        /// empty List of ZamestnanecData, so callers must check the runtime type.
        /// </summary>
        public object GetEmployeesDataForExport(List<ExportData> aData)
        {
            object retVal = new List<ZamestnanecData>();
            if (aData.Count == 0)
            {
                return retVal;
            }

            string druh = aData[0].e_Druh;
            if (druh == "I")
            {
                retVal = _GetEmployeesInsertData(aData);
            }
            else if (druh == "U")
            {
                retVal = _GetEmployeesUpdateData(aData);
            }
            return retVal;
        }
        #endregion

        #region SaveISoSSData
        /// <summary>
        /// Stores evidence numbers returned for newly created persons: only results of type 'I'
        /// with an Id other than '00000000' are written, and only where evid_cislo is still null.
        /// Returns the updated row count, or -1 with the message in err; updates made before the
        /// failure remain.
        /// </summary>
        public static int SaveZamestnanecIdISoSS(List<ZamestnanecZalozeniVysledek> aZamestnanci, ref string err)
        {
            int ret = 0;
            try
            {
                foreach(ZamestnanecZalozeniVysledek zamData in aZamestnanci)
                {
                    if(zamData.Typ == "I" && zamData.Id != "00000000")     // úspěsná operace
                    {
                        string cmd = "UPDATE pracovnici SET evid_cislo = @evid_cislo WHERE os_cislo = @os_cislo" +
                            " AND evid_cislo IS NULL";
                        ParametryPrikazu pp = new ParametryPrikazu
                        {
                            new VelmeZo("evid_cislo", DbType.String, zamData.Id),
                            new VelmeZo("os_cislo", zamData.IdExterni)
                        };
                        ret += SqlPrikaz.ExecuteNonQuery(cmd, ref pp, false);
                    }
                }
            }
            catch(Exception ex)
            {
                err = ex.Message;
                return -1;
            }

            return ret;
        }

        /// <summary>
        /// For successful K2/10 results with ProvedeniPriznak set, finds the person by evidence
        /// number and closes the conversion rows by setting datum_do to datum_od; returns the
        /// updated row count, or -1 with the message in err.
        /// </summary>
        public static int SaveKonverzeDat(List<ZamestnanecZmenaVysledek> aZamestnanci, ref string err)
        {
            int ret = 0;
            try
            {
                foreach (ZamestnanecZmenaVysledek zamData in aZamestnanci)
                {
                    if (zamData.Typ == "I" && zamData.ProvedeniPriznak && zamData.OpatreniDruh == "K2" && zamData.OpatreniDuvod == "10")     // úspěšná operace
                    {
                        string osCislByEvid = "SELECT os_cislo FROM pracovnici WHERE evid_cislo = @evid_cislo";
                        ParametryPrikazu pp = new ParametryPrikazu
                        {
                            new VelmeZo("evid_cislo", DbType.String, zamData.Id)
                        };
                        // 0 is the default when no person has this evidence number, and the update
                        // is then skipped.
                        decimal osCislo = SqlPrikaz.ExecuteScalar<decimal>(osCislByEvid, 0, ref pp);


                        if (osCislo > 0)
                        {
                            // Every conversion row of the person is closed, across all of the
                            // person's employments.
                            string cmd = "UPDATE prac_pom_po SET datum_do = datum_od WHERE " +
                            "os_cislo = @os_cislo AND polozka = 'ISoSS_K2-10'";

                            pp = new ParametryPrikazu
                            {
                                new VelmeZo("os_cislo", DbType.Decimal, osCislo),
                            };
                            ret += SqlPrikaz.ExecuteNonQuery(cmd, true, pp);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return -1;
            }

            return ret;
        }
        #endregion

        #region StavovaOknaAExporty

        /// <summary>
        /// Builds the table for the status window, one row per change; the date is formatted
        /// dd.MM.yyyy and missing personal or employment numbers become DBNull.
        /// </summary>
        public static DataTable GetChanges(List<ChangeData> aData)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("IdZmeny", typeof(int));             //id zaznamu zmeny
            dt.Columns.Add("DatumZmeny", typeof(string));       //datum zmeny
            dt.Columns.Add("Druh", typeof(string));             //druh zmeny (INSERT, UPDATE, DELETE)
            dt.Columns.Add("Tabulka", typeof(string));          //tabulka zmeny
            dt.Columns.Add("Sloupec", typeof(string));          //sloupec zmeny
            dt.Columns.Add("OldHodnota", typeof(string));       //puvodni hodnota
            dt.Columns.Add("NewHodnota", typeof(string));       //nova hodnota
            dt.Columns.Add("OsCislo", typeof(decimal));         //os. cislo zamestnance
            dt.Columns.Add("CisloPom", typeof(short));          //cislo pom
            dt.Columns.Add("EvidCislo", typeof(string));        //evid cislo zamestnance
            dt.Columns.Add("Jmeno", typeof(string));            //jmeno zamestnance
            dt.Columns.Add("Prijmeni", typeof(string));         //prijmeni zamestnance
            dt.Columns.Add("IdDavky", typeof(string));          //id exportu
            dt.Columns.Add("Text", typeof(string));             //popisne informace o chybe
            dt.Columns.Add("Priorita", typeof(short));          //priorita mezi zaznamy v ramci jednoho exportu
            dt.Columns.Add("Export", typeof(bool));             //priznak exportu


            foreach (ChangeData dt2 in aData)
            {
                DataRow dtRow = dt.NewRow();
                dtRow.SetField("IdZmeny", dt2.a_Id);
                dtRow.SetField("DatumZmeny", dt2.a_DatumZmeny.ToString("dd.MM.yyyy"));
                dtRow.SetField("Druh", dt2.a_Druh);
                dtRow.SetField("Tabulka", dt2.a_Tabulka);
                dtRow.SetField("Sloupec", dt2.a_Sloupec);
                dtRow.SetField("OldHodnota", dt2.a_OldHodnota);
                dtRow.SetField("NewHodnota", dt2.a_NewHodnota);
                dtRow.SetField("OsCislo", (dt2.osCislo == null) ? DBNull.Value: (object)dt2.osCislo);
                dtRow.SetField("CisloPom", (dt2.cisloPom == null) ? DBNull.Value : (object)dt2.cisloPom);
                dtRow.SetField("Jmeno", dt2.jmeno);
                dtRow.SetField("Prijmeni", dt2.prijmeni);
                dtRow.SetField("IdDavky", dt2.e_IdDavky);
                dtRow.SetField("Priorita", dt2.priorita);
                dtRow.SetField("EvidCislo", dt2.evidCislo);
                dtRow.SetField("Text", dt2.v_Text);
                dt.Rows.Add(dtRow);
            }
            return dt;
        }

        /// <summary>
        /// Combines errors (priority 1), exports without result (2) and unexported changes, then
        /// sorts by priority and change ID, so GetChangesForExport sees the errors first.
        /// </summary>
        public static List<ChangeData> GetChangesInDbArch()
        {
            List<ChangeData> retList = _GetChanges_Error();
            retList.AddRange(_GetChanges_NotResult());
            retList.AddRange(_GetChanges_NotExport());
            //pokud je v ramci exportu volano opatreni vkladani zamestnance, pak se muze zpetne volat opatreni 3G, to je treba zpracovat nezavisle na posloupnosti zpracovani
            return retList.OrderBy(o => o.priorita).ThenBy(o => o.a_Id).ToList();
        }

        /// <summary>
        /// Returns 0 for an empty list, otherwise the smallest priority above 0; e.g. priorities 5,
        /// 2 and 100 give 2.
        /// </summary>
        public static short GetMinPriority(List<ChangeData> aData)
        {
            if(aData.Count() == 0)
            {
                return 0;
            }

            //vraci minimalni kladnou hodnotu priority v ramci poslanych dat
            return aData.FindAll(x => { return x.priorita > 0; }).Min(x => x.priorita);
        }

        /// <summary>
        /// Vrati informace o zaznamu exportu ISoSS na zaklade hodnot z Zpravy
        /// </summary>
        /// <param name="aType">typ prenosu</param>
        /// <param name="aIdExt">id exportu</param>
        /// <param name="aCislo">cislo opatreni</param>
        /// <param name="aZamIdExt">cislo zamestnance (v pripade zalozeni noveho)</param>
        /// <param name="aTabulka">nazev tabulky exportu</param>
        /// <param name="aSloupec">nazev sloupce exportu</param>
        /// <param name="aPodminka">podminka exportu</param>
        /// <param name="aOsCislo">os. cislo zamestnance o kterem export porednava</param>
        /// <param name="aCisloPom">cislo pom</param>
        /// <param name="aIdDbArch">id ve dbarch</param>
        /// <returns></returns>
        public static short GetDataISoSSPrenosInfo(TransferType aType, string aIdExt, int aCislo, string aZamIdExt, out string aTabulka, out string aSloupec, 
            out string aPodminka, out decimal aOsCislo, out short? aCisloPom, out int aIdDbArch)
        {
            // Returns 0 when the batch ID is unknown and 1 otherwise, even if no info row matched,
            // in which case the outputs keep -1 and null.
            aTabulka = null;
            aSloupec = null;
            aPodminka = null;
            aIdDbArch = -1;
            aOsCislo = -1;
            aCisloPom = null;

            int? id = ISoSS_Transfer.GetId(aIdExt, aType);
            if (!id.HasValue)
            {
                return 0;
            }

            string cmd = "SELECT tabulka, sloupec, podminka, id_dbarch, os_cislo, cislo_pom FROM isoss_prenos_info WHERE id = " + id + 
                " AND cislo = " + aCislo + " AND typ = 'E'";

            // A zero or empty employee ID is not used as a filter; the value must be numeric,
            // since Convert.ToInt32 throws on other text.
            if (!string.IsNullOrEmpty(aZamIdExt) && (Convert.ToInt32(aZamIdExt) != 0))
            {
                cmd += " AND zam_id_ext = " + SqlPrikaz.StringToDbString(aZamIdExt);
            }

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);
                if (dr.Read())
                {
                    aTabulka = GetNullOrData.GetString(dr, "tabulka", true);
                    aSloupec = GetNullOrData.GetString(dr, "sloupec", true);
                    aPodminka = GetNullOrData.GetString(dr, "podminka", true);
                    aIdDbArch = GetNullOrData.GetInt32(dr, "id_dbarch", -1);
                    //os. cislo a cislo pom. pro jednoznacne urceni pracovního pomeru
                    aOsCislo = GetNullOrData.GetDecimal(dr, "os_cislo", -1);
                    aCisloPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }
            return 1;
        }

        /// <summary>
        /// Vrati informace o exportu ISoSS
        /// </summary>
        /// <param name="aType">typ dat</param>
        /// <param name="aId">id exportu</param>
        /// <param name="aIdExterni">externi id exportu</param>
        /// <param name="aIdZprava">id zpravy</param>
        /// <param name="aIdBlob">id ulozenych dat</param>
        /// <returns></returns>
        public static short GetDataISoSSPrenos(TransferType aType, int aId, out int aIdExterni, out string aIdZprava, out int? aIdBlob)
        {
            // Returns 1 whether or not the header exists; for a missing header the external ID
            // stays 0 and the message and blob IDs stay null.
            aIdZprava = null;
            aIdBlob = null;
            aIdExterni = 0;

            string cmd = "SELECT id_ext, id_zprava, id_blob FROM isoss_prenos WHERE id = " + aId;
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);
                if (dr.Read())
                {
                    aIdExterni = GetNullOrData.GetInt32(dr, "id_ext", 0);
                    aIdZprava = GetNullOrData.GetString(dr, "id_zprava", true);
                    aIdBlob = GetNullOrData.GetInt32(dr, "id_blob");
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }

            return 1;
        }

        public static byte[] GetXmlFromInfoBlob(int aIdBlob)
        {
            return SqlPrikaz.LoadByteFromInfoBlob(aIdBlob);
        }

        public static void GetOsobaOdpovednaInfo(ref string aJmenoPrijmeni, ref string aEmail, ref string aTelefon)
        {
            // Fills the responsible person from the current user: the two name parts as 'slJmeno
            // jmeno', and work email and phone with null replaced by an empty string.
            decimal idOsoba = Globals.OsCisloAktUser;
            string jmeno = string.Empty;
            string slJmeno = string.Empty;
            string titl = string.Empty;
            string telefon = string.Empty;
            string email = string.Empty;

            Funkce.Pracovnik.CeleJmeno(idOsoba, ref jmeno, ref slJmeno, ref titl);
            telefon = Funkce.Pracovnik.GetTelefonDoPrace(idOsoba);
            email = Funkce.Pracovnik.GetEmailDoPrace(idOsoba);

            aJmenoPrijmeni = slJmeno + " " + jmeno;
            aEmail = email ?? string.Empty;
            aTelefon = telefon ?? string.Empty;
        }

        /// <summary>
        /// Metoda vymaze odstrani export s ID = aIdExport z ISoSS_Prenos/ISoSS_Prenos_Info, odstrani i xml
        /// </summary>
        /// <param name="aIdExport"></param>
        public static void DeleteExport(int aIdExport)
        {
            // The blob ID is read first because the header row holding it is deleted below; both
            // blob tables are cleared for that ID.
            int? id = SqlPrikaz.ExecuteScalarInt32("SELECT id_blob FROM isoss_prenos WHERE id = " + aIdExport);
            if (id != null)
            {
                SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE id = " + id, false);
                SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob2 WHERE id = " + id, false);
            }
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos WHERE id = " + aIdExport, false);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id = " + aIdExport, false);
        }

        /// <summary>
        /// Odstrani z isoss_prenos_info zaznamy zadanych zmen s jejich stavem
        /// </summary>
        /// <param name="aChangeDataList"></param>
        public static void DeleteExportInfo(List<ChangeData> aChangeDataList)
        {
            // Removes, for each change, its info rows whose status equals the change's e_Status; a
            // null or empty list does nothing.
            if (aChangeDataList == null || aChangeDataList.Count == 0)
            {
                return;
            }

            foreach (ChangeData chData in aChangeDataList)
            {
                SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id_dbarch = " + chData.a_Id + " AND status = '" + chData.e_Status + "'", true);
            }
            return;
        }

        /// <summary>
        /// Vlozi do isoss_prenos_info zaznam o nemoznosti exportu, respektive pri spravne konfiguraci se ma nedostat do exportu
        /// </summary>
        /// <param name="aChangeDataList"></param>
        /// <param name="aText"></param>
        public static void ExcludeRecord(List<ChangeData> aChangeDataList, string aText)
        {
            // Applies the single-entry overload to each change; a null or empty list does nothing.
            if (aChangeDataList == null || aChangeDataList.Count == 0)
            {
                return;
            }

            foreach(ChangeData chData in aChangeDataList)
            {
                ExcludeRecord(chData, aText);
            }
        }

        /// <summary>
        /// Vlozi do isoss_prenos_info zaznam o nemoznosti exportu, respektive pri spravne konfiguraci se ma nedostat do exportu
        /// </summary>
        /// <param name="aData"></param>
        /// <param name="aText"></param>
        public static void ExcludeRecord(ExportData aData, string aText)
        {
            // Marks a change as excluded with typ 'X': when a result row exists the newest one is
            // retyped; otherwise an X row is added under the newest placeholder transfer with
            // id_ext 0, creating one when none exists.
            string text = null;
            text = aText?.Trim();

            //pokud pro zaznam existuje vysledek, oznaci se jako vyrazeny a rutina se opusti
            int idExt = SqlPrikaz.ExecuteScalarInt32("SELECT MAX(id) FROM isoss_prenos_info WHERE id_dbarch = " + aData.a_Id + " AND typ = 'V'", 0);
            if (idExt > 0)
            {
                // A row retyped to 'X' no longer matches the typ 'V' test of _GetChanges_Error, so
                // the change stops being resent as an error.
                SqlPrikaz.ExecuteNonQuery($"UPDATE isoss_prenos_info SET typ = 'X', text = {SqlPrikaz.ValueToString(text)} WHERE id = {idExt} AND id_dbarch = {aData.a_Id} AND typ = 'V'", true); 
                return;
            }

            //pokud jeste neni vytvoren zadny exportni soubor, pak se vnasi nove
            //vyhledava se posledni prenos pro metody 6 a 10 (napr. pri konverzi dat)
            idExt = SqlPrikaz.ExecuteScalarInt32("SELECT MAX(id) FROM isoss_prenos WHERE id_ext = 0", 0);
            if (idExt == 0)
            {
                idExt = ISoSS_Transfer.SaveToISoSSPrenos(Modul.RSZ, "I", 0, string.Empty, DateTime.Now, aData.e_Status, 
                    TransferMethod.Batch, TransferType.Remove);     //vyhledavani se provadi pod id_ext = 0, kvuli tomu, ze se jeste nevi jake cislo bude prideleno MV
            }
            // The X row keeps the change's e_Status; with a null or '2' status it falls under the
            // exclusion in _GetChanges_NotExport, while with status '1' this row alone does not
            // keep the change from being picked.
            if (idExt > 0)
            {
                SqlPrikaz.ExecuteNonQuery($"INSERT INTO isoss_prenos_info(id, id_dbarch, typ, text, status) VALUES({idExt}, {aData.a_Id}, 'X', {SqlPrikaz.ValueToString(text)}, {SqlPrikaz.ValueToString(aData.e_Status)})", true);
            }
        }

        /// <summary>
        /// Zrušení vyhodnocení, např. v případě opakovaného vyhodnocení
        /// </summary>
        /// <param name="aIdExt"></param>
        public static void CancelBatchResult(int aIdExt)
        {
            // Deletes the result info rows before the result header, because the subquery finds
            // them through that header.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id = (SELECT id FROM isoss_prenos WHERE typ = 'V' AND id_ext = " + aIdExt + ")", false);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos WHERE typ = 'V' AND id_ext = " + aIdExt, false);
        }

        /// <summary>
        /// Odstrani z ISoSS_Prenos/_Info/Blob informace
        /// </summary>
        /// <param name="aIdExt"></param>
        public static void DeleteBatch(int aIdExt)
        {
            // Blob and info rows go first because each subquery finds them through the export
            // header, which is deleted last; the result batch with the same external ID is removed
            // the same way.
            SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob2 WHERE id = (SELECT id_blob FROM isoss_prenos WHERE typ = 'E' AND id_ext = " + aIdExt + ")", false);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE id = (SELECT id_blob FROM isoss_prenos WHERE typ = 'E' AND id_ext = " + aIdExt + ")", false);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id = (SELECT id FROM isoss_prenos WHERE typ = 'E' AND id_ext = " + aIdExt + ")", false);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos WHERE typ = 'E' AND id_ext = " + aIdExt, false);

            //odstrani se i pripadny vysledek davky
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos_info WHERE id = (SELECT id FROM isoss_prenos WHERE typ = 'V' and id_ext = " + aIdExt + ")", false);
            SqlPrikaz.ExecuteNonQuery("DELETE FROM isoss_prenos WHERE typ = 'V' AND id_ext = " + aIdExt, false);
        }
        #endregion


    }

}
