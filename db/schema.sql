-- Schema of the payroll database on PostgreSQL, in its plainest form: the tables the jobs read and
-- write. tools/db.sh loads it into the database "mzdy"; tests load it into a fresh database.

-- Structure version per table; DatabasePodleParam checks the row of 'pracovnici' against the
-- program's version (AlriDor.Resources.BuildInfo.xml).
CREATE TABLE tabulky (
    nazev        varchar(30) NOT NULL PRIMARY KEY,
    verze        varchar(20),
    verze_zmena  varchar(20)
);
INSERT INTO tabulky (nazev, verze, verze_zmena) VALUES ('pracovnici', 'CS16.8001A', 'CS16.8001A');

-- Index of the content store (opening the database probes it).
CREATE TABLE info_blob2 (
    id         integer NOT NULL PRIMARY KEY,
    md5        varchar(32),
    pripona    varchar(20),
    kodovani   integer,
    komprese   smallint,
    sdil_uloz  varchar(255)
);

-- Settings kept in the database, valid from/to a date.
CREATE TABLE e_param (
    polozka   varchar(40) NOT NULL,
    hodnota   varchar(4000),
    plati_od  date,
    plati_do  date,
    datum     timestamp,
    skupina   varchar(40),
    syskod    varchar(40)
);

-- Persons and companies; the employer's own row has type 'vl' (its ico is read when a database is set).
CREATE TABLE osoby (
    id_osoby    integer NOT NULL PRIMARY KEY,
    nazev       varchar(100),
    nazev_zkr   varchar(40),
    ulice       varchar(60),
    cislo_domu  varchar(20),
    misto       varchar(60),
    psc         varchar(10),
    ico         varchar(12),
    ico_ext     varchar(12),
    dico        varchar(14),
    telefon     varchar(30),
    fax         varchar(30),
    e_mail      varchar(100)
);
CREATE TABLE osoby_typ (
    id_osoby  integer NOT NULL,
    typ       varchar(4) NOT NULL
);

-- Columns of the tables of the current schema under the name the schema queries outside SQL Server
-- read (001_DbIntellisense's SQLVeta: table_name, column_name).
CREATE VIEW user_tab_columns AS
    SELECT table_name::varchar AS table_name, column_name::varchar AS column_name
    FROM information_schema.columns
    WHERE table_schema = current_schema();

-- 006_ASServer (application server): its task catalogue and the record of its sign-ins.
CREATE TABLE cis_notifikaci (
    kod             smallint NOT NULL PRIMARY KEY,
    nazev           varchar(100),
    aplikace        varchar(1),
    druh_odezvy     varchar(1),
    datum_od        date,
    datum_do        date,
    typ_periody     varchar(3),
    perioda         numeric(10,2),
    spustit         varchar(17),
    priorita        integer,
    skupina         varchar(40),
    cil_mazani      varchar(10),
    email_od        varchar(100),
    typ_email_prij  varchar(100),
    specifikum_1    varchar(4000),
    specifikum_2    varchar(4000),
    specifikum_3    varchar(4000),
    specifikum_4    varchar(4000),
    specifikum_5    varchar(4000),
    specifikum_6    varchar(4000),
    specifikum_7    varchar(4000),
    specifikum_8    varchar(4000),
    specifikum_9    varchar(4000),
    specifikum_10   varchar(4000)
);
-- Next free values of serial columns (SqlPrikaz.NextVal), e.g. logarch.session_id.
CREATE TABLE IF NOT EXISTS serial_cols2 (
    tabname   varchar(30) NOT NULL,
    colname   varchar(30) NOT NULL,
    nextval2  integer NOT NULL
);
CREATE TABLE logarch (
    session_id      integer NOT NULL PRIMARY KEY,
    app_type        varchar(10),
    app_processid   integer,
    dat_prihlaseni  varchar(19),
    obdobi          date,
    verze           varchar(40),
    uzivatel        varchar(64),
    stanice         varchar(128),
    otisk           varchar(64)
);
CREATE TABLE logarch_prop (
    session_id  integer NOT NULL,
    polozka     varchar(40) NOT NULL,
    hodnota     varchar(255)
);

-- 013_AlriDor (web API of the application server): its users; heslo is the salted SHA-256 of the
-- password (base64) and pws the salt.
CREATE TABLE webapi_users (
    uzivatel  varchar(64) NOT NULL PRIMARY KEY,
    heslo     varchar(128),
    pws       varchar(128),
    konektor  varchar(64),
    ch        varchar(128)
);

-- Attendance codes (Globals.DchKody, CisDchKody): ident, ident2, ident3 say what a code is
-- (1 arrival, 2 break, 3 departure, 7 worked time, 500-599 absences, 521 leave...).
CREATE TABLE dch_kody (
    vyr_kod          smallint NOT NULL PRIMARY KEY,
    nazev            varchar(60),
    zkratka          varchar(10),
    mzd_kod1         smallint,
    mzd_kod2         smallint,
    mzd_kod3         smallint,
    sumace           smallint,
    ident            smallint,
    ident2           smallint,
    ident3           smallint,
    prenaset         smallint,
    kalendar         smallint,
    plan_smen        smallint,
    terminal         smallint,
    mes_sumace       smallint,
    prestavka        smallint,
    prestavka_rucni  smallint,
    strava           smallint,
    barva_back       varchar(20),
    barva_fore       varchar(20),
    term_poradi      smallint,
    zpusob           char(1),
    podniky          varchar(255),
    druhy_pom        varchar(255),
    evidencni        smallint,
    ext_terminal     varchar(40),
    platnost_do      date,
    ppd              smallint,
    promenna         varchar(20),
    pripl_dpp        smallint,
    pripl_cas_celou  smallint,
    mzdzpm           smallint
);

-- Absences of requests, rewritten on each state change of the request (Pozadavky.workfl_absence).
CREATE TABLE workfl_absence (
    os_cislo        numeric(10,0) NOT NULL,
    cislo_pom       smallint NOT NULL,
    mzd_kod         integer,
    dch_kod         integer,
    dat_od          date NOT NULL,
    dat_do          date,
    cas_od          timestamp,
    cas_do          timestamp,
    dny             numeric(8,2),
    hodiny          numeric(8,2),
    doba            integer,
    stav            varchar(20),
    sys_stav        char(1),
    popis           varchar(255),
    workfl_proc_id  integer,
    id_poz          integer NOT NULL,
    archiv          char(1)
);

-- Vehicles for business trips and their reservations (Sluzebky.SlcVozidla).
CREATE TABLE slc_vozidla (
    spz              varchar(20) NOT NULL PRIMARY KEY,
    druh             varchar(3),
    nazev            varchar(60),
    os_cislo         numeric(10,0),
    phm              varchar(20),
    prum_spotreba    numeric(6,2),
    spotreba_mesto   numeric(6,2),
    spotreba_mimo    numeric(6,2),
    ph2              varchar(20),
    spotr_komb2      numeric(6,2),
    spotr_mesto2     numeric(6,2),
    spotr_mimo2      numeric(6,2),
    pov_ruc          varchar(40),
    pov_ruc_do       date,
    hav_poj          varchar(40),
    hav_poj_do       date,
    ext_id           integer,
    ext_id_drzitel   integer,
    ext_id_uzivatel  integer,
    radio            char(1),
    dat_do           date,
    sazba_zn         numeric(8,2),
    nakl_str         varchar(20),
    pp               varchar(20),
    zakazka          varchar(20)
);
CREATE TABLE slc_voz_blok (
    id        integer NOT NULL PRIMARY KEY,
    spz       varchar(20) NOT NULL,
    dat_od    timestamp NOT NULL,
    dat_do    timestamp,
    typ       char(1),
    poznamka  varchar(100),
    ev_cislo  integer,
    vlozil    numeric(10,0)
);

-- 009_ObveRia (the portal): its users (typ 'e' = external user, with a negative os_cislo) and the
-- employees' cards, of which chip_code holds the hash of the card number (MD5, 20 characters).
CREATE TABLE prtl_users (
    login         varchar(64) NOT NULL PRIMARY KEY,
    os_cislo      numeric(10),
    typ           varchar(1),
    heslo         varchar(128),
    heslo_od      date,
    zamek         varchar(1),
    spatne_heslo  smallint,
    p_kod         varchar(64)
);
CREATE TABLE prukazy (
    id                integer NOT NULL PRIMARY KEY,
    os_cislo          numeric(10),
    id_externi_vazby  smallint,
    poznamka          varchar(255),
    chip_code         varchar(64),
    cis_prukazu       varchar(40),
    dat_vydani        date,
    platnost_do       date,
    vazba_osve        smallint,
    naz_prukazu       varchar(60),
    system_pouziti    smallint,
    portal            varchar(1)
);

-- 010_BelnoTro, 011_BelnoTroCommand, 012_ServiceUtils (BelnoTro syncs and exports): the employees, their
-- contracts, positions, centres and systemisation they send, the change log they read (dbarch), their
-- processing marks, and the insolvency results.
CREATE TABLE pracovnici (
    os_cislo        numeric(10) NOT NULL PRIMARY KEY,
    id_podniku      integer,
    jmeno           varchar(40),
    prijmeni        varchar(60),
    titul           varchar(30),
    titul_za        varchar(30),
    rodne_jmeno     varchar(60),
    rodne_cislo     varchar(11),
    datum_narozeni  date,
    misto_narozeni  varchar(60),
    rodin_stav      varchar(4),
    st_prisl        varchar(4),
    tr_ulice        varchar(60),
    tr_cislo        varchar(20),
    misto_trv       varchar(60),
    psc_trv         varchar(10),
    stat_adr        varchar(4),
    kmen_str        varchar(20),
    vypl_str        varchar(20),
    druh_duchodu    varchar(4),
    datum_vystupu   date
);
CREATE TABLE prac_pom (
    os_cislo         numeric(10) NOT NULL,
    cislo_pom        smallint NOT NULL,
    druh_pom         varchar(4),
    datum_nastupu    date,
    datum_skut_nast  date,
    datum_ukonc      date,
    zk_doba          date,
    id_pracmist      integer,
    prac_str         varchar(20),
    doba_uvazku      varchar(4),
    hod_uvazek       numeric(6,2),
    zak_uvazek       numeric(6,2),
    typ_mzdy         smallint,
    trida            smallint,
    duvod_nast       varchar(4),
    PRIMARY KEY (os_cislo, cislo_pom)
);
CREATE TABLE telefony (
    os_cislo   numeric(10) NOT NULL,
    tel_kam    varchar(40),
    tel_cislo  varchar(100)
);
CREATE TABLE cis_druh_pom (
    uziv_druh  varchar(4) NOT NULL PRIMARY KEY,
    vyznam     varchar(60)
);
CREATE TABLE univ_cisel (
    id      varchar(4) NOT NULL,
    cislo   varchar(10) NOT NULL,
    vyznam  varchar(60)
);
CREATE TABLE stred (
    str       varchar(20) NOT NULL PRIMARY KEY,
    nazev     varchar(60),
    skup_str  varchar(20),
    plati_do  date
);
CREATE TABLE skup_stred (
    skup_str      varchar(20) NOT NULL PRIMARY KEY,
    ident_prenos  varchar(20)
);
CREATE TABLE prac_mist (
    id_pracmist     integer NOT NULL PRIMARY KEY,
    cis_pracmist    varchar(20),
    naz_pracmist    varchar(100),
    systemovy_typ   smallint,
    datum_od        date,
    datum_do        date
);
CREATE TABLE prac_mist_atrib (
    id_pracmist   integer NOT NULL,
    cis_atributu  smallint NOT NULL,
    hodnota       varchar(100),
    platnost_od   date,
    platnost_do   date
);
CREATE TABLE systemiz_podnik (
    id_systemizace  integer NOT NULL PRIMARY KEY,
    navrh           smallint,
    datum_od        date,
    datum_do        date
);
CREATE TABLE systemizace (
    id_systemizace  integer NOT NULL,
    id_pracmist     integer NOT NULL,
    id_stromu       integer,
    typ_polozky     smallint,
    datum_od        date,
    datum_do        date
);
CREATE TABLE system_stromy (
    id_stromu       integer NOT NULL,
    id_systemizace  integer,
    zakladni        smallint
);
CREATE TABLE ciselnik (
    kod      integer NOT NULL PRIMARY KEY,
    ind_abs  smallint
);
CREATE TABLE absence (
    os_cislo    numeric(10) NOT NULL,
    cislo_pom   smallint,
    kod         integer,
    dat_od      date,
    dat_do      date,
    zpet_propl  varchar(1)
);
CREATE TABLE prac_postup (
    os_cislo     numeric(10),
    cislo_pom    smallint,
    platnost_od  date
);
CREATE TABLE timer_sez (
    id       integer NOT NULL PRIMARY KEY,
    tabulka  varchar(30),
    polozka  varchar(30)
);
CREATE TABLE timer_data (
    id           integer NOT NULL,
    id_budzmeny  integer,
    os_cislo     numeric(10),
    cislo_pom    smallint,
    hodnota      varchar(100),
    plati_od     date,
    plati_do     date,
    provedeno    varchar(1)
);
CREATE TABLE dbarch (
    id            integer NOT NULL PRIMARY KEY,
    druh_zmeny    varchar(1),
    tabulka       varchar(30),
    sloupec       varchar(30),
    old_hodnota   varchar(255),
    new_hodnota   varchar(255),
    podminka      varchar(255),
    datum_zmeny   date,
    cas_zmeny     varchar(8),
    v_obdobi      date,
    verze         varchar(20),
    zdroj_zmeny   varchar(20),
    uzivatel      varchar(40),
    os_cislo      numeric(10),
    cislo_pom     smallint,
    upres_zdroje  varchar(60),
    zapis         smallint DEFAULT 0,
    zpracovano    varchar(1),
    h1h           varchar(64),
    h2h           varchar(64)
);
CREATE TABLE dbarch_process (
    id_dbarch   integer NOT NULL,
    zpracovano  varchar(1),
    aplikace    varchar(30)
);
CREATE TABLE insr_osoba (
    rc              varchar(11),
    spis_znacka     varchar(40),
    druh_osoby      varchar(20),
    id_osoby        varchar(40),
    datum_zmeny     timestamp,
    stav_konkurzu   varchar(60),
    relevance_vysl  smallint
);

-- Own entries of the staff calendar (Reminder.ZamKalendar; the scheduler's inserts, edits and deletes).
CREATE TABLE kalendar_plan (
    id              integer NOT NULL PRIMARY KEY,
    os_cislo        numeric(10,0) NOT NULL,
    cislo_pom       smallint,
    typ             varchar(20),
    kod             smallint,
    predmet         varchar(255),
    popis           varchar(2000),
    cas_od          timestamp NOT NULL,
    cas_do          timestamp NOT NULL,
    description_id  integer
);

-- Benefit leave of an employment per period and wage code (Personal.BenefitniVolno): unit 'd' days or 'h' hours.
CREATE TABLE benefitni_volno (
    os_cislo         numeric(10,0) NOT NULL,
    cislo_pom        smallint NOT NULL,
    datum            date NOT NULL,
    kod              smallint NOT NULL,
    nazev            varchar(60),
    jednotka         char(1),
    kod_cerpani      smallint,
    kod_proplaceni   smallint,
    narok_zakl       numeric(8,2),
    narok_letos      numeric(8,2),
    zust_minul       numeric(8,2),
    cerpana          numeric(8,2),
    zustatek         numeric(8,2),
    prizn_naroku     varchar(10),
    prizn_proplaceni varchar(10),
    prizn_prevodu    varchar(10),
    prizn_kontroly   varchar(10)
);

-- JMHZ (monthly employer report to CSSZ): a batch (package) of forms, their items and attachments,
-- and the errors of the office's answer (JmhzForm, DZMH25).
CREATE TABLE jmhz_podani (
    id_baliku          integer NOT NULL PRIMARY KEY,
    guid_podani        varchar(40),
    var_symbol         varchar(10),
    typ_podani         varchar(1),
    obdobi             date,
    balik_cislo        smallint,
    baliku_celkem      smallint,
    formularu_vbaliku  smallint,
    formularu_celkem   smallint,
    vyplneno_kdy       varchar(19)
);
CREATE TABLE jmhz_formulare (
    id_formulare      integer NOT NULL PRIMARY KEY,
    id_baliku         integer,
    guid_formulare    varchar(40),
    os_cislo          numeric(10),
    cislo_pom         smallint,
    poradi_form       varchar(10),
    obdobi            date,
    typ_formulare     varchar(1),
    primarni_ppv      smallint,
    datovy_scenar     varchar(30),
    typ_akce_regzec   varchar(10),
    dat_platn_regzec  date,
    stav              varchar(1),
    duvod_odmitnuti   varchar(4000),
    chyba_odpovedi    varchar(1),
    zpracovano_kdy    timestamp
);
CREATE TABLE jmhz_udaje (
    id_formulare  integer NOT NULL,
    cis_polozky   varchar(10) NOT NULL,
    sada          smallint,
    hodnota       varchar(4000)
);
CREATE TABLE jmhz_prilohy (
    id_formulare  integer NOT NULL,
    nazev         varchar(255),
    popis         varchar(255),
    id_blobu      integer
);
CREATE TABLE jmhz_chyby (
    id_formulare  integer,
    cis_polozky   varchar(10),
    poradi_form   varchar(10),
    typ_chyby     varchar(20),
    podtyp        varchar(20),
    cislo_chyby   integer,
    popis         varchar(4000),
    id_baliku     integer,
    cas_brany     timestamp,
    varovani      smallint
);

-- Electronic submissions to CSSZ (Cssz): the submission and every message of it (ack, resp, error).
CREATE TABLE epodani (
    id_podani      varchar(60) NOT NULL PRIMARY KEY,
    id_podniku     integer,
    id_baliku      integer,
    etype          varchar(20),
    var_symbol     varchar(10),
    nazev_souboru  varchar(255),
    testovaci      smallint,
    datum          timestamp,
    id_info_blob   integer
);
CREATE TABLE epodani_stavy (
    id_stavu      integer NOT NULL PRIMARY KEY,
    id_podani     varchar(60) NOT NULL,
    typ_zpravy    varchar(10),
    popis         varchar(4000),
    datum         timestamp,
    id_info_blob  integer
);

-- eDNP: the sick-leave documents CSSZ returned (Cssz.UlozDznp) and their details by path.
CREATE TABLE ednp_odpoved (
    id_odpovedi       integer NOT NULL PRIMARY KEY,
    varsymb_podniku   varchar(10),
    cislo_rozhodnuti  varchar(20),
    status_kod        varchar(20),
    status_popis      varchar(4000),
    typ_podani        varchar(10),
    id_podani         varchar(60),
    opravne           varchar(5),
    datum_vystaveni   timestamp,
    datum_prijeti     varchar(30),
    zpracovano        smallint,
    id_podani_nase    varchar(60),
    zapsano           varchar(30)
);
CREATE TABLE ednp_odpoved_udaje (
    id_odpovedi  integer NOT NULL,
    typ          varchar(100) NOT NULL,
    hodnota      varchar(4000)
);
-- Bonus module (003 ZakSpec/OdmenyJalritor): values entered for a template item, one row each.
CREATE TABLE pt_s_porizovani (
    id           integer NOT NULL PRIMARY KEY,
    os_cislo     numeric(10),
    cislo_pom    smallint,
    datum        date,
    sablona      varchar(30),
    polozka      varchar(30),
    castka       numeric(15,2),
    hodiny       numeric(9,2),
    text         varchar(4000),
    duvod        varchar(200),
    uzivatel     varchar(60),
    datum_cas    varchar(17),
    id_poz       integer,
    faze         smallint,
    potvrzeno    smallint,
    mpt          varchar(1),
    davka        smallint,
    imp_soubor   varchar(200),
    zdroj        varchar(10),
    zneplatneno  smallint DEFAULT 0,
    zn_uzivatel  varchar(60),
    id_nadriz    integer
);
-- Sheet of the templates stored as prem_odmeny (SablonaPT.TableName): per request and period a confirmed row
-- (potvrzeno=1) and, after a change, the row awaiting approval (potvrzeno=0); the item columns of the kpi template.
CREATE TABLE pt_s_prem_odmeny (
    id                   integer NOT NULL PRIMARY KEY,
    id_poz               integer NOT NULL,
    os_cislo             numeric(10),
    cislo_pom            smallint,
    datum                date,
    potvrzeno            smallint,
    prac_str             varchar(20),
    kmen_str             varchar(20),
    id_pracmist          integer,
    naz_pracmist         varchar(100),
    stav                 varchar(10),
    stav_text            varchar(200),
    sys_stav             varchar(10),
    adresat              varchar(4000),
    oznam                varchar(4000),
    faze                 smallint,
    poznamkampt          varchar(100),
    datum_nastupu        date,
    hod_uvazek           numeric(9,2),
    odpracovano          numeric(9,2),
    mes_fond             numeric(9,2),
    sazba_prem           numeric(15,2),
    narok_procento       numeric(9,2),
    narok_castka         numeric(15,2),
    odmena_produktivita  numeric(15,2),
    odmena_chybovost     numeric(15,2),
    odmena_celkem        numeric(15,2),
    osoh_info            varchar(200),
    poznamka_prep        varchar(4000),
    resitel_jmeno        varchar(200)
);

-- ISoSS (the state service register, Prenosy/ISoSS): the transfers with their external batch ids, and what an
-- employee creation batch reads: identity documents, service contract columns, citizenship codes, education,
-- certificates and notes.
CREATE TABLE IF NOT EXISTS isoss_prenos (
    id         integer NOT NULL PRIMARY KEY,
    id_ext     integer,
    modul      varchar(20),
    druh       varchar(20),
    id_zprava  varchar(60),
    datum_cas  timestamp,
    status     varchar(20),
    zpusob     varchar(20),
    typ        varchar(1),
    id_blob    integer
);
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS cislo_op varchar(20), ADD COLUMN IF NOT EXISTS cislo_pasu varchar(20),
    ADD COLUMN IF NOT EXISTS evid_cislo varchar(20);
ALTER TABLE prac_pom ADD COLUMN IF NOT EXISTS mzd_stup smallint, ADD COLUMN IF NOT EXISTS cislo_sluz_oznac varchar(30),
    ADD COLUMN IF NOT EXISTS rozp_kateg varchar(4), ADD COLUMN IF NOT EXISTS duvod_ukonc varchar(4),
    ADD COLUMN IF NOT EXISTS vykaz varchar(10), ADD COLUMN IF NOT EXISTS doplnkova_1 varchar(60),
    ADD COLUMN IF NOT EXISTS doplnkova_2 varchar(60);
CREATE TABLE IF NOT EXISTS cis_st_prisl (
    kod_ciselny   varchar(4) NOT NULL PRIMARY KEY,
    kod_znakovy2  varchar(2)
);
CREATE TABLE IF NOT EXISTS vzdelani (
    os_cislo  numeric(10) NOT NULL,
    stupen    varchar(1),
    obor      varchar(10)
);
CREATE TABLE IF NOT EXISTS sko_cisl (
    cislo      varchar(10) NOT NULL PRIMARY KEY,
    text_osve  varchar(100)
);
CREATE TABLE IF NOT EXISTS sko_sezn (
    p_cislo   integer,
    os_cislo  numeric(10),
    cis_osve  varchar(10),
    datum     date,
    plati_do  date,
    naklady   numeric(12,2),
    lektor    integer,
    skoleni   varchar(60)
);
CREATE TABLE IF NOT EXISTS akce_zahl (
    p_cislo  integer NOT NULL PRIMARY KEY,
    nazev    varchar(100),
    pro_co   varchar(10)
);
CREATE TABLE IF NOT EXISTS poznam_id (
    id_pozn     integer NOT NULL PRIMARY KEY,
    os_cislo    numeric(10),
    cislo_pom   smallint,
    prog_jmeno  varchar(30),
    hlavicka    varchar(60)
);
CREATE TABLE IF NOT EXISTS poznam_txt (
    id_pozn   integer NOT NULL,
    radek     smallint,
    poznamka  varchar(255)
);
-- The open payroll period (Globals.AktObdobi through ViceIco.ObdobiPodniku), read when a database is opened.
CREATE TABLE IF NOT EXISTS mesice (
    id_podniku  integer,
    rok         smallint,
    mesic       smallint,
    vyplaty     smallint
);
-- The open pay period that opening the database reads (Obecne.ObdobiPodniku falls back to the lowest company).
INSERT INTO mesice (id_podniku, rok, mesic, vyplaty) VALUES (1, 2026, 1, 0);
-- The form items are numbers: the code compares cis_polozky with number literals (cis_polozky = 10224).
ALTER TABLE jmhz_udaje ALTER COLUMN cis_polozky TYPE integer USING cis_polozky::integer;
-- The code list number of univ_cisel is a number: the code compares it with number literals (vyk.id = 25).
ALTER TABLE univ_cisel ALTER COLUMN id TYPE integer USING id::integer;

-- Notifications the application server runs (Zpravy.Notifikace: the row's typ picks its Notif_ class), their
-- recipients and owners (typ 0/1), and the content store the texts and recipient SQL are kept in.
CREATE TABLE IF NOT EXISTS zpr_notif (
    id              integer NOT NULL PRIMARY KEY,
    typ             smallint NOT NULL,
    nazev           varchar(100),
    typ_podminky    smallint,
    spustit         varchar(17),
    perioda         smallint,
    perioda_typ     smallint,
    svatky          smallint,
    datum_od        date,
    datum_do        date,
    cas_od          varchar(6),
    cas_do          varchar(6),
    sql_prikaz      integer,
    sql_prikaz_typ  smallint,
    predmet         varchar(255),
    telo            integer,
    grupa           smallint,
    priorita        smallint,
    storno          smallint,
    aktivni         smallint,
    os_cislo        numeric(10),
    zdroj_info      varchar(255)
);
CREATE TABLE IF NOT EXISTS zpr_notif_adr (
    not_id      integer NOT NULL,
    typ         smallint,
    oj_typ      smallint,
    oj          varchar(40),
    sql_prikaz  integer,
    vztah       smallint,
    cil         smallint,
    adresa      varchar(255)
);
CREATE TABLE IF NOT EXISTS info_blob (
    id         integer NOT NULL PRIMARY KEY,
    os_cislo   numeric(10),
    cislo_pom  smallint,
    pouziti    smallint,
    datum_od   date,
    datum_do   date,
    informace  bytea
);

-- Requests (Pozadavky): header (typ names the class Pozadavek<typ>), body versions, process steps, mailed
-- approval links, records, addressees, values, and attachments (prilohy, owner table and filter text).
CREATE TABLE IF NOT EXISTS workfl_hl (
    id_poz       integer NOT NULL PRIMARY KEY,
    os_cislo     numeric(10),
    cislo_pom    smallint,
    typ          varchar(20),
    agenda       varchar(20),
    id_master    integer,
    last_notif   varchar(17),
    id_org_stru  integer,
    url_odkaz    varchar(255),
    storno       smallint,
    id_nadriz    integer,
    ids          varchar(255),
    druh_pom_j   varchar(4)
);
CREATE TABLE IF NOT EXISTS workfl_body (
    id          integer NOT NULL,
    id_poz      integer NOT NULL,
    verze       integer,
    datum_od    date,
    datum_do    date,
    pul_den     varchar(1),
    doba        integer,
    titul       varchar(100),
    archiv      char(1)
);
CREATE TABLE IF NOT EXISTS workfl_proc (
    id                integer NOT NULL,
    id_poz            integer NOT NULL,
    poradi            integer,
    stav              varchar(20),
    substav           varchar(20),
    sys_stav          char(1),
    faze              integer,
    faze_akt          integer,
    resitel           numeric(10),
    zapsal            numeric(10),
    datum             date,
    cas               varchar(6),
    adresat           varchar(255),
    adresat_neupr     varchar(255),
    validace          varchar(1000),
    akce              varchar(1000),
    oznam             varchar(255),
    vlastnosti_stavu  varchar(255),
    duvod             varchar(1000),
    archiv            char(1)
);
CREATE TABLE IF NOT EXISTS workfl_ext_call (
    hash_code        varchar(64) NOT NULL,
    proc_id          integer NOT NULL,
    stav             varchar(20),
    stav_text        varchar(100),
    adresat          numeric(10),
    email_adresata   varchar(100),
    email_uzivatele  varchar(100),
    zpracovano       char(1)
);
CREATE TABLE IF NOT EXISTS workfl_zazn (
    id_poz  integer NOT NULL,
    text    varchar(255)
);
CREATE TABLE IF NOT EXISTS workfl_adresati (
    id_poz    integer NOT NULL,
    os_cislo  numeric(10)
);
CREATE TABLE IF NOT EXISTS workfl_hodnoty (
    id_poz   integer NOT NULL,
    klic     varchar(40),
    hodnota  varchar(255)
);
CREATE TABLE IF NOT EXISTS prilohy (
    id              integer NOT NULL,
    vlastnik        varchar(30),
    vazba_vlastnik  varchar(255),
    id_info_blob    integer,
    nazev           varchar(255)
);

-- Code lists of persons by type (Ciselniky.CisOsoby: 'zp' health insurers, 'ba' banks): number and code.
ALTER TABLE osoby ADD COLUMN IF NOT EXISTS id_podniku integer;
ALTER TABLE osoby_typ ADD COLUMN IF NOT EXISTS n_pole1 integer;
ALTER TABLE osoby_typ ADD COLUMN IF NOT EXISTS c_pole1 varchar(20);

-- Payroll data of an employee (Personal.MzdoveUdaje): insurer, tax relief, consent, and the bank accounts.
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS zdrav_poj smallint;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS zdrav_poj_od date;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS min_zdrav_poj smallint;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS dan_sleva varchar(1);
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS sleva_od date;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS sleva_do date;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS student varchar(1);
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS vyziv_os_exm smallint;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS souhlas_cud_mzd varchar(1);
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS clen_roh varchar(1);
CREATE TABLE IF NOT EXISTS platby (
    os_cislo      numeric(10) NOT NULL,
    dat_od        date,
    dat_do        date,
    vychozi_ucet  varchar(1),
    cislo_platby  varchar(30),
    cislo_banky   varchar(10),
    iban          varchar(34),
    swift         varchar(11)
);

-- The user's kind of employment (the code list's uziv_druh) beside the kind the law knows.
ALTER TABLE prac_pom ADD COLUMN IF NOT EXISTS druh_pom_j varchar(4);

-- Messages waiting to be sent or shown (Zpravy.Zprava, the queue the application server sends), the body
-- and attachments in the content store.
CREATE TABLE IF NOT EXISTS zpravy (
    id            integer NOT NULL PRIMARY KEY,
    re_id         integer,
    notif_id      integer,
    typ           smallint,
    odesilatel    numeric(10),
    adresa        varchar(80),
    predmet       varchar(80),
    telo          integer,
    kodovani      varchar(20),
    datum_od      date,
    datum_do      date,
    cas_od        varchar(6),
    cas_do        varchar(6),
    priorita      smallint,
    grupa         smallint,
    stav          smallint,
    pokus         smallint,
    storno        smallint,
    vlozeno       varchar(17),
    nedoruceno    varchar(17),
    odeslano      varchar(17),
    doruceno      varchar(17),
    crypto        smallint,
    cert_name     varchar(255),
    cert_typ      smallint,
    chyba         varchar(255),
    info          varchar(255),
    heslo         varchar(255),
    id_pozadavku  integer
);
CREATE TABLE IF NOT EXISTS zpr_prilohy (
    id_zpravy  integer NOT NULL,
    poradi     smallint NOT NULL,
    id_blob    integer,
    typ        varchar(255)
);
-- The audit names the calling file and method (DBArch.GetNameCallFunction); an update's is cut to 80, a delete's is not.
ALTER TABLE dbarch ALTER COLUMN upres_zdroje TYPE varchar(255);
-- Changes of an employee's personal data, written beside the audit (DBArch.InsertIntoArchiv).
CREATE TABLE IF NOT EXISTS archiv (
    uzivatel      varchar(40),
    tabulka       varchar(30),
    os_cislo      numeric(10),
    cislo_pom     smallint,
    vyznam        varchar(40),
    stare         varchar(255),
    nove          varchar(255),
    datum         date,
    cas           varchar(8),
    v_obdobi      date,
    datum_zapisu  date
);
-- Workflows of the requests (Pozadavky.WorkflowMaster): the workflow of a type, its phases, and the states of a
-- phase with the next phase, addressee, notice, validation rule ("[expression|message]") and actions.
CREATE TABLE IF NOT EXISTS workfl_master (
    id      integer NOT NULL PRIMARY KEY,
    typ     varchar(10),
    nazev   varchar(100),
    kod_os  varchar(20)
);
CREATE TABLE IF NOT EXISTS workfl_faze (
    id_master   integer NOT NULL,
    faze        integer NOT NULL,
    popis       varchar(100),
    id_sablony  integer
);
CREATE TABLE IF NOT EXISTS workfl_faze_un (
    id_master  integer NOT NULL,
    faze       integer NOT NULL,
    ident      varchar(20),
    un         varchar(255)
);
CREATE TABLE IF NOT EXISTS workfl_stavy (
    id             integer NOT NULL,
    id_master      integer NOT NULL,
    faze           integer NOT NULL,
    stav           varchar(20) NOT NULL,
    sys_stav       char(1),
    sys_stav2      char(1),
    sys_stav_as    char(1),
    popis          varchar(100),
    next_faze      integer,
    adresat        varchar(255),
    oznam          varchar(255),
    validace       varchar(1000),
    akce           varchar(1000),
    pristup        varchar(20),
    zprava         varchar(1000),
    id_email_pozn  integer
);
CREATE TABLE IF NOT EXISTS workfl_stavy_podm (
    id         integer NOT NULL,
    id_stavy   integer NOT NULL,
    id_master  integer,
    faze       integer,
    poradi     integer,
    vyraz      varchar(1000),
    validace   varchar(1000),
    akce       varchar(1000),
    next_faze  integer,
    adresat    varchar(255),
    oznam      varchar(255),
    sys_stav   char(1)
);
-- Agendas locked against changes ('general' locks every workflow step; Prava.ZamykaniAgend).
CREATE TABLE IF NOT EXISTS zamky (
    agenda      varchar(40) NOT NULL,
    uziv        varchar(40),
    zamkl       varchar(40),
    id_podniku  integer
);
-- The application extensions (Globals.RAActive through RA_keys): keys made for the customer; none ship.
CREATE TABLE IF NOT EXISTS ra (
    ra  varchar(255)
);
-- The companies' payroll settings (Globals.IsViceIco: more than one company when an id above 1 is there).
CREATE TABLE IF NOT EXISTS par_map (
    id_podniku   integer,
    datum_prvni  date
);
-- A parameter may be a company's own (Zakaznik's current customer reads those of no company).
ALTER TABLE e_param ADD COLUMN IF NOT EXISTS id_podniku integer;
-- Leave of an employment per month: dovolena21 under the 2021 rules (dov21_hod = 'a'), dovolena before (Dovolena.DovInfo).
CREATE TABLE IF NOT EXISTS dovolena21 (
    os_cislo          numeric(10),
    cislo_pom         smallint,
    datum             date,
    dov21_hod         char(1),
    tpd               numeric(10,2),
    narok_letos       numeric(10,2),
    narok_navys       numeric(10,2),
    narok_konst       numeric(10,2),
    vymera            numeric(10,2),
    vymera_navys      numeric(10,2),
    zust_min_zam      numeric(10,2),
    dodatkova_riziko  numeric(10,2),
    dodatkova_podzem  numeric(10,2),
    dodatkova_tropy   numeric(10,2),
    zust_minul        numeric(10,2),
    zust_minul_dny    numeric(10,2),
    cerpana           numeric(10,2),
    cerpana_akt       numeric(10,2),
    cerp_dny          numeric(10,2),
    cerp_dny_akt      numeric(10,2),
    kracena           numeric(10,2),
    zustatek          numeric(10,2),
    zust_dny          numeric(10,2),
    dov_ost_pp        varchar(20)
);
CREATE TABLE IF NOT EXISTS dovolena (
    os_cislo          numeric(10),
    cislo_pom         smallint,
    datum             date,
    narok_zakl        numeric(10,2),
    narok_letos       numeric(10,2),
    zust_minul        numeric(10,2),
    zust_predminul    numeric(10,2),
    cerpana           numeric(10,2),
    cerpana_akt       numeric(10,2),
    kracena           numeric(10,2),
    dodatkova         numeric(10,2),
    koef              numeric(10,4),
    odprac_dny_akt    numeric(10,2),
    neodprac_dny_akt  numeric(10,2),
    zustatek          numeric(10,2)
);
-- An attribute of a job position may take its parent's value (pripojit = 1; PracMisto.AtributPM).
ALTER TABLE prac_mist_atrib ADD COLUMN IF NOT EXISTS pripojit smallint;
-- The superior position of a position in the systemisation tree (NajdiNadrizenaMista).
ALTER TABLE systemizace ADD COLUMN IF NOT EXISTS id_nadrizeny integer;
-- The pay office of an employee is a number (read as Int16/Int32, compared with numbers: vypl_str = 0); an agency
-- worker has id_agentury (InsolvenceV2 leaves out the agency workers of the office in the setting nepoc_vypl_str).
ALTER TABLE pracovnici ALTER COLUMN vypl_str TYPE smallint USING vypl_str::smallint;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS id_agentury integer;
-- The relevance of a found proceeding is a text (InsolvenceV2: "rodné číslo", "Zaměstnance se nepodařilo ověřit!!!").
ALTER TABLE insr_osoba ALTER COLUMN relevance_vysl TYPE varchar(200);
-- A step of an employment holds its job position and hours until platnost_do (Prac_pom.Get_id_mista_den).
ALTER TABLE prac_postup ADD COLUMN IF NOT EXISTS platnost_do date, ADD COLUMN IF NOT EXISTS id_pracmist integer,
    ADD COLUMN IF NOT EXISTS hod_uvazek numeric(6,2);
-- What the portal's sign-in reads (009 LoginKarta: SpravaUziv.InicializaceUzivatele, the role provider and the rights).
-- The portal's parameters (Parametry.ParametrCti): name and value.
CREATE TABLE IF NOT EXISTS prtl_parametry (
    nazev    varchar(100) NOT NULL PRIMARY KEY,
    hodnota  varchar(2000)
);
-- The attributes of job positions (PracMistAtrib, PracMisto): what each attribute is and how it is edited; an attribute
-- row has its own id and may point at a parent row (id_provazani); a position its parent position (id_predka).
CREATE TABLE IF NOT EXISTS atributy (
    cis_atributu      smallint NOT NULL PRIMARY KEY,
    naz_atributu      varchar(60),
    cis_skup_atr      smallint,
    dat_typ_atr       varchar(10),
    opakovani         smallint,
    dddw              varchar(100),
    dddw_argument     varchar(100),
    propojeno_s       smallint,
    filtr             varchar(255),
    filtr_portal      varchar(255),
    omezeni_editace   smallint,
    poradi_sestava    smallint,
    zuzena_sest       smallint
);
ALTER TABLE prac_mist_atrib ADD COLUMN IF NOT EXISTS id integer, ADD COLUMN IF NOT EXISTS id_provazani integer;
ALTER TABLE prac_mist ADD COLUMN IF NOT EXISTS id_predka integer;
-- The employee's company (osoby of type 'vl') and dates of entry, read when a user signs in (SpravaUziv.OsCisloUzivatele).
ALTER TABLE osoby ADD COLUMN IF NOT EXISTS id_podniku integer;
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS datum_nastupu date;
-- The kind of employment as the user codes it (cis_druh_pom.uziv_druh), read with the employment's details.
ALTER TABLE prac_pom ADD COLUMN IF NOT EXISTS druh_pom_j varchar(4);
-- Roles of the portal (KSRoleProvider, PravaAkce): the code list, the sub-roles and the users' roles from dat_od
-- to dat_do (text 'yyyy-MM-dd HHmmss', F_DateTime.DateTimeToString17).
CREATE TABLE IF NOT EXISTS prv_role_cisel (
    role_id  integer NOT NULL PRIMARY KEY,
    role1    varchar(60),
    zastup   varchar(1)
);
CREATE TABLE IF NOT EXISTS prv_role_strom (
    role_id     integer NOT NULL,
    subrole_id  integer NOT NULL
);
CREATE TABLE IF NOT EXISTS prv_user_role (
    role_id  integer NOT NULL,
    userna   varchar(60) NOT NULL,
    dat_od   varchar(17),
    dat_do   varchar(17)
);
-- The actions (rights) a role grants (PravaAkce), from dat_od to dat_do (text, F_DateTime.DateTimeToString17).
CREATE TABLE IF NOT EXISTS prtl_role_akce (
    role_id  integer NOT NULL,
    akce     smallint NOT NULL,
    stav     smallint,
    dat_od   varchar(17),
    dat_do   varchar(17)
);
-- The closed attendance periods (Dch_Uzaverka), checked when a user signs in (DochazkaFunkce).
CREATE TABLE IF NOT EXISTS dch_uzaverka (
    obdobi      date,
    datum_cas   timestamp,
    id_podniku  integer,
    zapsal      varchar(60)
);
-- Groups of the job positions' attributes (PracMisto, PravaAkce: one right per group).
CREATE TABLE IF NOT EXISTS atrib_skup (
    cis_skup_atr  smallint NOT NULL PRIMARY KEY,
    naz_skup_atr  varchar(60),
    poradi        smallint
);
-- Stand-ins between employees (Prtl_zastup): who stands in for whom, from cas_od to cas_do (text, DateTimeToString17).
CREATE TABLE IF NOT EXISTS prtl_zastup (
    id              integer NOT NULL PRIMARY KEY,
    id_prac_mista   integer,
    id_pm_zastupce  integer,
    zastupovany     numeric(10),
    zastupce        numeric(10),
    cas_od          varchar(17),
    cas_do          varchar(17),
    role_id         integer,
    uziti           varchar(10),
    poradi          integer,
    indik           varchar(1),
    oznam           varchar(1),
    potl_delegaci   smallint,
    as_ulohy1       varchar(2000),
    as_ulohy2       varchar(2000),
    dynamicky       varchar(1)
);
-- Signing processes of issued documents (DokumentyVystavene) and who signs them; 009 DokumentyKPodpisu lists the
-- documents waiting for the signed-in employee (system_status 0).
CREATE TABLE IF NOT EXISTS dok_podpisy (
    id_podpisu     integer NOT NULL PRIMARY KEY,
    nazev          varchar(255),
    typ_souboru    varchar(10),
    pocet_podpisu  integer,
    id_infoblob    integer,
    id_poz         integer,
    id_dok_agenda  integer
);
CREATE TABLE IF NOT EXISTS dok_podpisy_proc (
    id_podpisu      integer NOT NULL,
    os_cislo        numeric(10),
    kod_podpisu     varchar(40),
    system_status   integer,
    datum_zalozeni  varchar(20)
);
-- A request's body as the list of requests reads it (PozadavekSeznam) and its kind's own fields (workfl_body); the
-- division of a centre; the time a request's value was written (workfl_hodnoty).
ALTER TABLE workfl_body ADD COLUMN IF NOT EXISTS datum date, ADD COLUMN IF NOT EXISTS obdobi date, ADD COLUMN IF NOT EXISTS obdobi_do date,
    ADD COLUMN IF NOT EXISTS vyridit_do date, ADD COLUMN IF NOT EXISTS kod varchar(10), ADD COLUMN IF NOT EXISTS id_vazba integer,
    ADD COLUMN IF NOT EXISTS duvod varchar(1000), ADD COLUMN IF NOT EXISTS tabulka varchar(30), ADD COLUMN IF NOT EXISTS zapsal numeric(10),
    ADD COLUMN IF NOT EXISTS b_druh varchar(20), ADD COLUMN IF NOT EXISTS b_castka numeric(12,2),
    ADD COLUMN IF NOT EXISTS b_dodavatel varchar(100), ADD COLUMN IF NOT EXISTS b_objednavka varchar(100);
ALTER TABLE stred ADD COLUMN IF NOT EXISTS cis_divize varchar(20);
ALTER TABLE workfl_hodnoty ADD COLUMN IF NOT EXISTS cas varchar(17);
-- The templates of the generic tasks (code 1000 and up, task 99): the template text is an info_blob id.
CREATE TABLE IF NOT EXISTS zpr_sablony (
    id              integer NOT NULL PRIMARY KEY,
    id_notif        smallint NOT NULL,
    id_podniku      integer,
    sablona         integer,
    sql_data        integer,
    var_data        integer,
    popis           varchar(100),
    formou_emailu   varchar(1),
    prijemci_vztah  smallint
);
-- Archived payslips (the payroll program files them; task N001 mails them): the payslip row, its document, and
-- the notifications that sent it (clog 999 = sent).
CREATE TABLE IF NOT EXISTS archiv_vl (
    id         integer NOT NULL PRIMARY KEY,
    os_cislo   numeric(10),
    obdobi     date,
    code_page  varchar(20)
);
CREATE TABLE IF NOT EXISTS archiv_vl_blob (
    id_vl      integer NOT NULL,
    informace  bytea
);
CREATE TABLE IF NOT EXISTS archiv_vl_notif (
    id_vl     integer,
    id_notif  integer,
    os_cislo  numeric(10),
    obdobi    date,
    datum     date,
    typ       smallint,
    clog      integer
);
-- Documents an employee received (DokumentyPrijate) and their kinds; 009 Zamestnanec/DokumentyPrijate.aspx lists the
-- signed-in employee's documents of the portal ('p') and sends one from the database (id_blob) or the shared storage.
CREATE TABLE IF NOT EXISTS dok_druhy_prijat (
    id_druhu          varchar(7) NOT NULL PRIMARY KEY,
    nazev             varchar(100),
    vych_hodn_portal  smallint
);
CREATE TABLE IF NOT EXISTS dok_prijate (
    id                integer NOT NULL PRIMARY KEY,
    os_cislo          numeric(10),
    typ_dokumentu     varchar(7),
    datum_prijeti     timestamp,
    prijal            varchar(50),
    datum_vystaveni   timestamp,
    vystavil          varchar(50),
    nazev_soubor      varchar(255),
    poznamka          varchar(50),
    id_blob           integer,
    sdilene_uloziste  varchar(255),
    portal            varchar(1)
);
-- Anniversaries (Jubilea.GetJubilea): the first start date of the employee and the employment marked as the default one.
ALTER TABLE pracovnici ADD COLUMN IF NOT EXISTS datum_1_nast date;
ALTER TABLE prac_pom ADD COLUMN IF NOT EXISTS vychozi_pomer smallint;
-- Business trips (Sluzebky.SazbyStravneho): the foreign meal allowance rates per country, general (id_podniku 0) or a company's.
CREATE TABLE IF NOT EXISTS slc_cis_strav_z (
    plati_od    date,
    zeme        varchar(4),
    sazbazak    numeric(12,2),
    sazba       numeric(12,2),
    mena        varchar(4),
    kapesne     numeric(12,2),
    id_podniku  integer
);
-- Training (Vzdelavani.Osvedceni): the certificates that stand in for a certificate, and the trainings an employee failed.
CREATE TABLE IF NOT EXISTS sko_nadraz_osve (
    cislo_osve   varchar(10) NOT NULL,
    nadraz_osve  varchar(10) NOT NULL
);
CREATE TABLE IF NOT EXISTS sko_nespl (
    p_cislo   integer,
    os_cislo  numeric(10),
    datum     date,
    naklady   numeric(12,2),
    lektor    integer,
    duvod     varchar(1)
);
-- Medical checks (LekarskaEvidence.LekProhlidky): the check kinds (how often, which one stands in), the checks done,
-- extra checks set for an employee, and the positions' attributes that name the kinds a position needs (PracMisto).
CREATE TABLE IF NOT EXISTS dr_proh (
    cislo          integer NOT NULL PRIMARY KEY,
    nazev          varchar(60),
    vek_od         integer,
    vek_do         integer,
    vstup          varchar(1),
    riziko         varchar(4),
    riziko_faktor  varchar(60),
    cetnost        integer,
    nadrizena      integer,
    predch         integer
);
CREATE TABLE IF NOT EXISTS prohl (
    os_cislo     numeric(10),
    dr_proh      integer,
    datum        date,
    potl_period  varchar(1)
);
CREATE TABLE IF NOT EXISTS dod_prohl (
    os_cislo  numeric(10),
    dr_proh   integer,
    datum     date,
    period    varchar(1),
    vstup     varchar(1)
);
CREATE TABLE IF NOT EXISTS atributy (
    cis_atributu     smallint NOT NULL PRIMARY KEY,
    naz_atributu     varchar(60),
    cis_skup_atr     smallint,
    dat_typ_atr      smallint,
    opakovani        smallint,
    dddw             varchar(60),
    propojeno_s      smallint,
    filtr            varchar(255),
    filtr_portal     varchar(255),
    omezeni_editace  varchar(10),
    poradi_sestava   smallint,
    zuzena_sest      smallint
);
ALTER TABLE prac_mist ADD COLUMN IF NOT EXISTS id_predka integer;
ALTER TABLE prac_mist_atrib ADD COLUMN IF NOT EXISTS id integer, ADD COLUMN IF NOT EXISTS pripojit smallint,
    ADD COLUMN IF NOT EXISTS id_provazani integer;
-- Subordinates in the systemisation (Systemizace.NajdiPodrizeneZam/NajdiPodrizeneMista, SystemizacePodniku): each
-- item's superior position and order, and the argument of an attribute's code list (PracMistAtrib).
ALTER TABLE systemizace ADD COLUMN IF NOT EXISTS id_nadrizeny integer, ADD COLUMN IF NOT EXISTS poradi smallint;
ALTER TABLE atributy ADD COLUMN IF NOT EXISTS dddw_argument varchar(255);
-- The system kind behind the user's kind of employment (Prac_pom.GetPomery, read by Prtl_zastup for stand-ins).
ALTER TABLE cis_druh_pom ADD COLUMN IF NOT EXISTS sys_druh varchar(4);
-- Employees whose row rights are of another type than the setting TypRadPrav (RadkovePravaVyjimky).
CREATE TABLE IF NOT EXISTS prtl_radprava_vyj (
    os_cislo  numeric(10) NOT NULL,
    typ_prav  integer
);
-- Working days and holidays (Funkce.PracdnySvatky, Dochazka.PlanovaciKalendar): the calendar ('p' a working day,
-- svatek 'a' a holiday) and the calendar type and schedule of an employment.
CREATE TABLE IF NOT EXISTS kalendar (
    datum     date NOT NULL PRIMARY KEY,
    prac_den  varchar(1),
    svatek    varchar(1)
);
ALTER TABLE prac_pom ADD COLUMN IF NOT EXISTS typ_kal smallint, ADD COLUMN IF NOT EXISTS smena smallint;
-- Payout curves of the evaluations (Hodnoceni.VyplatniKrivky): a curve and its points (fulfilment sx gives payout sy,
-- the slope to the next point computed unless given).
CREATE TABLE IF NOT EXISTS hz_cis_krivek (
    id     integer NOT NULL PRIMARY KEY,
    cislo  varchar(20),
    nazev  varchar(100),
    popis  varchar(255),
    typ    smallint
);
CREATE TABLE IF NOT EXISTS hz_def_krivek (
    idp       integer NOT NULL,
    sx        integer,
    sy        integer,
    smernice  numeric(12,4)
);
