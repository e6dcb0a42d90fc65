/*
 * Builds the Kom export table with a work e-mail and a work phone for each employee from
 * GetSpolecnaDataZam. For each employee a telefony query returns the employee once, with both
 * values pulled in by subqueries keyed on tel_kam. Employees with neither entry are skipped.
 */
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class Kom : ExportData
   {
      public Kom(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 20;
      public override string NazevSkupiny => "Kom";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("EMAIL", typeof(string));
         dt.Columns.Add("MOBIL", typeof(string));
         
         foreach (DataRow row in this.GetSpolecnaDataZam().Rows)
         {
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            // DISTINCT on t.os_cislo under a filter on one os_cislo gives at most one row. An
            // employee who has only one of the two entries still gets a row, with the missing
            // value null.
            DataTable dtTel = SqlPrikaz.ExecuteCommand(
                     "SELECT DISTINCT t.os_cislo"
                     + ", (SELECT tel_cislo FROM telefony where tel_kam = 'E-mail do práce' AND os_cislo = t.os_cislo) AS email"
                     + ", (SELECT tel_cislo FROM telefony where tel_kam = 'Telefon do práce' AND os_cislo = t.os_cislo) AS telefon"
                     + " FROM telefony t WHERE(t.tel_kam = 'Telefon do práce' OR tel_kam = 'E-mail do práce')"
                     + string.Format(" AND t.os_cislo = {0}", osCislo)
                     , true);
            // No e-mail or phone entry means no output row for this employee.
            if (dtTel.Rows.Count == 0)
               continue;
            foreach (DataRow row2 in dtTel.Rows)
            {
               DataRow _dRow = dt.NewRow();
               _dRow["PERNR"] = osCislo;
               _dRow["EMAIL"] = row2["email"];
               _dRow["MOBIL"] = row2["telefon"];
               dt.Rows.Add(_dRow);
            }
         }

         return dt;
      }
   }
}
