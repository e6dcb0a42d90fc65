namespace AlriDor.PracovniMista
{
    /// <summary>
    /// Cisla atributu (vlastnosti) pracovniho mista s pevnym vyznamem (atributy.cis_atributu).
    /// </summary>
    public enum PracovniMistoVlastnost_kod_typu : short
    {
        Stredisko = 1,
        Profese = 2,
        PozadovaneVzdelani = 15,
        MistoVykonuPrace = 53,
        StrMisto = 57,
        Lokalita = 81,
    }

    /// <summary>
    /// Dalsi atributy pracovniho mista ctene v sestavach obsazenosti mist.
    /// </summary>
    public enum DalsiAtributyPM : short
    {
        STR = 1,
        Pozadavky = 4,
        PracKateg = 6,
        Vedouci = 60,
        VzdelaniJaz = 63,
    }
}
