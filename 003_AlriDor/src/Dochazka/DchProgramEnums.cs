namespace AlriDor.Dochazka
{
    /// <summary>
    /// Settings of attendance processing (ParametryDochazky, models of working time, D4). Values read
    /// from numbers (nar_svat, gen_odpr_doby, VariantaGenOdprDoby) keep the numbers given here.
    /// </summary>
    public enum AutomatickeGenerovaniOdprDobyVariantaEnum
    {
        Neaplikovat = 0,
        PoUjeti = 1,
        IgnorovatRealnePruchody = 2,
    }

    /// <summary>
    /// The first member (the default) counts the differences of the whole month.
    /// </summary>
    public enum CELOMES_ROZDILY { Ano, KPredchozimuDni, KAktualnimuDni }

    public enum CoSHodinamiNadFond { Zpracovavat, OriznoutHodinyNadFond, JenEvidovat, PonechanoWindows }

    /// <summary>
    /// Kind of a row of the clean attendance statement; stored by name in dch_cisty_vykaz.prizn.
    /// </summary>
    public enum DchCistyVykazTyp
    {
        nespecifikovano, odpracovano, odprinter, prestavka, absence, prescas, prescas_zak, narizeny_prescas, nadcas,
        zakladprescasu, pplacenyprescas, podpoledni, pnocni, psobota, pnedele, pvikend, psvatek, pohotovost,
        pohotovostRozsirena, nahradniVolno, nahradaZaSvatek, stravenky, rizikoR3, preruseniPrace,
    }

    public enum DIM_CISELNIK { Nevyuzivat, CisZakazek, CisProjektu }

    /// <summary>
    /// The wage parameter dopl_presc by its letter ("n" reads as "a").
    /// </summary>
    public enum DoplPrescEnum { a, d, z }

    public enum DRUHY_PULDEN_FLOATING { Ne = 0, JenPokudZacatekSpadaDoIntervaluDruhehoPulDne = 1, Kdykoliv = 2 }

    /// <summary>
    /// Identifications of attendance codes (dch_kody.ident).
    /// </summary>
    public enum DchKodIdent : short { Odchod = 3, Prichod = 7, Preruseni = 13 }

    public enum MEZISMENNE_VOLNO_TYDENNI { OKNO_PO_MINUTACH, OD_KONCE_VYKAZU, TYDEN_OD_KONCE_VYKAZU }

    /// <summary>
    /// Entitlement to the holiday-work bonus, dch_modely.nar_svat; with no entitlement the holiday is
    /// not recognised (NeRozpoznavat, the name D4 uses for Nic).
    /// </summary>
    public enum NarokZaPraciVeSvatek
    {
        Nic = 0,
        NeRozpoznavat = Nic,
        Ano = 1,
        PrevadetANaKonciVyrObdobiProplacet = 2,
        PrevadetProplacetAPoStanovenchMesicichProplacet = 3,
    }

    /// <summary>
    /// Calendar kinds of prac_pom.typ_kal as D4 views them: 6 (no regular calendar) takes the shifts from the
    /// terminal passes alone.
    /// </summary>
    public enum NahledKalendarnich { Ryze_terminal = 6 }

    public enum NvKontrolaCerpaniType { Neaplikovat, VyssiSazbouPrescasu, VsechnyPrescasy }

    public enum PrenasetOdpracDobuType { ne, ano, jen_dohody, podle_dch_polozky }

    /// <summary>
    /// Output column a code's time counts into (dch_kody.promenna, by name).
    /// </summary>
    public enum ParVystupSloupec { nespecifikovano, prac }

    public enum PrescasyMimoPlanSmenuType { Neaplikovat, MimoSmenu, JenVikend }

    /// <summary>
    /// Which processing asks for the overtime calculation.
    /// </summary>
    public enum PrescasyZdrojVolani { Zpracovani, Uzaverka, Rozdeleni, KontrolaNV }

    public enum PrestavkyRucniUrceniGenerovani { NENASTAVENO, GENEROVAT, NEGENEROVAT }

    public enum PrevodPrescasuDostupnostEnum { Nespecifikovano, Dostupny, DocasneNedostupny, TrvaleNedostupny }

    /// <summary>
    /// To which day a shift across midnight belongs.
    /// </summary>
    public enum PRISL_SMENY_TYP { DEN_PODLE_POCATKU_SMENY, DEN_PODLE_KONCE_SMENY, KAZDY_DEN_ZVLAST, DEN_PODLE_POLOVINY_SMENY, PŘELOM_O2 }

    /// <summary>
    /// Parameter FloatingPulden1, by name or number; 0 is off.
    /// </summary>
    public enum PRVNI_PULDEN_FLOATING { Ne = 0, NejpoZdejiKZacatkuSmeny = 1 }
}
