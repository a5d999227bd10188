/*
 * Lays out an editor's timelines in distance units: TimelineControlsData[0] is the main timeline,
 * whose phases are grouped into BlockLocations by their start and stop modes, and later entries
 * hold secondary phases placed inside those blocks. A layout pass first rebuilds the blocks and
 * main phase offsets, then the block-relative offsets of secondary phases, then absolute offsets
 * from each block's start, and finally raises a change event. The ResetSubPhase and Valid methods
 * shift or check secondary phases when a main phase's start or stop mode changes. ZoomFactor, the
 * view level and the cycle time from TimeSeriesViewModel drive every conversion between distance
 * and time.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System;
using ZenTheme = Zenlelio.Micro.CoreControls.Themes.ZenTheme;
using Color=System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    /// <summary>
    /// Holds the editable layout state for all timelines and implements ICloneable by building a
    /// new instance property by property. Change notifications go out through
    /// OnRoutedPropertyChanged under the names TimelineControlsDataChanged,
    /// TimeLineEditorViewLevelChanged and TimelineBlockDataChanged, so listeners must match those
    /// exact strings.
    /// </summary>
    public class TimelineEditorDataType : BindableObject, ICloneable
    {
        #region members
        // current timeline 
        private ObservableCollection<TimelineControlDataType> timelineControlsData;
        private int blockGapUnitNum = 69; // the space width of the gap in the block
        /// <summary>
        /// Scale between time and distance that is passed, together with the view level, to every
        /// conversion in TimelineEditorBaseMethods. It starts at 1, and the setter keeps it between
        /// the two bounds that follow.
        /// </summary>
        private double zoomFactor = 1;
        /// <summary>
        /// Clamp bounds for ZoomFactor. A requested 0 or a negative value is stored as 1E-12, and
        /// anything above 1E+12 is stored as 1E+12.
        /// </summary>
        private double minZoomFactor = 1E-12;
        private double maxZoomFactor = 1E+12;
        /// <summary>
        /// The unit the editor currently measures in. A new instance always starts in Milliseconds,
        /// and Clone depends on that when it copies the source level through the property setter.
        /// </summary>
        private TimeUnitExtended timeLineEditorViewLevel = TimeUnitExtended.ms;
        # endregion private members

        #region resource
        /// <summary>
        /// Created once for the type: a new theme instance is built and only its resource
        /// dictionary is kept, and every brush below is read from it by key during static
        /// initialization. Each lookup uses as, so a missing key or a resource of another type
        /// leaves that brush null.
        /// </summary>
        private static readonly ResourceDictionary Resource = new ZenTheme().Resources;
        # endregion resource

        # region resourceinfo
        /// <summary>
        /// Layout sizes, margins and thresholds shared by every instance. Being static readonly,
        /// they are fixed once the type initializes and cannot be changed per editor.
        /// </summary>
        public static readonly double TimelineContainerBorderThickness=1;

        public static readonly double TimelineContainerPanelMarginLeft = 2;
        public static readonly double TimelineContainerPanelMarginTop = 0;
        public static readonly double TimelineContainerPanelMarginRight = 2;
        public static readonly double TimelineContainerPanelMarginBottom = 10;
        public static readonly SolidColorBrush TimelineContainerLayer1Brush = Resource["Timeline_Container_Layer1"] as SolidColorBrush;

        public static readonly SolidColorBrush TimelineHatchingBrush = Resource["Timeline_Hatching"] as SolidColorBrush;

        public static readonly double TimelineControlHeight = 35;
        public static readonly double FirstTimelineControlMarginTop = 1;
        public static readonly double TimelineControlIndicatorThickness = 3;
        public static readonly double TimelineControlIndicatorThreshold = 10;
        public static readonly double TimelineControlPanelMarginLeft = 1;
        public static readonly double TimelineControlPanelMarginTop = 0;
        public static readonly double TimelineControlPanelMarginRight = 2;
        public static readonly double TimelineControlPanelMarginBottom = 0;
        public static readonly double TimeLineControlBorderMarginLeft = 0;
        public static readonly double TimeLineControlBorderMarginTop = 0;
        public static readonly double TimeLineControlBorderMarginRight = 0;
        public static readonly double TimeLineControlBorderMarginBottom = 5;
        public static readonly double TimeLineControlStackPanelDefaultWidth = 500;

        /// <summary>
        /// The position and resize indicator brushes are built from an RGB literal instead of a
        /// theme key, so they keep the same color whatever theme resources are loaded.
        /// </summary>
        public static readonly SolidColorBrush TimeLinePhasePositionIndicatorBrush = new SolidColorBrush(Color.FromRgb(143, 068, 170));
        public static readonly double TimeLinePhasePositionIndicatorThickness = 2;
        public static readonly double TimeLinePhaseShowPositionIndicatorThreshold = 100;
        public static readonly SolidColorBrush TimeLinePhaseResizeIndictorBrush = new SolidColorBrush(Color.FromRgb(143, 068, 170));

        public static readonly SolidColorBrush TimeLinePhaseLayer1Brush = Resource["Timeline_Phase_Default_Layer1"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseLayer2Brush = Resource["Timeline_Phase_Default_Layer2"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseLayer3Brush = Resource["Timeline_Phase_Default_Layer3"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseLayer4Brush = Resource["Timeline_Phase_Default_Layer4"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseLayer5Brush = Resource["Timeline_Phase_Default_Layer5"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseLayer6Brush = Resource["Timeline_Phase_Default_Layer6"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseLayer7Brush = Resource["Timeline_Phase_Default_Layer7"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseText1Brush = Resource["Timeline_Phase_Default_Text1"] as SolidColorBrush;
        public static readonly SolidColorBrush TimeLinePhaseText2Brush = Resource["Timeline_Phase_Default_Text2"] as SolidColorBrush;
        public static readonly double TimelinePhaseHeight = 24;
        public static readonly double TimelinePhaseMarginTop = 11;
        public static readonly double TimelinePhaseIndicatorThickness = 1;

        /// <summary>
        /// Read once through Localizer when the type initializes, so this name keeps the value it
        /// had at that moment for the rest of the process.
        /// </summary>
        public static readonly string NewPhaseName = Localizer.Instance.GetGroupedString("TimelineEditorWindow", "NewPhase", "New phase");
        public static readonly double PhaseMaxWidth = 9999999.0;
        public static readonly double PhaseMinDurationInCycle = 1;
        public static readonly double TimeLinePhaseResizelIndicatorWidth = 6;
        public static readonly double TimeLinePhaseColorIndicatorWidth = 3;
        public static readonly double TimeLinePhaseShowFlagThreshold = 10;

        public static readonly double TimeLinePhaseDefaultTimeMS = 1.0;

        public static readonly double TimeScaleBorderMarginLeft = 2;
        public static readonly double TimeScaleBorderMarginTop = 0;
        public static readonly double TimeScaleBorderMarginRight = 2;
        public static readonly double TimeScaleBorderMarginBottom = 8;
        public static readonly double TimeScalePanelMarginLeft = 2;
        public static readonly double TimeScalePanelMarginTop = 0;
        public static readonly double TimeScalePanelMarginRight = 2;
        public static readonly double TimeScalePanelMarginBottom = 0;

        public static readonly SolidColorBrush TimelineScaleLayer1Brush = Resource["Timeline_Scale_Layer1"] as SolidColorBrush;
        public static readonly SolidColorBrush TimelineScaleText1Brush = Resource["Timeline_Scale_Text1"] as SolidColorBrush;
        public static readonly SolidColorBrush TimelineScaleLayer2Brush = Resource["Timeline_Scale_Layer2"] as SolidColorBrush;
        public static readonly SolidColorBrush TimelineScaleText2Brush = Resource["Timeline_Scale_Text2"] as SolidColorBrush;

        public static readonly double TimeScaleTicksThickness = 1;
        public static readonly int TimeScaleSmallScaleBarHeight = 3;
        public static readonly int TimeScaleMiddleScaleBarHeight = 6;
        public static readonly int TimeScaleLargeScaleBarHeight = 19;
        public static readonly int TimeScaleRectangleHeight = 19;

        public static readonly double TimeCycleBorderMarginLeft = 2;
        public static readonly double TimeCycleBorderMarginTop = 0;
        public static readonly double TimeCycleBorderMarginRight = 2;
        public static readonly double TimeCycleBorderMarginBottom = 8;
        public static readonly double TimeCyclePanelMarginLeft = 2;
        public static readonly double TimeCyclePanelMarginTop = 0;
        public static readonly double TimeCyclePanelMarginRight = 2;
        public static readonly double TimeCyclePanelMarginBottom = 0;

        public static readonly double TimeCycleTicksThickness = 1;
        public static readonly SolidColorBrush TimelineCycleLayer2Brush = Resource["Timeline_Cycle_Layer2"] as SolidColorBrush;
        public static readonly int TimeCycleBarHeight = 7;
        public static readonly int TimeCycleRectangleHeight = 13;

        public static readonly double TimelineBlockArrowBorderWidth = 1;
        public static readonly double TimelineBlockArrowWidth = 5;
        public static readonly double TimelineBlockArrowHeight = 12;
        public static readonly double TimelineBlockTextBorderWithArrow = 3;
        #endregion resourceinfo

        #region brushes for the timeline block arrow render
        public static readonly SolidColorBrush TimeLineBlockArrowBrush = Resource["Timeline_Phase_Default_Arrow"] as SolidColorBrush;
        #endregion

        #region BlockGapUnitNum
        /// <summary>
        /// Gap width between neighbouring blocks, read through BlockGapWidth. Changing it moves
        /// nothing by itself; InitBlockAndPhaseLocations adds the gap only when the blocks are
        /// rebuilt, and the ResetSubPhase methods read it when they shift phases.
        /// </summary>
        public int BlockGapUnitNum
        {
            get { return blockGapUnitNum; }
            set { blockGapUnitNum = value; }
        }
        #endregion
	
        #region ZoomFactor
        /// <summary>
        /// The setter clamps the value, stores it and pushes it to every phase through
        /// UpdateZoomFactor. It does not rebuild blocks or move offsets, and it raises no change
        /// event of its own. Example: setting 5E+12 stores 1E+12, and each phase's ZoomFactor
        /// becomes 1E+12. The getter turns a stored 0 back into 1 before returning it.
        /// </summary>
        public double ZoomFactor
        {
            get 
            {
                if (zoomFactor == 0)
                {
                    zoomFactor = 1;
                }
                return zoomFactor; 
            }
            set 
            { 
                if(value < minZoomFactor){
                    value = minZoomFactor;
                }
                if(value > maxZoomFactor){
                    value = maxZoomFactor;
                }

                zoomFactor = value;
                //if zoomFactor = 0, set it to default 1
                if (zoomFactor == 0)
                {
                    zoomFactor = 1;
                }
                UpdateZoomFactor();
            }
        }
	
        #endregion
		
        #region TimelineEditorViewLevel
        /// <summary>
        /// Order matters. The zoom factor is rescaled and the offsets are converted while the field
        /// still holds the old unit, because both helpers need the old and the new unit. Only then
        /// is the field replaced, pushed to every phase, the blocks rebuilt and
        /// TimeLineEditorViewLevelChanged raised. SetZoomFactorWhenViewLevelChanged reads the cycle
        /// time from TimeSeriesViewModel on every set, so that property must be assigned first.
        /// Setting the unit already in use still runs the rebuild and raises the event.
        /// </summary>
        public TimeUnitExtended TimeLineEditorViewLevel
        {
            get { return timeLineEditorViewLevel; }
            set 
            {
                SetZoomFactorWhenViewLevelChanged(timeLineEditorViewLevel, value);
                ConvertPhaseExperimentBlockOffset(timeLineEditorViewLevel, value);
                timeLineEditorViewLevel = value;
                UpdateViewLevel();
                SetTimelineBlockAndPhase();
                OnRoutedPropertyChanged("TimeLineEditorViewLevelChanged", this);
            }
        }
        #endregion

        #region timelineControlsData
        /// <summary>
        /// The getter creates an empty collection on first read, so callers never receive null. The
        /// setter replaces the whole collection and copies the current view level and zoom factor
        /// into its phases, but it does not rebuild BlockLocations; SetTimelineBlockAndPhase must
        /// run afterwards for the new phases to be laid out. Index 0 is treated everywhere as the
        /// main timeline.
        /// </summary>
        public ObservableCollection<TimelineControlDataType> TimelineControlsData
        {
            get 
            {
                if (timelineControlsData == null)
                {
                    timelineControlsData = new ObservableCollection<TimelineControlDataType>();
                }
                return timelineControlsData; 
            }
            set 
            {
                timelineControlsData = value;
                UpdateViewLevel();
                UpdateZoomFactor();
            }
        }
        #endregion

        #region BlockLoactions
        /// <summary>
        /// Blocks of the main timeline in order, each with absolute start and stop offsets in
        /// distance units; a phase's TimelineBlockIndex indexes into this list. It stays null until
        /// the first rebuild, and every rebuild assigns a new collection, so references to an older
        /// collection held elsewhere stop seeing updates.
        /// </summary>
        public ObservableCollection<TimeLineBlockData> BlockLocations { get; set; }
        #endregion BlockLoactions

        #region TimeSeriesViewModel
        /// <summary>
        /// Supplies the cycle time in milliseconds used by Cycles conversions and the first and
        /// last experiment block flags. It is shared by reference, including with clones.
        /// </summary>
        public ViewModels.TimeSeriesViewModel TimeSeriesViewModel { get; set; }
        #endregion

        #region BlockGapWidth
        /// <summary>
        /// The gap is used as a distance as it stands, independent of ZoomFactor and the view
        /// level. With the default of 69, consecutive blocks are always 69 units apart in layout
        /// distance.
        /// </summary>
        public double BlockGapWidth
        {
            get 
            {
                return BlockGapUnitNum;
            }
        }
        #endregion

        /// <summary>
        /// deep copy 
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The new instance starts in Milliseconds with zoom 1. TimeSeriesViewModel is assigned
            // before the view level because the level setter reads the cycle time from it. That
            // setter also rescales the zoom from Milliseconds to the copied unit, so ZoomFactor is
            // assigned a second time to restore the source value. Example: a source at Seconds
            // with zoom 2000 gives 2000 after the first set, 2,000,000 after the level set and
            // 2000 again after the second set.
            TimelineEditorDataType returnValue = new TimelineEditorDataType();
            returnValue.BlockGapUnitNum = this.BlockGapUnitNum;
            returnValue.ZoomFactor = this.ZoomFactor;
            returnValue.TimeSeriesViewModel = this.TimeSeriesViewModel;
            returnValue.TimeLineEditorViewLevel = this.TimeLineEditorViewLevel;
            returnValue.ZoomFactor = this.ZoomFactor;
            // These collections replace the empty block list the level setter just built, and each
            // item is added as the result of its own Clone.
            returnValue.TimelineControlsData = new ObservableCollection<TimelineControlDataType>();
            foreach (TimelineControlDataType param in this.TimelineControlsData)
            {
                returnValue.TimelineControlsData.Add((TimelineControlDataType)param.Clone());
            }
            returnValue.BlockLocations = new ObservableCollection<TimeLineBlockData>();
            // Iterating the source blocks requires that the source has been laid out at least
            // once, since BlockLocations is null before the first rebuild.
            foreach (TimeLineBlockData param in this.BlockLocations)
            {
                returnValue.BlockLocations.Add((TimeLineBlockData)param.Clone());
            }
            return returnValue;
        }

        /// <summary>
        /// if you modify the phase start mode or stop mode, you must use this method to update the timeline block structure
        /// </summary>
        public void SetTimelineBlockAndPhase()
        {
            // Runs the full layout pass in the order each step needs. Blocks and main phase
            // offsets come first, then secondary phases relative to their existing block index,
            // then absolute offsets for every phase from its block start, then the experiment
            // start and stop flags, and finally TimelineControlsDataChanged. Secondary phases keep
            // the TimelineBlockIndex they already have; UpdateTimelineBlockAndPhase is the variant
            // that reassigns it.
            InitBlockAndPhaseLocations();
            SetPhaseBlockOffsetInNoMainTimeline();
            SetPhaseExperimentBlockOffset();
            IdentifyFirstLastExperimentPhase();
            OnRoutedPropertyChanged("TimelineControlsDataChanged", this);
        }

        /// <summary>
        /// Same pass as SetTimelineBlockAndPhase, except that after the blocks are rebuilt each
        /// secondary phase is moved to the first block that fully contains its current absolute
        /// offsets, before its relative offsets are recomputed. Containment is judged on the
        /// previous absolute offsets, because SetPhaseExperimentBlockOffset refreshes them only
        /// later in the pass.
        /// </summary>
        public void UpdateTimelineBlockAndPhase()
        {
            InitBlockAndPhaseLocations();
            UpdatePhaseBlockIndexInNoMainTimeline();
            SetPhaseBlockOffsetInNoMainTimeline();
            SetPhaseExperimentBlockOffset();
            IdentifyFirstLastExperimentPhase();
            OnRoutedPropertyChanged("TimelineControlsDataChanged", this);
        }

        /// <summary>
        /// Lighter pass that rebuilds the blocks and repositions only main timeline phases.
        /// Secondary phases keep their current absolute offsets and are not recomputed against the
        /// new blocks.
        /// </summary>
        public void UpdateTimelineBlockToShowMistake()
        {
            InitBlockAndPhaseLocations();
            SetMainControlPhaseExperimentBlockOffset();
            OnRoutedPropertyChanged("TimelineControlsDataChanged", this);
        }

        /// <summary>
        /// Returns nothing. It fills StartOffsetToBlockStartInMs and StopOffsetToBlockStartInMs on
        /// every phase of every timeline by converting the block-relative distances with the
        /// current view level, zoom and cycle time. The relative offsets must already be current,
        /// so it belongs after a layout pass. The cycle time is read again for each phase.
        /// </summary>
        public void GetPhaseOffsetToBlockStartInMs()
        {
            double tempCyleTime;
            foreach (TimelineControlDataType timelineControl in this.TimelineControlsData)
            {
                foreach (TimeLinePhaseDataType phaseData in timelineControl.TimelinePhaseData)
                {
                    tempCyleTime = TimeSeriesViewModel.GetCycleTimeMS();
                    phaseData.StartOffsetToBlockStartInMs = TimelineEditorBaseMethods.ConvertDistanceToMS(phaseData.StartOffsetToBlockStart,
                        TimeLineEditorViewLevel, ZoomFactor, tempCyleTime);
                    phaseData.StopOffsetToBlockStartInMs = TimelineEditorBaseMethods.ConvertDistanceToMS(phaseData.StopOffsetToBlockStart,
                         TimeLineEditorViewLevel, ZoomFactor, tempCyleTime);
                }
            }
        }

        /// <summary>
        /// For every phase whose stop mode is AfterDelay, rewrites the stop delay as the phase
        /// duration plus the start delay when the start mode is also AfterDelay; with any other
        /// start mode, only the duration is used. Both are taken to milliseconds with the current
        /// cycle time, and the sum is expressed in the stop delay's own unit. Example: a 2 s start
        /// delay and a 3 s duration sum to 5000 ms, which is stored as 5 when the stop delay is in
        /// seconds.
        /// </summary>
        public void UpdateStopDelayWhenDurationChanged()
        {
            int phaseCount;
            foreach (TimelineControlDataType timelineControl in this.TimelineControlsData)
            {
                phaseCount = timelineControl.TimelinePhaseData.Count;
                if (phaseCount > 0)
                {
                    for (int index = 0; index < phaseCount; index++)
                    {
                        TimeLinePhaseDataType phaseData = timelineControl.TimelinePhaseData[index];
                        if (phaseData.StopMode is TimeLineEditorPhaseModeAfterDelay)
                        {
                            double startDelayInMs = 0;
                            double currentCycleTimeInMs = TimeSeriesViewModel.GetCycleTimeMS();
                            if (phaseData.StartMode is TimeLineEditorPhaseModeAfterDelay)
                            {
                                TimeLineEditorPhaseModeAfterDelay startModeAfterDelay = phaseData.StartMode as TimeLineEditorPhaseModeAfterDelay;
                                startDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(startModeAfterDelay.DelayUnitLevel,
                                    startModeAfterDelay.Delay, currentCycleTimeInMs);
                            }
                            double tempTotalTime = TimelineEditorBaseMethods.GetTimeSpanInMs(phaseData.DurationUnitLevel,
                                phaseData.Duration, currentCycleTimeInMs);
                            TimeLineEditorPhaseModeAfterDelay stopModeAfterDelay = phaseData.StopMode as TimeLineEditorPhaseModeAfterDelay;
                            double totalCountTime = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(tempTotalTime + startDelayInMs,
                                stopModeAfterDelay.DelayUnitLevel, currentCycleTimeInMs);
                            stopModeAfterDelay.Delay = totalCountTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// when user is changing the phase start mode, validate the new start mode
        /// </summary>
        public bool ValidStartModeFromDelayOrPreviousToTriggerOrTemperatureOrExperimentStart(TimeLinePhaseDataType phaseData,
            TimeLineEditorPhaseMode oldStartMode)
        {   
            // Only a main timeline phase is checked, and only when secondary timelines exist;
            // otherwise any change is accepted. The old start mode gives the space that preceded
            // the phase: its delay converted to distance for AfterDelay, or zero for
            // OnPreviousPhaseStop. Any other old mode rejects the change outright. The range from
            // the phase start minus that delay up to the phase start is then tested against every
            // secondary phase.
            int timelineControlCount = this.TimelineControlsData.Count;
            double phaseDelay;
            if ((timelineControlCount > 1) && phaseData.IsMainTimelinePhase)
            {
                TimeLineEditorPhaseModeAfterDelay afterDelayMode = oldStartMode as TimeLineEditorPhaseModeAfterDelay;
                TimeLineEditorPhaseModeOnPreviousPhaseStop previousToStopMode = oldStartMode as TimeLineEditorPhaseModeOnPreviousPhaseStop;
                if (afterDelayMode != null)
                {
                    double tempCycleTimeInMs = TimeSeriesViewModel.GetCycleTimeMS();
                    double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(afterDelayMode.DelayUnitLevel,
                        afterDelayMode.Delay, tempCycleTimeInMs);
                    phaseDelay = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDelayInMs),
                        TimeLineEditorViewLevel, ZoomFactor, tempCycleTimeInMs);
                }
                else if (previousToStopMode != null)
                {
                    phaseDelay = 0;
                }
                else
                {
                    return false;
                }
                //check newphase doesn't interlock with other phase.
                double phaseStopBlockOffset = phaseData.StartExperimentBlockOffset - phaseDelay;
                double phaseStartBlockOffset = phaseData.StartExperimentBlockOffset;
                for (int index = 1; index < timelineControlCount; index++)
                {
                    foreach (TimeLinePhaseDataType tempPhaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if (phaseDelay == 0)
                        {
                            if ((tempPhaseData.StartExperimentBlockOffset < phaseStartBlockOffset) &&
                                (tempPhaseData.StopExperimentBlockOffset > phaseStartBlockOffset))
                            {
                                return false;
                            }
                        }
                        else if (!((tempPhaseData.StartExperimentBlockOffset < phaseStopBlockOffset) &&
                            (tempPhaseData.StopExperimentBlockOffset <= phaseStopBlockOffset)))
                        {
                            if (!((tempPhaseData.StartExperimentBlockOffset > phaseStartBlockOffset) &&
                                (tempPhaseData.StopExperimentBlockOffset > phaseStartBlockOffset)))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// when user is changing the phase start mode, validate the new start mode
        /// </summary>
        public bool ValidStartModeFromDelayToPreviousPhaseStop(TimeLinePhaseDataType phaseData,
            TimeLineEditorPhaseMode oldStartMode)
        {
            //check newphase doesn't interlock with other control block.
            int timelineControlCount = this.TimelineControlsData.Count;
            // Only an old AfterDelay start matters. Its delay sits inside the block, so the change
            // is rejected when a secondary phase in the same block ends less than that delay
            // distance before the block stop. Example: block stop 239 and delay 20; a secondary
            // phase ending at 230 leaves 9 < 20 and fails, while one ending at 215 leaves 24 and
            // passes. Any other old mode, a secondary phase, or a single timeline always passes.
            if ((timelineControlCount > 1) && phaseData.IsMainTimelinePhase)
            {
                TimeLineEditorPhaseModeAfterDelay afterDelayMode = oldStartMode as TimeLineEditorPhaseModeAfterDelay;
                if (afterDelayMode != null)
                {
                    double tempCycleTimeInMs = TimeSeriesViewModel.GetCycleTimeMS();
                    double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(afterDelayMode.DelayUnitLevel,
                        afterDelayMode.Delay, tempCycleTimeInMs);
                    double phaseDelay = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDelayInMs),
                        TimeLineEditorViewLevel, ZoomFactor, tempCycleTimeInMs);
                    for (int index = 1; index < timelineControlCount; index++)
                    {
                        foreach (TimeLinePhaseDataType tempPhaseData in TimelineControlsData[index].TimelinePhaseData)
                        {
                            if ((tempPhaseData.TimelineBlockIndex == phaseData.TimelineBlockIndex) &&
                                ((BlockLocations[tempPhaseData.TimelineBlockIndex].StopExperimentBlockOffset - tempPhaseData.StopExperimentBlockOffset)
                                <phaseDelay))
                            {
                               return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// when the startMode change from after previous phase stop mode to other mode,
        /// we need to reset the other timeline sub phase
        /// <see cref="Zenlelio.Micro.Acquisition.CoreControls.TimeLineEditor.TimelineControlViewModel.StartModeFromDelayToPreviousPhaseStop">
        /// the pairing method
        /// </see>
        /// </summary>
        public void ResetSubPhaseWhenStartModeAfterDelayOrPreviousToTriggerOrTemperature(TimeLinePhaseDataType startModeChangedPhase)
        {
            // Handles a main phase whose start mode moves away from AfterDelay or
            // OnPreviousPhaseStop, after which InitBlockAndPhaseLocations makes it open a new
            // block. The old mode, looked up by its previous display name, gives the space that
            // preceded the phase: the delay distance for AfterDelay, or zero for
            // OnPreviousPhaseStop. Any other old mode returns without changes. The new block puts
            // BlockGapWidth where that delay was, so the shift below uses the gap minus the delay.
            if (startModeChangedPhase == null)
            {
                return;
            }
            int timelineControlCount = this.TimelineControlsData.Count;
            if ((timelineControlCount > 1) && startModeChangedPhase.IsMainTimelinePhase)
            {
                TimeLineEditorPhaseMode oldMode = startModeChangedPhase.
                    GetPhaseStartModeByDisplaceName(startModeChangedPhase.StartModeDisplaceNameOldName);
                double phaseDelay;
                TimeLineEditorPhaseModeAfterDelay afterDelayMode = oldMode as TimeLineEditorPhaseModeAfterDelay;
                TimeLineEditorPhaseModeOnPreviousPhaseStop previousToStopMode = oldMode as TimeLineEditorPhaseModeOnPreviousPhaseStop;
                if (afterDelayMode != null)
                {
                    double tempCycleTimeInMs = TimeSeriesViewModel.GetCycleTimeMS();
                    double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(afterDelayMode.DelayUnitLevel, 
                        afterDelayMode.Delay, tempCycleTimeInMs);
                    phaseDelay = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDelayInMs),
                        TimeLineEditorViewLevel, ZoomFactor, tempCycleTimeInMs);
                }
                else if (previousToStopMode != null)
                {
                    phaseDelay = 0;
                }
                else
                {
                    return;
                }
                // Example: gap 69 and an old delay distance of 20 give 49. A secondary phase
                // starting at 300 in the changed block moves to 349, and one starting at 500 in
                // a later block moves by the same 49 to 549.
                double phaseDelayToBlock = BlockGapWidth - phaseDelay;
                for (int index = 1; index < timelineControlCount; index++)
                {
                    // The first secondary phase at or after the changed phase gets a delay equal
                    // to its distance from the changed phase's start. That distance is measured
                    // before the shifts below are applied.
                    TimeLinePhaseDataType firstPhase =
                        GetTheFirstPhaseAfterInSameBlock(TimelineControlsData[index],
                        startModeChangedPhase.StartExperimentBlockOffset,
                        startModeChangedPhase.TimelineBlockIndex);
                    if (firstPhase != null)
                    {
                        double phaseStart2StopMode = firstPhase.StartExperimentBlockOffset - startModeChangedPhase.StartExperimentBlockOffset;
                        firstPhase.SetPhaseDelayByStartAndStopMode(phaseStart2StopMode);
                    }
                    // Phases in earlier blocks, and phases that start before the changed phase in
                    // its own block, are left where they are.
                    foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if (phaseData.TimelineBlockIndex > startModeChangedPhase.TimelineBlockIndex)
                        {
                            phaseData.StartExperimentBlockOffset += phaseDelayToBlock;
                            phaseData.StopExperimentBlockOffset += phaseDelayToBlock;
                        }
                        if ((phaseData.TimelineBlockIndex == startModeChangedPhase.TimelineBlockIndex)
                            && (phaseData.StartExperimentBlockOffset >=startModeChangedPhase.StartExperimentBlockOffset))
                        {
                            phaseData.StartExperimentBlockOffset += phaseDelayToBlock;
                            phaseData.StopExperimentBlockOffset += phaseDelayToBlock;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// The opposite case: the main phase now joins the previous block, so the gap before its
        /// block disappears. For each secondary timeline, when the changed phase is not in block 0,
        /// the first secondary phase at or after it gets a new delay that also covers the room left
        /// at the end of the previous block. Then every secondary phase in the changed block or
        /// later moves left by BlockGapWidth.
        /// </summary>
        public void ResetSubPhaseWhenStartModeOtherToDelayOrPrevious(TimeLinePhaseDataType startModeChangedPhase)
        {
            if (startModeChangedPhase == null)
            {
                return;
            }
            int timelineControlCount = this.TimelineControlsData.Count;
            if ((timelineControlCount > 1) && startModeChangedPhase.IsMainTimelinePhase)
            {
                for (int index=1; index < timelineControlCount; index ++)
                {
                    // In block 0 there is no previous block to measure against, so no delay is
                    // recomputed, yet the leftward shift below still runs.
                    if (startModeChangedPhase.TimelineBlockIndex > 0)
                    {
                        TimeLinePhaseDataType thePhaseUpdateStartMode = GetTheFirstPhaseAfterInSameBlock(TimelineControlsData[index],
                        startModeChangedPhase.StartExperimentBlockOffset,
                        startModeChangedPhase.TimelineBlockIndex);
                        if (thePhaseUpdateStartMode != null)
                        {
                            double startDelay = thePhaseUpdateStartMode.GetPhaseDelayOfPhaseModeAfterDelay();
                            TimeLinePhaseDataType lastPhaseInPreviousBlock = GetTheLastPhaseInOneBlock(TimelineControlsData[index], 
                                startModeChangedPhase.TimelineBlockIndex - 1);
                            // Example: a previous block at 69..239 whose last secondary phase ends
                            // at 200, followed by an AfterDelay phase with delay 15, gives 15 +
                            // 239 - 200 = 54. With no secondary phase in the previous block, the
                            // whole block width is added instead, giving 15 + 170 = 185. If the
                            // following phase does not start AfterDelay, the value passed is 0.
                            double totalStart2StopDistance = 0;
                            if (lastPhaseInPreviousBlock == null)
                            {
                                //if no phase in the previous block, so after delay start phase will be the first phase of this block
                                if (thePhaseUpdateStartMode.StartMode is TimeLineEditorPhaseModeAfterDelay)
                                {
                                    totalStart2StopDistance = startDelay + BlockLocations[startModeChangedPhase.TimelineBlockIndex - 1].StopExperimentBlockOffset
                                        - BlockLocations[startModeChangedPhase.TimelineBlockIndex - 1].StartExperimentBlockOffset;
                                }
                            }
                            else
                            {
                                if (thePhaseUpdateStartMode.StartMode is TimeLineEditorPhaseModeAfterDelay)
                                {
                                    totalStart2StopDistance = startDelay + BlockLocations[startModeChangedPhase.TimelineBlockIndex - 1].StopExperimentBlockOffset
                                        - lastPhaseInPreviousBlock.StopExperimentBlockOffset;
                                }
                            }
                            thePhaseUpdateStartMode.SetPhaseDelayByStartAndStopMode(totalStart2StopDistance);

                         }
                    }
                    // The shift starts at the changed block itself. The opposite case above shifts
                    // later blocks only from the next block on.
                    foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if (phaseData.TimelineBlockIndex >= startModeChangedPhase.TimelineBlockIndex)
                        {
                            phaseData.StartExperimentBlockOffset -= BlockGapWidth;
                            phaseData.StopExperimentBlockOffset -= BlockGapWidth;
                        }
                    }
                }    
            }
            
        }

        /// <summary>
        /// Both modes keep the main phase inside its block, but its delay space is gone. Only an
        /// old AfterDelay start triggers anything: secondary phases in all later blocks shift left
        /// by the old delay converted to distance, and phases in the changed phase's own block stay
        /// put. Example: an old delay worth 20 units moves a later phase from 400..430 to 380..410.
        /// </summary>
        public void ResetSubPhaseWhenAfterDelayStartModeToPreviousPhaseStop(TimeLinePhaseDataType startModeChangedPhase)
        {
            if (startModeChangedPhase == null)
            {
                return;
            }
            int timelineControlCount = this.TimelineControlsData.Count;
            if ((timelineControlCount > 1) && startModeChangedPhase.IsMainTimelinePhase)
            {
                TimeLineEditorPhaseMode oldMode = startModeChangedPhase.
                    GetPhaseStartModeByDisplaceName(startModeChangedPhase.StartModeDisplaceNameOldName);
                if (oldMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    TimeLineEditorPhaseModeAfterDelay afterDelayMode = oldMode as TimeLineEditorPhaseModeAfterDelay;
                    double tempCycleTimeInMs = TimeSeriesViewModel.GetCycleTimeMS();
                    double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(afterDelayMode.DelayUnitLevel,
                        afterDelayMode.Delay, tempCycleTimeInMs);
                    double phaseDelay = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDelayInMs),
                        TimeLineEditorViewLevel, ZoomFactor, tempCycleTimeInMs);
                    for (int index = 1; index < timelineControlCount; index++)
                    {
                        foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[index].TimelinePhaseData)
                        {
                            if (phaseData.TimelineBlockIndex > startModeChangedPhase.TimelineBlockIndex)
                            {
                                phaseData.StartExperimentBlockOffset -= phaseDelay;
                                phaseData.StopExperimentBlockOffset -= phaseDelay;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  when user is changing the phase stop mode, validate the new stop mode
        /// </summary>
        public bool ValidStopModeFromDelayOrPreviousToTriggerOrTemperatureOrExperimentStart(TimeLinePhaseDataType phaseData,
            TimeLineEditorPhaseMode oldStartMode)
        {
            //check newphase doesn't interlock with other phase.
            int timelineControlCount = this.TimelineControlsData.Count;
            // Under the new mode the main phase's stop ends its block, so the change is rejected
            // when any secondary phase spans across that stop offset. Example: with a main stop at
            // 239, a secondary phase at 200..260 fails, while ones at 200..239 or 239..260 pass
            // because both comparisons are strict.
            if ((timelineControlCount > 1) && phaseData.IsMainTimelinePhase)
            {
                double phaseStopBlockOffset = phaseData.StopExperimentBlockOffset;
                for (int index = 1; index < timelineControlCount; index++)
                {
                    foreach (TimeLinePhaseDataType tempPhaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if ((tempPhaseData.StartExperimentBlockOffset < phaseStopBlockOffset) &&
                            (tempPhaseData.StopExperimentBlockOffset > phaseStopBlockOffset))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        ///  when stopMode change from PhaseModeAfterDelay and PhaseModeOnPreviousPhaseStop to other modes,
        /// we need to reset other control phases.
        /// the paring method: <seealso 
        /// cref="Zenlelio.Micro.Acquisition.CoreControls.TimeLineEditor.TimelineControlViewModel.StopModeFromDelayOrPreviousToTriggerOrTemperatureOrExperimentStart">
        /// </summary>
        public void ResetSubPhaseWhenStopModeAfterDelayOrPreviousToOtherMode(TimeLinePhaseDataType stopModeChangedPhase)
        {
            // A conditional stop now ends the main phase's block, and the next block starts
            // BlockGapWidth later. Before anything moves, the first secondary phase at or after
            // that stop gets a delay equal to its distance from the stop. Example: a stop at 239
            // and a following secondary phase at 250 give a delay of 11, and the phase then moves
            // to 319 with the default gap.
            if (stopModeChangedPhase == null)
            {
                return;
            }
            int timelineControlCount = this.TimelineControlsData.Count;
            if ((timelineControlCount > 1) && stopModeChangedPhase.IsMainTimelinePhase)
            {
                // Unlike the start-mode case, no delay is subtracted here. Same-block phases at or
                // after the stop move by the full gap but keep their TimelineBlockIndex;
                // UpdateTimelineBlockAndPhase later reassigns indices by containment.
                double phaseDelayToBlock =BlockGapWidth;
                for (int index = 1; index < timelineControlCount; index++)
                {
                    TimeLinePhaseDataType firstPhase =
                        GetTheFirstPhaseAfterInSameBlock(TimelineControlsData[index],
                        stopModeChangedPhase.StopExperimentBlockOffset,
                        stopModeChangedPhase.TimelineBlockIndex);
                    if (firstPhase != null)
                    {
                        double phaseStart2StopMode = firstPhase.StartExperimentBlockOffset - stopModeChangedPhase.StopExperimentBlockOffset;
                        firstPhase.SetPhaseDelayByStartAndStopMode(phaseStart2StopMode);
                    }
                    foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if (phaseData.TimelineBlockIndex > stopModeChangedPhase.TimelineBlockIndex)
                        {
                            phaseData.StartExperimentBlockOffset += BlockGapWidth;
                            phaseData.StopExperimentBlockOffset += BlockGapWidth;
                        }
                        if ((phaseData.TimelineBlockIndex == stopModeChangedPhase.TimelineBlockIndex)
                            && (phaseData.StartExperimentBlockOffset >= stopModeChangedPhase.StopExperimentBlockOffset))
                        {
                            phaseData.StartExperimentBlockOffset += phaseDelayToBlock;
                            phaseData.StopExperimentBlockOffset += phaseDelayToBlock;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The next block now merges into this one, so every secondary phase in a later block
        /// shifts left by BlockGapWidth. Before that, the first secondary phase of the next block
        /// gets a delay that also covers the room between this block's last secondary stop and the
        /// block stop, or the whole block width when this block has no secondary phase. Example:
        /// block 69..239, last secondary stop 230, next phase AfterDelay with delay 5 gives 5 + 239
        /// - 230 = 14.
        /// </summary>
        public void ResetSubPhaseWhenStopModeOtherToDelayOrPrevious(TimeLinePhaseDataType stopModeChangedPhase)
        {
            if (stopModeChangedPhase == null)
            {
                return;
            }
            int timelineControlCount = this.TimelineControlsData.Count;
            if ((timelineControlCount > 1) && stopModeChangedPhase.IsMainTimelinePhase)
            {
                for (int index = 1; index < timelineControlCount; index ++)
                {
                       TimeLinePhaseDataType firstPhaseInNextBlock = GetTheFirstPhaseInOneBlock(TimelineControlsData[index],
                        stopModeChangedPhase.TimelineBlockIndex + 1);
                   if (firstPhaseInNextBlock != null)
                   {
                       double startDelay = firstPhaseInNextBlock.GetPhaseDelayOfPhaseModeAfterDelay();
                       TimeLinePhaseDataType lastPhaseInCurrentBlock = GetTheLastPhaseInOneBlock(TimelineControlsData[index],
                        stopModeChangedPhase.TimelineBlockIndex);
                       double totalStart2StopDistance = 0;
                       if (lastPhaseInCurrentBlock == null)
                       {
                           //if no phase in the current block, so after delay start phase will be the first phase of the next block
                           double tempBlockDuration = BlockLocations[stopModeChangedPhase.TimelineBlockIndex].StopExperimentBlockOffset
                                - BlockLocations[stopModeChangedPhase.TimelineBlockIndex].StartExperimentBlockOffset;
                           if (firstPhaseInNextBlock.StartMode is TimeLineEditorPhaseModeAfterDelay)
                           {
                               totalStart2StopDistance = startDelay + tempBlockDuration;
                           }
                       }
                       else
                       {
                           if (firstPhaseInNextBlock.StartMode is TimeLineEditorPhaseModeAfterDelay)
                           {
                               totalStart2StopDistance = startDelay + BlockLocations[stopModeChangedPhase.TimelineBlockIndex].StopExperimentBlockOffset
                                - lastPhaseInCurrentBlock.StopExperimentBlockOffset;
                           }
                       }
                       firstPhaseInNextBlock.SetPhaseDelayByStartAndStopMode(totalStart2StopDistance);
                   }
                     

                    foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if (phaseData.TimelineBlockIndex > stopModeChangedPhase.TimelineBlockIndex)
                        {
                            phaseData.StartExperimentBlockOffset -= BlockGapWidth;
                            phaseData.StopExperimentBlockOffset -= BlockGapWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// We need to ensure that main phase display width is not smaller than the width consisted by sub phases and the block havn't jumped ,because it will cause render exception.
        /// </summary>
        public double GetMinWidthOfMainPhase(TimeLinePhaseDataType mainPhaseData)
        {
            // Returns 0 when no secondary phase lies in the phase's block. When the main phase
            // stops the block, its minimum reaches from its start to the last secondary stop:
            // start 189 and last secondary stop 230 give 41. Otherwise the slack between the last
            // secondary stop and the block stop phase's stop can be absorbed, so the current width
            // minus that slack is returned. Example: width 100, block stop 239 and last secondary
            // stop 230 give 100 - 9 = 91; the result is 0 when no block stop phase is found.
            double ret = 0;
            int blockIndex = mainPhaseData.TimelineBlockIndex;
            TimeLinePhaseDataType lastPhaseInOtherControl = GetLastSubCtrlPhaseInOneBlock(blockIndex);
            if (lastPhaseInOtherControl != null)
            {
                if (mainPhaseData.IsStopTimelineBlockPhase)
                {
                    ret = lastPhaseInOtherControl.StopExperimentBlockOffset - mainPhaseData.StartExperimentBlockOffset;
                }
                else
                {
                    TimeLinePhaseDataType blockStopPhase = FindBlockStopPhaseInOneBlock(blockIndex);
                    if (blockStopPhase != null)
                    {
                        double phaseDelay = blockStopPhase.StopExperimentBlockOffset - lastPhaseInOtherControl.StopExperimentBlockOffset;
                        ret = mainPhaseData.StopExperimentBlockOffset - mainPhaseData.StartExperimentBlockOffset - phaseDelay;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// move block after some block by deltaX
        /// </summary>
        public void MoveBlock(int afterThisBlock, double deltaX)
        {
            // Only the stop of block afterThisBlock moves; its start and its phases stay. Every
            // later block, and every phase of any timeline assigned to those blocks, shifts by
            // deltaX, and then TimelineBlockDataChanged is raised. Example: blocks 69..239 and
            // 308..338 with MoveBlock(0, 10) become 69..249 and 318..348. Phases are matched by
            // TimelineBlockIndex, so their indices must already be correct.
            BlockLocations[afterThisBlock].StopExperimentBlockOffset =
                BlockLocations[afterThisBlock].StopExperimentBlockOffset + deltaX;
            if (afterThisBlock < BlockLocations.Count)
            {
                for (int i = afterThisBlock + 1; i < BlockLocations.Count; i++)
                {
                    BlockLocations[i].StartExperimentBlockOffset = BlockLocations[i].StartExperimentBlockOffset+ deltaX;
                    BlockLocations[i].StopExperimentBlockOffset =BlockLocations[i].StopExperimentBlockOffset+ deltaX;
                    foreach (TimelineControlDataType controlData in TimelineControlsData)
                    {
                        foreach (TimeLinePhaseDataType timePhaseData in controlData.TimelinePhaseData)
                        {
                            if (timePhaseData.TimelineBlockIndex == i)
                            {
                                timePhaseData.StartExperimentBlockOffset = timePhaseData.StartExperimentBlockOffset + deltaX;
                                timePhaseData.StopExperimentBlockOffset = timePhaseData.StopExperimentBlockOffset + deltaX;
                            }
                        }
                    }
                }
                OnRoutedPropertyChanged("TimelineBlockDataChanged", this);
            }
            
        }

        /// <summary>
        /// get timeline total time in ms
        /// </summary>
        public double GetTotalTimelineTime()
        {
            
            // Adds up the widths of all blocks, leaving out the gaps between them, and converts
            // that total distance to milliseconds once with the current view level, zoom and cycle
            // time. Example: blocks 69..239 and 308..338 give 170 + 30 = 200 units to convert.
            // With no blocks it returns 0, but the cycle time is read first, so
            // TimeSeriesViewModel must be set either way.
            double returnValue=0.0;
            double tempCycleTime = TimeSeriesViewModel.GetCycleTimeMS();
            if (BlockLocations.Count > 0)
            {
                double tempDuration = 0.0;
                for (int tempIndex = 0; tempIndex < BlockLocations.Count; tempIndex++)
                {
                    tempDuration += BlockLocations[tempIndex].StopExperimentBlockOffset - 
                        BlockLocations[tempIndex].StartExperimentBlockOffset;
                }

                returnValue= TimelineEditorBaseMethods.ConvertDistanceToMS(tempDuration,
                    TimeLineEditorViewLevel, ZoomFactor, tempCycleTime);
            }  
            return returnValue;  
        }

        /// <summary>
        /// if some phase has original block index,when this block index is below the blocklocations count,
        /// we need to update the phase block index,because the acquired phases that may not in BlockLocations.
        /// </summary>
        public void UpdatePhaseBlockIndexInNoMainTimeline()
        {
            // Every phase of the secondary timelines is marked as not main and moved to the first
            // block that fully contains its current absolute offsets, inclusive at both ends.
            // Example: with blocks 69..239 and 308..338, a phase at 100..200 gets index 0 and one
            // at 320..338 gets 1, while one at 230..320 fits neither and keeps its old index. With
            // no blocks the method returns at once, so the IsMainTimelinePhase flags are not
            // touched either.
            int StopWithinBlockCnt = BlockLocations.Count;
            if (BlockLocations.Count == 0)
            {
                return;
            }
            for (int controlCnt = 1; controlCnt < TimelineControlsData.Count; controlCnt++)
            {
                int phaseCnt = TimelineControlsData[controlCnt].TimelinePhaseData.Count;
                for (int index = 0; index < phaseCnt; index++)
                {
                    TimeLinePhaseDataType phase = TimelineControlsData[controlCnt].TimelinePhaseData[index];
                    phase.IsMainTimelinePhase = false;
                    for (int i = 0; i < StopWithinBlockCnt; i ++)
                    {
                        if ((phase.StartExperimentBlockOffset >= BlockLocations[i].StartExperimentBlockOffset) &&
                            (phase.StopExperimentBlockOffset <= BlockLocations[i].StopExperimentBlockOffset))
                        {
                            phase.TimelineBlockIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        #region private method
        /// <summary>
        /// reset zoomfactor
        /// </summary>
        /// <param name="oldFactor"></param>
        /// <param name="newFactor"></param>
        private void SetZoomFactorWhenViewLevelChanged(TimeUnitExtended oldFactor,
            TimeUnitExtended newFactor)
        {
            // Rescales ZoomFactor by how many old units make up one new unit. Each assignment goes
            // through the ZoomFactor setter, so the result is clamped and pushed to every phase.
            // The cycle time is read from TimeSeriesViewModel even when neither unit is Cycles.
            // Example: from Milliseconds to Seconds, zoom 2 becomes 2000; from Milliseconds to
            // Cycles with a 250 ms cycle, it becomes 500.
            double tempCycleTimeInMs = TimeSeriesViewModel.GetCycleTimeMS();
            if (oldFactor == TimeUnitExtended.ms)
            {
                switch (newFactor)
                {
                    case TimeUnitExtended.ms:
                        break;
                    case TimeUnitExtended.s:
                        this.ZoomFactor = this.ZoomFactor * 1000;
                        break;
                    case TimeUnitExtended.min:
                        this.ZoomFactor = this.ZoomFactor * 1000 * 60;
                        break;
                    case TimeUnitExtended.h:
                        this.ZoomFactor = this.ZoomFactor * 1000 * 60 * 60;
                        break;
                    case TimeUnitExtended.days:
                        this.ZoomFactor = this.ZoomFactor * 1000 * 60 * 60 * 24;
                        break;
                    case TimeUnitExtended.Cycles:
                        this.ZoomFactor = this.ZoomFactor * tempCycleTimeInMs;
                        break;
                    default:
                        break;
                }
            }
            else if (oldFactor == TimeUnitExtended.s)
            {
                switch (newFactor)
                {
                    case TimeUnitExtended.ms:
                        this.ZoomFactor = this.ZoomFactor / 1000;
                        break;
                    case TimeUnitExtended.s:
                        break;
                    case TimeUnitExtended.min:
                        this.ZoomFactor = this.ZoomFactor * 60;
                        break;
                    case TimeUnitExtended.h:
                        this.ZoomFactor = this.ZoomFactor * 60 * 60;
                        break;
                    case TimeUnitExtended.days:
                        this.ZoomFactor = this.ZoomFactor * 60 * 60 * 24;
                        break;
                    case TimeUnitExtended.Cycles:
                        // The factor 1 here changes nothing; the cycle time in milliseconds is
                        // divided down to the old unit. Example: from Seconds with a 250 ms cycle,
                        // zoom 4 becomes 4 * 250 / 1000 = 1.
                        this.ZoomFactor = this.ZoomFactor * 1 * tempCycleTimeInMs / 1000;
                        break;
                    default:
                        break;
                }
            }
            else if (oldFactor == TimeUnitExtended.min)
            {
                switch (newFactor)
                {
                    case TimeUnitExtended.ms:
                        this.ZoomFactor = this.ZoomFactor / 1000 / 60;
                        break;
                    case TimeUnitExtended.s:
                        this.ZoomFactor = this.ZoomFactor / 60;
                        break;
                    case TimeUnitExtended.min:
                        break;
                    case TimeUnitExtended.h:
                        this.ZoomFactor = this.ZoomFactor * 60;
                        break;
                    case TimeUnitExtended.days:
                        this.ZoomFactor = this.ZoomFactor * 60 * 24;
                        break;
                    case TimeUnitExtended.Cycles:
                        this.ZoomFactor = this.ZoomFactor * 1 * tempCycleTimeInMs / 1000 / 60;
                        break;
                    default:
                        break;
                }
            }

            else if (oldFactor == TimeUnitExtended.h)
            {
                switch (newFactor)
                {
                    case TimeUnitExtended.ms:
                        this.ZoomFactor = this.ZoomFactor / 1000 / 60 / 60;
                        break;
                    case TimeUnitExtended.s:
                        this.ZoomFactor = this.ZoomFactor / 60 / 60;
                        break;
                    case TimeUnitExtended.min:
                        this.ZoomFactor = this.ZoomFactor / 60;
                        break;
                    case TimeUnitExtended.h:
                        break;
                    case TimeUnitExtended.days:
                        this.ZoomFactor = this.ZoomFactor * 24;
                        break;
                    case TimeUnitExtended.Cycles:
                        this.ZoomFactor = this.ZoomFactor * 1 * tempCycleTimeInMs / 1000 / 60 / 60;
                        break;
                    default:
                        break;
                }
            }
            else if (oldFactor == TimeUnitExtended.days)
            {
                switch (newFactor)
                {
                    case TimeUnitExtended.ms:
                        this.ZoomFactor = this.ZoomFactor / 1000 / 60 / 60 / 24;
                        break;
                    case TimeUnitExtended.s:
                        this.ZoomFactor = this.ZoomFactor / 60 / 60 / 24;
                        break;
                    case TimeUnitExtended.min:
                        this.ZoomFactor = this.ZoomFactor / 60 / 24;
                        break;
                    case TimeUnitExtended.h:
                        this.ZoomFactor = this.ZoomFactor / 24;
                        break;
                    case TimeUnitExtended.days:
                        break;
                    case TimeUnitExtended.Cycles:
                        this.ZoomFactor = this.ZoomFactor * 1 * tempCycleTimeInMs / 1000 / 60 / 60 / 24;
                        break;
                    default:
                        break;
                }
            }
            else if (oldFactor == TimeUnitExtended.Cycles)
            {
                // Leaving Cycles divides by the cycle time. A cycle time of 0 gives an infinite
                // result that the setter clamps to 1E+12, and going into Cycles with a cycle time
                // of 0 gives 0, which is clamped to 1E-12.
                switch (newFactor)
                {
                    case TimeUnitExtended.ms:
                        this.ZoomFactor = this.ZoomFactor / tempCycleTimeInMs;
                        break;
                    case TimeUnitExtended.s:
                        this.ZoomFactor = this.ZoomFactor * 1000 / tempCycleTimeInMs;
                        break;
                    case TimeUnitExtended.min:
                        this.ZoomFactor = this.ZoomFactor * 1000 * 60 / tempCycleTimeInMs;
                        break;
                    case TimeUnitExtended.h:
                        this.ZoomFactor = this.ZoomFactor * 1000 * 60 * 60 / tempCycleTimeInMs;
                        break;
                    case TimeUnitExtended.days:
                        this.ZoomFactor = this.ZoomFactor * 1000 * 60 * 60 * 24 / tempCycleTimeInMs;
                        break;
                    case TimeUnitExtended.Cycles:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// get the first phase in the same block
        /// </summary>
        private TimeLinePhaseDataType GetTheFirstPhaseInOneBlock(TimelineControlDataType controlDataType, int timelineBlockIndex)
        {
            // Picks the phase of this timeline in the given block with the smallest start relative
            // to the block start. On equal starts the earliest in collection order wins, because
            // the comparison is strict. It returns null when the timeline has no phase in that
            // block, and BlockLocations is indexed only for phases that match.
            TimeLinePhaseDataType returnValue = null;
            double minStartOffset = double.MaxValue;
            double tempOffset;
            foreach (TimeLinePhaseDataType tempPhase in controlDataType.TimelinePhaseData)
            {
                if (tempPhase.TimelineBlockIndex == timelineBlockIndex)
                {
                    tempOffset = tempPhase.StartExperimentBlockOffset -
                        BlockLocations[timelineBlockIndex].StartExperimentBlockOffset;
                    if (tempOffset < minStartOffset)
                    {
                        returnValue = tempPhase;
                        minStartOffset = tempOffset;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// get the first phase after the exmperimentBlockOffsetCheckPoint in one block.
        /// </summary>
        private TimeLinePhaseDataType GetTheFirstPhaseAfterInSameBlock(TimelineControlDataType controlDataType,
            double exmperimentBlockOffsetCheckPoint, int timelineBlockIndex)
        {
            // Among the phases of the timeline in the given block whose absolute start is at or
            // after the check point, returns the one with the smallest start. Ties keep the
            // earlier phase in the collection, and null means none qualifies. Example: with check
            // point 120 and phases starting at 100, 150 and 130, the phase at 130 is returned.
            TimeLinePhaseDataType returnValue = null;
            double minStartOffset = double.MaxValue;
            foreach (TimeLinePhaseDataType tempPhase in controlDataType.TimelinePhaseData)
            {
                if ((tempPhase.TimelineBlockIndex == timelineBlockIndex)
                    && (tempPhase.StartExperimentBlockOffset >= exmperimentBlockOffsetCheckPoint)
                    && (tempPhase.StartExperimentBlockOffset < minStartOffset))
                {
                    {
                        returnValue = tempPhase;
                        minStartOffset = returnValue.StartExperimentBlockOffset;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// get the last phase in the same block
        /// </summary>
        private TimeLinePhaseDataType GetTheLastPhaseInOneBlock(TimelineControlDataType controlDataType, int timelineBlockIndex)
        {
            // Returns the phase in the given block with the largest absolute stop, keeping the
            // earlier one on ties, or null when the block holds no phase of this timeline.
            TimeLinePhaseDataType returnValue = null;
            double maxStopOffset = double.MinValue;
            foreach (TimeLinePhaseDataType tempPhase in controlDataType.TimelinePhaseData)
            {
                if ((tempPhase.TimelineBlockIndex == timelineBlockIndex) &&
                    (tempPhase.StopExperimentBlockOffset > maxStopOffset))
                {
                    returnValue = tempPhase;
                    maxStopOffset = returnValue.StopExperimentBlockOffset;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Searches only the main timeline for a phase flagged as stopping the given block and
        /// returns the first match. Without secondary timelines it returns null without looking.
        /// </summary>
        private TimeLinePhaseDataType FindBlockStopPhaseInOneBlock(int timelineBlockIndex)
        {
            if (TimelineControlsData.Count > 1)
            {
                foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[0].TimelinePhaseData)
                {
                    if ((phaseData.TimelineBlockIndex == timelineBlockIndex) &&
                        phaseData.IsStopTimelineBlockPhase)
                    {
                        return phaseData;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every secondary timeline for the phase in the given block with the largest
        /// absolute stop, skipping the main timeline at index 0. It returns null with a single
        /// timeline or when no secondary phase is in the block.
        /// </summary>
        private TimeLinePhaseDataType GetLastSubCtrlPhaseInOneBlock(int timelineBlockIndex)
        {
            TimeLinePhaseDataType returnValue = null;
            double maxStopOffset = double.MinValue;
            //control 0 super sub phase, others are sub phase.
            if (TimelineControlsData.Count > 1)
            {
                for (int index = 1; index < TimelineControlsData.Count; index++)
                {
                    foreach (TimeLinePhaseDataType phaseData in TimelineControlsData[index].TimelinePhaseData)
                    {
                        if (phaseData.TimelineBlockIndex == timelineBlockIndex)
                        {
                            if (phaseData.StopExperimentBlockOffset > maxStopOffset)
                            {
                                maxStopOffset = phaseData.StopExperimentBlockOffset;
                                returnValue = phaseData;
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Copies the editor's unit into every phase of every timeline so they all carry the same
        /// value. This loop converts nothing itself; offsets are converted separately by
        /// ConvertPhaseExperimentBlockOffset.
        /// </summary>
        private void UpdateViewLevel()
        {
            foreach (TimelineControlDataType timelineControl in TimelineControlsData)
            {
                foreach (TimeLinePhaseDataType timePhaseData in timelineControl.TimelinePhaseData)
                {
                    timePhaseData.TimelineEditorViewLevel = TimeLineEditorViewLevel;
                }
            }
        }

        /// <summary>
        /// Runs only from the ZoomFactor and TimelineControlsData setters. A phase added to the
        /// existing collection afterwards receives the zoom only the next time one of those is set.
        /// </summary>
        private void UpdateZoomFactor()
        {
            foreach (TimelineControlDataType timelineControl in TimelineControlsData)
            {
                foreach (TimeLinePhaseDataType timePhaseData in timelineControl.TimelinePhaseData)
                {
                    timePhaseData.ZoomFactor = ZoomFactor;
                }
            }
        }

        /// <summary>
        /// generate the phase start and stop mode condition string to display it in timeline
        /// </summary>
        private string CreateBlockConditionString(TimeLineEditorPhaseMode phaseMode)
        {
            // Builds the label text for a conditional block edge. Only the intensity text
            // separates its parts with spaces and ends with a percent sign; the ratio and
            // temperature texts join their values directly, and a trigger shows its DigitalIn
            // value alone. Any other mode, such as AfterDelay, OnPreviousPhaseStop or
            // OnNextPhaseStart, gets an empty string, and the texts are fixed English rather than
            // going through Localizer.
            string blockCondition = String.Empty;
            if (phaseMode is TimeLineEditorPhaseModeOnExperimentStart)
            {
                blockCondition = "Experiment Start";
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnExperimentStop)
            {
                blockCondition = "Experiment Stop";
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnIntensity)
            {
                TimeLineEditorPhaseModeOnIntensity intensityMode = phaseMode as TimeLineEditorPhaseModeOnIntensity;
                blockCondition = "Intensity " + intensityMode.MoreThan + " " + intensityMode.Percentage + "%";
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnRatio)
            {
                TimeLineEditorPhaseModeOnRatio ratioMode = phaseMode as TimeLineEditorPhaseModeOnRatio;
                blockCondition = "Ratio" + ratioMode.MoreThan + ratioMode.Ratio;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnTemperature)
            {
                TimeLineEditorPhaseModeOnTemperature temperatureMode = phaseMode as TimeLineEditorPhaseModeOnTemperature;
                blockCondition = "Temperature" + temperatureMode.MoreThan + temperatureMode.Temperature;
            }
            else if (phaseMode is TimeLineEditorPhaseModeOnTrigger)
            {
                TimeLineEditorPhaseModeOnTrigger triggerMode = phaseMode as TimeLineEditorPhaseModeOnTrigger;
                blockCondition = triggerMode.DigitalIn;
            }
            return blockCondition;
        }

        /// <summary>
        /// when TimeEditorViewLevel Changed, reset the PhaseData.ExperimentBlockOffset to conform the real time
        /// </summary>
        private void ConvertPhaseExperimentBlockOffset(TimeUnitExtended oldLevel, TimeUnitExtended newLevel)
        {
            // Treats each phase's absolute start and stop offsets as amounts of the old unit,
            // turns them into milliseconds through GetTimeSpanInMs, and expresses them in the new
            // unit through ConvertMsToOtherTimeType. It does nothing when TimeSeriesViewModel is
            // null, and a Cycles conversion uses the cycle time read once before the loop.
            if (TimeSeriesViewModel == null)
            {
                return;
            }
            double tempCyleTime = TimeSeriesViewModel.GetCycleTimeMS();
            int phaseCount;
            foreach (TimelineControlDataType timelineControl in TimelineControlsData)
            {
                phaseCount = timelineControl.TimelinePhaseData.Count;
                for (int index = 0; index < phaseCount; index++)
                {
                    TimeLinePhaseDataType phaseData = timelineControl.TimelinePhaseData[index];
                    double startTimeSpan = TimelineEditorBaseMethods.GetTimeSpanInMs
                        (oldLevel, phaseData.StartExperimentBlockOffset, tempCyleTime);
                    phaseData.StartExperimentBlockOffset = TimelineEditorBaseMethods.ConvertMsToOtherTimeType
                        (startTimeSpan, newLevel, tempCyleTime);
                    double stopTimeSpan = TimelineEditorBaseMethods.GetTimeSpanInMs
                        (oldLevel, phaseData.StopExperimentBlockOffset, tempCyleTime);
                    phaseData.StopExperimentBlockOffset = TimelineEditorBaseMethods.ConvertMsToOtherTimeType
                        (stopTimeSpan, newLevel, tempCyleTime);
                }
            }
        }

        /// <summary>
        /// Init all phase and block locations, It is very import to remember to do this steps before any editing if you reset the start mode or stop mode
        /// </summary>
        private void InitBlockAndPhaseLocations()
        {
            // Walks the main timeline in collection order and builds BlockLocations from scratch.
            // A phase joins the current block only when that block ends without a condition and
            // the phase starts on OnPreviousPhaseStop or AfterDelay; it is then chained after the
            // previous phase's stop plus its delay and extends the block. Otherwise it opens a new
            // block that starts BlockGapWidth after the previous block's stop. Secondary timelines
            // are not touched here, and with no main phases BlockLocations stays empty.
            BlockLocations = new ObservableCollection<TimeLineBlockData>();
            //Only if the main ctrl have phase data
            if (TimelineControlsData.Count > 0)
            {
                ObservableCollection<TimeLinePhaseDataType> phaseDataArray = TimelineControlsData[0].TimelinePhaseData;
                int phaseCount = phaseDataArray.Count;
                if (phaseCount > 0)
                {
                    for (int index = 0; index < phaseCount; index++)
                    {
                        phaseDataArray[index].IsMainTimelinePhase = true;
                    }
                    TimeLineBlockData firstBlockdData = new TimeLineBlockData();
                    //init the first block
                    TimeLinePhaseDataType firstPhaseData = phaseDataArray[0];
                    // The first block starts at 0 when the first phase is chained, and at
                    // BlockGapWidth when it starts on a condition, leaving a gap before it.
                    // Example: an ExperimentStart phase of width 100 gives block 0 as 69..169 with
                    // the default gap.
                    if ((firstPhaseData.StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop) ||
                       (firstPhaseData.StartMode is TimeLineEditorPhaseModeAfterDelay))
                    {
                        firstBlockdData.StartExperimentBlockOffset = 0;
                        firstBlockdData.StartWithCondition = false;
                        firstPhaseData.StartOffsetToBlockStart = 0;
                        // For an AfterDelay first phase, the delay becomes space inside the block
                        // before the phase, so the block stop includes it. Example: delay 20 and
                        // width 100 give the phase 20..120 and block 0 as 0..120.
                        if (firstPhaseData.StartMode is TimeLineEditorPhaseModeAfterDelay)
                        {
                            firstPhaseData.StartOffsetToBlockStart = firstPhaseData.GetPhaseDelayOfPhaseModeAfterDelay();
                        }
                        firstPhaseData.StopOffsetToBlockStart = firstPhaseData.Width + firstPhaseData.StartOffsetToBlockStart;
                    }
                    else
                    {
                        firstBlockdData.StartExperimentBlockOffset = BlockGapWidth;
                        firstBlockdData.StartWithCondition = true;
                        firstPhaseData.StartOffsetToBlockStart = 0;
                        firstPhaseData.StopOffsetToBlockStart = firstPhaseData.Width;
                    }
                    firstBlockdData.StartCondition = CreateBlockConditionString(firstPhaseData.StartMode);
                    firstPhaseData.TimelineBlockIndex = 0;
                    firstPhaseData.IsStartTimelineBlockPhase = true;
                    firstPhaseData.IsStopTimelineBlockPhase = true;
                    firstBlockdData.StopExperimentBlockOffset = firstPhaseData.StopOffsetToBlockStart + firstBlockdData.StartExperimentBlockOffset;
                    // Only OnNextPhaseStart and AfterDelay stops leave the block open for the next
                    // phase. Any other stop mode ends the block with a condition, so the next
                    // phase always opens a new block.
                    if ((firstPhaseData.StopMode is TimeLineEditorPhaseModeOnNextPhaseStart) ||
                        (firstPhaseData.StopMode is TimeLineEditorPhaseModeAfterDelay))
                    {
                        firstBlockdData.StopWithCondition = false;
                    }
                    else
                    {
                       firstBlockdData.StopWithCondition = true;
                    }
                    firstBlockdData.StopCondition = CreateBlockConditionString(firstPhaseData.StopMode);
                    BlockLocations.Add(firstBlockdData);
                    TimeLinePhaseDataType tempPhaseData = firstPhaseData;
                    
                    for (int index = 1; index < phaseCount; index++)
                    {
                        // Continuing the example: a next phase with an AfterDelay start, delay
                        // distance 20 and width 50 joins block 0 at 100 + 20 = 120..170. The block
                        // stop becomes 69 + 170 = 239, and the previous phase hands its block stop
                        // flag to the new phase.
                        if ((BlockLocations[BlockLocations.Count - 1]).StopWithCondition == false)
                        {
                            //the start mode need to be same with the stop mode of the last phase
                            if ((phaseDataArray[index].StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop) ||
                                (phaseDataArray[index].StartMode is TimeLineEditorPhaseModeAfterDelay))
                            {
                                tempPhaseData.IsStopTimelineBlockPhase = false;
                                phaseDataArray[index].StartOffsetToBlockStart = tempPhaseData.StopOffsetToBlockStart +
                                    phaseDataArray[index].GetPhaseDelayOfPhaseModeAfterDelay();
                                phaseDataArray[index].StopOffsetToBlockStart = phaseDataArray[index].Width +
                                    phaseDataArray[index].StartOffsetToBlockStart;
                                phaseDataArray[index].TimelineBlockIndex = BlockLocations.Count - 1;
                                BlockLocations[BlockLocations.Count - 1].StopExperimentBlockOffset =
                                    phaseDataArray[index].StopOffsetToBlockStart +
                                    BlockLocations[BlockLocations.Count - 1].StartExperimentBlockOffset;
                                if ((phaseDataArray[index].StopMode is TimeLineEditorPhaseModeOnNextPhaseStart) ||
                                    (phaseDataArray[index].StopMode is TimeLineEditorPhaseModeAfterDelay))
                                {
                                    BlockLocations[BlockLocations.Count - 1].StopWithCondition = false;
                                }
                                else
                                {
                                    BlockLocations[BlockLocations.Count - 1].StopWithCondition = true;
                                }
                                BlockLocations[BlockLocations.Count - 1].StopCondition = CreateBlockConditionString(phaseDataArray[index].StopMode);
                                phaseDataArray[index].IsStopTimelineBlockPhase = true;
                                tempPhaseData = phaseDataArray[index];
                            }
                            else
                            {
                                // The previous block ended without a condition, but this phase
                                // starts on one, so it still opens a new block after the gap.
                                TimeLineBlockData tempBlockData = new TimeLineBlockData();
                                tempBlockData.StartExperimentBlockOffset = BlockLocations[BlockLocations.Count - 1].StopExperimentBlockOffset + BlockGapWidth;
                                tempBlockData.StartWithCondition = true;

                                if ((phaseDataArray[index].StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop) ||
                                           (phaseDataArray[index].StartMode is TimeLineEditorPhaseModeAfterDelay))
                                {
                                    tempBlockData.StartWithCondition = false;
                                    phaseDataArray[index].StartOffsetToBlockStart = 0;
                                    if (phaseDataArray[index].StartMode is TimeLineEditorPhaseModeAfterDelay)
                                    {
                                        phaseDataArray[index].StartOffsetToBlockStart = phaseDataArray[index].GetPhaseDelayOfPhaseModeAfterDelay();
                                    }
                                    phaseDataArray[index].StopOffsetToBlockStart = phaseDataArray[index].Width + phaseDataArray[index].StartOffsetToBlockStart;
                                }
                                else
                                {
                                    tempBlockData.StartWithCondition = true;
                                    phaseDataArray[index].StartOffsetToBlockStart = 0;
                                    phaseDataArray[index].StopOffsetToBlockStart = phaseDataArray[index].Width;
                                }
                                tempBlockData.StartCondition = CreateBlockConditionString(phaseDataArray[index].StartMode);
                                phaseDataArray[index].IsStartTimelineBlockPhase = true;
                                phaseDataArray[index].IsStopTimelineBlockPhase = true;
                                tempBlockData.StopExperimentBlockOffset = phaseDataArray[index].StopOffsetToBlockStart + tempBlockData.StartExperimentBlockOffset;
                                if ((phaseDataArray[index].StopMode is TimeLineEditorPhaseModeOnNextPhaseStart) ||
                                    (phaseDataArray[index].StopMode is TimeLineEditorPhaseModeAfterDelay))
                                {
                                    tempBlockData.StopWithCondition = false;
                                }
                                else
                                {
                                    tempBlockData.StopWithCondition = true;
                                }
                                tempBlockData.StopCondition=CreateBlockConditionString(phaseDataArray[index].StopMode);
                                BlockLocations.Add(tempBlockData);
                                phaseDataArray[index].TimelineBlockIndex = BlockLocations.Count - 1;
                                tempPhaseData = phaseDataArray[index];
                            }
                        }
                        else
                        {
                            // The previous block ended on a condition, so this phase opens a new
                            // block whatever its start mode. Example: after block 0 ends at 239, a
                            // Trigger-start phase of width 30 gives block 1 as 308..338. A chained
                            // start here would instead place its AfterDelay delay inside the new
                            // block.
                            TimeLineBlockData tempBlockData = new TimeLineBlockData();
                            tempBlockData.StartExperimentBlockOffset = BlockLocations[BlockLocations.Count - 1].StopExperimentBlockOffset + BlockGapWidth;
                            tempBlockData.StartWithCondition = true;

                            if ((phaseDataArray[index].StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop) ||
                                (phaseDataArray[index].StartMode is TimeLineEditorPhaseModeAfterDelay))
                            {
                                tempBlockData.StartWithCondition = false;
                                phaseDataArray[index].StartOffsetToBlockStart = 0;
                                if (phaseDataArray[index].StartMode is TimeLineEditorPhaseModeAfterDelay)
                                {
                                    phaseDataArray[index].StartOffsetToBlockStart = phaseDataArray[index].GetPhaseDelayOfPhaseModeAfterDelay();
                                }
                                phaseDataArray[index].StopOffsetToBlockStart = phaseDataArray[index].Width + phaseDataArray[index].StartOffsetToBlockStart;
                            }
                            else
                            {
                                tempBlockData.StartWithCondition = true;
                                phaseDataArray[index].StartOffsetToBlockStart = 0;
                                phaseDataArray[index].StopOffsetToBlockStart = phaseDataArray[index].Width;
                            }
                            tempBlockData.StartCondition = CreateBlockConditionString(phaseDataArray[index].StartMode);
                            phaseDataArray[index].IsStartTimelineBlockPhase = true;
                            phaseDataArray[index].IsStopTimelineBlockPhase = true;
                            tempBlockData.StopExperimentBlockOffset = phaseDataArray[index].StopOffsetToBlockStart + tempBlockData.StartExperimentBlockOffset;
                            if ((phaseDataArray[index].StopMode is TimeLineEditorPhaseModeOnNextPhaseStart) ||
                                (phaseDataArray[index].StopMode is TimeLineEditorPhaseModeAfterDelay))
                            {
                                tempBlockData.StopWithCondition = false;
                            }
                            else
                            {
                                tempBlockData.StopWithCondition = true;
                            }
                            tempBlockData.StopCondition=CreateBlockConditionString(phaseDataArray[index].StopMode);
                            BlockLocations.Add(tempBlockData);
                            phaseDataArray[index].TimelineBlockIndex = BlockLocations.Count - 1;
                            tempPhaseData = phaseDataArray[index];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set all phases absolute location in the whole experiment
        /// </summary>
        private void SetPhaseExperimentBlockOffset()
        {
            // Turns block-relative offsets into absolute ones for every timeline by adding the
            // start of the phase's block. Example: block 1 at 308 and a relative range of 0..30
            // give 308..338. Phases whose block index lies beyond the rebuilt blocks keep their
            // previous absolute offsets.
            int timelineControlCount = this.TimelineControlsData.Count;
            if (timelineControlCount > 0)
            {
                for (int controlIndex = 0; controlIndex < timelineControlCount; controlIndex++)
                {
                    TimelineControlDataType timelineControl = TimelineControlsData[controlIndex];
                    int phaseCount = timelineControl.TimelinePhaseData.Count;
                    for (int phaseIndex = 0; phaseIndex < phaseCount; phaseIndex++)
                    {
                        TimeLinePhaseDataType phaseData = timelineControl.TimelinePhaseData[phaseIndex];
                        int blockIndex = phaseData.TimelineBlockIndex;
                        if (blockIndex < BlockLocations.Count)
                        {
                            double initStartExperimentOffset = BlockLocations[blockIndex].StartExperimentBlockOffset + phaseData.StartOffsetToBlockStart;
                            double initStopExperimentOffset = BlockLocations[blockIndex].StartExperimentBlockOffset + phaseData.StopOffsetToBlockStart;
                            phaseData.SetStartExperimentBlockOffsetByCalculation(initStartExperimentOffset);
                            phaseData.SetStopExperimentBlockOffsetByCalculation(initStopExperimentOffset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the experiment start and stop flags on every phase, then sets them only on the
        /// main timeline. Its first phase is flagged when TimeSeriesViewModel reports the first
        /// experiment block, and its last phase when it reports the last, so a single main phase
        /// can carry both. Secondary timelines never get either flag, and an empty main timeline
        /// skips the TimeSeriesViewModel reads.
        /// </summary>
        private void IdentifyFirstLastExperimentPhase()
        {
            int timelineControlCount = this.TimelineControlsData.Count;
            if (timelineControlCount > 0)
            {
                for (int i = 0; i < timelineControlCount; i ++)
                {
                    TimelineControlDataType timelineControl = TimelineControlsData[i]; 
                    int phaseCount = timelineControl.TimelinePhaseData.Count;
                    for (int phaseIndex = 0; phaseIndex < phaseCount; phaseIndex++)
                    {
                        TimeLinePhaseDataType phaseData = timelineControl.TimelinePhaseData[phaseIndex];
                        phaseData.IsStartExperimentPhase = false;
                        phaseData.IsStopExperimentPhase = false;
                    }
                    if (i == 0 && phaseCount > 0)
                    {
                        if (TimeSeriesViewModel.IsFirstExperimentBlock)
                        {
                            timelineControl.TimelinePhaseData[0].IsStartExperimentPhase = true;
                        }
                        if (TimeSeriesViewModel.IsLastExperimentBlock)
                        {
                            timelineControl.TimelinePhaseData[phaseCount - 1].IsStopExperimentPhase = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same absolute offset step as SetPhaseExperimentBlockOffset, but for the main timeline
        /// only; secondary offsets are left as they are.
        /// </summary>
        private void SetMainControlPhaseExperimentBlockOffset()
        {
            int timelineControlCount = this.TimelineControlsData.Count;
            if (timelineControlCount > 0)
            {
                TimelineControlDataType timelineControl = TimelineControlsData[0];
                int phaseCount = timelineControl.TimelinePhaseData.Count;
                for (int phaseIndex = 0; phaseIndex < phaseCount; phaseIndex++)
                {
                    TimeLinePhaseDataType phaseData = timelineControl.TimelinePhaseData[phaseIndex];
                    int blockIndex = phaseData.TimelineBlockIndex;
                    if (blockIndex < BlockLocations.Count)
                    {
                        double initStartExperimentOffset = BlockLocations[blockIndex].StartExperimentBlockOffset + phaseData.StartOffsetToBlockStart;
                        double initStopExperimentOffset = BlockLocations[blockIndex].StartExperimentBlockOffset + phaseData.StopOffsetToBlockStart;
                        phaseData.SetStartExperimentBlockOffsetByCalculation(initStartExperimentOffset);
                        phaseData.SetStopExperimentBlockOffsetByCalculation(initStopExperimentOffset);
                    }
                }
            }
        }

        /// <summary>
        /// After init BlockLocation, we need to reset other control's phases offset
        /// </summary>
        private void SetPhaseBlockOffsetInNoMainTimeline()
        {
            // For each secondary timeline, recomputes block-relative offsets by chaining phases in
            // collection order. A phase in the current block starts at the previous phase's
            // relative stop plus its own delay, a phase in a higher block restarts at its own
            // delay, and a phase in a lower block is skipped and keeps its offsets. Example: in
            // block 0, a phase with delay 10 and width 40 gets 10..50, the next with delay 5 and
            // width 20 gets 55..75, and a phase in block 1 with delay 0 and width 30 gets 0..30.
            if (BlockLocations.Count == 0)
            {
                return;
            }
            for (int index = 1; index < TimelineControlsData.Count; index++)
            {
                int phaseCount = TimelineControlsData[index].TimelinePhaseData.Count;
                if (phaseCount > 0)
                {
                    TimeLinePhaseDataType firstPhaseData = TimelineControlsData[index].TimelinePhaseData[0];
                    firstPhaseData.StartOffsetToBlockStart = firstPhaseData.GetPhaseDelayOfPhaseModeAfterDelay();
                    firstPhaseData.StopOffsetToBlockStart = firstPhaseData.Width + firstPhaseData.StartOffsetToBlockStart;
                    int phaseBlockIndex = firstPhaseData.TimelineBlockIndex;
                    // When the first phase points past the last block, this timeline is skipped
                    // and the loop moves on to the next one. The first phase's own offsets have
                    // already been written by then.
                    if (phaseBlockIndex >= BlockLocations.Count)
                    {
                        continue;
                    }
                    TimeLinePhaseDataType tempPhaseData = firstPhaseData;
                    for (int phaseIndex = 1; phaseIndex < phaseCount; phaseIndex++)
                    {
                        TimeLinePhaseDataType phaseData = TimelineControlsData[index].TimelinePhaseData[phaseIndex];
                        if (phaseData.TimelineBlockIndex == phaseBlockIndex)
                        {
                            phaseData.StartOffsetToBlockStart = tempPhaseData.StopOffsetToBlockStart +
                                phaseData.GetPhaseDelayOfPhaseModeAfterDelay();
                            phaseData.StopOffsetToBlockStart = phaseData.Width + phaseData.StartOffsetToBlockStart;
                            tempPhaseData = phaseData;
                        }
                        else if (phaseData.TimelineBlockIndex > phaseBlockIndex)
                        {
                            phaseData.StartOffsetToBlockStart = phaseData.GetPhaseDelayOfPhaseModeAfterDelay();
                            phaseData.StopOffsetToBlockStart = phaseData.Width + phaseData.StartOffsetToBlockStart;
                            tempPhaseData = phaseData;
                            phaseBlockIndex = tempPhaseData.TimelineBlockIndex;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
