namespace AlriDor.Data
{
    /// <summary>
    /// Application-wide codes.
    /// </summary>
    public static class Aplikace
    {
        /// <summary>
        /// info_blob usage (pouziti) of scanned documents per module: business-trip expense scans
        /// are stored under 49 (slc_nahrady.blobid1, blobid2).
        /// </summary>
        public enum InfoBlobyScannedModul
        {
            SluzCesty = 49,
        }
    }
}
