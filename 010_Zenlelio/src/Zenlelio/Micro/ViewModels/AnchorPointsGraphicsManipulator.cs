/*
 * Draws a rectangular anchor-point region and edits it through eight edge and corner handles plus
 * a centre handle. The manipulator keeps its own four edge coordinates, which may cross during a
 * drag. After every change it writes the normalized box (smallest edge, absolute size) back to the
 * element. In drawing mode, a press takes the bottom-right handle, each move stretches the region
 * towards the cursor, and the release settles the size and switches to editing. In editing mode,
 * moves are passed to MoveHandle with the handle chosen by the base class. Both modes take deltas
 * from a drag start point that advances after every move.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// 支持新建
    /// </summary>
    [GraphicManipulator("AnchorPointsGraphicsManipulator", "|AnchorPointsGraphics|")]
    public class AnchorPointsGraphicsManipulator : GraphicManipulator
    {
        /// <summary>
        /// The four edges of the region as the user has dragged them; they may cross (left greater
        /// than right). The element's Left, Top, Width and Height always hold the normalized box
        /// computed from them.
        /// </summary>
        private double left;
        private double top;
        private double right;
        private double bottom;

        /// <summary>
        /// Null when the manipulated element is not an AnchorPointsGraphics; most methods then
        /// return early.
        /// </summary>
        private AnchorPointsGraphics splineAnchors;

        public AnchorPointsGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            splineAnchors = graphicElement as AnchorPointsGraphics;
            if (splineAnchors != null)
            {
                // Seed the edges from the element's current box so the first drag starts from its
                // real position.
                left = splineAnchors.Left;
                top = splineAnchors.Top;
                right = left + splineAnchors.Width;
                bottom = top + splineAnchors.Height;
            }
        }

        #region protected method
        protected override Handle GetNextDrawingHandleCore()
        {
            if (splineAnchors == null)
                return null;

            // The drawing handle is always the bottom-right corner, a circle of radius 5. While a
            // region is being created, its top-left corner stays put unless Alt is held.
            EllipseGeometry geometry = new EllipseGeometry(new Point(splineAnchors.Left + splineAnchors.Width,
                splineAnchors.Top + splineAnchors.Height), 5, 5);

            return new Handle(splineAnchors, GraphicHandleID.RectangleRightBottom, geometry, Cursors.SizeNWSE);
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (splineAnchors == null || handle == null)
                return;

            // OwnerContext is cast to GraphicHandleID. Each case moves only the edges that handle
            // controls, then rebuilds the element's box from the edge fields.
            GraphicHandleID id = (GraphicHandleID)handle.OwnerContext;
            switch (id)
            {
                // Left and Top take the smaller of the opposing edges and the size is their
                // absolute distance, so dragging past the opposite edge flips the box instead of
                // giving a negative size. With left=10, right=50 and dx=60 on a left handle, left
                // becomes 70, so Left=50 and Width=20.
                case GraphicHandleID.RectangleLeftTop:
                    left += dx; top += dy;
                    splineAnchors.Left = left < right ? left : right;
                    splineAnchors.Top = top < bottom ? top : bottom;
                    splineAnchors.Width = Math.Abs(right - left);
                    splineAnchors.Height = Math.Abs(bottom - top);
                    break;

                case GraphicHandleID.RectangleMiddleTop:
                    top += dy;
                    splineAnchors.Height = Math.Abs(bottom - top);
                    splineAnchors.Top = top < bottom ? top : bottom;
                    break;

                case GraphicHandleID.RectangleRightTop:
                    top += dy; right += dx;
                    splineAnchors.Top = top < bottom ? top : bottom;
                    splineAnchors.Left = left < right ? left : right;
                    splineAnchors.Width = Math.Abs(right - left);
                    splineAnchors.Height = Math.Abs(bottom - top);
                    break;

                case GraphicHandleID.RectangleLeftMiddle:
                    left += dx;
                    splineAnchors.Left = left < right ? left : right;
                    splineAnchors.Width = Math.Abs(right - left);
                    break;

                // Both centre ids move all four edges together and shift the element by the same
                // delta, leaving Width and Height unchanged.
                case GraphicHandleID.RectangleCenter:
                case GraphicHandleID.Center:
                    left += dx; top += dy;
                    right += dx; bottom += dy;
                    splineAnchors.Left += dx;
                    splineAnchors.Top += dy;
                    break;

                case GraphicHandleID.RectangleRightMiddle:
                    right += dx;
                    splineAnchors.Left = left < right ? left : right;
                    splineAnchors.Width = Math.Abs(right - left);
                    break;

                case GraphicHandleID.RectangleLeftBottom:
                    left += dx; bottom += dy;
                    splineAnchors.Left = left < right ? left : right;
                    splineAnchors.Top = top < bottom ? top : bottom;
                    splineAnchors.Width = Math.Abs(right - left);
                    splineAnchors.Height = Math.Abs(bottom - top);

                    break;

                case GraphicHandleID.RectangleMiddleBottom:
                    bottom += dy;
                    splineAnchors.Top = top < bottom ? top : bottom;
                    splineAnchors.Height = Math.Abs(bottom - top);
                    break;

                case GraphicHandleID.RectangleRightBottom:
                    right += dx;
                    bottom += dy;
                    splineAnchors.Left = left < right ? left : right;
                    splineAnchors.Top = top < bottom ? top : bottom;
                    splineAnchors.Width = Math.Abs(right - left);
                    splineAnchors.Height = Math.Abs(bottom - top);
                    break;

                default:
                    break;
            }
        }

        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            switch (OperationMode)
            {
                // 新建
                case GraphicOperationMode.Drawing:
                    // In drawing mode the drag always uses the bottom-right handle.
                    CurrentDragHandle = GetNextDrawingHandle();
                    break;
                // 编辑
                case GraphicOperationMode.Editing:
                    GeometryChanged = false;
                    break;
            }

            if (CurrentDragHandle != null)
            {
                CurrentDragStartPoint = point;
            }

            if (splineAnchors != null)
            {
                // Re-read the edges on every press, because the element's box may have changed
                // since the last drag, for example by the default size or the Shift square applied
                // on release. Stale fields would make the next move jump.
                left = splineAnchors.Left;
                top = splineAnchors.Top;
                right = left + splineAnchors.Width;
                bottom = top + splineAnchors.Height;
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The delta is measured from the last processed point, not from the press point,
            // because CurrentDragStartPoint is advanced after each move. GetHandleMoveStep may
            // adjust the delta, and when it returns false the move is dropped.
            double dx = point.X - CurrentDragStartPoint.X;
            double dy = point.Y - CurrentDragStartPoint.Y;

            if (!GetHandleMoveStep(ref dx, ref dy))
                return;

            // Rebuild the point from the possibly adjusted delta so drawing follows the same step
            // as editing.
            point.X = CurrentDragStartPoint.X + dx;
            point.Y = CurrentDragStartPoint.Y + dy;

            switch (OperationMode)
            {
                // 新建
                case GraphicOperationMode.Drawing:
                    DrawGraphicElement(point);
                    break;
                // 编辑
                case GraphicOperationMode.Editing:
                    if (CurrentDragHandle != null)
                    {
                        MoveHandle(CurrentDragHandle, CurrentDragStartPoint, dx, dy);
                    }
                    break;
            }

            CurrentDragStartPoint = new Point(CurrentDragStartPoint.X + dx, CurrentDragStartPoint.Y + dy);

            // GeometryChanged, cleared on an edit press, records whether the drag actually moved
            // the shape.
            if (dx != 0.0 || dy != 0.0)
            {
                GeometryChanged = true;
            }
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            // 只有新绘制完成才进行下面的判断
            if (OperationMode != GraphicOperationMode.Drawing)
                return;

            // 大小太小，自动赋默认值
            if (splineAnchors != null && splineAnchors.Width < 3 && splineAnchors.Height < 3)
            {
                // The default size is used only when both sides are under 3. A 2 by 1 click
                // becomes DefaultSize, while a 50 by 1 drag is kept.
                splineAnchors.Width = splineAnchors.DefaultSize.Width;
                splineAnchors.Height = splineAnchors.DefaultSize.Height;
            }

            // shift锁定为正方体
            KeyStates keyStates = Keyboard.GetKeyStates(Key.LeftShift) | Keyboard.GetKeyStates(Key.RightShift);
            // With Shift held, both sides take the larger one, so 40 by 25 becomes 40 by 40. Left
            // and Top are kept.
            if ((keyStates & KeyStates.Down) > 0)
            {
                double tmp = splineAnchors.Height > splineAnchors.Width ? splineAnchors.Height : splineAnchors.Width;
                splineAnchors.Height = splineAnchors.Width = tmp;
            }

            // Switching to editing and clearing the handle ends creation, so later presses edit
            // instead of draw.
            OperationMode = GraphicOperationMode.Editing;

            // 新建结束
            SetDrawingFinished(true);
            CurrentDragHandle = null;
        }

        #endregion protected method

        #region private method
        /// <summary>
        /// Moves the right and bottom edges to the cursor. The left and top edges stay where the
        /// press left them unless Alt is held.
        /// </summary>
        private void DrawGraphicElement(Point currentPoint)
        {
            if (splineAnchors == null || OperationMode != GraphicOperationMode.Drawing)
                return;

            KeyStates keyStates = Keyboard.GetKeyStates(Key.LeftAlt) | Keyboard.GetKeyStates(Key.RightAlt);

            double dx = currentPoint.X - right;
            double dy = currentPoint.Y - bottom;

            right = currentPoint.X;
            bottom = currentPoint.Y;

            // With Alt held, left and top move by the opposite delta so the centre stays fixed.
            // From left=right=100, moving the cursor to 130 gives dx=30, right=130 and left=70: a
            // box 60 wide centred on 100.
            if ((keyStates & KeyStates.Down) > 0)
            {
                left -= dx;
                top -= dy;
            }

            // Normalized like MoveHandleCore, so dragging up or left of the start still gives a
            // positive box.
            splineAnchors.Left = left < right ? left : right;
            splineAnchors.Top = top < bottom ? top : bottom;
            splineAnchors.Width = Math.Abs(right - left);
            splineAnchors.Height = Math.Abs(bottom - top);
        }

        #endregion private method
    }
}
