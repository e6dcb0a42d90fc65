namespace AlriDor.Prava
{
    /// <summary>
    /// Rights checked by name: the ids of the actions that PravaAkce registers.
    /// </summary>
    public static class TypAkceReadOnly
    {
        /// <summary>"Zaměstnanec;Požadavky;Zobrazení stránky": working with requests, starting a request's process.</summary>
        public const int OperaceProcesu = 80;
    }
}
