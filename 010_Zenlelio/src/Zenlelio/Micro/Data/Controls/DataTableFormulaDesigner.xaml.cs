/*
 * Formula editor for calculated columns. The user builds the expression text by typing, by
 * inserting operators from the menu and by clicking column names in the tree, and the text is
 * bound to the formula view model's Expression. On create, CalculateClick registers every table
 * column as a variable, parses and evaluates the text, and turns the result into one value per
 * row. Those values go to the DataGridViewModel either as a new column at the chosen position or
 * as new values for the calculated column picked in the combo box. The two radio buttons switch
 * between these modes and reset or reload the expression.
 */
namespace Zenlelio.Micro.Data.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.Data.Views;

    #region LocalImports

    #endregion LocalImports

    public partial class DataTableFormulaDesigner
    {
        #region Fields

        /// <summary>
        /// The table the formula reads from. It is set on each data context change, and
        /// CalculateClick uses it for column names, row count and the column operands.
        /// </summary>
        private DataTableAccessView dataTableAccessView;

        /// <summary>
        /// Result of the last evaluation. It is a List&lt;object&gt; with one entry per row, or
        /// null when nothing has been evaluated or evaluation failed. CreateColumnClick consumes it
        /// and resets it to null.
        /// </summary>
        private object calculatedValue = null;

        #endregion

        #region Constructors and Destructors

        public DataTableFormulaDesigner()
        {
            this.InitializeComponent();
        }

        #endregion Constructors and Destructors

        private void ThisControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.DataContext != null)
            {
                if(this.DataContext.GetType() == typeof (DataGridViewModel))
                {
                    // Cached because CalculateClick reads the table through this field, not
                    // through the data context.
                    this.dataTableAccessView = (this.DataContext as DataGridViewModel).DataTableAccessView;

                    var dataTableFormulaViewModel = (this.DataContext as DataGridViewModel).DataTableFormulaViewModel;
                    if(dataTableFormulaViewModel != null)
                    {
                        // A new data context starts with an empty formula and an empty, focused
                        // name box, so nothing carries over from a previous table.
                        dataTableFormulaViewModel.Expression = string.Empty;
                    }

                    this.nameOfNewColumn.Focus();
                    this.nameOfNewColumn.Text = string.Empty;
                }
            }
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            MenuItem mnt = sender as MenuItem;

            string _itemName = mnt.Header.ToString();

            var _update = true;
            // Only the four arithmetic operators are inserted bare. Any other header gets "()"
            // appended, and the caret is placed between the parentheses.
            if(!_itemName.Equals("+")
                && !_itemName.Equals("-")
                && !_itemName.Equals("*")
                && !_itemName.Equals("/"))
            {
                _update = false;
            }

            var _index = this.expression.SelectionStart;

            if(!_update)
            {
                _itemName += "()";
            }

            var _newText = this.expression.Text.Insert(_index, _itemName);
            // Assigning Text replaces the whole content and resets the caret, which is why Select
            // is called afterwards.
            this.expression.Text = _newText;

            if(!_update)
            {
                // Example: with the caret at 2 and header "X", "X()" goes in at 2 and the caret
                // moves to 2 + 3 - 1 = 4, between the parentheses. For "+" the caret moves to 3,
                // right after the operator.
                _index += _itemName.Length - 1;
            }
            else
            {
                _index += _itemName.Length;
            }
            this.expression.Select(_index, 0);
            this.expression.Focus();
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            this.expression.Text = string.Empty;
            // Text is empty here, so this puts the caret at 0 before focus returns to the box.
            this.expression.Select(this.expression.Text.Length, 0);
            this.expression.Focus();
        }


        /// <summary>
        /// Evaluates the expression text against the current table and stores a per-row
        /// List&lt;object&gt; in calculatedValue. If evaluation throws, it shows the error and
        /// stores null instead.
        /// </summary>
        private void CalculateClick()
        {
            var exprTree = new ExpressionTree();

            // Only this array's length is used. GetUpperBound(0) is RowCount - 1, so both loops
            // below run once per row; for example, RowCount 5 gives i = 0..4. With zero rows the
            // list stays empty.
            var evaulateValue = new object[this.dataTableAccessView.RowCount];

            // Add variables
            foreach (var columnName in this.dataTableAccessView.GetColumnNames())
            {
                // Each column name becomes a variable backed by a TableColumnOperand over the
                // cached table. Environment is reached through the ExpressionTree type, not the
                // exprTree instance, so the registrations go to that shared environment.
                ExpressionTree.Environment.AddVariable(columnName, new TableColumnOperand(this.dataTableAccessView, columnName));
            }

            exprTree.SetExpression(this.expression.Text);
            exprTree.ParseExpression();

            try
            {
                var result_table_column = exprTree.Evaluate();

                var listOfObject = new List<object>();

                // A result that is not a column operand is a single value, and it is repeated for
                // every row so the column is filled uniformly. Example: a scalar v on a 3-row
                // table gives [v, v, v].
                if(!(result_table_column is TableColumnOperand))
                {
                    for (var i = 0; i <= evaulateValue.GetUpperBound(0); i++)
                    {
                        listOfObject.Add(result_table_column.GetValue());
                    }
                }
                else
                {
                    for (var i = 0; i <= evaulateValue.GetUpperBound(0); i++)
                    {
                        // A column result is read row by row. A row with no operand is stored as
                        // DBNull.Value, so the list always has exactly RowCount entries, aligned
                        // with the table rows.
                        var per_Element = (result_table_column as TableColumnOperand).GetOperandValue(i);

                        if(per_Element != null)
                        {
                            listOfObject.Add(per_Element.GetValue());
                        }
                        else
                        {
                            listOfObject.Add(DBNull.Value);
                        }
                    }
                }

                this.calculatedValue = listOfObject;

            }
            catch(Exception ex)
            {
                // Any evaluation failure is shown to the user and clears calculatedValue, so
                // CreateColumnClick skips the insert or update.
                ExtendedMessageBox.Show(ex.Message, "Error in formula expression!");
                this.calculatedValue = null;
            }
        }

        /// <summary>
        /// Handles both create buttons. It evaluates the formula, works out the insert position,
        /// then inserts a new column or updates the selected calculated column, depending on which
        /// radio button is checked. Either way, focus and the caret go back to the end of the
        /// expression.
        /// </summary>
        private void CreateColumnClick(object sender, RoutedEventArgs e)
        {
            this.CalculateClick();
            if(this.calculatedValue != null)
            {
                if(this.calculatedValue.GetType()==typeof(List<object>))
                {
                    // The position stays 0 when nothing is chosen in the position list.
                    int selectedIndex = 0;
                    if((this.DataContext as DataGridViewModel).DataTableFormulaViewModel.PositionOfNewColumnListItem.Value != null)
                    {
                        var selectedItemName = (this.DataContext as DataGridViewModel).DataTableFormulaViewModel.PositionOfNewColumnListItem.Value.ToString();

                        if(selectedItemName.Equals("Before first column"))
                        {
                            selectedIndex = 0;
                        }
                        else
                        {
                            // The index is one past the matching column, so the new column lands
                            // right after it; for example, with columns A, B, C, choosing B gives
                            // 2. The loop does not stop at a match, so the last column with that
                            // name wins, and an unknown name leaves 0.
                            for (int i = 0; i < (this.DataContext as DataGridViewModel).DataTableFormulaViewModel.DataTableConfigView.Columns.Count; i++)
                            {
                                if((this.DataContext as DataGridViewModel).DataTableFormulaViewModel.DataTableConfigView.Columns[i].ColumnName.Equals(selectedItemName))
                                {
                                    selectedIndex = i + 1;
                                }
                            }
                        }
                    }

                    // IsChecked is nullable and null counts as unchecked. If neither radio button
                    // is checked, the computed values are dropped.
                    if(this.rbAddNewColumn.IsChecked??false)
                    {
                        (this.DataContext as DataGridViewModel).InsertNewCalculatedColumn(this.nameOfNewColumn.Text, (this.calculatedValue as List<object>), selectedIndex, this.expression.Text);
                    }
                    else if ((this.rbEditExistingColumn.IsChecked ?? false)
                        && (this.DataContext as DataGridViewModel).DataTableFormulaViewModel.EditCalculatedColumnListItem != null)
                    {
                        // UpdateCalculatedColumn takes the position before the values, unlike
                        // InsertNewCalculatedColumn above.
                        var columnName = (this.DataContext as DataGridViewModel).DataTableFormulaViewModel.EditCalculatedColumnListItem.Value.ToString();
                        (this.DataContext as DataGridViewModel).UpdateCalculatedColumn(columnName, selectedIndex, (this.calculatedValue as List<object>), this.expression.Text);
                    }
                }
                // Reset so a later click never reuses a stale result.
                this.calculatedValue = null;
            }
            this.expression.Select(this.expression.Text.Length, 0);
            this.expression.Focus();
        }

        /// <summary>
        /// Runs on PreviewMouseLeftButtonDown of a column node, whose Header must be a
        /// DataTableColumnView. It selects the node and inserts its ColumnCaption at the caret,
        /// leaving the caret just after it. Example: caret 2 and caption "Area" put the caret at 6.
        /// </summary>
        private void TreeViewItem_Selected(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem _tvItem = sender as TreeViewItem;
            _tvItem.IsSelected = true;

            var _index = this.expression.SelectionStart;
            var _newText = this.expression.Text.Insert(_index, (_tvItem.Header as DataTableColumnView).ColumnCaption);
            this.expression.Text = _newText;

            _index += (_tvItem.Header as DataTableColumnView).ColumnCaption.Length;
            this.expression.Select(_index, 0);
        }

        private void TreeViewItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Focus is handed back on mouse-up, after the tree has handled the click, so typing
            // continues at the caret set on mouse-down.
            this.expression.Focus();
        }

        /// <summary>
        /// In edit mode, picking a calculated column copies that column's stored ColumnExpression
        /// into the view model's Expression, and the bound expression box then shows it.
        /// </summary>
        private void CmbCalculatedColumn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if((this.rbEditExistingColumn.IsChecked??false)
                && (this.DataContext as DataGridViewModel).DataTableFormulaViewModel!=null)
            {
                var selectedItem = (this.DataContext as DataGridViewModel).DataTableFormulaViewModel.EditCalculatedColumnListItem;

                if(selectedItem!=null)
                {
                    var columnName = selectedItem.Value.ToString();
                    (this.DataContext as DataGridViewModel).DataTableFormulaViewModel.Expression = (this.DataContext as DataGridViewModel).DataTableConfigView.Columns[columnName].ColumnExpression;
                }
            }
        }

        private void RbAddNewColumn_Checked(object sender, RoutedEventArgs e)
        {
            // IsInitialized is false while InitializeComponent applies IsChecked="True" to this
            // button, so that first Checked event, raised before any data context exists, is
            // ignored.
            if (this.IsInitialized)
            {
                var dataTableFormulaViewModel = (this.DataContext as DataGridViewModel).DataTableFormulaViewModel;
                if (dataTableFormulaViewModel != null)
                {
                    // Switching to new-column mode starts from a blank formula and an empty,
                    // focused name box.
                    dataTableFormulaViewModel.Expression = string.Empty;
                }

                this.nameOfNewColumn.Focus();
                this.nameOfNewColumn.Text = string.Empty;
            }
        }

        private void RbEditExistingColumn_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsInitialized)
            {
                var dataTableFormulaViewModel = (this.DataContext as DataGridViewModel).DataTableFormulaViewModel;
                if (dataTableFormulaViewModel != null)
                {
                    var listItem = dataTableFormulaViewModel.EditCalculatedColumnListItem;
                    if (listItem != null)
                    {
                        // Clearing and then restoring the selection forces SelectionChanged even
                        // when the same item was already selected, so the column's expression is
                        // reloaded.
                        this.cmbCalculatedColumn.SelectedItem = null;
                        this.cmbCalculatedColumn.SelectedItem = listItem;
                        // The bound Expression is also written into the box directly, so the box
                        // shows it at once.
                        this.expression.Text = dataTableFormulaViewModel.Expression;
                    }
                }
            }
        }
    }
}
