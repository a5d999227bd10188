// Stand-in for the tree view helpers of the absent control library Zenlelio.Micro.CoreControls: selects an item of a tree in code.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Selects the container of <paramref name="item"/> at any depth of the tree; returns false when
        /// no generated container holds it.
        /// </summary>
        public static bool SetSelectedItem(this TreeView treeView, object item)
        {
            return treeView != null && item != null && Select(treeView, item);
        }

        private static bool Select(ItemsControl parent, object item)
        {
            TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (container != null)
            {
                container.IsSelected = true;
                return true;
            }

            foreach (object child in parent.Items)
            {
                ItemsControl childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as ItemsControl;
                if (childContainer != null && Select(childContainer, item))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
