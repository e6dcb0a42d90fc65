/*
 * Builds the Plat export table: one row for each employment relation from GetSpolecnaDataPPV,
 * holding the rate valid in EObdobi. PLAT is always filled from that rate. DPP or DPC receive the
 * same amount only for particular druh_pom codes.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class Plat : ExportData
   {
      public Plat(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 10;
      public override string NazevSkupiny => "Plat";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("CIPPV", typeof(short));
         dt.Columns.Add("PLAT", typeof(decimal));
         dt.Columns.Add("DPP", typeof(decimal));
         dt.Columns.Add("DPC", typeof(decimal));

         DataTable dtPPV = this.GetSpolecnaDataPPV();
         foreach (DataRow row in dtPPV.Rows)
         {
            var _dRow = dt.NewRow();
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            short cisloPom = GetNullOrData.GetInt16(row["cislo_pom"], -1);
            string druh = GetNullOrData.GetString(row["druh_pom"]);
            // The category records for this employee, relation and period, which Tarif reads
            // below.
            var dtKat = Prac_postup.Get(osCislo, cisloPom, this.EObdobi);
            
            // When Tarif does not report a value, the tarif column of the relation row is used; it
            // may be null.
            if (!Prac_postup.Tarif(dtKat, out var plat)){
               plat = GetNullOrData.GetDecimal(row["tarif"]);
            }
            
            _dRow["PERNR"] = osCislo;
            _dRow["CIPPV"] = cisloPom;
            _dRow["PLAT"] = plat ?? (object)DBNull.Value;
            // Codes 4 and 6 fill DPP, and codes 5 and 7 fill DPC. Any other code leaves both
            // columns unset.
            if (druh == "4" || druh == "6")
               _dRow["DPP"] = plat ?? (object)DBNull.Value;
            if (druh == "5" || druh == "7")
               _dRow["DPC"] = plat ?? (object)DBNull.Value;
            dt.Rows.Add(_dRow);
         }

         return dt;
      }
   }
}
