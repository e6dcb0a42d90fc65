namespace AlriDor.Systemizace
{
    /// <summary>Typ polozky systemizace (systemizace.typ_polozky).</summary>
    public enum enTypPolozkyPS : short
    {
        PracPoz = 1,
        PracStrom = 4,
        /// <summary>Zamestnanec na miste; jen uzel stromu v pameti, v tabulce se neuklada.</summary>
        Zamestananec = 5,
    }

    /// <summary>Verze systemizace podniku (systemiz_podnik.navrh): 0 = platna (ostra), jinak navrh.</summary>
    public enum enVerzeSystemizacePod : short
    {
        Ostrá = 0,
    }

    /// <summary>Systemovy typ pracovniho mista (prac_mist.systemovy_typ).</summary>
    public enum enTypPracMista : short
    {
        NeNazvaneMisto = 2,
        NazvaneMisto = 3,
    }

    /// <summary>Strom systemizace (system_stromy.zakladni).</summary>
    public enum enStromPM : short
    {
        Zakladni = 1,
    }

    /// <summary>Typ polozky v seznamu podrizenych mist (StrPracMisto.Typ).</summary>
    public enum enPodrizMisto
    {
        PraMisto = 1,
    }
}
