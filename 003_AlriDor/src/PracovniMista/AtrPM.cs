namespace AlriDor.PracovniMista
{
    /// <summary>
    /// Numbers of work-position attributes (prac_mist_atrib.cis_atributu) for PracMisto.AtributPM.
    /// </summary>
    public static class AtrPM
    {
        /// <summary>
        /// Cost centre (středisko) of the work position.
        /// </summary>
        public const int StrediskoPM = 1;
    }
}
