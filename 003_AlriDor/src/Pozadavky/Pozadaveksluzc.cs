/*
 * Handles business-trip requests. A request header and body point to a trip record in one of two
 * tables, named in the body's tabulka column. Insert creates the header, the first body version
 * and the first process step in one transaction, and rolls all of it back on any error. Lookups
 * map between trip numbers and request ids, tell whether a trip is foreign or cancelled, and build
 * description texts. GetIntervalyDoby turns a date range or a stored trip's departure and return
 * into time intervals. It gives either one continuous interval or one interval per calendar day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Služební cesta. Požadavek odkazuje na cestu přes workfl_body.id_vazba (ev_cislo) a
    /// workfl_body.tabulka (sluz_cesty, nebo workfl_sluz_cesty dokud cesta není schválena).
    /// </summary>
    public class Pozadaveksluzc : PozadavekZpracovaniAbstract
    {
        public Pozadaveksluzc() : base() { }
        public Pozadaveksluzc(int id_poz) : base(id_poz) { }

        public override int pocFazi()
        {
            // A business-trip request has a single phase.
            return 1;
        }

        /// <summary>
        /// Zahraniční cesta (typ cesty "z").
        /// </summary>
        public bool Zahranicni
        {
            get
            {
                // Each read queries the database twice: the request here and the trip below. The
                // result is not cached.
                DataTable dt = Retrieve(this.IdPoz);
                if (dt.Rows.Count == 0) return false;
                var pars = new ParametryPrikazu { new VelmeZoInt32("ev_cislo", Convert.ToInt32(dt.Rows[0]["ev_cislo"])) };
                // Only the literal "workfl_sluz_cesty" selects that table; any other value selects
                // sluz_cesty. The name concatenated into the SQL is therefore always one of these
                // two literals.
                string tabulka = dt.Rows[0]["tabulka"].GetString(true) == "workfl_sluz_cesty" ? "workfl_sluz_cesty" : "sluz_cesty";
                // A missing trip gives the default "", so Trim works on a string and the result is
                // false.
                return SqlPrikaz.ExecuteScalar<string>("select typ from " + tabulka + " where ev_cislo=@ev_cislo", "", ref pars).Trim() == "z";
            }
        }

        /// <summary>
        /// Hlavička a platná verze těla: id_poz, os_cislo, cislo_pom, agenda, ev_cislo, tabulka, datum_od, datum_do, vyridit_do.
        /// </summary>
        public static DataTable Retrieve(int id_poz)
        {
            var pars = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            // Only the non-archived body is joined, so the result normally has one row, or none
            // for an unknown id.
            return SqlPrikaz.ExecuteCommand("select h.id_poz, h.os_cislo, h.cislo_pom, h.agenda, b.id_vazba as ev_cislo, b.tabulka, b.datum_od, b.datum_do, b.vyridit_do" +
                " from workfl_hl h, workfl_body b where b.id_poz=h.id_poz and h.id_poz=@id_poz and (b.archiv is null or b.archiv<>'a')", ref pars);
        }

        public static void Insert(ref int id_poz, decimal vydavatel, DateTime datum_od, DateTime datum_do, string cil, string ucel, string druh_dopr,
            string tabulka, int ev_cislo, DateTime vyridit_do, decimal adresat, string novy_stav, string duvod)
        {
            // Passes null for cislo_pom; everything else goes through unchanged.
            Insert(ref id_poz, vydavatel, null, datum_od, datum_do, cil, ucel, druh_dopr, tabulka, ev_cislo, vyridit_do, adresat, novy_stav, duvod);
        }

        /// <summary>
        /// Založí požadavek k cestě ev_cislo z tabulky tabulka a provede první krok procesu
        /// (novy_stav, jinak počáteční stav typu).
        /// </summary>
        public static void Insert(ref int id_poz, decimal vydavatel, short? cislo_pom, DateTime datum_od, DateTime datum_do, string cil, string ucel, string druh_dopr,
            string tabulka, int ev_cislo, DateTime vyridit_do, decimal adresat, string novy_stav, string duvod)
        {
            // DateTime.MinValue means no deadline was given. The deadline then becomes a week from
            // today; for example, a request inserted on a Monday must be settled by the next
            // Monday.
            if (vyridit_do == DateTime.MinValue) vyridit_do = DateTime.Today.AddDays(7);
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Workfl_hl_insert fills these through ref. stav is the state used for the
                    // first step when novy_stav is empty.
                    string stav = "";
                    int? faze = null;
                    // id_poz is assigned here, before the body insert. After a later failure and
                    // rollback, the caller's id_poz may still hold this id.
                    id_poz = Workfl_hl_insert("sluzc", vydavatel, cislo_pom, "workfl_body", ref stav, ref faze);
                    // The {0} in the id position is left for SqlPrikaz.InsertWithSerial, which is
                    // given table workfl_body and column id. The first version is always 1.
                    const string sql = "insert into workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, duvod, popis, id_vazba, tabulka, datum, zapsal) " +
                        "values({0}, @id_poz, @verze, @datum_od, @datum_do, @vyridit_do, @obdobi, @duvod, @popis, @id_vazba, @tabulka, @datum, @zapsal)";
                    var pars = new ParametryPrikazu()
                    {
                        new VelmeZo("id_poz", DbType.Int32, id_poz),
                        new VelmeZo("verze", DbType.Int32, 1),
                        new VelmeZo("datum_od", DbType.Date, datum_od),
                        new VelmeZo("datum_do", DbType.Date, datum_do),
                        new VelmeZo("vyridit_do", DbType.Date, vyridit_do),
                        new VelmeZo("obdobi", DbType.Date, datum_od.PrvniDen()),
                        new VelmeZo("duvod", DbType.String, duvod),
                        new VelmeZo("popis", DbType.String, BuildPozadavekText(cil, ucel, druh_dopr)),
                        new VelmeZo("id_vazba", DbType.Int32, ev_cislo),
                        new VelmeZo("tabulka", DbType.String, tabulka),
                        new VelmeZo("datum", DbType.Date, DateTime.Today),
                        new VelmeZo("zapsal", DbType.Decimal, Globals.OsCisloAktUser)
                    };
                    SqlPrikaz.InsertWithSerial(sql, "workfl_body", "id", ref pars, true);
                    // The first step runs inside the same transaction, so a failure here also
                    // undoes the header and body.
                    WorkflowProces.KrokProcesu(id_poz, string.IsNullOrEmpty(novy_stav) ? stav : novy_stav, adresat, duvod, "");
                    SqlPrikaz.Commit();
                }
                catch
                {
                    // Any exception undoes all three inserts and is rethrown to the caller
                    // unchanged.
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        public static int? EvCisloToIdPozadavku(int ev_cislo)
        {
            var pars = new ParametryPrikazu { new VelmeZoInt32("ev_cislo", ev_cislo) };
            // max() returns one id even when several live requests point to the same trip number.
            // It gives null when none do.
            return SqlPrikaz.ExecuteScalar<int?>("select max(b.id_poz) from workfl_body b, workfl_hl h where h.id_poz=b.id_poz and h.typ='sluzc'" +
                " and b.id_vazba=@ev_cislo and b.tabulka in ('sluz_cesty', 'workfl_sluz_cesty') and (b.archiv is null or b.archiv<>'a')", ref pars);
        }

        public static int? IdPozadavkuToEvCislo(int id_poz)
        {
            var pars = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            // Returns the trip number of the live body version, or null when the request has none.
            return SqlPrikaz.ExecuteScalar<int?>("select id_vazba from workfl_body where id_poz=@id_poz and (archiv is null or archiv<>'a')", ref pars);
        }

        /// <summary>
        /// Cesta má schválený storno požadavek (stabs).
        /// </summary>
        public static bool JeStornovanPresStAbs(int id_poz)
        {
            return Pozadavekstabs.JeSchvalenoStorno(id_poz);
        }

        /// <summary>
        /// Požadavek k cestě je stornován (systémový stav "s") nebo schváleně stornován přes stabs.
        /// </summary>
        public static bool CestaJeStornovana(int ev_cislo)
        {
            int? id_poz = EvCisloToIdPozadavku(ev_cislo);
            // A trip with no request is treated as not cancelled.
            if (!id_poz.HasValue || id_poz.Value <= 0) return false;
            // Either the request's own system state is "s", or a storno request over it was
            // approved.
            return GetSystav(id_poz.Value) == "s" || JeStornovanPresStAbs(id_poz.Value);
        }

        public static string BuildPozadavekText(string cil, string ucel, string druh_dopr)
        {
            // string.Join writes null parts as empty. Trimming spaces and commas removes only
            // leading and trailing separators. Example: "Praha", null, null gives "Praha, , " and
            // ends as "Praha"; "Praha", "", "vlak" keeps the inner ", , ".
            return string.Join(", ", new[] { cil, ucel, druh_dopr }).Trim(' ', ',');
        }

        public static string BuildPozadavekText(int id_poz, DateTime datum_od, DateTime? datum_do)
        {
            // The "d" format is the current culture's short date. A second date is added only when
            // the days differ, so a one-day trip shows a single date.
            string text = datum_od.ToString("d");
            if (datum_do.HasValue && datum_do.Value.Date != datum_od.Date) text += " - " + datum_do.Value.ToString("d");
            var pars = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            string popis = SqlPrikaz.ExecuteScalar<string>("select popis from workfl_body where id_poz=@id_poz and (archiv is null or archiv<>'a')", "", ref pars);
            return string.IsNullOrWhiteSpace(popis) ? text : text + " " + popis.Trim();
        }

        public override string BuildPozadavekText(int id_poz)
        {
            // Sets the instance's IdPoz as a side effect, even when the request is not found.
            IdPoz = id_poz;
            DataTable dt = Retrieve(id_poz);
            if (dt.Rows.Count == 0) return string.Empty;
            // datum_od is converted directly, so a null start date in the body makes
            // Convert.ToDateTime throw.
            return BuildPozadavekText(id_poz, Convert.ToDateTime(dt.Rows[0]["datum_od"]), GetNullOrData.GetDateTime(dt.Rows[0]["datum_do"]));
        }

        /// <summary>
        /// Intervaly cesty v daném rozsahu (nový požadavek, kontrola překrývání): celý rozsah, nebo
        /// (bez ZAPIS_SC_BEZ_PRERUSENI) po dnech. Konec bez času znamená celý poslední den.
        /// </summary>
        public static List<IntervalDoba> GetIntervalyDoby(decimal os_cislo, short cislo_pom, DateTime dat_od, DateTime dat_do)
        {
            return _intervaly(dat_od, dat_do, ParametryDochazky.ZAPIS_SC_BEZ_PRERUSENI);
        }

        /// <summary>
        /// Intervaly jedné uložené cesty požadavku (odjezd dat_od + cas_od, návrat dat_do + cas_do).
        /// </summary>
        public static void GetIntervalyDoby(decimal os_cislo, short cislo_pom, int id_poz, out List<IntervalDoba> interval, bool bezPreruseni)
        {
            interval = new List<IntervalDoba>();
            DataTable dt = Retrieve(id_poz);
            if (dt.Rows.Count == 0) return;
            // Picks the trip table with the same two-literal rule as Zahranicni.
            string tabulka = dt.Rows[0]["tabulka"].GetString(true) == "workfl_sluz_cesty" ? "workfl_sluz_cesty" : "sluz_cesty";
            var pars = new ParametryPrikazu { new VelmeZoInt32("ev_cislo", GetNullOrData.GetInt32(dt.Rows[0]["ev_cislo"], 0)) };
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select dat_od, cas_od, dat_do, cas_do from " + tabulka + " where ev_cislo=@ev_cislo", ref pars))
            {
                // A missing trip record leaves the empty list assigned above.
                if (!dr.Read()) return;
                // An empty or missing time adds zero minutes when Cas_na_min.Get yields null. A
                // missing departure date starts from DateTime.MinValue.
                DateTime zacatek = GetNullOrData.GetDateTime(dr, 0, DateTime.MinValue).Add(_cas(GetNullOrData.GetString(dr, 1, "")));
                // A missing return date falls back to the departure day. With no return time, the
                // midnight rule in _intervaly then stretches the trip to the end of that day.
                DateTime konec = GetNullOrData.GetDateTime(dr, 2, zacatek.Date).Add(_cas(GetNullOrData.GetString(dr, 3, "")));
                interval = _intervaly(zacatek, konec, bezPreruseni);
            }
        }

        private static List<IntervalDoba> _intervaly(DateTime zacatek, DateTime konec, bool bezPreruseni)
        {
            var interval = new List<IntervalDoba>();
            // A midnight end means the whole last day counts. Example: 3.5. 08:00 to 4.5. 00:00
            // becomes 3.5. 08:00 to 5.5. 00:00.
            if (konec.TimeOfDay == TimeSpan.Zero && konec.Date >= zacatek.Date) konec = konec.Date.AddDays(1);
            // An end not after the start gives an empty list.
            if (konec <= zacatek) return interval;
            if (bezPreruseni)
            {
                interval.Add(new IntervalDoba(zacatek, konec, null, new DchKod()));
                return interval;
            }
            // Splits at each midnight. Example: 3.5. 08:00 to 5.5. 00:00 gives 3.5. 08:00–4.5.
            // 00:00 and 4.5. 00:00–5.5. 00:00.
            for (DateTime den = zacatek.Date; den < konec; den = den.AddDays(1))
            {
                DateTime od = den < zacatek ? zacatek : den;
                DateTime doo = den.AddDays(1) > konec ? konec : den.AddDays(1);
                if (doo > od) interval.Add(new IntervalDoba(od, doo, null, new DchKod()));
            }
            return interval;
        }

        private static TimeSpan _cas(string cas)
        {
            // The time text is turned into minutes from midnight through Cas_na_min.Get; a null
            // result counts as zero.
            return TimeSpan.FromMinutes(Cas_na_min.Get(cas) ?? 0);
        }
    }
}
