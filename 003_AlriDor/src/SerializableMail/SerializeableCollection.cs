/*
 * Copies the entries of a NameValueCollection or a StringDictionary into a serializable string
 * dictionary and writes them back into such a collection later. A null source gives null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace AlriDor.SerializableMail
{
    [Serializable]
    class SerializeableCollection
    {
        private System.Collections.Generic.Dictionary<string, string> Collection = new System.Collections.Generic.Dictionary<string, string>();

        internal SerializeableCollection()
        { }

        internal static SerializeableCollection GetSerializeableCollection(System.Collections.Specialized.NameValueCollection col)
        {
            if (col == null)
            {
                return null;
            }
            SerializeableCollection sc = new SerializeableCollection();
            foreach (string key in col.Keys)
            {
                // For a key with several values, the NameValueCollection indexer returns them
                // joined by commas, so they are stored as one string.
                sc.Collection.Add(key, col[key]);
            }
            return sc;
        }

        internal static SerializeableCollection GetSerializeableCollection(System.Collections.Specialized.StringDictionary col)
        {
            if (col == null)
            {
                return null;
            }
            SerializeableCollection sc = new SerializeableCollection();
            foreach (string key in col.Keys)
            {
                // Keys come out of a StringDictionary in lower case, so they are stored and
                // restored in lower case.
                sc.Collection.Add(key,col[key]);
            }
            return sc;
        }

        internal void SetColletion(System.Collections.Specialized.NameValueCollection scol)
        {
            // NameValueCollection.Add appends to an existing key rather than replacing it, so
            // restoring into a non-empty collection adds values.
            foreach (string key in this.Collection.Keys)
            {
                scol.Add(key, this.Collection[key]);
            }
        }

        internal void SetColletion(System.Collections.Specialized.StringDictionary scol)
        {
            foreach (string key in this.Collection.Keys)
            {
                // An existing key is overwritten instead of added again, because
                // StringDictionary.Add throws on a duplicate key.
                if (scol.ContainsKey(key))
                {
                    scol[key] = this.Collection[key];
                }
                else
                {
                    scol.Add(key, this.Collection[key]);
                }
            } 
        }
    }
}
