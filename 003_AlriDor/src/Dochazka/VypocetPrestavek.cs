/*
 * Splits one employee's attendance rows for one day into worked time and breaks, both as minute
 * totals and as lists of StrSmena intervals. VypoctiPrestavkyNew sorts the rows through
 * _rozdelDoStruktur and sets IsKodPohot records aside. It then keeps only records belonging to the
 * day, derives breaks through the Intervaly helpers and fills each record's premium minutes via
 * Priplatky. VypoctiPrestavky picks a path from the employee's Prestavka.Indikace: "i" chains
 * break-generating rows into blocks and cuts each with ZMinutPraceAPrest, "c" removes a fixed
 * window Interval minutes after den, and zero settings fall back to BezPrestavky. A one-row
 * DataTable from CreatePrestInfoTable carries leftover break minutes into ZMinutPraceAPrest
 * through SetPrestInfo, GetPrestInfo and ResetPrestInfo. Results come back through ref and out
 * arguments, with totals as Int16 minute counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Extensions;
using AlriDor;
using Itenso.TimePeriod;
using AlriDor.Funkce;

namespace AlriDor.Dochazka
{
    [Author("AB", "2010-01-15")]
    public class VypocetPrestavek
    {
        /// <summary>
        /// Odpracovaný čas bez uvažování přestávek
        /// </summary>
        public static void BezPrestavky(ref DataTable prestInfo, ref ParametryDochazky pd, DateTime den, ref StrZam zam, DataRow[] rw, ref short aodprac, ref short aprestavky, ref List<StrSmena> str_odprac, ref List<StrSmena> str_prestavky)
        {
            // Sums work minutes for every row whose kod passes IsKodPrac and records each timed
            // row as a StrSmena; aodprac is added to, not reset, so the caller's starting value is
            // kept.
            DateTime cas_od = new DateTime();
            DateTime cas_do = new DateTime();

            for (int i = 0; i < rw.Length; i++)
            {
                if (pd.IsKodPrac(Convert.ToInt32(rw[i]["kod"])))
                {
                    // Rows without doba_hod are timed by cas_od/cas_do; rows with it are pure
                    // durations that add minutes but create no interval.
                    if (rw[i]["doba_hod"] == DBNull.Value)
                    {
                        cas_od = (DateTime)rw[i]["cas_od"];
                        cas_do = (DateTime)rw[i]["cas_do"];
                        // Spans longer than 1440 minutes are ignored entirely, and the end is
                        // capped at den.NasledujiciDen() so time past that point is not counted
                        // for this day.
                        if (cas_od.MinutesAfter(cas_do) <= 1440)
                        {
                            if (cas_do > den.NasledujiciDen())
                                cas_do = den.NasledujiciDen();
                            Int16 delka = (Int16)cas_od.MinutesAfter(cas_do);
                            // aprestavky is forced to zero on each timed row, as this path deducts
                            // no breaks.
                            aprestavky = 0;
                            aodprac += delka;
                            StrSmena sm = new StrSmena();
                            sm.CasOd = cas_od;
                            sm.CasDo = cas_do;
                            sm.Delka = delka;
                            str_odprac.Add(sm);
                        }
                    }
                    else
                    {
                        // Example: doba_hod 7 and doba_min 30 give 420 + 30 = 450 minutes.
                        aodprac += (Int16)(Convert.ToInt16(rw[i]["doba_hod"]) * 60);
                        if (rw[i]["doba_min"] != DBNull.Value)
                            aodprac += Convert.ToInt16(rw[i]["doba_min"]);
                    }
                }
            }
        }

        /// <summary>
        /// Odpracovaný čas 
        /// </summary>
        public static Int16 Odpracovano(ref ParametryDochazky pd, DateTime den, DataRow[] rw)
        {
            // Same row selection as BezPrestavky but only returns the total: no lists are filled,
            // a timed row longer than 1440 minutes is skipped, and shorter ones are counted
            // without capping at den.NasledujiciDen().
            Int16 od_min = 0;
            DateTime cas_od = new DateTime();
            DateTime cas_do = new DateTime();

            for (int i = 0; i < rw.Length; i++)
            {
                if (pd.IsKodPrac(Convert.ToInt32(rw[i]["kod"])))
                {
                    if (rw[i]["doba_hod"] == DBNull.Value)
                    {
                        cas_od = (DateTime)rw[i]["cas_od"];
                        cas_do = (DateTime)rw[i]["cas_do"];
                        if (cas_od.MinutesAfter(cas_do) <= 1440)
                            od_min += (Int16)cas_od.MinutesAfter(cas_do);
                    }
                    else
                    {
                        od_min += (Int16)(Convert.ToInt16(rw[i]["doba_hod"]) * 60);
                        if (rw[i]["doba_min"] != DBNull.Value)
                            od_min += Convert.ToInt16(rw[i]["doba_min"]);
                    }
                }
            }

            return od_min;
        }

        private static void _rozdelDoStruktur(ref ParametryDochazky pd, ref StrZam zam, DataRow[] rw, ref List<StrSmena> str_vychozi, ref List<StrSmena> str_vykazano_pro_prestavky, ref List<StrSmena> str_vykazano_bez_prestavek,
            ref List<StrSmena> str_vykazane_prestavky)
        {
            // Converts every row into a StrSmena and routes it: all go to str_vychozi,
            // break-generating codes (and entered break codes when PRESTAVKY_ZADANE_I_VYPOCTENE is
            // set) to str_vykazano_pro_prestavky, the rest to str_vykazano_bez_prestavek, and
            // entered break codes also to str_vykazane_prestavky. Three lists are recreated here,
            // while str_vykazano_bez_prestavek is appended to as passed in.
            str_vychozi = new List<StrSmena>();

            str_vykazano_pro_prestavky = new List<StrSmena>();
            str_vykazane_prestavky = new List<StrSmena>();

            DateTime cas_od;
            DateTime cas_do;
            for (int i = 0; i < rw.Length; i++)
            {
                cas_od = new DateTime();
                cas_do = new DateTime();
                Int16 delka = 0;
                decimal castka = 0;
                string strana = string.Empty;
                string pole1 = string.Empty;
                string pole2 = string.Empty;

                // Null castka, prac_str, c_pole1 and c_pole2 become 0 or empty strings, so the
                // record never carries DBNull.
                Int32 kod = Convert.ToInt32(rw[i]["kod"]);
                if (rw[i]["castka"] != DBNull.Value)
                    castka = Convert.ToDecimal(rw[i]["castka"]);
                if (rw[i]["prac_str"] != DBNull.Value)
                    strana = Convert.ToString(rw[i]["prac_str"]);
                if (rw[i]["c_pole1"] != DBNull.Value)
                    pole1 = Convert.ToString(rw[i]["c_pole1"]);
                if (rw[i]["c_pole2"] != DBNull.Value)
                    pole2 = Convert.ToString(rw[i]["c_pole2"]);

                // Duration rows store their minutes in Doba and Delka but still take
                // cas_od/cas_do; both columns are cast without a null check in either branch, so
                // every row must have them.
                if (rw[i]["doba_hod"] != DBNull.Value || rw[i]["doba_min"] != DBNull.Value)
                {
                    if (rw[i]["doba_hod"] != DBNull.Value)
                        delka = (Int16)(Convert.ToInt16(rw[i]["doba_hod"]) * 60);
                    if (rw[i]["doba_min"] != DBNull.Value)
                    {
                        Int16 doba_min = Convert.ToInt16(rw[i]["doba_min"]);
                        // The sign of doba_hod carries over to the minutes: doba_hod -1 with
                        // doba_min 30 gives -60 - 30 = -90, while 1 with 30 gives 90.
                        if (delka < 0)
                            delka -= doba_min;
                        else
                            delka += doba_min;
                    }
                    cas_od = _upravDatum((DateTime)rw[i]["cas_od"]);
                    cas_do = _upravDatum((DateTime)rw[i]["cas_do"]);
                }
                else
                {
                    cas_od = _upravDatum((DateTime)rw[i]["cas_od"]);
                    cas_do = _upravDatum((DateTime)rw[i]["cas_do"]);
                }


                // Timed rows keep Doba and Delka at 0; VypoctiPrestavkyNew later uses a non-zero
                // Doba to tell duration records apart.
                StrSmena smena = new StrSmena()
                {
                    CasOd = cas_od,
                    CasDo = cas_do,
                    Doba = delka,
                    Delka = delka,
                    Kod = kod,
                    Castka = castka,
                    PracStr = strana,
                    C_pole1 = pole1,
                    C_pole2 = pole2
                };


                // Oříznutí času PPD podle nastaveného rozsahu od-do
                if (ParametryDochazky.WelnetixSKUprava && pd.IsKodPPD(kod) && zam.ParametryDochazky.Ppd_od > 0 && zam.ParametryDochazky.Ppd_do > 0)
                {
                    // Both limits are minutes after midnight of the record's start and end dates.
                    // Example: Ppd_od 360, Ppd_do 840 and a PPD record 05:00–16:00 on one day is
                    // trimmed to 06:00–14:00 with Delka 480, while Doba keeps its earlier value.
                    DateTime ppd_od = smena.CasOd.Date.AddMinutes(zam.ParametryDochazky.Ppd_od.Value);
                    DateTime ppd_do = smena.CasDo.Date.AddMinutes(zam.ParametryDochazky.Ppd_do.Value);
                    var ppdRange = new TimeRange(ppd_od, ppd_do);
                    var zadaneRange = new TimeRange(smena.CasOd, smena.CasDo);

                    // Without an overlap the record is left untouched.
                    if (ppdRange.IntersectsWith(zadaneRange))
                    {
                        var pRange = ppdRange.GetIntersection(zadaneRange);
                        smena.CasOd = pRange.Start;
                        smena.CasDo = pRange.End;
                        smena.Delka = (Int16)(smena.CasDo - smena.CasOd).TotalMinutes;
                    }
                }


                str_vychozi.Add(smena);
                // A break code can land in both pro_prestavky and vykazane_prestavky, so the same
                // interval then counts both as a span to split and as an entered break.
                if (pd.IsKodGenPrest(kod) || (ParametryDochazky.PRESTAVKY_ZADANE_I_VYPOCTENE && pd.IsKodPrest(kod)))
                    str_vykazano_pro_prestavky.Add(smena);
                else
                    str_vykazano_bez_prestavek.Add(smena);

                if (pd.IsKodPrest(kod))
                    str_vykazane_prestavky.Add(smena);
            }


            // When PRESTAVKA_PRERUSENIM_VYKAZU is positive, a short gap between two consecutive
            // break-generating intervals is turned into an entered break.
            if (ParametryDochazky.PRESTAVKA_PRERUSENIM_VYKAZU > 0)
            {
                var pauzaMinuty = ParametryDochazky.PRESTAVKA_PRERUSENIM_VYKAZU;

                // ok, take it in pairs
                var str_vykazano_pro_prestavkyCount = str_vykazano_pro_prestavky.Count;
                // The count is captured before the loop, so breaks appended inside it are never
                // paired again; pairs follow list order, which at this point is row order.
                for (var i = 0; i < str_vykazano_pro_prestavkyCount; i++)
                {
                    var str_vpp = str_vykazano_pro_prestavky[i];
                    if (i + 1 < str_vykazano_pro_prestavkyCount)
                    {
                        var str_vpp_dalsi = str_vykazano_pro_prestavky[i + 1];

                        // Example: with 15 minutes, an interval ending 10:00 and the next starting
                        // 10:10 yield a break 10:00–10:10; intervals that touch exactly produce
                        // none.
                        if (str_vpp.CasDo.AddMinutes(pauzaMinuty) >= str_vpp_dalsi.CasOd
                            && str_vpp.CasDo != str_vpp_dalsi.CasOd
                            )
                        {
                            // The break's code is the first non-empty entry of
                            // Globals.DchKody.KodyPrest split on '|', parsed as an integer.
                            var strPrestavka = new StrSmena() { Kod = Convert.ToInt32(Globals.DchKody.KodyPrest.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0]), CasOd = str_vpp.CasDo, CasDo = str_vpp_dalsi.CasOd };
                            str_vykazane_prestavky.Add(strPrestavka);
                            str_vykazano_pro_prestavky.Add(strPrestavka);
                        }
                    }
                }

                // Sorting by CasOd puts inserted breaks between the intervals they separate; this
                // sorting happens only when the gap feature is on.
                str_vykazano_pro_prestavky = str_vykazano_pro_prestavky.OrderBy(aa => aa.CasOd).ToList();
                str_vykazane_prestavky = str_vykazane_prestavky.OrderBy(aa => aa.CasOd).ToList();
            }
        }

        /// <summary>
        /// Upravit čas konce dne, pokud je 23:59:59.
        /// </summary>
        private static DateTime _upravDatum(DateTime cas)
        {
            // A time of exactly 23:59:59 is replaced by cas.Date.NasledujiciDen(); any other time
            // loses its seconds and fractions, e.g. 14:32:47.5 becomes 14:32:00.
            DateTime datum = new DateTime();

            if (cas.Hour == 23 && cas.Minute == 59 && cas.Second == 59)
                datum = cas.Date.NasledujiciDen();
            else
                datum = new DateTime(cas.Year, cas.Month, cas.Day, cas.Hour, cas.Minute, 0);

            return datum;
        }

        /// <summary>
        /// Vypočítá přestávky
        /// </summary>
        public static void VypoctiPrestavkyNew(ref ParametryDochazky pd, DateTime den, ref StrZam zam, DataRow[] rw,
            ref short aodprac, ref short aprestavky, ref List<StrSmena> str_vychozi, ref List<StrSmena> str_odprac, ref List<StrSmena> str_prestavky, bool potlac_prest)
        {
            // Totals and str_vychozi are reset, but str_odprac and str_prestavky are only appended
            // to, so entries already in str_prestavky are included in the aprestavky sum at the
            // end.
            aodprac = 0;
            aprestavky = 0;

            str_vychozi = new List<StrSmena>();

            var str_vykazano_pro_prestavky = new List<StrSmena>();
            var str_vykazano_bez_prestavek = new List<StrSmena>();
            var str_vykazane_prestavky = new List<StrSmena>();

            // Must run first: every later step works on the lists it fills.
            _rozdelDoStruktur(ref pd, ref zam, rw, ref str_vychozi, ref str_vykazano_pro_prestavky, ref str_vykazano_bez_prestavek, ref str_vykazane_prestavky);


            #region Separace pohotovostí a jejich vyčlenění do seznamu
            // Pohotovosti vyčlenit a zpracovat zvlášť
            var pohody = new List<StrSmena>();
            // IsKodPohot records are pulled out before merging so they do not join the working
            // intervals; i-- keeps the loop from skipping the element that slides into the removed
            // slot.
            for (int i = 0; i < str_vychozi.Count; i++)
            {
                if (pd.IsKodPohot(str_vychozi[i].Kod))
                {
                    pohody.Add(str_vychozi[i]);
                    str_vychozi.RemoveAt(i);
                    i--;
                }
            }

            // Najdi souvislé intervaly
            var spojene = Intervaly.SpojitIntervaly(ref str_vychozi);
            // The pulled-out records rejoin both lists unmerged, and IntervalyProDen then limits
            // the merged set to den.
            str_vychozi.AddRange(pohody);
            spojene.AddRange(pohody);

            spojene = Intervaly.IntervalyProDen(ref spojene, den);

            // Projdi všechny v intervalu a najdi v nějakém intervalu začátek. Pokud nemá začátek, smaž
            // takové záznamy jsou nám pro výpočet k ničemu (z předchozího dne pracoval a na nějakou "mrtvou stráž" celý den)
            for (int i = 0; i < str_vychozi.Count; i++)
            {
                // Records with a default start or end cannot be placed in time and are left as
                // they are.
                if (str_vychozi[i].CasOd == new DateTime() || str_vychozi[i].CasDo == new DateTime())
                    continue;

                // Zero-length records stay only when they start on den's date.
                if (str_vychozi[i].CasOd == str_vychozi[i].CasDo)
                {
                    var sm = str_vychozi[i];
                    if (sm.CasOd.Date != den.Date)
                    {
                        // posuzuju den pohotovosti podle začátku, je to celý jeden posunutý den => bylo by to vyfiltrován, takže nechám projít otočku ve dnu ponohotovosti
                        str_vychozi.RemoveAt(i);
                        i--;
                    }
                }
                else
                {
                    TimeRange odecist = new TimeRange(str_vychozi[i].CasOd, str_vychozi[i].CasDo);
                    // In the start- and end-of-shift modes a record is kept only if it overlaps
                    // one of the day's merged intervals for more than zero seconds; merely
                    // touching one does not count.
                    if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_POCATKU_SMENY || ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_KONCE_SMENY)
                    {
                        bool jeTam = false;
                        for (int s = 0; s < spojene.Count; s++)
                        {
                            TimeRange n = new TimeRange(spojene[s].CasOd, spojene[s].CasDo);
                            var props = odecist.GetIntersection(n);


                            if (props != null)
                            {
                                if (props.Duration.TotalSeconds > 0)
                                {
                                    jeTam = true;
                                    break;
                                }
                            }
                        }
                        if (!jeTam)
                        {
                            str_vychozi.RemoveAt(i);
                            i--;
                        }
                    }
                    else if (ParametryDochazky.PRISL_SMENY == PRISL_SMENY_TYP.DEN_PODLE_POLOVINY_SMENY)
                    {
                        // In the half-shift mode the start date alone decides: a record starting
                        // on another date is removed.
                        var sm = str_vychozi[i];
                        if (sm.CasOd.Date != den.Date)
                        {
                            // posuzuju den pohotovosti podle začátku, je to celý jeden posunutý den => bylo by to vyfiltrován, takže nechám projít otočku ve dnu ponohotovosti
                            str_vychozi.RemoveAt(i);
                            i--;
                        }
                    }
                }

            }
            #endregion


            // Break-generating intervals are merged and limited to den, then each merged span is
            // split into work and breaks by CasyPrestavekAPrace using Interval1/Delka1,
            // Interval/Delka, the entered breaks and potlac_prest.
            var spracovano = Intervaly.SpojitIntervaly(ref str_vykazano_pro_prestavky);
            spracovano = Intervaly.IntervalyProDen(ref spracovano, den);
            var odprac_mult = new List<StrSmena>();
            var prestavky_mult = new List<StrSmena>();
            for (int i = 0; i < spracovano.Count; i++)
            {
                // The boolean argument is true only for Indikace "c".
                Intervaly.CasyPrestavekAPrace(den, spracovano[i].CasOd, spracovano[i].CasDo, zam.ParametryDochazky.Prestavka.Indikace == "c",
                    zam.ParametryDochazky.Prestavka.Interval1, zam.ParametryDochazky.Prestavka.Delka1,
                    zam.ParametryDochazky.Prestavka.Interval, zam.ParametryDochazky.Prestavka.Delka, str_vykazane_prestavky, ref prestavky_mult, ref odprac_mult, potlac_prest);
                // Results of every span are appended, so str_odprac and str_prestavky gather all
                // spans of the day.
                str_odprac.AddRange(odprac_mult);
                str_prestavky.AddRange(prestavky_mult);
            }


            // IntervalySmen fills smR, smS and smN for the employee and den; smN is a collection,
            // and each of its ranges is scored separately below.
            var smR = new TimeRange();
            var smS = new TimeRange();
            var smN = new TimePeriodCollection();
            Intervaly.IntervalySmen(ref zam, den, ref smR, ref smS, ref smN);

            for (int i = 0; i < str_vychozi.Count; i++)
            {
                if (str_vychozi[i].CasOd == new DateTime() || str_vychozi[i].CasDo == new DateTime())
                    continue;

                // Records with a non-zero Doba are duration entries and get no break subtraction
                // or premiums; Doba null or 0 marks a timed record.
                if (str_vychozi[i].Doba != null && str_vychozi[i].Doba != 0)
                {
                    continue;
                }

                // Delka becomes the minutes left after removing all breaks from the record, and
                // odprac_presun receives the remaining pieces.
                StrSmena sm = str_vychozi[i];
                var odprac_presun = new TimePeriodCollection();
                sm.Delka = (Int16)Intervaly.OdecistIntervaly(str_vychozi[i].CasOd, str_vychozi[i].CasDo, 
                    ref str_prestavky, ref odprac_presun);


                List<StrSmena> odpracCg = new List<StrSmena>();
                for (int p = 0; p < odprac_presun.Count; p++)
                {
                    // Each piece is scored against smR as "R", smS as "O" and every smN range as
                    // "N"; Priplatky zeroes all three fields of opr on each call, so each sum
                    // reads its field right after its own call.
                    StrSmena opr = new StrSmena() { CasOd = odprac_presun[p].Start, CasDo = odprac_presun[p].End };
                    Priplatky(ref zam, den, ref opr, ref smR, "R");
                    sm.Ranni += opr.Ranni;

                    Priplatky(ref zam, den, ref opr, ref smS, "O");
                    sm.Odpoledni += opr.Odpoledni;

                    // Night minutes from several smN ranges are added together.
                    foreach (TimeRange smnItem in smN)
                    {
                        var smn = smnItem;
                        Priplatky(ref zam, den, ref opr, ref smn, "N");
                        sm.Nocni += opr.Nocni;
                    }
                    odpracCg.Add(opr);
                }
                // The scored pieces stay on the record in Vykazano.
                sm.Vykazano = odpracCg;

                // Writing sm back stores the updated Delka, premiums and Vykazano in the list.
                str_vychozi[i] = sm;
            }

            // The break total is the sum of Delka over str_prestavky; aodprac keeps the 0 set at
            // the start of this method.
            aprestavky = (Int16)str_prestavky.Sum(aa => aa.Delka);
        }

        public static void VypoctiPrestavky(ref DataTable prestInfo, ref ParametryDochazky pd, DateTime den,
            ref StrZam zam, DataRow[] rw,
            ref short aodprac, ref short aprestavky, ref List<StrSmena> str_odprac, ref List<StrSmena> str_prestavky)
        {
            // NTDPR and NTDPR_MIN set the "c" threshold: a day worked no longer than half the
            // contracted hours, in minutes, gets no breaks.
            const int NTDPR = 2;
            const int NTDPR_MIN = 60;
            aodprac = 0;
            aprestavky = 0;

            // Holds the break list built on the "c" path; it replaces str_prestavky at the end on
            // every path that does not return early.
            List<StrSmena> str_prest_s_prer = new List<StrSmena>();

            short prest_zadane = 0;
            short prestav = 0;

            // On the "i" path break-generating rows are chained into continuous blocks, entered
            // breaks are collected, and each block is cut into work and breaks by
            // ZMinutPraceAPrest.
            if (zam.ParametryDochazky.Prestavka.Indikace == "i" && zam.ParametryDochazky.Prestavka.Delka > 0 && zam.ParametryDochazky.Prestavka.Interval > 0)
            {
                short doba_prace = 0;
                short doba_prest = 0;
                short zbyv = 0;

                // prujezd collects the closed blocks, each with Delka set to the block's
                // break-generating minutes.
                List<StrSmena> prujezd = new List<StrSmena>();

                DateTime cas_od = new DateTime();
                DateTime cas_do = new DateTime();

                DateTime aprest_od = new DateTime();
                DateTime aprest_do = new DateTime();

                StrSmena[] str_prest_pred;

                for (int i = 0; i < rw.Length; i++)
                {
                    var val = Convert.ToInt32(rw[i]["kod"]);
                    // Codes are tested in this order, so a code that is both break-generating and
                    // work is handled only as break-generating.
                    if (pd.IsKodGenPrest(val))
                    {
                        if (rw[i]["doba_hod"] == DBNull.Value)
                        {
                            cas_od = (DateTime)rw[i]["cas_od"];
                            cas_do = (DateTime)rw[i]["cas_do"];
                            // Rows longer than 1440 minutes are skipped and ends are capped at
                            // den.NasledujiciDen(), as in BezPrestavky.
                            if (cas_od.MinutesAfter(cas_do) > 1440)
                                continue;

                            if (cas_do > den.NasledujiciDen())
                                cas_do = den.NasledujiciDen();
                            doba_prace = (short)cas_od.MinutesAfter(cas_do);

                            // pokud výkaz pokračuje bez přestávky (zpětně kontroluji)
                            TimeSpan ts = cas_od - aprest_do;
                            // A gap of more than one minute after the previous block's end closes
                            // that block. Example: block ends 10:00, a row starting 10:01 joins
                            // it, one starting 10:02 stores the block and starts a new one; on the
                            // first row aprest_do is still the default value, so nothing is
                            // stored.
                            if ((ts.Days != 0 || ts.Hours != 0) || ts.Minutes > 1)
                            {
                                if (aprest_do != new DateTime())
                                {
                                    StrSmena prur = new StrSmena();
                                    prur.Delka = zbyv;
                                    prur.CasOd = aprest_od;
                                    prur.CasDo = aprest_do;
                                    prujezd.Add(prur);

                                    aprest_od = new DateTime();
                                    doba_prest = 0;
                                }
                            }

                            // doba_prest accumulates the block's minutes and is copied to zbyv at
                            // the bottom of the loop.
                            doba_prest = (Int16)(doba_prest + doba_prace);
                        }
                    }
                    else if (pd.IsKodPrac(val))
                    {
                        // Timed work rows add to aodprac and str_odprac and then fall through to
                        // the block step below, which still uses the cas_od/cas_do of the last row
                        // that set them; duration work rows only add minutes.
                        if (rw[i]["doba_hod"] == DBNull.Value)
                        {
                            DateTime prac_od = (DateTime)rw[i]["cas_od"];
                            DateTime prac_do = (DateTime)rw[i]["cas_do"];

                            if (prac_od.MinutesAfter(prac_do) > 1440)
                                continue;

                            if (prac_do > den.NasledujiciDen())
                                prac_do = den.NasledujiciDen();
                            short prace = (Int16)prac_od.MinutesAfter(prac_do);
                            if (prace > 0)
                            {
                                aodprac = (Int16)(aodprac + prace);
                                StrSmena sm = new StrSmena();
                                sm.CasOd = prac_od;
                                sm.CasDo = prac_do;
                                str_odprac.Add(sm);
                            }
                        }
                        else
                        {
                            aodprac = (Int16)(aodprac + (Int16)(Convert.ToInt16(rw[i]["doba_hod"]) * 60));
                            if (rw[i]["doba_min"] != DBNull.Value)
                                aodprac = (Int16)(aodprac + Convert.ToInt16(rw[i]["doba_min"]));
                            continue;
                        }
                    }
                    else if (pd.IsKodPrest(val))
                    {
                        // Timed entered breaks add to prestav, prest_zadane and str_prestavky and
                        // never extend a block; break rows with a duration fall through to the
                        // block step.
                        if (rw[i]["doba_hod"] == DBNull.Value)
                        {
                            cas_od = (DateTime)rw[i]["cas_od"];
                            cas_do = (DateTime)rw[i]["cas_do"];
                            doba_prace = 0;
                            if (cas_od.MinutesAfter(cas_do) > 1440)
                                continue;

                            if (cas_do > den.NasledujiciDen())
                                cas_do = den.NasledujiciDen();
                            prestav = (Int16)(prestav + cas_od.MinutesAfter(cas_do));
                            StrSmena sm = new StrSmena();
                            sm.CasOd = cas_od;
                            sm.CasDo = cas_do;
                            str_prestavky.Add(sm);

                            prest_zadane = (Int16)(prest_zadane + cas_od.MinutesAfter(cas_do));
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }


                    // A block starts at the first contributing cas_od and its end moves to each
                    // later cas_do.
                    if (aprest_od == new DateTime())
                        aprest_od = cas_od;
                    aprest_do = cas_do;

                    zbyv = doba_prest;
                }


                // The last open block is closed after the loop when it has positive minutes.
                if (zbyv > 0)
                {
                    StrSmena pruj = new StrSmena();
                    pruj.Delka = zbyv;
                    pruj.CasOd = aprest_od;
                    pruj.CasDo = aprest_do;
                    prujezd.Add(pruj);
                }

                // Odstraní úseky, které do daného dne nepatří
                prujezd = _odstranNesouvisleZJinychDnu(den, prujezd);

                // The entered breaks are gathered into zadane_prestavky, a separate list, before
                // str_prestavky is replaced by ZMinutPraceAPrest's out parameter.
                str_prest_pred = new StrSmena[str_prestavky.Count];

                str_prestavky.CopyTo(str_prest_pred);

                List<StrSmena> zadane_prestavky = new List<StrSmena>();
                zadane_prestavky.AddRange(str_prest_pred);

                StrParamPrestavky parPrest = zam.ParametryDochazky.Prestavka;

                // odprac_cela_smena_v keeps the blocks before merging with breaks; the correction
                // step may adopt it as the worked list.
                List<StrSmena> odprac_cela_smena_v = new List<StrSmena>();
                odprac_cela_smena_v.AddRange(prujezd);


                // Blocks are joined with breaks starting at their end, so an entered break inside
                // a shift does not split it into two blocks.
                prujezd = SpojOdpracSPrestavkami(prujezd, str_prestavky);

                List<StrSmena> prest_celkem = new List<StrSmena>();

                foreach (StrSmena sm in prujezd)
                {
                    // Odpracovali jsme v odpracTemp minut a v prestavTemp minut
                    Int16 odpracTemp = 0;
                    Int16 prestavTemp = 0;


                    // prestInfo is reset in both day cases below, so every block starts
                    // ZMinutPraceAPrest with zbyv 0.
                    if (sm.CasOd.Day == sm.CasDo.Day)
                        ResetPrestInfo(ref prestInfo);

                    StrSmena sSmena = new StrSmena();
                    DateTime cas_od_cas;
                    DateTime cas_do_cas;

                    // A block whose start and end differ in Day is clipped to den-1 through den+1;
                    // one within a single Day to den through den+1.
                    if (sm.CasOd.Day != sm.CasDo.Day)
                    {
                        // Fix časů pokud jsou chybné
                        AlriDor.Funkce.F_DateTime.PrunikCasovychIntervalu(sm.CasOd, sm.CasDo, den.AddDays(-1), den.AddDays(1), out cas_od_cas, out cas_do_cas);
                        ResetPrestInfo(ref prestInfo);
                    }
                    else
                    {
                        // Fix časů pokud jsou chybné
                        AlriDor.Funkce.F_DateTime.PrunikCasovychIntervalu(sm.CasOd, sm.CasDo, den, den.AddDays(1), out cas_od_cas, out cas_do_cas);
                    }

                    sSmena.CasOd = cas_od_cas;
                    sSmena.CasDo = cas_do_cas;
                    // Delka of the clipped block is its span in minutes.
                    sSmena.Delka = (Int16)sSmena.CasOd.MinutesAfter(sSmena.CasDo);

                    
                    long odpoledni = 0;
                    long nocni = 0;

                    // ZMinutPraceAPrest appends the work pieces to str_odprac and returns this
                    // block's breaks in str_prestavky, which are collected in prest_celkem.
                    ZMinutPraceAPrest(ref prestInfo, ref zam, den, sSmena,
                        ref parPrest, ref odpracTemp, ref prestavTemp, ref str_odprac, ref zadane_prestavky,
                        out str_prestavky, ref odpoledni, ref nocni);

                    prest_celkem.AddRange(str_prestavky);

                    // Work and break minutes of each block add to the running totals.
                    aodprac = (Int16)(aodprac + odpracTemp);
                    aprestavky = (Int16)(aprestavky + prestavTemp);
                    prestav = (Int16)(prestav + prestavTemp);
                }


                // Compares entered with computed breaks over the whole day and may swap str_odprac
                // and adjust both totals.
                KorekcePresZadaneKuVypoctene(ref zadane_prestavky, prest_zadane, ref prest_celkem, ref str_odprac, odprac_cela_smena_v, ref aprestavky, ref aodprac);

                str_prestavky = prest_celkem;
                return;
            }
            else if (zam.ParametryDochazky.Prestavka.Indikace == "c" && zam.ParametryDochazky.Prestavka.Delka > 0 && zam.ParametryDochazky.Prestavka.Interval > 0)
            {
                // On the "c" path a fixed break window starting Interval minutes after den is cut
                // out of break-generating work rows.
                DateTime cas_od = new DateTime();
                DateTime cas_do = new DateTime();

                // Example: Hod_uvazek 8 gives 8 / 2 * 60 = 240, so a day with at most 240 worked
                // minutes goes to BezPrestavky and returns.
                Decimal odprSkut = Odpracovano(ref pd, den, rw);

                if (odprSkut <= zam.PracPom.Hod_uvazek / NTDPR * NTDPR_MIN)
                {
                    BezPrestavky(ref prestInfo, ref pd, den, ref zam, rw, ref aodprac, ref aprestavky, ref str_odprac, ref str_prestavky);
                    return;
                }


                for (int i = 0; i < rw.Length; i++)
                {
                    if (pd.IsKodPrac(Convert.ToInt32(rw[i]["kod"])))
                    {
                        if (rw[i]["doba_hod"] == DBNull.Value)
                        {
                            cas_od = (DateTime)rw[i]["cas_od"];
                            cas_do = (DateTime)rw[i]["cas_do"];
                            // Rows over 1440 minutes are skipped; the end is capped at
                            // den.NasledujiciDen().
                            var nameraneMinuty = cas_od.MinutesAfter(cas_do);
                            if (nameraneMinuty <= 1440)
                            {
                                if (cas_do > den.NasledujiciDen())
                                    cas_do = den.NasledujiciDen();


                                var spracovano = new List<StrSmena>();

                                DateTime do_kdy = new DateTime();
                                DateTime od_kdy = new DateTime();

                                // Only work rows that are also break-generating are split.
                                // Example: Interval 240 and Delka 30 give a window from den plus
                                // 240 to den plus 270 minutes, 04:00–04:30 when den is midnight;
                                // the pieces RozdilCasovychIntervalu places in spracovano decide
                                // the branch below.
                                if (pd.IsKodGenPrest(Convert.ToInt32(rw[i]["kod"])))
                                {
                                    do_kdy = den.AddMinutes(zam.ParametryDochazky.Prestavka.Interval);
                                    od_kdy = do_kdy.AddMinutes(zam.ParametryDochazky.Prestavka.Delka);

                                    AlriDor.Funkce.F_DateTime.RozdilCasovychIntervalu(cas_od, cas_do, do_kdy, od_kdy, ref spracovano);
                                }
                                else
                                {
                                    spracovano.Add(new StrSmena { CasOd = cas_od, CasDo = cas_do });
                                }

                                // With more than one piece, each piece is stored with its own
                                // Delka and added to aodprac.
                                if (spracovano.Count > 1)
                                {
                                    // Výkaz rozdělený přestávkou se zapíše po částech
                                    foreach (StrSmena sm in spracovano)
                                    {
                                        StrSmena pres = new StrSmena();

                                        pres.CasOd = sm.CasOd;
                                        pres.CasDo = sm.CasDo;
                                        pres.Delka = (Int16)sm.CasOd.MinutesAfter(sm.CasDo);
                                        str_odprac.Add(pres);


                                        aodprac = (Int16)(aodprac + pres.Delka);
                                    }
                                }

                                // With exactly one piece the full capped row is stored, not the
                                // piece; otherwise the window's minutes go to aprestavky and a
                                // break is recorded.
                                if (spracovano.Count == 1)
                                {
                                    StrSmena pres = new StrSmena();

                                    pres.CasOd = cas_od;
                                    pres.CasDo = cas_do;
                                    pres.Delka = (Int16)cas_od.MinutesAfter(cas_do);
                                    str_odprac.Add(pres);


                                    aodprac = (Int16)(aodprac + pres.Delka);
                                }
                                else
                                {
                                    // The break's Delka takes the running aprestavky total, which
                                    // equals this window's length only for the first split row.
                                    aprestavky = (Int16)(aprestavky + (Int16)do_kdy.MinutesAfter(od_kdy));

                                    StrSmena prestavka = new StrSmena();
                                    prestavka.CasOd = do_kdy;
                                    prestavka.CasDo = od_kdy;
                                    prestavka.Delka = aprestavky;
                                    // AddPrestavku returns a new list in which a break touching an
                                    // existing one exactly at an end is merged with it.
                                    str_prestavky = AddPrestavku(str_prestavky, prestavka);
                                    str_prest_s_prer = str_prestavky;
                                }
                            }
                        }
                        else
                        {
                            aodprac = (Int16)(aodprac + (Int16)(Convert.ToInt16(rw[i]["doba_hod"]) * 60));
                            if (rw[i]["doba_min"] != DBNull.Value)
                                aodprac = (Int16)(aodprac + Convert.ToInt16(rw[i]["doba_min"]));
                        }
                    }

                }
            }
            else if (zam.ParametryDochazky.Prestavka.Delka == 0 || zam.ParametryDochazky.Prestavka.Interval == 0)
            {
                // With zero Delka or Interval all work is counted and no breaks are deducted.
                BezPrestavky(ref prestInfo, ref pd, den, ref zam, rw, ref aodprac, ref aprestavky, ref str_odprac, ref str_prestavky);
            }

            // Paths reaching here return str_prest_s_prer, which stays empty unless the "c" loop
            // recorded a break; an Indikace other than "i" or "c" with non-zero settings also ends
            // here with an empty break list and zero totals.
            str_prestavky = str_prest_s_prer;

            return;
        }


        /// <summary>
        /// Odstraní intervaly, které v daném dni nezačínají ani nekončí.
        /// </summary>
        private static List<StrSmena> _odstranNesouvisleZJinychDnu(DateTime den, List<StrSmena> doby)
        {
            // With fewer than two blocks the list is returned as given, unsorted.
            if (doby.Count < 2)
                return doby;

            // Sorting by start lets SpojOdpracSPrestavkami chain intervals, since it only joins
            // one onto intervals seen before it.
            var tem = doby.OrderBy(xx => xx.CasOd).ToList();

            for (int i = 0; i < tem.Count; i++)
            {
                var t = tem[i];

                // A block stays if it starts on den or if its end minus one second falls on den,
                // so a block ending exactly at midnight after den counts; den is compared to
                // dates, so it needs no time part to match.
                if (t.CasOd.Date != den)
                {
                    if (t.CasDo.AddSeconds(-1).Date != den)
                    {
                        tem.RemoveAt(i);
                        i--;
                    }
                }
            }

            return tem;
        }

        private static void KorekcePresZadaneKuVypoctene(ref List<StrSmena> zad_prest, Int16 pres_zadane, ref List<StrSmena> str_prestavky, ref List<StrSmena> str_odprac, List<StrSmena> str_odprac_neuprav, ref Int16 prestavky, ref Int16 odprac)
        {
            // Without entered breaks nothing changes, including str_odprac and odprac.
            if (zad_prest == null)
                return;
            if (zad_prest.Count == 0)
                return;

            // tempOdpracovano holds the entered break minutes, and tempPrest the computed ones.
            short tempOdpracovano = 0;
            foreach (StrSmena sm in zad_prest)
            {
                tempOdpracovano += (Int16)sm.CasOd.MinutesAfter(sm.CasDo);
            }

            short tempPrest = 0;
            foreach (StrSmena sm in str_prestavky)
            {
                tempPrest += (Int16)sm.CasOd.MinutesAfter(sm.CasDo);
            }

            // If entered breaks are at least as long as computed ones, the difference is added to
            // the break total and the unmerged blocks become the worked list. Example: 30 entered,
            // 20 computed gives prestavky += 10.
            if (tempOdpracovano >= tempPrest)
            {
                short rozdil = (Int16)(tempOdpracovano - tempPrest);

                prestavky = (Int16)(prestavky + rozdil);
                str_odprac = str_odprac_neuprav;
            }
            else
            {
                // If computed breaks are longer, the unmerged blocks are shortened from the end by
                // the excess (30 computed, 15 entered trims 15 minutes) and the entered breaks are
                // cleared.
                _upravVykazanyInterval(ref str_odprac, str_odprac_neuprav, (short)(tempPrest - tempOdpracovano));
                zad_prest.Clear();
            }


            // Znovu vypočíst
            odprac = 0;
            // odprac is recomputed as the sum of Delka over whichever list str_odprac now refers
            // to.
            foreach (StrSmena sm in str_odprac)
                odprac += sm.Delka;

            return;
        }

        /// <summary>
        /// Zkrátí vykázané intervaly od konce o zadaný počet minut.
        /// </summary>
        private static void _upravVykazanyInterval(ref List<StrSmena> str_odprac, List<StrSmena> str_odprac_neuprav, short odprac_o_cas_v_prest)
        {
            // str_odprac now refers to str_odprac_neuprav, whose items are replaced starting from
            // the last. Example: blocks of 60 and 20 minutes shortened by 30: the 20-minute one
            // becomes zero length with 10 left, then the 60-minute one ends 10 minutes earlier.
            // Only CasDo changes; Delka keeps its value.
            str_odprac = str_odprac_neuprav;

            short doShortenaskZbyva = odprac_o_cas_v_prest;
            for (int i = str_odprac.Count - 1; i >= 0; i--)
            {
                if (doShortenaskZbyva == 0)
                    break;

                StrSmena smOdp = str_odprac[i];
                var prac = smOdp.CasOd.MinutesAfter(smOdp.CasDo);
                if (prac > doShortenaskZbyva)
                {
                    smOdp.CasDo = smOdp.CasOd.AddMinutes(prac - doShortenaskZbyva);
                    str_odprac[i] = smOdp;
                    
                    doShortenaskZbyva = 0;
                }
                else
                {
                    doShortenaskZbyva -= (short)smOdp.CasOd.MinutesAfter(smOdp.CasDo);
                    smOdp.CasDo = smOdp.CasOd;

                    str_odprac[i] = smOdp;
                }
            }
        }

        private static List<StrSmena> SpojOdpracSPrestavkami(List<StrSmena> doby, List<StrSmena> str_prestavky)
        {
            // With no breaks the blocks are returned unchanged.
            if (str_prestavky == null)
                return doby;
            if (str_prestavky.Count == 0)
                return doby;

            List<StrSmena> temp = new List<StrSmena>();

            for (int i = 0; i < doby.Count; i++)
            {
                // Example: block 06:00–10:00 with a break 10:00–10:30 is extended to 10:30; a
                // following block 10:30–14:00 then attaches to it, giving one interval
                // 06:00–14:00.
                StrSmena prest = _najdiNavazujiciPrest(doby[i].CasDo, str_prestavky);
                StrSmena _doba = new StrSmena();
                _doba.CasOd = doby[i].CasOd;
                _doba.CasDo = doby[i].CasDo;
                // A default CasOd is the not-found result of _najdiNavazujiciPrest.
                if (prest.CasOd != new DateTime())
                {
                    // Navazující přestávka prodlouží interval až do svého konce
                    _doba.CasDo = prest.CasDo;
                }

                // Interval navazující na již zpracovaný se k němu připojí
                bool bylMerz = false;
                for (int c = 0; c < temp.Count; c++)
                {
                    // Joins within 60 seconds and only onto intervals already in temp, so the
                    // input order matters.
                    if (Math.Abs((temp[c].CasDo - _doba.CasOd).TotalSeconds) < 60)
                    {
                        StrSmena sm = temp[c];
                        sm.CasDo = _doba.CasDo;

                        temp[c] = sm;

                        bylMerz = true;

                        break;
                    }
                }
                if (!bylMerz)
                    temp.Add(_doba);
            }
            

            return temp;
        }

        private static List<StrSmena> AddPrestavku(List<StrSmena> prestavky, StrSmena pr)
        {
            // Builds a new list; an empty input yields just pr. Matching uses exact time equality:
            // an entry starting at pr's end is extended back to pr's start, one ending at pr's
            // start is extended to pr's end, and their Delka values are added.
            List<StrSmena> kopiep = new List<StrSmena>();
            if (prestavky.Count == 0)
                kopiep.Add(pr);
            for (int i = 0; i < prestavky.Count; i++)
            {
                StrSmena p;
                p = new StrSmena();
                p.CasOd = prestavky[i].CasOd;
                p.CasDo = prestavky[i].CasDo;
                p.Delka = prestavky[i].Delka;
                if (prestavky[i].CasOd == pr.CasDo)
                {
                    p.CasOd = pr.CasOd;
                    p.Delka += pr.Delka;
                }
                else if (prestavky[i].CasDo == pr.CasOd)
                {
                    p.CasDo = pr.CasDo;
                    p.Delka += pr.Delka;
                }
                else
                    kopiep.Add(pr);

                kopiep.Add(p);
            }

            return kopiep;
        }

        /// <summary>
        /// Vrací přestávku, která začíná v daném čase.
        /// </summary>
        private static StrSmena _najdiNavazujiciPrest(DateTime cas, List<StrSmena> str_prestavky)
        {
            // Returns the first break starting within 60 seconds of cas, or a new StrSmena whose
            // default CasOd callers test for.
            StrSmena str;
            str = new StrSmena();

            for (int i = 0; i < str_prestavky.Count; i++)
            {
                // Časy se mohou lišit o sekundy, proto se porovnává s tolerancí
                if (Math.Abs((str_prestavky[i].CasOd - cas).TotalSeconds) < 60)
                {
                    return str_prestavky[i];
                }
            }

            return str;
        }

        private static StrSmena _najdi_predch_zadanou_prest(StrSmena[] copie, DateTime cas_od)
        {
            // Returns the first entry whose end lies within 60 seconds of cas_od, with Delka set
            // to its span; otherwise a new StrSmena with default times.
            StrSmena smx;
            smx = new StrSmena();

            for (int i = 0; i < copie.Length; i++)
            {
                if (Math.Abs((copie[i].CasDo - cas_od).TotalSeconds) < 60)
                {
                    smx = copie[i];
                    smx.Delka = (Int16)copie[i].CasOd.MinutesAfter(copie[i].CasDo);
                    return smx;
                }
            }
            return smx;
        }

        /// <summary>
        /// Rozdělí úsek směny na intervaly práce a přestávek
        /// sm - úsek směny, 
        /// parPrest - parametry přestávek, 
        /// prestavky - minuty přestávek, 
        /// smeny_orez - intervaly práce mezi přestávkami,
        /// pres - vypočtené přestávky
        /// </summary>
        public static void ZMinutPraceAPrest(ref DataTable prestInfo, ref StrZam zam, DateTime den, StrSmena sm, ref StrParamPrestavky parPrest,
            ref Int16 odprac, ref Int16 prestavky, ref List<StrSmena> smeny_orez, ref List<StrSmena> zad_prest,
            out List<StrSmena> pres, ref long odpoledni, ref long nocni)
        {

            // Reads the carried zbyv from prestInfo; konecPredchoziPrestavky always comes back as
            // the default value.
            DateTime konecPredchoziPrestavky = new DateTime();
            Int16 zbyv = 0;
            GetPrestInfo(ref prestInfo, ref konecPredchoziPrestavky, ref zbyv);

            DateTime dataPres = new DateTime();
            pres = new List<StrSmena>();

            
            // delka is the minutes left to distribute; the loop alternates a work piece of up to
            // Interval minutes with a break of up to Delka minutes until it reaches zero.
            Int16 delka = (Int16)sm.CasOd.MinutesAfter(sm.CasDo);

            Int16 odpr = 0;
            Int16 prestav = 0;

            Int16 del_prest = 0;

            short smX = 0;

            Int16 zbyv_prest = 0;

            DateTime sm_od = sm.CasOd;
            DateTime sm_do = sm.CasDo;

            // A negative carry is break time still owed: its absolute value opens the segment as a
            // break. Example: zbyv -10 on 12:00–15:00 gives a break 12:00–12:10 and 170 minutes
            // left.
            if (zbyv < 0)
            {
                // Zbytek přestávky z předchozího úseku se vloží na začátek směny
                short zbyv2 = 0;
                zbyv2 = System.Math.Abs(zbyv);

                StrSmena sm1 = new StrSmena();
                sm1.CasOd = sm.CasOd.AddMinutes(0);
                sm1.CasDo = sm.CasOd.AddMinutes(zbyv2);
                pres.Add(sm1);
                dataPres = sm1.CasDo;

                sm_od = sm1.CasDo;
                prestav += zbyv2;
                del_prest += zbyv2;
                delka = (Int16)dataPres.MinutesAfter(sm.CasDo);
            }

            do
            {
                Int16 kolik = 0;

                // When PrestavkuNaKonciSmenyDisable(den) holds and the rest fits in one Interval
                // plus Delka, the remainder becomes one work piece up to sm.CasDo with no break;
                // kolik stays 0, so it adds nothing to odpr.
                if (ParametryDochazky.PrestavkuNaKonciSmenyDisable(den) && (parPrest.Interval + parPrest.Delka) >= delka)
                {
                    zbyv = 0;
                    delka = 0;
                    sm_do = sm.CasDo;
                }
                else
                {
                    // A rest shorter than Interval is all work; otherwise the piece is Interval
                    // minus any positive carry, and the carry is used up.
                    if (parPrest.Interval > delka)
                    {
                        kolik = delka;
                        sm_do = sm_od.AddMinutes(delka);
                    }
                    else
                    {
                        kolik = (Int16)(parPrest.Interval - zbyv);
                        sm_do = sm_od.AddMinutes(kolik);


                        zbyv = 0;
                    }
                }

                StrSmena sm2 = new StrSmena();

                sm2.CasOd = sm_od;
                sm2.CasDo = sm_do;
                Int32 sSmnx = 0;
                // _zIntervaluZjistiSmeny fills the piece's Odpoledni and Nocni and returns minutes
                // in sSmnx; summed in smX they become the returned work total.
                Dochazka._zIntervaluZjistiSmeny(ref zam, den, ref sm2, ref sSmnx);

                odpoledni = odpoledni + sm2.Odpoledni;
                nocni = nocni + sm2.Nocni;

                smX += (Int16)sSmnx;

                smeny_orez.Add(sm2);


                del_prest += kolik;
                delka -= kolik;

                odpr += kolik;


                // The break is Delka or the remainder if shorter; when it consumes the rest,
                // zbyv_prest = kolik - Delka is zero or negative, the break minutes not taken.
                if (delka > 0)
                {
                    kolik = 0;
                    if (parPrest.Delka > delka)
                    {
                        kolik = delka;
                    }
                    else
                    {
                        kolik = parPrest.Delka;
                    }


                    StrSmena sm3 = new StrSmena();
                    sm3.CasOd = sm_do.AddMinutes(0);
                    sm3.CasDo = sm3.CasOd.AddMinutes(kolik);

                    pres.Add(sm3);
                    dataPres = sm3.CasDo;

                    sm_od = sm3.CasDo;


                    prestav += kolik;
                    delka -= kolik;

                    del_prest += kolik;

                    if (delka == 0)
                    {
                        zbyv_prest = (short)(kolik - parPrest.Delka);
                    }
                }
            }
            while (delka > 0);


            odprac = odpr;
            prestavky = prestav;


            // odpr is overwritten: the work result is smX from _zIntervaluZjistiSmeny, while
            // prestavky is the sum of the break pieces.
            odprac = smX;

            // Example with Interval 240, Delka 30 and 08:00–16:30 (510 min): work 08:00–12:00,
            // break 12:00–12:30, work 12:30–16:30; zb_min is 240, the minutes after the last break
            // end, plus zbyv_prest 0.
            Int16 zb_min = 0;
            if (dataPres != new DateTime())
                zb_min = (Int16)dataPres.MinutesAfter(sm.CasDo);
            else
                zb_min = (Int16)sm.CasOd.MinutesAfter(sm.CasDo);
            // A truncated final break makes zbyv_prest negative and lowers the stored value.
            zb_min += zbyv_prest;

            // Pamatuje si, přes kolik minut mi opravdu přestávka přesáhla
            SetPrestInfo(ref prestInfo, dataPres, zb_min);

            return;
        }


        public static void SetPrestInfo(ref DataTable prestInfo, DateTime konecPrest, Int16 zbyv)
        {
            // Row 0 is created if missing and both columns are overwritten.
            if (prestInfo.Rows.Count == 0)
            {
                prestInfo.Rows.Add();
            }

            prestInfo.Rows[0]["konec_prest"] = konecPrest;
            prestInfo.Rows[0]["zbyv"] = zbyv;
        }

        public static void ResetPrestInfo(ref DataTable prestInfo)
        {
            // Clears all rows, then adds a fresh row with zbyv 0 and konec_prest left null, so
            // GetPrestInfo afterwards reads 0.
            prestInfo.Clear();

            if (prestInfo.Rows.Count == 0)
            {
                prestInfo.Rows.Add();
            }

            prestInfo.Rows[0]["zbyv"] = 0;
        }

        public static void GetPrestInfo(ref DataTable prestInfo, ref DateTime konecPrest, ref Int16 zbyv)
        {
            // Only zbyv is read back; konecPrest is the default DateTime in every case, and an
            // empty table gives zbyv 0.
            konecPrest = new DateTime();
            zbyv = 0;

            if (prestInfo.Rows.Count > 0)
            {
                konecPrest = new DateTime();
                zbyv = Convert.ToInt16(prestInfo.Rows[0]["zbyv"]);
            }
            else
            {
                konecPrest = new DateTime();
                zbyv = 0;
            }
        }

        public static DataTable CreatePrestInfoTable()
        {
            // Starts empty; SetPrestInfo or ResetPrestInfo add the row the other methods use.
            DataTable dt = new DataTable()
            {
                Columns = 
                {
                    { "konec_prest", typeof (DateTime) },
                    { "zbyv", typeof (Int16) }
                }
            };
            return dt;
        }

        public static void OdpracDobaPriplatky(ref StrZam zam, DateTime den, ref List<StrSmena> str_odprac, ref StrSmena strSm)
        {
            // For each worked interval the od/_do pair from PrunikCasovychIntervalu against strSm
            // is scored by _zIntervaluZjistiSmeny, skipping pairs where od is not before _do;
            // minutes and premiums are added onto strSm's existing values, not reset.
            DateTime od = new DateTime();
            DateTime _do = new DateTime();


            foreach (StrSmena sm in str_odprac)
            {
                AlriDor.Funkce.F_DateTime.PrunikCasovychIntervalu(sm.CasOd, sm.CasDo, strSm.CasOd, strSm.CasDo, out od, out _do);

                if (od >= _do)
                    continue;

                StrSmena sms = new StrSmena();
                sms.CasOd = od;
                sms.CasDo = _do;

                Int32 typ_d = 0;
                Dochazka._zIntervaluZjistiSmeny(ref zam, den, ref sms, ref typ_d);

                strSm.Delka += (Int16)typ_d;
                strSm.Nocni += sms.Nocni;
                strSm.Odpoledni += sms.Odpoledni;
            }

            return;
        }

        public static void Priplatky(ref StrZam zam, DateTime den, ref StrSmena str_vychozi, ref TimeRange odecist, string co)
        {

            // Intersects the record's span with odecist through Itenso's TimePeriodIntersector and
            // writes the overlap into only the field chosen by co ("R", "O" or "N"); all three are
            // zeroed first, so any other co leaves them 0.
            TimePeriodCollection enCol = new TimePeriodCollection();
            var enTR = new TimeRange() { Start = str_vychozi.CasOd, End = str_vychozi.CasDo };
            enCol.Add(enTR);
            enCol.Add(odecist);
            str_vychozi.Nocni = 0;
            str_vychozi.Odpoledni = 0;
            str_vychozi.Ranni = 0;

            TimePeriodIntersector<TimeRange> intersector = new TimePeriodIntersector<TimeRange>();
            var props = intersector.IntersectPeriods(enCol, true);

            // Minutes are Hours * 60 + Minutes of the result's Duration, so whole days and seconds
            // are dropped. Example: 13:00–15:00 against 14:00–22:00 with "O" gives Odpoledni 60.
            if (props != null && props.Count > 0)
            {
                // Vyberu intervaly / Extracts an interval
                if (co == "R")
                    str_vychozi.Ranni = (Int16)(props.Duration.Hours * 60 + props.Duration.Minutes);
                else if (co == "O")
                    str_vychozi.Odpoledni = (Int16)(props.Duration.Hours * 60 + props.Duration.Minutes);
                else if (co == "N")
                    str_vychozi.Nocni = (Int16)(props.Duration.Hours * 60 + props.Duration.Minutes);
            }

            return;

        }
    }
}
