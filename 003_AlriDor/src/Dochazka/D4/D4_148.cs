namespace AlriDor.Dochazka.D4
{
    using System;
    using System.Collections.Generic;
    using Itenso.TimePeriod;
    using Funkce;
    using System.Diagnostics;
    using System.Web.Configuration;
    using AlriDor.Dokument;
    /// <summary>
    /// Contract of one attendance evaluation for an employee and period; Rekapitulace is filled
    /// only after Process or ResetDataAndResults.
    /// </summary>
    public interface IDochazkaD4
    {
        decimal OsCislo { get; }
        short CisloPom { get; }
        StrZam Zamestnanec { get; }
        DateTime Obdobi { get; }
        DateTime DatOd { get; }
        DateTime DatDo { get; }
        List<SmenaPlanovana> Smeny { get; set; }
        DataPoDnech DataPoDnech { get; }
        /// <summary>
        /// e.g. MinMax skupiny hodin navíc, varianta hodin na řádku/hrubá atd.
        /// </summary>
        PrescasySettingD4 PrescasySetting { get; }
        PriplatkyVikendoveSettingD4 PriplatkyVikendoveSettings { get; set; }
        PriplatekSvatekSettingD4 PriplatekSvatekSettings { get; set; }
        PrtlSvatkySumaD4Res SvatkySumy { get; }
        PrtlPrescasySumaD4Res PrescasySumy { get; }
        /// <summary>
        /// Vnitřní reprezentace toho, co najdeme ve skupině 'Rekapitulace'.
        /// Naplní se až po metodě Process (nebo ResetDataAndResults).
        /// </summary>
        List<DchRekapitulaceItem> Rekapitulace { get; }
        /// <summary>
        /// Nesčítá se, běžné hodnoty pro konkrétní den.
        /// </summary>
        List<DchRekapitulacePriplItem> RekapitulacePriplatku { get; }
        DchZpracovani DchZpracovaniMinMes { get; }
        /// <summary>
        /// Kódy dle dochazkovych kódů pro vyhodnocení hodin navíc, prémie a příplatků
        /// </summary>
        List<DchKod> DchKody { get; set; }
        /// <summary>
        /// Přepočet upravuje hodiny navíc (nadfond a prescas) na 
        /// vykázané hodiny v čistém výkazu.
        /// Pokud false, pak se upravují hodiny navíc vzhledem 
        /// k limitu (jak prémie).
        /// </summary>
        bool PrepocetPrescasuACistehoVykazu { get; set; }
        /// <summary>
        /// Loads parameters and employee data; the two flags select daily summing and calculation.
        /// </summary>
        void LoadParametrsZamData(bool denni_sumace, bool vypocet);
        void Prepare();

        /// <summary>
        /// Returns one summary per day of the evaluated range.
        /// </summary>
        List<Str_dch_den_suma> GetDenniSumy();
        void GetAndSaveMeziVypocty();
        void GetAndSaveZpracovani();
        bool IsLORVARIX_DALLETOR { get; }
        bool IsLORVARIX_HOLDING { get; }
        bool IsLORVARIX_FACILITY { get; }
        bool IsLORVARIX_INDUSTRY { get; }
    }

    internal enum StravnePelberexTypSmenyD4
    {
        Ranni = 0,
        Odpoledni = 1,
        Nocni = 2,
        BezSmeny = 3
    }

    /// <summary>
    /// Explicit int base and numbers because these identifiers may be stored with manual day
    /// entries.
    /// </summary>
    public enum DchDenRucneIdentD4 : int
    {
        Neinicializovano = 0,

        Riziko = 1,

        StravnePelberexSR = 2,
        StravnePelberexOB = 3,
        StravnePelberexSO = 4,
        StravnePelberexSN = 5

    }

    /// <summary>
    /// Values 2 and 5 are unused; keep the gaps so stored numbers still map to the same kind.
    /// </summary>
    public enum HodinyNavicTyp
    {
        Nespecifikovano = 0,
        /// <summary>
        /// přesčas
        /// </summary>
        Prescas = 1,
        /// <summary>
        /// práce ve svátek
        /// </summary>
        PraceVeSvatek = 3,
        /// <summary>
        /// nařízený přesčas
        /// </summary>
        PrescasNarizeny = 4,
        /// <summary>
        /// mimořádná odměna místo přesčasu
        /// </summary>
        MimoradnaOdmenaMistoPrescasu = 6,
    }

    public enum TypPrestavky
    {
        NonSpecified = 0,
        Interval = 1,
        PresnyCas = 2,
    }

    public enum TypStravnehoEnum
    {
        Neinicializovano = 0,
        Stravenky = 1,
        FinancniPrispevek = 2
    }

    public enum ZadaneIGenerovanePrestavkyEnum
    {
        Neaplikovat = 0,
        DoplnovatZadanouNaPlnouDelku = 1,
    }

    /// <summary>
    /// Zero is the default, so an unset value assigns holiday hours by calendar day.
    /// </summary>
    public enum PriplatekSvatekVariantaPrirazovaniKeDni
    {
        CelyVykazPodleKalendarnihoDne = 0,
        CelyVykazPodleKonceSmeny = 1,
        PodleDneSkutecnehoSpusteniVykazu = 2,
    }
}
