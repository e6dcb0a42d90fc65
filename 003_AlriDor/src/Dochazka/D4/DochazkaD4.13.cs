/*
 * Builds one employee's attendance summary rows for payroll and the matching DchZpracovani totals.
 * GetZpracovani first runs the overtime sum calculation. It then collects rows from the private
 * helpers in a fixed order and calls Doplnit on each row. It fills the monthly totals from Smeny,
 * DataPoDnech.Sumy and the collected rows, and returns only the rows that carry hours, days or an
 * amount. The absence list is shared between steps: ZpracOdpracDobuAPrescasy may rewrite its rows
 * before they are added to the output.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Returns the filtered row list and replaces this.DchZpracovani as a side effect, so
        /// callers reading DchZpracovani must call this first.
        /// </summary>
        public List<Dch_SumaceD4> GetZpracovani()
        {
            List<Dch_SumaceD4> dch_SumaceDs = new List<Dch_SumaceD4>();

            try
            {
                // Called before any row is built; the PrescasySumy totals are only read after it.
                PrescasySumyVypocet();

                dch_SumaceDs.AddRange(_smennePriplZpracovat());
                dch_SumaceDs.AddRange(_pohotovostiZpracovat());

                if (PohotovostiRozsirene)
                {
                    dch_SumaceDs.AddRange(_pohotovostiRozsireneZpracovat());
                }

                // The absence rows are read by _pripl_svatek_zpracovat first, then passed by ref
                // so ZpracOdpracDobuAPrescasy can change their wage codes.
                var absence = _absenceZpracovat();
                dch_SumaceDs.AddRange(_pripl_svatek_zpracovat(absence));

                List<Dch_SumaceD4> odprac = ZpracOdpracDobuAPrescasy(ref absence);

                // Absence rows are added only after ZpracOdpracDobuAPrescasy has run, so the
                // output carries the codes it rewrote.
                dch_SumaceDs.AddRange(absence);
                dch_SumaceDs.AddRange(odprac);

                dch_SumaceDs.AddRange(_narizene_prescasy());

                dch_SumaceDs.AddRange(_priplatkySobotaNedeleZpracovat());

                dch_SumaceDs.AddRange(_stravenkyZpracovat());

                dch_SumaceDs.AddRange(_priplatky_obecne());

                dch_SumaceDs.AddRange(_mimoradnaOdmenaMistoPrescasu());

                // Doplnit runs on every collected row before filtering, including rows that the
                // filter at the end will drop.
                dch_SumaceDs.ForEach(aa =>
                {
                    aa.Doplnit(this, true);
                });

                // A fresh DchZpracovani is built for the month that contains _od, so nothing from
                // an earlier call survives.
                this.DchZpracovani = new DchZpracovani(this.OsCislo, this.CisloPom, this._od.PrvniDen()) { PlnyFondPodleZakUvazku = TimeSpan.FromMinutes(GetPlnyFond()) };
                // The shift fund is split by the Svatek flag: non-holiday shift lengths go to
                // FondPrac, holiday ones to FondSvat.
                this.DchZpracovani.FondPrac = TimeSpan.FromMinutes(Smeny.Where(aa => aa.Svatek == false).Sum(aa => aa.Delka.TotalMinutes));
                this.DchZpracovani.FondSvat = TimeSpan.FromMinutes(Smeny.Where(aa => aa.Svatek == true).Sum(aa => aa.Delka.TotalMinutes));
                this.DchZpracovani.Absence = this.DataPoDnech.Sumy.AbsenceTS;
                this.DchZpracovani.Odpracovano = this.DataPoDnech.Sumy.OdpracTS;
                this.DchZpracovani.Rozdil = this.DataPoDnech.Sumy.RozdilTS;

                // LimitNeplacenych is nullable; the lifted comparison is false for null, so the
                // yearly limit is set only for a positive value.
                if (PrescasySetting.LimitNeplacenych > 0)
                    this.DchZpracovani.NeplacPrLimitRocni = TimeSpan.FromMinutes(PrescasySetting.LimitNeplacenych.Value);

                // The used unpaid amount is filled only when the compensation period ends in the
                // same month as DatDo; otherwise it keeps its default.
                if (PrescasySetting.VyrovnavaciObdobi.KonecVO.PosledniDen() == this.DatDo.PosledniDen())
                    this.DchZpracovani.NeplacPrAkt = TimeSpan.FromMinutes(PrescasyPrepare.DelkaCerpanoLimitNeplacenych ?? 0);

                // By default only the payable length counts; in extended mode the next block
                // overwrites this with the full length.
                this.DchZpracovani.NarizenyPrescas = TimeSpan.FromMinutes(NarizenyPrescasListAllMesic.Sum(aa => aa.DelkaKProplaceni));
                if (NarizenePrescasyRozsirene)
                {
                    this.DchZpracovani.NarizenyPrescas = TimeSpan.FromMinutes(NarizenyPrescasListAllMesic.Sum(aa => aa.Delka));
                    this.DchZpracovani.NarizenyPrescasPrevedeno = TimeSpan.FromMinutes(NarizenePrescasyPrevedene.Sum(aa => aa.Delka));
                    // Sum over decimal? skips nulls and yields 0 when nothing matches, so .Value
                    // does not fail on an empty selection.
                    this.DchZpracovani.NarizenyPrescasProplaceno = TimeSpan.FromHours((double)dch_SumaceDs.Where(aa => aa.Typ == DchCistyVykazTyp.narizeny_prescas).Sum(bb => bb.Hodiny).Value);
                    this.DchZpracovani.NarizenyPrescasSumaRok = TimeSpan.FromMinutes(PrescasySumy.NarizenySumaZaRok ?? 0);
                }

                // Counts the hours of rows with wage code 217, read from the assembled rows and
                // not from the shifts.
                this.DchZpracovani.OdprSvatek = TimeSpan.FromHours((double)dch_SumaceDs.Where(aa => aa.MzdKod == 217).Sum(aa => aa.Hodiny).Value);
                this.DchZpracovani.PrPrevedeno = TimeSpan.FromMinutes(this.PrescasyPrevedene.Sum(aa => aa.Delka));
                this.DchZpracovani.PrProplaceno = TimeSpan.FromHours((double)dch_SumaceDs.Where(aa => aa.Typ == DchCistyVykazTyp.prescas).Sum(aa => aa.Hodiny).Value);

                // Only a positive difference is split; otherwise NadFondDoPlnohoZakonnehoFond
                // keeps its default.
                if (this.DchZpracovani.Rozdil.TotalMinutes > 0)
                {
                    //hodiny co mu jsou do zákonného plného fondu
                    var fondDoPlnehoZakonnehoFondu = (int)this.DchZpracovani.PlnyFondPodleZakUvazku.TotalMinutes - (int)(this.DchZpracovani.FondPrac.TotalMinutes + this.DchZpracovani.FondSvat.TotalMinutes);
                    // p is the difference capped at the gap to the full fund. Example: full 9600
                    // min, fund 8400 min, gap 1200; a difference of 1500 gives 1200 and 600 gives
                    // 600. The int casts drop fractional minutes.
                    var p = 0;

                    if (this.DchZpracovani.Rozdil.TotalMinutes > fondDoPlnehoZakonnehoFondu)
                    {
                        p = fondDoPlnehoZakonnehoFondu;
                    }
                    else
                    {
                        p = (int)this.DchZpracovani.Rozdil.TotalMinutes*1;
                    }

                    // When the shift fund already reaches the full fund, the gap is negative and p
                    // is clamped to 0.
                    if (p <= 0)
                        p = 0;

                    this.DchZpracovani.NadFondDoPlnohoZakonnehoFond = TimeSpan.FromMinutes(p);
                }


                this.DchZpracovani.PrescasSumaRok = TimeSpan.FromMinutes(PrescasySumy.DelkaSumaZaRok ?? 0);
            }
            catch (Exception)
            {
                throw;
            }

            // Rows with none of Hodiny, Dny or Castka are dropped. A row with Hodiny = 0 still has
            // a value and is kept.
            dch_SumaceDs = dch_SumaceDs.Where(aa => (aa.Hodiny.HasValue || aa.Dny.HasValue || aa.Castka.HasValue)).ToList();

            return dch_SumaceDs;
        }

        /// <summary>
        /// Returns at most one row, holding the summed payable length in hours under the configured
        /// reward code.
        /// </summary>
        private IEnumerable<Dch_SumaceD4> _mimoradnaOdmenaMistoPrescasu()
        {
            List<Dch_SumaceD4> kody = new List<Dch_SumaceD4>();

            if (MimoradnaOdmenaMistoPrescasuSettings.Enabled)
            {
                // Example: 90 payable minutes give Doba 1:30 and Hodiny 1.5.
                var del = TimeSpan.FromMinutes(MimoradnaOdmenaMistoPrescasu.Data.Sum(aa => aa.DelkaKProplaceni));//delka k proplaceni

                if (del.TotalMinutes > 0)
                {
                    var ds = new Dch_SumaceD4();
                    ds.MzdKod = MimoradnaOdmenaMistoPrescasuSettings.KodMimorOdmeny;
                    ds.PracStr = Zamestnanec.PracPom.Prac_str;
                    ds.Typ = DchCistyVykazTyp.nespecifikovano;
                    ds.Doba = del;
                    ds.Hodiny = (decimal)del.TotalHours;

                    kody.Add(ds);
                }
            }

            return kody;
        }

        /// <summary>
        /// Builds worked-time rows for wage codes marked by PriplDPP 1, 2 or 3. The same wage code
        /// can be emitted several times.
        /// </summary>
        private IEnumerable<Dch_SumaceD4> _priplatky_obecne()
        {
            List<Dch_SumaceD4> res = new List<Dch_SumaceD4>();

            if (IsEltavel)
                return res;

            // Each pair is (wage code, level). Codes with PriplDPP 1 keep the DayToInt1 value,
            // while codes with 2 and 3 are rewritten to 8 and 9 below.
            List<Tuple<int, int>> kody_pripl = new List<Tuple<int, int>>();

            var a = DchKody.Where(aa => aa.Promenna == ParVystupSloupec.prac && aa.PriplDPP == 1).Select(aa => Tuple.Create(aa.MzdKod ?? 0, DayOfWeek.Saturday.DayToInt1()));
            var b = DchKody.Where(aa => aa.Promenna == ParVystupSloupec.prac && aa.PriplDPP == 2).Select(aa => Tuple.Create(aa.MzdKod ?? 0, DayOfWeek.Sunday.DayToInt1()));
            var c = DchKody.Where(aa => aa.Promenna == ParVystupSloupec.prac && aa.PriplDPP == 3).Select(aa => Tuple.Create(aa.MzdKod ?? 0, DayOfWeek.Sunday.DayToInt1()));

            var aa2 = a.ToList();
            var bb2 = b.ToList();
            var cc2 = c.ToList();

            kody_pripl.AddRange(aa2);
            bb2.ForEach(aa => kody_pripl.Add(Tuple.Create(aa.Item1, 8)));
            cc2.ForEach(aa => kody_pripl.Add(Tuple.Create(aa.Item1, 9)));

            // Example: entries (A,6), (B,8), (C,9) give rows A, B, C for A; then B for B, with no
            // level-10 codes; then C for C. So B and C each appear twice.
            kody_pripl.ForEach(hlavni =>
            {
                if (hlavni.Item2 == 0)
                {
                    // Level 0 adds every level 8, 9 or 10 code except codes 230 and 231, and
                    // except the same code when its PriplCasCelou is 1.
                    var zapsat_castecne = kody_pripl.Where(aa =>
                    {
                        if (aa.Item2 == 8 || aa.Item2 == 9 || aa.Item2 == 10)
                        {
                            var t = DchKody.Find(ee => ee.MzdKod == aa.Item1);

                            if (t.PriplCasCelou == 1 && aa.Item1 == hlavni.Item1)
                            {
                                return false;
                            }

                            if (t.MzdKod == 230 || t.MzdKod == 231)
                            {
                                return false;
                            }

                            return true;
                        }

                        return false;
                    });

                    zapsat_castecne.ForEach(aa => res.Add(_prepare_dch_sumace_merge(aa.Item1)));
                }
                else
                {
                    // The entry's own row is added before the switch, so it is kept even when the
                    // default case returns.
                    res.Add(_prepare_dch_sumace_merge(hlavni.Item1));

                    List<int> day;

                    // Each level also adds the codes of the higher levels listed; level 9 adds
                    // none.
                    switch (hlavni.Item2)
                    {
                        case 6:
                            day = new List<int> { 8, 9, 10 };
                            break;
                        case 7:
                            day = new List<int> { 9, 10 };
                            break;
                        case 8:
                            day = new List<int> { 10 };
                            break;
                        case 9:
                            day = new List<int> { };
                            break;
                        // The return leaves only this lambda call, so ForEach continues with the
                        // next entry.
                        default: return;
                    }

                    // Codes equal to the current one are skipped here, so a code is not added
                    // twice within one entry.
                    kody_pripl.Where(aa => day.Contains(aa.Item2) && aa.Item1 != hlavni.Item1)
                                .ForEach(aa =>
                                {
                                    res.Add(_prepare_dch_sumace_merge(aa.Item1));
                                });
                }
            });

            return res;
        }

        /// <summary>
        /// One row of the wage code: the worked time of the records whose attendance code pays under it.
        /// </summary>
        private Dch_SumaceD4 _prepare_dch_sumace_merge(int mzdKod)
        {
            // A wage code can map to several attendance codes, so all their Vyr_kod values are
            // matched. With no match the row still gets Hodiny 0.
            var kody = DchKody.Where(aa => aa.MzdKod == mzdKod).Select(aa => aa.Vyr_kod).ToList();
            var doba = TimeSpan.FromMinutes(DataPrimarni.Where(aa => kody.Contains(aa.KodStart)).Sum(aa => aa.Odpracovano.TotalMinutes));
            return new Dch_SumaceD4 { MzdKod = mzdKod, PracStr = Zamestnanec.PracPom.Prac_str, Typ = DchCistyVykazTyp.odpracovano, Doba = doba, Hodiny = (decimal)doba.TotalHours, DatOd = DatOd, DatDo = DatDo };
        }

        /// <summary>
        /// Yields up to two rows: the regular voucher count with its amount, and a separate amount
        /// for days worked outside any fund.
        /// </summary>
        private List<Dch_SumaceD4> _stravenkyZpracovat()
        {
            var l = new List<Dch_SumaceD4>();

            // Without entitlement or payroll writing, nothing is produced, including the
            // outside-shift part.
            if (!StravenkySetting.NarokNaStrav || StravenkySetting.ZapisDoMezd == false)
            {
                return l;
            }

            if (DataPoDnech == null)
            {
                throw new Exception("DataPoDnech nebyla naplněna, proto jsou nedostupná");
            }

            // Days with null Stravenky are skipped, and an empty sum falls back to 0.
            var dny = DataPoDnech.Dny.Where(aa => aa.Stravenky.HasValue).Sum(aa => aa.Stravenky) ?? 0;

            if (dny > 0)
            {
                var ds = new Dch_SumaceD4();
                ds.MzdKod = StravenkySetting.Kod;
                ds.PracStr = Zamestnanec.PracPom.Prac_str;
                ds.Typ = DchCistyVykazTyp.stravenky;
                ds.Dny = dny;
                ds.DatOd = DatOd;
                ds.DatDo = DatDo;

                // IsLORVARIX sums each day's own amount. Otherwise the rate is multiplied by the
                // count, e.g. 20 days × rate 100 = 2000, before CastkaZaokrouhleni.
                if (IsLORVARIX)
                {
                    ds.Castka = DataPoDnech.Dny.Where(aa => aa.StravenkyCastka.HasValue).Sum(aa => aa.StravenkyCastka);
                }
                else
                {
                    ds.Castka = StravenkySetting.Sazba * dny;
                }

                ds.CastkaZaokrouhleni();

                l.Add(ds);
            }

            //přidání stravenek za zkouškovky a další se sazbou dle nastavení
            var _stravMimoSLC = StravenkySetting?.StravneMimoSmenuANaSLCSetting?.LzeAplikovatMimoSmenu();
            if (_stravMimoSLC == true)
            {
                decimal celkem = decimal.Zero;

                // Only days with worked time for vouchers and a zero fund are counted.
                foreach (var den in this.DataPoDnech.Dny.Where(aa => aa.OdpracProStravTS > TimeSpan.Zero && aa.FondTS == TimeSpan.Zero))
                {
                    string popis = null;
                    // Each day is priced by its worked hours. The description returned through
                    // popis is not used.
                    celkem += StravenkySetting.StravneMimoSmenuANaSLCSetting.GetSazbu(den.Den, "", (decimal)den.OdpracProStravTS.TotalHours, out popis, false);
                }

                if (celkem > decimal.Zero)
                {
                    var ds = new Dch_SumaceD4();
                    ds.MzdKod = StravenkySetting.StravneMimoSmenuANaSLCSetting.KodMimoSmenu.Value;
                    ds.PracStr = Zamestnanec.PracPom.Prac_str;
                    ds.Typ = DchCistyVykazTyp.stravenky;
                    ds.DatOd = DatOd;
                    ds.DatDo = DatDo;
                    ds.Castka = celkem;
                    ds.CastkaZaokrouhleni();
                    l.Add(ds);
                }
            }

            return l;
        }

        /// <summary>
        /// Picks the source list and overtime type by NarizenePrescasyRozsirene and passes them to
        /// _proplatitPrescasy.
        /// </summary>
        private List<Dch_SumaceD4> _narizene_prescasy()
        {
            List<Dch_SumaceD4> PrescDny = new List<Dch_SumaceD4>();

            if (NarizenePrescasyRozsirene)
            {
                PrescDny = _proplatitPrescasy(NarizenePrescasyUrceneKPropl, false, PrescasySetting.PrescasTyp, true);
            }
            else
            {
                PrescDny = _proplatitPrescasy(NarizenyPrescasListAllMesic, false, SumaPrescasuEnum.nic, true);
            }

            return PrescDny;
        }

        /// <summary>
        /// Přepočítaná odpracovaná doba
        /// Nahrazení časových nárohů u absencí
        /// Nahrazení rizikáče pokud nastaveno
        /// Speciality :)
        /// </summary>
        public List<Dch_SumaceD4> ZpracOdpracDobuAPrescasy(ref List<Dch_SumaceD4> absence)
        {
            List<Dch_SumaceD4> res = new List<Dch_SumaceD4>();

            var aOdprac = new List<Dch_SumaceD4>();
            var aPrescasy = new List<Dch_SumaceD4>();
            var aPohotovost = new List<Dch_SumaceD4>();
            var aPohotPrescas = new List<Dch_SumaceD4>();
            var aEltavel = new List<Dch_SumaceD4>();

            // Fills the four lists through ref before any holiday time is folded into aOdprac.
            _prescasy_odprac_doba_new(ref aOdprac, ref aPrescasy, ref aPohotovost, ref aPohotPrescas);

            // Folding holiday compensation into worked time needs all of these: a list present,
            // SvatekTHP "n", transfer of worked time on, and TypMzdy 0 or 7.
            if (absence != null && ParametryDochazky.SvatekTHP == "n" && this.Zamestnanec.ParametryDochazky.ParametryPrenosu.PrenasetOdpracDobu == PrenasetOdpracDobuType.ano
                && (this.Zamestnanec.PracPom.TypMzdy == 0 || this.Zamestnanec.PracPom.TypMzdy == 7))
            {
                // Each matching absence row is recoded to 53 in place. Its Doba is then added to a
                // worked row, so the time also stays in the absence output.
                absence.Where(aa => aa.Typ == DchCistyVykazTyp.nahradaZaSvatek && aa.Doba != TimeSpan.MinValue).ToList().ForEach(aa =>
                {
                    aa.MzdKod = 53;

                    // An absence row with null PracStr matches the first worked row. Otherwise the
                    // structure must be equal.
                    var o = aOdprac.FindIndex(bb => bb.PracStr == aa.PracStr || aa.PracStr == null);//nejspíš by měl být vždy jen jeden

                    if (o >= 0)
                    {
                        aOdprac[o].Doba += aa.Doba;
                    }
                    else
                    {
                        // With no worked row to merge into, a new row with code 100 is created,
                        // its hours taken from the absence duration.
                        Dch_SumaceD4 ds = new Dch_SumaceD4();
                        ds.DatOd = DatOd;
                        ds.DatDo = DatDo;
                        ds.DchKod = null;
                        ds.MzdKod = 100;//odpracovano
                        ds.PracStr = aa.PracStr;
                        ds.Typ = DchCistyVykazTyp.odpracovano;
                        ds.Doba = aa.Doba;
                        ds.Hodiny = (decimal)ds.Doba.TotalHours;

                        aOdprac.Add(ds);
                    }
                });
            }

            // Rows from _zpracNarizenePrescasyRozs come first in the result in extended mode.
            if (NarizenePrescasyRozsirene)
            {
                _zpracNarizenePrescasyRozs(ref aEltavel);
                res.AddRange(aEltavel);
            }

            if (aOdprac.Count > 0)
            {
                res.AddRange(aOdprac);
            }

            if (aPrescasy.Count > 0)
            {
                res.AddRange(aPrescasy);
            }

            if (aPohotovost.Count > 0)
            {
                res.AddRange(aPohotovost);
            }

            if (aPohotPrescas.Count > 0)
            {
                res.AddRange(aPohotPrescas);
            }

            var riziko_zpracovat = _riziko_porizovani_zpracovat();

            if (riziko_zpracovat != null)
            {
                res.Add(riziko_zpracovat);
            }

            var speciality = new List<Dch_SumaceD4>();
            // _speciality gets res after all other rows are in it, so it can base its rows on
            // them.
            _speciality(res, ref speciality);

            if (speciality.Count > 0)
            {
                res.AddRange(speciality);
            }

            return res;
        }

        /// <summary>
        /// Returns a days-only row or null, so the caller adds it only when present.
        /// </summary>
        private Dch_SumaceD4 _riziko_porizovani_zpracovat()
        {
            int minimalni_smeny_v_mesici = 3;

            switch (Zamestnanec.ParametryDochazky.RizikoPorizovaniEnabled)
            {
                case true:
                    // The lifted comparison is false for a null count. At least 3 counted shifts
                    // and a positive wage code are needed.
                    if (this.DataPoDnech.Sumy.RizikoZapocteneSmenyDec >= minimalni_smeny_v_mesici
                        && ParametryDochazky.RizikoPorizovaniMzdKod > 0)
                    {
                        Dch_SumaceD4 ret = new Dch_SumaceD4() { DatOd = DatOd, DatDo = DatDo, DchKod = null, MzdKod = ParametryDochazky.RizikoPorizovaniMzdKod, PracStr = Zamestnanec.PracPom.Prac_str, Typ = DchCistyVykazTyp.rizikoR3 };
                        // The day count is rounded to one decimal, e.g. 4.26 becomes 4.3. Hodiny
                        // stays null, but Dny keeps the row through the final filter.
                        ret.Dny = (decimal)Math.Round((double)this.DataPoDnech.Sumy.RizikoZapocteneSmenyDec.Value, 1);
                        return ret;
                    }
                    return null;

                default:
                    return null;
            }
        }
    }
}
