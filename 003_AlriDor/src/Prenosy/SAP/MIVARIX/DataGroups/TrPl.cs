/*
 * Builds the TrPl group (number 14) of standing allowances. For every employment relationship from
 * GetSpolecnaDataPPV it reads the priplatky rows with codes 253, 258, 982 or 719. It emits one
 * output row per allowance, carrying the validity range and amount unchanged. The allowance code
 * is not exported directly but is passed through GetValue with TypCiselniku.C11 to fill LGART.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    /// <summary>
    /// Trvalé příplatky
    /// </summary>
    public class TrPl : ExportData
    {
        public TrPl(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        /// <summary>Číslo skupiny datových souborů z aplikace GetMIVARIX</summary>
        public override short CisloSkupiny
        {
            get { return 14; }
        }

        /// <summary>Název skupiny datových souborů</summary>
        public override string NazevSkupiny
        {
            get { return "TrPl"; }
        }

        /// <summary>Získá data pro export</summary>
        public override DataTable GetData()
        {
            DataTable lData = new DataTable(NazevSkupiny);
            lData.Columns.Add("PERNR", typeof(decimal));
            lData.Columns.Add("CIPPV", typeof(short));
            lData.Columns.Add("LGART", typeof(string));
            lData.Columns.Add("BEGDA", typeof(DateTime));
            lData.Columns.Add("ENDDA", typeof(DateTime));
            lData.Columns.Add("BETRG", typeof(decimal));

            // načtu data
            //inicializace
            DataTable lSpolecnaDataPPV = GetSpolecnaDataPPV();
            //proměnné
            decimal lOsCislo = 0;
            short lCisloPom = 0;

            foreach (DataRow _RowPPV in lSpolecnaDataPPV.Rows)
            {
                lOsCislo = GetNullOrData.GetDecimal(_RowPPV["os_cislo"], 0);
                lCisloPom = GetNullOrData.GetInt16(_RowPPV["cislo_pom"], -1);

                // ORDER BY plati_od keeps each relationship's allowances in start-date order,
                // while the order across relationships follows GetSpolecnaDataPPV. A relationship
                // with none of these codes contributes no rows.
                string lSQLCmd = "SELECT kod, plati_od, plati_do, castka FROM priplatky" +
                   " WHERE os_cislo = " + lOsCislo.ToString() +
                   " AND cislo_pom = " + lCisloPom.ToString() +
                   " AND kod IN(253,258,982,719) ORDER by plati_od";

                DataTable lData2 = Data.SqlPrikaz.ExecuteCommand(lSQLCmd, true);

                if (lData2.Rows.Count != 0)
                {
                    foreach (DataRow _Row2 in lData2.Rows)
                    {
                        DataRow lDataRow = lData.NewRow();
                        lDataRow["PERNR"] = lOsCislo;
                        lDataRow["CIPPV"] = lCisloPom;
                        // GetValue receives the raw kod together with the person keys and the
                        // target column name, and whatever it returns for that code lands in
                        // LGART.
                        lDataRow["LGART"] = GetValue(_Row2["kod"], lOsCislo, lCisloPom, TypCiselniku.C11, "LGART");
                        lDataRow["BEGDA"] = _Row2["plati_od"];
                        // plati_do is copied as is, so a null end date stays null in ENDDA.
                        lDataRow["ENDDA"] = _Row2["plati_do"];
                        lDataRow["BETRG"] = _Row2["castka"];
                        lData.Rows.Add(lDataRow);
                    }
                }
            }

            return lData;
        }
    }
}
