/*
 * Reads note records into an in-memory table. Each row from poznam_id is copied, its text is
 * fetched by note id, and a readable meaning is resolved from the link settings of the note's
 * header. GetData runs the main query, filtered by the search condition when allowed, and calls
 * GetVyznam for every row. GetVyznam looks up the header and, for text or numeric headers, queries
 * the linked table named there and joins its display values. Nothing is written; the group only
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Personal;

namespace AlriDor.PriveNor.DataGroups
{
    public class Poznamky : DataRead
    {
        public Poznamky(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }

        private APIType _APIType;

        public override string ItemGroup => "Poznamky";

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // The table is named after the item group and always has the same eight columns,
            // whichever items are read.
            var xResult = new DataTable(ItemGroup);

            xResult.Columns.Add("OsCislo", typeof(decimal));
            xResult.Columns.Add("CisloPom", typeof(short));
            xResult.Columns.Add("ProgJmeno", typeof(string));
            xResult.Columns.Add("Hlavicka", typeof(string));
            xResult.Columns.Add("Vlastnik", typeof(string));
            xResult.Columns.Add("Obsah", typeof(string));
            xResult.Columns.Add("IdHlavickapozn", typeof(int));
            xResult.Columns.Add("Vyznam", typeof(string));

            string cmdText = "SELECT id_pozn, prog_jmeno, hlavicka, vlastnik, os_cislo, cislo_pom, id_hlavickapozn" + Environment.NewLine +
                "FROM poznam_id";

            if (IsSearchCondition)
            {
                // Nezpracovávají se pseudo. Ty se ukazují jen pro frontend....
                if (!SearchCondition.ItemList.Exists(x => x.Pseudo == true))
                {
                    // The WHERE clause is added only when the search condition has no pseudo item.
                    // If even one item is pseudo, the whole condition is dropped and every note
                    // row is returned.
                    cmdText += Environment.NewLine + "WHERE " + SearchCondition.SQlWhereClauseWithoutParams;
                }
            }

            using (var xSQLDataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(cmdText, null))
            {
                while (xSQLDataReader.Read())
                {
                    var rndRow = xResult.NewRow();

                    // A missing os_cislo or id_pozn becomes 0, while a null cislo_pom leaves
                    // CisloPom as DBNull.
                    decimal osCislo = GetNullOrData.GetDecimal(xSQLDataReader, "os_cislo", decimal.Zero);
                    short? cisloPom = GetNullOrData.GetInt16(xSQLDataReader, "cislo_pom");
                    int idPozn = GetNullOrData.GetInt32(xSQLDataReader, "id_pozn", 0);
                    int? idHlavicka = GetNullOrData.GetInt32(xSQLDataReader, "id_hlavickapozn");

                    rndRow["OsCislo"] = osCislo;
                    if (cisloPom != null)
                        rndRow["CisloPom"] = cisloPom;
                    rndRow["ProgJmeno"] = GetNullOrData.GetString(xSQLDataReader, "prog_jmeno", true);
                    rndRow["Hlavicka"] = GetNullOrData.GetString(xSQLDataReader, "hlavicka", true);
                    rndRow["Vlastnik"] = GetNullOrData.GetString(xSQLDataReader, "vlastnik", true);
                    rndRow["IdHlavickapozn"] = idHlavicka ?? (object)DBNull.Value;

                    // The note text is looked up separately for each row by its id. It is trimmed
                    // for Obsah, but GetVyznam receives the untrimmed text.
                    string text = AlriDor.Personal.Poznamky.PoznamkaPodleId(idPozn);
                    if (!text.IsNullOrEmpty())
                        rndRow["Obsah"] = text.Trim();

                    string vyznam = GetVyznam(idHlavicka, text);
                    rndRow["Vyznam"] = vyznam;

                    xResult.Rows.Add(rndRow);
                }
            }

            return xResult;
        }

        /// <summary>
        /// Returns the display text linked to a note. It returns null when the note has no header
        /// or no text, the link setup is incomplete, the data type is unsupported, a numeric header
        /// gets a non-numeric value, or no row matches.
        /// </summary>
        private string GetVyznam(int? aIdHlavicka, string aTextPoznamky)
        {
            string result = null;
            string text = aTextPoznamky;

            if (aIdHlavicka == 0 || aIdHlavicka == null || text.IsNullOrEmpty())
                return null;

            // The header id is an int, so it goes into the SQL text as a number.
            var execString = $"SELECT datovy_typ, vazba_table, vazba_column, vazba_display, vazba_podminka" + Environment.NewLine +
                $"FROM poznam_hlavicky" + Environment.NewLine +
                $" WHERE id_hlavickapozn = {aIdHlavicka}";

            using (var reader = AlriDor.Data.SqlPrikaz.ExecuteReader(execString, null))
            {
                if (reader.Read())
                {
                    short datovyTyp = GetNullOrData.GetInt16(reader, "datovy_typ", (short)0);
                    string vazbaTable = GetNullOrData.GetString(reader, "vazba_table", true);
                    string vazbaColumn = GetNullOrData.GetString(reader, "vazba_column", true);
                    string vazbaDisplay = GetNullOrData.GetString(reader, "vazba_display", true);
                    string vazbaPodminka = GetNullOrData.GetString(reader, "vazba_podminka", true);

                    if (!vazbaTable.IsNullOrEmpty() && !vazbaColumn.IsNullOrEmpty() && !vazbaDisplay.IsNullOrEmpty())
                    {
                        // Only data types 1 and 2 are resolved. Type 1 compares the note text as a
                        // quoted string with its apostrophes doubled, and type 2 compares it as a
                        // number once it parses with the invariant culture.
                        if (datovyTyp == 1 || datovyTyp == 2)
                        {
                            string[] display = vazbaDisplay.Split(new char[] { ',' });
                            List<string> results = new List<string>();

                            if (datovyTyp == 2 && !decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal cisloHodnoty))
                                return null;

                            string sqlText = $"SELECT {vazbaDisplay} FROM {vazbaTable} WHERE {vazbaColumn} = " +
                                $"{(datovyTyp == 1 ? "'" + text.Replace("'", "''") + "'" : text)}";

                            // pridam podminku
                            if (!vazbaPodminka.IsNullOrEmpty())
                            {
                                // An optional extra condition from the header is appended with
                                // AND.
                                sqlText += $" AND {vazbaPodminka}";
                            }
                            using (var xSQLDataReader = AlriDor.Data.SqlPrikaz.ExecuteReader(sqlText, null))
                            {
                                if (xSQLDataReader.Read())
                                {
                                    // The buffer is sized by the comma-separated display list, so
                                    // a vazba_display of "a,b" reads the first two columns of the
                                    // first matching row. Empty values are skipped and the rest
                                    // are trimmed and joined, giving for example "X, Y".
                                    Object[] values = new Object[display.Length];
                                    xSQLDataReader.GetValues(values);
                                    foreach (var val in values)
                                    {
                                        if (val != null && val != DBNull.Value)
                                        {
                                            results.Add(val.ToString()?.Trim());
                                        }
                                    }
                                }
                            }

                            // With no non-empty value the method returns null.
                            if (results.Count > 0)
                            {
                                result = String.Join(", ", results);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
