/*
 * Builds the ZP group (number 6): one health-insurance row for each employee in
 * GetSpolecnaDataZam, with no extra queries. Insurer, foreign insurance number, cssz_ecp and start
 * date are copied. Three flag columns hold "X" or DBNull depending on citizenship, EU membership
 * and druh_slevy.
 */
using System;
using System.Text;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    /// <summary>
    /// Zdravotní pojištění
    /// </summary>
    public class ZP : ExportData
    {
        public ZP(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        /// <summary>Číslo skupiny datových souborů z aplikace GetMIVARIX</summary>
        public override short CisloSkupiny
        {
            get { return 6; }
        }

        /// <summary>Název skupiny datových souborů</summary>
        public override string NazevSkupiny
        {
            get { return "ZP"; }
        }

        /// <summary>Získá data pro export</summary>
        public override DataTable GetData()
        {
            DataTable lData = new DataTable(NazevSkupiny);
            lData.Columns.Add("PERNR", typeof(decimal));
            lData.Columns.Add("BEGDA", typeof(DateTime));
            lData.Columns.Add("KVSFR", typeof(string));
            lData.Columns.Add("MITNR", typeof(string));
            lData.Columns.Add("SVA04", typeof(string));
            lData.Columns.Add("SVA05", typeof(string));
            lData.Columns.Add("SELKV", typeof(string));
            lData.Columns.Add("PERID", typeof(string));

            DataTable lSpolecnaDataZam = GetSpolecnaDataZam();
            foreach (DataRow _Row in lSpolecnaDataZam.Rows)
            {
                DataRow lDataRow = lData.NewRow();

                // Only a lower-case "a" counts as EU membership.
                bool lClenEU = GetNullOrData.GetString(_Row["clen_eu"]) == "a";
                string lStatOb = GetNullOrData.GetString(_Row["st_obcanstvi"]);
                decimal lOsCislo = GetNullOrData.GetDecimal(_Row["os_cislo"], 0);

                // DBNull rather than an empty string leaves a flag column null when it does not
                // apply.
                object lSVA04 = System.DBNull.Value;
                object lSVA05 = System.DBNull.Value;
                // SELKV is "X" only when druh_slevy is exactly 0; a null druh_slevy falls back to
                // -1 and gives DBNull.
                object lSELKV = (GetNullOrData.GetInt16(_Row["druh_slevy"], -1) != 0) ? System.DBNull.Value as object : "X";

                // Any citizenship other than "CZ", the empty string included, sets one flag: SVA05
                // when clen_eu is "a", otherwise SVA04. A null citizenship or "CZ" leaves both
                // flags null.
                if (lStatOb != null)
                {
                    if ((lStatOb != "CZ") && (lClenEU)) lSVA05 = "X";
                    if ((lStatOb != "CZ") && (!lClenEU)) lSVA04 = "X";
                }

                lDataRow["PERNR"] = lOsCislo;
                lDataRow["BEGDA"] = _Row["datum_nastupu"];
                lDataRow["KVSFR"] = _Row["zdrav_poj"];
                lDataRow["MITNR"] = _Row["cis_poj_cizi"];
                lDataRow["SVA04"] = lSVA04;
                lDataRow["SVA05"] = lSVA05;
                lDataRow["SELKV"] = lSELKV;
                lDataRow["PERID"] = _Row["cssz_ecp"];

                lData.Rows.Add(lDataRow);
            }

            return lData;
        }
    }
}
