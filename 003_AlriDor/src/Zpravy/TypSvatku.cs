/*
 * Code-to-label map of how a notification treats days: 0 regardless, 1 working days, 2 non-working
 * days. The constructor that takes a code stores it in Hodnota, or 0 when the code is not listed.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AlriDor.Zpravy
{
    [DataObject]
    public class TypSvatku : Dictionary<short, string>
    {
        public short Hodnota;

        public TypSvatku()
        {
            this.Add(0, "Bez oohledu");
            this.Add(1, "Pracovní dny");
            this.Add(2, "Nepracovní dny");
        }

        public TypSvatku(short typ)
            : this()
        {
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
            return new TypSvatku();
        }
    }
}
