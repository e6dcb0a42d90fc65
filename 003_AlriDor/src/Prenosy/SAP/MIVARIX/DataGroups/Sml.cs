/*
 * Produces the Sml group (number 3): one contract row for every row of GetSpolecnaDataPPV, with no
 * further queries. Keys and the start and end dates are copied straight across, while CTTYP is
 * derived by _GetDruhSmlouvy from druh_pom, doba_uvazku and maly_rozsah. A relationship whose
 * combination has no mapping still gets a row, with an empty CTTYP, and a message is written
 * through ReportInfo.
 */
using System;
using System.Text;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    /// <summary>
    /// Smlouvy
    /// </summary>
    public class Sml : ExportData
    {
        public Sml(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        /// <summary>Číslo skupiny datových souborů z aplikace GetMIVARIX</summary>
        public override short CisloSkupiny
        {
            get { return 3; }
        }

        /// <summary>Název skupiny datových souborů</summary>
        public override string NazevSkupiny
        {
            get { return "Sml"; }
        }

        /// <summary>Získá data pro export</summary>
        public override DataTable GetData()
        {
            DataTable lData = new DataTable(NazevSkupiny);
            lData.Columns.Add("PERNR", typeof(decimal));
            lData.Columns.Add("CIPPV", typeof(short));
            lData.Columns.Add("BEGDA", typeof(DateTime));
            lData.Columns.Add("CTTYP", typeof(string));
            lData.Columns.Add("CTEDT", typeof(DateTime));

            DataTable lSpolecnaDataPPV = GetSpolecnaDataPPV();
            foreach (DataRow _Row in lSpolecnaDataPPV.Rows)
            {
                DataRow lDataRow = lData.NewRow();
                lDataRow["PERNR"] = _Row["os_cislo"];
                lDataRow["CIPPV"] = _Row["cislo_pom"];
                lDataRow["BEGDA"] = _Row["datum_zahajeni"];
                lDataRow["CTTYP"] = _GetDruhSmlouvy(_Row);
                lDataRow["CTEDT"] = _Row["datum_ukonc"];
                lData.Rows.Add(lDataRow);
            }

            return lData;
        }

        /// <summary>
        /// Maps three string flags to a two-character contract code using exact, case-sensitive
        /// comparison. druh_pom selects the first digit: 1 gives 1x, 2 or 3 gives 2x, 5 or 7 gives
        /// 3x, and 4 or 6 gives 41. doba_uvazku "1" versus anything else, and maly_rozsah "a"
        /// versus anything else, select the second digit.
        /// </summary>
        private string _GetDruhSmlouvy(DataRow aRow)
        {
            string lDruhSmlouvy = string.Empty;

            // příprava dat
            string lDruhPom = GetNullOrData.GetString(aRow["druh_pom"]);
            string lDobaUvazku = GetNullOrData.GetString(aRow["doba_uvazku"]);
            string lMaly = GetNullOrData.GetString(aRow["maly_rozsah"]);

            if (lDruhPom == "1")
            {
                if (lDobaUvazku == "1")
                {
                    if (lMaly == "a") lDruhSmlouvy = "14";
                    else lDruhSmlouvy = "12";
                }
                else
                {
                    if (lMaly == "a") lDruhSmlouvy = "13";
                    else lDruhSmlouvy = "11";
                }
            }
            else if (lDruhPom == "2" || lDruhPom == "3")
            {
                if (lDobaUvazku == "1")
                {
                    if (lMaly == "a") lDruhSmlouvy = "24";
                    else lDruhSmlouvy = "22";
                }
                else
                {
                    if (lMaly == "a") lDruhSmlouvy = "23";
                    else lDruhSmlouvy = "21";
                }
            }
            else if (lDruhPom == "5" || lDruhPom == "7")
            {
                // In this branch the small-scope flag is paired the other way round, so
                // doba_uvazku "1" with maly_rozsah "a" gives "32", not "34".
                if (lDobaUvazku == "1")
                {
                    if (lMaly == "a") lDruhSmlouvy = "32";
                    else lDruhSmlouvy = "34";
                }
                else
                {
                    if (lMaly == "a") lDruhSmlouvy = "31";
                    else lDruhSmlouvy = "33";
                }
            }
            else if (lDruhPom == "4" || lDruhPom == "6")
            {
                // Only one code exists here. druh_pom 4 or 6 with doba_uvazku "1" leaves the
                // result empty, as does any druh_pom value not listed above, including null.
                if (lDobaUvazku != "1") lDruhSmlouvy = "41";
            }
            // An empty result is reported with the person keys (fallbacks 0 and -1) but is still
            // returned, so the row is exported with an empty CTTYP.
            if (string.IsNullOrEmpty(lDruhSmlouvy)) // nebyla zjištěna hodnota
            {
                decimal lOsCislo = GetNullOrData.GetDecimal(aRow["os_cislo"], 0);
                short lCisloPom = GetNullOrData.GetInt16(aRow["cislo_pom"], -1);
                ReportInfo.Write(lOsCislo, lCisloPom, "Nepodařilo se určit hodnotu pole CTTYP.");
            }
            
            return lDruhSmlouvy;
        }
    }
}
