/*
 * Draws one strip of the rulers beside a data grid and turns pointer input on that strip into
 * sorting, selection, fitting and insert positions, all through a shared DataGridViewModel. Each
 * ruler rebuilds its whole VisualCollection of DrawingVisuals from the view model, in a fixed
 * order for its mode, so the index of a hit visual tells the mouse handlers which column, row,
 * header cell or edge handle was pressed. Mouse handlers update the view model, then clear and
 * rebuild the collection. The view model's PropertyChanged events trigger the same rebuild through
 * UpdateVisual. The fields lastHeaderMouseOver and previousHeaderMouseOver carry hover state from
 * mouse events to the arrow drawing, and selectWhileMoving ties a press, the moves that follow and
 * the release into one drag selection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Data;
namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// A FrameworkElement with no template or layout children. Everything it shows is a
    /// DrawingVisual it owns and exposes through VisualChildrenCount and GetVisualChild, which is
    /// what lets WPF render and hit-test those visuals.
    /// </summary>
    public class DataTableRuler : FrameworkElement
    {
        /// <summary>
        /// Chooses which drawing and which mouse handling a ruler uses, fixed for the ruler's
        /// lifetime by the constructor. RowsColors has no drawing branch in CreateTableRuler and no
        /// mouse branch, so a ruler in that mode stays empty.
        /// </summary>
        public enum RulerMode
        {
            Horizontal,
            Vertical,
            ColumnColors,
            RowsColors
        }
        private DataTableRuler.RulerMode rulerMode;
        private DataGridViewModel dataGridViewModel;
        private VisualCollection visualCollection;
        /// <summary>
        /// Absolute row index, with RowPositon already added, of the last row whose bottom-edge
        /// handle was pressed; -1 until one is.
        /// </summary>
        private int selectedRow = -1;
        /// <summary>
        /// Name of the caption under the pointer, set by OnMouseMove and emptied on leave.
        /// DrawArrowForSort uses it to decide which caption gets a hover or preview arrow.
        /// </summary>
        private string lastHeaderMouseOver;
        /// <summary>
        /// Holds the sorted column's name once the pointer has hovered another caption or left the
        /// ruler, and is empty right after a sort click. DrawArrowForSort shows the preview arrow
        /// only when this equals both the hovered column and the sorted column.
        /// </summary>
        private string previousHeaderMouseOver;
        /// <summary>
        /// Column whose right-edge handle was pressed while this was empty. While it is non-empty,
        /// a left press skips the handle and selection checks so only caption sorting can run, and
        /// a pressed drag keeps the SizeWE cursor.
        /// </summary>
        private string selectedColumnName;
        /// <summary>
        /// True from a press that starts a row or column selection until the button is released,
        /// and passed to the view model so moves extend that selection. CalculateSelectedItems
        /// receives it by reference and can change it.
        /// </summary>
        private bool selectWhileMoving;
        /// <summary>
        /// Created only for Horizontal rulers. Other modes leave it null and never reach the code
        /// that uses it.
        /// </summary>
        private ToolTip columnHeaderToolTip;
        public string SelectedColumnName {
            get {
                return this.selectedColumnName;
            }
            set {
                this.selectedColumnName = value;
            }
        }
        public int SelectedRow {
            get {
                return this.selectedRow;
            }
            set {
                this.selectedRow = value;
            }
        }
        /// <summary>
        /// Together with GetVisualChild, this exposes visualCollection to WPF as this element's
        /// visual children for rendering and hit testing.
        /// </summary>
        protected override int VisualChildrenCount {
            get {
                return this.visualCollection.Count;
            }
        }
        /// <summary>
        /// Wires the view model's PropertyChanged to DataGridViewModel_PropertyChanged, which calls
        /// UpdateVisual. The constructor draws nothing itself, so the ruler stays empty until
        /// UpdateVisual runs or a handled property changes.
        /// </summary>
        public DataTableRuler(DataTableRuler.RulerMode mode, DataGridViewModel dataGridViewModel)
        {
            this.UseLayoutRounding = true;
            this.dataGridViewModel = dataGridViewModel;
            this.dataGridViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
            this.dataGridViewModel.PropertyChanged += new PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
            this.rulerMode = mode;
            // Parents every DrawingVisual added later to this element, which is required before
            // they can render or be hit.
            this.visualCollection = new VisualCollection(this);
            // Only the Horizontal ruler needs the caption tooltip. Every other mode returns here
            // with columnHeaderToolTip left null.
            if (mode == DataTableRuler.RulerMode.ColumnColors) {
                return;
            }
            if (mode != DataTableRuler.RulerMode.Horizontal) {
                return;
            }
            this.columnHeaderToolTip = new ToolTip();
            this.columnHeaderToolTip.IsOpen = false;
            this.columnHeaderToolTip.PlacementTarget = this;
            this.columnHeaderToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            // This later Placement assignment overrides the one above, so the tooltip opens to the
            // right of the PlacementRectangle that OnMouseMove sets around the pointer.
            this.columnHeaderToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            // OnMouseMove opens and fills this tooltip by hand only when a caption is clipped, and
            // it empties and hides the tooltip on every other move.
            base.ToolTip = this.columnHeaderToolTip;
        }
        /// <summary>
        /// Rebuilds the ruler from scratch for its mode. Clearing first keeps exactly one set of
        /// visuals in the collection, in the order the mouse handlers expect.
        /// </summary>
        public void UpdateVisual()
        {
            if (this.visualCollection.Count > 0) {
                this.visualCollection.Clear();
            }
            this.CreateTableRuler(this.rulerMode, this.visualCollection);
        }
        /// <summary>
        /// Hides or shows every visual through opacity instead of removing it, so the collection,
        /// and with it the index layout, stays untouched. Each child is cast to DrawingVisual,
        /// which holds because the create methods add nothing else.
        /// </summary>
        public void ShowRuler(bool rulerEnabled)
        {
            if (rulerEnabled) {
                foreach (DrawingVisual drawingVisual in this.visualCollection) {
                    drawingVisual.Opacity = 1.0;
                }
                return;
            }
            foreach (DrawingVisual drawingVisual2 in this.visualCollection) {
                drawingVisual2.Opacity = 0.0;
            }
        }
        /// <summary>
        /// Leaves the ruler empty. Mouse hit tests then find no DrawingVisual and return early
        /// until UpdateVisual is called again.
        /// </summary>
        public void ClearVisualDrawings()
        {
            this.visualCollection.Clear();
        }
        /// <summary>
        /// WPF calls this with indexes from 0 to VisualChildrenCount - 1 when it renders and
        /// hit-tests the children.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index > this.visualCollection.Count) {
                throw new ArgumentOutOfRangeException("index");
            }
            return this.visualCollection[index];
        }
        /// <summary>
        /// Turns a left press into an action chosen by where the hit visual sits in the collection.
        /// In the Vertical layout, with R = RowsCount, index 0 is the row-number drawing, 1..R are
        /// the row hit areas, R+1..2R are the row header cells and 2R+1..3R are the bottom-edge
        /// handles. In the Horizontal layout, with n columns, 0..n-1 are captions, n..2n-1 are
        /// letter cells, 2n is the first column's left edge and 2n+1..3n are the right edges.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point position = e.GetPosition(this);
            // Each press starts with no drag selection. Only a press that begins a row or column
            // selection sets the flag again.
            this.selectWhileMoving = false;
            // HitTest returns the topmost visual under the point. Handles are added last, so near
            // an edge a handle wins over the cell or caption beneath it.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(this, position);
            if (hitTestResult == null) {
                return;
            }
            // Only DrawingVisual hits carry meaning. IndexOf on the collection then identifies
            // which part was pressed.
            if (hitTestResult.VisualHit.GetType() != typeof(DrawingVisual)) {
                return;
            }
            DrawingVisual drawingVisual = hitTestResult.VisualHit as DrawingVisual;
            int visualIndex = this.visualCollection.IndexOf(drawingVisual);
            // Colour strips take no clicks.
            if (this.rulerMode == DataTableRuler.RulerMode.ColumnColors) {
                return;
            }
            if (this.rulerMode == DataTableRuler.RulerMode.Vertical) {
                int rowsCount = this.dataGridViewModel.RowsCount;
                // A double click on a row's bottom handle fits that row's height. Example with R =
                // 10 and RowPositon = 20: index 23 gives 23 - 20 - 1 + 20 = 22, the third visible
                // row.
                if (visualIndex > 2 * rowsCount && visualIndex <= 3 * rowsCount && e.ClickCount == 2) {
                    this.selectedRow = visualIndex - 2 * rowsCount - 1 + this.dataGridViewModel.RowPositon;
                    this.dataGridViewModel.RowFitToHeight(this.selectedRow);
                    return;
                }
                // This negated test sends every press except one on a header cell of a selectable
                // grid into the branches inside. Header-cell presses skip it and reach the
                // selection at the end of this block.
                if (visualIndex <= rowsCount || visualIndex > 2 * rowsCount || !this.dataGridViewModel.Selectable) {
                    // A press on a row's hit area selects row visualIndex - 1 + RowPositon, with
                    // column -1 meaning the whole row. The ruler is redrawn so the header cell shows
                    // the selection.
                    if (visualIndex >= 1 && visualIndex <= rowsCount && this.dataGridViewModel.Selectable) {
                        this.selectWhileMoving = true;
                        this.dataGridViewModel.CalculateSelectedItems(-1, visualIndex + this.dataGridViewModel.RowPositon - 1, null, ref this.selectWhileMoving);
                        if (this.visualCollection.Count > 0) {
                            this.visualCollection.Clear();
                        }
                        this.CreateVerticalTableRuler(this.visualCollection);
                        return;
                    }
                    // A single press on a row handle only records the row, because the
                    // double-click case above has already returned.
                    if (visualIndex > 2 * rowsCount && visualIndex <= 3 * rowsCount) {
                        this.selectedRow = visualIndex - 2 * rowsCount - 1 + this.dataGridViewModel.RowPositon;
                    }
                    return;
                }
                // A press on a row header cell subtracts R to map index R+1..2R back to visible
                // row 0..R-1 before adding RowPositon.
                this.selectWhileMoving = true;
                this.dataGridViewModel.CalculateSelectedItems(-1, visualIndex - rowsCount + this.dataGridViewModel.RowPositon - 1, null, ref this.selectWhileMoving);
                if (this.visualCollection.Count > 0) {
                    this.visualCollection.Clear();
                }
                this.CreateVerticalTableRuler(this.visualCollection);
                return;
            } else {
                if (this.rulerMode != DataTableRuler.RulerMode.Horizontal) {
                    return;
                }
                // These checks run only while no column handle has been pressed. Once
                // selectedColumnName is set, presses go straight to caption sorting.
                if (string.IsNullOrEmpty(this.selectedColumnName)) {
                    // A double click on a right-edge handle gives visualIndex - 2n in 1..n, so the
                    // column to fit is one to the left of that count. Example with n = 4: index 10
                    // gives 2, which fits column 1.
                    if (visualIndex > this.dataGridViewModel.ColumnCount * 2 && visualIndex <= 3 * this.dataGridViewModel.ColumnCount && e.ClickCount == 2) {
                        int edgeNumber = visualIndex - this.dataGridViewModel.ColumnCount * 2;
                        string columnName = this.dataGridViewModel.ColumnCollection[edgeNumber - 1].ColumnName;
                        this.dataGridViewModel.ColumnFitToWidth(columnName);
                        return;
                    }
                    // A press on a letter cell selects the whole column. The first argument is the
                    // column's position among all configured column keys, not its visible index,
                    // and -1 stands for all rows.
                    if (visualIndex < this.dataGridViewModel.ColumnCount * 2 && visualIndex >= this.dataGridViewModel.ColumnCount && this.dataGridViewModel.Selectable) {
                        this.selectWhileMoving = true;
                        this.dataGridViewModel.CalculateSelectedItems(this.dataGridViewModel.DataTableConfigView.GetColumnKeys().IndexOf(this.dataGridViewModel.ColumnCollection[visualIndex - this.dataGridViewModel.ColumnCount].ColumnName), -1, this.dataGridViewModel.ColumnCollection[visualIndex - this.dataGridViewModel.ColumnCount].ColumnName, ref this.selectWhileMoving);
                        if (this.visualCollection.Count > 0) {
                            this.visualCollection.Clear();
                        }
                        this.CreateHorizontalTableRuler(this.visualCollection);
                        return;
                    } else if (visualIndex >= this.dataGridViewModel.ColumnCount * 2 + 1 && visualIndex < 3 * this.dataGridViewModel.ColumnCount + 1) {
                        this.selectedColumnName = this.dataGridViewModel.ColumnCollection[visualIndex - this.dataGridViewModel.ColumnCount * 2 - 1].ColumnName;
                        return;
                    }
                }
                // Only captions sort; any other index ends here.
                if (visualIndex >= this.dataGridViewModel.ColumnCount) {
                    return;
                }
                string sortColumnName = this.dataGridViewModel.ColumnCollection[visualIndex].ColumnName;
                string direction = null;
                // Clicking the column sorted last toggles its direction, and any other column
                // starts ascending. The view's Sort string takes the form "Name ASC", which
                // DrawArrowForSort later splits apart.
                if (sortColumnName.Equals(this.dataGridViewModel.LastSortedColumnName)) {
                    if (this.dataGridViewModel.LastDirectionSort.Equals("ASC")) {
                        direction = "DESC";
                    } else {
                        direction = "ASC";
                    }
                } else {
                    direction = "ASC";
                }
                this.dataGridViewModel.DataTableAccessView.Sort = sortColumnName + " " + direction;
                this.dataGridViewModel.LastSortedColumnName = sortColumnName;
                this.dataGridViewModel.LastDirectionSort = direction;
                // Emptying the previous hover makes DrawArrowForSort skip its preview branch, so
                // right after a click the caption shows the applied direction in gray.
                this.previousHeaderMouseOver = string.Empty;
                if (this.visualCollection.Count > 0) {
                    this.visualCollection.Clear();
                }
                this.CreateHorizontalTableRuler(this.visualCollection);
                return;
            }
        }
        /// <summary>
        /// With the button held, this extends a drag selection. Otherwise it sets the resize cursor
        /// over handles, tracks which caption is hovered and opens the tooltip when that caption's
        /// text does not fit.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point position = e.GetPosition(this);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(this, position);
            if (hitTestResult == null) {
                return;
            }
            if (hitTestResult.VisualHit.GetType() != typeof(DrawingVisual)) {
                return;
            }
            DrawingVisual drawingVisual = hitTestResult.VisualHit as DrawingVisual;
            int visualIndex = this.visualCollection.IndexOf(drawingVisual);
            if (this.rulerMode == DataTableRuler.RulerMode.ColumnColors) {
                return;
            }
            if (this.rulerMode == DataTableRuler.RulerMode.Vertical) {
                // Dragging over a row's hit area or its header cell adds that row to the selection
                // begun on press. Both ranges map to the same absolute row index.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) {
                    int rowsCount = this.dataGridViewModel.RowsCount;
                    if (visualIndex > 0 && visualIndex <= rowsCount && this.dataGridViewModel.Selectable) {
                        this.dataGridViewModel.UpdateSelectionOnMoving(new DataTableItem(visualIndex - 1 + this.dataGridViewModel.RowPositon, null), this.selectWhileMoving);
                        if (this.visualCollection.Count > 0) {
                            this.visualCollection.Clear();
                        }
                        this.CreateVerticalTableRuler(this.visualCollection);
                    }
                    if (visualIndex > rowsCount && visualIndex <= 2 * rowsCount && this.dataGridViewModel.Selectable) {
                        this.dataGridViewModel.UpdateSelectionOnMoving(new DataTableItem(visualIndex - 1 - rowsCount + this.dataGridViewModel.RowPositon, null), this.selectWhileMoving);
                        if (this.visualCollection.Count > 0) {
                            this.visualCollection.Clear();
                        }
                        this.CreateVerticalTableRuler(this.visualCollection);
                        return;
                    }
                } else if (visualIndex > 2 * this.dataGridViewModel.RowsCount && visualIndex <= 3 * this.dataGridViewModel.RowsCount) {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                    return;
                } else {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                return;
            } else {
                if (this.rulerMode != DataTableRuler.RulerMode.Horizontal) {
                    return;
                }
                // The tooltip is reset on every move and reopened below only if the hovered
                // caption still overflows.
                this.columnHeaderToolTip.IsOpen = false;
                this.columnHeaderToolTip.Visibility = Visibility.Hidden;
                this.columnHeaderToolTip.Content = string.Empty;
                // Dragging over a caption or a letter cell extends a column selection. Indexes
                // n..2n-1 fold back onto 0..n-1, so both header rows mean the same column.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && visualIndex < this.dataGridViewModel.ColumnCount * 2) {
                    int columnIndex = visualIndex;
                    if (visualIndex >= this.dataGridViewModel.ColumnCount) {
                        columnIndex = visualIndex - this.dataGridViewModel.ColumnCount;
                    }
                    // The selection item carries the column's index among all configured keys, -1
                    // for the row, and the column name.
                    this.dataGridViewModel.UpdateSelectionOnMoving(new DataTableItem(this.dataGridViewModel.DataTableConfigView.GetColumnKeys().IndexOf(this.dataGridViewModel.ColumnCollection[columnIndex].ColumnName), -1, this.dataGridViewModel.ColumnCollection[columnIndex].ColumnName), this.selectWhileMoving);
                    if (this.visualCollection.Count > 0) {
                        this.visualCollection.Clear();
                    }
                    this.CreateHorizontalTableRuler(this.visualCollection);
                    if (this.selectedColumnName == null) {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        return;
                    }
                    return;
                } else if (visualIndex > this.dataGridViewModel.ColumnCount * 2 && visualIndex < 3 * this.dataGridViewModel.ColumnCount + 1) {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                } else {
                    // Elsewhere, SizeWE is kept only while a column handle press is held during a
                    // drag.
                    if (!string.IsNullOrEmpty(this.selectedColumnName) && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) {
                        this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    } else {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                }
                // Hovering a caption records it. When a different column is the sorted one,
                // previousHeaderMouseOver takes the sorted name, which enables the preview arrow
                // once the pointer comes back to the sorted caption.
                if (visualIndex < this.dataGridViewModel.ColumnCount) {
                    string columnName = this.dataGridViewModel.ColumnCollection[visualIndex].ColumnName;
                    this.lastHeaderMouseOver = columnName;
                    if (this.dataGridViewModel.LastSortedColumnName != string.Empty && !this.dataGridViewModel.LastSortedColumnName.Equals(columnName) && this.lastHeaderMouseOver != null) {
                        this.previousHeaderMouseOver = this.dataGridViewModel.LastSortedColumnName;
                    }
                    if (this.visualCollection.Count > 0) {
                        this.visualCollection.Clear();
                    }
                    this.CreateHorizontalTableRuler(this.visualCollection);
                }
                // Repeats the caption layout of CreateHorizontalTableRuler for the hovered caption
                // or letter cell, measuring the text before MaxTextWidth clips it. If the text's
                // start plus that full width reaches the column's right edge, the caption counts
                // as cut off. Example: a left-aligned column at X = 100, width 80, no scroll: the
                // text starts at 105, so a 90-wide caption ends at 195, past the edge at 180, and
                // the tooltip opens.
                if (visualIndex < this.dataGridViewModel.ColumnCount || visualIndex < this.dataGridViewModel.ColumnCount * 2) {
                    int columnIndex = visualIndex;
                    if (visualIndex >= this.dataGridViewModel.ColumnCount) {
                        columnIndex = visualIndex - this.dataGridViewModel.ColumnCount;
                    }
                    // columnIndex must also be a valid ColumnCollection index, and that collection
                    // can hold fewer entries than ColumnCount.
                    if (columnIndex >= 0 && columnIndex < this.dataGridViewModel.ColumnCollection.Count) {
                        double left = this.dataGridViewModel.Viewport.Left;
                        FormattedText formattedText = new FormattedText(this.dataGridViewModel.ColumnCollection[columnIndex].Caption.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.dataGridViewModel.TypeFace, this.dataGridViewModel.RulerFontSize, this.dataGridViewModel.TextBrush);
                        double textWidth = formattedText.Width;
                        // Uses the same width rule as the drawn caption: the column width minus 28
                        // * Zoom, but never below 28 * Zoom.
                        formattedText.MaxTextWidth = ((this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.Width <= 28.0 * this.dataGridViewModel.Zoom) ? (28.0 * this.dataGridViewModel.Zoom) : (this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.Width - 28.0 * this.dataGridViewModel.Zoom));
                        double textLeft = 0.0;
                        if (this.dataGridViewModel.ColumnCollection[columnIndex].Alignment == HorizontalAlignment.Left) {
                            textLeft = this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.X - left + 5.0;
                        } else {
                            if (this.dataGridViewModel.ColumnCollection[columnIndex].Alignment == HorizontalAlignment.Center) {
                                textLeft = this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.X - left + this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.Width / 2.0 - formattedText.Width / 2.0;
                            } else {
                                if (this.dataGridViewModel.ColumnCollection[columnIndex].Alignment == HorizontalAlignment.Right) {
                                    textLeft = this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.TopRight.X - left - formattedText.Width - 5.0;
                                }
                            }
                        }
                        if (textLeft + textWidth >= this.dataGridViewModel.ColumnCollection[columnIndex].Rectangle.TopRight.X - left) {
                            this.columnHeaderToolTip.Visibility = Visibility.Visible;
                            // A 1 by 1 rectangle at the pointer makes the tooltip open beside the
                            // cursor.
                            this.columnHeaderToolTip.PlacementRectangle = new Rect(position, new Size(1.0, 1.0));
                            this.columnHeaderToolTip.IsOpen = true;
                            this.columnHeaderToolTip.Content = this.dataGridViewModel.ColumnCollection[columnIndex].Caption;
                        }
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Leaving the column ruler empties the hovered caption and sets previousHeaderMouseOver to
        /// the sorted column, so the preview arrow appears the next time the pointer reaches that
        /// caption. The redraw removes any hover arrow, and the tooltip is closed.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (this.rulerMode != DataTableRuler.RulerMode.Horizontal) {
                return;
            }
            this.lastHeaderMouseOver = string.Empty;
            this.previousHeaderMouseOver = this.dataGridViewModel.LastSortedColumnName;
            if (this.visualCollection.Count > 0) {
                this.visualCollection.Clear();
            }
            this.CreateHorizontalTableRuler(this.visualCollection);
            this.columnHeaderToolTip.IsOpen = false;
        }
        /// <summary>
        /// Records what a context action should refer to: the column name in LastSelectedColumnName
        /// and, when table manipulation is allowed, the index at which to insert a column or row.
        /// </summary>
        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            Point position = e.GetPosition(this);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(this, position);
            // hitTestResult is used without the null check the other handlers make.
            if (hitTestResult.VisualHit.GetType() != typeof(DrawingVisual)) {
                return;
            }
            DrawingVisual drawingVisual = hitTestResult.VisualHit as DrawingVisual;
            int visualIndex = this.visualCollection.IndexOf(drawingVisual);
            if (this.rulerMode == DataTableRuler.RulerMode.Horizontal) {
                // A right press on a caption or letter cell names its column. Emptying
                // previousHeaderMouseOver also drops the sort preview for the next redraw.
                if (visualIndex < this.dataGridViewModel.ColumnCount * 2) {
                    int columnIndex = visualIndex;
                    if (visualIndex >= this.dataGridViewModel.ColumnCount) {
                        columnIndex = visualIndex - this.dataGridViewModel.ColumnCount;
                    }
                    this.dataGridViewModel.LastSelectedColumnName = this.dataGridViewModel.ColumnCollection[columnIndex].ColumnName;
                    this.previousHeaderMouseOver = string.Empty;
                }
                if (this.dataGridViewModel.EnableTableManipulation) {
                    // On an edge handle, visualIndex - 2n counts edges from the left: 0 for the
                    // first column's left edge and k + 1 for the right edge of column k. The insert
                    // index is that count plus ColumnPositon, and the column left of the edge is
                    // named, or none at the far left. Example: n = 5, ColumnPositon = 3: the right
                    // edge of column 2 is index 13, which gives count 3, insert index 6 and column
                    // 2's name.
                    if (visualIndex >= this.dataGridViewModel.ColumnCount * 2 && visualIndex < 3 * this.dataGridViewModel.ColumnCount + 1) {
                        int edgeNumber = visualIndex - this.dataGridViewModel.ColumnCount * 2;
                        this.dataGridViewModel.IndexOfInsertColumn = edgeNumber + this.dataGridViewModel.ColumnPositon;
                        if (edgeNumber == 0) {
                            this.dataGridViewModel.LastSelectedColumnName = null;
                        } else {
                            this.dataGridViewModel.LastSelectedColumnName = this.dataGridViewModel.ColumnCollection[edgeNumber - 1].ColumnName;
                        }
                    } else {
                        // On a caption or letter cell, the insert index is the column's own
                        // visible index plus ColumnPositon.
                        int columnIndex;
                        if (visualIndex >= 0 && visualIndex < this.dataGridViewModel.ColumnCount) {
                            columnIndex = visualIndex;
                        } else {
                            columnIndex = visualIndex - this.dataGridViewModel.ColumnCount;
                        }
                        this.dataGridViewModel.IndexOfInsertColumn = columnIndex + this.dataGridViewModel.ColumnPositon;
                    }
                }
            } else {
                if (this.rulerMode == DataTableRuler.RulerMode.Vertical && this.dataGridViewModel.EnableTableManipulation) {
                    int rowsCount = this.dataGridViewModel.RowsCount;
                    // On a row handle, the insert index is the absolute row the handle belongs to,
                    // computed as in the left-button handler.
                    if (visualIndex > 2 * rowsCount && visualIndex <= 3 * rowsCount) {
                        this.dataGridViewModel.IndexOfInsertRow = visualIndex - 2 * rowsCount - 1 + this.dataGridViewModel.RowPositon;
                        return;
                    }
                    if (visualIndex >= 1 && visualIndex <= rowsCount) {
                        this.dataGridViewModel.IndexOfInsertRow = visualIndex - 2 + this.dataGridViewModel.RowPositon;
                        return;
                    }
                    // The remaining indexes, the header cells and index 0, subtract R + 2 and add
                    // RowPositon.
                    this.dataGridViewModel.IndexOfInsertRow = visualIndex - rowsCount - 2 + this.dataGridViewModel.RowPositon;
                    return;
                } else {
                    return;
                }
            }
        }
        /// <summary>
        /// Ends any drag selection. Passing a null item tells the view model the move is over, the
        /// flag is reset and the ruler is redrawn. This runs on every release in both ruler modes,
        /// including releases that never started a selection.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (this.rulerMode == DataTableRuler.RulerMode.Vertical || this.rulerMode == DataTableRuler.RulerMode.Horizontal) {
                this.dataGridViewModel.UpdateSelectionOnMoving(null, this.selectWhileMoving);
                this.selectWhileMoving = false;
                if (this.visualCollection.Count > 0) {
                    this.visualCollection.Clear();
                }
                if (this.rulerMode == DataTableRuler.RulerMode.Vertical) {
                    this.CreateVerticalTableRuler(this.visualCollection);
                    return;
                }
                if (this.rulerMode == DataTableRuler.RulerMode.Horizontal) {
                    this.CreateHorizontalTableRuler(this.visualCollection);
                }
            }
        }
        /// <summary>
        /// Strokes a line from (x1, y1) to (x2, y2) with a two-barbed head at (x2, y2). The angle
        /// points from the tip back to the start, and each barb is that direction turned by plus or
        /// minus 45 degrees and scaled to about 2.83. Example: x1 = x2, y1 = 0, y2 = 10 gives sin
        /// -1 and cos 0, so the barbs land at (x2 + 2, 8) and (x2 - 2, 8), a head pointing down.
        /// The path returns to the tip between the barbs so it stays one open figure.
        /// </summary>
        private static void InternalDrawArrowGeometry(StreamGeometryContext context, double x1, double y1, double x2, double y2)
        {
            double angle = Math.Atan2(y1 - y2, x1 - x2);
            double sinAngle = Math.Sin(angle);
            double cosAngle = Math.Cos(angle);
            Point startPoint = new Point(x1, y1);
            Point point = new Point(x2, y2);
            Point point2 = new Point(x2 + 2.0 * cosAngle - 2.0 * sinAngle, y2 + 2.0 * sinAngle + 2.0 * cosAngle);
            Point point3 = new Point(x2 + 2.0 * cosAngle + 2.0 * sinAngle, y2 - (2.0 * cosAngle - 2.0 * sinAngle));
            context.BeginFigure(startPoint, true, false);
            context.LineTo(point, true, true);
            context.LineTo(point2, true, true);
            context.LineTo(point, true, true);
            context.LineTo(point3, true, true);
        }
        /// <summary>
        /// Builds the sort arrow for one caption. p1 is the top and p2 the bottom of the caption's
        /// text band, so the default stroke from p2 to p1 points up. Three branches are tried in
        /// order: a preview on the hovered sorted column, then the applied sort for sorted columns,
        /// then a plain up arrow on the hovered caption when nothing is sorted. Empty geometry
        /// means no arrow.
        /// </summary>
        private StreamGeometry DrawArrowForSort(Point p1, Point p2, string columnName, ref Pen arrowPen)
        {
            StreamGeometry streamGeometry = new StreamGeometry();
            streamGeometry.FillRule = FillRule.EvenOdd;
            // Preview branch: the pointer is on the sorted column after having been elsewhere, so
            // the arrow shows what the next click would apply. For ASC the ends are swapped to
            // draw a down arrow, matching the DESC a click would choose, and the caller's white
            // pen is kept.
            if (this.lastHeaderMouseOver != null && this.lastHeaderMouseOver.Equals(columnName) && this.previousHeaderMouseOver != null && this.previousHeaderMouseOver.Equals(columnName) && this.dataGridViewModel.LastSortedColumnName != string.Empty && this.dataGridViewModel.LastSortedColumnName.Equals(columnName)) {
                if (this.dataGridViewModel.LastDirectionSort.Equals("ASC")) {
                    Point point = default(Point);
                    point = p1;
                    p1 = p2;
                    p2 = point;
                }
                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open()) {
                    DataTableRuler.InternalDrawArrowGeometry(streamGeometryContext, p2.X, p2.Y, p1.X, p1.Y);
                }
                streamGeometry.Freeze();
                return streamGeometry;
            }
            // Applied-sort branch: once any column is sorted, only columns named in the view's
            // Sort string get an arrow, and hovering other captions draws nothing.
            if (this.dataGridViewModel.LastSortedColumnName != string.Empty) {
                string sort = this.dataGridViewModel.DataTableAccessView.Sort;
                // Sort can hold several keys separated by commas. Each key is split on spaces, the
                // last token is the direction and the rest, rejoined with single spaces, is the
                // column name. Example: "Unit Price DESC" gives name "Unit Price" and direction
                // DESC.
                string[] sortKeys = sort.Split(new char[] {
                    ','
                }, StringSplitOptions.RemoveEmptyEntries);
                using (StreamGeometryContext streamGeometryContext2 = streamGeometry.Open()) {
                    for (int i = 0; i < sortKeys.Length; i++) {
                        string sortKey = sortKeys[i];
                        string[] sortKeyParts = sortKey.Split(new char[] {
                            ' '
                        }, StringSplitOptions.RemoveEmptyEntries);
                        string sortColumnName = string.Empty;
                        for (int j = 0; j < sortKeyParts.Length - 1; j++) {
                            sortColumnName = sortColumnName + sortKeyParts[j] + " ";
                        }
                        sortColumnName = sortColumnName.TrimEnd(new char[0]);
                        if (sortColumnName.Equals(columnName)) {
                            // Replaces the caller's pen through the ref parameter, so applied-sort
                            // arrows are gray while preview and hover arrows stay white.
                            arrowPen = new Pen(Brushes.Gray, 1.0);
                            // DESC swaps the ends so the head lands on p2 and points down. ASC
                            // keeps the upward arrow.
                            if (sortKeyParts[sortKeyParts.Length - 1].Equals("DESC")) {
                                Point point2 = default(Point);
                                point2 = p1;
                                p1 = p2;
                                p2 = point2;
                            }
                            DataTableRuler.InternalDrawArrowGeometry(streamGeometryContext2, p2.X, p2.Y, p1.X, p1.Y);
                            streamGeometry.Freeze();
                        }
                    }
                }
                return streamGeometry;
            }
            // With nothing sorted, only the hovered caption shows an up arrow.
            if (this.lastHeaderMouseOver != null && this.lastHeaderMouseOver.Equals(columnName)) {
                using (StreamGeometryContext streamGeometryContext3 = streamGeometry.Open()) {
                    DataTableRuler.InternalDrawArrowGeometry(streamGeometryContext3, p2.X, p2.Y, p1.X, p1.Y);
                }
                streamGeometry.Freeze();
            }
            return streamGeometry;
        }
        /// <summary>
        /// Dispatches a full build by mode. RowsColors and any other value fall to default and draw
        /// nothing.
        /// </summary>
        private void CreateTableRuler(DataTableRuler.RulerMode rulerMode, VisualCollection vc)
        {
            switch (rulerMode) {
            case DataTableRuler.RulerMode.Horizontal:
                this.CreateHorizontalTableRuler(vc);
                return;
            case DataTableRuler.RulerMode.Vertical:
                this.CreateVerticalTableRuler(vc);
                return;
            case DataTableRuler.RulerMode.ColumnColors:
                this.CreateColumnColors(vc);
                return;
            default:
                return;
            }
        }
        /// <summary>
        /// Builds the column ruler in groups whose order the mouse handlers rely on: one visual per
        /// caption, then, only when ShowColumnRowHeader is set, one letter cell per column, one
        /// handle for the first column's left edge and one handle per right edge. Every x subtracts
        /// Viewport.Left so the ruler scrolls with the grid.
        /// </summary>
        private void CreateHorizontalTableRuler(VisualCollection vc)
        {
            if (this.dataGridViewModel.ColumnCollection != null && this.dataGridViewModel.ColumnCount > 0) {
                Rect viewport = this.dataGridViewModel.Viewport;
                double left = viewport.Left;
                // drawnColumnCount is the smaller of the two counts, so every ColumnCollection index
                // used here is in range.
                int drawnColumnCount = Math.Min(this.dataGridViewModel.ColumnCollection.Count, this.dataGridViewModel.ColumnCount);
                Typeface typeFace = this.dataGridViewModel.TypeFace;
                double rulerFontSize = this.dataGridViewModel.RulerFontSize;
                SolidColorBrush textBrush = this.dataGridViewModel.TextBrush;
                double letterRowHeight = this.dataGridViewModel.HeaderRectangleDimension;
                for (int i = 0; i < drawnColumnCount; i++) {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    FormattedText formattedText = new FormattedText(this.dataGridViewModel.ColumnCollection[i].Caption.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, rulerFontSize, textBrush);
                    double captionWidth;
                    // The caption width leaves 28 * Zoom for padding and the arrow, with a floor
                    // of 28 * Zoom. Example at Zoom 1: a 100-wide column allows 72, and a 20-wide
                    // column still allows 28.
                    if (this.dataGridViewModel.ColumnCollection[i].Rectangle.Width <= 28.0 * this.dataGridViewModel.Zoom) {
                        captionWidth = 28.0 * this.dataGridViewModel.Zoom;
                    } else {
                        captionWidth = this.dataGridViewModel.ColumnCollection[i].Rectangle.Width - 28.0 * this.dataGridViewModel.Zoom;
                    }
                    // The text sits 5 above the ruler's bottom, or above the letter row when that
                    // row is shown. MaxTextHeight shrinks by the same letter-row height so the
                    // caption keeps clear of that row.
                    double captionTop = base.Height - 5.0 - formattedText.Height;
                    formattedText.MaxTextWidth = captionWidth;
                    formattedText.MaxTextHeight = base.Height - 5.0 * this.dataGridViewModel.Zoom;
                    if (this.dataGridViewModel.ShowColumnRowHeader) {
                        captionTop -= letterRowHeight;
                        formattedText.MaxTextHeight -= letterRowHeight;
                    }
                    // Left and right alignment keep 5 of padding from the edge. Centered text is
                    // placed using its measured width.
                    if (this.dataGridViewModel.ColumnCollection[i].Alignment == HorizontalAlignment.Left) {
                        drawingContext.DrawText(formattedText, new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.X - left + 5.0, captionTop));
                    } else {
                        if (this.dataGridViewModel.ColumnCollection[i].Alignment == HorizontalAlignment.Center) {
                            drawingContext.DrawText(formattedText, new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.X - left + this.dataGridViewModel.ColumnCollection[i].Rectangle.Width / 2.0 - formattedText.Width / 2.0, captionTop));
                        } else {
                            if (this.dataGridViewModel.ColumnCollection[i].Alignment == HorizontalAlignment.Right) {
                                drawingContext.DrawText(formattedText, new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.TopRight.X - left - formattedText.Width - 5.0, captionTop));
                            }
                        }
                    }
                    // A transparent fill over the whole column height makes the entire caption
                    // area hit-testable, not just the glyphs and lines.
                    drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.X - left, 0.0), new Size(this.dataGridViewModel.ColumnCollection[i].Rectangle.Width, base.Height)));
                    // Draws a separator at each column's left edge, plus one more at the last
                    // column's right edge to close the final column.
                    drawingContext.DrawLine(this.dataGridViewModel.HeadersLinesSeparatorPen, new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.TopLeft.X - left, captionTop), new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.TopLeft.X - left, captionTop + formattedText.Height));
                    if (i + 1 == drawnColumnCount) {
                        drawingContext.DrawLine(this.dataGridViewModel.HeadersLinesSeparatorPen, new Point(this.dataGridViewModel.ColumnCollection[drawnColumnCount - 1].Rectangle.TopRight.X - left, captionTop), new Point(this.dataGridViewModel.ColumnCollection[drawnColumnCount - 1].Rectangle.TopRight.X - left, captionTop + formattedText.Height));
                    }
                    Point arrowTop;
                    Point arrowBottom;
                    // The arrow sits 8 inside the right edge, or 8 inside the left edge for
                    // right-aligned captions whose text occupies the right side.
                    if (this.dataGridViewModel.ColumnCollection[i].Alignment != HorizontalAlignment.Right) {
                        arrowTop = new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.TopRight.X - left - 8.0, captionTop);
                        arrowBottom = new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.TopRight.X - left - 8.0, captionTop + formattedText.Height);
                    } else {
                        arrowTop = new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.X - left + 8.0, captionTop);
                        arrowBottom = new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.X - left + 8.0, captionTop + formattedText.Height);
                    }
                    // White by default. DrawArrowForSort can replace it with gray through the ref
                    // argument.
                    Pen pen = new Pen(Brushes.White, 1.0);
                    StreamGeometry streamGeometry = this.DrawArrowForSort(arrowTop, arrowBottom, this.dataGridViewModel.ColumnCollection[i].ColumnName, ref pen);
                    streamGeometry.Freeze();
                    drawingContext.DrawGeometry(null, pen, streamGeometry);
                    drawingContext.Close();
                    vc.Add(drawingVisual);
                }
                // Without the letter row, no handles are built either, so only indexes 0..n-1
                // exist.
                if (!this.dataGridViewModel.ShowColumnRowHeader) {
                    return;
                }
                // Half the line thickness offsets the guidelines so borders snap to pixels.
                // letterRowTop is the top of the letter row inside the header.
                double halfLineThickness = this.dataGridViewModel.LinesPen.Thickness / 2.0;
                double letterRowTop = this.dataGridViewModel.HeaderHeight - this.dataGridViewModel.HeaderRectangleDimension;
                for (int j = 0; j < drawnColumnCount; j++) {
                    DrawingVisual drawingVisual2 = new DrawingVisual();
                    DrawingContext drawingContext2 = drawingVisual2.RenderOpen();
                    bool isSelected = false;
                    string columnName = this.dataGridViewModel.ColumnCollection[j].ColumnName;
                    // A Select value above -1 on the configured column marks the letter cell as
                    // selected.
                    if (this.dataGridViewModel.DataTableConfigView.Columns[columnName].Select > -1) {
                        isSelected = true;
                    }
                    Rect rect = new Rect(new Point(this.dataGridViewModel.ColumnCollection[j].Rectangle.X - Math.Round(left), letterRowTop - halfLineThickness), new Size(this.dataGridViewModel.ColumnCollection[j].Rectangle.Width, letterRowHeight));
                    GuidelineSet guidelineSet = new GuidelineSet();
                    guidelineSet.GuidelinesX.Add(rect.Left + halfLineThickness);
                    guidelineSet.GuidelinesX.Add(rect.Right + halfLineThickness);
                    guidelineSet.GuidelinesY.Add(rect.Top + halfLineThickness);
                    guidelineSet.GuidelinesY.Add(rect.Bottom + halfLineThickness);
                    drawingContext2.PushGuidelineSet(guidelineSet);
                    if (isSelected) {
                        drawingContext2.DrawRectangle(this.dataGridViewModel.HorizontalHeadersCellBrushSelected, this.dataGridViewModel.LinesPen, rect);
                    } else {
                        drawingContext2.DrawRectangle(this.dataGridViewModel.HorizontalHeadersCellBrush, this.dataGridViewModel.LinesPen, rect);
                    }
                    FormattedText formattedText2 = new FormattedText(this.dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnLetter, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, this.dataGridViewModel.TypeFace, this.dataGridViewModel.RulerFontSize - 2.0, this.dataGridViewModel.TextBrush);
                    double letterMaxWidth;
                    // Uses the same 28 margin as captions but without Zoom. The letter uses a font
                    // 2 points smaller and is centered both ways in the cell.
                    if (this.dataGridViewModel.ColumnCollection[j].Rectangle.Width <= 28.0) {
                        letterMaxWidth = 28.0;
                    } else {
                        letterMaxWidth = this.dataGridViewModel.ColumnCollection[j].Rectangle.Width - 28.0;
                    }
                    formattedText2.MaxTextWidth = letterMaxWidth;
                    formattedText2.MaxTextHeight = letterRowHeight - 2.0;
                    double letterTop = base.Height - letterRowHeight + (letterRowHeight - formattedText2.Height) / 2.0;
                    drawingContext2.DrawText(formattedText2, new Point(this.dataGridViewModel.ColumnCollection[j].Rectangle.X - left + this.dataGridViewModel.ColumnCollection[j].Rectangle.Width / 2.0 - formattedText2.Width / 2.0, letterTop));
                    drawingContext2.Pop();
                    drawingContext2.Close();
                    vc.Add(drawingVisual2);
                }
                // Index 2n is a 6-wide transparent line on the first column's left edge, invisible
                // but hit-testable from the top of the letter row to the bottom.
                if (this.dataGridViewModel.ColumnCollection.Count > 0) {
                    DrawingVisual drawingVisual3 = new DrawingVisual();
                    DrawingContext drawingContext3 = drawingVisual3.RenderOpen();
                    drawingContext3.DrawLine(new Pen(Brushes.Transparent, 6.0), new Point(this.dataGridViewModel.ColumnCollection[0].Rectangle.TopLeft.X - left, letterRowTop), new Point(this.dataGridViewModel.ColumnCollection[0].Rectangle.TopLeft.X - left, base.Height - 1.0));
                    drawingContext3.Close();
                    vc.Add(drawingVisual3);
                }
                // Indexes 2n+1..3n put the same handle on each column's right edge. A double click
                // on it fits the column, a right click uses it as an insert position and hovering
                // turns the cursor into SizeWE.
                for (int k = 0; k < drawnColumnCount; k++) {
                    DrawingVisual drawingVisual4 = new DrawingVisual();
                    DrawingContext drawingContext4 = drawingVisual4.RenderOpen();
                    drawingContext4.DrawLine(new Pen(Brushes.Transparent, 6.0), new Point(this.dataGridViewModel.ColumnCollection[k].Rectangle.TopRight.X - left, letterRowTop), new Point(this.dataGridViewModel.ColumnCollection[k].Rectangle.TopRight.X - left, base.Height - 1.0));
                    drawingContext4.Close();
                    vc.Add(drawingVisual4);
                }
            }
        }
        /// <summary>
        /// Builds the colour strip. The first n visuals fill each column with its ColumnColor, then
        /// n more visuals draw each column's left grid line over a 6-wide transparent line.
        /// </summary>
        private void CreateColumnColors(VisualCollection vc)
        {
            if (this.dataGridViewModel.ColumnCollection != null && this.dataGridViewModel.ColumnCount > 0) {
                // The guideline offset is zero for the fills, which are shifted by 0.5 and
                // narrowed by 1 instead. It becomes half the line thickness before the line loop.
                double guidelineOffset = 0.0;
                Rect viewport = this.dataGridViewModel.Viewport;
                double left = viewport.Left;
                int drawnColumnCount = Math.Min(this.dataGridViewModel.ColumnCollection.Count, this.dataGridViewModel.ColumnCount);
                for (int i = 0; i < drawnColumnCount; i++) {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    // Math.Round on the scroll offset keeps the strips on whole-pixel positions as
                    // the grid scrolls.
                    Rect rect = new Rect(new Point(this.dataGridViewModel.ColumnCollection[i].Rectangle.X - Math.Round(left) + 0.5, 0.0), new Size(this.dataGridViewModel.ColumnCollection[i].Rectangle.Width - 1.0, base.Height));
                    GuidelineSet guidelineSet = new GuidelineSet();
                    guidelineSet.GuidelinesX.Add(rect.Left + guidelineOffset);
                    guidelineSet.GuidelinesX.Add(rect.Right + guidelineOffset);
                    guidelineSet.GuidelinesY.Add(rect.Top + guidelineOffset);
                    guidelineSet.GuidelinesY.Add(rect.Bottom + guidelineOffset);
                    drawingContext.PushGuidelineSet(guidelineSet);
                    drawingContext.DrawRectangle(this.dataGridViewModel.ColumnCollection[i].ColumnColor, null, rect);
                    drawingContext.Pop();
                    drawingContext.Close();
                    vc.Add(drawingVisual);
                }
                guidelineOffset = this.dataGridViewModel.LinesPen.Thickness / 2.0;
                for (int j = 0; j < drawnColumnCount; j++) {
                    DrawingVisual drawingVisual2 = new DrawingVisual();
                    DrawingContext drawingContext2 = drawingVisual2.RenderOpen();
                    Point point = new Point(this.dataGridViewModel.ColumnCollection[j].Rectangle.X - Math.Round(left), 0.0);
                    Point point2 = new Point(this.dataGridViewModel.ColumnCollection[j].Rectangle.X - Math.Round(left), base.Height);
                    drawingContext2.DrawLine(new Pen(Brushes.Transparent, 6.0), point, point2);
                    GuidelineSet guidelineSet2 = new GuidelineSet();
                    guidelineSet2.GuidelinesX.Add(point.X + guidelineOffset);
                    guidelineSet2.GuidelinesX.Add(point2.X + guidelineOffset);
                    guidelineSet2.GuidelinesY.Add(point.Y + guidelineOffset);
                    guidelineSet2.GuidelinesY.Add(point2.Y + guidelineOffset);
                    drawingContext2.PushGuidelineSet(guidelineSet2);
                    drawingContext2.DrawLine(this.dataGridViewModel.LinesPen, point, point2);
                    drawingContext2.Pop();
                    drawingContext2.Close();
                    vc.Add(drawingVisual2);
                }
            }
        }
        /// <summary>
        /// Builds the row ruler in groups indexed as the mouse handlers expect: one visual with all
        /// row numbers and two separators, then one hit rectangle per visible row, then, with
        /// ShowColumnRowHeader, one header cell and one bottom-edge handle per row. Rows run from
        /// RowPositon for RowsCount rows, and each row takes its y from the matching
        /// HorizontalLineCollection entry minus Viewport.Top.
        /// </summary>
        private void CreateVerticalTableRuler(VisualCollection vc)
        {
            // Aliased edges keep the one-pixel lines and cell borders sharp.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            if (this.dataGridViewModel.ColumnCollection == null) {
                return;
            }
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            double halfLineThickness = this.dataGridViewModel.LinesPen.Thickness / 2.0;
            // With no columns, only an empty visual is added, which keeps index 0 occupied.
            if (this.dataGridViewModel.ColumnCount == 0) {
                drawingContext.Close();
                vc.Add(drawingVisual);
                return;
            }
            double rowY = 0.0;
            int lineIndex = 0;
            int rowsCount = this.dataGridViewModel.RowsCount;
            Rect viewport = this.dataGridViewModel.Viewport;
            double top = viewport.Top;
            double headerCellWidth = this.dataGridViewModel.HeaderRectangleDimension;
            Typeface typeFace = this.dataGridViewModel.TypeFace;
            Brush textBrush = this.dataGridViewModel.TextBrush;
            double rulerFontSize = this.dataGridViewModel.RulerFontSize;
            int rowPositon = this.dataGridViewModel.RowPositon;
            // Right padding for the numbers is 5, plus the header cell width when header cells are
            // drawn beside them.
            double numberPadding = 5.0;
            if (this.dataGridViewModel.ShowColumnRowHeader) {
                numberPadding += headerCellWidth;
            }
            for (int i = rowPositon; i < rowPositon + rowsCount; i++) {
                // Lines and rows advance together. If there are fewer lines than rows, rowY keeps
                // the last line's y for the remaining rows.
                if (lineIndex < this.dataGridViewModel.HorizontalLineCollection.Count) {
                    Point startPoint = this.dataGridViewModel.HorizontalLineCollection[lineIndex].StartPoint;
                    rowY = startPoint.Y - top;
                    lineIndex++;
                }
                FormattedText formattedText = new FormattedText((i + 1).ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeFace, rulerFontSize, textBrush);
                // The line's y is the row's bottom, so the number is centered by moving up half of
                // the row height plus the text height. Example: a line at 40, row height 20 and
                // text height 12 give a top of 24, centered in the row from 20 to 40. Displayed
                // numbers are 1-based.
                drawingContext.DrawText(formattedText, new Point(this.dataGridViewModel.WidthOfVerticalRuler - formattedText.Width - numberPadding, rowY - (this.dataGridViewModel.GetRowHeight(i) + formattedText.Height) / 2.0));
            }
            // The bottom separator goes 4 below the last row's line, rounded, and is clamped to
            // half a pixel above the viewport's floored height. The top separator sits half a line
            // thickness down.
            if (this.dataGridViewModel.HorizontalLineCollection.Count > 0) {
                rowY += 4.0;
                rowY = Math.Round(rowY);
                if (rowY > this.dataGridViewModel.Viewport.Height) {
                    rowY = Math.Floor(this.dataGridViewModel.Viewport.Height) - 0.5;
                }
                drawingContext.DrawLine(this.dataGridViewModel.HeadersLinesSeparatorPen, new Point(0.0, halfLineThickness), new Point(this.dataGridViewModel.ShowColumnRowHeader ? (base.Width - headerCellWidth - 5.0) : (base.Width - 5.0), halfLineThickness));
                drawingContext.DrawLine(this.dataGridViewModel.HeadersLinesSeparatorPen, new Point(0.0, rowY), new Point(this.dataGridViewModel.ShowColumnRowHeader ? (base.Width - headerCellWidth - 5.0) : (base.Width - 5.0), rowY));
                drawingContext.Close();
                vc.Add(drawingVisual);
            }
            rowY = 0.0;
            lineIndex = 0;
            // Hit rectangles span from each row's top, which is its line minus its height, across
            // the width left of the header cells. The loop returns as soon as the row index passes
            // the configured row count, which also skips the header cells and handles.
            for (int j = rowPositon; j < rowPositon + rowsCount; j++) {
                if (j >= this.dataGridViewModel.DataTableConfigView.Rows.Count) {
                    return;
                }
                if (lineIndex < this.dataGridViewModel.HorizontalLineCollection.Count) {
                    Point startPoint2 = this.dataGridViewModel.HorizontalLineCollection[lineIndex].StartPoint;
                    rowY = startPoint2.Y - this.dataGridViewModel.GetRowHeight(j) - top;
                    lineIndex++;
                }
                drawingVisual = new DrawingVisual();
                drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(new Point(0.0, rowY), new Size(this.dataGridViewModel.ShowColumnRowHeader ? (base.Width - headerCellWidth) : base.Width, this.dataGridViewModel.GetRowHeight(j))));
                drawingContext.Close();
                vc.Add(drawingVisual);
            }
            if (!this.dataGridViewModel.ShowColumnRowHeader) {
                return;
            }
            rowY = 0.0;
            lineIndex = 0;
            Point point = new Point(base.Width - headerCellWidth - 1.0, rowY);
            Size size = new Size(headerCellWidth, 0.0);
            for (int k = rowPositon; k < rowPositon + rowsCount; k++) {
                if (lineIndex < this.dataGridViewModel.HorizontalLineCollection.Count) {
                    Point startPoint3 = this.dataGridViewModel.HorizontalLineCollection[lineIndex].StartPoint;
                    rowY = startPoint3.Y - top - this.dataGridViewModel.GetRowHeight(k);
                    lineIndex++;
                }
                drawingVisual = new DrawingVisual();
                drawingContext = drawingVisual.RenderOpen();
                // A row's header cell is drawn selected when any of its columns is selected.
                bool isSelected = this.dataGridViewModel.DataTableConfigView.Rows[k].IsAnyColumnSelected;
                // A cell starting exactly at 0 is moved down half a line thickness so its top
                // border is not cut off.
                if (rowY == 0.0) {
                    rowY += halfLineThickness;
                }
                point.Y = rowY;
                size.Height = this.dataGridViewModel.GetRowHeight(k);
                Rect rect = new Rect(point, size);
                GuidelineSet guidelineSet = new GuidelineSet();
                guidelineSet.GuidelinesX.Add(rect.Left + halfLineThickness);
                guidelineSet.GuidelinesX.Add(rect.Right + halfLineThickness);
                guidelineSet.GuidelinesY.Add(rect.Top + halfLineThickness);
                guidelineSet.GuidelinesY.Add(rect.Bottom + halfLineThickness);
                drawingContext.PushGuidelineSet(guidelineSet);
                if (isSelected) {
                    drawingContext.DrawRectangle(this.dataGridViewModel.VerticalHeadersCellBrushSelected, this.dataGridViewModel.LinesPen, rect);
                } else {
                    drawingContext.DrawRectangle(this.dataGridViewModel.VerticalHeadersCellBrush, this.dataGridViewModel.LinesPen, rect);
                }
                drawingContext.Pop();
                drawingContext.Close();
                vc.Add(drawingVisual);
            }
            rowY = 0.0;
            lineIndex = 0;
            // Handles are 6-high transparent lines along each row's bottom across the header cell.
            // The mouse handlers use them for fitting, the resize cursor and insert positions.
            for (int l = rowPositon; l < rowPositon + rowsCount; l++) {
                if (lineIndex < this.dataGridViewModel.HorizontalLineCollection.Count) {
                    Point startPoint4 = this.dataGridViewModel.HorizontalLineCollection[lineIndex].StartPoint;
                    rowY = startPoint4.Y - top;
                    lineIndex++;
                }
                drawingVisual = new DrawingVisual();
                drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawLine(new Pen(Brushes.Transparent, 6.0), new Point(base.Width - headerCellWidth - 1.0, rowY), new Point(base.Width, rowY));
                drawingContext.Close();
                vc.Add(drawingVisual);
            }
        }
        /// <summary>
        /// Maps view model property names to redraws. Layout, sort, filter, data, selection and
        /// brush changes rebuild every mode. ColumnColor and ShowAll rebuild only the colour strip,
        /// ColumnCaption and TabAlign only the column ruler, and RowHeight only the row ruler. Any
        /// other name is ignored.
        /// </summary>
        private void DataGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Justification") || e.PropertyName.Equals("ColumnWidth")) {
                this.UpdateVisual();
                return;
            }
            if (e.PropertyName.Equals("ColumnColor") && this.rulerMode == DataTableRuler.RulerMode.ColumnColors) {
                this.UpdateVisual();
                return;
            }
            if (this.rulerMode == DataTableRuler.RulerMode.Horizontal && e.PropertyName.Equals("ColumnCaption")) {
                this.UpdateVisual();
                return;
            }
            if (e.PropertyName.Equals("Sort") || e.PropertyName.Equals("Filter")) {
                this.UpdateVisual();
                return;
            }
            // A sort-header change on the column ruler, or a selection change in any mode, also
            // resets hover state, so the sorted column's next hover shows the preview arrow.
            if ((this.rulerMode == DataTableRuler.RulerMode.Horizontal && e.PropertyName.Equals("LastHeaderSort")) || e.PropertyName.Equals("SelectedItems")) {
                this.lastHeaderMouseOver = string.Empty;
                this.previousHeaderMouseOver = this.dataGridViewModel.LastSortedColumnName;
                this.UpdateVisual();
                return;
            }
            if ((this.rulerMode == DataTableRuler.RulerMode.ColumnColors && e.PropertyName.Equals("ShowAll")) || e.PropertyName.Equals("DataTable")) {
                this.UpdateVisual();
                return;
            }
            if ((this.rulerMode == DataTableRuler.RulerMode.Horizontal && e.PropertyName.Equals("TabAlign")) || (this.rulerMode == DataTableRuler.RulerMode.Vertical && e.PropertyName.Equals("RowHeight"))) {
                this.UpdateVisual();
                return;
            }
            if (e.PropertyName.Equals("UpdateBrushes")) {
                this.UpdateVisual();
            }
        }
    }
}
