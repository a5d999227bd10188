/*
 * Edits a two-point line shape with the mouse. While drawing, each move sets the second end point,
 * and drawing ends after a second mouse-up, after a drag of more than 3 units, or after a
 * near-zero click that copies a reference line. In edit mode the drag handle's context picks what
 * moves: 0 moves the whole line, 1 or 2 moves one end, and 3 or 4 swings one end around the other
 * at a fixed length. Held keys change the geometry: Alt keeps movement on the line, Shift snaps to
 * 15-degree steps, and while drawing Space moves the whole line and Ctrl keeps the earlier
 * direction. OnMouseDownCore records the start points that later moves measure against.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Class encapsulates manipulation functions for Line Graphics.
    /// </summary>
    [GraphicManipulator("LineGraphicsManipulator", "|ArrowGraphics|ClosedArrowGraphics|DistanceGraphics|LineGraphics|OpenArrowGraphics|")]
    public class LineGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Null when the element is not a LineGraphics; GetNextDrawingHandleCore, MoveHandleCore
        /// and DrawGraphicElement then return without change.
        /// </summary>
        private LineGraphics lineGraphics;
        // if user use space key to move line, we can use the init point to redraw the line
        private Point initDragStartPoint;
        private bool moveShiftKeyEnabled = true;
        /// <summary>
        /// Drawing-state flags. firstPointSet turns true on the first mouse-up while drawing.
        /// secondPointSet turns true on a later mouse-up, after a pressed drag of more than 3
        /// units, or when a reference line is copied; once it is true, OnMouseUpCore ends drawing.
        /// </summary>
        private bool firstPointSet;
        private bool secondPointSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineGraphicsManipulator"/> class.
        /// </summary>
        /// <param name="graphicElement">Graphic element to be manipulated.</param>
        public LineGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // The as-cast leaves null for other element types instead of throwing, so the
            // manipulator can still be built for any element.
            this.lineGraphics = this.Element as LineGraphics;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to move shift key enabled.
        /// </summary>
        public bool MoveShiftKeyEnabled
        {
            set { this.moveShiftKeyEnabled = value; }
        }

        /// <summary>
        /// Get the next handle for drawing step.
        /// </summary>
        /// <returns>Returns the handle.</returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            if (null == this.lineGraphics)
            {
                return null;
            }

            // Any handle works, for LineGraphics only move mode (mouse drag) is implemented.
            Handle handle = new Handle(this.lineGraphics, 2, null, Cursors.SizeAll);
            return handle;
        }

        /// <summary>
        /// Move the specified handle to target position.
        /// </summary>
        /// <param name="handle">Handle to move.</param>
        /// <param name="dragStartPoint">The start point to move from.</param>
        /// <param name="dx">X offset.</param>
        /// <param name="dy">Y offset.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (null == this.lineGraphics || null == handle)
            {
                return;
            }

            // shiftKeyDown is true while either Alt key is held. spaceKeyDown is true while either
            // Shift key is held, but only for handles with no OwnerParent. The Alt branch is
            // tested first, so with both held the move along the line wins.
            bool shiftKeyDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            bool spaceKeyDown = handle.OwnerParent != null ? false : Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            // OwnerContext selects the edit: 0 moves the line, 1 and 2 move one end point, 3 and 4
            // swing one end around the other. Any other value leaves the line unchanged.
            switch ((int)handle.OwnerContext)
            {
                case 0: // The whole line is being moved.
                    // All four coordinates get the same offset, so length and direction stay the
                    // same, and the notification carries LimitMovementToContainerBounds rather
                    // than Resize.
                    this.lineGraphics.X1 += dx;
                    this.lineGraphics.X2 += dx;
                    this.lineGraphics.Y1 += dy;
                    this.lineGraphics.Y2 += dy;
                    this.NotifyElementPropertyChanged(this.lineGraphics, GraphicEditFlags.LimitMovementToContainerBounds);
                    break;
                case 1: // First point is being moved.
                    if (shiftKeyDown)
                    {
                        // shiftKeyDown down, move point on this line
                        Vector vec2 = new Vector(this.lineGraphics.X1 - this.lineGraphics.X2, this.lineGraphics.Y1 - this.lineGraphics.Y2);
                        Vector vecDrag = new Vector(dx, dy);
                        // A zero-length line has no direction to project onto, and the division
                        // below would be by zero, so the Alt move does nothing then.
                        if (vec2.Length > 0)
                        {
                            // dLength is the drag's dot product with the line direction divided by
                            // the squared length, so vec3 is the drag projected onto the line.
                            // Adding it to point 1 and subtracting it from point 2 stretches or
                            // shrinks both ends equally and keeps the midpoint. Example: P1 (0,0),
                            // P2 (10,0), drag (-2,3) gives vec2 (-10,0), dLength 20/100 = 0.2 and
                            // vec3 (-2,0), so P1 becomes (-2,0) and P2 becomes (12,0).
                            double dLength = Vector.Multiply(vecDrag, vec2) / (vec2.Length * vec2.Length);
                            Vector vec3 = new Vector(dLength * vec2.X, dLength * vec2.Y);

                            this.lineGraphics.X1 += vec3.X;
                            this.lineGraphics.Y1 += vec3.Y;
                            this.lineGraphics.X2 -= vec3.X;
                            this.lineGraphics.Y2 -= vec3.Y;
                        }
                    }
                    else if (spaceKeyDown)
                    {
                        // space key works via the grid (x-axis)
                        Vector vec90 = new Vector(1, 0);
                        // vec1 runs from the fixed second point to the pointer position (drag
                        // start plus offset), so its length becomes the new line length.
                        Vector vec1 = new Vector(dragStartPoint.X + dx - this.lineGraphics.X2, dragStartPoint.Y + dy - this.lineGraphics.Y2);
                        // AngleBetween(vec1, (1,0)) gives vec1's angle in degrees, counted upward
                        // on screen because screen y grows downward, in the range -180 to 180.
                        double dAngle = Vector.AngleBetween(vec1, vec90);

                        double gridSpace = 15d;
                        int multipeTime = 1;
                        // Rounds the angle to the nearest multiple of 15 degrees, away from zero
                        // when the remainder exceeds 7.5. For example, 53 gives 4 (60 degrees), 50
                        // gives 3 (45 degrees), -53 gives -4 and -50 gives -3, because the int
                        // cast truncates toward zero.
                        if (Math.Abs(dAngle) % gridSpace > (gridSpace / 2d))
                        {
                            multipeTime = Math.Sign(dAngle) * ((int)(Math.Abs(dAngle) / 15) + 1);
                        }
                        else
                        {
                            multipeTime = (int)(dAngle / 15);
                        }

                        // Math.PI / 12 is 15 degrees in radians. The y term is subtracted because
                        // the angle was measured with y pointing up, so point 1 lands at the
                        // pointer's distance from point 2 along the snapped direction.
                        this.lineGraphics.X1 = this.lineGraphics.X2 + (vec1.Length) * Math.Cos((Math.PI / 12) * multipeTime);
                        this.lineGraphics.Y1 = this.lineGraphics.Y2 - (vec1.Length) * Math.Sin((Math.PI / 12) * multipeTime);
                    }
                    else
                    {
                        this.lineGraphics.X1 = this.lineGraphics.X1 + dx;
                        this.lineGraphics.Y1 = this.lineGraphics.Y1 + dy;
                    }

                    // Every end-point edit is reported with Resize, whichever key branch ran.
                    this.NotifyElementPropertyChanged(this.lineGraphics, GraphicEditFlags.Resize);
                    break;

                // Mirrors case 1 with the points swapped: vec2 points from point 1 to point 2, and
                // the Shift snap pivots around point 1.
                case 2: // Second point is being moved.
                    if (shiftKeyDown)
                    {
                        // shiftKeyDown down, move point on this line
                        Vector vec2 = new Vector(this.lineGraphics.X2 - this.lineGraphics.X1, this.lineGraphics.Y2 - this.lineGraphics.Y1);
                        Vector vecDrag = new Vector(dx, dy);
                        if (vec2.Length > 0)
                        {
                            double dLength = Vector.Multiply(vecDrag, vec2) / (vec2.Length * vec2.Length);
                            Vector vec3 = new Vector(dLength * vec2.X, dLength * vec2.Y);

                            this.lineGraphics.X1 -= vec3.X;
                            this.lineGraphics.Y1 -= vec3.Y;
                            this.lineGraphics.X2 += vec3.X;
                            this.lineGraphics.Y2 += vec3.Y;
                        }
                    }
                    else if (spaceKeyDown)
                    {
                        // space key works via the grid (x-axis)
                        Vector vec90 = new Vector(1, 0);
                        Vector vec1 = new Vector(dragStartPoint.X + dx - this.lineGraphics.X1, dragStartPoint.Y + dy - this.lineGraphics.Y1);
                        double dAngle = Vector.AngleBetween(vec1, vec90);

                        double gridSpace = 15d;
                        int multipeTime = 1;
                        if (Math.Abs(dAngle) % gridSpace > (gridSpace / 2d))
                        {
                            multipeTime = Math.Sign(dAngle) * ((int)(Math.Abs(dAngle) / 15) + 1);
                        }
                        else
                        {
                            multipeTime = (int)(dAngle / 15);
                        }

                        this.lineGraphics.X2 = this.lineGraphics.X1 + (vec1.Length) * Math.Cos((Math.PI / 12) * multipeTime);
                        this.lineGraphics.Y2 = this.lineGraphics.Y1 - (vec1.Length) * Math.Sin((Math.PI / 12) * multipeTime);
                    }
                    else
                    {
                        this.lineGraphics.X2 = this.lineGraphics.X2 + dx;
                        this.lineGraphics.Y2 = this.lineGraphics.Y2 + dy;
                    }

                    this.NotifyElementPropertyChanged(this.lineGraphics, GraphicEditFlags.Resize);
                    break;
                // Swings point 1 around point 2 toward dragStartPoint while keeping the current
                // length; dx and dy are not used. This angle is measured with y pointing down, so
                // the sine is added. Example: P2 (0,0), P1 (5,0) and dragStartPoint (0,10) give 90
                // degrees, so P1 becomes (0,5).
                case 3: // Start point of angle is moved
                    {
                        Vector vec90 = new Vector(1, 0);
                        Vector vec1 = new Vector(dragStartPoint.X - this.lineGraphics.X2, dragStartPoint.Y - this.lineGraphics.Y2);
                        Vector vec0 = new Vector(this.lineGraphics.X1 - this.lineGraphics.X2, this.lineGraphics.Y1 - this.lineGraphics.Y2);
                        Vector vec3 = new Vector(vec0.Length, 0);
                        double fAngle = (Vector.AngleBetween(vec90, vec1) * Math.PI) / 180;

                        this.lineGraphics.X1 = this.lineGraphics.X2 + (vec3.Length) * Math.Cos(fAngle);
                        this.lineGraphics.Y1 = this.lineGraphics.Y2 + (vec3.Length) * Math.Sin(fAngle);
                        this.NotifyElementPropertyChanged(this.lineGraphics, GraphicEditFlags.Resize);
                        break;
                    }

                // Same as case 3, with point 2 swung around point 1 toward dragStartPoint.
                case 4: // End point of angle is moved
                    {
                        Vector vec90 = new Vector(1, 0);
                        Vector vec1 = new Vector(dragStartPoint.X - this.lineGraphics.X1, dragStartPoint.Y - this.lineGraphics.Y1);
                        Vector vec0 = new Vector(this.lineGraphics.X2 - this.lineGraphics.X1, this.lineGraphics.Y2 - this.lineGraphics.Y1);
                        Vector vec3 = new Vector(vec0.Length, 0);
                        double fAngle = (Vector.AngleBetween(vec90, vec1) * Math.PI) / 180;

                        this.lineGraphics.X2 = this.lineGraphics.X1 + (vec3.Length) * Math.Cos(fAngle);
                        this.lineGraphics.Y2 = this.lineGraphics.Y1 + (vec3.Length) * Math.Sin(fAngle);
                        this.NotifyElementPropertyChanged(this.lineGraphics, GraphicEditFlags.Resize);
                        break;
                    }
            }
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only a left-button press starts drawing or editing.
            if (this.Element == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // In draw mode determine which handle has been hit
                    this.CurrentDragHandle = this.GetNextDrawingHandle();
                    break;
                case GraphicOperationMode.EditGraphics:
                    // Clearing GeometryChanged here lets OnMouseMoveCore set it again only if this
                    // drag actually moves something.
                    this.GeometryChanged = false;
                    break;
            }

            // In edit mode CurrentDragHandle is whatever was set before this call, and with no
            // handle no start point is recorded. Both points start equal; CurrentDragStartPoint
            // then advances with each move, while initDragStartPoint stays as the drawing anchor.
            if (null != this.CurrentDragHandle)
            {
                this.CurrentDragStartPoint = point;
                this.initDragStartPoint = point;
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // Offsets are taken from the previous move's position, not the mouse-down point, so
            // each call applies only the latest step.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // DrawGraphicElement reads CurrentDragStartPoint before it is advanced at the
                    // end of this method, which its Space move relies on to translate by just this
                    // step.
                    this.DrawGraphicElement(point);

                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // A pressed drag that ends more than 3 units from point 1, measured as
                        // |dx| + |dy|, counts as the second point, so a single press-drag-release
                        // finishes the line. For example, 2 right and 2 down gives 4.
                        double length = Math.Abs(this.lineGraphics.X1 - point.X) + Math.Abs(this.lineGraphics.Y1 - point.Y);
                        if (length > 3.0d)
                        {
                            this.secondPointSet = true;
                        }
                    }

                    break;
                case GraphicOperationMode.EditGraphics:
                    if (null != this.CurrentDragHandle)
                    {
                        // Only whole-line moves go through GetHandleMoveStep; end-point drags use
                        // the raw offset.
                        if ((int)this.CurrentDragHandle.OwnerContext == 0)
                        {
                            this.GetHandleMoveStep(ref dx, ref dy);
                        }

                        this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    }

                    break;
            }

            // dx and dy are passed by reference above, so the start point advances by the same
            // values that were passed to MoveHandle.
            this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);
            // Any nonzero offset marks the geometry as changed, in drawing mode as well as in edit
            // mode.
            if (dx != 0 || dy != 0)
            {
                this.GeometryChanged = true;
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    {
                        // There must be two consecutive OnMouseUp events to enable drawing of a line graphics
                        if (this.firstPointSet)
                        {
                            // The first mouse-up only sets firstPointSet; any later one also sets
                            // secondPointSet, which ends drawing below.
                            this.secondPointSet = true;
                        }

                        this.firstPointSet = true;
                        if (null != this.lineGraphics)
                        {
                            // This length is the Manhattan distance |X1-X2| + |Y1-Y2|, not the
                            // straight-line length; below 2 the click counts as a point rather
                            // than a line.
                            double length = Math.Abs(this.lineGraphics.X1 - this.lineGraphics.X2) + Math.Abs(this.lineGraphics.Y1 - this.lineGraphics.Y2);

                            // if user mouse down and up at the same point and no line before this one, this line will be very short,
                            // this will be a new reference line
                            // if there is a reference line, copy the reference line properties directly to this line
                            // and move this line to the position where the user mouse down
                            if (length < 2.0d && null != this.ReferenceElement)
                            {
                                this.lineGraphics.CopyAllPropertiesFrom(this.ReferenceElement);
                                // The translation is computed after the copy, so it brings the
                                // copied point 1 onto the click position and shifts point 2 by the
                                // same amount.
                                TranslateTransform translateTransform = new TranslateTransform(point.X - this.lineGraphics.X1, point.Y - this.lineGraphics.Y1);
                                this.lineGraphics.Transform(translateTransform);
                                this.secondPointSet = true;
                            }
                        }

                        // Switching to Edit and clearing the handle ends drawing. The notification
                        // carries both the bounds and resize flags before SetDrawingFinished
                        // reports completion.
                        if (this.secondPointSet)
                        {
                            // End drawing
                            this.OperationMode = GraphicOperationMode.EditGraphics;
                            this.CurrentDragHandle = null;
                            this.NotifyElementPropertyChanged(this.lineGraphics, GraphicEditFlags.LimitMovementToContainerBounds | GraphicEditFlags.Resize);
                            this.SetDrawingFinished(true);
                        }

                        break;
                    }

                case GraphicOperationMode.EditGraphics:
                    break;
            }
        }

        private void DrawGraphicElement(Point currentPoint)
        {
            // Acts only while drawing; in edit mode the line changes through MoveHandleCore
            // instead.
            if (null == this.lineGraphics || this.OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }

            // Keys mean the same as in MoveHandleCore: shiftKeyDown is Alt, spaceKeyDown is Shift,
            // plus Ctrl. These branches are not exclusive and run in the order Shift, Alt, Ctrl,
            // each working on the result of the one before.
            bool shiftKeyDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
            bool spaceKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool controlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

            // if space pressed, move the entire line
            if (Keyboard.IsKeyDown(Key.Space))
            {
                // The offset is measured from CurrentDragStartPoint, which OnMouseMoveCore
                // advances after each call, so the line is translated by just this mouse step.
                double dx = currentPoint.X - this.CurrentDragStartPoint.X;
                double dy = currentPoint.Y - this.CurrentDragStartPoint.Y;
                TranslateTransform translateTransform = new TranslateTransform(dx, dy);
                this.lineGraphics.Transform(translateTransform);

                // The anchor moves with the line, so snapping and mirroring after Space is
                // released pivot on the moved position. Returning here skips all other key
                // handling.
                this.initDragStartPoint = new Point(this.initDragStartPoint.X + dx, this.initDragStartPoint.Y + dy);
                return;
            }

            // p1 keeps the second point from the previous move; the Ctrl branch uses it as the
            // line's earlier direction.
            Point p1 = new Point(this.lineGraphics.X2, this.lineGraphics.Y2);
            // With no modifiers the second point simply follows the pointer, and point 1 stays
            // where it was.
            this.lineGraphics.X2 = currentPoint.X;
            this.lineGraphics.Y2 = currentPoint.Y;

            if (spaceKeyDown)
            {
                // space key works via the grid (x-axis)
                Vector vec90 = new Vector(1, 0);
                // Snaps around the mouse-down anchor rather than point 1, with the same 15-degree
                // rounding as MoveHandleCore. For example, a drag at 53 degrees is set to 60
                // degrees at the same distance.
                Vector vec1 = new Vector(currentPoint.X - this.initDragStartPoint.X, currentPoint.Y - this.initDragStartPoint.Y);
                double dAngle = Vector.AngleBetween(vec1, vec90);

                double gridSpace = 15d;
                int multipeTime = 1;
                if (Math.Abs(dAngle) % gridSpace > (gridSpace / 2d))
                {
                    multipeTime = Math.Sign(dAngle) * ((int)(Math.Abs(dAngle) / 15) + 1);
                }
                else
                {
                    multipeTime = (int)(dAngle / 15);
                }

                this.lineGraphics.X2 = this.initDragStartPoint.X + (vec1.Length) * Math.Cos((Math.PI / 12) * multipeTime);
                this.lineGraphics.Y2 = this.initDragStartPoint.Y - (vec1.Length) * Math.Sin((Math.PI / 12) * multipeTime);
            }

            if (shiftKeyDown)
            {
                // shiftKeyDown down, locked on the seconde point
                Vector vec90 = new Vector(1, 0);
                // Point 1 is placed at X2 + 2 * vec1, which is the second point mirrored through
                // the anchor, so the anchor stays the midpoint. Example: anchor (10,10) and point
                // 2 (14,13) give vec1 (-4,-3) and point 1 (6,7).
                Vector vec1 = new Vector(this.initDragStartPoint.X - this.lineGraphics.X2, this.initDragStartPoint.Y - this.lineGraphics.Y2);
                double dAngle = Vector.AngleBetween(vec1, vec90);

                this.lineGraphics.X1 = this.lineGraphics.X2 + (vec1.Length) * 2 * Math.Cos((dAngle * Math.PI) / 180);
                this.lineGraphics.Y1 = this.lineGraphics.Y2 - (vec1.Length) * 2 * Math.Sin((dAngle * Math.PI) / 180);
            }

            // control key pressed move point on this line
            if (controlKeyDown)
            {
                // Projects the pointer, measured from point 1, onto the direction from point 1 to
                // the previous second point, so point 2 slides along that line. Because this runs
                // last, it overrides a Shift snap. Example: point 1 (0,0), previous point 2 (10,0)
                // and pointer (7,4) give dLength 70/100 = 0.7, so point 2 becomes (7,0).
                Vector vec2 = new Vector(p1.X - this.lineGraphics.X1, p1.Y - this.lineGraphics.Y1);
                Vector vecDrag = new Vector(currentPoint.X - this.lineGraphics.X1, currentPoint.Y - this.lineGraphics.Y1);
                // Skipped when point 1 and the previous point 2 coincide, where there is no
                // direction and the division would be by zero.
                if (vec2.Length > 0)
                {
                    double dLength = Vector.Multiply(vecDrag, vec2) / (vec2.Length * vec2.Length);
                    Vector vec3 = new Vector(dLength * vec2.X, dLength * vec2.Y);

                    this.lineGraphics.X2 = this.lineGraphics.X1 + vec3.X;
                    this.lineGraphics.Y2 = this.lineGraphics.Y1 + vec3.Y;
                }
            }
        }
    }
}
