/*
 * Computes a planned working-time fund: counts and hour totals of working days and holidays (Prac,
 * Prhod, Svat, Svhod) plus per-day StrDelkySmen records in Ddny. The instance Get with aprvni
 * handles one month slice by branching on the calendar type and reading the matching schedule
 * tables. The static Get overloads cut a range into month slices, resolve an employee's calendar
 * parameters per month through Prac_pom and add the slices up. GetPracDnySvatky caches per-day
 * results by month for each parameter set and, in its batch form, splits employment histories into
 * segments with constant parameters. Constructors keep one result in _str for Get, GetDatumSmeny
 * and DoplnPocatkySmenZModelu.
 */
using System;
using System.Collections.Generic;
using Itenso.TimePeriod;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Dochazka;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Each instance holds one computed result in _str. The constructor chosen decides the source:
    /// explicit calendar parameters, an employee and relationship number with a date range, a
    /// single date, or a date list. Later calls read _str, complete it (DoplnPocatkySmenZModelu) or
    /// overwrite it (Vypocet).
    /// </summary>
    public class PracdnySvatky
    {
        #region konstruktory
        /// <summary>
        /// Requested range; stays at default(DateTime) when the instance is built from a date list,
        /// which DoplnPocatkySmenZModelu detects so it can fall back on _datumy.
        /// </summary>
        DateTime _od;
        DateTime _do;
        /// <summary>
        /// Month reference date passed to the instance Get; only the first constructor sets it.
        /// </summary>
        DateTime _prvni;
        /// <summary>
        /// Calendar type, schedule number and the two loads feed the calendar-parameter Get
        /// overloads and Vypocet; the employee-based constructors leave them null.
        /// </summary>
        short? _typ_kal;
        short? _smena;
        decimal? _zak_uvazek;
        decimal? _hod_uvazek;
        /// <summary>
        /// Set only by the employee range and single-date constructors; it decides in Get() whether
        /// the whole result or only the nearest shift before or after the range is returned.
        /// </summary>
        PredchazejiciNeboNasledujiciSmenaEnum _predchazejici_nebo_nasledujici;
        /// <summary>
        /// Starts as a fresh instance so that Get() and DoplnPocatkySmenZModelu can tell, by
        /// comparing with new StrPracdnySvatky(), whether a computation has filled it.
        /// </summary>
        private StrPracdnySvatky _str = new StrPracdnySvatky();
        /// <summary>
        /// -1 marks a missing employee number; DoplnPocatkySmenZModelu throws while this field or
        /// _cislo_pom still holds it.
        /// </summary>
        decimal _os_cislo = -1;
        short _cislo_pom = -1;
        /// <summary>
        /// Date list of the list constructor; it is the same list object the caller passed, and
        /// Get(os_cislo, cislo_pom, datumy) sorts it in place.
        /// </summary>
        List<DateTime> _datumy = new List<DateTime>();
        /// <summary>
        /// Number of days searched before or after the range when looking for the preceding or
        /// following shift.
        /// </summary>
        const int predch_a_nasl_smena_poc_dni = 5;
        /// <summary>
        /// Used by the month-slicing loops in the static Get and in Vypocet: one instance per
        /// slice, with aprvni as the slice's first month day, computed at once by the instance Get.
        /// </summary>
        public PracdnySvatky(DateTime aod, DateTime ado, DateTime aprvni, short? atypKal, short? asmena, decimal? azakUvazek, decimal? ahodUvazek)
        {
            this._od = aod;
            this._do = ado;
            this._prvni = aprvni;
            this._typ_kal = atypKal;
            this._smena = asmena;
            this._zak_uvazek = azakUvazek;
            this._hod_uvazek = ahodUvazek;

            // Calls the instance Get overload that takes aprvni, which does the database reads for
            // this single month slice.
            this._str = Get(this._od, this._do, this._prvni, this._typ_kal, this._smena, this._zak_uvazek, this._hod_uvazek);
        }

        /// <summary>
        /// Computes from explicit calendar parameters; the employee identifiers are needed only
        /// when dopln_pocatky_smen_z_modelu asks for start times to be completed from the
        /// employee's attendance settings.
        /// </summary>
        public PracdnySvatky(
           DateTime aod
            , DateTime ado
            , short? atypKal
            , short? asmena
            , decimal? azakUvazek
            , decimal? ahodUvazek
            , decimal? os_cislo
            , short? cislo_pom
            , bool? dopln_pocatky_smen_z_modelu
        )
        {
            this._od = aod;
            this._do = ado;
            this._typ_kal = atypKal;
            this._smena = asmena;
            this._zak_uvazek = azakUvazek;
            this._hod_uvazek = ahodUvazek;
            // Null identifiers leave the -1 sentinels in place, so a later DoplnPocatkySmenZModelu
            // call would throw.
            if (os_cislo.HasValue)
            {
                this._os_cislo = os_cislo.Value;
            }
            if (cislo_pom.HasValue)
            {
                this._cislo_pom = cislo_pom.Value;
            }
            // The static six-parameter Get splits the range by month and sums the slices.
            this._str = Get(this._od, this._do, this._typ_kal, this._smena, this._zak_uvazek, this._hod_uvazek);
            // Comparison with true treats a null flag as false.
            if (dopln_pocatky_smen_z_modelu == true)
            {
                this.DoplnPocatkySmenZModelu();
            }

        }

        /// <summary>
        /// Pure calendar-parameter form: no employee identifiers and no start-time completion.
        /// </summary>
        public PracdnySvatky(DateTime aod, DateTime ado, short? atypKal, short? asmena, decimal? azakUvazek, decimal? ahodUvazek)
            : this(aod, ado, atypKal, asmena, azakUvazek, ahodUvazek, null, null, null)
        {
        }

        /// <summary>
        /// Pokud v konstruktoru _str nebyl zatím specializovaný correctní static Get(os_cis...), pak to provedeme nyní ve funkci DoplnPocatkySmenZModelu()
        /// </summary>
        public void DoplnPocatkySmenZModelu()
        {
            // Preconditions: both employee identifiers must have been supplied; instances built
            // from calendar parameters without them fail here.
            if (this._os_cislo == -1)
            {
                throw new ArgumentException("Nezadáno os. číslo _os_cislo");
            }
            if (this._cislo_pom == -1)
            {
                throw new ArgumentException("Nezadáno číslo poměru _cislo_pom");
            }
            if (this._od == new DateTime() && this._do == new DateTime() && this._datumy == new List<DateTime>())
            {
                throw new ArgumentException("Nezadán datum počátku _od, _do anni _datumy");
            }

            // When _str still compares equal to a fresh instance, the fund is recomputed from the
            // employee data, through the date-list overload or the range overload.
            if (this._str == new StrPracdnySvatky())
            {
                if (this._datumy != new List<DateTime>())
                {
                    this._str = Get(this._os_cislo, this._cislo_pom, this._datumy);
                }
                else
                {
                    this._str = Get(this._os_cislo, this._cislo_pom, this._od, this._do);
                }
            }

            // Work is needed only when some day has an unknown start, null or -1; the type 1, 2
            // and 6 branch of the instance Get always writes -1, and the weekly and monthly-fund
            // branches write -1 when no start is stored.
            if (this._str.Ddny.Where(aa => aa.Zacatek is null || aa.Zacatek == -1).Count() > 0)
            {                
                //odpracovaná doba je určena rozvrhem a začátek není znám
                DateTime dod = this._od.PrvniDen();
                DateTime ddo = this._do.PrvniDen();
                if (dod == new DateTime() && ddo == new DateTime())
                {
                    dod = this._datumy[0];
                    ddo = this._datumy[this._datumy.Count - 1];
                }
                
                // Attendance settings are loaded per month for that month's first day; the
                // Zac_smeny found then applies to every unknown start dated within the month.
                for (DateTime dd = dod; dd <= ddo; dd = dd.AddMonths(1))
                {
                    DateTime pd = dd.PosledniDen();
                    AlriDor.Dochazka.StrZam zam;
                    zam = new AlriDor.Dochazka.StrZam();
                    AlriDor.Dochazka.DochazkaFunkce dochazkaFunkce = new AlriDor.Dochazka.DochazkaFunkce();
                    dochazkaFunkce.NaplnStrukturuStrZam(dd.PrvniDen(), this._os_cislo, this._cislo_pom, ref zam);
                    // Without a non-negative Zac_smeny the month's days keep their unknown start.
                    if ((zam.ParametryDochazky?.Zac_smeny??-1) > -1)
                    {
                        for (int i = 0; i < this._str.Ddny.Count(); i++)
                        {
                            StrDelkySmen aDatum = this._str.Ddny[i];
                            if (aDatum.Zacatek is null || aDatum.Zacatek == -1)
                            {
                                // Restricts the update to days of the current month window from dd
                                // to pd.
                                if (aDatum.Datum <= pd && aDatum.Datum >= dd)
                                {

                                    aDatum.Zacatek = zam.ParametryDochazky.Zac_smeny;

                                    // A single-piece Rozpis is built only when no breakdown exists
                                    // and both start and length are positive, so a Zac_smeny of 0
                                    // leaves Rozpis null. Example: Zacatek 360 and Delka 7.5 give
                                    // an interval from Datum plus 360 minutes to 7.5 hours later,
                                    // that is 06:00 to 13:30 when Datum is at midnight.
                                    if (aDatum.Rozpis == null && (aDatum.Zacatek ?? 0) > 0 && (aDatum.Delka ?? 0) > 0)
                                    {
                                        RozpadSmeny rozpadSmeny = new RozpadSmeny();
                                        DateTime da = aDatum.Datum;
                                        short? sh = aDatum.Zacatek;
                                        DateTime dateTime = da.AddMinutes(sh.Value);
                                        TimeInterval interval;
                                        interval = new TimeInterval(dateTime, dateTime.AddHours((double)aDatum.Delka.Value));
                                        rozpadSmeny.Interval = interval;
                                        // The piece inherits the day's holiday flag.
                                        rozpadSmeny.Svatek = aDatum.Svatek;

                                        aDatum.Rozpis = new List<RozpadSmeny>();
                                        aDatum.Rozpis.Add(rozpadSmeny);
                                    }
                                    this._str.Ddny[i] = aDatum;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Employee-based constructor. For the preceding or following shift mode the searched
        /// window is moved outside the range; with ad_od and ad_do both on day 10, preceding
        /// searches days 5 to 9 and following searches days 11 to 15, and Get() later picks the
        /// last or first shift found there.
        /// </summary>
        public PracdnySvatky(decimal os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do, bool dopln_pocatky_smen_z_modelu = false, PredchazejiciNeboNasledujiciSmenaEnum predch_nasl_smena = PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano)
        {
            this._os_cislo = os_cislo;
            this._cislo_pom = cislo_pom;
            this._od = ad_od;
            this._do = ad_do;
            this._predchazejici_nebo_nasledujici = predch_nasl_smena;
            if (this._predchazejici_nebo_nasledujici == PredchazejiciNeboNasledujiciSmenaEnum.PredchazejiciSmena)
            {
                this._str = Get(this._os_cislo, this._cislo_pom, this._od.AddDays(-predch_a_nasl_smena_poc_dni), this._do.AddDays(-1));
            }
            else if (this._predchazejici_nebo_nasledujici == PredchazejiciNeboNasledujiciSmenaEnum.NasledujiciSmena)
            {
                this._str = Get(this._os_cislo, this._cislo_pom, this._od.AddDays(1), this._do.AddDays(predch_a_nasl_smena_poc_dni));
            }
            else
            {
                // Nespecifikovano searches exactly the given range.
                this._str = Get(this._os_cislo, this._cislo_pom, this._od, this._do);
            }
            if (dopln_pocatky_smen_z_modelu)
            {
                this.DoplnPocatkySmenZModelu();
            }
        }

        /// <summary>
        /// Single-day form of the range constructor; the date is both start and end.
        /// </summary>
        public PracdnySvatky(decimal os_cislo, short cislo_pom, DateTime ad_datum, bool dopln_pocatky_smen_z_modelu = false, PredchazejiciNeboNasledujiciSmenaEnum predchazejici_nebo_nasledujici_smena = PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano)
            : this(os_cislo, cislo_pom, ad_datum, ad_datum, dopln_pocatky_smen_z_modelu, predchazejici_nebo_nasledujici_smena)
        {
        }

        /// <summary>
        /// Date-list form: _od and _do stay default, and the list is both stored here and sorted in
        /// place by the static Get.
        /// </summary>
        public PracdnySvatky(decimal os_cislo, short cislo_pom, List<DateTime> datumy, bool dopln_pocatky_smen_z_modelu = false)
        {
            this._os_cislo = os_cislo;
            this._cislo_pom = cislo_pom;
            this._datumy = datumy;
            this._str = Get(this._os_cislo, this._cislo_pom, this._datumy);
            if (dopln_pocatky_smen_z_modelu)
            {
                this.DoplnPocatkySmenZModelu();
            }
        }
        #endregion konstruktory

        /// <summary>
        /// Vrací strukturu s pracovní dobu a hodnotami v případě statického datumu
        /// </summary>
        public StrDelkySmen Get(DateTime aDatum)
        {
            // Looks the date up in _str; returns the stored record itself, or a new record with
            // Delka 0 when the date has none.
            return ZjistiSmenuPodleData(ref _str, aDatum);
        }

        /// <summary>
        /// Vrací vypočtenou strukturru součtů z konstruktoru
        /// </summary>
        public StrPracdnySvatky Get()
        {
            StrDelkySmen smena_delka = new StrDelkySmen();
            // An unfilled result is treated as a failed initialisation.
            if (this._str == new StrPracdnySvatky())
            {
                throw new Exceptions.PracdnySvatkyException("Nevypočten plánovaný fond. PracDnySvatky nebyl správně inicializován");
            }
            // Nespecifikovano returns the stored result unchanged; the other modes reduce the
            // shifted search window to one record, the latest dated for the preceding shift and
            // the earliest for the following shift, or a new record when the window holds none.
            switch (this._predchazejici_nebo_nasledujici)
            {
                case PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano:
                    return this._str;                    
                case PredchazejiciNeboNasledujiciSmenaEnum.PredchazejiciSmena:
                    smena_delka = this._str.Ddny.OrderBy(aa => aa.Datum)?.LastOrDefault() ?? new StrDelkySmen();
                    break;
                case PredchazejiciNeboNasledujiciSmenaEnum.NasledujiciSmena:
                    smena_delka = this._str.Ddny.OrderBy(aa => aa.Datum)?.FirstOrDefault() ?? new StrDelkySmen();
                    break;
                default:
                    break;
            }
           
            StrPracdnySvatky strPrac = new StrPracdnySvatky();
            // The reduced result is filled only for a record with positive Delka; otherwise a
            // fresh empty StrPracdnySvatky is returned. A found holiday counts as one holiday day
            // with its length in Svhod, any other record as one working day; example: a
            // non-holiday shift of 8 hours gives Prac 1, Prhod 8, Svat 0, Svhod 0.
            if (smena_delka != new StrDelkySmen())
            {
                if ((smena_delka.Delka ?? 0) > 0)//něco jsme našli
                {
                    if (smena_delka.Svatek)
                    {
                        strPrac.Prac = 0;
                        strPrac.Prhod = 0;
                        strPrac.Svat = 1;
                        strPrac.Svhod = smena_delka.Delka;
                    }
                    else
                    {
                        strPrac.Prac = 1;
                        strPrac.Prhod = smena_delka.Delka;
                        strPrac.Svat = 0;
                        strPrac.Svhod = 0;
                    }
                    strPrac.Ddny = new List<StrDelkySmen>();
                    strPrac.Ddny.Add(smena_delka);
                }
            }

            return strPrac;
        }

        /// <summary>
        /// Date of the first record of Get(); in preceding or following mode that is the date of
        /// the neighbouring shift. Returns null when Ddny is null or empty, and throws like Get()
        /// when _str was never filled.
        /// </summary>
        public DateTime? GetDatumSmeny()
        {
            DateTime? fce = null;
            var prac = this.Get();
            if (prac.Ddny?.Count > 0)
            {
                return prac.Ddny[0].Datum;
            }
            return fce;
        }
        #region statické funkce
        /// <summary>
        /// Vrací sečítnou strukturu
        /// </summary>
        public static StrPracdnySvatky Get(DateTime aod, DateTime ado, short? atypKal, short? asmena, decimal? azakUvazek, decimal? ahodUvazek)
        {
            // Splits the range into month slices, computes each with its own instance using the
            // slice's first month day as aprvni, and adds the counts and day lists. Example: aod
            // on day 15 of January and ado on day 10 of March give slices from the 15th to the
            // PosledniDen() of January, from 1 February to that of February, and from 1 March to
            // the 10th.
            StrPracdnySvatky strPracSv;
            StrPracdnySvatky.Reset(out strPracSv);
            DateTime dod = new DateTime(aod.Year, aod.Month, 1);
            DateTime ddo = new DateTime(ado.Year, ado.Month, 1);
            for (DateTime dd = dod; dd <= ddo; dd = dd.AddMonths(1))
            {
                DateTime pd = dd.PosledniDen();
                DateTime od;
                DateTime @do;
                // Clips the month window to the requested range on both sides.
                if (aod < dd) od = dd; else od = aod;
                if (ado > pd) @do = pd; else @do = ado;

                StrPracdnySvatky str = new PracdnySvatky(od, @do, dd, atypKal, asmena, azakUvazek, ahodUvazek).Get();
                // The instance Get reports problems through ChText and ChHodn instead of throwing;
                // any text there aborts the whole sum with an exception.
                if (!String.IsNullOrEmpty(str.ChText) || !String.IsNullOrEmpty(str.ChHodn))
                {
                    throw new Exceptions.PracdnySvatkyException("Při zpracování ve funkci PracDnySvatky.Get došlo k chybě:" + str.ChText + ", hodnota:" + str.ChHodn);
                }
                // Only positive slice values are added, so a total keeps its Reset value until
                // some slice contributes; null slice values are never added.
                if (str.Prac > 0)
                {
                    strPracSv.Prac = (short?)((strPracSv.Prac ?? 0) + str.Prac);
                }
                if (str.Prhod > 0)
                {
                    strPracSv.Prhod = ((strPracSv.Prhod ?? 0) + (str.Prhod ?? 0));
                }
                if (str.Svat > 0)
                {
                    strPracSv.Svat = (short?)((strPracSv.Svat ?? 0) + str.Svat);
                }
                if (str.Svhod > 0)
                {
                    strPracSv.Svhod = ((strPracSv.Svhod ?? 0) + (str.Svhod ?? 0));
                }
                // Ddny is created here if Reset left it null, then every day record of the slice
                // is appended in order.
                if (strPracSv.Ddny == null)
                {
                    strPracSv.Ddny = new List<StrDelkySmen>();
                }
                for (int i = 0; i < str.Ddny.Count; i++)
                {
                    strPracSv.Ddny.Add(str.Ddny[i]);
                }
            }
            return strPracSv;
        }


        /// <summary>
        /// Row shape of the batch query in GetPracDnySvatky; its property names match the selected
        /// column names so ToList can map rows.
        /// </summary>
        private sealed class _itmKal
        {
            public decimal os_cislo { get; set; }
            public short cislo_pom { get; set; }
            public DateTime? platnost_od { get; set; }
            public DateTime? platnost_do { get; set; }
            public DateTime? datum_nastupu { get; set; }
            public DateTime? datum_ukonc { get; set; }
            public short? typ_kal { get; set; }
            public short? smena { get; set; }
            public decimal? hod_uvazek { get; set; }
            public decimal? zak_uvazek { get; set; }

            /// <summary>
            /// Validity as a TimeRange with open ends replaced by DateTime.MinValue or MaxValue;
            /// the setter writes a range back into platnost_od and platnost_do.
            /// </summary>
            public TimeRange i
            {
                get => new TimeRange(platnost_od ?? DateTime.MinValue, platnost_do ?? DateTime.MaxValue);
                set { platnost_od = value.Start; platnost_do = value.End; }
            }
        }

        /// <summary>
        /// One lock object per cache key, so only computations for the same parameter set wait for
        /// each other; entries are created on demand and nothing in this class removes them.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> _perKeyLocks =
    new System.Collections.Concurrent.ConcurrentDictionary<string, object>();


        /// <summary>
        /// Batch form: returns, for each (os_cislo, cislo_pom) pair found, the day records of the
        /// range, computed per segment of constant calendar type, schedule and loads.
        /// </summary>
        public static Dictionary<Tuple<decimal, short>, List<StrDelkySmen>> GetPracDnySvatky(List<decimal> os_cisla, DateTime dat_od, DateTime dat_do)
        {
            var fce = new Dictionary<Tuple<decimal, short>, List<StrDelkySmen>>();
            // Compared by date only; a reversed range yields an empty dictionary, equal dates a
            // one-day range.
            if (dat_od.Date > dat_do.Date)
            {
                return fce;
            }

            string sql;
            // With Prac_postup.JeAktivovan, calendar type, schedule and hour load come from the
            // dated prac_postup history while prac_pom supplies entry and termination dates and
            // the contract load; otherwise prac_pom supplies everything. In both forms pom_zal
            // rows add single-day values, and the employee filter is left out when os_cisla is
            // null. The source column only tags each row's origin.
            if (Prac_postup.JeAktivovan)
            {
                sql =
                    "SELECT 'pp' AS source, pp.os_cislo, pp.cislo_pom, pp.platnost_od, pp.platnost_do, NULL AS datum_nastupu, NULL AS datum_ukonc, pp.typ_kal, pp.smena, pp.hod_uvazek, NULL AS zak_uvazek " +
                    "FROM prac_postup pp INNER JOIN prac_pom ppp ON ppp.os_cislo = pp.os_cislo AND ppp.cislo_pom = pp.cislo_pom WHERE 1=1 " +
                    (os_cisla != null ? "AND pp.os_cislo IN (@os_cisla) " : "") +
                    "AND pp.platnost_od <= @dat_do AND (pp.platnost_do >= @dat_od OR pp.platnost_do IS NULL) " +
                    "UNION " +
                    "SELECT 'p' AS source, p.os_cislo, p.cislo_pom, NULL AS platnost_od, NULL AS platnost_do, p.datum_nastupu, p.datum_ukonc, NULL AS typ_kal, NULL AS smena, NULL AS hod_uvazek, p.zak_uvazek " +
                    "FROM prac_pom p WHERE 1=1 " +
                    (os_cisla != null ? "AND p.os_cislo IN (@os_cisla) " : "") +
                    "AND p.datum_nastupu <= @dat_do AND (p.datum_ukonc >= @dat_od OR p.datum_ukonc IS NULL) " +
                    "UNION " +
                    "SELECT 'pz' AS source, pz.os_cislo, pz.cislo_pom, pz.datum AS platnost_od, pz.datum AS platnost_do, NULL AS datum_nastupu, NULL AS datum_ukonc, NULL AS typ_kal, NULL AS smena, NULL AS hod_uvazek, pz.zak_uvazek " +
                    "FROM pom_zal pz WHERE 1=1 " +
                    (os_cisla != null ? "AND pz.os_cislo IN (@os_cisla) " : "") +
                    "AND pz.datum_nastupu <= @dat_do AND (pz.datum_ukonc >= @dat_od OR pz.datum_ukonc IS NULL) " +
                    "AND pz.datum >= @dat_od AND pz.datum <= @dat_do";
            }
            else
            {
                sql =
                    "SELECT 'p' AS source, p.os_cislo, p.cislo_pom, NULL AS platnost_od, NULL AS platnost_do, p.datum_nastupu, p.datum_ukonc, p.typ_kal, p.smena, p.hod_uvazek, p.zak_uvazek " +
                    "FROM prac_pom p WHERE 1=1 " +
                    (os_cisla != null ? "AND p.os_cislo IN (@os_cisla) " : "") +
                    "AND p.datum_nastupu <= @dat_do AND (p.datum_ukonc >= @dat_od OR p.datum_ukonc IS NULL) " +
                    "UNION " +
                    "SELECT 'pz' AS source, pz.os_cislo, pz.cislo_pom, pz.datum AS platnost_od, pz.datum AS platnost_do, NULL AS datum_nastupu, NULL AS datum_ukonc, pz.typ_kal, pz.smena, pz.hod_uvazek, pz.zak_uvazek " +
                    "FROM pom_zal pz WHERE 1=1 " +
                    (os_cisla != null ? "AND pz.os_cislo IN (@os_cisla) " : "") +
                    "AND pz.datum_nastupu <= @dat_do AND (pz.datum_ukonc >= @dat_od OR pz.datum_ukonc IS NULL) " +
                    "AND pz.datum >= @dat_od AND pz.datum <= @dat_do";
            }

            // The same three parameters serve both query forms; os_cisla is bound even when the
            // query text does not use it.
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("os_cisla", System.Data.DbType.Decimal, os_cisla),
                new VelmeZo("dat_od", System.Data.DbType.Date, dat_od.Date),
                new VelmeZo("dat_do", System.Data.DbType.Date, dat_do.Date)
            };

            // Normalisation of validity: prac_pom rows, which carry no validity, start at
            // Globals.AktObdobi and stay open-ended.
            var kalendar = SqlPrikaz.ExecuteCommand(sql, true, ref pars).ToList<_itmKal>();
            kalendar.FindAll(i => !i.platnost_od.HasValue && !i.platnost_do.HasValue).ForEach(i => i.platnost_od = Globals.AktObdobi);
            // Rows whose start equals their end, such as pom_zal rows, are stretched to the
            // PosledniDen() of that date.
            kalendar.FindAll(i => i.platnost_od.HasValue && i.platnost_od.Equals(i.platnost_do)).ForEach(i => i.platnost_do = i.platnost_od.Value.PosledniDen());
            // Every end then moves one day later, turning inclusive end dates into the exclusive
            // ends the TimeRange comparisons below rely on; example: validity from 1 March to 31
            // March becomes [1 March, 1 April).
            kalendar.FindAll(i => i.platnost_do.HasValue).ForEach(i => i.platnost_do = i.platnost_do.Value.AddDays(1));

            // Nested lookup from os_cislo, then cislo_pom, to that relationship's rows ordered by
            // platnost_od.
            var hierarchicke_podle_os_cislo = kalendar.GroupBy(x => new { x.os_cislo, x.cislo_pom }).GroupBy(x => x.Key.os_cislo).ToDictionary(x => x.Key, x => x.ToDictionary(y => y.Key.cislo_pom, y => y.OrderBy(o => o.platnost_od).ToList()));

            foreach (var os_cislo in hierarchicke_podle_os_cislo.Keys)
            {
                foreach (var cislo_pom in hierarchicke_podle_os_cislo[os_cislo].Keys)
                {
                    var tple = Tuple.Create(os_cislo, cislo_pom);
                    var polozky = hierarchicke_podle_os_cislo[os_cislo][cislo_pom];

                    //Nastup a ukonc inkl. orez
                    var mozny_nastup = polozky.FirstOrDefault(x => x.datum_nastupu.HasValue)?.datum_nastupu?.Date;
                    // Entry and termination come from the first row carrying them, which in these
                    // queries are only prac_pom rows, and clip the requested range. Example: entry
                    // on the 10th with a range starting on the 1st gives od on the 10th; no
                    // termination keeps dat_do.
                    var mozny_ukonc = polozky.FirstOrDefault(x => x.datum_ukonc.HasValue)?.datum_ukonc?.Date;
                    DateTime od = mozny_nastup.HasValue && mozny_nastup.Value > dat_od ? mozny_nastup.Value : dat_od.Date;
                    DateTime @do = mozny_ukonc.HasValue && mozny_ukonc.Value < dat_do ? mozny_ukonc.Value : dat_do.Date;
                    // A relationship with no overlap still gets an empty list, so every grouped
                    // pair appears in the result.
                    if (od > @do)
                    {
                        if (!fce.ContainsKey(tple))
                        {
                            fce.Add(tple, new List<StrDelkySmen>());
                        }
                        continue;
                    }


                    // For each attribute the rows are grouped by value and each value's periods
                    // merged with Sjednoceni, giving a list of (value, periods) tuples.
                    var typ_kal_rozsah = polozky.Where(x => x.typ_kal.HasValue).GroupBy(x => x.typ_kal.Value).Select(g => Tuple.Create(g.Key, new TimePeriodCollection(g.Select(o => o.i)).Sjednoceni())).ToList();
                    var smena_rozsah = polozky.Where(x => x.smena.HasValue).GroupBy(x => x.smena.Value).Select(g => Tuple.Create(g.Key, new TimePeriodCollection(g.Select(o => o.i)).Sjednoceni())).ToList();
                    var hod_uvazek_rozsah = polozky.Where(x => x.hod_uvazek.HasValue).GroupBy(x => x.hod_uvazek.Value).Select(g => Tuple.Create(g.Key, new TimePeriodCollection(g.Select(o => o.i)).Sjednoceni())).ToList();
                    var zak_uvazek_rozsah = polozky.Where(x => x.zak_uvazek.HasValue).GroupBy(x => x.zak_uvazek.Value).Select(g => Tuple.Create(g.Key, new TimePeriodCollection(g.Select(o => o.i)).Sjednoceni())).ToList();

                    // Periods of all four attributes are cut by RozpadNaMikrointervaly into
                    // pieces, kept when they touch [od, do] by date and ordered by start; each
                    // piece is then looked up once per attribute.
                    var segmenty = new TimePeriodCollection(typ_kal_rozsah.SelectMany(x => x.Item2).Union(smena_rozsah.SelectMany(x => x.Item2)).Union(hod_uvazek_rozsah.SelectMany(x => x.Item2)).Union(zak_uvazek_rozsah.SelectMany(x => x.Item2))).RozpadNaMikrointervaly().Where(x => x.End.Date >= od && x.Start.Date <= @do).OrderBy(x => x.Start).ToList();

                    var lst_fce = new List<StrDelkySmen>();

                    foreach (var mi in segmenty)
                    {
                        short? typ_kal = null;
                        short? smena = null;
                        decimal? hod_uvazek = null;
                        decimal? zak_uvazek = null;

                        // A value applies when one of its periods contains the piece's start,
                        // start inclusive and end exclusive; if several values qualify,
                        // FirstOrDefault takes the first group. Attributes without a matching
                        // value stay null.
                        var typ_kal_fcr = typ_kal_rozsah.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start));
                        if (typ_kal_fcr != null) typ_kal = typ_kal_fcr.Item1;
                        var smena_fcr = smena_rozsah.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start));
                        if (smena_fcr != null) smena = smena_fcr.Item1;
                        var hod_uvazek_fcr = hod_uvazek_rozsah.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start));
                        if (hod_uvazek_fcr != null) hod_uvazek = hod_uvazek_fcr.Item1;
                        var zak_uvazek_fcr = zak_uvazek_rozsah.FirstOrDefault(t => t.Item2.Any(p => p.Start <= mi.Start && p.End > mi.Start));
                        if (zak_uvazek_fcr != null) zak_uvazek = zak_uvazek_fcr.Item1;

                        // Only calendar types 1 to 9 are computed; pieces without one add nothing.
                        if (typ_kal.HasValue && typ_kal.Value > 0 && typ_kal.Value <= 9)
                        {
                            // The piece is clipped to [od, do] and its exclusive end turned into a
                            // last included day; example: piece [1 March, 16 March) with od on 5
                            // March and @do on 31 March gives days 5 to 15 March.
                            DateTime od_mi = mi.Start.Date < od ? od : mi.Start.Date;
                            DateTime do_mi = mi.End.AddDays(-1).Date > @do ? @do : mi.End.AddDays(-1).Date;

                            // Clipping can leave nothing when the piece lies just outside the
                            // range by date.
                            if (od_mi <= do_mi)
                            {
                                // Each piece goes through the cached per-parameter computation.
                                var items = GetPracDnySvatky(od_mi, do_mi, typ_kal, smena, hod_uvazek, zak_uvazek);

                                if (items != null && items.Count > 0)
                                {
                                    lst_fce.AddRange(items);
                                }
                            }
                        }
                    }

                    // Stores the pair's list, or appends when the pair is already present.
                    if (!fce.ContainsKey(tple))
                    {
                        fce[tple] = lst_fce;
                    }
                    else
                    {
                        fce[tple].AddRange(lst_fce);
                    }
                }
            }

            return fce;
        }

        /// <summary>
        /// First days of all months touched by the range, inclusive; example: day 20 of January to
        /// day 5 of March gives the 1st of January, February and March.
        /// </summary>
        private static List<DateTime> _intToMonths(DateTime dod, DateTime ddo)
        {
            List<DateTime> fce = new List<DateTime>();
            DateTime inim = new DateTime(dod.Year, dod.Month, 1);
            DateTime finm = new DateTime(ddo.Year, ddo.Month, 1);
            for (DateTime mon = inim; mon <= finm; mon = mon.AddMonths(1)) fce.Add(mon);
            return fce;
        }

        public static List<StrDelkySmen> GetPracDnySvatky(DateTime aod, DateTime ado, short? typ_kal, short? smena, decimal? hod_uvazek, decimal? zak_uvazek)
        {
            // Missing values become the text null so that null and zero give different keys;
            // invariant culture keeps a value like 7.5 formatted the same under every culture.
            string KlicShort(short? hodnota)
            {
                if (!hodnota.HasValue)
                {
                    return "null";
                }
                return hodnota.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            string KlicDecimal(decimal? hodnota)
            {
                if (!hodnota.HasValue)
                {
                    return "null";
                }
                return hodnota.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            // Time parts are dropped; a reversed range returns an empty list before any cache
            // access.
            aod = aod.Date;
            ado = ado.Date;

            if (aod > ado)
            {
                return new List<StrDelkySmen>();
            }

            // The four parameters form the cache key; example: typ_kal 7, smena 12, hod_uvazek 7.5
            // and no zak_uvazek give PlanovaniSmen_Uvazek_v3_7_12_7.5_null. The cached value maps
            // each month's first day to that month's records keyed by date.
            string cacheKey = "PlanovaniSmen_Uvazek_v3_" + KlicShort(typ_kal) + "_" + KlicShort(smena) + "_" + KlicDecimal(hod_uvazek) + "_" + KlicDecimal(zak_uvazek);

            // A missing cache entry, or one of another type, counts as an empty map.
            var allKnownMonthsData = CacheInfo.GetItemFromCache(cacheKey) as Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>;

            if (allKnownMonthsData != null)
            {
                // Builds a working map whose records are the Clone() results of the cached ones,
                // so this method and its callers do not work on the cached record objects.
                allKnownMonthsData = allKnownMonthsData.ToDictionary(
                    m => m.Key,
                    m => m.Value.ToDictionary(
                        d => d.Key,
                        d => (StrDelkySmen)d.Value.Clone())
                );
            }
            else
            {
                allKnownMonthsData = new Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>();
            }

            // zbývající chybějící měsíce k dopočítání pro získání aktuální cache
            List<DateTime> allMonths = _intToMonths(aod, ado);
            // Months of the request not present in the map must be computed; example: a request
            // from day 20 of January to day 5 of March with only January cached leaves February
            // and March missing.
            var known = new HashSet<DateTime>(allKnownMonthsData.Keys);
            List<DateTime> missingMonths = allMonths.Where(m => !known.Contains(m)).ToList();

            // doúplnění a uložení aktuální cache
            if (missingMonths.Count > 0)
            {
                // Double check under the per-key lock: the cache is read again because another
                // thread may have filled the months while this one waited.
                var lockObj = _perKeyLocks.GetOrAdd(cacheKey, _ => new object());
                lock (lockObj)
                {
                    allKnownMonthsData = CacheInfo.GetItemFromCache(cacheKey) as Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>;
                    if (allKnownMonthsData != null)
                    {
                        allKnownMonthsData = allKnownMonthsData.ToDictionary(
                            m => m.Key,
                            m => m.Value.ToDictionary(
                                d => d.Key,
                                d => (StrDelkySmen)d.Value.Clone())
                        );

                        known = new HashSet<DateTime>(allKnownMonthsData.Keys);
                        missingMonths = allMonths.Where(m => !known.Contains(m)).ToList();
                    }

                    // Re-checked after the second read; if that read found nothing, the earlier
                    // list of missing months is kept.
                    if (missingMonths.Count > 0)
                    {
                        // One contiguous calculation runs from the earliest missing month to the
                        // end of the latest, even when months in between are already cached; only
                        // the missing months are written. Example: January and March missing with
                        // February cached compute January to March but store January and March.
                        DateTime calc_od = missingMonths.Min();
                        // End of the last missing month: its first day plus one month minus one
                        // day.
                        DateTime calc_do = missingMonths.Max().AddMonths(1).AddDays(-1);

                        // The static Get throws on a reported calculation error; the exception
                        // leaves the lock and nothing is cached.
                        var calcObject = Get(calc_od, calc_do, typ_kal, smena, zak_uvazek, hod_uvazek);

                        var calcData = calcObject?.Ddny ?? new List<StrDelkySmen>();

                        //rozpad na mesice
                        foreach (var m in missingMonths)
                        {
                            DateTime monthStart = m;
                            DateTime monthEnd = m.AddMonths(1).AddDays(-1);

                            // Each missing month gets its own dictionary, possibly empty; an empty
                            // dictionary still marks the month as computed so it is not calculated
                            // again.
                            var forMonth = calcData.Where(d => d.Datum.Date >= monthStart && d.Datum.Date <= monthEnd).ToList();

                            var dict = new Dictionary<DateTime, StrDelkySmen>();
                            foreach (var d in forMonth)
                            {
                                DateTime dt = d.Datum;
                                DateTime key = dt.Date;
                                // Dates are keys, so a later record for the same date replaces an
                                // earlier one.
                                dict[key] = (StrDelkySmen)d.Clone();
                            }

                            //zápis
                            allKnownMonthsData[m] = dict;
                        }

                        // The whole extended map replaces the cache entry; the expiry argument
                        // 10.0 and the priority are passed through to CacheInfo.
                        CacheInfo.AddItemToCache(cacheKey, allKnownMonthsData,10.0, System.Web.Caching.CacheItemPriority.Normal);
                    }
                }
            }

            // rozsah požadovaných dat z for
            List<StrDelkySmen> result = new List<StrDelkySmen>(Math.Max(0, (ado - aod).Days + 1));
            foreach (var m in allMonths)
            {
                // Months absent from the map or without records are skipped.
                if (!allKnownMonthsData.TryGetValue(m, out var dictByDay) || dictByDay == null || dictByDay.Count == 0)
                    continue;

                foreach (var kv in dictByDay)
                {
                    DateTime day = kv.Key;
                    // Boundary months also hold days outside [aod, ado]; those are left out.
                    if (day >= aod && day <= ado)
                    {
                        result.Add((StrDelkySmen)kv.Value.Clone()); // defenzivní clone
                    }
                }
            }

            // Sorted by date because dictionary enumeration order gives no ordering guarantee.
            result.Sort((a, b) => a.Datum.Date.CompareTo(b.Datum.Date));

            return result;
        }

        /// <summary>
        /// Statická kopie dynamické funkce. Bez cache operací.
        /// </summary>
        public StrPracdnySvatky Vypocet()
        {
            // Recomputes from the stored calendar parameters without the cache and overwrites
            // _str; for employee-based instances these fields stay null.
            this._str = Vypocet(this._od, this._do, this._typ_kal, this._smena, this._zak_uvazek, this._hod_uvazek);
            return this._str;
        }


        /// <summary>
        /// Statická kopie dynamické funkce. Bez cache operací.
        /// </summary>
        public StrPracdnySvatky Vypocet(DateTime aod, DateTime ado, short? atypKal, short? asmena, decimal? azakUvazek, decimal? ahodUvazek)
        {
            // Same month slicing and summing as the static six-parameter Get, without the cache;
            // it returns a new structure and does not assign _str.
            StrPracdnySvatky strPracSv;
            StrPracdnySvatky.Reset(out strPracSv);
            DateTime dod = new DateTime(aod.Year, aod.Month, 1);
            DateTime ddo = new DateTime(ado.Year, ado.Month, 1);
            for (DateTime dd = dod; dd <= ddo; dd = dd.AddMonths(1))
            {
                DateTime pd = dd.PosledniDen();
                DateTime od;
                DateTime @do;
                if (aod < dd) od = dd; else od = aod;
                if (ado > pd) @do = pd; else @do = ado;

                StrPracdnySvatky str = new PracdnySvatky(od, @do, dd, atypKal, asmena, azakUvazek, ahodUvazek).Get();
                if (!String.IsNullOrEmpty(str.ChText) || !String.IsNullOrEmpty(str.ChHodn))
                {
                    throw new Exceptions.PracdnySvatkyException("Při zpracování ve funkci PracDnySvatky.Get došlo k chybě:" + str.ChText + ", hodnota:" + str.ChHodn);
                }
                if (str.Prac > 0)
                {
                    strPracSv.Prac = (short?)((strPracSv.Prac ?? 0) + str.Prac);
                }
                if (str.Prhod > 0)
                {
                    strPracSv.Prhod = ((strPracSv.Prhod ?? 0) + (str.Prhod ?? 0));
                }
                if (str.Svat > 0)
                {
                    strPracSv.Svat = (short?)((strPracSv.Svat ?? 0) + str.Svat);
                }
                if (str.Svhod > 0)
                {
                    strPracSv.Svhod = ((strPracSv.Svhod ?? 0) + (str.Svhod ?? 0));
                }
                if (strPracSv.Ddny == null)
                {
                    strPracSv.Ddny = new List<StrDelkySmen>();
                }
                for (int i = 0; i < str.Ddny.Count; i++)
                {
                    strPracSv.Ddny.Add(str.Ddny[i]);
                }
            }
            return strPracSv;
        }


        /// <summary>
        /// Vrací sečítnou strukturu
        /// </summary>
        /// <param name="os_cislo">zaměstnanec pro který hledám</param>
        /// <param name="cislo_pom">Číslo poměru - určit, který poměr budu pak hledat v tabulce prac_pom</param>
        /// <param name="aod">Datum OD intervalu pro který potřebuji vypočítat fond</param>
        /// <param name="ado">Datum DO intervalu pro který potřebuji vypočítat fond</param>
        /// <param name="aprvni">Datum, ke kterému se zjišťuje kalendář, rozvrh a úvazky</param>
        public static StrPracdnySvatky Get(decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado, DateTime aprvni)
        {
            // Resolves calendar type, schedule and loads valid at aprvni through
            // Prac_pom.Get_kal_smena_uvazky, then runs the month-sliced calculation over aod to
            // ado with them.
            short? typ_kal;
            short? smena;
            decimal? hod_uv;
            decimal? zak_uv;
            Prac_pom.Get_kal_smena_uvazky(os_cislo, cislo_pom, aprvni, out typ_kal, out smena, out zak_uv, out hod_uv);
            return PracdnySvatky.Get(aod, ado, typ_kal, smena, hod_uv, zak_uv);
        }

        /// <summary>
        /// Vrací sečítnou strukturu
        /// </summary>
        /// <param name="os_cislo">zaměstnanec pro který hledám</param>
        /// <param name="cislo_pom">Číslo poměru - určit, který poměr budu pak hledat v tabulce prac_pom</param>
        /// <param name="aod">Datum OD intervalu pro který potřebuji vypočítat fond</param>
        /// <param name="ado">Datum DO intervalu pro který potřebuji vypočítat fond</param>
        public static StrPracdnySvatky Get(decimal os_cislo, short cislo_pom, DateTime aod, DateTime ado)
        {
            // Per month: the month window is clipped to the requested range and to the
            // relationship's entry and termination as read for that month, and the parameters
            // valid on the month's first day are used; slices are combined with the
            // StrPracdnySvatky + operator.
            StrPracdnySvatky pracdnySvatky = new StrPracdnySvatky();

            DateTime fd;
            for (fd = new DateTime(aod.Date.Year, aod.Date.Month, 1); fd <= new DateTime(ado.Date.Year, ado.Date.Month, 1); fd = fd.AddMonths(1))
            {
                DateTime datum = fd;
                DateTime d1 = datum.PosledniDen();
                DateTime fod;
                DateTime fdo;
                if (aod < datum)
                {
                    fod = datum;
                }
                else
                {
                    fod = aod;
                }
                if (ado > d1)
                {
                    fdo = d1;
                }
                else
                {
                    fdo = ado;
                }
                //Získání datumu nástupu a datum ukončení, abych omezil rozsah vyhledávání.
                DateTime dNast;
                DateTime? dUkonec;
                Prac_pom.Get_datum_nastupu_ukonc(os_cislo, cislo_pom, fd, out dNast, out dUkonec);
                if (dNast > fod)
                {
                    fod = dNast;
                }
                // A null termination makes the lifted comparison false, keeping fdo.
                if (dUkonec < fdo)
                {
                    fdo = (DateTime)dUkonec;
                }

                // aprvni is fd, so each month uses the parameters valid on its own first day.
                pracdnySvatky += PracdnySvatky.Get(os_cislo, cislo_pom, fod, fdo, fd);
            }

            return pracdnySvatky;
        }

        /// <summary>
        /// Vrací sečítnou strukturu
        /// </summary>
        /// <param name="os_cislo">zaměstnanec pro který hledám</param>
        /// <param name="cislo_pom">Číslo poměru - určit, který poměr budu pak hledat v tabulce prac_pom</param>
        /// <param name="datumy">List datumů, pro které hledám</param>
        public static StrPracdnySvatky Get(decimal os_cislo, short cislo_pom, List<DateTime> datumy)
        {
            StrPracdnySvatky pracdnySvatky = new StrPracdnySvatky();
            // A null or empty list gives an empty result without any database access.
            if (datumy == null || datumy.Count == 0)
            {
                return pracdnySvatky;
            }

            // Sorting changes the caller's list; SpojitDatumy then groups the dates into
            // continuous intervals, each computed by the range overload and added to the total.
            datumy.Sort(); //Seřadíme datumy, protože předpokládáme jejich seřazenost
            var spojiteIntervaly = Intervaly.SpojitDatumy(ref datumy);

            foreach (var interval in spojiteIntervaly)
            {
                StrPracdnySvatky therePahIsSvatek = Get(os_cislo, cislo_pom, interval.Start, interval.End);
                pracdnySvatky += therePahIsSvatek;
            }

            return pracdnySvatky;
        }


        /// <summary>
        /// Vrací sečítnou strukturu
        /// </summary>
        /// <param name="os_cislo">zaměstnanec pro který hledám</param>
        /// <param name="aod">Datum OD intervalu pro který potřebuji vypočítat fond</param>
        /// <param name="ado">Datum DO intervalu pro který potřebuji vypočítat fond</param>
        /// <param name="aprvni">Datum, ke kterému se zjišťuje kalendář, rozvrh a úvazky</param>
        /// <param name="cislo_pom">Číslo poměru - určit, který poměr budu pak hledat v tabulce prac_pom</param>
        public static StrPracdnySvatky Get(decimal os_cislo, DateTime aod, DateTime ado, DateTime aprvni, short? cislo_pom = null)
        {
            // When no relationship number is given, the one valid at aprvni is taken from
            // Prac_pom.Platny_Pomer; Convert.ToInt16 turns a null there into 0. The named call
            // binds to the overload with a short cislo_pom and aprvni.
            if (cislo_pom == null)
            {
                cislo_pom = Prac_pom.Platny_Pomer(os_cislo, aprvni);
            }
            return Get(os_cislo: os_cislo, aod: aod, ado: ado, aprvni: aprvni, cislo_pom: Convert.ToInt16(cislo_pom));
        }

        /// <summary>
        /// Vrací sečítnou strukturu
        /// </summary>
        public StrPracdnySvatky Get(DateTime aod, DateTime ado, DateTime aprvni, short? atypKal, short? asmena, decimal? azakUvazek, decimal? ahodUvazek)
        {
            // When the parameter prisl_noc_smeny equals e, the calendar branches also read the day
            // after the slice and pass that boundary to Rozpadni; a record is kept only when the
            // KalZacatek set by Rozpadni is not later than dii.
            bool prisl_noc_smeny = Parametr_cti.Get("prisl_noc_smeny") == "e";
            StrPracdnySvatky strPrac;
            int mesdni = 0;
            int mes = 0;
            short mespom;
            short mesod;
            short mesdo;
            short rpom;
            short rod;
            short rdo;
            DateTime di = new DateTime(1900, 1, 1);
            DateTime dii = new DateTime(1900, 1, 1);
            DateTime d = new DateTime(1900, 1, 1);
            string m_mes = "";
            string smsmena = "";//zkratka smeny
            string svat = "";

            // Counts start from Reset and the branches below add to them; the PlanovaciKalendar
            // built for aod supplies the weekend-inclusive holiday checks of types 7 and 9.
            StrPracdnySvatky.Reset(out strPrac);

            //Ziskání datumu kalendáře - použije se pro výpočty

            Dochazka.PlanovaciKalendar kalendar = new Dochazka.PlanovaciKalendar(aod);

            //Určení parametrů období

            mespom = (short)aprvni.Month;
            // Month and year parts of aprvni, aod and ado decide which part of the slice lies in
            // aprvni's month.
            mesod = (short)aod.Month;
            mesdo = (short)ado.Month;
            rpom = (short)aprvni.Year;
            rod = (short)aod.Year;
            rdo = (short)ado.Year;

            //Určení parametrů pro hranici výpočtu

            if (mespom < 12)
            {
                // mes and mesdni become the year and month after aprvni's month: month 12 of year
                // Y gives month 1 of Y+1, any other month M gives M+1 of the same year;
                // prvniDenPoRSal is that month's first day and serves as the exclusive upper
                // bound.
                mesdni = mespom + 1;
                mes = rpom;
            }
            else
            {
                mesdni = 1;
                mes = rpom + 1;
            }

            DateTime prvniDenPoRSal = new DateTime(mes, mesdni, 1);

            //Provedení vlastního výpočtu

            if (aod < prvniDenPoRSal && ado >= aprvni)
            {
                // Runs only when the slice overlaps aprvni's month. di and dii clip the slice to
                // that month: di is aod when aod lies in it, otherwise aprvni; dii is the day
                // before prvniDenPoRSal unless ado lies in it. Example: aprvni on the 1st of month
                // M, aod in an earlier month and ado in a later one give di on the 1st and dii on
                // the last day of M.
                if (mesod == mespom && rod == rpom)
                {
                    di = aod;
                }
                else
                {
                    di = aprvni;
                }
                dii = prvniDenPoRSal.AddDays(-1);
                if (mesdo == mespom && rdo == rpom)
                {
                    dii = ado;
                }

                // Any exception inside the branches, including the NoticeException for type 3, is
                // rethrown wrapped with schedule, type and range.
                try
                {
                    if (atypKal != null)
                    {
                        switch (atypKal)
                        {
                            #region případ 1
                            // Types 1, 2 and 6 read the general calendar: prac_den p counts a
                            // working day, svatek a counts a holiday, and a day marked both is
                            // counted in both. Each such day becomes a record with start -1 and
                            // the hour load as length.
                            case 1:
                            case 2:
                            case 6:

                                // Dates enter the SQL text through SqlPrikaz.DateTimeToString;
                                // rows come ordered by date, so Ddny is filled in date order.
                                m_mes = "select prac_den, svatek, datum from kalendar where datum >= " + SqlPrikaz.DateTimeToString(di) + " and datum <= " + SqlPrikaz.DateTimeToString(dii) + " AND datum IS NOT NULL ORDER BY datum";

                                using (System.Data.IDataReader datovecteni = SqlPrikaz.ExecuteReader(m_mes))
                                {
                                    while (datovecteni.Read())
                                    {
                                        if (datovecteni.IsDBNull(0))
                                        {
                                            smsmena = null;
                                        }
                                        else
                                        {
                                            smsmena = datovecteni.GetString(0);
                                        }
                                        if (datovecteni.IsDBNull(1))
                                        {
                                            svat = null;
                                        }
                                        else
                                        {
                                            svat = datovecteni.GetString(1);
                                        }

                                        d = (DateTime)GetNullOrData.GetDbDateTime(datovecteni, 2);

                                        if (smsmena.Trim() == "p")
                                        {
                                            strPrac.Prac = (short?)((strPrac.Prac ?? 0) + 1);
                                        }
                                        if (svat.Trim() == "a")
                                        {
                                            strPrac.Svat = (short?)((strPrac.Svat ?? 0) + 1);
                                        }

                                        if (smsmena.Trim() == "p" || svat.Trim() == "a")
                                        {
                                            StrDelkySmen strDelkySmen = new StrDelkySmen();
                                            strDelkySmen.Datum = d;
                                            // -1 means an unknown start; DoplnPocatkySmenZModelu
                                            // and ZjistiSmenuProZam can later take it from the
                                            // attendance settings.
                                            strDelkySmen.Zacatek = -1;
                                            // The length is the hour load for working days and
                                            // holidays alike; a null load gives 0 here but null
                                            // hour totals below.
                                            strDelkySmen.Delka = (decimal?)(ahodUvazek ?? 0);
                                            strDelkySmen.Svatek = svat.Trim() == "a";
                                            strDelkySmen.Smena = string.Empty;
                                            strDelkySmen.KalZacatek = null;
                                            strDelkySmen.Rozpis = null;
                                            strPrac.Ddny.Add(strDelkySmen);
                                        }
                                    }
                                    datovecteni.Close();
                                }

                                // Type 2 counts holidays as working days: example Prac 20 and Svat
                                // 1 become Prac 21 and Svat 0; the day records keep their Svatek
                                // flag.
                                if ((atypKal ?? 0) == 2)
                                {
                                    strPrac.Prac = (short?)((strPrac.Prac ?? 0) + (strPrac.Svat ?? 0));
                                    strPrac.Svat = 0;
                                }

                                // Hours are days times hour load; example 21 days at 8 give Prhod
                                // 168. A null hour load or count leaves the hour total null.
                                strPrac.Prhod = strPrac.Prac * ahodUvazek;
                                strPrac.Svhod = strPrac.Svat * ahodUvazek;
                                break;

                            #endregion
                            #region případ 3
                            case 3:
                                throw new Exceptions.NoticeException("Kalendář s číslem 3 neexistuje, nelze jej tedy zadat.");
                            #endregion

                            #region případ 4

                            // Type 4, monthly funds, is evaluated only when parameter
                            // dny_mes_rozvrhu is a; otherwise the slice reports an error, which
                            // the static Get turns into an exception.
                            case 4:
                                {
                                    // Typ kalendáře[4] - kalendáře měsíčních fondů

                                    if (Parametr_cti.Get("dny_mes_rozvrhu").Trim().ToLower() == "a")
                                    {
                                        // mesdni and mesdo are reused here for the year and month
                                        // of aprvni; adod and add are the day numbers of di and
                                        // dii.
                                        mesdni = (short)aprvni.Year;
                                        mesdo = (short)aprvni.Month;
                                        short adod = (short)di.Day;
                                        short add = (short)dii.Day;

                                        #region vstup a nastavení proměnných
                                        m_mes = "select potlac_gen_svat  from mes_fondy  where cis_roz = " + asmena.ToString() + " and rok = " + mesdni.ToString() + " and mesic = " + mesdo.ToString();
                                        // potlac_gen_svat of the schedule and month; null counts
                                        // as 0, and 1 suppresses the holiday lookup so every day
                                        // is treated as non-holiday.
                                        short? potlac = SqlPrikaz.ExecuteScalarInt16(m_mes);
                                        if (potlac == null)
                                        {
                                            potlac = 0;
                                        }

                                        // Day rows of the month between the day numbers of di and
                                        // dii with shift R, O or N.
                                        m_mes = "select den, pocet_hodin,zac_sm, smena, rok, mesic from mes_fondy_dny   where cis_roz = " + asmena.ToString() + " and rok = " + mesdni.ToString() + " and mesic = " + mesdo.ToString() + "  and den >= " + adod.ToString() + " and den <= " + add.ToString() + " and smena in ('R','O','N')  and den IS NOT NULL";
                                        DateTime dat14noc = new DateTime();
                                        if (prisl_noc_smeny)
                                        {
                                            // With night shifts the union adds, with the same
                                            // shift filter, day 1 of the month containing the day
                                            // after dii.
                                            dat14noc = dii.AddDays(1);
                                            m_mes += " union " +
                                                     " select den, pocet_hodin, zac_sm, smena, rok, mesic from mes_fondy_dny " +
                                                     " where cis_roz = " + asmena.ToString() + " and rok = " + dat14noc.Year.ToString() + " and mesic = " + dat14noc.Month.ToString() + "" +
                                                     "  and den = 1 and smena in ('R','O','N')";
                                        }
                                        short denp = (int)0;
                                        decimal poch = 0;
                                        string zac_sm = "";
                                        string smsmena14 = "";
                                        #endregion
                                        using (System.Data.IDataReader datreader = SqlPrikaz.ExecuteReader(m_mes))
                                        {
                                            while (datreader.Read())
                                            {
                                                denp = (short)GetNullOrData.GetInt16(datreader, 0, 0);
                                                poch = GetNullOrData.GetDecimal(datreader, 1, 0m);
                                                zac_sm = GetNullOrData.GetString(datreader, 2, "", true);
                                                smsmena14 = GetNullOrData.GetString(datreader, 3, "", true);
                                                // Column 4 is rok and column 5 mesic, so den holds
                                                // the year and mespomm the month, and the date is
                                                // built as year, month, denp.
                                                int den = GetNullOrData.GetInt32(datreader, 4, 0);
                                                int mespomm = GetNullOrData.GetInt32(datreader, 5, 0);
                                                d = new DateTime(den, mespomm, denp);
                                                if (potlac == 1)
                                                {
                                                    svat = "n";
                                                }
                                                else
                                                {
                                                    // The holiday flag for each day is read from
                                                    // kalendar unless suppression is on.
                                                    svat = SqlPrikaz.ExecuteScalarString("select svatek from kalendar where datum=" + SqlPrikaz.DateTimeToString(d), string.Empty);

                                                }
                                                StrDelkySmen strDelkySmen = null;
                                                // Rows dated after dii create no record.
                                                if (d <= dii)
                                                {
                                                    #region naplň strDelkySměn

                                                    strDelkySmen = new StrDelkySmen();
                                                    strDelkySmen.Datum = d;
                                                    // The textual start is converted by Cas_na_min; an
                                                    // empty start gives -1.
                                                    strDelkySmen.Zacatek = !String.IsNullOrEmpty(zac_sm) ? (short)Cas_na_min.Get(zac_sm).Value : (short)-1;
                                                    strDelkySmen.Delka = poch;
                                                    strDelkySmen.Svatek = svat == "a";
                                                    // For the customer checked by Zakaznik.IsCurrent,
                                                    // svatek v also sets the record's holiday flag; the
                                                    // counts below still look only for a.
                                                    if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
                                                    {
                                                        strDelkySmen.Svatek = svat == "a" || svat=="v";
                                                    }
                                                    strDelkySmen.Smena = smsmena14;
                                                    strDelkySmen.KalZacatek = null;
                                                    strDelkySmen.Rozpis = null;

                                                    // Rozpadni receives the night-shift setting and
                                                    // dat14noc; the KalZacatek it leaves decides whether
                                                    // the record is kept.
                                                    strDelkySmen.Rozpadni(prisl_noc_smeny, dat14noc);

                                                    // A null KalZacatek makes the lifted comparison
                                                    // false, so such a record is neither counted nor
                                                    // added.
                                                    if (strDelkySmen.KalZacatek <= dii)
                                                    {
                                                        if (svat == "a")
                                                        {
                                                            strPrac.Svat = (short?)((strPrac.Svat ?? 0) + 1);
                                                            strPrac.Svhod += poch;
                                                        }
                                                        else
                                                        {
                                                            // Non-holiday days add to the working count and add
                                                            // poch, the row's pocet_hodin, to the working hours.
                                                            strPrac.Prac = (short?)((strPrac.Prac ?? 0) + 1);
                                                            strPrac.Prhod += poch;
                                                        }

                                                        strPrac.Ddny.Add(strDelkySmen);
                                                    }

                                                    #endregion naplň strDelkySměn
                                                }
                                            }

                                            datreader.Close();
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        strPrac.ChHodn = "Typ kalendáře[4] - nelze určit odpracovanou dobu";
                                        strPrac.ChText = "0";
                                    }

                                    break;
                                }
                            #endregion

                            #region případ 5

                            // Type 5, weekly schedule: tyd_rozvrhy holds hours and a start text
                            // for each weekday, Monday first.
                            case 5:
                                {
                                    // Typ kalendáře[5] - kalendář - týdenní rozvrh

                                    decimal[] pocetH = new decimal[7];
                                    int?[] zacatek = new int?[] {
                            -1,-1,-1,-1,-1,-1,-1
                            };
                                    // ob receives the 14 selected columns: 0 to 6 are hours and 7
                                    // to 13 are starts.
                                    object[] ob = new Object[6 + 6 + 2];
                                    #region vstup a nastavení proměnných
                                    m_mes = " select po_hod, ut_hod, st_hod, ct_hod, pa_hod, so_hod, ne_hod,"
                                    + "  po_zac, ut_zac, st_zac, ct_zac, pa_zac, so_zac, ne_zac"
                                    + "  from tyd_rozvrhy where cis_roz =" + asmena.ToString();
                                    #endregion
                                    using (System.Data.IDataReader rozvrh = SqlPrikaz.ExecuteReader(m_mes))
                                    {
                                        if (rozvrh.Read())
                                        {
                                            rozvrh.GetValues(ob);
                                            #region hodinová dotace naplových dnů
                                            // Null hours keep 0, which means no shift on that
                                            // weekday.
                                            if (ob[0] != null && ob[0] != DBNull.Value)
                                            {
                                                pocetH[0] = Convert.ToDecimal(ob[0]);
                                            }

                                            if (ob[1] != null && ob[1] != DBNull.Value)
                                            {
                                                pocetH[1] = Convert.ToDecimal(ob[1]);
                                            }

                                            if (ob[2] != null && ob[2] != DBNull.Value)
                                            {
                                                pocetH[2] = Convert.ToDecimal(ob[2]);
                                            }

                                            if (ob[3] != null && ob[3] != DBNull.Value)
                                            {
                                                pocetH[3] = Convert.ToDecimal(ob[3]);
                                            }

                                            if (ob[4] != null && ob[4] != DBNull.Value)
                                            {
                                                pocetH[4] = Convert.ToDecimal(ob[4]);
                                            }

                                            if (ob[5] != null && ob[5] != DBNull.Value)
                                            {
                                                pocetH[5] = Convert.ToDecimal(ob[5]);
                                            }

                                            if (ob[6] != null && ob[6] != DBNull.Value)
                                            {
                                                pocetH[6] = Convert.ToDecimal(ob[6]);
                                            }

                                            #endregion

                                            #region zadání začátku práce co strany rozvrhu
                                            // Null starts become empty text; only non-empty text
                                            // is converted, so a missing start stays -1 in
                                            // zacatek.
                                            if (ob[7] == DBNull.Value || ob[7] == null)
                                            {
                                                ob[7] = "";
                                            }

                                            if (ob[8] == DBNull.Value || ob[8] == null)
                                            {
                                                ob[8] = "";
                                            }

                                            if (ob[9] == DBNull.Value || ob[9] == null)
                                            {
                                                ob[9] = "";
                                            }

                                            if (ob[10] == DBNull.Value || ob[10] == null)
                                            {
                                                ob[10] = "";
                                            }

                                            if (ob[11] == DBNull.Value || ob[11] == null)
                                            {
                                                ob[11] = "";
                                            }

                                            if (ob[12] == DBNull.Value || ob[12] == null)
                                            {
                                                ob[12] = "";
                                            }

                                            if (ob[13] == DBNull.Value || ob[13] == null)
                                            {
                                                ob[13] = "";
                                            }

                                            if (ob[7] != null && ob[7].ToString().Trim() != "")
                                            {
                                                zacatek[0] = Cas_na_min.Get(ob[7].ToString());
                                            }

                                            if (ob[8] != null && ob[8].ToString().Trim() != "")
                                            {
                                                zacatek[1] = Cas_na_min.Get(ob[8].ToString());
                                            }

                                            if (ob[9] != null && ob[9].ToString().Trim() != "")
                                            {
                                                zacatek[2] = Cas_na_min.Get(ob[9].ToString());
                                            }

                                            if (ob[10] != null && ob[10].ToString().Trim() != "")
                                            {
                                                zacatek[3] = Cas_na_min.Get(ob[10].ToString());
                                            }

                                            if (ob[11] != null && ob[11].ToString().Trim() != "")
                                            {
                                                zacatek[4] = Cas_na_min.Get(ob[11].ToString());
                                            }

                                            if (ob[12] != null && ob[12].ToString().Trim() != "")
                                            {
                                                zacatek[5] = Cas_na_min.Get(ob[12].ToString());
                                            }

                                            if (ob[13] != null && ob[13].ToString().Trim() != "")
                                            {
                                                zacatek[6] = Cas_na_min.Get(ob[13].ToString());
                                            }
                                            #endregion

                                            #region cyklus první: počet hodin, svátky

                                            // Converts DayOfWeek, where Sunday is 0, to the
                                            // Monday-first index: Sunday gives -1 and becomes 6,
                                            // Wednesday 3 gives 2.
                                            int poradi = ((int)di.DayOfWeek) - 1;
                                            if (poradi < 0)
                                            {
                                                poradi = 6;
                                            }

                                            // The loop runs from di to dat14noc inclusive, one day
                                            // past dii with night shifts; example: di the 1st and
                                            // dii the 30th give 30 passes, or 31 with night
                                            // shifts. Days after dii never create records.
                                            DateTime dat14noc = dii;
                                            if (prisl_noc_smeny)
                                            {
                                                dat14noc = dat14noc.AddDays(1);
                                            }

                                            // aDnu spans from di to the loop's last day.
                                            TimeSpan aDnu = dat14noc - di;

                                            for (int x = 0; x < aDnu.Days + 1; x++)
                                            {
                                                DateTime dx = di.AddDays(x);
                                                System.DateTime xd = dx.Date;

                                                // The first pass counts every scheduled day as a
                                                // working day, holidays included.
                                                if (pocetH[poradi] > 0m)
                                                {
                                                    StrDelkySmen strDelkySmen = null;
                                                    if (xd <= dii)
                                                    {
                                                        //naplň strDelkySměn

                                                        strDelkySmen = new StrDelkySmen();
                                                        strDelkySmen.Datum = xd;
                                                        // Start in minutes for that weekday, -1 when the
                                                        // schedule has none.
                                                        strDelkySmen.Zacatek = (short?)zacatek[poradi];
                                                        strDelkySmen.Delka = pocetH[poradi];
                                                        strDelkySmen.Svatek = false;
                                                        strDelkySmen.Smena = string.Empty;
                                                        strDelkySmen.KalZacatek = null;
                                                        strDelkySmen.Rozpis = null;

                                                        strDelkySmen.Rozpadni(prisl_noc_smeny, dat14noc);

                                                        // Kept only when the KalZacatek from Rozpadni is not
                                                        // after dii; a null value drops the record.
                                                        if (strDelkySmen.KalZacatek <= dii)
                                                        {
                                                            strPrac.Prhod = strPrac.Prhod + pocetH[poradi];
                                                            strPrac.Prac = (short?)((strPrac.Prac ?? 0) + 1);
                                                            strPrac.Ddny.Add(strDelkySmen);
                                                        }
                                                    }
                                                }

                                                // Wraps the weekday index from 6 back to 0.
                                                if (poradi == 6)
                                                {
                                                    poradi = -1;
                                                }
                                                poradi++;
                                            }
                                            #endregion

                                            #region cyklus dva: počet hodin, svátky

                                            // Zjištování a odečítání svátků
                                            DateTime datumSvatku = new DateTime(1900, 1, 1);
                                            // Second pass: each kalendar holiday from di to
                                            // dat14noc that falls on a scheduled weekday is
                                            // counted as a holiday when not after dii, and its
                                            // record, if any, is flagged.
                                            m_mes = "select datum from kalendar where (datum between " + SqlPrikaz.DateTimeToString(di) + " and " + SqlPrikaz.DateTimeToString(dat14noc) + ") and svatek = 'a' and datum IS NOT NULL";

                                            using (System.Data.IDataReader reader = SqlPrikaz.ExecuteReader(m_mes))
                                            {
                                                while (reader.Read())
                                                {
                                                    datumSvatku = GetNullOrData.GetDateTime(reader, 0, new DateTime());
                                                    poradi = ((int)datumSvatku.DayOfWeek) - 1;

                                                    if (poradi < 0)
                                                    {
                                                        poradi = 6;
                                                    }

                                                    // Holidays on weekdays without scheduled hours are
                                                    // ignored.
                                                    if (pocetH[poradi] > 0m)
                                                    {
                                                        if (datumSvatku <= dii)
                                                        {
                                                            strPrac.Svhod = strPrac.Svhod + pocetH[poradi];
                                                            strPrac.Svat = (short?)((strPrac.Svat ?? 0) + 1);
                                                        }
                                                        // Records are matched by exact Datum.
                                                        StrDelkySmen strModeledatum = strPrac.Ddny.FirstOrDefault(aa => aa.Datum == datumSvatku);
                                                        if (strModeledatum != null)
                                                        {
                                                            strModeledatum.Svatek = true;
                                                        }
                                                    }
                                                }

                                                reader.Close();
                                            }
                                            #endregion

                                            // Holidays were counted as working days in the first
                                            // pass, so they are subtracted. Example: 22 days and
                                            // 176 hours with one 8-hour holiday give Prac 21,
                                            // Prhod 168, Svat 1, Svhod 8.
                                            strPrac.Prac = (short?)((strPrac.Prac ?? 0) - (strPrac.Svat ?? 0));
                                            strPrac.Prhod = strPrac.Prhod - strPrac.Svhod;
                                        }
                                        else
                                        {
                                            // A missing schedule row is reported through ChText
                                            // and ChHodn.
                                            strPrac.ChText = "Typ kalendáře[5] - neexistuje týdenní rozvrh " + asmena.ToString();
                                            strPrac.ChHodn = asmena.ToString();
                                        }
                                        rozvrh.Close();
                                        break;
                                    }
                                }
                            #endregion

                            #region případ 7

                            case 7:
                                {
                                    // Hours and start minutes per cycle day, indexed by the read
                                    // order of dny_cyklu; both are reset below before reading.
                                    decimal?[] pocetH = new decimal?[730];
                                    int?[] zacatek = new int?[730];

                                    int mho = 0;
                                    int cyklusId = 0;
                                    int rc = 0;
                                    string ret_zac = "";

                                    int denrot = 0;

                                    #region naplnění vstupních proměnných

                                    // Parameter gen_svat_vikend for the current period; empty
                                    // means n. Only with a is the schedule's own svatky flag read
                                    // into genSvat.
                                    string gen_svatky_vikend = Parametr_cti.Get("gen_svat_vikend", Globals.AktObdobi);
                                    if (string.IsNullOrEmpty(gen_svatky_vikend))
                                    {
                                        gen_svatky_vikend = "n";
                                    }
                                    else
                                    {
                                        gen_svatky_vikend = gen_svatky_vikend.Trim();
                                    }

                                    DateTime d7 = new DateTime(1900, 1, 1);
                                    DateTime datumRotaceCyklusu = new DateTime(1900, 1, 1);
                                    mho = 0;
                                    for (int i = 0; i < 730; i++)
                                    {
                                        pocetH[i] = 0;
                                        zacatek[i] = null;
                                    }
                                    // Cycle number, rotation start date and svatky flag of the
                                    // schedule.
                                    m_mes = "select cykl_rozvrhy.cyklus, dat_od, svatky" +
                                             "  from cykl_rozvrhy, cykly where cykl_rozvrhy.cyklus = cykly.cyklus " +
                                             " and cis_roz = " + asmena.ToString();
                                    #endregion
                                    using (System.Data.IDataReader rozvrh = SqlPrikaz.ExecuteReader(m_mes))
                                    {
                                        if (rozvrh.Read())
                                        {
                                            cyklusId = GetNullOrData.GetInt32(rozvrh, 0, 0);
                                            // Rotation start of the cycle; the day distance from
                                            // it fixes the cycle position on di.
                                            datumRotaceCyklusu = (DateTime)GetNullOrData.GetDateTime(rozvrh, 1);
                                            string genSvat = "n";

                                            if (gen_svatky_vikend == "a")
                                            {
                                                genSvat = GetNullOrData.GetString(rozvrh, 2, true);
                                            }

                                            mho = 0;
                                            denrot = 0;

                                            #region cyklus pro hodiny a začátky práce
                                            // Cycle days in den order; mho ends as the number of
                                            // rows read.
                                            m_mes = "select hodiny, den, zac"
                                                    + " from dny_cyklu where cyklus = " + cyklusId + "and den IS NOT NULL" + "  order by den";
                                            using (System.Data.IDataReader rdrRozvrh = SqlPrikaz.ExecuteReader(m_mes))
                                            {
                                                while (rdrRozvrh.Read())
                                                {
                                                    pocetH[mho] = GetNullOrData.GetDecimal(rdrRozvrh, 0);
                                                    int den = GetNullOrData.GetInt32(rdrRozvrh, 1, 0);
                                                    object charZacatek = rdrRozvrh.GetValue(2); //charZacatek je objekt schopný obsahovat NULL nebo string
                                                    if (charZacatek == DBNull.Value)
                                                    {
                                                        ret_zac = "";
                                                    }
                                                    else
                                                    {
                                                        ret_zac = (string)charZacatek;
                                                    }
                                                    // Start text is trimmed; empty text leaves a null
                                                    // start for that cycle day.
                                                    ret_zac = ret_zac.SafeTrim();
                                                    if (ret_zac == "")
                                                    {
                                                        zacatek[mho] = null;
                                                    }
                                                    else
                                                    {
                                                        zacatek[mho] = Cas_na_min.Get(ret_zac);
                                                    }
                                                    mho++;
                                                }
                                                rdrRozvrh.Close();
                                            }
                                            #endregion

                                            if (mho == 0)
                                            {
                                                rc = 0;
                                            }
                                            else
                                            {
                                                // The position in the cycle on di is the day
                                                // distance from the rotation start modulo mho, made
                                                // non-negative below. Example: mho 4 and a distance
                                                // of 10 give 2; a distance of -3 gives -3, then 1.
                                                // An empty cycle uses 0.
                                                rc = ((int)F_DateTime.DaysAfter(datumRotaceCyklusu, di)) % mho;
                                            }

                                            if (rc < 0)
                                            {
                                                rc = rc + mho;
                                            }

                                            denrot = rc;

                                            // do14 is the last walked day: dii, or the day after
                                            // with night shifts.
                                            DateTime do14 = dii.Date;

                                            if (prisl_noc_smeny)
                                            {
                                                do14 = do14.AddDays(1);
                                            }

                                            // Number of days from di to do14 inclusive; with night
                                            // shifts the extra day's shift is built and passed to
                                            // Rozpadni, but kept only if its KalZacatek is not
                                            // after dii.
                                            int pocetDni = (int)F_DateTime.DaysAfter(di.Date, do14.Date) + 1;

                                            for (int j = 0; j < pocetDni; j++)
                                            {
                                                // Cycle days with zero hours create no record.
                                                if (pocetH[denrot] > 0)
                                                {
                                                    // d7 is di plus j days.
                                                    d7 = di.AddDays(-1);
                                                    d7 = d7.AddDays(j + 1);

                                                    // Each record carries the cycle day's hours and
                                                    // start; holiday marking follows below.
                                                    StrDelkySmen strDelkySmen = new StrDelkySmen();
                                                    strDelkySmen.Datum = d7;
                                                    strDelkySmen.Zacatek = (short?)zacatek[denrot];
                                                    strDelkySmen.Delka = pocetH[denrot];
                                                    strDelkySmen.Smena = string.Empty;
                                                    strDelkySmen.KalZacatek = null;
                                                    strDelkySmen.Rozpis = null;

                                                    strDelkySmen.Rozpadni(prisl_noc_smeny, do14);

                                                    // Kept records count first as working days.
                                                    if (strDelkySmen.KalZacatek <= dii)
                                                    {
                                                        strPrac.Prac = (short?)((strPrac.Prac ?? 0) + 1);
                                                        strPrac.Prhod = (decimal?)((strPrac.Prhod ?? 0) + pocetH[denrot]);

                                                        // Only days up to dii are checked for holidays. A
                                                        // cykl_svatky row for the schedule and date moves
                                                        // the day from working to holiday counts; otherwise,
                                                        // when genSvat is a and kalendar reports a holiday
                                                        // including weekend ones, the day moves likewise and
                                                        // its record is flagged.
                                                        if (d7 <= dii)
                                                        {
                                                            // rc is reused for the holiday row count.
                                                            rc = SqlPrikaz.ExecuteScalarInt32("select count(*) from cykl_svatky where cis_roz = " + asmena.ToString() + " and svatek = " + SqlPrikaz.DateTimeToString(d7)).Value;

                                                            if (rc > 0)
                                                            {
                                                                //jakákoli adekvátní změna v tomto algoritmu se musí udělat i v PLR.KontrolaSvatkuaKalendare
                                                                strPrac.Prac = (short?)((strPrac.Prac ?? 0) - 1);
                                                                strPrac.Prhod = (decimal?)((strPrac.Prhod ?? 0) - pocetH[denrot]);

                                                                strPrac.Svat = (short?)((strPrac.Svat ?? 0) + 1);
                                                                strPrac.Svhod = (decimal?)((strPrac.Svhod ?? 0) + pocetH[denrot]);
                                                            }
                                                            else if (genSvat == "a")
                                                            {
                                                                if (kalendar.JeSvatekVcetneVikendoveho(d7))
                                                                {

                                                                    //jakákoli adekvátní změna v tomto algoritmu se musí udělat i v PLR.KontrolaSvatkuaKalendare
                                                                    strPrac.Prac = (short?)((strPrac.Prac ?? 0) - 1);
                                                                    strPrac.Prhod = (decimal?)((strPrac.Prhod ?? 0) - pocetH[denrot]);

                                                                    strPrac.Svat = (short?)((strPrac.Svat ?? 0) + 1);
                                                                    strPrac.Svhod = (decimal?)((strPrac.Svhod ?? 0) + pocetH[denrot]);
                                                                    strDelkySmen.Svatek = true;
                                                                }
                                                            }
                                                        }

                                                        // Added whether or not it became a holiday.
                                                        strPrac.Ddny.Add(strDelkySmen);
                                                    }
                                                }

                                                // Advances the cycle position, wrapping to 0 after
                                                // the last cycle day.
                                                if (denrot + 1 == mho)
                                                {
                                                    denrot = 0;
                                                }
                                                else
                                                {
                                                    denrot++;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            strPrac.ChText = "Typ kalendáře[7] - neexistuje číslo rozvrhu " + asmena.ToString();
                                            strPrac.ChHodn = asmena.ToString();
                                        }
                                        rozvrh.Close();
                                        break;
                                    }
                                }
                            #endregion

                            #region případ 8 a 9

                            // Types 8 and 9, individual calendars: without any day rows for this
                            // type and schedule the slice ends with no records and no error text.
                            case 8:
                            case 9:
                                {
                                    // Type and schedule are bound as parameters and reused by the
                                    // day query below.
                                    ParametryPrikazu pars = new ParametryPrikazu
                                    {
                                        new VelmeZo("typ_kal", System.Data.DbType.Int16, atypKal),
                                        new VelmeZo("smena", System.Data.DbType.Int16, asmena)
                                    };

                                    var vysledek = SqlPrikaz.ExecuteScalar<int?>("select count(*) from indiv_kal_dny, indiv_kal where indiv_kal.typ = @typ_kal and indiv_kal.cis_rozvrhu = indiv_kal_dny.cis_rozvrhu and indiv_kal.cis_rozvrhu = @smena", ref pars);
                                    if (vysledek == null) break;
                                    if (vysledek == 0) break;

                                    DateTime dat14noc = dii;
                                    if (prisl_noc_smeny)
                                    {
                                        dat14noc = dii.AddDays(1);
                                    }

                                    decimal? pocetHod = 0;
                                    // Day rows from di to dat14noc, with the range added to the
                                    // same parameter set.
                                    m_mes = "select pocet_hodin, zac_sm, kal_den, smena, svatky from indiv_kal_dny, indiv_kal where indiv_kal.typ = @typ_kal and indiv_kal.cis_rozvrhu = indiv_kal_dny.cis_rozvrhu and indiv_kal.cis_rozvrhu = @smena and indiv_kal_dny.kal_den >= @dat_od and indiv_kal_dny.kal_den <= @dat_do";
                                    pars.Add(new VelmeZo("dat_od", System.Data.DbType.Date, di));
                                    pars.Add(new VelmeZo("dat_do", System.Data.DbType.Date, dat14noc));

                                    using (System.Data.IDataReader indivReader = SqlPrikaz.ExecuteReader(m_mes, ref pars))
                                    {
                                        while (indivReader.Read())
                                        {

                                            pocetHod = GetNullOrData.GetDecimal(indivReader, 0);
                                            string zahSm = GetNullOrData.GetString(indivReader, 1);
                                            int? zac = null;
                                            // Start text is trimmed and converted; an empty start
                                            // stays null.
                                            if (!String.IsNullOrEmpty(zahSm)) zac = Cas_na_min.Get(zahSm.Trim());
                                            DateTime kal = GetNullOrData.GetDateTime(indivReader, 2).Value;
                                            // A missing svatky flag counts as n.
                                            string svatky_gen = GetNullOrData.GetString(indivReader, 4, "n").Trim();

                                            // Days with zero or null hours are skipped.
                                            if (pocetHod > 0m)
                                            {
                                                bool jeSv = false;
                                                // Only type 9 can mark holidays: parameter
                                                // Kalendar9svatek a checks every day, p checks only
                                                // days whose row has svatky a; the check uses
                                                // kalendar including weekend holidays.
                                                if ((short?)atypKal == (short?)9)
                                                {
                                                    if (Parametry.ParametrCti("Kalendar9svatek") == "a" || (svatky_gen == "a" && Parametry.ParametrCti("Kalendar9svatek") == "p"))
                                                    {
                                                        jeSv = kalendar.JeSvatekVcetneVikendoveho(kal);
                                                    }
                                                }

                                                // Rows dated after dii add nothing.
                                                if (kal <= dii)
                                                {
                                                    StrDelkySmen strDelkySmen = new StrDelkySmen();
                                                    strDelkySmen.Datum = kal;
                                                    strDelkySmen.Zacatek = (short?)zac;
                                                    strDelkySmen.Delka = pocetHod;
                                                    strDelkySmen.Svatek = jeSv;
                                                    // Shift abbreviation from column 3, trimmed with
                                                    // SafeTrim.
                                                    strDelkySmen.Smena = GetNullOrData.GetString(indivReader, 3).SafeTrim();
                                                    strDelkySmen.Rozpadni(prisl_noc_smeny, dat14noc);
                                                    if (strDelkySmen.KalZacatek <= dii)
                                                    {
                                                        if (jeSv)
                                                        {
                                                            strPrac.Svat = (short?)((strPrac.Svat ?? 0) + 1);
                                                            strPrac.Svhod = (decimal?)((strPrac.Svhod ?? 0) + pocetHod);
                                                        }
                                                        else
                                                        {
                                                            strPrac.Prac = (short?)((strPrac.Prac ?? 0) + 1);
                                                            strPrac.Prhod = (decimal?)((strPrac.Prhod ?? 0) + pocetHod);
                                                        }

                                                        // With night shifts, a record whose first Rozpis
                                                        // piece starts on an earlier day than its Datum and
                                                        // whose date equals dat14noc is emptied: length 0,
                                                        // no holiday, no shift, no start.
                                                        if (prisl_noc_smeny && strDelkySmen != null)
                                                        {
                                                            var rozpisCount = strDelkySmen.Rozpis?.Count ?? 0;
                                                            if (rozpisCount > 0)
                                                            {
                                                                DateTime dOd = strDelkySmen.Rozpis[0].Interval.Start;
                                                                if (dOd.Date < strDelkySmen.Datum && kal == dat14noc)
                                                                {
                                                                    strDelkySmen.Delka = 0m;
                                                                    strDelkySmen.Svatek = false;
                                                                    strDelkySmen.Smena = null;
                                                                    strDelkySmen.Zacatek = null;
                                                                }
                                                            }
                                                        }

                                                        strPrac.Ddny.Add(strDelkySmen);
                                                    }
                                                }
                                            }
                                        }
                                        indivReader.Close();
                                    }
                                    break;
                                }
                            #endregion

                            // Unknown type numbers, and a null type below, are reported through
                            // ChText and ChHodn.
                            default:
                                strPrac.ChText = "PDS-Chybné číslo kalendáře: " + atypKal.ToString();
                                strPrac.ChHodn = atypKal.ToString();
                                break;
                        }//switch
                    }
                    else//atypKal == null
                    {
                        strPrac.ChText = "PDS-Chybné číslo kalendáře: " + atypKal.ToString();
                        strPrac.ChHodn = atypKal.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception.
                    throw new Exception(string.Format("Při zjišťování pracovní doby z rozvrhu {0} kalendáře {1} za období od {2} do {3} došlo k chybě", asmena, atypKal, aod.ToShortDateString(), ado.ToShortDateString()), ex);
                }
            }
            else
            {
                // The slice does not overlap aprvni's month.
                strPrac.ChText = "Časové údaje - nelze určit odpracovanou dobu";
                strPrac.ChHodn = aod.ToString();
            }

            return strPrac;
        }



        /// <summary>
        /// Funkce zjistí požadovanou smenu/delku na základě čísla poměru
        /// </summary>
        public static StrDelkySmen ZjistiSmenuProZam(DateTime ld_pom, ref AlriDor.Dochazka.StrZam zam)
        {
            // Reads the relationship's fund for the single date and takes its first record, or a
            // new one when there is none; an unknown start is replaced by Zac_smeny from the
            // attendance settings and a null length by 0.
            ld_pom = ld_pom.Date;
            StrDelkySmen strSmena = new StrDelkySmen();
            // Calls the employee range Get with the same day as start and end.
            StrPracdnySvatky strPracSvat = Get(zam.Os_cislo, zam.PracPom.Cislo_pom, ld_pom, ld_pom);
            if (strPracSvat.Ddny.Count > 0)
            {
                strSmena = strPracSvat.Ddny[0];
            }
            if (strSmena.Zacatek is null || strSmena.Zacatek==-1)
            {
                strSmena.Zacatek = zam.ParametryDochazky.Zac_smeny;
            }

            if (!strSmena.Delka.HasValue)
            {
                strSmena.Delka = 0m;
            }

            return strSmena;
        }
        /// <summary>
        /// Funkce zjistí požadovanou smenu/delku na základě datumu
        /// </summary>
        public static StrDelkySmen ZjistiSmenuPodleData(ref StrPracdnySvatky strPrac, DateTime datum)
        {
            // Linear search on the date part; returns the stored record itself, so changes by the
            // caller alter strPrac, or a new record with Delka 0 and that date when none matches.
            StrDelkySmen strSmena = new StrDelkySmen();
            strSmena.Delka = 0m;
            strSmena.Datum = datum.Date;
            // The first matching record wins when a date occurs more than once.
            for (int m = 0; m < strPrac.Ddny.Count; m++)
            {
                if (strPrac.Ddny[m].Datum == datum.Date)
                {
                    strSmena = strPrac.Ddny[m];
                    break;
                }
            }
            return strSmena;
        }

        /// <summary>
        /// Funkce zjistí požadovanou smenu/delku na základě datumu
        /// </summary>
        public static StrDelkySmen ZjistiSmenuPodleKalDne(ref StrPracdnySvatky strPrac, DateTime datum)
        {
            // Matches KalZacatek exactly, time included; no match gives a new empty record.
            StrDelkySmen strSmena = strPrac.Ddny.Where(aa => aa.KalZacatek == datum).FirstOrDefault()??new StrDelkySmen();
            return strSmena;
        }

        /// <summary>
        /// Builds the shift's time range from Datum plus Zacatek minutes with length Delka hours;
        /// example Zacatek 420 and Delka 8 give 07:00 to 15:00 on Datum. A null or negative start
        /// or a non-positive length gives null.
        /// </summary>
        public static TimeRange GetTimRangeSmeny(StrDelkySmen smena)
        {
            TimeRange fce = null;
            if (smena.Zacatek >= 0 && (smena.Delka ?? 0) > 0)
            {
                DateTime ddat = smena.Datum.AddMinutes(smena.Zacatek.Value);
                DateTime edat = ddat.AddHours((double)smena.Delka.Value);
                fce = new TimeRange(ddat, edat, false);
            }
            return fce;
        }

        public static TimeRange GetTimRangeSmeny(ref StrPracdnySvatky strPrac, DateTime datum)
        {
            // Null when the date has no record, since the placeholder has length 0.
            return GetTimRangeSmeny(ZjistiSmenuPodleData(ref strPrac, datum));
        }

        /// <summary>
        /// Funkce zjistí požadovanou smenu/delku na základě datumu
        /// </summary>
        public static List<StrDelkySmen> ZjistiSmenuPodleData(ref StrPracdnySvatky strPrac, DateTime datum_od, DateTime datum_do)
        {
            // Day-by-day lookup; only records with positive Delka are returned, in date order.
            datum_od = datum_od.Date;
            datum_do = datum_do.Date;
            List<StrDelkySmen> sme = new List<StrDelkySmen>();
            for (DateTime dd = datum_od; dd <= datum_do; dd = dd.AddDays(1))
            {
                StrDelkySmen sm = ZjistiSmenuPodleData(ref strPrac, dd);
                if ((sm.Delka ?? 0) > 0)
                {
                    sme.Add(sm);
                }
            }
            return sme;
        }
        /// <summary>
        /// Funkce zjistí požadovanou smenu/delku na základě datumu
        /// </summary>
        public static StrPracdnySvatky ZjistiSmenuPodleDataSuma(ref StrPracdnySvatky strPrac, DateTime datum_od, DateTime datum_do)
        {
            // Sums positive-length records of the range into day counts and hours, holidays
            // separately; every day's record, including zero-length placeholders, is appended to
            // Ddny.
            StrPracdnySvatky st = new StrPracdnySvatky();
            StrPracdnySvatky.Reset(out st);

            datum_od = datum_od.Date;
            datum_do = datum_do.Date;
            for (DateTime dd = datum_od; dd <= datum_do; dd = dd.AddDays(1))
            {
                StrDelkySmen sm = ZjistiSmenuPodleData(ref strPrac, dd);
                if ((sm.Delka ?? 0) > 0)
                {
                    if (sm.Svatek)
                    {
                        st.Svhod = st.Svhod + sm.Delka;
                        st.Svat = (short?)((st.Svat ?? 0) + 1);
                    }
                    else
                    {
                        st.Prhod = st.Prhod + sm.Delka;
                        st.Prac = (short?)((st.Prac ?? 0) + 1);
                    }
                }
                // Ddny gains one record per day of the range.
                st.Ddny.Add(sm);
            }

            return st;
        }
        public static decimal ZjistiDnyPodleSmen(ref StrPracdnySvatky strPrac, DateTime datum_od, DateTime datum_do)
        {
            // Adds the Delka of positive-length records of the range, so the result is a sum of
            // lengths; example: shifts of 8 and 7.5 give 15.5.
            decimal dny = 0;
            foreach (var sm in ZjistiSmenuPodleData(ref strPrac, datum_od, datum_do))
            {
                if ((sm.Delka ?? 0) > 0)
                {
                    dny = dny + sm.Delka.Value;
                }
            }
            return dny;
        }

        /// <summary>
        /// Funkce vrací informace o smeně podle zadaného datumu a zkratky smeny
        /// </summary>
        /// <param name="zkr_smeny">"R","O","N"</param>
        /// <returns>struktura StrDelkySmen </returns>
        public static StrDelkySmen GetImplSmenuProKal(string zkr_smeny, ref AlriDor.Dochazka.StrZam zam)
        {
            // Start and length for shift R, O or N. Type 1 takes the start from the attendance
            // settings and the length as Hod_uvazek times pomdo cast to short. Type 7 reads the
            // shift's start and hours columns from cykly for the relationship's cycle, hours times
            // 60. Other types return an empty record.
            int pomdo = 60;
            StrDelkySmen strSmena = new StrDelkySmen();

            // An empty value or any letter other than R, O or N is rejected.
            if (String.IsNullOrEmpty(zkr_smeny))
            {
                throw new ArgumentException("Nevyplně argument zkr_smeny");
            }
            if (zkr_smeny != "R" && zkr_smeny != "O" && zkr_smeny != "N")
            {
                throw new ArgumentException("Neplatná hodnota argumentu 'zkr_smeny':" + zkr_smeny);
            }
            if (zam.PracPom.Typ_kal == 1)
            {
                if (zkr_smeny == "R")
                {
                    strSmena.Zacatek = zam.ParametryDochazky.Ranni_od;
                }
                else if (zkr_smeny == "O")
                {
                    strSmena.Zacatek = zam.ParametryDochazky.Odpol_od;
                }
                else if (zkr_smeny == "N")
                {
                    strSmena.Zacatek = zam.ParametryDochazky.Nocni_od;
                }
                // The cast to short truncates: Hod_uvazek 7.555 times 60 is 453.3, stored as 453;
                // 7.5 gives 450.
                strSmena.Delka = (decimal)(short)(zam.PracPom.Hod_uvazek * pomdo);
            }
            else if (zam.PracPom.Typ_kal == 7)
            {
                // Type 7 needs the cycle number.
                if (zam.PracPom.Smena == null)
                {
                    throw new ArgumentException("Pro typ kalendáře č. 7 nesmí být argument smena null");
                }
                string shicht1 = "";
                string shicht2 = "";
                if (zkr_smeny == "R")
                {
                    shicht1 = "ran_zac";
                    shicht2 = "hod_ran";
                }
                else if (zkr_smeny == "O")
                {
                    shicht1 = "odp_zac";
                    shicht2 = "hod_odp";
                }
                else if (zkr_smeny == "N")
                {
                    shicht1 = "noc_zac";
                    shicht2 = "hod_noc";
                }
                System.Data.IDataReader rdr = SqlPrikaz.ExecuteReader("Select " + shicht1 + ", " + shicht2 + " from cykly where cyklus=" + zam.PracPom.Smena.ToString());
                if (rdr.Read())
                {
                    string text = GetNullOrData.GetString(rdr, 0);
                    if (!string.IsNullOrEmpty(text))
                    {
                        strSmena.Zacatek = (short?)Cas_na_min.Get(text);
                    }
                    strSmena.Delka = (decimal)(rdr.GetDecimal(1)*60);
                }
            }

            return strSmena;
        }

        /// <summary>
        /// Funkce doplní strukturua PracSvat. o dny v rozmezi datumu o iférnici pracovní doby 0 a o příznak je svátk jestli se nejedná o svátek.
        /// </summary>
        public static void DoplnVolneDny(AlriDor.Dochazka.StrZam zam, DateTime ld_od, DateTime ld_do, ref StrPracdnySvatky prv)
        {
            // Pads prv with records for days between ld_od and ld_do that have none, then sorts
            // all records by date. Padding length is the hour load at PrvniDen() of ld_od, or 24
            // when that is 0.
            decimal hod = Prac_pom.Get_hod_uvazek(zam.Os_cislo, zam.PracPom.Cislo_pom, ld_od.PrvniDen());
            if (hod == 0.00m)
            {
                hod = 24.0m;
            }

            // Holidays of the range; when the range crosses a year, the holidays returned for
            // ld_do's year are added, and duplicates do not matter for the FindIndex check below.
            List<DateTime> svatky = new Dochazka.PlanovaciKalendar(ld_od).Svatky(ld_od, ld_do);
            if (ld_od.Year != ld_do.Year)
            {
                List<DateTime> svatky2 = new Dochazka.PlanovaciKalendar(ld_do).Svatky(ld_do.Year);
                svatky.AddRange(svatky2);
            }
            DateTime ld_pom = ld_od.Date;
            while (ld_pom <= ld_do)
            {
                // A day counts as present only when some record's Datum equals it exactly,
                // midnight included.
                if (prv.Ddny.FindIndex(delSm => delSm.Datum == ld_pom) < 0)
                {
                    StrDelkySmen strSmena = new StrDelkySmen();
                    strSmena.Datum = ld_pom;
                    strSmena.Delka = hod;
                    strSmena.Zacatek = 0;
                    // The start is 0 unless the attendance settings give a non-negative Zac_smeny;
                    // a null ParametryDochazky keeps 0.
                    if (zam.ParametryDochazky?.Zac_smeny >= 0)
                    {
                        strSmena.Zacatek = zam.ParametryDochazky.Zac_smeny;
                    }
                    strSmena.Svatek = svatky.FindIndex(d => d.Date == ld_pom) > -1;
                    prv.Ddny.Add(strSmena);
                }
                ld_pom = ld_pom.AddDays(1);
            }
            // Sorting restores date order after the padding records were appended at the end.
            prv.Ddny.Sort((x, y) => x.Datum.CompareTo(y.Datum));
        }
        #endregion
    }
}
