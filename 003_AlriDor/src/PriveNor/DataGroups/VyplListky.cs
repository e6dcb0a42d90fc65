/*
 * Returns archived pay slips stored as PDF as rows of personal number, period and slip content in
 * Base64, ordered by period. A column is filled only when the caller requested that item through
 * ReadItems; other columns stay DBNull. An optional search condition written with API names is
 * rewritten to database column names and appended to the query.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class VyplListky : DataRead
    {
        private APIType _APIType;

        public VyplListky(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }

        public override string ItemGroup => "VyplListky";

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable result = new DataTable(ItemGroup);
            result.Columns.Add("OsCislo", typeof(decimal));
            result.Columns.Add("Obdobi", typeof(DateTime));
            result.Columns.Add("Listek", typeof(string));

            string lcmSQL = $"select os_cislo, obdobi, id from archiv_vl where code_page='PDF' ";
            if (IsSearchCondition)
            {
                // Plain text replacement of each occurrence of OsCislo and Obdobi. The
                // SearchCondition object itself is changed, not a copy.
                SearchCondition.SQlWhereClauseWithoutParams = SearchCondition.SQlWhereClauseWithoutParams.Replace("OsCislo", "os_cislo");
                SearchCondition.SQlWhereClauseWithoutParams = SearchCondition.SQlWhereClauseWithoutParams.Replace("Obdobi", "obdobi");
                lcmSQL += " AND " + SearchCondition.SQlWhereClauseWithoutParams;
            }
            lcmSQL += " order by obdobi";
            using (IDataReader dr = Data.SqlPrikaz.ExecuteReader(lcmSQL))
            {
                while (dr.Read())
                {
                    // A null period becomes default(DateTime).
                    DateTime ldObdobi = GetNullOrData.GetDateTime(dr, "obdobi", default(DateTime));
                    DataRow row = result.NewRow();

                    if (ReadItems.Exists(aa => aa.DbColumn == "os_cislo"))
                    {
                        row["OsCislo"] = GetNullOrData.GetDecimal(dr, "os_cislo", decimal.Zero);
                    }
                    if (ReadItems.Exists(aa => aa.DbColumn == "obdobi"))
                    {
                        row["Obdobi"] = ldObdobi;
                    }
                    if (ReadItems.Exists(aa => aa.DbColumn == "listek"))
                    {
                        // The archive id is read by position, as the third selected column, and
                        // passed as a parameter to the blob query. This means one extra query for
                        // each row.
                        int lIdVl = GetNullOrData.GetInt32(dr, 2, 0);
                        Data.ParametryPrikazu lpar = new Data.ParametryPrikazu()
                        {
                            new Data.VelmeZo("id_vl", System.Data.DbType.Int32, lIdVl)
                        };
                        var blob = SqlPrikaz.ExecuteScalarBlob($"select informace from archiv_vl_blob where id_vl=@id_vl", ref lpar);
                        string lBlob = Convert.ToBase64String(blob);
                        row["Listek"] = lBlob;
                    }
                    result.Rows.Add(row);
                }
            }
            return result;
        }
    }
}
