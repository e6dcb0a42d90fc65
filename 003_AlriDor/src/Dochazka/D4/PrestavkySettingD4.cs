using System;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Nastaveni prestavky v pracovni smene
    /// </summary>
    public class PrestavkySettingD4
    {
        #region Konstanty

        /// <summary>
        /// Delka implicitni prestavky
        /// </summary>
        public static TimeSpan DelkaPrestavkyDefault = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Implicitni interval prestavky
        /// </summary>
        public static TimeSpan IntervalPrestavkyDefault = TimeSpan.FromHours(6);
        #endregion

        #region properies

        private TypPrestavky _typ;
        /// <summary>
        /// Typ zadavani prestavky
        /// </summary>
        public TypPrestavky Typ { get { return _typ; } }

        private TimeSpan? _interval;
        /// <summary>
        /// Interval, pokud Typ = interval
        /// </summary>
        public TimeSpan? Interval { get { return _interval; } }

        private TimeSpan? _prvni_prest;
        /// <summary>
        /// Zakladni prvni prestavka v pracovni dobe, muze byt delsi nez Interval.
        /// </summary>
        public TimeSpan? PrvniPrest { get { return _prvni_prest; } }

        private TimeSpan? _prvni_delka;
        /// <summary>
        /// Zakladni delka prvni prestavky v pracovni dobe, muze byt kratsi nez Delka.
        /// </summary>
        public TimeSpan? PrvniDelka { get { return _prvni_delka; } }

        /// <summary>
        /// Vrati prvni prestavku podle nastaveni, pokud neni urceno vraci 0 
        /// </summary>
        public TimeSpan PrvniIntervalPodleNastaveni
        {
            get
            {
                // Zero or null counts as not set. The first break uses PrvniPrest, otherwise
                // Interval. Example: PrvniPrest 4h and Interval 6h give the first break after 4h
                // and later ones every 6h. For PresnyCas the result is always zero.
                if (Typ == TypPrestavky.Interval && ((PrvniPrest != null) && (PrvniPrest > TimeSpan.Zero)))
                {
                    return PrvniPrest.Value;
                }
                else
                    if (Typ == TypPrestavky.Interval && ((Interval != null) && (Interval > TimeSpan.Zero)))
                {
                    return Interval.Value;
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Vrati prvni prestavku podle nastaveni, pokud neni urceno vraci 0 
        /// </summary>
        public TimeSpan PrvniDelkaPodleNastaveni
        {
            get
            {
                // The first length uses PrvniDelka, otherwise Delka. Example: PrvniDelka 15 min
                // and Delka 30 min give 15 min for the first break and 30 min after that.
                // PresnyCas uses Delka only.
                if (Typ == TypPrestavky.Interval && ((PrvniDelka != null) && (PrvniDelka > TimeSpan.Zero)))
                {
                    return PrvniDelka.Value;
                }
                else
                    if (Typ == TypPrestavky.Interval && ((Delka != null) && (Delka > TimeSpan.Zero)))
                {
                    return Delka.Value;
                }
                else
                    if (Typ == TypPrestavky.PresnyCas && ((Delka != null) && (Delka > TimeSpan.Zero)))
                {
                    return Delka.Value;
                }
                return TimeSpan.Zero;
            }
        }

        private TimeSpan? _delka;
        /// <summary>
        /// Zakladni delka prestavky v pracovni dobe, pokud neni nastavena delka prvni prestavky.
        /// </summary>
        public TimeSpan? Delka { get { return _delka; } }

        /// <summary>
        /// Vrati delku prestavky podle nastaveni. Pokud neni v nastaveni definovana vrati 0.
        /// Poradi je od 1 vcetne.
        /// </summary>
        public TimeSpan DelkaPrestPodlePoradi(int poradi)
        {
            if (poradi == 1)
            {
                return PrvniDelkaPodleNastaveni;
            }
            else
            {
                // Every order other than 1, including zero or negative values, uses Delka whatever
                // the Typ. Zero or null gives zero.
                return (Delka ?? TimeSpan.Zero) > TimeSpan.Zero ? Delka.Value : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Vrati interval hlavni prestavky podle nastaveni. Pokud neni v nastaveni definovany vrati 0.
        /// Poradi je od 1 vcetne.
        /// </summary>
        public TimeSpan IntervalPrestPodlePoradi(int poradi)
        {
            if (poradi == 1)
            {
                return PrvniIntervalPodleNastaveni;
            }
            else
            {
                // Every order other than 1 uses Interval. For PresnyCas Interval is null, so this
                // gives zero.
                return (Interval ?? TimeSpan.Zero) > TimeSpan.Zero ? Interval.Value : TimeSpan.Zero;
            }
        }

        private TimeSpan? _presnyCas;
        /// <summary>
        /// Presny cas, pokud Typ = presnycas
        /// </summary>
        public TimeSpan? PresnyCas { get { return _presnyCas; } }

        /// <summary>
        /// Prestavka na konci smeny
        /// </summary>
        public bool PrestNaKonciSmeny { get; internal set; }

        /// <summary>
        /// Zda se ma prestavka cnout na pracak, pokud bude prestavka na interval kratsi nez NegenerovatPriIntervaluDelsiNez.
        /// </summary>
        public decimal NegenerovatPriIntervaluDelsiNez { get; private set; }

        /// <summary>
        /// Povaha kontroly prestavek
        /// </summary>
        public ZadaneIGenerovanePrestavkyEnum ZadaneIGenerovane { get; set; }

        /// <summary>
        /// Pokud nastaveni je podle zadanych vlstnosti v poradku vraci true.
        /// </summary>
        public bool SettingsOK { get {
                // Lifted comparisons on a null value give false, so a missing Interval, PresnyCas
                // or Delka fails the check. PresnyCas uses >= so a time of zero is still valid.
                if(Typ == TypPrestavky.Interval && Interval > TimeSpan.Zero && Delka > TimeSpan.Zero)
                {
                    return true;
                }
                else
                    if(Typ == TypPrestavky.PresnyCas && PresnyCas >= TimeSpan.Zero && Delka > TimeSpan.Zero)
                {
                    return true;
                }
                return false;
            } }
        #endregion

        #region konstruktory
        /// <summary>
        /// Konstruktor so vsemi parametry
        /// </summary>
        /// <param name="prestNaKonciSmeny">Zda prestavka na konci smeny dele nez delka</param>
        /// <param name="negenPrestInterDelsiNez">Neautomaticky cnout prestavku pri intervalu kratsim nez 'hodnota'</param>
        public PrestavkySettingD4(TypPrestavky typ, TimeSpan interval_presny_cas, TimeSpan delka, TimeSpan? delkaPrvni, TimeSpan? prvni_prest, bool prestNaKonciSmeny, decimal negenPrestInterDelsiNez, ZadaneIGenerovanePrestavkyEnum zadaneIGenerovane)
        {
            // Null delkaPrvni or prvni_prest means the first break follows the general Interval
            // and Delka.
            _setProperties(typ, interval_presny_cas, delka, delkaPrvni, prvni_prest, prestNaKonciSmeny, negenPrestInterDelsiNez, zadaneIGenerovane);
        }

        /// <summary>
        /// Konstruktor vyuzivajici settings
        /// </summary>
        public PrestavkySettingD4(StrZam str)
        {
            // Indikace "i" selects Interval and any other value selects PresnyCas. Minutes become
            // TimeSpan, so Interval 360 gives 6 hours. Delka1 and Interval1 always arrive
            // non-null, with zero meaning not set.
            _setProperties(str.ParametryDochazky.Prestavka.Indikace == "i" ? TypPrestavky.Interval : TypPrestavky.PresnyCas,
                TimeSpan.FromMinutes((double)str.ParametryDochazky.Prestavka.Interval),
                TimeSpan.FromMinutes((double)str.ParametryDochazky.Prestavka.Delka),
                TimeSpan.FromMinutes((double)str.ParametryDochazky.Prestavka.Delka1),
                TimeSpan.FromMinutes((double)str.ParametryDochazky.Prestavka.Interval1), ParametryDochazky.PrestavkuNaKonciSmeny, ParametryDochazky.NegenerovatPriIntevaluDelsimNez, ParametryDochazky.ZadaneIGenerovanePrestavy );
        }

        private void _setProperties(TypPrestavky typ, TimeSpan interval_presny_cas, TimeSpan delka, TimeSpan? delkaPrvni, TimeSpan? prvni_prest, bool prestNaKonciSmeny, decimal negenPrestInterDelsiNez, ZadaneIGenerovanePrestavkyEnum zadaneIGenerovane)
        {
            _typ = typ;
            // Only the fields for the chosen type are set. The others stay null, which the getters
            // and SettingsOK read as not set.
            if (_typ == TypPrestavky.Interval)
            {
                _interval = interval_presny_cas;
                _prvni_prest = prvni_prest;
                _prvni_delka = delkaPrvni;
            }
            else
            if (_typ == TypPrestavky.PresnyCas)
            {
                _presnyCas = interval_presny_cas;
            }
            // Delka is stored for both types because SettingsOK requires it in either case.
            _delka = delka;
            PrestNaKonciSmeny = prestNaKonciSmeny;
            NegenerovatPriIntervaluDelsiNez = negenPrestInterDelsiNez;
            ZadaneIGenerovane = zadaneIGenerovane;
        }
        #endregion

    }
}
