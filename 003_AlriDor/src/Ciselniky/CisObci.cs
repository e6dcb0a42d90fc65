using System.Collections.Generic;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Ciselniky {
   /// <summary>
   /// Cisenik obci
   /// </summary>
   public class CisObci : CisBaseDb {
      /// <summary>
      /// sql select
      /// </summary>
      public override string SelectNazev {
         get {
            return ("SELECT naz_obce FROM cis_obci WHERE cis_obce = @cislo");
         }
      }


      /// <summary>
      /// Ciselnik obci - cis_obce, naz_obce
      /// </summary>
      public List<Obec> Ciselnik() {
         return SqlPrikaz.ExecuteCommand("SELECT cis_obce, naz_obce, nuts4 FROM cis_obci ORDER BY naz_obce", true).ToList<Obec>();

      }
      /// <summary>
      /// obec
      /// </summary>
      public class Obec {
         /// <summary>
         /// cis_obce
         /// </summary>
         public string cis_obce { get; set; }
         /// <summary>
         /// naz_obce
         /// </summary>
         public string naz_obce { get; set; }
         /// <summary>
         /// zkratka nuts4
         /// </summary>
         public string nuts4 { get; set; }
      }
   }
}
