/*
 * Picks a container style from the main window's resources: a container with any TreeViewItem
 * among its visual ancestors gets "TreeViewItem2", any other gets "TreeViewItem1".
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    public class ChannelTreeStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            DependencyObject testcontainer = container;
            while (testcontainer != null)
            {
                testcontainer = VisualTreeHelper.GetParent(testcontainer as Visual);
                if (testcontainer is TreeViewItem)
                {
                    return (Style)System.Windows.Application.Current.MainWindow.FindResource("TreeViewItem2");
                }
            }
            Style result = null;
            // Only this lookup is guarded, so a missing "TreeViewItem1" resource returns null
            // instead of throwing.
            try
            {
                result = (Style)System.Windows.Application.Current.MainWindow.FindResource("TreeViewItem1");
            }
            catch
            {
            }
            return result;
        }
    }
}
