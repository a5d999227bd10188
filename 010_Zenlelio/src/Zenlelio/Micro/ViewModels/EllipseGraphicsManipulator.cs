/*
 * Lets the user draw an ellipse by dragging, then move it or resize it through nine grid handles,
 * reading Alt, Shift and Space from the keyboard on every mouse move. Mouse down caches the
 * ellipse's bounding box and its height-to-width ratio. Each move takes the step since the last
 * pointer position and either redraws the ellipse from the drag's first point or passes the step
 * to MoveHandleCore. MoveHandleCore sends corner handles to MoveCornerHandleWithKeyDown and edge
 * handles to MoveHandleWithKeyDown, which both call SetEllipse and return their points, and those
 * points are written back into the cached bounds for the next step. Mouse up ends drawing and
 * gives a plain click a default size.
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
    [GraphicManipulatorAttribute("EllipseGraphicsManipulator", "|EllipseGraphics|")]
    public class EllipseGraphicsManipulator : GraphicManipulator
    {
        #region Fields

        /// <summary>
        /// Handle codes kept in a handle's OwnerContext; codes 1 to 9 run row by row over a 3 by 3
        /// grid on the bounding box, so 5 is its centre, 0 the ellipse's interior and -1 the
        /// drawing handle.
        /// </summary>
        private const int DRAWING_HANDLE             = -1;
        private const int INNER_HANDLE               = 0;
        private const int CORNER_TOP_LEFT_HANDLE     = 1;
        private const int VERTICAL_TOP_HANDLE        = 2;
        private const int CORNER_TOP_RIGHT_HANDLE    = 3;
        private const int HORIZONTAL_LEFT_HANDLE     = 4;
        private const int CENTER_HANDLE              = 5;
        private const int HORIZONTAL_RIGHT_HANDLE    = 6;
        private const int CORNER_BOTTOM_LEFT_HANDLE  = 7;
        private const int VERTICAL_BOTTOM_HANDLE     = 8;
        private const int CORNER_BOTTOM_RIGHT_HANDLE = 9;

        /// <summary>
        /// Drawing counts as a plain click when both radii are still below this value at mouse up.
        /// </summary>
        private const double MIN_DRAWN_RADIUS        = 3;

        private EllipseGraphics ellipseGraphics   = null;  //!< Ellipse graphics

        private Point           initDragStartPoint;        //!< The start point of the initial drag

        /// <summary>
        /// Bounding box cached at mouse down and rewritten after each resize step, so every step
        /// starts from where the last one left the box; after a drag past the opposite side a
        /// "left" value can exceed its "right" value, and the helpers cope with that by working
        /// from absolute sizes.
        /// </summary>
        private double          ellipseBoundsLeft         = 0;
        private double          ellipseBoundsTop          = 0;
        private double          ellipseBoundsRight        = 0;
        private double          ellipseBoundsBottom       = 0;
        /// <summary>
        /// Signed width and height; MoveHandleWithKeyDown rewrites them on each edge step and reads
        /// their signs when Shift keeps the ratio.
        /// </summary>
        private double          ellipseBoundsWidth        = 0;
        private double          ellipseBoundsHeight       = 0;
        /// <summary>
        /// Height divided by width at mouse down, or -1 when the width was zero; both resize
        /// helpers return without change when it is 0.
        /// </summary>
        private double          ellipseBoundsHeightWidthRatio = 1;
        #endregion Fields

        #region Constructors

        public EllipseGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // Null when the element is not an EllipseGraphics, and every handler checks for that
            // before using it.
            ellipseGraphics = graphicElement as EllipseGraphics;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets the handle for next drawing operation.
        /// </summary>
        /// <returns>The handle.</returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            // The drawing handle's code -1 lies outside 0 to 9, so MoveHandleCore's switch ignores
            // it; drawing goes through DrawGraphicElement instead.
            if (ellipseGraphics != null)
            {
                return new Handle(ellipseGraphics, DRAWING_HANDLE, null, Cursors.SizeNWSE);
            }

            return null;
        }

        /// <summary>
        /// Determines whether a handle is a moving handle specified in the GraphicManipulator class.
        /// </summary>
        /// <param name="handle">The handle to be determined.</param>
        /// <returns>true if type of the specified handle belongs to this GraphicManipulator, otherwise, false.</returns>
        protected override bool IsMovingHandleCore(Handle handle)
        {
            // Only the interior and centre handles of this element count as moving handles; the
            // eight border handles resize.
            if (handle != null && handle.Owner == this.Element)
            {
                int handleCode = ( int )handle.OwnerContext;
                if (handleCode == INNER_HANDLE || handleCode == CENTER_HANDLE) 
                {
                    return true;
                }
            }

            return false;
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero step returns early, so a pointer that did not move notifies no change.
            if (ellipseGraphics == null || handle == null || (dx == 0 && dy == 0))
            {
                return;
            }

            int ownerContext = ( int )handle.OwnerContext;

            switch (ownerContext)
            {
                case INNER_HANDLE:
                case CENTER_HANDLE:
                    {
                        // Translating keeps both radii, so only GEOMETRY is reported, while the
                        // resize cases report BOUNDING_BOX.
                        ellipseGraphics.SetEllipse(ellipseGraphics.CenterX + dx, ellipseGraphics.CenterY + dy,
                           ellipseGraphics.RadiusX, ellipseGraphics.RadiusY);
                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.GEOMETRY);
                    }

                    break;
                case CORNER_TOP_LEFT_HANDLE:
                    {
                        // The dragged corner and the opposite corner come from the cached bounds;
                        // both are written back because with Alt the helper moves the opposite
                        // corner as well.
                        Point topLeft     = new Point(ellipseBoundsLeft, ellipseBoundsTop);
                        Point bottomRight = new Point(ellipseBoundsRight, ellipseBoundsBottom);

                        MoveCornerHandleWithKeyDown(ref topLeft, ref bottomRight, dx, dy, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsTop    = topLeft.Y;
                        ellipseBoundsBottom = bottomRight.Y;
                        ellipseBoundsLeft   = topLeft.X;
                        ellipseBoundsRight  = bottomRight.X;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case VERTICAL_TOP_HANDLE:
                    {
                        // Both edge midpoints share one X, so the helper sees a purely vertical
                        // step.
                        Point topCenter    = new Point((ellipseBoundsLeft + ellipseBoundsRight) / 2, ellipseBoundsTop   );
                        Point bottomCenter = new Point((ellipseBoundsLeft + ellipseBoundsRight) / 2, ellipseBoundsBottom);

                        MoveHandleWithKeyDown(ref topCenter, ref bottomCenter, 0, dy, ellipseBoundsHeightWidthRatio);
                        ellipseBoundsTop    = topCenter.Y;
                        ellipseBoundsBottom = bottomCenter.Y;
                        // Left and right are re-read from the ellipse the helper just set, because
                        // with Shift it changes the width to keep the ratio.
                        ellipseBoundsLeft   = ellipseGraphics.CenterX - ellipseGraphics.RadiusX;
                        ellipseBoundsRight  = ellipseGraphics.CenterX + ellipseGraphics.RadiusX;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case CORNER_TOP_RIGHT_HANDLE:
                    {
                        // Dragging the top-right corner anchors the bottom-left one, and all four
                        // bounds are rewritten from the two returned points.
                        Point topRight   = new Point(ellipseBoundsRight, ellipseBoundsTop);
                        Point bottomLeft = new Point(ellipseBoundsLeft , ellipseBoundsBottom);

                        MoveCornerHandleWithKeyDown(ref topRight, ref bottomLeft, dx, dy, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsRight  = topRight.X;
                        ellipseBoundsTop    = topRight.Y;
                        ellipseBoundsLeft   = bottomLeft.X;
                        ellipseBoundsBottom = bottomLeft.Y;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case HORIZONTAL_LEFT_HANDLE:
                    {
                        // Both midpoints share one Y, so only the width changes unless Shift keeps
                        // the ratio; top and bottom are then re-read from the ellipse.
                        Point leftCenter  = new Point(ellipseBoundsLeft, (ellipseBoundsTop + ellipseBoundsBottom) / 2);
                        Point rightCenter = new Point(ellipseBoundsRight, (ellipseBoundsTop + ellipseBoundsBottom) / 2);

                        MoveHandleWithKeyDown(ref leftCenter, ref rightCenter, dx, 0, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsLeft  = leftCenter.X;
                        ellipseBoundsRight = rightCenter.X;
                        ellipseBoundsTop    = ellipseGraphics.CenterY - ellipseGraphics.RadiusY;
                        ellipseBoundsBottom = ellipseGraphics.CenterY + ellipseGraphics.RadiusY;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case HORIZONTAL_RIGHT_HANDLE:
                    {
 
                        // Same as the left edge with the roles swapped: the right midpoint moves
                        // and the left one is the anchor.
                        Point rightCenter = new Point(ellipseBoundsRight, (ellipseBoundsTop + ellipseBoundsBottom) / 2);
                        Point leftCenter  = new Point(ellipseBoundsLeft, (ellipseBoundsTop + ellipseBoundsBottom) / 2);

                        MoveHandleWithKeyDown(ref rightCenter, ref leftCenter, dx, 0, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsRight = rightCenter.X;
                        ellipseBoundsLeft = leftCenter.X;
                        ellipseBoundsTop    = ellipseGraphics.CenterY - ellipseGraphics.RadiusY;
                        ellipseBoundsBottom = ellipseGraphics.CenterY + ellipseGraphics.RadiusY;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case CORNER_BOTTOM_LEFT_HANDLE:
                    {
                        Point bottomLeft = new Point(ellipseBoundsLeft, ellipseBoundsBottom);
                        Point topRight   = new Point(ellipseBoundsRight, ellipseBoundsTop);

                        MoveCornerHandleWithKeyDown(ref bottomLeft, ref topRight, dx, dy, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsLeft   = bottomLeft.X;
                        ellipseBoundsBottom = bottomLeft.Y;
                        ellipseBoundsRight  = topRight.X;
                        ellipseBoundsTop    = topRight.Y;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case VERTICAL_BOTTOM_HANDLE:
                    {
                        // Mirror of the top handle: the bottom midpoint moves and the top midpoint
                        // is the anchor.
                        Point bottomCenter = new Point((ellipseBoundsLeft + ellipseBoundsRight) / 2, ellipseBoundsBottom);
                        Point topCenter    = new Point((ellipseBoundsLeft + ellipseBoundsRight) / 2, ellipseBoundsTop   );

                        MoveHandleWithKeyDown(ref bottomCenter, ref topCenter, 0, dy, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsBottom = bottomCenter.Y;
                        ellipseBoundsTop = topCenter.Y;
                        ellipseBoundsLeft   = ellipseGraphics.CenterX - ellipseGraphics.RadiusX;
                        ellipseBoundsRight  = ellipseGraphics.CenterX + ellipseGraphics.RadiusX;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                case CORNER_BOTTOM_RIGHT_HANDLE:
                    {
                        Point bottomRight = new Point(ellipseBoundsRight, ellipseBoundsBottom);
                        Point topLeft     = new Point(ellipseBoundsLeft, ellipseBoundsTop);

                        MoveCornerHandleWithKeyDown(ref bottomRight, ref topLeft, dx, dy, ellipseBoundsHeightWidthRatio);

                        ellipseBoundsRight  = bottomRight.X;
                        ellipseBoundsBottom = bottomRight.Y;
                        ellipseBoundsLeft   = topLeft.X;
                        ellipseBoundsTop    = topLeft.Y;

                        NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.BOUNDING_BOX);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when the left mouse button is pressed down.
        /// </summary>
        /// <param name="point">The position of mouse relative to the modification plane in which the mouse left button is pressed.</param>
        /// <param name="e">A Windows.Input.MouseButtonEventArgs which information all the input events.</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            // Only a left-button press starts a drag; other buttons leave the cached bounds as
            // they were.
            if (ellipseGraphics == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // In drawing mode the press takes the drawing handle; in modifying mode it
                    // keeps whatever CurrentDragHandle already holds and only clears
                    // GeometryChanged for the new drag.
                    CurrentDragHandle = GetNextDrawingHandle();
                    break;
                case GraphicOperationMode.Modifying:
                    GeometryChanged = false;
                    break;
                default:
                    break;
            }

            if (CurrentDragHandle != null)
            {
                // initDragStartPoint is the drawing anchor (only Space shifts it), while
                // CurrentDragStartPoint advances on every move to give per-move steps.
                CurrentDragStartPoint = point;
                initDragStartPoint    = point;
            }


            // Caches the box the resize helpers start from: centre (50,40) with radii 10 and 5
            // gives left 40, top 35, right 60, bottom 45, width 20, height 10 and ratio 0.5.
            ellipseBoundsLeft   = ellipseGraphics.CenterX - ellipseGraphics.RadiusX;
            ellipseBoundsTop    = ellipseGraphics.CenterY - ellipseGraphics.RadiusY;
            ellipseBoundsRight  = ellipseGraphics.CenterX + ellipseGraphics.RadiusX;
            ellipseBoundsBottom = ellipseGraphics.CenterY + ellipseGraphics.RadiusY;
            ellipseBoundsWidth  = ellipseGraphics.RadiusX*2;
            ellipseBoundsHeight = ellipseGraphics.RadiusY*2;
            // A zero width gives -1, which the helpers read as having no ratio; a zero height with
            // a nonzero width gives 0, which makes them return without resizing.
            ellipseBoundsHeightWidthRatio = (ellipseBoundsWidth != 0) ? ellipseBoundsHeight / ellipseBoundsWidth : -1;
        }

        /// <summary>
        /// Called when the mouse is moving.
        /// </summary>
        /// <param name="point">The position of mouse relative to the modification plane in which the mouse is moving.</param>
        /// <param name="e">A Windows.Input.MouseEventArgs which information all the input events.</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The step is measured from the previous pointer position, not from where the drag
            // began.
            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;

            switch (OperationMode)
            {
                case GraphicOperationMode.Drawing:
                    // DrawGraphicElement runs before CurrentDragStartPoint is advanced below,
                    // because its Space branch needs the old position to find the step.
                    DrawGraphicElement(point);
                    break;
                case GraphicOperationMode.Modifying:
                    if (CurrentDragHandle != null)
                    {
                        if ((int)CurrentDragHandle.OwnerContext == INNER_HANDLE)
                        {
                            // GetHandleMoveStep may rewrite dx and dy for a move of the whole
                            // ellipse, and the rewritten values are also what the start point
                            // advances by below.
                            GetHandleMoveStep(ref dx, ref dy);
                        }
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                    }
                    break;
                default:
                    break;
            }
            // Advancing by the applied step rather than jumping to point carries any pointer
            // travel not applied in this step into the next one.
            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);

            if (dx != 0 || dy != 0)
            {
                GeometryChanged = true;
            }
        }

        /// <summary>
        /// Called when the left mouse button is up.
        /// </summary>
        /// <param name="point">The position of mouse relative to the modification plane in which the mouse left button is up.</param>
        /// <param name="e">A Windows.Input.MouseButtonEventArgs which information all the input events.</param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            // In modifying mode mouse up does nothing; it only finishes a drawing.
            if (ellipseGraphics == null || OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }

            // If the radii is too small, which means the tracking operation was just a
            // single mouse-click, then set the size to the default size.
            if (ellipseGraphics.RadiusX < MIN_DRAWN_RADIUS && ellipseGraphics.RadiusY < MIN_DRAWN_RADIUS)
            {
                // A reference element supplies the whole shape, which is then shifted so its
                // centre lands on the click point; without one, the default size is applied only
                // when IsShapeDefaultSizeUsed is set, and the centre stays where it is.
                if (this.ReferenceElement != null)
                {
                    ellipseGraphics.CopyAllPropertiesFrom(ReferenceElement);
                    TranslateTransform translate = new TranslateTransform(point.X - ellipseGraphics.CenterX, point.Y - ellipseGraphics.CenterY);
                    ellipseGraphics.Transform(translate);
                }
                else if (IsShapeDefaultSizeUsed)
                {
                    ellipseGraphics.SetEllipse(ellipseGraphics.CenterX, ellipseGraphics.CenterY, ellipseGraphics.DefaultSize.Width / 2, ellipseGraphics.DefaultSize.Height / 2);
                }
            }

            // Switching to modifying mode and dropping the handle ends the drawing, so later moves
            // take the modifying path.
            this.OperationMode = GraphicOperationMode.Modifying;
            CurrentDragHandle = null;

            NotifyElementPropertyChanged(ellipseGraphics, GraphicEditFlags.GEOMETRY | GraphicEditFlags.BOUNDING_BOX);

            SetDrawingFinished(true);
        }

        private void DrawGraphicElement(Point currentPoint)
        {
            if (ellipseGraphics == null || OperationMode != GraphicOperationMode.Drawing)
            {
                return;
            }

            // With no keys held, the anchor and the current point are opposite corners of the box:
            // anchor (0,0) and cursor (10,-4) give centre (5,-2), rx 5 and ry 2.
            Point center = new Point((initDragStartPoint.X + currentPoint.X) / 2, (initDragStartPoint.Y + currentPoint.Y) / 2);
            double rx    = Math.Abs(currentPoint.X - initDragStartPoint.X) / 2;
            double ry    = Math.Abs(currentPoint.Y - initDragStartPoint.Y) / 2;

            bool isAltDown    = Keyboard.IsKeyDown(Key.LeftAlt)   | Keyboard.IsKeyDown(Key.RightAlt);
            bool isShiftDown  = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);
            bool isSpaceDown  = Keyboard.IsKeyDown(Key.Space);

            // Space moves the ellipse by the step since the last move and shifts the anchor by the
            // same amount, so resizing carries on from the new place once Space is released; Shift
            // and Alt are ignored while it is held.
            if (isSpaceDown)
            {
                double deltaX = currentPoint.X - CurrentDragStartPoint.X;
                double deltaY = currentPoint.Y - CurrentDragStartPoint.Y;
                
                initDragStartPoint.X += deltaX;
                initDragStartPoint.Y += deltaY;
                ellipseGraphics.SetEllipse(ellipseGraphics.CenterX + deltaX, ellipseGraphics.CenterY + deltaY,
                    ellipseGraphics.RadiusX, ellipseGraphics.RadiusY);

                return;
            }

            if (isShiftDown)
            {
                // construct a circle
                double r = rx > ry ? rx : ry;
                rx = ry = r;

                // The larger radius is used for both, and the centre is set that far from the
                // anchor towards the cursor, so the anchor stays a corner of the circle's square:
                // in the example above r is 5 and the centre is (5,-5).
                center.X = initDragStartPoint.X + rx * Math.Sign(currentPoint.X - initDragStartPoint.X);
                center.Y = initDragStartPoint.Y + ry * Math.Sign(currentPoint.Y - initDragStartPoint.Y);
            }

            if (isAltDown)
            {
                // keep the center point of the starting point
                center.X = initDragStartPoint.X;
                center.Y = initDragStartPoint.Y;
                // Doubling makes the anchor-to-cursor distance the radius; with Shift also held,
                // the result is a circle of radius max(|dx|,|dy|) around the anchor.
                rx       *= 2;
                ry       *= 2;
            }
            
            ellipseGraphics.SetEllipse(center.X, center.Y, rx, ry);

            
        }

        private void MoveCornerHandleWithKeyDown(ref Point movePoint, ref Point refPoint, double dx, double dy, double heightWidthRatio)
        {
            // A ratio of 0 (zero height at mouse down) leaves the ellipse and both points
            // untouched.
            if(heightWidthRatio == 0)
            {
                return;
            }

            bool isAltDown   = Keyboard.IsKeyDown(Key.LeftAlt)   | Keyboard.IsKeyDown(Key.RightAlt );
            bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);
            // By default the opposite corner is the fixed anchor; with Alt the anchor becomes the
            // box's midpoint, so the box grows on both sides.
            Point center = refPoint;
            if (isAltDown)
            {
                // keep the center point of the starting point which is refPoint
                center = new Point((movePoint.X + refPoint.X) / 2, (movePoint.Y + refPoint.Y) / 2);
            }

            movePoint.X += dx;
            movePoint.Y += dy;

            // The vector runs from the moved corner to the anchor, so its signs flip when the
            // corner is dragged past the opposite side.
            Vector moveVector = new Vector(
                center.X - movePoint.X,
                center.Y - movePoint.Y);

            if (isShiftDown)
            {
                if( heightWidthRatio != -1) // have available ratio set.
                {
                    // Shift keeps the mouse-down ratio by taking the height from the horizontal
                    // extent and keeping the vertical direction: with ratio 0.5 a vector of
                    // (24,10) becomes (24,12).
                    moveVector.Y = Math.Abs(moveVector.X) * heightWidthRatio * Math.Sign(moveVector.Y);
                }
                else // no available ratio set, save previous ellipse shape
                {

                    // With no ratio both components get the larger magnitude, each keeping its
                    // sign, which gives a circle: (24,10) becomes (24,24).
                    moveVector.Y = Math.Abs(moveVector.X) > Math.Abs(moveVector.Y) ?
                        Math.Abs(moveVector.X) * Math.Sign(moveVector.Y) :
                        Math.Abs(moveVector.Y) * Math.Sign(moveVector.Y);

                    moveVector.X = Math.Abs(moveVector.Y) * Math.Sign(moveVector.X);

                }
            }

            if (isAltDown)
            {
                // With Alt the opposite corner is mirrored through the centre, and the vector is
                // doubled so it spans the full box.
                refPoint.X = center.X + moveVector.X;
                refPoint.Y = center.Y + moveVector.Y;
                moveVector *= 2;
            }

            // The moved corner is re-derived from the vector, which snaps it onto the Shift
            // constraint; the caller stores both points as the new bounds.
            movePoint.X = refPoint.X - moveVector.X;
            movePoint.Y = refPoint.Y - moveVector.Y;

            // The centre is the smaller corner plus half the span on each axis. Dragging the
            // top-left of box (40,35)-(60,45) by (-4,-2) gives corners (36,33) and (60,45), vector
            // (24,12), centre (48,39) and radii 12 and 6.
            ellipseGraphics.SetEllipse((movePoint.X < refPoint.X) ? (movePoint.X + Math.Abs(moveVector.X) / 2) : (refPoint.X + Math.Abs(moveVector.X) / 2),
                (movePoint.Y < refPoint.Y) ? (movePoint.Y + Math.Abs(moveVector.Y) / 2) : (refPoint.Y + Math.Abs(moveVector.Y) / 2),
                Math.Abs(moveVector.X) / 2,
                Math.Abs(moveVector.Y) / 2);
        }

        private void MoveHandleWithKeyDown(ref Point movePoint, ref Point refPoint, double dx, double dy, double ellipseBoundsHeightWidthRatio)
        {
            // The ratio parameter hides the field of the same name; a ratio of 0 returns without
            // change.
            if (ellipseGraphics == null || ellipseBoundsHeightWidthRatio == 0)
            {
                return;
            }

            bool isAltDown = Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt);
            bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);
            // boundsMultiple is 2 with Alt because the vector then reaches only from the edge to
            // the centre, which is half the span.
            Point center     = refPoint;
            double boundsMultiple        = 1;   // Indicate whether it is the bounds of the ellipse need to change.

            if (isAltDown)
            {
                // keep the center point of the starting point which is refPoint
                center = new Point((movePoint.X + refPoint.X) / 2, (movePoint.Y + refPoint.Y) / 2);
                boundsMultiple = 2;
            }

            movePoint.X += dx;
            movePoint.Y += dy;

            Vector moveVector = new Vector(
                center.X - movePoint.X,
                center.Y - movePoint.Y);

            // The two points share one coordinate, so only the dragged axis has a nonzero vector
            // component; the other axis keeps the width or height left by earlier steps.
            ellipseBoundsWidth =  ( moveVector.X != 0 )? (refPoint.X - movePoint.X) : ellipseBoundsWidth;
            ellipseBoundsHeight = ( moveVector.Y != 0 )? (refPoint.Y - movePoint.Y) : ellipseBoundsHeight;

            if (isShiftDown)
            {
                if(ellipseBoundsHeightWidthRatio != -1) // have available ratio set.
                {
                    // On a vertical drag the height comes from the vector and the width follows
                    // from the ratio, keeping its sign: dragging the top of box (40,35)-(60,45) up
                    // by 4 with ratio 0.5 gives height 14, width 28, centre (50,38) and radii 14
                    // and 7.
                    if (moveVector.X == 0) // only in vertical direction
                    {
                        ellipseBoundsHeight = moveVector.Y * boundsMultiple;
                        ellipseBoundsWidth  = Math.Abs(ellipseBoundsHeight) * Math.Sign(ellipseBoundsWidth) / ellipseBoundsHeightWidthRatio;
                    }
                    else if (moveVector.Y == 0) // only in horizontal direction
                    {
                        ellipseBoundsWidth =  moveVector.X * boundsMultiple;
                        ellipseBoundsHeight = Math.Abs(ellipseBoundsWidth) * Math.Sign(ellipseBoundsHeight) * ellipseBoundsHeightWidthRatio;
                    }
                }
                else // neet set eillipse bounds directly by moveVector
                {
                    // With no ratio the width is set to zero and the height comes from the
                    // vertical component alone.
                    ellipseBoundsWidth = 0;
                    ellipseBoundsHeight = moveVector.Y * boundsMultiple;
                }
            }

            if (isAltDown) // keep moving upon center
            {
                // As in the corner case, Alt mirrors the anchor through the centre; the recomputed
                // span on the dragged axis then equals twice the vector.
                refPoint.X = center.X + moveVector.X;
                refPoint.Y = center.Y + moveVector.Y;

                ellipseBoundsWidth = (moveVector.X != 0) ? (refPoint.X - movePoint.X) : ellipseBoundsWidth;
                ellipseBoundsHeight = (moveVector.Y != 0) ? (refPoint.Y - movePoint.Y) : ellipseBoundsHeight;
            }

            // New center is ((refPoint.X + movePoint.X) / 2.0, (refPoint.Y + movePoint.Y) / 2.0).
            // New half size is (Math.Abs(ellipseBoundsWidth) / 2, Math.Abs(ellipseBoundsHeight) / 2)
            ellipseGraphics.SetEllipse((movePoint.X + refPoint.X) / 2.0, (movePoint.Y + refPoint.Y) / 2.0,
                Math.Abs(ellipseBoundsWidth) / 2, Math.Abs(ellipseBoundsHeight) / 2);

            // When both sizes have collapsed to zero they are reset to a small positive value, so
            // a later Shift step that takes their signs gets 1 instead of 0.
            if( ellipseBoundsWidth == 0 && ellipseBoundsHeight == 0 )
            {
                ellipseBoundsWidth  = 0.1;
                ellipseBoundsHeight = 0.1;
            }
        }

        #endregion Methods
    }
}
