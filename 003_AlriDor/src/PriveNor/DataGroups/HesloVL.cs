/*
 * Stores and deletes one employee's payslip password as a pseudo item group that returns no data.
 * An insert reads the personal number and the password from the input row, rejects a zero number
 * or an empty password with a row error, and passes both to HashAndCrypto.UlozHeslo. A delete
 * needs a search condition that holds exactly one item, os_cislo, which DeleteSearchConditionCheck
 * enforces; DeleteData then passes that number to HashAndCrypto.HesloSmaz.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor.PriveNor;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Funkce;
using AlriDor;
using AlriDor.PriveNor.DataGroups;

namespace AlriDor.PriveNor.DataGroups
{
   /// <summary>
   /// Datová skupina pro VL heslo operaci POST-DELETE.
   /// </summary>
   public class HesloVL : DataWrite
   {
      public HesloVL(APIType aAPIType)
         : base(aAPIType)
      {
         // Updates are refused while deletes are allowed, so a password can only be posted or
         // deleted.
         CanBeUpdate = false;
         CanBeDelete = true;
         IsPseudoItemGroup = true;
      }

      #region Vlastnosti
      public override string ItemGroup { get { return "HesloVyplatnihoListku"; } }

      public override List<string> InitialValues { get { return new List<string>(); } }

      public override List<string> KeyColumns { get { return new List<string>(); } }

      public override List<string> NoUpdateColumns { get { return new List<string>(); } }

      public override List<string> SerialColumns { get { return new List<string>(); } }
      #endregion

      public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
      {
         throw new NotImplementedException();
      }

      #region Ostatní
      protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
      {
         // Returns an empty table that only describes the output shape (OsCislo, Heslo); no rows
         // are read back.
         DataTable result = new DataTable(ItemGroup) { Columns = { { "OsCislo", typeof(decimal) }, { "Heslo", typeof(string) } } };
         return result;
      }

      protected override int InsertData(InputData.DataRow aRow)
      {
         int result = 0;
         // A missing personal number falls back to 0, so 0 is treated as "not found" and rejected.
         decimal osCislo = GetNullOrData.GetDecimal(aRow.GetItemByDbColumn("os_cislo").DbValue, 0);
         if (osCislo == 0) throw new RowException(aRow.RowNumber, "Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);
         string heslo = GetNullOrData.GetString(aRow.GetItemByDbColumn("heslo").DbValue);
         if (string.IsNullOrEmpty(heslo)) throw new RowException(aRow.RowNumber, "Heslo výplatního lístku nemůže být prázdné.", ErrCode.DataException);
         // The same constant 90 is passed here and in DeleteData, so an insert and a later delete
         // address the same stored password; the insert always reports 0 rows.
         HashAndCrypto.UlozHeslo(osCislo, 90, heslo);
         return result;
      }

      protected override void DeleteSearchConditionCheck(SearchCondition aSearchCondition)
      {
         // Both checks are needed: the count test rejects extra items, and the second rejects a
         // single item that is not os_cislo.
         if (aSearchCondition.ItemList.Count != 1) throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci DELETE musí být uvedeno pouze 'os. číslo'.", ErrCode.DataException);
         if (aSearchCondition.GetItems("os_cislo").Count == 0) throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci DELETE musí být uvedeno 'os. číslo'.", ErrCode.DataException);
      }

      protected override int DeleteData(SearchCondition aSearchCondition)
      {
         Item item = aSearchCondition.GetItems("os_cislo")[0];
         decimal osCislo = GetNullOrData.GetDecimal(item.DbValue, 0);
         if (osCislo == 0) throw new ItemException(item, "Nepodařilo se určit osobní číslo zaměstnance.", ErrCode.DataException);
         // The count returned by HesloSmaz is passed straight back as the delete result.
         return HashAndCrypto.HesloSmaz(osCislo, 90);
      }
      #endregion
   }
}
