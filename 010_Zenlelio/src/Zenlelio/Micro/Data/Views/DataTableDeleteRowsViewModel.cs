/*
 * Lets the user delete table rows either as a contiguous 1-based range (StartRow to EndRow) or as
 * a typed list of row numbers and ranges, then closes the hosting window. The config view supplies
 * the starting row count and the access view performs the deletions. FinishRowSelection reads
 * SelectMode to choose between the range and the parsed list. In both cases it deletes from the
 * highest index down, so earlier deletions do not shift rows still to be removed.
 * CreateRowIndicesArray turns the typed text into row numbers, which FinishRowSelection then
 * de-duplicates, sorts and converts to 0-based indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zenlelio.Micro.Data.Controls;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// A view model for deleting rows in a data table
    /// </summary>
    public class DataTableDeleteRowsViewModel : BindableObject
    {
        /// <summary>
        /// Raw text typed by the user, parsed only when FinishRowSelection runs; it starts empty,
        /// so parsing it yields no rows.
        /// </summary>
        private string rowEnumeration = string.Empty;

        /// <summary>
        /// Initializes a new instance of the DataTableDeleteRowsViewModel class.
        /// </summary>
        /// <param name="dataTableConfigView"></param>
        /// <param name="dataTableAccessView"></param>
        public DataTableDeleteRowsViewModel(DataTableConfigView dataTableConfigView, DataTableAccessView dataTableAccessView)
        {
            tableConfigView = dataTableConfigView;
            tableAccessView = dataTableAccessView;

            // Both bounds start at row 1 for a non-empty table and at 0 for an empty one. Setting
            // StartRow to 1 first already pushes EndRow up to 1 through the setter's ordering
            // rule.
            int rowCount = tableConfigView.Rows.Count;
            if (rowCount > 0)
            {
                StartRow = 1;
                EndRow = 1;
            }
            else if (rowCount == 0)
            {
                StartRow = 0;
                EndRow = 0;
            }
        }

        private int startRow;
        /// <summary>
        /// Gets or sets the start row index to be deleted
        /// </summary>
        public int StartRow
        {
            get { return startRow; }
            set
            {
                startRow = value;
                // Keeps StartRow <= EndRow by dragging EndRow along: with EndRow 3, setting
                // StartRow to 5 also sets EndRow to 5. The nested EndRow set stops there because
                // the bounds are then equal.
                if (startRow > endRow)
                {
                    EndRow = startRow;
                }
                OnPropertyChanged("StartRow");
            }
        }

        private int endRow;
        /// <summary>
        /// Gets or sets the end row index to be deleted
        /// </summary>
        public int EndRow
        {
            get { return endRow; }
            set
            {
                endRow = value;
                // Mirror of the StartRow rule: lowering EndRow below StartRow pulls StartRow down,
                // so StartRow 5 followed by EndRow 2 gives the range 2..2.
                if (endRow < startRow)
                {
                    StartRow = endRow;
                }
                OnPropertyChanged("EndRow");
            }
        }

        private DataTableConfigView tableConfigView;
        /// <summary>
        /// Gets the data table config view that represents the view data to be deleted.
        /// </summary>
        public DataTableConfigView TableConfigView
        {
            get { return tableConfigView; }
        }

        private DataTableAccessView tableAccessView;
        /// <summary>
        /// Gets the data table access view that provides access to the table data to be deleted.
        /// </summary>
        public DataTableAccessView TableAccessView
        {
            get { return tableAccessView; }
        }

        /// <summary>
        /// Gets or sets the mode how the rows should be selected.
        /// </summary>
        private SelectionMode selectMode;
        public SelectionMode SelectMode
        {
            get
            {
                return selectMode;
            }
            set
            {
                selectMode = value;
                OnPropertyChanged("SelectMode");
            }
        }

        /// <summary>
        /// Gets or sets the selected rows.
        /// </summary>
        public string RowEnumeration
        {
            get
            {
                return rowEnumeration;
            }
            set
            {
                rowEnumeration = value;
                OnPropertyChanged("RowEnumeration");
            }
        }

        /// <summary>
        /// Window hosting this view model; it is closed after deleting or cancelling when set, and
        /// nothing is closed otherwise.
        /// </summary>
        private DataTableChangePropertyWindow changeDataTablePropertyWnd;
        public DataTableChangePropertyWindow ChangeDataTablePropertyWindow
        {
            get
            {
                return changeDataTablePropertyWnd;
            }
            set
            {
                changeDataTablePropertyWnd = value;
                OnPropertyChanged("ChangeDataTablePropertyWindow");
            }
        }

        /// <summary>
        /// Delete the rows
        /// </summary>
        public void FinishRowSelection()
        {
            // Without a config view nothing is deleted and the window stays open.
            if (tableConfigView == null)
            {
                return;
            }

            if (selectMode == SelectionMode.All)
            {
                // Range mode: the bounds are 1-based and inclusive, so 2..4 deletes indices 3, 2,
                // 1 in that order. With both bounds 0, the loop runs once with index -1.
                for (int i = endRow - 1; i >= startRow -1; i--)
                {
                    // A failure on one row is caught and ignored, so the remaining rows are still
                    // attempted.
                    try
                    {
                        tableAccessView.DeleteRow(i);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            else
            {
                // List mode: numbers are 1-based. Duplicates are dropped and the list is sorted so
                // that walking it backwards deletes the highest rows first. For example, "5,2,5"
                // becomes [2,5] and deletes index 4, then index 1.
                List<int> rowIndices = CreateRowIndicesArray(rowEnumeration, tableAccessView.RowCount);
                rowIndices = rowIndices.Distinct().OrderBy(index => index).ToList();
                for (int i = rowIndices.Count() -1; i >=0; i--)
                {
                    try
                    {
                        tableAccessView.DeleteRow(rowIndices[i] - 1);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            if (changeDataTablePropertyWnd != null)
            {
                changeDataTablePropertyWnd.Close();
            }

        }

        /// <summary>
        /// Cancel the row selection 
        /// </summary>
        public void CancelRowSelection()
        {
            if (changeDataTablePropertyWnd != null)
            {
                changeDataTablePropertyWnd.Close();
            }
        }

        /// <summary>
        /// Parses text such as "1, 3-5;8" into [1, 3, 4, 5, 8]. Tokens are separated by tab, comma
        /// or semicolon, with empty tokens dropped; a null input gives an empty list.
        /// </summary>
        private static List<int> CreateRowIndicesArray(string selectedRows, int maxRowCount)
        {
            List<int> selectedRowIndices = new List<int>();
        
            if (selectedRows == null)
            {
                return selectedRowIndices;
            }

            string[] splittedString = new string[] { "\t", ",", ";"};

            string[] selectedRowsArray = selectedRows.Split(splittedString, StringSplitOptions.RemoveEmptyEntries);

            for (int z = 0; z < selectedRowsArray.Count(); z++)
            {
                string selectedRowsForThisPlate = selectedRowsArray[z].Trim();

                int hyphenIndex = selectedRowsForThisPlate.IndexOf("-");
                // A hyphen after the first character marks an inclusive range. A leading hyphen,
                // as in "-3", falls through to the single-number branch and is parsed as a
                // negative number.
                if (hyphenIndex > 0)
                {
                    string startIntWithHyphen = selectedRowsForThisPlate.Substring(0, hyphenIndex);
                    string endIntWithHyphen =
                        selectedRowsForThisPlate.Substring(hyphenIndex + 1,
                                                           selectedRowsForThisPlate.Length - hyphenIndex - 1);

                    startIntWithHyphen = startIntWithHyphen.Trim();
                    endIntWithHyphen = endIntWithHyphen.Trim();

                    // A side that fails to parse stays 0, so "x-3" yields 0, 1, 2, 3 and "3-x"
                    // yields nothing.
                    int startInt = 0;
                    int endInt = 0;
                    try
                    {
                        startInt = Convert.ToInt32(startIntWithHyphen);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        endInt = Convert.ToInt32(endIntWithHyphen);
                    }
                    catch (Exception)
                    {
                    }

                    // Only a range's upper end is capped at the current row count: with 10 rows,
                    // "8-20" yields 8, 9, 10. Single numbers are not capped, and a range whose
                    // start exceeds its end adds nothing.
                    if (endInt > maxRowCount)
                    {
                        endInt = maxRowCount;
                    }

                    for (int i = startInt; i <= endInt; i++)
                    {
                        selectedRowIndices.Add(i);
                    }
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 accepts surrounding whitespace and a sign; a token that
                        // is not a whole number is skipped.
                        int index = Convert.ToInt32(selectedRowsArray[z]);
                        selectedRowIndices.Add(index);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return selectedRowIndices;
        }
    }
}
