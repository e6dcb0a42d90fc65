namespace AlriDor.CSSZKomunikace.Submissions
{
    /// <summary>
    /// Row template of a form value (item number and value) for DataTableExtensions.ToList: the
    /// reading of jmhz_udaje in RegZec2027 names it, and its members carry the columns' names.
    /// </summary>
    public class an<T1, T2>
    {
        public T1 cis_polozky { get; set; }
        public T2 hodnota { get; set; }

        public an() { }

        public an(T1 cis_polozky, T2 hodnota)
        {
            this.cis_polozky = cis_polozky;
            this.hodnota = hodnota;
        }
    }
}
