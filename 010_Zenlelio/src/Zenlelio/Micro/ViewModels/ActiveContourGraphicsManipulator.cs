/*
 * Lets the user draw and edit an outline whose points are pulled toward image edges. While
 * drawing, each click commits an anchor point. Mouse drags replace the points after the last
 * anchor with a cheapest path, which FeatureMeasurer computes over a small square of the current
 * image channel that may be downsampled. Once the outline is drawn, handles move, resize and
 * rotate the whole shape. A dragged vertex is snapped to the strongest local response in a square
 * window whose size follows the view zoom. The search window size and the last anchor index are
 * state shared by the mouse handlers and the snapping helpers.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.Primitives;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

#endregion

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// This class manipulates graphic elements that combine keyboard input and mouse interaction to create and/or modify graphic elements.
    /// This class is internal since it is never called stand alone.
    /// </summary>
    [GraphicManipulator("ActiveContourGraphicsManipulator", "|ActiveContourGraphics|ActivePolygonGraphics|")]
    internal class ActiveContourGraphicsManipulator : PolygonGraphicsManipulator
    {
        #region Private constants

        /// <summary>
        /// Lower and upper bounds applied to searchRangeSize by SetSearchRange, in image pixels.
        /// </summary>
        private const int MinSearchRange = 3;
        private const int MaxSearchRange = 20;
        /// <summary>
        /// Both limits are 50, so GetLowCostPath always clamps its working square to exactly 50 by
        /// 50 before deciding whether to downsample.
        /// </summary>
        private const double MinRectSize = 50;
        private const double MaxRectSize = 50;
        #endregion

        #region Private data

        /// <summary>
        /// Side length of the square window searched around an edited vertex, and the cap on how
        /// many trailing points one snap may replace; SetSearchRange recomputes it from the zoom.
        /// </summary>
        private int searchRangeSize = 20; // search range size in pixel units
        /// <summary>
        /// Index of the most recent point committed by a click; the points after it are provisional
        /// and SnapLastSegmentToEdge may replace them.
        /// </summary>
        private int lastAnchorPointId = 0;
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphicElement">An ActiveContourGraphics to manipulate.</param>
        public ActiveContourGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // The window depends on the view zoom, so it is computed here and again whenever View
            // changes.
            SetSearchRange();
        }
        #endregion

        #region Protected overrides

        #region GraphicElementManipulator overrides

        /// <summary>
        /// Occurs when a property changes, allows to react on those changes if needed
        /// </summary>
        /// <param name="propertyName">Changed property</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                // A new view can bring a different zoom or image, and either changes the search
                // window.
                case "View":
                    SetSearchRange();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region GraphicsManipulator overrides

        /// <summary>
        /// See description in GraphicsManipulator.
        /// </summary>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero delta returns early, so a no-op drag raises no change notification.
            if ((Polygon == null) || (handle == null) || (dx == 0 && dy == 0))
            {
                return;
            }
            Vector distance = new Vector(dx, dy);
            int count = Polygon.Points.Count;
            // OwnerContext encodes the handle role: 0 moves the whole shape, 1 to 8 resize against
            // the opposite handle, 9 rotates, and 10 plus n is vertex n.
            int id = (int)handle.OwnerContext;
            switch (id)
            {
                case 0:
                    // Every point is offset by the same vector and the whole collection is
                    // replaced at once; the Position flag marks this as a translation rather than
                    // a shape change.
                    IList<Point> points = new List<Point>();
                    for (int i = 0; i < count; i++)
                    {
                        points.Add(Point.Add(Polygon.Points[i], distance));
                    }
                    Polygon.Points = new ObservablePointCollection(points);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.Position);
                    break;
                case 1:
                    // Corner handle 1 is dragged against its opposite corner 8; the other cases
                    // use the same pairing: 2 with 7, 3 with 6 and 4 with 5.
                    MoveResizeCornerHandle(1, 8, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 2:
                    MoveResizeSideHandle(Orientation.Vertical, 2, 7, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 3:
                    MoveResizeCornerHandle(3, 6, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 4:
                    MoveResizeSideHandle(Orientation.Horizontal, 4, 5, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 5:
                    MoveResizeSideHandle(Orientation.Horizontal, 5, 4, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 6:
                    MoveResizeCornerHandle(6, 3, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 7:
                    MoveResizeSideHandle(Orientation.Vertical, 7, 2, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 8:
                    MoveResizeCornerHandle(8, 1, dragStartPoint, dx, dy);
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                case 9:
                    // Vector.AngleBetween returns a signed angle in degrees of at most 180.
                    // OnMouseMoveCore advances the drag start after every call, so each step adds
                    // only the small sweep since the previous step.
                    Point center = new Point(Polygon.CenterX, Polygon.CenterY);
                    Point currentPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                    Vector startPointVector = Point.Subtract(center, dragStartPoint);
                    Vector currentPointVector = Point.Subtract(center, currentPoint);
                    double angle = Vector.AngleBetween(startPointVector, currentPointVector);
                    // The modulo keeps the sum between minus 360 and 360 before the sign check.
                    double newAngle = (Polygon.Rotation + angle) % 360.0;
                    if (newAngle < 0) { newAngle = 360.0 + newAngle; }
                    Polygon.Rotation = newAngle;
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
                default:
                    // Handle a vertex point
                    int index = id - 10;
                    // While the outline is still being drawn, the vertex follows the mouse freely
                    // and the drag continues on the newest free handle, so the rubber-band point
                    // is always the last one.
                    if (OperationMode == GraphicOperationMode.Created)
                    {
                        Point point = Point.Add(Polygon.Points[index], distance);
                        Polygon.Points[index] = point;
                        CurrentDragStartPoint = new Point(point.X - dx, point.Y - dy);
                        HandleCollection freeHandles = Polygon.GetFreeHandles();
                        CurrentDragHandle = freeHandles[freeHandles.Count - 1];
                    }
                    else
                    {
                        // After drawing, the moved vertex is mapped into image space through the
                        // rotation, snapped to the local edge there, and mapped back with the
                        // inverse, so the stored point stays in the unrotated frame.
                        Point vertice = Point.Add(Polygon.Points[index], distance);
                        Transform rotateTransform = null;
                        if (Polygon.Rotation != 0) { rotateTransform = Polygon.GetRotateTransform(); }
                        if (rotateTransform != null) { vertice = rotateTransform.Transform(vertice); }
                        Point edgePoint = GetLocalEdgePoint(vertice);
                        if (rotateTransform != null) { edgePoint = rotateTransform.Inverse.Transform(edgePoint); }
                        Polygon.Points[index] = edgePoint;
                        // The start point is rebuilt from the snapped position. Once
                        // OnMouseMoveCore adds the delta back, the next step starts where the
                        // vertex actually landed instead of at the raw mouse position.
                        CurrentDragStartPoint = new Point(edgePoint.X - dx, edgePoint.Y - dy);
                        if (rotateTransform != null) { CurrentDragStartPoint = rotateTransform.Transform(CurrentDragStartPoint); }
                    }
                    NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated);
                    break;
            }
        }

        /// <summary>
        /// Called when the mouse is moved.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="e"></param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // Deltas are measured from the running drag start point, which each branch advances
            // after applying them.
            double distX = point.X - CurrentDragStartPoint.X;
            double distY = point.Y - CurrentDragStartPoint.Y;
            switch (OperationMode)
            {
                case GraphicOperationMode.Created:
                    HandleCollection handles = Element.GetHandles();
                    Handle handle = GraphicElement.HitTest(handles, point);
                    // Hovering over handle 10, the first vertex, of a closable shape signals that
                    // a click would close the outline.
                    if (Polygon.Closable && (handle != null) && ((int)handle.OwnerContext == 10))
                    {
                        if (Container != null) Container.Cursor = Zenlelio.Micro.Resources.Cursors.PenToolCloseShape;
                        IsNearStartPoint = true;
                    }
                    else
                    {
                        if (Container != null) Container.Cursor = System.Windows.Input.Cursors.Cross;
                        IsNearStartPoint = false;
                    }

                    // Dragging with the left button traces the outline; otherwise the trailing
                    // free point just follows the mouse.
                    if ((e.LeftButton == MouseButtonState.Pressed) && ((distX != 0) || (distY != 0)))
                    {
                        double lastSegDistX = point.X - Polygon.Points[Polygon.Points.Count - 1].X;
                        double lastSegDistY = point.Y - Polygon.Points[Polygon.Points.Count - 1].Y;
                        // The threshold is three screen pixels converted to image units. At zoom
                        // 2, a snap happens once the pointer is more than 1.5 image pixels from
                        // the last point on either axis, which limits how often the path search
                        // runs.
                        double moveStep = 3.0;
                        if (View is ImageViewModel)
                        {
                            ImageViewModel viewModel = View as ImageViewModel;
                            if (viewModel.Zoom != 0)
                            {
                                moveStep = Math.Abs(3.0 / viewModel.Zoom);
                            }
                        }
                        if ((Math.Abs(lastSegDistX) > moveStep) || (Math.Abs(lastSegDistY) > moveStep))
                        {
                            SnapLastSegmentToEdge(point);
                        }
                        // Clearing the handle makes the following left-button release skip adding
                        // the release point; it only fetches the next drawing handle.
                        CurrentDragHandle = null;
                    }
                    else
                    {
                        if (CurrentDragHandle != null)
                        {
                            MoveHandle(CurrentDragHandle, CurrentDragStartPoint, distX, distY);
                            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + distX, CurrentDragStartPoint.Y + distY);
                        }
                    }
                    break;
                case GraphicOperationMode.Modified:
                    if (CurrentDragHandle != null)
                    {
                        // Only whole-shape moves pass through GetHandleMoveStep, which may adjust
                        // the deltas by reference before they are applied and added to the start
                        // point.
                        if ((int)CurrentDragHandle.OwnerContext == 0) { GetHandleMoveStep(ref distX, ref distY); }
                        if (Container != null) Container.Cursor = CurrentDragHandle.Cursor;
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, distX, distY);
                        CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + distX, CurrentDragStartPoint.Y + distY);
                    }
                    break;
            }

            // Any nonzero delta, including one adjusted above, flags the geometry as changed.
            if (distX != 0 || distY != 0) GeometryChanged = true;
        }

        /// <summary>
        /// Called when a mouse button is released.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="e"></param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (Polygon == null) { return; }

            switch (OperationMode)
            {
                case GraphicOperationMode.Created:
                    if (e.ChangedButton == MouseButton.Right)
                    {
                        // A right click ends drawing and closes the outline when the polygon
                        // allows it.
                        EndDrawing(e, Polygon.Closable);
                    }
                    else
                    {
                        // Move to modify mode
                        if ((ReferenceElement != null) && (Polygon.Points.Count < 2))
                        {
                            // With a reference element and fewer than two points, a click stamps a
                            // copy of the reference shape centred on the click point, for example
                            // a translation of (60, 40) from centre (40, 40) to a click at (100,
                            // 80). It then switches straight to modify mode instead of starting a
                            // trace.
                            Polygon.CopyAllPropertiesFrom(ReferenceElement);
                            TranslateTransform transform = new TranslateTransform(point.X - Polygon.CenterX, point.Y - Polygon.CenterY);
                            Polygon.Transform(transform);
                            OperationMode = GraphicOperationMode.Modified;
                            CurrentDragHandle = null;
                            // Mouse capture is released and the event is marked handled, because
                            // the drawing is complete after this single click.
                            Mouse.Capture(null);
                            e.Handled = true;
                            if (Container != null) Container.Cursor = null;
                            NotifyElementPropertyChanged(Polygon, GraphicEditFlags.PropertyUpdated | GraphicEditFlags.Position);
                            SetDrawingFinished(true);
                            break;
                        }

                        if (CurrentDragHandle != null)
                        {
                            // The click point is committed and becomes the new anchor, so later
                            // snaps replace only points added after it.
                            Polygon.Points.Add(point);
                            lastAnchorPointId = Polygon.Points.Count - 1;
                        }
                        
                        CurrentDragHandle = GetNextDrawingHandle();
                        CurrentDragStartPoint = point;
                        if ((CurrentDragHandle != null) && (Container != null)) Container.Cursor = CurrentDragHandle.Cursor;
                    }
                    break;
                case GraphicOperationMode.Modified:
                    if (Container != null) Container.Cursor = null;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Converts a 20-pixel screen window to image pixels by dividing by the zoom, floors it at
        /// 3, then caps it at a quarter of the smaller image side in screen pixels and at 20. At
        /// zoom 2 on a 512 by 512 image, 20 / 2 = 10, and it stays 10. At zoom 0.5 the value is 40,
        /// the quarter-side cap of 64 keeps it, and the final cap gives 20. A zero zoom keeps the
        /// previous value.
        /// </summary>
        private void SetSearchRange()
        {
            if (View is ImageViewModel)
            {
                ImageViewModel viewModel = View as ImageViewModel;
                if (viewModel.Zoom != 0)
                {
                    searchRangeSize = (int)(MaxSearchRange / viewModel.Zoom);
                    searchRangeSize = Math.Max(searchRangeSize, MinSearchRange);
                    int minSize = Math.Min(viewModel.CurrentImageAccessor.Bounds.SizeX, viewModel.CurrentImageAccessor.Bounds.SizeY);
                    minSize = (int)(minSize * viewModel.Zoom / 4);
                    searchRangeSize = Math.Min(searchRangeSize, minSize);
                    searchRangeSize = Math.Min(searchRangeSize, MaxSearchRange);
                }
            }
        }

        private void SnapLastSegmentToEdge(Point currentPoint)
        {
            // Counts the provisional points after the anchor, at most searchRangeSize. With 15
            // points and the anchor at index 9, five points follow, so the reference is index 15 -
            // 5 - 1 = 9, the anchor itself. With more followers than the cap, the reference moves
            // forward to keep the replaced tail short.
            int movePtCount = Polygon.Points.Count - lastAnchorPointId - 1;
            movePtCount = movePtCount > searchRangeSize ? searchRangeSize : movePtCount;
            if (Polygon.Points.Count > movePtCount)
            {
                int referPtId = Polygon.Points.Count - movePtCount - 1;
                Point referPoint = Polygon.Points[referPtId];
                // No path is searched when the mouse sits exactly on the reference point.
                if (referPoint != currentPoint)
                {
                    IList<Point> lowCostPath = GetLowCostPath(referPoint, currentPoint);
                    // The tail is replaced only if a path was found; an empty path leaves the
                    // points unchanged.
                    if (lowCostPath.Count > 0 && (Polygon.Points.Count > movePtCount))
                    {
                        int ptCount = Polygon.Points.Count;
                        // Removing from the end, indexed from the original count, keeps each index
                        // valid while the list shrinks.
                        for (int i = 1; i <= movePtCount; i++)
                        {
                            Polygon.Points.RemoveAt(ptCount - i);
                        }
                        foreach (Point point in lowCostPath)
                        {
                            Polygon.Points.Add(point);
                        }
                    }
                    // Whether or not points were replaced, dragging continues from the last point
                    // with the newest free handle.
                    CurrentDragStartPoint = Polygon.Points[Polygon.Points.Count - 1];
                    HandleCollection freeHandles = Polygon.GetFreeHandles();
                    CurrentDragHandle = freeHandles[freeHandles.Count - 1];
                }
            }
        }

        /// <summary>
        /// Returns the point unchanged when there is no view, image accessor or display setting.
        /// </summary>
        private Point GetLocalEdgePoint(Point point)
        {
            if (View == null) { return point; }
            DisplaySetting displaySetting = null;
            ImageAccessor imageAccessor = null;
            if (View is ImageViewModel)
            {
                ImageViewModel viewModel = View as ImageViewModel;
                displaySetting = viewModel.DisplaySetting;
                imageAccessor = viewModel.CurrentImageAccessor;
            }
            if ((imageAccessor == null) || (displaySetting == null)) { return point; }

            SetSearchRange();
            // The window is centred on the point using integer halving; a size of 10 around (55.4,
            // 30) starts at (50, 25) and covers x 50 to 59 and y 25 to 34.
            Point startPoint = new Point(point.X - searchRangeSize / 2, point.Y - searchRangeSize / 2);
            Int32Rect rect = new Int32Rect((int)startPoint.X, (int)startPoint.Y, searchRangeSize, searchRangeSize);
            SubsetBounds subsetBounds = new SubsetBounds(rect);
            if (displaySetting.Channels.Count > 0)
            {
                // Only the first selected channel is searched; if none is selected, channel 0 is
                // used.
                int currentChannel = 0;
                for (int i = 0; i < displaySetting.Channels.Count; i++)
                {
                    if (displaySetting.Channels[i].IsSelected)
                    {
                        currentChannel = i;
                        break;
                    }
                }

                subsetBounds.SetStart(ImageDimension.C, currentChannel);
                subsetBounds.SetSize(ImageDimension.C, 1);
            }

            ImageAccessor imageSubrect = imageAccessor.CreateAccessor(subsetBounds);
            Point edgePoint = FeatureMeasurer.MeasureLocalMaximumPosition(imageSubrect);
            // The maximum is found in window-relative coordinates, so it is shifted back by the
            // window corner.
            Point finalEdgePoint = new Point(edgePoint.X + startPoint.X, edgePoint.Y + startPoint.Y);
            return finalEdgePoint;
        }

        private IList<Point> GetLowCostPath(Point startPoint, Point endPoint)
        {
            DisplaySetting displaySetting = null;
            ImageAccessor imageAccessor = null;
            if (View is ImageViewModel)
            {
                ImageViewModel viewModel = View as ImageViewModel;
                displaySetting = viewModel.DisplaySetting;
                imageAccessor = viewModel.CurrentImageAccessor;
            }
            // Without image data the path is just the end point, so the tail becomes one straight
            // jump.
            if ((imageAccessor == null) || (displaySetting == null)) { return new List<Point>(){endPoint}; }
            
            // The bounding box of the two points is widened to a square whose side is the larger
            // extent.
            Rect rect = new Rect(startPoint, endPoint);
            // expand rectangle to square
            double maxSize = Math.Max(rect.Width, rect.Height);
            rect.Width = rect.Height = maxSize;

            Rect rectMax = rect;
            rectMax.Width = Math.Max(rectMax.Width, MinRectSize);
            rectMax.Width = Math.Min(rectMax.Width, MaxRectSize);
            rectMax.Height = Math.Max(rectMax.Height, MinRectSize);
            rectMax.Height = Math.Min(rectMax.Height, MaxRectSize);

            // Downsampling happens only when the square is wider than 50 on both sides, and the
            // factor is 50 over the side. For example, start (100, 100) and end (200, 140) give a
            // 100-pixel square, so downSize is 0.5.
            double downSize = 1;
            if ((rectMax.Width < rect.Width) && (rectMax.Height < rect.Height))
            {
                downSize = Math.Min(rectMax.Width / rect.Width, rectMax.Height / rect.Height);
            }

            // The search area gets a margin of three downsampled pixels, which is 3 / downSize
            // source pixels. In the example that is 6, so the region starts at (94, 94) and spans
            // 100 + 1 + 12 = 113 pixels.
            double maxDistX = 3;
            double maxDistY = 3;
            maxDistX = maxDistX / downSize;
            maxDistY = maxDistY / downSize;

            int expaX = (int)(rect.Left - maxDistX);
            int expaY = (int)(rect.Top - maxDistY);
            // The scale is centred on the region corner, so that corner keeps its coordinates and
            // everything else shrinks toward it.
            ScaleTransform scaleForSubRect = new ScaleTransform(downSize, downSize, expaX, expaY);

            SubsetBounds subRectBounds = new SubsetBounds(
                expaX,
                expaY,
                (int)(rect.Width + 1 + 2 * maxDistX),
                (int)(rect.Height + 1 + 2 * maxDistY));

            // The downsampled region runs from the corner to the scaled far corner. In the
            // example, (207, 207) maps to (150.5, 150.5), which gives a size of 56.
            Point srcPointEnd = scaleForSubRect.Transform(new Point(subRectBounds.StartX + subRectBounds.SizeX, subRectBounds.StartY + subRectBounds.SizeY));
            SubsetBounds downSampleSubrectBounds = new SubsetBounds(expaX, expaY, (int)(srcPointEnd.X - expaX), (int)(srcPointEnd.Y - expaY));

            if (displaySetting.Channels.Count > 0)
            {
                int currentChannel = 0;
                for (int i = 0; i < displaySetting.Channels.Count; i++)
                {
                    if (displaySetting.Channels[i].IsSelected)
                    {
                        currentChannel = i;
                        break;
                    }
                }
                subRectBounds.SetStart(CyriTix.ImageDimension.C, currentChannel);
                subRectBounds.SetSize(CyriTix.ImageDimension.C, 1);
                downSampleSubrectBounds.SetStart(CyriTix.ImageDimension.C, currentChannel);
                downSampleSubrectBounds.SetSize(CyriTix.ImageDimension.C, 1);
            }
            List<Point> lowCostPts = new List<Point>();
            // At full scale the path is measured directly in image coordinates. Otherwise the
            // endpoints are scaled into the smaller image and the result is scaled back about the
            // same corner; in the example, end (200, 140) becomes (147, 117).
            if (downSize == 1)
            {
                ImageAccessor subRectImage = imageAccessor.CreateAccessor(subRectBounds);
                FeatureMeasurer.MeasureLowCostPath(subRectImage, startPoint, endPoint, lowCostPts);
            }
            else
            {
                ImageAccessor downSampleImage = CreateDownsampleImage(subRectBounds, downSampleSubrectBounds);
                List<Point> downLowCostPts = new List<Point>();
                FeatureMeasurer.MeasureLowCostPath(downSampleImage, scaleForSubRect.Transform(startPoint), scaleForSubRect.Transform(endPoint), downLowCostPts);
                ScaleTransform scaleForDown = new ScaleTransform(1 / downSize, 1 / downSize, expaX, expaY);
                foreach (Point pt in downLowCostPts)
                {
                    lowCostPts.Add(scaleForDown.Transform(pt));
                }
            }
            return lowCostPts;
        }

        /// <summary>
        /// Copies the source region of the current image into a new buffer sized to dstBounds and
        /// wraps it as a standalone accessor created with dstBounds. Returns null when there is no
        /// view or accessor, or when the copy fails.
        /// </summary>
        private ImageAccessor CreateDownsampleImage(SubsetBounds srcBounds, SubsetBounds dstBounds)
        {
            using (var sect = new TimingSection(typeof(ActiveContourGraphicsManipulator), 1, "CreateDownsampleImage", "CreateDownsampleImage"))
            {
                if (View == null) return null;

                ImageAccessor imageAccessor = null;
                if (View is ImageViewModel)
                {
                    ImageViewModel viewModel = View as ImageViewModel;
                    imageAccessor = viewModel.CurrentImageAccessor;
                }

                if (imageAccessor == null) return null;
                
                // The temporary image is accessed between BeginAccess and EndAccess and disposed
                // afterwards, whether or not the copy succeeded.
                Image2d image = new Image2d(dstBounds.SizeX, dstBounds.SizeY, imageAccessor.PixelType, true);
                image.BeginAccess();
                bool result = imageAccessor.CopyPixelsToBuffer(
                    srcBounds,
                    Int32Rect.Empty,
                    image.GetDataBuffer(),
                    image.BufferSize,
                    image.Stride,
                    image.PixelType,
                    new Int32Rect(0, 0, image.Width, image.Height),
                    Int32Rect.Empty,
                    null,
                    BoundsOrigin.Local);

                ImageAccessor downSampleImage = null;
                if (result)
                {
                    downSampleImage = ImageAccessor.CreateStandaloneInstance(dstBounds, image.PixelType);
                    image.CopyPixelsTo(downSampleImage);
                }
                image.EndAccess(); image.Dispose(); // make sure to call 'EndAccess' and 'Dispose'

                return downSampleImage;
            }
        }
        #endregion
    }
}
