/*
 * Prepares and fills the attendance data of one employee relationship for the period DatOd–DatDo,
 * then assembles the clean report from it. A pending edit, delete or insert from ValidadovanaData
 * is applied to the raw time list _ist_casy. Generated records are added to the shared
 * DataPrimarni list: worked time that fills uncovered parts of ordinary shifts, absences loaded
 * from the absence source, and holiday compensation for unworked parts of holiday shifts. Every
 * generated record is passed to _vyk_cele_smeny_uprava right after it is added. GetCistyVykaz
 * builds each report section with its own helper and concatenates them into one list tagged with
 * OsCislo and CisloPom.
 */
#region MyRegion

using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        #region interface members

        #region private methods

        //obstarava zpracování provedenýćh úprav týkajících se obdobíúpravy nebo odstraňování zázamů
        //upravuje se jen kolekce s časezmi a nikoliv výstupní kolekce
        private void _upravaProValidaci()
        {

            // Everything below runs only when ValidadovanaData is set and differs from a freshly
            // built empty ValidationDataD4; otherwise _ist_casy is left untouched.
            if (ValidadovanaData != null && ValidadovanaData != new ValidationDataD4
            {
            })
            {
                // "E" replaces the time and code of an existing record, "D" removes one and "I"
                // adds up to two new ones; any other value does nothing.
                if (ValidadovanaData.typ == "E")
                {
                    if (!ValidadovanaData.id.HasValue)
                    {
                        throw new Exception("Pro valicaci typu editace musí mít vlastnost id vyplněnu hodnotu");
                    }

                    // An id with no matching record changes nothing and raises no error; the id
                    // check above only rejects a missing id.
                    int index = _ist_casy.FindIndex(aa => aa.Id == ValidadovanaData.id.Value);
                    if (index > -1)
                    {
                        // The element is read out, changed and written back at the same index,
                        // because a change made to a value-type copy alone would not reach the
                        // list; Editace_DatumCas and Editace_Kod must both have values or .Value
                        // throws.
                        Dch_Casy.Str_Dch_Casy cas = _ist_casy[index];
                        cas.Cas = ValidadovanaData.Editace_DatumCas.Value;
                        cas.Kod = ValidadovanaData.Editace_Kod.Value;
                        _ist_casy[index] = cas;
                    }
                }
                else if (ValidadovanaData.typ == "D")
                {
                    if (!ValidadovanaData.id.HasValue)
                    {
                        throw new Exception("Pro valicaci typu mazání musí mít vlastnost id vyplněnu hodnotu");
                    }

                    int index = _ist_casy.FindIndex(aa => aa.Id == ValidadovanaData.id.Value);
                    if (index > -1)
                    {
                        _ist_casy.RemoveAt(index);
                    }
                }
                else if (ValidadovanaData.typ == "I")
                {
                    // The start and end punches are inserted independently; each is added only
                    // when both its code and its time are filled, so an insert may add one, two or
                    // no records.
                    if (ValidadovanaData.Insert_KodStart.HasValue)
                    {
                        if (ValidadovanaData.Insert_DatumCasOd.HasValue)
                        {
                            Dch_Casy.Str_Dch_Casy cas = default;
                            cas.Os_cislo = ValidadovanaData.os_cislo;
                            cas.Cislo_pom = ValidadovanaData.cislo_pom;
                            cas.Kod = ValidadovanaData.Insert_KodStart.Value;
                            cas.Cas = ValidadovanaData.Insert_DatumCasOd.Value;
                            cas.Prac_str = Zamestnanec.PracPom.Prac_str;
                            // The terminal is taken from the first DchKody entry whose production
                            // code equals the punch code; when that entry's ExtTerminal is null,
                            // "1" is used.
                            cas.ExtTerminal = DchKody.FirstOrDefault(aa => aa.Vyr_kod == cas.Kod).ExtTerminal ?? "1";
                            _ist_casy.Add(cas);
                        }
                    }

                    // Mirror of the start branch for the closing punch, so an insert with both
                    // parts filled adds two records whose times come from Insert_DatumCasOd and
                    // Insert_DatumCasDo.
                    if (ValidadovanaData.Insert_KodKonec.HasValue)
                    {
                        if (ValidadovanaData.Insert_DatumCasDo.HasValue)
                        {
                            Dch_Casy.Str_Dch_Casy cas = default;
                            cas.Os_cislo = ValidadovanaData.os_cislo;
                            cas.Cislo_pom = ValidadovanaData.cislo_pom;
                            cas.Kod = ValidadovanaData.Insert_KodKonec.Value;
                            cas.Cas = ValidadovanaData.Insert_DatumCasDo.Value;
                            cas.Prac_str = Zamestnanec.PracPom.Prac_str;
                            cas.ExtTerminal = DchKody.FirstOrDefault(aa => aa.Vyr_kod == cas.Kod).ExtTerminal ?? "1";
                            _ist_casy.Add(cas);
                        }
                    }
                }
            }
        }

        //vraci den kerý následuje po koncovém datu období pro výpočty D4
        private DateTime _naslObdobi()
        {
            // Takes the day PrvniDen returns for DatDo and adds one calendar month to it.
            return DatDo.PrvniDen().AddMonths(1);
        }

        //zpracovný automatocké generování odpracovný doby
        //výsledkem práce je doplnný kolekce DataPrimarni a _int_s_prestavkama
        private void _autGenerovaniOdprDoby()
        {
            // Holiday shifts are skipped here because _doplnitNahraduZaSvatek covers them.
            if (AutGenerovaniOdpracDobySettings.Aplikovat)
            {
                Smeny.Where(aa => !aa.Svatek).ToList().ForEach(aa =>
                {
                    // Proceeds only when planned shift minutes exceed the minutes already recorded
                    // as worked time or absence on that shift day; e.g. a 480-minute shift with
                    // 420 minutes recorded gives 60 > 0, while exactly 480 gives 0 and the shift
                    // is skipped.
                    if ((int)aa.Delka.TotalMinutes - (int)(Double)DataPrimarni
                            .Where(bb =>
                                bb.DenPrislSmeny == aa.DenPrisl &&
                                (bb.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA ||
                                 bb.TypZaznamu == TypDchZaznamu.ABSENCE)).Sum(bb =>
                                bb.DobaBezPrestavek.TotalMinutes) >
                        0)
                    {
                        // The uncovered gaps come from subtracting that day's consolidated passes
                        // from the shift interval.
                        TimePeriodCollection timePeriodCollection = new TimePeriodCollection();

                        timePeriodCollection.Add(aa.Interval);

                        List<IntervalSPrirazenim> dataKons =
                            FunkceD4.KonsolidacePruchodu(DataPrimarni.Where(bb => bb.DenPrislSmeny == aa.DenPrisl).ToList());

                        TimePeriodCollection doplnVyk = new TimePeriodCollection();

                        IEnumerable<ITimePeriod> data = dataKons.Select(xx => xx.Interval);

                        // With no passes the subtraction gets an empty collection and returns the
                        // whole shift interval as one gap.
                        if (data.Count() > 0)
                        {
                            doplnVyk.AddAll(data.ToList());
                        }

                        ITimePeriodCollection odpracPoDnech =
                            new TimePeriodSubtractor<TimeRange>().SubtractPeriods(timePeriodCollection, doplnVyk,
                                ignoreEmptyPeriods: true);

                        foreach (TimeRange timePeriod in odpracPoDnech)
                        {
                            // Each gap becomes a generated worked-time record that starts with the
                            // configured code and ends with the standard departure code;
                            // AutGenerovaniOdpracDobySettings.Kod must have a value or .Value
                            // throws.
                            IntervaloveD4 interval = new IntervaloveD4
                            {
                                KodStart = AutGenerovaniOdpracDobySettings.Kod.Value,
                                KodKonec = Globals.DchKody.KodOdchod,
                                Generovano = true,
                                Interval = new TimeRange(timePeriod),
                                PracStr = Zamestnanec.PracPom.Prac_str,
                                TypZaznamu = TypDchZaznamu.ODPRAC_DOBA,
                                DenPrislSmeny = aa.DenPrisl
                            };

                            List<IntervaloveD4> dataInter = new List<IntervaloveD4>();

                            // The candidate is consolidated together with the day's existing
                            // worked and absence records so breaks are generated over the whole
                            // day and not over the gap alone.
                            dataInter.AddRange(DataPrimarni
                                .Where(bb => bb.DenPrislSmeny == aa.DenPrisl &&
                                             (bb.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA ||
                                              bb.TypZaznamu == TypDchZaznamu.ABSENCE)).ToList());
                            dataInter.Add(interval);

                            List<IntervalSPrirazenim> vyk_konsolidovano =
                                FunkceD4.KonsolidacePruchodu(dataInter);

                            if (vyk_konsolidovano.Count > 0)
                            {
                                // The first and last consolidated intervals give the overall span
                                // of the day, which is later checked by _prirazeniSmenyDni.
                                DateTime startIntervalu = vyk_konsolidovano[0].Interval.Start;
                                DateTime endIntervalu = vyk_konsolidovano[vyk_konsolidovano.Count - 1].Interval.End;

                                PrestavkyGenerovaniD4 prestVypocet = new PrestavkyGenerovaniD4(this,
                                    PrestavkySettings, PreruseniGenerovaniSettings,
                                    dataInter,
                                    vyk_konsolidovano);

                                // The end correction below runs only when the break generator
                                // produced at least one interval carrying at least one break.
                                List<IntervalSPrestavkami> konsolidovaneIntervalyVPredchozichPrestavek =
                                    prestVypocet.Generuj();

                                if (konsolidovaneIntervalyVPredchozichPrestavek.Count > 0)
                                {
                                    if (konsolidovaneIntervalyVPredchozichPrestavek.Where(cc => cc.Prestavky.Count > 0)
                                            .Count() > 0)
                                    {
                                        // Difference = shift minutes − (result count × minutes of
                                        // the first consolidated interval − total break minutes);
                                        // e.g. shift 480, one 480-minute interval and 30 minutes
                                        // of breaks give 480 − (480 − 30) = 30.
                                        int diffZnamPre = (int)aa.Delka.TotalMinutes -
                                                          (konsolidovaneIntervalyVPredchozichPrestavek.Sum(a1 =>
                                                               (int)vyk_konsolidovano[0].Interval.Duration.TotalMinutes) -
                                                           (int)konsolidovaneIntervalyVPredchozichPrestavek.Sum(a1 =>
                                                               a1.Prestavky.Duration.TotalMinutes));
                                        // The generated break intervals are stored before the end
                                        // of the candidate is adjusted, so later changes to its
                                        // end do not alter them.
                                        _int_s_prestavkama.AddRange(konsolidovaneIntervalyVPredchozichPrestavek);

                                        // In both branches the end moves later by the absolute
                                        // difference; in the negative case it stays unchanged when
                                        // the new end would fall inside the last interval with
                                        // breaks.
                                        if (diffZnamPre < 0)
                                        {
                                            DateTime endDat = interval.Interval.End.AddMinutes(diffZnamPre * -1);
                                            if (!konsolidovaneIntervalyVPredchozichPrestavek[
                                                    konsolidovaneIntervalyVPredchozichPrestavek.Count - 1].Interval
                                                    .HasInside(endDat))
                                            {
                                                interval.Interval.End =
                                                    interval.Interval.End.AddMinutes(diffZnamPre * -1);
                                            }
                                        }
                                        else if (diffZnamPre > 0)
                                        {
                                            interval.Interval.End = interval.Interval.End.AddMinutes(diffZnamPre);
                                        }
                                    }
                                }

                                // The span is built as a TimeRange that is not read-only, from the
                                // first consolidated start to the last consolidated end.
                                IntervalSPrirazenim priraz = new IntervalSPrirazenim
                                {
                                    Interval = new TimeRange(startIntervalu, endIntervalu, false)
                                };

                                // The generated record is kept only when _prirazeniSmenyDni
                                // returns true for that span; otherwise it is dropped, even though
                                // its breaks were already added to _int_s_prestavkama.
                                if (_prirazeniSmenyDni(priraz))
                                {
                                    //KONTROLA
                                    _vyk_cele_smeny_uprava(interval);

                                    DataPrimarni.Add(interval);
                                }
                            }
                        }
                    }
                });
            }
        }

        //obstarava doplnní evidovaných absen[i
        private void _doplnitAbsence()
        {
            // Absences are loaded only when processing is on and NacitatOd is set and not later
            // than DatDo.
            if (AbsenceSettings.Zpracovat)
            {
                if (AbsenceSettings.NacitatOd != null && AbsenceSettings.NacitatOd <= DatDo)
                {
                    PRISL_SMENY_TYP jakPrirSmenu = ParametryDochazky.PRISL_SMENY;

                    // Loads the configured absence codes for this employee within DatOd–DatDo,
                    // keeps only this employment relationship, and drops rows whose Zpet_propl is
                    // "s".
                    absence.GetAbsence(new List<decimal> { OsCislo }, AbsenceSettings.KodyAbs, DatOd, DatDo, true)
                        .Where(aa => aa.Cislo_pom == CisloPom &&
                                     (string.IsNullOrEmpty(aa.Zpet_propl) || aa.Zpet_propl != "s")).ToList().ForEach(aa =>
                        {
                            List<TimeRange> doklDlouheAbs = new List<TimeRange>();

                            // For codes 855 and 849 the intervals of records already assigned to
                            // days inside the absence are collected, so the absence is later cut
                            // around them; an open-ended absence runs to DatDo.PosledniDen().
                            if (aa.Kod == 855 ||
                                aa.Kod == 849)
                            {
                                doklDlouheAbs = DataPrimarni.Where(bb =>
                                    bb.DenPrislSmeny >= aa.Dat_od && bb.DenPrislSmeny <=
                                    (aa.Dat_do.HasValue ? aa.Dat_do.Value : DatDo.PosledniDen())).Select(bb => bb.Interval).ToList();
                            }

                            // Maps the absence's payroll code to its production attendance code
                            // through MzdKod1; with no matching entry the code becomes 0.
                            Int32 vykKodAbs = DchKody.FirstOrDefault(x1 =>
                                                      x1.MzdKod1 == aa.Kod)?.Vyr_kod ??
                                                  0; //výrobní kód absence
                            // The absence days are clipped to the processed period DatOd–DatDo
                            // before they are turned into times.
                            DateTime start = aa.Dat_od.Value;

                            if (start < DatOd)
                            {
                                start = DatOd;
                            }

                            DateTime end = aa.Dat_do != null ? aa.Dat_do.Value : DatDo.PosledniDen();

                            if (end > DatDo)
                            {
                                end = DatDo;
                            }

                            // Start moves to the planned shift start, and later by Hodiny hours
                            // when given; e.g. a shift starting 6:00 with Hodiny 4 gives 10:00.
                            SmenaPlanovana smOdAbs = GetSmenu(start,true); //načtení směny od

                            if (smOdAbs != null)
                            {
                                start = smOdAbs.Interval.Start;

                                if (smOdAbs != null && aa.Hodiny > 0)
                                {
                                    start = smOdAbs.Interval.Start.AddHours((Double)aa.Hodiny.Value);
                                }
                            }

                            SmenaPlanovana smDoAbs = GetSmenu(end, true); //načtení směny do

                            if (smDoAbs != null)
                            {
                                // End moves to the planned shift end, or earlier by Hodiny_posl
                                // hours; e.g. a shift ending 14:00 with Hodiny_posl 2 gives 12:00.
                                // Without a shift the clipped date is kept as is.
                                if (aa.Hodiny_posl > 0)
                                {
                                    end = smDoAbs.Interval.End.AddHours((Double)aa.Hodiny_posl.Value * -1);
                                }
                                else
                                {
                                    end = smDoAbs.Interval.End;
                                }
                            }

                            // Collects the planned shift intervals of days that lie both in the
                            // period and between the absence's start and end dates.
                            List<TimeRange> svatyk_intery = Smeny
                                .Where(sx => sx.DenPrisl >= DatOd && sx.DenPrisl <= DatDo && sx.DenPrisl >= start.Date &&
                                             sx.DenPrisl <= end.Date).Select(sx => sx.Interval).ToList();

                            TimePeriodCollection svatyk_prese =
                                new TimePeriodCollection(new TimePeriodCollection(new List<TimeRange>
                                    { new TimeRange(start, end) }));
                            ITimePeriodCollection svatyk_ode_abs;
                            // When existing records were collected for the two codes above, they
                            // are subtracted first, so the absence only covers time not already
                            // recorded.
                            if (doklDlouheAbs.Count > 0)
                            {
                                svatyk_ode_abs =
                                    new TimePeriodSubtractor<TimeRange>().SubtractPeriods(svatyk_prese,
                                        new TimePeriodCollection(doklDlouheAbs), ignoreEmptyPeriods: true);
                            }
                            else
                            {
                                svatyk_ode_abs = svatyk_prese;
                            }

                            // The absence pieces and the shift intervals go into one collection;
                            // intersecting it keeps only the time where they overlap, which limits
                            // the absence to planned shift time.
                            TimePeriodCollection svatyk_ode = new TimePeriodCollection(svatyk_ode_abs); //pole pro odebrání
                            svatyk_ode.AddAll(svatyk_intery);

                            TimePeriodIntersector<TimeRange> svatyk_abs_tim = new TimePeriodIntersector<TimeRange>();
                            ITimePeriodCollection intersec = svatyk_abs_tim.IntersectPeriods(svatyk_ode, true);

                            //odebrání intervalu ze starého záznamu
                            if (intersec != null && intersec.Start >= DatOd &&
                                intersec.End <= DatDo.PosledniMinuta() && Editable)
                            {
                                Dch_Casy.DbDeleteHO(OsCislo, CisloPom, intersec.Start, intersec.End, null);
                                DataPrimarni.RemoveAll(bb =>
                                    bb.CPole1 == "gho" && bb.Interval.Start >= intersec.Start &&
                                    bb.Interval.End <= intersec.End);
                                _ist_casy.RemoveAll(bb =>
                                    bb.C_pole1 == "gho" && bb.Cas >= intersec.Start &&
                                    bb.Cas <= intersec.End);
                            }

                            //Výtvoření pozadovaných záznamų
                            foreach (ITimePeriod timeRange in intersec)
                            {
                                // Each intersected piece becomes a generated absence record closed
                                // with the standard departure code.
                                IntervaloveD4 hlasAbs = new IntervaloveD4
                                {
                                    Generovano = true,
                                    KodStart = vykKodAbs,
                                    KodKonec = Globals.DchKody.KodOdchod,
                                    Interval = new TimeRange(timeRange.Start, timeRange.End)
                                };
                                // The workplace is looked up for the month in which the piece
                                // starts.
                                hlasAbs.PracStr = Prac_pom.Get_prac_str(OsCislo, CisloPom, timeRange.Start.PrvniDen());
                                hlasAbs.TypZaznamu = TypDchZaznamu.ABSENCE;

                                // The whole piece counts as time without breaks.
                                hlasAbs.BezPrestavekIntervaly.Add(timeRange);

                                // The shift day is the piece's start or end date depending on the
                                // attendance parameter; any other parameter value leaves
                                // DenPrislSmeny at its default.
                                if (jakPrirSmenu == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
                                {
                                    hlasAbs.DenPrislSmeny = timeRange.Start.Date;
                                }
                                else if (jakPrirSmenu == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                                {
                                    hlasAbs.DenPrislSmeny = timeRange.End.Date;
                                }

                                DataPrimarni.Add(hlasAbs);

                                //KONTROLA
                                _vyk_cele_smeny_uprava(hlasAbs);
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Fills unworked parts of holiday shifts with compensation absence; throws when the
        /// feature is on but no compensation code is configured, even if the period has no holiday.
        /// </summary>
        private void _doplnitNahraduZaSvatek()
        {
            if (AutSvatek.Aplikovat)
            {
                PRISL_SMENY_TYP jakPrirSmenu = ParametryDochazky.PRISL_SMENY;

                if (!AutSvatek.Kod.HasValue)
                {
                    throw new Exception("Nelze automaticky doplnit svátek, není nastaven kód náhrady za svátek");
                }

                Smeny.FindAll(aa => aa.Svatek).ForEach(aa =>
                {
                    // Sums worked and absence minutes of all records assigned to the holiday
                    // shift's day.
                    TimeSpan nadpracCas = TimeSpan.FromMinutes(DataPrimarni
                        .FindAll(bb => bb.DenPrislSmeny == aa.DenPrisl).Sum(s =>
                            s.Odpracovano.TotalMinutes + s.Absence.TotalMinutes));

                    // The window is the shift interval with its end moved later by the day's total
                    // break minutes; e.g. 6:00–14:00 with 30 minutes of breaks becomes 6:00–14:30.
                    TimeRange plusSVymeniePrest = new TimeRange(aa.Interval);
                    Int32 dobaPres = (Int32)DataPrimarni.Where(bb => bb.DenPrislSmeny == aa.DenPrisl).Sum(pp =>
                        pp.PrestavkyIntervaly.Duration.TotalMinutes);

                    if (dobaPres > 0)
                    {
                        plusSVymeniePrest.End = plusSVymeniePrest.End.AddMinutes(dobaPres);
                    }

                    //pokud skutečně nebyl svateční den odpraocván komplet
                    if (nadpracCas < aa.Interval.Duration)
                    {
                        TimePeriodCollection cislo = new TimePeriodCollection(); //když existuje nějakė odpracovaný čas

                        //odpracovane
                        IEnumerable<TimePeriodCollection> ret = DataPrimarni.Where(bb => bb.DenPrislSmeny == aa.DenPrisl)
                            .Select(xx => xx.OdpracovanoIntervaly);

                        // The worked interval collections of the day are added only when the first
                        // record of that day has at least one worked interval; the absence block
                        // below follows the same rule.
                        if (ret.Count() > 0 && ret.First().Count > 0)
                        {
                            cislo.AddAll(ret.ToList());
                        }

                        //absence
                        ret = DataPrimarni.Where(bb => bb.DenPrislSmeny == aa.DenPrisl)
                            .Select(xx => xx.AbsenceIntervaly);

                        if (ret.Count() > 0 && ret.First().Count > 0)
                        {
                            cislo.AddAll(ret.ToList());
                        }


                        TimePeriodSubtractor<TimeRange> svatyk_ode_abs =
                            new TimePeriodSubtractor<TimeRange>();

                        TimePeriodCollection inter = new TimePeriodCollection();

                        inter.Add(plusSVymeniePrest);

                        // Subtracting recorded time from the window leaves the uncovered parts;
                        // e.g. window 6:00–14:30 with work 6:00–10:00 leaves 10:00–14:30 as
                        // compensation.
                        foreach (ITimePeriod s in svatyk_ode_abs.SubtractPeriods(inter, cislo, true))
                        {
                            IntervaloveD4 svatyk_abs = new IntervaloveD4
                            {
                                Generovano = true,
                                KodStart = AutSvatek.Kod.Value,
                                KodKonec = Globals.DchKody.KodOdchod,
                                Interval = new TimeRange(s.Start, s.End),
                                PracStr = Prac_pom.Get_prac_str(OsCislo, CisloPom, s.Start.PrvniDen()),
                                TypZaznamu = TypDchZaznamu.ABSENCE,
                            };

                            svatyk_abs.BezPrestavekIntervaly.Add(s);

                            // The shift day is assigned from the piece's start or end date in the
                            // same way as for loaded absences.
                            if (jakPrirSmenu == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
                            {
                                svatyk_abs.DenPrislSmeny = s.Start.Date;
                            }
                            else if (jakPrirSmenu == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                            {
                                svatyk_abs.DenPrislSmeny = s.End.Date;
                            }

                            DataPrimarni.Add(svatyk_abs);

                            //KONTROLA
                            _vyk_cele_smeny_uprava(svatyk_abs);
                        }
                    }
                });
            }
        }

        #endregion private methods
        #region public methods

        /// <summary>
        /// Each section is built into its own list by a dedicated helper and then concatenated.
        /// </summary>
        public List<DchCistyVykazD4> GetCistyVykaz(Boolean prepocet = false)
        {
            List<DchCistyVykazD4> vysledek = new List<DchCistyVykazD4>();
            List<DchCistyVykazD4> cistyVykazSole = new List<DchCistyVykazD4>();
            List<DchCistyVykazD4> cistyVykazNole = new List<DchCistyVykazD4>();

            // Two lists are filled by one call through ref; the holiday section is built from its
            // own helper's return value.
            _po_dnech_smenne_pripl(ref cistyVykazSole, ref cistyVykazNole);

            List<DchCistyVykazD4> cistyVykazSvatek = _priplSvatekCistyVykaz();

            List<DchCistyVykazD4> cistyVykazNaKodech = new List<DchCistyVykazD4>();
            List<DchCistyVykazD4> cistyVykazZNaKodech = new List<DchCistyVykazD4>();

            _vykaz_na_kodech(ref cistyVykazNaKodech, ref cistyVykazZNaKodech);

            List<DchCistyVykazD4> cistyVykazPrestavky = new List<DchCistyVykazD4>();

            _prestavky(ref cistyVykazPrestavky);

            List<DchCistyVykazD4> cistyVykazPreruseni = new List<DchCistyVykazD4>();

            _preruseni(ref cistyVykazPreruseni);

            List<DchCistyVykazD4> cistyVykazPohotovost = new List<DchCistyVykazD4>();

            _pohotovosti(ref cistyVykazPohotovost);

            List<DchCistyVykazD4> cistyVykazOS = new List<DchCistyVykazD4>();

            _odprac_smena(ref cistyVykazOS);

            List<DchCistyVykazD4> cistyVykazSO = new List<DchCistyVykazD4>();

            _pripl_so(ref cistyVykazSO);

            List<DchCistyVykazD4> cistyVykazNE = new List<DchCistyVykazD4>();

            _pripl_ne(ref cistyVykazNE);

            List<DchCistyVykazD4> cistyVykazNV = new List<DchCistyVykazD4>();

            _nahradni_volna(ref cistyVykazNV);

            List<DchCistyVykazD4> cistyVykazSekundarni = new List<DchCistyVykazD4>();

            _sekundarniData(ref cistyVykazSekundarni);

            // The output order is fixed and differs from the build order: the holiday section
            // follows the NE section and the interruption section comes last but one.
            vysledek.AddRange(cistyVykazSole);
            vysledek.AddRange(cistyVykazNole);
            vysledek.AddRange(cistyVykazNaKodech);
            vysledek.AddRange(cistyVykazZNaKodech);
            vysledek.AddRange(cistyVykazPrestavky);
            vysledek.AddRange(cistyVykazPohotovost);
            vysledek.AddRange(cistyVykazOS);
            vysledek.AddRange(cistyVykazSO);
            vysledek.AddRange(cistyVykazNE);
            vysledek.AddRange(cistyVykazSvatek);
            vysledek.AddRange(cistyVykazNV);
            vysledek.AddRange(cistyVykazPreruseni);
            vysledek.AddRange(cistyVykazSekundarni);

            // Every row, whatever section produced it, is stamped with this employee's number and
            // relationship number before returning.
            vysledek.ForEach(aa =>
            {
                aa.OsCislo = OsCislo;
                aa.CisloPom = CisloPom;
            });

            return vysledek;
        }

        #endregion public methods
        #endregion interface members
    }
}
