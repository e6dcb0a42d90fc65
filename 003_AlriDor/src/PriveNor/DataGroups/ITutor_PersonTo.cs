/*
 * Lists the workplace of every employment active today as a person-to-cost-centre relation of type
 * "C". Like the manager list, it prefers the workplace from the employee's Prac_postup record for
 * today and falls back to prac_pom.id_pracmist. Unlike that list, it writes a row for each
 * employment without checking any workplace attribute.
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
   /// Datová skupina pro číselník Vztah pracovníku ke střediskům.
   /// </summary>
   public class ITutor_PersonTo : DataRead
   {
      public ITutor_PersonTo (APIType aAPIType)
         : base(aAPIType)
      {
      }

      #region Vlastnosti
      public override string ItemGroup { get { return "iTutor_PersonTo"; }}
      #endregion

      protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
      {
         DataTable result = new DataTable(ItemGroup);
         result.Columns.Add("UserId", typeof(string));
         result.Columns.Add("GroupId", typeof(string));
         result.Columns.Add("Type", typeof(string));

         DateTime datum = DateTime.Today;
         // Each active employment gives its own row, so a person with two employments appears
         // twice.
         string queryText = "SELECT ppv.os_cislo, ppv.cislo_pom, ppv.id_pracmist FROM prac_pom ppv WHERE ppv.datum_nastupu <= " + SqlPrikaz.ValueToString(datum) + " AND(ppv.datum_ukonc >= " + SqlPrikaz.ValueToString(datum) + " OR ppv.datum_ukonc IS NULL) AND ppv.id_pracmist IS NOT NULL";
         IDataReader drrm = null;
         try
         {
            drrm = SqlPrikaz.ExecuteReader(queryText);
            while (drrm.Read())
            {
               decimal osCislo = GetNullOrData.GetDecimal(drrm, "os_cislo", 0);
               short cisloPom = GetNullOrData.GetInt16(drrm, "cislo_pom", -1);

               DataTable dtPrac_postup = Prac_postup.Get(osCislo, cisloPom, DateTime.Today, false);
               int? id_pracmist;
               Prac_postup.Id_pracmist(dtPrac_postup, out id_pracmist);

               if(!id_pracmist.HasValue)
               {
                  // No default is given here. If id_pracmist stays null, GroupId is stored as
                  // DBNull rather than -1.
                  id_pracmist = GetNullOrData.GetInt32(drrm, "id_pracmist");
               }

               DataRow dr = result.NewRow();
               dr["UserId"] = osCislo;
               dr["GroupId"] = id_pracmist ?? (object)DBNull.Value;
               dr["Type"] = "C";
               result.Rows.Add(dr);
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
