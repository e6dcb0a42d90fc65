/*
 * Builds the car group from the cached table of employment relations. For each relation it reads
 * the surcharges with code 761 that are in force on today's date, not on EObdobi. It then picks
 * the record with the latest start and writes one row whose PKWWR is the amount times 100.
 * Relations with no such surcharge produce no row.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    public class Auto : ExportData
    {
        public Auto(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName)
        {
        }

        public override Int16 CisloSkupiny
        {
            get { return 7; }
        }

        public override String NazevSkupiny
        {
            get { return "Auto"; }
        }

        public override DataTable GetData()
        {
            var data = new DataTable(NazevSkupiny);
            data.Columns.Add("PERNR", typeof(Decimal));
            data.Columns.Add("CIPPV", typeof(Int16));
            data.Columns.Add("BEGDA", typeof(DateTime));
            data.Columns.Add("PKWWR", typeof(string));

            //přes kód 761 zjistíme výši pauš. náhrad
            foreach (DataRow row in GetSpolecnaDataPPV().Rows)
            {
                var osCislo = row["os_cislo"].GetDecimal();
                var cisloPom = row["cislo_pom"].GetInt16(-1);

                // A record with a null plati_od or plati_do still passes the date filter through
                // the IS NULL alternatives.
                var query = "SELECT castka, plati_od, plati_do FROM priplatky WHERE kod = 761" + String.Format(" AND os_cislo = {0} AND cislo_pom = {1}", osCislo, cisloPom) + " AND (plati_od IS NULL OR plati_od <= " + DateTime.Today.ValueToString() + ") AND (plati_do IS NULL OR plati_do >= " + DateTime.Today.ValueToString() + ")";

                // The typed date columns let the null checks and the sort below work on DateTime
                // values.
                var typeColumns = new[] { new DataColumn("plati_od", typeof(DateTime)), new DataColumn("plati_do", typeof(DateTime)) };
                var dt = SqlPrikaz.ExecuteCommand(query, typeColumns);

                if (dt.Rows.Count == 0)
                {
                    continue;
                }

                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var dr = dt.Rows[i];

                    // A null start becomes MinValue so that, in the descending sort, any dated
                    // record ranks above an open-ended one; a null end is likewise widened to
                    // MaxValue.
                    if (dr["plati_od"].GetDateTime() == null)
                    {
                        dr["plati_od"] = DateTime.MinValue;
                    }

                    if (dr["plati_do"].GetDateTime() == null)
                    {
                        dr["plati_do"] = DateTime.MaxValue;
                    }
                }

                var dv = dt.DefaultView;
                dv.Sort = "plati_od DESC";
                var sortedDT = dv.ToTable();

                // After sorting, row 0 holds the record with the latest plati_od; given one start
                // of MinValue and one real date, the real-dated amount is taken.
                var castka = sortedDT.Rows[0]["castka"].GetDecimal();

                var newRow = data.NewRow();
                newRow["PERNR"] = osCislo;
                newRow["CIPPV"] = cisloPom;
                newRow["BEGDA"] = row["datum_nastupu"];
                // A zero or negative amount leaves PKWWR as DBNull, but the row is still added; an
                // amount of 12.5 is written as 1250.
                if (castka > 0)
                {
                    newRow["PKWWR"] = castka * 100;
                }

                data.Rows.Add(newRow);
            }

            return data;
        }
    }
}
