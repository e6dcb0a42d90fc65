/*
 * Loads payslips stored as PDF from archiv_vl into a four-column DataTable, one row per record,
 * ordered by period. The caller's search condition is added to the fixed WHERE clause only when it
 * holds no pseudo columns. The PDF bytes are fetched per row from archiv_vl_blob and stored as
 * Base64 text, but only when Listek is among the requested read items.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro čtení dat ze skupiny dat VyplatniListky.
    /// </summary>
    public class VyplatniListky : DataRead
    {
        public VyplatniListky(APIType aAPIType) : base(aAPIType) { }

        /// <summary>
        /// Název skupiny dat.
        /// </summary>
        public override string ItemGroup => "VyplatniListky";

        /// <summary>
        /// Provede načtení dat ze skupiny dat.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dataTable = new DataTable(ItemGroup);
            dataTable.Columns.Add("OsCislo", typeof(decimal));
            dataTable.Columns.Add("CisloPom", typeof(short));
            dataTable.Columns.Add("Obdobi", typeof(DateTime));
            dataTable.Columns.Add("Listek", typeof(string));
            // načítá se pouze formát PDF, případný SQL filtr se přidá ke standardnímu filtru
            string sql = "SELECT os_cislo, cislo_pom, obdobi, id FROM archiv_vl WHERE code_page = 'PDF'";
            // Pseudo columns have no database column, so such a condition cannot become SQL; in
            // that case the query returns every PDF row.
            if (IsSearchCondition && !SearchCondition.ContainsPseudoColumns)
            {
                sql = $"{sql} AND {SearchCondition.SQlWhereClauseWithoutParams}";
            }
            // Added last so it follows any appended AND clause, giving base + " AND …" + " ORDER
            // BY obdobi".
            sql += " ORDER BY obdobi";

            using (IDataReader dataReader = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (dataReader.Read())
                {
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["OsCislo"] = dataReader.GetDecimal("os_cislo", decimal.Zero);
                    // When a value is missing, CisloPom falls back to -1, Obdobi to
                    // DateTime.MinValue and OsCislo (above) to zero.
                    dataRow["CisloPom"] = dataReader.GetInt16("cislo_pom", (short)-1);
                    dataRow["Obdobi"] = dataReader.GetDateTime("obdobi", DateTime.MinValue);
                    // When Listek is not requested, the extra blob query per row is skipped and
                    // the column stays DBNull.
                    if (ReadItems.Exists(x => x.ItemName == "Listek"))
                    {
                        // načtení výplatního lístku ve formátu PDF
                        int id = dataReader.GetInt32("id", 0);
                        ParametryPrikazu parametry = new ParametryPrikazu
                        {
                            new VelmeZo("id_vl", DbType.Int32, id)
                        };
                        string listek = Convert.ToBase64String(SqlPrikaz.ExecuteScalarBlob("SELECT informace FROM archiv_vl_blob WHERE id_vl = @id_vl", ref parametry));
                        dataRow["Listek"] = listek;
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }
            return dataTable;
        }
    }
}
