/*
 * Maps completed training courses between external item names and table sko_sezn, and stores an
 * optional PDF certificate for each inserted course. ItemCheck renames every incoming item to its
 * sko_sezn column and parses its value with that column's SQL type. After each row is inserted,
 * PostInsertRow decodes the Base64 pdf item, saves it as a blob and links it in table prukazy.
 * GetData reads sko_sezn back under the external names. Updates are refused, so a course record is
 * only inserted or deleted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AlriDor;
using AlriDor.PriveNor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
   /// <summary>
   /// Datová skupina pro vzdělávací aktivity.
   /// </summary>
   public class ITutor_Courses : DataWrite
   {
      public ITutor_Courses(APIType aAPIType)
         : base(aAPIType)
      {
         SetTable("sko_sezn");
         CanBeUpdate = false;
      }

      #region Vlastnosti
      public override List<string> InitialValues { get { return new List<string>(); } }

      public override string ItemGroup { get { return "iTutor_Courses"; } }

      /// <summary>
      /// The key is personal number, course code and completion date, so one employee can hold the
      /// same course more than once on different dates.
      /// </summary>
      public override List<string> KeyColumns { get { return new List<string>() { "os_cislo", "cis_osve", "datum" }; } }

      public override List<string> NoUpdateColumns { get { return new List<string>() { "os_cislo", "cis_osve" }; } }

      public override List<string> SerialColumns { get { return new List<string>(); } }
      #endregion

      /// <summary>
      /// Metoda je povinná, ale vždy vyvolává výjimku. Metoda je definována v základním abstraktním objektu. Pokud je nastavena vlastnost 'CanBeInsert', volá se v metodě 'BatchInsert'. Aplikují se Initial Values a pak se volá metoda 'AddingInitialValue'.
      /// </summary>
      public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// Úprava položky override.
      /// </summary>
      protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
      {
         // Every item is first forced onto sko_sezn as a real column. Only the pdf branch below
         // turns it back into a pseudo item, so the file content is never written to sko_sezn.
         aItem.DbTable = "sko_sezn";
         aItem.Pseudo = false;
         //Os. číslo zaměstnance.
         if (aItem.DbColumn == "user_id")
         {
            aItem.DbColumn = "os_cislo";
            // Each external name becomes its sko_sezn column, and its text is parsed with that
            // column's type; for example, user_id "1234" becomes os_cislo as decimal(10,0).
            aItem.DbValue = DataParser.GetDbValue("decimal(10,0)", aItem.ItemValue);
         }
         //Kód kurzu.
         else if (aItem.DbColumn == "course_id")
         {
            aItem.DbColumn = "cis_osve";
            aItem.DbValue = DataParser.GetDbValue("char(10)", aItem.ItemValue);
            VzdelavaciAktivity va = new VzdelavaciAktivity();
            // The course code is checked against the VzdelavaciAktivity pick list after the rename
            // and parse, so the check sees the database value.
            va.CheckValidity(aItem);
         }
         //Název absolvovaného kurzu.
         else if (aItem.DbColumn == "name")
         {
            aItem.DbColumn = "skoleni";
            aItem.DbValue = DataParser.GetDbValue("char(100)", aItem.ItemValue);
         }
         //Datum absolvování kurzu.
         else if (aItem.DbColumn == "begda")
         {
            aItem.DbColumn = "datum";
            aItem.DbValue = DataParser.GetDbValue("date", aItem.ItemValue);
         }
         //Datum platnosti absolvovaného kurzu.
         else if (aItem.DbColumn == "endda")
         {
            aItem.DbColumn = "plati_do";
            aItem.DbValue = DataParser.GetDbValue("date", aItem.ItemValue);
         }
         //Pseudosloupec kvůli souborům.
         else if (aItem.DbColumn == "pdf")
         {
            aItem.Pseudo = true;
         }
      }

      /// <summary>
      /// Úprava struktury sloupců tabulky pro načtení.
      /// </summary>
      protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
      {
         // pdf has no database column, so a search on it is refused outright.
         if (this.SearchCondition.ItemList.Exists(x => x.DbColumn == "pdf")) throw new Exception("Ve vyhledávací podmínce nemůže být uvedena položka 'Pdf'!");
         DataTable result = new DataTable(ItemGroup);
         result.Columns.Add("UserId", typeof(decimal));
         result.Columns.Add("CourseId", typeof(string));
         result.Columns.Add("Name", typeof(string));
         result.Columns.Add("Begda", typeof(DateTime));
         result.Columns.Add("Endda", typeof(DateTime));
         // The query has no WHERE clause. Every row of sko_sezn is read and mapped to UserId,
         // CourseId, Name, Begda and Endda.
         string queryText = "SELECT os_cislo, cis_osve, skoleni, datum, plati_do FROM sko_sezn";
         IDataReader reader = null;
         try
         {
            reader = SqlPrikaz.ExecuteReader(queryText);
            while (reader.Read())
            {
               DataRow dr = result.NewRow();
               dr["UserId"] = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
               dr["CourseId"] = GetNullOrData.GetString(reader, "cis_osve");
               dr["Name"] = GetNullOrData.GetString(reader, "skoleni");
               dr["Begda"] = GetNullOrData.GetDateTime(reader, "datum");
               // plati_do can be empty, and a null is stored as DBNull.Value because a DataRow
               // cell does not accept a C# null.
               dr["Endda"] = GetNullOrData.GetDateTime(reader, "plati_do") ?? (object)DBNull.Value;
               result.Rows.Add(dr);
            }
         }
         finally
         {
            // The reader is closed and disposed in the finally block, also when a read or
            // conversion throws.
            if (reader != null)
            {
               if (!reader.IsClosed) reader.Close();
               reader.Dispose();
            }
         }

         return result;
      }

      protected override void PostInsertRow(InputData.DataRow aRow)
      {
         Item pdfItem = aRow.GetItemByDbColumn("pdf");
         // Runs after the sko_sezn row is inserted. Nothing happens when the row has no pdf item
         // or its value is blank, so the certificate is optional.
         if (pdfItem != null && !string.IsNullOrWhiteSpace(pdfItem.ItemValue))
         {
            string pdfBase64 = pdfItem.ItemValue;

            Item osCisloItem = aRow.GetItemByDbColumn("os_cislo");
            // The values come from items that ItemCheck has already renamed and parsed, so the
            // sko_sezn column names are used here, not the external ones.
            decimal OsCislo = GetNullOrData.GetDecimal(osCisloItem.DbValue, 0);
            Item courseIdItem = aRow.GetItemByDbColumn("cis_osve");
            string CourseId = GetNullOrData.GetString(courseIdItem.DbValue);
            Item nabushcniDatumItem = aRow.GetItemByDbColumn("datum");
            // A missing completion date falls back to DateTime.MinValue.
            DateTime NabusovaciDatum = GetNullOrData.GetDateTime(nabushcniDatumItem.DbValue, DateTime.MinValue);

            // For course "ABC" and personal number 1234, the name is Certifikat_ABC_1234.pdf.
            string nazev_souboru = $"Certifikat_{CourseId}_{OsCislo}.pdf";

            int? id_blob = null;
            // Throws FormatException when the pdf value is not valid Base64; by then the sko_sezn
            // row is already inserted.
            byte[] fileBytes = Convert.FromBase64String(pdfBase64);
            // id_blob starts as null and is passed by ref; the certificate record is written only
            // when this call sets it.
            SqlPrikaz.SaveByteToInfoBlob(ref id_blob, OsCislo, aTypAgBlobu: (short)FormatAgendaBlob.ITutorCertifikat, aBytes: fileBytes, aTmpFile: true, aTypBlobu: "pdf", aCheckAtributBlobu: true);

            if (id_blob.HasValue)
            {
               ParametryPrikazu parametry = new ParametryPrikazu();
               parametry.Add(new VelmeZo("os_cislo", DbType.Decimal, OsCislo));
               parametry.Add(new VelmeZo("cis_osve", DbType.String, CourseId));
               parametry.Add(new VelmeZo("dat_vydani", DbType.Date, NabusovaciDatum));
               parametry.Add(new VelmeZo("nazev_soubor", DbType.String, nazev_souboru));
               parametry.Add(new VelmeZo("vazba_osve", DbType.String, "1"));
               parametry.Add(new VelmeZo("id_blob", DbType.Int32, id_blob));

               // InsertWithSerial fills the {0} placeholder with the new serial id of prukazy. The
               // other values go in as parameters, linking the file to person, course and date,
               // with vazba_osve set to "1".
               string resText = "INSERT INTO prukazy (id, os_cislo, cis_osve, dat_vydani, nazev_soubor, vazba_osve, id_blob) VALUES({0}, @os_cislo, @cis_osve, @dat_vydani, @nazev_soubor, @vazba_osve, @id_blob)";
               SqlPrikaz.InsertWithSerial(resText, "prukazy", "id", ref parametry);
            }
         }
      }
   }
}
