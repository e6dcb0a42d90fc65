/*
 * Holds one record built around a TimeRange, with start and end codes, PracStr, a record type and
 * several free fields, and derives durations from interval collections that start empty. The
 * copying constructor takes an IntervalyHrubeD4, turns its CasOd and CasDo into the TimeRange and
 * copies most other fields. Totals are summed in minutes over the interval collections. The
 * BezPrestavekIntervaly total counts toward at most one of Odpracovano, Absence, NahradniVolno,
 * NahradniVolnoNarizeny or Pohotovost, chosen by TypZaznamu.
 */
namespace AlriDor.Dochazka.D4
{
    using Itenso.TimePeriod;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class IntervaloveD4
    {
        /// <summary>
        /// Both CasOd and CasDo must have values, since .Value is read on each. NPole2, Generovano,
        /// DenPrislSmeny and KonecVykazuPosunutOPrestavku are not copied and keep their defaults.
        /// </summary>
        public IntervaloveD4(IntervalyHrubeD4 i)
            : this()
        {
            this.KodStart = i.KodStart;
            this.KodKonec = i.KodKonec;
            this.Interval = new TimeRange(i.CasOd.Value, i.CasDo.Value, false);
            this.PracStr = i.PracStr;
            this.TypZaznamu = i.TypZaznamu;
            this.Castka = i.Castka;
            this.CPole1 = i.CPole1;
            this.CPole2 = i.CPole2;
            this.NPole1 = i.NPole1;
            this.Operace = i.Operace;
            this.IdPozadavku = i.IdPozadavku;
            this.ExtTerminal = i.ExtTerminal;
            this.Poznamka = i.Poznamka;
            this.PrestavkyRucni = i.PrestavkyRucni;
            this.Doba = i.Doba;
        }

        /// <summary>
        /// Creates five empty collections so the summing getters can run without null checks.
        /// SobotaIntervaly and NedeleIntervaly are not created here and stay null until assigned.
        /// </summary>
        public IntervaloveD4()
        {
            OdpoledniIntervaly = new TimePeriodCollection();
            NocniIntervaly = new TimePeriodCollection();
            BezPrestavekIntervaly = new TimePeriodCollection();
            PrestavkyIntervaly = new TimePeriodCollection();
            SvatekIntervaly = new TimePeriodCollection();
        }

        public override string ToString()
        {
            // Reads every summing getter, so it throws if a collection those getters use has been
            // set to null.
            return string.Format("Typ:{0},PracStr:{1},Kod:{2}-{3},Interval:{4},Doba:{5},Odpracováno:{6},Absence:{7},Náhradní volno:{8},Pohotovost:{9},Odpolední:{10},Noční:{11},Přestávky:{12}", TypZaznamu, PracStr, KodStart, KodKonec, Interval, Doba, Odpracovano, Absence, NahradniVolno, Pohotovost, Odpoledni, Nocni, Prestavky);
        }

        public int KodStart { get; set; }

        public int? KodKonec { get; set; }
        /// <summary>
        /// Reads a null KodKonec as 0. Setting through this property always stores a value, so
        /// KodKonec cannot be cleared to null this way.
        /// </summary>
        public int KodEnd { get { return KodKonec ?? 0; } set { KodKonec = value; } }

        public string PracStr { get; set; }

        public TimeRange Interval { get; set; }

        public TimeSpan? Doba { get; set; }

        /// <summary>
        /// Adds Doba on top of the summed BezPrestavekIntervaly rather than using it as a fallback.
        /// For example, intervals of 120 and 90 minutes with a Doba of 30 minutes give 4 hours.
        /// </summary>
        public TimeSpan DobaBezPrestavek
        {
            get
            {
                var d = new TimeSpan();

                if (BezPrestavekIntervaly?.Count > 0)
                {
                    d = TimeSpan.FromMinutes(BezPrestavekIntervaly.Sum(aa => aa.Duration.TotalMinutes));
                }

                if (Doba != null)
                {
                    d += Doba.Value;
                }

                return d;
            }
        }

        /// <summary>
        /// The attribute only informs designers and serializers. The value starts as false because
        /// it is a bool.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool Generovano { get; set; }

        public string Poznamka;
        public DateTime? DenPrislSmeny { get; set; }
        public TimePeriodCollection BezPrestavekIntervaly { get; set; }
        public TimePeriodCollection OdpoledniIntervaly { get; set; }
        public TimePeriodCollection NocniIntervaly { get; set; }
        public TimePeriodCollection PrestavkyIntervaly { get; set; }
        public TimePeriodCollection SobotaIntervaly { get; set; }
        public TimePeriodCollection NedeleIntervaly { get; set; }
        public TimePeriodCollection SvatekIntervaly { get; set; }
        /// <summary>
        /// When TypZaznamu matches, the same BezPrestavekIntervaly instance is returned, so changes
        /// made through it alter this record. Otherwise a new empty collection is returned and
        /// changes to it are lost.
        /// </summary>
        public TimePeriodCollection OdpracovanoIntervaly { get { return TypZaznamu == TypDchZaznamu.ODPRAC_DOBA ? BezPrestavekIntervaly : new TimePeriodCollection(); } }
        public TimePeriodCollection AbsenceIntervaly { get { return TypZaznamu == TypDchZaznamu.ABSENCE ? BezPrestavekIntervaly : new TimePeriodCollection(); } }
        public TimePeriodCollection NahradniVolnoIntervaly { get { return TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO ? BezPrestavekIntervaly : new TimePeriodCollection(); } }
        public TimePeriodCollection NahradniVolnoNarizenyIntervaly { get { return TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO_NARIZENY ? BezPrestavekIntervaly : new TimePeriodCollection(); } }

        public TimeSpan Odpracovano
        {
            get
            {
                // The Where predicate ignores the element, so either the whole sum is taken or
                // nothing. An ODPRAC_DOBA record with two 60-minute intervals gives 2 hours, and
                // any other type gives zero. With no intervals, Doba is returned whatever
                // TypZaznamu is, or zero if Doba is null.
                if (BezPrestavekIntervaly?.Count > 0)
                {
                    return TimeSpan.FromMinutes(BezPrestavekIntervaly.Where(aa => TypZaznamu == TypDchZaznamu.ODPRAC_DOBA).Sum(aa => aa.Duration.TotalMinutes));
                }
                else
                {
                    return Doba.GetValueOrDefault();
                }
            }
        }

        public TimeSpan Absence
        {
            get
            {
                // Unlike Odpracovano, there is no null check here, so a null BezPrestavekIntervaly
                // makes Where throw ArgumentNullException. The same holds for the three getters
                // below.
                return TimeSpan.FromMinutes(BezPrestavekIntervaly.Where(aa => TypZaznamu == TypDchZaznamu.ABSENCE).Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TimeSpan NahradniVolno
        {
            get
            {
                return TimeSpan.FromMinutes(BezPrestavekIntervaly.Where(aa => TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO).Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TimeSpan NahradniVolnoNarizeny
        {
            get
            {
                return TimeSpan.FromMinutes(BezPrestavekIntervaly.Where(aa => TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO_NARIZENY).Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TimeSpan Pohotovost
        {
            get
            {
                return TimeSpan.FromMinutes(BezPrestavekIntervaly.Where(aa => TypZaznamu == TypDchZaznamu.POHOTOVOST).Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TimeSpan Odpoledni
        {
            get
            {
                // Sums every interval regardless of TypZaznamu, as Nocni and Prestavky do for
                // their collections.
                return TimeSpan.FromMinutes(OdpoledniIntervaly.Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TimeSpan Nocni
        {
            get
            {
                return TimeSpan.FromMinutes(NocniIntervaly.Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TimeSpan Prestavky
        {
            get
            {
                return TimeSpan.FromMinutes(PrestavkyIntervaly.Sum(aa => aa.Duration.TotalMinutes));
            }
        }

        public TypDchZaznamu TypZaznamu { get; set; }
        public decimal? Castka { get; set; }
        public string CPole1 { get; set; }
        public string CPole2 { get; set; }
        public int? NPole1 { get; set; }
        public int? NPole2 { get; set; }

        public string Operace { get; set; }
        public int? IdPozadavku { get; set; }

        public string ExtTerminal { get; set; }

        public PrestavkyRucniUrceniGenerovani PrestavkyRucni { get; set; }

        public bool KonecVykazuPosunutOPrestavku { get; set; }
    }
}
