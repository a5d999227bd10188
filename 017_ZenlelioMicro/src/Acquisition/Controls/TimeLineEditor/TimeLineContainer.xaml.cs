/*
 * Lays out a timeline editor as three stacked parts: a time scale ruler, a ruler of cycle
 * intervals, and a scrollable stack of timeline rows, with one row per entry of the shared
 * TimelineEditorData. OnInitialized builds the row and cycle panels in code and places them into
 * the XAML borders, so it must run before any method that touches those panels. LoadTimelinePhase
 * rebuilds the rows from TimelineControlsData. Each row's PropertyChanged events come back through
 * ControlPropertyChanged, which inserts rows, refreshes the display or rebuilds both rulers.
 * UpdateScaleCycleCtrl splits every block at its phase starts and stops, works out the interval in
 * force in each piece and carries the last interval into the next block, while horizontal
 * scrolling of the rows is copied onto both rulers so they stay aligned.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;

    /// <summary>
    /// Container for the time scale, the time cycle and the timeline controls
    /// </summary>
    public partial class TimeLineContainer : StackPanel      
    {
        /// <summary>
        /// Replaced by a new instance on every UpdateScaleCycleCtrl call; ScrollViewerScrollChanged
        /// reads this field, so scrolling always reaches the ruler currently shown, and the initial
        /// instance keeps the field non-null before the first update.
        /// </summary>
        private TimeScaleControl timeScaleControl = new TimeScaleControl();
        /// <summary>
        /// Same pattern as timeScaleControl: rebuilt by UpdateScaleCycleCtrl and kept in step with
        /// horizontal scrolling by ScrollViewerScrollChanged.
        /// </summary>
        private TimeCycleControl timeCycleControl = new TimeCycleControl();
        /// <summary>
        /// Data model shared with every row; LoadTimelinePhase, UpdateScaleCycleCtrl and the row
        /// event handler all dereference it, so it must be assigned before they run.
        /// </summary>
        private TimelineEditorDataType timelineEditorData;
        /// <summary>
        /// Holds the visible rows; created in OnInitialized and placed inside the scrolling
        /// TimeLineControlBorder, so only the rows scroll while the rulers above stay fixed.
        /// </summary>
        private StackPanel timeLineControlStackPanel;
        /// <summary>
        /// Created in OnInitialized as the child of TimeCycleStackBorder; UpdateScaleCycleCtrl
        /// swaps the cycle ruler in and out of it.
        /// </summary>
        private StackPanel timeCycleStackPanel;

        public TimeLineContainer()
            : base()
        {
            TimeLineControls = new ObservableCollection<TimeLineControl>();
            InitializeComponent();
            // ShowTimeLineControls uses timeLineControlStackPanel, which exists only after
            // OnInitialized has run, so that initialization must be complete by this point.
            ShowTimeLineControls();
        }

        /// <summary>
        /// The change callback fires only when a different collection is assigned, not when
        /// controls are added to or removed from the current one, so code that changes
        /// TimeLineControls calls ShowTimeLineControls itself to refresh the panel.
        /// </summary>
        public static readonly DependencyProperty TimeLineControlsProperty =
            DependencyProperty.Register
            (
                "TimeLineControls",
                typeof(ObservableCollection<TimeLineControl>),
                typeof(TimeLineContainer),
                new UIPropertyMetadata(new ObservableCollection<TimeLineControl>(), new PropertyChangedCallback(OnTimeLineControlsChanged))
            );
       
        public ObservableCollection<TimeLineControl> TimeLineControls
        {
            get { return (ObservableCollection<TimeLineControl>)GetValue(TimeLineControlsProperty); }
            set { SetValue(TimeLineControlsProperty, value); }
        }

        public TimelineEditorDataType TimelineEditorData
        {
            get { return this.timelineEditorData; }
            set { this.timelineEditorData = value; }
        }

        /// <summary>
        /// Rebuilds the panel's children from TimeLineControls in order and sets its height
        /// explicitly: every row adds TimelineControlHeight, and the first row also adds
        /// FirstTimelineControlMarginTop. For example, three rows of height 30 with a first margin
        /// of 5 give a panel 95 high; with no rows the height becomes 0.
        /// </summary>
        public void ShowTimeLineControls()
        {
            // Clearing first lets the same control objects be added again without becoming
            // children twice.
            timeLineControlStackPanel.Children.Clear();
            
            //Calculate the height for timelineBlock panel
            double timelineBlockHeight = 0;
            
            //Show All the TimeLine Controls
            for (int i = 0; i < TimeLineControls.Count; i++)
            {
                timeLineControlStackPanel.Children.Add(TimeLineControls[i]);

                timelineBlockHeight += TimelineEditorDataType.TimelineControlHeight;

                if (i == 0)
                {
                    timelineBlockHeight += TimelineEditorDataType.FirstTimelineControlMarginTop;
                }
            }

            //Set Timeline Blocks Height
            timeLineControlStackPanel.Height = timelineBlockHeight;
        }

        /// <summary>
        /// Bulid TimelineControls
        /// </summary>
        public void LoadTimelinePhase()
        {
            //Clear TimelineControl
            foreach (TimeLineControl tlControl in TimeLineControls)
            {
                // Detaching the handler keeps the dropped rows from reaching
                // ControlPropertyChanged once they are no longer in the collection.
                tlControl.PropertyChanged -= ControlPropertyChanged;
            }
            TimeLineControls.Clear();

            // TimelineEditorData must be set here; one row is built per data entry and row i
            // receives entry i's phases, so row positions and data positions match from the start.
            int timelineControlsCount = TimelineEditorData.TimelineControlsData.Count;
            
            //TimelineControlsData has more than one TimelineControls
            if (timelineControlsCount > 0)
            {
                for (int i = 0; i < timelineControlsCount; i++)
                {
                    TimeLineControl timelineControl = new TimeLineControl();
                    timelineControl.TimeLineIndex = i;
                    timelineControl.TimelineEditorData = this.TimelineEditorData;
       
                    // Only the first row is marked main and gets the extra top margin that
                    // ShowTimeLineControls adds to the panel height.
                    if (i == 0)
                    {
                        timelineControl.MainTimeLineControl = true;
                        timelineControl.Margin = new Thickness(0, TimelineEditorDataType.FirstTimelineControlMarginTop, 0, 0);
                    }

                    // Rows report block changes, insert requests and refresh requests through this
                    // handler.
                    timelineControl.PropertyChanged += ControlPropertyChanged;

                    // AddTimeLineControl only appends to TimeLineControls; the panel is filled
                    // afterwards by ShowTimeLineControls.
                    AddTimeLineControl(timelineControl, TimelineEditorData.TimelineControlsData[i].TimelinePhaseData);
                }
            }
            //Create the first empty TimelineControl
            else
            {
                // With no data entries a single empty main row is made, so the editor always shows
                // at least one row.
                TimeLineControl timelineControl = new TimeLineControl();
                timelineControl.TimeLineIndex = 0;
                timelineControl.TimelineEditorData = this.TimelineEditorData;
                timelineControl.MainTimeLineControl = true;
                timelineControl.PropertyChanged += ControlPropertyChanged;
                timelineControl.Margin = new Thickness(0, 1, 0, 0);

                // A matching data entry is added to the model so the new row has a phase
                // collection and the data count stays equal to the row count.
                TimelineControlDataType timlineControlData = new TimelineControlDataType();
                TimelineEditorData.TimelineControlsData.Add(timlineControlData);
                
                //Notice:Binding Collection have be created in before(source also new created)
                AddTimeLineControl(timelineControl, TimelineEditorData.TimelineControlsData[0].TimelinePhaseData);
            }

            // The rows are now in TimeLineControls; this call puts them into the panel and sets
            // its height.
            ShowTimeLineControls();
        }

        /// <summary>
        /// DeleteTimeLineControl
        /// </summary>
        public void DeleteTimeLineControl(int index)
        {
            // Removes the row from the visible panel only; TimeLineControls and
            // TimelineControlsData keep it, and ShowTimeLineControls rebuilds the panel from
            // TimeLineControls.
            timeLineControlStackPanel.Children.RemoveAt(index);
        }

        /// <summary>
        /// Appends a row to TimeLineControls without showing it; callers follow with
        /// ShowTimeLineControls.
        /// </summary>
        public void AddTimeLineControl(TimeLineControl control, ObservableCollection<TimeLinePhaseDataType> phaseData)
        {
            // A null phase collection leaves the control's current Items untouched; otherwise the
            // old items are cleared and the control is given the data entry's collection.
            if (phaseData != null)
            {
                control.Items.Clear();
                control.Items = phaseData;
            }
            TimeLineControls.Add(control);
        }

        /// <summary>
        /// InsertTimeLineControl
        /// </summary>
        /// <param name="insertIndex">insertIndex</param>
        /// <param name="control">control</param>
        public void InsertTimeLineControl(int insertIndex, TimeLineControl control, ObservableCollection<TimeLinePhaseDataType> phaseData)
        {
            //Update timeLine controls index first
            for (int i = TimeLineControls.Count, j = insertIndex; j < i; j++)
            {
                // Every row at or after insertIndex moves down one place, so TimeLineIndex stays
                // equal to the row's position once the new control lands at insertIndex; with rows
                // 0, 1, 2 and insertIndex 1, the old rows 1 and 2 become 2 and 3. The caller sets
                // the new control's own index.
                TimeLineControl timelineControl = TimeLineControls[j];
                timelineControl.TimeLineIndex = timelineControl.TimeLineIndex + 1;
            }

            
            // Same Items handover as in AddTimeLineControl.
            if (phaseData != null)
            {
                control.Items.Clear();
                control.Items = phaseData;
            }

            //Insert the timeLine control
            TimeLineControls.Insert(insertIndex, control);
        }

        /// <summary>
        /// Asks each row to redraw its block-gap indicator; called after the block layout changes.
        /// </summary>
        public void ShowTimelineBlockGaps()
        {            
            foreach (TimeLineControl control in TimeLineControls)
            {
                control.ShowTimelineBlockGap();
            }
        }

        /// <summary>
        /// UpdateScaleCycleCtrl
        /// </summary>
        public void UpdateScaleCycleCtrl(double unitLength)
        {
            // Both rulers are recreated from scratch, with one scale location and one set of cycle
            // pieces per block. unitLength is the ruler length per time unit; the row handler
            // passes the zoom factor here.
            int timelineBlockCount = TimelineEditorData.BlockLocations.Count;

            // Preapare time scale
            TimeScaleStackPanel.Children.Clear();
            // A fresh ruler starts at the rows' current horizontal offset; the scroll handler
            // updates its offset on each later scroll change.
            timeScaleControl = new TimeScaleControl() {
                Height = TimelineEditorDataType.TimeScaleRectangleHeight, 
                ViewportOffset = TimelineContainerScrollViewer.HorizontalOffset, 
                SnapsToDevicePixels = true 
            };

            // Add scale locations
            for (int i = 0; i < timelineBlockCount; i++)
            {
                // Each scale location spans one block, from its start offset to its stop offset.
                TimeScaleLocationX scaleLocation = new TimeScaleLocationX();
                scaleLocation.ScaleUnitLength = unitLength;
                scaleLocation.OriginStart = TimelineEditorData.BlockLocations[i].StartExperimentBlockOffset;
                scaleLocation.OriginStop = TimelineEditorData.BlockLocations[i].StopExperimentBlockOffset;
                timeScaleControl.ScaleLocations.Add(scaleLocation);
            }

            // Show Time Scale
            TimeScaleStackPanel.Children.Add(timeScaleControl);

            // Preapare time cycle
            timeCycleStackPanel.Children.Clear();
            timeCycleControl = new TimeCycleControl();
            timeCycleControl.Height = TimelineEditorDataType.TimeCycleRectangleHeight;
            timeCycleControl.ViewportOffset = TimelineContainerScrollViewer.HorizontalOffset;
            timeCycleControl.SnapsToDevicePixels = true;

            // Add cycle locations
            double timelineBlockStartCycleInMS = TimelineEditorData.TimeSeriesViewModel.GetCycleTimeMS();
            
            for (int i = 0; i < timelineBlockCount; i++)
            {
                // timelineBlockStartCycleInMS starts as the view model's cycle time and is passed
                // by ref through all blocks: a block reads it when its first piece sets no
                // interval and writes back the last interval in force, so a block with no interval
                // setting at its start inherits the one left by the block before.
                ObservableCollection<TimeCycleLocationX> timeCycleLocations = GetCycleCollectionInOneTimelineBlock(i, ref timelineBlockStartCycleInMS);

                for (int j = 0; j < timeCycleLocations.Count; j++)
                {
                    //NOTE:Time cycle just use unit ms to render
                    double cycleTimeMS = TimelineEditorData.TimeSeriesViewModel.GetCycleTimeMS();
                    // The piece's interval in milliseconds is turned into a drawing distance for
                    // the current view level and unit length; CycleDistance is filled here because
                    // GetCycleCollectionInOneTimelineBlock sets only offsets and intervals.
                    double distance = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(timeCycleLocations[j].CycleIntervalInMs), 
                        TimelineEditorData.TimeLineEditorViewLevel, unitLength, cycleTimeMS);

                    timeCycleLocations[j].CycleDistance = distance;
                    timeCycleControl.CycleLocations.Add(timeCycleLocations[j]);
                }
            }

            // Show Time Cycle
            timeCycleStackPanel.Children.Add(timeCycleControl);

            //TimelineEditorView expand
            //Root(Canvas-Grid) only has one child that is TimeLineContainer(height need layout to contain all controls)
            if (timelineEditorData.BlockLocations.Count > 0)
            {
                // Width runs to the last block's stop offset plus one BlockGapWidth, so the scroll
                // extent covers every block; a last block stopping at 800 with a gap of 40 makes
                // the row panel 840 wide.
                timeLineControlStackPanel.Width = timelineEditorData.BlockLocations[timelineEditorData.BlockLocations.Count - 1].StopExperimentBlockOffset + 
                    TimelineEditorData.BlockGapWidth;
            }
            else
            {
                // With no blocks the panel falls back to the fixed default width.
                timeLineControlStackPanel.Width = TimelineEditorDataType.TimeLineControlStackPanelDefaultWidth;                
            }
        }

        /// <summary>
        /// Inside a vertical StackPanel the scroll viewer would otherwise get unlimited height and
        /// never scroll vertically; an explicit height gives it a viewport.
        /// </summary>
        public void SetTimelineContainerScrollViewerHeight(double height)
        {
            TimelineContainerScrollViewer.Height = height;
        }

        #region Override methods
        protected override void OnInitialized(EventArgs e)
        {
            // The XAML elements exist once the base call returns, so the named panels and borders
            // can be configured and the code-built panels attached before ShowTimeLineControls or
            // any update runs.
            base.OnInitialized(e);

            TimeScaleStackPanel.Orientation = Orientation.Vertical;
            // The scale panel has no TimelineEditorBorder around it, so its margin adds the panel
            // and border constants together, whereas the cycle and row panels split them between
            // panel and border.
            TimeScaleStackPanel.Margin = new Thickness(
                TimelineEditorDataType.TimeScalePanelMarginLeft + TimelineEditorDataType.TimeScaleBorderMarginLeft, 
                TimelineEditorDataType.TimeScalePanelMarginTop + TimelineEditorDataType.TimeScaleBorderMarginTop, 
                TimelineEditorDataType.TimeScalePanelMarginRight + TimelineEditorDataType.TimeScaleBorderMarginRight, 
                TimelineEditorDataType.TimeScalePanelMarginBottom + TimelineEditorDataType.TimeScaleBorderMarginBottom);

            // Time Cycle
            timeCycleStackPanel = new StackPanel();
            timeCycleStackPanel.Name = "TimeCycleStackPanel";
            timeCycleStackPanel.Orientation = Orientation.Vertical;
            timeCycleStackPanel.Margin = new Thickness(
                TimelineEditorDataType.TimeCyclePanelMarginLeft, 
                TimelineEditorDataType.TimeCyclePanelMarginTop,
                TimelineEditorDataType.TimeCyclePanelMarginRight, 
                TimelineEditorDataType.TimeCyclePanelMarginBottom);
                                   
            TimeCycleStackBorder.Margin = new Thickness(TimelineEditorDataType.TimeCycleBorderMarginLeft,
                TimelineEditorDataType.TimeCycleBorderMarginTop, 
                TimelineEditorDataType.TimeCycleBorderMarginRight,
                TimelineEditorDataType.TimeCycleBorderMarginBottom);

            // The cycle panel sits in the fixed border above the scroll viewer, so it does not
            // scroll with the rows and instead follows them through ViewportOffset.
            TimeCycleStackBorder.Child = timeCycleStackPanel;

            // Timeline Control
            timeLineControlStackPanel = new StackPanel();
            timeLineControlStackPanel.Name = "TimeLineControlStackPanel";
            // Left and top alignment keep the panel at its explicit Width and Height instead of
            // stretching to the viewport, so the scroll viewer's extent follows the block width
            // and row count.
            timeLineControlStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            timeLineControlStackPanel.VerticalAlignment = VerticalAlignment.Top;
            timeLineControlStackPanel.Margin = new Thickness(
                TimelineEditorDataType.TimelineControlPanelMarginLeft, 
                TimelineEditorDataType.TimelineControlPanelMarginTop,
                TimelineEditorDataType.TimelineControlPanelMarginRight,
                TimelineEditorDataType.TimelineControlPanelMarginBottom);

            TimelineContainerStackPanel.Margin = new Thickness(TimelineEditorDataType.TimelineContainerPanelMarginLeft,
                TimelineEditorDataType.TimelineContainerPanelMarginTop,
                TimelineEditorDataType.TimelineContainerPanelMarginRight,
                TimelineEditorDataType.TimelineContainerPanelMarginBottom);

            TimeLineControlBorder.Margin = new Thickness(TimelineEditorDataType.TimeLineControlBorderMarginLeft,
                TimelineEditorDataType.TimeLineControlBorderMarginTop, 
                TimelineEditorDataType.TimeLineControlBorderMarginRight,
                TimelineEditorDataType.TimeLineControlBorderMarginBottom);

            // Only this panel sits inside TimelineContainerScrollViewer.
            TimeLineControlBorder.Child = timeLineControlStackPanel;
        }
        #endregion

        #region Static Private Methods
        /// <summary>
        /// Static callback required by the dependency property; it forwards the newly assigned
        /// collection to the owning instance.
        /// </summary>
        private static void OnTimeLineControlsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeLineContainer owner = d as TimeLineContainer;
            if (owner != null)
            {
                owner.InitializeItems(e.NewValue as ObservableCollection<TimeLineControl>);
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Fills the panel with the controls of the newly assigned collection; unlike
        /// ShowTimeLineControls it leaves the panel height unchanged.
        /// </summary>
        private void InitializeItems(ObservableCollection<TimeLineControl> observableCollection)
        {
            // A null collection leaves the panel as it was.
            if (observableCollection == null)
            {
                return;
            }

            if (timeLineControlStackPanel != null)
            {
                timeLineControlStackPanel.Children.Clear();
            }

            //Show All the TimeLine Controls
            for (int i = observableCollection.Count, j = 0; j < i; j++)
            {
                timeLineControlStackPanel.Children.Add(observableCollection[j]);
            }
        }

        /// <summary>
        /// Fires for any scroll change, vertical included; only the horizontal offset is copied, so
        /// both fixed rulers shift by the same amount as the rows.
        /// </summary>
        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //Synchronize the time scale and cycle scale method with time line control
            timeScaleControl.ViewportOffset = ((ScrollViewer)sender).HorizontalOffset;
            timeCycleControl.ViewportOffset = ((ScrollViewer)sender).HorizontalOffset;
        }

        /// <summary>
        /// Rows signal requests by raising PropertyChanged with agreed names rather than real
        /// property names; each name below maps to one container action, and unknown names are
        /// ignored.
        /// </summary>
        private void ControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Monitor the block length modify to update block "gap" indicator
            //also to update cycle
            if (e.PropertyName == "BlockLocationsProperty")
            {
                //Update Tiemline Control scale indicator (such as block GAP changed, we need update the indicator display)
                UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
                // The rulers are rebuilt first, then every row redraws its gap indicator, and
                // UpdateLayout forces an immediate layout pass so the new widths are measured
                // before the handler returns.
                this.ShowTimelineBlockGaps();

                this.UpdateLayout();
            }
            //TimelineControl phase changed
            else if (e.PropertyName == "TimelinePhaseChanged")
            {
                //Do nothing because UI Update Trigger
            }
            //TimelineControl event rasied to create a new TimelineControl under the event Source TimelineControl
            else if (e.PropertyName == "CreateNewTimelineControlUnderMe")
            {
                // Only a TimeLineControl still in TimeLineControls can ask for a row below it;
                // other senders, and rows whose IndexOf is -1, are ignored.
                TimeLineControl clickSource = sender as TimeLineControl;
                if (clickSource != null)
                {
                    int clickSourceIndex = this.TimeLineControls.IndexOf(clickSource);
                    int timeLineControlsCount = this.TimeLineControls.Count;
                    if (clickSourceIndex >= 0)
                    {
                        //Stop create a new TimelineControl (when TimeLineControls count = clickIndex source +1)
                        if ((timeLineControlsCount > (clickSourceIndex + 1)) && TimeLineControls[clickSourceIndex + 1].Items.Count == 0)
                        {
                            // If the row right below the sender exists and has no phases, nothing
                            // is added, so repeated requests do not stack empty rows; with rows 0
                            // to 2 and a request from row 0, a row is inserted only if row 1
                            // already holds phases.
                            return;
                        }

                        // The data entry is inserted at the same index as the new row, keeping
                        // TimelineControlsData[k] paired with TimeLineControls[k], and the row is
                        // given that entry's phase collection.
                        TimelineControlDataType timelineControlData = new TimelineControlDataType();
                        TimelineEditorData.TimelineControlsData.Insert(clickSourceIndex + 1, timelineControlData);

                        TimeLineControl timelineControl = new TimeLineControl();
                        // The inserted row is neither main nor given a top margin; only the first
                        // row has those.
                        timelineControl.TimeLineIndex = clickSourceIndex + 1;
                        timelineControl.TimelineEditorData = this.TimelineEditorData;
                        timelineControl.PropertyChanged += ControlPropertyChanged;

                        InsertTimeLineControl(clickSourceIndex + 1, timelineControl, TimelineEditorData.TimelineControlsData[clickSourceIndex + 1].TimelinePhaseData);

                        // InsertTimeLineControl changes only the collection, so the panel is
                        // rebuilt here and its height grows by one row.
                        ShowTimeLineControls();
                    }
                }
            }
            else if (e.PropertyName == "UpdateTimelineControls")
            {
                //Update TimelineControls
                this.TimelineEditorData.UpdateTimelineBlockAndPhase();

                // Shown only after the model has recalculated its blocks and phases, so the rows
                // draw the updated data; ReloadTimelineContainer below skips the recalculation.
                this.ShowTimeLineControls();
            }
            else if (e.PropertyName == "ReloadTimelineContainer")
            {
                this.ShowTimeLineControls();
            }
            //TimelineControl show potentical destination
            else if (e.PropertyName == "ShowPhaseSidePotentialDestination")
            {
                for (int i = TimeLineControls.Count, j = 0; j < i; j++)
                {
                    // Every row, not just the sender, draws its phase position indicators, so they
                    // appear on all rows at once.
                    TimeLineControls[j].ShowPhasePositionIndicators();
                }
            }
        }


        /// <summary>
        /// TimeCycleLocationX contains TimelinePhases cycles in one timeline block
        /// </summary>
        /// <param name="timelineBlockIndex"></param>
        private ObservableCollection<TimeCycleLocationX> GetCycleCollectionInOneTimelineBlock(int timelineBlockIndex, 
            ref double timelineBlockStartCycleInMS)
        {            
            // Builds the cycle ruler pieces for one block in three passes: split the block at
            // every phase start and stop, find the interval in force at each piece's start, then
            // merge neighbours that share an interval. Pieces run from the block start to the last
            // phase boundary, so a block without phases gives an empty collection and leaves
            // timelineBlockStartCycleInMS unchanged.
            double experimentBlockOffset = TimelineEditorData.BlockLocations[timelineBlockIndex].StartExperimentBlockOffset;
            ObservableCollection<TimeCycleLocationX> tempTimeCycleCollection = new ObservableCollection<TimeCycleLocationX>();
            
            //Record all timelinephases start or stop in one timeline block
            TimeCycleLocationX cycleCheckPoint = new TimeCycleLocationX();
            ObservableCollection<TimeLinePhaseDataType> checkPoints = 
                new ObservableCollection<TimeLinePhaseDataType>();
            cycleCheckPoint.OriginStart = TimelineEditorData.BlockLocations[timelineBlockIndex].StartExperimentBlockOffset;
            
            #region Record all phases start or stop in certain timeline block
            for (int i = 0; i < TimelineEditorData.TimelineControlsData.Count; i++)
            {
                for (int j = 0; j < TimelineEditorData.TimelineControlsData[i].TimelinePhaseData.Count; j++)
                {
                    TimeLinePhaseDataType phaseData = TimelineEditorData.TimelineControlsData[i].TimelinePhaseData[j];
                    // Phases are picked by block index rather than by offset, and those from all
                    // rows go into one list of checkpoints.
                    if (phaseData.TimelineBlockIndex == timelineBlockIndex)
                    {
                        checkPoints.Add(phaseData);
                    }
                }
            }
            #endregion

            #region Find all cycle checkpoints
            bool phaseStart = true;
            bool checkEnd = false;
            TimeCycleLocationX cycleChecker = new TimeCycleLocationX();
            cycleChecker.OriginStart = experimentBlockOffset;            
            // Walks forward from the block start, each time ending a piece at the nearest phase
            // start or stop strictly ahead and starting the next piece there. With the block
            // starting at 100 and phases 150 to 300 and 200 to 400, the pieces are 100-150,
            // 150-200, 200-300 and 300-400. The loop ends when the search finds nothing ahead and
            // sets checkEnd.
            while (checkEnd == false)
            {
                TimeLinePhaseDataType nextStartOrStopPhaseData = FindNextPhaseStartOrStopForward(checkPoints, cycleChecker.OriginStart, 
                    ref phaseStart, ref checkEnd);

                if (nextStartOrStopPhaseData != null)
                {
                    //The start would be in a changed cycle time
                    if (phaseStart)
                    {
                        // phaseStart tells whether the nearest boundary was the phase's start or
                        // its stop, so the piece ends at that offset.
                        cycleChecker.OriginStop = nextStartOrStopPhaseData.StartExperimentBlockOffset;
                    }
                    //The stop would be in a changed cycle time
                    else
                    {
                        cycleChecker.OriginStop = nextStartOrStopPhaseData.StopExperimentBlockOffset;
                    }

                    //Create a new cycle check phase according checkPoints (stop faster than start we care about the smaller)
                    TimeCycleLocationX timeCycle = new TimeCycleLocationX();
                    timeCycle.OriginStart = cycleChecker.OriginStart;
                    timeCycle.OriginStop = cycleChecker.OriginStop;

                    tempTimeCycleCollection.Add(timeCycle);

                    // The next search starts from this boundary; the strictly positive distance
                    // check in the search keeps it from finding the same boundary again.
                    cycleChecker.OriginStart = cycleChecker.OriginStop;
                }

            }
            #endregion

            #region Calculate cycles in dirrerent time region define in TimeCycleLocationXCollection
            //Get cycle in each time region
            for (int i = 0; i < tempTimeCycleCollection.Count; i++)
            {
                // GetSetCycleInMS returns 0 when no interval setting applies at the piece start.
                tempTimeCycleCollection[i].CycleIntervalInMs = GetSetCycleInMS(tempTimeCycleCollection[i].OriginStart, 
                    checkPoints);
                
                //We just set the timeline block start cycle (that should be the main cycle time)
                if (i == 0 && tempTimeCycleCollection[i].CycleIntervalInMs == 0.0)
                {
                    // Only the first piece inherits the carried interval; later pieces left at 0
                    // are folded into the piece before them by the merge pass.
                    tempTimeCycleCollection[i].CycleIntervalInMs = timelineBlockStartCycleInMS;
                }

                //Record this time block latit changed cycle
                if (tempTimeCycleCollection[i].CycleIntervalInMs != 0.0)
                {
                    // The running value ends as the last non-zero interval of the block.
                    timelineBlockStartCycleInMS = tempTimeCycleCollection[i].CycleIntervalInMs;
                }
            }

            //Get Stop time cycle for recode timelineBlockStartCycleInMS
            if (tempTimeCycleCollection.Count > 0)
            {
                // The last boundary is checked too, because a phase stopping there can set an
                // interval that then holds at the start of the next block; a 0 result keeps the
                // value found from the pieces.
                double stopCheckPoint = tempTimeCycleCollection[tempTimeCycleCollection.Count - 1].OriginStop;
                double stopTimeCycleInMS = GetSetCycleInMS(stopCheckPoint, checkPoints);

                if (stopTimeCycleInMS != 0)
                {
                    timelineBlockStartCycleInMS = stopTimeCycleInMS;
                }
            }
            #endregion

            #region Merge the cycle location if the time location are no cycle changed
            ObservableCollection<TimeCycleLocationX> outPutTimeCycleCollection = new ObservableCollection<TimeCycleLocationX>();

            if (tempTimeCycleCollection.Count > 0)
            {
                TimeCycleLocationX timecycle = new TimeCycleLocationX();
                timecycle.OriginStart = tempTimeCycleCollection[0].OriginStart;
                timecycle.OriginStop = tempTimeCycleCollection[0].OriginStop;
                timecycle.CycleIntervalInMs = tempTimeCycleCollection[0].CycleIntervalInMs;

                outPutTimeCycleCollection.Add(timecycle);

                // Neighbouring pieces are joined while the interval stays the same or is 0, and a
                // new output piece starts only when a different non-zero interval appears. Pieces
                // 100-150 at 500, 150-200 at 0, 200-300 at 500 and 300-400 at 200 become 100-300
                // at 500 and 300-400 at 200. Starting at j = 0 only rewrites the first piece's own
                // stop.
                double checkCycleInMs = tempTimeCycleCollection[0].CycleIntervalInMs;
                for (int j = 0; j < tempTimeCycleCollection.Count; j++)
                {
                    if ((checkCycleInMs != tempTimeCycleCollection[j].CycleIntervalInMs) && 
                        (tempTimeCycleCollection[j].CycleIntervalInMs != 0))
                    {
                        TimeCycleLocationX timecycle1 = new TimeCycleLocationX();
                        timecycle1.OriginStart = tempTimeCycleCollection[j].OriginStart;
                        timecycle1.OriginStop = tempTimeCycleCollection[j].OriginStop;
                        timecycle1.CycleIntervalInMs = tempTimeCycleCollection[j].CycleIntervalInMs;
                        outPutTimeCycleCollection.Add(timecycle1);

                        checkCycleInMs = tempTimeCycleCollection[j].CycleIntervalInMs;
                    }
                    else
                    {
                        outPutTimeCycleCollection[outPutTimeCycleCollection.Count - 1].OriginStop = tempTimeCycleCollection[j].OriginStop;
                    }
                }
            }
            #endregion

            return outPutTimeCycleCollection;
        }

        /// <summary>
        /// Returns a copy holding only the offsets of the phase whose start or stop lies nearest
        /// strictly after checkExperimentBlockOffset and sets phaseStart to say which of the two it
        /// was; when no boundary lies ahead it returns null, sets checkEnd to true and leaves
        /// phaseStart unchanged.
        /// </summary>
        private TimeLinePhaseDataType FindNextPhaseStartOrStopForward(ObservableCollection<TimeLinePhaseDataType> timeLineBlockPhaseData, 
            double checkExperimentBlockOffset, ref bool phaseStart, ref bool checkEnd)
        {
            double checkDistance = 0.0;
            bool checkDistanceFirstTime = false;
            double tempStartCheckPoint = checkExperimentBlockOffset;
            TimeLinePhaseDataType smallerNeabyPhaseData = null;
            // Assumed finished until some phase turns out to have a boundary ahead.
            checkEnd = true;

            for (int i = 0; i < timeLineBlockPhaseData.Count; i++)
            {
                double distanceStart = timeLineBlockPhaseData[i].StartExperimentBlockOffset - tempStartCheckPoint;
                double distanceStop = timeLineBlockPhaseData[i].StopExperimentBlockOffset - tempStartCheckPoint;

                // Boundaries at or behind the check point give 0 and are skipped.
                double thisDistance = this.SmallerPositiveNumberOf(distanceStart, distanceStop);
               
                if (thisDistance > 0)
                {
                    bool phaseStartTemp = true;
                    // When start and stop are equally near, the start wins because it is tested
                    // first.
                    if (thisDistance == distanceStart)
                    {
                        phaseStartTemp = true;
                        checkEnd = false;
                    }
                    else if (thisDistance == distanceStop)
                    {
                        phaseStartTemp = false;
                        checkEnd = false;
                    }

                    if (!checkDistanceFirstTime)
                    {
                        checkDistance = thisDistance;
                        checkDistanceFirstTime = true;
                    }

                    // Using >= means that among equally near boundaries the later phase in the
                    // list is chosen.
                    if (checkDistance >= thisDistance)
                    {
                        phaseStart = phaseStartTemp;

                        // Only the two offsets are copied into the returned object, and the caller
                        // reads nothing else from it.
                        smallerNeabyPhaseData = new TimeLinePhaseDataType(TimelineEditorData.TimeSeriesViewModel);
                        smallerNeabyPhaseData.StartExperimentBlockOffset = timeLineBlockPhaseData[i].StartExperimentBlockOffset;
                        smallerNeabyPhaseData.StopExperimentBlockOffset = timeLineBlockPhaseData[i].StopExperimentBlockOffset;

                        checkDistance = thisDistance;
                    }             
                }
            }
            
            return smallerNeabyPhaseData;
        }
      
        /// <summary>
        /// Returns the smaller of the two numbers that are above zero, or 0 when neither is: (30,
        /// 50) gives 30, (-20, 50) gives 50, (-1, 0) gives 0. Callers use 0 to mean nothing found.
        /// </summary>
        private double SmallerPositiveNumberOf(double number1, double number2)
        {
            double outNumber = 0;
            if (number1 > 0)
            {
                if (number2 > 0)
                {
                    if (number1 > number2)
                    {
                        outNumber = number2;
                    }
                    else
                    {
                        outNumber = number1;
                    }
                }
                else
                {
                    outNumber = number1;
                }
            }
            else if (number2 > 0)
            {
                outNumber = number2;
            }

            return outNumber;
        }

        /// <summary>
        /// Finds the interval in milliseconds that the phases set at one offset, or 0 when none
        /// does. A phase counts if its start is at the offset and its StartAction sets a non-zero
        /// interval, if its stop is at the offset and its StopAction does, or if the offset lies
        /// strictly inside it and its StartAction sets one; among all that count the smallest
        /// interval wins.
        /// </summary>
        private double GetSetCycleInMS(double cycleDataCheckPoint, 
            ObservableCollection<TimeLinePhaseDataType> timelineBlockPhaseData)
        {
            // NOTE:cycle always be confirm supplement method:
            // 1)SI always define start,stop,if no cycle defined between, cycle from the smaller number SI
            // i.e:cycle is 3, but SI exist 2 & 4, we think the cycle amount is 2 
            double retrieveCycleInMS = 0;
            double checkDistance = 0;
            bool checkDistanceFirstTime = false;
         
            for (int i = 0; i < timelineBlockPhaseData.Count; i++)
            {
                //If start point equals, calculate the start point at first
                double cycleStart = 0;
                double cycleStartDistance = 0 ;
                double cycleStop = 0;

                //Cycle is contains between start and stop, so we have to calculate cycle to start or stop distance and then compare these distances.
                //Usually, which start is equal with stop with one cycle at same time.
                double oneCycleInMSTemp = TimelineEditorData.TimeSeriesViewModel.GetCycleTimeMS();
                if (cycleDataCheckPoint == timelineBlockPhaseData[i].StartExperimentBlockOffset)
                {
                    if (timelineBlockPhaseData[i].StartAction is TimelineEditorActionSetInterval)
                    {
                        TimelineEditorActionSetInterval sInterval = (TimelineEditorActionSetInterval)timelineBlockPhaseData[i].StartAction;
                        if (sInterval.Interval != 0)
                        {
                            // GetTimeSpanInMs turns the action's Unit and Interval into
                            // milliseconds, with the current cycle time passed along.
                            cycleStart = TimelineEditorBaseMethods.GetTimeSpanInMs(sInterval.Unit, sInterval.Interval, oneCycleInMSTemp);
                        }
                    }
                }

                if (cycleDataCheckPoint == timelineBlockPhaseData[i].StopExperimentBlockOffset)
                {
                    if (timelineBlockPhaseData[i].StopAction is TimelineEditorActionSetInterval)
                    {
                        TimelineEditorActionSetInterval sInterval = (TimelineEditorActionSetInterval)timelineBlockPhaseData[i].StopAction;
                        if (sInterval.Interval != 0)
                        {
                            cycleStop = TimelineEditorBaseMethods.GetTimeSpanInMs(sInterval.Unit, sInterval.Interval, oneCycleInMSTemp);
                        }
                    }
                }

                //Calculate at first when two new cycle value "start and stop" are both found
                double cycleCompare = this.SmallerPositiveNumberOf(cycleStart, cycleStop);
                
                //calculate cycle check point is between the start and stop
                if (cycleDataCheckPoint < timelineBlockPhaseData[i].StopExperimentBlockOffset && cycleDataCheckPoint > timelineBlockPhaseData[i].StartExperimentBlockOffset)
                {
                    // Inside a phase only its start action is used; its stop action matters only
                    // exactly at its stop offset.
                    if (timelineBlockPhaseData[i].StartAction is TimelineEditorActionSetInterval)
                    {
                        TimelineEditorActionSetInterval sInterval = (TimelineEditorActionSetInterval)timelineBlockPhaseData[i].StartAction;
                        if (sInterval.Interval != 0)
                        {
                            cycleStartDistance = TimelineEditorBaseMethods.GetTimeSpanInMs(sInterval.Unit, sInterval.Interval, oneCycleInMSTemp);
                        }
                    }
                }
                
                //Calculate the newest cycle(calculate leastmost cycle) 
                double retrievecheckDistance = this.SmallerPositiveNumberOf(cycleCompare, cycleStartDistance);
             
                // Example: at offset 200, a phase starting there with a 2000 ms setting gives
                // 2000, and a phase spanning 150 to 300 with a 500 ms start setting gives 500, so
                // the result is 500.
                if (retrievecheckDistance > 0)
                {
                    if (!checkDistanceFirstTime)
                    {
                        checkDistance = retrievecheckDistance;
                        checkDistanceFirstTime = true;
                    }

                    // Keeps the smallest positive candidate over all phases.
                    if (checkDistance > retrievecheckDistance)
                    {
                        checkDistance = retrievecheckDistance;
                    }
                }             
            }
            
            // Stays 0 when no phase matched; callers treat that as no interval change.
            retrieveCycleInMS = checkDistance;

            return retrieveCycleInMS;
        }

        #endregion

    }
}
