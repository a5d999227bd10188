/*
 * Turns mouse drags and clicks into a deflection on two axes, DeltaX and DeltaY, each kept within
 * [-1, 1], and shows it by shifting the thumb's left and top margins. Drag, click and release
 * handlers all pass through SetThumbPosition, which clamps, applies the axis restrictions and sets
 * both properties under lockInternalChange, so the property callbacks do not redo the margin
 * update. Values set from outside reach ResyncThumbMargins through PositionChanged instead. Ending
 * a drag or releasing a bar puts both deflections back to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Clickable button with an arrow-cut outer border and a round inner border.
    /// The Button is used to control Joystick functionality with the mouse.
    /// One can also deflect the thumb via DeltaX, DeltaY.
    /// </summary>
    public partial class ObbevikVirtualJoystick : UserControl
    {
        // *** Dependency properties ***
        /// <summary>
        /// The thumb returns to middle position on mouse release.
        /// </summary>
        public static readonly DependencyProperty DeltaXProperty =
            DependencyProperty.Register("DeltaX", typeof(double), typeof(ObbevikVirtualJoystick),
            new UIPropertyMetadata((double)0, PositionChanged));
        public static readonly DependencyProperty DeltaYProperty =
            DependencyProperty.Register("DeltaY", typeof(double), typeof(ObbevikVirtualJoystick),
            new UIPropertyMetadata((double)0, PositionChanged));

        /// <summary>
        /// By default the thumb can only move horizontally or vertically, but not obliquely.
        /// </summary>
        public static readonly DependencyProperty CanMoveFreeProperty =
            DependencyProperty.Register("CanMoveFree", typeof(bool), typeof(ObbevikVirtualJoystick),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Alter the UI to allow only vertical movement.
        /// </summary>
        public static readonly DependencyProperty IsVerticalOnlyProperty =
            DependencyProperty.Register("IsVerticalOnly", typeof(bool), typeof(ObbevikVirtualJoystick),
            new UIPropertyMetadata(false, new PropertyChangedCallback(IsVerticalOnlyChanged)));


        public double DeltaX
        {
            get { return (double)GetValue(DeltaXProperty); }
            set { SetValue(DeltaXProperty, value); }
        }
        public double DeltaY
        {
            get { return (double)GetValue(DeltaYProperty); }
            set { SetValue(DeltaYProperty, value); }
        }
        public bool CanMoveFree
        {
            get { return (bool)GetValue(CanMoveFreeProperty); }
            set { SetValue(CanMoveFreeProperty, value); }
        }
        public bool IsVerticalOnly
        {
            get { return (bool)GetValue(IsVerticalOnlyProperty); }
            set { SetValue(IsVerticalOnlyProperty, value); }
        }

        /// <summary>
        /// Set at drag start so that the first delta of the drag fixes dragVertical, which then
        /// holds until the next drag.
        /// </summary>
        private bool watchForDragDirection = false;
        private bool dragVertical = false;
        /// <summary>
        /// True while SetThumbPosition assigns DeltaX and DeltaY; it keeps PositionChanged and
        /// OnPropertyChanged from resyncing the margins in between, when DeltaY could still hold
        /// its old value.
        /// </summary>
        private bool lockInternalChange = false;

        public ObbevikVirtualJoystick()
        {
            InitializeComponent();
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Width and height dont' work as dependency properties. We will to update the thumb positions manually.
            if (e.Property.Name == "Width" || e.Property.Name == "Height")
            {
                if (!lockInternalChange)
                {
                    ResyncThumbMargins();
                }
            }
        }

       
        /// <summary>
        /// Callback method when DeltaX or DeltaY are changed from the outside.
        /// </summary>
        private static void PositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Values set from outside are not clamped or axis-restricted here; the margins follow
            // them as given.
            ObbevikVirtualJoystick me = (ObbevikVirtualJoystick)d;
            if (!me.lockInternalChange)
            {
                me.ResyncThumbMargins();
            }
        }

        private static void IsVerticalOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObbevikVirtualJoystick me = (ObbevikVirtualJoystick)d;
            me.UpdateVerticalOnlyStyle();
        }


        ///<summary>
        ///disables the horizontal bar and allows only y deflection !!
        ///</summary>
        private void UpdateVerticalOnlyStyle()
        {
            if (IsVerticalOnly)
            {
                // A zero width hides the horizontal bar; NaN restores automatic sizing.
                HorizontalBar.Width = 0;
            }
            else
            {
                HorizontalBar.Width = double.NaN;
            }

        }

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            watchForDragDirection = true;
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The first movement of a drag decides its direction.
            if (watchForDragDirection)
            {
                // Example: a first move of 2 px right and 5 px down makes this drag vertical.
                dragVertical = Math.Abs(e.VerticalChange) > Math.Abs(e.HorizontalChange);
                watchForDragDirection = false;
            }

            bool moveFree;
            // Vertical-only mode overrides both the detected direction and CanMoveFree.
            if (IsVerticalOnly)
            {
                dragVertical = true;
                moveFree = false;
            }
            else
            {
                moveFree = CanMoveFree;
            }

            // Each half range is half the free travel: a control 100 wide with a 20-wide thumb
            // gives halfRangeX 40.
            double halfRangeX = (RenderSize.Width - thumb.RenderSize.Width) / 2;
            double halfRangeY = (RenderSize.Height - thumb.RenderSize.Height) / 2;
            double newDeltaX = 0;
            double newDeltaY = 0;
            Thickness margin = thumb.Margin;
            if (moveFree || dragVertical)
            {
                // Inverts the mapping in ResyncThumbMargins: with halfRangeY 40, a top margin of
                // 40 plus a change of 8 gives (40 + 8) / 40 / 2 = 0.6. The axis not chosen stays
                // at 0, so the thumb snaps back on it.
                newDeltaY = (margin.Top + e.VerticalChange) / halfRangeY / 2;
            }
            if (moveFree || !dragVertical)
            {
                newDeltaX = (margin.Left + e.HorizontalChange) / halfRangeX / 2;
            }
            SetThumbPosition(newDeltaX, newDeltaY);
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            SetThumbPosition(0, 0);
        }

        private void OnMouseDownHorizontal(object sender, RoutedEventArgs args)
        {
            double halfRangeX = (RenderSize.Width - thumb.RenderSize.Width) / 2;
            Point mousePosition = Mouse.GetPosition(this);
            // Maps the click to [-1, 1] from the centre: with width 100 and thumb 20, a click at x
            // = 70 gives (70 - 50) / 40 = 0.5.
            SetThumbPosition((mousePosition.X - RenderSize.Width / 2) / halfRangeX, 0);
        }

        private void OnMouseUpHorizontal(object sender, RoutedEventArgs args)
        {
            SetThumbPosition(0, 0);
        }

        private void OnMouseDownVertical(object sender, RoutedEventArgs args)
        {
            double halfRangeY = (RenderSize.Height - thumb.RenderSize.Height) / 2;
            Point mousePosition = Mouse.GetPosition(this);
            // Same mapping on the vertical axis; passing 0 for X keeps the Y value under the
            // single-axis rule, since 0 never exceeds |Y|.
            SetThumbPosition(0, (mousePosition.Y - RenderSize.Height / 2) / halfRangeY);
        }

        private void OnMouseUpVertical(object sender, RoutedEventArgs args)
        {
            SetThumbPosition(0, 0);
        }

        /// <summary>
        /// Limit the deflection to [-1, 1], apply the movement restrictions and move the thumb.
        /// </summary>
        private void SetThumbPosition(double deltaX, double deltaY)
        {
            if (deltaX < -1) deltaX = -1;
            if (deltaX > 1) deltaX = 1;
            if (deltaY < -1) deltaY = -1;
            if (deltaY > 1) deltaY = 1;

            if (IsVerticalOnly)
            {
                // Vertical-only mode always wins, even when CanMoveFree is true.
                deltaX = 0;
            }
            else if (!CanMoveFree)
            {
                // Without free movement only the larger deflection survives, and a tie keeps Y:
                // (0.3, 0.5) becomes (0, 0.5) and (0.5, 0.5) also becomes (0, 0.5).
                if (Math.Abs(deltaX) > Math.Abs(deltaY))
                    deltaY = 0;
                else
                    deltaX = 0;
            }

            lockInternalChange = true;
            DeltaX = deltaX;
            DeltaY = deltaY;
            // One resync after both values are set, instead of one per property change.
            ResyncThumbMargins();
            lockInternalChange = false;
        }

        /// <summary>
        /// Position the thumb according to DeltaX and DeltaY.
        /// </summary>
        private void ResyncThumbMargins()
        {
            double halfRangeX = (RenderSize.Width - thumb.RenderSize.Width) / 2;
            double halfRangeY = (RenderSize.Height - thumb.RenderSize.Height) / 2;
            // Margins are twice the deflection times the half range, so with halfRangeX 40 a
            // DeltaX of 0.5 gives a left margin of 40 and -1 gives -80.
            thumb.Margin = new Thickness(DeltaX * halfRangeX * 2, DeltaY * halfRangeY * 2, 0, 0);
        }
    }
}
