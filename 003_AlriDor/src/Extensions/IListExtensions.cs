/*
 * List helpers that swap two positions or move items out of a source list, either by predicate,
 * all at once, or as the first count items returned in a new list. Each Move overload changes
 * source in place and returns either the number of items moved or the removed items themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlriDor.Extensions
{
    public static class IListExtensions
    {
        public static void Swap<T>(this IList<T> list, int indexA, int indexB)
        {
            // Both indices must be valid, and swapping an index with itself leaves the list
            // unchanged.
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }


        public static int Move<T>(this List<T> source, List<T> target, Func<T, Boolean> predicate)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");
            if (predicate == null)
                throw new ArgumentNullException("predicate");
            // The matches are copied first so that source is not changed while the predicate query
            // still enumerates it; they are appended to target in their source order.
            List<T> s = source.Where(predicate).ToList();
            foreach (T o in s)
            {
                source.Remove(o);
                target.Add(o);
            }
            return s.Count;
        }

        public static int Move<T>(this List<T> source, List<T> target)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (target == null)
                throw new ArgumentNullException("target");
            // The count is taken before Clear, and target keeps its existing items with source's
            // items appended.
            var result = source.Count;
            target.AddRange(source);
            source.Clear();
            return result;
        }

        public static List<T> Move<T>(this List<T> source, int count)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count", "count nemůže být záporný.");
            if (count == 0)
                return new List<T>();
            // The count is capped at the list size, so count 5 on a 3-item list returns all 3 and
            // leaves source empty.
            count = Math.Min(count, source.Count);
            var result = source.GetRange(0, count);
            source.RemoveRange(0, count);
            return result;
        }

    }



}
