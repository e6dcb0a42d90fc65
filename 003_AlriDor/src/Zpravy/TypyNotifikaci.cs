/*
 * Builds the list of notification types at run time by reflection rather than from a fixed table.
 * Every type in the Zdroje assembly whose name starts with Notif_ is instantiated and contributes
 * its Typ and NazevTypu. Hodnota falls back to 0 for a code no class provides.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;

namespace AlriDor.Zpravy
{
    [DataObject]
    public class TypyNotifikaci : Dictionary<short, string>
    {
        public short Hodnota;

        public TypyNotifikaci()
        {
            foreach (Type type in Assembly.Load("Zdroje").GetTypes().Select(n => n).Distinct().Where(n => n.Name != null && n.Name.StartsWith("Notif_")))
            {
                // Each such class needs a public parameterless constructor and must derive from
                // Notif. Two classes with the same Typ make Add throw. Nabizet is not consulted
                // here.
                Notif n = (Notif)type.GetConstructor(new Type[]{}).Invoke(new object[]{});
                this.Add(n.Typ, n.NazevTypu);
            }
        }

        public TypyNotifikaci(short typ)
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
            return new TypyNotifikaci();
        }
    }
}
