/*
 * Deletes rows from the ExtendedDataGridControl set as DataContext, either a contiguous 1-based
 * start/end range taken from two spin boxes or a typed list such as "2-4, 7". The row-count
 * constructor bounds both spin boxes through UpdateControl. Finish reads SelectMode to choose the
 * branch, turns list text into row numbers with CreateRowIndicesArray, deletes from the highest
 * index down and then refreshes the grid's items. Cancel closes the hosting
 * DataTableChangePropertyWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.CoreControls;
using System.ComponentModel;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaktionslogik für ExtendedDataGridDeleteRowsControl.xaml
    /// </summary>
    public partial class ExtendedDataGridDeleteRowsControl : ExtendedUserControl, INotifyPropertyChanged
    {
        // Members

        #region Private Members

        // Count of rows in the current table
        int rowCount;

        // Defines the enumeration value of the rows to be deleted
        private string rowEnumeration = string.Empty;

        // Stores the Main Window in which the current control has been integrated
        DataTableChangePropertyWindow dataTableChangePropertyWindow;

        #endregion Private Members

        // Constructor

        #region Constructor
        public ExtendedDataGridDeleteRowsControl()
        {
            InitializeComponent();
        }

        #endregion Constructor

        // Constructor

        #region Overloaded Constructor
        public ExtendedDataGridDeleteRowsControl(int rowCount)
        {
            InitializeComponent();
            this.rowCount = rowCount;
            // UpdateControl has to run after InitializeComponent, because it writes to the named
            // spin boxes created there; the parameterless constructor skips it and leaves their
            // limits as the spin box defines them.
            this.UpdateControl();
        }

        /// <summary>
        /// Write-only: the window is only stored here, while CancelButton_Click reaches its window
        /// through Parent instead.
        /// </summary>
        public DataTableChangePropertyWindow DataTableChangePropertyWindow
        {
            set { dataTableChangePropertyWindow = value; }
        }

        #endregion Overloaded Constructor

        #region MVVM Properties

        /// <summary>
        /// Property defining how the rows to be deleted are selected
        /// </summary>
        public static readonly DependencyProperty SelectModeProperty = DependencyProperty.Register("SelectMode", typeof(SelectionMode),
            typeof(ExtendedDataGridDeleteRowsControl), new UIPropertyMetadata(SelectionMode.StartEndMode));

        /// <summary>
        /// Defines how the rows to be deleted are selected
        /// </summary>
        public SelectionMode SelectMode
        {
            // FinishButton_Click reads this value to choose its deletion branch; the default
            // StartEndMode selects the start/end range.
            get
            {
                return (SelectionMode)this.GetValue(SelectModeProperty);
            }
            set
            {
                this.SetValue(SelectModeProperty, value);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raised only when at least one handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members

        #endregion MVVM Properties

        // Methods

        #region Private Methods

        /// <summary>
        /// Sets the maximum and minimum values of the number up down control
        /// depending on the real number of rows in the data table.
        /// The numbers up down control are used to define the start and the
        /// end row of rows to be deleted.
        /// </summary>
        private void UpdateControl()
        {
            // Row numbers shown to the user are 1-based, so a table of 10 rows allows 1 to 10 in
            // both boxes; an empty table pins both to 0, and the start/end loop in
            // FinishButton_Click then tries index -1 once, where any exception is caught.
            if (this.rowCount > 0)
            {
                this.startRowTextBox.Minimum = 1;
                this.startRowTextBox.Maximum = rowCount;

                this.endRowTextBox.Minimum = 1;
                this.endRowTextBox.Maximum = rowCount;
            }
            else
            {
                this.startRowTextBox.Minimum = 0;
                this.startRowTextBox.Maximum = 0;

                this.endRowTextBox.Minimum = 0;
                this.endRowTextBox.Maximum = 0;
            }
        }

        /// <summary>
        /// Converts the value of the rows enumerated in the selectedRows parameter to an enumeration.
        /// </summary>
        /// <param name="selectedRows">String to be converted</param>
        /// <param name="maxRowCount">Total rows in the current datatable</param>
        /// <returns>Enumeration of type 'List int'</returns>
        private List<int> CreateRowIndicesArray(string selectedRows, int maxRowCount)
        {
            // Returns 1-based row numbers in input order, possibly with duplicates; the caller
            // removes duplicates and sorts them. Null text yields an empty list.
            List<int> result = new List<int>();

            if (selectedRows == null)
            {
                return result;
            }

            // Tabs, commas and semicolons all separate entries, and doubled separators leave no
            // empty entries; spaces alone do not separate, so "2 3" is one entry that fails to
            // parse and is skipped.
            string[] separator = { "\t", ",", ";" };
            var rowIndices = selectedRows.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < rowIndices.Count(); i++)
            {
                string index = rowIndices[i].Trim();
                int minusIndex = index.IndexOf("-");

                // A dash counts as a range only after the first character, so "-3" is parsed as
                // the single number -3, not as a range.
                if (minusIndex > 0)
                {
                    string index1 = index.Substring(0, minusIndex);
                    string index2 = index.Substring(minusIndex + 1, index.Length - minusIndex - 1);

                    index1 = index1.Trim();
                    index2 = index2.Trim();

                    int start = 0;
                    int stop = 0;

                    // A side that fails to parse stays 0: "5-x" gives start 5 and stop 0, so the
                    // loop adds nothing; "x-3" runs 0 to 3 and adds 0, 1, 2, 3.
                    try
                    {
                        start = Convert.ToInt32(index1);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        stop = Convert.ToInt32(index2);
                    }
                    catch (Exception)
                    {
                    }

                    // Only the end of a range is clamped to the row count: with 10 rows "8-20"
                    // adds 8, 9, 10, while a single entry "20" is added unclamped.
                    if (stop > maxRowCount)
                    {
                        stop = maxRowCount;
                    }

                    for (int j = start; j <= stop; j++)
                    {
                        result.Add(j);
                    }
                }
                else
                {
                    // Single entries that fail to parse are skipped silently.
                    try
                    {
                        int number = Convert.ToInt32(rowIndices[i]);
                        result.Add(number);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return result;
        }

        #endregion Private Methods

        // Methods

        #region OnClickMethods

        /// <summary>
        /// Called when clicked on the 'finish' button.
        /// Deletes the selected rows from the current data grid
        /// and refreshes its items.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">routed events</param>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // The DataContext's exact type must be ExtendedDataGridControl; a derived type fails
            // this check and nothing is deleted.
            if ((this.DataContext != null) && (this.DataContext.GetType() == typeof(ExtendedDataGridControl)))
            {
                var extendedDataGrid = this.DataContext as ExtendedDataGridControl;

                // Both spin boxes are read in either mode, though only the start/end branch uses
                // their values.
                int start = (int)this.startRowTextBox.Value;
                int stop = (int)this.endRowTextBox.Value;

                if (this.SelectMode == SelectionMode.StartEndMode)
                {
                    // Deletes from the last row backwards so removing a row never shifts the
                    // indices still to be deleted; start 2 and stop 4 delete zero-based indices 3,
                    // 2, 1. If start is above stop nothing is deleted.
                    for (int i = stop - 1; i >= start - 1; i--)
                    {
                        // Each failed deletion is swallowed so the remaining rows are still
                        // attempted.
                        try
                        {
                            extendedDataGrid.DeleteRowAtIndex(i);
                        }
                        catch (Exception ex1)
                        {

                        }
                    }
                }
                else
                {
                    // The grid's current item count bounds ranges; Distinct and ascending order
                    // let the loop walk from the highest row down, e.g. "7, 2-3, 3" becomes 2, 3,
                    // 7 and deletes zero-based indices 6, 2, 1.
                    var rowints = this.CreateRowIndicesArray(this.enumRowsTextBox.Text, extendedDataGrid.Items.Count).Distinct().OrderBy(row => row).ToList();
                    for (int i = (rowints.Count() - 1); i >= 0; i--)
                    {
                        try
                        {
                            extendedDataGrid.DeleteRowAtIndex(rowints[i] - 1);
                        }
                        catch (Exception ex1)
                        {
                            
                        }
                    }
                }

                // Makes the grid re-read its items after all deletions.
                extendedDataGrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Called when clicked on the 'cancel' button.
        /// Closes the current window.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">routed events</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes only when this control sits directly in a DataTableChangePropertyWindow;
            // under any other parent Cancel does nothing.
            if (this.Parent.GetType() == typeof(DataTableChangePropertyWindow))
            {
                (this.Parent as DataTableChangePropertyWindow).Close();
            }
        }

        #endregion OnClickMethods
    }
}
