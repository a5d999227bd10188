/*
 * Holds the editable state of one timeline phase and keeps its dependent parts in step as WPF
 * bindings change them. Durations and delays are stored in a chosen time unit. They are turned
 * into on-screen distances through the cycle time of the shared TimeSeriesViewModel, the view
 * level and the zoom factor, and back again when a width or distance is dragged. Start and stop
 * modes and actions are picked from per-instance collections, either directly or by matching a
 * display string, and changes are announced through OnRoutedPropertyChanged, often under event
 * names listeners react to. The start and stop ROI layers are re-merged with the experiment-wide
 * ROI setup whenever a layer index is set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    /// <summary>
    /// A class used to to manage data on the properties, interactions and appearance
    /// of each timeline phase, including methods to calculate values.
    /// </summary>
    public class TimeLinePhaseDataType : BindableObject, ICloneable
    {
        #region Private Variables and Defaults

        /// <summary>
        /// Unit in which Duration is read until DurationUnitLevel is assigned; Width, UpdateWidth
        /// and SetNewWidthWhenUnitLevelChanged all interpret Duration in this unit.
        /// </summary>
        private TimeUnitExtended durationUnitLevel = TimeUnitExtended.s;
        /// <summary>
        /// Upper duration limit kept until SetMaxDuration or MaxDuration replaces it; since the
        /// MaxDuration setter ignores negative values, this field never holds a value below zero.
        /// </summary>
        private double maxDuration = 999999.0;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeLinePhaseDataType"/> class.
        /// Different parameters are initialized with default values.
        /// </summary>
        /// <param name="myTimeSeriesViewModel">Access to the current TimeSeriesViewModel.</param>
        public TimeLinePhaseDataType(TimeSeriesViewModel myTimeSeriesViewModel)
        {
            // Must be assigned first: its setter fills the start and stop channel name lists from
            // the current acquisition block, and the later layer-index assignments merge ROIs
            // against this view model's PhysiologyROISetup. A null view model, or a current block
            // that is not an AcquisitionBlock, makes the constructor throw here.
            TimeSeriesViewModel = myTimeSeriesViewModel;
            // All role flags start false, so the mode name lists offer only the basic start and
            // stop modes until a caller marks this phase as experiment start, experiment stop or
            // main timeline phase.
            IsStopTimelineBlockPhase = false;
            IsStartTimelineBlockPhase = false;
            IsStopExperimentPhase = false;
            IsStartExperimentPhase = false;
            IsMainTimelinePhase = false;

            // Initialize GUI options
            if (this.allStartActions == null)
            {
                // The backing fields are still null at this point, so each collection is built
                // exactly once per instance. Each phase therefore owns its own action and mode
                // objects with its own change handlers attached.
                this.allStartActions = this.InitializeReadOnlyActionCollection();
            }

            if (this.allStopActions == null)
            {
                this.allStopActions = this.InitializeReadOnlyActionCollection();
            }

            if (this.allStartModes == null)
            {
                this.allStartModes = this.InitializeReadOnlyModeCollection(true);
            }

            if (this.allStopModes == null)
            {
                this.allStopModes = this.InitializeReadOnlyModeCollection(false);
            }

            // Index 0 of a freshly built action collection is the TimelineEditorActionNone entry,
            // so a new phase starts with no start or stop action and the StartAction and
            // StopAction setters leave UseStartAction and UseStopAction false.
            this.StartAction = this.allStartActions[0];
            this.StopAction = this.allStopActions[0];

            // Index 0 of a fresh mode collection is the after-delay mode for both start and stop,
            // so a new phase begins delay-based and the delay-unit properties return that mode's
            // own unit rather than the Second fallback.
            this.StartMode = this.AllStartModes[0];
            this.StopMode = this.AllStopModes[0];

            // The localizer returns the given fallback text when the key has no translation, so
            // every new phase gets the same default name and description.
            this.Name = Localizer.Instance.GetString("TimelineEditorWindow_PhaseControlName", "new phase");
            this.Description = Localizer.Instance.GetString("TimelineEditorWindow_PhaseControlDescription", "Description");
            //Action and Mode settings
            this.useColor = false;
            // The default colour is stored, but UseColor was just set false, so it only shows once
            // a caller turns colour on.
            this.Color = System.Windows.Media.Colors.LawnGreen;

            // Setup ROICollections
            this.StartROISetup = new PhysiologyROISetup();
            // Both ROI setups are created before SetROILayersCollection runs, because setting the
            // layer indices there merges the experiment ROIs into them.
            this.stopROISetup = new PhysiologyROISetup();

            // Adds the Measurement and Background layer names and sets both layer indices to 0,
            // which merges the experiment ROI layers into the new phase and fills
            // StartROILayerElements and StopROILayerElements with the measurement ROIs.
            SetROILayersCollection();
        }
        #endregion

        #region Public Variables

        /// <summary>
        /// Gets or sets the DisplaceName (read as visual name) of the start plysiology mode,
        /// when setting the value while the PhaseMode name was not changed (keeping the same type).
        /// </summary>
        public string StartModeDisplaceNameExpectName
        {
            // Written by the StartModeDisplaceName setter with the string just requested, before
            // UpdateStartMode searches for a matching mode, so it keeps the raw request even when
            // no mode matches.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DisplaceName of the start physiology mode if it contains
        /// a time (delay) or intensity value or if name was changed (type changed).
        /// </summary>
        public string StartModeDisplaceNameOldName
        {
            // Written by the StartModeDisplaceName setter with the previously cached display
            // string, which is the mode name last read through the getter, so a listener can
            // compare the old and requested names.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DisplaceName (read as visual name) of the stop physiology mode,
        /// when setting the value while the PhaseMode name was not changed (keeping the same type).
        /// </summary>
        public string StopModeDisplaceNameExpectName
        {
            // Stop-side counterpart of StartModeDisplaceNameExpectName, written by the
            // StopModeDisplaceName setter with the requested string.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DisplaceName of the stop physiology mode if it contains
        /// a time (delay) or intensity value or if name was changed (type changed).
        /// </summary>
        public string StopModeDisplaceNameOldName
        {
            // Stop-side counterpart of StartModeDisplaceNameOldName, holding the stop mode name
            // cached before the last change.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether reset the StartModeDisplaceName
        /// or not. True = yes, reset is required.
        /// </summary>
        public bool ResetStartModeDisplaceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether reset the StopModeDisplaceName
        /// or not. True = yes, reset is required.
        /// </summary>
        public bool ResetStopModeDisplaceName { get; set; }

        /// <summary>
        ///  Gets or sets reference to the physiology ROI setup
        /// </summary>
        public PhysiologyROISetup StopROISetup
        {
            get
            {
               // Creates a setup when none is held, so reads never return null, even after null
               // has been assigned through the setter.
               return this.stopROISetup ?? (this.stopROISetup = new PhysiologyROISetup());
            }

            set
            {
               this.stopROISetup = value;
            }
        }

        /// <summary>
        /// Gets or sets the StartROISetup.
        /// </summary>
        public PhysiologyROISetup StartROISetup
        {
            get
            {
                // Same lazy creation as StopROISetup; the merge methods rely on this to write
                // merged layers without a null check.
                return this.startROISetup ?? (this.startROISetup = new PhysiologyROISetup());
            }

            set
            {
                this.startROISetup = value;
            }
        }

        /// <summary>
        /// Gets or sets the start ROI parameters.
        /// </summary>
        public TimelineEditorROIParameters StartROIParameters
        {
            get
            {
                // Lazily creates default parameters, so the index setters can write into
                // StartROIParameters before any object has been assigned.
                if (startROIParameters == null)
                {
                    startROIParameters = new TimelineEditorROIParameters();
                }

                return startROIParameters;
            }

            set
            {
                // The field is stored before the index properties are set, because each of those
                // setters writes its converted value back into StartROIParameters. For known enum
                // values this round trip leaves the new object's selections unchanged while
                // updating the bound combobox indexes.
                startROIParameters = value;
                if (value != null)
                {
                    // Example: intensity Maximum becomes index 1, whose setter converts 1 back to
                    // Maximum on the same object and raises
                    // StartRoiParametersSelectedIntensityIndex for the bound control.
                    this.StartRoiParametersSelectedIntensityIndex = RoiParametersSelectedIntensityConvertToInt(
                        this.StartROIParameters.ROiIntensitySelection);
                    this.StartRoiParametersSelectedThresholdIndex = RoiParametersSelectedThresholdConvertToInt(
                        this.StartROIParameters.ROiThresholdSelection);
                    // If the stored channel index is not below the number of activated channel
                    // names, StartChannelIndex keeps its previous value, while the parameters
                    // object keeps the index it arrived with.
                    this.StartChannelIndex = startROIParameters.ChannelIndex;
                    // Setting the layer index also re-merges the start ROI setup with the
                    // experiment ROIs and may replace StartROILayerElements with a new view.
                    this.StartLayerIndex = startROIParameters.LayerIndex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the stop ROI parameters.
        /// </summary>
        public TimelineEditorROIParameters StopROIParameters
        {
            get
            {
                if (stopROIParameters == null)
                {
                    stopROIParameters = new TimelineEditorROIParameters();
                }

                return stopROIParameters;
            }

            set
            {
                // Mirrors the StartROIParameters setter for the stop side: store first, then sync
                // the intensity, threshold, channel and layer indexes, the last of which re-merges
                // the stop ROI setup.
                stopROIParameters = value;
                if (value != null)
                {
                    this.StopRoiParametersSelectedIntensityIndex = RoiParametersSelectedIntensityConvertToInt(
                        this.StopROIParameters.ROiIntensitySelection);
                    this.StopRoiParametersSelectedThresholdIndex = RoiParametersSelectedThresholdConvertToInt(
                        this.StopROIParameters.ROiThresholdSelection);
                    this.StopChannelIndex = stopROIParameters.ChannelIndex;
                    this.StopLayerIndex = stopROIParameters.LayerIndex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the StartROILayerElements.
        /// </summary>
        public CollectionView StartROILayerElements
        {
            get
            {
                return startROILayerElements;
            }

            set
            {
                startROILayerElements = value;
                // Raised with this phase as the source on every assignment, so a list bound to the
                // elements refreshes whenever a merge replaces the view.
                base.OnRoutedPropertyChanged("StartROILayerElements", this);
            }
        }

        /// <summary>
        /// Gets or sets the StopROILayerElement.
        /// </summary>
        public CollectionView StopROILayerElements
        {
            get
            {
                return stopROILayerElements;
            }

            set
            {
                stopROILayerElements = value;
                base.OnRoutedPropertyChanged("StopROILayerElements", this);
            }
        }

        /// <summary>
        /// Gets or sets the StartBackgroundLayerElement.
        /// </summary>
        public CollectionView StartBackgroundLayerElements
        {
            get
            {
                return startBackgroundLayerElements;
            }

            set
            {
                startBackgroundLayerElements = value;
                base.OnRoutedPropertyChanged("StartBackgroundLayerElements", this);
            }
        }

        /// <summary>
        /// Gets or sets the StopBackgroundLayerElements.
        /// </summary>
        public CollectionView StopBackgroundLayerElements
        {
            get
            {
                return stopBackgroundLayerElements;
            }

            set
            {
                stopBackgroundLayerElements = value;
                base.OnRoutedPropertyChanged("StopBackgroundLayerElements", this);
            }
        }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                // Like most setters here, it raises its notice on every assignment, even when the
                // value is unchanged.
                base.OnRoutedPropertyChanged("Name", this);
            }
        }

        /// <summary>
        /// Gets or sets the Color.("RGB")
        /// </summary>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                this.color = value;
                // ColorBrush is computed from Color, so its notice is raised here too; without it,
                // bindings to the brush would keep showing the old colour.
                this.OnRoutedPropertyChanged("Color", this);
                this.OnRoutedPropertyChanged("ColorBrush", this);
            }
        }

        /// <summary>
        /// Gets the ColorBrush.
        /// </summary>
        public SolidColorBrush ColorBrush
        {
            get
            {
                // A new brush is built on every read, so it always reflects the current Color, and
                // changing the returned brush never changes this phase's Color.
                return new SolidColorBrush(this.Color);
            }
        }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
                this.OnRoutedPropertyChanged("Description", this);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we use color for the phase or not.
        /// </summary>
        public bool UseColor
        {
            get
            {
                return this.useColor;
            }

            set
            {
                this.useColor = value;
                this.OnRoutedPropertyChanged("UseColor", this);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether we use a start action or not.
        /// </summary>
        public bool UseStartAction
        {
            get
            {
                return this.useStartAction;
            }

            set
            {
                // The only flag setter that suppresses an unchanged value; StartAction's setter
                // assigns this on every call, so re-selecting an action of the same kind raises no
                // UseStartAction notice.
                if (this.useStartAction != value)
                {
                    this.useStartAction = value;
                    this.OnRoutedPropertyChanged("UseStartAction", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether we use an end action or not.
        /// </summary>
        public bool UseStopAction
        {
            get
            {
                return this.useStopAction;
            }

            set
            {
                // Raises UseStopAction on every assignment, including the one StopAction's setter
                // makes each time a stop action is chosen.
                this.useStopAction = value;
                this.OnRoutedPropertyChanged("UseStopAction", this);
            }
        }

        /// <summary>
        /// Gets or sets the Duration.
        /// </summary>
        public double Duration
        {
            get
            {
                return this.duration;
            }

            set
            {
                // Neither Duration nor PropertyDuration raises a change notice; code that changes
                // the duration and needs the display refreshed raises "Duration" itself, as the
                // Width setter does.
                this.duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the Duration directly.
        /// </summary>
        public double PropertyDuration
        {
            get
            {
                return this.duration;
            }

            set
            {
                // Writes the same field as Duration, so the two properties always read the same
                // value.
                this.duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum duration for the phase.
        /// </summary>
        public double MinDuration
        {
            get
            {
                return this.minDuration;
            }

            set
            {
                if (value > 0)
                {
                    this.minDuration = value;
                }
                else
                {
                    this.minDuration = 1;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum duration of the phase.
        /// </summary>
        public double MaxDuration
        {
            get
            {
                return this.maxDuration;
            }
            
            set
            {
                // Negative limits are ignored without any notice and the previous limit stays;
                // zero is accepted and raised.
                if (value < 0)
                {
                    return;
                }

                this.maxDuration = value;
                this.OnRoutedPropertyChanged("MaxDuration", this);
            }
        }

        /// <summary>
        /// Gets or sets the start delay unit.
        /// </summary>
        public TimeUnitExtended StartDelayUnitLevel
        {
            get
            {
                // When the start mode is not the after-delay mode the getter reports Second and
                // the setter does nothing, because the delay unit lives only on the after-delay
                // mode object.
                TimeUnitExtended timeUnitExtended = TimeUnitExtended.s;
               
                if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    TimeLineEditorPhaseModeAfterDelay startModeAfterDelay = (TimeLineEditorPhaseModeAfterDelay)this.StartMode;
                    timeUnitExtended = startModeAfterDelay.DelayUnitLevel;
                }

                return timeUnitExtended;
            }

            set
            {
               if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
               {
                   TimeLineEditorPhaseModeAfterDelay startModeAfterDelay = (TimeLineEditorPhaseModeAfterDelay)this.StartMode;
                   // The previous unit is saved in OldStartDelayUnitLevel before the change, so a
                   // listener handling "StartDelayUnitLevelChanged" can convert the existing delay
                   // from the old unit to the new one; the notice is raised even when both units
                   // are equal.
                   this.OldStartDelayUnitLevel = startModeAfterDelay.DelayUnitLevel;
                   startModeAfterDelay.DelayUnitLevel = value;

                   this.OnRoutedPropertyChanged("StartDelayUnitLevelChanged", this);
               }
            }
        }

        /// <summary>
        /// Gets or sets the stop delay unit.
        /// </summary>
        public TimeUnitExtended StopDelayUnitLevel
        {
            get
            {
                // Same fallback as StartDelayUnitLevel: Second is reported whenever the stop mode
                // is not after-delay.
                TimeUnitExtended timeUnitExtended = TimeUnitExtended.s;

                if (this.StopMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    TimeLineEditorPhaseModeAfterDelay stopModeAfterDelay = (TimeLineEditorPhaseModeAfterDelay)this.StopMode;
                    timeUnitExtended = stopModeAfterDelay.DelayUnitLevel;
                }

                return timeUnitExtended;
            }

            set
            {
                if (this.StopMode is TimeLineEditorPhaseModeAfterDelay)
                {
                    TimeLineEditorPhaseModeAfterDelay stopModeAfterDelay = (TimeLineEditorPhaseModeAfterDelay)this.StopMode;
                    // Saves the old stop delay unit before writing the new one, so listeners of
                    // "StopDelayUnitLevelChanged" can rescale the stop delay.
                    this.OldStopDelayUnitLevel = stopModeAfterDelay.DelayUnitLevel;
                    stopModeAfterDelay.DelayUnitLevel = value;

                    this.OnRoutedPropertyChanged("StopDelayUnitLevelChanged", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum time difference between the phase start and the previous phase stop.
        /// </summary>
        public double MaxStartDelay
        {
            get
            {
                // Holds a limit in the start delay's own unit, as produced by SetMaxStartDelay
                // from a pixel value.
                return this.maxStartDelay;
            }

            set
            {
                this.maxStartDelay = value;
                this.OnRoutedPropertyChanged("MaxStartDelay", this);
            }
        }

        /// <summary>
        /// Gets or sets the min time difference between the phase start and the previous phase stop.
        /// </summary>
        public double MinStartDelay
        {
            get
            {
                return this.minStartDelay;
            }

            set
            {
                this.minStartDelay = value;
                this.OnRoutedPropertyChanged("MinStartDelay", this);
            }
        }
            
        /// <summary>
        /// Gets or sets the maximum time difference between the phase start and the previous phase stop.
        /// </summary>
        public double MaxStopDelay
        {
            get
            {
                return this.maxStopDelay;
            }

            set
            {
                // Holds a limit in the stop delay's own unit, as produced by SetMaxStopDelay from
                // a pixel value.
                this.maxStopDelay = value;
                this.OnRoutedPropertyChanged("MaxStopDelay", this);
            }
        }
            
        /// <summary>
        /// Gets or sets the minimum time difference between the phase start and the previous phase stop.
        /// </summary>
        public double MinStopDelay
        {
            get
            {
                return this.minStopDelay;
            }

           set
            {
                this.minStopDelay = value;
                this.OnRoutedPropertyChanged("MinStopDelay", this);
            }
        }
            
        /// <summary>
        /// Gets or sets the duration unit level.
        /// If the DurationUnitLevel are changed, the PhaseMode in the stop and the start will
        /// follow the DurationUnitLevel.
        /// </summary>
        public TimeUnitExtended DurationUnitLevel
        {
             get
            {
                return this.durationUnitLevel;
            }
            
            set
            {
                // Assigning the current unit returns early, so OldDurationUnitLevel keeps the unit
                // from the last real change and no notice is raised.
                if (this.durationUnitLevel == value)
                {
                    return;
                }

                // Duration itself is left as it is here; SetNewWidthWhenUnitLevelChanged can
                // rescale it given OldDurationUnitLevel and the new unit.
                OldDurationUnitLevel = this.durationUnitLevel;
                this.durationUnitLevel = value;

                this.OnRoutedPropertyChanged("DurationUnitLevelChanged", this);
            }
        }

        // StartAction and StartActionDisplaceName are used to fill the end phase action combobox
        // in the PopUpEndModeControl.

        /// <summary>
        /// Gets or sets the start action.
        /// </summary>
        public TimelineEditorAction StartAction
        {
            get
            {
                return this.startAction;
            }

            set
            {
                this.startAction = value;
                // Selecting the TimelineEditorActionNone entry turns UseStartAction off and any
                // other action type turns it on, so UseStartAction always follows the chosen
                // action.
                if (this.startAction is TimelineEditorActionNone)
                {
                    this.UseStartAction = false;
                }
                else
                {
                    this.UseStartAction = true;
                }

                this.OnRoutedPropertyChanged("StartAction", this);
            }
        }

        /// <summary>
        /// Gets or sets the start action display name.
        /// </summary>
        /// <value>
        ///     The start action displace name.
        /// </value>
        public string StartActionDisplaceName
        {
            get
            {
                // The getter reads the name from the current action and overwrites the field, so
                // the stored string is only a cache; a name set through the setter is replaced on
                // the next read by the selected action's own name.
                this.startActionDisplaceName = this.StartAction.DisplayName;
                return this.startActionDisplaceName;
            }

            set
            {
                this.startActionDisplaceName = value;
                // Selects the first action in AllStartActions whose DisplayName occurs inside the
                // given string; a string matching nothing leaves StartAction unchanged but still
                // raises the notice.
                this.UpdateStartAction(this.startActionDisplaceName);
                this.OnRoutedPropertyChanged("StartActionDisplaceName", this);
            }
        }

        /// <summary>
        /// Gets or sets the stop action.
        /// </summary>
        public TimelineEditorAction StopAction
        {
            get
            {
                return this.stopAction;
            }

            set
            {
                this.stopAction = value;
                if (this.stopAction is TimelineEditorActionNone)
                {
                    this.UseStopAction = false;
                }
                else
                {
                    this.UseStopAction = true;
                }

                this.OnRoutedPropertyChanged("StopAction", this);
            }
        }

        /// <summary>
        /// Gets or sets the stop action display name.
        /// </summary>
        public string StopActionDisplaceName
        {
            get
            {
                // Refreshes the cached name from the current stop action on every read, as the
                // start-side getter does.
                this.stopActionDisplaceName = this.StopAction.DisplayName;
                return this.stopActionDisplaceName;
            }

            set
            {
                this.stopActionDisplaceName = value;
                // Selects the first stop action whose DisplayName occurs in the string; without a
                // match StopAction stays as it was.
                this.UpdateStopAction(this.stopActionDisplaceName);
                this.OnRoutedPropertyChanged("StopActionDisplaceName", this);
            }
        }

        /// <summary>
        /// Gets or sets all stop actions.
        /// </summary>
        public ObservableCollection<TimelineEditorAction> AllStopActions
        {
            get
            {
                // Builds the default actions when none exist; assigning a new collection rebuilds
                // AllStopActionDisplaceNames so names and actions share indexes.
                return allStopActions ?? (allStopActions = this.InitializeReadOnlyActionCollection());
            }

            set
            {
                this.allStopActions = value;
                this.UpdateStopPhaseActionDisplaceName();
                this.OnRoutedPropertyChanged("AllStopActions", this);
            }
        }

        /// <summary>
        /// Gets or sets all stop display action names.
        /// </summary>
        public ObservableCollection<string> AllStopActionDisplaceNames
        {
            get
            {
                // On first read the list is created and filled from AllStopActions in order, so
                // name i belongs to action i.
                if (this.allStopActionDisplaceNames == null)
                {
                    this.allStopActionDisplaceNames = new ObservableCollection<string>();
                    this.UpdateStopPhaseActionDisplaceName();
                }

                return this.allStopActionDisplaceNames;
            }

            set
            {
                this.allStopActionDisplaceNames = value;
                this.OnRoutedPropertyChanged("AllStopActionDisplaceNames", this);
            }
        }

        /// <summary>
        /// Gets or sets all start actions.
        /// </summary>
        public ObservableCollection<TimelineEditorAction> AllStartActions
        {
            get
            {
                // Builds the default start actions when none exist; the setter refreshes the name
                // list to match the new collection.
                return allStartActions ?? (allStartActions = this.InitializeReadOnlyActionCollection());
            }

            set
            {
                this.allStartActions = value;
                this.UpdateStartPhaseActionDisplaceName();
                this.OnRoutedPropertyChanged("AllStartActions", this);
            }
        }

        /// <summary>
        /// Gets or sets all start action display names.
        /// </summary>
        public ObservableCollection<string> AllStartActionDisplaceNames
            {
            get
            {
                // Filled from AllStartActions on first read, keeping the same order as the action
                // collection.
                if (this.allStartActionDisplaceNames == null)
                {
                    this.allStartActionDisplaceNames = new ObservableCollection<string>();
                    this.UpdateStartPhaseActionDisplaceName();
                }

                return this.allStartActionDisplaceNames;
            }

            set
            {
                this.allStartActionDisplaceNames = value;
                this.OnRoutedPropertyChanged("AllStartActionDisplaceNames", this);
            }
        }

        /// <summary>
        /// Gets or sets the start mode (used to start the next iteration cycle).
        /// </summary>
        public TimeLineEditorPhaseMode StartMode
        {
            get
            {
                return this.startMode;
            }

            set
            {
                // Compares references, so reassigning the same mode object raises nothing, while a
                // different object of the same mode type does raise.
                if (startMode == value)
                {
                    return;
                }

                this.startMode = value;
                this.OnRoutedPropertyChanged("StartMode", this);
            }
        }

        /// <summary>
        /// Gets or sets the start mode display name.
        /// </summary>
        public string StartModeDisplaceName
        {
            get
            {
                // Reads DisplayName from the current mode object and caches it, so the setter's
                // equality check compares against the name last read, not necessarily the string
                // last assigned.
                this.startModeDisplaceName = this.startMode.DisplayName;
                return this.startModeDisplaceName;
            }

            set
            {
                // If the same string the getter last returned is assigned, nothing happens.
                // Otherwise the requested and previous names are recorded, the field is updated,
                // and UpdateStartMode switches StartMode to the first mode whose name occurs in
                // the string.
                if (this.startModeDisplaceName == value) return;
                this.StartModeDisplaceNameExpectName = value;
                this.StartModeDisplaceNameOldName = this.startModeDisplaceName;
                this.startModeDisplaceName = value;
                this.UpdateStartMode(this.startModeDisplaceName);
                this.OnRoutedPropertyChanged("StartModeDisplaceName", this);
            }
        }
        
        /// <summary>
        /// Gets or sets the stop mode.
        /// </summary>
        public TimeLineEditorPhaseMode StopMode
        {
            get
            {
                return this.stopMode;
            }

            set
            {
                this.stopMode = value;
                // Raises an extra "PhaseStopOnNextPhaseStart" notice whenever the
                // on-next-phase-start mode is assigned, even if it was already selected, before
                // the general StopMode notice.
                if (this.stopMode is TimeLineEditorPhaseModeOnNextPhaseStart)
                {
                    this.OnRoutedPropertyChanged("PhaseStopOnNextPhaseStart", this);
                }

                this.OnRoutedPropertyChanged("StopMode", this);
            }
        }

        /// <summary>
        /// Gets or sets the stop mode display name.
        /// </summary>
        public string StopModeDisplaceName
        {
            get
            {
                this.stopModeDisplaceName = this.stopMode.DisplayName;
                return this.stopModeDisplaceName;
            }

            set
            {
                // Same pattern as StartModeDisplaceName: the comparison is against the name last
                // read through the getter, and a change records the requested and previous names
                // before UpdateStopMode reselects.
                if (this.stopModeDisplaceName == value) return;
                this.StopModeDisplaceNameExpectName = value;
                this.StopModeDisplaceNameOldName = this.stopModeDisplaceName;
                this.stopModeDisplaceName = value;
                this.UpdateStopMode(this.stopModeDisplaceName);
                this.OnRoutedPropertyChanged("StopModeDisplaceName", this);
            }
        }
        
        /// <summary>
        /// Gets or sets all parameter that interact with the start of phase and the end of
        /// the previous one.
        /// </summary>
        public ObservableCollection<TimeLineEditorPhaseMode> AllStartModes
        {
            get
            {
                // Built lazily with all seven start modes regardless of the phase's role flags;
                // only the name list is filtered by those flags.
                return allStartModes ?? (allStartModes = this.InitializeReadOnlyModeCollection(true));
            }

            set
            {
                this.allStartModes = value;
                this.UpdateStartPhaseModeDisplaceName();
                this.OnRoutedPropertyChanged("AllStartModes", this);
            }
        }
       
        /// <summary>
        /// Gets all the names of the parameters that interact with the start of phase and the end of
        /// the previous one.
        /// </summary>
        public ObservableCollection<string> AllStartModeDisplaceNames
        {
            get
            {
                // Builds a new list on every read, filtered by the role flags, so the offered
                // names change as IsStartExperimentPhase or IsMainTimelinePhase change, even
                // though AllStartModes always holds every mode.
                return this.GetPhaseModeDisplaceNames(true);
            }
        }

        /// <summary>
        /// Gets or sets all modes that interact with the end of a phase.
        /// </summary>
        public ObservableCollection<TimeLineEditorPhaseMode> AllStopModes
        {
            get
            {
                // Built lazily with all seven stop modes, after-delay first.
                return allStopModes ?? (allStopModes = this.InitializeReadOnlyModeCollection(false));
            }

            set
            {
                this.allStopModes = value;
                this.UpdateStopPhaseModeDisplaceName();
                this.OnRoutedPropertyChanged("AllStopModes", this);
            }
        }

        /// <summary>
        /// Gets all names of the parameters that interact with the end of a phase.
        /// </summary>
        public ObservableCollection<string> AllStopModeDisplaceNames
        {
            get 
            {
                return this.GetPhaseModeDisplaceNames(false);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the phase is running "as long as possible with upper border".
        /// </summary>        
        public bool IsAsLongAsPossible
        {
            get
            {
                return this.isAsLongAsPossible;
            }

            set
            {
                this.isAsLongAsPossible = value;
                this.OnRoutedPropertyChanged("IsAsLongAsPossible", this);
            }
        }

        /// <summary>
        /// Gets or sets the start time of a phase.
        /// It will be updated when the phase was moved or the endtime of the previous phase was selected.
        /// </summary>
        public double StartExperimentBlockOffset { get; set; }

        /// <summary>
        /// Gets or sets the stop time of a phase. It is used for the ExperimentBlock layout.
        /// It will be updated when the stop mode was selected or the endtime of the previous phase was selected.
        /// </summary>
        public double StopExperimentBlockOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the start phase mode on experiment start has been selected.
        /// </summary>
        public bool IsStartExperimentPhase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the stop phase mode on experiment stop has been selected.
        /// </summary>
        public bool IsStopExperimentPhase { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the phase was set as the start phase of a timeline block.
        /// The setup will add an additional object behind the start phase and not directly behind the timeline block start.
        /// </summary>
        public bool IsStartTimelineBlockPhase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the phase was set as the stop phase of a timeline block.
        /// The setup will add an additional object behind the stop phase and not directly behind the timeline block stop.
        /// </summary>
        public bool IsStopTimelineBlockPhase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the phase is the main timline phase.
        /// </summary>
        public bool IsMainTimelinePhase { get; set; }

        /// <summary>
        /// Gets or sets the time delay the current phase to the next phase using.
        /// either start or the stop mode of the current phase (depending on what delay is used).
        /// </summary>
        public double DistanceDelayOfPreviousPhase
        {
            get
            {
                // Derived on each read from the start or stop mode's delay and the current scale;
                // nothing is stored in this phase.
                return this.GetPhaseDelayByStartOrStopMode();
            }

            set
            {
                double distanceToSet = value;
                // Negative distances are clamped to zero before conversion, so dragging a phase
                // onto the previous one sets a zero delay; for example, -15 becomes 0.
                if (distanceToSet < 0)
                {
                    distanceToSet = 0;
                }

                // The same distance goes to both the start and the stop delay; each is changed
                // only when its mode is after-delay.
                this.SetPhaseDelayByStartAndStopMode(distanceToSet);
            }
        }

        /// <summary>
        /// Gets or sets the physiology ROI setup stop intensity index
        /// </summary>
        public int StopRoiParametersSelectedIntensityIndex
        {
            get
            {
                return stopROIParametersSelectedIntensityIndex;
            }

            set
            {
                stopROIParametersSelectedIntensityIndex = value;
                // The index is stored and immediately converted into the enum on
                // StopROIParameters, created lazily if needed; indexes outside 0 to 2 fall back to
                // MeanROI.
                StopROIParameters.ROiIntensitySelection = IntConvertToRoiParametersSelectedIntensity(stopROIParametersSelectedIntensityIndex);

                this.OnRoutedPropertyChanged("StopRoiParametersSelectedIntensityIndex", this);
            }
        }

        /// <summary>
        ///  Gets or sets the physiology ROI setup start intensity index
        /// </summary>
        public int StartRoiParametersSelectedIntensityIndex
        {
            get
            {
                return startROIParametersSelectedIntensityIndex;
            }

            set
            {
                startROIParametersSelectedIntensityIndex = value;
                // Stores the index and converts it into the intensity enum on StartROIParameters:
                // 0 is MeanROI, 1 IntegralROI and 2 Maximum.
                StartROIParameters.ROiIntensitySelection = IntConvertToRoiParametersSelectedIntensity(startROIParametersSelectedIntensityIndex);

                this.OnRoutedPropertyChanged("StartRoiParametersSelectedIntensityIndex", this);
            }
        }

        /// <summary>
        /// Gets or sets the physiology ROI setup stop threshold index
        /// </summary>
        public int StopRoiParametersSelectedThresholdIndex
        {
            get
            {
                return stopROIParametersSelectedThresholdIndex;
            }

            set
            {
                stopROIParametersSelectedThresholdIndex = value;
                // Converts the index into the stop threshold: 0 is Average, and every other index is
                // FirstPastThePost.
                StopROIParameters.ROiThresholdSelection = IntConvertToRoiParametersSelectedThreshold(stopROIParametersSelectedThresholdIndex);

                this.OnRoutedPropertyChanged("StopRoiParametersSelectedThresholdIndex", this);
            }
        }

        /// <summary>
        /// Gets or sets the physiology ROI setup start threshold index
        /// </summary>
        public int StartRoiParametersSelectedThresholdIndex
        {
            get
            {
                return startROIParametersSelectedThresholdIndex;
            }

            set
            {
                startROIParametersSelectedThresholdIndex = value;
                // Same conversion for the start side: 0 is Average, and every other index is
                // FirstPastThePost.
                StartROIParameters.ROiThresholdSelection = IntConvertToRoiParametersSelectedThreshold(startROIParametersSelectedThresholdIndex);

                this.OnRoutedPropertyChanged("StartRoiParametersSelectedThresholdIndex", this);
            }
        }

        /// <summary>
        /// Gets or sets reference to the time series view model
        /// </summary>
        public TimeSeriesViewModel TimeSeriesViewModel
        {
            get
            {
                return timeSeriesViewModel;
            }

            set
            {
                timeSeriesViewModel = value;
                // The value is used without a check and the current block is cast with as. When it
                // is not an AcquisitionBlock, SetChannelNameCollection receives null and throws.
                // Each assignment replaces both channel name lists with new collections.
                var block = timeSeriesViewModel.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                SetChannelNameCollection(block);
            }
        }

        /// <summary>
        /// Gets or sets the selected start layer index
        /// </summary>
        public int StartLayerIndex
        {
            get
            {
                return startLayerIndex;
            }

            set
            {
                startLayerIndex = value;
                // The index is written into the parameters and then the start ROI setup is merged;
                // the merge uses this index to pick which layer StartROILayerElements shows, 0 for
                // measurement and 1 for background. No notice is raised for the index itself.
                StartROIParameters.LayerIndex = startLayerIndex;
                MergeStartROISetup(startLayerIndex);
            }
        }

        /// <summary>
        ///  Gets or sets the selected stop layer index
        /// </summary>
        public int StopLayerIndex
        {
            get
            {
                return stopLayerIndex;
            }

            set
            {
                stopLayerIndex = value;
                // Stop-side counterpart: stores the layer index in StopROIParameters and re-merges
                // the stop ROI setup.
                StopROIParameters.LayerIndex = stopLayerIndex;
                MergeStopROISetup(stopLayerIndex);
            }
        }
        
        /// <summary>
        /// Gets or sets the selected start channel index
        /// </summary>
        public int StartChannelIndex
        {
            get
            {
                return startChannelIndex;
            }

            set
            {
                // Indexes not below the channel count are dropped silently and the previous index
                // stays. With an empty list, as when the block has no multitrack setup, every
                // index of 0 or more is rejected.
                if (this.AllStartROIChannelNames != null && value < this.AllStartROIChannelNames.Count)
                {
                    startChannelIndex = value;
                    StartROIParameters.ChannelIndex = startChannelIndex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected stop channel index
        /// </summary>
        public int StopChannelIndex
        {
            get
            {
                return stopChannelIndex;
            }

            set
            {
                // Same rule on the stop side: the index is accepted only while it is below the
                // number of activated channel names.
                if (this.AllStopROIChannelNames != null && value < this.AllStopROIChannelNames.Count)
                {
                    stopChannelIndex = value;
                    StopROIParameters.ChannelIndex = stopChannelIndex;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the timelineblock index the phase belongs to.
        /// </summary>
        public int TimelineBlockIndex { get; set; }

        /// <summary>
        /// Gets or sets all ROI layers
        /// </summary>
        public ObservableCollection<string> AllStartROILayers { get; set; }

        /// <summary>
        /// Gets or sets all ROI layers
        /// </summary>
        public ObservableCollection<string> AllStopROILayers { get; set; }

        /// <summary>
        /// Gets or sets all ROI Channel Names
        /// </summary>
        public ObservableCollection<string> AllStartROIChannelNames { get; set; }

        /// <summary>
        /// Gets or sets all ROI Channel Names
        /// </summary>
        public ObservableCollection<string> AllStopROIChannelNames { get; set; }

        /// <summary>
        /// Gets or sets the timeline control index of the related timeline phase control.
        /// </summary>
        public int TimelineControlIndex { get; set; }

        /// <summary>
        /// Gets or sets the ofset from timeline block start in ms.
        /// It is based on the width of the ctrl and used to synchronyze the phase position
        /// when changing the scale.
        /// </summary>
        public double StartOffsetToBlockStartInMs { get; set; }

        /// <summary>
        /// Gets or sets the offset from timeline block start in ms.
        /// It is based on the width of the control and used to synchronize the phase position
        /// when changing the scale.
        /// </summary>
        public double StopOffsetToBlockStartInMs { get; set; }

        /// <summary>
        /// Gets or sets the StartOffsetTo Block in distance.
        /// </summary>
        public double StartOffsetToBlockStart { get; set; }

        /// <summary>
        /// Gets or sets the StopOffsetToBlockStart in distance.
        /// </summary>
        public double StopOffsetToBlockStart { get; set; }

        /// <summary>
        /// Gets or sets the current TimelineEditorView level (cell, minute, second, millisecond, microsecond).
        /// </summary>
        public TimeUnitExtended TimelineEditorViewLevel { get; set; }
           
        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                // A zero factor is replaced by 1 on read as well as on write. The distance
                // conversions therefore never get zero, including on a new instance whose field
                // still holds its default 0.
                if (this.zoomFactor == 0)
                {
                    this.zoomFactor = 1;
                }

                return this.zoomFactor;
            }

            set
            {
                this.zoomFactor = value;
                if (zoomFactor == 0)
                {
                    zoomFactor = 1;
                }
            }
        }
        
         /// <summary>
         /// Gets or sets the width the phase 
         /// </summary>
         public double Width
        {
            get
            {
                // Return width that depends on how the duration needs to be displayed.
                // Duration is set in whatever is the currently selected time unit.
                //   1. Convert 'Duration' (given in DurationUnitLevel) to [ms]
                //   2. Calculate with a given cycle time 'cycleTimeMS'
                //   3. Use current TimelineViewLevel and zoom to calculate width [pixel]
                double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();
                
                // Duration is first turned into milliseconds in its own unit, then into pixels at
                // the current view level and zoom; the same cycle time feeds both steps, so
                // cycle-based units convert consistently.
                double durationInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(this.DurationUnitLevel, this.Duration, cycleTimeMS);
                double width = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(durationInMs), this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);

                return width;
            }
                
            set
            {
                double widthInPixel = value;

                double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();
                // Inverse of the getter: pixels become milliseconds at the current view level and
                // zoom, then a value in DurationUnitLevel. A read followed by a write keeps
                // Duration, up to rounding in the conversions.
                double durationInMs = TimelineEditorBaseMethods.ConvertDistanceToMS(widthInPixel, this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
                this.Duration = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(durationInMs, this.DurationUnitLevel, cycleTimeMS);
                
                // do this to get notified of value changes at the duration measurement unit picker
                this.OnRoutedPropertyChanged("Duration", this);
            }
        }

        /// <summary>
        ///  Gets or sets the old DurationUnitLevel
        /// </summary>
        public TimeUnitExtended OldDurationUnitLevel { get; set; }

        /// <summary>
        /// Gets or sets the old start delay unit level.
        /// </summary>
        public TimeUnitExtended OldStartDelayUnitLevel { get; set; }

        /// <summary>
        /// Gets or sets the old stop delay unit level.
        /// </summary>
        public TimeUnitExtended OldStopDelayUnitLevel { get; set; }

        #endregion Public Variables

        #region Public Methods
        /// <summary>
        /// Sets the maximum phase duration by converting the eqivalent value from screen pixels.
        /// </summary>
        /// <param name="maxWidth">The max width in terms of the currently selected time measurement unit.</param>
        public void SetMaxDuration(double maxWidth)
        {
            // Set max duration according to unit level!
            MaxDuration = ConvertLimitValue(maxWidth, this.DurationUnitLevel);
        }

        /// <summary>
        /// Sets the minimal phase duration.
        /// </summary>
        /// <param name="minWidth">The min width.</param>
        public void SetMinDuration(double minWidth)
        {
        }

        /// <summary>
        /// Sets the start mode by selecting a mode using a DisplayName (e.g. from user input)
        /// </summary>
        /// <param name="expectStartModeDisplaceName">The start mode display name.</param>
        public void SetStartModeDisplaceNameToExpectName(string expectStartModeDisplaceName)
        {
            // Empty strings are ignored, so an unset expected name never switches the mode; any
            // other string goes through the matching in the StartModeDisplaceName setter.
            if (expectStartModeDisplaceName != string.Empty)
            {
                this.StartModeDisplaceName = expectStartModeDisplaceName;
            }
        }

        /// <summary>
        /// Sets the StopMode property by selecting a mode using a DisplayName (e.g. from user input)
        /// </summary>
        /// <param name="expectStopModeDisplaceName">The stop mode display name.</param>
        public void SetStopModeDisplaceNameToExpectName(string expectStopModeDisplaceName)
        {
            // Skips empty strings; any other value goes through the StopModeDisplaceName setter,
            // which reselects the stop mode by name.
            if (expectStopModeDisplaceName != string.Empty)
            {
                this.StopModeDisplaceName = expectStopModeDisplaceName;
            }
        }

        /// <summary>
        /// Sets the maximum stop delay based on the transmitted upper border in terms of pixels.
        /// </summary>
        /// <param name="maximumStopDelay">The maximum stop delay.</param>
        public void SetMaxStopDelay(double maximumStopDelay)
        {
            // The pixel limit is converted into the stop delay's own unit, so it applies only when
            // the stop mode is after-delay; otherwise MaxStopDelay keeps its old value.
            if (this.StopMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay stopModeAfterDelay = this.StopMode as TimeLineEditorPhaseModeAfterDelay;
                TimeUnitExtended timeUnitExtended = stopModeAfterDelay.DelayUnitLevel;

                MaxStopDelay = ConvertLimitValue(maximumStopDelay, timeUnitExtended);
            }
        }

        /// <summary>
        /// Sets the minimum stop delay based on the given transmitted minimum stop delay.
        /// </summary>
        /// <param name="minimumStopDelay">The minimum stop delay.</param>
        public void SetMinStopDelay(double minimumStopDelay)
        {
            // Converts the minimum into the stop delay's unit only for an after-delay stop mode;
            // in every other mode MinStopDelay stays unchanged.
            if (this.StopMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay stopModeAfterDelay = this.StopMode as TimeLineEditorPhaseModeAfterDelay;
                TimeUnitExtended timeUnitExtended = stopModeAfterDelay.DelayUnitLevel;

                MinStopDelay = ConvertLimitValue(minimumStopDelay, timeUnitExtended);
            }
        }

        /// <summary>
        /// Raise the property changed event from the proper control.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public void RaisePropertyChangedEventFromProperControl(string propertyName)
        {
           // Lets outside code raise a notice on this phase's behalf, with this phase as source,
           // through the same routed path the setters use.
           this.OnRoutedPropertyChanged(propertyName, this);
        }

        /// <summary>
        /// Updates the width of the timeline phase.
        /// </summary>
        public void UpdateWidth()
        {
            // The offsets share Width's distance units. For example, offsets 100 and 250 give 150,
            // which the Width setter converts back into Duration. A stop offset below the start
            // offset yields a negative width.
            Width = this.StopExperimentBlockOffset - this.StartExperimentBlockOffset;
        }

        /// <summary>
        /// Sets the start offset of experiment block when offset has been set by calculation.
        /// </summary>
        /// <param name="setValue">The set value.</param>
        public void SetStartExperimentBlockOffsetByCalculation(double setValue)
        {
            StartExperimentBlockOffset = setValue;
            // The distinct event name lets listeners tell an offset computed by code from one
            // changed by the user; the auto-property itself raises nothing.
            OnRoutedPropertyChanged("StartExperimentBlockOffsetChangedByCalculation", this);
        }

        /// <summary>
        /// Sets the stop offset of experiment block when offset has been set by calculation.
        /// </summary>
        /// <param name="setValue">The set value.</param>
        public void SetStopExperimentBlockOffsetByCalculation(double setValue)
        {
            StopExperimentBlockOffset = setValue;
            // Same as the start-side method: stores the offset and raises a notice that marks the
            // change as computed.
            OnRoutedPropertyChanged("StopExperimentBlockOffsetChangedByCalculation", this);
        }

        /// <summary>
        /// Set the new width when the unit level has changed.
        /// </summary>
        /// <param name="oldUnitLevel">Old unit level.</param>
        /// <param name="newUnitLevel">New unit level.</param>
        public void SetNewWidthWhenUnitLevelChanged(TimeUnitExtended oldUnitLevel, TimeUnitExtended newUnitLevel)
        {
            double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();
            // Reads Duration as a value in the old unit, converts it to milliseconds, then
            // expresses it in the new unit, so the span stays the same. Call it once per unit
            // change; a second call would convert an already converted value.
            double durationInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(oldUnitLevel, this.Duration, cycleTimeMS);
            this.Duration = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(durationInMs, newUnitLevel, cycleTimeMS);
        }

        /// <summary>
        /// Gets the phase delay depending on if start or stop mode is used.
        /// Mainly used for setting the distance to the next phase.
        /// </summary>
        /// <returns>Given delay in distance</returns>
        public double GetPhaseDelayByStartOrStopMode()
        {
            // Returns the gap to the previous phase in distance units. An after-delay start gives
            // the start delay converted directly, and an on-previous-phase-stop start gives zero.
            // Any other start with an after-delay stop gives the stop delay minus this phase's
            // duration: a 10000 ms stop delay with a 4000 ms duration leaves a 6000 ms gap, which
            // is then converted. All other cases give zero.
            double distanceDelayOfPreviousPhase = 0;
            double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();

            if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = this.StartMode as TimeLineEditorPhaseModeAfterDelay;
                double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(phaseModeAfterDelay.DelayUnitLevel, phaseModeAfterDelay.Delay, cycleTimeMS);
                distanceDelayOfPreviousPhase = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDelayInMs), this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
            }
            else
            {
                if (this.StartMode is TimeLineEditorPhaseModeOnPreviousPhaseStop)
                {
                    return distanceDelayOfPreviousPhase;
                }
                else
                {
                    if (this.StopMode is TimeLineEditorPhaseModeAfterDelay)
                    {
                        TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = this.StopMode as TimeLineEditorPhaseModeAfterDelay;
                        double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(phaseModeAfterDelay.DelayUnitLevel, phaseModeAfterDelay.Delay, cycleTimeMS);
                        double phaseDurationInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(this.DurationUnitLevel, this.Duration, cycleTimeMS);
                        // A stop delay shorter than the duration gives a negative gap, which
                        // passes unchanged into the distance conversion.
                        double phaseDistanceDelayInMs = phaseDelayInMs - phaseDurationInMs;
                        distanceDelayOfPreviousPhase = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDistanceDelayInMs), this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
                    }
                }
            }

            return distanceDelayOfPreviousPhase;
        }

        /// <summary>
        /// Gets the phase delay of phase mode after delay.
        /// </summary>
        /// <returns>Returns the phase delay.</returns>
        public double GetPhaseDelayOfPhaseModeAfterDelay()
        {
            // Unlike GetPhaseDelayByStartOrStopMode, this reads only the start mode: every other
            // start mode returns zero and the stop delay is ignored.
            double phaseDelayOfPhaseMode = 0;

            if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
            {
                double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();
                TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = this.StartMode as TimeLineEditorPhaseModeAfterDelay;
                double phaseDelayInMs = TimelineEditorBaseMethods.GetTimeSpanInMs(phaseModeAfterDelay.DelayUnitLevel, phaseModeAfterDelay.Delay, cycleTimeMS);
                phaseDelayOfPhaseMode = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(phaseDelayInMs), this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
            }

            return phaseDelayOfPhaseMode;
        }

        /// <summary>
        /// Sets the phase delay by given distance by checking the start or stop mode.
        /// </summary>
        /// <param name="setDelayOfPreviousPhase">The set distance to delay of previous phase.</param>
        public void SetPhaseDelayByStartAndStopMode(double setDelayOfPreviousPhase)
        {
            // Check start delay
            SetPhaseDelayByStartMode(setDelayOfPreviousPhase);
      
            // Check stop delay
            SetPhaseDelayByStopMode(setDelayOfPreviousPhase);
        }

        /// <summary>
        /// Sets the phase delay by given distance and selected start mode.
        /// </summary>
        /// <param name="setDelayOfPreviousPhase">The set distance to delay of previous phase.</param>
        public void SetPhaseDelayByStartMode(double setDelayOfPreviousPhase)
        {
            // Only an after-delay start mode is changed; the distance is taken as the whole start
            // delay and stored in that mode's own unit.
            double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();

            // Check start delay
            if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = this.StartMode as TimeLineEditorPhaseModeAfterDelay;
                double distDelayInMs = TimelineEditorBaseMethods.ConvertDistanceToMS(setDelayOfPreviousPhase, this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
                phaseModeAfterDelay.Delay = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(distDelayInMs, phaseModeAfterDelay.DelayUnitLevel, cycleTimeMS);
            }
        }

        /// <summary>
        /// Sets the phase delay by given distance and selected stop mode.
        /// </summary>
        /// <param name="setDelayOfPreviousPhase">The set distance to delay of previous phase.</param>
        public void SetPhaseDelayByStopMode(double setDelayOfPreviousPhase)
        {
            double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();

            // Check stop delay
            if (this.StopMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = this.StopMode as TimeLineEditorPhaseModeAfterDelay;
                // Width is added because the stop delay covers the gap plus the phase itself,
                // mirroring the subtraction in GetPhaseDelayByStartOrStopMode. For example, a gap
                // of 40 and a width of 60 store the delay for 100 distance units.
                double distDelayInMs = TimelineEditorBaseMethods.ConvertDistanceToMS(setDelayOfPreviousPhase + this.Width, this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
                phaseModeAfterDelay.Delay = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(distDelayInMs, phaseModeAfterDelay.DelayUnitLevel, cycleTimeMS);
            }
        }
        
        /// <summary>
        /// Create a mode, action and phase instance of this object.
        /// </summary>
        /// <returns>Returns the a mode, action and phase instance.</returns>
        public object Clone()
        {
            // Init Phase
            TimeLinePhaseDataType phasePhaseDataType = new TimeLinePhaseDataType(this.TimeSeriesViewModel);
            // The ROI setups and parameters are copied through their Clone methods rather than
            // shared. The parameters setter also updates the clone's intensity, threshold, channel
            // and layer indexes, and the layer setter merges the clone's ROI setups.
            phasePhaseDataType.StartROISetup = (PhysiologyROISetup)this.StartROISetup.Clone();
            phasePhaseDataType.StopROISetup = (PhysiologyROISetup)this.StopROISetup.Clone();
            phasePhaseDataType.StartROIParameters = (TimelineEditorROIParameters)this.StartROIParameters.Clone();
            phasePhaseDataType.StopROIParameters = (TimelineEditorROIParameters)this.StopROIParameters.Clone();
            
            // Initialize General Properties
            phasePhaseDataType.Name = this.Name;
            // Builds a new Color from the channel values; the Color setter also raises ColorBrush
            // on the clone.
            phasePhaseDataType.Color = Color.FromArgb(this.color.A, this.color.R, this.color.G, this.color.B);
            phasePhaseDataType.Description = this.Description;
            phasePhaseDataType.UseColor = this.UseColor;

            // Action and Mode settings
            phasePhaseDataType.UseStartAction = this.UseStartAction;
            phasePhaseDataType.UseStopAction = this.UseStopAction;

            // The unit is copied before Duration so the copied number is interpreted in the right
            // unit; a notice is raised on the clone only when the unit differs from its default
            // Second.
            phasePhaseDataType.DurationUnitLevel = this.DurationUnitLevel;
            phasePhaseDataType.Duration = this.Duration;
            phasePhaseDataType.MaxStartDelay = this.MaxStartDelay;
            phasePhaseDataType.MinStartDelay = this.MinStartDelay;
            phasePhaseDataType.MaxStopDelay = this.MaxStopDelay;
            phasePhaseDataType.MinStopDelay = this.MinStopDelay;

            // and its corresponding stuff (start and stop actions are transfered first)
            phasePhaseDataType.StartAction = TimelineEditorBaseMethods.GetActionInstance(this.StartAction, phasePhaseDataType.AllStartActions);
            phasePhaseDataType.StartActionDisplaceName = this.StartActionDisplaceName;
          
            phasePhaseDataType.StopAction = TimelineEditorBaseMethods.GetActionInstance(this.StopAction, phasePhaseDataType.AllStopActions);
            phasePhaseDataType.StopActionDisplaceName = this.StopActionDisplaceName;
           
            phasePhaseDataType.StartMode = TimelineEditorBaseMethods.SetPhaseModeInstance(this.StartMode, phasePhaseDataType.AllStartModes);
            // Passes the source mode's current name into the clone's setter, which records it as
            // the expected name and reselects the start mode by name in the clone's collection.
            phasePhaseDataType.StartModeDisplaceName = this.StartModeDisplaceName;

            phasePhaseDataType.StopMode = TimelineEditorBaseMethods.SetPhaseModeInstance(this.StopMode, phasePhaseDataType.AllStopModes);
            phasePhaseDataType.StopModeDisplaceName = this.StopModeDisplaceName;

            // copy the isAsLongAsPossible parameter
            phasePhaseDataType.IsAsLongAsPossible = this.IsAsLongAsPossible;
            phasePhaseDataType.StartExperimentBlockOffset = this.StartExperimentBlockOffset;
            phasePhaseDataType.StopExperimentBlockOffset = this.StopExperimentBlockOffset;
            phasePhaseDataType.IsStartExperimentPhase = this.IsStartExperimentPhase;
            phasePhaseDataType.IsStopExperimentPhase = this.IsStopExperimentPhase;
            phasePhaseDataType.IsStartTimelineBlockPhase = this.IsStartTimelineBlockPhase;
            phasePhaseDataType.IsStopTimelineBlockPhase = this.IsStopTimelineBlockPhase;
            phasePhaseDataType.IsMainTimelinePhase = this.IsMainTimelinePhase;
            phasePhaseDataType.TimelineBlockIndex = this.TimelineBlockIndex;
            phasePhaseDataType.TimelineControlIndex = this.TimelineControlIndex;
            phasePhaseDataType.StartOffsetToBlockStartInMs = this.StartOffsetToBlockStartInMs;
            phasePhaseDataType.StopOffsetToBlockStartInMs = this.StopOffsetToBlockStartInMs;
            phasePhaseDataType.StartOffsetToBlockStart = this.StartOffsetToBlockStart;
            phasePhaseDataType.StopOffsetToBlockStart = this.StopOffsetToBlockStart;
            // View level and zoom are copied before Width, so the source's width is converted back
            // into the clone's Duration at the same scale it was measured in.
            phasePhaseDataType.TimelineEditorViewLevel = this.TimelineEditorViewLevel;
            phasePhaseDataType.ZoomFactor = this.ZoomFactor;

            // The Width setter recomputes Duration from the source's width and raises "Duration"
            // on the clone.
            phasePhaseDataType.Width = this.Width;

            // At the end of a copying procedure the merge will be done
            phasePhaseDataType.MergeROISetup();
            return phasePhaseDataType;
        }

        /// <summary>
        /// Sets the maximum start delay.
        /// </summary>
        /// <param name="maximumStartDelay">The maximum start delay to set.</param>
        public void SetMaxStartDelay(double maximumStartDelay)
        {
            if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay startModeAfterDelay = this.StartMode as TimeLineEditorPhaseModeAfterDelay;
                TimeUnitExtended timeUnitExtended = startModeAfterDelay.DelayUnitLevel;

                // Converts the pixel limit into the start delay's unit only when the start mode is
                // after-delay; otherwise MaxStartDelay keeps its old value.
                MaxStartDelay = ConvertLimitValue(maximumStartDelay, timeUnitExtended);
            }
        }

        /// <summary>
        /// Sets min start delay.
        /// </summary>
        /// <param name="minimumStartDelay">The minimum start delay to set.</param>
        public void SetMinStartDelay(double minimumStartDelay)
        {
            if (this.StartMode is TimeLineEditorPhaseModeAfterDelay)
            {
                TimeLineEditorPhaseModeAfterDelay startModeAfterDelay = this.StartMode as TimeLineEditorPhaseModeAfterDelay;
                TimeUnitExtended timeUnitExtended = startModeAfterDelay.DelayUnitLevel;

                // Same conversion for the minimum; other start modes leave MinStartDelay
                // unchanged.
                MinStartDelay = ConvertLimitValue(minimumStartDelay, timeUnitExtended);
            }
        }

        /// <summary>
        /// Merges ROI setup.
        /// </summary>
        public void MergeROISetup()
        {
            // Re-merges both ROI setups with the current experiment ROIs, using the stored layer
            // indexes to choose which elements each side shows.
            MergeStartROISetup(this.StartLayerIndex);
            MergeStopROISetup(this.StopLayerIndex);
        }

        /// <summary>
        /// Gets the start mode based on the given phase mode.
        /// It is used to set the start mode to the corresponding
        /// displace mode when constructing a TimelinePhaseDataType object.
        /// </summary>
        /// <param name="displaceName">The display name.</param>
        /// <returns>Returns the found mode.</returns>
        public TimeLineEditorPhaseMode GetPhaseStartModeByDisplaceName(string displaceName)
        {
            // Matches by substring: the first mode whose DisplayName occurs in displaceName wins,
            // so a string with extra text, such as an appended value, still finds its mode.
            // Returns null when nothing matches, and a null argument throws.
            foreach (TimeLineEditorPhaseMode phaseMode in this.AllStartModes)
            {
                if (displaceName.Contains(phaseMode.DisplayName))
                {
                    return phaseMode;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the stop mode based on the given phase mode.
        /// It is used to set the stop mode to the corresponding
        /// displace mode when constructing a TimelinePhaseDataType object.
        /// </summary>
        /// <param name="displaceName">The display name.</param>
        /// <returns>Returns the found mode.</returns>
        public TimeLineEditorPhaseMode GetPhaseStopModeByDisplaceName(string displaceName)
        {
            // Same substring matching over AllStopModes; returns null when no stop mode name is
            // contained in the string.
            foreach (TimeLineEditorPhaseMode phaseMode in this.AllStopModes)
            {
                if (displaceName.Contains(phaseMode.DisplayName))
                {
                    return phaseMode;
                }
            }

            return null;
        }

        #endregion Public Methods
        #region Private Methods
        private static int RoiParametersSelectedIntensityConvertToInt(
            TimelineEditorROIParameters.IntensitySelection intensitySelection)
        {
            // Maps MeanROI, IntegralROI and Maximum to 0, 1 and 2 (the order of the intensity combo
            // boxes of TimelineEditorPhasePropertyControl), the reverse of
            // IntConvertToRoiParametersSelectedIntensity; any other value gives 0.
            int iIntensityType = 0;
            if (intensitySelection == TimelineEditorROIParameters.IntensitySelection.MeanROI)
            {
                iIntensityType = 0;
            }
            else if (intensitySelection == TimelineEditorROIParameters.IntensitySelection.IntegralROI)
            {
                iIntensityType = 1;
            }
            else if (intensitySelection == TimelineEditorROIParameters.IntensitySelection.Maximum)
            {
                iIntensityType = 2;
            }

            return iIntensityType;
        }

        private static int RoiParametersSelectedThresholdConvertToInt(
            TimelineEditorROIParameters.ThresholdSelection thresholdSelection)
        {
            // Average gives 0 and FirstPastThePost gives 1 (the threshold combo order); any other value gives 0.
            int iThresholdType = 0;

            if (thresholdSelection == TimelineEditorROIParameters.ThresholdSelection.Average)
            {
                iThresholdType = 0;
            }
            else if (thresholdSelection == TimelineEditorROIParameters.ThresholdSelection.FirstPastThePost)
            {
                iThresholdType = 1;
            }

            return iThresholdType;
        }

        private static void AddElements(ref ObservableCollection<GraphicElement> graphicElementCollection, GraphicLayer roiGraphicLayer)
        {
            // A null layer adds nothing, and elements already in the collection are skipped, so
            // calling twice with the same layer does not duplicate entries.
            if (roiGraphicLayer != null)
            {
                foreach (GraphicElement graphicElement in roiGraphicLayer.Elements)
                {
                    if (!graphicElementCollection.Contains(graphicElement))
                    {
                        graphicElementCollection.Add(graphicElement);
                    }
                }
            }
        }

        private static TimelineEditorROIParameters.IntensitySelection IntConvertToRoiParametersSelectedIntensity(int index)
        {
            // Indexes other than 0, 1 and 2 fall back to MeanROI.
            TimelineEditorROIParameters.IntensitySelection intensityType = TimelineEditorROIParameters.IntensitySelection.MeanROI;

            if (index == 0)
            {
                intensityType = TimelineEditorROIParameters.IntensitySelection.MeanROI;
            }
            else if (index == 1)
            {
                intensityType = TimelineEditorROIParameters.IntensitySelection.IntegralROI;
            }
            else if (index == 2)
            {
                intensityType = TimelineEditorROIParameters.IntensitySelection.Maximum;
            }

            return intensityType;
        }
       
        private static TimelineEditorROIParameters.ThresholdSelection IntConvertToRoiParametersSelectedThreshold(int index)
        {
            // Indexes other than 0 and 1, including negative ones, give FirstPastThePost.
            TimelineEditorROIParameters.ThresholdSelection thresholdType = TimelineEditorROIParameters.ThresholdSelection.FirstPastThePost;

            if (index == 0)
            {
                thresholdType = TimelineEditorROIParameters.ThresholdSelection.Average;
            }
            else if (index == 1)
            {
                thresholdType =  TimelineEditorROIParameters.ThresholdSelection.FirstPastThePost;
            }

            return thresholdType;
        }

        private static GraphicLayer MergePhysiologyGraphicLayer(ref bool changed, GraphicLayer phaseROIGraphicLayer, GraphicLayer experimentROIGraphicLayer)
        {
            changed = true;

            ////// If no phase(blockPhase) is present, the environment ROI will be added to all 
            if (phaseROIGraphicLayer == null)
            {
                // With no phase layer yet, an empty one is made, so every experiment ROI is added
                // below with its display ID hidden.
                phaseROIGraphicLayer = new GraphicLayer();
            }

            ObservableCollection<GraphicElement> tempElements = new ObservableCollection<GraphicElement>();
            // Keeps only the phase ROIs whose UniqueName also exists in the experiment layer,
            // replacing each with a fresh clone of the experiment element but keeping the phase's
            // IsDisplayIdVisible. Phase ROIs missing from the experiment are dropped.
            // experimentROIGraphicLayer must not be null.
            foreach (GraphicElement phaseElement in phaseROIGraphicLayer.Elements)
            {
                bool equal = false;
                foreach (GraphicElement element in experimentROIGraphicLayer.Elements)
                {
                    ////// If the ROI is the same (same ID) they will not been overwritten.
                    ////// The tempElements only needs to contain the ROIs that are the same as the global ROIs.
                    if (phaseElement.UniqueName == element.UniqueName)
                    {
                        // The ID and name are set explicitly after cloning, so the copy carries
                        // the experiment element's values whatever Clone itself copies.
                        GraphicElement newElement = element.Clone();
                        newElement.DisplayId = element.DisplayId;
                        newElement.IsDisplayIdVisible = phaseElement.IsDisplayIdVisible;
                        newElement.UniqueName = element.UniqueName;
                        tempElements.Add(newElement);
                        equal = true;
                        break;
                    }
                }

                ////// If the not equal only add ROI to changed
                if (!equal)
                {
                    changed = true;
                }
            }

            // If there are changes the REs tempElements will be copied
            phaseROIGraphicLayer.Elements.Clear();
            // The element list is cleared and refilled in place, so a phase layer that was passed
            // in keeps its identity and the same object is returned.
            foreach (GraphicElement element in tempElements)
            {
                phaseROIGraphicLayer.Elements.Add(element);
            }

            //// Adding new ROIs to the physiology Layer in the physiology setup.
            foreach (GraphicElement experimentROIItem in experimentROIGraphicLayer.Elements)
            {
                // Copied to a local so the lambda below compares against the element of the
                // current iteration.
                GraphicElement experimentROIItemLocal = experimentROIItem;

                ////// Check whether a ROI of the current algorithm exist in the phase layer
                bool exist = phaseROIGraphicLayer.Elements.Any(phaseElement => phaseElement.UniqueName == experimentROIItemLocal.UniqueName);

                ////// If it does not exist copy the ROI from the algorithm layer to the physiology layer.
                ////// If no phase (blockPhase) is present, the environment ROI will be copied to all ROIs automatically.
                if (!exist)
                {
                    // Example: phase {A, B} and experiment {B, C} give {B, C}. B keeps the
                    // experiment's geometry and the phase's ID visibility, C is added with its ID
                    // hidden, and A is removed. Kept ROIs come first in phase order and new ones
                    // follow in experiment order.
                    GraphicElement newFunctionLayerElement = experimentROIItem.Clone();
                    newFunctionLayerElement.DisplayId = experimentROIItem.DisplayId;
                    newFunctionLayerElement.IsDisplayIdVisible = false;
                    newFunctionLayerElement.UniqueName = experimentROIItem.UniqueName;

                    phaseROIGraphicLayer.Elements.Add(newFunctionLayerElement);
                }
            }

            return phaseROIGraphicLayer;
        }

        /// <summary>
        /// Initializes the display name for the mode collection.
        /// </summary>
        /// <param name="startMode">Flag to indicate which mode (start or stop).</param>
        /// <returns>The list of mode names.</returns>
        private ObservableCollection<string> GetPhaseModeDisplaceNames(bool startMode)
        {
            // Order: after-delay first, then the basic start or stop mode, plus the experiment
            // mode when its flag is set. A main phase then adds intensity and ratio (stop only),
            // trigger and temperature. This order differs from AllStartModes and AllStopModes, so
            // selection goes by name matching, not by index.
            ObservableCollection<string> displaceNames = new ObservableCollection<string>();

            // These mode objects are created only to supply their DisplayName and are not added to
            // any collection.
            TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = new TimeLineEditorPhaseModeAfterDelay();
            displaceNames.Add(phaseModeAfterDelay.DisplayName);

            if (startMode)
            {
                // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                TimeLineEditorPhaseModeOnPreviousPhaseStop phaseModeNextPhase = new TimeLineEditorPhaseModeOnPreviousPhaseStop();
                displaceNames.Add(phaseModeNextPhase.DisplayName);

                if (this.IsStartExperimentPhase)
                {
                    // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                    TimeLineEditorPhaseModeOnExperimentStart phaseModeStartExperiment = new TimeLineEditorPhaseModeOnExperimentStart();
                    displaceNames.Add(phaseModeStartExperiment.DisplayName);
                }
            }
            else
            {
                // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                TimeLineEditorPhaseModeOnNextPhaseStart phaseModeNextPhase = new TimeLineEditorPhaseModeOnNextPhaseStart();
                displaceNames.Add(phaseModeNextPhase.DisplayName);

                if (this.IsStopExperimentPhase)
                {
                    // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                    TimeLineEditorPhaseModeOnExperimentStop phaseModeStopExperiment = new TimeLineEditorPhaseModeOnExperimentStop();
                    displaceNames.Add(phaseModeStopExperiment.DisplayName);
                }
            }

            if (this.IsMainTimelinePhase)
            {
                if (!startMode)
                {
                    // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                    TimeLineEditorPhaseModeOnIntensity phaseModeIntensity = new TimeLineEditorPhaseModeOnIntensity();
                    displaceNames.Add(phaseModeIntensity.DisplayName);

                    // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                    TimeLineEditorPhaseModeOnRatio phaseModeRatio = new TimeLineEditorPhaseModeOnRatio();
                    displaceNames.Add(phaseModeRatio.DisplayName);
                }

                // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                TimeLineEditorPhaseModeOnTrigger phaseModeTrigger = new TimeLineEditorPhaseModeOnTrigger();
                displaceNames.Add(phaseModeTrigger.DisplayName);

                // Use the DisplayName of a PhaseMode objects to fill the displaceNames array
                TimeLineEditorPhaseModeOnTemperature phaseModeTemperature = new TimeLineEditorPhaseModeOnTemperature();
                displaceNames.Add(phaseModeTemperature.DisplayName);
            }

            return displaceNames;
        }

        /// <summary>
        /// Convert a value from a measured value in terms of pixel to a given measure unit.
        /// </summary>
        /// <param name="timelineEditorValue">The measured timeline editor value in pixels.</param>
        /// <param name="convertUnitLevel">The target unit.</param>
        /// <returns>Returns the converted time.</returns>
        private double ConvertLimitValue(double timelineEditorValue, TimeUnitExtended convertUnitLevel)
        {
           double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();

           // Pixels become milliseconds at the current view level and zoom, then a value in the
           // target unit. SetMaxDuration passes the duration unit, and the delay-limit setters
           // pass each delay's own unit.
           double timelimitInMs = TimelineEditorBaseMethods.ConvertDistanceToMS(timelineEditorValue, this.TimelineEditorViewLevel, this.ZoomFactor, cycleTimeMS);
           double timelimitInDestinationUnit = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(timelimitInMs, convertUnitLevel, cycleTimeMS);
           
           return timelimitInDestinationUnit;
        }

        /// <summary>
        /// Sets the ROI layers collection, used for binding the combobox.
        /// </summary>
        private void SetROILayersCollection()
        {
            // The order defines the layer indexes: 0 is Measurement and 1 is Background, matching
            // the checks in MergeStartROISetup and MergeStopROISetup.
            AllStartROILayers = new ObservableCollection<string>();
            AllStopROILayers = new ObservableCollection<string>();

            string measureROI = Localizer.Instance.GetString("TimelineEditorWindow_PhaseControlROIFunctionMeasurement", "Measurement");
            AllStartROILayers.Add(measureROI);
            AllStopROILayers.Add(measureROI);
            string backgroundROI = Localizer.Instance.GetString("TimelineEditorWindow_PhaseControlROIFunctionBackground", "Background");
            AllStartROILayers.Add(backgroundROI);
            AllStopROILayers.Add(backgroundROI);
            // The indexes are set through the properties, not the fields, so the ROI merges run;
            // this needs both ROI setups to exist already.
            StartLayerIndex = 0;
            StopLayerIndex = 0;
        }

        /// <summary>
        /// Updates the stop action.
        /// </summary>
        /// <param name="stopActionDisplaceName">Name of the stop action.</param>
        private void UpdateStopAction(string stopActionDisplaceName)
        {
            foreach (TimelineEditorAction phaseMode in this.AllStopActions)
            {
                // The first action whose DisplayName occurs in the given string wins; without a
                // match StopAction stays unchanged.
                if (stopActionDisplaceName.Contains(phaseMode.DisplayName))
                {
                    this.StopAction = phaseMode;
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the start action.
        /// </summary>
        /// <param name="startActionDisplaceName">Name of the start action.</param>
        private void UpdateStartAction(string startActionDisplaceName)
        {
            foreach (TimelineEditorAction phaseMode in this.AllStartActions)
            {
                // Substring match over AllStartActions in collection order; None comes first, so a
                // string containing its name selects it before later actions.
                if (startActionDisplaceName.Contains(phaseMode.DisplayName))
                {
                    this.StartAction = phaseMode;
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the stop phase action display name.
        /// </summary>
        private void UpdateStopPhaseActionDisplaceName()
        {
            // Rebuilds the names in AllStopActions order, so index i names action i.
            this.AllStopActionDisplaceNames.Clear();
            foreach (TimelineEditorAction action in this.AllStopActions)
            {
                this.AllStopActionDisplaceNames.Add(action.DisplayName);
            }
        }

        /// <summary>
        /// Updates the stop mode.
        /// </summary>
        /// <param name="stopModeDisplaceName">Name of the stop mode.</param>
        private void UpdateStopMode(string stopModeDisplaceName)
        {
            foreach (TimeLineEditorPhaseMode phaseMode in this.AllStopModes)
            {
                // The first stop mode whose name occurs in the string is assigned through
                // StopMode, which raises its notices; no match leaves the mode unchanged.
                if (stopModeDisplaceName.Contains(phaseMode.DisplayName))
                {
                    this.StopMode = phaseMode;
                    break;
                }
            }
        }

        /// <summary>
        /// Update the start phase mode display name.
        /// </summary>
        private void UpdateStartPhaseModeDisplaceName()
        {
            this.AllStartModeDisplaceNames.Clear();
            foreach (TimeLineEditorPhaseMode mode in this.AllStartModes)
            {
                this.AllStartModeDisplaceNames.Add(mode.DisplayName);
            }
        }

        /// <summary>
        /// Updates the stop phase mode display name.
        /// </summary>
        private void UpdateStopPhaseModeDisplaceName()
        {
            this.AllStopModeDisplaceNames.Clear();
            foreach (TimeLineEditorPhaseMode mode in this.AllStopModes)
            {
                this.AllStopModeDisplaceNames.Add(mode.DisplayName);
            }
        }

        /// <summary>
        /// Updates the start phase action display name.
        /// </summary>
        private void UpdateStartPhaseActionDisplaceName()
        {
            this.AllStartActionDisplaceNames.Clear();
            // Refills the start action names in collection order after a new action collection is
            // assigned.
            foreach (TimelineEditorAction action in this.AllStartActions)
            {
                this.AllStartActionDisplaceNames.Add(action.DisplayName);
            }
        }
        
        /// <summary>
        /// Updates the start mode.
        /// </summary>
        /// <param name="startModeDisplaceName">Name of the start mode.</param>
        private void UpdateStartMode(string startModeDisplaceName)
        {
            foreach (TimeLineEditorPhaseMode phaseMode in this.AllStartModes)
            {
                // The first start mode whose name occurs in the string becomes StartMode; the
                // after-delay mode is tried first because it sits at index 0.
                if (startModeDisplaceName.Contains(phaseMode.DisplayName))
                {
                    this.StartMode = phaseMode;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the name of the physiology ROI channel.
        /// </summary>
        /// <param name="experimentBlock">The experiment block.</param>
        private void SetChannelNameCollection(AcquisitionBlock experimentBlock)
        {
            // Every call replaces both lists with new collections filled with the same names, so
            // bindings to the old lists stop receiving updates.
            this.AllStartROIChannelNames = new ObservableCollection<string>();
            this.AllStopROIChannelNames = new ObservableCollection<string>();
        
            // Without a multitrack setup both lists stay empty.
            MultiTrackSetup multiTrack = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrack != null)
            {
                // Loop through all tracks of a multitrack setup
                // Use the channels of all activated tracks
                int numTracks = multiTrack.Tracks.Count;
                // Channels of all tracks are flattened in track-then-channel order, keeping only
                // activated ones, so a channel index counts activated channels. Example: track 1
                // with a (on) and b (off) plus track 2 with c (on) gives [a, c], where index 1 is
                // c.
                for (int iTrackIndex = 0; iTrackIndex < numTracks; iTrackIndex++)
                {
                    int numChannels = multiTrack.Tracks[iTrackIndex].Channels.Count;
                    for (int iChannelIndex = 0; iChannelIndex < numChannels; iChannelIndex++)
                    {
                        if (multiTrack.Tracks[iTrackIndex].Channels[iChannelIndex].IsActivated)
                        {
                            this.AllStartROIChannelNames.Add(multiTrack.Tracks[iTrackIndex].Channels[iChannelIndex].Name);
                            this.AllStopROIChannelNames.Add(multiTrack.Tracks[iTrackIndex].Channels[iChannelIndex].Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the start ROI setup.
        /// Take all ROIs from the experiment ROIs that are not present in the phase ROIs 
        /// from the phase ROIs.
        ///  
        /// This method is called every time a PropertyChanged event is generated by the
        /// start phase.    
        /// </summary>
        /// <param name="selectedLayerIndex">Index of the selected layer.</param>
        private void MergeStartROISetup(int selectedLayerIndex)
        {
            // Does nothing without a view model or an experiment ROI setup, so the phase's ROI
            // layers stay unmerged until a later merge call.
            if ((this.timeSeriesViewModel != null) && (this.timeSeriesViewModel.PhysiologyROISetup != null))
            {
                bool phaseROIChanged = false;
                bool phaseBackgroundROIChanged = false;
                ObservableCollection<GraphicElement> phaseROICollection = new ObservableCollection<GraphicElement>();
                ObservableCollection<GraphicElement> phaseBackgroundROICollection = new ObservableCollection<GraphicElement>();

                // The measurement and background layers are both merged on every call, whichever
                // index is selected; only the displayed collection depends on the index.
                this.StartROISetup.PhysiologyROILayer = MergePhysiologyGraphicLayer(
                    ref phaseROIChanged,
                    this.StartROISetup.PhysiologyROILayer,
                    this.timeSeriesViewModel.PhysiologyROISetup.PhysiologyROILayer);
               
                if (phaseROIChanged)
                {
                    // The merged elements are copied into a new collection, so the view built from
                    // it is a snapshot of the layer at merge time.
                    AddElements(ref phaseROICollection, this.StartROISetup.PhysiologyROILayer);
                }

                this.StartROISetup.PhysiologyBackgroundLayer = MergePhysiologyGraphicLayer(
                    ref phaseBackgroundROIChanged,
                    this.StartROISetup.PhysiologyBackgroundLayer,
                    this.timeSeriesViewModel.PhysiologyROISetup.PhysiologyBackgroundLayer);
                
                if (phaseBackgroundROIChanged)
                {
                    AddElements(ref phaseBackgroundROICollection, this.StartROISetup.PhysiologyBackgroundLayer);
                }

                if (phaseROIChanged || phaseBackgroundROIChanged)
                {
                    // Index 0 shows measurement ROIs and 1 shows background ROIs; any other index
                    // leaves StartROILayerElements as it was.
                    if (selectedLayerIndex == 0)
                    {
                        // The default view of a new collection is a new view on every merge;
                        // assigning it raises StartROILayerElements so bound lists switch over.
                        this.StartROILayerElements = CollectionViewSource.GetDefaultView(phaseROICollection) as CollectionView;
                    }
                    else if (selectedLayerIndex == 1)
                    {
                        this.StartROILayerElements = CollectionViewSource.GetDefaultView(phaseBackgroundROICollection) as CollectionView;
                    }
                }
            }
        }

          /// <summary>
        /// Merges the stop ROI setup.
        /// Take all ROIs from the enviroment ROIs that are not present in the phase ROIs 
        /// from the phase ROIs.
        ///  
        /// This method is called every time a PropertyChanged event is generated by the
        /// stop phase.    
        /// </summary>
        /// <param name="selectedLayerIndex">Index of the selected layer.</param>
        private void MergeStopROISetup(int selectedLayerIndex)
        {
            if ((this.timeSeriesViewModel != null) && (this.timeSeriesViewModel.PhysiologyROISetup != null))
            {
                bool phaseROIChanged = false;
                bool phaseBackgroundROIChanged = false;
                ObservableCollection<GraphicElement> phaseROICollection = new ObservableCollection<GraphicElement>();
                ObservableCollection<GraphicElement> phaseBackgroundROICollection = new ObservableCollection<GraphicElement>();

                // Mirrors the start-side merge on the stop setup, against the same experiment
                // layers.
                this.StopROISetup.PhysiologyROILayer = MergePhysiologyGraphicLayer(
                    ref phaseROIChanged,
                    this.StopROISetup.PhysiologyROILayer,
                    this.timeSeriesViewModel.PhysiologyROISetup.PhysiologyROILayer);
                
                if (phaseROIChanged)
                {
                    AddElements(ref phaseROICollection, this.StopROISetup.PhysiologyROILayer);
                }

                this.StopROISetup.PhysiologyBackgroundLayer = MergePhysiologyGraphicLayer(
                    ref phaseBackgroundROIChanged,
                    this.StopROISetup.PhysiologyBackgroundLayer,
                    this.timeSeriesViewModel.PhysiologyROISetup.PhysiologyBackgroundLayer);
                
                if (phaseBackgroundROIChanged)
                {
                    AddElements(ref phaseBackgroundROICollection, this.StopROISetup.PhysiologyBackgroundLayer);
                }

                if (phaseROIChanged || phaseBackgroundROIChanged)
                {
                    // Same index rule as the start side: 0 shows measurement ROIs, 1 background
                    // ROIs, and anything else leaves StopROILayerElements unchanged.
                    if (selectedLayerIndex == 0)
                    {
                        this.StopROILayerElements = CollectionViewSource.GetDefaultView(phaseROICollection) as CollectionView;
                    }
                    else if (selectedLayerIndex == 1)
                    {
                        this.StopROILayerElements = CollectionViewSource.GetDefaultView(phaseBackgroundROICollection) as CollectionView;
                    }
                }
            }
        }

        #region Read Only Collections
        /// <summary>
        /// Initializes the read only action collection.
        /// </summary>
        /// <returns> Returns the observable action collection.</returns>
        private ObservableCollection<TimelineEditorAction> InitializeReadOnlyActionCollection()
        {
            // Order is None, SetInterval, AsFastAsPossible, Pause, Trigger; the constructor relies
            // on None being first to start without an action.
            ObservableCollection<TimelineEditorAction> collection = new ObservableCollection<TimelineEditorAction>();

            TimelineEditorActionNone actionNone = new TimelineEditorActionNone();
            // Each action's own PropertyChanged is forwarded by ActionPropertyChanged, so edits
            // inside an action reach the listeners of this phase.
            actionNone.PropertyChanged += this.ActionPropertyChanged;
            collection.Add(actionNone);

            TimelineEditorActionSetInterval setInterval = new TimelineEditorActionSetInterval();
            setInterval.PropertyChanged += this.ActionPropertyChanged;
            collection.Add(setInterval);

            TimelineEditorActionAsFastAsPossible actionAsFastAsPossible = new TimelineEditorActionAsFastAsPossible();
            actionAsFastAsPossible.PropertyChanged += this.ActionPropertyChanged;
            collection.Add(actionAsFastAsPossible);

            TimelineEditorActionPause pause = new TimelineEditorActionPause();
            pause.PropertyChanged += this.ActionPropertyChanged;
            collection.Add(pause);

            TimelineEditorActionTrigger actionTrigger = new TimelineEditorActionTrigger();
            actionTrigger.PropertyChanged += this.ActionPropertyChanged;
            collection.Add(actionTrigger);

            // Wraps the same action objects, with their handlers attached, in another collection.
            return new ObservableCollection<TimelineEditorAction>(collection);
        }

        /// <summary>
        /// Initializes the phase mode collection.
        /// </summary>
        /// <param name="startMode">Collection for specific mode optios.</param>
        /// <returns>The collection of possible phase modes.</returns>
        private ObservableCollection<TimeLineEditorPhaseMode> InitializeReadOnlyModeCollection(bool startMode)
        {
            // Start modes: after-delay, experiment start, previous phase stop. Stop modes:
            // after-delay, next phase start, experiment stop. Both then add intensity, ratio,
            // trigger and temperature, giving seven modes with after-delay at index 0 as the
            // default.
            ObservableCollection<TimeLineEditorPhaseMode> modeCollection = new ObservableCollection<TimeLineEditorPhaseMode>();

            TimeLineEditorPhaseModeAfterDelay phaseModeAfterDelay = new TimeLineEditorPhaseModeAfterDelay();
            // Every mode is subscribed to ModePropertyChanged, so a change to its delay, unit or
            // other values is re-raised by this phase.
            phaseModeAfterDelay.PropertyChanged += this.ModePropertyChanged;
            modeCollection.Add(phaseModeAfterDelay);

            if (startMode)
            {
                TimeLineEditorPhaseModeOnExperimentStart phaseModeOnExperimentStart = new TimeLineEditorPhaseModeOnExperimentStart();
                phaseModeOnExperimentStart.PropertyChanged += this.ModePropertyChanged;
                modeCollection.Add(phaseModeOnExperimentStart);
                TimeLineEditorPhaseModeOnPreviousPhaseStop phaseModeOnPreviousPhaseStop = new TimeLineEditorPhaseModeOnPreviousPhaseStop();
                phaseModeOnPreviousPhaseStop.PropertyChanged += this.ModePropertyChanged;
                modeCollection.Add(phaseModeOnPreviousPhaseStop);
            }
            else
            {
                TimeLineEditorPhaseModeOnNextPhaseStart phaseModeOnNextPhaseStart = new TimeLineEditorPhaseModeOnNextPhaseStart();
                phaseModeOnNextPhaseStart.PropertyChanged += this.ModePropertyChanged;
                modeCollection.Add(phaseModeOnNextPhaseStart);
                TimeLineEditorPhaseModeOnExperimentStop phaseModeOnExperimentStop = new TimeLineEditorPhaseModeOnExperimentStop();
                phaseModeOnExperimentStop.PropertyChanged += this.ModePropertyChanged;
                modeCollection.Add(phaseModeOnExperimentStop);
            }

            TimeLineEditorPhaseModeOnIntensity phaseModeOnIntensity = new TimeLineEditorPhaseModeOnIntensity();
            phaseModeOnIntensity.PropertyChanged += this.ModePropertyChanged;
            modeCollection.Add(phaseModeOnIntensity);

            TimeLineEditorPhaseModeOnRatio phaseModeOnRatio = new TimeLineEditorPhaseModeOnRatio();
            phaseModeOnRatio.PropertyChanged += this.ModePropertyChanged;
            modeCollection.Add(phaseModeOnRatio);

            TimeLineEditorPhaseModeOnTrigger triggerMode = new TimeLineEditorPhaseModeOnTrigger();
            triggerMode.PropertyChanged += this.ModePropertyChanged;
            modeCollection.Add(triggerMode);

            TimeLineEditorPhaseModeOnTemperature temperatureMode = new TimeLineEditorPhaseModeOnTemperature();
            temperatureMode.PropertyChanged += this.ModePropertyChanged;
            modeCollection.Add(temperatureMode);

            return new ObservableCollection<TimeLineEditorPhaseMode>(modeCollection);
        }

        /// <summary>
        /// Handles the PropertyChanged event of a mode.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The PropertyChangedEventArgs.</param>
        private void ModePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards a mode's change with the sender's type name as prefix, so "Delay" from the
            // after-delay mode becomes "TimeLineEditorPhaseModeAfterDelay_Delay" and listeners can
            // tell which mode changed. This phase becomes the source.
            this.OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, this);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The PropertyChangedEventArgs.</param>
        private void ActionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Routed args keep the original source and user state from inside the action; plain
            // args are re-raised with this phase as the source. Either way the name gets the
            // sender's type-name prefix.
            RoutedPropertyChangedEventArgs args = e as RoutedPropertyChangedEventArgs;

            if (args == null)
            {
                this.OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, this);
            }
            else
            {
                this.OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, args.OriginalSource, args.UserState);
            }
        }
        #endregion
        #endregion Private Methods

        #region Class Variables

        /// <summary>
        /// The name.
        /// </summary>
        private string name;

        /// <summary>
        /// The description.
        /// </summary>
        private string description;

        /// <summary>
        /// The is as long as possible.
        /// </summary>
        private bool isAsLongAsPossible;

        /// <summary>
        /// The duration.
        /// </summary>
        private double duration;

        /// <summary>
        /// The min duration.
        /// </summary>
        private double minDuration;

        /// <summary>
        /// The max start delay.
        /// </summary>
        private double maxStartDelay;

        /// <summary>
        /// The min start delay.
        /// </summary>
        private double minStartDelay;

        /// <summary>
        /// The max stop delay.
        /// </summary>
        private double maxStopDelay;

        /// <summary>
        /// The min stop delay.
        /// </summary>
        private double minStopDelay;

        /// <summary>
        /// The color.
        /// </summary>
        private Color color;

        /// <summary>
        /// The use color?
        /// </summary>
        private bool useColor;

        /// <summary>
        /// The use start action.
        /// </summary>
        private bool useStartAction;

        /// <summary>
        /// The use stop action.
        /// </summary>
        private bool useStopAction;

        /// <summary>
        /// The start action.
        /// </summary>
        private TimelineEditorAction startAction;

        /// <summary>
        /// The start action displace name.
        /// </summary>
        private string startActionDisplaceName;

        /// <summary>
        /// The stop action.
        /// </summary>
        private TimelineEditorAction stopAction;

        /// <summary>
        /// The stop action displace name.
        /// </summary>
        private string stopActionDisplaceName;

        /// <summary>
        /// The all start actions.
        /// </summary>
        private ObservableCollection<TimelineEditorAction> allStartActions;

        /// <summary>
        /// The all start action displace names.
        /// </summary>
        private ObservableCollection<string> allStartActionDisplaceNames;

        /// <summary>
        /// The all stop actions.
        /// </summary>
        private ObservableCollection<TimelineEditorAction> allStopActions;

        /// <summary>
        /// The all stop action displace names.
        /// </summary>
        private ObservableCollection<string> allStopActionDisplaceNames;

        /// <summary>
        /// The start mode.
        /// </summary>
        private TimeLineEditorPhaseMode startMode;

        /// <summary>
        /// The start mode display name.
        /// </summary>
        private string startModeDisplaceName;

        /// <summary>
        /// The stop mode.
        /// </summary>
        private TimeLineEditorPhaseMode stopMode;

        /// <summary>
        /// The stop mode display name.
        /// </summary>
        private string stopModeDisplaceName;

        /// <summary>
        /// The all start modes.
        /// </summary>
        private ObservableCollection<TimeLineEditorPhaseMode> allStartModes;

        /// <summary>
        /// The all stop modes.
        /// </summary>
        private ObservableCollection<TimeLineEditorPhaseMode> allStopModes;

        /// <summary>
        /// The start ROI setup.
        /// </summary>
        private PhysiologyROISetup startROISetup;

        /// <summary>
        /// The stop ROI setup.
        /// </summary>
        private PhysiologyROISetup stopROISetup;

        /// <summary>
        /// All the start ROI parameters.
        /// </summary>
        private TimelineEditorROIParameters startROIParameters;

        /// <summary>
        /// All the stop ROI parameters.
        /// </summary>
        private TimelineEditorROIParameters stopROIParameters;

        /// <summary>
        /// The Time Series View Model.
        /// </summary>
        private TimeSeriesViewModel timeSeriesViewModel;

        /// <summary>
        /// The start ROI layer elements.
        /// </summary>
        private CollectionView startROILayerElements;

        /// <summary>
        /// The stop ROI layer elements.
        /// </summary>
        private CollectionView stopROILayerElements;

        /// <summary>
        /// The start background layer elements.
        /// </summary>
        private CollectionView startBackgroundLayerElements;

        /// <summary>
        /// The stop background layer elements.
        /// </summary>
        private CollectionView stopBackgroundLayerElements;

        /// <summary>
        /// The stop ROI parameters selected intensity index.
        /// </summary>
        private int stopROIParametersSelectedIntensityIndex;

        /// <summary>
        /// The start ROI parameters selected intensity index.
        /// </summary>
        private int startROIParametersSelectedIntensityIndex;

        /// <summary>
        /// The stop ROI parameters selected threshold index.
        /// </summary>
        private int stopROIParametersSelectedThresholdIndex;

        /// <summary>
        /// The start ROI parameters selected threshold index.
        /// </summary>
        private int startROIParametersSelectedThresholdIndex;

        /// <summary>
        /// The start layer index.
        /// </summary>
        private int startLayerIndex;

        /// <summary>
        /// The stop layer index.
        /// </summary>
        private int stopLayerIndex;

        /// <summary>
        /// The start channel index.
        /// </summary>
        private int startChannelIndex;

        /// <summary>
        /// The stop channel index.
        /// </summary>
        private int stopChannelIndex;

        /// <summary>
        /// The current ZoomFactor.
        /// </summary>
        private double zoomFactor;
        #endregion Local variables
    }
}
