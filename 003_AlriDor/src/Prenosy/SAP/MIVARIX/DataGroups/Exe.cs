/*
 * Builds the Exe export table: one row for each payment with code 923, 924 or 925 that is active
 * today, for each employee from GetSpolecnaDataZam. The shape follows ExPr but adds DEPON, ESRPZ,
 * ORDNR and AUTCM. The recipient fields come from the eu_ columns, BEGDA comes from dat_doruc, and
 * the amount is the total celk_castka. Code 923 is selected here as well as in ExPr, so such a
 * payment appears in both groups.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class Exe : ExportData
   {
      public Exe(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 15;
      public override string NazevSkupiny => "Exe";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("LGART", typeof(string));
         dt.Columns.Add("DEPON", typeof(string));
         dt.Columns.Add("BETRG", typeof(decimal));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("ESRPZ", typeof(string));
         dt.Columns.Add("ORDNR", typeof(string));
         dt.Columns.Add("AUTCM", typeof(string));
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
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            // Same activity window and bank-country subquery as in ExPr, but with a different set
            // of codes and extra columns (deponovat, celk_castka, dat_doruc, poradi, ev_cislo,
            // eu_*).
            DataTable dtPrac = SqlPrikaz.ExecuteCommand(
                     "SELECT p.os_cislo, z.id_podniku, p.cislo_banky, p.cislo_platby, p.var_symb, p.konst_symb, p.spec_symb, p.kod, p.deponovat, p.mes_castka, p.celk_castka, p.dat_doruc, p.poradi, p.ev_cislo, p.eu_jmeno, p.eu_psc, p.eu_misto"
                     + ", (SELECT o.stat from osoby o, osoby_typ t WHERE o.id_osoby = t.id_osoby AND t.typ = 'ba' AND o.id_podniku = z.id_podniku AND p.cislo_banky = t.c_pole1) AS stat"
                     + " FROM platby p INNER JOIN pracovnici z ON z.os_cislo = p.os_cislo"
                     + " WHERE p.kod IN (923, 924, 925)"
                     + string.Format(" AND z.os_cislo = {0}", osCislo)
                     + " AND(p.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR p.dat_od IS NULL) AND(p.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Today) + " OR p.dat_do IS NULL)"
                     , true);
            if (dtPrac.Rows.Count == 0)
               continue;
            foreach (DataRow row2 in dtPrac.Rows)
            {
               // A null kod becomes -1, and that value is what GetValue receives for LGART.
               short Kod = GetNullOrData.GetInt16(row2["kod"], -1);
               // The amount comes from celk_castka as a nullable decimal, so a missing total stays
               // null instead of becoming zero.
               decimal? MesCastka = GetNullOrData.GetDecimal(row2["celk_castka"]);
               if (Kod == 921 || Kod == 941)
                  MesCastka = GetNullOrData.GetDecimal(row2["mes_castka"]);
               DataRow _dRow = dt.NewRow();
               _dRow["PERNR"] = osCislo;
               _dRow["LGART"] = this.GetValue(Kod, osCislo, null, TypCiselniku.C10, "LGART");
               _dRow["DEPON"] = row2["deponovat"];
               // The cast to object lets the conditional mix DBNull and the decimal; a null amount
               // is written as DBNull.
               _dRow["BETRG"] = MesCastka == null ? DBNull.Value : (object)MesCastka;
               _dRow["BEGDA"] = row2["dat_doruc"];
               _dRow["ESRPZ"] = row2["poradi"];
               _dRow["ORDNR"] = row2["ev_cislo"];
               // AUTCM and EMFTX both take eu_jmeno.
               _dRow["AUTCM"] = row2["eu_jmeno"];
               _dRow["EMFTX"] = row2["eu_jmeno"];
               _dRow["PSTLZ"] = row2["eu_psc"];
               _dRow["BKORT"] = row2["eu_misto"];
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
