/*
 * Part of the attendance evaluation class, this section covers weekly extra hours and overtime for
 * reduced working hours, meal vouchers per day, coloured time strips per calendar day, the daily
 * fund, terminal passes, ordered overtime and the start of the balancing period. Most methods fill
 * shared state: PrescasyPrepare, PrescasyUrceneKPropl, the per-day records in _po_dnech,
 * _pruchodyTerminal and NarizenyPrescasListAllMesic. Order matters: the weekly reduced-hours pass
 * needs a _po_dnech day for each week's last date, and IntervalyTerminalyPodleKalDne only sees
 * passes that _pruchody_terminaly has loaded. The two public entry points run
 * LoadParametrsZamData, Prepare and DataPoDnechFill in that order before reading the results.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Pro dekódování průchodů podle standardního EO algoritmu
    /// a data z průchodů tak, aby se dalo dál pracovat
    /// </summary>
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Zkrácené úvazky - týdenní výpočet nad fond a přesčasů
        /// </summary>
        private void _zkraceneUvazkyTydne()
        {
            // The week list is reset on every call, so an employee who does not meet the
            // conditions below ends up with an empty list rather than stale weeks.
            PrescasyPrepare.TydnyProZkraceneUvazky = new List<TydnyProZkraceneUvazkyD4>();
            // Weekly processing runs only when three things are all true: the employment has
            // reduced hours, the global setting selects weekly handling, and the employee's own
            // attendance parameter enables it.
            if (Zamestnanec.PracPom.ZkracenyUvazek && VypocetNadFondHodinSettings.ZpusobZpracZkraceneUvazky == VypocetNadFondHodinZkraceneUvazky.ZKRACENE_UVAZKY_TYDENNE && Zamestnanec.ParametryDochazky.PrescasyZkraceneUvazkyTydne)
            {
                // Hour transfers recorded for the period; each one names a week that receives time
                // and a week that gives it away.
                List<ZkracenyUvazekTydenniPrevodyD4> tydne_prevody = new ZkracenyUvazekTydenniPrevodyD4(OsCislo, CisloPom).GetTransakceVObdobi(Obdobi);
                ZkracenUvazkyTydenniSumaD4 sum = new ZkracenUvazkyTydenniSumaD4();
                PrescasyPrepare.HodinyNavic = new List<PrtlPrescasyD4Res>();
                PrescasyPrepare.ZakladPrescasu = new List<PrtlPrescasyD4Res>();
                PrescasyPrepare.PrescasKProplCelkem = new List<PrtlPrescasyD4Res>();
                PrescasyUrceneKPropl = new List<PrtlPrescasyD4Res>();
                // Week intervals from DateTimeExtensions.GetAllWeeksEndsInMonth for the period;
                // the first start and last end set the range of the full-time calendar below.
                List<TimeInterval> tydny = DateTimeExtensions.GetAllWeeksEndsInMonth(Obdobi);
                // Working days and holidays are computed with Zak_uvazek as the working time, and
                // their Delka in hours gives the full-time weekly fund used as the ceiling for
                // extra hours.
                StrPracdnySvatky prac = new PracdnySvatky(tydny.First().Start, tydny.Last().End, 1, 1, Zamestnanec.PracPom.Zak_uvazek, Zamestnanec.PracPom.Zak_uvazek).Get();
                foreach (TimeInterval tyden in tydny)
                {
                    // fond v minutách
                    TimeSpan fond_v_tydnu = TimeSpan.FromMinutes(
                        GetDenniSumyProInterval(tyden)
                       .Sum(aa => aa.fond));

                    // plný fond v tydnu v hodinách
                    TimeSpan pln_fnd = TimeSpan.FromHours((double)prac.Ddny.Where(bb => bb.Datum <= tyden.End && bb.Datum >= tyden.Start).Sum(aa => aa.Delka).GetValueOrDefault());


                    // fond odp. v minutách
                    TimeSpan vykazano_v_tydnu = TimeSpan.FromMinutes(
                       GetDenniSumyProInterval(tyden)
                      .Sum(aa => aa.absence + aa.odprac));

                    // rozdil fondu za týden v minutách kdy pokud je záporné číslo, tak je to nedodělek a pokud je to kladné číslo
                    // je to přesčas.
                    TimeSpan rozdil_v_tydnu = TimeSpan.FromMinutes(
                      GetDenniSumyProInterval(tyden)
                     .Sum(aa => aa.rozdil));

                    // Transfers are matched to a week by the exact week start date, once as the
                    // receiving week and once as the giving week.
                    TimeSpan doba_prijem = TimeSpan.FromMinutes(tydne_prevody.Where(bb => bb.TydenPrijem == tyden.Start).Sum(bb => bb.Doba.TotalMinutes));
                    TimeSpan doba_vydej = TimeSpan.FromMinutes(tydne_prevody.Where(bb => bb.TydenVydej == tyden.Start).Sum(bb => bb.Doba.TotalMinutes));

                    // nadfond v minutách
                    TimeSpan nad_fnd = TimeSpan.Zero;

                    // prescas v minutach
                    TimeSpan prc = TimeSpan.Zero;

                    // Extra hours exist only when the week ends with a surplus; a shortfall or an
                    // exact match leaves nad_fnd at zero.
                    if (rozdil_v_tydnu > TimeSpan.Zero)
                    {
                        // The gap between the full-time fund and the employee's reduced fund is
                        // the most that counts as extra hours. Example: full 2400 min, reduced
                        // 1800 min, so pokryti is 600; a surplus of 720 min gives nad_fnd 600.
                        TimeSpan pokryti = pln_fnd - fond_v_tydnu;
                        // nad fond maximálně do výšky rozdílu mezi plným a zkráceným týdenním fondem
                        nad_fnd = TimeSpan.FromMinutes(Math.Min((int)pokryti.TotalMinutes, (int)rozdil_v_tydnu.TotalMinutes));
                    }
                    // Time given away to another week is taken off before overtime is counted.
                    // Continuing the example with doba_vydej 60: 720 > 660, so prc = 60. With a
                    // surplus of 500 min the test is 500 > 500 and prc stays zero.
                    if (rozdil_v_tydnu > nad_fnd + doba_vydej)
                    {
                        // prescas za tyden je soucet rozdilu a mínus náhrada za nadfond
                        prc = rozdil_v_tydnu - nad_fnd - doba_vydej;
                    }

                    // Every week is recorded here, including weeks with no surplus.
                    PrescasyPrepare.TydnyProZkraceneUvazky.Add(new TydnyProZkraceneUvazkyD4(tyden, vykazano_v_tydnu, nad_fnd, prc));
                    // Weekly results are attached to the day record for the week's last date.
                    int index_dne = _po_dnech.Dny.FindIndex(aa => aa.Den == tyden.End.Date);
                    if (index_dne > -1)
                    {
                        ZkraceneUvazkyTydenniD4 ZkraceneUvazkyTydenni = new ZkraceneUvazkyTydenniD4()
                        {
                            TydenInterval = tyden,
                            PlnyFondTS = pln_fnd,
                            VykazanoTS = vykazano_v_tydnu,
                            RozdilTS = rozdil_v_tydnu,
                            NadFondTS = nad_fnd,
                            PrescasTS = prc,
                            PrijatoTS = doba_prijem,
                            OdvedenoTS = doba_vydej
                        };
                        // Tyden is an ISO-style date key. TydenOdDo is the short day.month range
                        // used for display.
                        ZkraceneUvazkyTydenni.Tyden = tyden.Start.ToString("yyyy-MM-dd");
                        ZkraceneUvazkyTydenni.TydenOdDo = tyden.Start.ToString("dd.MM.") + " - " + tyden.End.ToString("dd.MM.");
                        // Only the week's last day holds this weekly record.
                        _po_dnech.Dny[index_dne].ZkraceneUvazkyTydenni = ZkraceneUvazkyTydenni;
                        // The running sum is built with the + operator of
                        // ZkracenUvazkyTydenniSumaD4 and is stored in the monthly totals after the
                        // loop.
                        sum += ZkraceneUvazkyTydenni;
                        // Extra hours are booked under the week's last date and are fully payable.
                        if (ZkraceneUvazkyTydenni.NadFondTS > TimeSpan.Zero)
                        {
                            PrescasyPrepare.HodinyNavic.Add(
                            new PrtlPrescasyD4Res
                            {
                                Datum = tyden.End.Date,
                                Delka = (int)ZkraceneUvazkyTydenni.NadFondTS.TotalMinutes,
                                DelkaKProplaceni = (int)ZkraceneUvazkyTydenni.NadFondTS.TotalMinutes,
                                PracStr = Zamestnanec.PracPom.Prac_str
                            });
                        }
                        // Overtime goes to the list of overtime meant for payment, not into
                        // PrescasyPrepare.
                        if (ZkraceneUvazkyTydenni.PrescasTS > TimeSpan.Zero)
                        {
                            PrescasyUrceneKPropl.Add(
                            new PrtlPrescasyD4Res
                            {
                                Datum = tyden.End.Date,
                                Delka = (int)ZkraceneUvazkyTydenni.PrescasTS.TotalMinutes,
                                DelkaKProplaceni = (int)ZkraceneUvazkyTydenni.PrescasTS.TotalMinutes,
                                PracStr = Zamestnanec.PracPom.Prac_str
                            });
                        }
                        // A weekly shortfall is added to the overtime base as a negative number of
                        // minutes.
                        if(ZkraceneUvazkyTydenni.RozdilTS < TimeSpan.Zero)
                        {
                            // The record's Delka and DelkaKProplaceni carry the negative minutes
                            // unchanged.
                            PrescasyPrepare.ZakladPrescasu.Add(
                               new PrtlPrescasyD4Res
                                {
                                    Datum = tyden.End.Date,
                                    Delka = (int)ZkraceneUvazkyTydenni.RozdilTS.TotalMinutes,
                                    DelkaKProplaceni = (int)ZkraceneUvazkyTydenni.RozdilTS.TotalMinutes,
                                    PracStr = Zamestnanec.PracPom.Prac_str
                                });
                        }
                        else if(ZkraceneUvazkyTydenni.RozdilTS - ZkraceneUvazkyTydenni.NadFondTS - prc > TimeSpan.Zero)
                        {
                            // The positive rest is what remains after extra hours and overtime,
                            // which is the time given away. In the example: 720 - 600 - 60 = 60.
                            // With a surplus of 500 and nothing given away the rest is 0, so
                            // nothing is added.
                            PrescasyPrepare.ZakladPrescasu.Add(new PrtlPrescasyD4Res
                            {
                                Datum = tyden.End.Date,
                                Delka = (int)(ZkraceneUvazkyTydenni.RozdilTS.TotalMinutes - (int)ZkraceneUvazkyTydenni.NadFondTS.TotalMinutes - prc.TotalMinutes),
                                DelkaKProplaceni = (int)ZkraceneUvazkyTydenni.RozdilTS.TotalMinutes - (int)ZkraceneUvazkyTydenni.NadFondTS.TotalMinutes - (int)prc.TotalMinutes,
                                PracStr = Zamestnanec.PracPom.Prac_str
                            });
                        }


                    }
                    else
                    {
                        // Reaching this line means _po_dnech has no day for the week's last date,
                        // which stops the whole calculation.
                        throw new InvalidOperationException("Zkrácené úvazky: nenalezen index pro den " + tyden.End.ToString("s"));
                    }
                }
                // The totals are stored only in the weekly branch; without it the previous total
                // in Sumy is left as it was.
                _po_dnech.Sumy.ZkraceneUvazkyTydenniSuma = sum;
            }
        }

        /// <summary>
        /// Sets the meal voucher count and amount for one day record, using the time worked on the
        /// given code lists.
        /// </summary>
        private void _stravenkyProDen(DenD4 it, List<int> kody_strav, List<int> kody_slc_strav)
        {
            // The count is cleared first, so a day without entitlement or without settings reports
            // zero vouchers.
            it.Stravenky = 0;
            if (StravenkySetting != null && StravenkySetting.NarokNaStrav)
            {
                // Intervals are taken by the day their shift belongs to, not by calendar date, so
                // a night shift counts towards the day it started.
                var intervals_all_for_day = DataPrimarni.Where(aa => aa.DenPrislSmeny == it.Den).ToList();
                // Only intervals whose starting code is in kody_strav count. Their duration
                // without breaks is summed in minutes, and any fractions are cut off.
                int stravenky_cas = (int)intervals_all_for_day.Where(aa => kody_strav.Contains(aa.KodStart)).Sum(aa => aa.DobaBezPrestavek.TotalMinutes);
                // pro stravenky je nutné vidět odpracovanou dobu bez prestávek pro odpracování čistého času
                it.OdpracProStravTS = TimeSpan.FromMinutes(stravenky_cas);

                // The same sum over the second code list feeds a separate meal allowance.
                int stravenky_cas_pro_stravne_slc = (int)intervals_all_for_day.Where(aa => kody_slc_strav.Contains(aa.KodStart)).Sum(aa => aa.DobaBezPrestavek.TotalMinutes);
                it.OdpracProStravneSlcTS = TimeSpan.FromMinutes(stravenky_cas_pro_stravne_slc);

                // Vypocet reads the two worked-time fields set just above, so they must be filled
                // before this call.
                var (count, castka) = StravenkySetting.Vypocet(it);
                it.Stravenky = count;
                it.StravenkyCastka = castka;
            }
        }

        /// <summary>
        /// Builds grey shift strips for one calendar day: each planned shift's overlap with the
        /// day, in minutes from midnight, with code -2.
        /// </summary>
        private List<PruchodBarevny> _smenySBarvouPodleKalDne(DateTime ld)
        {
            List<PruchodBarevny> res = new List<PruchodBarevny>();
            // The day runs from midnight to the next midnight.
            TimeRange den_interval = new TimeRange(ld.Date, ld.Date.AddDays(1), false);
            TimePeriodIntersector<TimeRange> periodIntersector = new TimePeriodIntersector<TimeRange>();

            Smeny.ForEach(aa =>
            {
                ITimePeriodCollection test = new TimePeriodCollection();
                // Shifts of zero length produce no strip.
                if (aa.Delka.TotalMinutes > 0)
                {
                    test.Add(aa.Interval);
                    test.Add(den_interval);
                    // Intersecting the shift with the day clips a shift that crosses midnight to
                    // this day's part. Example: shift 22:00–06:00 gives a part from 22:00 to the
                    // following midnight.
                    var intersections = periodIntersector.IntersectPeriods(test); // intersections casu prichodu a interval smeny
                    if (intersections == null)
                    {
                        // This return leaves only the lambda for this shift; ForEach goes on with
                        // the next one.
                        return;
                    }
                    // vysledek intersection
                    intersections.ToList().ForEach(bb =>
                    {
                        // Only the time of day is kept, so a part ending at the following midnight
                        // gets MinDo 0. In the example above that is MinOd 1320, MinDo 0.
                        res.Add(new PruchodBarevny
                        {
                            Kod = -2,
                            BarvaBack = "",
                            MinOd = (int)bb.Start.TimeOfDay.TotalMinutes,
                            MinDo = (int)bb.End.TimeOfDay.TotalMinutes
                        });
                    });
                }
            });
            return res;
        }

        /// <summary>
        /// Pro každý interval kódu a time range intersect pro den, vrací list
        /// Přestávky průchodu se vrací jako samostatné intervaly s kódem -1
        /// </summary>
        /// <param name="ld">Kalendářní den</param>
        /// <returns>List intervalů pro jeden kalendářní den</returns>
        private List<PruchodBarevny> _intervalySBarvouPodleKalDne(DateTime ld)
        {
            // The result lists both worked parts and breaks.
            List<PruchodBarevny> res = new List<PruchodBarevny>();
            TimeRange den_interval = new TimeRange(ld.Date, ld.Date.AddDays(1));
            TimePeriodIntersector<TimeRange> periodIntersector = new TimePeriodIntersector<TimeRange>();

            DataPrimarni.ForEach(aa =>
            {

                ITimePeriodCollection test = new TimePeriodCollection();
                if (aa.BezPrestavekIntervaly.Count > 0)
                {
                    // All break-free parts of one interval are put together with the day range, so
                    // the intersection yields the pieces of that interval lying inside this
                    // calendar day.
                    test.AddAll(aa.BezPrestavekIntervaly);
                    test.Add(den_interval);
                    var intersections = periodIntersector.IntersectPeriods(test); // intersections casu prichodu a interval smeny
                    // vysledek intersection
                    if (intersections != null)
                    {
                        intersections.ToList().ForEach(bb =>
                        {
                            // Each piece keeps the interval's starting code and takes its
                            // background colour from the first attendance code with that Vyr_kod;
                            // if no code matches, the colour is null.
                            res.Add(new PruchodBarevny
                            {
                                Kod = aa.KodStart,
                                BarvaBack = DchKody.FirstOrDefault(cc => cc.Vyr_kod == aa.KodStart)?.BarvaBack,
                                MinOd = (int)bb.Start.TimeOfDay.TotalMinutes,
                                MinDo = (int)bb.End.TimeOfDay.TotalMinutes
                            });
                        });
                    }

                }

                // Breaks are handled separately and become entries with code -1 and no colour.
                if (aa.PrestavkyIntervaly.Count > 0)
                {
                    test = new TimePeriodCollection();
                    test.AddAll(aa.PrestavkyIntervaly);
                    test.Add(den_interval);
                    var intersections = periodIntersector.IntersectPeriods(test); // intersections casu prichodu a interval smeny
                    if (intersections == null)
                    {
                        // Leaves only this interval's lambda; the remaining intervals are still
                        // processed.
                        return;
                    }
                    // vysledek intersection
                    intersections.ToList().ForEach(bb =>
                    {
                        res.Add(new PruchodBarevny
                        {
                            Kod = -1,
                            MinOd = (int)bb.Start.TimeOfDay.TotalMinutes,
                            MinDo = (int)bb.End.TimeOfDay.TotalMinutes
                        });
                    });

                }
            });
            // Worked parts and breaks from all intervals are merged and sorted by start minute,
            // ready for drawing left to right.
            return res.OrderBy(aa => aa.MinOd).ToList();
        }

        /// <summary>
        /// Returns the day's fund in hours. Example: a planned shift of 7 h 30 min gives 7.5. With
        /// no shift, or a zero-length one, it falls back to Hod_uvazek when that is positive, and
        /// otherwise to 0.
        /// </summary>
        public decimal GetFondPodleSmenyNeboUvazku(DateTime adDen)
        {
            decimal res = 0;
            SmenaPlanovana smena = GetSmenu(adDen, true);
            if (smena != null && smena.Delka != TimeSpan.FromMinutes(0))
            {
                res = (decimal)smena.Delka.TotalHours;
            }
            else if (Zamestnanec.PracPom.Hod_uvazek > 0)
            {
                res = Zamestnanec.PracPom.Hod_uvazek.Value;
            }
            return res;
        }

        /// <summary>
        /// Seznam průchodů z terminálů podle kalendářního dne
        /// </summary>
        /// <param name="ld">Kalendářní den</param>
        private List<PruchodZobrazeniTerminalD4> IntervalyTerminalyPodleKalDne(DateTime ld)
        {
            // Both ends are inclusive: from midnight to the day's last minute.
            return _pruchodyTerminal.Where(aa => aa.Cas <= ld.PosledniMinuta() && aa.Cas >= ld.Date).ToList();
        }

        private void _pruchody_terminaly()
        {
            // The list is reset first, so it stays empty when terminal passes are not to be shown.
            this._pruchodyTerminal = new List<PruchodZobrazeniTerminalD4>();
            if (!ParametryDochazky.TerminalovePruchodyZobrazit)
            {
                return;                
            }

            // FunkceD4 picks the table or view by date range, and the platform lock hint is added
            // after it. Ordering by datum_cas keeps the list in time order.
            string sql = $@"select dch_kod, datum_cas, par1 from {FunkceD4.HrPruchodyTableOrView(this._od, this._do)} {DbPlatforma.NoLockUse}
			                      where os_cislo = @os_cislo and cislo_pom = @cislo_pom 
                                    and datum_cas between @od and @do 
                                  order by datum_cas";

            // Dates are passed as 17-character strings, and the upper bound is the last minute of
            // _do so that the whole final day is included.
            ParametryPrikazu sqlParams = new ParametryPrikazu()
            {
                { new VelmeZo("os_cislo", DbType.Decimal, this._os_cislo) },
                { new VelmeZo("cislo_pom", DbType.Int16, this._cislo_pom) },
                { new VelmeZo("od", DbType.String, this._od.DateTimeToString17()) },
                { new VelmeZo("do", DbType.String, this._do.PosledniMinuta().DateTimeToString17()) }
            };
            // The reader is disposed by the using block even if reading fails.
            using (IDataReader data = SqlPrikaz.ExecuteReader(sql, sqlParams))
            {
                while (data.Read())
                {
                    // Column order follows the select: 0 is the code, 1 the date and time, 2 par1,
                    // trimmed and empty by default.
                    this._pruchodyTerminal.Add(
                    new PruchodZobrazeniTerminalD4
                    {
                        Cas = data.GetDateTimeFromString17(1),
                        Kod = data.GetInt32(0, 0),
                        Par1 = data.GetString(2, string.Empty).Trim()
                    });
                }
            }
        }
    /// <summary>
    /// Narizene prescasy podle parametru NarizenePrescasyRozsirene - podle toho se nacitaji casy
    /// </summary>
    private void _narizenyPrescas()
    {
        // When overtime processing is switched off, the method returns before clearing, so the
        // list keeps its previous contents.
        if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.NEPOUZIVAT) return;

        NarizenyPrescasListAllMesic.Clear();

        DataTable dataNarizPrescasy;
        // Extended mode reads ordered overtime records with a total in minutes and keeps only
        // those whose date falls in the same month and year as their period.
        if (NarizenePrescasyRozsirene == true)
        {
            dataNarizPrescasy = Prtl_prescasy.RetrieveNarizenePrescasy(OsCislo, CisloPom, Obdobi);
            // A null period or date is treated as DateTime.MinValue, so a row with both values
            // null passes the filter.
            EnumerableRowCollection<DataRow> rows = from row in dataNarizPrescasy.AsEnumerable()
                                                    where (row["obdobi"].GetDateTime() ?? DateTime.MinValue).Month == (row["datum"].GetDateTime() ?? DateTime.MinValue).Month
                                                       && (row["obdobi"].GetDateTime() ?? DateTime.MinValue).Year == (row["datum"].GetDateTime() ?? DateTime.MinValue).Year
                                                    select row;
            // CopyToDataTable throws on an empty sequence, so when nothing passes, an empty clone
            // with the same columns is used instead.
            dataNarizPrescasy = rows.Any() ? rows.CopyToDataTable() : dataNarizPrescasy.Clone();
            // In this mode nothing is marked for payment (DelkaKProplaceni 0), and the Co column
            // is carried over.
            NarizenyPrescasListAllMesic.AddRange(
                           dataNarizPrescasy.AsEnumerable()
                           .Select(aa => new PrtlPrescasyD4Res
                           {
                               Datum = aa.Field<DateTime>("datum"),
                               Delka = aa.Field<int>("minuty_celk"),
                               DelkaKProplaceni = 0,
                               PracStr = aa.Field<string>("prac_str"),
                               Co = aa.Field<short>("co")
                           }));
        }
        else
        {
            // The standard source is queried from the first day of the month of DatOd. The full
            // length is also the length to be paid.
            dataNarizPrescasy = Prescasy.GetPrescasyNarizene(this.DatOd.PrvniDen(), OsCislo, CisloPom);
            NarizenyPrescasListAllMesic.AddRange(
                               dataNarizPrescasy.AsEnumerable()
                               .Select(aa => new PrtlPrescasyD4Res
                               {
                                   Datum = aa.Field<DateTime>("datum"),
                                   Delka = aa.Field<int>("delka"),
                                   DelkaKProplaceni = aa.Field<int>("delka"),
                                   PracStr = aa.Field<string>("prac_str")
                               }));
        }
    }

        /// <summary>
        /// Returns the extra hours summed over the balancing period, or 0 when no overtime wage
        /// code is set (null or 0).
        /// </summary>
        private int RozdilMeziPlnymAZkracUvazkem()
        {
            if (PrescasySetting.MzdKodNadcas == null || PrescasySetting.MzdKodNadcas == 0)
            {
                return 0;
            }
            return SumaHodinNadFond(PrescasySetting.VyrovnavaciObdobi.ZacVO, PrescasySetting.VyrovnavaciObdobi.KonecVO);

        }

        /// <summary>
        /// Sets ad_od to the start of the interval over which the gap between full and reduced
        /// hours is summed.
        /// </summary>
        private void _intervalProRozdilMeziPlnymAZkracUvazkem(ref DateTime ad_od)
        {
            if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
            {
                // In this mode the start goes back DelkaVO months from _od. Example: _od on 1
                // April with DelkaVO 3 gives 1 January.
                ad_od = this._od.AddMonths(PrescasySetting.VyrovnavaciObdobi.DelkaVO.Value * -1);
                return;
            }
            // Otherwise the configured start of the balancing period is used, and _od when that
            // start is unset.
            ad_od = PrescasySetting.VyrovnavaciObdobi.ZacVO;
            if (ad_od == default)
            {
                ad_od = this._od;
            }

        }

        /// <summary>
        /// Vrací celý interval vykázané směny, do kterého spadá zadaný průchod.
        /// </summary>
        /// <param name="pruchod">Příchod.</param >
        /// <returns>Celý interval směny</returns>
        public IntervalSPrirazenim GetIntervalSmeny(Dch_Casy.Str_Dch_Casy pruchod)
        {
            // The tested pass is stored before loading, so the steps below run with it in place.
            TestovanyPruchod = pruchod;
            LoadParametrsZamData(true, false);
            Prepare();
            DataPoDnechFill();
            // Both ends are inclusive, so a pass exactly at a shift's start or end matches; the
            // first matching shift wins, and null means no shift contains it.
            return _cele_vyk_smeny.FirstOrDefault(aa => aa.Interval.Start <= pruchod.Cas && aa.Interval.End >= pruchod.Cas);
        }

    /// <summary>
    /// Loads and evaluates the employee's data, then checks the watched codes and stops at the
    /// first failing check.
    /// </summary>
    public ValidaceD4 ValidaceSledovanychKodu(ValidationDataD4 validovanaData)
    {
            ValidaceD4 res = new ValidaceD4();
            // The data to validate is stored before the load, prepare and fill steps, which run in
            // the same order as in GetIntervalSmeny.
            this.ValidadovanaData = validovanaData;
            LoadParametrsZamData(true, false);
            Prepare();
            DataPoDnechFill();

            List<SumaProKodD4> sledovane_kody = SumaProSledovaneKody();
            // Benefit leave is checked only when IsEltavel is set, and before the vacation check.
            if (IsEltavel)
            {
                res = ValidaceBenefitnichVolen(sledovane_kody);
                if (!res.IsValid)
                {
                    return res;
                }
            }

            // The result returned here replaces the earlier one, which was valid.
            res = ValidaceDovolene(sledovane_kody);
            if (!res.IsValid)
            {
                return res;
            }

            // kontrola absence a délky intervalu
            DataPrimarni.Where(bb => DchKody.Where(aa => aa.IsAbsence == true && aa.Zpusob == "c").Select(x => x.Vyr_kod).ToList()
              .Contains(bb.KodStart) && bb.Interval.Duration > TimeSpan.Zero).ToList().
              ForEach(cc =>
              {
                  // Absence intervals with code manner "c" and positive length must last exactly
                  // as long as the fund of the day their shift belongs to; each mismatch adds a
                  // message naming the date and the code.
                  TimeSpan ts = DataPoDnech.Dny.Where(dd => dd.Den == cc.DenPrislSmeny).FirstOrDefault().FondTS;
                  if (cc.Interval.Duration.TotalMinutes != ts.TotalMinutes)
                  {
                      // Messages are appended one after another, so several mismatching days come
                      // back together in one text.
                      res.ErrorMessage += cc.DenPrislSmeny.Value.ToString("d") + " - " + WebControlHelperProxy.ZmenaTextu("[%Položka%]") + ": '" + DchKody.FirstOrDefault
                           (yy => yy.Vyr_kod == cc.KodStart)?.Nazev + "'. " + WebControlHelperProxy.ZmenaTextu("[%Interval neodpovídá délce směny%]");
                  }
              });

            return res;
    }
    }
}
