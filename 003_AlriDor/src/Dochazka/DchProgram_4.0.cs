namespace AlriDor.Dochazka
{
    using System;
    using Itenso.TimePeriod;

    /// <summary>
    /// One day's attendance totals for one employment relationship; time quantities are in whole
    /// minutes, as the zkr_ members state for themselves.
    /// </summary>
    public struct Str_dch_den_suma
    {
        public DateTime datum;
        public decimal os_cislo;
        public short cislo_pom;
        public int fond;
        public bool svatek;
        public int odprac;
        public int odpoledni;
        public int nocni;
        public int absence;
        public int prestavky;
        public int pohotovost;
        public int pohotovostRozsirene;
        public int rozdil;
        public int saldo;
        public int prescas;
        /// <summary>
        /// Meal voucher and meal allowance fields are nullable so that zero can be told apart from
        /// not evaluated.
        /// </summary>
        public int? stravenky;
        public decimal? stravenkyCastka;
        public int? stravne_sr;
        public int? stravne_ob;
        public int? stravne_so;
        public int? stravne_sn;
        public int? id_poz;
        /// <summary>
        /// Planned shift span; a default TimeRange here means no plan was attached.
        /// </summary>
        public TimeRange pl_smena; // planovany rozsah prace
        public TimeRange vyk_smena; // vykazovany rozsah prace
        /// <summary>
        /// Vykázáno (ponechán suffix zkr_) - Plán na základě délky dne MINUTES
        /// </summary>
        public int? zkr_vykazano;
        /// <summary>
        /// Rozdíl (ponechán suffix zkr_) - Plán na základě délky dne MINUTES
        /// </summary>
        public int? zkr_rozdil;
        /// <summary>
        /// Nadfond (ponechán suffix zkr_) - Plán na základě délky dne MINUTES
        /// </summary>
        public int? zkr_nad_fond;
        public int? zkr_prescas;
        public DateTime obdobi;
        public int HC;
    }

    /// <summary>
    /// The numeric values may be stored in settings, so existing members must keep their numbers.
    /// </summary>
    public enum SumaPrescasuEnum
    {
        nespecifikovano = 0,
        vse = 1,
        vybrano = 2,
        zbyvajici = 3,
        podledatavzniku = 4,
        jenaktobdobi = 5,
        podlelimitu = 6,
        nic = 7
    }

    /// <summary>
    /// Zero marks an uninitialised record rather than a real kind of entry.
    /// </summary>
    public enum TypDchZaznamu
    {
        NESPECIFIKOVANO_ASI_CHYBA = 0,
        ABSENCE = 1,
        NAHRADNI_VOLNO = 2,
        NAHRADNI_VOLNO_NARIZENY = 3,
        ODPRAC_DOBA = 4,
        POHOTOVOST = 5,
        PrestavkaZadana = 6,
        PRERUSENI_PRACE = 7,
        // Names under which D4 reads the same kinds.
        Neurceno = NESPECIFIKOVANO_ASI_CHYBA, NEDEFINOVANO = NESPECIFIKOVANO_ASI_CHYBA, Absence = ABSENCE, NV = NAHRADNI_VOLNO,
        NEMOC_VYR_L = NAHRADNI_VOLNO, NVN = NAHRADNI_VOLNO_NARIZENY, NEMOC_VYR_N = NAHRADNI_VOLNO_NARIZENY, Prac = ODPRAC_DOBA,
        Pohotovost = POHOTOVOST, Prest = PrestavkaZadana, PrerusPrace = PRERUSENI_PRACE,
    }

    /// <summary>
    /// Zero is treated as an unset value, so valid settings start at one.
    /// </summary>
    public enum TypPrimyZapisOdmeny
    {
        NESPECIFIKOVANO_ASI_CHYBA = 0,
        ANO = 1,
        NE = 2,
        JEN_SCHVALENA_DOCHAZKA = 3,
    }

    public enum UPRAVA_HODIN_TYP_OPERACE
    {
        Neuvedeno = 0,
        Zaokrouhlovani = 1,
    }

    /// <summary>
    /// Zero marks a missing setting; a new variant needs a new number, not a reuse of zero.
    /// </summary>
    public enum VypocetNadFondHodinEnum
    {
        NENASTAVENO_ASI_CHYBA = 0,
        STANDARD = 1,
        SKUT_FOND_ROVNA_SE_ZAK_FOND = 2,
    }

    public enum VypocetNadFondHodinZkraceneUvazky
    {
        NENASTAVENO_ASI_CHYBA = 0,
        MESICNE = 1,
        ZKRACENE_UVAZKY_TYDENNE = 2,
        // Names under which D4 reads the same settings (parameter ZkraceneUvazky).
        ZKUTECNENY_UVAZEK = ZKRACENE_UVAZKY_TYDENNE, ZAKLADNI_UVAZEK = MESICNE,
    }

    public enum WORKFLOW_DOCHAZKA
    {
        Nevyuzivat = 0,
        JenProEvidenci = 1,
        VsichniVcetneMimoEvicence = 2,
    }

    public enum ZPUSOB_PRENOSU_DOCHAZKY
    {
        Nespecifikovano = 0,
        ZapisDchSumace = 1,
        ZapisDchSumaceVyrobak = 2,
    }

    /// <summary>
    /// Values are not contiguous (31 sits between 3 and 4, 7 is unused), so members must never be
    /// renumbered or ordered by value.
    /// </summary>
    public enum ZpusobZpracPrescasu
    {
        Orezavat = 0,
        VyberHodinZbytekPrevest = 1,
        VyberHodinZbytekZahod = 2,
        VsePrescas = 3,
        VsePrescasDoplnZMinulaPrevodZapornych = 31,
        VsePrevest = 4,
        PrevadetVyberemAnaKonciVOproplacet = 5,
        PrevadetVyberemProplaceNaKonciVOZahodit = 6,
        PrevadetZakladVAktMesVyberemAPoStanMesicichPropl = 8,
        ProplaceniAPrevodPodleLimituNeplacenych = 9,
        /// <summary>
        /// V této hodnotě se zpracování přesčasů vůbec neprovádí.
        /// </summary>
        BezPrescasu = 10,
        // Names under which D4 reads the same settings.
        Zadny = BezPrescasu, NEPOUZIVAT = BezPrescasu, ZbytekPrevest = VyberHodinZbytekPrevest,
    }
}
