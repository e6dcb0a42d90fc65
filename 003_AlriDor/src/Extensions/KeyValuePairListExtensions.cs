/*
 * Lookups over a list of string pairs that work like a dictionary. Keys are compared with string
 * equality, and when keys repeat the first match wins.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Extensions
{
    public static class KeyValuePairListExtensions
    {
        public static string GetValue(this List<KeyValuePair<string, string>> list, string key)
        {
           // A missing key gives the default pair, whose Value is null.
           return  list.FirstOrDefault(x => x.Key == key).Value;
        }

        public static string GetValueOrDefault(this List<KeyValuePair<string, string>> list, string key, string defaultValue=null )
        {
            var ret = list.FirstOrDefault(x => x.Key == key);
            // A missing key is detected by comparing with the default pair (null key, null value),
            // so a stored pair with a null key and a null value also counts as missing when looked
            // up with a null key.
            if (ret.Equals(default(KeyValuePair<string, string>)))
               return defaultValue;
            else
                return ret.Value;
        }

        public static void AddOrUpdate(this List<KeyValuePair<string, string>> list, string key, string value)
        {
            // Only the first matching entry is replaced, and any later duplicates stay as they
            // are.
            int index = list.FindIndex(x => x.Key == key);
            //musím provést nahrazení celého itemu, jinak nastanou problémy s jeho použitím v LINQu
            if (index >= 0)
                list[index] = new KeyValuePair<string, string>(key, value);
            else
                list.Add(new KeyValuePair<string, string>(key, value));
        }

        public static bool ContainsKey(this List<KeyValuePair<string, string>> list, string key)
        {
            return list.Any(x => x.Key == key);
        }

    }
}
