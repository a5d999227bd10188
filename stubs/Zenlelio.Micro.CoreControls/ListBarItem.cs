// Stand-in for ListBarItem of the absent control library Zenlelio.Micro.CoreControls: one headed page of a ListBar.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ListBarItem : TabItem
    {
    }
}
