namespace AlriDor.Funkce
{
    using System;
    using System.Dynamic;

    /// <summary>
    /// Employment relationship; null vystup means it has not ended.
    /// </summary>
    public struct prac_pomer
    {
        public decimal os_cislo;
        public short cislo_pom;
        public string druh_nazev;
        public string naz_mist;
        public DateTime? nastup;
        public DateTime? vystup;
    }

    /// <summary>
    /// Leave balances, mostly in hours with parallel Dny fields in days.
    /// </summary>
    public struct StrDovolena
    {
        public decimal NarokZakonny;
        public decimal NarokLetos;
        public decimal NarokMin;

        /// <summary>
        /// nárok převedený z minulého roku, ve dnech
        /// </summary>
        public decimal NarokMinDny;
        /// <summary>
        /// Entitlement carried from the year before last.
        /// </summary>
        public decimal NarokPredmin;
        public decimal NarokCelkem;
        public decimal Cerpana;
        /// <summary>
        /// Čerpání dovolené, vyjádřené v dnech.
        /// </summary>
        public decimal CerpanaDny;
        public decimal CerpanaAktualne;
        public decimal CerpanaAktualneDny;
        public decimal CerpanaCelkem;
        public decimal CerpanaCelkemDny;
        public decimal Kracena;
        public decimal Dodatkova;
        public decimal Zbyvajici;
        public decimal ZbyvajiciZMinObdobi;
        public decimal NarokCelorocni;
        /// <summary>
        /// Zůstatek dovolené toho roku se vyjadřuje v hodinách, protože jde o výpočet
        /// nevyčerpané dovolené od minulého, ke konci roku, tzv. 'aktualizace dovolené'.
        /// </summary>
        public decimal Zustatek;
        public decimal ZustatekDny;
        /// <summary>
        /// Dov21 fields are text for display, the others numeric.
        /// </summary>
        public string ExtDov;
        public string Dov21Hod;
        public decimal Dov21TPD;
        public int OdpracDnyAkt;
        public int NeodpracDnyAkt;
        public string Dov21Letos;
        public string Dov21MinRok;
        public string Dov21Celkem;
        public string Dov21Cerpana;
        public string Dov21Kracena;
        public string Dov21Zbyvajici;
        public string Dov21Popis;
        public decimal Dov21NarokKonst;
        public decimal Dov21NarokNavys;
        public decimal Dov21NarokLetos;
        public decimal Dov21ZustMinZam;
        public decimal Dov21DodatkovaRiziko;
        public decimal Dov21DodatkovaPodzem;
        public decimal Dov21DodatkovaTropy;
    }
}
