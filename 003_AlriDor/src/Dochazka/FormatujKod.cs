namespace AlriDor.Dochazka
{
    /// <summary>
    /// Attendance codes given as text (terminal settings).
    /// </summary>
    public static class FormatujKod
    {
        /// <summary>
        /// Is the code one of worked time (ident 4 to 7)? An empty or non-numeric code is not.
        /// </summary>
        public static bool OdpracovaneProElektro(string kod)
        {
            int k;
            return int.TryParse(kod, out k) && new ParametryDochazky().IsKodPrac(k);
        }
    }
}
