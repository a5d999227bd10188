/*
 * Finishes mouse gestures on a 2D image view and handles double-click and mouse-leave. The
 * mouse-up handler first releases capture and forwards the release to the viewer. It then branches
 * on the viewer's OperationMode to complete zoom-box, rubber-band selection, drawing, editing,
 * panning, copy-drag, pasting, contour splitting and shape cutting or merging. Most branches hand
 * control back by setting a new OperationMode, usually Selecting, and end by syncing the GUI with
 * the overlay's SelectedElements. Fields such as lastElement, currentGraphicElement, keyPressed
 * and the copy flags are shared with the press and move handlers and carry state from one gesture
 * to the next. A double-click either completes the shape being drawn or switches the container to
 * the split view and copies the dimension indices across.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace CyriTix.Controls
{
    /// <summary>
    /// Control for arbitrary 2D image view with zooming and panning, overlays, graphics drawing etc.
    /// </summary>
    public partial class Image2dViewControl : ViewControl
    {
        #region Event Handler

        #region View controls

        /// <summary>
        /// Runs on every mouse release over the view. It uses two coordinate systems: image-pane
        /// positions for the viewer, zoom, selection and pasting, and layer positions for graphic
        /// manipulators.
        /// </summary>
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The pixel value tooltip is opened again once the button is released.
            if (this.pixelValueToolTip != null)
            {
                this.pixelValueToolTip.IsOpen = true;
            }

            // This must be read before the capture is released on the next line, or it would
            // always be false. Branches that need a real drag that began on the image border check
            // this flag, so a release without a matching press does nothing.
            bool hasCapturedImageBorder = Mouse.Captured == this.thisImage2dViewBorder;
            Mouse.Capture(null);

            /*
             * Point where the mouse-click happened, 
             * this point is needed for normal mode, draw mode (not pixel drawing)
             * and ROI mode
             */
            Point imageMousePosition = e.GetPosition(this.imagePane);
            // The viewer sees the release before any mode-specific handling below, and its
            // interaction info goes back to Normal whatever the mode is.
            this.InternalViewer.OnMouseUp(imageMousePosition, e);
            this.InternalViewer.UserInteractionInfo.Set(UserInteractionMode.Normal, Key.None, imageMousePosition, 0);

            /*
             * This point is needed for drawing if PixelDrawing property is set to true.
             * It's lying on the center of the next point (0.5, 0.5) in every need to draw
             * sharp lines or other graphical elements
             */
            Point layerMousePosition = e.GetPosition(this.layersControl);
            // With PixelDrawing on, the point snaps to the center of its pixel, e.g. (10.7, 3.2)
            // becomes (10.5, 3.5), so that lines drawn on it render sharp.
            Point drawingPosition = new Point(System.Math.Floor(layerMousePosition.X) + 0.5, System.Math.Floor(layerMousePosition.Y) + 0.5);

            if (!this.PixelDrawing)
            {
                drawingPosition = layerMousePosition;
            }
            
            // Each case finishes the gesture its mode started. Several cases change OperationMode,
            // which is why the cursor is recomputed after the switch.
            switch (this.InternalViewer.OperationMode)
            {
                case ViewOperationModes.ZoomSelection:
                    // The zoom box leaves the fixed layer even when the drag did not start on the
                    // border. Only a captured drag goes on to zoom and scroll.
                    if (this.zoomRectangle != null)
                    {
                        this.InternalViewer.Overlay.RemoveElementFromFixedLayer(this.zoomRectangle);
                        if (hasCapturedImageBorder)
                        {
                            this.zoomRectangle = null;
                            // This value is replaced below by the fit factor before it is used.
                            double zoom = System.Math.Max(0.0001, this.InternalViewer.Zoom);
                            double viewportWidth = this.thisImage2dViewScrollViewer.ViewportWidth;
                            double viewportHeight = this.thisImage2dViewScrollViewer.ViewportHeight;
                            // Start and end points may be in any order, so only the absolute
                            // difference is used.
                            double zoomRectangleWidth = System.Math.Abs(this.selectionStartPoint.X - this.selectionEndPoint.X);
                            double zoomRectangleHeight = System.Math.Abs(this.selectionStartPoint.Y - this.selectionEndPoint.Y);

                            // adjust dimensions to minimum rectangle if it is too small
                            zoomRectangleWidth = System.Math.Max(zoomRectangleWidth, 4);
                            // The 4-unit floor keeps a click or tiny drag from producing a huge
                            // zoom or a division by zero. For example, a 1x1 drag on an 800-wide
                            // viewport is treated as 4x4 and gives a factor of 200 instead of 800.
                            zoomRectangleHeight = System.Math.Max(zoomRectangleHeight, 4);
                            
                            // The smaller of the two factors is used so the whole box fits. For
                            // example, with an 800x600 viewport and a 200x100 box the factors are
                            // 4 and 6, so the zoom is 4.
                            double factorToFitWidth = viewportWidth / zoomRectangleWidth;
                            double factorToFitHeight = viewportHeight / zoomRectangleHeight;

                            // more than 100% zoom allowed
                            zoom = System.Math.Min(factorToFitWidth, factorToFitHeight);
                            this.InternalViewer.Zoom = zoom;
                            // The zoom is read back so that the scroll math uses the value the
                            // viewer actually stored for the request.
                            zoom = this.InternalViewer.Zoom;

                            // populate values to zoom in the pixel pane
                            viewportWidth = this.thisImage2dViewScrollViewer.ViewportWidth;
                            // The viewport is read again after the zoom change, so centering uses
                            // the current size.
                            viewportHeight = this.thisImage2dViewScrollViewer.ViewportHeight;

                            // The viewer scrolls so the box center sits in the middle of the
                            // viewport. With the example above (center x 200, StartX 0, zoom 4,
                            // width 800) the offset is 200*4 - 400 = 400.
                            double xValue = 0.5 * (this.selectionStartPoint.X + this.selectionEndPoint.X);
                            double xValueInVirtualCoordinates = xValue - this.InternalViewer.ImageDocumentBounds.StartX;
                            double scrollHorizontalOffset = (xValueInVirtualCoordinates * zoom) - (0.5 * viewportWidth);
                            this.thisImage2dViewScrollViewer.ScrollToHorizontalOffset(scrollHorizontalOffset);

                            // The vertical offset uses the same formula as the horizontal one.
                            // With center y 100, StartY 0, zoom 4 and height 600 it is 400 - 300 =
                            // 100.
                            double yValue = 0.5 * (this.selectionStartPoint.Y + this.selectionEndPoint.Y);
                            double yValueInVirtualCoordinates = yValue - this.InternalViewer.ImageDocumentBounds.StartY;
                            double scrollVerticalOffset = (yValueInVirtualCoordinates * zoom) - (0.5 * viewportHeight);
                            this.thisImage2dViewScrollViewer.ScrollToVerticalOffset(scrollVerticalOffset);
                        }
                    }
                    break;
                case ViewOperationModes.Selecting:
                    // The rubber band is removed from the manipulation layer, and that layer is
                    // then removed from the layer list.
                    if (this.selectionRectangle != null)
                    {
                        GraphicLayer graphicLayer = this.InternalViewer.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Manipulation);
                        graphicLayer.Elements.Remove(this.selectionRectangle);
                        this.InternalViewer.Overlay.Layers.Remove(graphicLayer); 

                        // The hit rectangle starts at the smaller corner and takes its size from
                        // selectionRectangle. It must therefore be built before selectionRectangle
                        // is set to null.
                        if (hasCapturedImageBorder)
                        {
                            GraphicElementCollection selectedElements = new GraphicElementCollection();

                            double startvPoint_x = System.Math.Min(this.selectionStartPoint.X, this.selectionEndPoint.X);
                            double startvPoint_y = System.Math.Min(this.selectionStartPoint.Y, this.selectionEndPoint.Y);

                            // Elements that the rectangle hits are collected into
                            // selectedElements. The last argument is false.
                            FindIntersectionInGraphicLayersControl(this.layersControl, new Rect(startvPoint_x, startvPoint_y, this.selectionRectangle.Width, this.selectionRectangle.Height), selectedElements, false);
                            this.selectionRectangle = null;

                            this.thisImage2dViewTempContainer.Content = null;
                            // The selection is replaced when something was hit, or when something
                            // was already selected, which clears it. An empty drag with nothing
                            // selected leaves SelectedElements untouched.
                            if (selectedElements.Count > 0 || (this.InternalViewer.Overlay.SelectedElements != null && this.InternalViewer.Overlay.SelectedElements.Count > 0))
                            {
                                this.InternalViewer.Overlay.SelectedElements = selectedElements;
                            }

                            this.SynchronizeGUIWithSelectedElements();
                        }
                    }
                    break;
                case ViewOperationModes.Drawing:
                // DrawingNewShape falls back to Drawing after the release, so the next press
                // continues in plain drawing mode.
                case ViewOperationModes.DrawingNewShape:
                    if (hasCapturedImageBorder)
                    {
                        if (this.GraphicManipulator != null)
                        {
                            this.GraphicManipulator.OnMouseUp(drawingPosition, e);
                        }
                        this.InternalViewer.OperationMode = ViewOperationModes.Drawing;
                    }
                    break;
                case ViewOperationModes.GraphicEdit:

                    if (hasCapturedImageBorder)
                    {
                        // The hit handle is cleared and the element is marked modified before the
                        // manipulator sees the release.
                        if (this.currentGraphicElement != null)
                        {
                            this.currentGraphicElement.HitHandleContext = null;
                            this.currentGraphicElement.SetModified();
                        }

                        // With Shift or Ctrl held, an element whose control is no longer selected
                        // after the click is dropped from the selection. The manipulator is then
                        // rebuilt for the remaining elements.
                        if ((this.keyPressed & KeyFlag.Shift) == KeyFlag.Shift || (this.keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl)
                        {
                            if (this.currentGraphicElement != null)
                            {
                                // only for user controls.
                                GraphicElementControl graphicElementControl = this.GetGraphicElementControl(this.currentGraphicElement) as GraphicElementControl;
                                if (graphicElementControl != null && !graphicElementControl.IsSelected)
                                {
                                    this.InternalViewer.Overlay.SelectedElements.Remove(this.currentGraphicElement);
                                    this.CreateGraphicManipulator(this.InternalViewer.Overlay.SelectedElements, this.InternalViewer.Overlay.ActiveGraphicManipulatorDictionary);
                                }
                            }
                        }

                        // The context menu is enabled again at the end of the gesture.
                        if (this.ContextMenu != null)
                        {
                            this.ContextMenu.IsEnabled = true;
                        }
                        
                        if (this.GraphicManipulator != null)
                        {
                            this.GraphicManipulator.OnMouseUp(drawingPosition, e);
                        }

                        this.SynchronizeGUIWithSelectedElements();
                        // If the manipulator or an earlier step marked the event handled, the
                        // selection is cleared and the GUI is synced a second time.
                        if (e.Handled)
                        {
                            this.InternalViewer.Overlay.SelectedElements = new GraphicElementCollection();
                            this.SynchronizeGUIWithSelectedElements();
                        }

                        // After an edit the view returns to the mode kept in
                        // modeSelectingWhilePan.
                        this.InternalViewer.OperationMode = this.modeSelectingWhilePan;
                    }
                    break;
                case ViewOperationModes.Panning:
                    if (hasCapturedImageBorder)
                    {
                        // A temporary pan ends by restoring the mode it interrupted. A pan chosen
                        // as the mode itself stays in Panning.
                        if (this.temporaryPan)
                        {
                            this.temporaryPan = false;
                            this.InternalViewer.OperationMode = this.previousModeForTemporaryPan;
                        }

                        if (this.ContextMenu != null)
                        {
                            this.ContextMenu.IsEnabled = true;
                        }

                        this.Cursor = this.GetActiveCursor();
                    }
                    break;
                // This case does not test hasCapturedImageBorder and acts whenever a manipulator
                // exists. It handles three exclusive cases: Ctrl-copy of a ROI, the end of a
                // copy-drag without Ctrl, and normal completion of a drawn shape.
                case ViewOperationModes.GraphicDraw:
                    {
                        if (this.GraphicManipulator != null)
                        {
                            // When a ROI copy was started with Ctrl held, the first selected
                            // rectangle found on the presentation layer triggers CopyROI and the
                            // switch to Selecting. The loop stops at that first match.
                            if (this.copyROIStarted && ((this.keyPressed & KeyFlag.Ctrl) == KeyFlag.Ctrl))
                            {
                                GraphicLayer graphicLayer = this.InternalViewer.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Presentation);
                                if (graphicLayer != null)
                                {
                                    foreach (GraphicElement graphicElement in graphicLayer.Elements)
                                    {
                                        if (graphicElement is RectangleGraphics && this.InternalViewer.Overlay.SelectedElements.Contains(graphicElement))
                                        {
                                            this.InternalViewer.CopyROI();
                                            this.InternalViewer.OperationMode = ViewOperationModes.Selecting;
                                            break;
                                        }
                                    }
                                }

                                // This branch is only entered with the Ctrl bit set, so the XOR
                                // clears it. The held key is then no longer treated as down for
                                // the next gesture.
                                this.keyPressed ^= KeyFlag.Ctrl;
                            }
                            else if (this.copyStarted && ((this.keyPressed & KeyFlag.Ctrl) == 0))
                            {
                                // A copy-drag released without Ctrl drops the dragged copies and
                                // instead moves the originals by the offset between the first copy
                                // and the first original. For example, a copy centered at x=50
                                // from an original at x=20 moves every original by 30.
                                GraphicElementsManipulator geManipulator = this.GraphicManipulator as GraphicElementsManipulator;
                                if (geManipulator != null)
                                {
                                    GraphicElementCollection elements = geManipulator.Elements;
                                    GraphicElementCollection parentElements = geManipulator.ParentElements;
                                    if (parentElements != null && parentElements.Count > 0)
                                    {
                                        double deltaX = elements[0].CenterX - parentElements[0].CenterX;
                                        double deltaY = elements[0].CenterY - parentElements[0].CenterY;

                                        foreach (GraphicElement ge in elements)
                                        {
                                            this.InternalViewer.Overlay.RemoveElement(ge);
                                        }

                                        // Only the parents are moved, through the overlay's
                                        // Command. The copies were removed one by one just above.
                                        this.InternalViewer.Overlay.Command.MoveElements(parentElements, deltaX, deltaY);
                                    }

                                    // The originals become the selection, whether or not they were
                                    // moved.
                                    this.InternalViewer.Overlay.SelectedElements = parentElements;
                                    this.SynchronizeGUIWithSelectedElements();
                                }

                                this.InternalViewer.OperationMode = ViewOperationModes.Selecting;
                            }
                            else if (this.GraphicManipulator != null)
                            {
                                // The shape under construction receives the release. Only when the
                                // manipulator reports Done is the new element committed to the
                                // overlay and selected.
                                this.GraphicManipulator.OnMouseUp(drawingPosition, e);

                                if (this.GraphicManipulator.OperationMode == GraphicOperationMode.Done)
                                {
                                    GraphicElementsManipulator manipulator = this.GraphicManipulator as GraphicElementsManipulator;
                                    if (manipulator != null)
                                    {
                                        GraphicElementCollection elements = manipulator.Elements;
                                        this.InternalViewer.Overlay.Command.AddElements(elements);
                                        this.InternalViewer.Overlay.SelectedElements = elements;
                                        this.SynchronizeGUIWithSelectedElements();
                                    }
                                    
                                    // if not kept then set stored category to null then new GraphicElements are created in by GraphicElementManipulator.
                                    if (!this.InternalViewer.Overlay.IsShapeSelectionKept)
                                    {
                                        this.InternalViewer.Overlay.NextNewShapeCategory = null;
                                    }

                                    // The finished element is remembered in lastElement, and
                                    // Pasting on an empty selection clones it.
                                    // currentGraphicElement is reset so the next press starts a
                                    // new shape.
                                    this.InternalViewer.Overlay.NewGraphicElementDrawn = true;

                                    this.lastElement = this.currentGraphicElement;
                                    this.currentGraphicElement = null;

                                    // A drawing that finishes during a copy returns to Selecting.
                                    // The manipulator is also flagged as changed.
                                    if (this.copyStarted)
                                    {
                                        this.InternalViewer.OperationMode = ViewOperationModes.Selecting;

                                        if (!this.GraphicManipulator.IsStateChanged)
                                        {
                                            this.GraphicManipulator.IsStateChanged = true;
                                        }
                                    }
                                }

                                // The release is marked handled whether or not the shape is
                                // finished.
                                e.Handled = true;
                            }

                            // Both copy flags are reset after every release in this mode,
                            // whichever branch ran.
                            this.copyStarted = false;
                            this.copyROIStarted = false;
                        }
                    }
                    break;
                case ViewOperationModes.Pasting:
                    if (hasCapturedImageBorder)
                    {
                        // With nothing selected, a clone of lastElement is centered on the click
                        // point. If there is no lastElement, nothing is pasted.
                        if (this.InternalViewer.Overlay.SelectedElements == null || this.InternalViewer.Overlay.SelectedElements.Count == 0)
                        {
                            if (this.lastElement != null)
                            {
                                GraphicElementCollection geCollection = new GraphicElementCollection();

                                GraphicElement clone = this.lastElement.Clone();
                                // Each clone gets a fresh GUID name, so it never shares a
                                // UniqueName with its source.
                                clone.UniqueName = Guid.NewGuid().ToString();
                                clone.MoveElementToNewCenter(imageMousePosition.X, imageMousePosition.Y);
                                // With auto color on, stroke and foreground both take the
                                // overlay's NewElementColor; otherwise the clone keeps the
                                // source's colors.
                                if (this.InternalViewer.Overlay.IsAutoColor)
                                {
                                    Brush newElementColor = this.InternalViewer.Overlay.NewElementColor;
                                    clone.Stroke = newElementColor;
                                    clone.Foreground = newElementColor;
                                }
                                geCollection.Add(clone);
                                this.InternalViewer.Overlay.Command.AddElements(geCollection);
                                this.InternalViewer.Overlay.SelectedElements = geCollection;
                                this.SynchronizeGUIWithSelectedElements();
                            }
                        }
                        else if (this.InternalViewer.Overlay.SelectedElements != null && this.InternalViewer.Overlay.SelectedElements.Count > 0)
                        {
                            // Go over all elements and find the current bound
                            double minX = this.InternalViewer.Overlay.SelectedElements[0].CenterX;
                            // The min and max of the element centers start at the first element.
                            // The loop from index 1 widens them to a box that spans every selected
                            // center.
                            double minY = this.InternalViewer.Overlay.SelectedElements[0].CenterY;
                            double maxX = minX;
                            double maxY = minY;

                            for (int j = 1; j < this.InternalViewer.Overlay.SelectedElements.Count; j++)
                            {
                                GraphicElement currentElement = this.InternalViewer.Overlay.SelectedElements[j];
                                if (minX == -1 || minX > currentElement.CenterX)
                                {
                                    minX = currentElement.CenterX;
                                }
                                if (minY == -1 || minY > currentElement.CenterY)
                                {
                                    minY = currentElement.CenterY;
                                }
                                if (maxX == -1 || maxX < currentElement.CenterX)
                                {
                                    maxX = currentElement.CenterX;
                                }
                                if (maxY == -1 || maxY < currentElement.CenterY)
                                {
                                    maxY = currentElement.CenterY;
                                }
                            }

                            // The offset moves the middle of that box onto the click point shifted
                            // by the image bounds start. For example, centers at x=10 and x=30
                            // give a middle of 20; a click at x=100 with StartX 0 gives an offset
                            // of 80, placing the clones at 90 and 110.
                            double offsetX = imageMousePosition.X + this.InternalViewer.CurrentImageAccessor.Bounds.StartX - (minX + (maxX - minX) / 2);
                            double offsetY = imageMousePosition.Y + this.InternalViewer.CurrentImageAccessor.Bounds.StartY - (minY + (maxY - minY) / 2);

                            GraphicElementCollection geCollection = new GraphicElementCollection();
                            // Clone all Selected graphicElements
                            foreach (GraphicElement ge in this.InternalViewer.Overlay.SelectedElements)
                            {
                                GraphicElement clone = ge.Clone();
                                clone.UniqueName = Guid.NewGuid().ToString();
                                Point center = new Point(clone.CenterX + offsetX, clone.CenterY + offsetY);
                                clone.MoveElementToNewCenter(center.X, center.Y);
                                if (this.InternalViewer.Overlay.IsAutoColor)
                                {
                                    Brush newElementColor = this.InternalViewer.Overlay.NewElementColor;
                                    clone.Stroke = newElementColor;
                                    clone.Foreground = newElementColor;
                                }
                                // lastElement ends up holding the last clone made, which a later
                                // paste on an empty selection uses.
                                this.lastElement = clone;
                                
                                geCollection.Add(clone);
                            }
                            // All clones are added in one AddElements call on the overlay's
                            // Command and replace the selection.
                            this.InternalViewer.Overlay.Command.AddElements(geCollection);
                            this.InternalViewer.Overlay.SelectedElements = geCollection;
                            this.SynchronizeGUIWithSelectedElements();
                        }

                        // This runs for both paste paths. It passes the current selection together
                        // with the current image accessor.
                        GraphicsHelper.UpdateDataFrom(this.InternalViewer.Overlay.SelectedElements, this.InternalViewer.CurrentImageAccessor);
                    }
                    break;
                case ViewOperationModes.TraceContour:
                    {
                        // Only a right-button release ends contour tracing. Other buttons leave
                        // the polyline in place so tracing can go on.
                        if (this.editPolyline != null)
                        {
                            if (e.ChangedButton == MouseButton.Right)
                            {
                                this.InternalViewer.Overlay.RemoveElementFromFixedLayer(this.editPolyline);

                                IList<Point> shape = new List<Point>();
                                // The traced points are flattened into a point list, with 1.0 as
                                // the last argument, before the split. The polyline is passed
                                // open, with no closing point added.
                                GeometryHelper.GetFlattenedShape(this.editPolyline.Points, shape, 1.0);
                                this.SplitPolygonWithReferenceShape(shape);
                                this.editPolyline = null;

                                // After the split the view always returns to Selecting and the
                                // release is marked handled.
                                this.InternalViewer.OperationMode = ViewOperationModes.Selecting;

                                e.Handled = true;
                            }
                        }
                    }
                    break;
                case ViewOperationModes.ShapeCutterShape:
                    {
                        if (this.editPolygon != null)
                        {
                            if (e.ChangedButton == MouseButton.Right)
                            {
                                this.InternalViewer.Overlay.RemoveElementFromFixedLayer(this.editPolygon);
                                
                                IList<Point> shape = new List<Point>();
                                GeometryHelper.GetFlattenedShape(this.editPolygon.Points, shape, 1.0);
                                // The shape is only closed and used when it has at least three
                                // points. With fewer it is discarded, but the polygon is still
                                // cleared and the mode still goes back to Selecting.
                                if (shape.Count > 2)
                                {
                                    //close the shape manually
                                    shape.Add(shape[0]);
                                    this.CutPolygonWithReferenceShape(shape);
                                }
                                this.editPolygon = null;

                                this.InternalViewer.OperationMode = ViewOperationModes.Selecting;

                                e.Handled = true;
                            }
                        }
                    }
                    break;
                // This works the same way as ShapeCutterShape, except that the closed outline goes
                // to MergePolygonWithReferenceShape.
                case ViewOperationModes.ShapeCutterTraceShape:
                    {
                        if (this.editPolygon != null)
                        {
                            if (e.ChangedButton == MouseButton.Right)
                            {
                                this.InternalViewer.Overlay.RemoveElementFromFixedLayer(this.editPolygon);
                                
                                IList<Point> shape = new List<Point>();
                                GeometryHelper.GetFlattenedShape(this.editPolygon.Points, shape, 1.0);
                                if (shape.Count > 2)
                                {
                                    //close the shape manually
                                    shape.Add(shape[0]);
                                    this.MergePolygonWithReferenceShape(shape);
                                }
                                this.editPolygon = null;

                                this.InternalViewer.OperationMode = ViewOperationModes.Selecting;

                                e.Handled = true;
                            }
                        }
                    }
                    break;
            }
            
            // The cursor is set after the switch, so it matches any mode a case has just set.
            this.Cursor = this.GetActiveCursor();
        }

        /// <summary>
        /// The viewer gets the double-click first. If it marks the event handled, neither shape
        /// completion nor the split-view switch runs.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }
            
            this.InternalViewer.OnMouseDoubleClick(e.GetPosition(this.imagePane), e);
            if (e.Handled)
            {
                return;
            }

            if (this.GraphicManipulator != null)
            {
                // When shape selection is kept, the double-click is swallowed without reaching the
                // manipulator.
                if (this.InternalViewer.Overlay.IsShapeSelectionKept)
                {
                    // To avoid label_pop_up(countess) we are setting e.handled to true.
                    e.Handled = true;
                    return; // hack to disable countess feature from combinence of Dblclick and Click on sahpe 
                }

                Point layerMousePosition = e.GetPosition(this.layersControl);
                // The manipulator gets layer coordinates, as on mouse-up. A double-click is what
                // ends shapes that take many clicks.
                this.GraphicManipulator.OnMouseDoubleClick(layerMousePosition, e);

                if (this.GraphicManipulator.OperationMode == GraphicOperationMode.Done)
                {
                    // The element's control mirrors the manipulator's selection state, if the
                    // element has one.
                    GraphicElementControl graphicElementControl = this.GetGraphicElementControl(this.currentGraphicElement) as GraphicElementControl;
                    if (graphicElementControl != null)
                    {
                        graphicElementControl.IsSelected = this.GraphicManipulator.IsSelected;
                    }
                    // This stays null when the manipulator is not a GraphicElementsManipulator.
                    // That value is then used as it is below.
                    GraphicElementCollection selectedElements = null;
                    GraphicElementsManipulator manipulator = this.GraphicManipulator as GraphicElementsManipulator;
                    if (manipulator != null)
                    {
                        selectedElements = manipulator.Elements;
                    }

                    // Elements are only added to the overlay in GraphicDraw mode. In other modes
                    // they are only selected.
                    if (this.InternalViewer.OperationMode == ViewOperationModes.GraphicDraw)
                    {
                        this.InternalViewer.Overlay.Command.AddElements(selectedElements);
                    }

                    this.InternalViewer.Overlay.SelectedElements = selectedElements;
                    this.SynchronizeGUIWithSelectedElements();

                    // if not kept then set stored category to null then new GraphicElements are created in by GraphicElementManipulator.
                    if (!this.InternalViewer.Overlay.IsShapeSelectionKept)
                    {
                        this.InternalViewer.Overlay.NextNewShapeCategory = null;
                    }

                    this.InternalViewer.Overlay.NewGraphicElementDrawn = true;

                    // As on mouse-up, the finished element becomes lastElement for pasting, and
                    // currentGraphicElement is cleared for the next shape.
                    this.lastElement = this.currentGraphicElement;
                    this.currentGraphicElement = null;

                    if (this.ContextMenu != null)
                    {
                        this.ContextMenu.IsEnabled = true;
                    }
                }
            }
            else if (this.InternalViewer.IsSwitchToSplitViewOnDoubleClickEnabled && ApplicationContext.Current != null)
            {
                DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
                // The switch needs a current container that offers the split view and a split view
                // that supports this viewer's data as a DocumentBase.
                if (container != null &&
                    container.ViewInfos.Contains(typeof(ImageSplitViewModel)) &&
                    ImageSplitViewModel.SupportsDocument(this.InternalViewer.Data as DocumentBase))
                {
                    ViewInfo viewInfo = container.ViewInfos[typeof(ImageSplitViewModel)];
                    // Making the split view's ViewInfo current switches the container to it.
                    container.ViewInfos.CurrentItem = viewInfo;

                    // synchronize view settings
                    ImageViewModel splitViewViewer = viewInfo.Viewer as ImageViewModel;
                    // Every dimension's current index is copied to the split viewer. The
                    // visual-dimension flag is only copied for dimensions that can switch it and
                    // that the split viewer lists under the same string name.
                    foreach (ImageDimensionView dimensionView in this.InternalViewer.ViewAspect.Dimensions)
                    {
                        splitViewViewer.ViewAspect.SetCurrentIndex(dimensionView.Dimension, dimensionView.CurrentIndex);
                        if (dimensionView.CanSwitchIsVisualDimension)
                        {
                            string dim = dimensionView.Dimension.ToString();
                            if (splitViewViewer.ViewAspect.Dimensions.Contains(dim))
                            {
                                splitViewViewer.ViewAspect.Dimensions[dim].IsVisualDimensionCurrently = dimensionView.IsVisualDimensionCurrently;
                            }
                        }
                    }

                    // The event is only marked handled when the switch actually happened.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Both the manipulator and the viewer are told that the mouse has left.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.GraphicManipulator != null)
            {
                // The manipulator gets layer coordinates, the same system it gets on mouse-up and
                // double-click.
                Point layerMousePosition = e.GetPosition(this.layersControl);
                this.GraphicManipulator.OnMouseLeave(layerMousePosition, e);
            }

            if (this.Viewer != null)
            {
                // The image-pane position for the viewer comes from Mouse.GetPosition, not from
                // the event args.
                Point imageMousePosition = Mouse.GetPosition(this.imagePane);
                this.InternalViewer.OnMouseLeave(imageMousePosition, e);
            }
        }

        #endregion

        #endregion
    }
}
