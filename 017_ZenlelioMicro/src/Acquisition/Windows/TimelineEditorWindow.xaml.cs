/*
 * Hosts the timeline editor. On load, SetTimelineSeriesPhase copies each phase track of the
 * TimeSeriesViewModel in DataContext into editor phase objects inside TimelineEditorData, which
 * the TimelineContainer control draws. The zoom buttons and the first render change
 * TimelineEditorData.ZoomFactor, then re-lay the blocks and redraw the controls, the time scale
 * and the single new-phase template in the side list. Change notifications from TimelineEditorData
 * trigger the matching redraws. On close the edited controls are turned back into TimeSeriesPhase
 * tracks on the view model, and feedback pre- and loop scripts are generated into the experiment's
 * feedback setting. Most methods cast DataContext directly to TimeSeriesViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition.Controls.TimeLineEditor;
using Zenlelio.Micro.Acquisition.ViewModels;
using System.Collections.ObjectModel;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Windows
{
    [Zenlelio.Micro.Reflection.Window("TimelineEditorWindow", true)]
    public partial class TimelineEditorWindow : Window
    {
        /// <summary>
        /// Backing list for NewPhaseList. SetNewPhase clears and refills it with exactly one
        /// default phase each time, so once set the list always shows one template item.
        /// </summary>
        private ObservableCollection<Controls.TimeLineEditor.TimeLinePhaseDataType> newPhaselistboxData = new ObservableCollection<Controls.TimeLineEditor.TimeLinePhaseDataType>();

        public TimelineEditorWindow()
        {
            TimelineEditorData = new Controls.TimeLineEditor.TimelineEditorDataType();
            InitializeComponent();

            TimelineEditorData.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TimelineEditorDataPropertyChanged);

            // This assignment must come after InitializeComponent, because that call is what sets
            // the TimelineContainer field; before it the field is null.
            TimelineContainer.TimelineEditorData = TimelineEditorData;
        }

        /// <summary>
        /// Shared editor state, including phases, zoom factor, view level and block layout, read by
        /// both this window and TimelineContainer. The container receives the instance only once,
        /// in the constructor, so assigning a new instance later does not reach it.
        /// </summary>
        public Controls.TimeLineEditor.TimelineEditorDataType TimelineEditorData { get; set; }

        /// <summary>
        /// Rebuilds TimelineEditorData.TimelineControlsData from the view model's PhaseTracks: one
        /// timeline control per track and one editor phase per TimeSeriesPhase, in the same order.
        /// It then drops trailing empty tracks, gives an all-empty result a single default phase,
        /// and lays out blocks with SetTimelineBlockAndPhase. Requires DataContext to be a
        /// TimeSeriesViewModel.
        /// </summary>
        public void SetTimelineSeriesPhase()
        {
            TimeSeriesViewModel timeSeriesViewModel = (TimeSeriesViewModel)this.DataContext;
            BindableObjectCollection<TimeSeriesPhaseTrack> bindableObjectCollection = timeSeriesViewModel.PhaseTracks;
            TimelineEditorData.TimelineControlsData = new ObservableCollection<TimelineControlDataType>();
            int lineCount = bindableObjectCollection.Count;
            for (int lineIdx = 0; lineIdx < lineCount; lineIdx++)
            {
                Controls.TimeLineEditor.TimelineControlDataType timelineControlDataType = new Controls.TimeLineEditor.TimelineControlDataType();
                int trackCount = bindableObjectCollection[lineIdx].Phases.Count;
                for (int trackIdx = 0; trackIdx < trackCount; trackIdx++)
                {
                    TimeLinePhaseDataType timeLinePhaseDataType = this.TimeSeriesPhaseToTimeLinePhaseDataType(bindableObjectCollection[lineIdx].Phases[trackIdx]);
                    // Only the first phase of the first track can be the experiment start, and
                    // only in the first experiment block. The stop flag below likewise goes only
                    // to the last phase of the first track in the last block. When that track has
                    // a single phase and the block is both first and last, the one phase gets both
                    // flags.
                    if (timeSeriesViewModel.IsFirstExperimentBlock &&
                        lineIdx == 0 &&
                        trackIdx == 0)
                    {
                        timeLinePhaseDataType.IsStartExperimentPhase = true;
                    }
                    if (timeSeriesViewModel.IsLastExperimentBlock &&
                        lineIdx == 0 &&
                        trackIdx == trackCount - 1)
                    {
                        timeLinePhaseDataType.IsStopExperimentPhase = true;
                    }
                    timelineControlDataType.TimelinePhaseData.Add(timeLinePhaseDataType);
                }
                TimelineEditorData.TimelineControlsData.Add(timelineControlDataType);
            }
            int timelineControlsdata_count = TimelineEditorData.TimelineControlsData.Count;
            // Walks backwards removing empty trailing tracks and stops at the first non-empty one
            // by setting i to -1. Example: phase counts [2, 0, 1, 0, 0] become [2, 0, 1]; the
            // inner empty track stays.
            for (int i = timelineControlsdata_count - 1; i >= 0; i--)
            {
                Controls.TimeLineEditor.TimelineControlDataType timelineControlDataType = TimelineEditorData.TimelineControlsData[i];
                int timelinecontroldataType_count = timelineControlDataType.TimelinePhaseData.Count;
                if (timelinecontroldataType_count == 0)
                {
                    TimelineEditorData.TimelineControlsData.Remove(timelineControlDataType);
                }
                else
                {
                    i = -1;
                }
            }
            // When every track was empty, or there were none, one track with one default phase is
            // added, so the editor never starts with no timeline.
            if (TimelineEditorData.TimelineControlsData.Count == 0) // if timelinecontroldata_count = 0
            {
                Controls.TimeLineEditor.TimelineControlDataType timelineControlDataType = new Controls.TimeLineEditor.TimelineControlDataType();
                TimeLinePhaseDataType timeLinePhaseType = this.GetDefaultTimelinePhaseData();
                timelineControlDataType.TimelinePhaseData.Add(timeLinePhaseType);
                TimelineEditorData.TimelineControlsData.Add(timelineControlDataType);
            }
            TimelineEditorData.SetTimelineBlockAndPhase();
        }

        /// <summary>
        /// Resets the side list to one freshly built default phase. Its width depends on the
        /// current zoom factor and view level, which is why every zoom and view-level change calls
        /// this again. The list height is set to the standard phase height.
        /// </summary>
        public void SetNewPhase()
        {
            TimeLinePhaseDataType timeLinePhaseType = this.GetDefaultTimelinePhaseData();
            newPhaselistboxData.Clear();
            newPhaselistboxData.Add(timeLinePhaseType);
            NewPhaseList.ItemsSource = newPhaselistboxData;
            NewPhaseList.ItemTemplate = TimeLineControl.GetDefaultTimeNewPhaseItemTemplate();

            NewPhaseList.Height = Controls.TimeLineEditor.TimelineEditorDataType.TimelinePhaseHeight;
        }

        public void SetTimelineContainerDataContext()
        {
        }

        /// <summary>
        /// Picks the zoom factor that makes the whole timeline fill the container width, then
        /// redraws with it. The total time is converted to the current view-level unit. The usable
        /// width is the container width minus BlockGapUnitNum and a further 20. Example: width
        /// 1000, BlockGapUnitNum 30 and a total of 95 units give (1000 - 30 - 20) / 95 = 10 per
        /// unit. Does nothing while there are no block locations.
        /// </summary>
        public void ZoomFit()
        {
            if (TimelineEditorData.BlockLocations.Count > 0)
            {
                double totalTimelineTime = TimelineEditorData.GetTotalTimelineTime();
                TimeSeriesViewModel timeSeriesViewModel = (TimeSeriesViewModel)this.DataContext;
                double totaltimeMs = timeSeriesViewModel.GetCycleTimeMS();
                double totalValue = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(totalTimelineTime, TimelineEditorData.TimeLineEditorViewLevel, totaltimeMs);
                double zoomFactor = (TimelineContainerStack.ActualWidth - TimelineEditorData.BlockGapUnitNum - 20) / totalValue;
                // ZoomIn and ZoomOut refresh in the same order: set the factor, recompute block
                // and phase layout from it, redraw the controls, redraw the scale, then rebuild
                // the new-phase template at the new scale.
                TimelineEditorData.ZoomFactor = zoomFactor;
                TimelineEditorData.SetTimelineBlockAndPhase();
                TimelineContainer.ShowTimeLineControls();
                TimelineContainer.UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
                SetNewPhase();
            }
        }

        /// <summary>
        /// Selects the given view level. WPF ignores a SelectedItem that is not among the combo
        /// box's items, so the value must be one of them.
        /// </summary>
        public void SetTimeLineEditorViewLevelComboBox(Zenlelio.Micro.TimeUnitExtended timeLineEditorViewLevelBackup)
        {
            TimeLineEditorViewLevelComboBox.SelectedItem = timeLineEditorViewLevelBackup;
        }

        public void LoadTimeLines()
        {
            TimelineContainer.LoadTimelinePhase();
        }
        /// <summary>
        /// Adds an image view of the document to column 2 of ROIsGrid, with measuring turned off. A
        /// null document adds nothing. Each non-null call adds another view in the same column,
        /// drawn over any earlier one.
        /// </summary>
        public void FillROIView(ImageDocument snap)
        {
            if (snap != null)
            {
                CyriTix.Controls.Image2dViewControl DisplayImage;
                DisplayImage = new CyriTix.Controls.Image2dViewControl();
                DisplayImage.Source = snap;
                DisplayImage.IsMeasureEnabled = false;
                DisplayImage.VerticalAlignment = VerticalAlignment.Stretch;
                DisplayImage.HorizontalAlignment = HorizontalAlignment.Stretch;
                ROIsGrid.Children.Add(DisplayImage);
                Grid.SetColumn(DisplayImage, 2);
            }
         }
        

        /// <summary>
        /// Writes the edits back before the window goes away. Block and phase data are updated, and
        /// the offsets to block start computed, before SetNewPhaseTracks, because that method
        /// copies block indices and those offsets into the new TimeSeriesPhase objects. The scripts
        /// are generated after the tracks are written back. The timeline controls are cleared last,
        /// since SetNewPhaseTracks reads them.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            TimelineEditorData.UpdateTimelineBlockAndPhase();
            TimelineEditorData.GetPhaseOffsetToBlockStartInMs();
            this.SetNewPhaseTracks();
            this.SetPythonScript();
            TimelineContainer.TimeLineControls.Clear();
            base.OnClosed(e);
        }
        /// <summary>
        /// Keeps the timeline scroll area 200 shorter than the window; for example, a window 800
        /// high gives a scroll viewer 600 high. Runs on every render pass, but only while the
        /// window is visible.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if(this.IsVisible)
            {
                // calcute the height of timeline
                var heightrate = this.ActualHeight - 200;
                TimelineContainer.SetTimelineContainerScrollViewerHeight(heightrate);
            }
        }
        /// <summary>
        /// ZoomFit needs the container's ActualWidth, which is only known after layout, so the
        /// first fit waits until the content has been rendered.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            this.ZoomFit();
        }

        /// <summary>
        /// Builds a phase of the default length in the current view level. The width is computed
        /// from TimeLinePhaseDefaultTimeMS at the current zoom, and the duration is then computed
        /// back from that width. This keeps the stored duration matching what the drawn width shows
        /// at this zoom.
        /// </summary>
        private Controls.TimeLineEditor.TimeLinePhaseDataType GetDefaultTimelinePhaseData()
        {
            TimeSeriesViewModel timeSeries = (TimeSeriesViewModel)this.DataContext;
            Controls.TimeLineEditor.TimeLinePhaseDataType timeLinePhaseType = new Controls.TimeLineEditor.TimeLinePhaseDataType(timeSeries);
            double timeMs = timeSeries.GetCycleTimeMS();
            timeLinePhaseType.TimelineEditorViewLevel = TimelineEditorData.TimeLineEditorViewLevel;
            timeLinePhaseType.DurationUnitLevel = TimelineEditorData.TimeLineEditorViewLevel;
            timeLinePhaseType.Width = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(Controls.TimeLineEditor.TimelineEditorDataType.TimeLinePhaseDefaultTimeMS), timeLinePhaseType.TimelineEditorViewLevel, TimelineEditorData.ZoomFactor, timeMs);
            double valueMs = TimelineEditorBaseMethods.ConvertDistanceToMS(timeLinePhaseType.Width, TimelineEditorData.TimeLineEditorViewLevel, TimelineEditorData.ZoomFactor, timeMs);
            timeLinePhaseType.Duration = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(valueMs, timeLinePhaseType.DurationUnitLevel, timeMs);
            timeLinePhaseType.Name = Controls.TimeLineEditor.TimelineEditorDataType.NewPhaseName;
            timeLinePhaseType.ZoomFactor = TimelineEditorData.ZoomFactor;

            return timeLinePhaseType;

        }
        /// <summary>
        /// Dispatches on the notification names raised by TimelineEditorData. Every control or
        /// block change redraws the time scale at the current zoom. Block data changes also redraw
        /// the gaps between blocks. A view-level change rebuilds the new-phase template and reloads
        /// the timelines in the new unit.
        /// </summary>
        private void TimelineEditorDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TimelineControlsDataChanged")
            {
                TimelineContainer.UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
            }
            else if (e.PropertyName == "TimelineBlockUpdated")
            {
                TimelineContainer.UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
            }
            else if (e.PropertyName == "TimelineBlockDataChanged")
            {
                this.TimelineContainer.ShowTimelineBlockGaps();
                TimelineContainer.UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
            }
            else if (e.PropertyName == "TimeLineEditorViewLevelChanged")
            {
                this.SetNewPhase();
                this.LoadTimeLines();
            }
        }

        /// <summary>
        /// Converts one stored phase into an editor phase. Start and stop modes and actions are
        /// matched against the lists the new phase offers (AllStartModes and the others), so the
        /// editor works with instances from those lists. ROI setups and parameters are passed
        /// through Clone(). The experiment start and stop flags are not set here;
        /// SetTimelineSeriesPhase sets them.
        /// </summary>
        private TimeLinePhaseDataType TimeSeriesPhaseToTimeLinePhaseDataType(TimeSeriesPhase timeSeriesPhase)
        {
            TimeSeriesViewModel timeSeries = (TimeSeriesViewModel)this.DataContext;
            Controls.TimeLineEditor.TimeLinePhaseDataType timeLinePhaseType = new Controls.TimeLineEditor.TimeLinePhaseDataType(timeSeries);
            // Init ListBoxitem Data by PhaseTrack
            timeLinePhaseType.Name = timeSeriesPhase.Name;
            timeLinePhaseType.Description = timeSeriesPhase.Description;
            timeLinePhaseType.DurationUnitLevel = timeSeriesPhase.DurationUnitLevel;
            timeLinePhaseType.IsStartTimelineBlockPhase = timeSeriesPhase.IsStartTimelineBlockPhase;
            timeLinePhaseType.IsStopTimelineBlockPhase = timeSeriesPhase.IsStopTimelineBlockPhase;
            timeLinePhaseType.Duration = timeSeriesPhase.Duration;
            timeLinePhaseType.Color = timeSeriesPhase.Color;
            timeLinePhaseType.UseColor = timeSeriesPhase.UseColor;
            // Init Action by PhaseTrack
            timeLinePhaseType.StartMode = TimelineEditorBaseMethods.SetPhaseModeInstance(timeSeriesPhase.StartMode, timeLinePhaseType.AllStartModes);
            timeLinePhaseType.StopMode = TimelineEditorBaseMethods.SetPhaseModeInstance(timeSeriesPhase.StopMode, timeLinePhaseType.AllStopModes);
            timeLinePhaseType.StartAction = TimelineEditorBaseMethods.GetActionInstance(timeSeriesPhase.StartAction, timeLinePhaseType.AllStartActions);
            timeLinePhaseType.StopAction = TimelineEditorBaseMethods.GetActionInstance(timeSeriesPhase.StopAction, timeLinePhaseType.AllStopActions);
            timeLinePhaseType.StartROISetup = (PhysiologyROISetup)timeSeriesPhase.StartROISetup.Clone();
            timeLinePhaseType.StopROISetup = (PhysiologyROISetup)timeSeriesPhase.StopROISetup.Clone();
            timeLinePhaseType.StartROIParameters = (TimelineEditorROIParameters)timeSeriesPhase.StartROIParameters.Clone();
            timeLinePhaseType.StopROIParameters = (TimelineEditorROIParameters)timeSeriesPhase.StopROIParameters.Clone();

            timeLinePhaseType.TimelineBlockIndex = timeSeriesPhase.TimelineBlockIndex;
            timeLinePhaseType.TimelineControlIndex = timeSeriesPhase.TimelineControlIndex;

            timeLinePhaseType.IsAsLongAsPossible = timeSeriesPhase.IsLongAsPossible;
            timeLinePhaseType.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AddTmp_PropertyChanged);

            timeLinePhaseType.MergeROISetup();

            return timeLinePhaseType;
        }

        private void AddTmp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Reverse of TimeSeriesPhaseToTimeLinePhaseDataType, used when saving. It also copies the
        /// start and stop offsets to block start that OnClosed computes, which the load direction
        /// does not read. It does not copy the experiment start and stop flags, because those are
        /// derived again from block position on the next load.
        /// </summary>
        private TimeSeriesPhase TimeLinePhaseDataTypeToTimeSeriesPhase(TimeLinePhaseDataType timeLinePhaseDataType)
        {
            TimeSeriesPhase timeSeriesPhase = new TimeSeriesPhase();
            timeSeriesPhase.Name = timeLinePhaseDataType.Name;
            timeSeriesPhase.Description = timeLinePhaseDataType.Description;
            timeSeriesPhase.Duration = timeLinePhaseDataType.Duration;
            timeSeriesPhase.DurationUnitLevel = timeLinePhaseDataType.DurationUnitLevel;
            timeSeriesPhase.IsLongAsPossible = timeLinePhaseDataType.IsAsLongAsPossible;
            timeSeriesPhase.UseColor = timeLinePhaseDataType.UseColor;
            timeSeriesPhase.Color = timeLinePhaseDataType.Color;
            timeSeriesPhase.SetStartAction(timeLinePhaseDataType.StartAction);
            timeSeriesPhase.SetStopAction(timeLinePhaseDataType.StopAction);
            timeSeriesPhase.SetStartMode(timeLinePhaseDataType.StartMode);
            timeSeriesPhase.SetStopMode(timeLinePhaseDataType.StopMode);
            timeSeriesPhase.StartROISetup = (PhysiologyROISetup)timeLinePhaseDataType.StartROISetup.Clone();
            timeSeriesPhase.StopROISetup = (PhysiologyROISetup) timeLinePhaseDataType.StopROISetup.Clone();
            timeSeriesPhase.StartROIParameters = (TimelineEditorROIParameters)timeLinePhaseDataType.StartROIParameters.Clone();
            timeSeriesPhase.StopROIParameters = (TimelineEditorROIParameters)timeLinePhaseDataType.StopROIParameters.Clone();
            timeSeriesPhase.TimelineBlockIndex = timeLinePhaseDataType.TimelineBlockIndex;
            timeSeriesPhase.TimelineControlIndex = timeLinePhaseDataType.TimelineControlIndex;
            timeSeriesPhase.StartOffsetToBlockStartInMS = timeLinePhaseDataType.StartOffsetToBlockStartInMs;
            timeSeriesPhase.StopOffsetToBlockStartInMS = timeLinePhaseDataType.StopOffsetToBlockStartInMs;
            timeSeriesPhase.IsStartTimelineBlockPhase = timeLinePhaseDataType.IsStartTimelineBlockPhase;
            timeSeriesPhase.IsStopTimelineBlockPhase = timeLinePhaseDataType.IsStopTimelineBlockPhase;
            return timeSeriesPhase;
        }
        
        /// <summary>
        /// Replaces the view model's PhaseTracks with the phases currently shown. For each timeline
        /// control, children are read from index 1 on; child 0 is not taken as a phase, and
        /// children that are not TimeLinePhaseControl are skipped. Each phase's DataContext is
        /// converted to a TimeSeriesPhase. A control with no phases still adds an empty track, so
        /// the track count equals the control count. Returns without changes when DataContext is
        /// null.
        /// </summary>
        private void SetNewPhaseTracks()
        {
            TimeSeriesViewModel timeSeriesViewModel = (TimeSeriesViewModel)this.DataContext;
            if (timeSeriesViewModel == null) return;
            timeSeriesViewModel.PhaseTracks.Clear();
            int linecount = TimelineContainer.TimeLineControls.Count;
            for (int lineIdx = 0; lineIdx < linecount; lineIdx++)
            {
                TimeSeriesPhaseTrack timeSeriesPhaseTrack = new TimeSeriesPhaseTrack();
                int trackcount = TimelineContainer.TimeLineControls[lineIdx].Children.Count;
                if (trackcount > 1)
                {
                    for (int trackIdx = 1; trackIdx < trackcount; trackIdx++)
                    {
                        Controls.TimeLineEditor.TimeLinePhaseControl timeLinePhaseControl = TimelineContainer.TimeLineControls[lineIdx].Children[trackIdx] as Controls.TimeLineEditor.TimeLinePhaseControl;
                        if (timeLinePhaseControl != null)
                        {
                            Controls.TimeLineEditor.TimeLinePhaseDataType timeLinePhaseDataType = timeLinePhaseControl.DataContext as Controls.TimeLineEditor.TimeLinePhaseDataType;
                            TimeSeriesPhase timeSeriesPhase = TimeLinePhaseDataTypeToTimeSeriesPhase(timeLinePhaseDataType);
                            timeSeriesPhaseTrack.Phases.Add(timeSeriesPhase);
                        }
                    }
                }
                timeSeriesViewModel.PhaseTracks.Add(timeSeriesPhaseTrack);
            }
        }
        /// <summary>
        /// Builds the feedback pre-script and loop script from the view model at the current zoom
        /// and view level. It stores both on the ExperimentFeedbackSetting obtained through
        /// GetOrCreateAdditionalSetting, overwriting them on every close.
        /// </summary>
        private void SetPythonScript()
        {
            TimeSeriesViewModel timeSeriesViewModel = (TimeSeriesViewModel)this.DataContext;
            PythonCommandString pythonCommandString = new PythonCommandString(timeSeriesViewModel, TimelineEditorData.ZoomFactor, TimelineEditorData.TimeLineEditorViewLevel);
            ExperimentFeedbackSetting experimentFeedbackSetting = timeSeriesViewModel.HardwareExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();
            experimentFeedbackSetting.PreScript = pythonCommandString.PerPythonScript;
            experimentFeedbackSetting.LoopScript = pythonCommandString.LoopPythonScript;
        }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }

        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }

        private void ZoomFitToViewButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomFit();
        }
        /// <summary>
        /// Halves the zoom factor, so every phase and block is drawn at half its width; for
        /// example, 10 becomes 5. The redraw sequence matches ZoomFit.
        /// </summary>
        private void ZoomOut()
        {
            double zoomFactor = TimelineEditorData.ZoomFactor / 2;
            TimelineEditorData.ZoomFactor = zoomFactor;
            TimelineEditorData.SetTimelineBlockAndPhase();
            TimelineContainer.ShowTimeLineControls();
            TimelineContainer.UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
            SetNewPhase();
        }

        /// <summary>
        /// Doubles the zoom factor; for example, 10 becomes 20, so a phase 50 wide is redrawn 100
        /// wide.
        /// </summary>
        private void ZoomIn()
        {
            double zoomFactor = TimelineEditorData.ZoomFactor * 2;
            TimelineEditorData.ZoomFactor = zoomFactor;
            TimelineEditorData.SetTimelineBlockAndPhase();
            TimelineContainer.ShowTimeLineControls();
            TimelineContainer.UpdateScaleCycleCtrl(TimelineEditorData.ZoomFactor);
            this.SetNewPhase();
        }

    }
}
