/*
 * Fixed list of disability levels with string codes, starting with an empty pair. The codes are
 * not in level order; "11" is the 2nd degree.
 */
namespace AlriDor.Ciselniky {
   public class CisInvalidita : CisBaseNonDb {
      public override void SetData() {
         Add("", "");
         Add("0", "ZPS");
         Add("1", "Invalidita 1.st.");
         Add("11", "Invalidita 2.st.");
         Add("2", "Invalidita 3.st.");
         Add("3", "ZTP-P");
      }
   }
}
