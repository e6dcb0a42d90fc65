/*
 * Loads everything the attendance calculation for one employee and period needs, and derives two
 * per-day overtime exports from the loaded records. LoadParametrsZam resolves the employment
 * relationship, fills Zamestnanec and turns its ParametryDochazky and global parameters into the
 * many settings objects. LoadParametrsZamData calls it first and then reads raw punches, shifts,
 * stored sums and earlier overtime transfers; the flags decide how much of that is loaded.
 * GetPlnyFond, GetRozdilyVeFonduPoDnech and GetOdpracVeSvatek work on the state these two loaders
 * leave behind (Smeny, DataPrimarni, Svatky, settings), so they only give meaningful results after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Sluzebky;
using DateTimeExtensions = AlriDor.Extensions.DateTimeExtensions;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Builds all settings from the employee record; Zamestnanec is assigned early because
        /// almost every later line reads Zamestnanec.ParametryDochazky, so reordering these steps
        /// can cause null references.
        /// </summary>
        public void LoadParametrsZam()
        {
            // A negative CisloPom means the employment number is not known yet: the relationship
            // valid on _od for OsCislo is looked up and stored in _cislo_pom, otherwise loading
            // stops with an exception.
            if (CisloPom < 0)
            {
                short cislo_pom;
                if (Prac_pom.Platny_Pomer_Den(OsCislo, _od, out cislo_pom))
                    _cislo_pom = cislo_pom;
                else
                    throw new Exception($"Pro os. číslo {OsCislo} se nepodařilo zjistit číslo poměru");
            }
            GetPozadavekDochazka();
            DochazkaFunkce dochfunkce = new DochazkaFunkce();
            StrZam strzam = new StrZam();
            // The employee structure is filled as of the first day of DatOd's month, so mid-period
            // changes of parameters are not reflected here.
            dochfunkce.NaplnStrukturuStrZam(DatOd.PrvniDen(), OsCislo, CisloPom, ref strzam);
            Zamestnanec = strzam;
            // Start times and minimum worked durations are stored as minute counts and turned into
            // TimeSpans, e.g. a value of 1320 becomes 22:00.
            SmennePriplatkySettingD4 smennePriplSettings = new SmennePriplatkySettingD4(new TimeSpan(0, Zamestnanec.ParametryDochazky.Ranni_od, 0),Zamestnanec.ParametryDochazky.NarokNaOdpoledniPripl,new TimeSpan(0,Zamestnanec.ParametryDochazky.Odpol_od,0),Zamestnanec.ParametryDochazky.NarokNaNocniPripl,new TimeSpan(0,Zamestnanec.ParametryDochazky.Nocni_od,0),new TimeSpan(0,Zamestnanec.ParametryDochazky.NarokNaOdpoledniPriplPoOdprac,0),new TimeSpan(0,Zamestnanec.ParametryDochazky.NarokNaNocniPriplPoOdprac,0) );
            // Premium wage codes depend on the first day of _od's month and the company id, so
            // they are resolved per period rather than taken as fixed values.
            smennePriplSettings.KodPriplatkuNocni = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplNocni(_od.PrvniDen(), Zamestnanec.IdPodniku);
            smennePriplSettings.KodPriplatkuOdpoledni = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplOdpoledni(_od.PrvniDen(), Zamestnanec.IdPodniku);
            PrestavkySettingD4 prestavkySettings = new PrestavkySettingD4(Zamestnanec);
            SmennePriplSettings = smennePriplSettings;
            PrestavkySettings = prestavkySettings;
            PreruseniGenerovaniSettings = new PreruseniGenerovaniSettingsD4(this, Parametry.ParametrCti<int>("PřerušeniNaPřestavku"));
            AutSvatek = new AutomatickySvatekSettingD4(Globals.DchKody.KodNS, Zamestnanec.ParametryDochazky.AutSvatek);
            // The employee's own GenOdprDoby variant wins over the global "VariantaGenOdprDoby"
            // parameter; when neither is set, AutGenerovaniOdpracDobySettings is left unassigned
            // by this method.
            if (Zamestnanec.ParametryDochazky.GenOdprDoby.HasValue )
                AutGenerovaniOdpracDobySettings = new AutomatickeGenerovaniSettingD4(Zamestnanec.ParametryDochazky.GenKod, (AutomatickeGenerovaniOdprDobyVariantaEnum) Zamestnanec.ParametryDochazky.GenOdprDoby.Value);
            else if(Parametry.ParametrCti("VariantaGenOdprDoby") != null)
                AutGenerovaniOdpracDobySettings = new AutomatickeGenerovaniSettingD4(Zamestnanec.ParametryDochazky.GenKod,(AutomatickeGenerovaniOdprDobyVariantaEnum)Parametry.ParametrCti<int>("VariantaGenOdprDoby"));
            // Attendance codes are ordered by terminal order and then by name.
            DchKody = Globals.DchKody.Polozky.OrderBy(aa => aa.Term_poradi).ThenBy(aa => aa.Nazev).ToList();
            // Default absence setting carries no start month and an empty code list; it is
            // replaced only when codes exist and "NacitatAbsObd" has exactly two '|'-separated
            // parts whose first part is "year/month", which becomes day 1 of that month. The
            // second part is not read here.
            AbsenceSettingD4 absSett = new AbsenceSettingD4(null, new List<short>());
            if (ParametryDochazky.KodyAbsProNatazeniZMezd.Count() > 0 && !string.IsNullOrEmpty(Parametry.ParametrCti("NacitatAbsObd")))
            {
                string[] obd = Parametry.ParametrCti("NacitatAbsObd").Split('|');
                if (obd.Length == 2)
                {
                    string[] obd_sp = obd[0].Split('/');
                    if(obd_sp.Length == 2)
                        absSett = new AbsenceSettingD4(new DateTime(Convert.ToInt32(obd_sp[0]),Convert.ToInt32(obd_sp[1]),1),ParametryDochazky.KodyAbsProNatazeniZMezd);
                }
            }
            AbsenceSettings = absSett;
            PrescasyVyrovnavaciObdobiD4 prescasyVyrovnavaciObdobiSetting =  new PrescasyVyrovnavaciObdobiD4(Zamestnanec.ParametryDochazky.PrescasyJednotka, DatOd.PrvniDen(), Zamestnanec.ParametryDochazky.Prescasy1mesicVyrovnavacihoObdobi, Zamestnanec.ParametryDochazky.PrescasyPocetVyrovnavacichObdobi, Zamestnanec.ParametryDochazky.PrescasyStartDatum, Zamestnanec.ParametryDochazky.PrescasyDelka);

            
            DoplPrescEnum pres;
            // The parameter is lowercased and "n" is parsed as "a", so both give the same enum
            // value; any other value must match an enum name in lowercase or the method throws.
            if (!Enum.TryParse(PrenosDochazky.DoplPresc.ToLower() != "n" ? PrenosDochazky.DoplPresc.ToLower() : "a",out pres))
            {
                throw new Exception("Neplatná hodnota parametru doplpresc");
            }

            // Per-period processing record supplies whether overtime splitting was already done,
            // ordered overtime since the start of the year and the unpaid limit carried to the
            // period start.
            DchZpracovani dchZpracovani = new DchZpracovani(Zamestnanec.Os_cislo, Zamestnanec.PracPom.Cislo_pom, this.Obdobi);
            
            // Hour limits are converted to minutes, e.g. an unpaid limit of 10 becomes 600 and
            // null stays null; Convert.ToInt32 yields 0 for a missing parameter string and throws
            // on non-numeric text. The second code set uses the "_n" codes read directly, without
            // date or company lookup.
            PrescasySetting = new PrescasySettingD4(this,Zamestnanec.ParametryDochazky.ZpusobZpracPrescasu,prescasyVyrovnavaciObdobiSetting,Zamestnanec.ParametryDochazky.ParametryPrenosu.KodNadHodiny,Convert.ToInt32(Parametry.ParametrCti("KódZákladPřesčasů")),
                new PrescasyMzdoveKodyD4()
                {
                    MzdKodBezny = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescBezny,
                    MzdKodSobota = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSobota(DatOd.PrvniDen(), Zamestnanec.IdPodniku),
                    MzdKodNedele = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescNedele(DatOd.PrvniDen(), Zamestnanec.IdPodniku),
                    MzdKodSvatek = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSvatek,
                },
                new PrescasyMzdoveKodyD4()
                {
                    MzdKodBezny = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescBezny_n,
                    MzdKodSobota = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSobota_n,
                    MzdKodNedele = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescNedele_n,
                    MzdKodSvatek = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplPrescSvatek_n
                },
                pres,
                Convert.ToInt32(Parametry.ParametrCti("PřesčProplPoMes")),
                Zamestnanec.ParametryDochazky.PrescasyLimitNeplacenych.HasValue ? Zamestnanec.ParametryDochazky.PrescasyLimitNeplacenych.Value*60 : (int?)null,
                Convert.ToInt32(Parametry.ParametrCti("RočníLimitPřesčasů"))*60,
                Zamestnanec.ParametryDochazky.PrescasyNabizetVse,
                dchZpracovani.RozdeleniPrescasuProvedeno(),
                0,
                dchZpracovani.NarizenyPROdPocRoku(),
                dchZpracovani.LimitNeplacPrescasuKPocatkuObdobi(Zamestnanec.ParametryDochazky.PrescasyLimitNeplacenych));
            
            // Holidays for _od.._do; a null result is replaced by an empty list so later Contains
            // calls in GetDatumSvatekNocniSmena cannot fail.
            PlanovaciKalendar planKal = new PlanovaciKalendar(_od);
            Svatky = planKal.Svatky(_od,_do) ?? new List<DateTime>();
            // Holiday premium is assigned to a day by the end of the shift, applied to the whole
            // record.
            PriplatekSvatekSettings = new PriplatekSvatekSettingD4(this, 217,PriplatekSvatekVariantaPrirazovaniKeDni.CelyVykazPodleKonceSmeny,Zamestnanec.ParametryDochazky.NarokNaPriplZaPraciVeSvatek);
            MezismennaVolnaSettings = new MezismennaVolnaSettingsD4(this);
            PRISL_SMENY = ParametryDochazky.PRISL_SMENY;
            MimoradnaOdmenaMistoPrescasuSettings = new MimoradnaOdmenaMistoPrescasuSettingsD4(Zamestnanec.ParametryDochazky.KodMimoradneOdmenyMistoPrescasu);
            ExterniTerminalSettings = new ExterniTerminalSettingsD4(Zamestnanec.ParametryDochazky.ExterniTerminal);
        }

        /// <summary>
        /// Full load: settings first, then data; vypocet and denni_sumace widen what is read for
        /// calculation and daily summation.
        /// </summary>
        public void LoadParametrsZamData(bool denni_sumace, bool vypocet)
        {
            LoadParametrsZam();
            PruchodyNeupravene = GetRawData();
            // Smeny must be filled before GetPlnyFond, because the SKUT_FOND_ROVNA_SE_ZAK_FOND
            // mode sums these shift lengths.
            Smeny = GetIntervalySmen();
            PPDSettings = PPDSettingD4.Create(this);
            PPDSettings.Load();
            DenPrislZjistovatProtiPlanu = ParDoch.DenPrislZjistovatProtiPlanu;
            // The ELTAVEL_GROUP customer with calendar type 4 takes the actual fund as the
            // contractual fund; reduced-hours handling applies only when the employee has a
            // shortened contract and "ZkraceneUvazky" is "a".
            VypocetNadFondHodinSettings = new VypocetNadFondHodinSettingsD4((Zakaznik.IsCurrent("ELTAVEL_GROUP") && Zamestnanec.PracPom.Typ_kal == 4 ? VypocetNadFondHodinEnum.SKUT_FOND_ROVNA_SE_ZAK_FOND : VypocetNadFondHodinEnum.STANDARD), Zamestnanec.PracPom.ZkracenyUvazek && Parametry.ParametrCti("ZkraceneUvazky") == "a" ? VypocetNadFondHodinZkraceneUvazky.ZKUTECNENY_UVAZEK : VypocetNadFondHodinZkraceneUvazky.ZAKLADNI_UVAZEK);
            // Runs after VypocetNadFondHodinSettings is assigned, since GetPlnyFond branches on
            // its ZpusobZprac.
            PlnyFondPodleZakUvazku = GetPlnyFond();
            // Processing record of the previous month.
            DchZpracovaniMinMes = new DchZpracovani(OsCislo, CisloPom, Obdobi.AddMonths(-1));
            DchZpracovaniMinMes.Retrieve();
            // Worked intervals and daily sums are read with the true flag, i.e. for the
            // surrounding period rather than just Obdobi.
            OdpracovaneIntervalyOkolniObdobi = new OdpracovaneIntervalyD4(OsCislo, CisloPom, Obdobi, true);
            OdpracovaneIntervalyOkolniObdobi.Retrieve();
            DenniSumyOkolniObdobi = new DenniSumyD4(OsCislo, CisloPom, Obdobi, true);
            DenniSumyOkolniObdobi.Retrieve();
            // Stored clean daily sums are used only with UseDbCistyVykaz; otherwise an empty list
            // keeps later code free of null checks.
            DenniSumyObdobi = UseDbCistyVykaz ? Dch_den_suma.Retrieve(OsCislo, CisloPom, Obdobi) : new List<Str_dch_den_suma>();
            PrenosOdpracDobySetting = new PrenosOdprDobySettingD4(this);
            RizikoPorizovaniSetting = new RizikoPorizovaniSettingD4(this);

            SluzcestyUsekyKody = FunkceD4.SlcUsekyToDchKody();
            // NactiRucni still receives a call with null when the feature is off.
            if(StravnePelberexAktivni)
                _stravnePelberex.NactiRucni(DchDenRucneD4.RetrieveStravnePelberex(OsCislo,CisloPom,Obdobi, Obdobi.PosledniDen()));
            else
                _stravnePelberex.NactiRucni(null);

            if (RizikoPorizovaniSetting.Enabled)
            {
                RizikoPorizovaniData = new DchDenRucneD4(OsCislo, CisloPom, DchDenRucneIdentD4.Riziko).Retrieve(Obdobi);
            }

            // Bonus writing settings are needed only for a full calculation.
            if (vypocet)
            {
                OdmenyZapisSettings = new OdmenyZapisSettingD4(this);
            }
            // Non-short-circuit OR; with two bools it gives the same result as ||.
            if (vypocet | denni_sumace)
            {
                // Eltavel and LORVARIX customers get their own meal allowance variants; the
                // default one takes the country check and the "KodStravneMimoSmenu" code.
                if (IsEltavel)
                    StravenkySetting = new StravenkySettingD4Eltavel(this, new SazbyStravnehoDochazkaD4(Obdobi, Obdobi.PosledniDen()));
                else if (IsLORVARIX)
                    StravenkySetting = new StravenkySettingD4LORVARIX(this, new SazbyStravnehoDochazkaD4(Obdobi, Obdobi.PosledniDen()));
                else
                    StravenkySetting = new StravenkySettingD4(this, new SazbyStravnehoDochazkaD4(Obdobi, Obdobi.PosledniDen(), !Zakaznik.IsSR(), new SazbyStravenehoZahraniciParams(), Convert.ToInt32(Parametry.ParametrCti("KodStravneMimoSmenu")), true));

                // Overtime already transferred, filtered by type "1", and overtime marked for
                // payment in the period.
                PrescasyPrevedene = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "1").Retrieve();
                PrescasyUrceneKPropl = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, Obdobi.PrvniDen()).Retrieve();

                if (MimoradnaOdmenaMistoPrescasuSettings.Enabled)
                {
                    PrescasyMimoradnaOdmenaUlozeno = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.MimoradnaOdmenaMistoPrescasu, Obdobi.PrvniDen()).Retrieve();
                }

                

                if (NarizenePrescasyRozsirene)
                {
                    NarizenePrescasyUrceneKPropl = new PrescasyD4(OsCislo, CisloPom, HodinyNavicTyp.PrescasNarizeny, Obdobi.PrvniDen()).Retrieve();
                    // Transferred ordered overtime of types "4,5" is kept only when its date falls
                    // in a different month or year than its period.
                    NarizenePrescasyPrevedene = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(),"4,5").Retrieve().Where(aa => aa.Datum.Month != aa.Obdobi.Month || aa.Datum.Year != aa.Obdobi.Year).ToList();
                }

                PriplatkyVikendoveSettings = new PriplatkyVikendoveSettingD4(
                    new PriplatekSobotaSettingD4(){Narok = Zamestnanec.ParametryDochazky.NarokNaPriplZaSobotu,MzdKod = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplSobota(Obdobi, Zamestnanec.IdPodniku)},
                    new PriplatekNedeleSettingD4(){Narok = Zamestnanec.ParametryDochazky.NarokNaPriplZaNedeli,MzdKod = Zamestnanec.ParametryDochazky.ParametryPrenosu.KodPriplNedele(Obdobi, Zamestnanec.IdPodniku)},
                    Parametry.ParametrCti("SloucitZobrVikendPripl") == "a");
                


                // Transferred holiday work uses type "3".
                SvatkyPrevedene = new Prtl_prescasyD4(OsCislo, CisloPom, DatOd.PrvniDen(), "3").Retrieve();
                SvatkyUrceneKPropl = new PraceSvatekD4(OsCislo, CisloPom, HodinyNavicTyp.Prescas, Obdobi.PrvniDen()).Retrieve();

            }
        }

        /// <summary>
        /// Returns the full working fund in minutes for the period clipped to the employment start
        /// and end dates.
        /// </summary>
        private int GetPlnyFond()
        {
            DateTime datum_nastupu; DateTime? datum_ukonceni;
            Prac_pom.Get_datum_nastupu_ukonc(OsCislo, CisloPom, Obdobi.PrvniDen(), out datum_nastupu, out datum_ukonceni);

            // Employment start after DatOd moves the start forward; an end date before DatDo moves
            // the end back. The clipped range is used only in the STANDARD branch.
            DateTime od_tmp = datum_nastupu > DatOd ? datum_nastupu : DatOd;
            DateTime do_tmp = datum_ukonceni != null && datum_ukonceni < DatDo ? (DateTime)datum_ukonceni : DatDo;

            if (VypocetNadFondHodinSettings.ZpusobZprac == VypocetNadFondHodinEnum.SKUT_FOND_ROVNA_SE_ZAK_FOND)
                return (int)(Smeny?.Sum(aa => aa.Delka.TotalMinutes) ?? 0);
            else if (VypocetNadFondHodinSettings.ZpusobZprac == VypocetNadFondHodinEnum.STANDARD)
            {
                StrPracdnySvatky stras = PracdnySvatky.Get(od_tmp, do_tmp, 1, 1, Zamestnanec.PracPom.Zak_uvazek, Zamestnanec.PracPom.Zak_uvazek);
                // Working-day and holiday hours, missing values counted as 0, times 60: e.g. 160 +
                // 8 hours gives 10080 minutes.
                return (int) ((stras.Prhod.GetValueOrDefault() + stras.Svhod.GetValueOrDefault())*60);
            }
            else
                throw new Exception($"Hodnota VypocetNadFondHodinSettings.ZpusobZprac nastavena na chybnou hodnotu {VypocetNadFondHodinSettings.ZpusobZprac} ");
           
        }

        /// <summary>
        /// V ramci exportu je pozadavek na prenos rozdilu mezi fondem 
        /// </summary>
        public List<PrtlPrescasyD4Res> GetRozdilyVeFonduPoDnech()
        {
            // For each day of DatOd..DatDo, compares worked time plus absence with planned shift
            // length and records the difference.
            List<PrtlPrescasyD4Res> rozdily = new List<PrtlPrescasyD4Res>();
            for (DateTime current_date = DatOd; current_date <= DatDo; current_date = current_date.AddDays(1))
            {
                List<Tuple<string,int>> lPracStrDelka = new List<Tuple<string, int>>();
                int delka_od_posled_smeny = 0;

                // With extended ordered overtime, ordered compensatory leave also counts toward
                // the day's total.
                if (NarizenePrescasyRozsirene)
                {
                    delka_od_posled_smeny = (int)(GetOdpracovanaDobaProDen(current_date) + DataPrimarni.Where(aa => aa.DenPrislSmeny == current_date).Sum(aa => aa.Absence.TotalMinutes + ((IntervaloveD4)aa).NahradniVolnoNarizeny.TotalMinutes));
                }
                else
                {
                    delka_od_posled_smeny = (int)(GetOdpracovanaDobaProDen(current_date) + DataPrimarni.Where(aa => aa.DenPrislSmeny == current_date).Sum(aa => aa.Absence.TotalMinutes));
                }

                int delka_plan = (int)Smeny.Where(aa => aa.DenPrisl == current_date).Sum(aa => aa.Delka.TotalMinutes);
                // Positive means more than planned, negative less; zero adds nothing.
                int rozdil_v_min = delka_od_posled_smeny - delka_plan;

                if (rozdil_v_min != 0)
                {
                    if (rozdil_v_min > 0)
                    {
                        //mohu pouzit jako odpracovane pouze ostatni casti  smeny ktere jsou jako odpracovane a absence. 
                        List<IntervaloveD4> pouzitelne_smeny = DataPrimarni.Where(aa => aa.DenPrislSmeny == current_date && (aa.TypZaznamu == TypDchZaznamu.ABSENCE || aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA)).ToList();


                        // The surplus is taken from the end of the day: last usable record first,
                        // and within it the last break-free part first.
                        for (int i_pouz_smena = pouzitelne_smeny.Count() - 1; i_pouz_smena > -1 && rozdil_v_min != 0; i_pouz_smena--)
                        {
                            TimePeriodCollection bez_prest = pouzitelne_smeny[i_pouz_smena].BezPrestavekIntervaly;
                            for (int i_por_casti = bez_prest.Count - 1; i_por_casti > -1; i_por_casti--)
                            {
                                int delka_cast = (int)bez_prest[i_por_casti].Duration.TotalMinutes;
                                // Each part contributes its full length or only the remainder:
                                // surplus 90 with parts 60 and 45 takes 45 from the last part,
                                // then 45 of the 60, leaving 0. A surplus larger than all usable
                                // parts keeps its unassigned rest.
                                if (delka_cast <= rozdil_v_min)
                                {
                                    lPracStrDelka.Add(new Tuple<string,int>(pouzitelne_smeny[i_pouz_smena].PracStr,(int)bez_prest[i_por_casti].Duration.TotalMinutes));
                                    rozdil_v_min -= delka_cast;
                                }
                                else
                                {
                                    lPracStrDelka.Add(new Tuple<string, int>(pouzitelne_smeny[i_pouz_smena].PracStr, rozdil_v_min));
                                    rozdil_v_min = 0;
                                }
                                if (rozdil_v_min == 0)
                                    break;
                            }
                        }
                        

                        foreach (Tuple<string,int> sm in lPracStrDelka)
                        {
                            // Contributions for the same day and PracStr are merged into one
                            // entry.
                            int index = rozdily.FindIndex(aa => aa.Datum == current_date && aa.PracStr == sm.Item1);
                            if (index > -1)
                            {
                                rozdily[index].Delka += sm.Item2;
                            }
                            else
                            {
                                rozdily.Add(new PrtlPrescasyD4Res() {PracStr = sm.Item1, Datum = current_date, Delka = sm.Item2});
                            }
                        }
                    }
                    else
                    {
                        // A shortfall is stored as one entry with empty PracStr and negative
                        // length.
                        rozdily.Add(new PrtlPrescasyD4Res() {PracStr = "", Datum = current_date, Delka = rozdil_v_min});
                    }
                }
            }

            return rozdily;
        }

        /// <summary>
        /// Vrati hodinz ktere se outpracovali v ve Svatek
        /// </summary>
        /// <returns></returns>
        public List<PrtlPrescasyD4Res> GetOdpracVeSvatek()
        {
            // Holiday intervals of records whose shift day lies in _od.._do are summed in minutes
            // per PracStr and holiday date; the date comes from GetDatumSvatekNocniSmena, so a
            // night shift reaching into a holiday is counted on the holiday.
            List<PrtlPrescasyD4Res> res = DataPrimarni.Where(aa => aa.SvatekIntervaly.Count > 0 && aa.DenPrislSmeny <= _do && aa.DenPrislSmeny >= _od).SelectMany(aa => aa.SvatekIntervaly, (aa, item) => new { aa.PracStr, Datum = GetDatumSvatekNocniSmena(aa), Delka = (int)item.Duration.TotalMinutes }).GroupBy(x => new { x.PracStr, x.Datum }).Select(g => new PrtlPrescasyD4Res() { PracStr = g.Key.PracStr, Datum = g.Key.Datum, Delka = g.Sum(x => x.Delka) }).ToList() ?? new List<PrtlPrescasyD4Res>();
            // Each record booked with the compensatory-leave-for-holiday code reduces the result
            // by its absence minutes through Subtract.
            DataPrimarni.Where(aa => aa.KodStart == PriplatekSvatekSettings.KodNahradniVolnoZaSvatek).ToList().ForEach(aa =>
            {
                int zbytek;
                res.Subtract(null,null,(int)aa.Absence.TotalMinutes,out zbytek);
                // A positive zbytek becomes a negative entry on that record's shift day;
                // DenPrislSmeny.Value throws when the record has no shift day.
                if (zbytek > 0)
                    res.Add(new PrtlPrescasyD4Res() { PracStr = aa.PracStr, Datum = aa.DenPrislSmeny.Value, Delka = (int)(zbytek*-1) });
            });
            return res;
        }

        /// <summary>
        /// Returns the first holiday between the interval's start and end dates: a shift from 22:00
        /// the day before a holiday until 06:00 on it returns the holiday. Without a holiday it
        /// falls back to the shift day, then to the start date.
        /// </summary>
        private DateTime GetDatumSvatekNocniSmena(IntervaloveD4 aInterval)
        {
            for (DateTime datum = aInterval.Interval.Start.Date; datum <= aInterval.Interval.End.Date; datum = datum.AddDays(1))
                if (Svatky.Contains(datum))
                    return datum;

            return aInterval.DenPrislSmeny ?? aInterval.Interval.Start.Date;
        }
    }

}
