/*
 * Drives the grid's filter panel: every handler forwards to the ExtendedDataGridControl set as
 * DataContext, which holds the filter items and applies them. The filter check box applies or
 * removes the filter, the row buttons add AND/OR conditions or remove one, and minimize, edit and
 * remove switch the panel height between a fixed 40 and Auto. The Edit button is visible only
 * while the panel is minimized.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Data.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaktionslogik für ExtendedDataGridFilterControl.xaml
    /// </summary>
    public partial class ExtendedDataGridFilterControl : ExtendedUserControl
    {
        #region Constructor
        public ExtendedDataGridFilterControl()
        {
            InitializeComponent();
        }
        #endregion Constructor

        // OnClick Methods

        #region OnClick Methods
        /// <summary>
        /// Called when clicked on the 'minimize' button.
        /// Sets the height of the current control to minimum (fixed 40).
        /// </summary>
        private void MinimizeFilterControl(object sender, RoutedEventArgs e)
        {
            // DataContext must be an ExtendedDataGridControl; any other DataContext leaves
            // dataGrid null here.
            var dataGrid = this.DataContext as ExtendedDataGridControl;

            // A fixed height of 40 leaves only the header row in view; Edit becomes visible as the
            // way back to full height.
            dataGrid.MinimalHeightOfFilterControl = new GridLength(40d);
            this.editButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called when clicked on the 'remove' ('-') button.
        /// </summary>
        private void RemoveFilterControl(object sender, RoutedEventArgs e)
        {
            // Height and Edit button are reset to the expanded state before the grid is asked to
            // remove the panel.
            var dataGrid = this.DataContext as ExtendedDataGridControl;

            dataGrid.MinimalHeightOfFilterControl = GridLength.Auto;
            this.editButton.Visibility = Visibility.Hidden;
            
            dataGrid.RemoveFilterControl();
        }

        #endregion OnClick Methods

        // OnClick Methods

        #region OnClick Methods
        /// <summary>
        /// Called when the filter check box is checked.
        /// Applies the current filter.
        /// </summary>
        private void ApplyFilter(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ExtendedDataGridControl).ApplyFilter();
        }

        /// <summary>
        /// Called when clicked on the 'and +' button.
        /// Adds a new AND filter item to the current filter.
        /// </summary>
        private void AddNewFilterItemAnd(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ExtendedDataGridControl).AddNewFilterItemAnd();
        }

        /// <summary>
        /// Called when clicked on the 'or +' button.
        /// Adds a new OR filter item to the current filter.
        /// </summary>
        private void AddNewFilterItemOr(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ExtendedDataGridControl).AddNewFilterItemOr();
        }

        /// <summary>
        /// Called when clicked on the 'remove' ('-') button.
        /// removes the selected single filter item from the current filter.
        /// </summary>
        private void RemoveFilterItem(object sender, RoutedEventArgs e)
        {
            // In the item template CommandParameter is bound to the row's own filter item, so the
            // grid receives exactly the item to remove; a null parameter removes nothing.
            var cmd = sender as Button;
            if (cmd.CommandParameter != null)
            {
                (this.DataContext as ExtendedDataGridControl).RemoveFilterItem(cmd.CommandParameter);
            }
        }

        /// <summary>
        /// Called when the filter check box is unchecked.
        /// Removes the current filter.
        /// </summary>
        private void RemoveFilter(object sender, RoutedEventArgs e)
        {
            var dataGrid = this.DataContext as ExtendedDataGridControl;

            dataGrid.RemoveFilter();
        }

        private void EditFilterControl(object sender, RoutedEventArgs e)
        {
            // Undoes MinimizeFilterControl: Auto height shows the condition list again and Edit is
            // hidden.
            var dataGrid = this.DataContext as ExtendedDataGridControl;

            dataGrid.MinimalHeightOfFilterControl = GridLength.Auto;
            this.editButton.Visibility = Visibility.Hidden;
        }


        #endregion OnClick Methods
    }
}
