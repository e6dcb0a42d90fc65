namespace AlriDor
{
    /// <summary>
    /// Použití (info_blob.pouziti) souborů agend ukládaných do INFO_BLOB.
    /// </summary>
    public enum FormatAgendaBlob : short
    {
        /// <summary>Certifikát kurzu iTutor, soubor průkazu (prukazy.id_blob).</summary>
        ITutorCertifikat = 37,
    }
}
