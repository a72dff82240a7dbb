using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Extensions
{
    public static class CollectionExtension
    {
        /// <summary>
        /// Adds the key or replaces the value stored under it.
        /// </summary>
        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Sets every element to the value and returns the same array.
        /// </summary>
        public static T[] Fill<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
            return array;
        }

        /// <summary>
        /// Sets every element to what the generator gives for its index and returns the same array.
        /// </summary>
        public static T[] Fill<T>(this T[] array, Func<int, T> generator)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = generator(i);
            }
            return array;
        }

        /// <summary>
        /// Splits the sequence into runs; a new run starts where belongTogether(previous, current)
        /// is false.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GroupAdjacentBy<T>(this IEnumerable<T> source, Func<T, T, bool> belongTogether)
        {
            List<T> group = null;
            T previous = default(T);
            foreach (T item in source)
            {
                if (group != null && !belongTogether(previous, item))
                {
                    yield return group;
                    group = null;
                }
                if (group == null)
                {
                    group = new List<T>();
                }
                group.Add(item);
                previous = item;
            }
            if (group != null)
            {
                yield return group;
            }
        }
    }
}
