/*
 * Renders Razor templates to HTML from SQL query results or DataTable rows, and can also build
 * iCalendar invitation text and per-recipient HTML pages. The GetHtmlWithData overloads first
 * prepend variable declarations built from a "name=value" text block and screen the SQL with
 * IsCorrectSql. They then call one of the _MakeDBAnonymous helpers, which point the shared global
 * database handle at connectString/providerName, read rows into a List<List<object>> or DataRow[]
 * model and parse the template with RazorEngine. The template-object path (GetHtmlDetail,
 * GetHtmlReport) converts XAML header, body and footer to HTML, wraps the body in a per-row
 * foreach and compiles it with one lazily created static engine service. Detail methods split the
 * rendered text at "<html>" markers into page lists keyed by a decimal number. connectString and
 * providerName must be set before any call that reaches the database; most failures come back as
 * false, with the exception message in the template argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using Telerik.WinForms.Documents.FormatProviders.Html;
using Telerik.WinForms.Documents.FormatProviders.Xaml;
using Telerik.WinForms.Documents.Model;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Linq;
using AlriDor.Funkce;
using AlriDor.Data;
using System.Collections;
using AlriDor.AS.ASClasses;
using GALVANOR_Template = AlriDor.AS.ASClasses.KSAS_Template;

namespace RazorTo
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets a caller in another application domain use this
    /// instance through a proxy. Instance state such as the cached front/back templates and the
    /// connection settings then stays in the domain that created the object.
    /// </summary>
    public class RazorToClass : MarshalByRefObject
    {
        /// <summary>
        /// Cache for the embedded front resource; an empty string means "not loaded yet", so a
        /// missing or empty resource is looked up again on every access.
        /// </summary>
        private string _frontHtmlTemplate = string.Empty;
        private string _backHtmlTemplate = string.Empty;
        /// <summary>
        /// Lazily loads the embedded front template once per instance and returns it; it returns an
        /// empty string when the resource stream is missing.
        /// </summary>
        public string FrontHtmlTemplate
        {
            get
            {
                if (string.IsNullOrEmpty(_frontHtmlTemplate))
                {
                    // The manifest name is namespace-qualified; if the resource file or the
                    // default namespace is renamed, GetManifestResourceStream returns null and the
                    // property keeps returning an empty string.
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RazorTo.frontHTML.txt"))
                    {
                        if (stream != null)
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                _frontHtmlTemplate = reader.ReadToEnd();
                                reader.Close();
                            }
                            stream.Close();
                        }
                    }
                }
                return _frontHtmlTemplate;
            }
        }
        /// <summary>
        /// Same lazy pattern as FrontHtmlTemplate, for the resource appended after the template;
        /// only the old-style _MakeDBAnonymousDetail reads these cached properties, while the other
        /// detail helpers load the resources again themselves.
        /// </summary>
        public string BackHtmlTemplate
        {
            get
            {
                if (string.IsNullOrEmpty(_backHtmlTemplate))
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RazorTo.backHTML.txt"))
                    {
                        if (stream != null)
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                _backHtmlTemplate = reader.ReadToEnd();
                                reader.Close();
                            }
                            stream.Close();
                        }
                    }
                }
                return _backHtmlTemplate;
            }
        }
        /// <summary>
        /// Passed with providerName to DatabaseFactory.CreateDatabase each time a method sets the
        /// global database handle; it must be set, through the three-argument constructor or the
        /// property, before such a call.
        /// </summary>
        public string connectString { get; set; }
        public string providerName { get; set; }
        public Encoding encoding { get; set; }
        /// <summary>
        /// One XAML provider per instance, reused by _ImportDocument for every header, body and
        /// footer conversion.
        /// </summary>
        private XamlFormatProvider _documentProvider = new XamlFormatProvider();
        public RazorToClass()
        { 
        }
        /// <summary>
        /// Stores the connection string, provider name and encoding; no connection is opened here,
        /// because every data method creates the database object itself.
        /// </summary>
        public RazorToClass(string aConnectionString, string aProvider, Encoding aEncoding)
        {
            connectString = aConnectionString;
            providerName = aProvider;
            encoding = aEncoding;
        }
        /// <summary>
        /// Keyword screen run by every GetHtmlWithData overload before any SQL is executed. Null or
        /// whitespace input counts as acceptable, with a null message. Otherwise the upper-cased
        /// text is checked by plain substring containment, so a keyword inside a longer word also
        /// matches. For example, a column named UPDATED_AT contains UPDATE and is rejected.
        /// </summary>
        public bool IsCorrectSql(out string result, string sqlSource)
        {
            #region kontrola sqlSource 
            if (string.IsNullOrWhiteSpace(sqlSource))
            {
                result = null;
                return true;
            }
            else
            {
                // kontrola sqlSource
                string testResult = sqlSource.ToUpper();
                string controlResult = "";

                // Each match appends one message in this fixed order and nothing stops early, so
                // SQL containing both DELETE and DROP gets the DROP message followed by the DELETE
                // message in one string.
                if (testResult.Contains("DROP")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'DROP'.";
                if (testResult.Contains("DELETE")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'DELETE'.";
                if (testResult.Contains("INSERT")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'INSERT'.";
                if (testResult.Contains("UPDATE")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'UPDATE'.";
                if (testResult.Contains("CREATE")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'CREATE'.";
                if (testResult.Contains("ALTER")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'ALTER'.";
                if (testResult.Contains("RENAME")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'RENAME'.";
                if (testResult.Contains("TRUNCATE")) controlResult += "Sql příkaz obsahuje nebezpečnou sekvenci 'TRUNCATE'.";
                
                // A non-empty message means at least one keyword matched; the caller gets false
                // and the messages through result.
                if (controlResult.Length > 0)
                {
                    result = controlResult;
                    return false;
                }
            }
            result = null;
            return true;
            #endregion
        }
        /// <summary>
        /// Turns each DataTable row into a literal-only SELECT and joins the rows with UNION, then
        /// runs that text through the database to build the model. A row holding 1 and O'Neil
        /// becomes SELECT '1', 'O''Neil'. With no rows, sqlSource stays empty and the template is
        /// parsed with no model. On any failure, result receives the error text and the method
        /// returns false.
        /// </summary>
        public bool GetHtmlWithData(ref string result, string template, DataTable dataTableSource, string varSource)
        {
            string preResult = template;

            // A null varSource throws a NullReferenceException here, outside any try, so it
            // reaches the caller instead of becoming a false result.
            varSource = varSource.Replace("!!!GALVANOR-ICS!!!", "");

            // Úprava šablony o deklarace promenných
            if (!_ModifyTemplateByVarCode(ref preResult, varSource))
            {
                result = preResult;
                return false;
            }

            // Sestavení SQL SELECT príkazu
            string sqlSource = "";
            if (dataTableSource.Rows.Count > 0)
            {
                string[] aliasy = new string[dataTableSource.Columns.Count];
                int i = 0;
                foreach (DataColumn column in dataTableSource.Columns)
                {
                    aliasy[i] = column.ColumnName;
                    i++;
                }
            }


            // Every value becomes a quoted string literal, so the rows reach the template as text
            // whatever their original column types were.
            foreach (var item in dataTableSource.Rows)
            {
                object[] items = ((DataRow)item).ItemArray;

                string sql = "SELECT ";
                bool priznak = true;
                foreach (object o in items)
                {
                    try
                    {
                        string s = o.ToString();
                        // Doubling single quotes keeps a value inside its SQL literal; this is the
                        // only transformation applied to the value.
                        s = s.Replace("'", "''");
                        sql = sql + "'" + s + "', ";
                    }
                    catch (Exception ex)
                    {
                        priznak = false; // vypadlo to
                    }
                }
                if (priznak)
                {
                    // Trims the trailing ", " left by the loop: "SELECT '1', 'a', " becomes
                    // "SELECT '1', 'a'". The leading S and the closing quote stop the trim at both
                    // ends. The "UNION " is appended directly after the closing quote.
                    sql = sql.Trim(new char[] { ' ', ',' });
                    sqlSource = sqlSource + sql + "UNION ";
                }

            }
            // Strips the final "UNION " so the text ends with the last SELECT. index is zero only
            // when the whole text is exactly "UNION ", and that case returns an empty result as
            // success.
            if (sqlSource.EndsWith("UNION "))
            {
                int index = sqlSource.Length - "UNION ".Length;
                if (index == 0)
                {
                    result = "";
                    return true;
                }
                sqlSource = sqlSource.Substring(0, index);
            }
            // Simulace spusteni SQL dotazu pro nastrkani dat
            if (IsCorrectSql(out result, sqlSource))
            {
                bool state = _MakeDBAnonymousSestava(ref preResult, sqlSource);
                result = preResult;
                return state;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Same flow as the DataTable overload of GetHtmlWithData, but the rows go straight into
        /// the Razor model without any SQL. sqlSource stays empty, so IsCorrectSql returns true
        /// here, and result is then overwritten with the rendered text or the error message.
        /// </summary>
        public bool GetHtmlWithDataDirect(out string result, string template, DataTable dataTableSource, string varSource)
        {
            string preResult = template;

            varSource = varSource.Replace("!!!GALVANOR-ICS!!!", "");

            // Úprava šablony o deklarace promenných
            if (!_ModifyTemplateByVarCode(ref preResult, varSource))
            {
                result = preResult;
                return false;
            }

            // Sestavení SQL SELECT príkazu
            string sqlSource = "";

            // Simulace spusteni SQL dotazu pro nastrkani dat
            if (IsCorrectSql(out result, sqlSource))
            {
                // Uses the DataTable overload, which keeps each cell's original object instead of
                // converting it to a string.
                bool state = _MakeDBAnonymousSestava(ref preResult, dataTableSource);
                result = preResult;
                return state;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Runs caller-supplied SQL after the keyword screen; if the screen fails, result already
        /// holds the keyword messages from IsCorrectSql and preResult is discarded.
        /// </summary>
        public bool GetHtmlWithData(ref string result, string template, string sqlSource, string varSource)
        {
            string preResult = template;

            varSource = varSource.Replace("!!!GALVANOR-ICS!!!", "");

            // Úprava šablony o deklarace promenných
            if (!_ModifyTemplateByVarCode(ref preResult, varSource))
            {
                result = preResult;
                return false;
            }


            // Simulace spusteni SQL dotazu pro nastrkani dat
            if (IsCorrectSql(out result, sqlSource))
            {
                bool state = _MakeDBAnonymousSestava(ref preResult, sqlSource);
                result = preResult;
                return state;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Variant that also returns iCalendar text built from the first row of dataTable. Unlike
        /// the other overloads, varSource is passed on without removing the marker token.
        /// </summary>
        public bool GetHtmlWithData(ref string result, ref string icsFileContent, string template, string sqlSource, string varSource, DataTable dataTable)
        {
            string preResult = template;
            // Cleared first, so every early false return leaves icsFileContent null.
            icsFileContent = null;

            // Úprava šablony o deklarace promenných
            if (!_ModifyTemplateByVarCode(ref preResult, varSource))
            {
                result = preResult;
                return false;
            }

            // Simulace spusteni SQL dotazu pro nastrkani dat
            if (IsCorrectSql(out result, sqlSource))
            {
                // icsFileContent stays null when sqlSource is blank, when dataTable is null, or
                // when building the calendar text fails.
                bool state = _MakeDBAnonymousSestava(ref preResult, out icsFileContent, sqlSource, dataTable);
                result = preResult;
                return state;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Picks one of two per-person implementations; varSource is not used on either branch.
        /// With old set, pages are grouped through the recipient map and the rendered text returns
        /// through result. With old cleared, _MakeDBAnonymousDetailNew writes result and resultDict
        /// directly. In both cases resultDict is replaced by a new dictionary.
        /// </summary>
        public bool GetHtmlWithDataDetail(ref string result, string template, string sqlSource, string varSource, int indexOsobniCislo, ref Dictionary<decimal, List<string>> resultDict, bool old = true, AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu vztah = NotificationsRecipients.EVztahyAdresatu.Vystup_Z_Ub_Dotazu)
        {
            string preResult = template;
            bool state = false;

            if (old)
            {
                state = _MakeDBAnonymousDetail(sqlSource, indexOsobniCislo, ref preResult, out resultDict, old, vztah);
                result = preResult;
            }
            else
            {
                // In this branch the state is false if any recipient's rendering failed; the other
                // recipients are still processed.
                state = _MakeDBAnonymousDetailNew(out result, sqlSource, indexOsobniCislo, preResult, out resultDict, vztah);
            }
            return state;
        }

        /// <summary>
        /// Detail rendering with calendar text per personal number. It disposes the static
        /// Engine.Razor service after each call. Exceptions raised while the helper first reads the
        /// query and the resources are not caught, so they reach the caller.
        /// </summary>
        public bool GetHtmlWithDataDetail(ref string result, ref Dictionary<decimal, List<string>> icsFileContents, string template, string sqlSource, string varSource, int indexOsobniCislo, ref Dictionary<decimal, List<string>> resultDict, DataTable dataTable)
        {
            string preResult = template;
            icsFileContents = new Dictionary<decimal, List<string>>();

            // The dictionary created just above is replaced by the one this call produces.
            bool state = _MakeDBAnonymousDetail(sqlSource, indexOsobniCislo, ref preResult, out resultDict, out icsFileContents, dataTable);
            ((IDisposable)Engine.Razor).Dispose();
            result = preResult;
            return state;
        }

        /// <summary>
        /// Extracts the select-list items between the first "select" and the following "from",
        /// lower-cased and trimmed. They become the keys of the per-row data dictionaries used for
        /// calendar placeholders. For "SELECT a, b AS x FROM t" the result is ["a", "b as x"], so
        /// placeholders must use the lower-cased item text. It returns null when either keyword is
        /// missing or nothing follows "select".
        /// </summary>
        private string[] GetPartsOfSQL(string sql)
        {
            sql = sql.ToLower();
            int indexStart = sql.IndexOf("select");
            if (indexStart == -1) return null;

            indexStart = indexStart + "select".Length;
            if (indexStart >= sql.Length) return null;

            int indexEnd = sql.IndexOf("from", indexStart);
            if (indexEnd == -1) return null;

            // Splits on every comma, so an expression that itself contains commas produces more
            // than one entry.
            string[] aliases = sql.Substring(indexStart, indexEnd - indexStart).Trim().Split(',');

            for (int i = 0; i < aliases.Length; i++)
            {
                aliases[i] = aliases[i].Trim();
            }

            return aliases;
        }

        public bool CovertHtmlToPdf(string htmlContent, string filename)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Prepends a Razor code block that declares one string variable per "name=value" line. The
        /// lines "a=1" and "b=x\"y" become @{var a="1";var b="x\"y";} in front of the template. It
        /// returns true unchanged when there are no non-empty lines. On an exception, such as a
        /// null input, the template is replaced by the message and false is returned.
        /// </summary>
        private bool _ModifyTemplateByVarCode(ref string sablona, string promenneAHodnoty)
        {

            bool result = true;

            try
            {
                // Splitting on both CR and LF with empty entries removed handles LF, CRLF and
                // blank lines alike.
                string[] promenneAHodnotyPole = promenneAHodnoty.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (promenneAHodnotyPole.Length == 0)
                {
                    return true;
                }

                string sablonaHlavicka = "@{";
                foreach (string variable in promenneAHodnotyPole)
                {
                    if (variable.Contains("="))
                    {
                        // Only the parts before the first and second '=' are used, so "a=1=2"
                        // declares a with value 1. Spaces are kept, and lines without '=' are
                        // skipped.
                        string[] navratMezivysledku = variable.Split('=');
                        string nazevPromenne = navratMezivysledku[0];
                        // Only double quotes are escaped for the C# string literal; other
                        // characters, including backslashes, go into the literal as written.
                        string hodnotaPromenne = navratMezivysledku[1].Replace("\"", "\\\"");
                        sablonaHlavicka = sablonaHlavicka + "var " + nazevPromenne + "=\"" + hodnotaPromenne + "\";";
                    }
                }
                // The trailing space separates the generated code block from the first character
                // of the template.
                sablonaHlavicka = sablonaHlavicka + "} ";
                sablona = sablonaHlavicka + sablona;
            }
            catch (Exception ex)
            {
                sablona = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Renders a template from a query. Blank SQL parses the template with no model. Otherwise
        /// each row becomes a list of string values, and the template reads them as
        /// Model[row][column]. Errors, including parse errors, come back as false with the message
        /// in sablona.
        /// </summary>
        private bool _MakeDBAnonymousSestava(ref string sablona, string sql)
        {
            string result = "";

            try
            {
                if (string.IsNullOrWhiteSpace(sql))
                {
                    result = Razor.Parse(sablona);
                    sablona = result;
                    return true;
                }

                // Sets the process-wide database handle to this instance's settings; SqlPrikaz is
                // called straight after this, so the handle has to be set first.
                AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

                List<List<object>> model = new List<List<object>>();
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                {
                    while (dr.Read())
                    {
                        List<object> line = new List<object>();
                        int i = 0;
                        bool state = true;

                        // Reads columns by increasing index until GetValue throws, which ends the
                        // row after the last column. Any other exception on a column also ends
                        // that row at that point.
                        while (state)
                        {
                            try
                            {
                                // Each value is requested as a string with an empty-string
                                // default, so the model holds text rather than the column's own
                                // type.
                                object o = GetNullOrData.GetValue<string>(dr, i, "");
                                line.Add(o);
                                state = true;
                            }
                            catch (Exception)
                            {
                                state = false;
                            }
                            i++;
                        }
                        model.Add(line);
                    }
                }

                // The model type is given explicitly, so templates can index Model as nested
                // lists.
                result = Razor.Parse<List<List<object>>>(sablona, model);
            }
            catch (Exception ex)
            {
                sablona = ex.Message;
                return false;
            }

            sablona = result;
            return true;
        }

        /// <summary>
        /// DataTable counterpart of the query version. A null table parses the template with no
        /// model; otherwise each row becomes a list of the raw cell objects in column order, so
        /// DBNull and typed values reach the template unchanged. The global database handle is set
        /// even though no query is run here.
        /// </summary>
        private bool _MakeDBAnonymousSestava(ref string sablona, DataTable dataTable)
        {
            string result = "";

            try
            {
                if (dataTable == null)
                {
                    result = Razor.Parse(sablona);
                    sablona = result;
                    return true;
                }

                AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);
                
                List<List<object>> model = new List<List<object>>();
                foreach (DataRow row in dataTable.Rows)
                {
                    List<object> line = new List<object>();
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        // Values are read by column name in the table's column order, which fixes
                        // the index the template uses for each column.
                        line.Add(row[column.ColumnName]);
                    }

                    model.Add(line);
                }
                result = Razor.Parse<List<List<object>>>(sablona, model);
            }
            catch (Exception ex)
            {
                sablona = ex.Message;
                return false;
            }

            sablona = result;
            return true;
        }

        /// <summary>
        /// Builds iCalendar text from only the first row of dtICS, because of the break below. Its
        /// text columns may contain [alias] placeholders filled from data, and [[body]] stands for
        /// the rendered HTML. It returns null for an empty table or on any error. A DBNull in a
        /// column makes the direct cast throw, which also yields null.
        /// </summary>
        private string MakeICSFileContent(DataTable dtICS, Dictionary<string, string> data, string html)
        {
            string result = null;
            try
            {
                foreach (DataRow row in dtICS.Rows)
                {
                    bool exact = (bool)row["exact"];
                    string startDate = (string)row["dateFrom"];
                    startDate = MakeDateTimeICS(startDate, data, true);
                    string endDate = (string)row["dateTo"];
                    endDate = MakeDateTimeICS(endDate, data, false);
                    // An event with a start but no resolvable end gets an end equal to its start.
                    if ((endDate == null) && (startDate != null))
                    {
                        endDate = startDate;
                    }
                    string toAddress = (string)row["toAddress"];
                    toAddress = MakeOneItemICS(toAddress, data, html);
                    string toName = (string)row["toName"];
                    toName = MakeOneItemICS(toName, data, html);
                    string fromAddress = (string)row["fromAddress"];
                    fromAddress = MakeOneItemICS(fromAddress, data, html);
                    string subject = (string)row["subject"];
                    subject = MakeOneItemICS(subject, data, html);
                    string body = (string)row["body"];
                    body = MakeOneItemICS(body, data, html);
                    string location = (string)row["location"];
                    location = MakeOneItemICS(location, data, html);
                    result = MakeVarianta5(fromAddress, toName, toAddress, subject, body, location, exact, startDate, endDate);
                    // Only one event is produced, so any further rows in dtICS are ignored.
                    break;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Resolves a date placeholder such as "[alias]" to an iCalendar local timestamp in
        /// yyyyMMddTHHmmss form, or returns null to stop the file being generated. The bracketed
        /// names are collected first. The data entries are then scanned, and the number of names
        /// decides how their values are read. Text without placeholders, or with more than two,
        /// comes back unchanged.
        /// </summary>
        private string MakeDateTimeICS(string templateItem, Dictionary<string, string> data, bool isStart)
        {
            string result = templateItem;
            try
            {
                SortedList<short, string> lst = new SortedList<short, string>();
                int index = -1;
                int pastIndex = -1;
                short i = 1;
                while (true)
                {
                    // Scans bracket pairs left to right; each name is stored under a 1-based key,
                    // and an unmatched '[' ends the scan.
                    index = templateItem.IndexOf('[', pastIndex + 1);
                    if (index < 0) break;
                    pastIndex = templateItem.IndexOf(']', index + 1);
                    if (pastIndex < 0) break;
                    string aliasName = templateItem.Substring(index, pastIndex - index + 1);
                    aliasName = aliasName.Trim(new char[] { '[', ']' });
                    lst.Add(i, aliasName);
                    i++;
                }
                // One name means a full date or date-time value; two names mean a date from the
                // first matching entry followed by a time of day from the second.
                int countOnDate = lst.Count;
                int iter = 0;
                DateTime dtFrom = DateTime.MinValue;
                DateTime dtTo = DateTime.MinValue;
                foreach (string item in data.Keys)
                {
                    string val = data[item];
                    if (lst.ContainsValue(item))
                    {
                        switch (countOnDate)
                        {
                            case 0:
                                continue;
                            // With two names, the first matching value must hold a date (a blank
                            // value aborts) and the second supplies hours, minutes and seconds via
                            // String6ToDateTime. These are combined with the first value's day in
                            // dtTo.
                            case 2:
                                if (iter == 0)
                                {
                                    if (string.IsNullOrWhiteSpace(val))
                                    {
                                        return null; // abort generate file
                                    }
                                    if (val.Length == 10) //nemá v sobě čas, jen datum
                                    {
                                        val = val + " 000000";
                                        dtFrom = F_DateTime.String17ToDateTime(val);
                                    }
                                }
                                else
                                {
                                    // Uses dtFrom from the earlier match, so this branch depends
                                    // on the date entry being reached before the time entry in the
                                    // data scan.
                                    DateTime t1 = F_DateTime.String6ToDateTime(val);
                                    dtTo = new DateTime(dtFrom.Year, dtFrom.Month, dtFrom.Day, t1.Hour, t1.Minute, t1.Second);
                                }
                                iter++;
                                continue;
                            case 1:
                                break;
                            default:
                                continue;
                        }

                        // A 10-character date-only value gets " 000000" for a start and " 235959"
                        // for an end, making a 17-character string, so an end date covers the
                        // whole day.
                        if (val.Length == 10)
                        {
                            val = val + (isStart ? " 000000" : " 235959");
                            dtTo = F_DateTime.String17ToDateTime(val);
                        }
                        else
                        {
                            try
                            {
                                // Longer values are tried as 19-, then 17-, then 15-character
                                // formats; if all three throw, the outer catch keeps the text as
                                // it is.
                                dtTo = F_DateTime.String19ToDateTime(val);
                            }
                            catch
                            {
                                try
                                {
                                    dtTo = F_DateTime.String17ToDateTime(val);
                                }
                                catch
                                {
                                    dtTo = F_DateTime.String15ToDateTime(val);
                                }
                            }
                        }
                        // A parser returning DateTime.MinValue is treated as no date and stops the
                        // calendar file.
                        if (dtTo == DateTime.MinValue)
                        {
                            return null; // abort generate file 
                        }
                        // Replaces the whole template item with the formatted timestamp, so any
                        // text around the placeholder is dropped.
                        templateItem = string.Format("{0:yyyyMMddTHHmmss}", dtTo);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // A return null taken inside the try still returns null, because the return value
                // is fixed before finally runs; this assignment matters only for the normal and
                // exception exits.
                result = templateItem;
            }
            return result;
        }

        /// <summary>
        /// Builds a single-event iCalendar request. DTSTAMP is the current UTC time and each call
        /// gets a new random UID. The body goes into both the plain and the HTML description, and a
        /// display alarm fires 15 minutes before the start (TRIGGER:-PT15M). Any exception yields
        /// null.
        /// </summary>
        internal string MakeVarianta5(string fromA, string toN, string toA, string subject, string body, string location, bool exact, string startDate, string endDate)
        {
            string result = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("BEGIN:VCALENDAR");
                sb.AppendLine("PRODID:-//Schedule a Meeting");
                sb.AppendLine("VERSION:2.0");
                sb.AppendLine("METHOD:REQUEST");
                sb.AppendLine("BEGIN:VEVENT");
                // startDate and endDate become part of the format string itself, so a brace in
                // them makes string.Format throw and the method return null through the catch.
                sb.AppendLine(string.Format("DTSTART:" + startDate));
                sb.AppendLine(string.Format("DTSTAMP:{0:yyyyMMddTHHmmssZ}", DateTime.UtcNow));
                sb.AppendLine(string.Format("DTEND:" + endDate));
                sb.AppendLine("LOCATION:" + location);
                sb.AppendLine(string.Format("UID:{0}", Guid.NewGuid()));
                sb.AppendLine(string.Format("DESCRIPTION:{0}", body));
                sb.AppendLine(string.Format("X-ALT-DESC;FMTTYPE=text/html:{0}", body));
                sb.AppendLine(string.Format("SUMMARY:{0}", subject));
                sb.AppendLine(string.Format("ORGANIZER:MAILTO:{0}", fromA));
                sb.AppendLine(string.Format("ATTENDEE;CN=\"{0}\";RSVP=FALSE:mailto:{1}", toN, toA));
                sb.AppendLine("BEGIN:VALARM");
                sb.AppendLine("TRIGGER:-PT15M");
                sb.AppendLine("ACTION:DISPLAY");
                sb.AppendLine("DESCRIPTION:Připomenutí");
                sb.AppendLine("END:VALARM");
                sb.AppendLine("X-MICROSOFT-CDO-BUSYSTATUS:FREE");
                sb.AppendLine("END:VEVENT");
                sb.AppendLine("END:VCALENDAR");
                result = sb.ToString();
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Fills one text field of the calendar row. The exact value "[[body]]" is first replaced
        /// by the rendered HTML, and then every "[key]" is replaced by its value from data. "Hi
        /// [a]" with data a=5 becomes "Hi 5". Matching is case-sensitive, and a null field comes
        /// back as null.
        /// </summary>
        private string MakeOneItemICS(string templateItem, Dictionary<string, string> data, string html)
        {
            string result = templateItem;
            if (templateItem == "[[body]]")
            {
                templateItem = html;
            }
            try
            {
                foreach (string item in data.Keys)
                {
                    string val = data[item];
                    // Runs over every data key in turn, so placeholders inside the inserted HTML
                    // body are replaced as well.
                    templateItem = templateItem.Replace("[" + item + "]", val);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                result = templateItem;
            }
            return result;
        }

        /// <summary>
        /// Like the query version of _MakeDBAnonymousSestava, and also records each column value
        /// under its select-list alias. The data dictionary is overwritten row by row, so the
        /// calendar text uses the last row's values together with the rendered HTML. Blank SQL
        /// renders with no model and leaves icsFileContent null.
        /// </summary>
        private bool _MakeDBAnonymousSestava(ref string sablona, out string icsFileContent, string sql, DataTable dtICS)
        {
            string result = "";
            icsFileContent = null;
            Dictionary<string, string> data = new Dictionary<string, string>();

            try
            {

                if (string.IsNullOrWhiteSpace(sql))
                {
                    result = Razor.Parse(sablona);
                    sablona = result;
                    return true;
                }

                AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

                List<List<object>> model = new List<List<object>>();
                // The aliases come from the SQL text itself, so the select list must name its
                // columns explicitly.
                string[] aliases = GetPartsOfSQL(sql);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                {
                    while (dr.Read())
                    {
                        List<object> line = new List<object>();
                        int i = 0;
                        bool state = true;

                        while (state)
                        {
                            try
                            {
                                object o = GetNullOrData.GetValue<string>(dr, i, "");
                                line.Add(o);
                                // The alias list needs an entry for every column. The first index
                                // without one throws, which ends the column loop for that row, so
                                // a shorter alias list also shortens every model row.
                                string key = aliases[i];
                                if (!data.ContainsKey(key))
                                    data.Add(key, (string)o);
                                else
                                {
                                    data[key] = (string)o;
                                }
                                state = true;
                            }
                            catch (Exception)
                            {
                                state = false;
                            }
                            i++;
                        }
                        model.Add(line);
                    }
                }

                // The calendar text is built only after rendering succeeds and only when a
                // calendar definition table is supplied.
                result = Razor.Parse<List<List<object>>>(sablona, model);
                if (dtICS != null)
                {
                    icsFileContent = MakeICSFileContent(dtICS, data, result);
                }
            }
            catch (Exception ex)
            {
                sablona = ex.Message;
                return false;
            }

            sablona = result;
            return true;
        }

        /// <summary>
        /// Builds one page per personal number, with calendar text for each page. The query runs
        /// twice: the first pass collects the numbers from column indexOsobniCislo, and the second
        /// builds the model. The front resource receives the count and the comma list, and the
        /// template's "Model[]" becomes an indexed access. The rendered text is split at
        /// "&lt;html&gt;" markers. The database reads and resource loading before the try are not
        /// caught.
        /// </summary>
        private bool _MakeDBAnonymousDetail(string sql, int indexOsobniCislo, ref string sablona,
            out Dictionary<decimal, List<string>> sablonyKOsobnimCislum, out Dictionary<decimal, List<string>> icsFileContents,
            DataTable dataTable, AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu vztah = NotificationsRecipients.EVztahyAdresatu.Vystup_Z_Ub_Dotazu)
        {
            icsFileContents = new Dictionary<decimal, List<string>>();
            Dictionary<string, string> data = null;
            List<Dictionary<string, string>> lstOfData = new List<Dictionary<string, string>>();
            string result = "";
            sablonyKOsobnimCislum = new Dictionary<decimal, List<string>>();

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

            string frontHTML = "";
            string backHTML = "";
            int countOfElems = 0;
            string strOfElems = "";

            List<decimal> lstOfElemsUnique = new List<decimal>();
            string[] aliases = GetPartsOfSQL(sql);
            string sablonaFinal;

            // The first pass only gathers numbers. Values that do not parse as decimal are
            // skipped, and repeated numbers are kept, so the count and list can include
            // duplicates.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    string elOsC = GetNullOrData.GetValue<string>(dr, indexOsobniCislo, "").ToString();
                    decimal elOsC_val = (decimal)-1;
                    if (decimal.TryParse(elOsC, out elOsC_val))
                    {
                        countOfElems++;
                        strOfElems = strOfElems + elOsC + ",";
                        lstOfElemsUnique.Add(elOsC_val);
                    }

                }
                strOfElems = strOfElems.Trim(new char[] { ',' });
            }

            // Loaded on every call instead of through the cached properties; a missing resource
            // leaves an empty string.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RazorTo.frontHTML.txt"))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        frontHTML = reader.ReadToEnd();
                        reader.Close();
                    }
                    stream.Close();
                }
            }
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RazorTo.backHTML.txt"))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        backHTML = reader.ReadToEnd();
                        reader.Close();
                    }
                    stream.Close();
                }
            }

            // Fills the front resource's placeholders. For numbers 10, 20 and 30 the count becomes
            // 3 and the list "10,20,30".
            frontHTML = frontHTML.Replace("/*KS42Count*/", countOfElems.ToString());
            frontHTML = frontHTML.Replace("/*KS42OsCisla*/", strOfElems);
            // Nahrazení v šabloně textu '[]' za [oscislovéUniqueAlfaCíslo]
            sablona = sablona.Replace("Model[]", "Model[ixIndexAlfaKS42]");
            // The page-producing loop is expected to come from the front and back resources
            // wrapped around the edited template.
            sablonaFinal = (frontHTML + sablona + backHTML);

            try
            {
                if (string.IsNullOrWhiteSpace(sql))
                {
                    result = Razor.Parse(sablona);
                    sablona = result;
                    return true;
                }

                List<List<object>> model = new List<List<object>>();

                // The second pass reads the same query again and keeps an alias-keyed dictionary
                // for every row, including rows whose number did not parse.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                {
                    while (dr.Read())
                    {
                        List<object> line = new List<object>();
                        string sc = string.Empty;
                        int i = 0;
                        bool state = true;

                        data = new Dictionary<string, string>();

                        while (state)
                        {
                            try
                            {
                                object o = GetNullOrData.GetValue<string>(dr, i, "");
                                line.Add(o);
                                string key = aliases[i];
                                if (!data.ContainsKey(key))
                                    data.Add(key, (string)o);
                                else
                                {
                                    data[key] = (string)o;
                                }
                                state = true;
                            }
                            catch (Exception ex)
                            {
                                state = false;
                            }
                            i++;
                        }
                        lstOfData.Add(data);
                        model.Add(line);
                    }

                    result = Razor.Parse<List<List<object>>>(sablonaFinal, model);
                    // Splitting "pre<html>A<html>B" gives ["pre", "A", "B"]; element 0 is the text
                    // before the first page and is dropped.
                    string[] splitResult = result.Split(new string[] { "<html>" }, StringSplitOptions.None);
                    int countOfPage = 0;
                    // Pages are stored only when their count matches the collected numbers
                    // exactly; otherwise the dictionaries stay empty and the method still returns
                    // true.
                    if (splitResult.Length == lstOfElemsUnique.Count + 1)
                    {
                        foreach (decimal elem in lstOfElemsUnique)
                        {
                            countOfPage++;
                            if (!sablonyKOsobnimCislum.ContainsKey(elem))
                            {
                                sablonyKOsobnimCislum.Add(elem, new List<string>());
                            }
                            sablonyKOsobnimCislum[elem].Add("<html>" + splitResult[countOfPage]);

                            // Page n is matched by position both to the n-th collected number and
                            // to the n-th row's data, and its calendar text is built from that
                            // row.
                            string icsFile = MakeICSFileContent(dataTable, lstOfData[countOfPage - 1], splitResult[countOfPage]);
                            if (!icsFileContents.ContainsKey(elem))
                            {
                                icsFileContents.Add(elem, new List<string> { icsFile });
                            }
                            else
                            {
                                icsFileContents[elem].Add(icsFile);
                            }
                        }
                    }
                }//konec using IDataReader
            }
            catch (Exception ex)
            {
                sablona = ex.Message;
                return false;
            }

            sablona = result;
            return true;
        }

        /// <summary>
        /// Groups pages by recipient. Each row's number is expanded through SpolecnaCast.GetOsCislo
        /// into recipient keys, and each key collects the source numbers that map to it. For each
        /// key, the query runs again, and every model row is rendered with a loop filter that keeps
        /// only that row's number. The rendered text of all keys is concatenated into result. A
        /// failure for one key sets the return value to false without stopping the other keys.
        /// </summary>
        private bool _MakeDBAnonymousDetailNew(out string result, string sql, int indexOsobniCislo, string uvodniSablona,
            out Dictionary<decimal, List<string>> sablonyKOsobnimCislum, AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu vztah = NotificationsRecipients.EVztahyAdresatu.Vystup_Z_Ub_Dotazu)
        {

            bool state = true;
            result = "";
            sablonyKOsobnimCislum = new Dictionary<decimal, List<string>>();

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

            string frontHTML = "";
            string backHTML = "";

            Dictionary<decimal, List<decimal>> elemDict = new Dictionary<decimal, List<decimal>>();
            // This pass reads the number from column indexOsobniCislo, while the per-row filter
            // below compares against the row's first column.
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    string elOsC = GetNullOrData.GetValue<string>(dr, indexOsobniCislo, "").ToString();
                    decimal elOsC_val = (decimal)-1;
                    if (decimal.TryParse(elOsC, out elOsC_val))
                    {
                        foreach (decimal unique in SpolecnaCast.GetOsCislo(vztah, elOsC_val))
                        {
                            if (!elemDict.ContainsKey(unique))
                            {
                                // One source number can appear under several recipient keys, and a
                                // recipient key can gather several source numbers.
                                elemDict.Add(unique, new List<decimal> { elOsC_val });
                            }
                            else
                            {
                                elemDict[unique].Add(elOsC_val);
                            }
                        }
                    }

                }
            }

            foreach (decimal key in elemDict.Keys)
            {
                List<decimal> lstOfElemsUnique = new List<decimal>();
                string strOfElems = "";
                int countOfElems = 0;

                foreach (decimal value in elemDict[key])
                {
                    countOfElems++;
                    lstOfElemsUnique.Add(value);
                    strOfElems = strOfElems + value.ToString() + ",";
                }
                strOfElems = strOfElems.Trim(new char[] { ',' });

                // Front and back resources are reloaded for every recipient key, because the front
                // text is edited with that key's count and list.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RazorTo.frontHTML.txt"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            frontHTML = reader.ReadToEnd();
                            reader.Close();
                        }
                        stream.Close();
                    }
                }
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RazorTo.backHTML.txt"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            backHTML = reader.ReadToEnd();
                            reader.Close();
                        }
                        stream.Close();
                    }
                }

                frontHTML = frontHTML.Replace("/*KS42Count*/", countOfElems.ToString());
                frontHTML = frontHTML.Replace("/*KS42OsCisla*/", strOfElems);

                // Nahrazení v šabloně textu '[]' za [oscislovéUniqueAlfaCíslo]
                string sablona = uvodniSablona.Replace("Model[]", "Model[ixIndexAlfaKS42]");
                string sablonaFinal = (frontHTML + sablona + backHTML);
                try
                {
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        result = Razor.Parse(uvodniSablona);
                    }

                    List<List<object>> model = new List<List<object>>();

                    // The query runs once more for each recipient key, so it executes one time
                    // plus once per key in total.
                    using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                    {
                        while (dr.Read())
                        {
                            List<object> line = new List<object>();
                            string sc = string.Empty;
                            int i = 0;

                            bool stateSubResult = true;

                            while (stateSubResult)
                            {
                                try
                            {
                                object o = GetNullOrData.GetValue<string>(dr, i, "");
                                line.Add(o);
                                stateSubResult = true;
                            }
                            catch (Exception)
                            {
                                stateSubResult = false;
                            }
                            i++;
                            }
                            model.Add(line);
                        }

                        foreach (List<object> modelElem in model)
                        {
                            List<List<object>> mdl = new List<List<object>>();
                            mdl.Add(modelElem);

                            // Adds a continue statement to the loop header in the front resource;
                            // the match needs the exact text including "\r\n". If the header is
                            // not found, no filter is added and the template is used unchanged.
                            string sablonaHead = sablonaFinal.Replace("foreach(var uniqueAlfaKS42 in uniqueAlfaKS42Array)\r\n{", "foreach(var uniqueAlfaKS42 in uniqueAlfaKS42Array)\r\n{if (uniqueAlfaKS42 != " + (string)modelElem[0] + ") {continue;}");

                            // decimal.Parse throws when the first column is not numeric; the catch
                            // then marks the call as failed and moves on to the next key.
                            if (lstOfElemsUnique.Contains(decimal.Parse((string)modelElem[0])))
                            {
                                // The rendered output of every matching row is appended to result
                                // across all keys.
                                result = result + Razor.Parse<List<List<object>>>(sablonaHead, mdl);

                                if (!sablonyKOsobnimCislum.ContainsKey(key))
                                {
                                    sablonyKOsobnimCislum.Add(key, new List<string>());
                                }
                                // The dictionary receives the filtered template text sablonaHead
                                // itself, not its rendered output.
                                sablonyKOsobnimCislum[key].Add(sablonaHead);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    state = false;
                }
            }

            return state;
        }

        /// <summary>
        /// Returns the table from SqlPrikaz.ExecuteCommand; the empty table created first is
        /// replaced by that result.
        /// </summary>
        private DataTable _GetData(string aSql)
        {
            DataTable result = new DataTable();

            result = SqlPrikaz.ExecuteCommand(aSql, true);

            return result;
        }

        /// <summary>
        /// Per-recipient rendering over a DataRow[] model. Recipients come from
        /// NotificationsRecipients for the given relationship, and the rows are loaded once into
        /// dt. For each recipient key, the rows whose number column is in that key's list are
        /// selected, and the edited template is rendered once with them between the cached front
        /// and back resources. The resulting pages are stored under the recipient key.
        /// </summary>
        private bool _MakeDBAnonymousDetail(string sql, int aIndexOsobniCislo, ref string aSablona, out Dictionary<decimal, List<string>> sablonyKOsobnimCislum, bool old = true, AlriDor.AS.ASClasses.NotificationsRecipients.EVztahyAdresatu vztah = NotificationsRecipients.EVztahyAdresatu.Vystup_Z_Ub_Dotazu)
        {
            string sablona = aSablona;
            bool state = true;
            string result = "";
            sablonyKOsobnimCislum = new Dictionary<decimal, List<string>>();

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

            Dictionary<decimal, List<decimal>> elemDict = new Dictionary<decimal, List<decimal>>();

            int countOfElems = 0;
            string strOfElems = "";
            List<decimal> lstOfElemsUnique = new List<decimal>();
            // This call runs the SQL once to work out recipients, and _GetData below runs it again
            // for the rows.
            elemDict = _GetPrijemciSablonyDetail(null, vztah, aIndexOsobniCislo, sql);

            DataTable dt = _GetData(sql);

            foreach (decimal key in elemDict.Keys)
            {
                strOfElems = "";
                countOfElems = 0;
                lstOfElemsUnique.Clear();
                foreach (decimal value in elemDict[key])
                {
                    countOfElems++;
                    lstOfElemsUnique.Add(value);
                    strOfElems = strOfElems + value.ToString() + ",";
                }
                strOfElems = strOfElems.Trim(new char[] { ',' });

                // Uses the cached front resource and fills in this recipient's count and
                // comma-separated number list.
                string frontHTML = FrontHtmlTemplate.Replace("/*KS42Count*/", countOfElems.ToString()).Replace("/*KS42OsCisla*/", strOfElems);
                string backHTML = BackHtmlTemplate;

                // Nahrazení v šabloně textu '[]' za [oscislovéUniqueAlfaCíslo]
                sablona = sablona.Replace("Model[]", "Model[ixIndexAlfaKS42]");
                string sablonaFinal = (frontHTML + sablona + backHTML);
                try
                {
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        result = Razor.Parse(sablona);
                        aSablona = result;
                    }

                    DataRow[] dtData = null;
                    if (dt.Rows.Count > 0)
                    {
                        // Builds a DataTable.Select filter such as "OSC IN (1,2)" from the same
                        // list. When dt has no rows, dtData stays null and the template renders
                        // without rows.
                        string filterExp = dt.Columns[aIndexOsobniCislo].ColumnName + " IN (" + strOfElems + ")";
                        dtData = dt.Select(filterExp);
                    }

                    // Here the model is a DataRow[], not the nested lists used by the other
                    // helpers, so the template must index rows accordingly.
                    result = Razor.Parse<DataRow[]>(sablonaFinal, dtData);
                    string[] splitResult = result.Split(new string[] { "<html>" }, StringSplitOptions.None);
                    int countOfPage = 0;
                    // Pages are stored only when one "<html>" section exists per listed number,
                    // and all of them go under the recipient key.
                    if (splitResult.Length == countOfElems + 1)
                    {
                        foreach (decimal elem in lstOfElemsUnique)
                        {
                            countOfPage++;
                            if (!sablonyKOsobnimCislum.ContainsKey(key))
                            {
                                sablonyKOsobnimCislum.Add(key, new List<string>());
                            }
                            sablonyKOsobnimCislum[key].Add("<html>" + splitResult[countOfPage]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    state = false;
                    aSablona = ex.Message;
                }
                aSablona = result;
            }

            return state;
        }

        /// <summary>
        /// A single engine service is shared by all instances and created on first use;
        /// Lazy&lt;T&gt; in its default mode runs CreateRazorService at most once even under
        /// concurrent access.
        /// </summary>
        private static readonly Lazy<IRazorEngineService> _razorService = new Lazy<IRazorEngineService>(CreateRazorService);

        private static IRazorEngineService RazorService { get { return _razorService.Value; } }

        /// <summary>
        /// The listed namespaces are imported into every compiled template, so template code can
        /// use their types without qualification.
        /// </summary>
        private static IRazorEngineService CreateRazorService()
        {
            return RazorEngineService.Create(new TemplateServiceConfiguration
            {
                Namespaces = { "System", "System.Linq", "System.Collections.Generic", "System.Data", "AlriDor", "AlriDor.Data", "AlriDor.Funkce" , "AlriDor.AS.ASClasses" }
            });
        }

        private static string _ExpandShortcuts(string aTemplateSource)
        {
            string result = aTemplateSource;

            foreach (var lMethod in _shortcuts)
            {
                result = Regex.Replace(result, "@" + lMethod.Key + "\\(", "@" + lMethod.Value + "(");
            }

            return result;
        }

        /// <summary>
        /// Exports the document as an HTML fragment with inline styles. Callers add the
        /// html/head/body wrapper themselves, and the exported text then goes through shortcut
        /// expansion.
        /// </summary>
        private string _GetHtml(RadDocument aDocument)
        {
            var htmlExportSettings = new HtmlExportSettings();
            htmlExportSettings.DocumentExportLevel = DocumentExportLevel.Fragment;
            htmlExportSettings.StylesExportMode = StylesExportMode.Inline;
            var htmlFormatProvider = new HtmlFormatProvider()
            {
                ExportSettings = htmlExportSettings
            };

            return _ExpandShortcuts(htmlFormatProvider.Export(aDocument));
        }

        /// <summary>
        /// XAML text to expanded HTML in one step: import, then export.
        /// </summary>
        private string _GetHtml(string aDataString)
        {
            RadDocument lDocument = _ImportDocument(aDataString);
            return _GetHtml(lDocument);
        }

        /// <summary>
        /// Leading and trailing whitespace is removed before import; a null string throws here.
        /// </summary>
        private RadDocument _ImportDocument(string aContent)
        {
            RadDocument doc = _documentProvider.Import(aContent.Trim());
            return doc;
        }

        static readonly Dictionary<string, string> _shortcuts = new Dictionary<string, string>(){
            {"NoWrapText", "ASTemplate.NoWrapText" },{"TextColor", "ASTemplate.TextColor" }
        };

        /// <summary>
        /// Renders a whole report from template parts and an optional table. The header and footer
        /// are compiled without data. The body is wrapped in a foreach over the rows, using the
        /// comma-separated Variables as column bindings, and is rendered with all rows. The three
        /// parts are joined inside a minimal UTF-8 HTML document.
        /// </summary>
        public string GetHtmlDetail(GALVANOR_Template aTemplateData, DataTable aData)
        {
            string[] variables = null;
            DataRow[] dtData = null;

            if (aData != null)
            {
                // Select() with no filter returns every row; a null table leaves dtData null, and
                // the body then renders without a model.
                dtData = aData.Select();
            }

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

            if (!string.IsNullOrEmpty(aTemplateData.Variables))
            {
                variables = aTemplateData.Variables.Split(',');
            }

            //hlavička
            string headerHtml = _GetHtml(aTemplateData.Header);
            headerHtml = _GetModifiedTemplate(headerHtml, aIsRepeat: false, aVariables: null);
            // No model is supplied, so the header and footer can only use code that does not read
            // Model.
            headerHtml = _GetHtmlWithData(headerHtml, null);

            //sestava
            string bodyHtml = _GetHtml(aTemplateData.Body);
            // With no Variables, aVariables is null, the body is not wrapped in a loop, and it is
            // rendered once.
            bodyHtml = _GetModifiedTemplate(bodyHtml, aIsRepeat: true, aVariables: variables);

            //patička
            string footerHtml = _GetHtml(aTemplateData.Footer);
            footerHtml = _GetModifiedTemplate(footerHtml, aIsRepeat: false, aVariables: null);
            footerHtml = _GetHtmlWithData(footerHtml, null);

            //sestavení reportu
            string frontHTML = headerHtml;
            string htmlBody = _GetHtmlWithData(bodyHtml, dtData);
            string backHTML = footerHtml;
            string result = frontHTML + htmlBody + backHTML;
            result = "<html><head><meta charset=\"UTF-8\"></head><body>" + result + "</body></html>";
            return result;
        }
        /// <summary>
        /// Produces HTML pages keyed by recipient number for a template with a personal-number
        /// column. With Grouping, each recipient gets one page holding all rows whose number is in
        /// its list. Without it, each row becomes its own page for every recipient whose list
        /// contains that row's number. Example: with recipients {100: [1, 2], 200: [2]}, grouping
        /// gives 100 one page with rows 1 and 2. Without grouping, row 2 yields a page under both
        /// 100 and 200.
        /// </summary>
        public Dictionary<decimal, List<string>> GetHtmlDetail(GALVANOR_Template aTemplateData, bool aIsPreview = false)
        {
            bool grouping = aTemplateData.Grouping;
            string[] variables = null;
            // The recipient lookup and both branches index by this column, so it is required
            // before anything else runs.
            if (aTemplateData.PersonalNumberIndex == null)
            {
                throw new Exception("Chyba! Pro zvolený vztah adresáta není nastaven index osobního čísla!");
            }

            Dictionary<decimal, List<string>> sablonyKOsobnimCislum = new Dictionary<decimal, List<string>>();

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);

            Dictionary<decimal, List<decimal>> prijemciSablony = new Dictionary<decimal, List<decimal>>();

            // Recipients are resolved from the template's code, relationship, column indexes and
            // data.
            prijemciSablony = _GetPrijemciSablonyDetail(aTemplateData);

            if (!string.IsNullOrEmpty(aTemplateData.Variables))
            {
                variables = aTemplateData.Variables.Split(',');
            }

            //hlavička
            string headerHtml = _GetHtml(aTemplateData.Header);
            headerHtml = _GetModifiedTemplate(headerHtml, aIsRepeat: false, aVariables: null);
            headerHtml = _GetHtmlWithData(headerHtml, null);

            //sestava
            string bodyHtml = _GetHtml(aTemplateData.Body);
            bodyHtml = _GetModifiedTemplate(bodyHtml, aIsRepeat: true, aVariables: variables);

            //patička
            string footerHtml = _GetHtml(aTemplateData.Footer);
            footerHtml = _GetModifiedTemplate(footerHtml, aIsRepeat: false, aVariables: null);
            footerHtml = _GetHtmlWithData(footerHtml, null);



            DataTable data = aTemplateData.Data;
            // Grouping produces nothing at all when the table has no rows.
            if (grouping)
            {
                foreach (decimal key in prijemciSablony.Keys)
                {
                    List<decimal> values = prijemciSablony[key];

                    DataRow[] dtData = null;

                    if (data.Rows.Count > 0)
                    {
                        List<DataRow> lst = new List<DataRow>();
                        foreach (DataRow row in data.Rows)
                        {
                            int indexOsc = aTemplateData.PersonalNumberIndex.Value;
                            // Unreadable numbers become 0 in this branch, and such rows join any
                            // recipient whose list contains 0.
                            decimal osc = GetNullOrData.GetDecimal(row[indexOsc], 0);
                            if (values.Contains(osc))
                            {
                                lst.Add(row);
                            }
                        }
                        dtData = lst.ToArray();

                        #region tělo zprávy
                        //sestavení reportu
                        string strFrontHTML = headerHtml;
                        string htmlBody = _GetHtmlWithData(bodyHtml, dtData);
                        string strBackHTML = footerHtml;
                        string htmlResult = strFrontHTML + htmlBody + strBackHTML;
                        htmlResult = "<html><head><meta charset=\"UTF-8\"></head><body>" + htmlResult + "</body></html>";
                        if (!sablonyKOsobnimCislum.ContainsKey(key))
                        {
                            sablonyKOsobnimCislum.Add(key, new List<string>());
                        }
                        sablonyKOsobnimCislum[key].Add(htmlResult);
                        #endregion
                    }
                }
            }
            else
            {
                // The ungrouped branch is stricter: a cell that cannot be converted to decimal,
                // including DBNull, throws InvalidOperationException with the column index.
                foreach (DataRow row in data.Rows)
                {
                    string columnName = data.Columns[aTemplateData.PersonalNumberIndex.Value].ColumnName;
                    decimal? oscValue = null;
                    object cellValue = row[columnName];
                    try
                    {
                        oscValue = Convert.ToDecimal(cellValue);
                    }
                    catch
                    {
                    }
                    if (!oscValue.HasValue)
                    {
                        throw new InvalidOperationException(string.Format("Ve sloupci s indexem {0} nenalezena očekávaná číselná hodnota osobního čísla.", aTemplateData.PersonalNumberIndex));
                    }
                    decimal osc = oscValue.Value;
                    // The matching keys are copied to a list before the loop; the same row is
                    // rendered once per recipient that lists its number.
                    foreach (decimal key in prijemciSablony.Where(x => x.Value.Contains(osc)).Select(x => x.Key).ToList())
                    {
                        DataRow[] dtData = new DataRow[] { row };

                        #region tělo zprávy
                        //sestavení reportu
                        string strFrontHTML = headerHtml;
                        string htmlBody = _GetHtmlWithData(bodyHtml, dtData);
                        string strBackHTML = footerHtml;
                        string htmlResult = strFrontHTML + htmlBody + strBackHTML;
                        htmlResult = "<html><head><meta charset=\"UTF-8\"></head><body>" + htmlResult + "</body></html>";
                        if (!sablonyKOsobnimCislum.ContainsKey(key))
                        {
                            sablonyKOsobnimCislum.Add(key, new List<string>());
                        }
                        sablonyKOsobnimCislum[key].Add(htmlResult);
                        #endregion
                    }
                }
            }

            return sablonyKOsobnimCislum;
        }
        /// <summary>
        /// Renders one report from a template object. It returns an empty string early when the
        /// template expects data but the table has no rows: with no data source that means SQL is
        /// set, otherwise any type other than ZadnaData. Otherwise it renders the header, the
        /// looped body and the footer into a minimal UTF-8 HTML document.
        /// </summary>
        public string GetHtmlReport(GALVANOR_Template aTemplateData)
        {
            string[] variables = null;
            string result = string.Empty;

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);
            try
            {
                if (!string.IsNullOrEmpty(aTemplateData.Variables))
                {
                    variables = aTemplateData.Variables.Split(',');
                }

                DataTable data = aTemplateData.Data;

                // With no data source and no SQL, rendering goes ahead even without rows, so
                // static templates still produce output.
                if (aTemplateData.DataSource == null)
                {
                    if (!string.IsNullOrEmpty(aTemplateData.Sql) && data.Rows.Count == 0)
                    {
                        return string.Empty;
                    }
                }
                else if (aTemplateData.DataSource.Type != GALVANOR_Template.EDataSourceType.ZadnaData && data.Rows.Count == 0)
                {
                    return string.Empty;
                }


                //hlavička
                string headerHtml = _GetHtml(aTemplateData.Header);
                headerHtml = _GetModifiedTemplate(headerHtml, aIsRepeat: false, aVariables: null);
                headerHtml = _GetHtmlWithData(headerHtml, null);

                DataRow[] dtData = null;

                if (data != null)
                {
                    dtData = data.AsEnumerable().ToArray();
                }

                //sestava
                string bodyHtml = _GetHtml(aTemplateData.Body);
                bodyHtml = _GetModifiedTemplate(bodyHtml, aIsRepeat: true, aVariables: variables);

                // An empty row array is treated like no data, so the body is compiled without a
                // model.
                if (dtData != null && dtData.Count() > 0)
                {
                    bodyHtml = _GetHtmlWithData(bodyHtml, dtData);
                }
                else
                {
                    bodyHtml = _GetHtmlWithData(bodyHtml, null);
                }

                //patička
                string footerHtml = _GetHtml(aTemplateData.Footer);
                footerHtml = _GetModifiedTemplate(footerHtml, aIsRepeat: false, aVariables: null);
                footerHtml = _GetHtmlWithData(footerHtml, null);

                //sestavení reportu
                string frontHTML = headerHtml;
                string backHTML = footerHtml;
                string finalResult = frontHTML + bodyHtml + backHTML;

                result = "<html><head><meta charset=\"UTF-8\"></head><body>" + finalResult + "</body></html>";
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private string _GetHtmlWithData(string aTemplate, DataRow[] aData)
        {
            string result;
            // A fresh GUID is used as the template key on every call, so each call compiles its
            // template under a new key instead of reusing an earlier compilation.
            string name = Guid.NewGuid().ToString("N");
            string lParsedTemplate = aTemplate.Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">");

            if (aData == null || aData.Length == 0)
            {
                // No model and no model type are passed on this branch, and the global database
                // handle is not reset.
                result = RazorEngineServiceExtensions.RunCompile(RazorService, lParsedTemplate, name);
                result = _DecodeHtmlEntities(result);

                return result;
            }

            AlriDor.Globals.Db = DatabaseFactory.CreateDatabase("RazorToCS", connectString, providerName);
            // Sets the global database handle just before running, so template code that queries
            // through it uses this instance's connection.
            result = RazorEngineServiceExtensions.RunCompile(RazorService, lParsedTemplate, name, null, aData);
            result = _DecodeHtmlEntities(result);

            return result;
        }

        /// <summary>
        /// Runs the query and passes the resulting table to the public lookup, without a
        /// contract-number column.
        /// </summary>
        private Dictionary<decimal, List<decimal>> _GetPrijemciSablonyDetail(int? aTaskId, NotificationsRecipients.EVztahyAdresatu aVztahAdresatu, int aIndexOsCislo, string aSqlCommand)
        {
            DataTable data = SqlPrikaz.ExecuteCommand(aSqlCommand);
            return GetPrijemciSablonyDetail(aTaskId, aVztahAdresatu, aIndexOsCislo, null, data);
        }

        /// <summary>
        /// Flattens NotificationsRecipients.GetPrijemci into recipient key → list of Os_cislo
        /// values, keeping the order of the returned items. Add throws if the same key is
        /// enumerated twice.
        /// </summary>
        public Dictionary<decimal, List<decimal>> GetPrijemciSablonyDetail(int? aTaskId, NotificationsRecipients.EVztahyAdresatu aVztahAdresatu, int aIndexOsCislo, int? aIndexCisloPom, DataTable aData, string aVztahAdresatuParam = null)
        {
            Dictionary<decimal, List<decimal>> result = new Dictionary<decimal, List<decimal>>();
            foreach (KeyValuePair<decimal, List<AlriDor.Funkce.OSC_POMER>> pair in NotificationsRecipients.GetPrijemci(aTaskId, aVztahAdresatu, aIndexOsCislo, aIndexCisloPom, aData, aVztahAdresatuParam))
            {
                decimal osCislo = pair.Key;
                List<decimal> lstOfPrijemci = new List<decimal>();
                foreach (AlriDor.Funkce.OSC_POMER item in pair.Value)
                {
                    lstOfPrijemci.Add(item.Os_cislo);
                }
                result.Add(osCislo, lstOfPrijemci);
            }
            return result;
        }
        /// <summary>
        /// Reads the relationship, column indexes, code and data from the template. A null
        /// PersonalNumberIndex throws at .Value, which is why GetHtmlDetail checks it first.
        /// </summary>
        private Dictionary<decimal, List<decimal>> _GetPrijemciSablonyDetail(GALVANOR_Template aTemplateData)
        {
            NotificationsRecipients.EVztahyAdresatu vztah = (NotificationsRecipients.EVztahyAdresatu)(aTemplateData.RecipientsRelationship);
            int aIndexOsCislo = aTemplateData.PersonalNumberIndex.Value;
            int? aIndexCisloPom = aTemplateData.ContractNumberIndex;

            return GetPrijemciSablonyDetail(aTemplateData.Code, vztah, aIndexOsCislo, aIndexCisloPom, aTemplateData.Data, aTemplateData.RecipientsRelationshipValue);
        }

        /// <summary>
        /// Undoes the encoding RazorEngine applies to output. Quotes and angle brackets are
        /// restored, and the double-encoded "&amp;amp;nbsp;" and "&amp;amp;#8209;" go back to their
        /// single-encoded forms. Other "&amp;amp;" sequences are left alone. Null or empty input is
        /// returned as is.
        /// </summary>
        private string _DecodeHtmlEntities(string aHtml)
        {
            if (string.IsNullOrEmpty(aHtml))
            {
                return aHtml;
            }

            return
                aHtml
                    .Replace("&quot;", "\"")
                    .Replace("&lt;", "<")
                    .Replace("&gt;", ">")
                    .Replace("&amp;nbsp;", "&nbsp;")
                    .Replace("&amp;#8209;", "&#8209;");
        }

        /// <summary>
        /// Only repeated sections (the body) are rewritten with row bindings; header and footer
        /// text passes through untouched.
        /// </summary>
        private string _GetModifiedTemplate(string aTemplate, bool aIsRepeat, string[] aVariables)
        {
            string result = string.Empty;
            if (aIsRepeat)
            {
                result = _MakeVarBinding_SimpleHtml(aVariables, isRepeat: true, aTemplate);
            }
            else
            {
                result = aTemplate;
            }

            return result;
        }

        /// <summary>
        /// Older binding builder that works on full HTML documents. Without repetition it declares
        /// Model[0][i] strings in a leading code block. With repetition it inserts a foreach over
        /// Model, plus per-column variables, between "&lt;/head&gt;" and "&lt;body&gt;" and closes
        /// the loop before "&lt;/body&gt;&lt;/html&gt;". When the text contains
        /// "&lt;body&gt;&lt;table", it wraps only the last table row instead.
        /// </summary>
        private string MakeVarBinding(string[] aVariables, bool isRepeat, string text = null)
        {
            if (aVariables == null) { return text; }
            string[] VarBinding = new string[aVariables.Length];
            int iIndex = 0;
            string strInternal = null;
            // A leading "@{...}" block is lifted out, so its code can be placed inside the
            // generated block or before the loop.
            if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("@{"))
            {
                strInternal = text.Between("@{", "}");
                text = text.Replace("@{" + strInternal + "}", "");
            }
            string beforeBody = null;
            if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("@@{"))
            {
                beforeBody = text.Between("@@{", "}");
                text = text.Replace("@@{" + beforeBody + "}", "");
            }

            StringBuilder forHead = new StringBuilder();
            if (!isRepeat)
            {
                forHead = forHead.Append("@{");
                foreach (string varb in aVariables)
                {
                    // Variable names drop '@' and keep the part after the last dot: "@a.b" becomes
                    // b, while "a." stays "a." because the dot is last.
                    VarBinding[iIndex] = varb.Trim('@');
                    int pointIndex = VarBinding[iIndex].LastIndexOf('.');
                    if (pointIndex > -1 && pointIndex != VarBinding[iIndex].Length - 1)
                    {
                        VarBinding[iIndex] = VarBinding[iIndex].Substring(pointIndex + 1);
                    }
                    // The i-th name is bound to column i of the first model row as a string, so
                    // the order of names must match the column order.
                    forHead = forHead.AppendLine(string.Format("var {0}=Model[0][{1}].ToString();", VarBinding[iIndex], iIndex));
                    iIndex++;
                }
                if (!string.IsNullOrWhiteSpace(strInternal))
                {
                    forHead = forHead.Append(strInternal);
                }
                if (!string.IsNullOrWhiteSpace(beforeBody))
                {
                    forHead = forHead.Append(beforeBody);
                }
                forHead = forHead.AppendLine("}");
                if (text != null)
                {
                    forHead = forHead.AppendLine(text);
                }
            }
            else
            {
                StringBuilder tohead = new StringBuilder();
                if (aVariables.Length > 0)
                {
                    if (!string.IsNullOrWhiteSpace(strInternal))
                    {
                        tohead = tohead.Append("@{").Append(strInternal).Append("foreach(var radek in Model){");
                        forHead = forHead.Append(tohead);
                    }
                    else
                    {
                        // No names means no loop is opened, and the closing brace below is also
                        // skipped.
                        tohead = tohead.Append("@foreach(var radek in Model){");
                        forHead = forHead.Append(tohead);
                    }
                }

                StringBuilder forBody = new StringBuilder();
                foreach (string varb in aVariables)
                {
                    VarBinding[iIndex] = varb.Trim('@');
                    int pointIndex = VarBinding[iIndex].LastIndexOf('.');
                    if (pointIndex > -1 && pointIndex != VarBinding[iIndex].Length - 1)
                    {
                        VarBinding[iIndex] = VarBinding[iIndex].Substring(pointIndex + 1);
                    }
                    forBody = forBody.Append(string.Format("var {0}=radek[{1}];", VarBinding[iIndex], iIndex));
                    iIndex++;
                }
                if (!string.IsNullOrWhiteSpace(beforeBody))
                {
                    forBody = forBody.Append(beforeBody);
                }

                if (text != null)
                {
                    // The closing brace goes just before "</body></html>", so the whole body
                    // repeats once per row.
                    if (!text.Contains("<body><table"))
                    {
                        text = text.Replace("</head><body>", string.Format("</head>{0}{1}<body>", tohead, forBody));
                        if (aVariables.Length > 0)
                        {
                            text = text.Replace("</body></html>", "</body>}</html>");
                        }
                    }
                    else//preview
                    {
                        // A table with one row gets the loop right after its opening tag. With
                        // more rows, the loop starts at the last "<tr", so header rows render once
                        // and only the final row repeats; in both cases the loop closes after the
                        // last "</tr>".
                        int elementCount = text.CountOfPattern("</tr>");
                        int indexof = text.IndexOf("<body><table") + "<body><table".Length;
                        indexof = text.IndexOf(">", indexof);
                        if (elementCount == 1)
                        {
                            text = text.Insert(indexof + 1, string.Format("{0}{1}", tohead, forBody));
                            text = text.Replace("</tr></table>", "</tr>}</table>");
                        }
                        else
                        {
                            int indexof1 = text.LastIndexOf("<tr");
                            text = text.Insert(indexof1, string.Format("{0}{1}", tohead, forBody));
                            text = text.Replace("</tr></table>", "</tr>}</table>");
                        }
                    }
                    return text;
                }
                else
                {
                    return forHead.ToString();
                }
            }
            return forHead.ToString();
        }

        /// <summary>
        /// Metoda která dodefinuje proměnné do šablony pro prohlížení
        /// </summary>
        /// <param name="aVariables">proměnné do šablony</param>
        /// <param name="isRepeat">pokud se model nachází opakovaně Model[]</param>
        /// <param name="text">Šablona pro opravu</param>
        /// <returns></returns>
        private string _MakeVarBinding_SimpleHtml(string[] aVariables, bool isRepeat, string text = null)
        {
            // Returns the text unchanged when no names are given, so a template without Variables
            // is rendered once instead of per row.
            if (aVariables == null) { return text; }
            string[] VarBinding = new string[aVariables.Length];
            int iIndex = 0;
            string strInternal = null;
            // Code from a leading "@{...}" block is removed from the text here and later placed
            // inside the generated opening ahead of the loop.
            if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("@{"))
            {
                strInternal = text.Between("@{", "}");
                text = text.Replace("@{" + strInternal + "}", "");
            }
            string beforeBody = null;
            // A following "@@{...}" block is also removed; its code is added after the per-row
            // declarations, so it runs once per row in the repeat case.
            if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("@@{"))
            {
                beforeBody = text.Between("@@{", "}");
                text = text.Replace("@@{" + beforeBody + "}", "");
            }

            StringBuilder forHead = new StringBuilder();
            if (!isRepeat)
            {
                forHead = forHead.Append("@{");
                foreach (string varb in aVariables)
                {
                    // Same name rule as in MakeVarBinding: the '@' is trimmed and only the text
                    // after the last dot is kept, unless the dot is the final character.
                    VarBinding[iIndex] = varb.Trim('@');
                    int pointIndex = VarBinding[iIndex].LastIndexOf('.');
                    if (pointIndex > -1 && pointIndex != VarBinding[iIndex].Length - 1)
                    {
                        VarBinding[iIndex] = VarBinding[iIndex].Substring(pointIndex + 1);
                    }
                    // The non-repeat path binds every name to the first model row and converts the
                    // value to a string.
                    forHead = forHead.AppendLine(string.Format("var {0}=Model[0][{1}].ToString();", VarBinding[iIndex], iIndex));
                    iIndex++;
                }
                if (!string.IsNullOrWhiteSpace(strInternal))
                {
                    forHead = forHead.Append(strInternal);
                }
                if (!string.IsNullOrWhiteSpace(beforeBody))
                {
                    forHead = forHead.Append(beforeBody);
                }
                forHead = forHead.AppendLine("}");
                if (text != null)
                {
                    forHead = forHead.AppendLine(text);
                }
            }
            else
            {
                // With a leading code block, the opening becomes "@{" plus that code plus the
                // foreach; without one, it is a bare "@foreach".
                StringBuilder tohead = new StringBuilder();
                if (aVariables.Length > 0)
                {
                    if (!string.IsNullOrWhiteSpace(strInternal))
                    {
                        tohead = tohead.Append("@{").Append(strInternal).Append("foreach(var radek in Model){");
                        forHead = forHead.Append(tohead);
                    }
                    else
                    {
                        tohead = tohead.Append("@foreach(var radek in Model){");
                        forHead = forHead.Append(tohead);
                    }
                }

                StringBuilder forBody = new StringBuilder();
                foreach (string varb in aVariables)
                {
                    VarBinding[iIndex] = varb.Trim('@');
                    int pointIndex = VarBinding[iIndex].LastIndexOf('.');
                    if (pointIndex > -1 && pointIndex != VarBinding[iIndex].Length - 1)
                    {
                        VarBinding[iIndex] = VarBinding[iIndex].Substring(pointIndex + 1);
                    }
                    // In the repeat case, the i-th name is bound to column i of the current row
                    // "radek", keeping the cell's object type.
                    forBody = forBody.Append(string.Format("var {0}=radek[{1}];", VarBinding[iIndex], iIndex));
                    iIndex++;
                }
                if (!string.IsNullOrWhiteSpace(beforeBody))
                {
                    forBody = forBody.Append(beforeBody);
                }

                if (text != null)
                {
                    // The HTML export puts the table directly after "</style>" in the preview
                    // case, which is how this branch is recognised.
                    if (!text.Contains("</style><table"))
                    {
                        text = text.Replace("</style>", string.Format("</style>{0}{1}", tohead, forBody));
                        if (aVariables.Length > 0)
                        {
                            // The loop header goes after every "</style>" in the text, and a
                            // single closing brace is appended at the very end, so everything
                            // after the style block repeats per row.
                            text = text + "}";
                        }
                    }
                    else//preview
                    {
                        // Counts "</tr>" occurrences to decide whether the loop wraps the only row
                        // or just the last one.
                        int elementCount = text.CountOfPattern("</tr>");
                        int indexof = text.IndexOf("</style><table") + "</style><table".Length;
                        indexof = text.IndexOf(">", indexof);
                        if (elementCount == 1)
                        {
                            text = text.Insert(indexof + 1, string.Format("{0}{1}", tohead, forBody));
                            text = text.Replace("</tr></table>", "</tr>}</table>");
                        }
                        else
                        {
                            // With two or more rows, the loop starts at the last "<tr", so earlier
                            // rows such as column headings appear once and only the last row
                            // repeats.
                            int indexof1 = text.LastIndexOf("<tr");
                            text = text.Insert(indexof1, string.Format("{0}{1}", tohead, forBody));
                            text = text.Replace("</tr></table>", "</tr>}</table>");
                        }
                    }
                    return text;
                }
                else
                {
                    return forHead.ToString();
                }
            }
            return forHead.ToString();
        }
    }
}
