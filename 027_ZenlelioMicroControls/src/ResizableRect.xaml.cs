/*
 * Draws a rectangle on a canvas with eight grip buttons around it, and lets the user move it,
 * resize it about its centre, or rotate it with the bottom-right grip. The dependency properties
 * feed UpdateStyle. It sizes the grips, places mainGrid over Position widened by one grip size on
 * every side, copies the brushes onto the shapes, and hides grips that no longer fit. Resize takes
 * a mouse delta and a grip position from the grips linked through ConnectParent. StartResize must
 * come before a rotation so the first rotation move can record an angle offset. Drags on the body
 * go through the mouse handlers and shift Position. After each change, the optional PosObject
 * receives the centre, size or angle, and EndResize asks it to ReadBackAll.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Controls.Util;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ResizableRect.xaml
    /// </summary>
    public partial class ResizableRect : Canvas, IResizable
    {
        #region Public Members

        /// <summary>
        /// Grip edge length, default 8. It sets each grip's width and height, the inset of Rect1,
        /// the margin added around Position for mainGrid, and the smallest size Resize prefers when
        /// shrinking.
        /// </summary>
        public static readonly DependencyProperty ResizeGripSizeProperty =
          DependencyProperty.Register("ResizeGripSize", typeof(double), typeof(ResizableRect),
          new UIPropertyMetadata((double)8, StyleChanged));

        /// <summary>
        /// Rectangle in this canvas's coordinates, starting as (0,0,0,0). Setting it through the
        /// CLR property runs UpdateStyle from the setter, and again from StyleChanged when the
        /// value differs.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
          DependencyProperty.Register("Position", typeof(Rect), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// Cloned onto Line1 by UpdateStyle; a null value leaves Line1's current stroke in place.
        /// </summary>
        public static readonly DependencyProperty CrossVerticalBrushProperty =
          DependencyProperty.Register("CrossVerticalBrush", typeof(Brush), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// Cloned onto Line2 by UpdateStyle; a null value leaves Line2's current stroke in place.
        /// </summary>
        public static readonly DependencyProperty CrossHorizontalBrushProperty =
          DependencyProperty.Register("CrossHorizontalBrush", typeof(Brush), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        // Rectangle Stroke Property
        public static readonly DependencyProperty RectStrokeBrushProperty =
          DependencyProperty.Register("RectStrokeBrush", typeof(Brush), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        // Rectangle Background Property
        public static readonly DependencyProperty RectFillBrushProperty =
          DependencyProperty.Register("RectFillBrush", typeof(Brush), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// No default is given, so the thickness starts at 0.
        /// </summary>
        public static readonly DependencyProperty RectStrokeThicknessProperty =
          DependencyProperty.Register("RectStrokeThickness", typeof(double), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        
        /// <summary>
        /// Starts at 0, so Rect1 is fully transparent until a value is set.
        /// </summary>
        public static readonly DependencyProperty RectOpacityProperty =
          DependencyProperty.Register("RectOpacity", typeof(double), typeof(ResizableRect),
          new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// Optional receiver of centre, size and angle after each change. Every use is
        /// null-checked, so the control works without one.
        /// </summary>
        public IPosition PosObject;

        /// <summary>
        /// Written only by the Angle setter. Rotation through the bottom-right grip uses a local of
        /// the same name and leaves this value unchanged.
        /// </summary>
        private double angle;
        /// <summary>
        /// Degrees between the mouse angle and the current rotation, captured on the first rotation
        /// move after StartResize and kept within -360 to 360. Later moves rotate relative to where
        /// the grip was grabbed.
        /// </summary>
        private double correctAngle;
        /// <summary>
        /// True between left-button down and up on the control body; ControlMouseMove does nothing
        /// while it is false.
        /// </summary>
        private bool ResizeStarted;
        /// <summary>
        /// Set by StartResize and cleared by the next bottom-right Resize, which recomputes
        /// correctAngle at that point.
        /// </summary>
        private bool calZisControlsorrectAngle;
        /// <summary>
        /// Last mouse point applied to a body drag, in this control's coordinates. It is advanced
        /// by each applied move, so only the new delta is added.
        /// </summary>
        private Point mouseStartPoint;
        /// <summary>
        /// Loaded once in the constructor and handed to the bottom-right grip by UpdateCursor.
        /// </summary>
        private Cursor CircleCursor;

        public double Angle
        {
            set
            {
                angle = value;

                // Rotates about the middle of mainGrid, which spans Position plus one grip size on
                // each side. In its own coordinates that middle is Width/2 + grip, e.g. 100x60
                // with grip 8 gives (58, 38). Cursors are refreshed because the middle grips'
                // arrows depend on the angle.
                mainGrid.RenderTransform = new RotateTransform(value, Position.Width / 2 + this.ResizeGripSize, Position.Height / 2 + this.ResizeGripSize);
                UpdateGripCursors();
            }
            get
            {
                return angle;
            }
        }


        // Start Rotation
        public void StartResize()
        {
            // Only arms the offset capture; nothing moves until Resize runs with the bottom-right
            // grip.
            calZisControlsorrectAngle = true;
        }

        // End Rotate
        public void EndResize()
        {
            // Lets the receiver read back its state once the gesture ends. Mouse up after a body
            // drag also calls this.
            if (PosObject != null)
                PosObject.ReadBackAll();
        }
        /// <summary>
        /// Resize control according to mouse move diff
        /// </summary>
        /// <param name="Diff"></param>
        /// <param name="pos"></param>
        public void Resize(System.Windows.Point Diff, GripButtonPosition pos)
        {
            // Set only by the rotation grip, which neither resizes nor needs a new rotation centre
            // or a visibility check.
            bool freemove = false;

            //根据点击label的几种情况，计算出新的位置和属性
            Rect newPosition = this.Position;
            //处理在XY方向上的坐标
            double diffWidth = Diff.X;
            double diffHeight = Diff.Y;

            // Mouse position relative to this canvas, the same coordinate space as Position.
            Point mpos = Mouse.GetPosition(this);
            // Resize moves outside the canvas are ignored, while the rotation grip keeps tracking
            // the mouse anywhere.
            if (pos != GripButtonPosition.gripButtonPositionBottomRight)
            {
                if (mpos.X < 0
                    || mpos.X > this.ActualWidth
                    || mpos.Y < 0
                    || mpos.Y > this.ActualHeight)
                    return;
            }

            // Each dragged edge moves by the delta and the opposite edge moves the same amount the
            // other way, so the rectangle changes about a fixed centre. X shifts by diff and the
            // size changes by 2*diff.
            switch (pos)
            {
                case GripButtonPosition.gripButtonPositionTopLeft:
                    // With Width 20 and grip 8, diff 3 gives 14, so X+=3 and Width=14. Diff 7
                    // fails (6<8) but 20-7=13 passes, so X+=3.5 and Width=13 using a single delta.
                    // Diff 25 fails both tests and collapses to the centre.
                    if (newPosition.Width - 2 * diffWidth >= ResizeGripSize)
                    {
                        newPosition.X += diffWidth;
                        newPosition.Width -= (2 * diffWidth);
                    }
                    else
                    {
                        if (newPosition.Width - 1 * diffWidth >= ResizeGripSize)
                        {

                            newPosition.X += 0.5 * diffWidth;
                            newPosition.Width -= (1 * diffWidth);
                        }
                        else
                        {
                            // Width becomes 0 and X moves by half the old width, leaving a
                            // zero-width rect at the old centre; Width 20 at X 0 ends at X 10.
                            diffWidth = newPosition.Width / 2;
                            newPosition.Width = 0;
                            newPosition.X += diffWidth;
                        }
                    }
                    // Same three-step rule as the width, applied to the height and Y.
                    if (newPosition.Height - 2 * diffHeight >= ResizeGripSize)
                    {

                        newPosition.Y += diffHeight;
                        newPosition.Height -= (2 * diffHeight);
                    }
                    else
                    {
                        if (newPosition.Height - 1 * diffHeight >= ResizeGripSize)
                        {
                            newPosition.Y += 0.5 * diffHeight;
                            newPosition.Height -= (diffHeight);
                        }
                        else
                        {
                            diffHeight = newPosition.Height / 2;
                            newPosition.Height = 0;
                            newPosition.Y += diffHeight;
                        }
                    }
                    break;
                // Unlike top-left, the single-delta fallback here only needs a non-negative
                // height, so heights below the grip size can be reached.
                case GripButtonPosition.gripButtonPositionTopMiddle:
                    if (newPosition.Height - 2 * diffHeight >= ResizeGripSize)
                    {

                        newPosition.Y += diffHeight;
                        newPosition.Height -= (2 * diffHeight);
                    }
                    else
                    {
                        if (newPosition.Height - 1 * diffHeight >= 0)
                        {
                            newPosition.Y += 0.5 * diffHeight;
                            newPosition.Height -= (diffHeight);
                        }
                        else
                        {
                            diffHeight = newPosition.Height / 2;
                            newPosition.Height = 0;
                            newPosition.Y += diffHeight;
                        }
                    }
                    break;
                case GripButtonPosition.gripButtonPositionTopRight:
                    // Right-side grips grow with a positive diff, so the signs flip: X moves left
                    // by diff while Width gains 2*diff, keeping the centre.
                    if (newPosition.Width + 2 * diffWidth >= ResizeGripSize)
                    {
                        newPosition.X -= diffWidth;
                        newPosition.Width += (2 * diffWidth);
                    }
                    else
                    {
                        if (newPosition.Width + 1 * diffWidth >= 0)
                        {
                            newPosition.X -= 0.5 * diffWidth;
                            newPosition.Width += (diffWidth);
                        }
                        else
                        {
                            diffWidth = newPosition.Width / 2;
                            newPosition.Width = 0;
                            // Collapse to the old centre, as in the other grips.
                            newPosition.X += diffWidth;
                        }
                    }
                    if (newPosition.Height - 2 * diffHeight >= ResizeGripSize)
                    {

                        newPosition.Y += diffHeight;
                        newPosition.Height -= (2 * diffHeight);
                    }
                    else
                    {
                        if (newPosition.Height - 1 * diffHeight >= 0)
                        {
                            newPosition.Y += 0.5 * diffHeight;
                            newPosition.Height -= diffHeight;
                        }
                        else
                        {
                            diffHeight = newPosition.Height / 2;
                            newPosition.Height = 0;
                            newPosition.Y += diffHeight;
                        }
                    }
                    break;
                case GripButtonPosition.gripButtonPositionLeftMiddle:
                    // Moves the left edge only; height is untouched.
                    if (newPosition.Width - 2 * diffWidth >= ResizeGripSize)
                    {
                        newPosition.X += diffWidth;
                        newPosition.Width -= (2 * diffWidth);
                    }
                    else
                    {
                        if (newPosition.Width - 1 * diffWidth >= 0)
                        {

                            newPosition.X += 0.5 * diffWidth;
                            newPosition.Width -= (1 * diffWidth);
                        }
                        else
                        {
                            diffWidth = newPosition.Width / 2;
                            newPosition.Width = 0;
                            newPosition.X += diffWidth;
                        }
                    }
                    break;
                case GripButtonPosition.gripButtonPositionRightMiddle:
                    // Mirror of the left-middle grip, with a positive diff widening the rect.
                    if (newPosition.Width + 2 * diffWidth >= ResizeGripSize)
                    {
                        newPosition.Width += (2 * diffWidth);
                        newPosition.X -= diffWidth;
                    }
                    else
                    {
                        if (newPosition.Width + 1 * diffWidth >= 0)
                        {

                            newPosition.Width += (1 * diffWidth);
                            newPosition.X -= 0.5 * diffWidth;
                        }
                        else
                        {
                            diffWidth = newPosition.Width / 2;
                            newPosition.Width = 0;
                            newPosition.X += diffWidth;
                        }
                    }
                    break;
                case GripButtonPosition.gripButtonPositionBottomLeft:
                    // Combines left-edge width handling with bottom-edge height handling, where a
                    // positive diff grows the height.
                    if (newPosition.Width - 2 * diffWidth >= ResizeGripSize)
                    {
                        newPosition.X += diffWidth;
                        newPosition.Width -= (2 * diffWidth);
                    }
                    else
                    {
                        if (newPosition.Width - 1 * diffWidth >= 0)
                        {
                            newPosition.X += 0.5 * diffWidth;
                            newPosition.Width -= (1 * diffWidth);

                        }
                        else
                        {
                            diffWidth = newPosition.Width / 2;
                            newPosition.Width = 0;
                            newPosition.X += diffWidth;
                        }
                    }
                    if (newPosition.Height + 2 * diffHeight >= ResizeGripSize)
                    {
                        newPosition.Y -= diffHeight;
                        newPosition.Height += (2 * diffHeight);
                    }
                    else
                    {
                        if (newPosition.Height + 1 * diffHeight >= 0)
                        {
                            newPosition.Y -= 0.5 * diffHeight;
                            newPosition.Height += (1 * diffHeight);

                        }
                        else
                        {
                            diffHeight = newPosition.Height / 2;
                            newPosition.Height = 0;
                            newPosition.Y += diffHeight;
                        }
                    }
                    break;
                case GripButtonPosition.gripButtonPositionBottomMiddle:
                    if (newPosition.Height + 2 * diffHeight >= ResizeGripSize)
                    {

                        newPosition.Height += (2 * diffHeight);
                        newPosition.Y -= diffHeight;
                    }
                    else
                    {
                        if (newPosition.Height + 1 * diffHeight >= 0)
                        {

                            newPosition.Height += (1 * diffHeight);
                            newPosition.Y -= 0.5 * diffHeight;
                        }
                        else
                        {
                            diffHeight = newPosition.Height / 2;
                            newPosition.Height = 0;
                            newPosition.Y += diffHeight;
                        }
                    }
                    break;
                case GripButtonPosition.gripButtonPositionBottomRight:
                    {
                        freemove = true;

                        double centerX = Position.Width / 2 + Position.Left;
                        double centerY = Position.Height / 2 + Position.Top;

                        double dx = mpos.X - centerX;
                        double dy = mpos.Y - centerY;

                        // If the mouse sits exactly on the centre, radius is 0 and dy/radius is
                        // NaN. NaN fails the angleOut > 0 test below, so that move sets no
                        // transform.
                        double radius = Math.Sqrt(dx * dx + dy * dy);
                        // Asin only yields -90 to 90 degrees, so the quadrant is restored below
                        // from the signs of dx and dy.
                        double angle = Math.Asin(dy / radius);

                        double rr = Math.Sqrt((Position.Width / 2) * (Position.Width / 2) + (Position.Height / 2) * (Position.Height / 2));
                        // Angle of the centre-to-corner diagonal; 40x30 gives rr 25 and about
                        // 36.87 degrees. Subtracting it makes the corner, not the horizontal axis,
                        // follow the mouse.
                        double offsetAngle = Math.Asin(Position.Height / 2 / rr);

                        double angle2 = 360 * offsetAngle / (2 * Math.PI);
                        double angleOut = 360 * angle / (2 * Math.PI);

                        // dx -1, dy 1 gives asin 45, mapped to 135; dx 1, dy -1 gives -45, mapped
                        // to 315. Both left-side branches apply 180 - a.
                        if (dx <= 0)
                        {
                            if (dy < 0)
                            {
                                angleOut = 180 - angleOut;
                            }
                            else
                            {
                                angleOut = 180 - angleOut;
                            }
                        }
                        else
                        {
                            if (dy < 0)
                            {
                                angleOut = 360 + angleOut;
                            }
                        }

                        // Offset = mouse angle minus current rotation minus diagonal angle, so the
                        // applied rotation continues from the existing one instead of jumping to
                        // the mouse.
                        if (calZisControlsorrectAngle)
                        {
                            calZisControlsorrectAngle = false;
                            if (mainGrid.RenderTransform != null)
                            {
                                if (mainGrid.RenderTransform is RotateTransform)
                                    correctAngle = angleOut - ((RotateTransform)mainGrid.RenderTransform).Angle - angle2;
                                else
                                    correctAngle = angleOut - angle2;
                            }
                            else
                                correctAngle = angleOut - angle2;

                            while (correctAngle > 360)
                                correctAngle -= 360;
                            while (correctAngle < -360)
                                correctAngle += 360;
                        }

                        // After the offset is removed, a negative value wraps once by adding 360.
                        angleOut -= correctAngle;


                        if (angleOut < 0)
                            angleOut = 360 + angleOut;



                        // A result of exactly 0 leaves the previous transform in place.
                        if (angleOut > 0)
                        {
                            // Normalised to [0, 360) before use; the centre matches the one used
                            // by the Angle setter.
                            double currAngle = angleOut - angle2;
                            while ((currAngle) > 360) currAngle -= 360;
                            while ((currAngle) < 0) currAngle += 360;

                            mainGrid.RenderTransform = new RotateTransform(currAngle, Position.Width / 2 + this.ResizeGripSize, Position.Height / 2 + this.ResizeGripSize);

                            if (PosObject != null)
                                PosObject.SetScanFieldAngle(currAngle);
                        }

                    }
                    break;
            }

            //改变控件位置到新计算位置上，如果SizeGripBottomRight类型，不更新旋转中心和可见性
            Position = newPosition;
            // Setting Position above ran UpdateStyle, which lays out mainGrid and the grips again.
            if (!freemove)
            {
                // Moves the rotation centre to mainGrid's new middle, so a rotated rect keeps
                // turning about its own centre after a resize.
                if (mainGrid.RenderTransform is RotateTransform)
                {
                    ((RotateTransform)mainGrid.RenderTransform).CenterX = Position.Width / 2 + this.ResizeGripSize;
                    ((RotateTransform)mainGrid.RenderTransform).CenterY = Position.Height / 2 + this.ResizeGripSize;
                }


                CheckVisibility();
            }

            // The receiver gets the centre, not the top-left corner: Position (10,20,100,60)
            // reports (60,50).
            if (PosObject != null)
            {
                PosObject.SetScanFieldPosition(new Point(Position.Left + Position.Width / 2, Position.Top + Position.Height / 2));
                PosObject.SetScanFieldWidth(Position.Width);
                PosObject.SetScanFieldHeight(Position.Height);
            }


            // After a rotation this realigns the middle grips' arrows with the new angle.
            UpdateGripCursors();
        }

        /// <summary>
        /// Like every property setter here, this calls UpdateStyle directly as well as through
        /// StyleChanged.
        /// </summary>
        public Brush CrossVerticalBrush
        {
            get { return (Brush)GetValue(CrossVerticalBrushProperty); }
            set { SetValue(CrossVerticalBrushProperty, value); UpdateStyle(); }
        }

        public Brush CrossHorizontalBrush
        {
            get { return (Brush)GetValue(CrossHorizontalBrushProperty); }
            set { SetValue(CrossHorizontalBrushProperty, value); UpdateStyle(); }
        }

        public Brush RectStrokeBrush
        {
            get { return (Brush)GetValue(RectStrokeBrushProperty); }
            set { SetValue(RectStrokeBrushProperty, value); UpdateStyle(); }
        }

        public Brush RectFillBrush
        {
            get { return (Brush)GetValue(RectFillBrushProperty); }
            set { SetValue(RectFillBrushProperty, value); UpdateStyle(); }
        }

        public double RectOpacity
        {
            get { return (double)GetValue(RectOpacityProperty); }
            set { SetValue(RectOpacityProperty, value); UpdateStyle(); }
        }

        
        public double RectStrokeThickness
        {
            get { return (double)GetValue(RectStrokeThicknessProperty); }
            set { SetValue(RectStrokeThicknessProperty, value); UpdateStyle(); }
        }

        public double ResizeGripSize
        {
            get { return (double)GetValue(ResizeGripSizeProperty); }
            set { SetValue(ResizeGripSizeProperty, value); UpdateStyle(); }
        }

        public Rect Position
        {
            get { return (Rect)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); UpdateStyle(); }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Hide grip boxes that are too small for the control
        /// </summary>
        private void CheckVisibility()
        {
            //修改bug，测试发现，如果调整为0或者负数，grip就会消失，鼠标行为表现也错误。
            if (Position.Height < ResizeGripSize)
            {
                // Grips on the left and right sides and Line2 show only while the height is at
                // least the grip size; grip 8 with height 7 hides them.
                SizeGripLeftMiddle.Visibility = Visibility.Hidden;
                SizeGripRightMiddle.Visibility = Visibility.Hidden;
                Line2.Visibility = Visibility.Hidden;
            }
            else
            {
                SizeGripLeftMiddle.Visibility = Visibility.Visible;
                SizeGripRightMiddle.Visibility = Visibility.Visible;
                Line2.Visibility = Visibility.Visible;
            }

            if (Position.Width < ResizeGripSize)
            {
                // Same rule for the width, with the top and bottom middle grips and Line1.
                SizeGripTopMiddle.Visibility = Visibility.Hidden;
                SizeGripBottomMiddle.Visibility = Visibility.Hidden;
                Line1.Visibility = Visibility.Hidden;
            }
            else
            {
                SizeGripTopMiddle.Visibility = Visibility.Visible;
                SizeGripBottomMiddle.Visibility = Visibility.Visible;
                Line1.Visibility = Visibility.Visible;
            }

            //修改bug，测试发现，拖拽区域的时候右下角的拖拽符号初始状态就显示出来，
            //现在只有调整当宽或者长度为0的时候才消失。
            if ((Position.Width == 0) || (Position.Height == 0))
            {
                // The rotation grip hides only at an exact 0 side, as left by a collapse in
                // Resize.
                SizeGripBottomRight.Visibility = Visibility.Hidden;
            }
            else
            {
                SizeGripBottomRight.Visibility = Visibility.Visible;
            }
        }

        public ResizableRect()
        {
            // Must run first: the named elements used below come from the XAML.
            InitializeComponent();

            #region 更改拖拽区域里的拖拽鼠标形状
            // Loaded before UpdateGripCursors, which gives it to the bottom-right grip.
            CircleCursor = Zenlelio.Micro.Controls.Util.CursorResource.Instance["Circle"];

            // Applies the default property values (grip 8, Position of all zeros) before any
            // property is set.
            UpdateStyle();
            UpdateGripCursors();

            // Each grip is linked to this control through ConnectParent.
            SizeGripTopLeft.ConnectParent(this);
            SizeGripTopMiddle.ConnectParent(this);
            SizeGripTopRight.ConnectParent(this);
            SizeGripLeftMiddle.ConnectParent(this);
            SizeGripRightMiddle.ConnectParent(this);
            SizeGripBottomLeft.ConnectParent(this);
            SizeGripBottomMiddle.ConnectParent(this);
            SizeGripBottomRight.ConnectParent(this);

            #endregion
        }

        /// <summary>
        /// Corner grips get fixed cursors. Middle grips get a resize arrow picked from the current
        /// rotation in 45-degree sectors centred on 0, 45, 90 and so on; at 100 degrees a
        /// top-middle grip shows SizeWE.
        /// </summary>
        private void UpdateCursor(GripButton button, GripButtonPosition Position)
        {
            double AngleTotal = 0;
            if (mainGrid.RenderTransform is RotateTransform)
                AngleTotal = ((RotateTransform)mainGrid.RenderTransform).Angle;

            switch (Position)
            {
                case GripButtonPosition.gripButtonPositionTopLeft:
                case GripButtonPosition.gripButtonPositionTopRight:
                case GripButtonPosition.gripButtonPositionBottomLeft:
                case GripButtonPosition.gripButtonPositionBottomRight:
                    if (Position == GripButtonPosition.gripButtonPositionBottomRight)
                    {
                        button.Cursor = CircleCursor;
                    }
                    else
                    {
                        button.Cursor = Cursors.SizeAll;
                    }
                    return;

            }

            // Angles below 0 are wrapped once, so -30 becomes 330. A value above 360 matches no
            // band and keeps the previous cursor.
            if (AngleTotal < 0) AngleTotal = 360 + AngleTotal;

            if (Position == GripButtonPosition.gripButtonPositionTopMiddle ||
                Position == GripButtonPosition.gripButtonPositionBottomMiddle)
            {
                if (AngleTotal >= 0 && AngleTotal <= 23) button.Cursor = Cursors.SizeNS;
                if (AngleTotal > 23 && AngleTotal <= 68) button.Cursor = Cursors.SizeNESW;
                if (AngleTotal > 68 && AngleTotal <= 113) button.Cursor = Cursors.SizeWE;
                if (AngleTotal > 113 && AngleTotal <= 158) button.Cursor = Cursors.SizeNWSE;
                if (AngleTotal > 158 && AngleTotal <= 203) button.Cursor = Cursors.SizeNS;
                if (AngleTotal > 203 && AngleTotal <= 248) button.Cursor = Cursors.SizeNESW;
                if (AngleTotal > 248 && AngleTotal <= 293) button.Cursor = Cursors.SizeWE;
                if (AngleTotal > 293 && AngleTotal <= 338) button.Cursor = Cursors.SizeNWSE;
                // At exactly 338 this later test wins, giving SizeNS.
                if (AngleTotal >= 338 && AngleTotal <= 360) button.Cursor = Cursors.SizeNS;
            }

            if (Position == GripButtonPosition.gripButtonPositionLeftMiddle ||
                    Position == GripButtonPosition.gripButtonPositionRightMiddle)
            {
                if (AngleTotal >= 0 && AngleTotal <= 23) button.Cursor = Cursors.SizeWE;
                if (AngleTotal > 23 && AngleTotal <= 68) button.Cursor = Cursors.SizeNWSE;
                if (AngleTotal > 68 && AngleTotal <= 113) button.Cursor = Cursors.SizeNS;
                if (AngleTotal > 113 && AngleTotal <= 158) button.Cursor = Cursors.SizeNESW;
                if (AngleTotal > 158 && AngleTotal <= 203) button.Cursor = Cursors.SizeWE;
                if (AngleTotal > 203 && AngleTotal <= 248) button.Cursor = Cursors.SizeNWSE;
                if (AngleTotal > 248 && AngleTotal <= 293) button.Cursor = Cursors.SizeNS;
                if (AngleTotal > 293 && AngleTotal <= 338) button.Cursor = Cursors.SizeNESW;
                if (AngleTotal >= 338 && AngleTotal <= 360) button.Cursor = Cursors.SizeWE;
            }
        }

        /// <summary>
        /// Runs after each resize or rotation and when Angle is set.
        /// </summary>
        private void UpdateGripCursors()
        {
            UpdateCursor(SizeGripTopLeft, SizeGripTopLeft.Position);
            UpdateCursor(SizeGripTopMiddle, SizeGripTopMiddle.Position);
            UpdateCursor(SizeGripTopRight, SizeGripTopRight.Position);
            UpdateCursor(SizeGripLeftMiddle, SizeGripLeftMiddle.Position);
            UpdateCursor(SizeGripRightMiddle, SizeGripRightMiddle.Position);
            UpdateCursor(SizeGripBottomLeft, SizeGripBottomLeft.Position);
            UpdateCursor(SizeGripBottomMiddle, SizeGripBottomMiddle.Position);
            UpdateCursor(SizeGripBottomRight, SizeGripBottomRight.Position);
        }

        /// <summary>
        /// Registered as the change callback for every dependency property here, so bindings and
        /// styles also reach UpdateStyle.
        /// </summary>
        private static void StyleChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ResizableRect)d).UpdateStyle();
        }
        /// <summary>
        /// 根据属性设定计算位置
        /// </summary>
        private void UpdateStyle()
        {
            //设置测量时候的边界，起始边界等于左鼠标键的长度，长度为整个控件的长度，大小为整个控件大小减去两次鼠标键。
            Rect1.Margin = new Thickness(ResizeGripSize);

            //调整拖拽鼠标键的大小，
            SizeGripTopLeft.Width = ResizeGripSize;
            SizeGripTopMiddle.Width = ResizeGripSize;
            SizeGripTopRight.Width = ResizeGripSize;
            SizeGripLeftMiddle.Width = ResizeGripSize;
            SizeGripRightMiddle.Width = ResizeGripSize;
            SizeGripBottomLeft.Width = ResizeGripSize;
            SizeGripBottomMiddle.Width = ResizeGripSize;
            SizeGripBottomRight.Width = ResizeGripSize;

            SizeGripTopLeft.Height = ResizeGripSize;
            SizeGripTopMiddle.Height = ResizeGripSize;
            SizeGripTopRight.Height = ResizeGripSize;
            SizeGripLeftMiddle.Height = ResizeGripSize;
            SizeGripRightMiddle.Height = ResizeGripSize;
            SizeGripBottomLeft.Height = ResizeGripSize;
            SizeGripBottomMiddle.Height = ResizeGripSize;
            SizeGripBottomRight.Height = ResizeGripSize;

            // Rect.Empty has infinite width and height; in that case mainGrid keeps its last
            // layout.
            if (!double.IsInfinity(Position.Width) &&
                !double.IsInfinity(Position.Height))
            {
                // Position (10,20,100,60) with grip 8 puts mainGrid at (2,12), sized 116x76.
                mainGrid.Width = Position.Width + 2 * ResizeGripSize;
                mainGrid.Height = Position.Height + 2 * ResizeGripSize;
                Canvas.SetTop(mainGrid, Position.Top - ResizeGripSize);
                Canvas.SetLeft(mainGrid, Position.Left - ResizeGripSize);
            }

            if (CrossVerticalBrush != null)
            {
                // Cloning gives each shape its own brush instance; a null property leaves the
                // shape's current brush.
                this.Line1.Stroke = CrossVerticalBrush.Clone();
            }

            if (CrossHorizontalBrush != null)
            {
                this.Line2.Stroke = CrossHorizontalBrush.Clone();
            }

            if (RectStrokeBrush != null)
            {
                this.Rect1.Stroke = RectStrokeBrush.Clone();
            }

            if (RectFillBrush != null)
            {
                this.Rect1.Fill = RectFillBrush.Clone();
            }

            this.Rect1.StrokeThickness = RectStrokeThickness;

            this.Rect1.Opacity = RectOpacity;
            // Runs after the layout so grip visibility matches the new Position.
            CheckVisibility();
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// Starts a body drag. Mouse capture keeps move and up events coming to the sender while
        /// the pointer is outside it.
        /// </summary>
        private void ControlMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(this);

            mouseStartPoint = point;
            ResizeStarted = true;
            ((UIElement)sender).CaptureMouse();
        }

        private void ControlMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            // Cleared before EndResize so no later move shifts the rect.
            ResizeStarted = false;

            this.EndResize();
        }

        private void ControlMouseMove(Object sender, MouseEventArgs e)
        {
            if (ResizeStarted)
            {
                Point MousePoint = e.GetPosition(this);
                // Out-of-bounds moves are dropped without advancing mouseStartPoint, so the next
                // in-bounds move applies the whole delta built up meanwhile.
                if (MousePoint.X < 0
                    || MousePoint.X > this.ActualWidth
                    || MousePoint.Y < 0
                    || MousePoint.Y > this.ActualHeight)
                    return;

                double diffX = MousePoint.X - mouseStartPoint.X;
                double diffY = MousePoint.Y - mouseStartPoint.Y;

                Rect NewPosition = Position;

                NewPosition.X += diffX;
                NewPosition.Y += diffY;

                // Start (10,10) and a move to (15,12) shift Position by (5,2); the next delta is
                // measured from (15,12).
                mouseStartPoint.X += diffX;
                mouseStartPoint.Y += diffY;

                Position = NewPosition;

                if (PosObject != null)
                {
                    // Only the centre is sent, since a drag does not change the size.
                    PosObject.SetScanFieldPosition(new Point(Position.Left + Position.Width / 2, Position.Top + Position.Height / 2));
                }
            }
        }
        #endregion
    }
}
