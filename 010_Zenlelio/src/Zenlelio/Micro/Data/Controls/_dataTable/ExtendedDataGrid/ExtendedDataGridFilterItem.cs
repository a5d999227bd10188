/*
 * Holds one filter condition of an ExtendedDataGridControl: the chosen column, a comparison
 * operator and up to two values, plus the visibility and label text the filter row template binds
 * to. Choosing a column finds its data type from the first item's bound property or from the
 * grid's Table column, then swaps in the string or number operator list and selects its "complete"
 * entry. Choosing an operator recomputes which value boxes and connecting label are visible. The
 * operator lists must be filled before any column is set, because that path picks entries by
 * position.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid
{
    public class ExtendedDataGridFilterItem : BindableObject
    {
        #region Private Vars

        /// <summary>
        /// The list the operator combo box shows; UpdatePropertyInSelection replaces it with
        /// stringFilterOperators or numberFilterOperators itself, which UpdateElementVisibility
        /// relies on when it checks it against numberFilterOperators.
        /// </summary>
        private MetadataListItemCollection operatorCellListItems = new MetadataListItemCollection();
        private MetadataListItemCollection stringFilterOperators = new MetadataListItemCollection();
        private MetadataListItemCollection numberFilterOperators = new MetadataListItemCollection();

        /// <summary>
        /// An empty placeholder until a column's type or a stored operator selects a real entry.
        /// </summary>
        private MetadataListItem operatorCellListItem = new MetadataListItem();

        /// <summary>
        /// Supplies the columns, the first item and the Table used to find a column's data type.
        /// </summary>
        private readonly ExtendedDataGridControl extendedDataGrid;

        private string columnName;
        private string operatorCell;
        private string logicalOperation;
        private Visibility visibilityDown;
        private Visibility visibilityUp;
        private Visibility visibilityLabel;
        private Visibility addButtonVisibility;
        private string labelContent;
        private object valueDown;
        private object valueUp;
        /// <summary>
        /// Set from the selected column in UpdatePropertyInSelection; only string and the numeric
        /// types int, double and float select an operator list.
        /// </summary>
        private Type dataType;

        /// <summary>
        /// Sort-related state; each setter routes through OnSelectionPropertyChanged, so while no
        /// column is selected the sort toggle is disabled again.
        /// </summary>
        bool isSortToggleButtonEnabled = true;
        SortToggleButtonState sortState;
        string labelSortContent = Localizer.Instance.GetString("DataTableSortWindow_SortBy", "Sort by");
        Visibility visibilityAddSortToggleButton;

        private DataGridColumn selectedColumn;

        #endregion Private Vars

        #region Constructor

        /// <summary>
        /// The operator lists are filled first because selecting the first column immediately
        /// indexes them at position 3 or 4; a grid with no columns leaves SelectedColumn null.
        /// </summary>
        public ExtendedDataGridFilterItem(ExtendedDataGridControl extendedDataGrid) 
        {
            this.extendedDataGrid = extendedDataGrid;

            this.SetFilterDataTypeOperators();

            if ((this.Columns != null) && (this.Columns.Count > 0))
            {
                this.SelectedColumn = Columns[0];
            }
            
        }

        public ExtendedDataGridFilterItem(ExtendedDataGridControl extendedDataGrid, string selectedColumnName, string operatorCell, object valueDown, object valueUp)
        {
            this.extendedDataGrid = extendedDataGrid;

            this.SetFilterDataTypeOperators();

            // An empty name leaves SelectedColumn null, so the operator list stays the initial
            // empty one.
            if (!string.IsNullOrEmpty(selectedColumnName))
            {
                // Matches on ExtendedColumnHeader.ColumnKey and falls back to the first column
                // when no header matches; this assignment also chooses the operator list for the
                // column's type, which the lookups below search.
                this.SelectedColumn = this.extendedDataGrid.Columns.FirstOrDefault(column => (column.Header is ExtendedColumnHeader) && ((ExtendedColumnHeader)column.Header).ColumnKey == selectedColumnName)
                    ?? this.extendedDataGrid.Columns.FirstOrDefault();
            }

            // Symbols map to entries of that list: "<" to smaller, "=" to equal, "LIKE" to
            // contains, "<>" to not equal, each keeping its value in ValueUp. An unknown symbol
            // keeps the column's default "complete", and if a lookup returns null the setter
            // ignores it and the default stays too.
            switch (operatorCell)
            {
                case "<":
                    this.OperatorCellListItem = this.OperatorCellListItems.GetAtValue("smaller");
                    this.ValueUp = valueUp;
                    break;
                case ">":
                    // ">" with a non-empty lower value means a range: valueDown 5 and valueUp 10
                    // become "between" with 5 in ValueDown and 10 in ValueUp; without it the entry
                    // is "bigger" with ValueUp only.
                    if ((valueDown != null) && !string.IsNullOrEmpty(valueDown.ToString()))
                    {
                        this.OperatorCellListItem = this.OperatorCellListItems.GetAtValue("between");
                        this.ValueDown = valueDown;
                    }
                    else
                    {
                        this.OperatorCellListItem = this.OperatorCellListItems.GetAtValue("bigger");
                    }
                    this.ValueUp = valueUp;
                    break;
                case "=":
                    this.OperatorCellListItem = this.OperatorCellListItems.GetAtValue("equal");
                    this.ValueUp = valueUp;
                    break;
                case "LIKE":
                    this.OperatorCellListItem = this.OperatorCellListItems.GetAtValue("contains"); ;
                    this.ValueUp = valueUp;
                    break;
                case "<>":
                    this.OperatorCellListItem = this.OperatorCellListItems.GetAtValue("not equal");
                    this.ValueUp = valueUp;
                    break;
                default:
                    break;
            }
        }

        #endregion Constructor

        #region Internal Properties

        /// <summary>
        /// Returns the grid's own column collection, so the column combo box lists exactly the
        /// grid's columns.
        /// </summary>
        public ObservableCollection<DataGridColumn> Columns
        {
            get
            {
                return this.extendedDataGrid.Columns;
            }
        }

        public DataGridColumn SelectedColumn
        {
            get 
            {
                return this.selectedColumn; 
            }
            // No equality check: assigning the same column again still reruns the type lookup and
            // resets the operator to the list's "complete" entry. The "ColumnName" notification
            // below is what triggers that lookup.
            set 
            {
                this.selectedColumn = value;

                // update OperatorCell by DataType
                this.OnSelectionPropertyChanged("SelectedColumn");

                // update OperatorCell by DataType
                this.OnSelectionPropertyChanged("ColumnName");
            }
        }

        #endregion Internal Properties

        #region Public Properties

        public string ColumnName
        {
            get 
            {
                // The getter always reads the key from the selected column's header, whatever the
                // stored columnName holds; setting a new name only reruns the type lookup for the
                // selected column.
                return (this.selectedColumn.Header as ExtendedColumnHeader).ColumnKey;
            }
            set 
            {
                if (this.columnName != value)
                {
                    this.columnName = value;

                    // update OperatorCell by DataType
                    this.OnSelectionPropertyChanged("ColumnName");
                }
            }
        }

        public SortToggleButtonState SortState
        {
            get { return this.sortState; }
            set 
            { 
                if (this.sortState != value)
                {
                    this.sortState = value;

                    this.OnSelectionPropertyChanged("SortState");
                }

            }
        }

        public bool IsSortToggleButtonEnabled
        {
            get { return this.isSortToggleButtonEnabled; }
            set 
            { 
                // The equality check also ends the recursion when no column is selected:
                // UpdatePropertyInSelection sets this to false, which raises another selection
                // change, which sets false again without a change.
                if (this.isSortToggleButtonEnabled != value)
                {
                    this.isSortToggleButtonEnabled = value;

                    this.OnSelectionPropertyChanged("IsSortToggleButtonEnabled");
                } 
            }
        }

        public string LabelSortContent
        {
            get { return this.labelSortContent; }
            set 
            { 
                if (this.labelSortContent != value)
                {
                    this.labelSortContent = value;

                    this.OnSelectionPropertyChanged("LabelSortContent");
                }
            }
        }

        public Visibility VisibilityAddSortToggleButton
        {
            get { return this.visibilityAddSortToggleButton; }
            set 
            { 
                if (this.visibilityAddSortToggleButton != value)
                {
                    this.visibilityAddSortToggleButton = value;

                    this.OnSelectionPropertyChanged("VisibilityAddSortToggleButton");
                }
            }
        }

        public string ColumnCaption
        {
            get 
            {
                return (this.selectedColumn.Header as ExtendedColumnHeader).HeaderText;
            }
        }

        public Type DataType
        {
            get { return this.dataType; }
            set 
            { 
                if (this.dataType != value)
                {
                    this.dataType = value;
                }
            }
        }

        public string LogicalOperation
        {
            get { return this.logicalOperation; }
            set 
            { 
                if (this.logicalOperation != value)
                {
                    this.logicalOperation = value;
                }
            }
        }
        public string OperatorCell
        {
            get { return this.operatorCell; }
            set 
            { 
                if (this.operatorCell != value)
                {
                    this.operatorCell = value;
                    // Routed through OnSelectionPropertyChanged so every operator change
                    // recomputes which value boxes and label are visible.
                    this.OnSelectionPropertyChanged("OperatorCell");
                }
            }
        }

        public object ValueDown
        {
            get { return this.valueDown; }
            set 
            { 
                if (this.valueDown != value)
                {
                    this.valueDown = value;

                    this.OnPropertyChanged("ValueDown");
                }
            }
        }

        public object ValueUp
        {
            get { return this.valueUp; }
            set 
            { 
                if (this.valueUp != value)
                {
                    this.valueUp = value;

                    this.OnPropertyChanged("ValueUp");
                }
            }
        }

        public Visibility VisibilityDown
        {
            get { return this.visibilityDown; }
            set 
            { 
                if (this.visibilityDown != value)
                {
                    this.visibilityDown = value;
                    this.OnPropertyChanged("VisibilityDown");
                }
            }
        }

        public Visibility VisibilityUp
        {
            get { return this.visibilityUp; }
            set 
            { 
                if (this.visibilityUp != value)
                {
                    this.visibilityUp = value;
                    this.OnPropertyChanged("VisibilityUp");
                }
            }
        }

        public Visibility VisibilityLabel
        {
            get { return this.visibilityLabel; }
            set 
            { 
                if (this.visibilityLabel != value)
                {
                    this.visibilityLabel = value;
                    this.OnPropertyChanged("VisibilityLabel");
                }
            }
        }

        public string LabelContent
        {
            get { return this.labelContent; }
            set 
            { 
                if (this.labelContent != value)
                {
                    this.labelContent = value;
                    this.OnPropertyChanged("LabelContent");
                }
            }
        }

        public Visibility AddButtonVisibility
        {
            get { return this.addButtonVisibility; }
            set 
            { 
                if (this.addButtonVisibility != value)
                {
                    this.addButtonVisibility = value;
                    this.OnPropertyChanged("AddButtonVisibility");
                }
            }
        }

        public MetadataListItemCollection OperatorCellListItems
        {
            get { return this.operatorCellListItems; }
            set 
            {
                // A null list is ignored and the previous one kept.
                if (value != null)
                {
                    this.operatorCellListItems = value;
                    this.OnPropertyChanged("OperatorCellListItems");
                }
            }
        }

        public MetadataListItem OperatorCellListItem
        {
            get { return this.operatorCellListItem; }
            set
            {
                // OperatorCell is set before the item is stored, so the visibility refresh it
                // triggers runs first; a null item is ignored, and a non-null one always notifies,
                // even if unchanged.
                if (value != null)
                {
                    this.OperatorCell = value.Value as string;
                    this.operatorCellListItem = value;
                    this.OnPropertyChanged("OperatorCellListItem");
                }
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Fills <see cref="OperatorCell">OperatorCell</see> items on <see cref="SelectedColumn">Column</see> changes depending by its DataType.
        /// </summary>
        /// <param name="name"></param>
        private void OnSelectionPropertyChanged(string name)
        {
            // Dependent state is updated before notifying, so bound views already see the new
            // operators and visibility when they react.
            UpdatePropertyInSelection(name);
            OnPropertyChanged(name);
        }

        private void UpdatePropertyInSelection(string name)
        {
            // With no column selected there is no type to compare against, so only the sort toggle
            // is disabled.
            if (this.SelectedColumn == null)
            {
                this.IsSortToggleButtonEnabled = false;
                return;
            }
            // Determines the DataType and the operators depending on the changed property
            switch (name)
            {
                // Column changed: the data type is taken from the first item's property named
                // after the column binding's path, so a binding path "Price" reads the type of the
                // item's Price property. This needs a DataGridBoundColumn whose Binding has a
                // path.
                case "ColumnName":
                    DataGridBoundColumn col = this.selectedColumn as DataGridBoundColumn;

                    string colName = (col.Binding as System.Windows.Data.Binding).Path.Path;
                    object o = (this.extendedDataGrid.Items.Count > 0) ? this.extendedDataGrid.Items[0] : null;

                    PropertyInfo prop = (o != null) ? o.GetType().GetProperty(colName) : null;
                    if (prop != null)
                    {
                        dataType = prop.PropertyType;
                    }
                    else if (this.extendedDataGrid.Table != null)
                    {
                        // Used when there are no items or the item has no such property; with
                        // neither source the previous dataType is kept.
                        string columnKey = ((ExtendedColumnHeader)(this.selectedColumn.Header)).ColumnKey;
                        this.dataType = this.extendedDataGrid.Table.Columns[columnKey].DataType;
                    }

                    // refresh FilterFlaots
                    this.UpdateElementVisibility();

                    // Fila the Items in the OperatorCellCombobox with Operators
                    if (dataType == typeof(string))
                    {
                        // UpdateElementVisibility above ran against the old list and operator;
                        // setting OperatorCellListItem here changes OperatorCell and refreshes
                        // visibility for the new list. Index 3 of the string list and index 4 of
                        // the number list are both "complete", by the order in
                        // SetFilterDataTypeOperators.
                        this.OperatorCellListItems = this.stringFilterOperators;
                        this.OperatorCellListItem = this.operatorCellListItems[3];
                    }
                    // Any other type, such as bool or DateTime, matches neither branch and keeps
                    // the previous list and operator.
                    if ((dataType == typeof(int)) || (dataType == typeof(double)) || (dataType == typeof(float)) || (dataType == typeof(Single)))
                    {
                        this.OperatorCellListItems = this.numberFilterOperators;
                        this.OperatorCellListItem = this.operatorCellListItems[4];
                    }
                    // A column with a determined type re-enables the sort toggle.
                    this.IsSortToggleButtonEnabled = true;
                    break;
                case "OperatorCell":
                    // refresh FilterFlaots
                    this.UpdateElementVisibility();
                    break;
                default:
                    break;
            }
        }

        private void UpdateElementVisibility()
        {
            // Positions refer to the order in SetFilterDataTypeOperators; if the lookup yields no
            // item of this list, pos is -1, which shows the upper box and a label ("and" for
            // numbers, "to" for strings).
            MetadataListItem operatorItem = this.operatorCellListItems.GetAtValue(this.OperatorCell);

            int pos = this.operatorCellListItems.IndexOf(operatorItem);

            // Number positions: 0 smaller, 1 equal, 2 bigger, 3 between, 4 complete. Only
            // "between" shows the lower value box, and "complete" hides the label and upper box,
            // leaving no input.
            if (this.operatorCellListItems.Equals(this.numberFilterOperators))
            {
                // between for numeric type: value1< >value2
                // smaller:                  value< >nothing
                // smaller:                  value< >nothing
                // between:                  value< >and< >value
                //  element visibility
                if (pos == 3)
                {
                    this.VisibilityDown = Visibility.Visible;
                }
                else
                {
                    this.VisibilityDown = Visibility.Hidden;
                }
                if (pos == 4)
                {
                    this.VisibilityUp = Visibility.Hidden;
                }
                else
                {
                    this.VisibilityUp = Visibility.Visible;
                }
                if (pos == 4)
                {
                    this.VisibilityLabel = Visibility.Hidden;
                }
                else
                {
                    this.VisibilityLabel = Visibility.Visible;

                    //  lable content
                    if ((pos == 0) || (pos == 2))
                    {
                        // Labels make the row read as a phrase: "smaller than", "bigger than",
                        // "equal to", "between x and y".
                        this.LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentThan", "than");
                    }
                    else if ((pos == 1))
                    {
                        this.LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentTo", "to");
                    }
                    else
                    {
                        this.LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentAnd", "and");
                    }
                }
            }
            else
            {
                // between and complete for string/bool type: value< >to< >value
                // equal for string/bool type:                value< >nothing
                this.VisibilityDown = Visibility.Hidden;

                // String positions: 0 contains, 1 equal, 2 not equal, 3 complete, and the lower
                // box is never shown. "contains" shows only the upper box, "equal" and "not equal"
                // add the label "to", and "complete" shows nothing.
                if ((pos == 0) || (pos == 3))
                {
                    this.VisibilityLabel = Visibility.Hidden;
                }
                else
                {
                    this.VisibilityLabel = Visibility.Visible;
                    this.LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentTo", "to");
                }
                if (pos == 3)
                {
                    this.VisibilityUp = Visibility.Hidden;
                }
                else
                {
                    this.VisibilityUp = Visibility.Visible;
                }
            }

        }

        /// <summary>
        /// Sets OperatorCell items for certain datatypes.
        /// </summary>
        private void SetFilterDataTypeOperators()
        {
            // int, double, float, single
            this.numberFilterOperators.Add(new MetadataListItem("smaller", Localizer.Instance.GetString("DataTableFilterCustomControl_Smaller", "smaller")));
            // Entries are appended in the order the positional checks expect, smaller at 0 through
            // complete at 4; reordering or inserting shifts the indices 3 and 4 and the pos tests
            // in UpdateElementVisibility. Each call appends again, so it runs once per
            // constructor.
            this.numberFilterOperators.Add(new MetadataListItem("equal", Localizer.Instance.GetString("DataTableFilterCustomControl_Equal", "equal")));
            this.numberFilterOperators.Add(new MetadataListItem("bigger", Localizer.Instance.GetString("DataTableFilterCustomControl_Bigger", "bigger")));
            this.numberFilterOperators.Add(new MetadataListItem("between", Localizer.Instance.GetString("DataTableFilterCustomControl_Between", "between")));
            this.numberFilterOperators.Add(new MetadataListItem("complete", Localizer.Instance.GetString("DataTableFilterCustomControl_Complete", "complete")));

            // string
            this.stringFilterOperators.Add(new MetadataListItem("contains", Localizer.Instance.GetString("DataTableFilterCustomControl_Contains", "contains")));
            // String list order: contains 0, equal 1, not equal 2, complete 3.
            this.stringFilterOperators.Add(new MetadataListItem("equal", Localizer.Instance.GetString("DataTableFilterCustomControl_Equal", "equal")));
            this.stringFilterOperators.Add(new MetadataListItem("not equal", Localizer.Instance.GetString("DataTableFilterCustomControl_NotEqual", "not equal")));
            this.stringFilterOperators.Add(new MetadataListItem("complete", Localizer.Instance.GetString("DataTableFilterCustomControl_Complete", "complete")));

        } 

        #endregion Private Methods

    }
}
