/*
 * The single tile region arrays of a sample holder.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegionArrayCollection : ObservableCollection<SingleTileRegionArray>
    {
    }
}
