/*
 * Computes attendance totals for one employee and employment relation, and checks planned benefit
 * leave against its remaining balance. Time and day totals for each code come from the raw pass
 * intervals in `_rawPruchody`, and `SumaProSledovaneKody` feeds `ValidaceBenefitnichVolen`.
 * Year-to-date figures such as overtime and balance differences are summed in SQL over
 * `dch_zpracovani` rows for `OsCislo` and `CisloPom`. The last method can lengthen the last
 * interval of a shift day, so later sums of `Data` for that day include the added break time.
 */
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka.D4 
{
    public partial class DochazkaD4Old : IDochazkaD4
    {
        /// <summary>
        /// Takes the sums for payroll codes 525 (hours) and 527 (days), compares each with the
        /// balance that `BenefitniVolno` reports, and returns at the first overdraw with
        /// `ErrorMessage` set; with no overdraw it returns a fresh `ValidaceD4` with no message.
        /// </summary>
        private ValidaceD4 ValidaceBenefitnichVolen(List<SumaProKodD4> sumy)
        {
            ValidaceD4 ret = new ValidaceD4();

            BenefitniVolno vol = new BenefitniVolno(OsCislo, CisloPom, Obdobi);
            var ret_list = vol.BenefitniVolnaInfo(true);
            foreach (var s in sumy.Where(aa=>aa.Kod==525|| aa.Kod == 527)) //Benefitni volno
            {
                // A sum is checked only if at least one attendance code mapped to this payroll
                // code through `MzdKod1` occurs in the raw passes.
                var dch_kody = DchKody.Where(aa => aa.MzdKod1 == s.Kod).Select(aa => aa.Vyr_kod).ToList();
                
                if (AnyKodJeZadan(dch_kody))
                {
                    // A code with no balance entry in the returned list is skipped without error.
                    int pozice = ret_list.FindIndex(aa=>aa.Kod==s.Kod);
                    if (pozice > -1)
                    {
                        var bf_status = ret_list[pozice];

                        if (s.Kod == 527) //Cerpani Dny
                        {
                            // `Zustatek` is compared without a null default, so a null balance
                            // makes this comparison false and raises no error.
                            if (bf_status.Zustatek < s.Dny)
                            {
                                ret.ErrorMessage = string.Format("{0}: pokračováním by došlo k přečerpání o: {1} dnů", s.Zkratka, (s.Dny - bf_status.Zustatek));
                                return ret;
                            }

                        }

                        if (s.Kod == 525) // Cerpani Hodiny
                        {
                            // The allowed time is the remaining balance plus what was already
                            // drawn in the current period, both in hours. For example, a balance
                            // of 2 and 3 already drawn allow 5 h, so a requested 6 h fails with a
                            // 60 minute excess.
                            TimeSpan presah_cas = TimeSpan.FromHours((double)(bf_status.Zustatek ?? 0) + (double)(bf_status.CerpanoAktOdbobi ?? 0));
                            if (presah_cas < s.Doba)
                            {
                                ret.ErrorMessage = s.Zkratka + ": pokračováním by došlo k přečerpání o: " + Cas_na_min.GetCas((int)(s.Doba.TotalMinutes - presah_cas.TotalMinutes)) + " hodin";
                                return ret;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Jestli je aspon 1 pridat jakhkoliv kod (rozpadlych intervalu, ne jenom vstupnich bodou z pruchozen)
        /// </summary>
        /// <param name="kod"></param>
        /// <returns></returns>
        public bool KodJeZadan(int kod)
        {
            // Counts raw pass intervals whose start code is `kod`, not only the entry points.
            var list = _rawPruchody.Where(aa => aa.KodStart == kod).ToList();
            if (list == null)
                return false;

            return list.Count() > 0;
        }

        public bool AnyKodJeZadan(List<int> kody)
        {
            // True when any raw interval starts with one of the given codes; an empty list gives
            // false.
            var list = _rawPruchody.Where(aa => kody.Contains(aa.KodStart)).ToList();
            if (list == null)
                return false;

            return list.Count() > 0;
        }

        /// <summary>
        /// For each tracked payroll code, adds up time and day fractions over every attendance code
        /// mapped to it. `SumaProKod` is called with `false`, so only intervals not yet processed
        /// in payroll are counted.
        /// </summary>
        public List<SumaProKodD4> SumaProSledovaneKody()
        {
            List<SumaProKodD4> ret = new List<SumaProKodD4>();
            foreach(var k in SledovaneKody)
            {
                var dch_kody = DchKody.Where(aa => aa.MzdKod1 == k).Select(aa => aa.Vyr_kod).ToList();

                TimeSpan doba = default(TimeSpan);
                decimal dny = 0;
                dch_kody.ForEach(aa => {
                    decimal configDny = 0;
                    TimeSpan konfigDoba = this.SumaProKod(aa, out configDny, false);

                    doba += konfigDoba;
                    dny += configDny;
                });
                
                // The abbreviation comes from the `DchKody` entry whose `Vyr_kod` equals the
                // tracked code, and is null if there is none.
                ret.Add(new SumaProKodD4() { Kod = k, Doba = doba, Dny = dny, Zkratka = DchKody.FirstOrDefault(aa=>aa.Vyr_kod==k)?.Zkratka });

            }

            return ret;
        }

        /// <summary>
        /// Sums the break-free duration of raw intervals starting with code `k`, and returns day
        /// fractions in `dny`. With `zapocitat_jiz_prenesene` false, an interval counts only if `k`
        /// maps to a nonzero payroll code and the workflow reports that day as not yet processed
        /// for it.
        /// </summary>
        public TimeSpan SumaProKod(int k, out decimal dny, bool zapocitat_jiz_prenesene)
        {
            int jiz_prenesen = 0;

            if (!zapocitat_jiz_prenesene)
                jiz_prenesen = DchKody.FirstOrDefault(aa => aa.Vyr_kod == k)?.MzdKod1 ?? 0;
            
            dny = 0;
            TimeSpan ret = default(TimeSpan);
            foreach (var inter in _rawPruchody.Where(aa => aa.KodStart == k))
            {
                var duration = inter.DobaBezPrestavek;
                
                // Intervals with zero or negative break-free duration add neither time nor days.
                if (duration.TotalMinutes > 0)
                {
                    if ((jiz_prenesen > 0 && !workfl_absence.JeZpracovanoVeMzdach(OsCislo, CisloPom, inter.DenPrislSmeny.Value, jiz_prenesen.ToString())) || zapocitat_jiz_prenesene)
                    {
                        ret += duration;
                        // The day's fund comes from `DataPoDnech` for the shift day. A day with no
                        // fund or a zero fund adds time but no day fraction.
                        var configDen = this.DataPoDnech.Dny.FirstOrDefault(aa => aa.Datum == inter.DenPrislSmeny)?.FondTS;
                        if (configDen != null && ((TimeSpan)configDen).TotalMinutes > 0)
                        {
                            // For example, 240 minutes on a day with a 480 minute fund adds 0.5
                            // day.
                            dny += (decimal)(duration.TotalMinutes / ((TimeSpan)configDen).TotalMinutes);
                        }

                       
                    }
                }
            }

            return ret;
        }

        public int SumaHodinProPrescasKObdobi(System.DateTime obdobi)
        {
            // The range runs from the result of `PrvniDenRoku` to the result of `PrvniDen` of the
            // same date.
            var od = obdobi.PrvniDenRoku();
            var _do = obdobi.PrvniDen();
            return SumaHodinProPrescas(od, _do);
        }
        public int SumaHodinProPrescas(DateTime dat_od, DateTime dat_do)
        {
            // A reversed range returns 0 without querying.
            if (dat_od > dat_do)
                return 0;

            // Returns the difference total minus the above-full-fund total over the rows whose
            // `obdobi` lies between both dates, inclusive.
            string sql = "select sum(rozdil) - sum(nad_plny_fond) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";

            var par = new ParametryPrikazu() { new VelmeZoOsCislo(OsCislo),
                 new VelmeZoCisloPom(CisloPom),
                 new VelmeZoDatum("datum_od",dat_od),
                 new VelmeZoDatum("datum_do",dat_do)};

            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref par);
        }

        public int SumaHodinNadFond(DateTime dat_od, DateTime dat_do)
        {
            if (dat_od > dat_do)
                return 0;

            // The query stops one month before `dat_do`. For example, `dat_od` 1 Jan and `dat_do`
            // 1 Apr query January to March.
            var to_month = dat_do.AddMonths(-1);

            string sql = "select sum(nad_plny_fond) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";

            var par = new ParametryPrikazu() { new VelmeZoOsCislo(OsCislo),
                 new VelmeZoCisloPom(CisloPom),
                 new VelmeZoDatum("datum_od",dat_od),
                 new VelmeZoDatum("datum_do",to_month)};


            var ret = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref par);
            // When `dat_do` falls in the same month as `DatDo`, that month's value comes from
            // `FondNadUvazekDoPlnehoZakonnehoFondu` in minutes rather than from the table.
            if (dat_do.PrvniDen() == DatDo.PrvniDen())
            {
                //Pokud se jedna o konec obdobi, pak pricitam nadfond z aktualniho (nedokonceneho) mesice
                ret += (int)this.FondNadUvazekDoPlnehoZakonnehoFondu.TotalMinutes;
            }
            return ret;
        }

        public int SumaPrescasu(DateTime dat_od, DateTime dat_do)
        {
            if (dat_od > dat_do)
                return 0;

            
            // Adds the paid overtime, `npr_akt` and ordered overtime columns over the inclusive
            // range.
            string sql = "select sum(pr_proplaceno) + sum(npr_akt) + sum(nariz_prescas) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";

            var par = new ParametryPrikazu() { new VelmeZoOsCislo(OsCislo),
                 new VelmeZoCisloPom(CisloPom),
                 new VelmeZoDatum("datum_od",dat_od),
                 new VelmeZoDatum("datum_do",dat_do)};

            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref par);
        }

        public int SumaPrescasuKObdobi(System.DateTime obdobi)
        {
            var od = obdobi.PrvniDenRoku();
            var _do = obdobi.PrvniDen();
            return SumaPrescasu(od, _do);
        }

        public int SumaRozdiluKObdobi(System.DateTime obdobi)
        {
            var od = obdobi.PrvniDenRoku();
            var _do = obdobi.PrvniDen();
            return SumaRozdilu(od, _do);
        }
        /// <summary>
        /// Sums only the `rozdil` column over the inclusive range; a reversed range gives 0.
        /// </summary>
        private int SumaRozdilu(DateTime dat_od, DateTime dat_do)
        {
            if (dat_od > dat_do)
                return 0;


            string sql = "select sum(rozdil) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";

            var par = new ParametryPrikazu() { new VelmeZoOsCislo(OsCislo),
                 new VelmeZoCisloPom(CisloPom),
                 new VelmeZoDatum("datum_od",dat_od),
                 new VelmeZoDatum("datum_do",dat_do)};

            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref par);
        }
        /// <summary>
        /// Pokud je dana smena ukoncena SLC, pak k ni pripocitam prestavku v rámci Zapocitavacich intervalu
        /// </summary>
        /// <param name="aa"></param>
        private void ZkontrolujPripadneProdlouzeniSmenyODobuPrestavky(DateTime aa)
        {
            // Finds the latest-starting interval of the shift day and reads its start code.
            int? posl_kod = this.Data.Where(bb => bb.DenPrislSmeny == aa).OrderBy(bb=>bb.Interval.Start).Last()?.KodStart;
            if (posl_kod== this._kod_slc)
            {
                // Worked time and absence both count toward reaching the break threshold.
                int odpracoval = (int)this.Data.Where(bb => bb.DenPrislSmeny == aa).Sum(bb => bb.Odpracovano.TotalMinutes + bb.Absence.TotalMinutes);
                int min_odpracovane = (int)this.Data.Where(bb => bb.DenPrislSmeny == aa).Sum(bb => bb.Odpracovano.TotalMinutes);
                int prest_lze_zapocitat = (int?)Smeny.FirstOrDefault(cc => cc.DenPrisl == aa)?.Delka.TotalMinutes ?? 0;
                // For example, with a 360 minute threshold, a 30 minute break and 400 minutes
                // recorded, the last interval and its last break-free part both end 30 minutes
                // later.
                if (odpracoval >= this.PrestavkySettings.Interval.Value.TotalMinutes)
                {
                    //Místo toho, abych odecital jinou prestavku a provadel odecitani v jednotlivych intervalech, tak jednoducha cesta
                    int min_pridat = (int)this.PrestavkySettings.Delka.Value.TotalMinutes;
                    var posledni = this.Data.Where(bb => bb.DenPrislSmeny == aa).OrderBy(bb=>bb.Interval.Start).Last();
                    // The interval end and its last break-free sub-interval are moved by the same
                    // amount, so `BezPrestavekIntervaly` still ends where the interval ends.
                    posledni.Interval.End = posledni.Interval.End.AddMinutes(min_pridat);
                    ITimePeriod p = posledni.BezPrestavekIntervaly[posledni.BezPrestavekIntervaly.Count - 1];
                    // A new `TimeRange` with the same start replaces the last break-free period
                    // instead of changing that period in place.
                    TimeRange next = new TimeRange(p.Start, p.End.AddMinutes(min_pridat), false);
                    posledni.BezPrestavekIntervaly[posledni.BezPrestavekIntervaly.Count - 1] = next;

                }
            }
        }
    }

    
}
