using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SharedPatterns.Collections
{
    /// <summary>
    /// List operations for any sequence.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items of the sequence that match, in their order.
        /// </summary>
        public static List<T> FindAll<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            var found = new List<T>();
            foreach (var item in items)
            {
                if (match(item))
                {
                    found.Add(item);
                }
            }

            return found;
        }

        /// <summary>
        /// True for a null or an empty sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return true;
            }

            using (var enumerator = items.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Runs the action on every item, in order (plain static, beside the extension of
        /// Zenlelio.Micro.CollectionExtensions).
        /// </summary>
        public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
