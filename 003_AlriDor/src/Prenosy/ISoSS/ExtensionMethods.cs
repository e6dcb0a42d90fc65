/*
 * Builds SQL literal text for the statements assembled in ISoSS_Transfer. A Modul becomes a quoted
 * code, and strings and nullable numbers go to SqlPrikaz's converters, so callers can chain them
 * inline while building an INSERT.
 */
using AlriDor.Data;

namespace AlriDor.Prenosy.ISoSS
{
   public static class ExtensionMethods
   {
      private const string _VALUE_RSZ = "'RSZ'";
      private const string _VALUE_EOSM = "'EOSM'";

      /// <summary>
      /// Only RSZ and EOSM are mapped. Any other Modul value yields an empty string, which leaves
      /// nothing between the commas at that spot of the statement.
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

      /// <summary>
      /// ISoSS_Transfer writes its SQL values in extension form; these hand on to SqlPrikaz.
      /// </summary>
      public static string StringToDbString(this string hodnota) { return SqlPrikaz.StringToDbString(hodnota); }

      public static string IntToDbString(this int? cislo) { return SqlPrikaz.IntToDbString(cislo); }

      public static string ShortToDbString(this short? cislo) { return SqlPrikaz.ShortToDbString(cislo); }
   }
}
