namespace ServiceUtils
{
    /// <summary>
    /// Members take the values 0, 1 and 2 in declaration order, so reordering them changes any
    /// stored or compared value.
    /// </summary>
    public enum ExportItemStav
    {
        Pridat,
        Aktualizovat,
        Smazat
    }
}
