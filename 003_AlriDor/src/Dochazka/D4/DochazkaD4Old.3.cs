/*
 * Builds the attendance data for one employment over a period and derives overtime and weekend
 * surcharge results from it. GetIntervalySmen turns calendar days into shift time ranges clipped
 * to the employment's start and end dates. Prepare runs a fixed chain of steps that rework Data,
 * _rawPruchody and the break intervals, and it applies any pending validation change to _ist_casy
 * before the raw data is converted. _prescasyPrepare fills PrescasyPrepare with a capped
 * over-contract amount, the rest of the unpaid limit and the overtime offered for payment. It also
 * fills PrescasyUrceneKPropl, and the two lists share records in one branch.
 */
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        /// <summary>
        /// Vrati intrvaly smen
        /// </summary>
        public List<SmenaPlanovana> GetIntervalySmen(decimal os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do)
        {
            var res = new List<SmenaPlanovana>();

            // Working copies of the bounds, so the caller's range is narrowed without changing the
            // arguments.
            DateTime ld_od = ad_od;
            DateTime ld_do = ad_do;

            // Clips the range to the employment dates; for example ad_od on the 1st and a start
            // date on the 10th gives ld_od on the 10th. If the employment date is null, the lifted
            // comparison is false and the bound stays unchanged.
            if (Zamestnanec.PracPom.Datum_nastupu > ld_od) { ld_od = (DateTime)Zamestnanec.PracPom.Datum_nastupu; }
            if (Zamestnanec.PracPom.Datum_ukonc < ld_do) { ld_do = (DateTime)Zamestnanec.PracPom.Datum_ukonc; }

            var ddny = new PracdnySvatky(os_cislo, cislo_pom, ld_od, ld_do, true, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
            // Filters again to the clipped range, so only days inside the employment reach the
            // result.
            var dd = ddny.Get().Ddny.Where(aa => aa.Datum >= ld_od && aa.Datum <= ld_do);

            foreach (var item in dd)
            {
                SmenaPlanovana ss = new SmenaPlanovana();
                ss.Interval = new Itenso.TimePeriod.TimeRange(item.PocatekKonec.Interval.Start, item.PocatekKonec.Interval.End);

                ss.DenPrisl = item.Datum;

                // Used when the day has no planned start and end, leaving Interval.Start at
                // default, but does have a start in minutes. For example Zacatek 360 and Delka 8.5
                // give 06:00 to 14:30 on DenPrisl. A null Delka gives a zero-length range.
                if (ss.Interval.Start == default(DateTime) && item.Zacatek > -1)
                {
                    ss.Interval = new Itenso.TimePeriod.TimeRange(
                    ss.DenPrisl.AddMinutes((int)item.Zacatek),
                    ss.DenPrisl.AddMinutes((int)item.Zacatek).AddHours((double)item.Delka.GetValueOrDefault()));
                }

                ss.Svatek = item.Svatek;
                // A null Delka becomes a zero-length shift, not an error.
                ss.Delka = TimeSpan.FromHours((double)(item.Delka ?? 0));

                res.Add(ss);
            }

            return res;
        }

        /// <summary>
        /// Same as the parameterised overload, but uses the employee, employment and period held in
        /// the instance fields.
        /// </summary>
        public List<SmenaPlanovana> GetIntervalySmen() { return GetIntervalySmen(_os_cislo, _cislo_pom, _od, _do); }

        /// <summary>
        /// Order matters: each step works on Data and _rawPruchody as left by the previous one.
        /// _prirazeniSmenyDni and _upravaRawData run a second time at the end, so records added by
        /// absences, generated work time and holiday compensation are assigned to shift days and
        /// adjusted for breaks too.
        /// </summary>
        public void Prepare()
        {
            try
            {
                _upravaProValidaci();
                Data = GetRawDataConversion();
                _int_s_prestavkama = _generujPrestavky();

                _prirazeniSmenyDni();

                // The first pass runs with no break intervals and false, before absences are
                // added. Later passes use the generated breaks and true.
                _upravaRawData(_rawPruchody, null, false);

                _doplnitAbsence();
                _upravaRawData(_rawPruchody, _int_s_prestavkama, true);
                _smennePriplatky();

                _rozdelitAbsenceSluzCestyPodleSmen();

                _autGenerovaniOdprDoby();

                _doplnitNahraduZaSvatek();

                _prirazeniSmenyDni();
                _upravaRawData(_rawPruchody, _int_s_prestavkama, true);

                _upravitKonceSluzebek();
            }
            catch (Exception ex)
            {
                // Any failure in any step is rethrown as one general exception with the original
                // kept as the inner exception, so the failing step can be found only from the
                // inner stack trace.
                throw new Exception("V přípravné fázi načítání dat došlo k chybě: ", ex);
            }
        }

        void _upravitKonceSluzebek()
        {
            // coi is called only when break settings have a positive interval and length, and the
            // _kod_slc code in DchKody is set to generate breaks. It is called once for each
            // distinct shift day that has a record starting with _kod_slc.
            if (PrestavkySettings?.Interval > TimeSpan.Zero && PrestavkySettings?.Delka > TimeSpan.Zero)
            {
                if (DchKody.FirstOrDefault(aa => aa.Vyr_kod == _kod_slc)?.GenPrest == true)
                {
                    Data.Where(aa => aa.KodStart == _kod_slc).Select(aa => Convert.ToDateTime(aa.DenPrislSmeny)).Distinct().ToList().ForEach(coi);
                }
            }

            // Runs even when the break branch is skipped. Every record starting with _kod_slc gets
            // the first code in _kodyOdchodu as its end code, so that list must not be empty.
            Data.Where(aa => aa.KodStart == _kod_slc).ToList().ForEach(aa => aa.KodKonec = _kodyOdchodu[0]);
        }

        void _prescasyPrepare()
        {
            PrescasyPrepare.DelkaLimitNeplacenych = PrescasySetting.LimitNeplacenych;
            PrescasyPrepare.PrescasKProplCelkem = new List<PrtlPrescasyD4Res>();
            // pd is the over-contract fund in minutes, floored at zero. pv is the period's total
            // difference in minutes and may be negative.
            var pd = (int)FondNadUvazekDoPlnehoZakonnehoFondu.TotalMinutes;
            if (pd < 0) pd = 0;
            var pv = (int)this.DataPoDnech.Sumy.RozdilTS.TotalMinutes;
            PresUvazek = TimeSpan.Zero;

            // PresUvazek is the smaller of pv and pd when pd is positive, otherwise zero. For
            // example pd 600 and pv 450 give 450, and pv -30 gives -30, which is then floored to
            // zero.
            if (pd > 0)
            {
                if (pv < pd)
                    PresUvazek = TimeSpan.FromMinutes(pv);
                else
                    PresUvazek = TimeSpan.FromMinutes(pd);
            }

            if (PresUvazek.TotalMinutes < 0) PresUvazek = TimeSpan.Zero;


            // Stays null when no unpaid limit is set, so DelkaZbytekLimitNeplacenych is null and
            // no subtraction happens below.
            int? i_Hodnoceni = null;
            if (PrescasySetting.LimitNeplacenych > 0)
            {
                i_Hodnoceni = 0;

                PrescasyPrepare.DelkaZbytekLimitNeplacenych = PrescasySetting.LimitNeplacKPocatkuObdobi;

                // Adds the already transferred overtime to this period's difference. Only the part
                // above PresUvazek uses up the limit. For example a limit of 1200, _a 300, pv 450
                // and PresUvazek 450 give an excess of 300, which leaves 900.
                var _a = PrescasyPrevedene.Sum(aa => aa.Delka);

                if (_a + (int)this.DataPoDnech.Sumy.RozdilTS.TotalMinutes > PresUvazek.TotalMinutes)
                    i_Hodnoceni = (_a + (int)this.DataPoDnech.Sumy.RozdilTS.TotalMinutes) - (int)PresUvazek.TotalMinutes;

                i_Hodnoceni = (int)PrescasySetting.LimitNeplacKPocatkuObdobi - i_Hodnoceni;
                if (i_Hodnoceni < 0) i_Hodnoceni = 0;
            }
            PrescasyPrepare.DelkaZbytekLimitNeplacenych = i_Hodnoceni;

            var aKonsolidovaneRozdily = PrescasyNabidkaKProplaceni();
            // The consolidated list is passed by ref, so _hod_navic_zprac may replace it.
            // KonsolidovaneRozdily is assigned only after that call returns.
            PrescasyPrepare.HodinyNavic = _hod_navic_zprac(ref aKonsolidovaneRozdily);
            PrescasyPrepare.KonsolidovaneRozdily = aKonsolidovaneRozdily;
            PrescasyPrepare.ZakladPrescasu = new List<PrtlPrescasyD4Res>();

            var slPrescas = ObjectExtensions.Clone<List<PrtlPrescasyD4Res>>(PrescasyPrepare.KonsolidovaneRozdily);
            if (slPrescas.Sum(aa => aa.Delka) > 0)
            {
                // The remaining unpaid limit is taken off the overtime before anything is offered
                // for payment.
                if (PrescasyPrepare.DelkaZbytekLimitNeplacenych > 0)
                    slPrescas = slPrescas.Subtract((int)PrescasyPrepare.DelkaZbytekLimitNeplacenych);
                //zbytek z limitu
            }

            if (slPrescas.Sum(aa => aa.Delka) != 0)
            {
                slPrescas.ForEach((PrtlPrescasyD4Res aa) =>
                                        {
                                            // A record that already has a payout amount is added
                                            // as it is.
                                            if (aa.DelkaKProplaceni > 0)
                                            {
                                                var f1 = ObjectExtensions.Clone<PrtlPrescasyD4Res>(aa);
                                                f1.DelkaKProplaceni = aa.DelkaKProplaceni;
                                                PrescasyPrepare.PrescasKProplCelkem.Add(f1);
                                            }
                                            else if (PrescasySetting.ProplatitPrescasPoMesicich(aa.Datum) || PrescasySetting.PrescasTyp == SumaPrescasuEnum.vse)
                                            {
                                                // Adds only the part of the record not yet in the
                                                // payout list for the same date and workplace. For
                                                // example Delka 120 with 45 already listed adds 75.
                                                // A negative remainder is added too, because only
                                                // zero is skipped.
                                                var f2 = PrescasyPrepare.PrescasKProplCelkem.Where(bb => bb.Datum == aa.Datum && bb.PracStr == aa.PracStr).Sum(bb => bb.DelkaKProplaceni);
                                                var zbytek = aa.Delka - f2;
                                                if (zbytek != 0)
                                                {
                                                    var f1 = ObjectExtensions.Clone<PrtlPrescasyD4Res>(aa);
                                                    f1.Delka = zbytek;
                                                    f1.DelkaKProplaceni = zbytek;
                                                    PrescasyPrepare.PrescasKProplCelkem.Add(f1);
                                                }
                                            }
                                            else if (PrescasySetting.NabizetVseKProplaceni && PrescasySetting.ProplatitPoslMesicVO(aa.Datum) && !PrescasySetting.RucneVybranoKProplaceni)
                                            {
                                                // Same remainder rule, but measured against
                                                // PrescasyUrceneKPropl. The new record goes into
                                                // both lists, so later changes to it show in both.
                                                var f3 = PrescasyUrceneKPropl.Where(bb => bb.Datum == aa.Datum && bb.PracStr == aa.PracStr).Sum(bb => bb.DelkaKProplaceni);
                                                var zbytek = aa.Delka - f3;
                                                if (zbytek != 0)
                                                {
                                                    var f1 = ObjectExtensions.Clone<PrtlPrescasyD4Res>(aa);
                                                    f1.Delka = zbytek;
                                                    f1.DelkaKProplaceni = zbytek;
                                                    PrescasyUrceneKPropl.Add(f1);
                                                    PrescasyPrepare.PrescasKProplCelkem.Add(f1);
                                                }
                                            }
                                        }
                     );

                // The overtime base is filled only when DatDo is the end of the balancing period.
                // It holds that period's consolidated differences sorted by date and workplace,
                // and otherwise stays empty.
                if (PrescasySetting.VyrovnavaciObdobi.KonecVO == DatDo)
                {
                    PrescasyPrepare.ZakladPrescasu = ObjectExtensions.Clone<List<PrtlPrescasyD4Res>>
                                                                              (
                                                                                    PrescasyPrepare.KonsolidovaneRozdily
                                                                                    .Where(aa => aa.Datum >= PrescasySetting.VyrovnavaciObdobi.ZacVO && aa.Datum <= PrescasySetting.VyrovnavaciObdobi.KonecVO)
                                                                                    .OrderBy(aa => aa.Datum).ThenBy(aa => aa.PracStr)
                                                                                    .ToList()
                                                                               );
                }

                // A negative total payout is dropped as a whole. The subtraction that follows then
                // reduces the base per workplace by each remaining payout.
                if (PrescasyPrepare.PrescasKProplCelkem.Sum(aa => aa.DelkaKProplaceni) < 0) PrescasyPrepare.PrescasKProplCelkem.Clear();
                if (PrescasyUrceneKPropl.Sum(aa => aa.DelkaKProplaceni) < 0) PrescasyUrceneKPropl.Clear();
                PrescasyPrepare.PrescasKProplCelkem.ForEach(aa => PrescasyPrepare.ZakladPrescasu = PrescasyPrepare.ZakladPrescasu.Subtract(aa.PracStr, aa.DelkaKProplaceni));
            }
        }

        /// <summary>
        /// Builds at most one surcharge row per workplace for Saturdays and one for Sundays. Only
        /// days that belong to a shift within Obdobi to Obdobi.PosledniDen() and have positive
        /// worked time count. Each kind is skipped unless the entitlement is on and the wage code
        /// is positive.
        /// </summary>
        List<Dch_SumaceD4> _priplatkySobotaNedeleZpracovat()
        {
            var priplSoboNedele = new List<Dch_SumaceD4>();


            if (PriplatekSobotaSettings.Narok && PriplatekSobotaSettings.MzdKod > 0)
            {
                // Groups by the shift day's weekday, not by the calendar time of the work, and
                // sums worked minutes per workplace in workplace order.
                foreach (var i in this.Data.Where(s => s.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Saturday &&
                                                        s.Odpracovano.TotalMinutes > 0 &&
                                                        s.DenPrislSmeny >= Obdobi && s.DenPrislSmeny <= Obdobi.PosledniDen()
                                                    ).GroupBy(s => new { PracStr = s.PracStr }).OrderBy(g => g.Key.PracStr).Select(g => new { g.Key.PracStr, PracStrSum = g.Sum(ss => ss.Odpracovano.TotalMinutes) }))
                {
                    priplSoboNedele.Add(new Dch_SumaceD4
                    {
                        MzdKod = PriplatekSobotaSettings.MzdKod.ToInt(),
                        Doba = TimeSpan.FromMinutes(i.PracStrSum),
                        PracStr = i.PracStr,
                        Typ = DchCistyVykazTyp.psobota
                    });
                }
            }

            if (PriplatekNedeleSettings.Narok && PriplatekNedeleSettings.MzdKod > 0)
            {
                foreach (var i in this.Data.Where(s => s.DenPrislSmeny.Value.DayOfWeek == DayOfWeek.Sunday &&
                                                       s.Odpracovano.TotalMinutes > 0 && s.DenPrislSmeny >= Obdobi
                                                       && s.DenPrislSmeny <= Obdobi.PosledniDen()
                                                     ).GroupBy(s => new { PracStr = s.PracStr }).OrderBy(g => g.Key.PracStr).Select(g => new { g.Key.PracStr, PracStrSum = g.Sum(ss => ss.Odpracovano.TotalMinutes) }))
                {
                    priplSoboNedele.Add(new Dch_SumaceD4
                    {
                        MzdKod = PriplatekNedeleSettings.MzdKod.ToInt(),
                        Doba = TimeSpan.FromMinutes(i.PracStrSum),
                        PracStr = i.PracStr,
                        Typ = DchCistyVykazTyp.pnedele
                    });
                }
            }

            return priplSoboNedele;
        }

        void _upravaProValidaci()
        {
            if (this.ValidadovanaData != null && this.ValidadovanaData != new ValidationDataD4())
            {
                if (ValidadovanaData.typ == "E")
                {
                    if (ValidadovanaData.id == null)
                    {
                        throw new Exception("Pro valicaci typu editace musí mít vlastnost id vyplněnu hodnotu");
                    }

                    var ind = _ist_casy.FindIndex(aa => aa.Id == ValidadovanaData.id.Value);
                    if (ind > -1)
                    {
                        // Reads the item, changes it and writes it back at the same index, which
                        // is needed when the element is a value type.
                        var m = _ist_casy[ind];
                        m.Cas = ValidadovanaData.Editace_DatumCas.Value;
                        m.Kod = ValidadovanaData.Editace_Kod.Value;
                        _ist_casy[ind] = m;
                    }
                }
                else if (ValidadovanaData.typ == "D")
                {
                    if (ValidadovanaData.id == null)
                    {
                        throw new Exception("Pro valicaci typu mazání musí mít vlastnost id vyplněnu hodnotu");
                    }

                    var ind = _ist_casy.FindIndex(aa => aa.Id == ValidadovanaData.id.Value);
                    if (ind > -1)
                    {
                        _ist_casy.RemoveAt(ind);
                    }
                }
                else if (ValidadovanaData.typ == "I")
                {
                    // The start and end records are added separately. Each is added only when both
                    // its code and its time are set, and the workplace comes from the employment.
                    // No Id is set on either.
                    if (ValidadovanaData.Insert_KodStart != null)
                    {
                        if (ValidadovanaData.Insert_DatumCasOd != null)
                        {
                            var strCas = new Dch_Casy.Str_Dch_Casy();
                            strCas.Os_cislo = ValidadovanaData.os_cislo;
                            strCas.Cislo_pom = ValidadovanaData.cislo_pom;
                            strCas.Kod = ValidadovanaData.Insert_KodStart.Value;
                            strCas.Cas = ValidadovanaData.Insert_DatumCasOd.Value;
                            strCas.Prac_str = this.Zamestnanec.PracPom.Prac_str;
                            _ist_casy.Add(strCas);
                        }
                    }

                    if (ValidadovanaData.Insert_KodKonec != null)
                    {
                        if (ValidadovanaData.Insert_DatumCasDo != null)
                        {
                            var strCas = new Dch_Casy.Str_Dch_Casy();
                            strCas.Os_cislo = ValidadovanaData.os_cislo;
                            strCas.Cislo_pom = ValidadovanaData.cislo_pom;
                            strCas.Kod = ValidadovanaData.Insert_KodKonec.Value;
                            strCas.Cas = ValidadovanaData.Insert_DatumCasDo.Value;
                            strCas.Prac_str = this.Zamestnanec.PracPom.Prac_str;
                            _ist_casy.Add(strCas);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the date one month after DatDo.PrvniDen().
        /// </summary>
        DateTime _naslObdobi() { return DatDo.PrvniDen().AddMonths(1); }
    }
}
