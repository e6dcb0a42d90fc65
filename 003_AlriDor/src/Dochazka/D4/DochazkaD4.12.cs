/*
 * Checks rest periods between shifts and weekly rest, then saves the attendance results of one
 * employee for one period. The daily-rest check sorts all worked intervals and subtracts them from
 * a wider time range, which leaves the gaps as rest periods. Each gap is compared with the
 * thresholds in MezismennaVolnaSettings. The same gaps, merged, feed the weekly-rest check and are
 * also written into DataPoDnech per day. The public save methods write the clean report and the
 * transfer lists, and GetAndSaveZpracovani runs them in a fixed order: transfers, processing
 * record, sums, organizer entries and finally rewards.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Data.tabulky;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using static AlriDor.Dochazka.PruchodZobrazeniD4;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Returns one error per worked interval whose following rest is too short, plus the
        /// weekly-rest errors, keeping only those dated between DatOd and DatDo. It also stores
        /// each rest's length on the day the rest ends, so it must run after DataPoDnech.Dny is
        /// filled.
        /// </summary>
        private List<DchChybaD4> _mezismenna_volna_chyby()
        {
            var result = new List<DchChybaD4>();

            var odprac_smeny = new List<DchCistyVykazD4>(); //pokud je to ten den pracovní mimo automat, tak by se odpracovaná směna neměla brát do úvahy v mezisměnném volnu
            _odprac_smena(ref odprac_smeny);

            // Worked intervals from the surrounding periods and this period's per-day shifts go
            // into one list, so the rest before the first shift of the period is measured too.
            var odrac = new List<DchCistyVykazD4>(); 
            odrac.AddRange(OdpracovaneIntervalyOkolniObdobi);
            odrac.AddRange(odprac_smeny);
            // The sort is needed because the loop below takes the next interval by index and the
            // first and last elements as the outer bounds.
            odrac = odrac.OrderBy(aa => aa.Interval.Start).ToList();

            if (odrac.Count == 0)
            {
                return result;
            }


            var start = odrac[0].Interval.Start;

            // If the planned first shift starts before the first worked interval, the range starts
            // there, so the time between them becomes a rest gap.
            if (Smeny.Count > 0 && start > Smeny[0].Interval.Start)
            {
                start = Smeny[0].Interval.Start;//upravíme začátek na start plánované směny                
            }

            var end = odrac[odrac.Count - 1].Interval.End;


            // When the last worked interval ends on or before the period's last day, the range is
            // stretched seven days past that day, so the final rest has a length that can reach
            // the weekly thresholds.
            if (end.Date <= Obdobi.PosledniDen())
            {
                end = Obdobi.PosledniDen().AddDays(7);//upravíme konec na +7 dní k poslednímu dni období              
            }

            var range = new TimePeriodCollection { new TimeRange(start, end) };
            var periodCollection = new TimePeriodCollection(odrac.Select(aa => aa.Interval));
            // Subtracting the worked intervals from the one big range leaves exactly the gaps
            // between them; with combinePeriods set to true, overlapping worked intervals are
            // combined first, so each gap starts where a block of work ends.
            var rests = new TimePeriodSubtractor<TimeRange>().SubtractPeriods(range, periodCollection, true);

            for (int i = 0; i < odrac.Count; i++)
            {
                var odprac = odrac[i];
                TimeRange odprac_nasl = null;
                if (i + 1 < odrac.Count)
                {
                    odprac_nasl = odrac[i + 1].Interval;
                }

                // The rest belonging to an interval is the gap that starts exactly at its end. If
                // no gap starts there, for example because a later interval overlaps this one, a
                // default TimeRange is used and its Duration decides the branch below.
                var rest = (TimeRange)rests.FirstOrDefault(aa => aa.Start == odprac.Interval.End) ?? new TimeRange();

                // There are three cases. A rest of at least MeziSmenami1 passes. A rest from
                // MeziSmenami2 up to MeziSmenami1 gets the checks below. A shorter rest falls
                // through to the unconditional error at the end of the loop.
                if (rest.Duration >= MezismennaVolnaSettings.MeziSmenami1)
                {
                    continue;
                }
                else if (rest.Duration >= MezismennaVolnaSettings.MeziSmenami2 && rest.Duration < MezismennaVolnaSettings.MeziSmenami1)//rest musí byt 11 hodin nebo víc. Pokud je mezi 10 a 11 hodinami, hledáme odpovídající rest za další směnou
                {
                    // Age is taken on the date the worked interval starts. A result of 0 or less
                    // does not count as under 18, so that employee gets the adult rule.
                    var vek = AlriDor.Funkce.F_RodneCislo.Vek(Zamestnanec.Os_cislo, (odprac.Interval.Start.Date));

                    if (vek < 18 && vek > 0)//Je < 18 a musi mit 11 hodin
                    {
                        result.Add(new DchChybaD4
                        {
                            Datum = rest.Start,
                            DatumDo = rest.End,
                            Cas = rest.Start,
                            Chyba = PruchodD4TypChyby.MezismenneVolnoNesplneno
                        });
                        continue;
                    }
                    else//rest musí byt 11 hodin nebo (10 hodin a další den nebo 2 dny doplní hodina)
                    {
                        // For an adult, a short rest can be made up by the rest after the next
                        // worked interval, which is the gap starting at that interval's end.
                        var restNam = (TimeRange)rests.FirstOrDefault(aa => aa.Start == odprac_nasl.End);
                        if (restNam == null)//restNam může byt null pokud je odpracovanaSmenaPred z předchzího období
                        {
                            restNam = new TimeRange();
                        }

                        // Worked example: if MeziSmenami1 is 11 h and the rest is 10.5 h, the
                        // shortfall is 0.5 h. The next rest must then last at least 11.5 h, or an
                        // error is added.
                        TimeSpan doplnekDoMin11 = MezismennaVolnaSettings.MeziSmenami1 - rest.Duration;

                        if (restNam.Duration <= TimeSpan.Zero || restNam.Duration < MezismennaVolnaSettings.MeziSmenami1 + doplnekDoMin11)
                        {
                            result.Add(new DchChybaD4
                            {
                                Datum = rest.Start,
                                DatumDo = rest.End,
                                Cas = rest.Start,
                                Chyba = PruchodD4TypChyby.MezismenneVolnoNesplneno
                            });
                            continue;
                        }
                    }

                    continue;
                }

                // Reached only when the rest is shorter than MeziSmenami2.
                result.Add(new DchChybaD4//chyba rest < 10 hodin
                {
                    Datum = rest.Start,
                    DatumDo = rest.End,
                    Cas = rest.Start,
                    Chyba = PruchodD4TypChyby.MezismenneVolnoNesplneno
                });

            }

            // The weekly check gets the unmerged gaps; it merges them itself.
            result.AddRange(_tydenniOdpocinek(rests, odrac));

            //nastavíme denn hodnoty pro každý den co se zaokrouhílí rozdíl mezi směnama na volno mezi směnama
            foreach (var item in rests)
            {
                // A rest is assigned to the day on which it ends. Days not in DataPoDnech.Dny are
                // skipped.
                var indx = DataPoDnech.Dny.FindIndex(aa => aa.Den == item.End.Date);//End, protože se k paragrafu vztahuje 
                if (indx > -1)
                {
                    DataPoDnech.Dny[indx].VolnoPredSmenouTS = item.Duration;
                    // This matches an error whose Datum equals the midnight of that day exactly.
                    // If several errors match, only the first one found is stored.
                    var indxChyba = result.FindIndex(aa => aa.Datum == item.End.Date);
                    if (indxChyba > -1)
                    {
                        DataPoDnech.Dny[indx].MezismenneVolnoChyba = result[indxChyba];
                    }

                }

            }

            // Errors are built over the widened range and cut to DatOd–DatDo only here, so rests
            // from the surrounding periods still count in the checks above.
            return result.Where(aa => aa.Datum <= DatDo && aa.Datum >= DatOd).ToList();
        }

        /// <summary>
        /// Finds windows in which the rest is too short and turns them into TydenniVolnoNesplneno
        /// errors. Windows start either every minute or at each rest's start, depending on
        /// ParametryDochazky.MezismenneVolno; any other setting yields no errors.
        /// </summary>
        private List<DchChybaD4> _tydenniOdpocinek(ITimePeriodCollection rests, List<DchCistyVykazD4> odprac)
        {
            List<DchChybaD4> result = new List<DchChybaD4>();
            // Merging touching gaps lets one unbroken rest count as a single block when compared
            // with the thresholds.
            var ordered = _mergeAdjacentRests(rests);
            if (ordered.Count == 0) return result;

            var window = MezismennaVolnaSettings.TydenniOknoProVyhodnoceni;
            var window2wk = MezismennaVolnaSettings.DvouTydenniOknoProVyhodnoceni;
            var minVolno24 = MezismennaVolnaSettings.TydenniOdpocinekZkraceny;
            var minVolno35 = MezismennaVolnaSettings.TydenniOdpocinek1;
            var minVolno70 = MezismennaVolnaSettings.TydenniOdpocinek2;
            var min = ordered[0].Start;
            var max = ordered[ordered.Count - 1].End;
            // The first window to be checked begins one window length after the first rest starts.
            // If that point is past the end of the last rest, nothing is checked.
            var start = min.Add(window);

            if (start > max) return result;

            MEZISMENNE_VOLNO_TYDENNI set = ParametryDochazky.MezismenneVolno;
            switch (set)
            {
                case MEZISMENNE_VOLNO_TYDENNI.TYDEN_OD_KONCE_VYKAZU:
                    // Sliding minute by minute checks every possible window start up to max.
                    // _addChybu keeps at most one error per calendar day.
                    for (var i = start; i <= max; i = i.AddMinutes(1))
                    {
                        _tydenniOdpocinekOneCyklus(ref result, ordered, i, window, window2wk, minVolno24, minVolno35, minVolno70, max);
                    }
                    break;
                case MEZISMENNE_VOLNO_TYDENNI.OD_KONCE_VYKAZU:
                    // In this mode each merged rest's start is the start of one window.
                    for (int i = 0; i < ordered.Count; i++)
                    {
                        _tydenniOdpocinekOneCyklus(ref result, ordered, ordered[i].Start, window, window2wk, minVolno24, minVolno35, minVolno70, max);
                    }
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds an error when the longest rest inside the window [start, start + tydenOkno] is
        /// below minVolno35. A longest rest between minVolno24 and minVolno35 is accepted if the
        /// two longest rests in a two-week window, capped at max, together reach minVolno70. For
        /// example, with thresholds of 24 h, 35 h and 70 h, a longest rest of 30 h passes only if
        /// the two-week pair sums to at least 70 h.
        /// </summary>
        private void _tydenniOdpocinekOneCyklus(ref List<DchChybaD4> result,
                                                List<ITimePeriod> ordered,
                                                DateTime start,
                                                TimeSpan tydenOkno,
                                                TimeSpan dvaTydnyOkno,
                                                TimeSpan minVolno24,
                                                TimeSpan minVolno35,
                                                TimeSpan minVolno70,
                                                DateTime max)
        {
            var s = start;
            var e = start.Add(tydenOkno);

            //pokud ta nejdelší je nižší než 35 hodin
            TimeSpan longest = _getMaxContinuousRest(ordered, s, e);

            if (longest < minVolno35)
            {
                if (longest >= minVolno24)//pokud je nejdelší mezi 24 a 35, může se šlapat i 2 týdenní okno
                {
                    // The two-week window starts at the same point as the one-week window. Its end
                    // is cut at max, so near the end of the data fewer rests can add up to the
                    // total.
                    var longestLong = GetTwoLongestRestsSum(ordered, s, s.Add(dvaTydnyOkno).Min(max));
                    if (longestLong < minVolno70)//2 týdny merime od začátku aktullního do konce s přičtením dvou týdnů
                    {

                        _addChybu(ref result, s, e, longest);

                    }
                }
                else//pokud je nejdelší mezi 0 a 24
                {
                    _addChybu(ref result, s, e, longest);

                }
            }

        }

        /// <summary>
        /// Adds a weekly-rest error only if the window start falls within the period and no entry
        /// in lst already has the same calendar date. Doba records the longest rest found in the
        /// window.
        /// </summary>
        private void _addChybu(ref List<DchChybaD4> lst, DateTime start, DateTime end, TimeSpan maxRest)
        {
            if (start.Date <= Obdobi.PosledniDenMinuta() && start.Date >= Obdobi  && lst.FindIndex(aa => aa.Datum.Date == start.Date) == -1)
            {
                lst.Add(new DchChybaD4
                {
                    Datum = start,
                    DatumDo = end,
                    Doba = maxRest,
                    Chyba = PruchodD4TypChyby.TydenniVolnoNesplneno
                });
            }
        }

        /// <summary>
        /// Returns the longest single rest after clipping each one to the window. Rests that only
        /// touch a window edge count as outside. Example: a rest from Friday 20:00 to Sunday 08:00,
        /// with a window starting Saturday 00:00, counts as 32 h.
        /// </summary>
        private static TimeSpan _getMaxContinuousRest(
        List<ITimePeriod> rests,
        DateTime windowStart,
        DateTime windowEnd)
        {
            TimeSpan maxDuration = TimeSpan.Zero;

            foreach (var item in rests)
            {
                // Ignore if item does not intersect the window at all
                if (item.End <= windowStart || item.Start >= windowEnd)
                    continue;

                // Clip item to the window
                DateTime clippedStart = item.Start < windowStart ? windowStart : item.Start;
                // Clipping means only the part of a rest inside the window counts toward its
                // length.
                DateTime clippedEnd = item.End > windowEnd ? windowEnd : item.End;

                TimeSpan duration = clippedEnd - clippedStart;

                if (duration > maxDuration)
                    maxDuration = duration;
            }

            return maxDuration;
        }

        /// <summary>
        /// Returns the sum of the two longest clipped rests in the window, or just one rest if only
        /// one lies inside. Example: clipped lengths 30 h, 20 h and 40 h give longest 30 and second
        /// 0, then second 20, then longest 40 and second 30, so the sum is 70 h.
        /// </summary>
        private static TimeSpan GetTwoLongestRestsSum(
            List<ITimePeriod> rests,
            DateTime windowStart,
            DateTime windowEnd)
        {
            TimeSpan longest = TimeSpan.Zero;
            TimeSpan second = TimeSpan.Zero;

            foreach (var item in rests)
            {
                // Ignore intervals fully outside the window
                if (item.End <= windowStart || item.Start >= windowEnd)
                    continue;

                // Clip interval to window
                var clippedStart = item.Start < windowStart ? windowStart : item.Start;
                var clippedEnd = item.End > windowEnd ? windowEnd : item.End;

                TimeSpan duration = clippedEnd - clippedStart;

                // Update longest / second
                if (duration > longest)
                {
                    // The old longest moves down to second, so second always holds the runner-up.
                    second = longest;
                    longest = duration;
                }
                else if (duration > second)
                {
                    second = duration;
                }
            }

            return longest + second;
        }



        /// <summary>
        /// Sorts the rests and joins overlapping or touching ones. For example, 10:00–12:00 and
        /// 12:00–15:00 become 10:00–15:00. New TimeRange objects are built, so the input collection
        /// is not changed.
        /// </summary>
        private static List<ITimePeriod> _mergeAdjacentRests(ITimePeriodCollection rests)
        {
            var ordered = new List<ITimePeriod>();
            foreach (var item in rests.OrderBy(a => a.Start))
            {
                // The test uses <= so that a rest starting exactly where the previous one ends is
                // merged.
                if (ordered.Count > 0 && item.Start <= ordered[ordered.Count - 1].End)
                {
                    var last = ordered[ordered.Count - 1];
                    if (item.End > last.End)
                    {
                        // A rest that lies fully inside the last one leaves it unchanged.
                        ordered[ordered.Count - 1] = new TimeRange(last.Start, item.End) as ITimePeriod;
                    }
                }
                else
                {
                    ordered.Add(new TimeRange(item.Start, item.End));
                }
            }

            return ordered;
        }

        /// <summary>
        /// Adds one interval per day, reaching from the Start of that day's first clean interval
        /// with a worked code to the End of the last one. Gaps between those intervals are inside
        /// the span, so they count as work in the rest checks.
        /// </summary>
        private void _odprac_smena(ref List<DchCistyVykazD4> odrac_smeny)
        {
            var odpr_kody = _dch_kody.Where(aa => aa.IsOdprac == true).Select(aa => aa.Vyr_kod).ToList();

            foreach (var den in DataPoDnech.Dny)
            {
                // Worked codes are the Vyr_kod values of _dch_kody entries with IsOdprac set.
                // Intervals are chosen by their start code only.
                var pruchody_odpracovany = den.CisteIntervaly.Where(aa => odpr_kody.Contains(aa.KodStart)).ToList();
                if (pruchody_odpracovany.Count() > 0)
                {
                    var start = pruchody_odpracovany[0].Start;
                    var end = pruchody_odpracovany[pruchody_odpracovany.Count - 1].End;
                    if (start != null && end != null)
                    {

                        odrac_smeny.Add(new DchCistyVykazD4(OsCislo, CisloPom)
                        {
                            Prizn = DchCistyVykazTyp.odprinter,
                            Interval = new TimeRange(pruchody_odpracovany[0].Start.Value, pruchody_odpracovany[pruchody_odpracovany.Count - 1].End.Value),
                            DenPrislSmeny = den.Den
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards to GetAndSaveCistyVykaz2.
        /// </summary>
        public void GetAndSaveCistyVykaz()
        {
            GetAndSaveCistyVykaz2();
        }

        public void GetAndSaveCistyVykaz2()
        {
            // The batch size comes from app settings, is at most 60 and defaults to 0. A value of
            // 1 or less means row-by-row inserts.
            int insertCount = AlriDor.Funkce.AppConfiguration.GetAppSetting<int>("DchCistyVykazInsertCount", 0);

            if (insertCount > 60) insertCount = 60;

            var items = GetCistyVykaz(false);

            string cist_vyk_table = "dch_cisty_vykaz";
            // In recalculation mode, the report goes to dch_cisty_vykaz_z instead, but only if
            // that table already holds rows for this employee, employment and date range.
            var rs = PrepocetPrescasuACistehoVykazu
                ? AlriDor.Data.SqlPrikaz.ExecuteScalar<int>($"select count(*) from dch_cisty_vykaz_z where os_cislo={OsCislo} and cislo_pom={CisloPom} and datum between '{AlriDor.Funkce.F_DateTime.DateTimeToString10(DatOd)}' and '{AlriDor.Funkce.F_DateTime.DateTimeToString10(DatDo)}'", 0)
                : 0;
            if (PrepocetPrescasuACistehoVykazu && rs > 0)
            {
                cist_vyk_table = "dch_cisty_vykaz_z";
            }

            var d = new DchCistyVykazD4(OsCislo, CisloPom);

            // With no items, the whole date range is deleted from the target table and nothing is
            // inserted.
            if (items.Count == 0)
            {                
                d.DbDelete(DatOd, DatDo, cist_vyk_table);
                return;
            }

            // Items whose HC is in the returned set are removed from the list, so they are not
            // inserted. The same set is passed to DeleteNotExist for the range.
            var neexistujiciHC = d.RetrieveNezmeneneHC(DatOd, DatDo, items, cist_vyk_table);
            d.DeleteNotExist(DatOd, DatDo, neexistujiciHC, cist_vyk_table);
            items.RemoveAll(aa => neexistujiciHC.Contains(aa.HC));

            if (insertCount <= 1)//nemá sql parametry
            {
                items.ForEach(aa => aa.DbInsert(cist_vyk_table));
            }
            else
            {
                string query = "";
                ParametryPrikazu parametry = new ParametryPrikazu();
                                
                // The while loop ends only when Move returns an empty list, so it depends on Move
                // taking up to insertCount items out of items on each call.
                var itemsMoved = items.Move(insertCount);

                while (itemsMoved.Count > 0)
                {
                    var d4 = new DchCistyVykazD4();

                    (query, parametry) = d4.CreateInsert(itemsMoved, cist_vyk_table);

                    try
                    {
                        SqlPrikaz.ExecuteNonQuery(query, dbarch: false, parametry);
                    }
                    catch (Exception ex)
                    {

                        // The exception names the target table and keeps the original as its inner
                        // exception. Batches that were already inserted remain.
                        throw new Exception("Při hromadném insertu do " + cist_vyk_table + ", došlo k chybě", ex);
                    }

                    itemsMoved = items.Move(insertCount);
                }
            }
        }

        public List<PrtlPrescasyD4Res> GetPrescasyKPrevodu()
        {
            return PrescasyKPrevodu;
        }

        /// <summary>
        /// Deletes the existing transfer rows for the next period before inserting the current
        /// ones, so running it again does not create duplicates.
        /// </summary>
        public void GetAndSavePrescasyKPrevodu()
        {
            DateTime nasl_obd = _naslObdobi();
            PrtlPrescasyD4Res.DbDelete(OsCislo, CisloPom, nasl_obd);
            PrescasyKPrevodu.ForEach(aa =>
            {
                aa.DbInsert(OsCislo, CisloPom, aa, nasl_obd);
            });
        }

        public List<PrtlPrescasyD4Res> GetPraceVeSvatekKPrevodu()
        {
            return SvatkyKPrevodu;
        }

        public void GetAndSavePraceVeSvatekKPrevodu()
        {
            DateTime nasl_obd = _naslObdobi();
            Prtl_prescasy.DeleteOdprSv(OsCislo, CisloPom, nasl_obd);
            SvatkyKPrevodu.ForEach(aa =>
            {
                Prtl_prescasy.InsertOdprSv(OsCislo, CisloPom, aa.Datum, aa.PracStr, aa.Delka, nasl_obd);
            });
        }

        public List<PrtlPrescasyD4Res> GetNarizenyPrescasKPrevodu()
        {
            return NarizenePrescasyKPrevodu;
        }

        public void GetAndSaveNarizenePrescasyKprevodu()
        {
            DateTime nasl_obd = _naslObdobi();
            // Only types 4 and 5 are deleted here, so holiday-work rows saved by
            // GetAndSavePraceVeSvatekKPrevodu are kept.
            PrtlPrescasyD4Res.DbDelete(OsCislo, CisloPom, nasl_obd, "4,5");//pouze naříuzené přesčasy,  nikoliv přesčasy za práci ve svátek !!!
            NarizenePrescasyKPrevodu.ForEach(aa =>
            {
                aa.DbInsert(OsCislo, CisloPom, aa, nasl_obd,aa.Co);
            });
        }

        /// <summary>
        /// Does nothing for a closed period unless recalculation is on. Recalculation, or a closed
        /// period, stops after the transfers and the processing record. Only the full path rewrites
        /// sums, organizer entries and rewards and sets ZpracovaniProvedeno.
        /// </summary>
        public void GetAndSaveZpracovani()
        {
            if (UzavreneObdobi && PrepocetPrescasuACistehoVykazu == false)
            {
                return;
            }

            var zpr = GetZpracovani();
            GetAndSavePrescasyKPrevodu();
            GetAndSavePraceVeSvatekKPrevodu();
            if (NarizenePrescasyRozsirene)
            {
                GetAndSaveNarizenePrescasyKprevodu();
            }


            // The processing record is saved on both paths, before the early return below.
            DchZpracovani.DbInsertOrUpdate();


            if (UzavreneObdobi == true || PrepocetPrescasuACistehoVykazu == true)
            {
                return;
            }

            // Sums are deleted for the whole period and then inserted again from zpr.
            Dch_SumaceD4.DbDelete(OsCislo, CisloPom, Obdobi);

            zpr.ForEach(aa =>
            {
                Dch_SumaceD4.DbInsert(aa);
            });

            DchZpracovani.UpdateCasZprac();
            Organizer.DochazkaVypocet(OsCislo, CisloPom, Obdobi);

            (bool maNaZapisovat, bool naZapisovat) = new OdmenyZapisSettingD4(this).ProvadetZapis();

            // Rewards are written only when OdmenyZapisSettingD4 says so. Before the new rows are
            // built from each result in zpr, the old attendance-based reward data for the period
            // is deleted.
            if (naZapisovat)
            {
                new DbTOdmeny(OsCislo, CisloPom, Obdobi).DbDeleteDochazkovaData();
                var lst_odmeny = new List<DbTOdmeny>();
                zpr.ForEach(aa =>
                {
                    lst_odmeny.AddRange(new OdmenyD4(aa, OdmenyZapisSettings).GetData());
                });


                // The rate of the first code-169 row found is applied to every merged group.
                int indx = lst_odmeny.FindIndex(aa => aa.kod == 169);
                if (indx > -1)
                {
                    var sazba= lst_odmeny[indx].prem_cast;
                    // Code-169 rows are grouped by os_cislo, cislo_pom and prac_str, and their
                    // hours are added up. For example, two rows of 3.5 h and 4 h on the same
                    // workplace become one row of 7.5 h, with vyp_castka set to -1.
                    var lst_sloucene = lst_odmeny.Where(s => s.kod == 169).GroupBy(s => new { s.os_cislo, s.cislo_pom, s.prac_str }).Select(g => new DbTOdmeny(g.Key.os_cislo, g.Key.cislo_pom, Obdobi)
                    {
                        kod = 169,
                        prac_str = g.Key.prac_str, 
                        odprac_hod = g.Sum(ss=>ss.odprac_hod),
                        prem_cast = sazba,                        
                        vyp_castka = -1,
                        vytvoril = "Doch.systém"
                    }).ToList().Clone();

                    // The separate code-169 rows are removed and the merged ones are added in
                    // their place, so each group is inserted once.
                    lst_odmeny.RemoveAll(aa => aa.kod == 169);
                    lst_odmeny.AddRange(lst_sloucene);

                }

                lst_odmeny.ForEach(aa =>
                {
                    aa.Insert();
                    OdmenyD4.ZapisDoOrganizeru(aa.os_cislo, aa.cislo_pom, aa.kod, "I", aa.datum);
                });

            }
            else
            {
                // If rewards are not written, the "KS docházka" organizer entry is deleted only
                // for an employee marked NezpracovavatVyplaty when maNaZapisovat is false.
                if (Zamestnanec.NezpracovavatVyplaty && maNaZapisovat == false)
                {
                    Organizer.Delete(Zamestnanec.Os_cislo, Zamestnanec.PracPom.Cislo_pom, "KS docházka", Obdobi);
                }
            }
            // Set only on the full path; both early returns leave it unchanged.
            ZpracovaniProvedeno = true;

        }


    }
}
