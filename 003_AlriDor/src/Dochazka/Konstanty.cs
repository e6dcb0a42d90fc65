namespace AlriDor.Dochazka
{
    /// <summary>
    /// Fixed values of attendance processing.
    /// </summary>
    public static class Konstanty
    {
        /// <summary>
        /// Identifications of attendance codes (dch_kody.ident, ident2, ident3).
        /// </summary>
        public enum DchKod_Identifikatory : short
        {
            PrestavkaSfera = 2,
        }
    }
}
