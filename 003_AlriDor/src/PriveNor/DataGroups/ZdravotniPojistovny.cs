/*
 * Lists health insurance companies as number and name. They are taken from persons whose type is
 * zp, without duplicates, and ordered by number.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class ZdravotniPojistovny : DataRead
    {
        private APIType _APIType;

        public ZdravotniPojistovny(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }

        public override string ItemGroup => "ZdravotniPojistovny";

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable result = new DataTable(ItemGroup);
            result.Columns.Add("Cislo", typeof(Int16));
            result.Columns.Add("Nazev", typeof(string));

            string lcmSQL = $"SELECT DISTINCT T.n_pole1, O.nazev from osoby O, osoby_typ T where O.id_osoby=T.id_osoby and T.typ = 'zp'";
            if (IsSearchCondition)
            {
                // Case-sensitive text replacement maps lowercase cislo and nazev to the joined
                // table columns before the condition is appended with AND.
                SearchCondition.SQlWhereClauseWithoutParams = SearchCondition.SQlWhereClauseWithoutParams.Replace("cislo", "T.n_pole1");
                SearchCondition.SQlWhereClauseWithoutParams = SearchCondition.SQlWhereClauseWithoutParams.Replace("nazev", "O.nazev");
                lcmSQL += " AND " + SearchCondition.SQlWhereClauseWithoutParams;
            }
            // Orders by the first selected column, n_pole1.
            lcmSQL += " order by 1";
            using (IDataReader dr = Data.SqlPrikaz.ExecuteReader(lcmSQL))
            {
                while (dr.Read())
                {
                    DataRow row = result.Rows.Add();
                    // Rows.Add() already placed the row in the table. A null number becomes 0 and
                    // a null name an empty string.
                    row["Cislo"] = GetNullOrData.GetInt16(dr, 0, (short)0);
                    row["Nazev"] = GetNullOrData.GetString(dr, 1, "").Trim();
                }
            }
            return result;
        }
    }
}
