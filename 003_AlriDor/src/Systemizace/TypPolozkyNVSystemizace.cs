namespace AlriDor.Systemizace
{
    /// <summary>
    /// Typ položky systemizace (systemizace.typ_polozky) v uzlu stromu.
    /// </summary>
    public enum TypPolozkyNVSystemizace : short
    {
        /// <summary>Pracovní místo.</summary>
        Misto = 1,
    }
}
