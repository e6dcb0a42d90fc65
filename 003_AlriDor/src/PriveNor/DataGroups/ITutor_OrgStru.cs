/*
 * Builds a flat list of the cost centres in today's valid company systemization, each with its
 * parent. It gets the id of the systemization valid today and loads its tree without employees. It
 * then walks all children of the first root node and keeps only items of type Misto, writing one
 * row each with type "C" and the parent taken from the directly superior item. When the tree is
 * missing or has no nodes, the table is returned without rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor.PriveNor;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Funkce;
using AlriDor;
using AlriDor.PriveNor.DataGroups;
using AlriDor.Systemizace;
using AlriDor.PracovniMista;

namespace AlriDor.PriveNor.DataGroups
{
   /// <summary>
   /// Datová skupina pro číselník středisek.
   /// </summary>
   public class ITutor_OrgStru : DataRead
   {
      public ITutor_OrgStru (APIType aAPIType)
         : base(aAPIType)
      {
      }

      #region Vlastnosti
      public override string ItemGroup { get { return "iTutor_OrgStru"; }}
      #endregion

      protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
      {
         DataTable result = new DataTable(ItemGroup);
         result.Columns.Add("Type", typeof(string));
         result.Columns.Add("Id", typeof(string));
         result.Columns.Add("Name", typeof(string));
         result.Columns.Add("ParentId", typeof(string));
         result.Columns.Add("ParentType", typeof(string));

         DateTime aktualniDatum = DateTime.Today;

         SystemizacePodniku ssp = new SystemizacePodniku();
         int idPlatneSystemizace = SystemizacePodniku.IdPlatneSystemizace(aktualniDatum);
         DateTime platnostK = aktualniDatum;
         StavStromu stavStromu = new StavStromu();
         // Employees are left out of the tree because only systemization items are needed.
         stavStromu.Zamestnanci = false;
         var stromSystemizace = ssp.SystemizaceStrom(idPlatneSystemizace, platnostK, stavStromu);
         NVNodeList nodes = stromSystemizace?.Nodes;
         if(nodes != null && nodes.Count> 0)
         {
            NVNode node = nodes[0];
            List<MistoVSystemizaci> mista = node.AllChildren.ToMista();
            foreach(MistoVSystemizaci mistoVSystemizaci in mista)
            {
               // Only items of type Misto become rows; other item types are skipped.
               if ((short)mistoVSystemizaci.Data["typ_polozky"] == ((short)TypPolozkyNVSystemizace.Misto))
               {
                  // -1 marks an item with no directly superior item, so a top-level cost centre
                  // gets ParentId -1.
                  int id_parent = -1;
                  MistoVSystemizaci nadrazenoMistoVSystemizaci = mistoVSystemizaci.PrimoNadrizene();
                  if(nadrazenoMistoVSystemizaci != null)
                  {
                     id_parent = (int)nadrazenoMistoVSystemizaci.Data["id_pracmist"];
                  }
                  
                  int idPracoviste = (int)mistoVSystemizaci.Data["id_pracmist"];
                  string nazev = PracMisto.CelyNazev(idPracoviste);
                  DataRow dr = result.NewRow();
                  dr["Type"] = "C"; //C = cost centre
                  dr["Id"] = idPracoviste;
                  dr["Name"] = nazev?.Trim();
                  dr["ParentId"] = id_parent;
                  dr["ParentType"] = "C";
                  result.Rows.Add(dr);
               }
            }
         }

         return result;
      }
   }
}
