/*
 * Maps short codes of bonus item types to display labels, and is itself the dictionary that
 * data-bound controls list. The parameterless constructor builds the full catalog. The string
 * constructor builds one named group, and for groups "0" and "1" it also checks the current user's
 * rights. The short constructor builds the full catalog and records the chosen code in Hodnota.
 * The static Ciselnik methods expose both builds as DataObject select methods. WhereInString turns
 * the keys of any instance into a comma-separated list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using AlriDor.Obecne;
using System.Linq;

namespace AlriDor.Premie
{
    /// <summary>
    /// Trida poskytujici typy polozek pro Premie. 
    /// Trida je navrzena jako typovy dictionary - pro pouziti v datove typove tride
    /// </summary>
    [DataObject]
    public class TypPolozkyPremie : Dictionary<short, string>
    {
        /// <summary>
        /// The selected code is set only by the short constructor, where it falls back to 0 when
        /// the code is not in the full catalog; in every other instance it keeps its default of 0.
        /// </summary>
        public short Hodnota;

        /// <summary>
        /// Vytvori novou instanci typu polozky a naplni ji standardnimi hodnotami(pouziva se pro seznamy KeyValue['id']
        /// Dostupne hodnoty jsou pevne dane
        /// </summary>
        public TypPolozkyPremie()
        {
            // Every label goes through ZmenaTextu with its [%...%] markers, so the displayed text
            // is resolved there. Add throws on a duplicate key, so any new code must not reuse an
            // existing one. Codes sit in bands (0–14, 100–115, 200–203, 300–302, 400–405), and
            // labels may repeat across keys, as 6 and 104 show.
            Add(0, ReadGlobalResource.ZmenaTextu("[%Rozpočet%]"));
            Add(1, ReadGlobalResource.ZmenaTextu("[%Převod zůstatku (-)%]"));
            Add(2, ReadGlobalResource.ZmenaTextu("[%Převod zůstatku%]"));
            Add(3, ReadGlobalResource.ZmenaTextu("[%Přesun (-)%]"));
            Add(4, ReadGlobalResource.ZmenaTextu("[%Přesun%]"));
            Add(6, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
            Add(10, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie V%]"));
            Add(12, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie A%]"));
            Add(14, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie K%]"));

            Add(100, ReadGlobalResource.ZmenaTextu("[%Prémie%]"));
            Add(101, ReadGlobalResource.ZmenaTextu("[%Mim. odměna%]"));
            Add(102, ReadGlobalResource.ZmenaTextu("[%Bonus%]"));
            Add(103, ReadGlobalResource.ZmenaTextu("[%Odm. projekt%]"));
            Add(104, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
            Add(105, ReadGlobalResource.ZmenaTextu("[%Čtvrtletní prémie%]"));
            Add(110, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie V%]"));
            Add(112, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie A%]"));
            Add(114, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie K%]"));
            Add(115, ReadGlobalResource.ZmenaTextu("[%RZP%]"));
            Add(200, ReadGlobalResource.ZmenaTextu("[%Základ%]"));
            Add(201, ReadGlobalResource.ZmenaTextu("[%Příplatek%]"));

            Add(202, ReadGlobalResource.ZmenaTextu("[%Náhrada dovolená%]"));
            Add(203, ReadGlobalResource.ZmenaTextu("[%Náhrada dnemoc%]"));

            Add(300, ReadGlobalResource.ZmenaTextu("[%Náhrady%]"));
            Add(301, ReadGlobalResource.ZmenaTextu("[%Nad 100%%]"));
            Add(302, ReadGlobalResource.ZmenaTextu("[%Zadrženo%]"));
            Add(400, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie syst.%]"));
            Add(401, ReadGlobalResource.ZmenaTextu("[%Dorovnání rozpočtu%]"));

            Add(402, ReadGlobalResource.ZmenaTextu("[%Nárok%]"));
            Add(403, ReadGlobalResource.ZmenaTextu("[%Dorovnání rozpočtu RZP%]"));
            Add(404, ReadGlobalResource.ZmenaTextu("[%Uvolnění zadržení při odchodu syst.%]"));

            Add(405, ReadGlobalResource.ZmenaTextu("[%Z toho zadrženo%]"));
        }

        /// <summary>
        /// Vytvori novou instanci typu polozky a naplni ji standardnimi hodnotami pro danou skupinu
        /// </summary>
        /// <param name="skupina">Standardni skupina pozadovanych hodnot(full); 0-rozpocet,1-premie,2-nahrady,3-typy zadrzeni,4-typy stordo(centra,zav),5-typy stordo(lekari),6-soucty systemove premie, 7 - pouziva se pro filtr</param>
        public TypPolozkyPremie(string skupina)
        {

            // A group with no matching case, such as "9" or null, adds nothing and leaves an empty
            // dictionary, whose WhereInString is an empty string.
            switch (skupina)
            {
                case "0":
                    // The desktop app skips the rights checks. On the web, code 0 needs right 198,
                    // while code 4 accepts either 197 or 198. For example, a web user who holds
                    // only right 197 gets just {4}.
                    if (Globals.IsDesktopApp() || Prava.PravaAkce.PristupPovolen(198))
                    {
                        Add(0, ReadGlobalResource.ZmenaTextu("[%Rozpočet%]"));
                    }

                    if (Globals.IsDesktopApp() || Prava.PravaAkce.PristupPovolen(197) || Prava.PravaAkce.PristupPovolen(198))
                    {
                        Add(4, ReadGlobalResource.ZmenaTextu("[%Přesun na jednotku%]"));
                    }
                    break;

                case "1":
                    // Rights are checked only for the customer GALTATIA. Any other customer gets
                    // this whole group with no rights check.
                    if (Globals.IsDesktopApp() || Prava.PravaAkce.PristupPovolen(197) || Prava.PravaAkce.PristupPovolen(198) || !Zakaznik.IsCurrent("GALTATIA"))
                    {
                        // In this group, 104, 110, 112 and 114 all share one label, whereas the
                        // full catalog gives 110, 112 and 114 the V, A and K suffixes.
                        Add(100, ReadGlobalResource.ZmenaTextu("[%Prémie%]"));
                        Add(101, ReadGlobalResource.ZmenaTextu("[%Mim. odměna%]"));
                        Add(102, ReadGlobalResource.ZmenaTextu("[%Bonus%]"));
                        Add(103, ReadGlobalResource.ZmenaTextu("[%Odm. projekt%]"));
                        Add(104, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
                        Add(110, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
                        Add(112, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
                        Add(114, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
                        Add(115, ReadGlobalResource.ZmenaTextu("[%RZP%]"));
                        Add(200, ReadGlobalResource.ZmenaTextu("[%Základ%]"));
                        Add(201, ReadGlobalResource.ZmenaTextu("[%Příplatek%]"));
                        Add(202, ReadGlobalResource.ZmenaTextu("[%Náhrada dovolená%]"));
                        Add(203, ReadGlobalResource.ZmenaTextu("[%Náhrada dnemoc%]"));

                        Add(400, ReadGlobalResource.ZmenaTextu("[%Za držené prémie syst.%]"));
                        Add(401, ReadGlobalResource.ZmenaTextu("[%Dorovnání rozpočtu%]"));

                        Add(402, ReadGlobalResource.ZmenaTextu("[%Nárok%]"));
                        Add(403, ReadGlobalResource.ZmenaTextu("[%Dorovnání rozpočtu RZP%]"));
                        Add(404, ReadGlobalResource.ZmenaTextu("[%Uvolnění zadržení při odchodu syst.%]"));
                    }
                    break;
                case "2":
                    // Group "2" has no rights check and holds only codes 101–103, which group "1"
                    // also contains.
                    Add(101, ReadGlobalResource.ZmenaTextu("[%Mim. odměna%]"));
                    Add(102, ReadGlobalResource.ZmenaTextu("[%Bonus%]"));
                    Add(103, ReadGlobalResource.ZmenaTextu("[%Odm. projekt%]"));
                    break;

                case "3":
                    // Group "3" combines codes from the 100, 200 and 300 bands, among them
                    // 300–302, which appear in no other group except the full catalog.
                    Add(200, ReadGlobalResource.ZmenaTextu("[%Základ%]"));
                    Add(100, ReadGlobalResource.ZmenaTextu("[%Prémie%]"));
                    Add(300, ReadGlobalResource.ZmenaTextu("[%Náhrady%]"));
                    Add(301, ReadGlobalResource.ZmenaTextu("[%Nad 100%%]"));
                    Add(302, ReadGlobalResource.ZmenaTextu("[%Zadrženo%]"));
                    break;

                case "4":
                    Add(100, ReadGlobalResource.ZmenaTextu("[%Prémie%]"));
                    Add(101, ReadGlobalResource.ZmenaTextu("[%Mim. odměna%]"));
                    Add(102, ReadGlobalResource.ZmenaTextu("[%Bonus%]"));
                    Add(103, ReadGlobalResource.ZmenaTextu("[%Odm. projekt%]"));
                    break;

                case "5":
                    // Group "5" holds the same two codes as group "0", with the same labels, but
                    // applies no desktop or rights check.
                    Add(0, ReadGlobalResource.ZmenaTextu("[%Rozpočet%]"));
                    Add(4, ReadGlobalResource.ZmenaTextu("[%Přesun na jednotku%]"));
                    break;

                case "6":
                    // Group "6" holds only the two system entries 400 and 404.
                    Add(400, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie syst.%]"));
                    Add(404, ReadGlobalResource.ZmenaTextu("[%Uvolnění zadržení při odchodu syst.%]"));

                    break;

                case "7":  //je urceno pro filtr
                    // The filter list is almost the full catalog, except that it leaves out 6, 10,
                    // 12, 14, 201, 300–302, 400, 402, 404 and 405.
                    Add(0, ReadGlobalResource.ZmenaTextu("[%Rozpočet%]"));
                    Add(1, ReadGlobalResource.ZmenaTextu("[%Převod zůstatku (-)%]"));
                    Add(2, ReadGlobalResource.ZmenaTextu("[%Převod zůstatku%]"));
                    Add(3, ReadGlobalResource.ZmenaTextu("[%Přesun (-)%]"));
                    Add(4, ReadGlobalResource.ZmenaTextu("[%Přesun%]"));

                    Add(100, ReadGlobalResource.ZmenaTextu("[%Prémie%]"));
                    Add(101, ReadGlobalResource.ZmenaTextu("[%Mim. odměna%]"));
                    Add(102, ReadGlobalResource.ZmenaTextu("[%Bonus%]"));
                    Add(103, ReadGlobalResource.ZmenaTextu("[%Odm. projekt%]"));
                    Add(104, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
                    Add(105, ReadGlobalResource.ZmenaTextu("[%Čtvrtletní prémie%]"));
                    Add(110, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie V%]"));
                    Add(112, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie A%]"));
                    Add(114, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie K%]"));
                    Add(115, ReadGlobalResource.ZmenaTextu("[%RZP%]"));
                    Add(200, ReadGlobalResource.ZmenaTextu("[%Základ%]"));

                    Add(202, ReadGlobalResource.ZmenaTextu("[%Náhrada dovolená%]"));
                    Add(203, ReadGlobalResource.ZmenaTextu("[%Náhrada dnemoc%]"));

                    Add(401, ReadGlobalResource.ZmenaTextu("[%Dorovnání rozpočtu%]"));
                    Add(403, ReadGlobalResource.ZmenaTextu("[%Dorovnání rozpočtu RZP%]"));
                    break;

                case "8":
                    // Group "8" uses the low codes 6, 10, 12 and 14, which carry the same labels
                    // as 104, 110, 112 and 114 in the full catalog.
                    Add(6, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie%]"));
                    Add(10, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie V%]"));
                    Add(12, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie A%]"));
                    Add(14, ReadGlobalResource.ZmenaTextu("[%Zadržené prémie K%]"));
                    break;
            }
        }

        /// <summary>
        /// Vytvori novou instanci typu polozky a naplni ji standardnimi hodnotami a nastavi Hodnotu=typ
        /// Pokud typ neni platna polozka - zvoli Hodnotu=0
        /// </summary>
        /// <param name="typ">typ polozky</param>
        public TypPolozkyPremie(short typ) : this()
        {
            // For example, typ 105 gives Hodnota 105, while typ 5 is not in the catalog and gives
            // 0. Since 0 is also a real code, Hodnota 0 cannot tell an unknown input apart from an
            // explicit choice of 0.
            if (ContainsKey(typ))
            {
                Hodnota = typ;
            }
            else
            {
                Hodnota = 0;
            }
        }

        /// <summary>
        /// Ciselnik hodnot typu polozek
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik()
        {
            // Each call builds a new full catalog, so the labels are resolved again every time.
            return new TypPolozkyPremie();
        }
        /// <summary>
        /// Ciselnik hodnot typu polozek
        /// </summary>
        /// <param name="skupina">Skupina pro DataObject</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik(string skupina)
        {
            // For groups "0" and "1", rights are evaluated against the current user at the moment
            // of the call.
            return new TypPolozkyPremie(skupina);
        }

        /// <summary>
        /// Vrati IN list pro nacteni vsech polozek
        /// </summary>
        public string WhereInString
        {
            // The keys are numeric, so they need no quoting and are joined by commas without
            // spaces; for example, group "5" yields "0,4".
            get { return string.Join(",", Keys.Select(k => k.ToString())); }
        }
    }
}
