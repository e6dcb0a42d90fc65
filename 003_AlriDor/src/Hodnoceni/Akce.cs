namespace AlriDor.Hodnoceni
{
    /// <summary>
    /// Rights (PravaAkce ids) checked by the evaluation code.
    /// </summary>
    public enum Akce
    {
        /// <summary>"Odemknutí mimo termín" under "PIS;Hodnocení" (98).</summary>
        Odemknout_hodnoceni_mimo_termin = 236,
    }
}
