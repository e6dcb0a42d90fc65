namespace ServiceUtils
{
    /// <summary>
    /// Members take the values 0 to 4 in declaration order, so reordering them changes any
    /// stored or compared value.
    /// </summary>
    public enum ExportItemStav
    {
        Pridat,
        Aktualizovat,
        Smazat,
        Nic,
        Akceptovat
    }
}
