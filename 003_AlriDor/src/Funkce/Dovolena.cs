/*
 * Reads employees' leave balances for a pay period and counts leave that has been requested,
 * approved or booked outside requests. Figures come either in days from the `dovolena` table or,
 * when a row is flagged "a" in `dovolena21`, in hours with a day count alongside. The
 * parameterless constructor preloads every employee for the period into a dictionary. `DovInfo`
 * serves from that dictionary when it can and otherwise queries one person. `Schvalena`,
 * `Zazadana` and their list variants turn leave requests into working days or hours using
 * working-day data. They leave out requests that payroll already holds, that are cancelled or that
 * have expired.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Pozadavky;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Works on one person and employment relation (`_osCislo`, `_cisloPom`) at a time for one
    /// period. `NastavCloveka` can switch the person, so a single preloaded instance can serve many
    /// employees.
    /// </summary>
    public class Dovolena
    {
        private decimal _osCislo;
        private int _cisloPom;
        /// <summary>
        /// Defaults to the global current period. Every constructor except `Dovolena(DateTime)` and
        /// the two person overloads keeps this default.
        /// </summary>
        private DateTime _obdobi = Globals.AktObdobi;
        /// <summary>
        /// Cache keyed by (personal number, relation number). Only the parameterless constructor
        /// fills it. When it is null or empty, `DovInfo` falls back to per-person queries.
        /// </summary>
        private Dictionary<KeyValuePair<decimal, int>, StrDovolena> _direct;
        /// <summary>
        /// Selects whether balances and request totals are counted in days or in working hours.
        /// </summary>
        public enum Jednotky
        {
            Den = 0,
            Hodina = 1,
        };

        /// <summary>
        /// The value -1 means "not yet loaded". `HodUvazek` replaces it with the value read from
        /// the database on first use.
        /// </summary>
        private decimal _hodUvazek = -1;
        /// <summary>
        /// Optional preloaded approved requests, filled by `CreateSchvalenaCache`. When it is
        /// empty, `Schvalena` queries per person instead.
        /// </summary>
        private List<workfl_absence> _lstSchvalene = new List<workfl_absence>();



#region KONSTRUKTOR
        /// <summary>
        /// This is the only constructor that builds the cache, and it does so before the unit
        /// parameter is read. So the cache's hour-based `NarokCelorocni` follows the unit
        /// property's initial value `Den` rather than the configured unit.
        /// </summary>
        public Dovolena()
        {
            CreateCache();

            // The parameter `dov_jednotka` set to "h" selects hours. Any other value, including a
            // missing one, selects days.
            var jednotka = Parametr_cti.Get("dov_jednotka", _obdobi);
            Jednotka = jednotka == "h" ? Jednotky.Hodina : Jednotky.Den;
        }

        /// <summary>
        /// Builds no cache, so every `DovInfo` call on this instance queries the database. A person
        /// must be set with `NastavCloveka` before the person-based methods give meaningful
        /// results.
        /// </summary>
        public Dovolena(DateTime obdobi)
        {
            _obdobi = obdobi;

            var jednotka = Parametr_cti.Get("dov_jednotka", _obdobi);
            Jednotka = jednotka == "h" ? Jednotky.Hodina : Jednotky.Den;
        }

        /// <summary>
        /// No cache is built, so `DovInfo` reads this person's row directly. The period stays the
        /// global current period.
        /// </summary>
        public Dovolena(decimal osCislo, int cisloPom)
        {
            _osCislo = osCislo;
            _cisloPom = cisloPom;

            var jednotka = Parametr_cti.Get("dov_jednotka", _obdobi);
            Jednotka = jednotka == "h" ? Jednotky.Hodina : Jednotky.Den;
        }

        /// <summary>
        /// Used by the static proxy `DovInfo`, so one call runs a direct query for one person and
        /// one period.
        /// </summary>
        public Dovolena(decimal osCislo, int cisloPom, DateTime obdobi)
        {
            _osCislo = osCislo;
            _cisloPom = cisloPom;
            _obdobi = obdobi;

            var jednotka = Parametr_cti.Get("dov_jednotka", _obdobi);
            Jednotka = jednotka == "h" ? Jednotky.Hodina : Jednotky.Den;
        }
#endregion

#region PROPERITY
        public decimal OsCislo { get { return _osCislo; } }
        public int CisloPom { get { return _cisloPom; } }
        public DateTime Obdobi
        {
            get { return _obdobi; }
            set { _obdobi = value; }
        }

        public Jednotky Jednotka { get; set; }

        /// <summary>
        /// Reads the weekly-hours figure (`hod_uvazek` from `prac_pom`) for the current person and
        /// relation. It multiplies the statutory entitlement when working in hours. The call passes
        /// 0 as the fallback when no value is returned.
        /// </summary>
        private decimal HodUvazek
        {
            get
            {
                // The read happens once, so later accesses reuse the loaded value without another
                // query.
                if (_hodUvazek == -1)
                {
                    var sql = "select hod_uvazek from prac_pom" +
                              " where os_cislo = " + _osCislo.ToSqlValue() +
                              " and cislo_pom = " + _cisloPom.ToSqlValue();
                    _hodUvazek = SqlPrikaz.ExecuteScalarDecimal(sql, 0);
                }
                    

                return _hodUvazek;
            }
        }
#endregion

#region VLASTNI METODY
        /// <summary>
        /// Loads every `dovolena` row of the period into the given dictionary, in day-based form.
        /// `CreateCache` uses it directly for early periods and as the source for non-hour rows in
        /// later periods. `Dictionary.Add` throws if the same person and relation occur twice for
        /// the period.
        /// </summary>
        private void CreateCache20(ref Dictionary<KeyValuePair<decimal, int>, StrDovolena> aDirect)
        {
            var sql = "select narok_zakl, narok_letos, zust_minul, zust_predminul, cerpana, cerpana_akt, kracena, dodatkova, koef, os_cislo, cislo_pom, ext_dov, odprac_dny_akt, neodprac_dny_akt, zustatek from dovolena"
                + " where datum = " + _obdobi.ToSqlValue();

            var _hodUvazek = HodUvazek;
            using (var rdr = SqlPrikaz.ExecuteReader(sql, null))
            {
                while (rdr.Read())
                {
                    StrDovolena str = new StrDovolena();
                    str.NarokZakonny = rdr.AsDecimal(0, 0);
                    str.NarokLetos = rdr.AsDecimal(1, 0);
                    str.NarokMin = rdr.AsDecimal(2, 0);
                    str.NarokPredmin = rdr.AsDecimal(3, 0);
                    str.Cerpana = rdr.AsDecimal(4, 0);
                    str.CerpanaAktualne = rdr.AsDecimal(5, 0);
                    str.Kracena = rdr.AsDecimal(6, 0);
                    str.Dodatkova = rdr.AsDecimal(7, 0);
                    // A null `koef` reads as 1, so the day-based yearly entitlement equals the
                    // statutory one.
                    decimal koef = rdr.AsDecimal(8, 1);
                    str.OdpracDnyAkt = rdr.AsInt32(12, 0);
                    str.NeodpracDnyAkt = rdr.AsInt32(13, 0);
                    str.Zustatek = rdr.AsDecimal(14, 0);

                    // Example: this year 20, previous year 5, year before 0, additional 5 gives
                    // `NarokCelkem` 30.
                    str.NarokCelkem = str.NarokLetos + str.NarokMin + str.NarokPredmin + str.Dodatkova;
                    str.CerpanaCelkem = str.Cerpana + str.CerpanaAktualne;
                    // Continuing the example: used 8 + currently used 2 = 10, reduced by 1, so
                    // `Zbyvajici` = 30 - 10 - 1 = 19.
                    str.Zbyvajici = str.NarokCelkem - str.CerpanaCelkem - str.Kracena;
                    // Leave carried over from earlier years is assumed to be used first. Example:
                    // 5 + 0 - 10 = -5, which the next line clamps to 0.
                    str.ZbyvajiciZMinObdobi = str.NarokMin + str.NarokPredmin - str.CerpanaCelkem;
                    if (str.ZbyvajiciZMinObdobi < 0) str.ZbyvajiciZMinObdobi = 0;

                    // The format `#0.#` shows at most one decimal, so 25.0 prints as "25" and
                    // 12.25 as "12.3". Day rows store `n` as the hour flag and "dny" as the unit
                    // label.
                    str.Dov21Letos = (str.NarokLetos + str.Dodatkova).ToString("#0.#");
                    str.Dov21MinRok = str.NarokMin.ToString("#0.#");
                    str.Dov21Celkem = (str.NarokLetos + str.Dodatkova + str.NarokMin).ToString("#0.#");
                    str.Dov21Cerpana = str.CerpanaCelkem.ToString("#0.#");
                    str.Dov21Kracena = str.Kracena.ToString("#0.#");
                    str.Dov21Zbyvajici = str.Zbyvajici.ToString("#0.#");
                    str.Dov21Hod = "n";
                    str.Dov21TPD = 0;
                    str.Dov21Popis = "dny";

                    str.Dov21NarokKonst = 0;
                    str.Dov21NarokNavys = 0;
                    str.Dov21NarokLetos = str.NarokLetos;
                    str.Dov21ZustMinZam = 0;
                    str.Dov21DodatkovaRiziko = str.Dodatkova;
                    str.Dov21DodatkovaPodzem = 0;
                    str.Dov21DodatkovaTropy = 0;

                    // Hours mode gives the statutory days times the weekly-hours figure, e.g. 20 *
                    // 8 = 160. Days mode scales by `koef` instead.
                    if (Jednotka == Jednotky.Hodina)
                        str.NarokCelorocni = str.NarokZakonny * _hodUvazek;
                    else
                        str.NarokCelorocni = str.NarokZakonny * koef;

                    // The `ext_dov` flag "a" grants entitlement independently of the relation type
                    // (see `JeNarokNaDovolPodleExternihoZadani`).
                    str.ExtDov = rdr.AsString(11, "").Trim();

                    // The key takes `os_cislo` from column 9 and `cislo_pom` from column 10. A
                    // null relation number becomes -1.
                    aDirect.Add(new KeyValuePair<decimal, int>(
                        rdr.AsDecimal(9, 0),
                        rdr.AsInt32(10, -1)), str);
                }
                rdr.Close();
            }
        }
        /// <summary>
        /// Rebuilds `_direct` from scratch. Periods after the fixed end-of-2020 cutoff combine
        /// `dovolena21` with the day-based table. Earlier periods read only the day-based table.
        /// </summary>
        private void CreateCache()
        {
            _direct = new Dictionary<KeyValuePair<decimal, int>, StrDovolena>();

            // Strictly later than the cutoff: the cutoff period itself and anything before it use
            // the day-based branch.
            if (_obdobi > new DateTime(2020, 12, 31))
            {
                // The day-based rows are loaded first so persons whose `dovolena21` row is not
                // hour-based can take their entry from here.
                var d2020 = new Dictionary<KeyValuePair<decimal, int>, StrDovolena>();
                CreateCache20(ref d2020);

                var sql = "select dov21_hod,tpd,narok_letos,narok_navys,narok_konst,vymera,vymera_navys,zust_min_zam,dodatkova_riziko,dodatkova_podzem,dodatkova_tropy," +
                          " zust_minul,zust_minul_dny,cerpana,cerpana_akt,cerp_dny,cerp_dny_akt,kracena,zustatek,zust_dny,dov_ost_pp,os_cislo,cislo_pom from dovolena21" +
                          " where datum = " + _obdobi.ToSqlValue();
                var _hodUvazek = HodUvazek;
                using (var rdr = SqlPrikaz.ExecuteReader(sql, null))
                {
                    while (rdr.Read())
                    {
                        StrDovolena str = new StrDovolena();
                        int cislo_pom = -1;
                        decimal narok_letos, narok_konst, narok_navys, vymera, vymera_navys, zust_min_zam, dodatkova_riziko, dodatkova_podzem, dodatkova_tropy,
                            zust_minul, zust_minul_dny, cerpana, cerpana_akt, cerp_dny, cerp_dny_akt, kracena, zustatek, os_cislo, zust_dny, tpd = 0;
                        string ext_dov = "";

                        string dov21_hod = "";
                        // A null `dov21_hod` counts as `n`, so such a person is treated as
                        // day-based.
                        dov21_hod = rdr.AsString("dov21_hod", "n");
                        os_cislo = rdr.AsDecimal("os_cislo", 0);
                        cislo_pom = rdr.AsInt32("cislo_pom", -1);

                        // Hour-based rows are built entirely from `dovolena21`. Any other flag
                        // falls back to the day-based entry loaded above.
                        if (dov21_hod == "a")
                        {
                            tpd = rdr.AsDecimal("tpd", 0);
                            narok_letos = rdr.AsDecimal("narok_letos", 0);
                            narok_navys = rdr.AsDecimal("narok_navys", 0);
                            narok_konst = rdr.AsDecimal("narok_konst", 0);
                            vymera = rdr.AsDecimal("vymera", 0);
                            vymera_navys = rdr.AsDecimal("vymera_navys", 0);
                            zust_min_zam = rdr.AsDecimal("zust_min_zam", 0);
                            dodatkova_riziko = rdr.AsDecimal("dodatkova_riziko", 0);
                            dodatkova_podzem = rdr.AsDecimal("dodatkova_podzem", 0);
                            dodatkova_tropy = rdr.AsDecimal("dodatkova_tropy", 0);
                            zust_minul = rdr.AsDecimal("zust_minul", 0);
                            zust_minul_dny = rdr.AsDecimal("zust_minul_dny", 0);
                            cerpana = rdr.AsDecimal("cerpana", 0);
                            cerpana_akt = rdr.AsDecimal("cerpana_akt", 0);
                            cerp_dny = rdr.AsDecimal("cerp_dny", 0);
                            cerp_dny_akt = rdr.AsDecimal("cerp_dny_akt", 0);
                            kracena = rdr.AsDecimal("kracena", 0);
                            zustatek = rdr.AsDecimal("zustatek", 0);
                            zust_dny = rdr.AsDecimal("zust_dny", 0);
                            ext_dov = rdr.AsString("dov_ost_pp", "");

                            str.Dov21Hod = dov21_hod;
                            str.Dov21TPD = tpd;
                            // The statutory entitlement is the base allowance plus its increase.
                            // `NarokCelorocni` is left at 0 for hour rows.
                            str.NarokZakonny = vymera + vymera_navys;
                            // This year's entitlement already includes the three additional parts.
                            // That is why `NarokCelkem` below does not add `Dodatkova` again,
                            // unlike the day-based formula.
                            str.NarokLetos = narok_letos + narok_navys + narok_konst + zust_min_zam + dodatkova_riziko + dodatkova_podzem + dodatkova_tropy;
                            str.NarokMin = zust_minul;
                            str.NarokMinDny = zust_minul_dny;
                            str.NarokPredmin = 0; // starsi zadne neni - 20199 zpet
                            str.Cerpana = cerpana;
                            str.CerpanaDny = cerp_dny;
                            str.CerpanaAktualne = cerpana_akt;
                            str.CerpanaAktualneDny = cerp_dny_akt;
                            str.Kracena = kracena;
                            str.Dodatkova = dodatkova_riziko + dodatkova_podzem + dodatkova_tropy;// dodatek
                            str.Zustatek = zustatek;// dovolena nevycerpana celkem
                            str.ZustatekDny = zust_dny;
                            str.NarokCelorocni = 0; // nemelo by to byt potreba,
                            str.ExtDov = ext_dov;// navazane na 21 zestes pojmenovano dov_ost_pp

                            // Hour rows carry nothing from the year before last, so the total is
                            // this year plus last year's carry-over.
                            str.NarokCelkem = str.NarokLetos + str.NarokMin + str.NarokPredmin;
                            str.CerpanaCelkem = str.Cerpana + str.CerpanaAktualne;
                            str.CerpanaCelkemDny = str.CerpanaDny + str.CerpanaAktualneDny;
                            str.Zbyvajici = str.NarokCelkem - str.CerpanaCelkem - str.Kracena;
                            // Example: carry-over 16 hours with 24 used gives -8, which is clamped
                            // to 0 on the next line.
                            str.ZbyvajiciZMinObdobi = str.NarokMin - str.CerpanaCelkem;
                            if (str.ZbyvajiciZMinObdobi < 0) str.ZbyvajiciZMinObdobi = 0;

                            // The format `##0.##` keeps up to two decimals, e.g. 12.5 prints as
                            // "12.5". When last year's carry-over also has a day count, each text
                            // gets "/days" appended. This year's text gets "/-", e.g. "160/-" and
                            // "16/2".
                            str.Dov21Letos = str.NarokLetos.ToString("##0.##");
                            if (zust_minul_dny > 0) str.Dov21Letos = str.NarokLetos.ToString("##0.##") + "/-";

                            if (zust_minul_dny > 0)
                            {
                                str.Dov21MinRok = str.NarokMin.ToString("##0.##") + "/" + str.NarokMinDny.ToString("#0.#");
                            }
                            else
                            {
                                str.Dov21MinRok = str.NarokMin.ToString("##0.##");
                            }

                            if (zust_minul_dny > 0)
                            {
                                str.Dov21Celkem = (str.NarokLetos + str.Dodatkova + str.NarokMin).ToString("##0.##") + "/" + str.NarokMinDny.ToString("#0.#");
                            }
                            else
                            {
                                str.Dov21Celkem = (str.NarokLetos + str.Dodatkova + str.NarokMin).ToString("##0.##");
                            }
                            if (zust_minul_dny > 0)
                            {
                                str.Dov21Cerpana = str.CerpanaCelkem.ToString("##0.##") + "/" + str.CerpanaCelkemDny.ToString("#0.#");
                            }
                            else
                            {
                                str.Dov21Cerpana = str.CerpanaCelkem.ToString("##0.##");
                            }

                            str.Dov21Kracena = str.Kracena.ToString("##0.##");
                            if (zust_minul_dny > 0)
                            {
                                // Unlike the day-based rows, the remaining figure shown here is
                                // the stored `zustatek`, not the computed `Zbyvajici`.
                                str.Dov21Zbyvajici = str.Zustatek.ToString("##0.##") + "/" + str.ZustatekDny.ToString("#0.#");
                            }
                            else
                            {
                                str.Dov21Zbyvajici = str.Zustatek.ToString("##0.##");
                            }
                            if (zust_minul_dny > 0)
                            {
                                str.Dov21Popis = "hod/dny";
                            }
                            else
                            {
                                str.Dov21Popis = "hod";
                            }

                            str.Dov21NarokKonst = narok_konst;
                            str.Dov21NarokNavys = narok_navys;
                            str.Dov21NarokLetos = narok_letos;
                            str.Dov21ZustMinZam = zust_min_zam;
                            str.Dov21DodatkovaRiziko = dodatkova_riziko;
                            str.Dov21DodatkovaPodzem = dodatkova_podzem;
                            str.Dov21DodatkovaTropy = dodatkova_tropy;

                            // Hour-based rows go straight into the cache. A duplicate (person,
                            // relation) pair for the period makes `Add` throw.
                            _direct.Add(new KeyValuePair<decimal, int>(os_cislo, cislo_pom), str);
                        }
                        else if (d2020 != null && d2020.Count > 0)
                        {
                            // When the day-based table has no row for this person, the indexer
                            // throws and the empty catch leaves the person out of the cache.
                            // `DovInfo` then queries them directly.
                            try
                            {
                                // The day-based entry is reused but tagged with this row's flag.
                                // `tpd` is 0 here because it is only read in the hour branch.
                                StrDovolena str2020 = d2020[new KeyValuePair<decimal, int>(os_cislo, cislo_pom)];
                                str2020.Dov21Hod = dov21_hod;
                                str2020.Dov21TPD = tpd;
                                _direct.Add(new KeyValuePair<decimal, int>(os_cislo, cislo_pom), str2020);
                            }
                            catch
                            { }
                        }
                    }
                    rdr.Close();
                }
            }
            else
            {
                // For the cutoff period and earlier, the cache holds only day-based entries.
                CreateCache20(ref _direct);
            }
        }

        /// <summary>
        /// Preloads approved (`o`) leave requests from one month before the period to the first of
        /// December of its year, for the given personal numbers. `Schvalena` then filters this list
        /// instead of querying for each person.
        /// </summary>
        public void CreateSchvalenaCache(string osCisla)
        {
            // Must cover the same window as `Schvalena` uses when it queries for itself, otherwise
            // results differ between cached and uncached use.
            var datOd = _obdobi.AddMonths(-1);
            var datDo = new DateTime(_obdobi.Year, 12, 1);

           _lstSchvalene = workfl_absence.Retrieve("dovol", 0, "", TypKodu.Nespecifikovano, datOd, datDo, "vse", "o", osCisla);
        }

        /// <summary>
        /// Only changes which person and relation later calls refer to. The period and the
        /// preloaded caches stay as they are.
        /// </summary>
        public void NastavCloveka(decimal osCislo, int cisloPom)
        {
            _osCislo = osCislo;
            _cisloPom = cisloPom;
        }
#endregion

#region METHODS
        public StrDovolena DovInfo()
        {
            return DovInfo(false);
        }
        /// <summary>
        /// Returns the balance for the current person, relation and period. The result is either
        /// the cached entry or a freshly read one. When no row exists in the chosen table, an empty
        /// `StrDovolena` is returned.
        /// </summary>
        public StrDovolena DovInfo(bool vcetne_zadana_doch)
        {
            // On a cache hit, `vcetne_zadana_doch` has no effect, because the cached entry never
            // has attendance hours subtracted.
            if (_direct != null && _direct.Count > 0)
            {
                try
                {
                    // A missing key throws `KeyNotFoundException`, which is swallowed so the code
                    // falls through to the direct queries below.
                    return _direct[new KeyValuePair<decimal, int>(_osCislo, _cisloPom)];
                }
                catch
                {
                }
            }

            StrDovolena str = new StrDovolena();
            string dov21_hod = "n";
            // The hour flag is only looked up for periods after the cutoff. Earlier periods always
            // use the day-based table.
            if(_obdobi > new DateTime(2020,12,31))
            {
                dov21_hod = SqlPrikaz.ExecuteScalarString("select dov21_hod from dovolena21 " +
                                                           " where os_cislo = " + _osCislo.ToSqlValue() + " and cislo_pom = " + _cisloPom.ToSqlValue() +
                                                           " and datum = " + _obdobi.ToSqlValue());
            }

            // Any value other than "a", including no `dovolena21` row, leads to the day-based
            // branch.
            if (dov21_hod == "a")
            {
                decimal spustitOdecteniDoschazky = 0;

                // Attendance hours are subtracted only on request and only from the period
                // returned by `ViceIco.ObdobiPodnikuPodleZamestnance` for this person onward.
                if (vcetne_zadana_doch && _obdobi >= ViceIco.ObdobiPodnikuPodleZamestnance(OsCislo, 1))
                {
                    List<workfl_absence> lstWfaAll = VDochazceBezPozadavku();
                    // Adds up the hours of leave recorded in attendance without a request and not
                    // yet in payroll, from this period to year end.
                    spustitOdecteniDoschazky = lstWfaAll.Sum(aa => aa.hodiny);
                }
                else
                {
                    spustitOdecteniDoschazky = 0;
                }

                string sql = "select tpd,narok_letos,narok_navys,narok_konst,vymera,vymera_navys,zust_min_zam,dodatkova_riziko,dodatkova_podzem,dodatkova_tropy,zust_minul,zust_minul_dny,"+
                             " cerpana,cerpana_akt,cerp_dny,cerp_dny_akt,kracena,zustatek,zust_dny,dov_ost_pp from dovolena21" +
                             " where os_cislo = " + _osCislo.ToSqlValue() + " and cislo_pom = " + _cisloPom.ToSqlValue() +
                             " and datum = " + _obdobi.ToSqlValue();

                using (var rdr = SqlPrikaz.ExecuteReader(sql, null))
                {
                    if (rdr.Read())
                    {
                        decimal narok_letos, narok_konst, narok_navys, vymera, vymera_navys, zust_min_zam, dodatkova_riziko, dodatkova_podzem, dodatkova_tropy,
                            zust_minul, zust_minul_dny, cerpana, cerpana_akt, cerp_dny, cerp_dny_akt, kracena, zustatek, zust_dny, tpd = 0;
                        string ext_dov = "";

                        tpd = rdr.AsDecimal("tpd", 0);//200123

                        narok_letos = rdr.AsDecimal("narok_letos", 0);
                        narok_navys = rdr.AsDecimal("narok_navys", 0);
                        narok_konst = rdr.AsDecimal("narok_konst", 0);
                        vymera = rdr.AsDecimal("vymera", 0);
                        vymera_navys = rdr.AsDecimal("vymera_navys", 0);
                        zust_min_zam = rdr.AsDecimal("zust_min_zam", 0);
                        dodatkova_riziko = rdr.AsDecimal("dodatkova_riziko", 0);
                        dodatkova_podzem = rdr.AsDecimal("dodatkova_podzem", 0);
                        dodatkova_tropy = rdr.AsDecimal("dodatkova_tropy", 0);
                        zust_minul = rdr.AsDecimal("zust_minul", 0);
                        zust_minul_dny = rdr.AsDecimal("zust_minul_dny", 0);
                        cerpana = rdr.AsDecimal("cerpana", 0);
                        cerpana_akt = rdr.AsDecimal("cerpana_akt", 0);
                        cerp_dny = rdr.AsDecimal("cerp_dny", 0);
                        cerp_dny_akt = rdr.AsDecimal("cerp_dny_akt", 0);
                        kracena = rdr.AsDecimal("kracena", 0);
                        zustatek = rdr.AsDecimal("zustatek", 0);
                        zust_dny = rdr.AsDecimal("zust_dny", 0);
                        ext_dov = rdr.AsString("dov_ost_pp", "");

                        // Example: stored current use 16 hours and 4 attendance hours gives 12.
                        // Those hours are removed from `CerpanaAktualne` and from every total
                        // derived from it.
                        cerpana_akt = cerpana_akt - spustitOdecteniDoschazky;

                        str.Dov21Hod = dov21_hod;
                        str.Dov21TPD = tpd;
                        str.NarokZakonny = vymera + vymera_navys;
                        str.NarokLetos = narok_letos + narok_navys + narok_konst + zust_min_zam + dodatkova_riziko + dodatkova_podzem + dodatkova_tropy;
                        str.NarokMin = zust_minul;
                        str.NarokMinDny = zust_minul_dny;
                        str.NarokPredmin = 0; // starsi zadne neni - 20199 zpet
                        str.Cerpana = cerpana;
                        str.CerpanaDny = cerp_dny;
                        str.CerpanaAktualne = cerpana_akt;
                        str.CerpanaAktualneDny = cerp_dny_akt;
                        str.Kracena = kracena;
                        str.Dodatkova = dodatkova_riziko + dodatkova_podzem + dodatkova_tropy;// dodatek
                        str.Zustatek = zustatek;// dovolena nevycerpana celkem
                        str.ZustatekDny = zust_dny;
                        str.NarokCelorocni = 0; // nemelo by to byt potreba,
                        str.ExtDov = ext_dov;// navazane na 21 zestes pojmenovano dov_ost_pp

                        str.NarokCelkem = str.NarokLetos + str.NarokMin + str.NarokPredmin;
                        str.CerpanaCelkem = str.Cerpana + str.CerpanaAktualne;
                        str.CerpanaCelkemDny = str.CerpanaDny + str.CerpanaAktualneDny;
                        str.Zbyvajici = str.NarokCelkem - str.CerpanaCelkem - str.Kracena;
                        str.ZbyvajiciZMinObdobi = str.NarokMin - str.CerpanaCelkem;
                        if (str.ZbyvajiciZMinObdobi < 0) str.ZbyvajiciZMinObdobi = 0;

                        str.Dov21Letos = str.NarokLetos.ToString("##0.##");
                        if (zust_minul_dny > 0) str.Dov21Letos = str.NarokLetos.ToString("##0.##") + "/-";

                        if (zust_minul_dny > 0)
                        {
                            str.Dov21MinRok = str.NarokMin.ToString("##0.##") + "/" + str.NarokMinDny.ToString("#0.#");
                        }
                        else
                        {
                            str.Dov21MinRok = str.NarokMin.ToString("##0.##");
                        }

                        if (zust_minul_dny > 0)
                        {
                            str.Dov21Celkem = (str.NarokLetos + str.Dodatkova + str.NarokMin).ToString("##0.##") + "/" + str.NarokMinDny.ToString("#0.#");
                        }
                        else
                        {
                            str.Dov21Celkem = (str.NarokLetos + str.Dodatkova + str.NarokMin).ToString("##0.##");
                        }
                        if (zust_minul_dny > 0)
                        {
                            str.Dov21Cerpana = str.CerpanaCelkem.ToString("##0.##") + "/" + str.CerpanaCelkemDny.ToString("#0.##");
                        }
                        else
                        {
                            str.Dov21Cerpana = str.CerpanaCelkem.ToString("##0.##");
                        }

                        str.Dov21Kracena = str.Kracena.ToString("##0.##");
                        if (zust_minul_dny > 0)
                        {
                            str.Dov21Zbyvajici = str.Zustatek.ToString("##0.##") + "/" + str.ZustatekDny.ToString("#0.#");
                        }
                        else
                        {
                            str.Dov21Zbyvajici = str.Zustatek.ToString("##0.##");
                        }
                        if (zust_minul_dny > 0)
                        {
                            str.Dov21Popis = "hod/dny";
                        }
                        else
                        {
                            str.Dov21Popis = "hod";
                        }

                        str.Dov21NarokKonst = narok_konst;
                        str.Dov21NarokNavys = narok_navys;
                        str.Dov21NarokLetos = narok_letos;
                        str.Dov21ZustMinZam = zust_min_zam;
                        str.Dov21DodatkovaRiziko = dodatkova_riziko;
                        str.Dov21DodatkovaPodzem = dodatkova_podzem;
                        str.Dov21DodatkovaTropy = dodatkova_tropy;
                    }
                    rdr.Close();
                }
            }
            else
            {
                // The day-based query lists its columns in a different order than `CreateCache20`,
                // so the ordinals below differ from those used there.
                var sql = "select narok_zakl, narok_letos, zust_minul, zust_predminul, cerpana, cerpana_akt, kracena, dodatkova, koef, odprac_dny_akt, neodprac_dny_akt, zustatek" +
                          " from dovolena where os_cislo = " + _osCislo.ToSqlValue() +
                          " and cislo_pom = " + _cisloPom.ToSqlValue() +
                          " and datum = " + _obdobi.ToSqlValue();

                using (var rdr = SqlPrikaz.ExecuteReader(sql, null))
                {
                    if (rdr.Read())
                    {
                        str.NarokZakonny = rdr.AsDecimal(0, 0);
                        str.NarokLetos = rdr.AsDecimal(1, 0);
                        str.NarokMin = rdr.AsDecimal(2, 0);
                        str.NarokPredmin = rdr.AsDecimal(3, 0);
                        str.Cerpana = rdr.AsDecimal(4, 0);
                        str.CerpanaAktualne = rdr.AsDecimal(5, 0);
                        str.Kracena = rdr.AsDecimal(6, 0);
                        str.Dodatkova = rdr.AsDecimal(7, 0);
                        // A null `koef` reads as 1, so days mode then reports the statutory
                        // entitlement unchanged.
                        decimal koef = rdr.AsDecimal(8, 1);
                        str.OdpracDnyAkt = rdr.AsInt32(9, 0);
                        str.NeodpracDnyAkt = rdr.AsInt32(10, 0);
                        str.Zustatek = rdr.AsDecimal(11, 0);

                        // Same derivation as in `CreateCache20`: totals include `Dodatkova`, and
                        // the carry-over remainder is clamped at 0.
                        str.NarokCelkem = str.NarokLetos + str.NarokMin + str.NarokPredmin + str.Dodatkova;
                        str.CerpanaCelkem = str.Cerpana + str.CerpanaAktualne;
                        str.Zbyvajici = str.NarokCelkem - str.CerpanaCelkem - str.Kracena;
                        str.ZbyvajiciZMinObdobi = str.NarokMin + str.NarokPredmin - str.CerpanaCelkem;
                        if (str.ZbyvajiciZMinObdobi < 0) str.ZbyvajiciZMinObdobi = 0;

                        str.Dov21Letos = (str.NarokLetos + str.Dodatkova).ToString("#0.#");
                        str.Dov21MinRok = str.NarokMin.ToString("#0.#");
                        str.Dov21Celkem = (str.NarokLetos + str.Dodatkova + str.NarokMin).ToString("#0.#");
                        str.Dov21Cerpana = str.CerpanaCelkem.ToString("#0.#");
                        str.Dov21Kracena = str.Kracena.ToString("#0.#");
                        // In day mode the remaining figure shown is the computed `Zbyvajici`, not
                        // the stored `zustatek`.
                        str.Dov21Zbyvajici = str.Zbyvajici.ToString("#0.#");
                        str.Dov21Hod = "n";
                        str.Dov21TPD = 0;
                        str.Dov21Popis = "dny";

                        str.Dov21NarokKonst = 0;
                        str.Dov21NarokNavys = 0;
                        str.Dov21NarokLetos = str.NarokLetos;
                        str.Dov21ZustMinZam = 0;
                        str.Dov21DodatkovaRiziko = str.Dodatkova;
                        str.Dov21DodatkovaPodzem = 0;
                        str.Dov21DodatkovaTropy = 0;

                        // Unlike the cache, this goes through `HodUvazek`, so the weekly hours of
                        // the current person are used.
                        if (Jednotka == Jednotky.Hodina)
                            str.NarokCelorocni = str.NarokZakonny * HodUvazek;
                        else
                            str.NarokCelorocni = str.NarokZakonny * koef;
                    }
                    rdr.Close();
                }

            }

            return str;
        }

        /// <summary>
        /// Entry point for the PowerBuilder proxy. It parses the period from text, loads the
        /// balance without a cache and returns it as one serialized row in `aData`.
        /// </summary>
        [PBProxyMethod]
        public static bool DovInfo(decimal aOsCislo, int aCisloPom, string aObdobi, [PBProxyType(typeof(DataTable))] ref string aData,
            ref string aErr)
        {
            bool result = true;
            StrDovolena str = new StrDovolena();
            try
            {
                // Parsing uses the current culture. A text that cannot be parsed ends up in the
                // catch below.
                DateTime obdobi = DateTime.Parse(aObdobi);
                var dovolena = new Dovolena(aOsCislo, aCisloPom, obdobi);

                str = dovolena.DovInfo();
            }
            catch (Exception e)
            {
                // On failure the method still serializes an empty `StrDovolena`, so the caller
                // always receives the one-row structure and must check the returned flag and
                // `aErr`.
                result = false;
                aErr = "V procesu načtení dovolené byla vyvolána výjimka: " + e.Message;
            }

            var lst = new List<StrDovolena>();
            lst.Add(str);

            aData = F_DataWindow.SerializeListToDwDataStyleWithStructure(ref lst);
            return result;
        }

        /// <summary>
        /// Adds up hours or days, depending on `Jednotka`, from `pichacky` rows dated at the period
        /// with the listed codes or any code marked as absence (`ind_abs = '1'`). Returns 0 when
        /// nothing matches.
        /// </summary>
        public decimal CerpanaAktualne()
        {
            string sql = string.Empty;
            if (Jednotka == Jednotky.Hodina)
                sql = "select sum(hodiny) from pichacky";
            else
                sql = "select sum(dny) from pichacky";

            sql = sql + " where (kod in (521, 522, 524) or kod in (select kod from ciselnik where ind_abs = '1'))" +
                        " and os_cislo = " + _osCislo.ToString() +
                        " and cislo_pom = " + _cisloPom.ToString() +
                        " and datum = " + _obdobi.ToSqlValue();
            return SqlPrikaz.ExecuteScalarDecimal(sql, 0);
        }

        /// <summary>
        /// Reports whether any leave or absence record for the person and relation overlaps the
        /// date range. The request-based methods use it to skip leave that payroll already holds.
        /// </summary>
        private bool JeZpracovanoVeMzdach(DateTime datumOd, DateTime datumDo)
        {
            string sql = string.Empty;
            // With shift-roster transfer on, overlap is checked in `smen_prenos`. Otherwise it is
            // checked in `pichacky`, limited to `prizn_aut` values 'e' and 'a'.
            if (Pozadavekstabs.ZapisSmenovnice)
            {
                sql = "select count(*) from smen_prenos" +
                      " where (kod in (521, 522, 524) or kod in (select kod from ciselnik where ind_abs = '1'))" +
                      " and os_cislo = @os_cislo " +
                      " and cislo_pom = @cislo_pom" +
                      " and dat_od<=@dat_do" +
                      " and dat_do>=@dat_od ";
            }
            else
            {
                // The second condition also matches a record containing the start date, so a
                // single-day range is caught even where both bounds coincide.
                sql = "select count(*) from pichacky" +
                      " where (kod in (521, 522, 524) or kod in (select kod from ciselnik where ind_abs = '1'))" +
                      " and os_cislo = @os_cislo " +
                      " and cislo_pom = @cislo_pom" +
                      " and ((dat_od<=@dat_do and dat_do>=@dat_od ) or @dat_od between dat_od and dat_do) " +
                      " and prizn_aut IN ('e', 'a')";
            }

            var pp = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, _osCislo),
                new VelmeZo("cislo_pom", DbType.Int16, _cisloPom),
                new VelmeZo("dat_od", DbType.Date, datumOd),
                new VelmeZo("dat_do", DbType.Date, datumDo)
            };

            // Any positive count means the range counts as already processed.
            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref pp) > 0;
        }

        private decimal _hodinyDovVeMzdach(DateTime datumOd)
        {
            DateTime datum = datumOd.PrvniDen();
            return SqlPrikaz.ExecuteScalarDecimal("select sum(hodiny) from pichacky " +
                                             "where (kod in (521, 522, 524) or kod in (select kod from ciselnik where ind_abs = '1')) " +
                                             "and os_cislo = " + _osCislo.ToString() + " and cislo_pom = " + _cisloPom.ToString() +
                                             " and datum=" + datum.ToSqlValue() + " and prizn_aut = 'E'", 0);
        }

        /// <summary>
        /// Total of approved leave not yet in payroll, in hours or days per `Jednotka`, with no
        /// request excluded.
        /// </summary>
        public decimal Schvalena()
        {
            return this.Schvalena(null);
        }
        /// <summary>
        /// Each approved request is split by month. Only months from the period onward count, and
        /// months starting within the current period are dropped once payroll has their first
        /// working day. A request id passed in is left out of the sum.
        /// </summary>
        public decimal Schvalena(int? id_poz_pro_vylouceni)
        {
            decimal _schvalenaCelkem = 0;
            // The window starts a month back so requests that began in the previous month but
            // reach into the period are included.
            var datOd = _obdobi.AddMonths(-1);
            var datDo = new DateTime(_obdobi.Year, 12, 1);

            var posledniDenAtualnihoObdobi = _obdobi.PosledniDen();

            // The preloaded list is filtered by personal number only. The relation check happens
            // inside the loop.
            List < workfl_absence > reqDovs = _lstSchvalene.Count() > 0
                ? _lstSchvalene.Where(aa=> aa.os_cislo== _osCislo).ToList()
                : workfl_absence.Retrieve("dovol", 0, "", TypKodu.Nespecifikovano, datOd, datDo, "vse", "o", string.Empty, _osCislo, (short)_cisloPom);
            // Requests stored without a relation (-1) are attributed to this relation number found
            // by `Prac_pom.Platny_Pomer` for the period.
            short platny_vpracovani_pomer_dovolene = Prac_pom.Platny_Pomer(_osCislo, this._obdobi);
            foreach (workfl_absence obj in reqDovs)
            {
                int poz = obj.id_poz;
                if (poz != -1 && poz != id_poz_pro_vylouceni)
                {
                    short curCp = obj.cislo_pom;
                    // If no valid relation is found either, `curCp` stays -1 and the request is
                    // skipped.
                    if (curCp == -1) curCp = platny_vpracovani_pomer_dovolene;
                    if (curCp != -1 && curCp == this._cisloPom && !Pozadavekstabs.JeZalozenoStorno(poz))
                    {
                        DateTime d_od = obj.dat_od;
                        // A request without a start date is ignored. One that ended before the
                        // period start contributes nothing.
                        if (d_od == DateTime.MinValue) continue;
                        DateTime d_do = obj.dat_do;
                        if (d_do < this._obdobi) continue;

                        // Example: a request running from the 28th of one month to the 3rd of the
                        // next becomes two pieces, one per month.
                        var rozdelKDate = F_DateTime.SplitByMonth(d_od, d_do);

                        foreach (var localSplitDates in rozdelKDate)
                        {
                            var localDateTo = localSplitDates.Item2;
                            var localDateFrom = localSplitDates.Item1;
                            // Pieces from months before the period are skipped. Only the current
                            // and later months count.
                            if (localDateTo < _obdobi) continue;
                            DateTime first_day_from = localDateFrom.PrvniDen();
                            var psh = PracdnySvatky.Get(this._osCislo, localDateFrom, localDateTo, first_day_from);
                            // Only pieces starting within the current period are checked against
                            // payroll. For later months the check is skipped and the piece is
                            // always counted.
                            if (localDateFrom <= posledniDenAtualnihoObdobi)
                            {
                                // The check uses just the first working day of the piece. A piece
                                // with no working days is skipped entirely.
                                if (psh.Ddny.Count == 0 || JeZpracovanoVeMzdach(psh.Ddny[0].Datum, psh.Ddny[0].Datum)) continue;
                            }
                                
                            // A half-day request counts half the day's working hours, e.g. 8 * 0.5
                            // = 4, or 0.5 of a day. This applies only when it covers a single
                            // date.
                            if (obj.dny == 0.5m && d_od == d_do)
                            {// pulden
                                if (this.Jednotka == Jednotky.Hodina)
                                    _schvalenaCelkem = _schvalenaCelkem + (psh.Prhod.GetValueOrDefault() * 0.5m);
                                else
                                    _schvalenaCelkem = _schvalenaCelkem + 0.5m;
                            }
                            else
                            {
                                // Full pieces add the working hours or the working days in that
                                // month's span, as returned by `PracdnySvatky.Get`.
                                if (this.Jednotka == Jednotky.Hodina)
                                    _schvalenaCelkem = _schvalenaCelkem + psh.Prhod.GetValueOrDefault();
                                else
                                    _schvalenaCelkem = _schvalenaCelkem + psh.Prac.GetValueOrDefault();
                            }
                        }
                    }
                }
            }
            return _schvalenaCelkem;
        }

        /// <summary>
        /// Returns the approved requests themselves, from the period start to the first of
        /// December, sorted by start date. It is used where the individual requests are needed
        /// rather than a total.
        /// </summary>
        public List<workfl_absence> Schvalena2(int? id_poz_pro_vylouceni, bool kontrolovat_proti_mzdam)
        {
            var datOd = _obdobi;
            var datDo = new DateTime(_obdobi.Year, 12, 1);

            // The trailing `true` argument sets an extra retrieval option. `Zazadana2` uses the
            // same flag.
            List<workfl_absence> reqDovs = workfl_absence.Retrieve("dovol", 0, "", TypKodu.Nespecifikovano, datOd, datDo, "vse", "o", string.Empty, _osCislo, (short)_cisloPom, true);
            
            // Removes every entry with the excluded id, not just the first, because a request can
            // appear more than once.
            if (id_poz_pro_vylouceni != null)
            {
                var idx = reqDovs.FindIndex(aa => aa.id_poz == id_poz_pro_vylouceni);
                while(idx > -1)
                {
                    reqDovs.RemoveAt(idx);
                    idx = reqDovs.FindIndex(aa => aa.id_poz == id_poz_pro_vylouceni);
                }
            }

            // When the flag is set, entries overlapping a payroll record are dropped. Stepping `i`
            // back keeps the loop from skipping the element that moves into the freed slot.
            for (int i = 0; i < reqDovs.Count; i++)
            {
                if (JeZpracovanoVeMzdach(reqDovs[i].dat_od, reqDovs[i].dat_do) & kontrolovat_proti_mzdam)
                {
                    reqDovs.RemoveAt(i);
                    i--;
                }
            }

            return reqDovs.OrderBy(aa => aa.dat_od).ToList();
        }

        /// <summary>
        /// Combines pending and approved requests into one list sorted by start date. Both parts
        /// apply the same excluded request id.
        /// </summary>
        public List<workfl_absence> ZazadanaSchvalena2(int? id_poz_pro_vylouceni, bool kontrolovat_proti_mzdam)
        {
            List<workfl_absence> lstZaz = Zazadana2(id_poz_pro_vylouceni);

            var lstSch = Schvalena2(id_poz_pro_vylouceni, kontrolovat_proti_mzdam);
            if (lstSch.Count > 0) lstZaz.AddRange(lstSch);
            return lstZaz.OrderBy(aa => aa.dat_od).ToList();
        }

        public decimal Zazadana()
        {
            return this.Zazadana(null);
        }

        /// <summary>
        /// Finds leave recorded directly in attendance without a request, one entry per day and
        /// code, from the period start to year end. Days already in payroll are left out.
        /// `DovInfo(true)` subtracts their hours from current use.
        /// </summary>
        public List<workfl_absence> VDochazceBezPozadavku()
        {
            List<workfl_absence> workfl_Absences = new List<workfl_absence>();

            // Only attendance codes whose leave-code mapping has 521 in any of the three
            // identifier columns are included. Rows linked to a request (`id_poz` not null) are
            // excluded.
            var strSql = "select C.datum, sum(C.doba), C.kod, D.fond "
                        + " from v_dch_cisty_vykaz C, dch_den_suma D " // view pro ciste vykazy, ze ktereho se tahaji casy bez prace pred a po 
                        + " where C.os_cislo=@os_cislo and C.cislo_pom=@cislo_pom" // obyc join by nakonec nebyl az tak presny, co tu dat jsem usoudil 
                        + " and D.os_cislo=C.os_cislo and D.cislo_pom=C.cislo_pom " // jako prijatelnejsi jelikoz by se nam do toho mohl prisunout nejaky
                        + " and D.datum=C.datum " // zaznam z privlastku o permanentnim zkraceni, ktereho bych se tam rad vyhnul
                        + " and C.datum between @dat_od and @dat_do" // prace na zkracenem uvazku je odecitana jinak a v privlastcich by to vypadalo, ze
                        + " and C.kod in (select vyr_kod from dch_kody where ident=521 or ident2=521 or ident3=521)" // priblizne konstantni cas na dni se ztratil
                        + " and C.id_poz is null "
                        + " group by C.datum, C.kod, D.fond";

            // The period runs from `_obdobi` to the last day of its year, matching the request
            // methods' year-end horizon.
            var pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("dat_od", _obdobi),
                new VelmeZoDatum("dat_do", _obdobi.PosledniDenRoku())
            };


            using (var rdr = SqlPrikaz.ExecuteReader(strSql, pars))
            {
                while (rdr.Read())
                {
                    var str = new workfl_absence
                    {
                        os_cislo = OsCislo,
                        cislo_pom = (short)CisloPom,
                        dat_od = rdr.AsDateTime(0, DateTime.MinValue),
                        dat_do = rdr.AsDateTime(0, DateTime.MinValue), // ne, neni zde chyba
                        doba = rdr.AsInt32(1, 0), // jde o doby na jeden zaznam, proto to je na 1 den
                        dch_kod = rdr.AsInt32(2)
                    };

                    // `fond` is the day's working-time fund from `dch_den_suma`. It is the
                    // denominator for converting the recorded time into a fraction of a day.
                    var fond = rdr.AsInt32(3, 0);
                    // Example: 240 against a fund of 480 gives 0.5 days. A zero fund gives 0
                    // instead of a division by zero.
                    str.dny = Math.Round(fond > 0 ? (decimal)str.doba.Value / fond : 0, 1);
                    // `doba` is treated as minutes. For example, 261 minutes becomes 4.35 hours,
                    // rounded to two decimals.
                    str.hodiny = (decimal)Math.Round(TimeSpan.FromMinutes(str.doba.GetValueOrDefault()).TotalHours, 2); // kvuli zaokrouhleni (napr 4:21) se to spocitava takhle

                    // Days with no time, or already in payroll, are skipped.
                    if (str.hodiny > 0 && !JeZpracovanoVeMzdach(str.dat_od, str.dat_do))
                    {
                        workfl_Absences.Add(str);
                    }
                }
            }

            return workfl_Absences;
        }

        /// <summary>
        /// Returns pending requests (statuses `n` and `r`) from the period start to the first of
        /// December, sorted by start date. Expired ones and the excluded id are removed.
        /// </summary>
        public List<workfl_absence> Zazadana2(int? id_poz_pro_vylouceni)
        {
            var datOd = _obdobi;
            var datDo = new DateTime(_obdobi.Year, 12, 1);

            List<workfl_absence> reqDovs = workfl_absence.Retrieve("dovol", 0, "", TypKodu.Nespecifikovano, datOd, datDo, "vse", "n,r", string.Empty, _osCislo, (short)_cisloPom, true);

            if (id_poz_pro_vylouceni != null)
            {
                var idx = reqDovs.FindIndex(aa => aa.id_poz == id_poz_pro_vylouceni);
                while (idx > -1)
                {
                    reqDovs.RemoveAt(idx);
                    idx = reqDovs.FindIndex(aa => aa.id_poz == id_poz_pro_vylouceni);
                }
            }

            // Builds a `Pozadavekdovol` per entry to read its expiry. An entry is dropped only
            // when expiry applies to the current date and has run out.
            for (int i = 0; i < reqDovs.Count; i++)
            {
                var poz = new Pozadavekdovol(reqDovs[i].id_poz);
                if (poz.ExpiraceKAktualnimuDatu && poz.Expirace.Expiroval)
                {
                    reqDovs.RemoveAt(i);
                    i--;
                }
            }

            return reqDovs.OrderBy(aa => aa.dat_od).ToList();
        }

        /// <summary>
        /// Total of pending, non-expired and non-cancelled requests for this relation from the
        /// period onward, in hours or days. A request id passed in is left out, e.g. when
        /// re-checking a request that is being edited.
        /// </summary>
        public decimal Zazadana(int? id_poz_pro_vylouceni)
        {
            decimal _zazadanaCelkem = 0;
            var datOd = _obdobi;
            var datDo = new DateTime(_obdobi.Year, 12, 1);

            // Unlike `Schvalena`, requests without a relation (-1) are not reassigned, so they are
            // skipped below.
            List<workfl_absence> reqDovs = workfl_absence.Retrieve("dovol", 0, "", TypKodu.Nespecifikovano, datOd, datDo, "vse", "n,r", string.Empty, _osCislo, (short)_cisloPom); // kod v dovolence nepotrebuju

            foreach (workfl_absence obj in reqDovs)
            {
                int poz = obj.id_poz;

                if (poz != -1 && poz != id_poz_pro_vylouceni)
                {
                    short curCp = obj.cislo_pom;
                    if (curCp != -1 && curCp == this._cisloPom && !Pozadavekstabs.JeZalozenoStorno(poz))
                    {
                        Pozadavekdovol pozekDovol = new Pozadavekdovol(poz);
                        // Expired requests fall into the empty branch and add nothing.
                        if (pozekDovol.ExpiraceKAktualnimuDatu && pozekDovol.Expirace.Expiroval)
                        {

                        }
                        else
                        {

                            DateTime d_od = obj.dat_od;
                            DateTime d_do = obj.dat_do;
                            // Requests ending before the period are ignored. One starting earlier
                            // is clipped to the period start, so only its remaining part counts.
                            if (d_do < _obdobi) continue;
                            if (d_od < _obdobi && d_do >= _obdobi) d_od = _obdobi; // jde o dovolenou, ktera spada casove do rozdilnych obdobi
                            DateTime first_day_from = d_od.PrvniDen();
                            var psh = PracdnySvatky.Get(this._osCislo, d_od, d_do, first_day_from);
                            // A 0.5-day request counts as half only when it covers a single date.
                            // Over a longer span it counts the full working hours or days.
                            if (obj.dny == 0.5m)
                            {
                                if (d_od == d_do)
                                {// pulden
                                    if (this.Jednotka == Jednotky.Hodina)
                                        _zazadanaCelkem = _zazadanaCelkem + (psh.Prhod.GetValueOrDefault() * 0.5m);
                                    else
                                        _zazadanaCelkem = _zazadanaCelkem + 0.5m;
                                }
                                else
                                {
                                    if (this.Jednotka == Jednotky.Hodina)
                                        _zazadanaCelkem = _zazadanaCelkem + psh.Prhod.GetValueOrDefault();
                                    else
                                        _zazadanaCelkem = _zazadanaCelkem + psh.Prac.GetValueOrDefault();
                                }

                            }
                            else
                            {
                                if (this.Jednotka == Jednotky.Hodina)
                                    _zazadanaCelkem = _zazadanaCelkem + psh.Prhod.GetValueOrDefault();
                                else
                                    _zazadanaCelkem = _zazadanaCelkem + psh.Prac.GetValueOrDefault();
                            }
                        }
                    }
                }
            }
            return _zazadanaCelkem;
        }

        /// <summary>
        /// Adds up the days in `pichacky` with the codes from parameter `SickDays`, from January of
        /// the global current year up to the global current period. It uses the global period, not
        /// this instance's `Obdobi`. Without the parameter it returns 0.
        /// </summary>
        public decimal SickDays()
        {
            decimal cerpana = 0;

            var kody = Parametr_cti.Get("SickDays");
            if (!string.IsNullOrWhiteSpace(kody))
            {
                var datOd = new DateTime(Globals.AktObdobi.Year, 1, 1);
                
                cerpana = (decimal)SqlPrikaz.ExecuteScalarCastka("select sum(dny) from pichacky where os_cislo = " + _osCislo.ToString() + " and cislo_pom = " + _cisloPom.ToString()
                                                         + " and kod in (" + kody + ") and datum between " + SqlPrikaz.DateTimeToString(datOd) + " and " + SqlPrikaz.DateTimeToString(Globals.AktObdobi));
            }

            return cerpana;
        }

        /// <summary>
        /// Entitlement exists when the relation type qualifies or when the leave row carries the
        /// external flag. The relation type is checked first, so `DovInfo` is only read when
        /// needed.
        /// </summary>
        public bool JeNarokNaDovolenou()
        {
            if (JeNarokNaDovolPodleDruhuPomeru()) return true;

            if (JeNarokNaDovolPodleExternihoZadani()) return true;

            return false;
        }
        /// <summary>
        /// The relation type is read for this person, relation and period and trimmed before
        /// comparison.
        /// </summary>
        public bool JeNarokNaDovolPodleDruhuPomeru()
        {
            if (JeNarokNaDovolPodleDruhuPomeru(Prac_pom.Get_druh_pom(_osCislo, (short)_cisloPom, _obdobi).SafeTrim())) return true;

            return false;
        }

        /// <summary>
        /// A new list is returned on each access, so changing it has no effect on later checks.
        /// </summary>
        public static List<string> DruhyPomProNarok
        {
            get
            {
                return new List<string>() { "1", "2", "3", "4", "5", "6", "7" };
            }
        }
        /// <summary>
        /// Exact string match against "1" to "7". An empty string or null does not qualify.
        /// </summary>
        public static bool JeNarokNaDovolPodleDruhuPomeru(string druh_pom)
        {
            if (DruhyPomProNarok.Contains(druh_pom)) return true;

            return false;
        }

        /// <summary>
        /// Uses `DovInfo`, so it reads the cached or directly loaded row. When no row exists, no
        /// entitlement comes from this source.
        /// </summary>
        public bool JeNarokNaDovolPodleExternihoZadani()
        {
            if (DovInfo().ExtDov == "a") return true;

            return false;
        }

        /// <summary>
        /// True only for one specific customer configuration, checked with `Zakaznik.IsCurrent`,
        /// and only when `Zakaznik.IsSR` is false.
        /// </summary>
        public static bool ObrorenDays()
        {
            if (Zakaznik.IsCurrent("OBVORO_GROUP") && !Zakaznik.IsSR())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks whether a leave row exists for the given period. The table is chosen by the
        /// current period's hour flag from `DovInfo`, not by the flag for `obdobi`.
        /// </summary>
        public bool ZaznamVTabulceExists(DateTime obdobi)
        {
            // Hour-based persons are looked up in `dovolena21`. Everyone else is looked up in
            // `dovolena`.
            if(DovInfo().Dov21Hod == "a")
            {
                return SqlPrikaz.ExecuteScalar<int>($"select count(*) from dovolena21 where os_cislo={OsCislo} and cislo_pom={CisloPom} and datum={SqlPrikaz.DateTimeToString(obdobi)}", 0) > 0;
            }
            return SqlPrikaz.ExecuteScalar<int>($"select count(*) from dovolena where os_cislo={OsCislo} and cislo_pom={CisloPom} and datum={SqlPrikaz.DateTimeToString(obdobi)}", 0) > 0;
        }
        #endregion
    }
}
