/*
 * Holds the one-letter codes O, P and U with their ZmenaTextu labels after a leading empty entry,
 * and Nazev maps a code back to its label.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZ.Ednp
{
    public static class CisOppDuvodOtcovske
    {
        public static List<KeyValuePair<string, string>> Seznam()
        {
            return new List<KeyValuePair<string, string>>{
                        new KeyValuePair<string, string>(string.Empty, string.Empty),
                        new KeyValuePair<string, string>("O", Obecne.ReadGlobalResource.ZmenaTextu("[%Otec dítěte%]")),
                        new KeyValuePair<string, string>("P", Obecne.ReadGlobalResource.ZmenaTextu("[%Převzetí dítěte do péče%]")),
                        new KeyValuePair<string, string>("U", Obecne.ReadGlobalResource.ZmenaTextu("[%Úmrtí dítěte%]"))
                        };
        }
        public static string Nazev(string kod)
        {
            // An unmatched code such as "X" returns null from the default pair, while "" returns
            // an empty string.
            return Seznam().FirstOrDefault(kvp => kvp.Key == kod).Value;
        }
    }
}
