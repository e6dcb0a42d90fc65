/*
 * Computes one employee's attendance for a date range, expected to be a whole month, and stores
 * the results. DataPoDnech, the per-day data, feeds nearly everything here: the stored daily sums,
 * the overtime and holiday totals, the bonus recap and the error list. Most steps need
 * DataPoDnechFill to have run first. GetDenniSumy and PracList call it themselves. GetChyby,
 * _zpracPrescasySumy and CreateRekapitulaciPriplatku read DataPoDnech as they find it. The
 * GetAndSave methods delete the stored rows for this employee and range, then insert freshly
 * computed ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Itenso.TimePeriod;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        #region Priv Props
        private decimal _os_cislo;

        private short _cislo_pom;

        /// <summary>
        /// Start of the processed range. Obdobi needs it to equal its own PrvniDen(), and every
        /// query by range and each delete uses it.
        /// </summary>
        private DateTime _od;

        private DateTime _do;

        /// <summary>
        /// Raw passes behind the Data property. The Odpoledni and Nocni totals are summed from this
        /// list, not from DataPoDnech.
        /// </summary>
        private List<IntervaloveD4> _rawPruchody;

        private SmennePriplatkySettingD4 _smenne_pripl_settings;

        private PriplatekSvatekSettingD4 _pripl_svatek_settings;

        private PrestavkySettingD4 _prestavky_settings;

        private StravenkySettingD4 _stravenky_setting;

        private AutomatickySvatekSettingD4 _autSvatek;

        private AbsenceSettingD4 _absenceSetting;

        private AutomatickeGenerovaniSettingD4 _autoOdprDoba;

        private List<IntervalSPrirazenim> _cele_vyk_smeny;

        private List<SmenaPlanovana> _smeny;

        private List<IntervalSPrestavkami> _int_s_prestavkama;

        private DataPoDnech _po_dnech;

        private List<DchRekapitulaceItem> _rekapitulace;

        private List<DchRekapitulacePriplItem> _rekapitulacePripl;

        private List<int> _kodyOdchodu;

        private List<Dch_Casy.Str_Dch_Casy> _ist_casy;

        private List<PruchodZobrazeniTerminalD4> _pruchodyTerminal;

        private int _kod_slc;

        /// <summary>
        /// Static, so one value is shared by every instance in the process.
        /// </summary>
        public static bool ArchivujGenerovaneZaznamy;
        #endregion

        public bool ZpracovaniProvedeno { get; internal set; }

        public DchZpracovani DchZpracovani { get; private set; }

        /// <summary>
        /// Reads Obdobi, so it throws for a range that is not a whole month. It is true when that
        /// month is earlier than the period Dch_Uzaverka reports for this OsCislo.
        /// </summary>
        public bool UzavreneObdobi { get { return Obdobi< Dch_Uzaverka.GetAktObdobi(OsCislo);} }

        public List<IntervalyHrubeD4> PruchodyNeupravene { get; set; }

        public DataPoDnech DataPoDnech
        {
            get { return _po_dnech; }
            internal set { _po_dnech = value; }
        }

        public List<PrtlPrescasyD4Res> NarizenyPrescasListAllMesic { get; internal set; }

        public List<IntervalSPrestavkami> IntervalySPrestavkama
        {
            get { return _int_s_prestavkama; }
        }

        public ParametryDochazky ParDoch
        {
            get { return _par_doch; }
            set { _par_doch = value; }
        }


        public decimal OsCislo { get { return _os_cislo; } }

        private PracListD4 _pracList { get; set; }




        /// <summary>
        /// Deletes first, so a rerun replaces the range instead of adding duplicates. If
        /// GetDenniSumy throws after the delete, the range is left with no rows.
        /// </summary>
        public void GetAndSaveDenniSumy()
        {
            Dch_den_suma.Delete(OsCislo, CisloPom, _od, _do);

            GetDenniSumy().ForEach(aa => Dch_den_suma.Insert(aa));
        }

        /// <summary>
        /// Builds one row per day in DataPoDnech.Dny. It calls DataPoDnechFill first, so the rows
        /// reflect current data and not an earlier fill.
        /// </summary>
        public List<Str_dch_den_suma> GetDenniSumy()
        {
            DataPoDnechFill();

            List<Str_dch_den_suma> res = new List<Str_dch_den_suma>();

            foreach (var den in DataPoDnech.Dny)
            {
                // posunKonceOPrestavku is false, so pl_smena keeps the planned end and is not
                // lengthened by breaks.
                var dohodaDne = GetSmenu(aDen: den.Den, posunKonceOPrestavku: false);

                TimeRange vykSmena = null;

                // vyk_smena runs from the start of the first clean interval to the end of the last
                // one. It stays null when there are no intervals or either bound is null.
                if(den.CisteIntervaly.Count > 0)
                {
                    if(den.CisteIntervaly[0].Start != null && den.CisteIntervaly[den.CisteIntervaly.Count - 1].End != null)
                    vykSmena = new TimeRange(den.CisteIntervaly[0].Start.Value, den.CisteIntervaly[den.CisteIntervaly.Count - 1].End.Value);
                }



                // Each duration is cast to int, which truncates: 90.7 minutes are stored as 90.
                // saldo and prescas are always written as 0. svatek is false when the day has no
                // planned shift.
                Str_dch_den_suma item = new Str_dch_den_suma()
                {
                    os_cislo = this.OsCislo,
                    cislo_pom = CisloPom,
                    datum = den.Den,
                    svatek = dohodaDne?.Svatek ?? false,
                    fond = (int)den.FondTS.TotalMinutes,
                    odprac = (int)den.OdpracTS.TotalMinutes,
                    absence = (int)den.AbsenceTS.TotalMinutes,
                    prestavky = (int)den.PrestavkaTS.TotalMinutes,
                    odpoledni = (int)den.OdpoledniTS.TotalMinutes,
                    nocni = (int)den.NocniTS.TotalMinutes,
                    pohotovost = (int)den.PohotovostTS.TotalMinutes,
                    saldo = 0,
                    prescas =0,
                    rozdil = (int)den.RozdilTS.TotalMinutes,
                    pl_smena = dohodaDne?.Interval,
                    vyk_smena = vykSmena,
                    stravenky = den.Stravenky,
                    obdobi = DateTimeExtensions.PrvniDen(den.Den)
                };

                res.Add(item);
            }
            return res;
        }

        /// <summary>
        /// Obdobi throws unless the range is a whole month. Sums are recomputed only when
        /// PrepocetPrescasuACistehoVykazu is set. Otherwise the PrescasySumy already held is passed
        /// to UpdatePrescasy.
        /// </summary>
        internal void PrescasySumyToDchZpracovani()
        {
            DchZpracovani = new DchZpracovani(OsCislo, CisloPom, Obdobi);
            if(PrepocetPrescasuACistehoVykazu){
               PrescasySumy = _zpracPrescasySumy();
             }

            
            DchZpracovani.UpdatePrescasy(PrescasySumy);
        }
       

        /// <summary>
        /// The order matters. Parameters and preparation come first. Then DataPoDnechFill, because
        /// the overtime sums read DataPoDnech.Sumy and the bonus recap reads DataPoDnech.Dny. Then
        /// the sums and recaps, and last _pracList.Create.
        /// </summary>
        public PracListD4 PracList()
        {

            LoadParametrsZamData(indexujSelected:true, prepocetNaVykazPrescasu:false);

            Prepare();

            DataPoDnechFill();


            PrescasySumyVypocet();
            SvatkySumyVypocet();

            CreateRekapitulaci();
            CreateRekapitulaciPriplatku();

            _pracList.Create();



            return _pracList;
        }


        public short CisloPom
        {
            get { return _cislo_pom; }
        }

        public DateTime DatOd
        {
            get { return _od; }
        }

        public DateTime DatDo { get { return _do; } }


        /// <summary>
        /// Returns _od.PrvniDen() only when _od equals its own PrvniDen() and _do equals its own
        /// PosledniDen(). Any other range throws, and everything that reads Obdobi throws with it.
        /// </summary>
        public DateTime Obdobi { get {if (_od.PrvniDen() == _od && _do.PosledniDen() == _do)
                    return _od.PrvniDen();
                else
                    throw new Exception("Datum od a datum do neodpovídá 1. respektive poslednímu dni v měsící. Nelze určit obdobi");

            } }

        public List<IntervaloveD4> Data
        {
            get { return _rawPruchody; }
            set { _rawPruchody = value; }
        }

        public List<PrtlPrescasyD4Res> PrescasyPrevedene
        {
            get;
            internal set;
        }

        public List<PrtlPrescasyD4Res> PrescasyUrceneKPropl
        {
            get;
            internal set;
        }

        
        public MezismennaVolnaSettingsD4 MezismennaVolnaSettings { get; private set; }        

        public List<PrtlPrescasyD4Res> PrescasyKPrevodu
        {
            get;
            internal set;
        }

        public List<PrtlPrescasyD4Res> SvatkyPrevedene
        {
            get;
            internal set;
        }

        public List<PrtlPrescasyD4Res> SvatkyUrceneKPropl
        {
            get;
            internal set;
        }

        public List<PrtlPrescasyD4Res> SvatkyKPrevodu
        {
            get;
            internal set;
        }

        public SmennePriplatkySettingD4 SmennePriplSettings
        {
            get { return _smenne_pripl_settings; }
            set { _smenne_pripl_settings = value; }
        }

        public PriplatekSvatekSettingD4 PriplatekSvatekSettings
        {
            get { return _pripl_svatek_settings; }
            set { _pripl_svatek_settings = value; }
        }

        public PrestavkySettingD4 PrestavkySettings
        {
            get { return _prestavky_settings; }
            set { _prestavky_settings = value; }
        }

        public StravenkySettingD4 StravenkySetting
        {
            get { return _stravenky_setting; }
            set { _stravenky_setting = value; }
        }

        public AutomatickeGenerovaniSettingD4 AutGenerovaniOdpracDobySettings
        {
            get { return _autoOdprDoba; }
            set { _autoOdprDoba = value; }
        }

        public AutomatickySvatekSettingD4 AutSvatek
        {
            get { return _autSvatek; }
            set { _autSvatek = value; }
        }

        public AbsenceSettingD4 AbsenceSettings
        {
            get { return _absenceSetting; }
            set { _absenceSetting = value; }
        }

        /// <summary>
        /// Appends to RekapitulacePriplatku without clearing it, and adds an item only when its
        /// total is above zero. Calling it twice for the same data lists each bonus twice.
        /// </summary>
        public void CreateRekapitulaciPriplatku()
        {

            // Afternoon and night totals come from the raw passes, not from per-day data.
            if (Odpoledni.TotalMinutes > 0)
            {
                var aa = new DchRekapitulacePriplItem();
                aa.Typ = DchCistyVykazTyp.podpoledni;
                aa.Doba = Odpoledni;
                RekapitulacePriplatku.Add(aa);
            }

            if (Nocni.TotalMinutes > 0)
            {
                var aa = new DchRekapitulacePriplItem();
                aa.Typ = DchCistyVykazTyp.pnocni;
                aa.Doba = Nocni;
                RekapitulacePriplatku.Add(aa);
            }

            // Saturday and Sunday items need Narok to be true. The holiday item below depends only
            // on the Svatky list. A worked holiday on a Saturday is therefore counted in both the
            // psobota and the psvatek items.
            if (PriplatekSobotaSettings.Narok == true)
            {

                // Sums worked minutes over all Saturdays in the range. For example, 480 and 240
                // minutes give one 720-minute item. The cast to int truncates the total, not each
                // day.
                int sum_sob = (int)DataPoDnech.Dny
                    .Where(aa => aa.Den.DayOfWeek == DayOfWeek.Saturday)
                    .Sum(aa => aa.OdpracTS.TotalMinutes);

                if (sum_sob > 0)
                {
                    var aa = new DchRekapitulacePriplItem();
                    aa.Typ = DchCistyVykazTyp.psobota;
                    aa.Doba = TimeSpan.FromMinutes(sum_sob);
                    RekapitulacePriplatku.Add(aa);
                }

            }

            if (PriplatekNedeleSettings.Narok == true)
            {

                int sum_sun = (int)DataPoDnech.Dny
                    .Where(aa => aa.Den.DayOfWeek == DayOfWeek.Sunday)
                    .Sum(aa => aa.OdpracTS.TotalMinutes);

                if (sum_sun > 0)
                {
                    var aa = new DchRekapitulacePriplItem();
                    aa.Typ = DchCistyVykazTyp.pnedele;
                    aa.Doba = TimeSpan.FromMinutes(sum_sun);
                    RekapitulacePriplatku.Add(aa);
                }
            }

            int sum_sv = (int)DataPoDnech.Dny
                .Where(aa => Svatky.Contains(aa.Den))
                .Sum(aa => aa.OdpracTS.TotalMinutes);

            if (sum_sv > 0)
            {
                var aa = new DchRekapitulacePriplItem();
                aa.Typ = DchCistyVykazTyp.psvatek;
                aa.Doba = TimeSpan.FromMinutes(sum_sv);
                RekapitulacePriplatku.Add(aa);
            }
        }

        /// <summary>
        /// Replaces PrescasySumy with a fresh result. The result reads DataPoDnech.Sumy and the
        /// overtime lists, so those must already be filled.
        /// </summary>
        public void PrescasySumyVypocet()
        {
            PrescasySumy = _zpracPrescasySumy();
        }

        public void SvatkySumyVypocet()
        {
            // Only this variant fills the totals. For any other variant SvatkySumy is left as it
            // was. The values are written into the existing SvatkySumy object.
            if (PriplatekSvatekSettings.VariantaZpracovani == NarokZaPraciVeSvatek.PrevadetProplacetAPoStanovenchMesicichProplacet)
            {
                SvatkySumy.Delka = SvatkyNabidkaKProplaceni.Sum(aa => aa.Delka);
                SvatkySumy.DelkaKProplaceni = SvatkyUrceneKPropl.Sum(aa => aa.Delka);
                SvatkySumy.DelkaPrevedeno = SvatkyPrevedene.Sum(aa => aa.Delka);
            }
        }

        /// <summary>
        /// Collects the overtime totals for the period. The annual figure adds the sum up to the
        /// previous month, this month's balance if it is not negative, and the overtime
        /// transferred, then subtracts PresUvazek.
        /// </summary>
        private PrtlPrescasySumaD4Res _zpracPrescasySumy()
        {
            PrtlPrescasySumaD4Res tmpSum = new PrtlPrescasySumaD4Res();

            tmpSum.DelkaNarizeny = NarizenyPrescasListAllMesic.Sum(aa => aa.Delka);

            tmpSum.DelkaPresUvazek = (int)PresUvazek.TotalMinutes;

            // The two totals come from the same offer list, called once with false and once with
            // null.
            tmpSum.Delka = PrescasyNabidkaKProplaceni(vseKProplaceniOdectiLimity: false).Sum(aa => aa.Delka);
            tmpSum.DelkaSOdectemLimitu = PrescasyNabidkaKProplaceni(vseKProplaceniOdectiLimity: null).Sum(aa => aa.Delka);
            tmpSum.DelkaKProplaceni = PrescasyUrceneKPropl.Sum(aa => aa.Delka);
            tmpSum.DelkaPrevedeno = PrescasyPrevedene.Sum(aa => aa.Delka);

            tmpSum.DelkaLimitRok = PrescasySetting.LimitRocni;

            int saldoKDatuMesicni = (int)DataPoDnech.Sumy.RozdilTS.TotalMinutes;

            // Example: sum to the previous month 600, this month's balance -120 (counted as 0),
            // transferred 60, PresUvazek 30. That gives 600 + 0 + 60 - 30 = 630 minutes.
            int sumaZaRokVypo = SumaPrescasuKObdobi(this.DatOd.PrvniDen().AddMonths(-1)) + (saldoKDatuMesicni >= 0 ? saldoKDatuMesicni : 0) + tmpSum.DelkaPrevedeno - tmpSum.DelkaPresUvazek.GetValueOrDefault();

            // A negative annual sum is raised to 0 only when the month's fund is below the full
            // statutory fund. In every other case the negative value is kept.
            if ((int)FondNadUvazekDoPlnehoZakonnehoFondu.TotalMinutes > 0 && sumaZaRokVypo < 0)
            {
                sumaZaRokVypo = 0;
                //na měsíční řádku lze zapsat odpracovanou dobu vyšší než odpovídající fond!
            }

            tmpSum.DelkaSumaZaRok = sumaZaRokVypo;

            // A negative annual sum would push the remainder above the limit. Example: limit 9000,
            // sum -200, remainder 9200, which is capped to 9000. A remainder below zero later
            // raises PrecerpanyRocniLimit in GetChyby.
            tmpSum.DelkaZbytekLimituRok = tmpSum.DelkaLimitRok - tmpSum.DelkaSumaZaRok.GetValueOrDefault();
            if (tmpSum.DelkaZbytekLimituRok > tmpSum.DelkaLimitRok) //Může nastat pokud do DelkaSumaZaRok vchází i neodprac fond a ten bude čerpán jako omluvena absence - tedy nebude při ucto odečten od salda rok (protože to je porlemska souména odpracavana vs fond)
                tmpSum.DelkaZbytekLimituRok = tmpSum.DelkaLimitRok;

            tmpSum.DelkaLimitNeplacenych = PrescasySetting.LimitNeplacenych;

            tmpSum.DelkaZbytekLimitNeplacenych = PrescasyPrepare.DelkaZbytekLimitNeplacenych;

            tmpSum.NabizetVseKProplaceni = PrescasySetting.NabizetVseKProplaceni;
            tmpSum.RucneVybranoKProplaceni = PrescasySetting.RucneVybranoKProplaceni;

            // Built last, after every other field of tmpSum has been set, because it receives both
            // this instance and tmpSum.
            tmpSum.SaldoKDatu = new SaldoKDatuD4(this, tmpSum);

            return tmpSum;
        }

        public PriplatekSobotaSettingD4 PriplatekSobotaSettings { get; set; }

        public PriplatekNedeleSettingD4 PriplatekNedeleSettings { get; set; }

        public List<DchKod> DchKody
        {
            get { return _dch_kody; }
            set { _dch_kody = value; }
        }

        /// <summary>
        /// The order is daily sums, then the clean report, then errors. UzavreneObdobi reads
        /// Obdobi, so a range that is not a whole month throws here before anything is saved.
        /// </summary>
        public void GetAndSaveMeziVypocty()
        {
            //don't rewrite data for locked period, unless PrepocetPrescasuACistehoVykazu (when entering attendance)
            if (UzavreneObdobi && PrepocetPrescasuACistehoVykazu == false)
                return;

            GetAndSaveDenniSumy();
            GetAndSaveCistyVykaz();
            GetAndSaveChyby();            
        }

        /// <summary>
        /// Runs the synchronous method on the thread pool. Its exceptions surface at the await.
        /// </summary>
        public async Task GetAndSaveMeziVypoctyAsync()
        {
            await Task.Run(() =>
            {
                GetAndSaveMeziVypocty();
                System.Console.WriteLine("async method");
            });
        }

        /// <summary>
        /// Walks each day and builds the error list. Only pass errors are de-duplicated, on date,
        /// type and time. Precerpany overtime, warnings and BezVykazu entries are added once per
        /// day as found. The month-level and week-level checks come after the day loop.
        /// </summary>
        public List<DchChybaD4> GetChyby()
        {
            List<DchChybaD4> res = new List<DchChybaD4>();

            foreach (var den in DataPoDnech.Dny)
            {
                den.Pruchody.Where(aa => aa.TypChyby != null).ToList().ForEach(aa =>
                {

                    DchChybaD4 chyba = new DchChybaD4() { Datum = den.Den, Chyba = aa.TypChyby.Value, Cas = aa.Cas};
                    var indExistujiciChyby = res.FindIndex(a2 => a2.Datum == chyba.Datum && a2.Chyba == chyba.Chyba && a2.Cas == aa.Cas);
                    if (indExistujiciChyby < 0)
                        res.Add(chyba);
                });


                if (den.NarizenyPrescasChyba != null)
                {
                    DchChybaD4 b = new DchChybaD4() { Datum = den.Den, Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyNarizenyPrescas};
                    res.Add(b);
                }


                foreach (var aa in den.Varovani)
                {
                    DchChybaD4 b = new DchChybaD4() { Datum = den.Den, Chyba = aa };
                    res.Add(b);
                }

                //Bez výkazu
                if (den.FondTS.TotalMinutes > 0) //fond
                    if (den.OdpracTS.TotalMinutes == 0) //výkaz
                        if(den.AbsenceTS.TotalMinutes == 0)//čerpáno absence - takže nepatří do vykazu
                            if (den.CisteIntervaly.Count == 0) //odpracovano ani v prestavkach            
                            {
                      DchChybaD4 b = new DchChybaD4() { Datum = den.Den, Chyba = PruchodD4TypChyby.BezVykazu };
                      res.Add(b);
                     }

                
            }

            // Raised only when the annual remainder is negative. It is skipped when PrescasySumy
            // is null, because the null falls back to 0.
            if ((PrescasySumy?.DelkaZbytekLimituRok ?? 0) < 0)
            {
                DchChybaD4 b = new DchChybaD4() { Datum = this.DatDo, Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.PrecerpanyRocniLimit};
                res.Add(b);
            }

            // Example: fund 9600, worked 9000, absence 480, time off 0. The sum is 9480, which is
            // below 9600, so MesicniFondNenaplnen is added with date DatDo.
            if (DataPoDnech.Sumy.FondTS.TotalMinutes > 0)
            { 
                TimeSpan fondMesic = DataPoDnech.Sumy.FondTS;
                TimeSpan sumMesic = DataPoDnech.Sumy.OdpracTS + DataPoDnech.Sumy.AbsenceTS + DataPoDnech.Sumy.NahradniVolnoTS;
                if (fondMesic > sumMesic)
                {
                    DchChybaD4 b = new DchChybaD4() { Datum = this.DatDo, Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.MesicniFondNenaplnen};
                    res.Add(b);
                }
            }

            res.AddRange(_mezismenna_volna_chyby());
            res.AddRange(_limit_tydennich_prescasu());

            return res;
        }

        /// <summary>
        /// Joins this range's daily differences with the stored rows in DenniSumyOkolniObdobi, so a
        /// week that crosses the range boundary is summed over all its days. Both ends of each week
        /// are inclusive. Example: limit 8 hours, week total 10 hours, so Doba is 2 hours.
        /// </summary>
        private List<DchChybaD4> _limit_tydennich_prescasu()
        {
            List<DchChybaD4> res = new List<DchChybaD4>();

            var dny_rozdily = new List<Tuple<DateTime, TimeSpan>>();
            this.DataPoDnech.Dny.ForEach(aa =>
            {                
                dny_rozdily.Add(Tuple.Create(aa.Den, aa.RozdilTS));
            });

            this.DenniSumyOkolniObdobi.ForEach(aa =>
            {
                dny_rozdily.Add(Tuple.Create(aa.datum, TimeSpan.FromMinutes(aa.rozdil)));
            });            

            MezismennaVolnaSettings.IntervalyTydnu.ForEach(aa =>
            {
                var soucetRozdilu = TimeSpan.FromMinutes(dny_rozdily.Where(bb => bb.Item1 >= aa.Start && bb.Item1 <= aa.End).Sum(bb => bb.Item2.TotalMinutes));

                if (soucetRozdilu > this.MezismennaVolnaSettings.PrescasVTydnuLimit)
                {
                    res.Add(new DchChybaD4() { Chyba = PruchodZobrazeniD4.PruchodD4TypChyby.TydenniLimitPrescasuPrecerpan, Datum = aa.Start, DatumDo = aa.End, Doba = soucetRozdilu - this.MezismennaVolnaSettings.PrescasVTydnuLimit });
                }                
            });

            return res;
        }

        /// <summary>
        /// Deletes by Obdobi, so it throws before deleting anything when the range is not a whole
        /// month.
        /// </summary>
        public void GetAndSaveChyby()
        {
            DchChybaD4.DbDelete(OsCislo, CisloPom, Obdobi);

            GetChyby().ForEach(aa => aa.DbInsert(OsCislo, CisloPom));
        }

        public List<DateTime> Svatky { get { return _svatky; } set { _svatky = value; } }
        public int PlnyFondPodleZakUvazku
        {
            get;

            private set;
        }

        public PPDSettingD4 PPDSettings { get; private set; }

        public AbsenceOrezavaniSettingsD4 AbsenceOrezavaniSettings { get;private set; }

        /// <summary>
        /// Example: full fund 10080 minutes, month fund 9600, which gives 480 minutes. Throws when
        /// DataPoDnech has not been filled.
        /// </summary>
        public TimeSpan FondNadUvazekDoPlnehoZakonnehoFondu
        {
            get
            {
                if (DataPoDnech == null)
                    throw new Exception("Nejsou zpracovány DataPoDnech");

                return TimeSpan.FromMinutes(PlnyFondPodleZakUvazku - (int)DataPoDnech.Sumy.FondTS.TotalMinutes);
            }
        }

        public List<SmenaPlanovana> Smeny { get { return _smeny; } set { _smeny = value; } }
        public DchZpracovani DchZpracovaniMinMes { get; private set; }
        public List<int> SledovaneKody { get; set; }

        /// <summary>
        /// Returns the first shift whose DenPrisl equals aDen, or null when there is none. When
        /// extending, the shifted range is written into the returned shift's Interval.
        /// </summary>
        public SmenaPlanovana GetSmenu(DateTime aDen, bool posunKonceOPrestavku = true)
        {


            SmenaPlanovana sm = Smeny.Where(aa => aa.DenPrisl == aDen).FirstOrDefault();


            if (posunKonceOPrestavku && sm != null)
            {
                // Counts only breaks strictly inside the shift: each break must start after the
                // shift start and end before the shift end. Example: shift 6:00 to 14:00 with a
                // 30-minute break at 10:00 gets an end of 14:30. A break touching either boundary
                // is not counted.
                int posunutoOPrest = (int)this.Data.Where(aa => aa.DenPrislSmeny == aDen).SelectMany(aa => aa.PrestavkyIntervaly).Where(a2 => a2.End < sm.Interval.End && a2.Start > sm.Interval.Start).Sum(a3 => a3.Duration.TotalMinutes);
                var iend = sm.Interval.End.AddMinutes(posunutoOPrest);
                var timeInt = new TimeRange(sm.Interval.Start, iend);
                sm.Interval = timeInt;
            }


            return sm;
        }

        public List<DchCistyVykazD4> OdpoledniPriplatky
        {
            get
            {
                throw new Exception("Dosud nebylo provedeno zpracování docházky, metoda 'Zpracovani'");
            }
        }

        public List<DchCistyVykazD4> NocniPriplatky
        {
            get
            {
                throw new Exception("Dosud nebylo provedeno zpracování docházky, metoda 'Zpracovani'");
            }
        }

        public List<IntervalSPrirazenim> CeleVykazaneSmeny { get { return _cele_vyk_smeny; } }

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

        /// <summary>
        /// Sums minutes over the raw passes, truncating the total to whole minutes. It needs Data
        /// to be set.
        /// </summary>
        public TimeSpan Odpoledni
        {
            get { return TimeSpan.FromMinutes((int)_rawPruchody.Sum(aa => aa.Odpoledni.TotalMinutes)); }
        }

        public TimeSpan Nocni
        {
            get { return TimeSpan.FromMinutes((int)_rawPruchody.Sum(aa => aa.Nocni.TotalMinutes)); }
        }


        public bool PrestavkyDoIntervaluProZobrazeni { get; set; }

        public ValidationDataD4 ValidadovanaData { get; set; }

        public PrescasySettingD4 PrescasySetting
        {
            get;

            private set;
        }

        public StrZam Zamestnanec { get; private set; }

        public TimeSpan PresUvazek { get; private set; }

        public PrtlPrescasySumaD4Res PrescasySumy { get; private set; }

        public PrtlPrescasySumaD4Res SvatkySumy { get; private set; }

        public PrescasyPrepareD4 PrescasyPrepare { get; internal set; }
    }
}
