/*
 * Builds the dates group with one row per employment relation from the cached table. BEGDA takes
 * the relation's start date (aliased datum_zahajeni), and DAT01, DAT02 and DAT04 take the
 * contract, actual-start and end dates. Values are copied without conversion, so DBNull passes
 * straight through.
 */
using System;
using System.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    public class Dat : ExportData
    {
        public Dat(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName)
        {
        }

        public override Int16 CisloSkupiny
        {
            get { return 4; }
        }

        public override String NazevSkupiny
        {
            get { return "Dat"; }
        }

        public override DataTable GetData()
        {
            var data = new DataTable(NazevSkupiny);
            data.Columns.Add("PERNR", typeof(Decimal));
            data.Columns.Add("CIPPV", typeof(Int16));
            data.Columns.Add("BEGDA", typeof(DateTime));
            data.Columns.Add("DAT01", typeof(DateTime));
            data.Columns.Add("DAT02", typeof(DateTime));
            data.Columns.Add("DAT03", typeof(DateTime));
            data.Columns.Add("DAT04", typeof(DateTime));

            // Every relation yields a row here, with no empty-row check.
            foreach (DataRow row in GetSpolecnaDataPPV().Rows)
            {
                var newRow = data.NewRow();

                newRow["PERNR"] = row["os_cislo"];
                newRow["CIPPV"] = row["cislo_pom"];
                newRow["BEGDA"] = row["datum_zahajeni"];
                newRow["DAT01"] = row["datum_pr_sml"];
                newRow["DAT02"] = row["datum_skut_nast"];
                newRow["DAT04"] = row["datum_ukonc"];
                data.Rows.Add(newRow);
            }

            return data;
        }
    }
}
