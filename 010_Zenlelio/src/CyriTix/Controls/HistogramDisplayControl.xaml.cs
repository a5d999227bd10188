/*
 * Turns mouse drags into changes of Low, High and Gamma, which are stored as fractions of the
 * MinValue..MaxValue span. Every dependency property change reaches a static callback, and while
 * isActive is set (from IsVisibleChanged) that callback calls FillHistogramControl. In merged
 * state this draws one curve per channel; otherwise it places the handles, the shaded bounds and a
 * single curve for the selected channel. OnDragDelta converts pixel movement into data units and
 * writes Low, High or Gamma back, so each drag re-enters the callbacks and redraws. Mouse handlers
 * add, move and remove spline anchors, and CheckInvertRange swaps Low and High when they cross.
 */
namespace CyriTix.Controls
{
    using Zenlelio.Micro.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Graphics;
    using View;
    using ViewModels;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    ///     Interaction logic for HistogramDisplayControl.xaml.
    /// </summary>
    public partial class HistogramDisplayControl
    {
        #region Static Fields

        /// <summary>
        /// The display lines dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty DisplayLinesProperty = DependencyProperty.Register(
            "DisplayLines",
            typeof(GraphicElementCollection),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The viewer dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty ViewerProperty = DependencyProperty.Register(
            "Viewer",
            typeof(object),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(null, OnViewerChanged));

        /// <summary>
        /// The display setting dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty DisplaySettingProperty = DependencyProperty.Register(
            "DisplaySetting",
            typeof(object),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(null, OnDisplaySettingChanged));

        /// <summary>
        /// The low dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")]
        public static readonly DependencyProperty LowProperty = DependencyProperty.Register(
            "Low",
            typeof(double),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLowChanged));

        /// <summary>
        /// The high dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")]
        public static readonly DependencyProperty HighProperty = DependencyProperty.Register(
            "High",
            typeof(double),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHighChanged));

        /// <summary>
        /// The maximum value dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(1d, OnMaxValueChanged));

        /// <summary>
        /// The minimum value dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(0d, OnMinValueChanged));

        /// <summary>
        /// The current maximum low value dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentMaxLowValueProperty = DependencyProperty.Register(
            "CurrentMaxLowValue",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(1d));

        /// <summary>
        /// The current minimum high value dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentMinHighValueProperty = DependencyProperty.Register(
            "CurrentMinHighValue",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(0d));

        /// <summary>
        /// The maximum range high dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxRangeHighProperty = DependencyProperty.Register(
            "MaxRangeHigh",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(1d, OnMaxRangeHighChanged));

        /// <summary>
        /// The gamma dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")]
        public static readonly DependencyProperty GammaProperty = DependencyProperty.Register(
            "Gamma",
            typeof(double),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGammaChanged));

        /// <summary>
        /// The is advanced mode dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdvancedModeProperty = DependencyProperty.Register(
            "IsAdvancedMode",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(true, OnIsAdvancedModeChanged));

        /// <summary>
        /// The is merged state dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMergedStateProperty = DependencyProperty.Register(
            "IsMergedState",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false, OnIsMergedStateChanged));

        /// <summary>
        /// The histogram range low dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty HistogramRangeLowProperty = DependencyProperty.Register(
            "HistogramRangeLow",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(0d, OnHistogramRangeLowChanged));

        /// <summary>
        /// The histogram range high dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty HistogramRangeHighProperty = DependencyProperty.Register(
            "HistogramRangeHigh",
            typeof(double),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(1d, OnHistogramRangeHighChanged));

        /// <summary>
        /// The is log enabled dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty IsLogEnabledProperty = DependencyProperty.Register(
            "IsLogEnabled",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false, OnIsLogEnabledChanged));

        /// <summary>
        /// The is skip enabled dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty IsSkipEnabledProperty = DependencyProperty.Register(
            "IsSkipEnabled",
            typeof(bool), 
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false, OnIsSkipEnabledChanged));

        /// <summary>
        /// The selected channel dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedChannelProperty = DependencyProperty.Register(
            "SelectedChannel",
            typeof(ChannelSetting),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(null, OnSelectedChannelChanged));

        /// <summary>
        /// The is spline mode dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSplineModeProperty = DependencyProperty.Register(
            "IsSplineMode",
            typeof(bool),
            typeof(HistogramDisplayControl), 
            new UIPropertyMetadata(false, OnIsSplineModeChanged));

        /// <summary>
        /// The spline points dependency property.
        /// </summary>
        public static readonly DependencyProperty SplinePointsProperty = DependencyProperty.Register(
            "SplinePoints",
            typeof(PointCollection),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSplinePointsChanged));

        /// <summary>
        /// The is auto range available dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAutoRangeAvailableProperty = DependencyProperty.Register(
            "IsAutoRangeAvailable",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The can change bit range dependency property.
        /// </summary>
        public static readonly DependencyProperty CanChangeBitRangeProperty = DependencyProperty.Register(
            "CanChangeBitRange",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The current bit range dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range",
            typeof(string),
            typeof(HistogramDisplayControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRangeChanged));

        /// <summary>
        /// The modification id dependency property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004", Justification = "Use of proper DependencyProperty definition.")] 
        public static readonly DependencyProperty ModificationIdProperty = DependencyProperty.Register(
            "ModificationId",
            typeof(int),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(0, OnModificationIdChanged));

        /// <summary>
        /// The is float dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFloatProperty = DependencyProperty.Register(
            "IsFloat",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// True if the range is inverted.
        /// </summary>
        public static readonly DependencyProperty IsInvertRangeProperty = DependencyProperty.Register(
            "IsInvertRange",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// True if inverted lows and highs should be corrected automatically.
        /// </summary>
        public static readonly DependencyProperty CheckInvertRangesProperty = DependencyProperty.Register(
            "CheckInvertRanges",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// True if hue mode is active.
        /// </summary>
        public static readonly DependencyProperty HueModeProperty = DependencyProperty.Register(
            "HueMode",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// True if selection of channels on histogram is possible.
        /// </summary>
        public static readonly DependencyProperty AllowSelectionProperty = DependencyProperty.Register(
            "AllowSelection",
            typeof(bool),
            typeof(HistogramDisplayControl),
            new UIPropertyMetadata(true));

        #endregion

        #region Fields

        /// <summary>
        /// The display setting currently displayed by the histogram.
        /// </summary>
        private DisplaySetting currentDisplaySetting;

        /// <summary>
        /// True if the histogram is set to active (visible and actively drawing).
        /// </summary>
        private bool isActive;

        /// <summary>
        /// The index of the spline point currently being updated.
        /// </summary>
        private int activeAnchorIndex = -1;

        /// <summary>
        /// The index of the spline point to be removed.
        /// </summary>
        private int removeAnchorIndex = -1;

        /// <summary>
        /// Overrides the automatic invert range correction. If true values are not corrected.
        /// </summary>
        private bool doNotCheckInvertRanges;

        /// <summary>
        /// The item currently checked in the menu.
        /// </summary>
        private MenuItem checkedItem;

        /// <summary>
        /// The default stroke brush for the anchor points.  Constructing this brush when necessary
        /// has a performance benefit.
        /// </summary>
        private SolidColorBrush anchorPointsStrokeDefault;

        /// <summary>
        /// The default background brush for the anchor points.  Constructing this brush when necessary
        /// has a performance benefit.
        /// </summary>
        private SolidColorBrush anchorPointsBackgroundDefault;

        /// <summary>
        /// The default fill brush for the anchor points.  Constructing this brush when necessary
        /// has a performance benefit.
        /// </summary>
        private SolidColorBrush anchorPointsFillDefault;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDisplayControl"/> class.
        /// </summary>
        public HistogramDisplayControl()
        {
            // InitializeComponent must run first, because UpdateBrushes writes to the named
            // histogram and anchorPointsGraphics elements that it creates.
            this.InitializeComponent();

            // The metadata default for DisplayLines is null, so each instance gets its own
            // collection here. The XAML binds the display lines items control to it, and
            // EnsureCapacity and TrimCapacity later grow and shrink it in place rather than
            // replacing it.
            this.SetValue(DisplayLinesProperty, new GraphicElementCollection());
            // Brushes are applied once at construction so the anchor graphics have brushes before
            // the first render; OnRender applies them again on every render pass.
            this.UpdateBrushes();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the DisplayLines.
        /// </summary>
        public GraphicElementCollection DisplayLines
        {
            // There is no public setter; callers change the curves only through the redraw
            // methods, which reuse the PolylineGraphics items by index.
            get
            {
                return (GraphicElementCollection)this.GetValue(DisplayLinesProperty);
            }
        }

        /// <summary>
        /// Gets or sets the Viewer.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1023", Justification = "Clr Property.")]
        public object Viewer
        {
            get
            {
                return this.GetValue(ViewerProperty);
            }

            set
            {
                this.SetValue(ViewerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DisplaySetting.
        /// </summary>
        public object DisplaySetting
        {
            get
            {
                return this.GetValue(DisplaySettingProperty);
            }

            set
            {
                this.SetValue(DisplaySettingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Low.
        /// </summary>
        public double Low
        {
            // Low is used as a fraction of the MinValue..MaxValue span: UpdateLowValueText maps it
            // back with Low * (MaxValue - MinValue) + MinValue, and the drag code keeps it at or
            // above 0. It binds two-way, so every drag writes through to the bound source, and
            // each change runs OnLowChanged.
            get
            {
                return (double)this.GetValue(LowProperty);
            }

            set
            {
                this.SetValue(LowProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the High.
        /// </summary>
        public double High
        {
            // High uses the same fractional scale as Low. Drags cap it at 1 or at
            // HistogramRangeHigh and keep its raw value at or above CurrentMinHighValue. When
            // CheckInvertRanges is on, a High that drops below Low is swapped back by
            // CheckInvertRange.
            get
            {
                return (double)this.GetValue(HighProperty);
            }

            set
            {
                this.SetValue(HighProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the MaxValue.
        /// </summary>
        public double MaxValue
        {
            // MaxValue and MinValue only turn the fractions into raw values, both for the tooltip
            // text and for the CurrentMaxLowValue and CurrentMinHighValue limits in OnDragDelta.
            // Changing either one refreshes both tooltips, because both texts depend on the span.
            get
            {
                return (double)this.GetValue(MaxValueProperty);
            }

            set
            {
                this.SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the MinValue.
        /// </summary>
        public double MinValue
        {
            get
            {
                return (double)this.GetValue(MinValueProperty);
            }

            set
            {
                this.SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the CurrentMaxLowValue.
        /// </summary>
        public double CurrentMaxLowValue
        {
            // Given in raw units, not as a fraction. The low drag path converts (Low + delta) *
            // (MaxValue - MinValue) + MinValue and clamps the delta so this value is never
            // exceeded. Nothing in this class writes it, so the default of 1 applies until a
            // binding sets it.
            get
            {
                return (double)this.GetValue(CurrentMaxLowValueProperty);
            }

            set
            {
                this.SetValue(CurrentMaxLowValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the CurrentMinHighValue.
        /// </summary>
        public double CurrentMinHighValue
        {
            // Also in raw units. The high drag paths clamp the delta so that (High + delta) *
            // (MaxValue - MinValue) + MinValue never falls below this value.
            get
            {
                return (double)this.GetValue(CurrentMinHighValueProperty);
            }

            set
            {
                this.SetValue(CurrentMinHighValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the MaxRangeHigh.
        /// </summary>
        public double MaxRangeHigh
        {
            get
            {
                return (double)this.GetValue(MaxRangeHighProperty);
            }

            set
            {
                this.SetValue(MaxRangeHighProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Gamma.
        /// </summary>
        public double Gamma
        {
            // Gamma is the exponent of the display curve: the position within Low..High is raised
            // to Gamma. The drag handlers keep it between 0.01 and 16. The bottom centre thumb's
            // Tag binds to it, so its tooltip shows the value with two decimals.
            get
            {
                return (double)this.GetValue(GammaProperty);
            }

            set
            {
                this.SetValue(GammaProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsAdvancedMode.
        /// </summary>
        public bool IsAdvancedMode
        {
            // When this is false, no curves or on-line thumbs are drawn, because
            // RefillDisplayLines, UpdateThumbsOnDisplayLine and UpdateDisplayLine return at once.
            // UpdateBoundingBox also skips the gamma thumb, so only the shaded bounds and the
            // black and white thumbs still move.
            get
            {
                return (bool)this.GetValue(IsAdvancedModeProperty);
            }

            set
            {
                this.SetValue(IsAdvancedModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsMergedState.
        /// </summary>
        public bool IsMergedState
        {
            // In merged state the control draws a curve for every channel, turns channel selection
            // off and does not reposition the thumbs on the curve; see FillHistogramControl. The
            // bottom thumb stacking order also depends on it.
            get
            {
                return (bool)this.GetValue(IsMergedStateProperty);
            }

            set
            {
                this.SetValue(IsMergedStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the HistogramRangeLow.
        /// </summary>
        public double HistogramRangeLow
        {
            // HistogramRangeLow and HistogramRangeHigh give the visible window in the same
            // fractional units as Low and High. Every pixel position is (value -
            // HistogramRangeLow) / (HistogramRangeHigh - HistogramRangeLow) * canvas width, and
            // the drawing and dragging code stops when that span is zero.
            get
            {
                return (double)this.GetValue(HistogramRangeLowProperty);
            }

            set
            {
                this.SetValue(HistogramRangeLowProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the HistogramRangeHigh.
        /// </summary>
        public double HistogramRangeHigh
        {
            get
            {
                return (double)this.GetValue(HistogramRangeHighProperty);
            }

            set
            {
                this.SetValue(HistogramRangeHighProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsLogEnabled.
        /// </summary>
        public bool IsLogEnabled
        {
            // Pushed to the histogram graphics only while active. It is pushed again whenever the
            // control becomes visible or DisplaySetting changes, so a change made while hidden is
            // picked up later.
            get
            {
                return (bool)this.GetValue(IsLogEnabledProperty);
            }

            set
            {
                this.SetValue(IsLogEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSkipEnabled.
        /// </summary>
        public bool IsSkipEnabled
        {
            get
            {
                return (bool)this.GetValue(IsSkipEnabledProperty);
            }

            set
            {
                this.SetValue(IsSkipEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedChannel.
        /// </summary>
        public ChannelSetting SelectedChannel
        {
            // Set by clicking a channel in OnPreviewMouseDown and passed on to the display
            // setting, whose selected channel the histogram graphics draws. A null value makes GetIsSplineMode consult every
            // channel and makes AddSplinePoint refuse new points.
            get
            {
                return (ChannelSetting)this.GetValue(SelectedChannelProperty);
            }

            set
            {
                this.SetValue(SelectedChannelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSplineMode.
        /// </summary>
        public bool IsSplineMode
        {
            get
            {
                return (bool)this.GetValue(IsSplineModeProperty);
            }

            set
            {
                this.SetValue(IsSplineModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the SplinePoints.
        /// </summary>
        public PointCollection SplinePoints
        {
            // Anchor points, with X as a fraction of the Low..High span and Y in 0..1.
            // AddSplinePoint keeps them sorted by X and stops adding at 8 points. The handlers
            // edit the collection in place, which raises no property change, so each edit is
            // followed by an explicit FillHistogramControl.
            get
            {
                return (PointCollection)this.GetValue(SplinePointsProperty);
            }

            set
            {
                this.SetValue(SplinePointsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsAutoRangeAvailable.
        /// </summary>
        public bool IsAutoRangeAvailable
        {
            get
            {
                return (bool)this.GetValue(IsAutoRangeAvailableProperty);
            }

            set
            {
                this.SetValue(IsAutoRangeAvailableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CanChangeBitRange.
        /// </summary>
        public bool CanChangeBitRange
        {
            get
            {
                return (bool)this.GetValue(CanChangeBitRangeProperty);
            }

            set
            {
                this.SetValue(CanChangeBitRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Range.
        /// </summary>
        public string Range
        {
            // Holds the Tag strings of the bit range menu items: "8", "10", "12", "14", "16" or
            // "Auto". OnRangeChanged applies the numeric values and checks the matching menu item.
            get
            {
                return (string)this.GetValue(RangeProperty);
            }

            set
            {
                this.SetValue(RangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ModificationId.
        /// </summary>
        public int ModificationId
        {
            get
            {
                return (int)this.GetValue(ModificationIdProperty);
            }

            set
            {
                this.SetValue(ModificationIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsFloat.
        /// </summary>
        public bool IsFloat
        {
            // Chooses between "g5" formatting (five significant digits) and "N0" formatting (whole
            // numbers with group separators) for the low and high tooltips.
            get
            {
                return (bool)this.GetValue(IsFloatProperty);
            }

            set
            {
                this.SetValue(IsFloatProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsInvertRange.
        /// </summary>
        public bool IsInvertRange
        {
            // Only CheckInvertRange writes this, and it flips the flag every time it swaps Low and
            // High. The flag tells that method which brushes to restore on the next crossing.
            get
            {
                return (bool)this.GetValue(IsInvertRangeProperty);
            }

            set
            {
                this.SetValue(IsInvertRangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether HueMode.
        /// </summary>
        public bool HueMode
        {
            // When true, SetRangeHigh marks each channel's histogram as hue mode instead of
            // applying a bit range.
            get
            {
                return (bool)this.GetValue(HueModeProperty);
            }

            set
            {
                this.SetValue(HueModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CheckInvertRanges.
        /// </summary>
        public bool CheckInvertRanges
        {
            // Gates CheckInvertRange: while this is false, Low and High may cross without being
            // swapped.
            get
            {
                return (bool)this.GetValue(CheckInvertRangesProperty);
            }

            set
            {
                this.SetValue(CheckInvertRangesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AllowSelection.
        /// </summary>
        public bool AllowSelection
        {
            // Passed to the histogram graphics outside merged state. It is also checked before
            // click selection and before the selection cursor is shown. Merged state turns
            // selection off no matter what this value is.
            get
            {
                return (bool)this.GetValue(AllowSelectionProperty);
            }

            set
            {
                this.SetValue(AllowSelectionProperty, value);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the text color and text string.
        /// </summary>
        public void UpdateValuesText()
        {
            // Public so that callers can refresh both tooltips after changing something that is
            // not one of the properties whose callbacks already refresh the text.
            this.UpdateLowValueText();
            this.UpdateHighValueText();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when rendering is invoked.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing Context.
        /// </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Brushes are resolved again on every render pass, so resources that appear or change
            // after construction take effect. Nothing else is drawn here; all visuals come from
            // child elements.
            this.UpdateBrushes();
        }

        /// <summary>
        /// Called when style is changed.
        /// </summary>
        /// <param name="oldStyle">
        /// The old Style.
        /// </param>
        /// <param name="newStyle">
        /// The new Style.
        /// </param>
        protected override void OnStyleChanged(Style oldStyle, Style newStyle)
        {
        }

        /// <summary>
        /// Called when viewer is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnViewerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                // Runs whether or not the control is active; the Viewer object becomes the data
                // source of the histogram graphics and is also read when choosing curve colours.
                histogramDisplayControl.histogram.Data = histogramDisplayControl.Viewer;
            }
        }

        /// <summary>
        /// Called when display setting is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnDisplaySettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                // The property is typed object, so the cast yields null for any other type. A null
                // setting makes RefillDisplayLines, UpdateThumbsOnDisplayLine and SetRangeHigh do
                // nothing.
                histogramDisplayControl.currentDisplaySetting = histogramDisplayControl.DisplaySetting as DisplaySetting;

                // Hidden controls skip the redraw; HistogramDisplayControl_IsVisibleChanged runs a
                // full fill when the control becomes visible again.
                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                    histogramDisplayControl.histogram.IsLogEnabled = histogramDisplayControl.IsLogEnabled;
                }
            }
        }

        /// <summary>
        /// Called when low is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnLowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                // The anchor graphics are updated even while inactive, so the anchors line up as
                // soon as the control is shown.
                histogramDisplayControl.anchorPointsGraphics.Low = histogramDisplayControl.Low;
                
                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                    // The text is refreshed before the inversion check. If CheckInvertRange swaps
                    // the values, its assignments re-enter OnLowChanged and OnHighChanged, which
                    // redraw and update the text again.
                    histogramDisplayControl.UpdateLowValueText();

                    // check if low/high is inverted
                    histogramDisplayControl.CheckInvertRange();
                }
            }
        }

        /// <summary>
        /// Called when high is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnHighChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                histogramDisplayControl.anchorPointsGraphics.High = histogramDisplayControl.High;
                
                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                    histogramDisplayControl.UpdateHighValueText();

                    // check if low/high is inverted
                    histogramDisplayControl.CheckInvertRange();
                }
            }
        }

        /// <summary>
        /// Called when maximum value is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // Low and High are fractions, so a new span changes both displayed raw values
                    // even though Low and High themselves did not change.
                    histogramDisplayControl.FillHistogramControl();
                    histogramDisplayControl.UpdateLowValueText();
                    histogramDisplayControl.UpdateHighValueText();
                }
            }
        }

        /// <summary>
        /// Called when minimum value is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                    histogramDisplayControl.UpdateLowValueText();
                    histogramDisplayControl.UpdateHighValueText();
                }
            }
        }

        /// <summary>
        /// Called when maximum range high is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnMaxRangeHighChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // No drawing or clamping code in this class reads MaxRangeHigh, so this only
                    // forces a refill.
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Called when gamma is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnGammaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // The tooltip follows the binding on the thumb's Tag. The refill moves the
                    // gamma thumbs on the curve and the bottom centre thumb.
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Called when is merged state is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnIsMergedStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // The stacking order is set only here and only while active. In both branches
                    // the white thumb is lowest; the topmost thumb receives the mouse where the
                    // triangles overlap, for example when Low and High are close together.
                    histogramDisplayControl.FillHistogramControl();
                    if (histogramDisplayControl.IsMergedState)
                    {
                        // center thumb should be on top
                        Panel.SetZIndex(histogramDisplayControl.bottomBlackThumb, 1);
                        Panel.SetZIndex(histogramDisplayControl.bottomCenterThumb, 2);
                        Panel.SetZIndex(histogramDisplayControl.bottomWhiteThumb, 0); 
                    }
                    else
                    {
                        // black thumb should be on top
                        Panel.SetZIndex(histogramDisplayControl.bottomBlackThumb, 2);
                        Panel.SetZIndex(histogramDisplayControl.bottomCenterThumb, 1);
                        Panel.SetZIndex(histogramDisplayControl.bottomWhiteThumb, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Called when is advanced mode is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnIsAdvancedModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // Switching mode needs a refill because the bounding box, the curves and the
                    // thumbs each check IsAdvancedMode.
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Called when histogram range low is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnHistogramRangeLowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                // The anchor graphics need the visible window to map anchor fractions to pixels.
                // This value is also set on every visibility change.
                histogramDisplayControl.anchorPointsGraphics.RangeLow = histogramDisplayControl.HistogramRangeLow;

                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Called when histogram range high is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnHistogramRangeHighChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                histogramDisplayControl.anchorPointsGraphics.RangeHigh = histogramDisplayControl.HistogramRangeHigh;

                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Called when is log enabled is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnIsLogEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // Only the log flag is forwarded; no refill is needed because the curves and
                    // thumbs do not depend on it.
                    histogramDisplayControl.histogram.IsLogEnabled = histogramDisplayControl.IsLogEnabled;
                }
            }
        }

        /// <summary>
        /// Called when is skip enabled is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnIsSkipEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // Forwarded only while active; unlike the log flag, the visibility handler
                    // does not forward it again.
                    histogramDisplayControl.histogram.IsSkipEnabled = histogramDisplayControl.IsSkipEnabled;
                }
            }
        }

        /// <summary>
        /// Called when selected channel is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnSelectedChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                // The histogram graphics draws the display setting's selected channel.
                if (histogramDisplayControl.currentDisplaySetting != null && e.NewValue != null)
                {
                    histogramDisplayControl.currentDisplaySetting.SelectedChannel = (ChannelSetting)e.NewValue;
                }

                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                    // Which channel is selected decides GetIsSplineMode when the control's own
                    // IsSplineMode is not used, so the gamma thumb's visibility is re-evaluated
                    // here.
                    histogramDisplayControl.UpdateVisibilityOfBottomGammaThumb();
                }
            }
        }

        /// <summary>
        /// Called when is spline mode is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnIsSplineModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                    // The gamma thumbs on the curve hide themselves in spline mode through their
                    // XAML style trigger, but the bottom centre thumb is hidden only by this call.
                    histogramDisplayControl.UpdateVisibilityOfBottomGammaThumb();
                }
            }
        }

        /// <summary>
        /// Called when spline points are changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnSplinePointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                // This fires only when the collection instance is replaced; in-place Add, Insert
                // and RemoveAt calls do not reach this callback.
                histogramDisplayControl.anchorPointsGraphics.Data = histogramDisplayControl.SplinePoints;

                if (histogramDisplayControl.isActive)
                {
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Called when range is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;

            // The previous item is unchecked first so that at most one bit range item is ever
            // checked.
            if (histogramDisplayControl.checkedItem != null)
            {
                histogramDisplayControl.checkedItem.IsChecked = false;
            }

            // For any string other than the listed ones, checkedItem still refers to the previous
            // item, and that item is checked again below. "Auto" only checks its menu item and
            // applies no range.
            switch (histogramDisplayControl.Range)
            {
                case "8": 
                    // SetRangeHigh runs before the menu item is marked; it changes the histogram
                    // range of the display setting and refills the control.
                    histogramDisplayControl.SetRangeHigh(8);
                    histogramDisplayControl.checkedItem = histogramDisplayControl.menuItem8Bit;
                    break;
                case "10":
                    histogramDisplayControl.SetRangeHigh(10);
                    histogramDisplayControl.checkedItem = histogramDisplayControl.menuItem10Bit;
                    break;
                case "12":
                    histogramDisplayControl.SetRangeHigh(12);
                    histogramDisplayControl.checkedItem = histogramDisplayControl.menuItem12Bit;
                    break;
                case "14":
                    histogramDisplayControl.SetRangeHigh(14);
                    histogramDisplayControl.checkedItem = histogramDisplayControl.menuItem14Bit;
                    break;
                case "16":
                    histogramDisplayControl.SetRangeHigh(16);
                    histogramDisplayControl.checkedItem = histogramDisplayControl.menuItem16Bit;
                    break;
                case "Auto":
                    histogramDisplayControl.checkedItem = histogramDisplayControl.menuItemAuto;
                    break;
            }

            // The assignment made in the switch takes effect here, once the range has been
            // applied.
            if (histogramDisplayControl.checkedItem != null)
            {
                histogramDisplayControl.checkedItem.IsChecked = true;
            }
        }

        /// <summary>
        ///     Called when modification id is changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnModificationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var histogramDisplayControl = d as HistogramDisplayControl;
            if (histogramDisplayControl != null)
            {
                if (histogramDisplayControl.isActive)
                {
                    // Any new value triggers a refill while active, whatever the size of the
                    // change.
                    histogramDisplayControl.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Ensures that the collection contains the correct number of items.
        /// </summary>
        /// <param name="collection">
        /// The collection.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        private static void EnsureCapacity(GraphicElementCollection collection, int count)
        {
            if (collection == null)
            {
                // A null collection throws rather than being treated as empty.
                throw new ArgumentNullException("collection");
            }

            // get current count
            int collectionCount = collection.Count;

            // ensure each item exists in the collection, adding them if necessary
            for (int index = collectionCount; index < count; index++)
            {
                // Only adds, never removes. For example, with 1 item and a count of 3, two new
                // PolylineGraphics are appended, and UpdateDisplayLine then fills them in place.
                collection.Add(new PolylineGraphics());
            }
        }

        /// <summary>
        /// Removes any extra items from the collection.
        /// </summary>
        /// <param name="collection">
        /// The collection.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        private static void TrimCapacity(GraphicElementCollection collection, int count)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // get current count
            int collectionCount = collection.Count;

            // trim the collection so it has the specified count
            for (int index = collectionCount; index > count; index--)
            {
                // Removes from the end. With 4 items and a count of 1, this removes index 3, then
                // 2, then 1; when the count is greater than or equal to the current size, nothing
                // happens.
                collection.RemoveAt(--collectionCount);
            }
        }

        /// <summary>
        /// The calculate display line.
        /// </summary>
        /// <param name="x">
        /// The x.
        /// </param>
        /// <param name="dataLow">
        /// The data low.
        /// </param>
        /// <param name="dataHigh">
        /// The data high.
        /// </param>
        /// <param name="normalizingScale">
        /// The normalizing scale.
        /// </param>
        /// <param name="gamma">
        /// The gamma.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        private static double CalculateDisplayLine(double x, double dataLow, double dataHigh, double normalizingScale, double gamma)
        {
            // Values below dataLow map to 0 and values above dataHigh map to 1. If dataLow is
            // greater than dataHigh, the result is a step: 0 below dataLow and 1 from there on.
            if (x < dataLow)
            {
                return 0.0d;
            }

            if (x > dataHigh)
            {
                return 1.0;
            }

            // A negative gamma is raised to 0, and Math.Pow(v, 0) is 1, so every in-range x then
            // maps to 1.
            if (gamma < 0.0d)
            {
                gamma = 0.0d;
            }
            
            // With normalizingScale = 1 / (dataHigh - dataLow) the base is in 0..1. For example,
            // low 0.2, high 0.6, scale 2.5, gamma 2 and x 0.4 give 0.5 squared, which is 0.25.
            double result = Math.Pow(normalizingScale * (x - dataLow), gamma);
            return result;
        }

        /// <summary>
        /// Gets the relative position of the gamma slider on the axis (for position preview).
        /// </summary>
        /// <param name="gamma">
        /// The Gamma value being processed.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        private static double GetRelativeGammaPosition(double gamma)
        {
            // Maps gamma to a slider position in 0..1, and is the inverse of the mapping in the
            // bottomCenterThumb drag case. TransformScale is -15.99, and transformBase is log base
            // 0.5 of 15/15.99, about 0.0922. Gamma 16 maps to 0, gamma 0.01 maps to 1, and gamma 1
            // gives (15/15.99)^(1/0.0922) = 0.5, the centre.
            const double TransformBaseMax = 16d;
            const double TransformScale = 0.01 - TransformBaseMax;
            var transformBase = Math.Log((1.0 - TransformBaseMax) / TransformScale, 0.5);
            var relativePosition = Math.Pow((gamma - TransformBaseMax) / TransformScale, 1.0 / transformBase);
            if (relativePosition < 0)
            {
                // Gamma values below 0.01 push the base above 1 and are clamped to 1 here; the
                // lower clamp keeps the position at 0 or above.
                relativePosition = 0;
            }
            else if (relativePosition > 1)
            {
                relativePosition = 1;
            }

            return relativePosition;
        }

        /// <summary>
        /// Returns the value in a display form converted into a string.
        /// </summary>
        /// <param name="value">
        /// The value being formatted.
        /// </param>
        /// <param name="isFloat">
        /// True if the value is float.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GetFormattedString(double value, bool isFloat)
        {
            // For example, 1023.75 prints as "1,024" in an en-US culture when not float, and
            // 1234.5678 prints as "1234.6" when float. The result follows the current culture.
            string formatString = isFloat ? "{0:g5}" : "{0:N0}";

            return string.Format(CultureInfo.CurrentCulture, formatString, value);
        }

        /// <summary>
        /// Updates the graphics displayed by the histogram control.
        /// </summary>
        private void FillHistogramControl()
        {
            // In merged state, only the curves of all channels and the shaded bounds are
            // refreshed. The on-line thumbs keep their last positions, and the selected-channel
            // path does not run.
            if (this.IsMergedState)
            {
                // avoid selection in merged mode
                this.histogram.AllowSelection = false;

                // draw the display lines
                this.RefillDisplayLines();
                this.UpdateBoundingBox();
                return;
            }
            // Outside merged state the AllowSelection property is forwarded again, which undoes
            // the forced false from merged state.
            this.histogram.AllowSelection = AllowSelection;
            this.UpdateHistogramForSelectedChannel();
        }

        /// <summary>
        /// Occurs when the size of the grip canvas changes.
        /// </summary>
        /// <param name="sender">
        /// The depending object.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void GripCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.isActive)
            {
                // All positions are derived from the grip canvas size, so every resize needs a
                // full refill while active.
                this.FillHistogramControl();
            }
        }

        /// <summary>
        /// Updates the histogram for the supplied channel.
        /// </summary>
        private void UpdateHistogramForSelectedChannel()
        {
            // draw the thumbs on the display line of the selected channel
            this.UpdateThumbsOnDisplayLine();

            // draw the border around where the selected channel can be modified
            this.UpdateBoundingBox();

            // draw the display line
            this.UpdateDisplayLine(this.SelectedChannel, false, 1);
            // The selected channel's curve fills slot 1, and the trim removes any curves left from
            // merged state.
            TrimCapacity(this.DisplayLines, 1);
        }

        /// <summary>
        /// Draws the display lines for all channels.
        /// </summary>
        private void RefillDisplayLines()
        {
            // The existing curves are left untouched when there is no display setting or advanced
            // mode is off.
            if (this.currentDisplaySetting == null || !this.IsAdvancedMode)
            {
                return;
            }

            // The counter is pre-incremented, so channels fill slots 1..n, which matches the
            // 1-based graphicsCount of UpdateDisplayLine. The trim then drops curves of channels
            // that no longer exist.
            int countGraphics = 0;
            bool useChannelColor;
            foreach (ChannelSetting displayChannel in this.currentDisplaySetting.Channels)
            {
                useChannelColor = true;
                this.UpdateDisplayLine(displayChannel, useChannelColor, ++countGraphics);
            }

            // remove any extra graphics
            TrimCapacity(this.DisplayLines, countGraphics);
        }

        /// <summary>
        /// Draws the boundary for which the selected channel can be updated.
        /// </summary>
        private void UpdateBoundingBox()
        {
            double histogramRange = this.HistogramRangeHigh - this.HistogramRangeLow;
            // With a zero span, every scale would divide by zero, so nothing is moved.
            if (DoubleUtility.IsZero(histogramRange))
            {
                return;
            }

            double actualGripWidth = this.gripCanvas.ActualWidth;
            // Pixels per data unit. For example, with a width of 400 and a window of 0..1, Low
            // 0.25 maps to 100 and High 0.75 maps to 300, so the low shaded grid and the high
            // shaded grid are each 100 wide.
            double graphicsToDataScale = actualGripWidth / histogramRange;

            double lowInFullHistogram = (this.Low - this.HistogramRangeLow) * graphicsToDataScale;
            double highInFullHistogram = (this.High - this.HistogramRangeLow) * graphicsToDataScale;
            // Low is only clamped at the left edge and High only at the right edge, so the shaded
            // grids never get a negative width from values outside the window on those sides.
            if (lowInFullHistogram < 0.0)
            {
                lowInFullHistogram = 0.0;
            }

            if (highInFullHistogram > actualGripWidth)
            {
                highInFullHistogram = actualGripWidth;
            }

            this.lowGrid.Width = lowInFullHistogram;
            this.highGrid.Width = actualGripWidth - highInFullHistogram;

            // move black and white thumb positions
            Canvas.SetBottom(this.bottomBlackThumb, 0);
            Canvas.SetBottom(this.bottomWhiteThumb, 0);
            // Each bottom thumb is centred on its position by subtracting half of its ActualWidth,
            // which is 11 per its style once it has been laid out.
            Canvas.SetLeft(this.bottomBlackThumb, lowInFullHistogram - (0.5 * this.bottomBlackThumb.ActualWidth));
            Canvas.SetLeft(this.bottomWhiteThumb, highInFullHistogram - (0.5 * this.bottomWhiteThumb.ActualWidth));

            if (this.IsAdvancedMode)
            {
                // move gamma thumb position
                Canvas.SetBottom(this.bottomCenterThumb, 0);
                
                // The gamma thumb sits at the relative gamma position between the black and white
                // positions. For example, with Low at 100, High at 300 and gamma 1, its centre is
                // at 200; a larger gamma moves it left.
                if (!this.GetIsSplineMode())
                {
                    double relativePosition = GetRelativeGammaPosition(this.Gamma);

                    double updatedCenter = lowInFullHistogram + (relativePosition * (highInFullHistogram - lowInFullHistogram));
                    Canvas.SetLeft(this.bottomCenterThumb, updatedCenter - (0.5 * this.bottomCenterThumb.ActualWidth));
                }
                else
                {
                    // In spline mode the thumb is only centred; UpdateVisibilityOfBottomGammaThumb
                    // hides it and the drag handler ignores it.
                    Canvas.SetLeft(this.bottomCenterThumb, (0.5 * (lowInFullHistogram + highInFullHistogram)) - (0.5 * this.bottomCenterThumb.ActualWidth));
                }
            }
        }

        /// <summary>
        /// Draws the thumb controls on each display line for the selected channel.
        /// </summary>
        private void UpdateThumbsOnDisplayLine()
        {
            if (!this.IsAdvancedMode)
            {
                return;
            }

            // The canvas is collapsed before the null check, so without a display setting the
            // thumbs and shaded bounds disappear. Outside advanced mode the canvas keeps its
            // previous visibility.
            this.gripCanvas.Visibility = Visibility.Collapsed;

            if (this.currentDisplaySetting == null)
            {
                return;
            }

            this.gripCanvas.Visibility = Visibility.Visible;

            double actualGripWidth = this.gripCanvas.ActualWidth;
            double actualGripHeight = this.gripCanvas.ActualHeight;
            // UpdateDisplayLine also returns when the size is zero, so before layout this branch
            // in effect only trims DisplayLines to one item. GripCanvas_SizeChanged redraws once
            // the canvas has a size.
            if (actualGripWidth == 0d || actualGripHeight == 0d)
            {
                this.UpdateDisplayLine(this.SelectedChannel, false, 1);
                TrimCapacity(this.DisplayLines, 1);
                return;
            }

            double selectionDataLow = this.Low;
            double selectionDataHigh = this.High;
            double selectionGamma = this.Gamma;

            // Offsets are measured from the left edge of the visible window, in data units.
            double selectionDataLowOffset = this.Low - this.HistogramRangeLow;
            double selectionDataHighOffset = this.High - this.HistogramRangeLow;

            double fullDataLow = this.HistogramRangeLow;
            double fullDataHigh = this.HistogramRangeHigh;

            double histogramRange = fullDataHigh - fullDataLow;
            if (histogramRange == 0d)
            {
                return;
            }

            // The offsets are clamped to 0..span. For example, with a window of 0..0.5, a High of
            // 0.8 gives an offset of 0.8, which times the scale of 2 is 1.6; that is greater than
            // 1, so the offset is clamped to 0.5.
            double dataScale = 1.0 / histogramRange;
            if (selectionDataLowOffset < 0d)
            {
                selectionDataLowOffset = 0d;
            }
            else if ((selectionDataLowOffset * dataScale) > 1d)
            {
                selectionDataLowOffset = 1.0d / dataScale;
            }

            if (selectionDataHighOffset < 0d)
            {
                selectionDataHighOffset = 0d;
            }
            else if ((selectionDataHighOffset * dataScale) > 1d)
            {
                selectionDataHighOffset = 1.0d / dataScale;
            }

            // The scale for CalculateDisplayLine. When Low equals High, it is infinite.
            double ddataScale = 1.0 / (selectionDataHigh - selectionDataLow);
            double xLow = selectionDataLowOffset * dataScale * actualGripWidth;
            // The low and high handles add the window start back to the offset, so they evaluate
            // the curve at Low and High, giving 0 and 1. That puts the low handle at the
            // bottom and the high handle at the top.
            double yLow = CalculateDisplayLine(selectionDataLowOffset + this.HistogramRangeLow, selectionDataLow, selectionDataHigh, ddataScale, selectionGamma);
            // Screen y grows downward, so a curve value of 1 maps to y 0 and a value of 0 maps to
            // the full height.
            double yLowCoordinate = (1.0 - yLow) * actualGripHeight;

            double xHigh = selectionDataHighOffset * dataScale * actualGripWidth;
            double yHigh = CalculateDisplayLine(selectionDataHighOffset + this.HistogramRangeLow, selectionDataLow, selectionDataHigh, ddataScale, selectionGamma);
            double yHighCoordinate = (1.0 - yHigh) * actualGripHeight;
            
            // The three inner handles sit at 25, 50 and 75 percent of the clamped span. For
            // example, with Low 0.2, High 0.6, a window of 0..1, a width of 400, a height of 200
            // and gamma 2, the middle handle is at x 160 with a value of 0.25, so y is 150.
            double a1Pos = selectionDataLowOffset + ((selectionDataHighOffset - selectionDataLowOffset) * 0.25);
            double xA1 = a1Pos * dataScale * actualGripWidth;
            double yA1 = CalculateDisplayLine(a1Pos + this.HistogramRangeLow, selectionDataLow, selectionDataHigh, ddataScale, selectionGamma);
            double yA1Coordinate = (1.0 - yA1) * actualGripHeight;
            
            double a2Pos = selectionDataLowOffset + ((selectionDataHighOffset - selectionDataLowOffset) * 0.5);
            double xA2 = a2Pos * dataScale * actualGripWidth;
            double yA2 = CalculateDisplayLine(a2Pos + this.HistogramRangeLow, selectionDataLow, selectionDataHigh, ddataScale, selectionGamma);
            double yA2Coordinate = (1.0 - yA2) * actualGripHeight;
            
            double a3Pos = selectionDataLowOffset + ((selectionDataHighOffset - selectionDataLowOffset) * 0.75);
            double xA3 = a3Pos * dataScale * actualGripWidth;
            double yA3 = CalculateDisplayLine(a3Pos + this.HistogramRangeLow, selectionDataLow, selectionDataHigh, ddataScale, selectionGamma);
            double yA3Coordinate = (1.0 - yA3) * actualGripHeight;

            // Width and Height (10 per style) are used instead of the actual size, so the centring
            // works even before the thumbs have been measured.
            double left = xLow - (0.5 * this.lowThumb.Width);
            double top = yLowCoordinate - (0.5 * this.lowThumb.Height);
            double gammaLowLeft = xA1 - (0.5 * this.gammaLowThumb.Width);
            double gammaLowTop = yA1Coordinate - (0.5 * this.gammaLowThumb.Height);
            double middleLeft = xA2 - (0.5 * this.middleThumb.Width);
            double middleTop = yA2Coordinate - (0.5 * this.middleThumb.Height);
            double gammaHighLeft = xA3 - (0.5 * this.gammaHighThumb.Width);
            double gammaHighTop = yA3Coordinate - (0.5 * this.gammaHighThumb.Height);
            double right = xHigh - (0.5 * this.highThumb.Width);
            double bottom = yHighCoordinate - (0.5 * this.highThumb.Height);

            Canvas.SetLeft(this.lowThumb, left);
            Canvas.SetTop(this.lowThumb, top);
            Canvas.SetLeft(this.gammaLowThumb, gammaLowLeft);
            Canvas.SetTop(this.gammaLowThumb, gammaLowTop);
            Canvas.SetLeft(this.middleThumb, middleLeft);
            Canvas.SetTop(this.middleThumb, middleTop);
            Canvas.SetLeft(this.gammaHighThumb, gammaHighLeft);
            Canvas.SetTop(this.gammaHighThumb, gammaHighTop);
            Canvas.SetLeft(this.highThumb, right);
            Canvas.SetTop(this.highThumb, bottom);

            // The high thumb's centre is placed exactly on the top edge. The highThumb drag case
            // checks for a centre at or above 0 to decide between vertical and horizontal
            // dragging.
            if (this.IsSplineMode)
            {
                // lift the high thumb slightly in spline mode
                Canvas.SetTop(this.highThumb, -0.5 * this.highThumb.Height);
            }
            
            // The middle handle is raised above the others so it receives the mouse when handles
            // overlap, for example when Low and High are close.
            Panel.SetZIndex(this.lowThumb, 0);
            Panel.SetZIndex(this.gammaLowThumb, 0);
            Panel.SetZIndex(this.middleThumb, 1);
            Panel.SetZIndex(this.gammaHighThumb, 0);
            Panel.SetZIndex(this.highThumb, 0);
        }

        /// <summary>
        /// Draws the display line for the supplied display setting.
        /// </summary>
        /// <param name="dataMapping">
        /// The display setting for which the display line should be displayed.
        /// </param>
        /// <param name="useChannelColor">
        /// If true, draw the display line with the channel's color.
        /// </param>
        /// <param name="graphicsCount">
        /// The item being filled in the collection of graphics.
        /// </param>
        private void UpdateDisplayLine(DataMapping dataMapping, bool useChannelColor, int graphicsCount)
        {
            // Returning here leaves the graphic in slot graphicsCount unchanged and does not add
            // missing slots.
            if (!this.IsAdvancedMode || dataMapping == null)
            {
                return;
            }

            // get actual size
            double actualGripWidth = this.gripCanvas.ActualWidth;
            double actualGripHeight = this.gripCanvas.ActualHeight;
            if (actualGripWidth == 0d || actualGripHeight == 0d)
            {
                return;
            }

            double selectionDataLow = dataMapping.Low;
            double selectionDataHigh = dataMapping.High;

            double histogramRangeLow = this.HistogramRangeLow;
            double histogramRangeHigh = this.HistogramRangeHigh;
            // This is the reciprocal of the window span, despite its name. xScale is then pixels
            // per data unit; for example, a width of 400 and a span of 1 give 400.
            double histogramRange = 1.0d / (histogramRangeHigh - histogramRangeLow);
            double xScale = actualGripWidth * histogramRange;

            // The curve is clipped to the part of Low..High that lies inside the visible window.
            double xLow = Math.Max(selectionDataLow, histogramRangeLow);
            double xHigh = Math.Min(selectionDataHigh, histogramRangeHigh);

            // ensure collection has correct amount of graphics
            EnsureCapacity(this.DisplayLines, graphicsCount);

            // get graphics to update
            var polyline = (PolylineGraphics)this.DisplayLines[graphicsCount - 1];
            // Points are collected into a new list and assigned at the end. When the mapping lies
            // outside the window, the polyline receives an empty collection, so the slot stays but
            // draws nothing.
            var points = new List<Point>();

            // display lines only apply if they are within the target display area
            if (xLow <= histogramRangeHigh && xHigh >= histogramRangeLow && xLow <= xHigh)
            {
                // calculate stepsize for display line rendering
                double rangeStepSize = 0.005d / histogramRange;

                // use at least 40 steps
                double rangeStepSizeCalculatedTest = (xHigh - xLow) / rangeStepSize;
                // A short visible stretch still gets 40 steps. For example, with a span of 1, Low
                // 0.4 and High 0.5 would give only 20 steps, so the step becomes 0.0025.
                if (rangeStepSizeCalculatedTest < 40.0) 
                {
                    rangeStepSize = (xHigh - xLow) / 40.0;
                }

                // make sure stepsize greater than zero for the following calculations
                if (rangeStepSize < 1e-8)
                {
                    // When xLow equals xHigh, the step would be 0 and the loops below would never
                    // advance, so the step has a floor.
                    rangeStepSize = 1e-8;
                }

                // calculate data range and scale for display
                double dataRange = selectionDataHigh - selectionDataLow;
                // Maps data values to 0 at the mapping's Low and 1 at its High; the spline and
                // gamma evaluations both use this scale.
                double dataScale = 1.0 / dataRange;

                if (dataMapping.IsSplineMode)
                {
                    double[][] splineCoefficients;
                    try
                    {
                        // calculate spline for dataMapping
                        splineCoefficients = Zenlelio.Micro.Algorithm.Spline.GetSplineCoefficients(dataMapping.SplinePoints, true);
                    }
                    catch (ArgumentException)
                    {
                        // default to null for mono & multiple identical points exceptions
                        splineCoefficients = null;
                    }

                    // only render display line if spline is valid
                    if (splineCoefficients == null || splineCoefficients.Length == 0)
                    {
                        return;
                    }

                    // calculate display lines in steps
                    double xCurrentSplineCalc, yCurrent;
                    for (double xCurrent = xLow; xCurrent < xHigh; xCurrent += rangeStepSize)
                    {
                        // The spline is evaluated at the position within Low..High. For example,
                        // Low 0.2, High 0.6 and x 0.4 give 0.5.
                        xCurrentSplineCalc = (xCurrent - selectionDataLow) * dataScale;
                        yCurrent = Zenlelio.Micro.Algorithm.Spline.CalculateNormalizedSplineValue(xCurrentSplineCalc, splineCoefficients, dataMapping.SplinePoints);

                        // clamp spline values to [0,1]
                        if (yCurrent < 0.0d)
                        {
                            yCurrent = 0d;
                        }
                        else if (yCurrent > 1.0d)
                        {
                            yCurrent = 1.0d;
                        }

                        // Clamping keeps overshooting spline segments inside the canvas height.
                        points.Add(new Point((xCurrent - histogramRangeLow) * xScale, (1.0 - yCurrent) * actualGripHeight));
                    }

                    // do final step to get last value in the list
                    xCurrentSplineCalc = (xHigh - selectionDataLow) * dataScale;
                    // The loop stops before reaching xHigh, so the exact end value is added
                    // separately and the curve always ends at the clipped High.
                    yCurrent = Zenlelio.Micro.Algorithm.Spline.CalculateNormalizedSplineValue(xCurrentSplineCalc, splineCoefficients, dataMapping.SplinePoints);

                    // clamp spline values to [0,1]
                    if (yCurrent < 0.0d)
                    {
                        yCurrent = 0d;
                    }
                    else if (yCurrent > 1.0d)
                    {
                        yCurrent = 1.0d;
                    }

                    points.Add(new Point((xHigh - histogramRangeLow) * xScale, (1.0 - yCurrent) * actualGripHeight));
                }
                else
                {
                    // draw initial left point
                    double y = CalculateDisplayLine(xLow, selectionDataLow, selectionDataHigh, dataScale, dataMapping.Gamma);
                    // This starting point is evaluated at xLow, which CalculateDisplayLine maps to
                    // 0 when xLow is the mapping's Low.
                    points.Add(new Point((xLow - histogramRangeLow) * xScale, (1.0 - y) * this.gripCanvas.ActualHeight));

                    // Below gamma 0.5 the curve rises steeply just after Low. Here the increment
                    // grows by a factor of 1.5 from step/1000, which packs about 15 points into
                    // the first step, the first of them repeating the start point.
                    if (dataMapping.Gamma < 0.5)
                    {
                        // generate more points on left for low gammas to yield smoother curves
                        double xOffsetScale = rangeStepSize / 1000.0;
                        double xOffset = xLow;
                        while (xOffset < (xLow + rangeStepSize) && xOffset < xHigh)
                        {
                            y = CalculateDisplayLine(xOffset, selectionDataLow, selectionDataHigh, dataScale, dataMapping.Gamma);
                            points.Add(new Point((xOffset - histogramRangeLow) * xScale, (1.0 - y) * this.gripCanvas.ActualHeight));

                            xOffsetScale *= 1.5;
                            xOffset += xOffsetScale;
                        }
                    }

                    // draw intermediate points
                    double xCurrent = xLow + rangeStepSize;
                    // Fixed-step points between the start and the end; the final point is added
                    // separately so the curve ends exactly at xHigh.
                    while (xCurrent < xHigh)
                    {
                        y = CalculateDisplayLine(xCurrent, selectionDataLow, selectionDataHigh, dataScale, dataMapping.Gamma);
                        points.Add(new Point((xCurrent - histogramRangeLow) * xScale, (1.0 - y) * this.gripCanvas.ActualHeight));

                        // increment value
                        xCurrent += rangeStepSize;
                    }

                    // draw final right point
                    y = CalculateDisplayLine(xHigh, selectionDataLow, selectionDataHigh, dataScale, dataMapping.Gamma);
                    points.Add(new Point((xHigh - histogramRangeLow) * xScale, (1.0 - y) * this.gripCanvas.ActualHeight));
                }
            }

            // update points list in graphics
            polyline.IsProtected = true;
            polyline.Points = new ObservablePointCollection(points);
            polyline.StrokeThickness = 1.0;
            // White is the default stroke. Channel colours apply only when useChannelColor is
            // true, which is the case only in merged drawing.
            polyline.Stroke = Brushes.White;

            // update stroke
            if (useChannelColor)
            {
                // cast to channel to get color
                var channel = dataMapping as ChannelSetting;

                if (channel != null)
                {
                    Brush brush = channel.Brush;

                    // Multi-colour channels use white only when the viewer is an ImageViewModel
                    // whose supported modes include Multiple; otherwise they keep the channel
                    // brush.
                    if (channel.ColorMode == ChannelColorModes.Multiple)
                    {
                        var imageViewer = this.Viewer as ImageViewModel;

                        // multi-color channels only use white iff the target image viewer supports these modes
                        if (imageViewer != null && imageViewer.SupportedChannelColorModes.HasFlag(ChannelColorModes.Multiple))
                        {
                            brush = Brushes.White;
                        }
                    }
                    else if (channel.ColorMode == ChannelColorModes.Default || channel.Color.A == 0)
                    {
                        // default channel color is black, so instead use white for the display line
                        brush = Brushes.White;
                    }

                    polyline.Stroke = brush;
                }
            }
        }

        /// <summary>
        /// This method is executed when one of the thumb handles are dragged.
        /// </summary>
        /// <param name="sender">
        /// The event generating object.
        /// </param>
        /// <param name="e">
        /// The Event Args.
        /// </param>
        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Every thumb in the XAML shares this handler, and the cases below switch on the
            // thumb's Name, so renaming a thumb in the XAML disconnects its drag behaviour.
            var targetThumb = sender as Thumb;
            if (targetThumb == null)
            {
                return;
            }

            // ensure control is drawn
            double actualGripWidth = this.gripCanvas.ActualWidth;
            double actualGripHeight = this.gripCanvas.ActualHeight;
            // Without a laid-out canvas there is no pixel-to-data scale, so drags are ignored.
            if (actualGripWidth == 0d || actualGripHeight == 0d)
            {
                return;
            }

            // get drag delta values
            double verticalChange = e.VerticalChange;
            double horizontalChange = e.HorizontalChange;

            double histogramRange = this.HistogramRangeHigh - this.HistogramRangeLow;
            if (histogramRange == 0d)
            {
                return;
            }

            double scaleFactor = 1.0 / histogramRange;
            if (scaleFactor == 0)
            {
                return;
            }

            // Pixels per data unit. For example, with a width of 400 and a span of 1, a drag of 20
            // pixels becomes 0.05.
            double newScaledHorizontalDragDistance = actualGripWidth * scaleFactor;

            // update left with consideration that it may be something like double.Nan if
            // the user has just clicked on the slider and no value has yet been set.
            double left = Canvas.GetLeft(targetThumb);
            // The bounding thumbs and the move-all thumb are placed by grid layout rather than
            // Canvas.Left, so their left value is NaN and is estimated from Low or High, capped at
            // the right edge. Any other thumb without a left value ignores the drag.
            if (double.IsNaN(left))
            {
                switch (targetThumb.Name)
                {
                    case "leftBoundingThumb":
                        left = Math.Min((this.Low * newScaledHorizontalDragDistance) - (0.5 * targetThumb.ActualWidth), actualGripWidth - (0.5 * targetThumb.ActualWidth));
                        break;
                    case "rightBoundingThumb":
                        left = Math.Min((this.High * newScaledHorizontalDragDistance) - (0.5 * targetThumb.ActualWidth), actualGripWidth - (0.5 * targetThumb.ActualWidth));
                        break;
                    case "moveAllDisplayLinesThumb":
                        left = Math.Min((this.High * newScaledHorizontalDragDistance) - (0.5 * targetThumb.ActualWidth), actualGripWidth - (0.5 * targetThumb.ActualWidth));
                        break;
                    default:
                        return;
                }
            }

            // These match the constants of GetRelativeGammaPosition and are the gamma limits that
            // the drag cases enforce.
            const double DefaultMin = 0.01;
            const double DefaultMax = 16;

            // get delta distance from last movement (in thumbSpace)
            double deltaDataRange = horizontalChange / newScaledHorizontalDragDistance;

            switch (targetThumb.Name)
            {
                // These three thumbs leave the switch with break, so the shared Low update after
                // the switch applies to them. A zero delta does nothing.
                case "lowThumb":
                case "bottomBlackThumb":
                case "leftBoundingThumb":
                    if (deltaDataRange == 0.0)
                    {
                        return;
                    }

                    break;
                case "bottomWhiteThumb":
                case "rightBoundingThumb":
                    if (deltaDataRange == 0.0)
                    {
                        return;
                    }

                    if ((left >= -0.5 * targetThumb.ActualWidth) || (left <= actualGripWidth - (0.5 * targetThumb.ActualWidth)))
                    {
                        double adjustRange2 = this.MaxValue - this.MinValue;
                        // High is capped at the window edge and kept at or above
                        // CurrentMinHighValue in raw units. For example, with MinValue 0, MaxValue
                        // 4095, a limit of 100, High 0.03 and a delta of -0.02, the result would
                        // be 40.95 raw, so High stops at about 0.0244.
                        if (this.High + deltaDataRange > this.HistogramRangeHigh)
                        {
                            deltaDataRange = this.HistogramRangeHigh - this.High;
                        }
                        else if (((this.High + deltaDataRange) * adjustRange2) + this.MinValue < this.CurrentMinHighValue)
                        {
                            // high threshold boundary set as far right/left as possible
                            deltaDataRange = ((this.CurrentMinHighValue - this.MinValue) / adjustRange2) - this.High;
                        }

                        this.High += deltaDataRange;
                    }

                    return;
                case "highThumb":
                    bool invertRanges = false;
                    // The vertical mode applies only when the thumb sits within 1 pixel of the
                    // right edge. In spline mode the high thumb is pinned to the top, so a
                    // leftward drag that is not mostly downward switches back to horizontal
                    // movement.
                    if (left >= (actualGripWidth - (0.5 * targetThumb.ActualWidth)) - 1.0)
                    {
                        // drag high slider up if the high slider is already at the far right to invert range
                        if (Canvas.GetTop(this.highThumb) + (0.5 * this.highThumb.ActualHeight) <= 0.0 && horizontalChange < 0.0 && verticalChange < Math.Abs(horizontalChange))
                        {
                            // switch to dragging this slider horizontally, highest point has been reached
                            deltaDataRange = horizontalChange / newScaledHorizontalDragDistance;
                        }
                        else
                        {
                            double coordY = this.HistogramRangeHigh;

                            double top = Canvas.GetTop(targetThumb) + (0.5 * targetThumb.ActualHeight) + verticalChange;
                            // The new height of the thumb's centre as a fraction of the canvas, 1
                            // at the top. A value of 0 or below is ignored because the power below
                            // would divide by it.
                            var value = (actualGripHeight - top) / actualGripHeight;
                            if (value <= 0.0)
                            {
                                return;
                            }

                            if (value > 1.0)
                            {
                                value = 1.0;
                            }

                            // High is chosen so that the curve crosses the right edge at the
                            // dragged height. For example, with a window high of 0.5, Low 0.1,
                            // gamma 1 and a value of 0.8, High becomes 0.4 / 0.8 + 0.1 = 0.6, and
                            // the curve at 0.5 is indeed 0.8.
                            double y = ((coordY - this.Low) / Math.Pow(value, 1.0 / this.Gamma)) + this.Low;
                            this.High = Math.Min(y, 1.0);
                            invertRanges = true;
                        }
                    }
                    else if (left >= -0.5 * targetThumb.ActualWidth)
                    {
                        // horizontal movement
                        deltaDataRange = horizontalChange / newScaledHorizontalDragDistance;
                    }

                    // high has already been set by the vertical movement
                    if (invertRanges)
                    {
                        return;
                    }

                    // update highest value using minimum, maximum & default image points function
                    double adjustDeltaRange = this.MaxValue - this.MinValue;
                    // Unlike the white thumb, which is capped at HistogramRangeHigh, the high
                    // handle on the curve is capped at 1; the raw CurrentMinHighValue floor still
                    // applies.
                    if (this.High + deltaDataRange > 1.0)
                    {
                        deltaDataRange = 1.0 - this.High;
                    }
                    else if (((this.High + deltaDataRange) * adjustDeltaRange) + this.MinValue < this.CurrentMinHighValue)
                    {
                        deltaDataRange = ((this.CurrentMinHighValue - this.MinValue) / adjustDeltaRange) - this.High;
                    }

                    this.High += deltaDataRange;
                    return;
                case "moveAllDisplayLinesThumb":
                case "middleThumb":
                    if (deltaDataRange == 0.0)
                    {
                        return;
                    }

                    // The shift applies only while Low stays left of the window span and High
                    // stays above 0. Low is then clamped at 0 or High at 1, and the delta is
                    // shortened so the Low..High width is kept.
                    if (((this.Low + deltaDataRange) < (1 / scaleFactor)) && ((this.High + deltaDataRange) > 0.0))
                    {
                        // clamp change to not exceed high/low min/max
                        if (this.Low + deltaDataRange < 0.0)
                        {
                            deltaDataRange = -this.Low;
                        }
                        else if (this.High + deltaDataRange > 1.0)
                        {
                            deltaDataRange = 1.0 - this.High;
                        }

                            // update low/high handles to working part
                            this.doNotCheckInvertRanges = true;
                            this.Low += deltaDataRange;
                            this.doNotCheckInvertRanges = false;
                            this.High += deltaDataRange;
                            return;
                    }

                    return;
                case "bottomCenterThumb":
                    // In spline mode there is no gamma, so the centre thumb does nothing, matching
                    // its hidden state.
                    if (this.GetIsSplineMode())
                    {
                        return;
                    }

                    // convert delta to range 0 .. 1
                    double width = Canvas.GetLeft(this.bottomWhiteThumb) - Canvas.GetLeft(this.bottomBlackThumb);
                    deltaDataRange = horizontalChange / width;
                    if (deltaDataRange == 0.0)
                    {
                        return;
                    }

                    // update gamma value according to getting the mid point position (relative), add the normalized delta to it, calculate the new mid point position and update the gamma from this.
                    double centerRelativeMovement = GetRelativeGammaPosition(this.Gamma);
                    double updatedCenterMovement = centerRelativeMovement + deltaDataRange;
                    if (updatedCenterMovement < 0)
                    {
                        updatedCenterMovement = 0;
                    }
                    else if (updatedCenterMovement > 1)
                    {
                        updatedCenterMovement = 1;
                    }

                    const double Base1 = DefaultMax;
                    const double Factor1 = DefaultMin - DefaultMax;
                    double transformBase1 = Math.Log((1.0 - Base1) / Factor1, 0.5);
                    double value2 = (Factor1 * Math.Pow(updatedCenterMovement, transformBase1)) + Base1;

                    // update gamma value
                    this.Gamma = value2;
                    return;
                case "gammaHighThumb":
                case "gammaLowThumb":
                    // calculate distance over various components
                    deltaDataRange = verticalChange / actualGripHeight;
                    double leftCoordGammaLow = this.High * scaleFactor;
                    double rightCoordGammaLow = this.Low * scaleFactor;
                    // The thumb's current height as a curve value, 1 at the top; subtracting the
                    // vertical delta, which is negative when dragging up, gives the target value.
                    double bottomNormalized = 1.0 - ((Canvas.GetTop(targetThumb) + (0.5 * targetThumb.ActualHeight)) / actualGripHeight);

                    // ensure drag did not drag thumb out of bounds
                    if (Double.IsNaN(bottomNormalized))
                    {
                        return;
                    }

                    // early stop condition: gamma thumb too close to low/high
                    if (deltaDataRange >= bottomNormalized)
                    {
                        // A target value of 0 or below has no logarithm, so the drag stops at the
                        // bottom.
                        return;
                    }

                    double correction = Canvas.GetLeft(targetThumb) + (0.5 * targetThumb.ActualWidth);
                    correction = correction / actualGripWidth;
                    // This solves y = ((x - Low) / (High - Low))^g for g, using the variables as
                    // named. For example, Low 0.2, High 0.6, x 0.3 and a target of 0.1125 give ln
                    // 0.1125 / ln 0.25, which is about 1.58.
                    double scaleFactor3 = Math.Log(bottomNormalized - deltaDataRange) / Math.Log((rightCoordGammaLow - correction) / (-leftCoordGammaLow + rightCoordGammaLow));
                    // The result is clamped to 0.01..16; a NaN result leaves Gamma unchanged.
                    if (scaleFactor3 <= DefaultMin)
                    {
                        this.Gamma = DefaultMin;
                        return;
                    }
                    
                    if (scaleFactor3 > DefaultMax)
                    {
                        this.Gamma = DefaultMax;
                        return;
                    }

                    if (!double.IsNaN(scaleFactor3))
                    {
                        this.Gamma = scaleFactor3;
                    }

                    return;
                default: 
                    return;
            }

            // The shared Low update for the low thumbs. It clamps Low at 0 and keeps its raw value
            // at or below CurrentMaxLowValue. It does not compare Low with High; a crossing is
            // left to CheckInvertRange through OnLowChanged.
            if ((left >= -0.5 * targetThumb.ActualWidth) || (left <= actualGripWidth - (0.5 * targetThumb.ActualWidth)))
            {
                double adjustRange1 = this.MaxValue - this.MinValue;
                if (this.Low + deltaDataRange < 0.0)
                {
                    // low below 0 --> stop at 0
                    deltaDataRange = -this.Low;
                }
                else if (((this.Low + deltaDataRange) * adjustRange1) + this.MinValue > this.CurrentMaxLowValue)
                {
                    // low boundary set as far right as possible for user
                    deltaDataRange = ((this.CurrentMaxLowValue - this.MinValue) / adjustRange1) - this.Low;
                }

                this.Low += deltaDataRange;
            }
        }

        /// <summary>
        /// Called when is visible changed.
        /// </summary>
        /// <param name="sender">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void HistogramDisplayControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // update active status
            if (this.IsVisible)
            {
                // isActive is set before anything else because every property callback checks it.
                // The window is pushed to the anchor graphics, and a full fill catches up on
                // changes made while hidden.
                this.isActive = true;
                this.anchorPointsGraphics.RangeLow = this.HistogramRangeLow;
                this.anchorPointsGraphics.RangeHigh = this.HistogramRangeHigh;
                this.FillHistogramControl();
                this.histogram.IsLogEnabled = this.IsLogEnabled;
            }
            else
            {
                // While hidden, the callbacks only update the anchor graphics and skip all
                // drawing.
                this.isActive = false;
            }
        }

        /// <summary>
        /// Updates the text part of the histogram control.
        /// </summary>
        private void UpdateHighValueText()
        {
            // For example, High 0.5 with MinValue 0 and MaxValue 4095 gives 2047.5, which shows as
            // "2,048" in an en-US culture when not float.
            double value = (this.High * (this.MaxValue - this.MinValue)) + this.MinValue;
            this.highValueTextBlock.Text = GetFormattedString(value, this.IsFloat);
        }

        /// <summary>
        /// Updates the text part of the histogram control.
        /// </summary>
        private void UpdateLowValueText()
        {
            double value = (this.Low * (this.MaxValue - this.MinValue)) + this.MinValue;
            this.lowValueTextBlock.Text = GetFormattedString(value, this.IsFloat);
        }

        /// <summary>
        /// Sets the range.
        /// </summary>
        /// <param name="bitCount">
        /// The bit Count.
        /// </param>
        private void SetRangeHigh(int bitCount)
        {
            // Without a display setting there is nothing to change, and no refill happens either.
            if (this.currentDisplaySetting == null)
            {
                return;
            }

            // In hue mode the bit count is not used; each channel's histogram is flagged as hue
            // mode instead.
            if (HueMode)
            {
                foreach (var displayChannel in currentDisplaySetting.Channels)
                {
                    displayChannel.Histogram.IsHueModeSet = true;
                }
            }
            else
            {
                this.currentDisplaySetting.SetHistogramRange(bitCount);
            }

            // The refill runs even when the control is inactive, so a range chosen from the menu
            // is drawn at once.
            this.FillHistogramControl();
        }

        /// <summary>
        /// Handler for removing the currently selected anchor point.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void RemoveAnchorPoint(object sender, RoutedEventArgs e)
        {
            PointCollection points = this.SplinePoints;
            // The index was captured by a right-click on an anchor, and the collection may have
            // changed since, so it is checked against the current count. After this,
            // OnContextMenuClosing resets it to -1.
            if (points != null && this.removeAnchorIndex >= 0 && this.removeAnchorIndex < points.Count)
            {
                points.RemoveAt(this.removeAnchorIndex);
                // The in-place removal raises no SplinePoints change, so the refill is triggered
                // here.
                this.FillHistogramControl();
            }
        }

        /// <summary>
        /// Adds a spline point to the collection and trims it to the left and right display lines.
        /// </summary>
        /// <param name="position">
        /// The point to add to the collection.
        /// </param>
        /// <returns>
        /// The index of the added point.
        /// </returns>
        private int AddSplinePoint(Point position)
        {
            if (this.SelectedChannel == null)
            {
                return -1;
            }

            double histogramRange = 1.0 / (this.HistogramRangeHigh - this.HistogramRangeLow);

            double actualGripWidth = this.gripCanvas.ActualWidth;
            double actualGripHeight = this.gripCanvas.ActualHeight;

            // Pixel positions of Low and High on the canvas. For example, with a width of 400, Low
            // 0.25, High 0.75 and a window of 0..1, these are 100 and 300.
            double left = (this.Low - this.HistogramRangeLow) * histogramRange * actualGripWidth;
            double right = (this.High - this.HistogramRangeLow) * histogramRange * actualGripWidth;
            
            // clamp point in bounds of low & high between left & right line
            if (position.X <= left || position.X >= right)
            {
                return -1;
            }

            // The point is converted to anchor units. Continuing the example, a click at (200, 50)
            // on a canvas 200 high gives x 0.5 and y 0.75.
            double x = (position.X - left) / (right - left);
            double y = 1.0 - (position.Y / actualGripHeight);

            // clamp values to [0,1]
            if (y < 0.0)
            {
                y = 0.0;
            }
            else if (y > 1.0)
            {
                y = 1.0;
            }

            // construct new point
            var newPoint = new Point(x, y);

            // find insert location
            PointCollection points = this.SplinePoints;
            if (points == null)
            {
                points = new PointCollection();
                // The new collection is assigned through the property, so OnSplinePointsChanged
                // connects it to the anchor graphics.
                this.SplinePoints = points;
            }

            // A ninth point is refused.
            if (points.Count >= 8)
            {
                return -1;
            }

            int insertIndex = -1;
            if (points.Count > 0)
            {
                foreach (Point pt in points)
                {
                    // An exact X match is refused, so no two anchors share an X. The first point
                    // with a larger X is found, and the new point takes its index, which keeps the
                    // list sorted.
                    if (pt.X == newPoint.X)
                    {
                        return -1;
                    }

                    if (pt.X > newPoint.X)
                    {
                        insertIndex = points.IndexOf(pt);
                        points.Insert(insertIndex, newPoint);
                        break;
                    }
                }
            }

            // No larger X was found, either because the list is empty or because the new X is the
            // largest, so the point is appended and its index is the old count.
            if (!points.Contains(newPoint))
            {
                insertIndex = points.Count;
                points.Add(newPoint);
            }

            // redraw
            this.FillHistogramControl();
            return insertIndex;
        }

        /// <summary>
        /// Shows the highlight border when entering a thumb control.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb != null)
            {
                // The left group (the left bounding thumb, the low handle and the black thumb)
                // lights the left border, and the right group lights the right border. All three
                // members of a group share one highlight.
                if (thumb.Name == "leftBoundingThumb" || thumb.Name == "lowThumb" || thumb.Name == "bottomBlackThumb")
                {
                    this.leftHighlightBorder.Visibility = Visibility.Visible;
                }
                else if (thumb.Name == "rightBoundingThumb" || thumb.Name == "highThumb" || thumb.Name == "bottomWhiteThumb")
                {
                    this.rightHighlightBorder.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Hides the highlight border when leaving a thumb control.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb != null)
            {
                if (thumb.Name == "leftBoundingThumb" || thumb.Name == "lowThumb" || thumb.Name == "bottomBlackThumb")
                {
                    // Hides the same border that Thumb_MouseEnter showed for this group; other
                    // thumbs never show a highlight.
                    this.leftHighlightBorder.Visibility = Visibility.Collapsed;
                }
                else if (thumb.Name == "rightBoundingThumb" || thumb.Name == "highThumb" || thumb.Name == "bottomWhiteThumb")
                {
                    this.rightHighlightBorder.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Handler for processing mouse move behavior.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The mouse event args.
        /// </param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // This only runs while a button is held, because OnPreviewMouseMove marks the event
            // handled when the button is up.
            Point loc = e.GetPosition(this.histogramGraphicsControl);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.IsSplineMode && this.SelectedChannel != null)
                {
                    PointCollection points = this.SplinePoints;
                    if (points != null && points.Count > 0)
                    {
                        // drag existing anchor point movement
                        int pointCount = points.Count;

                        // activeAnchorIndex is set by a left press on an anchor or by a new anchor
                        // in OnPreviewMouseDown, and OnPreviewMouseUp clears it.
                        if (this.activeAnchorIndex >= 0 && this.activeAnchorIndex < points.Count)
                        {
                            // remove old active anchor and add new active anchor
                            Point oldPoint = points[this.activeAnchorIndex];
                            points.RemoveAt(this.activeAnchorIndex);
                            int newIndex = this.AddSplinePoint(loc);

                            // update the active anchor only if add/remove operation was successful
                            if (newIndex >= 0 && pointCount == points.Count)
                            {
                                this.activeAnchorIndex = newIndex;
                            }
                            else if (pointCount != points.Count)
                            {
                                points.Insert(this.activeAnchorIndex, oldPoint);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler for processing mouse move behavior when the mouse is moving.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The mouse event args.
        /// </param>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The cursor is left alone while a button is held, so a drag keeps the cursor it
            // started with.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            Point loc = e.GetPosition(this.histogramGraphicsControl);

            // A non-null result means the point lies within the transparent grid of the move-all
            // thumb, which is the only part that shows the move cursor.
            HitTestResult hitTest = VisualTreeHelper.HitTest(this.moveAllDisplayLinesThumb, e.GetPosition(this.moveAllDisplayLinesThumb));
            ChannelSetting selectable = this.histogram.HitTest(loc, null);
            // A selectable channel takes priority over the move cursor, and the move cursor is not
            // offered in spline mode.
            if (selectable != null && this.AllowSelection)
            {
                this.Cursor = Zenlelio.Micro.Resources.Cursors.SelectBezierCurve;
            }
            else if (hitTest != null && !this.IsSplineMode)
            {
                this.Cursor = Zenlelio.Micro.Resources.Cursors.MoveObject;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }

            if (this.IsSplineMode)
            {
                if (this.DisplayLines.Count > 0)
                {
                    // determine if the polyline graphic is hit and display the spline selection cursor
                    Geometry g = this.DisplayLines[0].GetGeometry();
                    // A pen 8 pixels wide means the anchor cursor appears within 4 pixels of
                    // either side of the first curve.
                    if (g != null && g.StrokeContains(new Pen(null, 8d), loc))
                    {
                        this.Cursor = Zenlelio.Micro.Resources.Cursors.SelectAnchorPoint;
                    }
                }
            }

            // Handling the preview event also marks the bubbling MouseMove handled, so OnMouseMove
            // does not run while no button is held.
            e.Handled = true;
        }

        /// <summary>
        /// Handler for processing mouse move behavior when the mouse is leaving.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The mouse event args.
        /// </param>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // The cursors set by OnPreviewMouseMove would otherwise remain after the pointer
            // leaves.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Handler for executing actions when the mouse is pressed down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The mouse event args.
        /// </param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point loc = e.GetPosition(this.histogramGraphicsControl);

            // hide this visibility when the user clicks the right mouse button
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Every right-click starts with the anchor items hidden; they are shown again
                // below only when the click hits an anchor.
                this.menuSeparator.Visibility = Visibility.Collapsed;
                this.removeAnchorMenuItem.Visibility = Visibility.Collapsed;
            }

            // left bounding box
            HitTestResult hitTest = VisualTreeHelper.HitTest(this.leftBoundingThumb, e.GetPosition(this.leftBoundingThumb));
            // The thumbs are tested in stacking order. A hit returns without setting Handled, so
            // the thumb's own drag (OnDragDelta) takes over and no anchor or selection logic runs.
            if (hitTest != null)
            {
                // movement handled by adorner
                return;
            }

            // low (standard) display line
            hitTest = VisualTreeHelper.HitTest(this.lowThumb, e.GetPosition(this.lowThumb));
            if (hitTest != null)
            {
                // movement handled by adorner
                return;
            }
            
            // the remaining three thumbs don't appear in spline mode
            if (!this.IsSplineMode)
            {
                // gamma low display line
                hitTest = VisualTreeHelper.HitTest(this.gammaLowThumb, e.GetPosition(this.gammaLowThumb));
                if (hitTest != null)
                {
                    // movement handled by adorner
                    return;
                }

                // movement display line
                hitTest = VisualTreeHelper.HitTest(this.middleThumb, e.GetPosition(this.middleThumb));
                if (hitTest != null)
                {
                    // movement handled by adorner
                    return;
                }

                // gamma high display line
                hitTest = VisualTreeHelper.HitTest(this.gammaHighThumb, e.GetPosition(this.gammaHighThumb));
                if (hitTest != null)
                {
                    // movement handled by adorner
                    return;
                }
            }

            // high (standard) display line
            hitTest = VisualTreeHelper.HitTest(this.highThumb, e.GetPosition(this.highThumb));
            if (hitTest != null)
            {
                // movement handled by adorner
                return;
            }

            // right bounding box
            hitTest = VisualTreeHelper.HitTest(this.rightBoundingThumb, e.GetPosition(this.rightBoundingThumb));
            if (hitTest != null)
            {
                // movement handled by adorner
                return;
            }

            if (this.IsSplineMode)
            {
                if (this.SelectedChannel != null)
                {
                    PointCollection points = this.SplinePoints;
                    if (points != null)
                    {
                        // dragging of anchor points
                        int index = this.anchorPointsGraphics.HitTest(loc);
                        // In spline mode, a right press on an anchor arms the context menu item, a
                        // left press starts dragging the anchor, and a middle press deletes it.
                        if (index >= 0 && index < points.Count)
                        {
                            if (e.RightButton == MouseButtonState.Pressed)
                            {
                                this.menuSeparator.Visibility = Visibility.Visible;
                                this.removeAnchorMenuItem.Visibility = Visibility.Visible;
                                this.removeAnchorIndex = index;
                            }
                            else if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                this.activeAnchorIndex = index;
                            }
                            else if (e.MiddleButton == MouseButtonState.Pressed)
                            {
                                points.RemoveAt(index);
                                this.FillHistogramControl();
                            }
                        }
                        else
                        {
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                // A left press on empty space adds an anchor and starts dragging
                                // it at once; a refused point stores -1, so nothing is dragged.
                                this.activeAnchorIndex = this.AddSplinePoint(loc);
                            }
                        }
                    }
                    else
                    {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            // With no collection yet, AddSplinePoint creates one, but the new
                            // anchor is not made active, so the first press does not drag it.
                            this.AddSplinePoint(loc);
                        }
                    }
                }
            }
            else
            {
                if(this.AllowSelection)
                {
                    // The current selection is passed to the hit test, and a hit replaces
                    // SelectedChannel, which runs OnSelectedChannelChanged.
                    var selectable = this.histogram.HitTest(loc, this.SelectedChannel);
                    if (selectable != null)
                    {
                        this.SelectedChannel = selectable;

                        // in non-spline mode, clicking on a channel is enough, so now this event should not go any further
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Handler for executing actions when the mouse is pressed up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The mouse event args.
        /// </param>
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button release ends an anchor drag.
            this.activeAnchorIndex = -1;
        }

        /// <summary>
        /// Handler for executing actions when a key is pressed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The key event args.
        /// </param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsSplineMode)
            {
                var fe = sender as FrameworkElement;
                Point loc = Mouse.GetPosition(fe);

                int index = this.anchorPointsGraphics.HitTest(loc);
                if (index != -1 && e.Key == Key.Delete)
                {
                    PointCollection points = this.SplinePoints;
                    points.RemoveAt(index);
                    this.FillHistogramControl();
                }
            }
        }

        /// <summary>
        /// Handler for processing context menu closing behavior.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The context menu event args.
        /// </param>
        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Clearing the index means a later Remove click does nothing until another right-click
            // on an anchor sets it again.
            this.removeAnchorIndex = -1;
        }

        /// <summary>
        /// Handler for bit range click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The arguments.
        /// </param>
        private void OnBitRangeClick(object sender, RoutedEventArgs args)
        {
            var item = args.Source as MenuItem;
            // Setting Range to the string it already holds raises no change callback, so clicking
            // the checked item does not apply the range again.
            this.Range = item.Tag.ToString();
        }

        /// <summary>
        /// Checks if low/high range is inverted.
        /// </summary>
        private void CheckInvertRange()
        {
            // when checking is switched off, do nothing
            if (!this.CheckInvertRanges || this.doNotCheckInvertRanges)
            {
                // doNotCheckInvertRanges is set only during the Low assignment of a move-all drag.
                return;
            }

            // switch inverted parameter
            if (this.High < this.Low && !this.IsInvertRange && this.High != 0.0)
            {
                // FindName returns null before the template has been applied, so the styling is
                // skipped while the swap still happens.
                var thumb = (Grid)this.moveAllDisplayLinesThumb.Template.FindName("moveAllDisplayLines_Grid", this.moveAllDisplayLinesThumb);
                if (thumb != null)
                {
                    thumb.Background = Application.Current.TryFindResource("HistogramDisplayControl_HighGrid_Border1_Background") as SolidColorBrush;
                    thumb.Opacity = 0.65;
                }

                this.lowGridBorder.Background = Brushes.Transparent;
                this.highGridBorder.Background = Brushes.Transparent;
                double tempHigh = this.High;
                // The nested OnHighChanged sees High equal to Low and the nested OnLowChanged sees
                // High above Low, so neither nested check swaps again. The flag flips only after
                // both assignments. For example, Low 0.5 and High 0.4 become Low 0.4 and High 0.5.
                this.High = this.Low;
                this.Low = tempHigh;
                this.IsInvertRange = !(this.IsInvertRange);
            }
            else if (this.High < this.Low && this.IsInvertRange)
            {
                // A second crossing while inverted swaps back and restores the normal brushes. The
                // theme resources are looked up in the application, and a missing or
                // non-SolidColorBrush resource leaves null.
                var thumb = (Grid)this.moveAllDisplayLinesThumb.Template.FindName("moveAllDisplayLines_Grid", this.moveAllDisplayLinesThumb);
                if (thumb != null)
                {
                    thumb.Background = Brushes.Transparent;
                    thumb.Opacity = 1.0;
                }

                this.lowGridBorder.Background = Application.Current.TryFindResource("HistogramDisplayControl_LowGrid_Border1_Background") as SolidColorBrush;
                this.highGridBorder.Background = Application.Current.TryFindResource("HistogramDisplayControl_HighGrid_Border1_Background") as SolidColorBrush;
                double tempHigh = this.High;
                this.High = this.Low;
                this.Low = tempHigh;
                this.IsInvertRange = !(this.IsInvertRange);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the spline mode is active.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool GetIsSplineMode()
        {
            bool isSplineMode = true;

            // With no selected channel, spline mode counts as on only if every channel is in
            // spline mode; an empty channel list also counts as on. Otherwise the control's own
            // IsSplineMode decides.
            if (this.SelectedChannel == null && this.currentDisplaySetting != null)
            {
                foreach (ChannelSetting displayChannel in this.currentDisplaySetting.Channels)
                {
                    if (!displayChannel.IsSplineMode)
                    {
                        isSplineMode = false;
                    }
                }
            }
            else
            {
                isSplineMode = this.IsSplineMode;
            }

            return isSplineMode;
        }

        /// <summary>
        /// Sets the visibility of the gamma thumb.
        /// </summary>
        private void UpdateVisibilityOfBottomGammaThumb()
        {
            if (this.GetIsSplineMode())
            {
                // Hidden keeps the thumb in place but makes it invisible and unclickable; the drag
                // handler also ignores it in spline mode.
                this.bottomCenterThumb.Visibility = Visibility.Hidden;
            }
            else
            {
                this.bottomCenterThumb.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Updates the brushes used to render the histogram data.
        /// </summary>
        private void UpdateBrushes()
        {
            // The label cast is a hard cast, so a resource of that key must be a SolidColorBrush
            // or this throws. The other lookups fall back to the cached default brushes when a
            // resource is missing.
            this.histogram.LabelBrush = (SolidColorBrush)this.TryFindResource("HistogramDisplayControl_Label") ?? Brushes.LightGray;
            this.anchorPointsGraphics.Stroke = (Brush)this.TryFindResource("HistogramDisplayControl_AnchorPointsGraphics_Stroke") ?? this.GetAnchorPointsStrokeDefault();
            this.anchorPointsGraphics.Background = (Brush)this.TryFindResource("HistogramDisplayControl_AnchorPointsGraphics_Background") ?? this.GetAnchorPointsBackgroundDefault();
            this.anchorPointsGraphics.Fill = (Brush)this.TryFindResource("HistogramDisplayControl_AnchorPointsGraphics_Fill") ?? this.GetAnchorPointsFillDefault();
        }

        /// <summary>
        /// Gets a frozen default color brush for use in anchor points graphics.  The brush is frozen, so
        /// if it is ever updated, it must be updated in its entirety.
        /// </summary>
        /// <returns>
        /// The frozen brush.
        /// </returns>
        private SolidColorBrush GetAnchorPointsStrokeDefault()
        {
            // Created only once, when first needed, and then frozen. Later calls, one per render,
            // return the same frozen brush, which cannot be modified; a change needs a new brush.
            if (this.anchorPointsStrokeDefault == null)
            {
                this.anchorPointsStrokeDefault = new SolidColorBrush
                {
                    Color = new Color
                    {
                        R = 22,
                        G = 26,
                        B = 35,
                        A = 255
                    }
                };
                this.anchorPointsStrokeDefault.Freeze();
            }

            return this.anchorPointsStrokeDefault;
        }

        /// <summary>
        /// Gets a frozen default color brush for use in anchor points graphics.  The brush is frozen, so
        /// if it is ever updated, it must be updated in its entirety.
        /// </summary>
        /// <returns>
        /// The frozen brush.
        /// </returns>
        private SolidColorBrush GetAnchorPointsBackgroundDefault()
        {
            // Same lazy, frozen pattern as the stroke brush, stored in its own field.
            if (this.anchorPointsBackgroundDefault == null)
            {
                this.anchorPointsBackgroundDefault = new SolidColorBrush
                {
                    Color = new Color
                    {
                        R = 215,
                        G = 217,
                        B = 223,
                        A = 255
                    }
                };
                this.anchorPointsBackgroundDefault.Freeze();
            }

            return this.anchorPointsBackgroundDefault;
        }

        /// <summary>
        /// Gets a frozen default color brush for use in anchor points graphics.  The brush is frozen, so
        /// if it is ever updated, it must be updated in its entirety.
        /// </summary>
        /// <returns>
        /// The frozen brush.
        /// </returns>
        private SolidColorBrush GetAnchorPointsFillDefault()
        {
            // Same lazy, frozen pattern as the stroke brush, stored in its own field.
            if (this.anchorPointsFillDefault == null)
            {
                this.anchorPointsFillDefault = new SolidColorBrush
                {
                    Color = new Color
                    {
                        R = 32,
                        G = 38,
                        B = 52,
                        A = 255
                    }
                };
                this.anchorPointsFillDefault.Freeze();
            }

            return this.anchorPointsFillDefault;
        }
        #endregion
    }
}
