/*
 * Builds the day-by-day attendance table for the range _od.._do, plus one summary row, in
 * _po_dnech. Each calendar day gets a DenD4 with its shift fund, breaks and interval lists. Its
 * totals come either from the stored closed-period report (UseDbCistyVykaz) or by summing
 * DataPrimarni rows assigned to that day. Ordered overtime and risk exposure are then checked
 * against the day's values, and passages and meal-voucher data are attached. After the loop, Sumy
 * is aggregated from Dny, and only then are _zkraceneUvazkyTydne and _prescasyPrepare called.
 */
using System;
using static AlriDor.Dochazka.PruchodZobrazeniD4;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Itenso.TimePeriod;
using AlriDor.Extensions;
using static AlriDor.Dochazka.D4.IntervaloveD4;
using static AlriDor.Dochazka.D4.RizikoPorizovaniSettingD4;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Replaces _po_dnech with a new instance on every call, so results from an earlier run are
        /// discarded.
        /// </summary>
        public void DataPoDnechFill()
        {
            // Vyr_kod values with Strava 1 and Strava 2 are collected once here and handed to
            // _stravenkyProDen for each day that is not closed.
            var stravneKodyRanni = DchKody.Where(aa => aa.Strava == 1).Select(aa => aa.Vyr_kod).ToList();

            var stravneKodyOdpol = DchKody.Where(aa => aa.Strava == 2).Select(aa => aa.Vyr_kod).ToList();

            // Codes whose Zpusob is "p" are passed to _cistelIntervaly for both the clean and the
            // display interval lists.
            var nahradniVolnoKody = DchKody.Where(aa => aa.Zpusob == "p").Select(aa => aa.Vyr_kod)?.ToList() ?? new List<int>();
            _po_dnech = new DataPoDnech();

            _pruchody_terminaly();

            // The day parameters are loaded once from the first day of DatOd and then searched per
            // day for StravenkySC, Oznaceno and PozVyp.
            var parDnuStravne = Dch_par_dne.RetrieveAllColumns(OsCislo, CisloPom, DatOd.PrvniDen());
            _narizenyPrescas();

            if (PohotovostiRozsirene)
            {
                // PohotovostiRozsirenePodleKodu is cleared before standbys for the range are
                // loaded; they are filtered per day later in the loop.
                PohotovostiRozsirenePodleKodu.Clear();
                _pohotovostiZadane = Pohotovosti.GetPohotovosti(OsCislo, CisloPom, DatOd, DatDo);
            }


            List<Str_dch_den_suma> cistyVykaz = new List<Str_dch_den_suma>();
            // The flag is reset first, so it is true only when the stored report loaded just below
            // has a day with zkr_vykazano above zero.
            UzavreneObdobiZkracenUvazky = false;
            if (this.UseDbCistyVykaz)
            {
                cistyVykaz = Dch_den_suma.Retrieve(OsCislo, CisloPom, Obdobi);

                UzavreneObdobiZkracenUvazky = cistyVykaz.Where(aa => aa.zkr_vykazano > 0)?.Count() > 0;
            }



            // When a shift belongs to the day it ends on, the day before _od is added first. Only
            // its date and passage lists are filled. Sumy later sums all of Dny, including this
            // extra day.
            if (this.PoslDenPredchMes && PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
            {
                var poslDen = new DenD4(this, false);
                poslDen.Den = _od.AddDays(-1);

                poslDen.Pruchody = IntervalyPodleKalDne(poslDen.Den);
                poslDen.PruchodyTerminaly = IntervalyTerminalyPodleKalDne(poslDen.Den);

                _po_dnech.Dny.Add(poslDen);
            }

            // Both ends are inclusive, so the loop makes one DenD4 per calendar day.
            for (DateTime aa = _od; aa <= _do; aa = aa.AddDays(1))
            {
                var den = new DenD4(this, false);
                den.Den = aa.Date;


                // Fund in minutes is the duration of the first shift whose DenPrisl equals this
                // date, or 0 when there is none. For example, a 06:00–14:30 shift gives 510. The
                // same number is subtracted when RozdilTS is computed.
                int dvojkaRandom = (int)(Smeny.FirstOrDefault(bb => bb.DenPrisl == aa)?.Interval.Duration.TotalMinutes).GetValueOrDefault();
                den.FondTS = TimeSpan.FromMinutes(dvojkaRandom);


                den.PrestavkyIntervaly = _prestavkyProden(aa);
                den.PrestavkyIntervalyRucni = _prestavkyProdenRucni(aa);
                den.PrestavkaRucniTS = TimeSpan.FromMinutes(den.PrestavkyIntervalyRucni.Sum(bb => bb.Duration.TotalMinutes));
                // The same method runs twice. The display list differs only in passing
                // PrestavkyDoIntervaluProZobrazeni instead of false.
                den.CisteIntervaly = _cistelIntervaly(aa, false, nahradniVolnoKody, den.FondTS);
                den.CisteIntervalySekundarni = _cistelIntervalySekundarni(aa);
                den.IntervalyProZobrazeni = _cistelIntervaly(aa, PrestavkyDoIntervaluProZobrazeni, nahradniVolnoKody, den.FondTS);

                den.NarizenyPrescasItems = NarizenyPrescasListAllMesic.Where(bb => bb.Datum == aa)?.ToList();

                den.Smena = "";


                // Closed period: all totals are copied from the stored row for this date, which is
                // dereferenced directly and so is expected to exist for every day of the range.
                if (this.UseDbCistyVykaz)
                {
                    var cv = cistyVykaz.FirstOrDefault(bb => bb.datum == aa);

                    den.OdpracTS = TimeSpan.FromMinutes(cv.odprac);
                    den.AbsenceTS = TimeSpan.FromMinutes(cv.absence);
                    den.PrestavkaTS = TimeSpan.FromMinutes(cv.prestavky);
                    den.OdpoledniTS = TimeSpan.FromMinutes(cv.odpoledni);
                    den.NocniTS = TimeSpan.FromMinutes(cv.nocni);
                    den.PohotovostTS = TimeSpan.FromMinutes(cv.pohotovost);
                    den.RozdilTS = TimeSpan.FromMinutes(cv.rozdil);

                    den.Stravenky = cv.stravenky;

                    // Unlike the other values, this sum comes from the in-memory CistyVykaz
                    // intervals marked nahradniVolno for this day, not from the stored row.
                    den.NahradniVolnoTS = TimeSpan.FromMinutes(CistyVykaz
                        .Where(bb => bb.DenPrislSmeny == aa && bb.Prizn == DchCistyVykazTyp.nahradniVolno)
                        .Sum(bb => bb.Interval.Duration.TotalMinutes));

                    den.NahradniVolnoNarizenyTS = TimeSpan.FromMinutes(CistyVykaz
                        .Where(bb => bb.DenPrislSmeny == aa && bb.Prizn == DchCistyVykazTyp.nahradniVolno)
                        .Sum(bb => bb.Interval.Duration.TotalMinutes));

                    if (StravnePelberexAktivni)
                    {
                        _stravnePelberex.AplikujUzavrenyDen(den, aa, cv);

                    }




                }
                else
                {

                    // Open period: rows are matched by DenPrislSmeny, so work from a shift that
                    // crosses midnight is counted on the day the shift is assigned to.
                    var den2 = DataPrimarni.Where(bb => bb.DenPrislSmeny == aa).ToList();

                    den.OdpracTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.Odpracovano.TotalMinutes));
                    den.AbsenceTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.Absence.TotalMinutes));
                    den.PrestavkaTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.Prestavky.TotalMinutes));
                    den.OdpoledniTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.Odpoledni.TotalMinutes));
                    den.NocniTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.Nocni.TotalMinutes));
                    den.PohotovostTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.Pohotovost.TotalMinutes));

                    if (NarizenePrescasyRozsirene)
                    {
                        // Difference = worked + absence + ordered replacement leave − fund,
                        // truncated to whole minutes. For example, 480 + 60 + 0 − 510 gives +30.
                        den.RozdilTS = TimeSpan.FromMinutes((int)(den.OdpracTS.TotalMinutes + den.AbsenceTS.TotalMinutes + den.NahradniVolnoNarizenyTS.TotalMinutes - dvojkaRandom));
                    }
                    else
                    {
                        // Same as above without the replacement-leave term, e.g. 450 + 0 − 510
                        // gives −60.
                        den.RozdilTS = TimeSpan.FromMinutes((int)(den.OdpracTS.TotalMinutes + den.AbsenceTS.TotalMinutes - dvojkaRandom));
                    }

                    den.NahradniVolnoTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.NahradniVolno.TotalMinutes));
                    den.NahradniVolnoNarizenyTS = TimeSpan.FromMinutes(den2.Sum(bb => bb.NahradniVolnoNarizeny.TotalMinutes));
                    // Counts this day's parameter rows that have IdPozScStravne set; a null list
                    // gives 0.
                    den.StravenkySC = parDnuStravne?.Count(bb => bb.Den == aa && bb.IdPozScStravne != null) ?? 0;

                    _stravenkyProDen(den, stravneKodyRanni, stravneKodyOdpol);

                    if (StravnePelberexAktivni)
                    {
                        _stravnePelberex.AplikujOtevrenyDen(den, aa);
                    }


                }



                if (PohotovostiRozsirene)
                {
                    // Keeps the standbys that DenPohotovosti assigns to this date; their processed
                    // length goes to PohotovostRozsireneTS.
                    den.PohotovostIntervaly = _pohotovostiZadane.Where(cc => DenPohotovosti(cc) == aa.Date).ToList();
                    den.PohotovostRozsireneTS = PohotovostRozsirenaProDenZpracovat(den.PohotovostIntervaly);
                }


                // Ordered overtime is evaluated only when the day has a surplus; otherwise
                // NarizenyPrescasTS stays null, which later sums treat as zero.
                if (den.RozdilTS.TotalMinutes > 0)
                {
                    if (NarizenePrescasyRozsirene)
                    {
                        // Extended mode sums the full Delka of the items, while the other branch
                        // sums only DelkaKProplaceni.
                        den.NarizenyPrescasTS = TimeSpan.FromMinutes(
                           den.NarizenyPrescasItems.Sum(bb => bb.Delka));
                    }
                    else
                    {
                        den.NarizenyPrescasTS = TimeSpan.FromMinutes(
                           den.NarizenyPrescasItems.Sum(bb => bb.DelkaKProplaceni));
                    }

                    // Ordered overtime larger than the surplus is an error; for example, a surplus
                    // of 30 with items totalling 45.
                    if (den.NarizenyPrescasTS > den.RozdilTS)
                    {
                        den.NarizenyPrescasChyba = PruchodD4TypChyby.PrecerpanyNarizenyPrescas;
                    }

                    // A surplus on a day whose clean intervals include one starting with an
                    // absence code from AbsenceSettings.KodyAbs adds a warning, not an error.
                    if (den.CisteIntervaly.Any(bb => AbsenceSettings.KodyAbs.Contains((short)bb.KodStart)))
                    {
                        den.Varovani.Add(PruchodD4TypChyby.PrecerpanyDenniFondSabsenci);
                    }




                }
                else
                {
                    den.NarizenyPrescasTS = null;
                }



                // RizikoTS stays null unless there is a non-zero risk entry for the day or the day
                // has worked time, in which case it is zero.
                den.RizikoTS = null;
                var rp = RizikoPorizovaniData.FirstOrDefault(cc => cc.Datum == aa);
                var risk = TimeSpan.FromMinutes((int)(rp?.Doba.TotalMinutes ?? 0));

                if (risk != TimeSpan.Zero)
                {
                    den.RizikoTS = TimeSpan.FromMinutes(Math.Truncate(risk.TotalMinutes));
                }
                else
                {
                    if (den.OdpracTS != TimeSpan.Zero)
                    {
                        den.RizikoTS = TimeSpan.Zero;
                    }

                }

                // With a null RizikoTS the lifted comparison is false, so a day without risk data
                // is never flagged.
                if (den.FondProR3TS < den.RizikoTS)
                {
                    den.RizikoChyba = PruchodD4TypChyby.PrecerpaneRiziko;
                }

                // Surplus minus ordered overtime, with null counted as zero; for example, 30 − 20
                // gives 10.
                den.RozdilBezNarizPrescasTS = den.RozdilTS - den.NarizenyPrescasTS.GetValueOrDefault();





                _po_dnech.Dny.Add(den);



                // Sunday (DayOfWeek value 0) or Saturday.
                den.Vikend = (int)aa.DayOfWeek == 0 || aa.DayOfWeek == DayOfWeek.Saturday;

                // Both flags come from the first parameter row for the day and are false when
                // there is none.
                den.Oznaceno = parDnuStravne.FirstOrDefault(bb => bb.Den == aa)?.Oznaceno ?? false;
                den.PozVyp = parDnuStravne.FirstOrDefault(bb => bb.Den == aa)?.PozVyp ?? false;



                den.Pruchody = IntervalyPodleKalDne(aa);
                den.PruchodyTerminaly = IntervalyTerminalyPodleKalDne(aa);

                den.RizikoZapocteneSmenyDec = RizikoPorizovaniSetting.ZapocteneSmeny(den.Den);

                
                // More than one matching parameter row sets Stravenky to 1, replacing whatever was
                // computed for the day above.
                if (den.StravenkySC > 1)
                {
                    den.Stravenky = 1;
                }

              
            }

            // Each total sums the rows in Dny and truncates the minutes to an integer. FondTS is
            // the exception: it sums every shift in Smeny rather than the per-day funds.
            _po_dnech.Sumy = new DenD4(this, true)
            {
                OdpracTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.OdpracTS.TotalMinutes)),
                NarizenyPrescasTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.NarizenyPrescasTS?.TotalMinutes ?? 0)),
                AbsenceTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.AbsenceTS.TotalMinutes)),
                RozdilTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.RozdilTS.TotalMinutes)),
                FondTS = TimeSpan.FromMinutes(Smeny.Sum(aa => aa.Interval.Duration.TotalMinutes)),
                OdpoledniTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.OdpoledniTS.TotalMinutes)),
                NocniTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.NocniTS.TotalMinutes)),
                PohotovostTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.PohotovostTS.TotalMinutes)),
                PohotovostRozsireneTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.PohotovostRozsireneTS.TotalMinutes)),
                PrestavkaTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.PrestavkaTS.TotalMinutes)),
                PrestavkaRucniTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.PrestavkaRucniTS.TotalMinutes)),
                Stravenky = _po_dnech.Dny?.Sum(aa => aa.Stravenky) ?? 0,
                StravnePelberexSR = _po_dnech.Dny?.Sum(aa => aa.StravnePelberexSR) ?? 0,
                StravnePelberexOB = _po_dnech.Dny?.Sum(aa => aa.StravnePelberexOB) ?? 0,
                StravnePelberexSO = _po_dnech.Dny?.Sum(aa => aa.StravnePelberexSO) ?? 0,
                StravnePelberexSN = _po_dnech.Dny?.Sum(aa => aa.StravnePelberexSN) ?? 0,
                RozdilBezNarizPrescasTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.RozdilBezNarizPrescasTS.TotalMinutes)),
                RizikoTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(bb => bb.RizikoTS?.TotalMinutes ?? 0)),
                RizikoZapocteneSmenyDec = _po_dnech.Dny.Sum(aa => aa.RizikoZapocteneSmenyDec).GetValueOrDefault(),
                NahradniVolnoNarizenyTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.NahradniVolnoNarizenyTS.TotalMinutes))

            };
            // Runs only after Dny and Sumy are complete.
            _zkraceneUvazkyTydne();


            _prescasyPrepare();
        }

        /// <summary>
        /// When the allowance is off, automatic results are cleared and nothing is computed.
        /// Otherwise they are computed from DataPrimarni for the range, the company, Svatky, and
        /// the shift classifier below.
        /// </summary>
        private void _stravnePelberexAutomatickyPripravit()
        {
            if (!StravnePelberexAktivni)
            {
                _stravnePelberex.VycistiAutomaticke();
                return;
            }

            _stravnePelberex.VypocitejAutomaticke(DataPrimarni, _od, _do, Zamestnanec.IdPodniku, Svatky, _stravnePelberexTypSmeny);
        }
        /// <summary>
        /// Wraps the interval in IntervalSPrirazenim, takes Item1 from TypSmenyPodlePrekryvu and
        /// maps Ranni, Odpol and Nocni. Any other shift type gives BezSmeny.
        /// </summary>
        private D4.StravnePelberexTypSmenyD4 _stravnePelberexTypSmeny(TimeRange interval)
        {
            var typSmeny = TypSmenyPodlePrekryvu(new IntervalSPrirazenim()
            {
                Interval = interval
            }).Item1;
            switch (typSmeny)
            {
                case D4.DochazkaD4.TypSmeny.Ranni:
                    return D4.StravnePelberexTypSmenyD4.Ranni;
                case D4.DochazkaD4.TypSmeny.Odpol:
                    return D4.StravnePelberexTypSmenyD4.Odpoledni;
                case D4.DochazkaD4.TypSmeny.Nocni:
                    return D4.StravnePelberexTypSmenyD4.Nocni;
                default:
                    return D4.StravnePelberexTypSmenyD4.BezSmeny;
            }
        }
    }


}
