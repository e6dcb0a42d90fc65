/*
 * Declares the data carriers and enums shared by the request workflow. Str_pozadavek groups a
 * request's header, body and process state. Other types describe phases and states of a workflow
 * definition, deputies, absences, planned leave rows and a generic table row. The types hold no
 * behaviour. In AdresatZdrojVolani, PozadavekTyp, TypKodu and ZpusobZadaniEnum the unspecified
 * member is not zero, so a default-initialised field of those types holds a real member.
 * IPozadavek is the only contract here.
 */
namespace AlriDor.Pozadavky
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using AlriDor.Funkce;
    using AlriDor.Dokument;
    using System.Collections.Concurrent;
    using AlriDor.Prava;

    /// <summary>
    /// vyridit_do, obdobi and datum are not nullable, so they always hold a value,
    /// DateTime.MinValue when never set; datum_od and datum_do may be null. pul_den is a string
    /// here but a bool? in Str_cas_pozadavky.
    /// </summary>
    public struct Str_workfl_body
    {
        public int id;
        public int id_poz;
        public int verze;
        public DateTime? datum_od;
        public DateTime? datum_do;
        public string pul_den;
        public int doba;
        public int id_vazba;
        public string tabulka;
        public DateTime vyridit_do;
        public DateTime obdobi;
        public int b_druh;
        public Decimal b_castka;
        public string b_dodavatel;
        public string b_objednavka;
        public DateTime datum;
        public decimal zapsal;
    }

    /// <summary>
    /// Only Os_cislo, Cislo_pom, Kod, C_dokladu, Datum and Id_poz are non-nullable; every other
    /// numeric or date field may be null and must be checked before use.
    /// </summary>
    public struct str_absence
    {
        public decimal Os_cislo;
        public short Cislo_pom;
        public short Kod;
        public int C_dokladu;
        public DateTime? Dat_od;
        public DateTime? Dat_do;
        public decimal? Dny;
        public decimal? Hodiny;
        public decimal? Hodiny_posl;
        public decimal? Hrub_prum;
        public decimal? Vypoc_prum;
        public string Zpet_propl;
        public DateTime Datum;
        public decimal? Dny2;
        public string Zdroj;
        public string Uzivatel;
        public int Id_poz;
    }

    /// <summary>
    /// Every value field, including stare and nove, is a string, so values of any column type
    /// travel here as text.
    /// </summary>
    public struct str_archiv
    {
        public decimal os_cislo;
        public string tabulka;
        public string sloupec;
        public string stare;
        public string nove;
        public string uzivatel;
    }

    /// <summary>
    /// Struktura pro zastupce
    /// </summary>
    public struct Str_zastup
    {
        public int id;
        public int? id_prac_mista;
        public int? id_prac_mista_zastupce;
        /// <summary>
        /// zastupovany is a decimal? while zastupce is a plain decimal, so only zastupovany can be
        /// absent.
        /// </summary>
        public decimal? zastupovany;
        public decimal zastupce;
        public DateTime cas_od;
        /// <summary>
        /// cas_do may be null, cas_od may not.
        /// </summary>
        public DateTime? cas_do;
        public int? role_id;
        public string uziti;
        public int? poradi;
        public string indik;
        public string oznam;
        public string role;
        public bool potl_delegaci;
        public string as_ulohy;
        /// <summary>
        /// A three-state flag: null is distinct from false.
        /// </summary>
        public bool? as_all_zastupy;
        public bool dynamicky;
    }

    /// <summary>
    /// Rozpracovano has no explicit value and follows Notifikace as 2.
    /// </summary>
    public enum ASPozadavkyUloha
    {
        LimitCas = 0,
        Notifikace = 1,
        Rozpracovano,
    }

    /// <summary>
    /// Nespecifikovano is 2, not 0, so an unassigned value reads as OnKrokProcesu; Testovaci takes
    /// the next value, 4.
    /// </summary>
    public enum AdresatZdrojVolani
    {
        OnKrokProcesu = 0,
        UpominaciNotifikace = 1,
        Nespecifikovano = 2,
        VSeminariPoznamka = 3,
        Testovaci,
    }

    /// <summary>
    /// Keeps the inputs of an addressee lookup (adr, ao_vydavatel, id_os) together with the
    /// resulting Adresat list and a DateTime in time. The struct is internal, so only this assembly
    /// sees it, and copies share the same result list.
    /// </summary>
    internal struct AdresatiCachedResult
    {
        public Str_workfl_adresat adr;
        public Funkce.OSC_POMER ao_vydavatel;
        public int? id_os;
        public List<Adresat> result;
        public DateTime time;
    }

    /// <summary>
    /// Zero is ChybnyStav, so an unassigned value reads as that state rather than either real kind.
    /// </summary>
    public enum DochazkaUzavrenaTypEnum
    {
        ChybnyStav = 0,
        ProPozadavkyNaNepritomnost = 1,
        UzavrenyPozadavekNaDochazku = 2,
    }

    public enum ExpiraceDatumSpec
    {
        Datum = 0,
        ObdobiMzdove = 1,
        ObdobiKalendarni = 2,
    }

    /// <summary>
    /// OsCisloPR and CisloPomPR return nullable values, so callers must handle a request that
    /// yields no number; ReferencniDatumProcesu always returns a DateTime.
    /// </summary>
    public interface IPozadavek
    {
        DateTime ReferencniDatumProcesu();
        decimal? OsCisloPR();
        short? CisloPomPR();
    }

    public enum InitParam
    {
        None = 0,
        Stavy = 1,
        IdPravaProhlizeni = 2,
    }

    public enum NabizetPredchoziResiteleKVraceniTypEnum
    {
        Nespecifikovano = 0,
        PopisFaze = 1,
        PopisStavu = 2,
    }

    /// <summary>
    /// Members carry implicit values from 0 (dovol) upward in declaration order, so
    /// nespecifikovano, the last of the 72, is 71. Inserting or reordering members renumbers every
    /// later one, which matters wherever the numeric value is stored or compared.
    /// </summary>
    public enum PozadavekTyp
    {
        dovol,
        sluzc,
        dochazka,
        nahrv,
        skol,
        zmosudaju,
        odmeny,
        benefit,
        absence,
        overovani,
        konflikt,
        stabs,
        plandovol,
        relev,
        nastupzam,
        zmppv,
        dobanaproj,
        premie,
        premiegum,
        premiefo,
        vydaje,
        dokument,
        pracmisto,
        zmuctu,
        danprohl,
        zroczuct,
        odmenysl,
        odmenysl1,
        odmenysl2,
        odmenysl3,
        odmenysl4,
        odmenysl5,
        katvzdel,
        podpis,
        vozidlo,
        preprava,
        prevdov,
        annual,
        budget,
        zalozskol,
        predpisy,
        pujcvuz,
        odmenypt,
        rozphod,
        zadostdnp,
        dokument1,
        dokument2,
        dokument3,
        dokument4,
        dokument5,
        dokument6,
        dokument7,
        dokument8,
        dokument9,
        dokument10,
        zavazek,
        zavazek1,
        zavazek2,
        zavazek3,
        zavazek4,
        zavazek5,
        pomucky,
        pomucky1,
        pomucky2,
        pomucky3,
        pomucky4,
        pomucky5,
        lekprohl,
        onboard,
        offboard,
        dlouzapvoz,
        nespecifikovano,
    }

    /// <summary>
    /// Zero is AktualniDatum, so an unset setting selects that member.
    /// </summary>
    public enum ReferencniDatumProcesuSettingEnum
    {
        AktualniDatum = 0,
        ObdobiVPozadavkuPrvniDen = 1,
        ObdobiVPozadavkuPosledniDen = 2,
        DatumZalozeniPozadavku = 3,
        DatumOd = 4,
    }

    public struct StrOverovani
    {
        public DateTime datum;
        public int IdPozadavku;
    }

    public struct StrPolozkaVisible
    {
        public string Nazev;
        public bool Visible;
        public string DataSourceId;
    }

    public struct StrProjektManager
    {
        public decimal? Manager;
        public string Projekt;
    }

    /// <summary>
    /// datum_od and datum_do always hold a value here, while pul_den, doba, kod, min_od and min_do
    /// are nullable.
    /// </summary>
    public struct Str_cas_pozadavky
    {
        public int id_poz;
        public string typ;
        public DateTime datum_od;
        public DateTime datum_do;
        public bool? pul_den;
        public int? doba;
        public int? kod;
        public int? min_od;
        public int? min_do;
    }

    public struct Str_plandov
    {
        public DateTime Den;
        public string Prizn;
        public decimal? Hodiny;
    }

    public struct Str_plandov_full
    {
        public decimal OsCislo;
        public short Cislo_pom;
        public int PozId;
        public DateTime Den;
        public string Prizn;
        public string Stav;
        public string SysStav;
        public string StavPopis;
        public string Jmeno;
        public string Prijmeni;
    }

    /// <summary>
    /// Only wraps a list; a default instance has Zamci set to null, not to an empty list.
    /// </summary>
    public struct Str_porizovak_zam
    {
        public List<Str_porizovak> Zamci;
    }

    /// <summary>
    /// Hlavicka and TeloPozadavku are structs, so assigning a Str_pozadavek copies them by value;
    /// the reference-type fields inside them are not duplicated.
    /// </summary>
    public struct Str_pozadavek
    {
        public Str_workfl_hl Hlavicka;
        public Str_workfl_body TeloPozadavku;
        public Str_workfl_proc ProcesStav;
    }

    public struct Str_workfl_UI
    {
        public string PageName;
        public string ControlName;
        public string PropertyName;
        public string Value;
    }

    /// <summary>
    /// A Key/Value pair; Str_workfl_stavy keeps a list of these in email_pozn, and Serializable
    /// lets runtime binary serialization accept the type.
    /// </summary>
    [Serializable]
    public struct Str_workfl_email_pozn
    {
        public string Key;
        public string Value;
    }

    /// <summary>
    /// One phase of a workflow, keyed by id_master and faze. The four ui_ lists hold Str_workfl_UI
    /// entries, each naming a page, control, property and value. Copying the struct shares the
    /// lists and the sablona array.
    /// </summary>
    [Serializable]
    public struct Str_workfl_faze
    {
        public int id_master;
        public int faze;
        public string popis;
        public int? id_sablony;
        public byte[] sablona;
        public List<Str_workfl_UI> ui_adresat;
        public List<Str_workfl_UI> ui_spravce;
        public List<Str_workfl_UI> ui_ostatni;
        public List<Str_workfl_UI> ui_vydavat;
    }

    /// <summary>
    /// cislo_pom, last_notif, id_os and id_nadriz are nullable; id_poz, os_cislo, id_master and
    /// storno always hold a value.
    /// </summary>
    [Serializable]
    public struct Str_workfl_hl
    {
        public int id_poz;
        public decimal os_cislo;
        public short? cislo_pom;
        public string typ;
        public string agenda;
        public int id_master;
        public DateTime? last_notif;
        public int? id_os;
        public string url;
        public bool storno;
        public int? id_nadriz;
        public string IdS;
    }

    public struct Str_workfl_master
    {
        public int IdMaster;
        public string Typ;
        public string KodOS;
        public string Nazev;
    }

    public struct Str_workfl_spolecne
    {
        public int NotifStartHodBeforeExpirace;
        public int NotivIntervalHod;
        public bool AutUzavirani;
    }

    /// <summary>
    /// One state of a workflow definition, tied to a phase through id_master and faze. next_faze is
    /// nullable, so a state can name no following phase. email_pozn and podminky are lists shared
    /// between copies of the struct.
    /// </summary>
    [Serializable]
    public struct Str_workfl_stavy
    {
        public int id;
        public int id_master;
        public int faze;
        public string stav;
        public string sys_stav;
        public bool sys_stav2;
        public bool sys_stav_as;
        public string pristup;
        public string popis;
        public string zprava;
        public string validace;
        public string akce;
        public int? next_faze;
        public string adresat;
        public string vyraz;
        public List<Str_workfl_email_pozn> email_pozn;
        public string oznam;
        public List<Str_workfl_stavy_podm> podminky;
    }

    /// <summary>
    /// A generic row keyed by id_poz and klic with fixed typed slots: two dates, eleven strings,
    /// two castka and two celcislo values and one decimal1. All non-string slots are nullable.
    /// </summary>
    public struct Str_workfl_zazn_tab
    {
        public int id_poz;
        public string klic;
        public DateTime? datum1;
        public DateTime? datum2;
        public string string1;
        public string string2;
        public string string3;
        public string string4;
        public string string5;
        public string string6;
        public string string7;
        public string string8;
        public string string9;
        public string string10;
        public string string11;
        public decimal? castka1;
        public decimal? castka2;
        public int? celcislo1;
        public int? celcislo2;
        public decimal? decimal1;
    }

    /// <summary>
    /// Nespecifikovano is 2, so the default value is Dochazkovy.
    /// </summary>
    public enum TypKodu
    {
        Dochazkovy = 0,
        Mzdovy = 1,
        Nespecifikovano = 2,
    }

    public enum TypUseku
    {
        Nenastaveno = 0,
        Cesta = 1,
        PracovniVykon = 2,
        PreruseniSC = 3,
        JinaBudova = 4,
    }

    /// <summary>
    /// Synchronous follows UpominkaNotifikace implicitly and is 6.
    /// </summary>
    public enum VariantaMailu
    {
        Nespecifikovano = 0,
        VyzvaAdresatovi = 1,
        InfoOzmeneStavu = 2,
        Info = 3,
        UpominkaAdresatovi = 4,
        UpominkaNotifikace = 5,
        Synchronous,
    }

    /// <summary>
    /// Values are explicit and not consecutive, so no member depends on its position; keep them
    /// unchanged wherever they are stored.
    /// </summary>
    public enum WorkflExtCallZpracovanoEnum
    {
        Připraveno = 105,
        Provedeno = 112,
        Zneplatneno = 122,
    }

    public enum Workfl_akce_typy
    {
        exe = 0,
        prop = 1,
        akce = 2,
    }

    /// <summary>
    /// Bundles one PozadavekTyp with its WorkflowMaster, its state list and an optional
    /// IdPravaProhlizeni; copies share the Stavy list.
    /// </summary>
    public struct WorkflowCollectionItem
    {
        public PozadavekTyp Type;
        public WorkflowMaster Workflow;
        public List<Str_workfl_stavy> Stavy;
        public int? IdPravaProhlizeni;
    }

    public enum ZdrojVolaniAkce
    {
        NicAsiChybaInicializace = 0,
        KrokProcesu = 1,
        VytvoreniTela = 2,
    }

    /// <summary>
    /// cele_dny is 0, so default(ZpusobZadaniEnum) is cele_dny, not Nespecifikovano.
    /// </summary>
    public enum ZpusobZadaniEnum
    {
        cele_dny = 0,
        prvni_pulden = 1,
        druhy_pulden = 2,
        interval_casovy = 3,
        doba = 4,
        /// <summary>
        /// Not known: the request has no half day and its code no way of entry.
        /// </summary>
        Nespecifikovano = -1,
    }
}
