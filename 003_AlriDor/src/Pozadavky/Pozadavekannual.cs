/*
 * Handles workflow requests whose agenda is "annual". It creates a request's header, body row and
 * stored year, and reads them back into a one-row DataTable for display. It also stores six
 * optional detail lists in workfl_zazn, each marked by its own klic value. Detail lists are edited
 * in per-session DataTables: GetTableMem loads them from the database or the session, the Save*
 * methods add or change rows there under negative temporary ids, and Save(int, Page) later writes
 * everything back. Save(int, Page) reads the page's yes/no checkboxes, deletes each list's stored
 * rows, and inserts a list's session rows only when its "_ano" box is ticked. The mail override
 * builds translated subject and event text from the request's current process state.
 */
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ServiceModel;
using System.Xml.Serialization;
using Telerik.Web.UI;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Builds on PozadavekZpracovaniAbstract and overrides its view right, request text, mail body
    /// and phase count. It adds static helpers for the request's header, year, yes/no answers and
    /// detail lists.
    /// </summary>
    public class Pozadavekannual : PozadavekZpracovaniAbstract
    {
        public Pozadavekannual()
        {
        }
        /// <summary>
        /// Passes the request id to the base constructor; nothing else is set here.
        /// </summary>
        public Pozadavekannual(int id_poz) : base(id_poz)
        {
        }
        // přetíženo kvůli citlivým poždavkům
        public override int? IdPravaProhlizeni
        {
            get
            {
                // When PravaAkce.PravaNaCitlivePozadavky is exactly true, the fixed right id 387
                // is returned. For false or null the value comes from the base class.
                if (AlriDor.Prava.PravaAkce.PravaNaCitlivePozadavky == true) return 387;
                else return base.IdPravaProhlizeni;
            }

        }
        /// <summary>
        /// Builds a DataTable with the form's column set and fills at most one row for the given
        /// id. If the query finds nothing, the table is returned with its columns but no rows. Only
        /// the first reader row is used, even if the joins yield more.
        /// </summary>
        public DataTable Retrieve(int id_pozadavku)
        {
            // stavy is used only to turn the stored state code and phase into display text in
            // GetStavText below.
            WorkflowStavy stavy = new WorkflowStavy(id_pozadavku, false);
            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno_prijmeni", typeof(string));
            dt.Columns.Add("stred", typeof(string));

            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));

            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("rok", typeof(int));

            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));

            dt.Columns.Add("dary_ano", typeof(bool));
            dt.Columns.Add("dary_ne", typeof(bool));
            dt.Columns.Add("vedl_cin_ne", typeof(bool));
            dt.Columns.Add("vedl_cin_ano", typeof(bool));
            dt.Columns.Add("obch_spol_ne", typeof(bool));
            dt.Columns.Add("obch_spol_ano", typeof(bool));
            dt.Columns.Add("vztahy_ano", typeof(bool));
            dt.Columns.Add("vztahy_ne", typeof(bool));
            dt.Columns.Add("politika_ano", typeof(bool));
            dt.Columns.Add("politika_ne", typeof(bool));
            dt.Columns.Add("predvolani_ano", typeof(bool));
            dt.Columns.Add("predvolani_ne", typeof(bool));

            dt.Columns.Add("souhlas", typeof(bool));
            dt.Columns.Add("podpis_os_cislo", typeof(decimal));
            dt.Columns.Add("podpis_datum", typeof(DateTime));

            // Joins header, body, process and employee rows for one request, skipping body and
            // process rows whose archiv flag is 'a'. Reader positions used below: 0 id_poz, 1
            // os_cislo, 2 typ, 3 agenda, 4 verze, 5 obdobi, 7 stav, 8 process datum, 9 zapsal, 10
            // vyridit_do, 11 faze, 12 kmen_str.
            string sql = "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze,   workfl_body.obdobi, workfl_body.duvod,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, A.kmen_str  from workfl_hl, workfl_body, workfl_proc, pracovnici A  where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.os_cislo=A.os_cislo  and workfl_hl.id_poz=workfl_body.id_poz  and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);

            IDataReader dataReader = null;
            try
            {
                dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, null);
                if (dataReader.Read() == true)
                {
                    // A missing id or personal number becomes 0 through the default argument
                    // passed to GetInt32 and GetDecimal.
                    int id_poz = AlriDor.Data.GetNullOrData.GetInt32(dataReader, 0, 0);
                    decimal os_cislo = AlriDor.Data.GetNullOrData.GetDecimal(dataReader, 1, 0);
                    // Rows.Add() appends an empty row first; any cell not assigned below stays
                    // DBNull.
                    DataRow row = dt.Rows.Add();
                    row["id_poz"] = id_poz;
                    row["os_cislo"] = os_cislo;
                    row["typ"] = AlriDor.Data.GetNullOrData.GetDbString(dataReader, 2);
                    row["agenda"] = AlriDor.Data.GetNullOrData.GetDbString(dataReader, 3);
                    row["verze"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 4);
                    DateTime datum_od = AlriDor.Data.GetNullOrData.GetDateTime(dataReader, 5, default(DateTime));
                    // The display name is looked up from the personal number through
                    // Pracovnik.PrijmeniJmeno, not read from the joined pracovnici row.
                    row["jmeno_prijmeni"] = AlriDor.Funkce.Pracovnik.PrijmeniJmeno(os_cislo);
                    // faze is read before stav because GetStavText needs both. A missing phase
                    // becomes 0.
                    int faze = AlriDor.Data.GetNullOrData.GetInt32(dataReader, 11, 0);
                    // The state code is trimmed before the lookup, so a code with trailing spaces
                    // still matches.
                    row["stav"] = stavy.GetStavText(AlriDor.Data.GetNullOrData.GetString(dataReader, 7).Trim(), faze);
                    row["vyridit_do"] = AlriDor.Data.GetNullOrData.GetDbDateTime(dataReader, 10);
                    // The process date is copied only when present, so otherwise the cell stays
                    // DBNull.
                    DateTime? vyriz_datum = AlriDor.Data.GetNullOrData.GetDateTime(dataReader, 8);
                    if (vyriz_datum.HasValue == true)
                        row["vyriz_datum"] = vyriz_datum;
                    // The processing user is shown by name, derived from the zapsal personal
                    // number of the joined process row.
                    row["vyriz_uzivatel"] = AlriDor.Funkce.Pracovnik.PrijmeniJmeno(AlriDor.Data.GetNullOrData.GetDecimal(dataReader, 9).Value);
                    row["faze"] = faze;
                    row["stred"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 12);
                    // The year comes from workfl_hodnoty under key "rok", not from the joined
                    // tables; Insert writes it there.
                    row["rok"] = workfl_hodnoty.GetInt32N(id_poz, "rok").Value;

                    // checkboxy

                    string val = workfl_hodnoty.GetString(id_pozadavku, "Check_dary");
                    // Each yes/no pair is stored as one value. "a" sets the _ano column, "n" sets
                    // the _ne column, and anything else, including a missing value, leaves both
                    // false. Example: Check_dary = "n" gives dary_ne true and dary_ano false.
                    row["dary_ne"] = val == "n";
                    row["dary_ano"] = val == "a";
                    val = workfl_hodnoty.GetString(id_pozadavku, "Check_vedl_cin");
                    row["vedl_cin_ne"] = val == "n";
                    row["vedl_cin_ano"] = val == "a";
                    val = workfl_hodnoty.GetString(id_pozadavku, "Check_obch_spol");
                    row["obch_spol_ne"] = val == "n";
                    row["obch_spol_ano"] = val == "a";
                    val = workfl_hodnoty.GetString(id_pozadavku, "Check_vztahy");
                    row["vztahy_ne"] = val == "n";
                    row["vztahy_ano"] = val == "a";
                    val = workfl_hodnoty.GetString(id_pozadavku, "Check_politika");
                    row["politika_ne"] = val == "n";
                    row["politika_ano"] = val == "a";
                    val = workfl_hodnoty.GetString(id_pozadavku, "Check_predvolani");
                    row["predvolani_ne"] = val == "n";
                    row["predvolani_ano"] = val == "a";
                    // souhlas has a single column, true just when the stored value is "a";
                    // SaveZatrzitka's counterpart for it is the consent block in Save(int, Page).
                    val = workfl_hodnoty.GetString(id_pozadavku, "souhlas");
                    row["souhlas"] = val == "a";
                    // The signer's personal number is stored as text and converted to decimal only
                    // when non-empty, so otherwise the cell stays DBNull.
                    val = workfl_hodnoty.GetString(id_poz, "podpis_os_cislo");
                    if (!String.IsNullOrEmpty(val))
                        row["podpis_os_cislo"] = Convert.ToDecimal(val);
                    // The signature date is copied only when one is stored; both signature values
                    // come from the session object written in Save(int, Page).
                    DateTime? datum = workfl_hodnoty.GetDateTimeN(id_poz, "podpis_datum");
                    if (datum != null)
                        row["podpis_datum"] = datum;
                }
            }
            finally
            {
                // Runs even if the query, a lookup or a conversion throws, so the reader is closed
                // and disposed on every path where it was opened.
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                        dataReader.Close();
                    dataReader.Dispose();
                }
            }
            return dt;

        }
        /// <summary>
        /// The request text is the stored year turned into a string. A request with no "rok" value
        /// in workfl_hodnoty raises an exception whose message names the request id.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            int? rok = workfl_hodnoty.GetInt32N(id_poz, "rok");
            if (rok != null)
                return rok.Value.ToString();
            else throw new Exception(string.Format("U požadavku {0}, není v tabulce workfl_hodnoty uložen 'rok'", id_poz));
        }
        /// <summary>
        /// Returns the table for one detail list. With fromDb it is read from workfl_zazn through
        /// the matching Get* method, using the same klic. Otherwise it is the session variable of
        /// that name, which comes back null when absent or not a DataTable. An unknown klic with
        /// fromDb true falls through to a new empty table without columns.
        /// </summary>
        public static DataTable GetTableMem(string klic, int id_poz, bool fromDb)
        {
            if (fromDb)
            {
                if (klic == "dary")
                    return GetDary(id_poz, "dary");
                else if (klic == "prace")
                    return GetPrace(id_poz, "prace");
                else if (klic == "cinnost")
                    return GetCinnost(id_poz, "cinnost");
                else if (klic == "osoby")
                    return GetOsoby(id_poz, "osoby");
                else if (klic == "politika")
                    return GetPolitika(id_poz, "politika");
                else if (klic == "vyslechy")
                    return GetVyslechy(id_poz, "vyslechy");
            }
            else
                return SessionInfo.GetVariable(klic) as DataTable;
            return new DataTable();
        }
        /// <summary>
        /// Reads the "osoby" rows of one request. The generic columns string1, string2 and string3
        /// map to jmeno, utvar and vztah, the slots InsertOsoby writes. The table is empty when no
        /// rows exist.
        /// </summary>
        public static DataTable GetOsoby(int id_poz, string klic)
        {
            DataTable dt = CreateTableOsoby();
            string sql = "select id, string1, string2, string3  from workfl_zazn  where id_poz=@id_poz and klic=@klic";
            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", System.Data.DbType.String, klic));
            // The using block disposes the reader even if a row conversion throws; the explicit
            // Close inside it only runs on the normal path.
            using (System.Data.IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dataReader.Read() == true)
                {
                    DataRow row = dt.Rows.Add();
                    row["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 0);
                    row["jmeno"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 1);
                    row["utvar"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 2);
                    row["vztah"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 3);
                }
                dataReader.Close();
            }
            return dt;

        }
        /// <summary>
        /// Reads gift rows: datum1, string1, string2, string10 and castka1 map to datum, darce,
        /// firma, popis and hodnota. These are the same slots InsertDary fills, so a save and
        /// reload round-trips.
        /// </summary>
        public static DataTable GetDary(int id_poz, string klic)
        {
            DataTable dt = CreateTableDary();
            string sql = "select id, datum1, string1, string2, string10, castka1  from workfl_zazn  where id_poz=@id_poz and klic=@klic";
            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", System.Data.DbType.String, klic));
            using (System.Data.IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dataReader.Read() == true)
                {
                    DataRow row = dt.Rows.Add();
                    row["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 0);
                    row["datum"] = AlriDor.Data.GetNullOrData.GetDateTime(dataReader, 1);
                    row["darce"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 2);
                    row["firma"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 3);
                    row["popis"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 4);
                    row["hodnota"] = AlriDor.Data.GetNullOrData.GetDbCastka(dataReader, 5);
                }
                dataReader.Close();
            }
            return dt;

        }
        /// <summary>
        /// Reads rows of the "prace" list. datum1 and datum2 give datum_od and datum_do; string1,
        /// string2 and string10 give zamestnavatel, vztah and popis, matching InsertPrace.
        /// </summary>
        public static DataTable GetPrace(int id_poz, string klic)
        {
            DataTable dt = CreateTablePrace();
            string sql = "select id, datum1, datum2, string1, string2, string10  from workfl_zazn  where id_poz=@id_poz and klic=@klic";
            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", System.Data.DbType.String, klic));
            using (System.Data.IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dataReader.Read() == true)
                {
                    DataRow row = dt.Rows.Add();
                    row["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 0);
                    row["datum_od"] = AlriDor.Data.GetNullOrData.GetDateTime(dataReader, 1);
                    row["datum_do"] = AlriDor.Data.GetNullOrData.GetDbDateTime(dataReader, 2);
                    row["zamestnavatel"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 3);
                    row["vztah"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 4);
                    row["popis"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 5);
                }
                dataReader.Close();
            }
            return dt;

        }
        /// <summary>
        /// Reads rows of the "cinnost" list. string1, string2 and string3 map to firma, funkce and
        /// obor, in the order InsertCinnost writes them.
        /// </summary>
        public static DataTable GetCinnost(int id_poz, string klic)
        {
            DataTable dt = CreateTableCinnost();
            string sql = "select id, string1, string2, string3  from workfl_zazn  where id_poz=@id_poz and klic=@klic";
            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", System.Data.DbType.String, klic));
            using (System.Data.IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dataReader.Read() == true)
                {
                    DataRow row = dt.Rows.Add();
                    row["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 0);
                    row["firma"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 1);
                    row["funkce"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 2);
                    row["obor"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 3);
                }
                dataReader.Close();
            }
            return dt;

        }
        /// <summary>
        /// Reads rows of the "politika" list. datum1 and datum2 give datum_od and datum_do, and
        /// string1 gives pravni_ramec.
        /// </summary>
        public static DataTable GetPolitika(int id_poz, string klic)
        {
            DataTable dt = CreateTablePolitika();
            string sql = "select id, datum1, datum2, string1, string2  from workfl_zazn  where id_poz=@id_poz and klic=@klic";
            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", System.Data.DbType.String, klic));
            using (System.Data.IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dataReader.Read() == true)
                {
                    DataRow row = dt.Rows.Add();
                    row["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 0);
                    row["datum_od"] = AlriDor.Data.GetNullOrData.GetDateTime(dataReader, 1);
                    row["datum_do"] = AlriDor.Data.GetNullOrData.GetDbDateTime(dataReader, 2);
                    row["pravni_ramec"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 3);
                    row["popis"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 4);
                }
                dataReader.Close();
            }
            return dt;

        }
        /// <summary>
        /// Reads rows of the "vyslechy" list: datum1 to datum, string1 to vec, string10 to osoba,
        /// as InsertVyslechy writes them.
        /// </summary>
        public static DataTable GetVyslechy(int id_poz, string klic)
        {
            DataTable dt = CreateTableVyslechy();
            string sql = "select id, datum1, string1, string10 from workfl_zazn  where id_poz=@id_poz and klic=@klic";
            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", System.Data.DbType.String, klic));
            using (System.Data.IDataReader dataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dataReader.Read() == true)
                {
                    DataRow row = dt.Rows.Add();
                    row["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(dataReader, 0);
                    row["datum"] = AlriDor.Data.GetNullOrData.GetDateTime(dataReader, 1);
                    row["vec"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 2);
                    row["osoba"] = AlriDor.Data.GetNullOrData.GetString(dataReader, 3);
                }
                dataReader.Close();
            }
            return dt;

        }
        /// <summary>
        /// Gives the id for a new in-memory row: one below the smallest existing id, but never
        /// above -1. New rows therefore stay below zero and below every id already in the table.
        /// Examples: an empty table makes min DBNull and gives -1; ids 5 and 8 give min 5, clamped
        /// to 0, result -1; ids 3 and -2 give min -2, result -3.
        /// </summary>
        public static int GetMinIdValue(DataTable table)
        {
            Object o = table.Compute("min(id)", String.Empty);
            if (o == null || o == DBNull.Value)
                return -1;
            int i = Convert.ToInt32(o);
            if (i > 0)
                i = 0;
            return --i;
        }
        /// <summary>
        /// Linear search over the rows by their "id" value, returning the first match. It returns
        /// null when no row matches.
        /// </summary>
        public static DataRow FindRow(int id, DataTable table)
        {
            for (int i = 0; i < table.Rows.Count; i++)
            {
                if (Convert.ToInt32(table.Rows[i]["id"]) == id)
                    return table.Rows[i];
            }
            return null;
        }
        /// <summary>
        /// Schema shared by GetDary, SaveDary and Save("dary"); those methods index cells by
        /// exactly these column names.
        /// </summary>
        public static DataTable CreateTableDary()
        {
            return new DataTable
            {
                Columns =
                {
                    {"id", typeof(int) },
                    { "datum", typeof(DateTime) },
                    { "darce", typeof(string) },
                    { "firma", typeof(string) },
                    { "popis", typeof(string) },
                    { "hodnota", typeof(decimal) }
                }
            };
        }
        /// <summary>
        /// Adds or updates one gift row in the session table "dary", creating the table when the
        /// session holds none. id 0 means a new row with the id from GetMinIdValue; any other id
        /// edits the row FindRow returns. The table is written back so that a newly created table
        /// is kept. Nothing reaches the database until Save("dary", ...).
        /// </summary>
        public static void SaveDary(int id, DateTime datum, string darce, string firma, string popis, decimal hodnota)
        {
            DataTable table = AlriDor.Obecne.SessionInfo.GetVariable("dary") as DataTable;
            if (table == null)
                table = CreateTableDary();
            int id_novy = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_novy = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_novy;
            }
            else
                row = FindRow(id, table);
            row["datum"] = datum;
            row["darce"] = darce;
            row["firma"] = firma;
            row["popis"] = popis;
            row["hodnota"] = hodnota;
            SessionInfo.SetVariable("dary", table);
        }
        /// <summary>
        /// Same add-or-update pattern as SaveDary for the session table "prace". datum_do is
        /// written only when it has a value, so a new row keeps DBNull and an edited row keeps its
        /// earlier end date when null is passed.
        /// </summary>
        public static void SavePrace(int id, DateTime datum_od, DateTime? datum_do, string zamestnavatel, string vztah, string popis)
        {
            DataTable table = AlriDor.Obecne.SessionInfo.GetVariable("prace") as DataTable;
            if (table == null)
                table = CreateTablePrace();
            int id_novy = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_novy = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_novy;
            }
            else
                row = FindRow(id, table);
            row["datum_od"] = datum_od;
            if (datum_do.HasValue)
                row["datum_do"] = datum_do;
            row["zamestnavatel"] = zamestnavatel;
            row["vztah"] = vztah;
            row["popis"] = popis;
            SessionInfo.SetVariable("prace", table);
        }
        /// <summary>
        /// Edits the session table "vyslechy", the list behind the Check_predvolani checkboxes. The
        /// session key matches the one Save("vyslechy", ...) reads.
        /// </summary>
        public static void SavePredvolani(int id, DateTime datum, string vec, string osoba)
        {
            DataTable table = AlriDor.Obecne.SessionInfo.GetVariable("vyslechy") as DataTable;
            if (table == null)
                table = CreateTableVyslechy();
            int id_novy = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_novy = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_novy;
            }
            else
                row = FindRow(id, table);
            row["datum"] = datum;
            row["vec"] = vec;
            row["osoba"] = osoba;
            SessionInfo.SetVariable("vyslechy", table);
        }
        /// <summary>
        /// Schema for the "cinnost" list, used by GetCinnost, SaveCinnost and Save("cinnost").
        /// </summary>
        public static DataTable CreateTableCinnost()
        {
            return new DataTable
            {
                Columns =
                {
                    {"id", typeof(int) },
                    { "firma", typeof(string) },
                    { "funkce", typeof(string) },
                    { "obor", typeof(string) },
                }
            };
        }
        /// <summary>
        /// Adds or updates one row in the session table "cinnost", with the same id rules as
        /// SaveDary: 0 creates a negative-id row, other ids are looked up.
        /// </summary>
        public static void SaveCinnost(int id, string firma, string funkce, string obor)
        {
            DataTable table = AlriDor.Obecne.SessionInfo.GetVariable("cinnost") as DataTable;
            if (table == null)
                table = CreateTableCinnost();
            int id_novy = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_novy = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_novy;
            }
            else
                row = FindRow(id, table);
            row["firma"] = firma;
            row["funkce"] = funkce;
            row["obor"] = obor;
            SessionInfo.SetVariable("cinnost", table);
        }
        /// <summary>
        /// Adds or updates one row in the session table "osoby"; id 0 creates a row with a negative
        /// id, other ids are looked up with FindRow.
        /// </summary>
        public static void SaveOsoby(int id, string jmeno, string utvar, string vztah)
        {
            DataTable table = AlriDor.Obecne.SessionInfo.GetVariable("osoby") as DataTable;
            if (table == null)
                table = CreateTableOsoby();
            int id_novy = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_novy = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_novy;
            }
            else
                row = FindRow(id, table);
            row["jmeno"] = jmeno;
            row["utvar"] = utvar;
            row["vztah"] = vztah;
            SessionInfo.SetVariable("osoby", table);
        }

        /// <summary>
        /// Adds or updates a row in the session table "politika". As in SavePrace, a null datum_do
        /// leaves that cell unchanged.
        /// </summary>
        public static void SavePolitika(int id, DateTime datum_od, DateTime? datum_do, string pravni_ramec, string popis)
        {
            DataTable table = AlriDor.Obecne.SessionInfo.GetVariable("politika") as DataTable;
            if (table == null)
                table = CreateTablePolitika();
            int id_novy = 0;
            DataRow row = null;
            if (id == 0)
            {
                id_novy = GetMinIdValue(table);
                row = table.Rows.Add();
                row["id"] = id_novy;
            }
            else
                row = FindRow(id, table);
            row["datum_od"] = datum_od;
            if (datum_do.HasValue)
                row["datum_do"] = datum_do;
            row["pravni_ramec"] = pravni_ramec;
            row["popis"] = popis;
            SessionInfo.SetVariable("politika", table);
        }

        /// <summary>
        /// Creates a new annual request. It writes the header through Workfl_hl_insert, then,
        /// inside a transaction, the body row, the year and the first process step. The new id
        /// reaches the caller through ref id_poz. The DataObjectMethod attribute marks this as the
        /// insert method for data-bound controls.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz,
                                        decimal adc_os_cislo,
                                        DateTime obdobi,
                                        DateTime vyridit_do ,
                                        int rok,
                                        decimal adresat)
        {
            string startProc = "";
            int? zbyva = null;
            string agenda = "annual";

            // Runs before the transactional block. Besides the new id it fills startProc and zbyva
            // through ref; startProc is the step handed to KrokProcesu below.
            id_poz = Workfl_hl_insert(agenda, adc_os_cislo, "workfl_body", ref startProc, ref zbyva);

            using (AlriDor.Data.SqlPrikaz.CreateConnectionWithTrans())
            {
                // vložení body do workfl_body
                try
                {
                    // {0} is left in the text for InsertWithSerial, which is given the table and
                    // the serial column "id". verze starts at 1, datum is today's date and zapsal
                    // is the current user's personal number.
                    string sql = "insert into workfl_body (id, id_poz, verze,  obdobi, vyridit_do, datum, zapsal) values({0},@id_poz,1,@obdobi, @vyridit_do, @datum, @zapsal)";

                    AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
                    par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
                    par.Add(new AlriDor.Data.VelmeZo("obdobi", DbType.Date, obdobi));
                    par.Add(new AlriDor.Data.VelmeZo("vyridit_do", DbType.Date, vyridit_do));
                    par.Add(new AlriDor.Data.VelmeZo("datum", DbType.Date, DateTime.Today.Date));
                    par.Add(new AlriDor.Data.VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser));

                    AlriDor.Data.SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", true, par);
                    // The year goes into workfl_hodnoty under "rok", the key that Retrieve and
                    // BuildPozadavekText read.
                    workfl_hodnoty.Save(id_poz, "rok", rok, true);

                    // vložení do procesu
                    WorkflowProces.KrokProcesu(id_poz, startProc, adresat, null, "");

                    // Commit is reached only after the body row, the year and the first process
                    // step have all succeeded. Any exception triggers Rollback and is rethrown
                    // unchanged.
                    AlriDor.Data.SqlPrikaz.Commit();
                }
                catch
                {
                    AlriDor.Data.SqlPrikaz.Rollback();
                    throw;
                }
            }
        }
        /// <summary>
        /// Schema for the "prace" list. datum_do may stay DBNull, which Save("prace") passes on as
        /// null.
        /// </summary>
        public static DataTable CreateTablePrace()
        {
            return new DataTable
            {
                Columns =
                {
                    {"id", typeof(int) },
                    { "datum_od", typeof(DateTime) },
                    { "datum_do", typeof(DateTime) },
                    { "zamestnavatel", typeof(string) },
                    { "vztah", typeof(string) },
                    { "popis", typeof(string) }
                }
            };
        }
        /// <summary>
        /// Schema for the "osoby" list, used by GetOsoby, SaveOsoby and Save("osoby").
        /// </summary>
        public static DataTable CreateTableOsoby()
        {
            return new DataTable
            {
                Columns =
                {
                    {"id", typeof(int) },
                    { "jmeno", typeof(string) },
                    { "utvar", typeof(string) },
                    { "vztah", typeof(string) },
                }
            };
        }
        /// <summary>
        /// Schema for the "politika" list. As in the "prace" schema, datum_do may stay DBNull.
        /// </summary>
        public static DataTable CreateTablePolitika()
        {
            return new DataTable
            {
                Columns =
                {
                    {"id", typeof(int) },
                    { "datum_od", typeof(DateTime) },
                    { "datum_do", typeof(DateTime) },
                    { "pravni_ramec", typeof(string) },
                    { "popis", typeof(string) }
                }
            };
        }
        /// <summary>
        /// Schema for the "vyslechy" list, used by GetVyslechy, SavePredvolani and
        /// Save("vyslechy").
        /// </summary>
        public static DataTable CreateTableVyslechy()
        {
            return new DataTable
            {
                Columns =
                {
                    {"id", typeof(int) },
                    { "datum", typeof(DateTime) },
                    { "vec", typeof(string) },
                    { "osoba", typeof(string) },
                }
            };
        }
        /// <summary>
        /// Writes one gift row into workfl_zazn under the given klic, using the generic columns
        /// datum1, string1, string2, string10 and castka1. The row id comes from InsertWithSerial
        /// through the {0} placeholder, not from the session row.
        /// </summary>
        public static void InsertDary(int id_poz, string klic, DateTime datum, string darce, string firma, string popis, decimal hodnota)
        {
            string sql = "insert into workfl_zazn (id, id_poz, klic, datum1, string1, string2, string10, castka1) values ({0},@id_poz,@klic, @datum, @darce, @firma, @popis, @hodnota)";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", DbType.String, klic));
            par.Add(new AlriDor.Data.VelmeZo("datum", DbType.Date, datum));
            par.Add(new AlriDor.Data.VelmeZo("darce", DbType.String, darce));
            par.Add(new AlriDor.Data.VelmeZo("firma", DbType.String, firma));
            par.Add(new AlriDor.Data.VelmeZo("popis", DbType.String, popis));
            par.Add(new AlriDor.Data.VelmeZo("hodnota", DbType.Decimal, hodnota));

            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", ref par, true);
        }
        /// <summary>
        /// Writes one "prace" row; datum_do is passed as a nullable value, so a missing end date is
        /// sent as null.
        /// </summary>
        public static void InsertPrace(int id_poz, string klic, DateTime datum_od, DateTime? datum_do, string zamestnavatel, string vztah, string popis)
        {
            string sql = "insert into workfl_zazn (id, id_poz, klic, datum1, datum2, string1, string2, string10) values ({0},@id_poz, @klic, @datum_od, @datum_do, @zamestnavatel, @vztah, @popis)";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", DbType.String, klic));
            par.Add(new AlriDor.Data.VelmeZo("datum_od", DbType.Date, datum_od));
            par.Add(new AlriDor.Data.VelmeZo("datum_do", DbType.Date, datum_do));
            par.Add(new AlriDor.Data.VelmeZo("zamestnavatel", DbType.String, zamestnavatel));
            par.Add(new AlriDor.Data.VelmeZo("vztah", DbType.String, vztah));
            par.Add(new AlriDor.Data.VelmeZo("popis", DbType.String, popis));

            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", ref par, true);
        }
        /// <summary>
        /// Writes one "cinnost" row into string1 to string3; no dates or amounts are used for this
        /// list.
        /// </summary>
        public static void InsertCinnost(int id_poz, string klic, string firma, string funkce, string obor)
        {
            string sql = "insert into workfl_zazn (id, id_poz, klic, string1, string2, string3) values ({0},@id_poz, @klic, @firma, @funkce, @obor)";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", DbType.String, klic));
            par.Add(new AlriDor.Data.VelmeZo("firma", DbType.String, firma));
            par.Add(new AlriDor.Data.VelmeZo("funkce", DbType.String, funkce));
            par.Add(new AlriDor.Data.VelmeZo("obor", DbType.String, obor));

            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", ref par, true);
        }
        /// <summary>
        /// Writes one "osoby" row; jmeno, utvar and vztah go to string1, string2 and string3, where
        /// GetOsoby reads them.
        /// </summary>
        public static void InsertOsoby(int id_poz, string klic, string jmeno, string utvar, string vztah)
        {
            string sql = "insert into workfl_zazn (id, id_poz, klic, string1, string2, string3) values ({0}, @id_poz, @klic, @jmeno, @utvar, @vztah)";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", DbType.String, klic));
            par.Add(new AlriDor.Data.VelmeZo("jmeno", DbType.String, jmeno));
            par.Add(new AlriDor.Data.VelmeZo("utvar", DbType.String, utvar));
            par.Add(new AlriDor.Data.VelmeZo("vztah", DbType.String, vztah));

            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", ref par, true);
        }
        /// <summary>
        /// Writes one "vyslechy" row with datum1, string1 and string10.
        /// </summary>
        public static void InsertVyslechy(int id_poz, string klic, DateTime datum, string vec, string osoba)
        {
            string sql = "insert into workfl_zazn (id, id_poz, klic, datum1, string1, string10) values ({0},@id_poz,@klic, @datum, @vec,@osoba)";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", DbType.String, klic));
            par.Add(new AlriDor.Data.VelmeZo("datum", DbType.Date, datum));
            par.Add(new AlriDor.Data.VelmeZo("vec", DbType.String, vec));
            par.Add(new AlriDor.Data.VelmeZo("osoba", DbType.String, osoba));

            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", ref par, true);
        }
        /// <summary>
        /// Writes one "politika" row. ad_od and ad_do go to datum1 and datum2, and a null ad_do is
        /// sent as null.
        /// </summary>
        public static void InsertPolitika(int id_poz, string klic, DateTime ad_od, DateTime? ad_do, string pravni_ramec, string popis)
        {
            string sql = "insert into workfl_zazn (id, id_poz, klic, datum1, datum2, string1, string10) values ({0},@id_poz, @klic, @ad_od, @ad_do, @pravni_ramec, @popis)";

            AlriDor.Data.ParametryPrikazu par = new AlriDor.Data.ParametryPrikazu();
            par.Add(new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new AlriDor.Data.VelmeZo("klic", DbType.String, klic));
            par.Add(new AlriDor.Data.VelmeZo("ad_od", DbType.Date, ad_od));
            par.Add(new AlriDor.Data.VelmeZo("ad_do", DbType.Date, ad_do));
            par.Add(new AlriDor.Data.VelmeZo("pravni_ramec", DbType.String, pravni_ramec));
            par.Add(new AlriDor.Data.VelmeZo("popis", DbType.String, popis));

            SqlPrikaz.InsertWithSerial(sql, "workfl_zazn", "id", ref par, true);
        }
        /// <summary>
        /// Replaces the stored rows of one list. All workfl_zazn rows with this id_poz and klic are
        /// deleted first, and the session table's rows are inserted again only when zatrzeno is
        /// true. With false the list ends up empty in the database. With true it mirrors the
        /// session table; the session ids are not written, and each insert gets a new serial id.
        /// </summary>
        public static void Save(string klic, int id_poz, bool zatrzeno)
        {
            // smazat prikutý
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from workfl_zazn where id_poz=" + id_poz.ToString() + " and klic=" + AlriDor.Data.SqlPrikaz.ValueToString(klic), true, null);
            // pokud je zatrženo, tak zapsat z tabulky
            if (zatrzeno == false)
                return;
            // A missing session table inserts nothing, so after the delete above the list stays
            // empty.
            if (klic == "dary")
            {
                DataTable table = SessionInfo.GetVariable("dary") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertDary(id_poz, "dary", Convert.ToDateTime(table.Rows[i]["datum"]), Convert.ToString(table.Rows[i]["darce"]), Convert.ToString(table.Rows[i]["firma"]), Convert.ToString(table.Rows[i]["popis"]), Convert.ToDecimal(table.Rows[i]["hodnota"]));
                    }
                }
            }
            else if (klic == "prace")
            {
                DataTable table = SessionInfo.GetVariable("prace") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // An end date that is DBNull or default(DateTime) is stored as null; any
                        // other value is converted and passed on.
                        DateTime? do1 = null;
                        if (table.Rows[i]["datum_do"] != DBNull.Value)
                        {
                            do1 = Convert.ToDateTime(table.Rows[i]["datum_do"]);
                            if(do1.HasValue && do1 == default(DateTime))
                                do1 = null;
                        }
                        InsertPrace(id_poz, "prace", Convert.ToDateTime(table.Rows[i]["datum_od"]), do1, Convert.ToString(table.Rows[i]["zamestnavatel"]), Convert.ToString(table.Rows[i]["vztah"]), Convert.ToString(table.Rows[i]["popis"]));
                    }
                }
            }
            else if (klic == "cinnost")
            {
                DataTable table = SessionInfo.GetVariable("cinnost") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertCinnost(id_poz, "cinnost", Convert.ToString(table.Rows[i]["firma"]), Convert.ToString(table.Rows[i]["funkce"]), Convert.ToString(table.Rows[i]["obor"]));
                    }
                }
            }
            else if (klic == "politika")
            {
                DataTable table = SessionInfo.GetVariable("politika") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // Same end-date handling as the "prace" branch: DBNull or
                        // default(DateTime) becomes null.
                        DateTime? do1 = null;
                        if (table.Rows[i]["datum_do"] != DBNull.Value)
                        {
                            do1 = Convert.ToDateTime(table.Rows[i]["datum_do"]);
                            if (do1.HasValue && do1 == default(DateTime))
                                do1 = null;
                        }
                        InsertPolitika(id_poz, "politika", Convert.ToDateTime(table.Rows[i]["datum_od"]), do1, Convert.ToString(table.Rows[i]["pravni_ramec"]), Convert.ToString(table.Rows[i]["popis"]));
                    }
                }
            }
            else if (klic == "osoby")
            {
                DataTable table = SessionInfo.GetVariable("osoby") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertOsoby(id_poz, "osoby", Convert.ToString(table.Rows[i]["jmeno"]), Convert.ToString(table.Rows[i]["utvar"]), Convert.ToString(table.Rows[i]["vztah"]));
                    }
                }
            }
            else if (klic == "vyslechy")
            {
                DataTable table = SessionInfo.GetVariable("vyslechy") as DataTable;
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        InsertVyslechy(id_poz, "vyslechy", Convert.ToDateTime(table.Rows[i]["datum"]), Convert.ToString(table.Rows[i]["vec"]), Convert.ToString(table.Rows[i]["osoba"]));
                    }
                }
            }
        }
        /// <summary>
        /// Saves an existing request from the page and the session. Yes/no answers are saved first,
        /// then the consent flag, the six lists and finally the signature. The order of the six
        /// Save calls must match GetControlsNames, because SaveZatrzitka fills zatrzteno[j] from
        /// its j-th entry.
        /// </summary>
        public static void Save(int id_poz, Page page)
        {
            // Six flags, one per list, all false until SaveZatrzitka sets them. The list must
            // already hold six items because SaveZatrzitka assigns by index.
            List<bool> zatrzteno = new List<bool>(6);
            for (int i = 0; i < 6; i++)
                zatrzteno.Add(false);
            SaveZatrzitka(id_poz, page, ref zatrzteno);
            #region Souhlas
            // Consent is written as "a" only when the box is ticked; an unticked box writes
            // nothing here.
            CheckBox cb = AlriDor.Funkce.WebControlHelperProxy.FindControl(page, "CheckBox_souhlas") as CheckBox;
            if (cb.Checked == true)
            {
                workfl_hodnoty.Save(id_poz, "souhlas", "a", true);
            }
            #endregion
            Save("dary", id_poz, zatrzteno[0]);
            Save("prace", id_poz, zatrzteno[1]);
            Save("cinnost", id_poz, zatrzteno[2]);
            Save("osoby", id_poz, zatrzteno[3]);
            Save("politika", id_poz, zatrzteno[4]);
            Save("vyslechy", id_poz, zatrzteno[5]);
            #region Podpis
            // The signature comes from the session object "annual_podpis" when present; if it is
            // absent, no signature values are written.
            Object o = SessionInfo.GetVariable("annual_podpis");
            if (o != null)
            {
                AnnualPodpis ap = (AnnualPodpis)o;
                workfl_hodnoty.Save(id_poz, "podpis_os_cislo", ap.OsCisloPodepsaneho, true);
                workfl_hodnoty.Save(id_poz, "podpis_datum", ap.Datum, true);
            }
            #endregion
        }
        /// <summary>
        /// For each entry of GetControlsNames, finds the checkboxes &lt;Item1&gt;_ano and
        /// &lt;Item1&gt;_ne on the page. It stores "n" if _ne is ticked, else "a" if _ano is
        /// ticked, under key Item1, and stores nothing when neither is ticked. zatrzeno[j] becomes
        /// true only for "a", so ticking both counts as "n" and that list is not written.
        /// </summary>
        public static void SaveZatrzitka(int id_poz, Page page, ref List<bool> zatrzeno)
        {
            #region pomocí listu vytáhnu jména checkboxů které se uloží a checkboxů grid views, kde mi tyhle grid views nespadly, na ty se nahrnula nenulová hodnota
            // Only the checkbox names are used here; the grid and data source names in the tuples
            // are not read by this method.
            List<string> controlsNames = GetControlsNames().Select(aa => aa.Item1).ToList();
            for (int j = 0; j < controlsNames.Count; j++)
            {
                #region řízení ano/ ne checkboxů
                CheckBox cb3 = AlriDor.Funkce.WebControlHelperProxy.FindControl(page, controlsNames[j] + "_ano") as CheckBox;
                CheckBox cb4 = AlriDor.Funkce.WebControlHelperProxy.FindControl(page, controlsNames[j] + "_ne") as CheckBox;

                string val1 = "";
                if (cb4.Checked == true)
                {
                    val1 = "n";
                }
                else if (cb3.Checked == true)
                {
                    val1 = "a";
                }
                zatrzeno[j] = (val1 == "a");
                #endregion
                if (!String.IsNullOrEmpty(val1))
                {
                    workfl_hodnoty.Save(id_poz, controlsNames[j], val1, true);
                }
            }
            #endregion
        }
        /// <summary>
        /// Fixed order of the six sections: 0 Check_dary, 1 Check_vedl_cin, 2 Check_obch_spol, 3
        /// Check_vztahy, 4 Check_politika, 5 Check_predvolani. Save(int, Page) maps these indices
        /// to dary, prace, cinnost, osoby, politika and vyslechy, so reordering this list changes
        /// which list each checkbox controls.
        /// </summary>
        public static List<Tuple<string, string, string>> GetControlsNames()
        {
            return new List<Tuple<string, string, string>>
            {
                Tuple.Create("Check_dary", "grid_dary", "ds_dary"),
                Tuple.Create("Check_vedl_cin", "grid_prace", "ds_prace"),
                Tuple.Create("Check_obch_spol", "grid_cinnost", "ds_cinnost"),
                Tuple.Create("Check_vztahy", "grid_osoby", "ds_osoby"),
                Tuple.Create("Check_politika", "grid_politika", "ds_politika"),
                Tuple.Create("Check_predvolani", "grid_predvolani", "ds_predvolani")
            };
        }
        #region Email
        /// <summary>
        /// Builds the subject and the TMailBody for a notification about this request. subject is
        /// set through ref and the body is returned.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The placeholders are used by index below, so their order matters; for example
            // vsechno[5] appears in the subject and in most event texts.
            var vsechno = new string[]{
                        "[%KS Portál%]"
                        , "[%Žádost%]"
                        , "[%schválen%]"
                        , "[%zamítnutý%]"
                        , "[%Schvalovací proces%]"
                        , "[%Výroční prohlášení compliance%]"
                        , "[%Prosím vyplnit%]"
                        , "[%vyplněn%]"
                        , "[%změna stavu%]"
                        , "[%Diskuse%]"};
            // přeložit
            for (int i = 0; i < vsechno.Length; i++)
            {
                // Each placeholder is replaced in place by ReadGlobalResource.ZmenaTextu, so every
                // later use gets the translated text.
                vsechno[i] = ReadGlobalResource.ZmenaTextu(vsechno[i]);
            }
            #region subject
            // Subject is the translated vsechno[0] and vsechno[5] joined by ": ".
            subject = vsechno[0] + ": " + vsechno[5];
            #endregion
            #region zprava
            // The body is created with the translated vsechno[1] and the requester's personal
            // number from the request header.
            TMailBody tmailbody = new TMailBody(vsechno[1], poz.Hlavicka.os_cislo);
            tmailbody.Pozadavek = vsechno[5] + ": " + vsechno[4];
            // States are checked in this order: exact "novy", exact "potvrzeny", any state
            // containing "schvalen", any containing "zamitnut", exact "diskuse". Any other state
            // gets the generic change text followed by the raw state code.
            if (poz.ProcesStav.stav == "novy")
            {
                tmailbody.Udalost = vsechno[6] + " - " + vsechno[5] + " ";
            }
            else if (poz.ProcesStav.stav == "potvrzeny")
            {
                tmailbody.Udalost = vsechno[5] + " - " + vsechno[7] + " ";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen") == true)
            {
                tmailbody.Udalost = "'" + vsechno[5] + "' " + vsechno[2];
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut") == true)
            {
                tmailbody.Udalost = "'" + vsechno[5] + "' " + vsechno[3];
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                tmailbody.Udalost = vsechno[9];
                // For a discussion, Detail is the duvod of the workfl_proc row of the current
                // process step, looked up by its id.
                String text = Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (String.IsNullOrEmpty(text)) text = ""; // u vyřizowri je null ve sloupci duvod
                tmailbody.Detail = text;
            }
            else
            {
                tmailbody.Udalost = "'" + vsechno[8] + ":' " + poz.ProcesStav.stav;
            }
            // The note is the duvod of the request's non-archived workfl_body row, with the same
            // empty-string handling as the discussion text.
            String poznamka = Data.SqlPrikaz.ExecuteScalarString("select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");
            if (String.IsNullOrEmpty(poznamka)) poznamka = ""; // u vyřizowri je null ve sloupci duvod
            tmailbody.Poznamka = poznamka;
            return tmailbody;
            #endregion
        }
        #endregion // Email
        /// <summary>
        /// This request type reports a single phase.
        /// </summary>
        public override int pocFazi() { return 1; }
    }
}
