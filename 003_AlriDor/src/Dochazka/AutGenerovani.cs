/*
 * Generates automatic attendance records from an employee's planned shifts and stores them. Nacist
 * clips the period to the employment relation and asks PracdnySvatky for the planned days. It
 * turns each day into a StrSmena through NacistPlanovanouSmenuProDen, subtracts what other entries
 * already report for that day, and emits the rest either as arrival/departure pairs or as one
 * duration row. Break time, found through GenPrestavku and the employee's break settings,
 * lengthens the planned range before the gaps are cut. Save replaces the stored records for the
 * period with the rows from Nacist and applies the change from the period start.
 */
using Itenso.TimePeriod;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Dochazka
{
    public class AutGenerovani
    {
        /// <summary>
        /// Returns rows in the shape made by Dch_Casy.CreateTDataTable; when kod is neither a work
        /// nor an absence code the table comes back empty.
        /// </summary>
        public static TDataTable Nacist(StrZam zam, DateTime aod, DateTime ado, int kod)
        {
            ParametryDochazky paramKody = new ParametryDochazky();
            var retTable = Dch_Casy.CreateTDataTable();

            //Omezení období na trvání pracovního poměru
            var zacatekMesice = new DateTime(aod.Year, aod.Month, 1);
            // The start moves to the hire date only when hiring falls after the first day of aod's
            // month, not merely after aod; a null hire date compares false and leaves aod as
            // passed. For example, hire on the 10th with aod on the 1st gives aod on the 10th.
            var odPomer = zam.PracPom.Datum_nastupu;
            if (odPomer > zacatekMesice) aod = zam.PracPom.Datum_nastupu.Value;
            var doPomer = zam.PracPom.Datum_ukonc;
            var doAo = zacatekMesice.PosledniDen();
            // Likewise ado is cut to the end of the relation only when that end falls before the
            // last day of aod's month; a null end date leaves ado unchanged.
            if (doPomer < doAo) ado = zam.PracPom.Datum_ukonc.Value;

            // Set for the whole generation and reset to null just before the table is returned.
            Globals.ParDochazky.PotlOrezAbsence = true;

            //Generování pracovních a absenčních kódů (i absencí v měsících za délku přítomnosti v práci)
            if (paramKody.IsKodPrac(kod) || paramKody.IsKodAbs(kod))
            {
                #region
                string zpusob = CisDchKody.GetZpusob(kod);

                // Supplies the planned days of the period, using the calendar type, shift and
                // contract hours of the employment relation.
                var svScSmeny = new PracdnySvatky(aod, ado, zacatekMesice, zam.PracPom.Typ_kal, zam.PracPom.Smena, zam.PracPom.Zak_uvazek, zam.PracPom.Hod_uvazek);
                var ps_res = svScSmeny.Get();

                var plSmenaList = new List<StrSmena>();
                for (int i = 0; i < ps_res.Ddny.Count; i++)
                {
                    // Holidays get KodNS instead of the requested code, so the per-shift loop
                    // below re-reads the entry mode from each shift's own code.
                    int kod_temp = ps_res.Ddny[i].Svatek ? Globals.DchKody.KodNS : kod;
                    NacistPlanovanouSmenuProDen(aod, pd: paramKody, zpusob: zpusob, zam: zam, den: ps_res.Ddny[i].KalZacatek.Value, sm: ps_res.Ddny[i], kod: kod_temp, pl_smeny: ref plSmenaList);
                }

                for (int p = 0; p < plSmenaList.Count; p++)
                {
                    var sm = plSmenaList[p];
                    zpusob = CisDchKody.GetZpusob(sm.Kod);
                    // The True collection receives ranges whose code does not generate a break and
                    // False those whose code does; Xxx receives every range, so it is the union of
                    // the two.
                    var combinedPeriodsGenPrestTrue = new TimePeriodCollection();
                    var combinedPeriodsGenPrestFalse = new TimePeriodCollection();
                    var combinedPeriodsGenPrestXxx = new TimePeriodCollection();

                    //Kontrola, jestli není den zcela nebo částečně vyplněn jinými kódy
                    DataTable table_temp = DochazkaFunkce.VykazanoVeDniKromeAutomatickeho(zam, sm.CasOd.Date);
                    // doba_abs sums entries given as a duration instead of a time range; they have
                    // no place in the day and are later taken off the end of the shift.
                    int doba_abs = 0;
                    int vykazano_rucne_a_doba_absencni = 0;
                    int vykazano_prestavky = 0;
                    foreach (DataRow row in table_temp.Rows)
                    {
                        int kod_temp_1 = Convert.ToInt32(row["kod"]);
                        if ((paramKody).IsKodPrac(kod_temp_1) || paramKody.IsKodAbs(kod_temp_1))
                        {
                            var cas_od = Convert.ToDateTime(row["cas_od"]);
                            var cas_do = Convert.ToDateTime(row["cas_do"]);
                            // An entry counts as a time range only when both duration columns are
                            // null; if either is filled, its times are ignored and the duration is
                            // used.
                            if (row["doba_hod"] == DBNull.Value && row["doba_min"] == DBNull.Value)
                            {
                                var tr = new TimeRange(cas_od, cas_do);
                                if (!GenPrestavku(kod_temp_1, pd: paramKody, zam: zam))
                                    combinedPeriodsGenPrestTrue.Add(tr);
                                else
                                    combinedPeriodsGenPrestFalse.Add(tr);
                                combinedPeriodsGenPrestXxx.Add(tr);

                                // Reported break minutes are kept apart, so they do not count
                                // toward covering the shift but later lengthen it.
                                if (paramKody.IsKodPrest(kod_temp_1))
                                    vykazano_prestavky += (int)tr.Duration.TotalMinutes;
                                else
                                    vykazano_rucne_a_doba_absencni += (int)tr.Duration.TotalMinutes;
                            }
                            else
                            {
                                if (row["doba_hod"] != DBNull.Value) doba_abs += Convert.ToInt32(row["doba_hod"]) * 60;
                                if (row["doba_min"] != DBNull.Value) doba_abs += Convert.ToInt32(row["doba_min"]);
                            }
                        }
                    }

                    // Example: a 480 minute shift with a 120 minute range and a 60 minute duration
                    // entry gives 180 reported minutes, leaving 300 to generate.
                    vykazano_rucne_a_doba_absencni += doba_abs;
                    //Předáním odpadá poslední den, ve kterém je fond 0 díky této podmínce
                    if (vykazano_rucne_a_doba_absencni < sm.Delka)
                    {
                        // For the customer checked here, once anything is reported, only Fridays
                        // are tested further: with GenCastDne the day proceeds whatever the
                        // reported amount, without it the day is skipped; other weekdays proceed
                        // regardless of GenCastDne.
                        if (Zakaznik.IsCurrent("OBVIRO") && vykazano_rucne_a_doba_absencni > 0)
                        {
                            if (sm.CasOd.DayOfWeek == DayOfWeek.Friday)
                            {
                                if (vykazano_rucne_a_doba_absencni > 60 && zam.ParametryDochazky.GenCastDne)
                                { }
                                else if (!zam.ParametryDochazky.GenCastDne)
                                    continue;
                            }
                        }
                        else if (!zam.ParametryDochazky.GenCastDne)
                        {
                            // Without GenCastDne, a day holding any other non-automatic row, even
                            // one with a code that is neither work nor absence, is left untouched
                            // instead of being filled in partially.
                            if (table_temp.Rows.Count > 0)
                                continue;
                        }
                        // Mode "i" generates time ranges; any other mode writes a single duration
                        // row for the day.
                        if (zpusob == "i")
                        {
                            var originalTr = new TimeRange(sm.CasOd, sm.CasDo, false);
                            // Durations are cut from the end of the shift, and a day they fully
                            // cover is skipped. For example, 06:00-14:00 with 120 duration minutes
                            // becomes 06:00-12:00.
                            if (doba_abs > 0)
                            {
                                if (doba_abs >= originalTr.Duration.TotalMinutes) continue;
                                else originalTr.End = originalTr.End.AddMinutes(doba_abs * -1);
                            }
                            var plSmenaNoveCastiSCasy = new TimePeriodCollection() { originalTr };
                            
                            ITimePeriodCollection plSmena_Vrzkr = new TimePeriodCollection();
                            
                            // plSmena_Vrzkr becomes the uncovered planned time plus the ranges
                            // whose codes generate breaks, merged; the breaks below are laid over
                            // these periods.
                            _PlanSmenaSVykazanouDobou(planovana_smena: plSmenaNoveCastiSCasy, vykazano_rucne: combinedPeriodsGenPrestXxx, vykazana_doba_gen_prest_true: combinedPeriodsGenPrestFalse, odecet_doby: ref doba_abs, combinedPeriods: ref plSmena_Vrzkr);

                            // Reported break minutes are the starting value of the break total.
                            var delkaPrestavek = vykazano_prestavky;

                            if (GenPrestavku(sm.Kod, pd: paramKody, zam: zam))
                            {
                                // Indicator "i" repeats a break after every Interval minutes,
                                // counted from the end of the previous break; the first break may
                                // use Interval1 and Delka1 instead.
                                if (zam.ParametryDochazky.Prestavka.Indikace == "i")
                                {
                                    foreach (TimeRange period in plSmena_Vrzkr)
                                    {
                                        var intervalDoISmeny = period.Start;
                                        int k =0;
                                        // The cursor always moves forward, because GenPrestavku
                                        // requires positive Interval and Delka and
                                        // Interval1/Delka1 are used only when both are positive.
                                        // Example: period 06:00-14:30, Interval 240, Delka 30:
                                        // break 10:00-10:30 counts, 14:30-15:00 does not start
                                        // before the end and is dropped, and the cursor at 15:00
                                        // ends the loop.
                                        while (intervalDoISmeny <= period.End)
                                        {
                                            k++;
                                            var prestavka = new TimeRange();
                                            if (k == 1 && zam.ParametryDochazky.Prestavka.Interval1 > 0 && zam.ParametryDochazky.Prestavka.Delka1 > 0)
                                                prestavka = new TimeRange(intervalDoISmeny.AddMinutes(zam.ParametryDochazky.Prestavka.Interval1), intervalDoISmeny.AddMinutes(zam.ParametryDochazky.Prestavka.Interval1 + zam.ParametryDochazky.Prestavka.Delka1));
                                            else
                                                prestavka = new TimeRange(intervalDoISmeny.AddMinutes(zam.ParametryDochazky.Prestavka.Interval), intervalDoISmeny.AddMinutes(zam.ParametryDochazky.Prestavka.Interval + zam.ParametryDochazky.Prestavka.Delka));
                                            // A break counts when it lies strictly inside the
                                            // period, or, with PrestavkuNaKonciSmeny, when it
                                            // starts inside and reaches or passes the end.
                                            if (prestavka.Start > period.Start && prestavka.Start < period.End && prestavka.End >= period.End && ParametryDochazky.PrestavkuNaKonciSmeny)
                                                delkaPrestavek += (int)prestavka.Duration.TotalMinutes;
                                            else if (prestavka.Start > period.Start && prestavka.End < period.End)
                                                delkaPrestavek += (int)prestavka.Duration.TotalMinutes;
                                            intervalDoISmeny = prestavka.End;
                                        }
                                    }
                                }
                                else if (zam.ParametryDochazky.Prestavka.Indikace == "c")
                                {
                                    foreach (TimeRange period in plSmena_Vrzkr)
                                    {
                                        // Indicator "c" places one break per period at a fixed
                                        // clock time: Interval minutes after midnight of the
                                        // period's start day, lasting Delka.
                                        var prestavka = new TimeRange(period.Start.Date.AddMinutes(zam.ParametryDochazky.Prestavka.Interval), period.Start.Date.AddMinutes(zam.ParametryDochazky.Prestavka.Interval + zam.ParametryDochazky.Prestavka.Delka));
                                        if (prestavka.Start > period.Start && prestavka.Start < period.End && prestavka.End >= period.End && ParametryDochazky.PrestavkuNaKonciSmeny)
                                            delkaPrestavek += (int)prestavka.Duration.TotalMinutes;
                                        else if (prestavka.Start > period.Start && prestavka.End < period.End)
                                            delkaPrestavek += (int)prestavka.Duration.TotalMinutes;
                                    }
                                }
                            }

                            //Spočtení doby přestávek, které se testují zde a ne jinde na začátku metody, jelikož měli být přestávky zohledněné v automatickém plánu
                            if (delkaPrestavek > 0 && plSmenaNoveCastiSCasy.End < DateTime.MaxValue)
                            {
                                // The planned range is lengthened by all break minutes and
                                // rebuilt, so breaks do not shorten the generated working time;
                                // 06:00-14:00 with a 30 minute break becomes 06:00-14:30.
                                originalTr.End =originalTr.End.AddMinutes(delkaPrestavek);
                                plSmenaNoveCastiSCasy = new TimePeriodCollection() { originalTr };
                                plSmena_Vrzkr = new TimePeriodCollection();
                                _PlanSmenaSVykazanouDobou(planovana_smena: plSmenaNoveCastiSCasy, vykazano_rucne: combinedPeriodsGenPrestXxx, vykazana_doba_gen_prest_true: combinedPeriodsGenPrestFalse, odecet_doby: ref doba_abs, combinedPeriods: ref plSmena_Vrzkr);
                            }

                            // Each gap left after removing every reported range from the planned
                            // range becomes an arrival row with the shift's code and a departure
                            // row with KodOdchod.
                            foreach (TimeRange per in new TimePeriodSubtractor<TimeRange>().SubtractPeriods(plSmenaNoveCastiSCasy, combinedPeriodsGenPrestXxx))
                            {
                                DataRow row_vstup = retTable.Rows.Add();
                                row_vstup["os_cislo"] = zam.Os_cislo;
                                row_vstup["cislo_pom"] = zam.PracPom.Cislo_pom;
                                row_vstup["kod"] = sm.Kod;
                                // The arrival is stamped one second after the gap start, while the
                                // departure keeps the exact end.
                                row_vstup["cas"] = per.Start.AddSeconds(1);
                                row_vstup["prac_str"] = sm.PracStr;
                                row_vstup["c_pole1"] = sm.C_pole1;
                                row_vstup["c_pole2"] = sm.C_pole2;

                                DataRow row_vystup = retTable.Rows.Add();
                                row_vystup["os_cislo"] = zam.Os_cislo;
                                row_vystup["cislo_pom"] = zam.PracPom.Cislo_pom;
                                row_vystup["kod"] = Globals.DchKody.KodOdchod;
                                row_vystup["cas"] = per.End;
                            }
                        }
                        else
                        {
                            int delka_pro_hod_min = 0;
                            if (combinedPeriodsGenPrestXxx.Count > 0)
                                delka_pro_hod_min = (int)combinedPeriodsGenPrestXxx.TotalDuration.TotalMinutes;

                            delka_pro_hod_min += doba_abs;
                            // The remainder is the shift length minus all reported ranges and
                            // durations, written only when positive, as hours and minutes at
                            // midnight of the shift day; for example, 480 - 150 = 330 gives 5 h 30
                            // min.
                            int odecet = sm.Delka - delka_pro_hod_min;
                            if (odecet > 0)
                            {
                                int hod = odecet / 60;
                                int min = odecet - (hod * 60);
                                DataRow row_vstup = retTable.Rows.Add();
                                row_vstup["os_cislo"] = zam.Os_cislo;
                                row_vstup["cislo_pom"] = zam.PracPom.Cislo_pom;
                                row_vstup["kod"] = sm.Kod;
                                row_vstup["cas"] = sm.CasOd.Date;
                                row_vstup["prac_str"] = sm.PracStr;
                                row_vstup["doba_hod"] = hod;
                                row_vstup["doba_min"] = min;
                                row_vstup["c_pole1"] = sm.C_pole1;
                                row_vstup["c_pole2"] = sm.C_pole2;
                            }
                        }
                    }
                }
                #endregion
            }

            Globals.ParDochazky.PotlOrezAbsence = null;

            return retTable;
        }

        /// <summary>
        /// Odečte od plánované směny ručně vykázanou dobu, přidá dobu s generovanou přestávkou a sloučený výsledek uloží do combinedPeriods
        /// </summary>
        private static void _PlanSmenaSVykazanouDobou(TimePeriodCollection planovana_smena, TimePeriodCollection vykazano_rucne, TimePeriodCollection vykazana_doba_gen_prest_true, ref int odecet_doby, ref ITimePeriodCollection combinedPeriods)
        {
            // The subtractor returns the parts of the planned shift not covered by any reported
            // range.
            ITimePeriodCollection pre_vykazano_rucne_a_doba_absencni = new TimePeriodSubtractor<TimeRange>().SubtractPeriods(planovana_smena, vykazano_rucne);
            TimePeriodCollection combinePeriodsGenPrestXxx = new TimePeriodCollection();
            combinePeriodsGenPrestXxx.AddAll(pre_vykazano_rucne_a_doba_absencni);
            combinePeriodsGenPrestXxx.AddAll(vykazana_doba_gen_prest_true);
            TimePeriodCombiner<TimeRange> combiner = new TimePeriodCombiner<TimeRange>();
            // The combiner merges overlapping ranges, so break-generating entries and uncovered
            // shift time form continuous periods.
            combinedPeriods = combiner.CombinePeriods(combinePeriodsGenPrestXxx);
        }

        /// <summary>
        /// True only when the code is flagged as break-generating and the employee's break has both
        /// a positive length and a positive interval; Interval1 and Delka1 play no part here.
        /// </summary>
        public static bool GenPrestavku(int kod, ParametryDochazky pd, StrZam zam)
        {
            return pd.IsKodGenPrest(kod) && zam.ParametryDochazky.Prestavka.Delka > 0 && zam.ParametryDochazky.Prestavka.Interval > 0;
        }

        /// <summary>
        /// Appends at most one planned shift for the day to pl_smeny; in mode "i", a zero-length
        /// day without a schedule breakdown adds nothing.
        /// </summary>
        public static void NacistPlanovanouSmenuProDen(DateTime aod, ParametryDochazky pd, string zpusob, StrZam zam, DateTime den, StrDelkySmen sm, int kod, ref List<StrSmena> pl_smeny)
        {
            // Multiplier from hours to minutes, since sm.Delka holds hours; an 8 hour day gives
            // 480 minutes, or 420 on Fridays for the customer checked below.
            int _1minuta = 60;//minut = 1 hod

            //plánovaná smena
            StrSmena sml = default(StrSmena);

            sml.GenPrest = GenPrestavku(kod, pd, zam);
            sml.Kod = kod;

            // The work centre comes either from the implicit valid project of production orders or
            // from the employment relation, depending on ZDROJ_OJ.
            if (ParametryDochazky.ZDROJ_OJ == "VYR_ZAKAZKY")
            {
                sml.PracStr = ZakSpec.Vyr_zakazky.ImplicitniPlatnyProjekt(zam.Os_cislo, sml.CasOd.Date);
            }
            else
                sml.PracStr = zam.PracPom.Prac_str;

            // The default C_pole1 and C_pole2 are looked up for aod, the period start, not for the
            // day itself.
            DochazkaFunkce.Get_vychozi_c_pole1_c_pole2(zam.Os_cislo, zam.PracPom.Cislo_pom, aod, ref sml.C_pole1, ref sml.C_pole2);

            sml.CasOd = sm.Datum;
            #region pokud je konstantní výkaz, nemusí regulérně začínat 00:00
            if (sm.KalZacatek.HasValue) sml.CasOd = (DateTime)sm.KalZacatek;
            if (zpusob == "i")
            {
                // A null start counts as 0 in this test, so only an explicit -1 switches to the
                // employee's default start Zac_smeny.
                if ((sm.Zacatek ?? 0) != -1)
                {
                    short? zacatek = sm.Zacatek;
                    // A missing start is an error only when the day has planned hours; otherwise
                    // the shift starts at the day's calendar start.
                    if (zacatek == null)
                    {
                        if ((sm.Delka ?? 0) > 0)
                        {
                            throw new Exceptions.NoticeException("Musí být vyplněny začátky pracovní doby v číselníku týdenních rozvrhů nebo v individuálním kalendáři!");
                        }
                        zacatek = 0;
                    }
                    sml.CasOd = sml.CasOd.AddMinutes(zacatek.Value);
                }
                else
                    sml.CasOd = sml.CasOd.AddMinutes(zam.ParametryDochazky.Zac_smeny);
                //Pro kazdou smenu se v tomto bloku vypocita délka v minutach dle hodnot delka_sm (4h, 6h atd.)
                if (sml.CasOd.DayOfWeek == DayOfWeek.Friday && Zakaznik.IsCurrent("OBVIRO"))
                    sml.Delka = (short)((sm.Delka * _1minuta) - _1minuta);
                else
                    sml.Delka = (short)(sm.Delka * _1minuta);
                // For a zero length, a schedule breakdown supplies length and start only when
                // Datum differs from KalZacatek; with equal dates the length stays 0 and the shift
                // is still added, and with no breakdown nothing is added.
                if (sml.Delka == 0)
                {
                    if (sm?.Rozpis?.Count > 0)
                    {
                        if (sm.Datum != sm.KalZacatek)
                        {
                            sml.Delka = (short)sm.PocatekKonec.Delka.TotalMinutes;
                            sml.CasOd = sm.PocatekKonec.Interval.Start;
                        }
                    }
                    else
                        return;
                }
                // The end is the start plus the length in minutes.
                sml.CasDo = sml.CasOd.AddMinutes(sml.Delka);
            }
            #endregion
            else
            {
                #region absence dle kalendáře
                // Calendar absences have no time span: start and end coincide, and the planned
                // hours go into Doba and Delka as minutes.
                sml.CasDo = sml.CasOd;
                sml.Doba = Convert.ToInt16((sm.Delka ?? 0) * _1minuta);
                sml.Delka = (short)sml.Doba;
                #endregion
            }

            pl_smeny.Add(sml);
        }

        /// <summary>
        /// Deletes the stored records of the employment relation in aod–ado and inserts the table's
        /// rows as operation "a"; HromZprac is AutDoplneni while this runs and Nic afterwards.
        /// </summary>
        public static void Save(StrZam zam, DateTime aod, DateTime ado, TDataTable table, bool jen_a, string zdroj)
        {
            Globals.ZpracDochazky.HromZprac = DochazkaStavZpracType.AutDoplneni;
            Dch_Casy.DbDelete(0, zam.PracPom.Os_cislo, zam.PracPom.Cislo_pom, aod, ado, jenA: jen_a, vcetneW: false);
            foreach (DataRow row in table.Rows)
            {
                var z = new Dch_Casy.Str_Dch_Casy();
                z.Kod = Convert.ToInt32(row["kod"]);
                z.Operace = "a";
                z.Os_cislo = zam.Os_cislo;
                z.Cislo_pom = zam.PracPom.Cislo_pom;
                // Departure rows carry no prac_str, so their DBNull converts to an empty string.
                z.Prac_str = row["prac_str"].ToString();
                z.Cas = Convert.ToDateTime(row["cas"]);
                if (row["c_pole1"] != DBNull.Value) z.C_pole1 = Convert.ToString(row["c_pole1"]);
                if (row["c_pole2"] != DBNull.Value) z.C_pole2 = Convert.ToString(row["c_pole2"]);

                // Hours and minutes merge into minutes and pass on as decimal hours, so 5 h 30 min
                // gives 330 and then 5.5; rows with neither column get no Doba.
                int? doba_min = null;
                if (row["doba_hod"] != DBNull.Value) doba_min = Convert.ToInt32(row["doba_hod"]) * 60;
                if (row["doba_min"] != DBNull.Value)
                {
                    if (doba_min == null) doba_min = 0;
                    doba_min += Convert.ToInt32(row["doba_min"]);
                }
                if (doba_min != null) z.Doba = F_DateTime.DobaDecNaDobaString((decimal)doba_min / 60);

                Dch_Casy.DbInsert(z, aplikujZmenuVcase: false);
            }
            // Inserts run with aplikujZmenuVcase false, so the change is applied here once, from
            // aod onward.
            Dch_Casy.ZmenaVCase(zam.Os_cislo, zam.PracPom.Cislo_pom, aod, false);
            Globals.ZpracDochazky.HromZprac = DochazkaStavZpracType.Nic;
        }
    }
}
