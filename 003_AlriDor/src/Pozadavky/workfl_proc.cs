/*
 * Reads and writes the workfl_proc step history of a request, keyed by id_poz, where each row is
 * one step numbered by poradi. Retrieve turns the history into a display DataTable with resolved
 * user names, and the NaplnStruktura methods load one row into the Str_workfl_proc structure.
 * Insert numbers a new step and fills its defaults, marks earlier steps with archiv 'a' and splits
 * its adresat text into workfl_adresati rows. The row Insert leaves with archiv unset and stav
 * other than 'diskuse' is what NaplnStrukturuPodleIdPoz reads as the current step. The
 * state-property methods read and rewrite that row's vlastnosti_stavu text, and all database work
 * goes through SqlPrikaz with parameters gathered in ParametryPrikazu.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System.Text;
using AlriDor.Pozadavky;
using AlriDor.Extensions;

namespace AlriDor.Pozadavky {
    #pragma warning disable 1591

    /// <summary>
    /// Data-access methods for workfl_proc. They are static except GetPrvniFazi and
    /// GetDatumPrvniFaze, which need a workfl_proc instance.
    /// </summary>
    [Author("AB", "2011-12-09")]
    [System.ComponentModel.DataObject]
    public class workfl_proc
    {

        /// <summary>
        /// Builds the step history of request id_poz, newest first (order by poradi desc),
        /// optionally limited to phase afaze. Rows come from workfl_proc, joined to workfl_faze for
        /// the phase text and to workfl_hl for the request's id_master. WorkflowStavy turns each
        /// stored state ident into its display text.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable Retrieve(int id_poz, int? afaze)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("poradi", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("stav_ident", typeof(string));
            dt.Columns.Add("sys_stav", typeof(string));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("faze_text", typeof(string));
            dt.Columns.Add("duvod", typeof(string));
            dt.Columns.Add("datum", typeof(string));
            dt.Columns.Add("dt_datum_cas", typeof(DateTime));
            dt.Columns.Add("uzivatel", typeof(string));
            dt.Columns.Add("oc_uzivatel", typeof(decimal));
            dt.Columns.Add("adresat", typeof(string));
            dt.Columns.Add("oznam", typeof(string));
            dt.Columns.Add("adresat_neupr", typeof(string));
            dt.Columns.Add("cas", typeof(string));
            dt.Columns.Add("resitel", typeof(decimal));
            dt.Columns.Add("substav", typeof(string));
            dt.Columns.Add("faze_akt", typeof(int));
            dt.Columns.Add("uziv_a_zastup", typeof(string));
            dt.Columns.Add("oc_uziv_a_zastup", typeof(Tuple<decimal?, decimal?>)); // prvek1 je uzivatel, prvek2 je resitel (když je uzivatel zastupovany) jinak null
            dt.Columns.Add("vyraz", typeof(string));
            // The schema is created before this check, so id_poz 0 skips the database and returns
            // an empty table that still has every column.
            if (id_poz != 0)
            {
                // Built once per request and reused for the state text of every row.
                WorkflowStavy stavy = new WorkflowStavy(id_poz, false);
                ParametryPrikazu parametr = new ParametryPrikazu {new AlriDor.Data.VelmeZo("id_poz",id_poz)};
                string strSQL = "select workfl_proc.poradi, " +
                "workfl_proc.stav, " +
                "workfl_proc.faze, " +
                "workfl_proc.datum, " +
                "workfl_proc.zapsal, " +
                "typ," +
                "workfl_proc.duvod, " +
                "workfl_proc.cas, " +
                "workfl_proc.resitel, " +
                "workfl_proc.substav, " +
                "workfl_proc.id, " +
                "workfl_faze.popis, " +
                "workfl_proc.sys_stav, " +
                "workfl_proc.adresat, " +
                "workfl_proc.adresat_neupr, " +
                "workfl_proc.oznam, " +
                "workfl_proc.faze_akt, " +
                "workfl_proc.vyraz " +
                " from workfl_proc " +
                " left outer join workfl_faze on workfl_faze.faze=workfl_proc.faze, " +
                " workfl_hl " +
                " where workfl_proc.id_poz=@id_poz " +
                " and workfl_proc.id_poz=workfl_hl.id_poz" +
                " and workfl_faze.id_master=workfl_hl.id_master ";
                // AddPar registers the phase value in parametr and its returned placeholder is
                // appended, so the filter stays parameterized.
                if (afaze.HasValue) 
                    strSQL += " and workfl_proc.faze=" + SqlPrikaz.AddPar(afaze.Value, ref parametr);
                strSQL += " order by poradi desc";
                IDataReader sqlReader = null;
                try
                {
                    sqlReader = SqlPrikaz.ExecuteReader(strSQL, ref parametr);
                    while (sqlReader.Read())
                    {
                        // Reader ordinals follow the select list: 0 poradi, 1 stav, 2 faze, 3
                        // datum, 4 zapsal, 5 typ, 6 duvod, 7 cas, 8 resitel, continuing to 17
                        // vyraz. Changing that list means renumbering every getter below.
                        int poradi = GetNullOrData.GetInt32(sqlReader, 0, 0);
                        DataRow dr = dt.Rows.Add();
                        dr["id_poz"] = id_poz;
                        dr["poradi"] = poradi;
                        int faze = GetNullOrData.GetInt32(sqlReader, 2, 0);
                        string stav_ident = GetNullOrData.GetString(sqlReader, 1).Trim();
                        dr["stav_ident"] = stav_ident;
                        dr["stav"] = stavy.GetStavText(stav_ident, faze);
                        dr["faze"] = faze;
                        DateTime datum = GetNullOrData.GetDateTime(sqlReader, 3, default(DateTime));
                        // The text is the current culture's short date, a space, then the cas
                        // string as formatted by FormatCas. dt_datum_cas below holds the same
                        // moment as a typed DateTime.
                        dr["datum"] = datum.ToString("d") + " " + AlriDor.Funkce.F_DateTime.FormatCas(GetNullOrData.GetString(sqlReader, 7, ""));
                        // zapsal must be non-null here, because .Value on an empty nullable throws
                        // InvalidOperationException. Its sign picks how the writer is named below.
                        decimal zapsal = GetNullOrData.GetDecimal(sqlReader, 4).Value;
                        // A NULL resitel becomes 0.
                        decimal resitel = GetNullOrData.GetDecimal(sqlReader, 8, 0);
                        dr["resitel"] = resitel;
                        string typ = GetNullOrData.GetString(sqlReader, 5).Trim();
                        string duvod = GetNullOrData.GetString(sqlReader, 6, "").Trim();
                        dr["duvod"] = duvod;
                        string time = GetNullOrData.GetString(sqlReader, 7, "").Trim();
                        dr["cas"] = time;
                        DateTime time_dt = AlriDor.Funkce.F_DateTime.String6ToDateTime(time);
                        // The date comes from datum and the time of day from cas parsed by
                        // String6ToDateTime. For example, datum at midnight with cas parsed as
                        // 14:05:30 gives that day at 14:05:30.
                        dr["dt_datum_cas"] = new DateTime(datum.Year, datum.Month, datum.Day, time_dt.Hour, time_dt.Minute, time_dt.Second);
                        // A negative zapsal is named by its number plus the login found in
                        // prtl_users by os_cislo, with string.Empty passed as the fallback.
                        if (zapsal < 0) // z VL
                        {
                            dr["uzivatel"] = zapsal.ToString() + " " + SqlPrikaz.ExecuteScalarString("select login from prtl_users where os_cislo=" + zapsal.ToString(), string.Empty, true);
                            dr["oc_uzivatel"] = zapsal;
                        }

                        else if (zapsal == 0) // z portálu
                        {
                            // When zapsal is 0, the step is attributed to resitel, and the ' (E)'
                            // suffix marks that case in the text.
                            dr["uzivatel"] = resitel + " " + Pracovnik.PrijmeniJmeno(resitel) + " (E)";
                            dr["oc_uzivatel"] = resitel;
                        }
                        else
                        {
                            // A positive zapsal is named by its number plus PrijmeniJmeno.
                            dr["uzivatel"] = zapsal.ToString() + " " + Pracovnik.PrijmeniJmeno(zapsal);
                            dr["oc_uzivatel"] = zapsal;
                        }

                        // Equal numbers, including both 0, mean no substitution: the writer text
                        // is copied and the tuple's second item stays null.
                        if (resitel == zapsal)
                        {
                            dr["uziv_a_zastup"] = dr["uzivatel"];
                            dr["oc_uziv_a_zastup"] = new Tuple<decimal?, decimal?>(GetNullOrData.GetDecimal(dr["oc_uzivatel"]), null);
                        }
                        else if (zapsal == 0)
                        {
                            // zapsal 0 with a different resitel shows resitel as the actor with '
                            // (E)' and records no substitute.
                            dr["uziv_a_zastup"] = resitel.ToString() + " " + Pracovnik.PrijmeniJmeno(resitel) + " (E)";
                            dr["oc_uziv_a_zastup"] = new Tuple<decimal?, decimal?>(resitel, null);
                        }
                        else
                        {
                            // EC pokud jde o zastupování. Poté se v datovém  ansamblu [oc_uziv_a_zastup] vyplní resitel
                            string sRes;
                            // In the remaining case the writer acted for resitel. A negative
                            // resitel is named by its prtl_users login and any other value by
                            // PrijmeniJmeno, the same rule applied to zapsal above.
                            if (resitel < 0)
                                sRes = resitel.ToString() + " " + SqlPrikaz.ExecuteScalarString("select login from prtl_users where os_cislo=" + resitel.ToString(), string.Empty, true);
                            else
                                sRes = resitel.ToString() + " " + Pracovnik.PrijmeniJmeno(resitel);
                            // Gives the writer text followed in parentheses by the translated
                            // '[%zastupovaný%]' resource and the resitel text, e.g. '12 X (label:
                            // 34 Y)'.
                            dr["uziv_a_zastup"] = string.Format("{0} ({1}: {2})", (string)dr["uzivatel"], ReadGlobalResource.ZmenaTextu("[%zastupovaný%]"),sRes);
                            dr["oc_uziv_a_zastup"] = new Tuple<decimal?, decimal?>(GetNullOrData.GetDecimal(dr["oc_uzivatel"]), resitel);
                        }


                        dr["substav"] = GetNullOrData.GetString(sqlReader, 9, "").Trim();
                        dr["id"] = GetNullOrData.GetDbInt32(sqlReader, 10);
                        // Phase text from workfl_faze.popis through the translating getter; a NULL
                        // becomes an empty string.
                        dr["faze_text"] = GetNullOrData.GetStringPreklad(sqlReader, 11, "").Trim();
                        dr["sys_stav"] = GetNullOrData.GetString(sqlReader, 12, "").Trim();

                        // The check compares the display text from GetStavText, not stav_ident, so
                        // phase text is cleared only when that display text is exactly 'diskuse'.
                        if ((string)dr["stav"] == "diskuse") dr["faze_text"] = "";
                        dr["adresat"] = GetNullOrData.GetString(sqlReader, 13, "").Trim();
                        dr["adresat_neupr"] = GetNullOrData.GetString(sqlReader, 14, "").Trim();
                        dr["oznam"] = GetNullOrData.GetString(sqlReader, 15, "").Trim();
                        int? akt_faze = GetNullOrData.GetInt32(sqlReader, 16);
                        // faze_akt and vyraz are set only when present. Otherwise they stay DBNull
                        // in the row, unlike the string columns above, which get an empty string.
                        if (akt_faze.HasValue) dr["faze_akt"] = akt_faze;
                        string stvar = StringExtensions.SafeTrim(GetNullOrData.GetString(sqlReader, 17));
                        if (!string.IsNullOrEmpty(stvar)) dr["vyraz"] = stvar;
                    } // while
                }
                finally
                {
                    // The reader is closed and disposed even when a row throws; in that case the
                    // exception propagates and no table is returned.
                    if (sqlReader != null)
                    {
                        if (!sqlReader.IsClosed) sqlReader.Close();
                        sqlReader.Dispose();
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// The whole history of the request, without a phase filter.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable Retrieve(int id_poz)
        {
            return Retrieve(id_poz, null);
        }

        /// <summary>
        /// Adds one workfl_adresati row that links addressee adresat to the workfl_proc row
        /// id_nadriz of request id_poz in state stav. The id value is left as the {0} placeholder,
        /// while the table and key column names go to InsertWithSerial, which supplies the key. Its
        /// int result is returned.
        /// </summary>
        public static int Insert_workfl_adresat(long id_nadriz, long id_poz, string stav, string adresat)
        {
            ParametryPrikazu parametr = new ParametryPrikazu();
            string strSQL = "insert into workfl_adresati (id, id_nadriz, id_poz, stav, adresat) values({0}," 
                            + SqlPrikaz.AddPar(id_nadriz, ref parametr) + "," 
                            + SqlPrikaz.AddPar(id_poz, ref parametr) + "," 
                            + SqlPrikaz.AddPar(stav, ref parametr) + ","
                            + SqlPrikaz.AddPar(adresat, ref parametr) + ")";
            return AlriDor.Data.SqlPrikaz.InsertWithSerial(strSQL, "workfl_adresati", "id", false, parametr);
        }

        /// <summary>
        /// Loads the workfl_proc row with this id into a Str_workfl_proc. An id of 0, or an id with
        /// no row, returns the default structure with id 0 and null strings.
        /// </summary>
        public static Str_workfl_proc NaplnStrukturu(int id, bool nacti_duvod = false)
        {
            IDataReader dr = null;
            Str_workfl_proc str = new Str_workfl_proc();
            if (id == 0) return str;
            try
            {
                ParametryPrikazu parametr = new ParametryPrikazu {new AlriDor.Data.VelmeZo("id", id)};

                string strSQL = "Select id, id_poz, poradi, stav, faze, resitel, datum, zapsal, adresat, sys_stav, substav, faze_akt, adresat_neupr, " +
                    "validace, akce, oznam, vlastnosti_stavu, cas";
                // duvod is appended last, so it sits at ordinal 18 only when requested and
                // ordinals 0 to 17 stay the same in both cases.
                if (nacti_duvod) strSQL += ", duvod";
                strSQL += " from workfl_proc where id=@id";
                dr = SqlPrikaz.ExecuteReader(strSQL, ref parametr);
                if (dr.Read())
                {
                    // id is taken from the argument, not from column 0.
                    str.id = id;
                    str.id_poz = GetNullOrData.GetInt32(dr, 1, 0);
                    str.poradi = GetNullOrData.GetInt32(dr, 2, 0);
                    str.stav = GetNullOrData.GetString(dr, 3).Trim();
                    str.faze = GetNullOrData.GetInt32(dr, 4, 0);
                    str.resitel = GetNullOrData.GetDecimal(dr, 5);
                    str.datum = GetNullOrData.GetDateTime(dr, 6, default(DateTime));
                    str.zapsal = GetNullOrData.GetDecimal(dr, 7, 0);
                    str.adresat = GetNullOrData.GetString(dr, 8, "").Trim();
                    str.sys_stav = GetNullOrData.GetString(dr, 9, "").Trim();
                    // substav keeps null for a NULL column and is not trimmed, unlike the other
                    // strings.
                    str.substav = GetNullOrData.GetString(dr, 10, null);
                    str.faze_akt = GetNullOrData.GetInt32(dr, 11);
                    str.adresat_neupr = GetNullOrData.GetString(dr, 12, "").Trim();
                    str.validace = GetNullOrData.GetString(dr, 13, "").Trim();
                    str.akce = GetNullOrData.GetString(dr, 14, "").Trim();
                    str.oznam = GetNullOrData.GetString(dr, 15, "").Trim();
                    str.vlastnosti_stavu = GetNullOrData.GetString(dr, 16, "").Trim();
                    str.cas = GetNullOrData.GetString(dr, 17, "").Trim();
                    // Without nacti_duvod, duvod holds the marker text 'nenačteno' rather than
                    // null. Insert stores any non-null duvod as-is, so this text would be written
                    // if such a structure were inserted.
                    if (nacti_duvod)
                        str.duvod = GetNullOrData.GetString(dr, 18, string.Empty);
                    else
                        str.duvod = "nenačteno";
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }
            return str;
        }

        /// <summary>
        /// Loads the first step (poradi 1) of request id_poz with a subset of columns. The
        /// remaining fields stay default, and a request without that row gives a fully default
        /// structure.
        /// </summary>
        public Str_workfl_proc GetPrvniFazi(int id_poz)
        {
            IDataReader dr = null;
            Str_workfl_proc str = new Str_workfl_proc();
            try
            {

                ParametryPrikazu parametr = new ParametryPrikazu {new AlriDor.Data.VelmeZo("id_poz", id_poz)};

                string strSQL =
                    "Select id, id_poz, poradi, stav, faze, resitel, datum, zapsal, adresat " +
                    " from workfl_proc where id_poz=@id_poz " +
                    " and poradi=1";
                dr = SqlPrikaz.ExecuteReader(strSQL, ref parametr);
                if (dr.Read())
                {
                    str.id = GetNullOrData.GetInt32(dr, 0, 0);
                    str.id_poz = GetNullOrData.GetInt32(dr, 1, 0);
                    str.poradi = GetNullOrData.GetInt32(dr, 2, 0);
                    str.stav = GetNullOrData.GetString(dr, 3).Trim();
                    str.faze = GetNullOrData.GetInt32(dr, 4, 0);
                    str.resitel = GetNullOrData.GetDecimal(dr, 5);
                    str.datum = GetNullOrData.GetDateTime(dr, 6, default(DateTime));
                    str.zapsal = GetNullOrData.GetDecimal(dr, 7, 0);
                    // adresat is not trimmed here, unlike in NaplnStrukturu.
                    str.adresat = GetNullOrData.GetString(dr, 8, "");
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }
            return str;
        }

        /// <summary>
        /// Date of the request's first step, read as a nullable scalar.
        /// </summary>
        public DateTime? GetDatumPrvniFaze(int id_poz)
        {
            ParametryPrikazu parametr = new ParametryPrikazu {new AlriDor.Data.VelmeZo("id_poz",id_poz)};
            return SqlPrikaz.ExecuteScalar<DateTime?>("Select datum from workfl_proc where id_poz=@id_poz and poradi=1", ref parametr);
        }

        /// <summary>
        /// Aktualní workflow
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
		public static Str_workfl_proc NaplnStrukturuPodleIdPoz(int id_poz, bool nacti_duvod = false)
        {
            // Matches the current step: a row of the request whose archiv is NULL or not 'a' and
            // whose stav is not 'diskuse'. Insert archives every earlier poradi when it adds a
            // non-discussion step, and stores discussion steps already archived, so this normally
            // finds only the latest non-discussion step.
            ParametryPrikazu parametr = new ParametryPrikazu
                {new AlriDor.Data.VelmeZo("id_poz", id_poz)
                    , new AlriDor.Data.VelmeZo("a", "a")
                    , new AlriDor.Data.VelmeZo("diskuse", "diskuse")
                };
            string strSql = "select workfl_proc.id from workfl_proc " +
                            " where workfl_proc.id_poz=@id_poz " +
                            " and (workfl_proc.archiv is null or workfl_proc.archiv<>@a) and workfl_proc.stav<>@diskuse";
            // The found id goes to NaplnStrukturu, where an id of 0 returns the default structure.
            return NaplnStrukturu(SqlPrikaz.ExecuteScalar<int>(strSql, 0, ref parametr), nacti_duvod);
        }

        /// <summary>
        /// Loads the previous step: among archived non-discussion rows of the request, the one with
        /// the latest datum and then the latest cas. Without such a row the default structure is
        /// returned, and duvod is not loaded.
        /// </summary>
        public static Str_workfl_proc NaplnStrukturuPodlePredPosl(int id_poz)
        {
            Str_workfl_proc str = new Str_workfl_proc();
            ParametryPrikazu parametr = new ParametryPrikazu
                {new AlriDor.Data.VelmeZo("id_poz", id_poz)
                    , new AlriDor.Data.VelmeZo("a","a")
                , new AlriDor.Data.VelmeZo("diskuse","diskuse")
                };
            string strSql = "select workfl_proc.id, workfl_proc.datum, workfl_proc.cas from workfl_proc " +
                            " where workfl_proc.id_poz=@id_poz and workfl_proc.archiv=@a and workfl_proc.stav<>@diskuse" +
                            " order by " +
                            " workfl_proc.datum desc, workfl_proc.cas desc";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSql,ref parametr))
            {
                // Only the first row is used; its id is then reloaded in full by NaplnStrukturu.
                if (dr.Read()) str = NaplnStrukturu(GetNullOrData.GetInt32(dr, 0, 0));
                dr.Close();
            }
            return str;
        }

        /// <summary>
        /// Jednorázová prezcná fce
        /// </summary>
        /// <param name="pocet"></param>
        /// <param name="os_cislo"></param>
        public static void NalijWorkflAdresat(int pocet, decimal os_cislo)
        {
            // Fills workfl_adresati for workfl_proc rows whose id is not yet an id_nadriz there,
            // so rows already covered are skipped on a rerun. Each row gets one addressee row
            // holding its whole trimmed adresat text, unlike Insert, which splits the text per
            // addressee.
            int index = 0;
            ParametryPrikazu parametr = new ParametryPrikazu();
            string strSQL = "SELECT id, id_poz, stav, adresat FROM workfl_proc WHERE id NOT IN(SELECT id_nadriz FROM workfl_adresati)";
            // An os_cislo of 0 or less keeps every request in scope; otherwise only requests whose
            // workfl_hl.os_cislo matches are included.
            if (os_cislo > 0) strSQL += " and id_poz in (select id_poz from workfl_hl where os_cislo=" + SqlPrikaz.AddPar(os_cislo, ref parametr) + ")";
            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSQL, ref parametr))
            {
                while (dr.Read())
                {
                    int id_nadriz = GetNullOrData.GetInt32(dr, 0, 0);
                    int id_poz = GetNullOrData.GetInt32(dr, 1, 0);
                    string stav = GetNullOrData.GetString(dr, 2, "").Trim();
                    string adresat = GetNullOrData.GetString(dr, 3, "").Trim();
                    // A pocet of 0 or less means no limit. Otherwise index counts inserts already
                    // made and is checked before each insert. With pocet 2, rows are inserted at
                    // index 0, 1 and 2 and the method returns at index 3, giving pocet + 1 rows.
                    // Returning inside using still disposes the reader.
                    if (pocet > 0 && (index > pocet)) return;
                    Insert_workfl_adresat(id_nadriz, id_poz, stav, adresat);
                    index++;
                }
            }
        }

        /// <summary>
        /// Saves a new step and returns its id. When poradi is 0 it becomes the request's
        /// max(poradi) + 1, e.g. 4 after steps 1 to 3. Str_workfl_proc is a struct passed by value,
        /// so the fields filled here change only the local copy, and the caller sees just the
        /// returned id.
        /// </summary>
        public static int Insert(Str_workfl_proc str)
        {
            if (str.poradi == 0)
            {
                ParametryPrikazu pm2 = new ParametryPrikazu {new AlriDor.Data.VelmeZo("idpoz",str.id_poz)};
                int poradi = SqlPrikaz.ExecuteScalar<int>("select max(poradi) from workfl_proc where id_poz=@idpoz", 0, ref pm2);
                poradi++;
                str.poradi = poradi;
            }
            if (str.duvod != null)
                if (str.duvod.Length > 999) str.duvod = str.duvod.Substring(0, 999);
            // A resitel that is null or 0 becomes Globals.OsCisloAktUserNeboZastupovany, and a
            // zapsal of 0 becomes Globals.OsCisloAktUser.
            if (!str.resitel.HasValue || str.resitel == 0) str.resitel = Globals.OsCisloAktUserNeboZastupovany;
            if (str.zapsal == 0) str.zapsal = Globals.OsCisloAktUser;
            // Only the date part is compared, so any datum on the day of new DateTime() counts as
            // unset and becomes today.
            if (str.datum.Date == new DateTime().Date) str.datum = DateTime.Now.Date;
            if (string.IsNullOrEmpty(str.cas)) str.cas = AlriDor.Funkce.F_DateTime.Cas(DateTime.Now);

            string strSQL = "insert into workfl_proc (" +
                            "id, " +
                            "id_poz, " +
                            "poradi, " +
                            "stav, " +
                            "sys_stav, " +
                            "substav, " +
                            "faze, " +
                            "adresat, " +
                            "duvod, " +
                            "resitel, " +
                            "vyraz, " +
                            "validace, " +
                            "akce, " +
                            "faze_akt, " +
                            "adresat_neupr, " +
                            "oznam, " +
                            "datum, " +
                            "cas, " +
                            "zapsal" +
                            ", archiv" +
                            ") " +
                            "values (" +
                            "{0}," +
                            "@id_poz, " +
                            "@poradi, " +
                            "@stav, " +
                            "@sys_stav, " +
                            "@substav, " +
                            "@faze, " +
                            "@adresat, " +
                            "@duvod, " +
                            "@resitel, " +
                            "@vyraz, " +
                            "@validace, " +
                            "@akce, " +
                            "@faze_akt, " +
                            "@adresat_neupr, " +
                            "@oznam, " +
                            "@datum, " +
                            "@cas, " +
                            "@zapsal" +
                            ", @archiv" +
                            ")";

            // Parameter names match the @ placeholders above, while id stays the {0} slot for
            // InsertWithSerial. A 'diskuse' step is written with archiv 'a' at once, so it never
            // becomes the current step.
            ParametryPrikazu pm = new ParametryPrikazu {new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, str.id_poz),
            new AlriDor.Data.VelmeZo("poradi", DbType.Int32, str.poradi),
            new AlriDor.Data.VelmeZo("stav", DbType.String, str.stav),
            new AlriDor.Data.VelmeZo("sys_stav", DbType.String, str.sys_stav),
            new AlriDor.Data.VelmeZo("substav", DbType.String, str.substav),
            new AlriDor.Data.VelmeZo("faze", DbType.Int32, str.faze),
            new AlriDor.Data.VelmeZo("adresat", DbType.String, str.adresat),
            new AlriDor.Data.VelmeZo("duvod", DbType.String, str.duvod),
            new AlriDor.Data.VelmeZo("resitel", DbType.String, str.resitel),
            new AlriDor.Data.VelmeZo("vyraz", DbType.String, str.vyraz),
            new AlriDor.Data.VelmeZo("validace", DbType.String, str.validace),
            new AlriDor.Data.VelmeZo("akce", DbType.String, str.akce),
            new AlriDor.Data.VelmeZo("faze_akt", DbType.Int32, str.faze_akt),
            new AlriDor.Data.VelmeZo("adresat_neupr", DbType.String, str.adresat_neupr),
            new AlriDor.Data.VelmeZo("oznam", DbType.String, str.oznam),
            new AlriDor.Data.VelmeZo("datum", DbType.Date, str.datum),
            new AlriDor.Data.VelmeZo("cas", DbType.String, str.cas),
            new AlriDor.Data.VelmeZo("zapsal", DbType.Decimal, str.zapsal),
            new AlriDor.Data.VelmeZo("archiv", DbType.String, str.stav == "diskuse" ? "a" : null)

            };
            // A DBArchException is logged and not rethrown. Its SerialID becomes the new id, so
            // the archiving and addressee steps below still run for that id.
            try
            {
                str.id = SqlPrikaz.InsertWithSerial(strSQL, "workfl_proc", "id", true, pm);
            }
            catch (DBArchException ex)
            {
                ExceptionUtility.LogProcess(ex);
                str.id = ex.SerialID;
            }
            // A new non-discussion step with poradi above 1 archives every earlier step not yet
            // archived. Inserting poradi 5, for example, sets archiv 'a' on poradi 1 to 4. This
            // keeps one current row for NaplnStrukturuPodleIdPoz.
            if (str.poradi > 1)
                if (str.stav != "diskuse")
                {
                    ParametryPrikazu pm3 = new ParametryPrikazu {new AlriDor.Data.VelmeZo("idpoz",str.id_poz),
                    new AlriDor.Data.VelmeZo("a", "a"),
                    new AlriDor.Data.VelmeZo("poradi", str.poradi)
                    };
                    SqlPrikaz.ExecuteNonQuery("update workfl_proc set archiv=@a where id_poz=@idpoz and (archiv is null or archiv<>@a) and poradi<@poradi", ref pm3, false);
                }
            // Addressee rows come last because they need the new id. str.adresat must not be null,
            // since Split is called on it.
            zprac_workfl_adresat(str);
            return str.id;
        }

        /// <summary>
        /// Vrací počet záznamů Změny stavu pro dané pozadavek.
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
        public static int SelectCount(int id_poz)
        {
            // Counts every step of the request, archived and discussion steps included.
            ParametryPrikazu parametr = new ParametryPrikazu {new AlriDor.Data.VelmeZo("id_poz", id_poz)};

            return SqlPrikaz.ExecuteScalar<int>("select count(*) from workfl_proc where id_poz=@id_poz", ref parametr);
        }

        #region metody interni - pro POZADAVKY
        

        private static void Insert(int id_poz, string stav, int faze, string adresat, string duvod, decimal? resitel)
        {
            Str_workfl_proc str = new Str_workfl_proc();
            str.id_poz = id_poz;
            str.stav = stav;
            str.faze = faze;
            str.adresat = adresat;
            str.duvod = duvod;
            str.resitel = resitel;
        }

        // podle požadavků
        private static void zprac_workfl_adresat(Str_workfl_proc str)
        {
            // Splits on '][' and then strips the remaining brackets, so '[a][b][c]' becomes '[a',
            // 'b', 'c]' and then a, b, c. Each part is saved under the step's id, request and
            // state. An empty adresat gives no rows, and text without brackets is saved as one
            // addressee.
            foreach (string adr in str.adresat.Split(new string[] { "][", } , StringSplitOptions.RemoveEmptyEntries))
            {
                string s = adr.Replace("[", "");
                s = s.Replace("]", "");
                // Parts made only of brackets, such as '[]', are skipped.
                if (string.IsNullOrEmpty(s)) continue;
                Insert_workfl_adresat(str.id, str.id_poz, str.stav, s);
            }
        }
        #endregion

        // pokud je toto navýchozu, pak hledáme vlastnosti pro Novy nebo Diskuse (NaplnStrukturuPodleIdPoz)
        #region Vlastnosti stavu

        /// <summary>
        /// Přečte aktuální vlastnosti stavu
        /// </summary>
        /// <param name="id_poz"></param>
        /// <returns></returns>
        internal static Dictionary<string,string> VlastnostiStavuFromDb(int id_poz)
        {
            // Parses the vlastnosti_stavu text of the current step, as chosen by
            // NaplnStrukturuPodleIdPoz, into name/value pairs.
            return NaplnStrukturuPodleIdPoz(id_poz).vlastnosti_stavu.ParseToDictionaryFromSquareBrackets();
        }

        /// <summary>
        /// Přečte aktuální vlastnost stavu
        /// </summary>
        /// <param name="id_poz"></param>
        /// <param name="nazev"></param>
        /// <returns></returns>
        internal static string VlastnostStavuFromDb(int id_poz, string nazev)
        {
            // A missing name yields the default KeyValuePair, whose Value is null, so the result
            // is null rather than an exception. The whole property text is reread and reparsed on
            // every call.
            return VlastnostiStavuFromDb(id_poz).Where(aa => aa.Key == nazev).FirstOrDefault().Value;
        }

        /// <summary>
        /// Each typed overload boxes its value for _ulozVlastnostStavu. A null DateTime? or int?
        /// boxes to null, so the call stores nothing and leaves any existing value.
        /// </summary>
        internal static void VlastnostStavuToDb(int idPoz, string vlastnost, DateTime? value)
        {
            _ulozVlastnostStavu(idPoz, vlastnost, value);
        }

        internal static void VlastnostStavuToDb(int idPoz, string vlastnost, string value)
        {
            _ulozVlastnostStavu(idPoz, vlastnost, value);
        }
        internal static void VlastnostStavuToDb(int idPoz, string vlastnost, int? value)
        {
            _ulozVlastnostStavu(idPoz, vlastnost, value);
        }

        /// <summary>
        /// Updates one property of the current step by read, modify and write. It loads the current
        /// row, parses its properties, sets or adds the entry, serializes the whole dictionary with
        /// ToStringWithSquareBrackets and updates that row by id_poz and id. Other properties are
        /// kept. A null value returns without touching the database, so a property cannot be
        /// cleared this way.
        /// </summary>
        internal static void _ulozVlastnostStavu(int idPoz, string vlastnost, object value)
        {
            if (value != null)
            {
                Type type = value.GetType();

                Str_workfl_proc str = NaplnStrukturuPodleIdPoz(idPoz);

                Dictionary<string, string> dc = str.vlastnosti_stavu.ParseToDictionaryFromSquareBrackets();

                // opravit value na řetězec.
                string sValue = string.Empty;
                // A boxed DateTime? that has a value reports DateTime, so dates take this branch
                // and are written with DateTimeToString17. Every other type is written with
                // ToString().
                if (type == typeof(DateTime) || type == typeof(DateTime?))
                {
                    sValue = F_DateTime.DateTimeToString17((DateTime)value);
                }
                else
                {
                    sValue = value.ToString();
                }

                // An existing entry is replaced, so each name appears once in the saved text.
                if (dc.ContainsKey(vlastnost))
                {
                    dc[vlastnost] = sValue;
                }
                else
                {
                    dc.Add(vlastnost, sValue);
                }

                // strSQL holds the serialized property text, not SQL; it becomes the @vlastnosti
                // value.
                string strSQL = dc.ToStringWithSquareBrackets();

                // The id condition limits the update to the row read above, so archived steps keep
                // their properties.
                string sql = "update workfl_proc set vlastnosti_stavu=@vlastnosti where id_poz=@id_poz and id=@id";
                ParametryPrikazu p = new ParametryPrikazu {
                    new AlriDor.Data.VelmeZo("id_poz",DbType.Int32, idPoz), 
                    new AlriDor.Data.VelmeZo("id",DbType.Int32, str.id), 
                    new AlriDor.Data.VelmeZo("vlastnosti",DbType.String, strSQL),};
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, p);
            }
        }

        #endregion

        /// <summary>
        /// Deletes the steps of request poz_id in two passes. All rows are first read into memory
        /// and the reader is closed; then one delete runs per row, matching poradi, stav, faze,
        /// zapsal, datum and cas within the request. A row with NULL in any of those columns is
        /// never matched, because = is not true against NULL, so such a row stays.
        /// </summary>
        public static void DeletePodlePozadavku(int poz_id)
        {
            // list of idcek a poradi, které je třeba vymazat. Všechny ostatní idcka v workfl_proc ponechat.
            List<object> items = new List<object>();
            string sql = "select id, poradi,stav, faze, zapsal, datum, cas from workfl_proc where id_poz=@id_poz";
            ParametryPrikazu p = new ParametryPrikazu { new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, poz_id) };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, p))
            {
                while(dr.Read())
                {
                    items.Add(Tuple.Create(
                        GetNullOrData.GetInt32(dr, 0), // id
                        GetNullOrData.GetInt32(dr, 1), // poradi
                        GetNullOrData.GetString(dr, 2), // stav
                        GetNullOrData.GetInt32(dr, 3), // faze
                        GetNullOrData.GetDecimal(dr, 4), // zapsal
                        GetNullOrData.GetDateTime(dr, 5), // datum
                        GetNullOrData.GetString(dr, 6))); // cas
                }
            }

            // items holds objects that are cast back here. The tuple type must match exactly what
            // the GetNullOrData getters return, or the cast throws InvalidCastException.
            foreach (Tuple<int?, int?, string, int?, decimal?, DateTime?, string> tup in items)
            {
                // tupple: id, poradi, stav, faze, zapsal, datum, cas
                string sql2 = "delete from workfl_proc where id_poz=@id_poz and poradi=@poradi and stav=@stav and faze=@faze and zapsal=@zapsal and datum=@datum and cas=@cas";
                ParametryPrikazu p2 = new ParametryPrikazu { 
                    new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, poz_id),
                    new AlriDor.Data.VelmeZo("id", DbType.Int32, tup.Item1),
                    new AlriDor.Data.VelmeZo("poradi", DbType.Int32, tup.Item2),
                    new AlriDor.Data.VelmeZo("stav", DbType.String, tup.Item3),
                    new AlriDor.Data.VelmeZo("faze", DbType.Int32, tup.Item4),
                    new AlriDor.Data.VelmeZo("zapsal", DbType.Decimal, tup.Item5),
                    new AlriDor.Data.VelmeZo("datum", DbType.Date, tup.Item6),
                    new AlriDor.Data.VelmeZo("cas", DbType.String, tup.Item7),
                };
                // One delete can remove several rows that share all compared values; a later tuple
                // for a row already removed simply matches nothing.
                SqlPrikaz.ExecuteNonQuery(sql2, true, p2);
            }
        }

    } // class workfl_proc

    /// <summary>
    /// One workfl_proc row as a value type, so each copy is independent. A default instance with id
    /// 0 is what the load methods return when no row is found.
    /// </summary>
    public struct Str_workfl_proc
    {
        public int id;
        public int id_poz;
        public int poradi;
        public string stav;
        public string substav;
        public string sys_stav;
        public int faze;
        /// <summary>
        /// A bracketed addressee list that Insert splits into workfl_adresati rows; it must be
        /// non-null when inserting.
        /// </summary>
        public string adresat;
        /// <summary>
        /// Null or 0 makes Insert substitute Globals.OsCisloAktUserNeboZastupovany.
        /// </summary>
        public decimal? resitel;
        /// <summary>
        /// Insert stores at most 999 characters. NaplnStrukturu may put the marker 'nenačteno' here
        /// instead of the stored text.
        /// </summary>
        public string duvod;
        public string vyraz;
        public string validace;
        public string akce;
        public int? faze_akt;
        public string adresat_neupr;
        public string oznam;
        /// <summary>
        /// Bracketed name/value text that the Vlastnosti stavu methods read and rewrite.
        /// </summary>
        public string vlastnosti_stavu;
        public DateTime datum;
        /// <summary>
        /// Time-of-day text stored beside datum; Retrieve parses it with String6ToDateTime.
        /// </summary>
        public string cas;
        /// <summary>
        /// Its sign selects the naming in Retrieve: a negative value is looked up as a login in
        /// prtl_users, 0 shows resitel with ' (E)', and a positive value is named through
        /// Pracovnik. Insert replaces 0 with the current user's number.
        /// </summary>
        public decimal zapsal;

        /// <summary>
        /// Sets id, poradi, resitel and zapsal to 0, datum to its default and cas to empty. These
        /// are the values Insert treats as unset and replaces with the next poradi, the current
        /// user numbers, today and the current time.
        /// </summary>
        public Str_workfl_proc(int a_id_poz, string a_stav, string a_substav, string a_sys_stav, int a_faze, string a_adresat, string a_duvod, string a_vyraz,
            string a_validace, string a_akce, int? a_faze_akt, string a_adresat_neupr, string a_oznam, string a_vlastnosti_stavu)
        {
            id = 0;
            id_poz = a_id_poz;
            poradi = 0;
            stav = a_stav;
            substav = a_substav;
            sys_stav = a_sys_stav;
            faze = a_faze;
            adresat = a_adresat;
            resitel = 0;
            duvod = a_duvod;
            vyraz = a_vyraz;
            validace = a_validace;
            akce = a_akce;
            faze_akt = a_faze_akt;
            adresat_neupr = a_adresat_neupr;
            oznam = a_oznam;
            vlastnosti_stavu = a_vlastnosti_stavu;
            datum = new DateTime();
            cas = string.Empty;
            zapsal = 0;
        }
    }
    #pragma warning restore 1591
}
