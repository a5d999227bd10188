/*
 * Holds one filter-and-sort condition for the data grid: the chosen column, a comparison operator,
 * up to two values, the sort direction and which of its input controls are visible. Selecting a
 * column raises a ColumnName change, which picks the operator list by the column's data type (text
 * or number), defaults the operator to "complete" and recomputes visibility. Choosing an operator
 * item sets OperatorCell, which again recomputes which value boxes and linking label show. The
 * second constructor rebuilds a condition from a stored column name, operator symbol and bound
 * values by mapping the symbol back onto an operator item.
 */
using System;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Data.Controls;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// A view model of a filter
    /// </summary>
    public class DataTableFilterItem : BindableObject
    {
        readonly DataGridViewModel dataGridViewModel;
        
        /// <summary>
        /// The operator lists must be filled before any column is selected, because column
        /// selection indexes into them. A new item starts on the first column when one exists.
        /// </summary>
        public DataTableFilterItem(DataGridViewModel dataGridViewModel)
        {
            this.dataGridViewModel = dataGridViewModel;
            SetFilterDataTypeOperators();
            if (Columns != null && Columns.Count > 0)
            {
                SelectedColumn = Columns[0];
            }
        }

        /// <summary>
        /// Recreates a saved condition. The column is selected first, so the operator lookups below
        /// run against the list matching its data type. Without a column name, the active list is
        /// still the empty initial collection.
        /// </summary>
        public DataTableFilterItem(DataGridViewModel dataGridViewModel, string selectedColumnName, string operatorCell, object valueDown, object valueUp)
        {
            this.dataGridViewModel = dataGridViewModel;
            SetFilterDataTypeOperators();
            if (!string.IsNullOrEmpty(selectedColumnName))
            {
                SelectedColumn = this.dataGridViewModel.DataTableConfigView.Columns[selectedColumnName];
            }
            switch (operatorCell)
            {
                // "<" keeps its single bound in ValueUp, the box that stays visible for the
                // "smaller" operator.
                case "<": OperatorCellListItem = OperatorCellListItems.GetAtValue("smaller");
                    ValueUp = valueUp;
                    break;

                // ">" with a non-empty lower bound is read as "between", with ValueDown as the
                // lower and ValueUp as the upper bound; otherwise it is "bigger" with its bound in
                // ValueUp. A symbol not listed here leaves the column's default operator in place.
                case ">": if(valueDown != null && !string.IsNullOrEmpty(valueDown.ToString()))
                        {
                            OperatorCellListItem = OperatorCellListItems.GetAtValue("between");
                            ValueDown = valueDown;
                        }
                        else
                        {
                            OperatorCellListItem = OperatorCellListItems.GetAtValue("bigger");
                        }
                        ValueUp = valueUp;
                        break;

                case "=": OperatorCellListItem = OperatorCellListItems.GetAtValue("equal");
                    ValueUp = valueUp;
                    break;

                // "LIKE" and "<>" map to entries that exist only in the text operator list, while
                // "smaller", "bigger" and "between" exist only in the number list.
                case "LIKE": OperatorCellListItem = OperatorCellListItems.GetAtValue("contains");
                    ValueUp = valueUp;
                    break;

                case "<>": OperatorCellListItem = OperatorCellListItems.GetAtValue("not equal");
                    ValueUp = valueUp;
                    break;
            }
        }

        /// <summary>
        /// returns a collection of columns which are part of the filtering
        /// </summary>
        public DataTableColumnsView Columns
        {
            // Reads the grid config view's live column collection on every access, so it reflects
            // columns added or removed since construction.
            get { return dataGridViewModel.DataTableConfigView.Columns; }
        }

        private DataTableColumnView selectedColumn;


        /// <summary>
        /// Raising ColumnName here is what triggers the data-type update in
        /// UpdatePropertyInSelection, because that method reacts to "ColumnName", not to
        /// "SelectedColumn".
        /// </summary>
        public DataTableColumnView SelectedColumn
        {
            get { return selectedColumn; }
            set
            {
                selectedColumn = value;
                OnSelectionPropertyChanged("SelectedColumn");
                OnSelectionPropertyChanged("ColumnName");
            }
        }

        public string ColumnName
        {
            // Reads the name from the selected column, so SelectedColumn must be set before this
            // is read.
            get { return selectedColumn.ColumnName; }
            set
            {
                if (selectedColumn == null || selectedColumn.ColumnName != value)
                {
                    SelectedColumn = Columns[value];
                }
            }
        }

        private SortToggleButtonState sortState; // Indicates if rows will be sorted by this filter: AscDsc or DscAsc.
        public SortToggleButtonState SortState
        {
            get { return sortState; }
            set { if (sortState != value)
                  {
                      sortState = value;
                      OnSelectionPropertyChanged("SortState");
                  }}
        }

        /// <summary>
        /// Starts enabled. UpdatePropertyInSelection turns it off whenever a selection property
        /// changes while no column is selected, and back on when a column is chosen.
        /// </summary>
        private bool isSortToggleButtonEnabled = true;
        public bool IsSortToggleButtonEnabled
        {
            get { return isSortToggleButtonEnabled; }
            set
            {
                if (isSortToggleButtonEnabled != value)
                {
                    isSortToggleButtonEnabled = value;
                    OnSelectionPropertyChanged("IsSortToggleButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Localized once when the item is created, falling back to "Sort by".
        /// </summary>
        private string labelSortContent = Localizer.Instance.GetString("DataTableSortWindow_SortBy", "Sort by");
        public string LabelSortContent
        {
            get { return labelSortContent; }
            set
            {
                if (labelSortContent != value)
                {
                    labelSortContent = value;
                    OnSelectionPropertyChanged("LabelSortContent");
                }
            }
        }

        private Visibility visibilityAddSortToggleButton;
        /// <summary>
        /// Indicates if a toggle button showing "sorted by", "then by" and an arrow should be displayed to indicate the state of the filter.
        /// </summary>
        public Visibility VisibilityAddSortToggleButton
        {
            get { return visibilityAddSortToggleButton; }
            set
            {
                if (visibilityAddSortToggleButton != value)
                {
                    visibilityAddSortToggleButton = value;
                    OnSelectionPropertyChanged("VisibilityAddSortToggleButton");
                }
            }
        }

        /// <summary>
        /// Returns the ColumnCaption of the DataTableColumnView selected by the user.
        /// </summary>
        public string ColumnCaption
        {
            // Like ColumnName, this reads the selected column and needs it to be non-null.
            get { return selectedColumn.ColumnCaption; }
        }

        private Type dataType; // Type of the property of the data table that will be filtered.
        /// <summary>
        /// Gets the type of the property of the data table that will be filtered.
        /// </summary>
        public Type DataType
        {
            get { return dataType; }
            set
            {
                // Raises no change notification; UpdatePropertyInSelection also writes the field
                // directly when the column changes.
                if (dataType != value)
                {
                    dataType = value;
                }
            }
        }

        private string logicalOperation;
        public string LogicalOperation
        {
            get { return logicalOperation; }
            set
            {
                // Stored as given, with no change notification.
                if (logicalOperation != value)
                {
                    logicalOperation = value;
                }
            }
        }

        private string operatorCell; // Operator to filter data item values.
        public string OperatorCell
        {
            get { return operatorCell; }
            set
            {
                if (operatorCell != value)
                {
                    operatorCell = value;
                    OnSelectionPropertyChanged("OperatorCell");
                }
            }
        }

        /// <summary>
        /// Lower bound, shown only for the numeric "between" operator. The != test on object
        /// compares references, so assigning a new boxed value equal to the old one still raises
        /// ValueDown.
        /// </summary>
        private object valueDown;
        public object ValueDown
        {
            get
            {
                return valueDown;
            }
            set
            {
                if (valueDown != value)
                {
                    valueDown = value;
                    OnPropertyChanged("ValueDown");
                }
            }
        }

        /// <summary>
        /// Single or upper bound, used by every operator except "complete".
        /// </summary>
        private object valueUp;
        public object ValueUp
        {
            get
            {
                return valueUp;
            }
            set
            {
                if (valueUp != value)
                {
                    valueUp = value;
                    OnPropertyChanged("ValueUp");
                }
            }
        }

        /// <summary>
        /// The visibility and label properties are written by UpdateElementVisibility. They use
        /// OnPropertyChanged directly, so setting them does not run UpdatePropertyInSelection
        /// again.
        /// </summary>
        private Visibility visibilityDown;
        public Visibility VisibilityDown
        {
            get
            {
                return visibilityDown;
            }
            set
            {
                if (visibilityDown != value)
                {
                    visibilityDown = value;
                    OnPropertyChanged("VisibilityDown");
                }
            }
        }

        private Visibility visibilityUp;
        public Visibility VisibilityUp
        {
            get
            {
                return visibilityUp;
            }
            set
            {
                if (visibilityUp != value)
                {
                    visibilityUp = value;
                    OnPropertyChanged("VisibilityUp");
                }
            }
        }

        private Visibility visibilityLabel;
        public Visibility VisibilityLabel
        {
            get
            {
                return visibilityLabel;
            }
            set
            {
                if (visibilityLabel != value)
                {
                    visibilityLabel = value;
                    OnPropertyChanged("VisibilityLabel");
                }
            }
        }

        private string labelContent;
        public string LabelContent
        {
            get
            {
                return labelContent;
            }
            set
            {
                if (labelContent != value)
                {
                    labelContent = value;
                    OnPropertyChanged("LabelContent");
                }
            }
        }

        private Visibility addButtonVisibility;
        public Visibility AddButtonVisibility
        {
            get
            {
                return addButtonVisibility;
            }
            set
            {
                if (addButtonVisibility != value)
                {
                    addButtonVisibility = value;
                    OnPropertyChanged("AddButtonVisibility");
                }
            }
        }

        /// <summary>
        /// Once a column is chosen, this is the same instance as either stringFilterOperators or
        /// numberFilterOperators; null assignments are ignored.
        /// </summary>
        private MetadataListItemCollection operatorCellListItems = new MetadataListItemCollection();
        public MetadataListItemCollection OperatorCellListItems
        {
            get
            {
                return operatorCellListItems;
            }
            set
            {
                if (value != null)
                {
                    operatorCellListItems = value;
                    OnPropertyChanged("OperatorCellListItems");
                }
            }
        }

        private MetadataListItem operatorCellListItem = new MetadataListItem();
        public MetadataListItem OperatorCellListItem
        {
            get
            {
                return operatorCellListItem;
            }
            set
            {
                if (value != null)
                {
                    // OperatorCell is set before the item is stored, so the visibility refresh
                    // raised by that change runs while this property still returns the previous
                    // item. The refresh reads OperatorCell and the list, not this item. The item's
                    // Value must be a string.
                    OperatorCell = (string) value.Value;
                    operatorCellListItem = value;
                    OnPropertyChanged("OperatorCellListItem");
                }
            }
        }

        /// <summary>
        /// Dependent state is updated first and the notification is raised afterwards, so bindings
        /// see the already-updated operator list and visibilities.
        /// </summary>
        private void OnSelectionPropertyChanged(string name)
        {
            UpdatePropertyInSelection(name);
            OnPropertyChanged(name);
        }

        private void UpdatePropertyInSelection(string name)
        {
            // Any selection change while no column is selected only disables sorting; no operator
            // or visibility work is done.
            if (SelectedColumn == null)
            {
                IsSortToggleButtonEnabled = false;
                return;
            }
            switch (name)
            {
                case "ColumnName":
                    // Visibility is recomputed here against the list that is still active, and
                    // then the list and default operator are swapped in. Setting the operator
                    // raises OperatorCell, and so recomputes visibility again, only when the
                    // operator value actually changes.
                    dataType = selectedColumn.DataType;
                    UpdateElementVisibility();
                    if (dataType == typeof(string))
                    {
                        OperatorCellListItems = stringFilterOperators;
                        // Index 3 of the text list and index 4 of the number list are both
                        // "complete", so a newly chosen column starts with no value box. Column
                        // types other than string, int, double and float keep the previous list
                        // and operator.
                        OperatorCellListItem = operatorCellListItems[3];
                    }
                    else if (dataType == typeof(int) || dataType == typeof(double) || dataType == typeof(float) || dataType == typeof(Single))
                    {
                        OperatorCellListItems = numberFilterOperators;
                        OperatorCellListItem = operatorCellListItems[4];
                    }
                    IsSortToggleButtonEnabled = true;
                    break;

                case "OperatorCell":
                    UpdateElementVisibility();
                    break;
            }
        }

        private void UpdateElementVisibility()
        {
            // The layout is decided by list position, so it depends on the order set in
            // SetFilterDataTypeOperators. Number list: 0 smaller, 1 equal, 2 bigger, 3 between, 4
            // complete.
            MetadataListItem currentItem = operatorCellListItems.GetAtValue(OperatorCell);
            int index = operatorCellListItems.IndexOf(currentItem);
            if (operatorCellListItems.Equals(numberFilterOperators))
            {
                // For numbers, ValueDown shows only for "between", and ValueUp and the label hide
                // only for "complete". The label reads "than" for smaller and bigger, "to" for
                // equal and "and" for between.
                if (index == 3)
                {
                    VisibilityDown = Visibility.Visible;
                }
                else
                {
                    VisibilityDown = Visibility.Hidden;
                }
                if (index == 4)
                {
                    VisibilityUp = Visibility.Hidden;
                }
                else
                {
                    VisibilityUp = Visibility.Visible;
                }
                if (index == 4)
                {
                    VisibilityLabel = Visibility.Hidden;
                }
                else
                {
                    VisibilityLabel = Visibility.Visible;
                    if (index == 0 || index == 2)
                    {
                        LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentThan", "than");
                    }
                    else if (index == 1)
                    {
                        LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentTo", "to");
                    }
                    else
                    {
                        LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentAnd", "and");
                    }
                }
            }
            else
            {
                // Text list: 0 contains, 1 equal, 2 not equal, 3 complete. ValueDown never shows,
                // the "to" label shows for equal and not equal, and ValueUp hides only for
                // complete.
                VisibilityDown = Visibility.Hidden;
                if (index == 0 || index == 3)
                {
                    VisibilityLabel = Visibility.Hidden;
                }
                else
                {
                    VisibilityLabel = Visibility.Visible;
                    LabelContent = Localizer.Instance.GetString("DataTableFilterCustomControl_LabelContentTo", "to"); ;
                }

                if (index == 3)
                {
                    VisibilityUp = Visibility.Hidden;
                }
                else
                {
                    VisibilityUp = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Filled once per item by SetFilterDataTypeOperators. UpdateElementVisibility tells which
        /// list is active by comparing the active list against numberFilterOperators.
        /// </summary>
        private readonly MetadataListItemCollection stringFilterOperators = new MetadataListItemCollection();
        private readonly MetadataListItemCollection numberFilterOperators = new MetadataListItemCollection();

        /// <summary>
        /// Called once from each constructor, since another call would append the entries again.
        /// Item order fixes the indexes used in UpdatePropertyInSelection and
        /// UpdateElementVisibility. The first argument is the operator key that OperatorCell
        /// receives; the second is its localized display text.
        /// </summary>
        private void SetFilterDataTypeOperators()
        {
            numberFilterOperators.Add(new MetadataListItem("smaller", Localizer.Instance.GetString("DataTableFilterCustomControl_Smaller", "smaller")));
            numberFilterOperators.Add(new MetadataListItem("equal", Localizer.Instance.GetString("DataTableFilterCustomControl_Equal", "equal")));
            numberFilterOperators.Add(new MetadataListItem("bigger", Localizer.Instance.GetString("DataTableFilterCustomControl_Bigger", "bigger")));
            numberFilterOperators.Add(new MetadataListItem("between", Localizer.Instance.GetString("DataTableFilterCustomControl_Between", "between")));
            numberFilterOperators.Add(new MetadataListItem("complete", Localizer.Instance.GetString("DataTableFilterCustomControl_Complete", "complete")));
            stringFilterOperators.Add(new MetadataListItem("contains", Localizer.Instance.GetString("DataTableFilterCustomControl_Contains", "contains")));
            stringFilterOperators.Add(new MetadataListItem("equal", Localizer.Instance.GetString("DataTableFilterCustomControl_Equal", "equal")));
            stringFilterOperators.Add(new MetadataListItem("not equal", Localizer.Instance.GetString("DataTableFilterCustomControl_NotEqual", "not equal")));
            stringFilterOperators.Add(new MetadataListItem("complete", Localizer.Instance.GetString("DataTableFilterCustomControl_Complete", "complete")));
        }        
    }
}
