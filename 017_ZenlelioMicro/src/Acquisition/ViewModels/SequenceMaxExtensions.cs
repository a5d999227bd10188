using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The largest item of a list by a comparison, with its index (the first of equal largest items).
    /// </summary>
    public static class SequenceMaxExtensions
    {
        public static T Max<T>(this IList<T> items, Comparison<T> comparison, out int index)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (items.Count == 0)
            {
                throw new InvalidOperationException("The sequence contains no elements.");
            }

            index = 0;
            for (int i = 1; i < items.Count; i++)
            {
                if (comparison(items[i], items[index]) > 0)
                {
                    index = i;
                }
            }

            return items[index];
        }
    }
}
