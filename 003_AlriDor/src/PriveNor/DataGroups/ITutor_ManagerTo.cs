/*
 * Lists, for today, each active employment whose workplace has attribute 60 equal to "ano", giving
 * the person, the workplace id and the fixed type "C". Employments are read from prac_pom. The
 * workplace is taken from the employee's Prac_postup record for today, and only when that yields
 * none from prac_pom.id_pracmist itself. Rows whose workplace cannot be determined, or fails the
 * attribute check, are left out.
 */
using System;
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
   /// Datová skupina pro číselník střediska, na kterých má daný zaměstnanec přímé řízení.
   /// </summary>
   public class ITutor_ManagerTo : DataRead
   {
      public ITutor_ManagerTo (APIType aAPIType)
         : base(aAPIType)
      {
      }

      #region Vlastnosti
      public override string ItemGroup { get { return "iTutor_ManagerTo"; }}
      #endregion

      protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
      {
         DataTable result = new DataTable(ItemGroup);
         result.Columns.Add("UserId", typeof(string));
         result.Columns.Add("GroupId", typeof(string));
         result.Columns.Add("Type", typeof(string));
         
         DateTime datum = DateTime.Today;
         // Active means the employment started on or before today and ends today, later, or never;
         // rows without a workplace are dropped in SQL.
         string queryText = "SELECT ppv.os_cislo, ppv.cislo_pom, ppv.id_pracmist FROM prac_pom ppv WHERE ppv.datum_nastupu <= " + SqlPrikaz.ValueToString(datum) + " AND(ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(datum) + " OR ppv.datum_ukonc IS NULL) AND ppv.id_pracmist IS NOT NULL";
         IDataReader drrm = null;
         try
         {
            drrm = SqlPrikaz.ExecuteReader(queryText);
            while (drrm.Read())
            {
               decimal osCislo = GetNullOrData.GetDecimal(drrm, "os_cislo", 0);
               // A missing employment number becomes -1 before it is passed to Prac_postup.Get.
               short cisloPom = GetNullOrData.GetInt16(drrm, "cislo_pom", -1);

               DataTable dtPrac_postup = Prac_postup.Get(osCislo, cisloPom, DateTime.Today, false);
               int? id_pracmist;
               Prac_postup.Id_pracmist(dtPrac_postup, out id_pracmist);

               if (!id_pracmist.HasValue)
               {
                  // Falls back to prac_pom with a default of -1, which the next check treats as
                  // "no workplace".
                  id_pracmist = GetNullOrData.GetInt32(drrm, "id_pracmist", -1);
               }

               if (id_pracmist != -1)
               {
                  string pridelena = AlriDor.PracovniMista.PracMisto.AtributPM((int)id_pracmist, 60, DateTime.Today.Date);
                  // The value is compared in lower case, so "Ano" or "ANO" also qualify; a null
                  // attribute excludes the workplace.
                  if (pridelena != null && pridelena.ToLower() == "ano")
                  {
                     DataRow dr = result.NewRow();
                     dr["UserId"] = osCislo;
                     dr["GroupId"] = id_pracmist;
                     dr["Type"] = "C";
                     result.Rows.Add(dr);
                  }
               }
            }
         }
         finally
         {
            if (drrm != null)
            {
               if (!drrm.IsClosed) drrm.Close();
               drrm.Dispose();
            }
         }
         return result;
      }
   }
}
