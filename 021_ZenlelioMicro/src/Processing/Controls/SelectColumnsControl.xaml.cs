/*
 * Shows one checkbox per table column and turns the user's choice into a column selection string.
 * On load it rebuilds the ticks from ColumnSelection, or ticks every column when the string is
 * empty. Filter words combined with AND or OR, plus one NOT word, mark matching unticked columns
 * as indeterminate. OK writes ticked columns as 1-based indices followed by the quoted filter
 * words, then raises OnButtonClick. Checkbox item k always stands for TableColumns[k], because the
 * list is built from the columns in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Data;
namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Carries the dialog result to OnButtonClick subscribers; OK passes true.
    /// </summary>
    public class SelectColumnsControlEventArgs : EventArgs
    {
        private bool isOK;
        public SelectColumnsControlEventArgs(bool result)
        {
            isOK = result;
        }
        public bool IsOK
        {
            get
            {
                return isOK;
            }
            set
            {
                isOK = value;
            }
        }
    }
    public partial class SelectColumnsControl
    {
        public delegate void SelectColumnsControlEventHandler(object sender, SelectColumnsControlEventArgs args);
        /// <summary>
        /// Raised only from BtnOK_Click, after ColumnSelection has been rebuilt.
        /// </summary>
        public event SelectColumnsControlEventHandler OnButtonClick;
        public SelectColumnsControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be set before the control loads, because the checkbox list is built from it only in
        /// Window_Loaded.
        /// </summary>
        private DataColumnCollection tableColumns;
        public DataColumnCollection TableColumns
        {
            get
            {
                return tableColumns;
            }
            set
            {
                tableColumns = value;
            }
        }
        /// <summary>
        /// Read on load to restore ticks and filters, and overwritten by OK, e.g. `1, 3,"Temp" AND
        /// "Flow" NOT "B"`.
        /// </summary>
        private string columnSelection;
        public string ColumnSelection
        {
            get
            {
                return columnSelection;
            }
            set
            {
                columnSelection = value;
            }
        }
        /// <summary>
        /// One checkbox per column in column order, captioned with the column's Caption; null
        /// columns leave the list empty.
        /// </summary>
        private bool InitColumnList()
        {
            if (tableColumns != null)
            {
                for (int i = 0; i < tableColumns.Count; i++)
                {
                    CheckBox chkBox = new CheckBox();
                    chkBox.Content = tableColumns[i].Caption;
                    ListColumns.Items.Add(chkBox);
                }
            }

            return true;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // AND is the default, so the later `(bool)` casts of RBtnAndMode.IsChecked always have
            // a value.
            RBtnAndMode.IsChecked = true;
            RBtnOrMode.IsChecked = false;

            // The list must exist before InitCheckState, which indexes its items.
            InitColumnList();
            InitCheckState();
        }

        private void InitCheckState()
        {
            if (!string.IsNullOrEmpty(columnSelection))
            {
                List<int> selectIndices = DataTableHelper.ParseSelectionString4Indices(columnSelection);
                // Uses at most as many parsed indices as there are checkboxes.
                int cnt = Math.Min(selectIndices.Count, ListColumns.Items.Count);
                for (int j = 0; j < cnt; j++)
                {
                    int iIndex = selectIndices[j];
                    CheckBox chkBox = null;
                    try
                    {
                        // Indices are 1-based, so index 1 ticks the first column; an out-of-range
                        // index throws, is swallowed, and leaves chkBox null, so that index is
                        // skipped.
                        chkBox = ListColumns.Items[iIndex - 1] as CheckBox;
                    }
                    catch (Exception)
                    {
                    }
                    if (chkBox != null)
                    {
                        chkBox.IsChecked = true;
                    }
                }

                // "AND" is searched before "OR"; if neither appears, AND mode stays selected.
                bool isAndMode = true;
                if (DataTableHelper.IndexOfOutsideQuotes(columnSelection, "AND") >= 0)
                {
                    isAndMode = true;
                    RBtnAndMode.IsChecked = true;
                    RBtnOrMode.IsChecked = false;
                }
                else if (DataTableHelper.IndexOfOutsideQuotes(columnSelection, "OR") >= 0)
                {
                    isAndMode = false;
                    RBtnAndMode.IsChecked = false;
                    RBtnOrMode.IsChecked = true;
                }
                List<string> listValues = DataTableHelper.ParseSelectionStr4AndOrValues(columnSelection);
                string notValue = DataTableHelper.ParseSelectionStr4NotValue(columnSelection);
                // Ticks come from the indices above, so the filter marks only unticked columns as
                // indeterminate.
                SetIndeterminateState(listValues, notValue, isAndMode);

                for (int i = 0; i < listValues.Count; i++)
                {
                    if (i != 0)
                    {
                        // Rebuilds the Contains box as the parsed words separated by single
                        // spaces.
                        TxtAndOrString.Text += " ";
                    }
                    TxtAndOrString.Text += listValues[i];
                }
                TxtNotString.Text = notValue;
            }
            else
            {
                // An empty or null selection means every column starts ticked.
                for (int i = 0; i < ListColumns.Items.Count; i++)
                {
                    CheckBox chkBox = ListColumns.Items[i] as CheckBox;
                    chkBox.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// Marks unticked columns whose caption passes the filter as indeterminate; ticked columns
        /// never change. Example: with captions "Temp A", "Temp B" and "Flow", words ["Temp"], NOT
        /// "B" and AND mode, only "Temp A" qualifies.
        /// </summary>
        private void SetIndeterminateState(List<string> arrAndOrValues, string notValue, bool isAndMode)
        {
            // Clears indeterminate marks from any earlier Apply, so each call starts from only
            // ticked and unticked boxes.
            for (int i = 0; i < ListColumns.Items.Count; i++)
            {
                CheckBox chkBox = ListColumns.Items[i] as CheckBox;
                bool? chkResult = chkBox.IsChecked;
                if (!chkResult.HasValue)
                {
                    chkBox.IsChecked = false;
                }
            }
            // With no words nothing is marked, even if a NOT word is given.
            if (arrAndOrValues.Count == 0)
            {
                return;
            }

            // Caption k is checked against item k, which relies on InitColumnList having added the
            // items in column order.
            for (int k = 0; k < TableColumns.Count; k++)
            {
                string columnStr = TableColumns[k].Caption;
                bool isValid = false;
                if (isAndMode)
                {
                    // A column is valid only if every word passes; the first failing word breaks
                    // out with isTrueStr false. Matching uses case-sensitive Contains.
                    bool isTrueStr = false;
                    for (int i = 0; i < arrAndOrValues.Count; i++)
                    {
                        isTrueStr = columnStr.Contains(arrAndOrValues[i]);
                        if (notValue != null)
                        {
                            // A non-empty NOT word rejects any caption containing it; an empty NOT
                            // word has no effect.
                            isTrueStr = isTrueStr && (!(columnStr.Contains(notValue) && notValue.Length > 0));
                        }

                        if (!isTrueStr)
                        {
                            isValid = false;
                            break;
                        }
                    }
                    if (isTrueStr)
                    {
                        isValid = true;
                    }
                }
                else
                {
                    // In OR mode the first passing word makes the column valid.
                    for (int i = 0; i < arrAndOrValues.Count; i++)
                    {
                        bool isTrueStr = columnStr.Contains(arrAndOrValues[i]);
                        if (notValue != null)
                        {
                            isTrueStr = isTrueStr && (!(columnStr.Contains(notValue) && notValue.Length > 0));
                        }

                        if (isTrueStr)
                        {
                            isValid = true;
                            break;
                        }
                    }
                }
                CheckBox chkBox = ListColumns.Items[k] as CheckBox;
                if (chkBox != null)
                {
                    bool? chkResult = chkBox.IsChecked;
                    // Only unticked boxes become indeterminate.
                    if (chkResult == false && chkResult != null)
                    {
                        if (isValid)
                        {
                            chkBox.IsChecked = null;
                        }
                    }
                }
            }
        }
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Splits on single spaces and drops the empty tokens that repeated spaces produce.
            string[] arrAndOrValues = TxtAndOrString.Text.Split(' ');
            List<string> listValues = new List<string>();
            for (int i = 0; i < arrAndOrValues.Length; i++)
            {
                if (arrAndOrValues[i].Length > 0)
                {
                    listValues.Add(arrAndOrValues[i]);
                }
            }
            bool isAndMode = (bool)RBtnAndMode.IsChecked;
            // Trailing spaces are trimmed and written back, so "B " matches like "B".
            TxtNotString.Text = TxtNotString.Text.TrimEnd();
            SetIndeterminateState(listValues, TxtNotString.Text, isAndMode);
        }
        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ListColumns.Items.Count; i++)
            {
                CheckBox chkBox = ListColumns.Items[i] as CheckBox;
                chkBox.IsChecked = false;
            }
        }
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ListColumns.Items.Count; i++)
            {
                CheckBox chkBox = ListColumns.Items[i] as CheckBox;
                chkBox.IsChecked = true;
            }
        }
        /// <summary>
        /// Builds the selection string. With boxes 1 and 3 ticked, words "Temp Flow", AND mode and
        /// NOT "B", the result is `1, 3,"Temp" AND "Flow" NOT "B"`.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            columnSelection = string.Empty;
            for (int i = 0; i < ListColumns.Items.Count; i++)
            {
                CheckBox chkBox = ListColumns.Items[i] as CheckBox;
                // Indeterminate boxes have IsChecked null and are left out of the index list; the
                // filter words written below describe those columns instead.
                if (chkBox.IsChecked == true)
                {
                    if (columnSelection.Length != 0)
                    {
                        columnSelection += ", ";
                        try
                        {
                            columnSelection += Convert.ToString(i + 1);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            columnSelection += Convert.ToString(i + 1);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            bool isAndMode = (bool)RBtnAndMode.IsChecked;
            TxtAndOrString.Text = TxtAndOrString.Text.TrimEnd();
            string[] arrAndOrValues = TxtAndOrString.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (TxtAndOrString.Text.Length > 0)
            {
                for (int i = 0; i < arrAndOrValues.Length; i++)
                {
                    if (i != 0)
                    {
                        if (isAndMode)
                        {
                            columnSelection += " AND ";
                        }
                        else
                        {
                            columnSelection += " OR ";
                        }
                    }
                    else
                    {
                        // The first quoted word follows the indices after a comma with no space,
                        // or starts the string when no box is ticked.
                        if (columnSelection.Length > 0)
                        {
                            columnSelection += ",";
                        }
                    }
                    columnSelection += "\"";
                    columnSelection += arrAndOrValues[i];
                    columnSelection += "\"";
                }
            }
            TxtNotString.Text = TxtNotString.Text.TrimEnd();
            if (TxtNotString.Text.Length > 0)
            {
                // The NOT clause is always appended last, after the indices and words.
                columnSelection += " NOT ";
                columnSelection += "\"";
                columnSelection += TxtNotString.Text;
                columnSelection += "\"";
            }
            SelectColumnsControlEventArgs args = new SelectColumnsControlEventArgs(true);

            // Reports success to the subscriber, which can then read ColumnSelection.
            OnButtonClick(this, args);
        }
    }
}
