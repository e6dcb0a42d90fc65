/*
 * Builds the ExPr export table: one row for each payment with code 921 or 923 that is active
 * today, for each employee returned by GetSpolecnaDataZam. For each employee it runs its own query
 * on platby joined to pracovnici. It copies the amount, start date, recipient and bank fields
 * straight across. LGART is translated through GetValue, and LAND1 comes from a correlated
 * subquery on the bank record. Employees with no matching payment add no rows.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class ExPr : ExportData
   {
      public ExPr(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 16;
      public override string NazevSkupiny => "ExPr";

      /// <summary>
      /// Fills a new table named after NazevSkupiny and returns it. Each employee produces as many
      /// rows as its query returns, and none when the query is empty.
      /// </summary>
      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("LGART", typeof(string));
         dt.Columns.Add("BETRG", typeof(decimal));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("EMFTX", typeof(string));
         dt.Columns.Add("PSTLZ", typeof(string));
         dt.Columns.Add("BKORT", typeof(string));
         dt.Columns.Add("LAND1", typeof(string));
         dt.Columns.Add("BANKL", typeof(string));
         dt.Columns.Add("BANKN", typeof(string));
         dt.Columns.Add("PSKTO", typeof(string));
         dt.Columns.Add("ESRNR", typeof(string));
         dt.Columns.Add("ESRRE", typeof(string));

         foreach (DataRow row in this.GetSpolecnaDataZam().Rows)
         {
            // A null os_cislo becomes 0, which then goes into both the query filter and PERNR.
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            // A payment is active when dat_od is null or not after today, and dat_do is null or
            // not before today. The stat subquery finds the country on the osoby record of type
            // 'ba' in the same company (id_podniku) whose c_pole1 equals the payment's
            // cislo_banky.
            DataTable dtPrac = SqlPrikaz.ExecuteCommand(
                     "SELECT p.os_cislo, z.id_podniku, p.cislo_banky, p.cislo_platby, p.var_symb, p.konst_symb, p.spec_symb, p.kod, p.mes_castka, p.dat_od, p.jmeno_prij, p.psc, p.misto"
                     + ", (SELECT o.stat from osoby o, osoby_typ t WHERE o.id_osoby = t.id_osoby AND t.typ = 'ba' AND o.id_podniku = z.id_podniku AND p.cislo_banky = t.c_pole1) AS stat"
                     + " FROM platby p INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo"
                     + " WHERE p.kod IN (921,923)"
                     + string.Format(" AND z.os_cislo = {0}", osCislo)
                     + " AND(p.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR p.dat_od IS NULL) AND(p.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR p.dat_do IS NULL)"
                     , true);
            if (dtPrac.Rows.Count == 0)
               continue;
            foreach (DataRow row2 in dtPrac.Rows)
            {
               DataRow _dRow = dt.NewRow();
               _dRow["PERNR"] = osCislo;
               // The raw kod is not exported directly. It is mapped through the C10 code list,
               // with the employee number passed for context.
               _dRow["LGART"] = this.GetValue(row2["kod"], osCislo, null, TypCiselniku.C10, "LGART");
               _dRow["BETRG"] = row2["mes_castka"];
               _dRow["BEGDA"] = row2["dat_od"];
               _dRow["EMFTX"] = row2["jmeno_prij"];
               _dRow["PSTLZ"] = row2["psc"];
               _dRow["BKORT"] = row2["misto"];
               // LAND1 is null when no bank person matches the subquery.
               _dRow["LAND1"] = row2["stat"];
               _dRow["BANKL"] = row2["cislo_banky"];
               _dRow["BANKN"] = row2["cislo_platby"];
               _dRow["PSKTO"] = row2["var_symb"];
               _dRow["ESRNR"] = row2["konst_symb"];
               _dRow["ESRRE"] = row2["spec_symb"];
               dt.Rows.Add(_dRow);
            }
         }

         return dt;
      }
   }
}
