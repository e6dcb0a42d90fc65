/*
 * Generates break ranges inside attendance work intervals, either on a repeating interval scheme
 * or at a fixed time of day, as chosen by the settings' Typ. Generuj() filters the raw records by
 * start code, consolidates them into work ranges and passes them to Generuj(list), which
 * dispatches to _intervalove or _presny_cas. Generuj(TimeRange) feeds a single range into the same
 * path. In the DoplnovatZadanouNaPlnouDelku mode, breaks already entered in the raw data are
 * merged into the work ranges, padded to the default length and avoided by generated breaks. Each
 * candidate break is accepted or rejected by _isPrestApplicable against its work range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public class PrestavkyGenerovaniD4
    {
        /// <summary>
        /// Break settings; every generation path reads them through Settings.
        /// </summary>
        private PrestavkySettingD4 _sett = null;
        /// <summary>
        /// Interruption settings; when enabled, interruption records join the work ranges and their
        /// minutes are taken off each range's end.
        /// </summary>
        private PreruseniGenerovaniSettingsD4 _prerus_gen = null;
        /// <summary>
        /// Raw attendance records that are filtered into work ranges and searched for entered
        /// breaks and interruptions.
        /// </summary>
        private List<IntervaloveD4> _rawData = null;
        /// <summary>
        /// Whole shift ranges; they bound the search for entered breaks, and when null,
        /// entered-break completion is skipped.
        /// </summary>
        private List<IntervalSPrirazenim> _cele_vyk_smeny = null;

        public PrestavkyGenerovaniD4(DochazkaD4 doch, PrestavkySettingD4 sett, PreruseniGenerovaniSettingsD4 prerus_sett, List<IntervaloveD4> rawd, List<IntervalSPrirazenim> cele_vyk_smeny) 
            : this(sett, prerus_sett)
        {
            Dochazka = doch;
            _rawData = rawd;
            _cele_vyk_smeny = cele_vyk_smeny;
        }

        public PrestavkyGenerovaniD4(PrestavkySettingD4 sett, PreruseniGenerovaniSettingsD4 prerus_gen)
        {
            _sett = sett;
            _prerus_gen = prerus_gen;
        }

        public PrestavkyGenerovaniD4(decimal os_cislo, short cislo_pom, System.DateTime obdobi)
        {
            // Settings are built from the employee structure for the first day of the given
            // period; interruption settings, raw data, shift list and Dochazka stay null, so
            // interruption handling and entered-break completion are skipped.
            var dh = new DochazkaFunkce();
            var sz = new StrZam();
            dh.NaplnStrukturuStrZam(obdobi.PrvniDen(), os_cislo, cislo_pom, ref sz);
            var s = new PrestavkySettingD4(sz);
            _sett = s;
        }

        public PrestavkySettingD4 Settings
        {
            get => _sett;
        }

        private DochazkaD4 Dochazka { get; set; }

        public List<IntervalSPrestavkami> Generuj()
        {
            // KodyGenPrest is a pipe-delimited string, so each code is wrapped as "|code|" to
            // avoid matching part of another code.
            var col = _rawData
                .Where(aa => aa.Interval != null && Globals.DchKody.KodyGenPrest.Contains(string.Format("|{0}|", aa.KodStart)))
                .ToList();

            if (_prerus_gen != null)
            {
                if (_prerus_gen?.Enabled ?? false)
                {
                    col.AddRange(_rawData.Where(aa => aa.Interval != null && aa.KodStart == _prerus_gen.KodPreruseni));
                }
            }

            // Codes flagged for manual choice let each record decide: records marked NEGENEROVAT
            // are removed even if their code generates breaks, and records marked GENEROVAT are
            // added only when their code is not already covered by KodyGenPrest, so none is added
            // twice.
            var kody_rucni_gen_prest = Globals.DchKody.Polozky.Where(aa => aa.PrestavkaRucni).Select(aa => aa.Vyr_kod).ToList() ?? new List<int>();
            if (kody_rucni_gen_prest.Count > 0)
            {
                col.RemoveAll(aa => kody_rucni_gen_prest.Contains(aa.KodStart) && aa.PrestavkyRucni == PrestavkyRucniUrceniGenerovani.NEGENEROVAT);
                col.AddRange(_rawData.Where(aa => kody_rucni_gen_prest.Contains(aa.KodStart) && !Globals.DchKody.KodyGenPrest.Contains(string.Format("|{0}|", aa.KodStart)) && aa.PrestavkyRucni == PrestavkyRucniUrceniGenerovani.GENEROVAT));
            }

            var konsolid = FunkceD4.KonsolidacePruchodu(col);
            return Generuj(konsolid);
        }

        public List<IntervalSPrestavkami> Generuj(List<IntervalSPrirazenim> konsolidovano)
        {
            var rv = new List<IntervalSPrestavkami>();
            // Invalid settings give an empty list rather than an exception; an unknown type throws
            // only when the settings are valid.
            if (Settings.SettingsOK)
            {
                if (Settings.Typ == TypPrestavky.Interval)
                {
                    rv = _intervalove(konsolidovano);
                }
                else if (Settings.Typ == TypPrestavky.PresnyCas)
                {
                    rv = _presny_cas(konsolidovano);
                }
                else
                {
                    throw new Exception("Nespecifikovaný typ přestávky");
                }
            }

            return rv;
        }

        public List<IntervalSPrestavkami> Generuj(TimeRange timerange)
        {
            List<IntervalSPrirazenim> konsolid = new();
            // The shift day is taken from the range start, so a range crossing midnight belongs to
            // its first day.
            konsolid.Add(new IntervalSPrirazenim()
            {
                Interval = timerange,
                DenPrislSmeny = timerange.Start.Date
            });

            return Generuj(konsolid);
        }

        /// <summary>
        /// Collects distinct start and end dates, so a night shift from 22:00 to 06:00 yields two
        /// days and each gets its own fixed-time break candidate.
        /// </summary>
        private List<DateTime> _dnyProPrest(List<IntervalSPrirazenim> konsolid)
        {
            List<DateTime> rv = new();
            rv.AddRange(konsolid.Select(aa => aa.Interval.Start.Date));
            rv.AddRange(konsolid.Select(aa => aa.Interval.End.Date));
            return rv.Distinct().ToList();
        }

        /// <summary>
        /// Returns the entered breaks, the entered breaks with any padding, and the padding ranges
        /// alone. All three are empty unless the mode is DoplnovatZadanouNaPlnouDelku and a shift
        /// list exists.
        /// </summary>
        private (List<TimeRange>, List<TimeRange>, List<TimeRange>) _zadanePrestADoplnky(List<TimeRange> konsolid)
        {
            List<TimeRange> prem_zjez = new();
            List<TimeRange> vsech_zjez = new();
            List<TimeRange> doplnky = new();
            if(Settings.ZadaneIGenerovane != ZadaneIGenerovanePrestavkyEnum.DoplnovatZadanouNaPlnouDelku || _cele_vyk_smeny == null)
            {
                return (prem_zjez, vsech_zjez, doplnky);
            }

            foreach (var item in _cele_vyk_smeny)
            {
                // Bounds are inclusive, so a break that only touches the shift start or end is
                // still taken.
                List<IntervaloveD4> csp = _rawData // zadanx pres v dochorig co jsou v prumeru
                .Where(aa => Dochazka.DchKodyPrest.Contains(aa.KodStart) // vsechny prestavky
                && aa.Interval.Start <= item.Interval.End && aa.Interval.End >= item.Interval.Start).ToList(); // zadna prestavka v case
                for (var i = 0; i < csp.Count; i++)
                {
                    prem_zjez.Add(csp[i].Interval);
                    // When no consolidated range overlaps the break, intervr is null and
                    // _isPrestApplicable rejects the padding.
                    var intervr = konsolid.FirstOrDefault(aa => aa.Start <= csp[i].Interval.End && aa.End >= csp[i].Interval.Start);
                    IntervalSPrestavkami pp = new()
                    {
                        Interval = new TimeRange(csp[i].Interval.Start, csp[i].Interval.End, false),
                        Prestavky = new()
                    };
                    var cela = PrestavkySettingD4.DelkaPrestavkyDefault;
                    var akt = csp[i].Interval.Duration;
                    // A break shorter than the default is padded from its end by the difference;
                    // with a 30-minute default, an entered 12:00–12:20 break gets 12:20–12:30,
                    // kept only when it fits the work range.
                    if (akt < cela)
                    {
                        var rest = cela - akt;
                        var dopln = new TimeRange(csp[i].Interval.End, csp[i].Interval.End.AddMinutes(rest.TotalMinutes), false);
                        if (_isPrestApplicable(intervr, dopln))
                        {
                            doplnky.Add(dopln);
                            vsech_zjez.Add(new TimeRange(csp[i].Interval.Start, dopln.End, false));
                        }
                        else
                        {
                            vsech_zjez.Add(new TimeRange(csp[i].Interval.Start, csp[i].Interval.End, false));
                        }
                    }
                    else
                    {
                        vsech_zjez.Add(new TimeRange(csp[i].Interval.Start, csp[i].Interval.End, false));
                    }
                }
            }
            return (prem_zjez, vsech_zjez, doplnky);
        }

        private ITimePeriodCollection _konsolidaceSeZadanymi(List<TimeRange> konsolid, List<TimeRange> zadane_prest)
        {
            if(zadane_prest.Count == 0)
            {
                return (ITimePeriodCollection)konsolid;
            }

            // Work ranges and entered breaks are combined, so a shift split by an entered break
            // merges back into one continuous range.
            TimePeriodCollection konsolid_a_zadane = new TimePeriodCollection();
            konsolid_a_zadane.AddAll(konsolid);
            konsolid_a_zadane.AddAll(zadane_prest);
            var konsolidace = new TimePeriodCombiner<TimeRange>();
            var combined = konsolidace.CombinePeriods(konsolid_a_zadane);
            return combined;
        }

        private List<IntervalSPrestavkami> _intervalove(List<IntervalSPrirazenim> konsolid)
        {
            List<IntervalSPrestavkami> rv = new();
            // This first pass only yields the entered breaks that decide whether ranges are
            // merged; the second pass below recomputes padding against the merged ranges, so the
            // padding lookup finds the whole range.
            var (prem_zjez, vsech_zjez, doplnky) = _zadanePrestADoplnky(konsolid.Select(aa => new TimeRange(aa.Interval.Start, aa.Interval.End, false)).ToList());
            var cele_kons = konsolid.Select(aa => aa.Interval);
            if(Settings.ZadaneIGenerovane == ZadaneIGenerovanePrestavkyEnum.DoplnovatZadanouNaPlnouDelku && prem_zjez.Count > 0)
            {
                cele_kons = _konsolidaceSeZadanymi(konsolid.Select(aa => (TimeRange)aa.Interval).ToList(), prem_zjez);
            }

            var (prem_zjez2, vsech_zjez2, doplnky2) = _zadanePrestADoplnky(cele_kons.Select(aa => new TimeRange(aa.Start, aa.End, false)).ToList());
            if (_prerus_gen?.Enabled ?? false)
            {
                // Each entered break becomes its own result entry whose only break spans the whole
                // entry.
                rv.AddRange(_doplnPrestavkyZPreruseni());
            }
            for (var i = 0; i < cele_kons.Count(); i++)
            {
                ITimePeriod per = cele_kons.ElementAt(i); // vykpoh v casti smeny nebo cele
                if(per != null)
                {
                    #region odecet prerusei

                    int odecet_prerus = 0;
                    if (_prerus_gen?.Enabled ?? false)
                    {
                        // The full duration of every overlapping interruption is summed, truncated
                        // to whole minutes, and taken off the range end: 6:00–14:30 with a
                        // 30-minute interruption becomes 6:00–14:00.
                        odecet_prerus = (int)(_rawData.Where(aa => aa.KodStart == _prerus_gen.KodPreruseni && aa.Interval.Start <= per.End && aa.Interval.End >= per.Start).Sum(aa => aa.Interval.Duration.TotalMinutes));
                        per = new TimeRange(per.Start, per.End.AddMinutes(-odecet_prerus));
                    }
                    #endregion odecet prerusei

                    // When the limit is positive and the range lasts at least that many hours, the
                    // range gets no result entry at all.
                    if(Settings.NegenerovatPriIntervaluDelsiNez > 0 && per.Duration.TotalHours >= (double)Settings.NegenerovatPriIntervaluDelsiNez)
                    {
                        continue;
                    }

                    IntervalSPrestavkami int_pr = new();
                    int_pr.Interval = per;


                    int_pr.Prestavky = new();

                    var poradi = 0;
                    bool kompletni_dalsi_prusvih = false;
                    DateTime? zacatek_dalsi_prest = per.Start;
                    while (true)
                    {
                        // The first break uses the order-1 offset and length, and every later
                        // break uses order 2. With a 4-hour offset and a 30-minute length, a 6:00
                        // range gets 10:00–10:30, and the next break is measured from 10:30.
                        var pom = Settings.IntervalPrestPodlePoradi(poradi == 0 ? 1 : 2);
                        var tr = new TimeRange(zacatek_dalsi_prest.Value.AddMinutes(pom.TotalMinutes), zacatek_dalsi_prest.Value.AddMinutes(pom.TotalMinutes).AddMinutes(Settings.DelkaPrestPodlePoradi(poradi == 0 ? 1 : 2).TotalMinutes), false);
                        if (tr.End > per.End) // preteka mimo obdobi jinak dojde k chybe
                        {
                            tr = new TimeRange(tr.Start, per.End, false);
                        }

                        // This avoidance runs at most once per range: the break count restarts
                        // from the end of the entered break, and poradi advances so later breaks
                        // use the order-2 settings.
                        if (Settings.ZadaneIGenerovane == ZadaneIGenerovanePrestavkyEnum.DoplnovatZadanouNaPlnouDelku && !kompletni_dalsi_prusvih) // pokud je tam zadna predchazejici prestavka z videnych u ktere je treba se vyhybat.
                        {
                            if(vsech_zjez2.Exists(aa=> aa.End >= tr.Start.Add(-PrestavkySettingD4.IntervalPrestavkyDefault) && aa.Start < tr.Start) // pokud by byla tady nove a zacinala v prestdo te puvodni
                                || prem_zjez2.Exists(aa => aa.Start <= per.Start.Add(PrestavkySettingD4.IntervalPrestavkyDefault) && aa.Start > per.Start)) // pokud by se dnes generujici prest (prvni z nich prolinala do te zadane
                            {
                                var prusvih = vsech_zjez2.FirstOrDefault(aa => aa.End >= tr.Start.Add(-PrestavkySettingD4.IntervalPrestavkyDefault) && aa.Start < tr.Start);
                                zacatek_dalsi_prest = prusvih == null ? vsech_zjez2.FirstOrDefault(aa => aa.Start <= per.Start.Add(PrestavkySettingD4.IntervalPrestavkyDefault) && aa.Start > per.Start).End : prusvih.End;
                                poradi++;
                                kompletni_dalsi_prusvih = true;
                                continue;
                            }
                        }

                        // The loop ends at the first break that does not fit, which is also how a
                        // clamped break at the range end is accepted or rejected.
                        if (_isPrestApplicable((TimeRange)per, tr))
                        {
                            int_pr.Prestavky.Add(tr);
                            zacatek_dalsi_prest = tr.End;
                        }
                        else
                        {
                            break;
                        }
                        poradi++;
                    }

                    // Padding that overlaps the range is added after the generated breaks, so the
                    // break list is not in time order.
                    foreach(var doplnek in doplnky2.Where(aa=>aa.OverlapsWith(per)))
                    {
                        int_pr.Prestavky.Add(new TimeRange(doplnek.Start, doplnek.End, false));
                    }

                    rv.Add(int_pr);
                }
            }
            return rv;
        }

        /// <summary>Generování přestávek na základě zadání v intervaloveD4</summary>
        private List<IntervalSPrestavkami> _doplnPrestavkyZPreruseni()
        {
            List<IntervalSPrestavkami> col = new List<IntervalSPrestavkami>();
            foreach (var item in _cele_vyk_smeny)
            {
                // Entered breaks are found by record type, not by code, and any overlap with a
                // shift, touching included, counts.
                _rawData.Where(aa => aa.TypZaznamu == TypDchZaznamu.PrestavkaZadana && aa.Interval.Start <= item.Interval.End && aa.Interval.End >= item.Interval.Start)
                    .ToList().ForEach(aa =>
                    {
                        IntervalSPrestavkami int_pr = new();
                        int_pr.Interval = new TimeRange(aa.Interval.Start, aa.Interval.End, false);
                        int_pr.Prestavky = new();
                        int_pr.Prestavky.Add(new TimeRange(aa.Interval.Start, aa.Interval.End, false));
                        col.Add(int_pr);
                    });
            }
            return col;

        }

        /// <summary>Generování přestávky v přesný čas</summary>
        private List<IntervalSPrestavkami> _presny_cas(List<IntervalSPrirazenim> konsolid)
        {
            List<IntervalSPrestavkami> rv = new List<IntervalSPrestavkami>();
            // A zero length or zero time of day means no fixed-time break is configured, and the
            // result is empty rather than a list of empty entries.
            if (Settings.Delka == TimeSpan.Zero || Settings.PresnyCas == TimeSpan.Zero)
            {
                return rv;
            }

            var dny = _dnyProPrest(konsolid);
            TimePeriodCollection prestavky = new();
            dny.ForEach(aa =>
            {
                // The break starts that many minutes after midnight of each collected day: a time
                // of 11:30 with a 30-minute length gives 11:30–12:00.
                var strt = aa.Date.AddMinutes(Settings.PresnyCas.Value.TotalMinutes);
                var prest = new TimeRange(strt, strt.AddMinutes(Settings.Delka.Value.TotalMinutes), false);
                prestavky.Add(prest);
            });

            foreach(TimeRange interval in konsolid.Select(aa => aa.Interval))
            {
                // Every work range gets an entry, even when no break applies, unlike the interval
                // scheme, which can skip a range.
                IntervalSPrestavkami int_pr = new IntervalSPrestavkami() { Interval = interval, Prestavky = new() };
                foreach(TimeRange prest in prestavky)
                {
                    if(_isPrestApplicable(interval, prest)) // prestavka v interval
                    {

                        // pokud je splnena podminka a nelezi na prestavce
                        var cpd = new TimePeriodSubtractor<TimeRange>();
                        TimePeriodCollection l = new();
                        l.Add(interval);
                        TimePeriodCollection k = new();
                        k.Add(prest);
                        // The break is kept only if removing it from the interval leaves some work
                        // time.
                        var zbyva = cpd.SubtractPeriods(l, k);
                        if(zbyva?.Count > 0)
                        {
                            int_pr.Prestavky.Add(prest);
                        }
                    }
                }
                rv.Add(int_pr);
            }
            return rv;
        }

        private bool _isPrestApplicable(TimeRange interval, TimeRange prest)
        {
            if (interval == null || prest == null)
            {
                return false;
            }

            // Enclosing means the break lies strictly inside the interval; EnclosingEndTouching
            // and EndInside cover a break that ends at or runs past the interval end, which counts
            // only when PrestNaKonciSmeny is set. A break that starts at the interval start is
            // rejected in both cases.
            var rel = interval.GetRelation(prest);
            if((rel == PeriodRelation.Enclosing || rel == PeriodRelation.EnclosingEndTouching || rel == PeriodRelation.EndInside) && Settings.PrestNaKonciSmeny)
            {
                return true;
            }
            else if (rel == PeriodRelation.Enclosing && !Settings.PrestNaKonciSmeny)
            {
                return true;
            }

            return false;
        }
    }
}
