/*
 * Handles every mouse move over the 2D image view. When the left button is held it first
 * auto-scrolls if the pointer is outside the viewport. It then acts according to the viewer's
 * current operation mode: it shows pixel values, forwards moves to the active graphic manipulator,
 * starts a Ctrl-drag copy or move of selected overlay elements, pans, resizes the zoom or
 * selection rectangle, hit-tests elements and handles on hover, or extends a polyline or polygon
 * being drawn. The handler reads and writes shared fields such as currentDragStartPoint,
 * initDragStartPoint, copyReady, copyStarted, copyROIStarted, hitGraphicControl and hitHandle, so
 * its behaviour depends on what earlier mouse events left in them. Several branches switch
 * OperationMode, which changes how the next move is handled. Every move ends by refreshing the
 * cursor.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
    using Zenlelio.Micro.Graphics;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.ViewModels;

    /// <summary>
    /// Interaction logic for Image2dView.xaml.
    /// </summary>
    public partial class Image2dViewControl : ViewControl
    {
        /// <summary>
        /// Called when [preview mouse move].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // All geometry uses layersControl coordinates; the scroll viewer position below is
            // used only for auto-scrolling.
            Point currentMousePosRel = e.GetPosition(layersControl);
            // Snaps the point to the centre of the pixel under the mouse, for example 12.7 becomes
            // 12.5. The snapped value is used only when PixelDrawing is set.
            Point currentMousePos = new Point(Math.Floor(currentMousePosRel.X) + 0.5, Math.Floor(currentMousePosRel.Y) + 0.5);
            if (!PixelDrawing)
                currentMousePos = currentMousePosRel;
            Point currentMousePosOnScrollbar = e.GetPosition(thisImage2dViewScrollViewer);
            // Offsets are measured from currentDragStartPoint. The pan branch uses them to scroll.
            double diffX = currentMousePosRel.X - currentDragStartPoint.X;
            double diffY = currentMousePosRel.Y - currentDragStartPoint.Y;

            // Workaround: Tool tip does not refresh automatically. To have a new tool tip (with the position of the relative position) you
            // must close the old tooltip first, so that a new is calculated.
            if (this.ToolTip is ToolTip)
                (this.ToolTip as ToolTip).IsOpen = false;

            // Auto-scrolls while dragging past an edge of the viewport, by the distance the
            // pointer lies outside it. For example, X = -15 scrolls 15 units left, and X =
            // ViewportWidth + 20 scrolls 20 units right.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                double changeLeftOffset = currentMousePosOnScrollbar.X;
                if (changeLeftOffset < 0)
                    thisImage2dViewScrollViewer.ScrollToHorizontalOffset(thisImage2dViewScrollViewer.HorizontalOffset + changeLeftOffset);
                else if (changeLeftOffset > thisImage2dViewScrollViewer.ViewportWidth)
                {
                    // Only the overshoot beyond the right edge is added, not the whole X position.
                    changeLeftOffset = currentMousePosOnScrollbar.X - thisImage2dViewScrollViewer.ViewportWidth;
                    thisImage2dViewScrollViewer.ScrollToHorizontalOffset(thisImage2dViewScrollViewer.HorizontalOffset + changeLeftOffset);
                }

                // The same auto-scroll rule as above, applied vertically using ViewportHeight.
                double changeTopOffset = currentMousePosOnScrollbar.Y;
                if (changeTopOffset < 0)
                    thisImage2dViewScrollViewer.ScrollToVerticalOffset(thisImage2dViewScrollViewer.VerticalOffset + changeTopOffset);
                else if (changeTopOffset > thisImage2dViewScrollViewer.ViewportHeight)
                {
                    changeTopOffset = currentMousePosOnScrollbar.Y - thisImage2dViewScrollViewer.ViewportHeight;
                    thisImage2dViewScrollViewer.ScrollToVerticalOffset(thisImage2dViewScrollViewer.VerticalOffset + changeTopOffset);
                }
            }

            // Without a viewer, only the auto-scroll above and the cursor update below run.
            if (this.InternalViewer != null)
            {
                switch (this.InternalViewer.OperationMode)
                {
                    case CyriTix.View.ViewOperationModes.EyedropperMode:
                        this.ShowPixelValueToolTip(true);
                        break;
                    case CyriTix.View.ViewOperationModes.GraphicManipulatorMode:
                        // Moves are not forwarded while copyROIStarted is set, which happens when
                        // a Ctrl-drag began on a RectRoiGraphics element.
                        if (this.GraphicManipulator != null && !this.copyROIStarted)
                        {
                            this.GraphicManipulator.OnMouseMove(currentMousePos, e);
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.PointerMode:
                        // The Ctrl-drag copy starts only when Ctrl is held, copyReady is true and
                        // copyStarted is false. Because copyStarted is set to true once the copy
                        // begins, this block runs at most once until those flags are reset.
                        if ((this.keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl && this.copyReady == true && this.copyStarted == false)
                        {
                            double diffXini = currentMousePosRel.X - this.initDragStartPoint.X;
                            double diffYini = currentMousePosRel.Y - this.initDragStartPoint.Y;
                            // Drag threshold of 3 divided by the zoom, so the threshold in layer
                            // units gets smaller as the zoom grows. Smaller mouse moves are
                            // ignored so that a plain Ctrl-click does not copy anything.
                            double movimiento = Math.Abs(3 / InternalViewer.Zoom);
                            if (Math.Abs(diffXini) > movimiento || Math.Abs(diffYini) > movimiento)
                            {
                                GraphicElement selectedToCopyOb = null;
                                IGraphicElementHost hittedGraphicControl = FindFirstGraphicElementControlAt(currentMousePosRel);
                                if (hittedGraphicControl != null)
                                {
                                    selectedToCopyOb = hittedGraphicControl.Content as GraphicElement;
                                    // When nothing is selected, the element under the mouse
                                    // becomes the only selection, so Ctrl-dragging an unselected
                                    // element still copies it.
                                    if (this.InternalViewer.Overlay.SelectedElements == null || this.InternalViewer.Overlay.SelectedElements.Count < 1)
                                    {
                                        GraphicElementCollection selectedGraphic = new GraphicElementCollection();
                                        selectedGraphic.Add(selectedToCopyOb);
                                        this.InternalViewer.Overlay.SelectedElements = selectedGraphic;
                                    }

                                    // Continues only if the element under the mouse is part of the
                                    // selection. If other elements are selected and this one is
                                    // not, nothing is copied.
                                    if (this.InternalViewer.Overlay.SelectedElements != null && this.InternalViewer.Overlay.SelectedElements.Contains(selectedToCopyOb))
                                    {
                                        // The copy path runs only when the active layer's flags do
                                        // not include ElementsMovable.
                                        if ((this.InternalViewer.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.ElementsNoMove) == GraphicLayerFlags.ElementsNoMove)
                                        {
                                            // These flag changes stop this block from running
                                            // again on later moves.
                                            copyReady = false;
                                            copyStarted = true;
                                            this.copyROIStarted = false;

                                            GraphicElementCollection copyElements = new GraphicElementCollection();
                                            GraphicElementCollection movingElements = new GraphicElementCollection();

                                            foreach (GraphicElement ge in this.InternalViewer.Overlay.SelectedElements)
                                            {
                                                // Skips selected elements that can no longer be
                                                // found in the overlay.
                                                if (this.InternalViewer.Overlay.FindGraphicElement(ge) != null)
                                                {
                                                    // RectRoiGraphics elements are not cloned. Setting
                                                    // copyROIStarted also stops the
                                                    // GraphicManipulatorMode branch from forwarding
                                                    // moves, and it decides the mode chosen at the end
                                                    // of this block.
                                                    if (ge.Category == "RectRoiGraphics")
                                                    {
                                                        this.SynchronizeGUIWithSelectedElements();
                                                        this.copyROIStarted = true;
                                                    }
                                                    else
                                                    {
                                                        // Each clone gets the original's measurements copied
                                                        // over explicitly. The original goes into
                                                        // movingElements and the clone into copyElements.
                                                        GraphicElement newGraphicElement = ge.Clone();
                                                        FeatureMeasurer.SetMeasurements(newGraphicElement, FeatureMeasurer.GetMeasurements(ge));
                                                        copyElements.Add(newGraphicElement);
                                                        movingElements.Add(ge);
                                                    }
                                                }
                                            }
                                            if (movingElements.Count > 0)
                                            {
                                                // The shift is the drag start minus the current
                                                // point. For example, a start of (100,50) and a
                                                // mouse at (110,60) give (-10,-10) for the original
                                                // elements.
                                                double shiftX = this.initDragStartPoint.X - currentMousePos.X;
                                                double shiftY = this.initDragStartPoint.Y - currentMousePos.Y;
                                                this.InternalViewer.Overlay.Command.MoveElements(movingElements, shiftX, shiftY);
                                                foreach (GraphicElement ge in movingElements)
                                                    ge.HandleVisibility = Visibility.Visible;
                                            }
                                            if (copyElements.Count > 0)
                                            {
                                                // Adds the clones to the active layer's usage and
                                                // builds a manipulator for them.
                                                this.InternalViewer.Overlay.NewGraphicElementDrawn = false;
                                                this.InternalViewer.Overlay.RestoreElements(copyElements, this.InternalViewer.Overlay.ActiveLayer.Usage);
                                                this.CreateGraphicManipulator(copyElements, this.InternalViewer.Overlay.ActiveGraphicManipulatorDictionary);
                                                GraphicElementsManipulator graphicElementsManipulator = this.GraphicManipulator as GraphicElementsManipulator;
                                                if (graphicElementsManipulator != null)
                                                {
                                                    // ParentElements must be assigned before the next
                                                    // line, while SelectedElements still holds the
                                                    // originals. Otherwise it would receive the copies.
                                                    graphicElementsManipulator.ParentElements = this.InternalViewer.Overlay.SelectedElements;
                                                }
                                                this.InternalViewer.Overlay.SelectedElements = copyElements;

                                                // Refreshes the copies' data from the current image
                                                // accessor before the GUI is synchronized.
                                                GraphicsHelper.UpdateDataFrom(copyElements, this.InternalViewer.CurrentImageAccessor);
                                                this.SynchronizeGUIWithSelectedElements();
                                                // Resets the drag origin to this point, so the
                                                // manipulator's drag starts here and not at the
                                                // original press.
                                                currentDragStartPoint = currentMousePos;
                                                currentGraphicElement = null;
                                                IGraphicElementHost hitGraphic = FindFirstGraphicElementControlAt(currentMousePosRel);
                                                if (hitGraphic != null)
                                                {
                                                    // Uses the first contour handle owned by the first
                                                    // copy as the drag handle. The OnMouseDown call
                                                    // below then begins dragging that copy.
                                                    foreach (Handle h in copyElements[0].GetHandles())
                                                    {
                                                        if ((int)h.OwnerContext == (int)GraphicHandleID.Center && h.Owner == copyElements[0])
                                                        {
                                                            GraphicManipulator.CurrentDragHandle = h;
                                                            break;
                                                        }
                                                    }
                                                }
                                                GraphicManipulator.OnMouseDown(currentMousePos, e);
                                                // From now on, moves go to the
                                                // GraphicManipulatorMode branch. The break leaves
                                                // the switch, so the forwarding below is skipped for
                                                // this move.
                                                this.InternalViewer.OperationMode = View.ViewOperationModes.GraphicManipulatorMode;
                                                break;
                                            }
                                            else if (!this.copyROIStarted)
                                            {
                                                // No clones and no ROI were found, so the view falls
                                                // back to rubber-band selection.
                                                this.InternalViewer.OperationMode = View.ViewOperationModes.SelectElementMode;
                                                break;
                                            }
                                            else
                                            {
                                                this.InternalViewer.OperationMode = View.ViewOperationModes.GraphicManipulatorMode;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // In pointer mode, moves go to the existing manipulator. The drag origin
                        // follows the mouse so that each move is a step from the previous one.
                        if (this.GraphicManipulator != null)
                        {
                            this.currentDragStartPoint = currentMousePos;
                            this.GraphicManipulator.OnMouseMove(currentMousePos, e);
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.PanMode:
                        // The option defaults to true. When it is false, mouse moves never pan in
                        // this mode.
                        bool useCenterAsDragStartPoint = Options.Instance.GetValue("EasyTouch_Base_TestAllowImage2dPreviewMouseMovePan", true);
                        if (useCenterAsDragStartPoint)
                        {
                            if (e.LeftButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed)
                            {
                                this.currentDragStartPoint = new Point(currentMousePosRel.X - diffX, currentMousePosRel.Y - diffY);
                                // Scrolls against the drag, scaled by Zoom. For example, diffX =
                                // 10 at Zoom 2 reduces the horizontal offset by 20.
                                thisImage2dViewScrollViewer.ScrollToHorizontalOffset(thisImage2dViewScrollViewer.HorizontalOffset - (diffX * (double)this.Zoom));
                                thisImage2dViewScrollViewer.ScrollToVerticalOffset(thisImage2dViewScrollViewer.VerticalOffset - (diffY * (double)this.Zoom));
                            }
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.PanAndZoomSelectionMode:
                        // Normalizes the rectangle so it works for a drag in any direction. For
                        // example, a start of (40,30) and an end of (10,50) give left 10, top 30,
                        // width 30 and height 20.
                        if (this.zoomRectangle != null)
                        {
                            this.selectionEndPoint = currentMousePosRel;
                            double selRectLeft = Math.Min(this.selectionStartPoint.X, this.selectionEndPoint.X);
                            double selRectTop = Math.Min(this.selectionStartPoint.Y, this.selectionEndPoint.Y);
                            this.zoomRectangle.Left = selRectLeft;
                            this.zoomRectangle.Top = selRectTop;
                            this.zoomRectangle.Width = Math.Abs(this.selectionStartPoint.X - this.selectionEndPoint.X);
                            this.zoomRectangle.Height = Math.Abs(this.selectionStartPoint.Y - this.selectionEndPoint.Y);
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.SelectElementMode:
                        // While a selection rectangle exists, it is resized using the same
                        // normalization as the zoom rectangle. Otherwise the move is a hover hit
                        // test.
                        if (this.selectionRectangle != null)
                        {
                            this.selectionEndPoint = currentMousePosRel;
                            double selRectLeft = Math.Min(this.selectionStartPoint.X, this.selectionEndPoint.X);
                            double selRectTop = Math.Min(this.selectionStartPoint.Y, this.selectionEndPoint.Y);
                            this.selectionRectangle.SetRectangle(selRectLeft, selRectTop, Math.Abs(this.selectionStartPoint.X - this.selectionEndPoint.X), Math.Abs(this.selectionStartPoint.Y - this.selectionEndPoint.Y));
                        }
                        else
                        {
                            // Stores the hovered element in hitGraphicControl. Its handle is
                            // hit-tested only if the element is already selected.
                            this.hitGraphicControl = FindFirstGraphicElementControlAt(currentMousePosRel);
                            if (this.hitGraphicControl != null)
                            {
                                if (this.hitGraphicControl.IsSelected)
                                {
                                    hitHandle = this.hitGraphicControl.HitTest(currentMousePosRel);
                                }
                            }
                            else
                            {
                                // Nothing is under the mouse, so an open viewport tooltip is
                                // closed.
                                if (this.viewport.ToolTip != null && this.viewport.ToolTip is ToolTip)
                                {
                                    (this.viewport.ToolTip as ToolTip).IsOpen = false;
                                }
                            }
                        }

                        break;


                    case CyriTix.View.ViewOperationModes.RoiMode:
                        {
                            this.hitGraphicControl = FindFirstGraphicElementControlAt(currentMousePosRel);
                            if (this.hitGraphicControl != null)
                            {
                                if (this.hitGraphicControl.IsSelected)
                                {
                                    hitHandle = this.hitGraphicControl.HitTest(currentMousePosRel);
                                    // Keeps the hit handle unless it is a contour handle whose
                                    // geometry is missing or does not contain the point. In ROI
                                    // mode, a contour hit therefore counts only inside the filled
                                    // area.
                                    if (!((int)hitHandle.OwnerContext != (int)GraphicHandleID.Center || (hitHandle.Geometry != null && hitHandle.Geometry.FillContains(currentMousePosRel))))
                                        hitHandle = null;
                                }
                            }
                            else
                            {
                                if (this.viewport.ToolTip != null && this.viewport.ToolTip is ToolTip)
                                {
                                    (this.viewport.ToolTip as ToolTip).IsOpen = false;
                                }
                            }
                        }
                        break;

                    case CyriTix.View.ViewOperationModes.PartProgramMode:
                        if (this.GraphicManipulator != null)
                        {
                            this.currentDragStartPoint = currentMousePos;
                            this.GraphicManipulator.OnMouseMove(currentMousePos, e);
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.PolylineMode:
                        if (this.editPolyline != null)
                        {
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                // With the button held, each move appends a point, which traces a
                                // freehand path.
                                this.editPolyline.Points.Add(currentMousePosRel);
                            }
                            else
                            {
                                // With the button released, the last point follows the mouse as a
                                // rubber-band segment. Nothing happens while the list is empty.
                                if (this.editPolyline.Points.Count > 0)
                                    this.editPolyline.Points[this.editPolyline.Points.Count - 1] = currentMousePosRel;
                            }
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.PolygonMode:
                        if (this.editPolygon != null)
                        {
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                // Appends points while dragging and otherwise moves the last
                                // vertex, in the same way as the polyline branch.
                                this.editPolygon.Points.Add(currentMousePosRel);
                            }
                            else
                            {
                                if (this.editPolygon.Points.Count > 0)
                                    this.editPolygon.Points[this.editPolygon.Points.Count - 1] = currentMousePosRel;
                            }
                        }

                        break;

                    case CyriTix.View.ViewOperationModes.PixelMode:
                        // Pixel mode also edits editPolygon, using the same append or rubber-band
                        // logic as polygon mode.
                        if (this.editPolygon != null)
                        {
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                this.editPolygon.Points.Add(currentMousePosRel);
                            }
                            else
                            {
                                if (this.editPolygon.Points.Count > 0)
                                    this.editPolygon.Points[this.editPolygon.Points.Count - 1] = currentMousePosRel;
                            }
                        }

                        break;
                }
            }

            // Set cursor every move
            {
                // The cursor is assigned only when it differs, so a move that changes nothing does
                // not reassign the Cursor property.
                Cursor newCursor = this.GetActiveCursor();
                if (this.Cursor != newCursor)
                    this.Cursor = newCursor;
            }
        }
    }
}
