/*
 * Builds one employee's raw attendance intervals for a period from stored attendance rows, and
 * works out the start and end of a request over a schedule of working days. GetRawData is the
 * entry point: _db_pruchody loads the rows into the shared _ist_casy list, with help from
 * _nacistPruchody for the main query and a one-month look-back. _uprava_db_pruchodu then closes an
 * open last arrival, and the pairing and break-generation steps turn the rows into intervals.
 * IntervalZadosti stands apart: it reads the shift calendar from PracdnySvatky and returns it
 * together with the computed start and end.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace AlriDor.Dochazka.D4 {
    /// <summary>
    /// Třída pro docházku
    /// </summary>
    public partial class DochazkaD4 : IDochazkaD4 {

        /// <summary>
        /// Ignores its ad_od and ad_do arguments and uses the _od and _do fields instead. The table
        /// or view names are chosen for a window that begins one month before _od, so that the
        /// look-back and the main query read the same sources.
        /// </summary>
        private List<Dch_Casy.Str_Dch_Casy> _db_pruchody (DateTime ad_od, DateTime ad_do) {
            DateTime pret_do = _od.Date;
            DateTime ted_od = _do.Date.PosledniMinuta();
            // pret_od is exactly one month before the period start, for example the 10th of the
            // previous month when _od falls on the 10th, and it bounds the look-back query.
            DateTime pret_od = pret_do.AddMonths(-1);
            string dch_casy = FunkceD4.DchCasyTableOrView(pret_od, ted_od);
            string pruchody = FunkceD4.HrPruchodyTableOrView(pret_od, ted_od);
            List<Dch_Casy.Str_Dch_Casy> res = new List<Dch_Casy.Str_Dch_Casy>();
            // Main query: all non-deleted rows (status not 'D') of this employee and employment in
            // [pret_do, ted_od], oldest first. The left join fills datum_cas only when the linked
            // hr_pruchody row falls in the same window.
            string sql = @"select d1.kod, d1.prac_str, d1.cas, d1.doba, d1.castka, d1.c_pole1, d1.c_pole2, d1.n_pole1, d1.operace, d1.id_poz, d1.poznamka, d1.id, d1.prestavka_rucni, d1.ext_terminal, d1.hr_pruchody_id, h1.datum_cas " +
                           "from " + dch_casy + @" d1 " + DbPlatforma.NoLockUse + @" " +
                           "left outer join " + pruchody + @" h1 on h1.id=d1.hr_pruchody_id and h1.os_cislo=d1.os_cislo and h1.cislo_pom=d1.cislo_pom and h1.datum_cas >= @cas_od and h1.datum_cas <= @cas_do " +
                           "where d1.os_cislo = @os_cislo  and d1.cislo_pom=@cislo_pom  and d1.cas >= @cas_od and d1.cas <= @cas_do  and (d1.status is null or d1.status<>'D')  order by cas ";
            var par_ted = new ParametryPrikazu {
                new VelmeZo("os_cislo", DbType.Decimal, _os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, _cislo_pom),
                new VelmeZo("cas_od", DbType.String, pret_do.DateTimeToString17()),
                new VelmeZo("cas_do", DbType.String, ted_od.DateTimeToString17()),
            };
            // With co "" every row is appended, and "DP" comes back when the earliest row in the
            // period carries a departure code.
            string res_p = _nacistPruchody("", sql, par_ted, ref res);
            // The period opens with a departure, so its arrival lies before pret_do. The look-back
            // reads the previous month newest first and lets _nacistPruchody keep at most that one
            // preceding row.
            if (res_p == "DP") {
                sql = @"select d1.kod, d1.prac_str, d1.cas, d1.doba, d1.castka, d1.c_pole1, d1.c_pole2, d1.n_pole1, d1.operace, d1.id_poz, d1.poznamka, d1.id, d1.prestavka_rucni, d1.ext_terminal, d1.hr_pruchody_id, h1.datum_cas " +
                      "from " + dch_casy + @" d1 left outer join " + pruchody + @" h1 on h1.id=d1.hr_pruchody_id and h1.os_cislo=d1.os_cislo and h1.cislo_pom=d1.cislo_pom and h1.datum_cas >= @mcas_od and h1.datum_cas <= @cas where d1.os_cislo = @os_cislo  and d1.cislo_pom=@cislo_pom  and d1.cas < @cas  and d1.cas >= @mcas_od and (d1.status is null or d1.status<>'D') " +
                      "order by cas desc";
                var par = new ParametryPrikazu {
                    new VelmeZo("os_cislo", DbType.Decimal, _os_cislo),
                    new VelmeZo("cislo_pom", DbType.Int16, _cislo_pom),
                    new VelmeZo("mcas_od", DbType.String, pret_od.DateTimeToString17()),
                    new VelmeZo("cas", DbType.String, pret_do.DateTimeToString17())
                };
                // Any row kept here is appended after the period's rows, so the list is no longer
                // in time order. The later step sorts by Cas before it uses the list.
                _nacistPruchody("PP", sql, par, ref res);
            }

            // Runs only when the element appended last has a nonzero code that differs from the
            // first departure code in DchKody. After a look-back this element is the earlier row,
            // not the latest one in time.
            if (res.LastOrDefault().Kod != 0) {
                if (res.LastOrDefault().Kod != DchKody.FirstOrDefault(aa => aa.IsOdchod).Vyr_kod) {
                    // Look-ahead: reads rows of the following month so that an arrival still open
                    // at the end of the list can be matched with its closing departure.
                    sql = @"select d1.kod, d1.prac_str, d1.cas, d1.doba, d1.castka, d1.c_pole1, d1.c_pole2, d1.n_pole1, d1.operace, d1.id_poz, d1.poznamka, d1.id, d1.prestavka_rucni, d1.ext_terminal, d1.hr_pruchody_id, h1.datum_cas " +
                          "from " + dch_casy + @" d1 left outer join " + pruchody + @" h1 on h1.id=d1.hr_pruchody_id and h1.os_cislo=d1.os_cislo and h1.cislo_pom=d1.cislo_pom and h1.datum_cas >= @cas_od and h1.datum_cas <= @cas_do where d1.os_cislo = @os_cislo  and d1.cislo_pom=@cislo_pom  and d1.cas < @cas_do  and d1.cas >= @cas_od and (d1.status is null or d1.status<>'D') " +
                          "order by cas";
                    var par = new ParametryPrikazu {
                        new VelmeZo("os_cislo", DbType.Decimal, _os_cislo),
                        new VelmeZo("cislo_pom", DbType.Int16, _cislo_pom),
                        new VelmeZo("cas_od", DbType.String, pret_do.AddMonths(1).PrvniDen().DateTimeToString17()),
                        new VelmeZo("cas_do", DbType.String, ted_od.AddMonths(1).PosledniDenMinuta().DateTimeToString17())
                    };
                    using (var read = SqlPrikaz.ExecuteReader(sql, par)) {
                        // Only the first row, the earliest in the window, is added.
                        if (read.Read()) {
                            Dch_Casy.Str_Dch_Casy st;
                            // Column indexes follow the select list. An empty duration string is
                            // stored as null, which later marks the row as a terminal passage
                            // rather than a timed entry.
                            string doba = GetNullOrData.GetString(read, 3, true);
                            st = new Dch_Casy.Str_Dch_Casy() {
                                Kod = GetNullOrData.GetInt16(read, 0, 0),
                                Prac_str = GetNullOrData.GetString(read, 1, true),
                                Cas = GetNullOrData.GetDateTimeFromString15(read, 2, new DateTime()),
                                Doba = doba == "" ? null : doba,
                                Castka = GetNullOrData.GetDecimal(read, 4),
                                C_pole1 = GetNullOrData.GetString(read, 5, true),
                                C_pole2 = GetNullOrData.GetString(read, 6, true),
                                N_pole1 = GetNullOrData.GetInt32(read, 7, 0),
                                Operace = GetNullOrData.GetString(read, 8, true),
                                IdPozadavku = GetNullOrData.GetInt32(read, 9),
                                Poznamka = GetNullOrData.GetString(read, 10, true),
                                Id = GetNullOrData.GetInt32(read, 11, 0),
                                PrestavkaRucniUrceniUPruchodu = GetNullOrData.GetString(read, 12).EmptyStringToNull(),
                                ExtTerminal = GetNullOrData.GetString(read, 13).SafeTrim().EmptyStringToNull(),
                                HrPruchodyId = GetNullOrData.GetInt32(read, 14),
                                HrPruchodyCas = GetNullOrData.GetDateTimeFromString17(read, 15)
                            };
                            res.Add(st);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Runs the query and maps each row as in _db_pruchody. The mode string co decides how many
        /// rows are kept and what is returned: "DP" or an empty string.
        /// </summary>
        private string _nacistPruchody(string co, string sql, ParametryPrikazu par, ref List<Dch_Casy.Str_Dch_Casy> ast_casy) {
            string res = string.Empty;
            int i = 0;
            try {
                using (var read = SqlPrikaz.ExecuteReader(sql, par)) {
                    while (read.Read()) {
                        i += 1;
                        Dch_Casy.Str_Dch_Casy st;
                        string doba = GetNullOrData.GetString(read, 3, true);
                        st = new Dch_Casy.Str_Dch_Casy() {
                            Kod = GetNullOrData.GetInt16(read, 0, 0),
                            Prac_str = GetNullOrData.GetString(read, 1, true),
                            Cas = GetNullOrData.GetDateTimeFromString15(read, 2, new DateTime()),
                            Doba = doba == "" ? null : doba,
                            Castka = GetNullOrData.GetDecimal(read, 4),
                            C_pole1 = GetNullOrData.GetString(read, 5, true),
                            C_pole2 = GetNullOrData.GetString(read, 6, true),
                            N_pole1 = GetNullOrData.GetInt32(read, 7, 0),
                            Operace = GetNullOrData.GetString(read, 8, true),
                            IdPozadavku = GetNullOrData.GetInt32(read, 9),
                            Poznamka = GetNullOrData.GetString(read, 10, true),
                            Id = GetNullOrData.GetInt32(read, 11, 0),
                            PrestavkaRucniUrceniUPruchodu = GetNullOrData.GetString(read, 12).EmptyStringToNull(),
                            ExtTerminal = GetNullOrData.GetString(read, 13).SafeTrim().EmptyStringToNull(),
                            HrPruchodyId = GetNullOrData.GetInt32(read, 14),
                            HrPruchodyCas = GetNullOrData.GetDateTimeFromString17(read, 15)
                        };
                        // Main mode: every row is added, and only the first row is checked for a
                        // departure code.
                        if (co == "") {
                            if (i == 1) {
                                if (_kodyOdchodu.Contains(st.Kod)) {
                                    res = "DP";
                                }
                            }
                        }
                        else if (co == "PP") {
                            // Look-back mode: the rows arrive newest first. If the first row is a
                            // departure, nothing is kept. Otherwise it is added and the loop
                            // stops, so this mode adds zero or one row.
                            if (i == 1) {
                                if (_kodyOdchodu.Contains(st.Kod)) { 
                                    break;
                                }
                            }
                            if (!_kodyOdchodu.Contains(st.Kod)) {
                                ast_casy.Add(st);
                                break;
                            }
                        }
                        ast_casy.Add(st);
                    }
                }
            }
            catch (Exception) { 
                throw;
            }
            return res;
        }

        /// <summary>
        /// Looks only at rows with a null duration, in time order. If the latest of them is not a
        /// departure, a synthetic departure is appended so the final arrival has a partner when
        /// rows are paired.
        /// </summary>
        private void _uprava_db_pruchodu(ref List<Dch_Casy.Str_Dch_Casy> ast_casy) {
            var lstPruchody = ast_casy.Where(aa => aa.Doba == null).OrderBy(aa => aa.Cas);
            if (lstPruchody.Count() > 0) {
                int kod= lstPruchody.Last().Kod;
                if (!_kodyOdchodu.Contains(kod)) {
                    string ext = null;
                    if (ExterniTerminalSettings.Enabled) {
                        // The terminal for the synthetic departure is taken from the configured
                        // departure code only when external terminals are enabled. Otherwise it
                        // stays null.
                        ext = Globals.DchKody.Polozky.Where(aa => aa.Vyr_kod == Globals.DchKody.KodOdchod)?.FirstOrDefault()?.ExtTerminal;
                    }
                    // A fixed far-future time puts this record after every real row once the list
                    // is sorted by Cas.
                    ast_casy.Add(new Dch_Casy.Str_Dch_Casy() { Kod = Globals.DchKody.KodOdchod, Cas = new DateTime(2100, 1, 1), ExtTerminal = ext });
                }
            }
        }

        /// <summary>
        /// Order matters. The test passage is added before _uprava_db_pruchodu, so it counts when
        /// deciding whether a closing departure is needed. Pairing must finish before interruptions
        /// can be generated between the paired intervals.
        /// </summary>
        public List<IntervalyHrubeD4> GetRawData(DateTime ad_od, DateTime ad_do) {
            _ist_casy = _db_pruchody(ad_od, ad_do);
            if (TestovanyPruchod != null) {
                _ist_casy.Add((Dch_Casy.Str_Dch_Casy)TestovanyPruchod);
            }
            _upravaProValidaci();
            _uprava_db_pruchodu(ref _ist_casy);
            var out2 = _parovani_prichod_odchod(_ist_casy);            
            out2 = _dogenerovaniPreruseni(out2);            
            return out2;
        }
        
        /// <summary>
        /// Fills gaps between adjacent intervals for each configured code pair. The first code of
        /// the pair must end one interval and the second must start the next one. The input is
        /// returned unchanged when the settings are null or disabled, apart from being re-sorted by
        /// CasOd.
        /// </summary>
        private List<IntervalyHrubeD4> _dogenerovaniPreruseni(List<IntervalyHrubeD4> par) {
            List<IntervalyHrubeD4> res = new List<IntervalyHrubeD4>();
            if (PreruseniGenerovaniSettings != null) {
                if (PreruseniGenerovaniSettings.Enabled) {
                    par = par.OrderBy(aa => aa.CasOd ).ToList();
                    PreruseniGenerovaniSettings.KodoveParyProPreruseni.ForEach(aa => {
                        for (int i = 0; i < par.Count - 1; i++) {
                            var itm = par[i];
                            // A missing CasDo or CasOd becomes DateTime's default value, which
                            // makes the gap very large or negative.
                            DateTime cas_od= itm.CasDo.GetValueOrDefault();
                            DateTime cas_do = par[i + 1].CasOd.GetValueOrDefault();
                            if (par[i + 1].KodStart == aa.Item2) {
                                if (itm.KodKonec == aa.Item1) {
                                    var interval = cas_do - cas_od;
                                    var so = TimeSpan.FromMinutes(PreruseniGenerovaniSettings.PrestavkaPoMinutach);
                                    // Example with PrestavkaPoMinutach 30 and MaxLimitProPreruseni
                                    // 60: a 20-minute gap becomes a work interruption, a 45-minute
                                    // gap becomes an entered break, and a 90-minute gap adds
                                    // nothing. Overlapping intervals give a negative gap and also
                                    // fall into the interruption branch.
                                    if (interval < so) {
                                        res.Add(new IntervalyHrubeD4() { KodStart = (int)PreruseniGenerovaniSettings.KodPreruseni, KodKonec= aa.Item2, CasOd=cas_od, CasDo=cas_do, ExtTerminal=DchKody.FirstOrDefault(bb=>bb.Vyr_kod== (int)PreruseniGenerovaniSettings.KodPreruseni).ExtTerminal, TypZaznamu= TypDchZaznamu.PRERUSENI_PRACE });
                                    }
                                    else if(interval >= so && interval <= TimeSpan.FromMinutes(PreruseniGenerovaniSettings.MaxLimitProPreruseni)) {
                                        // The break interval takes its start code from the DchKody
                                        // entry with Ident 2. Its terminal still comes from the
                                        // interruption code.
                                        res.Add(new IntervalyHrubeD4() { KodStart = DchKody.FirstOrDefault(bb => bb.Ident == 2).Vyr_kod, KodKonec = aa.Item2, CasOd = cas_od, CasDo = cas_do, ExtTerminal = DchKody.FirstOrDefault(bb => bb.Vyr_kod == (int)PreruseniGenerovaniSettings.KodPreruseni).ExtTerminal, TypZaznamu = TypDchZaznamu.PrestavkaZadana });
                                    }
                                }
                            }
                        }
                    });
                }
            }
            // Generated intervals are appended after the loop over all pairs and merged back in
            // CasOd order.
            return par.Concat(res).OrderBy(aa => aa.CasOd ).ToList();
        }

        /// <summary>
        /// An unset adDo means a single-day request. An explicit list of days takes precedence over
        /// the adOd to adDo range when building the calendar.
        /// </summary>
        public StrPracdnySvatky IntervalZadosti(int kod, DateTime adOd, DateTime adDo, List<DateTime> dny, string zpusob, out DateTime start, out DateTime konec) {
            if (adDo == new DateTime()) {
                adDo = adOd;
            }
            start = new DateTime();
            konec = new DateTime();
            PracdnySvatky _sch = null;
            if (dny?.Count > 0) {
                _sch = new PracdnySvatky(OsCislo, CisloPom, dny, true);
            }
            else {
                _sch = new PracdnySvatky(OsCislo, CisloPom, adOd, adDo, true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
            }
            var psv = _sch.Get();
            for (var i = 0; i < psv.Ddny.Count; i++) {
                var itm = psv.Ddny[i];
                var span = itm.PocatekKonec.Interval.Duration;
                // A day whose start–end interval has zero length but has Delka and Zacatek set
                // gets a one-item Rozpis. It starts Zacatek minutes after Datum and lasts Delka
                // hours, with both edges closed. The item is written back into Ddny so the change
                // is kept.
                if (span.TotalMinutes == 0) {
                    if (itm.Delka > 0) {
                        if (itm.Zacatek > 0) {
                            itm.Rozpis = new List<RozpadSmeny>();
                            itm.Rozpis.Add(new RozpadSmeny() { Interval = new TimeInterval(itm.Datum.AddMinutes((int)itm.Zacatek), itm.Datum.AddMinutes((int)itm.Zacatek).AddHours((double)itm.Delka), IntervalEdge.Closed, IntervalEdge.Closed, true, false), Svatek = itm.Svatek });
                            psv.Ddny[i] = itm;
                        }
                    }
                }
            }
            // Mode "a" ends halfway through the last day. For example, a 480-minute last shift
            // gives an end 240 minutes after its start, with odd minutes truncated. This mode and
            // mode "d" expect at least one day in Ddny.
            if (zpusob == "a") {
                start = psv.Ddny[0].PocatekKonec.Interval.Start;
                var arra = (int)psv.Ddny[psv.Ddny.Count - 1].PocatekKonec.Interval.Duration.TotalMinutes;
                konec = psv.Ddny[psv.Ddny.Count - 1].PocatekKonec.Interval.Start.AddMinutes((int)Math.Truncate((decimal)arra / 2));
            }
            else if(zpusob == "d") {
                var arra = (int)psv.Ddny[0].PocatekKonec.Interval.Duration.TotalMinutes;
                start = psv.Ddny[0].PocatekKonec.Interval.Start.AddMinutes((int)Math.Truncate((decimal)arra / 2));
                konec = psv.Ddny[psv.Ddny.Count - 1].PocatekKonec.Interval.End;
            }
            else {
                // An unknown code counts as neither break-generating nor absence.
                var iskodjenapauzu = DchKody.Find(aa => aa.Vyr_kod == kod)?.GenPrest ?? false;
                var iskodjeabsence = DchKody.Find(aa => aa.Vyr_kod == kod)?.IsAbsence ?? false;
                if (dny == null || dny.Count() == 0) {
                    if (psv.Ddny.Count > 0) {
                        start = psv.Ddny[0].PocatekKonec.Interval.Start;
                        TimeSpan cas = new TimeSpan();
                        // For codes with GenPrest, the end is pushed later by the total length of
                        // breaks generated over the whole span, so the requested working time
                        // still fits.
                        if (iskodjenapauzu) {
                            PrestavkyGenerovaniD4 bud = new PrestavkyGenerovaniD4(OsCislo, CisloPom, psv.Ddny[0].PocatekKonec.Interval.Start.PrvniDen());
                            cas = bud.Generuj(new TimeRange(psv.Ddny[0].PocatekKonec.Interval.Start, psv.Ddny[psv.Ddny.Count - 1].PocatekKonec.Interval.End)).DelkaPrestavek();
                        }
                        konec = psv.Ddny[psv.Ddny.Count - 1].PocatekKonec.Interval.End.Add(cas);
                    }
                    else {
                        start = new DateTime();
                        konec = new DateTime();
                    }
                }
                else {
                    // One break generator is built for the month of the first listed day and
                    // reused for every listed day.
                    PrestavkyGenerovaniD4 bud = new PrestavkyGenerovaniD4(OsCislo, CisloPom, dny[0].PrvniDen());
                    foreach (DateTime itm in dny) {
                        var td = PracdnySvatky.ZjistiSmenuPodleData(ref psv, itm);
                        // Absence codes skip holidays. Days without a shift, or with a zero
                        // length, also leave start and end unchanged.
                        if ((td?.Svatek ?? false) && iskodjeabsence) { continue; }
                        if (td != null) {
                            var valzac = td.Delka;
                            if (valzac > 0) {
                                // start and konec are overwritten on each qualifying day, so they
                                // end up describing the last qualifying day in the list.
                                start = td.PocatekKonec.Interval.Start;
                                TimeSpan cas = new TimeSpan();
                                if (iskodjenapauzu) {
                                    cas = bud.Generuj(new TimeRange(td.PocatekKonec.Interval.Start, td.PocatekKonec.Interval.End)).DelkaPrestavek();
                                }
                                konec = td.PocatekKonec.Interval.End.Add(cas);
                            }
                        }
                    }
                }
            }
            // The returned calendar includes any Rozpis entries added above. start and konec keep
            // their default values when no day qualified.
            return psv;
        }
    }
}
