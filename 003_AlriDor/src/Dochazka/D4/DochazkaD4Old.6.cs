/*
 * Part of DochazkaD4Old that turns an employee's raw attendance passages and prepared overtime
 * data into payroll summary rows (Dch_SumaceD4). ZpracOdpracDobuAPrescasy is the entry point:
 * _prescasy_odprac_doba_new builds worked time via _odpracDobuZpracovat, pays out overtime
 * according to PrescasySetting, and trims worked time through _uprav_odpr_dobu and
 * _uprav_kody_odprac_doby. It then collects leftover differences into the shared PrescasyKPrevodu
 * list. Customer-specific rows from _speciality are appended last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;


namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4Old : IDochazkaD4
    {

        /// <summary>
        /// Concatenates the four lists in a fixed order (worked time, base, overtime, extra hours),
        /// then appends special rows. _speciality receives the combined list but builds its rows
        /// from _rawPruchody.
        /// </summary>
        public List<Dch_SumaceD4> ZpracOdpracDobuAPrescasy()
        {
            List<Dch_SumaceD4> result = new List<Dch_SumaceD4>();
            List<Dch_SumaceD4> aOdprac = new List<Dch_SumaceD4>();
            List<Dch_SumaceD4> aZaklad = new List<Dch_SumaceD4>();
            List<Dch_SumaceD4> aPrescas = new List<Dch_SumaceD4>();
            List<Dch_SumaceD4> aHodNavic = new List<Dch_SumaceD4>();
            _prescasy_odprac_doba_new(ref aOdprac, ref aZaklad, ref aPrescas, ref aHodNavic);
            if (aOdprac.Count > 0)
            {
                result.AddRange(aOdprac);
            }
            if (aZaklad.Count > 0)
            {
                result.AddRange(aZaklad);
            }
            if (aPrescas.Count > 0)
            {
                result.AddRange(aPrescas);
            }
            if (aHodNavic.Count > 0)
            {
                result.AddRange(aHodNavic);
            }


            List<Dch_SumaceD4> aSpec = new List<Dch_SumaceD4>();
            _speciality(result, ref aSpec);
            if (aSpec.Count > 0)
            {
                result.AddRange(aSpec);
            }

            return result;
        }

        /// <summary>
        /// Active only for one customer. It sums passages starting with code 115 or 1152, grouped
        /// per shift day and work centre. Each group's minutes pass through HoursUp before being
        /// totalled. Example: a total of 120 minutes gives hod = 2; with Sazba785 = 150, Castka =
        /// 300 after Nahoru.
        /// </summary>
        private void _speciality(List<Dch_SumaceD4> zpr, ref List<Dch_SumaceD4> spec)
        {
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                // A missing or non-numeric parameter gives rate 0, so the row is still added but
                // with a zero amount.
                decimal sazba = Parametry.ParametrCti("Sazba785").StrDecNum() ?? 0m;

                int kod_ho1 = 115; int kod_ho2 = 1152;
                int doba_sum = (int)_rawPruchody.Where(aa => aa.KodStart == kod_ho1 || aa.KodStart == kod_ho2)
                    .GroupBy(aa => new { aa.DenPrislSmeny, aa.PracStr })
                    .OrderBy(g => g.Key.PracStr)
                    .Select(g => new Dch_SumaceD4
                    {
                        Doba = TimeSpanExtensions.HoursUp(TimeSpan.FromMinutes(g.Sum(aa => aa.Odpracovano.TotalMinutes)))
                    }).Sum(aa => aa.Doba.TotalMinutes);



                // No matching passages means no row at all rather than a zero row.
                if (doba_sum > 0)
                {
                    decimal hod = (decimal)TimeSpan.FromMinutes((double)doba_sum).TotalHours;
                    spec.Add(new Dch_SumaceD4
                    {
                        DatOd = DatOd,
                        DatDo = DatDo,
                        DchKod = 115,
                        MzdKod = 785,
                        PracStr = Zamestnanec.PracPom.Prac_str,
                        Doba = TimeSpan.FromHours((double)hod),
                        Hodiny = hod,
                        Castka = (hod * sazba).Nahoru()
                    });
                }
            }
        }



        /// <summary>
        /// prepracovane prescasy a prepracovana odpracovana doba, ktera neni prescasy, takze ji nelze prevest na dovolenou
        /// </summary>
        private void _prescasy_odprac_doba_new(ref List<Dch_SumaceD4> aOdprac, ref List<Dch_SumaceD4> aZaklad,
            ref List<Dch_SumaceD4> aPrescas, ref List<Dch_SumaceD4> aHodNavic)
        {
            // The ref lists are replaced, not appended to, so anything the caller passed in is
            // discarded.
            aZaklad = new List<Dch_SumaceD4>();
            aPrescas = new List<Dch_SumaceD4>();
            aHodNavic = new List<Dch_SumaceD4>();
            aOdprac = _odpracDobuZpracovat();
            // With overtime summing switched off, only mzdkod remapping is done. No overtime rows
            // are produced and PrescasyKPrevodu is left untouched.
            if (PrescasySetting.PrescasTyp == SumaPrescasuEnum.nic)
            {
                _uprav_kody_odprac_doby(aOdprac); return;
            }

            // Only the first HodinyNavic entry is used; its Delka is in minutes and the hours are
            // rounded to two decimals.
            if (PrescasyPrepare.HodinyNavic.Count > 0)
            {
                Dch_SumaceD4 nov = new Dch_SumaceD4();
                nov.Doba = TimeSpan.FromMinutes(PrescasyPrepare.HodinyNavic[0].Delka);
                nov.Hodiny = Math.Round((decimal)nov.Doba.TotalHours, 2);
                nov.MzdKod = PrescasySetting.MzdKodNadcas;
                nov.Typ = DchCistyVykazTyp.nadcas;
                nov.PracStr = Zamestnanec.PracPom.Prac_str.SafeTrim();
                aHodNavic.Add(nov);
            }

            // In the all-overtime mode, designated payouts and the overtime base are paid together
            // as one list. In the limit mode, the base is paid separately with the flag set to
            // true.
            if (PrescasySetting.ZpusobZpracPrescasu == ZpusobZpracPrescasu.VsePrescas)
            {
                List<PrtlPrescasyD4Res> control_list = PrescasyUrceneKPropl.Clone();
                control_list.AddRange(PrescasyPrepare.ZakladPrescasu.Clone());
                aPrescas = _proplatitPrescasy(control_list, false, SumaPrescasuEnum.vse, false);
            }
            else if (PrescasySetting.PrescasTyp == SumaPrescasuEnum.podlelimitu)
            {
                aPrescas = _proplatitPrescasy(PrescasyUrceneKPropl, false, PrescasySetting.PrescasTyp, false);
                aZaklad = _proplatitPrescasy(PrescasyPrepare.ZakladPrescasu, true, PrescasySetting.PrescasTyp, false);
            }
            _uprav_odpr_dobu(PrescasyPrepare.ZakladPrescasu, ref aOdprac);
            // Zero-length differences are dropped before the designated payout lengths are
            // deducted per work centre.
            List<PrtlPrescasyD4Res> konar_rozdily = PrescasyPrepare.KonsolidovaneRozdily.Where(aa => aa.Delka != 0).ToList();
            if (PrescasyUrceneKPropl.Count > 0)
            {
                PrescasyUrceneKPropl.ForEach(aa => konar_rozdily.Subtract(aa.PracStr, aa.Delka));
            }

            // The base is deducted from the differences only when the current period is not the
            // one in which the balancing period ends.
            if (PrescasySetting.VyrovnavaciObdobi.KonecVO.PrvniDen() != Obdobi)
            {
                konar_rozdily = konar_rozdily.Subtract(PrescasyPrepare.ZakladPrescasu);
            }
            Prtl_prescasyD4 prtl_p = new Prtl_prescasyD4();
            konar_rozdily = prtl_p.Konsolidace(konar_rozdily);


            // Differences not paid monthly are queued for carry-over, unless every overtime is
            // being summed.
            konar_rozdily.ForEach(aa =>
            {
                if ((!PrescasySetting.ProplatitPrescasPoMesicich(aa.Datum)) && PrescasySetting.PrescasTyp != SumaPrescasuEnum.vse)
                {
                    PrescasyKPrevodu.Add(aa);
                }
            });
        }

        /// <summary>
        /// upravi odpracovanou dobu v zavislosti jestli odecitat i zak mzdu
        /// </summary>
        private void _uprav_odpr_dobu(List<PrtlPrescasyD4Res> zaklad, ref List<Dch_SumaceD4> odpr)
        {
            // With setting z, each base entry's hours are deducted from worked time of its own
            // work centre. Whatever could not be deducted (pom) is then taken from the row with an
            // empty work centre.
            if (PrescasySetting.DoplPresc == DoplPrescEnum.z)
            {
                foreach (PrtlPrescasyD4Res z in zaklad)
                {
                    decimal pom;
                    odpr = odpr.Subtract(z.PracStr, (decimal)TimeSpan.FromMinutes(z.Delka).TotalHours, out pom);
                    odpr = odpr.Subtract(string.Empty, pom, out pom);
                }
            }

            // Remapping must run before the removal below. Rows that still carry 100 afterwards
            // are those that had no mzdkod and no mapping in DchKody. Rows that started with 100
            // have already been switched to KodZaklMzdy.
            _uprav_kody_odprac_doby(odpr);

            if (!PrenosOdpracDobySetting.Prenaset)
            {
                odpr.RemoveAll(aa => aa.MzdKod.GetValueOrDefault() == 100);
            }
        }

        /// <summary>
        /// Builds per-day fund differences including transferred overtime, consolidated and ordered
        /// by date.
        /// </summary>
        private List<PrtlPrescasyD4Res> GetRozdilyVeFonduVcetnePrevodu()
        {
            List<PrtlPrescasyD4Res> res = new List<PrtlPrescasyD4Res>();
            List<PrtlPrescasyD4Res> rozdilyVefondu = GetRozdilyVeFonduPoDnech();
            // Ordered overtime for the whole month is deducted only when the net difference is
            // positive.
            if (rozdilyVefondu.Sum(aa => aa.Delka) > 0)
            {
                rozdilyVefondu = rozdilyVefondu.Subtract(NarizenyPrescasListAllMesic);
            }

            res.AddRange(PrescasyPrevedene.Clone());
            res.AddRange(rozdilyVefondu.Clone());

            // PresUvazek minutes are deducted only if both it and the combined total are positive.
            if (PresUvazek.TotalMinutes > 0)
            {
                if (res.Sum(aa => aa.Delka) > 0)
                {
                    res = res.Subtract((int)PresUvazek.TotalMinutes);
                }
            }
            res = res.OrderBy(aa => aa.Datum).ToList();
            Prtl_prescasyD4 prtl_konolid = new Prtl_prescasyD4();
            res = prtl_konolid.Konsolidace(res)
                .Clone();

            // Copies the amount to be paid from designated payouts onto the first consolidated
            // entry with the same date; dates with no match keep their value.
            PrescasyUrceneKPropl.ForEach(aa =>
            {
                int ind = res.FindIndex(bb => bb.Datum == aa.Datum);
                if (ind > -1)
                {
                    res[ind].DelkaKProplaceni = aa.DelkaKProplaceni;
                }
            });
            return res;
        }

        private void _uprav_kody_odprac_doby(List<Dch_SumaceD4> res)
        {
            // The count is captured up front, so clones appended during the loop are not processed
            // again.
            int pocet = res.Count;
            for (int i = 0; i < pocet; i++)
            {
                Dch_SumaceD4 polozka = res[i];
                if (polozka.MzdKod == 100)
                {
                    polozka.MzdKod = PrenosOdpracDobySetting.KodZaklMzdy;
                }
                else if (polozka.MzdKod == null) //Kod mzdy = 0 nebo kod = null neumoznuje se provest prevod MK na DOVOLENOU
                {
                    List<Dch_SumaceD4> pom = new List<Dch_SumaceD4>();
                    int?[] mzdkody = new int?[3];
                    // Each slot takes the first DchKody row for this code that has that particular
                    // mzdkod, so the three values may come from different rows.
                    mzdkody[0] = DchKody.Where(aa => aa.Vyr_kod == polozka.DchKod).FirstOrDefault(aa => aa.MzdKod1.HasValue)?.MzdKod1;
                    mzdkody[1] = DchKody.Where(aa => aa.Vyr_kod == polozka.DchKod).FirstOrDefault(aa => aa.MzdKod2.HasValue)?.MzdKod2;
                    mzdkody[2] = DchKody.Where(aa => aa.Vyr_kod == polozka.DchKod).FirstOrDefault(aa => aa.MzdKod3.HasValue)?.MzdKod3;

                    bool byl = false;
                    // The first non-null mzdkod is written into the row itself and each further
                    // one goes into a clone. Example: {null, 120, 130} gives the row 120 plus a
                    // clone with 130.
                    for (int j = 0; j < mzdkody.Length; j++)
                    {
                        if (mzdkody[j] != null)
                        {
                            if (byl)
                            {
                                Dch_SumaceD4 nov = polozka.Clone();
                                nov.MzdKod = mzdkody[j];
                                pom.Add(nov);
                            }
                            else
                            {
                                polozka.MzdKod = mzdkody[j];
                                byl = true;
                            }
                        }
                    }

                    // Worked-time rows with no mapping fall back to 100. Other types stay null.
                    if (polozka.MzdKod == null && polozka.Typ == DchCistyVykazTyp.odpracovano) { polozka.MzdKod = 100; }
                    res.AddRange(pom);

                }
            }
        }

        private List<Dch_SumaceD4> _odpracDobuZpracovat()
        {
            List<Dch_SumaceD4> result = new List<Dch_SumaceD4>();
            // Groups worked-time passages per shift day, work centre and start code, summing
            // minutes into time and hours.
            List<Dch_SumaceD4> pom = _rawPruchody.Where(aa => aa.TypZaznamu == TypDchZaznamu.ODPRAC_DOBA)
                    .GroupBy(aa => new { aa.DenPrislSmeny, aa.PracStr, aa.KodStart })
                    .OrderBy(aa => aa.Key.KodStart)
                    .ThenBy(aa => aa.Key.PracStr)
                    .Select(g => new Dch_SumaceD4
                    {
                        DchKod = g.Key.KodStart,
                        Doba = TimeSpan.FromMinutes(g.Sum(aa => aa.Odpracovano.TotalMinutes)),
                        PracStr = g.Key.PracStr,
                        DatOd = g.Key.DenPrislSmeny,
                        DatDo = g.Key.DenPrislSmeny,
                        Hodiny = (decimal)TimeSpan.FromMinutes(g.Sum(aa => aa.Odpracovano.TotalMinutes)).TotalHours,
                        Typ = DchCistyVykazTyp.odpracovano
                    }).ToList();
            // Merges the daily groups into one row per start code and work centre. Dny adds each
            // day's hours divided by that day's fund. Example: 4 h on a day with an 8 h fund adds
            // 0.5, and a zero fund adds nothing.
            foreach (var aa in pom)
            {
                DateTime den = aa.DatOd.Value;
                decimal fond = GetFondPodleSmenyNeboUvazku(den);
                int ind = result.FindIndex(bb => bb.DchKod == aa.DchKod && bb.PracStr == aa.PracStr);
                if (ind > -1)
                {
                    result[ind].Doba += aa.Doba;
                    result[ind].Hodiny += aa.Hodiny;
                    result[ind].Dny += (fond > 0 ? aa.Hodiny / fond : 0); /* pokud  nastane, ze se odpracovane hodiny v danem odpracovanem dni, pricte k jiz existujicim */
                }
                else
                {
                    aa.Dny = (fond > 0 ? aa.Hodiny / fond : 0);
                    result.Add(aa);
                }
            }

            // After merging, every row spans the whole processed period instead of its first day.
            foreach (Dch_SumaceD4 aa in result)
            {
                aa.DatOd = _od;
                aa.DatDo = _do;
            }
            return result;
        }

        /// <summary>
        /// Returns one entry with the PresUvazek minutes for the employee's work centre, but only
        /// when an overtime mzdkod is configured and PresUvazek is positive. Otherwise it returns
        /// an empty list.
        /// </summary>
        private List<PrtlPrescasyD4Res> _hod_navic_zprac(ref List<PrtlPrescasyD4Res> nabidka_pr)
        {
            List<PrtlPrescasyD4Res> res = new List<PrtlPrescasyD4Res>();
            if (PrescasySetting.MzdKodNadcas > 0)
            {
                if (PresUvazek.TotalMinutes > 0)
                {
                    PrtlPrescasyD4Res nov = new PrtlPrescasyD4Res();
                    nov.Delka = ((int)PresUvazek.TotalMinutes);
                    nov.PracStr = Zamestnanec.PracPom.Prac_str;
                    res.Add(nov);
                }
            }
            return res;
        }
    }
}
