/*
 * Returns the entries of the universal codebook with id 43 as a table. Its columns are renamed
 * from database names to the API item names stored in webapi_items for this item group.
 */
using System.Data;
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class StupneJazZnalosti : DataRead
    {
        private APIType _APIType;

        public StupneJazZnalosti(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }

        public override string ItemGroup => "StupneJazZnalosti";

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            /**** ID 43 - Stupně znalosti cizích jazyků */
            DataTable result = SqlPrikaz.ExecuteCommand(
                $"SELECT cislo, vyznam FROM univ_cisel WHERE id = 43");
            // Each column is looked up by its database name (cislo or vyznam) together with
            // ItemGroup, and the name found replaces the column name.
            foreach (DataColumn col in result.Columns)
            {
                string nova = SqlPrikaz.ExecuteScalarString(
                    $"SELECT polozka FROM webapi_items WHERE skupina_udaju = '{ItemGroup}' AND db_c = '{col.ColumnName}'", string.Empty, true);
                col.ColumnName = nova;
            }
            return result;
        }
    }
}
