/*
 * Writes attendance records for an approved request and pairs raw arrival and departure punches
 * into rough intervals. ZapisD4 gets the request range from IntervalZadosti and calls
 * Dch_Casy.DbDeleteHO on it. It then inserts start/departure record pairs through PruchodUpravaD4
 * and Dch_Casy.DbInsert; after a full-day request it also calls Dch_Casy.ZmenaVCase and refreshes
 * the summary tables. The pairing path runs _parovani_prichod_odchod (or its per-terminal variant
 * when external terminals are enabled), then _sparovani, which uses _upravaCasu for times and
 * _prestavka_rucni_to_enum for the manual-break flag. Two helpers gather the break periods,
 * generated or manually entered, for one shift day.
 */
using Itenso.TimePeriod;
using AlriDor.Extensions;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        public void ZapisD4(Str_pozadavek poz, int kod, List<DateTime> dny)
        {
            DateTime od, dokdy;
            // IntervalZadosti fills od and dokdy through out parameters; if either stays at
            // default(DateTime), nothing is deleted or written.
            var intervalyZadosti = IntervalZadosti(kod, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_do.Value, dny, poz.TeloPozadavku.pul_den, out od, out dokdy);

            if (od > default(DateTime) && dokdy > default(DateTime))
            {
                // Existing records in the od..dokdy range are handled before the new ones are
                // inserted, so a repeated write of the same request does not depend on earlier
                // inserts.
                Dch_Casy.DbDeleteHO(OsCislo, CisloPom, od, dokdy);
                // One record object is reused for every insert; between inserts only Kod, Cas and,
                // where set, Prac_str change, so header fields stay the same for the whole
                // request.
                var stcasy = new Dch_Casy.Str_Dch_Casy
                {
                    Os_cislo = poz.Hlavicka.os_cislo,
                    Cislo_pom = poz.Hlavicka.cislo_pom.Value,
                    Operace = "w",
                    IdPozadavku = poz.Hlavicka.id_poz
                };
                // Defaults for C_pole1/C_pole2 are looked up while stcasy.Cas still holds its
                // initial value, before any time is assigned.
                DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(stcasy.Os_cislo, stcasy.Cislo_pom, stcasy.Cas, ref stcasy.C_pole1, ref stcasy.C_pole2);
                //pokud se jedna o pul.den
                if (poz.TeloPozadavku.pul_den == "a")
                {
                    // With a non-zero PRVNI_PULDEN_FLOATING, no times are written. Only dokdy is
                    // saved under the floating key, as text like 2024-03-05 123000, and the method
                    // returns early.
                    if (ParametryDochazky.PRVNI_PULDEN_FLOATING != 0)
                    {
                        workfl_hodnoty.Save(poz.Hlavicka.id_poz, Pozadavekabsence.KeyFloatingPuldenPredZapis1, dokdy.ToString("yyyy-MM-dd HHmmss"));
                        return;
                    }
                    stcasy.Kod = kod;
                    stcasy.Cas = od;
                    // In this branch Prac_str is computed from od before PruchodUpravaD4 adjusts
                    // the time.
                    stcasy.Prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, stcasy.Cas.Date.PrvniDen());
                    stcasy = new PruchodUpravaD4(stcasy).Uprava();
                    Dch_Casy.DbInsert(stcasy);
                    // The second record of the pair closes the interval with the departure code at
                    // dokdy.
                    stcasy.Kod = Globals.DchKody.KodOdchod;
                    stcasy.Cas = dokdy;
                    stcasy = new PruchodUpravaD4(stcasy).Uprava();
                    Dch_Casy.DbInsert(stcasy);
                }
                else if (poz.TeloPozadavku.pul_den == "d")
                {
                    // Same early exit as the first half-day, but under the second-half-day
                    // parameter and key.
                    if (ParametryDochazky.DRUHY_PULDEN_FLOATING != 0)
                    {
                        workfl_hodnoty.Save(poz.Hlavicka.id_poz, Pozadavekabsence.KeyFloatingPuldenPredZapis2, dokdy.ToString("yyyy-MM-dd HHmmss"));
                        return;
                    }
                    //merim cas prichodu uz v tomto case kvuli vypoctu pracstr
                    stcasy.Kod = kod;
                    stcasy.Cas = od;
                    // Here the adjustment runs first, so Prac_str is computed from the adjusted
                    // arrival time, as the comment above says; the departure below is inserted
                    // without PruchodUpravaD4.
                    stcasy = new PruchodUpravaD4(stcasy).Uprava();
                    stcasy.Prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, stcasy.Cas.Date.PrvniDen());
                    Dch_Casy.DbInsert(stcasy);
                    stcasy.Kod = Globals.DchKody.KodOdchod;
                    stcasy.Cas = dokdy;
                    Dch_Casy.DbInsert(stcasy);
                }
                else
                {
                    // Minutes after midnight that replace the shift start and end; zero means the
                    // shift times are used unchanged.
                    int prepocet_od = 0;
                    int prepocet_do = 0;
                    if (poz.Hlavicka.typ == "absence" && AlriDor.Ciselniky.CisDchKody.GetZpusob(kod) == "i")
                    {
                        // For absence requests whose code has zpusob "i", the times come from
                        // workfl_body.cislo_platby as "from,to" in minutes, e.g. "480,960" gives
                        // 08:00 and 16:00 on each day.
                        string cas_od_do = AlriDor.Data.SqlPrikaz.ExecuteScalarString(string.Format(@"select cislo_platby from workfl_body where id_poz={0} and (archiv is null or archiv<>'a')", poz.Hlavicka.id_poz)).SafeTrim();
                        // A value without a comma leaves both offsets at 0; each part must be an
                        // integer, or Convert.ToInt32 throws.
                        if (cas_od_do.Contains(","))
                        {
                            List<int> x = cas_od_do.Split(',').Select(aa => Convert.ToInt32(aa)).ToList<int>();
                            prepocet_od = x[0];
                            prepocet_do = x[1];
                        }
                    }

                    //zjisteni, zda je u daneho kodu absence pozadovano generovani prestavek
                    var genPrest = _dch_kody.Find(aa => aa.Vyr_kod == kod)?.GenPrest ?? false;
                    // Both flags default to false when the code is not found in _dch_kody.
                    var absence = _dch_kody.Find(aa => aa.Vyr_kod == kod)?.IsAbsence ?? false;
                    // With no day list, a single pair od..dokdy is written, and holidays are not
                    // skipped.
                    if (dny == null)
                    {
                        //nechci vyradit svatky!!!
                        stcasy.Kod = kod;
                        stcasy.Cas = od;
                        stcasy.Prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, stcasy.Cas.Date.PrvniDen());
                        stcasy = new PruchodUpravaD4(stcasy).Uprava();
                        Dch_Casy.DbInsert(stcasy);
                        stcasy.Kod = Globals.DchKody.KodOdchod;
                        stcasy.Cas = dokdy;
                        stcasy = new PruchodUpravaD4(stcasy).Uprava();
                        Dch_Casy.DbInsert(stcasy);
                    }
                    else
                    {
                        foreach (DateTime den in dny)
                        {
                            // The shift for each day is taken from intervalyZadosti, which is
                            // passed by ref.
                            var smena = AlriDor.Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref intervalyZadosti, den);
                            // Holidays are skipped only for codes flagged as absences; other codes
                            // are still written on holidays.
                            if ((smena?.Svatek ?? false) && absence)
                            {
                                continue;
                            }
                            // Days without a shift or with zero shift length get no records.
                            if (smena != null && smena.Delka > 0)
                            {
                                stcasy.Kod = kod;
                                stcasy.Cas = smena.PocatekKonec.Interval.Start;
                                if (prepocet_od > 0)
                                {
                                    // Only the date of the shift start is kept, e.g. a start of
                                    // 06:00 with prepocet_od 480 becomes 08:00.
                                    stcasy.Cas = stcasy.Cas.Date.AddMinutes(prepocet_od);
                                }
                                stcasy.Prac_str = AlriDor.Funkce.Prac_pom.Get_prac_str(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, stcasy.Cas.Date.PrvniDen());
                                stcasy = new PruchodUpravaD4(stcasy).Uprava();
                                Dch_Casy.DbInsert(stcasy);
                                stcasy.Kod = Globals.DchKody.KodOdchod;
                                if (prepocet_do > 0)
                                {
                                    // The override uses the date of the shift end, so a night
                                    // shift keeps its next-day end date.
                                    stcasy.Cas = smena.PocatekKonec.Interval.End.Date.AddMinutes(prepocet_do);
                                }
                                else
                                {
                                    TimeSpan prest = default;

                                    if (genPrest)
                                    {
                                        var prestavkyGen = new PrestavkyGenerovaniD4(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, DateTimeExtensions.PrvniDen(od));
                                        // With break generation on, the generated break length for
                                        // the shift interval extends the end. For example, an
                                        // 06:00–14:00 shift with 30 minutes of breaks ends at
                                        // 14:30.
                                        prest = prestavkyGen.Generuj(new TimeRange(smena.PocatekKonec.Interval.Start, smena.PocatekKonec.Interval.End, false)).DelkaPrestavek();
                                    }

                                    stcasy.Cas = smena.PocatekKonec.Interval.End.Add(prest);
                                }
                                stcasy = new PruchodUpravaD4(stcasy).Uprava();
                                Dch_Casy.DbInsert(stcasy);
                            }
                        }
                    }
                    // Time-change processing starts from the month of datum_od, passed through
                    // PrvniDen. Summaries are then saved for the month of the last record written,
                    // which is the last departure.
                    Dch_Casy.ZmenaVCase(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), DateTimeExtensions.PrvniDen(poz.TeloPozadavku.datum_od.Value), true);
                    new DochazkaD4(stcasy.Os_cislo, stcasy.Cislo_pom, stcasy.Cas.Date.PrvniDen()).SaveDchSumacniTabulky();
                }
            }
        }

        /// <summary>
        /// vytvori IntervalyHrube s prazdnymi hodnotami 
        /// </summary>
        /// <param name="lst_casy"></param>
        /// <returns></returns>
        private List<IntervalyHrubeD4> _parovani_prichod_odchod(List<Dch_Casy.Str_Dch_Casy> lst_casy)
        {
            // With external terminals enabled, pairing is done per terminal instead.
            if (ExterniTerminalSettings.Enabled)
            {
                return _parovani_prichod_odchod_po_terminalech(lst_casy);
            }
            var lst_result = new List<IntervalyHrubeD4>();//vystup funkce

            //mezilimty funkce
            var lst_brutto = new List<Dch_Casy.Str_Dch_Casy>();

            // Punches are sorted by time so that records with equal times end up next to each
            // other in the loop below.
            lst_casy = lst_casy.OrderBy(aa => aa.Cas).ToList();

            //prepracovani
            for (int i = 0; i < lst_casy.Count; i++)
            {
                var cmp = lst_casy[i];
                //pokud se jedna o ted iteraci a predchodci cas je stejny
                if (i > 0 && lst_brutto[lst_brutto.Count - 1].Cas == cmp.Cas)
                {
                    //pokud nektery z tech pripadu v if neni odchod, prepisu je
                    if (!_kodyOdchodu.Contains(lst_brutto[lst_brutto.Count - 1].Kod) && !_kodyOdchodu.Contains(cmp.Kod))
                    {
                        lst_brutto[lst_brutto.Count - 1] = cmp;
                    }
                    else
                    {
                        lst_brutto.Add(cmp);
                    }
                }
                else
                {
                    lst_brutto.Add(cmp);
                }
            }

            // Only records with Doba == null take part in pairing; starts exclude departure codes.
            var starts = lst_brutto.Where(aa => !_kodyOdchodu.Contains(aa.Kod) && aa.Doba == null).OrderBy(aa => aa.Cas);
            // Ends include both departures and later starts, so a new arrival also closes the
            // previous open interval.
            var ends = lst_brutto.Where(aa => aa.Doba == null).OrderBy(aa => aa.Cas);

            var vys = _sparovani(starts, ends);
            if (vys != null)
            {
                lst_result.AddRange(vys);
            }
            return lst_result;
        }

        /// <summary>
        /// vytvori IntervalyHrube s prazdnymi hodnotami 
        /// </summary>
        /// <param name="ast_casy"></param>
        /// <returns></returns>
        private List<IntervalyHrubeD4> _parovani_prichod_odchod_po_terminalech(List<Dch_Casy.Str_Dch_Casy> ast_casy)
        {
            var lst_result = new List<IntervalyHrubeD4>();//vystup funkce

            // The sorted list is built from a clone of the input.
            var lst_casy = ast_casy.Clone().OrderBy(aa => aa.Cas).ToList();
            var err_records = new List<string>();

            List<string> terminaly = new List<string>();


            terminaly.Add("1");
            terminaly.Add("35");
            terminaly.Add("6");

            // lst_brutto is declared outside the terminal loop, so records from earlier terminals
            // stay in it. The starts/ends filters below then select by terminal again.
            List<Dch_Casy.Str_Dch_Casy> lst_brutto = new List<Dch_Casy.Str_Dch_Casy>();
            foreach (string extTerminal in terminaly)
            {
                // A record qualifies if its ExtTerminal is contained in the terminal string or its
                // code is a departure code, so departures are shared by every terminal.
                List<Dch_Casy.Str_Dch_Casy> casy = ast_casy.Where(aa => extTerminal.Contains(aa.ExtTerminal) || _kodyOdchodu.Contains(aa.Kod))?.OrderBy(aa => aa.Cas)?.ToList();
                if (casy == null)
                    casy = new List<Dch_Casy.Str_Dch_Casy>();

                //prepracovani
                for (int i = 0; i < casy.Count; i++)
                {
                    var cmp = casy[i];
                    //pokud se jedna o ted iteraci a predchodci cas je stejny
                    if (i > 0 && lst_brutto[lst_brutto.Count - 1].Cas == cmp.Cas)
                    {
                        //pokud nektery z tech pripadu v if neni odchod, prepisu je
                        if (!_kodyOdchodu.Contains(lst_brutto[lst_brutto.Count - 1].Kod) && !_kodyOdchodu.Contains(cmp.Kod))
                        {
                            lst_brutto[lst_brutto.Count - 1] = cmp;
                        }
                        else
                        {
                            lst_brutto.Add(cmp);
                        }
                    }
                    else
                    {
                        lst_brutto.Add(cmp);
                    }
                }

                var starts = lst_brutto.Where(aa => !_kodyOdchodu.Contains(aa.Kod) && aa.Doba == null && extTerminal.Contains(aa.ExtTerminal)).OrderBy(aa => aa.Cas);
                var ends = lst_brutto.Where(aa => aa.Doba == null && (extTerminal.Contains(aa.ExtTerminal) || _kodyOdchodu.Contains(aa.Kod))).OrderBy(aa => aa.Cas);

                var vys = _sparovani(starts, ends);
                if (vys != null && vys.Count() > 0)
                {
                    // For terminals other than "1", a last interval whose CasDo falls in year 1
                    // has no matching end. It takes the CasDo of the last interval already
                    // collected.
                    if (extTerminal != "1" && vys.Last().CasDo.Value.Year == 1 && lst_result.Count() > 0)
                    {
                        List<IntervalyHrubeD4> result = vys.ToList();
                        result[result.Count() - 1].CasDo = lst_result.Last().CasDo.Value;
                        lst_result.AddRange(result);
                    }
                    else
                        lst_result.AddRange(vys);
                }
            }

            return lst_result;
        }

        /// <summary>
        /// Each start is paired with the first end strictly later in time, so several starts can
        /// share one end. Equal times never pair, so a start and end at the same minute do not form
        /// an interval.
        /// </summary>
        private IOrderedEnumerable<IntervalyHrubeD4> _sparovani(IOrderedEnumerable<Dch_Casy.Str_Dch_Casy> starts, IOrderedEnumerable<Dch_Casy.Str_Dch_Casy> ends)
        {
            var lst_result = new List<IntervalyHrubeD4>();//vystup funkce

            var starts_ends = starts.Select(start => new IntervalyHrubeD4
            {
                KodStart = start.Kod,
                CasOd = _upravaCasu(start.Cas),
                CasDo = _upravaCasu(ends?.FirstOrDefault(end => end.Cas > start.Cas).Cas),
                CasOdId = (int)start.Id,
                CasDoId = (int?)ends?.FirstOrDefault(end => end.Cas > start.Cas).Id,
                KodKonec = ends?.FirstOrDefault(end => end.Cas > start.Cas).Kod,
                PrestavkyRucni = _prestavka_rucni_to_enum(start.PrestavkaRucniUrceniUPruchodu),
                PracStr = start.Prac_str,
                Castka = start.Castka,
                CPole1 = start.C_pole1,
                CPole2 = start.C_pole2,
                NPole1 = start.N_pole1,
                Operace = start.Operace,
                IdPozadavku = start.IdPozadavku,
                ExtTerminal = start.ExtTerminal,
                TypZaznamu =
                    this.ParDoch.IsKodNV(start.Kod) ? TypDchZaznamu.NV :
                    this.ParDoch.IsKodNVN(start.Kod) ? TypDchZaznamu.NVN :
                    this.ParDoch.IsKodAbs(start.Kod) ? TypDchZaznamu.Absence :
                    this.ParDoch.IsKodPrac(start.Kod) ? TypDchZaznamu.Prac :
                    this.ParDoch.IsKodPohot(start.Kod) ? TypDchZaznamu.Pohotovost :
                    this.ParDoch.IsKodPrerusPrace(start.Kod) ? TypDchZaznamu.PrerusPrace :
                    this.ParDoch.IsKodPrest(start.Kod) ? TypDchZaznamu.Prest :
                    TypDchZaznamu.Neurceno
            }).ToList();
            if (starts_ends != null)
            {
                lst_result.AddRange(starts_ends);
            }
            // The intervals are returned ordered by start time, not by input order.
            return lst_result.OrderBy(aa => aa.CasOd);
        }


        /// <summary>
        /// Turns the manual-break flag into its enum value: empty or whitespace gives NENASTAVENO,
        /// "n" NEGENEROVAT, "a" GENEROVAT. The check is case-sensitive, so "A" throws an
        /// ArgumentException.
        /// </summary>
        private PrestavkyRucniUrceniGenerovani _prestavka_rucni_to_enum(string prestavkyRucni)
        {
            prestavkyRucni = prestavkyRucni.SafeTrim();
            if (string.IsNullOrEmpty(prestavkyRucni))
            {
                return PrestavkyRucniUrceniGenerovani.NENASTAVENO;
            }
            if (prestavkyRucni == "n")
            {
                return PrestavkyRucniUrceniGenerovani.NEGENEROVAT;
            }
            if (prestavkyRucni == "a")
            {
                return PrestavkyRucniUrceniGenerovani.GENEROVAT;
            }
            throw new ArgumentException("Hodnota parametru prestavkyRucni má neplatnou hodnotu: " + prestavkyRucni);
        }

        /// <summary>
        /// Null is passed through unchanged.
        /// </summary>
        private DateTime? _upravaCasu(DateTime? cas)
        {
            if (cas == null)
            {
                return cas;
            }
            // 23:59:59 moves to midnight of the next day, so a day-end punch closes at 00:00.
            if (cas.Value.Hour == 23 && cas.Value.Minute == 59 && cas.Value.Second == 59)
            {
                cas = cas.Value.AddSeconds(1);
            }
            // The seconds are dropped, e.g. 08:00:45 becomes 08:00:00; milliseconds are not
            // touched.
            if (cas.Value.Second > 0)
            {
                cas = cas.Value.AddSeconds(cas.Value.Second * -1);
            }
            return cas;
        }

        /// <summary>
        /// Collects the break periods of every interval whose DenPrislSmeny equals adDen exactly,
        /// so adDen must carry the same time part as the stored shift day.
        /// </summary>
        private TimePeriodCollection _prestavkyProden(DateTime adDen)
        {
            var lst_smeny = IntervalySPrestavkama.Where(aa => aa.DenPrislSmeny == adDen).ToList();
            var cltPrestavky = new TimePeriodCollection();
            cltPrestavky.AddAll(lst_smeny.Select(aa => aa.Prestavky));
            return cltPrestavky;
        }

        /// <summary>
        /// Collects manually entered breaks: intervals in DataPrimarni whose start code is in
        /// DchKodyPrest and whose shift day matches adDen.
        /// </summary>
        private TimePeriodCollection _prestavkyProdenRucni(DateTime adDen)
        {
            TimePeriodCollection WorkingCollection = new TimePeriodCollection();
            var lstPrestavkyRucniUrceni = DataPrimarni
                .Where(aa => DchKodyPrest.Contains(aa.KodStart) && aa.DenPrislSmeny == adDen)
                .Select(aa => aa.Interval)
                .ToList();
            WorkingCollection.AddAll(lstPrestavkyRucniUrceni);
            return WorkingCollection;
        }
    }
}
