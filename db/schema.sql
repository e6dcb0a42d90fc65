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
