/*
 * Fits the current image into the scroll viewer when auto zoom is on, and creates new overlay
 * graphics in one of two ways. Frequent annotations and scale bars are inserted at once, while
 * other shapes switch the viewer into drawing mode and are started by BeginDrawNewGraphicElement
 * at a given point. Layer lock flags decide which operation mode and which element edit flags are
 * allowed. Pointer hit tests walk the overlay layers from the top down to find the graphic host
 * under a small square around the point. The overlay's SelectedElements collection is the single
 * source for the selected, highlighted and bounding-box state pushed onto every element host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;
using CyriTix.ViewModels;
using System.Windows.Threading;
using Point = System.Windows.Point;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Application;
using System.Windows.Ink;
using Microsoft.Win32;
using Zenlelio.Micro.Metadata;

namespace CyriTix.Controls
{
    /// <summary>
    /// Control to display image data as two-dimensional image.
    /// </summary>
    public partial class Image2dViewControl : ViewControl
    {
        /// <summary>
        /// The timer fires only once: it is stopped and unhooked before the zoom is computed, and
        /// the field is cleared at the end, so a tick that arrives after the field is null does
        /// nothing.
        /// </summary>
        private void AutoZoomTimer_Tick(object sender, EventArgs e)
        {
            if (autoZoomTimer != null)
            {
                autoZoomTimer.Stop();
                autoZoomTimer.Tick -= AutoZoomTimer_Tick;
                if (InternalViewer.IsAutoZoom && InternalViewer.CurrentImageAccessor != null)
                {
                    double imageSizeX = InternalViewer.CurrentImageAccessor.Bounds.SizeX;
                    double imageSizeY = InternalViewer.CurrentImageAccessor.Bounds.SizeY;

                    // Both sizes must be positive, because they are divisors below.
                    if (imageSizeX > 0 && imageSizeY > 0)
                    {
                        // A 1×1 image keeps the current zoom. Otherwise the smaller of the two
                        // ratios makes the whole image fit. For example, a 800×600 viewer and a
                        // 1600×900 image give zoomX 0.5 and zoomY 0.667, so the zoom is 0.5 and
                        // the image shows as 800×450.
                        if (imageSizeX > 1 || imageSizeY > 1)
                        {
                            double zoomX = thisImage2dViewScrollViewer.ActualWidth / imageSizeX;
                            double zoomY = thisImage2dViewScrollViewer.ActualHeight / imageSizeY;
                            InternalViewer.Zoom = Math.Min(zoomX, zoomY);
                        }
                    }
                }
                autoZoomTimer = null;
            }
        }

        /// <summary>
        /// Every resize of the scroll viewer re-runs auto zoom, so a fitted image stays fitted as
        /// the window changes.
        /// </summary>
        private void ScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyAutoZoom();
        }



        #region Events

        private void OnViewportChangeRequested()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler handler = ViewportChangeRequested;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Items are scanned from last to first, so the element drawn on top is tested first.
        /// Protected elements, items whose container or host is not yet generated, and hidden
        /// elements are skipped. Every intersecting element is added to the caller's
        /// graphicElements collection. The result is the first selected hit, or else the topmost
        /// hit. With matchFirstOnly the scan stops at the first selected hit, but unselected hits
        /// do not stop it. Example: selected A lies under unselected B and both are hit; B is seen
        /// first, then A, and A is returned.
        /// </summary>
        private static IGraphicElementHost FindIntersectionInGraphicElementsControl(ItemsControl graphicElementsControl, Rect rect, GraphicElementCollection graphicElements, bool matchFirstOnly)
        {
            if (graphicElementsControl == null)
            {
                return null;
            }
            IGraphicElementHost selectedMatch = null;
            IGraphicElementHost nonSelectedMatch = null;
            int count = graphicElementsControl.Items.Count;

            IGraphicElementHost currentVisual = null;
            // Walking from the highest index down relies on later items being rendered above
            // earlier ones.
            for (int i = count - 1; i >= 0; i--)
            {
                GraphicElement currentElement = graphicElementsControl.Items[i] as GraphicElement;
                if (currentElement != null && !currentElement.IsProtected)
                {
                    FrameworkElement currentContainer = graphicElementsControl.ItemContainerGenerator.ContainerFromItem(currentElement) as FrameworkElement;
                    if (currentContainer != null)
                    {
                        if (VisualTreeHelper.GetChildrenCount(currentContainer) > 0)
                        {
                            // The host is the first visual child of the generated item container,
                            // which is the same lookup
                            // SynchronizeGUIWithSelectedElementsInGraphicElementsControl uses.
                            currentVisual = VisualTreeHelper.GetChild(currentContainer, 0) as IGraphicElementHost;
                            if (currentVisual != null && ((currentVisual.Content as GraphicElement).Visibility) == Visibility.Visible && currentVisual.IntersectsRect(rect))
                            {
                                graphicElements.Add(currentElement);
                                if (currentVisual.IsSelected && selectedMatch == null)
                                {
                                    selectedMatch = currentVisual;
                                    if (matchFirstOnly)
                                    {
                                        break;
                                    }
                                }

                                // This records the topmost hit whether or not it is selected; it
                                // is returned only if no selected element was hit.
                                if (nonSelectedMatch == null)
                                {
                                    nonSelectedMatch = currentVisual;
                                }
                            }
                        }
                    }
                }
            }
            if (selectedMatch != null)
            {
                return selectedMatch;
            }
            return nonSelectedMatch;
        }

        #endregion

        #region FrequentAnnotationsLibrary

        /// <summary>
        /// The pixel value tooltip exists only in PixelValueInspector mode and is closed on every
        /// switch to another mode. The switch below then lets the active layer's lock flags
        /// overrule the requested mode.
        /// </summary>
        private void OperationModeChanged()
        {
            if (InternalViewer.OperationMode != ViewOperationModes.PixelValueInspector)
            {
                ClosePixelValueToolTip();
            }
            else
            {
                ShowPixelValueToolTip(false);
            }
            switch (InternalViewer.OperationMode)
            {
                case ViewOperationModes.SelectElements:
                    // Entering selection ends any kept shape selection.
                    if (InternalViewer.Overlay != null && InternalViewer.Overlay.IsShapeSelectionKept)
                    {
                        InternalViewer.Overlay.IsShapeSelectionKept = false;
                    }
                    // A layer with SelectionLock cannot be selected on, so the viewer falls back
                    // to Idle.
                    if ((InternalViewer.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.ElementsNoSelect) != 0)
                    {
                        InternalViewer.OperationMode = ViewOperationModes.Idle;
                    }
                    break;
                case ViewOperationModes.DrawElement:
                case ViewOperationModes.MoveElements:
                case ViewOperationModes.ResizeElements:
                case ViewOperationModes.RotateElements:
                    // Drawing, moving, resizing and rotating are refused on a Protected layer; the
                    // viewer falls back to plain selection instead.
                    if ((InternalViewer.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.Protected) != 0)
                    {
                        InternalViewer.OperationMode = ViewOperationModes.SelectElements;
                    }
                    break;
                case ViewOperationModes.EditElements:
                    // Editing uses the current manipulator's elements, with edit flags taken from
                    // the active layer's MoveLock and SizeLock bits.
                    SetGraphicEditFlags(GraphicManipulator);
                    break;
                default:
                    break;
            }
        }

        private void SetGraphicEditFlags(GraphicManipulator graphicManipulator)
        {
            // The graphic manipulator of the IAS image viewer manipulates multiple graphic elements.
            // It keeps all associated graphic elements in a collection which is separate from the Overlay.SelectedElements collection.
            GraphicElementCollection elements = new GraphicElementCollection();
            // A multi-element manipulator supplies its whole element list; otherwise only the
            // single element of a plain manipulator is used. With no manipulator, the list is
            // empty and nothing changes.
            GraphicElementsManipulator elementsManipulator = graphicManipulator as GraphicElementsManipulator;
            if (elementsManipulator != null && elementsManipulator.Elements != null)
            {
                elementsManipulator.Elements.CopyTo(elements);
            }
            else if (graphicManipulator != null && graphicManipulator.Element != null)
            {
                elements.Add(graphicManipulator.Element);
            }
            foreach (GraphicElement element in elements)
            {
                // The lock bits come from the active layer, so every element gets the same value.
                // Each of the four MoveLock/SizeLock combinations picks one EditFlags value in the
                // branches below.
                bool prohibitMove = ((InternalViewer.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.ElementsNoMove) != 0);
                bool prohibitSize = ((InternalViewer.Overlay.ActiveLayer.LayerFlags & GraphicLayerFlags.ElementsNoResize) != 0);
                if (prohibitMove && prohibitSize) { element.EditFlags = GraphicEditFlags.NoEdit; }
                else if (!prohibitMove && prohibitSize)
                {
                    element.EditFlags = GraphicEditFlags.AnywherePosition;
                }
                else if (prohibitMove && !prohibitSize)
                {
                    element.EditFlags = GraphicEditFlags.AnywhereSize;
                }
                else { element.EditFlags = GraphicEditFlags.AnywherePosition | GraphicEditFlags.AnywhereSize; }
            }

        }
        /// <summary>
        /// Runs when the pending shape category changes. Any manipulator is returned to Normal
        /// operation first. A null category, or the literal text "null", means nothing is pending:
        /// the viewer goes back to the mode held in modeSelectingWhilePan and the context menu is
        /// enabled again. The cursor is refreshed at the end for whichever mode results.
        /// </summary>
        private void NextNewShapeCategoryChanged()
        {
            if (GraphicManipulator != null)
            {
                GraphicManipulator.OperationMode = GraphicOperationMode.Normal;
            }
            if (InternalViewer.Overlay.NextNewShapeCategory == null || InternalViewer.Overlay.NextNewShapeCategory == "null")
            {
                InternalViewer.OperationMode = modeSelectingWhilePan;
                if (ContextMenu != null)
                {
                    ContextMenu.IsEnabled = true;
                }
            }
            else
            {
                string Category = InternalViewer.Overlay.NextNewShapeCategory;
                // Custom categories carry a "CustomGraphics" prefix and are resolved to their
                // underlying element category before the decision below.
                if (Category.StartsWith("CustomGraphics"))
                {
                    Category = InternalViewer.Overlay.GetCustomGraphicsCategory(Category);
                }
                // Annotations and scale bars need no pointer input; they are placed at once.
                if ((Category == "FrequentAnnotationsGraphics") || (Category == "ScaleBarGraphics"))
                {
                    InsertNewGraphicElement();
                }
                else
                {
                    // a graphic manipulator, that might be active, is not suitable for drawing
                    // it has to be turned inactive, so the ImageViewer can really draw a new object
                    if (GraphicManipulator != null)
                    {
                        GraphicManipulator.IsSelected = false;
                    }
                    // For all other shapes, the current element and the selection are cleared and
                    // the context menu is disabled while drawing is in progress.
                    InternalViewer.OperationMode = ViewOperationModes.DrawElement;
                    currentGraphicElement = null;
                    InternalViewer.Overlay.SelectedElements = new GraphicElementCollection();
                    if (ContextMenu != null)
                    {
                        ContextMenu.IsEnabled = false;
                    }
                }
            }
            Cursor = GetActiveCursor();
        }

        /// <summary>
        /// Creates an annotation or scale bar, places it and selects it without any pointer input.
        /// Styling is applied in a fixed order, where later steps win: the new-element colour,
        /// scale bar defaults, then a custom template or a matching configured default graphic, the
        /// forced colour when IsAutoColor is set, and finally computed font sizes if no template
        /// matched. After that, the element is positioned, added through the overlay command,
        /// selected, and the pending category is cleared.
        /// </summary>
        private void InsertNewGraphicElement()
        {
            GraphicElement newElement = null;
            string Category = InternalViewer.Overlay.NextNewShapeCategory;
            if (InternalViewer.Overlay.NextNewShapeCategory.StartsWith("CustomGraphics"))
            {
                Category = InternalViewer.Overlay.GetCustomGraphicsCategory(InternalViewer.Overlay.NextNewShapeCategory);
            }
            newElement = GraphicElementManager.CreateInstance(Category);
            newElement.IsDrawingFinished = false;
            if (newElement != null)
            {
                // A hidden active layer is made visible, so the inserted element can be seen.
                if (InternalViewer.Overlay.ActiveLayer != null && InternalViewer.Overlay.ActiveLayer.Visibility != Visibility.Visible)
                {
                    InternalViewer.Overlay.ActiveLayer.Visibility = Visibility.Visible;
                }
                Rect rect = InternalViewer.Viewport;
                double width = rect.Height;
                Rect rect1 = InternalViewer.Viewport;
                double w = rect1.Width;
                double zoom = InternalViewer.Zoom;
                double maxSize = Math.Max(width, w);
                if (Category == "ScaleBarGraphics")
                {
                    InternalViewer.Overlay.Command.SetDefaultsForScaleBar(newElement as ScaleBarGraphics);
                }
                Brush brush = InternalViewer.Overlay.NewElementColor;
                newElement.Foreground = brush;
                newElement.Stroke = brush;
                bool isSet = false;
                if (InternalViewer.Overlay.NextNewShapeCategory.StartsWith("CustomGraphics"))
                {
                    GraphicElement customGraphicElement = InternalViewer.Overlay.GetCustomGraphicElement(InternalViewer.Overlay.NextNewShapeCategory);
                    if (customGraphicElement != null)
                    {
                        newElement.CopyRenderPropertiesFrom(customGraphicElement);
                        newElement.Name = customGraphicElement.Name;
                        if (customGraphicElement.Metadata.ElementInfo != null)
                        {
                            newElement.Metadata.ElementInfo = customGraphicElement.Metadata.ElementInfo.Clone();
                        }
                        isSet = true;
                    }
                }
                else
                {
                    if (Category == "FrequentAnnotationsGraphics")
                    {
                        newElement.Foreground = Brushes.Yellow;
                    }
                    if (ApplicationContext.Current != null)
                    {
                        // The loop does not stop at a match, so if several configured defaults
                        // share the category, the last one wins.
                        foreach (GraphicElement element in ConfigurationManager.Instance.DefaultGraphics.Graphics)
                        {
                            if (element.Category == Category)
                            {
                                newElement.CopyRenderPropertiesFrom(element);
                                newElement.Name = element.Name;
                                if (element.Metadata.ElementInfo != null)
                                {
                                    newElement.Metadata.ElementInfo = element.Metadata.ElementInfo.Clone();
                                }
                                isSet = true;
                            }
                        }
                    }
                    // A data-source annotation takes its source from the overlay and its display
                    // name from the metadata path pool.
                    if ((Category == "FrequentAnnotationsGraphics") && InternalViewer.Overlay.DataSource != null)
                    {
                        newElement.DataSource = InternalViewer.Overlay.DataSource;
                        newElement.Name = MetadataPathPool.GetDisplayValueWithValue(InternalViewer.Overlay.DataSource);
                    }
                }
                // Auto colour reapplies the new-element brush after any template, so template
                // colours are overridden.
                if (InternalViewer.Overlay.IsAutoColor)
                {
                    newElement.Foreground = brush;
                    newElement.Stroke = brush;
                }

                if (!isSet)
                {
                    // The fallback font size is one fortieth of the image height, at least 4. For
                    // example, a height of 1024 gives 25.6, which rounds to 26; a height of 100
                    // gives 2.5, which Math.Round rounds to even as 2, and the minimum raises it
                    // to 4.
                    newElement.FontSize = Math.Round(InternalViewer.ImageAccessorBounds.SizeY / 40d);
                    newElement.FontSize = Math.Max(newElement.FontSize, 4);
                    newElement.StrokeZoomWithImage = true;
                    // For documents with more than one M or S entry, strokes keep a fixed screen
                    // width, and font size and scale bar stroke are multiplied by the current
                    // horizontal scale instead.
                    if (InternalViewer.ImageDocumentBounds.SizeM > 1 ||
                        InternalViewer.ImageDocumentBounds.SizeS > 1)
                    {
                        newElement.StrokeZoomWithImage = false;
                        newElement.FontSize = newElement.FontSize * scaleTransform.ScaleX;
                        if (Category == "ScaleBarGraphics")
                        {
                            newElement.StrokeThickness = newElement.StrokeThickness * scaleTransform.ScaleX;
                        }
                    }
                }

                if (Category == "FrequentAnnotationsGraphics")
                {
                    FrequentAnnotationsGraphics frequentElement = newElement as FrequentAnnotationsGraphics;
                    if (frequentElement != null)
                    {
                        // If a data source was configured for the new element, it will be set here.
                        // FindNextDataSourceIndex will return 0 if the configured data source is available.
                        // If it is not available the graphic element receives a new data source with the next higher integer value.
                        if (frequentElement.DataSource != null)
                        {
                            int index = InternalViewer.Overlay.FindNextDataSourceIndex(frequentElement.DataSource);
                            if (index != 0)
                            {
                                // The index is appended to both name and data source, so a source
                                // S with index 2 becomes S2, and the overlay is told about the new
                                // relative source.
                                frequentElement.Name += index;
                                frequentElement.DataSource += index;
                                InternalViewer.Overlay.SetBaseToRelativeDataSource(frequentElement.DataSource);
                            }
                        }                        

                        frequentElement.ActualSubsetBounds = (CurrentImageAccessor as ImageAccessor).Bounds;
                        // The offset is 10 screen pixels expressed in image units. At zoom 2 it is
                        // 5 image units.
                        double offSet = 10d / zoom;
                        // take into account existing other annotations
                        double lowest = 0d;
                        {
                            // Finds the bottom of the last annotation on the active layer, in
                            // layer order, whose bottom plus offset lies inside the viewport's
                            // vertical range, so the new one is stacked beneath it.
                            foreach (var elem in InternalViewer.Overlay.ActiveLayer.Elements)
                            {
                                if (elem is FrequentAnnotationsGraphics)
                                {
                                    Rect rect2 = elem.Bounds;
                                    if ((rect2.Bottom + offSet) > InternalViewer.Viewport.Top)
                                    {
                                        Rect rect3 = elem.Bounds;
                                        if ((rect3.Bottom + offSet) < InternalViewer.Viewport.Bottom)
                                        {
                                            Rect rect4 = elem.Bounds;
                                            lowest = rect4.Bottom;
                                        }
                                    }
                                }
                            }
                        }
                        double anotationPosY = 0d;
                        // Zero stands for "no annotation found". The annotation then starts at the
                        // viewport top, or at the subset top if that is lower down.
                        if (lowest == 0d)
                        {
                            Rect rect5 = InternalViewer.Viewport;
                            if (rect5.Top > frequentElement.ActualSubsetBounds.StartY)
                            {
                                Rect rect6 = InternalViewer.Viewport;
                                anotationPosY = rect6.Top - frequentElement.ActualSubsetBounds.StartY;
                            }
                        }
                        else
                        {
                            anotationPosY = lowest - frequentElement.ActualSubsetBounds.StartY;
                        }
                        // Top and Left are fractions of the subset size, not image coordinates.
                        // Example: viewport top 200, subset start 0, height 1000, offset 5, and no
                        // other annotation gives Top (200+5)/1000 = 0.205; an annotation ending at
                        // 300 gives 0.305 instead.
                        frequentElement.Top = (anotationPosY + offSet) / frequentElement.ActualSubsetBounds.SizeY;
                        // the following line shall ensure, that the annotation can not surpass the left edge of the viewport
                        double anotationPosX = 0d;
                        {
                            Rect rect7 = InternalViewer.Viewport;
                            // Clamping to the viewport's left edge keeps the annotation inside the
                            // visible area horizontally.
                            if (rect7.Left > frequentElement.ActualSubsetBounds.StartX)
                            {
                                Rect rect8 = InternalViewer.Viewport;
                                anotationPosX = rect8.Left - frequentElement.ActualSubsetBounds.StartX;
                            }
                            frequentElement.Left = (anotationPosX + offSet) / frequentElement.ActualSubsetBounds.SizeX;
                        }
                    }
                }
                else if (Category == "ScaleBarGraphics")
                {
                    bool bounding = false;
                    // At most 100 passes. Each pass looks for a same-category element whose bounds
                    // exactly equal the new scale bar's, and shifts the new one if found. Partial
                    // overlaps are not moved. The loop ends at the first pass with no exact match.
                    for (int i = 0; i < 100; i++)
                    {
                        bounding = false;
                        foreach (var elem in InternalViewer.Overlay.ActiveLayer.Elements)
                        {
                            if (elem.Category == newElement.Category)
                            {
                                Rect rect9 = elem.Bounds;
                                if (!rect9.IsEmpty)
                                {
                                    Rect rect10 = newElement.Bounds;
                                    if (!rect10.IsEmpty)
                                    {
                                        Rect rect11 = elem.Bounds;
                                        if (rect11.Equals(newElement.Bounds))
                                        {
                                            double moveDistance;
                                            // element is too new, search the next free place
                                            Rect rect12 = InternalViewer.Overlay.View.Viewport;
                                            // The step is one fiftieth of the viewport width, but
                                            // at least 3. A 1000-wide viewport gives a step of 20.
                                            moveDistance = rect12.Width / 50;
                                            if (moveDistance < 3)
                                            {
                                                moveDistance = 3;
                                            }
                                            newElement.CenterX += moveDistance;
                                            Rect rect13 = newElement.Bounds;
                                            // Running past the right edge wraps the bar back to
                                            // the viewport's left edge.
                                            if (rect13.Right > InternalViewer.Overlay.View.Viewport.Right)
                                            {
                                                newElement.CenterX = InternalViewer.Overlay.View.Viewport.Left + newElement.Bounds.Width / 2;
                                            }

                                            {
                                                Rect rect14 = InternalViewer.Overlay.View.Viewport;
                                                moveDistance = rect14.Height / 50;
                                                if (moveDistance < 3)
                                                {
                                                    moveDistance = 3;
                                                }
                                                newElement.CenterY += moveDistance;
                                                Rect rect15 = newElement.Bounds;
                                                // The vertical shift uses the same rule, wrapping
                                                // back to the top edge.
                                                if (rect15.Bottom > InternalViewer.Overlay.View.Viewport.Bottom)
                                                {
                                                    newElement.CenterY = InternalViewer.Overlay.View.Viewport.Top + newElement.Bounds.Height / 2;
                                                }
                                                bounding = true;
                                                // Leaving the element loop after a move restarts the
                                                // comparison against all elements at the new
                                                // position.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (!bounding)
                        {
                            break;
                        }
                    }
                }
                currentGraphicElement = newElement;
                GraphicElementCollection elements = new GraphicElementCollection();
                elements.Add(newElement);
                // The one-element collection is added through the overlay command and then reused
                // as the new selection, so the inserted element ends up as the only selected one.
                InternalViewer.Overlay.Command.AddElements(elements);
                newElement.IsDrawingFinished = true;
                InternalViewer.Overlay.NewGraphicElementDrawn = true;
                InternalViewer.SetDocumentModified();
                InternalViewer.Overlay.SelectedElements = elements;
                SynchronizeGUIWithSelectedElements();
                // Clearing the pending category ends insertion, so the same shape is not inserted
                // again.
                InternalViewer.Overlay.NextNewShapeCategory = null;
                if (InternalViewer.Overlay.IsShapeSelectionKept)
                {
                    InternalViewer.Overlay.IsShapeSelectionKept = false;
                }
            }
        }

        /// <summary>
        /// Starts an interactive drawing of the pending category at point pt, which is in image
        /// coordinates. Styling follows the same order as InsertNewGraphicElement, except that
        /// there is no annotation or scale bar positioning and no scale bar stroke scaling. The
        /// element is wrapped in a new manipulator tied to this viewer and the temporary container,
        /// and is left unfinished for the drawing to complete.
        /// </summary>
        private void BeginDrawNewGraphicElement(Point pt)
        {
            GraphicElement newElement = null;
            string Category = InternalViewer.Overlay.NextNewShapeCategory;
            // The empty check guards StartsWith here, since drawing can begin without a pending
            // category.
            if (!String.IsNullOrEmpty(InternalViewer.Overlay.NextNewShapeCategory) && InternalViewer.Overlay.NextNewShapeCategory.StartsWith("CustomGraphics"))
            {
                Category = InternalViewer.Overlay.GetCustomGraphicsCategory(InternalViewer.Overlay.NextNewShapeCategory);
            }
            newElement = GraphicElementManager.CreateInstance(Category);
            if (newElement != null)
            {
                if (InternalViewer.Overlay.ActiveLayer != null && InternalViewer.Overlay.ActiveLayer.Visibility != Visibility.Visible)
                {
                    InternalViewer.Overlay.ActiveLayer.Visibility = Visibility.Visible;
                }
                Rect rect = InternalViewer.Viewport;
                double w = rect.Width;
                Rect rect1 = InternalViewer.Viewport;
                double h = rect1.Height;
                double maxSize = Math.Max(h, w);
                bool isSet = false;
                Brush brush = InternalViewer.Overlay.NewElementColor;
                newElement.Foreground = brush;
                newElement.Stroke = brush;
                if (!String.IsNullOrEmpty(InternalViewer.Overlay.NextNewShapeCategory) && InternalViewer.Overlay.NextNewShapeCategory.StartsWith("CustomGraphics"))
                {
                    GraphicElement customGraphicElement = InternalViewer.Overlay.GetCustomGraphicElement(InternalViewer.Overlay.NextNewShapeCategory);
                    if (customGraphicElement != null)
                    {
                        newElement.CopyRenderPropertiesFrom(customGraphicElement);
                        newElement.Name = customGraphicElement.Name;
                        if (customGraphicElement.Metadata.ElementInfo != null)
                        {
                            newElement.Metadata.ElementInfo = customGraphicElement.Metadata.ElementInfo.Clone();
                        }
                        isSet = true;
                    }
                }
                else if (ApplicationContext.Current != null)
                {
                    foreach (GraphicElement element in ConfigurationManager.Instance.DefaultGraphics.Graphics)
                    {
                        if (element.Category == Category)
                        {
                            newElement.CopyRenderPropertiesFrom(element);
                            newElement.Name = element.Name;
                            if (element.Metadata.ElementInfo != null)
                            {
                                newElement.Metadata.ElementInfo = element.Metadata.ElementInfo.Clone();
                            }
                            isSet = true;
                        }
                    }
                }
                // An element with a non-empty Barrier may only be started inside it. A point
                // outside returns before anything is added, although the layer may already have
                // been made visible.
                if (newElement != null && (newElement.Barrier.Width != 0 || newElement.Barrier.Height != 0))
                {
                    Rect barrier = newElement.Barrier;
                    if (pt.X < barrier.Left || pt.X > barrier.Right || pt.Y < barrier.Top || pt.Y > barrier.Bottom)
                    {
                        return;
                    }
                }
                if (InternalViewer.Overlay.IsAutoColor)
                {
                    newElement.Foreground = brush;
                    newElement.Stroke = brush;
                }
                if (!isSet)
                {
                    newElement.FontSize = Math.Round(InternalViewer.ImageAccessorBounds.SizeY / 40d);
                    newElement.FontSize = Math.Max(newElement.FontSize, 4);
                    newElement.StrokeZoomWithImage = true;
                    if (InternalViewer.ImageDocumentBounds.SizeM > 1 ||
                        InternalViewer.ImageDocumentBounds.SizeS > 1)
                    {
                        newElement.StrokeZoomWithImage = false;
                        newElement.FontSize = newElement.FontSize * scaleTransform.ScaleX;
                    }
                }
                currentGraphicElement = newElement;
                GraphicElementCollection elements = new GraphicElementCollection();
                elements.Add(newElement);
                newElement.IsDrawingFinished = false;
                GraphicManipulator = new GraphicElementsManipulator(elements);
                GraphicManipulator.View = InternalViewer;
                GraphicManipulator.Container = thisImage2dViewTempContainer;
                lastElement = newElement;

                // NewGraphicElementDrawn stays false until the drawing is completed.
                InternalViewer.Overlay.NewGraphicElementDrawn = false;
                // The point is passed by reference, so the overlay may adjust it.
                InternalViewer.Overlay.AddElement(newElement, ref pt);
            }
        }

        /// <summary>
        /// The layer-aware search is tried first. If it finds nothing, a plain WPF hit test on the
        /// layers control and then on the auto-measure layer is used, and its result only counts if
        /// the directly hit visual is itself a graphic element host. On either path, an element the
        /// overlay reports as not selectable, or one that is protected, gives null.
        /// </summary>
        private IGraphicElementHost FindFirstGraphicElementControlAt(Point pt)
        {
            IGraphicElementHost visualHit = FindFirstGraphicElementControlInCurrentLayersControl(pt);
            if (visualHit == null)
            {
                HitTestResult result = VisualTreeHelper.HitTest(layersControl, pt);
                if (result == null)
                {
                    result = VisualTreeHelper.HitTest(autoMeasureLayer, pt);
                }
                if (result != null && result.VisualHit != null)
                {
                    visualHit = result.VisualHit as IGraphicElementHost;

                    if (visualHit != null)
                    {
                        GraphicElement graphicElement = visualHit.Content as GraphicElement;
                        if (!InternalViewer.Overlay.IsElementSelectable(graphicElement) ||
                            graphicElement.IsProtected)
                        {
                            return null;
                        }
                    }
                }
            }
            else
            {
                GraphicElement graphicElement = visualHit.Content as GraphicElement;
                if (!InternalViewer.Overlay.IsElementSelectable(graphicElement) ||
                    graphicElement.IsProtected)
                {
                    return null;
                }
            }

            return visualHit;
        }

        private IGraphicElementHost FindFirstGraphicElementControlInCurrentLayersControl(Point pt)
        {
            GraphicElementCollection graphicElements = new GraphicElementCollection();
            // Half the side of the hit square, in image units: 3 screen pixels divided by zoom,
            // plus the touch sensitivity. At zoom 0.5 with zero sensitivity it is 6, giving a
            // 12×12 square around the point.
            double PointSize = 3d / (double)Zoom + touchAreaSensitivity;
            bool matchFirstOnly = false;
            // When the active layer is chosen automatically, every layer is searched and the first
            // usable hit wins; otherwise only the active layer is searched.
            if (InternalViewer.Overlay.IsActiveLayerAutomaticSet)
            {
                matchFirstOnly = true;
            }
            return FindIntersectionInGraphicLayersControl(layersControl, new Rect(pt.X - PointSize, pt.Y - PointSize, PointSize * 2, PointSize * 2), graphicElements, matchFirstOnly);
        }

        /// <summary>
        /// Layers are scanned from the top down, skipping hidden layers and those flagged
        /// NonSelectable. In first-match mode, any layer can supply the result, and a protected hit
        /// moves on to the next layer. Otherwise only the active layer is examined, and its hit
        /// becomes the match. The graphicElements collection gathers every intersecting element
        /// from all searched layers and drives the opacity pass at the end.
        /// </summary>
        private IGraphicElementHost FindIntersectionInGraphicLayersControl(ItemsControl graphicLayersControl, Rect rect, GraphicElementCollection graphicElements, bool matchFirstOnly)
        {
            if (graphicLayersControl == null)
            {
                return null;
            }
            int count = graphicLayersControl.Items.Count;
            IGraphicElementHost match = null;
            for (int i = count - 1; i >= 0; i--)
            {


                GraphicLayer layer = graphicLayersControl.Items[i] as GraphicLayer;
                if ((layer.Visibility == Visibility.Visible) &&
                    ((layer.LayerFlags & GraphicLayerFlags.ElementsNoSelect) == 0))
                {
                    // if PeekGraphicElement(delete PIN) is on an extra layer, it might be not active
                    // add special treatment, that the selection pick of the deletetool still works
                    if (matchFirstOnly || layer == InternalViewer.Overlay.ActiveLayer)
                    {
                        Control layerControl = GetGraphicLayerControl(layer);
                        if (layerControl != null)
                        {

                            ItemsControl elementsControl = FindFirstGraphicElementsControl(layerControl);

                            IGraphicElementHost element = FindIntersectionInGraphicElementsControl(elementsControl, rect, graphicElements, matchFirstOnly);
                            if (element != null)
                            {
                                if (matchFirstOnly)
                                {
                                    GraphicElement graphic = element.Content as GraphicElement;
                                    if (graphic == null || graphic.IsProtected)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        match = element;
                                        break;
                                    }

                                }
                            }
                            if (element != null && !matchFirstOnly && match == null)
                            {
                                match = element;
                            }
                        }
                    }
                }

            }

            // When anything was hit, elements outside the hit collection get opacity 2.5 and the
            // hits get 1. With no hits, every element goes back to 1.
            if (graphicElements.Count > 0)
            {
                foreach (GraphicLayer layer in graphicLayersControl.Items)
                {
                    foreach (GraphicElement graphic in layer.Elements)
                    {
                        if (!graphicElements.Contains(graphic))
                        {
                            IGraphicElementHost element = GetGraphicElementControl(graphic);
                            if (element != null)
                            {
                                element.Opacity = 2.5;
                            }
                        }
                    }
                }
                foreach (GraphicElement graphic in graphicElements)
                {
                    IGraphicElementHost element = GetGraphicElementControl(graphic);
                    if (element != null)
                    {
                        element.Opacity = 1;
                    }
                }
            }
            else
            {
                foreach (GraphicLayer layer in graphicLayersControl.Items)
                {
                    foreach (GraphicElement graphic in layer.Elements)
                    {
                        IGraphicElementHost element = GetGraphicElementControl(graphic);
                        if (element != null)
                        {
                            element.Opacity = 1;
                        }
                    }
                }
            }
            return match;
        }

        /// <summary>
        /// Selected elements that the overlay can no longer find are dropped, so hosts are never
        /// marked selected for elements that have been removed.
        /// </summary>
        private void SynchronizeGUIWithSelectedElements()
        {
            if (InternalViewer != null &&
                InternalViewer.Overlay.SelectedElements != null)
            {
                GraphicElementCollection tempCollection = new GraphicElementCollection();
                foreach (GraphicElement graphic in InternalViewer.Overlay.SelectedElements)
                {
                    if (InternalViewer.Overlay.FindGraphicElement(graphic) != null)
                    {
                        tempCollection.Add(graphic);
                    }
                }
                SynchronizeGUIWithSelectedElements(layersControl, tempCollection);
            }
        }

        /// <summary>
        /// Every layer is processed, not only the active one. Each layer control's visibility is
        /// also copied from its layer.
        /// </summary>
        private void SynchronizeGUIWithSelectedElements(ItemsControl layersControl, GraphicElementCollection selectedElements)
        {
            if (layersControl == null)
            {
                return;
            }
            foreach (GraphicLayer layer in layersControl.Items)
            {
                Control layerControl = GetGraphicLayerControl(layer);
                if (layerControl != null)
                {
                    ItemsControl elementsControl = FindFirstGraphicElementsControl(layerControl);
                    SynchronizeGUIWithSelectedElementsInGraphicElementsControl(elementsControl, selectedElements);
                    layerControl.Visibility = layer.Visibility;
                }
            }
        }

        /// <summary>
        /// Items without a generated container or host are skipped. Selection and highlight both
        /// follow membership in the collection, while bounding box visibility follows the overlay
        /// setting for every element, selected or not.
        /// </summary>
        private void SynchronizeGUIWithSelectedElementsInGraphicElementsControl(ItemsControl elementsControl, GraphicElementCollection selectedElements)
        {
            if (elementsControl == null)
            {
                return;
            }
            foreach (GraphicElement element in elementsControl.Items)
            {
                FrameworkElement container = elementsControl.ItemContainerGenerator.ContainerFromItem(element) as FrameworkElement;
                if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                {
                    IGraphicElementHost control = VisualTreeHelper.GetChild(container, 0) as IGraphicElementHost;
                    if (control != null)
                    {
                        control.IsSelected = selectedElements != null && selectedElements.Contains(control.Content as GraphicElement);
                        control.IsHighlighted = selectedElements != null && selectedElements.Contains(control.Content as GraphicElement);
                        control.IsBoundingBoxVisible = InternalViewer.Overlay.IsBoundingBoxShown;
                    }
                }
            }
        }
        #endregion
    }
}
