/*
 * Mirrors a TableDocument's columns and rows into observable column and row view collections and
 * keeps them aligned as the document changes. The constructor wraps every existing column, giving
 * each a frozen brush from the color scheme and a spreadsheet letter (A, B, …, AA). It also wraps
 * every existing row. ChangeColumnCollection and ChangeRowsCollection take the document's
 * CollectionChangeEventArgs and DataRowChangeEventArgs and add, remove or reorder views to match.
 * The lockEvents flag mutes row handling while InitRowsNumber or UpdateRowsCollection build row
 * views themselves. Table-wide format settings are copied into every column view before
 * PropertyChanged fires.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;

    public class DataTableConfigView : INotifyPropertyChanged
    {
        private string configString;
        private DataTableColumnsView columns = new DataTableColumnsView();
        private DataTableRowsView rows = new DataTableRowsView();

        /// <summary>
        /// The document every method reads and writes; only RowsCleared checks it for null.
        /// </summary>
        private TableDocument zisTable;
        private HorizontalAlignment tabAlign = HorizontalAlignment.Stretch;
        private int tabDig = 3;
        /// <summary>
        /// Both separators start from the invariant culture, "." and ",", until they are set.
        /// </summary>
        private string decimalSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
        private string thousandsSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;

        /// <summary>
        /// Counts column views created by the constructor and by ChangeColumnCollection, and picks
        /// the next color. Removal and ClearColumns never lower it, so a new column takes the next
        /// color in sequence rather than one left by a removed column.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// While true, ChangeRowsCollection ignores every event.
        /// </summary>
        private bool lockEvents;
        private double headerHeight = 42;
        private double rectangleHeaderHeight = 15;
        private double columnColorHeight = 1;
        private List<SolidColorBrush> columnColors = new List<SolidColorBrush>();
        private ColorScheme colorScheme = new ColorScheme();

        public DataTableConfigView(TableDocument table)
        {
            this.zisTable = table;
            if (table.Columns.Count > 0)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    DataTableColumnView tableColumn = new DataTableColumnView(table.Columns[i]);
                    // Colors are taken by position i. The brush is frozen when it can be, which
                    // makes it read-only and usable from other threads.
                    SolidColorBrush brush = new SolidColorBrush(this.colorScheme[i]);
                    if (brush.CanFreeze)
                    {
                        brush.Freeze();
                    }

                    tableColumn.ColumnColor = brush;
                    // Count + 1 is read before Add, so the first column gets the letter A and the
                    // second gets B.
                    tableColumn.ColumnLetter = ConvertToLetter(this.columns.Count + 1);
                    columns.Add(tableColumn);
                    this.index++;
                }
            }

            if (table.Rows.Count > 0)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataTableRowView tableRow = new DataTableRowView(table.Rows[i]);
                    rows.Add(tableRow);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool LimitedTable
        {
            get
            {
                return this.zisTable.IsTableClipped;
            }
        }

        public HorizontalAlignment TabAlign
        {
            get
            {
                return this.tabAlign;
            }

            // Each of the four format setters copies the value into every column view first, then
            // raises PropertyChanged, even when the value is unchanged.
            set
            {
                this.tabAlign = value;
                this.OnSelectionPropertyChanged("TabAlign");
                this.OnPropertyChanged("TabAlign");
            }
        }

        public int TabDig
        {
            get
            {
                return this.tabDig;
            }

            set
            {
                this.tabDig = value;
                this.OnSelectionPropertyChanged("TabDig");
                this.OnPropertyChanged("TabDig");
            }
        }

        public string DecimalSeparator
        {
            get
            {
                return this.decimalSeparator;
            }

            set
            {
                this.decimalSeparator = value;
                this.OnSelectionPropertyChanged("DecimalSeparator");
                this.OnPropertyChanged("DecimalSeparator");
            }
        }

        public string ThousandsSeparator
        {
            get
            {
                return this.thousandsSeparator;
            }

            set
            {
                this.thousandsSeparator = value;
                this.OnSelectionPropertyChanged("ThousandsSeparator");
                this.OnPropertyChanged("ThousandsSeparator");
            }
        }

        public DataTableColumnsView Columns
        {
            get
            {
                return this.columns;
            }

            set
            {
                this.columns = value;
                this.OnPropertyChanged("Columns");
            }
        }

        public DataTableRowsView Rows
        {
            get
            {
                return this.rows;
            }

            set
            {
                this.rows = value;
                this.OnPropertyChanged("Rows");
            }
        }

        public string ConfigString
        {
            get
            {
                return this.configString;
            }

            set
            {
                this.configString = value;
                this.OnPropertyChanged("ConfigString");
            }
        }

        public double HeaderHeight
        {
            get
            {
                return this.headerHeight;
            }

            set
            {
                this.headerHeight = value;
                this.OnPropertyChanged("HeaderHeight");
            }
        }

        public double RectangleHeaderHeight
        {
            get { return this.rectangleHeaderHeight; } 
        }

        public double ColumnColorHeight
        {
            get
            {
                return this.columnColorHeight;
            }

            set
            {
                this.columnColorHeight = value;
                this.OnPropertyChanged("ColumnColorHeight");
            }
        }

        public ColorScheme ColorScheme
        {
            get
            {
                return this.colorScheme;
            }

            // Recolors every column by position and raises ActiveColorScheme; no notification
            // named ColorScheme is sent.
            set
            {
                this.colorScheme = value;
                this.UpdateColorsFromColorScheme();
            }
        }

        public List<string> GetSelectedColumnsKeys()
        {
            List<string> selectedColumnKeys = new List<string>();
            for (int i = 0; i < this.Columns.Count; i++)
            {
                // A Select value of zero or more counts as selected; keys come back in column
                // order.
                if (this.Columns[i].Select >= 0)
                {
                    selectedColumnKeys.Add(this.Columns[i].ColumnName);
                }
            }

            return selectedColumnKeys;
        }

        public void ChangeColumnColor(string name, Color color)
        {
            var column = this.columns[name];
            // Skips a null lookup result; the new brush is not frozen, unlike those made in the
            // constructor.
            if (column != null)
            {
                column.ColumnColor = new SolidColorBrush(color);
                OnPropertyChanged("ActiveColorScheme");
            }
        }

        public List<string> GetSelectedVisibleColumnsKeys()
        {
            List<string> selectedColumnKeys = new List<string>();
            for (int i = 0; i < this.Columns.Count; i++)
            {
                // Same as GetSelectedColumnsKeys, but the column must also be Visible.
                if (this.Columns[i].Select >= 0 && this.Columns[i].Visible == Visibility.Visible)
                {
                    selectedColumnKeys.Add(this.Columns[i].ColumnName);
                }
            }

            return selectedColumnKeys;
        }

        /// <summary>
        /// Init table with columns and rows nunmber.
        /// </summary>
        /// <param name="rows">Row number.</param>
        /// <param name="columns">Column number</param>
        /// <returns>Return true if creation complited.</returns>
        public bool Init(int rows, int columns)
        {
            // Очистить таблицу
            this.zisTable.Rows.Clear();
            // Init changes only the document; it adds no column or row views itself.
            this.zisTable.Columns.Clear();

            // If either count is zero or less, the table is left empty and false is returned;
            // Init(2, 3) gives columns C0, C1, C2 and two blank rows.
            if (rows > 0 && columns > 0)
            {

                // Создать колонки
                for (int i = 0; i < columns; i++)
                {
                    this.zisTable.Columns.Add("C" + i);
                }

                // Создать строки
                for (int i = 0; i < rows; i++)
                {
                    DataRow row = this.zisTable.NewRow();
                    this.zisTable.Rows.Add(row);
                }

                return true;
            }

            return false;
        }

        public bool InitColumns(DataColumnCollection columnCollection)
        {
            // Null or empty input returns false before anything is cleared.
            if (columnCollection == null || columnCollection.Count == 0)
                return false;

            // Clears both the column views and the document's columns before copying.
            this.ClearColumns();
            for (int i = 0; i < columnCollection.Count; i++)
            {
                DataColumn dc = new DataColumn();
                Type sourceType = columnCollection[i].GetType();
                Type targetType = dc.GetType();
                PropertyInfo[] sourceProperties = sourceType.GetProperties();

                // Each public property of the source column is read and written to the new column
                // under the same name, but only where the target property can be written.
                foreach (PropertyInfo property in sourceProperties)
                {
                    object value = property.GetValue(columnCollection[i], null);
                    PropertyInfo p = targetType.GetProperty(property.Name);
                    if (p != null && p.CanWrite)
                    {
                        p.SetValue(dc, value, null);
                    }
                }
                this.zisTable.Columns.Add(dc);
            }

            return true;
        }

        public bool InitColumnsView(DataTableColumnsView sourceColumnsView)
        {
            if (sourceColumnsView == null)
            {
                return false;
            }

            bool returnValue = false;
            // Views are matched by column name, and sources without a matching view are skipped.
            // The result is that of the last copy made: with matches A and B it is B's result, and
            // it is false when nothing matched.
            foreach (var column in sourceColumnsView)
            {
                DataTableColumnView dc = this.columns[column.Column.ColumnName];
                if (dc != null)
                {
                    returnValue = dc.CopyColumnViewFrom(column);
                }
            }

            return returnValue;
        }

        public bool ClearColumns()
        {
            this.columns.Clear();
            this.zisTable.Columns.Clear();
            return true;
        }

        public void InitRowsNumber(int rowCount)
        {
            // Muted so that, if the document's row-added events reach ChangeRowsCollection, they
            // don't insert a second view for each new row. Afterwards the flag is false whatever
            // it was before, and a count of zero or less adds nothing.
            this.lockEvents = true;

            if (rowCount > 0)
            {
                for (int i = 0; i < rowCount; i++)
                {
                    DataRow row = this.zisTable.NewRow();
                    this.zisTable.Rows.Add(row);
                    DataTableRowView tableRow = new DataTableRowView(row);
                    this.rows.Add(tableRow);
                }
            }
            
            this.lockEvents = false;
        }

        public void CreateNewRowsView()
        {
            DataTableRowsView newRows = new DataTableRowsView();
            
            // Rebuilds from the document's AccessDataView and keeps heights by position, not by
            // row: old heights 20 and 35 with three new rows give 20, 35 and the default 20.
            for (int i = 0; i < this.zisTable.AccessDataView.RowCount; i++)
            {
                DataTableRowView newRow = new DataTableRowView(this.zisTable.AccessDataView.GetRow(i));
                if (i < this.rows.Count)
                {
                    newRow.Height = this.rows[i].Height;
                }
                
                newRows.Add(newRow);
            }

            // The old collection is emptied before the Rows setter swaps in the new one and raises
            // Rows.
            this.rows.Clear();
            this.Rows = newRows;
        }

        public void ChangeColumnCollection(CollectionChangeEventArgs e)
        {
            if (e.Action == CollectionChangeAction.Add)
            {
                DataColumn column;
                try
                {
                    // An element that is not a DataColumn makes the cast throw; the exception is
                    // caught and the call ends quietly.
                    column = (DataColumn)e.Element;
                }
                catch (Exception)
                {
                    return;
                }

                if (this.colorScheme == null)
                {
                    return;
                }

                // A name already present is ignored, so repeated Add events don't create a
                // duplicate view.
                if (this.columns.Contains(column.ColumnName))
                {
                    return;
                }

                DataTableColumnView tableColumn = new DataTableColumnView(column);
                SolidColorBrush brush = new SolidColorBrush(this.colorScheme[this.index]);
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }

                tableColumn.ColumnColor = brush;
                tableColumn.ColumnLetter = ConvertToLetter(this.columns.Count + 1);

                // index advances before the add, so a color is used up even when Add throws and
                // the exception is swallowed.
                this.index++;
                try
                {
                    this.columns.Add(tableColumn);
                }
                catch (Exception)
                {
                }
            }
            else if (e.Action == CollectionChangeAction.Remove)
            {
                DataColumn column = (DataColumn)e.Element;
                if (this.columns.Contains(column.ColumnName))
                {
                    // Columns after the removed one get their shifted letter before it is removed:
                    // removing B from A, B, C, D sets C to B and D to C.
                    int index = this.columns.IndexOf(this.columns[column.ColumnName]);
                    for (int i = index + 1; i < this.columns.Count; i++)
                    {
                        this.columns[i].ColumnLetter = ConvertToLetter(i);
                    }

                    this.columns.Remove(column.ColumnName);

                    return;
                }
            }
            else if (e.Action == CollectionChangeAction.Refresh)
            {
                // An empty set of document columns drops all views.
                if (this.zisTable.Columns.Count == 0)
                {
                    this.columns.Clear();
                }
                // Второй вариант реализации : пользователь с помощью команд изменил порядок всех колонок,
                // в этом случае обратный вызов будет осущесвлен для каждой колонки.
                if (this.columns != null && this.columns.Count > 0)
                {
                    DataColumn column = (DataColumn)e.Element;
                    // The element's Ordinal is its new position. When the view at that position
                    // has another name, that view is moved there and all letters are reassigned.
                    if (!this.columns[column.Ordinal].ColumnName.Equals(column.ColumnName))
                    {
                        // Перестановка колонок.
                        DataTableColumnView tableColumn = this.columns[column.ColumnName];
                        // Example: with A,B,C and C moved to ordinal 0, the order becomes C,A,B.
                        // After the remove and insert, every view is relabeled by its position,
                        // so the order C,A,B reads A,B,C.
                        this.columns.Remove(tableColumn);
                        this.columns.Insert(column.Ordinal, tableColumn);
                        for (int i = 0; i < this.columns.Count; i++)
                        {
                            this.columns[i].ColumnLetter = ConvertToLetter(i + 1);
                        }
                    }
                }
            }
        }

        public void LockEventHandling(bool bLock)
        {
            this.lockEvents = bLock;
        }

        public void UpdateRowsCollection()
        {
            // The earlier lock state is restored at the end, so a caller that had locked events
            // stays locked.
            bool oldLock = this.lockEvents;
            this.lockEvents = true;

            this.rows.Clear();
            // Wraps every row of Rows in order, whatever its RowState.
            for (int i = 0, count = this.zisTable.Rows.Count; i < count; i++)
            {
                DataTableRowView tableRow = new DataTableRowView(this.zisTable.Rows[i]);
                this.rows.Add(tableRow);
            }

            this.lockEvents = oldLock;
        }

        public void ChangeRowsCollection(DataRowChangeEventArgs e)
        {
            if (this.lockEvents)
            {
                return;
            }

            if (e.Action == DataRowAction.Add)
            {
                DataRow row;
                try
                {
                    row = e.Row;
                }
                catch (Exception)
                {
                    return;
                }

                int index = 0;
                // The new view's position counts the non-deleted rows that come before the row in
                // the document. Rows r0, r1 (deleted), r2, new give IndexOf 3 and position 2. A
                // row that is not found (IndexOf -1) goes to position 0.
                for (int i = 0, count = this.zisTable.Rows.IndexOf(row); i < count; i++)
                {
                    if (this.zisTable.Rows[i].RowState != DataRowState.Deleted)
                    {
                        index++;
                    }
                }
                DataTableRowView tableRow = new DataTableRowView(row);
                this.rows.Insert(index, tableRow);
            }
            else if (e.Action == DataRowAction.Delete)
            {
                DataRow row;
                try
                {
                    row = e.Row;
                }
                catch (Exception)
                {
                    return;
                }

                // Removes by the DataRow key; actions other than Add and Delete are ignored.
                this.rows.Remove(row);
            }
        }

        public void RowsCleared()
        {
            // Views are cleared only when the document has no rows left; otherwise nothing
            // changes.
            if (this.zisTable != null && this.zisTable.Rows.Count == 0)
            {
                this.rows.Clear();
            }
        }

        public int GetVisibleColumnsCount()
        {
            int result = 0;
            for (int i = 0; i < this.columns.Count; i++)
            {
                if (this.columns[i].Visible == Visibility.Visible)
                {
                    result++;
                }
            }

            return result;
        }

        public List<string> GetColumnKeys()
        {
            List<string> columns = new List<string>();
            if (this.Columns != null)
            {
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    columns.Add(this.Columns[i].ColumnName);
                }
            }

            return columns;
        }

        public void UpdateColorsFromColorScheme()
        {
            for (int i = 0; i < this.columns.Count; i++)
            {
                var col = this.columns[i];
                // Colors follow the current position, not the index field, and these brushes are
                // not frozen.
                col.ColumnColor = new SolidColorBrush(colorScheme[i]);
            }

            OnPropertyChanged("ActiveColorScheme");
        }

        public void DisposeViewModel()
        {
            TableDocument tb = this.zisTable;
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Turns a 1-based number into letters in bijective base 26: 1 is A, 26 is Z, 27 is AA. For
        /// 28, the decrement gives 27, 27 % 26 gives B and 27 / 26 is 1. The next pass decrements
        /// to 0 and 0 % 26 gives A, making AB. Zero or less gives an empty string.
        /// </summary>
        private static string ConvertToLetter(int number)
        {
            string result = string.Empty;
            while (number > 0)
            {
                result = (char)((--number) % 26 + 65) + result;
                number /= 26;
            }

            return result;
        }

        private void OnSelectionPropertyChanged(string name)
        {
            // Unknown names change nothing; each branch writes the current field into every column
            // view.
            if (name.Equals("TabAlign"))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].SetNewJustification(this.tabAlign);
                }
            }
            else if (name.Equals("TabDig"))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].Round = this.tabDig;
                }
            }
            else if (name.Equals("DecimalSeparator"))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].DecimalSeparator = this.decimalSeparator;
                }
            }
            else if (name.Equals("ThousandsSeparator"))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].ThousandsSeparator = this.thousandsSeparator;
                }
            }
        }
    }
}
