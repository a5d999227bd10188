/*
 * Removes from a collection every item that matches a condition, one by one through the
 * collection's own Remove, so that observable collections report each removal.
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
    }
}
