/*
 * Maps each target-address code from 0 to 4 to its display label and can hold one selected code in
 * Hodnota. The static Ciselnik method returns the same map for data-bound controls.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AlriDor.Zpravy
{
    [DataObject]
    public class CilAdresy : Dictionary<short, string>
    {
        public short Hodnota;

        public CilAdresy()
        {
            this.Add(0, "Portál");
            this.Add(1, "E-mail");
            this.Add(2, "Telefon");
            this.Add(3, "Disk");
            this.Add(4, "Ftp");
        }

        public CilAdresy(short cil)
            : this()
        {
            // An unlisted code falls back to 0, so new CilAdresy(7) leaves Hodnota at 0.
            if (ContainsKey(cil))
            {
                Hodnota = cil;
            }
            else
            {
                Hodnota = 0;
            }
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Dictionary<short, string> Ciselnik()
        {
            return new CilAdresy();
        }
    }
}
