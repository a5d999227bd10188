/*
 * The single tile regions of a sample holder.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegionCollection : ObservableCollection<SingleTileRegion>
    {
    }
}
