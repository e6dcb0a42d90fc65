/*
 * Partial class that turns raw attendance passes and stored balances into offers of overtime,
 * ordered overtime and holiday work for payment, and prepares the primary interval data used by
 * the attendance calculation. The offer methods all follow one pattern: merge transferred balances
 * with this month's amounts, consolidate them through Prtl_prescasyD4.Konsolidace, reconcile them
 * with amounts already designated for payment, then subtract deductions. Prepare either reloads a
 * stored net report or runs an ordered pipeline of helpers over DataPrimarni. External-terminal
 * data is split between DataPrimarni and DataSekundarni, and secondary records are used to adjust
 * or rebuild primary intervals.
 */
using Itenso.TimePeriod;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Extensions;
using static AlriDor.Dochazka.D4.FunkceD4;
using AlriDor.Funkce;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// příprava dat pro výpočet docházky, klíčová třída pro výpočet docházky
    /// </summary>
    public partial class DochazkaD4:IDochazkaD4
        
    {
        /// <summary>
        /// Builds the overtime offer for payment. A null odecet_limitu means the unpaid limit is
        /// deducted only when DatDo falls in the same month-end as the end of the balancing period.
        /// Deductions are applied in a fixed order: ordered overtime, saved extraordinary reward
        /// minutes, consolidation with paid items, the PresUvazek minutes, and finally the limit.
        /// </summary>
        public List<PrtlPrescasyD4Res> PrescasyNabidkaKProplaceni(bool? odecet_limitu, bool odecet_mimor_odmeny = true)
        {
            // Part-time contracts processed weekly get no monthly offer at all.
            if (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this)) return new List<PrtlPrescasyD4Res>();
            bool odecet_limit_bool = false;
            if (odecet_limitu.HasValue)
                odecet_limit_bool = (bool)odecet_limitu;
            else
                odecet_limit_bool = PrescasySetting.VyrovnavaciObdobi.KonecVO.PosledniDen() == DatDo.PosledniDen();

            // Per-day differences against the working-time fund; their total is compared with the
            // month's ordered overtime total below.
            var lst = GetRozdilyVeFonduPoDnech();
            var s1 = lst.Sum(aa => aa.Delka);
            var s2 = NarizenyPrescasListAllMesic.Sum(aa => aa.Delka);
            // Runs only when both totals are positive, so Subtract is called with the ordered
            // total on the positive-difference days only.
            if (s1 > 0 && s2 > 0)
                lst.Where(aa => aa.Delka > 0).ToList().Subtract(s2);

            var prescasyAll = new List<PrtlPrescasyD4Res>();
            // Transferred overtime is cloned so later subtractions work on copies of the stored
            // list.
            prescasyAll.AddRange(PrescasyPrevedene.Clone());
            prescasyAll.AddRange(lst);
            
            // The saved reward total is deducted only when the feature is enabled, the caller
            // allows it and the sum is positive.
            if (MimoradnaOdmenaMistoPrescasuSettings.Enabled && odecet_mimor_odmeny && PrescasyMimoradnaOdmenaUlozeno.Count > 0)
                if ((PrescasyMimoradnaOdmenaUlozeno?.Sum(aa => aa.Delka) ?? 0) > 0)
                    prescasyAll = prescasyAll.Subtract(PrescasyMimoradnaOdmenaUlozeno.Sum(aa => aa.Delka));
            // The "1" argument selects the consolidation kind; the holiday offer uses "3" for the
            // same step.
            var priv_p = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "1");
            var pres_proplac = priv_p.Konsolidace(prescasyAll);
            var pres_d4 = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, DatOd.PrvniDen());
            // Reconciles the consolidated list by reference with the items already designated for
            // payment.
            pres_d4.SlouceniSplacenymi(ref pres_proplac, PrescasyUrceneKPropl);
            // The PresUvazek minutes are removed only when the remaining total is still positive.
            if (PresUvazek.TotalMinutes > 0)
            {
                if (pres_proplac.Sum(aa => aa.Delka) > 0)
                    pres_proplac = pres_proplac.Subtract((int)PresUvazek.TotalMinutes);
            }
            // For example, with LimitNeplacKPocatkuObdobi = 600, ten hours stay unpaid and are
            // deducted from the offer.
            if (odecet_limit_bool)
            {
                var limit = PrescasySetting.LimitNeplacKPocatkuObdobi;
                if (limit > 0)
                    pres_proplac = pres_proplac.Subtract((int)PrescasySetting.LimitNeplacKPocatkuObdobi);
            }
            return pres_proplac;
        }

        /// <summary>
        /// Splits the overtime list so that saved extraordinary reward minutes are marked as
        /// DelkaKProplaceni. It fills rows greedily in list order and returns an empty list when
        /// the feature is disabled or the overtime total is not positive.
        /// </summary>
        public List<PrtlPrescasyD4Res> PrescasyMimoradnaOdmena(List<PrtlPrescasyD4Res> prescasy, List<PrtlPrescasyD4Res> prescasyMimoradnaOdmenaUlozeno)
        {
            List<PrtlPrescasyD4Res> res = new List<PrtlPrescasyD4Res>();
            if (!MimoradnaOdmenaMistoPrescasuSettings.Enabled)
                return res;
            if (prescasy.Count > 0 && prescasy.Sum(aa => aa.Delka) > 0)
            {
                // Works on a clone so the caller's list keeps its payment amounts.
                res = prescasy.Clone();
                for (int i = 0; i < res.Count; i++)
                {
                    // Each row is first reduced by the part already marked for payment, and that
                    // mark is then cleared.
                    res[i].Delka = res[i].Delka - res[i].DelkaKProplaceni;
                    res[i].DelkaKProplaceni = 0;
                }
                // A null saved list counts as zero reward minutes, and then no row is marked.
                int m_minut_odmena = prescasyMimoradnaOdmenaUlozeno != null ? prescasyMimoradnaOdmenaUlozeno.Sum(aa => aa.Delka) : 0;
                for (int i = 0; i < res.Count; i++)
                {
                    // Example: rows of 120 and 90 minutes with 150 reward minutes give 120 on the
                    // first row, leaving 30, and 30 on the second.
                    if (m_minut_odmena > 0 && res[i].Delka > 0)
                    {
                        if (res[i].Delka >= m_minut_odmena)
                        {
                            res[i].DelkaKProplaceni = m_minut_odmena;
                            m_minut_odmena = 0;
                        }
                        else
                        {
                            res[i].DelkaKProplaceni = res[i].Delka;
                            m_minut_odmena -= res[i].Delka;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the offer of ordered overtime from transferred ordered overtime, this month's
        /// ordered overtime and replacement leave for ordered work. The list is date-sorted,
        /// consolidated, optionally reduced by the unpaid limit, then topped up against amounts
        /// already designated; kladne keeps positive rows only.
        /// </summary>
        public List<PrtlPrescasyD4Res> NarizenyNabidkaKProplaceni(bool odecetLimitu = false, bool kladne = true)
        {
            var narizNabidka = new List<PrtlPrescasyD4Res>();
            narizNabidka.AddRange(NarizenePrescasyPrevedene.Clone());
            narizNabidka.AddRange(NarizenyPrescasListAllMesic.Clone());
            narizNabidka.AddRange(GetNahrVolnoZaNarizeny());

            // Sorting by date before Konsolidace makes the merged sources feed the consolidation
            // in chronological order.
            narizNabidka = narizNabidka.OrderBy(aa => aa.Datum).ToList();
            narizNabidka = new Prtl_prescasyD4().Konsolidace(narizNabidka);
            if (odecetLimitu && narizNabidka.Any())
            {
                // Uses the limit's Value directly, unlike the overtime offer, which checks the
                // limit for a positive value first.
                narizNabidka = narizNabidka.Subtract(PrescasySetting.LimitNeplacKPocatkuObdobi.Value);
            }

            // Total minutes of ordered overtime already designated for payment, passed to
            // DoplnKProplac as a TimeSpan.
            var naslro = TimeSpan.FromMinutes(NarizenePrescasyUrceneKPropl.Sum(aa => aa.DelkaKProplaceni));
            var presNarizDoplnMin = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.PrescasNarizeny, Obdobi);
            presNarizDoplnMin.DoplnKProplac(ref narizNabidka, naslro);
            if(kladne)
                narizNabidka = narizNabidka.Where(aa => aa.Delka > 0).ToList();
            return narizNabidka;
        }

        /// <summary>
        /// Holiday-work offer: transferred holiday balances plus hours worked on holidays this
        /// month, consolidated as kind "3" and reconciled with holiday items already designated for
        /// payment.
        /// </summary>
        public List<PrtlPrescasyD4Res> SvatkyNabidkaKProplaceni
        {
            get
            {
            var data_p_odpr_ve_sv = GetOdpracVeSvatek();
            // sloučení do jednoho listu
            var data_p_p = new List<PrtlPrescasyD4Res>();
            data_p_p.AddRange(SvatkyPrevedene.Clone());
            data_p_p.AddRange(data_p_odpr_ve_sv);
            // konsolidace
            var priv_p = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "3");
            var res = priv_p.Konsolidace(data_p_p);
            var pres_svat = new PraceSvatekD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, DatOd.PrvniDen());
            pres_svat.SlouceniSplacenymi(ref res, SvatkyUrceneKPropl);
            return res;

            }
        }

        /// <summary>
        /// Set when the calculation runs on a tested pass record; together with validated data it
        /// makes the object read-only.
        /// </summary>
        public Dch_Casy.Str_Dch_Casy? TestovanyPruchod { get; private set; }

        public bool ReadOnly
        {
            get
            {
                return TestovanyPruchod.HasValue || ValidadovanaData != null;
            }
        }

        /// <summary>
        /// Vypracované intervaly melo
        /// </summary>
        public OdpracovaneIntervalyD4 OdpracovaneIntervalyOkolniObdobi { get; private set; }
        /// <summary>
        /// denní souhrny melo
        /// </summary>
        public DenniSumyD4 DenniSumyOkolniObdobi { get; private set; }
        /// <summary>
        /// nastavení paušál a TL
        /// </summary>
        public OdmenyZapisSettingD4 OdmenyZapisSettings { get; private set; }
        /// <summary>
        /// prvek obsahující nastavení přenosu odpracované doby
        /// </summary>
        public PrenosOdprDobySettingD4 PrenosOdpracDobySetting { get; private set; }

        /// <summary>
        /// Settings for recording risk; they are read elsewhere in the class.
        /// </summary>
        public RizikoPorizovaniSettingD4 RizikoPorizovaniSetting { get; private set; }
        
        /// <summary>
        /// ukazatel ke Zkrácenému úvazku povolující prvek, kdy má zaměstnanec ZÚ v období kratší než je v KMENu (nepřenáší pro nárok)
        /// </summary>
        public bool UzavreneObdobiZkracenUvazky { get; internal set; }

        /// <summary>
        /// Governs whether saved overtime may be turned into an extraordinary reward; both overtime
        /// offer methods check its Enabled flag.
        /// </summary>
        public MimoradnaOdmenaMistoPrescasuSettingsD4 MimoradnaOdmenaMistoPrescasuSettings { get; private set; }

        /// <summary>
        /// When Enabled, Prepare runs _terminalovePrepare instead of the standard break and shift
        /// steps.
        /// </summary>
        public ExterniTerminalSettingsD4 ExterniTerminalSettings { get; private set; }

        /// <summary>
        /// Builds one planned shift per calendar day of the employment that falls in the requested
        /// range. The range is first clipped to the employment dates; null employment dates compare
        /// as false and so leave the range unchanged. Returns an empty list when employment ends
        /// before the range starts or starts after it ends.
        /// </summary>
        public List<SmenaPlanovana> GetIntervalySmen(decimal os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do)
        {
            var norm_sm = new List<SmenaPlanovana>();
            var ld_od = ad_od;
            var ld_do = ad_do;
            if (Zamestnanec.PracPom.Datum_ukonc < ld_od ) return norm_sm;
            if (Zamestnanec.PracPom.Datum_nastupu > ld_do) return norm_sm;
            if (Zamestnanec.PracPom.Datum_nastupu > ld_od) ld_od = Zamestnanec.PracPom.Datum_nastupu.Value;
            if (Zamestnanec.PracPom.Datum_ukonc < ld_do) ld_do = Zamestnanec.PracPom.Datum_ukonc.Value;

            var pracSv = new Funkce.PracdnySvatky(os_cislo, cislo_pom, ld_od, ld_do, true);

            foreach (var rr in pracSv.Get().Ddny.Where(aa => aa.Datum >= ld_od && aa.Datum <= ld_do))
            {
                var ns = new SmenaPlanovana()
                {
                    Interval = new TimeRange(rr.PocatekKonec.Interval.Start, rr.PocatekKonec.Interval.End)
                };

                ns.DenPrisl = rr.Datum;
                // When the calendar gives no interval but a start in minutes, the interval is
                // built from it. For example, Zacatek = 360 and Delka = 8 give 06:00 to 14:00 on
                // that day.
                if (ns.Interval.Start == default && rr.Zacatek > -1)
                {
                    ns.Interval = new TimeRange(ns.DenPrisl.AddMinutes(rr.Zacatek.Value), ns.DenPrisl.AddMinutes(rr.Zacatek.Value).AddHours((double)rr.Delka.GetValueOrDefault()));
                }

                ns.Svatek = rr.Svatek;
                // A missing shift length becomes zero hours.
                ns.Delka = TimeSpan.FromHours((double)(rr.Delka == null ? (decimal)0 : (decimal)rr.Delka));
                norm_sm.Add(ns);

            }
            return norm_sm;
        }

        /// <summary>
        /// Uses the object's own employee, employment and period fields.
        /// </summary>
        public List<SmenaPlanovana>GetIntervalySmen()
        {
            return GetIntervalySmen(_os_cislo, _cislo_pom, _od, _do);
        }
        /// <summary>
        /// Používáme v případě, že nacházíme v období, které má dochazku do Cistého výkazu, a je v této dochazce shodná, jako aktuální
        /// </summary>
        public bool UseDbCistyVykaz
        {
            get
            {
                // Stored data is used for closed periods or blocked recalculation, unless
                // recalculation of overtime and the net report is explicitly requested.
                return (UzavreneObdobi || Schvalovani.PrepocetBlocked) && !PrepocetPrescasuACistehoVykazu;
            }
        }
        /// <summary>
        /// Blokace dat v editačních prvcích, umístěna do Funknce.Schvalování
        /// </summary>
        public bool Editable
        {
            get
            {
                return !UzavreneObdobi && Schvalovani.EditForm;
            }
        }

        public bool StravnePelberexAktivni
        {
            get
            {
                // True only for the Pelberex variant and for employees who take meals.
                return (ParametryDochazky.PELBEREX_VARIANTA && Zamestnanec.MaStravovani);
            }
        }

        /// <summary>
        /// Prepares primary data. With UseDbCistyVykaz it only loads the stored report; otherwise
        /// it runs the pipeline, whose order matters because later steps read the shifts and
        /// intervals written by earlier ones. Any exception is rethrown with the failing method
        /// name and the original kept as inner exception.
        /// </summary>
        public void Prepare()
        {
            try
            {
                
                if (!UseDbCistyVykaz)
                {
                    // Runs before the raw data is read.
                    _upravaProValidaci();
                    // načteme vstupní data
                    DataPrimarni = GetRawDataConversion();

                    // odstraníme pomocné kódy, pokud se vyskytnou v záznamu raw dat
                    _remove_pruchody_k_ignorovani();
                    // prepare terminalovych dat
                    if (ExterniTerminalSettings.Enabled)
                    {
                        _terminalovePrepare();
                    }
                    else
                    {
                    // generování přestávek
                    _int_s_prestavkama = _generujPrestavky();
                    // Shift days must be assigned before the raw data is adjusted with the
                    // generated breaks.
                    _prirazeniSmenyDni();
                    _upravaRawData(DataPrimarni, _int_s_prestavkama);
                    }
                    
                    // upravíme intervaly podle nastavení zaokrouhlení
                    _zaokrouhlitOdpracIntervaly();
                    
                    // Doplnění absencí
                    _doplnitAbsence();
                    //příchody po celé noci až z práce, uprv. intervaly svátku
                    _upravaRawData(DataPrimarni, _int_s_prestavkama, true);

                    // smenově vyplácené přípřlatky
                    _smennePriplatky();

                    if (IsEltavel)
                    {
                        _upravitKonceSluzebekEltavel();
                    }
                    // Absences and business trips are split by shift only after Eltavel trip ends
                    // have been adjusted.
                    _rozdelitAbsenceSluzCestyPodleSmen();
                    
                    _autGenerovaniOdprDoby();
                    _doplnitNahraduZaSvatek();
                    // Shift assignment and the raw-data adjustment are repeated because generated
                    // work time and holiday replacement add new records.
                    _prirazeniSmenyDni();
                    _upravaRawData(DataPrimarni, _int_s_prestavkama, true);

                    _upravitKonceSluzebek();
                    _intervalySvatky();
                    _posledniPruchodNabidka();
                    _stravnePelberexAutomatickyPripravit();
                    // Returning here means the stored report is loaded only on the other branch.
                    return;
                }
                _load_vykaz_z_db();
            }
            catch (Exception ex)
            {
                throw new Exception("V přípravné fázi načítání dat došlo k chybě: " + ex.Message + " v " + ex.TargetSite?.Name, ex);
            }
        }

        /// <summary>
        /// Terminal preparation. Records that are not from the configured terminal (terminal "6"
        /// excepted), or that have evidence start codes, are moved to DataSekundarni. For terminals
        /// "3", "5" and "6", end codes are raised to higher-priority codes, evidence records are
        /// set aside, and primary intervals are stretched from secondary ones. Absence records are
        /// returned to the primary data at the end.
        /// </summary>
        private void _terminalovePrepare()
        {
         var etSettings = ExterniTerminalSettings;
            // generování přestávek
            _int_s_prestavkama = _generujPrestavky();
            _prirazeniSmenyDni();
            // Passing null means no break intervals are applied in this adjustment.
            _upravaRawData(DataPrimarni, null);
            DataPrimarni.Move(DataSekundarni, aa => 
            !aa.ExtTerminal.Contains(etSettings.Terminal) && aa.ExtTerminal != "6"
                || DchKody.Where(bb=>bb.Evidencni).Select(cc=>cc.Vyr_kod).Contains(aa.KodStart));
           
            if (Zamestnanec.ParametryDochazky.ExterniTerminal == "3" || Zamestnanec.ParametryDochazky.ExterniTerminal == "5" || Zamestnanec.ParametryDochazky.ExterniTerminal == "6")
            {
                // Terminal "6" switches to manual mode, where arrivals are rebuilt from departure
                // records instead of from code 1 records.
                bool rucni = Zamestnanec.ParametryDochazky.ExterniTerminal == "6";
                int? vyssi_priorita_start = null;
                int? vyssi_priorita_konec = null;
                // Returns the primary start and end codes and the evidence codes, and fills the
                // higher-priority codes through ref.
                var setPruchody = PrimarniKodyPodleTerminalu(Zamestnanec.ParametryDochazky.ExterniTerminal, ref vyssi_priorita_start, ref vyssi_priorita_konec);
                var prim_start_kod = setPruchody.Item1;
                var prim_end_kod = setPruchody.Item2;
                var evidencniKody = setPruchody.Item3;
                var presun = new List<IntervaloveD4>();
                if (vyssi_priorita_start.HasValue || vyssi_priorita_konec.HasValue)
                {
                DataPrimarni
                    .Select(aa=>aa.DenPrislSmeny).Distinct().ToList().ForEach(denSmeny =>
                    {
                        var data_fin = DataPrimarni
                            .Where(aa => aa.DenPrislSmeny == denSmeny).OrderBy(bb => bb.Interval.Start).ToList();

                        // The paired checks cover both outcomes of OdpracovaneProElektro, so the
                        // condition holds whenever a record that day carries either
                        // higher-priority code.
                        if (true == (FormatujKod.OdpracovaneProElektro(vyssi_priorita_konec?.ToString()) && data_fin.Any(aa => aa.KodEnd == vyssi_priorita_konec))
                            || true == (FormatujKod.OdpracovaneProElektro(vyssi_priorita_start?.ToString()) && data_fin.Any(aa => aa.KodStart == vyssi_priorita_start))
                            || true == (false == FormatujKod.OdpracovaneProElektro(vyssi_priorita_start?.ToString()) && data_fin.Any(aa => aa.KodStart == vyssi_priorita_start))
                            || true == (false == FormatujKod.OdpracovaneProElektro(vyssi_priorita_konec?.ToString()) && data_fin.Any(aa => aa.KodEnd == vyssi_priorita_konec))
                           )
                        {
                            data_fin.Where(aa => vyssi_priorita_start.HasValue && aa.KodStart == prim_start_kod).ToList().ForEach(aa => presun.Add(aa));
                            // On such days the primary end code is replaced by the higher-priority
                            // end code.
                            data_fin.Where(aa => vyssi_priorita_konec.HasValue && aa.KodEnd == prim_end_kod)
                                .ToList().ForEach(aa => { aa.KodEnd = vyssi_priorita_konec.Value; });
                        }
                    });
                }
                // Only for open-ended employment: records ending on or after the start date whose
                // end code falls in the same OdpracovaneProElektro class as the higher-priority
                // code take that code.
                DataPrimarni
                    .Where(aa => 
                    Zamestnanec.PracPom.Datum_ukonc == null 
                    && vyssi_priorita_konec.HasValue 
                    && aa.DenPrislSmeny.Value.Add(aa.Interval.End.TimeOfDay) >= Zamestnanec.PracPom.Datum_nastupu
                    && FormatujKod.OdpracovaneProElektro(aa.KodEnd.ToString()) == FormatujKod.OdpracovaneProElektro(vyssi_priorita_konec.ToString()))
                    .ForEach(aa=>aa.KodEnd = (int)vyssi_priorita_konec);

                // Evidence-coded records and records whose start code equals their end code leave
                // the primary data.
                DataPrimarni.Move(DataSekundarni, aa =>
                    (evidencniKody?.Contains(aa.KodStart) ?? false)
                    || (evidencniKody?.Contains(aa.KodEnd) ?? false)
                    || (aa.KodStart == aa.KodEnd)
                   );

                if (DataPrimarni.Count() > 0 && DataSekundarni.Count() > 0 && !rucni)
                {
                    // Each secondary code 1 record extends the end of the first primary record
                    // that starts or ends at its start.
                    DataSekundarni.Where(aa => aa.KodStart == 1).ToList().ForEach(a =>
                    {
                        var prvek =DataPrimarni.FirstOrDefault(aa =>
                            
                        aa.Interval.Start == a.Interval.Start
                            
                            || aa.Interval.End == a.Interval.Start);

                        if(prvek!=null)
                            prvek.Interval.End = a.Interval.End;

                    }
                    );
                }
                if (rucni)
                {
                    // Code 48 records are dropped before arrivals are matched.
                    DataPrimarni.RemoveAll(aa => aa.KodStart == 48);
                    var prix_kod = DchKody.Where(aa => aa.PrichodKod).Select(bb => bb.Vyr_kod).ToList();
                    var odch_kod = DchKody.Where(aa => aa.OdchodKod).Select(bb => bb.Vyr_kod).ToList();
                    foreach (var p in DataPrimarni.Where(aa=> prix_kod.Contains(aa.KodStart)).Select((prvek, i) => new { prvek, i }).ToList())
                    {
                        // Departures ending within 1439 minutes after the arrival's end, latest
                        // first.
                        var odchody = DataSekundarni.Where(aa => 
                        odch_kod.Contains(aa.KodEnd)
                        && aa.Interval.End <= p.prvek.Interval.End.AddMinutes(1440 - 1) && aa.Interval.End >= p.prvek.Interval.End).OrderByDescending(aa => aa.Interval.End).ToList();
                        if (odchody.Count > 0)
                        {
                            // The arrival is extended by at most 60 minutes. For example, an
                            // arrival ending at 08:00 with a departure at 15:30 ends at 09:00; a
                            // departure at 08:40 gives 08:40.
                            if((odchody[0].Interval.End - p.prvek.Interval.End).TotalMinutes>60)
                            p.prvek.Interval = new TimeRange(p.prvek.Interval.Start, p.prvek.Interval.End.AddMinutes(60));
                            else
                            p.prvek.Interval = new TimeRange(p.prvek.Interval.Start, odchody[0].Interval.End);
                        }
                    }

                }
                // Absence records set aside above return so the later absence steps see them.
                DataSekundarni.Move(DataPrimarni, aa => DchKody.Where(bb => bb.IsAbsence).Select(bb=>bb.Vyr_kod).Contains(aa.KodStart));
            }
        }

        private void _posledniPruchodNabidka()
        {

            // Runs last in Prepare so the offer of a last-departure insertion is built from the
            // fully prepared data.
            NabidkaVlozeniPoslOdchodu = new NabidkaVlozeniPoslOdchoduD4(this);
            
        }
    }
}
