/*
 * Loads a whole database table as a typed list and keeps it in CacheInfo under "_table_" plus the
 * table name. Retrieve returns null unless the table is named in the CachedTables app setting.
 * Otherwise it returns the cached list, or on a miss calls the subclass's RetrieveFromDb and
 * stores what it returns. Reset removes the entry so the next Retrieve reloads from the database.
 */
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Data
{
    public abstract class CachedTable
    {
        const string _prefix = "_table_";

        string _table = string.Empty;

        public CachedTable(string table)
        {
            _table = table;
        }

        public abstract List<T> RetrieveFromDb<T>();

        public List<T> Retrieve<T>()
        {
            List<T> result = null;
            if (IsCacheable())
            {
                Object itemFromCache = CacheInfo.GetItemFromCache(_prefix + _table);
                if (itemFromCache == null)
                {
                    result = RetrieveFromDb<T>();
                    // Stored with CacheInfo's default 15-minute expiry. A null result is not
                    // stored, so the next call queries again.
                    CacheInfo.AddItemToCache(_prefix + _table, result);
                }
                else
                {
                    // The cast needs the same T that was used when the list was stored. Any other
                    // T throws InvalidCastException.
                    result = (List<T>)itemFromCache;
                }
            }
            return result;
        }

        /// <summary>
        /// Vrací, jestli jsou data ve vstupní tabulce cachovatelná.
        /// Jsou v appSettings parametru CachedTables (oddělené čárkou).
        /// </summary>
        /// <returns></returns>
        public bool IsCacheable()
        {
            // Names are matched exactly, with no trimming or case folding. For example, "a, b"
            // yields "a" and " b", so the table "b" is not cacheable.
            var cachedArray = AppConfiguration.GetAppSetting<String>("CachedTables", String.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (cachedArray.Count == 0)
                return false;            

            return cachedArray.Contains(_table);
        }

        public void Reset()
        {
            CacheInfo.RemoveItemFromCache(_prefix + _table);
        }

    }

    public class CachedTablePrac_mist_atrib_cis_atributu_1 : CachedTable
    {
        public CachedTablePrac_mist_atrib_cis_atributu_1() : base("prac_mist_atrib_cis_atributu_1") { }

        /// <summary>
        /// Here Str_prac_mist_atrib is the method's own type parameter, so rows are mapped to
        /// whatever T the caller passed to Retrieve.
        /// </summary>
        public override List<Str_prac_mist_atrib> RetrieveFromDb<Str_prac_mist_atrib>()
        {
            // Loads only rows with attribute 1. The key "_table_prac_mist_atrib_cis_atributu_1" is
            // separate from the one used for the full prac_mist_atrib table.
            var data = SqlPrikaz.ExecuteCommand(@"select id, id_pracmist, cis_atributu, hodnota, platnost_od, platnost_do, pripojit, id_provazani  from prac_mist_atrib  where cis_atributu=1");
            return data.ToList<Str_prac_mist_atrib>();
        }
    }

    public class CachedTableSystemizace : CachedTable
    {
        public CachedTableSystemizace() : base("systemizace") { }

        public override List<StrSystemizace> RetrieveFromDb<StrSystemizace>()
        {
            var data = SqlPrikaz.ExecuteCommand(@"select id_stromu, id_pracmist, id_nadrizeny, datum_od, datum_do, typ_polozky, poradi, id_systemizace  from systemizace");
            return data.ToList<StrSystemizace>();
        }
    }

    /// <summary>
    /// Property names equal the column names selected in CachedTableSystemizace. The columns that
    /// may hold no value are declared nullable.
    /// </summary>
    public class StrSystemizace
    {
        public int id_stromu { get; set; }
        public Int32 id_pracmist { get; set; }
        public Int32? id_nadrizeny { get; set; }
        public DateTime? datum_od { get; set; }
        public DateTime? datum_do { get; set; }
        public Int16? typ_polozky { get; set; }
        public Int16? poradi { get; set; }
        public Int32? id_systemizace { get; set; }
    }
}
