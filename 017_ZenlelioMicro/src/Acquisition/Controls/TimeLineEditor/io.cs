/*
 * Draws the timeline container's edge lines and shows one experiment phase as a block on a canvas
 * that the user can move, stretch and open settings for. A block's place on the canvas comes from
 * two offsets on a shared time axis: its left is the start offset minus
 * TimeLineControlStartOffset, and its width is the stop offset minus the start offset.
 * PlaceOnCanvas applies both values. GetClickAction reads the pointer to choose stretch-start,
 * stretch-end or move, and CanDelta tells whether a delta keeps the block above a minimum width.
 * MoveMe, MoveStartTime and MoveEndTime apply a pixel delta, write the new offsets to the control
 * and to the bound TimeLinePhaseDataType, and raise PropertyChanged with event-style names. A
 * plain click opens a settings popup that is built when first needed and discarded when it closes.
 */
using System;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    #region TimelineEditorBorder

    public partial class TimelineEditorBorder
    {
        /// <summary>
        /// Brush for the two edge lines drawn in OnRender. No default is registered, so it stays
        /// null until a style, binding or code sets it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MyBorderBrush2Property =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "MyBorderBrush2",
                                                                       typeof(SolidColorBrush),
                                                                       typeof(TimelineEditorBorder)
                                                                 );

        public TimelineEditorBorder()
        {
            InitializeComponent();
        }

        public SolidColorBrush MyBorderBrush2
        {
            get { return (SolidColorBrush)GetValue(MyBorderBrush2Property); }
            set { SetValue(MyBorderBrush2Property, value); }
        }

        /// <summary>
        /// Draws only the bottom and right edges; the top and left edges are left to neighbouring
        /// elements. A pen's stroke is centred on its line, so each line is moved in by half the
        /// thickness to keep the whole stroke inside ActualWidth by ActualHeight. For example, with
        /// a thickness of 2 and a height of 40 the bottom line runs at y = 39 and covers y 38 to
        /// 40.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // A hidden element has nothing on screen, so it skips building the pen.
            if (!IsVisible)
            {
                return;
            }

            try
            {
                Pen pen = new Pen(MyBorderBrush2, TimelineEditorDataType.TimelineContainerBorderThickness);

                drawingContext.DrawLine(pen,
                                        new System.Windows.Point(0, ActualHeight - TimelineEditorDataType.TimelineContainerBorderThickness / 2),
                                        new System.Windows.Point(ActualWidth, ActualHeight - TimelineEditorDataType.TimelineContainerBorderThickness / 2));
                drawingContext.DrawLine(pen,
                                        new System.Windows.Point(ActualWidth - (TimelineEditorDataType.TimelineContainerBorderThickness / 2), 0),
                                        new System.Windows.Point(ActualWidth - (TimelineEditorDataType.TimelineContainerBorderThickness / 2), ActualHeight));
            }
            catch (DivideByZeroException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

    }
    #endregion

    #region TimeLineItemChangedEventArgs

    /// <summary>
    /// Carries one timeline edit: the manipulation mode, which action the pointer chose, and the
    /// horizontal pixel delta.
    /// </summary>
    internal class TimeLineItemChangedEventArgs : EventArgs
    {
        public TimeLineManipulationMode Mode { get; set; }
        public TimeLineAction Action { get; set; }
        public double DeltaX { get; set; }
    }
    #endregion

    #region TimeLinePhaseControl

    /// <summary>
    /// A Button whose template supplies the phase border, the resize indicators and the action
    /// indicators. Its DataContext is expected to be a TimeLinePhaseDataType. Positioning assumes
    /// the parent is a Canvas, because every placement goes through Canvas.SetLeft and
    /// Canvas.GetLeft.
    /// </summary>
    public class TimeLinePhaseControl : Button
    {
        /// <summary>
        /// Set to false by OnMouseLeave unless a mouse button is held while the pointer leaves.
        /// Defaults to false.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsExpandedProperty =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "IsExpanded",
                                                                       typeof(bool),
                                                                       typeof(TimeLinePhaseControl),
                                                                       new System.Windows.UIPropertyMetadata(false)
                                                                 );

        /// <summary>
        /// Pixel size of one time unit. CanDelta uses a third of it as the smallest width allowed
        /// when shrinking. Any change re-places the block through OnUnitSizeChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UnitSizeProperty =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "UnitSize",
                                                                       typeof(double),
                                                                       typeof(TimeLinePhaseControl),
                                                                       new System.Windows.UIPropertyMetadata(1.0, OnUnitSizeChanged)
                                                                 );

        /// <summary>
        /// Axis offset shown at the canvas's left edge. It is subtracted from the start offset to
        /// give the block's left, and the move methods add it back to turn a canvas left into a
        /// start offset. Any change re-places the block.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TimeLineControlStartOffsetProperty =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "TimeLineControlStartOffset",
                                                                       typeof(double),
                                                                       typeof(TimeLinePhaseControl),
                                                                       new System.Windows.UIPropertyMetadata
                                                                       (
                                                                             0.0, OnTimeLineControlStartOffsetChanged
                                                                       )
                                                                 );

        /// <summary>
        /// Width in pixels of the zone at each end of the block where a press stretches that edge
        /// instead of moving the block. Defaults to 4.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EditBorderThresholdProperty =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "EditBorderThreshold",
                                                                       typeof(double),
                                                                       typeof(TimeLinePhaseControl),
                                                                       new System.Windows.UIPropertyMetadata(4.0, OnEditThresholdChanged)
                                                                 );

        /// <summary>
        /// Start of the phase on the axis, in the same pixel scale as the canvas. Bindings and
        /// styles write through SetValue and skip the CLR setter, so its PropertyChanged
        /// notification is raised only when code uses the property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StartExperimentBlockOffsetProperty =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "StartExperimentBlockOffset",
                                                                       typeof(double),
                                                                       typeof(TimeLinePhaseControl),
                                                                       new System.Windows.UIPropertyMetadata
                                                                       (
                                                                             0.0, OnStartExperimentBlockOffsetChanged
                                                                       )
                                                                 );

        /// <summary>
        /// End of the phase on the axis. Width is this value minus StartExperimentBlockOffset, and
        /// a negative difference is treated as zero. Like the start offset, it raises its
        /// notification only through the CLR setter.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StopExperimentBlockOffsetProperty =
                                                                 System.Windows.DependencyProperty.Register
                                                                 (
                                                                       "StopExperimentBlockOffset",
                                                                       typeof(double),
                                                                       typeof(TimeLinePhaseControl),
                                                                       new System.Windows.UIPropertyMetadata
                                                                       (
                                                                             0.0, OnStopExperimentBlockOffsetChanged
                                                                       )
                                                                 );
        #region Members

        /// <summary>
        /// Editor-wide data held for outside users. No method shown reads it; layout constants come
        /// from the static members of TimelineEditorDataType.
        /// </summary>
        private TimelineEditorDataType timelineEditorData;

        /// <summary>
        /// Owning timeline. DeleteMyself uses it to remove this block, and does nothing while it is
        /// null.
        /// </summary>
        private TimeLineControl timeLineControl;

        /// <summary>
        /// Settings popup. OpenPropertiesWindow creates it when null, and ElementPopupClosed sets
        /// it back to null, so each opening after a close builds a fresh popup and editor control.
        /// </summary>
        private ElementPopup elementPopup = null;

        /// <summary>
        /// Template parts found in OnApplyTemplate. They stay null until a template is applied or
        /// when the template lacks them, which is why every use is null-checked.
        /// </summary>
        private Border phaseBorder;

        private Border leftIndicator;

        private Border rightIndicator;

        /// <summary>
        /// Backing value for ReadyToDraw. It starts true and is only read or written through that
        /// property.
        /// </summary>
        private bool ready = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Pushes the block down from the canvas top by the editor's shared phase margin.
        /// Horizontal placement is left to PlaceOnCanvas.
        /// </summary>
        public TimeLinePhaseControl()
        {
            Margin = new System.Windows.Thickness(0, TimelineEditorDataType.TimelinePhaseMarginTop, 0, 0);
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with action names such as "PhaseExperimentBlockOffsetChanged" or
        /// "PhasePropertySettingWindowClosed" as well as property-like names, so listeners must
        /// match these exact strings.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public bool CanAlign { set; get; }

        public bool AlignStart { set; get; }

        public double AlignPosition { set; get; }

        public TimeLineControl TimeLineControl
        {
            get { return timeLineControl; }
            set { timeLineControl = value; }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Wraps Width so that every assignment, including one with an unchanged value, raises
        /// "TimelinePhaseWidthChanged".
        /// </summary>
        public double MyWidth
        {
            get { return Width; }
            set
            {
                Width = value;
                OnPropertyChanged("TimelinePhaseWidthChanged");
            }
        }

        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { SetValue(UnitSizeProperty, value); }
        }

        public double TimeLineControlStartOffset
        {
            get { return (double)GetValue(TimeLineControlStartOffsetProperty); }
            set { SetValue(TimeLineControlStartOffsetProperty, value); }
        }

        public double StartExperimentBlockOffset
        {
            get { return (double)GetValue(StartExperimentBlockOffsetProperty); }
            set
            {
                SetValue(StartExperimentBlockOffsetProperty, value);
                OnPropertyChanged("StartExperimentBlockOffsetProperty");
            }
        }

        public double StopExperimentBlockOffset
        {
            get { return (double)GetValue(StopExperimentBlockOffsetProperty); }
            set
            {
                SetValue(StopExperimentBlockOffsetProperty, value);
                OnPropertyChanged("StopExperimentBlockOffsetProperty");
            }
        }


        public double EditBorderThreshold
        {
            get { return (double)GetValue(EditBorderThresholdProperty); }
            set { SetValue(EditBorderThresholdProperty, value); }
        }

        public TimelineEditorDataType TimelineEditorData
        {
            get { return timelineEditorData; }
            set { timelineEditorData = value; }
        }

        internal bool ReadyToDraw
        {
            get { return ready; }
            set { ready = value; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Finds each named template part and styles it from the editor's shared brushes and sizes.
        /// Parts not found are skipped. The lookup names must match the template's part names
        /// exactly as spelled.
        /// </summary>
        public override void OnApplyTemplate()
        {
            phaseBorder = Template.FindName("TimeLinePhaseBorder", this) as Border;
            if (phaseBorder != null)
            {
                phaseBorder.BorderBrush = TimelineEditorDataType.TimeLinePhaseLayer1Brush;
                phaseBorder.Background = TimelineEditorDataType.TimeLinePhaseLayer3Brush;
                phaseBorder.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                // A one-pixel left margin leaves a gap between blocks that sit next to each other.
                phaseBorder.Margin = new System.Windows.Thickness(1, 0, 0, 0);
                phaseBorder.Height = TimelineEditorDataType.TimelinePhaseHeight;
            }

            leftIndicator = Template.FindName("TimeLinePhaseColIndicatorLeft", this) as Border;
            if (leftIndicator != null)
            {
                // Resize indicators start hidden, and only OnMouseMove shows them while the
                // pointer is inside an edge zone.
                leftIndicator.Visibility = System.Windows.Visibility.Collapsed;
                leftIndicator.Background = TimelineEditorDataType.TimeLinePhaseResizeIndictorBrush;
                leftIndicator.Width = TimelineEditorDataType.TimeLinePhaseResizelIndicatorWidth;
            }
            rightIndicator = Template.FindName("TimeLinePhaseColIndicatorRight", this) as Border;
            if (rightIndicator != null)
            {
                rightIndicator.Visibility = System.Windows.Visibility.Collapsed;
                rightIndicator.Background = TimelineEditorDataType.TimeLinePhaseResizeIndictorBrush;
                rightIndicator.Width = TimelineEditorDataType.TimeLinePhaseResizelIndicatorWidth;
            }
            Border colorIndicator = Template.FindName("TimeLinePhaseColorIndicator", this) as Border;
            if (colorIndicator != null)
            {
                // These bindings have no Source, so they resolve against the inherited
                // DataContext, the phase, and follow its UseColor and ColorBrush values.
                System.Windows.Data.Binding visBind = new System.Windows.Data.Binding("UseColor");
                visBind.Mode = System.Windows.Data.BindingMode.TwoWay;
                visBind.Converter = new TLEboolToVisibilityConverter();
                colorIndicator.SetBinding(Border.VisibilityProperty, visBind);

                System.Windows.Data.Binding brushBind = new System.Windows.Data.Binding("ColorBrush");
                colorIndicator.SetBinding(Border.BackgroundProperty, brushBind);
                colorIndicator.Width = TimelineEditorDataType.TimeLinePhaseColorIndicatorWidth;
            }
            Border startAction = Template.FindName("TineLinePhaseActionIndicatorStart", this) as Border;
            if (startAction != null)
            {
                System.Windows.Data.Binding visBind2 = new System.Windows.Data.Binding("UseStartAction");
                visBind2.Mode = System.Windows.Data.BindingMode.TwoWay;
                visBind2.Converter = new TLEboolToVisibilityConverter();
                startAction.SetBinding(Border.VisibilityProperty, visBind2);
                startAction.Background = TimelineEditorDataType.TimeLinePhaseLayer3Brush;
            }

            Path startActionPath = Template.FindName("TineLinePhaseActionIndicatorStartPath", this) as Path;
            if (startActionPath != null)
            {
                startActionPath.Fill = TimelineEditorDataType.TimeLinePhaseLayer7Brush;
            }

            Border stopAction = Template.FindName("TineLinePhaseActionIndicatorStop", this) as Border;
            if (stopAction != null)
            {
                System.Windows.Data.Binding visBind2 = new System.Windows.Data.Binding("UseStopAction");
                visBind2.Mode = System.Windows.Data.BindingMode.TwoWay;
                visBind2.Converter = new TLEboolToVisibilityConverter();
                stopAction.SetBinding(Border.VisibilityProperty, visBind2);
                stopAction.Background = TimelineEditorDataType.TimeLinePhaseLayer3Brush;
            }

            Path stopActionPath = Template.FindName("TineLinePhaseActionIndicatorStopPath", this) as Path;
            if (stopActionPath != null)
            {
                stopActionPath.Fill = TimelineEditorDataType.TimeLinePhaseLayer7Brush;
            }
            // The base call comes last, after all parts have been looked up and styled.
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Closes any open popup before asking the owner to remove this block, so its settings do
        /// not stay on screen for a block that is gone. Without an owner, nothing happens, not even
        /// the popup closing.
        /// </summary>
        public void DeleteMyself()
        {
            if (TimeLineControl != null)
            {
                if (elementPopup != null)
                {
                    elementPopup.StaysOpen = false;
                    elementPopup.IsOpen = false;
                }
                TimeLineControl.RemoveTimeLineItemControl(this);
            }
        }

        /// <summary>
        /// Turns the start offset into a canvas left. For example, a start of 250 with a timeline
        /// start offset of 200 gives 50. The result is negative when the phase begins before the
        /// visible start.
        /// </summary>
        public double CalculateLeftPosition()
        {
            double offset = (double)GetValue(TimeLineControlStartOffsetProperty);
            return StartExperimentBlockOffset - offset;
        }

        /// <summary>
        /// Applies the offsets to layout. A zero width, for example when stop is not after start,
        /// leaves the last width in place. A negative left is applied too, so a block that begins
        /// before the visible start shifts with the axis and reaches into the canvas from the left.
        /// </summary>
        public void PlaceOnCanvas()
        {
            double width = CalculateWidth();
            if (width > 0)
            {
                MyWidth = width;
            }

            double left = CalculateLeftPosition();
            Canvas.SetLeft(this, left);
        }

        /// <summary>
        /// Casts DataContext directly, so a DataContext of another type throws InvalidCastException
        /// and a null one throws NullReferenceException at the view-model access.
        /// </summary>
        public void OpenPropertiesWindow()
        {
            TimeLinePhaseDataType phase = (TimeLinePhaseDataType)DataContext;
            TimeSeriesViewModel vm = phase.TimeSeriesViewModel;
            if (elementPopup == null)
            {
                CreateElementPopup(vm);
            }

            elementPopup.PlacementTarget = this;
            // With relative placement, a vertical offset of one phase height opens the popup just
            // under the block, aligned with its left edge.
            elementPopup.VerticalOffset = TimelineEditorDataType.TimelinePhaseHeight;
            elementPopup.HorizontalOffset = 0;

            // Re-assigned on every opening because a kept popup may have been built while a
            // different phase was bound.
            elementPopup.DataContext = phase;
            elementPopup.IsOpen = true;
            OnPropertyChanged("PhaseCtrlPropertyWindowOpened");
        }

        /// <summary>
        /// Stop minus start, clamped at zero. For example, 300 and 180 give 120, and 100 and 180
        /// give 0.
        /// </summary>
        internal double CalculateWidth()
        {
            try
            {
                double width = StopExperimentBlockOffset - StartExperimentBlockOffset;
                if (width < 0)
                {
                    width = 0;
                }
                return width;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the pointer in the control's own coordinates. With the default threshold of 4 and
        /// a width of 100, x below 4 stretches the start, x above 96 stretches the end, and
        /// anything else moves the block. The start edge is tested first, so it wins when the block
        /// is narrower than twice the threshold.
        /// </summary>
        internal TimeLineAction GetClickAction()
        {
            double mouseX = System.Windows.Input.Mouse.GetPosition(this).X;

            double threshold = (double)GetValue(EditBorderThresholdProperty);

            if (mouseX < threshold)
            {
                return TimeLineAction.StretchStart;
            }
            if (mouseX > MyWidth - threshold)
            {
                return TimeLineAction.StretchEnd;
            }
            return TimeLineAction.Move;
        }

        /// <param name="startOrEnd">0 for the start edge, any other value for the end edge</param>
        /// <param name="deltaX"></param>
        internal bool CanDelta(int startOrEnd, double deltaX)
        {
            double unitSize = (double)GetValue(UnitSizeProperty);
            double unitMin = unitSize / 3;
            double nextSize = unitSize;

            switch (startOrEnd)
            {
                case 0: //start
                    if (deltaX < 0)
                    {
                        return true;
                    }
                    nextSize = MyWidth - deltaX;
                    return nextSize > unitMin;
                default: //end
                    if (deltaX > 0)
                    {
                        return true;
                    }
                    nextSize = MyWidth + deltaX;
                    return nextSize > unitMin;
            }
        }

        /// <summary>
        /// Returns left, width and right edge through the out arguments. Canvas.GetLeft returns NaN
        /// while Canvas.Left was never set, and NaN then carries into end.
        /// </summary>
        internal void GetPlacementInfo(out double left, out double width, out double end)
        {
            left = Canvas.GetLeft(this);
            width = MyWidth;
            end = left + MyWidth;
        }

        /// <summary>
        /// Shifts the whole block and keeps its duration taken from the offsets, not from MyWidth.
        /// For example, with left 30, a delta of -50 and offsets 230 to 330 on a timeline starting
        /// at 200, left clamps to 0 and the offsets become 200 to 300.
        /// </summary>
        internal void MoveMe(double deltaX)
        {
            double left = Canvas.GetLeft(this);
            left = left + deltaX;
            if (left < 0)
            {
                left = 0;
            }
            Canvas.SetLeft(this, left);
            // Read before the start offset changes, because both offsets are rewritten from it
            // afterwards.
            double originalWidth = StopExperimentBlockOffset - StartExperimentBlockOffset;
            StartExperimentBlockOffset = TimeLineControlStartOffset + left;
            StopExperimentBlockOffset = StartExperimentBlockOffset + originalWidth;
            // The phase model is updated only when DataContext is a TimeLinePhaseDataType, and the
            // notification is raised only in that case.
            TimeLinePhaseDataType curPhase = DataContext as TimeLinePhaseDataType;
            if (curPhase != null)
            {
                curPhase.StartExperimentBlockOffset = StartExperimentBlockOffset;
                curPhase.StopExperimentBlockOffset = StopExperimentBlockOffset;
                OnPropertyChanged("PhaseExperimentBlockOffsetChanged");
            }
        }

        /// <summary>
        /// Extends or shortens the end by a delta. For example, a width of 100 and a delta of 20
        /// give 120 and a stop offset of start plus 120. PlaceOnCanvas then recomputes the same
        /// width from the offsets. No lower bound is applied here.
        /// </summary>
        internal void MoveEndTime(double delta)
        {
            MyWidth = MyWidth + delta;
            StopExperimentBlockOffset = StartExperimentBlockOffset + MyWidth;
            PlaceOnCanvas();
            // Assigns the width to itself so that "TimelinePhaseWidthChanged" is raised once more
            // after PlaceOnCanvas.
            MyWidth = MyWidth;
            TimeLinePhaseDataType curPhase = DataContext as TimeLinePhaseDataType;
            if (curPhase != null)
            {
                curPhase.StopExperimentBlockOffset = StopExperimentBlockOffset;
                curPhase.UpdateWidth();
                OnPropertyChanged("PhaseExperimentBlockOffsetChanged");
            }
        }

        /// <summary>
        /// Moves the start edge while the stop offset stays fixed. For example, with left 10, width
        /// 100 and a delta of 5, left becomes 15, the start offset becomes the timeline start plus
        /// 15, and PlaceOnCanvas sets the width to stop minus the new start, 95.
        /// </summary>
        internal void MoveStartTime(double delta)
        {
            double left = Canvas.GetLeft(this);
            // A block already at the canvas's left edge ignores further outward stretching.
            if (left == 0 && delta < 0)
            {
                return;
            }
            left = left + delta;
            MyWidth = MyWidth - delta;
            if (left < 0)
            {
                MyWidth = MyWidth - left;
                left = 0;
            }
            Canvas.SetLeft(this, left);
            StartExperimentBlockOffset = TimeLineControlStartOffset + left;
            // PlaceOnCanvas replaces the width worked out above with stop minus the new start, so
            // the stop offset decides the final width.
            PlaceOnCanvas();
            MyWidth = MyWidth;

            TimeLinePhaseDataType curPhase = DataContext as TimeLinePhaseDataType;
            if (curPhase != null)
            {
                curPhase.StartExperimentBlockOffset = StartExperimentBlockOffset;
                curPhase.UpdateWidth();
                OnPropertyChanged("PhaseExperimentBlockOffsetChanged");
            }
        }

        /// <summary>
        /// Shows the left or right resize indicator while the pointer is inside that edge zone and
        /// hides both elsewhere, so the user sees which action a press would start.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            TimeLineAction action = GetClickAction();
            switch (action)
            {
                case TimeLineAction.StretchStart:
                    SetIndicators(System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed);
                    break;
                case TimeLineAction.StretchEnd:
                    SetIndicators(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Visible);
                    break;
                default:
                    SetIndicators(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed);
                    break;
            }
        }

        /// <summary>
        /// Rebuilt on each entry so the tooltip shows the phase's current description, duration and
        /// unit.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            UpdateToolTip();
        }

        /// <summary>
        /// Indicators are always hidden on leave. If the block is expanded and a button is still
        /// held, the method returns early, so IsExpanded stays true and base.OnMouseLeave is not
        /// called.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            SetIndicators(System.Windows.Visibility.Collapsed, System.Windows.Visibility.Collapsed);
            if (IsExpanded)
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed || e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    return;
                }
            }
            IsExpanded = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Overriding without calling the base means Click handlers and any Command are never
        /// raised. Shift-click does nothing here, and any other click opens the settings popup.
        /// </summary>
        protected override void OnClick()
        {
            bool isShiftPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                                  System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
            if (isShiftPressed == false)
            {
                OpenPropertiesWindow();
            }
        }
        #endregion

        #region Private/Protected/Internal Methods/Functions

        /// <summary>
        /// Called for every UnitSize change, and re-places the block from its current offsets.
        /// </summary>
        private static void OnUnitSizeChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            TimeLinePhaseControl src = d as TimeLinePhaseControl;
            if (src != null)
            {
                src.PlaceOnCanvas();
            }
        }

        private static void OnEditThresholdChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the visible start moves, and re-applies the block's left from its own
        /// offsets.
        /// </summary>
        private static void OnTimeLineControlStartOffsetChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            TimeLinePhaseControl src = d as TimeLinePhaseControl;
            if (src != null)
            {
                src.PlaceOnCanvas();
            }
        }

        private static void OnStartExperimentBlockOffsetChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnStopExperimentBlockOffsetChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnDistanceDelayOfPreviousPhaseChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Produces text such as "Description,  duration unit". The two spaces after the comma come
        /// from the literal. A DataContext of another type leaves the old tooltip in place.
        /// </summary>
        private void UpdateToolTip()
        {
            TimeLinePhaseDataType model = DataContext as TimeLinePhaseDataType;
            if (model != null)
            {
                ToolTip = model.Description + ",  " + model.Duration + " " + model.DurationUnitLevel.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Builds the popup with its phase editor. The editor gets the view model and a reference
        /// back to this block. The Closed handler is attached once for each popup created.
        /// </summary>
        private void CreateElementPopup(TimeSeriesViewModel timeSeriesViewModel)
        {
            elementPopup = new ElementPopup();            
            elementPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            elementPopup.IsFloatable = false;
            elementPopup.AdvancedModeVisibility = System.Windows.Visibility.Collapsed;
            TimelineEditorPhasePropertyControl control = new TimelineEditorPhasePropertyControl();
            control.TimeSeriesViewModel = timeSeriesViewModel;
            control.TimeLinePhaseControl = this;
            elementPopup.Content = control;
            elementPopup.StaysOpen = false;            
            elementPopup.Closed += new EventHandler(ElementPopupClosed);
        }

        /// <summary>
        /// Casts DataContext directly like OpenPropertiesWindow, so it throws if the phase is no
        /// longer bound. It refreshes the view model's ROI graphic element, notifies listeners,
        /// then drops the popup so the next opening builds a new one.
        /// </summary>
        void ElementPopupClosed(object sender, EventArgs e)
        {
            TimeLinePhaseDataType phase = (TimeLinePhaseDataType)DataContext;
            TimeSeriesViewModel vm = phase.TimeSeriesViewModel;
            vm.SetGraphicElementOnROIDefinitionImageDocument(vm.PhysiologyROISetup, 100);
            OnPropertyChanged("PhasePropertySettingWindowClosed");
            elementPopup = null;
        }

        /// <summary>
        /// Each indicator is null-checked because template parts may be missing or not yet found
        /// when the mouse events fire.
        /// </summary>
        private void SetIndicators(System.Windows.Visibility left, System.Windows.Visibility right)
        {
            if (leftIndicator != null)
            {
                leftIndicator.Visibility = left;
            }
            if (rightIndicator != null)
            {
                rightIndicator.Visibility = right;
            }
        }

        /// <summary>
        /// Copies the handler to a local so a subscriber removed between the null check and the
        /// call cannot cause a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }
    #endregion
}
