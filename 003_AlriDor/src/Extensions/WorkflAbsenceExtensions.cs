/*
 * Recomputes the minutes (doba), hours (hodiny) and days (dny) of absence requests from the
 * employee's working-day calendar, changing the items in place and returning the same list. Only
 * these requests are changed: those whose mode is unspecified or duration, half-day requests
 * spanning several dates, and time-interval requests spanning several dates with both minute
 * values set. One calendar is fetched for the first selected request's os_cislo and cislo_pom,
 * covering the earliest cas_od to the latest cas_do, and it is reused for every selected request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Extensions
{
    public static class WorkflAbsenceExtensions
    {
        public static List<Pozadavky.workfl_absence> UpravHodinyDnyPodleKalendare(this List<Pozadavky.workfl_absence> absences)
        {
            int  minutyObed = 60, poclenPracovniDen=2;
            if (absences.Count == 0) return absences;
            var wa = absences.Where(aa => (aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.Nespecifikovano || aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.doba)
                || ((aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.prvni_pulden || aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.druhy_pulden) && aa.dat_od != aa.dat_do)
                || (aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.interval_casovy && (aa.dat_od != aa.dat_do && aa.MinOdVPozadavku != null && aa.MinDoVPozadavku != null)));
            if (wa.Count() == 0) return absences;
            Dochazka.ParametryDochazky par = new Dochazka.ParametryDochazky();
            Nullable<DateTime> odDt = wa.Min(aa => aa.cas_od), doDt = wa.Max(aa => aa.cas_do);
            Funkce.StrPracdnySvatky ps = new Funkce.PracdnySvatky(wa.First().os_cislo, wa.First().cislo_pom, odDt.Value.Date, doDt.Value.Date).Get();
            foreach (Pozadavky.workfl_absence aa in wa)
            {
                // Requests with mzd_kod 521 that cover a single date with dny below 1 keep their
                // stored values.
                if (aa.dny < 1 && aa.dat_od == aa.dat_do && aa.mzd_kod == 521) continue;
                // Takes the calendar days between dat_od and dat_do in date order; holidays are
                // kept only when mzd_kod is not 521 and par.IsKodAbs returns false for dch_kod (0
                // when null).
                List<Funkce.StrDelkySmen> ds = ps.Ddny.Where(bb => bb.Datum <= aa.dat_do && bb.Datum >= aa.dat_od && (bb.Svatek == false || (aa.mzd_kod != 521 && !par.IsKodAbs(aa.dch_kod ?? 0)))).OrderBy(bb => bb.Datum).ToList();
                // jednotekPut is the sum of the day lengths and polDny is the number of days kept.
                Decimal jednotekPut = ds?.Sum(bb => bb.Delka) ?? 0, polDny = ds?.Count()?? 0;
                if(aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.doba)
                {
                    // In duration mode the per-day minutes are multiplied by the day count, so 240
                    // minutes over 3 days gives doba 720 and hodiny 12; dny adds the per-day hours
                    // divided by each day's length, so 4 on three days of length 8 gives 1.5.
                    aa.doba = Convert.ToInt32(polDny * aa.DobaVPozadavku);
                    aa.hodiny = (decimal) Math.Round((decimal)aa.doba.Value / 60, 2);
                    aa.dny = 0;
                    foreach (Funkce.StrDelkySmen bb in ds.Where(cc => cc.Delka > 0))
                    {
                        aa.dny+= (decimal) TimeSpan.FromMinutes(aa.DobaVPozadavku.Value).TotalHours / bb.Delka.Value;
                    }
                }
                else if(aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.prvni_pulden || aa.ZpusobZadani == Pozadavky.ZpusobZadaniEnum.druhy_pulden)
                {
                    // The summed lengths are multiplied by 60 and halved, so lengths summing to 16
                    // give doba 480 and hodiny 8, and two days give dny 1.
                    aa.doba = (Int32)(ds.Sum(bb => bb.Delka) * minutyObed / poclenPracovniDen);
                    aa.hodiny = (decimal)Math.Round(TimeSpan.FromMinutes(aa.doba ?? 0).TotalHours,2);
                    aa.dny = polDny / 2;
                }
                else if(aa.ZpusobZadani== Pozadavky.ZpusobZadaniEnum.interval_casovy && aa.MinOdVPozadavku != null && aa.MinDoVPozadavku != null)
                {
                    TimeSpan doba = TimeSpan.Zero;
                    doba = TimeSpan.FromMinutes( aa.MinDoVPozadavku.Value - aa.MinOdVPozadavku.Value);
                    // An end earlier than the start wraps past midnight, so 1320 to 360 gives -960
                    // + 1440 = 480 minutes.
                    if (doba < TimeSpan.Zero) doba += TimeSpan.FromDays(1);
                    // The per-day interval is multiplied by the day count, and dny adds the
                    // interval hours divided by each day's length.
                    aa.doba = Convert.ToInt32( (Int32) doba.TotalMinutes * polDny );
                    aa.hodiny = Convert.ToDecimal( (Decimal) doba.TotalHours * polDny );
                    aa.dny = 0;
                    foreach (Funkce.StrDelkySmen bb in ds.Where(cc => cc.Delka > 0))
                    {
                        aa.dny += (decimal) Convert.ToDecimal(doba.TotalHours) / bb.Delka.Value;
                    }
                } else if(aa.ZpusobZadani== Pozadavky.ZpusobZadaniEnum.Nespecifikovano) {
                    // In unspecified mode the calendar totals are copied directly, and
                    // Convert.ToInt32 rounds hodiny × 60 to the nearest integer, with halves going
                    // to the even number.
                    aa.hodiny = jednotekPut;
                    aa.dny = polDny;
                    aa.doba = aa.hodiny > 0 ? Convert.ToInt32( aa.hodiny * 60) : 0;
                }
                if(ds.Count() > 0)
                {
                    // The dates shrink to the first and last calendar day kept, and if no day
                    // matched the original dates stay.
                    aa.dat_od = ds.First().Datum;
                    aa.dat_do = ds.Last().Datum;
                }
            }
            return absences;
        }
    }
}
