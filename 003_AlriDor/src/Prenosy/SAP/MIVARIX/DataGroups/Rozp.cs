/*
 * For each employment relationship in GetSpolecnaDataPPV, collects the odmeny records with code
 * 314 dated on one reference date and turns them into rows of the Rozp group (number 13). The
 * reference date is the earlier of Globals.AktObdobi and EObdobi. Each record is joined to
 * ciselnik for its zap_dov value. Only records whose zap_dov parses to a positive integer are
 * exported, and that number is tripled in ANZHL. One query runs per relationship.
 */
using System;
using System.Text;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    /// <summary>
    /// Celková roční odměna
    /// </summary>
    public class Rozp : ExportData
    {
        public Rozp(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        /// <summary>Číslo skupiny datových souborů z aplikace GetMIVARIX</summary>
        public override short CisloSkupiny
        {
            get { return 13; }
        }

        /// <summary>Název skupiny datových souborů</summary>
        public override string NazevSkupiny
        {
            get { return "Rozp"; }
        }

        /// <summary>Získá data pro export</summary>
        public override DataTable GetData()
        {
            DataTable lData = new DataTable(NazevSkupiny);
            lData.Columns.Add("PERNR", typeof(decimal));
            lData.Columns.Add("CIPPV", typeof(short));
            lData.Columns.Add("BEGDA", typeof(DateTime));
            lData.Columns.Add("BETRG", typeof(decimal));
            lData.Columns.Add("ANZHL", typeof(int));

            // načtu data
            //inicializace
            DataTable lSpolecnaDataPPV = GetSpolecnaDataPPV();
            //proměnné
            decimal lOsCislo = 0;
            short lCisloPom = 0;
            DateTime lKalendDatum;

            foreach (DataRow _RowPPV in lSpolecnaDataPPV.Rows)
            {
                lOsCislo = GetNullOrData.GetDecimal(_RowPPV["os_cislo"], 0);
                lCisloPom = GetNullOrData.GetInt16(_RowPPV["cislo_pom"], -1);

                // Picks the earlier of the two dates: if Globals.AktObdobi is after EObdobi,
                // EObdobi is used, otherwise AktObdobi. The query then matches o.datum exactly
                // against it.
                lKalendDatum = Globals.AktObdobi;
                if (EObdobi < lKalendDatum) lKalendDatum = EObdobi;

                // The person keys are written straight into the SQL text, and the join on kod
                // supplies ciselnik.zap_dov for each reward row.
                string lSQLCmd = "SELECT o.os_cislo, o.cislo_pom, o.kod, o.castka, o.vznik, o.dat_do, o.datum, c.zap_dov " +
                    "FROM odmeny o, ciselnik c WHERE o.kod = c.kod" +
                    string.Format(" AND o.os_cislo = {0}", lOsCislo) +
                    string.Format(" AND o.cislo_pom = {0}", lCisloPom) +
                    " AND o.kod IN (314) AND o.datum = " + Data.SqlPrikaz.ValueToString(lKalendDatum);

                DataTable lData2 = Data.SqlPrikaz.ExecuteCommand(lSQLCmd, true);

                if (lData2.Rows.Count != 0)
                {
                    foreach (DataRow _Row2 in lData2.Rows)
                    {
                        // The new row is attached only by Rows.Add below, so when zap_dov fails
                        // the test it is simply dropped.
                        DataRow lDataRow = lData.NewRow();

                        string lZapDovStr = GetNullOrData.GetString(_Row2["zap_dov"], "-1", true);
                        int lZapDov = -1;
                        // A null zap_dov becomes "-1" and parses to -1, while a non-numeric value
                        // makes TryParse fail and set lZapDov to 0; both are below 1, so the
                        // record is skipped.
                        int.TryParse(lZapDovStr, out lZapDov);
                        if (lZapDov >= 1)
                        {
                            // Example: zap_dov "2" gives ANZHL 6.
                            lZapDov = lZapDov * 3;

                            lDataRow["PERNR"] = lOsCislo;
                            lDataRow["CIPPV"] = lCisloPom;
                            lDataRow["BEGDA"] = _Row2["vznik"];
                            lDataRow["BETRG"] = _Row2["castka"];
                            lDataRow["ANZHL"] = lZapDov;

                            lData.Rows.Add(lDataRow);
                        }
                }
                }
            }

            return lData;
        }
    }
}
