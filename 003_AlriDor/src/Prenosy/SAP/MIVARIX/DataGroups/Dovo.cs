/*
 * Builds the leave group from the cached table of employment relations. For each relation it reads
 * the leave balances stored for one month and writes the current, previous and pre-previous
 * balances. Relations without a balance row for that month produce no row.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    public class Dovo : ExportData
    {
        public Dovo(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName)
        {
        }

        public override Int16 CisloSkupiny
        {
            get { return 18; }
        }

        public override String NazevSkupiny
        {
            get { return "Dovo"; }
        }

        public override DataTable GetData()
        {
            var data = new DataTable(NazevSkupiny);
            data.Columns.Add("PERNR", typeof(Decimal));
            data.Columns.Add("CIPPV", typeof(Int16));
            data.Columns.Add("NAROK", typeof(Decimal));
            data.Columns.Add("MIN", typeof(Decimal));
            data.Columns.Add("PRMIN", typeof(Decimal));

            foreach (DataRow row in GetSpolecnaDataPPV().Rows)
            {
                var osCislo = row["os_cislo"].GetDecimal();
                var cisloPom = row["cislo_pom"].GetInt16(-1);

                // The month read is the earlier of Globals.AktObdobi and EObdobi; when EObdobi
                // lies before the current period, its month is used, so the balance never comes
                // from later than the current period.
                var tmpObdobi = Globals.AktObdobi;
                if (this.EObdobi < tmpObdobi)
                {
                    tmpObdobi = this.EObdobi;
                }

                //dovo
                var query = "SELECT d.zustatek, d.zust_minul, d.zust_predminul FROM dovolena d" + String.Format(" WHERE d.os_cislo = {0}", osCislo) + String.Format(" AND d.cislo_pom = {0}", cisloPom) + " AND d.datum = " + tmpObdobi.ValueToString();
                var dt = SqlPrikaz.ExecuteCommand(query);

                if (dt.Rows.Count == 0)
                {
                    continue;
                }

                var newRow = data.NewRow();
                newRow["PERNR"] = osCislo;
                newRow["CIPPV"] = cisloPom;
                // Only the first returned row is used.
                newRow["NAROK"] = dt.Rows[0]["zustatek"];
                newRow["MIN"] = dt.Rows[0]["zust_minul"];
                newRow["PRMIN"] = dt.Rows[0]["zust_predminul"];

                data.Rows.Add(newRow);
            }

            return data;
        }
    }
}
