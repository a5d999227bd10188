/*
 * Drives the mouse interaction for a four-line tilted rectangle. While drawing, the first drag
 * lays one side, mouse moves after that release pull the parallel opposite side, and the next
 * release fixes the rotation. While editing, handle drags move, rotate or resize the shape.
 * OnMouseDownCore, OnMouseMoveCore and OnMouseUpCore route through MoveHandleCore or
 * DrawGraphicElement, which rewrite the endpoints of the element's ReferenceLines so that each
 * line ends where the next one begins. Alt, Shift and Space are polled on every step, and
 * heightWidthRatio is captured on mouse down, before a drag, so that Shift resizing keeps the side
 * ratio.
 */
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Registered for three graphic type names in the attribute string. The constructor keeps a
    /// typed reference only when the element really is a TiltBoundsGraphics, and most core methods
    /// return early when it is not.
    /// </summary>
    [GraphicManipulator("TiltBoundsGraphicsManipulator", "|RectangleProfileGraphics|TiltBoundsGraphics|TiltRectangleGraphics|")]
    public class TiltBoundsGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// Press point of the baseline drag. It stays fixed as the anchor for Shift angle snapping
        /// and Alt centring, except that a Space-drag shifts it along with the shape.
        /// </summary>
        private Point initDragStartPoint;
        /// <summary>
        /// False while the first side, ReferenceLines[0], is being dragged out. It is set on the
        /// first release that has moved more than 2 units; after that, mouse moves shape the
        /// opposite side instead.
        /// </summary>
        private bool baselineDrawn;
        private TiltBoundsGraphics tiltBoundsGraphics = null;
        /// <summary>
        /// Length of the grabbed side divided by the length of the next side, captured on mouse
        /// down by GetHeightWidthRatio. Shift resizes scale by it, so the proportions seen at grab
        /// time hold through the drag.
        /// </summary>
        private double heightWidthRatio = 1;

        public TiltBoundsGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // Stays null for elements of another type.
            tiltBoundsGraphics = Element as TiltBoundsGraphics;
        }

        protected override Handle GetNextDrawingHandleCore()
        {
            if (tiltBoundsGraphics == null)
            {
                return null;
            }

            // Drawing handles come from the reference lines themselves: the first line's
            // manipulator before the baseline is drawn, the second line's afterwards. With no
            // lines there is nothing to drag.
            if (tiltBoundsGraphics.ReferenceLines.Count > 0)
            {
                if (!baselineDrawn)
                {
                    return new LineGraphicsManipulator(tiltBoundsGraphics.ReferenceLines[0]).GetNextDrawingHandle();
                }
                else
                {
                    return new LineGraphicsManipulator(tiltBoundsGraphics.ReferenceLines[1]).GetNextDrawingHandle();
                }
            }

            return null;
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero delta returns early, so a stationary mouse move neither rewrites geometry nor
            // marks the element modified.
            if (tiltBoundsGraphics == null || handle == null ||
                (dx ==0 && dy ==0))
            {
                return;
            }

            // OwnerContext identifies which handle of its owner is dragged. The branches below
            // treat 0 on the element as moving it and 5 as rotating it; on a line, 0 is a side and
            // 1 or 2 are corners.
            var hID = (int)handle.OwnerContext;

            // Finds which reference line owns the handle; -1 means the handle belongs to the
            // element itself.
            int lineID = -1;
            for (int i = 0; i < tiltBoundsGraphics.ReferenceLines.Count; i++)
            {
                if (handle.Owner == tiltBoundsGraphics.ReferenceLines[i])
                {
                    lineID = i;
                    break;
                }
            }

            if (lineID < 0)
            {
                if(hID == 0) // while drawing reference lines or moving the whole element
                {
                    // Moving the whole element offsets both ends of every reference line by the
                    // same delta.
                    foreach (var line in tiltBoundsGraphics.ReferenceLines)
                    {
                        if (line != null)
                        {
                            line.X1 += dx;
                            line.Y1 += dy;
                            line.X2 += dx;
                            line.Y2 += dy;
                        }
                    }
                    NotifyElementPropertyChanged(tiltBoundsGraphics, GraphicEditFlags.Position);
                }

                if(hID == 5) // rotation
                {
                    // The rotation step is the signed angle swept around the element centre
                    // between the previous and the current pointer positions.
                    Point center = new Point(tiltBoundsGraphics.CenterX, tiltBoundsGraphics.CenterY);
                    Point newPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                    Vector v0 = Point.Subtract(center, dragStartPoint);
                    Vector v1 = Point.Subtract(center, newPoint);
                    double angle = Vector.AngleBetween(v0, v1);
                    // Wrapped into [0, 360): 350 plus 20 gives 370 % 360 = 10, and 10 minus 30
                    // gives -20, which the check below turns into 340.
                    double newRotation = (tiltBoundsGraphics.Rotation + angle) % 360;
                    if (newRotation < 0)
                    {
                        newRotation = 360 + newRotation;
                    }
                    tiltBoundsGraphics.Rotation = newRotation;
                    NotifyElementPropertyChanged(tiltBoundsGraphics, GraphicEditFlags.Size);
                }
            }
            else
            {
                // Lines are renamed relative to the grabbed one. line0 is the dragged side, line2
                // is the side across from it, and line1 and line3 are the joining sides. The % 4
                // assumes exactly four reference lines.
                LineGraphics line0 = tiltBoundsGraphics.ReferenceLines[lineID];
                LineGraphics line1 = tiltBoundsGraphics.ReferenceLines[(lineID + 1) % 4];
                LineGraphics line2 = tiltBoundsGraphics.ReferenceLines[(lineID + 2) % 4];
                LineGraphics line3 = tiltBoundsGraphics.ReferenceLines[(lineID + 3) % 4];

                Vector v0 = new Vector(line0.X1 - line2.X2, line0.Y1 - line2.Y2);
                double height = v0.Length;

                // line0's start and line1's end are diagonally opposite corners, so their midpoint
                // is the centre before the drag; Alt handling restores it afterwards.
                Point oldCenter = new Point((line0.X1 + line1.X2) / 2, (line0.Y1 + line1.Y2) / 2);

                bool keepHeightWidthRatio = (Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt));

                // Without Alt, the grabbed line's own manipulator moves the handle first. The
                // drag start point then advances by the delta so that the resize helpers below
                // receive the new pointer position.
                if (!keepHeightWidthRatio)
                {
                    LineGraphicsManipulator lineManipulator0 = new LineGraphicsManipulator(line0);
                    lineManipulator0.MoveHandle(handle, dragStartPoint, dx, dy);
                }
                dragStartPoint.X += dx;
                dragStartPoint.Y += dy;

                switch (hID)
                {
                    case 0: // rescale
                        {
                            MoveSideHandleWidthKeyDown(dragStartPoint, oldCenter, line0, line1, line2, line3);
                            NotifyElementPropertyChanged(tiltBoundsGraphics, GraphicEditFlags.Size);
                            break;
                        }
                    case 1:
                        {
                            // A handle with context 1 is treated as the far corner of the previous
                            // line, so the lines are rotated back by one before the corner resize.
                            // GetHeightWidthRatio applies the same shift, so the ratio matches
                            // these lines.
                            lineID = (lineID + 3) % 4;
                            line0 = tiltBoundsGraphics.ReferenceLines[lineID];
                            line1 = tiltBoundsGraphics.ReferenceLines[(lineID + 1) % 4];
                            line2 = tiltBoundsGraphics.ReferenceLines[(lineID + 2) % 4];
                            line3 = tiltBoundsGraphics.ReferenceLines[(lineID + 3) % 4];
                            MoveCornerHandleWidthKeyDown(dragStartPoint, oldCenter, line0, line1, line2, line3);
                            NotifyElementPropertyChanged(tiltBoundsGraphics, GraphicEditFlags.Size);
                            break;
                        }
                    case 2:
                        {
                            MoveCornerHandleWidthKeyDown(dragStartPoint, oldCenter, line0, line1, line2, line3);
                            NotifyElementPropertyChanged(tiltBoundsGraphics, GraphicEditFlags.Size);
                            break;
                        }
                }
            }

            Element.SetModified();
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only left-button presses start a drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    {
                        // Only the baseline drag starts from a press. The second stage is driven
                        // by mouse moves after the first release, with no new handle.
                        if (!baselineDrawn)
                        {
                            CurrentDragHandle = GetNextDrawingHandle();
                            if (CurrentDragHandle != null)
                            {
                                // Kept apart from CurrentDragStartPoint, which advances on every
                                // move, so later snapping and centring stay relative to the
                                // original press.
                                initDragStartPoint = point;
                            }
                        }
                    }
                    break;

                case GraphicOperationMode.Editing:
                    {
                        GeometryChanged = false;

                        // The ratio is taken from the handle already set for this press, before
                        // any move alters the lines.
                        GetHeightWidthRatio(CurrentDragHandle);
                    }
                    break;
            }

            if (CurrentDragHandle != null)
            {
                CurrentDragStartPoint = point;
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The delta is relative to the previous move, not to the press, because
            // CurrentDragStartPoint is advanced at the end of each call.
            var dx = point.X - CurrentDragStartPoint.X;
            var dy = point.Y - CurrentDragStartPoint.Y;

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    {
                        DrawGraphicElement(point);
                    }
                    break;

                case GraphicOperationMode.Editing:
                    {
                        if (CurrentDragHandle != null)
                        {
                            // Only drags of the whole element pass through GetHandleMoveStep,
                            // which may change dx and dy before they are applied.
                            if (CurrentDragHandle.Owner == Element && ((int)CurrentDragHandle.OwnerContext) == 0)
                            {
                                GetHandleMoveStep(ref dx, ref dy);
                            }

                            MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                        }
                    }
                    break;
            }

            Element.SetModified();
            // Advanced by the delta actually applied, which after GetHandleMoveStep may differ
            // from the pointer's movement. The next delta then carries any part not yet applied.
            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);

            // GeometryChanged stays false after a click without motion, because it is reset on
            // mouse down.
            if (dx != 0 || dy != 0)
            {
                GeometryChanged = true;
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (tiltBoundsGraphics == null || this.OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }

            // Second release: after the second stage, line1 starts at line0's end, so a release
            // more than 2 units from there completes the shape. The distance is the sum of the x
            // and y differences.
            if (baselineDrawn)
            {
                // check the disance between line0 and current point
                // If it's far, finish the drawing of the tilted bounds graphics
                LineGraphics line = tiltBoundsGraphics.ReferenceLines[1];
                var distance = Math.Abs(line.X1 - point.X) + Math.Abs(line.Y1 - point.Y);
                if (distance > 2)
                {
                    // Turns the drawn tilt into a stored Rotation with axis-aligned lines before
                    // switching to editing.
                    ComputeOrientation();

                    OperationMode = GraphicOperationMode.Editing;
                    CurrentDragHandle = null;

                    NotifyElementPropertyChanged(this.tiltBoundsGraphics, GraphicEditFlags.New);
                    this.SetDrawingFinished(true);
                    return;
                }
            }

            // First release, or a second release too near line0's end. A drag of more than 2 units
            // fixes the baseline and moves the drag start to its far end for the second stage. A
            // near-click instead tries to stamp a copy of ReferenceElement.
            LineGraphics line0 = tiltBoundsGraphics.ReferenceLines[0];
            var distance2 = Math.Abs(line0.X1 - point.X) + Math.Abs(line0.Y1 - point.Y);
            if (distance2 > 2)
            {
                baselineDrawn = true;
                CurrentDragStartPoint = new Point(line0.X2, line0.Y2);
            }
            else
            {
                if (this.ReferenceElement != null)
                {
                    tiltBoundsGraphics.CopyAllPropertiesFrom(ReferenceElement);

                    var geo = GroupGraphicsHelper.GetTransformedGeometry(ReferenceElement);
                    if (geo != null)
                    {
                        Rect bounds = geo.Bounds;
                        // The copy is shifted so that the centre of the reference's transformed
                        // bounds lands on the click point; for bounds (0,0,100,50) clicked at
                        // (200,200) the shift is (150,175).
                        double dx = point.X - (bounds.Left + bounds.Width / 2);
                        double dy = point.Y - (bounds.Top + bounds.Height / 2);

                        System.Windows.Media.TranslateTransform transform = new System.Windows.Media.TranslateTransform(dx, dy);

                        tiltBoundsGraphics.Transform(transform);

                        // With no transformed geometry, the copy keeps its properties but drawing
                        // does not finish.
                        this.OperationMode = GraphicOperationMode.Editing;

                        SetDrawingFinished(true);
                        this.CurrentDragHandle = null;
                    }
                }
            }
        }

        private void DrawGraphicElement(Point currentPoint)
        {
            if (tiltBoundsGraphics == null || this.OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }

            var line0 = tiltBoundsGraphics.ReferenceLines[0];
            var line1 = tiltBoundsGraphics.ReferenceLines[1];
            var line2 = tiltBoundsGraphics.ReferenceLines[2];
            var line3 = tiltBoundsGraphics.ReferenceLines[3];

            // Modifier state is polled on every move, so pressing or releasing a key mid-drag
            // changes the result at once.
            bool lockRectangle = (Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt));
            bool lockAspectRatio = (Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift));
            bool keepAngularPerpendicularLine = Keyboard.IsKeyDown(Key.Space);

            Point fPoint = new Point();

            Point nPoint = new Point();

            if (!baselineDrawn)
            {
                // Space translates the line being drawn instead of stretching it, and shifts the
                // press anchor as well so that drawing continues from the moved position.
                if (keepAngularPerpendicularLine)
                {
                    var dragX = currentPoint.X - CurrentDragStartPoint.X;
                    var dragY = currentPoint.Y - CurrentDragStartPoint.Y;

                    line0.X1 += dragX;
                    line0.Y1 += dragY;
                    line0.X2 += dragX;
                    line0.Y2 += dragY;

                    initDragStartPoint.X += dragX;
                    initDragStartPoint.Y += dragY;
                }
                else
                {
                    line0.X2 = currentPoint.X;
                    line0.Y2 = currentPoint.Y;

                    if (lockAspectRatio)
                    {
                        Vector v0 = new Vector(1, 0);
                        Vector v1 = new Vector(currentPoint.X - initDragStartPoint.X, currentPoint.Y - initDragStartPoint.Y);

                        // Angle from the drag vector to the x axis, in degrees between -180 and
                        // 180.
                        var angle = Vector.AngleBetween(v1, v0);

                        // Rounds to the nearest multiple of 15 degrees. 37 leaves a remainder of
                        // 7, so it becomes 2 steps, or 30 degrees; 38 leaves 8, above 7.5, so it
                        // becomes 3 steps, or 45 degrees. The initial 1 is always overwritten.
                        int quadrant = 1;
                        if (Math.Abs(angle) % 15 > 7.5)
                        {
                            quadrant = Math.Sign(angle) * ((int)(Math.Abs(angle) / 15) + 1);
                        }
                        else
                        {
                            quadrant = (int)(angle / 15);
                        }

                        // The end is placed at the same distance from the press point along the
                        // snapped direction; y is subtracted because screen y grows downward.
                        line0.X2 = initDragStartPoint.X + v1.Length * Math.Cos(15 * Math.PI * quadrant / 180);
                        line0.Y2 = initDragStartPoint.Y - v1.Length * Math.Sin(15 * Math.PI * quadrant / 180);
                    }

                    // Alt mirrors the end through the press point so that the press becomes the
                    // baseline's midpoint: pressing at (10,0) and dragging to (0,0) puts the start
                    // at (20,0).
                    if (lockRectangle)
                    {
                        Vector v0 = new Vector(1, 0);
                        Vector v1 = new Vector(initDragStartPoint.X - line0.X2, initDragStartPoint.Y - line0.Y2);

                        var angle = Vector.AngleBetween(v1, v0);

                        line0.X1 = line0.X2 + v1.Length * 2 * Math.Cos(angle * Math.PI / 180);
                        line0.Y1 = line0.Y2 - v1.Length * 2 * Math.Sin(angle * Math.PI / 180);
                    }
                }

                // While the baseline is drawn, the other three lines collapse onto its start
                // point, so the shape shows as a single line.
                line1.X1 = line0.X1;
                line1.Y1 = line0.Y1;
                line1.X2 = line0.X1;
                line1.Y2 = line0.Y1;

                line2.X1 = line0.X1;
                line2.Y1 = line0.Y1;
                line2.X2 = line0.X1;
                line2.Y2 = line0.Y1;

                line3.X1 = line0.X1;
                line3.Y1 = line0.Y1;
                line3.X2 = line0.X1;
                line3.Y2 = line0.Y1;
            }
            else
            {
                // In the second stage, Space drags the whole four-line shape and returns before
                // the side rebuild below.
                if (keepAngularPerpendicularLine)
                {
                    var dragX = currentPoint.X - CurrentDragStartPoint.X;
                    var dragY = currentPoint.Y - CurrentDragStartPoint.Y;

                    line0.X1 += dragX;
                    line0.Y1 += dragY;
                    line0.X2 += dragX;
                    line0.Y2 += dragY;

                    line1.X1 += dragX;
                    line1.Y1 += dragY;
                    line1.X2 += dragX;
                    line1.Y2 += dragY;

                    line2.X1 += dragX;
                    line2.Y1 += dragY;
                    line2.X2 += dragX;
                    line2.Y2 += dragY;

                    line3.X1 += dragX;
                    line3.Y1 += dragY;
                    line3.X2 += dragX;
                    line3.Y2 += dragY;

                    initDragStartPoint.X += dragX;
                    initDragStartPoint.Y += dragY;
                    return;
                }

                // Shift makes the sides equal. nPoint serves as the point on line0 that the
                // pointer is measured from, and v1 as the pointer's offset from it. Whichever of
                // the baseline length (v0) and that offset is shorter is lengthened to match the
                // longer.
                if (lockAspectRatio)
                {
                    GeometryHelper.NormalPoint(new Point(line0.X1, line0.Y1), new Point(line0.X2, line0.Y2), currentPoint, out nPoint);
                    Vector v0 = new Vector(nPoint.X - line0.X1, nPoint.Y - line0.Y1);
                    Vector v1 = new Vector(currentPoint.X - nPoint.X, currentPoint.Y - nPoint.Y);

                    if (v0.Length < v1.Length)
                    {
                        v0.Normalize();
                        Point p = new Point();
                        p.X = line0.X1 + v0.X * v1.Length;
                        p.Y = line0.Y1 + v0.Y * v1.Length;

                        currentPoint.X += p.X - nPoint.X;
                        currentPoint.Y += p.Y - nPoint.Y;

                        nPoint.X = p.X;
                        nPoint.Y = p.Y;
                    }
                    else
                    {
                        v1.Normalize();
                        currentPoint.X = nPoint.X + v1.X * v0.Length;
                        currentPoint.Y = nPoint.Y + v1.Y * v0.Length;
                    }

                    // The baseline end becomes nPoint, so the baseline length agrees with the
                    // height set above.
                    line0.X2 = nPoint.X;
                    line0.Y2 = nPoint.Y;
                }

                // Alt keeps the press point centred. The baseline is moved parallel to itself
                // through the press point offset by the difference of the press and pointer
                // offsets, which puts the press halfway between the moved baseline and the
                // pointer.
                if (lockRectangle)
                {
                    GeometryHelper.NormalPoint(new Point(line0.X1, line0.Y1), new Point(line0.X2, line0.Y2), currentPoint, out fPoint);
                    GeometryHelper.NormalPoint(new Point(line0.X1, line0.Y1), new Point(line0.X2, line0.Y2), initDragStartPoint, out nPoint);

                    Vector v0 = new Vector(currentPoint.X - fPoint.X, currentPoint.Y - fPoint.Y);
                    Vector v1 = new Vector(initDragStartPoint.X - nPoint.X, initDragStartPoint.Y - nPoint.Y);
                    Vector diff = v1 - v0;

                    GeometryHelper.ParallelLinePoint(new Point(line0.X1, line0.Y1), new Point(line0.X2, line0.Y2), (initDragStartPoint + diff), out fPoint, out nPoint);

                    line0.X1 = fPoint.X;
                    line0.Y1 = fPoint.Y;
                    line0.X2 = nPoint.X;
                    line0.Y2 = nPoint.Y;
                }

                // The opposite side runs parallel to the baseline through the pointer. line1 joins
                // the baseline's end to line2's start, and line3 closes the loop back to the
                // baseline's start, keeping each line's end on the next line's start.
                GeometryHelper.ParallelLinePoint(new Point(line0.X1, line0.Y1), new Point(line0.X2, line0.Y2),
                    currentPoint, out fPoint, out nPoint);

                line2.X1 = nPoint.X;
                line2.Y1 = nPoint.Y;

                line2.X2 = fPoint.X;
                line2.Y2 = fPoint.Y;

                line1.X1 = line0.X2;
                line1.Y1 = line0.Y2;

                line1.X2 = line2.X1;
                line1.Y2 = line2.Y1;

                line3.X1 = line2.X2;
                line3.Y1 = line2.Y2;

                line3.X2 = line0.X1;
                line3.Y2 = line0.Y1;
            }
        }

        /// <summary>
        /// Resizes by moving the grabbed side. line2, the side across from it, stays put apart from
        /// Shift resizing; line0 is rebuilt parallel to it through the pointer, and the joining
        /// sides are reconnected.
        /// </summary>
        private void MoveSideHandleWidthKeyDown(Point dragStartPoint, Point oldCenter, LineGraphics line0, LineGraphics line1, LineGraphics line2, LineGraphics line3)
        {
            bool keepHeightWidthRatio = (Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt));
            bool lockAspectRatio = (Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift));

            Point pointTrans1, pointTrans2;
            pointTrans1 = new Point();
            pointTrans2 = new Point();

            // Shift sets line2's length, about its midpoint, to the pointer's distance from it
            // times heightWidthRatio; with a ratio of 2 and a distance of 30, it becomes 60 long.
            // Within 0.5 units the step is skipped and nothing changes.
            if (lockAspectRatio)
            {
                Point normalPoint = new Point();
                GeometryHelper.NormalPoint(new Point(line2.X1, line2.Y1), new Point(line2.X2, line2.Y2), dragStartPoint, out normalPoint);
                Vector normalVector = Point.Subtract(normalPoint, dragStartPoint);

                var distance = normalVector.Length;

                if (heightWidthRatio != 0 && distance > 0.5)
                {
                    var height = distance * heightWidthRatio;
                    // make the rectangle's width to be 'width'
                    var rectCenter = new Point((line2.X1 + line2.X2) / 2, (line2.Y1 + line2.Y2) / 2);

                    Vector v = new Vector(line2.X1 - line2.X2, line2.Y1 - line2.Y2);

                    v.Normalize();

                    line2.X1 = rectCenter.X + v.X * height / 2;
                    line2.Y1 = rectCenter.Y + v.Y * height / 2;
                    line2.X2 = rectCenter.X - v.X * height / 2;
                    line2.Y2 = rectCenter.Y - v.Y * height / 2;
                }
                else
                {
                    return;
                }
            }

            GeometryHelper.ParallelLinePoint(new Point(line2.X1, line2.Y1), new Point(line2.X2, line2.Y2),
                dragStartPoint, out pointTrans1, out pointTrans2);

            line0.X1 = pointTrans2.X;
            line0.Y1 = pointTrans2.Y;
            line0.X2 = pointTrans1.X;
            line0.Y2 = pointTrans1.Y;

            line1.X1 = line0.X2;
            line1.Y1 = line0.Y2;
            line1.X2 = line2.X1;
            line1.Y2 = line2.Y1;

            line3.X1 = line2.X2;
            line3.Y1 = line2.Y2;
            line3.X2 = line0.X1;
            line3.Y2 = line0.Y1;

            // Alt translates all four lines so that the centre returns to where it was before the
            // drag, which makes the resize symmetric.
            if (keepHeightWidthRatio)
            {
                Point newCenter = new Point((line0.X1 + line1.X2) / 2, (line0.Y1 + line1.Y2) / 2);
                Vector centerTranslate = Point.Subtract(oldCenter, newCenter);

                System.Windows.Media.TranslateTransform transform = new System.Windows.Media.TranslateTransform(centerTranslate.X, centerTranslate.Y);

                line0.Transform(transform);
                line1.Transform(transform);
                line2.Transform(transform);
                line3.Transform(transform);
            }
        }

        /// <summary>
        /// Resizes from a corner. line2's start moves to the point NormalPoint gives for the
        /// pointer on line2, and line0 is rebuilt parallel to it through the pointer, so both
        /// length and spacing follow the pointer.
        /// </summary>
        private void MoveCornerHandleWidthKeyDown(Point dragStartPoint, Point oldCenter, LineGraphics line0, LineGraphics line1, LineGraphics line2, LineGraphics line3)
        {
            bool keepHeightWidthRatio = (Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt));
            bool lockAspectRatio = (Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift));

            Point pointTrans, pointTran2;
            pointTrans = new Point();
            pointTran2 = new Point();

            // Shift multiplies the pointer's distance from line2 by heightWidthRatio to get the
            // width, then places the pointer that far from the line3 point along the same
            // direction; a distance of 30 with a ratio of 2 gives a width of 60.
            if (lockAspectRatio)
            {
                Point normalPoint = new Point();
                Point newPoint = new Point();
                GeometryHelper.NormalPoint(new Point(line2.X1, line2.Y1), new Point(line2.X2, line2.Y2), dragStartPoint, out normalPoint);
                GeometryHelper.NormalPoint(new Point(line3.X1, line3.Y1), new Point(line3.X2, line3.Y2), dragStartPoint, out newPoint);
                Vector normalVector = Point.Subtract(normalPoint, dragStartPoint);

                var distance = normalVector.Length;

                if (heightWidthRatio != 0 && distance > 0.5)
                {
                    var width = distance * heightWidthRatio;

                    Vector v1 = new Vector(dragStartPoint.X - newPoint.X, dragStartPoint.Y - newPoint.Y);
                    v1.Normalize();

                    dragStartPoint.X = newPoint.X + v1.X * width;
                    dragStartPoint.Y = newPoint.Y + v1.Y * width;
                }
                else
                {
                    return;
                }
            }

            GeometryHelper.NormalPoint(new Point(line2.X1, line2.Y1), new Point(line2.X2, line2.Y2),
                dragStartPoint, out pointTrans);

            line2.X1 = pointTrans.X;
            line2.Y1 = pointTrans.Y;

            GeometryHelper.ParallelLinePoint(new Point(line2.X1, line2.Y1), new Point(line2.X2, line2.Y2),
                dragStartPoint, out pointTrans, out pointTran2);

            line0.X1 = pointTran2.X;
            line0.Y1 = pointTran2.Y;
            line0.X2 = pointTrans.X;
            line0.Y2 = pointTrans.Y;

            line1.X1 = line0.X2;
            line1.Y1 = line0.Y2;
            line1.X2 = line2.X1;
            line1.Y2 = line2.Y1;

            line3.X1 = line2.X2;
            line3.Y1 = line2.Y2;
            line3.X2 = line0.X1;
            line3.Y2 = line0.Y1;

            if (keepHeightWidthRatio)
            {
                Point newCenter = new Point((line0.X1 + line1.X2) / 2, (line0.Y1 + line1.Y2) / 2);
                Vector centerTranslate = Point.Subtract(oldCenter, newCenter);

                System.Windows.Media.TranslateTransform transform = new System.Windows.Media.TranslateTransform(centerTranslate.X, centerTranslate.Y);

                line0.Transform(transform);
                line1.Transform(transform);
                line2.Transform(transform);
                line3.Transform(transform);
            }
        }

        /// <summary>
        /// Runs on mouse down. Handles owned by the element itself leave the previous ratio in
        /// place.
        /// </summary>
        private void GetHeightWidthRatio(Handle dragHandle)
        {
            if (dragHandle == null)
                return;

            int lineID = -1;
            for (int i = 0; i < tiltBoundsGraphics.ReferenceLines.Count; i++)
            {
                if (dragHandle.Owner == tiltBoundsGraphics.ReferenceLines[i])
                {
                    lineID = i;
                    break;
                }
            }

            if (lineID >= 0)
            {
                var hID = (int)dragHandle.OwnerContext;

                // Same one-line shift as the corner case in MoveHandleCore, so the ratio is
                // measured on the lines that the drag will resize.
                if (hID == 1)
                {
                    lineID = (lineID + 3) % 4;
                }

                LineGraphics line0 = tiltBoundsGraphics.ReferenceLines[lineID];
                LineGraphics line1 = tiltBoundsGraphics.ReferenceLines[(lineID + 1) % 4];

                Vector v0 = new Vector(line0.X2 - line0.X1, line0.Y2 - line0.Y1);
                Vector v1 = new Vector(line1.X2 - line1.X1, line1.Y2 - line1.Y1);

                // A zero-length next line keeps the old ratio rather than dividing by zero;
                // lengths of 40 over 20 give 2.
                if (v1.Length != 0)
                {
                    heightWidthRatio = v0.Length / v1.Length;
                }
            }
        }

        /// <summary>
        /// Turns the drawn tilt into a rotation. The baseline's angle from the x axis, wrapped into
        /// [0, 360), is undone on every line about the element centre and stored in Rotation,
        /// leaving the lines axis-aligned. Because y points down, a baseline drawn straight
        /// downward yields 90.
        /// </summary>
        private void ComputeOrientation()
        {
            LineGraphics line = tiltBoundsGraphics.ReferenceLines[0];

            Vector x = new Vector(1, 0);

            Vector v = new Vector(line.X2 - line.X1, line.Y2 - line.Y1);

            double angle = Vector.AngleBetween(x, v);

            if (angle < 0)
            {
                angle = 360 + angle;
            }

            // CenterX and CenterY are read once, before any line moves, so every line turns about
            // the same point.
            RotateTransform rt = new RotateTransform(angle, tiltBoundsGraphics.CenterX, tiltBoundsGraphics.CenterY);

            //Complement of the transformation is performed on each of the lines.
            Transform reversedTransform = rt.Inverse as Transform;
            for (int i = 0; i < tiltBoundsGraphics.ReferenceLines.Count; i++)
            {
                tiltBoundsGraphics.ReferenceLines[i].Transform(reversedTransform);
            }

            tiltBoundsGraphics.Rotation = angle;
        }
    }
}
