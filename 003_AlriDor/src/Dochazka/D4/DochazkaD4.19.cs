/*
 * Builds and adjusts the attendance intervals of one employee for the processed period. Whole
 * worked shifts are consolidated from primary data, and breaks are generated from them. Each shift
 * is given the day it belongs to, and that day is copied to overlapping break and secondary
 * intervals. Raw passages are then matched to those shifts, split around breaks, and stretched
 * where absences or break rules require it. Separately, a day's worked time can be rounded down.
 * Unmodified records can be turned into intervals within a month of the period.
 */
using Itenso.TimePeriod;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows.Forms;


namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Gives each raw passage the belonging day of the first whole shift it overlaps and drops
        /// passages that overlap none. With vcetne_prest it also splits each kept passage into
        /// break and non-break pieces. It then extends trailing absences and "p" code intervals so
        /// that break time is not lost from the shift. The input list and its items are changed in
        /// place.
        /// </summary>
        private void _upravaRawData(List<IntervaloveD4> rawPruchody, List<IntervalSPrestavkami> int_prest, bool vcetne_prest = true)
        {
            // Any exception ends processing silently, and the changes made up to that point stay
            // in place.
            try
            {
                var jj = 0;
                // The bound is the number of passages without a Doba value, recounted on every
                // pass, while jj indexes the whole list from its start. With n such passages, only
                // the first n positions are visited.
                while (jj < rawPruchody.Where(aa => !aa.Doba.HasValue).Count())
                {
                    var pruchod = rawPruchody[jj];
                    var nasel = false;
                    for (var e = 0; e < _cele_vyk_smeny.Count; e++)
                    {
                        var smena = _cele_vyk_smeny[e];
                        // For a shift that crosses midnight, when the day is to be checked against
                        // the plan, the day of the first overlapping planned shift wins. If no
                        // planned shift overlaps, the plain overlap test below still runs.
                        if (smena.Interval.Start.Date != smena.Interval.End.Date && DenPrislZjistovatProtiPlanu)
                        {
                            var den_prisl = _prunikSeSmenou(pruchod);
                            if (den_prisl != null)
                            {
                                pruchod.DenPrislSmeny = den_prisl;
                                nasel = true;
                                break;
                            }
                        }
                        if (smena.Interval.OverlapsWith(pruchod.Interval))
                        {
                            pruchod.DenPrislSmeny = smena.DenPrislSmeny;
                            nasel = true;
                            break;
                        }
                    }
                    if (!nasel)
                    {
                        // Decrementing after removal cancels the jj++ below, so the item that slid
                        // into this index is examined next.
                        rawPruchody.RemoveAt(jj);
                        jj--;
                    }
                    else if (vcetne_prest)
                    {
                        var sub = new TimePeriodSubtractor<TimeRange>();
                        var aa = new TimePeriodCollection();
                        aa.Add(pruchod.Interval);
                        var subtractors = new TimePeriodCollection();
                        int_prest.ForEach(aaa =>
                        {
                            subtractors.AddAll(aaa.Prestavky);
                        });
                        // bez_prest is the passage minus every break, and jen_prest is the passage
                        // minus those pieces, i.e. only its break parts. For example, a
                        // 06:00–14:00 passage with a 10:00–10:30 break gives 06:00–10:00 and
                        // 10:30–14:00, plus 10:00–10:30.
                        var bez_prest = sub.SubtractPeriods(aa, subtractors);
                        var jen_prest = sub.SubtractPeriods(aa, bez_prest);
                        pruchod.BezPrestavekIntervaly = (TimePeriodCollection)bez_prest;
                        pruchod.PrestavkyIntervaly.Clear();
                        pruchod.PrestavkyIntervaly.AddAll(jen_prest);
                    }

                    jj++;
                }

                if (vcetne_prest)
                {
                    for (int i = 0; i < _smeny.Count; i++)
                    {
                        // Passages of this planned shift, ordered by start. Their original list
                        // positions are kept so that changes can be written back into rawPruchody.
                        var tm = rawPruchody.Select((interval, index) => new { Pruchod = interval, Index = index })
                            .Where(aa => aa.Pruchod.DenPrislSmeny == _smeny[i].DenPrisl)
                            .OrderBy(aa => aa.Pruchod.Interval.Start)
                            .ToList();
                        if (tm.Count > 0)
                        {
                            //poradi
                            var last_abs = tm.Where(aa => _par_doch.IsKodAbs(aa.Pruchod.KodStart) && aa.Pruchod.Interval.End == _smeny[i].Interval.End).FirstOrDefault();
                            if (last_abs != null)
                            {
                                // Worked time without breaks, and break time, of the passages that
                                // end before the absence starts.
                                var doba_bez_prest = TimeSpan.FromMinutes(tm.Where(aa => aa.Pruchod.Interval.End <= last_abs.Pruchod.Interval.Start).Sum(aa => aa.Pruchod.Interval.Duration.TotalMinutes - aa.Pruchod.Prestavky.TotalMinutes));
                                var doba_prest = TimeSpan.FromMinutes(tm.Where(aa => aa.Pruchod.Interval.End <= last_abs.Pruchod.Interval.Start).Sum(aa => aa.Pruchod.Prestavky.TotalMinutes));
                                // Extends only when work before the absence falls short of the
                                // shift length and an unmodified record with the same code ends at
                                // the shift end.
                                if (_par_doch.IsKodAbs(last_abs.Pruchod.KodStart) && doba_bez_prest < _smeny[i].Delka && PruchodyNeupravene.FirstOrDefault(aa => aa.CasDo == _smeny[i].Interval.End && aa.KodStart == last_abs.Pruchod.KodStart) != null)
                                {
                                    // The extension is the shortfall capped by the break time. For
                                    // example, an 8 h shift with 5 h worked and 30 min of breaks
                                    // gives min(3 h, 30 min) = 30 min.
                                    var delka_nejake_prest = TimeSpan.FromMinutes(Math.Min(_smeny[i].Delka.TotalMinutes - doba_bez_prest.TotalMinutes, doba_prest.TotalMinutes));

                                    var end_pred_zmenou = last_abs.Pruchod.Interval.End;
                                    rawPruchody[last_abs.Index].Interval.End = last_abs.Pruchod.Interval.End.Add(delka_nejake_prest);

                                    // The non-break piece that ended at the old absence end is
                                    // found so that it can be lengthened by the same amount as the
                                    // interval.
                                    var jkl = last_abs.Pruchod.BezPrestavekIntervaly
                                            .Select((interval, index) => new { Interval = interval, Index = index })
                                            .Where(aa => aa.Interval.End == end_pred_zmenou)
                                            .FirstOrDefault();

                                    if (jkl != null)
                                    {
                                        var bbb = jkl.Interval;
                                        var xyz = new TimeRange(bbb.Start, bbb.End.Add(delka_nejake_prest), false);
                                        rawPruchody[last_abs.Index].BezPrestavekIntervaly[jkl.Index] = xyz;
                                    }
                                }
                            }
                        }
                    }

                    // Handles passages tied to a request, of worked-time type, whose end has not
                    // yet been moved. The flag set below keeps a repeated run from adding the
                    // breaks twice.
                    foreach (var pruchod in rawPruchody.Where(aa => aa.IdPozadavku is not null && !aa.KonecVykazuPosunutOPrestavku && aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA))
                    {
                        // Only codes that DchKody marks with Zpusob "p" qualify.
                        if (DchKody.Where(cc => cc.Zpusob == "p").ToList().FindIndex(dd => dd.Vyr_kod == pruchod.KodStart) > -1)
                        {
                            if (pruchod.Prestavky.TotalMinutes > 0)
                            {
                                var end_pred_zmenou = pruchod.Interval.End;
                                // The non-break piece ending where the passage ends. The index
                                // taken here counts only within the filtered pieces.
                                var xyz = pruchod.BezPrestavekIntervaly.Where(aa => aa.End == end_pred_zmenou)
                                                       .Select((interval, index) => new { Interval = interval, Index = index })
                                                       .FirstOrDefault();
                                var qwe = _cele_vyk_smeny.FirstOrDefault(bb => bb.DenPrislSmeny == pruchod.DenPrislSmeny);
                                if (xyz is not null && qwe is not null)
                                {
                                    // Applies only when that piece ends exactly at the end of the
                                    // whole shift with the same belonging day.
                                    if (qwe?.Interval.End == xyz.Interval.End)
                                    {
                                        // The passage, its last non-break piece and the shift all
                                        // end later by the total break time. For example,
                                        // 06:00–14:00 with 30 min of breaks becomes 06:00–14:30.
                                        pruchod.Interval = new TimeRange(pruchod.Interval.Start, pruchod.Interval.End.Add(pruchod.Prestavky), false);
                                        pruchod.KonecVykazuPosunutOPrestavku = true;
                                        var aaa = xyz.Interval;
                                        aaa = new TimeRange(aaa.Start, aaa.End.Add(pruchod.Prestavky), false);
                                        pruchod.BezPrestavekIntervaly[pruchod.BezPrestavekIntervaly.Count - 1] = aaa;
                                        qwe.Interval = new TimeRange(qwe.Interval.Start, qwe.Interval.End.Add(pruchod.Prestavky), false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the belonging day of the first planned shift in Smeny that overlaps the
        /// interval, or null when none does.
        /// </summary>
        private DateTime? _prunikSeSmenou(IntervaloveD4 intervaloveD4)
        {
            DateTime? den_prisl = null;
            foreach (var smena in Smeny)
            {
                if (smena.Interval.OverlapsWith(intervaloveD4.Interval))
                {
                    return smena.DenPrisl;
                }
            }
            return den_prisl;
        }

        /// <summary>
        /// Drops whole shifts whose belonging day falls outside the period. The remaining days are
        /// then pushed onto overlapping break intervals and, with the external terminal on, onto
        /// secondary data. Where several shifts overlap one item, the later shift in the list sets
        /// its day.
        /// </summary>
        private void _prirazeniSmenyDni()
        {
            for (var i = 0; i < _cele_vyk_smeny.Count; i++)
            {
                if (!_prirazeniSmenyDni(_cele_vyk_smeny[i]))
                {
                    _cele_vyk_smeny.RemoveAt(i);
                    // Decrementing after RemoveAt keeps the next shift, now at index i, from being
                    // skipped.
                    i--;
                }
            }
            for (int i = 0; i < _cele_vyk_smeny.Count; i++)
            {
                for (int j = 0; j < _int_s_prestavkama.Count(); j++)
                {
                    if (_int_s_prestavkama[j].Interval.OverlapsWith(_cele_vyk_smeny[i].Interval))
                    {
                        _int_s_prestavkama[j].DenPrislSmeny = _cele_vyk_smeny[i].DenPrislSmeny;
                    }
                }

                if (ExterniTerminalSettings.Enabled && DataSekundarni.Count > 0)
                {
                    for (int j = 0; j < DataSekundarni.Count; j++)
                    {
                        if (DataSekundarni[j].Interval.OverlapsWith(_cele_vyk_smeny[i].Interval))
                        {
                            DataSekundarni[j].DenPrislSmeny = _cele_vyk_smeny[i].DenPrislSmeny;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the interval's belonging day and returns false when that day lies outside _od.._do.
        /// With the special surcharge models, morning and afternoon shifts take their start date,
        /// and night shifts follow the setting. Otherwise the setting alone chooses the start or
        /// end date, and any other setting value leaves the day unchanged.
        /// </summary>
        private bool _prirazeniSmenyDni(IntervalSPrirazenim interval)
        {
            PRISL_SMENY_TYP celo_prirzad = ParametryDochazky.PRISL_SMENY;

            if (IsEltavel && SpecModelyPriplatky)
            {
                var typ_smeny = TypSmenyPodlePrekryvu(interval).typ_smeny;
                switch (typ_smeny)
                {
                    case TypSmeny.Ranni:
                    case TypSmeny.Odpol:
                        interval.DenPrislSmeny = interval.Interval.Start.Date;
                        break;

                    case TypSmeny.Nocni:
                        interval.DenPrislSmeny = celo_prirzad == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY ? interval.Interval.End.Date : interval.Interval.Start.Date;
                        break;
                }
            }
            else
            {
                if (celo_prirzad == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                {
                    interval.DenPrislSmeny = interval.Interval.End.Date;
                }
                else if (celo_prirzad == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
                {
                    interval.DenPrislSmeny = interval.Interval.Start.Date;
                }
            }

            if (interval.DenPrislSmeny < _od || interval.DenPrislSmeny > _do)
            {
                // Pokud umisteny vykaz neni ve zpracovavanem obqdobi, smena se preskoci.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Classifies an interval as a morning, afternoon or night shift by comparing its overlap
        /// with three windows. The windows start at the configured times on the interval's start
        /// date.
        /// </summary>
        private (TypSmeny typ_smeny, TimeRange interval) TypSmenyPodlePrekryvu(IntervalSPrirazenim interval)
        {
            // The window length comes from the planned shift starting that date if its length is
            // positive. Otherwise it comes from the contracted hours, and if those are not
            // positive, from 7.5 h.
            var smena = Smeny.FirstOrDefault(aa => aa.Interval.Start.Date == interval.Interval.Start.Date);
            var doba_trvani_sm = TimeSpan.Zero;
            if (smena != null && smena.Delka > TimeSpan.Zero)
            {
                doba_trvani_sm = smena.Delka;
            }
            else
            {
                if (Zamestnanec.PracPom.Hod_uvazek > 0)
                    doba_trvani_sm = TimeSpan.FromHours((double)Zamestnanec.PracPom.Hod_uvazek);
                else
                    doba_trvani_sm = TimeSpan.FromHours(7.5);
            }
            var date = interval.Interval.Start.Date;
            var intsm = new TimeRange(interval.Interval.Start, interval.Interval.End, false);

            var gen_int_prest = new PrestavkyGenerovaniD4(OsCislo, CisloPom, Obdobi);
            // Generated break time is added so that each window covers the shift including breaks.
            var prest_delka = gen_int_prest.Generuj(intsm).DelkaPrestavek();

            doba_trvani_sm += prest_delka;
            var ranni = new TimeRange(date.Add(SmennePriplSettings.RanniOd), date.Add(SmennePriplSettings.RanniOd).Add(doba_trvani_sm), false);
            var odpoledni = new TimeRange(date.Add(SmennePriplSettings.OdpoledniOd), date.Add(SmennePriplSettings.OdpoledniOd).Add(doba_trvani_sm), false);
            var nocni = new TimeRange(date.Add(SmennePriplSettings.NocniOd), date.Add(SmennePriplSettings.NocniOd).Add(doba_trvani_sm), false);

            var dobaRanni = intsm.GetIntersection(ranni)?.Duration ?? TimeSpan.Zero;
            var dobaOdpoledni = intsm.GetIntersection(odpoledni)?.Duration ?? TimeSpan.Zero;
            var dobaNocni = intsm.GetIntersection(nocni)?.Duration ?? TimeSpan.Zero;

            // The largest overlap wins, and ties go to morning first, then afternoon. For example,
            // with the night window starting at 22:00 and 8 h long, a 22:00–06:00 interval
            // overlaps it fully and is classed as night.
            if (dobaRanni >= dobaOdpoledni && dobaRanni >= dobaNocni)
            {
                return (TypSmeny.Ranni, ranni);
            }
            else if (dobaOdpoledni >= dobaRanni && dobaOdpoledni >= dobaNocni)
            {
                return (TypSmeny.Odpol, odpoledni);
            }
            return (TypSmeny.Nocni, nocni);
        }

        /// <summary>
        /// Builds the list of whole shifts and returns the breaks generated for them. With the
        /// external terminal on, an existing shift list is kept as it is. Otherwise it is always
        /// rebuilt from all primary data.
        /// </summary>
        private List<IntervalSPrestavkami> _generujPrestavky()
        {
            if (ExterniTerminalSettings.Enabled)
            {
                if (_cele_vyk_smeny == null || _cele_vyk_smeny.Count == 0)
                {
                    _cele_vyk_smeny = new List<IntervalSPrirazenim>();
                    if (DataPrimarni.Count > 0)
                    {
                        // Only code 1 and the codes DchKody marks with Ident 13 or as absence are
                        // consolidated, and each shift's day is its start date.
                        _cele_vyk_smeny = FunkceD4.KonsolidacePruchodu(DataPrimarni
                            .Where(aa =>
                                aa.KodStart == 1 ||
                                DchKody.Where(bb => bb.Ident == 13 || bb.IsAbsence)
                                .Select(cc => cc.Vyr_kod).Contains(aa.KodStart)
                            ).ToList() ?? new List<IntervaloveD4>());
                        for (int i = 0; i < _cele_vyk_smeny.Count; i++)
                        {
                            _cele_vyk_smeny[i].DenPrislSmeny = _cele_vyk_smeny[i].Interval.Start.Date;
                        }
                    }
                }
            }
            else
            {
                _cele_vyk_smeny = FunkceD4.KonsolidacePruchodu(DataPrimarni);
            }
            var prest_gen = new PrestavkyGenerovaniD4(this, _prestavky_settings, _preruseni_generovani_settings, DataPrimarni, _cele_vyk_smeny);
            return prest_gen.Generuj();
        }

        /// <summary>
        /// Refreshes the departure codes before the raw data for _od.._do is loaded.
        /// </summary>
        public List<IntervalyHrubeD4> GetRawData()
        {
            _kodyOdchodu = _par_doch.GetKodyOdchodu();
            return GetRawData(_od, _do);
        }

        /// <summary>
        /// Rounds each day's worked time down to a multiple of ZaokrouhOdpracDobyMinut by trimming
        /// the latest intervals of that day first. A value of zero or less disables rounding.
        /// </summary>
        private void _zaokrouhlitOdpracIntervaly()
        {
            int round = ZaokrouhOdpracDobyMinut;
            if (round <= 0)
            {
                return;
            }

            var groupsByDate = DataPrimarni
                .Where(aa => aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA)
                .GroupBy(aa => aa.Interval.Start.Date);

            foreach (var group in groupsByDate)
            {
                // The sum is truncated to whole minutes. For example, with round 15 and a total of
                // 487, dif is 480 and 7 minutes are removed.
                long totalMinutes = (long)group.Sum(aa => aa.Interval.Duration.TotalMinutes);
                long dif = totalMinutes - totalMinutes % round;
                double minutesToRemove = totalMinutes - dif;

                if (minutesToRemove <= 0)
                {
                    continue;
                }

                foreach (var intervalOfDay in group.OrderByDescending(aa => aa.Interval.Start))
                {
                    if (minutesToRemove <= 0)
                    {
                        break;
                    }

                    // An interval shorter than the remainder is cut to zero length, and the rest
                    // is taken from the interval before it.
                    double dd = Math.Min(minutesToRemove, intervalOfDay.Interval.Duration.TotalMinutes);
                    intervalOfDay.Interval.End = intervalOfDay.Interval.End.AddMinutes(-dd);
                    minutesToRemove -= dd;
                }
            }
            // Intervals trimmed to zero length are removed.
            DataPrimarni.RemoveAll(aa => aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA && aa.Interval.Start == aa.Interval.End);
        }

        /// <summary>
        /// Converts unmodified passages into intervals. Records with a missing time or the open-end
        /// marker are left out, as are records more than 31 days before _od or after _do, and
        /// zero-length records.
        /// </summary>
        private List<IntervaloveD4> GetRawDataConversion()
        {
            var dochazka_raw = PruchodyNeupravene;
            // Pokud je docházka prázdná
            if (PPDSettings.Enabled)
            {
                // Open records with a PPD code are closed at the last minute of DatDo. If a PPD
                // interval exists for the record's start day and the record starts earlier in the
                // day than that interval ends, the record is closed at the interval's end instead.
                var empty_dochazka = dochazka_raw.Where(aa => PPDSettings.Kody.Contains(aa.KodStart)
                    && aa.CasDo == new DateTime(2100, 1, 1))
                    .ToList();                // Pokud je některý z intervalů otevřený, rozšířím ho na celé období
                empty_dochazka
                    .ForEach(bb =>
                    {
                        bb.CasDo = DatDo.PosledniMinuta();
                        var time = bb.CasOd.Value.TimeOfDay;
                        if (PPDSettings.PPDIntervaly.Any(aa => aa.DenPrisl == bb.CasOd.Value.Date))
                        {
                            var ppdIntervaly = PPDSettings.PPDIntervaly.FirstOrDefault(aa => aa.DenPrisl == bb.CasOd.Value.Date) ?? new SmenaPlanovana();
                            if (time < ppdIntervaly.Interval.End.TimeOfDay)
                                bb.CasDo = ppdIntervaly.Interval.End;
                        }
                    });
            }
            var data_zpr = dochazka_raw
                .Where(x => x.CasOd != null
                        && x.CasDo != null
                        && x.CasOd != new DateTime(2100, 1, 1)
                        && x.CasDo != new DateTime(2100, 1, 1))
                .Select(x => new IntervaloveD4(x)).ToList();

            data_zpr.RemoveAll(aa => aa.Interval.Start < _od.AddDays(-31) || aa.Interval.End < _od.AddDays(-31));
            data_zpr.RemoveAll(aa => aa.Interval.Start > _do.AddDays(31) || aa.Interval.End > _do.AddDays(31));
            data_zpr.RemoveAll(aa => aa.Interval.Start == aa.Interval.End);
            return data_zpr;
        }

    }
}
