/*
 * Turns mouse input into changes to a RectangleGraphics element. In Draw mode, a press, a series
 * of moves and a release create the rectangle from an anchor point. In Edit mode, dragging one of
 * the numbered handles moves, resizes or rotates it. OnMouseDownCore picks the drag handle,
 * records the anchor and the previous mouse point, and samples the height/width ratio;
 * OnMouseMoveCore turns each move into an increment and sends it either to DrawGraphicElement or
 * through MoveHandle; OnMouseUpCore finishes a draw and switches to Edit. In MoveHandleCore,
 * handle numbers 1 to 9 map to corners and side midpoints, 0 and 5 move the whole rectangle, and
 * 10 rotates it. Shift, Alt and Space are read from the keyboard on every move, so changing a
 * modifier mid-drag takes effect on the next move.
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
    /// 实现矩形图形的操作器。
    /// </summary>
    [GraphicManipulator("RectangleGraphicsManipulator", "|RectangleGraphics|ImageGraphics|MaskImageGraphics|RasterGraphics|RectRoiGraphics|")]
    public class RectangleGraphicsManipulator : GraphicManipulator
    {
        // Points where initial drag started
        /// <summary>
        /// 记录鼠标按下时的起始坐标点
        /// </summary>
        protected Point initDragStartPoint;
        // The default value of height width ratio is 1. The aspect ratio of the rectangles modified by handles is the same as original rectangles.
        // 矩形原始高宽比
        /// <summary>
        /// 记录矩形高宽比
        /// </summary>
        protected double heightWidthRatio = 1;

        /// <summary> 
        /// 矩形对象
        /// </summary>
        private RectangleGraphics alignedRectangle = null;

        /// <summary>
        /// 初始化 <see cref="RectangleGraphicsManipulator"/> 类的新实例并将其附加到指定的图形元素。
        /// </summary>
        /// <param name="graphicElement">待附加的图形元素。</param>
        public RectangleGraphicsManipulator(GraphicElement graphicElement)
            : base(graphicElement)
        {
            // The as-cast yields null for any element that is not a RectangleGraphics; most
            // methods then check this field and skip their work, and GetNextDrawingHandleCore
            // returns no handle.
            this.alignedRectangle = graphicElement as RectangleGraphics;
        }

        /// <summary>
        /// 获取绘制时使用的图形手柄。
        /// </summary>
        /// <returns>矩形右下角的手柄；如果没有矩形，则返回 <c>null</c>。</returns>
        protected override Handle GetNextDrawingHandleCore()
        {
            // In Draw mode OnMouseDownCore stores the drawing handle as CurrentDragHandle, and
            // only a non-null handle makes it record the start points. Number 9 is the
            // bottom-right case of MoveHandleCore, and the radius-5 circle sits on that corner.
            if (this.alignedRectangle == null)
            {
                return null;
            }
            //这个是移动鼠标新建矩形时用的句柄（右下角）
            return new Handle(
                this.alignedRectangle,
                9,
                new EllipseGeometry(new Point(this.alignedRectangle.Left + this.alignedRectangle.Width, this.alignedRectangle.Top + this.alignedRectangle.Height), 5, 5),
                Cursors.SizeNWSE);
        }

        /// <summary>
        /// 指定手柄是否会引起图形元素的移动。
        /// </summary>
        /// <param name="handle">待判断的手柄。</param>
        /// <returns>如果拖动指定的手柄会引起图形元素的移动，则返回 <c>true</c>。否则返回 <c>false</c>。</returns>
        protected override bool IsMovingHandleCore(Handle handle)
        {
            // 判断某句柄是否是用于整体移动矩形的句柄
            if ((handle != null) && (handle.Owner == this.Element))
            {
                // OwnerContext carries the handle number; for handles owned by this element the
                // cast expects a boxed int and would throw on anything else.
                int rectHandle = (int)handle.OwnerContext;
                // Both 0 and 5 translate the whole rectangle in MoveHandleCore; the other numbers
                // resize or rotate.
                if ((rectHandle == 0) || (rectHandle == 5))
                {
                    return true;
                }
            }

            // Also reached for null handles and for handles owned by another element.
            return false;
        }

        /// <summary>
        /// 移动指定的图形手柄。
        /// </summary>
        /// <param name="handle">待移动的手柄。</param>
        /// <param name="dragStartPoint">拖动手柄的起始位置。</param>
        /// <param name="dx">横坐标增量。</param>
        /// <param name="dy">纵坐标增量。</param>
        protected override void MoveHandleCore(Handle handle, Point dragStartPoint, double dx, double dy)
        {
            // A zero increment returns before GeometryChanged is set, so a move that lands on the
            // same point is not recorded as a change here.
            if (this.alignedRectangle == null || handle == null || (dx == 0 && dy == 0))
            {
                return;
            }

            // Each resize case passes the dragged point first and the opposite point second. The
            // helpers move only the first and keep the second (or, with Alt, the centre) as the
            // fixed reference.
            int rectHandle = (int)handle.OwnerContext;
            //rectHandle表明了那个句柄
            switch (rectHandle)
            {
                case 1:
                    {   //左上角
                        Point topLeft = this.alignedRectangle.Bounds.TopLeft;
                        Point bottomRight = this.alignedRectangle.Bounds.BottomRight;
                        // Top-left is dragged against bottom-right. Both are Point values read
                        // from Bounds, so the shape only changes through SetRectangle inside the
                        // helper.
                        MoveCornerHandleWithKeyDown(ref topLeft, ref bottomRight, dx, dy, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 2:
                    {   //上边中间
                        Point topPoint = new Point(this.alignedRectangle.CenterX, this.alignedRectangle.Bounds.Top);
                        Point bottomPoint = new Point(this.alignedRectangle.CenterX, this.alignedRectangle.Bounds.Bottom);
                        // Only dy is passed, so the top edge moves vertically and the width is
                        // kept unless Shift scales it from the ratio.
                        MoveSideHandleWithKeyDown(ref topPoint, ref bottomPoint, 0, dy, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 3:
                    {   //右上角
                        Point topRight = this.alignedRectangle.Bounds.TopRight;
                        Point bottomLeft = this.alignedRectangle.Bounds.BottomLeft;
                        MoveCornerHandleWithKeyDown(ref topRight, ref bottomLeft, dx, dy, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 4:
                    {   //左边中间
                        Point leftPoint = new Point(this.alignedRectangle.Bounds.Left, this.alignedRectangle.CenterY);
                        Point rightPoint = new Point(this.alignedRectangle.Bounds.Right, this.alignedRectangle.CenterY);
                        // The left midpoint is dragged against the right one; dy is dropped, so
                        // only the width changes unless Shift is held.
                        MoveSideHandleWithKeyDown(ref leftPoint, ref rightPoint, dx, 0, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 0:
                case 5:
                    //整体移动
                    this.alignedRectangle.SetRectangle(
                        this.alignedRectangle.Bounds.Left + dx,
                        this.alignedRectangle.Bounds.Top + dy,
                        this.alignedRectangle.Bounds.Width,
                        this.alignedRectangle.Bounds.Height);
                    // Translation keeps width and height and reports only a position change.
                    this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Position);
                    break;
                case 6:
                    {   //右边中间
                        // Despite the variable names, the right midpoint is passed first, so the
                        // right edge moves and the left edge stays fixed.
                        Point leftPoint = new Point(this.alignedRectangle.Bounds.Right, this.alignedRectangle.CenterY);
                        Point rightPoint = new Point(this.alignedRectangle.Bounds.Left, this.alignedRectangle.CenterY);
                        MoveSideHandleWithKeyDown(ref leftPoint, ref rightPoint, dx, 0, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 7:
                    {   //左下角
                        Point bottomLeft = this.alignedRectangle.Bounds.BottomLeft;
                        Point topRight = this.alignedRectangle.Bounds.TopRight;
                        MoveCornerHandleWithKeyDown(ref bottomLeft, ref topRight, dx, dy, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 8:
                    {   //下边中间
                        Point topPoint = new Point(this.alignedRectangle.CenterX, this.alignedRectangle.Bounds.Bottom);
                        // The bottom midpoint is the moving point and the top midpoint is the
                        // fixed one.
                        Point bottomPoint = new Point(this.alignedRectangle.CenterX, this.alignedRectangle.Bounds.Top);
                        MoveSideHandleWithKeyDown(ref topPoint, ref bottomPoint, 0, dy, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 9:
                    { //右下角
                        Point topLeft = this.alignedRectangle.Bounds.TopLeft;
                        Point bottomRight = this.alignedRectangle.Bounds.BottomRight;
                        // Bottom-right moves against top-left; this is the same number
                        // GetNextDrawingHandleCore gives its handle.
                        this.MoveCornerHandleWithKeyDown(ref bottomRight, ref topLeft, dx, dy, this.heightWidthRatio);
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
                case 10: //旋转
                    {
                        Point center = new Point(this.alignedRectangle.CenterX, this.alignedRectangle.CenterY);
                        // The current pointer is rebuilt from the previous point plus the
                        // increment, so the angle is the turn between the previous and current
                        // pointer directions as seen from the centre.
                        Point newPoint = new Point(dragStartPoint.X + dx, dragStartPoint.Y + dy);
                        Vector vectOriginal = Point.Subtract(center, dragStartPoint);
                        Vector vect = Point.Subtract(center, newPoint);

                        // 角度为正时，是逆时针，为负时为顺时针
                        double rect_new_rotation = Vector.AngleBetween(vectOriginal, vect);

                        // Vector.AngleBetween returns signed degrees, which are added to the
                        // current rotation. C# % keeps the sign of the dividend: 350 + 20 gives
                        // 10, but 10 - 30 gives -20 and needs the correction below.
                        double newRotate = (this.alignedRectangle.Rotation + rect_new_rotation) % 360;

                        //控制旋转角度为正角度
                        if (newRotate < 0)
                        {
                            // Brings negative results into the range 0 to 360, so -20 becomes 340.
                            newRotate = 360 + newRotate;
                        }

                        this.alignedRectangle.Rotation = newRotate;
                        this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Size);
                    }
                    break;
            }

            // 已经发生了形状的修改
            this.GeometryChanged = true;
        }

        /// <summary>
        /// 实现鼠标按下行为。
        /// </summary>
        /// <param name="point">鼠标的当前位置。</param>
        /// <param name="e">相关鼠标事件的状态信息。</param>
        protected override void OnMouseDownCore(Point point, MouseEventArgs e)
        {
            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    // In Draw mode every press starts from a fresh drawing handle, replacing any
                    // earlier drag handle.
                    this.CurrentDragHandle = this.GetNextDrawingHandle();
                    break;

                case GraphicOperationMode.EditGraphics:
                    // Each edit press starts with the change flag cleared, so only moves after
                    // this press can set it.
                    this.GeometryChanged = false;
                    break;

                default:
                    break;
            }

            // 有拖动的句柄时，记录拖动的起始坐标点
            if (this.CurrentDragHandle != null)
            {
                // CurrentDragStartPoint is advanced on every move and always holds the previous
                // point. initDragStartPoint stays at the press position as the anchor
                // DrawGraphicElement measures from; only Space shifts it.
                this.CurrentDragStartPoint = point;
                this.initDragStartPoint = point;
            }

            //计算矩形高宽比，提供移动句柄时使用
            if (this.alignedRectangle != null)
            {
                // Sampled once per press, so Shift keeps the proportions the shape had before the
                // drag rather than those of intermediate sizes; 50 / 100 gives 0.5. A zero width
                // gives -1 as a marker. A zero height gives 0, which makes both resize helpers
                // return without change.
                this.heightWidthRatio = (this.alignedRectangle.Width != 0) ? (this.alignedRectangle.Height / this.alignedRectangle.Width) : -1;
            }
        }

        /// <summary>
        /// 实现鼠标移动行为。
        /// </summary>
        /// <param name="point">鼠标的当前位置。</param>
        /// <param name="e">相关鼠标事件的状态信息。</param>
        protected override void OnMouseMoveCore(Point point, MouseEventArgs e)
        {
            // The increment is measured from the previous processed point, not from the press.
            double dx = point.X - this.CurrentDragStartPoint.X;
            double dy = point.Y - this.CurrentDragStartPoint.Y;

            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    this.DrawGraphicElement(point);
                    break;

                case GraphicOperationMode.EditGraphics:
                    if (this.CurrentDragHandle != null)
                    {
                        // Only handle 0 goes through GetHandleMoveStep, which receives dx and dy
                        // by reference and can change them; handle 5 moves by the raw increment.
                        if ((int)this.CurrentDragHandle.OwnerContext == 0)
                        {
                            this.GetHandleMoveStep(ref dx, ref dy);
                        }

                        this.MoveHandle(this.CurrentDragHandle, this.CurrentDragStartPoint, dx, dy);
                    }

                    break;

                default:
                    break;
            }

            // Advancing by the possibly adjusted increment, instead of assigning point, keeps any
            // remainder. If dx of 7 were cut to 5, the start moves 5 and the leftover 2 becomes
            // part of the next increment. In Draw mode, or with no handle, this equals point.
            this.CurrentDragStartPoint = new Point(this.CurrentDragStartPoint.X + dx, this.CurrentDragStartPoint.Y + dy);

            // This is set in Draw mode too, on any nonzero increment.
            if ((dx != 0) || (dy != 0))
            {
                this.GeometryChanged = true;
            }
        }

        /// <summary>
        /// 实现鼠标弹起行为。
        /// </summary>
        /// <param name="point">鼠标的当前位置。</param>
        /// <param name="e">相关鼠标事件的状态信息。</param>
        protected override void OnMouseUpCore(Point point, MouseButtonEventArgs e)
        {
            switch (this.OperationMode)
            {
                case GraphicOperationMode.DrawGraphics:
                    if (this.alignedRectangle != null)
                    {
                        // Both sides under 3 means a click rather than a drag; a thin rectangle
                        // such as 2 by 100 is kept as drawn.
                        if ((this.alignedRectangle.Width < 3) && (this.alignedRectangle.Height < 3))
                        {
                            // A reference element takes precedence over the default size.
                            // Otherwise the default size is centred on the tiny rectangle's
                            // top-left, which after a click lies at the press point.
                            if (this.ReferenceElement != null)
                            {
                                // obtain the position and size from reference element.
                                this.alignedRectangle.CopyAllPropertiesFrom(this.ReferenceElement);

                                // apply the new position
                                TranslateTransform transform = new TranslateTransform((point.X - (this.alignedRectangle.Left + (this.alignedRectangle.Width / 2))), (point.Y - (this.alignedRectangle.Top + (this.alignedRectangle.Height / 2))));
                                // The offset moves the copied shape's centre onto the release
                                // point. A copy at left 10, top 10, width 40, height 20, released
                                // at (100, 100), is translated by (70, 80).
                                this.alignedRectangle.Transform(transform);
                            }
                            else if (this.IsShapeDefaultSizeUsed)
                            {
                                // In the picture manipulator usage, the mouse click used the default picture size.
                                this.alignedRectangle.SetRectangle(this.alignedRectangle.Left - (this.alignedRectangle.DefaultSize.Width / 2.0), this.alignedRectangle.Top - (this.alignedRectangle.DefaultSize.Height / 2.0), this.alignedRectangle.DefaultSize.Width, this.alignedRectangle.DefaultSize.Height);
                            }
                        }
                    }

                    // Switching to Edit and clearing the handle happens whether or not the click
                    // was expanded, so the next press edits instead of drawing.
                    this.OperationMode = GraphicOperationMode.EditGraphics;
                    this.CurrentDragHandle = null;
                    this.NotifyElementPropertyChanged(this.alignedRectangle, GraphicEditFlags.Position | GraphicEditFlags.Size);
                    this.SetDrawingFinished(true); //绘制完毕
                    break;

                case GraphicOperationMode.EditGraphics:
                    // revert back to default cursor after mouse up
                    this.Container.Cursor = null;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 拖动矩形的角句柄来修改矩形。按住Alt时对角句柄以矩形中心对称移动，按住Shift时保持高宽比。
        /// </summary>
        /// <param name="point1">一个句柄，如左上</param>
        /// <param name="point2"> 对角的另一个句柄，如右下</param>
        /// <param name="dx"> x方向移动量</param>
        /// <param name="dy">y方向移动量</param>
        /// <param name="heightWidthRatio">高宽比</param>
        protected void MoveCornerHandleWithKeyDown(ref Point point1, ref Point point2, double dx, double dy, double heightWidthRatio)
        {
            // the new bounds is a line(heightWidthRatio == 0)
            if (heightWidthRatio == 0)
            {
                // A zero ratio comes from a zero height at press time, and the corner is then left
                // unchanged.
                return;
            }

            // 按住alt移动句柄时，以矩形中心对称移动
            // whether alt key is pressed or not.
            bool isAltPressed = Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt);

            // 按住shift移动矩形时，矩形保持相同高宽比
            // whether shift key is pressed or not
            bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);

            // Without Alt the opposite corner stays put; with Alt the centre stays put and both
            // corners move.
            Point startPoint = point2;
            if (isAltPressed)
            {
                // 按住Alt时，以矩形中心作为计算的起点，使对角句柄始终对称移动
                startPoint = new Point((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);
            }

            // point1 moves first, so the vector is the new size measured from the fixed point.
            // Rect 0,0,100,50 with its bottom-right dragged by (20, 0) gives point1 (120, 50) and
            // vector (-120, -50).
            point1.X += dx;
            point1.Y += dy;

            //用保持不变的点做为起始来计算移动句柄后矩形的宽和高
            Vector newVector = new Vector(startPoint.X - point1.X, startPoint.Y - point1.Y);

            //按住了shift，保持矩形高宽比
            if (isShiftPressed)
            {
                // Here the height follows the width. Continuing the example with ratio 0.5, Y
                // becomes 120 × 0.5 × -1 = -60, giving rectangle 0,0,120,60. If Y is exactly zero,
                // Math.Sign returns 0 and the height collapses.
                if (heightWidthRatio != -1.0)
                {

                    newVector.Y = Math.Abs(newVector.X) * heightWidthRatio * Math.Sign(newVector.Y);
                }
                else
                {
                    // proportional scale
                    newVector.Y = Math.Abs(newVector.X) > Math.Abs(newVector.Y) ? Math.Abs(newVector.X) * Math.Sign(newVector.Y) : Math.Abs(newVector.Y) * Math.Sign(newVector.Y);
                    // With no ratio (zero width at press), the larger magnitude is used for both
                    // sides, giving a square; a zero component stays zero through Math.Sign.
                    newVector.X = Math.Abs(newVector.Y) * Math.Sign(newVector.X);
                }
            }

            // 按住Alt时，对角句柄对称移动，宽高加倍
            if (isAltPressed)
            {
                // point2 is mirrored through the centre and the vector doubled. Rect 0,0,100,50
                // with bottom-right dragged by (10, 10) gives point1 (110, 60), centre (50, 25),
                // point2 (-10, -10) and size 120 by 70.
                point2.X = startPoint.X + newVector.X;
                point2.Y = startPoint.Y + newVector.Y;
                newVector = newVector * 2;
            }

            // point1 is rebuilt from the fixed side, so the vector as adjusted by Shift decides
            // where the moved corner ends. Taking the smaller coordinates then yields the top-left
            // whichever way the drag crossed.
            point1.X = point2.X - newVector.X;
            point1.Y = point2.Y - newVector.Y;

            //计算移动句柄后的矩形位置和大小
            this.alignedRectangle.SetRectangle(
                point1.X < point2.X ? point1.X : point2.X,
                point1.Y < point2.Y ? point1.Y : point2.Y,
                Math.Abs(newVector.X),
                Math.Abs(newVector.Y));
        }

        /// <summary>
        /// 这个函数主要是用与处理拖动边中点句柄（上、下、左、右中边）的行为。
        /// </summary>
        /// <param name="point1">被拖动的边中点</param>
        /// <param name="point2">对边中点</param>
        /// <param name="dx">x方向移动量</param>
        /// <param name="dy">y方向移动量</param>
        /// <param name="heightWidthRatio">高宽比</param>
        protected void MoveSideHandleWithKeyDown(ref Point point1, ref Point point2, double dx, double dy, double heightWidthRatio)
        {
            // 移动句柄不应造成线矩形（宽或高为0的矩形）
            if (heightWidthRatio == 0)
            {
                // A zero height at press means no side resize is applied.
                return;
            }

            //按下alt控制矩形均衡拖动，以矩形中心对称
            bool isAltPressed = Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt);

            // 按住shift移动矩形时，矩形保持相同高宽比
            // whether shift key is pressed or not
            bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);

            Point startPoint = point2;   //句柄不移动时的一个位置
            // With Alt the vector spans only half the rectangle, so Shift's computed size is
            // doubled.
            double mulFactor = 1;

            if (isAltPressed)      //如果按住了Alt键
            {
                startPoint = new Point((point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2);
                mulFactor = 2;
            }

            // important. update the |point1| and |point2| before further computations!!
            point1.X += dx;
            // The dragged midpoint is moved before the vector and sizes are taken, since both are
            // measured from its new place.
            point1.Y += dy; //移动句柄

            //计算句柄不变的位置和句柄移动后的位置差值
            Vector newVector = new Vector(startPoint.X - point1.X, startPoint.Y - point1.Y);

            // The axis the vector does not span keeps its current size, and the dragged axis gets
            // a signed length. Rect 0,0,100,50 with its top midpoint dragged by dy 10 gives point1
            // (50, 10), width 100 and height 40, set as 0,10,100,40.
            double newWidth = (newVector.X == 0) ? this.alignedRectangle.Width : point2.X - point1.X;  //不受拖动影响的方向保持原始矩形高宽不变
            double newHeight = (newVector.Y == 0) ? this.alignedRectangle.Height : point2.Y - point1.Y;

            // compute the new x proportionally if Key Shift is pressed
            if (isShiftPressed)
            {
                //判定拖动的边，另外的方向会按比例变化
                if (heightWidthRatio != -1.0) //原始矩形宽度不为0
                {
                    // CenterX remains
                    if (newVector.X == 0)//移动的是上边或下边
                    {
                        // For the top or bottom edge, the height drives the width around CenterX.
                        // In the example with ratio 0.5 the width becomes 40 / 0.5 = 80, so the
                        // rectangle is 10,10,80,40.
                        newHeight = newVector.Y * mulFactor;
                        newWidth = (Math.Abs(newHeight) * Math.Sign(newWidth)) / heightWidthRatio;//y移动一个单位，x随着比例缩放
                    }
                    // CenterY remains
                    else if (newVector.Y == 0)
                    {
                        // For the left or right edge, the width drives the height, keeping the
                        // sign of the current height.
                        newWidth = newVector.X * mulFactor;
                        newHeight = (Math.Abs(newWidth) * Math.Sign(newHeight)) * heightWidthRatio;
                    }
                }
                else
                {   //该句柄只能影响一个方向变化
                    // With a zero width at press, only the vertical distance is kept. For a left
                    // or right handle both sizes become 0, and the guard below then substitutes
                    // 0.1.
                    newWidth = 0;
                    newHeight = newVector.Y * mulFactor;
                }
            }


            //按住Alt时，对边句柄对称移动，重新计算宽高
            if (isAltPressed)
            {
                // point2 mirrors point1 through the centre, so both edges move. Rect 0,0,100,50
                // with the left midpoint dragged by dx 10 gives point1 (10, 25), point2 (90, 25),
                // width 80, set as 10,0,80,50.
                point2.X = startPoint.X + newVector.X;
                point2.Y = startPoint.Y + newVector.Y;
                newWidth = (newVector.X == 0) ? newWidth : (point2.X - point1.X);
                newHeight = (newVector.Y == 0) ? newHeight : (point2.Y - point1.Y);
            }

            // 不允许点图形，移动句柄时不应该存在没有宽高的矩形
            if (newWidth == 0 && newHeight == 0)
            {
                // A minimal 0.1 by 0.1 area replaces a zero-size result.
                newWidth = 0.1;
                newHeight = 0.1;
            }

            //计算新的绘图
            this.alignedRectangle.SetRectangle(
                (point1.X + point2.X) / 2 - Math.Abs(newWidth / 2),
                (point1.Y + point2.Y) / 2 - Math.Abs(newHeight / 2),
                Math.Abs(newWidth),
                Math.Abs(newHeight));
        }

        /// <summary>
        /// 在绘制模式下通过移动鼠标绘制矩形
        /// </summary>
        /// <param name="currentPoint">鼠标当前位置</param>
        private void DrawGraphicElement(Point currentPoint)
        {
            // Only OnMouseMoveCore calls this in Draw mode, yet it still checks the mode and the
            // element itself.
            if ((this.OperationMode != GraphicOperationMode.DrawGraphics) || (this.alignedRectangle == null))
            {
                return;
            }

            // compute new parameters.
            // start coordinates, width and height
            double xStart, yStart, xCurrent, yCurrent, dx, dy;

            bool isAltPressed = Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt);
            bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) | Keyboard.IsKeyDown(Key.RightShift);

            bool isSpacePressed = Keyboard.IsKeyDown(Key.Space);
            // Space translates the rectangle by the increment since the previous mouse point and
            // shifts the anchor by the same amount. Releasing Space therefore resumes sizing from
            // the moved anchor with the same offset.
            if (isSpacePressed)
            {
                //在绘制模式下，按下Space按键时移动矩形，此时矩形的大小保持不变
                double newDx = currentPoint.X - CurrentDragStartPoint.X;
                double newDy = currentPoint.Y - CurrentDragStartPoint.Y;

                // update mouse down point
                initDragStartPoint.X += newDx;
                initDragStartPoint.Y += newDy;

                this.alignedRectangle.SetRectangle(
                    this.alignedRectangle.Left + newDx,
                    this.alignedRectangle.Top + newDy,
                    this.alignedRectangle.Width,
                    this.alignedRectangle.Height);

                return;
            }

            // Sizing measures from the fixed anchor, not from the previous point, so each move
            // redraws the whole rectangle.
            xStart = initDragStartPoint.X;
            yStart = initDragStartPoint.Y;

            xCurrent = currentPoint.X;
            yCurrent = currentPoint.Y;

            // get coordinates according to the currentPoint
            dx = currentPoint.X - initDragStartPoint.X;
            dy = currentPoint.Y - initDragStartPoint.Y;

            // 按住Shift时，保持矩形的高宽相同
            if (isShiftPressed)
            {
                //选择较大的一个为长度
                double distance = Math.Abs(dx) > Math.Abs(dy) ? dx : dy;
                // Shift uses the larger magnitude for both sides, each keeping its own sign, which
                // gives a square. If dy is 0 the height stays 0, because Math.Sign(0) is 0.
                distance = Math.Abs(distance);

                dx = distance * Math.Sign(dx);
                dy = distance * Math.Sign(dy);
            }

            // 按住Alt时，矩形以鼠标按下位置为中心向各个方向扩展
            // using the center as the aligned axis.
            if (isAltPressed)
            {
                // Alt makes the anchor the centre: the start is pushed back by the offset and the
                // size is doubled.
                xStart = initDragStartPoint.X - dx;
                yStart = initDragStartPoint.Y - dy;

                dx = dx * 2;
                dy = dy * 2;
            }

            // Anchor (100, 100) and mouse (130, 110) with Shift give dx = dy = 30, a 30 by 30
            // rectangle at 100,100. With Alt as well, the start becomes (70, 70) and the size 60
            // by 60. Taking the smaller coordinate lets the drag go in any direction.
            xCurrent = xStart + dx;
            yCurrent = yStart + dy;

            //重定矩形位置和大小
            this.alignedRectangle.SetRectangle(
                (xStart < xCurrent) ? xStart : xCurrent,
                (yStart < yCurrent) ? yStart : yCurrent,
                Math.Abs(dx),
                Math.Abs(dy));
        }
    }
}
