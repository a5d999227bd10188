/*
 * Chooses list item styles by item type: FluorescenceContrastObject items get
 * fluorescenceItemStyle, and all others get contrastBaseItemStyle. Both keys are looked up from
 * the ItemsControl that owns the container, and FindResource throws if a key cannot be reached
 * from there.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Acquisition.Windows
{
    public class ContrastObjectStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var listBoxItem = ItemsControl.ItemsControlFromItemContainer(container);

            if (item is FluorescenceContrastObject)
                return (Style)listBoxItem.FindResource("fluorescenceItemStyle");

            return (Style)listBoxItem.FindResource("contrastBaseItemStyle");
        }
    }
}
