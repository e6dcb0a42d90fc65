using System;
using System.Collections.Generic;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Months of a year written as a list of months and ranges, e.g. "1-6, 9, 11-12".
    /// </summary>
    public class MesiceRozsah
    {
        private readonly HashSet<int> _mesice = new HashSet<int>();

        public MesiceRozsah(string rozsah)
        {
            foreach (string cast in (rozsah ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] meze = cast.Split('-');
                if (!int.TryParse(meze[0], out int od)) continue;
                int doo = od;
                if (meze.Length > 1 && !int.TryParse(meze[1], out doo)) continue;
                for (int m = Math.Max(od, 1); m <= Math.Min(doo, 12); m++) _mesice.Add(m);
            }
        }

        /// <summary>Počet různých měsíců 1 až 12 v rozsahu.</summary>
        public int PocetMesicu()
        {
            return _mesice.Count;
        }
    }
}
