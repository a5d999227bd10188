/*
 * The support points of a tile region (or of a template); the points added to a region's
 * collection know that region as their parent.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Ties support points to their tile region: with an owner, each point inserted or set in place
    /// gets it as ParentTileRegion, and each point removed or cleared loses it. Without an owner
    /// the links stay as they are.
    /// </summary>
    public class SupportPointCollection : ObservableCollection<SupportPoint>
    {
        private readonly TileRegion owner;

        public SupportPointCollection()
        {
        }

        public SupportPointCollection(TileRegion owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, SupportPoint item)
        {
            base.InsertItem(index, item);
            Adopt(item);
        }

        protected override void SetItem(int index, SupportPoint item)
        {
            // Release before overwriting, since the replaced point is no longer reachable after
            // base.SetItem.
            Release(this[index]);
            base.SetItem(index, item);
            Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            // Taken before removal, because base.RemoveItem shifts the later points down one
            // index.
            SupportPoint item = this[index];
            base.RemoveItem(index);
            Release(item);
        }

        protected override void ClearItems()
        {
            foreach (SupportPoint item in this)
            {
                Release(item);
            }

            base.ClearItems();
        }

        private void Adopt(SupportPoint item)
        {
            if (owner != null && item != null)
            {
                item.ParentTileRegion = owner;
            }
        }

        private void Release(SupportPoint item)
        {
            // The parent is cleared only if it is still this owner, so a point moved to another
            // region keeps that region.
            if (owner != null && item != null && item.ParentTileRegion == owner)
            {
                item.ParentTileRegion = null;
            }
        }
    }
}
