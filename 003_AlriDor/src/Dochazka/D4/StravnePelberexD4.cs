/*
 * Computes daily meal counts of four kinds (SR, OB, SO, SN) from attendance intervals, and lets
 * manual entries override them per date and kind. VypocitejAutomaticke fills a per-date cache, and
 * only enterprise ids 1 and 2 get values. Id 2 counts from worked minutes; id 1 counts from whole
 * work blocks that cover fixed clock windows. NactiRucni must load the manual records before
 * AplikujOtevrenyDen merges both sources into a DenD4. AplikujUzavrenyDen shows stored sums
 * instead, and only flags which kinds were entered by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Meal counts per day and type for the Pelberex sites. Manual entries override the values
    /// computed from attendance.
    /// </summary>
    public sealed class StravnePelberexD4
    {
        /// <summary>
        /// Keyed by the date part of the shift-owning day, so lookups must use datum.Date.
        /// </summary>
        private readonly Dictionary<DateTime, AutomatickeHodnoty> _automaticke = new Dictionary<DateTime, AutomatickeHodnoty>();
        /// <summary>
        /// Replaced as a whole by NactiRucni; VyslednaHodnota and JeRucni search it for each date
        /// and kind.
        /// </summary>
        private List<DchDenRucneD4> _rucni = new List<DchDenRucneD4>();

        internal void NactiRucni(List<DchDenRucneD4> hodnoty)
        {
            // A null input becomes an empty list, so the later lookups never hit a null list.
            _rucni = hodnoty ?? new List<DchDenRucneD4>();
        }
        internal void VycistiAutomaticke()
        {
            _automaticke.Clear();
        }

        /// <summary>
        /// Clears the cache first, so a call for another enterprise id leaves no values at all.
        /// Intervals without DenPrislSmeny, or outside the inclusive datumOd–datumDo range, are
        /// ignored.
        /// </summary>
        internal void VypocitejAutomaticke(List<IntervaloveD4> data, DateTime datumOd, DateTime datumDo, int idPodniku, List<DateTime> svatky, Func<TimeRange, StravnePelberexTypSmenyD4> urciTypSmeny)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            _automaticke.Clear();

            if (idPodniku != 1 && idPodniku != 2)
                return;

            // Holidays are reduced to dates so they match blok.Start.Date in
            // VypocitejCasovouVariantu.
            HashSet<DateTime> hsSvatky = new HashSet<DateTime>((svatky ?? new List<DateTime>()).Select(aa => aa.Date));
            IEnumerable<IGrouping<DateTime, IntervaloveD4>> groupDny = data
                .Where(aa => aa.DenPrislSmeny.HasValue && aa.DenPrislSmeny.Value.Date >= datumOd.Date && aa.DenPrislSmeny.Value.Date <= datumDo.Date)
                .GroupBy(aa => aa.DenPrislSmeny.Value.Date);

            foreach (IGrouping<DateTime, IntervaloveD4> groupDen in groupDny)
            {
                List<IntervaloveD4> intervalyDne = groupDen.ToList();
                // Id 2 uses VypocitejRhh; id 1 uses the time-window variant, which needs
                // urciTypSmeny.
                AutomatickeHodnoty automaticke = idPodniku == 2
                    ? VypocitejRhh(intervalyDne)
                    : VypocitejCasovouVariantu(intervalyDne, hsSvatky, urciTypSmeny);

                _automaticke[groupDen.Key] = automaticke;
            }
        }

        /// <summary>
        /// A date with nothing cached gets null automatic values for all four kinds. A manual entry
        /// for a kind then replaces the automatic value and sets that kind's Rucne flag.
        /// </summary>
        internal void AplikujOtevrenyDen(DenD4 den, DateTime datum)
        {
            if (den == null)
                throw new ArgumentNullException("den");

            AutomatickeHodnoty automaticke;
            _automaticke.TryGetValue(datum.Date, out automaticke);

            den.StravnePelberexSRAutomaticky = automaticke == null ? null : automaticke.SR;
            den.StravnePelberexOBAutomaticky = automaticke == null ? null : automaticke.OB;
            den.StravnePelberexSOAutomaticky = automaticke == null ? null : automaticke.SO;
            den.StravnePelberexSNAutomaticky = automaticke == null ? null : automaticke.SN;

            bool rucneSR;
            bool rucneOB;
            bool rucneSO;
            bool rucneSN;

            den.StravnePelberexSR = VyslednaHodnota(datum, Druh.SR, den.StravnePelberexSRAutomaticky, out rucneSR);
            den.StravnePelberexOB = VyslednaHodnota(datum, Druh.OB, den.StravnePelberexOBAutomaticky, out rucneOB);
            den.StravnePelberexSO = VyslednaHodnota(datum, Druh.SO, den.StravnePelberexSOAutomaticky, out rucneSO);
            den.StravnePelberexSN = VyslednaHodnota(datum, Druh.SN, den.StravnePelberexSNAutomaticky, out rucneSN);

            den.StravnePelberexSRRucne = rucneSR;
            den.StravnePelberexOBRucne = rucneOB;
            den.StravnePelberexSORucne = rucneSO;
            den.StravnePelberexSNRucne = rucneSN;
        }

        /// <summary>
        /// The automatic values are cleared and the saved sums become the results. The Rucne flags
        /// still come from the manual records, so NactiRucni matters here too.
        /// </summary>
        internal void AplikujUzavrenyDen(DenD4 den, DateTime datum, Str_dch_den_suma ulozene)
        {
            if (den == null)
                throw new ArgumentNullException("den");

            den.StravnePelberexSRAutomaticky = null;
            den.StravnePelberexOBAutomaticky = null;
            den.StravnePelberexSOAutomaticky = null;
            den.StravnePelberexSNAutomaticky = null;

            den.StravnePelberexSR = ulozene.stravne_sr;
            den.StravnePelberexOB = ulozene.stravne_ob;
            den.StravnePelberexSO = ulozene.stravne_so;
            den.StravnePelberexSN = ulozene.stravne_sn;

            den.StravnePelberexSRRucne = JeRucni(datum, Druh.SR);
            den.StravnePelberexOBRucne = JeRucni(datum, Druh.OB);
            den.StravnePelberexSORucne = JeRucni(datum, Druh.SO);
            den.StravnePelberexSNRucne = JeRucni(datum, Druh.SN);
        }

        /// <summary>
        /// Maps a DenD4 property name to its manual-entry ident; any other name throws
        /// ArgumentException.
        /// </summary>
        public static DchDenRucneIdentD4 IdentZPole(string field)
        {
            switch (field)
            {
                case "StravnePelberexSR":
                    return DchDenRucneIdentD4.StravnePelberexSR;
                case "StravnePelberexOB":
                    return DchDenRucneIdentD4.StravnePelberexOB;
                case "StravnePelberexSO":
                    return DchDenRucneIdentD4.StravnePelberexSO;
                case "StravnePelberexSN":
                    return DchDenRucneIdentD4.StravnePelberexSN;
                default:
                    throw new ArgumentException("Neplatné pole stravného Krásno.", "field");
            }
        }

        /// <summary>
        /// Adds up worked minutes over all intervals of the day. Any work gives one SO, and more
        /// than 240 minutes also gives one OB. Example: 300 min gives SO 1 and OB 1, while exactly
        /// 240 gives only SO. SR is never set.
        /// </summary>
        private static AutomatickeHodnoty VypocitejRhh(List<IntervaloveD4> intervaly)
        {
            AutomatickeHodnoty automaticke = new AutomatickeHodnoty();
            double odp = intervaly.SelectMany(aa => aa.OdpracovanoIntervaly).Sum(aa => aa.Duration.TotalMinutes);
            if (odp <= 0)
                return automaticke;

            automaticke.Pridej(Druh.SO);
            if (odp > TimeSpan.FromHours(4).TotalMinutes)
                automaticke.Pridej(Druh.OB);

            return automaticke;
        }

        /// <summary>
        /// Each merged block adds at most one kind. On weekends and holidays only the night window
        /// counts, and it adds SN.
        /// </summary>
        private static AutomatickeHodnoty VypocitejCasovouVariantu(List<IntervaloveD4> intervaly, HashSet<DateTime> svatky, Func<TimeRange, StravnePelberexTypSmenyD4> urciTypSmeny)
        {
            if (urciTypSmeny == null)
                throw new ArgumentNullException("urciTypSmeny");

            AutomatickeHodnoty automaticke = new AutomatickeHodnoty();
            List<TimeRange> bloky = SloucitPracovniBloky(intervaly);

            foreach (TimeRange blok in bloky)
            {
                DateTime datumBloku = blok.Start.Date;
                // Windows sit on the block's start date: lunch 10:15–12:15, snack 18:00–19:00. A
                // block must cover the whole window.
                bool obed = Pokryva(blok, datumBloku.AddHours(10.25), datumBloku.AddHours(12.25));
                bool svacina = Pokryva(blok, datumBloku.AddHours(18), datumBloku.AddHours(19));
                bool nocni = PokryvaNocni(blok, datumBloku);

                // The weekend or holiday test uses the block's start date only, so a Friday night
                // block that runs into Saturday is treated as a weekday block.
                if (datumBloku.DayOfWeek == DayOfWeek.Saturday || datumBloku.DayOfWeek == DayOfWeek.Sunday || svatky.Contains(datumBloku))
                {
                    if (nocni)
                        automaticke.Pridej(Druh.SN);

                    continue;
                }

                Druh? druh = VyberDruh(urciTypSmeny(blok), obed, svacina, nocni);
                if (druh.HasValue)
                    automaticke.Pridej(druh.Value);
            }

            return automaticke;
        }

        /// <summary>
        /// Sorts ODPRAC_DOBA intervals by start and merges any interval that starts within 60
        /// minutes of the last block's end. Example: 6:00–10:00 and 10:45–14:00 become 6:00–14:00,
        /// but a second interval starting at 11:30 would open a new block.
        /// </summary>
        private static List<TimeRange> SloucitPracovniBloky(List<IntervaloveD4> intervaly)
        {
            List<TimeRange> pracovni = intervaly
                .Where(aa => aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA && aa.Interval != null)
                .Select(aa => aa.Interval)
                .OrderBy(aa => aa.Start)
                .ToList();

            List<TimeRange> bloky = new List<TimeRange>();
            foreach (TimeRange interval in pracovni)
            {
                if (bloky.Count == 0)
                {
                    bloky.Add(new TimeRange(interval.Start, interval.End, false));
                    continue;
                }

                TimeRange posledni = bloky[bloky.Count - 1];
                if (interval.Start <= posledni.End.AddMinutes(60))
                {
                    // A contained interval must not shorten the block, so the end moves only
                    // forward.
                    if (interval.End > posledni.End)
                        bloky[bloky.Count - 1] = new TimeRange(posledni.Start, interval.End, false);
                }
                else
                {
                    bloky.Add(new TimeRange(interval.Start, interval.End, false));
                }
            }

            return bloky;
        }

        private static bool Pokryva(TimeRange blok, DateTime oknoOd, DateTime oknoDo)
        {
            // Inclusive at both ends: a block ending exactly at the window end still covers it.
            return blok.Start <= oknoOd && blok.End >= oknoDo;
        }

        private static bool PokryvaNocni(TimeRange blok, DateTime datumOkna)
        {
            // The night window is 20:00–22:00, or 1:30–2:30 on the next day, or 1:30–2:30 on the
            // same day for blocks starting after midnight.
            return Pokryva(blok, datumOkna.AddHours(20), datumOkna.AddHours(22))
                || Pokryva(blok, datumOkna.AddDays(1).AddHours(1).AddMinutes(30), datumOkna.AddDays(1).AddHours(2).AddMinutes(30))
                || Pokryva(blok, datumOkna.AddHours(1).AddMinutes(30), datumOkna.AddHours(2).AddMinutes(30));
        }

        /// <summary>
        /// The shift type sets which covered window takes priority. Any other type uses the Ranni
        /// order. If no window is covered, the result is null and the block adds nothing.
        /// </summary>
        private static Druh? VyberDruh(StravnePelberexTypSmenyD4 typSmeny, bool obed, bool svacina, bool nocni)
        {
            switch (typSmeny)
            {
                case StravnePelberexTypSmenyD4.Ranni:
                    if (obed) return Druh.OB;
                    if (svacina) return Druh.SO;
                    if (nocni) return Druh.SN;
                    break;
                case StravnePelberexTypSmenyD4.Odpoledni:
                    if (svacina) return Druh.SO;
                    if (obed) return Druh.OB;
                    if (nocni) return Druh.SN;
                    break;
                case StravnePelberexTypSmenyD4.Nocni:
                    if (nocni) return Druh.SN;
                    if (svacina) return Druh.SO;
                    if (obed) return Druh.OB;
                    break;
                default:
                    if (obed) return Druh.OB;
                    if (svacina) return Druh.SO;
                    if (nocni) return Druh.SN;
                    break;
            }

            return null;
        }

        /// <summary>
        /// The first manual record for the date and kind wins. A zero Doba gives null while rucne
        /// stays true; otherwise the value is Doba's total minutes, truncated to int.
        /// </summary>
        private int? VyslednaHodnota(DateTime datum, Druh druh, int? automaticka, out bool rucne)
        {
            DchDenRucneIdentD4 ident = IdentZDruhu(druh);
            DchDenRucneD4 zaznam = _rucni.FirstOrDefault(aa => aa.Datum.Date == datum.Date && aa.Ident == ident);
            rucne = zaznam != null;

            if (!rucne)
                return automaticka;

            return zaznam.Doba == TimeSpan.Zero ? null : (int?)zaznam.Doba.TotalMinutes;
        }

        /// <summary>
        /// True when any manual record exists for the date and kind, whatever its value.
        /// </summary>
        private bool JeRucni(DateTime datum, Druh druh)
        {
            DchDenRucneIdentD4 ident = IdentZDruhu(druh);
            return _rucni.Any(aa => aa.Datum.Date == datum.Date && aa.Ident == ident);
        }

        private static DchDenRucneIdentD4 IdentZDruhu(Druh druh)
        {
            switch (druh)
            {
                case Druh.SR:
                    return DchDenRucneIdentD4.StravnePelberexSR;
                case Druh.OB:
                    return DchDenRucneIdentD4.StravnePelberexOB;
                case Druh.SO:
                    return DchDenRucneIdentD4.StravnePelberexSO;
                case Druh.SN:
                    return DchDenRucneIdentD4.StravnePelberexSN;
                default:
                    // Unreachable with the four defined kinds; guards values cast into the enum.
                    throw new ArgumentOutOfRangeException("druh", druh, "Neplatný druh stravného Krásno.");
            }
        }

        private enum Druh
        {
            SR,
            OB,
            SO,
            SN
        }

        /// <summary>
        /// Per-day counters. Null means none counted, so Pridej moves a kind from null to 1 on its
        /// first call.
        /// </summary>
        private sealed class AutomatickeHodnoty
        {
            public int? SR { get; set; }
            public int? OB { get; set; }
            public int? SO { get; set; }
            public int? SN { get; set; }

            public void Pridej(Druh druh)
            {
                switch (druh)
                {
                    case Druh.SR:
                        SR = (SR ?? 0) + 1;
                        break;
                    case Druh.OB:
                        OB = (OB ?? 0) + 1;
                        break;
                    case Druh.SO:
                        SO = (SO ?? 0) + 1;
                        break;
                    case Druh.SN:
                        SN = (SN ?? 0) + 1;
                        break;
                }
            }
        }
    }
}
