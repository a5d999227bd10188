// Stand-in for TreeViewHelper of the absent control library Zenlelio.Micro.CoreControls: selects or unselects items of a tree in code.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// Selects the container of <paramref name="item"/> at any depth of the tree (see TreeViewExtensions.SetSelectedItem).
        /// </summary>
        public static bool SelectItem(TreeView treeView, object item)
        {
            return treeView.SetSelectedItem(item);
        }

        /// <summary>
        /// Unselects every generated container of the tree, at any depth.
        /// </summary>
        public static void UnselectAllItems(TreeView treeView)
        {
            if (treeView != null)
            {
                Unselect(treeView);
            }
        }

        private static void Unselect(ItemsControl parent)
        {
            foreach (object child in parent.Items)
            {
                TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (container != null)
                {
                    container.IsSelected = false;
                    Unselect(container);
                }
            }
        }
    }
}
