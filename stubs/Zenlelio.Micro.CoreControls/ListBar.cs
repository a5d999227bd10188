// Stand-in for ListBar of the absent control library Zenlelio.Micro.CoreControls: a bar of headed pages (ListBarItem) of which one is shown.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ListBar : TabControl
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new ListBarItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBarItem;
        }
    }
}
