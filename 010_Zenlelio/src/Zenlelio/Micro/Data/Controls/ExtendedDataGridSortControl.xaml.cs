/*
 * Edits the grid's sort as an ordered list of rules held in the grid's SortItems collection, which
 * is also the ListBox's items source, so list and collection indices match. Loading rebuilds the
 * list from the grid's current SortDescriptions, or one blank rule when there are none. Add and
 * Delete keep "Then by" on every rule after the first and the + button on the last rule only.
 * Apply clears the grid's sort and rebuilds it from the rules in list order. Rows select
 * themselves on mouse-down, and the Delete handler relies on that.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid;
using System;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    ///     UserControl for configuring Sortrules for an ExtendedDataGrid.
    /// </summary>
    public partial class ExtendedDataGridSortControl : ExtendedUserControl
    {
        /// <summary>
        ///     The collection contains the SortRules.
        /// </summary>
        private ObservableCollection<ExtendedDataGridFilterItem> tableSortItems;

    /// <summary>
        ///     The number of columns in the assigned DataGrid.
        /// </summary>
        private int columnCount;

        /// <summary>
        ///     Collection, which contains the actual SortDescriptions of the assigned DataGrid.
        /// </summary>
        private SortDescriptionCollection sortDescriptionCollection;

        /// <summary>
        ///     Parent-ListboxItem of a SortRule
        /// </summary>
        private ListBoxItem listBoxItem;

        /// <summary>
        ///     Child-Border of a SortRule
        /// </summary>
        private Border border;

        /// <summary>
        ///     The Child-CellPresenter of a SortRule
        /// </summary>
        private ContentPresenter cell;

        /// <summary>
        ///     The DataTemplate of a SortRule
        /// </summary>
        private DataTemplate dataTemplate;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExtendedDataGridSortControl"/> class.
        /// </summary>
        public ExtendedDataGridSortControl()
        {
            // Nothing is read here; tableSortItems and the grid's sort are picked up only in
            // Listbox_Loaded, so every other handler depends on that having run.
            this.InitializeComponent();
        }

        /// <summary>
        ///     Listbox eventhandler for loading sorting rules.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void Listbox_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the actual TableSortItems
            this.tableSortItems = (this.DataContext as ExtendedDataGridControl).SortItems;

            // Get the actual Number of Columns of the assigned DataGrid
            this.columnCount = (this.DataContext as ExtendedDataGridControl).Columns.Count;

            // Get the Items from ExtendedDataGridControl's SortDescription
            this.sortDescriptionCollection = (this.DataContext as ExtendedDataGridControl).Items.SortDescriptions;

            // Clear ItemsList
            this.tableSortItems.Clear();

            /* 
             * No SortRules are applied:
             * -> Create new SortRule for ListBox
             * -> Set Column to Null
             * -> Add Element to ObervableCollection, therefor it will be displayed by the ListBox
             */
            if (this.sortDescriptionCollection == null || this.sortDescriptionCollection.Count == 0)
            {
                // A single blank rule gives the user a row to start from; because it is first, it
                // keeps the filter item's default label.
                ExtendedDataGridFilterItem filterItem = new ExtendedDataGridFilterItem(this.DataContext as ExtendedDataGridControl);
                // A null column marks the rule as unset; ApplySort stops at the first such rule.
                filterItem.SelectedColumn = null;
                this.tableSortItems.Add(filterItem);
            }
            else 
            {
                /*
                 * SortDescription from DataGrid are present:
                 * -> Create new SortRule for each available SortRule from the DataGrid
                 * -> Set SelectedColumn from appropriate SortRule, therefor it will be preselected with a DataGridColumn
                 * -> Set Sorting Direction to appropriate DataGridColumn, therefor it will be preselected with an ascending or descending sort order
                 * -> Add Element to ObervableCollection, therefor it will be displayed by the ListBox
                 * -> For the first SortRule set the text to "Sort by"
                 * -> For the upcoming SortRules (if present) set the text to "Then by"
                 */
                for (int i = 0; i < sortDescriptionCollection.Count; ++i)
                {
                    // One rule is added per existing sort description, in the same order, so the
                    // grid's sort priority reads top to bottom.
                    ExtendedDataGridFilterItem filterItem = new ExtendedDataGridFilterItem(this.DataContext as ExtendedDataGridControl);
                    // The PropertyName is matched against column keys; ApplySort writes each
                    // header's ColumnKey as PropertyName, so a sort set here is found again on the
                    // next load.
                    filterItem.SelectedColumn = (this.DataContext as ExtendedDataGridControl).FindColumnByKey(sortDescriptionCollection[i].PropertyName);
                    this.tableSortItems.Add(filterItem);
                    // SortState drives the row template, whose DataTrigger checks the Descending
                    // radio button when SortState is Descending; otherwise the Ascending button
                    // stays checked by default.
                    if (sortDescriptionCollection[i].Direction == ListSortDirection.Descending)
                    {
                        filterItem.SortState = SortToggleButtonState.Desc;
                    }
                    else
                    {
                        filterItem.SortState = SortToggleButtonState.Asc;
                    }
                    // E.g. with three sort descriptions, rules 1 and 2 read "Then by" and rule 0
                    // keeps its default label.
                    if (i > 0) // First item always Sort by last elements are Then by
                    {
            filterItem.LabelSortContent = Localizer.Instance.GetString("DataTableSortWindow_ThenBy", "Then by");
                    }
                }
            }
            
            // Adjust the visibility of the add-Button for each SortRule.
            this.ChangeButtonVisibilty();
        }

        /// <summary>
        ///     Button eventhandler for adding a new SortRule to the ListBox 
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Add a new SortRule to the ObservableCollection
            this.tableSortItems.Add(new ExtendedDataGridFilterItem(this.DataContext as ExtendedDataGridControl));

            // Label every SortRule after the first with "Then by" and adjust the visibility of the add-Button
            for (int i = 1; i < this.tableSortItems.Count; ++i)
            {
                // Relabelling from index 1 on every add gives the same result each time and leaves
                // the first rule untouched.
                this.tableSortItems[i].LabelSortContent = Localizer.Instance.GetString("DataTableSortWindow_ThenBy", "Then by");
            }
            this.ChangeButtonVisibilty();
        }

        /// <summary>
        ///     Button eventhandler for deleting a SortRule, selected in the ListBox
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // A rule is removed only when one is selected and at least two exist, so the list
            // never becomes empty. Otherwise the first rule's column is cleared: with one rule the
            // - button blanks it, and with three rules and none selected it blanks rule 0.
            if (this.listbox.SelectedIndex >= 0 && this.listbox.Items.Count > 1)
            {
                // SortItems is the same collection as tableSortItems, so the selected index names
                // the clicked row, which ListBoxItem_OnPreviewMouseDown selected before the button
                // handled the click.
                this.tableSortItems.Remove((this.DataContext as ExtendedDataGridControl).SortItems[listbox.SelectedIndex]);
            }
            else {
            // Reset SelectedColumn
            this.tableSortItems[0].SelectedColumn = null;
            }

            // Adjust the visibility of the add-Button for each SortRule
            this.ChangeButtonVisibilty();
        }

        /// <summary>
        ///     Button eventhandler that performs the sort operations
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ApplySort(object sender, RoutedEventArgs e)
        {
            // Descriptions are added in list order, so the first applied rule is the primary sort
            // key and each later one only breaks ties.
            ExtendedDataGridControl ownDataGrid = this.DataContext as ExtendedDataGridControl;

            // Reset the SortDescriptions of the ExtendedDataGridControl
            ownDataGrid.Items.SortDescriptions.Clear();

            // Reset the SortDirections of the DataGridColumns of the ExtendedDataGridControl
            for (int k = 0; k < ownDataGrid.Columns.Count; k++)
            {
                // Clears the header arrows of all columns so that columns absent from the new
                // rules show no sort indicator.
                ownDataGrid.Columns[k].SortDirection = null;
            }

            // Iterate over each SortRule (=The number of ListBoxItems)
            for (int i = 0; i < this.listbox.Items.Count; ++i)
            {
                // Rules after the first unset rule are ignored even when they have a column. With
                // rules A, unset, B only A is applied, and with rule 0 unset the grid is left
                // unsorted because everything was cleared above.
                if (this.tableSortItems[i].SelectedColumn == null)
                {
                    return;
                }

                // The row's controls are reached through the visual tree; this assumes the
                // container's first child is a Border whose first child is the ContentPresenter
                // holding the applied ItemTemplate.
                listBoxItem = (ListBoxItem)(listbox.ItemContainerGenerator.ContainerFromIndex(i));
                border = (Border)VisualTreeHelper.GetChild(listBoxItem, 0);
                cell = (ContentPresenter)VisualTreeHelper.GetChild(border, 0);
                dataTemplate = cell.ContentTemplate;

                // FindName on the presenter's template finds this row's instance of the named
                // ComboBox and Ascending radio button.
                object selectedColumn = dataTemplate.FindName("selectedColumn", cell);
                object toggleASC = dataTemplate.FindName("toggleAsc", cell);

                // A row whose template has no such combobox is skipped, but later rules are still
                // processed.
                if (selectedColumn == null)
                {
                    continue;
                }

                /* Build new SortRule: 
                 * It consists of the SortDirection and the bound column (Column from ExtendedDataGridControl)
                 * SortDirection is chosen by a ToggleButton, ASC- (Ascending Sort) or DESC (Descending Sort)
                 * Selected Column is chosen by a ComboBox
                 */
                string sortString = (tableSortItems[i].SelectedColumn.Header as ExtendedColumnHeader).ColumnKey;
                // A header with an empty ColumnKey adds no sort description for this rule; later
                // rules still run.
                if (!sortString.Equals(string.Empty))
                {
                    SortDescription newSortDescription = new SortDescription();
                    newSortDescription.PropertyName = sortString;
                    // The direction comes from the row's Ascending radio button as currently
                    // shown, not from SortState; if that button is unchecked, the rule sorts
                    // Descending.
                    if ((toggleASC as ToggleButton).IsChecked.Value)
                    {
                        // Each accepted rule sets both the view's sort description and the
                        // column's SortDirection, which the DataGrid shows as the header arrow.
                        newSortDescription.Direction = ListSortDirection.Ascending;

                        // Set SortDirection for the currently processed DataGridColumn
                        tableSortItems[i].SelectedColumn.SortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        newSortDescription.Direction = ListSortDirection.Descending;

                        // Set SortDirection for the currently processed DataGridColumn
                        tableSortItems[i].SelectedColumn.SortDirection = ListSortDirection.Descending;
                    }

                    // Add the new SortRule to the SortDescriptionsCollection of the ExtendedDataGrid
                    ownDataGrid.Items.SortDescriptions.Add(newSortDescription);
                }
            }
        }

        /// <summary>
        ///     Toggle eventhandler that adjusts to use an ascending SortOrder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ToggleButtonASC_Checked(object sender, RoutedEventArgs e)
        {
            // Records the choice on the rule of the button's own row, which is its data context,
            // whether the row is selected or not.
            ((ExtendedDataGridFilterItem)((FrameworkElement)sender).DataContext).SortState = SortToggleButtonState.Asc;
        }

        /// <summary>
        ///     Toggle eventhandler that adjusts to use a descending SortOrder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ToggleButtonDESC_Checked(object sender, RoutedEventArgs e)
        {
            // SortState feeds the template's DataTrigger that keeps the Descending button checked.
            ((ExtendedDataGridFilterItem)((FrameworkElement)sender).DataContext).SortState = SortToggleButtonState.Desc;
        }
        
        /// <summary>
        ///     Adjusts the visibility of the add-Button for each SortRule
        /// </summary>
        private void ChangeButtonVisibilty()
        {
            // Every + button is hidden first and only the last rule's is shown again, so new rules
            // are always added at the end.
            for (int j = 0; j < this.tableSortItems.Count; ++j)
            {
                this.tableSortItems[j].VisibilityAddSortToggleButton = Visibility.Hidden;
            }

            if (this.tableSortItems.Count > 0)
            {
                // SortItems is the same collection, so Count - 1 is the last rule; e.g. with three
                // rules the + button appears only on rule 2.
                this.tableSortItems[(this.DataContext as ExtendedDataGridControl).SortItems.Count - 1].VisibilityAddSortToggleButton = Visibility.Visible;
            }
        }

        /// <summary>
        /// ListBoxItem eventhandler that selects the SortRule under the mouse
        /// </summary>
        /// <param name="sender">The ListBoxItem sending this action.</param>
        /// <param name="args">Event params</param>
        private void ListBoxItem_OnPreviewMouseDown(object sender, RoutedEventArgs args) 
        {
            // Selecting on the tunnelling preview event means the row is selected before the
            // combobox, radio buttons or - button inside it handle the click, so the handlers'
            // SelectedIndex names that row.
            ListBoxItem lbi = sender as ListBoxItem;
            lbi.IsSelected = true;
        }

        /// <summary>
        ///     Button eventhandler for closing the Control.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // The exact runtime type is compared, so only a direct DataTableChangePropertyWindow
            // parent is closed.
            if (this.Parent.GetType() == typeof(DataTableChangePropertyWindow))
                (this.Parent as DataTableChangePropertyWindow).Close();
       }
    }
}
