// Stand-in for ExtendedListBox of the absent control library Zenlelio.Micro.CoreControls: the suite's list box.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ExtendedListBox : ListBox
    {
    }
}
