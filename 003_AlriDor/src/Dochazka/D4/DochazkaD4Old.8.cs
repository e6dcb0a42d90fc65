/*
 * Turns the attendance records of a date range (`_od` to `_do`) into summary and clean-report
 * entries: absence totals per payroll code, holiday, afternoon and night supplement pieces, worked
 * and absence pieces, breaks, and standby time. `_absenceZpracovat` groups absence by one of three
 * modes taken from the absence code table and writes each finished run through `_vlozAbs`.
 * `_rozdelitAbsenceSluzCestyPodleSmen` rewrites the shared `Data` list in place, cutting absences
 * and trips at shift boundaries, and then regenerates breaks. The report builders read `Data`,
 * while `_absenceZpracovat` and `_pohotovosti` read `_rawPruchody` instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;

namespace AlriDor.Dochazka.D4 {

    public partial class DochazkaD4Old : IDochazkaD4 {

        /// <summary>
        /// Returns absence sums with Dny holding the fraction of the planned shift and Hodiny the
        /// hours. The grouping mode comes from the Gen_abs value of the first code with ident 5 or
        /// 30. Mode 0 writes one entry per absence record, mode 1 merges consecutive overlapped
        /// planned shifts, and mode 2 merges records on consecutive days.
        /// </summary>
        private List<Dch_SumaceD4> _absenceZpracovat() {
            // The configured absence idents are a pipe-separated list. Empty pieces are dropped,
            // and int.Parse throws if a piece is not a whole number.
            var kody_abs = Globals.DchKody.KodyAbs.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            // Distinct absence idents whose production code starts a raw record, in ascending
            // order; the outer loop below runs once per ident.
            var AllPrijData = (from bb in _rawPruchody
                               from cc in DchKody
                               where cc.Vyr_kod == bb.KodStart && kody_abs.Contains(cc.Ident)
                               group bb by new { Absence = cc.Ident } into grp
                               orderby grp.Key.Absence
                               select grp.Key.Absence).ToList();

            List<Dch_SumaceD4> absence_finalni = new List<Dch_SumaceD4>();

            foreach (var u in AllPrijData) {
                decimal dny = 0;
                decimal hodiny = 0;
                // Collects every absence interval of the range; only mode 1 reads it, matching
                // each planned shift against it.
                TimePeriodCollection dec = new TimePeriodCollection();
                DateTime? zap, konec;
                zap = null;
                konec = null;

                foreach (IntervaloveD4 ii in _rawPruchody.Where(cc => cc.Absence > new TimeSpan() && cc.DenPrislSmeny <= _do && cc.DenPrislSmeny >= _od).OrderBy(aa => aa.DenPrislSmeny)) {
                    TimePeriodCollection d = new TimePeriodCollection();
                    d.AddAll(ii.AbsenceIntervaly.ToList());
                    dec.AddAll(d);
                }

                int mzd_kod;

                // MzdKod of the first code in DchKody order whose ident is 59, 119 or 19, or 0 if
                // none has one; with 0, `_vlozAbs` adds nothing.
                mzd_kod = DchKody.Where(cc => cc.Ident == 59 || // absence nahradního volna podle abs.
                                 cc.Ident == 119 || // NV za prac dny V
                                 cc.Ident == 19).Select(cc => cc.MzdKod).FirstOrDefault() ?? 0; // absence

                short duvod_gen_abs;
                // Default(short) is 0, so with neither code present the per-record mode 0 is used.
                duvod_gen_abs = DchKody.Where(cc => cc.Ident == 5 || // "SLC do NV V"
                                                    cc.Ident == 30).Select(cc => cc.Gen_abs).FirstOrDefault(); // "SLC do NV j"

                if (duvod_gen_abs == 0) {
                    // Here the local names are swapped: hodiny is the shift fraction and dnh the
                    // hours, which the argument order hands to Dny and Hodiny respectively.
                    foreach (IntervaloveD4 ii in _rawPruchody.Where(cc => cc.Absence > new TimeSpan() && cc.DenPrislSmeny <= _do && cc.DenPrislSmeny >= _od).OrderBy(m => m.DenPrislSmeny)) {
                        zap = ii.DenPrislSmeny.Value;

                        SmenaPlanovana spln = GetSmenu(zap.Value, false);

                        // Example: 240 minutes of absence on a 480-minute shift gives hodiny 0.5.
                        // With no shift or a zero-length shift, hodiny stays at 0, because
                        // `_vlozAbs` cleared it.
                        if (spln != null && spln.Interval.Duration.TotalMinutes != 0) {
                            decimal dav = (decimal)ii.DobaBezPrestavek.Duration().TotalMinutes;
                            hodiny = dav / (decimal)spln.Interval.Duration.TotalMinutes;
                        }

                        decimal dnh = (decimal)ii.DobaBezPrestavek.Duration().TotalHours;

                        // zap is passed as both start and end, so the entry covers the single day,
                        // and the call resets zap, hodiny and dnh.
                        _vlozAbs(ref zap, ref zap, ref hodiny, ref dnh, mzd_kod, ref absence_finalni);
                    }

                } else if (duvod_gen_abs == 1) {
                    DateTime? zap2 = null;
                    DateTime? konec2 = null;

                    decimal dny_up = 0;
                    decimal hod_up = 0;

                    // Walks the planned shifts in their stored order; a shift with no overlapping
                    // absence closes the running group.
                    foreach (SmenaPlanovana sm in Smeny) {

                        ITimePeriod overl = findOverlapsSmenu(sm, dec);

                        // The run is flushed only once it has hours, and zap is cleared so the
                        // next overlapped shift starts a new date range.
                        if (overl == null && dny_up > decimal.Zero) {
                            _vlozAbs(ref zap2, ref konec2, ref hod_up, ref dny_up, mzd_kod, ref absence_finalni);
                            dny_up = 0;
                            hod_up = 0;
                            zap = null;
                            zap2 = null;
                            konec2 = null;
                        }

                        dny = 0;
                        hodiny = 0;

                        if (overl != null) {

                            if (!zap.HasValue) {
                                zap = sm.DenPrisl;
                                konec = sm.DenPrisl;
                            } else {
                                konec = sm.DenPrisl;
                            }

                            // Only the first overlapping absence period counts, compared with the
                            // shift's own length. Example: a 4 h overlap of an 8 h shift adds 0.5
                            // to hodiny and 4 to dny (hours, despite the name).
                            hodiny += (decimal)overl.Duration.TotalMinutes / (decimal)sm.Interval.Duration.TotalMinutes;
                            dny += (decimal)overl.Duration.TotalHours;
                        }

                        dny_up += dny;
                        hod_up += hodiny;
                        zap2 = zap;
                        konec2 = konec;
                    }

                    // Writes the run still open after the last shift.
                    if (dny_up > decimal.Zero) {
                        _vlozAbs(ref zap2, ref konec2, ref hod_up, ref dny_up, mzd_kod, ref absence_finalni);
                    }

                } else if (duvod_gen_abs == 2) {
                    DateTime? predchozi = null;
                    DateTime? zap2 = null;
                    DateTime? konec2 = null;

                    decimal dny_up = 0;
                    decimal hod_up = 0;

                    foreach (IntervaloveD4 ii in _rawPruchody.Where(cc => cc.Absence > new TimeSpan() && cc.DenPrislSmeny <= _do && cc.DenPrislSmeny >= _od).OrderBy(m => m.DenPrislSmeny)) {

                        if (predchozi.HasValue) {
                            // Only the exact next day continues a run, so a gap, or a second
                            // record on the same day, writes the run so far and starts a new one.
                            if (ii.DenPrislSmeny.Value != predchozi.Value.AddDays(1)) {
                                _vlozAbs(ref zap2, ref konec2, ref dny_up, ref hod_up, mzd_kod, ref absence_finalni);
                                konec2 = null;
                                zap2 = null;
                                hod_up = 0;
                                dny_up = 0;
                                zap = null;
                            }
                        }

                        // Hours are taken from the intervals without breaks, not from the Absence
                        // total.
                        hodiny = (decimal)ii.BezPrestavekIntervaly.Sum((ITimePeriod r) => { return r.Duration.TotalHours; });
                        SmenaPlanovana spl = (SmenaPlanovana)Smeny.FirstOrDefault((SmenaPlanovana aa) => { return aa.DenPrisl == ii.DenPrislSmeny.Value.Date; });

                        // The day fraction uses the length of the planned shift of that day.
                        // Example: 4 h against an 8 h shift adds 0.5. A missing or zero-length
                        // shift adds hours but no days.
                        decimal smc = spl != null ? (decimal)spl.Interval.Duration.TotalHours : 0;

                        if (!zap.HasValue) {
                            zap = ii.DenPrislSmeny;
                            konec = ii.DenPrislSmeny;
                        } else {
                            konec = ii.DenPrislSmeny;
                        }

                        hod_up += hodiny;

                        if (smc != 0) {
                            dny_up += hodiny / smc;
                        }

                        zap2 = zap;
                        konec2 = konec;

                        predchozi = ii.DenPrislSmeny.Value.Date;
                    }

                    // Here dny_up and hod_up match their names, so the fraction goes to Dny and
                    // the hours to Hodiny.
                    if (predchozi.HasValue && hod_up > decimal.Zero) {
                        _vlozAbs(ref zap2, ref konec2, ref dny_up, ref hod_up, mzd_kod, ref absence_finalni);
                    }
                }
            }

            return absence_finalni;
        }

        /// <summary>
        /// Adds one absence summary for the date range when a payroll code is set. Whenever both
        /// dates are present, it then clears the caller's dates and totals through the refs, even
        /// if nothing was added, so the caller can start the next run.
        /// </summary>
        private void _vlozAbs(ref DateTime? aZac, ref DateTime? aKon, ref decimal dny, ref decimal hodiny, int mzd_kod, ref List<Dch_SumaceD4> res) {
            if (aZac.HasValue && aKon.HasValue) {
                if (mzd_kod > 0) {
                    Dch_SumaceD4 aaa = new Dch_SumaceD4() {
                        DatOd = aZac.Value,
                        DatDo = aKon.Value,
                        Dny = dny,
                        Doba = TimeSpan.FromHours((double)hodiny),
                        Hodiny = Math.Round(hodiny, 2),
                        MzdKod = mzd_kod,
                        Typ = DchCistyVykazTyp.absence
                    };
                    res.Add(aaa);
                }

                aZac = null;
                aKon = null;
                dny = 0;
                hodiny = 0;
            }
        }

        /// <summary>
        /// Returns the first period, in collection order, that overlaps the shift interval, or null
        /// if none does.
        /// </summary>
        private ITimePeriod findOverlapsSmenu(SmenaPlanovana sm, TimePeriodCollection vyk) {
            foreach (ITimePeriod k in vyk) {
                if (sm.Interval.OverlapsWith(k)) {
                    return k;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives one holiday supplement entry for each worked interval on a day whose planned shift
        /// is flagged as a holiday. This happens only with the split-by-days variant and a positive
        /// supplement code; otherwise the list is empty.
        /// </summary>
        private List<DchCistyVykazD4> _priplSvatekCistyVykaz() {
            List<DchCistyVykazD4> result = new List<DchCistyVykazD4>();

            if (PriplatekSvatekSettings.VariantaPrirazeniKeDni == PriplSvatek_prirazeni_VariantaKeDni.Rozdelene_Dny) {
                if (PriplatekSvatekSettings.KodPriplatkuSvatek > 0) {
                    foreach (IntervaloveD4 aa in Data.Where(aa => aa.Odpracovano > new TimeSpan() &&
                                                                aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od &&
                                                                Smeny.Where(bb => bb.Svatek).Select(bb => bb.DenPrisl).ToList().Contains(aa.DenPrislSmeny.Value))) {
                        foreach (ITimePeriod cc in aa.OdpracovanoIntervaly) {
                            result.Add(new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.psvatek));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both ref lists are replaced by new ones, so anything the caller passed in is discarded.
        /// Each list stays empty when its supplement code is not positive.
        /// </summary>
        private void _po_dnech_smenne_pripl(ref List<DchCistyVykazD4> odpoledni, ref List<DchCistyVykazD4> nocni) {
            odpoledni = new List<DchCistyVykazD4>();
            nocni = new List<DchCistyVykazD4>();

            if (_smenne_pripl_settings.KodPriplatkuOdpoledni > 0) {
                foreach (IntervaloveD4 aa in Data.Where(aa => aa.Odpoledni > new TimeSpan() && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)) {
                    foreach (ITimePeriod cc in aa.OdpoledniIntervaly) {
                        odpoledni.Add(new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.podpoledni));
                    }
                }
            }

            if (_smenne_pripl_settings.KodPriplatkuNocni > 0) {
                foreach (IntervaloveD4 aa in Data.Where(aa => aa.Nocni > new TimeSpan() && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)) {
                    foreach (ITimePeriod cc in aa.NocniIntervaly) {
                        nocni.Add(new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.pnocni));
                    }
                }
            }
        }

        /// <summary>
        /// Gives one worked and one absence entry per interval of the records in the range, using
        /// the shared `Data` list after any splitting.
        /// </summary>
        private void _vykaz_na_kodech(ref List<DchCistyVykazD4> absence, ref List<DchCistyVykazD4> odprac) {
            absence = new List<DchCistyVykazD4>();
            odprac = new List<DchCistyVykazD4>();

            // vlozani odpracovani na kodech
            foreach (IntervaloveD4 aa in Data.Where(aa => aa.Odpracovano > new TimeSpan() && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)) {
                foreach (ITimePeriod cc in aa.OdpracovanoIntervaly) {
                    odprac.Add(new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.odpracovano));
                }
            }

            // vlozani absence na kodech
            foreach (IntervaloveD4 aa in Data.Where(aa => aa.Absence > new TimeSpan() && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)) {
                foreach (ITimePeriod cc in aa.AbsenceIntervaly) {
                    absence.Add(new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.absence));
                }
            }
        }

        /// <summary>
        /// One break entry per break interval of the records in the range.
        /// </summary>
        private void _prestavky(ref List<DchCistyVykazD4> prestavky) {
            prestavky = new List<DchCistyVykazD4>();

            foreach (IntervaloveD4 aa in Data.Where(aa => aa.Prestavky > new TimeSpan() && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od)) {
                foreach (ITimePeriod cc in aa.PrestavkyIntervaly) {
                    prestavky.Add(new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.prestavka));
                }
            }
        }

        /// <summary>
        /// Standby entries come from the raw records whose start code matches any code with 234 as
        /// Ident, Ident2 or Ident3. No date range filter is applied here, and each entry also keeps
        /// the record's start code in Kod.
        /// </summary>
        private void _pohotovosti(ref List<DchCistyVykazD4> pohotovosti) {
            pohotovosti = new List<DchCistyVykazD4>();

            foreach (IntervaloveD4 aa in _rawPruchody.Where(aa =>
                                        DchKody.Where(bb => (bb.Ident == 234 || bb.Ident2 == 234 || bb.Ident3 == 234)).ToList()
                                        .FindIndex((DchKod cc) => { return cc.Vyr_kod == aa.KodStart; }) > -1)) {
                foreach (ITimePeriod cc in aa.BezPrestavekIntervaly) {
                    DchCistyVykazD4 aaa = new DchCistyVykazD4(aa, new TimeRange(cc.Start, cc.End), DchCistyVykazTyp.pohotovost);
                    aaa.Kod = aa.KodStart;
                    pohotovosti.Add(aaa);
                }
            }
        }

        /// <summary>
        /// Cuts absences that are not generated, substitute leave and records starting with
        /// `_kod_slc` into pieces along the shift times. Each original is replaced by its pieces,
        /// which are appended to `Data`. Breaks are rebuilt at the end because the records have
        /// changed.
        /// </summary>
        private void _rozdelitAbsenceSluzCestyPodleSmen() {
            // Sorting first lets the loop use indexes that stay valid while items are removed and
            // appended.
            Data = Data.OrderBy(aa => aa.DenPrislSmeny).ToList();

            PRISL_SMENY_TYP ps = ParametryDochazky.PRISL_SMENY;

            TimePeriodIntersector<TimeRange> intersec = new TimePeriodIntersector<TimeRange>();
            TimePeriodCollection br_int = new TimePeriodCollection();
            // The planned shift intervals that `_upravCasySmenproPPD` adjusts into the periods the
            // record is cut against.
            br_int.AddAll(Smeny.Select(aa => aa.Interval));

            // The bound is the count before splitting, so pieces appended at the end are not
            // visited and split again.
            int mxx = Data.Count;
            for (int i = 0; i < mxx; i++) {

                IntervaloveD4 aa = Data[i];

                if ((aa.TypZaznamu == TypDchZaznamu.ABSENCE && aa.Generovano == false) ||
                        aa.TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO ||
                        aa.KodStart == _kod_slc) {

                    TimePeriodCollection bb = _upravCasySmenproPPD(aa, br_int, PPDSettings);

                    TimePeriodCollection cc = new TimePeriodCollection();

                    // With GenPrest on the record's code, the whole span from the first start to
                    // the last end is used as one range, so gaps between its intervals are covered
                    // too.
                    if (DchKody.FirstOrDefault((DchKod bbb) => { return bbb.Vyr_kod == aa.KodStart; })?.GenPrest == true) {
                        cc.Add(new TimeRange(aa.BezPrestavekIntervaly.Start, aa.BezPrestavekIntervaly.End));
                    } else {
                        cc.AddAll(aa.BezPrestavekIntervaly);
                    }
                    cc.AddAll(bb);

                    // Splitting always applies to `_kod_slc` records. For absences and substitute
                    // leave, it is skipped when the code's Zpusob is "p" and half-day trimming is
                    // on, or "c" and full-day trimming is on.
                    if (!((aa.TypZaznamu == TypDchZaznamu.ABSENCE && aa.Generovano == false) || aa.TypZaznamu == TypDchZaznamu.NAHRADNI_VOLNO) ||
                        ((DchKody.FirstOrDefault((DchKod bbb) => { return bbb.Vyr_kod == aa.KodStart; }).Zpusob != "p" || !AbsenceOrezavaniSettings.OrezavatPulDny) && (DchKody.FirstOrDefault((DchKod bbb) => { return bbb.Vyr_kod == aa.KodStart; }).Zpusob != "c" || !AbsenceOrezavaniSettings.OrezavatCeleDny))) {

                        // Gives the stretches where periods in the collection overlap, which are
                        // where the record falls within the adjusted shift times; nothing
                        // overlapping leaves the record unchanged.
                        ITimePeriodCollection dd = intersec.IntersectPeriods(cc);

                        if (dd.Count > 0) {

                            IntervaloveD4 ee = Data.GetRange(i, 1)[0];

                            // After removal, i-- makes the loop revisit the same index, which now
                            // holds the next record, and mxx-- keeps the bound on the original
                            // records.
                            Data.RemoveAt(i);
                            i--;
                            mxx--;

                            for (int j = 0; j < dd.Count; j++) {

                                ITimePeriod ff = dd[j];

                                IntervaloveD4 gg = new IntervaloveD4();

                                gg.KodStart = ee.KodStart;

                                // Every piece but the last gets the end code of the code with
                                // Ident 3, and only the last piece keeps the original end code.
                                if (j < dd.Count - 1) {
                                    gg.KodKonec = DchKody.Find((DchKod ww) => { return ww.Ident == 3; }).Vyr_kod; // misto KodKonec dáme tam RW
                                } else {
                                    gg.KodKonec = ee.KodKonec;
                                }

                                gg.Interval = new TimeRange(ff.Start, ff.End);
                                gg.IdPozadavku = ee.IdPozadavku;
                                gg.CPole1 = ee.CPole1;
                                gg.CPole2 = ee.CPole2;
                                gg.NocniIntervaly = new TimePeriodCollection();
                                gg.OdpoledniIntervaly = new TimePeriodCollection();
                                gg.PracStr = ee.PracStr;
                                gg.TypZaznamu = ee.TypZaznamu;
                                // A piece has exactly one interval without breaks and no night,
                                // afternoon or break intervals yet.
                                gg.BezPrestavekIntervaly = new TimePeriodCollection();
                                gg.BezPrestavekIntervaly.Add(ff);
                                gg.PrestavkyIntervaly = new TimePeriodCollection();

                                // Under any other assignment setting, DenPrislSmeny is left unset.
                                if (ps == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY) {
                                    gg.DenPrislSmeny = ff.Start.Date;
                                } else if (ps == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY) {
                                    gg.DenPrislSmeny = ff.End.Date;
                                }
                                // pro vymazani cestovniho paušálu u svatku
                                if (Smeny.FindIndex((SmenaPlanovana aaa) => { return aaa.DenPrisl == gg.DenPrislSmeny && aaa.Svatek == false; }) > -1) {
                                    Data.Add(gg);
                                }

                                _vyk_cele_smeny_uprava(gg);
                            }
                        }
                    }
                }
            }

            // Breaks are regenerated from the new records and stored in `_int_s_prestavkama`.
            _int_s_prestavkama = _generujPrestavky();
        }
    }
}
