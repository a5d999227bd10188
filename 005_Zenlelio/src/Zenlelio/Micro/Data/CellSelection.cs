using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// The selected cells of a data table, one <see cref="DataTableItem"/> per row, keyed by its
    /// row index. An item's ColumnsNames lists the row's selected column names, separated by "::"
    /// or "!!".
    /// </summary>
    public class CellSelection : KeyedCollection<int, DataTableItem>
    {
        private static readonly string[] Separators = new string[] { "::", "!!" };

        /// <summary>
        /// Determines whether the row is selected in every column that the given column names
        /// list (a single name or several names joined by the separators).
        /// </summary>
        public bool ContainsItemWithRowColumnName(int row, string columnNames)
        {
            if (!this.Contains(row))
            {
                return false;
            }

            var selected = SplitColumnNames(this[row].ColumnsNames);
            var wanted = SplitColumnNames(columnNames);
            return wanted.Length != 0 && wanted.All(name => selected.Contains(name));
        }

        /// <summary>
        /// Gets the number of selected columns in the row; 0 when the row is not selected.
        /// </summary>
        public int NumberOfColumnsInSpecificRow(int row)
        {
            return this.Contains(row) ? SplitColumnNames(this[row].ColumnsNames).Distinct().Count() : 0;
        }

        /// <summary>
        /// Gets the number of rows in which the column is selected.
        /// </summary>
        public int NumberOfSpecificColumn(string columnName)
        {
            return this.Count(item => SplitColumnNames(item.ColumnsNames).Contains(columnName));
        }

        protected override int GetKeyForItem(DataTableItem item)
        {
            return item.Row;
        }

        private static string[] SplitColumnNames(string columnNames)
        {
            return string.IsNullOrEmpty(columnNames)
                ? new string[0]
                : columnNames.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
