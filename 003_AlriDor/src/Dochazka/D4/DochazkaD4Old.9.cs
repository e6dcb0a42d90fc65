/*
 * Turns one employee's raw attendance records into per-day working data, including work that runs
 * past midnight. GetRawDataConversion filters the records and turns them into intervals in
 * _rawPruchody. _generujPrestavky merges them into the shared _cele_vyk_smeny list and builds
 * breaks. _prirazeniSmenyDni and _upravaRawData then give every interval and break a shift day and
 * split work into break-free and break parts. _smennePriplatky reads those break-free parts to
 * find afternoon and night supplements, and CreateRekapitulaci sums the break-free time per code.
 * The remaining public methods shape the same data for display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
namespace AlriDor.Dochazka.D4 {
    /// <summary>
    /// Data per den včetně práce před a po půlnoci
    /// </summary>
    public partial class DochazkaD4Old : IDochazkaD4 {

        /// <summary>
        /// pro prípad-pokud je absence zadaná jako čas Od - Do
        /// Tato funkce zkousi cely den rozdelit podle casu Od - Do uvedeneho v PPD casy.
        /// </summary>
        TimePeriodCollection _upravCasySmenproPPD(IntervaloveD4 d, TimePeriodCollection col_smeny, PPDSettingD4 sett) {
            // The times are changed only for an absence whose start code is in PPDSettings.Kody;
            // in every other case the same col_smeny instance is returned. The guard reads
            // this.PPDSettings, but the new times come from the sett argument.
            if (d.TypZaznamu == TypDchZaznamu.ABSENCE && this.PPDSettings != null) {
                if (this.PPDSettings?.Kody.Contains(d.KodStart) == true) {
                    // Each shift keeps its start and end dates but gets the times from sett, so
                    // 22:00 Mon–06:00 Tue with CasOd 08:00 and CasDo 16:00 becomes 08:00 Mon–16:00
                    // Tue; the input collection is left as it was.
                    TimePeriodCollection smeny_out = new TimePeriodCollection();
                    for (int i = 0; i < col_smeny.Count; i++) {
                        smeny_out.Add(new TimeRange(col_smeny[i].Start.Date.Add(sett.CasOd), col_smeny[i].End.Date.Add(sett.CasDo)));
                    }
                    return smeny_out;
                }
            }

            return col_smeny;
        }

        /// <summary>
        ///     Konsolidace původních pruchodu !!
        ///     Tj na data se nemenime ale menime pouze ty _cele_vyk_smeny aby to vypadalo jak
        ///     v puvodnim intervalu
        /// </summary>
        private void _vyk_cele_smeny_uprava(IntervaloveD4 d2) {
            //oi->1 Odstrani se puvodni nepouziteny cely den u noční smeny
            var index_for_removed = _cele_vyk_smeny.FindIndex(aa => aa.Interval.Start.Date != aa.Interval.End.Date
                                                         && aa.Interval.Start <= d2.Interval.Start
                                                         && aa.Interval.End >= d2.Interval.End);
            // FindIndex returns -1 when no whole shift both crosses midnight and fully contains
            // d2; otherwise only the first such shift is removed.
            if (index_for_removed > -1) {
                _cele_vyk_smeny.RemoveAt(index_for_removed);
            }

            //oi->2 Konsolidace a kontrola jestli je o noci a aby se zbytecne nevytvareli vsechny noci
            var ind_for_trg = _cele_vyk_smeny.FindIndex(aa => aa.DenPrislSmeny == d2.DenPrislSmeny);
            // When the list has no entry yet for d2's shift day, d2's own interval becomes that
            // day's whole shift.
            if (ind_for_trg < 0) {
                _cele_vyk_smeny.Add(new IntervalSPrirazenim { DenPrislSmeny = d2.DenPrislSmeny, Interval = d2.Interval });
            } else {
                // Otherwise d2 and the day's existing interval are merged by KonsolidacePruchodu,
                // and its output is appended with AddRange.
                List<IntervaloveD4> pom = new List<IntervaloveD4> { d2, new IntervaloveD4 { DenPrislSmeny = d2.DenPrislSmeny, Interval = _cele_vyk_smeny[ind_for_trg].Interval as TimeRange } };
                List<IntervalSPrirazenim> pom2 = FunkceD4.KonsolidacePruchodu(pom);
                _cele_vyk_smeny.AddRange(pom2);
            }
        }

        /// <summary>
        ///     Data uprav pro zobrazeni
        /// </summary>
        public List<PruchodZobrazeniD4> IntervalyPodleKalDne(DateTime adDen) {
            List<PruchodZobrazeniD4> vyst = new List<PruchodZobrazeniD4>();
            bool lb_den_existuje = DataPoDnech.Dny.FirstOrDefault(aa => aa.Datum == adDen).Oznaceno;
            // Only passages dated on the requested calendar day are taken, kept in the order of
            // _ist_casy.
            foreach (var r in _ist_casy.Where(aa => aa.Cas.Date == adDen.Date)) {
                vyst.Add(new PruchodZobrazeniD4 { Cas = r.Cas, Id = r.Id, Kod = r.Kod, Operace = r.Operace });
            }

            // Starting at 1 means the first passage is never marked here; with codes 1, 1, 2 only
            // the second passage gets DvaStejnePruchodyPoSobe.
            for (int i = 1; i < vyst.Count; i++) {
                if (vyst[i].Kod == vyst[i - 1].Kod) {
                    vyst[i].TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.DvaStejnePruchodyPoSobe;
                }
            }
            // This lookup compares with adDen.Date, while the one above compares with adDen
            // including its time.
            var den = DataPoDnech.Dny.FirstOrDefault(aa => aa.Datum == adDen.Date);
            // The 20-hour test comes first, so a 21-hour day gets only the 20-hour mark; 13 hours
            // gives the 12-hour mark, and exactly 12 hours gives none because the tests are
            // strict. Both marks go on the first passage only.
            if (den.OdpracTS + den.AbsenceTS > TimeSpan.FromHours(20)) {
                if (vyst.Count > 0) {
                    vyst[0].TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.VykazanoViceNez20Hodin;
                }
            } else if (den.OdpracTS + den.AbsenceTS > TimeSpan.FromHours(12)) {
                if (vyst.Count > 0) {
                    vyst[0].TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.VykazanoViceNez12Hodin;
                }
            }

            return vyst;
        }
        /// <summary>
        /// Each planned shift is cut to tmr, so shift 22:00 Mon–06:00 Tue cut to all of Tuesday
        /// gives 00:00–06:00 Tue, still with the shift's DenPrisl.
        /// </summary>
        public List<SmenaPlanovana> SmenyPodleIntevalu(TimeRange tmr) {
            List<SmenaPlanovana> vyst = new List<SmenaPlanovana>();

            foreach (var item in Smeny) {
                var vys = tmr.GetIntersection(item.Interval) as TimeRange;
                // GetIntersection gives null for disjoint ranges, and a range that only touches
                // gives zero minutes; both are skipped.
                if (vys != null) {
                    if (vys.Duration.TotalMinutes > 0) {
                        SmenaPlanovana sm_pl = new SmenaPlanovana { DenPrisl = item.DenPrisl, Interval = vys };
                        vyst.Add(sm_pl);
                    }
                }
            }

            return vyst;
        }

        /// <summary>
        ///     Data upravy pro zobrazeni
        /// </summary>
        public List<PruchodD4> IntervalProZobrazeni(List<IntervalyHrubeD4> aPr, DateTime adDen) {
            adDen = adDen.Date;
            List<PruchodD4> vyst = new List<PruchodD4>();
            foreach (IntervalyHrubeD4 p in aPr) {
                // Zkratka is null when no code in DchKody has this Vyr_kod.
                string ls_zkr_s = DchKody.Where(aa => aa.Vyr_kod == p.KodStart).Select(aa => aa.Zkratka).FirstOrDefault();
                string ls_zkr_k = DchKody.Where(aa => aa.Vyr_kod == p.KodKonec).Select(aa => aa.Zkratka).FirstOrDefault();
                // A row tied to a request (IdPozadavku has a value) is shown as not editable.
                bool lb_edit = !p.IdPozadavku.HasValue;
                vyst.Add(new PruchodD4 {
                    KodStart = p.KodStart,
                    KodStartNazev = ls_zkr_s,
                    Start = p.CasOd,
                    End = p.CasDo,
                    CasOdId = p.CasOdId,
                    CasDoId = p.CasDoId,
                    KodKonec = p.KodKonec,
                    KodKonecNazev = ls_zkr_k,
                    Editable = lb_edit,
                });
            }

            return vyst;
        }


        /// <summary>
        ///     smenne priplatky
        /// </summary>
        void _smennePriplatky() {
            // Builds daily afternoon windows and night windows over _od.._do, cuts worked time to
            // them, and then drops a day's supplement when it is too short.
            PRISL_SMENY_TYP lo_prisl_typ = ParametryDochazky.PRISL_SMENY;
            var pom = new TimePeriodCollection();

            //odpoledni
            if (_smenne_pripl_settings.OdpoledniNarok) {
                // Each day gets a window from OdpoledniOd to NocniOd on that same date, e.g.
                // 14:00–22:00.
                for (var dt2 = _od.Date; dt2 <= _do.Date; dt2 = dt2.AddDays(1)) {
                    pom.Add(new TimeRange(dt2.AddMinutes(_smenne_pripl_settings.OdpoledniOd.TotalMinutes), dt2.AddMinutes(_smenne_pripl_settings.NocniOd.TotalMinutes)));
                }
            }
            //nocni
            TimePeriodCollection pom2 = new TimePeriodCollection();
            if (_smenne_pripl_settings.NocniNarok) {
                var dt_od = _od.Date;
                var dt_do = _do.Date;
                // When the shift day follows the end of the shift, the night windows move back one
                // day, so the night that ends on _od is covered too.
                if (lo_prisl_typ == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY) {
                    dt_od = dt_od.AddDays(-1);
                    dt_do = dt_do.AddDays(-1);
                }
                for (; dt_od <= dt_do; dt_od = dt_od.AddDays(1)) {
                    // Night windows run from NocniOd to RanniOd of the next day, e.g. 22:00
                    // Mon–06:00 Tue.
                    pom2.Add(new TimeRange(dt_od.AddMinutes(_smenne_pripl_settings.NocniOd.TotalMinutes), dt_od.AddDays(1).AddMinutes(_smenne_pripl_settings.RanniOd.TotalMinutes)));
                }
            }
            TimePeriodIntersector<TimeRange> intersector = new TimePeriodIntersector<TimeRange>();
            
            //projdeme intervalu pruchody
            for (int i = 0; i < _rawPruchody.Count; i++) {
                var inter = _rawPruchody[i];
                // Only worked-time records get supplements; absences are skipped.
                if (inter.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA) {
                    //prestavky odecteme
                    TimePeriodCollection pres = new TimePeriodCollection();
                    foreach (var itm in inter.BezPrestavekIntervaly) {
                        pres.Add(itm);
                    }

                    //Odpolední příplatek
                    TimePeriodCollection col_odpoledne = new TimePeriodCollection();
                    // IntersectPeriods returns the spans where at least two periods overlap. If
                    // the windows don't overlap each other and the break-free parts don't either,
                    // this gives worked time inside a window, so work from 12:00 to 18:00 yields
                    // 14:00–18:00 of afternoon time.
                    col_odpoledne.AddAll(pom);
                    col_odpoledne.AddAll(pres);
                    var col_odpoledne_prunik = intersector.IntersectPeriods(col_odpoledne);
                    if (col_odpoledne_prunik.Count > 0) {
                        // AddAll appends to whatever the interval already holds.
                        inter.OdpoledniIntervaly.AddAll(col_odpoledne_prunik);
                    }

                    //noční příplatek
                    TimePeriodCollection col_nocni = new TimePeriodCollection();
                    col_nocni.AddAll(pom2);
                    col_nocni.AddAll(pres);
                    var col_nocni_prunik = intersector.IntersectPeriods(col_nocni);
                    if (col_nocni_prunik.Count > 0) {
                        inter.NocniIntervaly.AddAll(col_nocni_prunik);
                    }
                }
            }

            //kontrola podle poctu hodin v odpoledni a kdyz je mene nez je lhuta, tak smazat to co je v odpoledni
            var par_smDoTyd = _smenne_pripl_settings.OdpoledniNarokPoOdprac;
            // A shift day qualifies only when its supplement time is above these thresholds,
            // compared per day after summing.
            var par_smNocTyd = _smenne_pripl_settings.NocniNarokPoOdprac;
            //odpoledni
            foreach (var item in _rawPruchody.Where(s => s.Odpoledni.TotalMinutes > 0).GroupBy(s => new { s.DenPrislSmeny }).OrderBy(g => g.Key.DenPrislSmeny).Select(g => new { g.Key.DenPrislSmeny, Doba = TimeSpan.FromMinutes((int)g.Sum(ss => ss.OdpoledniIntervaly.Duration.TotalMinutes)) })) {
                // The test is <=, so with a 2-hour threshold both 1.5 hours and exactly 2 hours
                // clear every afternoon interval of that shift day.
                if(item.Doba <= par_smDoTyd) {
                    //Smazeme veskerou vyplatu
                    foreach (var itm in _rawPruchody.Where(aa => aa.DenPrislSmeny == item.DenPrislSmeny)) {
                        itm.OdpoledniIntervaly.Clear();
                    }
                }
            }
            //nocni 
            foreach (var item in _rawPruchody.Where(s => s.Nocni.TotalMinutes > 0).GroupBy(s => new { s.DenPrislSmeny }).OrderBy(g => g.Key.DenPrislSmeny).Select(g => new { g.Key.DenPrislSmeny, Doba = TimeSpan.FromMinutes((int)g.Sum(ss => ss.NocniIntervaly.Duration.TotalMinutes)) })) {
                // Same rule for night time: a total at or below NocniNarokPoOdprac clears the
                // night intervals of every record on that shift day.
                if (item.Doba <= par_smNocTyd) {
                    //Smazeme veskerou vyplatu
                    foreach (var itm in _rawPruchody.Where(aa => aa.DenPrislSmeny == item.DenPrislSmeny)) {
                        itm.NocniIntervaly.Clear();
                    }
                }
            }
        }
        public void CreateRekapitulaci() {
            // Adds each record's break-free time to the recap line for its start code;
            // Rekapitulace is not cleared here, so the sums go onto what it already holds.
            foreach (var iie in _rawPruchody) {
                var kod = iie.KodStart;
                var doba = iie.DobaBezPrestavek;
                var ars = Rekapitulace.FirstOrDefault(aa => aa.Kod == kod);
                // An existing line is reused only when its code is above zero, so records with
                // code 0 or less each add their own line.
                if (ars != null && ars.Kod>0) {
                    ars.Doba = ars.Doba + doba;
                } else {
                    ars = new DchRekapitulaceItem();
                    ars.Kod = kod;
                    // Zkratka and Nazev stay null when the code is not in DchKody.
                    ars.Zkratka = DchKody.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Zkratka;
                    ars.Nazev = DchKody.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Nazev;
                    ars.Doba = doba;
                    Rekapitulace.Add(ars);
                }
            }
        }
        /// <summary>
        ///     upravy dat !!! Tj odecteni prestavek a dan den !!!
        /// </summary>
        void _upravaRawData(List<IntervaloveD4> rawPruchody, List<IntervalSPrestavkami> int_prest, bool vcetne_prest = true) {
            // Gives each raw record a shift day and, if asked, splits it into break-free parts and
            // break parts. An exception stops the loop, and records already handled keep their
            // changes.
            try {
                // The loop bound is counted again on each pass, so it follows the removals below.
                for (int i = 0; i < rawPruchody.Where(aa => aa.Doba == null).Count(); i++) {
                    bool review = false;
                    for (int j = 0; j < _cele_vyk_smeny.Count; j++) {
                        //a<->b
                        if (_cele_vyk_smeny[j].Interval.Start.Date != _cele_vyk_smeny[j].Interval.End.Date) {
                            var pris = _prunikSeSmenou(rawPruchody[i]);
                            if (pris.HasValue) {
                                rawPruchody[i].DenPrislSmeny = pris;
                                review = true;
                                break;
                            }
                        }
                        //a<->b
                        if (_cele_vyk_smeny[j].Interval.OverlapsWith(rawPruchody[i].Interval)) {
                            rawPruchody[i].DenPrislSmeny = _cele_vyk_smeny[j].DenPrislSmeny;
                            review = true;
                            break;
                        }
                    }

                    // A record that matches no whole shift is removed; i-- keeps the next record
                    // from being skipped.
                    if (!review) {
                        rawPruchody.RemoveAt(i);
                        i--;
                        continue;
                    }

                    if (vcetne_prest) {

                        //prestavky
                        TimePeriodSubtractor<TimeRange> subtractor = new TimePeriodSubtractor<TimeRange>();
                        TimePeriodCollection tmp = new TimePeriodCollection();
                        tmp.Add(rawPruchody[i].Interval);

                        TimePeriodCollection tmpPrest = new TimePeriodCollection();
                        // Breaks from every entry in int_prest are pooled, whatever their shift
                        // day.
                        int_prest.ForEach(aa => {
                            tmpPrest.AddAll(aa.Prestavky);
                        });

                        // Taking the breaks away gives the worked parts, and taking those from the
                        // record gives the break parts: 06:00–14:00 with a break from 10:00 to
                        // 10:30 gives 06:00–10:00 and 10:30–14:00, plus 10:00–10:30.
                        var intervalsWithoutPrest = subtractor.SubtractPeriods(tmp, tmpPrest);
                        var intervalsWithPrest = subtractor.SubtractPeriods(tmp, intervalsWithoutPrest);

                        rawPruchody[i].BezPrestavekIntervaly = intervalsWithoutPrest as TimePeriodCollection;

                        // Clearing first means a rerun replaces the break parts and does not add
                        // to them.
                        rawPruchody[i].PrestavkyIntervaly.Clear();
                        rawPruchody[i].PrestavkyIntervaly.AddAll(intervalsWithPrest);
                    }
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        ///     Zjisti jeslti je den ktery jedem analyzuje v rozmezi smeny
        ///     prislusneho nocniho cyklu, dle toho da link na den zahajeni smeny !!! 
        /// </summary>
        DateTime? _prunikSeSmenou(IntervaloveD4 intervaloveD4) {
            // The first overlapping planned shift in Smeny wins, so their order decides ties; null
            // means none overlaps.
            foreach (var item in Smeny) {
                if (item.Interval.OverlapsWith(intervaloveD4.Interval)) {
                    return item.DenPrisl;
                }
            }
            return null;
        }

        /// <summary>
        ///     Pokud je cely den jde do prace tak ho pomoci noci prirad a smazej
        /// </summary>
        void _prirazeniSmenyDni() {
            //Pokud je cely den o nocni smene ruzny tak smaz
            for (int i = 0; i < _cele_vyk_smeny.Count; i++) {
                // Each whole shift gets its day, and those outside _od.._do are removed; i-- keeps
                // the next one from being skipped.
                if (!_prirazeniSmenyDni(_cele_vyk_smeny[i])) {
                    _cele_vyk_smeny.RemoveAt(i);
                    i--;
                }
            }
            //Pro prestavky
            for (int i = 0; i < _cele_vyk_smeny.Count; i++) {
                // A break that overlaps several whole shifts ends up with the day of the last one
                // in the list.
                for (int j = 0; j < _int_s_prestavkama.Count(); j++) {
                    if (_int_s_prestavkama[j].Interval.OverlapsWith(_cele_vyk_smeny[i].Interval)) {
                        _int_s_prestavkama[j].DenPrislSmeny = _cele_vyk_smeny[i].DenPrislSmeny;
                    }
                }
            }
        }

        /// <summary>
        ///     Pokud je cele vykazani jen o noci pokud neleze do intervalu
        ///     praceho tak smaz, jinak link na prislusny den
        /// </summary>
        bool _prirazeniSmenyDni(IntervalSPrirazenim interval) {
            // For 22:00 Mon–06:00 Tue the day is Tuesday when it follows the end of the shift and
            // Monday when it follows the start; any other setting keeps the day already set.
            PRISL_SMENY_TYP lo_prisl_typ = ParametryDochazky.PRISL_SMENY;
            if (lo_prisl_typ == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY) {
                interval.DenPrislSmeny = interval.Interval.End.Date;
            } else if (lo_prisl_typ == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY) {
                interval.DenPrislSmeny = interval.Interval.Start.Date;
            }
            // The day is compared with _od and _do as stored, with any time part they hold.
            if (interval.DenPrislSmeny < _od || interval.DenPrislSmeny > _do) {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     generuj prestavky
        /// </summary>
        private List<IntervalSPrestavkami> _generujPrestavky() {
            // _cele_vyk_smeny is replaced here as a side effect, so this must run before the
            // methods that read it.
            _cele_vyk_smeny = FunkceD4.KonsolidacePruchodu(_rawPruchody);
            var ld_35 = new PrestavkyGenerovaniD4(_prestavky_settings, _rawPruchody, _cele_vyk_smeny);
            return ld_35.Generuj();
        }


        /// <summary>
        ///     Nacte data
        /// </summary>
        public List<IntervalyHrubeD4> GetRawData() {
            // The departure codes are loaded into _kodyOdchodu before the overload reads the
            // records for _od.._do.
            _kodyOdchodu = _par_doch.GetKodyOdchodu();

            return GetRawData(_od,_do);
        }

        /// <summary>
        ///     Prevede Neupraveny IntervalyHrube na IntevreloveD4 se vsemi upravami !!
        /// </summary>
        private List<IntervaloveD4> GetRawDataConversion() {
            var dta = this.PruchodyNeupravene;
            // A record with a PPD code and an end equal to the 2100-01-01 value gets an end on its
            // start date at PPDSettings.CasDo, but only if it starts before that time. With CasDo
            // 15:30, a 07:00 start ends at 15:30 and a 16:00 start is left alone, so the filter
            // below drops it.
            if (PPDSettings.Enabled == true) {
                dta.Where(aa => PPDSettings.Kody.Contains(aa.KodStart) && aa.CasDo == new DateTime(2100, 1, 1)).ToList().ForEach(bb => {
                    if (bb.CasOd.Value.TimeOfDay < PPDSettings.CasDo) {
                        bb.CasDo = bb.CasOd.Value.Date.Add(PPDSettings.CasDo);
                    }
                });
            }
            // Records with no start or end, or with the 2100-01-01 value at either end, are not
            // turned into intervals.
            List<IntervaloveD4> out_list = dta.Where(x => x.CasOd != null && x.CasDo != null && x.CasOd != new DateTime(2100, 1, 1) && x.CasDo != new DateTime(2100, 1, 1)).Select(x => new IntervaloveD4(x)).ToList();

            // Only intervals that lie fully within 31 days before _od and 31 days after _do are
            // kept.
            out_list.RemoveAll(aa => aa.Interval.Start < _od.AddDays(-31) || aa.Interval.End < _od.AddDays(-31));
            out_list.RemoveAll(aa => aa.Interval.Start > _do.AddDays(31) || aa.Interval.End > _do.AddDays(31));

            return out_list;
        }


        /// <summary>
        ///     prochazi databazi pruchodu
        /// </summary>
        List<Dch_Casy.Str_Dch_Casy> _db_pruchody(DateTime ad_od, DateTime ad_do) {
            // The first query covers from midnight of _od to the last minute of _do, in time
            // order; the date bounds are passed as strings made by DateTimeToString17.
            var vys = _od.Date;
            var down = this._do.Date.PosledniMinuta();
            // The lower bound for the second query is one month before _od.
            var dp = vys.AddMonths(-1);
            var ld_cout = new List<Dch_Casy.Str_Dch_Casy>();
            string command = "select kod, prac_str, cas, doba, castka, c_pole1, c_pole2, n_pole1, operace, id_poz, poznamka, id " +
                 " from dch_casy d1 where d1.os_cislo = @os_cislo " +
                 " and d1.cislo_pom=@cislo_pom " +
                 " and d1.cas >= @cas_od and d1.cas <= @cas_do " +
                 " order by cas ";
            var pars = new ParametryPrikazu {
                new VelmeZo("os_cislo", DbType.Decimal, _os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, _cislo_pom),
                new VelmeZo("cas_od", DbType.String, vys.DateTimeToString17()),
                new VelmeZo("cas_do", DbType.String, down.DateTimeToString17()),
            };
            // Only when the first read returns "DP" are the records from the month before _od read
            // as well, newest first, and added to the same list through ref.
            if (_nacistPruchody("", command, pars, ref ld_cout)=="DP") {
                command = "select kod, prac_str, cas, doba, castka, c_pole1, c_pole2, n_pole1, operace, id_poz, poznamka, id " +
                     " from dch_casy d1 where d1.os_cislo = @os_cislo " +
                     " and d1.cislo_pom=@cislo_pom " +
                     " and d1.cas < @cas " +
                     " and d1.cas >= @mcas_od order by cas desc";
                pars = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, _os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, _cislo_pom),
                    new VelmeZo("mcas_od", DbType.String, dp.DateTimeToString17()),
                    new VelmeZo("cas", DbType.String, vys.DateTimeToString17())
                };
                _nacistPruchody("PP", command,pars, ref ld_cout);
            }
            return ld_cout;
        }
    }
}
