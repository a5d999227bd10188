// Stand-in for ExtendedScrollViewer of the absent control library Zenlelio.Micro.CoreControls: a scroll viewer.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ExtendedScrollViewer : ScrollViewer
    {
    }
}
