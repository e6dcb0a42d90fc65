using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using AlriDor.Data;
using ExpressionEvaluator;

namespace AlriDor.Zpravy
{
   /// <summary>
   /// Generic notification. It has no behaviour beyond the base check.
   /// </summary>
   public class Notif_99 : Notif
   {
      #region konstanty definující notifikaci
      public override short Typ // Poznámka! Pro přidání nových notifikací je potřeba je přidat do klasifikátoru ("cis_notifikaci")
      {
         get
         {
            return 99;
         }
      }

      public override string NazevTypu
      {
         get
         {
            return "Obecná notifikace";
         }
      }

      public override bool Nabizet
      {
         get
         {
            // It must never appear among the notifications offered for selection.
            return false;// musí zůstat skrytá !!!
         }
      }
      #endregion

      /// <summary>
      /// Tato metoda povinně přepisuje metodu Kontrola v parent
      /// </summary>
      /// <param name="ir">Out parametr. Pokud je nula, vše je v pořádku.
      ///                 Pokud není nula, poslední operace nebyla ok (ale může
      ///                 proběhnout další operace bez resetu notifikace, kdy
      ///                 vrácená chyba může být nahrazena nulou, tj. úspěchem  </param>
      public override void Kontrola(ref int ir)
      {
         base.Kontrola(ref ir);
      }
   }
}
