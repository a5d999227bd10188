/*
 * Backs a dialog that defines a new table from a name, a row count and a list of typed columns.
 * CreateNewTable passes these to the document type registered for "csv" and hands the new document
 * to the open-documents manager. The column list starts with three columns named TC1 to TC3, typed
 * string, integer and double. Setting ColumnCount grows or shrinks that list at its end.
 * VisibleListView collapses the list when the count reaches zero and shows it again when it rises.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [DataContextEntry("NewTableDocumentViewModel")]
    public class NewTableDocumentViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<ColumnTypeItem> columnCollection;

        private Visibility visibleListView;

        private int rowCount;

        private string tableName;

        #endregion Fields

        #region Constructors

        public NewTableDocumentViewModel() : base()
        {
            this.columnCollection = new ObservableCollection<ColumnTypeItem>();

            // Each starting column picks the data type entry at its own index, so TC1 gets entry
            // 0, TC2 entry 1 and TC3 entry 2. The bound of 3 must not exceed the three entries
            // that ColumnTypeItem adds.
            for (int i = 0; i < 3; i++)
            {
                ColumnTypeItem columnType = new ColumnTypeItem("TC" + Convert.ToString(i + 1));
                columnType.DataTypeItem = columnType.DataTypeListItems[i];
                columnCollection.Add(columnType);
            }
            this.visibleListView = Visibility.Visible;
            // A new table defaults to 100 rows.
            this.rowCount = 100;
        }

        #endregion Constructors

        #region Properties
        public ObservableCollection<ColumnTypeItem> ColumnCollection
        {
            get
            {
                return this.columnCollection;
            }
            set
            {
                // Replacing the collection leaves VisibleListView as it was; ColumnCount reads
                // from the new collection from then on.
                this.columnCollection = value;
                this.OnPropertyChanged("ColumnCollection");
            }
        }

        public string TableName
        {
            get { return this.tableName; }
            set
            {
                this.tableName = value;
                this.OnPropertyChanged("TableName");
            }
        }

        /// <summary>
        /// Has no backing field: the getter reads the collection's count, and the setter reshapes
        /// the collection to the requested size.
        /// </summary>
        public int ColumnCount
        {
            get { return this.columnCollection.Count; }
            set
            {
                // The old count is read from the collection before ColumnsCountChanged changes it,
                // so the two arguments differ.
                this.ColumnsCountChanged(this.columnCollection.Count, value);
                this.OnPropertyChanged("ColumnCount");
            }
        }

        public int RowCount
        {
            get
            {
                return this.rowCount;
            }
            set
            {
                this.rowCount = value;
                this.OnPropertyChanged("RowCount");
            }
        }

        public Visibility VisibleListView
        {
            get
            {
                return this.visibleListView;
            }
            set
            {
                this.visibleListView = value;
                this.OnPropertyChanged("VisibleListView");
            }
        }
        #endregion Properties

        #region Methods

        ///<summary>
        /// Creates the new table document with the given column count and names.
        ///</summary>
        public void CreateNewTable()
        {
            // With no file type registered for "csv" the method returns without creating anything.
            FileTypeInfo fileInfo = FileTypeInfoPool.GetInfo("csv");
            
            if (fileInfo == null)
            {
                return;
            }
            ObservableCollection<DataColumn> data = new ObservableCollection<DataColumn>();

            // Adds the same column objects to a collection typed as DataColumn, in display order;
            // this works because ColumnTypeItem derives from DataColumn.
            int i = 0;
            DataColumn column;
            while (i < this.ColumnCollection.Count)
            {
                column = this.ColumnCollection[i];
                data.Add(column);
                i++;
            }

            // The document type needs a constructor taking name, row count and columns in this
            // order; otherwise Activator.CreateInstance throws MissingMethodException.
            object[] args = new object[] { this.TableName, this.RowCount, data };
                       

            // If the created object is not a DocumentBase, the as-cast yields null and no document
            // is added.
            DocumentBase document = Activator.CreateInstance(fileInfo.DocumentType, args) as DocumentBase;
            if (document != null)
            {
                OpenDocumentsManager.Instance.AddDocument(document);
            }
                     
        }      

        private void ColumnsCountChanged(int oldValue, int newValue)
        {
            // Zero clears every column and collapses the list, then returns before the step that
            // makes it visible.
            if (newValue == 0)
            {
                this.columnCollection.Clear();
                this.VisibleListView = Visibility.Collapsed;
                return;
            }

            // Removes from the highest index downward so the lower indices stay valid; shrinking
            // from 5 to 2 removes indices 4, 3 and 2.
            if (newValue < oldValue)
            {
                for (int i = oldValue - 1; i >= newValue; i--)
                {
                    this.columnCollection.RemoveAt(i);
                }
            }
            else if (newValue > oldValue)
            {
                // Naming continues from the old count, so growing from 3 to 5 adds TC4 and TC5,
                // both string columns by ColumnTypeItem's default.
                for (int i = oldValue; i < newValue; i++)
                {
                    ColumnTypeItem columnType = new ColumnTypeItem("TC" + Convert.ToString(i + 1));
                    this.columnCollection.Add(columnType);
                }
            }
            // Makes the list visible again after an earlier count of zero collapsed it.
            if (newValue > 0)
            {
                this.VisibleListView = Visibility.Visible;
            }


        }
        #endregion Methods



    }
}
