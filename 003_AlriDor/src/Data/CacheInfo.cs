/*
 * Stores, reads and removes shared values under string keys, and picks the backing store on each
 * call. When Globals.IsWebApp() is true, it uses the ASP.NET cache of the current HttpContext,
 * with each key prefixed by Globals.DBName and a dot. Otherwise it uses the Globals
 * static-variable store with the bare key. In web mode, every AddItemToCache overload drops null
 * values and then either adds or overwrites the entry with an absolute expiration and no sliding
 * expiration. The prefix-based removal and lookup methods work from the key list built by
 * ObjectsInCache. They strip the database prefix again before calling the single-key methods,
 * which add it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;

namespace AlriDor.Data
{
    /// <summary>
    /// Třída pro správu cachovaných dat pro rychlejší zpracování při úpravě dat vuvnitř buněk. 
    /// </summary>
    [Author("JN", "2013-09-04")]
    public class CacheInfo
    {
        /// <summary>
        /// Tracing switch. While it stays false, none of the BraneVio.WriteLine calls in this class
        /// run.
        /// </summary>
        static private Boolean write_trace = false;

        /// <summary>
        /// Cache of the current HttpContext, reached only on the web branches. With no current
        /// request, HttpContext.Current is null and reading this property throws
        /// NullReferenceException.
        /// </summary>
        static System.Web.Caching.Cache _cache
        {
            get
            {
                return System.Web.HttpContext.Current.Cache;
            }
        }

        /// <summary>
        /// Nastaví cache 15 minut
        /// </summary>
        public static int GetAbsoluteLimit
        {
            get
            {
                // Starts at 15 minutes and takes the "Cache minuty" parameter only when it parses
                // as an integer of at least 5. For example, "30" gives 30, while "3", "abc" or a
                // missing parameter all keep 15.
                int abs = 15;
                int mins;
                var c = Parametry.ParametrCti("Cache minuty");
                if (c != null)
                    if (int.TryParse(c.ToString(), out mins))
                        if (mins >= 5)
                            abs = mins;

                return abs;
            }
        }

        /// <summary>
        /// Keeps the value for a fixed 15 minutes from the call, at the given priority. In non-web
        /// mode, neither the priority nor the expiry is passed on to the static store.
        /// </summary>
        public static void AddItemToCache(string key, Object value, System.Web.Caching.CacheItemPriority priority)
        {
            if (write_trace == true)
                BraneVio.WriteLine("AddItemToCache()", "CacheInfo", string.Format("params: key = '{0}', value = {1}, priority = {2}", key, (value != null) ? value.ToString() : "null", priority.ToString()));

            // Null values are never stored, so GetItemFromCache returning null always means the
            // key is missing or expired.
            if (value == null)
                return;

            if (Globals.IsWebApp()) // pokud je web aplikace
            {
                // Cache.Add does not replace an existing entry, so an existing key is overwritten
                // with Insert instead. Both branches pass the same expiry and priority.
                if (_cache[(Globals.DBName + "." + key)] == null)
                    _cache.Add((Globals.DBName + "." + key),
                               value,
                               null, // CacheDependency
                               DateTime.Now.AddMinutes(15),
                               System.Web.Caching.Cache.NoSlidingExpiration,
                               priority,
                               null
                              );
                else
                    _cache.Insert((Globals.DBName + "." + key),
                               value,
                               null, // CacheDependency
                               DateTime.Now.AddMinutes(15),
                               System.Web.Caching.Cache.NoSlidingExpiration,
                               priority,
                               null
                              );
            }
            else
            {
                // The static store receives the bare key, with no database prefix and no expiry or
                // priority.
                Globals.SetStaticVar(key, value);
            }
        }


        /// <summary>Keeps the value for the given minutes, at normal priority.</summary>
        public static void AddItemToCache(string key, Object value, double minutes)
        {
            AddItemToCache(key, value, minutes, System.Web.Caching.CacheItemPriority.Normal);
        }

        public static void AddItemToCache(string key, Object value, double minutes, System.Web.Caching.CacheItemPriority priority)
        {
            // Turns relative minutes into an absolute time on the local clock. For example, 2.5
            // becomes now plus two and a half minutes.
            AddItemToCache(key, value, DateTime.Now.AddMinutes(minutes), priority);
        }

        public static void AddItemToCache(string key, Object value, DateTime absolutExpiration, System.Web.Caching.CacheItemPriority priority)
        {
            if (write_trace == true)
                BraneVio.WriteLine("AddItemToCache()", "CacheInfo", string.Format("params: key = '{0}', value = {1}, expiration = {2}, priority = {3}", key, (value != null) ? value.ToString() : "null", absolutExpiration.ToShortDateString(), priority.ToString()));

            if (value == null)
                return;

            // Same add-or-overwrite logic as the fixed 15-minute overload, but with the caller's
            // absolute expiration.
            if (Globals.IsWebApp())
            {
                if (_cache[(Globals.DBName + "." + key)] == null)
                    _cache.Add((Globals.DBName + "." + key),
                                    value,
                                    null, // CacheDependency
                                    absolutExpiration,
                                    System.Web.Caching.Cache.NoSlidingExpiration,
                                    priority,
                                    null
                                   );
                else
                    _cache.Insert((Globals.DBName + "." + key),
                                value,
                                null, // CacheDependency
                                absolutExpiration,
                                System.Web.Caching.Cache.NoSlidingExpiration,
                                priority,
                                null
                               );
            }
            else
            {
                Globals.SetStaticVar(key, value);
            }
        }

        public static void AddItemToCache(string key, Object value, DateTime absolutExpiration, TimeSpan slidingExpiration)
        {
            if (write_trace == true)
                BraneVio.WriteLine("AddItemToCache()", "CacheInfo", string.Format("params: key = '{0}', value = {1}, expiration = {2}, slidingExpiration = {3}", key, (value != null) ? value.ToString() : "null", absolutExpiration.ToShortDateString(), slidingExpiration.ToString()));

            if (value == null)
                return;

            // Entries from this overload are always written at Normal priority with no sliding
            // expiration.
            if (Globals.IsWebApp())
            {
                if (_cache[(Globals.DBName + "." + key)] == null)
                    _cache.Add((Globals.DBName + "." + key),
                                    value,
                                    null, // CacheDependency
                                    absolutExpiration,                                    
                                    System.Web.Caching.Cache.NoSlidingExpiration, 
                                   System.Web.Caching.CacheItemPriority.Normal,
                                   null
                                   );
                else
                    _cache.Insert((Globals.DBName + "." + key),
                                value,
                                null, // CacheDependency
                                absolutExpiration,
                                System.Web.Caching.Cache.NoSlidingExpiration,
                                System.Web.Caching.CacheItemPriority.Normal,
                                null
                               );
            }
            else
            {
                Globals.SetStaticVar(key, value);
            }
        }

        /// <summary>
        /// Absolutní expirace nastavena na 15 minut
        /// </summary>
        public static void AddItemToCache(string key, Object value)
        {
            // Normal priority plus the fixed 15-minute expiry of the priority overload.
            AddItemToCache(key, value, System.Web.Caching.CacheItemPriority.Normal);
        }

        public static void RemoveItemFromCache(string key)
        {
            if (write_trace == true)
                BraneVio.WriteLine("RemoveItemFromCache()", "CacheInfo", string.Format("params: key = '{0}'", key));

            if (Globals.IsWebApp())
            {
                // A missing key is skipped by this check, so removing an absent key does nothing.
                if (_cache[(Globals.DBName + "." + key)] != null)
                    _cache.Remove(Globals.DBName + "." + key);               
            }
            else
            {
                Globals.RemoveStaticVar(key);
            }

        }

        public static void RemoveItemStartWithFromCache(string start)
        {
            string start_test = start;
            if (write_trace == true)
                BraneVio.WriteLine("RemoveItemStartWithFromCache()", "CacheInfo", string.Format("params: prefix = '{0}'", start));

            // Web keys are stored with the database prefix, so the text to match is built the same
            // way. Non-web keys are matched as given.
            if (Globals.IsWebApp())
                start_test = Globals.DBName + "." + start;

            // The keys are read into a separate table first, so removing entries inside the loop
            // does not change the collection being walked.
            DataTable dtTemp = ObjectsInCache();

            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                string value = dtTemp.Rows[i]["polozka"].ToString();
                if (value.StartsWith(start_test))
                {
                    // Web keys are cut back to the bare key because RemoveItemFromCache adds the
                    // prefix again. With DBName "abc", the stored key "abc._table_x" is passed on
                    // as "_table_x". Non-web keys are removed as listed.
                    if( Globals.IsWebApp() )
                        RemoveItemFromCache(value.Substring((Globals.DBName.Length+1)));
                    else
                        Globals.RemoveStaticVar(value);           

                }
            }
        }


        /// <summary>
        /// Položky otřízne od začátku názvu databáze ( "" + "."
        /// </summary>
        public static Dictionary<string, object> GetItemsStartWithFromCache(string start)
        {
            if (write_trace == true)
                BraneVio.WriteLine("GetItemsStartWithFromCache() start", "CacheInfo", string.Format("params: prefix = '{0}'", start));

            // The result is keyed by bare keys, without the database prefix.
            Dictionary<string, object> return_value = new Dictionary<string, object>();           
            DataTable dtTemp = ObjectsInCache();

            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                string value = dtTemp.Rows[i]["polozka"].ToString();
                // The match always uses DBName plus a dot plus the given prefix, whichever store
                // ObjectsInCache listed.
                if (value.StartsWith(Globals.DBName + "." + start))
                {
                    string new_key = value.Substring((Globals.DBName.Length + 1));
                    // Each value is read again through GetItemFromCache, so an entry that expires
                    // after the key list was built may come back as null.
                    return_value.Add(new_key, GetItemFromCache(new_key));                     
                }
            }

            if (write_trace == true)
                BraneVio.WriteLine("GetItemsStartWithFromCache() end", "CacheInfo", string.Format("return = {0}", return_value!= null ? return_value.ToString() : "null"));

            return return_value;
        }

        public static Object GetItemFromCache(string key)
        {
            if (write_trace == true)
                BraneVio.WriteLine("GetItemFromCache() start", "CacheInfo", string.Format("params: key = '{0}'", key));

            if (Globals.IsWebApp())
            {
                // The first lookup checks presence and the second fetches the value, so the cache
                // is read twice for one key.
                object return_value = (((_cache[(Globals.DBName + "." + key)] == null)) ? null :  _cache[Globals.DBName + "." + key]);
                if (write_trace == true)
                    BraneVio.WriteLine("GetItemFromCache() end", "CacheInfo", string.Format("return = {0}", return_value != null ? return_value.ToString() : "null"));
                return return_value;
            }
            else
            {
                // Non-web reads use the bare key, matching how AddItemToCache stored it.
                object return_value = Globals.GetStaticVar(key);
                 if (write_trace == true)
                {     
                    BraneVio.WriteLine("GetItemFromCache() end", "CacheInfo", string.Format("return = {0}", return_value != null ? return_value.ToString() : "null"));                
                }                      
                return return_value;
            }
        }

        /// <summary>
        /// Vyprázdní Cache/
        /// </summary>
        public static void Clear()
        {
            if (write_trace == true)
                BraneVio.WriteLine("Clear() start", "CacheInfo");

            // No prefix filter is applied, so in web mode every entry of the shared ASP.NET cache
            // is removed, including entries stored for other databases.
            if (Globals.IsWebApp())
            {
                foreach (System.Collections.DictionaryEntry de in _cache)
                {
                    _cache.Remove(de.Key.ToString());
                }
            }
            else
            {
                Globals.ClearStaticVar();
            }
        }

        /// <summary>
        /// Pro zjištění obsahu Cache.
        /// </summary>
        public static DataTable ObjectsInCache()
        {
            // Returns one row per key in a single string column, "polozka". Web keys keep their
            // database prefix; non-web keys are bare.
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("polozka", typeof(System.String));
            
            if(Globals.IsWebApp())
            {                
                foreach (System.Collections.DictionaryEntry de in _cache)
                {
                    dtResult.Rows.Add()["polozka"] = de.Key.ToString();                    
                }
            }
            else
            {
                // The rows are created with NewRow but not added, then copied into a new table by
                // CopyToDataTable. CopyToDataTable throws on an empty sequence, so with no keys
                // the original empty table, which still has its column, is returned instead.
                var rows = Globals.Gvars.Keys.Select(k =>
                {
                    System.Data.DataRow ndr = dtResult.NewRow();
                    ndr["polozka"] = k;
                    return ndr;
                }).ToList();
                if (rows.Count > 0)
                    dtResult = rows.CopyToDataTable();
            }

            return dtResult;
        }

        /// <summary>
        /// Funkce vracející, jestli ma klíč potenciál pro cachování. Tzn, že se nemění v čase
        /// Přibývají položky do této funkcionality. 
        /// </summary>
        /// <param name="aKey"></param>
        /// <returns></returns>
        static bool AS_ShouldBeCached(string aKey)
        {
            // True only for the eight listed GlobalsKeySessions keys, compared by exact,
            // case-sensitive string equality.
            if (
                aKey == GlobalsKeySessions.Databaze.Key
                || aKey == GlobalsKeySessions.DatabazeName.Key
                || aKey == GlobalsKeySessions.ADPripojeni.Key
                || aKey == GlobalsKeySessions.DbJeOstra.Key
                || aKey == GlobalsKeySessions.ico.Key
                || aKey == GlobalsKeySessions.ico_ext.Key
                || aKey == GlobalsKeySessions.ViceIcoInfo.Key
                || aKey == GlobalsKeySessions.UserName.Key  
            ) return true;

            return false;
        }
    }    
}
