/*
 * Code-behind for a metadata panel that shows a tree of XML elements, expand and collapse buttons,
 * and the attributes of the selected element. Both buttons run the same recursive walk, which sets
 * IsExpanded on every generated TreeViewItem, children before parents. Selecting an element copies
 * its attributes into a dependency property that bindings can display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.Generic;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for MetadataTreeViewControl.xaml
    /// </summary>
    public partial class MetadataTreeViewControl : UserControl
    {
        public MetadataTreeViewControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MetadataElementProperty =
            DependencyProperty.Register("MetadataElement", typeof(XElement), typeof(MetadataTreeViewControl), new UIPropertyMetadata(null));
        public XElement MetadataElement
        {
            get { return (XElement)GetValue(MetadataElementProperty); }
            set { SetValue(MetadataElementProperty, value); }
        }

        /// <summary>
        /// Holds the attributes of the last selected element. It keeps its old value when the new
        /// selection is not an XElement.
        /// </summary>
        public static readonly DependencyProperty CurrentMetadataAttributesProperty =
            DependencyProperty.Register("CurrentMetadataAttributes", typeof(IEnumerable<XAttribute>), typeof(MetadataTreeViewControl), new UIPropertyMetadata(null));
        public IEnumerable<XAttribute> CurrentMetadataAttributes
        {
            get
            {
                return (IEnumerable<XAttribute>)GetValue(CurrentMetadataAttributesProperty);
            }
            set
            {
                SetValue(CurrentMetadataAttributesProperty, value);
            }
        }

        private static void ExpandTreeView(TreeView treeView, bool expand)
        {
            var generator = treeView.ItemContainerGenerator;

            // ContainerFromIndex returns null for items whose containers are not generated, so
            // those items are skipped.
            for (int i = 0, n = treeView.Items.Count; i < n; i++)
            {
                // this will give us the top-level (root) node.
                if (generator.ContainerFromIndex(i) is TreeViewItem postRootItemContainers)
                {
                    ExpandRecursively(postRootItemContainers, expand);
                }
            }
        }

        private static void ExpandRecursively(ItemsControl itemsControl, bool expand)
        {
            var generator = itemsControl.ItemContainerGenerator;

            for (int i = 0, n = itemsControl.Items.Count; i < n; i++)
            {
                // Only containers that already exist are reached, so children under a node that
                // has never been shown may stay collapsed after one click.
                ItemsControl childControl = generator.ContainerFromIndex(i) as ItemsControl;
                if (childControl != null && childControl.Items.Count > 0)
                {
                    ExpandRecursively(childControl, expand);
                }
            }

            // Each node is set after its children. The TreeView itself is not a TreeViewItem, so
            // the walk leaves it unchanged.
            if (itemsControl is TreeViewItem item)
                item.IsExpanded = expand;
        }

        private void ExpandTreeView_ButtonClick(object sender, RoutedEventArgs e)
        {
            ExpandTreeView(this.treeview, true);
        }

        private void CollapseTreeView_ButtonClick(object sender, RoutedEventArgs e)
        {
            ExpandTreeView(this.treeview, false);
        }

        private void OnSelectedMetadataNodeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Attributes() is evaluated lazily, so the property holds a query over the selected
            // element rather than a fixed list.
            if (this.treeview.SelectedItem is XElement xElement)
                this.CurrentMetadataAttributes = xElement.Attributes();
        }
    }
}
