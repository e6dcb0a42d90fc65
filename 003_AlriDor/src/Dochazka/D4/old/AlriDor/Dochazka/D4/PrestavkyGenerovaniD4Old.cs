/*
 * Generates break periods for work intervals from break settings. Generuj keeps only raw records
 * that have an interval and a start code listed in KodyGenPrest, consolidates them through
 * FunkceD4, and then, by setting type, places breaks either at repeating offsets from the interval
 * start or at a fixed time of day. Each result pairs one consolidated interval with the breaks
 * that fit it. Both placements use _isPrestApplicable to decide fit, so the PrestNaKonciSmeny
 * setting affects both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlriDor.Funkce;
using Itenso.TimePeriod;

namespace AlriDor.Dochazka.D4.old.AlriDor.Dochazka.D4
{
    /// <summary>
    /// jedna z verzí generování přestávek
    /// </summary>
    public class PrestavkyGenerovaniD4Old
    {
        private PrestavkySettingD4 _sett;
        private List<IntervaloveD4> _rawData;
        private List<IntervalSPrirazenim> _cele_vyk_smeny;

        public PrestavkyGenerovaniD4Old(PrestavkySettingD4 sett, List<IntervaloveD4> rawd,List<IntervalSPrirazenim> cele_vyk_smeny)
        {
            _sett = sett;
            _rawData = rawd;
            _cele_vyk_smeny = cele_vyk_smeny;
        }

        public List<IntervalSPrestavkami> Generuj()
        {
            // The start code is wrapped as |code| before the Contains check, so a match has to be
            // the whole code between pipe separators.
            List<IntervalSPrirazenim> konsolid = FunkceD4.KonsolidacePruchodu(_rawData.Where(aa => aa.Interval != null && Globals.DchKody.KodyGenPrest.Contains(string.Format("|{0}|", aa.KodStart))).ToList()); // jen ty kdy se pracovalo
            List<IntervalSPrestavkami> intervalyPrest = new();
            // When SettingsOK is false, no breaks are generated and an empty list is returned.
            // When it is true, any type other than Interval or PresnyCas throws.
            if (_sett.SettingsOK)
            {
                if (_sett.Typ == TypPrestavky.Interval) intervalyPrest = _intervalove(konsolid);
                else if (_sett.Typ == TypPrestavky.PresnyCas) intervalyPrest = _presny_cas(konsolid);
                else throw new Exception("Nespecifikovaný typ přestávky");
                                
            }
            return intervalyPrest;
        }

        /// <summary>
        /// Both start and end dates are collected, so an interval crossing midnight yields two
        /// days. Distinct then removes repeated days.
        /// </summary>
        private List<DateTime> _dnyProPrest(List<IntervalSPrirazenim> konsolid)
        {
            List<DateTime> dny = new List<DateTime>();
            dny.AddRange(konsolid.Select(aa => aa.Interval.Start.Date));
            dny.AddRange(konsolid.Select(aa => aa.Interval.End.Date));
            return dny.Distinct().ToList();
        }

        /// <summary>
        /// Every interval gets an entry, even if it ends up with no breaks.
        /// </summary>
        private List<IntervalSPrestavkami> _intervalove(List<IntervalSPrirazenim> konsolid)
        {
            List<IntervalSPrestavkami> prestavkyDne = new List<IntervalSPrestavkami>();
            foreach (var prirazeni in konsolid.Select(aa=>aa.Interval))
            {
                IntervalSPrestavkami preDen = new IntervalSPrestavkami();
                preDen.Interval = prirazeni;
                preDen.Prestavky = new TimePeriodCollection();

                int k = 0;

                DateTime? curEnd = prirazeni.Start;
                while (true)
                {
                    // Only the first break uses PrvniPrest, and only when it is set and positive.
                    // Each later break waits Interval after the end of the previous one. Example:
                    // start 6:00, PrvniPrest 4h, Interval 3h, Delka 30min gives 10:00–10:30, then
                    // 13:30–14:00, and so on.
                    TimeSpan prodleva = (k == 0 && _sett.PrvniPrest != null && _sett.PrvniPrest > new TimeSpan()) ? (TimeSpan)_sett.PrvniPrest : (TimeSpan)_sett.Interval;
                    DateTime start = curEnd.Value.AddMinutes(prodleva.TotalMinutes);
                    TimeRange prestavka = new TimeRange(start, start.AddMinutes(_sett.Delka.Value.TotalMinutes), false);

                    // test že je přestávka v intevalu s přirazeny a nekríží jiný interval
                    if (!_isPrestApplicable((TimeRange)prirazeni, prestavka)) break;

                    preDen.Prestavky.Add(prestavka);
                    curEnd = prestavka.End;
                    k++;
                }

                prestavkyDne.Add(preDen);
                
            }

            return prestavkyDne;
        }


        private List<IntervalSPrestavkami> _presny_cas(List<IntervalSPrirazenim> konsolid)
        {
            List<IntervalSPrestavkami> prestavkyDne = new();
            // A zero Delka or PresnyCas produces no breaks at all.
            if (_sett.Delka == new TimeSpan() || _sett.PresnyCas == new TimeSpan()) return prestavkyDne;
            // natrvrdo generuji prestávku pro každý den jestli to vyjde v přirazení tak v ní bude jinak ne
            List<DateTime> dny = _dnyProPrest(konsolid);
            TimePeriodCollection prestavky = new();
            // One candidate break is made per collected day, starting at midnight plus PresnyCas.
            // Example: PresnyCas 12:00 with Delka 30min gives 12:00–12:30 on each day.
            dny.ForEach(aa => {
                DateTime start = aa.Date;
                start = start.AddMinutes(_sett.PresnyCas.Value.TotalMinutes);
                TimeRange prestavka = new TimeRange(start, start.AddMinutes(_sett.Delka.Value.TotalMinutes), false);
                prestavky.Add(prestavka);
                });
            // Every candidate break is tested against every interval, so a break falls only into
            // intervals that cover it.
            foreach (TimeRange prirazeni in konsolid.Select(aa => aa.Interval))
            {
                IntervalSPrestavkami preDen = new IntervalSPrestavkami();
                preDen.Interval = prirazeni;
                preDen.Prestavky = new TimePeriodCollection();
                foreach (TimeRange prestavka  in prestavky)
                    {
                    // test že je přestávka v intevalu s přirazeny a nekríží jiný interval
                    if (_isPrestApplicable(prirazeni, prestavka))
                        {
                            TimePeriodSubtractor<TimeRange> pred = new TimePeriodSubtractor<TimeRange>();
                            TimePeriodCollection f = new TimePeriodCollection();
                            f.Add(prirazeni);
                            TimePeriodCollection snip = new TimePeriodCollection();
                            snip.Add(prestavka);
                            // The break is kept only if some part of the interval is left after
                            // the break is subtracted from it.
                            if (pred.SubtractPeriods(f, snip)?.Count>0)
                                {
                                preDen.Prestavky.Add(prestavka);
                                }
                            
                        }
                    }

                prestavkyDne.Add(preDen);

            }

            return prestavkyDne;
            }

        private bool _isPrestApplicable(TimeRange interval, TimeRange prest)
        {
            // With PrestNaKonciSmeny, the relations EnclosingEndTouching and EndInside are
            // accepted as well as Enclosing. Without it, only Enclosing is accepted.
            PeriodRelation rel = interval.GetRelation(prest);
            if ((rel == PeriodRelation.Enclosing || rel == PeriodRelation.EnclosingEndTouching || rel == PeriodRelation.EndInside) && _sett.PrestNaKonciSmeny) return true;
            if (rel == PeriodRelation.Enclosing && !_sett.PrestNaKonciSmeny) return true;
            return false;
        }
    }
}
