/*
 * Builds a fixed code list that pairs the integers 0 to 29 with relationship labels, and looks up
 * a label by its code. Each label text is passed through Obecne.ReadGlobalResource.ZmenaTextu.
 * Code 0 maps to an empty string, which gives the list a blank first entry. Nazev rebuilds the
 * whole list through Seznam on every call instead of keeping a copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZ.Ednp
{
    public static class CisDloSpolecnaKodVztah
    {
        /// <summary>
        /// Returns a new list on every call, in ascending key order with each key once, so a caller
        /// may change it without affecting later calls. Each call also runs ZmenaTextu again for
        /// all 29 non-empty labels.
        /// </summary>
        public static List<KeyValuePair<int, string>> Seznam()
        {
            return new List<KeyValuePair<int, string>>{
                        new KeyValuePair<int, string>(0, string.Empty),
                        new KeyValuePair<int, string>(1, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka%]")),
                        new KeyValuePair<int, string>(2, Obecne.ReadGlobalResource.ZmenaTextu("[%Otec/matka%]")),
                        new KeyValuePair<int, string>(3, Obecne.ReadGlobalResource.ZmenaTextu("[%Syn/dcera%]")),
                        new KeyValuePair<int, string>(4, Obecne.ReadGlobalResource.ZmenaTextu("[%Bratr/sestra%]")),
                        new KeyValuePair<int, string>(5, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka bratra/sestry%]")),
                        new KeyValuePair<int, string>(6, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka bratra/sestry%]")),
                        new KeyValuePair<int, string>(7, Obecne.ReadGlobalResource.ZmenaTextu("[%Prarodič%]")),
                        new KeyValuePair<int, string>(8, Obecne.ReadGlobalResource.ZmenaTextu("[%Vnuk/vnučka%]")),
                        new KeyValuePair<int, string>(9, Obecne.ReadGlobalResource.ZmenaTextu("[%Tchán/tchyně%]")),
                        new KeyValuePair<int, string>(10, Obecne.ReadGlobalResource.ZmenaTextu("[%Zeť/snacha%]")),
                        new KeyValuePair<int, string>(11, Obecne.ReadGlobalResource.ZmenaTextu("[%Synovec/neteř%]")),
                        new KeyValuePair<int, string>(12, Obecne.ReadGlobalResource.ZmenaTextu("[%Strýc/teta%]")),
                        new KeyValuePair<int, string>(13, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka otce/matky%]")),
                        new KeyValuePair<int, string>(14, Obecne.ReadGlobalResource.ZmenaTextu("[%Registrovaný partner/ka syna/dcery%]")),
                        new KeyValuePair<int, string>(15, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka prarodiče%]")),
                        new KeyValuePair<int, string>(16, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka vnuka/vnučky%]")),
                        new KeyValuePair<int, string>(17, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka tchána/tchýně%]")),
                        new KeyValuePair<int, string>(18, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka synovce/neteře%]")),
                        new KeyValuePair<int, string>(19, Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka, registrovaný partner/ka strýce/tety%]")),
                        new KeyValuePair<int, string>(20, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka otce/matky%]")),
                        new KeyValuePair<int, string>(21, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka syna/dcery%]")),
                        new KeyValuePair<int, string>(22, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka prarodiče %]")),
                        new KeyValuePair<int, string>(23, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka vnuka/vnučky%]")),
                        new KeyValuePair<int, string>(24, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka tchána/tchýně%]")),
                        new KeyValuePair<int, string>(25, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka synovce/neteře%]")),
                        new KeyValuePair<int, string>(26, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka strýce/tety%]")),
                        new KeyValuePair<int, string>(27, Obecne.ReadGlobalResource.ZmenaTextu("[%Druh/družka ošetřované osoby%]")),
                        new KeyValuePair<int, string>(28, Obecne.ReadGlobalResource.ZmenaTextu("[%Jiná fyzická osoba žijící s ošetřovanou osobou v domácnosti%]")),
                        new KeyValuePair<int, string>(29, Obecne.ReadGlobalResource.ZmenaTextu("[%Jiný vztah%]"))

            };
        }

        /// <summary>
        /// This is a linear search over a freshly built list, so one lookup costs a full rebuild
        /// plus at most 30 key comparisons.
        /// </summary>
        public static string Nazev(int kod)
        {
            // When no key matches, FirstOrDefault on KeyValuePair<int, string> returns a default
            // pair whose Value is null. So Nazev(30) or Nazev(-1) gives null, while Nazev(0) gives
            // an empty string. A caller that must tell an unknown code from the blank entry has to
            // check for null rather than for emptiness.
            return Seznam().FirstOrDefault(kvp => kvp.Key == kod).Value;
        }
    }
}
