namespace AlriDor.Sestavy
{
    /// <summary>Filtr zamcenych hodnoceni (hz_hod_hla.zamknuto): 0 = vse, 2 = jen nezamcena, jine = jen zamcena.</summary>
    public enum CisZamceno : short
    {
        Vse = 0,
        Ne = 2,
    }

    /// <summary>Typ mzdy pracovniho pomeru (typ_mzdy).</summary>
    public enum TypMzdy : short
    {
        Mesicni = 0,
        HodinovaCF = 7,
    }

    /// <summary>Cisla atributu pracovniho mista ctene v komplexni sestave.</summary>
    public enum Prac_misto_at_kody : short
    {
        Funkce = 5,
    }

    /// <summary>Pouziti radku info_blob (info_blob.pouziti).</summary>
    public enum InfoBlobPouziti : short
    {
        SlovniHodnoceni = 10,
    }

    /// <summary>Stav editace polozky hodnoceni (sta_edt): 1 sebehodnoceni, 2 hodnotitel dokoncil.</summary>
    public enum HodnPolEdt : short
    {
        HodnotitelDokoncil = 2,
    }
}
