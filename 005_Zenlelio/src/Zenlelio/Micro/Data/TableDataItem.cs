/*
 * Wraps one table file as a data item and answers queries on its TableDocument, which is opened on
 * demand from Key as for images. Each query calls GetDocument first, returns null when that gives
 * nothing, and then reads Data as a TableDocument to look up single cells by column name or index,
 * compute column aggregates or make filtered copies of the table. Saving tags the element with
 * Type "Table" for FolderDataItem's loader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Zenlelio.Micro.Data
{
    public class TableDataItem : DataItem
    {
        /// <summary>
        /// Unlike the image item, a missing file sets ItemPath to an empty string as well as using
        /// the given name as Key and Name.
        /// </summary>
        public TableDataItem(string filename)
        {
            DataItemType = typeof(TableDocument);
            FileInfo fi = new FileInfo(filename);
            if (fi.Exists)
            {
                Key = fi.FullName;
                Name = fi.Name;
                ItemPath = fi.FullName;
            }
            else
            {
                Key = filename;
                Name = filename;
                ItemPath = "";
            }
        }

        /// <summary>
        /// Name comes from the table's Name, not its file name, while Key and ItemPath both use
        /// FileName.
        /// </summary>
        public TableDataItem(TableDocument table)
        {
            DataItemType = typeof (TableDocument);
            if (table != null)
            {
                Data = table;
                Key = table.FileName;
                Name = table.Name;
                ItemPath = table.FileName;
            }
        }

        public TableDataItem(IXStorage st)
        {
            DataItemType = typeof(TableDocument);
            LoadFromXml(st);
        }

        /// <summary>
        /// The column index found by name is passed on unchecked, whereas GetCalculatedValue
        /// returns null for an index of -1.
        /// </summary>
        public object GetValue(string columnName, int rowIndex)
        {
            object value = null;
            if (GetDocument() == null)
            {
                return value;
            }

            var tableDoc = Data as TableDocument;
            if (tableDoc != null)
            {
                int columnIndex = tableDoc.Columns.IndexOf(columnName);
                value = tableDoc.AccessDataView.GetValue(rowIndex, columnIndex);
            }
            return value;
        }

        public object GetValue(int rowIndex, int columnIndex)
        {
            object value = null;
            if (GetDocument() == null)
            {
                return value;
            }

            var tableDoc = Data as TableDocument;
            if (tableDoc != null)
            {
                value = tableDoc.AccessDataView.GetValue(rowIndex, columnIndex);
            }
            return value;
        }

        /// <summary>
        /// Returns a double for Max, Mean and Sum, or null when the document is missing, the column
        /// can't be resolved, the column has no values, its first value is a string, or the
        /// operation is StDev.
        /// </summary>
        public object GetCalculatedValue(DataTableOperationType operationType, object columnObject)
        {
            object value = null;
            if (GetDocument() == null)
            {
                return value;
            }

            int colIdx = -1;
            var tableDoc = Data as TableDocument;
            if (tableDoc == null)
            {
                return value;
            }

            // A boxed int is taken as a column index, a DataColumn is looked up in Columns, and
            // any other object is used by its string form as a column name.
            if (columnObject.GetType() == typeof (int))
            {
                colIdx = Convert.ToInt32(columnObject);
            }
            else if (columnObject.GetType() == typeof (DataColumn))
            {
                var col = columnObject as DataColumn;
                if (col != null)
                {
                    colIdx = tableDoc.Columns.IndexOf(col);
                }
            }
            else
            {
                var columnName = columnObject.ToString();
                colIdx = tableDoc.Columns.IndexOf(columnName);
            }

            if (colIdx == -1)
            {
                return value;
            }

            List<object> items = null;
            items = tableDoc.AccessDataView.GetColumnValues(colIdx);

            if (items.Count != 0)
            {
                // The first value's type decides for the whole column: if it is a string, every
                // operation gives null.
                Type type = items[0].GetType();
                switch (operationType)
                {
                        // Max starts from the first value and keeps the largest; for values 2, 5
                        // and 3 it gives 5.0.
                        case DataTableOperationType.Max:
                        if (!type.Equals(typeof (string)))
                        {
                            var max = Convert.ToDouble(items[0]);
                            foreach (var item in items)
                            {
                                var val = Convert.ToDouble(item);
                                if (max < val)
                                {
                                    max = val;
                                }
                            }
                            value = max;
                        }
                        else
                        {
                            value = null;
                        }
                        break;

                    case DataTableOperationType.Mean:
                        if (!type.Equals(typeof(string)))
                        {
                            double mean = 0;
                            foreach (var item in items)
                            {
                                mean += Convert.ToDouble(item);
                            }
                            // Mean divides the running total by the value count: 2, 5 and 3 give
                            // 10 / 3, about 3.33, while Sum gives 10.0.
                            value = mean / items.Count;
                        }
                        else
                        {
                            value = null;
                        }
                        break;
                    case DataTableOperationType.Sum:
                        if (!type.Equals(typeof(string)))
                        {
                            Double sum = 0;
                            foreach (var item in items)
                            {
                                sum += Convert.ToDouble(item);
                            }
                            value = sum;
                        }
                        else
                        {
                            value = null;
                        }
                        break;
                    case DataTableOperationType.StDev:
                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// Sets the filter on the document's own view only while the copy is made, so the copy is
        /// taken from the filtered view; columnNames is passed to the copy when given, and a null
        /// list uses the overload without it.
        /// </summary>
        public TableDocument GetTableSubset(string filter, List<string> columnNames = null)
        {
            if (GetDocument() == null)
            {
                return null;
            }

            var tableDoc = Data as TableDocument;
            if (tableDoc == null)
            {
                return null;
            }

            string oldFilter = tableDoc.AccessDataView.Filter;
            tableDoc.AccessDataView.Filter = filter;
            TableDocument copy = null;
            try
            {
                if (columnNames == null)
                {
                    copy = tableDoc.AccessDataView.GetTableCopy(true);
                }
                else
                {
                    copy = tableDoc.AccessDataView.GetTableCopy(true, columnNames);
                }
            }
            finally
            {
                // The previous filter is put back on the view even when GetTableCopy throws.
                tableDoc.AccessDataView.Filter = oldFilter;
            }
            return copy;
        }

        protected override object GetDocumentCore()
        {
            var document = Data as TableDocument;
            
            // As in ImageDataItem, the file is reopened when no table is cached or its FileName
            // differs from Key; an Open failure clears Data and returns null.
            if (document == null || !document.FileName.Equals(Key))
            {
                document = new TableDocument();
                try
                {
                    document.Open(Key);
                    Data = document;
                }
                catch (Exception)
                {
                    Data = null;
                }
            }
            return this.Data;
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("Type", "Table");
            base.SaveToXmlCore(st);
        }

    }
}
