/*
 * Serves as the shared base of the data-group exporters: each subclass names its group and builds
 * a DataTable in GetData, usually starting from one of two cached employee tables. Each table is
 * loaded once into static fields, with or without employment relations. The load uses the period,
 * employee-number, centre and status filters of whichever instance asks first. Every loaded row
 * gets a computed status, and GetValue translates codes through a database conversion function
 * when EConVal is set. Report appends log lines to a file in code page 1250.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.SAP.MIVARIX
{
    public abstract class ExportData
    {
        /// <summary>
        /// Defaults to the current period; a value before it switches the shared query to the
        /// per-month backup tables filtered by z.datum.
        /// </summary>
        private DateTime _obdobi = Globals.AktObdobi;
        private DateTime _casExportu = DateTime.Now;
        private string _dateFormat = "dd.MM.yyyy";
        private List<Decimal> _osobniCisla = new List<Decimal>();
        private List<String> _strediska = new List<String>();
        private List<String> _status = new List<string>();
        private bool _conVal = true;
        private string _nazevSouboru = String.Empty;
        private bool _exportEnabled = true;

        /// <summary>
        /// Static, so every exporter in the process shares these tables; once loaded, they are not
        /// rebuilt even if a later instance has a different period or different filters.
        /// </summary>
        private static DataTable _spolecnaDataZam;
        private static DataTable _spolecnaDataPPV;

        public Report ReportInfo;

        /// <summary>
        /// The log path is the export directory combined with the log file name, and the log is
        /// shared through ReportInfo.
        /// </summary>
        public ExportData(string aExportDirectory, string aLogFileName)
        {
            var logFile = Path.Combine(aExportDirectory, aLogFileName);
            ReportInfo = new Report(logFile);
        }

        /// <summary>
        /// cislo skupiny XML, v ramci daného exportu
        /// </summary>
        public abstract Int16 CisloSkupiny { get; }

        /// <summary>
        /// Nazev skupiny dat
        /// </summary>
        public abstract string NazevSkupiny { get; }

        /// <summary>
        ///	Zda probehne export definovane tridou
        /// </summary>
        public bool ExportEnabled
        {
            get { return _exportEnabled; }
            set { _exportEnabled = value; }
        }

        /// <summary>
        /// Obdobi do kdy se provede export
        /// </summary>
        public DateTime EObdobi
        {
            get { return _obdobi; }
            set { _obdobi = value; }
        }

        /// <summary>
        /// Seznam zaměstnanců
        /// </summary>
        public List<Decimal> EOsobniCisla
        {
            get { return _osobniCisla; }
            set { _osobniCisla = value; }
        }

        /// <summary>
        /// Seznam statusů
        /// </summary>
        public List<String> EStatus
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Prevod cisleniku podle tabulky prevodu
        /// </summary>
        public bool EConVal
        {
            get { return _conVal; }
            set { _conVal = value; }
        }

        /// <summary>
        /// Seznam strediska
        /// </summary>
        public List<String> ECenters
        {
            get { return _strediska; }
            set { _strediska = value; }
        }

        public string NazevSouboru
        {
            // Combines a fixed prefix, the group name and CasExportu in the form yyyyMMdd_HHmmss;
            // no extension is added here.
            get { return "MIVARIX_RALBENIA_" + NazevSkupiny + "_" + CasExportu.ToString("yyyyMMdd_HHmmss"); }
        }

        public DateTime CasExportu
        {
            get { return _casExportu; }
            set { _casExportu = value; }
        }

        public string CsvELDP { get; set; }

        public abstract DataTable GetData();

        /// <summary>
        /// Cached without relation columns, so it holds one row per employee.
        /// </summary>
        public DataTable GetSpolecnaDataZam()
        {
            if (_spolecnaDataZam == null)
            {
                _spolecnaDataZam = _GetSpolecnaData(false);
            }
            return _spolecnaDataZam;
        }

        /// <summary>
        /// Cached with relation columns, so it holds one row per employee and relation, ordered by
        /// employee and then by relation number.
        /// </summary>
        public DataTable GetSpolecnaDataPPV()
        {
            if (_spolecnaDataPPV == null)
            {
                _spolecnaDataPPV = _GetSpolecnaData();
            }
            return _spolecnaDataPPV;
        }

        private DataTable _GetSpolecnaData(bool aVcetnePPV = true)
        {
            #region Dotaz
            // The constant -1 stav column is a placeholder that the loop below overwrites with the
            // computed status.
            var query = "SELECT z.os_cislo, z.datum_nastupu, z.datum_vystupu, z.rodne_cislo, z.prijmeni, z.jmeno, z.rodne_jmeno, z.titul, z.titul_za, z.okres_nar, z.rodin_stav, z.misto_narozeni, z.deti_pro_duch, z.dan_sleva, z.student, z.dan_nerez, z.cssz_ecp, z.zdrav_poj, z.cis_poj_cizi, z.druh_slevy, z.druh_duchodu, z.tr_ulice, z.tr_cislo, z.psc_trv, z.misto_trv, z.posta_trv, z.stat_adr, z.pr_ulice, z.pr_cislo, z.psc_prech, z.misto_prech, z.posta_prech, z.prech_stat_adr, st.kod_znakovy2 AS st_obcanstvi, st.clen_eu, z.stat_nar, -1 AS stav";

            if (aVcetnePPV)
            {
                query += " ,ppv.cislo_pom, ppv.datum_nastupu AS datum_zahajeni, ppv.datum_ukonc, ppv.duvod_nast, ppv.prac_str, ppv.skup_prac, ppv.mes_pom_uv, ppv.prac_kateg, ppv.datum_pr_sml, ppv.datum_skut_nast, ppv.druh_pom, ppv.typ_mzdy, ppv.doba_uvazku, ppv.maly_rozsah, ppv.tarif, ppv.prum_dov";
            }

            // For a past period the backup tables are used, and the relation join also matches
            // ppv.datum, so both sides come from the same month.
            if (_obdobi < Globals.AktObdobi)
            {
                // zalohy k danému měsíci
                query += " FROM prac_zal z";
                if (aVcetnePPV)
                {
                    query += " INNER JOIN pom_zal ppv ON z.os_cislo = ppv.os_cislo AND ppv.datum = " + _obdobi.ValueToString();
                }
            }
            else
            {
                query += " FROM pracovnici z";
                if (aVcetnePPV)
                {
                    query += " INNER JOIN prac_pom ppv ON z.os_cislo = ppv.os_cislo";
                }
            }

            query += " LEFT OUTER JOIN cis_st_prisl st ON z.st_prisl = st.kod_ciselny";
            query += " WHERE 1 = 1";

            if (_obdobi < Globals.AktObdobi)
            {
                query += " AND z.datum = " + _obdobi.ValueToString();
            }

            // A null or empty list applies no filter on that dimension.
            if (_osobniCisla?.Count > 0)
            {
                query += " AND " + SqlPrikaz.WhereInClausule("z.os_cislo IN({0})", _osobniCisla);
            }

            if (_strediska?.Count > 0)
            {
                query += " AND " + SqlPrikaz.WhereInClausule("z.kmen_str IN({0})", _strediska);
            }

            if (aVcetnePPV)
            {
                query += " AND z.os_cislo = ppv.os_cislo ORDER BY z.os_cislo, ppv.cislo_pom";
            }
            else
            {
                query += " ORDER BY z.os_cislo";
            }
            #endregion

            var data = SqlPrikaz.ExecuteCommand(query);
            foreach (DataRow row in data.Rows)
            {
                Decimal? osCislo = null;
                DateTime? datumUkonceni = null;
                Int16? cisloPomoci = null;
                Int16 stav = 3;
                osCislo = row["os_cislo"].GetDecimal();
                // Without relations the end date is the employee's leaving date; with relations
                // the relation's end date replaces it, and both are compared with EObdobi.
                datumUkonceni = row["datum_vystupu"].GetDateTime();
                if (aVcetnePPV)
                {
                    cisloPomoci = row["cislo_pom"].GetInt16(-1);
                    datumUkonceni = row["datum_ukonc"].GetDateTime();
                }
                stav = _GetStatus(osCislo.Value, cisloPomoci, datumUkonceni, EObdobi);

                row[("stav")] = stav;
            }

            DataTable data2 = null;
            // Status codes are placed directly into a DataTable filter expression, e.g. EStatus
            // {"0","3"} gives "stav IN (0,3)".
            if (EStatus == null || EStatus.Count == 0)
            {
                data2 = data;
            }
            else
            {
                var rows = data.Select("stav IN (" + String.Join(",", EStatus) + ")");
                if (rows.Count() > 0)
                {
                    // CopyToDataTable throws on an empty sequence, so no match falls back to
                    // Clone, which keeps the columns with no rows.
                    data2 = rows.CopyToDataTable();
                }
                else
                {
                    data2 = data.Clone();
                }
            }
            return data2;
        }

        /// <summary>
        /// Returns the value unchanged when it is null or DBNull, or when conversion is off.
        /// Otherwise it calls sf_konverze_get for the codelist "SAPHR_EXPORT_" plus the enum name,
        /// e.g. C5 gives "SAPHR_EXPORT_C5", and doubles single quotes in the value for the SQL
        /// literal. A null result is logged against the employee with the field name and turned
        /// into DBNull.
        /// </summary>
        public object GetValue(object aHodnota, Decimal aOsCislo, Int16? aCisloPom, TypCiselniku aCiselnik, string aPolozka)
        {
            if (aHodnota == null || aHodnota == DBNull.Value)
            {
                return aHodnota;
            }

            if (!EConVal)
            {
                return aHodnota;
            }

            var prevodnik = aHodnota.ToString();
            var ciselnik = "SAPHR_EXPORT_" + aCiselnik;
            object hodnota = SqlPrikaz.ExecuteScalarString("SELECT dbo.sf_konverze_get('" + ciselnik + "', '" + prevodnik.Replace("'", "''") + "', 0, null)");

            if (hodnota == null)
            {
                ReportInfo.Write(aOsCislo, String.Format("Pole '{0}', 'číselník '{1}', hodnota '{2}'. Nenalezena odpovídající hodnota v číselníku.", aPolozka, aCiselnik, prevodnik));
                hodnota = DBNull.Value;
            }
            return hodnota;
        }

        /// <summary>
        /// Returns 0 when the end date is earlier than aKeDni. Otherwise it returns 1 when
        /// Dny_Mimo.Get reports a positive count for the single day aKeDni, asked per relation when
        /// a relation number is given. In all other cases it returns 3. A null end date never
        /// counts as ended.
        /// </summary>
        private Int16 _GetStatus(Decimal aOsCislo, Int16? aCisloPom, DateTime? aDatumUkonceni, DateTime aKeDni)
        {
            Int16 status = 3;

            // ukončen
            if (aDatumUkonceni != null && aDatumUkonceni < aKeDni)
            {
                status = 0;
            }
            else
            {
                var dnyMimo = 0;
                if (aCisloPom == null)
                {
                    dnyMimo = Dny_Mimo.Get(aOsCislo, aKeDni, aKeDni);
                }
                else
                {
                    dnyMimo = Dny_Mimo.Get(aOsCislo, (Int32)aCisloPom, aKeDni, aKeDni);
                }
                // mimo
                if (dnyMimo > 0)
                {
                    status = 1;
                }
            }

            return status;
        }

        /// <summary>
        /// Joins the values from aStartIndex to the last column; DBNull and null add empty text,
        /// while a value like 0 adds "0". The row is empty only when none of those columns has
        /// text; a start index equal to the column count gives an empty range and so true.
        /// </summary>
        public bool IsEmptyRow(DataRow aRow, int aStartIndex)
        {
            var pocet = aRow.ItemArray.Count() - aStartIndex;
            var hodnoty = new object[pocet];
            Array.Copy(aRow.ItemArray, aStartIndex, hodnoty, 0, pocet);
            return String.IsNullOrEmpty(String.Join("", hodnoty));
        }

        public enum TypCiselniku
        {
            C1,
            C2,
            C3,
            C4,
            C5,
            C6,
            C7,
            C9,
            C10,
            C11,
            C14,
            C19,
            C20
        }
    }

    public class Report
    {
        private string _file;
        /// <summary>
        /// Windows code page 1250 is used for the log text.
        /// </summary>
        private Encoding _fileEncoding = Encoding.GetEncoding(1250);

        public Report(string aFile)
        {
            _file = aFile;
        }

        /// <summary>
        /// Opens the file in append mode for each line and closes it again; an empty path turns
        /// logging off without error.
        /// </summary>
        public void Write(string aMessage)
        {
            if (string.IsNullOrEmpty(_file))
            {
                return;
            }
            using (var fs = new FileStream(_file, FileMode.Append, FileAccess.Write))
            {
                using (var sw = new StreamWriter(fs, _fileEncoding))
                {
                    sw.WriteLine(aMessage);
                }
            }
        }

        public void Write(Decimal aOsCislo, string aMessage)
        {
            Write(aOsCislo, null, aMessage);
        }

        /// <summary>
        /// The employee part is padded to 14 characters; e.g. employee 1234 with relation 2 becomes
        /// "1234(2)" plus spaces, then a tab and the message.
        /// </summary>
        public void Write(Decimal aOsCislo, Int16? aCisloPom, string aMessage)
        {
            var strOs = aOsCislo.ToString();
            if (aCisloPom != null)
            {
                strOs += String.Format("({0})", aCisloPom.Value);
            }
            strOs = strOs.PadRight(14, ' ');

            var message = "Zaměstnanec: " + strOs + "\t" + aMessage;
            Write(message);
        }

        /// <summary>
        /// Writes a blank line, an 80-character '=' rule, the group name (empty when null), a blank
        /// line, the file name and a closing rule.
        /// </summary>
        public void WriteHeader(string aGroupName, string aFileName)
        {
            Write("");
            Write(new string('=', 80));
            Write((aGroupName ?? ""));
            Write("");
            Write("Název souboru: " + aFileName);
            Write(new string('=', 80));
        }
    }
}
