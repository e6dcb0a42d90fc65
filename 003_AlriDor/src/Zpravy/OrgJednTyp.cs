/*
 * Maps the organisation-unit type codes 0, 1 and 2 to labels and keeps one chosen code in Hodnota.
 * Ciselnik returns a fresh map for data binding.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AlriDor.Zpravy
{
    [DataObject]
    public class OrgJednTyp : Dictionary<short, string>
    {
        public short Hodnota;

        public OrgJednTyp()
        {
            this.Add(0, "Default");
            this.Add(1, "Osobní číslo");
            this.Add(2, "Pracovní místo");
        }

        public OrgJednTyp(short oj)
            : this()
        {
            // An unlisted code falls back to 2, so new OrgJednTyp(5) gives Hodnota 2.
            if (ContainsKey(oj))
            {
                Hodnota = oj;
            }
            else
            {
                Hodnota = 2;
            }
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik()
        {
            return new OrgJednTyp();
        }
    }
}
