namespace AlriDor.Ciselniky
{
    /// <summary>
    /// Typ kalendáře pracovního poměru (typ_kal); hodnota je číslo typu.
    /// </summary>
    public enum KalendarRozvrhy : short
    {
        c01_BeznyKalendar = 1,
        c02_BKomplMzdaSvatek = 2,
        c03_RozpisPohyblivaModifikace = 3,
        c04_RozpisPevnaModifikace = 4,
        c05_TydenniRozvrh = 5,
        c06_BeznyKalendarNeni = 6,
        c07_CyklickyRozvrh = 7,
        c08_KontaPracDoby = 8,
        c09_IndividualniKalendar = 9
    }

    /// <summary>
    /// Pevné rozvrhy směn běžného kalendáře (1 až 4).
    /// </summary>
    public enum TypRozvrhu : short
    {
        Jednosmenny = 1,
        DvouSmenny = 2,
        TriSmenny = 3,
        Nepretrzity = 4
    }

    /// <summary>
    /// Odkud se u zákazníka berou zakázky.
    /// </summary>
    public enum ZDROJ_ZAKAZEK
    {
        NESPECIFIKOVANO,
        CIS_ZAKAZKY,
        VYR_ZAKAZKY_ALA_JALRALIX,
        VYR_ZAKAZKY_ALA_BONATRA
    }
}
