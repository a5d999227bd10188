/*
 * Wraps a DataTable as an application document. The constructors build or adopt the table, then
 * attach handlers that pass column, row and clear events to a configuration view that is created
 * on first use. Opening picks a loader by file extension: csv, plain text, a compound-storage
 * table format or spreadsheet XML. Each loader empties the table, rebuilds its columns and rows,
 * and stops at a configured row limit, setting a clipped flag when it does. Saving writes csv or
 * spreadsheet XML from the columns of the configuration view that are not hidden and from the rows
 * of the access view. Binary serialization and the serialization constructor use the same keys in
 * the same column order, and the copy and merge methods move rows between documents, matching
 * columns by name and unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Controls;
using System.Globalization;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Serves as an object description for instances of the DataTable class.
    /// </summary>
    [Serializable]
    [DebuggerDisplay ("[TableDocument] Name={Name} ID={ID} Cols={ColumnCount} Rows={RowCount} | Disposed: {IsDisposed} (<- must be false!)")]
    public class TableDocument : DocumentBase, ISerializable
    {
        /// <summary> Counts the number of table documents </summary>
        static int untitledTableCount = 0;
        /// <summary> The DataTable instance </summary>
        private DataTable table;
        /// <summary> configuration view instance </summary>
        private DataTableConfigView tableConfigView;
        /// <summary> chart data view instance </summary>
        private DataTableChartDataView chartDataView;
        /// <summary> chart configuration view instance </summary>
        private DataTableChartConfigView chartConfigView;
        /// <summary> access data view instance </summary>
        private DataTableAccessView accessDataView;
        /// <summary> Property exposing whether events should be fired or not.</summary>
        private bool enableEvents;
        /// <summary> The chart configuration</summary>
        private XmlDocument chartConfiguration;
        /// <summary> Tests whether table has been clipped because of physical restrictions (see remarks).</summary>
        /// <remarks>
        /// In case of too large tables (e.g. excel xml files with more than 65k rows, or csv/txt files with more than 1 millions rows)
        /// the table data is clipped. Means that all rows/lines above the physical limit are dropped. 
        /// </remarks>        
        private bool isTableClipped;

        #region ctors


        /// <summary>
        /// Initializes a new instance of the <see cref="TableDocument"/> class.
        /// </summary>
        public TableDocument()
            : base("TableDocument")
        {
            // Registers the new document with the shared object observer before the wrapped table
            // is created.
            ObjectObserver.Instance.Register(this);
            // Events start enabled, so OnDataChanged passes notifications on until EnableEvents
            // switches them off.
            enableEvents = true;
            table = new DataTable();
            // ensure views always display in current UI culture
            table.Locale = Localizer.CurrentUICulture;
            // Marks the document type as a data table before the handlers are attached.
            SetDocumentType("DataTable");
            // A new, empty document starts out marked as modified.
            IsModified = true;
            // These four handlers keep TableConfigView in step with column additions and removals,
            // row changes and deletions, and clears. Each handler goes through the TableConfigView
            // property, so the first event creates the view if it does not exist yet.
            table.Columns.CollectionChanged += new CollectionChangeEventHandler(Columns_CollectionChanged);
            table.RowChanged += new DataRowChangeEventHandler(Table_RowChangedDeleted);
            table.RowDeleted += new DataRowChangeEventHandler(Table_RowChangedDeleted);
            table.TableCleared += new DataTableClearEventHandler(Table_TableCleared);
            // Options is held in a local so that the detach lambda given to the wrapper removes
            // the handler from the same instance it was added to.
            Options opts = Options.Instance;
            // The wrapped handler is added to Options.PropertyChanged, as in the other constructors.
            PropertyChangedEventHandler pceh = WeakEventHandler.Wrap<PropertyChangedEventHandler>(Options_PropertyChanged, eh => opts.PropertyChanged -= eh);
            // The wrapper receives both the handler and a lambda that detaches it from
            // Options.PropertyChanged.
            Options.Instance.PropertyChanged += pceh;
            // Watches the document's own property changes so that a clipped table cannot be
            // reported as unmodified (see TableDocument_PropertyChanged).
            this.PropertyChanged += new PropertyChangedEventHandler(TableDocument_PropertyChanged);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TableDocument"/> class.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="rowNumber">The row number.</param>
        /// <param name="columnCollection">The column collection.</param>
        public TableDocument (string tableName, Int32 rowNumber, ObservableCollection<DataColumn> columnCollection)
            : base("TableDocument")
        {
            // A null or empty name keeps whatever name the base class assigned.
            if (!String.IsNullOrEmpty(tableName))
            {
                Name = tableName;
            }

            // Events start enabled, as in the default constructor.
            enableEvents = true;
            table = new DataTable();
            // ensure views always display in current UI culture
            table.Locale = Localizer.CurrentUICulture;
            SetDocumentType("DataTable");

            // Columns are named by position as TC0, TC1, and so on; the template's names are not
            // used. Only data type, default value and caption are taken from each template column,
            // so three template columns give TC0, TC1 and TC2.
            for (int i = 0; i < columnCollection.Count; i++)
            {
                string columnName = "TC" + i;
                DataColumn dataColumn = table.Columns.Add(columnName);
                // Only double and Int32 keep their type; a column of any other template type
                // becomes a string column.
                if (columnCollection[i].DataType == typeof(double))
                {
                    dataColumn.DataType = typeof(double);
                    double defaultValue;
                    // The default is parsed from its string form, and when parsing fails the new
                    // column gets no default value at all.
                    bool hasDefaultValue = double.TryParse(columnCollection[i].DefaultValue.ToString(), out defaultValue);
                    if (hasDefaultValue)
                    {
                        dataColumn.DefaultValue = defaultValue;
                    }
                }
                else if (columnCollection[i].DataType == typeof(Int32))
                {
                    dataColumn.DataType = typeof(Int32);
                    double defaultValue;
                    // An Int32 default is parsed as a double and then rounded by Convert.ToInt32,
                    // which rounds halves to even. For example, "2.6" gives 3, "2.5" gives 2 and
                    // "3.5" gives 4.
                    bool hasDefaultValue = double.TryParse(columnCollection[i].DefaultValue.ToString(), out defaultValue);
                    if (hasDefaultValue)
                    {
                        dataColumn.DefaultValue = Convert.ToInt32(defaultValue);
                    }
                }
                else
                {
                    dataColumn.DataType = typeof(string);
                    // String columns take the template default unchanged.
                    dataColumn.DefaultValue = columnCollection[i].DefaultValue;
                }
                // The caption comes from the template, so the user-visible header survives even
                // though the column name is replaced.
                dataColumn.Caption = columnCollection[i].Caption;
            }

            // Adds rowNumber rows, each pre-filled with the column defaults by NewRow. A zero or
            // negative rowNumber adds no rows.
            for (int i = 0; i <= rowNumber - 1; i++)
            {
                DataRow dtRow = table.NewRow();
                table.Rows.Add(dtRow);
            }

            // Handlers are attached after the initial rows are added, so building the table raises
            // no row events. TableCleared is subscribed as in the other constructors.
            table.Columns.CollectionChanged += new CollectionChangeEventHandler(Columns_CollectionChanged);
            table.RowChanged += new DataRowChangeEventHandler(Table_RowChangedDeleted);
            table.RowDeleted += new DataRowChangeEventHandler(Table_RowChangedDeleted);
            table.TableCleared += new DataTableClearEventHandler(Table_TableCleared);
            // The configuration view is created only after all columns and rows are in place, so
            // it is built from the finished table.
            if (tableConfigView == null)
            {
                tableConfigView = new DataTableConfigView(this);
            }
            // The generated table counts as unsaved content.
            IsModified = true;
            
            // Subscribes to Options through the same wrapper pattern as the other constructors.
            Options opts = Options.Instance;
            PropertyChangedEventHandler pceh = WeakEventHandler.Wrap<PropertyChangedEventHandler>(Options_PropertyChanged, eh => opts.PropertyChanged -= eh);
            Options.Instance.PropertyChanged += pceh;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TableDocument"/> class.
        /// the copy-constructor of DataTable will copy everything like expressions etc... 
        /// So, copy constructor deactivated
        /// </summary>
        /// <param name="tablename">The tablename.</param>
        /// <param name="table">The table.</param>
        public TableDocument (string tablename, DataTable table)
            : base("TableDocument")
        {
            // As in the other named constructor, a null or empty name keeps the base-class name.
            if (!String.IsNullOrEmpty(tablename))
            {
                Name = tablename;
            }

            enableEvents = true;
            // The passed table is stored by reference, not copied. Changes made through this
            // document show up in the caller's DataTable and the other way round, and the table's
            // existing Locale is kept.
            this.table = table;
            SetDocumentType("DataTable");

            // The handlers are attached to the caller's table after adoption, so rows already
            // present in it raised no events here.
            this.table.Columns.CollectionChanged += new CollectionChangeEventHandler(Columns_CollectionChanged);
            this.table.RowChanged += new DataRowChangeEventHandler(Table_RowChangedDeleted);
            this.table.RowDeleted += new DataRowChangeEventHandler(Table_RowChangedDeleted);
            this.table.TableCleared += new DataTableClearEventHandler(Table_TableCleared);

            // Creates the configuration view from the adopted table's current columns.
            if (tableConfigView == null)
            {
                tableConfigView = new DataTableConfigView(this);
            }
            // An adopted table is marked as modified, like a newly built one.
            IsModified = true;
            
            Options opts = Options.Instance;
            PropertyChangedEventHandler pceh = WeakEventHandler.Wrap<PropertyChangedEventHandler>(Options_PropertyChanged, eh => opts.PropertyChanged -= eh);
            Options.Instance.PropertyChanged += pceh;
        }

        /// <summary>
        /// serialization ctor called by deserializations...
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected TableDocument(SerializationInfo info, StreamingContext context)
            : base("TableDocument")
        {
            // The table is rebuilt from the serialized parts before any handlers are attached.
            enableEvents = true;
            table = new DataTable();
            // ensure views always display in current UI culture
            table.Locale = Localizer.CurrentUICulture;
            SetDocumentType("DataTable");
            
            // The ID key is read with the same name GetObjectData writes, so the two key sets must
            // be kept in step.
            ID = (Int32)info.GetValue("ID", typeof(Int32));

            // These empty lists are replaced at once by the ones stored under ColNames, ColTypes
            // and DataRows.
            ArrayList ColNames = new ArrayList();
            ArrayList ColTypes = new ArrayList();
            ArrayList RowArray = new ArrayList();

            ColNames = (ArrayList)info.GetValue("ColNames", typeof(ArrayList));
            ColTypes = (ArrayList)info.GetValue("ColTypes", typeof(ArrayList));
            RowArray = (ArrayList)info.GetValue("DataRows", typeof(ArrayList));


            // Column types are restored from the stored full type name through Type.GetType, so
            // each entry in ColTypes must sit at the same index as its name in ColNames.
            for (int i = 0; i < ColNames.Count; i++)
            {
                DataColumn dc = new DataColumn(ColNames[i].ToString(), Type.GetType(ColTypes[i].ToString()));
                table.Columns.Add(dc);
            }
            for (int i = 0; i < RowArray.Count; i++)
            {
                // NewRow shapes the row from the columns just added, and ItemArray assigns values
                // in column order, so each stored array must line up with ColNames.
                DataRow dr = NewRow();
                dr.ItemArray = (object[])RowArray[i];
                table.Rows.Add(dr);
            }

            // AcceptChanges marks the restored rows as unchanged. It runs before the handlers are
            // attached, so the rebuild sends no notifications to the views.
            table.AcceptChanges();

            table.Columns.CollectionChanged += new CollectionChangeEventHandler(Columns_CollectionChanged);
            table.RowChanged +=new DataRowChangeEventHandler(Table_RowChangedDeleted);
            table.RowDeleted +=new DataRowChangeEventHandler(Table_RowChangedDeleted);
            table.TableCleared +=new DataTableClearEventHandler(Table_TableCleared);

            // The view is created here because the units below are written into its column
            // entries.
            if (tableConfigView == null)
            {
                tableConfigView = new DataTableConfigView(this);
            }
            ArrayList Units = new ArrayList();

            // Units are applied by column index, so the stored Units list needs at least one entry
            // per column; each entry is cast to string.
            Units = (ArrayList)info.GetValue("Units", typeof(ArrayList));
            for (int i = 0; i < Columns.Count; i++)
            {
                TableConfigView.Columns[i].ColumnUnit = (string)Units[i];
            }
            
            // Subscribes to Options last, once the table and view are complete.
            Options opts = Options.Instance;
            PropertyChangedEventHandler pceh = WeakEventHandler.Wrap<PropertyChangedEventHandler>(Options_PropertyChanged, eh => opts.PropertyChanged -= eh);
            Options.Instance.PropertyChanged += pceh;
        }
        #endregion ctors

        #region properties

        /// <summary>
        /// Gets the RawTable instance.
        /// </summary>
        /// <value>The raw table.</value>
        public DataTable RawTable
        {
            // Returns the wrapped table itself. Edits made through it still raise the table events
            // this document forwards to its views.
            get
            {
                return table;
            }
        }

        /// <summary>
        /// Gets the template path.
        /// </summary>
        /// <value>The template path.</value>
        public static string TemplatePath
        {
            get 
            {
                // The folder is resolved again on every read through the application environment.
                string path = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates);
                return path;
            }
        }

        /// <summary>
        /// Property exposing the id.
        /// </summary>
        public Int32 ID { get; set;}

        /// <summary>
        /// Property exposing whether the <see cref="RawTable"/> has been clipped because of physical restrictions.
        /// </summary>
        public bool IsTableClipped
        {
            // Set only by the loaders when they stop at the row limit; nothing shown here resets
            // it to false.
            get { return isTableClipped; }
        }

        /// <summary> Property exposing the chart configuration </summary>
        public XmlDocument ChartConfiguration
        {
            // The getter creates an empty XmlDocument on first read, so it never returns null.
            get
            {
                if (chartConfiguration == null)
                {
                    chartConfiguration = new XmlDocument();
                }
                return chartConfiguration;
            }

            set
            {
                // Assigning the same instance does nothing. Any other value, including null,
                // replaces the stored document, and a read after null creates a fresh empty one.
                if (!object.ReferenceEquals(chartConfiguration, value))
                {
                    chartConfiguration = value;
                }
            }
        }

        /// <summary> Property exposing the DataView instance </summary>
        public DataView DefaultView
        {
            get
            {
                // Passes the table's own DefaultView through; SaveXML renames the table through
                // this view's Table.
                return table.DefaultView;
            }
        }

        /// <summary> Exposes the columns of the table. </summary>
        public DataColumnCollection Columns
        {
            get
            {
                // The live column collection; adding or removing columns raises
                // Columns_CollectionChanged.
                return table.Columns;
            }
        }

        /// <summary> Exposes the rows of the table. </summary>
        public DataRowCollection Rows
        {
            get
            {
                // The live row collection; adding or deleting rows raises Table_RowChangedDeleted.
                return table.Rows;
            }
        }

        /// <summary> Gets the row count. </summary>
        public int RowCount
        {
            get
            {
                return table.Rows.Count;
            }
        }

        /// <summary> Gets the column count. </summary>
        public int ColumnCount
        {
            get
            {
                return table.Columns.Count;
            }
        }

        /// <summary> Exposes access to the table configuration view. </summary>
        public DataTableConfigView TableConfigView
        {
            // Lazily creates the configuration view. It is reached from the constructors, the
            // event handlers, the loaders and the save code, so most paths build it before it is
            // needed.
            get
            {
                if (tableConfigView == null)
                {
                    tableConfigView = new DataTableConfigView(this);
                }
                return tableConfigView;
            }
        }

        /// <summary> Exposes access to the chart data view. </summary>
        public DataTableChartDataView ChartDataView
        {
            // The chart data view is created on first access and then reused.
            get
            {
                if (chartDataView == null)
                {
                    chartDataView = new DataTableChartDataView(this);
                }
                return chartDataView;
            }
        }

        /// <summary> Exposes access to the chart configuration view. </summary>
        public DataTableChartConfigView ChartConfigView
        {
            // The chart configuration view is created on first access and then reused.
            get
            {
                if (chartConfigView == null)
                {
                    chartConfigView = new DataTableChartConfigView(this);
                }
                return chartConfigView;
            }
        }

        /// <summary> Exposes access to the data access view. </summary>
        public DataTableAccessView AccessDataView
        {
            // The access view is created on first access. The save methods read rows through it,
            // and CopyFrom adds rows through it.
            get
            {
                if (accessDataView == null)
                {
                    accessDataView = new DataTableAccessView(this);
                }
                return accessDataView;
            }
        }

        /// <summary> Property exposing whether events should be fired or not.</summary>
        public bool IsEnabledEvents
        {
            // Only OnDataChanged reads this flag; the table handlers keep updating the
            // configuration view either way.
            get
            {
                return enableEvents;
            }
        }

        /// <summary> This is always false for TableDocuments </summary>
        public bool IsZStack
        {
            get
            {
                return false;
            }
        }

        /// <summary> This is always false for TableDocuments </summary>
        public bool IsTimeLapse
        {
            get
            {
                return false;
            }
        }

        /// <summary> This is always false for TableDocuments </summary>
        public bool IsMultiChannel
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the key for the DocumentManager.
        /// </summary>
        internal string Key
        {
            // The manager key is the ID as a string, so documents with equal IDs share a key.
            // CopyFrom replaces this document's ID with the source's.
            get
            {
                return ID.ToString();
            }
        }

        #endregion properties

        /// <summary>
        /// Adds the file type infos.
        /// </summary>
        public static void AddFileTypeInfos()
        {
            // Registers four extensions. czt and csv can be loaded and saved, zvt can only be
            // loaded and xml can only be saved. CanOpenCore also accepts txt, which is not
            // registered here.
            FileTypeInfoPool.AddInfo(
                new FileTypeInfo(
                    "czt",
                    "Zenlelio Data Table (ZEN)",
                    typeof(TableDocument),
                    FileTypeGroups.Data,
                    FileTypeUsage.LoadAndSave));

            FileTypeInfoPool.AddInfo(
                new FileTypeInfo(
                    "csv",
                    "Comma Separated File",
                    typeof(TableDocument),
                    FileTypeGroups.Data,
                    FileTypeUsage.LoadAndSave));

            FileTypeInfoPool.AddInfo(
                new FileTypeInfo(
                    "zvt",
                    "Zenlelio Data Table (4.x)",
                    typeof(TableDocument),
                    FileTypeGroups.Data,
                    FileTypeUsage.Load));


            FileTypeInfoPool.AddInfo(
                new FileTypeInfo(
                    "xml",
                    "Microsoft Excel XML Format",
                    typeof(TableDocument),
                    FileTypeGroups.Data,
                    FileTypeUsage.Save));
        }


        #region public methods

        /// <summary>
        /// GetData for binary serialization, called automatically when serializing.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes exactly the keys the serialization constructor reads: ColNames, ColTypes,
            // DataRows, ID and Units.
            ArrayList ColNames = new ArrayList();
            ArrayList ColTypes = new ArrayList();
            ArrayList RowArray = new ArrayList();

            foreach (DataColumn column in table.Columns)
            {
                ColNames.Add(column.ColumnName);
                // The full type name is stored so the reader can resolve it with Type.GetType.
                ColTypes.Add(column.DataType.FullName);
            }

            foreach (DataRow row in table.Rows)
            {
                // Each row is stored as its array of values in column order.
                RowArray.Add(row.ItemArray);
            }


            info.AddValue("ColNames", ColNames);
            info.AddValue("ColTypes", ColTypes);
            info.AddValue("DataRows", RowArray);
            info.AddValue("ID", ID);

            ArrayList Units = new ArrayList();
            // Units are collected by column index from the configuration view, which is created
            // here if nothing has used it yet.
            for (int i = 0; i < Columns.Count; i++)
            {               
                Units.Add(TableConfigView.Columns[i].ColumnUnit);
            }
            info.AddValue("Units", Units);
        }

        /// <summary>
        /// Invokes the NewRow method of the container DataTable.
        /// </summary>
        /// <returns></returns>
        public DataRow NewRow()
        {
            // The returned row has the table's schema but is not yet in the table; the caller must
            // add it.
            return table.NewRow();
        }

        /// <summary>
        /// Enables events.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <param name="prevEnable">if set to <c>true</c> [prev enable].</param>
        /// <returns></returns>
        public bool EnableEvents(bool enable, ref bool prevEnable)
        {
            // The old flag is handed back through prevEnable so the caller can restore it later.
            // The method always returns true and raises an EnableEvents property change even when
            // the value does not change.
            prevEnable = enableEvents;
            enableEvents = enable;
            OnPropertyChanged("EnableEvents");
            return true;
        }

        /// <summary>
        /// Append data to table.
        /// </summary>
        /// <param name="newTable">The new table.</param>
        /// <returns></returns>
        public bool AppendContent(TableDocument newTable)
        {
            // A null source returns false. Otherwise the current row count is passed as the
            // offset, so the source rows end up after the existing ones.
            if (newTable == null)
                return false;
            return CopyFrom(newTable, RowCount);
        }

        /// <summary>
        /// Copies the entire <see cref="TableDocument"/>.
        /// </summary>
        /// <returns>A <see cref="TableDocument"/> which is the copy of the original source.</returns>
        public TableDocument Copy()
        {
            // Copies into a new default-constructed document, which has no columns yet, so CopyTo
            // takes its first branch.
            var copy = new TableDocument();
            CopyTo(ref copy);
            return copy;
        }

        /// <summary>
        /// Copies the entire table to a new table.
        /// </summary>
        /// <param name="target">The target.</param>
        public void CopyTo(ref TableDocument target)
        {
            // A null target throws before any work is done.
            if (target == null)
                throw new ArgumentException("target is null");

            // A source without columns is refused with an ArgumentException.
            if (this.Columns.Count == 0)
                throw new ArgumentException("Can not copy empty table!");

            // A target without columns receives this table's column layout through InitColumns,
            // and then the units are copied index by index. A target that already has columns
            // keeps them and only loses its rows, so the rows added below must fit its layout by
            // position.
            if (target.ColumnCount == 0)
            {
                target.TableConfigView.InitColumns(table.Columns);
                for (int i = 0; i < this.tableConfigView.Columns.Count; i++)
                {
                    DataTableColumnView thisCol = this.tableConfigView.Columns[i];
                    DataTableColumnView otherCol = target.TableConfigView.Columns[i];
                    otherCol.ColumnUnit = thisCol.ColumnUnit;
                }
            }
            else
                target.Rows.Clear();
            
            for (int i = 0; i < RowCount; i++)
            {
                DataRow drSrc = Rows[i];
                // Rows.Add with an object array fills the target's columns by position, not by
                // name.
                target.Rows.Add(drSrc.ItemArray);
            }
            // Filter and sort are copied only when they are set; otherwise the target keeps its
            // own.
            if (!string.IsNullOrEmpty(AccessDataView.Filter)) target.AccessDataView.Filter = AccessDataView.Filter;
            if (!string.IsNullOrEmpty(AccessDataView.Sort)) target.AccessDataView.Sort = AccessDataView.Sort;
        }

        /// <summary>
        /// Copies the content from passed table with offset.
        /// </summary>
        /// <param name="dataTableSource">The data table source.</param>
        /// <param name="rowOffset"></param>
        /// <returns></returns>
        public bool CopyFrom(TableDocument dataTableSource, Int32 rowOffset)
        {
            // A null source or one without columns returns false and changes nothing.
            if ((dataTableSource == null) || (dataTableSource.Columns.Count == 0))
                return false;

            // A negative offset is clamped to 0.
            if (rowOffset < 0)
                rowOffset = 0;

            // targetNames maps each source column index to the name of the target column that
            // receives its values.
            var col_src = dataTableSource.TableConfigView.Columns;
            var col_this = this.TableConfigView.Columns;
            int col_this_count = ColumnCount;
            var targetNames = new string[dataTableSource.ColumnCount];
            
            //add missing Columns
            for (int i = 0; i < dataTableSource.ColumnCount; i++)
            {
                var colalreadyexists = false;
                // Only columns that existed before this call are searched, because col_this_count
                // is fixed beforehand. A column added for an earlier source column is therefore
                // never matched by a later one.
                for (int j = 0; j < col_this_count; j++)                
                {
                    var col1 = col_this[j];
                    var col2 = col_src[i];
                    if (col1.ColumnName == col2.ColumnName)
                    {
                        // A column counts as present only when both the name and the unit match,
                        // and null and empty units count as equal. A same-named column with a
                        // different unit is added under a new name.
                        if ((((col1.ColumnUnit == null) || (col1.ColumnUnit == string.Empty)) && ((col2.ColumnUnit == null) || (col2.ColumnUnit == string.Empty))) ||
                            col1.ColumnUnit == col2.ColumnUnit)
                        {
                            // The first existing column with a matching name and unit wins, and
                            // the search stops.
                            colalreadyexists = true;
                            targetNames[i] = col1.ColumnName;
                            break;
                        }
                    }
                }
                if (!colalreadyexists)
                {
                    var column = dataTableSource.Columns[i];
                    // The clone copies the source column's writable public properties, so the
                    // name, type and caption come across.
                    var newColumn = CloneColumn(column);
                    // A name that is already taken gets the current column count appended.
                    while (Columns.Contains(newColumn.ColumnName))
                        newColumn.ColumnName = newColumn.ColumnName + ColumnCount;
                    Columns.Add(newColumn);
                    // The unit is looked up by name in the source view and written to the new
                    // column's entry in this view. That entry is looked up right after
                    // Columns.Add, which raises the handler that updates the view.
                    var col_for_addcols = col_src[column.ColumnName];
                    var clone = col_this[newColumn.ColumnName];
                    clone.ColumnUnit = col_for_addcols.ColumnUnit;
                    // With three existing columns and a clashing name "Area", the new column
                    // becomes "Area3"; if that is also taken, it becomes "Area33", because
                    // ColumnCount does not change inside the loop.
                    targetNames[i] = newColumn.ColumnName;
                }
            }

            // This document takes over the source's ID, which changes Key.
            ID = dataTableSource.ID;
            Int32 rowCount = dataTableSource.RowCount;
            for (Int32 rowCounter = 0; rowCounter < rowCount; rowCounter++)
            {
                DataRow dataRow = dataTableSource.Rows[rowCounter];

                // Each source row becomes a new row created through the access view, and its
                // values are then assigned to the mapped target columns by name.
                DataRow newDataRow = AccessDataView.AddDataRow();
                for (Int32 colCounter = 0; colCounter < dataTableSource.ColumnCount; colCounter++)
                {
                    string columnName = dataTableSource.Columns[colCounter].ColumnName;
                    object val = dataRow[columnName];
                    // Values go to the target column found or added above, so source columns that
                    // were merged into an existing column fill that column.
                    newDataRow[targetNames[colCounter]] = val;
                }
            }
            // Returns true once every source row has been copied.
            return true;
        }

        /// <summary>
        /// Copies the content from passed table.
        /// </summary>
        /// <param name="dataTableSource">The data table source.</param>
        /// <returns></returns>
        public bool CopyFrom(TableDocument dataTableSource)
        {
            // Copies with offset 0; the rows are still appended as in AppendContent.
            return CopyFrom(dataTableSource, 0);
        }

        /// <summary>
        /// Gets the data view.
        /// </summary>
        /// <param name="newDataView">The new data view.</param>
        /// <returns></returns>
        public bool AttachDataView(ref DataView newDataView)
        {
            // A null view returns false and leaves it unbound.
            if (newDataView == null)
                return false;

            // The table takes the document name before binding, so the view reports the current
            // name.
            table.TableName = Name;

            // connect dataview with datatable
            newDataView.Table = table;
            return true;
        }

        /// <summary>
        /// Save the table as
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="remember">if set to <c>true</c> will not forget "SaveCopy" flag. This is useful, for instance, if 
        /// subsequent saving procedures shouldn't use saveAs, but should use Save again...</param>
        [Obsolete("To be removed!")]
        public void SaveAs(string fileName, bool remember)
        {
            // Please note: this is the only way to correctly propagate the passed remember to the Save() method.
            // Using an AbstractCommand with command parameters would not work
            // because command parameters do not support out/ref parameters (which are the pendent to
            // the method to-be-call's parameters)
            SaveCore(
                fileName,
                !remember);
        }

        /// <summary>
        /// Sets the name of the default for category.
        /// </summary>
        /// <param name="namingCategory">The naming category.</param>
        /// <param name="additionalToken">The additional token.</param>
        public void SetDefaultNameForCategory(string namingCategory, string additionalToken, string originalName)
        {
            // A known naming category builds the name from its indexed-name generator, using the
            // token and the original name.
            if (ApplicationInfo.Instance.IndexedNames.Contains(namingCategory))
            {
                Name = ApplicationInfo.Instance.IndexedNames[namingCategory].CreateNewName(
                    additionalToken, originalName);
            }
            else
            {
                // The fallback counter is static and shared by every TableDocument. The first
                // fallback name is "Untitled1", the next "Untitled2", and so on.
                untitledTableCount++;
                Name = "Untitled" + untitledTableCount.ToString();
            }
        }

        #endregion public methods

        #region overrides

        /// <summary>
        /// Determines whether the specified URI is openable.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        /// <returns></returns>
        protected override bool CanOpenCore(string uriString)
        {
            // Extensions are compared without case. csv, zvt, czt and txt are accepted; xml is
            // rejected here even though OpenCore can load it.
            string ext = Path.GetExtension(uriString);
            if (string.Compare(ext, ".csv", true) == 0)
                return true;
            if (string.Compare(ext, ".zvt", true) == 0)
                return true;
            if (string.Compare(ext, ".czt", true) == 0)
                return true;
            if (string.Compare(ext, ".txt", true) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Opens a table file.
        /// </summary>
        /// <param name="uriString">The URI string.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="loadOnDemand">if set to <c>true</c> [load on demand].</param>
        protected override void OpenCore(string uriString, bool readOnly, bool loadOnDemand)
        {
            // The file info is set first because _loadTXT and the table-name code in the loaders
            // read FileName and StorageItem instead of the parameter.
            SetFileInfo(new FileInfo(uriString));

            // The loader is chosen by extension, ignoring case. An unknown extension loads
            // nothing, and DataChanged is still raised.
            if (string.Compare(Path.GetExtension(uriString), ".csv", true) == 0)
                _loadCSV(uriString);
            else if (string.Compare(Path.GetExtension(uriString), ".zvt", true) == 0)
                _loadZVT(uriString);
            else if ((string.Compare(Path.GetExtension(uriString), ".czt", true) == 0) ||
                     (string.Compare(Path.GetExtension(uriString), ".xml", true) == 0))
                _loadXML(uriString);
            else if (string.Compare(Path.GetExtension(uriString), ".txt", true) == 0)
                _loadTXT();

            // This goes through OnDataChanged, so the notification is dropped while events are
            // disabled.
            RaiseDataChanged();
        }

        /// <summary>
        /// The core save operation, no checks done (for base class there are nothing to do).
        /// </summary>
        /// <param name="fileName">the new filename</param>
        /// <param name="saveCopy">if true, but a normal Save is called, there is no difference between save and save as...</param>
        /// <remarks>
        /// Saving a copy does not work on TableDocuments.
        /// This flag will be always ignored.
        /// </remarks>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // A file name without an extension gets ".csv", so "results" is saved as
            // "results.csv".
            string ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
            {
                ext = ".csv";
                fileName = fileName + ext;
            }
            // Extensions are compared without case. An unknown extension writes no data, but the
            // file info is still updated.
            bool saved = true;
            if (string.Equals(ext, ".csv", StringComparison.OrdinalIgnoreCase))
                saved = _saveCSV(fileName);
            if (string.Equals(ext, ".czt", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".xml", StringComparison.OrdinalIgnoreCase))
            {
                saved = _saveXML(fileName);
            }
            // A writer that reports failure turns into an IOException, and the file info stays on
            // the previous name.
            if (!saved)
                throw new IOException("The table could not be saved.");
            // The document takes the new file name only after a successful write.
            SetFileInfo(new FileInfo(fileName));

            // Notifies listeners after the file info has been updated.
            this.OnPropertyChanged("TableSaved");
        }

        /// <summary>
        /// Called during Closing.
        /// </summary>
        /// <param name="e">Information about the close operation.<para/>
        /// If Cancel is true, the close operation will be canceled.</param>
        protected override void OnClosing(DocumentCloseEventArgs e)
        {
            // Closing adds nothing to the base behaviour.
            base.OnClosing(e);
        }

        /// <summary>
        /// Returns the thumbnail.
        /// </summary>
        /// <returns></returns>
        protected override object GetThumbnailCore()
        {
            // The thumbnail is a fixed table icon, the same for every table document.
            var icon = new Zenlelio.Micro.Resources.Icons.OpenImagesTable();
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            icon.Width = 59;
            icon.Height = 40;

            // Create a StackPanel to contain the CheckBox and Icon
            StackPanel sp = new StackPanel();
            sp.Children.Add(icon);

            // The icon panel sits on a fixed 200 by 130 canvas, which sets the bitmap size.
            Canvas myCanvas = new Canvas();
            myCanvas.Width = 200;
            myCanvas.Height = 130;
            myCanvas.Children.Add(sp);
            // The canvas is arranged so that its actual size is available to size the bitmap
            // below.
            myCanvas.Arrange(new Rect(0, 0, 1, 1));

            // Rendered at 300 DPI in Pbgra32. Options_PropertyChanged clears Thumbnail when the
            // theme appearance changes.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)myCanvas.ActualWidth,
              (int)myCanvas.ActualHeight, 300, 300, PixelFormats.Pbgra32);
            bmp.Render(myCanvas);
            return bmp;
        }

        /// <summary>
        /// Raises the data changed event.
        /// </summary>
        /// <param name="e">The <see cref="Zenlelio.Micro.Document.DataChangedEventArgs"/> instance containing the event data.</param>
        /// <remarks>
        ///  We overwrite this because events can be 'disabled' (changes in datatable without events...)
        /// </remarks>
        protected override void OnDataChanged(DataChangedEventArgs e)
        {
            // Data-changed notifications pass to the base only while events are enabled.
            if (enableEvents)
            {
                base.OnDataChanged(e);
            }
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on the first call; later calls go straight to the base.
            if (!this.IsDisposed)
            {
                // The column handler is removed only when the column collection is present.
                if(this.table.Columns != null)
                {
                    table.Columns.CollectionChanged -= new CollectionChangeEventHandler(Columns_CollectionChanged);
                }
                // Removes the row and clear handlers added by the constructors.
                table.RowChanged -= new DataRowChangeEventHandler(Table_RowChangedDeleted);
                table.RowDeleted -= new DataRowChangeEventHandler(Table_RowChangedDeleted);
                table.TableCleared -= new DataTableClearEventHandler(Table_TableCleared);
                Options.Instance.PropertyChanged -= new PropertyChangedEventHandler(Options_PropertyChanged);
                // Removes the handler that keeps a clipped table marked as modified.
                this.PropertyChanged -= new PropertyChangedEventHandler(TableDocument_PropertyChanged);
            }

            // The base dispose runs on every call, whether or not the handlers were already
            // removed.
            base.Dispose(disposing);
        }

        #endregion overrides

        #region privates

        /// <summary>
        /// Builds a detached copy of a column through reflection. Each public property of the
        /// original is read and written to the new column's property of the same name when that
        /// property can be written. Table has no setter, so the clone belongs to no table until it
        /// is added.
        /// </summary>
        private static DataColumn CloneColumn(DataColumn original)
        {
            DataColumn one = new DataColumn();
            Type typeOne = original.GetType();
            Type typeTwo = one.GetType();
            PropertyInfo[] pi = typeOne.GetProperties();
            foreach (PropertyInfo info1 in pi)
            {
                // Every public property is read, including read-only ones, before writability is
                // checked.
                object val = info1.GetValue(original, null);
                PropertyInfo info2 = typeTwo.GetProperty(info1.Name);
                if ((info2 != null) && (info2.CanWrite))
                {
                    info2.SetValue(one, val, null);
                }
            }
            return one;
        }

        #region Loading

        private bool _loadZVT(string fileName)
        {
            // Rows and columns are cleared before the file is parsed, so a read failure leaves an
            // empty or partly filled table.
            table.Rows.Clear();
            table.Columns.Clear();

            OleCompoundFile cf = new OleCompoundFile();
            cf.Open(fileName, true);

            List<string> columnNames = new List<string>();
            List<Type> columnTypes = new List<Type>();
            List<Int32> columnPrecisions = new List<Int32>();
            // The row limit comes from options, with 65000 as the default.
            Int32 maxRow = Options.Instance.GetValue("MaxTableRowNumber", 65000);

            // Column descriptions are read from the RootFolder/I0 contents stream of the DataTable
            // storage, and the row values from the DataTable contents stream itself.
            using (OleStorage olest = cf.OpenChildStorage("DataTable"))
            {
                using (OleStream ole = olest.OpenChildStream("contents"))
                {
                    //=>14169
                    ole.ReadIntegerToken();
                    // These leading tokens are read only to move the stream forward; their values
                    // are not used.
                    ole.ReadStringToken();
                    ole.ReadObjectToken();
                    ole.ReadIntegerToken();
                    ole.ReadIntegerToken();
                    // When this name is empty, no column descriptions are read. The column lists
                    // stay empty, no columns are created, and every row value is read and skipped.
                    string rootLinkName = ole.ReadObjectToken().ToString();
                    //=>ABC!Root
                    if (!string.IsNullOrEmpty(rootLinkName))
                    {
                        using (OleStorage os = olest.OpenChildStorage("RootFolder"))
                        {
                            using (OleStorage os2 = os.OpenChildStorage("I0"))
                            {
                                using (OleStream ole2 = os2.OpenChildStream("contents"))
                                {
                                    // The column block is parsed only when both version tokens
                                    // match the expected pair; otherwise the column lists stay
                                    // empty.
                                    int IOb2_Ver = ole2.ReadIntegerToken();
                                    int IppOb2_Ver = ole2.ReadIntegerToken();
                                    if (IOb2_Ver == 4 &&
                                        IppOb2_Ver == 6) //14170
                                    {
                                        ole2.ReadStringToken();
                                        ole2.ReadStringToken();
                                        ole2.ReadStringToken();
                                        ole2.ReadObjectToken();
                                        // With this container version, the given number of
                                        // three-token entries is skipped before the column block.
                                        int Con_Ver = ole2.ReadIntegerToken();
                                        int ContainerOwnTypeManagerCount = ole2.ReadIntegerToken();
                                        //14171
                                        if (Con_Ver == 2)
                                        {
                                            for (int i = 0; i < ContainerOwnTypeManagerCount; i++)
                                            {
                                                ole2.ReadStringToken();
                                                ole2.ReadStringToken();
                                                ole2.ReadObjectToken();
                                            }
                                        }

                                        // The column descriptions are read only when this version
                                        // token matches.
                                        int Taq_Ver = ole2.ReadIntegerToken();

                                        //14190
                                        if (Taq_Ver == 4)
                                        {
                                            // Each column entry is a skipped string token, a
                                            // semicolon-separated tag string and a trailing object
                                            // token.
                                            int colNumber = ole2.ReadIntegerToken();
                                            for (int i = 0; i < colNumber; i++)
                                            {
                                                ole2.ReadStringToken();
                                                string tag = ole2.ReadStringToken();
                                                //Value;I;3;16;VT_I4;0;4
                                                //Time;D;6;0;VT_DATE;0;8;T2.9.2 - 01.08.08 - 12:15:16
                                                //FreeText001;S;1;50;VT_BSTR;0;2
                                                string[] parts = tag.Split(new char[] { ';' });
                                                // The column type defaults to string and changes
                                                // only when the tag has a fifth field that parses to
                                                // a known variant code.
                                                string colTypeName;
                                                Type colType = typeof(string); //default Type
                                                if (parts.Length > 4)
                                                {
                                                    // TryParse resets the value to 0 when the fifth
                                                    // field is not an integer. Code 0 falls to the
                                                    // default case, so the column stays string. Only
                                                    // numeric codes for VT_R4 or VT_R8 (giving double)
                                                    // and VT_I2 or VT_I4 (giving Int32) change the type.
                                                    var clrColType = (int)VarEnum.VT_BSTR;
                                                    Int32.TryParse(parts[4], out clrColType);
                                                    switch ((VarEnum)clrColType)
                                                    {
                                                        case VarEnum.VT_R4: //4-byte real number
                                                        case VarEnum.VT_R8: //8-byte real number
                                                            colType = typeof(double);
                                                            break;
                                                        case VarEnum.VT_I2: //2-byte signed integer variable.
                                                        case VarEnum.VT_I4: //4-byte signed integer variable.
                                                            colType = typeof(Int32);
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                                //Calc the precision of the value
                                                Int32 precision = 2;
                                                // The precision is taken from the eighth field and
                                                // defaults to 2; a failed parse sets it to 0.
                                                if (parts.Length > 7)
                                                {
                                                    Int32.TryParse(parts[7], out precision);
                                                }
                                                //Create the column
                                                if (parts.Length > 9)
                                                {
                                                    // The tenth field is the column name. Without it,
                                                    // columns are named by position, so the first
                                                    // becomes "F1".
                                                    colTypeName = parts[9];
                                                }
                                                else
                                                {
                                                    colTypeName = string.Format("F{0}", i + 1);
                                                }
                                                columnNames.Add(colTypeName);
                                                columnTypes.Add(colType);
                                                columnPrecisions.Add(precision);
                                                // Tag: Changed, Type 0, Order 1, Unknown (long) 0
                                                ole2.ReadObjectToken();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //14203
                    int Ta2_Ver = ole.ReadIntegerToken();
                    {
                        // The token read into Ta2_Ver is used as the row count, and the next token
                        // as the number of values stored per row.
                        int dimensionSize = ole.ReadIntegerToken();
                        {
                            var NamesOfsize1 = new string[dimensionSize];
                            for (int i = 0; i < dimensionSize; i++)
                            {
                                // Columns are created only for positions that have a description;
                                // any extra positions get no column.
                                if (i < columnNames.Count)
                                {
                                    NamesOfsize1[i] = columnNames[i];
                                    table.Columns.Add(NamesOfsize1[i], columnTypes[i]);
                                }
                            }
                            // The comparison is >=, so a file with exactly the limit also sets the
                            // clipped flag. A file with 70000 rows and a limit of 65000 reads
                            // 65000 rows and marks the document clipped and modified.
                            if (Ta2_Ver >= maxRow)
                            {
                                Ta2_Ver = maxRow;
                                isTableClipped = true;
                                this.IsModified = true;
                            }

                            // Each iteration builds one row from dimensionSize value tokens.
                            for (int j = 0; j < Ta2_Ver; j++)
                            {
                                try
                                {
                                    var currentRow = table.NewRow();
                                    for (int i = 0; i < dimensionSize; i++)
                                    {
                                        // Every value token is read, even for positions without a
                                        // column, so the stream stays aligned for the next row.
                                        object value = ole.ReadObjectToken();
                                        // Values without a column are read and skipped; a value that
                                        // does not convert is stored as DBNull.
                                        if (i < table.Columns.Count)
                                        {
                                            try
                                            {
                                                currentRow[i] = value;
                                            }
                                            catch
                                            {
                                                currentRow[i] = System.DBNull.Value;
                                            }
                                        }
                                    }
                                    // The row is added only after all its values have been read.
                                    table.Rows.Add(currentRow);
                                }
                                catch
                                {
                                    // The first value that fails to read ends the load.
                                    // The rows that were already added are kept, and no error is
                                    // reported.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Always returns true; rows lost to a read failure are not reported.
            return true;
        }

        private bool _loadTXT()
        {
            // The Opening event is raised before any option is read or the file is opened.
            OnOpening(new DocumentOpenEventArgs(StorageItem, false));
            FileStream fStream;
            try
            {
                //Get the Options of the import txt
                var opt = Options.Instance;
                //Read the separators
                bool IstabSep = opt.GetValue("IsTabSeparator", true);
                // All four separators default to on, and any enabled one splits a line. With all
                // four on, "a b;c" gives the fields "a", "b" and "c".
                bool IsSemiSep = opt.GetValue("IsSemiColonSeparator", true);
                bool IsSpaceSep = opt.GetValue("IsSpaceSeparator", true);
                bool IsCommaSep = opt.GetValue("IsCommaSeparator", true);
                // Same row-limit option and default as the other loaders.
                Int32 maxRow = opt.GetValue("MaxTableRowNumber", 65000);

                List<string> separators = new List<string>();
                if (IstabSep) separators.Add("\t");
                if (IsSemiSep) separators.Add(";");
                if (IsSpaceSep) separators.Add(" ");
                if (IsCommaSep) separators.Add(",");
                // String.Split needs an array, so the list is copied into one.
                string[] sep = new string[separators.Count];
                for (int i = 0; i < separators.Count; i++)
                {
                    sep[i] = separators[i];
                }
                // StartImportRow counts file lines from 1. The lines before it are skipped, and
                // the line at that position is the header, so a value of 3 skips two lines and
                // reads the third as the header.
                int StartImportRow = opt.GetValue("StartImportRow", 1);
                FileInfo fInfo = new FileInfo(FileName);
                // Read-only files are opened for reading only; other files are opened for read and
                // write even though the loader only reads.
                if (fInfo.IsReadOnly)
                {
                    fStream = File.Open(FileName, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    fStream = File.Open(FileName, FileMode.Open, FileAccess.ReadWrite);
                }
                // The text is decoded with Encoding.Default.
                using (StreamReader reader = new StreamReader(fStream, Encoding.Default))
                {
                    // The table is cleared only after the file has been opened, so a failed open
                    // leaves the previous content in place.
                    table.Rows.Clear();
                    table.Columns.Clear();
                    Int32 counter = 1;
                    while (counter < StartImportRow)
                    {
                        reader.ReadLine();
                        counter++;
                    }
                    while (!reader.EndOfStream)
                    {
                        string buffer = reader.ReadLine();
                        // Only the line at StartImportRow is treated as the header; every later
                        // line is data.
                        if (counter == StartImportRow)
                        {
                            // StringSplitOptions.None keeps empty fields, so "a,,b" gives three
                            // headers with an empty one in the middle.
                            string[] headers = buffer.Split(sep, StringSplitOptions.None);
                            Int32 n = 1;
                            foreach (string header in headers)
                            {
                                // An empty header becomes "C" plus its position counted from 1, so
                                // the empty middle field of "a,,b" becomes "C2".
                                if (string.IsNullOrEmpty(header))
                                {
                                    var dc = table.Columns.Add("C" + n.ToString());
                                    dc.Caption = dc.ColumnName;
                                    n++;
                                }
                                else
                                {
                                    // Spaces are removed for the column name while the caption
                                    // keeps the original text.
                                    string colname = header.Replace(" ", string.Empty);
                                    // A repeated name gets its position appended, so a second
                                    // "Time" in the third field becomes "Time3".
                                    if (table.Columns.Contains(colname)) colname = colname + n.ToString();
                                    var dc = table.Columns.Add(colname);
                                    dc.Caption = header;
                                    n++;
                                }
                            }
                        }
                        else
                        {
                            // Every column here is an untyped string column, so the cells are
                            // stored as text.
                            Int32 iColcounter = table.Columns.Count;
                            Int32 iD = 0;
                            DataRow row = table.NewRow();
                            string[] RowCells = buffer.Split(sep, StringSplitOptions.None);
                            //do not process the row if there are more cells than there are header
                            if (RowCells.Length > iColcounter) continue;
                            foreach (string RowCell in RowCells)
                            {
                                // The cells fill columns by position. A short line leaves the
                                // remaining columns at their defaults.
                                row[iD++] = RowCell;
                            }
                            // The check runs before the add, so the table never holds more than
                            // maxRow rows, and the line that reaches the limit is dropped.
                            if (table.Rows.Count >= maxRow)
                            {
                                this.isTableClipped = true;
                                IsModified = true;
                                break;
                            }
                            // Adds the filled row once the limit check has passed.
                            table.Rows.Add(row);
                        }
                        counter++;
                    }
                }
                // The table is named after the file without its extension, taken from FileName.
                table.TableName = System.IO.Path.GetFileNameWithoutExtension(FileName);
            }
            catch (Exception e)
            {
                // Errors are shown to the user and passed on to the caller, and the Opened event is
                // not raised.
                System.Windows.MessageBox.Show(e.Message);
                throw;
            }

            OnOpened(new DocumentOpenEventArgs(StorageItem, false));
            return true;
        }

        private bool _loadCSV(string fileName)
        {
            // Raises Opening with the resolved URI before the file is opened.
            OnOpening(new DocumentOpenEventArgs(ResolveUri(fileName), false));

            bool res = false;
            try
            {
                // The file is opened for reading only.
                FileStream fStream = System.IO.File.Open(fileName, System.IO.FileMode.Open, FileAccess.Read);
                using (System.IO.StreamReader reader = new System.IO.StreamReader(fStream, System.Text.Encoding.Default))
                {
                    // The reader is disposed after parsing, which closes the file stream.
                    res = _loadCSV1(reader);
                }
            }
            catch (Exception)
            {
                // The exception is passed on unchanged, so Opened is not raised when loading
                // fails.
                throw;
            }

            // Opened is raised only after a successful parse.
            OnOpened(new DocumentOpenEventArgs(ResolveUri(fileName), false));
            return res;
        }

        private bool _loadCSV1(System.IO.StreamReader reader)
        {
            //This help string is needed to display an enhanced error that csv contains a newly unsupported format.
            //Because this happens also by lightly formated txt files (wrong entry in options), this must also be shown.
            string hlp = "";
            // hlp holds the line being parsed and is appended to this localized message when
            // parsing fails.
            string hlpError = Localizer.Instance.GetString("TableDocument_IllegalCSVFormat", "Illegal CSV format. The following line can not be parsed:");
            // Any exception inside this block, including the FileFormatException for the unit row,
            // is replaced by a FileFormatException that quotes the last line read.
            try
            {
                //Import-Parameter:
                //Is Regional settings enabled?
                var opts = Options.Instance;
                //The ',' or '.' sign
                string NdSep = ".";
                //Read the seperators
                string[] sep = new string[1];
                //First import row
                int StartImportRow = 1;
                //row seperator, can be semicolon or comma
                char rowSep = ';';
                //Max rows to show (max 65000)
                Int32 maxRow = 100;
                //Get the region setting
                bool regionalInfo = opts.GetValue("IsUsingRegionSettings", true);
                //Value to check if we are in a european csv table
                bool IsEuropeanTable = opts.GetValue("IsUsingAutomaticFormatDetection", true);

                // Separators are taken from options only when both regional settings and automatic
                // detection are off. Otherwise the current culture gives the decimal separator and
                // a single column separator, and automatic detection may override that separator
                // per line.
                if (!regionalInfo && !IsEuropeanTable)
                {
                    // In option mode the decimal separator comes from options, with "." as the
                    // default.
                    NdSep = opts.GetValue("DecimalSeparator", ".");
                    bool IstabSep = opts.GetValue("IsTabSeparator", true);
                    bool IsSemiSep = opts.GetValue("IsSemiColonSeparator", true);
                    bool IsSpaceSep = opts.GetValue("IsSpaceSeparator", true);
                    bool IsCommaSep = opts.GetValue("IsCommaSeparator", true);
                    // Both branches read the row limit from options, so the initial value of 100
                    // is always overwritten.
                    maxRow = Options.Instance.GetValue("MaxTableRowNumber", 65000);

                    var separators = new List<string>();
                    if (IstabSep) separators.Add("\t");
                    if (IsSemiSep) separators.Add(";");
                    if (IsSpaceSep) separators.Add(" ");
                    if (IsCommaSep) separators.Add(",");
                    sep = new string[separators.Count];
                    for (int o = 0; o < separators.Count; o++)
                    {
                        sep[o] = separators[o];
                    }
                }
                else
                {
                    /***** Regional Settings: *********/
                    var ci = CultureInfo.CurrentCulture;
                    maxRow = Options.Instance.GetValue("MaxTableRowNumber", 65000);
                    // The culture's decimal separator, later used when numeric cells are
                    // normalized.
                    NdSep = ci.NumberFormat.NumberDecimalSeparator; //Komma or Point
                    // Only the first character of the culture's list separator is used to split
                    // lines.
                    rowSep = ci.TextInfo.ListSeparator.ToCharArray()[0];//Just the first one  
                }

                // Here StartImportRow counts data lines after the header and unit lines, not file
                // lines as in _loadTXT.
                StartImportRow = opts.GetValue("StartImportRow", 1);

                // The table is cleared just before parsing begins.
                table.Rows.Clear();
                table.Columns.Clear();

                Int32 counter = 1; //File row counter
                Int32 rowCounter = 1;  //Table row counter
                string buffer = "";  //Buffer to read one line (should be same with hlp, but need not to be)
                while (!reader.EndOfStream)
                {
                    //Read the next csv line
                    buffer = reader.ReadLine();
                    // hlp follows every line read, so an error message quotes the line that
                    // failed.
                    hlp = buffer;

                    //First line is column titles
                    if (counter == 1)
                    {
                        //Check if the separator character in a csv can be semicolon or comma => if yes, search csv table for semicolons
                        if (IsEuropeanTable)
                        {
                            // Automatic detection prefers a semicolon: any semicolon in the line
                            // selects ';', otherwise a comma selects ','. With neither, the
                            // separator stays unchanged, so "a;b,c" is split on ';'.
                            int dummy;
                            dummy = buffer.IndexOf(";");
                            if (dummy != -1)
                            {
                                rowSep = ';';
                            }
                            else
                            {
                                dummy = buffer.IndexOf(",");
                                if (dummy != -1)
                                {
                                    rowSep = ',';
                                }
                            }
                        }

                        string[] headers = new string[1];

                        //Check if we should parse by regional setting or not.
                        //We should not if the csv is European formated (seperator != ".") and not regionally correctly settet (Value not ',' or '.')
                        if (!regionalInfo && !IsEuropeanTable)
                        {
                            // Option mode splits on every enabled separator string; the other
                            // modes split on the single separator character.
                            headers = buffer.Split(sep, StringSplitOptions.None);
                        }
                        else
                        {
                            headers = buffer.Split(rowSep);
                        }


                        Int32 colCounter = 1;
                        bool FoundSep = false;
                        foreach (string header in headers)
                        {
                            //Now yield the table headers
                            int begin;
                            // "::" separates a column name from its caption and "!!" separates the
                            // caption from a type code, matching the header that _saveCSV1 writes;
                            // "Area::Area px!!R" gives "Area", "Area px" and "R".
                            string[] sep2 = new[] { "::", "!!" };
                            char[] sep3 = new[] { ' ', ',', '.' };

                            //Check for the first row with a datatype in it; if there we the 2nd :: or !! seperator
                            //occurs, stop the column creation, create new columns again (see, else)
                            string[] parts = header.Split(sep2, StringSplitOptions.RemoveEmptyEntries);
                            // The first field without these markers sets FoundSep, and from then
                            // on every field becomes a generic column numbered from C1. The fields
                            // "Area::A!!R", "x" and "Len::L!!R" give the columns Area, C1 and C2.
                            if (parts.Length <= 1 || FoundSep)
                            {
                                if (!FoundSep) FoundSep = true;
                                var column = table.Columns.Add("C" + colCounter++);
                                column.Caption = column.ColumnName;
                            }
                            else
                            {

                                //Never delete the trailing char when return to the previous version!!!
                                string[] num_tex_col = parts[0].Split(sep3);
                                // The column name is the first part with spaces, commas and dots
                                // removed, so "Mean Int." becomes "MeanInt".
                                string colname = string.Empty;
                                for (long i = 0; i < num_tex_col.Length; i++)
                                {
                                    colname = colname + num_tex_col[i];
                                }
                                //No double column titles!
                                if (table.Columns.Contains(colname))
                                {
                                    // A name that is already taken gets the current column count
                                    // appended, so a second "Area" with one column present becomes
                                    // "Area1".
                                    begin = table.Columns.Count;
                                    colname = colname + begin.ToString();
                                }

                                //Get the datatype:
                                //Zenlelio Micro CSV New Format
                                if (parts.Length > 2)
                                {
                                    //Values are the datatype, which are rectangle (for R), integer (for I), time (for D)
                                    if (parts[2].Equals("R"))
                                    {
                                        var column = table.Columns.Add(colname, typeof(double));
                                        column.Caption = parts[1];
                                    }
                                    else if (parts[2].Equals("I"))
                                    {
                                        var column = table.Columns.Add(colname, typeof(Int32));
                                        column.Caption = parts[1];
                                    }
                                    else if (parts[2].Equals("D"))
                                    {
                                        if (parts[1].ToLower().Contains("relativ"))
                                        {
                                            var column = table.Columns.Add(colname);
                                            column.Caption = parts[1];
                                        }
                                        else
                                        {
                                            var column = table.Columns.Add(colname, typeof(DateTime));
                                            column.Caption = parts[1];
                                        }
                                    }
                                    else
                                    {
                                        var column = table.Columns.Add(colname);
                                        column.Caption = parts[1];
                                    }
                                }
                                else
                                {
                                    // A field with a caption but no type code becomes a string
                                    // column.
                                    var column = table.Columns.Add(colname);
                                    column.Caption = parts[1];
                                }
                            }
                        }
                        //If no new format was found, the first line is added as a data row
                        if (FoundSep)
                        {
                            // When FoundSep is set, the header line itself becomes the first data
                            // row. counter is also moved on an extra step, so the next line skips
                            // the unit-row branch and is read as data.
                            DataRow row = table.NewRow();
                            int n = 0;
                            foreach (string RowCell in headers)
                            {
                                row[n++] = RowCell;
                            }
                            table.Rows.Add(row);
                            counter++;
                        }
                    }
                    //For the second row: decide if the unit row exists.
                    else if (counter == 2)
                    {
                        //Check if the separator character in a csv can be semicolon or comma => if yes, search csv table for semicolons
                        if (IsEuropeanTable)
                        {
                            // Separator detection runs again on the second line, so it can change
                            // the separator used for the rest of the file.
                            Int32 dummy = buffer.IndexOf(";");
                            if (dummy != -1)
                            {
                                rowSep = ';';
                            }
                            else
                            {
                                dummy = buffer.IndexOf(",");
                                if (dummy != -1)
                                {
                                    rowSep = ',';
                                }
                            }
                        }

                        string[] RowCells = new string[1];

                        //Check if we should parse by regional setting or not.
                        //We should not if the csv is European formated (seperator != ".") and not regionally correctly settet (Value not ',' or '.')

                        if (!regionalInfo && !IsEuropeanTable)
                        {
                            RowCells = buffer.Split(sep, StringSplitOptions.None);
                        }
                        else
                        {
                            RowCells = buffer.Split(rowSep);
                        }

                        Int32 iD = 0;
                        foreach (string RowCell in RowCells)
                        {
                            Int32 iColcounter = iD;

                            // Unit cells beyond the number of columns stop the loop; with three
                            // columns and five unit cells, only the first three are used.
                            if (iColcounter++ >= this.TableConfigView.Columns.Count) break;
                            try
                            {
                                DataTableColumnView column = this.TableConfigView.Columns[iD++];
                                if (!string.IsNullOrEmpty(RowCell))
                                {
                                    // Quotes are trimmed from the unit, and an empty cell leaves
                                    // the column's unit unchanged.
                                    column.ColumnUnit = RowCell.Trim(new char[] { '"' });
                                }
                            }
                            catch
                            {
                                // A failure while setting a unit becomes a format error quoting
                                // the line.
                                throw new FileFormatException(hlpError + hlp);
                            }
                        }
                    }
                    //The rows of the table contents
                    else
                    {
                        // rowCounter counts data lines from 1, so StartImportRow 3 drops the first
                        // two data lines and keeps the rest.
                        if (rowCounter >= StartImportRow)
                        {
                            Int32 iColcounter = 0;
                            DataRow row = table.NewRow();

                            string[] RowCells = new string[1];

                            //Check if we should parse by regional setting or not.
                            //We should not if the csv is European formated (seperator != ".") and not regionally correctly settet (Value not ',' or '.')
                            if (!regionalInfo && !IsEuropeanTable)
                            {
                                RowCells = buffer.Split(sep, StringSplitOptions.None);
                            }
                            else
                            {
                                RowCells = buffer.Split(rowSep);
                            }

                            // Quoted text that was split at separators is joined back together. A
                            // cell that starts with a quote but does not end with one collects the
                            // following cells until one ends with a quote, joining them with
                            // commas whatever the real separator was. With ';' as separator, "a;b"
                            // in quotes splits into two cells and is rebuilt as "a,b" in quotes.
                            List<string> RowCellsFixed = new List<string>();
                            bool isExistentStarting = false;
                            string tempString = string.Empty;
                            foreach (string RowCell in RowCells)
                            {
                                if (isExistentStarting)
                                {
                                    tempString = tempString + "," + RowCell;
                                    if (RowCell.EndsWith("\""))//End of a multiple word strings
                                    {
                                        RowCellsFixed.Add(tempString);
                                        isExistentStarting = false;
                                        tempString = string.Empty;
                                    }
                                }
                                else
                                {
                                    if (RowCell.StartsWith("\""))//Beginning of a multiple word strings
                                    {
                                        // A lone quote character has length 1, so it starts a
                                        // collection instead of counting as a complete quoted
                                        // word.
                                        if (RowCell.EndsWith("\"") && RowCell.Length > 1) //if one word string "text"
                                            RowCellsFixed.Add(RowCell);
                                        else// if multiple word string "text text
                                        {
                                            isExistentStarting = true;
                                            tempString = tempString + RowCell;
                                        }
                                    }
                                    else
                                        RowCellsFixed.Add(RowCell); //No string like text
                                }
                            }
                            // An unterminated quote still adds the text collected so far as one
                            // cell.
                            if (isExistentStarting) //Last element of the loop
                            {
                                RowCellsFixed.Add(tempString);
                            }

                            //for every cell in the table
                            if (RowCellsFixed.Count > table.Columns.Count)
                                continue;
                            // Lines with more cells than columns were skipped above; shorter lines
                            // leave the remaining columns at their defaults.
                            foreach (string RowCell in RowCellsFixed)
                            {
                                // Quotes are trimmed before any type conversion.
                                string cell = RowCell.Trim(new char[] { '"' });
                                object pfRowCell = 0;
                                //Find the right column type
                                Type colType = table.Columns[iColcounter].DataType;
                                //How to parse the different datatypes
                                if (colType == typeof(double) || colType == typeof(float))
                                {
                                    //Hard work to get everything as double
                                    if (IsEuropeanTable)
                                    {
                                        // With automatic detection on, decimal commas or dots are
                                        // swapped for the culture's separator, so "3,5" becomes
                                        // "3.5" when the culture uses a dot.
                                        Int32 dummy = -1;
                                        if (NdSep == ".")
                                        {
                                            dummy = RowCell.IndexOf(",");
                                            if (dummy != -1)
                                            {
                                                cell = RowCell.Replace(",", NdSep);
                                            }
                                        }
                                        else
                                        {
                                            dummy = RowCell.IndexOf(".");
                                            if (dummy != -1)
                                            {
                                                cell = RowCell.Replace(".", NdSep);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        // An empty cell becomes DBNull; any conversion error also
                                        // becomes DBNull.
                                        if (cell != string.Empty && cell.Length > 0)
                                            pfRowCell = ObjectToConverters.ObjectToDouble(cell, 0.0, true);
                                        else
                                            pfRowCell = System.DBNull.Value;

                                    }
                                    catch
                                    {
                                        pfRowCell = System.DBNull.Value;
                                    }
                                }
                                else if (colType == typeof(Int32))
                                {
                                    try
                                    {
                                        // An integer cell that fails to convert becomes DBNull.
                                        pfRowCell = ObjectToConverters.ObjectToInt32(cell, 0);
                                    }
                                    catch
                                    {
                                        pfRowCell = System.DBNull.Value;
                                    }
                                }
                                else if (colType == typeof(System.DateTime))
                                {
                                    try
                                    {
                                        // Dates are tried three ways: the heuristic parser, then
                                        // Convert.ToDateTime with the current culture, then the
                                        // text as an OLE Automation date number. A heuristic
                                        // result equal to default(DateTime) counts as a failure.
                                        DateTime defaultDate = default(DateTime);
                                        DateTime convDate = PropertyConverter.GetDateTimeFromStringByHeuristik(cell, defaultDate);
                                        if (convDate != defaultDate)
                                            pfRowCell = convDate;
                                        else
                                        {
                                            try
                                            {
                                                pfRowCell = Convert.ToDateTime(cell);
                                            }
                                            catch
                                            {
                                                // maybe the datetime was saved as number
                                                try
                                                {
                                                    double oaDate = Convert.ToDouble(cell);
                                                    // The number is clamped to the range DateTime can
                                                    // represent before FromOADate is called.
                                                    oaDate = Math.Max(oaDate, DateTime.MinValue.ToOADate());
                                                    oaDate = Math.Min(oaDate, DateTime.MaxValue.ToOADate());
                                                    DateTime newDateTime = DateTime.FromOADate(oaDate);
                                                    pfRowCell = newDateTime;
                                                }
                                                catch
                                                {
                                                    pfRowCell = System.DBNull.Value;                                                
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        pfRowCell = System.DBNull.Value;
                                    }
                                }
                                else if (colType == typeof(string))
                                {
                                    try
                                    {
                                        // String cells are stored without their surrounding
                                        // quotes.
                                        pfRowCell = cell.Trim(new char[] { '"' });
                                    }
                                    catch
                                    {
                                        pfRowCell = string.Empty;
                                    }
                                }
                                // Cells fill the columns left to right, starting from the first.
                                row[iColcounter++] = pfRowCell;
                            }
                            // The limit works as in _loadTXT: the table holds at most maxRow rows,
                            // and the row that reaches the limit is dropped.
                            if (table.Rows.Count >= maxRow)
                            {
                                this.isTableClipped = true;
                                IsModified = true;
                                break;
                            }
                            table.Rows.Add(row);
                        }
                        // rowCounter also counts data lines dropped by StartImportRow.
                        rowCounter++;
                    }
                    // counter advances for every line read, including the header and unit lines.
                    counter++;
                }
                // The table name comes from the document's FileName, which OpenCore set before
                // calling the loader.
                table.TableName = System.IO.Path.GetFileNameWithoutExtension(FileName);

            }
            catch
            {
                //Say that we have a problem with the csv import
                throw new System.IO.FileFormatException(hlpError + hlp);
            }
            // Reached only when parsing finished without an exception.
            return true;
        }

        private bool _loadXML(string fileName)
        {
            bool loaded = false;
            try
            {
                // LoadXML returns false for malformed XML after it has shown its own message.
                loaded = LoadXML(fileName);
            }
            catch (Exception e)
            {
                // Other exceptions are shown to the user and passed on unchanged.
                System.Windows.MessageBox.Show(e.Message);
                throw;
            }
            // A false result becomes a FileFormatException.
            if (!loaded)
                throw new FileFormatException("Unknown XML format");
            return true;
        }
        
        #endregion Loading

        #region Saving

        private bool _saveCSV(string fileName)
        {
            try
            {
                bool retval = false;
                FileStream fStream;
                // FileMode.Create replaces an existing file, so a failed write can leave a
                // truncated file.
                fStream = System.IO.File.Open(fileName, FileMode.Create);
                // The text is written as UTF-8 through Encoding.UTF8, which adds a byte-order
                // mark.
                using (StreamWriter writer = new StreamWriter(fStream, Encoding.UTF8))
                {
                    retval = _saveCSV1(writer);
                }
                fStream.Close();
                return retval;
            }
            catch
            {
                // Any exception gives false, which SaveCore turns into an IOException.
                return false;
            }
        }

        private bool _saveCSV1(StreamWriter writer)
        {
            try
            {
                var dtConfigView = TableConfigView;
                // The separator and number formats follow the current culture.
                CultureInfo ci = CultureInfo.CurrentCulture;

                string colSep = ci.TextInfo.ListSeparator; //Komma or Point
                // When the list separator equals the decimal separator, ";" is used so numbers do
                // not split; a culture using "," for both writes ";".
                if (colSep.Equals(ci.NumberFormat.NumberDecimalSeparator))
                {
                    colSep = ";";
                }

                string EntireLineString = string.Empty;
                // hasCell puts a separator before every written cell except the first on each
                // line.
                bool hasCell = false;
                //Write the column titles
                for (int i = 0; i < dtConfigView.Columns.Count; i++)
                {
                    // Only columns set to Hidden are left out, in all three sections; Collapsed
                    // columns are still written.
                    if (dtConfigView.Columns[i].Visible != System.Windows.Visibility.Hidden)
                    {
                        string dataTypeString;
                        DataTableColumnView currentColumn = dtConfigView.Columns[i];
                        // Int32, double and DateTime columns get the codes I, R and D; other types
                        // get no code.
                        if (currentColumn.DataType.Equals(typeof(Int32)))
                        {
                            dataTypeString = "!!I";
                        }
                        else if (currentColumn.DataType.Equals(typeof(double)))
                        {
                            dataTypeString = "!!R";
                        }
                        else if (currentColumn.DataType.Equals(typeof(DateTime)))
                        {
                            dataTypeString = "!!D";
                        }
                        else
                        {
                            dataTypeString = string.Empty;
                        }
                        // A double column Area with caption "Area px" gives "Area::Area px!!R",
                        // which the CSV loader splits back into name, caption and type.
                        string TextTitleString = currentColumn.ColumnName + "::" + currentColumn.ColumnCaption + dataTypeString;

                        //Datatype of the column
                        if (hasCell)
                        {
                            EntireLineString = EntireLineString + colSep;
                        }
                        hasCell = true;
                        EntireLineString = EntireLineString + TextTitleString;
                    }
                }
                writer.WriteLine(EntireLineString);

                //Write the column unit
                EntireLineString = string.Empty;
                hasCell = false;
                for (int i = 0; i < dtConfigView.Columns.Count; i++)
                {
                    if (dtConfigView.Columns[i].Visible != System.Windows.Visibility.Hidden)
                    {
                        if (hasCell)
                        {
                            EntireLineString = EntireLineString + colSep;
                        }
                        hasCell = true;
                        // A unit is written in quotes, and an empty unit writes an empty field.
                        if (!string.IsNullOrEmpty(dtConfigView.Columns[i].ColumnUnit))
                            EntireLineString = EntireLineString + "\"" + dtConfigView.Columns[i].ColumnUnit + "\"";
                        else
                            EntireLineString += string.Empty;
                    }
                }
                writer.WriteLine(EntireLineString);

                //Write entire Rows
                for (int j = 0; j < AccessDataView.RowCount; j++)
                {
                    // Each row builds a fresh line over the same set of columns as the header.
                    EntireLineString = string.Empty;
                    hasCell = false;
                    for (int i = 0; i < dtConfigView.Columns.Count; i++)
                    {
                        if (dtConfigView.Columns[i].Visible != System.Windows.Visibility.Hidden)
                        {
                            // The value's index in the access view is looked up by column name for
                            // every cell.
                            int colIndex = accessDataView.GetColumnKeys().IndexOf(dtConfigView.Columns[i].ColumnName);
                            if (hasCell)
                            {
                                EntireLineString = EntireLineString + colSep;
                            }
                            hasCell = true;
                            object val = AccessDataView.GetValue(j, colIndex);
                            string TextRowString;
                            // DBNull is written as a single space.
                            if (val.GetType().Equals(typeof(DBNull)))
                            {
                                TextRowString = " ";
                            }
                            else if (dtConfigView.Columns[i].Column.DataType == typeof(double))
                            {
                                // Doubles use 14 significant digits in the current culture, so
                                // 3.14159265358979 is written as 3.1415926535898.
                                TextRowString = ((double)val).ToString("G14", CultureInfo.CurrentCulture);
                            }
                            else if (dtConfigView.Columns[i].Column.DataType == typeof(DateTime))
                            {
                                // Dates use the round-trip string format produced by
                                // PropertyConverter.
                                TextRowString = PropertyConverter.GetRoundTripFormatStringFromDateTime((DateTime)val);
                            }
                            else if (dtConfigView.Columns[i].Column.DataType == typeof(string))
                            {
                                // Strings are wrapped in double quotes, which the CSV loader trims
                                // away.
                                TextRowString = "\"" + AccessDataView.GetValue(j, colIndex).ToString() + "\"";
                            }
                            else
                            {
                                // Any other type is written through ToString.
                                TextRowString = AccessDataView.GetValue(j, colIndex).ToString();
                            }
                            EntireLineString = EntireLineString + TextRowString;
                        }
                    }
                    writer.WriteLine(EntireLineString);
                }
            }
            catch
            {
                // An exception gives false, and the lines written before it stay in the file.
                return false;
            }
            return true;
        }

        private bool _saveXML(string fileName)
        {
            try
            {
                // Any exception from SaveXML is turned into false.
                SaveXML(fileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool SaveXML(string uristring)
        {
            string spreadSheetProgId = "Excel.Sheet";

            // The workbook has one worksheet whose table holds a header row, a unit row and then
            // one row per access-view row, with hidden columns left out.
            XmlDocument doc = new XmlDocument();

            // Write down the XMLDeclaration
            XmlNode xmldecl = doc.CreateXmlDeclaration("1.0", string.Empty, null);
            doc.AppendChild(xmldecl);

            // Write down the processing instruction
            XmlNode pi = doc.CreateProcessingInstruction("mso-application", string.Format("progid=\"{0}\"", spreadSheetProgId));
            // The processing instruction names the spreadsheet program id so the file is
            // associated with it.
            doc.AppendChild(pi);

            // Write Workbook Root element
            XmlNode nodeWB = doc.CreateElement("Workbook");
            doc.AppendChild(nodeWB);
            XmlAttribute attr;
            // The default namespace and the o, x and ss prefixes are declared as plain attributes
            // on the root element.
            attr = nodeWB.OwnerDocument.CreateAttribute("xmlns");
            attr.Value = "urn:schemas-microsoft-com:office:spreadsheet";
            nodeWB.Attributes.Append(attr);
            attr = nodeWB.OwnerDocument.CreateAttribute("xmlns:o");
            attr.Value = "urn:schemas-microsoft-com:office:office";
            nodeWB.Attributes.Append(attr);
            attr = nodeWB.OwnerDocument.CreateAttribute("xmlns:x");
            attr.Value = "urn:schemas-microsoft-com:office:excel";
            nodeWB.Attributes.Append(attr);
            attr = nodeWB.OwnerDocument.CreateAttribute("xmlns:ss");
            attr.Value = "urn:schemas-microsoft-com:office:spreadsheet";
            nodeWB.Attributes.Append(attr);

            // Write Workbook Child
            XmlNode nodeDocPro = nodeWB.OwnerDocument.CreateElement("DocumentProperties");
            nodeWB.AppendChild(nodeDocPro);
            XmlAttribute attrDocPro;
            attrDocPro = nodeDocPro.OwnerDocument.CreateAttribute("xmlns");
            attrDocPro.Value = "urn:schemas-microsoft-com:office:office";
            nodeDocPro.Attributes.Append(attrDocPro);
            XmlNode nodeLastAuthor = nodeDocPro.OwnerDocument.CreateElement("LastAuthor");
            // The current Windows user name and today's date are recorded in the document
            // properties.
            nodeLastAuthor.InnerText = Environment.UserName;
            nodeDocPro.AppendChild(nodeLastAuthor);
            XmlNode nodeCreated = nodeDocPro.OwnerDocument.CreateElement("Created");
            nodeCreated.InnerText = DateTime.Now.Date.ToString();
            nodeDocPro.AppendChild(nodeCreated);

            // Write Workbook Child Folder
            XmlNode nodeFolder = nodeWB.OwnerDocument.CreateElement("Worksheet");
            nodeWB.AppendChild(nodeFolder);
            XmlAttribute attrWS;
            attrWS = nodeFolder.OwnerDocument.CreateAttribute("ss", "Name", "urn:schemas-microsoft-com:office:spreadsheet");
            // The table is renamed to the full save path, and the sheet is named after that path's
            // file name without its extension, so a path ending in run1.xml gives the sheet
            // "run1".
            DefaultView.Table.TableName = uristring;
            attrWS.Value = System.IO.Path.GetFileNameWithoutExtension(DefaultView.Table.TableName);
            nodeFolder.Attributes.Append(attrWS);

            // Write Folder Child
            XmlNode nodenodeFolderChild = nodeFolder.OwnerDocument.CreateElement("Table");
            XmlAttribute attrnodeFolderChildCount = nodenodeFolderChild.OwnerDocument.CreateAttribute("ss", "ExpandedColumnCount", "urn:schemas-microsoft-com:office:spreadsheet");
            // The column count includes every table column, hidden ones too.
            attrnodeFolderChildCount.Value = ColumnCount.ToString();
            nodenodeFolderChild.Attributes.Append(attrnodeFolderChildCount);
            nodeFolder.AppendChild(nodenodeFolderChild);
            // RowCount (hlp + Unit + entire Rows)
            attrnodeFolderChildCount = nodenodeFolderChild.OwnerDocument.CreateAttribute("ss", "ExpandedRowCount", "urn:schemas-microsoft-com:office:spreadsheet");
            // The row count is the table's row count plus two for the header and unit rows, so 10
            // rows give 12.
            attrnodeFolderChildCount.Value = (2 + RowCount).ToString();
            nodenodeFolderChild.Attributes.Append(attrnodeFolderChildCount);
            nodeFolder.AppendChild(nodenodeFolderChild);
            attrnodeFolderChildCount = nodenodeFolderChild.OwnerDocument.CreateAttribute("x", "FullColumns", "urn:schemas-microsoft-com:office:excel");
            attrnodeFolderChildCount.Value = "1";
            nodenodeFolderChild.Attributes.Append(attrnodeFolderChildCount);
            nodeFolder.AppendChild(nodenodeFolderChild);
            attrnodeFolderChildCount = nodenodeFolderChild.OwnerDocument.CreateAttribute("x", "FullRows", "urn:schemas-microsoft-com:office:excel");
            attrnodeFolderChildCount.Value = "1";
            nodenodeFolderChild.Attributes.Append(attrnodeFolderChildCount);
            nodeFolder.AppendChild(nodenodeFolderChild);
            attrnodeFolderChildCount = nodenodeFolderChild.OwnerDocument.CreateAttribute("ss", "DefaultRowHeight", "urn:schemas-microsoft-com:office:spreadsheet");
            attrnodeFolderChildCount.Value = "15";
            nodenodeFolderChild.Attributes.Append(attrnodeFolderChildCount);
            nodeFolder.AppendChild(nodenodeFolderChild);

            // Write Folder Child Child
            XmlNode nodeRow = nodenodeFolderChild.OwnerDocument.CreateElement("Row");
            nodenodeFolderChild.AppendChild(nodeRow);
            XmlNode nodeCell;
            // Header cells use the csv form "Name::Caption" plus "!!I" or "!!R"; DateTime and
            // other columns get no code, so LoadXML reads them back as strings.
            for (int i = 0; i < TableConfigView.Columns.Count; i++)
            {
                if (TableConfigView.Columns[i].Visible != System.Windows.Visibility.Hidden)
                {
                    nodeCell = nodeRow.OwnerDocument.CreateElement("Cell");
                    nodeRow.AppendChild(nodeCell);
                    XmlElement textHeaderXmlElem = nodeCell.OwnerDocument.CreateElement("Data");
                    XmlAttribute Inttype = textHeaderXmlElem.OwnerDocument.CreateAttribute("ss", "Type", "urn:schemas-microsoft-com:office:spreadsheet");
                    Inttype.Value = "String";
                    textHeaderXmlElem.Attributes.Append(Inttype);

                    //Get the internal column name and the column caption
                    textHeaderXmlElem.InnerText = this.tableConfigView.Columns[i].ColumnName;
                    // The name comes from the field and the caption through the property, both
                    // with the same index.
                    textHeaderXmlElem.InnerText = textHeaderXmlElem.InnerText + "::" + this.TableConfigView.Columns[i].ColumnCaption;

                    //Get the datatype of this column
                    Type datatype = this.TableConfigView.Columns[i].DataType;
                    if (datatype.Equals(typeof(Int32)) || datatype.Equals(typeof(double)))
                    {
                        if (datatype.Equals(typeof(Int32)))
                        {
                            textHeaderXmlElem.InnerText += "!!I";
                        }
                        else
                        {
                            textHeaderXmlElem.InnerText += "!!R";
                        }
                    }
                    nodeCell.AppendChild(textHeaderXmlElem);
                }
            }

            XmlNode nodeCell2;
            nodeRow = nodenodeFolderChild.OwnerDocument.CreateElement("Row");
            nodenodeFolderChild.AppendChild(nodeRow);
            for (int i = 0; i < TableConfigView.Columns.Count; i++)
            {
                if (TableConfigView.Columns[i].Visible != System.Windows.Visibility.Hidden)
                {
                    nodeCell2 = nodeRow.OwnerDocument.CreateElement("Cell");
                    nodeRow.AppendChild(nodeCell2);
                    XmlElement textHeaderXmlElem2 = nodeCell2.OwnerDocument.CreateElement("Data");
                    XmlAttribute Inttype = textHeaderXmlElem2.OwnerDocument.CreateAttribute("ss", "Type", "urn:schemas-microsoft-com:office:spreadsheet");
                    Inttype.Value = "String";
                    textHeaderXmlElem2.Attributes.Append(Inttype);
                    // The second row holds each written column's unit as a String cell.
                    textHeaderXmlElem2.InnerText = this.tableConfigView.Columns[i].ColumnUnit;
                    nodeCell2.AppendChild(textHeaderXmlElem2);
                }
            }

            XmlNode node;
            for (int i = 0; i < AccessDataView.RowCount; i++)
            {
                // Write Cells
                node = nodenodeFolderChild.OwnerDocument.CreateElement("Row");
                nodenodeFolderChild.AppendChild(node);
                for (int j = 0; j < TableConfigView.Columns.Count; j++)
                {
                    if (TableConfigView.Columns[j].Visible != System.Windows.Visibility.Hidden)
                    {
                        XmlNode cellXmlElem = node.OwnerDocument.CreateElement("Cell");
                        node.AppendChild(cellXmlElem);
                        XmlElement dataXmlElem = cellXmlElem.OwnerDocument.CreateElement("Data");
                        XmlAttribute attrText = dataXmlElem.OwnerDocument.CreateAttribute("ss", "Type", "urn:schemas-microsoft-com:office:spreadsheet");
                        // The access-view index of each column is found by name for every cell.
                        int indexCol = accessDataView.GetColumnKeys().IndexOf(this.tableConfigView.Columns[j].ColumnName);
                        object value = AccessDataView.GetValue(i, indexCol);
                        // A null or DBNull value is typed as String.
                        Type type = typeof(string);
                        if (value != null && !value.GetType().Equals(typeof(System.DBNull)))
                            type = AccessDataView.GetValue(i, indexCol).GetType();

                        // Every value that is not a string is marked Number, including dates and
                        // booleans.
                        if (type == typeof(string))
                            attrText.Value = "String";
                        else
                            attrText.Value = "Number";
                        dataXmlElem.Attributes.Append(attrText);
                        // DBNull gives an empty Data element.
                        if (value.GetType().Equals(typeof(System.DBNull)))
                        {
                            dataXmlElem.InnerText = "";
                        }
                        else
                        {
                            // Commas are replaced with dots so numbers use '.'; text keeps its commas.
                            if (type == typeof(string))
                                dataXmlElem.InnerText = value.ToString();
                            else
                                dataXmlElem.InnerText = value.ToString().Replace(",", ".");
                        }
                        cellXmlElem.AppendChild(dataXmlElem);
                    }
                }
            }
            // Save writes to the given path, replacing any existing file.
            doc.Save(uristring);
            return true;
        }

        private bool LoadXML(string fileName)
        {
            // Same row-limit option as the other loaders.
            Int32 maxRow = Options.Instance.GetValue("MaxTableRowNumber", 65000);
            XmlDocument doc = new XmlDocument();
            // A null resolver stops external resources such as DTDs or entities from being fetched
            // while loading.
            doc.XmlResolver = null;
            try
            {
                // Malformed XML shows a message and returns false before the table is cleared, so
                // the old content stays.
                doc.Load(fileName);
            }
            catch (XmlException Exp)
            {
                Zenlelio.Micro.Controls.ExtendedMessageBox.Show(Exp.Message);
                return false;
            }
            table.Rows.Clear();
            table.Columns.Clear();
            // Every Row element in the document is collected in document order, from all
            // worksheets.
            XmlNodeList folderArray = doc.GetElementsByTagName("Row");
            // A document without rows is rejected.
            if (folderArray.Count == 0)
                throw new FileFormatException("Unknown XML format");
            // The number of columns is taken from the cell count of the second row.
            int maxColCount = folderArray[1].ChildNodes.Count;
            List<string> rows = new List<string>();
            List<string> types = new List<string>();
            int k;
            int y;
            // A header cell with attributes is assumed to carry ss:Index, and the gap before it is
            // filled with empty entries. After two cells, a cell with index 5 adds 5 − 2 − 1 = 2
            // blanks, so it lands at position 5.
            for (int i = 0; i < folderArray[0].ChildNodes.Count; i++)
            {
                if (folderArray[0].ChildNodes[i].Attributes.Count > 0)
                {
                    k = Convert.ToInt32(folderArray[0].ChildNodes[i].Attributes.GetNamedItem("ss:Index").Value) - rows.Count - 1;
                    for (y = 0; y < k; y++)
                    {
                        rows.Add(string.Empty);
                        types.Add(string.Empty);
                    }
                }
                rows.Add(folderArray[0].ChildNodes[i].InnerText);
                // The cell type is read from the first attribute of the cell's first child.
                types.Add(folderArray[0].ChildNodes[i].ChildNodes[0].Attributes[0].Value);
            }
            // The header list is padded with empty entries up to the column count.
            k = maxColCount - rows.Count;
            for (int i = 0; i < k; i++)
            {
                rows.Add(string.Empty);
                types.Add(string.Empty);
            }
            List<string> units = new List<string>();
            List<string> units2 = new List<string>();
            for (int i = 0; folderArray.Count > 2 && i < folderArray[2].ChildNodes.Count; i++)
            {
                if (folderArray[2].ChildNodes[i].Attributes.Count > 0)
                {
                    k = Convert.ToInt32(folderArray[2].ChildNodes[i].Attributes.GetNamedItem("ss:Index").Value) - units.Count - 1;
                    for (y = 0; y < k; y++)
                    {
                        units.Add(string.Empty);
                        units2.Add(string.Empty);
                    }
                }
                units.Add(folderArray[2].ChildNodes[i].InnerText);
                units2.Add(folderArray[2].ChildNodes[i].ChildNodes[0].Attributes[0].Value);
            }
            k = maxColCount - units.Count;
            for (int i = 0; i < k; i++)
            {
                units.Add(string.Empty);
                units2.Add(string.Empty);
            }
            int maxCounter = 0;
            bool first = true;
            // One column is created per header entry. "Name::Caption!!I" gives Int32 and "!!R"
            // gives double; anything else gives string. An entry without "::" is named and
            // captioned TC plus its index, so the first becomes TC0.
            foreach (string iter in rows)
            {
                string name = "TC" + maxCounter;
                string caption = "TC" + maxCounter;
                Type type = typeof(string);
                if (iter.IndexOf("::") != -1)
                {
                    string[] sep2 = new[] { "::", "!!" };

                    string[] parts = iter.Split(sep2, iter.Length, StringSplitOptions.None);
                    if (parts.Length > 1)
                    {
                        if (first)
                        {
                            // first turns false once any header uses the Name::Caption form.
                            first = false;
                        }
                        name = parts[0];
                        caption = parts[1];
                        if (parts.Length > 2)
                        {
                            switch (parts[2])
                            {
                                case "I":
                                    type = typeof(Int32);
                                    break;
                                case "R":
                                    type = typeof(double);
                                    break;
                                default:
                                    type = typeof(string);
                                    break;
                            }
                        }
                    }
                }
                var column = table.Columns.Add(name, type);
                column.Caption = caption;
                maxCounter++;
            }
            int firstRow = 0;
            // When any header uses that form, the second row holds units and the data start at the
            // third row. Otherwise data start at the first row, so the header row is loaded as
            // data.
            if (!first)
            {
                firstRow = 2;
                int index = 0;
                for (int i = 0; i < folderArray[1].ChildNodes.Count; i++)
                {
                    // Unit cells with ss:Index jump to that 1-based position, and later cells
                    // continue from there.
                    XmlElement xmlElem = folderArray[1].ChildNodes[i] as XmlElement;
                    XmlNode xmlNode = xmlElem.Attributes.GetNamedItem("ss:Index");
                    if (xmlNode != null)
                    {
                        index = Convert.ToInt32(xmlNode.Value);
                        index--;
                    }
                    // Units are written into the configuration view by column index.
                    this.TableConfigView.Columns[index].ColumnUnit = folderArray[1].ChildNodes[i].InnerText;
                    index++;
                }
            }
            // Each data row is filled from a list of cell texts that is rebuilt for every Row
            // element.
            DataRow dr = table.NewRow();
            var data = new List<string>();
            int colCounter;
            for (int row = firstRow; row < folderArray.Count; row++)
            {
                for (int i = 0; i < folderArray[row].ChildNodes.Count; i++)
                {
                    if (folderArray[row].ChildNodes[i].Attributes.Count > 0)
                    {
                        // Data cells are placed by ss:Index in the same way as the header, with
                        // blanks for skipped positions.
                        k = Convert.ToInt32(folderArray[row].ChildNodes[i].Attributes.GetNamedItem("ss:Index").Value) - data.Count - 1;
                        for (y = 0; y < k; y++)
                            data.Add(string.Empty);
                    }
                    data.Add(folderArray[row].ChildNodes[i].InnerText);
                }
                // Short rows are padded up to the column count.
                k = maxColCount - data.Count;
                for (int i = 0; i < k; i++)
                {
                    data.Add(string.Empty);
                }
                colCounter = 0;
                foreach (string iter in data)
                {
                    string a = iter;
                    // An empty text becomes DBNull; any other text is assigned and converted to
                    // the column's type on assignment, and text that does not convert throws.
                    if (string.IsNullOrEmpty(a))
                        dr[colCounter++] = System.DBNull.Value;
                    else
                        dr[colCounter++] = a;
                }
                // The limit works as in the other loaders: at most maxRow rows are kept, and the
                // row that reaches the limit is dropped.
                if (table.Rows.Count >= maxRow)
                {
                    isTableClipped = true;
                    IsModified = true;
                    break;
                }
                table.Rows.Add(dr);
                data.Clear();
                // A new row is created for each Row element after the previous one has been added.
                dr = table.NewRow();
            }

            return true;
        }

        #endregion Saving

        #region events

        private void TableDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsModified changes are acted on.
            if (e.PropertyName.Equals("IsModified"))
            {
                // A clipped table is forced back to modified. Setting it raises this handler
                // again, which then sees true and stops.
                if ((this.isTableClipped) && (!this.IsModified))
                {
                    this.IsModified = true;
                }
            }
        }

        // table called when adding or deleting a column - update all TableConfigView
        // force ColumnView creation if needed
        private void Columns_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            // Passes column additions and removals to the configuration view, creating the view on
            // first use.
            TableConfigView.ChangeColumnCollection(e);
        }

        // table called when adding, deleting or changing a row - update all AccessDataView
        // create new DataView and set new Rows...
        // filter /sort stays...
        private void Table_RowChangedDeleted(object sender, DataRowChangeEventArgs e)
        {
            // Row changes and deletions go to the same view method.
            TableConfigView.ChangeRowsCollection(e);
        }

        private void Table_TableCleared(object sender, DataTableClearEventArgs e)
        {
            // A table clear goes to RowsCleared on the view.
            TableConfigView.RowsCleared();
        }
        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property name containing the theme appearance text clears the cached thumbnail,
            // so the next request builds a new one.
            if (e.PropertyName.Contains("CurrentThemeAppearance"))
            {
                this.Thumbnail = null;
            }
        }

        #endregion events
        #endregion privates
    }
}
