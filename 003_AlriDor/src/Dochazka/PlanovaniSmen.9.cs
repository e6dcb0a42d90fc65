/*
 * Looks up per-day working-time entries (StrDelkySmen) for a given calendar type, shift and
 * workload, caching them month by month. Both public lookups use the same cache key and the same
 * cached shape: a dictionary keyed by the first day of a month, holding that month's entries keyed
 * by date. Missing months are loaded through PracdnySvatky.Get, merged into a cloned copy of the
 * cached dictionary, and the whole dictionary is stored again. _intToMonths lists the month keys a
 * date range covers.
 */
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using System;
using AlriDor.Funkce;
using System.Web.Caching;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AlriDor.Extensions;
using System.Data;
using System.Web;

namespace AlriDor.Dochazka

{
    public static partial class PlanovaniSmen
    {
        public static StrDelkySmen _getUvazekZKalendaru(DateTime den, List<StrPracPomValues> pracPomValues)
        {
            // The calendar parameters valid on the requested day decide which cache entry is used.
            var pomValues = getPracPomValuesByDate(pracPomValues, den);
            StrPracdnySvatky pds = new StrPracdnySvatky();

            String cacheName = "PlanovaniSmen_Uvazek_" + pomValues.typ_kal + "_" + pomValues.smena + "_" + pomValues.hod_uvazek + "_" + pomValues.zak_uvazek;
            var pamet = CacheInfo.GetItemFromCache(cacheName);

            if (pamet == null)
            {
                pds = PracdnySvatky.Get(den.PrvniDen(), den.PosledniDen(), pomValues.typ_kal, pomValues.smena, pomValues.zak_uvazek, pomValues.hod_uvazek);
                Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>> newValues = new Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>();
                newValues.Add(den.PrvniDen().Date, pds.Ddny.ToDictionary(dd => dd.Datum.Date, dd => dd));

                CacheInfo.AddItemToCache(cacheName, newValues, cacheTimeout, CacheItemPriority.Normal);

                if (newValues.ContainsKey(den.PrvniDen().Date) && newValues[den.PrvniDen().Date].ContainsKey(den.Date))
                {
                    return newValues[den.PrvniDen().Date][den.Date];
                }
            }
            else
            {
                // The cached months are deep-cloned entry by entry, so changes made to the
                // returned values are not made to the cached objects.
                Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>> getValues = (pamet as Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>).ToDictionary(x => x.Key, x => x.Value.ToDictionary(z => z.Key, z => (StrDelkySmen)z.Value.Clone()));
                if (getValues != null && !getValues.ContainsKey(den.PrvniDen()))
                {
                    pds = PracdnySvatky.Get(den.PrvniDen(), den.PosledniDen(), pomValues.typ_kal, pomValues.smena, pomValues.zak_uvazek, pomValues.hod_uvazek);
                    // Only the requested day's month is loaded and added; the other cached months
                    // are kept.
                    getValues[den.PrvniDen().Date] = pds.Ddny.ToDictionary(dd => dd.Datum.Date, dd => dd);

                    CacheInfo.AddItemToCache(cacheName, getValues, cacheTimeout, CacheItemPriority.Normal);
                }
                if (getValues.ContainsKey(den.PrvniDen().Date) && getValues[den.PrvniDen().Date].ContainsKey(den.Date))
                {
                    return getValues[den.PrvniDen().Date][den.Date];
                }
            }

            // Returns null when the loaded month has no entry for the day.
            return null;
        }

        public static List<StrDelkySmen> GetPracDnySvatky(DateTime aod, DateTime ado, short? typ_kal, short? smena, decimal? hod_uvazek, decimal? zak_uvazek)
        {
            // The key is built the same way as in _getUvazekZKalendaru, so both methods read and
            // extend the same cached months.
            String cacheName = "PlanovaniSmen_Uvazek_" + typ_kal + "_" + smena + "_" + hod_uvazek + "_" + zak_uvazek;
            Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>> pamet = new Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>();

            //Insert to pamet
            var insertPamet = CacheInfo.GetItemFromCache(cacheName) as Dictionary<DateTime, Dictionary<DateTime, StrDelkySmen>>;
            if (insertPamet != null)
            {
                pamet = (insertPamet).ToDictionary(x => x.Key, x => x.Value.ToDictionary(z => z.Key, z => (StrDelkySmen)z.Value.Clone())); 
            }

            List<DateTime> all = _intToMonths(aod.Date.PrvniDen(), ado.Date.PosledniDen());

            // These are the months in the range that the cache does not hold yet.
            List<DateTime> except = all.Except(pamet.Keys).ToList();
            if (except.Count() > 0)
            {
                DateTime nod = except.Min().PrvniDen();
                DateTime ndo = except.Max().PosledniDen();

                // A single call covers the earliest through the latest missing month. The result
                // is then split by month, and only the missing months are stored.
                StrPracdnySvatky pds = PracdnySvatky.Get(nod, ndo, typ_kal, smena, zak_uvazek, hod_uvazek);
                except.ForEach(delegate (DateTime o)
                {
                    pamet[o] = pds.Ddny.FindAll(d => d.Datum.Date >= o && d.Datum.Date <= o.PosledniDen()).ToDictionary(s => s.Datum.Date, s => s);
                });

                CacheInfo.AddItemToCache(cacheName, pamet, cacheTimeout, CacheItemPriority.Normal);
            }

            // Entries are collected month by month in order, then trimmed to the exact range. For
            // a range from the 15th of one month to the 10th of the month two later, it covers
            // three months and drops the days before the 15th and after the 10th.
            return _intToMonths(aod.Date.PrvniDen(), ado.Date.PosledniDen()).SelectMany(d => pamet[d].ToList().FindAll(x => x.Key >= aod.Date && x.Key <= ado.Date).Select(x => x.Value)).ToList();
        }

        /// <summary>
        /// Yields dod, then the same day in each later month while it is not after ddo. Callers
        /// pass first days of months, so the result is one key per month. If dod is after ddo, the
        /// list is empty.
        /// </summary>
        private static List<DateTime> _intToMonths(DateTime dod, DateTime ddo)
        {
            List<DateTime> months = new List<DateTime>();

            for (DateTime i = dod.Date; i <= ddo.Date; i = i.AddMonths(1))
            {
                months.Add(i);
            }
            return months;
        }

        /// <summary>
        /// The toType argument is used only to infer T. The value is cast directly, so an
        /// incompatible value throws an InvalidCastException.
        /// </summary>
        public static T CastTo<T>(object value, T toType)
        {
            return (T)value;
        }
    }
}
