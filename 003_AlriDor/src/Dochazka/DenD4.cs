/*
 * Holds the figures of one day, or of a summary row, in the D4 attendance view: passes, clean and
 * display intervals, break and standby periods, meal allowances and time totals. Each total is
 * stored as a TimeSpan and exposed through a string property formatted by _zobrCas. That text
 * appears only for days inside the period of the IDochazkaD4 passed to the constructor, or for
 * summary rows. Several date properties simply return Den.
 */
using AlriDor.Dochazka.D4;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Funkce;

namespace AlriDor.Dochazka
{
    public class DenD4
    {
        /// <summary>
        /// The owner whose DatOd–DatDo range decides whether this day's times are shown.
        /// </summary>
        private IDochazkaD4 _doch;

        public bool SumacniRadek { get; internal set; }
        /// <summary>
        /// This initializer is overwritten with null by the constructor body, because initializers
        /// run before it.
        /// </summary>
        public ZkraceneUvazkyTydenniD4 ZkraceneUvazkyTydenni { get; internal set; } = new ZkraceneUvazkyTydenniD4();
        public ZkracenUvazkyTydenniSumaD4 ZkraceneUvazkyTydenniSuma { get; internal set; } = new ZkracenUvazkyTydenniSumaD4();

        /// <summary>
        /// Creates empty lists and collections for passes, warnings, intervals, breaks and standby;
        /// PruchodyTerminaly, PruchodyBarevne, SmenyBarevne and NarizenyPrescasItems stay null
        /// until assigned.
        /// </summary>
        public DenD4(IDochazkaD4 doch, bool sumacniRadek = false)
        {
            _doch = doch;
            SumacniRadek = sumacniRadek;
            Pruchody = new List<PruchodZobrazeniD4>();
            Varovani = new List<PruchodZobrazeniD4.PruchodD4TypChyby>();
            CisteIntervaly = new List<PruchodD4>();
            CisteIntervalySekundarni = new List<PruchodD4>();
            PrestavkyIntervaly = new TimePeriodCollection();
            PrestavkyIntervalyRucni = new TimePeriodCollection();
            IntervalyProZobrazeni = new List<PruchodD4>();
            PohotovostIntervaly = new List<Pohotovosti.Pohotovost>();
            ZkraceneUvazkyTydenni = null;
        }

        /// <summary>
        /// Chains to the main constructor, then replaces its empty pass and warning lists with the
        /// given ones.
        /// </summary>
        public DenD4(List<PruchodZobrazeniD4> pruchody, List<PruchodZobrazeniD4.PruchodD4TypChyby> varovani, DochazkaD4 doch) : this(doch)
        {
            Pruchody = pruchody;
            Varovani = varovani;
        }

        public DateTime Den { get; set; }
        public int CDne { get { return Den.Day; } }
        public string NDne
        {
            get
            {
                // Gives the day number and the abbreviated weekday name in the current UI culture,
                // for example "5. Mon" under an English culture.
                CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                return Den.Day + ". " + culture.DateTimeFormat.GetAbbreviatedDayName(Den.DayOfWeek);
            }
        }

        public string Smena { get; set; }
        public List<PruchodZobrazeniD4> Pruchody { get; set; }
        public List<PruchodZobrazeniTerminalD4> PruchodyTerminaly { get; set; }
        public List<PruchodD4> CisteIntervaly { get; set; }
        public List<PruchodD4> CisteIntervalySekundarni { get; set; }
        public List<PruchodD4> IntervalyProZobrazeni { get; set; }
        public TimePeriodCollection PrestavkyIntervaly { get; set; }
        public TimePeriodCollection PrestavkyIntervalyRucni { get; set; }
        public List<PruchodBarevny> PruchodyBarevne { get; set; }
        public List<PruchodBarevny> SmenyBarevne { get; set; }
        public int? Stravenky { get; set; }
        public decimal? StravenkyCastka { get; set; }
        public int? StravnePelberexSR { get; set; }
        public int? StravnePelberexOB { get; set; }
        public int? StravnePelberexSO { get; set; }
        public int? StravnePelberexSN { get; set; }

        public int? StravnePelberexSRAutomaticky { get; set; }
        public int? StravnePelberexOBAutomaticky { get; set; }
        public int? StravnePelberexSOAutomaticky { get; set; }
        public int? StravnePelberexSNAutomaticky { get; set; }


        public bool StravnePelberexSRRucne { get; set; }
        public bool StravnePelberexOBRucne { get; set; }
        public bool StravnePelberexSORucne { get; set; }
        public bool StravnePelberexSNRucne { get; set; }


        /// <summary>
        /// As with every string total here, the int cast drops fractional minutes, so 90.9 minutes
        /// shows as 90.
        /// </summary>
        public string Odprac { get { return _zobrCas((int)OdpracTS.TotalMinutes); } }
        public TimeSpan OdpracTS { get; set; }
        public TimeSpan OdpracProStravTS { get; set; }
        public TimeSpan OdpracProStravneSlcTS { get; set; }

        public List<PrtlPrescasyD4Res> NarizenyPrescasItems { get; set; }
        /// <summary>
        /// Nullable totals give null when unset, while the other totals give an empty string
        /// outside the period.
        /// </summary>
        public string NarizenyPrescas { get { return NarizenyPrescasTS == null ? null : _zobrCas((int)NarizenyPrescasTS.Value.TotalMinutes); } }
        public TimeSpan? NarizenyPrescasTS { get; set; }
        public string Absence { get { return _zobrCas((int)AbsenceTS.TotalMinutes); } }
        public TimeSpan AbsenceTS { get; set; }
        public string NahradniVolno { get { return _zobrCas((int)NahradniVolnoTS.TotalMinutes); } }
        public TimeSpan NahradniVolnoTS { get; set; }
        public string NahradniVolnoNarizeny { get { return _zobrCas((int)NahradniVolnoNarizenyTS.TotalMinutes); } }
        public TimeSpan NahradniVolnoNarizenyTS { get; set; }
        public string Fond { get { return _zobrCas((int)FondTS.TotalMinutes); } }
        public TimeSpan FondTS { get; set; }
        public string Rozdil { get { return _zobrCas((int)RozdilTS.TotalMinutes); } }
        public TimeSpan RozdilTS { get; set; }
        public string FondProR3 { get { return _zobrCas((int)FondProR3TS.TotalMinutes); } }
        /// <summary>
        /// Adds the difference to the fund only when it is positive: fund 8 h with +1 h gives 9 h,
        /// and with −30 min it stays 8 h.
        /// </summary>
        public TimeSpan FondProR3TS { get { return (FondTS + (RozdilTS > TimeSpan.Zero ? RozdilTS : TimeSpan.Zero)); } }
        public string RozdilBezNarizPrescas { get { return _zobrCas((int)RozdilBezNarizPrescasTS.TotalMinutes); } }
        public TimeSpan RozdilBezNarizPrescasTS { get; set; }
        public string Odpoledni { get { return _zobrCas((int)OdpoledniTS.TotalMinutes); } }
        public TimeSpan OdpoledniTS { get; set; }
        public string Nocni { get { return _zobrCas((int)NocniTS.TotalMinutes); } }
        public TimeSpan NocniTS { get; set; }
        public string Pohotovost { get { return _zobrCas((int)PohotovostTS.TotalMinutes); } }
        public TimeSpan PohotovostTS { get; set; }
        public string PohotovostRozsirene { get { return _zobrCas((int)PohotovostRozsireneTS.TotalMinutes); } }
        public TimeSpan PohotovostRozsireneTS { get; set; }
        public List<Pohotovosti.Pohotovost> PohotovostIntervaly { get; set; }
        public string PohotovostIntervalyProZobrazeni
        {
            get
            {
                // Each standby interval becomes "HH:mm-HH:mm", joined by commas; an interval
                // ending on another day also shows the end's day and month.
                return string.Join(", ", PohotovostIntervaly.Select(aa =>
                {
                    var cas = aa.CasDo.Date == aa.CasOd.Date ? $"{aa.CasDo:HH:mm}" : $"{aa.CasDo:HH:mm dd.MM.}";
                    return $"{aa.CasOd:HH:mm}-{cas}";
                }));
            }
        }
        public string Prestavka { get { return _zobrCas((int)PrestavkaTS.TotalMinutes); } }
        public TimeSpan PrestavkaTS { get; set; }
        public TimeSpan PrestavkaRucniTS { get; set; }
        public string PrestavkyRucniIGenerovane { get { return _zobrCas((int)PrestavkyRucniIGenerovaneTS.TotalMinutes); } }
        /// <summary>
        /// Sum of manual and generated breaks.
        /// </summary>
        public TimeSpan PrestavkyRucniIGenerovaneTS { get { return PrestavkaRucniTS + PrestavkaTS; } }
        public string VolnoPredSmenou { get { return _zobrCas((int)VolnoPredSmenouTS.TotalMinutes); } }
        public TimeSpan VolnoPredSmenouTS { get; set; }
        public string Riziko { get { return RizikoTS == null ? null : _zobrCas((int)RizikoTS.Value.TotalMinutes); } }
        public TimeSpan? RizikoTS { get; set; }
        /// <summary>
        /// Four decimal places, so 0.5 gives "0.5000".
        /// </summary>
        public string RizikoZapoctenoSmeny { get { return RizikoZapocteneSmenyDec == null ? null : RizikoZapocteneSmenyDec.Value.ToString("0.0000"); } }
        public decimal? RizikoZapocteneSmenyDec { get; set; }
        public bool Vikend { get; set; }
        public bool Oznaceno { get; set; }
        /// <summary>
        /// DatumPrislSmeny, DatDen, Datum and CDne all read from Den.
        /// </summary>
        public DateTime DatumPrislSmeny { get { return Den; } }
        public DateTime DatDen { get { return Den; } }
        public DateTime Datum { get { return Den; } }
        public PruchodZobrazeniD4.PruchodD4TypChyby? NarizenyPrescasChyba { get; internal set; }
        public DchChybaD4 MezismenneVolnoChyba { get; internal set; }
        public List<PruchodZobrazeniD4.PruchodD4TypChyby> Varovani { get; internal set; }
        public bool PozVyp { get; set; }
        public PruchodZobrazeniD4.PruchodD4TypChyby? RizikoChyba { get; internal set; }
        public int StravenkySC { get; internal set; }

        private string _zobrCas(int minutes)
        {
            // Times are shown for days within the owner's DatOd–DatDo, inclusive, or for any
            // summary row; with no owner nothing is shown, even for a summary row.
            if (_doch != null && ((Den <= _doch.DatDo && Den >= _doch.DatOd) || SumacniRadek))
            {
                return Cas_na_min.GetCas(minutes);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
