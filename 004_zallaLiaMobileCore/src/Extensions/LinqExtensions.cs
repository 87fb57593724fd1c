using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Extensions
{
    public static class LinqExtensions
    {
        //.None() doesnt like being passed a null value, so we have our own method to handle it
        public static bool None<T>(this IEnumerable<T> collection)
            => collection?.Any() != true;

        //.None() doesnt like being passed a null value, so we have our own method to handle it
        public static bool None<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
            => collection?.Any(predicate) != true;

        //just opposite of .None() so that we dont have type twice.
        public static bool Some<T>(this IEnumerable<T> collection)
            => !collection.None();

        //just opposite of .None() so that we dont have type twice.
        public static bool Some<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
            => !collection.None(predicate);

        /// <summary>
        /// Keeps the first element seen for each key, in source order, and throws on null source
        /// when enumerated.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                    yield return element;
            }
        }
    }
}
