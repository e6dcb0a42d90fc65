/*
 * Stores and reads the prtl_zastup records for deputising. A record with indik "1" lets a person
 * stand in for a person, "3" lets someone stand in for a work position, and "2" marks a deputising
 * that has been switched on. Reads go through the inherited Retrieve with RetrieveArgs, whose
 * fields the DataBind override turns into a parameterised select and enriched rows. The Get
 * methods flatten those rows into Str_zastup lists. Writes are static and go through Insert. Times
 * are stored as DateTimeToString17 strings and compared as strings in SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Systemizace;
using AlriDor.Sestavy;
using System.ComponentModel;
using AlriDor.Security;
using AlriDor.ASServer;
using static AlriDor.Pozadavky.Prtl_zastup;
using static AlriDor.Funkce.Pracovnik;
using AlriDor.Extensions;
using static AlriDor.Data.ParametryPrikazu;
using static AlriDor.Funkce.F_DateTime;
using static AlriDor.Data.SqlPrikaz;
using System.Data.SqlTypes;
using static AlriDor.Data.GetNullOrData;
using static AlriDor.Globals;
using static AlriDor.Extensions.ObjectExtensions;
using static AlriDor.Extensions.StringExtensions;
using AlriDor.Obecne;
using static AlriDor.Prava.PravaAkce;
using static AlriDor.Data.SqlPrikaz;
using static AlriDor.Data.GetNullOrData;
using AlriDor.PracovniMista;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Typovaný dataset pro tabulku Prtl_zastup.
    /// </summary>
    [DataObject()]
    [Author("AB", "2012-06-11")]
    public class Prtl_zastup : SestavaParent
    {
        /// <summary>ID ulohy v AS pro oznameni</summary>
        public int? AS_Uloha { get; set; }

        /// <summary>Metoda vrací osobní čísla, která se mohou v ASZV zastupovat za Osobní čísla daného pracovníka.</summary>
        /// <param name="os_cislo">Osobní číslo pracovníka</param>
        /// <param name="datum">Datum, ke kterému se zastupování určuje</param>
        /// <param name="indik">indikátor</param>
        /// <returns>Seznam osobních čísel, která může zadaný pracovník zastupovat</returns>
        public List<Str_zastup> GetZastupovane(decimal os_cislo, DateTime datum, string indik)
        {
            // Only the value returned by InputChecker.CeleCislo is used from here on, both in the
            // query and in the rows read back.
            indik = InputChecker.CeleCislo(indik, "indik");
            var zastupovane = new List<Str_zastup>();
            // These arguments reach DataBind as OsCislo, DatumOd and OAS0, so the rows are those
            // where os_cislo is the zastupce and the record is valid at datum; vse false keeps the
            // date filter on.
            var dt = Retrieve(os_cislo, datum, indik, false);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var str = new Str_zastup();
                str.zastupce = os_cislo;
                // Each row's zastupovany is a person the given worker may stand in for. The worker
                // goes into zastupce, so every entry describes the same pair direction.
                str.zastupovany = Convert.ToDecimal(dt.Rows[i]["zastupovany"]);
                // When the column is DBNull, role_id is not set and keeps whatever value a new
                // Str_zastup starts with.
                if (dt.Rows[i]["role_id"] != DBNull.Value)
                    str.role_id = Convert.ToInt32(dt.Rows[i]["role_id"]);
                zastupovane.Add(str);
            }
            return zastupovane;
        }

        /// <summary>Metoda vrací osobní čísla, která mohou v ASZV zastupovat zadaného pracovníka.</summary>
        /// <param name="os_cislo">Osobní číslo pracovníka</param>
        /// <param name="datum">Datum, ke kterému se zastupování určuje</param>
        /// <param name="indik">indikátor</param>
        /// <returns>Seznam osobních čísel, která můžou zastupovat zadaného pracovníka</returns>
        public List<Str_zastup> GetZastupce(decimal os_cislo, DateTime datum, string indik)
        {
            indik = InputChecker.CeleCislo(indik, "indik");
            var zastupce = new List<Str_zastup>();
            // Only OADec1 and DatumOd identify the person here. With OsCislo left at 0, DataBind
            // takes its "zastupovany=" branch, so the rows are records where os_cislo is the one
            // being represented.
            var args = new RetrieveArgs();
            args.OADec1 = os_cislo;
            args.DatumOd = datum;
            args.OAS0 = indik;
            // OAB1 false keeps DataBind's validity filter, so only records with cas_od <= datum
            // and an open or later cas_do are returned.
            args.OAB1 = false;
            var dt = Retrieve(args);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // A row names its deputy either directly in zastupce or through a deputy work
                // position in id_prac_mista_zastupce. A direct person takes precedence when both
                // are present.
                if (dt.Rows[i]["zastupce"] != DBNull.Value)
                {
                    var str = new Str_zastup();
                    str.zastupce = Convert.ToDecimal(dt.Rows[i]["zastupce"]);
                    str.zastupovany = os_cislo;
                    if (dt.Rows[i]["role_id"] != DBNull.Value)
                        str.role_id = Convert.ToInt32(dt.Rows[i]["role_id"]);
                    // oznam is always a string in DataBind's rows, defaulting to "1", so
                    // Convert.ToString here does not meet DBNull.
                    str.oznam = Convert.ToString(dt.Rows[i]["oznam"]);
                    str.as_ulohy = dt.Rows[i]["as_ulohy"].SafeString();

                    // When AS_Uloha is set, the general oznam is replaced by the setting stored
                    // for that task in as_ulohy, if the text has one.
                    _oznamProUlohu(ref str);

                    zastupce.Add(str);
                }
                else if (dt.Rows[i]["id_prac_mista_zastupce"] != DBNull.Value)
                {
                    int id = Convert.ToInt32(dt.Rows[i]["id_prac_mista_zastupce"]);
                    // The deputy position is expanded into the people holding it on today's date
                    // (DateTime.Now.Date), not on the datum argument.
                    var lstPomery = Prac_pom.GetPomeryPodleMista(id, DateTime.Now.Date);

                    // One entry is made for each employment relation on the position. A position
                    // with no current holder adds nothing to the list.
                    foreach (StrPracPom pom in lstPomery)
                    {
                        var str = new Str_zastup();
                        str.zastupovany = os_cislo;
                        // id_prac_mista_zastupce is kept so callers can tell the deputy came
                        // through a position rather than being named directly.
                        str.id_prac_mista_zastupce = id;
                        str.zastupce = pom.OsCislo;
                        if (dt.Rows[i]["role_id"] != DBNull.Value)
                            str.role_id = Convert.ToInt32(dt.Rows[i]["role_id"]);
                        str.oznam = Convert.ToString(dt.Rows[i]["oznam"]);
                        str.as_ulohy = dt.Rows[i]["as_ulohy"].SafeString();

                        _oznamProUlohu(ref str);

                        zastupce.Add(str);
                    }
                }
            }
            return zastupce;
        }

        /// <summary>Metoda vrací osobní čísla, která mohou za toto pracovní místo v ASZV zastupovat</summary>
        /// <param name="id_mista">ID pracovního místa</param>
        /// <returns>Seznam osobních čísel, která můžou zastupovat za zadané prac. místo</returns>
        public List<Str_zastup> GetZastupceZaMisto(int id_mista)
        {
            var zastupce = new List<Str_zastup>();
            // This overload sets OAS0 "3" and IdPracmista, so DataBind selects position
            // permissions for id_mista that are valid now.
            var dt = Retrieve(id_mista, DateTime.Now, false);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // os_cislo stays 0 when zastupce is DBNull. A stored zastupce of 0 also ends up in
                // the position branch below.
                decimal os_cislo = (default(decimal));
                if (dt.Rows[i]["zastupce"] != DBNull.Value)
                {
                    os_cislo = Convert.ToDecimal(dt.Rows[i]["zastupce"]);
                }

                if (os_cislo != 0)
                {
                    var str = new Str_zastup();
                    // The value is read again from the row, but it is the same one already checked
                    // to be non-zero.
                    str.zastupce = Convert.ToDecimal(dt.Rows[i]["zastupce"]);
                    // id_prac_mista is the position being represented. In the else branch
                    // id_prac_mista_zastupce holds the position the deputies come from.
                    str.id_prac_mista = id_mista;
                    if (dt.Rows[i]["role_id"] != DBNull.Value)
                        str.role_id = Convert.ToInt32(dt.Rows[i]["role_id"]);
                    str.oznam = Convert.ToString(dt.Rows[i]["oznam"]);
                    // DataBind always writes potl_delegaci as a bool (true only for a stored 1),
                    // so the conversion does not meet DBNull.
                    str.potl_delegaci = Convert.ToBoolean(dt.Rows[i]["potl_delegaci"]);
                    str.as_ulohy = dt.Rows[i]["as_ulohy"].SafeString();

                    _oznamProUlohu(ref str);

                    zastupce.Add(str);
                }
                else
                {
                    if (dt.Rows[i]["id_prac_mista_zastupce"] != DBNull.Value)
                    {
                        int id = Convert.ToInt32(dt.Rows[i]["id_prac_mista_zastupce"]);
                        // As in GetZastupce, the deputy position is resolved to its holders on
                        // today's date.
                        var lstPomery = Prac_pom.GetPomeryPodleMista(id, DateTime.Now.Date);

                        foreach (StrPracPom pom in lstPomery)
                        {
                            var str = new Str_zastup();
                            str.id_prac_mista = id_mista;
                            str.id_prac_mista_zastupce = id;
                            str.zastupce = pom.OsCislo;
                            if (dt.Rows[i]["role_id"] != DBNull.Value)
                                str.role_id = Convert.ToInt32(dt.Rows[i]["role_id"]);
                            str.oznam = Convert.ToString(dt.Rows[i]["oznam"]);
                            str.potl_delegaci = Convert.ToBoolean(dt.Rows[i]["potl_delegaci"]);
                            str.as_ulohy = dt.Rows[i]["as_ulohy"].SafeString();

                            _oznamProUlohu(ref str);

                            zastupce.Add(str);
                        }
                    }
                }
            }
            return zastupce;
        }

        /// <summary>Metoda vrací příznak zastupování v ASZV</summary>
        /// <param name="os_cislo">Osobní číslo pracovníka</param>
        public Str_zastup GetZastupovaneho(decimal os_cislo)
        {
            // Both records start with zastupovany 0. Callers receive that 0 whenever no deputising
            // is in effect or it has just been ended.
            Str_zastup aut_zastup = new Str_zastup(); // automaticky vypnout
            Str_zastup man_zastup = new Str_zastup(); // manualni vypnout

            aut_zastup.zastupovany = 0;
            man_zastup.zastupovany = 0;

            // zjištění - edituju, nebo zastupuju
            List<Str_zastup> zastupovane = GetZastupovane(os_cislo, DateTime.Now, "2"); // Edituju ?
            List<Str_zastup> manualni_zastup = GetZastupovane(os_cislo, DateTime.Now, "1");
            // With nothing switched on, the method falls through and returns aut_zastup still at
            // 0.
            if (zastupovane.Count > 0)
            {
                aut_zastup = zastupovane[0];
                // A switched-on deputising with no valid manual permission behind it is ended at
                // once, and the empty record is returned.
                if (manualni_zastup.Count == 0)
                {
                    // The end time is the end of the latest manual permission that has already
                    // expired, or now if there is none. UkoncitZapnuti then subtracts one second
                    // from it.
                    DateTime datum_posl_povoleni = _getDatumPoslPovoleni(zastupovane[0].zastupovany.Value, os_cislo);
                    // The deputy in the record that gets ended is taken from OsCisloAktUser by
                    // this overload, not from os_cislo.
                    UkoncitZapnuti(zastupovane[0].zastupovany.Value, datum_posl_povoleni);
                    return man_zastup;
                }
                else
                {
                    // Nachazi se v mezi manualne zastupovanych? JSou ještě další zastupovaní?
                    bool is_inside = false;
                    // Only the first switched-on record is checked. Example: switched on for 1002
                    // with permissions for 1001 and 1002 returns the 1002 record; with a
                    // permission only for 1001 it is ended and 0 is returned.
                    for (int j = 0; j < manualni_zastup.Count; j++)
                    {
                        if (manualni_zastup[j].zastupovany == zastupovane[0].zastupovany)
                        {
                            is_inside = true;
                            break;
                        }
                    }

                    if (!is_inside)
                    {
                        DateTime datum_posl_povoleni = _getDatumPoslPovoleni(zastupovane[0].zastupovany.Value, os_cislo);
                        UkoncitZapnuti(zastupovane[0].zastupovany.Value, datum_posl_povoleni);
                        return man_zastup;
                    }

                }
            }

            return aut_zastup;
        }

        /// <summary>Vrací konec posledního již skončeného povolení, jinak aktuální čas</summary>
        private static DateTime _getDatumPoslPovoleni(decimal zastupovany, decimal zastupce)
        {
            // Looks only at manual permissions for this pair (indik '1', uziti null) whose cas_do
            // is already earlier than now, and takes the latest end.
            string sql =
            @"select max(cas_do) from prtl_zastup " +
            @" where indik='1' and zastupovany=@zastupovany " +
            @" and zastupce=@zastupce " +
            @" and cas_do<@cas " +
            @" and uziti is null";

            var parametry = new ParametryPrikazu
            {
                new VelmeZo("zastupovany", System.Data.DbType.Decimal, zastupovany),
                new VelmeZo("zastupce", System.Data.DbType.Decimal, zastupce),
                new VelmeZo("cas", System.Data.DbType.String, DateTimeToString17(DateTime.Now))
            };

            // An empty default and Trim make a NULL max (no expired permission) come back as an
            // empty string, which is then turned into the current time.
            var retString = SqlPrikaz.ExecuteScalarString(sql, parametry, "").Trim();
            if (string.IsNullOrEmpty(retString))
                return DateTime.Now;
            else
                return String17ToDateTime(retString);
        }


        /// <summary>Vložit nový záznam cestou webové služby - ukládají se pouze manuální oprávnění</summary>
        /// <param name="str">Záznam pro vložení</param>
        public static long InsertPovoleni(Str_zastup str)
        {
            // A zero-length interval or a person deputising for themselves is rejected with -1 and
            // nothing is written.
            if (str.cas_od == str.cas_do)
                return -1;
            if (str.zastupce == str.zastupovany)
                return -1;
            // A record tied to a work position becomes kind "3", any other becomes "1". An indik
            // already set on str is overwritten.
            str.indik = str.id_prac_mista != null ? "3" : "1";

            // Returns the new id from Insert, which also runs the task-setting propagation for
            // these two kinds.
            return Insert(str);
        }

        /// <summary>Zapne dynamický zástup pracovníka za pracovní místo</summary>
        /// <param name="os_cislo">Os. číslo zástupce</param>
        /// <param name="id_mista">ID pracovního místa</param>
        public static void DynamickyZastupOn(decimal os_cislo, int id_mista)
        {
            // Both identifiers must be positive, otherwise ArgumentException is thrown before the
            // database is touched.
            if (os_cislo <= 0)
                throw new ArgumentException("Neplatné os. číslo pro zapnutí dynamického zástupu.", "os_cislo");
            if (id_mista <= 0)
                throw new ArgumentException("Neplatné ID prac. místa pro zapnutí dynamického zástupu.", "id_mista");

            // Any open dynamic deputising of this worker is closed first, so this path leaves at
            // most one open dynamic record per deputy.
            DynamickyZastupOff(os_cislo);
            try
            {
                var str = new Str_zastup();
                str.id_prac_mista = id_mista;
                // A dynamic record names only the position and the deputy; zastupovany stays NULL
                // and cas_do stays open until DynamickyZastupOff closes it.
                str.zastupovany = null;
                str.zastupce = os_cislo;
                str.cas_od = DateTime.Now;
                str.cas_do = null;
                str.indik = "3";
                // Insert stores dynamicky true as 'a', the value the Off and Get queries filter
                // on.
                str.dynamicky = true;
                Insert(str);
            }
            catch (Exception ex)
            {
                // The inner exception is kept, so the original database error stays available to
                // callers.
                throw new Exception("Chyba při zapínání dynamického zástupu: " + ex.Message, ex);
            }
        }

        /// <summary>Vypne dynamický zástup pracovníka</summary>
        /// <param name="os_cislo">Os. číslo zástupce</param>
        public static void DynamickyZastupOff(decimal os_cislo)
        {
            if (os_cislo <= 0)
                throw new ArgumentException("Neplatné os. číslo pro vypnutí dynamického zástupu.", "os_cislo");

            try
            {
                // Setting cas_do to now and clearing dynamicky keeps the row as history. Because
                // dynamicky becomes NULL, a later call no longer matches it and its end time is
                // not overwritten.
                var SQL = "update prtl_zastup set cas_do=@cas, dynamicky=null where zastupce=@zastupce and indik='3' and dynamicky='a'";

                var param = new ParametryPrikazu
                {
                    new VelmeZoOsCislo("zastupce", os_cislo),
                    new VelmeZoString("cas", DateTimeToString17(DateTime.Now))
                };

                // All open dynamic records of the deputy are closed by this one statement,
                // whatever position they were for.
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery(SQL, ref param, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Chyba při vypínání dynamického zástupu: " + ex.Message, ex);
            }
        }

        /// <summary>Vrací pracovní místo, za které pracovník právě dynamicky zastupuje</summary>
        /// <param name="os_cislo">Os. číslo zástupce</param>
        public static (int, string) DynamickyZastupGet(decimal os_cislo)
        {
            // A non-positive os_cislo is rejected the same way as in DynamickyZastupOn.
            if (os_cislo <= 0)
                throw new ArgumentException("Neplatné os. číslo pro vypnutí dynamického zástupu.", "os_cislo");

            int id_mista = 0;
            try
            {
                // A record counts when it started at or before now and its end is after now or
                // still open.
                string sql = "select id_prac_mista from prtl_zastup where zastupce=@zastupce and indik='3' and dynamicky='a'" +
                             " and cas_od<=@cas and (cas_do>@cas or cas_do is null)";

                var param = new ParametryPrikazu
                {
                    new VelmeZoOsCislo("zastupce", os_cislo),
                    new VelmeZoString("cas", DateTimeToString17(DateTime.Now))
                };

                using (var dr = SqlPrikaz.ExecuteReader(sql, ref param))
                {
                    // Only the first matching row is read; a NULL id_prac_mista gives 0.
                    if (dr.Read())
                        id_mista = GetNullOrData.GetInt32(dr, 0, 0);
                }

                // The position name is looked up only for a found id. Otherwise the result is (0,
                // null), which callers can test for.
                if (id_mista > 0)
                {
                    string nazev = PracMisto.CelyNazev(id_mista);
                    return (id_mista, nazev);
                }
                return (0, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Chyba při vypínání dynamického zástupu: " + ex.Message, ex);
            }
        }

        /// <summary>Vložit nový záznam z datové vrtsvy - ukládají se pouze manuální oprávnění</summary>
        public static void InsertPovoleni(int? id_prac_mista, int? id_prac_mista_zastupce, decimal? zastupovany,
            decimal zastupce, DateTime cas_od,
            DateTime? cas_do, int? role_id,
            string uziti, int? poradi, string oznam, bool potl_delegaci, string as_nastaveni, bool as_all_zastupy)
        {
            // A record that names both a deputy position and a represented person is dropped
            // without writing anything.
            if (id_prac_mista_zastupce != null && zastupovany != null)
                return;

            // The record must represent a person or a position; with neither, nothing is stored.
            if (zastupovany != null || id_prac_mista != null)
            {
                // A start in the past is moved to now, so a new permission never begins before it
                // is saved.
                if (cas_od < DateTime.Now)
                    cas_od = DateTime.Now;
                // Goes through the Str_zastup overload so its -1 checks and indik choice apply.
                // Its returned id is discarded here.
                InsertPovoleni(new Str_zastup()
                {
                    id_prac_mista = id_prac_mista,
                    id_prac_mista_zastupce = id_prac_mista_zastupce,
                    zastupovany = zastupovany,
                    zastupce = zastupce,
                    cas_od = cas_od,
                    cas_do = cas_do,
                    role_id = role_id,
                    uziti = uziti,
                    poradi = poradi,
                    oznam = oznam,
                    potl_delegaci = potl_delegaci,
                    as_ulohy = as_nastaveni,
                    as_all_zastupy = as_all_zastupy
                });
            }
        }

        /// <summary>Vložit nový záznam pro zapnutí zástupu</summary>
        /// <param name="str">Záznam pro vložení</param>
        public static long InsertZapnuti(Str_zastup str)
        {
            // Self-deputising is refused with -1. Unlike InsertPovoleni, equal start and end times
            // are allowed here.
            if (str.zastupce == str.zastupovany)
                return -1;
            // Switch-on records are always kind "2", so Insert skips task propagation for them.
            str.indik = "2";
            return Insert(str);
        }

        /// <summary>Vložit nový záznam pro zapnutí - hledá oprávnění automaticky podle dat uživatele</summary>
        public static bool InsertZapnuti(decimal zastupovany, out int? role_id)
        {
            long? id;
            // The current user is the deputy. The new record's id is obtained but not passed on.
            return InsertZapnuti(zastupovany, OsCisloAktUser, out role_id, out id);
        }

        /// <summary>Vložit nový záznam pro zapnutí - hledá oprávnění automaticky podle dat uživatele</summary>
        public static bool InsertZapnuti(decimal zastupovany, decimal zastupce, out int? role_id, out long? id)
        {
            // Both out values start as null, so a false return leaves them null.
            role_id = null;
            id = null;

            var pp = new Prtl_zastup();
            // This overload returns kind "2" records valid now where zastupce is the deputy. Any
            // such row means a deputising is already running.
            var zastupovane_dt = pp.RetrieveZapnute(zastupce, DateTime.Now, false);

            //Pokud zástupce již má zapnutý zástup, další zástup zapnout nelze
            if (zastupovane_dt.Rows.Count > 0)
                return false;

            // DataBind treats OADec1 plus OsCislo as a pair query, so this returns kind "1"
            // permissions between the two that are valid now, regardless of any date argument.
            var dt = pp.RetrievePovoleni(zastupce, zastupovany);
            var str = new Str_zastup();
            str.zastupovany = zastupovany;
            str.zastupce = zastupce;
            str.cas_od = DateTime.Now;
            // The first matching permission supplies the notification setting; a non-string value
            // (DBNull) falls back to "1".
            str.oznam = dt.Rows[0]["oznam"] is string ? dt.Rows[0]["oznam"] as string : "1";
            if (dt.Rows[0]["role_id"] != DBNull.Value)
            {
                // role_id is copied both into the new record and into the out parameter for the
                // caller.
                str.role_id = Convert.ToInt32(dt.Rows[0]["role_id"]);
                role_id = str.role_id;
            }

            // The new record starts now with an open end; UkoncitZapnuti or
            // UkoncitZapnutiProZastupce later close it.
            id = InsertZapnuti(str);
            return true;
        }

        /// <summary>Vložit nový záznam do databáze</summary>
        /// <param name="str">Záznam pro vložení</param>
        private static long Insert(Str_zastup str)
        {
            // indik is replaced by the value returned from InputChecker.CeleCislo before it
            // reaches the insert and the kind check below.
            str.indik = InputChecker.CeleCislo(str.indik, "indik");
            // A missing notification setting is stored as "1", the same default DataBind applies
            // when reading.
            if (str.oznam == null)
                str.oznam = "1";

            decimal? zast_dle = null;
            // A deputy of 0 is written as NULL, so rows that have only a deputy position keep
            // zastupce empty.
            if (str.zastupce != 0)
                zast_dle = str.zastupce;

            string as_ulohy1 = null;
            string as_ulohy2 = null;
            // The task-setting text is split across two columns; DataBind and GetASUlohyPodleId
            // join them again.
            _rozdelUlohy(str.as_ulohy, out as_ulohy1, out as_ulohy2);

            string dtm_do = null;
            // A null end time is stored as NULL, meaning the record stays open.
            if (str.cas_do != null)
            {
                dtm_do = DateTimeToString17(str.cas_do.Value);
            }


            // The id value is the {0} placeholder. The statement goes to InsertWithSerial together
            // with the table and key column names, and its return value is used as the new id.
            string store_proc = "insert into prtl_zastup" +
                   " (id, id_prac_mista, id_pm_zastupce, zastupovany, zastupce, cas_od, cas_do," +
                   "  role_id, uziti, poradi, indik, oznam, potl_delegaci, as_ulohy1, as_ulohy2, dynamicky)" +
                   " values" +
                   "({0}, @id_prac_mista, @id_pm_zastupce, @zastupovany, @zastupce, @cas_od, @cas_do," +
                   " @role_id, @uziti, @poradi, @indik, @oznam, @potl_delegaci, @as_ulohy1, @as_ulohy2, @dynamicky)";

            // Times go in as DateTimeToString17 strings and potl_delegaci as 1/0, the forms the
            // select in DataBind reads back.
            var param = new ParametryPrikazu
            {
                new VelmeZo("id_prac_mista", System.Data.DbType.Int32, str.id_prac_mista),
                new VelmeZo("id_pm_zastupce", System.Data.DbType.Int32, str.id_prac_mista_zastupce),
                new VelmeZo("zastupovany",  System.Data.DbType.Decimal, str.zastupovany),
                new VelmeZo("zastupce",  System.Data.DbType.Decimal, zast_dle),
                new VelmeZo("cas_od",  System.Data.DbType.String, DateTimeToString17(str.cas_od)),
                new VelmeZo("cas_do",  System.Data.DbType.String, dtm_do),
                new VelmeZo("role_id",  System.Data.DbType.Int32, str.role_id),
                new VelmeZo("uziti", System.Data.DbType.String, str.uziti),
                new VelmeZo("poradi", System.Data.DbType.Int32, str.poradi),
                new VelmeZo("indik", System.Data.DbType.String, str.indik),
                new VelmeZo("oznam", System.Data.DbType.String, str.oznam),
                new VelmeZo("potl_delegaci", System.Data.DbType.Int16, str.potl_delegaci ? 1 : 0),
                new VelmeZo("as_ulohy1", System.Data.DbType.String, as_ulohy1),
                new VelmeZo("as_ulohy2", System.Data.DbType.String, as_ulohy2),
                 new VelmeZo("dynamicky", System.Data.DbType.String, str.dynamicky ? "a" : null )
            };

            // The id returned here is the value every caller gets back.
            var id = InsertWithSerial(store_proc, "prtl_zastup", "id", true, param);

            // Only permission records (kinds "1" and "3") may copy their task settings to all
            // active permissions and remove the ASULOHY session variable; switch-on records do
            // neither.
            if (str.indik == "1" || str.indik == "3")
            {
                NastavUlohyProVsechnyZastupy(str.as_all_zastupy, str.as_ulohy);

                SessionInfo.RemoveVariable("ASULOHY");

            }

            return id;
        }

        /// <summary>
        /// Null or empty input leaves both outputs null. Otherwise the text is cut with
        /// SplitByLength(900), the first piece goes to as_ulohy1, and as_ulohy2 gets the second
        /// only when there is more than one piece.
        /// </summary>
        private static void _rozdelUlohy(string as_nastaveni, out string as_ulohy1, out string as_ulohy2)
        {
            as_ulohy1 = null;
            as_ulohy2 = null;
            if (!string.IsNullOrEmpty(as_nastaveni))
            {
                var parts = as_nastaveni.SplitByLength(900).ToArray();
                if (parts.Length > 1)
                {
                    as_ulohy1 = parts[0];
                    as_ulohy2 = parts[1];
                }
                else
                    as_ulohy1 = parts[0];
            }
        }

        /// <summary>
        /// Does nothing unless as_all_zastupy is true; a null flag counts as false.
        /// </summary>
        public static void NastavUlohyProVsechnyZastupy(bool? as_all_zastupy, string as_nastaveni)
        {
            if (as_all_zastupy != null && as_all_zastupy.GetValueOrDefault())
            {
                string as_ulohy1 = null;
                string as_ulohy2 = null;
                _rozdelUlohy(as_nastaveni, out as_ulohy1, out as_ulohy2);

                // The update has no person or position filter. It overwrites the task settings of
                // every kind "1" and "3" record that ends now or later or has no end.
                string store_proc = "update prtl_zastup set as_ulohy1=@as_ulohy1, as_ulohy2=@as_ulohy2" +
                                    " where indik in ('1', '3') and (cas_do>=@nyni or cas_do is null)";

                var param = new ParametryPrikazu
                {
                    new VelmeZo("as_ulohy1", System.Data.DbType.String, as_ulohy1),
                    new VelmeZo("as_ulohy2", System.Data.DbType.String, as_ulohy2),
                    new VelmeZo("nyni", System.Data.DbType.String, DateTimeToString17(DateTime.Now))
                };

                AlriDor.Data.SqlPrikaz.ExecuteNonQuery(store_proc, true, param);
            }

        }


        public static void UkoncitZapnutiProZastupce(decimal os_cislo)
        {
            // Ends at one second before now, so a record is no longer valid at the current moment.
            var d = DateTimeToString17(DateTime.Now.AddSeconds(-1));
            // Touches only switch-on records (indik '2') of this deputy that are still open or end
            // later. Records already ended before that moment keep their cas_do.
            var SQL = @"update prtl_zastup
			   set cas_do=@cas 
			 where zastupce=@zastupce 
			   and (cas_do IS NULL OR cas_do>@cas)
               and indik='2'";

            var param = new ParametryPrikazu
            {
                new VelmeZo("zastupce", System.Data.DbType.Decimal, os_cislo),
                new VelmeZo("cas", System.Data.DbType.String, d)
            };

            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(SQL, ref param, true);

        }

        public static void UkoncitZapnuti(decimal os_cislo)
        {
            // Ends the current user's switch-on for os_cislo as of now.
            UkoncitZapnuti(os_cislo, DateTime.Now);
        }

        public static void UkoncitZapnuti(decimal os_cislo, DateTime cas_do)
        {
            // The deputy is always the current user in this overload.
            UkoncitZapnuti(os_cislo, OsCisloAktUser, cas_do);
        }

        public static void UkoncitZapnuti(decimal zastupovany, decimal zastupce, DateTime cas_do)
        {
            // One second is taken off, so the record stops just before cas_do. Example: cas_do
            // 10:00:00 is stored as 09:59:59.
            var d = DateTimeToString17(cas_do.AddSeconds(-1));
            // Limited to kind '2' records of this exact pair that are still open or end after the
            // new time; earlier-ended records keep their end.
            var SQL = @"update prtl_zastup
			   set cas_do=@cas 
			 where zastupovany=@zastupovany 
			   and zastupce=@zastupce 
			   and (cas_do IS NULL OR cas_do>@cas)
               and indik='2'";

            var param = new ParametryPrikazu
            {
                new VelmeZo("zastupovany", System.Data.DbType.Decimal, zastupovany),
                new VelmeZo("zastupce", System.Data.DbType.Decimal, zastupce),
                new VelmeZo("cas", System.Data.DbType.String, d)
            };
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(SQL, ref param, true);
        }

        /// <summary>Metoda vrací oprávnění k zástupu</summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrievePovoleni(string rozsah)
        {
            var args = new RetrieveArgs();
            // Asks for both permission kinds. With no person, date or id set, DataBind limits the
            // rows to the current user as represented person unless the user is a SuperUser or has
            // the UmoznitZastupAZmenaClovekaZdroje right.
            args.OAS0 = "1,3";
            // Any non-empty rozsah sets OAS1 "all", which also includes records with a value in
            // uziti.
            if (!string.IsNullOrEmpty(rozsah))
            {
                args.OAS1 = "all"; // vse
            }
            return Retrieve(args);
        }

        /// <summary>Metoda vrací oprávnění k zástupu</summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrievePovoleni(bool platne, string rozsah)
        {
            var table = RetrievePovoleni(rozsah);
            if (platne)
            {
                // The filter uses DataTable.Select with #...# date literals in the sortable "s"
                // format, checking validity now in memory rather than in SQL.
                if (table.Select("cas_od<=#" + DateTime.Now.ToString("s") + "# and " +
                            "(cas_do>=#" + DateTime.Now.ToString("s") + "# or cas_do is null)").Length > 0)

                    table = table.Select("cas_od<=#" + DateTime.Now.ToString("s") + "# and " +
                              "(cas_do>=#" + DateTime.Now.ToString("s") + "# or cas_do is null)").CopyToDataTable();
                else
                    table.Rows.Clear();
            }
            return table;
        }

        /// <summary>Metoda vrací seznam užití</summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznamUziti()
        {
            var dt = new DataTable();
            dt.Columns.Add("popis", typeof(string));
            dt.Columns.Add("hodnota", typeof(string));
            var row = dt.Rows.Add();
            row["popis"] = "KS portál";
            // The string "null" is the key DataBind gives to records whose uziti is empty, so the
            // lookup finds the portal text.
            row["hodnota"] = "null";

            // The extra usage option exists only when Zakaznik.IsCurrent reports this customer
            // code.
            if (Zakaznik.IsCurrent("QUALATRO_KRAJ"))
            {
                var row2 = dt.Rows.Add();
                row2["popis"] = "Externí aplikace";
                row2["hodnota"] = "e";
            }

            return dt;
        }

        /// <summary>Metoda vrací oznám</summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable OznamValues(bool emptyRow)
        {
            var dt = new DataTable();
            dt.Columns.Add("popis", typeof(string));
            dt.Columns.Add("hodnota", typeof(string));
            // The blank first row gives an empty choice. DataBind calls this with false, so the
            // blank is never a lookup key there.
            if (emptyRow)
            {
                var row0 = dt.Rows.Add();
                row0["popis"] = "";
                row0["hodnota"] = "";
            }

            // The codes are "1" for both parties, "2" for the deputy only and "3" for the
            // represented person only, matching the texts added.
            var row = dt.Rows.Add();
            row["popis"] = "zastupovanému i zástupci";
            row["hodnota"] = "1";

            var row2 = dt.Rows.Add();
            row2["popis"] = "pouze zástupci";
            row2["hodnota"] = "2";

            var row3 = dt.Rows.Add();
            row3["popis"] = "pouze zástupovanému";
            row3["hodnota"] = "3";

            return dt;
        }

        /// <summary>Metoda vrací oprávnění k zástupu</summary>
        /// <param name="id">Id pro získání oprávnění</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrievePovoleni(long id)
        {
            var args = new RetrieveArgs();
            // id is cast to int. A positive OAI1 makes DataBind select by id alone, skipping the
            // person and date filters.
            args.OAI1 = (int)id;
            args.OAS0 = "1,3";
            // Also returns records with uziti set, so any permission record of kind 1 or 3 can be
            // loaded by id.
            args.OAS1 = "all";
            return Retrieve(args);
        }

        /// <summary>Metoda vrací oprávnění k zástupu pro pracovní místo</summary>
        /// <param name="zastupce">Os. číslo pracovníka</param>
        /// <param name="datum">Datum</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrievePovoleniPM(decimal zastupce, DateTime datum)
        {
            var args = new RetrieveArgs();
            // With OAS0 "3", DataBind matches the person as zastupce or any position that person
            // holds today as id_pm_zastupce, and then applies the date filter.
            args.OsCislo = zastupce;
            args.DatumOd = datum;
            args.OAS0 = "3";
            return Retrieve(args);
        }

        /// <summary>Metoda vrací oprávnění k zástupu - staví do kontejneru</summary>
        public List<int> RetrievePovoleniPMList(decimal zastupce)
        {
            var lst = new List<int>();

            // Zde by se zástupy za místo nedávaly, protože možná zastupuju uživatele a on na svém místě zastupuje, ale zastupuje jak on, tak já
            if (Parametry.ParametrCti("PotlZsZamMisto") == "a" &&
                zastupce == OsCisloAktUserNeboZastupovany && OsCisloAktUser != OsCisloAktUserNeboZastupovany)
            {
                return lst;
            }

            var dt = RetrievePovoleniPM(zastupce, DateTime.Now);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Rows without id_prac_mista are skipped, so the list holds only positions.
                if (dt.Rows[i]["id_prac_mista"] != DBNull.Value)
                    lst.Add(Convert.ToInt32(dt.Rows[i]["id_prac_mista"]));
            }
            return lst;
        }

        /// <summary>Metoda vrací oprávnění k zástupu</summary>
        /// <param name="zastupce">Os. číslo zástupce</param>
        /// <param name="zastupovany">Os. číslo zastupovaného</param>
        public DataTable RetrievePovoleni(decimal zastupce, decimal zastupovany)
        {
            // Setting both person fields selects DataBind's pair branch, which checks validity
            // against now.
            var args = new RetrieveArgs();
            args.OADec1 = zastupovany;
            args.OsCislo = zastupce;
            args.OAS0 = "1";
            return Retrieve(args);
        }

        /// <summary>Metoda vrací oprávnění k zástupu</summary>
        /// <param name="os_cislo">Osobní číslo pro získání oprávnění zástupu</param>
        /// <param name="datum">Datum pro získání oprávnění zástupu</param>
        /// <param name="indik">Indikátor pro získání oprávnění zástupu</param>
        /// <param name="vse">Pokud je true, neomezuje se výběr na oprávnění platná k datu</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(decimal os_cislo, DateTime datum, string indik, bool vse)
        {
            // For indik "3" DataBind matches the deputy directly or through positions they hold
            // today; for other kinds it matches zastupce. vse true removes the date filter.
            var args = new RetrieveArgs();
            args.OsCislo = os_cislo;
            args.DatumOd = datum;
            args.OAS0 = indik;
            args.OAB1 = vse;
            return Retrieve(args);
        }

        /// <summary>Metoda vrací oprávnění k zástupu za pracovní místo</summary>
        /// <param name="id_mista">ID prac. místa</param>
        /// <param name="datum">Datum</param>
        /// <param name="vse">Pokud je true, neomezuje se výběr na oprávnění platná k datu</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(int id_mista, DateTime datum, bool vse)
        {
            // DataBind's "3" branch uses IdPracmista only when OsCislo is 0, which it is here.
            var args = new RetrieveArgs();
            args.IdPracmista = id_mista;
            args.DatumOd = datum;
            args.OAS0 = "3";
            args.OAB1 = vse;
            return Retrieve(args);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrieveZapnute(decimal os_cislo, DateTime datum)
        {
            // Takes every switch-on record of the deputy, whatever its dates, because vse is true.
            var dt = Retrieve(os_cislo, datum, "2", true);
            // Sorting the default view and copying it with ToTable returns the rows with the most
            // recently started one first.
            dt.DefaultView.Sort = "cas_od desc";
            return dt.DefaultView.ToTable();
        }

        /// <summary>
        /// Vrací zapnuté zástupy pracovníka platné k datu
        /// </summary>
        /// <param name="os_cislo">Osobní číslo zástupce</param>
        /// <param name="datum">Datum</param>
        public DataTable RetrieveZapnute(decimal os_cislo, DateTime datum, bool indik)
        {
            // Unlike the two-argument overload, this returns only switch-on records valid at
            // datum, and in the order DataBind produced.
            return Retrieve(os_cislo, datum, "2", false);
        }

        /// <summary>Metoda vrací povolené zástupy pracovníka, které ještě nejsou zapnuté</summary>
        /// <param name="os_cislo">Osobní číslo zástupce pro vrácení zastupovaných</param>
        /// <param name="datum">Datum</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrieveZapnuteBezJizZastupovanych(decimal os_cislo, DateTime datum)
        {
            var dt_manualni = Retrieve(os_cislo, datum, "1", false);
            var dt_zapnute = Retrieve(os_cislo, datum, "2", false);
            // Clone copies the columns only, so rows are added one at a time below.
            var dt_return = dt_manualni.Clone(); // struktura dt_manualni

            for (int i = 0; i < dt_manualni.Rows.Count; i++)
            {
                decimal os_cislo_zastupovany = Convert.ToDecimal(dt_manualni.Rows[i]["zastupovany"]);
                // A permission is kept only when no switch-on exists for the same person. Example:
                // permissions for 1001 and 1002 with 1002 switched on returns only 1001.
                if (dt_zapnute.Select("zastupovany=" + os_cislo_zastupovany).Length == 0) // Pokud neexistuje záznam, že je hodnota zapnuta, pak je zařazen k návratu
                    dt_return.ImportRow(dt_manualni.Rows[i]);
            }

            // The represented person's full name is added for display.
            return _doplnCeleJmeno(dt_return, "zastupovany");
        }

        /// <summary>Metoda vrací zapnuté zástupy pracovníkem</summary>
        /// <param name="os_cislo">Osobní číslo zástupce pro vrácení zastupovaných</param>
        /// <param name="datum">Datum</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable RetrieveZapnuteAJizZastupovane(decimal os_cislo, DateTime datum)
        {
            var dt_zapnute = Retrieve(os_cislo, datum, "2", false);
            // Switched-on records valid at datum, with the represented person's full name.
            return _doplnCeleJmeno(dt_zapnute, "zastupovany");
        }


        /// <summary>Metoda vrací zastupování za pracovní místo</summary>
        /// <param name="os_cislo">Osobní číslo zástupce pro vrácení zastupovaných</param>
        /// <param name="datum">Datum</param>
        public DataTable RetrieveZastupZaMisto(decimal os_cislo, DateTime datum)
        {
            // Position permissions where the worker is the deputy, directly or through a position
            // held today.
            return Retrieve(os_cislo, datum, "3", false);
        }

        /// <summary>Metoda vrací zastupování za pracovní místo</summary>
        /// <param name="os_cislo">Osobní číslo zástupce pro vrácení zastupovaných</param>
        public DataTable RetrieveZastupZaMisto(decimal os_cislo)
        {
            // Same query with the current time as the reference date.
            return RetrieveZastupZaMisto(os_cislo, DateTime.Now);
        }

        /// <summary>Metoda vrací zastupování za pracovní místo - staví do kontejneru</summary>
        /// <param name="os_cislo">Osobní číslo zástupce pro vrácení zastupovaných</param>
        public List<int> RetrieveZastupZaMistoList(decimal os_cislo)
        {
            var lst = new List<int>();
            var dt = RetrieveZastupZaMisto(os_cislo);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Rows without id_prac_mista are skipped.
                if (dt.Rows[i]["id_prac_mista"] != DBNull.Value)
                    lst.Add(Convert.ToInt32(dt.Rows[i]["id_prac_mista"]));
            }
            return lst;
        }

        /// <summary>Metoda vrací zástupce za pracovní místo</summary>
        /// <param name="id_mista">ID pracovního místa</param>
        public List<OSC_POMER> RetrieveZastupceZaMistoList(int id_mista)
        {
            var zastupce = new List<OSC_POMER>();
            // Position permissions for id_mista valid now, same selection as GetZastupceZaMisto.
            var dt = Retrieve(id_mista, DateTime.Now, false);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["zastupce"] != DBNull.Value)
                {
                    var str = new OSC_POMER();
                    str.Os_cislo = Convert.ToDecimal(dt.Rows[i]["zastupce"]);
                    // A directly named deputy gets the represented position in IdPracmista and no
                    // Cislo_pom.
                    str.IdPracmista = id_mista;
                    zastupce.Add(str);
                }
                else
                {
                    if (dt.Rows[i]["id_prac_mista_zastupce"] != DBNull.Value)
                    {
                        int id = Convert.ToInt32(dt.Rows[i]["id_prac_mista_zastupce"]);
                        var lstPomery = Prac_pom.GetPomeryPodleMista(id, DateTime.Now.Date);

                        foreach (StrPracPom pom in lstPomery)
                        {
                            var str = new OSC_POMER();
                            str.Os_cislo = pom.OsCislo;
                            str.Cislo_pom = pom.CisloPom;
                            // A deputy found through a position gets its own position and relation
                            // number, not id_mista.
                            str.IdPracmista = pom.IdPracmista;
                            zastupce.Add(str);
                        }
                    }
                }
            }
            return zastupce;
        }

        private DataTable _doplnCeleJmeno(DataTable table, string sloupec_os_cislo)
        {
            // Modifies the passed table in place. It must not already have a cele_jmeno column,
            // since adding a duplicate column name throws.
            table.Columns.Add("cele_jmeno", typeof(string));
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Every row needs a non-null value in the given column, because Convert.ToDecimal
                // of DBNull throws.
                table.Rows[i]["cele_jmeno"] = OsCisloCeleJmeno(Convert.ToDecimal(table.Rows[i][sloupec_os_cislo]));
            }
            return table;
        }

        /// <summary>Smaže budoucí oprávnění k zástupu, probíhající oprávnění ukončí</summary>
        /// <param name="id">ID oprávnění</param>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public void DeletePovoleni(long id)
        {
            // The same "now" string is used as the new end time if the record is only closed.
            var datetime = DateTimeToString17(DateTime.Now);

            var param = new ParametryPrikazu
            {
                new VelmeZo("id", System.Data.DbType.Int32, (int)id),
            };

            // Only permission records (kinds 1 and 3) are handled; ids of switch-on records find
            // no row and nothing happens.
            using (var dt_reader = SqlPrikaz.ExecuteReader("select cas_od, cas_do from prtl_zastup where id=@id and indik in('1', '3')", param))
            {
                if (dt_reader.Read())
                {
                    // A NULL start reads as default(DateTime), so such a record counts as already
                    // started.
                    var cas_od = GetNullOrData.GetDateTimeFromString17(dt_reader, 0, default(DateTime));

                    var cas_do = GetNullOrData.GetDateTimeFromString17(dt_reader, 1);
                    // The reader is closed before the delete or update runs.
                    dt_reader.Close();

                    string store_proc = "";

                    // A permission that has not started yet is removed entirely.
                    if (cas_od > System.DateTime.Now)
                    {
                        store_proc = "delete from prtl_zastup where id=@id and indik in('1', '3')";
                    }
                    else if (cas_od < System.DateTime.Now)
                    {
                        // A running or open-ended permission is ended at the current time. One
                        // that has already ended is left as it is.
                        if (cas_do > System.DateTime.Now || cas_do == null)
                        {
                            store_proc = "update prtl_zastup set cas_do=@cas where id=@id and indik in('1', '3')";
                            // The cas parameter is added only in the update case, because the
                            // delete does not use it.
                            param.Add(new VelmeZo("cas", System.Data.DbType.String, datetime));
                        }
                    }

                    // When cas_od equals now exactly, or the permission already ended, no
                    // statement is run.
                    if (!string.IsNullOrEmpty(store_proc))
                        SqlPrikaz.ExecuteNonQuery(store_proc, ref param, true);
                }
            }
        }

        /// <summary>Smaže nebo ukončí oprávnění k zástupu</summary>
        /// <param name="original_id">ID oprávnění</param>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public void DeletePovoleni(long id, long original_id)
        {
            // The record is found by original_id alone.
            DeletePovoleni(original_id);
        }

        /// <summary>Aktualizace oprávnění k zástupu</summary>
        /// <param name="original_id">ID upravovaného oprávnění</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public void UpdatePovoleni(int? id_prac_mista, int? id_prac_mista_zastupce, decimal? zastupovany, decimal zastupce,
            DateTime? dat_od, int? hod_od, int? min_od,
            DateTime? dat_do, int? hod_do, int? min_do, long? role_id, string uziti, int? poradi, string oznam, bool potl_delegaci, string as_nastaveni, bool? as_all_zastupy,
            int original_id)
        {
            // A person deputising for themselves is not saved; the call returns without changing
            // anything.
            if (zastupovany == zastupce)
                return;

            DateTime cas_od;
            DateTime? cas_do = null;
            // Hours and minutes are added to the given date. Example: a date at midnight with
            // hod_od 8 and min_od 30 gives 08:30 that day.
            if (dat_od == null)
                cas_od = DateTime.Now;
            else
                cas_od = dat_od.Value;

            if (hod_od != null)
                cas_od = cas_od.AddHours(hod_od.Value);
            if (min_od != null)
                cas_od = cas_od.AddMinutes(min_od.Value);

            // Loads the stored record by id, including records with uziti set, to check whether it
            // has already started.
            var dt = RetrievePovoleni(original_id);

            bool is_less_than_today = false;
            // Once the stored start has passed, cas_od is kept as it is and is not rewritten by
            // the update.
            if (System.DateTime.Now > Convert.ToDateTime(dt.Rows[0]["cas_od"]))
                is_less_than_today = true;

            if (dat_do != null)
            {
                cas_do = dat_do.Value;
                if (hod_do != null)
                    cas_do = cas_do.Value.AddHours(hod_do.Value);
                if (min_do != null)
                    cas_do = cas_do.Value.AddMinutes(min_do.Value);
            }


            // An end in the past is moved to now, so editing cannot end a permission earlier than
            // the moment of the change.
            if (cas_do != null && cas_do < DateTime.Now)
                cas_do = DateTime.Now;

            // A start after the end skips the update. With no end, the comparison with null is
            // false, so open-ended records always go ahead.
            if (cas_od > cas_do)
                return;

            string as_ulohy1 = null;
            string as_ulohy2 = null;
            _rozdelUlohy(as_nastaveni, out as_ulohy1, out as_ulohy2);

            var param = new ParametryPrikazu();
            string sql = "update prtl_zastup set ";
            // For a position record the position is written, together with either the deputy
            // position or the deputy person; zastupovany is left untouched.
            if (id_prac_mista != null)
            {
                param.Add(new VelmeZo("id_pracmista", System.Data.DbType.Int32, id_prac_mista));

                sql += " id_prac_mista=@id_pracmista,";
                if (id_prac_mista_zastupce != null)
                {
                    param.Add(new VelmeZo("id_prac_mista_zastupce", System.Data.DbType.Int32, id_prac_mista_zastupce));
                    sql += " id_pm_zastupce=@id_prac_mista_zastupce,";
                }
                else //musi být vyplněno
                {
                    param.Add(new VelmeZo("zastupce", System.Data.DbType.Decimal, zastupce));
                    sql += " zastupce=@zastupce,";
                }
            }
            else if (zastupovany != null)
            {
                // For a person record both people are written. With neither a position nor a
                // person, those columns are not changed.
                param.Add(new VelmeZo("zastupovany", System.Data.DbType.Decimal, zastupovany));
                param.Add(new VelmeZo("zastupce", System.Data.DbType.Decimal, zastupce));
                sql += " zastupovany=@zastupovany,";
                sql += " zastupce=@zastupce,";
            }

            if (!is_less_than_today)
            {
                param.Add(new VelmeZo("cas_od", System.Data.DbType.String, DateTimeToString17(cas_od)));
                sql += " cas_od=@cas_od,";
            }

            string dtm_do = null;
            if (cas_do != null)
            {
                dtm_do = DateTimeToString17(cas_do.Value);
            }

            // The kind is worked out from the arguments, and the WHERE also checks indik. A record
            // whose stored kind differs is therefore not updated.
            var indik = id_prac_mista != null ? "3" : "1";
            param.Add(new VelmeZo("cas_do", System.Data.DbType.String, dtm_do));
            param.Add(new VelmeZo("role_id", System.Data.DbType.Int32, role_id));
            param.Add(new VelmeZo("uziti", System.Data.DbType.String, uziti));
            param.Add(new VelmeZo("poradi", System.Data.DbType.Int16, poradi));
            param.Add(new VelmeZo("oznam", System.Data.DbType.String, oznam));
            param.Add(new VelmeZo("potl_delegaci", System.Data.DbType.Int16, potl_delegaci ? 1 : 0));
            param.Add(new VelmeZo("as_ulohy1", System.Data.DbType.String, as_ulohy1));
            param.Add(new VelmeZo("as_ulohy2", System.Data.DbType.String, as_ulohy2));
            param.Add(new VelmeZo("id", System.Data.DbType.Int32, original_id)); // pokrocila podminka where
            param.Add(new VelmeZo("indik", System.Data.DbType.String, indik));

            // cas_do is always written, so a null end reopens the record.
            sql +=
                @" cas_do=@cas_do, role_id=@role_id, uziti=@uziti, poradi=@poradi, oznam=@oznam, potl_delegaci=@potl_delegaci, 
                as_ulohy1=@as_ulohy1, as_ulohy2=@as_ulohy2 
                where id=@id 
                and indik=@indik ";
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, true, param);

            // indik is always "1" or "3" here, so this runs after every update that reaches the
            // SQL. Propagation happens only when as_all_zastupy is true.
            if (indik == "1" || indik == "3")
            {
                NastavUlohyProVsechnyZastupy(as_all_zastupy, as_nastaveni);

                SessionInfo.RemoveVariable("ASULOHY");
            }
        }

        /// <summary>
        /// Converts full DateTimes into the date, hour and minute form of the main overload.
        /// Seconds are dropped, and cas_od must have a value because .Value is used.
        /// </summary>
        public void UpdatePovoleni(int? id_prac_mista, int? id_prac_mista_zastupce, decimal? zastupovany, decimal zastupce,
           DateTime? cas_od, DateTime? cas_do, int? role_id, string uziti, int? poradi, string oznam, bool potl_delegaci, string as_nastaveni, bool? as_all_zastupy,
           int original_id)
        {
            DateTime? dat_do = null;
            int? hod_do = null;
            int? min_do = null;
            if (cas_do != null)
            {
                // A null cas_do leaves all three end parts null, which keeps the record
                // open-ended.
                dat_do = cas_do.Value.Date;
                hod_do = cas_do.Value.Hour;
                min_do = cas_do.Value.Minute;
            }
            UpdatePovoleni(id_prac_mista, id_prac_mista_zastupce, zastupovany, zastupce, cas_od.Value.Date, cas_od.Value.Hour
                , cas_od.Value.Minute, dat_do, hod_do, min_do,
                role_id, uziti, poradi, oznam, potl_delegaci, as_nastaveni, as_all_zastupy, original_id);
        }

        // interní metoda, které se stará o získání dat pro tabulku


        protected override DataTable DataBind(RetrieveArgs args)
        {

            // In the web application, the UmoznitZastupAZmenaClovekaZdroje right decides whether
            // all records may be listed. Outside it, that is always allowed.
            bool prava_pro_vse = false;
            if (Globals.IsWebApp())
            {
                prava_pro_vse = PristupPovolen((int)AlriDor.Prava.PravaAkce.TypAkce.UmoznitZastupAZmenaClovekaZdroje);
            }
            else
                prava_pro_vse = true;


            string sql = "select id, id_prac_mista, id_pm_zastupce, zastupovany, zastupce, cas_od, cas_do,"
                + " role_id, uziti, poradi, oznam, potl_delegaci, as_ulohy1, as_ulohy2"
                + " from prtl_zastup ";

            var param = new ParametryPrikazu();
            // Filter precedence: an id wins, then a represented-person plus deputy pair, then the
            // kind-based branches below.
            if (args.OAI1 > 0)
                sql += " where id=" + SqlPrikaz.AddPar(args.OAI1, ref param);
            else if (args.OADec1 != 0 && args.OsCislo != 0)
                sql += " where zastupovany=" + SqlPrikaz.AddPar(args.OADec1, ref param) +
                   " and zastupce=" + SqlPrikaz.AddPar(args.OsCislo, ref param) +
                   " and  cas_od<=" + SqlPrikaz.AddPar(DateTimeToString17(DateTime.Now), ref param) +
                   " and (cas_do is null or cas_do>=" + SqlPrikaz.AddPar(DateTimeToString17(DateTime.Now), ref param) + ")";
            else
            {
                // For position permissions the deputy can match directly or through any position
                // they hold today. Otherwise the records are filtered by the represented position.
                if (args.OAS0 == "3")
                {
                    if (args.OsCislo != 0)
                    {
                        sql += " where (zastupce=" + SqlPrikaz.AddPar(args.OsCislo, ref param);

                        var lstPomery = Prac_pom.GetPomery(args.OsCislo, DateTime.Today.Date);
                        foreach (StrPracPom pom in lstPomery)
                        {
                            sql += " or id_pm_zastupce=" + SqlPrikaz.AddPar(pom.IdPracmista, ref param);
                        }
                        sql += ")";
                    }
                    else if (args.IdPracmista != 0)
                    {
                        sql += " where id_prac_mista=" + SqlPrikaz.AddPar(args.IdPracmista, ref param);
                    }
                }
                else
                {
                    // A person filter applies only when DatumOd is later than default(DateTime).
                    // zastupce is tried before zastupovany.
                    if (args.OsCislo != 0 && args.DatumOd > new DateTime())
                        sql += " where zastupce=" + SqlPrikaz.AddPar(args.OsCislo, ref param);
                    else if (args.OADec1 != 0 && args.DatumOd > new DateTime())
                        sql += " where zastupovany=" + SqlPrikaz.AddPar(args.OADec1, ref param);
                    else if (args.OAS0 == "1,3")
                    {
                        // Without a person filter, both permission kinds are limited to the
                        // current user, or the person they represent, unless SuperUser or the
                        // right is present.
                        if (!SuperUser && !prava_pro_vse)
                        {
                            sql += " where zastupovany=" + SqlPrikaz.AddPar(OsCisloAktUserNeboZastupovany, ref param);
                        }
                    }
                }

                // ještě je třeba uvážit, že platila i jiná pravidla
                if (!args.OAB1 && args.DatumOd != new DateTime())
                {
                    if (sql.Contains("where"))
                        sql += " and ";
                    else
                        sql += " where ";
                    sql += "  cas_od<=" + SqlPrikaz.AddPar(DateTimeToString17(args.DatumOd), ref param) +
                       " and (cas_do is null or cas_do>=" + SqlPrikaz.AddPar(DateTimeToString17(args.DatumOd), ref param) + ")";
                }
            }

            // The indik filter is always added, so OAS0 must always be set.
            if (sql.Contains("where"))
                sql += " and ";
            else
                sql += " where ";

            // Each comma-separated kind becomes its own parameter. Example: "1,3" gives "indik
            // in(p1,p2)".
            string[] indik_ary = args.OAS0.Split(',');
            string str_indik_ary = "";
            for (int i = 0; i < indik_ary.Length; i++)
            {
                str_indik_ary += SqlPrikaz.AddPar(indik_ary[i], ref param);
                if (i < (indik_ary.Length - 1))
                    str_indik_ary += ",";
            }
            // Records with a value in uziti are excluded unless OAS1 is "all".
            sql += " indik in(" + str_indik_ary + ") " + (args.OAS1 == "all" ? "" : "and uziti is null");

            // Lookups from code to display text, built from the same lists the user interface
            // offers.
            var hash_Uziti = SeznamUziti()
            .AsEnumerable()
            .ToDictionary(k => GetNullOrData.GetString(k["hodnota"], null, true), v => GetNullOrData.GetString(v["popis"], null, true));

            var hashOznam = OznamValues(false)
                .AsEnumerable()
                .ToDictionary
                 (
                                k => GetNullOrData.GetString(k["hodnota"], null, true),
                                v => GetNullOrData.GetString(v["popis"], null, true)
                            );

            using (var dr = SqlPrikaz.ExecuteReader(sql, param))
            {
                while (dr.Read())
                {
                    // Rows are added to the inherited Table, which is returned at the end.
                    DataRow row = Table.Rows.Add();

                    row["id"] = GetNullOrData.GetInt32(dr, 0);
                    int? id_prac_mista = GetNullOrData.GetInt32(dr, 1);
                    int? id_prac_mista_zastupce = GetNullOrData.GetInt32(dr, 2);
                    if (id_prac_mista != null)
                    {
                        row["id_prac_mista"] = id_prac_mista;
                        // Position names are looked up per row, and only when the id is present.
                        row["id_prac_mista_jm"] = PracMisto.CelyNazev(id_prac_mista.Value);
                    }
                    if (id_prac_mista_zastupce != null)
                    {
                        row["id_prac_mista_zastupce"] = id_prac_mista_zastupce;
                        row["id_prac_mista_zastupce_jm"] = PracMisto.CelyNazev(id_prac_mista_zastupce.Value);
                    }

                    decimal? zastupovany = GetNullOrData.GetDecimal(dr, 3);
                    if (zastupovany != null)
                    {
                        row["zastupovany"] = zastupovany;
                        row["zastupovany_jm"] = PrijmeniJmeno(zastupovany.Value);
                    }

                    var zastupce = GetNullOrData.GetDecimal(dr, 4);
                    if (zastupce != null)
                    {
                        row["zastupce"] = zastupce;
                        row["zastupce_jm"] = PrijmeniJmeno(zastupce.Value);

                        // GetDatumVystupu fills the exit date. It is shown only when it is before
                        // today; a null result fails the comparison and leaves the column empty.
                        DateTime? datum_vystupu = new DateTime();
                        GetDatumVystupu(zastupce.Value, out datum_vystupu);
                        if (datum_vystupu < DateTime.Now.Date)
                            row["zastupce_vystup"] = datum_vystupu;
                    }

                    // cas_od is read with dr.GetString, so every stored record is expected to have
                    // a start time.
                    DateTime cas_od = String17ToDateTime(dr.GetString(5));

                    row["cas_od"] = cas_od;
                    row["dat_od"] = cas_od.Date;
                    // Hour and minute columns stay DBNull when zero. Example: 08:00 gives hod_od 8
                    // and an empty min_od, and midnight leaves both empty.
                    if (cas_od.Hour != 0)
                        row["hod_od"] = cas_od.Hour;
                    if (cas_od.Minute != 0)
                        row["min_od"] = cas_od.Minute;


                    var cas_do_temp = GetNullOrData.GetString(dr, 6);
                    if (!string.IsNullOrEmpty(cas_do_temp))
                    {
                        DateTime cas_do = String17ToDateTime(cas_do_temp);
                        row["cas_do"] = cas_do;
                        row["dat_do"] = cas_do.Date;
                        if (cas_do.Hour != 0)
                            row["hod_do"] = cas_do.Hour;
                        if (cas_do.Minute != 0)
                            row["min_do"] = cas_do.Minute;
                    }

                    row["role_id"] = GetNullOrData.GetDbInt32(dr, 7);

                    var str_uziti = GetNullOrData.GetString(dr, 8);

                    // An empty uziti is keyed as "null", matching the portal entry in SeznamUziti.
                    // Unknown codes are shown as they are.
                    var uziti = string.IsNullOrEmpty(str_uziti) ? "null" : str_uziti;
                    row["uziti"] = uziti;
                    row["uziti_jm"] = (object)(hash_Uziti.ContainsKey(uziti) ? hash_Uziti[uziti] : uziti) ?? DBNull.Value;

                    row["poradi"] = GetNullOrData.GetDbInt32(dr, 9);

                    // A missing oznam reads as "1", the same default Insert stores.
                    var str_oznam = GetNullOrData.GetString(dr, 10, "1", true);
                    row["oznam"] = str_oznam;
                    row["oznam_jm"] = (object)(hashOznam.ContainsKey(str_oznam) ? hashOznam[str_oznam] : str_oznam) ?? DBNull.Value;

                    var potl_delegaci = GetNullOrData.GetInt32(dr, 11);
                    // Only a stored 1 counts as true; 0 or NULL both give false.
                    row["potl_delegaci"] = (potl_delegaci == 1);

                    string as_ulohy1 = GetNullOrData.GetString(dr, 12, true);
                    string as_ulohy2 = GetNullOrData.GetString(dr, 13, true);
                    // The two stored pieces are joined in order, the reverse of _rozdelUlohy. If
                    // both are empty, as_ulohy is left DBNull.
                    string as_ulohy = string.Empty;
                    if (!string.IsNullOrEmpty(as_ulohy1))
                        as_ulohy = as_ulohy1;
                    if (!string.IsNullOrEmpty(as_ulohy2))
                        as_ulohy += as_ulohy2;
                    if (!string.IsNullOrEmpty(as_ulohy))
                        row["as_ulohy"] = as_ulohy;

                    // If the role name lookup throws, it falls back to the HTML non-breaking
                    // space, like a row without a role.
                    try
                    {
                        if (row["role_id"] != DBNull.Value)
                        {
                            int role_id = Convert.ToInt32(row["role_id"]);
                            row["role"] = AlriDor.Prava.PravaAkce.GetRoleName(role_id);
                        }
                        else
                            row["role"] = "&nbsp;";
                    }
                    catch { row["role"] = "&nbsp;"; }
                }
            }
            return Table;
        }

        /// <summary>
        /// Passed by ref so the changed oznam reaches the caller's variable, which the caller then
        /// adds to its list.
        /// </summary>
        private void _oznamProUlohu(ref Str_zastup str)
        {
            // Nothing changes unless a task number is set and the record carries task settings.
            if (AS_Uloha != null && !string.IsNullOrEmpty(str.as_ulohy))
            {
                var oznam = str.as_ulohy.Split(new[] { ',', '\u0001' }).ToList()
                    .FirstOrDefault(aa => aa.StartsWith(AS_Uloha.Value + "="));
                if (oznam != null)
                {
                    var part = oznam.Split('=');
                    // An entry with more than one '=' throws instead of being skipped.
                    if (part.Length == 2)
                    {
                        str.oznam = part[1];
                    }
                    else
                        throw new Exception("Nesprávnný oddělovač mezi číslem úlohy a nastavením oznam");
                }
            }
        }

        public List<Uloha> RetrieveASUlohyPodleId(int id)
        {
            var lst = new List<Uloha>();
            string ulohyAll = GetASUlohyPodleId(id);

            if (!string.IsNullOrEmpty(ulohyAll))
            {
                // Only ',' separates entries here, and empty entries are dropped.
                var orezane = ulohyAll.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (string uloha in orezane)
                {
                    var pom = uloha.Split('=');
                    // Entries without exactly one '=' are skipped silently. A non-numeric task
                    // number makes Convert.ToInt32 throw.
                    if (pom.Length == 2)
                    {
                        // Each entry becomes a Uloha with the task number and its trimmed setting.
                        // Example: "5=2,12=3" gives two items.
                        Uloha lstr = new Uloha(Convert.ToInt32(pom[0]), null);
                        lstr.Oznameni = pom[1].SafeTrim();
                        lst.Add(lstr);
                    }
                }
            }
            return lst;
        }

        public string GetASUlohyPodleId(int id)
        {
            string sql = "select as_ulohy1, as_ulohy2 from prtl_zastup where id=@id";
            var param = new ParametryPrikazu
            {
                new VelmeZo("id", System.Data.DbType.Int32, id),
            };

            string ulohyAll = null;
            using (var dr = SqlPrikaz.ExecuteReader(sql, param))
            {
                // With no such id the result stays null, and RetrieveASUlohyPodleId then returns
                // an empty list.
                if (dr.Read())
                {
                    var tmp1 = GetNullOrData.GetString(dr, 0);
                    var tmp2 = GetNullOrData.GetString(dr, 1);
                    // C# concatenation treats null as empty, so a row with both columns NULL gives
                    // "" rather than null.
                    ulohyAll = tmp1 + tmp2;
                }
            }
            return ulohyAll;
        }

        // definice sloupců
        public override SestavaSloupce GetSloupce()
        {
            // Column names must match those DataBind writes into each row, because Table is built
            // from this list.
            var sloupce = new SestavaSloupce();
            // The same variable is refilled and added for each column.
            SestavaSloupec sloupec = default(SestavaSloupec);

            sloupec.Nazev = "id";
            sloupec.Typ = typeof(long);
            sloupce.Add(sloupec); // sloupec pro id

            sloupec.Nazev = "id_prac_mista";
            sloupec.Typ = typeof(long);
            sloupce.Add(sloupec);

            sloupec.Nazev = "id_prac_mista_zastupce";
            sloupec.Typ = typeof(long);
            sloupce.Add(sloupec);

            sloupec.Nazev = "id_prac_mista_jm";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "id_prac_mista_zastupce_jm";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "zastupovany";
            sloupec.Typ = typeof(decimal);
            sloupce.Add(sloupec);

            sloupec.Nazev = "zastupovany_jm";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "zastupce";
            sloupec.Typ = typeof(decimal);
            sloupce.Add(sloupec);

            sloupec.Nazev = "zastupce_jm";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            // zastupce_vystup is set by DataBind only when the deputy's exit date is already in
            // the past.
            sloupec.Nazev = "zastupce_vystup";
            sloupec.Typ = typeof(DateTime);
            sloupce.Add(sloupec);

            sloupec.Nazev = "cas_od";
            sloupec.Typ = typeof(DateTime);
            sloupce.Add(sloupec);

            sloupec.Nazev = "cas_do";
            sloupec.Typ = typeof(DateTime);
            sloupce.Add(sloupec);

            sloupec.Nazev = "dat_od";
            sloupec.Typ = typeof(DateTime);
            sloupce.Add(sloupec);

            // The hour and minute columns hold only non-zero parts, as DataBind fills them.
            sloupec.Nazev = "hod_od";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec.Nazev = "min_od";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec.Nazev = "dat_do";
            sloupec.Typ = typeof(DateTime);
            sloupce.Add(sloupec);

            sloupec.Nazev = "hod_do";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec.Nazev = "min_do";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec.Nazev = "role_id";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec.Nazev = "uziti";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "uziti_jm";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "poradi";
            sloupec.Typ = typeof(int);
            sloupce.Add(sloupec);

            sloupec.Nazev = "oznam";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "oznam_jm";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            sloupec.Nazev = "role";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            // Holds the bool that DataBind derives from the stored 1/0.
            sloupec.Nazev = "potl_delegaci";
            sloupec.Typ = typeof(bool);
            sloupce.Add(sloupec);

            // Holds the joined text of both stored task-setting columns.
            sloupec.Nazev = "as_ulohy";
            sloupec.Typ = typeof(string);
            sloupce.Add(sloupec);

            return sloupce;
        }

    }
}
