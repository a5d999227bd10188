/*
 * Draws a data table on a canvas and lets the user select and edit its cells, keeping itself in
 * step with a DataGridViewModel. Assigning the view model subscribes to its PropertyChanged events
 * and runs HandleDataChanged. That method sizes the canvas from visible column widths and row
 * heights, then calls HandleViewportChanged, which sets the shown column and row positions and
 * calls CreateComponents to rebuild the column, line and bounding-box collections. OnRender draws
 * those collections plus a border each time the visual is invalidated. Mouse and key handlers turn
 * input into selection calls on the view model and place one reused editor box over the target
 * cell, adding it to and removing it from Children. The unzoomed size kept in oldGridWith and
 * oldGridHeight lets a Zoom change rescale the canvas without a full rebuild.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region using

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Data.Views;

    #endregion using

    #region DataGrid

    /// <summary>
    /// Represents a grid, which is able to display a data table
    /// </summary>
    public partial class DataGrid : Canvas
    {
        #region Fields
        /// <summary>
        /// Stores the width of the data grid
        /// </summary>
        private double width = 100;

        /// <summary>
        /// rectangle of data grid
        /// </summary>
        private Rect rectangle;

        /// <summary>
        /// number of columns of data grid
        /// </summary>
        private int columnCount;

        /// <summary>
        /// Stores the position of a text box which is created for editing a cell in the data grid
        /// </summary>
        private Point positionOfTextBoxForEdit;

        /// <summary>
        /// Stores a text box which is used for editing a cell in the data grid
        /// </summary>
        private DataGridEditCell textBoxtForEdit = new DataGridEditCell();

        /// <summary>
        /// Stores the vertical line collection
        /// </summary>
        private DataGridVerticalLineCollection verticalLineCollection;

        /// <summary>
        /// Stores the horizontal line collection
        /// </summary>
        private DataGridHorizontalLineCollection horizontalLineCollection;

        /// <summary>
        /// Stores the column collection
        /// </summary>
        private DataGridColumnCollection columnCollection;

        /// <summary>
        /// Stores the bounding box collection
        /// </summary>
        private DataGridBoundingBoxes boundingBoxes;

        /// <summary>
        /// Stores the old value of width
        /// </summary>
        private double oldGridWith;

        /// <summary>
        /// Stores the old value of height
        /// </summary>
        private double oldGridHeight;

        /// <summary>
        /// Stores a bool whether bounding box is enabled or not
        /// </summary>
        private bool enableBoundingBoxes = true;

        /// <summary>
        /// Stores a bool signaling, whether only a copy was created or not
        /// </summary>
        private bool copy;

        /// <summary>
        /// Stores the DataGridViewModel
        /// </summary>
        private DataGridViewModel dataGridViewModel;

        /// <summary>
        /// Stores a bool whether selection while moving mouse is active
        /// </summary>
        private bool selectWhileMoving;
        #endregion Fields

        /// <summary>
        /// Gets or sets the DataGridViewModel
        /// </summary>
        public DataGridViewModel DataGridViewModel
        {
            get
            {
                return this.dataGridViewModel;
            }

            set
            {
                // A null value is ignored and the current model stays. The handlers below read
                // dataGridViewModel without a null check, so a model must be assigned before the
                // grid gets input or property changes.
                if (value != null)
                {
                    if (this.dataGridViewModel != null)
                    {
                        // Unhooks the previous model so its later property changes no longer reach
                        // this grid.
                        this.dataGridViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
                    }

                    this.dataGridViewModel = value;
                    this.dataGridViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
                    // A new model gets a full recompute: canvas size, viewport positions and all
                    // graphic components.
                    this.HandleDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether bounding box is enabled or not
        /// </summary>
        public bool EnableBoundingBoxes
        {
            get
            {
                return this.enableBoundingBoxes;
            }

            set
            {
                // The flag is read only in CreateComponents, so a change takes effect at the next
                // rebuild, such as after a Viewport or TableDocument change.
                this.enableBoundingBoxes = value;
            }
        }

        #region KeyDown
        /// <summary>
        /// Called on key down
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            int columnIndex, rowIndex;
            // While any Ctrl or Shift key is held, the grid ignores the key press entirely and
            // leaves the event unhandled.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                return;
            }

            // All keyboard editing runs only when the view model marks the table selectable;
            // otherwise keys pass through unhandled.
            if (this.dataGridViewModel.Selectable)
            {
                if (e.Key == Key.F2)
                {
                    if (this.dataGridViewModel.EnableTableManipulation)
                    {
                        string columnName = string.Empty;
                        rowIndex = -1;
                        // Rows are searched in configuration order and the first row reporting any
                        // selected column wins, so with a multi-cell selection F2 opens the editor
                        // in the topmost selected row.
                        for (int rowList = 0; rowList < this.dataGridViewModel.DataTableConfigView.Rows.Count; rowList++)
                        {
                            if (this.dataGridViewModel.DataTableConfigView.Rows[rowList].IsAnyColumnSelected)
                            {
                                // SelectedColumnKeys is split on both separators with empty pieces
                                // removed, and the first piece is taken as the column name. An
                                // empty result means there is no usable selection, and the key is
                                // left unhandled.
                                var separator = new string[] { "::", "!!" };
                                var split = this.dataGridViewModel.DataTableConfigView.Rows[rowList].SelectedColumnKeys.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                                if (split == null || split.Length == 0)
                                {
                                    return;
                                }

                                columnName = split[0];
                                // The row index comes from the access view, not from the loop
                                // counter, so the editor targets the data row that this
                                // configuration row points to.
                                rowIndex = this.dataGridViewModel.DataTableAccessView.GetRowIndex(this.dataGridViewModel.DataTableConfigView.Rows[rowList].DataTableRow);
                                break;
                            }
                        }

                        // No selected row was found, so the key is left unhandled.
                        if (rowIndex < 0)
                        {
                            return;
                        }

                        // The column's Rectangle is read without a null check, so the selected
                        // column must be present in the drawn column collection.
                        var columnForEdit = this.columnCollection.FindColumnByColumnName(columnName);
                        columnIndex = this.dataGridViewModel.DataTableAccessView.GetColumnKeys().IndexOf(columnName);

                        Rect rectangleColumnForEdit = columnForEdit.Rectangle;
                        // Initialize gets editing true, the same flag a second click on a cell
                        // passes.
                        this.textBoxtForEdit.Initialize(this.dataGridViewModel, columnIndex, rowIndex, true);

                        // The editor's top is the column rectangle's Y plus the heights of the
                        // rows shown above the target, counted from RowPositon up to but not
                        // including rowIndex. Example: RowPositon 3, rowIndex 5 and rows 20 high
                        // give 40.
                        var posOfColumnForEditTop = 0.0;
                        for (int rowsCount = this.dataGridViewModel.RowPositon; rowsCount < rowIndex; rowsCount++)
                        {
                            posOfColumnForEditTop += this.dataGridViewModel.GetRowHeight(rowsCount);
                        }

                        this.positionOfTextBoxForEdit = new Point(rectangleColumnForEdit.X, rectangleColumnForEdit.Y + posOfColumnForEditTop);

                        Canvas.SetLeft(this.textBoxtForEdit, this.positionOfTextBoxForEdit.X);
                        Canvas.SetTop(this.textBoxtForEdit, this.positionOfTextBoxForEdit.Y);
                        // The single editor instance is added only once, because WPF throws when
                        // an element that is already a child is added again.
                        if (!this.Children.Contains(this.textBoxtForEdit))
                        {
                            this.Children.Add(this.textBoxtForEdit);
                        }

                        // Marking the event handled keeps F2 from routing further.
                        e.Handled = true;
                        return;
                    }
                }
                else if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    // Escape or Return closes the editor only when it is not focusable. The grid
                    // then takes focus back and leaves the event unhandled so it keeps routing.
                    if (!this.textBoxtForEdit.Focusable)
                    {
                        if (this.Children.Contains(this.textBoxtForEdit))
                        {
                            this.Children.Remove(this.textBoxtForEdit);
                            this.InvalidateVisual();
                        }

                        this.Focus();
                        e.Handled = false;
                        return;
                    }
                }
                else if (e.Key == Key.Tab)
                {
                    // Tab acts only while the editor is on the canvas. It moves to the next
                    // visible column, wrapping to the first visible column of the next row, and
                    // from the last row back to row 0.
                    if (this.Children.Contains(this.textBoxtForEdit))
                    {
                        // The next column comes from the configuration key list. columnGreater is
                        // true while that index is still below ColumnCount.
                        int nextcolumnIndex = this.dataGridViewModel.DataTableConfigView.GetColumnKeys().IndexOf(this.textBoxtForEdit.ColumnName) + 1;
                        int nextrowIndex = this.textBoxtForEdit.RowIndex;
                        bool columnGreater = nextcolumnIndex < this.dataGridViewModel.DataTableAccessView.ColumnCount;
                        bool columnVisible = false;

                        if (columnGreater)
                        {
                            columnVisible = this.dataGridViewModel.DataTableConfigView.Columns[nextcolumnIndex].Visible == System.Windows.Visibility.Visible;
                        }

                        // Example with columns A, B and C, where C is hidden, while editing B
                        // (index 1): index 2 is hidden, so it steps to 3, which is out of range.
                        // The next pass wraps to the next row at column 0, finds A visible and
                        // stops.
                        while (columnVisible == false)
                        {
                            if (!columnGreater)
                            {
                                nextrowIndex++;
                                nextcolumnIndex = 0;
                                columnVisible = this.dataGridViewModel.DataTableConfigView.Columns[nextcolumnIndex].Visible == System.Windows.Visibility.Visible;

                                // Past the last row wraps to row 0 at the top; otherwise Y moves
                                // down by the height of the row just left. X is set one editor
                                // width to the left, so the shift after the loop lands it at 0.
                                if (nextrowIndex >= this.dataGridViewModel.DataTableAccessView.RowCount)
                                {
                                    nextrowIndex = 0;
                                    this.positionOfTextBoxForEdit = new Point(-this.textBoxtForEdit.Width, 0);
                                }
                                else
                                {
                                    this.positionOfTextBoxForEdit = new Point(-this.textBoxtForEdit.Width, this.positionOfTextBoxForEdit.Y + this.dataGridViewModel.GetRowHeight(nextrowIndex - 1));
                                }
                            }

                            if (!columnVisible)
                            {
                                // While still hidden, it steps to the next column and rechecks.
                                // Landing past the end makes columnGreater false, so the next pass
                                // wraps to the following row.
                                if (nextcolumnIndex++ < this.dataGridViewModel.DataTableAccessView.ColumnCount)
                                {
                                    columnGreater = nextcolumnIndex < this.dataGridViewModel.DataTableAccessView.ColumnCount;
                                    columnVisible = columnGreater && this.dataGridViewModel.DataTableConfigView.Columns[nextcolumnIndex].Visible == System.Windows.Visibility.Visible;
                                }
                            }
                        }

                        // Selects the new cell in the view model, as a click would, using the
                        // configuration key of the new column.
                        this.dataGridViewModel.CalculateSelectedItems(nextcolumnIndex, nextrowIndex, this.dataGridViewModel.DataTableConfigView.GetColumnKeys()[nextcolumnIndex], ref this.selectWhileMoving);
                        // The editor moves right by its own current width, whatever the width of
                        // the column it lands on.
                        this.positionOfTextBoxForEdit = new Point(this.positionOfTextBoxForEdit.X + this.textBoxtForEdit.Width, this.positionOfTextBoxForEdit.Y);
                        // SetValue retargets the existing editor at the new cell; Initialize is
                        // not called again.
                        this.textBoxtForEdit.SetValue(nextcolumnIndex, nextrowIndex);

                        Canvas.SetLeft(this.textBoxtForEdit, this.positionOfTextBoxForEdit.X);
                        Canvas.SetTop(this.textBoxtForEdit, this.positionOfTextBoxForEdit.Y);
                        if (!this.Children.Contains(this.textBoxtForEdit))
                        {
                            this.Children.Add(this.textBoxtForEdit);
                        }

                        e.Handled = true;
                    }
                }
            }
        }
        #endregion KeyDown

        /// <summary>
        /// Draws all kind of lines and rectangles
        /// </summary>
        /// <param name="drawingContext">Current drawing context</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn while the grid is hidden.
            if (!this.IsVisible)
            {
                return;
            }

            // Drawing waits until HandleDataChanged has given the rectangle a size and
            // CreateComponents has built the collections; until then the canvas stays empty.
            if (this.rectangle.Width != 0 && this.rectangle.Height != 0 && this.verticalLineCollection != null && this.horizontalLineCollection != null && this.columnCollection != null)
            {
                // The transparent fill makes the whole table area hit-testable, so mouse events
                // arrive even over blank parts of the canvas.
                drawingContext.DrawRectangle(Brushes.Transparent, null, this.rectangle);

                // Pens are synced to the view model before the lines are drawn, so a pen change
                // shows without a rebuild.
                this.UpdateBrushes();

                // Draw a DataStructure Element
                this.columnCollection.DrawColumnCollection(drawingContext);

                // The call order sets the layering: cell content first, grid lines over it, then
                // the border, with bounding boxes on top.
                this.horizontalLineCollection.DrawHorizontalLines(drawingContext);
                this.verticalLineCollection.DrawVerticalLines(drawingContext);
                this.DrawTableBorder(drawingContext);

                if (this.boundingBoxes != null)
                {
                    this.boundingBoxes.DrawBoundingBoxes(drawingContext);
                }

                base.OnRender(drawingContext);
            }
        }

        #region MouseEvents

        /// <summary>
        /// Called on mouse left button down
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Point mousePosition = e.GetPosition(this);
            // A click outside every column rectangle does nothing. columnCollection must already
            // be built, because it is used here without a null check.
            if (this.columnCollection.HitTest(mousePosition) != null)
            {
                // Test for column in which are hit, and then test for rows in which are hit
                var column = this.columnCollection.HitTest(mousePosition);
                // Selection uses the column's index in the configuration key list, while the row
                // comes from the pointer's position inside the column.
                var columnIndex = this.dataGridViewModel.DataTableConfigView.GetColumnKeys().IndexOf(column.ColumnName);
                var rowIndex = column.IndexOfSelectedCell(mousePosition);

                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    // The flag is set before the call and passed by reference, so
                    // CalculateSelectedItems can change it. OnMouseMove extends the selection only
                    // while it stays true.
                    this.selectWhileMoving = true;
                    this.dataGridViewModel.CalculateSelectedItems(columnIndex, rowIndex, this.columnCollection.HitTest(mousePosition).ColumnName, ref this.selectWhileMoving);

                    this.InvalidateVisual();

                    Rect rectangleColumnForEdit = this.columnCollection.HitTest(mousePosition).Rectangle;
                    bool editing = false;

                    // A non-selectable table shows the editor on every click, initialized with
                    // editing false.
                    if (!this.dataGridViewModel.Selectable)
                    {
                        this.textBoxtForEdit.Initialize(this.dataGridViewModel, columnIndex, rowIndex, editing);

                        var posOfColumnForEditTop = 0.0;
                        for (int rowsCount = this.dataGridViewModel.RowPositon; rowsCount < rowIndex; rowsCount++)
                        {
                            posOfColumnForEditTop += this.dataGridViewModel.GetRowHeight(rowsCount);
                        }

                        this.positionOfTextBoxForEdit = new Point(rectangleColumnForEdit.X, rectangleColumnForEdit.Y + posOfColumnForEditTop);

                        Canvas.SetLeft(this.textBoxtForEdit, this.positionOfTextBoxForEdit.X);
                        Canvas.SetTop(this.textBoxtForEdit, this.positionOfTextBoxForEdit.Y);
                        if (!this.Children.Contains(this.textBoxtForEdit))
                        {
                            this.Children.Add(this.textBoxtForEdit);
                        }
                    }
                    else
                    {
                        if (this.dataGridViewModel.EnableTableManipulation)
                        {
                            // A click on the same cell as the previous click opens the editor for
                            // editing. Any drag in between resets the stored cell to -1 in
                            // OnMouseMove, so only a second click without dragging qualifies.
                            if (this.dataGridViewModel.PreviousColumnIndexForEdit == columnIndex && this.dataGridViewModel.PreviousRowIndexForEdit == rowIndex)
                            {
                                editing = true;
                                // Here the column index for Initialize comes from the access view
                                // key list, as in the F2 path, not from the configuration index
                                // used for selection.
                                this.textBoxtForEdit.Initialize(this.dataGridViewModel, this.dataGridViewModel.DataTableAccessView.GetColumnKeys().IndexOf(column.ColumnName), rowIndex, editing);

                                var posOfColumnForEditTop = 0.0;
                                for (int rowsCount = this.dataGridViewModel.RowPositon; rowsCount < rowIndex; rowsCount++)
                                {
                                    posOfColumnForEditTop += this.dataGridViewModel.GetRowHeight(rowsCount);
                                }

                                this.positionOfTextBoxForEdit = new Point(rectangleColumnForEdit.X, rectangleColumnForEdit.Y + posOfColumnForEditTop);

                                Canvas.SetLeft(this.textBoxtForEdit, this.positionOfTextBoxForEdit.X);
                                Canvas.SetTop(this.textBoxtForEdit, this.positionOfTextBoxForEdit.Y);
                                if (!this.Children.Contains(this.textBoxtForEdit))
                                {
                                    this.Children.Add(this.textBoxtForEdit);
                                }
                            }
                            else
                            {
                                // Clicking a different cell closes any open editor.
                                if (this.dataGridViewModel.PreviousColumnIndexForEdit != columnIndex || this.dataGridViewModel.PreviousRowIndexForEdit != rowIndex)
                                {
                                    if (this.Children.Contains(this.textBoxtForEdit))
                                    {
                                        this.Children.Remove(this.textBoxtForEdit);
                                    }
                                }
                            }
                        }
                    }

                    // The clicked cell is stored in every branch, for comparison on the next
                    // click.
                    this.dataGridViewModel.PreviousColumnIndexForEdit = columnIndex;
                    this.dataGridViewModel.PreviousRowIndexForEdit = rowIndex;
                }
            }
        }

        /// <summary>
        /// Called on mouse right button down
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            // Takes keyboard focus so key handling follows a right click.
            this.Focus();

            Point mousePosition = e.GetPosition(this);

            if (this.columnCollection.HitTest(mousePosition) != null)
            {
                // Test for column in which are hit, and then test for rows in which are hit
                var column = this.columnCollection.HitTest(mousePosition);
                var columnIndex = this.dataGridViewModel.DataTableConfigView.GetColumnKeys().IndexOf(column.ColumnName);
                var rowIndex = column.IndexOfSelectedCell(mousePosition);
                // A right click inside the existing selection keeps it unchanged, so a multi-cell
                // selection survives. A right click elsewhere makes the clicked cell the
                // selection.
                if (rowIndex < this.dataGridViewModel.DataTableConfigView.Rows.Count && this.dataGridViewModel.DataTableConfigView.Rows[rowIndex].IsAnyColumnSelected && this.dataGridViewModel.DataTableConfigView.Rows[rowIndex].GetSelectedColumns().Contains(column.ColumnName))
                {
                    return;
                }

                this.selectWhileMoving = true;
                this.dataGridViewModel.CalculateSelectedItems(columnIndex, rowIndex, this.columnCollection.HitTest(mousePosition).ColumnName, ref this.selectWhileMoving);

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Called on mouse move
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point mousePosition = e.GetPosition(this);

            // While copy is true, mouse movement changes neither the cursor nor the selection.
            if (!this.copy)
            {
                base.OnMouseMove(e);
                this.Cursor = Cursors.Arrow;

                // Hovering without the left button only resets the cursor.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                // Dragging clears the stored last-clicked cell, so the next click cannot count as
                // a second click on the same cell.
                this.dataGridViewModel.PreviousColumnIndexForEdit = -1;
                this.dataGridViewModel.PreviousRowIndexForEdit = -1;
                var column = this.columnCollection.HitTest(mousePosition);

                if (column == null)
                {
                    return;
                }

                // Builds the target item from the configuration column index, the row under the
                // pointer and the column name.
                var item = new DataTableItem(this.dataGridViewModel.DataTableConfigView.GetColumnKeys().IndexOf(column.ColumnName), column.IndexOfSelectedCell(mousePosition), column.ColumnName);
                if (item != null)
                {
                    // Cursor choice: both indices -1 gives ScrollSE, only column -1 gives ScrollE,
                    // only row -1 gives ScrollS, otherwise the arrow.
                    if (item.Column == -1 && item.Row == -1)
                    {
                        this.Cursor = Cursors.ScrollSE;
                    }
                    else if (item.Column == -1)
                    {
                        this.Cursor = Cursors.ScrollE;
                    }
                    else if (item.Row == -1)
                    {
                        this.Cursor = Cursors.ScrollS;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }

                // Extends the drag selection to the item under the pointer while drag selection is
                // active, then redraws.
                if (item != null && this.selectWhileMoving)
                {
                    this.dataGridViewModel.UpdateSelectionOnMoving(item, this.selectWhileMoving);
                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// On left mouse button up
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // While the editor is open on a selectable table, button-up does nothing, and
            // selectWhileMoving is left as it was.
            if (this.Children.Contains(this.textBoxtForEdit) && this.dataGridViewModel.Selectable)
            {
                return;
            }

            base.OnMouseLeftButtonUp(e);

            // The view model gets a null item with the current flag. Clearing the flag afterwards
            // stops OnMouseMove from extending the selection until the next button down.
            this.dataGridViewModel.UpdateSelectionOnMoving(null, this.selectWhileMoving);

            this.selectWhileMoving = false;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion MouseEvents

        #region private Methods

        /// <summary>
        /// Handles property changed events
        /// </summary>
        /// <param name="sender">Data grid view model</param>
        /// <param name="e">property changed event args</param>
        private void DataGridViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The column named by SelectedColumn is resolved only if the configuration holds it.
            // The column-specific branches below do nothing when it stays null.
            DataTableColumnView selectedColumn = null;
            if (this.dataGridViewModel.SelectedColumn != string.Empty && this.dataGridViewModel.DataTableConfigView.Columns.Contains(this.dataGridViewModel.SelectedColumn))
            {
                selectedColumn = this.dataGridViewModel.DataTableConfigView.Columns[this.dataGridViewModel.SelectedColumn];
            }

            // Most branches first remove the editor, since the change can move or resize the cell
            // under it.
            if (e.PropertyName.Equals("Justification") && selectedColumn != null)
            {
                if (this.columnCollection == null)
                {
                    return;
                }

                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // Only the drawn column's alignment is updated, followed by a redraw; no rebuild
                // is needed.
                var column = this.columnCollection.FindColumnByColumnName(selectedColumn.ColumnName);
                if (column != null)
                {
                    column.Alignment = selectedColumn.Justification;
                }

                this.InvalidateVisual();
            }
            else if (e.PropertyName.Equals("TableDocument"))
            {
                // A new document rebuilds the components directly, without recomputing the canvas
                // size.
                this.CreateComponents();
            }
            else if (e.PropertyName.Equals("Round") && selectedColumn != null)
            {
                if (this.columnCollection == null)
                {
                    return;
                }

                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                var column = this.columnCollection.FindColumnByColumnName(selectedColumn.ColumnName);
                if (column != null)
                {
                    // A rounding change regenerates only this column's text.
                    column.UpdateColumnContent();
                }

                this.InvalidateVisual();
            }
            else if (e.PropertyName.Equals("ColumnColor") && selectedColumn != null)
            {
                if (this.columnCollection == null)
                {
                    return;
                }

                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                var column = this.columnCollection.FindColumnByColumnName(selectedColumn.ColumnName);
                if (column != null)
                {
                    column.ColumnColor = selectedColumn.ColumnColor;
                    this.InvalidateVisual();
                }
            }
            else if (e.PropertyName.Equals("Visible") && selectedColumn != null)
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // The canvas Width changes by the column's width from GetColumnWidth, while
                // oldGridWith changes by the column's own ColumnWidth, the base that Zoom later
                // multiplies.
                if (selectedColumn.Visible == Visibility.Visible)
                {
                    this.Width += this.dataGridViewModel.GetColumnWidth(selectedColumn.ColumnName);
                    this.oldGridWith += selectedColumn.ColumnWidth;
                }
                else
                {
                    this.Width -= this.dataGridViewModel.GetColumnWidth(selectedColumn.ColumnName);
                    this.oldGridWith -= selectedColumn.ColumnWidth;
                }

                this.rectangle = new Rect(0, 0, this.Width * (this.columnCount + 1), this.Height);
            }
            else if (e.PropertyName.Equals("ColumnCaption"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // A caption change goes through the viewport path, which also remeasures the ruler
                // and rebuilds.
                this.HandleViewportChanged();
            }
            else if (e.PropertyName.Equals("ColumnWidth"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // ChangedColumnWidth is added to the canvas as is and, divided by Zoom, to the
                // unzoomed base. Example: at zoom 2, a change of 40 adds 40 to Width and 20 to
                // oldGridWith, so a later Zoom event gives 20 × 2 = 40 again.
                this.Width += this.dataGridViewModel.ChangedColumnWidth;
                this.rectangle = new Rect(0, 0, this.Width * (this.columnCount + 1), this.Height);

                this.oldGridWith += this.dataGridViewModel.ChangedColumnWidth / this.dataGridViewModel.Zoom;
            }
            else if (e.PropertyName.Equals("RowHeight"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // Row height uses the same scheme: the zoomed delta goes on Height and the
                // unzoomed delta on oldGridHeight.
                this.Height += this.dataGridViewModel.ChangedRowHeight;
                this.rectangle = new Rect(0, 0, this.width * (this.columnCount + 1), this.Height);

                this.oldGridHeight += this.dataGridViewModel.ChangedRowHeight / this.dataGridViewModel.Zoom;
            }
            else if (e.PropertyName.Equals("SelectedItems"))
            {
                // A selection change needs only a redraw.
                this.InvalidateVisual();
            }
            else if (e.PropertyName.Equals("DataSource") || e.PropertyName.Equals("SelectedDataItemsFromChart"))
            {
                this.InvalidateVisual();
            }
            else if (e.PropertyName.Equals("Viewport"))
            {
                this.HandleViewportChanged();
            }
            else if (e.PropertyName.Equals("EnableTableManipulation"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }
            }
            else if (e.PropertyName.Equals("DeleteColumn") || e.PropertyName.Equals("InsertColumn"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // Inserted or deleted columns change the width by ChangedColumnWidth, kept in
                // zoomed and unzoomed form as with a width change.
                this.Width += this.dataGridViewModel.ChangedColumnWidth;
                this.rectangle = new Rect(0, 0, this.width * (this.columnCount + 1), this.Height);

                this.oldGridWith += this.dataGridViewModel.ChangedColumnWidth / this.dataGridViewModel.Zoom;
            }
            else if (e.PropertyName.Equals("ClearRows"))
            {
                // ClearRows changes nothing here.
                return;
            }
            else if (e.PropertyName.Equals("DeleteRow") || e.PropertyName.Equals("InsertRow"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                this.Height += this.dataGridViewModel.ChangedRowHeight;
                this.rectangle = new Rect(0, 0, this.width * (this.columnCount + 1), this.Height);

                // Inserted or deleted rows adjust Height and the unzoomed base the same way as a
                // row height change.
                this.oldGridHeight += this.dataGridViewModel.ChangedRowHeight / this.dataGridViewModel.Zoom;
            }
            else if (e.PropertyName.Equals("SetNewValue") || e.PropertyName.Equals("Paste"))
            {
                // New cell values and paste go through the viewport path, so the column collection
                // is recreated.
                this.HandleViewportChanged();
            }
            else if (e.PropertyName.Equals("Filter") || e.PropertyName.Equals("Sort"))
            {
                // Filter and sort recompute the size from scratch, since the configuration rows
                // are summed again.
                this.HandleDataChanged();
            }
            else if (e.PropertyName.Equals("DataTable"))
            {
                this.HandleDataChanged();
            }
            else if (e.PropertyName.Equals("TabDig") || e.PropertyName.Equals("DecimalSeparator") || e.PropertyName.Equals("ThousandsSeparator"))
            {
                // Number-format changes regenerate every column's text in place; the branch is
                // skipped before the first build.
                if (this.columnCollection != null)
                {
                    this.columnCollection.UpdateColumnContent();
                    this.InvalidateVisual();
                }
            }
            else if (e.PropertyName.Equals("Zoom"))
            {
                // An editor that has been placed on a cell is resized to the cell size and font
                // from the view model, and its stored position is multiplied by Zoom.
                if (this.textBoxtForEdit != null && this.textBoxtForEdit.ColumnName != null)
                {
                    this.textBoxtForEdit.Width = this.dataGridViewModel.GetColumnWidth(this.textBoxtForEdit.ColumnName);
                    this.textBoxtForEdit.Height = this.dataGridViewModel.GetRowHeight(this.textBoxtForEdit.RowIndex);

                    this.textBoxtForEdit.FontSize = this.dataGridViewModel.FontSize;

                    Canvas.SetTop(this.textBoxtForEdit, this.positionOfTextBoxForEdit.Y * this.dataGridViewModel.Zoom);
                    Canvas.SetLeft(this.textBoxtForEdit, this.positionOfTextBoxForEdit.X * this.dataGridViewModel.Zoom);
                }

                // The canvas size is rebuilt from the unzoomed base, so repeated zoom events do
                // not compound it. Example: a base width of 300 at zoom 1.5 gives 450.
                this.Width = this.oldGridWith * this.dataGridViewModel.Zoom;
                this.Height = this.oldGridHeight * this.dataGridViewModel.Zoom;

                this.rectangle = new Rect(0, 0, this.width * (this.columnCount + 1) * this.dataGridViewModel.Zoom, this.Height);
            }
            else if (e.PropertyName.Equals("TabAlign"))
            {
                if (this.Children.Contains(this.textBoxtForEdit))
                {
                    this.Children.Remove(this.textBoxtForEdit);
                }

                // This branch reads the sender as a DataTableConfigView. Stretch triggers a
                // rebuild; any other alignment is copied onto every drawn column.
                if ((sender as DataTableConfigView).TabAlign == HorizontalAlignment.Stretch)
                {
                    this.HandleViewportChanged();
                }
                else
                {
                    for (int columnCounter = 0; columnCounter < this.columnCollection.Count; columnCounter++)
                    {
                        this.columnCollection[columnCounter].Alignment = (sender as DataTableConfigView).TabAlign;
                    }
                }

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Handles data changed events
        /// </summary>
        private void HandleDataChanged()
        {
            // Width and Height start at 1 and add every visible column's width and every
            // configuration row's height. Hidden columns add nothing, and columnCount counts only
            // visible ones. Example: visible widths 80 and 120 with three rows of 20 give 201 by
            // 61.
            this.columnCount = 0;
            this.Width = 1;
            this.Height = 1;
            foreach (DataTableColumnView column in this.dataGridViewModel.DataTableConfigView.Columns)
            {
                if (column.Visible == System.Windows.Visibility.Visible)
                {
                    this.columnCount++;
                    this.Width += this.dataGridViewModel.GetColumnWidth(column.ColumnName);
                }
            }

            for (int rowCount = 0; rowCount < this.dataGridViewModel.DataTableConfigView.Rows.Count; rowCount++)
            {
                this.Height += this.dataGridViewModel.GetRowHeight(rowCount);
            }

            this.rectangle = new Rect(0, 0, this.width * (this.columnCount + 1), this.Height);

            // This size becomes the base that Zoom multiplies and that width and height deltas
            // adjust.
            this.oldGridWith = this.Width;
            this.oldGridHeight = this.Height;

            this.HandleViewportChanged();
        }

        /// <summary>
        /// Handles viewport changed events
        /// </summary>
        private void HandleViewportChanged()
        {
            // A rebuild happens when the grid has a size and the viewport has width. It also
            // happens when a column collection exists and either starts right of the viewport's
            // left edge, or starts at or left of it and ends before the viewport's right edge.
            // Otherwise the components are kept.
            if ((this.rectangle.Width != 0 && this.rectangle.Height != 0 && this.dataGridViewModel.Viewport.Width > 0) ||
                (this.columnCollection != null && this.columnCollection.Rectangle.TopLeft.X <= this.dataGridViewModel.Viewport.TopLeft.X && this.columnCollection.Rectangle.TopRight.X < this.dataGridViewModel.Viewport.TopRight.X) ||
                (this.columnCollection != null && this.columnCollection.Rectangle.TopLeft.X <= this.dataGridViewModel.Viewport.TopLeft.X && this.columnCollection.Rectangle.TopRight.X < this.dataGridViewModel.Viewport.TopRight.X) ||
                (this.columnCollection != null && this.columnCollection.Rectangle.TopLeft.X > this.dataGridViewModel.Viewport.TopLeft.X))
            {
                // The viewport's position and size are handed to the view model, and RowPositon
                // and RowsCount are read just below.
                this.dataGridViewModel.SetColPosition(this.dataGridViewModel.Viewport.X, this.dataGridViewModel.Viewport.Width);
                this.dataGridViewModel.SetRowPosition(this.dataGridViewModel.Viewport.Y, this.dataGridViewModel.Viewport.Height);

                // The row number measured is RowPositon plus RowsCount, set in the ruler typeface
                // and font size.
                var ft = new FormattedText(
                    (this.dataGridViewModel.RowPositon + this.dataGridViewModel.RowsCount).ToString(),
                    System.Globalization.CultureInfo.CurrentUICulture,
                    System.Windows.FlowDirection.LeftToRight,
                    this.dataGridViewModel.TypeFace,
                    this.dataGridViewModel.RulerFontSize,
                    null);

                // The ruler width is 5 padding on each side of that text, plus
                // HeaderRectangleDimension when headers show. Example: text 18 wide with a header
                // of 16 gives 44, or 28 without headers.
                this.dataGridViewModel.WidthOfVerticalRuler = (this.dataGridViewModel.ShowColumnRowHeader == true) ? (5 + ft.Width + 5 + this.dataGridViewModel.HeaderRectangleDimension) : (5 + ft.Width + 5);

                this.CreateComponents();
            }
        }

        /// <summary>
        /// Creates the graphic components
        /// </summary>
        private void CreateComponents()
        {
            // All collections are created fresh from the view model on each call. The column
            // collection is published to the view model before the line collections are created,
            // and DrawTableBorder reads it back from there.
            this.columnCollection = new DataGridColumnCollection(this.dataGridViewModel);
            this.dataGridViewModel.ColumnCollection = this.columnCollection;

            this.verticalLineCollection = new DataGridVerticalLineCollection(this.dataGridViewModel);
            this.horizontalLineCollection = new DataGridHorizontalLineCollection(this.dataGridViewModel);

            // Bounding boxes are built only when enabled; when disabled, boundingBoxes is
            // cleared.
            if (this.EnableBoundingBoxes)
            {
                this.boundingBoxes = new DataGridBoundingBoxes(this.dataGridViewModel);
            }
            else
            {
                this.boundingBoxes = null;
            }

            this.dataGridViewModel.HorizontalLineCollection = this.horizontalLineCollection;

            this.InvalidateVisual();
        }

        /// <summary>
        /// Updates the brushes
        /// </summary>
        private void UpdateBrushes()
        {
            // Each line takes the current LinesPen, assigned only when the reference differs.
            for (int i = 0; i < this.horizontalLineCollection.Count; i++)
            {
                if (this.horizontalLineCollection[i].LinePen != this.dataGridViewModel.LinesPen)
                {
                    this.horizontalLineCollection[i].LinePen = this.dataGridViewModel.LinesPen;
                }
            }

            for (int i = 0; i < this.verticalLineCollection.Count; i++)
            {
                if (this.verticalLineCollection[i].LinePen != this.dataGridViewModel.LinesPen)
                {
                    this.verticalLineCollection[i].LinePen = this.dataGridViewModel.LinesPen;
                }
            }
        }

        /// <summary>
        /// Draws a table's border
        /// </summary>
        /// <param name="drawingContext">current drawing context</param>
        private void DrawTableBorder(DrawingContext drawingContext)
        {
            // a, b, c and d are the top-right, bottom-right, bottom-left and top-left corners of
            // the border.
            Point a = default(Point), b = default(Point), c = default(Point), d = default(Point);
            Rect rctTable = this.dataGridViewModel.ColumnCollection.Rectangle;
            Rect rctView = this.dataGridViewModel.Viewport;
            GuidelineSet gls = new GuidelineSet();
            // Half the dark pen's thickness insets the edges that sit on the viewport, so the
            // whole stroke stays inside it.
            double correctBorderPos = this.dataGridViewModel.DarkBorderLinesPen.Thickness / 2;

            // Freezing makes the pen immutable, which lets WPF render it without tracking changes;
            // a frozen pen can no longer be changed in place.
            this.dataGridViewModel.DarkBorderLinesPen.Freeze();

            // The right edge follows the table when the table ends inside the viewport, and
            // otherwise sits at the viewport's right edge minus the inset. Example: thickness 2
            // gives an inset of 1, so a viewport right of 500 and a table right of 620 put it at
            // 499.
            if (rctTable.TopRight.X < rctView.TopRight.X)
            {
                a.X = rctTable.TopRight.X;
            }

            else
            {
                a.X = rctView.TopRight.X - correctBorderPos;
            }

            // The top edge is inset below the viewport top, and the left edge lies on the
            // viewport's left.
            a.Y = rctView.TopRight.Y + correctBorderPos;

            d.X = rctView.TopLeft.X;
            d.Y = a.Y;

            // The bottom edge follows the same rule vertically: the table's bottom when it is
            // inside the viewport, otherwise the viewport's bottom minus the inset.
            if (rctTable.BottomLeft.Y < rctView.BottomLeft.Y)
            {
                c.Y = rctTable.BottomLeft.Y;
            }
            else
            {
                c.Y = rctView.BottomLeft.Y - correctBorderPos;
            }

            c.X = rctView.BottomLeft.X;

            b.Y = c.Y;
            b.X = a.X;

            // Guidelines snap the border lines to device pixels, so thin strokes stay sharp
            // instead of blurring across two pixels.
            gls.GuidelinesX.Add(a.X + correctBorderPos);
            gls.GuidelinesX.Add(a.X + correctBorderPos + correctBorderPos);
            gls.GuidelinesY.Add(a.Y + correctBorderPos);
            gls.GuidelinesY.Add(b.Y + correctBorderPos);

            gls.GuidelinesX.Add(c.X + correctBorderPos);
            gls.GuidelinesY.Add((d.Y - correctBorderPos) + correctBorderPos);
            gls.GuidelinesY.Add(d.Y + correctBorderPos + correctBorderPos);

            // The guideline set applies to the four lines drawn below and is popped at the end.
            drawingContext.PushGuidelineSet(gls);

            this.dataGridViewModel.LightBorderLinesPen.Freeze();
            // The right and bottom edges use the light pen. The top and left edges use the dark
            // pen; the top is extended by the inset and the left is stretched by it at both ends
            // to close the corners.
            drawingContext.DrawLine(this.dataGridViewModel.LightBorderLinesPen, a, b);
            drawingContext.DrawLine(this.dataGridViewModel.LightBorderLinesPen, c, b);

            this.dataGridViewModel.DarkBorderLinesPen.Freeze();

            drawingContext.DrawLine(this.dataGridViewModel.DarkBorderLinesPen, d, new Point(a.X + correctBorderPos, a.Y));
            drawingContext.DrawLine(this.dataGridViewModel.DarkBorderLinesPen, new Point(d.X, d.Y - correctBorderPos), new Point(c.X, c.Y + correctBorderPos));

            drawingContext.Pop();
        }
        #endregion private Methods
    }
    #endregion DataGrid
}
