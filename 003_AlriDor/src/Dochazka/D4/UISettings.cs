/*
 * Plain set of flags for which optional parts of the D4 attendance UI are shown or enabled. Each
 * flag stays false until a caller sets it.
 */
using System;
using System.Web;

namespace AlriDor.Dochazka.D4
{
    public class UISettings
    {
        public Boolean RozdeleniPrescasuVisible { get; set; }

        public Boolean RozdeleniSvatkuVisible { get; set; }

        public Boolean NarizenyPrescasVisible { get; set; }

        public Boolean NarizenyPrescasRozsirenyVisible { get; set; }

        public Boolean RizikoPorizovaniEnabled { get; set; }

        public Boolean ZobrazCelyNazevKodu { get; set; }

        public Boolean PoznamkyEnabled { get; set; }
        public Boolean PohotovostiRozsireneVisible { get; set; }
        public Boolean StravnePelberexVisible { get; set; }
        public UISettings() { }

    }


}
