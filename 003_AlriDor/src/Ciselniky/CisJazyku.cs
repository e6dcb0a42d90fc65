/*
 * Reads the languages from table jazyky and the knowledge levels from CisUniv list 43.
 * JazykySeznam builds jazyk, nazev and cely_nazev tables with optional ordering text and an
 * optional empty first row. JazykNazev looks up one name with a parameterised query. The
 * StupenZnalosti members delegate to CisUniv and trim the codes.
 */
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky {
   /// <summary>
   /// Ciselnik jazyku
   /// </summary>
   public class CisJazyku : CisBaseDb {
      /// <summary>
      /// Sql select - vrati nazev za jazyk
      /// </summary>
      public override string SelectNazev {
         get {
            return "select nazev from jazyky where jazyk = '@cislo'";
         }
      }

      /// <summary>
      /// jazyk, nazev, cely_nazev
      /// </summary>
      /// <returns></returns>
      public DataTable JazykySeznam() {
         // No ordering text and no empty row.
         return JazykySeznam("");
      }

      /// <summary>
      /// jazyk, nazev, cely_nazev
      /// </summary>
      /// <param name="expression_OrderBy"></param>
      /// <param name="pridatPrazdnyRadek"></param>
      /// <returns></returns>
      public DataTable JazykySeznam(string expression_OrderBy, bool pridatPrazdnyRadek) {
         DataTable jazykyseznam = new DataTable();
         jazykyseznam.Columns.Add("jazyk", typeof(string));
         jazykyseznam.Columns.Add("nazev", typeof(string));
         jazykyseznam.Columns.Add("cely_nazev", typeof(string));
         string sql = "SELECT jazyk, nazev FROM jazyky";
         if (!string.IsNullOrEmpty(expression_OrderBy)) {
            // The text is appended after a space, so it must be a complete clause such as "ORDER
            // BY nazev".
            sql += " " + expression_OrderBy;
         }
         if (pridatPrazdnyRadek) {
            // The empty row goes in before the data, so it comes first.
            jazykyseznam.Rows.Add();
         }
         using (IDataReader drJaz = SqlPrikaz.ExecuteReader(sql)) {
            while (drJaz.Read()) {
               DataRow drJazyk = jazykyseznam.Rows.Add();
               string sJazyk = drJaz.GetString(0);
               string sNazev = drJaz.GetString(1);
               // Both values are trimmed before they are combined, so "cs  " and "čeština " give
               // "cs - čeština".
               sJazyk = sJazyk.Trim();
               sNazev = sNazev.Trim();
               drJazyk["jazyk"] = sJazyk;
               drJazyk["nazev"] = sNazev;
               drJazyk["cely_nazev"] = sJazyk + " - " + sNazev;
            }
            drJaz.Close();
         }
         return jazykyseznam;
      }

      public DataTable JazykySeznam(string expression_OrderBy) {
         return JazykySeznam(expression_OrderBy, false);
      }

      public static string JazykNazev(string jazyk) {
         // A null or empty code returns "" without running a query.
         if (string.IsNullOrEmpty(jazyk)) {
            return "";
         }
         string sSql = "SELECT nazev FROM jazyky WHERE jazyk = @jazyk";
         ParametryPrikazu cmdPar = new ParametryPrikazu {
            new VelmeZo("jazyk", jazyk.Trim())
         };
         // The code is trimmed before binding and the result is trimmed afterwards; "" is passed
         // as the fallback.
         return SqlPrikaz.ExecuteScalarString(sSql, cmdPar, "").Trim();
      }

      public static string StupenZnalostiNazev(string cislo) {
         return CisUniv.Nazev(43, cislo);
      }

      public static DataTable StupenZnalostiSeznam() {
         return StupenZnalostiSeznam(false);
      }

      public static DataTable StupenZnalostiSeznam(bool pridatPrazdnyRadek) {
         DataTable dtb = CisUniv.Seznam(43);
         if (pridatPrazdnyRadek) {
            // Unlike JazykySeznam, the empty row here is appended after the data, so it comes
            // last.
            dtb.Rows.Add();
         }
         for (int i = 0; i < dtb.Rows.Count; i++) {
            DataRow dr = dtb.Rows[i];
            // Each code is rewritten as trimmed text.
            dr["cislo"] = dr["cislo"].ToString().Trim();
         }
         return dtb;
      }
   }
}
