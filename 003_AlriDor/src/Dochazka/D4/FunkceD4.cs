/*
 * Static helpers for the D4 attendance processing. They merge time intervals, and they generate
 * home-office arrival and departure pairs into dch_casy, month by month, from an employee's
 * home-office calendar. They fill in yearly overtime sums, recalculate monthly results per
 * employee, and refresh absences in the net report. Several methods pick between a table and a
 * view name depending on whether rows exist in the matching "_z" table. Most methods work straight
 * against the database through SqlPrikaz and read their settings through Parametry.ParametrCti, so
 * the only state they share is what they read from and write to the database.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Itenso.TimePeriod;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// Stateless container of static functions; every call reads its configuration and data afresh
    /// from the database, so results depend on the current contents of tables such as dch_casy,
    /// prac_pom and dch_zpracovani.
    /// </summary>
    public class FunkceD4
    {
        #region konsolidace jednotlivych pruchodu
        /// <summary>
        /// Merges the intervals of the input into a list of non-overlapping intervals using
        /// TimePeriodCombiner; for example 08:00–10:00 and 09:30–12:00 become one 08:00–12:00. Only
        /// the Interval of each input item is used, and each result item is new with only Interval
        /// set. A null input returns an empty list.
        /// </summary>
        public static List<IntervalSPrirazenim> KonsolidacePruchodu(List<IntervaloveD4> rawd)
        {
            List<IntervalSPrirazenim> ret = new List<IntervalSPrirazenim>();
            if (rawd == null) { return ret; }

            var timeRange = new Itenso.TimePeriod.TimePeriodCollection();

            timeRange.AddAll(rawd.Select(aa => aa.Interval));
            // Each combined period becomes one IntervalSPrirazenim, in the order the combiner
            // yields them.
            foreach (TimeRange X in new TimePeriodCombiner<TimeRange>().CombinePeriods(timeRange))
            {
                ret.Add(new IntervalSPrirazenim() { Interval = X });
            }

            return ret;
        }

        #endregion

        #region generovani HomeOffice

        /// <summary>
        /// Regenerates the home-office passes of one employment for each month start in all_obdobi.
        /// Months blocked by the state of an attendance request are skipped, and each month is
        /// clipped to the employment dates. Earlier generated ("gho") rows are deleted, then an
        /// arrival and a departure are inserted for every qualifying working day of the employee's
        /// home-office calendar, and the summary tables of touched months are saved.
        /// id_prave_stornovaneho_poz excludes that request from the absence-request check, so a
        /// request being cancelled no longer blocks its days.
        /// </summary>
        public static void GenerujHomeOffice(Funkce.OSC_POMER osc_pomer, DateTime adOd, DateTime adDo, AbsenceSettingD4 absenceSett
                                             , List<DateTime> all_obdobi, int? id_prave_stornovaneho_poz = null)
        {
            DochazkaFunkce mDochazkaFunkce = new DochazkaFunkce();
            // Comma-separated list of request states under which generation is still allowed;
            // consumed by _zakazany_stav.
            var povolene_stavy = Parametry.ParametrCti("StavyDochGenHO");
            var obdobiOdInserted = new List<DateTime>();
            var povolena_obdobi = new List<DateTime>();
            // A month stays allowed when no attendance request exists for it, or when the
            // request's state is empty or listed in povolene_stavy.
            all_obdobi.ForEach(aa =>
            {
                string lsStav = string.Empty;
                int lpid_poz = 0;
                int lpcislo_dil = 0;
                if (Pozadavek.Exists(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, "dochazka", aa, ref lsStav, ref lpid_poz, ref lpcislo_dil))
                {
                    if (!_zakazany_stav(lpid_poz, lsStav, povolene_stavy))
                    {
                        povolena_obdobi.Add(aa);
                    }
                }
                else
                {
                    povolena_obdobi.Add(aa);
                }
            });
            StrZam mStrZam = new StrZam();
            // Home-office code, its break code and the departure code; the arrival uses kod_ho and
            // the departure uses ld_kod_odchod, and both codes appear in the delete below.
            int kod_ho = CisDchKody.GetKodHomeOffice();
            var kod_prestavka = CisDchKody.GetPrestavka(kod_ho);
            int ld_kod_odchod = CisDchKody.GetKodOdchodu();

            // Used only for JeSvatekVcetneVikendoveho, which skips holidays that fall on weekends
            // too.
            PlanovaciKalendar kalendar = new PlanovaciKalendar(adOd);
            // Per-month cache of the "closed for requests" check, keyed by employee, employment
            // and month start; Item4 is true when the month is closed, so later days of the same
            // month skip the database lookup.
            var mExistsPoz = new List<Tuple<decimal, short, DateTime, bool>>();//osc, pom, den, uzavrena

            for (int no = 0; no < povolena_obdobi.Count; no++)
            {
                var io_od = povolena_obdobi[no];
                // io_od..io_do covers the whole month before clipping, e.g. 1.3.–31.3.
                var io_do = povolena_obdobi[no].PosledniDen();
                // Months lying wholly before the start or after the end of the employment produce
                // nothing.
                if ((osc_pomer.DatumUkonc != null && osc_pomer.DatumUkonc < io_od) || osc_pomer.DatumNastupu > io_do)
                {
                    continue;
                }
                // Clip to the employment start; e.g. start 15.3. in March makes io_od 15.3., so
                // the delete and the calendar below only touch days from that date.
                if (osc_pomer.DatumNastupu > io_od && osc_pomer.DatumNastupu <= io_do)
                {
                    io_od = osc_pomer.DatumNastupu;
                }
                // Clip to the employment end in the same way; a null end date leaves io_do at the
                // month end.
                if (osc_pomer.DatumUkonc != null && osc_pomer.DatumUkonc > io_od && osc_pomer.DatumUkonc <= io_do)
                {
                    io_do = osc_pomer.DatumUkonc.Value;
                }
                //smaze se GHO
                string where = string.Format("delete from dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @od and @do and kod in({0}, {1}) and c_pole1='gho' and (status is null or status<>'D')"
                                             , kod_ho, ld_kod_odchod);
                // The delete removes only rows with the home-office or departure code, marker
                // c_pole1='gho' and a status other than 'D'. This removal makes a rerun replace
                // rather than duplicate the generated pairs, while rows with status 'D' survive
                // and later block the day through HOZneplatneneExists.
                var pr = new ParametryPrikazu()
                {
                    new VelmeZoOsCislo(osc_pomer.Os_cislo),
                    new VelmeZoCisloPom(osc_pomer.Cislo_pom),
                    new VelmeZo("od", DbType.String, io_od.DateTimeToString15()),
                    new VelmeZo("do", DbType.String, io_do.PosledniMinuta().DateTimeToString15())
                };
                // The upper bound is the last minute of io_do so that a departure late on the
                // final day is also removed.
                SqlPrikaz.ExecuteNonQuery(where, true, pr);

                // Reads the home-office calendar type, its schedule and the contract loads; if
                // prac_pom has no row, nothing is generated or saved for this month.
                var cmd = "select homeof_typ_kal, homeof_smena, zak_uvazek, hod_uvazek from prac_pom where os_cislo=@os_cislo and cislo_pom=@cislo_pom ";
                pr = new ParametryPrikazu()
                {
                    new VelmeZoOsCislo(osc_pomer.Os_cislo),
                    new VelmeZoCisloPom(osc_pomer.Cislo_pom)
                };
                using (var dr = SqlPrikaz.ExecuteReader(cmd, pr))
                {
                    if (dr.Read())
                    {
                        var prac_pom_homeof_typ_kal = GetNullOrData.GetInt16(dr, 0);
                        var prac_pom_homeof_smena = GetNullOrData.GetInt16(dr, 1);
                        decimal zak_uvazek = GetNullOrData.GetDecimal(dr, 2, 0);
                        decimal hod_uvazek = GetNullOrData.GetDecimal(dr, 3, 0);
                        // Month starts that received inserts in this iteration; only these get
                        // their summary tables saved below.
                        var obdobiOdCi = new List<DateTime>();
                        // Without a home-office calendar type no days are generated for the
                        // employee.
                        if (prac_pom_homeof_typ_kal != null)
                        {
                            // A calendar type without a schedule number is a configuration error
                            // and aborts the whole call.
                            if (prac_pom_homeof_smena == null)
                            {
                                throw new Exception(string.Format("zaměstnanci {0} je zadán kalendář pro HO, ale není vyplněna položka 'Rozvrh' ", osc_pomer));
                            }
                            string chybnyRozvrh = string.Empty; ;
                            string typ = string.Empty;
                            // Only calendar types 5 and 7 are validated. Each query returns the
                            // name of the schedule when some day has positive hours but an empty
                            // start time; other types skip validation.
                            switch (prac_pom_homeof_typ_kal)
                            {
                                case 5: typ = "týdenní";
                                    chybnyRozvrh = SqlPrikaz.ExecuteScalar<string>("SELECT naz_roz "
                                        + " FROM tyd_rozvrhy "
                                        + "  where cis_roz=" + SqlPrikaz.ValueToString(prac_pom_homeof_smena)
                                        + "  and (    (po_hod > 0 and (po_zac is null or RTRIM(po_zac)=''))"
                                          + "   or(ut_hod > 0 and (ut_zac is null or RTRIM(ut_zac)=''))"
                                          + "   or(st_hod > 0 and (st_zac is null  or RTRIM(st_zac)=''))"
                                          + "   or(ct_hod > 0 and (ct_zac is null  or RTRIM(ct_zac)=''))"
                                          + "   or(pa_hod > 0 and (pa_zac is null  or RTRIM(pa_zac)=''))"
                                          + "   or(so_hod > 0 and (so_zac is null  or RTRIM(so_zac)=''))"
                                          + "   or(ne_hod > 0 and (ne_zac is null  or RTRIM(ne_zac)=''))"
                                          + "       )"
                                        , string.Empty); break;
                                case 7: typ = "cyklický";
                                    chybnyRozvrh = SqlPrikaz.ExecuteScalar<string>("select naz_roz from cykl_rozvrhy R, dny_cyklu D " +
                                      " where R.cyklus = D.cyklus " +
                                      " and R.cis_roz = " + SqlPrikaz.ValueToString(prac_pom_homeof_smena) + " and D.hodiny > 0 " +
                                      "and(D.zac is null or RTRIM(D.zac) = '') "
                                      , string.Empty); break;
                            }

                            // A schedule day without a start time would leave no shift start to
                            // generate from, so the call stops with the schedule name in the
                            // message.
                            if (!string.IsNullOrEmpty(chybnyRozvrh))
                            {
                                throw new Exception(string.Format("zaměstnanec {0} má zadán kalendář pro HO typu {1} s názvem {2}, ale v tomto kalendáři chybí u některého dne počátek směny", osc_pomer, typ, chybnyRozvrh));
                            }

                            // Days of the home-office calendar for the clipped range; only
                            // non-holiday days with positive length are processed.
                            var rozvrh = PracdnySvatky.Get(io_od, io_do, prac_pom_homeof_typ_kal, prac_pom_homeof_smena, zak_uvazek, hod_uvazek);
                            foreach (var row in rozvrh.Ddny.Where(aa => !aa.Svatek && aa.Delka > 0))
                            {
                                // A second holiday check against the planning calendar also
                                // catches holidays falling on weekends.
                                if (kalendar.JeSvatekVcetneVikendoveho(row.Datum))
                                {
                                    continue;
                                }
                                // Counts non-archived workflow absence requests covering the day,
                                // ignoring cancelled ones (storno=1); any hit skips the day.
                                string cmd_hl = "select count(*) from workfl_absence where os_cislo=@os_cislo and cislo_pom=@cislo_pom and dat_od<=@datum and dat_do>=@datum and (archiv is null OR archiv<>'a') "
                                  + " and id_poz not in (select id_poz from workfl_hl H where H.storno=1)";
                                // The request being cancelled right now is excluded, otherwise it
                                // would still block its own days.
                                if (id_prave_stornovaneho_poz != null)
                                {
                                    cmd_hl += string.Format(" and id_poz<>{0}", id_prave_stornovaneho_poz);
                                }
                                pr = new ParametryPrikazu()
                                {
                                    new VelmeZoOsCislo(osc_pomer.Os_cislo),
                                    new VelmeZoCisloPom(osc_pomer.Cislo_pom),
                                    new VelmeZoDatum(row.Datum)
                                };
                                if (SqlPrikaz.ExecuteScalar<int>(cmd_hl, 0, ref pr) > 0) { continue; }

                                // A recorded absence with one of the configured codes for this
                                // employment on that day also skips it.
                                if (absence.GetAbsence(new List<decimal> { osc_pomer.Os_cislo }, absenceSett.KodyAbs, row.Datum.Date, row.Datum.Date, false)
                                           .Any(aa => aa.Cislo_pom == osc_pomer.Cislo_pom))
                                {
                                    continue;
                                }
                                else
                                {
                                    // The closed-month check is done once per month start and
                                    // cached in mExistsPoz; a closed month skips every remaining
                                    // day of that month.
                                    var poz_dat = row.Datum.Date.PrvniDen();
                                    var pom = mExistsPoz.FirstOrDefault(aa => aa.Item1 == osc_pomer.Os_cislo && aa.Item2 == osc_pomer.Cislo_pom
                                                                        && aa.Item3 == poz_dat);
                                    if(pom == null)
                                    {
                                        bool isUzavrenaProPozadavky =
                                                                      Pozadavekdochazka.IsUzavrenaProPozadavky(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, poz_dat);
                                        var tmp = Tuple.Create(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, poz_dat, isUzavrenaProPozadavky);
                                        mExistsPoz.Add(tmp);
                                        if(tmp.Item4)
                                        {
                                            continue;
                                        }
                                    } else if(pom.Item4)
                                    {
                                        continue;
                                    }
                                    
                                }

                                //od
                                var kalZacatek = row.KalZacatek ?? row.Datum;
                                // The work centre and the StrZam attendance parameters are taken
                                // for the month of the calendar start; mStrZam is refilled through
                                // ref on each day.
                                var strPrPom = Prac_pom.Get_prac_str(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, kalZacatek.PrvniDen());
                                mDochazkaFunkce.NaplnStrukturuStrZam(kalZacatek.PrvniDen(), osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, ref mStrZam);
                                // Start time priority: the start of PocatekKonec, then row.Zacatek
                                // as minutes after midnight (e.g. 420 gives 07:00), then the shift
                                // start from the attendance parameters when it is above -1;
                                // otherwise the value stays default(DateTime).
                                var cas_ho_od = default(DateTime);
                                if (row.PocatekKonec != null)
                                {
                                    cas_ho_od = row.PocatekKonec.Interval.Start;
                                }
                                else
                                {
                                    if (row.Zacatek == null || row.Zacatek <= 0)
                                    {
                                        if (mStrZam.ParametryDochazky?.Zac_smeny > -1)
                                        {
                                            cas_ho_od = row.Datum.AddMinutes(mStrZam.ParametryDochazky.Zac_smeny);
                                        }
                                    }
                                    else
                                    {
                                        cas_ho_od = row.Datum.AddMinutes(row.Zacatek.Value);
                                    }
                                }

                                // Nothing is generated for a day that has an invalidated
                                // home-office row or already holds any dch_casy entry.
                                if (!HOZneplatneneExists(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, cas_ho_od.Date)
                                    && !Dch_Casy.ExistsAny(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, cas_ho_od.Date))
                                {
                                    // Arrival record; the "gho" marker is what the delete at the
                                    // start of the month and HOZneplatneneExists look for.
                                    var cas_ho = new Dch_Casy.Str_Dch_Casy()
                                    {
                                        Os_cislo = osc_pomer.Os_cislo,
                                        Cislo_pom = osc_pomer.Cislo_pom.Value,
                                        Kod = kod_ho,
                                        Prac_str = strPrPom,
                                        Cas = cas_ho_od,
                                        C_pole1 = "gho",
                                        Operace = "r"
                                    };

                                    // PruchodUpravaD4 adjusts the record, and its result replaces
                                    // the one built above.
                                    cas_ho = new PruchodUpravaD4(cas_ho).Uprava();

                                    List<Dch_Casy.Str_Dch_Casy> insert = new List<Dch_Casy.Str_Dch_Casy>();
                                    insert.Add(cas_ho);
                                    // The arrival's month is recorded for the summary
                                    // recalculation at this point, before the open-interval check
                                    // decides whether anything is inserted.
                                    if (!obdobiOdCi.Contains(cas_ho.Cas.PrvniDen()))
                                    {
                                        obdobiOdCi.Add(cas_ho.Cas.PrvniDen());
                                    }

                                    // Departure before breaks: start plus the day length in hours,
                                    // e.g. 07:00 + 8 h = 15:00.
                                    var cas_ho_do = cas_ho_od.AddHours((double)row.Delka.Value);

                                    //vkladam 1. prestavku
                                    var inter = mStrZam.ParametryDochazky.Prestavka.Interval1 > 0 ? mStrZam.ParametryDochazky.Prestavka.Interval1 : mStrZam.ParametryDochazky.Prestavka.Interval;
                                    var dur = mStrZam.ParametryDochazky.Prestavka.Delka1 > 0 ? mStrZam.ParametryDochazky.Prestavka.Delka1 : mStrZam.ParametryDochazky.Prestavka.Delka;
                                    // Interval1/Delka1 take precedence over Interval/Delka when
                                    // positive. The break duration is added whenever the break
                                    // interval is shorter than the shift, because both branches
                                    // then add dur. Example: 8 h shift, interval 360 min, break 30
                                    // min gives 07:00–15:30; with an interval of 480 min or more
                                    // no break is added.
                                    if (inter > 0 && dur > 0)
                                    {
                                        if (TimeSpan.FromMinutes(inter + dur) < TimeSpan.FromHours((double)row.Delka.Value))
                                        {
                                            cas_ho_do = cas_ho_do.AddMinutes(dur);
                                        }
                                        else if (TimeSpan.FromMinutes(inter) < TimeSpan.FromHours((double)row.Delka.Value))
                                        {
                                            if (TimeSpan.FromMinutes(inter + dur) >= TimeSpan.FromHours((double)row.Delka.Value))
                                            {
                                                cas_ho_do = cas_ho_do.AddMinutes(dur);
                                            }
                                        }
                                    }

                                    // The same record is turned into the departure: its code
                                    // becomes the departure code and its time the computed end,
                                    // then it is adjusted again.
                                    cas_ho.Kod = ld_kod_odchod;
                                    cas_ho.Cas = cas_ho_do;
                                    cas_ho = new PruchodUpravaD4(cas_ho).Uprava();
                                    insert.Add(cas_ho);

                                    //pokud existuji v napl. importech nebo v pozadavcich odchody atd ktere jsou pokryte importem, tak HO neprovadet
                                    if (!Dch_Casy.OtevrenyIntervalAbsSluzCestyExist(cas_ho.Os_cislo, cas_ho.Cislo_pom, cas_ho.Cas))
                                    {
                                        insert.ForEach(ss => Dch_Casy.DbInsert(ss, true, false));
                                        if (!obdobiOdCi.Contains(cas_ho.Cas.PrvniDen()))
                                        {
                                            obdobiOdCi.Add(cas_ho.Cas.PrvniDen());
                                        }
                                    }

                                }
                            }
                        }
                        // Saves the summary tables for every month that received home-office rows
                        // and remembers it, so the automatic net-report step below does not repeat
                        // it.
                        foreach (var X in obdobiOdCi)
                        {
                            new DochazkaD4(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, X).SaveDchSumacniTabulky();
                            obdobiOdInserted.Add(X);
                        }
                    }
                }//using (var dr = SqlPrikaz.ExecuteReader(cmd, pr))
            }

            // Setting AHOCistyVykaz defaults to "a". With "a" or "v", the current month is
            // recalculated when it was allowed but not already saved above; "v" passes vse=true,
            // which skips the parameter and model checks.
            var cistyVykazAutomaticky = AlriDor.Funkce.AppConfiguration.GetAppSetting("AHOCistyVykaz", "a").ToLower();
            if (cistyVykazAutomaticky == "a" || cistyVykazAutomaticky == "v")
            {
                DateTime obdobi = DateTime.Now.Date.PrvniDen();
                if (povolena_obdobi.Contains(obdobi) && !obdobiOdInserted.Contains(obdobi))
                {
                    GenerujDchCistyVykazProZamAutomatickeDoplneni(osc_pomer, obdobi, cistyVykazAutomaticky == "v");
                }
            }
        }

        /// <summary>
        /// True when v_dch_casy holds a "gho" row with status 'D' on the given day; such a row
        /// stops GenerujHomeOffice from regenerating that day.
        /// </summary>
        private static bool HOZneplatneneExists(decimal os_cislo, short cislo_pom, DateTime date)
        {
            var where = "select count(*) from v_dch_casy where os_cislo=@os_cislo and cislo_pom=@cislo_pom and cas between @cas_od and @cas_do and status='D' and c_pole1='gho'";
            ParametryPrikazu pr = new ParametryPrikazu
                {
                    new VelmeZoOsCislo(os_cislo),
                    new VelmeZoCisloPom(cislo_pom),
                    new VelmeZoString("cas_od", date.Date.DateTimeToString17()),
                    new VelmeZoString("cas_do", date.Date.PosledniMinuta().DateTimeToString17()),
                };
            return SqlPrikaz.ExecuteScalar<int>(where, 0, ref pr) > 0;
        }
        #endregion

        #region doplneni prescasu roku
        /// <summary>
        /// For each employment of the month whose pr_suma_rok is still null, runs the D4 load,
        /// prepare and per-day fill, then stores the yearly overtime sum in whole minutes. Casting
        /// TotalMinutes to int truncates, e.g. 12 h 30 min 40 s gives 750.
        /// </summary>
        public static void DoplnPrSumaRok(DateTime obdobi)
        {
            var cmd = "select os_cislo, cislo_pom from dch_zpracovani where obdobi=@obdobi and pr_suma_rok is null";
            var pr = new ParametryPrikazu()
                {
                    new VelmeZoDatum("obdobi", obdobi)
                };
            foreach (DataRow row in SqlPrikaz.ExecuteCommand(cmd, ref pr).Rows)
            {
                var losc = GetNullOrData.GetDecimal(row["os_cislo"], 0);
                // A null employment number is read as -1.
                var lcpom = GetNullOrData.GetInt16(row["cislo_pom"], -1);
                var xdd = new DochazkaD4(losc, lcpom, obdobi);
                xdd.LoadParametrsZamData(true, true);
                // Order matters: parameters and employee data must be loaded and prepared before
                // the per-day data, and GetZpracovani reads from them.
                xdd.Prepare();
                xdd.DataPoDnechFill();
                xdd.GetZpracovani();

                var pr_suma_rok = xdd.DchZpracovani.PrescasSumaRok;
                var pr_suma_rok_i = (int)pr_suma_rok.TotalMinutes;
                var upd = "update dch_zpracovani set pr_suma_rok=@suma_rok where os_cislo=@os_cislo and cislo_pom=@cislo_pom and obdobi=@datum";
                ParametryPrikazu parametry = new ParametryPrikazu()
                 {
                    new VelmeZoOsCislo(losc),
                    new VelmeZoCisloPom(lcpom),
                    new VelmeZoDatum(obdobi),
                    new VelmeZoInt32("suma_rok", pr_suma_rok_i)
                 };
                SqlPrikaz.ExecuteNonQuery(upd, true, parametry);
            }

        }
        #endregion

        /// <summary>
        /// Saves the summary tables of one month. Unless vse is true, this needs
        /// VariantaGenOdprDoby above zero and an employee model for the month with a GenKod.
        /// </summary>
        public static void GenerujDchCistyVykazProZamAutomatickeDoplneni(Funkce.OSC_POMER osc_pomer, DateTime obdobi, bool vse=false)
        {
            if (vse || Convert.ToInt32(Parametry.ParametrCti("VariantaGenOdprDoby")) > 0)
            {
                if (vse || ModelyPdZam.ModelProZamStruct(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, obdobi).GenKod != null)
                {
                    new DochazkaD4(osc_pomer.Os_cislo, osc_pomer.Cislo_pom.Value, obdobi).SaveDchSumacniTabulky();
                }
            }
        }

        /// <summary>
        /// True only when the trimmed state is non-empty and not in the comma list. Both sides are
        /// wrapped in commas so whole items must match, e.g. list "S,U": "U" gives false, "X" gives
        /// true, and "S" would not match an item "SU".
        /// </summary>
        private static bool _zakazany_stav(int id_poz, string stav, string povolene_stavy)
        {
            stav = stav.SafeTrim();
            if (string.IsNullOrEmpty(stav)) { return false; }
            if (("," + povolene_stavy + ",").IndexOf("," + stav + ",") > -1) { return false; }
            return true;
        }

        /// <summary>
        /// Recalculates results for all employments of the listed centres or, when no centre is
        /// given, for explicit "osc-pom" pairs. Each employment's range is clipped to its
        /// employment dates before PrepocetDetail is called; centres take precedence over os_cisla.
        /// </summary>
        public static void PrepocetCistehoVykazu(DateTime ad_od, DateTime ad_do, string stred, string os_cisla)
        {
            var old = ad_od.PosledniDen();
            DateTime? ld_old = null;
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                // Expects the parameter as "year/month", giving day 1 of that month; a missing
                // part makes the index or conversion throw.
                var verze = Parametry.ParametrCti("DochazkaD4Verze").Split('/').ToArray();
                ld_old = new DateTime(Convert.ToInt32(verze[0]), Convert.ToInt32(verze[1]), 1);
            }

            if (!string.IsNullOrEmpty(stred))
            {
                // Centres may be quoted, e.g. "'100', '200'" becomes ["100","200"], and the list
                // is bound to the IN parameter.
                var strediska = stred.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                     .Select(s => s.Trim().Trim('\''))
                                     .ToList();
                var cmd = "select P.os_cislo, P.cislo_pom, P.datum_nastupu, P.datum_ukonc "
                        + " from prac_pom P, pracovnici R "
                        + " where P.os_cislo=R.os_cislo "
                        + " and P.datum_nastupu<=@posl "
                        + " and (P.datum_ukonc>=@prvni or P.datum_ukonc is null ) "
                        + "and R.kmen_str in(@stred)";

                var pr = new ParametryPrikazu()
                       {
                           new VelmeZoDatum("prvni", ad_od), 
                           new VelmeZoDatum("posl", ad_do),
                           new VelmeZo("stred", DbType.String, strediska)
                       };
                using (var dr = SqlPrikaz.ExecuteReader(cmd, pr))
                {
                    while (dr.Read())
                    {
                        var osc_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                        short cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);
                        var dn_od = GetNullOrData.GetDateTime(dr, 2, default(DateTime));
                        var dn_do = GetNullOrData.GetDateTime(dr, 3);

                        var ld_od = ad_od;
                        var ld_do = ad_do;
                        // A later start moves the range to the first day of the start month, e.g.
                        // range from 1.1., start 15.3. gives 1.3.; an end inside the range moves
                        // the end to the first day of its month, and a null end leaves it
                        // unchanged.
                        if (dn_od > ad_od) { ld_od = dn_od.PrvniDen(); }
                        if (dn_do < ad_do) { ld_do = dn_do.Value.PrvniDen(); }
                        if (ld_od <= ld_do)
                        {
                            PrepocetDetail(osc_cislo, cislo_pom, ld_od, ld_do, ld_old);
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(os_cisla))
            {
                // Each item must be "os_cislo-cislo_pom", e.g. "1234-1"; an item without the
                // second part makes ar[1] throw, and non-numeric parts make the conversions throw.
                os_cisla.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(aa =>
                    {
                        var ar = aa.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
                        var osc_cislo = Convert.ToDecimal(ar[0]);
                        var cislo_pom = Convert.ToInt16(ar[1]);       

                        var cmd = "select datum_nastupu, datum_ukonc "
                        + " from prac_pom "
                        + " where os_cislo=@os_cislo and cislo_pom=@cislo_pom";

                        var pr = new ParametryPrikazu()
                               {
                                   new VelmeZoOsCislo("os_cislo", osc_cislo), 
                                   new VelmeZoCisloPom("cislo_pom", cislo_pom)
                               };
                        using (var dr = SqlPrikaz.ExecuteReader(cmd, pr))
                        {
                            while (dr.Read())
                            {
                                var dn_od = GetNullOrData.GetDateTime(dr, 0, default(DateTime));
                                var dn_do = GetNullOrData.GetDateTime(dr, 1);

                                var ld_od = ad_od;
                                var ld_do = ad_do;
                                if (dn_od > ad_od) { ld_od = dn_od.PrvniDen(); }
                                if (dn_do < ad_do) { ld_do = dn_do.Value.PrvniDen(); }
                                if (ld_od <= ld_do)
                                {
                                    PrepocetDetail(osc_cislo, cislo_pom, ld_od, ld_do, ld_old);
                                }
                            }
                        }
                    });

            }
        }

        /// <summary>
        /// Walks the range month by month, inclusive, keeping ld_od's day of month. In D4 mode, a
        /// month is recalculated and saved only when a processing record already exists for it.
        /// Otherwise the overtime transfer runs for employments with a calendar type.
        /// </summary>
        public static void PrepocetDetail(decimal os_cislo, short cislo_pom, DateTime ld_od, DateTime ld_do, DateTime? ld_old = null)
        {
            Zakaznik.IsCurrent("ELTAVEL_GROUP");

            for (var ikKdy = ld_od; ikKdy <= ld_do; ikKdy = ikKdy.AddMonths(1))
            {
                // pk1 is the same day one month later and serves as the upper bound for the
                // overtime transfer.
                var pk1 = ikKdy.AddMonths(1);
                if (ParametryDochazky.DochazkaD4)
                {
                    if (new DchZpracovani(os_cislo, cislo_pom, ikKdy).Exists())
                    {
                        IDochazkaD4 pdd = new DochazkaD4(os_cislo, cislo_pom, ikKdy, ikKdy.PosledniDen());
                        // The flag is set before loading and preparing, which then run with it in
                        // effect.
                        pdd.PrepocetPrescasuACistehoVykazu = true;
                        pdd.LoadParametrsZamData(true, true);
                        pdd.Prepare();
                        pdd.GetDenniSumy();
                        pdd.GetAndSaveMeziVypocty();

                        // Runs after the daily sums and intermediate results are saved, as it
                        // builds on them.
                        pdd.GetAndSaveZpracovani();
                    }
                }
                else
                {
                    var mDochazkaFunkce = new DochazkaFunkce();
                    StrZam mStrZam = new StrZam();
                    mDochazkaFunkce.NaplnStrukturuStrZam(ikKdy, os_cislo, cislo_pom, ref mStrZam);
                    if (mStrZam.PracPom.Typ_kal != null)
                    {
                        var ld_par_prenos = Globals.ParDochazky.ParametryPrenosu;
                        ParametryDochazky.GetParametryPrenosuZam(ikKdy, ref mStrZam, ref ld_par_prenos); // predavam referenci pro zrychleni
                        Dch_Uzaverka.PrevodPrescasu(ikKdy, pk1, os_cislo, cislo_pom, ref mStrZam);
                    }
                }
            }
        }//public static void PrepocetDetail(decimal os_cislo, short cislo_pom, DateTime ld_od, DateTime ld_do, DateTime? ld_old)

        /// <summary>
        /// Returns "" when D4 is off, the attendance request has no state, or
        /// StavyDochPovolPozadavky is empty. It returns "A" when the state is outside that list and
        /// the month was processed after the state's timestamp, and "N" otherwise.
        /// </summary>
        public static string SchvalenoPrepocteno(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            var retMain = string.Empty;
            if(!ParametryDochazky.DochazkaD4)
            {
                return retMain;
            }
            var mPoz = new WorkflowProces().GetStav(os_cislo, cislo_pom, "dochazka", obdobi);
            if (string.IsNullOrEmpty(mPoz.stav)) { return retMain; }
            DateTime ldtStav = mPoz.datum;
            if (!string.IsNullOrEmpty(mPoz.cas))
            {
                // The state timestamp is the state date plus its time part, when one is stored.
                ldtStav = ldtStav.Add(mPoz.cas.String6ToDateTime());
            }
            var StavyDochPovolPozadavky = Parametry.ParametrCti("StavyDochPovolPozadavky");
            if (string.IsNullOrEmpty(StavyDochPovolPozadavky)) { return retMain; }
            retMain = "N";
            // Same comma-wrapping rule as in _zakazany_stav: only whole items of the list match.
            if (!("," + StavyDochPovolPozadavky + ",").Contains("," + mPoz.stav.SafeTrim() + ","))
            {
                var z = new DchZpracovani(os_cislo, cislo_pom, obdobi);
                z.Retrieve();
                // Example: state set 10.2. 08:00, processing stamped 10.2. 09:00 gives "A";
                // processing at 07:00 keeps "N".
                if (z.ZprDatumCas > ldtStav)
                {
                    retMain = "A";
                }
            }         

            return retMain;
        }

        /// <summary>
        /// Returns the view name when dch_cisty_vykaz_z has a row with positive os_cislo dated
        /// within the range, and otherwise the plain table name.
        /// </summary>
        public static string DchCistyVykazTableOrView(DateTime ad_od, DateTime ad_do)
        {
            var nastavene = SqlPrikaz.ExecuteScalar<decimal>("select TOP 1 os_cislo from dch_cisty_vykaz_z "
                + "where datum between " + SqlPrikaz.DateTimeToString(ad_od) + " and " + SqlPrikaz.DateTimeToString(ad_do)
                , 0);
            if (nastavene > 0)
            {
                return "v_dch_cisty_vykaz";
            }
            return "dch_cisty_vykaz";
        }

        /// <summary>
        /// Same choice for dch_casy: the view is used when dch_casy_z has any row with positive id
        /// up to the last minute of ad_do.
        /// </summary>
        public static string DchCasyTableOrView(DateTime ad_od, DateTime ad_do)
        {
            var nastavene = SqlPrikaz.ExecuteScalar<int>(
                "select TOP 1 id from dch_casy_z "
                + "where cas between '" + ad_od.DateTimeToString17() + "' and '" + ad_do.PosledniMinuta().DateTimeToString17() + "'",
                0);
            if (nastavene > 0)
            {
                return "v_dch_casy";
            }
            return "dch_casy";
        }

        /// <summary>
        /// Same choice for hr_pruchody, except for one configured customer, which always gets the
        /// table.
        /// </summary>
        internal static string HrPruchodyTableOrView(DateTime ad_od, DateTime ad_do)
        {
            if (Zakaznik.IsCurrent("J&T GROUP")) return "hr_pruchody";

            var nastavene = SqlPrikaz.ExecuteScalar<int>(
                "select TOP 1 id from hr_pruchody_z "
                + "where datum_cas between '" + ad_od.DateTimeToString17() + "' and '" + ad_do.PosledniMinuta().DateTimeToString17() + "'",
                0);
            if (nastavene > 0)
            {
                return "v_hr_pruchody";
            }
            return "hr_pruchody";
        }

        /// <summary>
        /// Recalculates the net report for months touched by an absence change, given as two
        /// optional ranges. It runs only in D4 mode when AktualizaceAbsenci contains "ano", and it
        /// returns the number of months recalculated. Example: "ano,uo" with ranges Jan–Feb and
        /// Feb–Mar processes Jan, Feb and Mar once each, skipping closed or blocked months.
        /// </summary>
        public static int DoplnAbsenceDoCistyVykaz(decimal aOsCislo, short aCisloPom, DateTime? aObdobiOd, DateTime? aObdobiDo
            , DateTime? aObdobiOdUpd, DateTime? aObdobiDoUpd)
        {
            if(!ParametryDochazky.DochazkaD4)
            {
                return 0;
            }
            // Only the whole string is trimmed, so items must contain no spaces: in "ano, uo" the
            // item " uo" does not match "uo".
            var nast = Parametry.ParametrCti("AktualizaceAbsenci").Trim().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            int retNo = 0;
            if(nast.Contains("ano"))
            {
                var obdobi = new List<DateTime>();
                obdobi.AddRange(GenerujObdobi(aObdobiOd, aObdobiDo));
                obdobi.AddRange(GenerujObdobi(aObdobiOdUpd, aObdobiDoUpd));

                foreach (var X in obdobi.Distinct().OrderBy(x => x).ToList())
                {
                    var dz = new DochazkaD4(aOsCislo, aCisloPom, X);
                    // "uo" skips closed months and months whose recalculation is blocked by
                    // approval; "sp" skips months where the approval state does not allow editing.
                    if (nast.Contains("uo") && (dz.UzavreneObdobi || dz.Schvalovani.PrepocetBlocked))
                    {
                        continue;
                    }
                    if(nast.Contains("sp") && !dz.Schvalovani.EditForm)
                    {
                        continue;
                    }
                    // The load, prepare and per-day fill must precede GetAndSaveCistyVykaz.
                    dz.LoadParametrsZamData(true, false);
                    dz.Prepare();
                    dz.DataPoDnechFill();
                    dz.GetAndSaveCistyVykaz();
                    retNo++;
                }
            }
            return retNo;
        }

        /// <summary>
        /// With both dates, returns every month start from the first to the last inclusive, e.g.
        /// 15.1.–3.3. gives 1.1., 1.2., 1.3.; with one date, only its month start; with none, an
        /// empty list.
        /// </summary>
        private static List<DateTime> GenerujObdobi(DateTime? aObdobiOd, DateTime? aObdobiDo)
        {
            var retObdobi = new List<DateTime>();
            if(aObdobiOd != null && aObdobiDo!=null)
            {
                for (var od = aObdobiOd.Value.PrvniDen(); od <= aObdobiDo.Value.PrvniDen(); od = od.AddMonths(1))
                {
                    retObdobi.Add(od);
                }
            }
            else
            {
                if (aObdobiOd != null)
                {
                    retObdobi.Add(aObdobiOd.Value.PrvniDen());
                }
                if (aObdobiDo != null)
                {
                    retObdobi.Add(aObdobiDo.Value.PrvniDen());
                }
            }
            return retObdobi;
        }
        #region parametry D4
        /// <summary>
        /// Parses SlcUsekDchKody such as "ce=12,pv=13,jb=14" into pairs of segment type and
        /// attendance code. Items with an unknown key, a non-integer code or not exactly one "="
        /// are skipped, and duplicates are kept.
        /// </summary>
        public static List<Tuple<TypUseku, int>> SlcUsekyToDchKody()
        {
            var ld_res = new List<Tuple<TypUseku, int>>();
            var mstr = Parametry.ParametrCti("SlcUsekDchKody");
            if (string.IsNullOrEmpty(mstr))
            {
                return ld_res;
            }
            var las = mstr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (las.Length == 0)
            {
                return ld_res;
            }
            foreach (var X in las)
            {
                var lPar = X.Split('=');
                if (lPar.Length == 2)
                {
                    TypUseku ltyp = TypUseku.Nenastaveno;
                    if (lPar[0] == "ce")
                    {
                        ltyp = TypUseku.Cesta;
                    }
                    else if (lPar[0] == "pv")
                    {
                        ltyp = TypUseku.PracovniVykon;
                    }
                    else if (lPar[0] == "jb")
                    {
                        ltyp = TypUseku.JinaBudova;
                    }
                    int lic = 0;
                    if (int.TryParse(lPar[1], out lic) && ltyp != TypUseku.Nenastaveno)
                    {
                        ld_res.Add(Tuple.Create(ltyp, lic));
                    }
                }
            }
            return ld_res;
        }

        /// <summary>
        /// Maps a terminal identifier to a start and an end code and resets both ref outputs to
        /// null, setting them only for terminal "5". An unknown terminal gives (0, 0), and the
        /// third element is the same fixed list for every terminal.
        /// </summary>
        public static (int i_start, int i_konec, List<int> vyssi_priority) PrimarniKodyPodleTerminalu(string terminal, ref int? vyssi_priorita_start, ref int? vyssi_priorita_konec)
        {
            var ls = new List<int> { 13, 25, 26, 29, 39, 40, 44, 45, 46 };
            vyssi_priorita_start = null;
            vyssi_priorita_konec = null;
            int i_start = 0;
            int i_konec = 0;
            if (terminal == "6")
            {
                i_start = 47;
                i_konec = 48;
            }
            else if (terminal == "1")
            {
                i_start = 1;
                i_konec = 2;
            }
            else if (terminal == "3")
            {
                i_start = 41;
                i_konec = 42;
            }
            else if (terminal == "5")
            {
                i_start = 41;
                i_konec = 42;
                vyssi_priorita_start = 49;
                vyssi_priorita_konec = 50;
            }
            return (i_start, i_konec, ls);
        }

        /// <summary>
        /// Builds export rows of meal allowances for the month. Every unit of stravne_ob,
        /// stravne_so and stravne_sn on a day adds one row with the codes "1;1", "2;2" and "2;3",
        /// e.g. stravne_ob = 2 gives two "1;1" rows. A null list throws, and an empty list returns
        /// no rows.
        /// </summary>
        public static List<ExportPelberexItem> PrepareExportStravnePelberex(DateTime obdobi, List<OSC_POMER> list)
        {
            var ld_res = new List<ExportPelberexItem>();
            if (list == null) { throw new ArgumentNullException("list"); }
            if (list.Count == 0) { return ld_res; }
            
            // The query filters employee numbers and employment numbers as two separate IN lists,
            // which can return combinations not in the input; this set of exact pairs drops them.
            // Tuple compares by value, so Contains matches equal pairs.
            var ld_itemy = new HashSet<Tuple<decimal, short?>>(list.Select(aa => Tuple.Create(aa.Os_cislo, aa.Cislo_pom)));
            
            var pr = new ParametryPrikazu()
                   {
                       new VelmeZo("obdobi", DbType.DateTime, obdobi), 
                       new VelmeZo("osCislo", DbType.Decimal, list.Select(p => p.Os_cislo).ToList()), 
                       new VelmeZo("cisloPom", DbType.Int16, list.Select(p => p.Cislo_pom).ToList())
                   };
            using (var dr = SqlPrikaz.ExecuteReader(@"
                SELECT os_cislo, cislo_pom, datum, stravne_sr, stravne_ob, stravne_so, stravne_sn
                FROM dch_den_suma
                WHERE obdobi = @obdobi
                    AND os_cislo IN (@osCislo)
                    AND cislo_pom IN (@cisloPom)", pr))
            {
                while (dr.Read())
                {
                    var osCislo = GetNullOrData.GetDecimal(dr["os_cislo"], decimal.Zero);
                    var cisloPom = GetNullOrData.GetInt16(dr["cislo_pom"]);

                    if (ld_itemy.Contains(Tuple.Create(osCislo, cisloPom)))
                    {
                        var obedy = GetNullOrData.GetInt32(dr["stravne_ob"], 0);
                        var sniDen = GetNullOrData.GetInt32(dr["stravne_so"], 0);
                        var snocni = GetNullOrData.GetInt32(dr["stravne_sn"], 0);
                        var datum = GetNullOrData.GetDateTime(dr["datum"], DateTime.MinValue);
                        for (int i = 0; i < obedy; i++)
                        {
                            ld_res.Add(new ExportPelberexItem { OsCislo = osCislo, Datum = datum, Kod = "1;1" });
                        }

                        for (int i = 0; i < sniDen; i++)
                        {
                            ld_res.Add(new ExportPelberexItem { OsCislo = osCislo, Datum = datum, Kod = "2;2" });
                        }

                        for (int i = 0; i < snocni; i++)
                        {
                            ld_res.Add(new ExportPelberexItem { OsCislo = osCislo, Datum = datum, Kod = "2;3" });
                        }
                    }
                }
            }
            return ld_res;
        }

        /// <summary>
        /// Values 101–199 carry a flag plus minutes: e.g. 115 gives (true, 15). Any other value,
        /// including 100 and 200, is returned unchanged with false.
        /// </summary>
        public static (bool krat5, int min) ZaokrouhleniPruchoduGetSettings(int aiMin)
        {
            int min = aiMin;
            bool krat5min = false;
            if (aiMin > 100 && aiMin < 200)
            {
                min = aiMin - 100;
                krat5min = true;
            }
            return (krat5min, min);
        }
        #endregion
    }//public class FunkceD4
}
