/*
 * Lists stored report definitions, turns each one's SQL text into runnable SQL and describes the
 * result columns. GetSestavy and GetSestavaSQL read definitions from gs_hlavicky with their SQL
 * held in info_blob. A caller pulls the %name% placeholders out with GetParamsFromSQL, fills in
 * their values, then hands them to PassParamsToSQL, which rewrites the SQL and reports missing
 * required values through errorMessage. SestavaSetting keys a definition by a hash of its current
 * SQL, and ColumnSetting describes one output column, guessing date columns from sample data or
 * from the column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Prava;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject()]
    public class GeneratorSest
    {
        public class SestavaSetting
        {

            public SestavaSetting()
            {
            }

            public SestavaSetting(int p_Id, int p_Id_Sestava, short p_Typ, string p_Nazev)
            {
                this.Id = p_Id;
                this.Id_Sestava = p_Id_Sestava;
                this.Typ = p_Typ;
                this.Nazev = p_Nazev;
                // Hashing the stored SQL makes Key change whenever the definition's SQL text
                // changes. Note that constructing this runs a database query.
                this.MD5 = HashAndCrypto.GetHash(GetSestavaSQL(this.Id_Sestava));
            }

            public int Id { get; set; }
            public int Id_Sestava { get; set; }
            public short Typ { get; set; }
            public string Nazev { get; set; }
            public string MD5 { get; set; }


            public string Key
            {
                get
                {
                    // For example, Id_Sestava 5, Typ 1 and Id 12 give "5_<hash>_1_12".
                    return this.Id_Sestava.ToString() + "_" + this.MD5 + "_" + this.Typ.ToString() + "_" + this.Id.ToString();
                }
            }
        }

        public class ColumnSetting
        {
            public ColumnSetting()
            {
            }

            /// <summary>
            /// Default captions are supplied only for datum_od and datum_do, and only when no
            /// caption was given. All type guessing is skipped when sloupec is null or empty.
            /// </summary>
            public ColumnSetting(string sloupec, string nazev, string typ, string format, bool TryParseDateTimeCollumns = false, System.Data.DataTable data = null)
            {

                this.Sloupec = sloupec;
                this.Nazev = nazev;
                this.Typ = typ;
                this.FormatString = format;
                if (!String.IsNullOrEmpty(this.Sloupec))
                {
                    if (String.IsNullOrEmpty(this.Nazev))
                    {
                        switch (this.Sloupec)
                        {
                            case "datum_od":
                                this.Nazev = "Datum od";
                                break;
                            case "datum_do":
                                this.Nazev = "Datum do";
                                break;
                        }
                    }
                    if (TryParseDateTimeCollumns)
                    {
                        if (data != null)
                        {
                            // Samples the first value in the column that is not null, not DBNull
                            // and not an empty string.
                            object cellValue = data.AsEnumerable()
                                .Where(radek =>
                                       radek[sloupec] != null
                                       && radek[sloupec] != DBNull.Value
                                       && (radek[sloupec].GetType() == typeof(string) ? (string)radek[sloupec] != string.Empty : true)
                                )
                                .Select(radek => radek[sloupec])
                                .FirstOrDefault();
                            // If no such value exists, cell is "", TryParse fails and Typ keeps
                            // the value passed in.
                            string cell = cellValue?.ToString() ?? "";
                            DateTime tmpDate;
                            if (DateTime.TryParse(cell, out tmpDate))
                            {
                                try
                                {
                                    // The type is switched only if the raw value also converts,
                                    // not just its text form.
                                    tmpDate = Convert.ToDateTime(cellValue);
                                    this.Typ = typeof(DateTime).FullName;
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // Without sample data, the decision rests on the column name alone.
                            if (this.Sloupec.Contains("datum") || this.Sloupec.Contains("obdobi") || this.Sloupec.Contains("dat") || this.Sloupec.Contains("date"))
                            {
                                this.Typ = typeof(DateTime).FullName;
                            }
                        }
                    }
                    // A date column that has no format gets "d", the short date pattern.
                    if (Typ == typeof(DateTime).FullName && FormatString == null )
                    {
                        FormatString = "d";
                    }
                }
            }

            /// <summary>
            /// Nazev is passed as null, so datum_od and datum_do still get their default captions.
            /// </summary>
            public ColumnSetting(DataColumn col, bool TryParseDateTimeCollumns = false, System.Data.DataTable data = null) :
                this(col.ColumnName, null, col.DataType.FullName, null, TryParseDateTimeCollumns, data)
            {
            }

            public string Sloupec { get; set; }
            public string Nazev { get; set; }
            public string Typ { get; set; }
            public string FormatString { get; set; }

            public DataColumn GetDataColumn()
            {
                return new DataColumn(this.Sloupec, Type.GetType(Typ))
                {
                    Caption = Nazev
                };
            }
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, true)]
        public static DataTable GetSestavy(int? id, Int16? varianta)
        {
            DataTable res;
            // Starting from WHERE 1 = 1 lets each optional filter below be appended with AND.
            string sqlCmd = @"SELECT h.id, h.nazev, h.nadpis, h.varianta, h.filtr, h.potl_zam, b.informace AS sql, b2.kodovani, b2.komprese 
FROM gs_hlavicky h
LEFT OUTER JOIN prv_role_akce p ON (p.action_id * -1) = h.id
LEFT OUTER JOIN info_blob b ON b.id = h.id_sql AND b.pouziti = 20
LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id
WHERE 1 = 1";
            if (id != null)
            {
                sqlCmd += " AND h.id = " + SqlPrikaz.ValueToString(id);
            }

            if (varianta != null)
            {
                sqlCmd += " AND h.varianta = " + SqlPrikaz.ValueToString(varianta);
            }
            // A non-superuser sees only definitions linked to one of their roles, matched through
            // a negated action id. For example, header id 7 matches action_id -7.
            if (!Globals.SuperUser)
            {
                sqlCmd += " AND p.role_id IN (" + string.Join(",", PravaAkce.GetUserRoleIDs(Globals.User)) + ")";
            }
            sqlCmd += " ORDER BY h.nazev";

            res = SqlPrikaz.ExecuteCommand(sqlCmd, true, "kodovani", "komprese");

            // Definitions without SQL text are dropped.
            DataRow[] works = res.Select("sql <> '' AND sql IS NOT NULL");
            if (works.Length > 0)
            {
                // ToTable(true) keeps only distinct rows, which removes the duplicates the role
                // join produces when a definition matches several roles. The result is then sorted
                // by nazev again.
                DataTable dt = works.CopyToDataTable().DefaultView.ToTable(true);
                dt.DefaultView.Sort = "nazev ASC";
                res = dt.DefaultView.ToTable();
            }
            else
            {
                // Callers get null, not an empty table, when no definition has SQL.
                res = null;
            }
            return res;
        }

        public static string GetSestavaSQL(int id)
        {
            string sqlCmd = @"SELECT b.informace AS sql, b2.kodovani, b2.komprese 
FROM gs_hlavicky h
LEFT OUTER JOIN info_blob b ON b.id = h.id_sql AND b.pouziti = 20
LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id
WHERE h.id = " + SqlPrikaz.ValueToString(id);
            DataRow[] works = SqlPrikaz.ExecuteCommand(sqlCmd, true, "kodovani", "komprese").Select("sql <> '' AND sql IS NOT NULL");

            // Returns the SQL of the first row that has non-empty text, or null if the definition
            // has none.
            return works.Length > 0 ? GetNullOrData.GetString(works[0]["sql"], true) : null;
        }

        /// <summary>
        /// Returns each distinct placeholder name once, in order of first appearance, with a null
        /// value ready to be filled. For example, "a = %os% AND b = %os% AND d &gt;= %datumod%"
        /// yields os and datumod. Names are compared case-sensitively.
        /// </summary>
        public static List<KeyValuePair<string, Object>> GetParamsFromSQL(string sql)
        {
            List<KeyValuePair<string, Object>> res = new List<KeyValuePair<string, object>>();
            Regex r = new Regex("%\\w+%");

            foreach (Match match in r.Matches(sql)) {
                if (res.FindAll(x => x.Key == match.Value.Replace("%", "")).Count == 0)
                {
                    res.Add(new KeyValuePair<string, Object>(match.Value.Replace("%", ""), null));
                }
            }
            return res;
        }

        public static void PassParamsToSQL(ref string sql, List<KeyValuePair<string, Object>> pars, ref string errorMessage)
        {
            foreach (var par in pars)
            {
                // datumod and datumdo are compared case-insensitively and are always required. A
                // null value stops all further substitution at once.
                if (par.Key.ToLower() == "datumdo" || par.Key.ToLower() == "datumod")
                {
                    if (par.Value == null)
                    {
                        errorMessage += ReadGlobalResource.ZmenaTextu("[%Je nutné vyplnit Parametry sestavy%]: " + par.Key);
                        return;
                    }
                    // Wrapping the placeholder in quotes here means the date text substituted
                    // below ends up inside them.
                    sql = sql.Replace("%" + par.Key + "%", "'%" + par.Key + "%'");
                }
                // Empty values are allowed only where the placeholder sits directly inside quotes,
                // optionally with LIKE percent signs. For example, '%%name%%' becomes '%%', and
                // '%name%' becomes ''.
                if (par.Value == null || par.Value.GetType() == typeof(string) && string.IsNullOrEmpty((string)par.Value))
                {
                    Regex r1 = new Regex(@"'{0,1}%{0,1}%" + par.Key + @"%%{0,1}'{0,1}", RegexOptions.IgnoreCase);

                    foreach (Match item in r1.Matches(sql))
                    {
                        Regex r2 = new Regex(@"(?<='%{0,1})%" + par.Key + @"%(?=%{0,1}')", RegexOptions.IgnoreCase);
                        if (r2.IsMatch(item.Value))
                        {
                            string replacement = item.Value.Replace("%" + par.Key + "%", (par.Value ?? "").ToString());
                            sql = sql.Replace(item.Value, replacement);
                        }
                        else
                        {
                            // An unquoted placeholder cannot be left empty, so an error is
                            // recorded and the scan stops.
                            errorMessage += ReadGlobalResource.ZmenaTextu("[%Je nutné vyplnit Parametry sestavy%]: " + par.Key);
                            break;
                        }
                    }
                    // Any text in errorMessage, including text the caller passed in, ends
                    // processing here.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return;
                    }
                    continue;
                }
                else if (par.Value.GetType() == typeof(DateTime) || par.Value.GetType() == typeof(DateTime?))
                {
                    // A datumdo value is pushed to one tick before the same day next month. For
                    // example, the first of a month becomes the last moment of that month. Other
                    // date keys are used as given.
                    sql = sql.Replace("%" + par.Key + "%", Globals.Db.SetDateTime(par.Key.ToLower() == "datumdo" ? ((DateTime)par.Value).AddMonths(1).AddTicks(-1) : (DateTime)par.Value));
                }
                else
                {
                    string text = par.Value.ToString();
                    if (par.Value is string)
                    {
                        // Single quotes in string values are doubled. Non-string values are
                        // inserted as their ToString text.
                        text = text.Replace("'", "''");
                    }
                    sql = sql.Replace("%" + par.Key + "%", text);
                }
            }
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public List<Type> GetTypy()
        {
            List<Type> res = new List<Type>();

            foreach (TypeCode typecode in Enum.GetValues(typeof(TypeCode)))
            {
                if (typecode != TypeCode.DBNull && typecode != TypeCode.Empty && typecode != TypeCode.Object)
                {
                    // The name resolves because each of these types lives in the core library, for
                    // example "System.Int32".
                    Type type = Type.GetType("System." + typecode.ToString());
                    res.Add(type);
                }
            }

            res.Add(typeof(Guid));
            res.Add(typeof(TimeSpan));

            res = res.OrderBy(x => x.Name).ToList();
            return res;
        }
    }
}
