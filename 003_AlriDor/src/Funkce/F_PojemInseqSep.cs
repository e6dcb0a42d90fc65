/*
 * Returns the positive codes stored under a concept name in cis_pojmy as one string joined by a
 * separator, optionally wrapped in separators, and caches each result.
 */
using System;
using AlriDor.Extensions;
using AlriDor.Data;
using System.Data;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Vrací vrací pojem jako řetězec oddělený zadaným znakem
    /// </summary>
    public class F_PojemInseqSep
    {
        static string _cacheKey = "f_pojeminseqsep";
        /// <summary>
        /// Funkce vrací pojem jako řetězec oddělený zadaným znakem  
        /// as_pojem = název pojmu 
        /// as_separator = oddělovací znak
        /// ab_ohraniceni_sep = true dává jako první a poslední znak oddělovač
        /// </summary>
        public static string Get(string as_pojem, string as_separator, bool ab_ohraniceni_sep)
        {
            int li;     // načtený kód.
            string ls_kody = string.Empty;
            as_pojem = as_pojem.SafeTrim();
            string ls_prazdny_pojem = as_separator + as_separator;
            // The key covers all three inputs, so the same concept with another separator or
            // bounding flag is fetched and cached separately.
            String cacheKey = _cacheKey + as_pojem + "|" + as_separator + "|" + ab_ohraniceni_sep;

            object o = CacheInfo.GetItemFromCache(cacheKey);
            if (o != null) return o.ToString();

            #region var str := "SELECT kod FROM cis_pojmy WHERE nazev = @pojem AND kod > 0 ORDER BY kod"
            // Only codes above zero are read, in ascending order. For example, codes 3 and 7 with
            // "," give "3,7", or ",3,7," when bounding is on.
            string str = "SELECT kod FROM cis_pojmy WHERE nazev = @pojem AND kod > 0 ORDER BY kod";
            #endregion
            ParametryPrikazu paramCollection = new ParametryPrikazu { 
            new VelmeZo("pojem",DbType.String,as_pojem),};
            using (IDataReader dr = SqlPrikaz.ExecuteReader(str, paramCollection))
            {
                while (dr.Read())
                {
                    li = GetNullOrData.GetInt32(dr, 0, 0);
                    if (ls_kody.Length > 0)
                    {
                        ls_kody += as_separator;
                    }
                    ls_kody += li.ToString();
                }
            }

            if (ab_ohraniceni_sep == true)
            {
                ls_kody = as_separator + ls_kody + as_separator;
            }

            // With no codes and bounding on, the result would be two separators, so it is reduced
            // to one. With bounding off, no codes give an empty string.
            if (ls_kody == ls_prazdny_pojem)
            {
                ls_kody = as_separator;
            }

            // Empty results are cached too, and since an empty string is not null, later calls
            // return them without querying.
            CacheInfo.AddItemToCache(cacheKey, ls_kody);

            return ls_kody;
        }

    }
}
