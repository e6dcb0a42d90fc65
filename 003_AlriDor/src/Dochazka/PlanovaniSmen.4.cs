/*
 * Inserts shift-plan records into the dch_plan table for one or more employee/employment pairs
 * across a list of dates, in a single transaction. Insert first builds the pair list, groups the
 * requested days by the first day of their month, refreshes cached employment values and loads
 * each month's plans. It then runs the overlap, holiday-balance and benefit-leave checks that
 * parameters switch on, and returns before writing if any of them reports a problem. Otherwise it
 * moves each record onto each date, checks it against the closed period and the employment dates,
 * writes it, updates the plan process and clears the pair's cache. _appendErrorMessage collects
 * the per-record messages without repeating them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;


namespace AlriDor.Dochazka {
    #region --- class PlanovaniSmen ---
    public static partial class PlanovaniSmen {

        /// <summary>
        /// Pokusí se vložit záznam plánu směn.
        /// </summary>
        public static int Insert (dch_zaznam_full zaznam, List<os_c_key> os_cisla, ref string ErrorMessage) {
            // Counts the rows written. It is still 0 when a check returns early or when
            // zaznam.zaznam is null.
            int out_row = 0;
            if (zaznam.zaznam != null) {
                List<dch_kod> all_docas_kody = GetDochKody("all");
                // A null list becomes empty so that the record's own pair can be added. The Exists
                // test keeps each os_c/c_p pair only once.
                os_cisla = os_cisla == null ? new List<os_c_key>() : os_cisla;
                os_c_key newos_c = new os_c_key (zaznam.os_cislo, zaznam.cislo_pom);
                if (!os_cisla.Exists(x => x.os_c == newos_c.os_c && x.c_p == newos_c.c_p)) {
                    os_cisla.Add(newos_c);
                }

                // ze vstupu zaznam.d_datumy vezmi jen dny a date each setridit a nevracet duplicity 
                List<DateTime> plan_days = zaznam.d_datumy.Select(x => x.ToDateTime()).ToList().FindAll(x => x.HasValue).Select(x => x.Value).ToList();
                // For example, days on the 3rd and 17th of one month and the 2nd of the next give
                // two keys: the first day of each month.
                List<DateTime> prvniDenyMesicu = plan_days.Select(d => d.PrvniDen()).Distinct().OrderBy(d => d).ToList();

                // Employment values are refreshed for every pair, once per month, before the plans
                // are loaded on the next statement.
                prvniDenyMesicu.ForEach(o => {
                    aktualizujPracPomValuesInCache(os_cisla, o);
                });

                // vytvoření plánu směn pro všechny zaměstnance
                Dictionary<DateTime, List<PlanSmen>> date_pomer = prvniDenyMesicu.Select(o => new KeyValuePair<DateTime, List<PlanSmen>>(o, GetPlanySmen(o, false, os_cisla, null, true))).ToDictionary(p => p.Key, p => p.Value);
                List<dch_kod> dchAbs = GetDochKody("abs");
                // Absence records are the input records whose kod is in the "abs" code list.
                List<dch_zaznam> budouSmenaAbsence = zaznam.zaznam.FindAll(x => dchAbs.Exists(y => y.kod == x.kod));
                if (budouSmenaAbsence.Count() > 0) {
                    foreach (var ock in os_cisla) {
                        foreach (DateTime cur_date in plan_days) {
                            TimeSpan uvazek = TimeSpan.Zero;
                            DateTime? uvazek_od = null, uvazek_do = null;
                            //  aktuální PlanSmen
                            var current = date_pomer[cur_date.PrvniDen()].FirstOrDefault(x => x.os_cislo == ock.os_c && x.cislo_pom == ock.c_p);
                            if (current != null) {
                                var model = getPracPomValues(current, cur_date.PrvniDen());
                                // pokud bude zadana smena  
                                StrDelkySmen smena = _getUvazekZKalendaru(cur_date, model);
                                if (smena != null) {
                                    // A null span from ToTimeSpan is treated as zero, and zero
                                    // skips the absence sum.
                                    uvazek = ToTimeSpan(smena, zaznam.zaznam, out uvazek_od, out uvazek_do) ?? TimeSpan.Zero;
                                    if (uvazek.TotalMinutes != 0) {
                                        double budouSmenaAbsenceMinut = budouSmenaAbsence.Select(x => zaznamToSpan(x, uvazek).TotalMinutes).Sum();
                                    }
                                }
                            }
                        }
                    }
                }


                // Each check is on only when its parameter reads exactly "a". With all three off,
                // the code goes straight to the insert.
                bool kontrolaDovol = Parametry.ParametrCti("ps_kontrolaDovolene") == "a";
                bool kontrolaBenefVoln = Parametry.ParametrCti("ps_kontrolaBenefVolno") == "a";
                bool kontrolaPrekryti = Parametry.ParametrCti("ps_kontrolaPrekryti") == "a";
                if (kontrolaDovol || kontrolaBenefVoln || kontrolaPrekryti) {
                    // Existing plan records from the first day of the current period are keyed by
                    // "os_cislo_cislo_pom". The new records are merged in next, so the checks see
                    // the combined plan.
                    Hashtable zaznamyHT = GetZaznamyDchPlan(Globals.AktObdobi.PrvniDen(), null, os_cisla, false);
                    insertZaznamFullToHashTable(zaznam, os_cisla, ref zaznamyHT);
                    string osCJo;
                    if (kontrolaPrekryti) {
                        foreach (os_c_key os_c in os_cisla) {
                            osCJo = os_c.os_c + "_" + os_c.c_p;
                            if (zaznamyHT.ContainsKey(osCJo)) {
                                // Records that _kontrolaPrekryti returns with e > 0 are conflicts,
                                // listed as date plus conflict text joined by ",<br>". The method
                                // returns at the first pair that has any conflict, so later pairs
                                // are not checked.
                                List<dch_zaznam> zazKontrola = _kontrolaPrekryti(SmenaHashToList(zaznamyHT[osCJo] as Hashtable), all_docas_kody, 0);
                                if (zazKontrola.Exists(x => x.e > 0)) {
                                    string his = string.Join(",<br>", zazKontrola.FindAll(x => x.e > 0).Select(x => { return x.hod_od.Value.Date.ToShortDateString() + ": " + getKonfliktChybaText(x.e); }));
                                    ErrorMessage += ((string.IsNullOrEmpty(ErrorMessage)) ? "" : "<br />") + ReadGlobalResource.ZmenaTextu("[%Při vkládání záznamu do plánu zaměstnance {0} došlo ke konfliktu.%] " + his, os_c.os_c);
                                    return out_row;
                                }
                            }
                        }
                    }

                    List<dch_kod> dchDov = GetDochKody("dovolena");
                    List<short> kodyVolna = BenefitniVolno.ExistujiciBenefitniVolna(Globals.AktObdobi, null);
                    // Benefit-leave codes are the attendance codes whose mzd_kod is one of the
                    // benefit leaves existing in the current period.
                    List<dch_kod> dchVol = all_docas_kody.FindAll(x => x.mzd_kod.HasValue && kodyVolna.Contains(x.mzd_kod.Value));
                    bool maDovolenou = zaznam.zaznam.Exists(x => dchDov.Exists(y => y.kod == x.kod));
                    bool maVolno = zaznam.zaznam.Exists(x => dchVol.Exists(y => y.kod == x.kod));
                    // The balance checks run only when the inserted records carry a holiday or
                    // benefit-leave code.
                    if (maDovolenou || maVolno) {
                        foreach (DateTime prvniDen in prvniDenyMesicu) {
                            foreach (PlanSmen item in date_pomer[prvniDen]) {
                                //  zaznam existujTu z minulosti + v plánu (bylo pridano metodou  insertZaznamFullToHashTable vyse)
                                Hashtable empl = (Hashtable)zaznamyHT[item.os_cislo + "_" + item.cislo_pom];
                                if (maDovolenou && kontrolaDovol) {
                                    decimal remainHodin, doneHodin, neplacVolnoHodin;
                                    string text;
                                    if (!_zkondtrolujZustatekDovolene(item, empl, dchDov, all_docas_kody, out remainHodin, out doneHodin, out neplacVolnoHodin, out text)) {
                                        // The overdraw is neplacVolnoHodin with at most two
                                        // decimals, and the word "hour" takes the Czech plural
                                        // form that fits the number.
                                        ErrorMessage += ((string.IsNullOrEmpty(ErrorMessage)) ? "" : "<br />") + ReadGlobalResource.ZmenaTextu("[%Při vkládání záznamu došlo k přečerpání dovolené zaměstnance {0} o {1}%]", item.jmeno, (neplacVolnoHodin.ToString("0.##")).SkloneniPodleCisla("[%hodinu%]", "[%hodiny%]", "[%hodin%]"));
                                    }
                                }
                                if (maVolno && kontrolaBenefVoln) {
                                    decimal remain, done;
                                    BenefitniVolno.Jednotky jedn;
                                    string text;
                                    if (!_zkondtrolujZustatekBenefVolen(item, empl, Globals.AktObdobi.PrvniDen(), dchVol, all_docas_kody, out remain, out jedn, out text, out done)) {
                                        ErrorMessage += ((string.IsNullOrEmpty(ErrorMessage)) ? "" : "<br />") + ReadGlobalResource.ZmenaTextu("[%Při vkládání záznamu došlo k přečerpání benefitního volna '{2}' zaměstnance {0} o {1}%]",
                                                                                                                                  item.jmeno,
                                                                                                                                  (jedn == BenefitniVolno.Jednotky.Den) ? (done.ToString("0.#")).SkloneniPodleCisla("[%den%]", "[%dny%]", "[%dnů%]") : (done.ToString("0.##")).SkloneniPodleCisla("[%hodinu%]", "[%hodiny%]", "[%hodin%]"),
                                                                                                                                  text);
                                    }
                                }
                                // The test is on the whole ref string. A message passed in by the
                                // caller therefore also ends the method here, after the first plan
                                // item.
                                if (!string.IsNullOrEmpty(ErrorMessage)) {
                                    return out_row;
                                }
                            }
                        }
                    }
                }

                // kontroly OK, mužem vkládat
                using (SqlPrikaz.CreateConnectionWithTrans()) {
                    // Any exception thrown while writing rolls the transaction back and is
                    // rethrown unchanged.
                    try {
                        foreach (os_c_key os_cilo_pom in os_cisla) {
                            // Pairs without row rights are skipped silently and their cache entry
                            // is not cleared.
                            if (Globals.RadkovePrava.OsCislo(os_cilo_pom.os_c, os_cilo_pom.c_p)) {
                                foreach (int[] triplet in zaznam.d_datumy) {
                                    // The same record objects are changed for each date, so after
                                    // the call they hold the times of the last date. Only the time
                                    // of day is kept; the date comes from the triplet.
                                    zaznam.zaznam.ForEach(z => {
                                        z.hod_od = new DateTime(triplet[0], triplet[1], triplet[2], z.hod_od.Value.Hour, z.hod_od.Value.Minute, z.hod_od.Value.Second);
                                        // An interval record with no end gets end = start. The
                                        // check below then sees end <= start and moves the end to
                                        // the next day, giving a 24-hour span.
                                        if (z.zp == "i") {
                                            if (z.hod_do == null) {
                                                z.hod_do = z.hod_od;
                                            }
                                        }
                                        if (z.hod_do != null) {
                                            z.hod_do = new DateTime(triplet[0], triplet[1], triplet[2], z.hod_do.Value.Hour, z.hod_do.Value.Minute, z.hod_do.Value.Second);
                                            // Overnight example: 22:00 to 06:00 has end <= start,
                                            // so the end moves to the next day and the span is 8
                                            // hours.
                                            if (z.hod_do <= z.hod_od) {
                                                z.hod_do = z.hod_do.Value.AddDays(1);
                                            }
                                        }
                                    });
                                    // insert zaznam to DB
                                    foreach (dch_zaznam z in zaznam.zaznam) {
                                        // A record before the pair's current period only adds a
                                        // message and is skipped. Other records and dates are
                                        // still written.
                                        if (z.hod_od < _getAktObdobi(os_cilo_pom.os_c)) {
                                            _appendErrorMessage (ref ErrorMessage, ReadGlobalResource.ZmenaTextu("[%Nelze upravovat Plán směn osobního čísla {0} v již uzavřeném období {1}. Aktuální období pro toto osobní číslo je {2}%]", os_cilo_pom.os_c, z.hod_od.Value.ToShortDateString(), _getAktObdobi(os_cilo_pom.os_c).ToShortDateString()));
                                        } else if (z.g == 0) {
                                            z.uv = null;
                                            var item = date_pomer[z.hod_od.Value.PrvniDen()].FirstOrDefault(p => p.os_cislo == os_cilo_pom.os_c && p.cislo_pom == os_cilo_pom.c_p);
                                            var pracPomValues = getPracPomValues(item, z.hod_od.Value.PrvniDen());
                                            var model = _getModel(z.hod_od.Value.PrvniDen(), item.model_pd);
                                            zaznamToSpan(z, all_docas_kody, pracPomValues, zaznam.zaznam, model);

                                            // A record dated before the employment start or after
                                            // its end adds a message, and continue moves on to the
                                            // next record without writing it.
                                            if (item != null) {
                                                if (z.hod_od != null) {
                                                    if (item.nastup != null) {
                                                        if (z.hod_od.Value.Date < item.nastup.Value.Date) {
                                                            _appendErrorMessage(ref ErrorMessage, ReadGlobalResource.ZmenaTextu("[%Nelze vložit záznam pro osobní číslo {0}, protože tento den předchází začátku pracovního poměru ({1})%]", os_cilo_pom.os_c, item.nastup.Value.ToShortDateString()));
                                                            continue;
                                                        }
                                                    }
                                                    if (item.datum_ukonc != null) {
                                                        if (z.hod_od.Value.Date > item.datum_ukonc.Value.Date) {
                                                            _appendErrorMessage(ref ErrorMessage, ReadGlobalResource.ZmenaTextu("[%Nelze vložit záznam pro osobní číslo {0}, protože tento den následuje po ukončení pracovního poměru ({1})%]", os_cilo_pom.os_c, item.datum_ukonc.Value.ToShortDateString()));
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            var prot = z.uv;
                                            var pr = z.pr;
                                            string zacatek, konec = null;
                                            string pom2;

                                            // zp picks how the time is stored. For "h", cas is
                                            // midnight of the day and doba comes from hod and min;
                                            // for example, 7 and 30 give "07:30". For "i", cas and
                                            // cas_do hold the real start and end and doba is
                                            // "00:00". Any other value stores only the day.
                                            switch (z.zp) {
                                                case "h":
                                                    zacatek = AlriDor.Funkce.F_DateTime.DateTimeToString17(new DateTime(z.hod_od.Value.Year, z.hod_od.Value.Month, z.hod_od.Value.Day));
                                                    pom2 = z.hod.ToString("00") + ":" + z.min.ToString("00");
                                                    break;
                                                case "i":
                                                    zacatek = AlriDor.Funkce.F_DateTime.DateTimeToString17(z.hod_od.Value);
                                                    if (z.hod_do == null) {
                                                        z.hod_do = z.hod_od;
                                                    }
                                                    // The end falls on the next day when its time of day
                                                    // is not after the start. For example, 22:00 to
                                                    // 06:00 ends at 06:00 the next day.
                                                    DateTime pom = (z.hod_do.Value.TimeOfDay <= z.hod_od.Value.TimeOfDay) ? z.hod_od.Value.AddDays(1).Date : z.hod_od.Value.Date;
                                                    konec = AlriDor.Funkce.F_DateTime.DateTimeToString17(new DateTime(pom.Year, pom.Month, pom.Day, z.hod_do.Value.Hour, z.hod_do.Value.Minute, z.hod_do.Value.Second));
                                                    pom2 = "00:00";
                                                    break;
                                                default:
                                                    zacatek = AlriDor.Funkce.F_DateTime.DateTimeToString17(new DateTime(z.hod_od.Value.Year, z.hod_od.Value.Month, z.hod_od.Value.Day));
                                                    pom2 = "00:00";
                                                    break;
                                            }

                                            // The id is left as the {0} placeholder for
                                            // InsertWithSerial, and the value it returns is stored
                                            // in z.id. cas_zmeny is the current time, and uzivatel
                                            // is the logged-in user.
                                            string sql2 = "INSERT INTO dch_plan ( id, os_cislo, cislo_pom, kod, cas, cas_do, doba, id_poz, uzivatel, cas_zmeny, uvazek, prestavky ) VALUES( {0}, " + os_cilo_pom.os_c.ValueToString() + ", " + os_cilo_pom.c_p.ValueToString() + ", " + z.kod.ValueToString() + ", " + zacatek.ValueToString() + ", " + konec.ValueToString() + ", " + pom2.ValueToString() + ", NULL, " + Globals.User.ValueToString() + ", " + F_DateTime.DateTimeToString15(DateTime.Now).ValueToString() + ", " + prot.ValueToString() + ", " + pr.ValueToString() + " )";
                                            z.id = SqlPrikaz.InsertWithSerial(sql2, "dch_plan", "id", true, null);
                                            out_row++;
                                            // The process is marked IP_Insert for records with pl
                                            // == 1 and EP_Insert for all others, once for each
                                            // written row, using the row's month.
                                            UpdateProcess(z.hod_od.Value.PrvniDen(), os_cilo_pom.os_c, os_cilo_pom.c_p, (z.pl == 1) ? DchPlanProces.IP_Insert : DchPlanProces.EP_Insert);
                                        }
                                    }
                                }
                                // Runs once per permitted pair, after all its dates, so the next
                                // read rebuilds that pair's cached data.
                                ClearOsCisloFromCache(os_cilo_pom.os_c, os_cilo_pom.c_p);
                            }
                        }
                    }
                    catch {
                        // Undoes every row already written in this call before the exception
                        // leaves the method.
                        SqlPrikaz.Rollback();
                        throw;
                    }
                }
                // Reached whenever no exception was thrown. Rows written before or after a skipped
                // record stay committed, and ErrorMessage still carries the messages for the
                // skipped ones.
                SqlPrikaz.Commit();
            }
            // Only the number of written rows is returned. The skipped records are reported only
            // through ErrorMessage.
            return out_row;
        }

        /// <summary>
        /// Empty new text is ignored. Text already contained in ErrorMessage is not added again.
        /// Otherwise two line breaks separate it from earlier messages, unlike the single "&lt;br
        /// /&gt;" used in Insert's checks.
        /// </summary>
        private static void _appendErrorMessage (ref string ErrorMessage, string newMessage) {
            if (!string.IsNullOrEmpty(newMessage)) {
                if (!string.IsNullOrEmpty(ErrorMessage)) {
                    if (ErrorMessage.Contains(newMessage)) {
                        // tento text uz byl pridan, prunutim danou metodu a nepreskakuj na dalsi pripady, protoze nechcem vkladat duplicitni text
                        return;
                    }
                    ErrorMessage += "<br><br>";
                }
                ErrorMessage += newMessage;
            }
        }
    }
    #endregion
}
