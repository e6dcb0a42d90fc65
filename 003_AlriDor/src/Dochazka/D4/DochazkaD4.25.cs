/*
 * Checks requested leave and benefit time off against the employee's remaining balances, totals
 * the time entered under watched codes, and reads yearly and per-period overtime and difference
 * totals from dch_zpracovani. Time totals come from DataPrimarni intervals matched on KodStart,
 * with day fractions taken from the shift fund of the matching day in DataPoDnech.
 * SumaProSledovaneKody builds the per-code sums that the two validation methods take as input. The
 * database totals are filtered by OsCislo and CisloPom. The static request methods find the
 * attendance request for a month and turn its workflow settings into the flags of a
 * SchvalovaniDochd4.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using AlriDor.Pozadavky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System.Data.Common;
using AlriDor.Extensions;
using System.Timers;
using Itenso.TimePeriod;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {
        /// <summary>
        /// Walks the sums and checks only codes that have a DchKody entry with Ident 521 and were
        /// entered in DataPrimarni. It returns at the first code whose entered time exceeds the
        /// remaining balance. If no code runs short, the returned object has no ErrorMessage set.
        /// </summary>
        private ValidaceD4 ValidaceDovolene(List<SumaProKodD4> sumy)
        {
            ValidaceD4 validace = new();
            foreach (SumaProKodD4 sk in sumy)
            {
                if (DchKody.FindIndex(aa => aa.Vyr_kod == sk.Kod && aa.Ident == 521) > -1)
                {
                    if (KodJeZadan(sk.Kod))
                    {
                        DateTime datOd = ViceIco.ObdobiPodniku(Zamestnanec.IdPodniku, 0);
                        // Starts the balance from the earlier of the first day of the _od month
                        // and the company period. For example, _od of 15 March with a period of 1
                        // February gives 1 February. A period that falls in the previous year
                        // fails the year check below, and _od is used instead.
                        DateTime datDovolZust = DateTimeExtensions.PrvniDen(_od) > datOd ? datOd : DateTimeExtensions.PrvniDen(_od);
                        if (datDovolZust.Year != _od.Year)
                        {
                            datDovolZust = _od;
                        }

                        DateTime datPom = default;
                        StrDovolena strDovolena = default;
                        decimal pom1 = 0;
                        decimal pom2 = 0;
                        decimal nrDovUlohyH = 0;
                        decimal pom4 = 0;
                        decimal pom5 = 0;
                        decimal pom6 = 0;
                        decimal pom7 = 0;
                        decimal pom8 = 0;
                        // Of all the ref outputs, only nrDovUlohyH, the remaining balance in
                        // hours, is used after this call.
                        Pozadavekdovol.DovolenaZustatek(0, OsCislo, CisloPom, datDovolZust, ref pom1, ref pom2, ref nrDovUlohyH, ref pom4, ref datPom, ref strDovolena, ref pom5, ref pom6, ref pom7, ref pom8, "pozadavek");

                        // Time already entered in the summary under 521 for _od.._do is added back
                        // to the balance, so that it is not subtracted twice when compared with
                        // the sum.
                        decimal dobaZvysena = Personal.BenefitniVolno.GetDobaZadanaVSumaci(OsCislo, CisloPom, (short)521, "h", _od, _do);
                        nrDovUlohyH += dobaZvysena;
                        TimeSpan suma525_526 = TimeSpan.FromHours((double)nrDovUlohyH);
                        if (suma525_526 < sk.Doba)
                        {
                            // The shortfall is passed to GetCas in minutes. For example, a balance
                            // of 8 h plus 2 h added back is 10 h, and a requested 12 h gives 120.
                            validace.ErrorMessage = sk.Zkratka + ": pokračováním by došlo k přečerpání o: " + Cas_na_min.GetCas((int)(sk.Doba.TotalMinutes - suma525_526.TotalMinutes)) + " hod";
                            return validace;
                        }
                    }
                }
            }
            return validace;
        }

        /// <summary>
        /// Checks only sums for codes 525 and 527 against the benefit balances loaded for Obdobi.
        /// Code 527 is compared in days and code 525 in hours. It returns at the first shortfall,
        /// or returns an object with no ErrorMessage.
        /// </summary>
        private ValidaceD4 ValidaceBenefitnichVolen(List<SumaProKodD4> sumy)
        {
            ValidaceD4 validace = new();
            Personal.BenefitniVolno benefituni_volno = new(OsCislo, CisloPom, Obdobi);
            List<Personal.StrBenefitniVolno> benefitni_volna = benefituni_volno.BenefitniVolnaInfo(true);
            foreach (SumaProKodD4 sp in sumy.Where(aa => aa.Kod == 525 || aa.Kod == 527))
            {
                // Sums are keyed by the MzdKod1 value, while entries in DataPrimarni carry
                // Vyr_kod. The check therefore collects every Vyr_kod that maps to this sum code
                // and tests whether any of them was entered.
                List<int> kody_hodin_denni_plan = DchKody.Where(aa => aa.MzdKod1 == sp.Kod).Select(aa => aa.Vyr_kod).ToList();
                if (AnyKodJeZadan(kody_hodin_denni_plan))
                {
                    // A code with no matching benefit record is skipped, so it is never reported
                    // as overdrawn.
                    int index_redukovany = benefitni_volna.FindIndex(aa => aa.Kod == sp.Kod);
                    if (index_redukovany > -1)
                    {
                        Personal.StrBenefitniVolno volno = benefitni_volna[index_redukovany];
                        if (sp.Kod == 527)
                        {
                            decimal nr_prehled = volno.Pozadavky_Zustatek;
                            decimal nr_dny = Personal.BenefitniVolno.GetDobaZadanaVSumaci(OsCislo, CisloPom, 527, "d", _od, _do);
                            // Days already entered in the summary are added back to the request
                            // balance before the comparison with sp.Dny.
                            nr_prehled += nr_dny;
                            if (nr_prehled < sp.Dny)
                            {
                                validace.ErrorMessage = string.Format("{0}: pokračováním by došlo k přečerpání o: {1} dnů", sp.Zkratka, sp.Dny - nr_prehled);
                                return validace;
                            }
                        }
                        else if (sp.Kod == 525)
                        {
                            // Code 525 is handled like 527, but in hours converted to a TimeSpan,
                            // and the shortfall is reported in minutes through GetCas.
                            TimeSpan hod_prehled = TimeSpan.FromHours((double)volno.Pozadavky_Zustatek);
                            decimal nr_hodiny = Personal.BenefitniVolno.GetDobaZadanaVSumaci(OsCislo, CisloPom, 525, "h", _od, _do);
                            hod_prehled = hod_prehled.Add(TimeSpan.FromHours((double)nr_hodiny));
                            if (hod_prehled < sp.Doba)
                            {
                                validace.ErrorMessage = sp.Zkratka + ": pokračováním by došlo k přečerpání o: " + Cas_na_min.GetCas((int)(sp.Doba.TotalMinutes - hod_prehled.TotalMinutes)) + " hodin";
                                return validace;
                            }
                        }
                    }
                }
            }
            return validace;
        }

        /// <summary>
        /// True when at least one DataPrimarni interval starts with the given code.
        /// </summary>
        public bool KodJeZadan(int kod)
        {
            List<IntervaloveD4> zadane = DataPrimarni.Where(aa => aa.KodStart == kod).ToList();
            if (zadane == null) return false;
            return zadane.Count() > 0;
        }

        /// <summary>
        /// True when any DataPrimarni interval starts with one of the listed codes. An empty list
        /// gives false.
        /// </summary>
        public bool AnyKodJeZadan(List<int> kody)
        {
            List<IntervaloveD4> zadane = DataPrimarni.Where(aa => kody.Contains(aa.KodStart)).ToList();
            if (zadane == null) return false;
            return zadane.Count() > 0;
        }

        /// <summary>
        /// For each watched code, adds up the time and day fractions of every Vyr_kod whose MzdKod1
        /// is that code. It leaves out days already processed in payroll. Zkratka comes from the
        /// entry whose Vyr_kod equals the watched code itself, and is null when there is none.
        /// </summary>
        public List<SumaProKodD4> SumaProSledovaneKody()
        {
            List<SumaProKodD4> sumaProKody = new();
            foreach (int k in this.SledovaneKody)
            {
                List<int> kody_hodin_denni_plan = this.DchKody.Where(aa => aa.MzdKod1 == k).Select(aa => aa.Vyr_kod).ToList();
                TimeSpan doba = new();
                decimal dny = 0;
                kody_hodin_denni_plan.ForEach(aa =>
                {
                    TimeSpan rObdobi = SumaProKod(aa, out decimal suma_dny, false);
                    doba += rObdobi;
                    dny += suma_dny;
                });
                sumaProKody.Add(new SumaProKodD4()
                {
                    Kod = k,
                    Doba = doba,
                    Dny = dny,
                    Zkratka = DchKody.FirstOrDefault(aa => aa.Vyr_kod == k)?.Zkratka,
                });
            }
            return sumaProKody;
        }

        /// <summary>
        /// Sums the break-free duration of the intervals started with code k. When
        /// zapocitat_jiz_prenesene is false, a day counts only if the code's MzdKod1 is positive
        /// and payroll has not yet processed that day for it. With MzdKod1 of 0, nothing is
        /// counted. Intervals with zero or negative duration are skipped.
        /// </summary>
        public TimeSpan SumaProKod(int k, out decimal dny, bool zapocitat_jiz_prenesene)
        {
            int id_dmz = 0;
            if (!zapocitat_jiz_prenesene)
            {
                id_dmz = DchKody.FirstOrDefault(aa => aa.Vyr_kod == k)?.MzdKod1 ?? 0;
            }
            dny = 0;
            TimeSpan dochazka = TimeSpan.Zero;
            foreach (IntervaloveD4 inter in this.DataPrimarni.Where(aa => aa.KodStart == k).ToList())
            {
                TimeSpan doba = inter.DobaBezPrestavek;
                if (doba.TotalMinutes > 0)
                {
                    // DenPrislSmeny.Value throws if an interval has no shift day, so counted
                    // intervals must have one.
                    if ((id_dmz > 0 && !workfl_absence.JeZpracovanoVeMzdach(OsCislo, CisloPom, inter.DenPrislSmeny.Value, id_dmz.ToString())) || zapocitat_jiz_prenesene)
                    {
                        dochazka += doba;
                        TimeSpan fond_ts = this.DataPoDnech.Dny.FirstOrDefault(aa => aa.DatDen == inter.DenPrislSmeny.Value.Date && inter.DenPrislSmeny.Value.Date == aa.DatDen.Date)?.FondTS ?? new TimeSpan();
                        if (fond_ts.TotalMinutes > 0)
                        {
                            // The day fraction is the interval's share of that day's fund. For
                            // example, 240 minutes on a day with a 480-minute fund adds 0.5. A day
                            // that is missing or has a zero fund adds time but no days.
                            dny = dny + (decimal)(doba.TotalMinutes / fond_ts.TotalMinutes);
                        }
                    }
                }
            }
            return dochazka;
        }

        /// <summary>
        /// Součet hodin, které byly ale od začátku roku. V ních jsou tedy i hodiny z přenesených minulých let
        /// </summary>
        public int SumaHodinProPrescasKObdobi(DateTime obdobi)
        {
            // The range runs from 1 January of the year up to the first day of the period's month.
            // Both ends are inclusive in the between filter.
            DateTime dat_od = obdobi.PrvniDenRoku();
            DateTime dat_do = obdobi.PrvniDen();
            return SumaHodinProPrescas(dat_od, dat_do);
        }

        /// <summary>
        /// Součet rozdílu hodin mínus součet hodin nad plný fond. To má být prostý součet, co je v dch_zpracovani
        /// </summary>
        public int SumaHodinProPrescas(DateTime dat_od, DateTime dat_do)
        {
            // A reversed range returns 0 without querying.
            if (dat_od > dat_do) { return 0; }
            string sql;
            sql = "select sum(rozdil) - sum(nad_plny_fond) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";
            ParametryPrikazu param = new()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("datum_od",dat_od),
                new VelmeZoDatum("datum_do",dat_do),
            };
            int vysledek = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param);
            return vysledek;
        }

        /// <summary>
        /// The database part ends one month before dat_do. For dat_od 1 January and dat_do 1 May,
        /// it sums January through April. When dat_do is in the same month as DatDo, the live
        /// FondNadUvazekDoPlnehoZakonnehoFondu is added in minutes in place of that month's stored
        /// row.
        /// </summary>
        public int SumaHodinNadFond(DateTime dat_od, DateTime dat_do)
        {
            // This guard tests the unshifted dat_do. When dat_od equals dat_do, the shifted bound
            // lies before dat_od and the query matches no rows.
            if (dat_od > dat_do) { return 0; }
            DateTime do_response = dat_do.AddMonths(-1);
            string sql = "select sum(nad_plny_fond) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";
            ParametryPrikazu param = new()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("datum_od",dat_od),
                new VelmeZoDatum("datum_do",do_response),
            };
            int vysledek = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param);
            if (dat_do.PrvniDen() == DatDo.PrvniDen())
            {
                vysledek += (int)this.FondNadUvazekDoPlnehoZakonnehoFondu.TotalMinutes;
            }
            return vysledek;
        }

        /// <summary>
        /// Reads the stored yearly overtime for exactly one period row. The parameters are typed
        /// explicitly, Decimal for the personal number and Int16 for the employment number.
        /// </summary>
        public int RocniPrescas(DateTime aDatum)
        {
            const string sql = @"
                SELECT pr_suma_rok
                FROM dch_zpracovani
                WHERE os_cislo = @osCislo
                    AND cislo_pom = @cislo_pom
                    AND obdobi = @datum";
            ParametryPrikazu param = new();
            SqlPrikaz.AddInParametr(param, "osCislo", DbType.Decimal, OsCislo);
            SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int16, CisloPom);
            SqlPrikaz.AddInParametr(param, "datum", DbType.DateTime, aDatum);
            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param);
        }

        /// <summary>
        /// Same lookup as RocniPrescas, but for the column that holds yearly ordered overtime.
        /// </summary>
        public int RocniNariznyPrescas(DateTime aDatum)
        {
            const string sql = @"
                SELECT nar_pr_sumrok
                FROM dch_zpracovani
                WHERE os_cislo = @osCislo
                    AND cislo_pom = @cislo_pom
                    AND obdobi = @datum";
            ParametryPrikazu param = new();
            SqlPrikaz.AddInParametr(param, "osCislo", DbType.Decimal, OsCislo);
            SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int16, CisloPom);
            SqlPrikaz.AddInParametr(param, "datum", DbType.DateTime, aDatum);
            return SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param);
        }

        /// <summary>
        /// Součet přesčasů, které byly zaplaceny, plus aktuální poslední přesčas, plus nařízený přesčas
        /// </summary>
        public int SumaPrescasu(DateTime dat_od, DateTime dat_do)
        {
            // A reversed range returns 0 without querying.
            if (dat_od > dat_do) { return 0; }
            string sql = "select sum(pr_proplaceno) + sum(npr_akt) + sum(nariz_prescas) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";
            ParametryPrikazu param = new()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("datum_od",dat_od),
                new VelmeZoDatum("datum_do",dat_do),
            };
            int vysledek = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param);
            return vysledek;
        }

        /// <summary>
        /// Součet přesčasů, které byly zaplaceny, plus aktuální poslední přesčas, plus nařízený přesčas, od začátku roku do období
        /// </summary>
        public int SumaPrescasuKObdobi(DateTime obdobi)
        {
            DateTime dat_od = obdobi.PrvniDenRoku();
            DateTime dat_do = obdobi.PrvniDen();
            return SumaPrescasu(dat_od, dat_do);
        }

        /// <summary>
        /// Adds up rozdil from 1 January of the period's year through the first day of its month,
        /// inclusive.
        /// </summary>
        public int SumaRozdiluKObdobi(DateTime obdobi)
        {
            DateTime dat_od = obdobi.PrvniDenRoku();
            DateTime dat_do = obdobi.PrvniDen();
            return SumaRozdilu(dat_od, dat_do);
        }
        /// <summary>
        /// Součet rozdilu, až do aktuálního měsíce. Musí být v dochazkovém systému.
        /// </summary>
        private int SumaRozdilu(DateTime dat_od, DateTime dat_do)
        {
            if (dat_od > dat_do) { return 0; }
            string sql = "select sum(rozdil) from dch_zpracovani " +
                " where os_cislo=@os_cislo " +
                " and cislo_pom=@cislo_pom " +
                " and obdobi between @datum_od and @datum_do ";
            ParametryPrikazu param = new()
            {
                new VelmeZoOsCislo(OsCislo),
                new VelmeZoCisloPom(CisloPom),
                new VelmeZoDatum("datum_od",dat_od),
                new VelmeZoDatum("datum_do",dat_do),
            };
            int vysledek = SqlPrikaz.ExecuteScalar<int>(sql, 0, ref param);
            return vysledek;
        }

        /// <summary>
        /// Collects, across all days, the passes that have a non-empty note. The code name and
        /// abbreviation are looked up in DchKody by the pass code and are null when no entry
        /// matches. Cas.Value requires every noted pass to have a time.
        /// </summary>
        public List<PruchodSPoznamkou> PruchodySPoznamkou()
        {
            List<PruchodSPoznamkou> pruchody = new();
            foreach (DenD4 den in this.DataPoDnech.Dny)
            {
                pruchody.AddRange(den.Pruchody.Where(aa => !string.IsNullOrEmpty(aa.Poznamka)).Select(aa => new PruchodSPoznamkou()
                {
                    Cas = aa.Cas.Value,
                    Kod = aa.Kod,
                    NazevKodu = DchKody.FirstOrDefault(bb => bb.Vyr_kod == aa.Kod)?.Nazev,
                    Zkratka = DchKody.FirstOrDefault(bb => bb.Vyr_kod == aa.Kod)?.Zkratka,
                    Poznamka = aa.Poznamka
                }));
            }
            return pruchody;
        }

        /// <summary>
        /// Returns (null, empty string) when no attendance request exists for the first day of the
        /// given month. Otherwise it returns the request id and its state string. An invalid month
        /// makes the DateTime constructor throw.
        /// </summary>
        public static (int? IdPoz, string Stav) AktStavNacist(decimal os_cislo, short cislo_pom, int rok, int mes)
        {
            (int? IdPoz, string Stav) aktStav = new(null, string.Empty);
            string aktStav_str = string.Empty;
            int id_poz = 0;
            if (Pozadavek.Exists(os_cislo, cislo_pom, "dochazka", new DateTime(rok, mes, 1), ref aktStav_str, ref id_poz))
            {
                aktStav = new(id_poz, aktStav_str);
            }

            return aktStav;
        }

        /// <summary>
        /// Builds the approval view state for one month. When there is no request, or its id is not
        /// positive, the form and notes stay editable and no states or workflow flags are filled
        /// in.
        /// </summary>
        public static SchvalovaniDochd4 GetPozadavekDochazka(decimal os_cislo, short cislo_pom, int rok, int mes)
        {
            SchvalovaniDochd4 schvalovani = new();
            schvalovani.EditForm = true;
            schvalovani.PoznamkyEditable = true;
            // This is assigned to a static member, so every SchvalovaniDochd4 shares the value
            // read here.
            SchvalovaniDochd4.StavyDochPovolPozadavkyProPrepocet = Parametry.ParametrCti("StavyDochPovolPrepocet");
            (int? IdPoz, string Stav) aktStav = AktStavNacist(os_cislo, cislo_pom, rok, mes);
            if (aktStav.IdPoz != null && aktStav.IdPoz > 0)
            {
                int idPoz = (int)aktStav.IdPoz;

                DataTable workTable_stavy = WorkflowProces.StavyPozadavkuProTyp(idPoz, "dochazka", false);
                foreach (DataRow r in workTable_stavy.Rows)
                {
                    // Each row of the request's states becomes a trimmed (stav, popis) pair.
                    schvalovani.Stavy.Add(new Tuple<string, string>(r["stav"].SafeString().SafeTrim(), r["popis"].SafeString().SafeTrim()));
                }
                Str_workfl_proc str_pozadavky = workfl_proc.NaplnStrukturuPodleIdPoz(idPoz, false);
                schvalovani.AktStav = aktStav.Stav;
                schvalovani.AktStavText = WorkflowProces.GetStavText(idPoz, str_pozadavky.stav, str_pozadavky.faze);
                schvalovani.IdPoz = idPoz;
                schvalovani.OsCislo = os_cislo;
                schvalovani.CisloPom = cislo_pom;
                WorkflowMaster wf = new(idPoz, "dochazka", null);
                // The form's editability comes from the workflow, and the stravne/pelberex field
                // follows the same flag set on the next lines.
                schvalovani.EditForm = EditablePodleWF(wf, idPoz, out bool riziko_visible, out bool riziko_editable);
                string panelzmenastavu_str = wf.Get_UN(string.Empty, "PanelZmenaStavu", "Visible");
                // Workflow values count as true only when they equal the literal "true". Notes
                // editability goes through ToBool instead.
                schvalovani.PanelZmenaStavu = panelzmenastavu_str == "true";
                schvalovani.RizikoPorizovani_Editable = riziko_editable;
                schvalovani.StravnePelberex_Editable = schvalovani.EditForm;

                schvalovani.PrilohyUI = new PrilohyUID4();
                schvalovani.PrilohyUI.Visible = wf.Get_UN(string.Empty, "Přílohy", "Visible") == "true";
                schvalovani.PrilohyUI.Mode = wf.Get_UN(string.Empty, "Přílohy", "Mode");
                schvalovani.PoznamkyEditable = wf.Get_UN(string.Empty, "poznamky_editable", "Enabled").ToBool();
            }
            return schvalovani;
        }

        /// <summary>
        /// Loads the approval state for the month of DatOd into Schvalovani.
        /// </summary>
        public void GetPozadavekDochazka()
        {
            this.Schvalovani = GetPozadavekDochazka(this.OsCislo, this.CisloPom, this.DatOd.Year, this.DatOd.Month);
        }

        /// <summary>
        /// Creates the workflow for id_poz when none is passed. The form is editable when
        /// form_editable is "true" or empty, so an unset value allows editing. The R3 risk flags
        /// are true only for the literal "true".
        /// </summary>
        public static bool EditablePodleWF(WorkflowMaster wf, int id_poz, out bool riziko_visible, out bool riziko_editable)
        {
            if (wf == null) {wf = new(id_poz, "dochazka", null); }
            string form_editable = wf.Get_UN(string.Empty, "form_editable", "Enabled");

            var riziko_visible_str = wf.Get_UN(string.Empty, "Riziko R3", "Visible");
            riziko_visible = riziko_visible_str == "true";
            var riziko_editable_str = wf.Get_UN(string.Empty, "Riziko R3", "Enabled");
            riziko_editable = riziko_editable_str == "true";

            return form_editable == "true" || form_editable == "";
        }
    }
}
