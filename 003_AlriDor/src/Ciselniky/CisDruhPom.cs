/*
 * Reads the employment-relation types from table cis_druh_pom. Seznam loads the whole table once
 * and stores it in the application cache under a fixed key. It then returns either that cached
 * table or a copy with an empty first row. The static helpers query the table directly for one
 * type's wage item or name.
 */
using System;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky {
   /// <summary>
   /// Ciselnik druhu pomeru
   /// </summary>
   [DataObject]
   public class CisDruhPom : CisBaseDb {
      /// <summary>
      /// This key is shared by every instance, so all Seznam calls read and fill the same cached
      /// table.
      /// </summary>
      const string _cacheKey = "CisDruhPom";

      public override string SelectNazev {
         get {
            return ("SELECT vyznam FROM cis_druh_pom WHERE uziv_druh = '@cislo'");
         }
      }

      /// <summary>
      /// Pokud je pomer neexistující, přebírá se jeho mzdový kód z DruhPomerMzdovyKod
      /// </summary>
      /// <param name="druh_pom_j"></param>
      /// <returns></returns>
      public static int? GetMzdovyKodPodleDruhPomJ(string druh_pom_j) {
         // This is a parameterised lookup of mzd_pol for one uziv_druh code.
         ParametryPrikazu cmdPar = new ParametryPrikazu() {
            new VelmeZo("druh_pom_j", DbType.String, druh_pom_j)
         };
         return SqlPrikaz.ExecuteScalar<int?>("SELECT mzd_pol FROM cis_druh_pom where uziv_druh=@druh_pom_j", ref cmdPar);
      }

      /// <summary>
      /// Ciselnik druhu pomeru
      /// </summary>
      /// <param name="pridatPrazdnyRadek"></param>
      /// <returns></returns>
      [DataObjectMethod(DataObjectMethodType.Select)]
      public DataTable Seznam(bool pridatPrazdnyRadek) {
         // When the table is already cached it is reused as it is, so a call without the empty row
         // returns the shared cached table itself.
         object druh_pom = CacheInfo.GetItemFromCache(_cacheKey);
         DataTable pom = new DataTable();
         if (druh_pom == null) {
            pom.Columns.Add("uziv_druh", typeof(string));
            pom.Columns.Add("sys_druh", typeof(string));
            pom.Columns.Add("vyznam", typeof(string));
            pom.Columns.Add("mzd_pol", typeof(Int16));
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT uziv_druh, sys_druh, vyznam, mzd_pol FROM cis_druh_pom")) {
               while (dr.Read()) {
                  DataRow r = pom.NewRow();
                  r["uziv_druh"] = GetNullOrData.GetDbString(dr, "uziv_druh", true);
                  r["sys_druh"] = GetNullOrData.GetDbString(dr, "sys_druh", true);
                  string naz = GetNullOrData.GetString(dr, "vyznam", "", true);
                  // Each name is wrapped in [% %] and passed through
                  // ReadGlobalResource.ZmenaTextu. This happens only on the load that fills the
                  // cache.
                  naz = ReadGlobalResource.ZmenaTextu("[%" + naz + "%]");
                  r["vyznam"] = naz;
                  r["mzd_pol"] = GetNullOrData.GetDbInt16(dr, "mzd_pol");
                  pom.Rows.Add(r);
               }
            }
            // Later calls skip the database for as long as this cache item exists.
            CacheInfo.AddItemToCache(_cacheKey, pom);
         } else {
            pom = (DataTable) druh_pom;
         }
         if (pridatPrazdnyRadek) {
            // The table is copied first, so the inserted empty row never reaches the cached table.
            pom = pom.Copy();
            DataRow prazdny = pom.NewRow();
            if (pridatPrazdnyRadek) {
               pom.Rows.InsertAt(prazdny, 0);
            }
         }
         return pom;
      }


      /// <summary>
      /// Vraci nazev ciselniku.
      /// </summary>
      /// <param name="aUzivDruh"></param>
      /// <returns></returns>
      public static string GetNazevPom(string aUzivDruh) {
         ParametryPrikazu cmdPar = new ParametryPrikazu() {
            new VelmeZo("uziv_druh", DbType.String, aUzivDruh)
         };
         // This reads the raw vyznam, without ZmenaTextu and without the cache that Seznam uses.
         return (string) (SqlPrikaz.ExecuteScalar
                          ("SELECT vyznam FROM cis_druh_pom WHERE uziv_druh = @uziv_druh", cmdPar));
      }
   }
}
