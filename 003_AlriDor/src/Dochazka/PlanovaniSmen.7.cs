/*
 * Flattens overlapping attendance intervals, loads and filters attendance codes, and adds up the
 * time of selected records into working-time totals. rozdelIntervaly is the core: the GetFond and
 * GetFondVybraneKody variants run their records through it, keep the pieces whose code matches a
 * rule, and sum zaznamToSpan over them. _zapisToDoch writes one record to the day data through
 * PorizeniDen.UpdateDen and splits an interval that crosses midnight. GetDochKody stores its code
 * list in the session under a key built from every argument. Both GetDochKody and
 * omezitNaVybranePolozky can narrow results to the user's saved CustomPolozky selection. _getFond,
 * _getFondVO and _getAktObdobi keep per-employee values in the application cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Data;
using System.Data.Common;
using System.Web.Caching;
using System.Drawing;
using Database = Microsoft.Practices.EnterpriseLibrary.Data.Database;
using Newtonsoft.Json;

using AlriDor.Obecne;
using AlriDor.Ciselniky;
using AlriDor.Funkce;
using AlriDor.Exceptions;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {

        /// <summary>
        /// Writes one record into the day data through PorizeniDen.UpdateDen. Only records with zp
        /// "i" are handled as intervals that may cross midnight. Any other record is written in one
        /// call, using its start date as the day. For an interval spanning two days, hod_od on the
        /// passed record is overwritten, so the caller's object ends up starting at midnight of the
        /// second day.
        /// </summary>
        private static void _zapisToDoch(dch_zaznam zaznam, decimal os_cislo, short cislo_pom, string prac_str) 
        {
            if (zaznam.zp == "i") 
            {
                var hod_od = zaznam.hod_od.Value;
                var hod_do = zaznam.hod_do.Value;

                // An end of exactly midnight belongs to the previous day. For example, 08:00 to
                // next-day 00:00 becomes 08:00 to 23:59:59, so the interval is not split and no
                // zero-length piece is written for the next day.
                if (hod_do.Hour == 0 && hod_do.Minute == 0 && hod_do.Second == 0)
                {
                    hod_do = hod_do.AddSeconds(-1);
                }

                // Cuts a midnight-crossing interval into two parts and hands them to the overload
                // that takes explicit bounds. For example, 22:00 to 06:00 becomes 22:00–00:00 and
                // 00:00–06:00. The second part is passed after hod_od on the record has been moved
                // to that midnight.
                if (hod_od.Day != hod_do.Day && hod_do != new DateTime(hod_do.Year, hod_do.Month, hod_do.Day, 0, 0, 0))
                {
                    _zapisToDoch(zaznam, os_cislo, cislo_pom, hod_od, new DateTime(hod_do.Year, hod_do.Month, hod_do.Day), prac_str);
                    zaznam.hod_od = new DateTime(hod_do.Year, hod_do.Month, hod_do.Day, 0, 0, 0);
                    _zapisToDoch(zaznam, os_cislo, cislo_pom, zaznam.hod_od.Value, hod_do, prac_str);
                }
                else
                {
                    int? hod_od_h = hod_od.Hour;
                    int? hod_od_m = hod_od.Minute;
                    int? hod_do_h = hod_do.Hour;
                    int? hod_do_m = hod_do.Minute;

                    // An end of 23:59:59, including a midnight end shifted above, is sent as hour
                    // 24 and minute 0. So 22:00 to next-day 00:00 is written as 22:00–24:00 on the
                    // start day.
                    if (hod_do.Hour == 23 && hod_do.Minute == 59 && hod_do.Second == 59)
                    {
                        hod_do_h = 24;
                        hod_do_m = 0;
                    }

                    PorizeniDen.UpdateDen(os_cislo, cislo_pom, zaznam.hod_od.Value, zaznam.kod,
                    hod_od_h, hod_od_m, hod_do_h, hod_do_m,
                    (int)zaznam.hod, (int)zaznam.min,
                    prac_str, null, null, null, null, null, "|", "|");
                }
            }
            else
            {
                // hod_od must have a value here, since its Value is read first. hod_do may be
                // null, in which case its hour and minute are passed to UpdateDen as null.
                var hod_od = zaznam.hod_od.Value;
                int? hod_od_h = zaznam.hod_od == null ? null : (int?)zaznam.hod_od.Value.Hour;
                int? hod_od_m = zaznam.hod_od == null ? null : (int?)zaznam.hod_od.Value.Minute;
                int? hod_do_h = zaznam.hod_do == null ? null : (int?)zaznam.hod_do.Value.Hour;
                int? hod_do_m = zaznam.hod_do == null ? null : (int?)zaznam.hod_do.Value.Minute;

                PorizeniDen.UpdateDen(os_cislo, cislo_pom, zaznam.hod_od.Value, zaznam.kod,
                    hod_od_h, hod_od_m, hod_do_h, hod_do_m,
                    (int)zaznam.hod, (int)zaznam.min,
                    prac_str, null, null, null, null, null, "|", "|");                
            }
        }

        /// <summary>
        /// Returns a new list holding the Clone result of each record, in the same order. An empty
        /// input gives an empty list.
        /// </summary>
        private static List<dch_zaznam> _cloneList(List<dch_zaznam> list)
        {
            var ret = new List<dch_zaznam>();
            foreach (var zaznam in list)
            {
                var newz = (dch_zaznam)zaznam.Clone();
                ret.Add(newz);
            }
            return ret;
        }        

        /// <summary>
        /// Records with pl 0 and pl 1 are flattened separately, so intervals of one group never cut
        /// those of the other. The pl 1 pieces are appended after the pl 0 pieces, and records with
        /// any other pl value are left out. Because the pl 1 pieces are built in their own list,
        /// the duplicate-id check in _pridejInt does not see pieces of the other group. Results are
        /// appended to rozdelene_itervaly, which is not cleared first.
        /// </summary>
        public static void rozdelIntervaly(List<dch_zaznam> vplist, ref List<dch_zaznam> rozdelene_itervaly)
        {
            if (vplist.Exists(x => x.pl == 1))
            {
                List<dch_zaznam> pp_itervaly = new List<dch_zaznam>();
                rozdelIntervaly(vplist, ref rozdelene_itervaly, false);
                rozdelIntervaly(vplist, ref pp_itervaly, true);
                rozdelene_itervaly.AddRange(pp_itervaly);
            }
            else
            {
                rozdelIntervaly(vplist, ref rozdelene_itervaly, false);
            }
        }

        /// <summary>
        /// Flattens overlapping interval records (zp "i") so each moment belongs to one record.
        /// Where intervals overlap, the later-starting one wins, and an earlier interval that
        /// outlasts it resumes after it ends. Example: A 08:00–16:00 with B 10:00–12:00 gives A
        /// 08:00–10:00, B 10:00–12:00 and A 12:00–16:00. With A 08:00–12:00 and B 10:00–14:00, the
        /// result is A 08:00–10:00 and B 10:00–14:00.
        /// </summary>
        public static void rozdelIntervaly(List<dch_zaznam> vplist, ref List<dch_zaznam> rozdelene_itervaly, bool planpromzdy)
        {
            List<dch_zaznam> list = _cloneList(vplist.FindAll(x => planpromzdy ? x.pl == 1 : x.pl == 0));

            var nowork = list.FindAll(x => x.zp == "i");
            var work = list.FindAll(x => x.zp != "i");

            if (nowork.Count > 0)
            {
                // The sort by start is required, because the loop always emits the first element
                // next and relies on Find returning the earliest overlapping start. Every interval
                // record needs hod_od set.
                nowork.Sort((x, y) => x.hod_od.Value.CompareTo(y.hod_od.Value));
                var pracstack = new Stack<dch_zaznam>();
                var vpl = new List<dch_zaznam>();

                foreach (var zaznam in nowork)
                {
                    // Only one record per start time is kept. Of several intervals sharing a
                    // start, the one that comes first after sorting is used and the others produce
                    // no pieces.
                    if (!vpl.Exists(x => x.hod_od == zaznam.hod_od))
                        vpl.Add(zaznam);
                }

                while (vpl.Count > 0)
                {
                    var zaznam = vpl.First();
                    // Removes the current record by id, which also drops any other queued entry
                    // with the same id.
                    vpl.RemoveAll(x => x.id == zaznam.id);
                    // Because vpl is sorted, this finds the earliest remaining interval that
                    // starts before the current one ends, that is, the first overlap.
                    var next = vpl.Find(x => x.hod_od.Value < zaznam.hod_do.Value);
                                        
                    if (next != null)
                    {
                        // The current record is cut off where the overlapping one starts. It is
                        // kept on the stack so it can resume if it ends after that one.
                        _pridejInt(zaznam, zaznam.hod_od.Value, next.hod_od.Value, ref rozdelene_itervaly);
                        pracstack.Push(zaznam);
                    }
                    else
                    {
                        _pridejInt(zaznam, zaznam.hod_od.Value, zaznam.hod_do.Value, ref rozdelene_itervaly);
                        // Unwinds the interrupted records, latest first. Those ending at or before
                        // the current end are fully covered and discarded. The first one that ends
                        // later restarts at the current end and is re-inserted in start order.
                        // Records still on the stack wait for a later unwind.
                        while (pracstack.Count > 0)
                        {
                            var neworkzaznam = pracstack.Pop();
                            if (neworkzaznam.hod_do.Value > zaznam.hod_do.Value)
                            {
                                neworkzaznam.hod_od = zaznam.hod_do;
                                vpl.Add(neworkzaznam);
                                vpl.Sort((x, y) => x.hod_od.Value.CompareTo(y.hod_od.Value));
                                break;
                            }
                        }
                    }
                }
            }
            
            // Non-interval records are not cut; a Clone of each is appended after all interval
            // pieces.
            foreach (var zaznam in work)
            {
                var cas_od = zaznam.hod_od.Value;
                var newz = (dch_zaznam)zaznam.Clone();
                rozdelene_itervaly.Add(newz);
            }
        }

        /// <summary>
        /// Appends a Clone of the record with the given bounds. If the result already holds a piece
        /// with the same positive id, uv and pr are set to 0 on the new piece. A record split into
        /// several pieces therefore keeps them only on its first piece, while records with id 0 or
        /// below keep them on every piece.
        /// </summary>
        private static void _pridejInt(dch_zaznam zaznam, DateTime dthod_od, DateTime dthod_do, ref List<dch_zaznam> rozdelene_itervaly)
        {
            var newz = (dch_zaznam)zaznam.Clone();
            newz.hod_od = dthod_od;
            newz.hod_do = dthod_do;
            if (rozdelene_itervaly.Exists(x => x.id == newz.id && x.id > 0))
            {
                newz.uv = 0;
                newz.pr = 0;
            }
            rozdelene_itervaly.Add(newz);
        }

        public static List<dch_kod> GetDochKody(string typ)
        {
            // Default call: no portal or prestavka filter, no employee list, no saved-selection
            // filter and no empty first row.
            return GetDochKody(typ, null, null, false, false);
        }

        /// <summary>
        /// Codes of the kind; aktivni 1 keeps only codes valid today, vAplikaciZadano 1 only codes entered in the
        /// application (not at a terminal).
        /// </summary>
        public static List<dch_kod> GetDochKody(string typ, short aktivni, short vAplikaciZadano = 0)
        {
            return GetDochKody(typ).FindAll(x =>
            {
                // Codes missing from Globals.DchKody are always excluded. A null PlatnostDo counts
                // as having no end date, and a code valid until today is still kept.
                var k = Globals.DchKody.Polozky.FirstOrDefault(p => p.Vyr_kod == x.kod);
                return k != null && (aktivni != 1 || k.PlatnostDo == null || k.PlatnostDo >= DateTime.Today) && (vAplikaciZadano != 1 || !k.Terminal);
            });
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<dch_kod> GetDochKody(string typ, short? portal, short? prestavka = null, bool jenVybrane = false, bool emptyRow = false)
        {
            // Same as the full overload with os_cisla null, so codes come from a single
            // KodZkratkaNazev call without employee arguments.
            return GetDochKody(typ, portal, null, prestavka, jenVybrane, emptyRow);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<dch_kod> GetDochKody(string typ, short? portal, List<os_c_key> os_cisla, short? prestavka = null, bool jenVybrane = false, bool emptyRow = false)
        {
            // Session cache key built from every argument. For os_cisla only the list's
            // GetHashCode enters the key, and List<T> keeps the default reference-based hash. An
            // equal list built anew therefore gets a different key and the codes are loaded again.
            // Repeated calls with the same arguments return the stored list, including the empty
            // row when emptyRow was set.
            String name = "PlanovaniSmen_GetDochKody_" + typ + "_" + portal + "_" + (os_cisla != null ? os_cisla.GetHashCode().ToString() : "null") + "_" + prestavka + "_" + jenVybrane + "_" + emptyRow;
            var cached = SessionInfo.GetVariable(name) as List<dch_kod>;
            if (cached != null) return cached;

            var ret = new List<dch_kod>();

            if (os_cisla == null)
            {
                ret = toDchKod(CisDchKody.KodZkratkaNazev("P", false, typ, portal, prestavka));
            }
            else
            {
                os_cisla.ForEach(x =>
                {
                    // Codes are loaded for each employee and employment pair (os_c, c_p) and
                    // merged. Distinct removes repeats as dch_kod's equality decides them.
                    ret.AddRange(toDchKod(CisDchKody.KodZkratkaNazev("P", false, typ, portal, prestavka, x.os_c, x.c_p)));
                });
                ret = ret.Distinct().ToList();
            }

            if (jenVybrane)
            {
                // The one-element array only fixes the anonymous type {kod, ch} that
                // DeserializeAnonymousType needs. Clear then leaves an empty list of that type.
                var saved = new[] { new { kod = 0, ch = false } }.ToList();
                saved.Clear();
                try
                {
                    // The selection is the CustomPolozky setting of the current or represented
                    // user for PlanovaniSmen.aspx, stored as zipped Base64 JSON. Any exception
                    // while loading, unpacking or parsing is swallowed, and saved stays the empty
                    // list.
                    var json = ObjSetting.LoadValue(Globals.OsCisloAktUserNeboZastupovany, "PlanovaniSmen.aspx", "CustomPolozky")?.UnZipFromBase64();
                    saved = JsonConvert.DeserializeAnonymousType(json, saved);
                }
                catch
                { }

                // A code is kept only if it appears in the selection with ch true. An empty
                // selection, including one left by a failed load, removes every code. Only a
                // parsed JSON null (saved == null) keeps all codes.
                ret = ret.FindAll(x =>
                {
                    if (saved != null && saved.Exists(s => s.kod == x.kod && s.ch))
                        return true;
                    if (saved != null)
                        return false;
                    return true;
                });
            }

            // Sorting happens before the empty row is inserted, so the blank entry always stays at
            // index 0.
            ret = ret.OrderBy(x => x.poradi).ThenBy(y => y.kod).ToList();

            if (emptyRow)
            {
                ret.Insert(0, new dch_kod());
            }

            SessionInfo.SetVariable(name, ret);

            return ret;
        }


        /// <summary>
        /// Maps each row to a dch_kod, in row order. Missing kod, ident and poradi become 0, and
        /// plan and prestavka become false; mzd_kod, ident2 and ident3 are read without a default.
        /// Convert.ToInt16 throws OverflowException if kod is outside the short range.
        /// </summary>
        public static List<dch_kod> toDchKod(DataTable table)
        {
            var list = new List<dch_kod>();
            foreach (DataRow row in table.Rows)
            {
                var dchKod = new dch_kod();

                dchKod.kod = Convert.ToInt16(GetNullOrData.GetInt32(row["kod"], 0));
                dchKod.zkratka = GetNullOrData.GetString(row["zkratka"]);
                dchKod.zpusob = GetNullOrData.GetString(row["zpusob"]);
                dchKod.mzd_kod = GetNullOrData.GetInt16(row["mzd_kod"]);
                dchKod.ident = GetNullOrData.GetInt16(row["ident"], 0);
                dchKod.ident2 = GetNullOrData.GetInt16(row["ident2"]);
                dchKod.ident3 = GetNullOrData.GetInt16(row["ident3"]);
                dchKod.poradi = GetNullOrData.GetInt16(row["poradi"], 0);
                dchKod.plan = GetNullOrData.GetBool(row["plan"], false);
                dchKod.prestavka = GetNullOrData.GetBool(row["prestavka"], false);
                // A colour is set only when its column has text. The stored value is prefixed with
                // "#", passed through AplikujBarvu and written as an HTML colour string; otherwise
                // back_color and fore_color keep their initial value.
                if (!string.IsNullOrEmpty(GetNullOrData.GetString(row["barva_back"])))
                {
                    dchKod.back_color = ColorTranslator.ToHtml(AplikujBarvu("#" + GetNullOrData.GetString(row["barva_back"], "", true)));
                }
                if (!string.IsNullOrEmpty(GetNullOrData.GetString(row["barva_fore"])))
                {
                    dchKod.fore_color = ColorTranslator.ToHtml(AplikujBarvu("#" + GetNullOrData.GetString(row["barva_fore"], "", true)));
                }
                dchKod.nazev = GetNullOrData.GetString(row["nazev"], "", true);

                list.Add(dchKod);
            }
            return list;
        }

        /// <summary>
        /// Filters records by the same saved CustomPolozky selection as GetDochKody with
        /// jenVybrane. A record stays only if its kod is selected with ch true. A load that throws
        /// leaves an empty selection, which removes every record, and only a parsed JSON null keeps
        /// all. FindAll returns a new list, so the caller's list is not changed.
        /// </summary>
        public static List<dch_zaznam> omezitNaVybranePolozky(List<dch_zaznam> list)
        {
            var saved = new[] { new { kod = 0, ch = false } }.ToList();
            saved.Clear();
            try
            {
                var json = ObjSetting.LoadValue(Globals.OsCisloAktUserNeboZastupovany, "PlanovaniSmen.aspx", "CustomPolozky")?.UnZipFromBase64();
                saved = JsonConvert.DeserializeAnonymousType(json, saved);
            }
            catch
            { }

            list = list.FindAll(x =>
            {
                if (saved != null && saved.Exists(s => s.kod == x.kod && s.ch))
                    return true;
                if (saved == null)
                    return true;
                return false;
            });

            return list;
        }

        
        /// <summary>
        /// Sums the flattened pieces whose code is in dchKody and carries a qualifying ident. For
        /// the normal fond, that is any ident from 4 to 10, or from 500 to 582 except 520. For
        /// pro_mzdy, it is ident 11 on a code without ident 2. Each piece is measured by
        /// zaznamToSpan against skutecny_uvazek. A null list gives zero, and overlaps within one pl
        /// group count once because they are split first.
        /// </summary>
        public static TimeSpan GetFond(List<dch_kod> dchKody, List<dch_zaznam> listpuv, TimeSpan skutecny_uvazek, bool pro_mzdy = false)
        {
            TimeSpan ret = new TimeSpan();
            if (listpuv != null)
            {
                var rozdelene_itervaly = new List<dch_zaznam>();
                rozdelIntervaly(listpuv, ref rozdelene_itervaly);

                rozdelene_itervaly.FindAll(x =>
                {
                    if (!pro_mzdy)
                        return dchKody.Exists(y => y.kod == x.kod && y.idents.Any(i => (i >= 4 && i <= 10) || (i >= 500 && i <= 582 && i != 520)));
                    else
                        return dchKody.Exists(y => y.kod == x.kod && y.idents.Contains(11) && !y.idents.Contains(2));
                })
                .ForEach(zaznam =>
                {
                    ret = ret.Add(zaznamToSpan(zaznam, skutecny_uvazek));
                });
            }
            return ret;
        }

        /// <summary>
        /// Selects pieces as the overload above does. Each piece is then measured with
        /// zaznamToSpan, given all dchKody, pom_zal_values and the list of selected pieces as
        /// context.
        /// </summary>
        public static TimeSpan GetFond(List<dch_kod> dchKody, List<dch_zaznam> listpuv, List<StrPracPomValues> pom_zal_values, bool pro_mzdy = false)
        {
            TimeSpan ret = new TimeSpan();
            if (listpuv != null)
            {
                var rozdelene_itervaly = new List<dch_zaznam>();
                rozdelIntervaly(listpuv, ref rozdelene_itervaly);

                var tmpRozdeleneInt = rozdelene_itervaly.FindAll(x =>
                {
                    if (!pro_mzdy)
                        return dchKody.Exists(y => y.kod == x.kod && y.idents.Any(i => (i >= 4 && i <= 10) || (i >= 500 && i <= 582 && i != 520)));
                    else
                        return dchKody.Exists(y => y.kod == x.kod && y.idents.Contains(11) && !y.idents.Contains(2));
                });

                foreach (var zaznam in tmpRozdeleneInt)
                {
                    ret = ret.Add(zaznamToSpan(zaznam, dchKody, pom_zal_values, tmpRozdeleneInt));
                }
            }
            return ret;
        }

        /// <summary>
        /// Fond of a plan held as a Hashtable. SmenaHashToList turns the plan into records, which
        /// are flattened. Pieces whose code has an ident from 4 to 10, or equal to 234, are summed
        /// with the one-argument zaznamToSpan. A null plan gives zero.
        /// </summary>
        public static TimeSpan GetFond(List<dch_kod> dchKody, Hashtable planSmen)
        {
            TimeSpan ret = new TimeSpan();
            if (planSmen != null)
            {
                var dt_list = SmenaHashToList(planSmen);
                var rozdelene_itervaly = new List<dch_zaznam>();
                rozdelIntervaly(dt_list, ref rozdelene_itervaly);

                rozdelene_itervaly.FindAll(x =>
                {
                    return dchKody.Exists(y => y.kod == x.kod && y.idents.Any(i => (i >= 4 && i <= 10) || i == 234));
                })
                .ForEach(zaznam =>
                {
                    ret = ret.Add(zaznamToSpan(zaznam));
                });
            }
            return ret;
        }

        /// <summary>
        /// Returns zero when there is no plan or no code is selected; otherwise it converts the
        /// plan and delegates to the list overload.
        /// </summary>
        public static TimeSpan GetFondVybraneKody(List<dch_kod> dchKody, List<dch_kod> dchKodyAll, Hashtable planSmen, List<StrPracPomValues> pom_zal_values)
        {
            TimeSpan ret = new TimeSpan();
            if (planSmen != null && dchKody.Count > 0)
            {
                var dt_list = SmenaHashToList(planSmen);
                return GetFondVybraneKody(dchKody, dchKodyAll, dt_list, pom_zal_values);
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetFond, pieces are selected by code alone, with no ident test. zaznamToSpan
        /// receives dchKodyAll and the whole flattened list rather than only the selected pieces,
        /// so the context includes pieces of unselected codes. An empty record list or code list
        /// gives zero.
        /// </summary>
        public static TimeSpan GetFondVybraneKody(List<dch_kod> dchKody, List<dch_kod> dchKodyAll, List<dch_zaznam> zaznamy, List<StrPracPomValues> pom_zal_values)
        {
            TimeSpan ret = new TimeSpan();
            if (zaznamy.Count > 0 && dchKody.Count > 0)
            {
                var rozdelene_itervaly = new List<dch_zaznam>();
                rozdelIntervaly(zaznamy, ref rozdelene_itervaly);

                var tmpRozdeleneInt = rozdelene_itervaly.FindAll(x =>
                {
                    return dchKody.Exists(y => y.kod == x.kod);
                });

                foreach (var zaznam in tmpRozdeleneInt)
                {
                    ret = ret.Add(zaznamToSpan(zaznam, dchKodyAll, pom_zal_values, rozdelene_itervaly));
                }
            }
            return ret;
        }



        /// <summary>
        /// Returns the working-time fond of one employee and employment from dt_od to dt_do. The
        /// value is cached under a key holding both dates as short date strings, so a cache hit
        /// skips PlanovaniSmenFunkce.Fond.
        /// </summary>
        private static decimal _getFond(decimal os_cislo, short cislo_pom, DateTime dt_od, DateTime dt_do)
        {

            var cacheName = "PlanovaniSmen_FondyZamcu_" +
                os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + dt_od.ToShortDateString() + "_" + dt_do.ToShortDateString();

            decimal? fond = CacheInfo.GetItemFromCache(cacheName) as decimal?;

            if (fond != null)
            {
                return fond.Value;
            }

            decimal fond1, fond2;
            fond1 = fond2 = 0;

            try
            {
                PlanovaniSmenFunkce.Fond(os_cislo, cislo_pom, dt_od, dt_do, out fond1, out fond2);
            }
            catch (PracdnySvatkyException ex)
            {
                // A PracdnySvatkyException is only logged. The method carries on with fond1 and
                // fond2 as they stand (0 unless Fond assigned them before throwing), and that
                // result is cached like a normal one.
                ExceptionUtility.LogProcess(new NoticeException(ReadGlobalResource.ZmenaTextu(
                    "[%Při zjišťování pracovního fondu pro os_cislo={0}, cislo_pom={1}, datum_od={2}, datum_do={3} došlo k chybě%]",
                    os_cislo.ToString(), cislo_pom.ToString(), dt_od.ToShortDateString(), dt_do.ToShortDateString()
                ), ex));
            }
            catch (Exception ex)
            {
                // Any other failure is logged and rethrown wrapped in a NoticeException, and
                // nothing is cached.
                var nex = new NoticeException(ReadGlobalResource.ZmenaTextu(
                    "[%Při zjišťování pracovního fondu pro os_cislo={0}, cislo_pom={1}, datum_od={2}, datum_do={3} došlo k chybě%]",
                    os_cislo.ToString(), cislo_pom.ToString(), dt_od.ToShortDateString(), dt_do.ToShortDateString()
                ), ex);
                ExceptionUtility.LogProcess(nex);
                throw nex;
            }

            // With parameter PlanSmenFondSvatky set to "n", only fond1 counts; any other value
            // adds fond2. For example, fond1 160 and fond2 8 give 160 with "n" and 168 otherwise.
            decimal ret = Parametry.ParametrCti("PlanSmenFondSvatky") == "n" ? fond1 : fond1 + fond2;

            CacheInfo.AddItemToCache(cacheName, ret, cacheTimeout, CacheItemPriority.Normal);

            return ret;
        }

        /// <summary>
        /// Keeps the current period of every requested employee in one dictionary under a single
        /// cache key. On a miss for an employee, Dch_Uzaverka.GetAktObdobi is called, its entry is
        /// added and the whole dictionary is stored again.
        /// </summary>
        private static DateTime _getAktObdobi(decimal os_cislo)
        {
            var data = CacheInfo.GetItemFromCache("PlanovaniSmen_AktObdobi");
            Dictionary<decimal, DateTime> aktobdobi = (data == null ? new Dictionary<decimal, DateTime>() : (Dictionary<decimal, DateTime>)data);
            if (!aktobdobi.ContainsKey(os_cislo))
            {
                aktobdobi.Add(os_cislo, Dch_Uzaverka.GetAktObdobi(os_cislo));
                CacheInfo.AddItemToCache("PlanovaniSmen_AktObdobi", aktobdobi, cacheTimeout, CacheItemPriority.Normal);
            }
            return aktobdobi[os_cislo];
        }

        /// <summary>
        /// Counterpart of _getFond built on PlanovaniSmenFunkce.FondVyrovnavacihoObdobi, keyed by
        /// one date. It shares the key prefix with _getFond, whose keys carry two dates. Exception
        /// handling, the PlanSmenFondSvatky rule and caching work as in _getFond.
        /// </summary>
        private static decimal _getFondVO(ParDoch model, decimal os_cislo, short cislo_pom, DateTime dt)
        {
            var cacheName = "PlanovaniSmen_FondyZamcu_" +
                os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + dt.ToShortDateString();

            decimal? fond = CacheInfo.GetItemFromCache(cacheName) as decimal?;

            if (fond != null)
            {
                return fond.Value;
            }

            decimal fond1, fond2;
            fond1 = fond2 = 0;

            try
            {
                PlanovaniSmenFunkce.FondVyrovnavacihoObdobi(model, os_cislo, cislo_pom, dt, out fond1, out fond2);
            }
            catch (PracdnySvatkyException ex)
            {
                ExceptionUtility.LogProcess(new NoticeException(ReadGlobalResource.ZmenaTextu(
                    "[%Při zjišťování pracovního fondu vyrovnávacího období pro os_cislo={0}, cislo_pom={1}, datum={2} došlo k chybě%]",
                    os_cislo.ToString(), cislo_pom.ToString(), dt.ToShortDateString()
                ), ex));
            }
            catch (Exception ex)
            {
                var nex = new NoticeException(ReadGlobalResource.ZmenaTextu(
                    "[%Při zjišťování pracovního fondu vyrovnávacího období pro os_cislo={0}, cislo_pom={1}, datum={2} došlo k chybě%]",
                    os_cislo.ToString(), cislo_pom.ToString(), dt.ToShortDateString()
                ), ex);
                ExceptionUtility.LogProcess(nex);
                throw nex;
            }

            decimal ret = Parametry.ParametrCti("PlanSmenFondSvatky") == "n" ? fond1 : fond1 + fond2;

            CacheInfo.AddItemToCache(cacheName, ret, cacheTimeout, CacheItemPriority.Normal);

            return ret;
        }

    }
}
