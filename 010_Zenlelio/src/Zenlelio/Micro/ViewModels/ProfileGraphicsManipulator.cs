/*
 * Lets the user draw and edit a profile overlay made of a baseline, an adjustable height, a
 * rotation and a marker that slides along the baseline. Drawing ends on a mouse up once a second
 * point counts as set: after a drag of more than 3 units, on a second click, or on a single click
 * that stamps a copy of ReferenceElement. Meanwhile each move reshapes the baseline, with Space,
 * Shift, Alt and Ctrl changing how. In edit mode MoveHandleCore sends baseline handles to a lazily
 * created LineGraphicsManipulator and dispatches the profile's own handles by OwnerContext. After
 * drawing and after most edits, RecalculateRotation applies the inverse of the baseline's angle
 * and stores that angle in Rotation.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Custom GraphicManipulator for the ProfileGraphics element. Used to manipulate the inner content.
    /// </summary>
    [GraphicManipulator("ProfileGraphicsManipulator", "|ProfileGraphics|")]
    public class ProfileGraphicsManipulator : GraphicManipulator
    {
        private ProfileGraphics profileGraphics;
        /// <summary>
        /// Pointer position at the last mouse down; Shift snapping and Alt mirroring in
        /// DrawGraphicElement are measured from it, while CurrentDragStartPoint follows every move.
        /// </summary>
        private Point initDragStartPoint;
        /// <summary>
        /// Set by the first draw-mode mouse up; from then on the next mouse up counts as the second
        /// point.
        /// </summary>
        private bool firstPointSet;
        /// <summary>
        /// Once true, the next draw-mode mouse up finishes drawing and switches to edit mode.
        /// </summary>
        private bool secondPointSet;

        private GraphicManipulator baseLineManipulator;

        public ProfileGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            this.profileGraphics = this.Element as ProfileGraphics;
        }

        protected GraphicManipulator BaseLineManipulator
        {
            get
            {
                // Created on first use for the current baseline and reused for every later
                // baseline handle move.
                if (this.baseLineManipulator == null)
                {
                    this.baseLineManipulator = new LineGraphicsManipulator(this.profileGraphics.Baseline);
                }

                return this.baseLineManipulator;
            }
        }

        protected override Handle GetNextDrawingHandleCore()
        {
            if (this.profileGraphics == null)
            {
                return null;
            }

            // In draw mode every mouse down takes this newly created handle, owned by the baseline
            // with OwnerContext 2, as its drag handle; draw-mode moves then go to
            // DrawGraphicElement rather than MoveHandle.
            return new Handle(this.profileGraphics.Baseline, 2, null, Cursors.SizeAll);
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A missing element or handle, or a zero delta, is ignored, so nothing is marked
            // modified.
            if (this.profileGraphics == null || handle == null || dx == 0.0 && dy == 0.0)
            {
                return;
            }

            int ownerHandleNumber = (int)handle.OwnerContext;

            // Any handle owned by the baseline goes to the line manipulator whatever its
            // OwnerContext; the switch below handles all other owners by OwnerContext alone.
            if (handle.Owner == this.profileGraphics.Baseline)
            {
                this.BaseLineManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                this.profileGraphics.SetModified();
                this.NotifyElementPropertyChanged(this.profileGraphics, GraphicEditFlags.ElementTransformed);
                return;
            }
            switch (ownerHandleNumber)
            {
                case 0:
                    // Context 0 shifts both baseline ends by the delta, relocating the profile
                    // without changing its length or direction.
                    this.profileGraphics.Baseline.X1 = this.profileGraphics.Baseline.X1 + dx;
                    this.profileGraphics.Baseline.X2 = this.profileGraphics.Baseline.X2 + dx;
                    this.profileGraphics.Baseline.Y1 = this.profileGraphics.Baseline.Y1 + dy;
                    this.profileGraphics.Baseline.Y2 = this.profileGraphics.Baseline.Y2 + dy;
                    this.profileGraphics.SetModified();
                    this.NotifyElementPropertyChanged(this.profileGraphics, GraphicEditFlags.ElementRelocated);
                    break;
                case 1:
                    // Context 1 sets the height: the pointer is advanced by the delta,
                    // GeometryHelper.ParallelLinePoint is given the baseline and that position,
                    // and the distance from the baseline start to the returned P0 becomes
                    // MaxHeight.
                    dragStartPoint.X = dragStartPoint.X + dx;
                    dragStartPoint.Y = dragStartPoint.Y + dy;
                    Point start = new Point(this.profileGraphics.Baseline.X1, this.profileGraphics.Baseline.Y1);
                    Point end = new Point(this.profileGraphics.Baseline.X2, this.profileGraphics.Baseline.Y2);
                    Point P0, P1;
                    GeometryHelper.ParallelLinePoint(start, end, dragStartPoint, out P0, out P1);

                    double value = Point.Subtract(P0, start).Length;

                    // Heights below MinHeight are raised to it, so with MinHeight 5 a measured 3
                    // stores 5; there is no upper limit.
                    this.profileGraphics.MaxHeight = value < this.profileGraphics.MinHeight ? this.profileGraphics.MinHeight : value;

                    this.profileGraphics.SetModified();
                    this.NotifyElementPropertyChanged(this.profileGraphics, GraphicEditFlags.ElementTransformed);
                    break;
                case 2:
                    // Context 2 moves the marker along the baseline only. The delta is projected
                    // onto the baseline direction by the dot product over the squared length. With
                    // a baseline from (0,0) to (10,0) and a delta of (3,4), the factor is 30/100 =
                    // 0.3, so the marker moves by (3,0).
                    Vector lineVector = new Vector(this.profileGraphics.Baseline.X2 - this.profileGraphics.Baseline.X1, this.profileGraphics.Baseline.Y2 - this.profileGraphics.Baseline.Y1);
                    Vector handleMovementVector = new Vector(dx, dy);

                    double normL = lineVector.Length;
                    // A zero-length baseline would divide by zero, so in that case the marker is
                    // left where it is.
                    if (normL != 0)
                    {
                        double dotProb = Vector.Multiply(lineVector, handleMovementVector) / (normL * normL);

                        this.profileGraphics.IndicationArrowPosition = new Point(
                            this.profileGraphics.IndicationArrowPosition.X + dotProb * lineVector.X,
                            this.profileGraphics.IndicationArrowPosition.Y + dotProb * lineVector.Y);

                        Point p = this.profileGraphics.IndicationArrowPosition;
                        Vector v = new Vector(p.X - this.profileGraphics.Baseline.X1, p.Y - this.profileGraphics.Baseline.Y1);
                        // The measure position is the marker's distance from the baseline start
                        // divided by the baseline length, capped at 1: on the baseline above, a
                        // marker at (3,0) gives 0.3 and one at (12,0) gives 1; as a ratio of
                        // lengths it is never negative.
                        double ratio = v.Length / normL;

                        this.profileGraphics.CurrentProfileMeasurePosition = ratio > 1.0 ? 1.0 : ratio;
                    }

                    // The marker handle is made visible after every move of it, including the
                    // zero-length case.
                    this.profileGraphics.HandleVisibility = Visibility.Visible;
                    break;
                case 3:
                    // Rotate.
                    var point = new Point(this.profileGraphics.CenterX, this.profileGraphics.CenterY);
                    // Context 3 adds the signed angle between the vectors from the centre to the
                    // old and new pointer positions to Rotation and wraps the sum into 0 to 360,
                    // so 350 plus 20 gives 10 and 5 minus 10 gives 355.
                    var newDragStartPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                    var prev = Point.Subtract(point, dragStartPoint);
                    var cur = Point.Subtract(point, newDragStartPoint);
                    var angle = Vector.AngleBetween(prev, cur);

                    var newAngle = (this.profileGraphics.Rotation + angle) % 360.0;
                    if (newAngle < 0d)
                    {
                        newAngle = 360.0 + newAngle;
                    }

                    this.profileGraphics.Rotation = newAngle;
                    this.NotifyElementPropertyChanged(this.profileGraphics, GraphicEditFlags.ElementTransformed);
                    break;
            }
        }

        /// <summary>
        /// Method called on mouse down.
        /// </summary>
        /// <param name="point">The position of the pointer.</param>
        /// <param name="e">The corresponding MouseEventArgs.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only left-button presses start drawing or editing; other buttons leave all state
            // untouched.
            if (this.Element == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    // In draw mode every press takes a fresh baseline handle from
                    // GetNextDrawingHandle; in edit mode no drag handle is chosen here and only
                    // GeometryChanged is reset.
                    this.CurrentDragHandle = this.GetNextDrawingHandle();
                    break;
                case GraphicOperationMode.EditGraphics:
                    this.GeometryChanged = false;
                    break;
            }

            if (this.CurrentDragHandle != null)
            {
                this.CurrentDragStartPoint = point;
                // Both points start at the press position: CurrentDragStartPoint then follows each
                // move, while initDragStartPoint stays as the anchor for Shift and Alt.
                this.initDragStartPoint = point;
                // Grabbing the profile's own marker handle (context 2) shows it while it is
                // dragged.
                if (this.CurrentDragHandle.Owner == this.profileGraphics && (int)this.CurrentDragHandle.OwnerContext == 2)
                {
                    this.profileGraphics.HandleVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Method called on mouse move.
        /// </summary>
        /// <param name="point">The position of the pointer.</param>
        /// <param name="e">The corresponding MouseEventArgs.</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // Deltas are measured from the previous move, since CurrentDragStartPoint is advanced
            // at the end of each call.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    // Drawing reshapes the baseline from the raw pointer; no move step is applied
                    // in draw mode.
                    this.DrawGraphicElement(point);

                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // A drag is recognised by the Manhattan distance from the baseline start:
                        // start (10,10) and pointer (12,12) give 4, which exceeds 3 and lets the
                        // next mouse up finish the drawing without a second click.
                        double dragSinceAdding = Math.Abs(this.profileGraphics.Baseline.X1 - point.X) + Math.Abs(this.profileGraphics.Baseline.Y1 - point.Y);

                        if (dragSinceAdding > 3)
                        {
                            this.secondPointSet = true;
                        }
                    }

                    break;
                case GraphicOperationMode.EditGraphics:
                    if (this.CurrentDragHandle != null)
                    {
                        // Only the translate handle (context 0) is stepped; the return value of
                        // GetHandleMoveStep is ignored, so the possibly adjusted delta is applied
                        // in any case.
                        if ((int)this.CurrentDragHandle.OwnerContext == 0)
                        {
                            this.GetHandleMoveStep(ref dx, ref dy);
                        }

                        this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    }

                    break;
            }

            // The start point advances by the applied delta rather than jumping to the pointer, so
            // whatever the step dropped stays in the next delta.
            this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);
            // GeometryChanged is set for any non-zero delta, in draw mode as well as in edit mode.
            if (!(dx == 0.0 && dy == 0.0))
            {
                this.GeometryChanged = true;
            }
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
                case GraphicOperationMode.DrawGraphics:
                    // The first mouse up only sets firstPointSet; the second one also sets
                    // secondPointSet, which allows click-and-click drawing besides drag drawing.
                    if (this.firstPointSet)
                    {
                        this.secondPointSet = true;
                    }

                    this.firstPointSet = true;

                    if (this.profileGraphics != null)
                    {
                        // A baseline shorter than 2 in Manhattan length counts as a plain click.
                        // If a reference element is present, all its properties are copied and the
                        // copy is translated so its baseline start lies at the pointer, which
                        // finishes drawing at once.
                        double dist = Math.Abs(this.profileGraphics.Baseline.X1 - this.profileGraphics.Baseline.X2) + Math.Abs(this.profileGraphics.Baseline.Y1 - this.profileGraphics.Baseline.Y2);

                        if (dist < 2 && this.ReferenceElement != null)
                        {
                            this.profileGraphics.CopyAllPropertiesFrom(this.ReferenceElement);
                            TranslateTransform tt = new TranslateTransform(point.X - this.profileGraphics.Baseline.X1, point.Y - this.profileGraphics.Baseline.Y1);
                            this.profileGraphics.Transform(tt);
                            this.secondPointSet = true;
                        }
                    }

                    // Finishing switches to edit mode and drops the drawing handle before fixing
                    // the rotation, then notifies with Drawing and DrawingFinished; the return
                    // skips the second RecalculateRotation at the end.
                    if (this.secondPointSet)
                    {
                        this.OperationMode = GraphicOperationMode.EditGraphics;
                        this.CurrentDragHandle = null;
                        this.RecalculateRotation();
                        this.NotifyElementPropertyChanged(this.profileGraphics, GraphicEditFlags.Drawing | GraphicEditFlags.DrawingFinished);
                        this.SetDrawingFinished(true);
                        return;
                    }

                    break;
                case GraphicOperationMode.EditGraphics:
                    if (this.CurrentDragHandle != null)
                    {
                        // Releasing the marker handle returns without recalculating rotation,
                        // since moving the marker leaves the baseline unchanged.
                        if (this.CurrentDragHandle.Owner == this.profileGraphics && (int)this.CurrentDragHandle.OwnerContext == 2)
                        {
                            return;
                        }
                    }

                    break;
            }

            // Recalculate rotation if necessary
            this.RecalculateRotation();
        }

        private void DrawGraphicElement(Point currentPoint)
        {
            // Only draw mode reshapes the baseline here; the modifier keys are polled from the
            // keyboard rather than taken from the mouse event.
            if (this.profileGraphics == null || this.OperationMode != GraphicOperationMode.DrawGraphics)
            {
                return;
            }

            bool altKeyDown = Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt);
            bool shiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);
            bool spaceKeyDown = Keyboard.IsKeyDown(Key.Space);
            bool controlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl);

            // With Space held, the whole element follows the pointer by the delta since the last
            // move, and none of the other modifiers apply.
            if (spaceKeyDown)
            {
                double dx = currentPoint.X - this.CurrentDragStartPoint.X;
                double dy = currentPoint.Y - this.CurrentDragStartPoint.Y;

                TranslateTransform translate = new TranslateTransform(dx, dy);

                this.profileGraphics.Transform(translate);

                return;
            }

            // The end before this move is kept for the Ctrl projection below.
            Point P0Old = new Point(this.profileGraphics.Baseline.X2, this.profileGraphics.Baseline.Y2);

            // Without modifiers the baseline end simply follows the pointer. Shift, Alt and Ctrl
            // then adjust it in that order, each working on the result of the one before.
            this.profileGraphics.Baseline.X2 = currentPoint.X;
            this.profileGraphics.Baseline.Y2 = currentPoint.Y;

            if (shiftKeyDown)
            {
                Vector unitX = new Vector(1, 0);
                Vector newVec = new Vector(currentPoint.X - this.initDragStartPoint.X, currentPoint.Y - this.initDragStartPoint.Y);

                // The pointer offset from initDragStartPoint gives an angle from 0 to 180 degrees,
                // which is compared with the nearest horizontal (0 or 180), diagonal (45 or 135)
                // and vertical (90) direction. An offset of (10,3) is about 16.7 degrees: 16.7
                // from horizontal, 28.3 from diagonal and 73.3 from vertical, so it snaps
                // horizontal.
                double angle = Math.Abs(Vector.AngleBetween(newVec, unitX));

                double res0 = angle < Math.Abs(angle - 180) ? angle : Math.Abs(angle - 180);
                double res1 = Math.Abs(angle - 45) < Math.Abs(angle - 135) ? Math.Abs(angle - 45) : Math.Abs(angle - 135);
                double res2 = Math.Abs(angle - 90);

                // The comparisons are strict, so on an exact tie such as 22.5 degrees no branch
                // runs and the end stays at the pointer.
                if (res0 < res1 && res0 < res2)
                {
                    // Horizontal
                    this.profileGraphics.Baseline.X2 = currentPoint.X;
                    this.profileGraphics.Baseline.Y2 = this.initDragStartPoint.Y;
                }
                else if (res1 < res0 && res1 < res2)
                {
                    // Diagonal
                    this.profileGraphics.Baseline.X2 = this.initDragStartPoint.X + (newVec.Length * Math.Cos(45.0 * (Math.PI / 180.0)) * Math.Sign(currentPoint.X - this.initDragStartPoint.X));
                    // Both diagonal components equal the offset length times cos 45, with the
                    // signs of the pointer offset: (10,8) has length about 12.81, so X2 and Y2
                    // each end about 9.06 from the anchor; a zero offset on one axis makes that
                    // component zero.
                    this.profileGraphics.Baseline.Y2 = this.initDragStartPoint.Y + (newVec.Length * Math.Sin(45.0 * (Math.PI / 180.0)) * Math.Sign(currentPoint.Y - this.initDragStartPoint.Y));
                }
                else if (res2 < res0 && res2 < res1)
                {
                    // Vertikal
                    this.profileGraphics.Baseline.X2 = this.initDragStartPoint.X + (newVec.Length * Math.Cos(90.0 * (Math.PI / 180.0)) * Math.Sign(currentPoint.X - this.initDragStartPoint.X));
                    // cos 90 is not exactly zero in floating point, so X2 lands a negligible
                    // distance from the anchor's X, while Y2 is the full offset length in the
                    // pointer's vertical direction.
                    this.profileGraphics.Baseline.Y2 = this.initDragStartPoint.Y + (newVec.Length * Math.Sin(90.0 * (Math.PI / 180.0)) * Math.Sign(currentPoint.Y - this.initDragStartPoint.Y));
                }
            }

            if (altKeyDown)
            {
                Vector unitX = new Vector(1, 0);
                // Alt mirrors the end through initDragStartPoint, making that point the middle of
                // the baseline. The angle from Vector.AngleBetween is the negated direction of the
                // anchor-minus-end vector, so the two lines below set the start to twice the
                // anchor minus the end. Anchor (0,0) and end (4,3) give a start of (-4,-3).
                Vector newVec = new Vector(this.initDragStartPoint.X - this.profileGraphics.Baseline.X2, this.initDragStartPoint.Y - this.profileGraphics.Baseline.Y2);

                double angle = Vector.AngleBetween(newVec, unitX);

                this.profileGraphics.Baseline.X1 = this.profileGraphics.Baseline.X2 + (newVec.Length * 2 * Math.Cos((angle * Math.PI) / 180.0));
                this.profileGraphics.Baseline.Y1 = this.profileGraphics.Baseline.Y2 - (newVec.Length * 2 * Math.Sin((angle * Math.PI) / 180.0));
            }

            if (controlKeyDown)
            {
                // Ctrl keeps the baseline's previous direction and changes only its length,
                // projecting the pointer onto the line from the start through the old end; if the
                // old end coincides with the start there is no direction, and the end stays as set
                // above.
                Vector unitVec = new Vector(P0Old.X - this.profileGraphics.Baseline.X1, P0Old.Y - this.profileGraphics.Baseline.Y1);
                Vector newVec = new Vector(currentPoint.X - this.profileGraphics.Baseline.X1, currentPoint.Y - this.profileGraphics.Baseline.Y1);

                if (unitVec.Length > 0)
                {
                    double dotProb = Vector.Multiply(newVec, unitVec) / (unitVec.Length * unitVec.Length);

                    Vector projected = new Vector(dotProb * unitVec.X, dotProb * unitVec.Y);

                    this.profileGraphics.Baseline.X2 = this.profileGraphics.Baseline.X1 + projected.X;
                    this.profileGraphics.Baseline.Y2 = this.profileGraphics.Baseline.Y1 + projected.Y;
                }
            }

            // The Space branch returns before this call.
            this.profileGraphics.SetModified();
        }

        private void RecalculateRotation()
        {
            // A degenerate baseline has no direction, so Rotation is reset to 0 and the geometry
            // is left alone.
            if (this.profileGraphics.Baseline.X1 == this.profileGraphics.Baseline.X2 && this.profileGraphics.Baseline.Y1 == this.profileGraphics.Baseline.Y2)
            {
                this.profileGraphics.Rotation = 0;
                return;
            }

            // The transform from GetRotateTransform is applied to the geometry first, and the
            // baseline's angle against the x-axis is then measured in that transformed state.
            RotateTransform prevTransform = this.profileGraphics.GetRotateTransform();
            this.profileGraphics.Transform(prevTransform);

            Point start = new Point(this.profileGraphics.Baseline.X1, this.profileGraphics.Baseline.Y1);
            Point end = new Point(this.profileGraphics.Baseline.X2, this.profileGraphics.Baseline.Y2);
            Vector vec = Point.Subtract(end, start);
            Vector unitX = new Vector(1, 0);

            double angle = Vector.AngleBetween(unitX, vec);

            // Applying the inverse rotation by that angle about the centre brings the baseline
            // onto the x-axis direction, and the angle is kept in Rotation instead: a baseline
            // from (0,0) to (10,10) measures 45, is turned by -45 and stores Rotation 45.
            Transform inverse = (new RotateTransform(angle, this.profileGraphics.CenterX, this.profileGraphics.CenterY).Inverse) as Transform;
            this.profileGraphics.Transform(inverse);

            this.profileGraphics.Rotation = angle;
        }
    }
}
