/*
 * Lets the user draw and edit a polygon with holes. The first outline drawn is the outer polygon.
 * After a right-button release finishes an outline, a left click inside the filled area starts a
 * new inner polygon in Children. Mouse events go to a PolygonGraphicsManipulator held in
 * currentManipulator, which is either the long-lived outer manipulator or one built for an inner
 * polygon. Every drag is first tried on a cloned manipulator and dropped if outlines would cross
 * or holes would overlap, and polygonIntersected carries that verdict from mouse move into the
 * following mouse down and mouse up.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [GraphicManipulator("MultiPolygonGraphicsManipulator", "|MultiPolygonGraphics|")]
    public class MultiPolygonGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Polygon that receives new points or edits: the outer polygon at first, a newly started
        /// hole while drawing, the owner of the grabbed handle while editing, and null after
        /// EndDrawing until the next hole is started.
        /// </summary>
        private PolygonGraphics currentPolygon;
        /// <summary>
        /// Set by EndDrawing; while true, a left click inside the fill starts a new inner polygon
        /// instead of adding to the current one. It starts false, so the first outline drawn goes
        /// to the outer polygon.
        /// </summary>
        private bool lastPolygonDrawn;
        /// <summary>
        /// Result of the latest trial move in OnMouseMoveCore. It stays true after a rejected move,
        /// and then mouse down sets no drag start and mouse up commits no drawn point.
        /// </summary>
        private bool polygonIntersected;
        private MultiPolygonGraphics multiPolygonGraphics;
        /// <summary>
        /// Created once for the outer polygon and subscribed to, so its transformations can be
        /// passed on to the holes; manipulators for inner polygons are created on demand and never
        /// subscribed.
        /// </summary>
        private GraphicManipulator outerPolygonGraphicManipulator;
        private GraphicManipulator currentManipulator;

        public MultiPolygonGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // If the element is not a MultiPolygonGraphics, every field stays null, and the
            // handlers that check multiPolygonGraphics or currentManipulator return early.
            multiPolygonGraphics = Element as MultiPolygonGraphics;
            if (multiPolygonGraphics != null)
            {
                currentPolygon = multiPolygonGraphics;
                outerPolygonGraphicManipulator = new PolygonGraphicsManipulator(this.multiPolygonGraphics);
                outerPolygonGraphicManipulator.PropertyChanged += OnOuterPolygonGraphicManipulatorPropertyChanged;
                currentManipulator = outerPolygonGraphicManipulator;
            }
        }

        #region Overrides of GraphicManipulator

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Keeps the outer manipulator in the same Drawing or Editing mode as this one; the
            // inequality check writes the property only when it differs.
            if (propertyName == "OperationMode" && multiPolygonGraphics != null && outerPolygonGraphicManipulator.OperationMode != OperationMode)
            {
                outerPolygonGraphicManipulator.OperationMode = OperationMode;
            }
        }

        #endregion

        protected override Handle GetNextDrawingHandleCore()
        {
            if (currentManipulator == null)
                return null;
            // Drawing handles come from whichever polygon is being drawn, so the next vertex goes
            // to the outer outline or to the current hole.
            return currentManipulator.GetNextDrawingHandle();
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero move or a missing handle changes nothing and raises no notification.
            if ((dx == 0 && dy == 0) || handle == null)
                return;
            if (handle.Owner == multiPolygonGraphics)
            {
                // For a handle on the outer polygon, OwnerContext 0 drags the whole shape with its
                // holes, and any other index is passed to the outer manipulator; Translation is
                // reported in both cases.
                var handleIndex = (int) handle.OwnerContext;
                if (handleIndex == 0)
                    MoveAll(dx, dy);
                else if (outerPolygonGraphicManipulator != null)
                    outerPolygonGraphicManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                NotifyElementPropertyChanged(multiPolygonGraphics, GraphicEditFlags.Translation);
            }
            else
            {
                // A handle on an inner polygon gets a throwaway manipulator, built on its owner
                // for this one move, and the change is reported as Geometry.
                new PolygonGraphicsManipulator(handle.Owner).MoveHandle(handle, dragStartPoint, dx, dy);
                NotifyElementPropertyChanged(multiPolygonGraphics, GraphicEditFlags.Geometry);
            }
            multiPolygonGraphics.SetModified();
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || multiPolygonGraphics == null)
                return;
            IList<Point> pointList;
            switch (OperationMode)
            {
                    case GraphicOperationMode.Drawing:
                    // A new hole starts only after the previous outline was finished and the click
                    // lies inside the outer fill but outside every other hole. Its first point is
                    // the click position, and it is added to Children at once.
                    if (lastPolygonDrawn && FillContains(multiPolygonGraphics, point))
                    {
                        currentPolygon = new PolygonGraphics {IsRotationEnable = false};
                        pointList = new List<Point> {point};
                        currentPolygon.Points = new ObservablePointCollection(pointList);
                        if (multiPolygonGraphics != null)
                            multiPolygonGraphics.Children.Add(currentPolygon);
                        lastPolygonDrawn = false;
                        currentManipulator = new PolygonGraphicsManipulator(currentPolygon);
                    }
                    // Asks the active manipulator for the handle of the next vertex, then lets it
                    // process the press itself.
                    if (currentPolygon != null)
                        CurrentDragHandle = GetNextDrawingHandle();
                    if (currentManipulator != null)
                        currentManipulator.OnMouseDown(point, e);
                    break;

                    case GraphicOperationMode.Editing:
                    // The owner of CurrentDragHandle decides whether the outer manipulator or a
                    // new manipulator for that inner polygon takes the drag; mode, handle and drag
                    // start are copied into it before the press is forwarded.
                    if (CurrentDragHandle != null)
                    {
                        if (CurrentDragHandle.Owner == multiPolygonGraphics)
                        {
                            currentPolygon = multiPolygonGraphics;
                            currentManipulator = outerPolygonGraphicManipulator;
                        }
                        else
                        {
                            currentPolygon = CurrentDragHandle.Owner as PolygonGraphics;
                            currentManipulator = new PolygonGraphicsManipulator(currentPolygon);
                        }
                        if (currentManipulator != null)
                        {
                            currentManipulator.OperationMode = OperationMode;
                            if (currentPolygon != multiPolygonGraphics)
                                currentPolygon.UpdateHandleSize(false);
                            currentManipulator.CurrentDragHandle = CurrentDragHandle;
                            currentManipulator.CurrentDragStartPoint = CurrentDragStartPoint;
                            currentManipulator.OnMouseDown(point, e);
                        }
                    }
                    GeometryChanged = false;
                    break;
            }

            // The drag start and cursor are set only while the last trial move was allowed. For a
            // hole the press must also lie in the allowed fill area, so a press on forbidden
            // ground leaves the previous drag start in place.
            PolygonGraphics outerPolygon = multiPolygonGraphics;
            if (currentPolygon == null)
            {
                if (CurrentDragHandle != null)
                {
                    CurrentDragStartPoint = point;
                }
            }
            else if (currentPolygon == outerPolygon)
            {
                if (CurrentDragHandle != null && !polygonIntersected)
                {
                    CurrentDragStartPoint = point;
                    if (Container != null)
                        Container.Cursor = CurrentDragHandle.Cursor;
                }
            }
            else
            {
                if (CurrentDragHandle != null && !polygonIntersected && FillContains(multiPolygonGraphics, point))
                {
                    CurrentDragStartPoint = point;
                    if (Container != null)
                        Container.Cursor = CurrentDragHandle.Cursor;
                }
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            if (CurrentDragHandle == null || currentManipulator == null)
                return;
            // A negative OwnerContext skips the intersection test and forwards the move directly.
            var index = (int)CurrentDragHandle.OwnerContext;
            if (index < 0)
            {
                currentManipulator.OnMouseMove(point, e);
                multiPolygonGraphics.SetModified();
                return;
            }

            // The move is tried on a clone first and applied to the real polygon only when no
            // outline would cross; otherwise this mouse position is ignored.
            polygonIntersected = IntersectionTestCurrentPolygon(point, e);
            if (!polygonIntersected)
            {
                currentManipulator.OnMouseMove(point, e);
                multiPolygonGraphics.SetModified();
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (currentPolygon == null)
                return;
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // The vertex is committed only when the last trial move was allowed and the
                    // release point lies inside the outer fill and outside the other holes.
                    if (!polygonIntersected && FillContains(multiPolygonGraphics, point))
                    {
                        if (currentManipulator != null)
                        {
                            currentManipulator.OnMouseUp(point, e);
                            CurrentDragHandle = GetNextDrawingHandle();
                        }
                    }
                    else
                    {
                        // Otherwise the active manipulator's drag start is reset to its last
                        // existing vertex and it gets a fresh drawing handle, so the next drag
                        // starts again from that vertex.
                        if (currentManipulator != null)
                        {
                            var points = currentManipulator.Element.GetPoints();
                            if (points != null && points.Count > 0)
                                currentManipulator.CurrentDragStartPoint = points[points.Count - 1];
                            currentManipulator.CurrentDragHandle = currentManipulator.GetNextDrawingHandle();
                        }
                    }
                    if (CurrentDragHandle != null && Container != null)
                        Container.Cursor = CurrentDragHandle.Cursor;
                    // A right-button release finishes the current outline, so the next left click
                    // inside the fill can start a new hole.
                    if (e.ChangedButton == MouseButton.Right)
                        EndDrawing(e);
                    multiPolygonGraphics.SetModified();
                    break;

                case GraphicOperationMode.Editing:
                    if (Container != null)
                        Container.Cursor = null;
                    break;
            }
        }

        protected override void OnMouseDoubleClickCore(Point point, MouseButtonEventArgs e)
        {
            if (multiPolygonGraphics == null)
                return;
            // After the double click is forwarded, a polygon whose vertices all equal the click
            // point is dropped if it is a hole, such as one just started by the first click of the
            // double click. For the outer polygon the method returns without finishing drawing. An
            // empty point list counts as all equal.
            if (currentManipulator != null)
            {
                currentManipulator.OnMouseDoubleClick(point, e);
                multiPolygonGraphics.SetModified();
                if (currentPolygon != null)
                {
                    var allMouseDownPoints = true;
                    foreach (var polygonPoint in currentPolygon.Points)
                    {
                        if (polygonPoint != point)
                        {
                            allMouseDownPoints = false;
                            break;
                        }
                    }
                    if (allMouseDownPoints)
                    {
                        if (currentPolygon == multiPolygonGraphics)
                            return;
                        multiPolygonGraphics.Children.Remove(currentPolygon);
                    }
                }
            }

            // Only Drawing mode goes on to finish. Setting e.Handled keeps the double click from
            // being processed further once the outline is closed and the mode is switched to
            // Editing.
            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    break;
                case GraphicOperationMode.Editing:
                    return;
                default:
                    return;
            }
            OperationMode = GraphicOperationMode.Editing;
            CurrentDragHandle = null;
            if (currentPolygon != null)
            {
                currentPolygon.Closable = true;
                currentPolygon.Closed = true;
            }
            multiPolygonGraphics.SetModified();
            multiPolygonGraphics.RaisePropertyChanged("IsDrawingFinished");
            SetDrawingFinished(true);
            Mouse.Capture(null);
            e.Handled = true;
            if (Container != null)
                Container.Cursor = null;
        }

        /// <summary>
        /// Builds a PolygonGraphicsManipulator on Element.Clone() with the same drag start, handle
        /// and mode, so a mouse move can be tried on that clone before the real element is touched;
        /// returns null for null input.
        /// </summary>
        private static GraphicManipulator ClonePolygonManipulator(GraphicManipulator manipulator)
        {
            if (manipulator == null)
                return null;

            var graphics = manipulator.Element.Clone();
            GraphicManipulator clone = new PolygonGraphicsManipulator(graphics);
            clone.CurrentDragStartPoint = manipulator.CurrentDragStartPoint;
            clone.CurrentDragHandle = manipulator.CurrentDragHandle;
            clone.OperationMode = manipulator.OperationMode;
            return clone;
        }

        /// <summary>
        /// Returns true when the given outline breaks the nesting rules, comparing geometries after
        /// their rotate transforms. As the outer outline, every hole must lie within it. As a hole,
        /// it must lie inside the outer outline and must neither cross, contain nor sit inside
        /// another hole. The parameter shadows the currentPolygon field.
        /// </summary>
        private bool IntersectPolygon(PolygonGraphics currentPolygon, bool isOuterPolygon, IList<PolygonGraphics> polygons)
        {
            if (currentPolygon == null || multiPolygonGraphics == null)
                return false;

            bool intersect = false;
            if (isOuterPolygon)
            {
                var outerPolygonGeometry = currentPolygon.GetGeometry(true, true);
                outerPolygonGeometry = GeometryHelper.GetTransformedGeometry(outerPolygonGeometry, currentPolygon.GetRotateTransform());

                foreach (var innerPolygon in polygons)
                {
                    var geometry = innerPolygon.GetGeometry(true, true);
                    geometry = GeometryHelper.GetTransformedGeometry(geometry, innerPolygon.GetRotateTransform());
                    var intersectionType = outerPolygonGeometry.FillContainsWithDetail(geometry);
                    // Intersects means the hole crosses the outer edge, and Empty means it lies
                    // entirely outside the outer outline.
                    if (intersectionType == IntersectionDetail.Intersects || intersectionType == IntersectionDetail.Empty)
                    {
                        intersect = true;
                        break;
                    }
                }
            }
            else
            {
                var currentPolygonGeometry = currentPolygon.GetGeometry(true, true);
                currentPolygonGeometry = GeometryHelper.GetTransformedGeometry(currentPolygonGeometry, currentPolygon.GetRotateTransform());

                var parentPolygonGeometry = multiPolygonGraphics.GetGeometry(true, true);
                parentPolygonGeometry = GeometryHelper.GetTransformedGeometry(parentPolygonGeometry, multiPolygonGraphics.GetRotateTransform());

                var intersectionType = parentPolygonGeometry.FillContainsWithDetail(currentPolygonGeometry);
                // Because && binds tighter than ||, Empty (the hole lies outside the outer
                // outline) counts only once the hole has at least two points, while Intersects
                // always counts.
                if (intersectionType == IntersectionDetail.Intersects || intersectionType == IntersectionDetail.Empty && currentPolygon.Points.Count >= 2)
                {
                    intersect = true;
                }
                else
                {
                    foreach (var innerPolygon in polygons)
                    {
                        if(innerPolygon == currentPolygon)
                            continue;
                        var geometry = innerPolygon.GetGeometry(true, true);
                        geometry = GeometryHelper.GetTransformedGeometry(geometry, innerPolygon.GetRotateTransform());
                        intersectionType = currentPolygonGeometry.FillContainsWithDetail(geometry);
                        // Holes may not overlap or nest: crossing, containing or lying inside
                        // another hole is rejected.
                        if (intersectionType == IntersectionDetail.Intersects ||
                            intersectionType == IntersectionDetail.FullyInside || intersectionType == IntersectionDetail.FullyContains)
                        {
                            intersect = true;
                            break;
                        }
                    }                    
                }
            }
            return intersect;
        }
        
        /// <summary>
        /// True when the point lies inside the outer fill and outside every hole except
        /// currentPolygon, so the hole being drawn does not block its own clicks. For example, with
        /// an outer square from (0,0) to (100,100) and another hole over (40,40)-(60,60), the point
        /// (10,10) gives true and (50,50) gives false.
        /// </summary>
        private bool FillContains(MultiPolygonGraphics multiPolygonGraphics, Point point)
        {
            if (multiPolygonGraphics == null)
                return false;

            var outerPolygon = multiPolygonGraphics as PolygonGraphics;
            var outerPolygonGeometry = outerPolygon.GetGeometry(true, true);
            var outerPolygonContainsPoint = outerPolygonGeometry.FillContains(point);
            if (!outerPolygonContainsPoint)
                return false;

            var innerPolygonsContainsPoint = true;
            foreach (var innerPolygon in multiPolygonGraphics.Children)
            {
                if (innerPolygon != currentPolygon)
                {
                    var innerPolygonGeometry = innerPolygon.GetGeometry(true, true);
                    if (innerPolygonGeometry.FillContains(point))
                    {
                        innerPolygonsContainsPoint = false;
                        break;
                    }
                }
            }
            return outerPolygonContainsPoint && innerPolygonsContainsPoint;
        }

        /// <summary>
        /// Shifts every vertex of the outer outline and of each hole by the same vector and
        /// replaces each Points collection with a new one; for example, dx = 3 and dy = -2 move
        /// (10, 10) to (13, 8).
        /// </summary>
        private void MoveAll(double dx, double dy)
        {
            var translation = new Vector(dx, dy);
            var outerPolygon = multiPolygonGraphics;
            IList<Point> points = new List<Point>();
            for (int i = 0; i < outerPolygon.Points.Count; i++)
            {
                points.Add(Point.Add(outerPolygon.Points[i], translation));
            }
            outerPolygon.Points = new ObservablePointCollection(points);

            foreach (var innerPolygon in multiPolygonGraphics.Children)
            {
                var polygon = innerPolygon;
                if (polygon == null)
                    continue;
                points = new List<Point>();
                for (int i = 0; i < polygon.Points.Count; i++)
                {
                    points.Add(Point.Add(polygon.Points[i], translation));
                }
                polygon.Points = new ObservablePointCollection(points);
            }
            multiPolygonGraphics.SetModified();
        }

        /// <summary>
        /// Closes the outline being drawn and clears currentPolygon and the drag handle. Setting
        /// lastPolygonDrawn lets the next left click inside the fill start another hole, and the
        /// mode stays Drawing, unlike the double-click finish.
        /// </summary>
        private void EndDrawing(MouseEventArgs e)
        {
            lastPolygonDrawn = true;
            currentPolygon.Closable = true;
            currentPolygon.Closed = true;
            currentPolygon.UpdateHandleSize(true);
            CurrentDragHandle = null;
            currentPolygon = null;
            e.Handled = true;
            if (Container != null)
                Container.Cursor = null;
            multiPolygonGraphics.SetModified();
            // invalidate curr polygon's segmentation manipulators and current mutli polygon segmentation manipulator
            NotifyElementPropertyChanged(multiPolygonGraphics, GraphicEditFlags.Geometry |GraphicEditFlags.Translation);
        }

        /// <summary>
        /// When the outer manipulator reports a transformation, the same Transformation is applied
        /// to every hole so the holes follow the outer outline; changes to its edit mode are
        /// mirrored onto this manipulator.
        /// </summary>
        private void OnOuterPolygonGraphicManipulatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Transformation")
            {
                foreach (var polygon in multiPolygonGraphics.Children)
                {
                    polygon.Transform(outerPolygonGraphicManipulator.Transformation);
                }
            }
            else if (e.PropertyName == "CurrentEditMode" || e.PropertyName == "GeometryChanged")
            {
                CurrentEditMode = outerPolygonGraphicManipulator.CurrentEditMode;
            }
        }

        private bool IntersectionTestCurrentPolygon(Point point, MouseEventArgs e)
        {
            if (currentManipulator == null)
                return false;

            // set intersection test pointer to mouse cursor
            GraphicManipulator cloned = ClonePolygonManipulator(currentManipulator);
            // The trial move runs on the clone, so the real polygon stays unchanged until
            // OnMouseMoveCore accepts the move.
            var clonedPoint = new Point(point.X, point.Y);
            cloned.OnMouseMove(clonedPoint, e);

            // A move of the outer outline is checked against all holes, while a move of a hole is
            // checked against the other holes, with the real current hole taken out of the list.
            if (currentManipulator.Element == multiPolygonGraphics)
                return IntersectPolygon(cloned.Element as PolygonGraphics, true, multiPolygonGraphics.Children);

            var innerPolygons = new List<PolygonGraphics>(multiPolygonGraphics.Children);
            innerPolygons.Remove(currentManipulator.Element as PolygonGraphics);
            return IntersectPolygon(cloned.Element as PolygonGraphics, false, innerPolygons);
        }
    }
}
