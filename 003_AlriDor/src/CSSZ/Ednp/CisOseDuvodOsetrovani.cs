/*
 * Lists the one-letter codes O, K, Z and J with labels translated through ZmenaTextu, after a
 * leading empty code. Seznam builds a fresh list on each call and Nazev searches it.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZ.Ednp
{
    public static class CisOseDuvodOsetrovani
    {
        public static List<KeyValuePair<string, string>> Seznam()
        {
            return new List<KeyValuePair<string, string>>{
                        new KeyValuePair<string, string>(string.Empty, string.Empty),
                        new KeyValuePair<string, string>("O", Obecne.ReadGlobalResource.ZmenaTextu("[%Ošetřování%]")),
                        new KeyValuePair<string, string>("K", Obecne.ReadGlobalResource.ZmenaTextu("[%Karanténa%]")),
                        new KeyValuePair<string, string>("Z", Obecne.ReadGlobalResource.ZmenaTextu("[%Zařízení uzavřeno%]")),
                        new KeyValuePair<string, string>("J", Obecne.ReadGlobalResource.ZmenaTextu("[%Jiná pečující osoba onemocněla%]"))
                        };
        }

        public static string Nazev(string kod)
        {
            // Matching is exact and case-sensitive: Nazev("K") returns the translated label, while
            // Nazev("k") and Nazev(null) return null.
            return Seznam().FirstOrDefault(kvp => kvp.Key == kod).Value;
        }
    }
}
