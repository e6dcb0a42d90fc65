using AlriDor.Data;

namespace AlriDor.Prenosy.ISoSS
{
   public static class ExtensionMethods
   {
      /// <summary>
      /// The quotes are included so the value can be placed directly into SQL text.
      /// </summary>
      private const string _VALUE_RSZ = "'RSZ'";
      private const string _VALUE_EOSM = "'EOSM'";

      /// <summary>
      /// Any other module gives an empty string, which leaves a gap in the INSERT statement built
      /// from it.
      /// </summary>
      public static string ToDbValue(this Modul modul)
      {
         string result = "";
         switch (modul)
         {
            case Modul.RSZ:
               result = _VALUE_RSZ;
               break;
            case Modul.EOSM:
               result = _VALUE_EOSM;
               break;
         }
         return result;
      }
   }
}
