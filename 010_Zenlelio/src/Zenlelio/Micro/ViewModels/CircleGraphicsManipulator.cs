/*
 * Turns mouse input into drawing and editing of a circle element and of its reference line, a
 * segment whose first end sits at the circle's centre. While drawing, press, move and release
 * events either feed DrawGraphicElement or collect points for a fitted circle. DrawGraphicElement
 * builds the circle from the fixed anchor initDragStartPoint and the current pointer, in a way
 * that depends on the creation mode. A release that completes the shape switches the manipulator
 * to editing and reports the change. While editing, MoveHandleCore routes a dragged handle either
 * to a lazily created line manipulator, after which the circle is rebuilt from the line, or to
 * move and uniform-scale code for the circle's own handles. CurrentDragStartPoint is reset after
 * every processed move, so all drag deltas are incremental.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Represents a graphic manipulator of circle graphics.
    /// </summary>
    [GraphicManipulator("CircleGraphicsManipulator", "|InOutCircleGraphics|CircleGraphics|OutInCircleGraphics|PointsCircleGraphics|")]
    public class CircleGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// The drag start point that used to initialize the reference line.
        /// </summary>
        private Point initDragStartPoint;
        /// <summary>
        /// The element viewed as a circle; the as cast leaves it null for any other element type,
        /// and GetNextDrawingHandleCore and MoveHandleCore return early in that case.
        /// </summary>
        private CircleGraphics circleGraphics;
        /// <summary>
        /// Created on first use by ReferenceLineManipulator and reused for every later
        /// reference-line handle.
        /// </summary>
        private GraphicManipulator referenceLineManipulator;

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleGraphicsManipulator"/> class.
        /// </summary>
        /// <param name="graphicElement">A circle graphics.</param>
        public CircleGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // Cached once, so the manipulator keeps editing this same circle object for its whole
            // life.
            circleGraphics = this.Element as CircleGraphics;
        }

        /// <summary>
        /// Positions of the handles of the circle.
        /// </summary>
        private enum HandlePosition
        {
            /// <summary>
            /// Handles 1 to 9 form a 3-by-3 grid read row by row, so each resize handle's opposite
            /// is 10 minus its value (1 and 9, 2 and 8, 4 and 6). Drawing is only used for the
            /// Points-mode drawing handle and Move for dragging the body.
            /// </summary>
            Drawing = -1,
            Move = 0,
            TopLeftCorner = 1,
            TopSide = 2,
            TopRightCorner = 3,
            LeftSide = 4,
            CenterOnly = 5,
            RightSide = 6,
            BottomLeftCorner = 7,
            BottomSide = 8,
            BottomRightCorner = 9
        }

        /// <summary>
        /// Positions of the handles of the reference line.
        /// </summary>
        private enum ReferenceLineHandlePosition
        {
            /// <summary>
            /// Read from OwnerContext only for handles owned by the reference line. These values
            /// overlap those of HandlePosition, so the owner must be checked before either enum is
            /// applied.
            /// </summary>
            RadialBegin = 1,
            RadialEnd = 2,
            CenterOnly = 3,
            DashedLineBegin = 4,
            DashedLineEnd = 5
        }

        /// <summary>
        /// Gets the graphic manipulator of reference line.
        /// </summary>
        protected GraphicManipulator ReferenceLineManipulator
        {
            get
            {
                // The line manipulator wraps circleGraphics.ReferenceLine, so the getter needs a
                // non-null circle.
                if (referenceLineManipulator == null)
                {
                    referenceLineManipulator = new LineGraphicsManipulator(circleGraphics.ReferenceLine);
                }
                return referenceLineManipulator;
            }
        }

        /// <summary>
        /// Obtains the next handle used for drawing a new model element.
        /// </summary>
        /// <returns>The drawing handle, or null if no more handles are needed for drawing.</returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            if (circleGraphics == null)
            {
                return null;
            }
            // Points mode uses its own drawing handle owned by the circle with a horizontal-resize
            // cursor. Every other mode takes its drawing handle from the reference line
            // manipulator.
            if (circleGraphics.CreationMode == CircleGraphics.Creation.Points)
            {
                return new Handle(circleGraphics, (int)HandlePosition.Drawing, null, Cursors.SizeWE);
            }
            else
            {
                return this.ReferenceLineManipulator.GetNextDrawingHandle();
            }
        }

        /// <summary>
        /// Determines whether the specified handle is a handle that can be moved.
        /// </summary>
        /// <param name="handle">A handle.</param>
        /// <returns>true if the specified handle belongs to its element and is a handle that can be moved, otherwise false.</returns>
        protected override bool IsMovingHandleCore(Handle handle)
        {
            if (handle != null && handle.Owner == this.Element)
            {
                // Only body and centre handles count as moving handles; the eight side and corner
                // handles resize instead.
                if ((int)handle.OwnerContext == (int)HandlePosition.Move || (int)handle.OwnerContext == (int)HandlePosition.CenterOnly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the position of the specified handle.
        /// </summary>
        /// <param name="handle">A handle to be moved.</param>
        /// <param name="dragStartPoint">The drag start point.</param>
        /// <param name="dx">The distance to move in the x-axis.</param>
        /// <param name="dy">The distance to move in the y-axis.</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero delta returns before any notification, so no change is reported for a move
            // that did not shift anything.
            if (circleGraphics == null || handle == null || (dx == 0 && dy == 0))
            {
                return;
            }
            // This owner test must run before the OwnerContext cast, because reference-line and
            // circle handle codes share the same integers.
            if (handle.Owner == circleGraphics.ReferenceLine)
            {
                // The line handle is moved first; the cases below then read the updated line end
                // points to rebuild the circle.
                this.ReferenceLineManipulator.MoveHandle(handle, dragStartPoint, dx, dy);
                var handlePos = (ReferenceLineHandlePosition)(int)handle.OwnerContext;
                switch (handlePos)
                {
                    case ReferenceLineHandlePosition.RadialBegin:
                        {
                            // The circle is centred on the line's first end, and the line's length
                            // is the radius. For example, a line from (10,10) to (13,14) gives
                            // centre (10,10) and radius 5.
                            Vector v1 = new Vector(circleGraphics.ReferenceLine.X2 - circleGraphics.ReferenceLine.X1, circleGraphics.ReferenceLine.Y2 - circleGraphics.ReferenceLine.Y1);
                            circleGraphics.SetCircle(circleGraphics.ReferenceLine.X1, circleGraphics.ReferenceLine.Y1, v1.Length);
                            NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        }
                        break;
                    case ReferenceLineHandlePosition.RadialEnd:
                        {
                            Vector v1 = new Vector(circleGraphics.ReferenceLine.X2 - circleGraphics.ReferenceLine.X1, circleGraphics.ReferenceLine.Y2 - circleGraphics.ReferenceLine.Y1);
                            circleGraphics.SetCircle(circleGraphics.ReferenceLine.X1, circleGraphics.ReferenceLine.Y1, v1.Length);
                            NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        }
                        break;
                    case ReferenceLineHandlePosition.CenterOnly:
                        {
                            // Moving the centre handle of the line shifts the circle's centre to
                            // the line's new first end and keeps the current radius.
                            circleGraphics.SetCircle(circleGraphics.ReferenceLine.X1, circleGraphics.ReferenceLine.Y1, circleGraphics.Radius);
                            NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        }
                        break;
                    case ReferenceLineHandlePosition.DashedLineBegin:
                        //Circle structure has been modified
                        circleGraphics.SetModified();
                        break;
                    case ReferenceLineHandlePosition.DashedLineEnd:
                        //Circle structure has been modified
                        circleGraphics.SetModified();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                var handlePos = (HandlePosition)(int)handle.OwnerContext;
                switch (handlePos)
                {
                    case HandlePosition.Move:
                        {
                            // Shifts the centre by the incremental delta and keeps the radius. In
                            // OutIn and InOut modes, both ends of the reference line are shifted
                            // too, so the line stays attached at the centre.
                            circleGraphics.SetCircle(circleGraphics.CenterX + dx, circleGraphics.CenterY + dy, circleGraphics.Radius);
                            if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn || circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
                            {
                                circleGraphics.ReferenceLine.X1 += dx;
                                circleGraphics.ReferenceLine.Y1 += dy;
                                circleGraphics.ReferenceLine.X2 += dx;
                                circleGraphics.ReferenceLine.Y2 += dy;
                            }
                            NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.Transform);
                        }
                        break;
                    case HandlePosition.CenterOnly:
                        {
                            circleGraphics.SetCircle(circleGraphics.CenterX + dx, circleGraphics.CenterY + dy, circleGraphics.Radius);
                            if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn || circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
                            {
                                circleGraphics.ReferenceLine.X1 += dx;
                                circleGraphics.ReferenceLine.Y1 += dy;
                                circleGraphics.ReferenceLine.X2 += dx;
                                circleGraphics.ReferenceLine.Y2 += dy;
                            }
                            NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.Transform);
                        }
                        break;
                    case HandlePosition.TopLeftCorner:
                        // Each resize call passes the dragged handle and its diagonally or
                        // directly opposite partner. Scaling is then applied about the centre, so
                        // the circle stays round.
                        MoveResizeCornerHandle((int)HandlePosition.TopLeftCorner, (int)HandlePosition.BottomRightCorner, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.TopSide:
                        MoveResizeSideHandle(Orientation.Vertical, (int)HandlePosition.TopSide, (int)HandlePosition.BottomSide, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.TopRightCorner:
                        MoveResizeCornerHandle((int)HandlePosition.TopRightCorner, (int)HandlePosition.BottomLeftCorner, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.RightSide:
                        MoveResizeSideHandle(Orientation.Horizontal, (int)HandlePosition.RightSide, (int)HandlePosition.LeftSide, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.LeftSide:
                        MoveResizeSideHandle(Orientation.Horizontal, (int)HandlePosition.LeftSide, (int)HandlePosition.RightSide, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.BottomLeftCorner:
                        MoveResizeCornerHandle((int)HandlePosition.BottomLeftCorner, (int)HandlePosition.TopRightCorner, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.BottomSide:
                        MoveResizeSideHandle(Orientation.Vertical, (int)HandlePosition.BottomSide, (int)HandlePosition.TopSide, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    case HandlePosition.BottomRightCorner:
                        MoveResizeCornerHandle((int)HandlePosition.BottomRightCorner, (int)HandlePosition.TopLeftCorner, dragStartPoint, dx, dy);
                        NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.TransformScale);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the element.
        /// </summary>
        /// <param name="point">The current point.</param>
        /// <param name="e">Mouse event data for the event.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Behaviour on press depends on whether the element is still being drawn or is already
            // being edited.
            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn || circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
                    {
                        // In OutIn and InOut modes, every press takes a drawing handle. It also
                        // records the press as both the incremental start point and the fixed
                        // anchor that DrawGraphicElement measures from.
                        this.CurrentDragHandle = this.GetNextDrawingHandle();
                        if (this.CurrentDragHandle != null)
                        {
                            this.CurrentDragStartPoint = point;
                            this.initDragStartPoint = point;
                        }
                    }

                    if (circleGraphics.CreationMode == CircleGraphics.Creation.Points)
                    {
                        // In Points mode, only the first press takes a handle and returns. Later
                        // presses leave the state alone, so the next point is taken on release in
                        // OnMouseUpCore.
                        if (CurrentDragHandle == null)
                        {
                            this.CurrentDragHandle = this.GetNextDrawingHandle();
                            if (this.CurrentDragHandle != null)
                            {
                                this.CurrentDragStartPoint = point;
                                this.initDragStartPoint = point;
                                return;
                            }
                        }
                    }
                    else if (circleGraphics.CreationMode == CircleGraphics.Creation.TaugentPoints)
                    {
                        // Each press in TaugentPoints mode adds a sample point for the circle fit
                        // done on a right-button release.
                        this.circleGraphics.CreationPoints.Add(point);
                        circleGraphics.SetModified();
                    }
                    break;
                case GraphicOperationMode.Editing:
                    // Cleared on every press; it is set again only when a move in this drag
                    // actually changes the geometry.
                    this.GeometryChanged = false;
                    if (CurrentDragHandle != null)
                    {
                        // A handle chosen elsewhere before the press is dragged from the press
                        // point.
                        this.CurrentDragStartPoint = point;
                        this.initDragStartPoint = point;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the MouseMove event of the element.
        /// </summary>
        /// <param name="point">The current point.</param>
        /// <param name="e">Mouse event data for the event.</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // Deltas are measured from the last processed pointer position, not from the press,
            // because the start point is reset at the end of this method.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;
            // GetHandleMoveStep may rewrite the deltas. When it returns false, the event is
            // dropped without updating the start point, so the offset keeps growing until a later
            // move is accepted.
            if (!this.GetHandleMoveStep(ref dx, ref dy))
            {
                return;
            }
            // The pointer is replaced by the possibly adjusted position, so drawing and the stored
            // start point use the stepped coordinates.
            point.X = this.CurrentDragStartPoint.X + dx;
            point.Y = this.CurrentDragStartPoint.Y + dy;
            switch (this.OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    if (this.CurrentDragHandle != null)
                    {
                        // Passed by reference because Shift-constrained drawing can move the
                        // point, and that constrained point becomes the next start point.
                        this.DrawGraphicElement(ref point);
                    }
                    break;
                case GraphicOperationMode.Editing:
                    if (this.CurrentDragHandle != null)
                    {
                        this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                        // GeometryChanged is only raised for a non-zero step, so a drag that ends
                        // where it began leaves it false.
                        if (dx != 0 || dy != 0)
                        {
                            this.GeometryChanged = true;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Stored after the switch, so DrawGraphicElement can still compute the space-bar delta
            // against the previous position.
            this.CurrentDragStartPoint = point;
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the element.
        /// </summary>
        /// <param name="point">The current point.</param>
        /// <param name="e">Mouse event data for the event.</param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            // Releases only matter while drawing; once editing, a release needs no handling here.
            if (this.OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }
            if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn || circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
            {
                // A radius under 3 is treated as a click rather than a drag. The circle then gets
                // either the tool template's properties or a default size instead of a nearly
                // invisible shape.
                if (circleGraphics.Radius < 3)
                {
                    //attributes of tool template is set 
                    // copied from tool template
                    if (this.ReferenceElement != null)
                    {
                        circleGraphics.CopyAllPropertiesFrom(this.ReferenceElement);
                        // After copying the template, the circle is translated by the difference
                        // between the click point and the copied centre, which places the
                        // template's circle at the click.
                        TranslateTransform transform = new TranslateTransform(point.X - circleGraphics.CenterX, point.Y - circleGraphics.CenterY);
                        circleGraphics.Transform(transform);
                    }
                    else
                    {
                        // radius limit
                        circleGraphics.Radius = circleGraphics.DefaultSize.Width / 2;
                        //  initialize the reference line.
                        circleGraphics.ReferenceLine.X1 = circleGraphics.CenterX;
                        circleGraphics.ReferenceLine.Y1 = circleGraphics.CenterY;
                        circleGraphics.ReferenceLine.X2 = circleGraphics.CenterX + circleGraphics.Radius;
                        circleGraphics.ReferenceLine.Y2 = circleGraphics.CenterY;
                    }
                }
                // Switching to Editing before reporting the change means later mouse events are
                // handled as edits of the finished circle.
                this.OperationMode = GraphicOperationMode.Editing;
                this.CurrentDragHandle = null;
                this.NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.Transform | GraphicEditFlags.TransformScale);
                this.SetDrawingFinished(true);
            }
            else if (circleGraphics.CreationMode == CircleGraphics.Creation.Points)
            {
                // A release without a drawing handle starts a Points-mode drawing, anchoring the
                // first point at the release position.
                if (CurrentDragHandle == null)
                {
                    this.CurrentDragHandle = this.GetNextDrawingHandle();
                    if (this.CurrentDragHandle != null)
                    {
                        this.CurrentDragStartPoint = point;
                        this.initDragStartPoint = point;
                    }
                }
                else
                {
                    // A click that has not yet opened the circle to radius 3 re-anchors both start
                    // points at the release, and drawing continues. Only a release after a larger
                    // diameter finishes the circle.
                    if (circleGraphics.Radius < 3)
                    {
                        CurrentDragStartPoint = point;
                        this.initDragStartPoint = point;
                        return;
                    }
                    //  initialize the reference line.
                    circleGraphics.ReferenceLine.X1 = circleGraphics.CenterX;
                    circleGraphics.ReferenceLine.Y1 = circleGraphics.CenterY;
                    circleGraphics.ReferenceLine.X2 = circleGraphics.CenterX + circleGraphics.Radius;
                    circleGraphics.ReferenceLine.Y2 = circleGraphics.CenterY;
                    this.OperationMode = GraphicOperationMode.Editing;
                    this.CurrentDragHandle = null;
                    this.NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.Transform | GraphicEditFlags.TransformScale);
                    this.SetDrawingFinished(true);
                }
            }
            else if (circleGraphics.CreationMode == CircleGraphics.Creation.TaugentPoints)
            {
                // Only a right-button release finishes this mode; left releases leave the
                // collected points in place.
                if (e.ChangedButton == MouseButton.Right)
                {
                    CurrentDragHandle = null;
                    double cx = circleGraphics.CenterX;
                    double cy = circleGraphics.CenterY;
                    double radius = circleGraphics.Radius;
                    // The current centre and radius are handed in by reference and replaced with
                    // the fitted values from the collected points.
                    GeometryHelper.ApproxCircle(circleGraphics.CreationPoints, out cx, out cy, out radius);
                    // Emptied after the fit, so the next drawing in this mode starts with no
                    // leftover samples.
                    circleGraphics.CreationPoints.Clear();
                    circleGraphics.SetCircle(cx, cy, radius);
                    //initialize the reference line.
                    circleGraphics.ReferenceLine.X1 = circleGraphics.CenterX;
                    circleGraphics.ReferenceLine.Y1 = circleGraphics.CenterY;
                    circleGraphics.ReferenceLine.X2 = circleGraphics.CenterX + circleGraphics.Radius;
                    circleGraphics.ReferenceLine.Y2 = circleGraphics.CenterY;
                    this.OperationMode = GraphicOperationMode.Editing;
                    this.NotifyElementPropertyChanged(circleGraphics, GraphicEditFlags.Transform | GraphicEditFlags.TransformScale);
                    this.SetDrawingFinished(true);
                }
            }
        }

        /// <summary>
        /// Draws a circle graphic element.
        /// </summary>
        /// <param name="currentPoint">The current point.</param>
        private void DrawGraphicElement(ref Point currentPoint)
        {
            // Does nothing unless a circle is being drawn, so calls made while editing have no
            // effect.
            if (circleGraphics == null || this.OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }

            // Modifier keys are read directly from the keyboard on every move, so pressing or
            // releasing them mid-drag changes behaviour at once.
            bool IsShiftdown = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);

            bool IsSpaceDown = Keyboard.IsKeyDown(Key.Space);

            // By default, the anchor and the pointer are the two ends of a diameter. For example,
            // anchor (0,0) and pointer (6,8) give centre (3,4) and radius 5, which is the shape
            // Points mode keeps.
            Point center = new Point((initDragStartPoint.X + currentPoint.X) / 2, (initDragStartPoint.Y + currentPoint.Y) / 2);
            double radius = Math.Sqrt(Math.Pow(currentPoint.X - initDragStartPoint.X, 2) + Math.Pow(currentPoint.Y - initDragStartPoint.Y, 2)) / 2;

            // With Space held, the circle is panned instead of resized. The centre, the anchor
            // and, in OutIn and InOut modes, the reference line all shift by the incremental delta
            // while the radius is kept.
            if (IsSpaceDown)
            {
                var dx = currentPoint.X - CurrentDragStartPoint.X;
                var dy = currentPoint.Y - CurrentDragStartPoint.Y;
                initDragStartPoint.X += dx;
                initDragStartPoint.Y += dy;
                center.X = circleGraphics.CenterX + dx;
                center.Y = circleGraphics.CenterY + dy;
                // moving the circle by resetting the reference line
               if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn || circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
                {
                    circleGraphics.ReferenceLine.X1 += dx;
                    circleGraphics.ReferenceLine.Y1 += dy;
                    circleGraphics.ReferenceLine.X2 += dx;
                    circleGraphics.ReferenceLine.Y2 += dy;
                }
                radius = circleGraphics.Radius;
            }
            else
            {
                // With Shift held, the drag keeps the direction it had at the previous position
                // and only its length follows the pointer. For example, a previous drag of (3,4)
                // from the anchor and a new length of 10 put the point at anchor plus (6,8).
                if (IsShiftdown)
                {
                    // X direction vector
                    var xDirect = new Vector(1, 0);
                    var CurrentPt = this.CurrentDragStartPoint;
                    var current = new Vector(CurrentPt.X - initDragStartPoint.X, CurrentDragStartPoint.Y - initDragStartPoint.Y);
                    var dragvec = new Vector(currentPoint.X - initDragStartPoint.X, currentPoint.Y - initDragStartPoint.Y);
                    var angle = Vector.AngleBetween(current, xDirect);
                    currentPoint.X = initDragStartPoint.X + dragvec.Length * Math.Cos(angle * Math.PI / 180);
                    // Y is subtracted because AngleBetween is measured from the previous drag to
                    // the x axis, which is the negative of the drag's own angle.
                    currentPoint.Y = initDragStartPoint.Y - dragvec.Length * Math.Sin(angle * Math.PI / 180);

                    center = new Point((initDragStartPoint.X + currentPoint.X) / 2, (initDragStartPoint.Y + currentPoint.Y) / 2);
                    radius = Math.Sqrt(Math.Pow(currentPoint.X - initDragStartPoint.X, 2) + Math.Pow(currentPoint.Y - initDragStartPoint.Y, 2)) / 2;
                }
                if (circleGraphics.CreationMode == CircleGraphics.Creation.OutIn)
                {
                    // In OutIn mode, the anchor is the centre and the full drag length is the
                    // radius. Anchor (0,0) and pointer (6,8) give centre (0,0), radius 10, and a
                    // reference line from (0,0) to (6,8).
                    center = initDragStartPoint;
                    radius *= 2;

                    //  initialize the reference line.
                    circleGraphics.ReferenceLine.X1 = center.X;
                    circleGraphics.ReferenceLine.Y1 = center.Y;
                    circleGraphics.ReferenceLine.X2 = currentPoint.X;
                    circleGraphics.ReferenceLine.Y2 = currentPoint.Y;
                }
                else if (circleGraphics.CreationMode == CircleGraphics.Creation.InOut)
                {
                    // In InOut mode, the pointer is the centre and the anchor lies on the rim. The
                    // same drag gives centre (6,8), radius 10, and a reference line from (6,8)
                    // back to (0,0).
                    center = currentPoint;
                    radius *= 2;
                    //  initialize the reference line.
                    circleGraphics.ReferenceLine.X2 = initDragStartPoint.X;
                    circleGraphics.ReferenceLine.Y2 = initDragStartPoint.Y;
                    circleGraphics.ReferenceLine.X1 = center.X;
                    circleGraphics.ReferenceLine.Y1 = center.Y;
                }
            }
            // Applied on every accepted move, so the circle tracks the pointer continuously during
            // the drag.
            circleGraphics.SetCircle(center.X, center.Y, radius);
        }

        /// <summary>
        /// Resizes the circle from a corner handle by scaling it uniformly about its centre.
        /// Nothing happens unless both the dragged handle and its opposite exist on the circle.
        /// </summary>
        private void MoveResizeCornerHandle(int startHandleIndex, int endHandleIndex, Point dragStartPoint, double dx, double dy)
        {
            Handle startHandle = GetHandle(startHandleIndex);
            Handle endHandle = GetHandle(endHandleIndex);
            if (startHandle != null && endHandle != null)
            {
                Point opposite = new Point(circleGraphics.CenterX, circleGraphics.CenterY);
                Point t3 = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                Vector v1 = Point.Subtract(dragStartPoint, opposite);
                Vector v2 = Point.Subtract(t3, opposite);
                // One axis ratio of new to old offset from the centre is used for both axes, so
                // the circle stays a circle.
                double scaleX = 1.0;
                double scaleY = 1.0;
                if (Math.Abs(dx) > Math.Abs(dy))
                {
                    if (v1.X != 0)
                    {
                        scaleX = v2.X / v1.X;
                    }
                    else
                    {
                        scaleX = v2.X;
                    }
                    scaleY = scaleX;
                }
                else
                {
                    if (v1.Y != 0)
                    {
                        scaleY = v2.Y / v1.Y;
                    }
                    else
                    {
                        scaleY = v2.Y;
                    }
                    scaleX = scaleY;
                }

                // A zero factor is replaced by 1, which leaves the size unchanged instead of
                // collapsing the circle to a point.
                if (scaleX == 0)
                {
                    scaleX = 1;
                    scaleY = 1;
                }

                // The scale is centred on the circle's centre, so the centre stays put while the
                // radius changes by the factor.
                ScaleTransform scaleTransform = new ScaleTransform(scaleX, scaleY, opposite.X, opposite.Y);
                circleGraphics.Transform(scaleTransform);
            }
        }

        /// <summary>
        /// Resizes the circle from a side handle, using the Y ratio for top and bottom handles and
        /// the X ratio for left and right handles. For example, centre (100,100), a drag from
        /// (130,100) with dx 15 gives v1 (30,0), v2 (45,0) and factor 1.5, so radius 30 becomes 45.
        /// </summary>
        private void MoveResizeSideHandle(Orientation orientation, int startHandleIndex, int endHandleIndex, Point dragStartPoint, double dx, double dy)
        {
            Handle startHandle = GetHandle(startHandleIndex);
            Handle endHandle = GetHandle(endHandleIndex);
            if (startHandle != null && endHandle != null)
            {
                Point opposite = new Point(circleGraphics.CenterX, circleGraphics.CenterY);
                Point t1 = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                Vector v1 = Point.Subtract(dragStartPoint, opposite);
                Vector v2 = Point.Subtract(t1, opposite);
                double scaleX = 1.0;
                double scaleY = 1.0;
                if (orientation == Orientation.Vertical)
                {
                    if (v1.Y != 0)
                    {
                        scaleY = v2.Y / v1.Y;
                    }
                    else
                    {
                        // When the press lies level with the centre, the old offset is zero, so
                        // the raw new offset is used as the factor instead of a ratio.
                        scaleY = v2.Y;
                    }
                    scaleX = scaleY;
                }
                else
                {
                    if (v1.X != 0)
                    {
                        scaleX = v2.X / v1.X;
                    }
                    else
                    {
                        scaleX = v2.X;
                    }
                    scaleY = scaleX;
                }

                // As with corner handles, a zero factor falls back to 1, so the radius never
                // becomes zero.
                if (scaleX == 0)
                {
                    scaleX = 1;
                    scaleY = 1;
                }

                ScaleTransform scaleTransform = new ScaleTransform(scaleX, scaleY, opposite.X, opposite.Y);
                circleGraphics.Transform(scaleTransform);
            }
        }

        /// <summary>
        /// Searches the circle's current handles for the one whose OwnerContext equals the given
        /// position code. It returns the first match, or null when there is none or the collection
        /// is null.
        /// </summary>
        private Handle GetHandle(int handleIndex)
        {
            HandleCollection myhandles = circleGraphics.GetHandles();
            if (myhandles != null)
            {
                foreach (var handle in myhandles)
                {
                    if ((int)handle.OwnerContext == handleIndex)
                    {
                        return handle;
                    }
                }
            }
            return null;
        }
    }
}
