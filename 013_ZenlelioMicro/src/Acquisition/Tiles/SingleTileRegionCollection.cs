/*
 * The single tile regions of a sample holder, or the positions of a single tile region array
 * (those know the array as their parent).
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Keeps the parent link of each region in step with membership: with an owning array, each
    /// region put in (insert or replace) gets that array as ParentArray, and each region taken out
    /// loses it. Without an owner it only holds the regions.
    /// </summary>
    public class SingleTileRegionCollection : ObservableCollection<SingleTileRegion>
    {
        private readonly SingleTileRegionArray owner;

        /// <summary>
        /// Regions added here keep whatever parent they already have.
        /// </summary>
        public SingleTileRegionCollection()
        {
        }

        public SingleTileRegionCollection(SingleTileRegionArray owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Sorts the regions in place (bound lists follow).
        /// </summary>
        public void Sort(IComparer<SingleTileRegion> comparer)
        {
            TilesHelper.SortInPlace(this, comparer);
        }

        protected override void InsertItem(int index, SingleTileRegion item)
        {
            base.InsertItem(index, item);
            Adopt(item);
        }

        protected override void SetItem(int index, SingleTileRegion item)
        {
            // The old region is released before the slot is overwritten; afterwards this[index]
            // returns the new one.
            Release(this[index]);
            base.SetItem(index, item);
            Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            SingleTileRegion item = this[index];
            base.RemoveItem(index);
            Release(item);
        }

        protected override void ClearItems()
        {
            // Released while the items can still be enumerated; base.ClearItems empties the list.
            foreach (SingleTileRegion item in this)
            {
                Release(item);
            }

            base.ClearItems();
        }

        private void Adopt(SingleTileRegion item)
        {
            if (owner != null && item != null)
            {
                item.ParentArray = owner;
            }
        }

        private void Release(SingleTileRegion item)
        {
            // A region that was meanwhile added to another array keeps that array as its parent.
            if (owner != null && item != null && item.ParentArray == owner)
            {
                item.ParentArray = null;
            }
        }
    }
}
