/*
 * Turns grid filter expressions into SQL condition text, and caches per-employee planning data in
 * the shared cache under keys that start with "PlanovaniSmen_". The filter helpers rewrite
 * "it."-prefixed conditions into column expressions and fix decimal commas. The cache helpers all
 * read a key through CacheInfo, build the value on a miss, and store it back with cacheTimeout.
 * The overtime helpers keep one shared entry whose covered date range and employee list grow as
 * callers ask for more. ClearCache and ClearOsCisloFromCache drop these entries, and the last
 * helpers regroup shift records between a list and a hashtable keyed by day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Caching;
using AlriDor.Extensions;
using AlriDor.Data;
using System.Collections;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        #region Private methods

        /// <summary>
        /// Builds a WHERE fragment from filterExpression, using the SELECT list in sql to map each
        /// "it.&lt;name&gt;" to its real column. An empty filter gives "". A non-empty result ends
        /// with " AND ".
        /// </summary>
        private static string _getSqlCondicion(string sql, string filterExpression)
        {
            if (string.IsNullOrEmpty(filterExpression))
                return "";

            // The name filter is matched against surname and first name joined by a space, so
            // "it.jmeno" must be replaced before the column mapping below.
            filterExpression = filterExpression.Replace("it.jmeno", "CONCAT(z.prijmeni, ' ', z.jmeno)");

            // Each AND/OR part holding a double-quoted string, unless it is a DATETIME literal,
            // gets UPPER() around the string and around every dotted identifier. This makes the
            // comparison ignore case on both sides.
            foreach (string sub in filterExpression.Split(new string[] { " AND ", " OR " }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The pattern is greedy, so two quoted strings in one part form a single match
                // running from the first quote to the last.
                Regex rRozd = new Regex("\".*\"");
                if (rRozd.IsMatch(sub) && !sub.Contains("DATETIME"))
                {
                    string zmena = sub;
                    foreach (Match m in rRozd.Matches(sub))
                        zmena = zmena.Replace(m.Value, "UPPER(" + m.Value + ")");

                    //osobni cislo, prostehovac, ...
                    Regex rOCisla = new Regex(@"\w+\.\w+");
                    foreach (Match m in rOCisla.Matches(sub))
                        zmena = zmena.Replace(m.Value, "UPPER(" + m.Value + ")");

                    //neumoznit skupiny prac, ony to jsou ciselniky
                    if (sub.Contains("skup_prac"))
                        zmena = "";

                    //prepsat puvodni subwhere
                    if (zmena != sub)
                        filterExpression = filterExpression.Replace(sub, zmena);
                }
            }

            // From here on, string literals use single quotes, and a DATETIME'...' literal becomes
            // a plain quoted string.
            filterExpression = filterExpression.Replace('"', '\'');
            filterExpression = filterExpression.Replace("DATETIME'", "'");
            // The filter is now split only on AND, so an OR condition stays whole and is mapped as
            // one piece.
            List<string> podminky = filterExpression.Split(new string[] { " AND " }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string where = "";
            // Each SELECT item gives the SQL expression (text before " AS ") and the filter key:
            // the alias, or else the part after the first dot. For example, "z.os_cislo AS cislo"
            // maps "it.cislo" to "z.os_cislo". An item with no alias must contain a dot, or
            // indexing [1] throws.
            foreach (string coma in sql.Replace("SELECT ", "").SplitToList<string>(','))
            {
                string key = "";
                string[] condition_keys = coma.Split(new string[] { " AS " }, StringSplitOptions.RemoveEmptyEntries);
                string sqlkey = condition_keys[0].Trim();
                // The lookahead makes "it.cislo" match only as a whole name, so it does not also
                // match "it.cislo_pom".
                if (condition_keys.Count() == 2)
                    key = "it." + condition_keys[1].Trim() + @"(?=\W|$)";
                else
                    key = "it." + condition_keys[0].Trim().Split('.')[1].Trim() + @"(?=\W|$)";

                Regex r = new Regex(key);
                // A condition is appended once for every SELECT item whose key it mentions.
                foreach (string podm in podminky.FindAll(x => r.IsMatch(x)))
                {
                    string podmSek = podm;
                    // For these numeric columns, a number ending in "m" outside single quotes
                    // loses the "m" and gets a decimal dot. For example, "it.hod_uvazek > 7,5m"
                    // becomes "p.hod_uvazek > 7.5".
                    if (coma.Contains("z.os_cislo") || coma.Contains("p.hod_uvazek") || coma.Contains("p.zak_uvazek") || coma.Contains("mimo.mes"))
                    {
                        Regex REx = new Regex(@"(?<!('.*))\d+,?\d*m(?!(.*'))");
                        foreach (Match m in REx.Matches(podmSek))
                        {
                            string num = m.Value.Replace(',', '.').Replace("m", "");
                            Regex rx = new Regex(@"(?<!('.*))" + m.Value + @"(?!(.*'))");
                            podmSek = rx.Replace(podmSek, num);
                        }
                    }

                    where += r.Replace(podmSek.Trim(), sqlkey) + " AND ";
                }
            }
            return where;
        }
        /// <summary>
        /// Nahradí desetinné čárky v číslech tečkami
        /// </summary>
        private static string _correctFilterQerry(string expression)
        {
            // Splits on the bare text "AND", so any word containing "AND" also splits. Each piece
            // keeps its surrounding spaces when joined again.
            string corr_expression = "";
            if (!string.IsNullOrEmpty(expression))
            {
                foreach (string p in expression.Split(new string[] { "AND" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string s = p;
                    // Only numbers not inside double-quoted text are changed. For example, 7,5
                    // becomes 7.5, while "7,5" in quotes stays as it is.
                    Regex rOC = new Regex(@"(?<!("".*))\d+,?\d*(?!(.*""))");
                    foreach (Match m in rOC.Matches(s))
                    {
                        string num = m.Value.Replace(',', '.');
                        Regex rx = new Regex(@"(?<!("".*))" + m.Value + @"(?!(.*""))");//then replace
                        s = rx.Replace(s, num);
                    }

                    corr_expression += s + " AND ";
                }

                // Removes the " AND " appended after the last piece. An empty or null input
                // returns "".
                corr_expression = corr_expression.CutFromRight(5);//beru posledni AND pryč
            }

            return corr_expression;
        }

        /// <summary>
        /// vybere ze vstupniho filt_expression jen casti, ktere obsahuji keys (vystup tabulka ps_absence_click)
        /// </summary>
        private static string _omezitFiltrExpression(string expression, params string[] keys)
        {
            string omezeny_expression = "";
            if (!string.IsNullOrEmpty(expression))
            {
                // Each piece is kept at most once, because of the break, even when it contains
                // several keys. The pieces are trimmed and joined by " AND ", and the result is ""
                // when nothing matches.
                foreach (string p in expression.Split(new string[] { "AND" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (string key in keys)
                    {
                        if (p.Contains(key))
                        {
                            omezeny_expression += string.IsNullOrEmpty(omezeny_expression) ? "" : " AND ";
                            omezeny_expression += p.Trim();
                            break;
                        }
                    }
                }
            }
            return omezeny_expression;
        }
        #endregion

        #region Cache

        /// <summary>
        /// One cached value per company id, loaded from Obecne.ViceIco.ObdobiPodniku on a miss.
        /// </summary>
        private static DateTime? _getAktMzdObdobi(int id_podniku)
        {
            DateTime? aktMzdObdobi = null;
            string keyCache = "PlanovaniSmen_AktMzdObdobi_" + id_podniku.ToString();
            object tCache = CacheInfo.GetItemFromCache(keyCache);
            if (tCache == null)
            {
                aktMzdObdobi = Obecne.ViceIco.ObdobiPodniku(id_podniku);
                CacheInfo.AddItemToCache(keyCache, aktMzdObdobi, cacheTimeout, CacheItemPriority.Normal);
            }
            else
                aktMzdObdobi = (DateTime)tCache;

            return aktMzdObdobi;
        }
        /// <summary>
        /// Returns hours worked for one employee and relationship within obdobi_od..obdobi_do. The
        /// result is cached under that exact key, while the raw sums for the whole data_od..data_do
        /// range sit in one shared entry.
        /// </summary>
        private static decimal? _getSkutecnost(decimal os_cislo, short cislo_pom, DateTime obdobi_od, DateTime obdobi_do, List<decimal> os_cisla, string kody, DateTime data_od, DateTime data_do)
        {
            decimal? secTime = null;
            // The per-employee key holds only the employee, the relationship and the period dates,
            // so it does not depend on kody or the data range.
            string keyCache = "PlanovaniSmen_skutecnost_" + os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + obdobi_od.ToShortDateString() + "_" + obdobi_do.ToShortDateString();
            object tCache = CacheInfo.GetItemFromCache(keyCache);
            if (tCache == null)
            {
                Dch_kody_suma skuts = new Dch_kody_suma();
                string keyCacheAll = "PlanovaniSmen_skutCache_" + data_od.ToShortDateString() + "_" + data_do.ToShortDateString();
                object tCacheAll = CacheInfo.GetItemFromCache(keyCacheAll);
                if (tCacheAll == null)
                {
                    // When the shared entry is missing, every number in os_cisla is loaded at
                    // once. Later calls for the same range reuse this object.
                    skuts = new Dch_kody_suma(os_cisla, kody, data_od, data_do);
                }
                else
                {
                    // Works on a clone, then adds only the personal numbers not loaded yet before
                    // storing it back. The shared key holds only the two dates.
                    skuts = (tCacheAll as Dch_kody_suma).Clone() as Dch_kody_suma;
                    List<decimal> doScitani = os_cisla.Except(skuts.NactenaOsobniCisla).ToList();
                    if (doScitani.Count() > 0)
                        skuts.Union(doScitani, kody, data_od, data_do);
                }
                CacheInfo.AddItemToCache(keyCacheAll, skuts, cacheTimeout, CacheItemPriority.Normal);

                // Minutes are summed and turned into hours. For example, 450 minutes gives 7.5.
                secTime = (decimal)(skuts.RawData.FindAll(x => x.os_cislo == os_cislo && x.cislo_pom == cislo_pom && x.obdobi >= obdobi_od && x.obdobi <= obdobi_do).Sum(x => x.delka)) / 60;

                CacheInfo.AddItemToCache(keyCache, secTime.Value, cacheTimeout, CacheItemPriority.Normal);
            }
            else
            {
                // On a cache hit, a stored 0 comes back as null. The call that first computed it
                // returns 0.
                secTime = (decimal?)tCache == 0 ? null : (decimal?)tCache;
            }
            return secTime;
        }
        /// <summary>
        /// Returns Dch_Casy totals for the given codes and employees. It returns null when the
        /// clamped range is empty, or when there are no codes or no numbers.
        /// </summary>
        private static Dch_Casy _getSumace(List<decimal> os_cisla, string kody, DateTime data_od, DateTime data_do)
        {
            Dch_Casy sumace = null;
            // Codes may be separated by ',' or '|', and duplicates are dropped.
            List<short> kody_suma = kody.SplitToList<short>(',', '|').Distinct().ToList();

            // The start is never earlier than the date in parameter ps_genAbsenceZPozadavku. If
            // that parameter cannot be parsed, the floor is 1 January 2000. A data_do before the
            // floor therefore returns null.
            DateTime skup_prac_ps_genAbsenceZPoz = Parametry.ParametrCti("ps_genAbsenceZPozadavku").TryParse<DateTime?>() ?? new DateTime(2000, 1, 1);
            data_od = data_od > skup_prac_ps_genAbsenceZPoz ? data_od : skup_prac_ps_genAbsenceZPoz;
            if (data_od > data_do)
                return sumace;

            if (kody_suma != null && kody_suma.Count > 0 && os_cisla != null && os_cisla.Count > 0)
            {
                // Keyed only by the date range, so callers with other codes for the same range
                // share this entry. It grows through the same clone-and-Union steps as the
                // skutecnost cache.
                string keyCache = "PlanovaniSmen_sumace_" + data_od.ToShortDateString() + "_" + data_do.ToShortDateString();
                object tCache = CacheInfo.GetItemFromCache(keyCache);
                if (tCache == null)
                {
                    sumace = new Dch_Casy(os_cisla, null, kody_suma, null, data_od, data_do, "'w'");
                }
                else
                {
                    sumace = (tCache as Dch_Casy).Clone() as Dch_Casy;
                    List<decimal> doScitani = os_cisla.Except(sumace.NactenaOscisla).ToList();
                    if (doScitani.Count() > 0)
                        sumace.Union(doScitani, null, kody_suma, null, data_od, data_do, "'w'");
                }
                CacheInfo.AddItemToCache(keyCache, sumace, cacheTimeout, CacheItemPriority.Normal);
            }
            return sumace;
        }

        /// <summary>
        /// Cached per employee, relationship and period, and filled by
        /// DochazkaFunkce.NaplnStrukturuStrZam on a miss.
        /// </summary>
        private static StrZam _getStrZam(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            StrZam strZam = new StrZam();
            string keyCache = "PlanovaniSmen_StrZam_" + os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + obdobi.ToShortDateString();
            object tCache = CacheInfo.GetItemFromCache(keyCache);
            if (tCache == null)
            {
                DochazkaFunkce df = new DochazkaFunkce();
                df.NaplnStrukturuStrZam(obdobi, os_cislo, cislo_pom, ref strZam);
                CacheInfo.AddItemToCache(keyCache, strZam, cacheTimeout, CacheItemPriority.Normal);
            }
            else
                strZam = (StrZam)tCache;

            return strZam;
        }

        public static ParDoch _getModel(DateTime dt, string model_pd)
        {
            ParDoch model = null;
            // dt passes through PrvniDen before the key is built, so every date it maps to the
            // same value shares one entry. A null model_pd uses "n" in the key.
            dt = dt.PrvniDen();
            string keyCache = "PlanovaniSmen_Model_" + (model_pd?.ToString() ?? "n") + "_" + dt.ToShortDateString();
            object tCache = CacheInfo.GetItemFromCache(keyCache);
            if (tCache == null)
            {
                model = ModelyPdZam.ModelStruct(model_pd, dt);
                CacheInfo.AddItemToCache(keyCache, model, cacheTimeout, CacheItemPriority.Normal);
            }
            else
                model = (ParDoch)tCache;

            return model;
        }
        /// <summary>
        /// First resolves the employee's model text through the _getModelPd cache, then the parsed
        /// model through the cache above.
        /// </summary>
        public static ParDoch _getModel(DateTime dt, decimal os_cislo, short cislo_pom)
        {
            return _getModel(dt, _getModelPd(dt, os_cislo, cislo_pom));
        }
        /// <summary>
        /// Overwrites the cached model text, so the next _getModelPd call returns this value
        /// without asking ModelyPdZam. The key format must stay the same as in _getModelPd.
        /// </summary>
        public static void _saveModelPd(DateTime obdobi, decimal os_cislo, short cislo_pom, string model_pd)
        {
            obdobi = obdobi.PrvniDen();
            string key = "PlanovaniSmen_ModelPd_" + os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + obdobi.ToShortDateString();

            //zápis textu modelu
            CacheInfo.AddItemToCache(key, model_pd, cacheTimeout, CacheItemPriority.Normal);
        }
        public static string _getModelPd(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            string modelPD = null;
            obdobi = obdobi.PrvniDen();
            string key = "PlanovaniSmen_ModelPd_" + os_cislo.ToString() + "_" + cislo_pom.ToString() + "_" + obdobi.ToShortDateString();
            object tCache = CacheInfo.GetItemFromCache(key);

            if (tCache == null)
            {
                modelPD = ModelyPdZam.GetModelPd(obdobi, os_cislo, cislo_pom);
                CacheInfo.AddItemToCache(key, modelPD, cacheTimeout, CacheItemPriority.Normal);
            }
            else
                modelPD = (string)tCache;

            return modelPD;
        }
        /// <summary>
        /// Keeps one shared entry of overtime records together with its covered range and loaded
        /// personal numbers, and widens it to include the request. If the range grows, all known
        /// and new numbers are reloaded for the whole new range. Otherwise only the new numbers are
        /// loaded for the current range.
        /// </summary>
        public static void _resetCachePrescasy(List<decimal> oscisla, DateTime datum_od, DateTime datum_do)
        {
            string keyPrescasyCache = "PlanovaniSmen_Prescasy";
            Prescasy.cached_prescasy cachedPrescasy = new Prescasy.cached_prescasy();
            DateTime? cacheFrom = null;
            DateTime? cacheTo = null;
            List<decimal> loaded_os_cisla = new List<decimal>();
            List<decimal> canLoadOsCisla = new List<decimal>();

            oscisla = oscisla.Distinct().ToList();
            bool updateCache = false;

            object tCachePrescasy = CacheInfo.GetItemFromCache(keyPrescasyCache);
            if (tCachePrescasy == null)
            {
                updateCache = true;
                cachedPrescasy.prescasy = Prescasy.GetPrescasyZaInterval(datum_od, datum_do, oscisla, "1,2");
                cacheFrom = datum_od;
                cacheTo = datum_do;
                loaded_os_cisla = oscisla;
            }
            else
            {
                cachedPrescasy = (Prescasy.cached_prescasy)tCachePrescasy;
                cacheFrom = cachedPrescasy.data_od;
                cacheTo = cachedPrescasy.data_do;
                loaded_os_cisla = cachedPrescasy.os_cisla;
            }

            // Requested numbers that are not in the cache yet.
            List<decimal> canLoad_os_cisla = oscisla.FindAll(y => !loaded_os_cisla.Contains(y)); //cisla, ktera jeste v cachi nejsou, ale letos dostupna predana jako parametrs
            bool datesIntersect = false;

            //interval ktery je predan jako parametr je mimo datum v cachi - expanduj datum
            if (datum_od < cacheFrom)
            {
                updateCache = true;
                datesIntersect = true;
                cacheFrom = datum_od;
            }
            if (datum_do > cacheTo)
            {
                updateCache = true;
                datesIntersect = true;
                cacheTo = datum_do;
            }

            //nacti cisla, ktera v cache nebyla
            if (canLoad_os_cisla.Count > 0 || datesIntersect)
            {
                updateCache = true;
                if (datesIntersect)
                    canLoadOsCisla = loaded_os_cisla.Union(canLoad_os_cisla).ToList();  // pokud se datumy prekryvaji, nacti cela osobni cisla jednim dotazem
                else
                    canLoadOsCisla = canLoad_os_cisla;                                  // nebo nacti jen nove os cisla v soucasnem intervalu
            }

            if (updateCache)
            {
                // Freshly loaded records are joined to the existing list with Union. The entry is
                // then rewritten with the widened range and number list.
                cachedPrescasy.prescasy = cachedPrescasy.prescasy.Union(Prescasy.GetPrescasyZaInterval(cacheFrom.Value, cacheTo.Value, canLoadOsCisla, "1,2")).ToList();
                cachedPrescasy.data_od = cacheFrom.Value;
                cachedPrescasy.data_do = cacheTo.Value;

                cachedPrescasy.os_cisla = loaded_os_cisla.Union(canLoad_os_cisla).ToList();

                // The old entry is removed before the new one is added under the same key.
                CacheInfo.RemoveItemStartWithFromCache(keyPrescasyCache);
                CacheInfo.AddItemToCache(keyPrescasyCache, cachedPrescasy, cacheTimeout, CacheItemPriority.Normal);
            }
        }

        /// <summary>
        /// Returns overtime hours for one employee and relationship whose date falls in
        /// datum_od..datum_do. The cache is widened first if it does not cover that range or that
        /// personal number.
        /// </summary>
        public static decimal _getPrescasy(decimal os_cislo, short cislo_pom, DateTime datum_od, DateTime datum_do)
        {

            string keyPrescasyCache = "PlanovaniSmen_Prescasy";
            object tCachePrescasy = CacheInfo.GetItemFromCache(keyPrescasyCache);

            if (tCachePrescasy == null)
            {
                _resetCachePrescasy(new List<decimal> { os_cislo }, datum_od, datum_do);
                tCachePrescasy = CacheInfo.GetItemFromCache(keyPrescasyCache);
            }

            Prescasy.cached_prescasy cachedPrescasy = (Prescasy.cached_prescasy)tCachePrescasy;

            //kontrola, zda cache obsahuje požadovaný interval a osobní číslo
            if (datum_od < cachedPrescasy.data_od || datum_do > cachedPrescasy.data_do || !cachedPrescasy.os_cisla.Contains(os_cislo))
            {
                _resetCachePrescasy(new List<decimal> { os_cislo }, datum_od, datum_do);
                tCachePrescasy = CacheInfo.GetItemFromCache(keyPrescasyCache);
                cachedPrescasy = (Prescasy.cached_prescasy)tCachePrescasy;
            }

            // hodiny are minutes. If no records match, the sum is 0, and 90 minutes gives 1.5.
            decimal prescasy = cachedPrescasy.prescasy.Where(r => r.os_cislo == os_cislo && r.cislo_pom == cislo_pom && r.datum_vzniku >= datum_od && r.datum_vzniku <= datum_do).Select(r => r.hodiny).Sum().GetValueOrDefault() / 60;

            return prescasy;
        }
        #endregion

        public static void ClearCache()
        {
            // Plan lists are removed only for the number in Globals.OsCisloAktUserNeboZastupovany.
            // Every other prefix is removed for all employees.
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_ListPlanSmen_" + Globals.OsCisloAktUserNeboZastupovany.ToString());
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_skutecnost_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_skutCache_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_StrZam_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_sumace_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_FondyZamcu_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_Model_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_ModelPd_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_HashZaznamySmen_");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_Prescasy");
            CacheInfo.RemoveItemStartWithFromCache("PlanovaniSmen_Uvazek_");

            CacheInfo.RemoveItemStartWithFromCache("ps_absence_");
            CacheInfo.RemoveItemStartWithFromCache("ps_sysstrom_");
            // These two entries are removed by exact key, not by prefix.
            CacheInfo.RemoveItemFromCache("PlanovaniSmen_AktObdobi");
            CacheInfo.RemoveItemFromCache("PlanSmen_pom_zal");
            

            Obecne.ViceIco.ClearCacheInfo();
        }

        /// <summary>
        /// Drops the "os_cislo_cislo_pom" entry from every cached HashZaznamySmen hashtable. Each
        /// table is stored again, which also restarts its timeout.
        /// </summary>
        public static void ClearOsCisloFromCache(decimal os_cislo, short cislo_pom)
        {
            string key = os_cislo.ToString() + "_" + cislo_pom.ToString();

            var dic = CacheInfo.GetItemsStartWithFromCache("PlanovaniSmen_HashZaznamySmen_");
            foreach (string keyCache in dic.Keys)
            {
                var hash = (Hashtable)dic[keyCache];
                hash.Remove(key);
                CacheInfo.AddItemToCache(keyCache, hash, cacheTimeout, CacheItemPriority.Normal);
            }
        }

        /// <summary>
        /// Returns a new hashtable holding the first entry whose key, with one leading zero
        /// removed, starts with the day number and a dot. For example, "05." matches d = 5. Returns
        /// null when nothing matches or days is null. Hashtable order is not fixed, so if several
        /// keys share that day, which one is returned is not fixed either.
        /// </summary>
        private static Hashtable _getDay(Hashtable days, short d)
        {
            Hashtable h = null;
            if (days != null)
            {
                foreach (string date in days.Keys)
                {
                    string day = date.StartsWith("0") ? date.Right(date.Length - 1) : date;
                    if (day.StartsWith(d.ToString() + "."))
                    {
                        h = new Hashtable();
                        h[date] = days[date];
                        return h;
                    }
                }
            }

            return h;
        }

        /// <summary>
        /// Flattens the day table, filters it with the list overload, then groups it by day again.
        /// </summary>
        public static Hashtable OmezitPlanZamce(Hashtable dny, DateTime d_od, DateTime d_do, List<dch_kod> dchKodyPrest, List<dch_kod> dchKodySmena)
        {
            return SmenaListToHash(OmezitPlanZamce(SmenaHashToList(dny), d_od, d_do, dchKodyPrest), dchKodyPrest,dchKodySmena);
        }
        public static List<dch_zaznam> OmezitPlanZamce(this List<dch_zaznam> seznam, DateTime d_od, DateTime d_do, List<dch_kod> dchKodyPrest)
        {
            // Records that start before d_do and end after it, so they cross the right edge of the
            // window.
            var intervaly_zasahujici_do_vyrezu_z_prava = seznam.FindAll(y => y.hod_do > d_do && y.hod_od < d_do);
            // Keeps records starting in [d_od, d_do). It also keeps break records that start at or
            // after d_do but overlap a record crossing d_do. For example, with a 22:00–06:00 shift
            // and d_do at midnight, a 02:00 break stays.
            return seznam.FindAll(x => x.hod_od >= d_od && (x.hod_od < d_do || (dchKodyPrest.Exists(y=> y.kod == x.kod) && intervaly_zasahujici_do_vyrezu_z_prava.Exists(z=> (z.hod_od < x.hod_do && z.hod_do > x.hod_od)))));
        }
        public static List<dch_zaznam> ZaznamyZasahujiciDoIntervalu(List<dch_zaznam> dny, DateTime d_od, DateTime d_do)
        {
            // An open record (no hod_do) is kept if it starts on d_od's day. A closed record is
            // kept if it overlaps (d_od, d_do), and merely touching an edge does not count.
            return dny.FindAll(x => (x.hod_do == null && x.hod_od.Value.Date == d_od.Date) || (x.hod_do != null && x.hod_od < d_do && x.hod_do > d_od));
        }

        /// <summary>
        /// A null table gives an empty list. The order follows the hashtable's enumeration.
        /// </summary>
        public static List<dch_zaznam> SmenaHashToList(Hashtable dny)
        {
            var smeny = new List<dch_zaznam>();
            if (dny != null)
            {
                foreach (string date in dny.Keys)
                {
                    List<dch_zaznam> smena = (List<dch_zaznam>)dny[date];
                    smeny.AddRange(smena);
                }
            }
            return smeny;
        }

        public static Hashtable SmenaListToHash(List<dch_zaznam> list, List<dch_kod> kodyPrastavka,List<dch_kod> kodySmena)
        {
            Hashtable dny = new Hashtable();

            foreach (dch_zaznam smena in list)
            {
                // Records are grouped by the start day as a short date string, so the keys depend
                // on the current culture.
                DateTime od = new DateTime(smena.hod_od.Value.Year,smena.hod_od.Value.Month,smena.hod_od.Value.Day);
                if (smena.zp == "i" && kodyPrastavka.Exists(k=> k.kod==smena.kod)) //prestávky byly v noční moc od, najde od predchozí smeny
                {
                    // A break with zp "i" is grouped under the start day of the shift that
                    // encloses it (same pl, zp "i", a shift code). This way a break after midnight
                    // stays with a shift that began the evening before. If there is no such shift,
                    // it keeps its own day.
                    od = list.FirstOrDefault(x => x.zp == "i" && x.pl == smena.pl && kodySmena.Exists(k => k.kod == x.kod) && (x.hod_od < smena.hod_od && x.hod_do > smena.hod_do))?.hod_od ?? od;
                }
                string date = od.ToShortDateString();
                if (dny.ContainsKey(date))
                {
                    ((List<dch_zaznam>)dny[date]).Add(smena);
                }
                else
                {
                    List<dch_zaznam> l = new List<dch_zaznam> { smena };
                    dny.Add(date, l);
                }
            }
            return dny;
        }
    }
}
