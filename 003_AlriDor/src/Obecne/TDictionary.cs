/*
 * Adds a two-argument indexer whose getter returns the given fallback for a missing key instead of
 * throwing. The setter ignores the fallback.
 */
using System.Collections.Generic;

namespace AlriDor.Obecne
{
    public class TDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public TValue this[TKey key, TValue WhenNotContainValue]
        {
            get
            {
                if(!ContainsKey(key))
                {
                    return WhenNotContainValue;
                }
                else
                {
                    return base[key];
                }
            }
            set { base[key] = value; }
        }
    }
}
