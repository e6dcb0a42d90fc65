/*
 * Provides the employee categorisation list from table cis_kzam as a cislo, nazev and cely_nazev
 * table, with an optional empty first row. Each name is wrapped in [% %] and passed through
 * ReadGlobalResource.ZmenaTextu. SelectNazev gives the single-name query.
 */
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky {
   /// <summary>
   /// Kategorizace zamestnance
   /// </summary>
   [DataObject]
   public class CisKzam : CisBaseDb {

      /// <summary>
      /// Sql Select CisKzam.nazev
      /// </summary>
      public override string SelectNazev {
         get {
            return ("SELECT nazev FROM cis_kzam WHERE kzam = @cislo");
         }
      }

      /// <summary>
      /// Seznam cis_kzam, pridani selectu pro '*'
      /// </summary>
      /// <param name="pridatPrazdnyRadek"></param>
      /// <returns></returns>
      [DataObjectMethod(DataObjectMethodType.Select)]
      public static DataTable Seznam(bool pridatPrazdnyRadek) {
         DataTable dt = new DataTable();
         dt.Columns.Add("cislo", typeof(int));
         dt.Columns.Add("nazev", typeof(string));
         dt.Columns.Add("cely_nazev", typeof(string));
         if (pridatPrazdnyRadek) {
            dt.Rows.Add();
         }

         // The query has no ORDER BY, so the rows keep the order the database returns.
         using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT kzam, nazev FROM cis_kzam")) {
            while (dr.Read()) {
               DataRow nr = dt.NewRow();
               // A NULL kzam becomes 0 through the passed fallback. For example, kzam 3 named "X"
               // gives cely_nazev "3 - X".
               int kzam = GetNullOrData.GetInt32(dr, "kzam", 0);
               string nazev = ReadGlobalResource.ZmenaTextu("[%" + GetNullOrData.GetString(dr, "nazev", "", true) + "%]");
               nr["cislo"] = kzam;
               nr["nazev"] = nazev;
               nr["cely_nazev"] = kzam.ToString() + " - " + nazev;
               dt.Rows.Add(nr);
            }
         }
         return dt;
      }
   }
}
