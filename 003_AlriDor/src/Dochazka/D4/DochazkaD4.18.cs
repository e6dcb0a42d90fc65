/*
 * Splits attendance data into display rows, per-code totals and surcharge intervals. Planned
 * shifts can be clipped to a time range, and raw intervals become display passes labelled with
 * code abbreviations. CreateRekapitulaci sums work time without breaks per code and turns it into
 * days using each day's planned shift length. The private methods fill each worked record's
 * holiday, afternoon and night interval collections. They do this by overlapping the worked
 * periods with holiday days or daily time windows through the TimePeriod library's intersector.
 */
using Itenso.TimePeriod;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Returns one new SmenaPlanovana per planned shift that overlaps tmr, keeping the shift's
        /// DenPrisl but with its Interval cut down to the overlap.
        /// </summary>
        public List<SmenaPlanovana> SmenyPodleIntevalu(TimeRange tmr)
        {
            var smeny = new List<SmenaPlanovana>();
            foreach (var sm in Smeny)
            {
                // GetIntersection returns null when the ranges do not meet, so those shifts are
                // skipped.
                TimeRange difIntersect = tmr.GetIntersection(sm.Interval) as TimeRange;

                if(difIntersect != null)
                {
                    // Ranges that only touch give a zero-length overlap, which is not kept.
                    if (difIntersect.Duration.TotalMinutes > 0)
                    {
                        SmenaPlanovana sp = new SmenaPlanovana
                        {
                            DenPrisl = sm.DenPrisl,
                            Interval = difIntersect
                        };
                        smeny.Add(sp);
                    }
                }
                
            }
            return smeny;
        }

        

        public List<PruchodD4> IntervalProZobrazeni(List<IntervalyHrubeD4> aPr, DateTime adDen)
        {
            adDen = adDen.Date;
            var pruchody = new List<PruchodD4>();

            foreach(var p in aPr)
            {
                // FirstOrDefault leaves the abbreviation null when no code in DchKody matches.
                var kodStart = DchKody.Where(aa => aa.Vyr_kod == p.KodStart).Select(aa => aa.Zkratka).FirstOrDefault();
                var kodEnd = DchKody.Where(aa => aa.Vyr_kod == p.KodKonec).Select(aa => aa.Zkratka).FirstOrDefault();
                // Only intervals not tied to a request (IdPozadavku null) are marked editable.
                var edit = p.IdPozadavku == null;

                pruchody.Add(new PruchodD4
                {
                    KodStart = p.KodStart,
                    KodStartNazev = kodStart,
                    Start = p.CasOd,
                    End = p.CasDo,
                    CasOdId = p.CasOdId,
                    CasDoId = p.CasDoId,
                    KodKonec = p.KodKonec,
                    KodKonecNazev = kodEnd,
                    Editable = edit
                });

            }
            return pruchody;
        }

        /// <summary>
        /// Adds to whatever Rekapitulace already holds, without clearing it first. It keeps one
        /// item per start code and also a per-day, per-code running total that is later turned into
        /// days.
        /// </summary>
        public void CreateRekapitulaci()
        {
            var pom_dny = new List<Tuple<DateTime, int, TimeSpan>>();

            foreach(var inter in DataPrimarni)
            {
                var kod = inter.KodStart;
                var doba = inter.DobaBezPrestavek;
                var rek = Rekapitulace.FirstOrDefault(aa => aa.Kod == kod);
                // An item with code zero or below never gets time added to it, so each such record
                // adds a separate item.
                if(rek != null && rek.Kod >0)
                {
                    rek.Doba += doba;
                }
                else
                {
                    rek = new DchRekapitulaceItem();
                    rek.Kod = kod;
                    rek.Zkratka = DchKody.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Zkratka;
                    rek.Nazev = DchKody.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Nazev;
                    rek.Doba = doba;
                    Rekapitulace.Add(rek);
                    
                }

                // The nullable DenPrislSmeny is compared with the stored date, and a record
                // without a day matches no entry. Adding it in the else branch then throws on
                // .Value.
                var idx = pom_dny.FindIndex(aa => aa.Item1 == inter.DenPrislSmeny && aa.Item2 == kod);
                if(idx > -1)
                {
                    pom_dny[idx] = new Tuple<DateTime, int, TimeSpan>(pom_dny[idx].Item1, kod, pom_dny[idx].Item3.Add(doba));
                }
                else
                {
                    pom_dny.Add(new Tuple<DateTime, int, TimeSpan>(inter.DenPrislSmeny.Value, kod, doba));
                }
                
            }

            //  dny
            Rekapitulace.ForEach(aa =>
            {
                decimal dny = 0;
                pom_dny.Where(bb => bb.Item2 == aa.Kod).ToList().ForEach(b2 =>
                {
                    decimal plan = 0;
                    // The day's planned shift length is the divisor, with the contract hours from
                    // Hod_uvazek used when that day has no shift. A zero plan adds nothing.
                    var smena = Smeny.FirstOrDefault(b1 => b1.DenPrisl == b2.Item1);
                    if (smena != null)
                    {
                        plan = (decimal)smena.Delka.TotalHours;
                    }
                    else
                    {
                        plan = Zamestnanec.PracPom?.Hod_uvazek ?? 0;
                    }
                    if (plan > 0)
                    {
                        // Example: 6 h on a day with an 8 h shift gives 0.75, and 4 h on a day
                        // with no shift and an 8 h contract gives 0.5, so dny = 1.25.
                        dny += (decimal)b2.Item3.TotalHours / plan;
                    }
                });

                // Math.Round on decimal defaults to rounding half to even, so 1.25 becomes 1.2.
                aa.Dny = System.Math.Round(dny, 1);
            });
        }


        


        #region svatky , praicniho..

        private void _intervalySvatky()
        {
            // The helper adds the period to the collection it is given and returns that same
            // collection, so the caller's collection is changed.
            var agregate = new Func<TimePeriodCollection, ITimePeriod, TimePeriodCollection>((allPeriods, period) =>
            {
                allPeriods.Add(period);
                return allPeriods;
            });

            var planKal = new PlanovaciKalendar();

            foreach (var dat in DataPrimarni.Where(a => a.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA))
            {
                // In this variant every worked interval of the record counts as holiday time.
                if(_pripl_svatek_settings.VariantaPrirazeniKeDni == PriplatekSvatekVariantaPrirazovaniKeDni.CelyVykazPodleKonceSmeny)
                {
                    dat.SvatekIntervaly.AddAll(dat.OdpracovanoIntervaly);
                    continue;
                }

                // In this variant only worked time that falls on a holiday date counts. Any other
                // variant adds nothing in this loop.
                if(_pripl_svatek_settings.VariantaPrirazeniKeDni == PriplatekSvatekVariantaPrirazovaniKeDni.PodleDneSkutecnehoSpusteniVykazu)
                {
                    var plan_sv_inter = new TimePeriodCollection();
                    Svatky.ForEach(d =>
                    {
                        var stY = d.Date;
                        // Each holiday becomes a midnight-to-midnight range.
                        plan_sv_inter.Add(new TimeRange(stY, stY.AddDays(1)));
                    });

                    foreach (var od in dat.OdpracovanoIntervaly)
                    {
                        // plan_sv_inter keeps each worked interval added in earlier passes, so
                        // later intersections also see them.
                        var flatPer = agregate(plan_sv_inter, od);
                        var removePred = new TimePeriodIntersector<TimeRange>();

                        // With combinePeriods true, the intersector returns the merged spans
                        // covered by at least two periods, which is the worked time that lies
                        // inside a holiday range.
                        var restSvatky = removePred.IntersectPeriods(flatPer, true);
                        
                        dat.SvatekIntervaly.AddAll(restSvatky);
                    }
                }
                

            }

            // priplatky za smenu predchozi nocni
            if (IsEltavel && SpecModelyPriplatky)
            {
                var smenyNocniPodle = new List<object> { };

                // The list holds objects so that IntervalBezPrestavek can be read through dynamic.
                // An item without that member throws at run time.
                smenyNocniPodle.AddRange(IntervalPredNocniSmenouEltavel(null).Where(xx => xx != null));
                smenyNocniPodle.AddRange(IntervalyPoPulnociEltavel(false).Where(xx => xx != null));

                foreach (var dat in DataPrimarni.Where(a => a.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA))
                {

                    foreach (var x in smenyNocniPodle)
                    {
                        // Because of agregate, this also adds the night interval to
                        // dat.OdpracovanoIntervaly itself.
                        TimePeriodCollection updatedOdpracIntervaly = agregate(dat.OdpracovanoIntervaly, ((dynamic)x).IntervalBezPrestavek);
                        var removePred = new TimePeriodIntersector<TimeRange>();
                        var restSvatky = removePred.IntersectPeriods(updatedOdpracIntervaly, true);
                        dat.SvatekIntervaly.AddAll(restSvatky);
                    }
                }
            }
        }

        /// <summary>
        /// Builds daily afternoon and night windows over _od.._do and stores, for each worked
        /// record, the worked time without breaks that lies inside them. It then clears a day's
        /// intervals when that day's total falls under the required minimum.
        /// </summary>
        private void _smennePriplatky()
        {
            var prisl_smeny = ParametryDochazky.PRISL_SMENY;

            var odpoledni = new TimePeriodCollection();
            if (_smenne_pripl_settings.OdpoledniNarok)
            {
                for (var dd = _od.Date; dd <= _do.Date; dd = dd.AddDays(1))
                {
                    // The afternoon window runs from OdpoledniOd to NocniOd on the same day.
                    odpoledni.Add(new TimeRange(dd.AddMinutes(_smenne_pripl_settings.OdpoledniOd.TotalMinutes), dd.AddMinutes(_smenne_pripl_settings.NocniOd.TotalMinutes)));
                }
            }

            var nocni = new TimePeriodCollection();
            if (_smenne_pripl_settings.NocniNarok)
            {
                var stDd = _od.Date;
                var enDd = _do.Date;
                // When a shift belongs to the day it ends on, the windows move back a day, so
                // night work starting the evening before _od is covered.
                if(prisl_smeny == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                {
                    stDd = stDd.AddDays(-1);
                    enDd = enDd.AddDays(-1);
                }
                
                while (stDd <= enDd)
                {
                    // Example: with _od = D, _do = D+1, NocniOd 22:00 and RanniOd 06:00, the
                    // windows run from 22:00 on D and on D+1 to 06:00 the following day. With
                    // DEN_PODLE_KONCE_SMENY they start on D-1 and D.
                    nocni.Add(new TimeRange(stDd.AddMinutes(_smenne_pripl_settings.NocniOd.TotalMinutes), stDd.AddDays(1).AddMinutes(_smenne_pripl_settings.RanniOd.TotalMinutes)));
                    stDd = stDd.AddDays(1);
                }
            }

            var removePred = new TimePeriodIntersector<TimeRange>();
            var subtractor = new TimePeriodSubtractor<TimeRange>();
            for (var i = 0; i < DataPrimarni.Count; i++)
            {
                var data = DataPrimarni[i];
                if (data.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA)
                {
                    var bezPrestavka = new TimePeriodCollection();
                    // The copy keeps the shared window collections and the record's own intervals
                    // from being changed by the union below.
                    foreach(ITimePeriod b in data.BezPrestavekIntervaly)
                    {
                        bezPrestavka.Add(b);
                    }

                    if (_narokNaPriplPodleDne(Zamestnanec.ParametryDochazky.OdpoledniPriplDny, data.DenPrislSmeny.Value))
                    {
                        var odpolPom = new TimePeriodCollection();
                        odpolPom.AddAll(odpoledni);
                        odpolPom.AddAll(bezPrestavka);

                        // The intersector keeps the spans covered by at least two periods, which
                        // is worked time inside a window, provided neither the windows nor the
                        // record's intervals overlap among themselves.
                        var restOdpoledni = removePred.IntersectPeriods(odpolPom, true);
                        if (restOdpoledni.Count > 0)
                        {
                            data.OdpoledniIntervaly.AddAll(restOdpoledni);
                        }
                    }

                    if (_narokNaPriplPodleDne(Zamestnanec.ParametryDochazky.NocniPriplDny, data.DenPrislSmeny.Value))
                    {
                        var nocniPom = new TimePeriodCollection();
                        nocniPom.AddAll(nocni);
                        nocniPom.AddAll(bezPrestavka);

                        var nocniRest = removePred.IntersectPeriods(nocniPom, true);
                        if (nocniRest.Count > 0)
                        {
                            data.NocniIntervaly.AddAll(nocniRest);
                        }

                    }

                }
            }

            // The grouping sums afternoon minutes per day for records whose Odpoledni is positive,
            // with fractional minutes truncated by the int cast.
            var odpolenyByDay = (from s in DataPrimarni where s.Odpoledni.TotalMinutes > 0 group s by new { s.DenPrislSmeny } into g orderby g.Key.DenPrislSmeny select new { g.Key.DenPrislSmeny, Doba = TimeSpan.FromMinutes((int)g.Sum(ss => ss.OdpoledniIntervaly.Duration.TotalMinutes)) });
            foreach (var s in odpolenyByDay)
            {
                // Example: a 2 h minimum and 90 summed minutes clear the afternoon intervals of
                // every record on that day, including records left out of the sum.
                if (s.Doba < _smenne_pripl_settings.OdpoledniNarokPoOdprac)
                {
                    foreach(var d in DataPrimarni.Where(ss => ss.DenPrislSmeny == s.DenPrislSmeny))
                    {
                        d.OdpoledniIntervaly.Clear();
                    }
                }
            }


            var nocniByDay = (from s in DataPrimarni where s.Nocni.TotalMinutes > 0 group s by new { s.DenPrislSmeny } into g orderby g.Key.DenPrislSmeny select new { g.Key.DenPrislSmeny, Doba = TimeSpan.FromMinutes((int)g.Sum(ss => ss.NocniIntervaly.Duration.TotalMinutes)) });
            foreach (var s in nocniByDay)
            {
                // Night time follows the same rule, checked against NocniNarokPoOdprac.
                if (s.Doba < _smenne_pripl_settings.NocniNarokPoOdprac)
                {
                    foreach (var d in DataPrimarni.Where(ss => ss.DenPrislSmeny == s.DenPrislSmeny))
                    {
                        d.NocniIntervaly.Clear();
                    }
                }
            }

        }



        #endregion
    }
}
