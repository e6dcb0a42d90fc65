/*
 * Builds the ppu export table: one row for each employment relation from GetSpolecnaDataPPV. Each
 * row holds the value from prum_dov, dated to the first day of the calendar quarter of the earlier
 * of Globals.AktObdobi and EObdobi.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class PPU : ExportData
   {
      public PPU(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 12;
      public override string NazevSkupiny => "ppu";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("CIPPV", typeof(short));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("BETRG", typeof(decimal));

         DataTable dtPPV = this.GetSpolecnaDataPPV();
         foreach (DataRow row in dtPPV.Rows)
         {
            var _dRow = dt.NewRow();
            // The earlier of the two periods is used. The result is the same for every row, even
            // though it is computed inside the loop.
            DateTime _datum = Globals.AktObdobi;
            if (this.EObdobi < _datum)
               _datum = this.EObdobi;
            // The month is rounded down to the quarter's first month: 1–3 to 1, 4–6 to 4, 7–9 to 7
            // and 10–12 to 10. For August, BEGDA becomes the first of July of the same year.
            int mesic = _datum.Month;
            if (mesic < 4) mesic = 1;
            else if (mesic < 7) mesic = 4;
            else if (mesic < 10) mesic = 7;
            else if (mesic <= 12) mesic = 10;
            DateTime _datPrvni = new DateTime(_datum.Year, mesic, 1);
            _dRow["PERNR"] = row["os_cislo"];
            _dRow["CIPPV"] = row["cislo_pom"];
            _dRow["BEGDA"] = _datPrvni;
            _dRow["BETRG"] = row["prum_dov"];
            dt.Rows.Add(_dRow);
         }

         return dt;
      }
   }
}
