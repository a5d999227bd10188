/*
 * Shows one track of the experiment timeline editor as a Canvas. Its first child is a layered grid
 * canvas, and the remaining children are phase controls kept in the same order as Items, so child
 * i+1 shows Items[i] and owns flag button i. Shift-dragging a phase edge goes through
 * HandleItemManipulation, which limits the move by the neighbouring phase or block edge, writes
 * the new delay back into the phase data and looks for a nearby edge to snap to. A plain drag
 * starts WPF drag and drop: DragOver computes the drop slot and Drop inserts a clone of the phase
 * data there. Phase data notifications arrive in DataPropertyChanged, which validates mode changes
 * on the main track and rebuilds the shared block layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    /// <summary>Control for the time line.</summary>
    public class TimeLineControl : Canvas
    {
        #region Constants

        /// <summary>An unsigned 8-bit integer.</summary>
        private const byte DefC = 80;

        #endregion Constants

        #region Fields

        /// <summary>The focus on item property.</summary>
        public static readonly DependencyProperty FocusOnItemProperty =
            DependencyProperty.Register("FocusOnItem", typeof(TimeLinePhaseDataType), typeof(TimeLineControl), new UIPropertyMetadata(null, FocusItemChanged));

        /// <summary>Manager for the manager.</summary>
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register("Manager", typeof(ITimeLineManager), typeof(TimeLineControl), new UIPropertyMetadata(null));

        /// <summary>The manipulation mode property.</summary>
        public static readonly DependencyProperty ManipulationModeProperty =
            DependencyProperty.Register("ManipulationMode", typeof(TimeLineManipulationMode), typeof(TimeLineControl), new UIPropertyMetadata(TimeLineManipulationMode.Free));

        /// <summary>The minimum unit width property.</summary>
        public static readonly DependencyProperty MinimumUnitWidthProperty =
            DependencyProperty.Register("MinimumUnitWidth", typeof(double), typeof(TimeLineControl), new UIPropertyMetadata(20.0, OnBackgroundValueChanged));

        /// <summary>The snap to grid property.</summary>
        public static readonly DependencyProperty SnapToGridProperty =
            DependencyProperty.Register("SnapToGrid", typeof(bool), typeof(TimeLineControl), new UIPropertyMetadata(false));

        /// <summary>The minor unit thickness property.</summary>
        public static readonly DependencyProperty MinorUnitThicknessProperty =
            DependencyProperty.Register("MinorUnitThickness", typeof(int), typeof(TimeLineControl), new UIPropertyMetadata(1, OnBackgroundValueChanged));

        /// <summary>The major unit thickness property.</summary>
        public static readonly DependencyProperty MajorUnitThicknessProperty =
            DependencyProperty.Register("MajorUnitThickness", typeof(int), typeof(TimeLineControl), new UIPropertyMetadata(3, OnBackgroundValueChanged));

        /// <summary>The day line brush property.</summary>
        public static readonly DependencyProperty DayLineBrushProperty =
            DependencyProperty.Register("DayLineBrush", typeof(Brush), typeof(TimeLineControl), new UIPropertyMetadata(new SolidColorBrush(new Color { R = 0x50, G = 0x50, B = 0x50, A = 0xFF }), OnBackgroundValueChanged));

        /// <summary>The hour line brush property.</summary>
        public static readonly DependencyProperty HourLineBrushProperty =
            DependencyProperty.Register("HourLineBrush", typeof(Brush), typeof(TimeLineControl), new UIPropertyMetadata(new SolidColorBrush(new Color { R = 0x50, G = 0x50, B = 0x50, A = 0x7F }), OnBackgroundValueChanged));

        /// <summary>The minute line brush property.</summary>
        public static readonly DependencyProperty MinuteLineBrushProperty =
            DependencyProperty.Register("MinuteLineBrush", typeof(Brush), typeof(TimeLineControl), new UIPropertyMetadata(new SolidColorBrush(new Color { R = 0x50, G = 0x50, B = 0x50, A = 0x55 }), OnBackgroundValueChanged));

        /// <summary>The item template property.</summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(TimeLineControl), new UIPropertyMetadata(null, OnItemTemplateChanged));

        /// <summary>The items property.</summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ObservableCollection<TimeLinePhaseDataType>), typeof(TimeLineControl), new UIPropertyMetadata(new ObservableCollection<TimeLinePhaseDataType>(), OnItemsChanged));

        /// <summary>The unit size property.</summary>
        public static readonly DependencyProperty UnitSizeProperty =
            DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLineControl), new UIPropertyMetadata(1.0, OnUnitSizeChanged));

        /// <summary>The time line control start experiment block offset property.</summary>
        public static readonly DependencyProperty TimeLineControlStartExperimentBlockOffsetProperty =
            DependencyProperty.Register("TimeLineControlStartExperimentBlockOffset", typeof(double), typeof(TimeLineControl), new UIPropertyMetadata(0.0, OnTimeLineControlStartExperimentBlockOffsetChanged));

        /// <summary>The drag adorner.</summary>
        private static TimeLineDragAdorner dragAdorner;

        /// <summary>The bump threshold.</summary>
        private double bumpThreshold;

        /// <summary>True to synch width with siblings.</summary>
        private bool synchedWithSiblings = true;

        /// <summary>The scroll viewer.</summary>
        private ScrollViewer scrollViewer;

        /// <summary>Canvas for the grid.</summary>
        private Canvas gridCanvas;

        /// <summary>True if this object is main line time line.</summary>
        private bool mainTimeLineControl;

        /// <summary>The temporary draggage adorner control.</summary>
        private TimeLinePhaseControl tmpDraggAdornerControl;

        /// <summary>Information describing the drag adorner phase.</summary>
        private TimeLinePhaseDataType dragAdornerPhaseData;

        /// <summary>The drag start position.</summary>
        private Point dragStartPosition = new Point(double.MinValue, double.MinValue);

        /// <summary>The current x coordinate.</summary>
        private double curX;

        /// <summary>The action.</summary>
        private TimeLineAction action;

        /// <summary>True if right control is down.</summary>
        private bool rightCtrlDown;

        /// <summary>True if left control is down.</summary>
        private bool leftCtrlDown;

        /// <summary>True if right shift is down.</summary>
        private bool rightShiftDown;

        /// <summary>True if left shift is down.</summary>
        private bool leftShiftDown;

        /// <summary>True if align key is down.</summary>
        private bool alignKeyDown;

        /// <summary>Information describing the timeline editor.</summary>
        private TimelineEditorDataType timelineEditorData;

        /// <summary>The block gap viewport offset.</summary>
        private double blockGapViewportOffset;

        /// <summary>Information describing the block gap locations.</summary>
        private ObservableCollection<TimelineBlockGapLocationX> blockGapLocations = new ObservableCollection<TimelineBlockGapLocationX>();

        /// <summary>True to check time.</summary>
        private bool checkTime;

        /// <summary>Time of the checked.</summary>
        private DateTime checkedTimeStart = DateTime.Now;

        /// <summary>Name of the drop phase new key.</summary>
        private double dropPhaseNewStartExperimentBlockOffset;

        /// <summary>Name of the drop phase new key.</summary>
        private double dropPhaseNewStopExperimentBlockOffset;

        /// <summary>Zero-based index of the drop phase new mouse block.</summary>
        private int dropPhaseNewMouseBlockIndex;

        /// <summary>True to has potential position.</summary>
        private bool hasPotentialPosition;

        /// <summary>The phase flag buttons.</summary>
        private ObservableCollection<Button> phaseFlagButtons;

        /// <summary>The phase moving side indicator.</summary>
        private Line phaseMovingSideIndicator;

        /// <summary>Position the phase side move potential destination indicator.</summary>
        private Line phaseSideMovePotentialDestinationIndicator;

        /// <summary>True to reset start or stop mode.</summary>
        private bool resetStartOrStopMode;

        #endregion Fields

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="TimeLineControl" /> object.</summary>
        public TimeLineControl()
        {
            // Created before anything else because ChildrenAdd, ChildrenInsert, ChildrenRemove and
            // ChildrenClear all edit this list. Its index must always equal the phase control's
            // child index minus one.
            this.phaseFlagButtons = new ObservableCollection<Button>();
            // SynchWidth and IsSynchInstigator are used only by SynchronizeSiblings. Starting as
            // non-instigator lets the first sync from any track push its width to its siblings.
            this.SynchWidth = 0;
            this.IsSynchInstigator = false;
            this.TimeLineIndex = 0;
            // The fixed track height is also the reference for the bottom-edge band in
            // TimeLineControlDragOver, where hovering near this height requests a new track
            // instead of a drop slot.
            this.Height = TimelineEditorDataType.TimelineControlHeight;
            this.MinWidth = 50;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.Background = TimelineEditorDataType.TimelineContainerLayer1Brush;

            // The grid canvas is added before any phase control so it stays at Children[0].
            // GetTimeLineItemControlAt, FlagButtonClick and the flag-button bookkeeping all offset
            // by one on that basis. InitGridCanvas gives it its five layers before it is added.
            this.gridCanvas = new Canvas();
            this.InitGridCanvas();
            this.ChildrenAdd(this.gridCanvas);

            // Focusable is required for KeyDown and KeyUp to reach this control.
            // ItemPreviewDragButtonUp hands keyboard focus back here after a shift-stretch.
            this.Focusable = true;
            this.KeyDown += this.OnKeyDown;
            this.KeyUp += this.OnKeyUp;

            this.MouseEnter += this.TimeLineControl_MouseEnter;
            this.MouseLeave += this.TimeLineControl_MouseLeave;

            // DragEnter and DragOver share one handler, so the adorner and the drop outline appear
            // on the very first drag event. DragLeave and Drop both tear down the hidden adorner
            // control again.
            DragDrop.AddDragOverHandler(this, this.TimeLineControlDragOver);
            DragDrop.AddDropHandler(this, this.TimeLineControlDrop);
            DragDrop.AddDragEnterHandler(this, this.TimeLineControlDragOver);
            DragDrop.AddDragLeaveHandler(this, this.TimeLineControlDragLeave);

            // Without AllowDrop WPF raises none of the drag events registered above on this
            // element.
            this.AllowDrop = true;
            // A freshly constructed element has no visual parent, so this usually yields null.
            // OnRender and DragScroll look the scroll viewer up again once the control is in a
            // tree.
            this.scrollViewer = this.GetParentScrollViewer();
            // Setting the template runs OnItemTemplateChanged, which pushes it to existing phase
            // controls. At construction there are none, so this only stores the default
            // left-aligned template for controls created later.
            this.ItemTemplate = GetDefaultTimePhaseItemTemplate();
        }

        #endregion Constructors

        #region Events

        /// <summary>Event queue for all listeners interested in PropertyChanged events.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the block gap locations.
        /// </summary>
        /// <value>
        /// The block gap locations.
        /// </value>
        public ObservableCollection<TimelineBlockGapLocationX> BlockGapLocations
        {
            get
            {
                return this.blockGapLocations;
            }

            set
            {
                this.blockGapLocations = value;
            }
        }

        /// <summary>Gets or sets Zero-based index of the time line.</summary>
        /// <value>Zero-based index of the time line.</value>
        public int TimeLineIndex { get; set; }

        /// <summary>Gets or sets a value indicating whether this object is synched with siblings.</summary>
        /// <value>True if synched with siblings, false if not.</value>
        public bool SynchedWithSiblings
        {
            get
            {
                return this.synchedWithSiblings;
            }

            set
            {
                this.synchedWithSiblings = value;
            }
        }

        /// <summary>Gets or sets a value indicating whether this object is main time line control.</summary>
        /// <value>True if main time line control, false if not.</value>
        public bool MainTimeLineControl
        {
            get
            {
                // Reading this flag switches many behaviours. Only the main track rebuilds the
                // block layout, validates start and stop mode changes, draws gap condition labels,
                // uses phase halves to place drops and ignores block limits when a stop edge
                // grows.
                return this.mainTimeLineControl;
            }

            set
            {
                this.mainTimeLineControl = value;
            }
        }

        /// <summary>Gets or sets the focus on item.</summary>
        /// <value>The focus on item.</value>
        public TimeLinePhaseDataType FocusOnItem
        {
            get { return (TimeLinePhaseDataType)this.GetValue(FocusOnItemProperty); }
            set { this.SetValue(FocusOnItemProperty, value); }
        }

        /// <summary>Gets or sets the manipulation mode.</summary>
        /// <value>The manipulation mode.</value>
        public TimeLineManipulationMode ManipulationMode
        {
            get { return (TimeLineManipulationMode)this.GetValue(ManipulationModeProperty); }
            set { this.SetValue(ManipulationModeProperty, value); }
        }

        /// <summary>Gets or sets the width of the minimum unit.</summary>
        /// <value>The width of the minimum unit.</value>
        public double MinimumUnitWidth
        {
            get { return (double)this.GetValue(MinimumUnitWidthProperty); }
            set { this.SetValue(MinimumUnitWidthProperty, value); }
        }

        /// <summary>Gets or sets the snap to grid.</summary>
        /// <value>The snap to grid.</value>
        public bool SnapToGrid
        {
            get { return (bool)this.GetValue(SnapToGridProperty); }
            set { this.SetValue(SnapToGridProperty, value); }
        }

        /// <summary>Gets or sets the minor unit thickness.</summary>
        /// <value>The minor unit thickness.</value>
        public int MinorUnitThickness
        {
            get { return (int)this.GetValue(MinorUnitThicknessProperty); }
            set { this.SetValue(MinorUnitThicknessProperty, value); }
        }

        /// <summary>Gets or sets the manager.</summary>
        /// <value>The manager.</value>
        public ITimeLineManager Manager
        {
            get { return (ITimeLineManager)this.GetValue(ManagerProperty); }
            set { this.SetValue(ManagerProperty, value); }
        }

        /// <summary>Gets or sets the width of the major unit thickness.</summary>
        /// <value>The width of the major unit thickness.</value>
        public int MajorUnitThickness
        {
            get { return (int)this.GetValue(MajorUnitThicknessProperty); }
            set { this.SetValue(MajorUnitThicknessProperty, value); }
        }

        /// <summary>Gets or sets the block viewport offset.</summary>
        /// <value>The block viewport offset.</value>
        public double BlockGapViewportOffset
        {
            get
            {
                return this.blockGapViewportOffset;
            }

            set
            {
                // Negative offsets are clamped to 0, so the viewport never starts before the
                // experiment start. The gap hatching is rebuilt immediately with the new offset.
                // The following InvalidateVisual causes OnRender to run ShowTimelineBlockGap once
                // more.
                if (value < 0)
                {
                    value = 0;
                }

                this.blockGapViewportOffset = value;

                this.ShowTimelineBlockGap();

                InvalidateVisual();
            }
        }

        /// <summary>Gets or sets the item template.</summary>
        /// <value>The item template.</value>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>Gets or sets the items.</summary>
        /// <value>The items.</value>
        public ObservableCollection<TimeLinePhaseDataType> Items
        {
            get { return (ObservableCollection<TimeLinePhaseDataType>)GetValue(ItemsProperty); }
            set { this.SetValue(ItemsProperty, value); }
        }

        /// <summary>Gets or sets the size of the unit.</summary>
        /// <value>The size of the unit.</value>
        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            set { this.SetValue(UnitSizeProperty, value); }
        }

        /// <summary>Gets or sets the time line control start experiment block offset.</summary>
        /// <value>The time line control start experiment block offset.</value>
        public double TimeLineControlStartExperimentBlockOffset
        {
            get { return (double)this.GetValue(TimeLineControlStartExperimentBlockOffsetProperty); }
            set { this.SetValue(TimeLineControlStartExperimentBlockOffsetProperty, value); }
        }

        /// <summary>Gets or sets information describing the timeline editor.</summary>
        /// <value>Information describing the timeline editor.</value>
        public TimelineEditorDataType TimelineEditorData
        {
            get
            {
                return this.timelineEditorData;
            }

            set
            {
                // Most methods read this field without a null check, including the render path
                // through ShowTimelineBlockGap and GetBlockGapLocationsAndCondition. It must
                // therefore be set before the control renders or items are built.
                // CreateTimeLineItemControl copies the reference into every new phase control.
                this.timelineEditorData = value;
            }
        }

        /// <summary>Gets or sets a value indicating whether this object is synch instigator.</summary>
        /// <value>True if synch instigator, false if not.</value>
        internal bool IsSynchInstigator { get; set; } = false;

        /// <summary>Gets or sets the width of the synch.</summary>
        /// <value>The width of the synch.</value>
        internal double SynchWidth { get; set; } = 0;

        /// <summary>Gets or sets the drag adorner.</summary>
        /// <value>The drag adorner.</value>
        private static TimeLineDragAdorner DragAdorner
        {
            get
            {
                return dragAdorner;
            }

            set
            {
                // The adorner is static, so one instance is shared by every TimeLineControl.
                // Assigning a new one, or null, first detaches the old one, so at most one adorner
                // is attached at any time, whichever track created it.
                if (dragAdorner != null)
                {
                    dragAdorner.Detach();
                }

                dragAdorner = value;
            }
        }

        #endregion Properties

        #region Methods

        #region Overrides

        /// <summary>Handles the key down event.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Key event information.</param>
        protected void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the most recently pressed Ctrl key is remembered. Pressing one side sets its
            // own flag and clears the flag of the other side.
            base.OnKeyDown(e);
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.rightCtrlDown = e.Key == Key.RightCtrl;
                this.leftCtrlDown = e.Key == Key.LeftCtrl;
            }
        }

        /// <summary>Handles the key up event.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Key event information.</param>
        protected void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing a Ctrl key clears only that side's flag, so releasing the key that was not
            // recorded changes nothing.
            if (e.Key == Key.LeftCtrl)
            {
                this.leftCtrlDown = false;
            }

            if (e.Key == Key.RightCtrl)
            {
                this.rightCtrlDown = false;
            }
        }

        /// <summary>Draws this object.</summary>
        /// <param name="dc">Drawing context within this object to draw.</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Looked up again on every render because the constructor ran before the control had a
            // parent. DragScroll and ScrollToItem read this field and skip their work while it is
            // null.
            this.scrollViewer = this.GetParentScrollViewer();

            // Gap hatching depends on RenderSize, the viewport offset and the shared block
            // locations, so it is rebuilt from scratch on each render rather than cached.
            this.ShowTimelineBlockGap();
        }

        #endregion Overrides

        /// <summary>Called when background value changed.</summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private static void OnBackgroundValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // One callback serves the brush, thickness and minimum-unit-width properties. Any
            // change to them routes to DrawBackGround.
            TimeLineControl control = d as TimeLineControl;
            if (control != null)
            {
                control.DrawBackGround();
            }
        }

        /// <summary>Focus item changed.</summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        public static void FocusItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineControl control = d as TimeLineControl;
            // A null focus item is ignored, so clearing FocusOnItem neither zooms nor scrolls.
            // Setting an item that no phase control shows also does nothing, because ScrollToItem
            // finds no matching DataContext.
            if (e.NewValue != null && control != null)
            {
                control.ScrollToItem(e.NewValue as TimeLinePhaseDataType);
            }
        }

        /// <summary>
        /// Calculates the minimum time span allowed for small phases. The minimum allowed is 10 pixels.
        /// </summary>
        /// <param name="unitSize">Size of the unit.</param>
        /// <returns>A TimeSpan.</returns>
        public static TimeSpan CalculateMinimumAllowedTimeSpan(double unitSize)
        {
            // Converts a fixed minimum of 10 pixels into a duration. The code treats 10 / unitSize
            // as hours, and the factor 60*60*1000*1000*10 turns hours into 100-nanosecond TimeSpan
            // ticks, which is what new TimeSpan(long) takes. Example: unitSize 20 gives 0.5 hours,
            // 18,000,000,000 ticks, which is thirty minutes.
            int minimumAllowedWidth = 10;
            double smallestHour = minimumAllowedWidth / unitSize; // hours
            long smallestMilliseconds = (Int64)(smallestHour * 60 * 60 * 1000 * 1000 * 10);
            return new TimeSpan(smallestMilliseconds);
        }

        /// <summary>Gets the default item template of a time line phase.</summary>
        /// <returns>The default time phase item template.</returns>
        public static DataTemplate GetDefaultTimePhaseItemTemplate()
        {
            // The left-aligned variant is the default used for phases that already sit on the
            // track.
            return CreatePhaseItemTemplate(TextAlignment.Left);
        }

        /// <summary>Gets the default item template of a new time line phase.</summary>
        /// <returns>The default new time phase item template.</returns>
        public static DataTemplate GetDefaultTimeNewPhaseItemTemplate()
        {
            // The centred variant differs only in the alignment of the phase name.
            return CreatePhaseItemTemplate(TextAlignment.Center);
        }

        /// <summary>Creates a phase item template showing the phase name.</summary>
        /// <param name="textAlignment">The alignment of the phase name.</param>
        /// <returns>The new phase item template.</returns>
        private static DataTemplate CreatePhaseItemTemplate(TextAlignment textAlignment)
        {
            // Builds the visual tree with factories: a Border using the phase brushes and the
            // fixed phase height, holding a vertical StackPanel that contains one TextBlock.
            // DataType ties the template to TimeLinePhaseDataType.
            DataTemplate template = new DataTemplate { DataType = typeof(TimeLinePhaseDataType) };

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, TimelineEditorDataType.TimeLinePhaseLayer1Brush);
            border.SetValue(Border.BackgroundProperty, TimelineEditorDataType.TimeLinePhaseLayer3Brush);
            border.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            border.SetValue(FrameworkElement.HeightProperty, TimelineEditorDataType.TimelinePhaseHeight);

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
            panel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(panel);

            FrameworkElementFactory nameText = new FrameworkElementFactory(typeof(TextBlock));
            // The binding resolves against the phase control's Content. CreateTimeLineItemControl
            // sets Content to the phase data, so this shows the phase's Name and follows later
            // renames.
            nameText.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            nameText.SetValue(TextBlock.ForegroundProperty, TimelineEditorDataType.TimeLinePhaseText1Brush);
            nameText.SetValue(TextBlock.TextAlignmentProperty, textAlignment);
            nameText.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(nameText);

            template.VisualTree = border;
            return template;
        }

        /// <summary>Called when item template changed.</summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineControl control = d as TimeLineControl;
            if (control != null)
            {
                // A non-template value becomes null through the "as" cast, and SetTemplate then
                // clears ContentTemplate on every existing phase control.
                control.SetTemplate(e.NewValue as DataTemplate);
            }
        }

        /// <summary>Called when the items changed.</summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineControl control = d as TimeLineControl;
            if (control != null)
            {
                // The order matters. Controls are rebuilt from the new collection first, then the
                // current UnitSize is pushed to them (which also places them and redraws), and
                // only then is the background drawn.
                control.InitializeItems(e.NewValue as ObservableCollection<TimeLinePhaseDataType>);
                control.UpdateUnitSize(control.UnitSize);
                control.DrawBackGround();
            }
        }

        /// <summary>Called when the unit size changed.</summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private static void OnUnitSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineControl control = d as TimeLineControl;
            if (control != null)
            {
                // The new size is pushed to every phase control, and the whole track is re-placed
                // through ReDrawChildren.
                control.UpdateUnitSize((double)e.NewValue);
            }
        }

        /// <summary>Called when the time line control start experiment block offset changed.</summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private static void OnTimeLineControlStartExperimentBlockOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineControl control = d as TimeLineControl;
            if (control != null)
            {
                // Changing the track's start offset shifts every phase horizontally.
                // ReDrawChildren hands the new offset to each phase control and re-places it.
                control.ReDrawChildren();
            }
        }

        /// <summary>Sets a template.</summary>
        /// <param name="dataTemplate">The given data template.</param>
        private void SetTemplate(DataTemplate dataTemplate)
        {
            // Reassigning the value that was just set does not raise the change callback again, so
            // this call from OnItemTemplateChanged does not recurse.
            this.ItemTemplate = dataTemplate;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                // Child 0 is the grid canvas and fails this type test. Only phase controls receive
                // the template, including the hidden adorner control while a drag is in progress.
                if (this.Children[i] is TimeLinePhaseControl phaseControl)
                {
                    phaseControl.ContentTemplate = dataTemplate;
                }
            }
        }

        /// <summary>Updates the block index of the items from the block locations.</summary>
        public void UpdateItemBlockIndex()
        {
            // Gives each item the index of a block that fully contains it, from its start through
            // its stop offset. Blocks are scanned in order, so an item that touches two blocks at
            // a shared edge ends up with the later index. Items that lie in no block keep their
            // old index, and with no blocks nothing changes.
            int blockCount = TimelineEditorData.BlockLocations.Count;
            if (blockCount <= 0)
            {
                return;
            }

            for (int i = 0; i < blockCount; i++)
            {
                int itemsCount = this.Items.Count;
                for (int j = 0; j < itemsCount; j++)
                {
                    // Both bounds are inclusive. Example: with block 1 spanning 500 to 900, an
                    // item from 500 to 620 gets index 1, while an item from 480 to 620 keeps
                    // whatever index it had.
                    if (Items[j].StartExperimentBlockOffset >= TimelineEditorData.BlockLocations[i].StartExperimentBlockOffset &&
                        Items[j].StopExperimentBlockOffset <= TimelineEditorData.BlockLocations[i].StopExperimentBlockOffset)
                    {
                        Items[j].TimelineBlockIndex = i;
                    }
                }
            }
        }

        /// <summary>Resets the phase moving indicator.</summary>
        private void ResetPhaseMovingIndicator()
        {
            // Clears the indicator flags on every track's data, not only this one, because the
            // snap target of a moving edge may be shown on any track. Each track hides its lines
            // the next time ShowPhasePositionIndicators reads these flags.
            for (int i = 0; i < TimelineEditorData.TimelineControlsData.Count; i++)
            {
                TimelineEditorData.TimelineControlsData[i].ShowPhaseMovingSideIndicator = false;
                TimelineEditorData.TimelineControlsData[i].ShowPhaseSideMovePotentialDestinationIndicator = false;
            }
        }

        /// <summary>Finds the closest phase side or block border the moving phase side can be aligned to.</summary>
        /// <param name="currentPhaseCtrl">The moving phase control.</param>
        /// <param name="startMoving">True if the start side is moving, false if the stop side is moving.</param>
        private void FindPhasePotentialDestination(TimeLinePhaseControl currentPhaseCtrl, bool startMoving)
        {
            // Searches for the edge closest to the moving side of a phase, either on another track
            // or among this track's own neighbours. If one lies within the indicator threshold, it
            // records that edge as the snap position on the phase control and flags the
            // destination indicator on each track that supplied a candidate. A control without
            // phase data is ignored.
            TimeLinePhaseDataType phaseData = currentPhaseCtrl.DataContext as TimeLinePhaseDataType;
            if (phaseData == null)
            {
                return;
            }

            // Snapping is worked out from scratch on every move step. Alignment is switched off
            // and every track's indicators are cleared before the search, so a stale target never
            // survives a step.
            currentPhaseCtrl.CanAlign = false;
            this.ResetPhaseMovingIndicator();

            // The moving side is read from the control after the move has been applied, so the
            // distances below refer to the edge's new position.
            double movingSideOffset = startMoving ? currentPhaseCtrl.StartExperimentBlockOffset : currentPhaseCtrl.StopExperimentBlockOffset;
            int controlCount = this.TimelineEditorData.TimelineControlsData.Count;
            double minDistance = double.MaxValue;
            // One candidate slot per track, preset to -1. The final pass treats any negative value
            // as "no target on this track".
            double[] destinations = new double[controlCount];
            for (int i = 0; i < controlCount; i++)
            {
                destinations[i] = -1;
            }

            // First pass: find the smallest distance from the moving edge to any start or stop
            // edge of same-block phases on other tracks, and to the nearest neighbour edge on this
            // track. Example: the moving start is at 120, another track has a phase stopping at
            // 118, and this track's previous phase stops at 100. minDistance becomes 2.
            for (int i = 0; i < controlCount; i++)
            {
                if (i != this.TimeLineIndex)
                {
                    var phases = this.TimelineEditorData.TimelineControlsData[i].TimelinePhaseData;
                    int phaseCount = phases.Count;
                    for (int j = 0; j < phaseCount; j++)
                    {
                        TimeLinePhaseDataType otherPhase = phases[j];
                        if (phaseData.TimelineBlockIndex == otherPhase.TimelineBlockIndex)
                        {
                            double startDistance = Math.Abs(otherPhase.StartExperimentBlockOffset - movingSideOffset);
                            double stopDistance = Math.Abs(otherPhase.StopExperimentBlockOffset - movingSideOffset);
                            double distance = startDistance <= stopDistance ? startDistance : stopDistance;
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                            }
                        }
                    }
                }
                else
                {
                    // This track is handled through its own neighbour, the previous phase or block
                    // edge for a start and the next for a stop, instead of by comparing with every
                    // phase. The returned gap is signed.
                    double neighbourPosition;
                    double gap = this.GetGapToOwnNeighbour(currentPhaseCtrl, phaseData, i, startMoving, out neighbourPosition);
                    if (gap < minDistance)
                    {
                        minDistance = gap;
                    }
                }
            }

            // The second pass runs only when the edge is close but not touching. A minDistance of
            // 0 means the edge is already aligned, so the slots stay at -1 and nothing snaps. On
            // other tracks every phase is compared here regardless of block index. A later phase
            // overwrites an earlier one, and a start edge overrides a stop edge of the same phase
            // when both lie at minDistance.
            if (minDistance < TimelineEditorDataType.TimeLinePhaseShowPositionIndicatorThreshold && minDistance > 0)
            {
                for (int i = 0; i < controlCount; i++)
                {
                    if (i != this.TimeLineIndex)
                    {
                        var phases = this.TimelineEditorData.TimelineControlsData[i].TimelinePhaseData;
                        int phaseCount = phases.Count;
                        for (int j = 0; j < phaseCount; j++)
                        {
                            TimeLinePhaseDataType otherPhase = phases[j];
                            double startDistance = Math.Abs(otherPhase.StartExperimentBlockOffset - movingSideOffset);
                            double stopDistance = Math.Abs(otherPhase.StopExperimentBlockOffset - movingSideOffset);
                            if (stopDistance <= minDistance)
                            {
                                destinations[i] = otherPhase.StopExperimentBlockOffset;
                            }

                            if (startDistance <= minDistance)
                            {
                                destinations[i] = otherPhase.StartExperimentBlockOffset;
                            }
                        }
                    }
                    else
                    {
                        // On this track the neighbour edge becomes the candidate when its gap
                        // equals the minimum found in the first pass.
                        double neighbourPosition;
                        double gap = this.GetGapToOwnNeighbour(currentPhaseCtrl, phaseData, i, startMoving, out neighbourPosition);
                        if (gap <= minDistance)
                        {
                            destinations[i] = neighbourPosition;
                        }
                    }
                }
            }

            // Every track with a candidate shows its own destination indicator. The phase
            // control's AlignPosition ends up as the candidate of the highest-indexed track.
            // SetMovingPhaseAlign applies that position when the mouse is released with Shift and
            // A held.
            if (minDistance < TimelineEditorDataType.TimeLinePhaseShowPositionIndicatorThreshold)
            {
                for (int i = 0; i < controlCount; i++)
                {
                    if (destinations[i] >= 0)
                    {
                        currentPhaseCtrl.CanAlign = true;
                        currentPhaseCtrl.AlignStart = startMoving;
                        currentPhaseCtrl.AlignPosition = destinations[i];
                        this.TimelineEditorData.TimelineControlsData[i].ShowPhaseSideMovePotentialDestinationIndicator = true;
                        this.TimelineEditorData.TimelineControlsData[i].PhaseSideMovePotentialDestinationExperimentBlockOffset = destinations[i];
                    }
                }
            }

            // Notifies subscribers that the indicator flags in the shared track data have changed,
            // so each track can call ShowPhasePositionIndicators.
            this.OnPropertyChanged("ShowPhaseSidePotentialDestination");
        }

        /// <summary>Gets the gap between the moving phase side and its neighbour phase or block border on its own time line.</summary>
        /// <param name="ctrl">The moving phase control.</param>
        /// <param name="phaseData">Information describing the moving phase.</param>
        /// <param name="controlIndex">Zero-based index of the own time line control data.</param>
        /// <param name="startMoving">True if the start side is moving.</param>
        /// <param name="neighbourPosition">[out] The position of the neighbour side.</param>
        /// <returns>The gap, or double.MaxValue if there is no neighbour.</returns>
        private double GetGapToOwnNeighbour(TimeLinePhaseControl ctrl, TimeLinePhaseDataType phaseData, int controlIndex, bool startMoving, out double neighbourPosition)
        {
            // Looks up the moving phase in this track's data list and relies on that list being in
            // position order. For a moving start, the neighbour is the previous phase if it lies
            // in the same block, otherwise the block start unless the phase is the block's start
            // phase. A moving stop mirrors this with the next phase and the block stop. Gaps are
            // signed: a start of 130 after a previous stop of 100 gives 30, and an overlap gives a
            // negative value.
            var phases = this.TimelineEditorData.TimelineControlsData[controlIndex].TimelinePhaseData;
            var blocks = this.TimelineEditorData.BlockLocations;
            int blockIndex = phaseData.TimelineBlockIndex;
            int index = phases.IndexOf(phaseData);
            neighbourPosition = -1;

            if (startMoving)
            {
                if (index > 0 && phases[index - 1].TimelineBlockIndex == blockIndex)
                {
                    neighbourPosition = phases[index - 1].StopExperimentBlockOffset;
                    return ctrl.StartExperimentBlockOffset - neighbourPosition;
                }

                // "index >= 0" excludes a phase that is not in the list. "blocks.Count >
                // blockIndex" excludes a block index beyond the block list, in which case there is
                // no block edge to measure against.
                if (index >= 0 && blocks.Count > blockIndex && !phaseData.IsStartTimelineBlockPhase)
                {
                    neighbourPosition = blocks[blockIndex].StartExperimentBlockOffset;
                    return ctrl.StartExperimentBlockOffset - neighbourPosition;
                }

                // With no neighbour, double.MaxValue is returned, which can never become the
                // minimum in FindPhasePotentialDestination. neighbourPosition stays -1 and is
                // never recorded.
                return double.MaxValue;
            }

            // lastIndex is -1 for an empty list, so the next-phase test fails and the block-stop
            // rule is tried instead.
            int lastIndex = phases.Count - 1;
            if (index >= 0 && index < lastIndex && phases[index + 1].TimelineBlockIndex == blockIndex)
            {
                neighbourPosition = phases[index + 1].StartExperimentBlockOffset;
                return neighbourPosition - ctrl.StopExperimentBlockOffset;
            }

            if (index >= 0 && blocks.Count > blockIndex && !phaseData.IsStopTimelineBlockPhase)
            {
                neighbourPosition = blocks[blockIndex].StopExperimentBlockOffset;
                return neighbourPosition - ctrl.StopExperimentBlockOffset;
            }

            return double.MaxValue;
        }

        /// <summary>Sets block locations.</summary>
        public void SetBlockLocations()
        {
            // Only the main track rebuilds the block layout from the phase data. Every track still
            // raises BlockLocationsProperty so that subscribers refresh.
            if (this.mainTimeLineControl)
            {
                this.TimelineEditorData.UpdateTimelineBlockAndPhase();
            }

            this.OnPropertyChanged("BlockLocationsProperty");
        }

        /// <summary>Sets distance delay.</summary>
        /// <param name="setPhaseCtrl">The set phase control control.</param>
        /// <param name="setValue">The value to set.</param>
        public void SetDistanceDelay(TimeLinePhaseControl setPhaseCtrl, double setValue)
        {
            // Writes an absolute delay straight into the phase data. A control whose DataContext
            // is not phase data is ignored.
            TimeLinePhaseDataType phaseData = setPhaseCtrl.DataContext as TimeLinePhaseDataType;
            if (phaseData != null)
            {
                phaseData.DistanceDelayOfPreviousPhase = setValue;
            }
        }

        /// <summary>Sets distance delay change.</summary>
        /// <param name="setPhaseCtrl">The set phase control control.</param>
        /// <param name="setValueChange">The set value change.</param>
        public void SetDistanceDelayChange(TimeLinePhaseControl setPhaseCtrl, double setValueChange)
        {
            TimeLinePhaseDataType phaseData = setPhaseCtrl.DataContext as TimeLinePhaseDataType;
            if (phaseData != null)
            {
                // Applies a relative change to whichever delay the phase's start or stop mode
                // uses. Example: a delay of 30 with a change of -5 stores 25.
                double changeddistance = phaseData.GetPhaseDelayByStartOrStopMode();
                changeddistance += setValueChange;
                phaseData.SetPhaseDelayByStartAndStopMode(changeddistance);
            }
        }

        /// <summary>Shows the phase position indicators.</summary>
        public void ShowPhasePositionIndicators()
        {
            // Copies this track's entries from the shared indicator flags onto its two vertical
            // lines. A TimeLineIndex outside the shared list leaves the lines unchanged. The lines
            // exist because InitGridCanvas creates them together with grid layer 4.
            int j = TimelineEditorData.TimelineControlsData.Count;
            if (j > TimeLineIndex)
            {
                if (TimelineEditorData.TimelineControlsData[TimeLineIndex].ShowPhaseMovingSideIndicator)
                {
                    phaseMovingSideIndicator.Visibility = Visibility.Visible;
                    phaseMovingSideIndicator.Y1 = 0;
                    // The height is taken from RenderSize on each call, because the lines were
                    // created before layout, when the height was still 0.
                    phaseMovingSideIndicator.Y2 = RenderSize.Height;
                    phaseMovingSideIndicator.X1 = TimelineEditorData.TimelineControlsData[TimeLineIndex].PhaseMovingSideExperimentBlockOffset;
                    phaseMovingSideIndicator.X2 = TimelineEditorData.TimelineControlsData[TimeLineIndex].PhaseMovingSideExperimentBlockOffset;
                }
                else
                {
                    phaseMovingSideIndicator.Visibility = Visibility.Collapsed;
                }

                if (TimelineEditorData.TimelineControlsData[TimeLineIndex].ShowPhaseSideMovePotentialDestinationIndicator)
                {
                    phaseSideMovePotentialDestinationIndicator.Visibility = Visibility.Visible;
                    phaseSideMovePotentialDestinationIndicator.Y1 = 0;
                    phaseSideMovePotentialDestinationIndicator.Y2 = RenderSize.Height;
                    phaseSideMovePotentialDestinationIndicator.X1 = TimelineEditorData.TimelineControlsData[TimeLineIndex].PhaseSideMovePotentialDestinationExperimentBlockOffset;
                    phaseSideMovePotentialDestinationIndicator.X2 = TimelineEditorData.TimelineControlsData[TimeLineIndex].PhaseSideMovePotentialDestinationExperimentBlockOffset;
                }
                else
                {
                    phaseSideMovePotentialDestinationIndicator.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>Shows the timeline block gap.</summary>
        public void ShowTimelineBlockGap()
        {
            // Rebuilds grid layer 1 from scratch. It clears the layer, recomputes the gap
            // positions from the block list, clips them to the viewport and draws diagonal
            // hatching. On the main track only, it also adds arrows and condition labels.
            Brush hatchingBrush = TimelineEditorDataType.TimelineHatchingBrush;

            // A missing grid canvas or a missing layer 1 is recreated before the layer is indexed,
            // so the access to Children[1] cannot go out of range.
            if (this.gridCanvas == null)
            {
                this.InitGridCanvas();
            }

            if (this.gridCanvas.Children.Count < 2)
            {
                this.InitGridCanvas();
            }

            Canvas c = this.gridCanvas.Children[1] as Canvas;

            if (c != null)
            {
                c.Children.Clear();
            }

            // The order is required. GetBlockGapLocationsAndCondition clears and refills
            // BlockGapLocations, and GetBlockGapDrawRange then fills the ViewStart and ViewStop
            // that are read below.
            this.GetBlockGapLocationsAndCondition();
            this.GetBlockGapDrawRange();

            int xCount = this.BlockGapLocations.Count;
            if (xCount > 0)
            {
                for (int i = 0; i < xCount; i++)
                {
                    // ViewStart and ViewStop are viewport-relative pixel positions. A gap outside
                    // the viewport has ViewStart 0 and ViewStop -1.
                    long leftPosition = this.BlockGapLocations[i].ViewStart;
                    long rightPosition = this.BlockGapLocations[i].ViewStop;

                    double heightCv = this.RenderSize.Height;
                    double widthCv = rightPosition - leftPosition;
                    // Hatch lines run at 45 degrees, one every 5 px of k, where k runs up to
                    // height plus width. The lower end slides down the left edge and then along
                    // the bottom, and the upper end slides along the top and then down the right
                    // edge, so each line stays inside the gap rectangle. Example with height 30
                    // and width 20: k=10 draws (0,10)-(10,0), and k=40 draws (10,30)-(20,20).
                    double totalPosition = heightCv + widthCv;

                    for (int k = 0; k <= totalPosition; k += 5)
                    {
                        double x1;
                        double y1;
                        double x2;
                        double y2;

                        if (k <= heightCv)
                        {
                            x1 = 0;
                            y1 = k;
                        }
                        else
                        {
                            x1 = k - heightCv;
                            y1 = heightCv;
                        }

                        if (k <= widthCv)
                        {
                            x2 = k;
                            y2 = 0;
                        }
                        else
                        {
                            x2 = widthCv;
                            y2 = k - widthCv;
                        }

                        // The line is computed in gap-local coordinates and shifted right by the
                        // gap's visible start.
                        Line line = new Line { Stroke = hatchingBrush, X1 = x1 + leftPosition, X2 = x2 + leftPosition, Y1 = y1, Y2 = y2 };

                        if (c != null)
                        {
                            c.Children.Add(line);
                        }
                    }

                    // Arrows and condition labels are drawn only on the main track. The other
                    // tracks show only the hatching.
                    if (MainTimeLineControl)
                    {
                        // hasCondition encodes which labels exist: 1 means only a start condition,
                        // 2 only a stop condition, 3 both, and 0 draws nothing. A condition counts
                        // as present when its text is not string.Empty.
                        int hasCondition = 0;

                        if (this.BlockGapLocations[i].StartCondition != string.Empty)
                        {
                            hasCondition = 1;
                            if (this.BlockGapLocations[i].StopCondition != string.Empty)
                            {
                                hasCondition = 3;
                            }
                        }
                        else if (this.BlockGapLocations[i].StopCondition != string.Empty)
                        {
                            hasCondition = 2;
                        }

                        Brush textBrush = TimelineEditorDataType.TimeLinePhaseText2Brush;

                        // A start condition belongs to the block after the gap, so its arrow sits
                        // at the gap's right end. It is a filled triangle inset by the border
                        // width from ViewStop, with its apex one arrow width further left,
                        // vertically centred. It is drawn only when the visible gap is wider than
                        // border plus arrow.
                        if (hasCondition == 1)
                        {
                            double compareLen1 = TimelineEditorDataType.TimelineBlockArrowBorderWidth + TimelineEditorDataType.TimelineBlockArrowWidth;
                            if (widthCv > compareLen1)
                            {
                                // y5 is clamped to 0 when the control is shorter than the arrow.
                                // y6 keeps its computed value even if it lies below the control.
                                double y5 = (this.ActualHeight - TimelineEditorDataType.TimelineBlockArrowHeight) / 2;
                                if (y5 < 0)
                                {
                                    y5 = 0;
                                }

                                double y6 = (this.ActualHeight + TimelineEditorDataType.TimelineBlockArrowHeight) / 2;

                                Polygon polygon2 = new Polygon();

                                Point leftTopP2 = new Point(this.BlockGapLocations[i].ViewStop - TimelineEditorDataType.TimelineBlockArrowBorderWidth, y5);
                                Point middleLeftP2 = new Point((this.BlockGapLocations[i].ViewStop - TimelineEditorDataType.TimelineBlockArrowBorderWidth - TimelineEditorDataType.TimelineBlockArrowWidth), this.ActualHeight / 2);
                                Point bottomLeftP2 = new Point(this.BlockGapLocations[i].ViewStop - TimelineEditorDataType.TimelineBlockArrowBorderWidth, y6);

                                polygon2.Points.Add(leftTopP2);
                                polygon2.Points.Add(middleLeftP2);
                                polygon2.Points.Add(bottomLeftP2);
                                polygon2.Fill = TimelineEditorDataType.TimeLineBlockArrowBrush;

                                if (c != null)
                                {
                                    c.Children.Add(polygon2);
                                }

                                // The label gets the width left after border, arrow and text
                                // margin, and is skipped when that is 5 px or less. The Viewbox
                                // scales the text to that width and to the phase height minus 4,
                                // right-aligned so it ends next to the arrow.
                                double compareLen12 = TimelineEditorDataType.TimelineBlockArrowBorderWidth + TimelineEditorDataType.TimelineBlockArrowWidth + TimelineEditorDataType.TimelineBlockTextBorderWithArrow;
                                double textLen1 = (widthCv - compareLen12);
                                if (textLen1 > 5)
                                {
                                    TextBlock whitetext2 = new TextBlock();
                                    whitetext2.HorizontalAlignment = HorizontalAlignment.Right;

                                    string info22 = this.BlockGapLocations[i].StartCondition;
                                    whitetext2.Text = info22;
                                    whitetext2.Foreground = textBrush;

                                    Viewbox blackbox2 = new Viewbox();
                                    blackbox2.Width = textLen1;
                                    blackbox2.Height = TimelineEditorDataType.TimelinePhaseHeight - 4;
                                    blackbox2.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                                    blackbox2.Child = whitetext2;
                                    Canvas.SetTop(blackbox2, (this.ActualHeight - blackbox2.Height) / 2);
                                    Canvas.SetLeft(blackbox2, leftPosition);

                                    if (c != null)
                                    {
                                        c.Children.Add(blackbox2);
                                    }
                                }
                            }
                        }
                        else if (hasCondition == 2)
                        {
                            // A stop condition belongs to the block before the gap, so its arrow
                            // sits at the left end. Its flat side is inset by the border width
                            // from ViewStart, and its apex points right into the gap.
                            double compareLen = TimelineEditorDataType.TimelineBlockArrowBorderWidth + TimelineEditorDataType.TimelineBlockArrowWidth;
                            if (widthCv > compareLen)
                            {
                                double y1 = (this.ActualHeight - TimelineEditorDataType.TimelineBlockArrowHeight) / 2;
                                if (y1 < 0)
                                {
                                    y1 = 0;
                                }

                                double y2 = (this.ActualHeight + TimelineEditorDataType.TimelineBlockArrowHeight) / 2;

                                Polygon polygon1 = new Polygon();

                                Point leftTopP1 = new Point(TimelineEditorDataType.TimelineBlockArrowBorderWidth + this.BlockGapLocations[i].ViewStart, y1);
                                Point middleLeftP1 = new Point(TimelineEditorDataType.TimelineBlockArrowBorderWidth + this.BlockGapLocations[i].ViewStart + TimelineEditorDataType.TimelineBlockArrowWidth, this.ActualHeight / 2);
                                Point bottomLeftP1 = new Point(TimelineEditorDataType.TimelineBlockArrowBorderWidth + this.BlockGapLocations[i].ViewStart, y2);

                                polygon1.Points.Add(leftTopP1);
                                polygon1.Points.Add(middleLeftP1);
                                polygon1.Points.Add(bottomLeftP1);
                                polygon1.Fill = TimelineEditorDataType.TimeLineBlockArrowBrush;
                                if (c != null)
                                {
                                    c.Children.Add(polygon1);
                                }

                                // The stop label starts just past the arrow and margin, at
                                // leftPosition + compareLen1, and is left-aligned against that
                                // arrow.
                                double compareLen1 = TimelineEditorDataType.TimelineBlockArrowBorderWidth + TimelineEditorDataType.TimelineBlockArrowWidth + TimelineEditorDataType.TimelineBlockTextBorderWithArrow;
                                double textLen = (widthCv - compareLen1);
                                if (textLen > 5)
                                {
                                    TextBlock whitetext1 = new TextBlock();
                                    whitetext1.HorizontalAlignment = HorizontalAlignment.Left;

                                    string info2 = this.BlockGapLocations[i].StopCondition;
                                    whitetext1.Text = info2;
                                    whitetext1.Foreground = textBrush;

                                    Viewbox blackbox1 = new Viewbox();
                                    blackbox1.Width = textLen;
                                    blackbox1.Height = TimelineEditorDataType.TimelinePhaseHeight - 4;
                                    blackbox1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                    blackbox1.Child = whitetext1;
                                    Canvas.SetTop(blackbox1, (this.ActualHeight - blackbox1.Height) / 2);
                                    Canvas.SetLeft(blackbox1, leftPosition + compareLen1);

                                    if (c != null)
                                    {
                                        c.Children.Add(blackbox1);
                                    }
                                }
                            }
                        }
                        else if (hasCondition == 3)
                        {
                            // With both conditions the gap must hold two arrows, so the minimum
                            // visible width doubles.
                            double compareLen = 2 * (TimelineEditorDataType.TimelineBlockArrowBorderWidth + TimelineEditorDataType.TimelineBlockArrowWidth);
                            if (widthCv > compareLen)
                            {
                                double y3 = (this.ActualHeight - TimelineEditorDataType.TimelineBlockArrowHeight) / 2;
                                if (y3 < 0)
                                {
                                    y3 = 0;
                                }

                                double y4 = (this.ActualHeight + TimelineEditorDataType.TimelineBlockArrowHeight) / 2;

                                Polygon polygon1 = new Polygon();

                                Point leftTopP1 = new Point(TimelineEditorDataType.TimelineBlockArrowBorderWidth + this.BlockGapLocations[i].ViewStart, y3);
                                Point middleLeftP1 = new Point(TimelineEditorDataType.TimelineBlockArrowBorderWidth + this.BlockGapLocations[i].ViewStart + TimelineEditorDataType.TimelineBlockArrowWidth, this.ActualHeight / 2);
                                Point bottomLeftP1 = new Point(TimelineEditorDataType.TimelineBlockArrowBorderWidth + this.BlockGapLocations[i].ViewStart, y4);

                                polygon1.Points.Add(leftTopP1);
                                polygon1.Points.Add(middleLeftP1);
                                polygon1.Points.Add(bottomLeftP1);
                                polygon1.Fill = TimelineEditorDataType.TimeLineBlockArrowBrush;

                                if (c != null)
                                {
                                    c.Children.Add(polygon1);
                                }

                                double y5 = (this.ActualHeight - TimelineEditorDataType.TimelineBlockArrowHeight) / 2;
                                if (y5 < 0)
                                {
                                    y5 = 0;
                                }

                                double y6 = (this.ActualHeight + TimelineEditorDataType.TimelineBlockArrowHeight) / 2;

                                Polygon polygon2 = new Polygon();

                                Point leftTopP2 = new Point(this.BlockGapLocations[i].ViewStop - TimelineEditorDataType.TimelineBlockArrowBorderWidth, y5);
                                Point middleLeftP2 = new Point((this.BlockGapLocations[i].ViewStop - TimelineEditorDataType.TimelineBlockArrowBorderWidth - TimelineEditorDataType.TimelineBlockArrowWidth), this.ActualHeight / 2);
                                Point bottomLeftP2 = new Point(this.BlockGapLocations[i].ViewStop - TimelineEditorDataType.TimelineBlockArrowBorderWidth, y6);

                                polygon2.Points.Add(leftTopP2);
                                polygon2.Points.Add(middleLeftP2);
                                polygon2.Points.Add(bottomLeftP2);
                                polygon2.Fill = TimelineEditorDataType.TimeLineBlockArrowBrush;

                                if (c != null)
                                {
                                    c.Children.Add(polygon2);
                                }

                                // The two labels share the space. compareLen1 covers both arrows
                                // and margins, half of it is reserved on each side, and each label
                                // gets half of what remains minus 2. Example: width 200 and
                                // compareLen1 40 give textLen 78. The stop label starts at
                                // left+20, the start label at left+100, and a separator is drawn
                                // at the midpoint, left+100.
                                double compareLen1 = 2 * (TimelineEditorDataType.TimelineBlockArrowBorderWidth + TimelineEditorDataType.TimelineBlockArrowWidth + TimelineEditorDataType.TimelineBlockTextBorderWithArrow);

                                double textLen = (widthCv - compareLen1) / 2 - 2;
                                if (textLen > 5)
                                {
                                    TextBlock lefttext1 = new TextBlock();
                                    lefttext1.HorizontalAlignment = HorizontalAlignment.Right;
                                    string info1 = this.BlockGapLocations[i].StartCondition;
                                    lefttext1.Text = info1;
                                    lefttext1.Foreground = textBrush;

                                    Viewbox whitebox1 = new Viewbox();
                                    whitebox1.Width = textLen;
                                    whitebox1.Height = TimelineEditorDataType.TimelinePhaseHeight - 4;
                                    whitebox1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                                    whitebox1.Child = lefttext1;
                                    Canvas.SetTop(whitebox1, (this.ActualHeight - whitebox1.Height) / 2);
                                    // The start condition takes the right half, next to the block
                                    // it starts, just past the 2 px spacing after the stop label.
                                    Canvas.SetLeft(whitebox1, leftPosition + compareLen1 / 2 + textLen + 2);

                                    TextBlock rightText1 = new TextBlock();

                                    rightText1.HorizontalAlignment = HorizontalAlignment.Left;

                                    string info3 = this.BlockGapLocations[i].StopCondition;
                                    rightText1.Text = info3;
                                    rightText1.Foreground = textBrush;

                                    Viewbox blackbox1 = new Viewbox();
                                    blackbox1.Width = textLen;
                                    blackbox1.Height = TimelineEditorDataType.TimelinePhaseHeight - 4;
                                    blackbox1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                    blackbox1.Child = rightText1;
                                    Canvas.SetTop(blackbox1, (this.ActualHeight - blackbox1.Height) / 2);
                                    // The stop condition takes the left half, next to the block it
                                    // ends.
                                    Canvas.SetLeft(blackbox1, leftPosition + compareLen1 / 2);

                                    // A short vertical separator at the gap's midpoint, as tall as
                                    // the label boxes, divides the two texts.
                                    Line line1 = new Line
                                    {
                                        Stroke = textBrush,
                                        X1 = (leftPosition + rightPosition) / 2,
                                        X2 = (leftPosition + rightPosition) / 2,
                                        Y1 = (this.ActualHeight - blackbox1.Height) / 2,
                                        Y2 = (this.ActualHeight + blackbox1.Height) / 2
                                    };

                                    if (c != null)
                                    {
                                        c.Children.Add(whitebox1);

                                        c.Children.Add(blackbox1);

                                        c.Children.Add(line1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Removes the time line item control described by remover.</summary>
        /// <param name="remover">The remover.</param>
        /// <returns>True if it succeeds, false if it fails.</returns>
        public bool RemoveTimeLineItemControl(TimeLinePhaseControl remover)
        {
            // Removes a phase control and its data from this track, keeps the following phase
            // where it was, unhooks all handlers and redraws. The return value is true only when
            // the data was found in Items.
            var removed = false;
            var phaseData = remover.DataContext as TimeLinePhaseDataType;
            if (phaseData != null)
            {
                int phaseDataBlockIndex = phaseData.TimelineBlockIndex;
                // The index and width are captured before removal, because afterwards the index
                // points at the following phase and the control's width is no longer needed.
                int index = Items.IndexOf(phaseData);
                double phaseWidth = remover.Width;

                // The data and the child are removed separately. ChildrenRemove also removes the
                // matching flag button.
                Items.Remove(phaseData);
                this.ChildrenRemove(remover);
                if (index >= 0)
                {
                    removed = true;
                }

                // After removal the following phase has moved into index. If it lies in the same
                // block, its delay grows by the removed width so its start does not shift left.
                // Example: removing a phase of width 40 with a following delay of 10 leaves a
                // delay of 50. The removed phase's own delay is not added.
                if (Items.Count > index && index >= 0)
                {
                    if (Items[index].TimelineBlockIndex == phaseDataBlockIndex)
                    {
                        Items[index].DistanceDelayOfPreviousPhase += phaseWidth;//change the following phase on the same timeline control
                    }
                }

                // Unhooking the data is needed because the cloned data may live on in another
                // track, and stale notifications would otherwise reach this control.
                phaseData.PropertyChanged -= this.DataPropertyChanged;
            }

            // Stop Dragging
            remover.PreviewMouseRightButtonDown -= this.ItemPreviewEditButtonDown;
            // These detach the handlers that CreateTimeLineItemControl and
            // InsertTimeLineItemControlAt attached, so a control dragged to another track no
            // longer drives this one.
            remover.MouseMove -= this.ItemMouseMove;
            remover.PreviewMouseRightButtonUp -= this.ItemPreviewEditButtonUp;
            remover.PreviewMouseLeftButtonUp -= this.ItemPreviewDragButtonUp;
            remover.PreviewMouseLeftButtonDown -= this.ItemPreviewDragButtonDown;
            // Stop Aligning
            remover.PropertyChanged -= this.AdderPropertyChanged;
            // The main track rebuilds the block layout because removing a main phase can shorten
            // its block. Afterwards every remaining phase is re-placed and layout is forced to run
            // immediately.
            if (this.MainTimeLineControl)
            {
                this.SetBlockLocations();
            }

            this.ReDrawChildren();
            this.UpdateLayout();
            return removed;
        }

        /// <summary>Stretch the inserted phase to the expected duration.</summary>
        /// <param name="currentPhaseCtrl">The current phase ctrl.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        internal void HandleItemManipulation(TimeLinePhaseControl currentPhaseCtrl, TimeLineItemChangedEventArgs e)
        {
            // The mode is forced to Free. Linked and Free share the same case body below in any
            // case.
            e.Mode = TimeLineManipulationMode.Free;
            var move = false;
            var bounds = e.DeltaX;
            // A zero delta does nothing, which also avoids resetting the snap indicators on mouse
            // moves without horizontal motion.
            if (bounds == 0)
            {
                return;
            }

            TimeLinePhaseControl aheadItem = null;
            TimeLinePhaseControl backItem = null;

            int index = -1;
            int index2 = -1;

            // The ahead item is the first control starting strictly after this one. The back item
            // is the one listed just before the control whose start equals this start exactly.
            // Both may lie in another block, which the code below checks by block index.
            aheadItem = this.GetTimeLineItemControlStartingAfter(currentPhaseCtrl.StartExperimentBlockOffset, out index);

            backItem = this.GetTimeLineItemControlStartingBefore(currentPhaseCtrl.StartExperimentBlockOffset, out index2);

            if (aheadItem != null)
            {
                // Drawing of the moving phase and of the one after it is suspended during the
                // step. ReDrawChildren switches it back on.
                aheadItem.ReadyToDraw = false;
            }

            if (currentPhaseCtrl != null)
            {
                currentPhaseCtrl.ReadyToDraw = false;
            }

            double move1 = e.DeltaX;

            double currentStartExperimentOffset = 0;
            double currentDuration = 0;
            double currentStopExperimentOffset = 0;
            // The start, duration and stop before the move are used to measure the gaps below.
            currentPhaseCtrl.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);

            TimeLinePhaseDataType currentPhaseData = (TimeLinePhaseDataType)currentPhaseCtrl.DataContext;
            int phaseDataBlockIndex = currentPhaseData.TimelineBlockIndex;

            bool stretchStartAsPossible = false;

            switch (e.Action)
            {
                case TimeLineAction.StretchStart:
                    switch (e.Mode)
                    {
                        case TimeLineManipulationMode.Linked:
                        case TimeLineManipulationMode.Free:

                            // A start edge may be stretched only when the phase starts after a
                            // delay, because the result is stored as that delay. Any other start
                            // mode shows a message and aborts the whole step.
                            stretchStartAsPossible = false;
                            if (currentPhaseData.StartMode is TimeLineEditorPhaseModeAfterDelay)
                            {
                                stretchStartAsPossible = true;
                            }

                            if (!stretchStartAsPossible)
                            {
                                System.Windows.MessageBox.Show("can not move this phase, please check the start mode");
                                return;
                            }

                            double gap = double.MaxValue;
                            // A rightward move, which shrinks the phase from the left, needs no
                            // gap check here. A leftward move must have room before the previous
                            // edge.
                            move = bounds > 0;
                            if (bounds < 0)
                            {
                                if (backItem != null)
                                {
                                    TimeLinePhaseDataType backPhaseData = (TimeLinePhaseDataType)backItem.DataContext;
                                    int backPhaseDataBlockIndex = backPhaseData.TimelineBlockIndex;
                                    if (phaseDataBlockIndex == backPhaseDataBlockIndex)
                                    {
                                        double backStartExperimentOffset = 0;
                                        double backDuration = 0;
                                        double backStopExperimentOffset = 0;
                                        backItem.GetPlacementInfo(out backStartExperimentOffset, out backDuration, out backStopExperimentOffset);
                                        // The room to the left is the distance to the previous
                                        // same-block phase's stop.
                                        gap = currentStartExperimentOffset - backStopExperimentOffset;
                                    }
                                    else
                                    {
                                        // When the previous phase belongs to another block, the
                                        // room is measured to this phase's block start instead.
                                        double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                                        gap = currentStartExperimentOffset - blockStartExperimentOffset;
                                    }
                                }
                                else
                                {
                                    double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                                    gap = currentStartExperimentOffset - blockStartExperimentOffset;
                                }

                                // A negative gap means the start already overlaps the previous
                                // edge. The step is then replaced by the overlap, pushing the
                                // start right by exactly that amount. Example: previous stop 100
                                // and start 95 give gap -5 and a move of +5. A positive gap keeps
                                // the full delta, and the move happens only while the gap exceeds
                                // bumpThreshold.
                                if (gap < 0)
                                {
                                    gap = -gap;
                                    move1 = gap;
                                }

                                move = gap > this.bumpThreshold;
                            }

                            // The phase control has the last veto. 0 selects the start side, just
                            // as 1 selects the stop side in the StretchEnd branch.
                            move &= currentPhaseCtrl.CanDelta(0, move1);

                            if (move)
                            {
                                // After the start moves, the snap search runs on the new start,
                                // and the placement is read again so the delay is derived from the
                                // actual new start.
                                currentPhaseCtrl.MoveStartTime(move1);
                                this.FindPhasePotentialDestination(currentPhaseCtrl, true);

                                currentPhaseCtrl.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);

                                // The new delay is the distance from the previous same-block
                                // phase's stop, or from the block start. Example: a start of 130
                                // after a previous stop of 100 stores 30.
                                double distanceDelayM = 0;
                                if (backItem != null)
                                {
                                    TimeLinePhaseDataType backPhaseData = (TimeLinePhaseDataType)backItem.DataContext;
                                    int backPhaseDataBlockIndex = backPhaseData.TimelineBlockIndex;
                                    if (phaseDataBlockIndex == backPhaseDataBlockIndex)
                                    {
                                        double backStartExperimentOffset = 0;
                                        double backDuration = 0;
                                        double backStopExperimentOffset = 0;
                                        backItem.GetPlacementInfo(out backStartExperimentOffset, out backDuration, out backStopExperimentOffset);

                                        distanceDelayM = currentStartExperimentOffset - backStopExperimentOffset;
                                    }
                                    else
                                    {
                                        double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                                        distanceDelayM = currentStartExperimentOffset - blockStartExperimentOffset;
                                    }
                                }
                                else
                                {
                                    double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                                    distanceDelayM = currentStartExperimentOffset - blockStartExperimentOffset;
                                }

                                SetDistanceDelay(currentPhaseCtrl, distanceDelayM);
                            }

                            // The block layout is refreshed even when the move was refused, so a
                            // refused step still raises BlockLocationsProperty.
                            this.SetBlockLocations();
                            break;
                    }

                    break;

                case TimeLineAction.StretchEnd:
                    switch (e.Mode)
                    {
                        case TimeLineManipulationMode.Linked:
                        case TimeLineManipulationMode.Free:
                            // A stop edge may move by default. The checks below can refuse the
                            // move or shorten the step.
                            move = true;

                            if (bounds > 0)
                            {
                                // On the main track only the next phase limits growth, whatever
                                // block it belongs to, and the block stop is not checked.
                                if (this.MainTimeLineControl)
                                {
                                    if (aheadItem != null)
                                    {
                                        double aheadStartExperimentOffset = 0;
                                        double aheadDuration = 0;
                                        double aheadStopExperimentOffset = 0;
                                        aheadItem.GetPlacementInfo(out aheadStartExperimentOffset, out aheadDuration, out aheadStopExperimentOffset);
                                        // The step is capped at the remaining gap. Example: a gap
                                        // of 8 and a step of 15 move by 8. The move is refused
                                        // once the gap is no longer above bumpThreshold.
                                        double gapM = aheadStartExperimentOffset - currentStopExperimentOffset;
                                        move = gapM > this.bumpThreshold;
                                        if (gapM < move1)
                                        {
                                            move1 = gapM;
                                        }
                                    }
                                }
                                else
                                {
                                    // On other tracks the limit is the next phase when it lies in
                                    // the same block, and otherwise the block stop.
                                    if (aheadItem != null)
                                    {
                                        TimeLinePhaseDataType aheadPhaseData = (TimeLinePhaseDataType)aheadItem.DataContext;
                                        int aheadPhaseDataBlockIndex = aheadPhaseData.TimelineBlockIndex;
                                        if (phaseDataBlockIndex == aheadPhaseDataBlockIndex)
                                        {
                                            double aheadStartExperimentOffset = 0;
                                            double aheadDuration = 0;
                                            double aheadStopExperimentOffset = 0;
                                            aheadItem.GetPlacementInfo(out aheadStartExperimentOffset, out aheadDuration, out aheadStopExperimentOffset);

                                            double gapM = aheadStartExperimentOffset - currentStopExperimentOffset;
                                            move = gapM > this.bumpThreshold;
                                            if (gapM < move1)
                                            {
                                                move1 = gapM;
                                            }
                                        }
                                        else
                                        {
                                            double blockStopExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
                                            double gapM = blockStopExperimentOffset - currentStopExperimentOffset;
                                            move = gapM > this.bumpThreshold;
                                            if (gapM < move1)
                                            {
                                                move1 = gapM;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        double blockStopExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
                                        double gapM = blockStopExperimentOffset - currentStopExperimentOffset;
                                        move = gapM > this.bumpThreshold;
                                        if (gapM < move1)
                                        {
                                            move1 = gapM;
                                        }
                                    }
                                }
                            }

                            // When shrinking, stopGap stays at double.MaxValue unless the check
                            // below finds a limit, so the step is normally applied unchanged.
                            double stopGap = double.MaxValue;
                            if (bounds < 0)
                            {
                                if (this.MainTimeLineControl)
                                {
                                    // A main-track phase that closes its block may not end before
                                    // the latest stop of any other track's phase in that block,
                                    // because that stop would then fall outside the block.
                                    if (currentPhaseData.IsStopTimelineBlockPhase)
                                    {
                                        double noincludeblockStopExperimentOffset = 0;
                                        int timeLineControlsDataCount = TimelineEditorData.TimelineControlsData.Count;
                                        for (int i = 0; i < timeLineControlsDataCount; i++)
                                        {
                                            if (this.TimeLineIndex != i)
                                            {
                                                TimelineControlDataType cdata = TimelineEditorData.TimelineControlsData[i];
                                                foreach (TimeLinePhaseDataType pdata in cdata.TimelinePhaseData)
                                                {
                                                    if (pdata.StopExperimentBlockOffset > noincludeblockStopExperimentOffset &&
                                                        pdata.TimelineBlockIndex == phaseDataBlockIndex)
                                                    {
                                                        noincludeblockStopExperimentOffset = pdata.StopExperimentBlockOffset;
                                                    }
                                                }
                                            }
                                        }

                                        // A result of 0 means no other phase was found in the
                                        // block, so no limit applies.
                                        if (noincludeblockStopExperimentOffset > 0)
                                        {
                                            stopGap = currentStopExperimentOffset - noincludeblockStopExperimentOffset;
                                        }
                                    }
                                }
                            }

                            // A stopGap of 0 or less means the stop is at or before that latest
                            // stop. The step becomes a forward move by the difference. Example:
                            // stop 200 against a latest stop of 210 gives stopGap -10 and a move
                            // of +10, returning the end to 210.
                            if (stopGap <= 0)
                            {
                                move1 = -stopGap;
                            }

                            // The final veto is on the stop side, selected by 1, with the possibly
                            // adjusted step.
                            move &= currentPhaseCtrl.CanDelta(1, move1);

                            if (move)
                            {
                                currentPhaseCtrl.MoveEndTime(move1);

                                this.FindPhasePotentialDestination(currentPhaseCtrl, false);

                                currentPhaseCtrl.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);

                                // The next same-block phase keeps its absolute position by taking
                                // the new distance from this phase's stop as its delay.
                                if (aheadItem != null)
                                {
                                    TimeLinePhaseDataType aheadPhaseData = (TimeLinePhaseDataType)aheadItem.DataContext;
                                    int aheadPhaseDataBlockIndex = aheadPhaseData.TimelineBlockIndex;
                                    if (phaseDataBlockIndex == aheadPhaseDataBlockIndex)
                                    {
                                        double aheadStartExperimentOffset = 0;
                                        double aheadDuration = 0;
                                        double aheadStopExperimentOffset = 0;
                                        aheadItem.GetPlacementInfo(out aheadStartExperimentOffset, out aheadDuration, out aheadStopExperimentOffset);
                                        double distanceDelayM = aheadStartExperimentOffset - currentStopExperimentOffset;
                                        SetDistanceDelay(aheadItem, distanceDelayM);
                                    }
                                }

                                // The current phase's own delay is written back unchanged, since
                                // moving the stop does not move its start.
                                SetDistanceDelay(currentPhaseCtrl, currentPhaseData.DistanceDelayOfPreviousPhase);

                                // When this phase closes its block, every phase in a later block
                                // shifts by the same step, so the blocks behind keep their
                                // spacing. The loop visits child i+1, which skips the grid canvas.
                                if (currentPhaseData.IsStopTimelineBlockPhase)
                                {
                                    var count = this.Children.Count - 1;
                                    for (int i = 0; i < count; ++i)
                                    {
                                        var item = this.Children[i + 1] as TimeLinePhaseControl;
                                        if (item != null)
                                        {
                                            TimeLinePhaseDataType nextPhaseData = item.DataContext as TimeLinePhaseDataType;
                                            if (nextPhaseData.TimelineBlockIndex > phaseDataBlockIndex)
                                            {
                                                item.MoveMe(move1);
                                            }
                                        }
                                    }
                                }
                            }

                            this.SetBlockLocations();
                            break;
                    }

                    break;
            }
        }

        /// <summary>Gets the width of my.</summary>
        /// <returns>My width.</returns>
        internal double GetMyWidth()
        {
            // The track's extent is the stop of its last phase control, never less than MinWidth.
            if (this.Items == null)
            {
                return this.MinWidth;
            }

            // An empty Items gives index -1, which GetTimeLineItemControlAt maps to null, so an
            // empty track reports MinWidth.
            TimeLinePhaseControl lastphasectrl = this.GetTimeLineItemControlAt(this.Items.Count - 1);
            if (lastphasectrl == null)
            {
                return this.MinWidth;
            }

            double startExperimentOffset = 0;
            double currentDuration = 0;
            double stopExperimentOffset = 0;
            lastphasectrl.GetPlacementInfo(out startExperimentOffset, out currentDuration, out stopExperimentOffset);
            // Example: MinWidth 50 and a last phase stopping at 30 give 50. A stop at 800 gives
            // 800.
            return Math.Max(this.MinWidth, stopExperimentOffset);
        }

        /// <summary>Scroll to item.</summary>
        /// <param name="target">Target for the.</param>
        private void ScrollToItem(TimeLinePhaseDataType target)
        {
            // Zooms so that the target phase gets a readable width, then scrolls it into view.
            // desiredScreenWidth 0 means "keep the zoom".
            double desiredScreenWidth = 0;

            double maxWidth = 450.0;
            double minWidth = 1;
            if (this.scrollViewer != null)
            {
                // Children are searched from 1 to skip the grid canvas. The target is matched by
                // reference against each control's DataContext.
                for (int i = 1; i < this.Children.Count; ++i)
                {
                    var item = this.Children[i] as TimeLinePhaseControl;
                    if (item != null && item.DataContext == target)
                    {
                        double width = item.Width;
                        // Phases under 5 px are zoomed to about 50 px, and phases wider than the
                        // viewport to a third of it. All others keep the current zoom and are only
                        // brought into view.
                        if (width < 5)
                        {
                            desiredScreenWidth = 50;
                        }
                        else if (width > this.scrollViewer.ViewportWidth)
                        {
                            desiredScreenWidth = this.scrollViewer.ViewportWidth / 3;
                        }

                        if (desiredScreenWidth != 0)
                        {
                            // The zoom scales linearly with the ratio of desired to current width.
                            // Example: UnitSize 20 and a 4 px phase give 20 * 50 / 4 = 250, which
                            // lies inside the limits of 1 and 450.
                            double newUnitSize = (UnitSize * desiredScreenWidth) / width;
                            if (newUnitSize > maxWidth)
                            {
                                newUnitSize = maxWidth;
                            }
                            else if (newUnitSize < minWidth)
                            {
                                newUnitSize = minWidth;
                            }

                            // Setting UnitSize runs OnUnitSizeChanged, which re-places every
                            // phase. The sibling sync then spreads the new track width to the
                            // other tracks.
                            UnitSize = newUnitSize;

                            SynchronizeSiblings();
                        }

                        item.BringIntoView();
                        break;
                    }
                }
            }
        }

        /// <summary>Raises the property changed event.</summary>
        /// <param name="info">Information describing the.</param>
        private void OnPropertyChanged(string info)
        {
            // The handler is copied to a local so that a subscriber removed between the check and
            // the call cannot turn it into null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>Gets the parent scroll viewer.</summary>
        /// <returns>The parent scroll viewer.</returns>
        private ScrollViewer GetParentScrollViewer()
        {
            // Walks up the visual tree to the nearest ScrollViewer ancestor. It returns null when
            // the control is not yet in a tree or has no such ancestor.
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null)
            {
                if (parent is ScrollViewer)
                {
                    return parent as ScrollViewer;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>Initializes the items.</summary>
        /// <param name="observableCollection">Collection of observables.</param>
        private void InitializeItems(ObservableCollection<TimeLinePhaseDataType> observableCollection)
        {
            // A null collection is ignored, and the old controls then stay in place. Otherwise
            // every child is removed, the grid canvas is re-added first to keep it at index 0, and
            // then one control is added per data item in order, so Items[i] matches Children[i+1].
            if (observableCollection == null)
                return;

            ChildrenClear();
            ChildrenAdd(this.gridCanvas);
            foreach (var phaseData in observableCollection)
            {
                var item = this.CreateTimeLineItemControl(phaseData);
                // CreateTimeLineItemControl has already attached AdderPropertyChanged and the
                // mouse handlers, and this attaches AdderPropertyChanged a second time.
                item.PropertyChanged += this.AdderPropertyChanged;
                item.TimeLineControl = this;
                ChildrenAdd(item);
            }

            // Detaching before attaching keeps the handler on the collection at most once when
            // Items is set again. Items already returns the new collection at this point, because
            // the property value is updated before the change callback runs.
            Items.CollectionChanged -= this.ItemsCollectionChanged;
            Items.CollectionChanged += this.ItemsCollectionChanged;

            // Building the controls can change the main track's phases, so the block layout is
            // refreshed afterwards.
            this.SetBlockLocations();
        }

        /// <summary>Sets time line phase control maximum minimum duration.</summary>
        /// <param name="ctrl">The control.</param>
        private void SetTimelinePhaseCtrlMaxMinDuration(TimeLinePhaseControl ctrl)
        {
            // Sets the allowed duration range of a phase. The main track uses the global maximum
            // and a minimum supplied by the editor data. On other tracks the maximum is the free
            // room between the previous edge and the next edge inside the block, less the phase's
            // own delay.
            double maxWidth = TimelineEditorDataType.PhaseMaxWidth;
            TimeLinePhaseControl backItem = null;
            TimeLinePhaseControl aheadItem = null;

            int index1 = -1;
            backItem = this.GetTimeLineItemControlStartingBefore(ctrl.StartExperimentBlockOffset, out index1);
            TimeLinePhaseDataType phaseData = (TimeLinePhaseDataType)ctrl.DataContext;

            // Main-track phases are bounded only by the global maximum and by the editor's
            // minimum, so the neighbour search below is skipped.
            if (this.MainTimeLineControl)
            {
                phaseData.SetMaxDuration(maxWidth);
                var d1 = ctrl.DataContext as TimeLinePhaseDataType;
                var minphasewidth = this.TimelineEditorData.GetMinWidthOfMainPhase(d1);
                phaseData.SetMinDuration(minphasewidth);
                return;
            }

            double backPhaseOrBlockEndOffset = 0;
            double aheadPhaseOrBlockStartOffset = 0;

            int phaseDataBlockIndex = phaseData.TimelineBlockIndex;

            if (backItem != null)
            {
                TimeLinePhaseDataType backPhaseData = (TimeLinePhaseDataType)backItem.DataContext;
                int backPhaseDataBlockIndex = backPhaseData.TimelineBlockIndex;

                // The left edge of the room is the previous phase's stop when it lies in the same
                // block, and otherwise this block's start.
                if (phaseDataBlockIndex == backPhaseDataBlockIndex)
                {
                    backPhaseOrBlockEndOffset = backPhaseData.StopExperimentBlockOffset;
                }
                else
                {
                    backPhaseOrBlockEndOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                }
            }
            else
            {
                backPhaseOrBlockEndOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
            }

            int index2 = -1;
            aheadItem = this.GetTimeLineItemControlStartingAfter(ctrl.StartExperimentBlockOffset, out index2);
            if (aheadItem != null)
            {
                TimeLinePhaseDataType aheadPhaseData = (TimeLinePhaseDataType)aheadItem.DataContext;
                int aheadPhaseDataBlockIndex = aheadPhaseData.TimelineBlockIndex;
                // The right edge is the next phase's start when it lies in the same block, and
                // otherwise this block's stop.
                if (phaseDataBlockIndex == aheadPhaseDataBlockIndex)
                {
                    aheadPhaseOrBlockStartOffset = aheadPhaseData.StartExperimentBlockOffset;
                }
                else
                {
                    aheadPhaseOrBlockStartOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
                }
            }
            else
            {
                aheadPhaseOrBlockStartOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
            }

            double phaseDelayByMode = phaseData.GetPhaseDelayByStartOrStopMode();

            // Example: a previous stop of 100, a next start of 300 and a delay of 20 allow at most
            // 180.
            maxWidth = aheadPhaseOrBlockStartOffset - backPhaseOrBlockEndOffset - phaseDelayByMode;

            phaseData.SetMaxDuration(maxWidth);
        }

        /// <summary>Sets time line phase control maximum minimum delay.</summary>
        /// <param name="ctrl">The control.</param>
        private void SetTimelinePhaseCtrlMaxMinDelay(TimeLinePhaseControl ctrl)
        {
            // Sets the allowed start and stop delay ranges of a phase. The start delay may range
            // from 0 up to the room minus the phase width. The stop delay may range from the phase
            // width up to the whole room. The main track uses the global maximum in place of the
            // room.
            double maxWidth = TimelineEditorDataType.PhaseMaxWidth;
            TimeLinePhaseControl backItem = null;
            TimeLinePhaseControl aheadItem = null;

            int index1 = -1;
            backItem = this.GetTimeLineItemControlStartingBefore(ctrl.StartExperimentBlockOffset, out index1);
            TimeLinePhaseDataType phaseData = (TimeLinePhaseDataType)ctrl.DataContext;

            // The minimums are set before the main-track shortcut, so they apply on every track.
            phaseData.SetMinStartDelay(0);
            phaseData.SetMinStopDelay(phaseData.Width);

            if (this.MainTimeLineControl)
            {
                phaseData.SetMaxStartDelay(maxWidth - phaseData.Width);
                phaseData.SetMaxStopDelay(maxWidth);
                return;
            }

            double backPhaseOrBlockEndOffset = 0;
            double aheadPhaseOrBlockStartOffset = 0;

            int phaseDataBlockIndex = phaseData.TimelineBlockIndex;

            if (backItem != null)
            {
                TimeLinePhaseDataType backPhaseData = (TimeLinePhaseDataType)backItem.DataContext;
                int backPhaseDataBlockIndex = backPhaseData.TimelineBlockIndex;
                if (phaseDataBlockIndex == backPhaseDataBlockIndex)
                {
                    backPhaseOrBlockEndOffset = backPhaseData.StopExperimentBlockOffset;
                }
                else
                {
                    backPhaseOrBlockEndOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                }
            }
            else
            {
                backPhaseOrBlockEndOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
            }

            int index2 = -1;
            aheadItem = this.GetTimeLineItemControlStartingAfter(ctrl.StartExperimentBlockOffset, out index2);

            if (aheadItem != null)
            {
                TimeLinePhaseDataType aheadPhaseData = (TimeLinePhaseDataType)aheadItem.DataContext;
                int aheadPhaseDataBlockIndex = aheadPhaseData.TimelineBlockIndex;
                if (phaseDataBlockIndex == aheadPhaseDataBlockIndex)
                {
                    aheadPhaseOrBlockStartOffset = aheadPhaseData.StartExperimentBlockOffset;
                }
                else
                {
                    aheadPhaseOrBlockStartOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
                }
            }
            else
            {
                aheadPhaseOrBlockStartOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
            }

            double phaseDelayByMode = phaseData.GetPhaseDelayByStartOrStopMode();

            maxWidth = aheadPhaseOrBlockStartOffset - backPhaseOrBlockEndOffset - phaseDelayByMode;

            // Example: room from 100 to 300 with a phase of width 50 allows a start delay up to
            // 150 and a stop delay up to 200.
            phaseData.SetMaxStartDelay(aheadPhaseOrBlockStartOffset - backPhaseOrBlockEndOffset - phaseData.Width);
            phaseData.SetMaxStopDelay(aheadPhaseOrBlockStartOffset - backPhaseOrBlockEndOffset);
        }

        /// <summary>Set the start of the phase late as possible as.</summary>
        /// <param name="ctrl">The ctrl.</param>
        private void SetStartAsEarlyAsPossible(TimeLinePhaseControl ctrl)
        {
            // Moves the start back to the previous same-block phase's stop, or to the block start,
            // and zeroes the delay. willMove is zero or negative. Example: a start of 150 after a
            // previous stop of 100 gives -50.
            TimeLinePhaseControl backItem = null;
            double willMove;

            int index1 = -1;
            double startOffset = 0;
            double duration = 0;
            double stopOffset = 0;
            ctrl.GetPlacementInfo(out startOffset, out duration, out stopOffset);
            backItem = this.GetTimeLineItemControlStartingBefore(ctrl.StartExperimentBlockOffset, out index1);
            TimeLinePhaseDataType phaseData = (TimeLinePhaseDataType)ctrl.DataContext;
            int phaseDataBlockIndex = phaseData.TimelineBlockIndex;
            if (backItem != null)
            {
                TimeLinePhaseDataType backPhaseData = (TimeLinePhaseDataType)backItem.DataContext;
                int backPhaseDataBlockIndex = backPhaseData.TimelineBlockIndex;
                if (phaseDataBlockIndex == backPhaseDataBlockIndex)
                {
                    double backStartExperimentOffset = 0;
                    double backDuration = 0;
                    double backStopExperimentOffset = 0;
                    backItem.GetPlacementInfo(out backStartExperimentOffset, out backDuration, out backStopExperimentOffset);

                    willMove = backStopExperimentOffset - startOffset;
                }
                else
                {
                    double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                    willMove = blockStartExperimentOffset - startOffset;
                }
            }
            else
            {
                double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                willMove = blockStartExperimentOffset - startOffset;
            }

            // The delay is cleared before the start moves, because the start now sits directly on
            // the previous edge.
            phaseData.DistanceDelayOfPreviousPhase = 0;

            ctrl.MoveStartTime(willMove);
        }

        /// <summary>Sets the aslate as possible.</summary>
        /// <param name="ctrl">The ctrl.</param>
        private void SetStopAslateAsPossible(TimeLinePhaseControl ctrl)
        {
            // Moves the stop forward to the next same-block phase's start, or to the block stop.
            // Example: a stop of 200 with a next start of 260 moves by +60.
            TimeLinePhaseControl aheadItem = null;
            double willMove = double.MaxValue;

            double currentStartExperimentOffset = 0;
            double currentDuration = 0;
            double currentStopExperimentOffset = 0;
            ctrl.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);

            int index2 = -1;
            aheadItem = this.GetTimeLineItemControlStartingAfter(ctrl.StartExperimentBlockOffset, out index2);

            TimeLinePhaseDataType phaseData = (TimeLinePhaseDataType)ctrl.DataContext;
            int phaseDataBlockIndex = phaseData.TimelineBlockIndex;
            if (aheadItem != null)
            {
                TimeLinePhaseDataType aheadPhaseData = (TimeLinePhaseDataType)aheadItem.DataContext;
                int aheadPhaseDataBlockIndex = aheadPhaseData.TimelineBlockIndex;
                if (phaseDataBlockIndex == aheadPhaseDataBlockIndex)
                {
                    double aheadStartExperimentOffset = 0;
                    double aheadDuration = 0;
                    double aheadStopExperimentOffset = 0;
                    aheadItem.GetPlacementInfo(out aheadStartExperimentOffset, out aheadDuration, out aheadStopExperimentOffset);
                    willMove = aheadStartExperimentOffset - currentStopExperimentOffset;
                    // The next phase now follows directly, so its delay is cleared.
                    aheadPhaseData.DistanceDelayOfPreviousPhase = 0;
                }
                else
                {
                    double blockStopExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
                    willMove = blockStopExperimentOffset - currentStopExperimentOffset;
                }
            }
            else
            {
                double blockStopExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StopExperimentBlockOffset;
                willMove = blockStopExperimentOffset - currentStopExperimentOffset;
            }

            ctrl.MoveEndTime(willMove);
        }

        /// <summary>CHanges from the itemss of items.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Notify collection changed event information.</param>
        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every action is accepted without doing anything. Phase controls are created and
            // removed only through InitializeItems, InsertTimeLineItemControlAt and
            // RemoveTimeLineItemControl, so edits to Items made any other way leave the children
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }

        /// <summary>Creates the time line item control.</summary>
        /// <param name="data">The data.</param>
        /// <returns>The new time line item control.</returns>
        private TimeLinePhaseControl CreateTimeLineItemControl(TimeLinePhaseDataType data)
        {
            // The control receives the shared editor data, the phase data as both DataContext and
            // Content (the template binds to Content), the current zoom and the track's start
            // offset.
            var item = new TimeLinePhaseControl
            {
                TimelineEditorData = this.timelineEditorData,
                Height = TimelineEditorDataType.TimelineControlHeight,
                DataContext = data,
                Content = data,
                UnitSize = UnitSize,
                TimeLineControl = this,
                TimeLineControlStartOffset = this.TimeLineControlStartExperimentBlockOffset
            };
            // With no ItemTemplate set, the control keeps whatever ContentTemplate it has by
            // default.
            if (ItemTemplate != null)
            {
                item.ContentTemplate = ItemTemplate;
            }

            // The offsets and width are copied once. Later recalculated edges reach the control
            // through the ChangedByCalculation notifications in DataPropertyChanged.
            item.StartExperimentBlockOffset = data.StartExperimentBlockOffset;
            item.StopExperimentBlockOffset = data.StopExperimentBlockOffset;
            item.Width = data.Width;

            // Every handler attached here is detached again in RemoveTimeLineItemControl.
            // InsertTimeLineItemControlAt detaches and reattaches the mouse handlers so they exist
            // only once.
            item.PropertyChanged += this.AdderPropertyChanged;
            data.PropertyChanged += this.DataPropertyChanged;

            item.PreviewMouseRightButtonDown += this.ItemPreviewEditButtonDown;
            item.MouseMove += this.ItemMouseMove;
            item.PreviewMouseRightButtonUp += this.ItemPreviewEditButtonUp;
            item.PreviewMouseLeftButtonUp += this.ItemPreviewDragButtonUp;
            item.PreviewMouseLeftButtonDown += this.ItemPreviewDragButtonDown;

            return item;
        }

        /// <summary>Gets the time line chain.</summary>
        /// <param name="current">The current.</param>
        /// <param name="afterIndex">Zero-based index of the after.</param>
        /// <param name="chainGap">The chain gap.</param>
        /// <returns>The time line chain.</returns>
        private List<TimeLinePhaseControl> GetTimeLineForwardChain(TimeLinePhaseControl current, int afterIndex, out double chainGap)
        {
            // Collects current plus the following controls that touch it, starting at afterIndex
            // and stopping at the first gap of at least bumpThreshold, which is reported as
            // chainGap. Example with a threshold of 5: current stops at 100, and the next controls
            // span 100-150 and 160-200. The first joins with gap 0, and the second ends the chain
            // with chainGap 10.
            List<TimeLinePhaseControl> l = new List<TimeLinePhaseControl> { current };
            double currentStartExperimentOffset = 0;
            double currentDuration = 0;
            double currentStopExperimentOffset = 0;
            current.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);

            // A negative afterIndex means there is nothing after current, so the chain is current
            // alone with an unlimited gap.
            if (afterIndex < 0)
            {
                chainGap = double.MaxValue;
                return l;
            }

            double right = currentStopExperimentOffset;

            while (afterIndex < Items.Count)
            {
                // The placement values are reset before each control, so a null control leaves no
                // stale values behind.
                currentStopExperimentOffset = currentStartExperimentOffset = currentDuration = 0;
                var ctrl = this.GetTimeLineItemControlAt(afterIndex++);
                if (ctrl != null)
                {
                    ctrl.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);
                    double gap = currentStartExperimentOffset - right;
                    if (gap >= this.bumpThreshold)
                    {
                        chainGap = gap;
                        return l;
                    }

                    l.Add(ctrl);
                    right = currentStopExperimentOffset;
                }
            }

            // Running out of items without meeting a gap reports double.MaxValue, meaning the
            // chain can move freely to the right.
            chainGap = double.MaxValue;
            return l;
        }

        /// <summary>Child elements clear.</summary>
        private void ChildrenClear()
        {
            // Removes every child, including the grid canvas, and every flag button, both from the
            // list and from grid layer 3. Callers must re-add the grid canvas first to restore
            // index 0.
            this.Children.Clear();
            this.phaseFlagButtons.Clear();

            Canvas phaseFlagButtonsContainer = this.gridCanvas.Children[3] as Canvas;
            if (phaseFlagButtonsContainer != null)
            {
                phaseFlagButtonsContainer.Children.Clear();
            }
        }

        /// <summary>Child elements add.</summary>
        /// <param name="element">The given element.</param>
        private void ChildrenAdd(UIElement element)
        {
            // The element is appended. Its flag button is appended as well, so button i stays
            // paired with child i+1 only while phase controls follow the grid canvas. The hidden
            // adorner control also passes through here and gets a button.
            this.Children.Add(element);

            if (element is TimeLinePhaseControl)
            {
                TimeLinePhaseControl adderctrl = element as TimeLinePhaseControl;
                double leftPosition = adderctrl.CalculateLeftPosition();

                Button b = CreatePhaseFlagButton(leftPosition);
                // The flag starts collapsed while the phase is narrower than the threshold and
                // visible otherwise.
                if (adderctrl.Width < TimelineEditorDataType.TimeLinePhaseShowFlagThreshold)
                {
                    b.Visibility = Visibility.Collapsed;
                }
                else
                {
                    b.Visibility = Visibility.Visible;
                }

                this.phaseFlagButtons.Add(b);

                // The button must also sit in grid layer 3 to be drawn. The list alone only keeps
                // the index pairing.
                Canvas phaseFlagButtonsContainer = this.gridCanvas.Children[3] as Canvas;
                if (phaseFlagButtonsContainer != null)
                {
                    phaseFlagButtonsContainer.Children.Add(b);
                }

                this.InvalidateVisual();
            }
        }

        /// <summary>Child elements remove.</summary>
        /// <param name="element">The given element.</param>
        private void ChildrenRemove(UIElement element)
        {
            // The button index is the child index minus one, since the grid canvas at 0 has no
            // button. Example: removing child 3 removes button 2. Non-phase elements skip the
            // button bookkeeping.
            if (element is TimeLinePhaseControl && this.Children.Contains(element))
            {
                int index = this.Children.IndexOf(element);
                Canvas phaseFlagButtonsContainer = this.gridCanvas.Children[3] as Canvas;
                if (phaseFlagButtonsContainer != null && phaseFlagButtonsContainer.Children.Count >= index)
                {
                    phaseFlagButtonsContainer.Children.RemoveAt(index - 1);
                }

                if (this.phaseFlagButtons.Count >= index)
                {
                    this.phaseFlagButtons.RemoveAt(index - 1);
                }
            }

            // The child is removed even when it is not a phase control, as happens for the grid
            // canvas.
            this.Children.Remove(element);
        }

        /// <summary>Child elements insert.</summary>
        /// <param name="index">Zero-based index of the.</param>
        /// <param name="element">The given element.</param>
        private void ChildrenInsert(int index, UIElement element)
        {
            // index is a child index, one more than the Items index, so the paired button is
            // inserted at index - 1 in both the list and grid layer 3.
            if (element is TimeLinePhaseControl)
            {
                TimeLinePhaseControl adderctrl = element as TimeLinePhaseControl;
                double leftPosition = adderctrl.CalculateLeftPosition();
                Button b = this.CreatePhaseFlagButton(leftPosition);

                if (adderctrl.Width < TimelineEditorDataType.TimeLinePhaseShowFlagThreshold)
                {
                    b.Visibility = Visibility.Collapsed;
                }
                else
                {
                    b.Visibility = Visibility.Visible;
                }

                // Both inserts are skipped when index - 1 would lie past the end. The child is
                // then still inserted, without a button.
                if (this.phaseFlagButtons.Count >= index - 1)
                {
                    this.phaseFlagButtons.Insert(index - 1, b);
                }

                Canvas phaseFlagButtonsContainer = this.gridCanvas.Children[3] as Canvas;
                if (phaseFlagButtonsContainer != null && phaseFlagButtonsContainer.Children.Count >= index - 1)
                {
                    phaseFlagButtonsContainer.Children.Insert(index - 1, b);
                }
            }

            // The child is inserted after its button, so the pairing holds once both inserts are
            // done.
            this.Children.Insert(index, element);
        }

        /// <summary>Creates phase flag button.</summary>
        /// <param name="leftPosition">The left position.</param>
        /// <returns>The new phase flag button.</returns>
        private Button CreatePhaseFlagButton(double leftPosition)
        {
            // A 10 by 10 button positioned by its left margin at the phase's left position. It
            // starts collapsed, and the caller decides its visibility.
            Button phaseFlagButton = new Button
            {
                Background = new SolidColorBrush(Color.FromRgb(0x8F, 0xFA, 0xAA)),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(leftPosition, 1, 0, 1),
                Height = 10,
                Width = 10,
                Visibility = Visibility.Collapsed
            };
            TimelinePhaseFlagStyle style = new TimelinePhaseFlagStyle();
            // The style is taken from the resources of a new TimelinePhaseFlagStyle for every
            // button.
            phaseFlagButton.Style = style.Resources["PhaseFlagStyle"] as Style;

            // Clicking the flag opens the properties of the paired phase. FlagButtonClick resolves
            // the pairing by index.
            phaseFlagButton.Click += this.FlagButtonClick;

            return phaseFlagButton;
        }

        /// <summary>Flags the button click.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Routed event information.</param>
        private void FlagButtonClick(object sender, RoutedEventArgs e)
        {
            // Button i belongs to child i+1, because the grid canvas at child 0 has no button. A
            // button that is not in the list gives -1 and is ignored.
            Button senderButton = sender as Button;

            int index = this.phaseFlagButtons.IndexOf(senderButton);

            if (index >= 0 && this.Children.Count > index + 1 && this.Children[index + 1] is TimeLinePhaseControl)
            {
                TimeLinePhaseControl ctrl = this.Children[index + 1] as TimeLinePhaseControl;
                if (ctrl != null)
                {
                    ctrl.OpenPropertiesWindow();
                }
            }
        }

        /// <summary>Move small phase flag.</summary>
        /// <param name="phaseCtrl">The phase control.</param>
        /// <param name="buttonVisiable">True to button visiable.</param>
        private void MoveSmallPhaseFlag(TimeLinePhaseControl phaseCtrl, bool buttonVisiable)
        {
            // Moves the flag of a phase to the phase's current left position and sets its
            // visibility. Phases that are not children of this track are ignored.
            if (phaseCtrl == null)
                return;

            double leftPosition = phaseCtrl.CalculateLeftPosition();

            int index = this.Children.IndexOf(phaseCtrl);

            // An index of 0 or -1 means the grid canvas or a control that is not a child, neither
            // of which has a flag.
            if (index > 0)
            {
                if (this.phaseFlagButtons.Count >= index)
                {
                    Button b = this.phaseFlagButtons[index - 1];
                    if (b != null)
                    {
                        b.Margin = new Thickness(leftPosition, 1, 0, 1);

                        if (buttonVisiable)
                        {
                            b.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            b.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                this.InvalidateVisual();
            }
        }

        /// <summary>Gets time line item control starting before.</summary>
        /// <param name="startExperimentOffset">The current position.</param>
        /// <param name="index">[out] Zero-based index of the.</param>
        /// <returns>The time line item control starting before.</returns>
        private TimeLinePhaseControl GetTimeLineItemControlStartingBefore(double startExperimentOffset, out int index)
        {
            // Finds the phase whose start equals the given offset exactly and returns the one
            // listed just before it. The first item, or an offset at which no control starts,
            // gives null and -1. Because the comparison is exact, callers pass a control's own
            // StartExperimentBlockOffset.
            for (var i = 0; i < Items.Count; i++)
            {
                TimeLinePhaseControl window = this.GetTimeLineItemControlAt(i);
                if (window != null && window.StartExperimentBlockOffset == startExperimentOffset && i != 0)
                {
                    index = i - 1;
                    return this.GetTimeLineItemControlAt(i - 1);
                }
            }

            index = -1;
            return null;
        }

        /// <summary>
        /// Gets the first TimeLinePhaseControl whose start experiment block offset is greater than the offset
        /// </summary>
        /// <param name="startExperimentOffset">start experiment offset</param>
        /// <param name="index">phase data index when return the phase within the TimeLine control</param>
        /// <returns>The found phase control, or null if there is none.</returns>
        private TimeLinePhaseControl GetTimeLineItemControlStartingAfter(double startExperimentOffset, out int index)
        {
            // Returns the first control in Items order whose start is strictly greater. When items
            // are in position order this is the next phase, possibly in a later block, which
            // callers then check by block index.
            for (var i = 0; i < Items.Count; i++)
            {
                TimeLinePhaseControl window = this.GetTimeLineItemControlAt(i);
                if (window != null && window.StartExperimentBlockOffset > startExperimentOffset)
                {
                    index = i;
                    return window;
                }
            }

            index = -1;
            return null;
        }

        /// <summary>Gets the time line item control at.</summary>
        /// <param name="index">Zero-based index of the.</param>
        /// <returns>The time line item control at.</returns>
        private TimeLinePhaseControl GetTimeLineItemControlAt(int index)
        {
            // Shifts the index by one to skip the grid canvas. -1, as IndexOf returns for a miss,
            // maps to 0 and gives null. Any index past the last child also gives null.
            index++;
            if (index <= 0 || index >= this.Children.Count)
                return null;

            return this.Children[index] as TimeLinePhaseControl;
        }

        /// <summary>Init grid Canvas.</summary>
        private void InitGridCanvas()
        {
            // Layers are added in a fixed order and addressed by index elsewhere: 0 a Rectangle, 1
            // gap hatching and labels, 2 the bottom line and drop outline, 3 flag buttons, 4 phase
            // position indicators. Only missing layers are added, so calls after the first add
            // nothing.
            if (this.gridCanvas == null)
            {
                this.gridCanvas = new Canvas();
            }

            if (this.gridCanvas.Children.Count < 1)
            {
                this.gridCanvas.Children.Add(new Rectangle());
            }

            if (this.gridCanvas.Children.Count < 2)
            {
                this.gridCanvas.Children.Add(new Canvas());
            }

            if (this.gridCanvas.Children.Count < 3)
            {
                this.gridCanvas.Children.Add(new Canvas());
            }

            if (this.gridCanvas.Children.Count < 4)
            {
                this.gridCanvas.Children.Add(new Canvas());
            }

            if (this.gridCanvas.Children.Count < 5)
            {
                this.gridCanvas.Children.Add(new Canvas());
                // The indicator lines are created only together with layer 4, so exactly one pair
                // exists per grid canvas.
                this.AddPhasePositionIndicator();
            }
        }

        /// <summary>Adds a phase position indicator.</summary>
        private void AddPhasePositionIndicator()
        {
            // Y2 uses the RenderSize height at creation time, which is 0 before layout.
            // ShowPhasePositionIndicators sets the real height whenever it shows the lines.
            if (this.gridCanvas != null && this.gridCanvas.Children.Count >= 5)
            {
                var phasePositionIndicatorContainer = this.gridCanvas.Children[4] as Canvas;

                this.phaseMovingSideIndicator = new Line
                {
                    Stroke = TimelineEditorDataType.TimeLinePhasePositionIndicatorBrush,
                    StrokeThickness = TimelineEditorDataType.TimeLinePhasePositionIndicatorThickness,
                    X1 = 0,
                    X2 = 0,
                    Y1 = 0,
                    Y2 = this.RenderSize.Height,
                };
                this.phaseMovingSideIndicator.Visibility = Visibility.Collapsed;

                this.phaseSideMovePotentialDestinationIndicator = new Line
                {
                    Stroke = TimelineEditorDataType.TimeLinePhasePositionIndicatorBrush,
                    StrokeThickness = TimelineEditorDataType.TimeLinePhasePositionIndicatorThickness,
                    X1 = 0,
                    X2 = 0,
                    Y1 = 0,
                    Y2 = this.RenderSize.Height,
                };
                this.phaseSideMovePotentialDestinationIndicator.Visibility = Visibility.Collapsed;
                if (phasePositionIndicatorContainer != null)
                {
                    phasePositionIndicatorContainer.Children.Add(this.phaseMovingSideIndicator);
                    phasePositionIndicatorContainer.Children.Add(this.phaseSideMovePotentialDestinationIndicator);
                }
            }
        }

        /// <summary>Draw the indicator when drag over the bottom part of the container.</summary>
        private void DrawBottomLineAndDeletePhaseindicator()
        {
            // Used while a drag hovers near the track's bottom edge. It replaces the content of
            // grid layer 2 with a single line along the bottom, which hides any drop outline.
            if (this.gridCanvas == null)
            {
                this.InitGridCanvas();
            }

            if (this.gridCanvas.Children.Count < 3)
            {
                this.InitGridCanvas();
            }

            Canvas c = this.gridCanvas.Children[2] as Canvas;

            if (c != null)
            {
                c.Children.Clear();
            }

            Line horLine = new Line
            {
                Stroke = TimelineEditorDataType.TimelineScaleLayer2Brush,
                StrokeThickness = TimelineEditorDataType.TimelineControlIndicatorThickness,
                X1 = 0,
                X2 = this.RenderSize.Width,
                Y1 = this.RenderSize.Height,
                Y2 = this.RenderSize.Height
            };

            if (c != null)
            {
                c.Children.Add(horLine);
            }

            // Acts as a hover timer. The first call starts it. Once more than 1000 ms have passed,
            // CreateNewTimelineControlUnderMe is raised and the timer restarts, so a steady hover
            // raises it about once per second. DeleteBottomLineAndShowPhaseIndicator stops the
            // timer by clearing checkTime.
            if (checkTime == false)
            {
                checkedTimeStart = DateTime.Now;
                checkTime = true;
            }

            DateTime checkedTimeEnd = DateTime.Now;
            TimeSpan checkedTimeSpan = checkedTimeEnd - checkedTimeStart;

            if (checkedTimeSpan.TotalMilliseconds > 1000)
            {
                checkedTimeStart = DateTime.Now;
                this.OnPropertyChanged("CreateNewTimelineControlUnderMe");
            }

            this.InvalidateVisual();
        }

        /// <summary>Delete the indicator when drag over the bottom part of the container and
        /// draw indicator when drag the phase inside the container.</summary>
        /// <param name="showPhaseIndicator">True to show, false to hide the phase indicator.</param>
        private void DeleteBottomLineAndShowPhaseIndicator(bool showPhaseIndicator)
        {
            // Clears grid layer 2, then optionally draws the outline of the prospective drop slot.
            // Two horizontal lines mark the phase's top and bottom, and two vertical lines mark
            // the slot's start and stop offsets computed by GetPotentialPosition.
            if (this.gridCanvas == null)
            {
                this.InitGridCanvas();
            }

            if (this.gridCanvas.Children.Count < 3)
            {
                this.InitGridCanvas();
            }

            Canvas c = this.gridCanvas.Children[2] as Canvas;

            if (c != null)
            {
                c.Children.Clear();
            }

            if (showPhaseIndicator)
            {
                var phaseIndicatorX11 = new Line
                {
                    Stroke = TimelineEditorDataType.TimelineScaleLayer2Brush,
                    StrokeThickness = TimelineEditorDataType.TimelinePhaseIndicatorThickness,
                    X1 = this.dropPhaseNewStartExperimentBlockOffset,
                    X2 = this.dropPhaseNewStopExperimentBlockOffset,
                    Y1 = TimelineEditorDataType.TimelinePhaseMarginTop,
                    Y2 = TimelineEditorDataType.TimelinePhaseMarginTop,
                };

                var phaseIndicatorX12 = new Line
                {
                    Stroke = TimelineEditorDataType.TimelineScaleLayer2Brush,
                    StrokeThickness = TimelineEditorDataType.TimelinePhaseIndicatorThickness,
                    X1 = this.dropPhaseNewStartExperimentBlockOffset,
                    X2 = this.dropPhaseNewStopExperimentBlockOffset,
                    Y1 = TimelineEditorDataType.TimelinePhaseHeight + TimelineEditorDataType.TimelinePhaseMarginTop,
                    Y2 = TimelineEditorDataType.TimelinePhaseHeight + TimelineEditorDataType.TimelinePhaseMarginTop,
                };

                var phaseIndicatorY21 = new Line
                {
                    Stroke = TimelineEditorDataType.TimelineScaleLayer2Brush,
                    StrokeThickness = TimelineEditorDataType.TimelinePhaseIndicatorThickness,
                    X1 = this.dropPhaseNewStartExperimentBlockOffset,
                    X2 = this.dropPhaseNewStartExperimentBlockOffset,
                    Y1 = TimelineEditorDataType.TimelinePhaseMarginTop,
                    Y2 = TimelineEditorDataType.TimelinePhaseHeight + TimelineEditorDataType.TimelinePhaseMarginTop,
                };

                var phaseIndicatorY22 = new Line
                {
                    Stroke = TimelineEditorDataType.TimelineScaleLayer2Brush,
                    StrokeThickness = TimelineEditorDataType.TimelinePhaseIndicatorThickness,
                    X1 = this.dropPhaseNewStopExperimentBlockOffset,
                    X2 = this.dropPhaseNewStopExperimentBlockOffset,
                    Y1 = TimelineEditorDataType.TimelinePhaseMarginTop,
                    Y2 = TimelineEditorDataType.TimelinePhaseHeight + TimelineEditorDataType.TimelinePhaseMarginTop,
                };

                if (c != null)
                {
                    c.Children.Add(phaseIndicatorX11);
                    c.Children.Add(phaseIndicatorX12);
                    c.Children.Add(phaseIndicatorY21);
                    c.Children.Add(phaseIndicatorY22);
                }
            }

            // Leaving the bottom band stops the hover timer, so re-entering the band waits a full
            // second again.
            this.checkTime = false;
        }

        /// <summary>Calculates the visible range of the block gaps inside the viewport.</summary>
        private void GetBlockGapDrawRange()
        {
            // Maps each gap's offsets onto viewport pixels between viewLeft and viewRight. Gaps
            // with no overlap get ViewStart 0 and ViewStop -1. Example: an offset of 100 and a
            // width of 500 with a gap from 550 to 650 fall in the last case, giving ViewStart 450
            // and ViewStop 500. Positions are truncated to int.
            double viewWidth = this.RenderSize.Width;
            double viewLeft = this.BlockGapViewportOffset;
            double viewRight = viewLeft + viewWidth;

            foreach (TimelineBlockGapLocationX gap in this.BlockGapLocations)
            {
                // A gap that only touches a viewport edge counts as hidden.
                if (gap.OriginStop <= viewLeft || gap.OriginStart >= viewRight)
                {
                    gap.ViewStart = 0;
                    gap.ViewStop = -1;
                    gap.DrawStartNumber = 0;
                }
                else if (gap.OriginStart <= viewLeft && gap.OriginStop > viewLeft && gap.OriginStop <= viewRight)
                {
                    gap.ViewStart = 0;
                    gap.ViewStop = (int)(gap.OriginStop - viewLeft);
                    gap.DrawStartNumber = 0;
                    this.UpdateBlockGapDrawStart(gap, viewLeft);
                }
                else if (gap.OriginStart <= viewLeft && gap.OriginStop > viewRight)
                {
                    gap.ViewStart = 0;
                    gap.ViewStop = (int)viewWidth;
                    gap.DrawStartNumber = 0;
                    this.UpdateBlockGapDrawStart(gap, viewLeft);
                }
                else if (gap.OriginStart > viewLeft && gap.OriginStop > viewLeft && gap.OriginStop <= viewRight)
                {
                    gap.ViewStart = (int)(gap.OriginStart - viewLeft);
                    gap.ViewStop = (int)(gap.OriginStop - viewLeft);
                    gap.DrawStartNumber = 0;
                }
                else if (gap.OriginStart > viewLeft && gap.OriginStart < viewRight && gap.OriginStop > viewRight)
                {
                    gap.ViewStart = (int)(gap.OriginStart - viewLeft);
                    gap.ViewStop = (int)viewWidth;
                    gap.DrawStartNumber = 0;
                }
            }
        }

        /// <summary>Updates the first drawn hatching unit of a block gap that starts left of the viewport.</summary>
        /// <param name="gap">The block gap.</param>
        /// <param name="viewLeft">The left border of the viewport.</param>
        private void UpdateBlockGapDrawStart(TimelineBlockGapLocationX gap, double viewLeft)
        {
            // Counts how many whole ScaleUnitLength units of the gap are hidden left of the
            // viewport. When the hidden length is not a whole number of units, the count is
            // rounded up and ViewStart moves to the first unit boundary inside the view. Example:
            // OriginStart 80, viewLeft 100 and unit 15 give a hidden length of 20, DrawStartNumber
            // 2 and ViewStart 30 + 80 - 100 = 10.
            if (gap.OriginStart < viewLeft)
            {
                double hiddenLength = viewLeft - gap.OriginStart;
                if (hiddenLength % gap.ScaleUnitLength == 0)
                {
                    gap.ViewStart = 0;
                    gap.DrawStartNumber = (int)(hiddenLength / gap.ScaleUnitLength);
                }
                else
                {
                    gap.DrawStartNumber = (int)(hiddenLength / gap.ScaleUnitLength) + 1;
                    gap.ViewStart = (int)(gap.DrawStartNumber * gap.ScaleUnitLength + gap.OriginStart - viewLeft);
                }
            }
        }

        /// <summary>Collects the gaps between the timeline blocks together with their conditions.</summary>
        private void GetBlockGapLocationsAndCondition()
        {
            // Rebuilds the list of gaps from the block list. A leading gap is added if the first
            // block starts on a condition, one gap sits between every pair of neighbouring blocks,
            // and a trailing gap is added if the last block stops on a condition. Every gap is
            // BlockGapWidth wide. With no blocks the list stays empty.
            this.BlockGapLocations.Clear();
            var blocks = this.timelineEditorData.BlockLocations;
            int blockCount = blocks.Count;

            // The leading gap spans from 0 to BlockGapWidth and carries the first block's start
            // condition.
            if (blockCount > 0 && blocks[0].StartWithCondition)
            {
                TimelineBlockGapLocationX firstGap = new TimelineBlockGapLocationX { OriginStart = 0, OriginStop = this.TimelineEditorData.BlockGapWidth };
                firstGap.StartCondition = blocks[0].StartCondition;
                this.BlockGapLocations.Add(firstGap);
            }

            // With a single block, only a trailing gap can exist, so the method returns before the
            // pair loop.
            if (blockCount == 1)
            {
                if (blocks[0].StopWithCondition)
                {
                    TimelineBlockGapLocationX lastGap = new TimelineBlockGapLocationX { OriginStart = blocks[0].StopExperimentBlockOffset };
                    lastGap.StopCondition = blocks[0].StopCondition;
                    lastGap.OriginStop = lastGap.OriginStart + this.TimelineEditorData.BlockGapWidth;
                    this.BlockGapLocations.Add(lastGap);
                }

                return;
            }

            // A gap between neighbours is always added and starts at the previous block's stop. It
            // carries that block's stop condition and the next block's start condition, each only
            // when the block's flag is set.
            for (int i = 1; i < blockCount; i++)
            {
                TimelineBlockGapLocationX gap = new TimelineBlockGapLocationX();
                TimeLineBlockData previousBlock = blocks[i - 1];
                gap.OriginStart = previousBlock.StopExperimentBlockOffset;
                gap.OriginStop = gap.OriginStart + this.TimelineEditorData.BlockGapWidth;
                if (previousBlock.StopWithCondition)
                {
                    gap.StopCondition = previousBlock.StopCondition;
                }

                if (blocks[i].StartWithCondition)
                {
                    gap.StartCondition = blocks[i].StartCondition;
                }

                this.BlockGapLocations.Add(gap);
            }

            // The trailing gap starts at the last block's stop and carries only its stop
            // condition.
            if (blockCount > 1)
            {
                TimeLineBlockData lastBlock = blocks[blockCount - 1];
                if (lastBlock.StopWithCondition)
                {
                    TimelineBlockGapLocationX lastGap = new TimelineBlockGapLocationX { OriginStart = lastBlock.StopExperimentBlockOffset };
                    lastGap.OriginStop = lastGap.OriginStart + this.TimelineEditorData.BlockGapWidth;
                    lastGap.StopCondition = lastBlock.StopCondition;
                    this.BlockGapLocations.Add(lastGap);
                }
            }
        }

        /// <summary>Gets the position a dragged phase would take when dropped at the mouse point.</summary>
        /// <param name="mousePoint">The mouse point.</param>
        /// <param name="dragAdornerPhaseWidth">Width of the dragged phase.</param>
        /// <param name="startExperimentOffset">[in,out] The start experiment offset of the potential position.</param>
        /// <param name="stopExperimentOffset">[in,out] The stop experiment offset of the potential position.</param>
        /// <param name="mouseBlockIndex">[in,out] Zero-based index of the block under the mouse.</param>
        /// <returns>True if there is a potential position, false if not.</returns>
        private bool GetPotentialPosition(Point mousePoint, double dragAdornerPhaseWidth, ref double startExperimentOffset, ref double stopExperimentOffset, ref int mouseBlockIndex)
        {
            // Finds the slot a dragged phase would fill at the mouse position and writes its
            // start, stop and block index into the ref arguments. It returns false when the mouse
            // is over a phase that may not be split or when the block has no room. On success the
            // drop outline and TimeLineControlDrop use the written values.
            TimeLinePhaseControl backItem = null;
            TimeLinePhaseControl aheadItem = null;
            bool hasPosition = true;
            mouseBlockIndex = 0;
            // The mouse X is in control pixels. Adding the track's start offset converts it into
            // the offset space in which phases store their edges.
            double mouseOffset = mousePoint.X + this.TimeLineControlStartExperimentBlockOffset;

            if (this.MainTimeLineControl)
            {
                // An empty main track places the phase at 0 with its own width.
                if (this.Items.Count == 0)
                {
                    startExperimentOffset = 0;
                    stopExperimentOffset = dragAdornerPhaseWidth;
                    return hasPosition;
                }

                // On the main track, hovering the left half of the first phase drops before it,
                // and hovering the right half of the last phase drops after it. Hovering any other
                // part of a phase rejects the drop, including the right half of the first phase
                // unless it is also the last. Example: with a first phase at 0-100, a mouse at 30
                // drops before it and a mouse at 70 is rejected.
                bool beforeFirstPhase = false;
                bool afterLastPhase = false;
                for (int i = 0; i < this.Items.Count; i++)
                {
                    TimeLinePhaseControl ctrl = this.GetTimeLineItemControlAt(i);
                    double phaseWidth = Math.Abs(ctrl.StopExperimentBlockOffset - ctrl.StartExperimentBlockOffset);
                    if (i == 0 && ctrl.StartExperimentBlockOffset <= mouseOffset && ctrl.StopExperimentBlockOffset - phaseWidth / 2 > mouseOffset)
                    {
                        beforeFirstPhase = true;
                        break;
                    }

                    if (i == this.Items.Count - 1 && ctrl.StartExperimentBlockOffset + phaseWidth / 2 <= mouseOffset && ctrl.StopExperimentBlockOffset > mouseOffset)
                    {
                        afterLastPhase = true;
                        break;
                    }

                    if (ctrl != null && ctrl.StopExperimentBlockOffset >= mouseOffset && ctrl.StartExperimentBlockOffset <= mouseOffset)
                    {
                        return false;
                    }
                }

                // Dropping before the first phase fills the space from 0 to that phase's start,
                // clamped at 0. A first phase starting at 0 gives an empty slot from 0 to 0.
                if (beforeFirstPhase)
                {
                    TimeLinePhaseControl firstCtrl = this.GetTimeLineItemControlAt(0);
                    if (firstCtrl.DataContext is TimeLinePhaseDataType)
                    {
                        startExperimentOffset = 0;
                        stopExperimentOffset = firstCtrl.StartExperimentBlockOffset >= 0 ? firstCtrl.StartExperimentBlockOffset : 0;
                    }
                    else
                    {
                        hasPosition = false;
                    }

                    return hasPosition;
                }

                // Dropping after the last phase starts at its stop and uses the dragged phase's
                // width.
                if (afterLastPhase)
                {
                    TimeLinePhaseControl lastCtrl = this.GetTimeLineItemControlAt(this.Items.Count - 1);
                    startExperimentOffset = lastCtrl.StopExperimentBlockOffset;
                    stopExperimentOffset = startExperimentOffset + dragAdornerPhaseWidth;
                    return hasPosition;
                }

                // The mouse lies in a gap between phases. ahead is the first phase starting after
                // the mouse, and back is the last phase in Items order that ends before it.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    TimeLinePhaseControl ctrl = this.GetTimeLineItemControlAt(i);
                    TimeLinePhaseDataType phaseData = ctrl.DataContext as TimeLinePhaseDataType;
                    if (phaseData != null && ctrl != null && ctrl.StartExperimentBlockOffset > mouseOffset)
                    {
                        aheadItem = ctrl;
                        break;
                    }
                }

                for (int i = 0; i < this.Items.Count; i++)
                {
                    TimeLinePhaseControl ctrl = this.GetTimeLineItemControlAt(i);
                    TimeLinePhaseDataType phaseData = ctrl.DataContext as TimeLinePhaseDataType;
                    if (phaseData != null && ctrl != null && ctrl.StopExperimentBlockOffset < mouseOffset)
                    {
                        backItem = ctrl;
                    }
                }

                startExperimentOffset = backItem != null ? backItem.StopExperimentBlockOffset : 0;
                // The slot fills the whole gap between the two neighbours. Past the last phase it
                // takes the dragged width instead.
                stopExperimentOffset = aheadItem != null ? aheadItem.StartExperimentBlockOffset : startExperimentOffset + dragAdornerPhaseWidth;
            }
            else
            {
                // On other tracks, hovering any phase rejects the drop, since phases there are
                // never split or pushed aside.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    TimeLinePhaseControl ctrl = this.GetTimeLineItemControlAt(i);
                    if (ctrl != null && ctrl.StopExperimentBlockOffset >= mouseOffset && ctrl.StartExperimentBlockOffset <= mouseOffset)
                    {
                        return false;
                    }
                }

                // With no blocks, block 0 is assumed. If blocks exist but none contains the mouse
                // offset, the index stays 0 and the slot is looked for in block 0.
                int blockCount = this.TimelineEditorData.BlockLocations.Count;
                if (blockCount == 0)
                {
                    mouseBlockIndex = 0;
                    hasPosition = true;
                }
                else
                {
                    for (int i = 0; i < blockCount; i++)
                    {
                        if (this.TimelineEditorData.BlockLocations[i].StartExperimentBlockOffset <= mouseOffset &&
                            this.TimelineEditorData.BlockLocations[i].StopExperimentBlockOffset >= mouseOffset)
                        {
                            mouseBlockIndex = i;
                            hasPosition = true;
                            break;
                        }
                    }
                }

                // Only phases in the mouse's block count as neighbours, so the slot never crosses
                // a block edge.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    TimeLinePhaseControl ctrl = this.GetTimeLineItemControlAt(i);
                    TimeLinePhaseDataType phaseData = ctrl.DataContext as TimeLinePhaseDataType;
                    if (phaseData != null && phaseData.TimelineBlockIndex == mouseBlockIndex && ctrl != null && ctrl.StartExperimentBlockOffset > mouseOffset)
                    {
                        aheadItem = ctrl;
                        break;
                    }
                }

                for (int i = 0; i < this.Items.Count; i++)
                {
                    TimeLinePhaseControl ctrl = this.GetTimeLineItemControlAt(i);
                    TimeLinePhaseDataType phaseData = ctrl.DataContext as TimeLinePhaseDataType;
                    if (phaseData != null && phaseData.TimelineBlockIndex == mouseBlockIndex && ctrl != null && ctrl.StopExperimentBlockOffset < mouseOffset)
                    {
                        backItem = ctrl;
                    }
                }

                if (backItem != null)
                {
                    // A previous phase that reaches the block stop leaves no room to its right, so
                    // the drop is rejected.
                    if (backItem.StopExperimentBlockOffset >= this.TimelineEditorData.BlockLocations[mouseBlockIndex].StopExperimentBlockOffset)
                    {
                        return false;
                    }

                    startExperimentOffset = backItem.StopExperimentBlockOffset;
                }
                else
                {
                    // Without a previous phase the slot starts at the block start, or at 0 when
                    // there are no blocks.
                    startExperimentOffset = blockCount == 0 ? 0 : this.TimelineEditorData.BlockLocations[mouseBlockIndex].StartExperimentBlockOffset;
                }

                if (aheadItem != null)
                {
                    // A next phase that starts at or before the block start leaves no room to its
                    // left.
                    if (aheadItem.StartExperimentBlockOffset <= this.TimelineEditorData.BlockLocations[mouseBlockIndex].StartExperimentBlockOffset)
                    {
                        return false;
                    }

                    stopExperimentOffset = aheadItem.StartExperimentBlockOffset;
                }
                else
                {
                    // Without a next phase the slot ends at the block stop, or after the dragged
                    // width when there are no blocks. Example: block 1 spans 500-900 with phases
                    // 520-600 and 700-800, and the mouse is at 650. The slot is 600-700.
                    stopExperimentOffset = blockCount == 0 ? dragAdornerPhaseWidth : this.TimelineEditorData.BlockLocations[mouseBlockIndex].StopExperimentBlockOffset;
                }
            }

            // Negative results are clamped to 0 so the outline and the inserted phase never start
            // before the experiment start.
            if (startExperimentOffset < 0)
            {
                startExperimentOffset = 0;
            }

            if (stopExperimentOffset < 0)
            {
                stopExperimentOffset = 0;
            }

            return hasPosition;
        }

        /// <summary>Drag Adorner drag enter.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Drag event information.</param>
        private void TimeLineControlDragOver(object sender, DragEventArgs e)
        {
            // Two drag sources are accepted: an existing phase control moved between or within
            // tracks, and raw phase data under the format name TimelineEditorDragDrop. Both paths
            // show the adorner, compute the drop slot and draw the matching indicator.
            var timeLineItemControl = e.Data.GetData(typeof(TimeLinePhaseControl)) as TimeLinePhaseControl;

            if (timeLineItemControl != null)
            {
                // The Manager can veto the phase for this track. The drop effect then becomes None
                // and no indicator is drawn.
                if (Manager != null && !Manager.CanAddToTimeLine(timeLineItemControl.DataContext as TimeLinePhaseDataType))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }

                e.Effects = DragDropEffects.Move;

                TimeLinePhaseDataType tlpd = timeLineItemControl.DataContext as TimeLinePhaseDataType;
                if (tlpd != null)
                {
                    // A clone is shown so the adorner and the slot search never alter the dragged
                    // phase's own data.
                    this.dragAdornerPhaseData = (TimeLinePhaseDataType)tlpd.Clone();
                }

                // The hidden adorner control is built once per drag. It is added as the last
                // child, so it stays outside the Items-to-children mapping, parked far off screen
                // and sized by CalculateWidth, so the adorner has a rendered element to copy.
                if (DragAdorner == null)
                {
                    this.tmpDraggAdornerControl = this.CreateTimeLineItemControl(this.dragAdornerPhaseData);
                    this.ChildrenRemove(this.tmpDraggAdornerControl);
                    this.ChildrenAdd(this.tmpDraggAdornerControl);
                    Canvas.SetLeft(this.tmpDraggAdornerControl, -1000000);
                    this.tmpDraggAdornerControl.CalculateWidth();
                    DragAdorner = new TimeLineDragAdorner(this.tmpDraggAdornerControl, ItemTemplate);
                }

                // The adorner tracks the mouse relative to the hidden control and is repainted on
                // every drag event.
                DragAdorner.MousePosition = e.GetPosition(this.tmpDraggAdornerControl);
                DragAdorner.InvalidateVisual();
                DragAdorner.Visibility = Visibility.Visible;

                // The slot is stored in fields because TimeLineControlDrop reuses the result of
                // the last DragOver instead of recomputing it.
                this.hasPotentialPosition = this.GetPotentialPosition(e.GetPosition(this), this.dragAdornerPhaseData.Width, ref this.dropPhaseNewStartExperimentBlockOffset, ref this.dropPhaseNewStopExperimentBlockOffset, ref this.dropPhaseNewMouseBlockIndex);

                Point egp = e.GetPosition(this);

                // A mouse within the indicator threshold of the bottom edge, above or below it,
                // asks for a new track. Anywhere else the drop slot is outlined.
                if (this.Height - TimelineEditorDataType.TimelineControlIndicatorThreshold < egp.Y && this.Height + TimelineEditorDataType.TimelineControlIndicatorThreshold > egp.Y)
                {
                    this.DrawBottomLineAndDeletePhaseindicator();//draw the indicator at the bottom
                }
                else
                {
                    this.DeleteBottomLineAndShowPhaseIndicator(this.hasPotentialPosition);//draw the indicator inside the container
                }
            }
            else
            {
                // Raw phase data is accepted only when no phase control is being dragged.
                var datactrl = e.Data.GetData("TimelineEditorDragDrop");
                if (datactrl != null)
                {
                    if (this.Manager != null && !this.Manager.CanAddToTimeLine(datactrl as TimeLinePhaseDataType))
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }

                    e.Effects = DragDropEffects.Move;

                    TimeLinePhaseDataType dataContext = datactrl as TimeLinePhaseDataType;
                    if (dataContext != null)
                    {
                        this.dragAdornerPhaseData = (TimeLinePhaseDataType)dataContext.Clone();
                    }

                    // A phase dropped from raw data appears under the standard new-phase name.
                    this.dragAdornerPhaseData.Name = TimelineEditorDataType.NewPhaseName;

                    // The previous hidden control is removed before a new one is built from the
                    // current clone, so only one exists at a time.
                    if (DragAdorner == null)
                    {
                        this.ChildrenRemove(this.tmpDraggAdornerControl);
                        this.tmpDraggAdornerControl = null;
                        this.tmpDraggAdornerControl = this.CreateTimeLineItemControl(this.dragAdornerPhaseData);
                        this.ChildrenAdd(this.tmpDraggAdornerControl);
                        Canvas.SetLeft(this.tmpDraggAdornerControl, -1000000);
                        this.tmpDraggAdornerControl.CalculateWidth();
                    }

                    // In this branch the adorner is recreated on every drag event. The DragAdorner
                    // setter detaches the previous one first.
                    if (this.tmpDraggAdornerControl != null)
                    {
                        DragAdorner = new TimeLineDragAdorner(this.tmpDraggAdornerControl, ItemTemplate);
                        DragAdorner.MousePosition = e.GetPosition(this.tmpDraggAdornerControl);
                        DragAdorner.InvalidateVisual();
                        DragAdorner.Visibility = Visibility.Visible;
                    }

                    this.hasPotentialPosition = this.GetPotentialPosition(e.GetPosition(this), this.dragAdornerPhaseData.Width, ref this.dropPhaseNewStartExperimentBlockOffset, ref this.dropPhaseNewStopExperimentBlockOffset, ref this.dropPhaseNewMouseBlockIndex);

                    Point egp = e.GetPosition(this);

                    if (this.Height - TimelineEditorDataType.TimelineControlIndicatorThreshold < egp.Y && this.Height + TimelineEditorDataType.TimelineControlIndicatorThreshold > egp.Y)
                    {
                        this.DrawBottomLineAndDeletePhaseindicator();//draw the indicator at the bottom
                    }
                    else
                    {
                        this.DeleteBottomLineAndShowPhaseIndicator(this.hasPotentialPosition);//draw the indicator inside the container
                    }
                }
            }

            // Auto-scrolling runs for every drag event, including vetoed ones and unknown data.
            DragScroll(e);
        }

        /// <summary>Drag over events.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Drag event information.</param>
        private void TimeLineControlDragLeave(object sender, DragEventArgs e)
        {
            // Leaving the track removes the shared adorner and the hidden control and clears layer
            // 2. Entering another track recreates them there.
            DragAdorner = null;
            this.ChildrenRemove(this.tmpDraggAdornerControl);
            this.tmpDraggAdornerControl = null;

            this.DeleteBottomLineAndShowPhaseIndicator(false);//delete the indicator on the bottom
        }

        /// <summary>Drops the given drop.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Drag event information.</param>
        private void TimeLineControlDrop(object sender, DragEventArgs e)
        {
            // The temporary drag visuals are cleaned up before any early return, so a rejected
            // drop leaves nothing behind.
            DragAdorner = null;
            this.ChildrenRemove(this.tmpDraggAdornerControl);
            this.tmpDraggAdornerControl = null;
            this.DeleteBottomLineAndShowPhaseIndicator(false);

            TimeLinePhaseControl timeLineItemControl = e.Data.GetData(typeof(TimeLinePhaseControl)) as TimeLinePhaseControl;

            TimeLinePhaseDataType databasec = null;
            TimeLinePhaseDataType dit = null;

            // This relies on the slot computed by the last DragOver. If the last position had no
            // room, the drop is ignored.
            if (!this.hasPotentialPosition)
            {
                return;
            }

            // Raw data already in this track is ignored. Otherwise it is cloned so this track owns
            // its copy, and a control is built for it.
            if (timeLineItemControl == null)
            {
                databasec = e.Data.GetData("TimelineEditorDragDrop") as TimeLinePhaseDataType;
                if (databasec != null)
                {
                    if (Items.Contains(databasec))
                    {
                        return;
                    }

                    dit = (TimeLinePhaseDataType)databasec.Clone();
                    timeLineItemControl = this.CreateTimeLineItemControl(dit);
                }
            }

            double dropX = e.GetPosition(this).X;
            // The insertion index in Items comes from the drop X, independently of the slot
            // offsets.
            int newIndex = this.GetDroppedNewIndex(dropX);

            TimeLinePhaseDataType draggageData = timeLineItemControl.DataContext as TimeLinePhaseDataType;

            // Phases on other tracks may not start or stop on the experiment edges or on
            // intensity, ratio, temperature or trigger conditions. Such a phase is refused with a
            // message and stays where it was.
            if (!this.MainTimeLineControl)
            {
                if (draggageData.StartMode is TimeLineEditorPhaseModeOnExperimentStart ||
                    draggageData.StartMode is TimeLineEditorPhaseModeOnIntensity ||
                    draggageData.StartMode is TimeLineEditorPhaseModeOnRatio ||
                    draggageData.StartMode is TimeLineEditorPhaseModeOnTemperature ||
                    draggageData.StartMode is TimeLineEditorPhaseModeOnTrigger ||
                    draggageData.StopMode is TimeLineEditorPhaseModeOnExperimentStop ||
                    draggageData.StopMode is TimeLineEditorPhaseModeOnIntensity ||
                    draggageData.StopMode is TimeLineEditorPhaseModeOnRatio ||
                    draggageData.StopMode is TimeLineEditorPhaseModeOnTemperature ||
                    draggageData.StopMode is TimeLineEditorPhaseModeOnTrigger)
                {
                    System.Windows.MessageBox.Show("The start mode or the stop mode of the moved phase are not available in the timeline control ");
                    return;
                }
            }

            // A dropped phase no longer opens or closes a block.
            draggageData.IsStartTimelineBlockPhase = false;
            draggageData.IsStopTimelineBlockPhase = false;

            int originalIndex = Items.IndexOf(draggageData);
            // Dropping an own phase onto its own slot, either just before itself or just after it,
            // changes nothing.
            if (originalIndex == newIndex || originalIndex + 1 == newIndex)
            {
                if (databasec == null && timeLineItemControl.Parent == this)
                {
                    return;
                }
            }

            if (timeLineItemControl != null)
            {
                bool removeSucceded = false;
                // Moving within this track removes the phase first, and the removal shifts later
                // indices down by one. Example: moving from index 1 to newIndex 3 inserts at 2.
                if (databasec == null)
                {
                    removeSucceded = this.RemoveTimeLineItemControl(timeLineItemControl);
                    if (removeSucceded && originalIndex < newIndex && newIndex > 1)
                    {
                        newIndex--;
                    }
                }

                // A phase control dragged from another track is removed from that track, which
                // also unhooks its handlers there.
                if (timeLineItemControl.Parent != this && timeLineItemControl.Parent is TimeLineControl)
                {
                    var tlcontrol = timeLineItemControl.Parent as TimeLineControl;

                    tlcontrol.RemoveTimeLineItemControl(timeLineItemControl);
                }

                // A fresh clone with a new control is inserted, so the moved phase never shares
                // its data or control with its source.
                var newData = (TimeLinePhaseDataType)draggageData.Clone();
                TimeLinePhaseControl newCtrl = this.CreateTimeLineItemControl(newData);
                this.InsertTimeLineItemControlAt(newIndex, newCtrl);

                if (newData != null)
                {
                    double startExperimentBlockOffset = this.dropPhaseNewStartExperimentBlockOffset;
                    double stopExperimentBlockOffset = this.dropPhaseNewStopExperimentBlockOffset;

                    // The new data takes the drop slot: block index, offsets and width. Its delay
                    // is 0 because it starts exactly at the slot start.
                    newData.TimelineBlockIndex = this.dropPhaseNewMouseBlockIndex;
                    newData.StartExperimentBlockOffset = startExperimentBlockOffset;
                    newData.StopExperimentBlockOffset = stopExperimentBlockOffset;

                    newData.UpdateWidth();
                    newData.DistanceDelayOfPreviousPhase = 0;
                    newData.IsMainTimelinePhase = this.MainTimeLineControl;

                    // The new edges are also written to the inserted control, and that control is
                    // placed on the canvas.
                    newCtrl.StartExperimentBlockOffset = startExperimentBlockOffset;
                    newCtrl.StopExperimentBlockOffset = stopExperimentBlockOffset;
                    newCtrl.Width = newData.Width;
                    newCtrl.PlaceOnCanvas();

                    // The slot ends where the next phase starts, so a next phase in the same block
                    // now follows with no delay.
                    if (Items.Count > newIndex + 1)
                    {
                        if (Items[newIndex + 1].TimelineBlockIndex == Items[newIndex].TimelineBlockIndex)
                        {
                            Items[newIndex + 1].DistanceDelayOfPreviousPhase = 0;
                        }
                    }

                    // The shared layout is recomputed once all offsets and delays are set.
                    this.TimelineEditorData.UpdateTimelineBlockAndPhase();
                }
            }

            this.SetBlockLocations();
            this.DrawBackGround();

            e.Handled = true;

            // Notifies subscribers that a phase was added or moved on this track.
            this.OnPropertyChanged("TimelinePhaseChanged");
        }

        /// <summary>Inserts the time line item control at.</summary>
        /// <param name="index">Zero-based index of the.</param>
        /// <param name="adder">The adder.</param>
        private void InsertTimeLineItemControlAt(int index, TimeLinePhaseControl adder)
        {
            // Inserts a phase control at an Items index, keeping the child and flag-button
            // pairing. Data already in Items is refused, which prevents a duplicate insert.
            var phaseData = adder.DataContext as TimeLinePhaseDataType;
            if (phaseData != null && Items.Contains(phaseData))
            {
                return;
            }

            // Detaching before attaching keeps each mouse handler on the control once, even when
            // it was created with them already attached.
            adder.PreviewMouseRightButtonDown -= this.ItemPreviewEditButtonDown;
            adder.MouseMove -= this.ItemMouseMove;
            adder.PreviewMouseRightButtonUp -= this.ItemPreviewEditButtonUp;
            adder.PreviewMouseLeftButtonUp -= this.ItemPreviewDragButtonUp;
            adder.PreviewMouseLeftButtonDown -= this.ItemPreviewDragButtonDown;

            adder.PreviewMouseRightButtonDown += this.ItemPreviewEditButtonDown;
            adder.MouseMove += this.ItemMouseMove;
            adder.PreviewMouseRightButtonUp += this.ItemPreviewEditButtonUp;
            adder.PreviewMouseLeftButtonUp += this.ItemPreviewDragButtonUp;
            adder.PreviewMouseLeftButtonDown += this.ItemPreviewDragButtonDown;

            // The child index is one more than the Items index because of the grid canvas. The
            // data is inserted afterwards, so Items[index] pairs with Children[index+1].
            ChildrenInsert(index + 1, adder);
            if (phaseData != null)
            {
                Items.Insert(index, phaseData);
            }
        }

        /// <summary>Gets the droped new index.</summary>
        /// <param name="dropX">The drop x coordinate.</param>
        /// <returns>The droped new index.</returns>
        private int GetDroppedNewIndex(double dropX)
        {
            // Returns the Items index at which a drop at dropX should insert. It returns the first
            // phase starting to the right, or a phase under the drop point split at its nearer
            // edge, or the end of the list.
            double phaseLeftPosition = 0;
            double phaseDuration = 0;
            double phaseRightPosition = 0;

            for (int i = 0; i < Items.Count(); i++)
            {
                TimeLinePhaseControl tlpc = this.GetTimeLineItemControlAt(i);
                if (tlpc != null)
                {
                    tlpc.GetPlacementInfo(out phaseLeftPosition, out phaseDuration, out phaseRightPosition);

                    // The first phase that starts to the right of the drop point is where the new
                    // phase goes, since phases are visited in order.
                    if (dropX < phaseLeftPosition)
                    {
                        return i;
                    }

                    // Inside a phase the nearer edge decides. Example: a phase at 100-200 and a
                    // drop at 130 give a left distance of 30 and a right distance of 70, so the
                    // drop goes before it.
                    if (phaseLeftPosition < dropX && phaseRightPosition > dropX)
                    {
                        double leftd = Math.Abs(dropX - phaseLeftPosition);
                        double rightd = Math.Abs(dropX - phaseRightPosition);

                        if (leftd < rightd)
                        {
                            return i;
                        }
                        else
                        {
                            return i + 1;
                        }
                    }

                    // Past the last phase, the phase is appended.
                    if (phaseRightPosition < dropX && i == Items.Count() - 1)
                    {
                        return i + 1;
                    }

                    // Reached when the drop lies exactly on the last phase's right edge, which the
                    // strict tests above skip. The drop then goes before that phase.
                    if (phaseLeftPosition < dropX && i == Items.Count() - 1)
                    {
                        return i;
                    }
                }
            }

            return Items.Count;
        }

        /// <summary>Drags the given given are.</summary>
        /// <param name="e">Drag event information.</param>
        private void DragScroll(DragEventArgs e)
        {
            // The scroll viewer is looked up here if the render path has not found it yet.
            if (this.scrollViewer == null)
            {
                this.scrollViewer = this.GetParentScrollViewer();
            }

            if (this.scrollViewer != null)
            {
                LayoutInformation.GetLayoutSlot(this);
                Point p = e.GetPosition(this.scrollViewer);
                // Within 50 px of a scroll viewer edge, the view scrolls one line per drag event
                // in that direction. The horizontal and vertical checks are independent, so a
                // corner scrolls both ways.
                const double marginToScroll = 50;
                double width = this.scrollViewer.ActualWidth;
                if (p.X >= width - marginToScroll && this.scrollViewer.HorizontalOffset <= this.scrollViewer.ExtentWidth - this.scrollViewer.ViewportWidth)
                {
                    this.scrollViewer.LineRight();
                }
                else if (p.X < marginToScroll && this.scrollViewer.HorizontalOffset > 0)
                {
                    this.scrollViewer.LineLeft();
                }

                double height = this.scrollViewer.ActualHeight;
                if (p.Y >= height - marginToScroll && this.scrollViewer.VerticalOffset <= this.scrollViewer.ExtentHeight - this.scrollViewer.ViewportHeight)
                {
                    this.scrollViewer.LineDown();
                }
                else if (p.Y < marginToScroll && this.scrollViewer.VerticalOffset >= 0)
                {
                    this.scrollViewer.LineUp();
                }
            }
        }

        /// <summary>Item preview edit button up.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse button event information.</param>
        private void ItemPreviewEditButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>Item preview edit button down.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse button event information.</param>
        private void ItemPreviewEditButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>Item Preview drag button down.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse button event information.</param>
        private void ItemPreviewDragButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press position for the drag threshold in ItemMouseMove. With Shift held,
            // the clicked region decides the stretch action and the mouse is captured, which turns
            // the following moves into stretch steps instead of drag and drop.
            this.dragStartPosition = Mouse.GetPosition(null);
            this.leftShiftDown = Keyboard.IsKeyDown(Key.LeftShift);
            this.rightShiftDown = Keyboard.IsKeyDown(Key.RightShift);
            if (this.leftShiftDown || this.rightShiftDown)
            {
                TimeLinePhaseControl phaseCtrl = sender as TimeLinePhaseControl;
                if (phaseCtrl != null)
                {
                    this.action = phaseCtrl.GetClickAction();
                }
                ((TimeLinePhaseControl)sender).CaptureMouse();
            }
        }

        /// <summary>Item preview drag button up.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse button event information.</param>
        private void ItemPreviewDragButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The press position is reset to the sentinel. With Shift and A held, the edge snaps
            // to the candidate found during the stretch, and then capture is released and focus
            // returns to the track.
            this.dragStartPosition.X = double.MinValue;
            this.dragStartPosition.Y = double.MinValue;
            this.leftShiftDown = Keyboard.IsKeyDown(Key.LeftShift);
            this.rightShiftDown = Keyboard.IsKeyDown(Key.RightShift);
            this.alignKeyDown = Keyboard.IsKeyDown(Key.A);
            if (this.leftShiftDown || this.rightShiftDown)
            {
                if (this.alignKeyDown)
                {
                    TimeLinePhaseControl phaseCtrl = sender as TimeLinePhaseControl;
                    if (phaseCtrl != null && phaseCtrl.CanAlign)
                    {
                        this.SetMovingPhaseAlign(phaseCtrl);
                    }
                }

                ((TimeLinePhaseControl)sender).ReleaseMouseCapture();
                // Keyboard focus comes back to the track so Ctrl key tracking keeps working after
                // the stretch.
                Keyboard.Focus(this);
            }

            // The indicators are cleared on every release, with or without Shift.
            this.ResetPhaseMovingIndicator();
            this.OnPropertyChanged("ShowPhaseSidePotentialDestination");
        }

        /// <summary>Sets the moving phase align.</summary>
        /// <param name="movingPhaseCtrl">The moving phase control.</param>
        private void SetMovingPhaseAlign(TimeLinePhaseControl movingPhaseCtrl)
        {
            // Moves the aligned edge onto AlignPosition and updates the delays, just as a stretch
            // would. It does nothing unless FindPhasePotentialDestination flagged a candidate.
            if (movingPhaseCtrl.CanAlign)
            {
                double startExperimentOffset = 0;
                double duration = 0;
                double stopExperimentOffset = 0;
                movingPhaseCtrl.GetPlacementInfo(out startExperimentOffset, out duration, out stopExperimentOffset);
                TimeLinePhaseDataType phaseData = (TimeLinePhaseDataType)movingPhaseCtrl.DataContext;
                int phaseDataBlockIndex = phaseData.TimelineBlockIndex;
                TimeLinePhaseControl backItem = null;
                TimeLinePhaseControl aheadItem = null;

                int backItemIndex = -1;
                int aheadItemIndex = -1;

                aheadItem = this.GetTimeLineItemControlStartingAfter(movingPhaseCtrl.StartExperimentBlockOffset, out aheadItemIndex);

                backItem = this.GetTimeLineItemControlStartingBefore(movingPhaseCtrl.StartExperimentBlockOffset, out backItemIndex);

                if (movingPhaseCtrl.AlignStart)
                {
                    // Moving the start past the phase's own stop is refused.
                    if (movingPhaseCtrl.AlignPosition > stopExperimentOffset)
                    {
                        return;
                    }

                    // Example: an align position of 118 with a start of 120 moves the start by -2.
                    // The delay is then taken from the previous same-block stop or the block
                    // start.
                    double willMove = movingPhaseCtrl.AlignPosition - startExperimentOffset;
                    movingPhaseCtrl.MoveStartTime(willMove);
                    movingPhaseCtrl.GetPlacementInfo(out startExperimentOffset, out duration, out stopExperimentOffset);

                    double distanceDelayM = 0;
                    if (backItem != null)
                    {
                        TimeLinePhaseDataType backPhaseData = (TimeLinePhaseDataType)backItem.DataContext;
                        int backPhaseDataBlockIndex = backPhaseData.TimelineBlockIndex;
                        if (phaseDataBlockIndex == backPhaseDataBlockIndex)
                        {
                            double backStartExperimentOffset = 0;
                            double backDuration = 0;
                            double backStopExperimentOffset = 0;
                            backItem.GetPlacementInfo(out backStartExperimentOffset, out backDuration, out backStopExperimentOffset);

                            distanceDelayM = startExperimentOffset - backStopExperimentOffset;
                        }
                        else
                        {
                            double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                            distanceDelayM = startExperimentOffset - blockStartExperimentOffset;
                        }
                    }
                    else
                    {
                        double blockStartExperimentOffset = TimelineEditorData.BlockLocations[phaseDataBlockIndex].StartExperimentBlockOffset;
                        distanceDelayM = startExperimentOffset - blockStartExperimentOffset;
                    }

                    this.SetDistanceDelay(movingPhaseCtrl, distanceDelayM);
                }
                else
                {
                    // Moving the stop before the phase's own start is refused.
                    if (movingPhaseCtrl.AlignPosition < startExperimentOffset)
                    {
                        return;
                    }

                    double willMove = movingPhaseCtrl.AlignPosition - stopExperimentOffset;
                    movingPhaseCtrl.MoveEndTime(willMove);

                    movingPhaseCtrl.GetPlacementInfo(out startExperimentOffset, out duration, out stopExperimentOffset);

                    // The next same-block phase keeps its absolute start by taking the new
                    // distance as its delay.
                    if (aheadItem != null)
                    {
                        TimeLinePhaseDataType aheadPhaseData = (TimeLinePhaseDataType)aheadItem.DataContext;
                        int aheadPhaseDataBlockIndex = aheadPhaseData.TimelineBlockIndex;
                        if (phaseDataBlockIndex == aheadPhaseDataBlockIndex)
                        {
                            double aheadStartExperimentOffset = 0;
                            double aheadDuration = 0;
                            double aheadStopExperimentOffset = 0;
                            aheadItem.GetPlacementInfo(out aheadStartExperimentOffset, out aheadDuration, out aheadStopExperimentOffset);
                            double distanceDelayM = aheadStartExperimentOffset - stopExperimentOffset;
                            this.SetDistanceDelay(aheadItem, distanceDelayM);
                        }
                    }

                    this.SetDistanceDelay(movingPhaseCtrl, phaseData.DistanceDelayOfPreviousPhase);

                    // When this phase closes its block, phases in later blocks shift by the same
                    // amount, as they do in HandleItemManipulation.
                    if (phaseData.IsStopTimelineBlockPhase)
                    {
                        var count = this.Children.Count - 1;
                        for (int i = 0; i < count; ++i)
                        {
                            var item = this.Children[i + 1] as TimeLinePhaseControl;
                            if (item != null)
                            {
                                TimeLinePhaseDataType nextPhaseData = item.DataContext as TimeLinePhaseDataType;
                                if (nextPhaseData.TimelineBlockIndex > phaseDataBlockIndex)
                                {
                                    item.MoveMe(willMove);
                                }
                            }
                        }
                    }
                }

                this.SetBlockLocations();
            }
        }

        /// <summary>Item mouse move.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse event information.</param>
        private void ItemMouseMove(object sender, MouseEventArgs e)
        {
            // Dispatches mouse moves over a phase. Without Shift and with the left button pressed,
            // it starts drag and drop. With Shift and mouse capture, it sends the horizontal delta
            // since the last move as a stretch step.
            this.leftShiftDown = Keyboard.IsKeyDown(Key.LeftShift);
            this.rightShiftDown = Keyboard.IsKeyDown(Key.RightShift);
            TimeLinePhaseControl currentPhaseCtrl = sender as TimeLinePhaseControl;
            if (currentPhaseCtrl == null)
            {
                return;
            }

            if (!this.leftShiftDown && !this.rightShiftDown && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // An expanded phase is never dragged.
                if (currentPhaseCtrl.IsExpanded)
                {
                    return;
                }

                var pos = Mouse.GetPosition(null);
                // Drag and drop starts only after the mouse travels past the system's minimum drag
                // distance from the press position.
                if (Math.Abs(pos.X - this.dragStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(pos.Y - this.dragStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragDrop.DoDragDrop(this, currentPhaseCtrl, DragDropEffects.Move | DragDropEffects.Scroll);
                }

                return;
            }

            // Until this phase holds the capture, the move only updates the baseline X, so the
            // first captured step has no jump.
            if (Mouse.Captured != currentPhaseCtrl)
            {
                this.curX = Mouse.GetPosition(null).X;
                return;
            }

            // Each step uses the distance since the previous move, not since the press, and then
            // stores the new X as the baseline.
            double newX = Mouse.GetPosition(null).X;
            double move = newX - this.curX;
            var mode = (TimeLineManipulationMode)this.GetValue(ManipulationModeProperty);
            var adc = new TimeLineItemChangedEventArgs
            {
                Action = this.action,
                DeltaX = move,
                Mode = mode
            };
            this.HandleItemManipulation(currentPhaseCtrl, adc);
            this.DrawBackGround();
            this.curX = newX;
            // Any manipulation mode set from outside lasts a single step.
            this.ManipulationMode = TimeLineManipulationMode.Free;
            this.leftCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl);
            this.rightCtrlDown = Keyboard.IsKeyDown(Key.RightCtrl);
        }

        /// <summary>Time Line Control mouse enter.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse event information.</param>
        private void TimeLineControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>Time Line Control mouse leave.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Mouse event information.</param>
        private void TimeLineControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>Handles property changes of the phase data.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Property changed event information.</param>
        private void DataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Dispatches phase data notifications by name. The ChangedByCalculation names copy a
            // recomputed edge onto the control. The delay, duration and mode names recompute the
            // shared block layout and the edit limits. The unit-level names convert a stored value
            // into its new unit.
            if (e.PropertyName == "StartExperimentBlockOffsetChangedByCalculation")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData != null)
                {
                    // IndexOf returns -1 for data not on this track, which yields a null control,
                    // so such notifications are ignored.
                    int index = this.Items.IndexOf(changedData);
                    TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                    if (changedCtrl != null)
                    {
                        changedCtrl.StartExperimentBlockOffset = changedData.StartExperimentBlockOffset;
                        changedCtrl.PlaceOnCanvas();
                    }
                }
            }
            else if (e.PropertyName == "StopExperimentBlockOffsetChangedByCalculation")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData != null)
                {
                    int index = this.Items.IndexOf(changedData);
                    TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                    if (changedCtrl != null)
                    {
                        changedCtrl.StopExperimentBlockOffset = changedData.StopExperimentBlockOffset;
                        changedCtrl.PlaceOnCanvas();
                    }
                }
            }
            else if (e.PropertyName == "IsAsLongAsPossible")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                int index = this.Items.IndexOf(changedData);
                TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                if (changedCtrl == null)
                {
                    return;
                }

                // A phase set to "as long as possible" fills the room on both sides. Its limits
                // are refreshed even when the flag is cleared.
                if (changedData.IsAsLongAsPossible)
                {
                    this.SetStartAsEarlyAsPossible(changedCtrl);
                    this.SetStopAslateAsPossible(changedCtrl);
                }

                TimeLinePhaseControl tmp2 = this.GetTimeLineItemControlAt(index);
                if (tmp2 != null)
                {
                    this.SetTimelinePhaseCtrlMaxMinDuration(tmp2);
                    this.SetTimelinePhaseCtrlMaxMinDelay(tmp2);
                }

                // The phase data is told to refresh its duration display after its edges have
                // moved.
                changedData.RaisePropertyChangedEventFromProperControl("PropertyDuration");
            }
            else if (e.PropertyName == "PhaseStopOnNextPhaseStart")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                int index = this.Items.IndexOf(changedData);
                TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                if (changedCtrl == null)
                {
                    return;
                }

                // A phase that stops when the next starts is stretched to the next phase's start
                // or to the block stop.
                this.SetStopAslateAsPossible(changedCtrl);
            }
            else if (e.PropertyName == "StartDelayChanged")
            {
                // The layout is rebuilt first so the limits below are computed from the updated
                // neighbours.
                this.TimelineEditorData.UpdateTimelineBlockAndPhase();

                if (this.mainTimeLineControl)
                {
                    OnPropertyChanged("BlockLocationsProperty");
                }

                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData != null)
                {
                    int index = this.Items.IndexOf(changedData);
                    TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                    if (changedCtrl != null)
                    {
                        this.SetTimelinePhaseCtrlMaxMinDuration(changedCtrl);
                        this.SetTimelinePhaseCtrlMaxMinDelay(changedCtrl);
                    }
                }
            }
            else if (e.PropertyName == "StopDelayChanged")
            {
                this.TimelineEditorData.UpdateTimelineBlockAndPhase();

                if (this.mainTimeLineControl)
                {
                    OnPropertyChanged("BlockLocationsProperty");
                }

                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData != null)
                {
                    int index = this.Items.IndexOf(changedData);
                    TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                    if (changedCtrl != null)
                    {
                        this.SetTimelinePhaseCtrlMaxMinDuration(changedCtrl);
                        this.SetTimelinePhaseCtrlMaxMinDelay(changedCtrl);
                    }
                }
            }
            else if (e.PropertyName == "StartMode")
            {
                // Validates a start mode change. On the main track some transitions must pass a
                // check in the editor data, and a failed check reverts the mode. An accepted
                // change resets the sub-phases and delays the transition needs and then rebuilds
                // the layout.
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                bool ablechange = true;
                int startModeChangedTag = 0;

                if (this.mainTimeLineControl)
                {
                    // The flag marks the notification caused by reverting a refused change. It is
                    // cleared and the change is accepted without validation, and the layout is
                    // still rebuilt below.
                    if (changedData.ResetStartModeDisplaceName)
                    {
                        changedData.ResetStartModeDisplaceName = false;
                    }
                    else
                    {
                        TimeLineEditorPhaseMode startModeOld = changedData.GetPhaseStartModeByDisplaceName(changedData.StartModeDisplaceNameOldName);
                        if (startModeOld != null)
                        {
                            // Case 1: from an after-delay or previous-phase-stop start to a
                            // trigger, temperature or experiment-start start. This transition is
                            // validated.
                            if ((changedData.StartMode is TimeLineEditorPhaseModeOnTrigger ||
                                changedData.StartMode is TimeLineEditorPhaseModeOnTemperature ||
                                changedData.StartMode is TimeLineEditorPhaseModeOnExperimentStart) &&
                                (startModeOld is TimeLineEditorPhaseModeAfterDelay ||
                                startModeOld is TimeLineEditorPhaseModeOnPreviousPhaseStop))
                            {
                                ablechange = TimelineEditorData.ValidStartModeFromDelayOrPreviousToTriggerOrTemperatureOrExperimentStart(changedData, startModeOld);
                                startModeChangedTag = 1;
                            }
                            else if ((changedData.StartMode is TimeLineEditorPhaseModeAfterDelay ||
                                changedData.StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop) &&
                                (startModeOld is TimeLineEditorPhaseModeOnTrigger ||
                                startModeOld is TimeLineEditorPhaseModeOnTemperature ||
                                startModeOld is TimeLineEditorPhaseModeOnExperimentStart))
                            {
                                startModeChangedTag = 2;
                            }
                            else if (changedData.StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop &&
                                startModeOld is TimeLineEditorPhaseModeAfterDelay)
                            {
                                ablechange = TimelineEditorData.ValidStartModeFromDelayToPreviousPhaseStop(changedData, startModeOld);
                                startModeChangedTag = 3;
                            }
                        }

                        // On refusal, resetStartOrStopMode stops the properties window's close
                        // handler from rebuilding the layout. The faulty block is highlighted and
                        // the localized message is shown.
                        if (!ablechange)
                        {
                            this.resetStartOrStopMode = true;
                            TimelineEditorData.UpdateTimelineBlockToShowMistake();
                            string msgInfo = "You can not change the start mode to the expected mode.";
                            ExtendedMessageBox.Show(Localizer.Instance.GetString("TimelineEditorWindow_CannotChangePhaseStartModeMessage", msgInfo));
                        }
                    }
                }
                else
                {
                    // Other tracks validate nothing. Only the change from after-delay to
                    // previous-phase-stop needs its old delay cleared, which is case 4.
                    TimeLineEditorPhaseMode startModeOld = changedData.GetPhaseStartModeByDisplaceName(changedData.StartModeDisplaceNameOldName);
                    if (startModeOld != null && changedData.StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop && startModeOld is TimeLineEditorPhaseModeAfterDelay)
                    {
                        startModeChangedTag = 4;
                    }
                }

                if (ablechange)
                {
                    this.resetStartOrStopMode = false;

                    // Each case resets the sub-phases for its transition. Cases 1, 3 and 4 also
                    // clear the old delay.
                    if (startModeChangedTag == 1)
                    {
                        TimelineEditorData.ResetSubPhaseWhenStartModeAfterDelayOrPreviousToTriggerOrTemperature(changedData);
                        this.SetPhaseDelayTo0(changedData);
                    }
                    else if (startModeChangedTag == 2)
                    {
                        TimelineEditorData.ResetSubPhaseWhenStartModeOtherToDelayOrPrevious(changedData);
                    }
                    else if (startModeChangedTag == 3)
                    {
                        TimelineEditorData.ResetSubPhaseWhenAfterDelayStartModeToPreviousPhaseStop(changedData);
                        this.SetPhaseDelayTo0(changedData);
                    }
                    else if (startModeChangedTag == 4)
                    {
                        this.SetPhaseDelayTo0(changedData);
                    }

                    this.TimelineEditorData.UpdateTimelineBlockAndPhase();

                    if (this.mainTimeLineControl)
                    {
                        this.OnPropertyChanged("BlockLocationsProperty");
                    }
                }
                else
                {
                    // The flag is set before the display name is reverted, so the StartMode
                    // notification caused by the revert is recognised above and skips validation.
                    changedData.ResetStartModeDisplaceName = true;
                    changedData.SetStartModeDisplaceNameToExpectName(changedData.StartModeDisplaceNameOldName);
                }
            }
            else if (e.PropertyName == "StopMode")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                // The same scheme as for the start mode. Case 1 moves from after-delay or
                // next-phase-start to a condition or experiment stop and is validated. Case 2 is
                // the reverse and is not validated. On other tracks stop mode changes are never
                // validated.
                bool ablechange = true;
                int stopModeChangedTag = 0;

                if (this.mainTimeLineControl)
                {
                    if (changedData.ResetStopModeDisplaceName)
                    {
                        changedData.ResetStopModeDisplaceName = false;
                    }
                    else
                    {
                        TimeLineEditorPhaseMode stopModeOld = changedData.GetPhaseStopModeByDisplaceName(changedData.StopModeDisplaceNameOldName);
                        if (stopModeOld != null)
                        {
                            if ((changedData.StopMode is TimeLineEditorPhaseModeOnTrigger ||
                                changedData.StopMode is TimeLineEditorPhaseModeOnTemperature ||
                                changedData.StopMode is TimeLineEditorPhaseModeOnExperimentStop ||
                                changedData.StopMode is TimeLineEditorPhaseModeOnIntensity ||
                                changedData.StopMode is TimeLineEditorPhaseModeOnRatio) &&
                                (stopModeOld is TimeLineEditorPhaseModeAfterDelay ||
                                stopModeOld is TimeLineEditorPhaseModeOnNextPhaseStart))
                            {
                                ablechange = TimelineEditorData.ValidStopModeFromDelayOrPreviousToTriggerOrTemperatureOrExperimentStart(changedData, stopModeOld);
                                stopModeChangedTag = 1;
                            }
                            else if ((changedData.StopMode is TimeLineEditorPhaseModeAfterDelay ||
                                changedData.StopMode is TimeLineEditorPhaseModeOnNextPhaseStart) &&
                                (stopModeOld is TimeLineEditorPhaseModeOnTrigger ||
                                stopModeOld is TimeLineEditorPhaseModeOnTemperature ||
                                stopModeOld is TimeLineEditorPhaseModeOnExperimentStop ||
                                stopModeOld is TimeLineEditorPhaseModeOnIntensity ||
                                stopModeOld is TimeLineEditorPhaseModeOnRatio))
                            {
                                stopModeChangedTag = 2;
                            }
                        }

                        if (!ablechange)
                        {
                            // As with the start mode, a refused change suppresses the rebuild when
                            // the properties window closes and highlights the faulty block.
                            this.resetStartOrStopMode = true;
                            TimelineEditorData.UpdateTimelineBlockToShowMistake();
                            string msgInfo = "You can not change the stop mode to the expected mode.";
                            ExtendedMessageBox.Show(Localizer.Instance.GetString("TimelineEditorWindow_CannotChangePhaseStopModeMessage", msgInfo));
                        }
                    }
                }

                if (ablechange)
                {
                    this.resetStartOrStopMode = false;

                    if (stopModeChangedTag == 1)
                    {
                        TimelineEditorData.ResetSubPhaseWhenStopModeAfterDelayOrPreviousToOtherMode(changedData);
                    }
                    else if (stopModeChangedTag == 2)
                    {
                        TimelineEditorData.ResetSubPhaseWhenStopModeOtherToDelayOrPrevious(changedData);
                    }

                    this.TimelineEditorData.UpdateTimelineBlockAndPhase();

                    if (this.mainTimeLineControl)
                    {
                        this.OnPropertyChanged("BlockLocationsProperty");
                    }
                }
                else
                {
                    // The reset flag is set before the revert so the echo notification is accepted
                    // without validation.
                    changedData.ResetStopModeDisplaceName = true;
                    changedData.SetStopModeDisplaceNameToExpectName(changedData.StopModeDisplaceNameOldName);
                }
            }
            else if (e.PropertyName == "DurationChanged")
            {
                // The layout is rebuilt before stop delays are adjusted to the new duration, and
                // the limits are refreshed last.
                this.TimelineEditorData.UpdateTimelineBlockAndPhase();
                this.TimelineEditorData.UpdateStopDelayWhenDurationChanged();

                if (this.mainTimeLineControl)
                {
                    OnPropertyChanged("BlockLocationsProperty");
                }

                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData != null)
                {
                    int index = this.Items.IndexOf(changedData);
                    TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                    if (changedCtrl != null)
                    {
                        this.SetTimelinePhaseCtrlMaxMinDuration(changedCtrl);
                        this.SetTimelinePhaseCtrlMaxMinDelay(changedCtrl);
                    }
                }
            }
            else if (e.PropertyName == "DurationUnitLevelChanged")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                // An unchanged unit level means this is a repeated notification, so there is
                // nothing to convert.
                if (changedData.OldDurationUnitLevel == changedData.DurationUnitLevel)
                {
                    return;
                }

                // The duration is converted through milliseconds: the value in the old level
                // becomes ms, and then becomes a value in the new level, with the cycle time in ms
                // passed to both conversions.
                double valueOfPreUnitLevel = changedData.Duration;
                double cycleTime = changedData.TimeSeriesViewModel.GetCycleTimeMS();

                double actuallyValueInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(changedData.OldDurationUnitLevel, valueOfPreUnitLevel, cycleTime);
                changedData.Duration = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(actuallyValueInMs, changedData.DurationUnitLevel, cycleTime);
                // The new level is stored, so a repeated notification stops at the check above.
                changedData.OldDurationUnitLevel = changedData.DurationUnitLevel;

                changedData.RaisePropertyChangedEventFromProperControl("PropertyDuration");

                int index = this.Items.IndexOf(changedData);
                TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                if (changedCtrl != null)
                {
                    this.SetTimelinePhaseCtrlMaxMinDuration(changedCtrl);
                }

                this.TimelineEditorData.UpdateTimelineBlockAndPhase();
                if (this.mainTimeLineControl)
                {
                    OnPropertyChanged("BlockLocationsProperty");
                }
            }
            else if (e.PropertyName == "StartDelayUnitLevelChanged")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                // Only an after-delay start mode has a delay to convert. Any other start mode
                // ignores the notification.
                TimeLineEditorPhaseModeAfterDelay afterDelayStartMode = null;
                if (changedData.StartMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    afterDelayStartMode = (TimeLineEditorPhaseModeAfterDelay)changedData.StartMode;
                }

                if (afterDelayStartMode == null)
                {
                    return;
                }

                if (changedData.OldStartDelayUnitLevel == afterDelayStartMode.DelayUnitLevel)
                {
                    return;
                }

                double valueOfPreUnitLevel = afterDelayStartMode.Delay;

                // The delay limits are refreshed before the value is converted into the new unit.
                int index = this.Items.IndexOf(changedData);
                TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                if (changedCtrl != null)
                {
                    this.SetTimelinePhaseCtrlMaxMinDelay(changedCtrl);
                }

                double cycleTime = changedData.TimeSeriesViewModel.GetCycleTimeMS();
                double actuallyValueInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(changedData.OldStartDelayUnitLevel, valueOfPreUnitLevel, cycleTime);
                afterDelayStartMode.Delay = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(actuallyValueInMs, afterDelayStartMode.DelayUnitLevel, cycleTime);
                // The old level is updated last, so a repeated notification finds the levels equal
                // and returns.
                changedData.OldStartDelayUnitLevel = afterDelayStartMode.DelayUnitLevel;
            }
            else if (e.PropertyName == "StopDelayUnitLevelChanged")
            {
                TimeLinePhaseDataType changedData = sender as TimeLinePhaseDataType;
                if (changedData == null)
                {
                    return;
                }

                // The stop side is handled exactly like the start side, with the after-delay stop
                // mode's Delay.
                TimeLineEditorPhaseModeAfterDelay afterDelayStopMode = null;
                if (changedData.StopMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    afterDelayStopMode = (TimeLineEditorPhaseModeAfterDelay)changedData.StopMode;
                }

                if (afterDelayStopMode == null)
                {
                    return;
                }

                if (changedData.OldStopDelayUnitLevel == afterDelayStopMode.DelayUnitLevel)
                {
                    return;
                }

                double valueOfPreUnitLevel = afterDelayStopMode.Delay;

                int index = this.Items.IndexOf(changedData);
                TimeLinePhaseControl changedCtrl = this.GetTimeLineItemControlAt(index);
                if (changedCtrl != null)
                {
                    this.SetTimelinePhaseCtrlMaxMinDelay(changedCtrl);
                }

                double cycleTime = changedData.TimeSeriesViewModel.GetCycleTimeMS();
                double actuallyValueInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(changedData.OldStopDelayUnitLevel, valueOfPreUnitLevel, cycleTime);
                afterDelayStopMode.Delay = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(actuallyValueInMs, afterDelayStopMode.DelayUnitLevel, cycleTime);

                changedData.OldStopDelayUnitLevel = afterDelayStopMode.DelayUnitLevel;
            }
        }

        /// <summary>Sets phase delay to 0.</summary>
        /// <param name="phaseData">Information describing the phase.</param>
        private void SetPhaseDelayTo0(TimeLinePhaseDataType phaseData)
        {
            // Zeroes the Delay of the mode object looked up by the previous display name. That is
            // the after-delay mode being left, not the newly chosen StartMode. Nothing happens
            // when the old mode was not after-delay.
            if (phaseData == null)
            {
                return;
            }

            TimeLineEditorPhaseModeAfterDelay afterDelayStartMode = phaseData.GetPhaseStartModeByDisplaceName(phaseData.StartModeDisplaceNameOldName) as TimeLineEditorPhaseModeAfterDelay;
            if (afterDelayStartMode != null)
            {
                afterDelayStartMode.Delay = 0;
            }
        }

        /// <summary>Handles property changes of the phase controls.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Property changed event information.</param>
        private void AdderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to notifications from phase controls. Closing the properties window rebuilds
            // the layout unless a mode change was just refused. Opening it refreshes the edit
            // limits. A width change moves the phase's flag.
            if (e.PropertyName == "PhasePropertySettingWindowClosed")
            {
                if (!this.resetStartOrStopMode)
                {
                    this.TimelineEditorData.UpdateTimelineBlockAndPhase();
                    OnPropertyChanged("BlockLocationsProperty");
                }
            }
            else if (e.PropertyName == "PhaseCtrlPropertyWindowOpened")
            {
                TimeLinePhaseControl timeLineItemControl = sender as TimeLinePhaseControl;
                if (timeLineItemControl != null)
                {
                    this.SetTimelinePhaseCtrlMaxMinDuration(timeLineItemControl);
                    this.SetTimelinePhaseCtrlMaxMinDelay(timeLineItemControl);
                }
            }
            else if (e.PropertyName == "TimelinePhaseWidthChanged")
            {
                TimeLinePhaseControl changedControl = sender as TimeLinePhaseControl;

                if (changedControl != null)
                {
                    // As on add and insert, the flag is shown once the phase is at least as wide
                    // as the threshold.
                    bool buttonVisiable = changedControl.Width >= TimelineEditorDataType.TimeLinePhaseShowFlagThreshold;

                    this.MoveSmallPhaseFlag(changedControl, buttonVisiable);
                }
            }
        }

        /// <summary>Updates the unit size described by size.</summary>
        /// <param name="size">The size.</param>
        private void UpdateUnitSize(double size)
        {
            // Pushes the zoom to every phase control and re-places them all. A null Items is
            // ignored.
            if (this.Items == null)
            {
                return;
            }

            for (int i = 0; i < this.Items.Count; ++i)
            {
                TimeLinePhaseControl timeLineControl = this.GetTimeLineItemControlAt(i);
                if (timeLineControl != null)
                {
                    timeLineControl.UnitSize = size;
                }
            }

            this.ReDrawChildren();
        }

        /// <summary>Re draw Child phase bar.</summary>
        private void ReDrawChildren()
        {
            // A null Items only redraws the background. Otherwise each control receives the
            // track's start offset, drawing is re-enabled after HandleItemManipulation switched it
            // off, and the control re-places itself.
            if (this.Items == null)
            {
                this.DrawBackGround();
                return;
            }

            var offsetX = (double)this.GetValue(TimeLineControlStartExperimentBlockOffsetProperty);
            double currentDuration = 0;
            double currentStartExperimentOffset = 0;
            double currentStopExperimentOffset = 0;

            for (int i = 0; i < this.Items.Count; ++i)
            {
                TimeLinePhaseControl timeLineItemControl = this.GetTimeLineItemControlAt(i);
                if (timeLineItemControl != null)
                {
                    timeLineItemControl.TimeLineControlStartOffset = offsetX;
                    if (!timeLineItemControl.ReadyToDraw)
                    {
                        timeLineItemControl.ReadyToDraw = true;
                    }

                    timeLineItemControl.PlaceOnCanvas();
                    timeLineItemControl.GetPlacementInfo(out currentStartExperimentOffset, out currentDuration, out currentStopExperimentOffset);
                }
            }

            this.DrawBackGround();
        }

        /// <summary>Draw background rectangle phase position.</summary>
        /// <param name="isDrawGridUpdate">True to update the grid drawing.</param>
        private void DrawBackGround(bool isDrawGridUpdate = false)
        {
        }

        /// <summary>Synchronizes the siblings.</summary>
        private void SynchronizeSiblings()
        {
            // Brings all timeline controls under the same ItemsControl to the widest track width.
            // Tracks with SynchedWithSiblings off neither push nor receive width this way.
            if (!this.SynchedWithSiblings)
            {
                return;
            }

            // The walk goes up to the nearest ItemsControl. Without one, walker ends as null, the
            // search below yields nothing and only this track's own width is used.
            var walker = VisualTreeHelper.GetParent(this) as FrameworkElement;
            while (walker != null && !(walker is ItemsControl))
            {
                walker = VisualTreeHelper.GetParent(walker) as FrameworkElement;
            }

            var noSync = false;
            var largeWidth = this.GetMyWidth();
            var me = FindAllTimeLineControlsInsidePanel(walker);
            foreach (var aControl in me)
            {
                if (aControl != null)
                {
                    // While another track is pushing widths it is marked as the instigator. Its
                    // push already covers everyone, so this call only records its own width.
                    if (aControl.IsSynchInstigator)
                    {
                        noSync = true;
                    }

                    var candWidth = aControl.GetMyWidth();
                    if (candWidth > largeWidth)
                    {
                        largeWidth = candWidth;
                    }
                }
            }

            // The widest width among this track and every track found becomes this track's
            // SynchWidth.
            this.SynchWidth = largeWidth;
            if (!noSync)
            {
                // The instigator flag is held only while widths are pushed, so redraws triggered
                // in siblings do not start a second sync. It is cleared afterwards so later calls
                // can sync again.
                this.IsSynchInstigator = true;
                foreach (var aControl in me)
                {
                    if (aControl != null && aControl != this)
                    {
                        aControl.SynchWidth = largeWidth;
                        aControl.DrawBackGround();
                    }
                }
            }

            this.IsSynchInstigator = false;
        }

        /// <summary>Finds all time line controls inside panel.</summary>
        /// <param name="dependencyObject">The third dependency object.</param>
        /// <returns>.</returns>
        private static IEnumerable<TimeLineControl> FindAllTimeLineControlsInsidePanel(DependencyObject dependencyObject)
        {
            // Enumerates the visual tree below the given object lazily and depth first, yielding
            // every TimeLineControl. It also descends into each TimeLineControl, so nested ones
            // are found too. A null root yields nothing.
            if (dependencyObject != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);
                    if (child != null && child is TimeLineControl)
                    {
                        yield return child as TimeLineControl;
                    }

                    foreach (var childOfChild in FindAllTimeLineControlsInsidePanel(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        #endregion Methods ---
    }
}
