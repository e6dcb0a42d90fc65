/*
 * Loads raw clock passages from the database, pairs them into raw intervals, turns an absence
 * request into stored passage records, and builds merged interval lists for one shift day.
 * GetRawData fills the shared _ist_casy list, adds an optional tested passage, runs the validation
 * adjustment, closes an open final arrival, and then pairs starts with ends. ZapisD4 first calls
 * IntervalZadosti to get the request's start and end, deletes existing records in that span, and
 * inserts start-code and departure-code passages. For full-day requests it then triggers
 * recalculation. The departure-code set _kodyOdchodu decides which passages count as ends
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using static AlriDor.Data.SqlPrikaz;
using static AlriDor.Data.GetNullOrData;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        /// <summary>
        /// Reads each row of the query into a Str_Dch_Casy, with columns 0 to 11 in fixed order,
        /// and appends it to ast_casy. With co "" every row is kept, and "DP" is returned when the
        /// first row carries a departure code. With "PP", reading stops at once if the first row is
        /// a departure, and otherwise ends after the first non-departure row, which is added once.
        /// Leading departures after the first row are also kept. Any other co keeps every row and
        /// returns an empty string.
        /// </summary>
        string _nacistPruchody(string co, string sql, Data.ParametryPrikazu par, ref List<Dch_Casy.Str_Dch_Casy> ast_casy)
        {
            string znacka = string.Empty;

            // Row counter, used only to recognise the first row.
            int n = 0;
            try
            {
                using (var dr = ExecuteReader(sql, par))
                {
                    while (dr.Read())
                    {
                        n++;
                        var casy = new Dch_Casy.Str_Dch_Casy();
                        casy.Kod = AlriDor.Data.GetNullOrData.GetInt16(dr, 0, 0);
                        casy.Prac_str = AlriDor.Data.GetNullOrData.GetString(dr, 1);
                        casy.Cas = AlriDor.Data.GetNullOrData.GetDateTimeFromString15(dr, 2);
                        string doba = AlriDor.Data.GetNullOrData.GetString(dr, 3);
                        // An empty duration becomes null, and null Doba is what marks a passage as
                        // a point in time for _uprava_db_pruchodu and _parovani_prichod_odchod.
                        casy.Doba = doba == string.Empty ? null : doba;
                        casy.Castka = AlriDor.Data.GetNullOrData.GetDecimal(dr, 4);
                        casy.C_pole1 = AlriDor.Data.GetNullOrData.GetString(dr, 5);
                        casy.C_pole2 = AlriDor.Data.GetNullOrData.GetString(dr, 6);
                        casy.N_pole1 = AlriDor.Data.GetNullOrData.GetInt32(dr, 7, 0);
                        casy.Operace = AlriDor.Data.GetNullOrData.GetString(dr, 8);
                        casy.IdPozadavku = AlriDor.Data.GetNullOrData.GetInt32(dr, 9);
                        casy.Poznamka = AlriDor.Data.GetNullOrData.GetString(dr, 10);
                        casy.Id = AlriDor.Data.GetNullOrData.GetInt32(dr, 11, 0);

                        if (co == "") //test předchozího dne na přechod přes půlnoc
                        {
                            if (n == 1)
                            {
                                if (_kodyOdchodu.Contains(casy.Kod))
                                    znacka = "DP";
                            }
                        }
                        else if (co == "PP")
                        {
                            if (n == 1 && _kodyOdchodu.Contains(casy.Kod))
                                break;
                            else if (!_kodyOdchodu.Contains(casy.Kod))
                            {
                                ast_casy.Add(casy);
                                break;
                            }
                        }
                        ast_casy.Add(casy);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace; the reader has already been disposed by
                // the using block.
                throw;
            }

            return znacka;
        }

        /// <summary>
        /// Among passages with null Doba, ordered by time, checks whether the latest one carries a
        /// departure code. If it does not, a departure dated 1 January 2100 is appended so that the
        /// last arrival still gets a partner in pairing. For example, a lone 08:00 arrival becomes
        /// the interval 08:00 to 2100-01-01.
        /// </summary>
        void _uprava_db_pruchodu(ref List<Dch_Casy.Str_Dch_Casy> ast_casy)
        {
            var ends = from aa in ast_casy
                       where aa.Doba == null
                       orderby aa.Cas
                       select aa;
            // On an empty selection nothing is appended.
            if (ends.Count() > 0)
            {
                int kod_konec = ends.Last().Kod;
                if (!_kodyOdchodu.Contains(kod_konec))
                    ast_casy.Add(new Dch_Casy.Str_Dch_Casy { Kod = Globals.DchKody.KodOdchod, Cas = new DateTime(2100, 1, 1) });
            }
        }

        /// <summary>
        /// Replaces _ist_casy with fresh data. The tested passage is added before validation and
        /// before the closing departure, so it takes part in both steps and in pairing.
        /// </summary>
        public List<IntervalyHrubeD4> GetRawData(DateTime ad_od, DateTime ad_do)
        {
            _ist_casy = _db_pruchody(ad_od, ad_do);

            if (TestovanyPruchod.HasValue)
                _ist_casy.Add(TestovanyPruchod.Value);
            _upravaProValidaci();

            _uprava_db_pruchodu(ref _ist_casy);

            return this._parovani_prichod_odchod(_ist_casy);
        }

        /// <summary>
        /// Builds the working-day and holiday calendar, either from the explicit day list or from
        /// the date range. Days whose start-end interval has zero length but which have a positive
        /// Delka and Zacatek get a single Rozpis entry. zpusob "a" gives the first half of the last
        /// day, and "d" gives the second half of the first day. Any other value gives the full
        /// span, extended by the break length when the code generates breaks.
        /// </summary>
        public StrPracdnySvatky IntervalZadosti(int kod, DateTime adOd, DateTime adDo, List<DateTime> dny, string zpusob, out DateTime start, out DateTime konec)
        {
            // A default end date turns the request into a single day.
            if (adDo == new DateTime()) adDo = adOd;
            // Both outputs stay at the default DateTime when no day qualifies, and ZapisD4 checks
            // for exactly that.
            start = new DateTime();
            konec = new DateTime();
            PracdnySvatky pracdny_svatky = null;
            if (dny?.Count > 0)
            {
                pracdny_svatky = new PracdnySvatky(OsCislo, CisloPom, dny);
            }
            else
            {
                pracdny_svatky = new PracdnySvatky(OsCislo, CisloPom, adOd, adDo);
            }
            StrPracdnySvatky prac_svat = pracdny_svatky.Get();
            for (int a = 0; a < prac_svat.Ddny.Count; a++)
            {
                var den = prac_svat.Ddny[a];
                if(den.PocatekKonec.Interval.Duration.TotalMinutes == 0 && den.Delka > 0)
                {
                    if (den.Zacatek > 0)
                    {
                        den.Rozpis = new List<RozpadSmeny>();
                        // Example: Zacatek 360 and Delka 8 give a closed interval from 06:00 to
                        // 14:00 on that day.
                        TimeInterval interval = new TimeInterval(den.Datum.AddMinutes((double)den.Zacatek), den.Datum.AddMinutes((double)den.Zacatek).AddHours((double)den.Delka), IntervalEdge.Closed, IntervalEdge.Closed, true, false);
                        den.Rozpis.Add(new RozpadSmeny { Interval = interval, Svatek = den.Svatek });
                        prac_svat.Ddny[a] = den;
                    }
                }
            }

            if (zpusob == "a")
            {
                start = prac_svat.Ddny[0].PocatekKonec.Interval.Start;
                var soucetMinut = prac_svat.Ddny[prac_svat.Ddny.Count - 1].PocatekKonec.Interval.Duration;
                int pul_soucetminut = (int)soucetMinut.TotalMinutes;
                // Half of the last day's duration is added to its start, with the result
                // truncated. For 06:00–14:00 that is 480 min, so konec is 10:00; for 465 min,
                // 232.5 truncates to 232.
                konec = prac_svat.Ddny[prac_svat.Ddny.Count - 1].PocatekKonec.Interval.Start.AddMinutes((int)Math.Truncate(pul_soucetminut / (decimal)2));
            }
            else if (zpusob == "d")
            {
                var soucetMinut = prac_svat.Ddny[0].PocatekKonec.Interval.Duration;
                int pul_soucetminut = (int)soucetMinut.TotalMinutes;
                // The mirror of "a": for a first day of 06:00–14:00, start becomes 10:00 and konec
                // is the end of the last day.
                start = prac_svat.Ddny[0].PocatekKonec.Interval.Start.AddMinutes((int)Math.Truncate(pul_soucetminut / (decimal)2));
                konec = prac_svat.Ddny[prac_svat.Ddny.Count - 1].PocatekKonec.Interval.End;
            }
            else
            {
                // A code missing from DchKody counts as generating no breaks and as not being an
                // absence.
                bool prestavky = DchKody.Find(aa => aa.Vyr_kod == kod)?.GenPrest ?? false;
                bool isAbsence = DchKody.Find(aa => aa.Vyr_kod == kod)?.IsAbsence ?? false;

                int delkaPrestavky = 0;
                if (prestavky)
                {
                    // Break length in minutes, or 0 when PrestavkySettings is null.
                    delkaPrestavky = (int)(PrestavkySettings?.Delka).GetValueOrDefault().TotalMinutes;
                }

                if ((dny == null) || (dny.Count() == 0))
                {
                    start = prac_svat.Ddny[0].PocatekKonec.Interval.Start;
                    konec = prac_svat.Ddny[prac_svat.Ddny.Count - 1].PocatekKonec.Interval.End.AddMinutes((int?)delkaPrestavky ?? 0);
                }
                else
                {
                    // Each qualifying day overwrites start and konec, so the last listed day with
                    // a positive shift length decides both values. Holidays are skipped only for
                    // absence codes.
                    foreach (DateTime dat in dny)
                    {
                        StrDelkySmen rsmeny = PracdnySvatky.ZjistiSmenuPodleData(ref prac_svat, dat);
                        if (rsmeny?.Svatek == true && isAbsence)
                            continue;

                        if (rsmeny?.Delka > 0)
                        {
                            start = rsmeny.PocatekKonec.Interval.Start;
                            konec = rsmeny.PocatekKonec.Interval.End.AddMinutes((int?)delkaPrestavky ?? 0);
                        }
                    }
                }
            }
            // The calendar is returned so ZapisD4 can look up each day's shift again.
            return prac_svat;
        }

        public void ZapisD4(Pozadavky.Str_pozadavek poz, int kod, List<DateTime> dny)
        {
            // datum_od and datum_do are read with .Value, so a request without them throws here.
            StrPracdnySvatky prac_svat = IntervalZadosti(kod, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_do.Value, dny, poz.TeloPozadavku.pul_den, out DateTime od_cas, out DateTime do_cas);

            // Nothing is deleted or written unless both times were found.
            if (od_cas > new DateTime() && do_cas > new DateTime())
            {
                //mazat nově zadanou absenci
                Dch_Casy.DbDeleteHO(OsCislo, CisloPom, od_cas, do_cas, null);

                // One record is reused for every insert, and Kod, Cas and Prac_str are overwritten
                // before each DbInsert.
                Dch_Casy.Str_Dch_Casy novy = new Dch_Casy.Str_Dch_Casy();
                novy.Os_cislo = poz.Hlavicka.os_cislo;
                novy.Cislo_pom = poz.Hlavicka.cislo_pom.Value;
                novy.Operace = "w";
                novy.IdPozadavku = poz.Hlavicka.id_poz;

                DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(novy.Os_cislo, novy.Cislo_pom, novy.Cas, ref novy.C_pole1, ref novy.C_pole2);

                // A first half-day is stored as the request code at the shift start plus a
                // departure at the midpoint computed by IntervalZadosti.
                if (poz.TeloPozadavku.pul_den == "a")
                {
                    novy.Kod = kod;
                    novy.Cas = od_cas;
                    novy.Prac_str = Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, (short)poz.Hlavicka.cislo_pom, AlriDor.Extensions.DateTimeExtensions.PrvniDen(novy.Cas.Date));
                    novy = new PruchodUpravaD4(novy).Uprava();
                    Dch_Casy.DbInsert(novy, true, true);

                    novy.Kod = Globals.DchKody.KodOdchod;
                    novy.Cas = do_cas;
                    novy = new PruchodUpravaD4(novy).Uprava();
                    Dch_Casy.DbInsert(novy, true, true);
                }
                else if (poz.TeloPozadavku.pul_den == "d")
                {
                    // With floating second half-days, only the computed departure time is saved as
                    // a workflow value in the format "yyyy-MM-dd HHmmss". No passages are inserted
                    // and the recalculation below is skipped.
                    if (ParametryDochazky.DRUHY_PULDEN_FLOATING)
                    {
                        workfl_hodnoty.Save(poz.Hlavicka.id_poz, Pozadavekabsence.KeyFloatingPuldenPredZapis, do_cas.ToString("yyyy-MM-dd HHmmss"));
                        return;
                    }
                    novy.Kod = kod;
                    novy.Cas = od_cas;
                    novy = new PruchodUpravaD4(novy).Uprava();
                    novy.Prac_str = Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, (short)poz.Hlavicka.cislo_pom, AlriDor.Extensions.DateTimeExtensions.PrvniDen(novy.Cas.Date));                    
                    Dch_Casy.DbInsert(novy, true, true);

                    novy.Kod = Globals.DchKody.KodOdchod;
                    novy.Cas = do_cas;
                    Dch_Casy.DbInsert(novy, true, true);

                }
                else
                {
                    bool prestavky = _dch_kody.Find(aa => aa.Vyr_kod == kod)?.GenPrest ?? false;
                    bool isAbsence = _dch_kody.Find(aa => aa.Vyr_kod == kod)?.IsAbsence ?? false;

                    int delkaPrestavky = 0;
                    int mezidobi = 0;
                    if (prestavky)
                    {
                        delkaPrestavky = (int)(PrestavkySettings?.Delka).GetValueOrDefault().TotalMinutes;
                        // mezidobi is the break interval setting in minutes, used below as the
                        // shift length a day must exceed before the break is added.
                        mezidobi = (int)(PrestavkySettings?.Interval).GetValueOrDefault().TotalMinutes;
                    }

                    // Without a day list, one pair covers the whole span, and do_cas already
                    // includes the break. An empty but non-null list takes the loop branch and
                    // inserts nothing.
                    if (dny == null)
                    {
                        novy.Kod = kod;
                        novy.Cas = od_cas;
                        novy.Prac_str = Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, (short)poz.Hlavicka.cislo_pom, AlriDor.Extensions.DateTimeExtensions.PrvniDen(novy.Cas.Date));
                        novy = new PruchodUpravaD4(novy).Uprava();
                        Dch_Casy.DbInsert(novy, true, true);

                        novy.Kod = Globals.DchKody.KodOdchod;
                        novy.Cas = do_cas;
                        novy = new PruchodUpravaD4(novy).Uprava();                        
                        Dch_Casy.DbInsert(novy, true, true);
                    }
                    else
                    {
                        // Each listed day with a positive shift length, apart from holidays for
                        // absence codes, gets its own start and departure pair taken from that
                        // day's shift.
                        foreach (DateTime dat in dny)
                        {
                            StrDelkySmen rsmeny = PracdnySvatky.ZjistiSmenuPodleData(ref prac_svat, dat);
                            if (rsmeny?.Svatek == true && isAbsence)
                                continue;

                            if (rsmeny?.Delka > 0)
                            {
                                novy.Kod = kod;
                                novy.Cas = rsmeny.PocatekKonec.Interval.Start;
                                novy.Prac_str = Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, (short)poz.Hlavicka.cislo_pom, AlriDor.Extensions.DateTimeExtensions.PrvniDen(novy.Cas.Date));
                                novy = new PruchodUpravaD4(novy).Uprava();
                                Dch_Casy.DbInsert(novy, true, true);

                                novy.Kod = Globals.DchKody.KodOdchod;
                                // Delka is in hours, so here it becomes minutes. Example: Delka 8
                                // gives 480, and with mezidobi 360 and a 30 min break, 480 > 390,
                                // so the departure moves 30 min past the shift end. Delka 6 gives
                                // 360, which is not above 390, so the shift end is kept.
                                var delkaDny = rsmeny.Delka * 60;
                                if (delkaDny > (mezidobi + delkaPrestavky))
                                    novy.Cas = rsmeny.PocatekKonec.Interval.End.AddMinutes((int)delkaPrestavky);
                                else
                                    novy.Cas = rsmeny.PocatekKonec.Interval.End;

                                novy = new PruchodUpravaD4(novy).Uprava();
                                Dch_Casy.DbInsert(novy, true, true);
                            }
                        }
                    }
                    // Recalculation and summary tables run only for full-day requests, not for the
                    // "a" and "d" branches.
                    Dch_Casy.ZmenaVCase(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), poz.TeloPozadavku.datum_od.Value.PrvniDen(), true);
                    // The month for the summary tables comes from the time of the last record
                    // written.
                    new DochazkaD4(novy.Os_cislo, novy.Cislo_pom, novy.Cas.Date.PrvniDen()).SaveDchSumacniTabulky();
                }
            }

        }

        /// <summary>
        /// Starts are point passages without a departure code, while ends are all point passages
        /// whatever their code. Each start is therefore paired with the next passage after it.
        /// Example: arrival X at 08:00, arrival Y at 12:00 and a departure at 16:00 give
        /// 08:00–12:00 ending with code Y, then 12:00–16:00.
        /// </summary>
        List<IntervalyHrubeD4> _parovani_prichod_odchod(List<Dch_Casy.Str_Dch_Casy> lst_casy)
        {
            List<IntervalyHrubeD4> new_parovani = new List<IntervalyHrubeD4>();
            var starty = from aa in lst_casy
                         where !_kodyOdchodu.Contains(aa.Kod) && aa.Doba == null
                         orderby aa.Cas
                         select aa;
            var ends = from aa in lst_casy
                       where aa.Doba == null
                       orderby aa.Cas
                       select aa;

            // The queries are deferred and run when AddRange enumerates them. The "next later
            // passage" lookup is evaluated separately for CasDo, CasDoId and KodKonec.
            var parovani = starty.Select(start => new IntervalyHrubeD4
            {
                KodStart = start.Kod,
                CasOd = _upravaCasu(start.Cas)
            , CasDo = _upravaCasu(ends?.Where(end => end.Cas > start.Cas).FirstOrDefault().Cas)
            , CasOdId = (int)start.Id
            , CasDoId = (int?)ends?.Where(end => end.Cas > start.Cas).FirstOrDefault().Id
            , KodKonec = ends?.Where(end => end.Cas > start.Cas).FirstOrDefault().Kod
            , PracStr = start.Prac_str
            , Castka = start.Castka
            , CPole1 = start.C_pole1
            , CPole2 = start.C_pole2
            , NPole1 = start.N_pole1
            , Operace = start.Operace
            , IdPozadavku = start.IdPozadavku
            , TypZaznamu = ParDoch.IsKodNV(start.Kod) ? TypDchZaznamu.NadVymerPraceVne
                            : ParDoch.IsKodAbs(start.Kod) ? TypDchZaznamu.Absence
                            : ParDoch.IsKodPrac(start.Kod) ? TypDchZaznamu.Pracovni
                            : ParDoch.IsKodPohot(start.Kod) ? TypDchZaznamu.Pohotovost
                            : TypDchZaznamu.Nedefinovany
            }
            );
            if (parovani != null)
                new_parovani.AddRange(parovani);

            return new_parovani;
        }

        /// <summary>
        /// Rounds 23:59:59 up to midnight of the next day and cuts any other seconds down to the
        /// whole minute. Example: 23:59:59 becomes 00:00:00 the next day, and 08:15:42 becomes
        /// 08:15:00. Null passes through.
        /// </summary>
        DateTime? _upravaCasu(DateTime? cas)
        {
            if (!cas.HasValue)
                return cas;

            if (cas.Value.Hour == 23 && cas.Value.Minute == 59 && cas.Value.Second == 59)
                cas = cas.Value.AddSeconds(1);

            if (cas.Value.Second > 0)
                cas = cas.Value.AddSeconds(cas.Value.Second * -1);

            return cas;
        }

        /// <summary>
        /// Collects the breaks of every interval belonging to the given shift day into one period
        /// collection.
        /// </summary>
        TimePeriodCollection _prestavkyProden(DateTime adDen)
        {
            var prestavky = IntervalySPrestavkama.Where(aa => aa.DenPrislSmeny == adDen).ToList();
            var vysledek = new TimePeriodCollection();
            vysledek.AddAll(prestavky.Select(aa => aa.Prestavky));
            return vysledek;
        }

        /// <summary>
        /// Turns each break-free piece of the day's intervals into a PruchodD4 with short and full
        /// code names. The pieces are then sorted by start, and touching pieces with equal start
        /// and end codes are merged. When asked, breaks are added as separate entries and
        /// everything is sorted again.
        /// </summary>
        List<PruchodD4> _cistelIntervaly(DateTime adDen, bool pridat_prestavky)
        {
            var vstup = new List<PruchodD4>();

            var casy = Data.Where(aa => aa.DenPrislSmeny == adDen).ToList();

            foreach (var den in casy)
            {
                foreach (var prestavka in den.BezPrestavekIntervaly)
                {
                    var novy = new PruchodD4();
                    novy.KodStart = den.KodStart;
                    novy.KodStartNazev = DchKody.Where(aa => aa.Vyr_kod == novy.KodStart).Select(aa => aa.Zkratka).FirstOrDefault();
                    // An unknown code gets a null short name but an empty full name.
                    novy.KodStartCelyNazev = DchKody.Where(aa => aa.Vyr_kod == novy.KodStart).Select(aa => aa.Nazev).FirstOrDefault() ?? "";
                    novy.KodKonec = den.KodKonec;
                    novy.KodKonecNazev = DchKody.Where(aa => aa.Vyr_kod == novy.KodKonec).Select(aa => aa.Zkratka).FirstOrDefault();
                    novy.KodKonecCelyNazev = DchKody.Where(aa => aa.Vyr_kod == novy.KodKonec).Select(aa => aa.Nazev).FirstOrDefault() ?? "";
                    novy.Start = new DateTime?(prestavka.Start);
                    novy.End = new DateTime?(prestavka.End);
                    vstup.Add(novy);
                }
            }

            var vystup = new List<PruchodD4>();

            vstup = vstup.OrderBy(aa => aa.Start).ToList();

            for (int a = 0; a < vstup.Count; a++)
            {
                if (a == 0)
                    vystup.Add(vstup[a]);
                else
                {
                    // A piece merges only with the last output entry, so chains such as
                    // 08:00–10:00, 10:00–11:00 and 11:00–12:00 with the same codes collapse into
                    // 08:00–12:00.
                    if (vystup[vystup.Count - 1].KodStart == vstup[a].KodStart && vystup[vystup.Count - 1].KodKonec == vstup[a].KodKonec && vystup[vystup.Count - 1].End == vstup[a].Start)
                        vystup[vystup.Count - 1].End = vstup[a].End;
                    else
                        vystup.Add(vstup[a]);
                }
            }

            // Breaks are added after merging, so they never join work pieces. They use code 0 as
            // start and code 2 as end, with fixed labels.
            if (pridat_prestavky)
            {
                foreach (var den in casy)
                {
                    foreach (var prestavka in den.PrestavkyIntervaly)
                    {
                        var novy = new PruchodD4();
                        novy.KodStart = 0;
                        novy.KodStartNazev = "Přs";
                        novy.KodStartCelyNazev = "Přestávka";
                        novy.KodKonec = 2;
                        novy.KodKonecNazev = "";
                        novy.KodKonecCelyNazev = "Konec";
                        novy.Start = new DateTime?(prestavka.Start);
                        novy.End = new DateTime?(prestavka.End);
                        vystup.Add(novy);
                    }
                }
            }

            // The final sort places each break between the work pieces around it.
            vystup = vystup.OrderBy(aa => aa.Start).ToList();
            return vystup;
        }
    }
}
