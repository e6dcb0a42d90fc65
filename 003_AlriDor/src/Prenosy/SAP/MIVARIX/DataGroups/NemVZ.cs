/*
 * Builds the NemVZ export table: one row for each employment relation from GetSpolecnaDataPPV and
 * each monthly record of that relation found in a 12-month window ending at EObdobi. Each row
 * carries the month's start and end dates, odpr_dny, kc_nem, and a day count that is shortened in
 * the month the relation started. Relations with no monthly data in the window are skipped.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class NemVZ : ExportData
   {
      public NemVZ(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName)
      {
         // This group turns ExportEnabled on in its constructor.
         this.ExportEnabled = true;
      }

      public override short CisloSkupiny => 22;
      public override string NazevSkupiny => "NemVZ";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("CIPPV", typeof(short));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("ENDDA", typeof(DateTime));
         dt.Columns.Add("BETPE", typeof(short));
         dt.Columns.Add("ANZHL", typeof(short));
         dt.Columns.Add("BETRG", typeof(decimal));

         DataTable dtPPV = this.GetSpolecnaDataPPV();
         // _do is eleven months before EObdobi, and the query below uses BETWEEN _do AND _od. The
         // window therefore covers twelve monthly dates; with EObdobi in June, it runs from July
         // of the previous year through June.
         DateTime _od = this.EObdobi;
         DateTime _do = _od.AddMonths(-11);
         _od = this.EObdobi;
         foreach (DataRow row in dtPPV.Rows)
         {
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            short cisloPom = GetNullOrData.GetInt16(row["cislo_pom"], -1);
            DateTime? PPVDatumZahajeni = GetNullOrData.GetDateTime(row["datum_zahajeni"]);
            DateTime? PPVDatumSkutNast = GetNullOrData.GetDateTime(row["datum_skut_nast"]);
            // Joins abs_dny_kc_obd with pom_mes on date, employee and relation, ordered by date.
            DataTable dtCrPom = SqlPrikaz.ExecuteCommand(
                     "SELECT a.datum, a.dny_ro, a.kc_nem, m.odpr_dny"
                     + " FROM abs_dny_kc_obd a, pom_mes m"
                     + string.Format(" WHERE a.os_cislo = {0}", osCislo)
                     + string.Format(" AND a.cislo_pom = {0}", cisloPom)
                     + " AND a.datum BETWEEN " + SqlPrikaz.ValueToString(_do) + " AND " + SqlPrikaz.ValueToString(_od)
                     + " AND a.datum = m.datum AND a.os_cislo = m.os_cislo AND a.cislo_pom = m.cislo_pom ORDER BY datum"
                     , true);
            if (dtCrPom.Rows.Count == 0)
               continue;
            foreach (DataRow rowPom in dtCrPom.Rows)
            {
               DataRow _dRow = dt.NewRow();
               DateTime _datum = GetNullOrData.GetDateTime(rowPom["datum"], DateTime.MinValue);
               // ANZHL starts as the day number of PosledniDen of the record's date.
               int dnyRO = _datum.PosledniDen().Day;
               // When the actual start date is missing, the start date is used instead. The
               // substitution stays for every later month of the same relation.
               if(PPVDatumSkutNast == null)
               {
                  PPVDatumSkutNast = PPVDatumZahajeni;
               }
               // In the month whose PrvniDen equals the start date's first day, only days from the
               // start day onward are counted. For example, with a value of 30 and a start on day
               // 12, the count is 1 + 30 − 12 = 19.
               if (PPVDatumSkutNast.Value.PrvniDen() == _datum)
               {
                  dnyRO = 1 + dnyRO - PPVDatumSkutNast.Value.Day;
               }
               _dRow["PERNR"] = osCislo;
               _dRow["CIPPV"] = cisloPom;
               _dRow["BEGDA"] = _datum;
               _dRow["ENDDA"] = _datum.PosledniDen();
               _dRow["BETPE"] = rowPom["odpr_dny"];
               _dRow["ANZHL"] = dnyRO;
               _dRow["BETRG"] = rowPom["kc_nem"];
               dt.Rows.Add(_dRow);
            }
         }

         return dt;
      }
   }
}
