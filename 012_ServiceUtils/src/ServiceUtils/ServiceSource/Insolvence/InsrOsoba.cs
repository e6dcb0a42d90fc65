namespace ServiceUtils.ServiceSource.Insolvence
{
    using System;
    /// <summary>
    /// Ds. Insolvence osobních dat (rc)
    /// </summary>
    public struct InsrOsoba
    {
        /// <summary>
        /// Record is matched by the rc field; spisZnacka identifies the register case.
        /// </summary>
        public string rc;
        public string spisZnacka;
        public DateTime datumZmeny;
        public string stavKonkurzu;
        public string relevanceVysl;
        public string operace;
    }
}
