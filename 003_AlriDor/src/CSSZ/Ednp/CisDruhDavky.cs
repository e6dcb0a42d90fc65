/*
 * Pairs four benefit-type string codes with labels run through ZmenaTextu, after a leading empty
 * code with an empty label, and Nazev finds a label by exact code.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZ.Ednp
{
    public static class CisDruhDavky
    {
        public static List<KeyValuePair<string, string>> Seznam()
        {
            return new List<KeyValuePair<string, string>>{
                        new KeyValuePair<string, string>(string.Empty, string.Empty),
                        new KeyValuePair<string, string>("OSE", Obecne.ReadGlobalResource.ZmenaTextu("[%Ošetřování%]")),
                        new KeyValuePair<string, string>("DLO", Obecne.ReadGlobalResource.ZmenaTextu("[%Dlohodobé ošetřování%]")),
                        new KeyValuePair<string, string>("OPP", Obecne.ReadGlobalResource.ZmenaTextu("[%Otcovská%]")),
                        new KeyValuePair<string, string>("PPM", Obecne.ReadGlobalResource.ZmenaTextu("[%Mateřská%]"))
                        };
        }

        public static string Nazev(string kod)
        {
            // Key comparison is ordinal and case-sensitive, so "ose" or null finds no entry and
            // yields null, while an empty string yields the empty label.
            return Seznam().FirstOrDefault(kvp => kvp.Key == kod).Value;
        }
    }
}
