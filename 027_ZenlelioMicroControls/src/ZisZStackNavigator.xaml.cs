/*
 * Shows a numeric range from Minimum to Maximum as a vertical strip in which Current, Lower, Upper
 * and Center are placed as Y offsets on named transforms, with tick marks drawn from Lower toward
 * Upper. Every change to a double property goes through PropsChanged to UpdateProps, which moves
 * the markers and, for the properties that affect the marks, restarts a 200 ms timer so
 * UpdateSlices runs once after the changes settle. Pressing the mouse captures it, moving onto a
 * Polygon while pressed starts a drag that writes Current, and releasing ends it. Three click
 * handlers run the Go commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zenlelio.Micro.Controls
{
    public partial class ZisZStackNavigator : UserControl
    {
        /// <summary>
        /// Pointer position in this control's coordinates from which the next drag step is
        /// measured; it is set on press and moved to the pointer on every move while the button is
        /// down.
        /// </summary>
        Point pStart;
        /// <summary>
        /// Latest pointer position seen by OnMouseMove.
        /// </summary>
        Point pCur;
        /// <summary>
        /// True from press to release; on its own it moves nothing, it only lets a drag begin.
        /// </summary>
        bool mouseDown;
        /// <summary>
        /// Becomes true once the pointer is over a Polygon with the button down, and stays true
        /// until release even after the pointer leaves the polygon.
        /// </summary>
        bool dragging;
        /// <summary>
        /// Debounce timer for rebuilding the marks; its tick stops it, so it fires once per
        /// restart.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        public ZisZStackNavigator()
        {
            InitializeComponent();
            // 200 ms of quiet time: since DeferUpdateSlices restarts the countdown, changes closer
            // together than this lead to a single rebuild.
            this.timer.Interval = new System.TimeSpan(0, 0, 0, 0, 200);
            this.timer.Tick += new System.EventHandler(this.timer_Tick);

            // The first build of the marks happens on the first tick, after the constructor has
            // returned.
            DeferUpdateSlices();
        }
        /// <summary>The property is changed.</summary>
        /// <param name="e">Data for the event.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
            // Rebuild first, then stop, so each restart gives exactly one rebuild.
            UpdateSlices();
            this.timer.Stop();
        }
        /// <summary>
        /// Linear map from a value to a Y offset, where larger values get smaller Y because Abs
        /// makes the subtraction hold whichever end is lower. Example: Minimum 0, Maximum 100,
        /// minimumTransform.Y 200, maximumTransform.Y 0 gives yrange 200, so z 25 maps to 200 - 25
        /// * 200 / 100 = 150.
        /// </summary>
        double ZPositionToY(double z)
        {
            // With Maximum equal to Minimum, range is 0 and the double division gives infinity or
            // NaN rather than throwing.
            double range = Maximum - Minimum;
            double yrange = System.Math.Abs(maximumTransform.Y - minimumTransform.Y);
            return minimumTransform.Y - ((z - Minimum) * yrange / range);
        }
        /// <summary>
        /// Inverse of ZPositionToY: with the same numbers, y 150 gives (200 - 150) / (200 / 100) +
        /// 0 = 25.
        /// </summary>
        double YToZPosition(double y)
        {
            double range = Maximum - Minimum;
            double yrange = System.Math.Abs(maximumTransform.Y - minimumTransform.Y);
            return ((minimumTransform.Y - y) / (yrange / range)) + Minimum;
        }

        // Transform the current values into positions
        private void UpdateProps(string propName)
        {
            // Each marker's Y is written only when it differs, so an unchanged marker raises no
            // transform change.
            double pos = ZPositionToY(this.Current);
            if (currentTransform.Y != pos)
                currentTransform.Y = pos;
            pos = ZPositionToY(this.Lower);
            if (lowerTransform.Y != pos)
                lowerTransform.Y = pos;
            pos = ZPositionToY(this.Upper);
            if (upperTransform.Y != pos)
                upperTransform.Y = pos;
            pos = ZPositionToY(this.Center);
            if (centerTransform.Y != pos)
                centerTransform.Y = pos;
            // Pixel distance from the Upper marker down to the Lower marker, at least 1. Example:
            // Lower 20 at Y 160 and Upper 80 at Y 40 give 120, and an Upper below Lower gives 1.
            // Setting it re-enters UpdateProps through PropsChanged once, which computes the same
            // value, so no further change is raised, and a value set from outside is replaced by
            // this one.
            RangeHeight = System.Math.Max(1, -(upperTransform.Y - lowerTransform.Y));
            // Only the listed names schedule a deferred rebuild of the marks; Current, Center and
            // RangeHeight just move markers.
            switch (propName)
            {
                case "Current":
                    break;
                case "Upper":
                case "Lower":
                case "Minimum":
                case "Maximum":
                case "Slices":
                case "Range":
                case "Interval":
                    DeferUpdateSlices();
                    break;
            }
        }
        #region DependencyProperties
        /// <summary>
        /// Every double property uses PropsChanged, so any change repositions all markers; defaults
        /// are Minimum 0, Maximum 100, Lower 20, Upper 80, Current and Center 50, Interval 5.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(0.0, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(100.0, new PropertyChangedCallback(PropsChanged)));
        /// <summary>
        /// Current binds two-way by default, so values written by dragging reach a bound source
        /// without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty CurrentProperty = DependencyProperty.Register("Current", typeof(double), typeof(ZisZStackNavigator), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty UpperProperty = DependencyProperty.Register("Upper", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(80.0, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty LowerProperty = DependencyProperty.Register("Lower", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(20.0, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(50.0, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty RangeHeightProperty = DependencyProperty.Register("RangeHeight", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(20.0, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(5.0, new PropertyChangedCallback(PropsChanged)));
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range", typeof(double), typeof(ZisZStackNavigator), new UIPropertyMetadata(50.0, new PropertyChangedCallback(PropsChanged)));
        /// <summary>
        /// The two lock flags have no change callback, so changing them repositions nothing.
        /// </summary>
        public static readonly DependencyProperty IsUpperLowerLockedProperty = DependencyProperty.Register("IsUpperLowerLocked", typeof(bool), typeof(ZisZStackNavigator), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsCenterLockedProperty = DependencyProperty.Register("IsCenterLocked", typeof(bool), typeof(ZisZStackNavigator), new UIPropertyMetadata(false));
        /// <summary>
        /// The command properties default to null, and the click handlers check for that before
        /// running them.
        /// </summary>
        public static readonly DependencyProperty GoUpperCommandProperty = DependencyProperty.Register("GoUpperCommand", typeof(ICommand), typeof(ZisZStackNavigator), new UIPropertyMetadata(null));
        public static readonly DependencyProperty GoLowerCommandProperty = DependencyProperty.Register("GoLowerCommand", typeof(ICommand), typeof(ZisZStackNavigator), new UIPropertyMetadata(null));
        public static readonly DependencyProperty GoCenterCommandProperty = DependencyProperty.Register("GoCenterCommand", typeof(ICommand), typeof(ZisZStackNavigator), new UIPropertyMetadata(null));
        /// <summary>
        /// Registered only for this type, so d is a ZisZStackNavigator; the property name selects
        /// the branch in UpdateProps.
        /// </summary>
        private static void PropsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZisZStackNavigator).UpdateProps(e.Property.Name);
        }

        #endregion DependencyProperties

        #region Delegation
        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }
        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
        public double Current
        {
            get
            {
                return (double)GetValue(CurrentProperty);
            }
            set
            {
                SetValue(CurrentProperty, value);
            }
        }
        public double Upper
        {
            get
            {
                return (double)GetValue(UpperProperty);
            }
            set
            {
                SetValue(UpperProperty, value);
            }
        }
        public double Lower
        {
            get
            {
                return (double)GetValue(LowerProperty);
            }
            set
            {
                SetValue(LowerProperty, value);
            }
        }
        public double RangeHeight
        {
            get
            {
                return (double)GetValue(RangeHeightProperty);
            }
            set
            {
                SetValue(RangeHeightProperty, value);
            }
        }
        public double Interval
        {
            get
            {
                return (double)GetValue(IntervalProperty);
            }
            set
            {
                SetValue(IntervalProperty, value);
            }
        }
        public double Range
        {
            get
            {
                return (double)GetValue(RangeProperty);
            }
            set
            {
                SetValue(RangeProperty, value);
            }
        }
        public double Center
        {
            get
            {
                return (double)GetValue(CenterProperty);
            }
            set
            {
                SetValue(CenterProperty, value);
            }
        }

        public bool IsUpperLowerLocked
        {
            get
            {
                return (bool)GetValue(IsUpperLowerLockedProperty);
            }
            set
            {
                SetValue(IsUpperLowerLockedProperty, value);
            }
        }
        public bool IsCenterLocked
        {
            get
            {
                return (bool)GetValue(IsCenterLockedProperty);
            }
            set
            {
                SetValue(IsCenterLockedProperty, value);
            }
        }
        public ICommand GoUpperCommand
        {
            get
            {
                return (ICommand)GetValue(GoUpperCommandProperty);
            }
            set
            {
                SetValue(GoUpperCommandProperty, value);
            }
        }
        public ICommand GoLowerCommand
        {
            get
            {
                return (ICommand)GetValue(GoLowerCommandProperty);
            }
            set
            {
                SetValue(GoLowerCommandProperty, value);
            }
        }
        public ICommand GoCenterCommand
        {
            get
            {
                return (ICommand)GetValue(GoCenterCommandProperty);
            }
            set
            {
                SetValue(GoCenterCommandProperty, value);
            }
        }
        #endregion Delegation
        /// <summary>
        /// Discards every mark and builds new ones, each a ContentControl styled with the
        /// SliceStyle resource; FindResource throws if that key cannot be found.
        /// </summary>
        private void UpdateSlices()
        {
            this.slicesGrid.Children.Clear();
            double interval;
            Style sliceStyle = (Style)this.FindResource("SliceStyle");
            // Caps the drawing at about 50 marks: for Lower 0, Upper 1000 and Interval 5 the step
            // becomes 1000 / 50 = 20. A zero or negative Interval falls back to the capped step.
            if (Interval > 0 && (Upper - Lower) / Interval < 50)
                interval = Interval;
            else
                interval = (Upper - Lower) / 50;

            // Marks start at Lower and stop before Upper: Lower 20, Upper 80, Interval 5 give 12
            // marks at 20, 25, …, 75. When Upper is at or below Lower the loop body never runs, so
            // no marks appear.
            for (double slice = Lower; slice < Upper; slice += interval)
            {
                ContentControl cc = new ContentControl();
                cc.Style = sliceStyle;
                // Each mark is placed at its value's Y with the same mapping the markers use.
                double y = ZPositionToY(slice);
                cc.RenderTransform = new TranslateTransform(0, y);
                this.slicesGrid.Children.Add(cc);
            }
        }

        /// <summary>
        /// Stop then Start resets the countdown, so the tick comes 200 ms after the last call.
        /// </summary>
        void DeferUpdateSlices()
        {
            this.timer.Stop();
            this.timer.Start();
        }
        /// <summary>
        /// Tracks the pointer, shows a vertical resize cursor over a Polygon, and while dragging
        /// turns pointer movement into a new Current.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            bool resetCursor = false;
            Point pos = e.GetPosition(this);
            pCur = pos;
            // Any Polygon under the pointer counts as a grab handle.
            HitTestResult hit = System.Windows.Media.VisualTreeHelper.HitTest(this, pos);
            if (hit != null)
            {
                if (hit.VisualHit is Polygon)
                {
                    Polygon icon = hit.VisualHit as Polygon;

                    if (icon != null)
                    {
                        if (mouseDown == true)
                        {
                            dragging = true;
                        }
                        else
                        {
                            this.Cursor = Cursors.SizeNS;
                            resetCursor = true;
                        }
                    }
                }
            }
            if (dragging == true)
            {
                this.Cursor = Cursors.SizeNS;
                resetCursor = true;
                // Moves the current marker by the pointer's step and converts back. Example with
                // the mapping above: Y 100 (value 50) and a 20 px move down give Y 120 and Current
                // (200 - 120) / 2 = 40. The result is not clamped to Minimum and Maximum.
                double y = currentTransform.Y;
                y += pCur.Y - pStart.Y;
                double zPos = YToZPosition(y);
                this.Current = zPos;
                // Resetting the start point makes each step relative to the previous move, not to
                // the press.
                pStart = pCur;
            }
            else if (mouseDown == true)
            {
                // Until the pointer reaches the marker, the start point follows it, so the drag
                // starts from there and not from the press point.
                pStart = pCur;
            }
            // Outside a polygon and not dragging, the cursor returns to the arrow.
            if (resetCursor == false)
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Capturing the mouse keeps moves and the release reaching this control when the pointer
        /// leaves it.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this);
            pStart = pos;
            this.CaptureMouse();
            mouseDown = true;
        }

        /// <summary>
        /// Clears both flags, so the next press must reach a Polygon again before dragging resumes.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            mouseDown = false;
            dragging = false;
            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// The command is executed without a CanExecute check; an unbound command property is
        /// null, and the click then does nothing.
        /// </summary>
        protected void UpperClick(object sender, RoutedEventArgs args)
        {
            if (GoUpperCommand != null)
                GoUpperCommand.Execute(null);
        }
        /// <summary>
        /// Like the other two handlers, it passes null as the command parameter, so the command
        /// must work without one.
        /// </summary>
        protected void CenterClick(object sender, RoutedEventArgs args)
        {
            if (GoCenterCommand != null)
                GoCenterCommand.Execute(null);
        }
        protected void LowerClick(object sender, RoutedEventArgs args)
        {
            if (GoLowerCommand != null)
                GoLowerCommand.Execute(null);
        }
    }
}
