/*
 * Turns the employee's primary and secondary attendance records into typed report entries
 * (DchCistyVykazD4), one list per category such as afternoon, night, worked, absence, breaks,
 * interruptions, on-call, compensatory leave and holiday. It also rewrites DataPrimarni by cutting
 * absences, compensatory leave and business trips into pieces that fit the shift intervals,
 * keeping _cele_vyk_smeny in step and regenerating _int_s_prestavkama. It builds the display rows
 * of one calendar day's passes with error flags. The collectors read DataPrimarni as it stands
 * when called, so their output depends on whether the splitting has already run. Most collectors
 * limit records to shift days between _od and _do inclusive.
 */
using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Linq;
using static AlriDor.Dochazka.Dch_Casy;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Keeps every period of vyk that overlaps the shift interval, in the collection's own
        /// order; the result is an empty list when nothing overlaps.
        /// </summary>
        private List<ITimePeriod> findOverlapsAllSmenu(SmenaPlanovana sm, TimePeriodCollection vyk)
        {
            List<ITimePeriod> r = new List<ITimePeriod>();
            foreach (ITimePeriod item in vyk)
            {
                if (sm.Interval.OverlapsWith(item)) r.Add(item);
            }
            return r;
        }

        private List<DchCistyVykazD4> _priplSvatekCistyVykaz()
        {
            List<DchCistyVykazD4> lsig = new List<DchCistyVykazD4>();
            // Returns an empty list when the employee has no holiday-work entitlement, no holiday
            // bonus code is configured, or there are no holidays.
            if (Zamestnanec.ParametryDochazky.NarokNaPriplZaPraciVeSvatek == NarokZaPraciVeSvatek.Nic || PriplatekSvatekSettings.KodPriplatkuSvatek.HasValue == false || Svatky.Count() == 0) return lsig;

            // Each holiday interval of each primary record becomes its own psvatek entry; records
            // are not limited to the _od.._do range here.
            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => aa.SvatekIntervaly.Count > 0).Select(aa => aa))
            {
                foreach (ITimePeriod tp in d4.SvatekIntervaly)
                {
                    lsig.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.psvatek));
                }
            }
            return lsig;
        }

        /// <summary>
        /// Checks whether the weekday digit of datum occurs in cislaDnu, e.g. "135" with a day
        /// numbered 3 gives true. A null or empty cislaDnu means the bonus applies on every day.
        /// </summary>
        bool _narokNaPriplPodleDne(string cislaDnu, DateTime datum)
        {
            if (!string.IsNullOrEmpty(cislaDnu))
            {
                return cislaDnu.Contains(datum.CisloDneVTydnu().ToString());
            }
            return true;
        }

        /// <summary>
        /// Both ref lists are always replaced by new lists, so whatever the caller passed in is
        /// discarded. A category stays empty when its bonus code is not above zero.
        /// </summary>
        private void _po_dnech_smenne_pripl(ref List<DchCistyVykazD4> odpoledni, ref List<DchCistyVykazD4> nocni)
        {
            odpoledni = new List<DchCistyVykazD4>();
            nocni = new List<DchCistyVykazD4>();

            if (_smenne_pripl_settings.KodPriplatkuOdpoledni > 0)
            {
                // Only records with a positive afternoon duration whose shift day lies in _od.._do
                // are used; each of their afternoon intervals becomes one entry.
                foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.Odpoledni > default(TimeSpan) &&
                                            aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od )))
                {
                    foreach (ITimePeriod tp in d4.OdpoledniIntervaly)
                    {
                        odpoledni.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.podpoledni));
                    }
                }

            }

            if (_smenne_pripl_settings.KodPriplatkuNocni > 0)
            {
                // Same selection as for afternoons, using the night duration and the night
                // intervals.
                foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.Nocni > default(TimeSpan) &&
                                                aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)))
                {
                    foreach (ITimePeriod tp in d4.NocniIntervaly)
                    {
                        nocni.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.pnocni));
                    }
                }

            }
        }

        /// <summary>
        /// Fills worked and absence entries in two independent passes. A record can contribute to
        /// both lists if it has positive durations of both kinds.
        /// </summary>
        private void _vykaz_na_kodech(ref List<DchCistyVykazD4> absence, ref List<DchCistyVykazD4> odprac)
        {
            absence = new List<DchCistyVykazD4>();
            odprac = new List<DchCistyVykazD4>();

            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.Odpracovano > default(TimeSpan) &&
                                            aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)))
            {
                foreach (ITimePeriod tp in d4.OdpracovanoIntervaly)
                {
                    odprac.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.odpracovano));
                }
            }

            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.Absence > default(TimeSpan) &&
                                            aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)))
            {
                foreach (ITimePeriod tp in d4.AbsenceIntervaly)
                {
                    absence.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.absence));
                }
            }
        }

        /// <summary>
        /// Each break interval of a record in range with a positive break total becomes one
        /// prestavka entry.
        /// </summary>
        private void _prestavky(ref List<DchCistyVykazD4> prestavky)
        {
            prestavky = new List<DchCistyVykazD4>();

            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.Prestavky > default(TimeSpan) &&
                                            aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)))
            {
                foreach (ITimePeriod tp in d4.PrestavkyIntervaly)
                {
                    prestavky.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.prestavka));
                }
            }
        }

        private void _preruseni(ref List<DchCistyVykazD4> preruseni)
        {
            preruseni = new List<DchCistyVykazD4>();

            // Selection goes by record type rather than by a duration, and the entries come from
            // the no-break intervals of each interruption record.
            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.TypZaznamu == TypDchZaznamu.PRERUSENI_PRACE &&
                                            aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)).ToList())
            {
                foreach (ITimePeriod tp in d4.BezPrestavekIntervaly)
                {
                    preruseni.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.preruseniPrace));
                }
            }
        }

        private void _pohotovosti(ref List<DchCistyVykazD4> pohotovosti)
        {
            pohotovosti = new List<DchCistyVykazD4>();

            // A record counts as on-call when its start code equals the Vyr_kod of any code whose
            // Ident, Ident2 or Ident3 is 234. No _od/_do filter is applied, and the entry keeps
            // the record's start code in Kod.
            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => DchKody.Where(bb => bb.Ident == 234 || bb.Ident2 == 234 || bb.Ident3 == 234).ToList()
                                            .FindIndex(cc => cc.Vyr_kod == aa.KodStart) > -1))
            {
                foreach (ITimePeriod tp in d4.BezPrestavekIntervaly)
                {
                    DchCistyVykazD4 cv = new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.pohotovost);
                    cv.Kod = d4.KodStart;
                    pohotovosti.Add(cv);
                }
            }
        }

        /// <summary>
        /// Ordinary compensatory leave always goes in; ordered leave is added only when
        /// NarizenePrescasyRozsirene is set. Both land in the same list with the same nahradniVolno
        /// type.
        /// </summary>
        private void _nahradni_volna(ref List<DchCistyVykazD4> nahradniVolna)
        {
            nahradniVolna = new List<DchCistyVykazD4>();

            foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.NahradniVolno > default(TimeSpan) &&
                                            aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)))
            {
                foreach (ITimePeriod tp in d4.NahradniVolnoIntervaly)
                {
                    nahradniVolna.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.nahradniVolno));
                }
            }

            if (NarizenePrescasyRozsirene)
            {
                foreach (IntervaloveD4 d4 in DataPrimarni.Where(aa => (aa.NahradniVolnoNarizeny > default(TimeSpan) &&
                                                aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)))
                {
                    foreach (ITimePeriod tp in d4.NahradniVolnoNarizenyIntervaly)
                    {
                        nahradniVolna.Add(new DchCistyVykazD4(d4, new TimeRange(tp.Start, tp.End, false), DchCistyVykazTyp.nahradniVolno));
                    }
                }
            }
        }

        private void _sekundarniData(ref List<DchCistyVykazD4> sekundarniData)
        {
            sekundarniData = new List<DchCistyVykazD4>();
            // Null or empty secondary data yields an empty list; otherwise each record in range
            // becomes one nespecifikovano entry covering its whole Interval.
            if (DataSekundarni == null || DataSekundarni.Count == 0) return;

            foreach (IntervaloveD4 d4 in DataSekundarni.Where(aa => (aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)).ToList())
            {
                sekundarniData.Add(new DchCistyVykazD4(d4, d4.Interval, DchCistyVykazTyp.nespecifikovano));
            }
        }

        // uprava DataPrimarni
        private void _rozdelitAbsenceSluzCestyPodleSmen()
        {
            // Sorting first means the loop below walks records in shift-day order. Split pieces
            // are appended at the end and stay beyond the loop bound.
            DataPrimarni = DataPrimarni.OrderBy(aa => aa.DenPrislSmeny).ToList();
            PRISL_SMENY_TYP pstyp = ParametryDochazky.PRISL_SMENY;
            TimePeriodIntersector<TimeRange> ti = new TimePeriodIntersector<TimeRange>();
            TimePeriodCollection timePeriodsSmeny = new TimePeriodCollection();
            // All shift intervals form the default cutting template that records are intersected
            // with.
            timePeriodsSmeny.AddAll(from aa in Smeny select aa.Interval);
            // i starts as the original count and is lowered on each removal, so pieces appended
            // behind it are never processed again. Lowering j after a removal makes the next step
            // land on the element that slid into slot j.
            for (int i = DataPrimarni.Count, j = 0; j < i; j++)
            {
                IntervaloveD4 intD4 = DataPrimarni[j];
                // Only non-generated absences, compensatory leave (ordinary and ordered) and,
                // outside Eltavel, the business trip code are split by shifts; all other records
                // pass through unchanged.
                if ((intD4.TypZaznamu == TypDchZaznamu.ABSENCE && !intD4.Generovano)
                    || (intD4.TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO ||
                        intD4.TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO_NARIZENY ||
                        (!IsEltavel && intD4.KodStart == _kod_slc)))
                {
                    TimePeriodCollection periodyProRozsek = new TimePeriodCollection();

                    // kod bez prestavek
                    DchKod kod = DchKody.FirstOrDefault(aa => aa.Vyr_kod == intD4.KodStart);
                    // For codes flagged GenPrest, the no-break intervals are merged into one range
                    // from the first start to the last end, so internal breaks do not cut extra
                    // pieces. A record with no such intervals adds nothing.
                    if (kod?.GenPrest == true)
                    {
                        if (intD4.BezPrestavekIntervaly.Count > 0)
                            periodyProRozsek.Add(new TimeRange(intD4.BezPrestavekIntervaly.Start, intD4.BezPrestavekIntervaly.End,false));
                    }
                    else
                    {
                        periodyProRozsek.AddAll(intD4.BezPrestavekIntervaly);
                    }

                    // PPD
                    if (PPDSettings.Enabled && PPDSettings.Kody.Contains(intD4.KodStart))
                    {
                        // PPD codes are cut by the PPD intervals instead of the shifts.
                        periodyProRozsek.AddAll(from aa in PPDSettings.PPDIntervaly select aa.Interval);
                    }
                    else
                        periodyProRozsek.AddAll(timePeriodsSmeny);

                    // Because && binds tighter than ||, the test reads (business-trip record, or
                    // code not trimmed by the half-day/whole-day settings) and not
                    // (KonecVykazuSluzCesty is "p" with the code listed in SluzcestyUsekyKody).
                    // Business-trip records short-circuit past the Zpusob lookups.
                    if (((!(intD4.TypZaznamu == TypDchZaznamu.ABSENCE && !intD4.Generovano) &&
                        !(intD4.TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO ||
                         intD4.TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO_NARIZENY)) ||
                    ((!(DchKody.FirstOrDefault(aa => aa.Vyr_kod == intD4.KodStart).Zpusob == "p")) ||
                          !AbsenceOrezavaniSettings.OrezavatPulDny) &&
                          ((!(DchKody.FirstOrDefault(aa => aa.Vyr_kod == intD4.KodStart).Zpusob == "c")) ||
                          !AbsenceOrezavaniSettings.OrezavatCeleDny)) &&
                             !(Parametry.ParametrCti("KonecVykazuSluzCesty") == "p" &&
                                 SluzcestyUsekyKody.FindIndex(cc => cc.Item2 == intD4.KodStart) > -1))
                    {
                         
                        // cas v kalendarni smene
                        ITimePeriodCollection vyk = ti.IntersectPeriods(periodyProRozsek, true);
                        // A non-empty intersection replaces the record with one new record per
                        // intersected piece.
                        if (vyk.Count > 0)
                        {
                            IntervaloveD4 intD4PuvChyb = DataPrimarni.GetRange(j, 1)[0];
                            DataPrimarni.RemoveAt(j);
                            j--;
                            i--;
                            for (int k = 0; k < vyk.Count; k++)
                            {
                                ITimePeriod periodOk = vyk[k];
                                IntervaloveD4 d2 = new IntervaloveD4();
                                d2.KodStart = intD4PuvChyb.KodStart;
                                // Every piece except the last ends with the code whose Ident is 3,
                                // and the last keeps the original end code. With three pieces,
                                // pieces 0 and 1 get the Ident-3 code and piece 2 gets KodKonec.
                                if (k < vyk.Count - 1)
                                {
                                    d2.KodKonec = DchKody.Find(aa => aa.Ident == 3).Vyr_kod;
                                }
                                else
                                {
                                    d2.KodKonec = intD4PuvChyb.KodKonec;
                                }
                                d2.Interval = new TimeRange(periodOk.Start, periodOk.End,false);
                                d2.IdPozadavku = intD4PuvChyb.IdPozadavku;
                                d2.CPole1 = intD4PuvChyb.CPole1;
                                d2.CPole2 = intD4PuvChyb.CPole2;
                                // The piece starts with empty night, afternoon and break data; its
                                // only no-break interval is the piece itself.
                                d2.NocniIntervaly = new TimePeriodCollection();
                                d2.OdpoledniIntervaly = new TimePeriodCollection();
                                d2.PracStr = intD4PuvChyb.PracStr;
                                d2.TypZaznamu = intD4PuvChyb.TypZaznamu;
                                d2.BezPrestavekIntervaly = new TimePeriodCollection();
                                d2.BezPrestavekIntervaly.Add(periodOk);
                                d2.PrestavkyIntervaly = new TimePeriodCollection();
                                // The shift day comes from the piece's start or end date according
                                // to the setting. For any other setting it is not assigned here.
                                if (pstyp == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
                                {
                                    d2.DenPrislSmeny = periodOk.Start.Date;
                                }
                                else if (pstyp == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                                {
                                    d2.DenPrislSmeny = periodOk.End.Date;
                                }
                                // The piece is kept only if a shift exists on its day that is not
                                // a holiday, or if the code is a sickness or OCR code. The
                                // whole-shift list is updated either way.
                                if (Smeny.FindIndex(aa => (
                                    (aa.DenPrisl == d2.DenPrislSmeny) &&
                                    (aa.Svatek == false || ParDoch.IsKodNemoc(intD4.KodStart) || ParDoch.IsKodOCR(intD4.KodStart))
                                )) > -1)
                                {
                                    DataPrimarni.Add(d2);
                                }
                                _vyk_cele_smeny_uprava(d2);
                            }
                        }
                        else
                        {
                            // With no overlap and PPD enabled, only PPD-coded records are dropped.
                            // Without PPD, only non-generated absences are dropped, and other
                            // records stay unchanged.
                            if (PPDSettings.Enabled)
                            {
                                if (PPDSettings.Kody.Contains(intD4.KodStart))
                                {
                                    DataPrimarni.RemoveAt(j);
                                    j--;
                                    i--;
                                }
                            }
                            else if (intD4.TypZaznamu == TypDchZaznamu.ABSENCE && !intD4.Generovano)
                            {
                                DataPrimarni.RemoveAt(j);
                                j--;
                                i--;
                            }
                        }
                    }
                }
            }

            // Breaks are regenerated from the rewritten DataPrimarni, so they match the new
            // pieces.
            _int_s_prestavkama = _generujPrestavky();
        }

        private void _vyk_cele_smeny_uprava(IntervaloveD4 d2)
        {
            // First removes one whole-shift entry that crosses midnight and fully contains the
            // piece. The piece then either opens a new entry for its shift day, or is consolidated
            // with the existing entry for that day through KonsolidacePruchodu, with the results
            // appended.
            int iliCS = _cele_vyk_smeny.FindIndex(aa => (aa.Interval.Start.Date != aa.Interval.End.Date &&
                                                           aa.Interval.Start <= d2.Interval.Start &&
                                                           aa.Interval.End >= d2.Interval.End));
            if (iliCS > -1) _cele_vyk_smeny.RemoveAt(iliCS);
            int ilicast = _cele_vyk_smeny.FindIndex(aa => (aa.DenPrislSmeny == d2.DenPrislSmeny));
            if (ilicast < 0)
            {
                _cele_vyk_smeny.Add(new IntervalSPrirazenim { DenPrislSmeny = d2.DenPrislSmeny, Interval = d2.Interval });
            }
            else
            {
                List<IntervaloveD4> ils = new List<IntervaloveD4> { d2 };
                IntervaloveD4 d4 = new IntervaloveD4
                {
                    DenPrislSmeny = d2.DenPrislSmeny,
                    Interval = (TimeRange)_cele_vyk_smeny[ilicast].Interval
                };
                ils.Add(d4);
                List<IntervalSPrirazenim> lsc = FunkceD4.KonsolidacePruchodu(ils);
                _cele_vyk_smeny.AddRange(lsc);
            }
        }

        /// <summary>
        /// Builds one display row per pass of the calendar day, from midnight up to the next
        /// midnight exclusive, skipping code 9999 with operation "0". Rows follow the order of
        /// _ist_casy. Oznaceno is copied from the day summary and is false when that day is absent.
        /// </summary>
        public List<PruchodZobrazeniD4> IntervalyPodleKalDne(DateTime adDen)
        {
            List<PruchodZobrazeniD4> lsIntervaly = new List<PruchodZobrazeniD4>();

            bool oznac = DataPoDnech.Dny.FirstOrDefault(aa => aa.DatumPrislSmeny == adDen)?.Oznaceno ?? false;
            foreach (Dch_Casy.Str_Dch_Casy p in _ist_casy.Where(aa => !(aa.Kod == 9999 && aa.Operace == "0") &&
                                aa.Cas.Date >= adDen.Date && aa.Cas.Date < adDen.AddDays(1).Date))
            {
                lsIntervaly.Add(new PruchodZobrazeniD4 { Cas = p.Cas, Id = p.Id, Kod = p.Kod, Operace = p.Operace, IsWf = p.IdPozadavku != null, Oznaceno = oznac, Poznamka = p.Poznamka
                    , PrestavkaRucniUrceniUPruchodu = _prestavka_rucni_to_enum(p.PrestavkaRucniUrceniUPruchodu)
                    , HrPruchodyId = p.HrPruchodyId, HrPruchodyCas = p.HrPruchodyCas });
            }
            // Marks the second of two neighbouring rows with the same code. With codes 1, 2, 2,
            // only the third row is flagged.
            for (int i = 1; i < lsIntervaly.Count; i++)
            {
                if (lsIntervaly[i].Kod == lsIntervaly[i - 1].Kod)
                {
                    lsIntervaly[i].TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.DvaStejnePruchodyPoSobe;
                }
            }

            var den = DataPoDnech.Dny.FirstOrDefault(aa => aa.DatumPrislSmeny == adDen);
            // Worked plus absence time over 12 hours flags the day, and over 20 hours a stronger
            // flag is used. For example, 9h plus 4h gives the 12-hour flag, and 15h plus 6h gives
            // the 20-hour one.
            if (den != null && den.OdpracTS + den.AbsenceTS > TimeSpan.FromHours(12))
            {
                var anotherError = PruchodZobrazeniD4.PruchodD4TypChyby.VykazanoViceNez12Hodin;
                if (den.OdpracTS + den.AbsenceTS > TimeSpan.FromHours(20))
                    anotherError = PruchodZobrazeniD4.PruchodD4TypChyby.VykazanoViceNez20Hodin;

                // The flag goes on the first row and replaces any flag set there above. A day
                // without rows under end-of-shift assignment has its flag moved back to an earlier
                // day.
                if (lsIntervaly.Count > 0)
                    lsIntervaly[0].TypChyby = anotherError;
                else if (PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                {
                    // try find last of previous day
                    int dayback = -1;
                    while (true)
                    {
                        var lddny = adDen.AddDays(dayback);
                        // The backward search stops before DatOd.
                        if (lddny < DatOd)
                            break;

                        if (_po_dnech.Dny.Find(aa => aa.DatumPrislSmeny == lddny).Pruchody.Count > 0)
                        {
                            var zobraz = _po_dnech.Dny.Find(aa => aa.DatumPrislSmeny == lddny).Pruchody.Last();
                            // A last pass without a time does not take the flag; the search moves
                            // on to the previous day.
                            if (zobraz.Cas != null)
                            {
                                zobraz.TypChyby = anotherError;
                                break;
                            }
                        }
                        dayback--;
                    }
                }
            }


            // Only for Eltavel on a pure terminal calendar, a final departure is compared with
            // the last terminal pass.
            if (IsEltavel && Zamestnanec.PracPom.Typ_kal == (int)NahledKalendarnich.Ryze_terminal)
            {
                var lastRow = lsIntervaly.LastOrDefault();
                // Only a final departure (code 2) is checked. The last terminal pass with a time
                // has its seconds cut off and is compared with it; for example, a terminal pass at
                // 16:05:40 becomes 16:05:00 and flags a departure shown at 16:03 but not one at
                // 16:05.
                if (lastRow != null && lastRow.Kod == 2) // pouze odchody
                {
                    var lastTerminalTemp = _pruchodyTerminal.LastOrDefault(aa => aa.Cas.HasValue);
                    if (lastTerminalTemp!= null && 
                        lastTerminalTemp.Cas.HasValue && 
                        ((lastTerminalTemp.Cas.Value.AddSeconds(-lastTerminalTemp.Cas.Value.Second)) > lastRow.Cas) )
                        lastRow.TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.NeodpovidaHrubaDochazka;

                }
            }

            return lsIntervaly;
        }
    }
}
