using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for OpenImagesTreeControl.xaml
    /// </summary>
    public partial class OpenImagesTreeControl : UserControl
    {
        /// <summary>
        /// Identifies the ViewMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(int), typeof(OpenImagesTreeControl), new UIPropertyMetadata(0));
        
        /// <summary>
        /// gets or sets the view mode for this control
        /// </summary>
        public int ViewMode
        {
            get { return (int)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public OpenImagesTreeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mouse item doubleclick event handler. mainly sets 
        /// corresponding document to current.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a ObbevikDocument selection switches documents; with no selection or any other kind
            // of node the double-click does nothing.
            ObbevikDocument doc = treeView.SelectedItem as ObbevikDocument;
            if(doc != null)
            {
                DocumentContainerCollection docCollection = ZisApplication.Current.
                DocumentManager.DocumentDisplay.CurrentDocumentContainerCollection;

                // Matches by reference equality and does not stop at the first hit, so if several
                // containers hold the same document, the last one becomes current.
                foreach (DocumentContainer container in docCollection)
                    if (container.Document == doc)
                    {
                        // Moving the current item of the collection's default view is what makes
                        // the document active, so every view bound to this collection follows.
                        ICollectionView view = CollectionViewSource.GetDefaultView(docCollection);
                        if(view != null)
                            view.MoveCurrentTo(container);
                    }
            }
        }


    }

    /// <summary>
    /// TreeView subclass that backs the OpenImagesTreeControl This is needed
    /// to use the custom tree view item (<see cref="OpenImagesTreeViewItem"/>).
    /// </summary>
    class OpenImages_InternalTreeView : TreeView
    {
        /// <summary>
        /// Both overrides together make every container the tree generates an
        /// OpenImagesTreeViewItem, so the item template can bind to Level and the sibling
        /// properties.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new OpenImagesTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is OpenImagesTreeViewItem);
        }
    }

    /// <summary>
    /// TreeViewItem subclass that is used by OpenImages_InternalTreeView.
    /// In order to implement custom rendering (like level based indentation in OpenImageWindow)
    /// </summary>
    class OpenImagesTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// -1 means Level has not been computed yet.
        /// </summary>
        private int _level = -1;

        public OpenImagesTreeViewItem()
        {
            System.Diagnostics.Trace.WriteLine(GetType().ToString());
        }
        public Int32 Level
        {
            get
            {
                // Computed once and then cached. A root item gets 0, its children 1 and their
                // children 2.
                if (_level == -1)
                {
                    // For a root item the owner is the tree view itself, not an
                    // OpenImagesTreeViewItem, so the cast yields null.
                    OpenImagesTreeViewItem parent = ItemsControlFromItemContainer(this) as OpenImagesTreeViewItem;
                    _level = (parent != null) ? parent.Level + 1 : 0;
                }

                return _level;
            }
        }

        public Visibility ChildIntendVisibility
        {
            get
            {
                // Hidden rather than Collapsed keeps the indent space in the layout.
                return (this.Level > 0) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility NextSiblingVisibility
        {
            get
            {
                return (this.HasNextSibling) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool HasNextSibling
        {
            get
            {
                OpenImagesTreeViewItem parent = ItemsControlFromItemContainer(this) as OpenImagesTreeViewItem;

                if (parent != null)
                {
                    // The data item is looked up by Header. The last child in its parent has no
                    // next sibling, and a root item always reports false.
                    Int32 index = parent.Items.IndexOf(base.Header);
                    return index < parent.Items.Count - 1;
                }

                return false;
            }
        }

        /// <summary>
        /// Repeated here so nested levels also get the custom item type.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new OpenImagesTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is OpenImagesTreeViewItem);
        }
    }

    /// <summary>
    /// converter used in OpenImagesTreeWindow
    /// </summary>
    class OpenImagesTreeViewLevelToIndentConverter : IValueConverter
    {
        private const double c_IndentSize = 8.0;

        public System.Object Convert( System.Object o, Type type, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // The input must be a boxed int, or the cast throws. For example, level 2 gives a left
            // margin of 2 * 8 = 16.
            return new Thickness((int)o * c_IndentSize, 0, 0, 0);
        }

        public System.Object ConvertBack(System.Object o, Type type, System.Object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }

    }
}
