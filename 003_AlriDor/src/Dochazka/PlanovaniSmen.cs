/*
 * Provides the shift-planning data source: an availability switch, cached lookups of per-date
 * systemization trees and of pom_zal rows for employee work relationships, and a chain of
 * GetPlanySmen overloads that fill in defaults and forward to a fuller overload.
 * aktualizujPracPomValuesInCache must run before getPracPomValues, because the latter reads only
 * the shared "PlanSmen_pom_zal" cache entry that the former fills. getPracPomValuesByDate then
 * picks one entry from such a list for a given date. Temporary ids come from a per-user session
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Extensions;
using AlriDor.Data;
using System.ComponentModel;
using System.Data;
using AlriDor.Obecne;

namespace AlriDor.Dochazka
{
    [DataObject(true)]
    public static partial class PlanovaniSmen
    {
        /// <summary>
        /// True when the PLAN_SMEN right is active or the current customer matches one of a fixed
        /// list of customer codes.
        /// </summary>
        public static bool JeDostupny { get => Globals.RAActive("PLAN_SMEN") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("ALROREN") || Zakaznik.IsCurrent("TALVATRO_GROUP") || Zakaznik.IsCurrent("ZALOZNA ELRINOR") || Zakaznik.IsCurrent("BRAVONO") || Zakaznik.IsCurrent("OBVORO_GROUP"); }

        /// <summary>
        /// Evaluates to 3; passed as the expiry argument when the systemization tree is cached.
        /// </summary>
        private static double cacheTimeout = 180d / 60d;

        /// <summary>
        /// One tree is cached per date under "ps_sysstrom_" plus the short date string, so the key
        /// follows the current culture's date format. On a miss the tree is built without employees
        /// and without full position names.
        /// </summary>
        private static Systemizace.SystemizacniStrom sysStrom(DateTime kdatu)
        {
            string retval = string.Format("{0}_{1}", "ps_sysstrom", kdatu.ToShortDateString());
            object pom = CacheInfo.GetItemFromCache(retval);
            if (pom == null)
            {
                Systemizace.SystemizacePodniku sp = new Systemizace.SystemizacePodniku();
                pom = sp.SystemizaceStrom(kdatu, new Systemizace.StavStromu { Zamestnanci = false, CelyNazevMista = false });
                CacheInfo.AddItemToCache(retval, pom, cacheTimeout, System.Web.Caching.CacheItemPriority.Normal);
            }

            // The 'as' cast returns null if something other than a tree is stored under the key.
            return pom as Systemizace.SystemizacniStrom;
        }

        /// <summary>
        /// Per-user session counter of negative ids; the key includes the current user's personal
        /// number.
        /// </summary>
        private static int nextGenId
        {
            get
            {
                object pom = AlriDor.Obecne.SessionInfo.GetVariable("PlanSmenlastGenId_"+Globals.OsCisloAktUser.ToString());

                if (pom == null)
                {
                    pom = 0;
                }

                // With no stored value the first read yields -1, the next -2, and so on; each read
                // stores what it returns.
                int retval = (int)pom - 1;
                AlriDor.Obecne.SessionInfo.SetVariable("PlanSmenlastGenId_" + Globals.OsCisloAktUser.ToString(), retval);
                
                return retval;
            }
            set
            {
                AlriDor.Obecne.SessionInfo.SetVariable("PlanSmenlastGenId_" + Globals.OsCisloAktUser.ToString(), value);
            }
        }

        /// <summary>
        /// Loads pom_zal rows only for keys the shared cache does not already cover, then merges
        /// the new rows into the cache.
        /// </summary>
        private static void aktualizujPracPomValuesInCache(List<os_c_key> keys, DateTime obdobi_od)
        {
            var cache = (CacheInfo.GetItemFromCache("PlanSmen_pom_zal") as List<StrPracPomValues>);
            List<os_c_key> cachedKeys = new List<os_c_key>();

            if (cache != null) {
                // A key counts as cached when it has at least one entry dated no later than
                // obdobi_od.PrvniDen(), so history back to the period start is assumed to be
                // present.
                cachedKeys = cache.FindAll(x => keys.Exists(k=>k.os_c==x.os_cislo && k.c_p==x.cislo_pom) && x.datum<=obdobi_od.PrvniDen()).OrderBy(x => x.os_cislo).ThenBy(y => y.cislo_pom).Select(z => new os_c_key(z.os_cislo, z.cislo_pom)).Distinct().ToList();
            }

            keys = keys.Except(cachedKeys).ToList();
            // The query filters by os_cislo only, so it returns rows for every cislo_pom of the
            // selected employees.
            string sql_com = @"SELECT p.os_cislo, p.cislo_pom, p.datum, p.typ_kal, p.smena, p.hod_uvazek, p.zak_uvazek FROM pom_zal p WHERE datum >= @obdobi_od AND p.os_cislo IN (@os_cisla)";
            var param = new ParametryPrikazu { new VelmeZo("obdobi_od", DbType.Date, obdobi_od), new VelmeZo("os_cisla", DbType.Decimal, keys.OrderBy(x=>x.os_c).Select(y=>y.os_c).Distinct().ToList()) };
            List<StrPracPomValues> db_prac_pom = SqlPrikaz.ExecuteCommand(sql_com, true, ref param, null).ToList<StrPracPomValues>();
            if (cache != null)
            {
                // Keeps cached entries without a fresh row for the same employee, relationship and
                // date; for those triples the database row replaces the cached one.
                var newCached = cache.FindAll(c => !db_prac_pom.Exists(d => d.os_cislo == c.os_cislo && d.cislo_pom == c.cislo_pom && d.datum == c.datum));
                cache = db_prac_pom.Union(newCached).ToList();
            }
            else {
                cache = db_prac_pom;
            }

            // The entry lives under one fixed key, so each call overwrites it with the merged
            // list.
            AlriDor.Data.CacheInfo.AddItemToCache("PlanSmen_pom_zal", cache, 60d, System.Web.Caching.CacheItemPriority.Normal);
        }

        /// <summary>
        /// FindAll returns a new list, so the added entry does not change the cached list.
        /// </summary>
        public static List<StrPracPomValues> getPracPomValues(PlanSmen ps, DateTime zobr_obdobi)
        {
            var retval = (CacheInfo.GetItemFromCache("PlanSmen_pom_zal") as List<StrPracPomValues>??new List<StrPracPomValues>()).FindAll(x => x.os_cislo == ps.os_cislo && x.cislo_pom == ps.cislo_pom);
            // The current payroll period is loaded only once and stored back on ps for later
            // calls.
            ps.aktMzdObdobi = ps.aktMzdObdobi ?? _getAktMzdObdobi(ps.id_podniku);
            // For a displayed period at or after the current payroll period, the row's own current
            // values are appended, dated at that period. If aktMzdObdobi is still null, the
            // comparison is false and nothing is added.
            if (zobr_obdobi >= ps.aktMzdObdobi)
            {
                retval.Add(new StrPracPomValues{ os_cislo = ps.os_cislo, cislo_pom = ps.cislo_pom, datum = ps.aktMzdObdobi.Value, typ_kal = ps.typ_kal, smena = ps.smena, zak_uvazek = ps.zak_uvazek, hod_uvazek = ps.hod_uvazek });
            }
            return retval;
        }

        /// <summary>
        /// Returns the entry dated exactly date.PrvniDen(); otherwise the earliest entry for dates
        /// before the whole range, or the latest entry for dates after it.
        /// </summary>
        private static StrPracPomValues getPracPomValuesByDate(List<StrPracPomValues> pracPomValues, DateTime date)
        {
            if (pracPomValues.Count > 0)
            {
                StrPracPomValues retval = pracPomValues.FirstOrDefault(x => x.datum == date.PrvniDen());
                // FirstOrDefault gives a default value when nothing matches, so comparing with a
                // default-constructed value detects "no exact entry".
                if (!retval.Equals(new StrPracPomValues()))
                {
                    return retval;
                }
                pracPomValues = pracPomValues.OrderBy(x => x.datum).ToList();
                var pracPomValuesMaxDate = pracPomValues.Max(x => x.datum.PosledniDen());
                var pracPomValuesMinDate = pracPomValues.Min(x => x.datum.PrvniDen());
                if (date < pracPomValuesMinDate)
                {
                    return pracPomValues.First();
                }
                else if (date > pracPomValuesMaxDate)
                {
                    return pracPomValues.Last();
                }
            }

            // Reached for an empty list, or for a date inside the covered range that has no entry
            // of its own, e.g. entries for January and March with a date in February.
            throw new Exception(ReadGlobalResource.ZmenaTextu("V pameti nebyly nalezeny udaje pom_zal pro obdobi {0}", date.ToShortDateString()));
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi)
        {
            return GetPlanySmen(obdobi, primi, null);
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, string filterExpression)
        {
            return GetPlanySmen(obdobi, primi, null, filterExpression);
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, string filterExpression, string sortExpression, ref int? pagesize, ref int? pageindex, ref string error)
        {
            return GetPlanySmen(obdobi, primi, null, filterExpression, sortExpression, ref pagesize, ref pageindex, ref error);
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, List<os_c_key> os_cisla, string filterExpression)
        {
            // pagesize, pageindex and error are locals, so paging and the error text from the call
            // are dropped.
            string error = ""; int? pagesize = null, pageindex = null;
            return GetPlanySmen(obdobi, primi, os_cisla, filterExpression, null, ref pagesize, ref pageindex, ref error);
        }
        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, List<os_c_key> os_cisla, string filterExpression, bool bezDat)
        {
            string error = ""; int? pagesize = null, pageindex = null;
            return GetPlanySmen(obdobi, primi, os_cisla, filterExpression, null, null, ref pagesize, ref pageindex, bezDat, ref error);
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, List<os_c_key> os_cisla, string filterExpression, string sortExpression, ref int? pagesize, ref int? pageindex, ref string error)
        {
            return GetPlanySmen(obdobi, primi, os_cisla, filterExpression, null, sortExpression, ref pagesize, ref pageindex, ref error);
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, List<os_c_key> os_cisla, string filterExpression, string sqlFilter, string sortExpression, ref int? pagesize, ref int? pageindex, ref string error)
        {
            return GetPlanySmen(obdobi, primi, os_cisla, filterExpression, sqlFilter, sortExpression, ref pagesize, ref pageindex, false, ref error);
        }

        [DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, bool? primi, List<os_c_key> os_cisla, string filterExpression, string sqlFilter, string sortExpression, ref int? pagesize, ref int? pageindex, bool bezDat, ref string error)
        {
            // Endpoint of the chain shown here: the two values after obdobi and the dch_kod list
            // are passed as null, followed by the flags false and true.
            return GetPlanySmen(obdobi, null, null, (List<dch_kod>)null, false, true, primi, os_cisla, filterExpression, sqlFilter, sortExpression, ref pagesize, ref pageindex, false, ref error);
        }
    }
}
