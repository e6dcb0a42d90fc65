/*
 * Gives each instance a random number that is not yet present in sql_filter.tmpcoll1, and keeps a
 * count of live instances in a shared cache entry. The constructor increments the cached count and
 * then draws the number, and the finalizer decrements the count whenever the garbage collector
 * runs it.
 */
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using AlriDor.Data;

namespace AlriDor.Prava
{
    public class SqlFilter
    {
        /// <summary>
        /// Drawn once in the constructor and checked against sql_filter at that moment.
        /// </summary>
        private decimal instanceDecimal;

        #region Properties

        /// <summary>
        /// Backed by the cache key SqlFiltr.pocetInstanci, so every instance using that cache
        /// shares one count. A missing entry reads as 0.
        /// </summary>
        private int pocetInstanci
        {
            get
            {
                object cObject = CacheInfo.GetItemFromCache("SqlFiltr.pocetInstanci");
                if (cObject != null)
                    return (int)cObject;
                else
                    return 0;
            }
            set
            {
                CacheInfo.AddItemToCache("SqlFiltr.pocetInstanci", value);
            }
        }

        private Dictionary<String, String> vytvorenaView
        {
            get
            {
                object cObject = CacheInfo.GetItemFromCache("SqlFiltr.vytvorenaView");
                if (cObject != null)
                    return (Dictionary<String, String>)cObject;
                else
                    return null;
            }
            set
            {
                CacheInfo.AddItemToCache("SqlFiltr.vytvorenaView", value);
            }
        }

        #endregion

        public SqlFilter()
        {
            pocetInstanci++;
            instanceDecimal = getNewInstanceDecimal();
        }

        /// <summary>
        /// Vrací náhodné číslo, které dosud není použito v tabulce sql_filter
        /// </summary>
        private decimal getNewInstanceDecimal()
        {
            decimal result;
            int pocetError;
            do
            {
                // NextDouble is in [0,1), so truncating the product gives a whole number from zero
                // up to one below the multiplier. The loop repeats until COUNT(*) finds no row
                // holding that number.
                result = Math.Truncate((decimal)(rnd.NextDouble() * 10000000000));
                pocetError = SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM sql_filter WHERE tmpcoll1 = " + result, (int)0);
            } while (pocetError > (int)0);

            return result;
        }
        /// <summary>
        /// One Random instance is shared by every SqlFilter.
        /// </summary>
        static Random rnd = new Random();

        ~SqlFilter()
        {
            pocetInstanci--;
        }
    }
}
