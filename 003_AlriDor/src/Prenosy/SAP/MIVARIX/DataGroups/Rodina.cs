/*
 * Builds the Rodina export table: one row for each family member (rod_prisl) of each employee from
 * GetSpolecnaDataZam. Each row combines the member's names, birth data and gender with codes from
 * RodPrisl.SlevaNacti for EObdobi. _GetVztah turns the relation text into SUBTY.
 * _GetDanoveZvyhodneni turns the relief type and its order into KDSVH.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Personal;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class Rodina : ExportData
   {
      public Rodina(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 9;
      public override string NazevSkupiny => "Rodina";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("ENDDA", typeof(DateTime));
         dt.Columns.Add("SUBTY", typeof(string));
         dt.Columns.Add("OBJPS", typeof(string));
         dt.Columns.Add("FANAM", typeof(string));
         dt.Columns.Add("FGBNA", typeof(string));
         dt.Columns.Add("FAVOR", typeof(string));
         dt.Columns.Add("FGBDT", typeof(DateTime));
         dt.Columns.Add("FINIT", typeof(string));
         dt.Columns.Add("GESC1", typeof(string));
         dt.Columns.Add("GESC2", typeof(string));
         dt.Columns.Add("KDSVH", typeof(string));
         dt.Columns.Add("KDBSL", typeof(string));

         foreach (DataRow row in this.GetSpolecnaDataZam().Rows)
         {
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            // Loads all family members of one employee. An employee without any adds no rows.
            DataTable dtRodPrisl = SqlPrikaz.ExecuteCommand(
                     "SELECT rp.id_rod_prisl, rp.os_cislo, rp.vztah, rp.jmeno, rp.rodne_jmeno, rp.prijmeni, rp.datum_narozeni, rp.rodne_cislo"
                     + " FROM rod_prisl rp"
                     + string.Format(" WHERE rp.os_cislo = {0}", osCislo)
                     , true);
            foreach (DataRow rowRodPrisl in dtRodPrisl.Rows)
            {
               DataRow _dRow = dt.NewRow();
               // The relief data for this member in EObdobi. Its sleva and poradi fields drive
               // OBJPS, KDBSL and KDSVH.
               StrRodPrislSleva _slevaNacitec = RodPrisl.SlevaNacti(GetNullOrData.GetInt32(rowRodPrisl["id_rod_prisl"], 0), this.EObdobi);
               string _pohlaviM = string.Empty;
               string _pohlaviZ = string.Empty;
               string rodCis = GetNullOrData.GetString(rowRodPrisl["rodne_cislo"]);
               // Gender is set only when the member has a rodne_cislo. Otherwise both GESC1 and
               // GESC2 stay empty.
               if (!string.IsNullOrEmpty(rodCis))
               {
                  if (F_RodneCislo.Zena(rodCis))
                     _pohlaviZ = "X";
                  else
                     _pohlaviM = "X";
               }
               string _dospelaOsoba = string.Empty;
               // KDBSL is 01 for relief types a and z, and 00 otherwise, including when sleva is
               // empty.
               if (_slevaNacitec.sleva == "a" || _slevaNacitec.sleva == "z")
               {
                  _dospelaOsoba = "01";
               }
               else
                  _dospelaOsoba = "00";

               // The order number is padded to two digits, so 3 becomes 03. A null order gives an
               // empty string.
               string sporadi = string.Empty;
               if (_slevaNacitec.poradi != null)
               {
                  sporadi = _slevaNacitec.poradi.ToString().PadLeft(2, '0');
               }
               _dRow["PERNR"] = osCislo;
               // The validity dates come from the employee's own row (datum_nastupu,
               // datum_vystupu), not from the family member.
               _dRow["BEGDA"] = row["datum_nastupu"];
               _dRow["ENDDA"] = row["datum_vystupu"];
               _dRow["SUBTY"] = this._GetVztah(rowRodPrisl);
               _dRow["OBJPS"] = sporadi;
               _dRow["FANAM"] = rowRodPrisl["prijmeni"];
               _dRow["FGBNA"] = rowRodPrisl["rodne_jmeno"];
               _dRow["FAVOR"] = rowRodPrisl["jmeno"];
               _dRow["FGBDT"] = rowRodPrisl["datum_narozeni"];
               _dRow["FINIT"] = rowRodPrisl["rodne_cislo"];
               _dRow["GESC1"] = _pohlaviM;
               _dRow["GESC2"] = _pohlaviZ;
               _dRow["KDSVH"] = this._GetDanoveZvyhodneni(rowRodPrisl, _slevaNacitec);
               _dRow["KDBSL"] = _dospelaOsoba;
               dt.Rows.Add(_dRow);
            }
         }

         return dt;
      }

      /// <summary>
      /// Maps the relation text to a SUBTY code: manželka or manžel gives 1, dcera, syn or dítě
      /// gives 2, and druh or družka gives 13. Any other text returns an empty string.
      /// </summary>
      private string _GetVztah(DataRow aRow)
      {
         string vztah = string.Empty;
         string rodPrislVztah = GetNullOrData.GetString(aRow["vztah"]);
         if (rodPrislVztah == "manželka" || rodPrislVztah == "manžel")
            vztah = "1";
         if (rodPrislVztah == "dcera" || rodPrislVztah == "syn" || rodPrislVztah == "dítě")
            vztah = "2";
         if (rodPrislVztah == "druh" || rodPrislVztah == "družka")
            vztah = "13";
         // An unmapped relation is logged for the employee, and the empty code is still exported.
         if (string.IsNullOrEmpty(vztah))
         {
            var osCislo = GetNullOrData.GetDecimal(aRow["os_cislo"], 0);
            ReportInfo.Write(osCislo, null, "Nepodařilo se určit hodnotu pole SUBTY.");
         }
         return vztah;
      }

      /// <summary>
      /// Maps relief type and order to KDSVH. An empty sleva gives XX, and n gives 00. Order 1
      /// gives 02 for z and 01 otherwise, order 2 gives 05 or 03, and order 3 gives 06 or 04.
      /// </summary>
      private string _GetDanoveZvyhodneni(DataRow aRow, StrRodPrislSleva aRodPrislSleva)
      {
         string danoveZvyhodneni = string.Empty;
         if (string.IsNullOrEmpty(aRodPrislSleva.sleva))
            danoveZvyhodneni = "XX";
         else
            if (aRodPrislSleva.sleva == "n")
            danoveZvyhodneni = "00";
         else if (aRodPrislSleva.poradi == 1)
         {
            if (aRodPrislSleva.sleva == "z")
               danoveZvyhodneni = "02";
            else
               danoveZvyhodneni = "01";
         }
         else if (aRodPrislSleva.poradi == 2)
         {
            if (aRodPrislSleva.sleva == "z")
               danoveZvyhodneni = "05";
            else
               danoveZvyhodneni = "03";
         }
         else if (aRodPrislSleva.poradi == 3)
         {
            if (aRodPrislSleva.sleva == "z")
               danoveZvyhodneni = "06";
            else
               danoveZvyhodneni = "04";
         }

         // Any other order with a non-empty sleva other than n falls through and returns an empty
         // string.
         return danoveZvyhodneni;
      }
   }
}
