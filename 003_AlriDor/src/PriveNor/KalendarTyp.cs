namespace AlriDor.PriveNor
{
    /// <summary>
    /// Typy kalendáře pracovního poměru (prac_pom.typ_kal, viz CisPracRozvrh), podle kterých se řídí zápis pracovního
    /// poměru: kalendáře s denními směnami (týdenní a cyklický rozvrh, individuální kalendář) a individuální kalendáře
    /// plánované na webu (typ 8 a 9, číslo kalendáře z indiv_kal).
    /// </summary>
    public enum KalendarTyp : short
    {
        /// <summary>Kalendář s využitím týdenního rozvrhu.</summary>
        TPracInDen = 5,
        /// <summary>Kalendář s využitím cyklického rozvrhu.</summary>
        TStrojirenstvi = 7,
        /// <summary>Individuální kalendář s denními směnami.</summary>
        IndividualniDenni = 9,
        /// <summary>Individuální kalendář z webu (typ 8).</summary>
        IndividualniWeb_OnlyHPP = 8,
        /// <summary>Individuální kalendář z webu (typ 9).</summary>
        IndividualniWeb_All = 9,
    }
}
