/*
 * Declares enums only, with no logic. Most take implicit values counted from 0 in declaration
 * order, so moving a member renumbers the ones after it. Explicit values appear only in
 * ObsahHodnotyPTEnum's aliases, TypNotifikacePT, TypMzdyEnum and MzdokodyPTEnum.
 */
namespace AlriDor.ZakSpec.OdmenyJalritor
{

    public enum CilImportuEnum
    {
        PorizovaniOdmen,
        PremTabulka,
    }

    /// <summary>
    /// The mixed-case names are aliases: Castka equals CASTKA (0), Hodiny HODINY (1), Prescasy
    /// PROCENTO (2), Slovo TEXT (3) and Datum DATE (4). Enum.Parse accepts either name, but
    /// ToString on a shared value may return either one, so compare values rather than names.
    /// </summary>
    public enum ObsahHodnotyPTEnum
    {
        CASTKA,
        HODINY,
        PROCENTO,
        TEXT,
        DATE,
        DATETIME,
        GARANCE,
        BUDGET_ID,
        BUDGET_GUID,
        Castka = CASTKA,
        Hodiny = HODINY,
        Prescasy = PROCENTO,
        Slovo = TEXT,
        Datum = DATE,
    }

    public enum ReferencniPolozkaEnum
    {
        Empty,
        CisloPM,
        OsCislo,
    }

    public enum SecondHeaderEnum
    {
        osoh,
        priplatky,
        aktivita,
        premieks,
        premieic,
        odmenysobota,
        mimorodmena,
        garance,
        regionalnimanagerkoupelnovychstudii,
        premieis,
        premieoz,
        premievo,
        produktoveodd,
        projektoveodd,
        premieror,
    }

    public enum StatEnumPT
    {
        BOTH,
        CZ,
        SK,
    }

    public enum TypHodnotyZapisMzdyPTEnum
    {
        NESPECIFIKOVANO_ASI_CHYBA,
        CASTKA,
        SAZBA,
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member.
    /// </summary>
    public enum TypNotifikacePT
    {
        IMPORT = 1,
        INICIALIZACE = 2,
        UPOZORNENI = 3,
        ZMENASTAVU = 4,
    }

    public enum TypPolozkyEnum
    {
        NESPECIFIKOVANO,
        SUMACNI,
        EDITOVATELNA,
        IMPORTOVANA,
        NATAZENOZMEZD,
        POZNAMKA,
        Zname,
        Cast,
        Prescas,
        Pracsit,
        Hodiny,
    }

    public enum UsporadaniDatEnum
    {
        SloupceAOsCisloBData,
        AOsCisloBFData,
        SortimentIC,
        PremiovaTabulka,
        SloupceAOsCisloBDataCduvod,
        Pojistky,
        KM,
        AOsCisloBEData,
        OZPREMIE,
        VOPREMIE,
    }

    public enum VlastnostLevelSetting
    {
        APP,
        PPM,
        BOTH,
        DEFAULT,
    }

    /// <remarks/>
    public enum pt_s_porizovani_zdroj
    {

        /// <remarks/>
        import,

        /// <remarks/>
        rucne,
        /// <summary>
        /// Portal gets the value 2, after import at 0 and rucne at 1.
        /// </summary>
        Portal,
    }

    /// <summary>
    /// Úroveň řádku v logu importu; hodnota je počet odsazení.
    /// </summary>
    public enum LogTyp
    {
        /// <summary>
        /// Adresar is 0, FilePath 1 and Radek 2, so a Radek line is indented twice.
        /// </summary>
        Adresar,
        FilePath,
        Radek,
    }

    /// <summary>
    /// Typ mzdy poměru (prac_pom.typ_mzdy).
    /// </summary>
    public enum TypMzdyEnum
    {
        mesicni = 0,
        casovka = 1,
    }

    /// <summary>
    /// Mzdové kódy, pod kterými se položky šablon zapisují do mezd.
    /// </summary>
    public enum MzdokodyPTEnum
    {
        OSOHFINAL = 175,
        GARANCEDOPOCET = 340,
    }
}
