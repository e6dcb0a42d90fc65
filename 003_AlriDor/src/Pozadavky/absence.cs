/*
 * Reads workflow state definitions from the workfl_stavy table and serves lookups over them. It
 * also inserts and queries absence records. NactiStavy(id_master, preklad) is the central loader.
 * It returns an empty list for master id 0, otherwise it reads the cache or queries the table and
 * caches a non-empty result. It then optionally translates descriptions and reorders for one
 * customer case. The constructors, the phase filter and the text and system-state lookups all
 * build on that loader. The e-mail helpers and the absence class query the database directly on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Security;
using AlriDor;
using AlriDor.Data;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Text;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Holds the workflow states of one master id, either all phases or only one phase, as produced
    /// by NactiStavy when the object is constructed.
    /// </summary>
    [Author("AB", "2012-12-05")]
    public class workfl_stavy
    {
        /// <summary>
        /// Set only in the constructors and exposed read-only through Stavy, so an instance never
        /// reloads after construction.
        /// </summary>
        private List<Str_workfl_stavy> _str_stavy;

        public List<Str_workfl_stavy> Stavy
        {
            get { return this._str_stavy; }
        }

        /// <summary>
        /// Loads only the states of phase c_faze, with descriptions translated when the translation
        /// conditions in NactiStavy hold.
        /// </summary>
        public workfl_stavy(int id_master, int c_faze)
        {
            this._str_stavy = NactiStavy(id_master, c_faze, true);
        }

        /// <summary>
        /// Same as the two-argument constructor, but preklad = false keeps popis exactly as stored
        /// in the table.
        /// </summary>
        public workfl_stavy(int id_master, int c_faze, bool preklad)
        {
            this._str_stavy = NactiStavy(id_master, c_faze, preklad);
        }

        /// <summary>
        /// Keeps the states of every phase, so the string indexer may see the same stav code more
        /// than once and returns the first one.
        /// </summary>
        public workfl_stavy(int id_master)
        {
            this._str_stavy = NactiStavy(id_master);
        }

        /// <summary>
        /// Linear search by exact, case-sensitive stav match. On a miss it returns a freshly
        /// constructed Str_workfl_stavy instead of null, so callers never receive null from this
        /// indexer.
        /// </summary>
        public Str_workfl_stavy this[string stav]
        {
            get
            {
                foreach (Str_workfl_stavy str in this._str_stavy)
                {
                    if (str.stav == stav)
                        return str;
                }

                return new Str_workfl_stavy();
            }
        }

        /// <summary>
        /// Limits stav to 16 characters through InputChecker, then looks up the blob id for the
        /// given master, phase and state. An id of 0 (the scalar default) yields an empty string
        /// without touching the blob store.
        /// </summary>
        public static string GetEmailPoznString(int id_master, int faze, string stav)
        {
            stav = InputChecker.Text(stav, 16, "stav");
            int id_email_pozn = SqlPrikaz.ExecuteScalarInt32("select id_email_pozn from workfl_stavy " +
                " where id_master=" + SqlPrikaz.ValueToString(id_master) +
                " and faze=" + SqlPrikaz.ValueToString(faze) +
                " and stav=" + SqlPrikaz.ValueToString(stav), 0);
            if (id_email_pozn == 0)
                return "";

            return SqlPrikaz.ExecuteScalarBlobString(id_email_pozn);
        }

        /// <summary>
        /// Parses the note text in the form "[key=value][key=value]". For example, "[a=1][b=2]"
        /// loses its outer brackets to become "a=1][b=2", which splits on "][" into "a=1" and "b=2"
        /// and then into two key/value pairs. An empty note gives an empty list. A piece with no
        /// '=' or with more than one '=' throws, so values cannot contain '='.
        /// </summary>
        public static List<Str_workfl_email_pozn> GetEmailPozn(int id_master, int faze, string stav)
        {
            stav = InputChecker.Text(stav, 16, "stav");
            List<Str_workfl_email_pozn> list_pozn = new List<Str_workfl_email_pozn>();

            string pozn = GetEmailPoznString(id_master, faze, stav);
            if (string.IsNullOrEmpty(pozn))
                return list_pozn;

            if (pozn.StartsWith("["))
                pozn = pozn.Substring(1);
            if (pozn.EndsWith("]"))
                pozn = pozn.Substring(0, pozn.Length - 1);
            foreach (string poz in pozn.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] index = poz.Split('=');
                if (index.Length != 2)
                {
                    throw new Exception("V definici workflow pro id master=" + id_master.ToString() +
                            " a pro stav " + stav + "není správně definována zpráva.");
                }
                Str_workfl_email_pozn wepp = new Str_workfl_email_pozn();
                wepp.Key = index[0];
                wepp.Value = index[1];
                list_pozn.Add(wepp);

            }

            return list_pozn;
        }

        /// <summary>
        /// Phase filtering runs over the full list from NactiStavy, so it shares that method's
        /// cache, translation and ordering.
        /// </summary>
        private static List<Str_workfl_stavy> NactiStavy(int id_master, int c_faze, bool preklad)
        {
            List<Str_workfl_stavy> pom_stav = new List<Str_workfl_stavy>();
            foreach (Str_workfl_stavy wfs in NactiStavy(id_master, preklad))
            {
                if (wfs.faze == c_faze)
                    pom_stav.Add(wfs);
            }

            return pom_stav;
        }

        public static List<Str_workfl_stavy> NactiStavy(int id_master)
        {
            return NactiStavy(id_master, true);
        }

        /// <summary>
        /// Entries are cached under the key "workfl_stavy." plus the master id, for example
        /// "workfl_stavy.7". Master id 0 returns an empty list without querying the database or the
        /// cache.
        /// </summary>
        public static List<Str_workfl_stavy> NactiStavy(int id_master, bool preklad)
        {
            List<Str_workfl_stavy> lst = new List<Str_workfl_stavy>();
            if (id_master == 0)
                return lst;

            object obj = CacheInfo.GetItemFromCache("workfl_stavy." + id_master.ToString());
            if (obj != null)
            {
                lst = (List<Str_workfl_stavy>)obj;
            }
            else
            {
                // The reader is closed and disposed in finally, so a failing row conversion or
                // podminky lookup does not leave it open.
                IDataReader reader = null;
                try
                {
                    reader = SqlPrikaz.ExecuteReader("select stav, popis, akce, adresat, validace, next_faze, faze, " +
                            "sys_stav2, pristup, sys_stav, oznam, id, sys_stav_as from workfl_stavy " +
                            "where id_master=" + SqlPrikaz.ValueToString(id_master), null);
                    while (reader.Read())
                    {
                        Str_workfl_stavy wfs = new Str_workfl_stavy();
                        wfs.id_master = id_master;
                        // Every text column is trimmed, and NULL becomes an empty string, so
                        // lookups compare against trimmed codes.
                        wfs.stav = GetNullOrData.GetString(reader, 0, "").Trim();
                        wfs.popis = GetNullOrData.GetString(reader, 1, "").Trim();
                        wfs.akce = GetNullOrData.GetString(reader, 2, "").Trim();
                        wfs.adresat = GetNullOrData.GetString(reader, 3, "").Trim();
                        wfs.validace = GetNullOrData.GetString(reader, 4, "").Trim();
                        wfs.next_faze = GetNullOrData.GetInt32(reader, 5);
                        wfs.faze = GetNullOrData.GetInt32(reader, 6, 0);
                        // The flag is true only when the trimmed column equals lowercase "a".
                        // NULL, "A" or any other value gives false.
                        string b = GetNullOrData.GetString(reader, 7, "").Trim();
                        wfs.sys_stav2 = b == "a";
                        wfs.pristup = GetNullOrData.GetString(reader, 8, "").Trim();
                        wfs.sys_stav = GetNullOrData.GetString(reader, 9, "").Trim();
                        wfs.oznam = GetNullOrData.GetString(reader, 10, "").Trim();
                        wfs.id = GetNullOrData.GetInt32(reader, 11, 0);
                        b = GetNullOrData.GetString(reader, 12, "").Trim();
                        wfs.sys_stav_as = b == "a";
                        // Conditions are fetched once per state row through
                        // workfl_stavy_podm.Retrieve, so loading a master with n states makes n
                        // further calls.
                        wfs.podminky = workfl_stavy_podm.Retrieve(wfs.id);
                        lst.Add(wfs);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        if (!reader.IsClosed)
                            reader.Close();
                        reader.Dispose();
                    }
                }

                // Only non-empty results are cached, so a master with no states is queried again
                // on every call.
                if (lst != null && lst.Count > 0)
                    CacheInfo.AddItemToCache("workfl_stavy." + id_master.ToString(), lst);

            }

            // Translation needs all three conditions: the caller asks for it, Globals.PrekladDat
            // is on, and the UI culture name does not start with "cs". For example, "en-US"
            // translates popis, while "cs-CZ" leaves it as stored. The cache is filled before this
            // step.
            if (preklad && Globals.PrekladDat && !System.Threading.Thread.CurrentThread.CurrentUICulture.Name.StartsWith("cs"))
            {
                List<Str_workfl_stavy> lst_stav = new List<Str_workfl_stavy>();
                for (int a = 0; a < lst.Count; a++)
                {
                    Str_workfl_stavy wfs = lst[a];
                    wfs.popis = GetNullOrData.GetStringPreklad(wfs.popis);
                    lst_stav.Add(wfs);
                }

                // For master id 3, when Zakaznik.IsCurrent matches the named customer, states are
                // returned sorted by stav in descending order as a new list. The untranslated
                // branch below applies the same rule.
                if (id_master == 3 && Zakaznik.IsCurrent("DALMEVIK"))
                    return lst_stav.OrderByDescending(sort => sort.stav).ToList();

                return lst_stav;

            }

            if (id_master == 3 && Zakaznik.IsCurrent("DALMEVIK"))
                return lst.OrderByDescending(sort => sort.stav).ToList();

            return lst;
        }

        /// <summary>
        /// Null or empty stav returns "" at once. Otherwise the code is trimmed before the length
        /// check so padded input still matches the trimmed codes. The first state matching both
        /// stav and phase wins, and "" means no match.
        /// </summary>
        public static string GetSysStav(int id_master, int faze, string stav)
        {
            if (string.IsNullOrEmpty(stav))
                return "";
            stav = stav.Trim();
            stav = InputChecker.Text(stav, 16, "stav");

            foreach (Str_workfl_stavy wf in NactiStavy(id_master))
            {
                if (wf.stav == stav && wf.faze == faze)
                    return wf.sys_stav;
            }

            return "";
        }

        /// <summary>
        /// Uses the same matching as GetSysStav but returns popis. Because NactiStavy(id_master)
        /// translates, the text can depend on the current UI culture.
        /// </summary>
        public static string GetStavText(int id_master, int faze, string stav)
        {
            if (string.IsNullOrEmpty(stav))
                return "";
            stav = stav.Trim();
            stav = InputChecker.Text(stav, 16, "stav");

            foreach (Str_workfl_stavy wf in NactiStavy(id_master))
            {
                if (wf.stav == stav && wf.faze == faze)
                    return wf.popis;
            }

            return "";
        }

        /// <summary>
        /// Reads zprava straight from the table rather than the cached list, returning "" when no
        /// row matches.
        /// </summary>
        public static string GetEmailZprava(int id_master, int faze, string stav)
        {
            stav = InputChecker.Text(stav, 16, "stav");
            return SqlPrikaz.ExecuteScalarString("select zprava from workfl_stavy " +
                " where id_master=" + SqlPrikaz.ValueToString(id_master) +
                " and faze=" + SqlPrikaz.ValueToString(faze) +
                " and stav=" + SqlPrikaz.ValueToString(stav), "");

        }

    }

    /// <summary>
    /// Writes and reads rows of the absence table through SqlPrikaz.
    /// </summary>
    public class absence
    {
        /// <summary>
        /// Overwrites any caller-supplied Uzivatel with Globals.User and passes Zdroj and
        /// Zpet_propl through InputChecker with a limit of 1 character.
        /// </summary>
        static void _preInsert(ref str_absence str)
        {
            str.Uzivatel = Globals.User;
            str.Zdroj = InputChecker.Text(str.Zdroj, 1, "str.Zdroj");
            str.Zpet_propl = InputChecker.Text(str.Zpet_propl, 1, "str.Zpet_propl");
        }

        public static void Insert(str_absence str)
        {
            _preInsert(ref str);
            // The c_dokladu value is the {0} placeholder rather than a parameter. The text goes to
            // SqlPrikaz.InsertWithSerial together with the table name and the column name
            // c_dokladu.
            StringBuilder sb = new StringBuilder(@"insert into absence(
                os_cislo
                , cislo_pom
                , kod
                , c_dokladu
                , dat_od
                , dat_do
                , dny
                , hodiny
                , hrub_prum
                , vypoc_prum
                , zpet_propl
                , datum
                , zdroj
                , id_poz
                , uzivatel
            ) values(
                @os_cislo
                , @cislo_pom
                , @kod
                , {0}
                , @dat_od
                , @dat_do
                , @dny
                , @hodiny
                , @hrub_prum
                , @vypoc_prum
                , @zpet_propl
                , @datum
                , @zdroj
                , @id_poz
                , @uzivatel
            )");
            // Each parameter name matches a @ placeholder in the statement above. There is
            // deliberately no c_dokladu parameter.
            ParametryPrikazu pp = new ParametryPrikazu();
            pp.Add(new VelmeZo("os_cislo", DbType.Decimal, str.Os_cislo));
            pp.Add(new VelmeZo("cislo_pom", DbType.Int32, str.Cislo_pom));
            pp.Add(new VelmeZo("kod", DbType.Int32, str.Kod));
            pp.Add(new VelmeZo("dat_od", DbType.Date, str.Dat_od));
            pp.Add(new VelmeZo("dat_do", DbType.Date, str.Dat_do));
            pp.Add(new VelmeZo("dny", DbType.Decimal, str.Dny));
            pp.Add(new VelmeZo("hodiny", DbType.Decimal, str.Hodiny));
            pp.Add(new VelmeZo("hrub_prum", DbType.Decimal, str.Hrub_prum));
            pp.Add(new VelmeZo("vypoc_prum", DbType.Decimal, str.Vypoc_prum));
            pp.Add(new VelmeZo("zpet_propl", DbType.String, str.Zpet_propl));
            pp.Add(new VelmeZo("datum", DbType.Date, str.Datum));
            pp.Add(new VelmeZo("zdroj", DbType.String, str.Zdroj));
            pp.Add(new VelmeZo("id_poz", DbType.Int32, str.Id_poz));
            pp.Add(new VelmeZo("uzivatel", DbType.String, str.Uzivatel));

            // The argument str.C_dokladu is never read here, so any document number set by the
            // caller is not used by this insert.
            SqlPrikaz.InsertWithSerial(sb.ToString(), "absence", "c_dokladu", true, pp);
        }

        /// <summary>
        /// Nacte seznam záznamů z absence pokud zadané podmínky odpovídají
        /// </summary>
        /// <param name="os_cisla">[Optional]Parametr pro dotazování pouze dle zadaných osobních čísel</param>
        /// <param name="kody">[Optional]Parametr pro dotazování pouze dle zadaných kódů absencí (1-8999)</param>
        /// <param name="dat_od">{Optional]Parametr pro dotazování absencí s datumem nejméně od tohoto data pokud je nenullový</param>
        /// <param name="dat_do">[Optional]Parametr pro dotazování absencí s datung nejvíce do tohoto data pokud je nenullový</param>
        /// <param name="standardni_podm_datumy">[Optional]Pokud je True, pak dotazování probíhá standardním způsobem:
        /// VÝSLEDEK MUSÍ ZAČÍNAT NEJDRIVE OTEVŘENOU ABSENCÍ. VŠECHNY ZAZNAMY ABSENCE
        /// MUSÍ MÍT VYPLNĚNÉ OBA PARAMETRY(DAT_OD, DAT_DO), JINAK BUDE VYHODNOCENA VÝJIMKA ArgumentException
        /// </param>
        public static List<str_absence> GetAbsence(List<decimal> os_cisla, List<Int16> kody,
            DateTime? dat_od, DateTime? dat_do, bool standardni_podm_datumy = false)
        {
            // Empty lists are turned into null, so they add no "IN ()" clause and do not restrict
            // the result.
            os_cisla = os_cisla == null ? null : (os_cisla.Count > 0 ? os_cisla : null);
            kody = kody == null ? null : (kody.Count > 0 ? kody : null);
            List<str_absence> lst = new List<str_absence>();
            string sql =@"SELECT a.os_cislo, a.cislo_pom, a.kod, a.c_dokladu, a.dat_od, a.dat_do, a.dny, a.hodiny, a.hrub_prum, a.vypoc_prum, a.zpet_propl
, a.datum, a.dny2, a.zdroj, a.uzivatel, a.id_poz, a.hodiny_posl "
 +" FROM absence a WHERE 1=1";
            if (os_cisla != null)
            {
                sql += " AND a.os_cislo IN ( " + string.Join(",", os_cisla) + " )";
            }
            if (kody != null)
            {
                sql += " AND a.kod IN ( " + string.Join(",", kody) + " )";
            }
            // Standard mode is an overlap test and requires both dates. For example, with 1.3 to
            // 31.3, a record from 15.2 to 5.3 is included, and an open record from 10.3 with NULL
            // dat_do is included. A record starting on 1.4 is excluded.
            if (standardni_podm_datumy)
            {
                if (!dat_od.HasValue)
                {
                    throw new ArgumentException("Hodnota parametru dat_od musí být nenulová");
                }
                if (!dat_do.HasValue)
                {
                    throw new ArgumentException("Hodnota parametru dat_do musí být nenulová");
                }
                sql += " and a.dat_od<=" + SqlPrikaz.ValueToString(dat_do)
                    + " and (a.dat_do>=" + SqlPrikaz.ValueToString(dat_od) + " or a.dat_do is null)";
            }
            else
            {
                // Without standard mode, the lower bound treats open records differently. A closed
                // record must end on or after dat_od, but an open record must start on or after
                // it. So an open record from 1.2 queried from 1.3 is excluded here, though
                // standard mode would include it.
                if (dat_od != null)
                {
                    sql += " AND ( ( a.dat_do >= " + SqlPrikaz.ValueToString(dat_od)
                        + " AND a.dat_do IS NOT NULL ) OR ( a.dat_od >= " + SqlPrikaz.ValueToString(dat_od)
                        + " AND a.dat_do IS NULL ) )";
                }
                if (dat_do != null)
                {
                    sql += " AND ( a.dat_od <= " + SqlPrikaz.ValueToString(dat_do) + " )";
                }
            }
            // Rows with zpet_propl 's' are always excluded. The explicit IS NULL keeps rows with
            // no value, which "<> 's'" alone would drop under SQL null comparison.
            sql += " and (a.zpet_propl <> 's' OR a.zpet_propl IS NULL) ";
            

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(sql, null);
                while (reader.Read())
                {
                    // Columns are read by name. Datum falls back to 1900-01-01 when NULL, while
                    // the other dates are read without an explicit default.
                    str_absence str = new str_absence();
                    str.Os_cislo = GetNullOrData.GetDecimal(reader, "os_cislo", 0);
                    str.Cislo_pom = GetNullOrData.GetInt16(reader, "cislo_pom", 0);
                    str.Kod = GetNullOrData.GetInt16(reader, "kod", 0);
                    str.C_dokladu = GetNullOrData.GetInt32(reader, "c_dokladu", 0);
                    str.Dat_od = GetNullOrData.GetDateTime(reader, "dat_od");
                    str.Dat_do = GetNullOrData.GetDateTime(reader, "dat_do");
                    str.Dny = GetNullOrData.GetDecimal(reader, "dny");
                    str.Hodiny = GetNullOrData.GetDecimal(reader, "hodiny");
                    str.Hrub_prum = GetNullOrData.GetDecimal(reader, "hrub_prum");
                    str.Vypoc_prum = GetNullOrData.GetDecimal(reader, "vypoc_prum");
                    str.Zpet_propl = GetNullOrData.GetString(reader, "zpet_propl", null, true);
                    str.Datum = GetNullOrData.GetDateTime(reader, "datum", new DateTime(1900, 1, 1));
                    str.Dny2 = GetNullOrData.GetDecimal(reader, "dny2");
                    str.Zdroj = GetNullOrData.GetString(reader, "zdroj", null, true);
                    str.Uzivatel = GetNullOrData.GetString(reader, "uzivatel", null, true);
                    str.Id_poz = GetNullOrData.GetInt32(reader, "id_poz", 0);
                    str.Hodiny_posl = GetNullOrData.GetDecimal(reader, "hodiny_posl");

                    lst.Add(str);
                }
            }
            finally
            {
                // Closes and disposes the reader even when a row conversion throws, mirroring the
                // cleanup in NactiStavy.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                        reader.Close();

                    reader.Dispose();
                }
            }
            return lst;
        }
    }
}
