/*
 * Fills in attendance data for one employee's period and builds the flat report from it.
 * `_autGenerovaniOdprDoby` creates generated worked-time records that cover the parts of
 * non-holiday shifts left empty. `_doplnitAbsence` turns loaded absences into ABSENCE records
 * clipped to shift intervals. `_doplnitNahraduZaSvatek` fills the uncovered part of each holiday
 * shift with a holiday-compensation absence. All three append to `this.Data` and pass each new
 * record to `_vyk_cele_smeny_uprava`. `GetCistyVykaz` later reads `this.Data` through helper
 * methods, including the Saturday and Sunday supplement methods here, and joins their outputs into
 * one list.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using Itenso.TimePeriod;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using static AlriDor.Dochazka.D4.FunkceD4;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        /// <summary>
        /// Runs only when automatic generation is enabled. With the IgnorovatRealnePruchody
        /// variant, existing worked-time records are first removed, except those starting with
        /// `_kod_slc` or a home-office code. Each non-holiday shift is then topped up with
        /// generated records for its uncovered time.
        /// </summary>
        private void _autGenerovaniOdprDoby()
        {
            if (AutGenerovaniOdpracDobySettings.Aplikovat)
            {
                if (AutGenerovaniOdpracDobySettings.Varianta == AutomatickeGenerovaniOdprDobyVariantaEnum.IgnorovatRealnePruchody)
                {
                    // `Data.Count()` is re-read on every pass and `i--` follows each `RemoveAt`,
                    // so the element that shifts into the freed slot is still checked.
                    for (int i = 0; i < this.Data.Count(); i++)
                    {
                        if (this.Data[i].TypZaznamu == TypDchZaznamu.ODPRAC_DOBA
                            && this.Data[i].KodStart != _kod_slc
                            && !_kod_home_office.Contains(this.Data[i].KodStart))
                        {
                            // Rebuilds `_int_s_prestavkama` from `IntervalySPrestavkama` without
                            // the breaks of the removed record's shift day, so later break
                            // generation starts from a list without them.
                            _int_s_prestavkama = IntervalySPrestavkama.Where(aa => aa.DenPrislSmeny != this.Data[i].DenPrislSmeny).ToList();
                            this.Data.RemoveAt(i);
                            i--;
                        }
                    }
                }
                Smeny.Where(aa => !aa.Svatek).ToList()
                    .ForEach(aa =>
                    {
                        // A shift needs filling only while its length exceeds the summed
                        // break-free time of its day's records. For example, a 480-minute shift
                        // with records totalling 300 minutes leaves 180 > 0. Both sides are cast
                        // to int separately, so seconds are dropped before subtracting.
                        if ((int)aa.Delka.TotalMinutes - (int)this.Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl)
                            .Sum(bb => bb.DobaBezPrestavek.TotalMinutes) > 0)
                        {
                            TimePeriodCollection dilci_intervaly_smeny = new TimePeriodCollection();
                            dilci_intervaly_smeny.Add(aa.Interval);

                            // The day's records are consolidated into passage intervals, and these
                            // are subtracted from the whole shift interval. Every remaining piece
                            // is one uncovered gap.
                            var prujezdy = FunkceD4.KonsolidacePruchodu(
                                this.Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl).ToList());

                            TimePeriodCollection prujezdy_cas = new TimePeriodCollection();


                            IEnumerable<ITimePeriod> pr_c = prujezdy.Select(xx => xx.Interval);

                            // An empty passage list leaves `prujezdy_cas` empty, so the
                            // subtraction returns the whole shift as a single gap.
                            if (pr_c.Count() > 0)
                            {
                                prujezdy_cas.AddAll(pr_c.ToList());
                            }

                            TimePeriodSubtractor<TimeRange> tp_subtractor = new TimePeriodSubtractor<TimeRange>();

                            foreach (var ee in tp_subtractor.SubtractPeriods(dilci_intervaly_smeny, prujezdy_cas))
                            {
                                // Each gap becomes a generated ODPRAC_DOBA record with the
                                // configured code, the departure end code and the employee's
                                // `Prac_str`. The record is assigned to the shift's day.
                                IntervaloveD4 i = new IntervaloveD4()
                                {
                                    KodStart = AutGenerovaniOdpracDobySettings.Kod.Value,
                                    KodKonec = Globals.DchKody.KodOdchod,
                                    Generovano = true,
                                    Interval = new TimeRange(ee),
                                    PracStr = Zamestnanec.PracPom.Prac_str,
                                    TypZaznamu = TypDchZaznamu.ODPRAC_DOBA,
                                    DenPrislSmeny = aa.DenPrisl
                                };

                                // The candidate is consolidated together with the day's existing
                                // records. Break generation therefore sees the day as it would
                                // look after the record is added.
                                List<IntervaloveD4> xdat = new List<IntervaloveD4>();
                                xdat.AddRange(this.Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl).ToList());
                                xdat.Add(i);
                                var preruseni = FunkceD4.KonsolidacePruchodu(xdat);

                                if (preruseni.Count > 0)
                                {
                                    // `start` and `end` span from the first to the last
                                    // consolidated interval. That span is the test interval for
                                    // the shift-day assignment check below.
                                    DateTime start = preruseni[0].Interval.Start;
                                    DateTime end = preruseni[preruseni.Count - 1].Interval.End;

                                    PrestavkyGenerovaniD4 p = new PrestavkyGenerovaniD4(PrestavkySettings, xdat,
                                        preruseni);

                                    List<IntervalSPrestavkami> pr = p.Generuj();

                                    if (pr.Count > 0)
                                    {
                                        // When any generated interval carries breaks, those
                                        // intervals are kept in `_int_s_prestavkama`. The
                                        // generated record's end moves later by the total break
                                        // minutes, so a 30-minute break turns a 10:00–14:00 gap
                                        // into 10:00–14:30.
                                        if (pr.Where(cc => cc.Prestavky.Count > 0).Count() > 0)
                                        {
                                            _int_s_prestavkama.AddRange(pr);
                                            i.Interval.End = i.Interval.End.AddMinutes(pr.Where(cc => cc.Prestavky
                                                .Count > 0).Sum(cc => cc.Prestavky.Duration.TotalMinutes));
                                        }
                                    }

                                    IntervalSPrirazenim xtest =
                                        new IntervalSPrirazenim() {Interval = new TimeRange(start, end, false)};
                                    // The record is adjusted by `_vyk_cele_smeny_uprava` and added
                                    // to `Data` only if `_prirazeniSmenyDni` accepts the span.
                                    // Otherwise the candidate is dropped.
                                    if (_prirazeniSmenyDni(xtest))
                                    {
                                        _vyk_cele_smeny_uprava(i);
                                        this.Data.Add(i);
                                    }
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Loads the employee's absences for the configured codes, and only when absence processing
        /// is on and loading starts no later than `DatDo`. Each absence kept becomes ABSENCE
        /// records wherever its time range meets a shift interval.
        /// </summary>
        private void _doplnitAbsence()
        {
            if (AbsenceSettings.Zpracovat)
            {
                if (AbsenceSettings.NacitatOd <= DatDo)
                {
                    PRISL_SMENY_TYP typ = ParametryDochazky.PRISL_SMENY;

                    // Keeps only absences of the current employment (`CisloPom`) whose
                    // `Zpet_propl` is empty or differs from "s".
                    absence.GetAbsence(new List<decimal>() {OsCislo}, AbsenceSettings.KodyAbs,
                            DatOd, DatDo)
                        .Where(aa =>
                            aa.Cislo_pom == CisloPom && (string.IsNullOrEmpty(aa.Zpet_propl) || aa.Zpet_propl != "s"))
                        .ToList().ForEach(aa =>
                        {
                            // Maps the absence's payroll code to an attendance code through
                            // `MzdKod1` → `Vyr_kod`. When no code matches, 0 is used.
                            var kod = DchKody.FirstOrDefault(x1 => x1.MzdKod1 == aa.Kod)?.Vyr_kod ?? 0;

                            DateTime od = aa.Dat_od.Value;

                            // The absence is clipped to `DatOd`..`DatDo`. An open-ended absence
                            // (no `Dat_do`) runs to `DatDo.PosledniDen()` before that clip.
                            if (od < DatOd) od = DatOd;

                            DateTime do_ = aa.Dat_do.HasValue ? aa.Dat_do.Value : DatDo.PosledniDen();

                            if (do_ > DatDo) do_ = DatDo;

                            SmenaPlanovana sm = null;

                            // With a shift on the first day, the start moves to the shift start. A
                            // positive `Hodiny` pushes it later by that many hours, leaving the
                            // first part of the shift uncovered.
                            sm = GetSmenu(od, true);
                            if (sm != null)
                            {
                                od = sm.Interval.Start;
                                if (sm != null)
                                    if (aa.Hodiny > 0)
                                        od = sm.Interval.Start.AddHours((double) aa.Hodiny.Value);
                            }

                            // With a shift on the last day, the end becomes the shift end, pulled
                            // earlier by `Hodiny_posl` hours when that value is positive.
                            sm = GetSmenu(do_, true);
                            if (sm != null)
                            {
                                if (aa.Hodiny_posl > 0)
                                    do_ = sm.Interval.End.AddHours((double) aa.Hodiny_posl.Value * -1);
                                else
                                    do_ = sm.Interval.End;
                            }

                            // Collects the intervals of every shift whose day lies within both the
                            // report period and the absence's dates. Despite the variable name,
                            // holiday shifts are not singled out here.
                            List<TimeRange> svatky = Smeny.Where(sx => sx.DenPrisl >= DatOd && sx.DenPrisl <= DatDo
                                                                       && sx.DenPrisl >= od.Date && sx.DenPrisl <=
                                                                       do_.Date)
                                .Select(sx => sx.Interval).ToList();


                            TimePeriodCollection intervalLimit = new TimePeriodCollection();
                            intervalLimit.AddAll(new TimePeriodCollection(new TimePeriodCollection(
                                new TimePeriodCollection(new List<TimeRange>() {new TimeRange(od, do_, false)}))));
                            intervalLimit.AddAll(svatky);

                            TimePeriodIntersector<TimeRange> tp_sub = new TimePeriodIntersector<TimeRange>();
                            // Intersecting the absence range together with the shift intervals
                            // yields the periods where these collected intervals overlap. For
                            // example, absence 06:00–22:00 against shift 06:00–14:00 gives
                            // 06:00–14:00.
                            ITimePeriodCollection intersec = tp_sub.IntersectPeriods(intervalLimit);

                            if (intersec != null)
                            {
                                // Only when the intersection lies inside the report period are
                                // existing "gho" entries cleared. The database delete happens only
                                // when not ReadOnly, but the in-memory passages and times marked
                                // "gho" inside the span are always removed.
                                if (intersec.Start >= DatOd && intersec.End <= DatDo.PosledniMinuta())
                                {
                                    if (!ReadOnly)
                                    {
                                        Dch_Casy.DbDeleteHO(OsCislo, CisloPom, intersec.Start, intersec.End);
                                    }
                                    _rawPruchody.RemoveAll(bb => bb.CPole1 == "gho" && bb.Interval.Start >= intersec.Start
                                        && bb.Interval.End <= intersec.End);
                                    _ist_casy.RemoveAll(bb => bb.C_pole1 == "gho" && bb.Cas >= intersec.Start &&
                                        bb.Cas <= intersec.End);
                                }
                            }


                            // One ABSENCE record per intersected period. `BezPrestavekIntervaly`
                            // holds the same period, and `Prac_str` is looked up at
                            // `xitem.Start.PrvniDen()`.
                            foreach (var xitem in intersec)
                            {
                                IntervaloveD4 delta3 = new IntervaloveD4();
                                delta3.Generovano = true;
                                delta3.KodStart = kod;
                                delta3.KodKonec = Globals.DchKody.KodOdchod;

                                delta3.Interval = new TimeRange(xitem.Start, xitem.End, false);
                                delta3.PracStr = Prac_pom.Get_prac_str(OsCislo, CisloPom, xitem.Start.PrvniDen());

                                delta3.TypZaznamu = TypDchZaznamu.ABSENCE;
                                delta3.BezPrestavekIntervaly.Add(xitem);

                                // The shift day follows the PRISL_SMENY parameter: start date or
                                // end date. Any other value leaves `DenPrislSmeny` unset.
                                if (typ == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
                                    delta3.DenPrislSmeny = xitem.Start.Date;
                                else if (typ == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                                    delta3.DenPrislSmeny = xitem.End.Date;

                                this.Data.Add(delta3);
                                _vyk_cele_smeny_uprava(delta3);
                            }
                        });
                }
            }
        }

        /// <summary>
        /// For each holiday shift not fully covered by worked or absence time, adds
        /// holiday-compensation ABSENCE records for the uncovered part. Without a configured code
        /// it throws before touching any shift.
        /// </summary>
        private void _doplnitNahraduZaSvatek()
        {
            if (AutSvatek.Aplikovat)
            {
                PRISL_SMENY_TYP typ = ParametryDochazky.PRISL_SMENY;

                if (!AutSvatek.Kod.HasValue) throw new Exception("Nelze automaticky doplnit svátek, není nastaven kód náhrady za svátek");
                Smeny.FindAll(aa => aa.Svatek == true).ForEach(aa =>
                {
                    // `ppl` is the day's worked plus absence minutes across all records assigned
                    // to that holiday.
                    TimeSpan ppl = TimeSpan.FromMinutes(this.Data
                        .FindAll(bb => bb.DenPrislSmeny == aa.DenPrisl).Sum(s =>
                            s.Odpracovano.TotalMinutes + s.Absence.TotalMinutes));

                    TimeRange intvsm = new TimeRange(aa.Interval);

                    // The shift copy is extended by the day's total break minutes, so the breaks
                    // do not shrink the time left to compensate.
                    int prestavka =
                    (int)
                        this.Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl)
                            .Sum(pp => pp.PrestavkyIntervaly.Duration.TotalMinutes);
                    if (prestavka > 0)
                        intvsm.End = intvsm.End.AddMinutes(prestavka);


                    // Compares against the unextended shift duration. A holiday with 480 minutes
                    // already covered adds nothing.
                    if (ppl < aa.Interval.Duration)
                    {
                        TimePeriodCollection intervalLimit = new TimePeriodCollection();
                        var d1 = this.Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl)
                            .Select(xx => xx.OdpracovanoIntervaly);

                        // Each record's worked-interval collection is added to `intervalLimit` as
                        // a single period spanning that collection. This happens only when the
                        // first record's collection is non-empty, and the same rule applies to
                        // absence intervals below.
                        if (d1.Count() > 0)
                        {
                            if (d1.First().Count > 0)
                                intervalLimit.AddAll(d1.ToList());
                        }

                        d1 = this.Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl)
                            .Select(xx => xx.AbsenceIntervaly);

                        if (d1.Count() > 0)
                        {
                            if (d1.First().Count > 0)
                                intervalLimit.AddAll(d1.ToList());
                        }


                        TimePeriodSubtractor<TimeRange> tp_sub = new TimePeriodSubtractor<TimeRange>();
                        TimePeriodCollection all = new TimePeriodCollection();

                        all.Add(intvsm);

                        // Every piece of the extended shift not covered by `intervalLimit` becomes
                        // one generated ABSENCE record with the holiday code. For example, shift
                        // 06:00–14:30 with work 06:00–10:00 yields 10:00–14:30.
                        foreach (var i in tp_sub.SubtractPeriods(all, intervalLimit))
                        {
                            IntervaloveD4 item = new IntervaloveD4();

                            item.Generovano = true;
                            item.KodStart = AutSvatek.Kod.Value;
                            item.KodKonec = Globals.DchKody.KodOdchod;

                            item.Interval = new TimeRange(i.Start, i.End, false);
                            item.PracStr = Prac_pom.Get_prac_str(OsCislo, CisloPom, i.Start.PrvniDen());

                            item.TypZaznamu = TypDchZaznamu.ABSENCE;
                            item.BezPrestavekIntervaly.Add(i);

                            // The shift day is taken from the gap's start or end date per
                            // PRISL_SMENY, as for loaded absences.
                            if (typ == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
                                item.DenPrislSmeny = i.Start.Date;
                            else if (typ == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                                item.DenPrislSmeny = i.End.Date;

                            this.Data.Add(item);
                            _vyk_cele_smeny_uprava(item);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Each helper fills its own list through a ref parameter. The lists are concatenated in a
        /// fixed order, so the output is grouped by helper rather than sorted by time.
        /// </summary>
        public List<DchCistyVykazD4> GetCistyVykaz()
        {
            List<DchCistyVykazD4> cisty_vykaz = new List<DchCistyVykazD4>();

            List<DchCistyVykazD4> pos_dnech_1 = new List<DchCistyVykazD4>();
            List<DchCistyVykazD4> pos_dnech_2 = new List<DchCistyVykazD4>();

            _po_dnech_smenne_pripl(ref pos_dnech_1, ref pos_dnech_2);

            List<DchCistyVykazD4> kody_typu_1 = new List<DchCistyVykazD4>();
            List<DchCistyVykazD4> kody_typu_2 = new List<DchCistyVykazD4>();

            _vykaz_na_kodech(ref kody_typu_1, ref kody_typu_2);

            List<DchCistyVykazD4> prestavky = new List<DchCistyVykazD4>();

            _prestavky(ref prestavky);

            List<DchCistyVykazD4> pohotovosti = new List<DchCistyVykazD4>();

            _pohotovosti(ref pohotovosti);

            List<DchCistyVykazD4> smeny_do = new List<DchCistyVykazD4>();

            _odprac_smena(ref smeny_do);

            List<DchCistyVykazD4> prilp_s = new List<DchCistyVykazD4>();

            _pripl_so(ref prilp_s);

            List<DchCistyVykazD4> prilp_n = new List<DchCistyVykazD4>();

            _pripl_ne(ref prilp_n);

            cisty_vykaz.AddRange(pos_dnech_1);
            cisty_vykaz.AddRange(pos_dnech_2);
            cisty_vykaz.AddRange(kody_typu_1);
            cisty_vykaz.AddRange(kody_typu_2);
            cisty_vykaz.AddRange(prestavky);
            cisty_vykaz.AddRange(pohotovosti);
            cisty_vykaz.AddRange(smeny_do);
            cisty_vykaz.AddRange(prilp_s);
            cisty_vykaz.AddRange(prilp_n);

            // Every entry is stamped with `OsCislo` and `CisloPom` here, after all helpers have
            // run.
            cisty_vykaz.ForEach(aa =>
            {
                aa.OsCislo = OsCislo;
                aa.CisloPom = CisloPom;
            });

            return cisty_vykaz;
        }

        /// <summary>
        /// Emits one psobota entry per worked interval of records with positive worked time whose
        /// shift day is a Saturday within `_od`..`_do`. Nothing is emitted without entitlement
        /// (`Narok`).
        /// </summary>
        private void _pripl_so(ref List<DchCistyVykazD4> pripl_so)
        {
            if (this.PriplatekSobotaSettings.Narok)
            {
                // A null `DenPrislSmeny` makes the lifted `<=` comparison false. The `&&` then
                // stops before `.Value` is read, so such records are skipped.
                List<IntervaloveD4> so =
                    this.Data.Where(aa => aa.Odpracovano > TimeSpan.FromSeconds(0)
                                          && aa.DenPrislSmeny <= this._do && aa.DenPrislSmeny >= this._od
                                          && aa.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Saturday).ToList();

                foreach (var pp in so)
                {
                    foreach (var ii in pp.OdpracovanoIntervaly)
                    {
                        pripl_so.Add(new DchCistyVykazD4(pp, new TimeRange(ii.Start, ii.End, false),
                            DchCistyVykazTyp.psobota));
                    }
                }
            }
        }

        /// <summary>
        /// Sunday counterpart of `_pripl_so`: the same filter with `DayOfWeek.Sunday`, producing
        /// pnedele entries per worked interval.
        /// </summary>
        private void _pripl_ne(ref List<DchCistyVykazD4> pripl_ne)
        {
            if (this.PriplatekNedeleSettings.Narok)
            {
                List<IntervaloveD4> so =
                    this.Data.Where(aa => aa.Odpracovano > TimeSpan.FromSeconds(0)
                                          && aa.DenPrislSmeny <= this._do && aa.DenPrislSmeny >= this._od
                                          && aa.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Sunday).ToList();

                foreach (var pp in so)
                {
                    foreach (var ii in pp.OdpracovanoIntervaly)
                    {
                        pripl_ne.Add(new DchCistyVykazD4(pp, new TimeRange(ii.Start, ii.End, false),
                            DchCistyVykazTyp.pnedele));
                    }
                }
            }
        }
    }
}
