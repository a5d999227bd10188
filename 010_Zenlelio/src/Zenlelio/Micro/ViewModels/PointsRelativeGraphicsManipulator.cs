/*
 * Lets the user draw and edit a composite overlay made of a local coordinate system and a set of
 * points. Drawing runs in two phases. Mouse events go to a lazily created
 * CaliperGraphicsManipulator until the coordinate system reports its drawing finished, then to an
 * EventsGraphicsManipulator for the points. Once the points are finished, the manipulator switches
 * itself to edit mode. In edit mode a mouse down hit-tests the element's handles, and each mouse
 * move passes the incremental pointer delta to MoveHandleCore, which uses the handle owner and
 * OwnerContext to translate, rotate, reshape the coordinate system or move a single point.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Custom GraphicManipulator for the PointsRelativeGraphics element. Used to manipulate the inner content.
    /// </summary>
    [GraphicManipulator("PointsRelativeGraphicsManipulator", "|PointsRelativeGraphics|")]
    public class PointsRelativeGraphicsManipulator : GraphicManipulator
    {
        /// <summary>The PointsRelativeGraphics element that gets manipulated.</summary>
        private PointsRelativeGraphics pointsRelativeGraphics;

        /// <summary>A GraphicManipulator for the inner LocalCoordinateSystem.</summary>
        private GraphicManipulator localCoordinateSystemManipulator;

        /// <summary>A GraphicManipulator for the inner Points element.</summary>
        private GraphicManipulator pointsManipulator;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointsRelativeGraphicsManipulator"/> class.
        /// </summary>
        /// <param name="element">The Element that gets manipulated.</param>
        public PointsRelativeGraphicsManipulator(GraphicElement element)
            : base(element)
        {
            // The cast yields null for any other element type; MoveHandleCore, OnMouseDownCore and
            // EndDrawing check for that before doing anything.
            this.pointsRelativeGraphics = element as PointsRelativeGraphics;

            // Clearing both flags makes the mouse handlers route drawing to the coordinate system
            // first and to the points afterwards; in edit mode the flags are left as they are.
            if (this.pointsRelativeGraphics != null && this.OperationMode == GraphicOperationMode.DrawGraphics)
            {
                this.pointsRelativeGraphics.LocalCoordinateSystem.IsDrawingFinished = false;
                this.pointsRelativeGraphics.Points.IsDrawingFinished = false;
            }
        }

        /// <summary>
        /// Gets a graphic manipulator for the inner LocalCoordinateSystem.
        /// </summary>
        protected GraphicManipulator LocalCoordinateSystemManipulator
        {
            get
            {
                // Created on first use and then reused, so every mouse event of the
                // coordinate-system phase reaches the same inner manipulator instance.
                if (this.localCoordinateSystemManipulator == null)
                {
                    this.localCoordinateSystemManipulator = new CaliperGraphicsManipulator(this.pointsRelativeGraphics.LocalCoordinateSystem);
                }

                return this.localCoordinateSystemManipulator;
            }
        }

        /// <summary>
        /// Gets a graphic manipulator for the inner Points.
        /// </summary>
        protected GraphicManipulator PointsManipulator
        {
            get
            {
                // Created on first use and then reused, so every mouse event of the points phase
                // reaches the same inner manipulator instance.
                if (this.pointsManipulator == null)
                {
                    this.pointsManipulator = new EventsGraphicsManipulator(this.pointsRelativeGraphics.Points);
                }

                return this.pointsManipulator;
            }
        }

        /// <summary>
        /// Moves an handle given the drag start point distance.
        /// </summary>
        /// <param name="handle">The handle to move.</param>
        /// <param name="dragStartPoint">The point where the drag start.</param>
        /// <param name="dx">The x-Distance.</param>
        /// <param name="dy">The y-Distance.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero delta is ignored, so SetModified and the change notifications fire only for
            // actual movement.
            if (this.pointsRelativeGraphics == null || handle == null || (dx == 0d && dy == 0d))
            {
                return;
            }

            // OwnerContext is cast straight to int: on the outer element 0 is the translate handle
            // and 1 the rotate handle, while on the Points element it is the index of the point to
            // move.
            int ownerContext = (int)handle.OwnerContext;

            if (handle.Owner == this.pointsRelativeGraphics && ownerContext == 0)
            {
                // Moving the whole element shifts both inner parts by the same delta and is
                // reported as a relocation, not a transformation.
                this.pointsRelativeGraphics.Transform(new TranslateTransform(dx, dy));
                this.NotifyElementPropertyChanged(this.pointsRelativeGraphics, GraphicEditFlags.ElementRelocated);
            }
            else if (handle.Owner == this.pointsRelativeGraphics && ownerContext == 1)
            {
                // The rotation step is the signed angle in degrees between the vectors joining the
                // centre to the previous and to the new pointer position; Vector.AngleBetween
                // returns it in the range -180 to 180, so dragging either way round the centre
                // turns the element accordingly.
                var point = new Point(this.pointsRelativeGraphics.CenterX, this.pointsRelativeGraphics.CenterY);
                var newDragStartPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                var prev = Point.Subtract(point, dragStartPoint);
                var cur = Point.Subtract(point, newDragStartPoint);
                var angle = Vector.AngleBetween(prev, cur);

                // The C# remainder keeps the sign of the dividend, so a negative sum stays
                // negative and is shifted into 0 to 360: rotation 5 with a step of -10 gives -5,
                // stored as 355; rotation 350 with a step of 20 gives 370 % 360 = 10.
                var newAngle = (this.pointsRelativeGraphics.Rotation + angle) % 360.0;
                if (newAngle < 0d)
                {
                    newAngle = 360.0 + newAngle;
                }

                this.pointsRelativeGraphics.Rotation = newAngle;

                this.NotifyElementPropertyChanged(this.pointsRelativeGraphics, GraphicEditFlags.ElementTransformed);
            }
            else
            {
                // Handles owned by the coordinate system's lines are reshaped by the inner caliper
                // manipulator, which receives the same start point and delta.
                if (handle.Owner == this.pointsRelativeGraphics.LocalCoordinateSystem.BaseLine1 || handle.Owner == this.pointsRelativeGraphics.LocalCoordinateSystem.NormalLine)
                {
                    this.LocalCoordinateSystemManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                }
                else if (handle.Owner == this.pointsRelativeGraphics.Points && ownerContext >= 0 && ownerContext < this.pointsRelativeGraphics.Points.Points.Count)
                {
                    // The point index comes from OwnerContext and is range-checked in the
                    // condition above, so a handle whose index no longer matches a point moves
                    // nothing but still raises the notification below.
                    this.pointsRelativeGraphics.Points.Points[ownerContext] = Point.Add(this.pointsRelativeGraphics.Points.Points[ownerContext], new Vector(dx, dy));
                }

                // Inner edits are reported on the outer element as a transformation, even when the
                // handle matched neither inner branch.
                this.NotifyElementPropertyChanged(this.pointsRelativeGraphics, GraphicEditFlags.ElementTransformed);
            }

            // Reached for every non-zero move on a non-null handle, including handles whose owner
            // matched no branch.
            this.pointsRelativeGraphics.SetModified();
        }

        /// <summary>
        /// In place of the base lookup, the outer element's moving handle is its own handle with
        /// OwnerContext 0, which MoveHandleCore treats as translation of the whole element; if the
        /// element exposes no such handle, null is returned instead of falling back to the base
        /// method.
        /// </summary>
        protected override Handle GetMovingHandle(GraphicElement element)
        {
            // Overrides so that always the roatating handle of the PointsRelativeGraphics is used. (the inner handles of caliper and points
            //     do independent moving but if we remove those options from the gui the inner graphics would not be changeable anymore.
            if (element != null && element == this.pointsRelativeGraphics)
            {
                HandleCollection pointsRelativeGraphicsHandles = element.GetHandles();
                if (pointsRelativeGraphicsHandles != null)
                {
                    foreach (Handle handle in pointsRelativeGraphicsHandles)
                    {
                        if (handle.Owner == element && (int)handle.OwnerContext == 0)
                        {
                            return handle;
                        }
                    }
                }

                return null;
            }

            // Other elements use the base method.
            return base.GetMovingHandle(element);
        }

        /// <summary>
        /// Method called on mouse down.
        /// </summary>
        /// <param name="point">The position of the pointer.</param>
        /// <param name="e">The corresponding MouseEventArgs.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            if (this.pointsRelativeGraphics == null)
            {
                return;
            }

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    if (!this.pointsRelativeGraphics.LocalCoordinateSystem.IsDrawingFinished)
                    {
                        this.LocalCoordinateSystemManipulator.OnMouseDown(point, e);
                    }
                    else if (!this.pointsRelativeGraphics.Points.IsDrawingFinished)
                    {
                        this.PointsManipulator.OnMouseDown(point, e);
                    }

                    break;
                case GraphicOperationMode.EditGraphics:
                    // Only edit mode picks a drag handle, by hit-testing the pointer against all
                    // handles of the element; a miss leaves it null, so later moves change
                    // nothing.
                    this.CurrentDragHandle = GraphicElement.HitTest(this.Element.GetHandles(), point);
                    this.GeometryChanged = false;
                    break;
            }

            // Draw mode leaves CurrentDragHandle as it was, so the start point is recorded only
            // while some handle is held.
            if (this.CurrentDragHandle != null)
            {
                this.CurrentDragStartPoint = point;
            }
        }

        /// <summary>
        /// Method called on mouse move.
        /// </summary>
        /// <param name="point">The position of the pointer.</param>
        /// <param name="e">The corresponding MouseEventArgs.</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The delta is measured from the previous move, not from the mouse down, because
            // CurrentDragStartPoint is advanced at the end of every call.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;

            // GetHandleMoveStep may adjust the delta in place; when it returns false the call ends
            // before CurrentDragStartPoint is advanced, so the skipped movement is added to the
            // next delta.
            if (!this.GetHandleMoveStep(ref dx, ref dy))
            {
                return;
            }

            // The pointer is replaced by the start point plus the adjusted delta, so the inner
            // manipulators in draw mode see the stepped position rather than the raw one.
            point.X = this.CurrentDragStartPoint.X + dx;
            point.Y = this.CurrentDragStartPoint.Y + dy;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    if (!this.pointsRelativeGraphics.LocalCoordinateSystem.IsDrawingFinished)
                    {
                        this.LocalCoordinateSystemManipulator.OnMouseMove(point, e);
                    }
                    else if (!this.pointsRelativeGraphics.Points.IsDrawingFinished)
                    {
                        this.PointsManipulator.OnMouseMove(point, e);
                    }

                    break;
                case GraphicOperationMode.EditGraphics:
                    if (this.CurrentDragHandle != null)
                    {
                        this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                        // GeometryChanged is set only for a non-zero delta, although MoveHandle is
                        // called either way.
                        if (!(dx == 0d && dy == 0d))
                        {
                            this.GeometryChanged = true;
                        }
                    }

                    break;
            }

            // Storing the stepped point keeps the next delta relative to where the geometry
            // actually went.
            this.CurrentDragStartPoint = point;
        }

        /// <summary>
        /// Method called on mouse up.
        /// </summary>
        /// <param name="point">The position of the pointer.</param>
        /// <param name="e">The corresponding MouseEventArgs.</param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            switch (this.OperationMode)
            {
                case GraphicOperationMode.EditGraphics:
                    // Ending an edit drag resets the cursor and, if a handle was held, marks the
                    // geometry as changed; the return below keeps the draw-mode completion check
                    // from running in edit mode.
                    if (this.Container != null)
                    {
                        this.Container.Cursor = null;
                    }

                    if (this.CurrentDragHandle != null)
                    {
                        this.GeometryChanged = true;
                    }

                    return;
                case GraphicOperationMode.DrawGraphics:
                    // The mouse up goes to whichever inner part is still unfinished; a mouse up
                    // that completes the coordinate system does not also reach the points
                    // manipulator, which starts with the next mouse down.
                    if (!this.pointsRelativeGraphics.LocalCoordinateSystem.IsDrawingFinished)
                    {
                        this.LocalCoordinateSystemManipulator.OnMouseUp(point, e);
                    }
                    else if (!this.pointsRelativeGraphics.Points.IsDrawingFinished)
                    {
                        this.PointsManipulator.OnMouseUp(point, e);
                    }

                    // Checked after forwarding, so the mouse up that completes the points also
                    // ends drawing of the whole element.
                    if (this.pointsRelativeGraphics.Points.IsDrawingFinished)
                    {
                        this.EndDrawing(e);
                    }

                    break;
            }
        }

        /// <summary>
        /// Ends the drawing.
        /// </summary>
        /// <param name="e">Mouse event arguments.</param>
        private void EndDrawing(MouseEventArgs e)
        {
            if (this.pointsRelativeGraphics == null)
            {
                return;
            }

            // Switching to edit mode makes later mouse events hit-test handles instead of feeding
            // the inner manipulators; capture is released and the event marked handled so the
            // finishing click is not processed further.
            this.OperationMode = GraphicOperationMode.EditGraphics;
            this.CurrentDragHandle = null;
            Mouse.Capture(null);
            e.Handled = true;
            if (this.Container != null)
            {
                this.Container.Cursor = null;
            }

            // Observers are notified with both Drawing and DrawingFinished before the finished
            // state is set.
            this.NotifyElementPropertyChanged(this.pointsRelativeGraphics, GraphicEditFlags.Drawing | GraphicEditFlags.DrawingFinished);
            this.SetDrawingFinished(true);
        }
    }
}
