/*
 * Lets the mouse draw and reshape a rectangular histogram region. Four edge fields hold the
 * rectangle as raw coordinates, which can cross. They are loaded from the histogram when the
 * manipulator is built and on every press, then shifted by each drag delta. Every change is
 * written back as a normalized Left, Top, Width and Height. In draw mode a press takes the
 * bottom-right drawing handle, moves stretch the rectangle, and the release fixes a too-small
 * size, optionally squares it and switches to edit mode, where MoveHandleCore picks the edges to
 * change from the handle's OwnerContext.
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
    /// An element that is not HistogramGraphics leaves histogram null, and then the handle, move
    /// and draw methods return without doing anything.
    /// </summary>
    internal class HistogramGraphicsManipulator: GraphicManipulator
    {
        /// <summary>
        /// Working edges: left can pass right and top can pass bottom during a drag, while the
        /// histogram only receives the normalized rectangle.
        /// </summary>
        private double left;
        private double top;
        private double right;
        private double bottom;
        private HistogramGraphics histogram;

        public HistogramGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            this.histogram = graphicElement as HistogramGraphics;
            if (this.histogram != null)
            {
                this.left = this.histogram.Left;
                this.top = this.histogram.Top;
                this.right = this.left + this.histogram.Width;
                this.bottom = this.top + this.histogram.Height;
            }
        }
        #region GraphicManipulator
        protected override Handle GetNextDrawingHandleCore()
        {
            if (this.histogram == null) return null;

            // OwnerContext 9 is what MoveHandleCore treats as the bottom-right corner, so a new
            // drawing begins by dragging that corner; the circle of radius 5 sits on it.
            return new Handle(this.histogram, 9, 
                new EllipseGeometry(new Point(this.histogram.Left + this.histogram.Width, this.histogram.Top + this.histogram.Height), 5, 5),
                Cursors.SizeNWSE);
        }

        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            if (this.histogram == null || handle == null)
                return;

            // 1, 3, 7 and 9 move the top-left, top-right, bottom-left and bottom-right corners; 2,
            // 4, 6 and 8 move the top, left, right and bottom edges; 0 and 5 move the whole
            // rectangle. Any other value changes nothing.
            int type = (int)handle.OwnerContext;

            switch (type)
            {
                case 1:
                    this.left += dx;
                    this.top += dy;
                    // Smaller coordinate as Left and absolute difference as Width let a corner
                    // pass the opposite one: left dragged from 100 to 130 with right at 120 gives
                    // Left 120, Width 10.
                    this.histogram.Left = this.left < this.right ? this.left : this.right;
                    this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
                    this.histogram.Width = Math.Abs(this.right - this.left);
                    this.histogram.Height = Math.Abs(this.bottom - this.top);
                    break;

                case 2:
                    this.top += dy;
                    this.histogram.Height = Math.Abs(this.bottom - this.top);
                    this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
                    break;

                case 3:
                    this.top += dy;
                    this.right += dx;
                    this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
                    this.histogram.Left = this.left < this.right ? this.left : this.right;
                    this.histogram.Width = Math.Abs(this.right - this.left);
                    this.histogram.Height = Math.Abs(this.bottom - this.top);
                    break;

                case 4:
                    this.left += dx;
                    this.histogram.Left = this.left < this.right ? this.left : this.right;
                    this.histogram.Width = Math.Abs(this.right - this.left);
                    break;

                case 0:
                case 5:
                    this.left += dx;
                    this.top += dy;
                    this.right += dx;
                    this.bottom += dy;
                    // A pure move keeps the size, so the histogram is shifted by the same delta
                    // rather than recomputed.
                    this.histogram.Left += dx;
                    this.histogram.Top += dy;
                    break;

                case 6:
                    this.right += dx;
                    this.histogram.Left = this.left < this.right ? this.left : this.right;
                    this.histogram.Width = Math.Abs(this.right - this.left);
                    break;

                case 7:
                    this.left += dx;
                    this.bottom += dy;
                    this.histogram.Left = this.left < this.right ? this.left : this.right;
                    this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
                    this.histogram.Width = Math.Abs(this.right - this.left);
                    this.histogram.Height = Math.Abs(this.bottom - this.top);
                    break;

                case 8:
                    this.bottom += dy;
                    this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
                    this.histogram.Height = Math.Abs(this.bottom - this.top);
                    break;

                case 9:
                    this.right += dx;
                    this.histogram.Left = this.left < this.right ? this.left : this.right;
                    this.bottom += dy;
                    this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
                    this.histogram.Width = Math.Abs(this.right - this.left);
                    this.histogram.Height = Math.Abs(this.bottom - this.top);
                    break;
            }
        }
        #endregion
        #region MouseEvent
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawElement:
                    this.CurrentDragHandle = GetNextDrawingHandle();
                    break;
                case GraphicOperationMode.EditElement:
                    this.GeometryChanged = false;
                    break;
            }

            if (this.CurrentDragHandle != null)
                this.CurrentDragStartPoint = point;

            // Reloading on each press makes every drag start from the histogram's current values,
            // uncrossing edges left crossed by the previous drag.
            if (this.histogram != null)
            {
                this.left = this.histogram.Left;
                this.top = this.histogram.Top;
                this.right = this.left + this.histogram.Width;
                this.bottom = this.top + this.histogram.Height;
            }
        }

        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // Delta is measured from the last applied position, so each call passes an increment.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;
            // GetHandleMoveStep may change the delta through its ref parameters; on false the
            // start point is left as is, so the motion adds to the next event's delta.
            if (!this.GetHandleMoveStep(ref dx, ref dy))
                return;

            point.X = this.CurrentDragStartPoint.X + dx;
            point.Y = this.CurrentDragStartPoint.Y + dy;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawElement:
                    DrawGraphicElement(point);
                    break;
                case GraphicOperationMode.EditElement:
                    if (this.CurrentDragHandle != null)
                        MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    break;
            }
            // Advancing by the applied delta instead of jumping to the raw point carries any
            // trimmed remainder into the next move.
            this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);

            if (dx != 0 || dy != 0)
                this.GeometryChanged = true;
        }

        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            if (this.OperationMode != GraphicOperationMode.DrawElement)
                return;

            // handle handlePoint un-valid case
            if (this.histogram != null && this.histogram.Width < 3 && this.histogram.Height < 3)
            {
                // Only when both sides are under 3, as after a click without a drag, does the
                // region take DefaultSize; a thin region with one longer side is kept.
                this.histogram.Width = this.histogram.DefaultSize.Width;
                this.histogram.Height = this.histogram.DefaultSize.Height;
            }

            // shift to make it square
            byte shift = (byte)((byte)Keyboard.GetKeyStates(Key.LeftShift) | (byte)Keyboard.GetKeyStates(Key.RightShift));
            // KeyStates bit 1 is Down, so this holds while either Shift key is pressed; the longer
            // side wins, turning 40 by 25 into 40 by 40.
            if ((shift & 0x01) > 0)
            {
                double length = this.histogram.Height > this.histogram.Width ? this.histogram.Height : this.histogram.Width;
                this.histogram.Height = this.histogram.Width = length;
            }

            this.OperationMode = GraphicOperationMode.EditElement;
            this.CurrentDragHandle = null;
        }
        #endregion
        #region Helper
        private void DrawGraphicElement(Point currentPoint)
        {
            if (this.histogram == null || this.OperationMode != GraphicOperationMode.DrawElement)
                return;

            byte control = (byte)((byte)Keyboard.GetKeyStates(Key.LeftAlt) | (byte)Keyboard.GetKeyStates(Key.RightAlt));

            double dx = currentPoint.X - this.right;
            double dy = currentPoint.Y - this.bottom;

            this.right = currentPoint.X;
            this.bottom = currentPoint.Y;

            // With Alt held the opposite edges move the other way by the same amount, so the
            // rectangle grows about its center: left 100, right 150 and a cursor at x 160 give dx
            // 10 and left 90.
            if ((control & 0x01) > 0)
            {
                this.left -= dx;
                this.top -= dy;
            }
            this.histogram.Left = this.left < this.right ? this.left : this.right;
            this.histogram.Top = this.top < this.bottom ? this.top : this.bottom;
            this.histogram.Width = Math.Abs(this.right - this.left);
            this.histogram.Height = Math.Abs(this.bottom - this.top);
        }
        #endregion
    }

}
