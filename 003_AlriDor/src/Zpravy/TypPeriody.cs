/*
 * Lists the repetition periods of a notification, from 0 for no repetition up to 8 for a year, as
 * a code-to-label map that can also carry one selected code in Hodnota. Ciselnik serves a new copy
 * of the map to data-bound controls.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AlriDor.Zpravy
{
    /// <summary>
    /// Typ periodicity notifikace
    /// </summary>
    [DataObject]
    public class TypPeriody : Dictionary<short, string>
    {
        public short Hodnota;

        public TypPeriody()
        {
            this.Add(0, "Bez opakování");
            this.Add(1, "Minuta");
            this.Add(2, "Hodina");
            this.Add(3, "Den");
            this.Add(4, "Týden");
            this.Add(5, "Měsíc");
            this.Add(6, "Čtvrtletí");
            this.Add(7, "Pololetí");
            this.Add(8, "Rok");
        }

        public TypPeriody(short typ)
            : this()
        {
            // Codes outside 0 to 8 fall back to 0, meaning no repetition, so new TypPeriody(9)
            // gives Hodnota 0.
            if (ContainsKey(typ))
            {
                Hodnota = typ;
            }
            else
            {
                Hodnota = 0;
            }
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik()
        {
            return new TypPeriody();
        }
    }
}
