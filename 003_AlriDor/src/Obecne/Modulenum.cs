namespace AlriDor.Obecne
{
    /// <summary>
    /// Akce práv modulů, které se ověřují přes PravaAkce.PristupPovolen.
    /// </summary>
    public enum Modulenum
    {
        jalritor_zobrazitinfoikonucoudelat = 582,
    }
}
