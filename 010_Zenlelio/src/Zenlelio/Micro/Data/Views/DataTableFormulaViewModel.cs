/*
 * Backs the formula editor for calculated columns. It offers operator and function menus, the
 * table's columns for insertion, a choice of where a new column goes, and the list of calculated
 * columns that can be edited. Choosing an operator or function appends its text to the expression
 * being built. It follows the config view's column collection, and the IsCalculated flag of
 * columns added later, to keep the position list and the editable-column list current. Switching
 * edit mode, or picking another column to edit, rebuilds the position list so the edited column is
 * left out and its current place is preselected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Data.Controls;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// ViewModel of a formula
    /// </summary>
    public class DataTableFormulaViewModel : BindableObject
    {
        readonly DataTableConfigView dataTableConfigView;

        private readonly Dictionary<DataTableColumnView, PropertyChangedEventHandler> columnHandlers = new Dictionary<DataTableColumnView, PropertyChangedEventHandler>();

        private bool editMode;
        /// <summary>
        /// Indicates if the right column of a formula should be edited
        /// </summary>
        public bool EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                if (editMode != value)
                {
                    // The position list is rebuilt before notifying, so bindings see the variant
                    // for the new mode.
                    editMode = value;
                    InsertColumnPosition();
                    OnPropertyChanged("EditMode");
                }
            }
        }

        private bool editEnabled;
        /// <summary>
        /// Indicates if the formula control is enabled.
        /// </summary>
        public bool EditEnabled
        {
            get
            {
                return editEnabled;
            }
            set
            {
                if (editEnabled != value)
                {
                    editEnabled = value;
                    // Disabling editing also leaves edit mode, which rebuilds the position list
                    // for a new column.
                    if (!editEnabled)
                    {
                        EditMode = false;
                    }
                    OnPropertyChanged("EditEnabled");
                }
            }
        }

        /// <summary>
        /// A list object containing the first menu items of the "Insert" menu and the second menu items
        /// of the "Operators" or into the "Functions" menu as MetadataListItemCollections
        /// </summary>
        private readonly MetadataListItemCollection insertListItems = new MetadataListItemCollection();
        public MetadataListItemCollection InsertListItems
        {
            get { return insertListItems; }
        }

        private MetadataListItemCollection insertListItem = new MetadataListItemCollection();
        public MetadataListItemCollection InsertListItem
        {
            get
            {
                return insertListItem;
            }
            set
            {
                if (value != null)
                {
                    insertListItem = value;
                }
            }
        }

        private readonly MetadataListItemCollection operatorListItems = new MetadataListItemCollection();
        public MetadataListItemCollection OperatorListItems
        {
            get { return operatorListItems; }
        }

        private MetadataListItem operatorListItem = new MetadataListItem();
        public MetadataListItem OperatorListItem
        {
            get { return operatorListItem; }
            set {
                if (value != null)
                {
                    operatorListItem = value;
                    // Appends the item's Value through the Expression property, so this append
                    // raises an Expression change; null is ignored.
                    Expression += operatorListItem.Value;
                }
            }
        }

        private readonly MetadataListItemCollection functionListItems = new MetadataListItemCollection();
        public MetadataListItemCollection FunctionListItems
        {
            get { return functionListItems; }
        }

        private MetadataListItem functionListItem = new MetadataListItem();
        public MetadataListItem FunctionListItem
        {
            get { return functionListItem; }
            set
            {
                if (value != null)
                {
                    functionListItem = value;
                    // Appends the item's display Text rather than its Value, again raising
                    // Expression.
                    Expression += functionListItem.Text;
                }
            }
        }

        private readonly MetadataListItemCollection insertDataListItems = new MetadataListItemCollection();
        public MetadataListItemCollection InsertDataListItems
        {
            get { return insertDataListItems; }
        }

        private MetadataListItem insertDataListItem = new MetadataListItem();
        public MetadataListItem InsertDataListItem
        {
            get { return insertDataListItem; }
            set
            {
                if (insertDataListItem != value)
                {
                    insertDataListItem = value;
                }
            }
        }

        private readonly MetadataListItemCollection positionOfNewColumnListItems = new MetadataListItemCollection();
        public MetadataListItemCollection PositionOfNewColumnListItems
        {
            get { return positionOfNewColumnListItems; }
        }

        private MetadataListItem positionOfNewColumnListItem = new MetadataListItem();
        public MetadataListItem PositionOfNewColumnListItem
        {
            get
            {
                return positionOfNewColumnListItem;
            }
            set
            {
                if (positionOfNewColumnListItem != value)
                {
                    positionOfNewColumnListItem = value;
                    OnPropertyChanged("PositionOfNewColumnListItem");
                }
            }
        }

        private readonly MetadataListItemCollection editCalculatedColumnListItems = new MetadataListItemCollection();
        public MetadataListItemCollection EditCalculatedColumnListItems
        {
            get { return editCalculatedColumnListItems; }
        }

        private MetadataListItem editCalculatedColumnListItem = new MetadataListItem();
        public MetadataListItem EditCalculatedColumnListItem
        {
            get
            {
                return editCalculatedColumnListItem;
            }
            set
            {
                if (editCalculatedColumnListItem != value)
                {
                    // In edit mode, choosing another column to edit moves the preselected position
                    // to that column's place.
                    editCalculatedColumnListItem = value;
                    InsertColumnPosition();
                    OnPropertyChanged("EditCalculatedColumnListItem");
                }
            }
        }

        /// <summary>
        /// The DataTableConfigView
        /// </summary>
        public DataTableConfigView DataTableConfigView
        {
            get { return dataTableConfigView; }
        }

        private string expression = string.Empty;
        /// <summary>
        /// The formula expression
        /// </summary>
        public string Expression
        {
            get
            {
                return expression;
            }
            set
            {
                if (value != null)
                {
                    expression = value;
                    OnPropertyChanged("Expression");
                }
            }
        }

        public DataTableFormulaViewModel(DataTableConfigView dataTableConfigView)
        {
            this.dataTableConfigView = dataTableConfigView;
            // Column add and remove events are routed through WeakEventHandler.Wrap, which is also
            // given a delegate that detaches the handler from the same collection.
            this.dataTableConfigView.Columns.CollectionChanged +=
                WeakEventHandler.Wrap<System.Collections.Specialized.NotifyCollectionChangedEventHandler>(
                new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Columns_CollectionChanged),
                (System.Collections.Specialized.NotifyCollectionChangedEventHandler eh) =>
                    dataTableConfigView.Columns.CollectionChanged -= eh);

            // Each operator's value and text are the same symbol, so the symbol itself is appended
            // to the expression.
            operatorListItems.Add(new MetadataListItem("*", "*"));
            operatorListItems.Add(new MetadataListItem("/", "/"));
            operatorListItems.Add(new MetadataListItem("+", "+"));
            operatorListItems.Add(new MetadataListItem("-", "-"));
            
            // An ExpressionTree is constructed before the static ExpressionTree.Environment
            // supplies the function names; the instance itself is not kept.
            new ExpressionTree();
            functionListItems.AddItems(ExpressionTree.Environment.GetAllFunctionNames());

            // The Insert menu has two levels: each entry's value is a whole sub-collection, either
            // the operators or the functions.
            insertListItems.Add(new MetadataListItem(operatorListItems, "Operator"));
            insertListItems.Add(new MetadataListItem(functionListItems, "Function"));

            // The live Columns collection is used directly, so the insert-column menu needs no
            // rebuild when columns change.
            InsertDataListItems.Add(new MetadataListItem(this.dataTableConfigView.Columns, "Columns"));
            // editMode is still false here, so the position list ends up with "Before first
            // column" preselected.
            InsertColumnPosition();
            UpdateEditCalculatedColumnList();
        }

        private void Columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled, and only for the first item in NewItems or
            // OldItems; other actions leave the lists unchanged. IsCalculated changes are followed
            // only for columns attached here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                InsertColumnPosition();
                if (e.NewItems != null)
                {
                    DataTableColumnView dataTableColumnView = e.NewItems[0] as DataTableColumnView;
                    PropertyChangedEventHandler handler = WeakEventHandler.Wrap<PropertyChangedEventHandler>(
                        new PropertyChangedEventHandler(DataTableColumnView_PropertyChanged),
                        (PropertyChangedEventHandler eh) => dataTableColumnView.PropertyChanged -= eh);
                    dataTableColumnView.PropertyChanged += handler;
                    columnHandlers[dataTableColumnView] = handler;
                    UpdateEditCalculatedColumnList();
                }

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                InsertColumnPosition();
                if (e.OldItems != null)
                {
                    DataTableColumnView dataTableColumnView = e.OldItems[0] as DataTableColumnView;
                    PropertyChangedEventHandler handler;
                    if (columnHandlers.TryGetValue(dataTableColumnView, out handler))
                    {
                        dataTableColumnView.PropertyChanged -= handler;
                        columnHandlers.Remove(dataTableColumnView);
                    }
                    UpdateEditCalculatedColumnList();
                }
            }
        }

        private void InsertColumnPosition()
        {
            // Entry 0 is "Before first column", followed by one "After <caption>" entry per
            // column, keyed by its ColumnName.
            positionOfNewColumnListItems.Clear();
            positionOfNewColumnListItems.Add(new MetadataListItem("Before first column", "Before first column"));
            for (int i = 0; i < dataTableConfigView.Columns.Count; i++)
            {
                // In edit mode the edited column gets no entry, and the entry just before it is
                // selected as its current place. With columns A, B, C and B being edited, index 1
                // is chosen, which is "After A".
                if (editMode && editCalculatedColumnListItem != null)
                {
                    if (!dataTableConfigView.Columns[i].ColumnName.Equals(editCalculatedColumnListItem.Value))
                    {
                        positionOfNewColumnListItems.Add(new MetadataListItem(dataTableConfigView.Columns[i].ColumnName, "After " + dataTableConfigView.Columns[i].ColumnCaption));
                    }
                    else
                    {
                        PositionOfNewColumnListItem = positionOfNewColumnListItems[i];
                    }
                }
                else
                {
                    positionOfNewColumnListItems.Add(new MetadataListItem(dataTableConfigView.Columns[i].ColumnName, "After " + dataTableConfigView.Columns[i].ColumnCaption));
                }
            }
            // For a new column, the default position is before the first column.
            if (!editMode)
            {
                PositionOfNewColumnListItem = positionOfNewColumnListItems[0];
            }
        }

        private void DataTableColumnView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A column turning IsCalculated on or off changes which columns can be edited.
            if (e.PropertyName.Equals("IsCalculated"))
            {
                UpdateEditCalculatedColumnList();
            }
        }

        private void UpdateEditCalculatedColumnList()
        {
            // Rebuilt from scratch, and the first calculated column becomes the one to edit. With
            // none, EditEnabled becomes false, which also turns edit mode off.
            editCalculatedColumnListItems.Clear();
            for (int i = 0; i < dataTableConfigView.Columns.Count; i++)
            {
                if (dataTableConfigView.Columns[i].IsCalculated)
                {
                    editCalculatedColumnListItems.Add(new MetadataListItem(dataTableConfigView.Columns[i].ColumnName, dataTableConfigView.Columns[i].ColumnCaption));
                }
            }
            if (editCalculatedColumnListItems.Count > 0)
            {
                EditCalculatedColumnListItem = editCalculatedColumnListItems[0];
                EditEnabled = true;
            }
            else
            {
                EditEnabled = false;
            }
        }
    }
}
