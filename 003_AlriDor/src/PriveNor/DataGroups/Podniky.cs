/*
 * Returns the companies from CisPodniky.VsechnyPodniky(false) as rows of IdPodniku, Nazev and Ico.
 * The rows are built in memory with no SQL query of their own, so no search condition is applied
 * here.
 */
using System;
using System.Data;
using AlriDor.Ciselniky;

namespace AlriDor.PriveNor.DataGroups
{
    public class Podniky : DataRead
    {
        public Podniky(APIType aAPIType) : base(aAPIType)
        { }
        public override string ItemGroup
        {
            get { return "Podniky"; }
        }
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            var result = new DataTable("Podniky");
            result.Columns.Add("IdPodniku", typeof(Int32));
            result.Columns.Add("Nazev", typeof(String));
            result.Columns.Add("Ico", typeof(String));

            // Each str_podnik becomes one row, in the order the call returns them.
            foreach (str_podnik row in CisPodniky.VsechnyPodniky(false))
            {
                var wrk = result.NewRow();
                wrk["IdPodniku"] = row.id_podniku;
                wrk["Nazev"] = row.nazev;
                wrk["Ico"] = row.ico;
                result.Rows.Add(wrk);
            }
            return result;
        }

    }
}
