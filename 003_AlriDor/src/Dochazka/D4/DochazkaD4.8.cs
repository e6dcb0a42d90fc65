/*
 * Builds the Saturday and Sunday surcharge rows for the period. For each enabled surcharge it sums
 * worked minutes per PracStr over primary records whose shift day falls on that weekday. When both
 * IsEltavel and SpecModelyPriplatky are true, it then moves minutes between days using the
 * after-midnight and before-night-shift intervals. Both passes share the two interval collections
 * fetched once at the start. Each non-zero net total becomes one Dch_SumaceD4 carrying that
 * surcharge's MzdKod and type, with Saturday rows first and each block ordered by PracStr.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;


namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Returns an empty list when neither surcharge has Narok set together with a positive
        /// MzdKod.
        /// </summary>
        private List<Dch_SumaceD4> _priplatkySobotaNedeleZpracovat()
        {
            List<Dch_SumaceD4> priplatky = new List<Dch_SumaceD4>();
            // Both interval collections are fetched before the settings checks, so both weekday
            // passes reuse the same intervals; the true argument is passed through as is.
            var poPulnoci = IntervalyPoPulnociEltavel(true);
            var pn = IntervalPredNocniSmenouEltavel();

            // MzdKod > 0 is false for a null code as well, so the .Value read when building rows
            // cannot fail inside this branch.
            if (PriplatkyVikendoveSettings.PriplatekSobotaSettings.Narok && PriplatkyVikendoveSettings.PriplatekSobotaSettings.MzdKod > 0)
            {
                // Records must lie from Obdobi through Obdobi.PosledniDen() and have positive
                // Odpracovano. Because the day-of-week test is evaluated first,
                // DenPrislSmeny.Value throws for any record whose shift day is null.
                var prs = from s in DataPrimarni
                          where s.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Saturday
                              && s.Odpracovano.TotalMinutes > 0
                              && s.DenPrislSmeny >= Obdobi && s.DenPrislSmeny <= Obdobi.PosledniDen()
                          group s by new
                          {
                              s.PracStr
                          }
                              into g
                          orderby g.Key.PracStr
                          select new
                          {
                              pracStr = g.Key.PracStr,
                              doba = g.Sum(ss => ss.Odpracovano.TotalMinutes)
                          };

                // Both flags must be true for the interval adjustments; otherwise prs stays the
                // plain per-PracStr sum.
                if (IsEltavel == true && SpecModelyPriplatky == true)
                {
                    // The casts give every adjustment the same anonymous shape (string pracStr,
                    // double doba) as prs, which Concat and the reassignment to prs require.
                    // After-midnight intervals of Friday shifts are added to Saturday.
                    var presmeny_eltavel_predsobotniho_vecera = from s in poPulnoci
                                                               where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Friday
                                                               select new
                                                               {
                                                                   pracStr = (string)s.PracStr,
                                                                   doba = (double)s.DobaBezPrestavek
                                                               };

                    // After-midnight intervals of Saturday shifts are subtracted through the
                    // negated doba.
                    var presmeny_eltavel = from s in poPulnoci
                                         where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday
                                         select new
                                         {
                                             pracStr = (string)s.PracStr,
                                             doba = -(double)s.DobaBezPrestavek
                                         };

                    // Before-night-shift intervals of Sunday shifts are added here, while those of
                    // Saturday shifts in the next query are subtracted.
                    var presmeny_eltavel_predNedeli = from s in pn
                                                    where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday
                                                    select new
                                                    {
                                                        pracStr = (string)s.PracStr,
                                                        doba = (double)s.DobaBezPrestavek
                                                    };

                    var presmeny_eltavel_predSobotou = from s in pn
                                                     where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday
                                                     select new
                                                     {
                                                         pracStr = (string)s.PracStr,
                                                         doba = -(double)s.DobaBezPrestavek
                                                     };
                    // Regroups the base sums and the signed adjustments by PracStr; the right side
                    // reads the current prs, so the reassignment does not refer to itself.
                    // Example: base 480 minutes for "A", a Friday after-midnight interval of 120
                    // and a Saturday one of 60, with no before-night intervals, gives 480 + 120 −
                    // 60 = 540 minutes. A PracStr that appears only in the adjustments also gets a
                    // group here.
                    prs = from s in
                              prs
                              .Concat(presmeny_eltavel_predsobotniho_vecera)
                              .Concat(presmeny_eltavel)
                              .Concat(presmeny_eltavel_predNedeli)
                              .Concat(presmeny_eltavel_predSobotou)
                          group s by new
                          {
                              pracStr = s.pracStr
                          }
                              into gg
                          orderby gg.Key.pracStr
                          select new
                          {
                              pracStr = gg.Key.pracStr,
                              doba = gg.Sum(ss => ss.doba)
                          };
                }

                // Groups whose net is exactly zero, such as adjustments that cancel each other
                // out, produce no row. Any other value, including a negative net, is converted
                // from minutes.
                foreach (var pr in prs.Where(x => x.doba != 0))
                {
                    // DobaBezPrestavek values are summed together with minutes, so the total is
                    // read as minutes here as well.
                    priplatky.Add(new Dch_SumaceD4()
                    {
                        MzdKod = PriplatkyVikendoveSettings.PriplatekSobotaSettings.MzdKod.Value,
                        Doba = TimeSpan.FromMinutes(pr.doba),
                        PracStr = pr.pracStr,
                        Typ = DchCistyVykazTyp.psobota
                    });
                }
            }

            // The Sunday pass mirrors the Saturday one with its own settings and the Sunday type,
            // appending to the same list.
            if (PriplatkyVikendoveSettings.PriplatekNedeleSettings.Narok && PriplatkyVikendoveSettings.PriplatekNedeleSettings.MzdKod > 0)
            {
                var prs = from s in DataPrimarni
                          where s.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Sunday
                              && s.Odpracovano.TotalMinutes > 0
                              && s.DenPrislSmeny >= Obdobi && s.DenPrislSmeny <= Obdobi.PosledniDen()
                          group s by new
                          {
                              s.PracStr
                          } into g
                          orderby g.Key.PracStr
                          select new
                          {
                              pracStr = g.Key.PracStr,
                              doba = g.Sum(ss => ss.Odpracovano.TotalMinutes)
                          };

                // Signs for Sunday: after-midnight intervals of Saturday shifts and
                // before-night-shift intervals of Monday shifts are added. Before-night-shift and
                // after-midnight intervals of Sunday shifts are subtracted.
                if (IsEltavel == true && SpecModelyPriplatky == true)
                {
                    var presmeny_eltavel_pozacatku = from s in poPulnoci
                                                   where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday
                                                   select new
                                                   {
                                                       pracStr = (string)s.PracStr,
                                                       doba = (double)s.DobaBezPrestavek
                                                   };

                    var presmeny_eltavel_predPondelim = from s in pn
                                                      where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Monday
                                                      select new
                                                      {
                                                          pracStr = (string)s.PracStr,
                                                          doba = (double)s.DobaBezPrestavek
                                                      };

                    var presmeny_eltavel_predCelouNedelou = from s in pn
                                                          where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday
                                                          select new
                                                          {
                                                              pracStr = (string)s.PracStr,
                                                              doba = -(double)s.DobaBezPrestavek
                                                          };

                    var presmeny_eltavel_nedele = from s in poPulnoci
                                                where s.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday
                                                select new
                                                {
                                                    pracStr = (string)s.PracStr,
                                                    doba = -(double)s.DobaBezPrestavek
                                                };
                    // Same regrouping as for Saturday. Example: base 600 minutes for "B", a
                    // Saturday after-midnight interval of 90 and a Sunday one of 30, with no
                    // before-night intervals, gives 600 + 90 − 30 = 660 minutes.
                    prs = from s in
                              prs
                              .Concat(presmeny_eltavel_pozacatku)
                              .Concat(presmeny_eltavel_predPondelim)
                              .Concat(presmeny_eltavel_predCelouNedelou)
                              .Concat(presmeny_eltavel_nedele)
                          group s by new
                          {
                              pracStr = s.pracStr
                          }
                              into gg
                          orderby gg.Key.pracStr
                          select new
                          {
                              pracStr = gg.Key.pracStr,
                              doba = gg.Sum(ss => ss.doba)
                          };
                }

                // Applies the same zero filter and minute conversion as the Saturday rows.
                foreach (var pr in prs.Where(x => x.doba != 0))
                {
                    priplatky.Add(new Dch_SumaceD4
                    {
                        MzdKod = PriplatkyVikendoveSettings.PriplatekNedeleSettings.MzdKod.Value,
                        Doba = TimeSpan.FromMinutes(pr.doba),
                        PracStr = pr.pracStr,
                        Typ = DchCistyVykazTyp.pnedele
                    });
                }
            }

            // Saturday rows come before Sunday rows, and one PracStr may appear in both blocks.
            return priplatky;
        }
    }
}
