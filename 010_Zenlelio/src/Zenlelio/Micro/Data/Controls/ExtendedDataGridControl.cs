using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Application;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.Utilities;
using DataGridColumn = System.Windows.Controls.DataGridColumn;


namespace Zenlelio.Micro.Data.Controls
{
    public partial class ExtendedDataGridControl : System.Windows.Controls.DataGrid
    {
        public static readonly DependencyProperty ShowColumnColorProperty = DependencyProperty.Register("ShowColumnColor", typeof(bool), typeof(ExtendedDataGridControl), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ShowColumnRowHeaderProperty = DependencyProperty.Register("ShowColumnRowHeader", typeof(bool), typeof(ExtendedDataGridControl), new UIPropertyMetadata(true));

        /// <summary>
        /// Starts false. This class only writes it: AddFilterControl sets it to true and
        /// RemoveFilterControl sets it back to false.
        /// </summary>
        public static readonly DependencyProperty ShowFilterControlProperty = DependencyProperty.Register("ShowFilterControl", typeof(bool), typeof(ExtendedDataGridControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty MinimalHeightOfFilterControlProperty = DependencyProperty.Register("MinimalHeightOfFilterControl", typeof(GridLength), typeof(ExtendedDataGridControl), new UIPropertyMetadata(GridLength.Auto));
       
        /// <summary>
        /// Null or any negative value makes the change callback store 99 digits in
        /// newNumberFormatInfo. Zero or a positive value is copied as it is.
        /// </summary>
        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register("NumberDecimalDigits", typeof(int?), typeof(ExtendedDataGridControl), new UIPropertyMetadata(null, NumberDecimalDigits_Changed));
        /// <summary>
        /// The default is "."; the value is copied into newNumberFormatInfo.NumberDecimalSeparator
        /// by DecimalSeparator_Changed.
        /// </summary>
        public static readonly DependencyProperty DecimalSeparatorProperty = DependencyProperty.Register("DecimalSeparator", typeof(string), typeof(ExtendedDataGridControl), new UIPropertyMetadata(".", DecimalSeparator_Changed));
        /// <summary>
        /// The default is the empty string, so no digit grouping is applied until a separator is
        /// set.
        /// </summary>
        public static readonly DependencyProperty GroupSeparatorProperty = DependencyProperty.Register("GroupSeparator", typeof(string), typeof(ExtendedDataGridControl), new UIPropertyMetadata(string.Empty, GroupSeparator_Changed));

        /// <summary>
        /// Setting a non-null table makes TableChanged rebind ItemsSource to the table's default
        /// data view.
        /// </summary>
        public static readonly DependencyProperty TableProperty = DependencyProperty.Register("Table", typeof(TableDocument), typeof(ExtendedDataGridControl), new UIPropertyMetadata(null, Table_Changed));

        /// <summary>
        /// A private mirror of the Columns collection, assigned once in the constructor; it has no
        /// change callback.
        /// </summary>
        private static readonly DependencyProperty DataGridColumnsProperty = DependencyProperty.Register("DataGridColumns", typeof(ObservableCollection<DataGridColumn>), typeof(ExtendedDataGridControl), null);


        /// <summary>
        /// The column that the insert and rename dialogs act on. It is set from the clicked header
        /// when a dialog opens and cleared after an insert in table mode.
        /// </summary>
        private DataGridBoundColumn selectedColumn;
        /// <summary>
        /// The single window returned by WindowManager for "TableChangePropertyWindow"; it is
        /// reused for every dialog. InsertNewColumn and ChangeColumnName close it once their work
        /// succeeds.
        /// </summary>
        private DataTableChangePropertyWindow changeDataTablePropertyWnd;

        /// <summary>
        /// Indexed by column count, so successive columns get successive colours from the scheme.
        /// </summary>
        private ColorScheme colorScheme = new ColorScheme();

        private string newColumnName = string.Empty;
        /// <summary>
        /// Exposed for the sort dialog, whose control receives this grid as DataContext. The
        /// constructor seeds it with one empty item.
        /// </summary>
        private ObservableCollection<ExtendedDataGridFilterItem> sortItems = new ObservableCollection<ExtendedDataGridFilterItem>();
        /// <summary>
        /// Filter conditions, evaluated in list order. Each item's LogicalOperation joins it to the
        /// result of the items before it. RemoveFilter, RemoveFilterItem and AddFilterControl keep
        /// at least one item in the list.
        /// </summary>
        private ObservableCollection<ExtendedDataGridFilterItem> filterItems = new ObservableCollection<ExtendedDataGridFilterItem>();
        /// <summary>
        /// A single converter instance shared by every formatted binding this control creates.
        /// </summary>
        private FormatConverter formatConverter = new FormatConverter();

        /// <summary>
        /// A clone is needed because the invariant culture's NumberFormatInfo is read-only. This
        /// same instance is passed as ConverterParameter to every formatted binding, so changing
        /// its fields and calling Items.Refresh re-formats all numeric cells without rebuilding any
        /// binding.
        /// </summary>
        private NumberFormatInfo newNumberFormatInfo = (NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();




        #region ctor()

        static ExtendedDataGridControl()
        {
            // Paste is registered at class level, once for the type. The static handlers therefore
            // receive the grid as target and forward to the virtual instance methods
            // OnCanExecutePaste and OnExecutedPaste.
            CommandManager.RegisterClassCommandBinding(typeof(ExtendedDataGridControl),
                new CommandBinding(ApplicationCommands.Paste,
                new ExecutedRoutedEventHandler(OnExecutedPaste),
                new CanExecuteRoutedEventHandler(OnCanExecutePaste)));
        }

        public ExtendedDataGridControl()
            : base()
        {            
            // Loads the XAML, which wires the command bindings and the LoadingRow, Loaded and
            // PreviewExecuted handlers.
            InitializeComponent();

            // At this point the dependency properties still hold their defaults, so this gives 99
            // digits, "." and an empty group separator. Values set later reach the format info
            // through the changed callbacks.
            if (NumberDecimalDigits != null && NumberDecimalDigits >= 0)
                newNumberFormatInfo.NumberDecimalDigits = (int)NumberDecimalDigits;
            else
                newNumberFormatInfo.NumberDecimalDigits = 99;
            newNumberFormatInfo.NumberDecimalSeparator = DecimalSeparator;
            newNumberFormatInfo.NumberGroupSeparator = GroupSeparator;
            // DataGridColumns refers to the same collection object as Columns, not to a copy.
            this.DataGridColumns = this.Columns;

            // The sort dialog starts with one empty sort item to edit.
            this.SortItems.Add(new ExtendedDataGridFilterItem(this));
            // ExtendedDataGrid_Loaded removes this handler and then adds it again, so exactly one
            // subscription remains however often the control is loaded.
            this.Columns.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
        }
       
        #endregion

        #region Properties

        public bool ShowColumnColor
        {
            get { return (bool)GetValue(ShowColumnColorProperty); }
            set { SetValue(ShowColumnColorProperty, value); }
        }

        public bool ShowColumnRowHeader
        {
            get { return (bool)GetValue(ShowColumnRowHeaderProperty); }
            set { SetValue(ShowColumnRowHeaderProperty, value); }
        }

        public bool ShowFilterControl
        {
            get { return (bool)GetValue(ShowFilterControlProperty); }
            set { SetValue(ShowFilterControlProperty, value); }
        }

        public GridLength MinimalHeightOfFilterControl
        {
            get { return (GridLength)GetValue(MinimalHeightOfFilterControlProperty); }
            set { SetValue(MinimalHeightOfFilterControlProperty, value); }
        }

        public int? NumberDecimalDigits
        {
            get { return (int?)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        public TableDocument Table
        {
            get { return (TableDocument)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }

        public string DecimalSeparator
        {
            get { return (string)GetValue(DecimalSeparatorProperty); }
            set { SetValue(DecimalSeparatorProperty, value); }
        }

        public string GroupSeparator
        {
            get { return (string)GetValue(GroupSeparatorProperty); }
            set { SetValue(GroupSeparatorProperty, value); }
        }

        /// <summary>
        /// A plain CLR property without change notification, so bindings only read it when they are
        /// first evaluated.
        /// </summary>
        public string NewColumnName
        {
            get { return newColumnName; }
            set { newColumnName = value; }
        }

        public ObservableCollection<ExtendedDataGridFilterItem> SortItems
        {
            get { return sortItems; }
            set { sortItems = value; }
        }

        public ObservableCollection<ExtendedDataGridFilterItem> FilterItems
        {
            get { return filterItems; }
            set { filterItems = value; }
        }

        private ObservableCollection<DataGridColumn> DataGridColumns
        {
            get { return (ObservableCollection<DataGridColumn>)GetValue(DataGridColumnsProperty); }
            set { SetValue(DataGridColumnsProperty, value); }
        }

        #endregion

        #region Property Changed Callbacks

        private static void Table_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridControl extendedDataGridControl = d as ExtendedDataGridControl;
            // The property is registered only for ExtendedDataGridControl, so d is always an
            // instance of this control.
            extendedDataGridControl.TableChanged();
        }

        private static void NumberDecimalDigits_Changed(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridControl extendedDataGridControl = d as ExtendedDataGridControl;
            extendedDataGridControl.NumberDecimalDigitsChanged();            
        }

        private static void DecimalSeparator_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridControl extendedDataGridControl = d as ExtendedDataGridControl;
            extendedDataGridControl.DecimalSeparatorChanged();
        }

        private static void GroupSeparator_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedDataGridControl extendedDataGridControl = d as ExtendedDataGridControl;
            extendedDataGridControl.GroupSeparatorChanged();
        }

        /// <summary>
        /// Turning AutoGenerateColumns on makes the grid build its columns through
        /// OnAutoGeneratingColumn, and Columns_CollectionChanged then ignores them. A null Table
        /// leaves the previous ItemsSource and columns in place.
        /// </summary>
        private void TableChanged()
        {
            if (Table != null)
            {
                this.AutoGenerateColumns = true;
                this.ItemsSource = Table.AccessDataView.GetDefaultDataView();
            }            
        }

        /// <summary>
        /// For example, NumberDecimalDigits = 3 gives 3 digits, while null or -1 gives 99. The
        /// refresh is needed because the bindings keep the same parameter object and only run the
        /// converter again when items are re-rendered.
        /// </summary>
        private void NumberDecimalDigitsChanged()
        {
            if (NumberDecimalDigits != null && NumberDecimalDigits >= 0)
                newNumberFormatInfo.NumberDecimalDigits = (int)NumberDecimalDigits;
            else
                newNumberFormatInfo.NumberDecimalDigits = 99;
            this.Items.Refresh();
        }

        private void DecimalSeparatorChanged()
        {
            newNumberFormatInfo.NumberDecimalSeparator = DecimalSeparator;
            // Refreshing the items re-runs the converter, so the new separator appears in cells
            // that are already visible.
            this.Items.Refresh();
        }

        private void GroupSeparatorChanged()
        {
            newNumberFormatInfo.NumberGroupSeparator = GroupSeparator;
            this.Items.Refresh();
        }

        #endregion

        #region Collection Changed

        private void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (AutoGenerateColumns == false && e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    if (e.NewItems[i] != null)
                    {
                        // The code expects every added column to be a DataGridBoundColumn, because
                        // its Binding is read further down.
                        DataGridBoundColumn boundColumn = e.NewItems[i] as DataGridBoundColumn;
                        boundColumn.CanUserSort = true;
                        boundColumn.MinWidth = 100;

                        // The "editErrorStyle" resource is optional; if it is not found, the
                        // column keeps its default editing style.
                        Style editErrorStyle = this.TryFindResource("editErrorStyle") as Style;
                        if (editErrorStyle != null)
                            boundColumn.EditingElementStyle = editErrorStyle;

                        // CollectionChanged is raised after the column is inserted, so Count is
                        // already the column's 1-based position: the first hand-added column gets
                        // colorScheme[1] and the letter "A".
                        SolidColorBrush colorForColumn = new SolidColorBrush(colorScheme[this.Columns.Count]);
                        string columnHeaderText = string.Empty;
                        HorizontalAlignment textAlignment = HorizontalAlignment.Left;

                        // The header text is taken from a string header first, then from an
                        // existing ExtendedColumnHeader (whose alignment is also kept), and
                        // finally from the binding path.
                        if (boundColumn.Header != null)
                        {
                            if (boundColumn.Header.GetType() == typeof(string))
                            {
                                columnHeaderText = boundColumn.Header.ToString();
                            }
                            else if (boundColumn.Header.GetType() == typeof(ExtendedColumnHeader))
                            {
                                columnHeaderText = (boundColumn.Header as ExtendedColumnHeader).HeaderText;
                                textAlignment = (boundColumn.Header as ExtendedColumnHeader).TextAlignment;
                            }
                        }

                        if (columnHeaderText == string.Empty)
                        {
                            // This fallback treats the column's binding as a Binding with a Path.
                            columnHeaderText = (boundColumn.Binding as Binding).Path.Path;
                        }

                        // Any exception while building the header is swallowed, and the column
                        // keeps its earlier header.
                        try
                        {
                            // The same text serves as both HeaderText and ColumnKey, and the unit
                            // stays empty.
                            boundColumn.Header = new ExtendedColumnHeader(columnHeaderText, columnHeaderText, string.Empty, ConvertToLetter(this.Columns.Count), textAlignment, colorForColumn);
                        }
                        catch (Exception)
                        {                        
                        }

                        // Every hand-added column is rebound through formatConverter, string
                        // columns included, keeping only the old binding's path.
                        boundColumn.Binding = GetFormattedTextBinding(boundColumn.Binding);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a 1-based column position into spreadsheet letters, using base 26 with no zero
        /// digit. For example, 1 gives "A", 26 gives "Z" and 27 gives "AA". Tracing 28: after the
        /// decrement the value is 27, 27 % 26 = 1 gives "B", and 27 / 26 = 1; on the next pass the
        /// value becomes 0, which gives "A", so the result is "AB". Zero or a negative number
        /// returns the empty string.
        /// </summary>
        private string ConvertToLetter(int number)
        {
            string convertLetter = string.Empty;

            while (number > 0)
            {
                // The decrement makes the remainders run 0 to 25, which map to A to Z.
                number--; // adjust for 1-based indexing
                convertLetter = (char)((number % 26) + 65) + convertLetter;
                number /= 26;
            }

            return convertLetter;
        }

        #endregion

        #region NumberFormatInfo methods
      
        /// <summary>
        /// Only the path of the old binding is carried over; any other settings it had are dropped.
        /// A null input yields a new, empty Binding.
        /// </summary>
        private Binding GetFormattedTextBinding(BindingBase oldBinding)
        {
            Binding binding = (Binding)oldBinding;

            if (binding == null)
                return new Binding();
            else
            {
                Binding bindingWithFormatting = new Binding();
                bindingWithFormatting.Path = binding.Path;
                // TwoWay with the PropertyChanged trigger sends each edit back to the source on
                // every change of the text rather than when focus is lost.
                bindingWithFormatting.Mode = BindingMode.TwoWay;
                bindingWithFormatting.Converter = formatConverter;
                // This passes the shared format info by reference, which is why later separator
                // and digit changes take effect after Items.Refresh.
                bindingWithFormatting.ConverterParameter = newNumberFormatInfo;
                // With ValidatesOnDataErrors, errors reported through IDataErrorInfo by the bound
                // item appear on the cell, using the error editing style when it is present.
                bindingWithFormatting.ValidatesOnDataErrors = true;
                bindingWithFormatting.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                return bindingWithFormatting;
            }
        }

        #endregion

        #region Sort, align

        /// <summary>
        /// Compares headers by reference. The command parameter from a header menu is expected to
        /// be that column's header object itself. Returns null when nothing matches or when the
        /// matching column is not a bound column.
        /// </summary>
        private DataGridBoundColumn FindColumn(object columnHeader)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns[i].Header == columnHeader)
                    return Columns[i] as DataGridBoundColumn;
            }

            return null;
        }

        /// <summary>
        /// Matches on ExtendedColumnHeader.ColumnKey and returns the first column with that key, or
        /// null when there is none.
        /// </summary>
        public DataGridBoundColumn FindColumnByKey(string columnKey)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                if ((Columns[i].Header as ExtendedColumnHeader).ColumnKey == columnKey)
                    return Columns[i] as DataGridBoundColumn;
            }

            return null;
        }


        /// <summary>
        /// Keeps a single sort level. All sort arrows are cleared, SortDescriptions are replaced by
        /// one descending entry on the column's ColumnKey, and only this column shows an arrow. For
        /// TableDocument columns the key is the data column name, so the view sorts on the
        /// underlying field rather than on the caption.
        /// </summary>
        private void SortDescending(object columnHeader)
        {
            DataGridBoundColumn sortColumn = FindColumn(columnHeader);

            if (sortColumn != null)
            {
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    Columns[i].SortDirection = null;
                }


                List<DataGridCellInfo> selecedCells = new List<DataGridCellInfo>();
                // The selected cells are copied before the sort descriptions change and added back
                // afterwards, so the user's selection survives the re-sort.
                selecedCells = GetSelectedCell();

                this.Items.SortDescriptions.Clear();
                this.Items.SortDescriptions.Add(new SortDescription((sortColumn.Header as ExtendedColumnHeader).ColumnKey, ListSortDirection.Descending));
                sortColumn.SortDirection = ListSortDirection.Descending;

                SelectCells(selecedCells);


            }
        }
       
        /// <summary>
        /// Removes every sort arrow and sort description, so the view falls back to the source
        /// order.
        /// </summary>
        private void ClearSorting()
        {
            for (int i = 0; i < this.Columns.Count; i++)
            {
                Columns[i].SortDirection = null;
            }
            this.Items.SortDescriptions.Clear();
        }
     
        /// <summary>
        /// Works like SortDescending, but adds a single ascending entry on the column's ColumnKey.
        /// </summary>
        private void SortAscendingColumn(object columnHeader)
        {
            DataGridBoundColumn sortColumn = FindColumn(columnHeader);
            if (sortColumn != null)
            {
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    Columns[i].SortDirection = null;
                }

                List<DataGridCellInfo> selecedCells = new List<DataGridCellInfo>();
                selecedCells = GetSelectedCell();

                this.Items.SortDescriptions.Clear();
                this.Items.SortDescriptions.Add(new SortDescription((sortColumn.Header as ExtendedColumnHeader).ColumnKey, ListSortDirection.Ascending));
                sortColumn.SortDirection = ListSortDirection.Ascending;

                SelectCells(selecedCells);

            }
        }
      
        /// <summary>
        /// Sets the header's alignment and gives the column's cells the matching alignment style
        /// resource. If that resource is missing, CellStyle becomes null and the cells use the
        /// default style. The refresh re-renders the cells, and the copied selection is then added
        /// back.
        /// </summary>
        private void AlignLeftColumn(object columnHeader)
        {
            DataGridBoundColumn boundColumn = FindColumn(columnHeader);

            if (boundColumn != null)
            {
                ExtendedColumnHeader header = boundColumn.Header as ExtendedColumnHeader;
                header.TextAlignment = HorizontalAlignment.Left;
                boundColumn.CellStyle = this.TryFindResource("leftHorizontalAlignmentDataGridCell") as Style;

                List<DataGridCellInfo> selecedCells = new List<DataGridCellInfo>();
                selecedCells = GetSelectedCell();

                this.Items.Refresh();

                SelectCells(selecedCells);
            }
        }

        /// <summary>
        /// Works like AlignLeftColumn, using centre alignment and the
        /// "centerHorizontalAlignmentDataGridCell" style.
        /// </summary>
        private void AlignCenterColumn(object columnHeader)
        {
            DataGridBoundColumn boundColumn = FindColumn(columnHeader);

            if (boundColumn != null)
            {
                ExtendedColumnHeader header = boundColumn.Header as ExtendedColumnHeader;
                header.TextAlignment = HorizontalAlignment.Center;
                boundColumn.CellStyle = this.TryFindResource("centerHorizontalAlignmentDataGridCell") as Style;

                List<DataGridCellInfo> selecedCells = new List<DataGridCellInfo>();
                selecedCells = GetSelectedCell();

                this.Items.Refresh();

                SelectCells(selecedCells);
            }
        }
       
        /// <summary>
        /// Works like AlignLeftColumn, using right alignment and the
        /// "rightHorizontalAlignmentDataGridCell" style.
        /// </summary>
        private void AlignRightColumn(object columnHeader)
        {
            DataGridBoundColumn boundColumn = FindColumn(columnHeader);

            if (boundColumn != null)
            {
                ExtendedColumnHeader header = boundColumn.Header as ExtendedColumnHeader;
                header.TextAlignment = HorizontalAlignment.Right;
                boundColumn.CellStyle = this.TryFindResource("rightHorizontalAlignmentDataGridCell") as Style;

                List<DataGridCellInfo> selecedCells = new List<DataGridCellInfo>();
                selecedCells = GetSelectedCell();

                this.Items.Refresh();

                SelectCells(selecedCells);
            }
        }
     
        /// <summary>
        /// Only lowers MinWidth from the usual 100 to 20 so the column can be shrunk further; Width
        /// itself is left unchanged.
        /// </summary>
        private void FitWidthColumn(object header)
        {
            DataGridBoundColumn boundColumn = FindColumn(header);
            if (boundColumn != null)
            {
                boundColumn.MinWidth = 20;
            }
        }

        #endregion

        #region Row management

        /// <summary>
        /// Renumbers the row headers from 1. Rows without a container, because generation is not
        /// finished or the row is virtualized, are skipped; they get their numbers from
        /// DataGrid_LoadingRow once they are realized.
        /// </summary>
        private void UpdateRowHeader()
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                DataGridRow row = GetRowItem(i);
                if (row != null)
                {
                    row.Header = (i + 1).ToString();
                }
            }
        }

        /// <summary>
        /// With a Table, a DataRowView parameter passes that row's index to the access view's
        /// InsertNewRow, and any other non-null parameter appends at RowCount. A null parameter
        /// changes nothing in the table. Without a Table, an item is added through the editable
        /// view, but only when CanUserAddRows is true.
        /// </summary>
        public void InsertNewRow(object rowView)
        {
            if (Table != null)
            {
                if (rowView != null)
                {
                    Type type = rowView.GetType();                   

                    DataTableAccessView accessView = Table.AccessDataView;                    

                    if (type == typeof(DataRowView))
                    {
                        DataRow dataRow = (rowView as DataRowView).Row;
                        int index = accessView.GetRowIndex(dataRow);
                        accessView.InsertNewRow(index);
                    }
                    else
                    {   
                        // This branch handles a parameter that is not a DataRowView, such as a row
                        // without a data row behind it, by appending at the end.
                        accessView.InsertNewRow(accessView.RowCount);
                    }                                        
                }
            }
            else
            {
                if (CanUserAddRows == true)
                {
                    ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);
                    IEditableCollectionView view = myCollectionView as IEditableCollectionView;

                    if (view != null)
                    {
                        // AddNew is followed at once by CommitNew, so the new item is committed
                        // empty rather than left in edit mode.
                        view.AddNew();
                        view.CommitNew();
                    }
                }
            }

            // UpdateLayout runs after the commit so that row containers exist before
            // UpdateRowHeader numbers them.
            CommitEdit();
            UpdateLayout();
            UpdateRowHeader();
        }

        /// <summary>
        /// Opens the shared window as a modal "delete rows" dialog. The control receives the
        /// current item count and this grid as its DataContext.
        /// </summary>
        private void DeleteRowsRangeWindow()
        {
            changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
            
            if (changeDataTablePropertyWnd != null)
            {
                // Items.Count includes the new-item placeholder row when CanUserAddRows is true.
                ExtendedDataGridDeleteRowsControl deleteRowsControl = new ExtendedDataGridDeleteRowsControl(this.Items.Count);
                deleteRowsControl.DataContext = this;
                changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
                changeDataTablePropertyWnd.Content = deleteRowsControl;
                changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
                changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DeleteRowsControl_Title", "Delete rows window");

                // The main window is disabled while the dialog is open and enabled again once
                // ShowDialog returns.
                System.Windows.Application.Current.MainWindow.IsEnabled = false;
                changeDataTablePropertyWnd.ShowDialog();
                System.Windows.Application.Current.MainWindow.IsEnabled = true;

            }
        }

        /// <summary>
        /// Removes one item by its position in the default collection view and does nothing when
        /// the view cannot remove items. Indices shift after each removal: calling this twice with
        /// index 2 removes the rows that were originally at 2 and 3.
        /// </summary>
        public void DeleteRowAtIndex(int index)
        {
            ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);
            IEditableCollectionView view = myCollectionView as IEditableCollectionView;

            if (view.CanRemove)
            {
                view.RemoveAt(index);
                view.CommitEdit();
            }
        }

        #endregion

        #region Column creation, header management

        /// <summary>
        /// Inserts to the right of selectedColumn, which InsertNewColumnWnd records before opening
        /// its dialog. When no column is selected, nothing happens.
        /// </summary>
        public void InsertNewColumn(string newColumnName, DataType dataType, Object defaultValue, SolidColorBrush columnColor)
        {
            int activeColumnIndex = 0;
            if (selectedColumn != null)
            {
                activeColumnIndex = Columns.IndexOf(selectedColumn);
                InsertNewColumn(activeColumnIndex, newColumnName, dataType, defaultValue, columnColor);
            }
        }

        /// <summary>
        /// index is the grid position of the column the new one follows, so the new column lands at
        /// index + 1. In table mode a data column is created through the access view and bound by
        /// its name. Without a table, only a grid column bound to newColumnName is added.
        /// </summary>
        public void InsertNewColumn(int index, string newColumnName, Zenlelio.Micro.Data.Views.DataType dataType, Object defaultValue, SolidColorBrush columnColor)
        {
            int activeColumnIndex = index;
            if (Table != null)
            {
                Type type;
                ExtendedTextColumn boundColumn;
                try
                {
                    type = null;
                    // The type assignments below set TextAlignment through Header, so they rely on
                    // a new ExtendedTextColumn already having an ExtendedColumnHeader. Any
                    // exception in this block is caught and logged.
                    boundColumn = new ExtendedTextColumn();

                    Style editErrorStyle = this.TryFindResource("editErrorStyle") as Style;
                    if (editErrorStyle != null)
                        boundColumn.EditingElementStyle = editErrorStyle;

                    // Double aligns right, Integer centre and String left. Any other DataType
                    // leaves type null.
                    switch (dataType)
                    {
                        case DataType.Double:
                            type = typeof(System.Double);
                            (boundColumn.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment.Right;
                            break;
                        case DataType.Integer:
                            type = typeof(System.Int32);
                            (boundColumn.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment.Center;
                            break;
                        case DataType.String:
                            type = typeof(System.String);
                            (boundColumn.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment.Left;
                            break;
                    }
                    // The data column goes into the table at activeColumnIndex, while the grid
                    // column is inserted at activeColumnIndex + 1.
                    DataColumn column = Table.AccessDataView.InsertNewColumn(activeColumnIndex, newColumnName, null, type, defaultValue);

                    // No format arguments are used here, so the binding path is simply the new
                    // data column's name.
                    Binding binding = new Binding(string.Format(column.ColumnName, activeColumnIndex));
                    boundColumn.Binding = binding;

                    // Only numeric columns go through formatConverter; string columns keep a plain
                    // binding.
                    if (type == typeof(Double) || type == typeof(Int32))
                    {
                        boundColumn.Binding = GetFormattedTextBinding(boundColumn.Binding);
                    }

                    (boundColumn.Header as ExtendedColumnHeader).HeaderText = column.Caption;
                    (boundColumn.Header as ExtendedColumnHeader).ColumnKey = column.ColumnName;
                    (boundColumn.Header as ExtendedColumnHeader).ColumnUnit = Table.TableConfigView.Columns[column.ColumnName].ColumnUnit;
                    (boundColumn.Header as ExtendedColumnHeader).Letter = ConvertToLetter(activeColumnIndex + 2);
                    (boundColumn.Header as ExtendedColumnHeader).Color = columnColor;
                    boundColumn.MinWidth = 100;

                    // The new column's letter comes from activeColumnIndex + 2, its 1-based
                    // position: inserting after grid column 1 ("B") gives the new column "C".
                    this.Columns.Insert(activeColumnIndex + 1, boundColumn);
                    
                    // Each later column i is re-lettered as ConvertToLetter(i + 1), so "C" becomes
                    // "D" and so on. The cast expects every column after the insertion point to be
                    // an ExtendedTextColumn; any other column type raises an exception, which the
                    // catch below reports.
                    for (int i = activeColumnIndex + 2; i < this.Columns.Count; i++)
                    {
                        (((ExtendedTextColumn)Columns[i]).Header as ExtendedColumnHeader).Letter = ConvertToLetter(i + 1);
                    }
                    this.Items.Refresh();
                    this.InvalidateVisual();
                    CommitEdit();
                }
                catch
                {
                    // A failure is reported as an error entry in LocalEventLog, with no further
                    // message to the user.
                    UserInformation ui = new UserInformation();
                    ui.MessageType = UserInformationType.Error;
                    ui.Title = "Error insert new column!";
                    ui.Message = "Error insert new column!";
                    LocalEventLog.Instance.Add(ui);
                }

                // The shared window opened by InsertNewColumnWnd is closed after both success and
                // failure, and the selection is cleared.
                selectedColumn = null;
                changeDataTablePropertyWnd.Close();
            }
            else
            {
                // Without a table no data column is created. The grid column binds to the property
                // named newColumnName and always uses the formatted binding, and the shared window
                // is not closed in this branch.
                ExtendedTextColumn boundColumn = new ExtendedTextColumn();

                Style editErrorStyle = this.TryFindResource("editErrorStyle") as Style;
                if (editErrorStyle != null)
                    boundColumn.EditingElementStyle = editErrorStyle;

                boundColumn.Binding = new Binding(newColumnName);
                boundColumn.Header = new ExtendedColumnHeader(newColumnName, newColumnName, string.Empty, ConvertToLetter(activeColumnIndex + 2), HorizontalAlignment.Center, columnColor);
                boundColumn.Binding = GetFormattedTextBinding(boundColumn.Binding);

                // Here Double is centred, Integer right-aligned and String left-aligned.
                switch (dataType)
                {
                    case DataType.Double:
                        (boundColumn.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment.Center;
                        break;
                    case DataType.Integer:
                        (boundColumn.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment.Right;
                        break;
                    case DataType.String:
                        (boundColumn.Header as ExtendedColumnHeader).TextAlignment = HorizontalAlignment.Left;
                        break;
                }

                boundColumn.MinWidth = 100;

                this.Columns.Insert(activeColumnIndex + 1, boundColumn);

                for (int i = activeColumnIndex + 2; i < this.Columns.Count; i++)
                {
                    (((DataGridBoundColumn)Columns[i]).Header as ExtendedColumnHeader).Letter = ConvertToLetter(i + 1);
                }
            }
        }

        /// <summary>
        /// Opens the shared window with the insert-column control, which gets this grid as its
        /// DataContext.
        /// </summary>
        private void InsertNewColumnWnd(object columnHeader)
        {
            changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
            if (changeDataTablePropertyWnd != null)
            {
                changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DataTableInsertNewColumnControl_Title", "Insert new column");
                changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
                ExtendedDataGridInsertNewColumnControl newColumnControl = new ExtendedDataGridInsertNewColumnControl();
                newColumnControl.DataContext = this;
                changeDataTablePropertyWnd.Content = newColumnControl;
                changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;

                // selectedColumn is set before the blocking ShowDialog call, so a call to the
                // selectedColumn overload of InsertNewColumn made while the dialog is open knows
                // where to insert.
                selectedColumn = FindColumn(columnHeader);
                System.Windows.Application.Current.MainWindow.IsEnabled = false;
                changeDataTablePropertyWnd.ShowDialog();
                System.Windows.Application.Current.MainWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// An empty or null name, or a null column, does nothing and leaves the dialog open.
        /// </summary>
        public void ChangeColumnName(DataGridColumn column, string newColumnName)
        {
            if (!string.IsNullOrEmpty(newColumnName) && column != null)
            {
                if (column.Header.GetType() == typeof(ExtendedColumnHeader))
                {
                    ExtendedColumnHeader extColumenColumn = column.Header as ExtendedColumnHeader;

                    if (Table != null)
                    {
                        // The caption is stored in the table configuration under the column's key,
                        // and the document is marked modified. ColumnKey itself stays unchanged,
                        // so sorting, filtering and FindColumnByKey still use the original data
                        // column name.
                        Table.TableConfigView.Columns[extColumenColumn.ColumnKey].ColumnCaption = newColumnName;
                        Table.IsModified = true;
                    }

                    extColumenColumn.HeaderText = newColumnName;
                }
                else
                {
                    // A header that is not an ExtendedColumnHeader is replaced with the plain new
                    // name.
                    column.Header = newColumnName;
                }

                if (changeDataTablePropertyWnd != null)
                {
                    changeDataTablePropertyWnd.Close();
                }
            }
        }

        /// <summary>
        /// Opens the rename dialog for the clicked column. Unlike the other dialogs, it leaves the
        /// main window enabled and relies on ShowDialog alone for modality.
        /// </summary>
        private void ChangeColumnNameWnd(object columnHeader)
        {
            selectedColumn = FindColumn(columnHeader);

            if (selectedColumn != null)
            {
                changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");

                if (changeDataTablePropertyWnd != null)
                {
                    ExtendedDataGridChangeColumnNameControl columnControl = new ExtendedDataGridChangeColumnNameControl();
                    // The control is given the target column directly, in addition to the grid as
                    // its DataContext.
                    columnControl.Column = selectedColumn;
                    columnControl.DataContext = this;
                    changeDataTablePropertyWnd.Title = "Change column name";
                    changeDataTablePropertyWnd.ResizeMode = ResizeMode.NoResize;
                    changeDataTablePropertyWnd.Content = columnControl;
                    changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
                    changeDataTablePropertyWnd.ShowDialog();
                }
            }
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Opens the shared window with the sort control bound to this grid, so the dialog works on
        /// SortItems.
        /// </summary>
        private void SortWindow()
        {
            changeDataTablePropertyWnd = (DataTableChangePropertyWindow)WindowManager.GetWindow("TableChangePropertyWindow");
            if (changeDataTablePropertyWnd != null)
            {
                ExtendedDataGridSortControl filterControl = new ExtendedDataGridSortControl();
                filterControl.DataContext = this;
                changeDataTablePropertyWnd.Content = filterControl;
                changeDataTablePropertyWnd.Owner = System.Windows.Application.Current.MainWindow;
                changeDataTablePropertyWnd.Title = Localizer.Instance.GetString("DataTableSortWindow_Title", "Sort data window");

                System.Windows.Application.Current.MainWindow.IsEnabled = false;
                changeDataTablePropertyWnd.ShowDialog();
                System.Windows.Application.Current.MainWindow.IsEnabled = true;
            }
        }

        #endregion

        #region Filter

        /// <summary>
        /// Hides the filter panel and clears every condition, removing the active filter as well.
        /// </summary>
        public void RemoveFilterControl()
        {
            ShowFilterControl = false;
            RemoveFilter();
        }

        /// <summary>
        /// At least one condition is always kept: the item is removed only while more than one
        /// exists. The Add button visibility is reset afterwards in all cases.
        /// </summary>
        public void RemoveFilterItem(object item)
        {
            if (item.GetType() == typeof(ExtendedDataGridFilterItem) && FilterItems.Count > 1)
                FilterItems.Remove(item as ExtendedDataGridFilterItem);

            for (int i = 0; i < filterItems.Count - 1; i++)
            {
                filterItems[i].AddButtonVisibility = Visibility.Hidden;
            }
            // Only the last condition shows the Add button, so new conditions are always appended
            // at the end.
            filterItems[filterItems.Count - 1].AddButtonVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets the list to one blank condition and removes the filter from the table or from the
        /// collection view.
        /// </summary>
        public void RemoveFilter()
        {
            filterItems.Clear();
            // After Clear the count is always zero, so one blank condition is always added back.
            if (filterItems.Count == 0)
            {
                filterItems.Add(new ExtendedDataGridFilterItem(this));
            }

            if (Table != null)
            {
                // ConfigString is cleared together with the filter, so the stored expression and
                // the view's filter stay in step.
                Table.TableConfigView.ConfigString = null;
                Table.AccessDataView.Filter = null;
                Table.AccessDataView.RaiseDataChanged();
            }
            else
            {
                ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);
                myCollectionView.Filter = null;
            }

        }
     
        /// <summary>
        /// Table mode builds a row-filter expression on the table; otherwise a predicate is
        /// installed on the default collection view.
        /// </summary>
        public void ApplyFilter()
        {
            if (Table != null)
            {
                ApplyFilterOnTableDocument();
            }
            else
            {
                ApplyFilterOnCollectionView();
            }            
        }

        /// <summary>
        /// Replaces any filter on the default view with the given predicate. The FilterItems list
        /// is neither read nor changed.
        /// </summary>
        public void ApplyFilter(Predicate<object> predicate)
        {
            ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);
            if (myCollectionView != null)
            {
                myCollectionView.Filter = predicate;
            }
        }

        /// <summary>
        /// Appends a blank condition joined with AND to the result of the conditions before it. All
        /// but the new last item hide their Add button.
        /// </summary>
        public void AddNewFilterItemAnd()
        {
            FilterItems.Add(new ExtendedDataGridFilterItem(this));
            FilterItems[FilterItems.Count - 1].LogicalOperation = "AND";
            for (int i = 0; i < filterItems.Count - 1; i++)
            {
                filterItems[i].AddButtonVisibility = Visibility.Hidden;
            }
        }
       
        /// <summary>
        /// Works like AddNewFilterItemAnd, but joins the new condition with OR.
        /// </summary>
        public void AddNewFilterItemOr()
        {
            FilterItems.Add(new ExtendedDataGridFilterItem(this));
            FilterItems[FilterItems.Count - 1].LogicalOperation = "OR";
            for (int i = 0; i < filterItems.Count - 1; i++)
            {
                filterItems[i].AddButtonVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the filter panel. Stored conditions are kept only while a filter is active (the
        /// table reports IsFiltered, or the view has a Filter); otherwise the stale conditions are
        /// discarded. At least one blank condition is then guaranteed.
        /// </summary>
        private void AddFilterControl()
        {
            ShowFilterControl = true;
            ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);

            if (Table != null)
            {
                if (Table.AccessDataView.IsFiltered == false)
                {
                    filterItems.Clear();
                }

                if (filterItems.Count == 0)
                {
                    filterItems.Add(new ExtendedDataGridFilterItem(this));
                }
            }
            else
            {
                if (myCollectionView.CanFilter)
                {
                    if (myCollectionView.Filter == null)
                    {
                        filterItems.Clear();
                    }

                    if (filterItems.Count == 0)
                    {
                        filterItems.Add(new ExtendedDataGridFilterItem(this));
                    }
                }
            }
        }

        #region Helper methods

        /// <summary>
        /// Builds a text expression for the table's row filter from FilterItems, in list order.
        /// Values are single-quoted with embedded quotes doubled. Conditions with invalid numeric
        /// values are skipped. For example, "Temp smaller 5" followed by "AND Name contains ab"
        /// gives: Temp &lt; '5' AND Name LIKE '%ab%'.
        /// </summary>
        private void ApplyFilterOnTableDocument()
        {
            if (Table == null)
            {
                return;
            }

            string querry = null;
            string displayName = null;

            for (int i = 0; i < filterItems.Count; i++)
            {
                string Operators = filterItems[i].OperatorCell;
                string value1Column = filterItems[i].ColumnName;

                // Column names that contain a space are wrapped in brackets so the expression
                // parser reads them as one name. Names with other special characters are passed
                // unchanged.
                if (value1Column.Contains(" "))
                    value1Column = "[" + value1Column + "]";

                string value1ColumnCaption = filterItems[i].ColumnCaption;   

                // The item's own LogicalOperation joins it to the expression built so far. It is
                // not used for the first term that is actually added.
                string separator = " " + filterItems[i].LogicalOperation + " ";
                string value1 = string.Empty;
                string value2 = string.Empty;               

                // When DataType is the string type, any non-null value is quoted. In the
                // other branch only non-empty values are quoted.
                if (filterItems[i].DataType == typeof(string))
                {
                    if (filterItems[i].ValueDown != null)
                        value1 = "'" + filterItems[i].ValueDown.ToString().Replace("'", "''") + "'";
                    if (filterItems[i].ValueUp != null)
                        value2 = "'" + filterItems[i].ValueUp.ToString().Replace("'", "''") + "'";
                }
                else
                {
                    if (filterItems[i].ValueDown != null && filterItems[i].ValueDown.ToString().Length > 0)
                        value1 = "'" + filterItems[i].ValueDown.ToString().Replace("'", "''") + "'";
                    if (filterItems[i].ValueUp != null && filterItems[i].ValueUp.ToString().Length > 0)
                        value2 = "'" + filterItems[i].ValueUp.ToString().Replace("'", "''") + "'";

                    //regular expression provera value-a
                    if (filterItems[i].DataType == typeof(double) || filterItems[i].DataType == typeof(System.Int32))
                    {                       
                        // The pattern accepts a quoted optional sign, digits, and at most one
                        // decimal point followed by digits. For example, '-3.5' and '.5' match,
                        // while '1e3' and '3.' do not. A condition that fails is skipped entirely.
                        System.Text.RegularExpressions.Regex regexDataForValidation = new System.Text.RegularExpressions.Regex("^'[-+]?[0-9]*\\.?[0-9]+'$");

                        if (!((value2.Length == 0 || regexDataForValidation.IsMatch(value2)) && (value1.Length == 0 || regexDataForValidation.IsMatch(value1))))
                        {
                            continue;
                        }
                    }
                }

                // "complete" adds no term. Each other operator adds a term only when the values it
                // needs are present.
                if (!Operators.Equals("complete"))
                {
                    if (Operators.Equals("smaller"))
                    {
                        if (value2.Length > 0)
                        {
                            if (querry == null)
                            {
                                querry += value1Column + " < " + value2;
                                displayName += value1ColumnCaption + " smaller " + value2;
                            }
                            else
                            {
                                querry += separator + value1Column + " < " + value2;
                                displayName += separator + value1ColumnCaption + " smaller " + value2;
                            }
                        }

                    }
                    else if (Operators.Equals("equal"))
                    {
                        if (value2.Length > 0)
                        {
                            if (querry == null)
                            {
                                querry += value1Column + " = " + value2;
                                displayName += value1ColumnCaption + " equal " + value2;
                            }
                            else
                            {
                                querry += separator + value1Column + " = " + value2;
                                displayName += separator + value1ColumnCaption + " equal " + value2;
                            }
                        }
                    }
                    else if (Operators.Equals("bigger"))
                    {
                        if (value2.Length > 0)
                        {
                            if (querry == null)
                            {
                                querry += value1Column + " > " + value2;
                                displayName += value1ColumnCaption + " bigger " + value2;
                            }
                            else
                            {
                                querry += separator + value1Column + " > " + value2;
                                displayName += separator + value1ColumnCaption + " bigger " + value2;
                            }
                        }
                    }
                    else if (Operators.Equals("between"))
                    {
                        // "between" needs both bounds, and both comparisons are strict, so the
                        // bound values themselves are excluded.
                        if (value1.Length > 0 && value2.Length > 0)
                        {
                            if (querry == null)
                            {
                                querry += " ( " + value1Column + " > " + value1 + " AND " + value1Column + " < " + value2 + " ) ";
                                displayName += value1ColumnCaption + " between " + value1 + " and " + value2;
                            }
                            else
                            {
                                querry += separator + " ( " + value1Column + " > " + value1 + " AND " + value1Column + " < " + value2 + " ) ";
                                displayName += separator + value1ColumnCaption + " between " + value1 + " and " + value2;
                            }
                        }
                    }
                    else if (Operators.Equals("contains"))
                    {
                        if (value2.Length > 0)
                        {
                            if (querry == null)
                            {
                                // The Substring call strips the surrounding quotes before wrapping
                                // the value in wildcards: 'ab' becomes LIKE '%ab%'. Any doubled
                                // inner quotes are kept.
                                querry += value1Column + " LIKE '%" + value2.Substring(1, value2.Length - 2) + "%'";
                                displayName += value1ColumnCaption + " contains " + value2;
                            }
                            else
                            {
                                querry += separator + value1Column + " LIKE '%" + value2.Substring(1, value2.Length - 2) + "%'";
                                displayName += separator + value1ColumnCaption + " contains " + value2;
                            }
                        }
                    }
                    else if (Operators.Equals("not equal"))
                    {
                        if (value2.Length > 0)
                        {
                            if (querry == null)
                            {
                                querry += value1Column + " <>" + value2;
                                displayName += value1ColumnCaption + " not equal " + value2;
                            }
                            else
                            {
                                querry += separator + value1Column + " <>" + value2;
                                displayName += separator + value1ColumnCaption + " not equal " + value2;
                            }
                        }
                    }
                }

            }

            // A null expression means no usable condition was found. The existing filter and
            // ConfigString are then left untouched rather than cleared.
            if (querry != null)
            {
                // The expression is stored in the table configuration as well as applied to the
                // view, and RaiseDataChanged notifies listeners.
                Table.TableConfigView.ConfigString = querry;
                Table.AccessDataView.Filter = querry;
                Table.AccessDataView.RaiseDataChanged();
            }
        }

        /// <summary>
        /// Installs a predicate that the view runs for every item on each refresh. The lambda reads
        /// filterItems each time it runs, so edits to the conditions take effect at the next
        /// refresh without calling this method again.
        /// </summary>
        private void ApplyFilterOnCollectionView()
        {
            ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);
            string Operators = string.Empty;
            string logicalOperation = string.Empty;
            string value1 = string.Empty;
            string value2 = string.Empty;

            Type dataType = null;

            // The variables declared above are shared by every call of the predicate and reset for
            // each condition.
            myCollectionView.Filter = (item) =>
            {
                // Starting from true means the first condition's result passes straight through
                // when it is joined with AND or has no operation.
                bool accepted = true;

                for (int i = 0; i < filterItems.Count; i++)
                {
                    Operators = filterItems[i].OperatorCell;
                    logicalOperation = filterItems[i].LogicalOperation;
                    value1 = string.Empty;
                    value2 = string.Empty;
                    dataType = filterItems[i].DataType;

                    if (dataType == typeof(string))
                    {
                        if (filterItems[i].ValueDown != null)
                            value1 = filterItems[i].ValueDown.ToString();
                        if (filterItems[i].ValueUp != null)
                            value2 = filterItems[i].ValueUp.ToString();                      
                    }
                    else
                    {
                        if (filterItems[i].ValueDown != null && filterItems[i].ValueDown.ToString().Length > 0)
                            value1 = filterItems[i].ValueDown.ToString();
                        if (filterItems[i].ValueUp != null && filterItems[i].ValueUp.ToString().Length > 0)
                            value2 = filterItems[i].ValueUp.ToString();

                        if (dataType == typeof(double) || dataType == typeof(System.Int32))
                        {                           
                            //regular expression provera value-a
                            System.Text.RegularExpressions.Regex regexDataForValidation = new System.Text.RegularExpressions.Regex("^'[-+]?[0-9]*\\.?[0-9]+'$");

                            // The raw values are wrapped in quotes here only so the same pattern
                            // as in table mode can check them. For example, "12.5" is tested as
                            // "'12.5'".
                            if (!((value2.Length == 0 || regexDataForValidation.IsMatch("'" + value2 +"'")) && (value1.Length == 0 || regexDataForValidation.IsMatch("'" + value1 + "'"))))
                            {
                                continue;
                            }
                        }
                    }

                    // The column is found by reflection on the item's type. Items without a public
                    // property of that name are not tested against this condition.
                    PropertyInfo property = item.GetType().GetProperty(filterItems[i].ColumnName);
                    if (property != null)
                    {
                        double itemDoubleValue = 0;
                        string itemStringValue = string.Empty;

                        // Int32 and double properties are compared as doubles; everything else is
                        // compared by its ToString text.
                        if (property.PropertyType == typeof(System.Int32) || property.PropertyType == typeof(double))
                        {
                            itemDoubleValue = Convert.ToDouble(property.GetValue(item, null));
                        }
                        else
                        {
                            itemStringValue = property.GetValue(item, null).ToString();
                        }
                        
                        bool conditionMet = true;

                        //Double value || string value
                        switch (Operators)
                        {
                            // "complete" skips the combine step, so the condition has no effect on
                            // the result.
                            case "complete":
                                continue;
                            case "equal":

                                if (property.PropertyType == typeof(System.Int32) || property.PropertyType == typeof(double))
                                    conditionMet = (itemDoubleValue == Convert.ToDouble(value2));
                                else conditionMet = (itemStringValue.Equals(value2.ToString()));
                                break;

                            case "bigger":
                                conditionMet = (itemDoubleValue > Convert.ToDouble(value2));
                                break;

                            case "smaller":
                                conditionMet = (itemDoubleValue < Convert.ToDouble(value2));
                                break;

                            case "between":

                                // As in table mode, both bounds are exclusive: with bounds 1 and
                                // 5, the value 5 fails.
                                if (itemDoubleValue > Convert.ToDouble(value1) && (itemDoubleValue < Convert.ToDouble(value2)))
                                {
                                    break;
                                }
                                else
                                {
                                    conditionMet = false;
                                    break;
                                }
                            case "contains":
                                conditionMet = (itemStringValue.Contains(value2.ToString()));
                                break;

                            case "not equal":
                                conditionMet = ( !itemStringValue.Equals(value2.ToString()));
                                break;
                        }

                        // Results are combined strictly left to right, with no precedence between
                        // AND and OR. For conditions A (false), OR B (true), AND C (false): true
                        // && false = false, then false || true = true, then true && false = false.
                        if (logicalOperation == null || logicalOperation.Equals("AND"))
                        {
                            accepted = accepted && conditionMet;
                        }
                        else
                        {
                            accepted = accepted || conditionMet;
                        }
                    }
                }

                return accepted;
            };
        }

        #endregion
       
        #endregion
        
        #region Routed commands

        /// <summary>
        /// Most commands are matched by object identity. ClearSorting and the three alignment
        /// commands are matched by their RoutedUICommand text instead. Column commands pass the
        /// clicked header as the parameter, and FindColumn resolves it.
        /// </summary>
        public void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.SortAscending)
            {
                SortAscendingColumn(e.Parameter);
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.SortDescending)
            {
                SortDescending(e.Parameter);
            }
            else if (((e.Command as RoutedUICommand)).Text.Equals("ClearSorting"))
            {
                ClearSorting();
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.InsertNewRow)
            {
                InsertNewRow(e.Parameter);
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.InsertNewColumnWnd)
            {
                InsertNewColumnWnd(e.Parameter);
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.SortWindow)
            {
                SortWindow();
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.DeleteRowsRange)
            {
                DeleteRowsRangeWindow();
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.AddFilterControl)
            {
                AddFilterControl();
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.ChangeColumnNameWindow)
            {
                ChangeColumnNameWnd(e.Parameter);
            }
            else if 
                (((e.Command as RoutedUICommand)).Text.Equals("AlignCenterColumn"))
            {
                AlignCenterColumn(e.Parameter);
            }
            else if (((e.Command as RoutedUICommand)).Text.Equals("AlignLeftColumn"))
            {
                AlignLeftColumn(e.Parameter);
            }
            else if (((e.Command as RoutedUICommand)).Text.Equals("AlignRightColumn"))
            {
                AlignRightColumn(e.Parameter);
            }
            else if (e.Command == Zenlelio.Micro.Application.ExtendedCommands.FitWidthColumn)
            {
                FitWidthColumn(e.Parameter);
            }
        }

        #endregion

        #region Copy, Paste operations

        /// <summary>
        /// Marks the query as handled so it does not travel further up the tree.
        /// </summary>
        protected virtual void OnCanExecutePaste(CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = this.CurrentCell != null;
            args.Handled = true;
        }

        /// <summary>
        /// The class binding delivers the grid as target, and this forwards to the overridable
        /// instance method.
        /// </summary>
        private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
        {
            ExtendedDataGridControl dataGrid = (ExtendedDataGridControl)target;
            dataGrid.OnCanExecutePaste(args);
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);

            var propertyType = e.PropertyType;
            ExtendedColumnHeader headerOfColumn = new ExtendedColumnHeader();
            headerOfColumn.HeaderText = e.Column.Header.ToString();
            headerOfColumn.ColumnKey = e.Column.Header.ToString();
            // The column is not yet in Columns, so Count + 1 is its 1-based position: the first
            // generated column gets "A" and colorScheme[0].
            headerOfColumn.Letter = ConvertToLetter(this.Columns.Count + 1);
            headerOfColumn.Color = new SolidColorBrush(colorScheme[this.Columns.Count]);

            if (propertyType == typeof(bool))
            {
                // Bool properties become check-box columns that keep the generated binding.
                DataGridBoundColumn dgBoundColumn = new ExtendedCheckBoxColumn();
                dgBoundColumn.Binding = (e.Column as DataGridBoundColumn).Binding;
                e.Column = dgBoundColumn;
            }
            else if (propertyType == typeof(double) || propertyType == typeof(System.Int32) || propertyType == typeof(string))
            {
                DataGridBoundColumn dgBoundColumn = new ExtendedTextColumn();

                Style editErrorStyle = this.TryFindResource("editErrorStyle") as Style;
                if (editErrorStyle != null)
                    dgBoundColumn.EditingElementStyle = editErrorStyle;

                // Numeric columns get the formatted binding, while string columns keep the
                // generated one. Other property types keep the generated column unchanged.
                if (propertyType == typeof(double) || propertyType == typeof(System.Int32))
                {   
                    dgBoundColumn.Binding = GetFormattedTextBinding((e.Column as DataGridBoundColumn).Binding);
                }
                else
                {   
                    dgBoundColumn.Binding = (e.Column as DataGridBoundColumn).Binding;
                }
                e.Column = dgBoundColumn;
            }

            // String columns align left, Int32 centre and double right. Other types get no cell
            // style.
            if (propertyType == typeof(string))
            {
                headerOfColumn.TextAlignment = HorizontalAlignment.Left;
                e.Column.CellStyle = this.TryFindResource("leftHorizontalAlignmentDataGridCell") as Style;
            }
            else if (propertyType == typeof(System.Int32))
            {
                headerOfColumn.TextAlignment = HorizontalAlignment.Center;
                e.Column.CellStyle = this.TryFindResource("centerHorizontalAlignmentDataGridCell") as Style;
            }
            else if (propertyType == typeof(double))
            {
                headerOfColumn.TextAlignment = HorizontalAlignment.Right;
                e.Column.CellStyle = this.TryFindResource("rightHorizontalAlignmentDataGridCell") as Style;
            }

            if (Table != null)
            {
                // The header text generated from the property name is used as the lookup key for
                // the caption and unit in the table configuration. ColumnKey keeps that name for
                // sorting and filtering.
                headerOfColumn.HeaderText = Table.TableConfigView.Columns[headerOfColumn.HeaderText].ColumnCaption;
                headerOfColumn.ColumnUnit = Table.TableConfigView.Columns[headerOfColumn.ColumnKey].ColumnUnit;
            }

            e.Column.Header = headerOfColumn;
            e.Column.CanUserSort = true;
            e.Column.MinWidth = 100;
        }
        
        /// <summary>
        /// Pastes parsed clipboard rows starting at the current item and, unless whole rows are
        /// selected, at the current column. Text is written into the items one cell at a time. When
        /// the grid allows adding rows, missing rows are added as the paste reaches the end.
        /// Sorting is cleared afterwards.
        /// </summary>
        protected virtual void OnExecutedPaste(ExecutedRoutedEventArgs args)
        {
            List<string[]> clipboardData = ClipboardHelper.ParseClipboardData();

            if (clipboardData == null)
                return;

            bool addNewItem = false; // by default no items need to be added

            int minRowIndex = this.Items.IndexOf(this.CurrentItem);
            int maxRowIndex = this.Items.Count - 1;
            // With full-row selection there is no current column to start from, so pasting always
            // starts at the first column.
            int minColumnIndex = this.SelectionUnit != DataGridSelectionUnit.FullRow ? this.Columns.IndexOf(this.CurrentColumn) : 0;
            int maxColumnIndex = this.Columns.Count - 1;

            for (int rowIndex = 0, i = minRowIndex; i <= maxRowIndex && rowIndex < clipboardData.Count; i++, rowIndex++)
            {
                // append new item
                if (this.CanUserAddRows && i == maxRowIndex)
                {
                    ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(Items);
                    IEditableCollectionView view = myCollectionView as IEditableCollectionView;

                    if (view != null)
                    {
                        addNewItem = true;
                        view.AddNew();
                        view.CommitNew();


                        // The upper bound grows only while clipboard rows remain, so the paste
                        // adds no more rows than it needs.
                        if ((rowIndex + 1) < clipboardData.Count)
                            maxRowIndex = this.Items.Count - 1;
                    }
                    view.CommitEdit();

                }
                else if (i == maxRowIndex)
                {
                    continue;
                }

                // j runs over display positions, so the columns are filled in the order the user
                // sees them. Clipboard cells that fall beyond the grid's columns are dropped.
                for (int col = 0, j = minColumnIndex; j <= maxColumnIndex && col < clipboardData[rowIndex].Length; j++, col++)
                {
                    DataGridColumn dgColumn = this.ColumnFromDisplayIndex(j);

                    string bindingPath = ((dgColumn as DataGridBoundColumn).Binding as Binding).Path.Path;

                    #region Paste to row view

                    object clipRow = this.Items[i];

                    Type type = clipRow.GetType();
                    object value = clipboardData[rowIndex][col];
                    // For typed items the text is converted with Convert.ChangeType to the
                    // property's type and set by reflection. If the conversion or the assignment
                    // fails, the old value stays in place.
                    PropertyInfo prop = type.GetProperty(bindingPath);
                    if (prop != null)
                    {
                        try
                        {
                            object parsedValue = Convert.ChangeType(value, prop.PropertyType);
                            type.GetProperty(bindingPath).SetValue(clipRow, parsedValue, null);
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    else
                    {
                        // For rows without such a property, the text is written to data column j
                        // of the DataRowView. This assumes display position j matches the data
                        // column index. Failures are ignored.
                        try
                        {
                            (clipRow as DataRowView)[j] = value;
                        }
                        catch (Exception ex)
                        {

                        }
                    }

                    #endregion
                }
            }

            // Commits any edit the grid has open, so pasted values are not left pending.
            CommitEdit();

            // Reselect the cells scoping outside of DataGrid

            if (addNewItem)
            {
                // After rows have been added, the selection is reset to the starting cell (or
                // row), and the items are refreshed so the new rows appear.
                this.UnselectAll();
                this.UnselectAllCells();
                this.CurrentItem = this.Items[minRowIndex];
                if (this.SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    this.SelectedItem = this.Items[minRowIndex];
                }
                else if (this.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader || this.SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    this.SelectedCells.Add(new DataGridCellInfo(this.Items[minRowIndex], this.Columns[minColumnIndex]));
                }

                this.Items.Refresh();
            }

            // Sorting is always cleared after a paste: both the sort descriptions and the header
            // arrows are reset. The loop expects every column to be a DataGridBoundColumn.
            this.Items.SortDescriptions.Clear();
            foreach (DataGridBoundColumn column in this.Columns)
            {
                column.SortDirection = null;
            }
        }

        /// <summary>
        /// Static forwarder for the class-level Paste binding; the target is always this control
        /// type.
        /// </summary>
        private static void OnExecutedPaste(object target, ExecutedRoutedEventArgs args)
        {
            ExtendedDataGridControl dataGrid = (ExtendedDataGridControl)target;
            dataGrid.OnExecutedPaste(args);
        }

        #endregion

        /// <summary>
        /// Reports any command it is attached to as executable and stops the query from bubbling
        /// further.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Asks for confirmation before the built-in delete runs. Marking the event handled during
        /// the preview stops the delete from executing.
        /// </summary>
        private void ExtendedDataGrid_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == System.Windows.Controls.DataGrid.DeleteCommand)
            {                
                if (MessageBox.Show("Are you sure you want to delete?", "Please confirm.", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    e.Handled = true; // cancel the delete command
                }
            }
        }
        /// <summary>
        /// Gives each row a 1-based number from its container index. Recycled containers are
        /// renumbered each time they load.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// Returns null until containers are generated, and also for rows that are virtualized out
        /// of view.
        /// </summary>
        private DataGridRow GetRowItem(int index)
        {
            if (this.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return this.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        /// <summary>
        /// Adds back the cells captured by GetSelectedCell and skips any already selected. A null
        /// or empty list does nothing.
        /// </summary>
        private void SelectCells(List<DataGridCellInfo> selectedCells)
        {
            if (selectedCells != null && selectedCells.Count > 0)
            {
                for (int i = 0; i < selectedCells.Count; i++)
                {
                    if (!this.SelectedCells.Contains(selectedCells[i]))
                    {
                        this.SelectedCells.Add(selectedCells[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Copies SelectedCells into a new list, so the snapshot is unaffected when the grid's
        /// selection changes during a sort or refresh. Returns null when nothing is selected.
        /// </summary>
        private List<DataGridCellInfo> GetSelectedCell()
        {
            if (this.SelectedCells != null && this.SelectedCells.Count > 0)
            {
                List<DataGridCellInfo> selectedCells = new List<DataGridCellInfo>();

                for (int i = 0; i < this.SelectedCells.Count; i++)
                {
                    selectedCells.Add(this.SelectedCells[i]);
                }

                return selectedCells;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription even though the
        /// constructor already subscribed and Loaded can fire more than once.
        /// </summary>
        private void ExtendedDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Columns != null)
            {
                this.Columns.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
                this.Columns.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
            }
        }
    }
}
