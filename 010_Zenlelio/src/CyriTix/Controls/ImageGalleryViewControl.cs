/*
 * Turns mouse and keyboard input on the gallery grid into selection, panning and zoom calls on the
 * ImageGalleryViewModel that Viewer holds. Cells are located with GetItemPosition, where a Column
 * of -1 marks the row header, a Row of -1 the column header and both -1 the top-left corner. A
 * left press copies the current selection into selectionStock and fixes the first boundary, each
 * move rebuilds the selection through UpdateSelection, and the release passes the finished range
 * to AddSelectionToDimensionSubsets. The viewer's OperationMode decides how every mouse handler
 * behaves, and a middle-button drag switches to Pan only until that button is released.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Resources;

namespace CyriTix.Controls
{
    using Cursors = System.Windows.Input.Cursors;
    [ViewControl("ImageGalleryViewModel", typeof(ImageGalleryViewModel))]
    public partial class ImageGalleryViewControl : ViewControl
    {
        /// <summary>
        /// Status-bar data sources looked up in OnLoaded; they stay null when no ApplicationContext
        /// exists, which is why OnMouseMove checks them before writing.
        /// </summary>
        private IDataSource pixelPositionX;
        private IDataSource pixelPositionY;
        private IDataSource statusBarPixelValue;
        /// <summary>
        /// Starts as a local instance and is replaced by the viewer's own PixelPositionInfo in
        /// InitializeInternalViewer; OnMouseMove writes the cursor's image position into it.
        /// </summary>
        private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();

        /// <summary>
        /// Drag anchors for the current selection in grid coordinates, where -1 marks a header as
        /// described above; the first is set null on left-button release, and that is what stops
        /// OnMouseMove from extending the selection further.
        /// </summary>
        private ImageGalleryItem selectionFirstBoundary = new ImageGalleryItem(0, 0); 
        private ImageGalleryItem selectionSecondBoundary = new ImageGalleryItem(0, 0);
        
        /// <summary>
        /// Anchor for Shift-click ranges; only non-Shift clicks set it, so repeated Shift-clicks
        /// all extend from the same cell, and it is clamped to non-negative indices.
        /// </summary>
        private ImageGalleryItem tempItem;
        /// <summary>
        /// True while a left drag should extend the selection; the Shift and corner branches of
        /// PrepareAddSelection set it false so dragging after those clicks changes nothing.
        /// </summary>
        private bool selectWhileMoving;
        /// <summary>
        /// Copy of the selection taken at mouse-down; SelectItems re-adds it first on every
        /// rebuild, so a Ctrl-drag toggles cells on top of what was selected before the press.
        /// </summary>
        private List<ImageGalleryItem> selectionStock = new List<ImageGalleryItem>();
        /// <summary>
        /// Pan anchor in panel coordinates, set on left press in Pan mode or on middle press.
        /// </summary>
        private Point currentDragStartPoint;
        /// <summary>
        /// Set while a middle-button drag has temporarily forced Pan mode, together with the mode
        /// to restore on release.
        /// </summary>
        private bool temporaryPan = false;
        private ViewOperationModes previousModeForTemporaryPan;
        
        /// <summary>
        /// Corners of the selection-zoom rectangle in panel coordinates; the end point is clamped
        /// inside the cell stored in selectionZoomGalleryItem, which is null when no zoom drag is
        /// active.
        /// </summary>
        private Point selectionStartPoint;
        private Point selectionEndPoint;
        private ImageGalleryItem selectionZoomGalleryItem;

        /// <summary>
        /// Chains to the other constructor with no viewer; one is assigned later through Viewer,
        /// which reaches OnViewerChanged.
        /// </summary>
        public ImageGalleryViewControl()
            : this(null)
        {
        }

        public ImageGalleryViewControl(ImageGalleryViewModel viewer)
            : base(viewer)
        {
            // Builds the markup tree, including the named scrollViewer, imageGalleryBorder and
            // imagePane elements and the event handlers wired there.
            InitializeComponent();
        }

        public PixelPositionInfo PixelPositionInfo
        {
            get
            {
                return pixelPositionInfo;
            }
        }

        /// <summary>
        /// Returns the Viewer as an ImageGalleryViewModel (Viewer is of Type ViewerBase).
        /// </summary>
        private ImageGalleryViewModel InternalViewer
        {
            // The as-cast yields null when no viewer or a viewer of another type is set; several
            // handlers below test for that null before doing anything.
            get
            {
                return Viewer as ImageGalleryViewModel;
            }
        }

        /// <summary>
        /// Selects the items within the bounds.
        /// </summary>
        /// <param name="firstBoundary">The first boundary</param>
        /// <param name="secondBoundary">The second boundary</param>
        public void SelectItems(ImageGalleryItem firstBoundary, ImageGalleryItem secondBoundary, bool remove)
        {          
            // The selection is rebuilt from scratch on every call: cleared, refilled from
            // selectionStock, then changed by the rectangle, so calling it again with a smaller
            // rectangle during a drag shrinks the selection back correctly.
            InternalViewer.ClearSelectedItems();

            foreach (ImageGalleryItem item in selectionStock)
            {
                InternalViewer.AddItemToSelectedItems(item);
            }

            // Determine and verify boundary
            int firstColumn = Math.Min(firstBoundary.Column, secondBoundary.Column);
            // The boundaries may come in any order; for example, (3,1) and (1,2) give columns 1 to
            // 3 and rows 1 to 2, six cells.
            int lastColumn = Math.Max(firstBoundary.Column, secondBoundary.Column);
            int firstRow = Math.Min(firstBoundary.Row, secondBoundary.Row);
            int lastRow = Math.Max(firstBoundary.Row, secondBoundary.Row);

            // Select or deselect all items in the area
            for (int column = firstColumn; column <= lastColumn; column++)
            {
                for (int row = firstRow; row <= lastRow; row++)
                {
                    ImageGalleryItem item = new ImageGalleryItem(column, row);
                    // In remove mode only cells that were selected at mouse-down are taken out; in
                    // add mode stock cells are skipped because the loop above already added them,
                    // which avoids duplicate entries.
                    if (remove)
                    {
                        if (SelectionStockContainsItem(item))
                        {
                            InternalViewer.RemoveItemFromSelectedItems(item);
                        }
                    }
                    else
                    {
                        if (!SelectionStockContainsItem(item))
                        {
                            InternalViewer.AddItemToSelectedItems(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects in reading order rather than as a rectangle: it walks row by row from the
        /// earlier boundary to the later one, wrapping to column 0 of the next row after the last
        /// column. With ColumnCount 4, (2,0) to (1,1) selects (2,0), (3,0), (0,1) and (1,1).
        /// </summary>
        public void SelectItemsByRowCompletion(ImageGalleryItem firstBoundary, ImageGalleryItem secondBoundary)
        {
            InternalViewer.ClearSelectedItems();
            // The boundaries are swapped when GetIsOrderInverted is true; the loop below ends only
            // on reaching the second position, so it depends on the start not lying after the end
            // in row-major order.
            bool inverted = ImageGalleryItem.GetIsOrderInverted(firstBoundary, secondBoundary);

            int firstColumn = inverted ? secondBoundary.Column : firstBoundary.Column;
            int firstRow = inverted ? secondBoundary.Row : firstBoundary.Row;
            int secondColumn = inverted ? firstBoundary.Column : secondBoundary.Column;
            int secondRow = inverted ? firstBoundary.Row : secondBoundary.Row;

            int currentColumn = firstColumn;
            int currentRow = firstRow;
            int columnCount = InternalViewer.ColumnCount;

            while (currentColumn != secondColumn || currentRow != secondRow)
            {
                ImageGalleryItem item = new ImageGalleryItem(currentColumn, currentRow);
                // The Shift path clears selectionStock before calling this, so there every visited
                // cell is added.
                if (!SelectionStockContainsItem(item))
                {
                    InternalViewer.AddItemToSelectedItems(item);
                }

                // Increase column or reset and increase row
                if(currentColumn == columnCount - 1)
                {
                    // If last column, reset to first column and go on to next row
                    currentColumn = 0;
                    currentRow++;
                }
                else
                {
                    // Increase current column
                    currentColumn++;
                }
            }
            // Add last item as well
            ImageGalleryItem lastItem = new ImageGalleryItem(secondColumn, secondRow);
            if (!SelectionStockContainsItem(lastItem))
            {
                InternalViewer.AddItemToSelectedItems(lastItem);
            }
        }

        /// <summary>
        /// Selects the row(s)
        /// </summary>
        /// <param name="row1">Start row index.</param>
        /// <param name="row2">End row index.</param>
        public void SelectRows(int row1, int row2, bool remove)
        {
            // Widens the rows to the full grid width; rows 5 and 2 with ColumnCount 4 become the
            // rectangle (0,2) to (3,5).
            ImageGalleryItem firstBoundary = new ImageGalleryItem(0, Math.Min(row1, row2));
            ImageGalleryItem secondBoundary = new ImageGalleryItem(InternalViewer.ColumnCount - 1, Math.Max(row1, row2));
            this.SelectItems(firstBoundary, secondBoundary, remove);
        }

        /// <summary>
        /// Selects the column(s)
        /// </summary>
        /// <param name="column1">Start column index.</param>
        /// <param name="column2">End column index.</param>
        public void SelectColumns(int column1, int column2, bool remove)
        {
            // Same as SelectRows turned sideways: columns 1 and 3 with RowCount 6 become the
            // rectangle (1,0) to (3,5).
            ImageGalleryItem firstBoundary = new ImageGalleryItem(Math.Min(column1, column2), 0);
            ImageGalleryItem secondBoundary = new ImageGalleryItem(Math.Max(column1, column2), InternalViewer.RowCount - 1);
            this.SelectItems(firstBoundary, secondBoundary, remove);
        }

        /// <summary>
        /// Called when the value of the Viewer property is changed; initializes the new viewer.
        /// </summary>
        /// <param name="oldViewer">The old Viewer.</param>
        /// <param name="newViewer">The new Viewer.</param>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);
            // Reads the new viewer's state and activates or deactivates it to match this control's
            // visibility.
            this.InitializeInternalViewer();
           
        }

        /// <summary>
        /// Clamps header indices to 0 so a Shift anchor is always a real cell; a row-header hit
        /// (-1,3) becomes (0,3).
        /// </summary>
        private static ImageGalleryItem SetTempItemTo(ImageGalleryItem item)
        {
            int x = Math.Max(0, item.Column);
            int y = Math.Max(0, item.Row);
            return new ImageGalleryItem(x, y);
        }

        /// <summary>
        /// Reacts to changes on the gallery's overlay view model, keeping the single-image view's
        /// overlay settings in step and redrawing when graphic-element visibility changes.
        /// </summary>
        private void OnOverlayPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NextNewShapeCategory":
                case "IsAutoColor":
                    #region Changes in overlay have been made
                    // The single-image view model is found through the current document
                    // container's view infos; nothing happens for these two properties when that
                    // view or its Image2dViewModel is missing.
                    ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
                    if (viewInfo != null)
                    {
                        Image2dViewModel image2dViewModel = viewInfo.Viewer as Image2dViewModel;
                        if (image2dViewModel != null)
                        {
                            if (e.PropertyName == "NextNewShapeCategory" && InternalViewer.Overlay.NextNewShapeCategory != null)
                            {
                                // Should sync OverlayViewModel.NextNewShapeCategory between overlays used in Gallery and Single View:
                                image2dViewModel.Overlay.NextNewShapeCategory = InternalViewer.Overlay.NextNewShapeCategory;

                                // Should show overlays in Single View during creation of new shape:
                                InternalViewer.IsOverlayVisible = true;
                                // After the category is copied to the single view, the overlay is
                                // made visible and the gallery refreshed, then the gallery's own
                                // category is reset to null so that only the single-image overlay
                                // keeps it.
                                InternalViewer.Update();
                                // ...and set back to default:
                                InternalViewer.Overlay.NextNewShapeCategory = null;
                            }
                            else if (e.PropertyName == "IsAutoColor")
                            {
                                image2dViewModel.Overlay.IsAutoColor = InternalViewer.Overlay.IsAutoColor;
                            }
                        }
                    }
                    #endregion
                    break;
                case "GraphicElementVisibilityProperty":
                case "GraphicElementIsAnnotationVisibleProperty":
                case "GraphicElementIsDisplayIdVisibleProperty":
                case "GraphicElementIsMeasurementVisibleProperty":
                    // These visibility flags only affect drawing, so a full Update of the viewer
                    // is enough.
                    InternalViewer.Update();
                    break;
            }
        }

        /// <summary>
        /// Scrolls so that the rectangle the viewer asks for in BringIntoViewportRect becomes
        /// visible; other property changes are ignored.
        /// </summary>
        private void OnViewerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BringIntoViewportRect":
                    if (this.InternalViewer != null)
                    {
                        var bringIntoViewportRect = this.InternalViewer.BringIntoViewportRect;
                        // Horizontal and vertical are handled the same way: if the rectangle
                        // starts before the visible area or ends after it, the view scrolls so its
                        // left or top edge sits at the viewport edge minus the viewer margin. With
                        // offset 0, viewport width 500, a rectangle at left 600 width 200 and
                        // margin 10, the new offset is 590.
                        if (this.scrollViewer.HorizontalOffset > bringIntoViewportRect.Left)
                        {
                            this.scrollViewer.ScrollToHorizontalOffset(bringIntoViewportRect.Left - this.InternalViewer.Margin.Left);
                        }
                        else if (this.scrollViewer.HorizontalOffset + this.scrollViewer.ViewportWidth < bringIntoViewportRect.Left + bringIntoViewportRect.Width)
                        {
                            double h = bringIntoViewportRect.Left - this.InternalViewer.Margin.Left;
                            this.scrollViewer.ScrollToHorizontalOffset(h);
                        }

                        if (this.scrollViewer.VerticalOffset > bringIntoViewportRect.Top)
                        {
                            this.scrollViewer.ScrollToVerticalOffset(bringIntoViewportRect.Top - this.InternalViewer.Margin.Top);
                        }
                        else if (this.scrollViewer.VerticalOffset + this.scrollViewer.ViewportHeight < bringIntoViewportRect.Top + bringIntoViewportRect.Height)
                        {
                            double v = bringIntoViewportRect.Top - this.InternalViewer.Margin.Top;
                            this.scrollViewer.ScrollToVerticalOffset(v);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Dereferences InternalViewer without a null check, so it needs an ImageGalleryViewModel
        /// to be set.
        /// </summary>
        private void InitializeInternalViewer()
        {
            // From here on OnMouseMove writes into the viewer's PixelPositionInfo rather than the
            // default instance.
            this.pixelPositionInfo = this.InternalViewer.PixelPositionInfo;

            if (this.IsVisible)
            {
                // Activating the viewer initializes the views
                this.InternalViewer.Activate();
            }
            else
            {
                this.InternalViewer.Deactivate();
            }
        }

        /// <summary>
        /// Compares by Column and Row rather than by reference, because the cells tested here are
        /// always newly created items; it is a linear scan over the stock.
        /// </summary>
        private bool SelectionStockContainsItem(ImageGalleryItem item)
        {
            foreach (ImageGalleryItem curItem in selectionStock)
            {
                if (curItem.Column == item.Column && curItem.Row == item.Row)
                {
                    return true;
                }
            }
            return false;
        }

        /// Checks, whether an item lies in a certain column or row
        private bool RowOrColumnContainsAnyItem(int index, bool isRow)
        {
            foreach (ImageGalleryItem item in selectionStock)
            {
                if ((isRow ? item.Row == index : item.Column == index))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses rows, columns or a cell rectangle from the first boundary's header markers. Add
        /// or remove is decided only by the state of the clicked row, column or cell at mouse-down,
        /// so a whole drag either adds or removes. Remove mode also clears
        /// CreateSubsetImageFromSelectionEnabled, so the release in OnMouseLeftButtonUp adds no
        /// dimension subset.
        /// </summary>
        private void UpdateSelection(ImageGalleryItem firstBoundary, ImageGalleryItem secondBoundary)
        {
            if (firstBoundary.Column == -1)
            {
                // Only the rows of the two boundaries matter here; the column of the current hover
                // position is ignored.
                int row1 = firstBoundary.Row;
                int row2 = secondBoundary.Row;
                bool remove = RowOrColumnContainsAnyItem(row1, true);
                if (remove)
                {
                    InternalViewer.CreateSubsetImageFromSelectionEnabled = false;
                }
                this.SelectRows(row1, row2, remove);
            }
            else if (firstBoundary.Row == -1)
            {
                int column1 = firstBoundary.Column;
                int column2 = secondBoundary.Column;
                bool remove = RowOrColumnContainsAnyItem(column1, false);
                if (remove)
                {
                    InternalViewer.CreateSubsetImageFromSelectionEnabled = false;
                }
                this.SelectColumns(column1, column2, remove);
            }
            else
            {
                bool remove = this.SelectionStockContainsItem(firstBoundary);
                if (remove)
                {
                    InternalViewer.CreateSubsetImageFromSelectionEnabled = false;
                }
                // Only the cell branch records the second boundary here; for header drags callers
                // set it through SetSelectionSecondBoundary.
                this.selectionSecondBoundary = secondBoundary;
                this.SelectItems(firstBoundary, secondBoundary, remove);
            }
        }

        /// <summary>
        /// Turns a hovered or clicked position into a valid end cell for the current drag, clamping
        /// it into the grid. For a row-header drag it returns the last column of the clamped row,
        /// for a column-header drag the last row; with 5 columns and 3 rows a row-header drag to
        /// row 7 gives (4,2). A null input gives null, so callers keep their previous boundary.
        /// </summary>
        private ImageGalleryItem SetSelectionSecondBoundary(ImageGalleryItem boundary)
        {
            if (boundary != null)
            {
                if (selectionFirstBoundary.Column == -1)
                {
                    int row = Math.Min(Math.Max(0, boundary.Row), InternalViewer.RowCount - 1);
                    return new ImageGalleryItem(InternalViewer.ColumnCount - 1, row);
                }
                else if (selectionFirstBoundary.Row == -1)
                {
                    int column = Math.Min(Math.Max(0, boundary.Column), InternalViewer.ColumnCount - 1);
                    return new ImageGalleryItem(column, InternalViewer.RowCount - 1);
                }
                else
                {
                    int column = Math.Min(Math.Max(0, boundary.Column), InternalViewer.ColumnCount - 1);
                    int row = Math.Min(Math.Max(0, boundary.Row), InternalViewer.RowCount - 1);
                    return new ImageGalleryItem(column, row);
                }
            }
            return null;
        }

        private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
        {            
            // Positions are taken relative to the viewer's panel, the same coordinates
            // GetItemPosition and GetItemRect use.
            Point panePoint = e.GetPosition(this.InternalViewer.Panel);

            switch (this.InternalViewer.OperationMode)
            {
                case ViewOperationModes.Normal:
                    PrepareAddSelection(panePoint);
                    break;

                case ViewOperationModes.Pan:
                    this.currentDragStartPoint = panePoint;
                    break;

                case ViewOperationModes.SelectionZoom:
                    // A selection zoom starts only on a real cell; presses on headers or empty
                    // space leave selectionZoomGalleryItem null, and the following move and
                    // release then do nothing.
                    selectionZoomGalleryItem = InternalViewer.GetItemPosition(panePoint);
                    if (selectionZoomGalleryItem != null && selectionZoomGalleryItem.Column != -1 && selectionZoomGalleryItem.Row != -1)
                    {
                        selectionStartPoint = panePoint;
                        selectionEndPoint = panePoint;
                    }
                    else
                    {
                        selectionZoomGalleryItem = null;
                    }
                    break;
            }
            // Capturing the border keeps move and release events coming while the pointer is
            // outside it; OnMouseLeftButtonUp acts only when this capture is still held.
            Mouse.Capture(imageGalleryBorder);
            // Left unhandled so the press continues routing to the surrounding elements.
            e.Handled = false;
        }
        
        /// <summary>
        /// Starts a Normal-mode selection at the clicked position, taking one of four branches:
        /// corner click, Ctrl, Shift or plain click. Every branch snapshots the current selection
        /// first, and the Shift and plain branches clear that snapshot again because they start
        /// from an empty selection.
        /// </summary>
        private void PrepareAddSelection(Point currentPoint)
        {
            selectionStock.Clear();
            foreach (ImageGalleryItem item in InternalViewer.SelectedItems)
            {
                selectionStock.Add(item);
            }
            selectWhileMoving = true;
                    
            // May be null when the click hits nothing, in which case no branch runs and the old
            // selection is kept.
            selectionFirstBoundary = InternalViewer.GetItemPosition(currentPoint);
            if (selectionFirstBoundary != null)
            {
                // Guard against empty item: Select all
                if (selectionFirstBoundary.Column == -1 && selectionFirstBoundary.Row == -1)
                {
                    tempItem = new ImageGalleryItem(0, 0);
                    selectWhileMoving = false;
                    InternalViewer.CreateSubsetImageFromSelectionEnabled = true;
                    InternalViewer.SelectAllItems();

                    // Sets the second boundary to the last cell so the release commits the whole
                    // grid as one range.
                    selectionSecondBoundary = new ImageGalleryItem(InternalViewer.ColumnCount - 1, 
                        InternalViewer.RowCount - 1);
                }
                // If Ctrl is down, something new will be selected
                else if(Keyboard.IsKeyDown(Key.LeftCtrl)
                    || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl keeps selectionStock, so the clicked cell, row or column is toggled
                    // against the existing selection, and it becomes the new Shift anchor.
                    tempItem = SetTempItemTo(selectionFirstBoundary);

                    this.UpdateSelection(selectionFirstBoundary, selectionFirstBoundary);
                    selectionSecondBoundary = SetSelectionSecondBoundary(selectionFirstBoundary);
                }

                // Else if Shift is down, select/deselect ALL items between clicked and drop item
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Guard if Ctrl has been hit before using Shift
                    selectionStock.Clear();

                    // Shift replaces the selection with the range from the anchor cell to the
                    // clicked position; 2D data gets a rectangle, other data a reading-order run.
                    InternalViewer.ClearSelectedItemsAndDimensionSubsets();
                    InternalViewer.CreateSubsetImageFromSelectionEnabled = true;
                    if (tempItem == null)
                    {
                        // if shift down but pane never dragged       
                        tempItem = SetTempItemTo(selectionFirstBoundary);
                    }
                    selectWhileMoving = false;
                    if(this.InternalViewer.Is2Dimensional)
                    {
                        this.UpdateSelection(selectionFirstBoundary, tempItem);
                    }
                    else
                    {
                        this.SelectItemsByRowCompletion(selectionFirstBoundary, tempItem);
                    }
                    selectionSecondBoundary = SetSelectionSecondBoundary(tempItem);
                }
                // Selection start
                else
                {
                    // A plain click discards the previous selection and starts a new drag anchored
                    // at the clicked position.
                    selectionStock.Clear();
                    InternalViewer.ClearSelectedItemsAndDimensionSubsets();
                    InternalViewer.CreateSubsetImageFromSelectionEnabled = true;
                    tempItem = SetTempItemTo(selectionFirstBoundary);

                    this.UpdateSelection(selectionFirstBoundary, selectionFirstBoundary);
                    selectionSecondBoundary = SetSelectionSecondBoundary(selectionFirstBoundary);
                }
            }
        }
        
        /// <summary>
        /// Updates the status-bar pixel position on every move, then continues the active drag
        /// according to the operation mode and sets the cursor that matches the hovered position.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = this.imagePane.Content as FrameworkElement;
            Point panePoint = Mouse.GetPosition(element);
            // Converts from panel coordinates to image pixel coordinates; the casts below truncate
            // those values toward zero for the integer status-bar fields.
            panePoint = InternalViewer.GetImagePixelPosition(panePoint);
            pixelPositionInfo.SetX(panePoint.X);
            pixelPositionInfo.SetY(panePoint.Y);

            if (pixelPositionX != null) 
            {
                pixelPositionX.Int32Value = (int)pixelPositionInfo.X;
            }
            if (pixelPositionY != null)         
            {
                pixelPositionY.Int32Value = (int)pixelPositionInfo.Y;
            }
                      
            Point panelPoint = e.GetPosition(this.InternalViewer.Panel);
            ImageGalleryItem currentGalleryItem = InternalViewer.GetItemPosition(panelPoint);

            switch (this.InternalViewer.OperationMode)
            {
                case ViewOperationModes.Normal:
                    {
                        // Only extends while a press is active: mouse-up sets
                        // selectionFirstBoundary null, and Shift or corner clicks turn
                        // selectWhileMoving off.
                        if (selectionFirstBoundary != null && selectWhileMoving)
                        {
                            if (currentGalleryItem != null) 
                            {
                                this.UpdateSelection(selectionFirstBoundary, SetSelectionSecondBoundary(currentGalleryItem));
                            }
                            // The hovered position is clamped before it becomes the second
                            // boundary, so dragging past the grid edge still ends on the last row
                            // or column.
                            currentGalleryItem = SetSelectionSecondBoundary(currentGalleryItem);
                            if (currentGalleryItem != null)
                            {
                                selectionSecondBoundary = currentGalleryItem;
                            }
                        }
                    }
                    break;
                case ViewOperationModes.Pan:
                    {
                        // Middle-button drags arrive here too because OnMouseDown switches to Pan
                        // mode while that button is held.
                        if (e.LeftButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed)
                        {
                            double dx = panelPoint.X - currentDragStartPoint.X;
                            double dy = panelPoint.Y - currentDragStartPoint.Y;

                            if (InternalViewer.IsInnerZoom)
                            {
                                // Inner zoom pans in steps: the view shifts by the negative delta
                                // and the anchor moves to the current point, so each move applies
                                // only the distance since the previous one.
                                InternalViewer.ShiftInnerZoomRect(-dx, -dy);
                                currentDragStartPoint = panelPoint;
                            }
                            else
                            {
                                // The anchor is not reset here: positions are taken relative to
                                // the panel, which moves with the scrolled content, so the grabbed
                                // point stays under the cursor. Dragging 30 units right lowers the
                                // horizontal offset by 30.
                                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dx);
                                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dy);
                            }
                        }
                    }
                    break;
                case ViewOperationModes.SelectionZoom:
                    {
                        if (selectionZoomGalleryItem != null)
                        {
                            selectionEndPoint = panelPoint;
                            // GetItemRect takes row before column. The end point is clamped to the
                            // cell where the drag started, so the zoom rectangle never spans two
                            // cells.
                            var itemRect = InternalViewer.GetItemRect(selectionZoomGalleryItem.Row, selectionZoomGalleryItem.Column);
                            if (itemRect != System.Windows.Rect.Empty)
                            {
                                selectionEndPoint.X = Math.Max(selectionEndPoint.X, itemRect.Left);
                                selectionEndPoint.X = Math.Min(selectionEndPoint.X, itemRect.Left + itemRect.Width);
                                selectionEndPoint.Y = Math.Max(selectionEndPoint.Y, itemRect.Top);
                                selectionEndPoint.Y = Math.Min(selectionEndPoint.Y, itemRect.Top + itemRect.Height);
                            }

                            // Normalizes to a top-left corner with positive size, so dragging up
                            // or left works the same; start (50,40) and end (20,60) give x 20, y
                            // 40, width 30, height 20.
                            double x = Math.Min(selectionStartPoint.X, selectionEndPoint.X);
                            double y = Math.Min(selectionStartPoint.Y, selectionEndPoint.Y);
                            double width = Math.Abs(selectionStartPoint.X - selectionEndPoint.X);
                            double height = Math.Abs(selectionStartPoint.Y - selectionEndPoint.Y);
                            InternalViewer.UpdateSelectionZoomRectangle(x, y, width, height);   
                        }
                    }
                    break;
            }

            // Assigned only when it changes, which avoids resetting the cursor on every mouse
            // move.
            Cursor c = GetActiveCursor(currentGalleryItem);
            if (this.Cursor != c)
            {
                this.Cursor = c;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Also returns when the preview handler released a Pan capture first, so permanent Pan
            // mode needs no handling here.
            if (Mouse.Captured != imageGalleryBorder)
            {
                return;
            }
            Mouse.Capture(null);

            switch (this.InternalViewer.OperationMode)
            {
                case ViewOperationModes.Normal:
                    {                        
                        if(selectionFirstBoundary != null && selectionSecondBoundary != null
                            && InternalViewer.CreateSubsetImageFromSelectionEnabled)
                        {
                            // Header markers become 0 so the committed range starts at the first
                            // column or row; a click on row header 2 commits (0,2) to
                            // (ColumnCount-1,2).
                            if (selectionFirstBoundary.Column == -1)
                            {
                                selectionFirstBoundary.Column = 0;
                            }
                            if (selectionFirstBoundary.Row == -1)
                            {
                                selectionFirstBoundary.Row = 0;
                            }
                            InternalViewer.AddSelectionToDimensionSubsets(selectionFirstBoundary, selectionSecondBoundary);
                        }
                        // Ends the drag for OnMouseMove, whether or not a subset was added.
                        selectionFirstBoundary = null;
                    }
                    break;
                case ViewOperationModes.SelectionZoom:
                    {                        
                        if (selectionZoomGalleryItem != null)
                        {
                            // A click without movement applies no zoom; a drag keeps at least 4
                            // units in each direction, so a 1 by 10 drag zooms to 4 by 10.
                            if (selectionStartPoint.X != selectionEndPoint.X || selectionStartPoint.Y != selectionEndPoint.Y)
                            {
                                double x = Math.Min(selectionStartPoint.X, selectionEndPoint.X);
                                double y = Math.Min(selectionStartPoint.Y, selectionEndPoint.Y);
                                double width = Math.Abs(selectionStartPoint.X - selectionEndPoint.X);
                                double height = Math.Abs(selectionStartPoint.Y - selectionEndPoint.Y);

                                width = Math.Max(width, 4);
                                height = Math.Max(height, 4);

                                InternalViewer.ApplyZoomRectangleToInnerZoom(x, y, width, height);
                            }
                            selectionZoomGalleryItem = null;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Wheel zoom: with inner zoom active it zooms around the cursor position, otherwise it
        /// scales the whole gallery by a factor of 1.25 per notch.
        /// </summary>
        private void OnPreviewMouseWheelImagePane(object sender, MouseWheelEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            if (InternalViewer.IsInnerZoom)
            {
                Point panelPoint = e.GetPosition(this.InternalViewer.Panel);

                if (e.Delta > 0)
                {
                    InternalViewer.IncreaseInnerZoom(panelPoint);
                }
                else if (e.Delta < 0)
                {
                    InternalViewer.DecreaseInnerZoom(panelPoint);
                }
            }
            else
            {
                double zoom = 1.0;
                double oldZoom = InternalViewer.Zoom;
                if (e.Delta > 0)
                {
                    // For example, a zoom of 2.0 becomes 2.5 on wheel-up and 1.6 on wheel-down; a
                    // delta of 0 falls into the zoom-out branch.
                    zoom = oldZoom * 1.25;
                }
                else
                {
                    zoom = oldZoom / 1.25;
                }
                InternalViewer.Zoom = zoom;
            }
            // Marked handled so the ScrollViewer does not also scroll the content with the same
            // wheel event.
            e.Handled = true;
        }
        
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }
            // If the scroll viewer control is placed in a window and window is resized, then
            // the scrollViewer actual width/height can be smaller than 10. In this case 
            // InternalViewer.Viewport becomes negative and an exception is thrown because of 
            // an invalid scroll extent
            if (this.scrollViewer.ActualWidth >= 10 && this.scrollViewer.ActualHeight >= 10)
            {
                // The same 10 units are subtracted in OnSizeChanged, so both handlers give the
                // viewer the same viewport size.
                this.InternalViewer.Viewport = new Rect(e.HorizontalOffset,
                    e.VerticalOffset,
                    this.scrollViewer.ActualWidth - 10,
                    this.scrollViewer.ActualHeight - 10);
            }
        }

        /// <summary>
        /// Keeps the viewer's viewport in step with the scroll viewer size and then has it
        /// recompute its grid layout for the new space.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            // Just positive
            double width = Math.Max(e.NewSize.Width - 10, 0);
            // With a new size of 8 by 300 the viewport becomes 0 by 290.
            double height = Math.Max(e.NewSize.Height - 10, 0);

            this.InternalViewer.Viewport = new Rect(this.scrollViewer.HorizontalOffset,
                this.scrollViewer.VerticalOffset,
                width,
                height);

            // Runs after the viewport has been set, so the grid is computed for the new size.
            this.InternalViewer.UpdateGrid();            
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Zenlelio.Micro.Application.ApplicationContext.Current != null)
            {
                // Status-bar fields are looked up by name in the global object dictionary; the
                // pixel value is set to "--" because this view never writes a pixel value.
                pixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
                pixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
                statusBarPixelValue = ObjectNamespaceDictionary.Instance["StatusBar.PixelValue"] as IDataSource;
                statusBarPixelValue.Value = "--";
            }
        }        

        /// <summary>
        /// Runs as a preview event, before focused children see the key, so it first gives up when
        /// a TextBox has focus and typing must reach it.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            IInputElement focusedElement = Keyboard.FocusedElement;
            if (focusedElement is TextBox)
            {
                e.Handled = false;
                return;
            }

            var viewer = InternalViewer;
            if(viewer == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.A:
                    // Select all...
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        viewer.SelectAllItems();
                    }
                    break;
                case Key.Left:
                    // Arrow keys scroll by 80% of the viewport so a fifth of the previous view
                    // stays visible; with Left 200 and Width 1000, Right scrolls to 1000.
                    this.scrollViewer.ScrollToHorizontalOffset(viewer.Viewport.Left - 0.8 * viewer.Viewport.Width);
                    e.Handled = true;
                    break;
                case Key.Right:
                    this.scrollViewer.ScrollToHorizontalOffset(viewer.Viewport.Left + 0.8 * viewer.Viewport.Width);
                    e.Handled = true;
                    break;
                case Key.Up:
                    this.scrollViewer.ScrollToVerticalOffset(viewer.Viewport.Top - 0.8 * viewer.Viewport.Height);
                    e.Handled = true;
                    break;
                case Key.Down:
                    this.scrollViewer.ScrollToVerticalOffset(viewer.Viewport.Top + 0.8 * viewer.Viewport.Height);
                    e.Handled = true;
                    break;
                case Key.Add:
                case Key.OemPlus:
                    viewer.IncreaseZoom();
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    viewer.DecreaseZoom();
                    break;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Opens the double-clicked cell in the single-image view: it makes the Image2dViewModel
        /// view current and copies the cell's position in each image dimension into that view.
        /// Nothing happens when the click maps to no subset bounds or no single-image view exists.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            Point panePoint = e.GetPosition(this.InternalViewer.Panel);
            ImageGalleryItem item = InternalViewer.GetItemPosition(panePoint);
            SubsetBounds bounds = this.InternalViewer.GetBoundsOfGalleryItem(item);

            if (bounds != null)
            {
                if (ApplicationContext.Current != null)
                {
                    DocumentContainer documentContainer = DocumentContainerArea.Instance.CurrentDocumentContainer;
                    if (documentContainer != null)
                    {
                        if (documentContainer.ViewInfos.Contains(typeof(Image2dViewModel)))
                        {
                            documentContainer.ViewInfos.CurrentItem = documentContainer.ViewInfos[typeof(Image2dViewModel)];

                            ImageViewModel imageViewModel = documentContainer.ViewInfos.CurrentItem.Viewer as ImageViewModel;
                            if (imageViewModel != null)
                            {
                                foreach (ImageDimensionRange range in bounds)
                                {
                                    var dimension = range.Dimension;

                                    switch(dimension)
                                    {
                                        case ImageDimension.C:
                                            {
                                                // A channel range wider than one merges and selects
                                                // all channels; a single channel is selected alone
                                                // if its index exists in the channel list.
                                                var displaySettings = imageViewModel.DisplaySetting;
                                                if (range.Size > 1)
                                                {
                                                    displaySettings.MergeChannels = true;
                                                    foreach (ChannelSetting channelSetting in displaySettings.Channels)
                                                    {
                                                        channelSetting.IsSelected = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (range.Start < displaySettings.Channels.Count)
                                                    {
                                                        displaySettings.MergeChannels = false;
                                                        displaySettings.SelectedChannel = displaySettings.Channels[range.Start];
                                                    }
                                                }
                                            }
                                            break;
                                        case ImageDimension.X:
                                        case ImageDimension.Y:
                                            // Do nothing
                                            break;
                                        default:
                                            {
                                                string dimensionString = dimension.ToString();
                                                // Other dimensions move the single view to the range
                                                // start; where a dimension can switch, it becomes a
                                                // visual dimension only when the cell spans more
                                                // than one index of it.
                                                if (imageViewModel.ViewAspect.Dimensions.Contains(dimensionString))
                                                {
                                                    imageViewModel.ViewAspect.SetCurrentIndex(dimension, range.Start);
                                                    var dimensionView = imageViewModel.ViewAspect.Dimensions[dimensionString];
                                                    if(dimensionView.CanSwitchIsVisualDimension)
                                                    {
                                                        bool isVisual = bounds.GetSize(dimension) > 1;
                                                        dimensionView.IsVisualDimensionCurrently = isVisual;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }                               
                            }
                            // Marked handled only when the single view was found; otherwise the
                            // event routes on.
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A middle-button press turns on a temporary pan: the current mode is saved, Pan is set
        /// and the border captures the mouse, and OnPreviewMouseUp undoes this on release.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            Point panePoint = e.GetPosition(this.InternalViewer.Panel);
            
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                this.currentDragStartPoint = panePoint;
                this.temporaryPan = true;
                this.previousModeForTemporaryPan = this.InternalViewer.OperationMode;
                this.InternalViewer.OperationMode = ViewOperationModes.Pan;
                Mouse.Capture(imageGalleryBorder);
                e.Handled = false;
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Ends any Pan drag on release of any button. As a preview event it runs before
        /// OnMouseLeftButtonUp, so in Pan mode it releases the capture and that handler then
        /// returns early.
        /// </summary>
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (InternalViewer.OperationMode == ViewOperationModes.Pan)
            {
                if (Mouse.Captured != imageGalleryBorder)
                {
                    return;
                }
                Mouse.Capture(null);

                if (temporaryPan)
                {
                    temporaryPan = false;
                    // Restores the mode saved in OnMouseDown, so a middle-drag in Normal or
                    // SelectionZoom mode returns to that mode.
                    InternalViewer.OperationMode = previousModeForTemporaryPan;
                }

                if (this.ContextMenu != null)
                {
                    this.ContextMenu.IsEnabled = true;
                }
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Chooses the cursor from the mode and, in Normal mode, from the hovered position: corner,
        /// row header, column header or cell. A null position in Normal mode keeps the arrow.
        /// </summary>
        private Cursor GetActiveCursor(ImageGalleryItem currentGalleryItem)
        {
            Cursor cursor = Cursors.Arrow;
            if (this.InternalViewer != null )
            {
                switch (InternalViewer.OperationMode)
                {                       
                    case ViewOperationModes.Pan:
                        cursor = Cursors.Hand;
                        break;
                    case ViewOperationModes.SelectionZoom:
                        cursor = Cursors.Cross;
                        break;
                    case ViewOperationModes.Normal:
                        {
                            if (currentGalleryItem != null)
                            {
                                if(currentGalleryItem.Column == -1 && currentGalleryItem.Row == -1)
                                {
                                    // Each break here leaves the switch at once, so the header
                                    // cursor is not overwritten by the arrow assignment below.
                                    cursor = Cursors.ScrollSE;
                                    break;
                                }
                                if (currentGalleryItem.Column == -1)
                                {
                                    cursor = Cursors.ScrollE;
                                    break;
                                }
                                if (currentGalleryItem.Row == -1)
                                {
                                    cursor = Cursors.ScrollS;
                                    break;
                                }
                                cursor = Cursors.Arrow;
                            }
                        }
                        break;
                    default:
                        cursor = Cursors.Arrow;
                        break;
                }
            }
            return cursor;
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Takes keyboard focus so later key presses reach OnPreviewKeyDown.
            this.Focus();
        }
    }
}
