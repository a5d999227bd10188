/*
 * The tile regions of a sample holder.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    public class TileRegionCollection : ObservableCollection<TileRegion>
    {
        /// <summary>
        /// Sorts the regions in place (bound lists follow).
        /// </summary>
        public void Sort(IComparer<TileRegion> comparer)
        {
            TilesHelper.SortInPlace(this, comparer);
        }
    }
}
