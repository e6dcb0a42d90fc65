using System;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Řádek součtů docházky za období (dch_sumace).
    /// </summary>
    public struct StrDchSumace
    {
        public decimal Os_cislo;
        public short Cislo_pom;
        public string Prac_str;
        public int Kod;
        public int Vyr_kod;
        public decimal? Castka;
        public DateTime? Dat_od;
        public DateTime? Dat_do;
        public decimal? Dny;
        public decimal? Hodiny;
        public DateTime Datum;
        public string C_pole1;
        public string C_pole2;
    }

    /// <summary>
    /// Jeden záznam dne v kalendáři docházky: kód a doba (text hh:mm) nebo hodiny.
    /// </summary>
    public struct StrKalendarDen
    {
        public int Kod;
        public decimal Hodiny;
        public string Doba;
    }

    /// <summary>
    /// Den plánovacího kalendáře.
    /// </summary>
    public struct StrPlanovaciKalendar
    {
        public DateTime Datum;
        public bool PracDen;
        public bool Svatek;
        public bool NepracSvatek;
    }

    /// <summary>
    /// Řádek evidence přesčasů (vznik, převod, uplatnění).
    /// </summary>
    public struct StrPrescasy
    {
        public decimal Os_cislo;
        public short Cislo_pom;
        public DateTime Datum_vzniku;
        public DateTime Obd_vzniku;
        public DateTime? Dat_uplatneni;
        public DateTime? Prev_do_obd;
        public string Prac_str;
        public int Odkud;
        public decimal Hodiny;
        public int Co;
    }

    /// <summary>
    /// Zkušební záznam pro měření rychlosti přenosu.
    /// </summary>
    public struct StrPokus
    {
        public int i_cislo1;
        public int i_cislo2;
        public decimal dc_cislo3;
        public decimal dc_cislo4;
        public decimal dc_cislo5;
        public decimal dc_cislo6;
        public DateTime ld_datum1;
        public DateTime ld_datum2;
        public string s_text1;
        public string s_text2;
        public string s_text3;
        public string s_text4;
    }

    /// <summary>
    /// Pořizovaný záznam docházky dne (časy od, do a doba v hodinách a minutách).
    /// </summary>
    public struct StrPorizeniZazn
    {
        public string Id;
        public decimal Os_cislo;
        public short Cislo_pom;
        public DateTime Den;
        public int Kod;
        public string Prac_str;
        public string C_pole1;
        public string C_pole2;
        public decimal? Castka;
        public decimal? Sazba;
        public int? Hod_od;
        public int? Min_od;
        public int? Hod_do;
        public int? Min_do;
        public int? Hod_doba;
        public int? Min_doba;
        public DateTime? Cas_od;
        public DateTime? Cas_do;
        public DateTime? Cas_doba;
    }

    /// <summary>
    /// Parametry přestávek (minuty): indikace, interval a délka první a další přestávky.
    /// </summary>
    public struct StrParamPrestavky
    {
        public string Indikace;
        public short Interval;
        public short Delka;
        public short Interval1;
        public short Delka1;
    }
}
