/*
 * Builds the PrDoba export table: one row for each employment relation from GetSpolecnaDataPPV,
 * with its start date and its mes_pom_uv expressed as a percentage string.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class PrDoba : ExportData
   {
      public PrDoba(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 2;
      public override string NazevSkupiny => "PrDoba";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("CIPPV", typeof(short));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("PROC", typeof(string));

         DataTable dtPPV = this.GetSpolecnaDataPPV();
         foreach (DataRow row in dtPPV.Rows)
         {
            var _dRow = dt.NewRow();
            // pracDoch is typed object so that it can hold the decimal first and then its
            // formatted string.
            object pracDoch = GetNullOrData.GetDecimal(row["mes_pom_uv"]);
            if (pracDoch != null)
            {
               pracDoch = (decimal)pracDoch * 100;
               // The fraction is turned into a percentage with two decimals. For example, 0.5
               // becomes 50 and is formatted as 50.00, with the decimal separator of the current
               // culture.
               pracDoch = ((decimal)pracDoch).ToString("F2");
            }
            _dRow["PERNR"] = row["os_cislo"];
            _dRow["CIPPV"] = row["cislo_pom"];
            _dRow["BEGDA"] = row["datum_zahajeni"];
            _dRow["PROC"] = pracDoch;
            dt.Rows.Add(_dRow);
         }

         return dt;
      }
   }
}
