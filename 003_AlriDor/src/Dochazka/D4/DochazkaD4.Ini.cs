/*
 * Builds a per-day attendance overview for the period from _od to _do and runs validations on top
 * of it. DataPoDnechFill loads terminal passes and ordered overtime, then walks each calendar day
 * to sum the interval data assigned to that day. It compares the sums with the shift fund, sets
 * overtime errors, warnings and the Stravenky count, and finally fills a totals row. The public
 * entry points GetIntervalSmeny and ValidaceSledovanychKodu each call LoadParametrsZamData,
 * Prepare and DataPoDnechFill in that order, then read the results. Helper methods clip shift and
 * interval periods to one calendar day as minute ranges.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using AlriDor.Data;
    using AlriDor.Funkce;
    using AlriDor.Obecne;
    using AlriDor.Extensions;
    using Itenso.TimePeriod;

    public partial class DochazkaD4Old: IDochazkaD4
    {
        public void DataPoDnechFill()
        {
            // _po_dnech is replaced on every call, so repeated runs never accumulate days.
            _po_dnech = new DataPoDnech();
            // Terminal passes and ordered overtime must be loaded before the loop, because each
            // day reads _pruchodyTerminal and NarizenyPrescasListAllMesic.
            _pruchody_terminaly();
            // Day marks are fetched once for the month of DatOd's first day and looked up per day
            // below; a day with no record gets false.
            List<Dch_par_dne> oznaceni_dnu = Dch_par_dne.OznaceniVMesici(OsCislo, CisloPom, DatOd.PrvniDen());

            _narizenyPrescas();
            for (DateTime act_den = _od; act_den <= _do; act_den = act_den.AddDays(1))
            {
                // Data rows are grouped by equality of DenPrislSmeny with the loop day, so a row
                // belongs to the day its shift is assigned to, not to the day its clock times fall
                // on.
                List<IntervaloveD4> dennidata = Data.Where(aa => aa.DenPrislSmeny == act_den).ToList();
                DenD4 denproprehled = new DenD4(this);
                denproprehled.Den = act_den.Date;

                denproprehled.PrestavkyIntervaly = _prestavkyProden(act_den);
                denproprehled.CisteIntervaly = _cistelIntervaly(act_den);
                // Same source as CisteIntervaly, but passing PrestavkyDoIntervaluProZobrazeni to
                // shape the intervals used for display.
                denproprehled.IntervalyProZobrazeni = _cistelIntervaly(act_den, PrestavkyDoIntervaluProZobrazeni);

                denproprehled.NarizenyPrescasItems = NarizenyPrescasListAllMesic.Where(aa => aa.Datum == act_den).ToList();
                denproprehled.Smena = "";
                // Each total is summed in minutes across the day's rows and converted back; a day
                // with no rows gets zero.
                denproprehled.OdpracTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.Odpracovano.TotalMinutes));
                denproprehled.AbsenceTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.Absence.TotalMinutes));
                denproprehled.NahradniVolnoTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.NahradniVolno.TotalMinutes));
                denproprehled.PrestavkaTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.Prestavky.TotalMinutes));
                denproprehled.OdpoledniTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.Odpoledni.TotalMinutes));
                denproprehled.NocniTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.Nocni.TotalMinutes));
                denproprehled.PohotovostTS = TimeSpan.FromMinutes(dennidata.Sum(aa => aa.Pohotovost.TotalMinutes));

                var akt = Smeny.FirstOrDefault(aa => aa.DenPrisl == act_den);
                // The fund is the length of the first shift whose DenPrisl is this day; with no
                // shift it is 0, so all worked plus absence time counts as surplus.
                int fond = (int) (akt?.Interval.Duration.TotalMinutes ?? 0); 
                denproprehled.FondTS =  TimeSpan.FromMinutes(fond);
                // Example: shift 480 min, worked 420 and absence 90 gives 420 + 90 − 480 = 30 min.
                // The int cast truncates fractional minutes.
                denproprehled.RozdilTS = TimeSpan.FromMinutes((int)(dennidata.Sum(aa => aa.Odpracovano.TotalMinutes + aa.Absence.TotalMinutes) - fond));
                // Ordered overtime is evaluated only when the day is over its fund.
                if (denproprehled.RozdilTS.TotalMinutes > 0)
                {
                    denproprehled.NarizenyPrescasTS = TimeSpan.FromMinutes(denproprehled.NarizenyPrescasItems.Sum(aa => aa.DelkaKProplaceni));
                    // Continuing the example, ordered items of 60 min against a 30 min surplus
                    // mark the day PrecerpanyNarizenyPrescas.
                    if (denproprehled.NarizenyPrescasTS > denproprehled.RozdilTS)
                    {
                        denproprehled.NarizenyPrescasChyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyNarizenyPrescas;
                    }
                    // A warning is added when the day is over fund and any clean interval starts
                    // with a code listed in AbsenceSettings.KodyAbs.
                    if (denproprehled.CisteIntervaly.Any(aa => AbsenceSettings.KodyAbs.Contains((short)aa.KodStart)))
                    {
                        denproprehled.Varovani.Add(PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyDenniFondSabsenci);
                    }
                }
                else
                {
                    // Null keeps "no surplus" apart from zero ordered overtime; the totals row
                    // treats null as 0.
                    denproprehled.NarizenyPrescasTS = null;
                }

                // The day is added before its remaining fields are set; because the list holds the
                // same object, the later assignments still show in Dny.
                _po_dnech.Dny.Add(denproprehled);
                denproprehled.Vikend = (act_den.DayOfWeek == DayOfWeek.Sunday || act_den.DayOfWeek == DayOfWeek.Saturday);
                denproprehled.Oznaceno = oznaceni_dnu.FirstOrDefault(aa => aa.Den == act_den)?.Oznaceno ?? false;
                denproprehled.PozVyp = oznaceni_dnu.FirstOrDefault(aa => aa.Den == act_den)?.PozVyp ?? false;
                denproprehled.Pruchody = IntervalyPodleKalDne(act_den);
                denproprehled.PruchodyTerminaly = IntervalyTerminalyPodleKalDne(act_den);
                // Must run after OdpracTS is set, since the Stravenky count is derived from it.
                _stravenkyProDen(denproprehled);
            }

            // The totals row sums the days, except FondTS, which sums every entry in Smeny and is
            // not truncated to whole minutes.
            _po_dnech.Sumy = new DenD4(this)
            {
                OdpracTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.OdpracTS.TotalMinutes)),
                NarizenyPrescasTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.NarizenyPrescasTS?.TotalMinutes ?? 0)),
                AbsenceTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.AbsenceTS.TotalMinutes)),
                RozdilTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.RozdilTS.TotalMinutes)),
                FondTS = TimeSpan.FromMinutes(Smeny.Sum(aa => aa.Interval.Duration.TotalMinutes)),
                OdpoledniTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.OdpoledniTS.TotalMinutes)),
                NocniTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.NocniTS.TotalMinutes)),
                PohotovostTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.PohotovostTS.TotalMinutes)),
                PrestavkaTS = TimeSpan.FromMinutes((int)_po_dnech.Dny.Sum(aa => aa.PrestavkaTS.TotalMinutes))
            };

            // Called last, after Dny and Sumy are both populated.
            _prescasyPrepare();
        }

        private void _stravenkyProDen(DenD4 it)
        {
            // The method resets Stravenky to null. It stays null unless the setting exists and
            // NarokNaStrav is true.
            it.Stravenky = null;
            if (StravenkySetting is {NarokNaStrav: true} )
            {
                // The second tier wins first. Worked time must be strictly greater than the
                // threshold, and a zero threshold disables that tier. Example: thresholds of 4 h
                // and 11 h with exactly 11 h worked give 1.
                if (it.OdpracTS > StravenkySetting.DruhaStravenkaPoOdpracDobe && StravenkySetting.DruhaStravenkaPoOdpracDobe > TimeSpan.Zero)
                {
                    it.Stravenky = 2;
                }
                else if (it.OdpracTS > StravenkySetting.JednaStravenkaPoOdpracDobe && StravenkySetting.JednaStravenkaPoOdpracDobe > TimeSpan.Zero)
                {
                    it.Stravenky = 1;
                }
            }

        }

        /// <summary>
        /// Z termínovaných informací IntervalSPříř získá list pro konkretní den s přiřazenou barvou
        /// </summary>
        /// <param name="ld"></param>
        /// <returns></returns>
        private List<PruchodBarevny> _smenySBarvouPodleKalDne(DateTime ld)
        {
            // Clips each shift interval to the calendar day from midnight to the next midnight and
            // returns the pieces with Kod −2 and an empty BarvaBack.
            List <PruchodBarevny > res = new List<PruchodBarevny>();
            TimeRange den_interval = new TimeRange(ld.Date, ld.Date.AddDays(1));
            TimePeriodIntersector<TimeRange> periodIntersector = new TimePeriodIntersector<TimeRange>();
            Smeny.ForEach(aa =>
            {
                ITimePeriodCollection snapshots = new TimePeriodCollection
                {
                    aa.Interval,
                    den_interval
                };
                // Zero-length shifts are skipped.
                if (aa.Delka.TotalMinutes > 0)
                {
                    ITimePeriodCollection intersections = periodIntersector.IntersectPeriods(snapshots);
                    if (intersections == null)
                    {
                        // The return leaves only this shift's lambda; the remaining shifts are
                        // still processed.
                        return;
                    }

                    intersections.ToList().ForEach(bb =>
                    {
                        PruchodBarevny item = new PruchodBarevny();
                        item.Kod = -2;
                        item.BarvaBack = "";
                        // Minutes are counted from midnight. A piece ending at the next midnight
                        // has a TimeOfDay of zero, so a shift from 22:00 to 06:00 clipped to ld
                        // gives MinOd 1320 and MinDo 0.
                        item.MinOd = (int)bb.Start.TimeOfDay.TotalMinutes;
                        item.MinDo = (int)bb.End.TimeOfDay.TotalMinutes;
                        res.Add(item);
                    });
                }
            });
            return res;
        }

        /// <summary>
        /// Z termínovaných informací IntervalSPříř získá list pro konkretní den s přiřazenou barvou
        /// </summary>
        /// <param name="ld"></param>
        /// <returns></returns>
        private List<PruchodBarevny> _intervalySBarvouPodleKalDne(DateTime ld)
        {
            // For each Data row, clips its non-break intervals to the day under the row's KodStart
            // and its breaks under Kod −1, then sorts all pieces by MinOd.
            List <PruchodBarevny > res = new List<PruchodBarevny>();
            TimeRange den_interval = new TimeRange(ld.Date, ld.Date.AddDays(1));
            TimePeriodIntersector<TimeRange> periodIntersector = new TimePeriodIntersector<TimeRange>();
            Data.ForEach(aa =>
            {
                ITimePeriodCollection snapshots = new TimePeriodCollection();
                if (aa.BezPrestavekIntervaly.Count > 0)
                {
                    snapshots.AddAll(aa.BezPrestavekIntervaly);
                    snapshots.Add(den_interval);
                    ITimePeriodCollection intersections = periodIntersector.IntersectPeriods(snapshots);
                    if (intersections != null)
                    {
                        intersections.ToList().ForEach(bb =>
                        {
                            PruchodBarevny item = new PruchodBarevny();
                            item.Kod = aa.KodStart;
                            // BarvaBack is null when no DchKody entry matches the start code.
                            item.BarvaBack = DchKody.FirstOrDefault(cc => cc.Vyr_kod == aa.KodStart)?.BarvaBack;
                            item.MinOd = (int)bb.Start.TimeOfDay.TotalMinutes;
                            item.MinDo = (int)bb.End.TimeOfDay.TotalMinutes;
                            res.Add(item);
                        });
                    }
                }
                // The snapshot collection is rebuilt so the break intersection does not include
                // the non-break intervals.
                if (aa.PrestavkyIntervaly.Count > 0)
                {
                    snapshots = new TimePeriodCollection();
                    snapshots.AddAll(aa.PrestavkyIntervaly);
                    snapshots.Add(den_interval);
                    ITimePeriodCollection intersections = periodIntersector.IntersectPeriods(snapshots);
                    if (intersections == null)
                    {
                        // The return ends only the current row's lambda; other rows continue.
                        return;
                    }

                    intersections.ToList().ForEach(bb =>
                    {
                        PruchodBarevny item = new PruchodBarevny();
                        item.Kod = -1;
                        item.MinOd = (int)bb.Start.TimeOfDay.TotalMinutes;
                        item.MinDo = (int)bb.End.TimeOfDay.TotalMinutes;
                        res.Add(item);
                    });
                }
            });
            return res.OrderBy(aa => aa.MinOd).ToList();
        }

        /// <summary>
        /// Returns hours. It uses the planned shift length when it is non-zero, otherwise
        /// Hod_uvazek when positive, otherwise 0. Example: no shift and Hod_uvazek 8 give 8.
        /// </summary>
        public decimal GetFondPodleSmenyNeboUvazku(DateTime adDen)
        {
            decimal fond = 0m;
            SmenaPlanovana smena = GetSmenu(adDen);
            if (smena != null && smena.Delka != TimeSpan.FromMinutes(0))
            {
                fond = (decimal)smena.Delka.TotalHours;
            }
            else if (Zamestnanec.PracPom.Hod_uvazek > 0)
            {
                fond = Zamestnanec.PracPom.Hod_uvazek.Value;
            }

            return fond;
        }

        private List<PruchodZobrazeniTerminalD4> IntervalyTerminalyPodleKalDne(DateTime ld)
        {
            // Inclusive on both ends, from midnight through PosledniMinuta of the day.
            return _pruchodyTerminal.Where(aa => aa.Cas <= ld.PosledniMinuta() && aa.Cas >= ld.Date).ToList();
        }

        private void _pruchody_terminaly()
        {
            // The list is reset first, so it is empty rather than stale when the customer check
            // returns early.
            _pruchodyTerminal = new List<PruchodZobrazeniTerminalD4>();
            if (!Zakaznik.IsCurrent("ELTAVEL_GROUP") )
            {
                return;
            }

            // Dates are bound as strings from DateTimeToString17, and column 1 is parsed back with
            // the matching reader helper. Columns are read by ordinal and must keep this select
            // order.
            string select = @"select dch_kod, datum_cas, par1 from v_hr_pruchody  where os_cislo = @os_cislo and cislo_pom = @cislo_pom  and datum_cas between @od and @do  order by datum_cas";
            ParametryPrikazu parametryPrihlaseni = new ParametryPrikazu();
            parametryPrihlaseni.Add(new VelmeZo("os_cislo", DbType.Decimal, this._os_cislo));
            parametryPrihlaseni.Add(new VelmeZo("cislo_pom", DbType.Int16, this._cislo_pom));
            parametryPrihlaseni.Add(new VelmeZo("od", DbType.String, this._od.DateTimeToString17()));
            parametryPrihlaseni.Add(new VelmeZo("do", DbType.String, this._do.DateTimeToString17()));
            using (IDataReader reader = SqlPrikaz.ExecuteReader(select, parametryPrihlaseni))
            {
                while (reader.Read())
                {
                    _pruchodyTerminal.Add(
                        new PruchodZobrazeniTerminalD4()
                        {
                            Cas = GetNullOrData.GetDateTimeFromString17(reader, 1, DateTime.MinValue),
                            Kod = GetNullOrData.GetInt32(reader, 0, 0),
                            Par1 = GetNullOrData.GetString(reader, 2, string.Empty).Trim()
                        });
                }
            }
        }

        private void _narizenyPrescas()
        {
            // Loads the ordered overtime for the month of DatOd's first day. Clear precedes
            // AddRange so a repeated fill does not duplicate items.
            DataTable dt_plojz = Prescasy.GetPrescasyNarizene(this.DatOd.PrvniDen(), this.OsCislo, this.CisloPom);
            NarizenyPrescasListAllMesic.Clear();
            NarizenyPrescasListAllMesic.AddRange(dt_plojz.AsEnumerable().Select(aa =>
            {
                return new PrtlPrescasyD4Res()
                {
                    Datum = aa.Field<DateTime>("datum"),
                    Delka = aa.Field<int>("delka"),
                    DelkaKProplaceni = aa.Field<int>("delka"),
                    PracStr = aa.Field<string>("prac_str")
                };
            }));
        }

        /// <summary>
        /// Vrací rozdíl hodin mezi plným a zkráceným úvazkem.
        /// </summary>
        private int RozdilMeziPlnymAZkracUvazkem()
        {
            // Without a configured MzdKodNadcas, either null or 0, the result is 0. Otherwise
            // SumaHodinNadFond over ZacVO..KonecVO is truncated to int.
            if (PrescasySetting.MzdKodNadcas == null || PrescasySetting.MzdKodNadcas == 0)
                return 0;

            return (int)SumaHodinNadFond(PrescasySetting.VyrovnavaciObdobi.ZacVO,
                PrescasySetting.VyrovnavaciObdobi.KonecVO);
        }


        /// <summary>
        /// Vrací počáteční datum pro výpočet plných hodin u zkráceného úvazku.
        /// </summary>
        private void _intervalProRozdilMeziPlnymAZkracUvazkem(ref DateTime ad_od)
        {
            // The incoming value of ad_od is ignored and always overwritten. In this mode the
            // start goes back DelkaVO months from _od; for example, _od of 1 June with DelkaVO 3
            // gives 1 March.
            if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
            {
                ad_od = _od.AddMonths((int)PrescasySetting.VyrovnavaciObdobi.DelkaVO.Value * -1);
            }
            else
            {
                ad_od = PrescasySetting.VyrovnavaciObdobi.ZacVO;
                // An unset ZacVO falls back to _od.
                if (ad_od == default(DateTime))
                    ad_od = _od;
            }
        }

        public IntervalSPrirazenim GetIntervalSmeny(Dch_Casy.Str_Dch_Casy pruchod)
        {
            // TestovanyPruchod is set before the load and fill steps run. The result is the first
            // fully evaluated shift containing the pass time at either end inclusive, or null.
            TestovanyPruchod = pruchod;
            LoadParametrsZamData(true);
            Prepare();
            DataPoDnechFill();
            return _cele_vyk_smeny.FirstOrDefault(aa => aa.Interval.Start <= pruchod.Cas && aa.Interval.End >= pruchod.Cas);
        }

        public ValidaceD4 ValidaceSledovanychKodu(ValidationDataD4 validovanaData)
        {
            ValidaceD4 res = new ValidaceD4();
            // The data is stored before the three steps run in the order that the day overview
            // needs.
            ValidadovanaData = validovanaData;
            LoadParametrsZamData(true);
            Prepare();
            DataPoDnechFill();

            var sumy = SumaProSledovaneKody();
            // The benefit check runs only for one customer identifier and returns immediately on
            // failure. The vacation check follows with the same early return.
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                res = ValidaceBenefitnichVolen(sumy);
                if (!res.IsValid)
                {
                    return res;
                }
            }
            res = ValidaceDovolene( sumy);
            if (!res.IsValid)
            {
                return res;
            }
            
            // For absence codes with Zpusob "p", each non-empty interval must equal exactly half
            // of its day's FondTS; for example, a fund of 480 requires 240. Mismatches append
            // messages to the vacation check's result instead of returning early.
            Data.Where(bb => DchKody.Where(aa => aa.IsAbsence && aa.Zpusob == "p").Select(x => x.Vyr_kod).ToList()
                .Contains(bb.KodStart) && bb.Interval.Duration > TimeSpan.Zero).ToList().ForEach(cc =>
            {
                TimeSpan duration = DataPoDnech.Dny.Where(dd => dd.Den == cc.DenPrislSmeny).FirstOrDefault()
                    .FondTS;
                if (cc.Interval.Duration.TotalMinutes != duration.TotalMinutes / 2d)
                {
                    res.ErrorMessage +=
                        $"{cc.DenPrislSmeny.Value:d} - {"[%Položka%]".ZmenaTextu()}: '{DchKody.FirstOrDefault(yy => yy.Vyr_kod == cc.KodStart)?.Nazev}'. {"[%Interval neodpovídá polovině směny%]".ZmenaTextu()}";
                }
            });
            return res;
        }

        private ValidaceD4 ValidaceDovolene( List<SumaProKodD4> sumy)
        {
            ValidaceD4 res = new ValidaceD4();
            foreach (SumaProKodD4 sk in sumy)
            {
                // Only codes with Ident 521 that KodJeZadan reports as entered are checked against
                // the balance.
                if (DchKody.FindIndex(aa => aa.Vyr_kod == sk.Kod && aa.Ident == 521) > -1)
                {
                    if (KodJeZadan(sk.Kod))
                    {
                        DateTime zac = ViceIco.ObdobiPodniku(Zamestnanec.IdPodniku, 0);
                        // The balance is computed from the earlier of the company period start and
                        // the first day of _od's month.
                        DateTime prvni = _od.PrvniDen() > zac ? zac : _od.PrvniDen();
                        var pokus = new Dovolena(OsCislo, CisloPom, prvni);
                        TimeSpan zustatek=TimeSpan.FromHours((double)pokus.DovInfo().Zustatek);
                        // Example: a balance of 16 h against a requested 20 h reports an excess of
                        // 240 min, formatted by Cas_na_min.GetCas. Checking stops at the first
                        // code that exceeds its balance.
                        if (zustatek < sk.Doba)
                        {
                            res.ErrorMessage = sk.Zkratka + ": pokračováním by došlo k přečerpání o: " + Cas_na_min.GetCas((int)(sk.Doba.TotalMinutes - zustatek.TotalMinutes)) + " hod";
                            return res;
                        }
                    }
                }
            }
            return res;
        }
    }
}
