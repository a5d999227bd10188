/*
 * Wraps a TableDocument in one DataView so callers can filter, sort, read, edit and aggregate its
 * rows, and reports changes through INotifyPropertyChanged. The constructor builds the view, hands
 * it to the document through AttachDataView and subscribes to the document's DataChanged, which
 * comes back out as a "DataTable" property change. Filter and Sort push their strings into that
 * view. Several read methods switch between view positions and the document's own row order
 * depending on IsFiltered or IsSort, while GetValue, SetValue, DeleteRow and GetRowIndex always go
 * through the view. Most structural edits act on the view's underlying table and then call
 * SetModified on the document.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Row indexes come in two kinds here: positions in newDataView, which follow RowFilter and
    /// Sort, and positions in table.Rows. Methods that test IsFiltered || IsSort read view
    /// positions only while a filter or sort string is set, so a caller's index must match
    /// whichever kind the method will use at that moment.
    /// </summary>
    public class DataTableAccessView : INotifyPropertyChanged
    {
        #region Privates

        /// <summary>
        /// The document being viewed. Column metadata, SetModified, RawTable and the configuration
        /// view are all reached through it.
        /// </summary>
        TableDocument table;
        /// <summary>
        /// The single view shared with the document through AttachDataView. Its Table is the
        /// DataTable that row and column edits change, and GetDefaultDataView hands this same
        /// instance out.
        /// </summary>
        DataView newDataView;
        /// <summary>
        /// Last strings given to Filter and Sort. IsFiltered and IsSort are computed from these
        /// fields, not read back from the view.
        /// </summary>
        private string filterString = string.Empty;
        private string sortString = string.Empty;

        /// <summary>
        /// When true, CopySortedDataView shows the wait cursor while it rebuilds rows.
        /// EnableWaitCursor toggles it.
        /// </summary>
        private bool enableWaitCursor = true;

        #endregion

        #region Constructor

        /// <summary>
        /// The view is created empty and passed by ref, so AttachDataView may bind it or replace it
        /// before it is stored in newDataView. The DataChanged subscription made here is the one
        /// that UnregisterPropertyChangedEvents removes.
        /// </summary>
        public DataTableAccessView(TableDocument zisTable)
        {
            table = zisTable;
            newDataView = new DataView();
            table.AttachDataView(ref newDataView);
            table.DataChanged += Table_DataChanged;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Counts rows visible through the view, so with a filter set this is the filtered count,
        /// not the document's total.
        /// </summary>
        public Int32 RowCount
        {
            get
            {
                return newDataView.Count;
            }
        }

        /// <summary>
        /// Comes from the document, so it is 0 only when no document is held.
        /// </summary>
        public Int32 ColumnCount
        {
            get
            {
                if (table != null)
                    return table.ColumnCount;

                return 0;
            }
        }

        /// <summary>
        /// Setting the filter applies the string at once as the view's RowFilter, in DataView
        /// expression syntax, and then raises "Filter". Any error from the view propagates before
        /// the field's change is announced.
        /// </summary>
        public string Filter
        {
            get
            {
                return filterString;
            }
            set
            {                
                filterString = value;
                newDataView.RowFilter = filterString;                
                OnPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Setting the sort applies the string as the view's Sort, for example "TC0 ASC,TC2 DESC",
        /// and then raises "Sort". DeleteColumn edits this string through
        /// RemoveColumnFromSortingString.
        /// </summary>
        public string Sort
        {
            get
            {
                return sortString;
            }
            set
            {
                
                sortString = value;
                newDataView.Sort = sortString;
                OnPropertyChanged("Sort");
            }
        }


        /// <summary>
        /// True only for a non-null, non-empty filter string. Null and "" both count as unfiltered.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                if (filterString != null)
                {
                    if (filterString.Length == 0)
                        return false;

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Same rule as IsFiltered, applied to the sort string.
        /// </summary>
        public bool IsSort
        {
            get
            {
                if (sortString != null)
                {
                    if (sortString.Length == 0)
                        return false;

                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Compares against each column's Caption, not its ColumnName key, using case-sensitive
        /// string equality.
        /// </summary>
        public Boolean HasColumnCaption(String caption)
        {
            if (table != null)
            {
                for (Int32 a = 0; a < table.ColumnCount; a++)
                {
                    if (table.Columns[a].Caption.Equals(caption)) 
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the row's cells in column order. The list is empty when the index is outside the
        /// range checked by the active branch, or when no document is held.
        /// </summary>
        public List<object> GetRowValues(Int32 index)
        {
            List<object> rowList = new List<object>();

            // With a filter or sort active, index is a view position. Otherwise it is a position
            // in the document's row collection.
            if (IsFiltered || IsSort)
            {
                if (index >= 0 && index < newDataView.Count)
                {
                    DataRow row = newDataView[index].Row;
                    for (Int32 a = 0; a < ColumnCount; a++)
                    {
                        rowList.Add(row[a]);
                    }
                }
            }
            else
            {
                if (table != null)
                {
                    if (index >= 0 && index < table.RowCount)
                    {
                        DataRow row = table.Rows[index];
                        for (Int32 a = 0; a < ColumnCount; a++)
                        {
                            rowList.Add(row[a]);
                        }
                    }
                }
            }

            return rowList;
        }

        /// <summary>
        /// Walks the view's RowCount. In the unfiltered branch it indexes table.Rows by the same
        /// counter, which assumes the two counts line up. An invalid column index returns an empty
        /// list.
        /// </summary>
        public List<object> GetColumnValues(Int32 index)
        {
            List<object> columnlist = new List<object>();

            if (table != null)
            {
                if (index >= 0 && index < table.ColumnCount)
                {
                    for (Int32 i = 0; i < RowCount; i++)
                    {
                        if (IsFiltered || IsSort)
                        {
                            DataRow row = newDataView[i].Row;
                            columnlist.Add(row[index]);
                        }
                        else
                        {
                            DataRow row = table.Rows[i];
                            columnlist.Add(row[index]);
                        }

                    }
                }
            }

            return columnlist;
        }

        /// <summary>
        /// Same traversal as the index overload, but the column is looked up by key. An unknown key
        /// gives an empty list.
        /// </summary>
        public List<object> GetColumnValues(String columnName)
        {
            List<object> columnlist = new List<object>();

            if (table != null && table.Columns.Contains(columnName))
            {
                for (Int32 i = 0; i < RowCount; i++)
                {
                    if (IsFiltered || IsSort)
                    {
                        DataRow row = newDataView[i].Row;
                        columnlist.Add(row[columnName]);
                    }
                    else
                    {
                        DataRow row = table.Rows[i];
                        columnlist.Add(row[columnName]);
                    }

                }
            }

            return columnlist;
        }

        /// <summary>
        /// index1 lists row positions, and each entry yields that row's value in column index. An
        /// entry of -1 adds the placeholder 0, so the result always has index1.Count entries; for
        /// example [2, -1, 0] gives [cell(2), 0, cell(0)]. index1 must not be null.
        /// </summary>
        public List<object> GetColumnRowValuesForRowsSource(List<Int32> index1, Int32 index)
        {
            List<object> columnlist = new List<object>();

            if (table != null)
            {
                if (index1.Count >= 0)
                {
                    for (Int32 i = 0; i < index1.Count; i++)
                    {
                        if (IsFiltered || IsSort)
                        {
                            if (index1[i] != -1)
                            {
                                DataRow row = newDataView[index1[i]].Row;
                                columnlist.Add(row[index]);
                            }
                            else
                            {
                                columnlist.Add(0);
                            }
                        }
                        else
                        {
                            if (index1[i] != -1)
                            {
                                var row = table.Rows[index1[i]];
                                columnlist.Add(row[index]);
                            }
                            else
                            {
                                columnlist.Add(0);
                            }
                        }

                    }
                }
            }

            return columnlist;
        }

        /// <summary>
        /// Reads one row across several columns through GetValue. Because GetValue returns null for
        /// out-of-range positions, a bad column index yields a null entry, not an exception; for
        /// example, with 3 columns, [0, 5] gives [cell, null].
        /// </summary>
        public List<object> GetValueInRowForColumnIndex(List<int> columnIndex, int rowIndex)
        {
            // An empty or missing column list, or a negative row, returns null rather than an
            // empty list.
            if (columnIndex == null || columnIndex.Count == 0 || rowIndex < 0)
                return null;

            var result = new List<object>();

            for (int i = 0; i < columnIndex.Count; i++)
            {
                result.Add(this.GetValue(rowIndex, columnIndex[i]));
            }

            return result;
        }

        /// <summary>
        /// Like GetColumnRowValuesForRowsSource, but there is no -1 placeholder. Every entry in
        /// index1 must be a valid position for the branch in use.
        /// </summary>
        public List<object> GetColumnRowValuesForColumnSource(List<Int32> index1, Int32 index)
        {
            List<object> columnlist = new List<object>();

            if (table != null)
            {
                if (index1.Count >= 0)
                {
                    for (Int32 i = 0; i < index1.Count; i++)
                    {
                        if (IsFiltered || IsSort)
                        {
                            DataRow row = newDataView[index1[i]].Row;
                            columnlist.Add(row[index]);
                        }
                        else
                        {
                            var row = table.Rows[index1[i]];
                            columnlist.Add(row[index]);
                        }
                    }
                }
            }

            return columnlist;
        }

        /// <summary>
        /// Captions are the display names. GetColumnKeys returns the ColumnName keys, which the
        /// aggregate and column-edit methods look up by.
        /// </summary>
        public List<string> GetColumnNames()
        {
            List<string> columns = new List<string>();

            if (table != null)
            {
                for (Int32 i = 0; i < table.ColumnCount; i++)
                {
                    columns.Add(table.Columns[i].Caption);
                }
            }

            return columns;
        }

        /// <summary>
        /// Reads units from the document's configuration by position, so its column list must line
        /// up with table.Columns index for index.
        /// </summary>
        public List<string> GetColumnUnits()
        {
            List<string> columns = new List<string>();

            if (table != null)
            {
                for (Int32 i = 0; i < table.ColumnCount; i++)
                {
                    columns.Add(table.TableConfigView.Columns[i].ColumnUnit);
                }
            }

            return columns;
        }

        public List<string> GetColumnKeys()
        {
            List<string> columns = new List<string>();

            if (table != null)
            {
                for (Int32 i = 0; i < table.ColumnCount; i++)
                {
                    columns.Add(table.Columns[i].ColumnName);
                }
            }

            return columns;
        }

        /// <summary>
        /// The types are in column order, matching GetColumnNames and GetColumnKeys.
        /// </summary>
        public List<Type> GetColumnDataType()
        {
            List<Type> columns = new List<Type>();

            if (table != null)
            {
                for (Int32 i = 0; i < table.ColumnCount; i++)
                {
                    columns.Add(table.Columns[i].DataType);
                }
            } 
            
            return columns;
        }

        /// <summary>
        /// Always reads through the view, whatever IsFiltered says, so rowIndex is a view position.
        /// Both indexes are range-checked, and null means out of range.
        /// </summary>
        public Object GetValue(Int32 rowIndex, Int32 columnIndex)
        {
            if (rowIndex >= 0 && rowIndex < RowCount && columnIndex >= 0 && columnIndex < ColumnCount)
            {                
                object result = newDataView[rowIndex].Row[columnIndex];

                return result;
            }

            return null;

        }

        /// <summary>
        /// Finds the largest value in the column whose key is columnKey. The key must exist,
        /// because IndexOf returns -1 for an unknown one and that index is used directly.
        /// </summary>
        public Object GetMaxColumnValue(string columnKey)
        {
            int index = GetColumnKeys().IndexOf(columnKey);
            List<object> values = null;
            // This read goes through the document's AccessDataView and is only used by the string
            // branch below.
            values = table.AccessDataView.GetColumnValues(columnKey);
            List<Double> validValues = null;

            // Numeric columns are scanned cell by cell through this view, in view order.
            if (table.Columns[index].DataType == typeof(double) || table.Columns[index].DataType == typeof(int))
            {
                object result = GetValue(0, index);
                double value;

                // Seeds the maximum from row 0. A value that cannot convert, such as DBNull, seeds
                // 0.0. For example, cells [DBNull, 3, 7] seed 0.0, then step to 3 and 7, giving 7.
                try
                {
                    value = Convert.ToDouble(result);
                }
                catch
                {
                    value = 0.0;
                }

                Double tmp = value;

                for (int i = 1; i < RowCount; i++)
                {
                    try
                    {
                        result = GetValue(i, index);

                        // DBNull cells after row 0 are skipped. Any other failure, including a
                        // null cell from GetValue, ends the method with null.
                        if (!result.GetType().Equals(typeof(DBNull)))
                        {
                            value = Convert.ToDouble(result);
                            if (tmp < value)
                                tmp = value;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                return tmp;
            }
            else if (table.Columns[index].DataType == typeof(String))
            {
                validValues = new List<double>();
                foreach (String element in values)
                {
                    try
                    {
                        double vvalue;
                        if (Double.TryParse(element, out vvalue))
                            validValues.Add(vvalue);
                    }
                    catch (FormatException)
                    {
                        validValues = null;
                        break;
                    }
                }

                // If no cell parsed, the result is null rather than a number.
                if (validValues.Count != 0)
                {
                    double vtmp = validValues[0];
                    double value;

                    for (int i = 1; i < validValues.Count; i++)
                    {
                        try
                        {
                            value = validValues[i];
                            if (!value.GetType().Equals(typeof(DBNull)))
                            {
                                Double tvalue = value;
                                if (vtmp < tvalue)
                                    vtmp = tvalue;
                            }
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    return vtmp;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors GetMaxColumnValue with the comparison reversed. The seeding, DBNull skipping and
        /// null-on-failure rules are the same.
        /// </summary>
        public Object GetMinColumnValue(string columnKey)
        {
            int index = GetColumnKeys().IndexOf(columnKey);
            List<object> values = null;
            values = table.AccessDataView.GetColumnValues(columnKey);
            List<Double> validValues = null;

            if (table.Columns[index].DataType == typeof(double) || table.Columns[index].DataType == typeof(int))
            {
                object result = GetValue(0, index);

                double value;

                try
                {
                    value = Convert.ToDouble(result);
                }
                catch
                {
                    value = 0.0;
                }

                Double tmp = value;

                for (int i = 1; i < RowCount; i++)
                {
                    try
                    {
                        result = GetValue(i, index);

                        if (!result.GetType().Equals(typeof(DBNull)))
                        {
                            value = Convert.ToDouble(result);
                            if (tmp > value)
                                tmp = value;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                return tmp;
            }
            else if (table.Columns[index].DataType == typeof(String))
            {
                validValues = new List<double>();
                foreach (String element in values)
                {
                    try
                    {
                        double vvalue;
                        if (Double.TryParse(element, out vvalue))
                            validValues.Add(vvalue);
                    }
                    catch (FormatException)
                    {
                        validValues = null;
                        break;
                    }
                }

                if (validValues.Count != 0)
                {
                    double vtmp = validValues[0];
                    double value;

                    for (int i = 1; i < validValues.Count; i++)
                    {
                        try
                        {
                            value = validValues[i];
                            if (!value.GetType().Equals(typeof(DBNull)))
                            {
                                Double tvalue = value;
                                if (vtmp > tvalue)
                                    vtmp = tvalue;
                            }
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    return vtmp;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds up the column whose key is columnKey, with the same branching as the maximum. An
        /// unknown key is not guarded.
        /// </summary>
        public Object GetSumColumnValue(string columnKey)
        {
            int index = GetColumnKeys().IndexOf(columnKey);
            List<object> values = null;
            values = table.AccessDataView.GetColumnValues(columnKey);
            List<Double> validValues = null;

            Double sum = 0.0;

            if (table.Columns[index].DataType == typeof(double) || table.Columns[index].DataType == typeof(int))
            {
                object result = GetValue(0, index);

                double value;

                // The first cell goes into the sum through the same convert-or-zero rule as the
                // maximum's seed, so [DBNull, 2, 3] sums to 5.
                try
                {
                    value = Convert.ToDouble(result);
                }
                catch
                {
                    value = 0.0;
                }

                sum += value;

                for (int i = 1; i < RowCount; i++)
                {
                    try
                    {
                        result = GetValue(i, index);

                        if (!result.GetType().Equals(typeof(DBNull)))
                        {
                            value = Convert.ToDouble(result);
                            sum += value;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                return sum;
            }
            else if (table.Columns[index].DataType == typeof(String))
            {
                validValues = new List<double>();
                foreach (String element in values)
                {
                    try
                    {
                        double vvalue;
                        if (Double.TryParse(element, out vvalue))
                            validValues.Add(vvalue);
                    }
                    catch (FormatException)
                    {
                        validValues = null;
                        break;
                    }
                }

                if (validValues.Count != 0)
                {
                    double value;

                    for (int i = 0; i < validValues.Count; i++)
                    {
                        try
                        {
                            value = validValues[i];
                            if (!value.GetType().Equals(typeof(DBNull)))
                            {
                                sum += value;
                            }
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    return sum;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Computes an average with the same scanning rules as GetSumColumnValue, then divides.
        /// </summary>
        public Object GetMeanColumnValue(string columnKey)
        {
            int index = GetColumnKeys().IndexOf(columnKey);
            List<object> values = null;
            values = table.AccessDataView.GetColumnValues(columnKey);
            List<Double> validValues = null;

            Double mean = 0.0;

            if (table.Columns[index].DataType == typeof(double) || table.Columns[index].DataType == typeof(int))
            {
                object result = GetValue(0, index);

                double value;

                try
                {
                    value = Convert.ToDouble(result);
                }
                catch
                {
                    value = 0.0;
                }

                mean += value;

                for (int i = 1; i < RowCount; i++)
                {
                    try
                    {
                        result = GetValue(i, index);

                        if (!result.GetType().Equals(typeof(DBNull)))
                        {
                            value = Convert.ToDouble(result);
                            mean += value;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                // Divides by RowCount, which counts skipped DBNull cells and a non-convertible
                // first cell too. For example, [2, DBNull, 4] sums to 6 and divides by 3, giving
                // 2. With no rows at all the division is 0/0, which is NaN.
                mean /= RowCount;

                return mean;
            }
            else if (table.Columns[index].DataType == typeof(String))
            {
                validValues = new List<double>();
                foreach (String element in values)
                {
                    try
                    {
                        double vvalue;
                        if (Double.TryParse(element, out vvalue))
                            validValues.Add(vvalue);
                    }
                    catch (FormatException)
                    {
                        validValues = null;
                        break;
                    }
                }

                if (validValues.Count != 0)
                {
                    double value;

                    for (int i = 0; i < validValues.Count; i++)
                    {
                        try
                        {
                            value = validValues[i];
                            if (!value.GetType().Equals(typeof(DBNull)))
                            {
                                mean += value;
                            }
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    // The string branch divides only by the number of parsed values, so ["2", "x",
                    // "4"] gives 3.
                    mean /= validValues.Count;

                    return mean;
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a cell addressed by view position and raises "SetValue". A column index at or
        /// past ColumnCount throws ArgumentOutOfRangeException.
        /// </summary>
        public Boolean SetValue(Int32 rowIndex, Int32 columnIndex, Object value)
        {
            if (columnIndex < ColumnCount)
            {

                // An existing row is assigned directly, and conversion errors from the DataRow
                // propagate to the caller.
                if (rowIndex < RowCount)
                {
                    try
                    {
                        newDataView[rowIndex].Row[columnIndex] = value;
                        OnPropertyChanged("SetValue");
                        return true;
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
                else
                {
                    // A row index past the end appends rows until that index exists, and only the
                    // last new row receives the value. For example, with RowCount 3 and rowIndex
                    // 5, rows 3, 4 and 5 are added, and only row 5 gets value.
                    Int32 startNewRowIndex = RowCount;

                    for (Int32 i = startNewRowIndex; i <= rowIndex; i++)
                    {

                        DataRowView drv = newDataView.AddNew();
                        DataRow newRow = drv.Row;
                        if (i == rowIndex)
                        {
                            newRow[columnIndex] = value;
                        }
                        // EndEdit commits each AddNew row to the table. Without it the pending row
                        // stays uncommitted in the view.
                        drv.EndEdit();
                    }

                    OnPropertyChanged("SetValue");

                    return true;
                }


            }
            else
            {
                string exceptionMsg = "Column index (" + columnIndex + "), can not be greater or equal than column count (" + ColumnCount + ")";
                throw new ArgumentOutOfRangeException("columnIndex", exceptionMsg);
            }
        }


        /// <summary>
        /// A non-throwing variant of SetValue. It returns false for a bad column index or for text
        /// that does not parse into a numeric column, and true when the write happens.
        /// </summary>
        public Boolean SetValue2(Int32 rowIndex, Int32 columnIndex, Object value)
        {
            if (columnIndex < ColumnCount)
            {
                if (rowIndex < RowCount)
                {

                    var typeColumn = this.newDataView.Table.Columns[columnIndex].DataType;

                    double result = 0.0;
                    bool convert = true;

                    // An empty string counts as convertible in any column and is stored as DBNull
                    // below.
                    if (value is string && value.ToString().Length == 0)
                    {
                        convert = true;
                    }
                    else if (typeColumn == typeof(double))
                    {
                        convert = Double.TryParse(value.ToString(), out result);
                    }
                    else if (typeColumn == typeof(int))
                    {
                        // Integer columns are parsed as double and then converted with
                        // Convert.ToInt32, which rounds to the nearest integer, taking the even
                        // one on a tie. So "2.5" stores 2 and "3.5" stores 4.
                        convert = Double.TryParse(value.ToString(), out result);
                    }

                    if (convert)
                    {
                        if (value is string && value.ToString().Length == 0)
                        {
                            newDataView[rowIndex].Row[columnIndex] = Convert.DBNull;
                        }
                        else if (typeColumn == typeof(int))
                        {
                            newDataView[rowIndex].Row[columnIndex] = Convert.ToInt32(result);
                        }                      
                        else if (newDataView[rowIndex].Row[columnIndex] != value)
                        {
                            newDataView[rowIndex].Row[columnIndex] = value;
                        }
                        OnPropertyChanged("SetValue");
                        return true;
                    }

                    return false;
                }
                else
                {

                    // As in SetValue, missing rows are appended up to rowIndex. Here an empty
                    // string gets no DBNull handling and goes through the same parse check.
                    Int32 startNewRowIndex = RowCount;

                    bool TryparseOK = true;

                    for (Int32 i = startNewRowIndex; i <= rowIndex; i++)
                    {

                        DataRowView drv = newDataView.AddNew();
                        DataRow newRow = drv.Row;
                        if (i == rowIndex)
                        {
                            var typeColumn = this.newDataView.Table.Columns[columnIndex].DataType;

                            double result = 0.0;
                            bool convert = true;

                            if (typeColumn == typeof(double))
                            {
                                convert = Double.TryParse(value.ToString(), out result);
                            }
                            else if (typeColumn == typeof(int))
                            {
                                convert = Double.TryParse(value.ToString(), out result);
                            }

                            if (convert)
                            {
                                if (typeColumn == typeof(int))
                                {
                                    newRow[columnIndex] = Convert.ToInt32(result);
                                }
                                else
                                {
                                    newRow[columnIndex] = value;
                                }
                                OnPropertyChanged("SetValue");
                            }
                            else
                            {
                                // A failed parse leaves the new last row without the value, but
                                // the appended rows stay in the table and the method returns
                                // false.
                                TryparseOK = false;
                            }
                        }
                        drv.EndEdit();
                    }

                    OnPropertyChanged("SetValue");

                    return TryparseOK;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the current default view - updates the table sortOrder
        /// </summary>
        public void CopySortedDataView()
        {
            // Rewrites the underlying table so that its physical row order matches the view's
            // current sort. The rows are first copied in view order into a clone with the same
            // schema, then the original rows are cleared, the view's sort is removed, and the
            // copies are added back in that order.
            if (enableWaitCursor)
                Mouse.SetCursor(Cursors.Wait);

            DataTable srcTable = newDataView.Table.Clone();

            Int32 i = 0;
            string[] columns = new string[srcTable.Columns.Count];
            foreach (DataColumn col in srcTable.Columns)
            {
                columns[i++] = col.ColumnName;
            }

            // Only rows the view shows are copied. If a filter is active, the rows it hides are
            // not among the copies and are gone after the clear below.
            foreach (object obj in newDataView)
            {
                DataRowView drv = (DataRowView)obj;
                DataRow row = srcTable.NewRow();
                foreach (string colName in columns)
                {
                    row[colName] = drv[colName];
                }
                srcTable.Rows.Add(row);
            }

            newDataView.Table.Rows.Clear();
            // The sort is cleared on the view itself rather than through the Sort property.
            // sortString, IsSort and the Sort getter keep the previous string, and no "Sort"
            // change is raised.
            newDataView.Sort = string.Empty;

            // The clone's DefaultView has no sort or filter, so it yields rows in the order they
            // were added, which is the old sorted order.
            foreach (object obj in srcTable.DefaultView)
            {
                DataRowView drv = (DataRowView)obj;
                DataRow row = newDataView.Table.NewRow();
                foreach (string colName in columns)
                {
                    row[colName] = drv[colName];
                }
                newDataView.Table.Rows.Add(row);
            }

            if (enableWaitCursor)
                Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Forwards to the document. The document's DataChanged then comes back through
        /// Table_DataChanged as a "DataTable" property change.
        /// </summary>
        public void RaiseDataChanged()
        {
            table.RaiseDataChanged();
        }

        /// <summary>
        /// index is a view position. Any exception, such as an index out of range, is swallowed and
        /// reported as false.
        /// </summary>
        public bool DeleteRow(Int32 index)
        {
            try
            {
                newDataView[index].Delete();
                table.SetModified();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears every row of the underlying table, including rows a filter hides, and marks the
        /// document modified.
        /// </summary>
        public bool DeleteRows()
        {
            try
            {
                newDataView.Table.Rows.Clear();
                table.SetModified();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refuses to remove the last remaining column. After a removal, any entries for that
        /// column are stripped out of the sort string.
        /// </summary>
        public bool DeleteColumn(string columnKey)
        {
            try
            {
                if (newDataView.Table.Columns.Count == 1)
                    return false;

                newDataView.Table.Columns.Remove(columnKey);
                table.SetModified();

                if (this.Sort.Contains(columnKey))
                {
                    // Patterns that carry a comma are tried before the bare ones, so a separator
                    // goes away with its entry. For example, with "TC0 ASC,TC1 DESC", deleting TC1
                    // matches ",TC1 DESC" and leaves "TC0 ASC"; deleting TC0 matches "TC0 ASC,"
                    // and leaves "TC1 DESC".
                    RemoveColumnFromSortingString(columnKey + " ASC,");
                    RemoveColumnFromSortingString(columnKey + " DESC,");
                    RemoveColumnFromSortingString("," + columnKey + " ASC");
                    RemoveColumnFromSortingString("," + columnKey + " DESC");
                    RemoveColumnFromSortingString(columnKey + " ASC");
                    RemoveColumnFromSortingString(columnKey + " DESC");
                }

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts a fresh row just after index in the table's own row order, so index 2 lands at
        /// position 3 and index -1 lands at position 0.
        /// </summary>
        public DataRow InsertNewRow(Int32 index)
        {
            DataRow rt = newDataView.Table.NewRow();
            newDataView.Table.Rows.InsertAt(rt, index + 1);
            table.SetModified();
            return rt;
        }

        /// <summary>
        /// Appends an empty row. Unlike InsertNewRow, it does not call SetModified.
        /// </summary>
        public DataRow AddDataRow()
        {
            DataRow rt = newDataView.Table.NewRow();
            newDataView.Table.Rows.Add(rt);
            return rt;
        }

        /// <summary>
        /// If there are more values than columns, an empty row is added instead. Otherwise Rows.Add
        /// fills the leading columns in order.
        /// </summary>
        public DataRow AddDataRow(Object[] values)
        {
            if (values.Length > newDataView.Table.Columns.Count)
                return AddDataRow();
            else
            {
                return newDataView.Table.Rows.Add(values);
            }
        }

        /// <summary>
        /// The row comes back detached, carrying the table's schema. The caller must add it to the
        /// table for it to appear.
        /// </summary>
        public DataRow CreateNewRow()
        {
            return newDataView.Table.NewRow();
        }

        /// <summary>
        /// Adds a column at indexOfNewColumn, picks its type, gives it a unique key of the form
        /// "TC" plus a number, and fills it through SetValue. When values are given, the list must
        /// hold at least RowCount entries.
        /// </summary>
        public DataColumn InsertNewColumn(Int32 indexOfNewColumn, String columnCaption, List<Object> values, Type dataType, object defaultValue)
        {
            // When both a type and values are given, the first value's runtime type must equal
            // dataType exactly, or nothing is added and null is returned.
            if (dataType != null && values != null && values.Count > 0)
                if (!dataType.Equals(values[0].GetType()))
                    return null;

            if (dataType == null)
            {
                if (values == null || values.Count == 0)
                    return null;
            }

            DataColumn column = new DataColumn();

            Type columnType = typeof(object);

            if (dataType != null)
            {
                columnType = dataType;
            }
            else if (values != null && values.Count > 0)

            {
                // Type inference starts from the first value. A later double switches the type to
                // Double, and a later string switches it to String and stops the scan. For
                // example, [1, 2.5, 3] becomes Double and [1, "a"] becomes String.
                columnType = values[0].GetType();

                if (columnType != typeof(string))
                {
                    for (int i = 1; i < values.Count; i++)
                    {
                        Type t = values[i].GetType();
                        if (t == typeof(Double) && t != columnType)
                        {
                            columnType = t;
                            continue;
                        }
                        else if (t == typeof(string))
                        {
                            columnType = t;
                            break;
                        }
                    }

                    // A column still typed DBNull falls back to string. [DBNull, 4] ends up here,
                    // because Int32 changes nothing in the scan.
                    if (columnType == typeof(DBNull))
                    {
                        columnType = typeof(string);
                    }
                }
                
            }
            

            column.DataType = columnType;
            if (defaultValue != null)
                column.DefaultValue = defaultValue;

            bool checkName = true;
            // Key numbering starts at the current column count and climbs until unused. With 3
            // columns and TC3 already taken, the new key is TC4.
            int columnIndex = ColumnCount;
            string colKey = "TC" + columnIndex;

            checkName = GetColumnKeys().Contains(colKey);

            while (checkName)
            {
                columnIndex++;
                colKey = "TC" + columnIndex;
                
                checkName = GetColumnKeys().Contains(colKey);
            }

            
            column.ColumnName = colKey;
            if (!String.IsNullOrEmpty(columnCaption))
                column.Caption = columnCaption;
            else
                column.Caption = colKey;

            newDataView.Table.Columns.Add(column);
            table.SetModified();
            // The column is first added at the end and then moved, so indexOfNewColumn must be a
            // valid ordinal once the column has been added.
            column.SetOrdinal(indexOfNewColumn);

            // The index is looked up again after the move, because SetValue addresses columns by
            // position.
            int index = GetColumnKeys().IndexOf(column.ColumnName);
            if (values != null && values.Count > 0)
                for (int i = 0; i < this.RowCount; i++)
                {
                    SetValue(i, index, values[i]);
                }
                
            return column;        
        }

        /// <summary>
        /// Re-infers the column's type from values, using the same rules as InsertNewColumn, then
        /// moves the column and overwrites its cells with values.
        /// </summary>
        public DataColumn UpdateColumn(string columnKey, Int32 newIndexOfColumn, List<Object> values)
        {
            if (values == null || values.Count == 0)
                return null;

            DataColumn column = newDataView.Table.Columns[columnKey];

            Type columnType = typeof(object);

            columnType = values[0].GetType();

            if (columnType != typeof(string))
            {
                for (int i = 1; i < values.Count; i++)
                {
                    Type t = values[i].GetType();
                    if (t == typeof(Double) && t != columnType)
                    {
                        columnType = t;
                        continue;
                    }
                    else if (t == typeof(string))
                    {
                        columnType = t;
                        break;
                    }
                }
                if (columnType == typeof(DBNull))
                {
                    columnType = typeof(string);
                }

            }
            try
            {
                // DataColumn throws ArgumentException when its type cannot change, for example
                // once the column holds data. The message is shown to the user and the column is
                // returned unmoved and unfilled.
                column.DataType = columnType;
            }
            catch (ArgumentException ae)
            {
                ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, ae.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                return column;
            }

            table.SetModified();
            // Moving right subtracts one, because the target index counts the column's own current
            // slot. Ordinal 1 with a target of 4 goes to 3, while ordinal 5 with a target of 2
            // goes to 2.
            if (column.Ordinal != newIndexOfColumn)
                 column.SetOrdinal(column.Ordinal > newIndexOfColumn ? newIndexOfColumn : newIndexOfColumn - 1);

            int index = GetColumnKeys().IndexOf(column.ColumnName);
            if (values != null && values.Count > 0)
                for (int i = 0; i < this.RowCount; i++)
                {
                    SetValue(i, index, values[i]);
                }

            return column;
        }

        /// <summary>
        /// Uses the same index rule as GetRowValues, a view position only while filtered or sorted,
        /// and returns null when out of range.
        /// </summary>
        public DataRow GetRow(int index)
        {
            if (IsFiltered || IsSort)
            {
                if (index >= 0 && index < newDataView.Count)
                {
                    return newDataView[index].Row;
                }
            }
            else
            {
                if (table != null)
                {
                    if (index >= 0 && index < table.RowCount)
                    {
                        return table.Rows[index];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search by reference through the view. A row hidden by the filter, or not in the
        /// table, gives -1.
        /// </summary>
        public int GetRowIndex(DataRow row)
        {
            for (int i = 0; i < newDataView.Count; i++)
            {
                if (newDataView[i].Row == row)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the shared view itself, so any filter or sort a caller sets on it bypasses the
        /// Filter and Sort properties.
        /// </summary>
        public DataView GetDefaultDataView()
        {
            return newDataView;
        }

        /// <summary>
        /// Detaches from the document's DataChanged. Afterwards "DataTable" change notifications
        /// stop.
        /// </summary>
        public void DisposeViewModel()
        {
            UnregisterPropertyChangedEvents();
        }

        /// <summary>
        /// Each call adds one more subscription, on top of the one the constructor makes, and each
        /// Unregister call removes one.
        /// </summary>
        public void RegisterPropertyChangedEvents()
        {
            if (table != null)
                table.DataChanged += Table_DataChanged;
        }

        public void UnregisterPropertyChangedEvents()
        {
            if (table != null)
                table.DataChanged -= Table_DataChanged;
        }

        /// <summary>
        /// Builds an independent document with the same name. With applyExistingFilter, a fresh
        /// view over RawTable reapplies the current Filter and Sort strings, ToTable materialises
        /// the result, and columns the configuration marks not Visible are dropped. Without it, the
        /// document's own Copy is used.
        /// </summary>
        public TableDocument GetTableCopy(bool applyExistingFilter)
        {
            if (applyExistingFilter)
            {
                DataView view = new DataView(table.RawTable);
                view.RowFilter = this.Filter;
                view.Sort = this.Sort;

                DataTable rawTable = view.ToTable();

                DataTableColumnsView colsView = table.TableConfigView.Columns;

                foreach (DataTableColumnView cv in colsView)
                {
                    if (cv.Visible != Visibility.Visible)
                    {
                        DataColumn col = rawTable.Columns[cv.ColumnName];
                        rawTable.Columns.Remove(col);
                    }
                }

                TableDocument t = new TableDocument(table.Name, rawTable);

                return t;
            }
            else
            {
                return table.Copy();
            }

        }

        // Copies the document with the current filter and sort applied, keeping only the given columns

        public TableDocument GetTableCopy(bool applyExistingFilter, List<String> visibleColumnNames)
        {
            // visibleColumnNames is matched against configuration ColumnName keys, not captions.
            if (applyExistingFilter)
            {
                DataView view = new DataView(table.RawTable);
                view.RowFilter = this.Filter;
                view.Sort = this.Sort;

                DataTable rawTable = view.ToTable();

                DataTableColumnsView colsView = table.TableConfigView.Columns;

                foreach (DataTableColumnView cv in colsView)
                {
                    if (!visibleColumnNames.Contains(cv.ColumnName))
                    {
                        DataColumn col = rawTable.Columns[cv.ColumnName];
                        rawTable.Columns.Remove(col);
                    }
                }

                TableDocument t = new TableDocument(table.Name, rawTable);

                return t;
            }
            else
            {
                return table.Copy();
            }

        }
        /// <summary>
        /// Only CopySortedDataView reads this flag.
        /// </summary>
        public void EnableWaitCursor(bool enableWaitCursor)
        {
            this.enableWaitCursor = enableWaitCursor;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Raises PropertyChanged with the given name. The names used are property names plus
        /// "SetValue" and "DataTable".
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Turns any data change in the document into a "DataTable" property change for this view's
        /// listeners.
        /// </summary>
        void Table_DataChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("DataTable");
        }

        /// <summary>
        /// Goes through the Sort property, so the view's sort and the "Sort" notification update
        /// together with the stored string.
        /// </summary>
        void RemoveColumnFromSortingString(string sortColumnKey)
        {
            if (this.sortString.Contains(sortColumnKey))
            {
                this.Sort = this.sortString.Replace(sortColumnKey, string.Empty);
            }
        }

        #endregion
    }
}
