/*
 * The support points of a tile region.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    public class SupportPointCollection : ObservableCollection<SupportPoint>
    {
    }
}
