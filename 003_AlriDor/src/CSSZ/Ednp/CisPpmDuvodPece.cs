/*
 * Holds the reason codes R, D, N and U with ZmenaTextu labels as DictionaryEntry items after a
 * leading empty entry, and Nazev returns a code's label as a string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZ.Ednp
{
    public static class CisPpmDuvodPece
    {
        public static List<DictionaryEntry> Seznam()
        {
            return new List<DictionaryEntry>{
                        new DictionaryEntry(string.Empty, string.Empty),
                        new DictionaryEntry("R", Obecne.ReadGlobalResource.ZmenaTextu("[%Rozhodnutí orgánu%]")),
                        new DictionaryEntry("D", Obecne.ReadGlobalResource.ZmenaTextu("[%Dohoda s matkou%]")),
                        new DictionaryEntry("N", Obecne.ReadGlobalResource.ZmenaTextu("[%Dlouhodobá nemoc matky%]")),
                        new DictionaryEntry("U", Obecne.ReadGlobalResource.ZmenaTextu("[%Úmrtí matky%]"))
                        };
        }

        public static string Nazev(string kod)
        {
            // Each key is cast back to string for the comparison. With no match, FirstOrDefault
            // yields a default DictionaryEntry whose Value is null, and the ?. operator turns that
            // into a null result instead of an exception.
            return Seznam().FirstOrDefault(kvp => (string)kvp.Key == kod).Value?.ToString();
        }
    }
}
