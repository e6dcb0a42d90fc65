/*
 * Read-only "DelkyUvazku" data group that lists the cislo and vyznam pairs stored in univ_cisel
 * under id 22. The result is a two-column string table named after the item group. Any search
 * condition is appended to the fixed id filter with AND.
 */
using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class DelkyUvazku : DataRead
    {
        #region Privates
        /// <summary>
        /// Stores the API type given to the constructor, which also passes it on to the base class.
        /// </summary>
        private APIType _APIType;
        #endregion Privates
        public DelkyUvazku(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }
        public override string ItemGroup
        {
            get
            {
                return "DelkyUvazku";
            }
        }
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = new DataTable(ItemGroup);
            dt.Columns.Add("Cislo", typeof(string));
            dt.Columns.Add("Vyznam", typeof(string));
            // The id = 22 filter is always present, so extra conditions must be joined with AND.
            string cmdText = "select cislo, vyznam from univ_cisel where id=22";

            if (IsSearchCondition)
            {
                cmdText = cmdText + " AND " + this.SearchCondition.SQlWhereClauseWithoutParams;
            }

            // The reader is declared outside the try block, so the finally block can close and
            // dispose it even when reading fails partway.
            IDataReader r = null;
            try
            {
                r = SqlPrikaz.ExecuteReader(cmdText);
                while (r.Read())
                {
                    DataRow newRow = dt.NewRow();
                    newRow["Cislo"] = GetNullOrData.GetString(r, "cislo");
                    newRow["Vyznam"] = GetNullOrData.GetString(r, "vyznam");
                    dt.Rows.Add(newRow);
                }
            }
            finally
            {
                // If ExecuteReader throws, r is still null and there is nothing to release.
                if (r != null)
                {
                    if (!r.IsClosed)
                    {
                        r.Close();
                    }
                    r.Dispose();
                }
            }
            return dt;
        }

    }
}
