/*
 * Removes from a collection every item that matches a condition, one by one through the
 * collection's own Remove, so that observable collections report each removal; reads and writes
 * list items by index without range errors; filters out null items; calls an action for each item,
 * in order or in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Removes the items that match <paramref name="predicate"/> and returns how many were removed.
        /// </summary>
        public static int Remove<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            List<T> matches = collection.Where(predicate).ToList();
            foreach (T item in matches)
            {
                collection.Remove(item);
            }

            return matches.Count;
        }

        /// <summary>
        /// Gets the item at <paramref name="index"/>, or the default value where the list has no such item.
        /// </summary>
        public static T GetItemSafe<T>(this IList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count ? list[index] : default(T);
        }

        /// <summary>
        /// Sets the item at <paramref name="index"/>, first adding default items up to it where the
        /// list is shorter. Returns true if the item changed.
        /// </summary>
        public static bool SetItemSafe<T>(this IList<T> list, int index, T value)
        {
            while (list.Count <= index)
            {
                list.Add(default(T));
            }

            if (EqualityComparer<T>.Default.Equals(list[index], value))
            {
                return false;
            }

            list[index] = value;
            return true;
        }

        /// <summary>
        /// The items that are not null.
        /// </summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class
        {
            return items.Where(item => item != null);
        }

        /// <summary>
        /// Calls <paramref name="action"/> for each item, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Calls <paramref name="action"/> for each item on the thread pool and returns when all
        /// calls have finished.
        /// </summary>
        public static void ParallelForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            System.Threading.Tasks.Parallel.ForEach(items, action);
        }
    }
}
