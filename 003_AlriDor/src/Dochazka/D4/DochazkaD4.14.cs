/*
 * Works out the extra wage items and overtime splits for one employee's attendance period in this
 * partial class. `_speciality` adds rate-based and day-count items to `spec` and may append or
 * overwrite a negative base item in `zpr`. `_prescasy_odprac_doba_new` fills the worked-time,
 * overtime-base, paid-overtime and extra-hours lists according to `PrescasySetting`. It then
 * appends the unpaid remainder to `PrescasyKPrevodu`, or hands weekly processing to
 * `_prescasy_odpr_doba_zkr_uvazky`. Both paths finish through `_uprav_odpr_dobu`. The remaining
 * methods build consolidated minute lists for ordered overtime and fund differences, subtracting
 * what is already chosen for payout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Both lists are changed in place, so callers see the added items. The method does nothing
        /// unless `IsEltavel` is set.
        /// </summary>
        private void _speciality(List<Dch_SumaceD4> zpr, ref List<Dch_SumaceD4> spec)
        {
            if (!IsEltavel)
            {
                return;
            }

            // A missing or non-numeric `Sazba785` parameter gives a rate of 0, so item 785 is
            // still created but with a zero amount.
            decimal num = (F_String.StrDecNum(Parametry.ParametrCti("Sazba785"))).GetValueOrDefault();
            int kod_ho = 115;
            int kod_ho2 = 1152;
            // Intervals with start code 115 or 1152 are summed per shift day and work place. Each
            // group's minutes pass through `HoursUp` before the groups are added together, so the
            // total is the sum of the per-group results, not of the raw minutes.
            int num2 = (int)DataPrimarni.Where(aa => aa.KodStart == kod_ho || aa.KodStart == kod_ho2).GroupBy(aa => new { aa.DenPrislSmeny, aa.PracStr }).OrderBy(g => g.Key.PracStr).Select(g =>
            {
                Dch_SumaceD4 dch_SumaceD = new Dch_SumaceD4();
                dch_SumaceD.Doba = TimeSpanExtensions.HoursUp(TimeSpan.FromMinutes(g.Sum((IntervaloveD4 aa) => aa.Odpracovano.TotalMinutes)));
                return dch_SumaceD;
            })
                .Sum(aa => aa.Doba.TotalMinutes);
            if (num2 > 0)
            {
                // For example, 150 minutes gives 2.5 hours, and at a rate of 100 the amount is
                // `TCastka.Nahoru(250)`.
                decimal num3 = (decimal)TimeSpan.FromMinutes(num2).TotalHours;
                spec.Add(new Dch_SumaceD4
                {
                    DatOd = DatOd,
                    DatDo = DatDo,
                    DchKod = 115,
                    MzdKod = 785,
                    PracStr = Zamestnanec.PracPom.Prac_str,
                    Doba = TimeSpan.FromHours((double)num3),
                    Hodiny = num3,
                    Castka = TCastka.Nahoru(num3 * num)
                });
            }

            // This is 1 only in the month that `IsKonecVO` reports as the end of the balancing
            // period, and 0 otherwise.
            int num4 = (PrescasySetting.VyrovnavaciObdobi.IsKonecVO(Obdobi) ? 1 : 0);
            TimeSpan timeSpan = DataPoDnech.Sumy.RozdilTS;
            // Unless the `VypnoutPrevedenePrescasy` setting is on, the remaining minutes of
            // overtime carried in from earlier periods are added to this month's fund difference.
            if (!AppConfiguration.GetAppSetting("VypnoutPrevedenePrescasy", false) && PrescasyPrevedene != null && PrescasyPrevedene.Count > 0)
            {
                timeSpan += TimeSpan.FromMinutes(PrescasyPrevedene.Sum((PrtlPrescasyD4Res aa) => aa.DelkaZbyva));
            }

            bool dohoda = Zamestnanec.PracPom.Dohoda;
            List<Dch_SumaceD4> list = new List<Dch_SumaceD4>();
            // A negative balance produces a base item only at the end of the balancing period, and
            // never for an employee on a `Dohoda` contract. `MzdKod` falls back to 0 when no
            // base-overtime wage code is configured.
            if (timeSpan < new TimeSpan(0, 0, 0) && num4 != 0 && !dohoda)
            {
                int mzdKodZakladPr = PrescasySetting.MzdKodZakladPr ?? 0;
                Dch_SumaceD4 addDch_SumaceD = new Dch_SumaceD4
                {
                    OsCislo = OsCislo,
                    CisloPom = CisloPom,
                    PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim(),
                    Doba = timeSpan,
                    Hodiny = (decimal)Math.Round(timeSpan.TotalHours, 2),
                    MzdKod = mzdKodZakladPr,
                    DchKod = null
                };
                // If `zpr` already holds a negative item with wage code 219 for the same work
                // place, its duration and hours are replaced rather than a second item being
                // added.
                Dch_SumaceD4 dch_SumaceD2 = zpr.FirstOrDefault((Dch_SumaceD4 x) => x.MzdKod == 219 && x.Hodiny < default(decimal) && x.PracStr == addDch_SumaceD.PracStr);
                if (dch_SumaceD2 != null)
                {
                    dch_SumaceD2.Doba = addDch_SumaceD.Doba;
                    dch_SumaceD2.Hodiny = addDch_SumaceD.Hodiny;
                }
                else
                {
                    list.Add(addDch_SumaceD);
                }
            }

            if (list.Count > 0)
            {
                zpr.AddRange(list);
            }

            string text = Parametry.ParametrCti("Kod10Podniky");
            // Wrapping the parameter in commas makes the match exact on whole entries. For
            // example, ",12,34," contains ",12," but not ",3,", so id 3 does not match inside 34.
            if (!("," + text + ",").Contains($",{Zamestnanec.IdPodniku},"))
            {
                return;
            }

            List<int> kody = new List<int> { 115, 1152, _kod_slc };
            // Counts shift days whose work, excluding codes 115, 1152 and `_kod_slc`, adds up to
            // at least 4 hours. The result is an `int?`, and a null count fails the `> 0` test.
            int? num5 = DataPrimarni.Where(aa => !kody.Contains(aa.KodStart)).GroupBy(aa => aa.DenPrislSmeny).Select(g =>
            {
                DateTime? key = g.Key;
                double ts = g.Sum((IntervaloveD4 aa) => aa.Odpracovano.TotalMinutes);
                return new { DenPrislSmeny = key, hodiny = TimeSpan.FromMinutes(ts) };
            })
                ?.Where(aa => aa.hodiny >= TimeSpan.FromHours(4.0))
                ?.Count();
            if (num5 > 0)
            {
                // Wage code 10 carries only a day count; its hours are set to zero.
                spec.Add(new Dch_SumaceD4
                {
                    DatOd = DatOd,
                    DatDo = DatDo,
                    MzdKod = 10,
                    PracStr = Zamestnanec.PracPom.Prac_str,
                    Dny = num5,
                    Hodiny = 0m
                });
            }
        }

        /// <summary>
        /// All four lists are replaced, so whatever the caller passed in is discarded. The
        /// worked-time list always comes from `_odpracDobuZpracovat`.
        /// </summary>
        private void _prescasy_odprac_doba_new(ref List<Dch_SumaceD4> aOdprac, ref List<Dch_SumaceD4> aZaklad, ref List<Dch_SumaceD4> aPrescas, ref List<Dch_SumaceD4> aHodNavic)
        {
            aZaklad = new List<Dch_SumaceD4>();
            aPrescas = new List<Dch_SumaceD4>();
            aHodNavic = new List<Dch_SumaceD4>();
            aOdprac = _odpracDobuZpracovat();
            // With no overtime summing configured, only the code adjustment and the removal of
            // wage code 100 are applied.
            if (PrescasySetting.PrescasTyp == SumaPrescasuEnum.nic)
            {
                _uprav_kody_odprac_doby(aOdprac);
                if (!PrenosOdpracDobySetting.Prenaset)
                {
                    aOdprac.RemoveAll((Dch_SumaceD4 aa) => aa.MzdKod == 100);
                }

                return;
            }

            // When the part-time contract is processed by weeks, the week-based split replaces
            // everything below.
            if (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
            {
                _prescasy_odpr_doba_zkr_uvazky(ref aOdprac, ref aZaklad, ref aPrescas, ref aHodNavic);
                return;
            }

            // Only the first entry of `HodinyNavic` becomes an extra-hours item; any further
            // entries are not used here.
            if (PrescasyPrepare.HodinyNavic.Count > 0)
            {
                Dch_SumaceD4 item = new Dch_SumaceD4
                {
                    Doba = TimeSpan.FromMinutes(PrescasyPrepare.HodinyNavic[0].Delka),
                    Hodiny = (decimal)Math.Round(TimeSpan.FromMinutes(PrescasyPrepare.HodinyNavic[0].Delka).TotalHours, 2),
                    MzdKod = PrescasySetting.MzdKodNadcas,
                    Typ = DchCistyVykazTyp.nadcas,
                    PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim()
                };
                aHodNavic.Add(item);
            }

            if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas)
            {
                List<PrtlPrescasyD4Res> plist = PrescasyUrceneKPropl.Clone();
                // In this mode and the next, everything chosen for payout is paid as ordinary
                // overtime, and no base item is produced.
                aPrescas = _proplatitPrescasy(plist, zaklad: false, SumaPrescasuEnum.vse);
            }
            else if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekZahod)
            {
                List<PrtlPrescasyD4Res> plist2 = PrescasyUrceneKPropl.Clone();
                aPrescas = _proplatitPrescasy(plist2, zaklad: false, SumaPrescasuEnum.vse);
            }
            else if (PrescasySetting.PrescasTyp == SumaPrescasuEnum.podlelimitu)
            {
                // The base list is a clone extended with the base taken over from a negative
                // transfer out of the previous period. Paid overtime uses `PrescasyUrceneKPropl`
                // directly, without cloning.
                List<PrtlPrescasyD4Res> list = PrescasyPrepare.ZakladPrescasu.Clone();
                list.Add(PrescasyPrepare.ZakladPrescasuZeZapornehoPrevoduZMinObdobi);
                aPrescas = _proplatitPrescasy(PrescasyUrceneKPropl, zaklad: false, PrescasySetting.PrescasTyp);
                aZaklad = _proplatitPrescasy(list, zaklad: true, PrescasySetting.PrescasTyp);
            }

            _uprav_odpr_dobu(PrescasyPrepare.ZakladPrescasu, ref aOdprac);
            // The default mode and `VyberHodinZbytekZahod` stop here, so nothing is added to
            // `PrescasyKPrevodu`.
            if (PrescasySetting.ZpusobZpracPrescasu == default(ZpusobZpracPrescasu) || PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekZahod)
            {
                return;
            }

            List<PrtlPrescasyD4Res> list2 = new List<PrtlPrescasyD4Res>();
            // When everything is offered for payout and nothing was picked by hand, paid amounts
            // are subtracted per work place and date. Otherwise they are subtracted per work place
            // only.
            if (PrescasySetting.NabizetVseKProplaceni && !PrescasySetting.RucneVybranoKProplaceni)
            {
                list2 = PrescasyPrepare.KonsolidovaneRozdily.Where((PrtlPrescasyD4Res aa) => aa.Delka != 0).ToList();
                PrescasyUrceneKPropl.ForEach(delegate (PrtlPrescasyD4Res aa)
                {
                    list2.Subtract(aa.PracStr, aa.Datum, aa.Delka);
                });
            }
            else
            {
                list2 = PrescasyPrepare.KonsolidovaneRozdily.Where((PrtlPrescasyD4Res aa) => aa.Delka != 0).ToList();
                PrescasyUrceneKPropl.ForEach(delegate (PrtlPrescasyD4Res aa)
                {
                    list2.Subtract(aa.PracStr, aa.Delka);
                });
            }

            // Except in the month whose first day matches the end of the balancing period, the
            // overtime base is also taken out before carrying over.
            if (PrescasySetting.VyrovnavaciObdobi.KonecVO.PrvniDen() != Obdobi)
            {
                list2 = list2.Subtract(PrescasyPrepare.ZakladPrescasu);
            }

            Prtl_prescasyD4 prtl_prescasyD = new Prtl_prescasyD4();
            list2 = prtl_prescasyD.Konsolidace(list2);
            list2.ForEach(delegate (PrtlPrescasyD4Res aa)
            {
                // An entry is appended to the carry-over list only when its date is not paid
                // monthly and the summing type is not `vse`. At the end of the balancing period,
                // negative entries are not carried.
                if (!PrescasySetting.ProplatitPrescasPoMesicich(aa.Datum) && PrescasySetting.PrescasTyp != SumaPrescasuEnum.vse && (!PrescasySetting.VyrovnavaciObdobi.IsKonecVO(Obdobi) || aa.Delka >= 0))
                {
                    PrescasyKPrevodu.Add(aa);
                }
            });
        }

        /// <summary>
        /// The parameter is not used; the result goes only to `NarizenePrescasyKPrevodu`.
        /// </summary>
        private void _zpracNarizenePrescasyRozs(ref List<Dch_SumaceD4> aNarizPresRozsZakl)
        {
            NarizenePrescasyKPrevodu = new List<PrtlPrescasyD4Res>();
            List<PrtlPrescasyD4Res> list = new List<PrtlPrescasyD4Res>();
            list.AddRange(NarizenyPrescasListAllMesic.Clone());
            // Only this month's ordered overtime is sorted by date. Transferred entries and
            // compensatory leave are appended after it before consolidation.
            list = list.OrderBy((PrtlPrescasyD4Res aa) => aa.Datum).ToList();
            list.AddRange(NarizenePrescasyPrevedene.Clone());
            list.AddRange(GetNahrVolnoZaNarizeny());
            list = new Prtl_prescasyD4().Konsolidace(list);
            // Amounts chosen for payout reduce the remainder per work place, so only what is left
            // over is carried.
            NarizenePrescasyUrceneKPropl.ForEach(delegate (PrtlPrescasyD4Res aa)
            {
                list.Subtract(aa.PracStr, aa.Delka);
            });
            NarizenePrescasyKPrevodu = list;
        }

        public List<PrtlPrescasyD4Res> GetNahrVolnoZaNarizeny()
        {
            // Collects every attendance code whose first, second or third ident is 524, with null
            // idents treated as 0.
            List<int> kodyNahrVolnNariz = (from aa in DchKody
                where aa.Ident == 524 || (aa.Ident2 ?? 0) == 524 || (aa.Ident3 ?? 0) == 524
                select aa.Vyr_kod).ToList();
            IEnumerable<IntervaloveD4> enumerable = from aa in DataPrimarni
                where aa.DobaBezPrestavek != TimeSpan.Zero && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od && kodyNahrVolnNariz.Contains(aa.KodStart)
                select aa;
            List<PrtlPrescasyD4Res> list = new List<PrtlPrescasyD4Res>();
            foreach (IntervaloveD4 item in enumerable)
            {
                // Each matching interval in the `_od` to `_do` range becomes a negative entry, so
                // it offsets overtime on consolidation. For example, 90 minutes without breaks
                // gives `Delka` -90 with `Co` 4, dated on the interval's start date.
                list.Add(new PrtlPrescasyD4Res
                {
                    Datum = item.Interval.Start.Date,
                    Delka = -(int)item.DobaBezPrestavek.TotalMinutes,
                    DelkaKProplaceni = 0,
                    PracStr = item.PracStr,
                    Co = 4,
                    Obdobi = item.Interval.Start.Date.PrvniDen()
                });
            }

            return list;
        }

        /// <summary>
        /// Unlike the monthly path, this resets `PrescasyKPrevodu` and splits each week separately.
        /// Each split uses inclusive start and end dates and produces at most one item per list per
        /// week.
        /// </summary>
        private void _prescasy_odpr_doba_zkr_uvazky(ref List<Dch_SumaceD4> aOdprac, ref List<Dch_SumaceD4> aZaklad, ref List<Dch_SumaceD4> aPrescas, ref List<Dch_SumaceD4> aHodNavic)
        {
            PrescasyKPrevodu = new List<PrtlPrescasyD4Res>();
            for (int i = 0; i < PrescasyPrepare.TydnyProZkraceneUvazky.Count; i++)
            {
                TydnyProZkraceneUvazkyD4 tydnyProZkraceneUvazkyD = PrescasyPrepare.TydnyProZkraceneUvazky[i];
                List<PrtlPrescasyD4Res> list = (from aa in PrescasyPrepare.HodinyNavic
                    where aa.Datum <= tydnyProZkraceneUvazkyD.Interval.End && aa.Datum >= tydnyProZkraceneUvazkyD.Interval.Start
                    select aa).ToList();
                if (list.Count > 0)
                {
                    Dch_SumaceD4 item = new Dch_SumaceD4
                    {
                        Doba = TimeSpan.FromMinutes(list.Sum((PrtlPrescasyD4Res aa) => aa.Delka)),
                        Hodiny = (decimal)Math.Round(TimeSpan.FromMinutes(list.Sum((PrtlPrescasyD4Res aa) => aa.Delka)).TotalHours, 2),
                        MzdKod = PrescasySetting.MzdKodNadcas,
                        Typ = DchCistyVykazTyp.nadcas,
                        PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim(),
                        DatOd = tydnyProZkraceneUvazkyD.Interval.Start,
                        DatDo = tydnyProZkraceneUvazkyD.Interval.End
                    };
                    aHodNavic.Add(item);
                }

                List<PrtlPrescasyD4Res> list2 = (from aa in PrescasyUrceneKPropl
                    where aa.Datum <= tydnyProZkraceneUvazkyD.Interval.End && aa.Datum >= tydnyProZkraceneUvazkyD.Interval.Start
                    select aa).ToList();
                if (list2.Count > 0)
                {
                    Dch_SumaceD4 item2 = new Dch_SumaceD4
                    {
                        Doba = TimeSpan.FromMinutes(list2.Sum((PrtlPrescasyD4Res aa) => aa.Delka)),
                        Hodiny = (decimal)Math.Round(TimeSpan.FromMinutes(list2.Sum((PrtlPrescasyD4Res aa) => aa.Delka)).TotalHours, 2),
                        MzdKod = PrescasySetting.PlacenyPrescasMzdoveKody.MzdKodBezny,
                        Typ = DchCistyVykazTyp.prescas,
                        PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim(),
                        DatOd = tydnyProZkraceneUvazkyD.Interval.Start,
                        DatDo = tydnyProZkraceneUvazkyD.Interval.End
                    };
                    aPrescas.Add(item2);
                }

                List<PrtlPrescasyD4Res> list3 = (from aa in PrescasyPrepare.ZakladPrescasu
                    where aa.Datum <= tydnyProZkraceneUvazkyD.Interval.End && aa.Datum >= tydnyProZkraceneUvazkyD.Interval.Start
                    select aa).ToList();
                if (list3.Count > 0)
                {
                    Dch_SumaceD4 item3 = new Dch_SumaceD4
                    {
                        Doba = TimeSpan.FromMinutes(list3.Sum((PrtlPrescasyD4Res aa) => aa.Delka)),
                        Hodiny = (decimal)Math.Round(TimeSpan.FromMinutes(list3.Sum((PrtlPrescasyD4Res aa) => aa.Delka)).TotalHours, 2),
                        MzdKod = PrescasySetting.MzdKodZakladPr,
                        Typ = DchCistyVykazTyp.zakladprescasu,
                        PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim(),
                        DatOd = tydnyProZkraceneUvazkyD.Interval.Start,
                        DatDo = tydnyProZkraceneUvazkyD.Interval.End
                    };
                    aZaklad.Add(item3);
                }
            }

            _uprav_odpr_dobu(PrescasyPrepare.ZakladPrescasu, ref aOdprac);
        }

        private void _uprav_odpr_dobu(List<PrtlPrescasyD4Res> zaklad, ref List<Dch_SumaceD4> odpr)
        {
            // Only with `DoplPresc` set to `z` and a positive total base is the base taken out of
            // worked time.
            if (PrescasySetting.DoplPresc == DoplPrescEnum.z && zaklad.Sum((PrtlPrescasyD4Res aa) => aa.Delka) > 0)
            {
                foreach (PrtlPrescasyD4Res item in zaklad)
                {
                    decimal ost = default(decimal);
                    // Each base item's hours are subtracted first from its own work place.
                    // Whatever `Subtract` returns in `ost` is then subtracted again with an empty
                    // work-place string.
                    odpr = odpr.Subtract(item.PracStr, (decimal)TimeSpan.FromMinutes(item.Delka).TotalHours, out ost);
                    odpr = odpr.Subtract(string.Empty, ost, out ost);
                }
            }

            _uprav_kody_odprac_doby(odpr);
            if (!PrenosOdpracDobySetting.Prenaset)
            {
                // Wage code 100 stays in the list only when transfer of worked time is enabled.
                odpr.RemoveAll((Dch_SumaceD4 aa) => aa.MzdKod == 100);
            }
        }

        private List<PrtlPrescasyD4Res> GetRozdilyVeFonduVcetnePrevodu()
        {
            List<PrtlPrescasyD4Res> list = new List<PrtlPrescasyD4Res>();
            List<PrtlPrescasyD4Res> list2 = GetRozdilyVeFonduPoDnech();
            // Ordered overtime for the month is removed only when the daily differences add up to
            // a surplus.
            if (list2.Sum((PrtlPrescasyD4Res aa) => aa.Delka) > 0)
            {
                list2 = list2.Subtract(NarizenyPrescasListAllMesic);
            }

            list.AddRange(PrescasyPrevedene.Clone());
            list.AddRange(list2.Clone());
            // The overtime part of the contract is deducted only when it is positive and the
            // combined transfer plus differences is in surplus.
            if (PresUvazek.TotalMinutes > 0.0 && list.Sum((PrtlPrescasyD4Res aa) => aa.Delka) > 0)
            {
                list = list.Subtract((int)PresUvazek.TotalMinutes);
            }

            list = list.OrderBy((PrtlPrescasyD4Res aa) => aa.Datum).ToList();
            Prtl_prescasyD4 prtl_prescasyD = new Prtl_prescasyD4();
            list = prtl_prescasyD.Konsolidace(list).Clone();
            // Each payout choice copies its `DelkaKProplaceni` onto the first consolidated entry
            // with the same date. The work place is not compared, and choices with no matching
            // date are ignored.
            PrescasyUrceneKPropl.ForEach(delegate (PrtlPrescasyD4Res aa)
            {
                int num = list.FindIndex((PrtlPrescasyD4Res bb) => bb.Datum == aa.Datum);
                if (num > -1)
                {
                    list[num].DelkaKProplaceni = aa.DelkaKProplaceni;
                }
            });
            return list;
        }
    }
}
