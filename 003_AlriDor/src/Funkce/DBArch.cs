/*
 * Writes audit rows for data changes into the dbarch table, copies some of them into archiv, and
 * counts page use in statistiky_pouziti. ArchZmenu is the entry point for a prepared DbCommand. It
 * takes the command's SQL text and parses it with ParsovaniSQLCommand and helpers that mask quoted
 * literals and skip bracketed parts, runs the command, and then calls the Insert overloads to
 * record what changed. For UPDATE it reads the affected rows' current values before running the
 * command, so the old values are captured first. Each dbarch row gets an id from
 * SqlPrikaz.NextVal, a hash over that id and the row's fields, a random second token, the calling
 * file and method from the stack, and a source code from GetSourceOfChange, while Globals supplies
 * the user, period and version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Static helpers only; no state is kept between calls, and every shared input comes from
    /// Globals or the database.
    /// </summary>
    public static class DBArch
    {
        #region archivace jednoduch zaznamu

        /// <summary>
        /// Records a change of kind as_druh_zmeny for a whole condition, without column values;
        /// ArchZmenu uses it with "D" after deletes and, through the four-argument overload, with
        /// "I" after inserts. Only "D" and "I" write a row; for any other kind ll_vrat stays null
        /// and reading ll_vrat.Value at the end throws InvalidOperationException. The return value
        /// is the dbarch id from NextVal.
        /// </summary>
        public static long Insert(string as_druh_zmeny, string as_tabulka, string as_podminka, string as_popis, string as_uzivatel)
        {
            string ls_cas, ls_hash2;
            long? ll_vrat = null;

            decimal? ldc_os_cislo = null;
            int? ll_cislo_pom = null;
            DateTime ll_datum;

            string LS_src_zmeny = GetSourceOfChange();

            // Takes the first digit run directly after "os_cislo=" in any letter case, so
            // "OS_CISLO=123 and x=1" yields 123; a space before the digits gives no match and the
            // column stays null, which is why ArchZmenu removes spaces around "=".
            Regex r = new Regex(@"(?<=os_cislo=)\d+", RegexOptions.IgnoreCase); //--pokud je v parametru os_cislo=
            MatchCollection mc = r.Matches(as_podminka);

            if(mc.Count != 0)
                ldc_os_cislo = Convert.ToDecimal(mc[0].Value.ToString());
            else
            {
                decimal? ldc_NullValue = null;
                ldc_os_cislo = ldc_NullValue;
            }

            // Same lookup for cislo_pom; a digit run too long for Int32 makes Convert.ToInt32
            // throw OverflowException.
            r = new Regex(@"(?<=cislo_pom=)\d+", RegexOptions.IgnoreCase); // cislo_pom=
            mc = r.Matches(as_podminka);

            if(mc.Count != 0)
                ll_cislo_pom = Convert.ToInt32(mc[0].Value.ToString());
            else
            {
                int? ll_NullValue = null;
                ll_cislo_pom = ll_NullValue;
            }

            // Date and time come from two separate DateTime.Now reads, and the same two values go
            // into both the hash input and the row.
            ll_datum = DateTime.Now.Date;
            ls_cas = DateTime.Now.ToString("HH:mm:ss");
            // The condition is trimmed and passed through F_String.Left with 200 before it is
            // hashed and stored, so both use the same text.
            as_podminka = F_String.Left(as_podminka.Trim(), 200);

            if(as_druh_zmeny == "D" || as_druh_zmeny == "I")
            {
                //--smycka generovani bloku hash1, start
                string ls_data;

                // The hash input joins kind, table, condition, time, the date and period as
                // yyyy-MM-dd, the user and the version with each "." replaced by ", ", then the
                // suffix "po"; the version text matches what is written to the verze column.
                ls_data = as_druh_zmeny.Trim() + as_tabulka.Trim() + as_podminka.Trim() + ls_cas.Trim() + ll_datum.ToString("yyyy-MM-dd") +
                          Globals.AktObdobi.ToString("yyyy-MM-dd") + as_uzivatel.Trim() + Globals.Verze.Trim().Replace(".", ", ") + "po";
                HashAndCrypto.GetHash(ls_data);

                // h2h gets 20 random characters from RandomString, independent of the row content.
                ls_hash2 = RandomString(20);

                // NextVal supplies the new dbarch id; the row is written only when the id is above
                // zero, otherwise that value is returned with no insert.
                ll_vrat = SqlPrikaz.NextVal("dbarch", "id", 1);

                if(ll_vrat > 0)
                {
                    // The stored hash h1h covers the id, then "0", then ls_data, so id 42 hashes
                    // "420" followed by ls_data; a different id gives a different hash.
                    string cislonaprvnimmiste = ll_vrat.ToString() + "0";
                    string all = cislonaprvnimmiste + ls_data;
                    string HH1 = HashAndCrypto.GetHash(all);

                    // zapis is always written as 0; the condition goes through
                    // DBArchStringToDBString rather than ValueToString, so it is quoted with
                    // doubled apostrophes and trimmed.
                    SqlPrikaz.ExecuteNonQuery("INSERT INTO dbarch(id, druh_zmeny, tabulka, podminka, datum_zmeny, cas_zmeny, v_obdobi, verze, zdroj_zmeny, uzivatel, os_cislo, cislo_pom, upres_zdroje, zapis, h1h, h2h) VALUES (" + SqlPrikaz.ValueToString(ll_vrat) + ", " + SqlPrikaz.ValueToString(as_druh_zmeny) + ", " + SqlPrikaz.ValueToString(as_tabulka) + ", " + DBArchStringToDBString(as_podminka) + ", " + SqlPrikaz.ValueToString(ll_datum) + ", " + SqlPrikaz.ValueToString(ls_cas) + ", " + SqlPrikaz.ValueToString(Globals.AktObdobi) + ", " + SqlPrikaz.ValueToString(Globals.Verze.Trim().Replace(".", ", ")) + ", " + SqlPrikaz.ValueToString(LS_src_zmeny) + ", " + SqlPrikaz.ValueToString(as_uzivatel.Trim()) + ", " + SqlPrikaz.ValueToString(ldc_os_cislo) + ", " + SqlPrikaz.ValueToString(ll_cislo_pom) + ", " + SqlPrikaz.ValueToString(as_popis) + ", 0, " + SqlPrikaz.ValueToString(HH1) + ", " + SqlPrikaz.ValueToString(ls_hash2) + ")");
                }
            }

            return ll_vrat.Value;
        }

        /// <summary>
        /// Turns a string into an SQL literal: null becomes the bare word null, otherwise each
        /// apostrophe is doubled and the text is wrapped in apostrophes, so "a='x'" becomes
        /// "'a=''x'''". Trim runs after escaping, so surrounding spaces are dropped from the stored
        /// text.
        /// </summary>
        private static string DBArchStringToDBString(string hodnota)
        {
            if(hodnota == null)
                return "null";

            string hh = hodnota.Replace("'", "''");

            return "'" + hh.Trim() + "'";
        }

        /// <summary>
        /// Records one column change of kind "U" with old and new text; ArchZmenu calls it per
        /// column after an UPDATE, and the DateTime and long overloads convert to strings first.
        /// Equal old and new values, including both null, return -1 with nothing written. Unlike
        /// the first overload, the user always comes from Globals.User.
        /// </summary>
        public static long Insert(string as_tabulka, string as_sloupec, string as_stara, string as_nova, string as_podminka, string as_popis)
        {
            if(as_stara == as_nova)
                return -1;

            string ls_cas, ls_hash2, ls_stara, ls_nova, ls_data;

            decimal? ldc_os_cislo = null;
            int? ll_cislo_pom = null;

            DateTime ll_datum;
            long? ll_vrat = null;

            string LS_src_zmeny = GetSourceOfChange();

            Regex r = new Regex(@"(?<=os_cislo=)\d+", RegexOptions.IgnoreCase); //--pokud je v parametru os_cislo=
            MatchCollection mc = r.Matches(as_podminka);

            if(mc.Count != 0)
                ldc_os_cislo = Convert.ToDecimal(mc[0].Value.ToString());
            else
            {
                decimal? ldc_NullValue = null;
                ldc_os_cislo = ldc_NullValue;
            }

            r = new Regex(@"(?<=cislo_pom=)\d+", RegexOptions.IgnoreCase); // cislo_pom=
            mc = r.Matches(as_podminka);

            if(mc.Count != 0)
                ll_cislo_pom = Convert.ToInt32(mc[0].Value.ToString());
            else
            {
                int? ll_NullValue = null;
                ll_cislo_pom = ll_NullValue;
            }

            ll_datum = DateTime.Now.Date;
            ls_cas = DateTime.Now.ToString("HH:mm:ss");
            as_podminka = F_String.Left(as_podminka.Trim(), 200);
            // Old and new values are cut with F_String.Left to 100 and the description to 80
            // before hashing and storing; the cut values are also what goes to archiv.
            as_stara = F_String.Left(as_stara, 100);
            as_nova = F_String.Left(as_nova, 100);
            as_popis = F_String.Left(as_popis, 80);
            ls_stara = as_stara;
            ls_nova = as_nova;

            // Null old or new values become empty only in the copies used for hashing; the INSERT
            // still passes the possibly null as_stara and as_nova to ValueToString.
            if(ls_stara == null)
                ls_stara = string.Empty;
            if(ls_nova == null)
                ls_nova = string.Empty;

            //--smycka generovani bloku hash1, start

            ls_data = "U" + as_tabulka.Trim() + as_podminka.Trim() + ls_cas.Trim() + ll_datum.ToString("yyyy-MM-dd") + Globals.AktObdobi.ToString("yyyy-MM-dd") + Globals.User.Trim() + Globals.Verze.Trim().Replace(".", ", ") + "po" + as_sloupec.Trim() + ls_stara + ls_nova;
            HashAndCrypto.GetHash(ls_data);

            ls_hash2 = RandomString(20);

            // As in the first overload, the id prefixes "0" and the hash input, and the row is
            // written only when the id is above zero.
            ll_vrat = SqlPrikaz.NextVal("dbarch", "id", 1);

            if(ll_vrat > 0)
            {
                string cislonaprvnimmiste = ll_vrat.ToString() + "0";
                string all = cislonaprvnimmiste + ls_data;
                string HH1 = HashAndCrypto.GetHash(all);

                SqlPrikaz.ExecuteNonQuery("INSERT INTO dbarch(id, druh_zmeny, tabulka, sloupec, old_hodnota, new_hodnota, podminka, datum_zmeny, cas_zmeny, v_obdobi, verze, zdroj_zmeny, uzivatel, os_cislo, cislo_pom, upres_zdroje, zapis, h1h, h2h) VALUES ( " + SqlPrikaz.ValueToString(ll_vrat) + ", 'U', " + SqlPrikaz.ValueToString(as_tabulka) + ", " + SqlPrikaz.ValueToString(as_sloupec) + ", " + SqlPrikaz.ValueToString(as_stara) + ", " + SqlPrikaz.ValueToString(as_nova) + ", " + DBArchStringToDBString(as_podminka) + ", " + SqlPrikaz.ValueToString(ll_datum) + ", " + SqlPrikaz.ValueToString(ls_cas) + ", " + SqlPrikaz.ValueToString(Globals.AktObdobi) + ", " + SqlPrikaz.ValueToString(Globals.Verze.Trim().Replace(".", ", ")) + ", " + SqlPrikaz.ValueToString(LS_src_zmeny) + ", " + SqlPrikaz.ValueToString(Globals.User) + ", " + SqlPrikaz.ValueToString(ldc_os_cislo) + ", " + SqlPrikaz.ValueToString(ll_cislo_pom) + ", " + SqlPrikaz.ValueToString(as_popis) + ", 0, " + SqlPrikaz.ValueToString(HH1) + ", " + SqlPrikaz.ValueToString(ls_hash2) + ")");
            }

            // Changes to pracovnici and prac_pom are also copied to archiv, whether or not the
            // dbarch row was written, with the os_cislo and cislo_pom taken from the condition and
            // the same date and time.
            if(as_tabulka == "pracovnici" || as_tabulka == "prac_pom")
                InsertIntoArchiv(Globals.User, as_tabulka, ldc_os_cislo, ll_cislo_pom, as_sloupec, as_stara, as_nova, ll_datum, ls_cas);

            // A null id from NextVal makes .Value throw InvalidOperationException here, after the
            // archiv row for those two tables has already been written.
            return ll_vrat.Value;
        }

        /// <summary>
        /// Returns a two-letter code for where the change came from: Globals.IsWebApp is checked
        /// first, then the current process name picks a code, any other name gives "NB", and an
        /// exception while reading the process gives "XX".
        /// </summary>
        private static string GetSourceOfChange()
        {
            if(Globals.IsWebApp())
                return "PO";
            try
            {
                switch(Process.GetCurrentProcess().ProcessName)
                {
                    case "w3wp":
                    case "iisexpress":
                        return "WA";
                    case "ASServer":
                        return "AS";
                    case "ASSeanceManager":
                        return "SM";
                    case "BelnoTroCommand":
                    case "BelnoTro":
                        return "PS";
                    default:
                        return "NB";
                }
            }
            catch(Exception)
            {
                return "XX";
            }
        }

        /// <summary>
        /// Writes one archiv row; the date parameter fills both datum and datum_zapisu, and
        /// v_obdobi comes from Globals.AktObdobi.
        /// </summary>
        public static void InsertIntoArchiv(string uzivatel, string tabulka, decimal? os_cislo, int? cislo_pom, string vyznam, string stare, string nove, DateTime date, string cas)
        {
            SqlPrikaz.ExecuteNonQuery("INSERT INTO archiv(uzivatel, tabulka, os_cislo, cislo_pom, vyznam, stare, nove, datum, cas, v_obdobi, datum_zapisu) VALUES (" + SqlPrikaz.ValueToString(uzivatel) + ", " + SqlPrikaz.ValueToString(tabulka) + ", " + SqlPrikaz.ValueToString(os_cislo) + ", " + SqlPrikaz.ValueToString(cislo_pom) + ", " + SqlPrikaz.ValueToString(vyznam) + ", " + SqlPrikaz.ValueToString(stare) + ", " + SqlPrikaz.ValueToString(nove) + ", " + SqlPrikaz.ValueToString(date) + ", " + SqlPrikaz.ValueToString(cas) + ", " + SqlPrikaz.ValueToString(Globals.AktObdobi) + ", " + SqlPrikaz.ValueToString(date) + ")");
        }

        #endregion

        #region archivace slozitych zaznamu

        /// <summary>
        /// Runs a prepared command, archives its effect and returns the affected row count from
        /// SqlPrikaz.ExecuteNonQuery. The SQL text comes from GetGeneratedQuery and is classified
        /// by its first six characters; other commands, and commands on the listed tables, are only
        /// executed. Archive failures are rethrown as DBArchException carrying the SQL, after the
        /// command itself has already run.
        /// </summary>
        public static int ArchZmenu(DbCommand comm)
        {
            string tableName = string.Empty;
            string komando = string.Empty;
            string vsevales = string.Empty;
            string sColumns = string.Empty;
            string where = string.Empty;

            string sql = SqlPrikaz.GetGeneratedQuery(comm).Trim();

            // Changes to these tables run without any audit row; the parsed name is lower-cased
            // before the lookup, so the entries must stay in lower case.
            string[] nezjistovatNactenePolozky = new string[] {"appaudit", "archiv_pis", "archiv_vl", "dbarch", "dch_den_suma", "dch_kody_suma", "dch_sumace", "info_blob", "logarch", "logarch_prop", "mesbuf", "organizer", "org_verze", "prtl_obj_setting", "serial_cols2", "statistiky_pouziti", "uzivatele"};
            ParsovaniSQLCommand(sql, out komando, out tableName, out vsevales, out sColumns, out where);

            // An empty command sends the switch to its default branch, which only executes.
            if(nezjistovatNactenePolozky.Contains(tableName.ToLower()))
                komando = "";

            where = where.Replace(" = ", "=");
            where = where.Replace(" =", "=");
            where = where.Replace("= ", "=");

            int ll_cnt_affected;

            // The condition has had spaces around "=" removed above, so "os_cislo = 5" became
            // "os_cislo=5" and the regex lookups in Insert can find the number.
            switch(komando)
            {
                // The condition is cut to 197 characters plus "..." when over 200, so it stays at
                // 200 at most.
                case "DELETE":
                    if(where.Length > 200)
                        where = where.Left(197) + "...";

                    // The delete runs first; an audit row is written only when at least one row
                    // was affected, so a delete that matches nothing leaves no trace.
                    ll_cnt_affected = SqlPrikaz.ExecuteNonQuery(comm);

                    if(ll_cnt_affected != 0)
                    {
                        // Only the archive step is inside the try, so an error from the delete
                        // itself propagates unwrapped.
                        try
                        {
                            long ll_id = Insert("D", tableName, where, GetNameCallFunction(), Globals.User);

                            // A multi-row delete marks old_hodnota with the count, for example 3
                            // rows give "*#3*"; a single row leaves it unset.
                            if(ll_id > 0 && ll_cnt_affected > 1)
                                SqlPrikaz.ExecuteNonQuery("UPDATE dbarch SET old_hodnota = " + SqlPrikaz.ValueToString("*#" + ll_cnt_affected.ToString() + "*") + " WHERE id = " + ll_id.ToString());
                        }
                        catch(Exception e)
                        {
                            throw new DBArchException("SQL: " + sql, e);
                        }
                    }

                    return ll_cnt_affected;

                case "INSERT":
                    // For INSERT ... SELECT the condition column holds the SELECT text between
                    // asterisks, cut to 195 characters plus "...*" when it has 199 or more, so it
                    // stays within 200.
                    if(vsevales.Left(6).ToUpper().Equals("SELECT"))
                    {
                        if(vsevales.Length < 199)
                            where = "*" + vsevales + "*";
                        else
                            where = "*" + vsevales.Left(195) + "...*"; //--necham misto na dopsani bloku na volani
                    }
                    else
                    {
                        // With a column list the condition becomes "col=value" terms built by
                        // SeperateColGenInsert within 200 characters; without one the raw value
                        // list is wrapped as "*(...)*" and Insert limits it to 200 again.
                        if(sColumns.Length > 0)
                            where = SeperateColGenInsert(sColumns, vsevales, 200);
                        else if(vsevales.Length < 197)
                            where = "*(" + vsevales + "...)*";
                        else
                            where = "*(" + vsevales.Left(193) + "...)*";
                    }

                    ll_cnt_affected = SqlPrikaz.ExecuteNonQuery(comm);

                    if(ll_cnt_affected != 0)
                    {
                        try
                        {
                            // The four-argument overload supplies Globals.User and records kind
                            // "I".
                            Insert("I", tableName, where, GetNameCallFunction());
                        }
                        catch(Exception e)
                        {
                            throw new DBArchException("SQL: " + sql, e);
                        }
                    }

                    return ll_cnt_affected;

                // UPDATE reads the current values before the command runs and compares them
                // afterwards. Errors in that preparation are held in se so that the UPDATE still
                // runs; they are then thrown wrapped in DBArchException.
                case "UPDATE":
                    int iResults = 0;
                    int li_crows = 0;
                    Exception se = null;

                    List<string> asl_col = new List<string>();
                    List<string> asl_val = new List<string>();
                    List<string> asl_oldvalue = new List<string>();
                    List<string> asl_oldvaluemax = new List<string>();

                    List<Type> ai_parmtype = new List<Type>();
                    List<bool> ab_zmena = new List<bool>();

                    try
                    {
                        // Splits the SET list into column names and values, with quotes and the
                        // parentheses around subqueries removed.
                        SeperateColGenUpdate(vsevales, out asl_col, out asl_val, true);
                        // li_crows is the number of rows matching the condition before the update;
                        // the lists receive the first row's values as text and their runtime
                        // types.
                        li_crows = GetOldValue(tableName, where, asl_col, out asl_oldvalue, out asl_oldvaluemax, out ai_parmtype);
                        // Formats the old values for storage and fills the change flags in
                        // ab_zmena.
                        PripravaHodnotKulozeniDoDBArch(li_crows, asl_col, ref asl_val, ref asl_oldvalue, ref asl_oldvaluemax, ai_parmtype, out ab_zmena);

                        // Shortened after GetOldValue has run with the full condition; the later
                        // read-back query and the stored rows use the shortened text.
                        if(where.Length > 200)
                            where = where.Left(197) + "...";
                    }
                    catch(Exception e)
                    {
                        se = e;
                    }

                    //--zde se vykoná samotné UPDATE
                    iResults = SqlPrikaz.ExecuteNonQuery(comm);
                    // Preparation errors are raised only after the UPDATE has executed, so they do
                    // not prevent the data change.
                    if(se != null)
                        throw new DBArchException("SQL: " + sql, se);
                    try
                    {
                        // Nothing is archived when no row was updated.
                        if(iResults > 0)
                        {
                            //--uložení do dbarch - start
                            for(int i = 0; i < asl_col.Count; i++)
                            {
                                //--puvodni hodnoty
                                if(iResults > 1)
                                {
                                    // With several updated rows and a matching pre-read count, the
                                    // prepared value is wrapped as "*#N...*", so 3 rows and "['A'
                                    // - 'A']" give "*#3['A' - 'A']*". When the counts differ, "!"
                                    // follows the count, and for zero or one pre-read rows the
                                    // value, or the fixed not-found text, is put in brackets. A
                                    // single updated row gets a "*#1!" marker only when the
                                    // pre-read found no rows or several; one matching row keeps
                                    // the plain value.
                                    if(iResults == li_crows)
                                        asl_oldvalue[i] = "*#" + iResults.ToString() + asl_oldvalue[i] + "*";
                                    else
                                    {
                                        if(li_crows == 0)
                                            asl_oldvalue[i] = "*#" + iResults.ToString() + "![*Nezjištěno*]" + "*";
                                        else if(li_crows == 1)
                                            asl_oldvalue[i] = "*#" + iResults.ToString() + "![" + asl_oldvalue[i] + "]" + "*";
                                        else
                                            asl_oldvalue[i] = "*#" + iResults.ToString() + "!" + asl_oldvalue[i] + "*";
                                    }
                                }
                                else if(li_crows == 0)
                                    asl_oldvalue[i] = "*#1![*Nezjištěno*]" + "*";
                                else if(li_crows > 1)
                                    asl_oldvalue[i] = "*#1!" + asl_oldvalue[i] + "*";

                                // sNewValue starts as the parsed SET value; a value starting with
                                // SELECT is a subquery.
                                string sNewValue = asl_val[i];

                                // When several rows were updated, a subquery value is stored as
                                // its text after "*", cut to 96 characters plus "..." when longer
                                // than 99. When a single row was updated, the column is read back
                                // with the same condition. The actual result is stored when it is
                                // a short, int, string, decimal or DateTime; other result types
                                // keep the subquery text.
                                if(asl_val[i].Left(6).ToUpper().Equals("SELECT"))
                                {
                                    if(iResults > 1)
                                    {
                                        if(asl_val[i].Length > 99)
                                            sNewValue = "*" + asl_val[i].Left(96) + "...";
                                        else
                                            sNewValue = "*" + asl_val[i].Left(99);
                                    }
                                    else
                                    {
                                        string sqlcomm = "SELECT " + asl_col[i];

                                        if(where.Length > 0)
                                            sqlcomm += " FROM " + tableName + " WHERE " + where;
                                        else
                                            sqlcomm += " FROM " + tableName;

                                        object lv_NewValue = SqlPrikaz.ExecuteScalar(sqlcomm);
                                        Type typ = lv_NewValue.GetType();

                                        if(typ == typeof(short) || typ == typeof(int) || typ == typeof(String) || typ == typeof(Decimal) || typ == typeof(DateTime))
                                            sNewValue = lv_NewValue.ToString().Trim();

                                        // Values longer than 100 characters are cut to 97 plus
                                        // "...", matching the limit Insert applies to old and new
                                        // values.
                                        if(sNewValue.Length > 100)
                                            sNewValue = sNewValue.Left(97) + "...";
                                    }
                                }
                                else
                                {
                                    if(sNewValue.Length > 100)
                                        sNewValue = sNewValue.Left(97) + "...";
                                }

                                //--INSERT INTO dbarch...
                                if(iResults == li_crows)
                                {
                                    // When the pre-read and updated counts agree, a column is
                                    // archived only if its ab_zmena entry at that index is true;
                                    // when they differ every column is archived. Insert still
                                    // skips pairs whose final texts are equal.
                                    if(ab_zmena[i])
                                        Insert(tableName, asl_col[i], asl_oldvalue[i], sNewValue, where, GetNameCallFunction());
                                }
                                else
                                    Insert(tableName, asl_col[i], asl_oldvalue[i], sNewValue, where, GetNameCallFunction());
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        throw new DBArchException("SQL: " + sql, e);
                    }

                    //--uložení do dbarch - end
                    return iResults;
                // Other commands and the listed tables run unchanged, with no audit row.
                default:
                    return SqlPrikaz.ExecuteNonQuery(comm);
            }
        }

        /// <summary>
        /// Prepares old values for storage and builds ab_zmena. When rows were found, a column gets
        /// a false flag if the old value equals the new value or its upper-case form, so old "ABC"
        /// with new "abc" counts as unchanged while old "abc" with new "ABC" does not. Several rows
        /// add a second flag per column from as_oldvaluemax. The method always returns true.
        /// </summary>
        private static bool PripravaHodnotKulozeniDoDBArch(int al_rows, List<string> as_col, ref List<string> as_val, ref List<string> as_oldvalue, ref List<string> as_oldvaluemax, List<Type> a_parmtype, out List<bool> ab_zmena)
        {
            ab_zmena = new List<bool>();

            if((al_rows > 0) && (as_oldvalue.Count > 0))
            {
                //--provedení ochran hodnot
                for(int i = 0; i < as_col.Count; i++)
                {
                    if((as_oldvalue.Count > i) && (as_val.Count > i) && (as_oldvalue[i].Equals(as_val[i]) || as_oldvalue[i].Equals(as_val[i].ToUpper())))
                        ab_zmena.Add(false);
                    else
                        ab_zmena.Add(true);

                    if(al_rows > 1)
                    {
                        if((as_oldvaluemax.Count > i) && (as_val.Count > i) && (as_oldvaluemax[i].Equals(as_val[i]) || as_oldvaluemax[i].Equals(as_val[i].ToUpper())))
                            ab_zmena.Add(false);
                        else
                            ab_zmena.Add(true);
                    }

                    // Runs after the comparison, so an old DBNull, held as "NULL", equals a new
                    // null or NULL and setting a null column to null is not flagged; the new value
                    // then becomes empty.
                    if(as_val[i].ToUpper().Equals("NULL"))
                        as_val[i] = string.Empty;
                }

                //--tady prepracuji hodnoty do takové podoby, která je/bude uložena do dbarch
                if(al_rows > 1)
                {
                    // For several rows, string and DateTime values are put in apostrophes and NULL
                    // is written in capitals, in both the min and the max list.
                    for(int i = 0; i < as_col.Count; i++)
                    {
                        if(as_oldvalue[i].ToUpper().Equals("NULL"))
                            as_oldvalue[i] = "NULL";
                        else if(a_parmtype[i].Equals(string.Empty.GetType()) || a_parmtype[i].Equals(DateTime.Now.GetType()))
                            as_oldvalue[i] = "'" + as_oldvalue[i] + "'";

                        if(as_oldvaluemax[i].ToUpper().Equals("NULL"))
                            as_oldvaluemax[i] = "NULL";
                        else if(a_parmtype[i].Equals(string.Empty.GetType()) || a_parmtype[i].Equals(DateTime.Now.GetType()))
                            as_oldvaluemax[i] = "'" + as_oldvaluemax[i] + "'";

                        // Equal min and max become a range such as "['A' - 'A']"; when the pair
                        // would exceed 86 characters, each part longer than 43 is cut to 39 plus
                        // "...'". In the other case entry 0 gets the brackets, cut to 86 plus
                        // "..." when it is over 89.
                        if(as_oldvalue[i] == as_oldvaluemax[i])
                        {
                            if(as_oldvalue[i].Length + as_oldvaluemax[i].Length > 86)
                            {
                                if(as_oldvalue[i].Length > 43)
                                    as_oldvalue[i] = as_oldvalue[i].Left(39) + "...'";
                                if(as_oldvaluemax[i].Length > 43)
                                    as_oldvaluemax[i] = as_oldvaluemax[i].Left(39) + "...'";
                            }

                            as_oldvalue[i] = "[" + as_oldvalue[i] + " - " + as_oldvaluemax[i] + "]";
                        }
                        else if(as_oldvalue[0].Length > 89)
                            as_oldvalue[0] = "[" + as_oldvalue[0].Left(86) + "...]";
                        else
                            as_oldvalue[0] = "[" + as_oldvalue[0].Left(89) + "]";
                    }
                }
                else
                {
                    // With one row, entry 0 longer than 100 characters is cut to 97 plus "...".
                    if(as_oldvalue[0].Length > 100)
                        as_oldvalue[0] = as_oldvalue[0].Left(97) + "...";
                }
            }
            else
            {
                // With no rows or no old values, one empty old value and one false flag are added,
                // whatever the column count.
                as_oldvalue.Add(string.Empty);
                ab_zmena.Add(false);
            }

            return true;
        }

        /// <summary>
        /// Counts rows matching the condition, reads the current values of the given columns and
        /// returns the count. With one row it selects the columns; with several it selects the min
        /// of each and then the max of each, so the result row has twice as many columns. Each
        /// value becomes text according to its runtime type, and that type is recorded; unknown
        /// types give empty text and a null type. With no matching rows the lists stay empty.
        /// </summary>
        private static int GetOldValue(string as_table, string as_where, List<string> as_col, out List<string> as_oldvalue, out List<string> as_oldvaluemax, out List<Type> a_parmtype)
        {
            int cols;

            string ls_where = string.Empty;
            as_oldvalue = new List<string>();
            as_oldvaluemax = new List<string>();
            a_parmtype = new List<Type>();

            DataTable l_rows = new DataTable();
            int pocet_radku;

            // The count decides the shape of the query and is returned even if the value query
            // yields no row.
            pocet_radku = GetRowCount(as_table, as_where);
            cols = as_col.Count;

            if(pocet_radku > 0)
            {
                ls_where = "SELECT ";

                if(pocet_radku == 1)
                {
                    for(int i = 0; i < as_col.Count; i++)
                    {
                        if(i > 0)
                            ls_where += ",";

                        ls_where += as_col[i];
                    }
                }
                else
                {
                    for(int i = 0; i < as_col.Count; i++)
                    {
                        if(i > 0)
                            ls_where += ",";

                        ls_where += "min(" + as_col[i] + ")";
                    }

                    for(int i = 0; i < as_col.Count; i++)
                        ls_where += ",max(" + as_col[i] + ")";
                }

                if(as_where.Length > 0)
                    ls_where += " FROM " + as_table + " WHERE " + as_where;
                else
                    ls_where += " FROM " + as_table;

                l_rows = SqlPrikaz.ExecuteCommand(ls_where);

                if(l_rows.Rows.Count > 0)
                {
                    for(int i = 0; i < cols; i++)
                    {
                        if(l_rows.Columns.Count > i)
                        {
                            // Types are taken from row 0, so with several rows they are the types
                            // of the min columns.
                            a_parmtype.Add(l_rows.Rows[0][i].GetType());
                            switch(l_rows.Rows[0][i].GetType().ToString())
                            {
                                case "System.String":
                                case "System.Double":
                                case "System.Single":
                                case "System.Int32":
                                case "System.Int64":
                                case "System.Int16":
                                    as_oldvalue.Add(l_rows.Rows[0][i].ToString().Trim());
                                    break;
                                case "System.Decimal":
                                {
                                    // Decimals go through SqlPrikaz.ValueToString so they read as
                                    // in SQL text; other numbers use ToString.
                                    as_oldvalue.Add(SqlPrikaz.ValueToString(l_rows.Rows[0][i]).Trim());
                                    break;
                                }
                                case "System.DateTime":
                                    // Dates keep only the day as yyyy-MM-dd, so a change in time
                                    // of day alone compares as equal.
                                    as_oldvalue.Add(((DateTime)l_rows.Rows[0][i]).ToString("yyyy-MM-dd").Trim());
                                    break;
                                case "System.DBNull":
                                    as_oldvalue.Add("NULL");
                                    break;
                                // Binary values are described by length only; 16 bytes give
                                // "Byte[16]".
                                case "System.Byte[]":
                                    as_oldvalue.Add(string.Format("Byte[{0}]", ((byte[])l_rows.Rows[0][i]).Length));
                                    break;
                                // The type added just above for this column is replaced by null.
                                default:
                                    a_parmtype[i] = null;
                                    as_oldvalue.Add(string.Empty);
                                    break;
                            }
                        }
                    }

                    // For several rows, as_oldvaluemax gets one entry per column under the same
                    // conversion rules, reading row 0 at index i.
                    if(pocet_radku > 1)
                    {
                        for(int i = 0; i < cols; i++)
                        {
                            if(l_rows.Columns.Count > i)
                            {
                                switch(l_rows.Rows[0][i].GetType().ToString())
                                {
                                    case "System.String":
                                    case "System.Double":
                                    case "System.Single":
                                    case "System.Int32":
                                    case "System.Int64":
                                    case "System.Int16":
                                    {
                                        as_oldvaluemax.Add(l_rows.Rows[0][i].ToString().Trim());
                                        break;
                                    }
                                    case "System.Decimal":
                                        as_oldvaluemax.Add(SqlPrikaz.ValueToString(l_rows.Rows[0][i]).Trim());
                                        break;
                                    case "System.DateTime":
                                    {
                                        as_oldvaluemax.Add(((DateTime)l_rows.Rows[0][i]).ToString("yyyy-MM-dd").Trim());
                                        break;
                                    }
                                    case "System.DBNull":
                                        as_oldvaluemax.Add("NULL");
                                        break;
                                    case "System.Byte[]":
                                        as_oldvaluemax.Add(string.Format("Byte[{0}]", ((byte[])l_rows.Rows[0][i]).Length));
                                        break;
                                    default:
                                        as_oldvaluemax.Add(string.Empty);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            return pocet_radku;
        }

        /// <summary>
        /// Returns count(*) for the table with the optional condition; an empty condition counts
        /// the whole table.
        /// </summary>
        private static int GetRowCount(string as_table, string as_where)
        {
            string ls_command = string.Empty;

            if(as_where.Length > 0)
                ls_command += "SELECT count(*) FROM " + as_table + " WHERE " + as_where;
            else
                ls_command += "SELECT count(*) FROM " + as_table;

            return SqlPrikaz.ExecuteScalarInt32(ls_command, 0);
        }

        /// <summary>
        /// Builds condition-style text from an INSERT's column and value lists: "col=value" joined
        /// by " and " for non-null values, then "col is null" for NULL values. Columns "a, b, c"
        /// with values "1, NULL, 'x'" give "a=1 and c='x' and b is null". A term that would push
        /// the text past ai_length is skipped, but later shorter terms may still be added;
        /// ai_length 0 means no limit, and the first term is always taken. The value list must have
        /// at least as many entries as the column list.
        /// </summary>
        private static string SeperateColGenInsert(string as_columns, string as_values, int ai_length = 200)
        {
            string ls_result = string.Empty;
            string ls_col, ls_cell;

            int j, l;

            List<string> asl_col = new List<string>();
            List<string> asl_val = new List<string>();

            // Column names are split on every comma without masking, unlike the values.
            string[] lr_Strings = as_columns.Split(',');

            foreach(string lr_string in lr_Strings)
                asl_col.Add(lr_string.Trim());

            //--nacitam hodnoty z řetězce as_values
            ls_cell = PrepareString(as_values, '-');
            j = 0;
            // Commas are found in the masked copy, which has the same length as as_values, so a
            // comma inside a quoted literal is not a split point, while the pieces are cut from
            // the original; "1, 'a,b'" gives 1 and 'a,b'.
            l = ls_cell.IndexOf(',');

            if(l != -1)
            {
                // Each pass adds the piece before the next comma; when no further comma exists the
                // rest is added and the loop ends. Commas inside function parentheses still split.
                while(l != 0)
                {
                    asl_val.Add(as_values.Substring(j, l - j).Trim());
                    j = l + 1;
                    l = ls_cell.IndexOf(',', j);

                    if(l == -1)
                    {
                        asl_val.Add(as_values.Substring(j).Trim());
                        break;
                    }
                }
            }
            else
                asl_val.Add(as_values);

            for(int i = 0; i < asl_col.Count; i++)
            {
                if(!asl_val[i].ToUpper().Equals("NULL"))
                {
                    ls_col = asl_col[i] + "=" + asl_val[i];

                    if(ls_result.Equals(""))
                        ls_result = ls_col;
                    else
                    {
                        if((ls_result + " and " + ls_col).Length <= ai_length || ai_length == 0)
                            ls_result += " and " + ls_col;
                    }
                }
            }

            for(int i = 0; i < asl_col.Count; i++)
            {
                if(asl_val[i].ToUpper().Equals("NULL"))
                {
                    string ls_1 = asl_col[i] + " is null";
                    if(ls_result.Equals(""))
                        ls_result = ls_1;
                    else
                    {
                        string ls_2 = " and " + ls_1;

                        if(ls_result.Length + ls_2.Length <= ai_length || ai_length == 0)
                            ls_result += ls_2;
                    }
                }
            }

            return ls_result;
        }

        /// <summary>
        /// Splits an UPDATE SET list into column names and values. Top-level commas separate
        /// entries; commas inside quotes are masked, and those inside parentheses are skipped with
        /// NajdiPravouZavorku. Each entry is cut at its first "="; a "(SELECT ...)" value loses its
        /// outer parentheses, and with ab_suppress_quotes a value wrapped in ' or " loses them. "a
        /// = 'abc', b = (SELECT max(x) FROM t)" gives columns a and b with values abc and SELECT
        /// max(x) FROM t. Always returns true.
        /// </summary>
        private static bool SeperateColGenUpdate(string as_zdroj, out List<string> asl_col, out List<string> asl_val, bool ab_suppress_quotes)
        {
            asl_col = new List<string>();
            asl_val = new List<string>();

            //--nacitam sloupce a hodnoty z řetězce as_zdroj

            string ls_cell = PrepareString(as_zdroj, '-');
            int b = 0;

            // Positions in the masked copy match the original, so pieces are cut from as_zdroj at
            // the same indexes.
            for(int i = 0; i < ls_cell.Length; i++)
            {
                if(ls_cell[i] == ',')
                {
                    asl_val.Add(as_zdroj.Substring(b, i - b).Trim());
                    b = i + 1;
                }
                else if(ls_cell[i] == '(')
                    i = NajdiPravouZavorku(ls_cell, i);
            }

            // Whatever follows the last top-level comma is the final piece, so a list with no
            // comma yields one piece.
            asl_val.Add(as_zdroj.Substring(b).Trim());

            for(int i = 0; i < asl_val.Count; i++)
            {
                // Only the first "=" splits, so a value containing "=", such as a comparison
                // inside a subquery, stays whole.
                int l = asl_val[i].IndexOf('=');
                asl_col.Add(asl_val[i].Left(l).Trim());
                asl_col[i] = asl_col[i].Trim('\t'); //--extra osetreni - samostatne - mozna nekde vznikaji tabulatory v nazvu

                //--pokud jsou asl_val values v ()zavorkach, tak je odstranim
                asl_val[i] = asl_val[i].Substring(l + 1);
                asl_val[i] = asl_val[i].Trim('\t').Trim();

                // Parentheses are removed only around a subquery; "(1+2)" keeps them.
                if(asl_val[i].Left(1).Equals("(") && asl_val[i].Right(1).Equals(")"))
                    if(asl_val[i].Substring(1).Trim().Left(6).ToUpper().Equals("SELECT"))
                        asl_val[i] = asl_val[i].Substring(1, asl_val[i].Length - 2).Trim();

                if(ab_suppress_quotes)
                {
                    //--odstranim pro pripad znaku 'hodnota'
                    if((asl_val[i].Left(1).Equals("'") && asl_val[i].Right(1).Equals("'")) || (asl_val[i].Left(1).Equals("\"") && asl_val[i].Right(1).Equals("\"")))
                        asl_val[i] = asl_val[i].Substring(1, asl_val[i].Length - 2);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the parenthesis that closes the one at pos, counting nesting: in
        /// "f(a,(b)),c" from pos 1 it returns 7. The last character is never examined, and when no
        /// match is found the last index is returned; this also covers a closing parenthesis in the
        /// final position and lets the caller's loop end.
        /// </summary>
        private static int NajdiPravouZavorku(string ls_value, int pos)
        {
            int ls = 0, rs = 0;
            int length = ls_value.Length - 1;

            for(int i = pos; i < length; i++)
            {
                if(ls_value[i] == ')')
                {
                    rs++;

                    if(rs == ls)
                        return i;
                }
                else if(ls_value[i] == '(')
                    ls++;
            }

            return length;
        }

        /// <summary>
        /// Splits a DELETE, UPDATE or INSERT statement into command, table, value part, column list
        /// and condition. The command is the first six characters in upper case; any other command
        /// returns false with only that set. Keywords are searched in an upper-case copy while the
        /// pieces are cut from the original text, so identifiers and literals keep their case.
        /// </summary>
        private static bool ParsovaniSQLCommand(string as_sqlComm, out string as_command, out string as_table, out string as_values, out string as_columns, out string as_where)
        {
            as_table = string.Empty;
            as_values = string.Empty;
            as_columns = string.Empty;
            as_where = string.Empty;
            string ls_sql = as_sqlComm.Trim();

            as_command = ls_sql.Left(6).ToUpper();

            int ls_where;

            //--mazani
            if(as_command == "DELETE")
            {
                string ls_prom = ls_sql.ToUpper();

                // For "DELETE FROM t WHERE a=1", FROM is at 7 and WHERE at 14, giving table "t"
                // and condition "a=1"; without a top-level WHERE everything after FROM is the
                // table. FROM is its first occurrence in the text.
                int ls_from = ls_prom.IndexOf("FROM");
                ls_where = ls_prom.LastIndexOfWhere();

                if(ls_from > -1)
                {
                    if(ls_where > -1)
                    {
                        as_table = ls_sql.Substring(ls_from + 5, ls_where - ls_from - 6).Trim();
                        as_where = ls_sql.Substring(ls_where + 6).Trim();
                    }
                    else
                        as_table = ls_sql.Substring(ls_from + 5).Trim();
                }
            }
            //--updatovani
            else if(as_command == "UPDATE")
            {
                string ls_prom = ls_sql.ToUpper();
                // ls_set points at the S of " SET ", so "UPDATE t SET a=1 WHERE id=2" gives ls_set
                // 9, table Substring(7, 1) "t", values "a=1" starting at 13, and condition "id=2".
                int ls_set = ls_prom.IndexOf(" SET ") + 1;
                ls_where = ls_prom.LastIndexOfWhere();

                if(ls_set > -1)
                {
                    if(ls_where != -1)
                    {
                        //--kontrola, jestli předcházející část pred where neobsahuje otevřené a neuzavřené závorky
                        int i13 = ls_sql.ToUpper().Substring(ls_where).Count(x => x == '(');
                        // LastIndexOfWhere returns at once when the text has only one WHERE, even
                        // if it is inside a subquery. If the parentheses after the WHERE found do
                        // not balance, it lies inside the SET list, so earlier candidates are
                        // tried; with none left the statement has no condition. "UPDATE t SET
                        // a=(SELECT x FROM u WHERE k=1)" therefore ends with an empty condition.
                        int i14 = ls_sql.ToUpper().Substring(ls_where).Count(x => x == ')');

                        if(i13 != i14)
                        {
                            int i15 = ls_where;

                            while(i15 > 0)
                            {
                                i15 = ls_prom.LastIndexOfWhere(i15);

                                if(i15 == -1)
                                {
                                    ls_where = -1;
                                    break;
                                }

                                int j11 = ls_prom.Substring(i15).Count(x => x == '(');
                                int j12 = ls_prom.Substring(i15).Count(x => x == ')');

                                if(j11 == j12)
                                {
                                    ls_where = i15;
                                    break;
                                }
                            }
                        }
                    }

                    as_table = ls_sql.Substring(7, ls_set - 8).Trim();

                    if(ls_where == -1)
                        as_values = ls_sql.Substring(ls_set + 4).Trim();
                    else
                    {
                        as_values = ls_sql.Substring(ls_set + 4, ls_where - ls_set - 5).Trim();
                        as_where = ls_sql.Substring(ls_where + 5).Trim();
                    }
                }
            }
            //--vkladani
            else if(as_command == "INSERT")
            {
                string ls_prom = ls_sql.ToUpper();
                int ls_into, ls_values, ls_select;
                // INTO, VALUES and SELECT are first occurrences anywhere in the text, so a SELECT
                // inside a VALUES list or a literal also leads to the INSERT ... SELECT branch.
                ls_into = ls_prom.IndexOf("INTO");
                ls_values = ls_prom.IndexOf("VALUES");
                ls_select = ls_prom.IndexOf("SELECT");

                if(ls_select != -1)
                {
                    int posA = ls_sql.IndexOf('(');
                    int posZ = ls_sql.IndexOf(')');

                    // A column list is taken only when the first "(" comes before SELECT;
                    // otherwise the table name runs up to SELECT and the value part is everything
                    // from SELECT on.
                    if(posA == -1 || posA > ls_select)
                        posA = ls_select;
                    else
                        as_columns = ls_sql.Substring(posA + 1, posZ - posA - 1).Trim();

                    as_table = ls_sql.Substring(ls_into + 5, posA - ls_into - 5).Trim();
                    as_values = ls_sql.Substring(ls_select).Trim();
                }
                else if(ls_values != -1)
                {
                    int posA = ls_sql.IndexOf('(');
                    int posZ = ls_sql.IndexOf(')');

                    // For INSERT ... VALUES, a "(" before VALUES opens the column list, and the
                    // first ")" closes it.
                    if(posA < ls_values)
                    {
                        as_columns = ls_sql.Substring(posA + 1, posZ - posA - 1).Trim();
                        as_table = ls_sql.Substring(ls_into + 5, posA - ls_into - 5).Trim();
                    }
                    else
                        as_table = ls_sql.Substring(ls_into + 5, ls_values - ls_into - 5).Trim();

                    // The value list starts at the first "(" after VALUES and, through the loop
                    // below, ends at the last ")" in the statement, so "VALUES (1, ROUND(2.5, 0))"
                    // yields "1, ROUND(2.5, 0)".
                    posA = ls_sql.IndexOf('(', ls_values);
                    posZ = ls_sql.IndexOf(')', ls_values);

                    //--pokud za prvni zavorkou (uzavirajici muze existovat dalsi uzaviraci zavorka [použití funkce (CONVERT(DATE, ?, 104))]
                    int posZ2 = ls_sql.IndexOf(')', posZ + 1);

                    if(posZ2 != -1)
                    {
                        while(posZ2 > posZ)
                        {
                            posZ = posZ2;
                            posZ2 = ls_sql.IndexOf(')', posZ + 1);
                        }
                    }

                    as_values = ls_sql.Substring(posA + 1, posZ - posA - 1).Trim();
                }
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Returns a copy of the same length in which every character between a pair of apostrophes
        /// is replaced by znak and the apostrophes are kept, so "a='x,y'" becomes "a='---'". A
        /// doubled apostrophe toggles twice, so the text in 'it''s' is still masked. Callers rely
        /// on the equal length to apply positions found in the copy to the original.
        /// </summary>
        public static string PrepareString(string sqlComm, char znak = '-')
        {
            //--zde nahrazuje vše mezi apostrofy pomlckou (kvůli parsovani textového pole)
            bool pr = false;
            var hh = new StringBuilder();

            for(int i = 0; i < sqlComm.Length; i++)
            {
                if(sqlComm[i].Equals('\''))
                {
                    pr = !pr;
                    hh.Append(sqlComm[i]);
                }
                else
                    hh.Append(pr ? znak : sqlComm[i]);
            }

            return hh.ToString();
        }

        /// <summary>
        /// Finds the last WHERE at the top level of the statement and returns its index, or -1.
        /// Quoted text is masked first, so a WHERE inside a literal is never found. startIndex
        /// limits the search to text before that position.
        /// </summary>
        private static int LastIndexOfWhere(this string str, int startIndex = -1)
        {
            if(string.IsNullOrEmpty(str))
                return -1;

            string ls_prom = PrepareString(str).ToUpper();
            int ls_where;

            if(startIndex == -1)
                ls_where = ls_prom.LastIndexOf("WHERE");
            else
                ls_where = ls_prom.LastIndexOf("WHERE", startIndex);

            // A single WHERE, or none, is returned straight away without the balance checks below.
            if(ls_prom.IndexOf("WHERE") == ls_where) return ls_where;

            // A candidate is accepted when the apostrophe counts on both sides pass IsEven and the
            // parentheses before it and after it each balance. This holds for the outer WHERE of
            // "UPDATE t SET a=(SELECT x FROM u WHERE k=1) WHERE id=2" but not for the inner one.
            while(ls_where >= 0)
            {
                int i1 = ls_prom.Substring(0, ls_where).Count(x => x == '\'');
                int i2 = ls_prom.Substring(ls_where).Count(x => x == '\'');
                int i3 = ls_prom.Substring(0, ls_where).Count(x => x == '(');
                int i4 = ls_prom.Substring(0, ls_where).Count(x => x == ')');
                int i5 = ls_prom.Substring(ls_where).Count(x => x == ')');
                int i6 = ls_prom.Substring(ls_where).Count(x => x == '(');

                if(i1.IsEven() && i2.IsEven() && i3 == i4 && i6 == i5)
                    return ls_where;

                // The next search ends before the current match; below index 5 no earlier WHERE
                // can fit, so the search stops.
                ls_where = ls_where >= 5 ? ls_prom.LastIndexOf("WHERE", ls_where - 5) : -1;
            }

            return -1;
        }

        #endregion

        #region modul

        /// <summary>
        /// Returns "file/method" for the first stack frame outside SqlPrikaz.cs, DBArch.cs and
        /// ObjSetting.cs, naming the code that triggered the archived change. File names need debug
        /// symbols; without them GetFileName gives null, the frame is not excluded, and the result
        /// is "/" followed by the nearest caller's method name. If every frame is excluded, the
        /// fixed fallback text is returned.
        /// </summary>
        public static string GetNameCallFunction()
        {
            string ls_1 = "";
            string[] asl_1 = new string[] {"SqlPrikaz.cs", "DBArch.cs", "ObjSetting.cs"};
            // Skips this method's own frame; true requests file and line information.
            StackTrace lr_track = new StackTrace(1, true);
            StackFrame[] asl_track = lr_track.GetFrames();

            foreach(StackFrame lr_frame in asl_track)
            {
                ls_1 = Path.GetFileName(lr_frame.GetFileName());

                if(!asl_1.Contains(ls_1))
                    return ls_1 + "/" + lr_frame.GetMethod().Name;
            }

            return "chyba_pri_hledani_volajici_funkce";
        }

        /// <summary>
        /// Builds a string of length characters picked from the letter, accented letter and digit
        /// set; it is not derived from any input, and 0 gives an empty string.
        /// </summary>
        public static string RandomString(int length)
        {
            var random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzĚŠČŘŽÝÁÍÉěščřžýáíé0123456789";

            return new string(Enumerable.Repeat(chars, length)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        #endregion

        #region vedlejší

        /// <summary>
        /// Formats the dates with Globals.Db.SetDateTime and records them as text through the
        /// string overload; null stays null.
        /// </summary>
        public static long Insert(string as_tabulka, string as_sloupec, DateTime? as_stara, DateTime? as_nova, string as_podminka, string as_popis)
        {
            return Insert(as_tabulka, as_sloupec, as_stara == null ? null : Globals.Db.SetDateTime(as_stara.Value), as_nova == null ? null : Globals.Db.SetDateTime(as_nova.Value), as_podminka, as_popis);
        }

        /// <summary>
        /// Records long values as their decimal text; two nulls compare as equal there and return
        /// -1.
        /// </summary>
        public static long Insert(string as_tabulka, string as_sloupec, long? as_stara, long? as_nova, string as_podminka, string as_popis)
        {
            return Insert(as_tabulka, as_sloupec, as_stara == null ? null : as_stara.ToString(), as_nova == null ? null : as_nova.ToString(), as_podminka, as_popis);
        }

        /// <summary>
        /// Uses Globals.User as the user; ArchZmenu uses this form for inserts.
        /// </summary>
        public static long Insert(string as_druh_zmeny, string as_tabulka, string as_podminka, string as_popis)
        {
            return Insert(as_druh_zmeny, as_tabulka, as_podminka, as_popis, Globals.User);
        }

        #endregion

        #region statistika

        /// <summary>
        /// Counts page views per page and period in statistiky_pouziti. The page name is the file
        /// part of the current request path, and the listed main pages are not counted. An existing
        /// row for this period and page is raised by one; a missing row is inserted with 1. Every
        /// error, including a call with no HttpContext, is swallowed, so counting never stops the
        /// caller.
        /// </summary>
        public static void AktualizujStatistiku()
        {
            try
            {
                string ls_html = Path.GetFileName(HttpContext.Current.Request.Url.AbsolutePath);

                if(!(new string[] {"Default.aspx", "MainZamestnanec.aspx", "MainSestavy.aspx", "MainPis.aspx", "MainManazer.aspx", "MainDochazka.aspx", "MainZakSpec.aspx", "MainNastaveni.aspx", "terminal.aspx"}.Contains(ls_html)))
                {
                    IDataReader lr2 = null;
                    string ls_1 = null;
                    int? li_2 = null;

                    try
                    {
                        // The period is DateTimeExtensions.PrvniDen of the current time, and the
                        // same expression is used in the lookup and in both writes.
                        lr2 = SqlPrikaz.ExecuteReader("Select * from statistiky_pouziti where obdobi = " + SqlPrikaz.ValueToString(DateTimeExtensions.PrvniDen(DateTime.Now)) + " and polozka = " + SqlPrikaz.ValueToString(ls_html));

                        if(lr2.Read())
                        {
                            GetNullOrData.GetDateTime(lr2, "obdobi");
                            ls_1 = GetNullOrData.GetString(lr2, "polozka");
                            li_2 = GetNullOrData.GetInt32(lr2, "hodnota");
                        }
                    }
                    finally
                    {
                        // The reader is closed before the INSERT or UPDATE runs.
                        if(lr2 != null)
                        {
                            lr2.Close();
                            lr2.Dispose();
                        }
                    }

                    // ls_1 stays null when no row was read; a null hodnota in a found row starts
                    // again at 1.
                    if(ls_1 == null)
                        SqlPrikaz.ExecuteNonQuery("INSERT INTO statistiky_pouziti (obdobi, polozka, hodnota) VALUES (" + SqlPrikaz.ValueToString(DateTimeExtensions.PrvniDen(DateTime.Now)) + "," + SqlPrikaz.ValueToString(ls_html) + "," + SqlPrikaz.ValueToString(1) + ")");
                    else
                        SqlPrikaz.ExecuteNonQuery("UPDATE statistiky_pouziti SET hodnota = " + SqlPrikaz.ValueToString(li_2 != null ? li_2 + 1 : 1) + " WHERE polozka = " + SqlPrikaz.ValueToString(ls_1) + " and obdobi = " + SqlPrikaz.ValueToString(DateTimeExtensions.PrvniDen(DateTime.Now)));
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
