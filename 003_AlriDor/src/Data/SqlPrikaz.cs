/*
 * Builds SQL text, binds ParametryPrikazu values and runs commands against Globals.Db for the
 * SqlClient, OracleClient, Odbc and Informix platforms. String entry points pass the text through
 * InputChecker.UpravaSqlPrikazu and GetSqlStringCommand. The DbCommand cores then call
 * _addParameters to rewrite @name placeholders for the platform, open a fresh connection through
 * ConnectionPrepareAndOpen, execute, and copy output values back with _readParameters. Archived
 * non-queries go to DBArch.ArchZmenu instead, and an enabled BraneVioListener routes execution
 * through _logujPrikazStart for tracing. Around these sit literal formatters, DataTable
 * post-processing, serial-id inserts, INFO_BLOB wrappers and a per-session transaction kept in the
 * DbTrans session variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Windows.Forms;

using AlriDor.Diagnostics;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.Extensions;
using AlriDor.Security;
using AlriDor.Prava;
using AlriDor.Exceptions;
using System.Configuration;
using AlriDor.InfoBlob;

namespace AlriDor.Data
{

    /// <summary>
    /// Declares no fields; every member is static. Shared state lives in the DbTrans session
    /// variable and in Globals, so all callers in one session see the same transaction.
    /// </summary>
    public class SqlPrikaz {
        /// <summary>
        /// Has the same shape as _logujPrikaz, so that method can be attached wherever a handler of
        /// this type is expected.
        /// </summary>
        public delegate void ExecPrikazEventHandler(object sender, SqlPrikazEventArgs e);

        #region funkce pro úpravu SQL příkazů

        public static string AddInParametr(string sqlComm, string name, DbType typ, object val)
        {
            // A null command comes back as null before the name is checked, so a null name only
            // throws when there is text to change.
            if (sqlComm == null)
            {
                return sqlComm;
            }
            if (name == null)
            {
                throw new ArgumentNullException("nazev");
            }
            // Callers pass the bare name; the @ prefix is added here, as _addParameters expects it
            // in command text.
            name = "@" + name;
            // This is a plain substring test on the prefixed name.
            if (!sqlComm.Contains(name))
            {
                return sqlComm;
            }
            string retVal = sqlComm;
            // A null value cannot be compared with =, so comparisons against the placeholder are
            // rewritten first and any remaining occurrences become the bare keyword NULL.
            if (val == null)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("\\s*(=|<>)\\s*" + name + "\\s*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Match positions found in the string returned by DBArch.PrepareString are used to
                // cut retVal, so that string must keep the same length and character positions as
                // the original.
                System.Text.RegularExpressions.MatchCollection mats = r.Matches(DBArch.PrepareString(retVal, '-'));
                string res = string.Empty;
                // Only the last "where" counts. A value of 0 or -1 (keyword at the very start, or
                // absent) sends every match to the "= NULL" branch.
                int lastIndexOfWhere = DBArch.PrepareString(retVal, '-').ToLower().LastIndexOf("where");
                int pos = 0;
                foreach (System.Text.RegularExpressions.Match mat in mats)
                {
                    // Copies the text between the previous match and this one unchanged; the regex
                    // itself swallows the whitespace around the operator.
                    res += retVal.Substring(pos, mat.Index - pos);
                    // Example with val null: "UPDATE t SET a = @x WHERE b = @x" becomes "UPDATE t
                    // SET a = NULL WHERE b IS NULL ". The first match lies before WHERE and stays
                    // an assignment; the second lies after it and becomes a null test.
                    if (lastIndexOfWhere > 0 && mat.Index > lastIndexOfWhere)
                    {
                        if (mat.Value.Contains("<>"))
                        {
                            res += " IS NOT NULL ";
                        }
                        else
                        {
                            res += " IS NULL ";
                        }
                    }
                    else
                    {
                        res += " = NULL ";
                    }
                    // Moves past the whole match, including the surrounding whitespace, so the
                    // next copy starts after it.
                    pos = mat.Index + mat.Length;
                }
                // Appends whatever follows the last match; when the last match ends the text this
                // adds an empty string.
                if (pos <= retVal.Length)
                {
                    res += retVal.Substring(pos);
                }
                retVal = res;
                // Occurrences not preceded by = or <>, such as function arguments, become plain
                // NULL.
                retVal = retVal.Replace(name, "NULL");
            }
            else
            {
                switch (typ)
                {
                    case DbType.DateTime:
                        // DateTimeToString adds the quotes and picks the platform date format.
                        retVal = sqlComm.Replace(name, DateTimeToString(Convert.ToDateTime(val)));
                        break;
                    case DbType.Decimal:
                        // DecimalToDbString writes a dot as the decimal separator whatever the
                        // current culture.
                        retVal = sqlComm.Replace(name, DecimalToDbString(Convert.ToDecimal(val)));
                        break;
                    default:
                        // Strings are collapsed and then re-escaped, so "O'Neil" and the already
                        // escaped "O''Neil" both end up as 'O''Neil'.
                        if (typ == DbType.String)
                        {
                            string st = val.ToString();
                            // Repeats until no doubled apostrophe is left, so a run of four
                            // apostrophes shrinks to one before escaping.
                            while (st.IndexOf("''") > -1)
                            {
                                st = st.Replace("''", "'");
                            }
                            st = st.Replace("'", "''");
                            retVal = sqlComm.Replace(name, "'" + st + "'");
                        }
                        else
                        {
                            // Any other type is inserted unquoted through its ToString().
                            retVal = sqlComm.Replace(name, val.ToString());
                        }
                        break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Unlike the string overload, nothing is inlined: the value is queued and _addParameters
        /// binds it when the command runs.
        /// </summary>
        public static void AddInParametr(ParametryPrikazu parms, string name, DbType typ, object val)
        {
            parms.Add(new VelmeZo(name, typ, val));
        }
        public static int OptimalizacePravPocet
        {
            get
            {
                return 30;
            }
        }
        /// <summary>
        /// Convenience form that discards the isolation level name.
        /// </summary>
        public static bool IsDbTransaction()
        {
            string isolation = "";
            return IsDbTransaction(ref isolation);
        }
        /// <summary>
        /// Decides whether _addParameters sends DateTime parameters as strings built by
        /// Globals.Db.SetDateTime with type String.
        /// </summary>
        public static bool DateTimeIsChar10
        {
            get
            {
                string platforma = DbPlatforma.GetPlatformaString();
                // Informix and Odbc never convert and OracleClient always converts; every other
                // platform string falls through to the MSSQLDATETIME setting.
                switch (platforma)
                {
                    case "Informix":
                    case "Odbc":
                        return false;
                    case "OracleClient":
                        return true;
                    default:
                        {
                            string retval = Parametr_cti.Get("MSSQLDATETIME");
                            // Traced outcomes: setting "n" breaks out and returns true, an empty
                            // setting returns true, and any other value returns false.
                            if (!retval.Equals("n"))
                            {
                                return String.IsNullOrEmpty(retval);
                            }
                            else
                            {
                                break;
                            }
                        }
                }
                return true;
            }
        }
        /// <summary>
        ///vraci true pokud je nasatveno IsolationLevel v app.config.
        /// </summary>
        /// <returns>true pokud je nasatveno IsolationLevel v app.config</returns>
        public static bool IsDbTransaction(ref string isolation)
        {

            // Any non-blank value counts as enabled, including names BeginTransaction does not
            // recognise; those map to IsolationLevel.Unspecified.
            isolation = AppConfiguration.GetAppSetting<string>("IsolationLevel", string.Empty);
            isolation = isolation.Trim();
            return isolation.Length > 0;
        }
        /// <summary>
        /// Every InsertWithSerial overload ends in the DbCommand-and-ref variant, which draws the
        /// id and runs the insert.
        /// </summary>
        public static int InsertWithSerial(string sql, string tabulka, string serCol, bool dbarch = true, ParametryPrikazu parametry = null)
        {
            // A null collection is replaced so the ref overload always gets a usable instance.
            parametry = parametry == null ? new ParametryPrikazu() : parametry;
            return InsertWithSerial(sql, tabulka, serCol, ref parametry, dbarch);
        }
        public static int InsertWithSerial(string sql, string tabulka, string serCol, ref ParametryPrikazu parametry, bool dbarch = true)
        {
            return InsertWithSerial(Globals.Db.GetSqlStringCommand(sql), tabulka, serCol, ref parametry, dbarch);
        }

        /// <summary>
        /// Both table and column names are joined with ';'; NextVal splits them again and takes the
        /// largest id across both pairs.
        /// </summary>
        public static int InsertWithSerial(string sql, string tabulka, string serCol, string tabulka2, string serCol2, bool dbarch = true)
        {
            return InsertWithSerial(sql, tabulka + ";" + tabulka2, serCol + ";" + serCol2, dbarch);
        }
        public static int InsertWithSerial(string sql, string tabulka, string serCol, string tabulka2, string serCol2, ref ParametryPrikazu parametry, bool dbarch = true)
        {
            return InsertWithSerial(sql, tabulka + ";" + tabulka2, serCol + ";" + serCol2, ref parametry, dbarch);
        }

        /// <summary>
        /// Starts with an empty parameter collection, so only the {0} placeholder in the command
        /// text is filled in.
        /// </summary>
        public static int InsertWithSerial(DbCommand com, string tabulka, string serCol, bool dbarch = true)
        {
            ParametryPrikazu parametry = new ParametryPrikazu();
            return InsertWithSerial(com, tabulka, serCol, ref parametry, dbarch);
        }

        /// <summary>
        /// vrací další id sekvence nebo serial col
        /// </summary>
        public static int NextVal(string tabulka, string serCol, int numRows = 1, bool dbarch = false)
        {
            // A ';' after the first character marks a list of tables. serCol must split into at
            // least as many entries as tabulka, or the indexing throws.
            if (tabulka.IndexOf(";") > 0)
            {
                string[] tabulky = tabulka.Split(';');
                string[] serCols = serCol.Split(';');
                int result = 0;
                // Each pair is served by its database sequence when Sequence.SequenceExists
                // reports one, otherwise by SerCols2. Example: pairs yielding 12 and 40 return 40.
                for (int i = 0; i < tabulky.Length; i++)
                {
                    int id_pom;
                    if (Sequence.SequenceExists(tabulky[i], serCols[i]))
                    {
                        id_pom = Sequence.NextVal(tabulky[i], serCols[i], numRows);
                    }
                    else
                    {
                        id_pom = SerCols2.NextVal(tabulky[i], serCols[i], numRows, dbarch);
                    }
                    if (id_pom > result)
                    {
                        result = id_pom;
                    }
                }
                return result;
            }
            else
            {
                // Same sequence-or-SerCols2 choice for a single table.
                if (Sequence.SequenceExists(tabulka, serCol))
                {
                    return Sequence.NextVal(tabulka, serCol, numRows);
                }
                else
                {
                    return SerCols2.NextVal(tabulka, serCol, numRows, dbarch);
                }
            }
        }

        /// <summary>
        /// Inserts a row whose key is a freshly drawn serial. The command text carries a {0}
        /// placeholder for the id, and the id actually used is returned, or 0 when none could be
        /// obtained.
        /// </summary>
        public static int InsertWithSerial(DbCommand com, string tabulka, string serCol, ref ParametryPrikazu parametry, bool dbarch = true)
        {
            // Limits retries after failed executions: failures one to fifteen loop again, and the
            // sixteenth is rethrown, so at most sixteen attempts run.
            int DbMaxRetryCount = 15;
            int retryCount = 0;
            int id;
            
                int pocitadloSerialu = 1;
                while (true)
                {
                    // pocitadloSerialu stays 1, so each pass reserves one value.
                    id = NextVal(tabulka, serCol, pocitadloSerialu, dbarch);
                    // An id below 1 triggers SerCols2.Serial_Reset and one more draw; if that
                    // still fails the id is forced to 0 and the loop ends without executing
                    // anything.
                    if (id < 1)
                    {
                        SerCols2.Serial_Reset(tabulka, serCol, dbarch);
                        id = NextVal(tabulka, serCol, pocitadloSerialu, dbarch);
                        if (id < 1)
                        {
                            id = 0;
                        }
                    }

                    if (id > 0)
                    {
                        // Puts the id in place of every {0} in the command text; the command
                        // object itself is updated.
                        string newSql = com.CommandText.Replace("{0}", id.ToString());
                        com.CommandText = newSql;
                        try
                        {
                            // Runs through the archiving-aware ExecuteNonQuery, so dbarch decides
                            // whether DBArch records the insert.
                            ExecuteNonQuery(com, ref parametry, dbarch);
                            break;
                        }
                        catch (DBArchException dbaEx)
                        {
                            // Archiving failures are not retried; the id is attached to the
                            // exception so the caller can see which serial was consumed.
                            dbaEx.SerialID = id;
                            throw;
                        }
                        catch (Exception)
                        {
                            // Any other failure counts as one retry and loops back to NextVal for
                            // another id.
                            retryCount++;
                            if (retryCount > DbMaxRetryCount)
                            {
                                throw;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                
            // Returns the id that was written, or 0 when no positive id could be drawn.
            return id;
            
        }

        /// <summary>
        /// Funkce zajistuje spravny beh metody <code>DbCommand.ExecuteNonQuery()</code> stejne jako u <code>ExecuteNonQuery(string)</code>
        /// Navic umoznuje FORCE ARCHIVACE, tedy ulozi se do tabulky archivace puvodni hodnota parametru ve sloupci old_value stejne jako pokud byto UPDATE nebo DELETE
        /// a pote se spousti defaultni <code>ExecuteNonQuery(DbCommand)</code>
        /// </summary>
        /// <param name="comm">konkretni dynamicky DbCommand</param>
        /// <returns>pocet provedenych zmen</returns>
        public static int ExecuteNonQuery(DbCommand comm, bool dbarch = true)
        {
            ParametryPrikazu parametry = new ParametryPrikazu();
            return ExecuteNonQuery(comm, ref parametry, dbarch);
        }

        /// <summary>
        /// Defaultni <code>ExecuteNonQuery(DbCommand)</code>: provede prikaz bez archivace; vola ho DBArch, ktery zmenu archivuje sam.
        /// </summary>
        public static int ExecuteNonQuery(DbCommand comm)
        {
            // With exactly one argument C# prefers this overload over the one with an optional
            // dbarch, so single-argument calls never archive.
            return ExecuteNonQuery(comm, false);
        }

        /// <summary>
        /// Core non-query. Parameters are bound first; then the command runs directly when dbarch
        /// is false or the VypnoutArchivaci setting is true, and otherwise DBArch.ArchZmenu runs
        /// it. Both paths copy output parameters back.
        /// </summary>
        public static int ExecuteNonQuery(DbCommand comm, ref ParametryPrikazu parametry, bool dbarch = true)
        {
            // Binding rewrites the command text before either path, so DBArch receives a command
            // already in the platform's parameter syntax.
            _addParameters(ref comm, parametry);
            int pocetZmen = 0;
            // VypnoutArchivaci disables archiving globally, even for callers that pass dbarch
            // true.
            if (!dbarch || AppConfiguration.GetAppSetting<bool>("VypnoutArchivaci", false))
            {
                try
                {
                    // With tracing on, _logujPrikazStart executes the command itself and returns
                    // the affected count boxed as an int.
                    if (BraneVioListener.IsEnabled())
                    {
                        pocetZmen = (int)_logujPrikazStart(comm, SqlPrikaz.SqlCommandType.NonQuery);
                    }
                    else
                    {
                        // Each call opens its own connection and disposes it afterwards;
                        // ConnectionPrepareAndOpen joins the command to the session transaction
                        // when one exists.
                        using (DbConnection conn = Globals.Db.CreateConnection())
                        {
                            ConnectionPrepareAndOpen(conn, comm);
                            pocetZmen = comm.ExecuteNonQuery();
                        }
                    }
                    
                    // Output and return values are copied back only after a successful run; on an
                    // exception the caller's collection keeps its input values.
                    _readParameters(comm, ref parametry);
                    return pocetZmen;
                }
                catch (Exception x)
                {
                    // Web apps get a message with the SQL text only, desktop apps also get the
                    // exception type and message; both keep the original as InnerException.
                    if (Globals.IsWebApp())
                    {
                        throw new Exception("Při zpracování sql příkazu:'" + comm.CommandText + "' nastala chyba.", x);
                    }
                    else
                    {
                        throw new Exception("Nastala chyba " + x.GetType()?.ToString() + ": " + x.Message + " při zpracování sql příkazu:'" + comm.CommandText + "'", x);
                    }
                }
            }
            else
            {
                // The archiving path returns whatever count DBArch.ArchZmenu reports and still
                // copies back output parameters.
                pocetZmen = DBArch.ArchZmenu(comm);
                _readParameters(comm, ref parametry);
                return pocetZmen;
            }
        }

        /// <summary>
        /// Returns the application name to put in the connection string: the AppName of the MSSQL
        /// stepping session while it runs, otherwise an empty string.
        /// </summary>
        public static string GetSqlApplicationName()
        {
            if (BraneVioListener.IsEnabled())
            {
                BraneVio.WriteLine("GetSqlApplicationName start");
            }

            // The null-conditional chain treats a missing session object the same as one that is
            // not running.
            if (Globals.MSSQLKrokovaniSeance?.Running ?? false)
            {
                BraneVio.WriteLine($"Globals.MSSQLKrokovaniSeance?.Running: {Globals.MSSQLKrokovaniSeance?.Running ?? false}");
                return Globals.MSSQLKrokovaniSeance?.AppName ?? string.Empty;
            }

            if (BraneVioListener.IsEnabled())
            {
                BraneVio.WriteLine("GetSqlApplicationName end");
            }

            return string.Empty;
        }

        /// <summary>
        /// Wraps one key/value pair as a one-item list for the list overload.
        /// </summary>
        public static void AddParamsToConnectionString(DbConnection conn, string key, string value)
        {
            AddParamsToConnectionString(conn, new List<System.Web.UI.Pair>()
            {
                new System.Web.UI.Pair(key, value)
            });
        }

        /// <summary>
        /// Adds APP=&lt;name&gt; only while a stepping session supplies a name; with an empty name
        /// the connection string is left untouched.
        /// </summary>
        public static void AddParamAppNameToConnectionString(DbConnection conn)
        {
            string appName = GetSqlApplicationName();
            // Returning early keeps ordinary connections free of an empty APP entry.
            if (string.IsNullOrEmpty(appName))
            {
                return;
            }

            AddParamsToConnectionString(conn, new List<System.Web.UI.Pair>()
            {
                new System.Web.UI.Pair("APP", appName)
            });
        }

        /// <summary>
        /// Metoda napsáná ihned po migraci na .Net Core (je potřeba v učitě pro nastavení jména aplikace na SQL serveru, 
        /// pomocí které se poté v reportech poznává, že se jedná o AD+ nebo GP)
        /// </summary>
        /// <param name="parNamePair">List dvojic, where First je key a Second je value</param>
        /// <changeLog date="17.12.2019">
        /// Implementace.
        /// </changeLog>
        public static void AddParamsToConnectionString(DbConnection conn, List<System.Web.UI.Pair> parNamePair)
        {
            BraneVio.WriteLine("AddParamsToConnectionString start");
            if (parNamePair == null || parNamePair.Count == 0)
            {
                BraneVio.WriteLine("parNamePair : " + ((parNamePair == null)?("null"):("count=0")));
                return;
            }

            // Builds the new string by appending key=value; pairs. Example: "Server=s" with
            // ("APP","X") becomes "Server=s;APP=X".
            string oldConn = conn.ConnectionString;
            // Makes sure the first appended pair is separated from the existing text.
            if (!oldConn.EndsWith(";"))
            {
                oldConn += ";";
            }

            foreach (System.Web.UI.Pair pair in parNamePair)
            {
                // A null key or value turns into an empty string on its side of the =.
                oldConn += pair.First?.ToString() + "=" + pair.Second?.ToString() + ";";
            }

            // Drops the trailing separator left by the last pair.
            oldConn = oldConn.TrimEnd(';');

            conn.ConnectionString = oldConn;
            // Logs through _connStringBezHesla so a password never reaches the trace.
            BraneVio.WriteLine("AddParamsToConnectionString end: " + _connStringBezHesla(oldConn));
        }

        /// <summary>
        /// Masks password and pwd values (the builder matches keys case-insensitively) for logging.
        /// A string the builder cannot parse yields an empty string, so logging never throws here.
        /// </summary>
        private static string _connStringBezHesla(string connString)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder() { ConnectionString = connString };
                foreach (string key in new[] { "password", "pwd" })
                {
                    if (builder.ContainsKey(key))
                    {
                        builder[key] = "*****";
                    }
                }
                return builder.ConnectionString;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static int UpdateBlob(string sqlComm, byte[] b_data, bool dbarch)
        {
            ParametryPrikazu parametry = new ParametryPrikazu();
            // Going through a parameter keeps the binary data out of the SQL text.
            parametry.Add(new VelmeZo("lbl_data", DbType.Binary, b_data));
            return ExecuteNonQuery(sqlComm, ref parametry, dbarch);
        }

        /// <summary>
        /// Runs the pred_sql statements, then the blob update, then the po_sql statements, each as
        /// a separate call. The extra statements always run with archiving requested, while the
        /// update uses the caller's dbarch.
        /// </summary>
        public static int UpdateBlobSDalsimiPrikazy(string sqlComm, byte[] b_data, bool dbarch, string pred_sql, string po_sql)
        {
            if (!string.IsNullOrEmpty(pred_sql))
            {
                // Statements are split on every ';', so a semicolon inside a string literal would
                // also split; empty pieces are skipped.
                string[] logy = pred_sql.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var log in logy)
                {
                    SqlPrikaz.ExecuteNonQuery(log, true);
                }
            }

            // The count returned to the caller is that of the blob update only.
            int retval = SqlPrikaz.UpdateBlob(sqlComm, b_data, dbarch);

            if (!string.IsNullOrEmpty(po_sql))
            {
                string[] logy = po_sql.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var log in logy)
                {
                    SqlPrikaz.ExecuteNonQuery(log, true);
                }
            }

            return retval;
        }

        /// <summary>
        /// Forwards a possibly null collection; _addParameters and _readParameters both replace
        /// null with an empty collection.
        /// </summary>
        public static int ExecuteNonQuery(string sqlComm, bool dbarch = true, ParametryPrikazu parametry = null)
        {
            return ExecuteNonQuery(sqlComm, ref parametry, dbarch);
        }

        public static int ExecuteNonQuery(string sqlComm, ref ParametryPrikazu parametry, bool dbarch = true)
        {
            // The text passes through InputChecker.UpravaSqlPrikazu before a command object is
            // built from it.
            sqlComm = InputChecker.UpravaSqlPrikazu(sqlComm);
            DbCommand comm = GetSqlStringCommand(sqlComm);
            return ExecuteNonQuery(comm, ref parametry, dbarch);
        }

        /// <summary>
        /// Shorthand for a command that needs exactly one bound parameter.
        /// </summary>
        public static int ExecuteNonQuery1P(string sqlComm, VelmeZo parametr, bool dbarch = true)
        {
            ParametryPrikazu pars = new ParametryPrikazu() { parametr };
            return ExecuteNonQuery(sqlComm, ref pars, dbarch);
        }

        /// <summary>
        /// Runs each non-empty statement on its own connection in array order; a failure stops the
        /// loop and leaves earlier statements executed.
        /// </summary>
        public static int ExecuteNonQuery(string[] sqlComms, bool dbarch = true)
        {
            foreach (var sqlPrikaz in sqlComms)
            {
                if (!String.IsNullOrEmpty(sqlPrikaz))
                {
                    ExecuteNonQuery(sqlPrikaz, dbarch);
                }
            }
            // Returns 1 whatever the individual counts were.
            return 1;
        }

        /// <summary>
        /// Funkce zajistuje spravny beh metody <code>DbCommand.ExecuteScalar()</code> stejne jako u <code>ExecuteScalar(string)</code>
        /// </summary>
        public static object ExecuteScalar(string sqlComm, ParametryPrikazu parametry = null)
        {
            return ExecuteScalar(sqlComm, ref parametry);
        }

        /// <summary>
        /// The command is disposed once the scalar has been read; the connection was already closed
        /// inside the core call.
        /// </summary>
        public static object ExecuteScalar(string sqlComm, ref ParametryPrikazu parametry)
        {
            sqlComm = InputChecker.UpravaSqlPrikazu(sqlComm);
            using (DbCommand comm = GetSqlStringCommand(sqlComm))
            {
                return ExecuteScalar(comm, ref parametry);
            }
        }

        public static object ExecuteScalar(DbCommand comm)
        {
            ParametryPrikazu parametry = new ParametryPrikazu();
            return ExecuteScalar(comm, ref parametry);
        }

        /// <summary>
        /// Core scalar: binds the parameters, runs the command on a fresh connection or through the
        /// tracer, and copies output values back.
        /// </summary>
        public static object ExecuteScalar(DbCommand comm, ref ParametryPrikazu parametry)
        {
            // Binding may rewrite comm.CommandText, for example expanding IN lists, before
            // execution.
            _addParameters(ref comm, parametry);
            object retObj = null;
            try
            {
                // The tracer both executes and logs, and returns the scalar itself.
                if (BraneVioListener.IsEnabled())
                {
                    retObj = _logujPrikazStart(comm, SqlPrikaz.SqlCommandType.Scalar);
                }
                else
                {
                    using (DbConnection conn = Globals.Db.CreateConnection())
                    {
                        ConnectionPrepareAndOpen(conn, comm);
                        retObj = comm.ExecuteScalar();
                    }
                }
            }
            catch (Exception x)
            {
                if (Globals.IsWebApp())
                {
                    throw new Exception("Při zpracování sql příkazu:'" + comm.CommandText + "' nastala chyba.", x);
                }
                else
                {
                    throw new Exception("Nastala chyba " + x.GetType()?.ToString() + ": " + x.Message + " při zpracování sql příkazu:'" + comm.CommandText + "'", x);
                }
            }

            // Reached only on success, because every exception above is rethrown wrapped.
            _readParameters(comm, ref parametry);
            return retObj;

        }

        /// <summary>
        /// Amount reader: DBNull gives null, while an empty result (null) goes through
        /// Convert.ToDecimal and comes back as 0.
        /// </summary>
        public static decimal? ExecuteScalarCastka(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            // Only DBNull is tested here, unlike the overload below, which also treats null as
            // empty.
            if (result == DBNull.Value)
            {
                return null;
            }
            else
            {
                // Whole numbers are normalised: 12.00m truncates to 12 and is returned without
                // trailing zeros, while 12.50m differs from 12 and is returned unchanged.
                decimal ret = Convert.ToDecimal(result);
                decimal retTrunc = decimal.Truncate(ret);
                if (ret == retTrunc)
                {
                    return retTrunc;
                }
                return ret;
            }
        }

        /// <summary>
        /// Same normalisation as above, but both null and DBNull give the caller's empty value.
        /// </summary>
        public static decimal ExecuteScalarCastka(string sqlComm, decimal empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                decimal ret = Convert.ToDecimal(result);
                decimal retTrunc = decimal.Truncate(ret);
                if (ret == retTrunc)
                {
                    return retTrunc;
                }
                return ret;
            }
        }

        /// <summary>
        /// Null or DBNull give null; other values go through Convert.ToInt16, which throws
        /// OverflowException outside the short range.
        /// </summary>
        public static short? ExecuteScalarInt16(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            else
            {
                return Convert.ToInt16(result);
            }
        }

        /// <summary>
        /// Same conversion as above with the caller's fallback instead of null.
        /// </summary>
        public static short ExecuteScalarInt16(string sqlComm, short empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                return Convert.ToInt16(result);
            }
        }

        /// <summary>
        /// Null or DBNull give null; otherwise Convert.ToInt32 converts, which rounds a decimal to
        /// the nearest even integer (2.5m gives 2).
        /// </summary>
        public static int? ExecuteScalarInt32(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Typed form with a fallback; SelectMax relies on it to turn an empty table into 0.
        /// </summary>
        public static int ExecuteScalarInt32(string sqlComm, int empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Binds the given parameters and falls back to empty for null or DBNull.
        /// </summary>
        public static int ExecuteScalarInt32(string sqlComm, ParametryPrikazu parametry, int empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm, parametry);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// 64-bit variant; null or DBNull give null.
        /// </summary>
        public static long? ExecuteScalarInt64(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            else
            {
                return Convert.ToInt64(result);
            }
        }

        /// <summary>
        /// 64-bit variant with a fallback value.
        /// </summary>
        public static long ExecuteScalarInt64(string sqlComm, long empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                return Convert.ToInt64(result);
            }
        }

        /// <summary>
        /// Returns null for both null and DBNull, so callers can tell "no value" from an empty
        /// string.
        /// </summary>
        public static string ExecuteScalarString(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            return Convert.ToString(result);
        }

        /// <summary>
        /// Translation with padding kept.
        /// </summary>
        public static string ExecuteScalarStringPreklad(string sqlComm, string empty)
        {
            return ExecuteScalarStringPreklad(sqlComm, empty, false);
        }

        /// <summary>
        /// The fallback value also passes through Slovnik.GetPreklad, since translation is applied
        /// after the substitution.
        /// </summary>
        public static string ExecuteScalarStringPreklad(string sqlComm, string empty, bool removePadding)
        {
            return Slovnik.GetPreklad(ExecuteScalarString(sqlComm, empty, removePadding));
        }

        public static string ExecuteScalarString(string sqlComm, ParametryPrikazu par)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm, par);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            return Convert.ToString(result);
        }

        public static string ExecuteScalarString(string sqlComm, bool removePadding)
        {
            string result = ExecuteScalarString(sqlComm);
            if (result == null)    // pro spravnou funknci ObnovProm musi byt null pokud je vse ok
            {
                return result;
            }
            return (removePadding) ? result.TrimEnd(' ') : result;
        }

        /// <summary>
        /// Substitutes empty for a missing value; empty may itself be null.
        /// </summary>
        public static string ExecuteScalarString(string sqlComm, string empty)
        {
            string result = ExecuteScalarString(sqlComm);
            if (result == null)    // pro spravnou funknci ObnovProm musi byt null pokud je vse ok
            {
                return empty;
            }
            return result;
        }

        public static string ExecuteScalarString(string sqlComm, ParametryPrikazu par, string empty)
        {
            string result = ExecuteScalarString(sqlComm, par);
            if (result == null)    // pro spravnou funknci ObnovProm musi byt null pokud je vse ok
            {
                return empty;
            }
            return result;
        }


        /// <summary>
        /// Optionally memoises the result keyed by the exact SQL text. The cache cannot hold null,
        /// so a missing value is stored as the text "null".
        /// </summary>
        public static string ExecuteScalarString(bool cache, string sqlComm, string empty)
        {
            string result = string.Empty;
            if (!cache)
            {
                result = ExecuteScalarString(sqlComm);
            }
            else
            {
                // A hit is converted back with Convert.ToString, so anything cached under this key
                // comes back as a string.
                object cached = CacheInfo.GetItemFromCache(sqlComm);
                if (cached != null)
                {
                    result = Convert.ToString(cached);
                    // Stored "null" means no value. A real column value equal to "null" is also
                    // read back as null on later cached calls, though the first call returns it as
                    // text.
                    if (result == "null")
                    {
                        result = null;
                    }
                }
                else
                {
                    // Cache miss: the query runs and its result is stored for later calls with the
                    // same text.
                    result = ExecuteScalarString(sqlComm);
                    string noItem = result;
                    if (noItem == null)
                    {
                        noItem = "null";
                    }
                    CacheInfo.AddItemToCache(sqlComm, noItem);
                }
            }
            if (result == null)
            {
                return empty;
            }
            return result;
        }

        /// <summary>
        /// The inner call has already substituted empty, so null reaches the check only when empty
        /// itself is null.
        /// </summary>
        public static string ExecuteScalarString(string sqlComm, string empty, bool removePadding)
        {
            string result = ExecuteScalarString(sqlComm, empty);
            if (result == null)    // pro spravnou funknci ObnovProm musi byt null pokud je vse ok
            {
                return result;
            }
            return (removePadding) ? result.TrimEnd(' ') : result;
        }

        /// <summary>
        /// Returns raw bytes; a non-binary value fails the cast with InvalidCastException.
        /// </summary>
        public static byte[] ExecuteScalarBlob(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            // The cast requires the provider to return a byte array for the column.
            return (byte[])result;
        }

        public static byte[] ExecuteScalarBlob(string sqlComm, ref ParametryPrikazu par)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm, ref par);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            return (byte[])result;
        }

        /// <summary>
        /// Kept for callers using the old name; it reads through InfoBlob.InfoBlob.Read.
        /// </summary>
        [Obsolete("Metoda je zastaralá použij LoadByteFromInfoBlob(id)")]
        public static byte[] ExecuteScalarBlob(int id)
        {
            return LoadByteFromInfoBlob(id);
        }

        /// <summary>
        /// Decodes the blob with the encoding that ByteArrayToString picks.
        /// </summary>
        public static string ExecuteScalarBlobString(string sqlComm)
        {
            return ByteArrayToString(ExecuteScalarBlob(sqlComm));
        }

        public static string ExecuteScalarBlobString(string sqlComm, ParametryPrikazu par)
        {
            return ByteArrayToString(ExecuteScalarBlob(sqlComm, ref par));
        }

        /// <summary>
        /// Decompresses when komprese is 1 and then decodes with code page kodovani; without a code
        /// page it falls back to ByteArrayToString.
        /// </summary>
        public static string ExecuteScalarBlobString(string sqlComm, int? kodovani, short? komprese)
        {
            byte[] data = new byte[0];
            data = ExecuteScalarBlob(sqlComm);
            // Only the value 1 triggers Deflate decompression; null and any other value leave the
            // bytes as read.
            if (komprese == (short)1)
            {
                data = data.UnZip(Telerik.Windows.Zip.CompressionMethod.Deflate);
            }
            if (!kodovani.HasValue)
            {
                return ByteArrayToString(data);
            }
            else
            {
                // Encoding.GetEncoding throws for a code page the runtime does not know.
                return Encoding.GetEncoding(kodovani.Value).GetString(data);
            }
        }

        /// <summary>
        /// Reads one INFO_BLOB row together with its optional info_blob2 settings and decodes the
        /// text. Returns null when no row has that id.
        /// </summary>
        public static string ExecuteScalarBlobString(int id_blobu)
        {
            // LEFT OUTER JOIN keeps the blob readable when no info_blob2 row exists; komprese and
            // kodovani then come back as null.
            string cmd = "SELECT b.informace, b2.komprese, b2.kodovani FROM info_blob b LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id WHERE b.id = " + id_blobu.ToString();
            string result = null;
            IDataReader dr = null;
            try
            {
                // The first column (informace) is read by position, the settings by name.
                dr = SqlPrikaz.ExecuteReader(cmd);
                if (dr.Read())
                {
                    short? komprese = GetNullOrData.GetInt16(dr, "komprese");
                    int? kodovani = GetNullOrData.GetInt32(dr, "kodovani");
                    result = GetNullOrData.GetBlobString(dr, 0, komprese, kodovani);
                }
            }
            finally
            {
                // The reader is closed and disposed even when decoding throws.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes with the encoding F_String.GetEncoding chooses from the bytes and the number
        /// 1250; null in gives null out.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            return F_String.GetEncoding(data, 1250).GetString(data);
        }

        /// <summary>
        /// Only DBNull maps to null; a null result becomes 0 through Convert.ToDecimal.
        /// </summary>
        public static decimal? ExecuteScalarDecimal(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value)
            {
                return null;
            }
            else
            {
                return Convert.ToDecimal(result);
            }
        }

        /// <summary>
        /// Both null and DBNull give the fallback.
        /// </summary>
        public static decimal ExecuteScalarDecimal(string sqlComm, decimal empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                return Convert.ToDecimal(result);
            }
        }

        /// <summary>
        /// Providers that already return DateTime are passed through; any other representation goes
        /// through Globals.Db.DateTimeFromDb.
        /// </summary>
        public static DateTime? ExecuteScalarDateTime(string sqlComm)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return null;
            }
            else
            {
                DateTime? ret;
                // Compares exact runtime types, so only a boxed DateTime skips the conversion.
                if (typeof(DateTime).Equals(result.GetType()))
                {
                    ret = (DateTime?)result;
                }
                else
                {
                    ret = Globals.Db.DateTimeFromDb(result);
                }
                return ret;
            }
        }

        /// <summary>
        /// Same conversion with a non-null fallback.
        /// </summary>
        public static DateTime ExecuteScalarDateTime(string sqlComm, DateTime empty)
        {
            object result = SqlPrikaz.ExecuteScalar(sqlComm);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            else
            {
                DateTime ret;
                if (typeof(DateTime).Equals(result.GetType()))
                {
                    ret = (DateTime)result;
                }
                else
                {
                    ret = Globals.Db.DateTimeFromDb(result);
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the first column of every row converted to T, with empty standing in for missing
        /// values.
        /// </summary>
        public static List<T> ExecuteScalarList<T>(String sqlComm, T empty, bool removePadding = true)
        {
            ParametryPrikazu par = new ParametryPrikazu();
            return ExecuteScalarList(sqlComm, empty, ref par, removePadding);
        }

        /// <summary>
        /// removePadding is passed on as allowPadding, so string columns go through
        /// PaddingDataTable before conversion.
        /// </summary>
        public static List<T> ExecuteScalarList<T>(String sqlComm, T empty, ref ParametryPrikazu pars, bool removePadding = true)
        {
            List<T> list = new List<T>();
            try
            {
                // Columns after the first are ignored; GetValue<T>(empty) does the per-cell
                // conversion.
                list = ExecuteCommand(sqlComm, removePadding, ref pars).AsEnumerable().Select<DataRow, T>(r => r[0].GetValue<T>(empty)).ToList();
            }
            catch (Exception x)
            {
                if (Globals.IsWebApp())
                {
                    throw new Exception("Při zpracování sql příkazu:'" + sqlComm + "' nastala chyba.", x);
                }
                else
                {
                    throw new Exception("Nastala chyba " + x.GetType()?.ToString() + ": " + x.Message + " při zpracování sql příkazu:'" + sqlComm + "'", x);
                }
            }
            return list;
        }

        /// <summary>
        /// Plain load with no predefined columns and no post-processing.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd)
        {
            return ExecuteCommand(sqlCmd, (DataColumn[])null);
        }
        public static DataTable ExecuteCommand(string sqlCmd, ref ParametryPrikazu pars)
        {
            return ExecuteCommand(sqlCmd, false, ref pars, null);
        }
        /// <summary>
        /// Delegates to the full overload with row rights, byte conversion and translation switched
        /// off.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding, ref ParametryPrikazu pars, List<string> preklad = null)
        {
            return ExecuteCommand(sqlCmd, (DataColumn[])null, out int recordsAffected, out _, out _, allowPadding, false, false, ref pars, null);
        }
        /// <summary>
        /// Enables the row-rights filter (RadPravaDataTable) besides optional padding.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding, bool radPrava, ref ParametryPrikazu pars)
        {
            int recordsAffected, fieldCount;
            return ExecuteCommand(sqlCmd, (DataColumn[])null, out recordsAffected, out _, out fieldCount, allowPadding, false, radPrava, ref pars, null);
        }

        /// <summary>
        /// Padding runs after the load so every string column is normalised.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding)
        {
            DataTable dt = ExecuteCommand(sqlCmd);
            if (allowPadding)
            {
                PaddingDataTable(ref dt);
            }
            return dt;
        }

        /// <summary>
        /// Bytes are turned into strings before padding, so the new string columns get padded as
        /// well.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding, bool bytesToString)
        {
            DataTable dt = ExecuteCommand(sqlCmd);
            // A null code page lets GetDbBlobString pick its own decoding.
            if (bytesToString)
            {
                ByteToStringDataTable(ref dt, (int?)null);
            }
            if (allowPadding)
            {
                PaddingDataTable(ref dt);
            }
            return dt;
        }

        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding, string kodovani, string komprese)
        {
            ParametryPrikazu par = new ParametryPrikazu();
            return ExecuteCommand(sqlCmd, allowPadding, kodovani, komprese, ref par);
        }
        /// <summary>
        /// Here kodovani and komprese are column names that hold per-row code page and compression
        /// values.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding, string kodovani, string komprese, ref ParametryPrikazu pars)
        {
            DataTable dt = ExecuteCommand(sqlCmd, ref pars);

            // Decompression must precede decoding: the bytes have to be inflated before they can
            // be read as text.
            if (!string.IsNullOrEmpty(komprese))
            {
                DecompressDataTable(ref dt, komprese);
            }
            // Decoding replaces each byte[] column with a string column at the same position.
            if (!string.IsNullOrEmpty(kodovani))
            {
                ByteToStringDataTable(ref dt, kodovani);
            }

            // Padding comes last so the decoded strings are normalised too.
            if (allowPadding)
            {
                PaddingDataTable(ref dt);
            }
            return dt;
        }

        /// <summary>
        /// Here komprese is one fixed value applied to every byte[] column; DecompressDataTable
        /// acts only when it equals 1.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, bool allowPadding, bool bytesToString, int? kodovani, int? komprese)
        {
            DataTable dt = ExecuteCommand(sqlCmd);

            // Called unconditionally; a null or non-1 value leaves the data unchanged.
            DecompressDataTable(ref dt, komprese);

            if (bytesToString)
            {
                ByteToStringDataTable(ref dt, kodovani);
            }

            if (allowPadding)
            {
                PaddingDataTable(ref dt);
            }
            return dt;
        }

        /// <summary>
        /// Loads into the given columns; the out counts are discarded.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns)
        {
            int recordsAffected, rowsCount, fieldCount;
            return ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount, (ParametryPrikazu)null);
        }
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, bool allowPadding)
        {
            int recordsAffected, rowsCount, fieldCount;
            return ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount, allowPadding, false);
        }
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, bool allowPadding, ref ParametryPrikazu pars, List<string> preklad = null)
        {
            int recordsAffected, rowsCount, fieldCount;
            return ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount, allowPadding, false, false, ref pars, preklad);
        }
        public static DataTable ExecuteCommand(string sqlCmd, out int recordsAffected, out int rowsCount, out int fieldCount)
        {
            return ExecuteCommand(sqlCmd, (DataColumn[])null, out recordsAffected, out rowsCount, out fieldCount, (ParametryPrikazu)null);
        }
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, out int recordsAffected, out int rowsCount, out int fieldCount, bool allowPadding, bool bytesToString)
        {
            DataTable dt = ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount);
            if (bytesToString)
            {
                ByteToStringDataTable(ref dt, (int?)null);
            }
            if (allowPadding)
            {
                PaddingDataTable(ref dt);
            }
            return dt;
        }

        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, out int recordsAffected, out int rowsCount, out int fieldCount, bool allowPadding, bool bytesToString, bool radPrava)
        {
            ParametryPrikazu par = new ParametryPrikazu();
            return ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount, allowPadding, bytesToString, radPrava, ref par, null);
        }

        /// <summary>
        /// Post-processing order: row rights first so fewer rows are converted, then bytes to
        /// strings, padding, and finally translation of the listed columns.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, out int recordsAffected, out int rowsCount, out int fieldCount, bool allowPadding, bool bytesToString, bool radPrava, ref ParametryPrikazu parametry, List<string> preklad = null)
        {
            DataTable dt = ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount, ref parametry);
            // RadPravaDataTable replaces dt with a filtered copy through the ref.
            if (radPrava)
            {
                RadPravaDataTable(ref dt);
            }
            if (bytesToString)
            {
                ByteToStringDataTable(ref dt, (int?)null);
            }
            if (allowPadding)
            {
                PaddingDataTable(ref dt);
            }
            // Translation applies only to string columns whose names are in preklad.
            if (preklad != null && preklad.Count() > 0)
            {
                PrekladDataTable(ref dt, preklad);
            }
            return dt;
        }
        /// <summary>
        /// Accepts a null collection and replaces it so the ref core always has an instance.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, out int recordsAffected, out int rowsCount, out int fieldCount, ParametryPrikazu parametry = null)
        {
            parametry = parametry == null ? new ParametryPrikazu() : parametry;
            return ExecuteCommand(sqlCmd, columns, out recordsAffected, out rowsCount, out fieldCount, ref parametry);
        }
        /// <summary>
        /// Core loader: all out counts start at 0. Null or empty SQL returns an empty table
        /// containing only the supplied columns.
        /// </summary>
        public static DataTable ExecuteCommand(string sqlCmd, DataColumn[] columns, out int recordsAffected, out int rowsCount, out int fieldCount, ref ParametryPrikazu parametry)
        {
            fieldCount = 0;
            recordsAffected = 0;
            rowsCount = 0;

            DataTable dt = new DataTable();
            // Predefined columns fix names and types; DataTable.Load fills matching columns and
            // adds the rest.
            if (columns != null)
            {
                dt.Columns.AddRange(columns);
            }
            // Skipping empty text avoids a database round trip and returns the bare table.
            if (!string.IsNullOrEmpty(sqlCmd))
            {
                IDataReader dr = null;
                try
                {
                    // The reader comes from ExecuteReader, so parameter binding, tracing and the
                    // session transaction apply here too.
                    dr = SqlPrikaz.ExecuteReader(sqlCmd, ref parametry);
                    fieldCount = dr.FieldCount;
                    recordsAffected = dr.RecordsAffected;
                    // A statement with no result set (FieldCount 0) leaves the table empty while
                    // recordsAffected still reports the change count.
                    if (dr.FieldCount > 0)
                    {
                        // EnforceConstraints off keeps Load from failing on keys or nullability it
                        // infers from the reader's schema.
                        using (DataSet ds = new DataSet() { EnforceConstraints = false })
                        {
                            ds.Tables.Add(dt);
                            dt.Load(dr);
                        }
                        rowsCount = dt.Rows.Count;
                    }
                    // Columns are made writable because the post-processing steps write back into
                    // cells.
                    foreach (DataColumn dc in dt.Columns)
                    {
                        dc.ReadOnly = false;
                    }
                }
                catch (Exception x)
                {
                    // Builds a readable list of parameters for the message; the empty catch
                    // ensures a formatting failure never hides the original error.
                    String paramsInError = "";
                    try
                    {
                        paramsInError = (parametry.Count() > 0)
                            ? "s parametry: [" + string.Join(", ", parametry.Select(p => "@" + p.NazevParametru + ": " + p.Typ.ToString() + " " + _gethodnotaParVError(p.HodnotaParametru ?? p.Empty))) + "]"
                            : "";
                    }
                    catch
                    {
                    }

                    if (Globals.IsWebApp())
                    {
                        throw new Exception("Při zpracování SQL příkazu: '" + sqlCmd + "' " + paramsInError + " nastala chyba.", x);
                    }
                    else
                    {
                        throw new Exception("Nastala chyba " + x.GetType()?.ToString() + ": " + x.Message + " při zpracování SQL příkazu: '" + sqlCmd + "' " + paramsInError, x);
                    }
                }
                finally
                {
                    // Closing the reader also closes its connection, since ExecuteReader opens it
                    // with CommandBehavior.CloseConnection.
                    if (dr != null)
                    {
                        if (!dr.IsClosed)
                        {
                            dr.Close();
                        }
                        dr.Dispose();
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Stored-procedure calls go straight to Globals.Db and skip _addParameters, so names are
        /// bound as given, with no @ rewriting, IN expansion or DateTime conversion.
        /// </summary>
        public static T ExecuteStoredProcScalar<T>(string storedProcedureName, T empty)
        {
            return ExecuteStoredProcScalar(storedProcedureName, empty, null);
        }
        public static T ExecuteStoredProcScalar<T>(string storedProcedureName, T empy, ParametryPrikazu parameters)
        {
            // Parameters are created on the command itself, so no per-platform placeholder
            // rewriting takes place.
            DbCommand comm = Globals.Db.GetStoredProcCommand(storedProcedureName);
            if (parameters != null && parameters.Count > 0)
            {
                parameters.ForEach(aa =>
                {
                    DbParameter p = comm.CreateParameter();
                    p.ParameterName = aa.NazevParametru;
                    p.DbType = aa.Typ;
                    p.Value = aa.HodnotaParametru;
                    comm.Parameters.Add(p);
                });
            }
            // Execution is left to Globals.Db rather than ConnectionPrepareAndOpen.
            object result = Globals.Db.ExecuteScalar(comm);
            if (result == null || result == DBNull.Value)
            {
                return empy;
            }
            else
            {
                // (T)result is an unboxing cast: the stored type must match T exactly, so an int
                // result requested as long throws InvalidCastException.
                return (T)result;
            }
        }

        public static void ExecuteStoredProcNonQuery(string storedProcedureName)
        {
            ExecuteStoredProcNonQuery(storedProcedureName, null);
        }
        /// <summary>
        /// Same binding as the scalar variant; no value is returned.
        /// </summary>
        public static void ExecuteStoredProcNonQuery(string storedProcedureName, ParametryPrikazu parameters)
        {
            DbCommand comm = Globals.Db.GetStoredProcCommand(storedProcedureName);
            if (parameters != null && parameters.Count > 0)
            {
                parameters.ForEach(aa =>
                {
                    DbParameter p = comm.CreateParameter();
                    p.ParameterName = aa.NazevParametru;
                    p.DbType = aa.Typ;
                    p.Value = aa.HodnotaParametru;
                    comm.Parameters.Add(p);
                });
            }
            Globals.Db.ExecuteNonQuery(comm);
        }

        /// <summary>
        /// Formats a parameter value for error messages only: null as null, strings in quotes,
        /// dates with an optional time, and collections as a bracketed list.
        /// </summary>
        private static string _gethodnotaParVError(object hodnota)
        {
            string retVal = "";
            if (hodnota == null)
            {
                retVal = "null";
            }
            else if (hodnota is string)
            {
                retVal = "'" + hodnota.ToString() + "'";
            }
            else if (hodnota is DateTime)
            {
                var value = (hodnota as DateTime?);
                // The time part is omitted only when ToShortTimeString yields exactly "0:00";
                // otherwise date and time are both shown.
                retVal = (value?.ToShortTimeString() == "0:00") ? (value?.ToShortDateString()) : (value?.ToShortDateString()) + " " + (value?.ToShortTimeString()); 
            }
            else if (hodnota is System.Collections.IEnumerable)
            {
                // Strings were already handled above, so only non-string enumerables reach this
                // branch; each item is formatted recursively.
                foreach (var pole in hodnota as System.Collections.IEnumerable)
                {
                    retVal += ", " + _gethodnotaParVError(pole);
                }
                // Drops the leading ", " of the first item: {1,2} builds ", 1, 2" and ends as "[1,
                // 2]".
                retVal = "[" + retVal?.SafeSubstring(2, retVal.Length - 2) + "]";
            }
            else
            {
                retVal = hodnota.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Removes rows the current user may not see, judged by columns whose names contain
        /// os_cislo, cislo_pom, prac_str or kmen_str. A table with none of these comes back
        /// unchanged.
        /// </summary>
        public static void RadPravaDataTable(ref DataTable dt)
        {
            var osCisla = new List<string>();
            var cislaPom = new List<string>();
            var izs = new List<string>();
            // Matching is by substring, so columns such as x_os_cislo also count.
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.ColumnName.Contains("os_cislo")) { osCisla.Add(dc.ColumnName); }
                if (dc.ColumnName.Contains("cislo_pom")) { cislaPom.Add(dc.ColumnName); }
                if (dc.ColumnName.Contains("prac_str") || dc.ColumnName.Contains("kmen_str")) { izs.Add(dc.ColumnName); }
            }
            // Nothing is copied when no rights-related column exists.
            if (cislaPom.Count > 0 || osCisla.Count > 0 || izs.Count > 0)
            {
                // Works on a copy and swaps it into dt through the ref only at the end.
                DataTable novaDt = dt.Copy();
                RadkovePrava radPrava = Globals.RadkovePrava;
                // Walks backwards so RemoveAt on the copy keeps the remaining indexes aligned with
                // the unchanged original.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow dr = dt.Rows[i];
                    // preskocit true keeps the row; setting it to false marks the row for removal.
                    bool preskocit = true;
                    // When any os_cislo column exists the střediska columns are not consulted,
                    // because of the else-if below.
                    if (osCisla.Count() > 0 & preskocit)
                    {
                        // With cislo_pom columns, every pair of person and employment columns is
                        // checked.
                        if (cislaPom.Count > 0)
                        {
                            foreach (var osoba in osCisla)
                            {
                                foreach (var cP in cislaPom)
                                {
                                    decimal? oscislo = dr[osoba].GetDecimal();
                                    short? cislopom = dr[cP].GetInt16();
                                    // A null or zero person number never removes the row.
                                    if (oscislo.HasValue && oscislo != 0.0m)
                                    {
                                        if (cislopom.HasValue)
                                        {
                                            // With an employment number the pair must pass
                                            // OsCislo(person, employment); the first failing pair
                                            // marks the row.
                                            if (radPrava.OsCislo(oscislo.Value, cislopom.Value))
                                            {
                                                continue;
                                            }
                                            preskocit = false;
                                            break;
                                        }
                                        else
                                        {
                                            // Without an employment number the person alone must
                                            // pass OsCislo.
                                            if (!radPrava.OsCislo(oscislo.Value))
                                            {
                                                preskocit = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (preskocit == false)
                                {
                                    break;
                                }
                            }

                        }
                        else
                        {
                            // Without cislo_pom columns each non-null person number is checked; a
                            // zero here is checked too.
                            foreach (var osoba in osCisla)
                            {
                                decimal? oscislo = dr[osoba].GetDecimal();
                                if (oscislo.HasValue && !radPrava.OsCislo(oscislo.Value))
                                {
                                    preskocit = false;
                                    break;
                                }
                            }
                        }
                    }
                    else if (izs.Count() > 0 & preskocit)
                    {
                        // Only when no os_cislo column exists: any non-empty prac_str or kmen_str
                        // value that fails Stredisko removes the row.
                        foreach (var ciselnik in izs)
                        {
                            string iz = dr[ciselnik].GetString(true);
                            if (!string.IsNullOrEmpty(iz) && !radPrava.Stredisko(iz))
                            {
                                preskocit = false;
                                break;
                            }
                        }
                    }
                    if (preskocit == false)
                    {
                        // Removes by the same index in the copy, which still has the original
                        // order.
                        novaDt.Rows.RemoveAt(i);
                    }
                }
                dt = novaDt;
            }
        }

        /// <summary>
        /// Expands a list into repeated format_retezec clauses of at most pocet_za_klausuli values,
        /// joined by OR, or by AND when the format contains " NOT ".
        /// </summary>
        public static string WhereInClausule<T>(string format_retezec, List<T> list, int pocet_za_klausuli = 100)
        {
            string sql = "";

            List<string> values = new List<string>();
            // Each item is written as a SQL literal through ValueToString(object).
            list.ForEach(x =>
            {
                values.Add(SqlPrikaz.ValueToString(Convert.ChangeType(x, typeof(T))));
            });

            // pocet_za_klausuli must be at least 1 for each pass to shrink the list. Example: "id
            // IN ({0})" with 250 values and chunk size 100 gives "( id IN (1..100) OR id IN
            // (101..200) OR id IN (201..250) )".
            while (values.Count > 0)
            {
                int length = (values.Count > pocet_za_klausuli) ? pocet_za_klausuli : values.Count;
                List<string> values_range = values.GetRange(0, length);

                // The NOT test is case-insensitive and needs spaces on both sides of NOT.
                sql += string.Format(format_retezec, string.Join(",", values_range)) + ((format_retezec.ToUpper().Contains(" NOT ")) ? " AND " : " OR ");

                values.RemoveRange(0, length);
            }

            if (!string.IsNullOrEmpty(sql))
            {
                // Cuts the trailing " OR " (4 characters) or " AND " (5) before wrapping in
                // parentheses.
                sql = sql.Substring(0, sql.Length - ((format_retezec.ToUpper().Contains(" NOT ")) ? 5 : 4));
                sql = "( " + sql + " )";
            }
            else
            {
                // An empty list fills the format with an empty string, for example "id IN ()".
                sql = string.Format(format_retezec, "");
            }

            return sql;
        }

        /// <summary>
        /// Replaces every string cell with GetNullOrData.GetString(value, true); other column types
        /// are left as they are.
        /// </summary>
        public static void PaddingDataTable(ref DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    if (column.DataType == typeof(string))
                    {
                        // Assigning through the row writes the normalised value back into the
                        // table.
                        dr[column] = GetNullOrData.GetString(dr[column], true);
                    }
                }
            }
        }

        /// <summary>
        /// Translates string cells whose column name appears in preklad, comparing names
        /// case-insensitively.
        /// </summary>
        public static void PrekladDataTable(ref DataTable dt, List<string> preklad)
        {
            if (preklad != null && preklad.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Non-string columns are skipped even when they are listed.
                        if (col.DataType == typeof(string) && preklad.FirstOrDefault(x => x.ToLower().Equals(col.ColumnName.ToLower())) != null)
                        {
                            dr[col] = GetNullOrData.GetStringPreklad(dr[col]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when komprese is 1, applying it to every byte[] column.
        /// </summary>
        public static void DecompressDataTable(ref DataTable dt, int? komprese)
        {

            if (komprese == 1)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    if (col.DataType == typeof(byte[]))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // A null result from GetBlob is stored as DBNull, since a DataRow cell
                            // needs DBNull for a missing value.
                            byte[] result = dr[col].GetBlob(komprese);
                            if (result == null)
                            {
                                dr[col] = DBNull.Value;
                            }
                            else
                            {
                                dr[col] = result;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-column compression codes keyed by exact, case-sensitive column name; the first
        /// matching pair wins.
        /// </summary>
        public static void DecompressDataTable(ref DataTable dt, List<KeyValuePair<string, int?>> komprese)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]) && (komprese.FindAll(x => x.Key == col.ColumnName).Count > 0))
                {
                    // FindAll above guarantees that Find returns a real entry here.
                    KeyValuePair<string, int?> par = komprese.Find(x => x.Key == col.ColumnName);
                    foreach (DataRow dr in dt.Rows)
                    {
                        byte[] result = dr[col].GetBlob(par.Value);
                        if (result == null)
                        {
                            dr[col] = DBNull.Value;
                        }
                        else
                        {
                            dr[col] = result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pair names a byte[] column and a second column holding that row's compression code.
        /// </summary>
        public static void DecompressDataTable(ref DataTable dt, List<KeyValuePair<string, string>> komprese)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]) && (komprese.FindAll(x => x.Key == col.ColumnName).Count > 0))
                {
                    KeyValuePair<string, string> par = komprese.Find(x => x.Key == col.ColumnName);
                    // A null or unknown code column gives a null code for every row.
                    DataColumn koml = (par.Value != null) ? ((dt.Columns.IndexOf(par.Value) >= 0) ? dt.Columns[dt.Columns.IndexOf(par.Value)] : null) : null;
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Reads the code row by row, so rows in one column can differ in
                        // compression.
                        int? valueKom = (koml != null) ? dr[koml].GetInt32() : null;
                        byte[] result = dr[col].GetBlob(valueKom);
                        if (result == null)
                        {
                            dr[col] = DBNull.Value;
                        }
                        else
                        {
                            dr[col] = result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// komprese names the code column shared by every byte[] column; the name must exist in the
        /// table, or the indexer throws ArgumentException.
        /// </summary>
        public static void DecompressDataTable(ref DataTable dt, string komprese)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // An empty name passes a null code to GetBlob for each row.
                        int? kom = (!string.IsNullOrEmpty(komprese)) ? dr[komprese].GetInt32() : null;
                        byte[] result = dr[col].GetBlob(kom);
                        if (result == null)
                        {
                            dr[col] = DBNull.Value;
                        }
                        else
                        {
                            dr[col] = result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns every byte[] column into a string column. Because a populated DataColumn cannot
        /// change type, the copy drops and re-adds the column at the same ordinal, then fills it
        /// from the original row by row.
        /// </summary>
        public static void ByteToStringDataTable(ref DataTable dt, int? kodovani)
        {
            // Reading from the untouched dt while writing into newdt keeps the row indexes of both
            // tables aligned.
            DataTable newdt = dt.Copy();
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]))
                {
                    // Remove and Add put the new column last, so SetOrdinal moves it back to its
                    // original position.
                    newdt.Columns.Remove(col.ColumnName);
                    newdt.Columns.Add(col.ColumnName, typeof(string));
                    newdt.Columns[col.ColumnName].SetOrdinal(dt.Columns[col.ColumnName].Ordinal);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // The raw bytes are read with GetBlob(0) and decoded with the code page
                        // given to GetDbBlobString.
                        byte[] dataRow = dt.Rows[i][col.ColumnName].GetBlob(0);
                        newdt.Rows[i][col.ColumnName] = dataRow.GetDbBlobString(kodovani);
                    }
                }
            }
            dt = newdt;
        }

        /// <summary>
        /// Converts only the listed byte[] columns, each with its own fixed code page.
        /// </summary>
        public static void ByteToStringDataTable(ref DataTable dt, List<KeyValuePair<string, int?>> kodovani)
        {
            DataTable newdt = dt.Copy();
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]) && (kodovani.FindAll(x => x.Key == col.ColumnName).Count > 0))
                {
                    KeyValuePair<string, int?> par = kodovani.Find(x => x.Key == col.ColumnName);
                    newdt.Columns.Remove(col.ColumnName);
                    newdt.Columns.Add(col.ColumnName, typeof(string));
                    newdt.Columns[col.ColumnName].SetOrdinal(dt.Columns[col.ColumnName].Ordinal);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        byte[] dataRow = dt.Rows[i][col.ColumnName].GetBlob(0);
                        newdt.Rows[i][col.ColumnName] = dataRow.GetDbBlobString(par.Value);
                    }
                }
            }
            dt = newdt;
        }

        /// <summary>
        /// Converts the listed byte[] columns with a code page taken per row from the column named
        /// in each pair.
        /// </summary>
        public static void ByteToStringDataTable(ref DataTable dt, List<KeyValuePair<string, string>> kodovani)
        {
            DataTable newdt = dt.Copy();
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]) && (kodovani.FindAll(x => x.Key == col.ColumnName).Count > 0))
                {
                    KeyValuePair<string, string> par = kodovani.Find(x => x.Key == col.ColumnName);
                    DataColumn koml = (par.Value != null) ? ((dt.Columns.IndexOf(par.Value) >= 0) ? dt.Columns[dt.Columns.IndexOf(par.Value)] : null) : null;
                    newdt.Columns.Remove(col.ColumnName);
                    newdt.Columns.Add(col.ColumnName, typeof(string));
                    newdt.Columns[col.ColumnName].SetOrdinal(dt.Columns[col.ColumnName].Ordinal);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // A missing code column leaves the code null for every row.
                        int? valueKom = (koml != null) ? dt.Rows[i][koml.ColumnName].GetInt32() : null;
                        byte[] dataRow = dt.Rows[i][col.ColumnName].GetBlob(0);
                        newdt.Rows[i][col.ColumnName] = dataRow.GetDbBlobString(valueKom);
                    }
                }
            }
            dt = newdt;
        }

        /// <summary>
        /// kodovani names one column holding each row's code page for every byte[] column; the
        /// column must exist.
        /// </summary>
        public static void ByteToStringDataTable(ref DataTable dt, string kodovani)
        {
            DataTable newdt = dt.Copy();
            foreach (DataColumn col in dt.Columns)
            {
                if (col.DataType == typeof(byte[]))
                {
                    newdt.Columns.Remove(col.ColumnName);
                    newdt.Columns.Add(col.ColumnName, typeof(string));
                    newdt.Columns[col.ColumnName].SetOrdinal(dt.Columns[col.ColumnName].Ordinal);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // An empty name means a null code page for every row.
                        int? kod = (!string.IsNullOrEmpty(kodovani)) ? dt.Rows[i][kodovani].GetInt32() : null;
                        byte[] dataRow = dt.Rows[i][col.ColumnName].GetBlob(0);
                        newdt.Rows[i][col.ColumnName] = dataRow.GetDbBlobString(kod);
                    }
                }
            }
            dt = newdt;
        }

        /// <summary>
        /// A null collection is replaced before the ref overload is called.
        /// </summary>
        public static IDataReader ExecuteReader(String sqlComm, ParametryPrikazu parametry = null)
        {
            parametry = parametry == null ? new ParametryPrikazu() : parametry;
            return ExecuteReader(sqlComm, ref parametry);
        }

        public static IDataReader ExecuteReader(String sqlComm, ref ParametryPrikazu parametry)
        {
            // The text passes through InputChecker.UpravaSqlPrikazu before the command is built.
            sqlComm = AlriDor.Security.InputChecker.UpravaSqlPrikazu(sqlComm);
            return ExecuteReader(GetSqlStringCommand(sqlComm), ref parametry);
        }

        /// <summary>
        /// Maps every row to T through ToList&lt;T&gt;; prava is forwarded to it, and the reader is
        /// disposed when the list is built.
        /// </summary>
        public static List<T> ExecuteToList<T>(String sqlComm, bool prava, ref ParametryPrikazu parametry)
        {
            using (var dr = ExecuteReader(sqlComm, ref parametry))
            {
                return dr.ToList<T>(prava);
            }
        }

        public static List<T> ExecuteToList<T>(String sqlComm, bool prava, ParametryPrikazu parametry = null)
        {
            using (var dr = ExecuteReader(sqlComm, parametry))
            {
                return dr.ToList<T>(prava);
            }
        }

        /// <summary>
        /// item is never read; it only lets the compiler infer T from an argument.
        /// </summary>
        public static List<T> ExecuteToList<T>(String sqlComm, bool prava, T item, ParametryPrikazu parametry = null)
        {
            using (var dr = ExecuteReader(sqlComm, parametry))
            {
                return dr.ToList<T>(prava);
            }
        }

        public static List<T> ExecuteToList<T>(String sqlComm, bool prava, ref ParametryPrikazu parametry, T item)
        {
            using (var dr = ExecuteReader(sqlComm, ref parametry))
            {
                return dr.ToList<T>(prava);
            }
        }

        /// <summary>
        /// Starts with an empty collection, so placeholders in the text stay unbound.
        /// </summary>
        public static IDataReader ExecuteReader(DbCommand comm)
        {
            ParametryPrikazu parametry = new ParametryPrikazu();
            return ExecuteReader(comm, ref parametry);
        }

        /// <summary>
        /// Core reader. The caller owns the returned reader and must close it, which also closes
        /// the connection opened here.
        /// </summary>
        public static IDataReader ExecuteReader(DbCommand comm, ref ParametryPrikazu parametry)
        {
            parametry = parametry == null ? new ParametryPrikazu() : parametry;
            IDataReader dr = null;
            try
            {
                // Stays true unless the tracer returns a usable reader of its own.
                bool runCommAgain = true;

                // Snapshot of text and counts so a traced run can be undone before the real run
                // binds again.
                string commText = comm.CommandText;
                int commParamCount = comm.Parameters.Count;
                int parametryRazuCount = parametry.Count;

                // With tracing on, the command is bound and executed once for logging. When that
                // run returned rows they were consumed for the log, so runCommAgain is set and a
                // second run is needed.
                if (BraneVioListener.IsEnabled())
                {
                    _addParameters(ref comm, parametry);
                    // When the traced command produced no result columns, runCommAgain stays false
                    // and that reader is handed back.
                    dr = (IDataReader)_logujPrikazStart(comm, out runCommAgain, SqlPrikaz.SqlCommandType.Reader);
                }

                // Without tracing runCommAgain is still true, so this is the ordinary path.
                if (runCommAgain)
                {
                    if (BraneVioListener.IsEnabled())
                    {
                        // Restores the original placeholders, because binding rewrote the text,
                        // for example into ? or :name.
                        comm.CommandText = commText;

                        // Drops the DbParameters the traced run added, keeping any the caller
                        // attached beforehand.
                        while (comm.Parameters.Count > commParamCount)
                        {
                            comm.Parameters.RemoveAt(comm.Parameters.Count - 1);
                        }

                        // Removes the VelmeZo entries that IN-list expansion appended to the
                        // caller's collection, so they are not doubled on the second binding.
                        if (parametry.Count > parametryRazuCount)
                        {
                            parametry.RemoveRange(parametryRazuCount, parametry.Count - parametryRazuCount);
                        }
                    }


                    // Binding runs after the restore, producing the same text the traced run used.
                    _addParameters(ref comm, parametry);
                    // The connection is not disposed here; CommandBehavior.CloseConnection closes
                    // it with the reader.
                    ConnectionPrepareAndOpen(Globals.Db.CreateConnection(), comm);
                    dr = comm.ExecuteReader(CommandBehavior.CloseConnection).ToTDataReader();

                    // Writes the closing trace lines for the second run; does nothing when tracing
                    // is off.
                    _logujPrikazEnd();
                }
            }
            catch (Exception x)
            {
                if (Globals.IsWebApp())
                {
                    throw new Exception("Při zpracování sql příkazu:'" + comm.CommandText + "' nastala chyba.", x);
                }
                else
                {
                    throw new Exception("Nastala chyba " + x.GetType()?.ToString() + ": " + x.Message + " při zpracování sql příkazu:'" + comm.CommandText + "'", x);
                }
            }

            // Copies output values back into the caller's collection after a successful run.
            _readParameters(comm, ref parametry);
            return dr;
        }

        private static void _addParameters(ref DbCommand comm, ParametryPrikazu parametry)
        {
            parametry = parametry == null ? new ParametryPrikazu() : parametry;
            // With no values, placeholders are left as written and nothing is bound.
            if (parametry.Count == 0)
            {
                return;
            }

            // Finds "column [NOT] IN (@name)" forms whose parameter holds a collection, so each
            // element can be bound separately.
            System.Text.RegularExpressions.Regex rIn = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9_.]+\s+(NOT\s*)*IN\s*\(\s*\@[a-zA-Z0-9_]+\s*\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (System.Text.RegularExpressions.Match mat in rIn.Matches(comm.CommandText))
            {
                System.Text.RegularExpressions.Regex r2 = new System.Text.RegularExpressions.Regex(@"@[a-zA-Z0-9_]+");
                // key is the parameter name without @. r3's first token is the column (possibly
                // dotted) and its second is either NOT or IN, which gives hasNot.
                string key = r2.Matches(mat.Value)[0].Value.Substring(1, r2.Matches(mat.Value)[0].Value.Length - 1);
                System.Text.RegularExpressions.Regex r3 = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9_.]+");
                string data = r3.Matches(mat.Value)[0].Value;
                bool hasNot = r3.Matches(mat.Value)[1].Value.ToLower() == "not";

                VelmeZo par = parametry.Find(key);

                // Only collection values are expanded; a scalar under the same name is bound
                // normally later.
                if (par != null && par.HodnotaParametru is System.Collections.ICollection)
                {
                    // An empty collection replaces the whole predicate with a constant: "1<>1" for
                    // IN matches nothing and "1=1" for NOT IN matches everything.
                    if ((par.HodnotaParametru as System.Collections.ICollection).GetEnumerator().MoveNext() == false)
                    {
                        comm.CommandText = comm.CommandText.Replace(mat.Value, (hasNot) ? "1=1" : "1<>1");
                    }
                    else
                    {
                        System.Collections.IEnumerator enm2 = (par.HodnotaParametru as System.Collections.ICollection).GetEnumerator();
                        int i = 0;

                        // Template for one IN group; groups are joined by OR, or by AND for NOT
                        // IN.
                        string desc = "{0} " + ((hasNot) ? "NOT " : "") + "IN({1})";
                        string res = "";

                        var inPars = new List<string>();

                        int pocet = 0;
                        // At most 100 bound values go into one IN group.
                        int limit = 100;

                        while (enm2.MoveNext())
                        {
                            i++;
                            // Each element gets the name i<n>_<key>. Example: key ids with 250
                            // elements yields @i0_ids to @i249_ids in groups of 100, 100 and 50.
                            inPars.Add("@i" + (i - 1).ToString() + "_" + key);
                            parametry.Add(new VelmeZo("i" + (i - 1).ToString() + "_" + key, enm2.Current, par.Typ, null, par.Direction));
                            // Closes a full group of 100 and starts a new one.
                            if (i != 0 && i % limit == 0)
                            {
                                res += string.Format(desc, data, string.Join(",", inPars)) + ((hasNot) ? " AND " : " OR ");
                                pocet++;
                                inPars.Clear();
                            }
                        }
                        // A partial last group is appended. With an exact multiple, such as 200
                        // elements, the trailing " OR " or " AND " is cut instead.
                        if (i % limit != 0)
                        {
                            res += string.Format(desc, data, string.Join(",", inPars));
                            pocet++;
                        }
                        else
                        {
                            // Cuts 4 characters for " OR " or 5 for " AND ".
                            res = res.Substring(0, res.Length - ((hasNot) ? 5 : 4));
                        }
                        // Several groups are parenthesised so OR-joined groups do not mix with the
                        // surrounding AND conditions.
                        res = (pocet > 1) ? "(" + res +")" : res;
                        comm.CommandText = comm.CommandText.Replace(mat.Value, res);
                    }
                }
            }
            // The collection entry itself stays in parametry, but its placeholder is gone from the
            // text, so the scan below never binds it.
            foreach (VelmeZo kpar in parametry)
            {
                if (kpar.HodnotaParametru is DateTime || kpar.HodnotaParametru is DateTime?)
                {
                    // On platforms where DateTimeIsChar10 is true, dates are sent as strings
                    // formatted by Globals.Db.SetDateTime.
                    if (DateTimeIsChar10)
                    {
                        if (kpar.HodnotaParametru is System.DateTime? && (System.DateTime?)kpar.HodnotaParametru != null)
                        {
                            kpar.HodnotaParametru = Globals.Db.SetDateTime(((System.DateTime?)kpar.HodnotaParametru).Value);
                        }
                        else if (kpar.HodnotaParametru is System.DateTime)
                        {
                            kpar.HodnotaParametru = Globals.Db.SetDateTime((System.DateTime)kpar.HodnotaParametru);
                        }
                        // The type changes to String together with the value, so the bound
                        // parameter matches its new content.
                        kpar.Typ = DbType.String;
                    }
                }
            }

            // A platform without a limit reports null, which becomes int.MaxValue.
            int maxParametry = DbPlatforma.ParametryMaxLimitPocet() ?? int.MaxValue;
            int pocetZmenenychNaLimit = 0;

            // Only numeric parameters can be inlined as literals by _removeParameter, so they are
            // counted separately.
            int decimalAIntCount = parametry.Where(
                aa => aa.Typ == DbType.Decimal || aa.Typ == DbType.Int16 || aa.Typ == DbType.Int32 || aa.Typ == DbType.Int64).Count();

            int pocetejdar = 0;
            // If non-numeric parameters alone exceed the limit nothing is inlined and pocetejdar
            // stays 0.
            if (parametry.Count() - decimalAIntCount <= maxParametry)
            {
                // Example: limit 2100 with 2500 parameters, 2450 of them numeric: 50 non-numeric
                // fit, so 2450 - 2100 = 350 numeric values are inlined.
                pocetejdar = decimalAIntCount - maxParametry;
                if (pocetejdar < 0)
                    pocetejdar = 0;
            }

            // The lookahead stops a name at its last identifier character, so @id never matches
            // inside @id2.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"@[a-zA-Z0-9_]+(?![a-zA-Z0-9_])");

            System.Text.RegularExpressions.MatchCollection mats = r.Matches(comm.CommandText);
            List<string> parnames = new List<string>();
            List<string> pars = new List<string>();

            foreach (System.Text.RegularExpressions.Match mat in mats)
            {
                pars.Add(mat.Value.Substring(1, mat.Value.Length - 1));
            }
            // Processes each occurrence in text order; a name used twice is visited twice.
            foreach (string parname in pars)
            {
                bool actualParmeterAdded = false;

                // Odbc and Informix bind positionally, so every occurrence needs its own
                // parameter: the first @x becomes @x_n0, the next @x_n1, counted from the names
                // bound so far.
                string nazevN = "@" + parname + "_n" + parnames.FindAll(x => x == parname).Count().ToString();
                string platformaPar = DbPlatforma.GetPlatformaString();
                // Name the parameter would have on the command: suffixed for Odbc and Informix,
                // bare for OracleClient, and @name otherwise.
                string nazevVPrikazu = (platformaPar == "Odbc" || platformaPar == "Informix")
                    ? nazevN
                    : ((platformaPar == "OracleClient") ? parname : "@" + parname);

                // A parameter already on the command is only recorded, so a name the caller
                // attached is not bound twice.
                if (comm.Parameters.Contains(nazevVPrikazu))
                {
                    parnames.Add(parname);
                }
                else if (parametry.FindAll(par => par.NazevParametru == parname).Count() != 0)
                {
                    // Find returns the entry by name; the FindAll test above guarantees one
                    // exists.
                    VelmeZo kspar = parametry.Find(parname);
                    object value = kspar.HodnotaParametru;
                    DbType dbtype = kspar.Typ;
                    ParameterDirection direction = kspar.Direction;
                    // A null value cannot be compared with =, so comparisons against this
                    // placeholder that come after a "where" become IS NULL or IS NOT NULL.
                    if (value == null || value == DBNull.Value)
                    {
                        // The lookbehind (?<=where.*) needs "where" anywhere before the match, so
                        // assignments in a SET list before WHERE stay as they are.
                        System.Text.RegularExpressions.Regex r2 = new System.Text.RegularExpressions.Regex(@"\s*=\s*@" + parname + @"\s*(?<=where.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        comm.CommandText = r2.Replace(comm.CommandText, " IS NULL ");
                        r2 = new System.Text.RegularExpressions.Regex(@"\s*<>\s*@" + parname + @"\s*(?<=where.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        comm.CommandText = r2.Replace(comm.CommandText, " IS NOT NULL ");
                        // When the rewrite removed every occurrence there is nothing left to bind;
                        // otherwise the remaining occurrences are bound with a null value.
                        if (comm.CommandText.IndexOf("@" + parname) == -1)
                        {
                            continue;
                        }
                    }
                    // GetPlatformaString uses mixed-case names here, unlike the upper-case
                    // Globals.DbPlatformaString in TrimStart.
                    switch (DbPlatforma.GetPlatformaString())
                    {
                        case "Informix":
                            // Binary data is always bound, never inlined.
                            if (value is byte[])
                            {
                                Globals.Db.AddParameter(comm, nazevN, DbType.Binary,
                                           direction, string.Empty, DataRowVersion.Default, value);
                                actualParmeterAdded = true;
                            }
                            else
                            {
                                // _removeParameter returns true when it wrote the value into the
                                // text as a literal, in which case no parameter is added.
                                if (!_removeParameter(pocetejdar, ref pocetZmenenychNaLimit, kspar, dbtype, value, ref comm, ref parametry))
                                {
                                    Globals.Db.AddParameter(comm, nazevN, dbtype,
                                                direction, string.Empty, DataRowVersion.Default, value);

                                    actualParmeterAdded = true;
                                }
                            }
                            // Only a bound occurrence turns into ?, so inlined values do not shift
                            // the positional order.
                            if (actualParmeterAdded)
                            {
                                r = new System.Text.RegularExpressions.Regex(@"@" + parname + @"(?![a-zA-Z0-9_])");
                                // Replaces just the leftmost remaining @name. Earlier occurrences
                                // are already ?, so this one matches the parameter added in the
                                // same pass.
                                comm.CommandText = r.Replace(comm.CommandText, "?", 1);
                            }
                            break;
                        case "Odbc":
                            // Binary values get an OdbcParameter of OdbcType.Binary, created
                            // directly.
                            if (value is byte[])
                            {
                                OdbcParameter op = new OdbcParameter(nazevN, OdbcType.Binary);
                                op.Value = value;
                                op.Direction = direction;
                                comm.Parameters.Add(op);
                                actualParmeterAdded = true;
                            }
                            else
                            {
                                if (!_removeParameter(pocetejdar, ref pocetZmenenychNaLimit, kspar, dbtype, value, ref comm, ref parametry))
                                {
                                    Globals.Db.AddParameter(comm, nazevN, dbtype,
                                                direction, string.Empty, DataRowVersion.Default, value);

                                    actualParmeterAdded = true;
                                }
                            }

                            // Same one-at-a-time ? replacement as for Informix.
                            if (actualParmeterAdded)
                            {
                                r = new System.Text.RegularExpressions.Regex(@"@" + parname + @"(?![a-zA-Z0-9_])");
                                comm.CommandText = r.Replace(comm.CommandText, "?", 1);
                            }
                            break;
                        case "OracleClient":
                            {
                                // Oracle strings are bound as StringFixedLength.
                                if (dbtype == DbType.String)
                                {
                                    dbtype = DbType.StringFixedLength;
                                }

                                // Oracle binds by name, so the parnames check binds each name once
                                // however often it appears.
                                if (!parnames.Contains(parname) && !_removeParameter(pocetejdar, ref pocetZmenenychNaLimit, kspar, dbtype, value, ref comm, ref parametry))
                                {
                                    Globals.Db.AddParameter(comm, parname, dbtype,
                                               direction, string.Empty, DataRowVersion.Default, value);
                                    actualParmeterAdded = true;
                                }
                            }

                            if (actualParmeterAdded)
                            {
                                r = new System.Text.RegularExpressions.Regex(@"@" + parname + @"(?![a-zA-Z0-9_])");
                                // Rewrites every occurrence to :name, which the single bound
                                // parameter serves.
                                comm.CommandText = r.Replace(comm.CommandText, ":" + parname);
                            }
                            break;
                        default:
                            // Default (SqlClient) path: one parameter per name, and the text keeps
                            // @name.
                            if (!parnames.Contains(parname) && !_removeParameter(pocetejdar, ref pocetZmenenychNaLimit, kspar, dbtype, value, ref comm, ref parametry))
                            {
                                Globals.Db.AddParameter(comm, parname, dbtype,
                                                direction, string.Empty, DataRowVersion.Default, value);
                                actualParmeterAdded = true;
                            }
                            break;
                    }
                    // Records the bound name; the Odbc suffix counter and the duplicate checks
                    // read this list.
                    if (actualParmeterAdded == true)
                    {
                        parnames.Add(parname);
                    }
                }
            }
        }

        /// <summary>
        /// Inlines a numeric value as a literal while fewer than aPocet_pro_zmenu have been
        /// inlined. It returns true when the caller must not bind the parameter.
        /// </summary>
        private static bool _removeParameter(int aPocet_pro_zmenu, ref int aZmeneno, VelmeZo kspar, DbType dbtype, object value, ref DbCommand comm, ref ParametryPrikazu parametry)
        {
            // With aPocet_pro_zmenu at 0 nothing is ever inlined.
            if (aPocet_pro_zmenu > aZmeneno)
            {
                switch (dbtype)
                {
                    case DbType.Decimal:
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                        {
                            string value2 = string.Empty;
                            if (value == null)
                            {
                                value2 = "null";
                            }
                            else if (dbtype == DbType.Decimal)
                            {
                                value2 = DecimalToDbString((decimal)value);
                            }
                            else
                            {
                                value2 = value.ToString();
                            }
                            // Replaces every "@name" substring at once with the literal, for
                            // example 1234.5 for a decimal and null for a null value.
                            comm.CommandText = comm.CommandText.Replace("@" + kspar.NazevParametru, value2.ToString());
                            aZmeneno++;
                            // Removing the entry makes later occurrences of the same name find no
                            // VelmeZo, so the binding loop skips them.
                            parametry.Remove(kspar);
                            return true;
                        }
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies values of output, input-output and return parameters back into matching VelmeZo
        /// entries, together with their DbType.
        /// </summary>
        private static void _readParameters(DbCommand comm, ref ParametryPrikazu parametry)
        {
            parametry = parametry == null ? new ParametryPrikazu() : parametry;
            if (parametry.Count == 0)
            {
                return;
            }
            List<string> parnames = new List<string>();
            // Input parameters are skipped; their values in the collection already match what was
            // sent.
            foreach (DbParameter par in comm.Parameters)
            {
                if (par.Direction == ParameterDirection.InputOutput || par.Direction == ParameterDirection.Output || par.Direction == ParameterDirection.ReturnValue)
                {
                    // Reconstructs each entry's command-side name as _addParameters built it. For
                    // Odbc and Informix the _n suffix counts the matches made so far, so @x_n0
                    // maps before @x_n1 and the last matching parameter's value wins.
                    VelmeZo parama = parametry.Find(x =>
                                ((DbPlatforma.GetPlatformaString() == "Odbc" || DbPlatforma.GetPlatformaString() == "Informix")
                                ? "@" + x.NazevParametru + "_n" + parnames.FindAll(y => y == x.NazevParametru).Count().ToString()
                                : ((DbPlatforma.GetPlatformaString() == "OracleClient") ? x.NazevParametru : "@" + x.NazevParametru)) == par.ParameterName);
                    if (parama != null)
                    {
                        // Writes the returned value into the caller's entry; that is how callers
                        // read output values.
                        parama.HodnotaParametru = par.Value;
                        parama.Typ = par.DbType;
                        parnames.Add(parama.NazevParametru);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the command through Globals.Db; configuration errors are rethrown unwrapped, and
        /// any other error is wrapped with the SQL text.
        /// </summary>
        public static DbCommand GetSqlStringCommand(string sqlCmd)
        {
            try
            {
                return Globals.Db.GetSqlStringCommand(sqlCmd);
            }
            catch (ConfigurationErrorsException x)
            {
                // Lets ConfigurationErrorsException reach callers as its own type.
                throw x;
            }
            catch (Exception x)
            {
                // Same message style as the execute methods: shorter for web apps, with type and
                // message for desktop.
                if (Globals.IsWebApp())
                {
                    throw new Exception("Při zpracování sql příkazu:'" + sqlCmd + "' nastala chyba.", x);
                }
                else
                {
                    throw new Exception("Nastala chyba " + x.GetType()?.ToString() + ": " + x.Message + " při zpracování sql příkazu:'" + sqlCmd + "'", x);
                }
            }
        }

        /// <summary>
        /// Turns a filter written against it.&lt;alias&gt; names into a SQL condition over the
        /// matching select-list expressions of sql. Only conditions on non-ignored columns are
        /// kept, joined with AND.
        /// </summary>
        public static string GetSqlFilter(string sql, string entitySqlFilterExpression, List<string> decimalRows, List<string> ignoreRows)
        {
            if (string.IsNullOrEmpty(entitySqlFilterExpression))
            {
                return "";
            }

            //Pokud by pozdeji byly hodnoty v uvozovkach je potreba jenom prvni prochazeni se vynechat

            string[] condictions = entitySqlFilterExpression.Split(new string[] { " AND ", " OR " }, StringSplitOptions.RemoveEmptyEntries);


            // Conditions with a double-quoted literal, except DATETIME ones, get UPPER(...) around
            // both the literal and the dotted names, making the comparison case-insensitive.
            foreach (var condiction in condictions)
            {
                System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex("\".*\"");
                // The greedy pattern spans from the first to the last double quote in the
                // condition.
                if (rex.IsMatch(condiction) && !condiction.Contains("DATETIME"))
                {
                    
                    string newCondiction = condiction;
                    
                    foreach (var match in rex.Matches(condiction))
                    {
                        // Example: it.jm = "abc" becomes UPPER(it.jm) = UPPER("abc").
                        newCondiction = newCondiction.Replace(match.ToString(), "UPPER(" + match.ToString() + ")");
                    }
                    System.Text.RegularExpressions.Regex rex1 = new System.Text.RegularExpressions.Regex(@"\w+\.\w+");
                    foreach (var match in rex1.Matches(condiction))
                    {
                        newCondiction = newCondiction.Replace(match.ToString(), "UPPER(" + match.ToString() + ")");
                    }
                    // The changed condition is put back into the full expression by plain text
                    // replacement.
                    entitySqlFilterExpression = entitySqlFilterExpression.Replace(condiction, newCondiction);
                }
            }

            // SQL needs single quotes, so every double quote becomes an apostrophe.
            entitySqlFilterExpression = entitySqlFilterExpression.Replace('"', '\'');
            // Drops the DATETIME marker: DATETIME"x" first became DATETIME'x' and now becomes 'x'.
            entitySqlFilterExpression = entitySqlFilterExpression.Replace("DATETIME'", "'");

            // Only AND splits here, so OR-joined conditions stay together inside one part.
            List<string> condictionWithoutOr = entitySqlFilterExpression.Split(new string[] { " AND " }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string where = "";

            // Narrows sql with CutFromRight on " from " and CutFromLeft on "select "; the loop
            // below treats the rest as comma-separated "expr AS alias" entries.
            sql = sql.CutFromRight(" from ", StringComparison.InvariantCultureIgnoreCase).CutFromLeft("select ", StringComparison.InvariantCultureIgnoreCase);

            foreach (string sloupec in sql.SplitToList<string>(','))
            {
                // " AS " is split case-sensitively, so a lower-case "as" leaves the entry whole.
                List<string> mapovaniSloupce = sloupec.Split(new string[] { " AS " }, StringSplitOptions.RemoveEmptyEntries).ToList();
                string column = mapovaniSloupce.FirstOrDefault().Trim();
                // Example: "p.jmeno AS jm" gives column p.jmeno and name jm; "p.jmeno" without an
                // alias gives name jmeno.
                string name = mapovaniSloupce.LastOrDefault().Trim().Split('.').ToList().LastOrDefault().Trim();

                // Ignored columns are compared by their last dotted part, exactly and
                // case-sensitively.
                if (!ignoreRows.Exists(ir => ir.Split('.').ToList().LastOrDefault().Equals(name)))
                {
                    // The lookahead stops it.jm from also matching it.jmeno.
                    string regex = @"it\." + name + @"(?=\W|$)";
                    System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(regex);
                    var toFilter = condictionWithoutOr.FindAll(x => rex.IsMatch(x));
                    foreach (var part in toFilter)
                    {
                        string parto = part;
                        // Decimal handling applies when any decimalRows entry occurs anywhere in
                        // the select entry.
                        if (decimalRows.Exists(dr => sloupec.Contains(dr)))
                        {
                            // Matches literals such as 12,5m or 3m with no single quote before or
                            // after them in the part.
                            System.Text.RegularExpressions.Regex rex1 = new System.Text.RegularExpressions.Regex(@"(?<!('.*))\d+,?\d*m(?!(.*'))");
                            foreach (System.Text.RegularExpressions.Match match in rex1.Matches(parto))
                            {
                                // Example: 12,5m becomes 12.5, a SQL decimal literal.
                                string textForReplace = match.ToString().Replace(',', '.').Replace("m", "");
                                System.Text.RegularExpressions.Regex rex2 = new System.Text.RegularExpressions.Regex(@"(?<!('.*))" + match.ToString() + @"(?!(.*'))");
                                parto = rex2.Replace(parto, textForReplace);
                            }
                        }
                        
                        
                        where += rex.Replace(parto.Trim(), column) + " AND ";
                    }
                }
            }
            // Removes the trailing " AND " (5 characters); with no matching condition the result
            // is an empty string.
            if (!string.IsNullOrEmpty(where))
            {
                where = where.CutFromRight(5);
            }


            return where;
        }

        /// <summary>
        /// On PostgreSQL through ODBC the date is parsed from the first ten characters as
        /// year-month-day with one-character separators, and any time part is ignored; other
        /// platforms use Globals.Db.GetDateTime.
        /// </summary>
        public static DateTime StringToDateTime(string val)
        {
            if (DbPlatforma.GetPlatformaODBC() == ODBC_PLATFORMA.POSTGRESQL)
            {
                int y = Convert.ToInt32(val.Substring(0, 4));
                int m = Convert.ToInt32(val.Substring(5, 2));
                int d = Convert.ToInt32(val.Substring(8, 2));
                return new DateTime(y, m, d);
            }
            else
            {
                return Globals.Db.GetDateTime(val);
            }
        }

        /// <summary>
        /// Returns a quoted literal. PostgreSQL gets a date-only yyyy-MM-dd, other platforms
        /// whatever Globals.Db.SetDateTime produces.
        /// </summary>
        public static string DateTimeToString(DateTime dt)
        {
            if (DbPlatforma.GetPlatformaODBC() == ODBC_PLATFORMA.POSTGRESQL)
            {
                return "'" + dt.ToString("yyyy-MM-dd") + "'";
            }
            else
            {
                return "'" + Globals.Db.SetDateTime(dt) + "'";
            }
        }

        /// <summary>
        /// null gives the unquoted keyword null.
        /// </summary>
        public static string DateTimeToString(DateTime? dt)
        {
            if (dt.HasValue)
            {
                if (DbPlatforma.GetPlatformaODBC() == ODBC_PLATFORMA.POSTGRESQL)
                {
                    return "'" + dt.Value.ToString("yyyy-MM-dd") + "'";
                }
                else
                {
                    return DateTimeToString(dt.Value);
                }
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// null gives the unquoted keyword null; other text is passed through
        /// InputChecker.ApostrofSanitize, trimmed and quoted, so "  ab " becomes 'ab'.
        /// </summary>
        public static string StringToDbString(String hodnota)
        {
            if (hodnota == null)
            {
                return "null";
            }
            hodnota = InputChecker.ApostrofSanitize(hodnota);
            // Leading and trailing whitespace is lost in the literal.
            return "'" + hodnota.Trim() + "'";
        }

        public static string IntToDbString(int cislo)
        {
            return cislo.ToString();
        }

        /// <summary>
        /// Encodes with code page 1200; null in gives null out.
        /// </summary>
        public static byte[] StringToUnicodeByteArray(string str)
        {
            Encoding encoder = Encoding.GetEncoding(1200);
            

            if (str == null)
                return null;
            else
                return encoder.GetBytes(str);
        }
        public static string IntToDbString(int? cislo)
        {
            if (!cislo.HasValue)
            {
                return "null";
            }
            return IntToDbString(cislo.Value);
        }

        public static string ShortToDbString(short cislo)
        {
            return cislo.ToString();
        }

        public static string ShortToDbString(short? cislo)
        {
            if (cislo == null)
            {
                return "null";
            }
            return ShortToDbString((short)cislo);
        }

        /// <summary>
        /// The default decimal format has no group separators, so only a decimal comma needs
        /// replacing: 1234,5 becomes 1234.5.
        /// </summary>
        public static string DecimalToDbString(decimal cislo)
        {
            return cislo.ToString().Replace(",", ".");
        }

        public static string DecimalToDbString(decimal? cislo)
        {
            if (cislo == null)
            {
                return "null";
            }
            return DecimalToDbString((decimal)cislo);
        }

        /// <summary>
        /// Same comma-to-dot replacement for double.
        /// </summary>
        public static string DoubleToDbString(double cislo)
        {
            return cislo.ToString().Replace(",", ".");
        }

        public static string DoubleToDbString(double? cislo)
        {
            if (cislo == null)
            {
                return "null";
            }
            return DoubleToDbString((double)cislo);
        }

        public static string LongToDbString(long cislo)
        {
            return cislo.ToString();
        }

        public static string LongToDbString(long? cislo)
        {
            if (cislo == null)
            {
                return "null";
            }
            return LongToDbString((long)cislo);
        }

        /// <summary>
        /// UpravHodnotu returns its input unchanged, so this equals StringToDbString.
        /// </summary>
        public static string ValueToString(string hodnota)
        {
            hodnota = UpravHodnotu(hodnota);
            return StringToDbString(hodnota);
        }

        /// <summary>
        /// Colours are stored as their Int32 form from F_Drawing.ColorToInt32.
        /// </summary>
        public static string ValueToString(System.Drawing.Color color)
        {
            return ValueToString(F_Drawing.ColorToInt32(color));
        }

        public static string ValueToString(System.Drawing.Color? color)
        {
            return ValueToString(color.HasValue ? F_Drawing.ColorToInt32(color.Value) : (int?)null);
        }

        public static string ValueToString(int hodnota)
        {
            return IntToDbString(hodnota);
        }

        public static string ValueToString(int? hodnota)
        {
            return IntToDbString(hodnota);
        }

        public static string ValueToString(short hodnota)
        {
            return ShortToDbString(hodnota);
        }

        public static string ValueToString(short? hodnota)
        {
            return ShortToDbString(hodnota);
        }

        public static string ValueToString(decimal hodnota)
        {
            return DecimalToDbString(hodnota);
        }

        public static string ValueToString(decimal? hodnota)
        {
            return DecimalToDbString(hodnota);
        }

        public static string ValueToString(double hodnota)
        {
            return DoubleToDbString(hodnota);
        }

        public static string ValueToString(double? hodnota)
        {
            return DoubleToDbString(hodnota);
        }

        public static string ValueToString(DateTime hodnota)
        {
            return DateTimeToString(hodnota);
        }

        public static string ValueToString(DateTime? hodnota)
        {
            return DateTimeToString(hodnota);
        }

        public static string ValueToString(long? hodnota)
        {
            return LongToDbString(hodnota);
        }

        public static string ValueToString(long hodnota)
        {
            return LongToDbString(hodnota);
        }

        /// <summary>
        /// Picks the typed formatter by runtime type. A boxed nullable with a value arrives as its
        /// underlying type, so the non-nullable branch handles it.
        /// </summary>
        public static string ValueToString(object hodnota)
        {
            // hodnota must not be null, since GetType is called on it; DBNull is the way to pass a
            // missing value.
            Type zadany = hodnota.GetType();
            if (zadany == typeof(string))
            {
                return ValueToString((string)hodnota);
            }
            else if (zadany == typeof(short))
            {
                return ValueToString((short)hodnota);
            }
            else if (zadany == typeof(short?))
            {
                return ValueToString((short?)hodnota);
            }
            else if (zadany == typeof(int))
            {
                return ValueToString((int)hodnota);
            }
            else if (zadany == typeof(int?))
            {
                return ValueToString((int?)hodnota);
            }
            else if (zadany == typeof(long))
            {
                return ValueToString((long)hodnota);
            }
            else if (zadany == typeof(long?))
            {
                return ValueToString((long?)hodnota);
            }
            else if (zadany == typeof(decimal))
            {
                return ValueToString((decimal)hodnota);
            }
            else if (zadany == typeof(decimal?))
            {
                return ValueToString((decimal?)hodnota);
            }
            else if (zadany == typeof(double))
            {
                return ValueToString((double)hodnota);
            }
            else if (zadany == typeof(double?))
            {
                return ValueToString((double?)hodnota);
            }
            else if (zadany == typeof(DateTime))
            {
                return ValueToString((DateTime)hodnota);
            }
            else if (zadany == typeof(DateTime?))
            {
                return ValueToString((DateTime?)hodnota);
            }
            else if (zadany == typeof(System.Drawing.Color))
            {
                return ValueToString((System.Drawing.Color)hodnota);
            }
            else if (zadany == typeof(System.Drawing.Color?))
            {
                return ValueToString((System.Drawing.Color?)hodnota);
            }
            else if (zadany == typeof(DBNull))
            {
                // DBNull becomes the unquoted keyword null.
                return "null";
            }
            else if (zadany == typeof(byte[]))
            {
                // Bytes are shown as a size marker, for example Byte[16], not as a literal;
                // GetGeneratedQuery relies on this for readable output.
                return string.Format("Byte[{0}]", ((byte[])hodnota).Length);
            }
            else
            {
                // Any other type throws instead of producing a literal.
                throw new Exception("Funkce 'SqlPrikaz.ValueToString(object hodnota)' není pro datový typ '" + zadany.Name + "' parametru hodnota implementována.");
            }
        }



        /// <summary>
        /// An empty table yields null, which ExecuteScalarInt32 turns into 0.
        /// </summary>
        public static int SelectMax(string tabulka, string sloupec)
        {
            return ExecuteScalarInt32("select max(" + sloupec + ") from " + tabulka, 0);
        }

        /// <summary>
        /// Identity hook used by ValueToString(string).
        /// </summary>
        public static string UpravHodnotu(String value)
        {
            return value;
        }

        #endregion

        #region funkce

        /// <summary>
        /// Selects the execution method inside _logujPrikazStart and labels the trace lines.
        /// </summary>
        private enum SqlCommandType
        {
            Reader,
            Scalar,
            NonQuery
        }

        private static object _logujPrikazStart(System.Data.Common.DbCommand comm, SqlCommandType type = SqlCommandType.Reader)
        {
            return _logujPrikazStart(comm, out _, type);
        }

        /// <summary>
        /// Executes the command while writing trace lines: scalar and non-query results are
        /// returned directly. A reader that returned rows is consumed for the log, closed, and
        /// reported through runCommAgain so the caller runs it again.
        /// </summary>
        private static object _logujPrikazStart(System.Data.Common.DbCommand comm, out bool runCommAgain, SqlCommandType type = SqlCommandType.Reader)
        {
            object retObj = null;
            // Defaults to false so that non-reader calls and readers without fields need no rerun.
            runCommAgain = false;
            if (BraneVioListener.IsEnabled())
            {
                int pocetSl = 0;
                int pocetZaz = 0;
                int pocetZas = 0;
                IDataReader dr = null;

                try
                {
                    // Timestamps with seven fractional digits let the trace show time spent on the
                    // server.
                    BraneVio.WriteLine("Execute SQL Command (" + Enum.GetName(type.GetType(), type) + "): " + DateTime.Now.ToString("HH:mm:ss.fffffff"));
                    BraneVio.WriteLine("Command Text: " + comm.CommandText);
                    // Only values sent to the server are logged before execution; outputs are
                    // logged after it.
                    foreach (System.Data.Common.DbParameter parameter in comm.Parameters)
                    {
                        if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                        {
                            BraneVio.WriteLine(parameter.Direction.ToString() + " Parameter " + parameter.ParameterName + ": " + parameter.Value.ToString());
                        }
                    }
                    switch (type)
                    {
                        // Scalar: runs on its own connection, which is disposed right after the
                        // value is read.
                        case SqlCommandType.Scalar:
                            using (DbConnection conn = Globals.Db.CreateConnection())
                            {
                                ConnectionPrepareAndOpen(conn, comm);
                                retObj = comm.ExecuteScalar();
                            }
                            // Counts for the log: one column, one row unless the value is null,
                            // and -1 records affected.
                            pocetSl = 1;
                            pocetZaz = (retObj == null || retObj == DBNull.Value) ? 0 : 1;
                            pocetZas = -1;
                            break;
                        // Non-query: the affected count becomes the returned object.
                        case SqlCommandType.NonQuery:
                            using (DbConnection conn = Globals.Db.CreateConnection())
                            {
                                ConnectionPrepareAndOpen(conn, comm);
                                retObj = comm.ExecuteNonQuery();
                            }
                            pocetSl = 0;
                            pocetZaz = 0;
                            // Unboxes the count for the log; the caller unboxes the same object.
                            pocetZas = (int)retObj;
                            break;
                        // Reader: the connection closes together with the reader.
                        default:
                            ConnectionPrepareAndOpen(Globals.Db.CreateConnection(), comm);
                            // Wrapped through ToTDataReader, like the ordinary path in
                            // ExecuteReader.
                            dr = comm.ExecuteReader(CommandBehavior.CloseConnection).ToTDataReader();
                            pocetSl = dr.FieldCount;
                            pocetZas = dr.RecordsAffected;
                            break;
                    }
                    // Marks the end of the server call before any rows are read.
                    BraneVio.WriteLine("Server CallBack: " + DateTime.Now.ToString("HH:mm:ss.fffffff"));
                    if (type == SqlCommandType.Reader)
                    {
                        BraneVio.WriteLine("Connection: " + _connStringBezHesla(comm.Connection.ConnectionString));
                        BraneVio.WriteLine("State of The Connection: " + comm.Connection.State.ToString());
                    }
                    foreach (System.Data.Common.DbParameter parameter in comm.Parameters)
                    {
                        if (parameter.Direction == ParameterDirection.Output || parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.ReturnValue)
                        {
                            BraneVio.WriteLine(parameter.Direction.ToString() + " Parameter " + parameter.ParameterName + ": " + parameter.Value.ToString());
                        }
                    }
                    // The table is filled only for readers with fields; for other command types it
                    // stays empty.
                    DataTable dt = new DataTable();
                    if (dr != null)
                    {
                        // Loading the rows consumes the reader, which is why runCommAgain is set.
                        if (dr.FieldCount > 0)
                        {
                            dt.Load(dr);
                            BraneVio.WriteLine("Data Loaded: " + System.DateTime.Now.ToString("HH:mm:ss.fffffff"));
                            pocetZaz = dt.Rows.Count;
                            // The caller must execute again to get a fresh reader.
                            runCommAgain = true;
                        }
                        else
                        {
                            // A reader without result columns is returned as is and not closed in
                            // the finally block.
                            retObj = dr;
                        }
                    }
                    if (type != SqlCommandType.Scalar)
                        BraneVio.WriteLine("Records Affected: " + pocetZas.ToString());
                    if (type == SqlCommandType.Reader)
                    {
                        BraneVio.WriteLine("Field Count: " + pocetSl.ToString());
                        BraneVio.WriteLine("Rows Count: " + pocetZaz.ToString());
                    }
                    // Rows are dumped only for readers that returned data.
                    if (dt.Rows.Count > 0)
                    {
                        BraneVio.WriteLine("Data:");
                        // The BraneVioVynechatData setting suppresses row values and keeps only
                        // the counts.
                        if (!AppConfiguration.GetAppSetting<bool>("BraneVioVynechatData", false))
                        {
                            foreach (System.Data.DataRow dataRow in dt.Rows)
                            {
                                String dataText = string.Empty;
                                for (int i = 0; i < dt.Columns.Count; i++)
                                {
                                    if (dataRow[i] == null || dataRow[i] == System.DBNull.Value)
                                    {
                                        dataText += "null; ";
                                    }
                                    else
                                    {
                                        dataText += dataRow[i].ToString() + "; ";
                                    }
                                }
                                BraneVio.WriteLine(dataText);
                            }
                        }
                    }
                    else if (type == SqlCommandType.Scalar)
                    {
                        string dataText = string.Empty;
                        if (retObj == null || retObj == DBNull.Value)
                        {
                            dataText += "Data: null";
                        }
                        else
                        {
                            dataText += "Data: " + ((AppConfiguration.GetAppSetting<bool>("BraneVioVynechatData", false)) ? "" : retObj?.ToString());
                        }
                        BraneVio.WriteLine(dataText);
                    }
                }
                catch (System.Exception x)
                {
                    // Logs the exception HTML-encoded and rethrows it to the calling Execute
                    // method, which wraps it.
                    BraneVio.WriteLine("Error Tracing Sql Command: " + x.ToString().HtmlEncode());
                    throw x;
                }
                finally
                {
                    // Logs whether a second execution will follow.
                    if (type == SqlCommandType.Reader & runCommAgain)
                    {
                        BraneVio.WriteLine("Execute SQL Command Again: " + DateTime.Now.ToString("HH:mm:ss.fffffff"));
                    }
                    else
                    {
                        BraneVio.WriteLine("SQL Command End");
                    }
                    // Releases the consumed reader, and with it the connection, once its rows were
                    // logged.
                    if (runCommAgain && dr != null)
                    {
                        if (!dr.IsClosed)
                        {
                            dr.Close();
                        }
                        dr.Dispose();
                    }
                }
            }
            return retObj;
        }

        /// <summary>
        /// Closing trace lines for the second reader execution; nothing is written when tracing is
        /// off.
        /// </summary>
        private static void _logujPrikazEnd()
        {
            if (BraneVioListener.IsEnabled())
            {
                BraneVio.WriteLine("Server CallBack Again: " + DateTime.Now.ToString("HH:mm:ss.fffffff"));
                BraneVio.WriteLine("SQL Command End");
            }
        }

        /// <summary>
        /// Loguje Prikaz a Další Info.
        /// </summary>
        private static void _logujPrikaz(object sender, SqlPrikazEventArgs e)
        {
            // Logs a command with its rows from the event arguments; e.Data must be an ArrayList
            // of ArrayList rows. Any exception is swallowed so logging never breaks the caller.
            try
            {
                BraneVio.WriteLine("SQL Command " + DateTime.Now.ToLongTimeString());
                BraneVio.WriteLine("Connection: " + _connStringBezHesla(e.DbCommand.Connection.ConnectionString));
                BraneVio.WriteLine("State of the connection: " + e.DbCommand.Connection.State.ToString());
                BraneVio.WriteLine("Command text: " + e.DbCommand.CommandText);
                BraneVio.WriteLine("Rows Count: " + e.PocetZaznamu.ToString());
                BraneVio.WriteLine("Data:");
                // Each inner list is one row; its values are written separated by "; ".
                foreach (System.Collections.ArrayList ar in (System.Collections.ArrayList)e.Data)
                {
                    String dataText = string.Empty;
                    foreach (object value in ar)
                    {
                        if (value == null)
                        {
                            dataText += "null; ";
                        }
                        else
                        {
                            dataText += value.ToString() + "; ";
                        }
                    }
                    BraneVio.WriteLine(dataText);
                }
            }
            catch { }
        }

        /// <summary>
        /// Zjistí počet sloupců ze sql dotazu.
        /// </summary>
        /// <param name="sql">SQL dotaz</param>
        /// <returns>počet zadaných sloupců, 0 pokud se nejedná o funkci zdrojovnice nebo z obecný sql příkaz</returns>
        public static int PocSloupcu(string sql)
        {
            // The text is trimmed and lower-cased before any check.
            sql = sql.Trim().ToLower();

            if (sql == null || sql == "")
            {
                return 0;
            }

            // Text shorter than six characters throws ArgumentOutOfRangeException here rather than
            // the message below.
            if (sql.Substring(0, 6) != "select")
            {
                throw new Exception("Funkci 'pocSloupcu' lze použít jedině pro příkaz select.");
            }
            else
            {
                // The text must contain "from"; the column part is what lies between "select" and
                // it.
                int pos = sql.IndexOf("from");
                if (sql.Substring("select".Length, pos - "select".Length).Trim().Length == 0)
                {
                    return 0;
                }
                else
                {
                    // Returns the number of commas anywhere in the text plus one: "select a, b
                    // from t" gives 2.
                    return F_String.PocetVyskytu(sql, ",") + 1;
                }
            }
        }

        public static string CastkaToDbString(decimal cislo)
        {
            return DecToDbString(cislo);
        }

        /// <summary>
        /// Same comma-to-dot rule as DecimalToDbString.
        /// </summary>
        public static string DecToDbString(decimal cislo)
        {
            string dec = cislo.ToString();
            if ((dec).IndexOf(',') > -1)
            {
                dec = dec.Replace(',', '.');
            }
            return dec;
        }

        #region INFO_BLOB

        /// <summary>
        /// Provede zápis informace do infotabulky INFO_BLOB
        /// </summary>
        /// <param name="id">identifikátor záznamu v databázi</param>
        /// <param name="pouziti">typ použití (číselník)</param>
        /// <param name="tInformace">string, který se má zapsat do databáze</param>
        /// <param name="dbarch">pokud funkce běží v kontextu manipulace s daty</param>
        /// <param name="kodovani">kódovaní zapisovaného řetězce infoblob.informace</param>
        /// <param name="komprese">komprimace infoblob.informace</param>
        /// <param name="pripona">koncovka souboru pro práci se souborem jako celkem</param>
        public static void SaveTextToInfoBlob(ref int? id, decimal? os_cislo, short? cislo_pom, short pouziti, DateTime? datum_od, DateTime? datum_do,
                                                string tInformace,
                                                bool deleteIfNull,
                                                int? kodovani = null, short? komprese = null, string pripona = null, bool dbarch = true)
        {
            // Stores text in INFO_BLOB encoded with kodovani, or code page 1200 by default. The
            // code page is stored with the data so readers decode it correctly. With dbarch the
            // old and new text are also recorded through DBArch.Insert.
            System.Text.Encoding encoding;
            
            // The chosen encoding's CodePage is what gets saved, so the default is stored as 1200.
            if (!kodovani.HasValue)
                encoding = System.Text.Encoding.GetEncoding(1200);
            else
                encoding = System.Text.Encoding.GetEncoding(kodovani.Value);

            // odlozit holds the previous text for the archive record.
            string odlozit = null;
            if (id != null)
            {
                // The old text must be read before the write, which overwrites it.
                odlozit = SqlPrikaz.ExecuteScalarBlobString((int)id);
            }

            // A null text gives null data; deleteIfNull is passed on and decides what
            // InfoBlob.Write does with it.
            byte[] data = ((tInformace == null) ? null : encoding.GetBytes(tInformace));

            // The dbarch false branch passes false to the write, so it is not archived there
            // either.
            if (dbarch)
                SaveByteToInfoBlob(ref id, os_cislo, cislo_pom, pouziti, datum_od, datum_do, data, deleteIfNull, encoding.CodePage, komprese, pripona);
            else
                SaveByteToInfoBlob(ref id, os_cislo, cislo_pom, pouziti, datum_od, datum_do, data, deleteIfNull, encoding.CodePage, komprese, pripona, false);

            // Frame 1 of a stack trace taken here is the direct caller, named in the archive
            // record as Type.Method.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            if (dbarch)
                DBArch.Insert(
                "info_blob", "informace", odlozit, tInformace,
                                "id=" + id.ToString() + " AND pouziti=" + pouziti.ToString() +
                                " AND os_cislo=" + ((os_cislo == null) ? "null" : os_cislo.ToString()) + " AND cislo_pom=" + ((cislo_pom == null) ? "null" : cislo_pom.ToString()) +
                                " | kodovani=" + ((kodovani == null) ? "null" : kodovani.ToString()) + " AND komprese=" + ((komprese == null) ? "null" : komprese.ToString()),
                                stackTrace.GetFrame(1)?.GetMethod()?.DeclaringType?.Name + "." + stackTrace.GetFrame(1)?.GetMethod()?.Name
                );
        }

        /// <summary>
        /// Provede zápis Byte data do infotabulky INFO_BLOB
        /// </summary>
        /// <param name="id">identifikátor záznamu v databázi</param>
        /// <param name="pouziti">typ použití (číselník)</param>
        /// <param name="bInformace">Byte,který se má zapsat do databáze</param>
        /// <param name="dbarch">pokud funkce běží v kontextu manipulace s daty</param>
        /// <param name="kodovani">kódovaní ukládaného řetězce infoblob.informace</param>
        /// <param name="komprese">komprimace infoblob.informace</param>
        /// <param name="pripona">koncovka souboru pro práci se souborem jako celkem</param>
        public static void SaveByteToInfoBlob(ref int? id, decimal? os_cislo, short? cislo_pom, short pouziti, DateTime? datum_od, DateTime? datum_do,
                                                        byte[] bInformace,
                                                        bool deleteIfNull,
                                                        int? kodovani, short? komprese, string pripona, bool dbarch = true)
        {

            // Forwards to InfoBlob.InfoBlob.Write; the extra false in the second branch switches
            // its archiving off.
            if(dbarch)
                InfoBlob.InfoBlob.Write(ref id, os_cislo, cislo_pom, pouziti, datum_od, datum_do, bInformace, deleteIfNull, kodovani, komprese, pripona);
            else
                InfoBlob.InfoBlob.Write(ref id, os_cislo, cislo_pom, pouziti, datum_od, datum_do, bInformace, deleteIfNull, kodovani, komprese, pripona, false);
        }

        /// <summary>
        /// Provede čtení z infotabulky INFO_BLOB
        /// </summary>
        /// <param name="id">identifikátor záznamu v databázi</param>
        public static byte[] LoadByteFromInfoBlob(int id)
        {
            return InfoBlob.InfoBlob.Read(id);
        }

        /// <summary>
        /// Provede odstranění info z infotabulky INFO_BLOB
        /// </summary>
        /// <param name="pouziti">typ použití (číselník)</param>
        /// <param name="id">identifikátor záznamu v databázi</param>
        public static void DeleteInfoBlob(short pouziti, int id)
        {
            InfoBlob.InfoBlob.Delete(pouziti, id);
        }

        #endregion

        /// <summary>
        /// Potvrdi prikaz databáze vyžívající databáze oracle
        /// </summary>
        public static void Commit()
        {
            // Without a transaction in the session there is nothing to do.
            if (DbTrans == null)
                return;

            // Commits only while the IsolationLevel setting is still set; the transaction is
            // disposed and cleared either way.
            if (IsDbTransaction())
            {
                DbTrans.Commit();
            }
            if (DbTrans != null)
            {
                DbTrans.Dispose();
            }
            DbTrans = null;
        }

        /// <summary>
        /// Mirrors Commit: rolls back only while IsolationLevel is set, then disposes and clears
        /// the session variable.
        /// </summary>
        public static void Rollback()
        {
            if (DbTrans == null)
                return;

            if (IsDbTransaction())
            {
                DbTrans.Rollback();
            }

            if (DbTrans != null)
            {
                DbTrans.Dispose();
            }
            DbTrans = null;
        }

        /// <summary>
        /// Starts a transaction on conn with the configured isolation level and stores it in the
        /// session. An empty setting stores null, which clears any previous transaction.
        /// </summary>
        public static void BeginTransaction(DbConnection conn)
        {
            // This local variable hides the static property until the assignment at the end.
            DbTransaction DbTrans = null;

            string isolation = "";
            if (IsDbTransaction(ref isolation))
            {
                // Names are compared in lower case exactly; anything else, including
                // "ReadCommitted", maps to Unspecified.
                if (isolation == "chaos")
                    DbTrans = conn.BeginTransaction(IsolationLevel.Chaos);
                else if (isolation == "readcommitted")
                    DbTrans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                else if (isolation == "readuncommitted")
                    DbTrans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                else if (isolation == "repeatableread")
                    DbTrans = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                else if (isolation == "serializable")
                    DbTrans = conn.BeginTransaction(IsolationLevel.Serializable);
                else if (isolation == "snapshot")
                    DbTrans = conn.BeginTransaction(IsolationLevel.Snapshot);
                else
                    DbTrans = conn.BeginTransaction(IsolationLevel.Unspecified);
            }

            // Publishing through the property stores the transaction in SessionInfo, where
            // ConnectionPrepareAndOpen picks it up.
            SqlPrikaz.DbTrans = DbTrans;
        }

        /// <summary>
        /// Trimmed OracleVychoziSchema setting, empty when absent.
        /// </summary>
        public static string VychoziSchema
        {
            get
            {
                return AppConfiguration.GetAppSetting<string>("OracleVychoziSchema", string.Empty).Trim();
            }
        }

        /// <summary>
        /// The transaction lives in the SessionInfo variable "DbTrans", so each session has its
        /// own; ConnectionPrepareAndOpen attaches it to every command.
        /// </summary>
        public static DbTransaction DbTrans
        {
            get
            {
                // The cast yields null when the variable holds nothing.
                return (DbTransaction)SessionInfo.GetVariable("DbTrans");
            }
            set
            {
                SessionInfo.SetVariable("DbTrans", value);
            }
        }

        /// <summary>
        /// Paired with TrimEnd to wrap an expression: TrimStart + "jmeno" + TrimEnd gives
        /// RTRIM(jmeno) on SQLCLIENT and TRIM(jmeno) on the other listed platforms.
        /// </summary>
        public static string TrimStart
        {
            get
            {
                if (Globals.DbPlatformaString == "SQLCLIENT")
                {
                    return "RTRIM(";
                }
                else if (Globals.DbPlatformaString == "ORACLECLIENT" || Globals.DbPlatformaString == "ODBC" || Globals.DbPlatformaString == "INFORMIX")
                {
                    return "TRIM(";
                }

                return "";
            }
        }

        /// <summary>
        /// Closing parenthesis for TrimStart; on an unlisted platform both are empty and the
        /// expression stays bare.
        /// </summary>
        public static string TrimEnd
        {
            get
            {
                if (Globals.DbPlatformaString == "SQLCLIENT" || Globals.DbPlatformaString == "ORACLECLIENT" || Globals.DbPlatformaString == "ODBC" || Globals.DbPlatformaString == "INFORMIX")
                {
                    return ")";
                }

                return "";
            }
        }

        /// <summary>
        /// Returns an open connection with a transaction started, or null when IsolationLevel is
        /// not configured. The caller owns the connection and must finish with Commit or Rollback.
        /// </summary>
        public static DbConnection CreateConnectionWithTrans()
        {
            // Clears any earlier session transaction before deciding.
            DbTrans = null;
            // The setting is read here and again in BeginTransaction.
            if (IsDbTransaction())
            {
                DbConnection conn = Globals.Db.CreateConnection();
                conn.Open();
                // Adds the APP entry after the connection has already been opened.
                AddParamAppNameToConnectionString(conn);
                BeginTransaction(conn);
                return conn;
            }
            return null;
        }

        /// <summary>
        /// Builds "column [NOT] IN (...)" from literal values; an empty list returns an empty
        /// string.
        /// </summary>
        public static string GetINclause(string column, List<object> values, bool in_clause = true)
        {
            if (values.Count == 0)
                return "";

            string where = "";
            // Oracle with more than 1000 values splits into groups of 1000.
            bool limitSedm = Globals.DbPlatformaString == "ORACLECLIENT" && values.Count > 1000;
            for (int i = 0; i < values.Count; i++)
            {
                if (i == 0)
                    where = column + (in_clause == false ? " NOT" : "") + " IN (";
                else
                    if (limitSedm && i % 1000 == 0)
                    where += ") or " + column + " IN (";
                else
                    where += ", ";


                where += ValueToString(values[i]);
            }
            where += ")";
            // Example on Oracle with 2500 values: " (col IN (v0..v999) or col IN (v1000..v1999) or
            // col IN (v2000..v2499)) ".
            if (limitSedm)
                where = " (" + where + ") ";
            return where;
        }

        /// <summary>
        /// Sestaví příkaz INSERT do zadané tabulky z pole názvů sloupců a pole hodnot daných sloupců.
        /// </summary>
        /// <param name="aTableName">nazev tabulky</param>
        /// <param name="aCol">pole názvy sloupců</param>
        /// <param name="aVal">pole hodnot daného sloupce</param>
        public static string GetInsertString(string aTableName, string[] aCol, object[] aVal)
        {
            // Builds an INSERT with literal values; aVal must hold at least as many items as aCol.
            // Example: ("t", {"a","b"}, {5,"x"}) gives INSERT INTO t (a,b) VALUES (5,'x').
            string insert = "INSERT INTO " + aTableName + " (";
            string names = "";
            string values = "";
            for (int i = 0; i < aCol.Length; ++i)
            {
                string comma = "";
                if (i < aCol.Length - 1)
                {
                    comma = ",";
                }
                names += aCol[i] + comma;

                // null and DBNull both become NULL.
                object hodnota = aVal[i];
                if (hodnota != null && hodnota != DBNull.Value)
                {
                    Type typ = hodnota.GetType();
                    if (typ == typeof(string))
                    {
                        string s = Convert.ToString(hodnota);
                        // An empty string becomes '' without passing through InputChecker.Text.
                        if (s.Length == 0)
                        {
                            values += "''" + comma;
                        }
                        else
                        {
                            // Column-aware processing by InputChecker.Text before the value is
                            // quoted.
                            s = InputChecker.Text(s, aCol[i]);

                            // A value in braces is inserted as is, braces included and without
                            // quotes.
                            if (s.StartsWith("{") && s.EndsWith("}"))
                            {
                                values += s + comma;
                            }
                            else
                            {
                                // StringToDbString also trims the value.
                                values += SqlPrikaz.StringToDbString(s) + comma;
                            }

                        }
                    }
                    else if (typ == typeof(DateTime))
                    {

                        // Dates use the platform literal from DateTimeToString.
                        string s = SqlPrikaz.DateTimeToString((DateTime)hodnota);
                        values += s + comma;
                    }
                    else
                    {
                        // Other types are written by Convert.ToString in the current culture.
                        values += Convert.ToString(hodnota) + comma;
                    }
                }
                else
                {
                    values += "NULL" + comma;
                }
            }
            insert += names + ") VALUES (" + values + ")";
            return insert;
        }

        /// <summary>
        /// Nakopíruje záznamy naplňující podmínku do jiné tabulky přímo na databázi bez KS rozhraní.
        /// </summary>
        /// <param name="srcTable">zdrojová tabulka, ke kopírování.</param>
        /// <param name="dstTable">cílová tabulka, kam se zkopírují proting.</param>
        /// <param name="where">podmínka, kterou musí zdrojový záznam splňovat pro to aby byl zkopírován.</param>
        /// <returns>
        /// Počet zkopírovaných záznamů obsahuje požadované pole.
        /// </returns>

        public static int InsertIntoSelectFrom(string srcTable, string dstTable, string where, ParametryPrikazu pars, bool dbarch = false)
        {
            // Copies matching rows from srcTable to dstTable one INSERT per row, with literal
            // values, and returns the number of rows inserted.
            int result = 0;
            // where is appended as raw text; pars binds any placeholders it contains.
            DataTable dt = ExecuteCommand("select * from " + srcTable + (string.IsNullOrEmpty(where) ? "" : " where " + where), ref pars);

            if (dt != null && dt.Rows.Count > 0)
            {
                string cols = "";
                // Column names come lower-cased from the source result, so dstTable needs columns
                // of the same names.
                foreach (DataColumn dc in dt.Rows[0].Table.Columns)
                {
                    if (cols.Length > 0) { cols += ","; }
                    cols += dc.ColumnName.ToLower();
                }

                foreach (DataRow dr in dt.Rows)
                {
                    string vals = "";

                    foreach (DataColumn dc in dr.Table.Columns)
                    {
                        if (vals.Length > 0) { vals += ","; }
                        // Cells go through ValueToString(object): DBNull becomes null and byte
                        // arrays become a Byte[n] marker.
                        vals += ValueToString(dr[dc]);
                    }

                    // Each insert is its own call and connection; a failure stops the loop after
                    // the rows already inserted.
                    ExecuteNonQuery("insert into " + dstTable + " (" + cols + ") values (" + vals + ")", dbarch);

                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a database value to T. Nullable and reference types give default for null or
        /// DBNull; non-nullable value types throw ChybaException.
        /// </summary>
        private static T DbValueToValue<T>(object dbValue)
        {
            T typedValue;

            Type requestedType = typeof(T);
            // Nullable<T> is checked first because it is also a value type.
            if (requestedType.IsGenericType && requestedType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (dbValue == null || dbValue == DBNull.Value)
                    return default(T);
            }
            else if (requestedType.IsValueType)
            {
                if (dbValue == null)
                    throw new ChybaException("Hodnotu null není možné převést na typ " + requestedType.FullName);
                if (dbValue == DBNull.Value)
                    throw new ChybaException("Databázovou hodnotu DbNull není možné převést na typ " + requestedType.FullName);
            }
            else
            {
                if (dbValue == null || dbValue == DBNull.Value)
                    return default(T);
            }

            try
            {
                // Converts to the underlying type, since Convert.ChangeType cannot target
                // Nullable<> directly.
                requestedType = Nullable.GetUnderlyingType(requestedType) ?? requestedType;
                // ChangeType rounds when narrowing: 5.5m becomes 6 and 4.5m becomes 4 for int.
                typedValue = (T)Convert.ChangeType(dbValue, requestedType);
            }
            catch (Exception e)
            {
                throw new NoticeException("Problém při konverzi hodnoty " + dbValue?.ToString() + " na typ" + requestedType.FullName + ": " + e.Message);
            }

            return typedValue;
        }

        /// <summary>
        /// For a non-nullable value type a missing result throws ChybaException; the overloads with
        /// empty return the fallback instead.
        /// </summary>
        public static T ExecuteScalar<T>(string sqlCmd)
        {
            object result = ExecuteScalar(sqlCmd, (ParametryPrikazu)null);
            return DbValueToValue<T>(result);
        }

        public static T ExecuteScalar<T>(string sqlCmd, ref ParametryPrikazu pars)
        {
            object result = ExecuteScalar(sqlCmd, ref pars);
            return DbValueToValue<T>(result);
        }

        public static T ExecuteScalar1P<T>(string sqlCmd, VelmeZo parametr)
        {
            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(parametr);
            object result = ExecuteScalar(sqlCmd, ref pars);
            return DbValueToValue<T>(result);
        }

        /// <summary>
        /// Vrací skalar.
        /// </summary>
        /// <param name="sqlCmd">SQL prikaz.</param>
        /// <param name="empty">Výchozí hodnota pro případ, že DB vrátí null.</param>
        /// <param name="pars">Parametry pro SQL příkaz.</param>
        public static T ExecuteScalar<T>(string sqlCmd, T empty, ref ParametryPrikazu pars)
        {
            // null and DBNull are handled here, so DbValueToValue receives only real values.
            object result = ExecuteScalar(sqlCmd, ref pars);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            return DbValueToValue<T>(result);
        }

        /// <summary>
        /// Single-parameter form with a fallback value.
        /// </summary>
        public static T ExecuteScalar1P<T>(string sqlCmd, T empty, VelmeZo parametr)
        {
            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(parametr);
            object result = ExecuteScalar(sqlCmd, ref pars);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            return DbValueToValue<T>(result);
        }

        /// <summary>
        /// Vrací skalar.
        /// </summary>
        /// <param name="sqlCmd">SQL prikaz.</param>
        /// <param name="empty">Výchozí hodnota pro případ, že DB vrátí null.</param>
        public static T ExecuteScalar<T>(string sqlCmd, T empty)
        {
            // Passing an explicit null picks the ref overload, which starts with an empty
            // collection.
            object result = ExecuteScalar(sqlCmd, (ParametryPrikazu)null);
            if (result == DBNull.Value || result == null)
            {
                return empty;
            }
            return DbValueToValue<T>(result);
        }

        /// <summary>
        /// Rebuilds the command text with literal values in place of its bound parameters, for
        /// display and logging.
        /// </summary>
        public static string GetGeneratedQuery(System.Data.Common.DbCommand comm)
        {
            string commex = comm.CommandText;

            foreach (System.Data.Common.DbParameter dbparam in comm.Parameters)
            {
                string param = dbparam.ParameterName;
                // Strips a leading @ so the name matches how the text refers to it on each
                // platform.
                if (param.Substring(0, 1) == "@")
                {
                    param = param.Substring(1);
                }
                switch (DbPlatforma.GetPlatformaString())
                {
                    case "Informix":
                    case "Odbc":
                        // Positional platforms: each parameter fills the next ?, located through
                        // DBArch.PrepareString, which must keep the character positions of the
                        // original text.
                        int pos = DBArch.PrepareString(commex, '-').IndexOf("?");
                        if (pos >= 0)
                        {
                            commex = commex.Remove(pos, 1);
                            commex = commex.Insert(pos, ValueToString(dbparam.Value));
                        }
                        break;
                    case "OracleClient":
                        // Oracle text uses :name; the lookahead keeps :id from matching inside
                        // :id2.
                        System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@":" + param + @"(?![a-zA-Z0-9_])");
                        commex = r.Replace(commex, ValueToString(dbparam.Value));
                        break;
                    default:
                        // Default platforms keep @name in the text.
                        System.Text.RegularExpressions.Regex r2 = new System.Text.RegularExpressions.Regex(@"@" + param + @"(?![a-zA-Z0-9_])");
                        commex = r2.Replace(commex, ValueToString(dbparam.Value));
                        break;
                }
            }
            return commex;
        }

        /// <summary>
        /// Adds value under a generated name and returns its placeholder, ready to place in SQL
        /// text.
        /// </summary>
        public static string AddPar(object value, ref ParametryPrikazu pars)
        {
            // The name comes from the current count: with two entries already present the next is
            // par003.
            string parname = "par" + (pars.Count() + 1).ToString("000");

            pars.Add(new VelmeZo(parname, value));
            return ("@" + parname);
        }

        /// <summary>
        /// Returns (session available, session running) for MSSQL stepping. Only SqlClient takes
        /// part; a running session reports (true, true).
        /// </summary>
        public static (bool, bool) EnabledMSSQLSeance()
        {
            // Other platforms never take part.
            if (DbPlatforma.GetPlatformaString() != "SqlClient")
            {
                return (false, false);
            }

            // A session already running needs no lookup.
            if (Globals.MSSQLKrokovaniSeance?.Running ?? false)
            {
                return (true, true);
            }

            // ## marks a SQL Server global temporary table shared across connections; MIN picks
            // one waiting session by name.
            string sql = @"
                SELECT MIN(session_name)  
                   FROM ##KS_Monitoring
                   WHERE session_status = 'WAITING';
                ";

            try
            {
                string pom = SqlPrikaz.ExecuteScalar<string>(sql).SafeTrim();

                if (string.IsNullOrEmpty(pom))
                {
                    return (false, false);
                }

                // Remembers the session found with Running false; MSSQLSeanceStart claims it
                // afterwards.
                Globals.MSSQLKrokovaniSeance =
                    new MSSQLKrokovaniSeance
                    {
                        AppName = pom,
                        Running = false
                    };
            }
            catch (Exception ex)
            {
                // Any failure, such as the table not existing, is logged and reported as no
                // session.
                BraneVio.WriteLine($"Nelze zjistit MSSQL seanci pro KS_Monitoring: {ex.Message}");
                return (false, false);
            }

            // A session is available but not yet started.
            return (true, false);
        }

        /// <summary>
        /// Claims the waiting session found by EnabledMSSQLSeance, so Globals.MSSQLKrokovaniSeance
        /// must already be set. Returns success plus an error text that is empty on success.
        /// </summary>
        public static (bool, string) MSSQLSeanceStart()
        {
            int retVal = 0;

            string sql =
                @"
                    UPDATE ##KS_Monitoring
                   SET session_id = @@SPID,          
                   session_status = 'CONNECTED',
                   user_name = user,                
                   computer_name = @ComputerName,
                   login_name = @Login,           
                   database_name = DB_NAME(),
                   start_time = GETDATE()
                   WHERE session_name = @AppName
                   AND session_status = 'WAITING';";

            // Parameters identify this machine, user and session name; @@SPID and DB_NAME() are
            // filled in by the server.
            MSSQLKrokovaniSeance mSSQLKrokovaniSeance = Globals.MSSQLKrokovaniSeance;
            ParametryPrikazu pars = new ParametryPrikazu {
                new VelmeZo("ComputerName", DbType.String, Environment.MachineName),
                new VelmeZo("Login", DbType.String, Globals.User),
                new VelmeZo("AppName", DbType.String, mSSQLKrokovaniSeance.AppName),
            };

            try
            {
                // Runs with the default dbarch true, so it goes through DBArch.ArchZmenu unless
                // VypnoutArchivaci is set.
                retVal = SqlPrikaz.ExecuteNonQuery(sql, ref pars);
            }
            catch(Exception x)
            {
                return (false, $"{x.Message} {x.InnerException?.Message ?? string.Empty}");
            }

            // No updated row means the session was no longer WAITING or was not found, and the
            // failure message is returned.
            return (retVal > 0, retVal == 0 ? "Zahájení krokování se nezdařilo" : string.Empty);
        }


        /// <summary>
        /// Shared preparation for every execution path: add the application name, open the
        /// connection, attach it to the command, and join the session transaction.
        /// </summary>
        public static void ConnectionPrepareAndOpen(DbConnection conn, DbCommand comm)
        {
            // The connection string must change before Open, since an open connection does not
            // take a new one.
            AddParamAppNameToConnectionString(conn);
            conn.Open();
            comm.Connection = conn;
            // Hook that lets Globals.Db act on each newly opened connection.
            Globals.Db.OnNewConnectionOpened(conn);
            // Commands join the session transaction whenever one is stored.
            if (SqlPrikaz.DbTrans != null)
            {
                comm.Transaction = SqlPrikaz.DbTrans;
            }
        }

        #endregion

        /// <summary>Zápis parametru v textu příkazu (@jmeno); platforma ho převede v _addParameters.</summary>
        public static string Parameter(string jmeno)
        {
            return "@" + jmeno;
        }

        /// <summary>
        /// Writes bytes to INFO_BLOB by the names the attachment code uses: InfoTypeCislo is the use
        /// (pouziti), Pouziti the employment number, DatumCas/soubor_vytvoren the dates; no data deletes
        /// the record, data_komprimovana stores it compressed.
        /// </summary>
        public static void SaveByteToInfoBlob(ref int? id, decimal? os_cislo = null, short? Pouziti = null, short InfoTypeCislo = 0,
                                               DateTime? DatumCas = null, DateTime? soubor_vytvoren = null, byte[] data = null, bool data_komprimovana = false)
        {
            SaveByteToInfoBlob(ref id, os_cislo, Pouziti, InfoTypeCislo, DatumCas, soubor_vytvoren, data, true, null, data_komprimovana ? (short?)1 : null, null);
        }

        /// <summary>
        /// Uloží soubor agendy (např. certifikát) do INFO_BLOB: aTypAgBlobu je použití, aTypBlobu přípona souboru.
        /// aCheckAtributBlobu ověří, že použití je v popisu INFO_BLOB a smí nést libovolná data (typ 0).
        /// aTmpFile: obsah se předává v paměti, dočasný soubor se nevytváří.
        /// </summary>
        public static void SaveByteToInfoBlob(ref int? id, decimal? os_cislo, short aTypAgBlobu, byte[] aBytes, bool aTmpFile, string aTypBlobu, bool aCheckAtributBlobu)
        {
            // Optionally verifies that the use code has an INFO_BLOB description of type 0, and
            // throws otherwise.
            if (aCheckAtributBlobu)
            {
                InfoBlob.InfoBlob.InfoBlobPopis popis = InfoBlob.InfoBlob.InfoBlobRadek.GetPopis(aTypAgBlobu);
                if (popis == null || popis.typ != 0)
                    throw new Exception("Použití " + aTypAgBlobu + " nelze pro soubor v INFO_BLOB použít.");
            }
            // Writes with cislo_pom, dates and kodovani null, deleteIfNull false, komprese 0 and
            // aTypBlobu as pripona; aTmpFile is not read.
            SaveByteToInfoBlob(ref id, os_cislo, null, aTypAgBlobu, null, null, aBytes, false, null, 0, aTypBlobu);
        }
    }
}
