/*
 * Exports an employee shift plan for a period to three targets: individual calendar days
 * (indiv_kal_dny), attendance records, and an external-system marker. Each export first refuses
 * the whole batch if any employment's current period is later than the requested one. It then
 * writes per-employment data and logs the action through UpdateProcess in dch_plan_proc. The plan
 * records come from GetZaznamyDchPlan as a Hashtable keyed "os_c_c_p", whose values are Hashtables
 * keyed by the day's short date string and holding List<dch_zaznam>. The file also counts records
 * flagged in e or l, and splits overnight records at midnight before writing them to attendance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Exceptions;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        /// <summary>
        /// Returns how many employments got an individual calendar and builds a summary in Message.
        /// Each employment runs in its own transaction, so employments handled before a failure
        /// stay written.
        /// </summary>
        public static int ExportDoIndPlan(DateTime obdobi, List<os_c_key> os_cisla, ref string Message)
        {
            int ret = 0;

            // One closed period aborts the whole export with ret still 0, before anything is
            // deleted or written.
            foreach (os_c_key o in os_cisla)
            {
                if (obdobi < _getAktObdobi(o.os_c))
                {
                    Message = ReadGlobalResource.ZmenaTextu("[%Z uzavřeného období {0} osobního čísla {1} již nelze exportovat. Aktuální období pro toto osobní číslo je {2}%]", obdobi.ToShortDateString(), o.os_c, _getAktObdobi(o.os_c).ToShortDateString());
                    return ret;
                }
            }

            List<os_c_key> osnenalezene = new List<os_c_key>();
            List<os_c_key> osnalezene = new List<os_c_key>();
            // Lookup key is os_c + "_" + c_p, e.g. os_c 1234 and c_p 1 give "1234_1".
            Hashtable zazIDP = GetZaznamyDchPlan(obdobi, os_cisla);
            List<dch_kod> dchKodyPrestPortal = PlanovaniSmen.GetDochKody("break", 1);
            List<dch_kod> dchKodyOdprac = PlanovaniSmen.GetDochKody("work&&plan", 1, 1);
            List<dch_kod> dchKodyFond = GetDochKody("PlanFond", 1);
            List<dch_kod> dchKody = GetDochKody("all");
            List<dch_kod> dchKodyOdpracIPlan = GetDochKody("work&&plan");
            // For a past period the employment data comes from the pom_zal snapshot taken on the
            // period's first day; otherwise it comes from current prac_pom rows, with no filter.
            DataTable prip_pds = SqlPrikaz.ExecuteCommand("SELECT p.os_cislo, p.cislo_pom, p.hod_uvazek, p.typ_kal, p.smena FROM " + ((obdobi < Globals.AktObdobi) ? "pom_zal p" : "prac_pom p") + ((obdobi < Globals.AktObdobi) ? " WHERE p.datum=" + SqlPrikaz.ValueToString(obdobi.PrvniDen()) : ""));
            foreach (os_c_key o in os_cisla)
            {
                // At most the first matching row is used by the calls below; an empty result makes
                // ResetIndivKal return 0 and hod_uvazek default to 0.
                DataRow[] prac_pom_oc = prip_pds.Select("os_cislo = " + o.os_c.ToString() + " AND cislo_pom = " + o.c_p.ToString());
                ParDoch pd = _getModel(obdobi, o.os_c, o.c_p);

                using (SqlPrikaz.CreateConnectionWithTrans())
                {
                    try
                    {
                        //------- smazání ind.kalendáře
                        short akt_cis_rozv = ResetIndivKal(obdobi, o.os_c, o.c_p, ref prac_pom_oc);

                        // A result of 0 means the employment has no individual calendar type or no
                        // schedule number, and it is reported in the "not created" list.
                        if (akt_cis_rozv > 0)
                        {
                            ret++;
                            osnalezene.Add(o);

                            //------- vložení ind. kalendáře
                            Object BossObj = zazIDP[o.os_c.ToString() + "_" + o.c_p.ToString()];
                            // Without plan records the old days stay deleted, no days are
                            // inserted, and no process entry is logged, but the employment still
                            // counts in ret.
                            if (BossObj != null)
                            {
                                // hod_uvazek is the daily contracted hours as a decimal. It is
                                // converted below to hours and minutes for GetFond.
                                decimal hod_uvazek = GetNullOrData.GetDecimal((prac_pom_oc.Count() > 0) ? prac_pom_oc[0]["hod_uvazek"] : null, 0);

                                Hashtable boss = (Hashtable)BossObj;
                                // Adds breaks to the month's day lists in boss before the daily
                                // totals are taken. boss is passed by ref, so the lists read below
                                // are the updated ones.
                                pridejPrestavkyDoMesice(ref boss, pd, o.os_c, o.c_p, dchKodyOdprac, dchKodyPrestPortal, dchKodyOdpracIPlan, false);
                                DateTime firstDayObdobi = obdobi.PrvniDen();
                                DateTime endDayObdobi = firstDayObdobi.PosledniDen();

                                // Only days of the period's month get rows; the next day's list is
                                // read just to borrow records that belong to a shift crossing
                                // midnight.
                                for (DateTime den = firstDayObdobi; den <= endDayObdobi; den = den.AddDays(1))
                                {
                                    string strDen = den.ToShortDateString();
                                    if (boss[strDen] != null)
                                    {
                                        decimal odprac;
                                        odprac = 0;
                                        string pom = "0000";
                                        string smena = "";
                                        DateTime dat = den;
                                        // zaznam is the same list object stored in boss, so the
                                        // AddRange below also grows the stored list for this day.
                                        List<dch_zaznam> zaznam = (List<dch_zaznam>)boss[strDen];
                                        ////beru záznamy i z následujícího dne, pokud je tam část z aktuálního dne
                                        List<dch_zaznam> zaznamy_pres_pulnoc = zaznam.FindAll(delegate (dch_zaznam x)
                                        {
                                            return x.zp == "i" && x.hod_od.Value.TimeOfDay >= x.hod_do.Value.TimeOfDay;
                                        }
                                        );
                                        // A record counts as crossing midnight when zp is "i" and
                                        // its start time of day is not earlier than its end time
                                        // of day, e.g. 22:00 to 06:00.
                                        if (zaznamy_pres_pulnoc.Count() > 0)
                                        {
                                            List<dch_zaznam> zaznam_next_day = (List<dch_zaznam>)boss[den.AddDays(1).ToShortDateString()];
                                            if (zaznam_next_day != null)
                                            {
                                                zaznam.AddRange(zaznam_next_day.FindAll(delegate (dch_zaznam x)
                                                {
                                                    if (x.zp == "i" && dchKodyPrestPortal.Exists(pr => pr.kod == x.kod))
                                                    {
                                                        // Only next-day break records starting before the
                                                        // latest end among the overnight records are
                                                        // borrowed. With an overnight shift ending 06:00, a
                                                        // break at 03:00 is taken and one at 10:00 is not.
                                                        return x.hod_od < zaznamy_pres_pulnoc.Max(y => y.hod_do.Value);
                                                    }
                                                    return false;
                                                }
                                                ));
                                            }

                                        }

                                        // When any PlanFond code exists, the day keeps only
                                        // records whose code carries ident 11. Otherwise all
                                        // records go to GetFond.
                                        if (dchKodyFond.Count > 0)
                                        {
                                            zaznam = zaznam.FindAll(delegate (dch_zaznam x)
                                            {
                                                return dchKody.Exists(y => y.kod == x.kod && y.idents.Contains(11));
                                            });
                                        }

                                        // The shift start (HHmm) and shift label come from the
                                        // first record whose code lacks ident 2. The label is zk
                                        // cut to two characters, e.g. "RAN" gives "RA".
                                        foreach (dch_zaznam dz in zaznam.FindAll(delegate (dch_zaznam x) { return dchKody.Exists(y => y.kod == x.kod && !y.idents.Contains(2)); }))
                                        {
                                            pom = pom == "0000" ? dz.hod_od.Value.Hour.ToString("00") + dz.hod_od.Value.Minute.ToString("00") : pom;
                                            smena = smena == "" ? (dz.zk.Length > 2 ? dz.zk.Substring(0, 2) : dz.zk) : smena;
                                        }

                                        Hashtable zaz_den = new Hashtable();
                                        zaz_den.Add(strDen, zaznam);
                                        int hod = 0;
                                        int min = 0;
                                        // Converts the decimal contract to hours and minutes, e.g.
                                        // 7.5 gives 7 and 30, passed to GetFond as 07:30.
                                        AlriDor.Funkce.F_DateTime.DobaDecNaHodMin(hod_uvazek, ref hod, ref min);
                                        if (dchKodyFond.Count > 0)
                                        {
                                            odprac += AlriDor.Funkce.F_DateTime.TimeSpanToDecimal(GetFond(dchKody, SmenaHashToList(zaz_den), new TimeSpan(hod, min, 0), true), "h");
                                        }
                                        else
                                        {
                                            odprac += AlriDor.Funkce.F_DateTime.TimeSpanToDecimal(GetFond(dchKody, SmenaHashToList(zaz_den), new TimeSpan(hod, min, 0), false), "h");
                                        }

                                        // Days whose computed hours are 0 or less get no row. A
                                        // start still at "0000" is stored as NULL in zac_sm.
                                        if (odprac > 0)
                                        {
                                            pom = pom == "0000" ? null : pom;
                                            SqlPrikaz.ExecuteNonQuery("INSERT INTO indiv_kal_dny ( cis_rozvrhu, kal_den, pocet_hodin, zac_sm, smena ) VALUES ( " + SqlPrikaz.ValueToString(akt_cis_rozv) + ", " + SqlPrikaz.ValueToString(dat) + ", " + SqlPrikaz.ValueToString(odprac) + ", " + SqlPrikaz.ValueToString(pom) + ", " + SqlPrikaz.ValueToString(smena) + " )");
                                        }
                                    }
                                }

                                // The process log entry is written inside the same transaction as
                                // the calendar rows.
                                UpdateProcess(obdobi, o.os_c, o.c_p, DchPlanProces.export_kalendare);
                            }
                        }
                        else
                        {
                            // Employments not found by ResetIndivKal are only listed; their
                            // transaction still commits.
                            osnenalezene.Add(o);
                        }

                        // Cached entries whose keys start with "PlanovaniSmen_FondyZamcu_" are
                        // dropped after each employment, so the next read sees the newly written
                        // calendar.
                        CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_FondyZamcu_");
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes only this employment. Break stops the remaining
                        // employments, and the error text is appended to Message.
                        SqlPrikaz.Rollback();
                        Message = Message + ExceptionUtility.HtmlEncode(ex);
                        break;
                    }
                    finally
                    {
                        // Commit is called on both paths, including after the rollback in the
                        // catch block.
                        SqlPrikaz.Commit();
                    }
                } //using trans
            }

            // The summary is built only when no error or earlier text is in Message. If an error
            // broke the loop, ClearCache is skipped.
            if (string.IsNullOrEmpty(Message))
            {
                string ois_e_s = "";
                foreach (os_c_key o in osnalezene)
                {
                    ois_e_s = ois_e_s + o.os_c.ToString() + ", ";
                }
                ois_e_s = ois_e_s.Length > 0 ? ois_e_s.Substring(0, ois_e_s.Length - 2) : ois_e_s;

                Message = ReadGlobalResource.ZmenaTextu("[%Bylo založeno {0} individuálních kalendářů osobním číslům%]: {1}", ret, ois_e_s);
                string ois_ne_s = "";
                foreach (os_c_key o in osnenalezene)
                {
                    ois_ne_s = ois_ne_s + o.os_c.ToString() + ", ";
                }
                ois_ne_s = ois_ne_s.Length > 0 ? ois_ne_s.Substring(0, ois_ne_s.Length - 2) : ois_ne_s;
                // Both lists are joined with ", " and the trailing separator is trimmed. The
                // second paragraph is added only when some employment lacked an individual
                // calendar.
                Message = Message + (ois_ne_s.Length > 0 ? ReadGlobalResource.ZmenaTextu("<br /><br />[%Osobním číslům {0} nemohly být založeny individuální kalendáře, protože u pracovního poměru nemají nastaven typ kalendéře na hodnotu \"Individuální kalendář\"%]", ois_ne_s) : "");
                ClearCache();
            }

            return ret;
        }

        /// <summary>
        /// Returns the schedule number held in the employment's smena column when typ_kal is 9, and
        /// 0 otherwise. For a nonzero number it first deletes that schedule's indiv_kal_dny rows
        /// for every day of the period's month.
        /// </summary>
        private static short ResetIndivKal(DateTime obdobi, decimal os_cislo, short cislo_pom, ref DataRow[] prac_pom_oc)
        {
            short ret = 0;

            if (GetNullOrData.GetInt16((prac_pom_oc.Count() > 0) ? prac_pom_oc[0]["typ_kal"] : null, ((short)0)) == 9)
            {
                // With typ_kal 9 but smena missing or 0, nothing is deleted and 0 is returned.
                ret = GetNullOrData.GetInt16((prac_pom_oc.Count() > 0) ? prac_pom_oc[0]["smena"] : null, ((short)0));
                if (ret != 0)
                {
                    DateTime od = obdobi.PrvniDen();
                    DateTime? @do = od.PosledniDen();
                    SqlPrikaz.ExecuteNonQuery("DELETE FROM indiv_kal_dny WHERE cis_rozvrhu = " + SqlPrikaz.ValueToString(ret) + " AND kal_den >= " + SqlPrikaz.ValueToString(od) + " AND kal_den <= " + SqlPrikaz.ValueToString(@do));
                }
            }

            return ret;
        }

        /// <summary>
        /// Replaces attendance for the month with the plan for each selected employment.
        /// Employments with an existing attendance request are excluded, and all writes share one
        /// transaction. Returns the count of employments whose plan was written.
        /// </summary>
        public static int ExportDoDoch(DateTime obdobi, List<os_c_key> os_cisla, ref string Message)
        {
            int ret = 0;

            foreach (os_c_key o in os_cisla)
            {
                if (obdobi < _getAktObdobi(o.os_c))
                {
                    Message = ReadGlobalResource.ZmenaTextu("[%Z uzavřeného období {0} osobního čísla {1} již nelze exportovat. Aktuální období pro toto osobní číslo je {2}%]", obdobi.ToShortDateString(), o.os_c, _getAktObdobi(o.os_c).ToShortDateString());
                    return ret;
                }
            }

            // The comparer decides key equality for Intersect and Except below.
            var os_cisla_ep = new os_c_key_EqualityComparer();

            //vyloučení os. čísel, pro které existuje požadavek
            var poz = new Pozadavky.PozadavekSeznam();
            // Loads requests of the "dochazka" kind for the period and reduces each one to an
            // os_c_key.
            var qq = poz.Retrieve(0, "vse", "dochazka", "vse", DateTime.MinValue, DateTime.MaxValue, obdobi.PrvniDen(), obdobi.PosledniDen(), null, "vsebp", "r,o").AsEnumerable().Select(x => new os_c_key(GetNullOrData.GetDecimal(x["os_cislo"]).Value, GetNullOrData.GetInt16(x["cislo_pom"]).Value)).ToList();
            var os_cisla_req = os_cisla.Intersect(qq, os_cisla_ep);
            string req_info = null;
            if (os_cisla_req.Count() > 0)
            {
                // Excluded employments are named in req_info, which later opens the success
                // message.
                os_cisla = os_cisla.Except(os_cisla_req, os_cisla_ep).ToList();
                string req_cis = string.Join(", ", os_cisla_req.Select(x => x.os_c).Distinct().OrderBy(x => x));
                req_info += ReadGlobalResource.ZmenaTextu("[%Vybraná data obsahují pracovní poměry zaměstnanců, pro které již existuje běžící nebo schválený požadavek na schválení docházky.%] <b>[%Těmto zaměstnancům již není možné exportovat Plán směn do docházky:%]</b><br />{0}<br /><br />", req_cis);
            }

            // Only records whose codes pass the "!PlanFond" filter are written to attendance.
            List<dch_kod> dchKody = PlanovaniSmen.GetDochKody("!PlanFond", 1);
            List<dch_kod> dchKodyPrest = GetDochKody("break");
            List<dch_kod> dchKodyOdpracIPlan = GetDochKody("work&&plan");
            string ois_str = "";
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // All reads and writes below share this single transaction, unlike the
                    // per-employment transactions in ExportDoIndPlan.
                    var plany = GetPlanySmen(obdobi, false, os_cisla, null, true);

                    // The record range starts one day before the period and runs past its end, so
                    // shifts crossing the month boundaries are available to OmezitPlanZamce.
                    var zazIDP = PlanovaniSmen.GetZaznamyDchPlan(obdobi.PrvniDen().AddDays(-1), obdobi.AddMonths(1).AddDays(1), os_cisla);

                    foreach (PlanovaniSmen.PlanSmen plan in plany)
                    {
                        var oc = os_cisla.Find(x => x.os_c == plan.os_cislo && x.c_p == plan.cislo_pom);
                        if (oc != null)
                        {

                            // Existing attendance in the range is deleted even when the employment
                            // has no plan records, so it ends up empty for the period.
                            Dch_Casy.DbDelete(0, oc.os_c, oc.c_p, obdobi.PrvniDen(), obdobi.AddMonths(1).PosledniDenMinuta());

                            ret++;
                            ois_str = ois_str + oc.os_c.ToString() + ", ";

                            //zapsání zaznamu do dochazky
                            Object BossObj = zazIDP[oc.os_c.ToString() + "_" + oc.c_p.ToString()];
                            if (BossObj != null)
                            {
                                Hashtable boss = (Hashtable)BossObj;

                                // Cuts the plan to the window from the period's first day to the
                                // same day a month later, using the break and work codes.
                                var smenaL = PlanovaniSmen.OmezitPlanZamce(boss, obdobi.PrvniDen(), obdobi.PrvniDen().AddMonths(1), dchKodyPrest, dchKodyOdpracIPlan);

                                var s = PlanovaniSmen.SmenaHashToList(smenaL).FindAll(x => dchKody.Exists(y => y.kod == x.kod));

                                List<dch_zaznam> sRozdeleno = new List<dch_zaznam>();
                                // The split pieces are sorted by start so _zapisToDoch writes them
                                // in chronological order.
                                rozdelIntervaly(s, ref sRozdeleno);
                                sRozdeleno.Sort((x, y) => x.hod_od.Value.CompareTo(y.hod_od.Value));
                                foreach (dch_zaznam z in sRozdeleno)
                                {
                                    _zapisToDoch(z, oc.os_c, oc.c_p, plan.prac_str);
                                }
                            }

                            // The export is logged even when no records were written.
                            PlanovaniSmen.UpdateProcess(obdobi, oc.os_c, oc.c_p, PlanovaniSmen.DchPlanProces.export_dochazka);
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Any failure rolls back every employment, appends the message, and rethrows
                    // wrapped in PlanSmenException. The finally block still calls Commit.
                    SqlPrikaz.Rollback();
                    Message = Message + ex.Message;
                    throw new PlanSmenException(ReadGlobalResource.ZmenaTextu("[%Při vkládání docházky došlo k chybě%]"), ex);
                }
                finally
                {
                    SqlPrikaz.Commit();
                }
            } //using trans

            // req_info may be null; the string concatenation then yields just the count text.
            if (string.IsNullOrEmpty(Message))
            {
                Message = req_info;
                ois_str = ois_str.Length > 0 ? ois_str.Substring(0, ois_str.Length - 2) : ois_str;
                // SkloneniPodleCisla picks the Czech singular, few or many form by ret. For
                // example, 3 selects "osobní čísla".
                Message = Message + ReadGlobalResource.ZmenaTextu("[%Docházka byla smazána a vyplněna pro%] {0} {2}: {1}", ret, ois_str, AlriDor.Funkce.F_String.SkloneniPodleCisla((long)ret, ReadGlobalResource.ZmenaTextu("[%osobní číslo%]"), ReadGlobalResource.ZmenaTextu("[%osobní čísla%]"), ReadGlobalResource.ZmenaTextu("[%osobních číslel%]")));
            }

            return ret;
        }

        /// <summary>
        /// Writes no data; it only logs an export_externi process entry for every employment and
        /// reports how many were marked.
        /// </summary>
        public static int ExportDoExterSystem(DateTime obdobi, List<os_c_key> os_cisla, ref string Message)
        {
            int ret = 0;

            foreach (os_c_key o in os_cisla)
            {
                if (obdobi < _getAktObdobi(o.os_c))
                {
                    Message = ReadGlobalResource.ZmenaTextu("[%Z uzavřeného období {0} osobního čísla {1} již nelze exportovat. Aktuální období pro toto osobní číslo je {2}%]", obdobi.ToShortDateString(), o.os_c, _getAktObdobi(o.os_c).ToShortDateString());
                    return ret;
                }
            }

            string sMess = "";
            // Every key is counted and logged without checking whether it has any plan.
            os_cisla.ForEach(x =>
            {
                sMess = sMess + x.os_c.ToString() + ", ";
                ret++;
                PlanovaniSmen.UpdateProcess(obdobi, x.os_c, x.c_p, DchPlanProces.export_externi);
            });
            if (string.IsNullOrEmpty(Message))
            {
                sMess = sMess.Length > 0 ? sMess.Substring(0, sMess.Length - 2) : sMess;
                Message = ReadGlobalResource.ZmenaTextu("[%Byl zadán příkaz pro export do externího systému pro {0}: {1}%]", ret.ToString().SkloneniPodleCisla("[%osobní číslo%]", "[%osobní čísla%]", "[%osobních čísel%]"), sMess);
            }

            return ret;
        }

        /// <summary>
        /// Logs a plan action and returns the row id. For update_plan and update_smeny an existing
        /// row with the same period, employment and action is reused, and only its time, user and
        /// login are refreshed. Other actions always insert a new row.
        /// </summary>
        public static int UpdateProcess(DateTime obdobi, decimal os_cislo, short cislo_pom, DchPlanProces akce)
        {
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("obdobi", DbType.DateTime, obdobi),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("akce", DbType.String, akce.ToString()),
                new VelmeZo("cas", DbType.String, DateTime.Now.ToString17()),
                new VelmeZo("uzivatel", DbType.Decimal, Globals.OsCisloAktUser),
                new VelmeZo("login", DbType.String, Globals.User)
            };

            if (akce == DchPlanProces.update_plan || akce == DchPlanProces.update_smeny)
            {
                // The lookup uses only @obdobi, @os_cislo, @cislo_pom and @akce from the shared
                // parameter list.
                int? id = SqlPrikaz.ExecuteScalar<int?>("SELECT id FROM dch_plan_proc WHERE obdobi = @obdobi AND os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND akce = @akce", 0, ref pp);

                // A missing row or id 0 falls through to an insert.
                if (id.HasValue && id.Value != 0)
                {
                    SqlPrikaz.ExecuteNonQuery("UPDATE dch_plan_proc SET cas = @cas, uzivatel = @uzivatel, login = @login WHERE id = " + SqlPrikaz.ValueToString(id.Value), ref pp, true);
                    return id.Value;
                }
            }

            // InsertWithSerial fills the {0} placeholder with a new id from the dch_plan_proc
            // serial and returns it.
            return SqlPrikaz.InsertWithSerial("INSERT INTO dch_plan_proc(id, obdobi, os_cislo, cislo_pom, akce, cas, uzivatel, login) VALUES({0}, @obdobi, @os_cislo, @cislo_pom, @akce, @cas, @uzivatel, @login)", "dch_plan_proc", "id", ref pp, true);
        }

        /// <summary>
        /// Sums flagged records over all employees. Each value in smeny is one employee's day
        /// Hashtable, flattened by SmenaHashToList. A null table gives 0.
        /// </summary>
        public static int SpocitatKonflikty(Hashtable smeny)
        {
            int ret = 0;

            if (smeny != null)
            {
                foreach (object o in smeny.Keys)
                {
                    // Keys are only used to fetch values; their format does not matter here.
                    ret = ret + SpocitatKonfliktyZaOsCislo(SmenaHashToList((Hashtable)smeny[o]));
                }
            }

            return ret;
        }

        /// <summary>
        /// Counts records with a nonzero e flag; an empty list gives 0.
        /// </summary>
        public static int SpocitatKonfliktyZaOsCislo(List<dch_zaznam> smeny)
        {
            int ret = 0;
            foreach (dch_zaznam z in smeny)
            {
                if (z.e != 0) ret++;
            }
            return ret;
        }

        /// <summary>
        /// Counts records with a nonzero l flag, in the same way as the e count.
        /// </summary>
        public static int SpocitatLegislativuZaOsCislo(List<dch_zaznam> smeny)
        {
            int ret = 0;
            foreach (dch_zaznam z in smeny)
            {
                if (z.l != 0) ret++;
            }
            return ret;
        }

        /// <summary>
        /// Writes one record to attendance through PorizeniDen.UpdateDen. An "i" record spanning
        /// two days is split at midnight into two writes. Note that zaznam.hod_od is modified in
        /// place.
        /// </summary>
        static private void _zapisToDoch(dch_zaznam zaznam, decimal os_cislo, short cislo_pom, DateTime dthod_od, DateTime dthod_do, string prac_str)
        {
            // An end at exactly midnight is moved to 23:59:59 of the previous day. A shift 22:00
            // to 00:00 then stays on one day and is written as 22:00 to 24:00.
            if (dthod_do.Hour == 0 && dthod_do.Minute == 0 && dthod_do.Second == 0)
            {
                dthod_do = dthod_do.AddSeconds(-1);
            }

            // Only the day-of-month fields are compared. An end that is exactly midnight cannot
            // reach here, because it was already shifted above.
            if (zaznam.zp == "i" && dthod_od.Day != dthod_do.Day && dthod_do != new DateTime(dthod_do.Year, dthod_do.Month, dthod_do.Day, 0, 0, 0))
            {
                // First part: the start up to midnight of the end day. Inside the recursion that
                // end becomes 23:59:59, so 22:00 to 06:00 writes 22:00 to 24:00 on the start day.
                _zapisToDoch(zaznam, os_cislo, cislo_pom, dthod_od, new DateTime(dthod_do.Year, dthod_do.Month, dthod_do.Day, 0, 0, 0), prac_str);
                // The second part is dated by hod_od, so the record is moved to midnight of the
                // end day. The change stays visible to the caller's object.
                zaznam.hod_od = new DateTime(dthod_do.Year, dthod_do.Month, dthod_do.Day, 0, 0, 0);
                _zapisToDoch(zaznam, os_cislo, cislo_pom, zaznam.hod_od.Value, dthod_do, prac_str);
            }
            else
            {
                // Only hour and minute are passed on; seconds are dropped except for the 23:59:59
                // case below.
                int? hod_od = dthod_od.Hour;
                int? min_od = dthod_od.Minute;
                int? hod_do = dthod_do.Hour;
                int? min_do = dthod_do.Minute;

                // 23:59:59 is stored as 24:00, meaning the interval runs to the end of the day.
                if (dthod_do.Hour == 23 && dthod_do.Minute == 59 && dthod_do.Second == 59)
                {
                    hod_do = 24;
                    min_do = 0;
                }

                // The day comes from zaznam.hod_od rather than dthod_od, so split parts are dated
                // by the record's current start. The record's hod and min go unchanged with every
                // part.
                PorizeniDen.UpdateDen(os_cislo, cislo_pom, zaznam.hod_od.Value, zaznam.kod, hod_od, min_od, hod_do, min_do, (int)zaznam.hod, (int)zaznam.min, prac_str, null, null, null, null, null, "|", "|");
            }
        }
    }
}
