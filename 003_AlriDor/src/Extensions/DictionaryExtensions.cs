/*
 * Two dictionary helpers: one joins every entry into "[key=value]" pieces, and the other looks up
 * a key and returns null instead of throwing when the key is absent.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;

namespace AlriDor.Extensions
{
    public static class DictionaryExtensions
    {
        public static string ToStringWithSquareBrackets(this Dictionary<string, string> dict)
        {
            string res = string.Empty;
            // An empty dictionary gives an empty string, and {a=1, b=2} gives "[a=1][b=2]".
            dict.ForEach(aa => res += "[" + aa.Key + "=" + aa.Value + "]");
            return res;
        }

        /// <summary>
        /// Hodnota ke klíči, null když klíč chybí.
        /// </summary>
        public static TValue GetValueOrNull<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key) where TValue : class
        {
            return dict.TryGetValue(key, out TValue value) ? value : null;
        }
    }
}
