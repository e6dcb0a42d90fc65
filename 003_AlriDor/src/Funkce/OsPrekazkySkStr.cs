using System.Web;

namespace AlriDor.Funkce
{
    /// <summary>
    /// One row of the OsPrekazkySk result; the property names must match the column names used by
    /// ToList.
    /// </summary>
    public class OsPrekazkySkStr
    {
        public int kod { get; set; }
        /// <summary>
        /// Nárok v letošním roce
        /// </summary>
        public decimal narok_dny { get; set; }
        /// <summary>
        /// Nullable here while the other amounts are not; the calculation always fills it, with 0
        /// when the load is unknown.
        /// </summary>
        public decimal? narok_hod { get; set; }
        public decimal cerpano_min_hod { get; set; }
        public decimal cerpano_akt_hod { get; set; }
        /// <summary>
        /// Zůstatek hodin z letošního roku
        /// </summary>
        public decimal zustatek_hod { get; set; }
        /// <summary>
        /// Počet zbývajících dní (zaokrouhluje se na 1 desetinné místo)
        /// </summary>
        public decimal zustatek_dny { get; set; }
        /// <summary>
        /// Sumární úvazek (týdenní)
        /// </summary>
        public decimal hod_uvazek { get; set; }
        public decimal pozadavky_schvaleno { get; set; }
        public decimal pozadavky_zazadano { get; set; }
    }
}
