/*
 * Static helpers that turn attendance shifts and dates into time intervals with the Itenso
 * TimePeriod library. They merge shift ranges, expand a date range into days and compress days
 * back into spans, and choose which shifts belong to a day. They also split a shift into break and
 * work intervals, subtract breaks to count the remaining minutes, and build morning, afternoon and
 * night ranges for a day. The class has no fields, and several results depend on the static
 * ParametryDochazky settings. The chief one is PRISL_SMENY, which decides whether a shift belongs
 * to the day of its start, the day of its end, or every day it overlaps.
 */
using AlriDor.Exceptions;
using Itenso.TimePeriod;
using System;
using System.Collections.Generic;
using static Itenso.TimePeriod.TimePeriodCombiner<Itenso.TimePeriod.TimeRange>;
using static Itenso.TimePeriod.TimePeriodIntersector<Itenso.TimePeriod.TimeRange>;
using static Itenso.TimePeriod.TimePeriodSubtractor<Itenso.TimePeriod.TimeRange>;

namespace AlriDor.Dochazka
{
    public class Intervaly
    {
        /// <summary>
        /// Merges the shift time ranges with TimePeriodCombiner so that overlapping ones collapse;
        /// for example, 8:00–12:00 and 11:00–14:00 give 8:00–14:00. Shifts entered only as a
        /// duration, or with both times unset, take no part. The input list is only read, and the
        /// output items carry just CasOd and CasDo.
        /// </summary>
        public static List<StrSmena> SpojitIntervaly(ref List<StrSmena> str_smeny)
        {
            List<StrSmena> str_smeny_out = new();
            TimePeriodCollection smeny = new TimePeriodCollection();

            foreach(var smena in str_smeny)
            {
                if (smena.Doba.HasValue && smena.Doba != 0)
                {
                    //pokud je zadána nenulová doba, ignoruj smenu
                    continue;
                }
                // Both times equal to DateTime.MinValue mean that no times were entered for the
                // shift.
                if (smena.CasOd == DateTime.MinValue && smena.CasDo == DateTime.MinValue)
                {
                    continue;
                }
                smeny.Add(new TimeRange(smena.CasOd, smena.CasDo));
            }

            var combiner = new TimePeriodCombiner<TimeRange>();
            foreach (Itenso.TimePeriod.ITimePeriod combination in combiner.CombinePeriods(smeny))
            {
                StrSmena strSmena = new StrSmena
                {
                    CasOd = combination.Start,
                    CasDo = combination.End,
                };
                str_smeny_out.Add(strSmena);
            }
            return str_smeny_out;
        }

        /// <summary>
        /// Lists every calendar day from ad_od to ad_do inclusive, with the times dropped. For
        /// example, 1.1. 10:00 to 3.1. 08:00 gives 1.1., 2.1. and 3.1. A null end gives just ad_od,
        /// and an end before the start gives an empty list.
        /// </summary>
        public static List<DateTime> Od_do_ToList(DateTime ad_od, DateTime? ad_do)
        {
            ad_od = ad_od.Date;
            if (ad_do != null)
            {
                ad_do = ((DateTime)ad_do).Date;
            }
            List<DateTime> dates = new List<DateTime>();

            var do_ = ad_do.GetValueOrDefault(ad_od);

            for (DateTime date = ad_od; date <= do_; date = date.AddDays(1))
            {
                dates.Add(date);
            }

            return dates;
        }

        /// <summary>
        /// Compresses dates into spans of consecutive days; for example, [5.1., 1.1., 3.1., 2.1.]
        /// gives 1.1.–3.1. and 5.1.–5.1. The caller's list is sorted in place. Dates are compared
        /// with their time, so they should be whole days. A repeated date starts another one-day
        /// span, because it is not the day after the previous end.
        /// </summary>
        public static List<TDateSpan> SpojitDatumy(ref List<DateTime> datumy)
        {
            List<TDateSpan> vypoctene_data_out = new();
            if (datumy == null || datumy.Count == 0)
            {
                return vypoctene_data_out;
            }
            datumy.Sort();
            foreach (var datum in datumy)
            {
                if (vypoctene_data_out.Count == 0)
                {
                    TDateSpan nova = new(datum, datum);
                    vypoctene_data_out.Add(nova);
                    continue;
                }
                // The last span is extended only when the date is exactly one day after its
                // current end.
                if ((vypoctene_data_out[vypoctene_data_out.Count - 1].End).AddDays(1) == datum)
                {
                    //doplni o další den k minulému rozsahu
                    vypoctene_data_out[vypoctene_data_out.Count - 1].End = datum;
                }
                else
                {
                    //vloží nový rozsah
                    TDateSpan nova = new(datum, datum);
                    vypoctene_data_out.Add(nova);
                }
            }
            return vypoctene_data_out;

        }

        /// <summary>
        /// Picks from str_zdroj the shifts that belong to den under the PRISL_SMENY rule, returning
        /// them in a new list and leaving the source list unchanged.
        /// </summary>
        public static List<StrSmena> IntervalyProDen(ref List<StrSmena> str_zdroj, DateTime den)
        {
            //v den roven 2.1.2020
            //smena1 2.1.2020 18:00 - 4.1.2020 18:00
            //smena2 2.1.2020 18:00 - 3.1.2020 18:00
            //smena3 13.12.2019 18:30 - 15.12.2019 18:30
            //           PRISL_SMENY_TYP
            //DEN_PODLE_POCATKU_SMENY   DEN_PODLE_KONCE_SMENY   PŘELOM_02
            //----------------------------------------------------------
            //= 1                        = 1                      = 1
            //2.1.2020 18:00            4.1.2020 18:00            4:00 na 3.1.2020
            //                          3.1.2020 18:00
            //= 2
            //2.1.2020 18:00            3.1.2020 18:00
            //                          15.12.2019 18:30
            den = den.Date;
            List<StrSmena> str_smeny_den = new();
            // The day is the half-open window from den's midnight to the next midnight, so a time
            // at exactly the next midnight belongs to the following day.
            var den_konec = den.Date.AddDays(1);
            // Start mode tests CasOd against the window and end mode tests CasDo. PŘELOM_O2 takes
            // every shift that overlaps the window, including one that ends exactly at den's
            // midnight. Any other mode value returns an empty list.
            if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
            {
                //kontroluj začátek směny, že je v daném dni
                str_smeny_den = str_zdroj.FindAll(aa => aa.CasOd < den_konec && aa.CasOd >= den);
            }
            else if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
            {
                //       PRISL_SMENY_TYP
                //DEN_PODLE_POCATKU_SMENY   DEN_PODLE_KONCE_SMENY   PŘELOM_02
                //= 2                        = 1                    = 2
                //      3.1.2020               3.1.2020              3.1.2020
                //                              15.12.2019
                str_smeny_den = str_zdroj.FindAll(aa => aa.CasDo < den_konec && aa.CasDo >= den);
            }
            else if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.PŘELOM_O2)
            {
                //       PRISL_SMENY_TYP
                //DEN_PODLE_POCATKU_SMENY   DEN_PODLE_KONCE_SMENY   PŘELOM_02
                //= 1                        = 1                      = 1
                //2.1.2020 18:00            4.1.2020 18:00           4:00 na 3.1.20
                //                          3.1.2020 18:00
                //= 2
                //2.1.2020 18:00            3.1.2020 18:00
                //                          15.12.2019 18:30
                str_smeny_den = str_zdroj.FindAll(aa => aa.CasOd < den_konec && aa.CasDo >= den);
            }

            return str_smeny_den;
        }
        /// <summary>
        /// Splits one shift, from cas_start to cas_konec, into break intervals (prestavky) and work
        /// intervals (prace), and both lists are replaced with new ones. Interval and length values
        /// are in minutes. With presny_cas the break sits at a fixed minute of the day. Otherwise a
        /// break of prestavka_doba follows every prestavka_interval minutes of work, and the first
        /// pair may instead come from prestavka_interval1 and prestavka_doba1.
        /// </summary>
        public static void CasyPrestavekAPrace(DateTime den, DateTime cas_start, DateTime cas_konec
            , bool presny_cas, short prestavka_interval1, short prestavka_doba1, short prestavka_interval, short prestavka_doba, List<StrSmena> vykazane_prestavky
            , ref List<StrSmena> prestavky, ref List<StrSmena> prace, bool potlac_prest)
        {
            prestavky = new List<StrSmena>();             
            prace = new List<StrSmena>();
            // Without RUZNE_PRESTAVKY the separate first-break values are zeroed, so every break
            // uses the general interval and length.
            if (!ParametryDochazky.RUZNE_PRESTAVKY)
            {
                prestavka_interval1 = 0;
                prestavka_doba1 = 0;

            }
            // With breaks suppressed, the whole shift becomes one work interval and no break is
            // returned.
            if (potlac_prest)
            {
                StrSmena strSmena = new();
                strSmena.CasOd = cas_start;
                strSmena.CasDo = cas_konec;
                prace.Add(strSmena);
                return;
            }

            TimePeriodCollection smena = new TimePeriodCollection()
            { new TimeRange()
            {
                Start = cas_start,
                End = cas_konec
            }};

            if (presny_cas)
            {
                TimePeriodCollection prestavky_coll = new();
                TimeRange prestavka_new_range = new();

                // The fixed break starts prestavka_interval minutes after midnight of the shift's
                // start day and lasts prestavka_doba minutes. For example, shift 6:00–14:30 with
                // 600 and 30 gives a break of 10:00–10:30 and work of 6:00–10:00 and 10:30–14:30.
                prestavka_new_range.Start = cas_start.Date.AddMinutes(prestavka_interval);
                prestavka_new_range.End = cas_start.Date.AddMinutes(prestavka_interval).AddMinutes(prestavka_doba);
                TimeRange prestavka_new = prestavka_new_range;
                var smena_ = new TimeRange()
                {
                    Start = cas_start,
                    End = cas_konec
                };

                // The break is used only if it lies inside the shift, otherwise the whole shift
                // counts as work.
                if (prestavka_new.GetRelation(smena_) == PeriodRelation.Inside)
                {
                    //nastavena přestávka se nachází v odpracované době
                    prestavky.Add(new StrSmena
                    {
                        CasOd = prestavka_new.Start,
                        CasDo = prestavka_new.End,
                        Delka = Convert.ToInt16(prestavka_new.Duration.TotalMinutes)
                    }) ;


                    prestavky_coll.Add(prestavka_new);
                    TimePeriodSubtractor<TimeRange> subtractor = new TimePeriodSubtractor<TimeRange>();
                    foreach (TimeRange time_new in subtractor.SubtractPeriods(smena, prestavky_coll, true))
                    {
                        prace.Add(new StrSmena
                        {
                            CasOd = time_new.Start,
                            CasDo = time_new.End
                        });
                    }
                }
                else
                {
                    //nastavena přestávka se nenachází uvnitř směny
                    //celý výsek směny je odpracován
                    prace.Add(new StrSmena
                    {
                        CasOd = cas_start,
                        CasDo = cas_konec
                    });
                }
            }
            else
            {
                TimePeriodCollection verify_not_intervals = new();

                // When both general values are zero there is no break rule, so the whole shift is
                // work.
                if ((prestavka_doba + prestavka_interval) == 0)
                {
                    prace.Add(new StrSmena
                    {
                        CasOd = cas_start,
                        CasDo = cas_konec
                    });

                    return;
                }

                // The first test block starts at the shift start and spans the first interval:
                // prestavka_interval1 when it is positive, otherwise prestavka_interval. Each pass
                // treats the block, cut to the shift, as work, and the gap before the next block
                // as a break.
                TimeBlock test_block = new(cas_start, new TimeSpan(0, prestavka_interval1 > 0 ? prestavka_interval1 : prestavka_interval, 0));

                int pocitadlo = 0;

                // The loop stops once a block would start after the shift end. For example, with
                // shift 6:00–14:00, interval 240 and break 30: block 6:00–10:00 is work, the next
                // block 10:30–14:30 is cut to 10:30–14:00 as work, and the one after starts at
                // 15:00 and ends the loop, leaving a break of 10:00–10:30.
                while (test_block.Start <= cas_konec)
                {
                    pocitadlo++;

                    var check_interval = new TimePeriodCollection();
                    check_interval.Add(new TimeRange()
                    {
                        Start = cas_start,
                        End = cas_konec
                    });
                    check_interval.Add(test_block);

                    // The intersection of the shift and the current block is the worked part of
                    // this block.
                    ITimePeriodCollection intersection = new TimePeriodIntersector<TimeRange>().IntersectPeriods(check_interval, true);

                    short prestavka_doba_to_use = 0;
                    // The first pass uses prestavka_doba1 when it is positive. This length serves
                    // the room check below and is lowered by reported breaks.
                    if(pocitadlo == 1 && prestavka_doba1 > 0)
                    {
                        prestavka_doba_to_use = prestavka_doba1;
                    }
                    else
                    {
                        prestavka_doba_to_use = prestavka_doba;
                    }

                    foreach (TimeRange ka in intersection)
                    {
                        //doplneno 15.2.2017 aby nebylo započítavano více přestávek než je prostor
                        if (ka.End.AddMinutes(prestavka_doba_to_use) < cas_konec)
                        {
                            // A break still fits before the shift end, so the work stretch ends
                            // with the block.
                            verify_not_intervals.Add(new TimeRange()
                            {
                                Start = ka.Start,
                                End = ka.End
                            });
                        }
                        else
                        {
                            // There is no room for another break, so the work stretch runs to the
                            // shift end and no trailing break is created. For example, a block
                            // ending at 13:45 with a 30-minute break and a shift end of 14:00
                            // gives work up to 14:00.
                            verify_not_intervals.Add(new TimeRange()
                            {
                                Start = ka.Start,
                                End = cas_konec
                            });
                        }

                        //odečte se doba případně odprac. přestávek
                        if (ParametryDochazky.PRESTAVKY_ZADANE_I_VYPOCTENE)
                        {
                            // Sums the minutes where each reported break overlaps this work
                            // stretch, truncating each overlap to whole minutes, and subtracts the
                            // total from the break length used for the room check.
                            short doba_vykazanych_prestavek = 0;
                            foreach (var ch in vykazane_prestavky)
                            {
                                TimePeriodCollection interval = new TimePeriodCollection();
                                interval.Add(new TimeRange
                                {
                                    Start = ka.Start,
                                    End = ka.End
                                });
                                interval.Add(new TimeRange
                                {
                                    Start = ch.CasOd,
                                    End = ch.CasDo
                                });

                                ITimePeriodCollection intersection2 = new TimePeriodIntersector<TimeRange>().IntersectPeriods(interval, true);


                                foreach (var ia in intersection2)
                                {
                                    doba_vykazanych_prestavek += (short)ia.Duration.TotalMinutes;
                                }
                            }
                            prestavka_doba_to_use -= doba_vykazanych_prestavek;
                        }
                    }
                    //posunout block o interval a dobu
                    if (pocitadlo==1 && prestavka_interval1 > 0 && prestavka_doba1 > 0)
                    {
                        // After the first block, when both first-break values are set, the next
                        // block starts after a break of prestavka_doba1 and lasts
                        // prestavka_interval.
                        test_block = new TimeBlock(test_block.End + TimeSpan.FromMinutes(prestavka_doba1), test_block.End + TimeSpan.FromMinutes(prestavka_doba1 + prestavka_interval));
                    }
                    else
                    {
                        // Otherwise the next block starts after a break of prestavka_doba and
                        // lasts prestavka_interval.
                        test_block = new TimeBlock(test_block.End + TimeSpan.FromMinutes(prestavka_doba), test_block.End + TimeSpan.FromMinutes(prestavka_doba + prestavka_interval));
                    }
                }

                //odečte se doba případně odprac. přestávek
                if (ParametryDochazky.PRESTAVKY_ZADANE_I_VYPOCTENE)
                {
                    // Reported breaks are cut out of the shift, so those times are not returned
                    // again as calculated breaks. The work intervals are not reduced by them.
                    TimePeriodCollection ranges_vykazane_prestavky = new TimePeriodCollection();

                    foreach (var vykazana in vykazane_prestavky)
                    {
                        ranges_vykazane_prestavky.Add(new TimeRange
                        {
                            Start = vykazana.CasOd,
                            End = vykazana.CasDo
                        });
                    }
                    smena = (TimePeriodCollection)new TimePeriodSubtractor<TimeRange>().SubtractPeriods(smena, ranges_vykazane_prestavky, true);
                }

                // Breaks are what remains of the shift after all work stretches are removed.
                foreach (TimeRange pc in new TimePeriodSubtractor<TimeRange>().SubtractPeriods(smena, verify_not_intervals, true))
                {
                    if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY || ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                    {
                        prestavky.Add(new StrSmena
                        {
                            CasOd = pc.Start,
                            CasDo = pc.End,
                            Delka = Convert.ToInt16(pc.Duration.TotalMinutes)
                        });
                    }
                    else if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.PŘELOM_O2)
                    {
                        // With PŘELOM_O2, only breaks that start on den are returned.
                        if (pc.Start.Date == den.Date)
                        {
                            prestavky.Add(new StrSmena
                            {
                                CasOd = pc.Start,
                                CasDo = pc.End,
                                Delka = Convert.ToInt16(pc.Duration.TotalMinutes)
                            });
                        }
                    }
                }

                // The work intervals are exactly the stretches collected in the loop.
                foreach (TimeRange pr in verify_not_intervals)
                {
                    prace.Add(new StrSmena
                    {
                        CasOd = pr.Start,
                        CasDo = pr.End
                    });
                }
            }
        }

        /// <summary>
        /// Subtracts the break ranges from ld_start–ld_konec and stores the remaining pieces in a
        /// new pr_new. It returns their total minutes, with each piece rounded by Convert.ToInt32.
        /// For example, 8:00–16:00 minus 12:00–12:30 leaves 8:00–12:00 and 12:30–16:00 and returns
        /// 450.
        /// </summary>
        public static int OdecistIntervaly(DateTime ld_start, DateTime ld_konec, ref TimePeriodCollection prestavky,  ref TimePeriodCollection pr_new)
        {
            TimePeriodCollection smena = new TimePeriodCollection();
            smena.Add(new TimeRange
            {
                Start = ld_start,
                End = ld_konec
            });

            TimePeriodSubtractor<TimeRange> subtractor = new TimePeriodSubtractor<TimeRange>();

            pr_new = new TimePeriodCollection();
            var pr_out = subtractor.SubtractPeriods(smena, prestavky, true);
            pr_new.AddAll(pr_out);

            int i = 0;
            foreach (var time_new in pr_out)
            {
                i += Convert.ToInt32(time_new.Duration.TotalMinutes);

            }

            return i;
        }

        /// <summary>
        /// Converts each StrSmena in prestavky to a range from CasOd to CasDo, then counts the same
        /// way as the other overload.
        /// </summary>
        public static int OdecistIntervaly(DateTime ld_start, DateTime ld_konec, ref List<StrSmena> prestavky, ref TimePeriodCollection pr_new)
        {
            TimePeriodCollection prestavky_periodcollection = new TimePeriodCollection();
            foreach (var str_prestavky in prestavky)
            {
                prestavky_periodcollection.Add(new TimeRange
                {
                    Start = str_prestavky.CasOd,
                    End = str_prestavky.CasDo
                });
            }

            return OdecistIntervaly(ld_start, ld_konec, ref prestavky_periodcollection, ref pr_new);

        }

        /// <summary>
        /// Builds the day's shift ranges by adding minute offsets from the employee's settings to
        /// den. Morning runs from Ranni_od to Odpol_od, afternoon from Odpol_od to Nocni_od, and
        /// the night ranges depend on PRISL_SMENY. ranni and odpoledni are changed in place, while
        /// nocni_coll is replaced. With Ranni_od 360, Odpol_od 960 and Nocni_od 1320 on 2.1.,
        /// morning is 6:00–16:00 and afternoon is 16:00–22:00.
        /// </summary>
        public static void IntervalySmen(ref StrZam zam, DateTime den, ref TimeRange ranni, ref TimeRange odpoledni, ref TimePeriodCollection nocni_coll)
        {
            ranni.Start = den.AddMinutes(zam.ParametryDochazky.Ranni_od);
            // A set morning start requires both other starts to be non-zero. ranni.Start has
            // already been assigned when this throws.
            if (zam.ParametryDochazky.Ranni_od> 0)
            {
                if(zam.ParametryDochazky.Nocni_od ==0 || zam.ParametryDochazky.Odpol_od == 0)
                {
                    //když je vyplněna ranní směna tak musí být vyplněny všechny
                    throw new NoticeException("Pokud je v modelu prac. doby vyplněna položka 'Ranní od', musí být vyplněny i položky 'Odpolední od' a 'Noční od'");
                }
            }
            
            ranni.End = den.AddMinutes(zam.ParametryDochazky.Odpol_od);
            odpoledni.Start = den.AddMinutes(zam.ParametryDochazky.Odpol_od);
            odpoledni.End = den.AddMinutes(zam.ParametryDochazky.Nocni_od);
            nocni_coll = new TimePeriodCollection();

            // Start mode gives two night ranges. One runs from the afternoon end to the morning
            // start on the next day (22:00 on 2.1. to 6:00 on 3.1.). The other runs from den to
            // the morning start on den (0:00–6:00 on 2.1.).
            if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY)
            {
                //2.1.2020 odp 16:00 nocni 22.00 ranni 6:00
                //nocni 22.00 - 6.00
                //  pokud nastane až ve směně pro danný den 
                //nocni 0:00 - 6:00 
                //  pokud nastane ve směně pro následujicí den
                var nocni_range1 = new TimeRange
                {
                    Start = odpoledni.End,
                    End = ranni.Start.AddDays(1)
                };
                nocni_coll.Add(nocni_range1);

                var nocni_range2 = new TimeRange
                {
                    Start = den,
                    End = nocni_range1.End.AddDays(-1)
                };
                nocni_coll.Add(nocni_range2);
            }
            else if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
            {
                // End mode gives one night range, from the afternoon end on the previous day to
                // the morning start on den (22:00 on 1.1. to 6:00 on 2.1.).
                var nocni_range1 = new TimeRange
                {
                    Start = odpoledni.End.AddDays(-1),
                    End = ranni.Start
                };
                nocni_coll.Add(nocni_range1);
            }
            else if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.PŘELOM_O2)
            {
                // PŘELOM_O2 keeps the night within den: from midnight to the morning start, and
                // from the afternoon end to the next midnight (0:00–6:00 and 22:00–24:00).
                var nocni_range1 = new TimeRange
                {
                    Start = den.Date,
                    End = ranni.Start
                };
                nocni_coll.Add(nocni_range1);

                var nocni_range2 = new TimeRange
                {
                    Start = odpoledni.End,
                    End = den.AddDays(1)
                };
                nocni_coll.Add(nocni_range2);
            }
        }
    }
}
