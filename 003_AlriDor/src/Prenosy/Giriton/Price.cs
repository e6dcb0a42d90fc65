namespace AlriDor.Prenosy.Giriton
{
    /// <summary>
    /// Částka s měnou
    /// </summary>
    public class Price
    {
        /// <summary>
        /// Left at sum 0 and currency null when the worker has no hourly rate.
        /// </summary>
        public decimal sum { get; set; }
        public string currency { get; set; }
    }
}
