/*
 * Collects the attendance errors and warnings for one employee's period and stores them, and also
 * holds the processor's settings, result properties and constructors. GetChyby works on the days
 * already filled into DataPoDnech. It first gathers per-day findings from passes, clean intervals,
 * warnings, required notes and risk, then checks the whole period: the yearly overtime limit, the
 * monthly fund and an unfinished last interval. It then adds the results of the private helpers
 * for rest between shifts, weekly overtime, required attachments and the DPP/DPC limits.
 * GetAndSaveChyby replaces the stored errors with a fresh result, and SaveDchSumacniTabulky fixes
 * the order of load, prepare, fill and save.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4 
    {
        private ParametryDochazky _par_doch = new ParametryDochazky();
        private List<DchKod> _dch_kody = new List<DchKod>();        
        private List<Str_dch_den_suma> DenniSumyObdobi = new List<Str_dch_den_suma>();
        private StravnePelberexD4 _stravnePelberex = new StravnePelberexD4();
        /// <summary>
        /// Filled in the constructor, and only when IsEltavel is true; otherwise it stays empty.
        /// </summary>
        private List<int> _kod_home_office = new List<int>();        
        private List<Pohotovosti.Pohotovost> _pohotovostiZadane = new List<Pohotovosti.Pohotovost>();
        /// <summary>
        /// Loaded in the constructor from ParametryDochazky.DochazkaD4_KodyPoznamek. GetChyby uses
        /// these codes to report a missing note on days where an interval starts with one of them
        /// and PozVyp is false.
        /// </summary>
        private List<int> _kody_vynuceni_poznamky = new List<int>();
        private List<DchDenRucneD4> RizikoPorizovaniData = new List<DchDenRucneD4>();


        public Dictionary<int, TimeSpan> PohotovostiRozsirenePodleKodu { get; private set; } = new Dictionary<int, TimeSpan>();


        public List<IntervaloveD4> DataPrimarni { get; set; } = new List<IntervaloveD4>();
        public List<IntervaloveD4> DataSekundarni { get; set; } = new List<IntervaloveD4>();

        /// <summary>
        /// Builds the error list in a fixed order: per-day findings for each day, then period-wide
        /// checks, then the helper checks. Only pass errors are deduplicated, so other sources can
        /// repeat an entry for the same date.
        /// </summary>
        public List<DchChybaD4> GetChyby()
        {
            List<DchChybaD4> res = new List<DchChybaD4>();
            // For a closed period, or when approval blocks recalculation, the stored errors are
            // returned instead of recomputed ones, so the result matches what was saved.
            if (UzavreneObdobi || Schvalovani.PrepocetBlocked)
            {
                res.AddRange(DchChybaD4.Retrieve(OsCislo, CisloPom, Obdobi));
                return res;
            }
            foreach (DenD4 den in DataPoDnech.Dny)
            {
                // A pass error is added only if no entry with the same date, type and time exists
                // yet. Two passes at 08:00 on the same day with the same error therefore yield one
                // entry.
                den.Pruchody.Where(aa => aa.TypChyby != null).ToList().ForEach(aa =>
                {
                    DchChybaD4 chyba = new DchChybaD4() { Datum = den.Den, Chyba = aa.TypChyby.Value, Cas = aa.Cas };
                    if (res.FindIndex(a2 => a2.Datum == chyba.Datum && a2.Chyba == chyba.Chyba && a2.Cas == aa.Cas) < 0)
                        res.Add(chyba);
                });

                if (den.NarizenyPrescasChyba != null)
                {
                    DchChybaD4 chyba = new DchChybaD4()
                    {
                        Datum = den.Den,
                        Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyNarizenyPrescas
                    };
                    res.Add(chyba);
                }

                foreach (PruchodZobrazeniD4.PruchodD4TypChyby varovani in den.Varovani)
                {
                    DchChybaD4 chyba = new DchChybaD4()
                    {
                        Datum = den.Den,
                        Chyba = varovani
                    };
                    res.Add(chyba);
                }

                //Chybějící výkaz
                if (den.FondTS.TotalMinutes > 0)
                {
                    // A day with a positive fund but no worked time, no absence and no clean
                    // intervals counts as missing a report. For example, fund 480 min, worked 0,
                    // absence 0 and no intervals gives BezVykazu, while a single clean interval
                    // prevents it even if its time is zero.
                    if (den.OdpracTS.TotalMinutes == 0 && den.AbsenceTS.TotalMinutes == 0 && den.CisteIntervaly.Count == 0)
                    {
                        DchChybaD4 chyba = new DchChybaD4()
                        {
                            Datum = den.Den,
                            Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.BezVykazu
                        };
                        res.Add(chyba);
                    }
                }
                // Each clean interval with a non-zero TypChyby adds its own entry, with no
                // deduplication.
                den.CisteIntervaly.Where(aa => aa.TypChyby != 0).ToList().ForEach(aa =>
                {
                    DchChybaD4 chyba = new DchChybaD4()
                    {
                        Datum = den.Den,
                        Chyba = aa.TypChyby
                    };
                    res.Add(chyba);
                });               


                //Nevyplněná poznámka
                if (_kody_vynuceni_poznamky.Count > 0)
                {
                    // The codes are made distinct per day. Two intervals with the same
                    // required-note code give one error, and two different codes give two errors
                    // on the same date.
                    den.CisteIntervaly.Where(aa => _kody_vynuceni_poznamky.Contains(aa.KodStart) && den.PozVyp == false).
                        Select(aa => aa.KodStart).
                        Distinct().ToList().ForEach(aa =>
                    {                        
                        DchChybaD4 chyba = new DchChybaD4()
                        {
                            Datum = den.Den,
                            Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.NevyplnenaPoznamka
                        };
                        res.Add(chyba);
                    });
                }

                if (den.RizikoChyba != null)
                {
                    DchChybaD4 chyba = new DchChybaD4()
                    {
                        Datum = den.Den,
                        Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpaneRiziko
                    };
                    res.Add(chyba);
                }
            }

            // If PrescasySumy is null, the lifted comparison is false and no error is added. A
            // negative remainder means the yearly limit is exceeded, and the error is dated at the
            // period end.
            if (PrescasySumy?.DelkaZbytekLimituRok < 0)
            {               
                DchChybaD4 chyba = new DchChybaD4()
                {
                    Datum = DatDo,
                    Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyRocniLimit
                };
                res.Add(chyba);
            }

            if (DataPoDnech?.Sumy.FondTS.TotalMinutes > 0)
            {
                TimeSpan fond = DataPoDnech.Sumy.FondTS;
                // The required time counts worked time, absence and substitute leave together. For
                // example, fund 9600 min against 9000 + 480 + 0 = 9480 min gives
                // MesicniFondNenaplnen, which carries no duration.
                TimeSpan doba = DataPoDnech.Sumy.OdpracTS + DataPoDnech.Sumy.AbsenceTS + DataPoDnech.Sumy.NahradniVolnoTS;
                if (fond > doba)
                {
                    // existuje chybějící doba do výše fondu
                    DchChybaD4 chyba = new DchChybaD4()
                    {
                        Datum = DatDo,
                        Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.MesicniFondNenaplnen
                    };
                    res.Add(chyba);
                }
            }

            // Takes the latest stored pass with a positive Id. If its code is non-zero and differs
            // from the first departure code (IsOdchod), the last interval was opened but never
            // closed; this is reported only when the pass falls within DatOd..DatDo.
            Dch_Casy.Str_Dch_Casy absPosl = _ist_casy.OrderBy(aa => aa.Cas).Where(aa => aa.Id > 0).LastOrDefault();
            if (absPosl.Kod != 0 && absPosl.Kod != DchKody.FirstOrDefault(aa => aa.IsOdchod).Vyr_kod)
            {
                if ((absPosl.Cas.Date <= DatDo) && (absPosl.Cas.Date >= DatOd))
                {
                    DchChybaD4 chyba = new DchChybaD4()
                    {
                        Datum = absPosl.Cas,
                        Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.NeukoncenyPosledniInterval
                    };
                    res.Add(chyba);
                }
            }

            // Zkontrolovat mezi-směnná volna
            res.AddRange(_mezismenna_volna_chyby());

            // Zkontrolovat týdenní limity přestasu
            res.AddRange(_limit_tydennich_prescasu());

            // Povinné přílohy ke kódům
            res.AddRange(_povinne_prilohy_ke_kodum());

            // Čerpání nad DPP
            res.AddRange(_dpp_cerpani());

            // Čerpání nad DPC
            res.AddRange(_dpc_cerpani());

            return res;
        }

        /// <summary>
        /// A negative DPP recap difference means the limit was exceeded. The entry carries that
        /// negative difference in Doba, for example -120 min.
        /// </summary>
        private List<DchChybaD4> _dpp_cerpani()
        {
            List<DchChybaD4> lch = new List<DchChybaD4>();

            if (DPPRekapitulace != null && DPPRekapitulace.Rozdil < TimeSpan.Zero)
            {
                DchChybaD4 cilacek = new DchChybaD4()
                {
                    Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyLimitDPP,
                    Datum = DatDo,
                    Doba = DPPRekapitulace.Rozdil
                };
                lch.Add(cilacek);
            }

            return lch;
        }
   
        /// <summary>
        /// Same rule as the DPP check, applied to the DPC recap and its own error type.
        /// </summary>
        private List<DchChybaD4> _dpc_cerpani()
        {
            List<DchChybaD4> lch = new List<DchChybaD4>();

            if (DPCRekapitulace != null && DPCRekapitulace.Rozdil < TimeSpan.Zero)
            {
                DchChybaD4 cilacek = new DchChybaD4()
                {
                    Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyLimitDPC,
                    Datum = DatDo,
                    Doba = DPCRekapitulace.Rozdil
                };
                lch.Add(cilacek);
            }

            return lch;
        }

        /// <summary>
        /// Checks each planned week against the weekly overtime limit in MezismennaVolnaSettings.
        /// </summary>
        private List<DchChybaD4> _limit_tydennich_prescasu()
        {
            List<DchChybaD4> res = new List<DchChybaD4>();

            // Load daily result list
            List<Tuple<DateTime, TimeSpan>> dny_rozdily = new List<Tuple<DateTime, TimeSpan>>();

            DataPoDnech.Dny.ForEach(aa => dny_rozdily.Add(Tuple.Create(aa.Den, aa.RozdilTS)));
            // Days from the surrounding periods are added so that a week crossing the period
            // boundary is counted in full; their rozdil values are minutes.
            DenniSumyOkolniObdobi.ForEach(aa => dny_rozdily.Add(Tuple.Create(aa.datum, TimeSpan.FromMinutes(aa.rozdil))));

            // Go thru planned week intervals
            MezismennaVolnaSettings.IntervalyTydnu.ForEach(aa =>
            {
                // The week bounds are inclusive, and both positive and negative daily differences
                // are summed, so a short day offsets overtime. For example, with an 8 h limit,
                // days of +300, +300 and -60 min give 540 min, and the error records Doba = 60 min
                // dated Start to End.
                TimeSpan prescas_v_tydnu = TimeSpan.FromMinutes(dny_rozdily.Where(bb => bb.Item1 >= aa.Start && bb.Item1 <= aa.End)
                    .Sum(bb => bb.Item2.TotalMinutes));

                if (prescas_v_tydnu > MezismennaVolnaSettings.PrescasVTydnuLimit)
                {
                    res.Add(new DchChybaD4()
                    {
                        Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.TydenniLimitPrescasuPrecerpan,
                        Datum = aa.Start,
                        DatumDo = aa.End,
                        Doba = prescas_v_tydnu - MezismennaVolnaSettings.PrescasVTydnuLimit
                    });
                }
            });

            return res;
        }

        /// <summary>
        /// Reports each pass in the period that uses a code requiring an attachment but has none
        /// linked to the attendance request.
        /// </summary>
        private List<DchChybaD4> _povinne_prilohy_ke_kodum()
        {
            List<DchChybaD4> res = new List<DchChybaD4>();

            // The parameter must be a comma list of digits only; any other character throws rather
            // than being skipped. An empty or missing value disables the check.
            string paritr = Parametry.ParametrCti("KodyPovinnaPriloha");
            if (string.IsNullOrEmpty(paritr))
            {
                return res;
            }
            if (!paritr.All(c => char.IsDigit(c) || c == ','))
            {
                throw new Exception(paritr + " - Parametr KodyPovinnaPriloha obsahuje neplatné znaky, povolené jsou pouze čísla a čárky.");
            }
            // Attachments hang off the period's "dochazka" request. Without one (id 0) nothing is
            // checked, and no error is reported.
            int idPoz = Pozadavky.Pozadavek.Exists(OsCislo, CisloPom, "dochazka", Obdobi);
            if (idPoz == 0)
            {
                return res;
            }

            // Empty entries are removed, so "12,,15," gives [12, 15].
            List<int> kody = paritr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(aa => Convert.ToInt32(aa)).ToList();
            // The range runs from the first moment of Obdobi to the last minute of its last day,
            // in the 17-character string format the code uses for times.
            string sqlquery = @"select id, cas, kod from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @start and @end and kod in(@kody)";
            ParametryPrikazu sParam = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoString("start", Obdobi.DateTimeToString17()),
                new VelmeZoString("end",Obdobi.PosledniDenMinuta().DateTimeToString17()),
                new VelmeZoString("kody", kody)
            };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlquery, sParam))
            {
                while (dr.Read())
                {
                    int idPruchodu = GetNullOrData.GetInt32(dr, 0, 0);
                    DateTime cas = GetNullOrData.GetDateTimeFromString17(dr, 1, DateTime.MinValue);
                    int kod = GetNullOrData.GetInt32(dr, 2, 0);
                    // Attachments are matched by owner strings built from the request id and the
                    // pass id, for example "id_poz=42" and "idPruchodu=7". A count of zero adds an
                    // error dated at the pass time. This query runs once per row while the reader
                    // is still open.
                    string sqlquery2 = "select count(*) from prilohy where vlastnik='workfl_hl' and vazba_vlastnik=@id_vlastnik and vazba_vlastnik_dw=@id_vlastnik_dw";
                    ParametryPrikazu pars = new ParametryPrikazu()
                    {
                        new VelmeZoString("id_vlastnik", "id_poz=" + idPoz.ToString()),
                        new VelmeZoString("id_vlastnik_dw", "idPruchodu=" + idPruchodu.ToString())
                    };
                    int pocet = Convert.ToInt32(SqlPrikaz.ExecuteScalar<int>(sqlquery2, ref pars));
                    if (pocet == 0)
                    {
                        DchChybaD4 chyba = new DchChybaD4()
                        {
                            Datum = cas,
                            Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.NesplnPocetPriloh
                        };
                        res.Add(chyba);
                    }
                }
            }

            return res;
        }
        
        /// <summary>
        /// Deletes the period's stored errors before inserting, so repeated runs do not accumulate
        /// duplicates.
        /// </summary>
        public void GetAndSaveChyby()
        {
            DchChybaD4.DbDelete(OsCislo, CisloPom, Obdobi);
            var chyby = GetChyby();
            foreach (DchChybaD4 chyba in chyby)         
                chyba.DbInsert(OsCislo, CisloPom);            
        }

        /// <summary>
        /// Seznam datumů, které jsou v rámci období svátky.
        /// </summary>
        public List<DateTime> Svatky
        {
            get { return _svatky; }
            set { _svatky = value; }
        }

        private List<DateTime> _svatky = new List<DateTime>();

        public int PlnyFondPodleZakUvazku { get; private set; }
        public PPDSettingD4 PPDSettings { get;private set;}
        public AbsenceOrezavaniSettingsD4 AbsenceOrezavaniSettings { get;  private set; }
        public VypocetNadFondHodinSettingsD4 VypocetNadFondHodinSettings { get; private set; }
        public List<Tuple<TypUseku, int>> SluzcestyUsekyKody { get; set; }
        /// <summary>
        /// Throws until DataPoDnech has been processed. For reduced hours handled by week, it sums
        /// each week's NadFond. Otherwise it subtracts the period fund from the full statutory
        /// fund, for example 10080 - 8400 = 1680 min; fractions are cut to whole minutes.
        /// </summary>
        public TimeSpan FondNadUvazekDoPlnehoZakonnehoFondu
        {
            get
            {
                if (this.DataPoDnech == null)
                    throw new Exception("Nejsou zpracovány DataPoDnech");
                if (this.Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this))
                {
                    return TimeSpan.FromMinutes((int)PrescasyPrepare.TydnyProZkraceneUvazky.Sum(aa => aa.NadFond.TotalMinutes));
                }
                else
                {
                    return TimeSpan.FromMinutes(PlnyFondPodleZakUvazku - (int)DataPoDnech.Sumy.FondTS.TotalMinutes);
                }
            }
        }
        public List<SmenaPlanovana> Smeny
        {
            get { return _smeny; }
            set { _smeny = value; }
        }
        /// <summary>
        /// Returns the planned shift for the day. By default it lengthens the shift end by the
        /// primary-data breaks that lie strictly inside the shift, for example 06:00–14:00 with a
        /// break 10:00–10:30 becomes 06:00–14:30. A break touching the shift start or end is not
        /// counted. The new interval is assigned to the object held in Smeny, so callers that read
        /// Smeny later see it.
        /// </summary>
        public SmenaPlanovana GetSmenu(DateTime aDen, bool posunKonceOPrestavku = true)
        {
            SmenaPlanovana sm = Smeny.Where(aa => aa.DenPrisl == aDen).FirstOrDefault();
            if (posunKonceOPrestavku && sm != null)
            {
                int posunKonceSmeny = (int)DataPrimarni.Where(aa => aa.DenPrislSmeny == aDen).SelectMany(aa => aa.PrestavkyIntervaly)
                    .Where(a2 => a2.End < sm.Interval.End && a2.Start > sm.Interval.Start).Sum(a3 => a3.Duration.TotalMinutes);
                DateTime konecSmeny = sm.Interval.End.AddMinutes(posunKonceSmeny);
                TimeRange novyRozsahSmeny = new TimeRange(sm.Interval.Start, konecSmeny);
                sm.Interval = novyRozsahSmeny;
            }
            return sm;
        }
        // Vrací odpolední příplatek
        public TimeSpan Odpoledni => TimeSpan.FromMinutes((int)DataPrimarni.Sum(aa => aa.Odpoledni.TotalMinutes));
        // Vrací noční příplatek
        public TimeSpan Nocni => TimeSpan.FromMinutes((int)DataPrimarni.Sum(aa => aa.Nocni.TotalMinutes));
        public List<DchCistyVykazD4> OdpoledniPriplatky
        {
            get { throw new Exception("Dosud nebylo provedeno zpracování docházky, metoda 'Zpracovani'"); }
        }
        public List<DchCistyVykazD4> NocniPriplatky
        {
            get { throw new Exception("Dosud nebylo provedeno zpracování docházky, metoda 'Zpracovani'"); }
        }
        public List<IntervalSPrirazenim> CeleVykazaneSmeny
        {
            get { return _cele_vyk_smeny; }
        }
        public List<DchRekapitulaceItem> Rekapitulace
        {
            get { return _rekapitulace; }
            internal set { _rekapitulace = value; }
        }
        public List<DchRekapitulacePriplItem> RekapitulacePriplatku
        {
            get { return _rekapitulacePripl; }
            internal set { _rekapitulacePripl = value; }
        }

        public bool PrestavkyDoIntervaluProZobrazeni { get; set; }
        public ValidationDataD4 ValidadovanaData { get; set; }
        public PrescasySettingD4 PrescasySetting { get; private set; }
        public StrZam Zamestnanec { get; private set; }

        public TimeSpan PresUvazek { get; private set; }
        public PrtlPrescasySumaD4Res PrescasySumy { get; private set; }
        public PrtlSvatkySumaD4Res SvatkySumy { get; private set; }
        public PrescasyPrepareD4 PrescasyPrepare { get; internal set; }
        public MimoradnaOdmenaMistoPrescasuD4 MimoradnaOdmenaMistoPrescasu { get; private set; } = new MimoradnaOdmenaMistoPrescasuD4();
        public bool IsEltavel { get;internal set; }
        public bool IsLORVARIX { get; internal set; }
        public bool IsLORVARIX_DALLETOR { get; internal set; }
        public bool IsLORVARIX_HOLDING { get; internal set; }
        public bool IsLORVARIX_FACILITY { get; internal set; }
        public bool IsLORVARIX_INDUSTRY { get; internal set; }
        /// <summary>
        /// Dates are cut to midnight. The group sub-flags are looked up only when IsLORVARIX is
        /// true and are otherwise forced to false.
        /// </summary>
        public DochazkaD4(decimal os_cislo, short cislo_pom, DateTime adOd, DateTime adDo, List<SmenaPlanovana> smeny,
            List<IntervaloveD4> rawPruchody, SmennePriplatkySettingD4 setting_smenne_pripl,
            PrestavkySettingD4 prestavky_settings, PreruseniGenerovaniSettingsD4 preruseni_settings)
        {
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            _od = adOd.Date;
            _do = adDo.Date;
            IsEltavel = Zakaznik.IsCurrent("ELTAVEL_GROUP");

            IsLORVARIX = Zakaznik.IsCurrent("LORVARIX_GROUP");
            if (IsLORVARIX)
            {
                IsLORVARIX_DALLETOR = Zakaznik.IsCurrent("DALLETOR");
                IsLORVARIX_HOLDING = Zakaznik.IsCurrent("LORVARIX_HOLDING");
                IsLORVARIX_FACILITY = Zakaznik.IsCurrent("LORVARIX_FACILITY");
                IsLORVARIX_INDUSTRY = Zakaznik.IsCurrent("LORVARIX_INDUSTRY");
            }
            else
            {
                IsLORVARIX_DALLETOR = false;
                IsLORVARIX_HOLDING = false;
                IsLORVARIX_FACILITY = false;
                IsLORVARIX_INDUSTRY = false;
            }

            DataPrimarni = rawPruchody;
            _smeny = smeny;
            _smenne_pripl_settings = setting_smenne_pripl;
            _prestavky_settings = prestavky_settings;
            _preruseni_generovani_settings = preruseni_settings;
            _po_dnech = new DataPoDnech();
            _rekapitulace = new List<DchRekapitulaceItem>();
            _rekapitulacePripl = new List<DchRekapitulacePriplItem>();
            _kodyOdchodu = new List<int>();
            ZpracovaniProvedeno = false;
            // A missing parameter converts to 0, while a non-numeric value throws here.
            _kod_slc = Convert.ToInt32(Parametry.ParametrCti("ZapisSCKod"));
            _kody_vynuceni_poznamky = ParametryDochazky.DochazkaD4_KodyPoznamek();

            if (IsEltavel)
            {
                _kod_home_office.AddRange(new List<int>() { 115, 1152 });
            }
            SledovaneKody = new List<int>();
            PrescasyKPrevodu = new List<PrtlPrescasyD4Res>();
            SvatkyKPrevodu = new List<PrtlPrescasyD4Res>();
            PrescasyUrceneKPropl = new List<PrtlPrescasyD4Res>();
            NarizenyPrescasListAllMesic = new List<PrtlPrescasyD4Res>();
            // The extended ordered-overtime lists are created only when NarizenePrescasyRozsirene
            // is true.
            if (NarizenePrescasyRozsirene)
            {
                NarizenePrescasyUrceneKPropl = new List<PrtlPrescasyD4Res>();
                NarizenePrescasyPrevedene = new List<PrtlPrescasyD4Res>();
                NarizenePrescasyKPrevodu = new List<PrtlPrescasyD4Res>();
            }
            // These helpers receive this instance, so they are built after the fields above have
            // been assigned.
            PPDSettings = new PPDSettingD4(this);
            AbsenceOrezavaniSettings = new AbsenceOrezavaniSettingsD4(true, false);
            PrescasyPrepare = new PrescasyPrepareD4(this);
            SvatkySumy = new PrtlSvatkySumaD4Res();
            _pracList = new PracListD4(this);
            // Takes the first non-null "cislo" from the employee's model rows for Obdobi, or 0
            // when there is none.
            _cisloModelPD = ModelyPdZam.ModelProZam(Obdobi, os_cislo, cislo_pom).AsEnumerable()
                    .Where(row => !row["cislo"].Equals(DBNull.Value)).Select(row => Convert.ToInt16(row["cislo"])).FirstOrDefault();
            if (IsEltavel)
            {
                _modelySpecIntervalyPriplatky = new List<short>();
                // Entries are trimmed and any that do not parse are skipped, so "3, x,7" gives [3,
                // 7]. The special-surcharge flag is set when the employee's model number is in
                // that list.
                string[] spec_modely_pripl = Parametry.ParametrCti("ModelySpecIntervalyPriplatky").Split(new char[] { ',' });
                foreach (string ss in spec_modely_pripl)
                {
                    if (short.TryParse(ss.Trim(), out short cm))
                        _modelySpecIntervalyPriplatky.Add(cm);
                }
                _specModelyPriplatky = _modelySpecIntervalyPriplatky.Contains(_cisloModelPD);
            }
            else
            {
                _specModelyPriplatky = false;
            }
        }
        /// <summary>
        /// Does nothing for a closed period. Parameters and preparation must run before the
        /// approval check. The approval state is loaded only if missing, and a blocked
        /// recalculation stops before anything is written. DataPoDnechFill must run before the
        /// three saves, which read the filled days.
        /// </summary>
        public void SaveDchSumacniTabulky()
        {
            if (UzavreneObdobi) return;
            LoadParametrsZamData(true, true);
            Prepare();
            if (Schvalovani == null)
                GetPozadavekDochazka();
            if (Schvalovani?.PrepocetBlocked == true) return;
            DataPoDnechFill();  
            GetAndSaveDenniSumy();
            GetAndSaveCistyVykaz();
            GetAndSaveZpracovani();
        }
        /// <summary>
        /// Covers a whole month, from the first to the last day of obdobi, and passes null for
        /// shifts, passes and all settings.
        /// </summary>
        public DochazkaD4(decimal os_cislo, short cislo_pom, DateTime obdobi)
            : this(os_cislo, cislo_pom, obdobi.PrvniDen(), obdobi.PosledniDen(), null, null, null, null, null) { }
        public DochazkaD4(decimal os_cislo, short cislo_pom, DateTime adOd, DateTime adDo)
            : this(os_cislo, cislo_pom, adOd, adDo, null, null, null, null, null) { }
        
        public DchZpracovani DchZpracovaniMinMes { get; private set; }
        public List<int> SledovaneKody { get; set; }
    }
}
