/*
 * Builds the tax group with exactly one row per employee from the cached employee table. Flags are
 * set to "X" from single-letter employee columns for tax relief, student status and non-residency.
 * The disability flags come from the disability record in force today that has the latest start
 * date. Citizenship and the social-security identifier are copied as they stand.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    public class Dan : ExportData
    {
        public Dan(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName)
        {
        }

        public override Int16 CisloSkupiny
        {
            get { return 5; }
        }

        public override String NazevSkupiny
        {
            get { return "Dan"; }
        }

        public override DataTable GetData()
        {
            var data = new DataTable(NazevSkupiny);
            data.Columns.Add("PERNR", typeof(Decimal));
            data.Columns.Add("BEGDA", typeof(DateTime));
            data.Columns.Add("USCHR", typeof(string));
            data.Columns.Add("TTFB0", typeof(string));
            data.Columns.Add("TTFB1", typeof(string));
            data.Columns.Add("TTFB3", typeof(string));
            data.Columns.Add("TTFB4", typeof(string));
            data.Columns.Add("TTFC1", typeof(string));
            data.Columns.Add("NATIO", typeof(string));
            data.Columns.Add("PERID", typeof(string));

            foreach (DataRow row in GetSpolecnaDataZam().Rows)
            {
                var newRow = data.NewRow();
                var danSleva = row["dan_sleva"].GetString(true);
                // USCHR is marked for any relief value other than null or "n", but TTFB0 only for
                // "a" or "v"; so "v" sets both, while "x" sets only USCHR.
                var uschr = (danSleva != null && danSleva != "n") ? (object)"X" : DBNull.Value;
                var ttfb0 = (danSleva == "a" || danSleva == "v") ? (object)"X" : DBNull.Value;
                var osCislo = row["os_cislo"].GetDecimal();
                var ttfb4 = (row["student"].GetString(true) == "a") ? (object)"X" : DBNull.Value;
                var ttfc1 = (row["dan_nerez"].GetString(true) == "a") ? (object)"X" : DBNull.Value;
                // Unlike the other flags, the two disability flags default to an empty string
                // rather than DBNull. stupen stays empty when no disability record is in force.
                string ttfb1 = String.Empty;
                string ttfb3 = String.Empty;
                var stupen = String.Empty;

                #region Dotaz
                var query = "SELECT * FROM invalide" + String.Format(" WHERE os_cislo = {0}", osCislo) 
                    + " AND(dat_od <= " + DateTime.Today.ValueToString() + " OR dat_od IS NULL)"
                    + " AND(dat_do >= " + DateTime.Today.ValueToString() + " OR dat_do IS NULL)";

                var typeColumns = new[] { new DataColumn("dat_od", typeof(DateTime)), new DataColumn("dat_do", typeof(DateTime)) };
                var dt = SqlPrikaz.ExecuteCommand(query, typeColumns);
                #endregion

                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var dr = dt.Rows[i];

                    // A null start becomes MinValue so the descending sort ranks an open-ended
                    // record below any dated one; a null end becomes MaxValue.
                    if (dr["dat_od"].GetDateTime() == null)
                    {
                        dr["dat_od"] = DateTime.MinValue;
                    }

                    if (dr["dat_do"].GetDateTime() == null)
                    {
                        dr["dat_do"] = DateTime.MaxValue;
                    }
                }

                if (dt.Rows.Count > 0)
                {
                    var dv = dt.DefaultView;
                    dv.Sort = "dat_od DESC";
                    var sortedDT = dv.ToTable();

                    // Only the latest-starting record decides the degree; the others in force are
                    // ignored.
                    stupen = sortedDT.Rows[0]["stupen"].GetString();
                }

                // Degree "1" or "11" marks TTFB1, and "2" or "3" marks TTFB3; any other value,
                // including an empty one, leaves both flags empty.
                if (stupen == "1" || stupen == "11")
                {
                    ttfb1 = "X";
                }
                if (stupen == "2" || stupen == "3")
                {
                    ttfb3 = "X";
                }

                newRow["PERNR"] = osCislo;
                newRow["BEGDA"] = row["datum_nastupu"];
                newRow["USCHR"] = uschr;
                newRow["TTFB0"] = ttfb0;
                newRow["TTFB1"] = ttfb1;
                newRow["TTFB3"] = ttfb3;
                newRow["TTFB4"] = ttfb4;
                newRow["TTFC1"] = ttfc1;
                newRow["NATIO"] = row["st_obcanstvi"];
                newRow["PERID"] = row["cssz_ecp"];

                data.Rows.Add(newRow);
            }

            return data;
        }
    }
}
