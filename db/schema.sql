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
