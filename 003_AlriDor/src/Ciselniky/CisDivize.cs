/*
 * Provides the division list from table divize. SelectNazev supplies a query that looks up one
 * division's name, and VsechnyDivize builds a table of every division with a combined "number -
 * name" column. Two static helpers build the same "number - name" text, one from a division number
 * and one from a cost centre through table stred.
 */
using System.Data;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Obecne;
namespace AlriDor.Ciselniky {
   /// <summary>
   /// Cis divize
   /// </summary>
   public class CisDivize : CisBaseDb {

      /// <summary>
      /// SQL select
      /// </summary>
      public override string SelectNazev {
         get {
            // The query returns only the name, for the division number bound as @cislo.
            return "SELECT naz_divize FROM divize WHERE cis_divize = @cislo";
         }
      }

      /// <summary>
      /// cis_divize
      /// </summary>
      public int cis_divize { get; set; }
      /// <summary>
      /// naz_divize
      /// </summary>
      public string naz_divize { get; set; }
      /// <summary>
      /// cis_divize + naz_divize
      /// </summary>
      public string cely_nazev { get; set; }

      /// <summary>
      /// Vsechny Divize
      /// </summary>
      public DataTable VsechnyDivize() {
         DataRow dr;
         // The column names and types here match the three public properties, so rows can be bound
         // the same way.
         DataTable tdivizeseznam = new DataTable();
         tdivizeseznam.Columns.Add("cis_divize", typeof(int));
         tdivizeseznam.Columns.Add("naz_divize", typeof(string));
         tdivizeseznam.Columns.Add("cely_nazev", typeof(string));
         // The rows come sorted by division number, because order by 1 sorts on the first selected
         // column.
         using (IDataReader dr_cis = SqlPrikaz.ExecuteReader("select cis_divize, naz_divize from divize order by 1")) {
            while (dr_cis.Read()) {
               dr = tdivizeseznam.Rows.Add();
               int iDivize = dr_cis.GetInt32(0);
               // GetInt32 and GetString read the raw values, so a NULL in either column is not
               // turned into a default value here.
               string sNazevDvize = dr_cis.GetString(1);
               dr["cis_divize"] = iDivize;
               dr["naz_divize"] = sNazevDvize;
               // For example, division 12 named "Sever" gives "12 - Sever".
               dr["cely_nazev"] = iDivize + " - " + sNazevDvize;
            }
            dr_cis.Close();
         }
         return tdivizeseznam;
      }


      /// <summary>
      /// cislo + " - " + naz_divize
      /// </summary>
      /// <param name="cislo"></param>
      /// <returns></returns>
      public static string CelyNazev(int cislo) {
         // The number always leads the result, and the name comes from a scalar query that is
         // given "" as its second argument.
         return cislo + " - " + SqlPrikaz.ExecuteScalarString("SELECT naz_divize FROM divize WHERE cis_divize =" + cislo, "");
      }

      /// <summary>
      /// The cost centre is joined through stred to its division. Only the first matching row is
      /// used, and the result is a string even though the declared type is object.
      /// </summary>
      internal static object CelyNazevDivize(string str) {
         ParametryPrikazu cmdPar = new ParametryPrikazu();
         cmdPar.Add(new VelmeZo("str", DbType.String, str));
         using (IDataReader dr_cis = SqlPrikaz.ExecuteReader("SELECT divize.cis_divize, divize.naz_divize " +
                                                                 " FROM stred, divize " +
                                                                 "WHERE stred.str = @str AND stred.cis_divize = divize.cis_divize", cmdPar)) {
            if (dr_cis.Read()) {
               int iCisDivize = GetNullOrData.GetInt32(dr_cis, 0, -1);
               string sNazDivize = GetNullOrData.GetString(dr_cis, 1, "");
               // -1 is the fallback passed to GetNullOrData for the number, so a row without a
               // number gives the empty string, the same as no row at all.
               if (iCisDivize > -1) {
                  return string.Format("{0} - {1}", iCisDivize, sNazDivize.Trim());
               }
            }
         }
         return string.Empty;
      }
   }
}
