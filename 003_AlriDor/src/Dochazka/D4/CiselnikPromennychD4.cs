/*
 * Builds the overtime and transfer settings for one employee's attendance, and loads, distributes
 * and saves overtime rows for a processed period. PrenosOdprDobySettingD4 reads the employee's
 * transfer parameters to decide whether worked time is carried over. PrescasyD4 loads overtime
 * rows of one HodinyNavicTyp, spreads a payable total across them, deletes and reinserts the
 * stored rows, and then rebuilds a DochazkaD4 so its overtime sums are recomputed.
 * PrescasySettingD4 maps the processing mode, together with an employment end inside the period,
 * to the base and overtime sum kinds, and decides when payout is due against the balancing period.
 * PrescasyVyrovnavaciObdobiD4 finds the balancing period that contains a date, by grouped months
 * or by weeks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Itenso.TimePeriod;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using static AlriDor.Dochazka.PrescasyVyrovavaciObdobi;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Reads the employee's transfer parameters once in the constructor; the properties have
    /// private setters, so the result is fixed for the object's lifetime.
    /// </summary>
    public class PrenosOdprDobySettingD4
    {
        public bool Prenaset { get; private set; }
        public int? KodZaklMzdy { get; private set; }
        public IDochazkaD4 Dochazka { get; private set; }

        public PrenosOdprDobySettingD4(IDochazkaD4 doch)

        {
            Dochazka = doch;
            KodZaklMzdy = Dochazka.Zamestnanec.ParametryDochazky.ParametryPrenosu.KodZaklMzdy;
            Prenaset = true;

            // Transfer is switched off when the setting is ne, or when it is jen_dohody and the
            // employment relation is not a Dohoda; every other setting leaves Prenaset true.
            if (Dochazka.Zamestnanec.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.ne
             || (Dochazka.Zamestnanec.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.jen_dohody
              && !Dochazka.Zamestnanec.PracPom.Dohoda))
            {
                Prenaset = false;
            }
        }
    }
    public class PrescasyD4
    {
        /// <summary>
        /// GetType reports the runtime type, so this is 1 only for a plain PrescasyD4 and 3 for any
        /// derived type; the value is written as Odkud on every inserted row.
        /// </summary>
        public short PriznOdkud { get { return (short)(this.GetType() == typeof(PrescasyD4) ? 1 : 3); } }

        public decimal OsCislo { get; internal set; }
        public short CisloPom { get; internal set; }
        public DateTime Obdobi { get; internal set; }
        public HodinyNavicTyp TypHodinNavic { get; internal set; }
        public PrescasyD4(decimal os_cislo, short cislo_pom, HodinyNavicTyp typ, DateTime obd)
        {
            OsCislo = os_cislo;
            CisloPom = cislo_pom;
            Obdobi = obd;
            TypHodinNavic = typ;
        }

        /// <summary>
        /// The query is chosen by TypHodinNavic, and rows whose delka is zero or less are dropped.
        /// Both Delka and DelkaKProplaceni start at the full delka, so the whole amount counts as
        /// payable until DoplnKProplac or SlouceniSplacenymi changes it.
        /// </summary>
        public List<PrtlPrescasyD4Res> Retrieve()
        {
            DataTable DtPrescasy = new DataTable();

            if (TypHodinNavic == HodinyNavicTyp.PrescasNarizeny)
            {
                DtPrescasy = Prescasy.GetPrescasyNarizene(Obdobi, OsCislo, CisloPom);
            }
            else if (TypHodinNavic == HodinyNavicTyp.MimoradnaOdmenaMistoPrescasu)
            {
                DtPrescasy = Prescasy.GetMimorOdmena(Obdobi, OsCislo, CisloPom);
            }
            else
            {
                DtPrescasy = Prescasy.GetPrescasy(Obdobi, OsCislo, CisloPom);
            }

            return DtPrescasy
                .AsEnumerable()
                .Where(aa => aa.Field<int>("delka") > 0)
                .Select(aa => new PrtlPrescasyD4Res
                {
                    PracStr = aa.Field<string>("prac_str").SafeTrim(),
                    DelkaKProplaceni = aa.Field<int>("delka"),
                    Delka = aa.Field<int>("delka"),
                    Datum = aa.Field<DateTime>("datum"),
                    Co = aa.Field<short>("co"),
                })
                .ToList();
        }


        /// <summary>
        /// Inserts one StrPrescasy row for each entry with a positive DelkaKProplaceni and skips
        /// entries with zero, so Save depends on its earlier delete to clear rows that are no
        /// longer payable. Obd_vzniku is the first day of the entry's month, and Dat_uplatneni is
        /// the period this object was built for.
        /// </summary>
        public void Ulozit(List<PrtlPrescasyD4Res> pr)
        {
            foreach (var will in pr.Where(aa => aa.DelkaKProplaceni > 0))
            {
                var save = new StrPrescasy
                {
                    Os_cislo = OsCislo,
                    Cislo_pom = CisloPom,
                    Datum_vzniku = will.Datum,
                    Obd_vzniku = will.Datum.PrvniDen(),
                    Dat_uplatneni = Obdobi,
                    Prac_str = will.PracStr,
                    Odkud = (short) PriznOdkud,
                    Hodiny = will.DelkaKProplaceni,
                    Co = (short) TypHodinNavic,
                };
                Prescasy.DbInsert(ref save);
            }
        }


        /// <summary>
        /// Greedy fill in list order. Every payable amount is first reset to zero, and the
        /// requested minutes are capped at the sum of Delka. Each entry is then filled completely
        /// while the remainder allows it. Example: sp of 150 minutes over Delka 60, 60, 60 gives
        /// 60, 60, 30, and any later entries keep zero.
        /// </summary>
        public void DoplnKProplac(ref List<PrtlPrescasyD4Res> pr, TimeSpan sp)
        {
            int celkemkproplaceni = (int)sp.TotalMinutes;
            pr.ForEach(aa => { aa.DelkaKProplaceni = 0; });
            int celkempresc = pr.Sum(aa => { return aa.Delka; });

            if (celkempresc < celkemkproplaceni)
            {
                celkemkproplaceni = celkempresc;
            }

            foreach (var will in pr.Where(aa => aa.Delka > 0))
            {
                if (will.Delka <= celkemkproplaceni)
                {
                    will.DelkaKProplaceni = will.Delka;
                    celkemkproplaceni -= will.Delka;
                }
                else
                {
                    will.DelkaKProplaceni = celkemkproplaceni;
                    celkemkproplaceni = 0;
                }
                if (celkemkproplaceni == 0)
                {
                    // Because pr is passed by ref, the caller's list is replaced here by one
                    // without entries whose Delka is zero or less. This happens only on the path
                    // where the remainder reaches zero.
                    pr = pr.Where(aa => aa.Delka > 0).ToList();
                    return;
                }
            }
        }

        /// <summary>
        /// The order of steps matters. Existing rows of this type for the period are deleted before
        /// Ulozit inserts, so repeated saves do not duplicate rows. After that, the processing time
        /// is updated, and a fresh DochazkaD4 is loaded, prepared, filled day by day and
        /// recalculated, so its overtime sums include the new rows before they are written back.
        /// The catch only rethrows, so any exception reaches the caller unchanged.
        /// </summary>
        public void Save(List<PrtlPrescasyD4Res> pr)
        {
            try
            {
                if (TypHodinNavic == HodinyNavicTyp.PrescasNarizeny)
                {
                    Prescasy.DbDeletePrescasyNarizeneRozs(OsCislo, CisloPom, Obdobi);
                }
                else if (TypHodinNavic == HodinyNavicTyp.MimoradnaOdmenaMistoPrescasu)
                {
                    Prescasy.DbDeleteMimoradnaOdmenaMistoPrescasu(OsCislo, CisloPom, Obdobi);
                }
                else
                {
                    Prescasy.DbDeletePrescasy(OsCislo, CisloPom, Obdobi);
                }
                Ulozit(pr);

                new DchZpracovani(OsCislo, CisloPom, Obdobi).UpdateCasRozdeleniPr();
                var doch = new DochazkaD4(OsCislo, CisloPom, Obdobi);
                doch.LoadParametrsZamData(true, false);
                doch.Prepare();
                doch.DataPoDnechFill();
                doch.PrescasySumyVypocet();

                doch.PrescasySumyToDchZpracovani();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// For each consolidated entry, copies DelkaKProplaceni from the first kzapl entry with the
        /// same Datum; entries with no matching date keep their current value.
        /// </summary>
        internal void SlouceniSplacenymi(ref List<PrtlPrescasyD4Res> konsolid, List<PrtlPrescasyD4Res> kzapl)
        {

            foreach (var aa in konsolid)
            {
                var pr = kzapl.FirstOrDefault(bb => bb.Datum == aa.Datum) ?? new PrtlPrescasyD4Res();
                if (pr.Datum == aa.Datum)
                {
                    aa.DelkaKProplaceni = pr.DelkaKProplaceni;
                }
            }
        }

        /// <summary>
        /// Deletes the ordered-overtime rows for the single day datum, then inserts pr with Obdobi
        /// as the period to apply, not datum.
        /// </summary>
        public void SaveNarizene(List<PrtlPrescasyD4Res> pr, DateTime datum)
        {
            try
            {
                Prescasy.DbDeleteNarizenyPrescasVeDni(OsCislo, CisloPom, datum);
                UlozitNarizene(pr, Obdobi);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Works like Ulozit, except that Co is set per entry from a PlanovaciKalendar built for
        /// the obdobi argument: 5 when the day is a holiday according to JeSvatekVcetneVikendoveho,
        /// otherwise 4.
        /// </summary>
        void UlozitNarizene(List<PrtlPrescasyD4Res> pr, DateTime obdobi)
        {
            var kalendar = new PlanovaciKalendar(obdobi);

            foreach (var will in pr.Where(aa => aa.DelkaKProplaceni > 0))
            {
                short co = 4; //tvrdě daný kod pro vikend coz muze byt problem

                if (kalendar.JeSvatekVcetneVikendoveho(will.Datum))
                {
                    co = 5;
                }

                var save = new StrPrescasy
                {
                    Os_cislo = OsCislo,
                    Cislo_pom = CisloPom,
                    Datum_vzniku = will.Datum,
                    Obd_vzniku = will.Datum.PrvniDen(),
                    Dat_uplatneni = Obdobi,
                    Prac_str = will.PracStr,
                    Odkud = (short) PriznOdkud, // 1 — D4 prescasy, 3 — D4 prescasy navic
                    Hodiny = will.DelkaKProplaceni,
                    Co = co,
                };
                Prescasy.DbInsert(ref save);
            }
        }
    }

    /// <summary>
    /// Holds the overtime processing parameters for one attendance. ZakladTyp and PrescasTyp are
    /// getter-only and are computed once in the constructor, so a later change to
    /// ZpusobZpracPrescasu does not update them.
    /// </summary>
    public class PrescasySettingD4
    {
        IDochazkaD4 _doch;
        public ZpusobZpracPrescasu ZpusobZpracPrescasu { get; internal set; }
        public PrescasyVyrovnavaciObdobiD4 VyrovnavaciObdobi { get; internal set; }
        public int? MzdKodNadcas { get; internal set; }
        public int? MzdKodZakladPr { get; internal set; }
        public PrescasyMzdoveKodyD4 PlacenyPrescasMzdoveKody { get; set; }
        public PrescasyMzdoveKodyD4 NeplacenyPrescasMzdoveKody { get; set; }
        public int? LimitNeplacenych { get; internal set; }
        public int LimitRocni { get; internal set; }
        public int ProplacetPoMesicich { get; internal set; }
        public bool NabizetVseKProplaceni { get; internal set; }
        public bool JenZakladPrescasu { get { return ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl; } }
        public DoplPrescEnum DoplPresc { get; internal set; }
        /// <summary>
        /// Payout deadline: the first day of DatOd's month moved forward by ProplacetPoMesicich + 1
        /// months. Example: DatOd in March with ProplacetPoMesicich 2 gives the first day of June.
        /// When the employment end date falls inside DatOd..DatDo, the deadline is pushed out to
        /// DateTime.MaxValue.Date instead.
        /// </summary>
        public DateTime CasLimitProProplaceni
        {
            get
            {
                if (_doch.Zamestnanec.PracPom.Datum_ukonc <= _doch.DatDo  // POkud je v úvazku datum ukonceni
                        && _doch.Zamestnanec.PracPom.Datum_ukonc >= _doch.DatOd) // a je to dat ukonceni je v danem obdobi
                {
                    return DateTime.MaxValue.Date;  // datum limitu za koncem intervalu staci muze byt MAX
                }
                var prvnidenintervalu = _doch.DatOd.PrvniDen();
                return prvnidenintervalu.AddMonths(ProplacetPoMesicich + 1);
            }

        }
        public SumaPrescasuEnum ZakladTyp { get; }
        public SumaPrescasuEnum PrescasTyp { get; }
        public bool RucneVybranoKProplaceni { get; private set; }
        public int NadPlnyFondOdPocRoku { get; private set; }
        public int NPROdPocRoku { get; private set; }
        public int? LimitNeplacKPocatkuObdobi { get; set; }


        /// <summary>
        /// Returns true in two cases. The first is a balancing period that starts and ends in the
        /// same month, where datum moved by ProplacetPoMesicich month ends lands exactly on DatDo.
        /// The second is a datum before ZacVO, where ZacVO moved by ProplacetPoMesicich - 1 month
        /// ends falls on or before the last day of DatDo's month.
        /// </summary>
        public bool ProplatitPrescasPoMesicich(DateTime datum)
        {
            if (VyrovnavaciObdobi.ZacVO.PrvniDen() == VyrovnavaciObdobi.KonecVO.PrvniDen() && datum.PosledniDenZaMesicu(ProplacetPoMesicich) == _doch.DatDo)
                return true;  // stejny mesic takze musim provest presun

            if (datum < VyrovnavaciObdobi.ZacVO)
                if (VyrovnavaciObdobi.ZacVO.PosledniDenZaMesicu(ProplacetPoMesicich - 1) <= _doch.DatDo.PosledniDen())
                    return true;  // v ramci 3O dochazi k presunuti, zkontroluji jestli spadaji dny a nebo se to musi presunout

            return false;
        }

        /// <summary>
        /// True only while processing the period whose DatDo equals the balancing period end, with
        /// datum on or before that end and hours not picked by hand.
        /// </summary>
        public bool ProplatitPoslMesicVO(DateTime datum)
        {
            if (datum <= VyrovnavaciObdobi.KonecVO && _doch.DatDo == VyrovnavaciObdobi.KonecVO && !RucneVybranoKProplaceni)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stores the arguments unchanged, then derives ZakladTyp and PrescasTyp. That call must
        /// come after _doch, ZpusobZpracPrescasu and VyrovnavaciObdobi are assigned, because the
        /// mapping reads all three.
        /// </summary>
        public PrescasySettingD4(IDochazkaD4 doch, ZpusobZpracPrescasu zpusob, PrescasyVyrovnavaciObdobiD4 vo, int? kodNadcas, int? kodZaklad, PrescasyMzdoveKodyD4 mzd_kody_pl_prescas, PrescasyMzdoveKodyD4 mzd_kody_nepl_prescas, DoplPrescEnum dopl_presc, int proplacet_po_mesicich, int? limit_neplac, int limit_rocni, bool nabizetVseKproplaceni, bool rucneVybranoKProplaceni, int nad_plny_fond_od_poc_roku, int npr_od_poc_roku, int? limit_neplac_k_pocatku_obd)
        {
            _doch = doch;
            ZpusobZpracPrescasu = zpusob;
            VyrovnavaciObdobi = vo;
            MzdKodNadcas = kodNadcas;
            MzdKodZakladPr = kodZaklad;
            PlacenyPrescasMzdoveKody = mzd_kody_pl_prescas;
            NeplacenyPrescasMzdoveKody = mzd_kody_nepl_prescas;
            DoplPresc = dopl_presc;
            ProplacetPoMesicich = proplacet_po_mesicich;
            LimitNeplacenych = limit_neplac;
            LimitRocni = limit_rocni;
            NabizetVseKProplaceni = nabizetVseKproplaceni;
            RucneVybranoKProplaceni = rucneVybranoKProplaceni;
            NadPlnyFondOdPocRoku = nad_plny_fond_od_poc_roku;
            NPROdPocRoku = npr_od_poc_roku;
            LimitNeplacKPocatkuObdobi = limit_neplac_k_pocatku_obd;

            JakeHodinyPouzitKeZpracovaniDochazky(out SumaPrescasuEnum zaklad, out SumaPrescasuEnum prescas);
            ZakladTyp = zaklad;
            PrescasTyp = prescas;
        }

        /// <summary>
        /// FUNCTION Hodiny_k_uzaverce.
        /// </summary>
        public SumaPrescasuEnum JakeHodinyPouzitKeUzaverceDochazky()
        {
            // Returns nespecifikovano whatever the settings are.
            return SumaPrescasuEnum.nespecifikovano;
        }

        /// <summary>
        /// FUNCTION Co_je_v_intervalu.
        /// </summary>
        public void JakeHodinyPouzitKeZpracovaniDochazky(out SumaPrescasuEnum zaklad, out SumaPrescasuEnum prescas)
        {
            zaklad = SumaPrescasuEnum.nespecifikovano;
            prescas = SumaPrescasuEnum.nespecifikovano;

            if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.ProplaceniAPrevodPodleLimituNeplacenych)
            {
                zaklad = SumaPrescasuEnum.jenaktobdobi;
                prescas = SumaPrescasuEnum.podlelimitu;
            }
            else if (_doch.Zamestnanec.PracPom.Datum_ukonc <= _doch.DatDo  // pokud je datum ukončenní naroven nebo před datem konce aktualniho obd
              && _doch.Zamestnanec.PracPom.Datum_ukonc >= _doch.DatOd   // a datum ukončení je v aktuálním období
              && (ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet || ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas))
            {
                zaklad = SumaPrescasuEnum.jenaktobdobi;
                prescas = SumaPrescasuEnum.vse;
            }
            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas)
            {
                zaklad = SumaPrescasuEnum.nic;
                prescas = SumaPrescasuEnum.vse;
            }

            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekPrevest)
            {
                zaklad = SumaPrescasuEnum.jenaktobdobi;
                prescas = SumaPrescasuEnum.vybrano;
            }
            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemAnaKonciVOproplacet)
            {
                // The month starting at DatOd's first day is tested as the balancing period end.
                // If it is the end, all overtime is used; otherwise only the selected hours are
                // used.
                if (VyrovnavaciObdobi.IsKonecVO(_doch.DatOd.PrvniDen()))
                {
                    zaklad = SumaPrescasuEnum.jenaktobdobi;
                    prescas = SumaPrescasuEnum.vse;
                }
                else
                {
                    zaklad = SumaPrescasuEnum.jenaktobdobi;
                    prescas = SumaPrescasuEnum.vybrano;
                }
            }
            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.VyberHodinZbytekZahod || ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetVyberemProplaceNaKonciVOZahodit)
            {
                zaklad = SumaPrescasuEnum.jenaktobdobi;
                prescas = SumaPrescasuEnum.vybrano;
            }

            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.ZbytekPrevest || ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrevest)
            {
                // Both transfer modes use the remaining hours for both base and overtime.
                zaklad = SumaPrescasuEnum.zbyvajici;
                prescas = SumaPrescasuEnum.zbyvajici;
            }
            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.PrevadetZakladVAktMesVyberemAPoStanMesicichPropl)
            {
                zaklad = SumaPrescasuEnum.jenaktobdobi;
                prescas = SumaPrescasuEnum.podledatavzniku;
            }
            else if (ZpusobZpracPrescasu == ZpusobZpracPrescasu.BezPrescasu)
            {
                zaklad = SumaPrescasuEnum.nic;
                prescas = SumaPrescasuEnum.nic;
            }

        }
    }


    /// <summary>
    /// Computes the balancing period that contains a given date. Zad_Obdobi is that interval, and
    /// Obdobi keeps the requested date and, for weekly periods, how the requested month splits at
    /// the period boundary.
    /// </summary>
    public class PrescasyVyrovnavaciObdobiD4
    {
        public TimeInterval Zad_Obdobi;
        public PrescasyVyrovavaciObdobi.ObdobiPar Obdobi = new PrescasyVyrovavaciObdobi.ObdobiPar();
        VYROVNAVACI_OBDOBI_TYP _jednotka;

        public DateTime ZacVO { get { return Zad_Obdobi.Start; } }
        public DateTime KonecVO { get { return Zad_Obdobi.End; } }

        public VYROVNAVACI_OBDOBI_TYP Jednotka { get; internal set; }
        public int PrvniMesicVyrovnavacihoObdobi { get; internal set; }
        public int PoceVyrovnavacichObdobi { get; internal set; }
        public DateTime ObdobiZadane { get; internal set; }
        public DateTime? TydenniStartDatum { get; internal set; }
        public int? DelkaVO { get; internal set; }

        /// <summary>
        /// A first month of 0 becomes 1 and a count of 0 becomes 12. For TYDENNI both
        /// TydenniStartDatum and DelkaVO must be set, because _vyrObd reads their Value.
        /// </summary>
        public PrescasyVyrovnavaciObdobiD4(VYROVNAVACI_OBDOBI_TYP typ, DateTime obdobi, int prvniMesicVyrObdobi, int pocetVyrovnvavacichObdobi, DateTime? tydenni_start_datum, int? delka)
        {
            Jednotka = typ;
            ObdobiZadane = obdobi;
            PrvniMesicVyrovnavacihoObdobi = prvniMesicVyrObdobi == 0 ? 1 : prvniMesicVyrObdobi;
            PoceVyrovnavacichObdobi = pocetVyrovnvavacichObdobi == 0 ? 12 : pocetVyrovnvavacichObdobi;
            TydenniStartDatum = tydenni_start_datum;
            DelkaVO = delka;
            _vyrObd(obdobi);
        }


        /// <summary>
        /// For CASNEUS, the result is true when the period end equals the last day of obdobi's
        /// month. For TYDENNI, it is true when the end, or failing that the start, lies between
        /// obdobi and its month end, and datum_konce reports that boundary. Any other unit gives
        /// false with datum_konce left at default.
        /// </summary>
        public bool IsKonecVO(DateTime obdobi, out DateTime datum_konce)
        {
            datum_konce = default(DateTime);
            if (Jednotka == VYROVNAVACI_OBDOBI_TYP.CASNEUS)
            {
                if (Zad_Obdobi.End == obdobi.PosledniDen())
                {
                    datum_konce = Zad_Obdobi.End;
                    return true;
                }
            }
            else if (Jednotka == VYROVNAVACI_OBDOBI_TYP.TYDENNI)
            {
                if (Zad_Obdobi.End >= obdobi && Zad_Obdobi.End <= obdobi.PosledniDen())
                {
                    datum_konce = Zad_Obdobi.End;
                    return true;
                }
                if (Zad_Obdobi.Start >= obdobi && Zad_Obdobi.Start <= obdobi.PosledniDen())
                {
                    datum_konce = Zad_Obdobi.Start;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Convenience overload that discards the boundary date.
        /// </summary>
        public bool IsKonecVO(DateTime obdobi)
        {
            return IsKonecVO(obdobi, out DateTime datum_konce);
        }

        void _vyrObd(DateTime obdobi)

        {
            Zad_Obdobi = new TimeInterval();
            _jednotka = Jednotka;
            Obdobi.value = obdobi;
            if (Jednotka == VYROVNAVACI_OBDOBI_TYP.CASNEUS)
            {
                // A month earlier than the first balancing month belongs to a cycle that began in
                // the previous year.
                var year = obdobi.Year;
                if (obdobi.Month < PrvniMesicVyrovnavacihoObdobi)
                {
                    year--;
                }
                // The period length in months is 12 / PoceVyrovnavacichObdobi with integer
                // division. Example: first month 4 and count 4 give 3-month periods. A February
                // date in year Y uses year Y-1, and the candidates start in April, July, October
                // and then January (AddMonths rolls into Y); the last candidate covers January to
                // March and contains the date.
                var kolikosezkombinuje = 12 / PoceVyrovnavacichObdobi;
                var start = PrvniMesicVyrovnavacihoObdobi;
                // Candidates move forward one period length at a time. The loop exits only when a
                // candidate's first-to-last-day range contains obdobi.
                while (true)
                {
                    var Od = new DateTime(year, 1, 1).AddMonths(start - 1);
                    var Do = Od.AddMonths(kolikosezkombinuje);
                    var DoFin = Do.AddDays(-1);
                    if (Od <= obdobi && DoFin >= obdobi)
                    {
                        Zad_Obdobi = new TimeInterval(Od, DoFin);
                        break;
                    }
                    start += kolikosezkombinuje;

                }
            }
            else if (Jednotka == VYROVNAVACI_OBDOBI_TYP.TYDENNI)
            {
                // Counts the whole weekly periods between TydenniStartDatum and obdobi from the
                // day count that DaysAfter returns. Example: DelkaVO 2 and a count of 20 give (20
                // + 1) / 7 = 3, then 3 / 2 = 1, so Od = start + 14 days and Do = start + 27 days.
                var temp = (F_DateTime.DaysAfter(TydenniStartDatum.Value, obdobi) + 1) / 7 / DelkaVO.Value;
                var Od = TydenniStartDatum.Value.AddDays(temp * DelkaVO.Value * 7);
                var Do = Od.AddDays(DelkaVO.Value * 7 - 1);
                Zad_Obdobi = new TimeInterval(Od, Do);

                // Integer division truncates toward zero, so for dates before TydenniStartDatum
                // the computed start can fall after obdobi. In that case the interval is shifted
                // back by one period length.
                if (Zad_Obdobi.Start > obdobi)
                {
                    Zad_Obdobi.Move(-new TimeSpan(DelkaVO.Value * 7, 0, 0, 0));
                }

                // 'Je-li nalezene VO na dva mesice
                var ais = new TimePeriodCollection
                {
                    Zad_Obdobi
                };
                // The requested month is taken from Obdobi.value to its last day.
                var zadobdobi = new TimeInterval(Obdobi.value, Obdobi.value.PosledniDen());
                var bis = new TimePeriodCollection
                {
                    zadobdobi
                };

                // Subtracts the balancing period from the requested month, leaving the parts of
                // the month that fall outside the period.
                var diff = new TimePeriodSubtractor<TimeRange>().SubtractPeriods(bis, ais);

                // When part of the month falls outside the period, the month is split at the start
                // of the first leftover piece: the first interval runs from obdobi to that point,
                // the second from the next day to the month end. When nothing is left over, both
                // intervals are the whole month.
                if (diff.Count > 0)
                {
                    Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO = new TimeInterval(obdobi, diff[0].Start);
                    Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI = new TimeInterval(diff[0].Start.AddDays(1), obdobi.PosledniDen());
                }
                else
                {
                    Obdobi.INTERVAL_OD_ZACATKU_ZAD_OBDOBI_DO_KONCE_VO = zadobdobi;
                    Obdobi.INTERVAL_OD_KONCE_VO_DO_KONCE_ZAD_OBDOBI = zadobdobi;
                }

            }

        }
    }
}
