/*
 * Maps the superior-relation codes 0 (none), 1 (superiors) and 2 (direct superiors) to labels and
 * can record one code in Hodnota, which falls back to 0 for an unlisted code. Ciselnik exposes the
 * map as a data-source Select method.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AlriDor.Zpravy
{
    [DataObject]
    public class VztahNadrizenosti : Dictionary<short, string>
    {
        public short Hodnota;

        public VztahNadrizenosti()
        {
            this.Add(0, "Bez vztahu");
            this.Add(1, "Nadřízení");
            this.Add(2, "Přímí nadřízení");
        }

        public VztahNadrizenosti(short vztah)
            : this()
        {
            if (ContainsKey(vztah))
            {
                Hodnota = vztah;
            }
            else
            {
                Hodnota = 0;
            }
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik()
        {
            return new VztahNadrizenosti();
        }
    }
}
