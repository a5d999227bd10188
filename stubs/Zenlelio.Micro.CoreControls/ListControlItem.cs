// Stand-in for ListControlItem of the absent control library Zenlelio.Micro.CoreControls: a button of a list control bar.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ListControlItem : Button
    {
    }
}
