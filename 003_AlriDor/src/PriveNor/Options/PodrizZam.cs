/*
 * Numeric option "PodrizZam" with allowed values 1 and 2. Its Podrizeni method reads a
 * person-number option and an optional relation-number option, builds an OSC_POMER from them and
 * passes it to StrukturaOrganizace.Podrizeni.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class PodrizZam : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                return new List<object> { 1, 2 };
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.Number;
            }
        }

        public override bool IsListOfValues
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "PodrizZam";
            }
        }

        /// <summary>
        /// Throws OptionException when the OsCislo value is missing, or when aIsCisloPom is true
        /// and the CisloPom value is missing. Otherwise a missing CisloPom is passed on as null.
        /// </summary>
        public List<Funkce.OSC_POMER> Podrizeni(Option aOsCislo, Option aCisloPom, bool aIsCisloPom, int aVztahPodriz)
        {
            decimal? lOsCislo = aOsCislo?.GetValue<decimal>();

            if (lOsCislo == null)
            {
                throw new OptionException("OsCislo", "Není zadána hodnota");
            }

            int? lCisloPom = aCisloPom?.GetValue<int>();

            if (aIsCisloPom && lCisloPom == null)
            {
                throw new OptionException("CisloPom", "Není zadána hodnota");
            }

            var lStruktura = new Obecne.StrukturaOrganizace();

            var lOscPomer = new Funkce.OSC_POMER()
            {
                Os_cislo = lOsCislo.Value,
                Cislo_pom = (short?)lCisloPom
            };

            // aVztahPodriz 1 passes true; any other value, including 2, passes false.
            return lStruktura.Podrizeni(lOscPomer, aVztahPodriz == 1, null);
        }
    }
}
