/*
 * Lists the document types from table dok_druhy_prijat as id and name tables for binding. Retrieve
 * builds the basic list and can keep only rows whose nabizet_wf_novy is 1. RetrieveFiltered
 * narrows that list for one agenda using a comma-separated parameter. TypyDokumentu_uch returns
 * the rows with portal_uch 'A', and DruhNazev resolves one name through an instance of this class.
 */
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Extensions;
namespace AlriDor.Ciselniky {
   /// <summary>
   /// Ciselnik druhu dokumentu
   /// </summary>
   public class CisDruhyDokumentu : CisBaseDb {
      /// <summary>
      /// SqlSelect
      /// </summary>
      public override string SelectNazev {
         get {
            return "SELECT nazev FROM dok_druhy_prijat WHERE id_druhu = '@cislo'";
         }
      }
      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable Retrieve(bool pridatPrazdnyRadek) {
         // This overload applies no nabizet_wf_novy filter.
         return Retrieve(pridatPrazdnyRadek, false);
      }

      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable Retrieve(bool pridatPrazdnyRadek, bool jenWFNovyZam) {
         DataTable dtb = new DataTable();
         dtb.Columns.Add("id", typeof(string));
         dtb.Columns.Add("nazev", typeof(string));
         // The empty row is added before any data rows, so it is always first.
         if (pridatPrazdnyRadek) {
            dtb.Rows.Add();
         }
         // Only named types are listed, ordered by name. The optional condition goes before ORDER
         // BY, for example "... WHERE nazev IS NOT NULL AND nabizet_wf_novy = 1 ORDER BY nazev".
         string s = "SELECT id_druhu, nazev FROM dok_druhy_prijat WHERE nazev IS NOT NULL " + ((jenWFNovyZam) ? "AND nabizet_wf_novy = 1 " : "") + "ORDER BY nazev";
         using (IDataReader dr = SqlPrikaz.ExecuteReader(s)) {
            while (dr.Read()) {
               DataRow dr_w = dtb.Rows.Add();
               dr_w["id"] = GetNullOrData.GetDbString(dr, "id_druhu", true);
               dr_w["nazev"] = GetNullOrData.GetDbString(dr, "nazev");
            }
            dr.Close();
         }
         return dtb;
      }

      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable RetrieveFiltered(bool pridatPrazdnyRadek, string agenda) {
         DataTable ret = Retrieve(pridatPrazdnyRadek);
         // Filtering applies only when agenda is exactly this control name; any other agenda gets
         // the full list.
         if (agenda == "ZadostODokument.ascx") {
            string druhy = Parametry.ParametrCti("ZadostODokument_Druhy");
            // A missing or empty parameter leaves the list unfiltered.
            if (!string.IsNullOrEmpty(druhy)) {
               // Wrapping the list in commas makes each id match only as a whole item. With the
               // parameter "A,B2", ",B," is not found in ",A,B2,", so B is removed and B2 is kept.
               druhy = "," + druhy + ",";
               // The loop runs backwards so that RemoveAt does not shift rows still to be checked.
               // The empty row has id "", so it is kept only if the parameter contains an empty
               // item such as ",,".
               for (int i = ret.Rows.Count - 1; i >= 0; i--) {
                  if (!druhy.Contains("," + ret.Rows[i]["id"].ToString() + ",")) {
                     ret.Rows.RemoveAt(i);
                  }
               }
            }
         }
         return ret;
      }

      /// <summary>
      /// TypyDokumentu_uch
      /// </summary>
      /// <param name="pridatPrazdnyRadek"></param>
      /// <returns></returns>
      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable TypyDokumentu_uch(bool pridatPrazdnyRadek) {
         // This builds the same id and nazev layout as Retrieve, with the empty row first when
         // requested.
         DataTable dtb = new DataTable();
         dtb.Columns.Add("id", typeof(string));
         dtb.Columns.Add("nazev", typeof(string));
         if (pridatPrazdnyRadek) {
            dtb.Rows.Add();
         }
         using (IDataReader dr =
                   SqlPrikaz.ExecuteReader(
                      "select id_druhu, nazev from dok_druhy_prijat where nazev is not null and portal_uch = 'A' order by nazev")) {
            while (dr.Read()) {
               DataRow dr_w = dtb.Rows.Add();
               dr_w["id"] = GetNullOrData.GetDbString(dr, "id_druhu");
               dr_w["nazev"] = GetNullOrData.GetDbString(dr, "nazev");
            }
            dr.Close();
         }
         return dtb;
      }

      /// <summary>
      /// TypyDokumentu_uch
      /// </summary>
      /// <returns></returns>
      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable TypyDokumentu_uch() {
         return TypyDokumentu_uch(false);
      }

      /// <summary>
      /// Nezapomenout: Dbstring odstraní ' a napise &quot;.
      /// </summary>
      /// <param name="cislo"></param>
      /// <returns></returns>
      public static string DruhNazev(string cislo) {
         // A new instance is created just to call the instance method Nazev.
         return new CisDruhyDokumentu().Nazev(cislo);
      }
   }
}
