/*
 * Plain data holder for a TypUseku value, two DateTime values and an optional integer code.
 */
using System;

namespace AlriDor.Pozadavky
{
    public class UsekCesty
    {
        public TypUseku typUseku { get; set; }
        public DateTime zacatek { get; set; }
        public DateTime konec { get; set; }
        /// <summary>
        /// Nullable, so null means no code is set.
        /// </summary>
        public Int32? dchKod { get; set; }
    }
}
