using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Disposing of collections of disposable items.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes of every item of the collection (null items are skipped).
        /// </summary>
        public static void DisposeAll<T>(this IEnumerable<T> items) where T : IDisposable
        {
            if (items == null)
            {
                return;
            }

            foreach (T item in items.ToList())
            {
                if (item != null)
                {
                    item.Dispose();
                }
            }
        }
    }
}
