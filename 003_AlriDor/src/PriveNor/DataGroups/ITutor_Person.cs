/*
 * Lists every person with at least one employment active today, with title, surname, first name,
 * work phone and work e-mail. Contacts are fetched once through the BelvaRia Kontakty group,
 * limited to the two work contact types. They are then matched in memory to each employee read
 * from pracovnici joined with prac_pom.
 */
using System;
using System.Linq;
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
   /// Datová skupina pro číselník pracovníků.
   /// </summary>
   public class ITutor_Person : DataRead
   {
      public ITutor_Person (APIType aAPIType)
         : base(aAPIType)
      {
      }

      #region Vlastnosti
      public override string ItemGroup { get { return "iTutor_Person"; }}
      #endregion

      protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
      {
         DataTable result = new DataTable(ItemGroup);
         result.Columns.Add("Id", typeof(string));
         result.Columns.Add("Title", typeof(string)); //Titul
         result.Columns.Add("Surname", typeof(string)); //příjmení
         result.Columns.Add("Name", typeof(string)); //jméno
         result.Columns.Add("Phone", typeof(string)); //telefon
         result.Columns.Add("Email", typeof(string)); //e-mail

         BelvaRia belvaRia = new BelvaRia(APIType.PriveNor, "");
         DateTime datum = DateTime.Today;
         #region Kontakty
         // Loaded once before the loop; each employee row then filters this table instead of
         // issuing another query.
         DataTable kontakt = belvaRia.GetData("Kontakty", new string[] { "OsCislo", "Hodnota", "Specifikace" }, "[{ 'Item': 'Specifikace', 'Operator': '=', 'Value': 'E-mail do práce' }, 'OR', { 'Item': 'Specifikace', 'Operator': '=', 'Value': 'Telefon do práce' }]");
         #endregion

         // DISTINCT keeps one row per person even when several active employments match the join.
         string queryText = "SELECT DISTINCT z.os_cislo, z.jmeno, z.prijmeni, z.titul FROM pracovnici z, prac_pom ppv WHERE z.os_cislo = ppv.os_cislo AND ppv.datum_nastupu <= " + SqlPrikaz.ValueToString(datum) + " AND (ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(datum) + " OR ppv.datum_ukonc IS NULL)";
         if (Zakaznik.IsCurrent("SOLBEDEX"))
         {
            // For one customer configuration, employments with rez_zakazka "0" are excluded, while
            // a NULL rez_zakazka still passes.
            queryText += " AND (ppv.rez_zakazka IS NULL OR ppv.rez_zakazka <> '0')";
         }
         IDataReader reader = null;
         try
         {
            reader = SqlPrikaz.ExecuteReader(queryText);
            while (reader.Read())
            {
               DataRow dr = result.NewRow();
               decimal osCislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
               dr["Id"] = osCislo;
               dr["Title"] = GetNullOrData.GetDbString(reader, "titul");
               dr["Surname"] = GetNullOrData.GetDbString(reader, "prijmeni");
               dr["Name"] = GetNullOrData.GetDbString(reader, "jmeno");

               // When a person has several work phones the first match is used; with none, Phone
               // stays DBNull.
               var whereKontatky = kontakt.AsEnumerable().Where(r => r.Field<decimal>("OsCislo") == osCislo && r.Field<string>("Specifikace") == "Telefon do práce");
               if (whereKontatky.Count() > 0)
               {
                  string hodnota = whereKontatky.First().Field<string>("Hodnota");
                  dr["Phone"] = hodnota;
               }

               // The same rule applies to the work e-mail: the first match wins, and none leaves
               // Email empty.
               whereKontatky = kontakt.AsEnumerable().Where(r => r.Field<decimal>("OsCislo") == osCislo && r.Field<string>("Specifikace") == "E-mail do práce");
               if (whereKontatky.Count() > 0)
               {
                  string hodnota = whereKontatky.First().Field<string>("Hodnota");
                  dr["Email"] = hodnota;
               }

               result.Rows.Add(dr);
            }
         }
         finally
         {
            if (reader != null)
            {
               if (!reader.IsClosed) reader.Close();
               reader.Dispose();
            }
         }
         return result;
      }
   }
}
