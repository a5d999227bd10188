/*
 * The single tile region arrays of a sample holder.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegionArrayCollection : ObservableCollection<SingleTileRegionArray>
    {
        /// <summary>
        /// Sorts the arrays in place (bound lists follow).
        /// </summary>
        public void Sort(IComparer<SingleTileRegionArray> comparer)
        {
            TilesHelper.SortInPlace(this, comparer);
        }
    }
}
