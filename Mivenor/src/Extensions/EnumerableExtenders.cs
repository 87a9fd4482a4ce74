/*
 * Adds three sequence helpers: running an action on each item in turn, pairing two sequences into
 * a dictionary by position, and flattening a sequence of sequences into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivenor.Extensions
{
    public static class EnumerableExtenders
    {
        /// <summary>
        /// Runs the action on every item at once.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Items are visited one after another in enumeration order; an exception from the
            // action stops the loop and leaves later items unvisited.
            foreach (var item in source) action(item);
        }

        /// <summary>
        /// Pairs keys and values by position.
        /// </summary>
        public static Dictionary<K, V> Zip<K, V>(this IEnumerable<K> keys, IEnumerable<V> values)
        {
            var dictionary = new Dictionary<K, V>();
            // The value enumerator is disposed when the loop ends. Keys beyond the last value are
            // skipped and extra values are ignored; e.g. keys a,b,c with values 1,2 give {a:1,
            // b:2}. A repeated key makes Add throw.
            using (var valueEnumerator = values.GetEnumerator())
                foreach (var key in keys)
                    if (valueEnumerator.MoveNext()) dictionary.Add(key, valueEnumerator.Current);
            return dictionary;
        }

        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source)
        {
            // Deferred: nothing is read until the result is enumerated.
            return source.SelectMany(s => s);
        }
    }
}
