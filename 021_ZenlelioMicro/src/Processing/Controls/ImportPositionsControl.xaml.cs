/*
 * Code-behind for the positions list. Its only logic selects a row when a control inside that
 * row's template gets focus, so the selected position matches the one being edited.
 */
#region

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;

#endregion

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    ///   Interaction logic for ImportPositionsControl.xaml
    /// </summary>
    public partial class ImportPositionsControl
    {
        #region Constructors

        public ImportPositionsControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The enclosing ListViewItem is selected only when it is not selected already. Its data
        /// item is also set as the list's SelectedItem.
        /// </summary>
        private void ItemTemplateElementGotFocus(object sender, RoutedEventArgs e)
        {
            var element = sender as DependencyObject;
            var parent = element.FindAncestor<ListViewItem>();
            if (parent != null && !parent.IsSelected)
            {
                parent.IsSelected = true;
                this.positionsListView.SelectedItem = parent.DataContext;
            }
        }

        #endregion
    }
}
