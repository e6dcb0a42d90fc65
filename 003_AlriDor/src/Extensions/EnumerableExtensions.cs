using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AlriDor.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Metoda ověří, zda první kolekce obsahuje ve všech prvcích druhou kolekci (a případná další data)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static bool ObsahujeVseJako<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // True when both hold the same distinct values, ignoring how often each occurs and in
            // what order.
            return (first.Except(second).Union(second.Except(first))).Count() == 0;
        }

        /// <summary>
        /// Ověřuje, zda jsou všechny prvky v obou kolekcích.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="aCollection1"></param>
        /// <param name="aCollection2"></param>
        /// <returns></returns>
        public static bool JeEkvivalentni<T>(this List<T> aCollection1, List<T> aCollection2)
        {
            // Compares counts and then checks only that the first has nothing missing from the
            // second. So [1,1,2] and [1,2,2] count as equivalent.
            if (aCollection1.Count != aCollection2.Count)
                return false;

            return !aCollection1.Except(aCollection2).Any();
        }

        /// <summary>
        /// Returns the Nth element of the supplied IEnumerable&lt;T>, or default(T) if IEnumerable&lt;T>.Count() &lt;= n.
        /// </summary>
        /// <typeparam name="T">The list item type.</typeparam>
        /// <param name="source">The list to enumerate.</param>
        /// <param name="n">The index of the Nth element to return.</param>
        /// <param name="predicate">Optional predicate to filter list items by.</param>
        /// <returns>The Nth element of the supplied IEnumerable&lt;T>, or default(T) if IEnumerable&lt;T>.Count() &lt;= n.</returns>
        public static T NthOrDefault<T>(this IEnumerable<T> source, int n, Func<T, bool> predicate = null)
        {
            if (source == null) 
                throw new ArgumentNullException("source");

            if (n < 0) 
                throw new ArgumentOutOfRangeException("n", "n must be non-negative");

            int count = 0;

            foreach (var item in source)
            {
                if (predicate == null || predicate(item))
                {
                    // n counts only the items that pass the predicate and starts at 0.
                    if (count == n)
                    {
                        return item;
                    }
                    count++;
                }
            }

            return default(T);
        }
    }

    

}
