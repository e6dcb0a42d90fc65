/*
 * Loads, evaluates and stores attendance data for one employee's employment relation over a date
 * range, mainly the overtime and holiday work that can be offered for payout. The constructors
 * keep the range, optional injected shifts, raw passages and settings. LoadParametrsZam turns
 * employee and global parameters into the setting objects for shift supplements, breaks, overtime,
 * holidays, absences and the full working-time fund. LoadParametrsZamData then loads raw passages,
 * shifts, the previous month's processing and data around the period. SaveDchSumacniTabulky runs
 * load, preparation, per-day fill and the daily-sum and net-report saves in that order. The payout
 * offers need Data, Smeny and the loaded overtime and holiday lists first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.OracleClient;
using AlriDor;
using AlriDor.Funkce;
using AlriDor.Extensions;
using Itenso.TimePeriod;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        private ParametryDochazky _par_doch = new ParametryDochazky();
        private List<DchKod> _dch_kody = new List<DchKod>();
        private List<DateTime> _svatky = new List<DateTime>();
        /// <summary>
        /// Work codes added in the constructor for one customer only; for any other customer the
        /// list stays empty.
        /// </summary>
        private List<int> _kod_home_office = new List<int>();

        /// <summary>
        /// Shifts, raw passages and both settings may be null, because the shorter constructors
        /// pass null for all four. Both range ends are cut to midnight, so the time of day of adOd
        /// and adDo is dropped.
        /// </summary>
        public DochazkaD4Old(decimal os_cislo, short cislo_pom, DateTime adOd, DateTime adDo, List<SmenaPlanovana> smeny, List<IntervaloveD4> rawPruchody, SmennePriplatkySettingD4 setting_smenne_pripl, PrestavkySettingD4 prestavky_settings)
        {
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            _od = adOd.Date;
            _do = adDo.Date;
            _rawPruchody = rawPruchody;
            _smeny = smeny;
            _smenne_pripl_settings = setting_smenne_pripl;
            _prestavky_settings = prestavky_settings;
            _po_dnech = new DataPoDnech();
            _rekapitulace = new List<DchRekapitulaceItem>();
            _rekapitulacePripl = new List<DchRekapitulacePriplItem>();
            _kodyOdchodu = new List<int>();
            // Marks the instance as not yet processed; the collections above start empty so later
            // steps can add to them without null checks.
            ZpracovaniProvedeno = false;

            // Convert.ToInt32 gives 0 for a null parameter value and throws FormatException for
            // non-numeric text.
            _kod_slc = Convert.ToInt32(Parametry.ParametrCti("ZapisSCKod"));

            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                _kod_home_office.AddRange(new List<int>() { 115, 1152 });
            }

            SledovaneKody = new List<int>();
            PrescasyKPrevodu = new List<PrtlPrescasyD4Res>();
            SvatkyKPrevodu = new List<PrtlPrescasyD4Res>();

            PrescasyUrceneKPropl = new List<PrtlPrescasyD4Res>();
            NarizenyPrescasListAllMesic = new List<PrtlPrescasyD4Res>();
            PPDSettings = new PPDSettingD4();
            // Default absence trimming setting; the two flags are passed as they stand.
            AbsenceOrezavaniSettings = new AbsenceOrezavaniSettingsD4(true, false);

            SvatkySumy = new PrtlPrescasySumaD4Res();

            // The list receives this instance while it is still being built, so it comes after
            // every other assignment in the constructor.
            _pracList = new PracListD4(this);
        }


        /// <summary>
        /// Uloží sumační tabulky (denní sumy a čistý výkaz)
        /// </summary>
        public void SaveDchSumacniTabulky()
        {
            // A closed period is skipped unless a recalculation of overtime and the net report has
            // been asked for through PrepocetPrescasuACistehoVykazu.
            if (UzavreneObdobi && !PrepocetPrescasuACistehoVykazu)
                return;


            // Daily summation is on and calculation is off, so meal, overtime, holiday and
            // weekend-supplement data are loaded, but OdmenyZapisSettings is not created.
            LoadParametrsZamData(true, false);
            // The steps run in order: settings and data, preparation, per-day data, then the two
            // saves. Each step works on state filled by the one before it.
            Prepare();
            DataPoDnechFill();
            GetAndSaveDenniSumy();


            GetAndSaveCistyVykaz();


        }


        /// <summary>
        /// Covers the range from obdobi.PrvniDen() to obdobi.PosledniDen(), with no injected
        /// shifts, passages or settings.
        /// </summary>
        public DochazkaD4Old(decimal os_cislo, short cislo_pom, DateTime obdobi)
            : this(os_cislo, cislo_pom, obdobi.PrvniDen(), obdobi.PosledniDen(), null, null, null, null)
        {
        }


        /// <summary>
        /// Same as the main constructor, but with no injected shifts, passages or settings.
        /// </summary>
        public DochazkaD4Old(decimal os_cislo, short cislo_pom, DateTime adOd, DateTime adDo)
            : this(os_cislo, cislo_pom, adOd, adDo, null, null, null, null)
        {
        }




        /// <summary>
        /// Načítá parametry zaměstnance a další Setting objekty, které jsou potřebné pro zpracování dch sumačních tabulek
        /// </summary>
        public void LoadParametrsZam()
        {
            // A negative relation number means it is unknown. It is looked up as the relation
            // valid on the range start, and an exception is thrown if none is found.
            if (CisloPom < 0) //pokud číslo poměru nemáme, načíst podle OS čísla a data
            {
                short cislo_pom;
                if (Prac_pom.Platny_Pomer_Den(OsCislo, _od, out cislo_pom))
                    _cislo_pom = cislo_pom;
                else
                    throw new Exception(string.Format("Pro os. číslo {0} se nepodařilo zjistit číslo poměru", OsCislo));
            }

            DochazkaFunkce df = new DochazkaFunkce();
            StrZam pracovnik = new StrZam();
            // The employee structure is filled for the first day of the start date, and its
            // parameters feed every setting built below.
            df.NaplnStrukturuStrZam(DatOd.PrvniDen(), OsCislo, CisloPom, ref pracovnik);
            Zamestnanec = pracovnik;

           

            SmennePriplatkySettingD4 novy_setting_smennych_priplatku = new SmennePriplatkySettingD4(TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Ranni_od), pracovnik.ParametryDochazky.NarokNaOdpoledniPripl, TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Odpol_od), pracovnik.ParametryDochazky.NarokNaNocniPripl, TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Nocni_od));
            //mzdove kody z parametru
            novy_setting_smennych_priplatku.KodPriplatkuNocni = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplNocni(_od.PrvniDen(), Zamestnanec.IdPodniku);
            novy_setting_smennych_priplatku.KodPriplatkuOdpoledni = pracovnik.ParametryDochazky.ParametryPrenosu.KodPriplOdpoledni(_od.PrvniDen(), Zamestnanec.IdPodniku);


            TypPrestavky novy_typ_prestavky = TypPrestavky.NonSpecified;
            // Break indicator "i" selects interval breaks and "c" selects exact-time breaks. Any
            // other value, including a different letter case, leaves NonSpecified.
            if (pracovnik.ParametryDochazky.Prestavka.Indikace == "i")
                novy_typ_prestavky = TypPrestavky.Interval;
            else if (pracovnik.ParametryDochazky.Prestavka.Indikace == "c")
                novy_typ_prestavky = TypPrestavky.PresnyCas;

            // The parameters are stored as minutes and converted to TimeSpan here. The last three
            // arguments come from the ParametryDochazky property, not from the employee structure.
            PrestavkySettingD4 novy_setting_prestavek = new PrestavkySettingD4(novy_typ_prestavky,
                                                                                TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Prestavka.Interval),
                                                                                TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Prestavka.Delka),
                                                                                TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Prestavka.Delka1),
                                                                                TimeSpan.FromMinutes(pracovnik.ParametryDochazky.Prestavka.Interval1),
                                                                                ParametryDochazky.PrestavkuNaKonciSmeny, ParametryDochazky.NegenerovatPriIntevaluDelsimNez, ParametryDochazky.ZadaneIGenerovanePrestavy);

            SmennePriplSettings = novy_setting_smennych_priplatku;
            PrestavkySettings = novy_setting_prestavek;
            AutSvatek = new AutomatickySvatekSettingD4(Globals.DchKody.KodNS, Zamestnanec.ParametryDochazky.AutSvatek);
            // The integer parameter is cast straight to the enum, so an undefined number becomes
            // an unnamed enum value and no exception is thrown.
            int variant = Convert.ToInt32(Parametry.ParametrCti("VariantaGenOdprDoby"));
            AutGenerovaniOdpracDobySettings = new AutomatickeGenerovaniSettingD4(Zamestnanec.ParametryDochazky.GenKod, (AutomatickeGenerovaniOdprDobyVariantaEnum)variant);

            // Attendance codes are ordered by terminal order, and codes with equal order are
            // ordered by name.
            DchKody =
                Globals.DchKody.Polozky.OrderBy(aa => aa.Term_poradi).ThenBy(aa => aa.Nazev).ToList();

            //načítání absence

            AbsenceSettingD4 extSettings = new AbsenceSettingD4(null, new List<short>());

            // Absences from payroll are loaded only when there are codes to load and the parameter
            // is set. Its text is split on '|' into exactly two parts, and the first part must be
            // "year/month"; the setting then starts on day 1 of that month. The second part is not
            // read. Any other shape keeps the default with a null date and an empty code list.
            if (ParametryDochazky.KodyAbsProNatazeniZMezd.Count() > 0 && !string.IsNullOrEmpty(Parametry.ParametrCti("NacitatAbsObd")))
            {
                string[] _od_do = Parametry.ParametrCti("NacitatAbsObd").Split('|');
                if (_od_do.Length == 2)
                {
                    string[] _rok_mesic = _od_do[0].Split('/');
                    if (_rok_mesic.Length == 2)
                    {
                        extSettings = new AbsenceSettingD4(new DateTime((Convert.ToInt32(_rok_mesic[0])), Convert.ToInt32(_rok_mesic[1]), 1), ParametryDochazky.KodyAbsProNatazeniZMezd);
                    }
                }
            }
            AbsenceSettings = extSettings;



            // Balancing-period settings for overtime, anchored at the first day of the range
            // start.
            PrescasyVyrovnavaciObdobiD4 vyrovnavaciObdobiSettings = new PrescasyVyrovnavaciObdobiD4(Zamestnanec.ParametryDochazky.PrescasyJednotka, _od.PrvniDen(), Zamestnanec.ParametryDochazky.Prescasy1mesicVyrovnavacihoObdobi,
                         Zamestnanec.ParametryDochazky.PrescasyPocetVyrovnavacichObdobi, Zamestnanec.ParametryDochazky.PrescasyStartDatum, Zamestnanec.ParametryDochazky.PrescasyDelka);


            DoplPrescEnum doplPrescEnum;
            // Case is ignored by lowering the text first, and "n" is mapped to "a" before parsing.
            // A value that does not parse to DoplPrescEnum stops the load with an exception.
            if (!Enum.TryParse<DoplPrescEnum>(PrenosDochazky.DoplPresc.ToLower() == "n" ? "a" : PrenosDochazky.DoplPresc.ToLower(), out doplPrescEnum))
                throw new Exception("Neplatná hodnota parametru doplpresc");

            // Processing record for this employee and period; it supplies the split-done flag, the
            // ordered overtime since the start of the year and the unpaid limit at the period
            // start.
            DchZpracovani zpracovaniDochazky = new DchZpracovani(this.Zamestnanec.Os_cislo, this.Zamestnanec.PracPom.Cislo_pom, this.Obdobi);


            // Both limits are converted from hours to minutes: an employee limit of 10 hours
            // becomes 600, and a null employee limit stays null. The yearly limit parameter is
            // multiplied by 60 in the same way.
            PrescasySetting = new PrescasySettingD4(this, Zamestnanec.ParametryDochazky.ZpusobZpracPrescasu, vyrovnavaciObdobiSettings, Zamestnanec.ParametryDochazky.ParametryPrenosu.KodNadHodiny, Convert.ToInt32(Parametry.ParametrCti("KódZákladPřesčasů")), new PrescasyMzdoveKodyD4
            {
                MzdKodBezny = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescBezny,
                MzdKodSobota = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSobota(_od.PrvniDen(), Zamestnanec.IdPodniku),
                MzdKodNedele = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescNedele(_od.PrvniDen(), Zamestnanec.IdPodniku),
                MzdKodSvatek = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSvatek
            }, new PrescasyMzdoveKodyD4
            {
                MzdKodBezny = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescBezny_n,
                MzdKodSobota = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSobota_n,
                MzdKodNedele = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescNedele_n,
                MzdKodSvatek = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSvatek_n
            }, doplPrescEnum, Convert.ToInt32(Parametry.ParametrCti("PřesčProplPoMes")),
            //Limit neplacenych prescasu ze zamestnaneckeho nastaveni je v hodinach -> u settingu ocekavam v minutach => nasobime 60
            Zamestnanec.ParametryDochazky.PrescasyLimitNeplacenych == null ? null : (int?)(Zamestnanec.ParametryDochazky.PrescasyLimitNeplacenych * 60),
            Convert.ToInt32(Parametry.ParametrCti("RočníLimitPřesčasů")) * 60, Zamestnanec.ParametryDochazky.PrescasyNabizetVse,
            zpracovaniDochazky.RozdeleniPrescasuProvedeno(), 0, zpracovaniDochazky.NarizenyPROdPocRoku(), zpracovaniDochazky.LimitNeplacPrescasuKPocatkuObdobi(Zamestnanec.ParametryDochazky.PrescasyLimitNeplacenych));

            PlanovaciKalendar planKal = new PlanovaciKalendar(this._od);
            // Holidays within the range; a null result from the calendar becomes an empty list.
            this.Svatky = planKal.Svatky(this._od, this._do) ?? new List<DateTime>();
            // Needs Zamestnanec and the range, so it can only run after the employee structure has
            // been filled.
            PlnyFondPodleZakUvazku = GetPlnyFond();


            //PPD_od PPD_do: PPDSettings
            int? ppdOd = Zamestnanec.ParametryDochazky.Ppd_od == null ? null : (int?)Zamestnanec.ParametryDochazky.Ppd_od;
            // The PPD window is replaced only when both ends are set. Otherwise the default
            // created in the constructor stays.
            int? ppdDo = Zamestnanec.ParametryDochazky.Ppd_do == null ? null : (int?)Zamestnanec.ParametryDochazky.Ppd_do;

            if (ppdOd != null && ppdDo != null)
            {
                PPDSettings = new PPDSettingD4(TimeSpan.FromMinutes(ppdOd.Value), TimeSpan.FromMinutes(ppdDo.Value));
            }

            // Holiday-work supplements are assigned to days by the end of the shift for the whole
            // report.
            PriplatekSvatekSettings = new PriplatekSvatekSettingD4(this, 217, PriplatekSvatekVariantaPrirazovaniKeDni.CelyVykazPodleKonceSmeny, Zamestnanec.ParametryDochazky.NarokNaPriplZaPraciVeSvatek);
            MezismennaVolnaSettings = new MezismennaVolnaSettingsD4(this);

        }

        /// <summary>
        /// Runs LoadParametrsZam first, because the data loads below read the relation number,
        /// period and settings it sets. The vypocet flag adds the reward-write setting, and either
        /// flag adds the meal, overtime, weekend-supplement and holiday data.
        /// </summary>
        public void LoadParametrsZamData(bool denni_sumace, bool vypocet)
        {
            LoadParametrsZam();
            PruchodyNeupravene = GetRawData();

            Smeny = GetIntervalySmen();
            // The previous month's processing record is loaded alongside the current period.
            DchZpracovaniMinMes = new DchZpracovani(OsCislo, CisloPom, Obdobi.AddMonths(-1));
            DchZpracovaniMinMes.Retrieve();

            // Worked intervals and daily sums around the period are retrieved now, so later steps
            // can read them without further loads.
            OdpracovaneIntervalyOkolniObdobi = new OdpracovaneIntervalyD4(OsCislo, CisloPom, Obdobi, true);
            OdpracovaneIntervalyOkolniObdobi.Retrieve();
            DenniSumyOkolniObdobi = new DenniSumyD4(OsCislo, CisloPom, Obdobi, true);
            DenniSumyOkolniObdobi.Retrieve();

            PrenosOdpracDobySetting = new PrenosOdprDobySettingD4(this);
            if (vypocet) OdmenyZapisSettings = new OdmenyZapisSettingD4(this);

            if (vypocet || denni_sumace)
            {
                // One customer gets its own meal-allowance setting. All others use the general
                // setting, with foreign rates unless the customer check for the Slovak variant
                // passes.
                if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
                {
                    StravenkySetting = new StravenkySettingD4Eltavel(this, new SazbyStravnehoDochazkaD4(Obdobi, Obdobi.PosledniDen()));
                }
                else
                {
                    StravenkySetting = new StravenkySettingD4(this,
                        new SazbyStravnehoDochazkaD4(Obdobi, Obdobi.PosledniDen(),
                        zahranicni: !Zakaznik.IsSR(),
                        sazby_z_kontejneru: null,
                        kodStravneMimoSmenu: Convert.ToInt32(Parametry.ParametrCti("KodStravneMimoSmenu")),
                        doplnitMimoSmenu: true));
                }


                //přesčasy
                PrescasyPrevedene = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "1").Retrieve();
                // Overtime already marked for payout. Together with the transferred overtime it is
                // merged in PrescasyNabidkaKProplaceni.
                PrescasyUrceneKPropl = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, DatOd.PrvniDen()).Retrieve();

                // Saturday and Sunday supplements take the employee's entitlement and a wage code
                // resolved for the period and company.
                PriplatekSobotaSettings = new PriplatekSobotaSettingD4()
                {
                    Narok = Zamestnanec.ParametryDochazky.NarokNaPriplZaSobotu,
                    MzdKod = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplSobota(Obdobi, Zamestnanec.IdPodniku)

                };

                PriplatekNedeleSettings = new PriplatekNedeleSettingD4()
                {
                    Narok = Zamestnanec.ParametryDochazky.NarokNaPriplZaNedeli,
                    MzdKod = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplNedele(Obdobi, Zamestnanec.IdPodniku)

                };

                //svátky
                SvatkyPrevedene = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "3").Retrieve();
                // Holiday work already marked for payout, merged later in
                // SvatkyNabidkaKProplaceni.
                SvatkyUrceneKPropl = new PraceSvatekD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, DatOd.PrvniDen()).Retrieve();
            }
        }

        /// <summary>
        /// Works out the full working-time fund in minutes. The report range is cut to the
        /// employment start and, if set, to its end date. Work hours and holiday hours for that
        /// span at the contractual load are then added together, with null counted as zero.
        /// </summary>
        private int GetPlnyFond()
        {
            DateTime nast;
            DateTime? uk;
            Prac_pom.Get_datum_nastupu_ukonc(OsCislo, CisloPom, DatOd.PrvniDen(), out nast, out uk);
            DateTime dOd = nast > DatOd ? nast : DatOd;
            DateTime dDo = uk != null && uk.Value < DatDo ? uk.Value : DatDo;
            var data = PracdnySvatky.Get(dOd, dDo, 1, 1, Zamestnanec.PracPom.Zak_uvazek, Zamestnanec.PracPom.Zak_uvazek);

            return (int)(data.Prhod.GetValueOrDefault() + data.Svhod.GetValueOrDefault()) * 60;
        }

        /// <summary>
        /// Compares each day's worked plus absence minutes with the planned shift length for that
        /// day. A surplus is charged to workplaces by walking the day's absence and worked-time
        /// records from last to first, and within each record its break-free intervals from last to
        /// first. Example: a surplus of 90 where the last interval lasts 60 charges 60, and a next
        /// interval of 120 charges the remaining 30. A shortfall is one entry with an empty
        /// workplace and a negative length, and an exact match adds nothing.
        /// </summary>
        public List<PrtlPrescasyD4Res> GetRozdilyVeFonduPoDnech()
        {

            List<PrtlPrescasyD4Res> rozdily = new List<PrtlPrescasyD4Res>();

            for (DateTime d = DatOd; d <= DatDo; d = d.AddDays(1))
            {
                List<Tuple<string, int>> del_rozd = new List<Tuple<string, int>>();

                int odprac = (int)Data.Where(aa => aa.DenPrislSmeny == d).Sum(aa => aa.Absence.TotalMinutes + aa.Odpracovano.TotalMinutes);
                int plan_smena = (int)Smeny.Where(aa => aa.DenPrisl == d).Sum(aa => aa.Delka.TotalMinutes);
                int rozdil = odprac - plan_smena;

                if (rozdil != 0)
                {

                    if (rozdil > 0)
                    {
                        //najít intervaly dne od konce a odečítat z nich rozdíl, až dojdeš na nulu

                        List<IntervaloveD4> srt_pracStr = Data.Where(aa => aa.DenPrislSmeny == d && (aa.TypZaznamu == TypDchZaznamu.ABSENCE || aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA)).ToList();

                        // The outer loop also stops once the surplus reaches zero; the inner break
                        // handles the same point within one record.
                        for (int i = srt_pracStr.Count() - 1; i > -1 && rozdil != 0; i--)
                        {
                            TimePeriodCollection bez_prestav = srt_pracStr[i].BezPrestavekIntervaly;
                            for (int j = bez_prestav.Count() - 1; j > -1; j--)
                            {
                                int del = (int)bez_prestav[j].Duration.TotalMinutes;
                                if (del <= rozdil)
                                {
                                    del_rozd.Add(new Tuple<string, int>(srt_pracStr[i].PracStr, del));
                                    rozdil -= del;

                                }
                                else
                                {
                                    del_rozd.Add(new Tuple<string, int>(srt_pracStr[i].PracStr, rozdil));
                                    rozdil = 0;
                                }

                                if (rozdil == 0) break;

                            }

                        }

                        // Charges for the same date and workplace are merged into one entry by
                        // adding the lengths.
                        foreach (var aa in del_rozd)
                        {
                            var pp = rozdily.FindIndex(bb => bb.Datum == d && bb.PracStr == aa.Item1);
                            if (pp > -1)
                            {
                                rozdily[pp].Delka += aa.Item2;
                            }
                            else
                            {
                                rozdily.Add(new PrtlPrescasyD4Res() { PracStr = aa.Item1, Datum = d, Delka = aa.Item2 });
                            }
                        }
                    }
                    else
                    {
                        rozdily.Add(new PrtlPrescasyD4Res() { PracStr = string.Empty, Datum = d, Delka = rozdil });
                    }
                }
            }

            return rozdily;

        }

        /// <summary>
        /// Adds up minutes worked on days whose planned shift is a holiday, with one entry per date
        /// and workplace. Each record with the substitute-leave-for-holiday code then removes its
        /// absence minutes from that list. Any part the Subtract extension reports as not removed
        /// is added as a negative entry for that record's workplace and day.
        /// </summary>
        public List<PrtlPrescasyD4Res> GetOdpracVeSvatek()
        {
            List<PrtlPrescasyD4Res> res = new List<PrtlPrescasyD4Res>();

            Smeny.Where(aa => aa.Svatek).ToList().ForEach(aa =>
            {
                Data.Where(bb => bb.DenPrislSmeny == aa.DenPrisl && bb.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA).ToList().ForEach(
                    cc =>
                    {
                        var odpr_din = new PrtlPrescasyD4Res() { PracStr = cc.PracStr, Datum = cc.DenPrislSmeny.Value, Delka = (int)cc.Odpracovano.TotalMinutes };

                        var i = res.FindIndex(dd => dd.Datum == odpr_din.Datum && dd.PracStr == odpr_din.PracStr);
                        if (i > -1)
                        {
                            res[i].Delka += odpr_din.Delka;
                        }
                        else
                        {
                            res.Add(odpr_din);
                        }


                    }

                    );
            });

            //Operace ve svatky
            Data.Where(aa => aa.KodStart == PriplatekSvatekSettings.KodNahradniVolnoZaSvatek).ToList().ForEach(aa =>
            {

                int unsubstrc;
                res.Subtract(delka: (int)aa.Absence.TotalMinutes, unsubstracted: out unsubstrc);
                if (unsubstrc > 0)
                {
                    res.Add(new PrtlPrescasyD4Res() { PracStr = aa.PracStr, Datum = aa.DenPrislSmeny.Value, Delka = unsubstrc * (-1) });
                }
            });

            return res;
        }

        /// <summary>
        /// Builds the overtime offered for payout. Without an explicit flag, the unpaid limit is
        /// deducted only when the balancing period ends in the same month as the range. Steps:
        /// daily fund differences, minus ordered overtime, plus transferred overtime, consolidated,
        /// merged with overtime already set for payout, then the load and limit deductions.
        /// </summary>
        public List<PrtlPrescasyD4Res> PrescasyNabidkaKProplaceni(bool? odecet_limitu)
        {

            bool odecetatLimit = false;
            if (odecet_limitu.HasValue)
            {
                odecetatLimit = odecet_limitu.Value;
            }
            else
            {
                odecetatLimit = PrescasySetting.VyrovnavaciObdobi.KonecVO.PosledniDen() == DatDo.PosledniDen();
            }

            List<PrtlPrescasyD4Res> rozd_prscs_za_mesic = GetRozdilyVeFonduPoDnech();

            //odečtení nařízených přesčasů za celý měsíc
            int rozd_prscs_za_mesic_min = rozd_prscs_za_mesic.Sum(aa => aa.Delka);
            int narizeny_prscs_all_mesic_min = NarizenyPrescasListAllMesic.Sum(aa => aa.Delka);

            int del = 0;

            // Only the overlap of the two totals is deducted. With differences of 300 and ordered
            // overtime of 120, 120 is deducted; with differences of 90 and ordered overtime of
            // 120, 90 is deducted.
            if (rozd_prscs_za_mesic_min > 0 && narizeny_prscs_all_mesic_min > 0)
            {
                if (rozd_prscs_za_mesic_min >= narizeny_prscs_all_mesic_min)
                {
                    del = narizeny_prscs_all_mesic_min;
                }
                else
                {
                    del = rozd_prscs_za_mesic_min;
                }

                rozd_prscs_za_mesic = rozd_prscs_za_mesic.Subtract(del);

            }

            List<PrtlPrescasyD4Res> tmp = new List<PrtlPrescasyD4Res>();
            // Uses a Clone of the transferred overtime, not the list itself, before the lists are
            // combined.
            tmp.AddRange(PrescasyPrevedene.Clone()); //prescasy prevedene
            tmp.AddRange(rozd_prscs_za_mesic); //rozdily za mesic

            Prtl_prescasyD4 prtl_p1 = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "1");

            List<PrtlPrescasyD4Res> kons_1 = prtl_p1.Konsolidace(tmp);

            PrescasyD4 prsc_kProp = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, DatOd.PrvniDen());
            prsc_kProp.SlouceniSplacenymi(ref kons_1, PrescasyUrceneKPropl);


            // The load value is deducted only when it is positive and the consolidated total is
            // also positive.
            if (PresUvazek.TotalMinutes > 0)
            {
                if (kons_1.Sum(aa => aa.Delka) > 0)
                {
                    kons_1 = kons_1.Subtract((int)PresUvazek.TotalMinutes);
                }
            }



            if (odecetatLimit)
            {
                if (PrescasySetting.LimitNeplacKPocatkuObdobi > 0)
                {
                    kons_1 = kons_1.Subtract(PrescasySetting.LimitNeplacKPocatkuObdobi.Value);
                }
            }

            return kons_1;
        }

        /// <summary>
        /// Recomputed on every read from holiday work, transferred holiday records of type "3" and
        /// holiday work already set for payout. It needs Data, Smeny, SvatkyPrevedene and
        /// SvatkyUrceneKPropl to be loaded first.
        /// </summary>
        public List<PrtlPrescasyD4Res> SvatkyNabidkaKProplaceni
        {

            get
            {

                List<PrtlPrescasyD4Res> neaktualn = GetOdpracVeSvatek();
                List<PrtlPrescasyD4Res> prt1 = new List<PrtlPrescasyD4Res>();
                prt1.AddRange(SvatkyPrevedene.Clone());  //svatky prevedene
                prt1.AddRange(neaktualn);

                Prtl_prescasyD4 prtl_s1 = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "3");

                List<PrtlPrescasyD4Res> kons_1 = prtl_s1.Konsolidace(prt1);

                PraceSvatekD4 prac_svat = new PraceSvatekD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, DatOd.PrvniDen());
                prac_svat.SlouceniSplacenymi(ref kons_1, SvatkyUrceneKPropl);

                return kons_1;
            }

        }
        /// <summary>
        /// Optional tested passage. Only this class can set it, and while it has a value ReadOnly
        /// is true.
        /// </summary>
        public Str_Dch_Casy? TestovanyPruchod
        {
            get;
            private set;
        }

        public bool ReadOnly
        {
            // Read-only when a tested passage is set or validated data exist.
            get { return TestovanyPruchod.HasValue || (ValidadovanaData != null); }
        }

        public OdpracovaneIntervalyD4 OdpracovaneIntervalyOkolniObdobi
        {
            get;
            private set;
        }

        public DenniSumyD4 DenniSumyOkolniObdobi
        {
            get;
            private set;
        }

        /// <summary>
        /// When true, SaveDchSumacniTabulky also runs for a closed period.
        /// </summary>
        public bool PrepocetPrescasuACistehoVykazu
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null unless LoadParametrsZamData runs with vypocet set to true.
        /// </summary>
        public OdmenyZapisSettingD4 OdmenyZapisSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by LoadParametrsZamData on every call, whichever flags are passed.
        /// </summary>
        public PrenosOdprDobySettingD4 PrenosOdpracDobySetting
        {
            get;
            private set;
        }

        public PriplatkyVikendoveSettingD4 PriplatkyVikendoveSettings
        {
            get;
            set;
        }
    }
}
