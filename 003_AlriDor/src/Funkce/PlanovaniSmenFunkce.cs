/*
 * Computes an employee's working-time fund (pr_hod) and holiday hours (sv_hod) over a date range,
 * and finds the balancing period that contains a date. Fond walks the range month by month, clips
 * each month to the employment dates, and picks the calculation from the pf_jiny value of that
 * month's work-time model. VyrovnavaciObdobiStartKonec derives the period bounds either from the
 * attendance structure, when pf_jiny is 0, or from the model's unit, length and start date.
 * FondVyrovnavacihoObdobi and FondVyrovnavacihoObdobiKDatu call VyrovnavaciObdobiStartKonec first
 * and then pass its bounds to Fond.
 */
using AlriDor.Dochazka;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using H = AlriDor.Dochazka.DochazkaFunkce;

namespace AlriDor.Funkce
{
    [Author("AB", "2016-10-25")]
    public class PlanovaniSmenFunkce
    {
        /// <summary>
        /// Same as the full overload with plny_fond false, so mode 1 uses the hour load from
        /// Get_hod_uvazek.
        /// </summary>
        public static void Fond(decimal os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do, out decimal pr_hod, out decimal sv_hod)
        {
            PlanovaniSmenFunkce.Fond(os_cislo, cislo_pom, ad_od, ad_do, false, out pr_hod, out sv_hod);
        }

        /// <summary>
        /// Both outputs start at 0 and add up month by month; plny_fond only matters for mode 1,
        /// where it selects Get_zak_uvazek instead of Get_hod_uvazek.
        /// </summary>
        public static void Fond(decimal os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do, bool plny_fond, out decimal pr_hod, out decimal sv_hod)
        {
            DateTime zac;
            zac = default(DateTime);
            DateTime? kon;
            kon = default(DateTime?);
            pr_hod = 0;
            sv_hod = 0;

            // The loop bounds are first days of months, so every month touched by ad_od..ad_do is
            // visited exactly once, including partial months.
            DateTime dat = new DateTime(ad_od.Year, ad_od.Month, 1);

            DateTime finalDatum = new DateTime(ad_do.Year, ad_do.Month, 1);
            Prac_pom.Get_datum_nastupu_ukonc(os_cislo, cislo_pom, out zac, out kon);

            // jinMod holds the mode of the last month with a nonzero pf_jiny, and that value
            // decides the rounding after the loop.
            int jinMod = -1;
            for (DateTime mesic = dat; mesic <= finalDatum; mesic = mesic.AddMonths(1))
            {
                DateTime posledniDen = mesic.PosledniDen();

                DateTime casIn = mesic;
                DateTime casOut = posledniDen;
                DateTime dod_zac = zac;
                DateTime? dod_kon = kon;

                DateTime prunikZac;
                DateTime prunikKon;
                DateTime cal;
                DateTime cal2;
                DataTable model;
                // An open employment end counts as DateTime.MaxValue.Date; cal..cal2 is the part
                // of the month inside both the employment and ad_od..ad_do, and the month is
                // skipped if either overlap is empty.
                if (F_DateTime.PrunikCasovychIntervalu(casIn, casOut, dod_zac, dod_kon.GetValueOrDefault(DateTime.MaxValue.Date), out prunikZac, out prunikKon) &&
                 F_DateTime.PrunikCasovychIntervalu(prunikZac, prunikKon, ad_od, ad_do, out cal, out cal2))
                {
                    // The model is read for each month, so the mode can change within one range; a
                    // month without a model aborts the whole calculation with a NoticeException.
                    model = ModelyPdZam.ModelProZam(mesic, os_cislo, cislo_pom);
                    if (model.Rows.Count == 0)
                    {
                        throw new NoticeException(string.Format("Zaměstnanec s os. číslem {0} a č. p. {1} nemá model prac. doby. Nastavte zaměstnanci model pracovní doby nebo označte jeden model jako implicitní.", os_cislo, cislo_pom));
                    }

                    Object pfJinyRaw = model.Rows[0]["pf_jiny"];
                    
                    // A NULL or 0 pf_jiny uses the employee-specific working days and holidays
                    // that PracdnySvatky returns for cal..cal2.
                    if (pfJinyRaw == DBNull.Value || Convert.ToInt32(pfJinyRaw) == 0)
                    {
                        StrPracdnySvatky psvatky = PracdnySvatky.Get(os_cislo, cislo_pom, cal, cal2);


                        if (psvatky.Prhod.HasValue)
                        {
                            pr_hod += psvatky.Prhod.Value;
                        }
                        if (psvatky.Svhod.HasValue)
                        {
                            sv_hod += psvatky.Svhod.Value;
                        }
                    }
                    else
                    {
                        jinMod = Convert.ToInt32(model.Rows[0]["pf_jiny"]);
                        //a) model 1 - týdenní fond je pětinásobek denního úvazku, počítá se poměrně podle počtu dní
                        if (jinMod == 1)
                        {
                            decimal zu;
                            zu = 0;
                            if (plny_fond)
                            {
                                zu = Prac_pom.Get_zak_uvazek(os_cislo, cislo_pom, mesic);
                            }
                            else
                            {
                                zu = Prac_pom.Get_hod_uvazek(os_cislo, cislo_pom, mesic);
                            }
                            // The weekly fund is five times the load, prorated by inclusive
                            // calendar days: load 8 over 14 days gives 14 / 7 × 40 = 80 hours.
                            decimal hodinZaTyden = zu * 5;
                            System.TimeSpan diff1 = cal2 - cal;
                            decimal hodinZaUsp = ((decimal)diff1.Days + 1) / System.Convert.ToDecimal(7) * hodinZaTyden;
                            pr_hod += hodinZaUsp;
                        }
                        //b) model 2 nebo 5 - počet pracovních dní (pondělí-pátek) krát úvazek
                        else if (jinMod == 2 || jinMod == 5)
                        {
                            decimal zaTydenFond;
                            zaTydenFond = 0;
                            if (jinMod == 2)
                            {
                                zaTydenFond = Prac_pom.Get_zak_uvazek(os_cislo, cislo_pom, mesic);
                            }
                            else if (jinMod == 5)
                            {
                                zaTydenFond = Prac_pom.Get_hod_uvazek(os_cislo, cislo_pom, mesic);
                            }

                            long dataluBetwenMopodate1;
                            dataluBetwenMopodate1 = 0;

                            // Monday to Friday occurrences in cal..cal2 are multiplied by the
                            // load; for example, 22 weekdays with load 8 give 176 hours.
                            dataluBetwenMopodate1 = F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Monday);
                            dataluBetwenMopodate1 += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Tuesday);
                            dataluBetwenMopodate1 += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Wednesday);
                            dataluBetwenMopodate1 += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Thursday);
                            dataluBetwenMopodate1 += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Friday);
                            pr_hod += dataluBetwenMopodate1 * zaTydenFond;
                        }
                        //c) model 3 - pondělí-čtvrtek 8 hodin, pátek 7,5 hodiny
                        else if (jinMod == 3)
                        {
                            long dataluMopodatKr;
                            dataluMopodatKr = 0;
                            long datalipa;
                            datalipa = 0;

                            dataluMopodatKr = F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Monday);
                            dataluMopodatKr += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Tuesday);
                            dataluMopodatKr += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Wednesday);
                            dataluMopodatKr += F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Thursday);

                            datalipa = F_DateTime.DayOfWeekOccurrences(cal, cal2, DayOfWeek.Friday);

                            // A full Monday to Friday week gives 4 × 8 + 7.5 = 39.5 hours,
                            // independent of the employee's load.
                            pr_hod += dataluMopodatKr * 8 + datalipa * 7.5M;
                        }
                        //d) model 4 - pracovní dny a svátky podle hodinového úvazku
                        else if (jinMod == 4)
                        {
                            decimal uvazek = Prac_pom.Get_hod_uvazek(os_cislo, cislo_pom, mesic);
                            // Unlike the pf_jiny 0 branch, this call takes no employee key; the
                            // month's hour load is passed twice along with the fixed arguments 1
                            // and 0.
                            StrPracdnySvatky psvatky = PracdnySvatky.Get(cal, cal2, 1, 0, uvazek, uvazek);
                            if (psvatky.Prhod.HasValue)
                            {
                                pr_hod += psvatky.Prhod.Value;
                            }
                            if (psvatky.Svhod.HasValue)
                            {
                                sv_hod += psvatky.Svhod.Value;
                            }
                        }
                    }
                }
            }
            // The total is rounded to a multiple of 0.25 with MRound only when the last nonzero
            // mode was 1, because mode 1's day proration yields fractional hours.
            if (jinMod == 1)
            {
                pr_hod = pr_hod.MRound(new decimal(0.25));
            }
        }

        /// <summary>
        /// Fund over the whole balancing period that contains datum; the period type is returned by
        /// VyrovnavaciObdobiStartKonec but not used here.
        /// </summary>
        public static void FondVyrovnavacihoObdobi(ParDoch model, decimal os_cislo, short cislo_pom, DateTime datum, out decimal pr_hod, out decimal sv_hod)
        {
            DateTime start;
            DateTime konec;
            VYROVNAVACI_OBDOBI_TYP typ;

            VyrovnavaciObdobiStartKonec(model, os_cislo, cislo_pom, datum, out start, out konec, out typ);

            pr_hod = 0;
            sv_hod = 0;

            PlanovaniSmenFunkce.Fond(os_cislo, cislo_pom, start, konec, out pr_hod, out sv_hod);
        }

        /// <summary>
        /// Fund from the start of datum's balancing period up to datum itself; the period end is
        /// ignored.
        /// </summary>
        public static void FondVyrovnavacihoObdobiKDatu(ParDoch par_doch, decimal os_cislo, short cislo_pom, DateTime datum, out decimal pr_hod, out decimal sv_hod)
        {
            DateTime start;
            DateTime konec;
            VYROVNAVACI_OBDOBI_TYP typ;

            VyrovnavaciObdobiStartKonec(par_doch, os_cislo, cislo_pom, datum, out start, out konec, out typ);

            pr_hod = 0;
            sv_hod = 0;

            PlanovaniSmenFunkce.Fond(os_cislo, cislo_pom, start, datum, out pr_hod, out sv_hod);
        }

        /// <summary>
        /// start and konec stay default and typ stays MESICNI whenever no branch below assigns
        /// them, for example for a unit other than "m" or "t".
        /// </summary>
        public static void VyrovnavaciObdobiStartKonec(ParDoch model, decimal os_cislo, short cislo_pom, DateTime datum, out DateTime start, out DateTime konec, out VYROVNAVACI_OBDOBI_TYP typ)
        {
            start = default;
            konec = default;
            typ = VYROVNAVACI_OBDOBI_TYP.MESICNI;

            DateTime cal;
            // cal is the first day of datum's month; the pf_jiny 0 path and the monthly path
            // measure from cal, while the weekly path uses datum itself.
            cal = datum.PrvniDen().Date;

            if (model == null)
            {
                throw new NoticeException(string.Format("Zaměstnanec s os. číslem {0} a č. p. {1} nemá model prac. doby", os_cislo, cislo_pom));
            }

            // With pf_jiny 0, the period comes from PrescasyVyrovavaciObdobi built on the
            // employee's attendance structure for cal; monthly periods end on the last day of
            // KonecVO's month, and weekly ones end on KonecVO as it is.
            if (model.Pf_jiny == 0)
            {
                H obj = new H();
                StrZam s;
                s = default;
                obj.NaplnStrukturuStrZam(cal, os_cislo, cislo_pom, ref s);

                PrescasyVyrovavaciObdobi vo = new PrescasyVyrovavaciObdobi(ref s, cal);
                if (vo.Jednotka == VYROVNAVACI_OBDOBI_TYP.MESICNI)
                {
                    start = vo.ZacVO;
                    konec = vo.KonecVO.PosledniDen();
                }
                else if (vo.Jednotka == VYROVNAVACI_OBDOBI_TYP.TYDENNI)
                {
                    start = vo.ZacVO;
                    konec = vo.KonecVO;
                }
                typ = vo.Jednotka;
            }
            else
            {
                // A model with a nonzero pf_jiny needs a unit, a length and a start date; each
                // missing one raises its own NoticeException.
                if (model.Pf_jednotka == null)
                {
                    throw new NoticeException(string.Format("Zaměstnanec s os. číslem {0} a č. p. {1} nemá v modelu prac. doby vyplněnu položku \"Jednotka vyrovnávacího období\"", os_cislo, cislo_pom));
                }
                string jednotka = model.Pf_jednotka;

                if (model.Pf_delka == null)
                {
                    throw new NoticeException(string.Format("Zaměstnanec s os. číslem {0} a č. p. {1} nemá v modelu prac. doby vyplněnu položku \"Délka vyrovnávacího období\"", os_cislo, cislo_pom));
                }
                int delka = model.Pf_delka.Value;

                if (model.Pf_start_datum == null)
                {
                    throw new NoticeException(string.Format("Zaměstnanec s os. číslem {0} a č. p. {1} nemá v modelu prac. doby vyplněnu položku \"Počátek vyrovnávacího období\"", os_cislo, cislo_pom));
                }
                DateTime pocatek = model.Pf_start_datum.Value;

                if (jednotka == "m")
                {
                    pocatek = pocatek.PrvniDen();
                    // poc is the number of months since pocatek rounded down to a multiple of
                    // delka: with delka 3 and 7 months it is 6, so the period starts 6 months
                    // after pocatek and ends the day before the 9-month mark; a delka of 0 raises
                    // DivideByZeroException.
                    int poc = (F_DateTime.MonthsAfter(pocatek, cal) / delka) * delka;
                    start = pocatek.AddMonths(poc);
                    DateTime endDatum = start.AddMonths(delka);
                    konec = endDatum.AddDays(-1);
                    typ = VYROVNAVACI_OBDOBI_TYP.MESICNI;
                }
                else if (jednotka == "t")
                {
                    // poc is the number of whole weeks since pocatek times delka, added as days,
                    // and konec is start plus delka weeks: with delka 2 and datum 20 days after
                    // pocatek, start is pocatek + 4 days and konec is 14 days later.
                    long poc = ((F_DateTime.DaysAfter(pocatek, datum)) / 7) * delka;
                    start = pocatek.AddDays(poc);
                    konec = start.AddDays(delka * 7);
                    typ = VYROVNAVACI_OBDOBI_TYP.TYDENNI;
                }
            }
        }
    }
}
