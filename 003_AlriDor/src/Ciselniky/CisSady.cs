namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Sady kodu pouzivane pri ukladani dat.
    /// </summary>
    public static class CisSady
    {
        /// <summary>Pouziti (info_blob.pouziti) dokumentu podle evidence, ke ktere patri.</summary>
        public enum EvidencniCislo : short
        {
            /// <summary>Dokument uchazece (u_dok_prijate.id_blob).</summary>
            Uchazec = 68,
        }
    }
}
