/*
 * Sorts a bindable collection in place: items are ordered with the comparer, then moved into their
 * sorted positions.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Zenlelio.Micro
{
    public class SortableBindableObjectCollection<T> : BindableObjectCollection<T> where T : BindableObject
    {
        #region Public Methods

        public void Sort(IComparer<T> comparer)
        {
            IEnumerable<T> tempsorteditems = Items.OrderBy(t=>t, comparer);
            IList sortedItems = tempsorteditems.ToList();
            foreach (T item in sortedItems)
            {
                // Going in sorted order leaves earlier positions final, so each item sits at or
                // after its target.
                Move(IndexOf(item), sortedItems.IndexOf(item));
            }
        }

        #endregion
    }
}
