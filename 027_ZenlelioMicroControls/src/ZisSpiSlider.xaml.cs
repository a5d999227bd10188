/*
 * A two-handled range slider: Value1 and Value2 mark the low and high ends of a range between Min
 * and Max. A left thumb and a right thumb show the two ends, and a middle thumb drags both while
 * keeping their distance. Every registered property routes through StyleChanged into UpdateStyle,
 * which maps the values onto pixel positions through maxPos, lays out thumbs and value labels, and
 * redraws the tick scale when scaleDirty is set. Drags and the arrow, Home and End keys move
 * values in StepSize-rounded amounts. When Allowed is false, moves still show but the values saved
 * at drag start or key press are put back afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Controls.Util;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisSpiSlider.xaml
    /// </summary>
    public partial class ZisSpiSlider : Grid
    {
        /// <summary>
        /// Pixel offset of the left thumb on its canvas. UpdateStyle recomputes it from Value1 on
        /// each pass, so a value set from outside is replaced by the computed one.
        /// </summary>
        public static readonly DependencyProperty PositionLeftProperty =
            DependencyProperty.Register("PositionLeft", typeof(Double), typeof(ZisSpiSlider), new UIPropertyMetadata(0.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Pixel offset for the right thumb, computed like PositionLeft but from Value2; the thumb
        /// itself is drawn one thumb width further right.
        /// </summary>
        public static readonly DependencyProperty PositionRightProperty =
            DependencyProperty.Register("PositionRight", typeof(Double), typeof(ZisSpiSlider), new UIPropertyMetadata(10.0, new PropertyChangedCallback(StyleChanged)));

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(Double), typeof(ZisSpiSlider), new UIPropertyMetadata(0.0, new PropertyChangedCallback(StyleChanged)));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(Double), typeof(ZisSpiSlider), new UIPropertyMetadata(100.0, new PropertyChangedCallback(StyleChanged)));
        /// <summary>
        /// Lower end of the selected range. The move methods keep it between Min and Max and not
        /// above Value2.
        /// </summary>
        public static readonly DependencyProperty Value1Property =
            DependencyProperty.Register("Value1", typeof(double), typeof(ZisSpiSlider), new UIPropertyMetadata(0.0, new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty Value2Property =
            DependencyProperty.Register("Value2", typeof(double), typeof(ZisSpiSlider), new UIPropertyMetadata(100.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Amount one key press moves a value, and the grid that dragged amounts snap to; see Round
        /// for zero and negative steps.
        /// </summary>
        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register("StepSize", typeof(double), typeof(ZisSpiSlider), new UIPropertyMetadata(10.0, new PropertyChangedCallback(StyleChanged)));

        public static readonly DependencyProperty ChannelColorProperty =
            DependencyProperty.Register("ChannelColor", typeof(Brush), typeof(ZisSpiSlider), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Tick spacings in value units for the small, middle and large tick rows drawn by
        /// DrawScale; a change to any of them marks the scale for redrawing.
        /// </summary>
        public static readonly DependencyProperty ScaleSmallProperty =
            DependencyProperty.Register("ScaleSmall", typeof(double), typeof(ZisSpiSlider), new UIPropertyMetadata(10.0, new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty ScaleMiddleProperty =
            DependencyProperty.Register("ScaleMiddle", typeof(double), typeof(ZisSpiSlider), new UIPropertyMetadata(50.0, new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty ScaleLargeProperty =
            DependencyProperty.Register("ScaleLarge", typeof(double), typeof(ZisSpiSlider), new UIPropertyMetadata(100.0, new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty ScaleColorProperty =
            DependencyProperty.Register("ScaleColor", typeof(Brush), typeof(ZisSpiSlider), new UIPropertyMetadata(new SolidColorBrush(Colors.DarkGray), new PropertyChangedCallback(StyleChanged)));
        /// <summary>
        /// When false, moves are shown during a drag or key handling but reverted afterwards, and a
        /// dragged thumb shows ForbiddenCursor.
        /// </summary>
        public static readonly DependencyProperty AllowedProperty =
            DependencyProperty.Register("Allowed", typeof(bool), typeof(ZisSpiSlider), new UIPropertyMetadata(true, new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(Brush), typeof(ZisSpiSlider), new UIPropertyMetadata(new SolidColorBrush(Colors.DarkGray), new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Pixel distance each thumb can travel: the thumbs' parent width less two thumb widths,
        /// set by CalcMaxPos. It stays 0 until the right thumb has loaded, so all positions compute
        /// to 0 before that.
        /// </summary>
        private Double maxPos;
        /// <summary>
        /// Set when a change affects the range or the ticks; UpdateStyle redraws the scale once and
        /// clears it.
        /// </summary>
        private bool scaleDirty;
        private double lastMiddleOpacity;
        /// <summary>
        /// Thumb cursor saved before the first swap to ForbiddenCursor in a drag, and restored and
        /// cleared in DragCompleted. Saving only while it is null keeps the real cursor rather than
        /// the forbidden one.
        /// </summary>
        private Cursor OldCursor;
        private Cursor ForbiddenCursor;
        /// <summary>
        /// Values taken at drag start or key press, written back when Allowed is false.
        /// </summary>
        private double Value1Sav;
        private double Value2Sav;

        public ZisSpiSlider()
        {
            // InitializeComponent must run first because UpdateStyle reads the named thumbs,
            // labels and scale from the XAML.
            InitializeComponent();
            ForbiddenCursor = CursorResource.Instance["Forbidden"];
            UpdateStyle();
        }

        public Brush ChannelColor
        {
            get { return (Brush)GetValue(ChannelColorProperty); }
            // SetValue already reaches UpdateStyle through StyleChanged when the brush changes;
            // the explicit call repeats the layout, also when the value was unchanged.
            set { SetValue(ChannelColorProperty, value);     UpdateStyle(); }
        }

        public Brush TextColor
        {
            get { return (Brush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value);  UpdateStyle(); }
        }

        public bool Allowed
        {
            get { return (bool)GetValue(AllowedProperty); }
            set { SetValue(AllowedProperty, value); }
        }

        public Brush ScaleColor
        {
            get { return (Brush)GetValue(ScaleColorProperty); }
            set { SetValue(ScaleColorProperty, value);    UpdateStyle(); }
        }

        public double ScaleSmall
        {
            get { return (double)GetValue(ScaleSmallProperty); }
            set
            {
                SetValue(ScaleSmallProperty, value);
                UpdateStyle();
            }
        }

        public double ScaleMiddle
        {
            get { return (double)GetValue(ScaleMiddleProperty); }
            set
            {
                SetValue(ScaleMiddleProperty, value);
                UpdateStyle();
            }
        }

        public double ScaleLarge
        {
            get { return (double)GetValue(ScaleLargeProperty); }
            set
            {
                SetValue(ScaleLargeProperty, value);
                UpdateStyle();
            }
        }

        public double StepSize
        {
            get { return (double)GetValue(StepSizeProperty); }
            set { SetValue(StepSizeProperty, value);   UpdateStyle(); }
        }

        public double PositionLeft
        {
            get { return (double)GetValue(PositionLeftProperty); }
            set { SetValue(PositionLeftProperty, value);   }
        }

        public double PositionRight
        {
            get { return (double)GetValue(PositionRightProperty); }
            set { SetValue(PositionRightProperty, value);   }
        }
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); UpdateStyle(); }
        }

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); UpdateStyle(); }
        }

        public double Value1
        {
            get { return (double)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); UpdateStyle(); }
        }

        public double Value2
        {
            get { return (double)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); UpdateStyle(); }
        }

        /// <summary>
        /// Shared change callback for every property of the control. Only range and scale
        /// properties, ScaleColor included, set scaleDirty, so value or brush changes relayout
        /// without rebuilding the ticks.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisSpiSlider s = (ZisSpiSlider)d;
            if (e.Property == MinProperty || e.Property == MaxProperty || e.Property == ScaleSmallProperty
                || e.Property == ScaleMiddleProperty || e.Property == ScaleLargeProperty || e.Property == ScaleColorProperty)
                s.scaleDirty = true;
            s.UpdateStyle();
        }

        private void OnControlLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taking keyboard focus on a click lets OnKeyDown receive the Home, End and arrow keys
            // afterwards.
            Focus();
        }

        private void UpdateStyle()
        {
            // UpdateStyle sets PositionLeft and PositionRight, whose callback calls UpdateStyle
            // again; the lock makes those nested calls return at once instead of recursing.
            if (lockUpdateStyle)
                return;
            lockUpdateStyle = true;

            // Linear map from value to pixels: maxPos 180, Min 0, Max 100 and Value1 25 give 45.
            // When Max is not above Min, the divisor falls back to 1 instead of zero or a negative
            // span.
            PositionLeft = maxPos * (Value1 - Min) / (Max > Min + 0.00000000000000000001 ? Max - Min : 1);
            PositionRight = maxPos * (Value2 - Min) / (Max > Min + 0.00000000000000000001 ? Max - Min : 1);
            System.Windows.Controls.Canvas.SetLeft(LeftThumb, PositionLeft);
	        // The right thumb sits one thumb width after its position, so at equal values the two
	        // thumbs touch rather than overlap. With a 200 px parent and 10 px thumbs, Value2 =
	        // Max puts it at 190, flush with the right edge.
	        System.Windows.Controls.Canvas.SetLeft(RightThumb, PositionRight+RightThumb.ActualWidth);

            // Each label starts above its thumb but is pulled back so its right edge stays inside
            // the thumbs' parent width.
            double maxWidth = ((FrameworkElement)LeftThumb.Parent).ActualWidth;
            if (PositionLeft + LeftValueText.ActualWidth > maxWidth)
                System.Windows.Controls.Canvas.SetLeft(LeftValueText, maxWidth - LeftValueText.ActualWidth);
            else
                System.Windows.Controls.Canvas.SetLeft(LeftValueText, PositionLeft);
            if (PositionRight + RightThumb.ActualWidth + RightValueText.ActualWidth > maxWidth)
                System.Windows.Controls.Canvas.SetLeft(RightValueText, maxWidth - RightValueText.ActualWidth);
            else
                System.Windows.Controls.Canvas.SetLeft(RightValueText, PositionRight + RightThumb.ActualWidth);

            // If the right label would start within 5 px of the left label's end, it is pushed to
            // just after it. When that would run past the edge, the right label is pinned to the
            // edge and the left one placed 5 px before it.
            if (System.Windows.Controls.Canvas.GetLeft(RightValueText) < System.Windows.Controls.Canvas.GetLeft(LeftValueText) + LeftValueText.ActualWidth + 5)
            {
                if (System.Windows.Controls.Canvas.GetLeft(LeftValueText) + LeftValueText.ActualWidth + 5 + RightValueText.ActualWidth <= maxWidth)
                    System.Windows.Controls.Canvas.SetLeft(RightValueText, System.Windows.Controls.Canvas.GetLeft(LeftValueText) + LeftValueText.ActualWidth + 5);
                else
                {
                    System.Windows.Controls.Canvas.SetLeft(RightValueText, maxWidth - RightValueText.ActualWidth);
                    System.Windows.Controls.Canvas.SetLeft(LeftValueText, System.Windows.Controls.Canvas.GetLeft(RightValueText) - 5 - LeftValueText.ActualWidth);
                }
            }

            // The F format gives fixed-point text with the culture's default number of decimals.
            LeftValueText.Text = string.Format("{0:F}", Value1);
            RightValueText.Text = string.Format("{0:F}", Value2);

            MiddleThumb.Background = ChannelColor;
            // The middle thumb is resized here because its span depends on the positions just
            // computed.
            UpdateMiddleThumbPosition();

            // Tick drawing stays behind the flag so ordinary value changes don't rebuild every
            // line.
            if (scaleDirty)
            {
                DrawScale();
                scaleDirty = false;
            }

            LeftValueText.Foreground = TextColor;
            RightValueText.Foreground = TextColor;
            lockUpdateStyle = false;
        }

        private void MoveLeftThumb(double Delta, bool AsPixel)
        {
            // Delta is in pixels for drags and in value units for keys. Pixels convert through the
            // span per pixel: 9 px with Min 0, Max 100 and maxPos 180 gives 5. Round then snaps to
            // StepSize, so with step 10 an amount of 5 becomes 10 and 4 becomes 0.
            double f = Delta;
            if (AsPixel)
                f = Delta * (Max - Min) / maxPos;
            f = Round(f);
            Value1 += f;
            // Values within a ten-thousandth of a step of either limit snap onto it, so sums that
            // drift slightly past or short of Min or Max land exactly on them; step 10 gives a
            // margin of 0.001.
            double corr = StepSize / 10000.0;
            if (Value1 >= Max - corr)
                Value1 = Max;
            if (Value1 <= Min + corr)
                Value1 = Min;
            if (Value1 < Min)
                Value1 = Min;
            if (Value1 > Max)
                Value1 = Max;
            // Pushing Value2 up keeps the range from inverting, so dragging the left thumb past
            // the right one carries the right one along.
            if (Value2 < Value1)
                Value2 = Value1;
            UpdateMiddleThumbPosition();
        }

        private void MoveRightThumb(double Delta, bool AsPixel)
        {
            double f = Delta;
            if (AsPixel)
                f = Delta * (Max - Min) / maxPos;
            f = Round(f);
            // A zero amount leaves Value2 untouched, so no property change fires for it.
            if (f != 0)
                Value2 += f;
            double corr = StepSize / 10000.0;
            if (Value2 >= Max - corr)
                Value2 = Max;
            if (Value2 <= Min + corr)
                Value2 = Min;
            if (Value2 > Max)
                Value2 = Max;
            if (Value2 < Min)
                Value2 = Min;
            // Mirrors MoveLeftThumb: a right thumb moved below the left one pulls Value1 down with
            // it.
            if (Value1 > Value2)
                Value1 = Value2;
            UpdateMiddleThumbPosition();
        }

        private void OnDragDeltaLeft(object sender, DragDeltaEventArgs e)
        {
            MoveLeftThumb(e.HorizontalChange, true);
            if (!Allowed)
            {
                if (OldCursor == null)
                    OldCursor = LeftThumb.Cursor;
                LeftThumb.Cursor = ForbiddenCursor;
            }
            else 
            {
                if (OldCursor != null)
                    LeftThumb.Cursor = OldCursor;
            }
        }

        private void OnDragDeltaMiddle(object sender, DragDeltaEventArgs e)
        {
            // The middle drag keeps width d. The leading end moves by the usual rules and the
            // other end follows, so clamping at a limit shifts the whole range instead of
            // shrinking it. For example, Value1 20, Value2 60, Max 100 and a drag worth +50 end at
            // 60 to 100.
            double d = Value2 - Value1;
            if (e.HorizontalChange > 0)
            {
                MoveRightThumb(e.HorizontalChange, true);
                Value1 = Value2 - d;
            }
            else
            {
                MoveLeftThumb(e.HorizontalChange, true);
                Value2 = Value1 + d;
            }
            if (!Allowed)
            {
                if (OldCursor == null)
                    OldCursor = MiddleThumb.Cursor;
                MiddleThumb.Cursor = ForbiddenCursor;
            }
            else
            {
                if (OldCursor != null)
                    MiddleThumb.Cursor = OldCursor;
            }
        }

        private void OnDragDeltaRight(object sender, DragDeltaEventArgs e)
        {
            MoveRightThumb(e.HorizontalChange, true);
            if (!Allowed)
            {
                if (OldCursor == null)
                    OldCursor = RightThumb.Cursor;
                RightThumb.Cursor = ForbiddenCursor;
            }
            else
            {
                if (OldCursor != null)
                    RightThumb.Cursor = OldCursor;
            }
        }

        private void OnRightThumbLoaded(object sender, RoutedEventArgs e)
        {
            // maxPos depends on the right thumb's actual width and its parent's, which are only
            // known after loading, so it is computed before the first real layout.
            CalcMaxPos();
            UpdateStyle();
        }

        private void OnMiddleThumbLoaded(object sender, RoutedEventArgs e)
        {
            UpdateStyle();
        }

        private void CalcMaxPos()
        {
            // A 200 px parent with 10 px thumbs gives 180.
            maxPos = ((FrameworkElement)RightThumb.Parent).ActualWidth - 2 * RightThumb.ActualWidth;
        }

        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only maxPos is updated here; thumb positions follow on the next UpdateStyle call.
            CalcMaxPos();
        }

        private void UpdateMiddleThumbPosition()
        {
            // The middle thumb is 8 px shorter than the left thumb and set 4 px from the top,
            // leaving 4 px above and below; the height is left unchanged while the left thumb is
            // under 8 px.
            if (LeftThumb.ActualHeight >= 8)
                MiddleThumb.Height = LeftThumb.ActualHeight - 8;
            // It spans from the left thumb's right edge to the right thumb's left edge, a gap
            // equal to PositionRight - PositionLeft; a negative gap keeps the previous width.
            if (PositionRight - PositionLeft >= 0)
                MiddleThumb.Width = PositionRight - PositionLeft;
            System.Windows.Controls.Canvas.SetLeft(MiddleThumb, PositionLeft + LeftThumb.ActualWidth);
            System.Windows.Controls.Canvas.SetRight(MiddleThumb, PositionRight);
            System.Windows.Controls.Canvas.SetTop(MiddleThumb, 4);
        }

        /// <summary>
        /// Moves an existing line's endpoints in place; unlike ScaleLine it adds nothing to the
        /// Scale canvas.
        /// </summary>
        private void MoveLine(Line l, double X1, double Y1, double X2, double Y2, Brush Color)
        {
            l.X1 = X1;
            l.X2 = X2;
            l.Y1 = Y1;
            l.Y2 = Y2;
        }

        /// <summary>
        /// Adds one 1 px tick to the Scale canvas, anchored at its origin so X and Y are Scale
        /// coordinates.
        /// </summary>
        private void ScaleLine(double X1, double Y1, double X2, double Y2, Brush Color)
        {
            Line l = new Line();
            l.Stroke = Color;
            l.StrokeThickness = 1;
            l.X1 = X1;
            l.X2 = X2;
            l.Y1 = Y1;
            l.Y2 = Y2;
            System.Windows.Controls.Canvas.SetLeft(l, 0);
            System.Windows.Controls.Canvas.SetTop(l, 0);
            Scale.Children.Add(l);
        }

        /// <summary>
        /// Draws one row of ticks every nStep value units across Min..Max, fitted to the Scale
        /// canvas width. dSize is the tick height as a share of the canvas height, times 0.9. nLeak
        /// skips each nLeak-th tick, where a coarser row draws instead; 0 skips none.
        /// </summary>
        private void DrawScale(double nStep, double dSize, int nLeak)
        {
            if (nStep == 0)
                return;
            Rect rc = new Rect(0.0, 0.0, Scale.ActualWidth, Scale.ActualHeight);

            double x, y, x1, y1;

            double dX = rc.Right - rc.Left;
            double dY = Max - Min;
            double minV = Min;
            Rect rect = new Rect(LeftThumb.ActualWidth, 0, rc.Width, rc.Height);

            // A 20 px tall scale with dSize 0.4 gives 7.2 px ticks, centred vertically.
            double dVert = Scale.ActualHeight * dSize * 0.9;

            // Ticks lie on the multiples of nStep, from the first one at or below Min; nCount
            // counts them from value 0, so every pass leaves out the same coarse ticks.
            long nCount = (long)Math.Floor(minV / nStep) - 1;
            double _dMax = Max;
            double countMax = Math.Floor(minV / nStep) * nStep;
            Rect bigWmfRECT = new Rect { X = rc.Left, Y = rc.Top, Width = rc.Width, Height = rc.Height };

            // A span of more than 2000 steps draws nothing for this row, capping the number of
            // lines created.
            if (countMax + 2000 * nStep < _dMax)
                return;
            while (countMax <= _dMax)
            {
                // Value-to-pixel map rounded to the nearest whole pixel: Min 0, Max 100, width 200
                // and value 10 give (int)(20 + 0.5) = 20.
                x = x1 = (int)((countMax - minV) * dX / dY + 0.5) + rc.Left;
                countMax += nStep;
                nCount += 1;
                // With ScaleSmall 10, ScaleMiddle 50 and Min 0, nLeak is 5, so the small row skips
                // 0, 50 and 100, which the middle row draws.
                if (nLeak == 0 || ((nCount % nLeak) != 0))
                {
                    // The first tick lies at or below Min, so when Min is not a multiple of nStep
                    // it maps to a negative x and is left out; Min 5 with step 10 drops the tick
                    // at 0.
                    if (x >= bigWmfRECT.Left)
                    {
                        double centerVert = (rc.Bottom - rc.Top) / 2 + rc.Top;
                        y = centerVert - dVert / 2;
                        y1 = centerVert + dVert / 2;
                        ScaleLine(x, y, x1, y1, ScaleColor);
                    }
                }
            }
        }

        private void DrawScale()
        {
            Scale.Children.Clear();
            // Rows go from fine to coarse with growing heights. The skip count is truncated to
            // int, so it lines up with the coarser row only when the spacings divide evenly;
            // ScaleMiddle 25 over ScaleSmall 10 gives 2, skipping 20 and 40.
            DrawScale(ScaleSmall, 0.4, (int)(ScaleMiddle / ScaleSmall));
            DrawScale(ScaleMiddle, 0.6, (int)(ScaleLarge / ScaleMiddle));
            DrawScale(ScaleLarge, 0.8, 0);
            // Width the ticks were drawn at, against which OnScaleSizeChanged computes its stretch
            // factor.
            OrigScaleWidth = Scale.ActualWidth;
        }

        private void OnScaleLoaded(object sender, EventArgs e)
        {
            // Only marks the scale; the drawing happens on the next UpdateStyle.
            scaleDirty = true;
        }

        private void OnScaleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            scaleDirty = true;
            UpdateStyle();

            // When the redraw above ran, OrigScaleWidth was just updated. When UpdateStyle was
            // locked, the old lines stay and are stretched by the ratio of new to drawn width:
            // drawn at 200 and now 300 gives 1.5. Lines without a ScaleTransform share one new
            // instance.
            double dX = e.NewSize.Width / OrigScaleWidth;
            ScaleTransform transform = new ScaleTransform(dX, 1);
            foreach (Line l in Scale.Children)
            {
                if (l.RenderTransform == null)
                    l.RenderTransform = transform;
                else if (l.RenderTransform is ScaleTransform)
                    (l.RenderTransform as ScaleTransform).ScaleX = dX;
                else
                    l.RenderTransform = transform;
            }
        }
        private void OnLeftThumbSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // DrawScale runs here directly, outside the lock. scaleDirty stays set, so the next
            // UpdateStyle draws the ticks once more.
            scaleDirty = true;
            UpdateMiddleThumbPosition();
            DrawScale();
        }
        /// <summary>
        /// Set for the duration of UpdateStyle; see the check at its start.
        /// </summary>
        bool lockUpdateStyle = false;
        private double OrigScaleWidth;

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            Focus();
            // Dragging an end thumb hides the middle bar until the drag completes, while the
            // middle thumb's own drag keeps it visible. The opacity is saved so the exact prior
            // value comes back.
            lastMiddleOpacity = MiddleThumb.Opacity;
            if (sender == RightThumb || sender == LeftThumb)
                MiddleThumb.Opacity = 0.0;
            Value1Sav = Value1;
            Value2Sav = Value2;
        }

        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            MiddleThumb.Opacity = lastMiddleOpacity;
            // Restores the cursor swapped in during the drag, then clears OldCursor so the next
            // drag saves afresh.
            if (sender is Thumb)
            {
                if (OldCursor != null)
                    (sender as Thumb).Cursor = OldCursor;
                OldCursor = null;
            }
            // Undoes the whole drag when not allowed, even though intermediate values were shown
            // and fired changes.
            if (!Allowed)
            {
                Value1 = Value1Sav;
                Value2 = Value2Sav;
            }
        }

        private double Round(double dValue)
        {
            // StepSize 0 turns every move into 0, freezing the thumbs. A step below the tiny
            // threshold, negative ones included, leaves the amount unrounded.
            if (StepSize == 0.0)
                return 0.0;
            if (StepSize < 0.00000000000000000000000000000000000000000000000001)
                return dValue;
            // Rounds to the nearest multiple with halves going up: with step 10, 15 gives 20 and
            // -15 gives -10.
            return Math.Floor(dValue / StepSize + 0.5) * StepSize;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl acts on the lower end and Shift on the upper end throughout; without a modifier
            // the whole range moves and keeps its width. Here Ctrl sends only Value1 to Min, Shift
            // collapses both to Min, and the plain key shifts the range to start at Min.
            if (e.Key == Key.Home)
            {
                Value1Sav = Value1;
                Value2Sav = Value2;
                double d = Value2 - Value1;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Value1 = Min;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    Value2 = Min;
                    Value1 = Min;
                }
                else
                {
                    Value1 = Min;
                    Value2 = Value1 + d;
                }
                if (!Allowed)
                {
                    Value1 = Value1Sav;
                    Value2 = Value2Sav;
                }
                e.Handled = true;
            }

            // End mirrors Home: Ctrl collapses both to Max, Shift sends only Value2 to Max, and
            // the plain key shifts the range to end at Max.
            if (e.Key == Key.End)
            {
                Value1Sav = Value1;
                Value2Sav = Value2;
                double d = Value2 - Value1;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Value1 = Max;
                    Value2 = Max;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    Value2 = Max;
                }
                else
                {
                    Value2 = Max;
                    Value1 = Value2 - d;
                }
                if (!Allowed)
                {
                    Value1 = Value1Sav;
                    Value2 = Value2Sav;
                }
                e.Handled = true;
            }

            // Key.Next is Page Down, so Page Down and Down act like Left, one step down. The plain
            // case moves Value1 and then restores the width, so at Min the lower end stays clamped
            // and nothing moves.
            if (e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Next)
            {
                Value1Sav = Value1;
                Value2Sav = Value2;
                double d = Value2 - Value1;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    MoveLeftThumb(-StepSize, false);
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    MoveRightThumb(-StepSize, false);
                }
                else
                {
                    MoveLeftThumb(-StepSize, false);
                    Value2 = Value1 + d;
                }
                // Reverts after each key when not allowed; every intermediate assignment still
                // fires the property callbacks.
                if (!Allowed)
                {
                    Value1 = Value1Sav;
                    Value2 = Value2Sav;
                }
                e.Handled = true;
            }
            // Key.Prior is Page Up. The plain case leads with the right thumb, so at Max the range
            // stops instead of shrinking. Ctrl moves the lower end up and carries Value2 along
            // when the two meet.
            if (e.Key == Key.Right || e.Key == Key.Prior || e.Key == Key.Up)
            {
                Value1Sav = Value1;
                Value2Sav = Value2;

                double d = Value2 - Value1;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    MoveLeftThumb(StepSize, false);
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    MoveRightThumb(StepSize, false);
                }
                else
                {
                    MoveRightThumb(StepSize, false);
                    Value1 = Value2 - d;
                }
                if (!Allowed)
                {
                    Value1 = Value1Sav;
                    Value2 = Value2Sav;
                }
                e.Handled = true;
            }
        }
    }
}
