/*
 * Builds per-day attendance summaries for one employee and employment relation over the range
 * _od.._do, and stores them. GetDenniSumy first refills DataPoDnech unless told not to, then turns
 * each day into a Str_dch_den_suma with minute totals and a hash. GetAndSaveDenniSumy2 takes the
 * hashes of records already stored unchanged and passes them to DeleteNotExist. It then inserts
 * only the remaining records, either one by one or in SQL batches. PracList runs the whole chain:
 * it loads parameters, prepares, fills days, computes overtime and holiday sums and
 * recapitulations, then creates the work sheet. The settings objects and computed lists live in
 * fields shared across the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        private decimal _os_cislo;
        private short _cislo_pom;
        /// <summary>
        /// Range being processed; Obdobi accepts it only when it covers exactly one whole calendar
        /// month.
        /// </summary>
        private DateTime _od, _do;

        private SmennePriplatkySettingD4 _smenne_pripl_settings;
        private PriplatekSvatekSettingD4 _pripl_svatek_settings;
        private PrestavkySettingD4 _prestavky_settings;
        private PreruseniGenerovaniSettingsD4 _preruseni_generovani_settings;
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

        private RekapitulaceDPPD4 _rekapitulaceDPP;
        private RekapitualaceDPCD4 _rekapitulaceDPC;

        public bool ZpracovaniProvedeno { get; internal set; }

        /// <summary>
        /// Static, so one value is shared by every instance in the process.
        /// </summary>
        public static bool ArchivujGenerovaneZaznamy;
        public DchZpracovani DchZpracovani { get; private set; }
        public bool DenPrislZjistovatProtiPlanu { get; set; }

        /// <summary>
        /// Compares the month of this range with the current open month from Dch_Uzaverka. Because
        /// it reads Obdobi, it throws when the range is not a whole month.
        /// </summary>
        public bool UzavreneObdobi { get { return (Obdobi < Dch_Uzaverka.GetAktObdobi(OsCislo)); } }

        public List<IntervalyHrubeD4> PruchodyNeupravene { get; set; }

        public DataPoDnech DataPoDnech { get => _po_dnech; internal set => _po_dnech = value; }

        public List<PrtlPrescasyD4Res> NarizenyPrescasListAllMesic { get; internal set; }
        public List<PrtlPrescasyD4Res> NarizenyPrescasAktualni { get; internal set; }

        public List<IntervalSPrestavkami> IntervalySPrestavkama { get { return _int_s_prestavkama; } }

        public ParametryDochazky ParDoch { get => _par_doch; set => _par_doch = value; }
        public SchvalovaniDochd4 Schvalovani { get; private set; }

        public decimal OsCislo { get { return _os_cislo; } }
        private PracListD4 _pracList { get; set; }

        private short _cisloModelPD;
        public short CisloModelPD { get { return _cisloModelPD; } }

        private List<short> _modelySpecIntervalyPriplatky;
        public List<short> ModelySpecIntervalyPriplatky { get { return _modelySpecIntervalyPriplatky; } }

        public bool DPPAlesponJednoVRoce { get { return _dpp_alespon_jedno_v_roce(); } }
        /// <summary>
        /// The parameter counts as on only when it equals "a" in any letter case, and the relation
        /// must also be a DPP one; the DPČ flag below follows the same rule.
        /// </summary>
        public bool DPPRekapitulaceZapnuti { get { return (Parametry.ParametrCti("RekapitulaceDPP").ToLower() == "a" && Zamestnanec.PracPom.DPP); } }
        public bool DPCRekapitulaceZapnuti { get { return (Parametry.ParametrCti("RekapitulaceDPČ").ToLower() == "a" && Zamestnanec.PracPom.DPC); } }

        private bool _specModelyPriplatky;
        public bool SpecModelyPriplatky { get { return _specModelyPriplatky; } }

        /// <summary>
        /// Both flags are static and depend only on which customer is current, not on the employee.
        /// </summary>
        public static bool NarizenePrescasyRozsirene
        {
            get
            {
                return Zakaznik.IsCurrent("KANCELAR_POSLANECKE_SNEMOVNY");
            }
        }

        public static bool PohotovostiRozsirene
        {
            get
            {
                return Zakaznik.IsCurrent("MP_PELBEREX");
            }
        }

        private static int ZaokrouhOdpracDobyMinut
        {
            get
            {
                int minuty;
                // A missing or non-numeric parameter yields 0 minutes.
                if (!int.TryParse(Parametry.ParametrCti("ZaokrouhOdpracDoby"), out minuty)) return 0;
                return minuty;
            }
        }

        public void GetAndSaveDenniSumy()
        {
            GetAndSaveDenniSumy2();       
        }

        public void GetAndSaveDenniSumy2()
        {
            // Batch size for inserts, read from app settings with a default of 0; zero or a
            // negative value selects row-by-row inserts.
            int insertCount = Funkce.AppConfiguration.GetAppSetting("DchDenniSumyInsertCount", 0);

            // Larger settings are capped, so a setting of 50 gives batches of at most 31 records.
            if (insertCount > 31) insertCount = 31;

            var denSumySeznam = GetDenniSumy();

            // Must run before DeleteNotExist and RemoveAll, because both use the set of hashes
            // returned here.
            var ohash = DenniSumyD4.RetrieveNezmeneneHC(OsCislo, CisloPom, DatOd, DatDo, denSumySeznam);
            DenniSumyD4.DeleteNotExist(OsCislo, CisloPom, DatOd, DatDo, ohash);
            // Drops records whose hash is already stored, so only new or changed days are
            // inserted.
            denSumySeznam.RemoveAll(aa => ohash.Contains(aa.HC));

            if (insertCount <= 0)
            {
                denSumySeznam.ForEach(aa => Dch_den_suma.Insert(aa));
            }
            else
            {
                String sql = string.Empty;
                Data.ParametryPrikazu par = new Data.ParametryPrikazu();

                // The while loop ends only when Move returns an empty batch, so each call must
                // take items off denSumySeznam.
                var denSumeItems = denSumySeznam.Move(insertCount);

                while (denSumeItems.Count > 0)
                {
                    (sql, par) = DenniSumyD4.CreateInsert(denSumeItems);

                    try
                    {
                        Data.SqlPrikaz.ExecuteNonQuery(sql, parametry: par);
                    }
                    catch (Exception e)
                    {
                        // Wraps any failure of a batch with a message naming the target table and
                        // keeps the cause as the inner exception.
                        throw new Exception("Při hromadném insertu do dch_den_suma, došlo k chybě", e);
                    }

                    denSumeItems = denSumySeznam.Move(insertCount);
                }
            }
        }

        /// <summary>
        /// Does not refill DataPoDnech, so it relies on data from an earlier fill. It adds the
        /// neighbouring-period sums, keeps days between Start and End inclusive, and sorts them by
        /// date.
        /// </summary>
        public List<Str_dch_den_suma> GetDenniSumyProInterval(Itenso.TimePeriod.TimeInterval interval)
        {
            return GetDenniSumy(false)
                   .Union(DenniSumyOkolniObdobi)
                   .Where(aa => (aa.datum <= interval.End && aa.datum >= interval.Start))
                   .OrderBy(aa => aa.datum)
                   .ToList();
        }

        public List<Str_dch_den_suma> GetDenniSumy()
        {
            return GetDenniSumy(true);
        }

        /// <summary>
        /// With callFill true, DataPoDnech is rebuilt first. A call with no arguments resolves to
        /// the parameterless overload above, which also passes true.
        /// </summary>
        public List<Str_dch_den_suma> GetDenniSumy(bool callFill = true)
        {
            if (callFill) DataPoDnechFill();

            var vysledek = new List<Str_dch_den_suma>();

            foreach (var item in DataPoDnech.Dny)
            {
                var sme = GetSmenu(item.Den, false);

                Itenso.TimePeriod.TimeRange rz = null;

                // A worked span is set only when the first clean interval has a start and the last
                // has an end. It covers any gaps between them, so 6:00–10:00 plus 10:30–14:30
                // gives 6:00–14:30.
                if (item.CisteIntervaly.Count > 0 && item.CisteIntervaly[0].Start != null && item.CisteIntervaly[item.CisteIntervaly.Count - 1].End != null)
                {
                    rz = new Itenso.TimePeriod.TimeRange(item.CisteIntervaly[0].Start.Value, item.CisteIntervaly[item.CisteIntervaly.Count - 1].End.Value);
                }

                // Minute values are cut by the int cast, so 90.7 minutes becomes 90. saldo and
                // prescas are always written as 0. The four zkr_ fields are filled only on
                // Sundays, and only when weekly shortened-contract processing applies and weekly
                // data exist; otherwise they are null.
                var res = new Str_dch_den_suma
                {
                    os_cislo = OsCislo,
                    cislo_pom = CisloPom,
                    datum = item.Den,
                    svatek = sme?.Svatek ?? false,
                    fond = (int)item.FondTS.TotalMinutes,
                    odprac = (int)item.OdpracTS.TotalMinutes,
                    absence = (int)item.AbsenceTS.TotalMinutes,
                    prestavky = (int)item.PrestavkyRucniIGenerovaneTS.TotalMinutes,
                    odpoledni = (int)item.OdpoledniTS.TotalMinutes,
                    nocni = (int)item.NocniTS.TotalMinutes,
                    pohotovost = (int)item.PohotovostTS.TotalMinutes,
                    pohotovostRozsirene = (int)item.PohotovostRozsireneTS.TotalMinutes,
                    saldo = 0,
                    prescas = 0,
                    rozdil = (int)item.RozdilTS.TotalMinutes,
                    pl_smena = sme?.Interval,
                    vyk_smena = rz,
                    stravenky = item.Stravenky,
                    stravenkyCastka = item.StravenkyCastka,
                    stravne_sr = item.StravnePelberexSR,
                    stravne_ob = item.StravnePelberexOB,
                    stravne_so = item.StravnePelberexSO,
                    stravne_sn = item.StravnePelberexSN,
                    zkr_vykazano = (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this) && item.ZkraceneUvazkyTydenni != null && item.Den.DayOfWeek == DayOfWeek.Sunday) ? (int)item.ZkraceneUvazkyTydenni.VykazanoTS.TotalMinutes : (int?)null,
                    zkr_rozdil = (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this) && item.ZkraceneUvazkyTydenni != null && item.Den.DayOfWeek == DayOfWeek.Sunday) ? (int)item.ZkraceneUvazkyTydenni.RozdilTS.TotalMinutes : (int?)null,
                    zkr_nad_fond = (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this) && item.ZkraceneUvazkyTydenni != null && item.Den.DayOfWeek == DayOfWeek.Sunday) ? (int)item.ZkraceneUvazkyTydenni.NadFondTS.TotalMinutes : (int?)null,
                    zkr_prescas = (Zamestnanec.PracPom.ZkracenyUvazekZpracovavatTydne(this) && item.ZkraceneUvazkyTydenni != null && item.Den.DayOfWeek == DayOfWeek.Sunday) ? (int)item.ZkraceneUvazkyTydenni.PrescasTS.TotalMinutes : (int?)null,
                    obdobi = item.Den.PrvniDen()
                };

                
                // The hash is taken after every field is set, because GetAndSaveDenniSumy2
                // compares it with stored hashes to skip unchanged days.
                res.HC = DenniSumyD4.GetHashCode(res); 

                vysledek.Add(res);
            }

            return vysledek;
        }

        /// <summary>
        /// Uses the filled day when one matches. Otherwise it sums worked minutes of primary
        /// records assigned to that shift day, so it still answers before DataPoDnech is built.
        /// </summary>
        private double GetOdpracovanaDobaProDen(DateTime? den)
        {
            var item = DataPoDnech?.Dny?.FirstOrDefault(aa => (aa.Den == den));

            if (item != null) return item.OdpracTS.TotalMinutes;


            var val = DataPrimarni
                    .Where(aa => aa.DenPrislSmeny == den)
                    .Sum(aa => aa.Odpracovano.TotalMinutes);

            return val;
        }



        /// <summary>
        /// Creates a fresh DchZpracovani on each call. PrescasySumy is recomputed only when
        /// PrepocetPrescasuACistehoVykazu is set; otherwise its current value is written.
        /// </summary>
        internal void PrescasySumyToDchZpracovani()
        {
            DchZpracovani = new DchZpracovani(OsCislo, CisloPom, Obdobi);

            if (PrepocetPrescasuACistehoVykazu) PrescasySumy = _zpracPrescasySumy();

            DchZpracovani.UpdatePrescasy(PrescasySumy);
        }

        /// <summary>
        /// Runs parameter loading, Prepare and the day fill before the overtime, holiday and
        /// recapitulation steps, then builds the sheet. It returns the instance held in _pracList,
        /// not a copy.
        /// </summary>
        public PracListD4 PracList()
        {
            LoadParametrsZamData(true, false);
            Prepare();

            DataPoDnechFill();   

            PrescasySumyVypocet();
            SvatkySumyVypocet();


            CreateRekapitulaci();
            CreateRekapitulaciPriplatku();

            _pracList.Create();

            return _pracList;
        }

        public short CisloPom { get { return _cislo_pom; } }
        public DateTime DatOd { get { return _od; } }
        public DateTime DatDo { get { return _do; } }

        /// <summary>
        /// A range from 1 March to 31 March returns 1 March. A range from 1 March to 30 March
        /// throws, because the end is not the last day of the month.
        /// </summary>
        public DateTime Obdobi
        {
            get
            {
                if (this._od.PrvniDen() == this._od && this._do.PosledniDen() == this._do)
                {
                    return this._od.PrvniDen();
                }

                throw new Exception("Datum od a datum do neodpovídá 1. respektive poslednímu dni v měsící. Nelze určit obdobi");

            }
        }

        /// <summary>
        /// Builds a new list on each read, primary records first, then secondary ones. Adding to or
        /// removing from the result does not change either source.
        /// </summary>
        public List<IntervaloveD4> DataAll
        {
            get
            {
                List<IntervaloveD4> l = new List<IntervaloveD4>();
                l.AddRange(DataPrimarni);
                l.AddRange(DataSekundarni);
                return l;
            }
        }

        public List<PrtlPrescasyD4Res> PrescasyPrevedene { get; internal set; }
        public List<PrtlPrescasyD4Res> NarizenePrescasyPrevedene { get; internal set; }

        public List<PrtlPrescasyD4Res> NarizenePrescasyUrceneKPropl { get; internal set; }
        public List<PrtlPrescasyD4Res> NarizenePrescasyKPrevodu { get; internal set; }

        public List<PrtlPrescasyD4Res> PrescasyUrceneKPropl { get; internal set; }
        public List<PrtlPrescasyD4Res> PrescasyKPrevodu { get; internal set; }
        public List<PrtlPrescasyD4Res> PrescasyMimoradnaOdmenaUlozeno { get; internal set; }

        public List<PrtlPrescasyD4Res> SvatkyPrevedene { get; internal set; }
        public List<PrtlPrescasyD4Res> SvatkyUrceneKPropl { get; internal set; }

        public MezismennaVolnaSettingsD4 MezismennaVolnaSettings { get; private set; }

        public PRISL_SMENY_TYP PRISL_SMENY { get; private set; }

        public List<PrtlPrescasyD4Res> SvatkyKPrevodu { get; internal set; }


        /// <summary>
        /// These setters replace the settings objects held in fields that the rest of the partial
        /// class reads directly.
        /// </summary>
        public SmennePriplatkySettingD4 SmennePriplSettings { get => _smenne_pripl_settings; set => _smenne_pripl_settings = value; }
        public PriplatekSvatekSettingD4 PriplatekSvatekSettings { get => _pripl_svatek_settings; set => _pripl_svatek_settings = value; }
        public PreruseniGenerovaniSettingsD4 PreruseniGenerovaniSettings { get => _preruseni_generovani_settings; set => _preruseni_generovani_settings = value; }
        public PrestavkySettingD4 PrestavkySettings { get => _prestavky_settings; set => _prestavky_settings = value; }
        public StravenkySettingD4 StravenkySetting { get => _stravenky_setting; set => _stravenky_setting = value; }
        public AutomatickeGenerovaniSettingD4 AutGenerovaniOdpracDobySettings { get => _autoOdprDoba; set => _autoOdprDoba = value; }
        public AutomatickySvatekSettingD4 AutSvatek { get => _autSvatek; set => _autSvatek = value; }
        public AbsenceSettingD4 AbsenceSettings { get => _absenceSetting; set => _absenceSetting = value; }
    }
}
