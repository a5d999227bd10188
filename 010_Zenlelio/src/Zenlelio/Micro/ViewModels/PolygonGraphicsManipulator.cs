/*
 * Drives interactive drawing and editing of vertex-based shapes by turning mouse and keyboard
 * events into changes on the underlying PolygonGraphics. Each handle's integer OwnerContext
 * selects the operation: 0 moves the whole shape, 1 to 8 resize it about the opposite handle, 9
 * rotates it, and 10 or more moves the vertex at index context minus 10. While drawing, each left
 * click commits a vertex and takes a drag handle on the new last vertex, which then follows the
 * cursor until the next click. A right click, a click on the first vertex or a view mode change
 * ends the drawing through EndDrawing. Point insertion and deletion are wrapped in
 * StartStateChange and EndStateChange notifications, while drags report through
 * NotifyElementPropertyChanged and the GeometryChanged flag.
 */
using Zenlelio.Micro.Graphics;
using System.Windows;
using System.Windows.Input;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The attribute pairs the manipulator key with a bar-delimited list of graphics type names;
    /// all of them are handled through the PolygonGraphics cast below, so an element that is not a
    /// PolygonGraphics leaves the field null.
    /// </summary>
    [GraphicManipulator("PolygonGraphicsManipulator", "|ArrowBezierGraphics|ArrowPolylineGraphics|BezierGraphics|ClosedBezierGraphics|ClosedPolylineGraphics|OpenBezierGraphics|OpenPolylineGraphics|PolygonGraphics|PolylineGraphics|")]
    public class PolygonGraphicsManipulator : GraphicManipulator
    {
        #region fields

        /// <summary>
        /// Typed view of Element that every handler reads; it is null when Element is not a
        /// PolygonGraphics, which is why most handlers return early on null.
        /// </summary>
        private PolygonGraphics polygonGraphics;
        /// <summary>
        /// True while the drawing cursor is over the first vertex handle of a closable shape; mouse
        /// down uses it to finish and close the shape instead of continuing.
        /// </summary>
        private bool isNearStartPoint = false;
        #endregion

        #region constructors
        /// <summary>
        /// There are two ways to create a graphic element
        /// (1) Graphic Box进入准备创建状态，在view上点击时产生创建实际，并直接进入编辑状态
        /// (2) 在view上拉出画图框，然后产生创建实际，但不进入编辑状态
        /// </summary>
        /// <param name="graphicElement"></param>
        public PolygonGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // Same cast as the "Element" case in OnPropertyChanged, which keeps this field in step
            // when the element is replaced later.
            polygonGraphics = Element as PolygonGraphics;
        }
        #endregion

        #region properties
        /// <summary>
        /// Setting this swaps the shape all handlers work on without changing Element, so a later
        /// "Element" change notification overwrites it again.
        /// </summary>
        public PolygonGraphics Polygon
        {
            set
            {
                polygonGraphics = value;
            }
            get
            {
                return polygonGraphics;
            }
        }

        /// <summary>
        /// if the mouse is near the start point of the shape, when ending the editting process, and a mouse event is captured
        /// any point will be added if it is false
        /// </summary>
        public bool IsNearStartPoint
        {
            // Written on every drawing-mode mouse move after hit testing handle 10, the first
            // vertex, and read on the next left mouse down.
            set
            {
                isNearStartPoint = value;
            }
            get
            {
                return isNearStartPoint;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Inserts a vertex on the segment under the given point and leaves the points untouched
        /// when no segment is hit; the notification pair is raised either way.
        /// </summary>
        protected override void AddPointCore(Point point)
        {
            OnPropertyChanged("StartStateChange");
            // Vertices are stored unrotated, so the clicked point is mapped back through the
            // inverse rotation before it is compared with segments and inserted.
            Point pnt = polygonGraphics.GetRotateTransform().Inverse.Transform(point);

            //find where to insert the point
            bool hit = false;
            int index = 0;
            // Points[0] is read unconditionally, so the shape must hold at least one vertex when
            // this runs.
            Point previousPoint = polygonGraphics.Points[0];
            // Scans segments in order and stops at the first hit; index is the segment's end
            // vertex, so inserting there puts the new point between vertices i-1 and i. For points
            // A, B, C with a hit on B–C, index is 2 and the result is A, B, P, C.
            for (int i = 1; i < polygonGraphics.Points.Count; i++)
            {
                Point nextPoint = polygonGraphics.Points[i];
                if (HitSegment(previousPoint, nextPoint, pnt)) //hit the segment
                {
                    hit = true;
                    index = i;
                    break;
                }
                else
                {
                    previousPoint = nextPoint;
                }
            }
            // The closing segment from the last vertex back to the first is tested only for
            // closable shapes; a hit there sets index to Count, which appends the point after the
            // last vertex.
            if (!hit && polygonGraphics.Closable)
            {
                if (HitSegment(polygonGraphics.Points[polygonGraphics.Points.Count - 1], polygonGraphics.Points[0], pnt))
                {
                    hit = true;
                    index = polygonGraphics.Points.Count;
                }
            }

            //insert the point into data
            if (hit)
            {
                // Index equals Count only for the closing segment, where appending and inserting
                // at the end give the same list.
                if (index < polygonGraphics.Points.Count)
                {
                    (polygonGraphics.Points as IList<Point>).Insert(index, pnt);
                }
                else
                {
                    polygonGraphics.Points.Add(pnt);
                }
                polygonGraphics.SetModified();
            }
            OnPropertyChanged("EndStateChange");
        }

        /// <summary>
        /// Removes one vertex only when the index is below the vertex count; otherwise neither
        /// notification is raised. The notification pair brackets both the removal and the
        /// UpdateHandleSize(false) call.
        /// </summary>
        protected override void DeletePointCore(int index)
        {
            if (index < polygonGraphics.Points.Count)
            {
                OnPropertyChanged("StartStateChange");
                polygonGraphics.Points.RemoveAt(index);
                polygonGraphics.UpdateHandleSize(false);
                OnPropertyChanged("EndStateChange");
            }
        }

        /// <summary>
        /// Runs the base notification first, then reacts to two property names.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "OperationMode":
                    // When the owning view is in GraphicDrawing mode while this shape is still
                    // unfinished, the pending drawing is ended, closed if the shape is closable. A
                    // view that is not an ImageViewModel counts as View mode and never triggers
                    // this.
                    if (this.View != null)
                    {
                        ViewOperationModes viewOperationMode = ViewOperationModes.View;
                        if (View is ImageViewModel)
                        {
                            viewOperationMode = (View as ImageViewModel).OperationMode;
                        }
                        if ((viewOperationMode == ViewOperationModes.GraphicDrawing) && polygonGraphics != null && !polygonGraphics.IsDrawingFinished)
                        {
                            //end the drawing process
                            EndDrawing(null, polygonGraphics.Closable);
                        }
                    }
                    break;
                case "Element":
                    // Re-reads the typed field whenever the manipulated element changes.
                    polygonGraphics = Element as PolygonGraphics;
                    break;
            }
        }

        /// <summary>
        /// The drawing handle always targets the current last vertex: with three points the context
        /// is 2 + 10 = 12, which MoveHandleCore maps back to vertex index 2.
        /// </summary>
        protected override Handle GetNextDrawingHandleCore()
        {
            //GetNextDrawingHandle会在每个drag start时调用
            if (polygonGraphics == null)
            {
                return null;
            }
            else
            {
                //the last vertex
                return new Handle(polygonGraphics, polygonGraphics.Points.Count - 1 + 10, null, Cursors.Cross);
            }
        }

        /// <summary>
        /// Zero movement, a missing handle or a missing shape leaves everything untouched.
        /// </summary>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (polygonGraphics == null || handle == null || (dx == 0 && dy == 0))
            {
                return;
            }
            Vector vec = new Vector(dx, dy);
            int pointNumber = polygonGraphics.Points.Count;
            polygonGraphics.GetHandles();

            // OwnerContext must hold a boxed int; the ranges 0, 1 to 9, and 10 and up select
            // whole-shape move, box edit and single-vertex move.
            int index = (int)handle.OwnerContext;
            if (index == 0)
            {
                //Entire-shape-move Operation
                IList<Point> newPnts = new List<Point>();
                // Builds a shifted copy of every vertex and replaces the collection in one
                // assignment instead of editing each entry in place.
                for (int i = 0; i < pointNumber; i++)
                {
                    newPnts.Add(Point.Add(polygonGraphics.Points[i], vec));
                }
                polygonGraphics.Points = new ObservablePointCollection(newPnts);
                NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Points);
            }
            else if ((index > 0) && (index < 10))
            {
                // Control Edit Handle Operation
                switch (index)
                {
                    // Each resize passes the dragged handle and the opposite handle, which stays
                    // fixed: corners pair 1 with 8 and 3 with 6, sides 2 and 7 scale along Y, and
                    // sides 4 and 5 scale along X.
                    case 1:
                        MoveResizeCornerHandle(1, 8, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 2:
                        MoveResizeSideHandle(Orientation.Vertical, 2, 7, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 3:
                        MoveResizeCornerHandle(3, 6, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 4:
                        MoveResizeSideHandle(Orientation.Horizontal, 4, 5, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 5:
                        MoveResizeSideHandle(Orientation.Horizontal, 5, 4, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 6:
                        MoveResizeCornerHandle(6, 3, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 7:
                        MoveResizeSideHandle(Orientation.Vertical, 7, 2, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 8:
                        MoveResizeCornerHandle(8, 1, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                    case 9:
                        //rotate
                        Point elementCenter = new Point(polygonGraphics.CenterX, polygonGraphics.CenterY);
                        Point currentDragPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);

                        // Both vectors run from a drag point to the shape centre, and
                        // Vector.AngleBetween gives the signed angle in degrees between them, so
                        // the shape turns by the angle the cursor swept around its centre.
                        Vector vector1 = Point.Subtract(elementCenter, dragStartPoint);
                        Vector vector2 = Point.Subtract(elementCenter, currentDragPoint);

                        double a = Vector.AngleBetween(vector1, vector2);

                        // C# % keeps the sign of the left operand, so negative results are wrapped
                        // into 0 to 360: Rotation 10 with a = -30 gives -20, stored as 340;
                        // Rotation 350 with a = 20 gives 10.
                        double dest = (polygonGraphics.Rotation + a) % 360;
                        if (dest < 0)
                            dest = 360 + dest;

                        polygonGraphics.Rotation = dest;

                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                        break;
                }
            }
            else
            {
                //single-point-move operation (Point Edit Handle Operation)
                if (polygonGraphics.Points.Count > 1)
                {
                    // Vertex handles start at context 10, so context 13 moves Points[3]; contexts
                    // outside the list are ignored, and single-vertex moves need at least two
                    // points.
                    int pointIndex = index - 10;
                    if (pointIndex >= 0 && pointIndex < polygonGraphics.Points.Count)
                    {
                        // Writing through the indexer replaces one entry in place, unlike the
                        // whole-shape move, which swaps the collection.
                        polygonGraphics.Points[pointIndex] = Point.Add(polygonGraphics.Points[pointIndex], vec);
                        NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry);
                    }
                }
            }
        }
        /// <summary>
        /// Only the left button starts anything, and without a shape nothing happens.
        /// </summary>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (polygonGraphics == null)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                switch (OperationMode)
                {
                    case GraphicOperationMode.Drawing:
                        //add a point to the vertex
                        polygonGraphics.Closed = false;
                        // Each press during drawing reopens the shape and grabs the last vertex as
                        // the drag handle, so a following drag moves or extends from there.
                        CurrentDragHandle = GetNextDrawingHandle();
                        // Clicking on the first vertex of a closable shape ends the drawing
                        // closed; EndDrawing clears CurrentDragHandle, so the drag setup below is
                        // then skipped.
                        if (isNearStartPoint)
                        {
                            EndDrawing(e, true);
                        }
                        break;

                    // GeometryChanged is cleared at the start of every edit gesture and set by
                    // mouse moves, so after release it tells whether this gesture altered
                    // anything.
                    case GraphicOperationMode.Edition:
                        //firstly, judge whether the shape of image has ever changed in order to create a CopyableGraphicsChangedTape
                        GeometryChanged = false;
                        break;

                    default:
                        break;
                }

                if (CurrentDragHandle != null)
                {
                    // This start point is the reference for the deltas computed in
                    // OnMouseMoveCore.
                    CurrentDragStartPoint = point;

                    if (Container != null)
                    {
                        Container.Cursor = CurrentDragHandle.Cursor;
                    }
                }
            }
        }

        /// <summary>
        /// Deltas are measured from CurrentDragStartPoint, which each handled move advances by the
        /// same amount, so every call applies only the movement since the previous one.
        /// </summary>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    {
                        // 当正在画线的时候移动鼠标，此时鼠标在靠近起始点附近，不触发CurrentDragHandle(因为上一个条件)，在EndDrawing里添加closer
                        HandleCollection handles = Element.GetHandles();
                        // Handle 10 is the first vertex; hovering over it on a closable shape
                        // shows the close-shape cursor and sets isNearStartPoint, while any other
                        // position restores the cross cursor.
                        Handle h = GraphicElement.HitTest(handles, point);
                        if (polygonGraphics.Closable && h != null && (int)h.OwnerContext == 10)
                        {
                            if (this.Container != null)
                            {
                                this.Container.Cursor = Zenlelio.Micro.Resources.Cursors.PenToolCloseShape;
                            }
                            isNearStartPoint = true;
                        }
                        else
                        {
                            if (this.Container != null)
                            {
                                Container.Cursor = Cursors.Cross;
                            }
                            isNearStartPoint = false;
                        }
                        // A left-button drag that moves on both axes draws freehand: a point is
                        // appended only when the cursor is more than handleSize from the last
                        // vertex on either axis. A purely horizontal or vertical drag falls
                        // through to the handle branch instead.
                        if (e.LeftButton == MouseButtonState.Pressed && dx != 0 && dy != 0)
                        {
                            double distanceX = point.X - polygonGraphics.Points[polygonGraphics.Points.Count - 1].X;
                            double distanceY = point.Y - polygonGraphics.Points[polygonGraphics.Points.Count - 1].Y;
                            double handleSize = 3;
                            if (View is ImageViewModel)
                            {
                                ImageViewModel viewModel = View as ImageViewModel;
                                if (viewModel.Zoom != 0)
                                {
                                    // The 3-unit spacing is divided by the zoom so it stays
                                    // constant on screen: at zoom 2 the threshold is 1.5 image
                                    // units, and at zoom 0.5 it is 6; a zero zoom keeps 3.
                                    handleSize = System.Math.Abs(3 / viewModel.Zoom);
                                }
                            }
                            if (System.Math.Abs(distanceX) > handleSize || System.Math.Abs(distanceY) > handleSize)
                            {
                                polygonGraphics.Points.Add(point);
                            }
                            // Dropping the handle after freehand input means the coming mouse up
                            // adds no extra vertex.
                            CurrentDragHandle = null;
                        }
                        else if (CurrentDragHandle != null)
                        {
                            // Otherwise the handle on the last vertex follows the cursor, giving
                            // the rubber-band vertex that the next click commits.
                            MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);
                        }
                    }
                    break;

                case GraphicOperationMode.Edition:
                    {
                        // Only whole-shape moves (context 0) pass their deltas through
                        // GetHandleMoveStep, which may rewrite dx and dy by reference before they
                        // are applied and before the start point is advanced.
                        if (CurrentDragHandle != null)
                        {
                            //translation is enabled only when dragging over a translation handle for graphic element
                            if ((int)CurrentDragHandle.OwnerContext == 0)
                            {
                                //keep smooth when moving within a limited pixel step
                                GetHandleMoveStep(ref dx, ref dy);
                            }
                            if (Container != null)
                            {
                                Container.Cursor = CurrentDragHandle.Cursor;
                            }

                            MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);
                        }
                    }
                    break;

                default:
                    break;
            }

            // Any non-zero delta in any mode marks the geometry as changed, even when no handle
            // moved.
            if (dx != 0 || dy != 0)
            {
                GeometryChanged = true;
            }
        }

        /// <summary>
        /// Without a shape nothing happens; in drawing mode a mouse up finishes the drawing, places
        /// a preset shape or commits a vertex, and in edit mode it only resets the cursor.
        /// </summary>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (polygonGraphics == null)
            {
                return;
            }

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    {
                        // Right mouse up ends drawing, closed when the shape supports it.
                        if (e.ChangedButton == MouseButton.Right)
                        {
                            //end the drawing process and close polygon gripper as default
                            EndDrawing(e, polygonGraphics.Closable);
                        }
                        else
                        {
                            // With a reference element and fewer than two points, the click places
                            // a preset shape and editing starts at once. The translation is
                            // computed from CenterX and CenterY after the copy: a copied centre of
                            // (50,50) and a mouse up at (80,20) give a translation of (30,-30).
                            if (ReferenceElement != null && polygonGraphics.Points.Count < 2)
                            {
                                //graphic box mode should move the origin center to the mouse up point
                                //*firstly*, copy all properties from the reference element
                                //*secondly*, call the translation transform to the element
                                //*thirdly*, switch to edit state
                                polygonGraphics.CopyAllPropertiesFrom(ReferenceElement);
                                TranslateTransform transform = new TranslateTransform(point.X - polygonGraphics.CenterX, point.Y - polygonGraphics.CenterY);
                                polygonGraphics.Transform(transform);
                                OperationMode = GraphicOperationMode.Edition;
                                CurrentDragHandle = null;
                                Mouse.Capture(null);
                                e.Handled = true;
                                if (Container != null)
                                {
                                    Container.Cursor = null;
                                }
                                NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry | GraphicEditFlags.ImageView);
                                SetDrawingFinished(true);
                                return;
                            }
                            // A left click commits the cursor position as a vertex only when a
                            // drawing handle was active; a handle on the new last vertex is then
                            // taken and the start point reset, so the following moves drag that
                            // vertex.
                            if (CurrentDragHandle != null)
                            {
                                polygonGraphics.Points.Add(point);
                            }
                            CurrentDragHandle = GetNextDrawingHandle();
                            CurrentDragStartPoint = point;
                            if (CurrentDragHandle != null)
                            {
                                if (Container != null)
                                {
                                    Container.Cursor = CurrentDragHandle.Cursor;
                                }
                            }
                        }
                    }
                    break;

                case GraphicOperationMode.Edition:
                    {
                        // Edit gestures end by restoring the default cursor; GeometryChanged keeps
                        // the value the moves gave it.
                        if (Container != null)
                        {
                            Container.Cursor = null;
                        }
                        break;
                    }
            }
        }

        protected override void OnKeyDownCore(KeyEventArgs e)
        {
            if (polygonGraphics == null)
            {
                return;
            }

            // Escape while drawing removes the last committed vertex. The final point is the one
            // following the cursor, so the point before it is removed, and more than two points
            // are required so that at least two remain.
            if (e.Key == Key.Escape && OperationMode == GraphicOperationMode.Drawing && CurrentDragHandle != null)
            {
                //delete the vertex under drawing
                if (polygonGraphics.Points.Count > 2)
                {
                    //always delete the second last
                    polygonGraphics.Points.RemoveAt(polygonGraphics.Points.Count - 2);

                    //move to the second last
                    CurrentDragHandle = GetNextDrawingHandle();
                    // The handle is taken again because the point count changed, and MoveHandle is
                    // then called with a zero delta from the current start point.
                    MoveHandle(CurrentDragHandle, CurrentDragStartPoint, 0, 0);
                }
            }
        }

        /// <summary>
        /// Finishes drawing: it drops the trailing point, sets the closed state, marks the drawing
        /// finished and switches to edit mode, then releases mouse capture and the cursor and
        /// reports the geometry and image-view change. e is null when called from
        /// OnPropertyChanged.
        /// </summary>
        protected void EndDrawing(MouseEventArgs e, bool closed)
        {
            // delete the last point because this point overlap with the first point

            if (polygonGraphics.Points.Count > 3)
            {
                // The trailing point is removed only when more than three points exist, so shapes
                // with three or fewer points keep all of them.
                polygonGraphics.Points.RemoveAt(polygonGraphics.Points.Count - 1);
            }
            polygonGraphics.Closed = closed;
            SetDrawingFinished(true);
            OperationMode = GraphicOperationMode.Edition;
            CurrentDragHandle = null;
            Mouse.Capture(null);
            if (e != null)
            {
                e.Handled = true;
            }
            if (Container != null)
            {
                Container.Cursor = null;
            }
            NotifyElementPropertyChanged(polygonGraphics, GraphicEditFlags.Geometry | GraphicEditFlags.ImageView);
        }

        /// <summary>
        /// Tests whether a handle-sized square at hitPoint overlaps the segment widened by a pen
        /// twice the handle size, so the tolerance grows with HandleSize. The square's top-left
        /// corner sits on hitPoint, and a null segment geometry counts as a miss.
        /// </summary>
        protected bool HitSegment(Point startPoint, Point endPoint, Point hitPoint)
        {
            //hit test radius is related to the handle size
            Rect hitRect = new Rect(hitPoint, new Size(polygonGraphics.HandleSize, polygonGraphics.HandleSize));
            RectangleGeometry hitRectGeometry = new RectangleGeometry(hitRect);

            //get the geometry of the segment as a polyline
            Geometry segment = polygonGraphics.GetSegmentGeometry(startPoint, endPoint);
            if (segment != null)
            {
                Pen pen = new Pen(polygonGraphics.Stroke, polygonGraphics.HandleSize * 2);
                Geometry widenedSegment = segment.GetWidenedPathGeometry(pen);
                // Any intersection detail other than Empty, whether overlap or containment in
                // either direction, counts as a hit.
                if (hitRectGeometry.FillContainsWithDetail(widenedSegment) != IntersectionDetail.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the freshly fetched handles for the one whose OwnerContext equals the index;
        /// returns null when the shape has no handles or none matches.
        /// </summary>
        protected Handle GetHandle(int handleIndex)
        {
            HandleCollection handles = polygonGraphics.GetHandles();
            if (handles != null)
            {
                foreach (Handle h in handles)
                {
                    if ((int)h.OwnerContext == handleIndex)
                    {
                        return h;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scales the shape about the centre of the opposite handle, which stays put. Each axis
        /// scale is the ratio of the current offset from that point to the starting offset: fixed
        /// (0,0), start (10,20), dx 5, dy -10 give current (15,10) and scales 1.5 and 0.5. An axis
        /// with a zero starting offset keeps scale 1, and no transform is applied when both scales
        /// are 1.
        /// </summary>
        protected void MoveResizeCornerHandle(int startHandleIndex, int endHandleIndex, Point dragStartPoint, double dx, double dy)
        {
            Handle startHandle = GetHandle(startHandleIndex);
            Handle endHandle = GetHandle(endHandleIndex);
            if (startHandle != null && endHandle != null)
            {
                //this point cannot be moved
                Rect r1 = endHandle.Geometry.Bounds;
                Point fixPoint = new Point(r1.Left + r1.Width / 2, r1.Top + r1.Height / 2);

                //convert to the relative point
                if (polygonGraphics.Rotation != 0)
                {
                    // On a rotated shape the fixed point is mapped into the unrotated frame the
                    // points are stored in.
                    fixPoint = polygonGraphics.GetRotateTransform().Inverse.Transform(fixPoint);
                }

                Point currentDragPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);

                Vector vector1 = Point.Subtract(dragStartPoint, fixPoint);
                Vector vector2 = Point.Subtract(currentDragPoint, fixPoint);

                double scaleX = vector1.X == 0 ? 1 : vector2.X / vector1.X;
                double scaleY = vector1.Y == 0 ? 1 : vector2.Y / vector1.Y;

                //resizing
                if (scaleX != 1 || scaleY != 1)
                {
                    ScaleTransform transform = new ScaleTransform(scaleX, scaleY, fixPoint.X, fixPoint.Y);
                    polygonGraphics.Transform(transform);
                }
            }
        }

        /// <summary>
        /// Scales along one axis only, using offsets projected onto the line between the fixed
        /// handle and the dragged handle, so movement across that line is ignored.
        /// </summary>
        protected void MoveResizeSideHandle(Orientation orientation,int startHandleIndex, int endHandleIndex, Point dragStartPoint, double dx, double dy)
        {
            Handle startHandle = GetHandle(startHandleIndex);
            Handle endHandle = GetHandle(endHandleIndex);

            if (startHandle != null && endHandle != null)
            {
                //this point cannot be moved
                Rect r1 = endHandle.Geometry.Bounds;
                Point fixPoint = new Point(r1.Left + r1.Width / 2, r1.Top + r1.Height / 2);

                r1 = startHandle.Geometry.Bounds;
                Point anotherPoint = new Point(r1.Left + r1.Width / 2, r1.Top + r1.Height / 2);

                //convert to the relative point
                if (polygonGraphics.Rotation != 0)
                {
                    GeneralTransform transform = polygonGraphics.GetRotateTransform().Inverse;
                    fixPoint = transform.Transform(fixPoint);
                    anotherPoint = transform.Transform(anotherPoint);
                }

                Point currentDragPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);

                // vector1 runs from the dragged handle to the fixed one; handles one unit apart or
                // closer leave the shape unchanged.
                Vector vector1 = Point.Subtract(fixPoint, anotherPoint);
                Vector vector2 = Point.Subtract(fixPoint, dragStartPoint);
                Vector vector3 = Point.Subtract(fixPoint, currentDragPoint);

                if (vector1.Length > 1)
                {
                    // Vector.Multiply of two vectors is their dot product, so each projection is
                    // vector1 scaled by dot over squared length. Example: fixed (0,0), dragged
                    // handle (10,0), start (10,5), current (15,5) give vector1 (-10,0), dots 100
                    // and 150, projections (-10,0) and (-15,0), so scaleX is 1.5.
                    double length2 = Vector.Multiply(vector1 ,vector2);
                    double length3 = Vector.Multiply(vector1, vector3);
                    double length = vector1.Length * vector1.Length;

                    Vector vector2_proj = new Vector(length2 * vector1.X / length, length2 * vector1.Y / length);
                    Vector vector3_proj = new Vector(length3 * vector1.X / length, length3 * vector1.Y / length);

                    double scaleX = 1;
                    double scaleY = 1;
                    // Horizontal sets only the X scale and Vertical only the Y scale; a zero
                    // projected starting component keeps the scale at 1.
                    if (orientation == Orientation.Horizontal)
                    {
                        scaleX = vector2_proj.X == 0 ? 1 : vector3_proj.X / vector2_proj.X;
                    }
                    else if (orientation == Orientation.Vertical)
                    {
                        scaleY = vector2_proj.Y == 0 ? 1 : vector3_proj.Y / vector2_proj.Y;
                    }

                    //resizing
                    if (scaleX != 1 || scaleY != 1)
                    {
                        ScaleTransform transform = new ScaleTransform(scaleX, scaleY, fixPoint.X, fixPoint.Y);
                        polygonGraphics.Transform(transform);
                    }
                }
            }
        }
        #endregion
    }
}
