/*
 * Builds the Vzdel group (number 19) per employee rather than per employment relationship, so it
 * reads GetSpolecnaDataZam and has no CIPPV column. For each os_cislo it queries only the vzdelani
 * records at that person's highest stupen and exports every one of them. stupen is both translated
 * through GetValue (C14) into SLART and copied raw into SLABS.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    /// <summary>
    /// Vzdělání
    /// </summary>
    public class Vzdel : ExportData
    {
        public Vzdel(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        /// <summary>Číslo skupiny datových souborů z aplikace GetMIVARIX</summary>
        public override short CisloSkupiny
        {
            get { return 19; }
        }

        /// <summary>Název skupiny datových souborů</summary>
        public override string NazevSkupiny
        {
            get { return "Vzdel"; }
        }

        /// <summary>Získá data pro export</summary>
        public override DataTable GetData()
        {
            DataTable lData = new DataTable(NazevSkupiny);
            lData.Columns.Add("PERNR", typeof(decimal));
            lData.Columns.Add("BEGDA", typeof(DateTime));
            lData.Columns.Add("SLART", typeof(string));
            lData.Columns.Add("SLABS", typeof(string));
            lData.Columns.Add("DPTMT", typeof(string));
            lData.Columns.Add("INSTI", typeof(string));

            // načtu data
            //inicializace
            DataTable lSpolecnaDataZam = GetSpolecnaDataZam();
            //proměnné
            decimal lOsCislo = 0;

            foreach (DataRow _RowZam in lSpolecnaDataZam.Rows)
            {
                lOsCislo = GetNullOrData.GetDecimal(_RowZam["os_cislo"],0);


                // The correlated subquery keeps only the highest degree, and ties all pass.
                // Example: records at stupen 3, 5 and 5 yield two rows, and a person with no
                // records yields none.
                string lSQLCmd = "SELECT v.os_cislo, v.datum_ziskani, v.stupen, v.kod_oboru_trex, v.skola FROM vzdelani v" +
                    " WHERE os_cislo = " + lOsCislo.ToString() +
                    " AND v.stupen = (SELECT MAX(stupen) FROM vzdelani WHERE os_cislo = v.os_cislo)";
                DataTable lData2 = Data.SqlPrikaz.ExecuteCommand(lSQLCmd, true);

                if (lData2.Rows.Count != 0)
                {
                    foreach (DataRow _Row2 in lData2.Rows)
                    {
                        DataRow lDataRow = lData.NewRow();
                        lDataRow["PERNR"] = lOsCislo;
                        lDataRow["BEGDA"] = _Row2["datum_ziskani"];
                        // cislo_pom is passed as null because this group has no relationship key.
                        lDataRow["SLART"] = GetValue(_Row2["stupen"], lOsCislo, null, TypCiselniku.C14, "SLART");
                        lDataRow["SLABS"] = _Row2["stupen"];
                        lDataRow["DPTMT"] = _Row2["kod_oboru_trex"];
                        // kod_oboru_trex and skola go out unchanged as DPTMT and INSTI.
                        lDataRow["INSTI"] = _Row2["skola"];
                        lData.Rows.Add(lDataRow);
                    }
                }
            }

            return lData;
        }
    }
}
