/*
 * Maps the codes PL, MA, RP, SDO, SO, TCH and JIN, which have two or three letters, to ZmenaTextu
 * labels after a leading empty code, and resolves a code to its label through Nazev.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.CSSZ.Ednp
{
    public static class CisOseVztahkOsetrovane
    {
        /// <summary>
        /// Entries keep the order written here, with the empty entry first. The list is rebuilt and
        /// every label is resolved again on each call.
        /// </summary>
        public static List<KeyValuePair<string, string>> Seznam()
        {
            return new List<KeyValuePair<string, string>>{
                        new KeyValuePair<string, string>(string.Empty, string.Empty),
                        new KeyValuePair<string, string>("PL", Obecne.ReadGlobalResource.ZmenaTextu("[%Příbuzný v linii přímé (otec, matka, syn, dcera, prarodič, vnuk, vnučka)%]")),
                        new KeyValuePair<string, string>("MA", Obecne.ReadGlobalResource.ZmenaTextu("[%Manžel/ka pojištěnce%]")),
                        new KeyValuePair<string, string>("RP", Obecne.ReadGlobalResource.ZmenaTextu("[%Registrovaný/á partner/partnerka%]")),
                        new KeyValuePair<string, string>("SDO", Obecne.ReadGlobalResource.ZmenaTextu("[%Jiné fyzické osoby ve společné domácnosti%]")),
                        new KeyValuePair<string, string>("SO", Obecne.ReadGlobalResource.ZmenaTextu("[%Sourozenec pojištěnce (bratr, sestra)%]")),
                        new KeyValuePair<string, string>("TCH", Obecne.ReadGlobalResource.ZmenaTextu("[%Rodič manžela/manželky nebo registrovaného partnera/partnerky (tchán, tchýně)%]")),
                        new KeyValuePair<string, string>("JIN", Obecne.ReadGlobalResource.ZmenaTextu("[%Jiný vztah%]"))
                        };
        }

        public static string Nazev(string kod)
        {
            // The comparison uses the whole string, so Nazev("SO") and Nazev("SDO") find separate
            // entries. A code that is not in the list, such as "TC" or "so", returns null.
            return Seznam().FirstOrDefault(kvp => kvp.Key == kod).Value;
        }
    }
}
