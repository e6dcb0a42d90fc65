/*
 * Fixed in-memory list of pension types. SetData fills the base list with code and text pairs,
 * starting with an empty pair so a blank choice comes first.
 */
namespace AlriDor.Ciselniky {
   public class CisDruhDuchodu : CisBaseNonDb {
      public override void SetData() {
         // The codes are strings and are not consecutive: 27 and 28 are absent. Look them up by
         // value, not by position.
         Add("", "");
         Add("11", "invalidní-1,2 stupeň");
         Add("12", "invalidní-3 stupeň");
         Add("13", "starobní");
         Add("14", "vdovský");
         Add("15", "sirotci");
         Add("16", "sociální");
         Add("17", "za výsluhu let");
         Add("18", "osobní");
         Add("19", "jiný důchod");
         Add("20", "důchod manželky");
         Add("21", "souběh vdovsk.důch.a část.inval.");
         Add("22", "souběh vdovsk.důch.a invalidního");
         Add("23", "souběh vdovsk.důch.a starobního");
         Add("24", "souběh vdovsk.důch.a za výsluhu");
         Add("25", "souběh vdovsk.důch.a sirotčího");
         Add("26", "souběh vdoveck.důch.a sirotčího");
         Add("29", "souběh vdovsk.důch.a jiného");
         Add("30", "vdovecký");
         Add("31", "zvýšení důch.pro bezmocnost");
      }
   }
}
